/*
 * Repository reaches two databases, chosen per call by PSDataSources, and every call opens its own
 * connection, binds positional "?" values, runs one statement and disposes everything before
 * returning. The lookups (parameters, credentials, RFC, branch, tax flag, UUID) read the company
 * database through FillRecordSet and ExecuteScalar. Pending documents and stamped invoices are
 * written by deleting and then inserting, so each folio keeps one row. Payroll stamps update the
 * attendance database instead. Stamped XML is flattened by LeerTimbrado into a dictionary that
 * Dato reads, with "" for any absent attribute.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LorroRo.Models;

namespace LorroRo
{
    /// <summary>The two databases the builders use: the company's and the attendance (payroll) one.</summary>
    public enum PSDataSources
    {
        ConexionGlobal,
        /// <summary>
        /// Only FillRecordSet(sql, origen, ...) and ExecuteNonQery take a source, so attendance
        /// data can't be read through ExecuteScalar, which always uses ConexionGlobal.
        /// </summary>
        ConexionAsistencia
    }

    public interface IRepository
    {
        string ConnectionString { get; }
        DbProviderFactory Provider { get; }
        DataTable FillRecordSet(string sql);
        DataTable FillRecordSet(string sql, PSDataSources origen, params object[] valores);
        /// <summary>
        /// Takes no source: always runs against the company database.
        /// </summary>
        T ExecuteScalar<T>(string sql, params object[] valores);
        int ExecuteNonQery(string sql, PSDataSources origen, params object[] valores);
        ParametrosGenerales GetEmpresaParametrosGenerales();
        Credenciales ObtenerCredenciales();
        string ObtenerRFCEmpresa();
        string ObtenerNombreSucursal(string codigoSucursal);
        int EsImpuestoIntegrado(int codigoImpuesto);
        string ObtenerUUIDFactura(string folio, string tipoDocto);
        void GuardaEntblFEPendientes(string folio, string tipoDocto, string emails, string mensaje);
        void EliminarFacturaPendiente(string folio);
        void GuardaEnTblFacturaElectronicaDesdeBroker(string xmlFactura, string cadenaOriginal, TipoComprobante tipoComprobante, string folio);
        void ActualizaEnTblRecibosEncDesdeBroker(CFDiTimbradoResponse respuesta, string cadenaOriginal, string idPersona, string periodo, string folio);
    }

    /// <summary>
    /// The company database (and the attendance one) reached by the caller's connection string: "DSN=..." or a driver
    /// string through ODBC, a "Provider=..." string through the OleDb provider the host registers.
    /// </summary>
    public class Repository : IRepository
    {
        /// <summary>
        /// Read only by Abrir, and only when the call asks for ConexionAsistencia.
        /// </summary>
        private readonly string _connectionStringAsistencia;

        public Repository(string connectionStringDSN, string connectionStringAsistencia)
        {
            ConnectionString = connectionStringDSN;
            _connectionStringAsistencia = connectionStringAsistencia;
            // The provider is picked from the company string alone and reused for the attendance
            // string, so both must suit the same provider: "Provider=..." gives OleDb, while
            // "DSN=Empresa" or a null string (treated as "") gives ODBC.
            Provider = (connectionStringDSN ?? "").IndexOf("Provider=", StringComparison.OrdinalIgnoreCase) >= 0
                ? DbProviderFactories.GetFactory("System.Data.OleDb")
                : OdbcFactory.Instance;
        }

        public string ConnectionString { get; private set; }

        public DbProviderFactory Provider { get; private set; }

        private DbConnection Abrir(PSDataSources origen)
        {
            // The connection comes back open and the caller owns it; every caller here wraps it in
            // using so it closes even when the statement throws.
            var conexion = Provider.CreateConnection();
            conexion.ConnectionString = origen == PSDataSources.ConexionAsistencia ? _connectionStringAsistencia : ConnectionString;
            conexion.Open();
            return conexion;
        }

        /// <summary>A command whose "?" markers take the values in order.</summary>
        private DbCommand Comando(DbConnection conexion, string sql, object[] valores)
        {
            var comando = conexion.CreateCommand();
            comando.CommandText = sql;
            // Parameters get no names because ODBC and OleDb bind them by position, so the values
            // must follow the order of the "?" markers in the SQL.
            foreach (var valor in valores)
            {
                var parametro = comando.CreateParameter();
                // A null value is sent as DBNull so the provider passes SQL NULL.
                parametro.Value = valor ?? DBNull.Value;
                comando.Parameters.Add(parametro);
            }
            return comando;
        }

        public DataTable FillRecordSet(string sql, PSDataSources origen, params object[] valores)
        {
            var tabla = new DataTable();
            // DataTable.Load reads every row before the reader and connection are disposed, so the
            // returned table no longer depends on the database.
            using (var conexion = Abrir(origen))
            using (var comando = Comando(conexion, sql, valores))
            using (var lector = comando.ExecuteReader())
                tabla.Load(lector);
            return tabla;
        }

        public DataTable FillRecordSet(string sql)
        {
            // No values are bound, so the SQL passed here must contain no "?" markers.
            return FillRecordSet(sql, PSDataSources.ConexionGlobal);
        }

        public int ExecuteNonQery(string sql, PSDataSources origen, params object[] valores)
        {
            using (var conexion = Abrir(origen))
            using (var comando = Comando(conexion, sql, valores))
                return comando.ExecuteNonQuery();
        }

        public T ExecuteScalar<T>(string sql, params object[] valores)
        {
            object valor;
            using (var conexion = Abrir(PSDataSources.ConexionGlobal))
            using (var comando = Comando(conexion, sql, valores))
                valor = comando.ExecuteScalar();
            // No row or NULL: "" for text (the callers compare and Replace it), the type's default otherwise.
            if (valor == null || valor == DBNull.Value)
                return typeof(T) == typeof(string) ? (T)(object)string.Empty : default(T);
            // ChangeType converts between column and requested types, for example a short
            // INTEGRA_IMP to int. It uses the current culture for text, and a value that can't be
            // converted throws instead of returning a default.
            return (T)Convert.ChangeType(valor, typeof(T), CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The CSD and the way folios are sent from tblParametrosGenerales, the broker user from tblServiciosElec, the
        /// branch from the main row of tblSucursales; the certificate's expiry is read from the certificate itself.
        /// </summary>
        public ParametrosGenerales GetEmpresaParametrosGenerales()
        {
            var parametros = new ParametrosGenerales();
            var dt = FillRecordSet("SELECT FE_CERTIFICADO, FE_LLAVE, FE_LLAVEPWD, FE_FOLIONUM, FE_DESCUNIDAD, FE_CANCELASAT, ZONA_HORARIA FROM tblParametrosGenerales");
            // Only the first row is read. With no row, every field keeps its default and the
            // certificate step below is skipped.
            if (dt.Rows.Count > 0)
            {
                var fila = dt.Rows[0];
                // A NULL text column becomes "" because DBNull.ToString() returns an empty string.
                // NULL numeric columns are set to 0 explicitly.
                parametros.FacturaElectronicaCertificado = fila["FE_CERTIFICADO"].ToString();
                parametros.FacturaElectronicaLlave = fila["FE_LLAVE"].ToString();
                parametros.FacturaElectronicaLlavePassword = fila["FE_LLAVEPWD"].ToString();
                parametros.FacturaElectronicaFolioNumero = fila["FE_FOLIONUM"] == DBNull.Value ? (short)0 : Convert.ToInt16(fila["FE_FOLIONUM"]);
                parametros.FacturaDescripcionUnidad = fila["FE_DESCUNIDAD"] == DBNull.Value ? (short)0 : Convert.ToInt16(fila["FE_DESCUNIDAD"]);
                parametros.FacturaElectronicaCancelaSAT = fila["FE_CANCELASAT"] == DBNull.Value ? 0 : Convert.ToInt32(fila["FE_CANCELASAT"]);
                parametros.ZonaHoraria = fila["ZONA_HORARIA"].ToString();
            }
            // The column holds the certificate as base64. Text that isn't base64 makes
            // FromBase64String throw, while an empty value leaves CertificadoFechaVencimiento at
            // its default.
            if (!string.IsNullOrEmpty(parametros.FacturaElectronicaCertificado))
                parametros.CertificadoFechaVencimiento = new X509Certificate2(Convert.FromBase64String(parametros.FacturaElectronicaCertificado)).NotAfter;
            var credenciales = ObtenerCredenciales();
            parametros.FacturaElectronicaUsuario = credenciales.UserName;
            parametros.FacturaElectronicaPassword = credenciales.Password;
            // Takes the first row with a nonzero ES_PRINCIPAL, or "" when no branch is marked
            // main.
            parametros.CodigoSucursal = ExecuteScalar<string>("SELECT COD_SUCU FROM tblSucursales WHERE ES_PRINCIPAL <> 0");
            return parametros;
        }

        public Credenciales ObtenerCredenciales()
        {
            var dt = FillRecordSet("SELECT PSE_USUARIO, PSE_PASSWORD FROM tblServiciosElec");
            // With no broker row, empty credentials are returned instead of null, so
            // GetEmpresaParametrosGenerales can read them unchecked.
            if (dt.Rows.Count == 0)
                return new Credenciales { UserName = string.Empty, Password = string.Empty };
            return new Credenciales { UserName = dt.Rows[0]["PSE_USUARIO"].ToString(), Password = dt.Rows[0]["PSE_PASSWORD"].ToString() };
        }

        /// <summary>The issuer's RFC (company 1) without the spaces, hyphens and underscores it may be typed with.</summary>
        public string ObtenerRFCEmpresa()
        {
            // ExecuteScalar returns "" when the company row is absent, so Replace never runs on
            // null. For example, "ABC-010101 XY_Z" becomes "ABC010101XYZ".
            return ExecuteScalar<string>("SELECT RFC1_EMP FROM tblEmpresa WHERE COD_EMPRESA = 1").Replace(" ", "").Replace("-", "").Replace("_", "");
        }

        public string ObtenerNombreSucursal(string codigoSucursal)
        {
            return ExecuteScalar<string>("SELECT DES_SUCU FROM tblSucursales WHERE COD_SUCU = ?", codigoSucursal);
        }

        public int EsImpuestoIntegrado(int codigoImpuesto)
        {
            // Returns 0 when the tax code has no row or a NULL flag.
            return ExecuteScalar<int>("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = ?", codigoImpuesto);
        }

        /// <summary>The UUID stamped for the folio as the given document type ("1", "01", "7"...); "" if none.</summary>
        public string ObtenerUUIDFactura(string folio, string tipoDocto)
        {
            // The type is converted before the query, so "01" and "1" both match type 1, and
            // non-numeric text throws FormatException. ExecuteScalar keeps only the first row,
            // which is the most recently stamped one.
            return ExecuteScalar<string>("SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = ? AND TIPO_COMPROBANTE = ? ORDER BY FECHA_TIMBRADO DESC",
                folio, Convert.ToInt32(tipoDocto));
        }

        /// <summary>Keeps a document that could not be stamped, once per folio, with the last reason, to try again later.</summary>
        public void GuardaEntblFEPendientes(string folio, string tipoDocto, string emails, string mensaje)
        {
            // The delete and the insert run on separate connections with no transaction, so a
            // failed insert leaves the folio with no pending row.
            EliminarFacturaPendiente(folio);
            ExecuteNonQery("INSERT INTO tblFEPendientes (FOLIO, TIPO_DOC, EMAILS, MENSAJE, FEC_REG) VALUES (?, ?, ?, ?, ?)", PSDataSources.ConexionGlobal,
                folio, tipoDocto, emails ?? string.Empty, mensaje ?? string.Empty, DateTime.Now);
        }

        public void EliminarFacturaPendiente(string folio)
        {
            ExecuteNonQery("DELETE FROM tblFEPendientes WHERE FOLIO = ?", PSDataSources.ConexionGlobal, folio);
        }

        /// <summary>The document type number the invoice is kept under (the codes DefinirTipoPrecomprobante takes).</summary>
        internal static int TipoDocto(TipoComprobante tipo)
        {
            // Types not listed, such as ordinary invoices, fall to 1. For example, Nómina gives 5
            // and Traslado gives 9.
            switch (tipo)
            {
                case TipoComprobante.PolizaCargos: return 2;
                case TipoComprobante.FacturaAnticipada: return 3;
                case TipoComprobante.NotaCreditoAnticipada:
                case TipoComprobante.Egreso: return 4;
                case TipoComprobante.NotaDeVentaAReservar:
                case TipoComprobante.Nómina: return 5;
                case TipoComprobante.PolizaAbonos: return 6;
                case TipoComprobante.NotaCreditoAnticipo: return 7;
                case TipoComprobante.FacturaDeTraslado:
                case TipoComprobante.Traslado: return 9;
                default: return 1;
            }
        }

        private static Dictionary<string, string> LeerTimbrado(string xmlFactura)
        {
            var documento = new XmlDocument();
            // Malformed XML makes LoadXml throw before anything is written.
            documento.LoadXml(xmlFactura);
            var datos = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (XmlAttribute a in documento.DocumentElement.Attributes)
                datos[a.LocalName] = a.Value;
            // Only the first stamp element is read, and its attributes get a "tfd:" prefix so its
            // names can't overwrite root attributes. Without a stamp, every tfd: key is absent and
            // Dato returns "".
            var timbre = documento.GetElementsByTagName("TimbreFiscalDigital", "http://www.sat.gob.mx/TimbreFiscalDigital");
            if (timbre.Count > 0)
                foreach (XmlAttribute a in timbre[0].Attributes)
                    datos["tfd:" + a.LocalName] = a.Value;
            return datos;
        }

        private static string Dato(Dictionary<string, string> datos, string nombre)
        {
            string valor;
            return datos.TryGetValue(nombre, out valor) ? valor : string.Empty;
        }

        /// <summary>Keeps the stamped invoice (its seal, certificate, UUID, payment data and XML) under its folio and type.</summary>
        public void GuardaEnTblFacturaElectronicaDesdeBroker(string xmlFactura, string cadenaOriginal, TipoComprobante tipoComprobante, string folio)
        {
            var d = LeerTimbrado(xmlFactura);
            // A payment receipt ("P") is kept as type 6 whatever PACIFIC type its builder gave it.
            int tipo = Dato(d, "TipoDeComprobante") == "P" ? 6 : TipoDocto(tipoComprobante);
            DateTime fechaTimbrado;
            // The stamp time is parsed with the invariant culture. A missing or unparsable value
            // falls back to the local current time, which also supplies ANO_APROBACION below.
            if (!DateTime.TryParse(Dato(d, "tfd:FechaTimbrado"), CultureInfo.InvariantCulture, DateTimeStyles.None, out fechaTimbrado))
                fechaTimbrado = DateTime.Now;
            // Deleting by folio and type first makes stamping again replace the row instead of
            // adding a second one, which ObtenerUUIDFactura would then have to sort out.
            ExecuteNonQery("DELETE FROM tblFacturaElectronica WHERE FOLIO_INTERNO = ? AND TIPO_COMPROBANTE = ?", PSDataSources.ConexionGlobal, folio, tipo);
            // ESTATUS_FE, MENSAJE_FE and NUMCTA_PAGO are literals. The 18 "?" markers line up in
            // order with the 18 values, so adding a column means adding both in the same position.
            // CERTIFICADO_SAT receives the SAT certificate number and CVEPAGO_SAT receives
            // FormaPago.
            ExecuteNonQery("INSERT INTO tblFacturaElectronica (FOLIO_INTERNO, SERIE_FISCAL, FOLIO_FISCAL, SELLO_FE, CADENA_ORIGINAL, ANO_APROBACION, TIPO_COMPROBANTE, " +
                           "ESTATUS_FE, MENSAJE_FE, NO_CERTIFICADO, TIMBRE_UUID, FECHA_TIMBRADO, SELLO_SAT, CERTIFICADO_SAT, COND_PAGO, METODO_PAGO, NUMCTA_PAGO, " +
                           "LUGAR_EXPED, TIPO_MONEDA, CVEPAGO_SAT, XML_CFDI) VALUES (?, ?, ?, ?, ?, ?, ?, 0, '', ?, ?, ?, ?, ?, ?, ?, '', ?, ?, ?, ?)",
                PSDataSources.ConexionGlobal,
                folio, Dato(d, "Serie"), Dato(d, "Folio"), Dato(d, "Sello"), cadenaOriginal, fechaTimbrado.Year, tipo,
                Dato(d, "NoCertificado"), Dato(d, "tfd:UUID"), fechaTimbrado, Dato(d, "tfd:SelloSAT"), Dato(d, "tfd:NoCertificadoSAT"),
                Dato(d, "CondicionesDePago"), Dato(d, "MetodoPago"), Dato(d, "LugarExpedicion"), Dato(d, "Moneda"), Dato(d, "FormaPago"), xmlFactura);
        }

        /// <summary>Marks the period's payroll receipt of the person as stamped, with its UUID and XML, in the attendance database.</summary>
        public void ActualizaEnTblRecibosEncDesdeBroker(CFDiTimbradoResponse respuesta, string cadenaOriginal, string idPersona, string periodo, string folio)
        {
            // The response's XML is serialized whole, and the same text is both parsed for the
            // UUID and stored.
            var xml = respuesta.Factura.OuterXml;
            var d = LeerTimbrado(xml);
            long numeroPeriodo;
            // A period that isn't numeric leaves 0, so the update then matches ID_PERIODO 0.
            long.TryParse(periodo, out numeroPeriodo);
            // Only an UPDATE runs: if the person has no receipt row for the period, nothing is
            // written and no error is raised.
            ExecuteNonQery("UPDATE tblRecibosEnc SET TIMBRE_UUID = ?, CADENA_ORIGINAL = ?, XML_CFDI = ?, MENSAJE = '' WHERE ID_PERSONA = ? AND ID_PERIODO = ?",
                PSDataSources.ConexionAsistencia, Dato(d, "tfd:UUID"), cadenaOriginal, xml, idPersona, numeroPeriodo);
        }
    }
}
