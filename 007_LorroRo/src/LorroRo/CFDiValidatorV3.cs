using System;
using System.Windows.Forms;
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
                foreach (ConceptoV33 c in request.Conceptos)
                {
                    if (!ValidaMensaje(c.Clave, "Artículo: Clave")) result = false;
                    if (!ValidaMensaje(c.Unidad, "Artículo: Unidad")) result = false;
                    if (!ValidaRequerido(c.Descripcion, "Artículo: Descripción")) result = false;
                }
            }

            if (!ValidaRequerido(request.Folio, "Folio")) result = false;
            if (!ValidaMensaje(request.FormaPago, "Forma De Pago")) result = false;
            if (!ValidaMensaje(request.CondicionesDePago, "Condiciones De Pago")) result = false;
            if (!ValidaMensaje(request.MetodoDePago, "Método De Pago")) result = false;

            if (validarTotales)
            {
                if (request.SubTotal <= 0)
                {
                    MessageBox.Show("El monto de Subtotal de la Factura no puede" + Environment.NewLine +
                                    "ser Cero o Negativo. Valor: '" + request.SubTotal.ToString() + "'.", "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    result = false;
                }
                if (request.TotalFacturar <= 0)
                {
                    MessageBox.Show("El monto de Total de la Factura no puede" + Environment.NewLine +
                                    "ser Cero o Negativo. Valor: '" + request.TotalFacturar.ToString() + "'.", "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    result = false;
                }
            }
            return result;
        }
    }
}
