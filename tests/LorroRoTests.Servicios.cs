/*
 * Exercises the services FacturaElectronica8 offers around a stamped invoice. These include 3.2
 * stamping with and without folios, cancellation under both credential settings, and the accept or
 * reject flow for cancellations the receiver must answer. They also cover reprint and resending by
 * mail, the licence, the folio balance, the stored CSD check and the sample program run end to
 * end. Most tests stamp through Timbrar and keep its UUID for the later calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Xunit;
using static Tests.Comun;

namespace Tests
{
    /// <summary>
    /// 007 FacturaElectronica8's services around a stamped CFDI 3.3 invoice, as a point of sale calls them:
    /// cancellation, SAT status, pending cancellation requests, reprint, e-mail, licence, folios and the CSD check.
    /// </summary>
    public partial class LorroRoTests
    {
        /// <summary>Invoices the folio (CFDI 3.3, "v3") through FacturaElectronica8 and gives its stamp's UUID.</summary>
        private string Timbrar(LorroRo.FacturaElectronica8 pdv, string folio)
        {
            // The long overload is used with no payment method given. A failed stamp fails the
            // calling test with the component's error message.
            Assert.True(pdv.GeneraFactura("v3", folio, 1, "", false, false, 0, null, null, false, false, false, "", "", "", "", "", ""), pdv.strErrorMessage);
            // Reads only the type 1 row, so this returns the invoice's UUID and not a related
            // document's.
            return db.Leer("SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = ? AND TIPO_COMPROBANTE = 1", folio);
        }

        [Fact]
        public void AVersion2InvoiceIsStampedOnlyWhenTheBrokerHasFolios()
        {
            using (var broker = AbrirBroker())
            using (CerrarMensajes())
            {
                var pdv = PuntoDeVenta(db);
                NotaFacturada("NVFS-6", "FS-6");
                // No folios are loaded yet, so the stamp fails and leaves a pending row of
                // TIPO_DOC '01' whose message holds T01.
                Assert.False(pdv.GeneraFactura("v2", "FS-6", 1, "", false, false, 0, false));
                Assert.Contains("T01", db.Leer("SELECT MENSAJE FROM tblFEPendientes WHERE FOLIO = 'FS-6' AND TIPO_DOC = '01'"));

                broker.AgregarFolios(1);
                // After one folio is added, the same call succeeds.
                Assert.True(pdv.GeneraFactura("v2", "FS-6", 1, "", false, false, 0, false));
                Assert.NotEqual("", db.Leer("SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = 'FS-6' AND TIPO_COMPROBANTE = 1"));
                var xml = Cfdi("FS-6", 1);
                // CFDI 3.2 with subtotal 100.00 and total 116.00 for the two-piece note.
                Assert.Equal(new[] { "3.2", "100.00", "116.00" }, new[] { xml.DocumentElement.GetAttribute("Version"),
                    xml.DocumentElement.GetAttribute("SubTotal"), xml.DocumentElement.GetAttribute("Total") });
                Assert.Equal("CCE010101AB1", ((XmlElement)xml.SelectSingleNode("//cfdi:Receptor", Espacios(xml))).GetAttribute("Rfc"));
                // A successful stamp removes the pending row left by the first attempt.
                Assert.Equal("0", db.Leer("SELECT COUNT(*) FROM tblFEPendientes WHERE FOLIO = 'FS-6'"));

                // A charge of two rows, 116.00 and 58.00 with 24.00 of IVA: each concept bears its share of the tax.
                db.Ejecutar("INSERT INTO tblEncCargosAbonos (FOL_DOC, FOL_GRL, CON_GRL, FEC_DOC, HORA_DOC, COD_CLI, IMP_DOC, IVA_DOC, POR_IMP) VALUES ('CA-2', 'CA-2', 'CCLI', CURDATE(), CURTIME(), 'C1', 174, 24, 16)");
                db.Ejecutar("INSERT INTO tblRenCargosAbonos (NUM_MOV, FOL_DOC, FOL_GRL, IMP_DOC, TOT_DOC, CON_GRL, CON_CEP, COD_STS) VALUES (1, 'CA-2', 'CA-2', 116, 116, 'CCLI', 'FLETE', 1), (2, 'CA-2', 'CA-2', 58, 58, 'CCLI', 'MANIOBRA', 1)");
                // A new folio for the charge, which is stamped as type 3.
                broker.AgregarFolios(1);
                Assert.True(pdv.GeneraFactura("v2", "CA-2", 3, "", false, false, 0, false), pdv.strErrorMessage);
                // Reads by folio alone, which is unique in this test.
                xml.LoadXml(db.Leer("SELECT XML_CFDI FROM tblFacturaElectronica WHERE FOLIO_INTERNO = 'CA-2'"));
                var importes = new System.Collections.Generic.List<string>();
                foreach (XmlElement concepto in xml.SelectNodes("//cfdi:Concepto", Espacios(xml)))
                    importes.Add(concepto.GetAttribute("Importe"));
                // Each row is split at 16%: 116 / 1.16 = 100.00 and 58 / 1.16 = 50.00, leaving
                // 16.00 + 8.00 = 24.00 of IVA.
                Assert.Equal(new[] { "100.00", "50.00" }, importes);
            }
        }

        [Fact]
        public void CancellingThroughTheBrokerWithTheStoredCredentialsOrWithTheCsdKey()
        {
            using (var broker = AbrirBroker())
            using (CerrarMensajes())
            {
                broker.AgregarFolios(2);
                var pdv = PuntoDeVenta(db);
                string mensaje;
                // FE_CANCELASAT 0 cancels with the broker credentials alone; any other value sends the CSD key too.
                foreach (var caso in new[] { new { Folio = "FS-1", CancelaSat = 0 }, new { Folio = "FS-2", CancelaSat = 1 } })
                {
                    // Each case gets its own note and invoice, for example NVFS-1 invoiced as
                    // FS-1.
                    NotaFacturada("NV" + caso.Folio, caso.Folio);
                    string uuid = Timbrar(pdv, caso.Folio);
                    // Set after stamping and before cancelling, so only the cancellation sees the
                    // value.
                    db.Ejecutar("UPDATE tblParametrosGenerales SET FE_CANCELASAT = ?", caso.CancelaSat);
                    // The status query is expected to read 1 before cancelling and 2 after.
                    Assert.Equal(1, pdv.ConsultarEstatusComprobante("v3", uuid, true, out mensaje));
                    Assert.True(pdv.CancelaFactura("v3", caso.Folio, "1"));
                    Assert.Equal(2, pdv.ConsultarEstatusComprobante("v3", uuid, true, out mensaje));
                    Assert.False(pdv.CancelaFactura("v3", caso.Folio, "1")); // 202: already cancelled
                }
                // Leaves FE_CANCELASAT at 1 whatever value the loop set last.
                db.Ejecutar("UPDATE tblParametrosGenerales SET FE_CANCELASAT = 1");
            }
        }

        [Fact]
        public void AboveOneThousandTheReceiverAcceptsOrRejectsTheCancellation()
        {
            using (var broker = AbrirBroker())
            using (CerrarMensajes())
            {
                broker.AgregarFolios(2);
                // The company invoices itself, so the requests its customer must answer are its own pending requests.
                db.Ejecutar("INSERT INTO tblCatClientes (COD_CLI, NOM_CLI, RFC_CLI, CALL_NUM, NUM_EXT, COL_CLI, COP_CLI, COD_CID, COD_EST, COD_PAIS, RIF_CFDI, REGIMEN) " +
                            "SELECT 'CS', 'ESCUELA KEMPER URGATE', ?, CALL_NUM, NUM_EXT, COL_CLI, COP_CLI, COD_CID, COD_EST, COD_PAIS, RIF_CFDI, REGIMEN FROM tblCatClientes WHERE COD_CLI = 'C1'", Rfc);
                var pdv = PuntoDeVenta(db);
                string mensaje;
                string[] uuids = new[] { "FS-3", "FS-4" }.Select(folio =>
                {
                    // 20 × 58.00 = 1,160.00, which is above the thousand named in the test.
                    NotaFacturada("NV" + folio, folio, "CS", 20); // 1,160.00
                    string uuid = Timbrar(pdv, folio);
                    // Cancelling returns 3 and sets ESTATUS_FE to 5, instead of the cancellation
                    // the smaller invoices get.
                    Assert.Equal(3, pdv.CancelaFactura(folio, "1", out mensaje));
                    Assert.Equal("5", db.Leer("SELECT ESTATUS_FE FROM tblFacturaElectronica WHERE FOLIO_INTERNO = ?", folio));
                    // Upper-cased so that later comparisons with the broker's answers ignore case.
                    return uuid.ToUpperInvariant();
                }).ToArray();

                // Pending requests come back comma-separated. Both sides are upper-cased and
                // sorted, so neither order nor case matters.
                Assert.Equal(uuids.OrderBy(u => u), pdv.ConsultarPeticionesPendientes("v3").ToUpperInvariant().Split(',').OrderBy(u => u));
                // Answers are UUID:A or UUID:R pairs joined by commas, and "0" is the result
                // expected when all are taken.
                Assert.Equal("0", pdv.ResponderSolicitudCancelacion("v3", uuids[0] + ":A," + uuids[1] + ":R"));
                // The accepted request reads status 4 and the rejected one 8.
                Assert.Equal(4, pdv.ConsultarEstatusComprobante("v3", uuids[0], true, out mensaje));
                Assert.Equal(8, pdv.ConsultarEstatusComprobante("v3", uuids[1], true, out mensaje));
                // Nothing stays pending once both requests are answered.
                Assert.Equal("", pdv.ConsultarPeticionesPendientes("v3"));
                // Answering a request again is expected to return a message starting with 1001:.
                Assert.StartsWith("1001:", pdv.ResponderSolicitudCancelacion("v3", uuids[0] + ":A"));
            }
        }

        [Fact]
        public void AReprintShowsTheBrokersPrintableVersionAndTheInvoiceIsMailed()
        {
            using (var broker = AbrirBroker())
            using (CerrarMensajes())
            {
                broker.AgregarFolios(1);
                var pdv = PuntoDeVenta(db);
                NotaFacturada("NVFS-5", "FS-5");
                string uuid = Timbrar(pdv, "FS-5").ToUpperInvariant();

                // Taken before the reprint so that files from earlier runs are excluded from both
                // checks.
                DateTime antes = DateTime.Now;
                pdv.ReimpresionFE("FS-5");
                // Exactly one new PDF in the temp folder must name the folio and the UUID.
                Assert.Single(Directory.GetFiles(Path.GetTempPath(), "*.pdf").Where(f => File.GetLastWriteTime(f) >= antes && File.ReadAllText(f).Contains("FACTURA FS-5") && File.ReadAllText(f).Contains(uuid)));

                // An empty address makes the resend return false.
                Assert.False(pdv.ReEnviarFacturaEmail("FS-5", uuid, ""));
                Assert.True(pdv.ReEnviarFacturaEmail("FS-5", uuid, "compras@example.com"));
                // The message is looked for as an .eml in the buzon folder under the working
                // directory, addressed as given and naming folio and UUID.
                Assert.Contains(Directory.GetFiles("buzon", "*.eml").Where(f => File.GetLastWriteTime(f) >= antes).Select(File.ReadAllText),
                    eml => eml.Contains("To: compras@example.com") && eml.Contains("Factura FS-5 (" + uuid + ")"));
            }
        }

        [Fact]
        public void TheLicenceIsRefusedTheFolioBalanceReadsAndTheStoredCsdIsChecked()
        {
            using (var broker = AbrirBroker())
            using (CerrarMensajes())
            {
                broker.AgregarFolios(3);
                var pdv = PuntoDeVenta(db);
                Assert.False(pdv.ActivarLicencia("SERIE-12B", "usuario", "clave"));
                // The balance equals the 3 folios loaded above.
                Assert.Equal(3, pdv.ConsultarFolios());

                string cer = db.Leer("SELECT FE_CERTIFICADO FROM tblParametrosGenerales"), key = db.Leer("SELECT FE_LLAVE FROM tblParametrosGenerales");
                // The stored password is accepted with the stored certificate and key.
                Assert.True(pdv.ValidaDatosSAT(db.Leer("SELECT FE_LLAVEPWD FROM tblParametrosGenerales"), cer, key));
                // A different password, encrypted with the same Utils and Base64-encoded, must be
                // refused.
                Assert.False(pdv.ValidaDatosSAT(Convert.ToBase64String(new PS_Factura_Common.Crypto.Utils().Encrypt(Encoding.UTF8.GetBytes("otra"))), cer, key));
            }
        }

        [Fact]
        public void TheExampleStampsASaleNoteThenReprintsAndCancelsIt()
        {
            using (var broker = AbrirBroker())
            using (CerrarMensajes())
            {
                broker.AgregarFolios(1);
                // Console output is captured so that the sample's messages can be checked
                // afterwards.
                var salida = new StringWriter();
                TextWriter consola = Console.Out;
                Console.SetOut(salida);
                try
                {
                    // Runs the sample on this database with note NV-1 and the cancel step,
                    // expecting exit code 0.
                    Assert.Equal(0, FacturaEjemplo.Program.Main(new[] { "enterprise_test_lorroro", "NV-1", "cancelar" }));
                }
                finally
                {
                    // Restores the original writer even if Main throws, so later tests still write
                    // to the console.
                    Console.SetOut(consola);
                }
                // The sample invoices NV-1 under folio FNV-1.
                string uuid = db.Leer("SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = 'FNV-1'");
                Assert.Contains("Factura FNV-1 (v3): timbrada", salida.ToString());
                Assert.Contains("Versión impresa de " + uuid, salida.ToString());
                // A status of 2 after cancelling, the same code the cancellation test expects.
                Assert.Contains("Estatus SAT: 2", salida.ToString());
            }
        }
    }
}
