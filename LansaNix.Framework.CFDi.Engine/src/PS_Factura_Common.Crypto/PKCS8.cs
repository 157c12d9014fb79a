using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace PS_Factura_Common.Crypto
{
    /// <summary>Opens a DER PKCS#8 private key (the SAT's .key file, encrypted with its password) as an RSA key.</summary>
    public class PKCS8
    {
        private string _password;
        private byte[] _derKey;

        public void SetParams(string password, byte[] derKey)
        {
            _password = password;
            _derKey = derKey;
        }

        /// <summary>The key as an RSACryptoServiceProvider; an empty password reads an unencrypted PKCS#8 key.</summary>
        public AsymmetricAlgorithm DERPkcs8()
        {
            AsymmetricKeyParameter llave = string.IsNullOrEmpty(_password)
                ? PrivateKeyFactory.CreateKey(_derKey)
                : PrivateKeyFactory.DecryptKey(_password.ToCharArray(), _derKey);
            var rsa = new RSACryptoServiceProvider();
            rsa.PersistKeyInCsp = false;
            rsa.ImportParameters(DotNetUtilities.ToRSAParameters((RsaPrivateCrtKeyParameters)llave));
            return rsa;
        }

        /// <summary>True when the key's modulus and exponent are the certificate's public key.</summary>
        internal static bool Corresponden(X509Certificate2 certificado, RSA llave)
        {
            RSAParameters publica = ((RSA)certificado.PublicKey.Key).ExportParameters(false);
            RSAParameters privada = llave.ExportParameters(false);
            return publica.Modulus.SequenceEqual(privada.Modulus) && publica.Exponent.SequenceEqual(privada.Exponent);
        }
    }
}
