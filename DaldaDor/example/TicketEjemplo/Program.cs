using System;
using System.Configuration;
using DaldaDor;

namespace TicketEjemplo
{
    /// <summary>
    /// Builds one ticket (logo from the database, header, two articles, totals, barcode, QR), prints it raw
    /// with TicketPrinter and as a page with TicketPrinter1, then cuts the paper and opens the cash drawer.
    /// </summary>
    static class Program
    {
        static int Main()
        {
            string impresora = ConfigurationManager.AppSettings["Impresora"];
            string conexion = ConfigurationManager.AppSettings["Conexion"];

            var raw = new TicketPrinter();
            raw.Inicia(impresora, 220);
            Llena(raw, conexion);
            raw.CortaTicket();
            raw.AbreCajon();
            bool impreso = raw.PrintToThermal();
            raw.GeneratePreview().Save("ticket-raw.png");

            var pagina = new TicketPrinter1();
            pagina.Inicia(impresora, 220);
            Llena(pagina, conexion);
            pagina.CortaTicket();
            pagina.AbreCajon();
            pagina.PrintToThermal();

            Console.WriteLine(impreso ? "Ticket impreso en " + impresora : "No se pudo imprimir en " + impresora);
            return impreso ? 0 : 1;
        }

        // Both printers take the same calls.
        static void Llena(dynamic t, string conexion)
        {
            t.Logo("1", "logo", "empresa", "id", true, conexion, 0, "");
            t.TextoCentro("MI TIENDA");
            t.TextoCentro("Av. Juárez 100, Centro");
            t.TextoIzquierda("Folio: A-000123");
            t.LineasGuion();
            t.AgregaArticulo("Refresco de cola 600 ml", 2, 18.50, 37.00);
            t.AgregaArticulo("Pan dulce", 3, 9.00, 27.00);
            t.LineasTotales();
            t.AgregaTotales("TOTAL", 64.00);
            t.TextoExtremos("Efectivo", "$100.00");
            t.TextoExtremos("Cambio", "$36.00");
            t.CodigoBarras("A-000123");
            t.CodigoQR("https://mitienda.example/ticket/A-000123");
            t.TextoCentro("¡Gracias por su compra!");
        }
    }
}
