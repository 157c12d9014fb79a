/*
 * Declares the WCF contract of the cloud service and a client that forwards each operation
 * unchanged over its channel, with no checks, retries or fault handling of its own. Callers create
 * PSServicioCFDiClient with its parameterless constructor, which needs exactly one client endpoint
 * for this contract in the config. They then call the operations synchronously and parse the
 * returned text or arrays themselves. Ticket operations take account, RFC and branch; issuer and
 * folio operations take account and RFC only.
 */
using System.ServiceModel;

namespace PS_Facturacion_Electronica
{
    /// <summary>
    /// The cloud self-invoicing service ("Factura Web"): the point of sale keeps there its issuer data and the tickets
    /// its customers may invoice on the web, and reads back what they invoiced. Every call names the account
    /// (user, password), the issuer's RFC and, for tickets, the branch. Replies to changes are JSON text
    /// {"Respuesta": true|false, "Mensaje": "..."}; lists are arrays of ticket folios.
    /// </summary>
    [ServiceContract(Name = "IPSServicioCFDi", ConfigurationName = "PSServicioCFDi.IPSServicioCFDi")]
    public interface IPSServicioCFDi
    {
        /// <summary>
        /// A client endpoint's contract attribute in the config must match ConfigurationName, not
        /// Name. Name, together with each method name, forms the SOAP action sent on the wire, so
        /// renaming a method here breaks the call.
        /// </summary>
        [OperationContract] string FW_EliminarTicket(string usuario, string password, string rfc, string sucursal, string folioTicket);
        /// <summary>
        /// Takes the same arguments as FW_EliminarTicket, but with a whole array of folios in one
        /// request.
        /// </summary>
        [OperationContract] string FW_EliminarTicketArreglo(string usuario, string password, string rfc, string sucursal, string[] foliosTickets);
        /// <summary>
        /// Takes no folio; only account, RFC and branch identify what the service acts on.
        /// </summary>
        [OperationContract] string FW_EliminarTickets(string usuario, string password, string rfc, string sucursal);
        /// <summary>
        /// estatus goes as a plain int; its values belong to the service and are not checked here.
        /// </summary>
        [OperationContract] string FW_MarcarTicket(string usuario, string password, string rfc, string sucursal, string folioTicket, int estatus);
        /// <summary>
        /// Batch form of FW_MarcarTicket: one estatus for every folio in the array.
        /// </summary>
        [OperationContract] string FW_MarcarTicketsArreglo(string usuario, string password, string rfc, string sucursal, string[] foliosTickets, int estatus);
        /// <summary>
        /// Parameter names become element names in the request message, so año must keep its exact
        /// spelling to match the service.
        /// </summary>
        [OperationContract] string FW_GuardarTicket(string usuario, string password, string rfc, string sucursal, string folioTicket, string comprobanteID, int estatus, int año, decimal devoluciones, string clave);
        /// <summary>
        /// Takes no folios, unlike FW_ObtenerTicketsConEstatusArreglo, which limits the query to
        /// the folios passed.
        /// </summary>
        [OperationContract] string[] FW_ObtenerTicketsConEstatus(string usuario, string password, string rfc, string sucursal);
        [OperationContract] string[] FW_ObtenerTicketsConEstatusArreglo(string usuario, string password, string rfc, string sucursal, string[] foliosTickets);
        [OperationContract] string[] FW_ObtenerTicketsPorEstatus(string usuario, string password, string rfc, string sucursal, int estatus);
        /// <summary>
        /// The certificate, key and key password travel as strings in the same request as the
        /// account credentials.
        /// </summary>
        [OperationContract] string FW_GuardarEmisor(string usuario, string password, string rfc, string usuarioPSE, string passwordPSE, string certificado, string llave, string llavePassword, string folioInternoActivacion);
        /// <summary>
        /// Takes the same arguments as FW_GuardarEmisor, plus concepto and claveProducto at the
        /// end, in that order.
        /// </summary>
        [OperationContract] string FW_GuardarEmisorV2(string usuario, string password, string rfc, string usuarioPSE, string passwordPSE, string certificado, string llave, string llavePassword, string folioInternoActivacion, string concepto, string claveProducto);
        /// <summary>
        /// Takes no branch, unlike the ticket operations.
        /// </summary>
        [OperationContract] string FW_ObtenerSiguienteFolio(string usuario, string password, string rfc);
        [OperationContract] string FW_AsignarZonaHoraria(string usuario, string password, string rfc, string sucursal, string zonaHoraria);
        /// <summary>
        /// Returns void but is not marked one-way, so the caller still waits for the service's
        /// reply and receives its faults.
        /// </summary>
        [OperationContract] void FW_QuitarVistaPrevia(string usuario, string password, string rfc, string comprobanteID);
        /// <summary>The stamped CFDI XML of an invoiced ticket.</summary>
        [OperationContract] string FW_ObtenerXML(string usuario, string password, string rfc, string sucursal, string folioTicket);
        /// <summary>The payment method the customer chose for an invoiced ticket.</summary>
        [OperationContract] string FW_ObtenerMP(string usuario, string password, string rfc, string sucursal, string folioTicket);
        /// <summary>How many of the tickets are already invoiced.</summary>
        [OperationContract] string FW_ValidarFacturacionFolios(string usuario, string password, string rfc, string sucursal, string[] foliosTickets);
        /// <summary>The original string of an invoiced ticket's CFDI.</summary>
        [OperationContract] string FW_ObtenerCO(string usuario, string password, string rfc, string sucursal, string folioTicket);
        /// <summary>&lt;XMLCFDI&gt;&lt;Respuesta/&gt;&lt;Mensaje/&gt;&lt;CFDI&gt;stamped XML&lt;/CFDI&gt;&lt;/XMLCFDI&gt; of an invoice made on the web.</summary>
        [OperationContract] string FW_AgregaFacturaElectronica(string usuario, string password, string folio, string rfcEmisor, string fechaEmision, string sucursal);
    }

    /// <summary>Client of the cloud self-invoicing service; its endpoint comes from the program's config.</summary>
    public class PSServicioCFDiClient : ClientBase<IPSServicioCFDi>, IPSServicioCFDi
    {
        /// <summary>
        /// Channel is created by ClientBase from the configured endpoint. A failed call throws from
        /// here, for example a CommunicationException or FaultException. After a communication
        /// failure the channel is faulted and this client can no longer be used.
        /// </summary>
        public string FW_EliminarTicket(string usuario, string password, string rfc, string sucursal, string folioTicket) { return Channel.FW_EliminarTicket(usuario, password, rfc, sucursal, folioTicket); }
        public string FW_EliminarTicketArreglo(string usuario, string password, string rfc, string sucursal, string[] foliosTickets) { return Channel.FW_EliminarTicketArreglo(usuario, password, rfc, sucursal, foliosTickets); }
        public string FW_EliminarTickets(string usuario, string password, string rfc, string sucursal) { return Channel.FW_EliminarTickets(usuario, password, rfc, sucursal); }
        public string FW_MarcarTicket(string usuario, string password, string rfc, string sucursal, string folioTicket, int estatus) { return Channel.FW_MarcarTicket(usuario, password, rfc, sucursal, folioTicket, estatus); }
        public string FW_MarcarTicketsArreglo(string usuario, string password, string rfc, string sucursal, string[] foliosTickets, int estatus) { return Channel.FW_MarcarTicketsArreglo(usuario, password, rfc, sucursal, foliosTickets, estatus); }
        /// <summary>
        /// Arguments pass in declared order; the decimal devoluciones and the int año are sent as
        /// typed, not as text.
        /// </summary>
        public string FW_GuardarTicket(string usuario, string password, string rfc, string sucursal, string folioTicket, string comprobanteID, int estatus, int año, decimal devoluciones, string clave) { return Channel.FW_GuardarTicket(usuario, password, rfc, sucursal, folioTicket, comprobanteID, estatus, año, devoluciones, clave); }
        public string[] FW_ObtenerTicketsConEstatus(string usuario, string password, string rfc, string sucursal) { return Channel.FW_ObtenerTicketsConEstatus(usuario, password, rfc, sucursal); }
        public string[] FW_ObtenerTicketsConEstatusArreglo(string usuario, string password, string rfc, string sucursal, string[] foliosTickets) { return Channel.FW_ObtenerTicketsConEstatusArreglo(usuario, password, rfc, sucursal, foliosTickets); }
        public string[] FW_ObtenerTicketsPorEstatus(string usuario, string password, string rfc, string sucursal, int estatus) { return Channel.FW_ObtenerTicketsPorEstatus(usuario, password, rfc, sucursal, estatus); }
        public string FW_GuardarEmisor(string usuario, string password, string rfc, string usuarioPSE, string passwordPSE, string certificado, string llave, string llavePassword, string folioInternoActivacion) { return Channel.FW_GuardarEmisor(usuario, password, rfc, usuarioPSE, passwordPSE, certificado, llave, llavePassword, folioInternoActivacion); }
        public string FW_GuardarEmisorV2(string usuario, string password, string rfc, string usuarioPSE, string passwordPSE, string certificado, string llave, string llavePassword, string folioInternoActivacion, string concepto, string claveProducto) { return Channel.FW_GuardarEmisorV2(usuario, password, rfc, usuarioPSE, passwordPSE, certificado, llave, llavePassword, folioInternoActivacion, concepto, claveProducto); }
        public string FW_ObtenerSiguienteFolio(string usuario, string password, string rfc) { return Channel.FW_ObtenerSiguienteFolio(usuario, password, rfc); }
        public string FW_AsignarZonaHoraria(string usuario, string password, string rfc, string sucursal, string zonaHoraria) { return Channel.FW_AsignarZonaHoraria(usuario, password, rfc, sucursal, zonaHoraria); }
        /// <summary>
        /// No value comes back, so returning without an exception is the only sign the call went
        /// through.
        /// </summary>
        public void FW_QuitarVistaPrevia(string usuario, string password, string rfc, string comprobanteID) { Channel.FW_QuitarVistaPrevia(usuario, password, rfc, comprobanteID); }
        public string FW_ObtenerXML(string usuario, string password, string rfc, string sucursal, string folioTicket) { return Channel.FW_ObtenerXML(usuario, password, rfc, sucursal, folioTicket); }
        public string FW_ObtenerMP(string usuario, string password, string rfc, string sucursal, string folioTicket) { return Channel.FW_ObtenerMP(usuario, password, rfc, sucursal, folioTicket); }
        /// <summary>
        /// The count comes back as text that the caller must parse.
        /// </summary>
        public string FW_ValidarFacturacionFolios(string usuario, string password, string rfc, string sucursal, string[] foliosTickets) { return Channel.FW_ValidarFacturacionFolios(usuario, password, rfc, sucursal, foliosTickets); }
        public string FW_ObtenerCO(string usuario, string password, string rfc, string sucursal, string folioTicket) { return Channel.FW_ObtenerCO(usuario, password, rfc, sucursal, folioTicket); }
        /// <summary>
        /// Here folio comes before rfcEmisor, the reverse of the other operations, which put rfc
        /// before folioTicket. fechaEmision is sent as whatever text the caller formatted.
        /// </summary>
        public string FW_AgregaFacturaElectronica(string usuario, string password, string folio, string rfcEmisor, string fechaEmision, string sucursal) { return Channel.FW_AgregaFacturaElectronica(usuario, password, folio, rfcEmisor, fechaEmision, sucursal); }
    }
}
