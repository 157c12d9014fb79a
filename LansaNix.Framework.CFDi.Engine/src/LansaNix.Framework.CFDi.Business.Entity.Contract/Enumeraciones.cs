namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>How an invoice is paid (CFDI 3.2 "formaDePago"; 3.3 keeps it beside the SAT key FormaPago).</summary>
    public enum FormaPago
    {
        PagoEnUnaSolaExhibicion,
        Credito,
        Pago,
        PorEfectivo,
        ComplementoRecibosPago,
        Efectivo
    }

    /// <summary>SAT c_MetodoPago: PUE (in one payment) and PPD (in instalments or deferred); ToString gives the SAT key.</summary>
    public enum c_MetodoPago
    {
        PUE,
        PPD
    }

    public enum TipoImpuestos
    {
        Traslado,
        Retenido,
        /// <summary>The CFDI 4.0 builders' name of Retenido.</summary>
        Retencion = Retenido
    }

    /// <summary>Transferred taxes, by the names of tblTipoImpuesto.DES_TIPO.</summary>
    public enum TipoImpTranslados
    {
        Iva,
        Ieps,
        Exento
    }

    public enum TipoImpRetenidos
    {
        Iva,
        Isr
    }

    /// <summary>SAT c_Impuesto: the values are the SAT keys, so "002" parses to IVA.</summary>
    public enum ComprobanteImpuestosTrasladoImpuesto
    {
        ISR = 1,
        IVA = 2,
        IEPS = 3,
        /// <summary>The SAT keys as the CFDI 4.0 schema names them: Item001 is ISR, Item002 IVA, Item003 IEPS.</summary>
        Item001 = 1,
        Item002 = 2,
        Item003 = 3
    }

    public enum ComprobanteImpuestosRetencionImpuesto
    {
        ISR = 1,
        IVA = 2,
        Item001 = 1,
        Item002 = 2
    }

    public enum NominaReceptorSindicalizado
    {
        Sí,
        No
    }
}
