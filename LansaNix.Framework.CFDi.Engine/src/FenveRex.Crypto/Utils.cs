using System.Text;

namespace FenveRex.Crypto
{
    /// <summary>
    /// Protects the self-invoicing keys stored in tblGralVentas.FACTWEB_CVE: the text's UTF-8 bytes under the
    /// scheme of PS_Factura_Common.Crypto.Utils, with FenveRex's own key text.
    /// </summary>
    public class Utils
    {
        private const string ClaveFenveRex = "FenveRex.Crypto";

        public byte[] Encrypt(string text)
        {
            return new PS_Factura_Common.Crypto.Utils().Encrypt(Encoding.UTF8.GetBytes(text), ClaveFenveRex);
        }

        public byte[] Decrypt(byte[] data)
        {
            return new PS_Factura_Common.Crypto.Utils().Decrypt(data, ClaveFenveRex);
        }
    }
}
