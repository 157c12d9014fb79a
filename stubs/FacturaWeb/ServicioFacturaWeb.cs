// Stand-in for the cloud self-invoicing service "Factura Web" (IPSServicioCFDi): it keeps in memory the issuers and
// the tickets the points of sale send it, invoices a kept ticket when a customer asks (Facturar, stamping through
// the CFDi broker) and answers the download calls from what it holds. One account (user, password) is served.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Xml.Serialization;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LansaNix.Framework.CFDi.Engine;
using PS_Factura_Common.Crypto;
using PS_Facturacion_Electronica;

namespace FacturaWeb
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, UseSynchronizationContext = false)]
    public class ServicioFacturaWeb : IPSServicioCFDi
    {
        private const int PorFacturar = 1, Facturado = 3;

        private class Ticket
        {
            public string Rfc, Sucursal, Folio, ComprobanteID, Xml, MetodoPago, CadenaOriginal;
            public int Estatus;
        }

        private class Emisor
        {
            public string UsuarioPSE, PasswordPSE, Certificado, Llave, LlavePassword;
        }

        private readonly string _usuario, _password;
        private readonly object _candado = new object();
        private readonly List<Ticket> _tickets = new List<Ticket>();
        private readonly Dictionary<string, Emisor> _emisores = new Dictionary<string, Emisor>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, int> _folios = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        public ServicioFacturaWeb(string usuario, string password)
        {
            _usuario = usuario;
            _password = password;
        }

        private static string Json(bool respuesta, string mensaje)
        {
            return "{\"Respuesta\": " + (respuesta ? "true" : "false") + ", \"Mensaje\": \"" + mensaje.Replace("\"", "'") + "\"}";
        }

        private void Autenticar(string usuario, string password)
        {
            if (usuario != _usuario || password != _password)
                throw new FaultException("Usuario o contraseña no válidos.");
        }

        /// <summary>The tickets of the issuer; an empty branch means every branch.</summary>
        private IEnumerable<Ticket> Tickets(string rfc, string sucursal)
        {
            return _tickets.Where(t => string.Equals(t.Rfc, rfc, StringComparison.OrdinalIgnoreCase) && (string.IsNullOrEmpty(sucursal) || t.Sucursal == sucursal));
        }

        private Ticket Buscar(string rfc, string sucursal, string folio)
        {
            return Tickets(rfc, sucursal).FirstOrDefault(t => t.Folio == folio);
        }

        private T Atender<T>(string usuario, string password, Func<T> accion)
        {
            Autenticar(usuario, password);
            lock (_candado)
                return accion();
        }

        /// <summary>Atender, with a refused sign-in answered as JSON.</summary>
        private string Responder(string usuario, string password, Func<string> accion)
        {
            try
            {
                return Atender(usuario, password, accion);
            }
            catch (FaultException ex)
            {
                return Json(false, ex.Message);
            }
        }

        /// <summary>Deletes the branch's tickets of the list that the customers have not invoiced.</summary>
        private string Eliminar(string rfc, string sucursal, IEnumerable<string> folios)
        {
            var borrar = Tickets(rfc, sucursal).Where(t => folios.Contains(t.Folio)).ToList();
            if (borrar.Count == 0)
                return Json(false, "No existe el ticket " + string.Join(",", folios) + ".");
            borrar.ForEach(t => _tickets.Remove(t));
            return Json(true, "Eliminados " + borrar.Count + " ticket(s).");
        }

        private string Marcar(string rfc, string sucursal, IEnumerable<string> folios, int estatus)
        {
            var marcar = Tickets(rfc, sucursal).Where(t => folios.Contains(t.Folio) && t.Estatus != Facturado).ToList();
            if (marcar.Count == 0)
                return Json(false, "No hay tickets por marcar en " + string.Join(",", folios) + ".");
            marcar.ForEach(t => t.Estatus = estatus);
            return Json(true, "Marcados " + marcar.Count + " ticket(s).");
        }

        public string FW_EliminarTicket(string usuario, string password, string rfc, string sucursal, string folioTicket)
        {
            return Responder(usuario, password, () => Eliminar(rfc, sucursal, new[] { folioTicket }));
        }

        public string FW_EliminarTicketArreglo(string usuario, string password, string rfc, string sucursal, string[] foliosTickets)
        {
            return Responder(usuario, password, () => Eliminar(rfc, sucursal, foliosTickets));
        }

        public string FW_EliminarTickets(string usuario, string password, string rfc, string sucursal)
        {
            return Responder(usuario, password, () => Eliminar(rfc, sucursal, Tickets(rfc, sucursal).Where(t => t.Estatus != Facturado).Select(t => t.Folio).ToList()));
        }

        public string FW_MarcarTicket(string usuario, string password, string rfc, string sucursal, string folioTicket, int estatus)
        {
            return Responder(usuario, password, () => Marcar(rfc, sucursal, new[] { folioTicket }, estatus));
        }

        public string FW_MarcarTicketsArreglo(string usuario, string password, string rfc, string sucursal, string[] foliosTickets, int estatus)
        {
            return Responder(usuario, password, () => Marcar(rfc, sucursal, foliosTickets, estatus));
        }

        public string FW_GuardarTicket(string usuario, string password, string rfc, string sucursal, string folioTicket, string comprobanteID, int estatus, int año, decimal devoluciones, string clave)
        {
            return Responder(usuario, password, () =>
            {
                if (string.IsNullOrEmpty(comprobanteID))
                    return Json(false, "El ticket " + folioTicket + " no trae prefactura.");
                Ticket t = Buscar(rfc, sucursal, folioTicket);
                if (t != null && t.Estatus == Facturado)
                    return Json(false, "El ticket " + folioTicket + " ya fue facturado.");
                if (t == null)
                    _tickets.Add(t = new Ticket { Rfc = rfc, Sucursal = sucursal, Folio = folioTicket });
                t.ComprobanteID = comprobanteID;
                t.Estatus = estatus;
                return Json(true, "Ticket " + folioTicket + " guardado.");
            });
        }

        public string[] FW_ObtenerTicketsConEstatus(string usuario, string password, string rfc, string sucursal)
        {
            return Atender(usuario, password, () => Tickets(rfc, sucursal).Select(t => t.Folio + "@" + t.Estatus).ToArray());
        }

        public string[] FW_ObtenerTicketsConEstatusArreglo(string usuario, string password, string rfc, string sucursal, string[] foliosTickets)
        {
            return Atender(usuario, password, () => Tickets(rfc, sucursal).Where(t => foliosTickets.Contains(t.Folio)).Select(t => t.Folio + "@" + t.Estatus).ToArray());
        }

        public string[] FW_ObtenerTicketsPorEstatus(string usuario, string password, string rfc, string sucursal, int estatus)
        {
            return Atender(usuario, password, () => Tickets(rfc, sucursal).Where(t => estatus == 0 || t.Estatus == estatus).Select(t => t.Folio).ToArray());
        }

        public string FW_GuardarEmisor(string usuario, string password, string rfc, string usuarioPSE, string passwordPSE, string certificado, string llave, string llavePassword, string folioInternoActivacion)
        {
            return FW_GuardarEmisorV2(usuario, password, rfc, usuarioPSE, passwordPSE, certificado, llave, llavePassword, folioInternoActivacion, null, null);
        }

        public string FW_GuardarEmisorV2(string usuario, string password, string rfc, string usuarioPSE, string passwordPSE, string certificado, string llave, string llavePassword, string folioInternoActivacion, string concepto, string claveProducto)
        {
            return Responder(usuario, password, () =>
            {
                try
                {
                    new PKISigner(certificado, llave, llavePassword, true);
                }
                catch (Exception ex)
                {
                    return Json(false, "El certificado o la llave del emisor no son válidos: " + ex.Message);
                }
                _emisores[rfc] = new Emisor { UsuarioPSE = usuarioPSE, PasswordPSE = passwordPSE, Certificado = certificado, Llave = llave, LlavePassword = llavePassword };
                return Json(true, "Emisor " + rfc + " guardado.");
            });
        }

        public string FW_ObtenerSiguienteFolio(string usuario, string password, string rfc)
        {
            return Atender(usuario, password, () => SiguienteFolio(rfc, false));
        }

        private string SiguienteFolio(string rfc, bool usar)
        {
            int folio;
            _folios.TryGetValue(rfc, out folio);
            if (usar)
                _folios[rfc] = folio + 1;
            return "FW" + (folio + 1);
        }

        public string FW_AsignarZonaHoraria(string usuario, string password, string rfc, string sucursal, string zonaHoraria)
        {
            return Responder(usuario, password, () => Json(true, "Zona horaria " + zonaHoraria + " asignada a la sucursal " + sucursal + "."));
        }

        /// <summary>This stand-in shows no previews to take away (and no job calls it).</summary>
        public void FW_QuitarVistaPrevia(string usuario, string password, string rfc, string comprobanteID)
        {
            Autenticar(usuario, password);
        }

        private string DelFacturado(string usuario, string password, string rfc, string sucursal, string folioTicket, Func<Ticket, string> dato)
        {
            return Atender(usuario, password, () =>
            {
                Ticket t = Buscar(rfc, sucursal, folioTicket);
                return t != null && t.Estatus == Facturado ? dato(t) : string.Empty;
            });
        }

        public string FW_ObtenerXML(string usuario, string password, string rfc, string sucursal, string folioTicket)
        {
            return DelFacturado(usuario, password, rfc, sucursal, folioTicket, t => t.Xml);
        }

        public string FW_ObtenerMP(string usuario, string password, string rfc, string sucursal, string folioTicket)
        {
            return DelFacturado(usuario, password, rfc, sucursal, folioTicket, t => t.MetodoPago);
        }

        public string FW_ObtenerCO(string usuario, string password, string rfc, string sucursal, string folioTicket)
        {
            return DelFacturado(usuario, password, rfc, sucursal, folioTicket, t => t.CadenaOriginal);
        }

        public string FW_ValidarFacturacionFolios(string usuario, string password, string rfc, string sucursal, string[] foliosTickets)
        {
            return Atender(usuario, password, () => Tickets(rfc, sucursal).Count(t => foliosTickets.Contains(t.Folio) && t.Estatus == Facturado).ToString());
        }

        /// <summary>The stamped CFDI of the invoice with that folio (the web's folio, not the ticket's).</summary>
        public string FW_AgregaFacturaElectronica(string usuario, string password, string folio, string rfcEmisor, string fechaEmision, string sucursal)
        {
            return Atender(usuario, password, () =>
            {
                Ticket t = Tickets(rfcEmisor, sucursal).FirstOrDefault(x => x.Estatus == Facturado && x.Xml.Contains("Folio=\"" + folio + "\""));
                return "<XMLCFDI><Respuesta>" + (t != null ? "true" : "false") + "</Respuesta><Mensaje>" + (t != null ? "" : "No existe la factura " + folio + ".")
                    + "</Mensaje><CFDI>" + (t != null ? t.Xml : "") + "</CFDI></XMLCFDI>";
            });
        }

        /// <summary>
        /// What a customer does on the web: invoices a ticket that is waiting (status 1) to their own tax data. The
        /// ticket's pre-invoice request is fetched from the broker, made out to the customer with the web's next folio,
        /// pre-invoiced again, sealed with the issuer's CSD and stamped. Returns the invoice's folio.
        /// </summary>
        public string Facturar(string rfcEmisor, string folioTicket, ReceptorV4 cliente, string metodoPago)
        {
            lock (_candado)
            {
                Ticket t = Buscar(rfcEmisor, null, folioTicket);
                if (t == null || t.Estatus != PorFacturar)
                    throw new InvalidOperationException("El ticket " + folioTicket + " no está por facturar.");
                Emisor e;
                if (!_emisores.TryGetValue(rfcEmisor, out e))
                    throw new InvalidOperationException("El emisor " + rfcEmisor + " no ha registrado sus datos fiscales.");

                var motor = new CFDi();
                var consulta = motor.ConsultaRequestUUIDReactivarTicketGlobal(e.UsuarioPSE, e.PasswordPSE, rfcEmisor, t.ComprobanteID, null, null, null) as ConsultaReactivacionUUIDResponse;
                if (consulta == null || consulta.Results.CodigoError != 0)
                    throw new InvalidOperationException("La prefactura " + t.ComprobanteID + " no está en el broker.");
                CFDiRequestV4 solicitud;
                using (var lector = new StringReader(consulta.Results.Request))
                    solicitud = (CFDiRequestV4)new XmlSerializer(typeof(CFDiRequestV4)).Deserialize(lector);

                cliente.Email = cliente.Email ?? (solicitud.Receptor != null ? solicitud.Receptor.Email : null);
                solicitud.Receptor = cliente;
                solicitud.Folio = SiguienteFolio(rfcEmisor, true);
                if (!string.IsNullOrEmpty(metodoPago))
                    solicitud.MetodoDePago = metodoPago;

                OperationResult resultado;
                if (!motor.GenerarPrefacturaV4(solicitud, e.UsuarioPSE, e.PasswordPSE, out resultado))
                    throw new InvalidOperationException(((ErrorResponse)resultado).Mensaje);
                var prefactura = (CFDiResponse)resultado;
                var timbrado = new CFDiTimbradoRequest
                {
                    CadenaOriginal = prefactura.CadenaOriginal,
                    CertificadoDigital = e.Certificado,
                    ComprobanteId = prefactura.FolioPrefactura,
                    FolioFactura = solicitud.Folio,
                    RfcEmisor = rfcEmisor,
                    SelloDigital = new PKISigner(e.Certificado, e.Llave, e.LlavePassword, true).GenerateSeal(prefactura.CadenaOriginal)
                };
                if (!motor.GenerarFactura(timbrado, e.UsuarioPSE, e.PasswordPSE, out resultado))
                    throw new InvalidOperationException(((ErrorResponse)resultado).Mensaje);

                t.Xml = ((CFDiTimbradoResponse)resultado).Factura.OuterXml;
                t.CadenaOriginal = prefactura.CadenaOriginal;
                t.MetodoPago = solicitud.MetodoDePago;
                t.Estatus = Facturado;
                return solicitud.Folio;
            }
        }
    }
}
