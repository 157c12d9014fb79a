/*
 * Data contracts of the pre-invoice requests and their parts. Schemas 1 and 2 form one line:
 * CFDiRequest, then CFDiRequestV2, which adds payment, discount, tax and complement data. Schemas
 * 3 and 4 come from the generic CFDiRequestComprobante, closed over ReceptorV3 with ConceptoV33 or
 * over ReceptorV4 with ConceptoV4, so a V3 or V4 request is not a CFDiRequest. Receivers and lines
 * grow by inheritance, each version adding its fields to the last. Nothing here computes or checks
 * amounts; the caller sets every value.
 */
using System;
using System.Collections.Generic;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>
    /// The values are the implicit 0 to 12 in declaration order, so any side that stores or sends
    /// them as numbers depends on that order, and new kinds belong at the end. The enum mixes the
    /// point of sale's document kinds with the letter I.
    /// </summary>
    public enum TipoComprobante
    {
        Ingreso, Egreso, Traslado, Nómina, Factura, I, PolizaCargos, PolizaAbonos, FacturaAnticipada,
        NotaCreditoAnticipada, NotaCreditoAnticipo, NotaDeVentaAReservar, FacturaDeTraslado
    }

    /// <summary>Kind of taxpayer that issues the invoice (an RFC of 12 characters is a company's, of 13 a person's).</summary>
    public enum TipoEmisor
    {
        PersonaMoral,
        PersonaFisica
    }

    public enum TipoDeDocumentos
    {
        VersionImpresa
    }

    public class Emisor
    {
        public string RFC { get; set; }
        public string RazonSocial { get; set; }
        public string Sucursal { get; set; }
        public string ClaveSucursal { get; set; }
        public DomicilioFiscal DomicilioFiscal { get; set; }
        /// <summary>
        /// LugarExpedicion reuses the fiscal address type for the place of issue.
        /// </summary>
        public DomicilioFiscal LugarExpedicion { get; set; }
        /// <summary>SAT c_RegimenFiscal keys of the issuer.</summary>
        public List<string> RegimenesFiscales { get; set; }
    }

    public class Receptor
    {
        public string RFC { get; set; }
        public string RazonSocial { get; set; }
        public string Email { get; set; }
        public DomicilioFiscal Domicilio { get; set; }
    }

    public class ReceptorV3 : Receptor
    {
        public string UsoCFDi { get; set; }
        public string PaisResidencia { get; set; }
        public string ClaveTributariaExterior { get; set; }
    }

    public class ReceptorV4 : ReceptorV3
    {
        public string CodigoCliente { get; set; }
        public string NombreComercial { get; set; }
        /// <summary>
        /// This string sits beside the Domicilio object inherited from Receptor, so the two are
        /// filled separately.
        /// </summary>
        public string DomicilioFiscalReceptor { get; set; }
        public string RegimenFiscalReceptor { get; set; }
    }

    public class Concepto
    {
        public string Clave { get; set; }
        public string Descripcion { get; set; }
        public string Unidad { get; set; }
        public decimal Cantidad { get; set; }
        public decimal ValorUnitario { get; set; }
        public decimal ValorUnitarioConImpuesto { get; set; }
        /// <summary>
        /// Importe is not derived here. In a CFDI it is Cantidad times ValorUnitario, e.g. 3 ×
        /// 12.50 = 37.50, and Descuento is kept apart from it.
        /// </summary>
        public decimal Importe { get; set; }
        public decimal Descuento { get; set; }
        public List<InformacionAduanal> InformacionDeAduana { get; set; }
    }

    public class ConceptoV33 : Concepto
    {
        public string ClaveProdServ { get; set; }
        public string ClaveDeUnidad { get; set; }
        /// <summary>
        /// Unlike the other lists in these classes, this one starts empty, so a line's taxes can be
        /// added without creating it first.
        /// </summary>
        public List<ImpuestoConcepto> Impuestos { get; set; } = new List<ImpuestoConcepto>();
        public ComprobanteConceptoCuentaPredial CuentaPredial { get; set; }
    }

    public class ConceptoV4 : ConceptoV33
    {
        public string ObjetoImp { get; set; }
    }

    /// <summary>Pre-invoice request, schema 1.</summary>
    public class CFDiRequest
    {
        public string Folio { get; set; }
        public string Serie { get; set; }
        public bool PreComprobante { get; set; }
        /// <summary>
        /// Schema 1 uses the TipoComprobante enum, while schemas 3 and 4 hold the SAT letter as
        /// text.
        /// </summary>
        public TipoComprobante TipoDeComprobante { get; set; }
        public Emisor Emisor { get; set; }
        public Receptor Receptor { get; set; }
        public List<Concepto> Conceptos { get; set; }
        public decimal SubTotal { get; set; }
        public decimal TotalFacturar { get; set; }
        public string Moneda { get; set; }
        public string MetodoDePago { get; set; }
        public string LugarDeExpedicion { get; set; }
    }

    /// <summary>Pre-invoice request, schema 2 (CFDI 3.2).</summary>
    public class CFDiRequestV2 : CFDiRequest
    {
        public string CondicionesDePago { get; set; }
        public FormaPago FormaDePago { get; set; }
        public Descuento InformacionDeDescuento { get; set; }
        public Impuestos Impuestos { get; set; }
        public Complemento Complemento { get; set; }
        public string FormaDePagoFactura { get; set; }
        public string NumeroCuentaPago { get; set; }
        public string TipoMonedaAbrev { get; set; }
        public decimal TipoDeCambio { get; set; }
        public string NotaFactura { get; set; }
        public List<string> NotaDeVentas { get; set; }
    }

    /// <summary>
    /// What the pre-invoice requests of schemas 3 and 4 share; each schema has its own receiver and line types.
    /// TipoDeComprobante is the SAT letter (I, E, T, P, N).
    /// </summary>
    public class CFDiRequestComprobante<TReceptor, TConcepto>
    {
        public string Folio { get; set; }
        public string Serie { get; set; }
        public bool PreComprobante { get; set; }
        public string TipoDeComprobante { get; set; }
        /// <summary>
        /// TipoDeComprobante holds the SAT letter and TipoDeComprobantePS the point of sale's own
        /// kind; they are independent fields.
        /// </summary>
        public TipoComprobante TipoDeComprobantePS { get; set; }
        public string FormaPago { get; set; }
        public FormaPago FormaDePago { get; set; }
        public c_MetodoPago MetodoPago { get; set; }
        /// <summary>
        /// Several values come in pairs. FormaPago is SAT key text beside the FormaDePago enum,
        /// MetodoPago is the enum whose name is the SAT key beside the free MetodoDePago text, and
        /// LugarExpedicion sits beside LugarDeExpedicion. Nothing links the members of a pair.
        /// </summary>
        public string MetodoDePago { get; set; }
        public string CondicionesDePago { get; set; }
        public Descuento InformacionDeDescuento { get; set; }
        public ComprobanteImpuestos Impuestos { get; set; }
        public Complemento Complemento { get; set; }
        public ComprobanteCfdiRelacionados CfdiRelacionados { get; set; }
        public Emisor Emisor { get; set; }
        public TReceptor Receptor { get; set; }
        public List<TConcepto> Conceptos { get; set; }
        public decimal SubTotal { get; set; }
        public decimal TotalFacturar { get; set; }
        public string Moneda { get; set; }
        public string TipoMonedaAbrev { get; set; }
        public decimal TipoDeCambio { get; set; }
        public string LugarExpedicion { get; set; }
        public string LugarDeExpedicion { get; set; }
        public string Confirmacion { get; set; }
        public string FormaDePagoFactura { get; set; }
        public string NotaFactura { get; set; }
        public List<string> NotaDeVentas { get; set; }
        public string CodigoErrorMsj { get; set; }
        /// <summary>
        /// The error code and text travel inside the request itself.
        /// </summary>
        public string ErrorMsj { get; set; }
    }

    /// <summary>Pre-invoice request, schema 3 (CFDI 3.3).</summary>
    public class CFDiRequestV3 : CFDiRequestComprobante<ReceptorV3, ConceptoV33>
    {
    }

    /// <summary>Pre-invoice request, schema 4 (CFDI 4.0).</summary>
    public class CFDiRequestV4 : CFDiRequestComprobante<ReceptorV4, ConceptoV4>
    {
        /// <summary>
        /// Schema 4 adds this account text, which schema 2 had and schema 3 lacks.
        /// </summary>
        public string NumeroCuentaPago { get; set; }
        /// <summary>Of a global invoice of sale notes to the general public (TipoDeComprobante I, receiver XAXX010101000).</summary>
        public InformacionGlobal InformacionGlobal { get; set; }
        public DomiciliosDeEntrega DomiciliosDeEntrega { get; set; }
        /// <summary>Date of the invoice document as issued by the point of sale.</summary>
        public DateTime FechaFolioFiscalOriginal { get; set; }
    }

    /// <summary>CFDI 4.0 InformacionGlobal: SAT keys of the periodicity (c_Periodicidad), month(s) (c_Meses) and year, with their descriptions.</summary>
    public class InformacionGlobal
    {
        /// <summary>
        /// Each SAT key sits beside its description, and the caller fills both.
        /// </summary>
        public string Periodicidad { get; set; }
        public string DescPeriodicidad { get; set; }
        public string Meses { get; set; }
        public string DescMeses { get; set; }
        /// <summary>
        /// The year is kept as text, like the other keys.
        /// </summary>
        public string Año { get; set; }
    }

    /// <summary>Where the goods of an invoice are delivered (tblDomicilios), printed on it.</summary>
    public class DomiciliosDeEntrega
    {
        /// <summary>
        /// A single address despite the plural name, with every part as a string.
        /// </summary>
        public string Calle { get; set; }
        public string NumeroExterior { get; set; }
        public string NumeroInterior { get; set; }
        public string Colonia { get; set; }
        public string CodigoPostal { get; set; }
        public string Ciudad { get; set; }
        public string Estado { get; set; }
        public string Pais { get; set; }
        public string Indicaciones { get; set; }
        public string Ruta { get; set; }
    }
}
