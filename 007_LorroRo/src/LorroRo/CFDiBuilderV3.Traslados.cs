using LansaNix.Framework.CFDi.Business.Entity.Contract;

namespace LorroRo
{
    public partial class CFDiBuilderV3 : CFDiBuilder, ICFDiBuilderV3
    {
        /// <summary>
        /// Transfer CFDI ("T") of the goods of an invoice document: its receiver and concepts as GeneraFactura_PACIFIC
        /// reads them, with no amounts due (subtotal and total zero, no taxes, no payment form or method) and use
        /// "P01". The Carta Porte complement needs the route, vehicle and goods data, which this builder does not read
        /// yet: such a request is refused with a message.
        /// </summary>
        private CFDiRequestV3 GeneraTraslados_PACIFIC(string strFacturaFolio, string strTipoDocto, string strEmails, string metodoPago, string cuentaPago, bool cartaPorte)
        {
            if (cartaPorte)
            {
                strErrorMessage = "El traslado '" + strFacturaFolio + "' no pudo ser generado: falta la información del complemento Carta Porte.";
                return null;
            }
            CFDiRequestV3 cfdi = GeneraFactura_PACIFIC(strFacturaFolio, "01", strEmails, false, false, metodoPago, cuentaPago, false);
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
            return cfdi;
        }
    }
}
