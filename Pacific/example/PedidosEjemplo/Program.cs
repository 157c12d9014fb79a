/*
 * Main runs one home-delivery order end to end against the company's data and returns 0, or 1 when
 * the customer, courier, register or an article is not found. Each order line is priced by
 * DevuelvePrecio and taxed by Impuestos, and the order's totals are summed while the lines are
 * added. Avanza moves the stored order through its states and Muestra rereads it after each
 * change, so the printed status is the stored one. Cuenta lists the courier's open charges before
 * and after a payment is posted for each one, and the stock of each article closes the run.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Dortavex;
using Pacific;

namespace PedidosEjemplo
{
    /// <summary>
    /// What a point of sale does with a home-delivery order: takes it for a customer, prepares it,
    /// sends it with a courier, marks it delivered and settled, and shows the courier's ledger before
    /// and after the courier hands in the money.
    /// PedidosEjemplo.exe [cliente] [repartidor] [articulo:unidad:cantidad:precio ...]
    /// </summary>
    class Program
    {
        const short Empresa = 1;
        const string Usuario = "CAJERO";
        const short CajaEntregaDomicilio = 1;   // tblCajas.VEN_CAJ of the home-delivery registers

        static int Main(string[] args)
        {
            string appPath = Application.StartupPath;
            // Arguments are positional: customer code, then courier code, then any number of order
            // lines; missing values fall back to the defaults.
            string codigoCliente = args.Length > 0 ? args[0] : "C0001";
            string repartidor = args.Length > 1 ? args[1] : "R01";
            List<string> renglones = new List<string>();
            for (int i = 2; i < args.Length; i++) renglones.Add(args[i]);
            // With no line arguments, two default lines are used, each written as
            // article:unit:quantity:price.
            if (renglones.Count == 0) renglones.AddRange(new[] { "HAMB:PZA:2:58.00", "REFR:PZA:1:23.20" });

            Cliente cliente = new ManagerClientes(appPath, Empresa, "").GetCliente(codigoCliente);
            Vendedor vendedor = new ManagerVendedores(appPath, Empresa, "").GetVendedor(repartidor);
            if (cliente == null || vendedor == null)
            {
                Console.WriteLine(cliente == null ? "No existe el cliente " + codigoCliente : "No existe el repartidor " + repartidor);
                return 1;
            }
            ManagerPedidos pedidos = new ManagerPedidos(appPath, Empresa, "");
            // A result of 0 ends the run with code 1 before anything is written.
            short caja = pedidos.GetCodigoCaja(CajaEntregaDomicilio, 2);
            if (caja == 0)
            {
                Console.WriteLine("La caja 2 no es de entrega a domicilio");
                return 1;
            }
            foreach (GrupoPlatillos grupo in new ManagerProducts(appPath, Empresa, "").GetAllGruposPlatillo())
            {
                Console.Write("Menú " + grupo.Descripcion + ":");
                foreach (Platillo platillo in grupo.Platillos) Console.Write(" " + platillo.Codigo1Articulo + " " + platillo.Descripcion1Articulo + " (" + platillo.CodigoUnidad + ")");
                Console.WriteLine();
            }
            Console.WriteLine("Cliente " + cliente.Codigo + " " + cliente.Nombre + ", " + cliente.Calle + " (" + cliente.Contacto1 + ")");

            // The order as the point of sale captured it: each price with its taxes, broken down by DevuelvePrecio.
            PedidoED pedido = new PedidoED();
            pedido.Folio = FunctionStatic.RegresaFolioGrl(false, "PEDI", appPath, Empresa, "");
            pedido.Fecha = DateTime.Today;
            pedido.Cliente = cliente.Codigo;
            pedido.Ruta = cliente.Ruta;
            pedido.Almacen = FunctionStatic.ReadIni("FAST FOOD", "MERCANCIA", appPath);
            pedido.Sucursal = "01";
            pedido.Nota = "Entrega a domicilio";
            pedido.Tipo = (byte)TypePedido.EntregaDomicilio;
            string cadenaConexion = new DataBase(appPath, Empresa, "").ConnectionString;
            foreach (string renglon in renglones)
            {
                // Each line needs at least four colon-separated fields; fewer throws
                // IndexOutOfRangeException. Convert.ToDecimal reads the quantity with the current
                // culture's decimal separator.
                string[] campos = renglon.Split(':');
                decimal cantidad = Convert.ToDecimal(campos[2]);
                // A 44-by-1 string array is passed to DevuelvePrecio with only slots 1, 7, 9 and
                // 14 set: the unit, "0", the article and the price typed on the line.
                Array partidas = new string[44, 1];
                partidas.SetValue(campos[1], 1, 0);
                partidas.SetValue("0", 7, 0);
                partidas.SetValue(campos[0], 9, 0);
                partidas.SetValue(campos[3], 14, 0);
                DevuelvePrecio precio = new DevuelvePrecio(cliente.Codigo, cantidad, campos[0], campos[1], partidas, cadenaConexion, appPath, Empresa);
                // An unknown article in that unit ends the run with code 1, and AddPedido has not
                // run yet.
                if (precio.Error)
                {
                    Console.WriteLine("No existe el artículo " + campos[0] + " en " + campos[1]);
                    return 1;
                }
                Impuestos impuestos = new Impuestos(campos[0], appPath, Empresa, "");
                DetallePedido detalle = new DetallePedido();
                detalle.Codigo1Articulo = campos[0];
                detalle.Unidad = campos[1];
                detalle.PrecioUnitario = precio.PrecioConImpuesto;
                detalle.PreciosinImpuesto = Math.Round(precio.PrecioSinImpuesto, 4);
                detalle.ImpuestoExento = precio.ImpuestoExento;
                detalle.Impuesto1 = impuestos.PorcentajeImpuesto1;
                detalle.Impuesto2 = impuestos.PorcentajeImpuesto2;
                detalle.CantidadPreventa = cantidad;
                detalle.CantidadCargada = cantidad;
                pedido.Detalles.Add(detalle);
                // SubTotal and Iva are rounded to two decimals per line, while Total and
                // ImpuestoTotalenImporte are summed unrounded. For example, 3 units at 0.3333
                // without tax add 1.00 to SubTotal, not 0.9999.
                pedido.Totales.SubTotal += Math.Round(cantidad * precio.PrecioSinImpuesto, 2);
                pedido.Totales.Iva += Math.Round(cantidad * (precio.TotalImpuesto1 + precio.TotalImpuesto2), 2);
                pedido.ImpuestoTotalenImporte += cantidad * precio.ImpuestoExento;
                pedido.Totales.Total += cantidad * precio.PrecioConImpuesto;
                Console.WriteLine("  " + cantidad + " " + precio.DescripcionArticulo + " a " + precio.PrecioConImpuesto.ToString("0.00"));
            }
            // Muestra reads the order back by its folio, so it must be stored here before any
            // state change.
            pedidos.AddPedido(pedido);
            Muestra(pedidos, pedido.Folio, "Pedido tomado, total " + pedido.Totales.Total.ToString("0.00"));

            // Its states, as the point of sale asks for each one.
            Avanza(pedidos, pedido.Folio, EstatusPedido.En_Preparacion, caja, repartidor, "En preparación: la mercancía pasa al almacén virtual");
            Avanza(pedidos, pedido.Folio, EstatusPedido.Para_Entrega, caja, repartidor, "Sale con " + vendedor.Nombre + ": nota de venta, cartera, cargo al repartidor y ticket");
            Avanza(pedidos, pedido.Folio, EstatusPedido.En_Ruta, caja, repartidor, "Entregado al cliente");
            Avanza(pedidos, pedido.Folio, EstatusPedido.Liquidado, caja, repartidor, "Liquidado");

            ManagerVendedores vendedores = new ManagerVendedores(appPath, Empresa, "");
            // The first listing supplies the charges to pay; the second, after the payments, shows
            // what is still open.
            List<MovimientoRepartidor> movimientos = Cuenta(appPath, vendedores, vendedor);
            foreach (MovimientoRepartidor movimiento in movimientos)
            {
                // Each payment is for the charge's whole remaining balance, tied to that charge's
                // folio.
                vendedores.GeneraAbonoRepartidor(repartidor, movimiento.Saldo, movimiento.FolioConcepto);
                Console.WriteLine("El repartidor entrega " + movimiento.Saldo.ToString("0.00") + " del cargo " + movimiento.FolioConcepto);
            }
            Cuenta(appPath, vendedores, vendedor);

            Almacenista almacenista = new Almacenista(appPath, Empresa, "");
            // The virtual warehouse is read from the ini file so that each article's stock can be
            // shown both there and in the order's own warehouse.
            string almacenVirtual = FunctionStatic.ReadIni("ENTREGA DOMICILIO", "ALMACEN_VIRTUAL", appPath);
            foreach (DetallePedido detalle in pedido.Detalles)
            {
                Console.WriteLine("Existencia de " + detalle.Codigo1Articulo + ": " + almacenista.GetExistencia(detalle.Codigo1Articulo, detalle.Unidad, pedido.Almacen).ToString("0.##") + " en " + pedido.Almacen + ", " + almacenista.GetExistencia(detalle.Codigo1Articulo, detalle.Unidad, almacenVirtual).ToString("0.##") + " en " + almacenVirtual);
            }
            Console.WriteLine("Ticket en " + FunctionStatic.ReadIni("TICKET", "PUERTO", appPath));
            return 0;
        }

        static void Avanza(ManagerPedidos pedidos, string folio, EstatusPedido estatus, short caja, string repartidor, string texto)
        {
            // UpdateEstatusPedido reports failure by returning false, and this is turned into an
            // exception naming the folio and the state asked for.
            if (!pedidos.UpdateEstatusPedido(folio, estatus, Usuario, caja, repartidor))
            {
                throw new InvalidOperationException("El pedido " + folio + " no cambió con " + estatus);
            }
            Muestra(pedidos, folio, texto);
        }

        static void Muestra(ManagerPedidos pedidos, string folio, string texto)
        {
            PedidoED pedido = pedidos.GetPedido(folio, TypePedido.EntregaDomicilio);
            // The stored status is cast back to EstatusPedido for its name, and PadRight(14) keeps
            // the descriptions in one column.
            Console.WriteLine(pedido.Folio + " " + ((EstatusPedido)pedido.Estatus).ToString().PadRight(14) + " " + texto);
        }

        /// <summary>The courier's open charges (ManagerVendedores.GetMovimientos), with their concept's name.</summary>
        static List<MovimientoRepartidor> Cuenta(string appPath, ManagerVendedores vendedores, Vendedor vendedor)
        {
            // The concept names come from the concepts of type CLIQ, and they are fetched once per
            // listing.
            List<Concepto> conceptos = new ManagerConceptos(appPath, Empresa, "").GetConceptos(TypeMovimiento.CLIQ);
            List<MovimientoRepartidor> movimientos = vendedores.GetMovimientos(vendedor.Codigo);
            Console.WriteLine("Cuenta del repartidor " + vendedor.Codigo + " " + vendedor.Nombre + ":");
            foreach (MovimientoRepartidor movimiento in movimientos)
            {
                // Find returns null when no concept has the movement's code, and the raw code is
                // printed in its place.
                Concepto concepto = conceptos.Find(c => c.Codigo == movimiento.CodigoConcepto);
                Console.WriteLine("  " + movimiento.FolioConcepto + " " + (concepto == null ? movimiento.CodigoConcepto : concepto.Descripcion) + "  pedido " + movimiento.FolioPedido + "  nota " + movimiento.FolioNotaVenta + "  importe " + movimiento.Importe.ToString("0.00") + "  saldo " + movimiento.Saldo.ToString("0.00"));
            }
            // An empty list prints one line saying there is no pending balance, and it is still
            // returned, so the payment loop does nothing.
            if (movimientos.Count == 0) Console.WriteLine("  sin saldo pendiente");
            return movimientos;
        }
    }
}
