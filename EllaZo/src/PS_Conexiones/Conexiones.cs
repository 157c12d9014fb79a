using System;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace PS_Conexiones
{
    /// <summary>
    /// Shared helpers for all three engines. Errors from opening a connection or running a
    /// statement are kept in sMensajeDeError, not thrown.
    /// </summary>
    static class Conexiones
    {
        public static string sCadenaDeConexionGlobal = "";
        public static string sMensajeDeError = "";

        #region "Funciones para conectarse a la BD"
        /// <summary>
        /// Función para conectarse a la base de datos.
        /// </summary>
        /// <param name="sCadenaDeConexion">Recibe la cadena de conexión de la base de datos.</param>
        /// <returns>Retorna la conexión.</returns>
        public static DbConnection Conexion(string sCadenaDeConexion)
        {
            DbConnection cnxPublica;
            byte bytManejador = 0;

            bytManejador = DevuelveManejadorBaseDeDatos(sCadenaDeConexion);

            cnxPublica = Conexion(sCadenaDeConexion, bytManejador);

            return cnxPublica;
        }

        public static DbConnection Conexion(string sCadenaDeConexion, byte bytManejadorBDEmpresas)
        {
            DbConnection cnxPublica = null;
            DbProviderFactory dbProvider = null;

            // 0 means the caller did not state the engine, so it is deduced from the connection
            // string.
            if (bytManejadorBDEmpresas == 0) //Si se ha pedido obtener el manejador a partir de la cadena de conexión.
                bytManejadorBDEmpresas = Conexiones.DevuelveManejadorBaseDeDatos(sCadenaDeConexion);
            if (bytManejadorBDEmpresas == 3)
            {
                string cadenaDeUsuario = "";
                string nombreUsuario = "";
                string contrasena = "";
                string clave = "";
                string[] arrConexiones, arrUsuarios;
                // The SQL Server string is rebuilt from fixed positions in the ';'-separated
                // string. The order of its parts and the 13-character prefix of the sixth part
                // must stay exactly as expected, or Substring throws or takes the wrong text.
                arrConexiones = sCadenaDeConexion.Split(new char[] { ';' });
                if (arrConexiones.Length >= 6)
                {
                    nombreUsuario = arrConexiones[5].Substring(13, (arrConexiones[5].Length - 13));
                    contrasena = arrConexiones[4].Substring(1);
                    cadenaDeUsuario = arrConexiones[3].Substring(1);
                    arrUsuarios = arrConexiones[1].Split(new char[] { '=' });
                    clave = arrConexiones[1].Substring(arrUsuarios[0].Length + 1);

                    cadenaDeUsuario = "Server=" + nombreUsuario + ";" + contrasena + ";Persist Security Info=False;" + cadenaDeUsuario + ";Password=" + clave + ";";
                }
                else
                    cadenaDeUsuario = sCadenaDeConexion;

                sCadenaDeConexion = cadenaDeUsuario;
            }

            try
            {
                dbProvider = DbProviderFactories.GetFactory(Conexiones.ManejadorSeleccionado(bytManejadorBDEmpresas));

                cnxPublica = dbProvider.CreateConnection();
                cnxPublica.ConnectionString = sCadenaDeConexion;
                cnxPublica.Open(); 
            }
            catch (Exception error)
            {
                // A failed open returns null, so callers must check for null and read
                // sMensajeDeError.
                if (cnxPublica != null)
                    cnxPublica = null; //Libera memoria.
                sMensajeDeError = error.ToString();
            }
            // Stored even when the open fails; for SQL Server it is the rebuilt string.
            sCadenaDeConexionGlobal = sCadenaDeConexion;
            return cnxPublica;
        }

        public static byte DevuelveManejadorBaseDeDatos(string sCadenaDeConexion)
        {
            byte bytManejadorBaseDeDatos = 0;

            // Only Jet OLEDB strings count as Access and only strings starting with DSN= or Driver=
            // count as ODBC; everything else, an empty string included, is treated as SQL Server.
            if (sCadenaDeConexion.StartsWith("Provider=Microsoft.Jet.OLEDB"))
                bytManejadorBaseDeDatos = 2;
            else if (sCadenaDeConexion.StartsWith("DSN=") || sCadenaDeConexion.StartsWith("Driver="))
                bytManejadorBaseDeDatos = 4;
            else
                bytManejadorBaseDeDatos = 3;
            return bytManejadorBaseDeDatos;
        }

        public static string ManejadorSeleccionado(byte bytManejadorBaseDeDatos)
        {
            string sManejador = "";
            // Any code other than 2, 3 or 4 gives an empty name, and GetFactory then throws.
            switch (bytManejadorBaseDeDatos)
            {
                case 2: //Acces.
                    sManejador = "System.Data.OleDb";
                    break;
                case 3://SQL Server.
                    sManejador = "System.Data.SqlClient";
                    break;
                case 4://ODBC.
                    sManejador = "System.Data.Odbc";
                    break;
            }

            return sManejador;
        }

        /// <summary>
        /// Duplica las comillas simples de un valor que se coloca dentro de una cadena en una sentencia SQL.
        /// </summary>
        /// <param name="sValor">Valor a colocar en la sentencia.</param>
        /// <returns>Retorna el valor con las comillas duplicadas.</returns>
        public static string EscapaCadena(string sValor)
        {
            if (sValor == null)
                return sValor;
            return sValor.Replace("'", "''");
        }

        /// <summary>
        /// Función que devuelve un DataReader en base a una sentencia SQL proporcionada.
        /// </summary>
        /// <param name="cnxBaseDatos">Conexión que se utilizará.</param>
        /// <param name="sSentencia">Sentencia SQL.</param>
        /// <returns>Retorna un DataReader.</returns>
        public static DbDataReader DevuelveDataReader(DbConnection cnxBaseDatos, string sSentencia)
        {
            DbDataReader drLector;
            DbProviderFactory dbProvider = null;
            byte bytManejadorBaseDeDatos = 0;
            // The provider is chosen again from the connection string, so the connection must
            // already use the matching provider class.
            bytManejadorBaseDeDatos = DevuelveManejadorBaseDeDatos(cnxBaseDatos.ConnectionString);
            dbProvider = DbProviderFactories.GetFactory(Conexiones.ManejadorSeleccionado(bytManejadorBaseDeDatos));

            DbCommand comando = dbProvider.CreateCommand();
            comando.CommandText = sSentencia;
            comando.Connection = cnxBaseDatos;
            // The command is disposed while the reader stays open; the caller must close the
            // reader before running anything else on the same connection.
            drLector = comando.ExecuteReader();
            comando.Dispose();
            return drLector;
        }

        /// <summary>
        /// Función que devuelve un DataTable a partir de una sentencia SQL proporcionada.
        /// </summary>
        /// <param name="cnxBaseDatos">Conexión que se utilizará.</param>
        /// <param name="sSentencia">Sentencia SQL.</param>
        /// <returns>Retorna un DataTable.</returns>
        public static DataTable DevuelveDataTable(DbConnection cnxBaseDatos, string sSentencia)
        {
            DbDataAdapter daAdatper;
            DataTable dtbTabla;
            DbProviderFactory dbProvider = null;

            byte bytManejadorBaseDeDatos = 0;
            bytManejadorBaseDeDatos = DevuelveManejadorBaseDeDatos(cnxBaseDatos.ConnectionString);
            dbProvider = DbProviderFactories.GetFactory(Conexiones.ManejadorSeleccionado(bytManejadorBaseDeDatos));

            DbCommand comando = dbProvider.CreateCommand();
            comando.CommandText = sSentencia;
            comando.Connection = cnxBaseDatos;

            daAdatper = dbProvider.CreateDataAdapter();
            daAdatper.SelectCommand = comando;

            dtbTabla = new DataTable();
            daAdatper.Fill(dtbTabla);
            comando.Dispose();
            return dtbTabla;
        }

        /// <summary>
        /// Función que devuelve el primer valor de un campo en la primera fila proveniente de una sentencia SQL.
        /// </summary>
        /// <param name="cnxBaseDatos">Conexión que se utilizará.</param>
        /// <param name="sSentencia">Sentencia SQL.</param>
        /// <returns>Retorna el valor de un campo.</returns>
        public static string DevuelveValorConSentencia(DbConnection cnxBaseDatos, string sSentencia)
        {
            DbCommand comando = cnxBaseDatos.CreateCommand();
            comando.CommandText = sSentencia;
            DbDataReader Lector = comando.ExecuteReader();
            string sValor;
            sValor = "";
            // When there are several rows the loop keeps overwriting, so the first column of the
            // last row is returned, not the first one. No rows gives "".
            if (Lector.HasRows == true)
            {
                while (Lector.Read() == true)
                {
                    sValor = Lector.GetValue(0).ToString();
                }
            }
            string regresar = "";
            regresar = sValor;
            Lector.Close();
            Lector.Dispose();
            comando.Dispose();
            return regresar;
        }

        /// <summary>
        /// Función que ejecuta una sentencia SQL.
        /// </summary>
        /// <param name="cnxBaseDatos">Conexión que se utilizará.</param>
        /// <param name="sSentencia">Sentencia SQL.</param>
        /// <returns>Retorna un Boolean.</returns>
        public static bool EjecutaSentencia(DbConnection cnxBaseDatos, string sSentencia)
        {
            int iRegistrosAfectados= 0;
            Boolean bCorrecto = EjecutaSentencia(cnxBaseDatos, sSentencia, ref iRegistrosAfectados);
            return bCorrecto;
        }
        /// <summary>
        /// Funciones que ejecuta una sentencia SQL.
        /// </summary>
        /// <param name="cnxBaseDatos">Conexión que se utilizará.</param>
        /// <param name="sSentencia">Sentencia SQL.</param>
        /// <param name="iRegistrosAfectados">Registros afectados del SQLExecute.</param>
        /// <returns>Retorna un Boolean.</returns>
        public static bool EjecutaSentencia(DbConnection cnxBaseDatos, string sSentencia, ref int iRegistrosAfectados)
        {
            bool bCorrecto = false;
            // An empty statement returns false without touching iRegistrosAfectados or
            // sMensajeDeError.
            if (sSentencia != "")
            {
                DbCommand comando = cnxBaseDatos.CreateCommand();
                comando.CommandText = sSentencia;
                try
                {
                    DbDataReader drLector = comando.ExecuteReader();
                    // RecordsAffected is -1 for a plain SELECT.
                    iRegistrosAfectados = drLector.RecordsAffected;
                    bCorrecto = true;
                    drLector.Close();
                    drLector.Dispose();
                }
                catch (Exception error)
                {
                    iRegistrosAfectados = 0;
                    bCorrecto = false;
                    sMensajeDeError = error.ToString();
                }
                comando.Dispose();
            }
            return bCorrecto;
        }
        #endregion

    }
}
