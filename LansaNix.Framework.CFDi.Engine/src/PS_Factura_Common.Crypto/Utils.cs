using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace PS_Factura_Common.Crypto
{
    /// <summary>
    /// Protects the secrets the suite stores (the CSD key password, licence keys): AES-256-CBC with the SHA-256 of
    /// a key text as key and a random IV written before the ciphertext. Without a key text the suite's own is used,
    /// so a stored value is Base64(Encrypt(UTF-8 bytes)) and ProcessPassword(value, true, true) gives it back.
    /// </summary>
    public class Utils
    {
        private const string ClaveDeLaAplicacion = "PS_Factura_Common.Crypto";

        public byte[] Encrypt(byte[] data, string key = ClaveDeLaAplicacion)
        {
            using (var aes = CrearAes(key))
            {
                aes.GenerateIV();
                using (var salida = new MemoryStream())
                {
                    salida.Write(aes.IV, 0, aes.IV.Length);
                    using (var cifrado = new CryptoStream(salida, aes.CreateEncryptor(), CryptoStreamMode.Write))
                        cifrado.Write(data, 0, data.Length);
                    return salida.ToArray();
                }
            }
        }

        public byte[] Decrypt(byte[] data, string key = ClaveDeLaAplicacion)
        {
            using (var aes = CrearAes(key))
            {
                var iv = new byte[16];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var descifrador = aes.CreateDecryptor())
                    return descifrador.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
            }
        }

        /// <summary>Gives the plain password from a stored value: Base64-decoded if isBase64, then decrypted if isEncrypted.</summary>
        public string ProcessPassword(string password, bool isBase64, bool isEncrypted)
        {
            byte[] bytes = isBase64 ? Convert.FromBase64String(password) : Encoding.UTF8.GetBytes(password);
            if (isEncrypted)
                bytes = Decrypt(bytes);
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Checks a CSD pair: the certificate reads, the PKCS#8 key opens with the password (Base64, encrypted when
        /// passwordEncrypted), the key belongs to the certificate and the certificate is in force today.
        /// </summary>
        public bool ValidateCertificate(string certificateB64, string privateKeyB64, string password, bool passwordEncrypted, out string message)
        {
            X509Certificate2 certificado;
            try
            {
                certificado = new X509Certificate2(Convert.FromBase64String(certificateB64));
            }
            catch (Exception ex)
            {
                message = "El certificado no es válido: " + ex.Message;
                return false;
            }

            RSA llave;
            try
            {
                var pkcs8 = new PKCS8();
                pkcs8.SetParams(ProcessPassword(password, true, passwordEncrypted), Convert.FromBase64String(privateKeyB64));
                llave = (RSA)pkcs8.DERPkcs8();
            }
            catch (Exception ex)
            {
                message = "La llave privada no se pudo abrir con la contraseña: " + ex.Message;
                return false;
            }

            if (!PKCS8.Corresponden(certificado, llave))
            {
                message = "La llave privada no corresponde al certificado.";
                return false;
            }
            if (certificado.NotAfter < DateTime.Now)
            {
                message = "El certificado venció el " + certificado.NotAfter.ToString("dd/MM/yyyy") + ".";
                return false;
            }
            if (certificado.NotBefore > DateTime.Now)
            {
                message = "El certificado es válido a partir del " + certificado.NotBefore.ToString("dd/MM/yyyy") + ".";
                return false;
            }
            message = string.Empty;
            return true;
        }

        private static Aes CrearAes(string key)
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            using (var sha = SHA256.Create())
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            return aes;
        }
    }
}
