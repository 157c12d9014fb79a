using LansaNix.Framework.CFDi.Business.Entity.Contract;

namespace LorroRo
{
    public partial class CFDiBuilderV4
    {
        /// <summary>The CFDI 4.0 invoice of the folio with the INE 1.1 complement (process, committee, accounting id, entity and scope).</summary>
        private CFDiRequestV4 GeneraINE_PACIFIC(string strFacturaFolio, string strEmails, bool bDescuentoDesglosado, bool bImprimirNotasVenta, string tipoProceso,
            string tipoComite, int idContabilidad, string claveEntidad, string ambito, bool integrarImptos, bool desglosarIEPS)
        {
            CFDiRequestV4 res = GeneraFactura_PACIFIC(strFacturaFolio, "01", strEmails, false, bDescuentoDesglosado, "", "", bImprimirNotasVenta, integrarImptos, desglosarIEPS, "", "", "", "", "", "");
            if (res == null)
                return null;
            // A false Specified flag leaves the optional field out; an empty committee or a 0 accounting id is absent.
            ambito = ambito == null ? string.Empty : ambito.Trim();
            var ine = new ComplementoINE
            {
                Version = "1.1",
                TipoProceso = tipoProceso,
                TipoComite = tipoComite,
                TipoComiteSpecified = !tipoComite.Equals(string.Empty),
                IdContabilidad = idContabilidad,
                IdContabilidadSpecified = !idContabilidad.Equals(0),
                Entidad = new[]
                {
                    new INEEntidad
                    {
                        ClaveEntidad = claveEntidad,
                        Ambito = ambito,
                        AmbitoSpecified = !ambito.Equals(string.Empty),
                        Contabilidad = new[] { new INEEntidadContabilidad { IdContabilidad = idContabilidad } }
                    }
                }
            };
            if (res.Complemento == null)
                res.Complemento = new Complemento();
            res.Complemento.Complementos.Add(ine);
            return res;
        }

        /// <summary>
        /// Transfer CFDI ("T") of the goods of an invoice document, as CFDiBuilderV3's: receiver and concepts as
        /// GeneraFactura_PACIFIC reads them, no amounts due, use "S01" (CFDI 4.0), no taxes (object of tax 01). With
        /// cartaPorte, the Carta Porte complement of the goods from the issuer to the receiver (ComplementoCartaPorte).
        /// </summary>
        private CFDiRequestV4 GeneraTraslados_PACIFIC(string strFacturaFolio, string strTipoDocto, string strEmails, string metodoPago, string cuentaPago, bool cartaPorte)
        {
            CFDiRequestV4 cfdi = GeneraFactura_PACIFIC(strFacturaFolio, "01", strEmails, false, false, metodoPago, cuentaPago, false, false, false, "", "", "", "", "", "");
            if (cfdi == null)
                return null;
            DefinirTipoPrecomprobante(cfdi, "9");
            cfdi.FormaPago = null;
            cfdi.MetodoDePago = null;
            cfdi.CondicionesDePago = null;
            cfdi.InformacionDeDescuento = null;
            cfdi.Impuestos = null;
            cfdi.Complemento = null;
            cfdi.CfdiRelacionados = null;
            cfdi.SubTotal = 0;
            cfdi.TotalFacturar = 0;
            cfdi.Receptor.UsoCFDi = "S01";
            foreach (ConceptoV4 concepto in cfdi.Conceptos)
            {
                concepto.Impuestos.Clear();
                concepto.Descuento = 0;
                concepto.ObjetoImp = "01";
            }
            if (cartaPorte)
            {
                cfdi.Complemento = new Complemento();
                cfdi.Complemento.Complementos.Add(ComplementoCartaPorte(cfdi.Emisor, cfdi.Receptor, cfdi.Conceptos, cfdi.TipoMonedaAbrev ?? cfdi.Moneda));
            }
            return cfdi;
        }
    }
}
