using LansaNix.Framework.CFDi.Business.Entity.Contract;

namespace LorroRo
{
    public partial class CFDiBuilderV3 : CFDiBuilder, ICFDiBuilderV3
    {
        /// <summary>
        /// Transfer CFDI ("T") of the goods of an invoice document: its receiver and concepts as GeneraFactura_PACIFIC
        /// reads them, with no amounts due (subtotal and total zero, no taxes, no payment form or method) and use
        /// "P01". With cartaPorte, the Carta Porte complement of the goods from the issuer to the receiver
        /// (ComplementoCartaPorte).
        /// </summary>
        private CFDiRequestV3 GeneraTraslados_PACIFIC(string strFacturaFolio, string strTipoDocto, string strEmails, string metodoPago, string cuentaPago, bool cartaPorte)
        {
            CFDiRequestV3 cfdi = GeneraFactura_PACIFIC(strFacturaFolio, "01", strEmails, false, false, metodoPago, cuentaPago, false);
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
            cfdi.Receptor.UsoCFDi = "P01";
            foreach (ConceptoV33 concepto in cfdi.Conceptos)
            {
                concepto.Impuestos.Clear();
                concepto.Descuento = 0;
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
