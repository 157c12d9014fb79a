using System;

namespace LorroRo.Models
{
    /// <summary>
    /// The company's electronic-invoicing parameters: its CSD (certificate, encrypted private key and the key's
    /// password as stored), the broker credentials and how folios and unit descriptions are sent.
    /// </summary>
    public class ParametrosGenerales
    {
        /// <summary>0 sends the folio as it is; any other value only its numeric part.</summary>
        public short FacturaElectronicaFolioNumero { get; set; }
        /// <summary>1 describes a line's unit by its description, any other value by its code.</summary>
        public short FacturaDescripcionUnidad { get; set; }
        /// <summary>0 cancels with the broker credentials only; any other value also sends the CSD key.</summary>
        public int FacturaElectronicaCancelaSAT { get; set; }
        public DateTime CertificadoFechaVencimiento { get; set; }
        public string FacturaElectronicaUsuario { get; set; }
        public string FacturaElectronicaPassword { get; set; }
        /// <summary>The CSD certificate, Base64 of the .cer file.</summary>
        public string FacturaElectronicaCertificado { get; set; }
        /// <summary>The CSD private key, Base64 of the encrypted PKCS#8 .key file.</summary>
        public string FacturaElectronicaLlave { get; set; }
        /// <summary>The key's password: Base64 of PS_Factura_Common.Crypto.Utils.Encrypt of its UTF-8 bytes.</summary>
        public string FacturaElectronicaLlavePassword { get; set; }
        public string ZonaHoraria { get; set; }
        public string CodigoSucursal { get; set; }
    }
}
