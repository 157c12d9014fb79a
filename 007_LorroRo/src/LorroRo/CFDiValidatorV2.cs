using System;
using System.Windows.Forms;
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
            bool result = true;

            if (request.Emisor == null || !ValidaRequerido(request.Emisor.RFC, "Emisor: RFC")) result = false;
            if (request.Emisor == null || !ValidaRequerido(request.Emisor.RazonSocial, "Emisor: Razón Social")) result = false;
            if (request.Receptor == null || !ValidaRequerido(request.Receptor.RFC, "Receptor: RFC")) result = false;
            if (request.Receptor == null || !ValidaMensaje(request.Receptor.RazonSocial, "Receptor: Razón Social")) result = false;

            if (request.Conceptos == null || request.Conceptos.Count == 0)
            {
                MessageBox.Show("El comprobante no tiene conceptos.", "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                result = false;
            }
            else
            {
                foreach (Concepto c in request.Conceptos)
                {
                    if (!ValidaMensaje(c.Clave, "Artículo: Clave")) result = false;
                    if (!ValidaMensaje(c.Unidad, "Artículo: Unidad")) result = false;
                    if (!ValidaRequerido(c.Descripcion, "Artículo: Descripción")) result = false;
                }
            }

            if (!ValidaRequerido(request.Folio, "Folio")) result = false;
            if (!ValidaMensaje(request.FormaDePagoFactura, "Forma De Pago")) result = false;
            if (!ValidaMensaje(request.CondicionesDePago, "Condiciones De Pago")) result = false;
            if (!ValidaMensaje(request.MetodoDePago, "Método De Pago")) result = false;
            if (!ValidaMensaje(request.NumeroCuentaPago, "Número De Cuenta Pago")) result = false;

            if (request.TotalFacturar <= 0)
            {
                MessageBox.Show("El monto de Total de la Factura no puede" + Environment.NewLine +
                                "ser Cero o Negativo. Valor: '" + request.TotalFacturar.ToString() + "'.", "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                result = false;
            }
            return result;
        }
    }
}
