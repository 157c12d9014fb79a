using System;
using System.Linq;
using System.Text;

namespace LorroRo
{
    /// <summary>Small text helpers of the builders and of FacturaElectronica8.</summary>
    public class Utils
    {
        /// <summary>The digits of a folio in their order, for brokers that take only numeric folios: "NV-00123" gives "00123".</summary>
        public static string ObtieneParteNumericaEnFolio(string folio)
        {
            return new string((folio ?? string.Empty).Where(char.IsDigit).ToArray());
        }

        /// <summary>Base64 of the UTF-8 bytes of the text, as the broker takes passwords.</summary>
        public static string Base64Encode(string texto)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(texto ?? string.Empty));
        }
    }
}
