/*
 * Reads a company's broker credentials, issuer data and CSD from its database once, then serves
 * every later request from one static dictionary. Each public method builds a key from a letter,
 * the provider name and the connection string (plus the company code for the issuer) and hands
 * Obtener a reader that runs only when that key is absent. A reader that throws stores nothing, so
 * the next call reads again. A successful read stays for the life of the process.
 */
using System;
using System.Collections.Generic;
using System.Data;
using LansaNix.Framework.CFDi.Business.Entity.Contract;

namespace LorroRo
{
    /// <summary>
    /// What every invoice of a company needs from its database, kept per connection: the broker user, the issuer
    /// and the CSD. A change in the database is seen once the process starts again.
    /// </summary>
    public static class CacheFacturacion
    {
        /// <summary>
        /// Holds all three kinds of entry. The first letter of a key (C, E or S) keeps each kind
        /// tied to its own value type.
        /// </summary>
        private static readonly Dictionary<string, object> _cache = new Dictionary<string, object>();

        private static T Obtener<T>(string clave, Func<T> leer)
        {
            // The lock is also held while leer runs. A key is therefore read at most once, even
            // under concurrent calls, but a slow read makes every other lookup wait, including
            // lookups for other keys.
            lock (_cache)
            {
                object valor;
                if (!_cache.TryGetValue(clave, out valor))
                {
                    valor = leer();
                    _cache[clave] = valor;
                }
                // Callers get the same instance each time, so a change made to a returned Emisor
                // or dictionary is seen by every later caller.
                return (T)valor;
            }
        }

        /// <summary>Key = the broker user, Value = its password.</summary>
        public static KeyValuePair<string, string> CredencialesFactura(string connectionString, string providerName)
        {
            // providerName only separates cache keys; the Repository receives the connection
            // string alone.
            return Obtener("C|" + providerName + "|" + connectionString, () =>
            {
                var credenciales = new Repository(connectionString, string.Empty).ObtenerCredenciales();
                if (string.IsNullOrEmpty(credenciales.UserName))
                    throw new ApplicationException("No están configuradas las credenciales del servicio de facturación (tblServiciosElec).");
                return new KeyValuePair<string, string>(credenciales.UserName, credenciales.Password);
            });
        }

        /// <summary>The issuer: company codEmpresa of tblEmpresa with its address and its active tax regimes.</summary>
        public static Emisor ObtenerEmisor(string connectionString, string providerName, string codEmpresa)
        {
            return Obtener("E|" + providerName + "|" + connectionString + "|" + codEmpresa, () =>
            {
                var repositorio = new Repository(connectionString, string.Empty);
                // Convert.ToInt32 throws for a non-numeric codEmpresa before the query runs. The
                // LEFT JOINs keep the company when its city, state or country is missing; those
                // columns then come back as DBNull, and ToString turns them into empty text.
                var dt = repositorio.FillRecordSet("SELECT E.RFC1_EMP, E.NOM_EMP, E.DIR1_EMP, E.EXT_EMP, E.INT_EMP, E.COL_EMP, E.CP_EMP, C.DES_CID, C.MUN_CID, S.DES_EST, P.DES_PAIS " +
                    "FROM tblEmpresa AS E LEFT JOIN tblCiudad AS C ON E.COD_CD = C.COD_CID LEFT JOIN tblEstado AS S ON E.COD_EDO = S.COD_EST " +
                    "LEFT JOIN tblPais AS P ON E.COD_PAIS = P.COD_PAIS WHERE E.COD_EMPRESA = ?", PSDataSources.ConexionGlobal, Convert.ToInt32(codEmpresa));
                if (dt.Rows.Count == 0)
                    throw new ApplicationException("No existe la empresa " + codEmpresa + " en tblEmpresa.");
                DataRow e = dt.Rows[0];
                var domicilio = new DomicilioFiscal
                {
                    Calle = e["DIR1_EMP"].ToString(), NumeroExterior = e["EXT_EMP"].ToString(), NumeroInterior = e["INT_EMP"].ToString(),
                    Colonia = e["COL_EMP"].ToString(), CodigoPostal = e["CP_EMP"].ToString(), Localidad = e["DES_CID"].ToString(),
                    Ciudad = e["MUN_CID"].ToString(), EntidadFederativa = e["DES_EST"].ToString(), Pais = e["DES_PAIS"].ToString()
                };
                // DomicilioFiscal and LugarExpedicion share this one address object.
                var emisor = new Emisor
                {
                    RFC = e["RFC1_EMP"].ToString().Replace(" ", "").Replace("-", "").Replace("_", ""),
                    RazonSocial = e["NOM_EMP"].ToString(),
                    DomicilioFiscal = domicilio,
                    LugarExpedicion = domicilio,
                    RegimenesFiscales = new List<string>()
                };
                // Regimes are added in COD_REGIMEN order. When none is active, the list stays
                // empty and no error is raised.
                foreach (DataRow r in repositorio.FillRecordSet("SELECT CFDI_REGIMEN FROM tblRegimenEmpresa WHERE ACTIVO <> 0 ORDER BY COD_REGIMEN").Rows)
                    emisor.RegimenesFiscales.Add(r["CFDI_REGIMEN"].ToString());
                return emisor;
            });
        }

        /// <summary>"Certificado" and "LlavePrivada" in Base64, "PasswordLlavePrivada" as stored (Base64 of the encrypted password).</summary>
        public static IDictionary<string, string> ObtenerInfoCSD(string connectionString, string providerName)
        {
            return Obtener("S|" + providerName + "|" + connectionString, () =>
            {
                var parametros = new Repository(connectionString, string.Empty).GetEmpresaParametrosGenerales();
                // Only the certificate and key are required; an empty password is cached as it is.
                if (string.IsNullOrEmpty(parametros.FacturaElectronicaCertificado) || string.IsNullOrEmpty(parametros.FacturaElectronicaLlave))
                    throw new ApplicationException("No está configurado el certificado de sello digital (tblParametrosGenerales).");
                // The cast gives the lambda the type IDictionary, so the cached value and
                // Obtener's T agree.
                return (IDictionary<string, string>)new Dictionary<string, string>
                {
                    { "Certificado", parametros.FacturaElectronicaCertificado },
                    { "LlavePrivada", parametros.FacturaElectronicaLlave },
                    { "PasswordLlavePrivada", parametros.FacturaElectronicaLlavePassword }
                };
            });
        }
    }
}
