using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel.Configuration;
using System.Text;
using System.Xml;
using CfdiBroker;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LansaNix.Framework.CFDi.Engine;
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
    /// <summary>005 CFDi engine against the broker stand-in, self-hosted on the "PSServiceUrl" address of App.config.</summary>
    [Collection("CfdiBroker")]
    public class EngineTests
    {
        private const string Rfc = "EKU9003173C9";
        private const string Clave = "12345678a";

        // A test CSD made at test time: the certificate and the encrypted PKCS#8 key in Base64, and the key's
        // password as the suite stores it (Base64 of PS_Factura_Common.Crypto.Utils.Encrypt).
        private static readonly Lazy<string[]> Csd = new Lazy<string[]>(() =>
        {
            var generador = new RsaKeyPairGenerator();
            generador.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            AsymmetricCipherKeyPair par = generador.GenerateKeyPair();
            var certificado = new X509V3CertificateGenerator();
            certificado.SetSerialNumber(BigInteger.ValueOf(30001));
            certificado.SetIssuerDN(new X509Name("CN=" + Rfc));
            certificado.SetSubjectDN(new X509Name("CN=" + Rfc));
            certificado.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            certificado.SetNotAfter(DateTime.UtcNow.AddYears(1));
            certificado.SetPublicKey(par.Public);
            byte[] cer = certificado.Generate(new Asn1SignatureFactory("SHA256WITHRSA", par.Private)).GetEncoded();
            byte[] key = PrivateKeyFactory.EncryptKey(PkcsObjectIdentifiers.PbeWithShaAnd3KeyTripleDesCbc, Clave.ToCharArray(), new byte[8], 1024, par.Private);
            var clave = Convert.ToBase64String(new PS_Factura_Common.Crypto.Utils().Encrypt(Encoding.UTF8.GetBytes(Clave)));
            return new[] { Convert.ToBase64String(cer), Convert.ToBase64String(key), clave };
        });

        private static BrokerHost AbrirBroker()
        {
            var clientes = (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");
            var broker = new BrokerHost(clientes.Endpoints[0].Address.ToString(), "buzon");
            broker.Open();
            return broker;
        }

        private static CFDiRequestV4 Ticket(decimal total)
        {
            return new CFDiRequestV4
            {
                Folio = "A-101", Serie = "A", TipoDeComprobante = "I", FormaPago = "01", MetodoDePago = "PUE", Moneda = "MXN", LugarExpedicion = "20000",
                SubTotal = total, TotalFacturar = total,
                Emisor = new Emisor { RFC = Rfc, RazonSocial = "ESCUELA KEMPER URGATE" },
                Receptor = new ReceptorV4 { RFC = "XAXX010101000", RazonSocial = "PUBLICO EN GENERAL", UsoCFDi = "S01" },
                Conceptos = new System.Collections.Generic.List<ConceptoV4>
                {
                    new ConceptoV4 { ClaveProdServ = "01010101", ClaveDeUnidad = "H87", Unidad = "PIEZA", Descripcion = "REFRESCO", Cantidad = 2, ValorUnitario = total / 2, Importe = total }
                }
            };
        }

        private static OperationResult Timbrar(CFDi engine, CFDiRequestV4 ticket, out string cadena)
        {
            OperationResult prefactura, factura;
            Assert.True(engine.GenerarPrefacturaV4(ticket, "usuario", "Y2xhdmU=", out prefactura));
            var respuesta = (CFDiResponse)prefactura;
            cadena = respuesta.CadenaOriginal;
            var sello = engine.GenerarSello(respuesta.CadenaOriginal, Csd.Value[0], Csd.Value[1], Csd.Value[2]);
            engine.GenerarFactura(new CFDiTimbradoRequest
            {
                CadenaOriginal = respuesta.CadenaOriginal, CertificadoDigital = Csd.Value[0], ComprobanteId = respuesta.FolioPrefactura,
                FolioFactura = ticket.Folio, RfcEmisor = Rfc, SelloDigital = sello
            }, "usuario", "Y2xhdmU=", out factura);
            return factura;
        }

        private static bool SelloVerifica(string cadena, string sello)
        {
            var rsa = (RSA)new X509Certificate2(Convert.FromBase64String(Csd.Value[0])).PublicKey.Key;
            return rsa.VerifyData(Encoding.UTF8.GetBytes(cadena), Convert.FromBase64String(sello), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }

        [Fact]
        public void LicenceActivationIsRefused()
        {
            using (AbrirBroker())
            {
                OperationResult resultado;
                Assert.False(new ActivationService().ActivarLicencia("SERIE-0001", "usuario", "Y2xhdmU=", Rfc, "1", "MATRIZ", "Central Standard Time (Mexico)", out resultado));
                Assert.IsType<ErrorResponse>(resultado);
            }
        }

        [Fact]
        public void WithoutFoliosTheBalanceIsZeroAndStampingIsRefused()
        {
            using (AbrirBroker())
            {
                OperationResult saldo;
                Assert.True(new ActivationService().ConsultarFolios("usuario", "Y2xhdmU=", Rfc, out saldo));
                Assert.Equal("0", ((ActivationResponse)saldo).NumeroFolios);

                string cadena;
                var factura = Timbrar(new CFDi(), Ticket(116m), out cadena);
                Assert.Equal("T01", ((ErrorResponse)factura).ErrorID);
            }
        }

        [Fact]
        public void AStampedInvoiceCarriesAVerifyingSealAndItsUuidCancels()
        {
            using (var broker = AbrirBroker())
            {
                broker.AgregarFolios(1);
                var engine = new CFDi();
                string cadena;
                var factura = ((CFDiTimbradoResponse)Timbrar(engine, Ticket(116m), out cadena)).Factura;
                Assert.True(SelloVerifica(cadena, factura.GetAttribute("Sello")));

                var ns = new XmlNamespaceManager(factura.OwnerDocument.NameTable);
                ns.AddNamespace("tfd", "http://www.sat.gob.mx/TimbreFiscalDigital");
                var uuid = factura.SelectSingleNode("//tfd:TimbreFiscalDigital/@UUID", ns).Value;
                Assert.Equal(Csd.Value[0], factura.GetAttribute("Certificado"));
                Assert.Equal(0, broker.Folios);

                var cancelacion = (CFDiCancelacionResponse)engine.CancelarFactura("usuario", "Y2xhdmU=", Rfc, uuid, "A-101", Csd.Value[2],
                    Convert.FromBase64String(Csd.Value[1]), Convert.FromBase64String(Csd.Value[0]), "02", "Comprobante emitido con errores sin relación", "");
                Assert.Equal(0, cancelacion.Results[0].CodigoError);

                var estatus = (CFDiCancelacionResponse)engine.ConsultarEstatusComprobante("usuario", "Y2xhdmU=", Rfc, uuid,
                    Convert.FromBase64String(Csd.Value[0]), Convert.FromBase64String(Csd.Value[1]), Csd.Value[2]);
                var xml = new XmlDocument();
                xml.LoadXml(estatus.Results[0].XmlRespuesta);
                Assert.Equal("Cancelado", xml.SelectSingleNode("//estado").InnerText);
            }
        }

        [Fact]
        public void TheSealOfAKnownOriginalStringVerifies()
        {
            const string cadena = "||4.0|A|A-101|2024-03-05T09:05:07|01|100.00|MXN|116.00|I|PUE|20000|EKU9003173C9||";
            var sello = new CFDi().GenerarSello(cadena, Csd.Value[0], Csd.Value[1], Csd.Value[2]);
            Assert.True(SelloVerifica(cadena, sello));
            Assert.False(SelloVerifica(cadena.Replace("116.00", "117.00"), sello));
        }

        [Fact]
        public void EncryptThenDecryptGivesTheInputBack()
        {
            var utils = new PS_Factura_Common.Crypto.Utils();
            var datos = Encoding.UTF8.GetBytes("contraseña de la llave");
            Assert.Equal(datos, utils.Decrypt(utils.Encrypt(datos)));
            Assert.Equal(Clave, utils.ProcessPassword(Csd.Value[2], true, true));
        }
    }
}
