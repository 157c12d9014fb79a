/*
 * Plain data classes for an invoice request's tax section, with no logic beyond one constructor.
 * Every total sits beside its detail items as a separate property, and nothing here computes a
 * total from its items, so the caller must fill both and keep them in agreement. Collections come
 * as lists in some shapes and arrays in others. Only ImpuestosLocales starts with its collections
 * created; every other list or array stays null until it is assigned.
 */
using System.Collections.Generic;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>An invoice's discount: its amount and the reason printed.</summary>
    public class Descuento
    {
        public decimal TotalDescuento { get; set; }
        public string MotivoDescuento { get; set; }
    }

    /// <summary>Taxes of a CFDI 3.2 request (CFDiRequestV2).</summary>
    public class Impuestos
    {
        public decimal TotalImpuestosTransladados { get; set; }
        public decimal TotalImpuestosRetenidos { get; set; }
        /// <summary>
        /// Neither list has an initializer, so both are null on a new Impuestos until the caller
        /// assigns them.
        /// </summary>
        public List<ImpuestoTranslado> Transladados { get; set; }
        public List<ImpuestoRetencion> Retenciones { get; set; }
    }

    public class ImpuestoTranslado
    {
        public TipoImpTranslados TipoImpuesto { get; set; }
        public string Nombre { get; set; }
        public decimal Tasa { get; set; }
        public decimal Importe { get; set; }
    }

    /// <summary>Taxes of a CFDI 3.3 or 4.0 request: the totals by tax, rate and factor.</summary>
    public class ComprobanteImpuestos
    {
        public ComprobanteImpuestosTraslado[] Traslados { get; set; }
        public ComprobanteImpuestosRetencion[] Retenciones { get; set; }
        public decimal TotalImpuestosTrasladados { get; set; }
        /// <summary>
        /// Each total's Specified flag is its own property, so setting the total leaves the flag
        /// false until it is set too.
        /// </summary>
        public bool TotalImpuestosTrasladadosSpecified { get; set; }
        public decimal TotalImpuestosRetenidos { get; set; }
        public bool TotalImpuestosRetenidosSpecified { get; set; }
    }

    public class ComprobanteImpuestosTraslado
    {
        public ComprobanteImpuestosTrasladoImpuesto Impuesto { get; set; }
        /// <summary>"Tasa", "Cuota" or "Exento".</summary>
        public string TipoFactor { get; set; }
        public decimal Tasa { get; set; }
        public decimal Base { get; set; }
        public decimal Importe { get; set; }
    }

    public class ComprobanteImpuestosRetencion
    {
        public ComprobanteImpuestosRetencionImpuesto Impuesto { get; set; }
        public string Nombre { get; set; }
        public string TipoFactor { get; set; }
        public decimal Tasa { get; set; }
        public decimal Importe { get; set; }
    }

    /// <summary>Local (state) taxes complement: implocal 1.0.</summary>
    public class ImpuestosLocales : ComplementoCfdiBase
    {
        public ImpuestosLocales()
        {
            // Both lists are created here so that items can be added at once without a null check,
            // but the public setters still let a caller replace them, with null as well.
            TrasladosLocales = new List<ImpuestosLocalesTrasladosLocales>();
            RetencionesLocales = new List<ImpuestosLocalesRetencionesLocales>();
        }

        /// <summary>
        /// These totals are separate from the item lists and are never summed from them here, so
        /// the caller must keep them equal to the items' Importe values.
        /// </summary>
        public decimal TotaldeTraslados { get; set; }
        public decimal TotaldeRetenciones { get; set; }
        public List<ImpuestosLocalesTrasladosLocales> TrasladosLocales { get; set; }
        public List<ImpuestosLocalesRetencionesLocales> RetencionesLocales { get; set; }
    }

    public class ImpuestosLocalesTrasladosLocales
    {
        public string ImpLocTrasladado { get; set; }
        public decimal TasadeTraslado { get; set; }
        public decimal Importe { get; set; }
    }

    public class ImpuestosLocalesRetencionesLocales
    {
        public string ImpLocRetenido { get; set; }
        public decimal Importe { get; set; }
    }
}
