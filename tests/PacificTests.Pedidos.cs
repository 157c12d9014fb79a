/*
 * Tests ManagerPedidos against one database that every test here shares. The folder and database
 * are prepared once, on first use. Small helpers read back a single value or a stock figure, and
 * TomaPedido places a standard order. One test walks an order through every state; another checks
 * which transitions UpdateEstatusPedido refuses and what cancelling undoes. The rest check that
 * pricing products leaves no connections behind, and how AddPedido writes decimals and handles an
 * order it cannot store. Because the data accumulates across tests, stock is compared with a
 * figure read at the start of the test, not with a fixed number.
 */
using System;
using System.IO;
using Dortavex;
using Pacific;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 003 home-delivery orders: ManagerPedidos.UpdateEstatusPedido on the database enterprise_test_pedidos, made by
    /// the example's setup.sh (db/setup.sh plus its catalog: customer C0001, dishes HAMB and REFR in A01, courier R01).
    /// </summary>
    public partial class PacificTests
    {
        /// <summary>
        /// Lazy&lt;T&gt; runs the setup only the first time PedidosPath.Value is read; every later
        /// test in the class reuses the same folder and database.
        /// </summary>
        static readonly Lazy<string> PedidosPath = new Lazy<string>(() =>
        {
            string bin = Path.Combine(Path.GetTempPath(), "pacific_pedidos_tests");
            Comun.Instalar(bin, "enterprise_test_pedidos", "Pacific/example/PedidosEjemplo/setup.sh");
            return bin;
        });

        static object ValorPedido(string sql)
        {
            // Reads the first column of the first row. It gives null when there is no row, so
            // tests can assert that a row is gone; a NULL column in a present row comes back as
            // DBNull.Value instead.
            var filas = new DataBase(PedidosPath.Value, 1, "").FillDataset(sql).Tables[0].Rows;
            return filas.Count == 0 ? null : filas[0][0];
        }

        static decimal ExistenciaPedido(string articulo, string almacen)
        {
            // Stock is counted in the PZA unit. The tests use A01, the kitchen, and ED, where
            // goods of orders being delivered are held.
            return new Almacenista(PedidosPath.Value, 1, "").GetExistencia(articulo, "PZA", almacen);
        }

        /// <summary>An order of two HAMB at 58.00 (50.00 + 16% IVA) for C0001, stored En_Preparacion.</summary>
        static string TomaPedido(ManagerPedidos pedidos, string articulo = "HAMB")
        {
            PedidoED pedido = new PedidoED();
            // The folio is read without the flag set. AddPedido may still replace it, which is why
            // the method returns pedido.Folio only after adding.
            pedido.Folio = FunctionStatic.RegresaFolioGrl(false, "PEDI", PedidosPath.Value, 1, "");
            pedido.Fecha = DateTime.Today;
            pedido.Cliente = "C0001";
            pedido.Sucursal = "01";
            pedido.Tipo = (byte)TypePedido.EntregaDomicilio;
            // Each piece costs 50.00 before tax, and 16% IVA makes it 58.00; two pieces give the
            // totals below: 100 + 16 = 116.
            pedido.Detalles.Add(new DetallePedido { Codigo1Articulo = articulo, Unidad = "PZA", PrecioUnitario = 58, PreciosinImpuesto = 50, Impuesto1 = 16, CantidadCargada = 2 });
            pedido.Totales.SubTotal = 100;
            pedido.Totales.Iva = 16;
            pedido.Totales.Total = 116;
            pedidos.AddPedido(pedido);
            // Read after AddPedido, so the caller gets the folio the order was actually stored
            // under.
            return pedido.Folio;
        }

        [Fact]
        public void HomeDeliveryOrderThroughEveryStateWritesNoteReceivableCourierChargeAndStock()
        {
            var pedidos = new ManagerPedidos(PedidosPath.Value, 1, "");
            decimal cocina = ExistenciaPedido("HAMB", "A01");
            // The counter's folio is already a restaurant order's: the order takes the next one.
            string ocupado = FunctionStatic.RegresaFolioGrl(false, "PEDI", PedidosPath.Value, 1, "");
            new DataBase(PedidosPath.Value, 1, "").ExecuteCommand("INSERT INTO tblEncPedidosRest (FOL_PED) VALUES ('" + ocupado + "')");
            // AddPedido runs on a worker task with a one-minute limit, so a hang fails the test
            // instead of stalling the run. If the task faulted, Result rethrows its error.
            var tomado = System.Threading.Tasks.Task.Run(() => TomaPedido(pedidos));
            Assert.True(tomado.Wait(TimeSpan.FromMinutes(1)), "AddPedido no terminó");
            string folio = tomado.Result;
            Assert.NotEqual(ocupado, folio);

            // The stored order is already En_Preparacion; this update moves the two pieces from
            // the kitchen, A01, to ED.
            Assert.True(pedidos.UpdateEstatusPedido(folio, EstatusPedido.En_Preparacion, "CAJERO", 2, "R01"));
            Assert.Equal(cocina - 2, ExistenciaPedido("HAMB", "A01"));
            Assert.Equal(2m, ExistenciaPedido("HAMB", "ED"));
            Assert.True(pedidos.UpdateEstatusPedido(folio, EstatusPedido.Para_Entrega, "CAJERO", 2, "R01"));
            Assert.Equal(0m, ExistenciaPedido("HAMB", "ED"));
            Assert.True(pedidos.UpdateEstatusPedido(folio, EstatusPedido.En_Ruta, "CAJERO", 2, "R01"));
            Assert.True(pedidos.UpdateEstatusPedido(folio, EstatusPedido.Liquidado, "CAJERO", 2, "R01"));
            Assert.Equal((byte)EstatusPedido.Liquidado, pedidos.GetPedido(folio, TypePedido.EntregaDomicilio).Estatus);

            // Find gives null when the courier has no movement for this order, and the next line
            // would then fail with a null reference.
            MovimientoRepartidor cargo = new ManagerVendedores(PedidosPath.Value, 1, "").GetMovimientos("R01").Find(m => m.FolioPedido == folio);
            // The courier is charged the full order total: 100 + 16 = 116.
            Assert.Equal(116m, cargo.Saldo);
            Assert.Equal("CREP", cargo.CodigoConcepto);
            string nota = cargo.FolioNotaVenta;
            Assert.Equal(116m, Convert.ToDecimal(ValorPedido("SELECT TOT_DOC FROM tblGralVentas WHERE REF_DOC='" + nota + "'")));
            Assert.Equal(2m, Convert.ToDecimal(ValorPedido("SELECT SUM(CAN_ART) FROM tblRenVentas WHERE REF_DOC='" + nota + "' AND COD_ALM='ED'")));
            // The same 116 appears as a CCLI document under the sale note's folio.
            Assert.Equal(116m, Convert.ToDecimal(ValorPedido("SELECT IMP_DOC FROM tblEncCargosAbonos WHERE FOL_DOC='" + nota + "' AND CON_GRL='CCLI'")));
            // An empty list and an unknown folio both sum to zero.
            Assert.Equal(0m, pedidos.GetSumaCambiosPedidos(new System.Collections.ArrayList()));
            Assert.Equal(0m, pedidos.GetSumaCambiosPedidos(new System.Collections.ArrayList { "NO-EXISTE" }));
            // The ticket is read in code page 850 before searching it for the sale note's folio.
            Assert.Contains("NOTA DE VENTA " + nota, File.ReadAllText(Path.Combine(PedidosPath.Value, "TICKET.prn"), System.Text.Encoding.GetEncoding(850)));
        }

        [Fact]
        public void UpdateEstatusPedidoActsOnlyOnTheStoredStatusItStartsFrom()
        {
            var pedidos = new ManagerPedidos(PedidosPath.Value, 1, "");
            decimal cocina = ExistenciaPedido("HAMB", "A01");
            // HAMBM, half a hamburger, is a segment: its stock is HAMB's.
            new DataBase(PedidosPath.Value, 1, "").ExecuteCommand("INSERT INTO tblCatArticulos (COD1_ART, DES1_ART, COD_MON, COD_IMP, COD_TIPO, COD_SEGMENTABLE) VALUES ('HAMBM', 'MEDIA HAMBURGUESA', 1, 1, 3, 'HAMB')");
            // HAMBM needs a PZA unit row with an equivalence of 1 before it can be ordered.
            new DataBase(PedidosPath.Value, 1, "").ExecuteCommand("INSERT INTO tblUndCosPreArt (COD1_ART, COD_UND, EQV_UND, COS_PRO) VALUES ('HAMBM', 'PZA', 1, 11)");
            string preparado = TomaPedido(pedidos, "HAMBM");
            // Settling or delivering an order still in preparation matches no inner case: nothing changes.
            Assert.False(pedidos.UpdateEstatusPedido(preparado, EstatusPedido.Liquidado, "CAJERO", 2, "R01"));
            // Neither call matches a case for the stored state, so both return false and the
            // status is left as it was.
            Assert.False(pedidos.UpdateEstatusPedido(preparado, EstatusPedido.Entregado, "CAJERO", 2, "R01"));
            Assert.Equal((byte)EstatusPedido.En_Preparacion, pedidos.GetPedido(preparado, TypePedido.EntregaDomicilio).Estatus);

            // Cancelling an order ready for delivery brings the goods back to the kitchen. The transfer's next
            // folio is already a movement's: it takes the one after.
            string tomado = FunctionStatic.GeneraFolio(false, "TALM", PedidosPath.Value, 1, "");
            // Inserts a movement under the transfer's next folio, so the return to the kitchen
            // must take the folio after it.
            new DataBase(PedidosPath.Value, 1, "").ExecuteCommand("INSERT INTO tblGralAlmacen (REF_MOV, COD_CON, FOL_GRL) VALUES ('" + tomado + "', 'TALM', 'OTRO')");
            Assert.True(pedidos.UpdateEstatusPedido(preparado, EstatusPedido.En_Preparacion, "CAJERO", 2, "R01"));
            Assert.True(pedidos.UpdateEstatusPedido(preparado, EstatusPedido.Cancelado, "CAJERO", 2, "R01"));
            // The move to ED and the return are both booked against HAMB, so kitchen stock ends
            // where it started.
            Assert.Equal(cocina, ExistenciaPedido("HAMB", "A01"));
            Assert.Equal((byte)EstatusPedido.Cancelado, pedidos.GetPedido(preparado, TypePedido.EntregaDomicilio).Estatus);

            // Cancelling an order en route removes the courier's charge and leaves its sale note.
            string enRuta = TomaPedido(pedidos);
            // These return values are not checked; the two calls only bring the order into the
            // state whose cancellation is tested.
            pedidos.UpdateEstatusPedido(enRuta, EstatusPedido.En_Preparacion, "CAJERO", 2, "R01");
            pedidos.UpdateEstatusPedido(enRuta, EstatusPedido.Para_Entrega, "CAJERO", 2, "R01");
            // The sale note's folio is read before cancelling, because cancelling deletes the row
            // it comes from.
            string nota = (string)ValorPedido("SELECT FOL_NV FROM tblMovRepartidor WHERE FOL_PED='" + enRuta + "'");
            Assert.True(pedidos.UpdateEstatusPedido(enRuta, EstatusPedido.Cancelado, "CAJERO", 2, "R01"));
            Assert.Null(ValorPedido("SELECT FOL_CON FROM tblMovRepartidor WHERE FOL_PED='" + enRuta + "'"));
            Assert.NotNull(ValorPedido("SELECT REF_DOC FROM tblGralVentas WHERE REF_DOC='" + nota + "'"));
        }

        [Fact]
        public void ProductsOfOrderLinesLeaveNoConnectionOpen()
        {
            // THREADS_CONNECTED counts every client of the server, so the check below allows some
            // slack.
            Func<int> conexiones = () => Convert.ToInt32(ValorPedido("SELECT VARIABLE_VALUE FROM information_schema.GLOBAL_STATUS WHERE VARIABLE_NAME = 'THREADS_CONNECTED'"));
            int antes = conexiones();
            // As ReadXmlVentaRuta prices the lines of an order in a route file.
            var productos = new System.Collections.Generic.List<Product>();
            for (int i = 0; i < 20; i++)
            {
                productos.Add(new Product("HAMB", PedidosPath.Value, 1, ""));
                productos[i].CalculaImporteExento("PZA");
            }
            // If each of the 20 products kept a connection open, the count would rise by at least
            // 10 and fail the check.
            Assert.True(conexiones() < antes + 10, "conexiones abiertas: " + (conexiones() - antes));
        }

        [Fact]
        public void AddPedidoWritesDecimalsInAnyCultureAndHandsBackAnOrderItCannotWrite()
        {
            var pedidos = new ManagerPedidos(PedidosPath.Value, 1, "");
            var pedido = new PedidoED { Folio = FunctionStatic.RegresaFolioGrl(false, "PEDI", PedidosPath.Value, 1, ""), Fecha = DateTime.Today, Cliente = "C0001", Tipo = (byte)TypePedido.EntregaDomicilio };
            // A quantity of 2.5 is used because es-ES writes decimals with a comma; text formatted
            // in that culture would read "2,5".
            pedido.Detalles.Add(new DetallePedido { Codigo1Articulo = "HAMB", Unidad = "PZA", PrecioUnitario = 58, CantidadCargada = 2.5m });
            var tarea = System.Threading.Tasks.Task.Run(() =>
            {
                // Only the worker thread's culture changes, so the test thread keeps its own.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("es-ES");
                pedidos.AddPedido(pedido);
            });
            Assert.True(tarea.Wait(TimeSpan.FromMinutes(1)), "AddPedido no terminó");
            Assert.Equal(2.5m, Convert.ToDecimal(ValorPedido("SELECT CAN_CAR FROM tblRenPedidos WHERE FOL_PED='" + pedido.Folio + "'")));

            // A unit longer than its column fails on every round: the order is taken out and the error is thrown.
            pedido.Folio = FunctionStatic.RegresaFolioGrl(false, "PEDI", PedidosPath.Value, 1, "");
            // Reuses the same order object under a new folio, with a unit 14 characters long.
            pedido.Detalles[0].Unidad = "PAQUETE GRANDE";
            tarea = System.Threading.Tasks.Task.Run(() => pedidos.AddPedido(pedido));
            // Wait wraps the error thrown by AddPedido in an AggregateException.
            Assert.Throws<AggregateException>(() => tarea.Wait(TimeSpan.FromMinutes(1)));
            // No header row is left under the folio, so the failed order has been taken out.
            Assert.Null(ValorPedido("SELECT FOL_PED FROM tblEncPedidos WHERE FOL_PED='" + pedido.Folio + "'"));
        }
    }
}
