// Example: what a point of sale does with EvveRix.NetPay. A card sale of the given amount, then its cancellation.
//   mono NetPayEjemplo.exe <total> [propina] [folio] [meses sin intereses]
using System;
using System.Globalization;
using EvveRix;

namespace NetPayEjemplo
{
    static class Program
    {
        static int Main(string[] args)
        {
            // Exit codes: 2 when no total is given, 1 when the sale fails, 0 once the sale
            // succeeded and its cancellation was sent.
            if (args.Length < 1)
            {
                Console.WriteLine("Uso: NetPayEjemplo.exe <total> [propina] [folio] [meses sin intereses]");
                return 2;
            }
            // Only the total is parsed and rewritten in invariant culture, so "150.5" works under
            // any locale and a non-number throws; tip and months go in as typed and must already
            // be JSON numbers. Example: "150.5 10" gives
            // {"Total":150.5,"Propina":10,"Folio":"T-0001","MesesSin":0}.
            string json = "{\"Total\":" + double.Parse(args[0], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)
                + ",\"Propina\":" + (args.Length > 1 ? args[1] : "0")
                + ",\"Folio\":\"" + (args.Length > 2 ? args[2] : "T-0001") + "\""
                + ",\"MesesSin\":" + (args.Length > 3 ? args[3] : "0") + "}";
            NetPay netPay = new NetPay();
            Console.WriteLine("Venta " + json);
            string respuesta = netPay.Venta(json);
            // Venta returning null prints a placeholder instead of an empty line.
            Console.WriteLine(respuesta ?? "(sin respuesta)");
            Imprime(netPay);
            // A refused sale stops here without trying a cancellation.
            if (!netPay.transaccionExitosa)
            {
                return 1;
            }
            Console.WriteLine("Cancelar " + netPay.idReferencia);
            // Cancels by the reference the sale left in idReferencia; the outcome is printed, not
            // checked, so the exit code stays 0.
            netPay.Cancelar(netPay.idReferencia, "");
            Imprime(netPay);
            return 0;
        }

        /// <summary>
        /// Prints the NetPay result fields as they stand after the last call.
        /// </summary>
        static void Imprime(NetPay n)
        {
            Console.WriteLine("  mensajeDelEstatus:  " + n.mensajeDelEstatus);
            Console.WriteLine("  transaccionExitosa: " + n.transaccionExitosa);
            Console.WriteLine("  codigoAutorizacion: " + n.codigoAutorizacion);
            Console.WriteLine("  numeroTarjeta:      " + n.numeroTarjeta);
            Console.WriteLine("  tipoTarjeta:        " + n.tipoTarjeta);
            Console.WriteLine("  tipoTransaccion:    " + n.tipoTransaccion);
            Console.WriteLine("  tipoTransaccionM:   " + n.tipoTransaccionM);
            Console.WriteLine("  importe_C:          " + n.importe_C);
            Console.WriteLine("  Fecha:              " + n.Fecha);
            Console.WriteLine("  terminal:           " + n.terminal);
            Console.WriteLine("  idReferencia:       " + n.idReferencia);
        }
    }
}
