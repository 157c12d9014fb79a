using LansaNix.Framework.CFDi.Business.Entity.Contract;

namespace LorroRo
{
    public interface ICFDiValidatorV3
    {
        bool Execute(CFDiRequestV3 request);
        bool Execute(CFDiRequestV3 request, bool validarTotales);
    }

    /// <summary>
    /// Checks a CFDI 3.3 request before it goes to the broker: issuer and receiver RFC and name, the concepts and
    /// their texts, and (unless told otherwise) positive totals. Every check runs; one message per failure.
    /// </summary>
    public class CFDiValidatorV3 : CFDiValidatorBase, ICFDiValidatorV3
    {
        public bool Execute(CFDiRequestV3 request)
        {
            return Execute(request, true);
        }

        public bool Execute(CFDiRequestV3 request, bool validarTotales)
        {
            bool result = ValidaComprobante(request.Emisor, request.Receptor, request.Conceptos, request.Folio, request.FormaPago, request.CondicionesDePago, request.MetodoDePago);
            if (validarTotales)
            {
                if (!ValidaMonto(request.SubTotal, "Subtotal")) result = false;
                if (!ValidaMonto(request.TotalFacturar, "Total")) result = false;
            }
            return result;
        }
    }
}
