using System;
using System.Collections.Generic;
using System.Xml;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>Answer to a pre-invoice: its original string, its folio at the broker and its printable document.</summary>
    public class CFDiResponse : OperationResult
    {
        public string CadenaOriginal { get; set; }
        public string FolioPrefactura { get; set; }
        public TipoEmisor TipoDeEmisor { get; set; }
        public byte[] Documento { get; set; }
    }

    /// <summary>Stamping of a pre-invoice (ComprobanteId = its FolioPrefactura) sealed by the issuer.</summary>
    public class CFDiTimbradoRequest
    {
        public string CadenaOriginal { get; set; }
        /// <summary>The issuer's certificate, Base64.</summary>
        public string CertificadoDigital { get; set; }
        public string ComprobanteId { get; set; }
        public string FolioFactura { get; set; }
        public string RfcEmisor { get; set; }
        /// <summary>Base64 RSA-SHA256 seal of CadenaOriginal.</summary>
        public string SelloDigital { get; set; }
    }

    public class CFDiTimbradoResponse : OperationResult
    {
        public XmlElement Factura { get; set; }
        public byte[] VersionImpresa { get; set; }
    }

    /// <summary>A job on one stamped invoice; Data is the job's argument (e-mail, document kind...).</summary>
    public class CFDiExtraRequest
    {
        public Guid ComprobanteID { get; set; }
        public string FolioComprobante { get; set; }
        public string RFCEmisor { get; set; }
        public string Data { get; set; }
    }

    public class CFDiExtraResponse : OperationResult
    {
        public bool EstatusOperacion { get; set; }
        public string Data { get; set; }
    }

    public class CFDiCancelacionRequest
    {
        public string RFC { get; set; }
        public List<Guid> UUIDs { get; set; }
        public string PasswordPFX { get; set; }
        public byte[] PFX { get; set; }
        public byte[] CERT { get; set; }
        /// <summary>SAT cancellation reason "01".."04"; "01" (errors, with a replacing invoice) needs UUIDSustitucion.</summary>
        public string MotivoCancelacion { get; set; }
        public string DescripcionMotivo { get; set; }
        public string UUIDSustitucion { get; set; }
    }

    /// <summary>Status queries and the answers to cancellation requests: UUIDRespuestas pairs with UUIDs by position.</summary>
    public class CFDiCancelacionNuevoEsquemaRequest
    {
        public string RFC { get; set; }
        public List<Guid> UUIDs { get; set; }
        public List<string> UUIDRespuestas { get; set; }
        public byte[] CERT { get; set; }
        public byte[] PFX { get; set; }
        public string PasswordPFX { get; set; }
    }

    public class CFDiCancelacionResponse : OperationResult
    {
        public List<CFDiCanceladoResult> Results { get; set; }
    }

    public class CFDiCanceladoResult
    {
        public int CodigoError { get; set; }
        public string MensajeError { get; set; }
        public string XmlRespuesta { get; set; }
    }

    public class ConsultaReactivacionUUIDResponse : OperationResult
    {
        public ConsultaReactivacionUUIDResult Results { get; set; }
    }

    public class ConsultaReactivacionUUIDResult
    {
        public int CodigoError { get; set; }
        public string MensajeError { get; set; }
        /// <summary>The invoice's pre-invoice request, as XmlSerializer writes it.</summary>
        public string Request { get; set; }
        public string TotalFacturar { get; set; }
        public string FolioInterno { get; set; }
    }

    public class ActivationRequest
    {
        public string UserName { get; set; }
        public byte[] Password { get; set; }
        public string RFC { get; set; }
        public string SerialKey { get; set; }
        public string CodigoSucursal { get; set; }
        public string NombreSucursal { get; set; }
        public string ZonaHoraria { get; set; }
    }

    public class ActivationResponse : OperationResult
    {
        /// <summary>Folios (stamps) left, as text.</summary>
        public string NumeroFolios { get; set; }
        public string SerialID { get; set; }
    }
}
