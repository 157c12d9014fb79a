using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace PS_Factura_Common.Crypto
{
    /// <summary>
    /// Seals original strings with an issuer's CSD: RSA over the SHA-256 of the UTF-8 string, in Base64 (the CFDI
    /// "sello"). The password is Base64, of the encrypted bytes when passwordEncrypted (see Utils).
    /// </summary>
    public class PKISigner
    {
        public static PKISigner InstanceSigner { get; private set; }

        /// <summary>The certificate (Base64) InstanceSigner was built from.</summary>
        public static string InstanceCertificate { get; private set; }

        private readonly RSA _llave;

        public PKISigner(string certificateB64, string privateKeyB64, string passwordB64, bool passwordEncrypted)
        {
            var certificado = new X509Certificate2(Convert.FromBase64String(certificateB64));
            var pkcs8 = new PKCS8();
            pkcs8.SetParams(new Utils().ProcessPassword(passwordB64, true, passwordEncrypted), Convert.FromBase64String(privateKeyB64));
            _llave = (RSA)pkcs8.DERPkcs8();
            if (!PKCS8.Corresponden(certificado, _llave))
                throw new CryptographicException("La llave privada no corresponde al certificado.");
        }

        public static void GenerateInstance(string certificateB64, string privateKeyB64, string passwordB64, bool passwordEncrypted)
        {
            InstanceSigner = new PKISigner(certificateB64, privateKeyB64, passwordB64, passwordEncrypted);
            InstanceCertificate = certificateB64;
        }

        public string GenerateSeal(string cadenaOriginal)
        {
            byte[] firma = ((RSACryptoServiceProvider)_llave).SignData(Encoding.UTF8.GetBytes(cadenaOriginal), CryptoConfig.MapNameToOID("SHA256"));
            return Convert.ToBase64String(firma);
        }
    }
}
