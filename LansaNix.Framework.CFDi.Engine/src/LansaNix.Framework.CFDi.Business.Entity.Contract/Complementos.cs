/*
 * Shapes of the complements a pre-invoice may carry and of the CFDIs it relates to. Complemento
 * keeps a list typed as the empty ComplementoCfdiBase. The KnownType and XmlInclude attributes on
 * that base name every subclass a data-contract or XML serializer must recognise in the list. A
 * new complement class needs both attributes added, or serializing a list that holds it fails.
 * RecepcionPagos, ComplementoINE and the other subclasses are plain property bags that nothing
 * here validates.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>Base of every complement a request carries in Complemento.Complementos.</summary>
    [KnownType(typeof(ImpuestosLocales)), KnownType(typeof(RecepcionPagos)), KnownType(typeof(ComplementoINE))]
    [KnownType(typeof(NominaV2)), KnownType(typeof(CartaPorteComplemento))]
    [XmlInclude(typeof(ImpuestosLocales)), XmlInclude(typeof(RecepcionPagos)), XmlInclude(typeof(ComplementoINE))]
    [XmlInclude(typeof(NominaV2)), XmlInclude(typeof(CartaPorteComplemento))]
    public class ComplementoCfdiBase
    {
    }

    public class Complemento
    {
        public Complemento()
        {
            // Starting with an empty list lets callers Add complements at once without a null
            // check; the setter can still replace the list with null.
            Complementos = new List<ComplementoCfdiBase>();
        }

        public List<ComplementoCfdiBase> Complementos { get; set; }
    }

    /// <summary>The CFDIs a request relates to (SAT c_TipoRelacion: "01" credit note, "04" substitution, "07" advance...).</summary>
    public class ComprobanteCfdiRelacionados
    {
        public string TipoRelacion { get; set; }
        /// <summary>
        /// An array, not a list, so it must be sized before it is filled.
        /// </summary>
        public ComprobanteCfdiRelacionadosCfdiRelacionado[] CfdiRelacionado { get; set; }
    }

    public class ComprobanteCfdiRelacionadosCfdiRelacionado
    {
        public string FolioInternoPS { get; set; }
        public string UUID { get; set; }
        public decimal Importe { get; set; }
    }

    public class ComprobanteConceptoCuentaPredial
    {
        public string Numero { get; set; }
    }

    /// <summary>Payment complement (Pagos 1.0): one payment and the invoices it pays.</summary>
    public class RecepcionPagos : ComplementoCfdiBase
    {
        public DateTime FechaPago { get; set; }
        public string FormaPago { get; set; }
        public string Moneda { get; set; }
        public decimal TipoDeCambio { get; set; }
        public decimal Monto { get; set; }
        public string NumeroOperacion { get; set; }
        public string RfcEmisorCtaOrdenante { get; set; }
        public string NombreBancoOrdenante { get; set; }
        public string CuentaOrdenante { get; set; }
        public string RfcEmisorCuentaBeneficiario { get; set; }
        public string CuentaBeneficiario { get; set; }
        public CertificacionDePago CertificacionDePago { get; set; }
        public List<DocumentoRelacionadoPago> DocumentoRelacionado { get; set; }
    }

    public class CertificacionDePago
    {
        public string TipoCadenaPago { get; set; }
        public string CertificadoDigital { get; set; }
        public string CadenaDePago { get; set; }
        public string SelloDePago { get; set; }
    }

    public class DocumentoRelacionadoPago
    {
        public Guid IdDocumento { get; set; }
        public string Serie { get; set; }
        public string Folio { get; set; }
        public string Moneda { get; set; }
        public decimal TipoCambio { get; set; }
        public string MetodoDePago { get; set; }
        public int NumeroParcialidad { get; set; }
        public decimal ImporteSaldoAnterior { get; set; }
        public decimal ImportePagado { get; set; }
        /// <summary>
        /// The three amounts are only carried. The balance left is the previous balance less the
        /// amount paid, e.g. 1000.00 − 400.00 = 600.00, and the caller must fill all three
        /// consistently.
        /// </summary>
        public decimal ImporteSaldoInsoluto { get; set; }
    }

    /// <summary>INE complement 1.1 (electoral spending).</summary>
    public class ComplementoINE : ComplementoCfdiBase
    {
        public string Version { get; set; }
        public string TipoProceso { get; set; }
        public string TipoComite { get; set; }
        /// <summary>
        /// TipoComiteSpecified, IdContabilidadSpecified and AmbitoSpecified follow the
        /// XmlSerializer convention: the matching property is written only when its flag is true,
        /// so a value set without its flag is left out.
        /// </summary>
        public bool TipoComiteSpecified { get; set; }
        public int IdContabilidad { get; set; }
        public bool IdContabilidadSpecified { get; set; }
        /// <summary>
        /// An array of entities, each with its own list of accounting ids.
        /// </summary>
        public INEEntidad[] Entidad { get; set; }
    }

    public class INEEntidad
    {
        public string ClaveEntidad { get; set; }
        public string Ambito { get; set; }
        public bool AmbitoSpecified { get; set; }
        public INEEntidadContabilidad[] Contabilidad { get; set; }
    }

    public class INEEntidadContabilidad
    {
        public int IdContabilidad { get; set; }
    }
}
