using System;
using System.IO;
using System.Threading;
using FacturaWeb;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LorroRo;
using PS_FacturaWebServicioWindows;
using Xunit;
using static Tests.Comun;

namespace Tests
{
    /// <summary>
    /// 006 Factura Web service on the database LorroRoTests prepare (enterprise_test_lorroro: the tests' App.config names
    /// its DSN and MySQL connection), with the broker and cloud stand-ins self-hosted on the tests' addresses. Paid
    /// tickets NV-1 and NV-6 (116.00) wait to be uploaded, NV-7 is on credit; the log holds an issuer-data row.
    /// </summary>
    [Collection("CfdiBroker")]
    public class FacturaWebTests : IClassFixture<LorroRoTests.BaseDeDatos>
    {
        private const string Rfc = "EKU9003173C9";
        private readonly LorroRoTests.BaseDeDatos db;

        public FacturaWebTests(LorroRoTests.BaseDeDatos db)
        {
            this.db = db;
            db.Ejecutar("UPDATE tblServiciosElec SET FACTWEB_ACTIVO = '1', FACTWEB_TIMER = '1'");
            db.Ejecutar("UPDATE tblGralVentas SET CREDITO = 1 WHERE REF_DOC = 'NV-7'");
            db.Ejecutar("UPDATE tblRenVentas SET COD1_IMP = 1");
            db.Ejecutar("INSERT INTO tblSucursales (COD_SUCU, DES_SUCU, ES_PRINCIPAL) VALUES ('S1', 'MATRIZ', 1)");
            db.Ejecutar("INSERT INTO tblBitacoraFactWeb VALUES ('EMISOR', 5, '', NOW(), 'SIST', 1, 'S1', 0)");
        }

        [Fact]
        public void ATickUploadsThePaidTicketsAndTheDownloadWritesTheInvoiceACustomerMadeOnTheWeb()
        {
            using (var broker = AbrirBroker())
            using (var web = new FacturaWebHost(Direccion("PSServicioCFDi.IPSServicioCFDi"), "pdv", "pdv123"))
            {
                web.Open();
                broker.AgregarFolios(1);
                Directory.CreateDirectory(System.Configuration.ConfigurationManager.AppSettings["CarpetaLogFacturaWeb"]);

                // A timer that is not a number fails its tick, and the next tick still runs.
                var servicio = new PSFTWService();
                db.Ejecutar("UPDATE tblServiciosElec SET FACTWEB_TIMER = 'x'");
                Assert.Throws<FormatException>(() => servicio.ThrowTimerEvent());
                db.Ejecutar("UPDATE tblServiciosElec SET FACTWEB_TIMER = '1'");

                // FACTWEB_TIMER 1: a moment each minute; a tick fires it within half a minute after it.
                while (DateTime.Now.Second >= 25)
                    Thread.Sleep(1000);
                servicio.ThrowTimerEvent();
                Assert.Equal("NV-1,NV-6", db.Leer("SELECT GROUP_CONCAT(REF_DOC ORDER BY REF_DOC) FROM tblGralVentas WHERE FACTWEB_STS = 1"));

                // The log's issuer-data row sends the CSD to the web and is deleted.
                var fe8 = new FacturaElectronica8(db.Conexion, "");
                Assert.True(fe8.EnviarBitacora_FacturaWeb("v4"));
                Assert.Equal("0", db.Leer("SELECT COUNT(*) FROM tblBitacoraFactWeb"));

                var cliente = new ReceptorV4 { RFC = "CCE010101AB1", RazonSocial = "COMERCIAL DEL CENTRO SA DE CV", DomicilioFiscalReceptor = "20010", RegimenFiscalReceptor = "601", UsoCFDi = "G03" };
                Assert.Equal("FW1", web.Facturar(Rfc, "NV-1", cliente, "PUE"));
                // What an earlier download that stopped halfway left of this invoice.
                db.Ejecutar("INSERT INTO tblNotasPorFactura VALUES ('NV-1', 'FW1', 116)");

                Assert.True(fe8.WindowsService_TriggerDownload(), fe8.strErrorMessage);
                Assert.Equal("3|3", db.Leer("SELECT CONCAT(STS_DOC, '|', FACTWEB_STS) FROM tblGralVentas WHERE REF_DOC = 'NV-1'"));
                Assert.Equal("116.0000", db.Leer("SELECT TOT_DOC FROM tblFacturasEnc WHERE FOLIO_FAC = 'FW1'"));
                Assert.Equal("REF600", db.Leer("SELECT COD1_ART FROM tblFacturasRen WHERE FOLIO_FAC = 'FW1'"));
                Assert.Equal("NV-1", db.Leer("SELECT GROUP_CONCAT(FOLIO_NV) FROM tblNotasPorFactura WHERE FOLIO_FACT = 'FW1'"));
                Assert.Equal(36, db.Leer("SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = 'FW1'").Length);
                Assert.Equal("1", db.Leer("SELECT FACTWEB_STS FROM tblGralVentas WHERE REF_DOC = 'NV-6'"));
            }
        }
    }
}
