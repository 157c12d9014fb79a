// Stand-in for the remote CFDi broker: IServicioElectronicos done from the requests it is sent. It keeps what it
// pre-invoiced and stamped in memory; stamping spends folios, which start at 0 (added only by BrokerHost).
// Licence activation is always refused.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LansaNix.Framework.CFDi.Business.Entity.Contract.Services;
using PS_Factura_Common.Crypto;
using static CfdiBroker.ComplementosXml;

namespace CfdiBroker
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, UseSynchronizationContext = false)]
    public class ServicioElectronicos : IServicioElectronicos
    {
        private const string NsCfdi3 = "http://www.sat.gob.mx/cfd/3";
        private const string NsCfdi4 = "http://www.sat.gob.mx/cfd/4";
        private const string NsTfd = "http://www.sat.gob.mx/TimbreFiscalDigital";
        private const string NsPagos = "http://www.sat.gob.mx/Pagos20";
        /// <summary>Above this total (MXN) the receiver must accept a cancellation (SAT rule).</summary>
        private const decimal TopeSinAceptacion = 1000m;
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        private readonly string _buzon;
        private readonly Dictionary<string, Prefactura> _prefacturas = new Dictionary<string, Prefactura>();
        private readonly Dictionary<Guid, Timbrado> _timbrados = new Dictionary<Guid, Timbrado>();

        public ServicioElectronicos(string buzon)
        {
            _buzon = buzon;
        }

        public int Folios { get; private set; }

        internal void AgregarFolios(int folios)
        {
            Folios += folios;
        }

        public OperationResponse InvokeProcess(OperationRequest request)
        {
            OperationResult result;
            try
            {
                var encabezado = request.DataOperation;
                if (encabezado == null || string.IsNullOrEmpty(encabezado.UserName))
                    result = Error("E01", "Usuario no válido.");
                else
                    result = Atender(encabezado, request.RequestData);
            }
            catch (Exception ex)
            {
                result = Error("E99", ex.Message);
            }
            return new OperationResponse { Result = result };
        }

        private OperationResult Atender(OperationHeader encabezado, object datos)
        {
            switch (encabezado.Action)
            {
                case Operacion.Create: return Prefacturar(encabezado.Version, datos);
                case Operacion.CreateStamp: return Timbrar((CFDiTimbradoRequest)datos);
                case Operacion.CancelaCFDi:
                    if (datos is CFDiExtraRequest)
                    {
                        var extra = (CFDiExtraRequest)datos;
                        var r = Cancelar(encabezado.Version, extra.RFCEmisor, extra.ComprobanteID, null, null, null, null);
                        return new CFDiExtraResponse { EstatusOperacion = r.CodigoError == 0, Data = r.CodigoError == 0 ? "Comprobante cancelado." : r.MensajeError };
                    }
                    var c = (CFDiCancelacionRequest)datos;
                    return new CFDiCancelacionResponse
                    {
                        Results = c.UUIDs.Select(u => Cancelar(encabezado.Version, c.RFC, u, c.PFX, c.PasswordPFX, c.MotivoCancelacion, c.UUIDSustitucion)).ToList()
                    };
                case Operacion.ObtenerEstatus:
                    return Resultados(Estatus(((CFDiCancelacionNuevoEsquemaRequest)datos).UUIDs[0]));
                case Operacion.ObtenerSolicitudesPendientes:
                    return Resultados(Pendientes(((CFDiCancelacionRequest)datos).RFC));
                case Operacion.ResponderSolicitud:
                    return Resultados(Responder((CFDiCancelacionNuevoEsquemaRequest)datos));
                case Operacion.GeneraVersionImpresa:
                case Operacion.GeneraVersionImpresaAcuse:
                    return VersionImpresa(encabezado.Action, (CFDiExtraRequest)datos);
                case Operacion.ReenviarCFDi: return Reenviar((CFDiExtraRequest)datos);
                case Operacion.ConsultaReactivacionUUID:
                case Operacion.ConsultaRequestUUID:
                    return ConsultarRequest(encabezado.Action, ((CFDiCancelacionNuevoEsquemaRequest)datos).UUIDs[0]);
                case Operacion.CAC:
                    return Error("CAC-01", "La activación de licencias no está disponible en este servicio.");
                case Operacion.CFC:
                    return new ActivationResponse { NumeroFolios = Folios.ToString(Inv), SerialID = string.Empty };
            }
            return Error("E02", "Operación no soportada: " + encabezado.Action);
        }

        #region Prefactura y timbrado

        private OperationResult Prefacturar(int version, object datos)
        {
            var p = Prefactura.Desde(version, datos);
            if (p == null)
                return Error("P01", "La solicitud no corresponde a la versión " + version + ".");
            if (string.IsNullOrEmpty(p.RfcEmisor) || string.IsNullOrEmpty(p.RfcReceptor))
                return Error("P02", "Faltan el RFC del emisor o el del receptor.");
            if (p.Conceptos.Count == 0)
                return Error("P03", "El comprobante no tiene conceptos.");

            p.FolioPrefactura = Guid.NewGuid().ToString();
            p.Fecha = DateTime.Now;
            p.CadenaOriginal = CadenaOriginal(p);
            _prefacturas[p.FolioPrefactura] = p;
            return new CFDiResponse
            {
                CadenaOriginal = p.CadenaOriginal,
                FolioPrefactura = p.FolioPrefactura,
                TipoDeEmisor = p.RfcEmisor.Length == 12 ? TipoEmisor.PersonaMoral : TipoEmisor.PersonaFisica,
                Documento = DocumentoPdf.Escribir(Lineas(p, "PREFACTURA " + p.FolioPrefactura, null))
            };
        }

        /// <summary>The attributes a CFDI's original string lists, in order, empty ones left out; "||" around.</summary>
        private static string CadenaOriginal(Prefactura p)
        {
            // A real CFDI original string is built by the SAT transform and also lists attributes
            // left out here, such as NoCertificado and the taxes of the concepts and of the
            // receipt; this one covers only the fields below.
            var campos = new List<string> { p.Version, p.Serie, p.Folio, p.Fecha.ToString("yyyy-MM-ddTHH:mm:ss", Inv), p.FormaPago,
                Importe(p.SubTotal), p.Moneda, Importe(p.Total), p.TipoDeComprobante, p.MetodoPago, p.LugarExpedicion,
                p.RfcEmisor, p.NombreEmisor, p.RfcReceptor, p.NombreReceptor, p.UsoCfdi };
            foreach (var c in p.Conceptos)
                campos.AddRange(new[] { c.ClaveProdServ, c.Clave, Importe(c.Cantidad), c.ClaveDeUnidad, c.Unidad, c.Descripcion, Importe(c.ValorUnitario), Importe(c.Importe) });
            return "||" + string.Join("|", campos.Where(x => !string.IsNullOrEmpty(x)).Select(x => x.Trim())) + "||";
        }

        private OperationResult Timbrar(CFDiTimbradoRequest t)
        {
            if (Folios <= 0)
                return Error("T01", "No hay folios disponibles para timbrar.");
            Prefactura p;
            if (t.ComprobanteId == null || !_prefacturas.TryGetValue(t.ComprobanteId, out p))
                return Error("T02", "No existe la prefactura " + t.ComprobanteId + ".");
            if (p.Timbre != Guid.Empty)
                return Error("T03", "La prefactura ya fue timbrada con el UUID " + p.Timbre + ".");
            if (t.CadenaOriginal != p.CadenaOriginal)
                return Error("T04", "La cadena original no es la de la prefactura.");
            if (!string.Equals(t.RfcEmisor, p.RfcEmisor, StringComparison.OrdinalIgnoreCase))
                return Error("T05", "El RFC " + t.RfcEmisor + " no es el emisor de la prefactura.");

            X509Certificate2 certificado;
            bool selloValido;
            try
            {
                certificado = new X509Certificate2(Convert.FromBase64String(t.CertificadoDigital));
                var rsa = (RSA)certificado.PublicKey.Key;
                selloValido = rsa.VerifyData(Encoding.UTF8.GetBytes(t.CadenaOriginal), Convert.FromBase64String(t.SelloDigital), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
            catch (Exception ex)
            {
                return Error("T06", "El certificado o el sello no se pueden leer: " + ex.Message);
            }
            if (!selloValido)
                return Error("T07", "El sello no corresponde a la cadena original y al certificado.");
            if (certificado.NotAfter < p.Fecha || certificado.NotBefore > p.Fecha)
                return Error("T08", "El certificado no estaba vigente en la fecha del comprobante.");

            var timbrado = new Timbrado
            {
                Uuid = Guid.NewGuid(),
                Prefactura = p,
                FechaTimbrado = DateTime.Now,
                Sello = t.SelloDigital,
                Certificado = certificado,
                FolioFactura = string.IsNullOrEmpty(t.FolioFactura) ? p.Folio : t.FolioFactura,
                Estado = "Vigente"
            };
            timbrado.Xml = XmlTimbrado(timbrado);
            p.Timbre = timbrado.Uuid;
            _timbrados[timbrado.Uuid] = timbrado;
            Folios--;

            var documento = new XmlDocument();
            documento.LoadXml(timbrado.Xml);
            return new CFDiTimbradoResponse { Factura = documento.DocumentElement, VersionImpresa = DocumentoImpreso(timbrado) };
        }

        private static string XmlTimbrado(Timbrado t)
        {
            var p = t.Prefactura;
            var ns = p.Version == "4.0" ? NsCfdi4 : NsCfdi3;
            var doc = new XmlDocument();
            // A real 4.0 Comprobante also carries the Exportacion attribute, which that schema
            // requires; this stub never writes it.
            var comprobante = Nodo(doc, doc, "cfdi:Comprobante", ns, "Version", p.Version, "Serie", p.Serie, "Folio", t.FolioFactura,
                "Fecha", p.Fecha.ToString("yyyy-MM-ddTHH:mm:ss", Inv), "Sello", t.Sello, "FormaPago", p.FormaPago,
                "NoCertificado", t.Certificado.SerialNumber, "Certificado", Convert.ToBase64String(t.Certificado.RawData),
                "SubTotal", Importe(p.SubTotal), "Moneda", p.Moneda, "Total", Importe(p.Total), "TipoDeComprobante", p.TipoDeComprobante,
                "MetodoPago", p.MetodoPago, "LugarExpedicion", p.LugarExpedicion);
            if (p.Global != null)
                Nodo(doc, comprobante, "cfdi:InformacionGlobal", ns, "Periodicidad", p.Global.Periodicidad, "Meses", p.Global.Meses, "Año", p.Global.Año);
            if (p.Relacionados != null && p.Relacionados.CfdiRelacionado != null)
            {
                var relacionados = Nodo(doc, comprobante, "cfdi:CfdiRelacionados", ns, "TipoRelacion", p.Relacionados.TipoRelacion);
                foreach (var r in p.Relacionados.CfdiRelacionado)
                    Nodo(doc, relacionados, "cfdi:CfdiRelacionado", ns, "UUID", r.UUID);
            }
            Nodo(doc, comprobante, "cfdi:Emisor", ns, "Rfc", p.RfcEmisor, "Nombre", p.NombreEmisor, "RegimenFiscal", p.RegimenEmisor);
            Nodo(doc, comprobante, "cfdi:Receptor", ns, "Rfc", p.RfcReceptor, "Nombre", p.NombreReceptor, "DomicilioFiscalReceptor", p.DomicilioReceptor,
                "RegimenFiscalReceptor", p.RegimenReceptor, "UsoCFDI", p.UsoCfdi);
            var conceptos = Nodo(doc, comprobante, "cfdi:Conceptos", ns);
            foreach (var c in p.Conceptos)
                Nodo(doc, conceptos, "cfdi:Concepto", ns, "ClaveProdServ", c.ClaveProdServ, "NoIdentificacion", c.Clave, "Cantidad", Importe(c.Cantidad),
                    "ClaveUnidad", c.ClaveDeUnidad, "Unidad", c.Unidad, "Descripcion", c.Descripcion, "ValorUnitario", Importe(c.ValorUnitario), "Importe", Importe(c.Importe));
            if (p.Traslados.Length > 0)
            {
                var impuestos = Nodo(doc, comprobante, "cfdi:Impuestos", ns, "TotalImpuestosTrasladados", Importe(p.TotalTraslados));
                var traslados = Nodo(doc, impuestos, "cfdi:Traslados", ns);
                foreach (var traslado in p.Traslados)
                    Nodo(doc, traslados, "cfdi:Traslado", ns, "Impuesto", ((int)traslado.Impuesto).ToString("000"), "TipoFactor", traslado.TipoFactor,
                        "TasaOCuota", traslado.Tasa.ToString("0.000000", Inv), "Importe", Importe(traslado.Importe));
            }
            var complemento = Nodo(doc, comprobante, "cfdi:Complemento", ns);
            if (p.Pagos.Count > 0)
            {
                // A 3.3 receipt carries Pagos 1.0, a 4.0 one Pagos 2.0.
                bool v4 = p.Version == "4.0";
                string nsPagos = v4 ? NsPagos : "http://www.sat.gob.mx/Pagos", pre = v4 ? "pago20:" : "pago10:";
                var pagos = Nodo(doc, complemento, pre + "Pagos", nsPagos, "Version", v4 ? "2.0" : "1.0");
                foreach (var pago in p.Pagos)
                {
                    var nodo = Nodo(doc, pagos, pre + "Pago", nsPagos, "FechaPago", pago.FechaPago.ToString("yyyy-MM-ddTHH:mm:ss", Inv), "FormaDePagoP", pago.FormaPago,
                        "MonedaP", pago.Moneda, "Monto", Importe(pago.Monto), "NumOperacion", pago.NumeroOperacion);
                    foreach (var d in pago.DocumentoRelacionado ?? new List<DocumentoRelacionadoPago>())
                        Nodo(doc, nodo, pre + "DoctoRelacionado", nsPagos, "IdDocumento", d.IdDocumento.ToString().ToUpperInvariant(), "Serie", d.Serie, "Folio", d.Folio,
                            "MonedaDR", d.Moneda, "NumParcialidad", d.NumeroParcialidad.ToString(Inv), "ImpSaldoAnt", Importe(d.ImporteSaldoAnterior),
                            "ImpPagado", Importe(d.ImportePagado), "ImpSaldoInsoluto", Importe(d.ImporteSaldoInsoluto));
                }
            }
            ComplementosXml.Escribir(doc, complemento, p.Complementos);
            // Unlike a real stamp, NoCertificadoSAT is a fixed run of zeros and RfcProvCertif,
            // which TimbreFiscalDigital 1.1 requires, is not written.
            Nodo(doc, complemento, "tfd:TimbreFiscalDigital", NsTfd, "Version", "1.1", "UUID", t.Uuid.ToString().ToUpperInvariant(),
                "FechaTimbrado", t.FechaTimbrado.ToString("yyyy-MM-ddTHH:mm:ss", Inv), "SelloCFD", t.Sello, "NoCertificadoSAT", "00000000000000000000",
                "SelloSAT", SelloSat(t));
            return doc.OuterXml;
        }

        /// <summary>This stand-in holds no SAT key: its SAT seal is the SHA-256 of the stamp's original string, Base64.</summary>
        private static string SelloSat(Timbrado t)
        {
            // The TimbreFiscalDigital 1.1 original string also holds RfcProvCertif between
            // FechaTimbrado and SelloCFD; this one leaves it out, matching the attributes written
            // into the stamp.
            string cadena = "||1.1|" + t.Uuid.ToString().ToUpperInvariant() + "|" + t.FechaTimbrado.ToString("yyyy-MM-ddTHH:mm:ss", Inv) + "|" + t.Sello + "|00000000000000000000||";
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(cadena)));
        }

        #endregion

        #region Cancelación y estatus

        private CFDiCanceladoResult Cancelar(int version, string rfc, Guid uuid, byte[] llave, string passwordLlave, string motivo, string uuidSustitucion)
        {
            Timbrado t;
            if (!_timbrados.TryGetValue(uuid, out t))
                return new CFDiCanceladoResult { CodigoError = 205, MensajeError = "205 - El UUID " + uuid + " no existe." };
            if (!string.Equals(rfc, t.Prefactura.RfcEmisor, StringComparison.OrdinalIgnoreCase))
                return new CFDiCanceladoResult { CodigoError = 203, MensajeError = "203 - El UUID " + uuid + " no corresponde al emisor " + rfc + "." };
            if (t.Estado == "Cancelado" || t.EstatusCancelacion == "En proceso")
                return new CFDiCanceladoResult { CodigoError = 202, MensajeError = "202 - El UUID " + uuid + " ya fue cancelado o está en proceso de cancelación." };
            if (version >= 4)
            {
                if (!new[] { "01", "02", "03", "04" }.Contains(motivo))
                    return new CFDiCanceladoResult { CodigoError = 301, MensajeError = "301 - El motivo de cancelación '" + motivo + "' no es válido." };
                Guid sustituto;
                if (motivo == "01" && !Guid.TryParse(uuidSustitucion, out sustituto))
                    return new CFDiCanceladoResult { CodigoError = 302, MensajeError = "302 - El motivo 01 requiere el UUID del comprobante que lo sustituye." };
            }
            if (llave != null && !EsLlaveDelCertificado(llave, passwordLlave, t.Certificado))
                return new CFDiCanceladoResult { CodigoError = 304, MensajeError = "304 - La llave privada no corresponde al certificado con que se selló el comprobante." };

            t.Motivo = motivo;
            t.FechaCancelacion = DateTime.Now;
            // Only Total decides here, whatever Moneda or TipoDeComprobante is. Under SAT rules
            // the threshold is in pesos, and some receipts, such as payroll and those of type
            // egreso or traslado, can be cancelled without acceptance at any total.
            if (t.Prefactura.Total > TopeSinAceptacion)
                t.EstatusCancelacion = "En proceso";
            else
            {
                t.Estado = "Cancelado";
                t.EstatusCancelacion = "Cancelado sin aceptación";
            }
            return new CFDiCanceladoResult { CodigoError = 0, MensajeError = string.Empty, XmlRespuesta = Acuse(t) };
        }

        /// <summary>The key opens with its password (Base64 of the encrypted bytes, as stored) and is the certificate's.</summary>
        private static bool EsLlaveDelCertificado(byte[] llave, string passwordLlave, X509Certificate2 certificado)
        {
            try
            {
                var pkcs8 = new PKCS8();
                pkcs8.SetParams(new Utils().ProcessPassword(passwordLlave, true, true), llave);
                var privada = ((RSA)pkcs8.DERPkcs8()).ExportParameters(false);
                var publica = ((RSA)certificado.PublicKey.Key).ExportParameters(false);
                return privada.Modulus.SequenceEqual(publica.Modulus);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static string Acuse(Timbrado t)
        {
            // A SAT acknowledgement is signed by the SAT. This one carries no signature and always
            // reports status 201 for its single UUID.
            return "<Acuse Fecha=\"" + t.FechaCancelacion.ToString("yyyy-MM-ddTHH:mm:ss", Inv) + "\" RfcEmisor=\"" + t.Prefactura.RfcEmisor + "\"><Folios><UUID>"
                + t.Uuid.ToString().ToUpperInvariant() + "</UUID><EstatusUUID>201</EstatusUUID></Folios></Acuse>";
        }

        private string Estatus(Guid uuid)
        {
            Timbrado t;
            if (!_timbrados.TryGetValue(uuid, out t))
                return "<servicioConsultaComprobante><consultaOk>true</consultaOk><codigo>1</codigo><codigoEstatus>N - 602: Comprobante no encontrado.</codigoEstatus><estado>No Encontrado</estado></servicioConsultaComprobante>";
            string codigoEstatus = t.EstatusCancelacion == "Solicitud rechazada" ? "El Receptor rechazó la cancelación de CFDi" : "S - Comprobante obtenido satisfactoriamente.";
            string esCancelable = t.Prefactura.Total > TopeSinAceptacion ? "Cancelable con aceptación" : "Cancelable sin aceptación";
            return "<servicioConsultaComprobante><consultaOk>true</consultaOk><codigo>0</codigo><codigoEstatus>" + codigoEstatus + "</codigoEstatus><esCancelable>"
                + esCancelable + "</esCancelable><estado>" + t.Estado + "</estado>"
                + (string.IsNullOrEmpty(t.EstatusCancelacion) ? "" : "<estatusCancelacion>" + t.EstatusCancelacion + "</estatusCancelacion>")
                + "</servicioConsultaComprobante>";
        }

        /// <summary>Cancellations waiting for the answer of the receiver rfc.</summary>
        private string Pendientes(string rfc)
        {
            var uuids = _timbrados.Values.Where(t => t.EstatusCancelacion == "En proceso" && string.Equals(t.Prefactura.RfcReceptor, rfc, StringComparison.OrdinalIgnoreCase)).ToList();
            return "<servicioPeticionesPendientes><codigo>" + (uuids.Count > 0 ? "1100" : "1101") + "</codigo><uuids>"
                + string.Concat(uuids.Select(t => "<uuid>" + t.Uuid.ToString().ToUpperInvariant() + "</uuid>")) + "</uuids></servicioPeticionesPendientes>";
        }

        private string Responder(CFDiCancelacionNuevoEsquemaRequest r)
        {
            for (int i = 0; i < r.UUIDs.Count; i++)
            {
                Timbrado t;
                if (!_timbrados.TryGetValue(r.UUIDs[i], out t) || t.EstatusCancelacion != "En proceso"
                    || !string.Equals(t.Prefactura.RfcReceptor, r.RFC, StringComparison.OrdinalIgnoreCase))
                    return "<servicioAceptacionRechazo><codigo>1001</codigo><codigoEstatus>No existe una solicitud de cancelación pendiente del UUID "
                        + r.UUIDs[i] + " para el receptor " + r.RFC + ".</codigoEstatus></servicioAceptacionRechazo>";
            }
            for (int i = 0; i < r.UUIDs.Count; i++)
            {
                var t = _timbrados[r.UUIDs[i]];
                if (r.UUIDRespuestas[i] == "Aceptado")
                {
                    t.Estado = "Cancelado";
                    t.EstatusCancelacion = "Cancelado con aceptación";
                }
                else
                    t.EstatusCancelacion = "Solicitud rechazada";
            }
            return "<servicioAceptacionRechazo><codigo>0</codigo><codigoEstatus>1000 - Se recibió la respuesta de la petición.</codigoEstatus></servicioAceptacionRechazo>";
        }

        #endregion

        #region Versión impresa, reenvío y consultas

        private OperationResult VersionImpresa(Operacion accion, CFDiExtraRequest r)
        {
            Timbrado t;
            if (!_timbrados.TryGetValue(r.ComprobanteID, out t))
                return new CFDiExtraResponse { EstatusOperacion = false, Data = "No existe el comprobante " + r.ComprobanteID + "." };
            if (accion == Operacion.GeneraVersionImpresa)
                return new CFDiExtraResponse { EstatusOperacion = true, Data = Convert.ToBase64String(DocumentoImpreso(t)) };
            if (t.Estado != "Cancelado")
                return new CFDiExtraResponse { EstatusOperacion = false, Data = "El comprobante " + r.ComprobanteID + " no está cancelado." };
            var acuse = DocumentoPdf.Escribir(new[] { "ACUSE DE CANCELACION", "", "UUID: " + t.Uuid.ToString().ToUpperInvariant(),
                "RFC emisor: " + t.Prefactura.RfcEmisor, "Fecha de cancelación: " + t.FechaCancelacion.ToString("yyyy-MM-dd HH:mm:ss", Inv),
                "Motivo: " + t.Motivo, "Estatus: " + t.EstatusCancelacion });
            return new CFDiExtraResponse { EstatusOperacion = true, Data = Convert.ToBase64String(acuse) };
        }

        private static byte[] DocumentoImpreso(Timbrado t)
        {
            return DocumentoPdf.Escribir(Lineas(t.Prefactura, "FACTURA " + t.FolioFactura, t));
        }

        private static IEnumerable<string> Lineas(Prefactura p, string titulo, Timbrado t)
        {
            var lineas = new List<string> { titulo, "", "Emisor: " + p.RfcEmisor + " " + p.NombreEmisor, "Receptor: " + p.RfcReceptor + " " + p.NombreReceptor,
                "Serie/Folio: " + p.Serie + " " + p.Folio + "   Fecha: " + p.Fecha.ToString("yyyy-MM-dd HH:mm:ss", Inv),
                "Tipo: " + p.TipoDeComprobante + "   Forma de pago: " + p.FormaPago + "   Método de pago: " + p.MetodoPago + "   Moneda: " + p.Moneda, "" };
            foreach (var c in p.Conceptos)
                lineas.Add(Importe(c.Cantidad) + " " + c.Unidad + "  " + c.Descripcion + "  " + Importe(c.ValorUnitario) + "  " + Importe(c.Importe));
            lineas.AddRange(new[] { "", "Subtotal: " + Importe(p.SubTotal), "Total: " + Importe(p.Total), "", "Cadena original:", p.CadenaOriginal });
            if (t != null)
                lineas.AddRange(new[] { "", "Folio fiscal (UUID): " + t.Uuid.ToString().ToUpperInvariant(), "Fecha de timbrado: " + t.FechaTimbrado.ToString("yyyy-MM-dd HH:mm:ss", Inv),
                    "No. de certificado: " + t.Certificado.SerialNumber, "Sello digital:", t.Sello });
            return lineas;
        }

        /// <summary>Writes the invoice (XML and PDF attached) to the given address as an .eml message in the outbox folder.</summary>
        private OperationResult Reenviar(CFDiExtraRequest r)
        {
            Timbrado t;
            if (!_timbrados.TryGetValue(r.ComprobanteID, out t))
                return new CFDiExtraResponse { EstatusOperacion = false, Data = "No existe el comprobante " + r.ComprobanteID + "." };
            MailAddress destino;
            try
            {
                destino = new MailAddress(r.Data);
            }
            catch (Exception)
            {
                return new CFDiExtraResponse { EstatusOperacion = false, Data = "La dirección de correo '" + r.Data + "' no es válida." };
            }
            Directory.CreateDirectory(_buzon);
            var nombre = t.Uuid.ToString().ToUpperInvariant();
            using (var mensaje = new MailMessage(new MailAddress("cfdi@localhost"), destino))
            using (var smtp = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = _buzon })
            {
                mensaje.Subject = "Factura " + t.FolioFactura + " (" + nombre + ")";
                mensaje.Body = "Se adjunta el comprobante fiscal " + nombre + " de " + t.Prefactura.NombreEmisor + ".";
                mensaje.Attachments.Add(new Attachment(new MemoryStream(Encoding.UTF8.GetBytes(t.Xml)), nombre + ".xml", "text/xml"));
                mensaje.Attachments.Add(new Attachment(new MemoryStream(DocumentoImpreso(t)), nombre + ".pdf", "application/pdf"));
                smtp.Send(mensaje);
            }
            return new CFDiExtraResponse { EstatusOperacion = true, Data = "Comprobante enviado a " + destino.Address + "." };
        }

        /// <summary>
        /// The request an invoice was stamped from; for a re-activation (ConsultaReactivacionUUID) only once it is cancelled.
        /// </summary>
        private OperationResult ConsultarRequest(Operacion accion, Guid uuid)
        {
            var resultado = new ConsultaReactivacionUUIDResult();
            Timbrado t;
            Prefactura p = null;
            if (_timbrados.TryGetValue(uuid, out t))
                p = t.Prefactura;
            else if (accion == Operacion.ConsultaRequestUUID)
                _prefacturas.TryGetValue(uuid.ToString(), out p); // a pre-invoice not stamped yet: the web invoices tickets from theirs
            if (p == null)
            {
                resultado.CodigoError = 602;
                resultado.MensajeError = "Comprobante no encontrado.";
            }
            else if (accion == Operacion.ConsultaReactivacionUUID && t.Estado != "Cancelado")
            {
                resultado.CodigoError = 1;
                resultado.MensajeError = "El comprobante " + uuid + " no está cancelado; no se puede volver a facturar.";
            }
            else
            {
                var serializador = new XmlSerializer(p.Request.GetType());
                using (var escritor = new StringWriter())
                {
                    serializador.Serialize(escritor, p.Request);
                    resultado.Request = escritor.ToString();
                }
                resultado.MensajeError = string.Empty;
                resultado.TotalFacturar = Importe(p.Total);
                resultado.FolioInterno = t != null ? t.FolioFactura : p.Folio;
            }
            return new ConsultaReactivacionUUIDResponse { Results = resultado };
        }

        #endregion

        private static CFDiCancelacionResponse Resultados(string xml)
        {
            return new CFDiCancelacionResponse { Results = new List<CFDiCanceladoResult> { new CFDiCanceladoResult { CodigoError = 0, MensajeError = string.Empty, XmlRespuesta = xml } } };
        }

        private static ErrorResponse Error(string id, string mensaje)
        {
            return new ErrorResponse { ErrorID = id, Mensaje = mensaje };
        }

        private static string Importe(decimal valor)
        {
            return valor.ToString("0.00####", Inv);
        }
    }
}
