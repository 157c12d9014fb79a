/*
 * Runs one invoice through the CFDi engine against the broker opened by AbrirBroker. A pre-invoice
 * yields the original string, the CSD seals it, stamping returns the invoice XML, and the stamp's
 * UUID is then cancelled and its status queried. The seal is checked against the certificate's RSA
 * public key with SHA-256 and PKCS#1 padding, both for the shared CSD and for one made fresh by
 * NuevoCsd. Being in the CfdiBroker collection keeps it from running in parallel with other tests
 * in that collection.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LansaNix.Framework.CFDi.Engine;
using Xunit;
using static Tests.Comun;

namespace Tests
{
    /// <summary>005 CFDi engine against the broker stand-in, self-hosted on the "PSServiceUrl" address of App.config.</summary>
    [Collection("CfdiBroker")]
    public class EngineTests
    {
        /// <summary>
        /// The issuer's RFC used in the request, the stamping, the cancellation and the status
        /// query.
        /// </summary>
        private const string Rfc = "EKU9003173C9";

        [Fact]
        public void AStampedInvoiceCarriesAVerifyingSealAndItsUuidCancels()
        {
            using (var broker = AbrirBroker())
            {
                // One folio is added; the check after stamping expects none left, so stamping uses
                // one up.
                broker.AgregarFolios(1);
                var engine = new CFDi();
                var ticket = new CFDiRequestV4
                {
                    Folio = "A-101", Serie = "A", TipoDeComprobante = "I", FormaPago = "01", MetodoDePago = "PUE", Moneda = "MXN", LugarExpedicion = "20000",
                    SubTotal = 116m, TotalFacturar = 116m,
                    Emisor = new Emisor { RFC = Rfc, RazonSocial = "ESCUELA KEMPER URGATE" },
                    Receptor = new ReceptorV4 { RFC = "XAXX010101000", RazonSocial = "PUBLICO EN GENERAL", UsoCFDi = "S01" },
                    Conceptos = new System.Collections.Generic.List<ConceptoV4>
                    {
                        new ConceptoV4 { ClaveProdServ = "01010101", ClaveDeUnidad = "H87", Unidad = "PIEZA", Descripcion = "REFRESCO", Cantidad = 2, ValorUnitario = 58m, Importe = 116m }
                    }
                };
                OperationResult prefactura, timbrado;
                Assert.True(engine.GenerarPrefacturaV4(ticket, "usuario", "Y2xhdmU=", out prefactura));
                string cadena = ((CFDiResponse)prefactura).CadenaOriginal;
                // Csd.Value[0] is the base64 certificate, as the X509Certificate2 calls below
                // show; [1] and [2] are passed along as given.
                var sello = engine.GenerarSello(cadena, Csd.Value[0], Csd.Value[1], Csd.Value[2]);
                engine.GenerarFactura(new CFDiTimbradoRequest
                {
                    CadenaOriginal = cadena, CertificadoDigital = Csd.Value[0], ComprobanteId = ((CFDiResponse)prefactura).FolioPrefactura,
                    FolioFactura = ticket.Folio, RfcEmisor = Rfc, SelloDigital = sello
                }, "usuario", "Y2xhdmU=", out timbrado);
                var factura = ((CFDiTimbradoResponse)timbrado).Factura;
                var rsa = (RSA)new X509Certificate2(Convert.FromBase64String(Csd.Value[0])).PublicKey.Key;
                // The seal in the stamped XML must verify over the same original string with the
                // certificate's public key.
                Assert.True(rsa.VerifyData(Encoding.UTF8.GetBytes(cadena), Convert.FromBase64String(factura.GetAttribute("Sello")), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
                // another issuer's CSD seals with its own key
                string[] otro = NuevoCsd();
                var selloOtro = engine.GenerarSello(cadena, otro[0], otro[1], otro[2]);
                var rsaOtro = (RSA)new X509Certificate2(Convert.FromBase64String(otro[0])).PublicKey.Key;
                Assert.True(rsaOtro.VerifyData(Encoding.UTF8.GetBytes(cadena), Convert.FromBase64String(selloOtro), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));

                var ns = new XmlNamespaceManager(factura.OwnerDocument.NameTable);
                ns.AddNamespace("tfd", "http://www.sat.gob.mx/TimbreFiscalDigital");
                // The UUID is read from the stamp node in its own namespace, which is registered
                // just above.
                var uuid = factura.SelectSingleNode("//tfd:TimbreFiscalDigital/@UUID", ns).Value;
                // The invoice embeds the same base64 certificate it was sealed with.
                Assert.Equal(Csd.Value[0], factura.GetAttribute("Certificado"));
                Assert.Equal(0, broker.Folios);

                var cancelacion = (CFDiCancelacionResponse)engine.CancelarFactura("usuario", "Y2xhdmU=", Rfc, uuid, "A-101", Csd.Value[2],
                    Convert.FromBase64String(Csd.Value[1]), Convert.FromBase64String(Csd.Value[0]), "02", "Comprobante emitido con errores sin relación", "");
                // CodigoError 0 for the first result is the success case expected here.
                Assert.Equal(0, cancelacion.Results[0].CodigoError);

                var estatus = (CFDiCancelacionResponse)engine.ConsultarEstatusComprobante("usuario", "Y2xhdmU=", Rfc, uuid,
                    Convert.FromBase64String(Csd.Value[0]), Convert.FromBase64String(Csd.Value[1]), Csd.Value[2]);
                var xml = new XmlDocument();
                xml.LoadXml(estatus.Results[0].XmlRespuesta);
                // The status reply is XML, and its estado element must read Cancelado after the
                // cancellation.
                Assert.Equal("Cancelado", xml.SelectSingleNode("//estado").InnerText);
            }
        }
    }
}
