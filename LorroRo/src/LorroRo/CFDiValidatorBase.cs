using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LansaNix.Framework.CFDi.Business.Entity.Contract;

namespace LorroRo
{
    /// <summary>Checks shared by the request validators; each failure is shown to the user.</summary>
    public abstract class CFDiValidatorBase
    {
        /// <summary>
        /// A value goes into the CFDI's original string, whose fields are separated by "|": a value holding "|" or a
        /// control character would break it. An empty value is left to the checks that require it.
        /// </summary>
        protected bool ValidaMensaje(string valor, string etiqueta)
        {
            if (string.IsNullOrEmpty(valor))
                return true;
            foreach (char c in valor)
            {
                if (c == '|' || char.IsControl(c))
                {
                    MessageBox.Show("El dato '" + etiqueta + "' contiene un carácter no válido: '" + valor + "'.", "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return false;
                }
            }
            return true;
        }

        /// <summary>A value the CFDI cannot go without.</summary>
        protected bool ValidaRequerido(string valor, string etiqueta)
        {
            if (!string.IsNullOrEmpty(valor) && valor.Trim().Length > 0)
                return ValidaMensaje(valor, etiqueta);
            MessageBox.Show("Falta el dato '" + etiqueta + "'.", "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return false;
        }

        /// <summary>
        /// What the 3.2 and 3.3 requests share: issuer and receiver RFC and name, the concepts and their texts, the folio
        /// and the payment texts. Every check runs; one message per failure.
        /// </summary>
        protected bool ValidaComprobante(Emisor emisor, Receptor receptor, IReadOnlyCollection<Concepto> conceptos, string folio, string formaPago, string condicionesDePago, string metodoDePago)
        {
            bool result = true;

            if (emisor == null || !ValidaRequerido(emisor.RFC, "Emisor: RFC")) result = false;
            if (emisor == null || !ValidaRequerido(emisor.RazonSocial, "Emisor: Razón Social")) result = false;
            if (receptor == null || !ValidaRequerido(receptor.RFC, "Receptor: RFC")) result = false;
            if (receptor == null || !ValidaMensaje(receptor.RazonSocial, "Receptor: Razón Social")) result = false;

            if (conceptos == null || conceptos.Count == 0)
            {
                MessageBox.Show("El comprobante no tiene conceptos.", "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                result = false;
            }
            else
            {
                foreach (Concepto c in conceptos)
                {
                    if (!ValidaMensaje(c.Clave, "Artículo: Clave")) result = false;
                    if (!ValidaMensaje(c.Unidad, "Artículo: Unidad")) result = false;
                    if (!ValidaRequerido(c.Descripcion, "Artículo: Descripción")) result = false;
                }
            }

            if (!ValidaRequerido(folio, "Folio")) result = false;
            if (!ValidaMensaje(formaPago, "Forma De Pago")) result = false;
            if (!ValidaMensaje(condicionesDePago, "Condiciones De Pago")) result = false;
            if (!ValidaMensaje(metodoDePago, "Método De Pago")) result = false;
            return result;
        }

        /// <summary>An amount of the invoice ("Subtotal", "Total") that must be above zero.</summary>
        protected bool ValidaMonto(decimal monto, string nombre)
        {
            if (monto > 0)
                return true;
            MessageBox.Show("El monto de " + nombre + " de la Factura no puede" + Environment.NewLine +
                            "ser Cero o Negativo. Valor: '" + monto.ToString() + "'.", "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return false;
        }
    }
}
