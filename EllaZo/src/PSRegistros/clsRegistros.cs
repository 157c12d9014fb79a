using System;
using System.Text;

namespace PSRegistros
{
    /// <summary>
    /// Registry values of the suite. Passwords of the electronic services are kept in
    /// tblServiciosElec.PSE_PASSWORD as Base64 of their UTF-8 text (as LorroRo sends them).
    /// </summary>
    public partial class clsRegistros
    {
        /// <summary>The clear text of a kept password; empty for an empty one.</summary>
        public string Desencriptar(string sTexto)
        {
            return string.IsNullOrEmpty(sTexto) ? "" : Encoding.UTF8.GetString(Convert.FromBase64String(sTexto));
        }
    }
}
