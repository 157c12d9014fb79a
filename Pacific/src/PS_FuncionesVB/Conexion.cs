using System;
using System.Data;
using System.Data.Common;

namespace PS_FuncionesVB
{
    /// <summary>
    /// What the routines of this library share: they receive the company's connection string, open
    /// their own connection on it (Jet strings through OleDb, any other through ODBC), send their
    /// values as '?' parameters and take the next folio of a concept.
    /// </summary>
    internal static class Conexion
    {
        internal static DbConnection Abrir(string cadenaConexion)
        {
            string proveedor = cadenaConexion.TrimStart().StartsWith("Provider=", StringComparison.OrdinalIgnoreCase) ? "System.Data.OleDb" : "System.Data.Odbc";
            DbConnection conexion = DbProviderFactories.GetFactory(proveedor).CreateConnection();
            conexion.ConnectionString = cadenaConexion;
            conexion.Open();
            return conexion;
        }

        private static DbCommand Comando(DbConnection conexion, string sql, object[] valores)
        {
            DbCommand comando = conexion.CreateCommand();
            comando.CommandText = sql;
            foreach (object valor in valores)
            {
                DbParameter parametro = comando.CreateParameter();
                // Amounts go to DECIMAL(18,4) columns: more places than those are out of range.
                parametro.Value = valor is decimal ? Math.Round((decimal)valor, 4) : (valor ?? DBNull.Value);
                comando.Parameters.Add(parametro);
            }
            return comando;
        }

        internal static int Ejecuta(DbConnection conexion, string sql, params object[] valores)
        {
            using (DbCommand comando = Comando(conexion, sql, valores))
            {
                return comando.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// First column of the first row, or null when there is no row or it is NULL.
        /// </summary>
        internal static object Valor(DbConnection conexion, string sql, params object[] valores)
        {
            using (DbCommand comando = Comando(conexion, sql, valores))
            {
                object valor = comando.ExecuteScalar();
                return valor == DBNull.Value ? null : valor;
            }
        }

        internal static DataTable Tabla(DbConnection conexion, string sql, params object[] valores)
        {
            DataTable tabla = new DataTable();
            using (DbCommand comando = Comando(conexion, sql, valores))
            using (DbDataReader lector = comando.ExecuteReader())
            {
                tabla.Load(lector);
            }
            return tabla;
        }

        internal static decimal Decimal(object valor)
        {
            return valor == null || valor == DBNull.Value || valor.ToString() == "" ? 0m : Convert.ToDecimal(valor, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Advances the folio kept in tabla.columnaFolio for the row whose columnaClave is clave
        /// and returns the new value: the digits at its end grow by one and keep their width, so
        /// "NV000009" gives "NV000010". A concept without a row throws.
        /// </summary>
        internal static string SiguienteFolio(DbConnection conexion, string tabla, string columnaFolio, string columnaClave, string clave)
        {
            DataTable filas = Tabla(conexion, "SELECT " + columnaFolio + " FROM " + tabla + " WHERE " + columnaClave + "=?", clave);
            if (filas.Rows.Count == 0)
            {
                throw new InvalidOperationException("No existe el concepto " + clave + " en " + tabla);
            }
            string folio = filas.Rows[0][0].ToString();
            int inicio = folio.Length;
            while (inicio > 0 && char.IsDigit(folio[inicio - 1]))
            {
                inicio--;
            }
            string digitos = folio.Substring(inicio);
            long numero = digitos.Length == 0 ? 0 : long.Parse(digitos);
            string siguiente = folio.Substring(0, inicio) + (numero + 1).ToString(new string('0', Math.Max(digitos.Length, 1)));
            Ejecuta(conexion, "UPDATE " + tabla + " SET " + columnaFolio + "=? WHERE " + columnaClave + "=?", siguiente, clave);
            return siguiente;
        }

        /// <summary>
        /// General folio of a concept type: the branch of tblParametrosGenerales, the type code and
        /// the type's next folio in tblTipoConcepto, e.g. "01ACLI000124".
        /// </summary>
        internal static string FolioGeneral(DbConnection conexion, string tipoConcepto)
        {
            object sucursal = Valor(conexion, "SELECT COD_SUCU FROM tblParametrosGenerales");
            return (sucursal ?? "").ToString() + tipoConcepto + SiguienteFolio(conexion, "tblTipoConcepto", "FOL_TIP", "COD_TIP", tipoConcepto);
        }
            /// <summary>
        /// Equivalence of a unit in base units (tblUndCosPreArt.EQV_UND), 1 when not kept.
        /// </summary>
        internal static decimal Equivalencia(DbConnection conexion, string codigoArticulo, string codigoUnidad)
        {
            decimal equivalencia = Decimal(Valor(conexion, "SELECT EQV_UND FROM tblUndCosPreArt WHERE COD1_ART=? AND COD_UND=?", codigoArticulo, codigoUnidad));
            return equivalencia == 0 ? 1 : equivalencia;
        }

        /// <summary>
        /// Adds cantidad base units (negative for an output) to the article's stock in the warehouse
        /// (tblExiPorAlmacen, created when missing) and in total (tblCatArticulos.EXI_ACT).
        /// </summary>
        internal static void MueveExistencia(DbConnection conexion, string codigoArticulo, string codigoAlmacen, decimal cantidad)
        {
            if (Ejecuta(conexion, "UPDATE tblExiPorAlmacen SET EXI_ALM=EXI_ALM+? WHERE COD1_ART=? AND COD_ALM=?", cantidad, codigoArticulo, codigoAlmacen) == 0)
            {
                Ejecuta(conexion, "INSERT INTO tblExiPorAlmacen (COD1_ART, COD_ALM, EXI_ALM) VALUES (?,?,?)", codigoArticulo, codigoAlmacen, cantidad);
            }
            Ejecuta(conexion, "UPDATE tblCatArticulos SET EXI_ACT=EXI_ACT+? WHERE COD1_ART=?", cantidad, codigoArticulo);
        }
    }
}
