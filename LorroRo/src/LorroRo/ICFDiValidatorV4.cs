using LansaNix.Framework.CFDi.Business.Entity.Contract;

namespace LorroRo
{
    /// <summary>Checks a CFDI 4.0 request before it goes to the broker (CFDiValidatorV4).</summary>
    public interface ICFDiValidatorV4
    {
        bool Execute(CFDiRequestV4 request);
        bool Execute(CFDiRequestV4 request, bool validarTotales);
    }
}
