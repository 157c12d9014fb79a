// Stand-in for the remote CFDi broker: what it keeps of each pre-invoice (read from a request of schema 1 to 4)
// and of each invoice it stamped.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using LansaNix.Framework.CFDi.Business.Entity.Contract;

namespace CfdiBroker
{
    internal class Partida
    {
        public string ClaveProdServ, Clave, ClaveDeUnidad, Unidad, Descripcion;
        public decimal Cantidad, ValorUnitario, Importe;

        public static Partida Desde(Concepto c)
        {
            var v33 = c as ConceptoV33;
            return new Partida
            {
                ClaveProdServ = v33 != null ? v33.ClaveProdServ : null, ClaveDeUnidad = v33 != null ? v33.ClaveDeUnidad : null,
                Clave = c.Clave, Unidad = c.Unidad, Descripcion = c.Descripcion, Cantidad = c.Cantidad, ValorUnitario = c.ValorUnitario, Importe = c.Importe
            };
        }
    }

    internal class Prefactura
    {
        public object Request;
        public string Version, Serie, Folio, TipoDeComprobante, FormaPago, MetodoPago, Moneda, LugarExpedicion;
        public string RfcEmisor, NombreEmisor, RfcReceptor, NombreReceptor, UsoCfdi;
        public decimal SubTotal, Total;
        public List<Partida> Conceptos = new List<Partida>();
        /// <summary>Transferred taxes of a 3.3/4.0 request (tax key, factor, rate, amount) and their total.</summary>
        public ComprobanteImpuestosTraslado[] Traslados = new ComprobanteImpuestosTraslado[0];
        public decimal TotalTraslados;
        /// <summary>CFDI 4.0: the receiver's tax regime and postal code, the global-invoice period and the related CFDIs.</summary>
        public string RegimenReceptor, DomicilioReceptor, RegimenEmisor;
        public InformacionGlobal Global;
        public ComprobanteCfdiRelacionados Relacionados;
        /// <summary>The payments of a payment receipt ("P").</summary>
        public List<RecepcionPagos> Pagos = new List<RecepcionPagos>();
        /// <summary>The other complements of a 3.3/4.0 request (payroll, INE, Carta Porte), written into the stamped XML.</summary>
        public List<ComplementoCfdiBase> Complementos = new List<ComplementoCfdiBase>();
        public string FolioPrefactura, CadenaOriginal;
        public DateTime Fecha;
        public Guid Timbre;

        /// <summary>The pre-invoice of a request of the given schema; null when the request is not of that schema.</summary>
        public static Prefactura Desde(int version, object request)
        {
            Prefactura p = null;
            if ((version == 1 || version == 2) && request is CFDiRequest && (version == 2) == (request is CFDiRequestV2))
            {
                var r = (CFDiRequest)request;
                p = Comun(r.Emisor, r.Receptor, r.Conceptos);
                p.Version = version == 1 ? "3.0" : "3.2";
                p.Serie = r.Serie; p.Folio = r.Folio; p.MetodoPago = r.MetodoDePago; p.Moneda = r.Moneda; p.LugarExpedicion = r.LugarDeExpedicion;
                p.SubTotal = r.SubTotal; p.Total = r.TotalFacturar;
                p.TipoDeComprobante = r.TipoDeComprobante == TipoComprobante.Egreso ? "egreso" : r.TipoDeComprobante == TipoComprobante.Traslado ? "traslado" : "ingreso";
            }
            else if (version == 3 && request is CFDiRequestV3)
            {
                var r = (CFDiRequestV3)request;
                p = Comun(r.Emisor, r.Receptor, r.Conceptos);
                p.Version = "3.3";
                p.Serie = r.Serie; p.Folio = r.Folio; p.TipoDeComprobante = r.TipoDeComprobante; p.FormaPago = r.FormaPago; p.MetodoPago = r.MetodoDePago;
                p.Moneda = r.TipoMonedaAbrev ?? r.Moneda; p.LugarExpedicion = r.LugarExpedicion; p.SubTotal = r.SubTotal; p.Total = r.TotalFacturar;
                p.UsoCfdi = r.Receptor != null ? r.Receptor.UsoCFDi : null;
                p.Relacionados = r.CfdiRelacionados;
                if (r.Impuestos != null && r.Impuestos.Traslados != null)
                {
                    p.Traslados = r.Impuestos.Traslados;
                    p.TotalTraslados = r.Impuestos.TotalImpuestosTrasladados;
                }
            }
            else if (version == 4 && request is CFDiRequestV4)
            {
                var r = (CFDiRequestV4)request;
                p = Comun(r.Emisor, r.Receptor, r.Conceptos);
                p.Version = "4.0";
                p.Serie = r.Serie; p.Folio = r.Folio; p.TipoDeComprobante = r.TipoDeComprobante; p.FormaPago = r.FormaPago; p.MetodoPago = r.MetodoDePago;
                p.Moneda = r.TipoMonedaAbrev ?? r.Moneda; p.LugarExpedicion = r.LugarExpedicion; p.SubTotal = r.SubTotal; p.Total = r.TotalFacturar;
                p.UsoCfdi = r.Receptor != null ? r.Receptor.UsoCFDi : null;
                p.RegimenReceptor = r.Receptor != null ? r.Receptor.RegimenFiscalReceptor : null;
                p.RegimenEmisor = r.Emisor != null && r.Emisor.RegimenesFiscales != null ? r.Emisor.RegimenesFiscales.FirstOrDefault() : null;
                p.DomicilioReceptor = r.Receptor != null ? r.Receptor.DomicilioFiscalReceptor : null;
                p.Global = r.InformacionGlobal;
                p.Relacionados = r.CfdiRelacionados;
                if (r.Impuestos != null && r.Impuestos.Traslados != null)
                {
                    p.Traslados = r.Impuestos.Traslados;
                    p.TotalTraslados = r.Impuestos.TotalImpuestosTrasladados;
                }
            }
            var complemento = request is CFDiRequestV3 ? ((CFDiRequestV3)request).Complemento : request is CFDiRequestV4 ? ((CFDiRequestV4)request).Complemento : null;
            if (p != null && complemento != null)
            {
                p.Pagos = complemento.Complementos.OfType<RecepcionPagos>().ToList();
                p.Complementos = complemento.Complementos.Where(c => !(c is RecepcionPagos)).ToList();
            }
            if (p != null)
                p.Request = request;
            return p;
        }

        private static Prefactura Comun(Emisor emisor, Receptor receptor, IEnumerable<Concepto> conceptos)
        {
            return new Prefactura
            {
                RfcEmisor = emisor != null ? emisor.RFC : null, NombreEmisor = emisor != null ? emisor.RazonSocial : null,
                RfcReceptor = receptor != null ? receptor.RFC : null, NombreReceptor = receptor != null ? receptor.RazonSocial : null,
                Conceptos = (conceptos ?? Enumerable.Empty<Concepto>()).Select(Partida.Desde).ToList()
            };
        }
    }

    internal class Timbrado
    {
        public Guid Uuid;
        public Prefactura Prefactura;
        public DateTime FechaTimbrado, FechaCancelacion;
        public string Sello, FolioFactura, Xml, Motivo;
        public X509Certificate2 Certificado;
        /// <summary>"Vigente" or "Cancelado".</summary>
        public string Estado;
        /// <summary>"", "En proceso" (waiting for the receiver), "Cancelado sin/con aceptación" or "Solicitud rechazada".</summary>
        public string EstatusCancelacion;
    }
}
