using System;
using System.Configuration;
using System.Linq;
using EvveRix;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    // 008: card payments through the pin-pad stand-in (stubs/NetPayConnect); each movement reaches the ServicioMP
    // stand-in on 127.0.0.1 that the tests' config (UrlServicioMP) names.
    public class EvveRixTests : IClassFixture<EvveRixTests.Servicio>
    {
        public class Servicio : IDisposable
        {
            public readonly ServicioMP.Servicio Mp = new ServicioMP.Servicio(ConfigurationManager.AppSettings["UrlServicioMP"]);
            public void Dispose() { Mp.Dispose(); }
        }

        private readonly ServicioMP.Servicio mp;

        public EvveRixTests(Servicio servicio)
        {
            mp = servicio.Mp;
        }

        /// <summary>
        /// Counting before the action and skipping that many afterwards keeps movements from
        /// earlier tests out; each movement is JSON text.
        /// </summary>
        private JObject[] MovimientosTras(Action accion)
        {
            int antes = mp.Movimientos.Count;
            accion();
            return mp.Movimientos.Skip(antes).Select(JObject.Parse).ToArray();
        }

        [Fact]
        public void ApprovedSaleFillsTheFieldsAndSendsOneMovement()
        {
            NetPay netPay = new NetPay();
            string respuesta = null;
            // The request carries the total, tip, folio and months without interest; the
            // terminal's own JSON reply is kept to compare fields.
            JObject[] movimientos = MovimientosTras(() =>
                respuesta = netPay.Venta("{\"Total\":120.50,\"Propina\":10,\"Folio\":\"F-100\",\"MesesSin\":3}"));

            JObject terminal = JObject.Parse(respuesta);
            Assert.True(netPay.transaccionExitosa);
            Assert.Equal((string)terminal["AuthCode"], netPay.codigoAutorizacion);
            Assert.Equal((string)terminal["CardNumber"], netPay.numeroTarjeta);
            Assert.Equal((string)terminal["OrderId"], netPay.idReferencia);
            // The amount comes back with two decimals, and a tip of 10 goes into the movement as
            // "10.00".
            Assert.Equal("120.50", netPay.importe_C);
            Assert.Equal("1", netPay.tipoTarjeta);
            // A sale with MesesSin 3 shows up as tipoTransaccionM "3".
            Assert.Equal("3", netPay.tipoTransaccionM);
            JObject m = Assert.Single(movimientos);
            Assert.Equal("1", (string)m["TIPO_MOVTC"]);
            Assert.Equal("120.50", (string)m["IMPORTE_MOVTC"]);
            Assert.Equal("10.00", (string)m["PROPINA_MOVTC"]);
            Assert.Equal(netPay.numeroTarjeta, (string)m["NUM_TARJETA"]);
            Assert.Equal(netPay.codigoAutorizacion, (string)m["APROBACION_MOV"]);
            Assert.Equal("F-100", (string)m["NUM_TRANSAC"]);
        }

        [Fact]
        public void DeclinedSaleSendsTheMovementAsDenied()
        {
            NetPay netPay = new NetPay();
            // after an approved sale on the same object, the declined one keeps none of its card data
            netPay.Venta("{\"Total\":20.00,\"Propina\":0,\"Folio\":\"F-099\",\"MesesSin\":0}");
            JObject[] movimientos = MovimientosTras(() => netPay.Venta("{\"Total\":99.05,\"Propina\":0,\"Folio\":\"F-101\",\"MesesSin\":0}"));

            Assert.False(netPay.transaccionExitosa);
            Assert.Equal("DENEGADO", netPay.codigoAutorizacion);
            // The card number is emptied rather than left over from the approved sale before it.
            Assert.Equal("", netPay.numeroTarjeta);
            JObject m = Assert.Single(movimientos);
            Assert.Equal("DENEGADO", (string)m["APROBACION_MOV"]);
            Assert.Equal("99.05", (string)m["IMPORTE_MOVTC"]);
            Assert.Equal("", (string)m["NUM_TARJETA"]);
        }

        [Fact]
        public void CancellationSendsMovementType2()
        {
            NetPay netPay = new NetPay();
            netPay.Venta("{\"Total\":45,\"Propina\":0,\"Folio\":\"F-102\",\"MesesSin\":0}");
            string orden = netPay.idReferencia;
            // The cancellation is traced by the order id, which the movement carries in
            // DETALLES_MOVTC.
            JObject[] movimientos = MovimientosTras(() => netPay.Cancelar(orden, ""));

            JObject m = Assert.Single(movimientos);
            Assert.Equal("2", (string)m["TIPO_MOVTC"]);
            Assert.Equal(orden, (string)m["DETALLES_MOVTC"]);
            Assert.Equal("45.00", (string)m["IMPORTE_MOVTC"]);
        }

        [Fact]
        public void RecoveryReadsTheLostSaleAndSendsNoMovement()
        {
            NetPay venta = new NetPay();
            venta.Venta("{\"Total\":80,\"Propina\":0,\"Folio\":\"F-103\",\"MesesSin\":0}");
            // A new object holds nothing from the sale, so every field checked below comes from
            // the recovery by order id.
            NetPay recuperada = new NetPay();
            JObject[] movimientos = MovimientosTras(() => recuperada.RecuperacionVenta(venta.idReferencia, ""));

            // A recovery only reads the terminal's record, so ServicioMP gets no movement.
            Assert.Empty(movimientos);
            Assert.True(recuperada.transaccionExitosa);
            Assert.Equal(venta.idReferencia, recuperada.idReferencia);
            Assert.Equal(venta.codigoAutorizacion, recuperada.codigoAutorizacion);
            Assert.Equal("80.00", recuperada.importe_C);
        }
    }
}
