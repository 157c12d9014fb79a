/*
 * Validates a CFDI 3.2 request with the shared issuer, receiver, concept, folio and payment-text
 * checks, then checks the account number's text and that the total is positive. Each failure shows
 * its own dialog, and the result is true only when none failed.
 */
using LansaNix.Framework.CFDi.Business.Entity.Contract;

namespace LorroRo
{
    public interface ICFDiValidatorV2
    {
        bool Execute(CFDiRequestV2 request);
    }

    /// <summary>Checks a CFDI 3.2 request before it goes to the broker, as CFDiValidatorV3 does for 3.3.</summary>
    public class CFDiValidatorV2 : CFDiValidatorBase, ICFDiValidatorV2
    {
        public bool Execute(CFDiRequestV2 request)
        {
            bool result = ValidaComprobante(request.Emisor, request.Receptor, request.Conceptos, request.Folio, request.FormaDePagoFactura, request.CondicionesDePago, request.MetodoDePago);
            // An empty account number passes, because ValidaMensaje accepts empty values; unlike
            // the 3.3 validator, the subtotal is not checked here.
            if (!ValidaMensaje(request.NumeroCuentaPago, "Número De Cuenta Pago")) result = false;
            if (!ValidaMonto(request.TotalFacturar, "Total")) result = false;
            return result;
        }
    }
}
