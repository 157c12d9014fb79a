/*
 * Runs CFDI invoicing end to end on one seeded database: a class fixture builds and fills it once,
 * and each test drives the builders (CFDiBuilderV3, CFDiBuilderV4, FacturaElectronica8) or the
 * validators, then reads back the produced XML and the rows left in tblFacturaElectronica and
 * tblFEPendientes. Every test in the class shares the fixture's database, so each one works on its
 * own folios (F-1, F-2, F'4, F-5, F-6/F-7, G-1, NV-60, ANT-1/F-10), and what one test writes stays
 * for the next. Tests that stamp open the broker first and call AgregarFolios before building.
 * They also keep a message-closing timer running for the whole call.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LorroRo;
using Xunit;
using static Tests.Comun;

namespace Tests
{
    /// <summary>Classes that self-host the broker stand-in on the one "PSServiceUrl" address run alone, after the others.</summary>
    [CollectionDefinition("CfdiBroker", DisableParallelization = true)]
    public class CfdiBrokerCollection
    {
    }

    /// <summary>
    /// 007 CFDI 3.3 invoices (CFDiBuilderV3, as FacturaElectronica8 hands "v3" work to it) on a database of their own,
    /// enterprise_test_lorroro (db/setup.sh), against the broker stand-in self-hosted on the "PSServiceUrl" address.
    /// Sale note NV-1 (2 x 50.00 + 16% IVA = 116.00, paid in cash) of customer C1 is invoiced as F-1 and as F-2.
    /// The preview answers itself (appSetting RespuestaVistaPrevia); message boxes are closed by a timer.
    /// </summary>
    [Collection("CfdiBroker")]
    public partial class LorroRoTests : IClassFixture<LorroRoTests.BaseDeDatos>
    {
        /// <summary>
        /// Issuer RFC, written into tblEmpresa by the fixture and reused as Emisor.RFC in the
        /// validator requests so both paths describe the same issuer.
        /// </summary>
        private const string Rfc = "EKU9003173C9";

        /// <summary>
        /// Class fixture: xUnit builds one instance before the first test of the class and hands it
        /// to the constructor. Its constructor seeds the catalogs, sale notes and invoice rows that
        /// every test expects to find.
        /// </summary>
        public class BaseDeDatos
        {
            /// <summary>
            /// Connection string of enterprise_test_lorroro; every builder and every Leer/Ejecutar
            /// call goes through it.
            /// </summary>
            public readonly string Conexion;

            public BaseDeDatos()
            {
                // The second argument lists both databases separated by a space; only the first
                // one gets a connection string below.
                Comun.Instalar(Path.Combine(Path.GetTempPath(), "lorroro_tests"), "enterprise_test_lorroro enterprise_test_lorroro_asis");
                Conexion = Comun.Conexion("enterprise_test_lorroro");
                // Positions 0, 1 and 2 of Csd.Value go to the certificate, key and key-password
                // columns in that order, bound to the ? marks.
                Ejecutar("UPDATE tblParametrosGenerales SET FE_CERTIFICADO = ?, FE_LLAVE = ?, FE_LLAVEPWD = ?", Csd.Value[0], Csd.Value[1], Csd.Value[2]);
                // EXPEDICION = 1 points at the tblExpedicion row inserted next, and
                // COD_CD/COD_EDO/COD_PAIS match the 'AGS'/'MEX' catalog rows below.
                Ejecutar("UPDATE tblEmpresa SET NOM_EMP = 'ESCUELA KEMPER URGATE', DIR1_EMP = 'AV. REFORMA', EXT_EMP = '100', COL_EMP = 'CENTRO', CP_EMP = '20000', " +
                         "RFC1_EMP = ?, COD_CD = 'AGS', COD_EDO = 'AGS', COD_PAIS = 'MEX', EXPEDICION = 1 WHERE COD_EMPRESA = 1", Rfc);
                // Sale note NV-1 traced: one line of 2 x 50 gives IMP_SINDESC 100, and IVA 16%
                // gives 16, so the header holds 100 + 16 = 116. Cash form 1 carries key '01', and
                // tax 1 carries '002'. The tests read these back as SubTotal 100.00, Total 116.00,
                // FormaPago 01 and Traslado Impuesto 002/16.00. INSERT IGNORE on tblMonedas skips
                // the row when currency 1 is already there.
                string[] datos =
                {
                    "INSERT INTO tblExpedicion VALUES (1, 'AGUASCALIENTES, AGS.')",
                    "INSERT INTO tblRegimenEmpresa VALUES (1, '601', 1)",
                    "INSERT INTO tblServiciosElec (PSE_USUARIO, PSE_PASSWORD) VALUES ('usuario', 'Y2xhdmU=')",
                    "INSERT INTO tblCiudad (COD_CID, DES_CID, MUN_CID) VALUES ('AGS', 'AGUASCALIENTES', 'AGUASCALIENTES')",
                    "INSERT INTO tblEstado (COD_EST, DES_EST) VALUES ('AGS', 'AGUASCALIENTES')",
                    "INSERT INTO tblPais (COD_PAIS, DES_PAIS, NOM_PAIS) VALUES ('MEX', 'MEXICO', 'MEX')",
                    "INSERT IGNORE INTO tblMonedas (COD_MON, DES_MON, TIP_CAM) VALUES (1, 'PESOS', 1)",
                    "INSERT INTO tblTipoImpuesto VALUES (1, 'IVA')",
                    "INSERT INTO tblImpuestos (COD_IMP, DES_IMP, POR_IMP, GRAVA_IMP, TIPO_IMP, EN_IMPORTE, CLAVE_CFDI) VALUES (0, 'SIN IMPUESTO', 0, 0, 1, 9, ''), (1, 'IVA 16%', 16, 1, 1, 0, '002')",
                    "INSERT INTO tblFormasPago (COD_FRP, DES_FRP, CLAVE_SAT) VALUES (1, 'EFECTIVO', '01')",
                    "INSERT INTO tblCatUnidades (COD_UND, DES_UND, CVE_CFDI) VALUES ('PZA', 'PIEZA', 'H87')",
                    "INSERT INTO tblCatArticulos (COD1_ART, DES1_ART, COD_IMP, UND_CFDI, CVE_CFDI) VALUES ('REF600', 'REFRESCO 600 ML', 1, 'H87', '50202306')",
                    "INSERT INTO tblCatClientes (COD_CLI, NOM_CLI, RFC_CLI, CALL_NUM, NUM_EXT, COL_CLI, COP_CLI, COD_CID, COD_EST, COD_PAIS, RIF_CFDI) " +
                        "VALUES ('C1', 'COMERCIAL DEL CENTRO SA DE CV', 'CCE010101AB1', 'CALLE 1', '10', 'CENTRO', '20010', 'AGS', 'AGS', 'MEX', 'G01')",
                    "UPDATE tblCatClientes SET REGIMEN = '601' WHERE COD_CLI = 'C1'",
                    "INSERT INTO tblGralVentas (REF_DOC, FOL_GRL, FEC_DOC, HORA_DOC, COD_CLI, SUB_DOC, IVA_DOC, TOT_DOC, TOT_PAG, STS_DOC) VALUES ('NV-1', 'NV-1', CURDATE(), CURTIME(), 'C1', 100, 16, 116, 116, 2)",
                    "INSERT INTO tblRenVentas (REF_DOC, NUM_REN, COD1_ART, COD_UND, CAN_ART, PCIO_VEN, IMP1_ART, IMP1_REG, IMP_SINDESC) VALUES ('NV-1', 1, 'REF600', 'PZA', 2, 50, 16, 16, 100)",
                    "INSERT INTO tblAuxCaja (REF_DOC, COD_FRP, IMP_MBA) VALUES ('NV-1', 1, 116)",
                };
                // Runs the whole batch on the fixture's connection; the customer's REGIMEN update
                // only works because the INSERT of C1 comes before it in the array.
                Comun.Ejecutar(Conexion, datos);
                // Sale notes NV-6 and NV-7, copies of NV-1 sold on credit, for the invoices a payment pays.
                foreach (string nota in new[] { "NV-6", "NV-7" })
                {
                    // Unlike NV-1, TOT_PAG is left out and no tblAuxCaja row is added, so these
                    // notes record no cash received.
                    Ejecutar("INSERT INTO tblGralVentas (REF_DOC, FOL_GRL, FEC_DOC, HORA_DOC, COD_CLI, SUB_DOC, IVA_DOC, TOT_DOC, STS_DOC) SELECT ?, ?, FEC_DOC, HORA_DOC, COD_CLI, SUB_DOC, IVA_DOC, TOT_DOC, 2 FROM tblGralVentas WHERE REF_DOC = 'NV-1'", nota, nota);
                    // Copies NV-1's single line, so NV-6 and NV-7 each total 116.00, the prior
                    // balance the payment test expects for F-6 and F-7.
                    Ejecutar("INSERT INTO tblRenVentas (REF_DOC, NUM_REN, COD1_ART, COD_UND, CAN_ART, PCIO_VEN, IMP1_ART, IMP1_REG, IMP_SINDESC) SELECT ?, NUM_REN, COD1_ART, COD_UND, CAN_ART, PCIO_VEN, IMP1_ART, IMP1_REG, IMP_SINDESC FROM tblRenVentas WHERE REF_DOC = 'NV-1'", nota);
                }
                // Runs after the INSERT IGNORE so the abbreviation is set whether the currency row
                // was new or already present.
                Ejecutar("UPDATE tblMonedas SET ABREVIA = 'MXN' WHERE COD_MON = 1");
                // Each folio gets a header, its lines and a link row. Only F-6 and F-7 point at
                // their own notes. Example: "F-6".Substring(2) is "6", so it links to NV-6; every
                // other folio, including "F'4", links to NV-1.
                foreach (string folio in new[] { "F-1", "F-2", "F'4", "F-5", "F-6", "F-7", "F-8", "T-1" })
                {
                    string nv = folio == "F-6" || folio == "F-7" ? "NV-" + folio.Substring(2) : "NV-1";
                    // What the point of sale writes when it invoices the sale note.
                    Ejecutar("INSERT INTO tblFacturasEnc (FOLIO_FAC, FEC_FAC, HORA_FAC, COD_CLI, SUB_DOC, IVA_DOC, TOT_DOC, FOL_GRL, USO_CFDI) " +
                             "SELECT ?, FEC_DOC, HORA_DOC, COD_CLI, SUB_DOC, IVA_DOC, TOT_DOC, REF_DOC, 'G01' FROM tblGralVentas WHERE REF_DOC = ?", folio, nv);
                    // PCIO_VEN fills both PCIO_VEN and PCIO_UNI, COD1_IMP is fixed at tax 1 (IVA
                    // 16%), and the join copies the article's product and unit keys (50202306,
                    // H87) that the 4.0 test checks.
                    Ejecutar("INSERT INTO tblFacturasRen (FOLIO_FAC, NUM_MOV, COD1_ART, COD_UND, CAN_ART, PCIO_VEN, PCIO_UNI, IMP1_ART, IMP1_REG, COD1_IMP, IMP_SINDESC, FOLIO_NV, CVEART_CFDI, UND_CFDI) " +
                             "SELECT ?, R.NUM_REN, R.COD1_ART, R.COD_UND, R.CAN_ART, R.PCIO_VEN, R.PCIO_VEN, R.IMP1_ART, R.IMP1_REG, 1, R.IMP_SINDESC, R.REF_DOC, A.CVE_CFDI, A.UND_CFDI " +
                             "FROM tblRenVentas AS R JOIN tblCatArticulos AS A ON A.COD1_ART = R.COD1_ART WHERE R.REF_DOC = ?", folio, nv);
                    // The amount is 116 for every folio, which equals each linked note's total.
                    // Values are positional, so they follow the table's column order.
                    Ejecutar("INSERT INTO tblNotasPorFactura VALUES (?, ?, 116)", nv, folio);
                }
            }

            /// <summary>
            /// Values bind to the ? marks in order, so text such as the folio F'4 goes in as a
            /// parameter and not into the SQL string.
            /// </summary>
            public string Leer(string sql, params object[] valores)
            {
                return Comun.Leer(Conexion, sql, valores);
            }

            /// <summary>
            /// Goes through Leer and drops its result, so statements and queries share one
            /// parameter path.
            /// </summary>
            public void Ejecutar(string sql, params object[] valores)
            {
                Leer(sql, valores);
            }
        }

        /// <summary>
        /// Same instance for every test of the class, so rows written in one test are visible in
        /// later ones.
        /// </summary>
        private readonly BaseDeDatos db;

        public LorroRoTests(BaseDeDatos db)
        {
            this.db = db;
        }

        /// <summary>Closes every message box the builders show while the returned timer runs (on this thread).</summary>
        private static Timer CerrarMensajes()
        {
            // A Windows Forms timer raises Tick on this thread's message loop. A modal message box
            // pumps that loop, so the timer can fire while the builder waits on the box. Interval
            // is 200 ms.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // Skips frmPreviewRPT windows and closes one other open form per tick; several
                // boxes in a row are closed over successive ticks.
                var mensaje = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !(f is frmPreviewRPT));
                if (mensaje != null) mensaje.Close();
            };
            timer.Start();
            // Returned so the caller's using disposes it, which ends the closing once the test's
            // block exits.
            return timer;
        }

        [Fact]
        public void InvoicingASaleNoteStampsItAndItsCancellationReadsBack()
        {
            using (var broker = AbrirBroker())
            using (CerrarMensajes())
            {
                // Two folios for this test's stamp.
                broker.AgregarFolios(2);
                var builder = new CFDiBuilderV3(db.Conexion, "");
                // Invoice type 1 for F-1; the builder's error text becomes the assertion message
                // when Generar returns false.
                Assert.True(builder.Generar("F-1", 1, "", false, false, 0, null, null, false, false, false), builder.strErrorMessage);

                var xml = new XmlDocument();
                xml.LoadXml(builder.strRespuestaXML);
                var ns = new XmlNamespaceManager(xml.NameTable);
                // The 3.3 document and its stamp use different namespaces, so both prefixes are
                // needed for the XPath below.
                ns.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/3");
                ns.AddNamespace("tfd", "http://www.sat.gob.mx/TimbreFiscalDigital");
                // From NV-1's data: 2 x 50 = 100.00 before tax, plus 16.00 IVA = 116.00.
                Assert.Equal("100.00", xml.DocumentElement.GetAttribute("SubTotal"));
                Assert.Equal("116.00", xml.DocumentElement.GetAttribute("Total"));
                Assert.Equal("01", xml.DocumentElement.GetAttribute("FormaPago"));
                var traslado = (XmlElement)xml.SelectSingleNode("//cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado", ns);
                Assert.Equal("002", traslado.GetAttribute("Impuesto"));
                Assert.Equal("16.00", traslado.GetAttribute("Importe"));
                var receptor = (XmlElement)xml.SelectSingleNode("//cfdi:Receptor", ns);
                Assert.Equal("CCE010101AB1", receptor.GetAttribute("Rfc"));
                Assert.Equal("COMERCIAL DEL CENTRO SA DE CV", receptor.GetAttribute("Nombre"));
                // The stamp's UUID must equal the one stored for F-1 as type 1, which ties the
                // returned XML to the database row.
                string uuid = xml.SelectSingleNode("//tfd:TimbreFiscalDigital/@UUID", ns).Value;
                Assert.Equal(uuid, db.Leer("SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = 'F-1' AND TIPO_COMPROBANTE = 1"));

                string mensaje;
                // Fresh builders each time. Code 2 here is the same value the F-5 test gets only
                // after a cancellation that carries its substitute UUID, and the status query
                // repeats it for the same UUID.
                Assert.Equal(2, new CFDiBuilderV3(db.Conexion, "").CancelaFacturaConAceptacion("F-1", "1", out mensaje));
                Assert.Equal(2, new CFDiBuilderV3(db.Conexion, "").ConsultarEstatusComprobante(uuid, true, out mensaje));
            }
        }

        [Fact]
        public void WithoutFoliosTheBrokerRefusesAndTheInvoiceIsPending()
        {
            // No AgregarFolios call here, unlike the stamping tests.
            using (AbrirBroker())
            using (CerrarMensajes())
            {
                var builder = new CFDiBuilderV3(db.Conexion, "");
                // F-2 is the same NV-1 invoice as F-1, so the refusal comes from the broker and
                // not from the data. The T01 text must appear both in strErrorMessage and in the
                // tblFEPendientes row for document type '01'.
                Assert.False(builder.Generar("F-2", 1, "", false, false, 0, null, null, false, false, false));
                Assert.Contains("T01", builder.strErrorMessage);
                Assert.Contains("T01", db.Leer("SELECT MENSAJE FROM tblFEPendientes WHERE FOLIO = 'F-2' AND TIPO_DOC = '01'"));
                // No UUID is stored for a refused invoice; the row's value reads as "".
                Assert.Equal("", db.Leer("SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = 'F-2'"));
            }
        }

        [Fact]
        public void ValidatorV3RefusesAMissingReceiverRfcOrAZeroTotal()
        {
            // A factory, so each case mutates its own request and the cases cannot leak into one
            // another.
            Func<CFDiRequestV3> solicitud = () => new CFDiRequestV3
            {
                Folio = "F-9", SubTotal = 100, TotalFacturar = 116,
                Emisor = new Emisor { RFC = Rfc, RazonSocial = "ESCUELA KEMPER URGATE" },
                Receptor = new ReceptorV3 { RFC = "CCE010101AB1", RazonSocial = "COMERCIAL DEL CENTRO SA DE CV" },
                Conceptos = new System.Collections.Generic.List<ConceptoV33> { new ConceptoV33 { Clave = "REF600", Unidad = "PZA", Descripcion = "REFRESCO 600 ML", Cantidad = 2, Importe = 100 } }
            };
            var validador = new CFDiValidatorV3();
            using (CerrarMensajes())
            {
                // Baseline: the full request passes before any field is broken.
                Assert.True(validador.Execute(solicitud()));
                var sinRfc = solicitud();
                sinRfc.Receptor.RFC = "";
                Assert.False(validador.Execute(sinRfc));
                var sinTotal = solicitud();
                sinTotal.TotalFacturar = 0;
                Assert.False(validador.Execute(sinTotal));
                // The same zero-total request passes when the second argument is false.
                Assert.True(validador.Execute(sinTotal, false));
            }
        }

        private static FacturaElectronica8 PuntoDeVenta(BaseDeDatos db)
        {
            // Point-of-sale entry over the fixture's connection, with the same empty second
            // argument the builders get.
            return new FacturaElectronica8(db.Conexion, "");
        }

        /// <summary>GeneraFactura "v4" as the point of sale calls it: invoice type 1, no payment method, no global data.</summary>
        private static bool FacturarV4(FacturaElectronica8 pdv, string folio)
        {
            // Invoice type 1 for the given folio, with the six trailing strings left empty.
            return pdv.GeneraFactura("v4", folio, 1, "", false, false, 0, null, null, false, false, false, "", "", "", "", "", "");
        }

        [Fact]
        public void ASaleNoteInvoicedAs40MatchesTheNoteAndItsReceiver()
        {
            using (var broker = AbrirBroker())
            using (CerrarMensajes())
            {
                // One folio for the single F'4 stamp.
                broker.AgregarFolios(1);
                var pdv = PuntoDeVenta(db);
                // a folio with an apostrophe, taken as a value
                Assert.True(FacturarV4(pdv, "F'4"), pdv.strErrorMessage);

                var xml = new XmlDocument();
                xml.LoadXml(pdv.strRespuestaXML);
                var ns = new XmlNamespaceManager(xml.NameTable);
                ns.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/4");
                Assert.Equal("4.0", xml.DocumentElement.GetAttribute("Version"));
                Assert.Equal("I", xml.DocumentElement.GetAttribute("TipoDeComprobante"));
                Assert.Equal("100.00", xml.DocumentElement.GetAttribute("SubTotal"));
                Assert.Equal("116.00", xml.DocumentElement.GetAttribute("Total"));
                Assert.Equal("01", xml.DocumentElement.GetAttribute("FormaPago"));
                var traslado = (XmlElement)xml.SelectSingleNode("//cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado", ns);
                Assert.Equal("002", traslado.GetAttribute("Impuesto"));
                Assert.Equal("16.00", traslado.GetAttribute("Importe"));
                var receptor = (XmlElement)xml.SelectSingleNode("//cfdi:Receptor", ns);
                Assert.Equal("CCE010101AB1", receptor.GetAttribute("Rfc"));
                // 20010 is C1's COP_CLI, 601 comes from the REGIMEN update, and G01 from USO_CFDI
                // in the invoice header.
                Assert.Equal("20010", receptor.GetAttribute("DomicilioFiscalReceptor"));
                Assert.Equal("601", receptor.GetAttribute("RegimenFiscalReceptor"));
                Assert.Equal("G01", receptor.GetAttribute("UsoCFDI"));
                var concepto = (XmlElement)xml.SelectSingleNode("//cfdi:Concepto", ns);
                // Both keys come through tblFacturasRen from the REF600 catalog row.
                Assert.Equal(new[] { "50202306", "H87" }, new[] { concepto.GetAttribute("ClaveProdServ"), concepto.GetAttribute("ClaveUnidad") });
                Assert.NotEqual("", db.Leer("SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = ? AND TIPO_COMPROBANTE = 1", "F'4"));
            }
        }

        [Fact]
        public void ACancellationWithMotive01NeedsTheSubstituteUuid()
        {
            using (var broker = AbrirBroker())
            using (CerrarMensajes())
            {
                broker.AgregarFolios(1);
                var pdv = PuntoDeVenta(db);
                Assert.True(FacturarV4(pdv, "F-5"), pdv.strErrorMessage);
                string uuid = db.Leer("SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = 'F-5' AND TIPO_COMPROBANTE = 1"), mensaje;

                // Motive 01 with an empty substitute UUID gives 0, and the status query then gives
                // 1. Repeating it with a GUID as substitute gives 2, and the status then gives 2.
                Assert.Equal(0, pdv.CancelaFactura("v4", "F-5", "1", out mensaje, "01", "Comprobante emitido con errores con relación", ""));
                Assert.Equal(1, pdv.ConsultarEstatusComprobante("v4", uuid, true, out mensaje));
                Assert.Equal(2, pdv.CancelaFactura("v4", "F-5", "1", out mensaje, "01", "Comprobante emitido con errores con relación", Guid.NewGuid().ToString()));
                Assert.Equal(2, pdv.ConsultarEstatusComprobante("v4", uuid, true, out mensaje));
            }
        }

        [Fact]
        public void ValidatorV4PassesAGoodRequestAndRefusesWhatItChecks()
        {
            // The passing request carries a customs number of four groups split by double spaces,
            // the issuer's regime 601 and an empty DomicilioFiscal.
            Func<CFDiRequestV4> solicitud = () => new CFDiRequestV4
            {
                Folio = "F-9", SubTotal = 100, TotalFacturar = 116,
                Emisor = new Emisor { RFC = Rfc, RazonSocial = "ESCUELA KEMPER URGATE", DomicilioFiscal = new DomicilioFiscal(), RegimenesFiscales = new System.Collections.Generic.List<string> { "601" } },
                Receptor = new ReceptorV4 { RFC = "CCE010101AB1", RazonSocial = "COMERCIAL DEL CENTRO SA DE CV" },
                Conceptos = new System.Collections.Generic.List<ConceptoV4> { new ConceptoV4 { Clave = "REF600", Descripcion = "REFRESCO 600 ML", Cantidad = 2, Importe = 100,
                    InformacionDeAduana = new System.Collections.Generic.List<InformacionAduanal> { new InformacionAduanal { NumeroPedimento = "21  47  3807  8003832" } } } }
            };
            var validador = new CFDiValidatorV4();
            using (CerrarMensajes())
            {
                Assert.True(validador.Execute(solicitud()));

                var pedimento = solicitud();
                // A 13-character value with no spaces is refused.
                pedimento.Conceptos[0].InformacionDeAduana[0].NumeroPedimento = "2147380780038";
                Assert.False(validador.Execute(pedimento));

                var ceros = solicitud();
                ceros.SubTotal = 0;
                Assert.False(validador.Execute(ceros));
                // As in the 3.3 validator, the zero-subtotal request passes when the second
                // argument is false.
                Assert.True(validador.Execute(ceros, false));

                var clabe = solicitud();
                clabe.Complemento = new Complemento();
                // A payroll complement whose CLABE has 17 digits makes an otherwise good request
                // fail; the perception and deduction arrays are empty.
                clabe.Complemento.Complementos.Add(new Nomina { TipoRegimen = 2, RiesgoPuesto = 1, CLABE = "01234567890123456",
                    Percepciones = new NominaPercepciones { Percepcion = new NominaPercepcionesPercepcion[0] }, Deducciones = new NominaDeducciones { Deduccion = new NominaDeduccionesDeduccion[0] } });
                Assert.False(validador.Execute(clabe));

                var ordinaria = solicitud();
                ordinaria.Complemento = new Complemento();
                ordinaria.Complemento.Complementos.Add(new NominaV2 { TipoNomina = "O", Receptor = new NominaReceptor { PeriodicidadPago = "99" },
                    Percepciones = new NominaPercepciones_v33 { Percepcion = new NominaPercepcionesPercepcion_v33[0] }, Deducciones = new NominaDeducciones_v33 { Deduccion = new NominaDeduccionesDeduccion_v33[0] } });
                // Ordinary payroll ("O") with periodicity "99" is refused; changing only that
                // field to "04" makes the same request pass.
                Assert.False(validador.Execute(ordinaria));
                ordinaria.Complemento.Complementos.OfType<NominaV2>().First().Receptor.PeriodicidadPago = "04";
                Assert.True(validador.Execute(ordinaria));
            }
        }

        [Fact]
        public void APaymentComplementOverTwoInvoicesCarriesTheirBalances()
        {
            using (var broker = AbrirBroker())
            using (CerrarMensajes())
            {
                // Three folios: F-6, F-7 and the payment PAG-1.
                broker.AgregarFolios(3);
                var pdv = PuntoDeVenta(db);
                foreach (string folio in new[] { "F-6", "F-7" })
                    Assert.True(pdv.GeneraFactura("v4", folio, 1, "", false, false, 0, "PPD", null, false, false, false, "", "", "", "", "", ""), pdv.strErrorMessage);
                // Payment PAG-1 in cash: 50.00 of F-6 (NV-6) and all 116.00 of F-7 (NV-7).
                Pago("PAG-1", "NV-6", "NV-7");

                // Payment document type 6; its XML is read from tblFacturaElectronica, not from
                // strRespuestaXML.
                Assert.True(pdv.GeneraPagos("v4", "PAG-1", 6, "", false, false, 0, null, null, false, "CP01"));
                var xml = new XmlDocument();
                xml.LoadXml(db.Leer("SELECT XML_CFDI FROM tblFacturaElectronica WHERE FOLIO_INTERNO = 'PAG-1' AND TIPO_COMPROBANTE = 6"));
                Assert.Equal("P", xml.DocumentElement.GetAttribute("TipoDeComprobante"));
                var ns = new XmlNamespaceManager(xml.NameTable);
                ns.AddNamespace("pago20", "http://www.sat.gob.mx/Pagos20");
                // 50.00 for F-6 plus 116.00 for F-7 gives 166.00.
                Assert.Equal("166.00", ((XmlElement)xml.SelectSingleNode("//pago20:Pago", ns)).GetAttribute("Monto"));
                var f6 = (XmlElement)xml.SelectSingleNode("//pago20:DoctoRelacionado[@Folio='F-6']", ns);
                var f7 = (XmlElement)xml.SelectSingleNode("//pago20:DoctoRelacionado[@Folio='F-7']", ns);
                // F-6: 116.00 before, 50.00 paid, 116.00 - 50.00 = 66.00 left. F-7: 116.00 -
                // 116.00 = 0.00.
                Assert.Equal(new[] { "116.00", "50.00", "66.00" }, new[] { f6.GetAttribute("ImpSaldoAnt"), f6.GetAttribute("ImpPagado"), f6.GetAttribute("ImpSaldoInsoluto") });
                Assert.Equal(new[] { "116.00", "116.00", "0.00" }, new[] { f7.GetAttribute("ImpSaldoAnt"), f7.GetAttribute("ImpPagado"), f7.GetAttribute("ImpSaldoInsoluto") });
                // The related document is identified by F-6's stored stamp UUID.
                Assert.Equal(db.Leer("SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = 'F-6'"), f6.GetAttribute("IdDocumento"));
            }
        }

        [Fact]
        public void AGlobalInvoiceOfThreeTicketsAndTheReactivationOfTwo()
        {
            using (var broker = AbrirBroker())
            using (CerrarMensajes())
            {
                // Two folios: G-1 and the credit note from the reactivation.
                broker.AgregarFolios(2);
                // Tickets NV-8, NV-9 and NV-19 (copies of NV-1) of the general public, invoiced together as G-1 by the point of sale.
                string[] datos =
                {
                    "INSERT INTO tblCatClientes (COD_CLI, NOM_CLI, RFC_CLI, COP_CLI, COD_CID, COD_EST, COD_PAIS, REGIMEN) VALUES ('PG', 'PUBLICO EN GENERAL', 'XAXX010101000', '20000', 'AGS', 'AGS', 'MEX', '616')",
                    "INSERT INTO tblCatArticulos (COD1_ART, DES1_ART, UND_CFDI, CVE_CFDI) VALUES ('PS_CFDI_PUBLICOG_SAT', 'VENTA', 'ACT', '01010101')",
                    "INSERT INTO tblCatUnidades (COD_UND, DES_UND, CVE_CFDI) VALUES ('ACT', 'ACTIVIDAD', 'ACT')",
                    "INSERT INTO tblFacturasEnc (FOLIO_FAC, FEC_FAC, HORA_FAC, COD_CLI, SUB_DOC, IVA_DOC, TOT_DOC, SAT_MPAGO) VALUES ('G-1', CURDATE(), CURTIME(), 'PG', 300, 48, 348, 'PUE')",
                };
                // G-1's header holds 300 + 48 = 348, the three copies of NV-1 at 100 + 16 each.
                Ejecutar(db.Conexion, datos);
                TicketsEnGlobal("G-1", "PG", "PS_CFDI_PUBLICOG_SAT", "ACT", "NV-8", "NV-9", "NV-19");
                ImpuestoLocal("G-1", "NV-19");
                var pdv = PuntoDeVenta(db);
                // Type 0 with the global-period arguments; the period, month and year read back in
                // InformacionGlobal.
                Assert.True(pdv.GeneraFactura("v4", "G-1", 0, "", false, false, 0, null, null, false, false, false, "01", "Diario", "12", "Diciembre", "2026", ""), pdv.strErrorMessage);
                var xml = new XmlDocument();
                xml.LoadXml(pdv.strRespuestaXML);
                var ns = new XmlNamespaceManager(xml.NameTable);
                ns.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/4");
                // 348.00 of the header plus NV-19's 3.00 of local tax gives 351.00.
                Assert.Equal("351.00", xml.DocumentElement.GetAttribute("Total"));
                var global = (XmlElement)xml.SelectSingleNode("//cfdi:InformacionGlobal", ns);
                Assert.Equal(new[] { "01", "12", "2026" }, new[] { global.GetAttribute("Periodicidad"), global.GetAttribute("Meses"), global.GetAttribute("Año") });
                Assert.Equal("XAXX010101000", ((XmlElement)xml.SelectSingleNode("//cfdi:Receptor", ns)).GetAttribute("Rfc"));
                // One Concepto per ticket, three in all.
                Assert.Equal(3, xml.SelectNodes("//cfdi:Concepto", ns).Count);
                string uuid = db.Leer("SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = 'G-1'");

                // NV-9 and NV-19 are taken out of G-1: a credit note (E) for their 232.00 and NV-19's 3.00 of local tax, related (01) to the global invoice.
                Assert.True(pdv.ReactivarTicketEnGlobal("v4", "NV-9;NV-19", "G-1", 1, ""), pdv.strErrorMessage);
                xml.LoadXml(pdv.strRespuestaXML);
                Assert.Equal("E", xml.DocumentElement.GetAttribute("TipoDeComprobante"));
                Assert.Equal("235.00", xml.DocumentElement.GetAttribute("Total"));
                Assert.Equal("01", ((XmlElement)xml.SelectSingleNode("//cfdi:CfdiRelacionados", ns)).GetAttribute("TipoRelacion"));
                Assert.Equal(uuid, ((XmlElement)xml.SelectSingleNode("//cfdi:CfdiRelacionado", ns)).GetAttribute("UUID"));
                Assert.Equal("01", ((XmlElement)xml.SelectSingleNode("//cfdi:InformacionGlobal", ns)).GetAttribute("Periodicidad"));
            }
        }

        [Fact]
        public void ATicketLineWhollyReturnedIsNotBilled()
        {
            // Ticket NV-60: NV-1's 2 x 50.00, and one more piece sold and returned.
            db.Ejecutar("INSERT INTO tblGralVentas (REF_DOC, FOL_GRL, FEC_DOC, HORA_DOC, COD_CLI, SUB_DOC, IVA_DOC, TOT_DOC, TOT_PAG, STS_DOC) SELECT 'NV-60', 'NV-60', FEC_DOC, HORA_DOC, COD_CLI, SUB_DOC, IVA_DOC, TOT_DOC, TOT_PAG, 2 FROM tblGralVentas WHERE REF_DOC = 'NV-1'");
            db.Ejecutar("INSERT INTO tblRenVentas (REF_DOC, NUM_REN, COD1_ART, COD_UND, CAN_ART, PCIO_VEN, IMP1_ART, IMP1_REG, IMP_SINDESC, COD1_IMP, CAN_DEV) VALUES ('NV-60', 1, 'REF600', 'PZA', 2, 50, 16, 16, 100, 1, 0), ('NV-60', 2, 'REF600', 'PZA', 1, 50, 16, 8, 50, 1, 1)");
            db.Ejecutar("INSERT INTO tblAuxCaja (REF_DOC, COD_FRP, IMP_MBA) VALUES ('NV-60', 1, 116)");
            // As in a shop that has invoiced no sale note yet.
            db.Ejecutar("CREATE TABLE tblNotasPorFacturaAparte AS SELECT * FROM tblNotasPorFactura");
            db.Ejecutar("DELETE FROM tblNotasPorFactura");
            try
            {
                // Builds the request for NV-60 without stamping, so no broker is opened.
                var request = new CFDiBuilderV4(db.Conexion, "").GenerarTickets_PACIFIC("NV-60", false, false);
                Assert.Equal(100m, request.SubTotal);
                // "01" comes from NV-60's cash row in tblAuxCaja with form 1.
                Assert.Equal("01", request.FormaPago);
            }
            finally
            {
                // In finally so the links come back even when an assertion fails; later tests
                // still need them.
                db.Ejecutar("INSERT INTO tblNotasPorFactura SELECT * FROM tblNotasPorFacturaAparte");
                db.Ejecutar("DROP TABLE tblNotasPorFacturaAparte");
            }
        }

        [Fact]
        public void AnAdvanceIsAppliedToTheInvoiceOfTheNoteItPaid()
        {
            using (var broker = AbrirBroker())
            using (CerrarMensajes())
            {
                // Three folios: ANT-1, F-10 and the advance's application.
                broker.AgregarFolios(3);
                // Advance ANT-1 (116.00 in cash) paid sale note NV-10 (116.00), which the point of sale invoices as F-10.
                Anticipo("ANT-1", "ANT", "NV-10");
                NotaFacturada("NV-10", "F-10");
                var pdv = PuntoDeVenta(db);
                // Advance document type 7; its stored UUID must be non-empty before F-10 is
                // invoiced.
                Assert.True(pdv.GeneraFactura("v4", "ANT-1", 7, "", false, false, 0, null, null, false, false, false, "", "", "", "", "", ""), pdv.strErrorMessage);
                string anticipo = db.Leer("SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = 'ANT-1'");
                Assert.NotEqual("", anticipo);

                // F-10 is invoiced as type 1 with "G02" in the last argument.
                Assert.True(pdv.GeneraFactura("v4", "F-10", 1, "", false, false, 0, null, null, false, false, false, "", "", "", "", "", "G02"), pdv.strErrorMessage);
                // The invoice relates the advance (07), and the advance's application follows it: a credit note (E) of 116.00 related to the advance.
                var ns = new XmlNamespaceManager(new NameTable());
                ns.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/4");
                foreach (string tipo in new[] { "1", "7" })
                {
                    var xml = new XmlDocument();
                    xml.LoadXml(db.Leer("SELECT XML_CFDI FROM tblFacturaElectronica WHERE FOLIO_INTERNO = 'F-10' AND TIPO_COMPROBANTE = ?", tipo));
                    Assert.Equal(tipo == "1" ? "I" : "E", xml.DocumentElement.GetAttribute("TipoDeComprobante"));
                    Assert.Equal("116.00", xml.DocumentElement.GetAttribute("Total"));
                    Assert.Equal("07", ((XmlElement)xml.SelectSingleNode("//cfdi:CfdiRelacionados", ns)).GetAttribute("TipoRelacion"));
                    Assert.Equal(anticipo, ((XmlElement)xml.SelectSingleNode("//cfdi:CfdiRelacionado", ns)).GetAttribute("UUID"));
                }
            }
        }
    }
}
