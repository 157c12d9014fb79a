using System.Collections.Generic;
using System.Windows.Forms;

namespace PS_Mensajes
{
    public enum TipoIdiomaPacific
    {
        Idioma_Spanish = 0
    }

    public enum IconosMensaje
    {
        Icono_Informacion = 0,
        Icono_Exclamacion = 1
    }

    /// <summary>The product's numbered messages: texts by code, and a message box showing one.</summary>
    public partial class clsMensajes
    {
        static readonly Dictionary<int, string> textos = new Dictionary<int, string>
        {
            { 100, "Mensaje del sistema" },
            { 146, "No se pudo grabar el documento." },
            { 817, "Los folios del concepto están ocupados; revise la configuración de folios." },
            { 904, "El precio no puede quedar debajo del costo del artículo." },
            { 1004, "El renglón ya tiene un descuento aplicado." },
        };

        /// <summary>Text of message iCodigo; an unknown code gives "Mensaje N".</summary>
        public string RecursosDeMensajes(int iCodigo, TipoIdiomaPacific idioma)
        {
            string texto;
            return textos.TryGetValue(iCodigo, out texto) ? texto : "Mensaje " + iCodigo;
        }

        /// <summary>Shows message iCodigo, followed by sTextoAdicional when there is one.</summary>
        public void MensajePS(int iCodigo, TipoIdiomaPacific idioma, string sTextoAdicional, int iBotones, IconosMensaje icono)
        {
            string texto = RecursosDeMensajes(iCodigo, idioma);
            if (!string.IsNullOrEmpty(sTextoAdicional))
                texto += "\n" + sTextoAdicional;
            MessageBox.Show(texto, RecursosDeMensajes(100, idioma), (MessageBoxButtons)iBotones,
                icono == IconosMensaje.Icono_Exclamacion ? MessageBoxIcon.Exclamation : MessageBoxIcon.Information);
        }
    }
}
