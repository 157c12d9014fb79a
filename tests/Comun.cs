using System;
using System.Configuration;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel.Configuration;
using System.Text;
using CfdiBroker;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;

namespace Tests
{
    /// <summary>What the test classes share: a database of their own, the broker stand-in and the company's CSD.</summary>
    static class Comun
    {
        /// <summary>The repository's folder, the one with db/setup.sh.</summary>
        public static string Raiz()
        {
            string raiz = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(raiz, "db", "setup.sh")))
                raiz = Path.GetDirectoryName(raiz.TrimEnd('/'));
            return raiz;
        }

        /// <summary>Runs the repository's <paramref name="script"/> (db/setup.sh by default) for a bin folder and its database names.</summary>
        public static void Instalar(string bin, string bases, string script = "db/setup.sh")
        {
            Process p = Process.Start(new ProcessStartInfo("bash", "\"" + Path.Combine(Raiz(), script) + "\" \"" + bin + "\" " + bases) { UseShellExecute = false });
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
        }

        /// <summary>The connection to a database db/setup.sh made, as its user of the same name.</summary>
        public static string Conexion(string baseDatos)
        {
            return "Driver={MariaDB Unicode};Server=127.0.0.1;Database=" + baseDatos + ";Uid=" + baseDatos + ";Pwd=" +
                (Environment.GetEnvironmentVariable("DB_PASSWORD") ?? "enterprise") + ";";
        }

        public static void Ejecutar(string conexion, params string[] sentencias)
        {
            using (OdbcConnection cnn = new OdbcConnection(conexion))
            {
                cnn.Open();
                foreach (string sql in sentencias)
                    using (OdbcCommand cmd = new OdbcCommand(sql, cnn))
                        cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Calls a method of the object, a form's handler as the key or click it answers would.</summary>
        public static void Llama(object objeto, string manejador, params object[] argumentos)
        {
            for (Type t = objeto.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(manejador, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (m != null)
                {
                    m.Invoke(objeto, argumentos);
                    return;
                }
            }
            throw new MissingMethodException(manejador);
        }

        public static string Leer(string conexion, string sql, params object[] valores)
        {
            using (var cnn = new OdbcConnection(conexion))
            using (var cmd = new OdbcCommand(sql, cnn))
            {
                cnn.Open();
                foreach (var v in valores) cmd.Parameters.AddWithValue("p", v);
                return Convert.ToString(cmd.ExecuteScalar());
            }
        }

        public static string Direccion(string endpoint)
        {
            var clientes = (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");
            return clientes.Endpoints.Cast<ChannelEndpointElement>().First(e => e.Name == endpoint).Address.ToString();
        }

        /// <summary>The broker stand-in, self-hosted on the "PSServiceUrl" address of App.config.</summary>
        public static BrokerHost AbrirBroker()
        {
            var broker = new BrokerHost(Direccion("PSServiceUrl"), "buzon");
            broker.Open();
            return broker;
        }

        /// <summary>
        /// The company's CSD, made at test time: a self-signed certificate of the RFC and its encrypted PKCS#8 key in
        /// Base64, and the key's password (clave123) as the suite keeps it (Base64 of PS_Factura_Common.Crypto.Utils.Encrypt).
        /// </summary>
        public static readonly Lazy<string[]> Csd = new Lazy<string[]>(NuevoCsd);

        public static string[] NuevoCsd()
        {
            var generador = new RsaKeyPairGenerator();
            generador.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            AsymmetricCipherKeyPair llaves = generador.GenerateKeyPair();
            var certificado = new X509V3CertificateGenerator();
            certificado.SetSerialNumber(BigInteger.ValueOf(1207));
            certificado.SetIssuerDN(new X509Name("CN=EKU9003173C9"));
            certificado.SetSubjectDN(new X509Name("CN=EKU9003173C9"));
            certificado.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            certificado.SetNotAfter(DateTime.UtcNow.AddYears(2));
            certificado.SetPublicKey(llaves.Public);
            byte[] cer = certificado.Generate(new Asn1SignatureFactory("SHA256WITHRSA", llaves.Private)).GetEncoded();
            byte[] key = PrivateKeyFactory.EncryptKey(PkcsObjectIdentifiers.PbeWithShaAnd3KeyTripleDesCbc, "clave123".ToCharArray(), new byte[8], 1024, llaves.Private);
            string clave = Convert.ToBase64String(new PS_Factura_Common.Crypto.Utils().Encrypt(Encoding.UTF8.GetBytes("clave123")));
            return new[] { Convert.ToBase64String(cer), Convert.ToBase64String(key), clave };
        }
    }
}
