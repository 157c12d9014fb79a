using System;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using CfdiBroker;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LorroRo;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;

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
    public class LorroRoTests : IClassFixture<LorroRoTests.BaseDeDatos>
    {
        private const string Rfc = "EKU9003173C9";

        public class BaseDeDatos
        {
            public readonly string Conexion;

            public BaseDeDatos()
            {
                string raiz = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(raiz, "db", "setup.sh")))
                    raiz = Path.GetDirectoryName(raiz.TrimEnd('/'));
                Process p = Process.Start(new ProcessStartInfo("bash", "\"" + Path.Combine(raiz, "db", "setup.sh") + "\" \"" + Path.Combine(Path.GetTempPath(), "lorroro_tests") + "\" enterprise_test_lorroro") { UseShellExecute = false });
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
                Conexion = "Driver={MariaDB Unicode};Server=127.0.0.1;Database=enterprise_test_lorroro;Uid=enterprise_test_lorroro;Pwd=" +
                    (Environment.GetEnvironmentVariable("DB_PASSWORD") ?? "enterprise") + ";";

                // The company's CSD, made here: a self-signed certificate of the RFC, its encrypted PKCS#8 key and the
                // key's password as the suite keeps it.
                var generador = new RsaKeyPairGenerator();
                generador.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
                AsymmetricCipherKeyPair llaves = generador.GenerateKeyPair();
                var certificado = new X509V3CertificateGenerator();
                certificado.SetSerialNumber(BigInteger.ValueOf(1207));
                certificado.SetIssuerDN(new X509Name("CN=" + Rfc));
                certificado.SetSubjectDN(new X509Name("CN=" + Rfc));
                certificado.SetNotBefore(DateTime.UtcNow.AddDays(-1));
                certificado.SetNotAfter(DateTime.UtcNow.AddYears(2));
                certificado.SetPublicKey(llaves.Public);
                byte[] cer = certificado.Generate(new Asn1SignatureFactory("SHA256WITHRSA", llaves.Private)).GetEncoded();
                byte[] key = PrivateKeyFactory.EncryptKey(PkcsObjectIdentifiers.PbeWithShaAnd3KeyTripleDesCbc, "clave123".ToCharArray(), new byte[8], 1024, llaves.Private);
                string clave = Convert.ToBase64String(new PS_Factura_Common.Crypto.Utils().Encrypt(Encoding.UTF8.GetBytes("clave123")));

                Ejecutar("UPDATE tblParametrosGenerales SET FE_CERTIFICADO = ?, FE_LLAVE = ?, FE_LLAVEPWD = ?", Convert.ToBase64String(cer), Convert.ToBase64String(key), clave);
                Ejecutar("UPDATE tblEmpresa SET NOM_EMP = 'ESCUELA KEMPER URGATE', DIR1_EMP = 'AV. REFORMA', EXT_EMP = '100', COL_EMP = 'CENTRO', CP_EMP = '20000', " +
                         "RFC1_EMP = ?, COD_CD = 'AGS', COD_EDO = 'AGS', COD_PAIS = 'MEX', EXPEDICION = 1 WHERE COD_EMPRESA = 1", Rfc);
                string[] datos =
                {
                    "INSERT INTO tblExpedicion VALUES (1, 'AGUASCALIENTES, AGS.')",
                    "INSERT INTO tblRegimenEmpresa VALUES (1, '601', 1)",
                    "INSERT INTO tblServiciosElec (PSE_USUARIO, PSE_PASSWORD) VALUES ('usuario', 'Y2xhdmU=')",
                    "INSERT INTO tblCiudad VALUES ('AGS', 'AGUASCALIENTES', 'AGUASCALIENTES')",
                    "INSERT INTO tblEstado (COD_EST, DES_EST) VALUES ('AGS', 'AGUASCALIENTES')",
                    "INSERT INTO tblPais (COD_PAIS, DES_PAIS, NOM_PAIS) VALUES ('MEX', 'MEXICO', 'MEX')",
                    "INSERT IGNORE INTO tblMonedas (COD_MON, DES_MON, TIP_CAM) VALUES (1, 'PESOS', 1)",
                    "INSERT INTO tblTipoImpuesto VALUES (1, 'IVA')",
                    "INSERT INTO tblImpuestos (COD_IMP, DES_IMP, POR_IMP, GRAVA_IMP, TIPO_IMP, EN_IMPORTE, CLAVE_CFDI) VALUES (0, 'SIN IMPUESTO', 0, 0, 1, 9, ''), (1, 'IVA 16%', 16, 1, 1, 0, '002')",
                    "INSERT INTO tblFormasPago (COD_FRP, DES_FRP, CLAVE_SAT) VALUES (1, 'EFECTIVO', '01')",
                    "INSERT INTO tblCatUnidades (COD_UND, DES_UND, CVE_CFDI) VALUES ('PZA', 'PIEZA', 'H87')",
                    "INSERT INTO tblCatArticulos (COD1_ART, DES1_ART, COD_IMP, UND_CFDI, CVE_CFDI) VALUES ('REF600', 'REFRESCO 600 ML', 1, 'H87', '50202306')",
                    "INSERT INTO tblCatClientes (COD_CLI, NOM_CLI, RFC_CLI, CALL_NUM, NUM_EXT, COL_CLI, COP_CLI, COD_CID, COD_EST, COD_PAIS, RIF_CFDI) " +
                        "VALUES ('C1', 'COMERCIAL DEL CENTRO SA DE CV', 'CCE010101AB1', 'CALLE 1', '10', 'CENTRO', '20000', 'AGS', 'AGS', 'MEX', 'G01')",
                    "INSERT INTO tblGralVentas (REF_DOC, FOL_GRL, FEC_DOC, HORA_DOC, COD_CLI, SUB_DOC, IVA_DOC, TOT_DOC, TOT_PAG, STS_DOC) VALUES ('NV-1', 'NV-1', CURDATE(), CURTIME(), 'C1', 100, 16, 116, 116, 2)",
                    "INSERT INTO tblRenVentas (REF_DOC, NUM_REN, COD1_ART, COD_UND, CAN_ART, PCIO_VEN, IMP1_ART, IMP1_REG, IMP_SINDESC) VALUES ('NV-1', 1, 'REF600', 'PZA', 2, 50, 16, 16, 100)",
                    "INSERT INTO tblAuxCaja (REF_DOC, COD_FRP, IMP_MBA) VALUES ('NV-1', 1, 116)",
                };
                foreach (string sql in datos)
                    Ejecutar(sql);
                foreach (string folio in new[] { "F-1", "F-2" })
                {
                    // What the point of sale writes when it invoices the sale note.
                    Ejecutar("INSERT INTO tblFacturasEnc (FOLIO_FAC, FEC_FAC, HORA_FAC, COD_CLI, SUB_DOC, IVA_DOC, TOT_DOC, FOL_GRL, USO_CFDI) " +
                             "SELECT ?, FEC_DOC, HORA_DOC, COD_CLI, SUB_DOC, IVA_DOC, TOT_DOC, REF_DOC, 'G01' FROM tblGralVentas WHERE REF_DOC = 'NV-1'", folio);
                    Ejecutar("INSERT INTO tblFacturasRen (FOLIO_FAC, NUM_MOV, COD1_ART, COD_UND, CAN_ART, PCIO_VEN, PCIO_UNI, IMP1_ART, IMP1_REG, COD1_IMP, IMP_SINDESC, FOLIO_NV) " +
                             "SELECT ?, NUM_REN, COD1_ART, COD_UND, CAN_ART, PCIO_VEN, PCIO_VEN, IMP1_ART, IMP1_REG, 1, IMP_SINDESC, REF_DOC FROM tblRenVentas WHERE REF_DOC = 'NV-1'", folio);
                    Ejecutar("INSERT INTO tblNotasPorFactura VALUES ('NV-1', ?, 116)", folio);
                }
            }

            public string Leer(string sql, params object[] valores)
            {
                using (var cnn = new OdbcConnection(Conexion))
                using (var cmd = new OdbcCommand(sql, cnn))
                {
                    cnn.Open();
                    foreach (var v in valores) cmd.Parameters.AddWithValue("p", v);
                    return Convert.ToString(cmd.ExecuteScalar());
                }
            }

            private void Ejecutar(string sql, params object[] valores)
            {
                using (var cnn = new OdbcConnection(Conexion))
                using (var cmd = new OdbcCommand(sql, cnn))
                {
                    cnn.Open();
                    foreach (var v in valores) cmd.Parameters.AddWithValue("p", v);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        private readonly BaseDeDatos db;

        public LorroRoTests(BaseDeDatos db)
        {
            this.db = db;
        }

        private static BrokerHost AbrirBroker()
        {
            var clientes = (System.ServiceModel.Configuration.ClientSection)System.Configuration.ConfigurationManager.GetSection("system.serviceModel/client");
            var broker = new BrokerHost(clientes.Endpoints[0].Address.ToString(), "buzon");
            broker.Open();
            return broker;
        }

        /// <summary>Closes every message box the builders show while the returned timer runs (on this thread).</summary>
        private static Timer CerrarMensajes()
        {
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                var mensaje = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !(f is frmPreviewRPT));
                if (mensaje != null) mensaje.Close();
            };
            timer.Start();
            return timer;
        }

        [Fact]
        public void InvoicingASaleNoteStampsItAndItsCancellationReadsBack()
        {
            using (var broker = AbrirBroker())
            using (CerrarMensajes())
            {
                broker.AgregarFolios(2);
                var builder = new CFDiBuilderV3(db.Conexion, "");
                Assert.True(builder.Generar("F-1", 1, "", false, false, 0, null, null, false, false, false), builder.strErrorMessage);

                var xml = new XmlDocument();
                xml.LoadXml(builder.strRespuestaXML);
                var ns = new XmlNamespaceManager(xml.NameTable);
                ns.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/3");
                ns.AddNamespace("tfd", "http://www.sat.gob.mx/TimbreFiscalDigital");
                Assert.Equal("100.00", xml.DocumentElement.GetAttribute("SubTotal"));
                Assert.Equal("116.00", xml.DocumentElement.GetAttribute("Total"));
                Assert.Equal("01", xml.DocumentElement.GetAttribute("FormaPago"));
                var traslado = (XmlElement)xml.SelectSingleNode("//cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado", ns);
                Assert.Equal("002", traslado.GetAttribute("Impuesto"));
                Assert.Equal("16.00", traslado.GetAttribute("Importe"));
                var receptor = (XmlElement)xml.SelectSingleNode("//cfdi:Receptor", ns);
                Assert.Equal("CCE010101AB1", receptor.GetAttribute("Rfc"));
                Assert.Equal("COMERCIAL DEL CENTRO SA DE CV", receptor.GetAttribute("Nombre"));
                string uuid = xml.SelectSingleNode("//tfd:TimbreFiscalDigital/@UUID", ns).Value;
                Assert.Equal(uuid, db.Leer("SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = 'F-1' AND TIPO_COMPROBANTE = 1"));

                string mensaje;
                Assert.Equal(2, new CFDiBuilderV3(db.Conexion, "").CancelaFacturaConAceptacion("F-1", "1", out mensaje));
                Assert.Equal(2, new CFDiBuilderV3(db.Conexion, "").ConsultarEstatusComprobante(uuid, true, out mensaje));
            }
        }

        [Fact]
        public void WithoutFoliosTheBrokerRefusesAndTheInvoiceIsPending()
        {
            using (AbrirBroker())
            using (CerrarMensajes())
            {
                var builder = new CFDiBuilderV3(db.Conexion, "");
                Assert.False(builder.Generar("F-2", 1, "", false, false, 0, null, null, false, false, false));
                Assert.Contains("T01", builder.strErrorMessage);
                Assert.Contains("T01", db.Leer("SELECT MENSAJE FROM tblFEPendientes WHERE FOLIO = 'F-2' AND TIPO_DOC = '01'"));
                Assert.Equal("", db.Leer("SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = 'F-2'"));
            }
        }

        [Fact]
        public void ValidatorV3RefusesAMissingReceiverRfcOrAZeroTotal()
        {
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
                Assert.True(validador.Execute(solicitud()));
                var sinRfc = solicitud();
                sinRfc.Receptor.RFC = "";
                Assert.False(validador.Execute(sinRfc));
                var sinTotal = solicitud();
                sinTotal.TotalFacturar = 0;
                Assert.False(validador.Execute(sinTotal));
                Assert.True(validador.Execute(sinTotal, false));
            }
        }
    }
}
