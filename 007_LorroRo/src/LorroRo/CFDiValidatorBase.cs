using System.Windows.Forms;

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
    }
}
