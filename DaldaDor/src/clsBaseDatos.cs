/*
 * Runs SQL text against one of three back ends chosen from the static connection string cxnBD. The
 * constructor reads its first three characters and sets the static TipoBaseDatos, which every
 * public method checks. "MySQLNew" routes to private methods that open a fresh MySqlConnection per
 * call, while "MySQL" (ODBC) and "MSSQL" (SqlClient) use shared static connections opened and
 * closed around each statement. Most errors are caught and turned into false, an empty string,
 * null or an empty table. The instance field mensaje holds the last statement or error text, and
 * because the connections and type are static, all instances share them.
 */
using System;
using System.Resources;
using System.Data;
using System.Drawing.Imaging;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using MySql.Data;
using MySql.Data.MySqlClient;
using System.Data.SqlClient;

namespace DaldaDor
{
    class clsBaseDatos
    {
        /// <summary>
        /// Variables globales para el control de la base de datos
        /// </summary>      
        #region Variables
        static DbConnection conexionMySQL =  new OdbcConnection();
        /// <summary>
        /// Never opened itself; it only carries the connection string that each "MySQLNew" method
        /// copies into its own connection.
        /// </summary>
        static MySqlConnection cxnMySQL=new MySqlConnection();
        /// <summary>
        /// Shared SqlClient connection for the "MSSQL" type, opened and closed around each
        /// statement by abreConexion and cerrarConexion.
        /// </summary>
        static SqlConnection conexionMSSQL = new SqlConnection();
        /// <summary>
        /// Database name read by ConexionBD, set only when its test open succeeds.
        /// </summary>
        private string sNombreBD;     
        /// <summary>
        /// Holds the statement last passed to ejecuta, or its error text on failure, and for the
        /// ODBC and SqlClient types also the last statement given to datatableBD, stringValor or
        /// imagen.
        /// </summary>
        internal string mensaje;
        /// <summary>
        /// Must be assigned before an instance is built, since the constructor reads its first
        /// three characters to pick the back end.
        /// </summary>
        internal static string cxnBD = "";
        /// <summary>
        /// Static, so the type set by the most recently constructed instance applies to every
        /// instance.
        /// </summary>
        internal static string TipoBaseDatos = "";
        #endregion

        #region constructor
        /// <summary>
        /// Constructor segun tipo de base de datos MySql o MSSQL 
        /// </summary>
        internal clsBaseDatos()
        {
            // A non-empty cxnBD needs at least three characters or Substring throws, and any
            // prefix other than the three below leaves TipoBaseDatos at its previous value.
            if (cxnBD.Length > 0)
            {
                // Matching ignores case, so "DSN=..." selects ODBC, "Data Source=..." selects
                // MySQLNew and "Server=..." selects MSSQL.
                switch (cxnBD.Substring(0, 3).ToUpper())
                {
                    case "DSN":
                        conexionMySQL.ConnectionString = cxnBD;
                        TipoBaseDatos = "MySQL";
                        break;
                    case "DAT":
                        cxnMySQL.ConnectionString = cxnBD;
                        TipoBaseDatos = "MySQLNew";
                        break;
                    case "SER":
                        TipoBaseDatos = "MSSQL";
                        conexionMSSQL.ConnectionString = cxnBD;                       
                        break;
                }
            }
        }
       
        /// <summary>
        /// Crea un conexion nueva solo con el fin de obener el nombre de la Base de datos
        /// Este metodo se usa cuando le pasamos a la Clase la cadena de conexion sin el nombre de la Base de Datos
        /// </summary>
        /// <param name="conexion"></param>
        internal void ConexionBD(string conexion)
        {
            string strConexion = conexion;
            // Replaces the shared ODBC connection, so every later "MySQL"-type statement uses the
            // connection string given here.
            conexionMySQL = null;

            DbProviderFactory factory = null;
            factory = DbProviderFactories.GetFactory("System.Data.Odbc");
            conexionMySQL = factory.CreateConnection();
            conexionMySQL.ConnectionString = strConexion;
            try
            {
                conexionMySQL.Open();
                // On any error sNombreBD keeps its previous value and the connection is simply
                // closed.
                sNombreBD = conexionMySQL.Database.ToString();
                conexionMySQL.Close();
            }
            catch (Exception)
            {
                conexionMySQL.Close();
            }

        }

        /// <summary>
        /// Realizo test de la Base de Datos para determinar si el usuario es valido
        /// </summary>
        /// <returns></returns>
        internal string TestConexion()
        {
                  
            // Returns "S" or "N" and not a bool. For "MySQLNew" abreConexion does nothing, so the
            // test opens and closes its own connection built from the stored connection string.
            try
            {
                // Any exception from opening or closing, on either path, yields "N".
                if (TipoBaseDatos == "MySQLNew")
                {
                    using (MySqlConnection cn = new MySqlConnection(cxnMySQL.ConnectionString)) { cn.Open(); cn.Close(); }
                }
                else { abreConexion(); cerrarConexion(); }
            }
            catch (Exception)
            { return "N"; }
            return "S";
        }
     #endregion  

     

        #region metodos PRIVADOS PARA INTERCURIDAD
        /// <summary>
        /// Se abre la cnxion con la BD segun el tipo MySQL o  MSSQL hasta que el estado sea OPEN
        /// </summary>
        private void abreConexion()
        {
            // Open is synchronous, so the loop normally exits at once, otherwise polling every 500
            // ms until the state reads Open. Other types do nothing, and an exception from Open
            // reaches the caller, each of which catches it.
            switch (TipoBaseDatos)
            {
                case "MySQL":
                   
                    conexionMySQL.Open();
                    while (conexionMySQL.State != System.Data.ConnectionState.Open)
                    {
                        System.Threading.Thread.Sleep(500);
                    }
                    break;
                case "MSSQL":
                    conexionMSSQL.Open();
                    while (conexionMSSQL.State != System.Data.ConnectionState.Open)
                    {
                        System.Threading.Thread.Sleep(500);
                    }
                    break;

            }
        }

        /// <summary>
        /// Se cierra la cnxion con la BD segun el tipo MySQL o  MSSQL hasta que el estado sea ClOSED
        /// </summary>
        private void cerrarConexion()
        {
            // Mirrors abreConexion, polling until Closed, and ejecuta, stringValor and imagen call
            // it from finally so the shared connection is closed even after a failed statement.
            switch (TipoBaseDatos)
            {
                case "MySQL":

                    conexionMySQL.Close();
                    while (conexionMySQL.State != System.Data.ConnectionState.Closed)
                    {
                        System.Threading.Thread.Sleep(500);
                    }
                    break;
                case "MSSQL":
                    conexionMSSQL.Close();
                    while (conexionMSSQL.State != System.Data.ConnectionState.Closed)
                    {
                        System.Threading.Thread.Sleep(500);
                    }
                    break;

            }
        }

        /// <summary>
        /// Ejecuta la sentencia pasada por parametro segun el tipo de BD MySQL o MSSQL
        /// </summary>
        /// <param name="cadena"></param>
        /// <returns></returns>
        internal bool ejecuta(string cadena)
        {
            // mensaje is set first so it holds the statement even when the call fails early, while
            // an empty string returns false without touching the database.
            mensaje = cadena;
            bool Salida = false;
            if (cadena.Length > 0)
            {
                if (TipoBaseDatos == "MySQLNew")
                {
                    // On this path a failure leaves mensaje as the plain statement, since Guarda
                    // reports no error text.
                    Salida = Guarda(cadena);
                }
                else
                {
                    DbCommand cmd;

                    cmd = null;
                    switch (TipoBaseDatos)
                    {
                        case "MySQL":
                            cmd = conexionMySQL.CreateCommand();
                            break;
                        case "MSSQL":
                            cmd = conexionMSSQL.CreateCommand();
                            break;
                    }

                    // Only "MySQL" or "MSSQL" produce a command, so the constructor must have set
                    // one of those types before this runs.
                    cmd.CommandText = cadena;

                    try
                    {
                        abreConexion();
                        cmd.ExecuteNonQuery();
                        Salida = true;
                    }
                    catch (Exception ex)
                    {
                        // Concatenating a null InnerException adds an empty string, so without one
                        // the text reads like "message ---  --- UPDATE ...".
                        mensaje = ex.Message + " --- " + ex.InnerException + " --- " + cadena;
                        Salida = false;
                    }
                    finally {
                        cerrarConexion();
                    }
                }
            }
            return Salida;

        }

        /// <summary>
        /// There is no try here, so query errors on the ODBC and SqlClient paths reach the caller,
        /// while the MySQLNew path returns an empty table instead.
        /// </summary>
        internal DataTable datatableBD(string sentencia)
        {
            DataTable datos;
            if (TipoBaseDatos == "MySQLNew")
            {
                datos = DatosDataTableMysql(sentencia);
            }
            else
            {
                mensaje = sentencia;

                DbProviderFactory factory;
                string drive = "System.Data.";
                switch (TipoBaseDatos)
                {
                    case "MySQL":
                        drive = drive + "Odbc";
                        break;
                    case "MSSQL":
                        drive = drive + "SqlClient";
                        break;
                }
                // The invariant name becomes "System.Data.Odbc" or "System.Data.SqlClient", and
                // that provider must be registered for GetFactory to find it.
                factory = DbProviderFactories.GetFactory(drive);
                DbCommand cmd = null;
                cmd = factory.CreateCommand();
                cmd.CommandText = sentencia;
                switch (TipoBaseDatos)
                {
                    case "MySQL":
                        cmd.Connection = conexionMySQL;
                        break;
                    case "MSSQL":
                        cmd.Connection = conexionMSSQL;
                        break;
                }

                DbDataAdapter da = factory.CreateDataAdapter();
                da.SelectCommand = cmd;
                datos = new DataTable("Dato");
                // Fill opens the shared connection when it is closed and closes it afterwards, so
                // no abreConexion call is needed here.
                da.Fill(datos);
            }
            return datos;
        }
      

        internal string stringValor(string sentencia)
        {
            string salida = "";
           
            if (TipoBaseDatos == "MySQLNew")
            {
                salida = stringMy(sentencia);                
            }
            else
            {
                mensaje = sentencia;
                DbCommand cmd = null;
                switch (TipoBaseDatos)
                {
                    case "MySQL":
                        cmd = conexionMySQL.CreateCommand();
                        break;
                    case "MSSQL":
                        cmd = conexionMSSQL.CreateCommand();
                        break;

                }

                cmd.CommandText = sentencia;

                try
                {
                    abreConexion();
                    DbDataReader reader = cmd.ExecuteReader();
                    // Each row overwrites salida, so the result is column 0 of the last row. No
                    // rows gives "", and so does a DBNull value through ToString.
                    while (reader.Read())
                    {
                        salida = reader.GetValue(0).ToString();
                    }
                }
                catch (Exception)
                {
                    // Any failure, including a failed open, returns "" with only the statement
                    // left in mensaje.
                    salida = "";
                }
                finally {
                    cerrarConexion();
                }
            }
            return salida;
        }

        internal byte[] imagen(string sentencia) {
            byte[] salida = null;
            if (TipoBaseDatos == "MySQLNew")
            {
                salida = imagenMy(sentencia);
            }
            else
            {
                mensaje = sentencia;
                DbCommand cmd = null;
                switch (TipoBaseDatos)
                {
                    case "MySQL":
                        cmd = conexionMySQL.CreateCommand();
                        break;
                    case "MSSQL":
                        cmd = conexionMSSQL.CreateCommand();
                        break;

                }

                cmd.CommandText = sentencia;

                try
                {
                    abreConexion();
                    DbDataReader reader = cmd.ExecuteReader();
                    // As in stringValor, the last row wins and salida stays null when no row is
                    // read. A value that is not a byte array throws on the cast, which is caught,
                    // keeping whatever was read before.
                    while (reader.Read())
                    {
                        salida = (byte[])reader.GetValue(0);
                    }
                }
                catch (Exception)
                {
                   
                }
                finally
                {
                    cerrarConexion();
                }
            }
            return salida;
        }

        /// <summary>
        /// Builds a one-use MySqlConnection from cxnMySQL's string, loads every result row into the
        /// table and closes the connection. Any error yields the table as far as it was filled,
        /// usually empty.
        /// </summary>
        private DataTable DatosDataTableMysql(string sentencia)
        {
            DataTable dt = new DataTable();
            try
            {
                using (MySqlConnection cn = new MySqlConnection(cxnMySQL.ConnectionString))
                {
                    if (cn.State == ConnectionState.Closed)
                    {
                        cn.Open();
                        while (cn.State != ConnectionState.Open)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                    }
                    MySqlCommand cmd = new MySqlCommand(sentencia, cn);
                    cmd.CommandType = CommandType.Text;
                    // A CommandTimeout of 0 lets the query run without a time limit.
                    cmd.CommandTimeout = 0;
                    MySqlDataReader reader = cmd.ExecuteReader();
                    dt.Load(reader);

                    if (cn.State == ConnectionState.Open)
                    {
                        cn.Close();
                        while (cn.State != ConnectionState.Closed)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                    }
                    cn.Dispose();

                }
            }
            catch (Exception)
            {

            }

            return dt;
        }

        /// <summary>
        /// Devuelve un valor como string
        /// </summary>
        /// <param name="sentencia"></param>
        /// <returns></returns>
        private string stringMy(string sentencia)
        {
            // Same per-call connection pattern as DatosDataTableMysql, returning column 0 of the
            // last row, or "" when there are no rows or on any error.
            string Salida = "";
            try
            {
                using (MySqlConnection cn = new MySqlConnection(cxnMySQL.ConnectionString))
                {
                    if (cn.State == ConnectionState.Closed)
                    {
                        cn.Open();
                        while (cn.State != ConnectionState.Open)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                    }
                    MySqlCommand cmd = new MySqlCommand(sentencia, cn);
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = 0;
                    MySqlDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        Salida = reader.GetValue(0).ToString();
                    }

                    if (cn.State == ConnectionState.Open)
                    {
                        cn.Close();
                        while (cn.State != ConnectionState.Closed)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                    }
                    cn.Dispose();

                }
            }
            catch (Exception)
            {

            }



            return Salida;
        }

        /// <summary>
        /// Devuelve una imagen en binario
        /// </summary>
        /// <param name="sentencia"></param>
        /// <returns></returns>
        private byte[] imagenMy(string sentencia)
        {
            // Stays null when no row is read or when an error occurs before one is, and with
            // several rows the last row's column 0 is kept.
            byte[] datoimagen = null;
            try
            {
                using (MySqlConnection cn = new MySqlConnection(cxnMySQL.ConnectionString))
                {
                    if (cn.State == ConnectionState.Closed)
                    {
                        cn.Open();
                        while (cn.State != ConnectionState.Open)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                    }
                    MySqlCommand cmd = new MySqlCommand(sentencia, cn);
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = 0;
                    MySqlDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        datoimagen = (byte[])reader.GetValue(0);
                    }

                    if (cn.State == ConnectionState.Open)
                    {
                        cn.Close();
                        while (cn.State != ConnectionState.Closed)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                    }
                    cn.Dispose();

                }
            }
            catch (Exception)
            {

            }



            return datoimagen;
        }


       

        #region metodosGuardarMysql
        /// <summary>
        /// Runs a statement on a fresh connection and returns true only if opening, executing and
        /// closing all finish without an exception. The statement's own outcome, such as rows
        /// affected, is not checked.
        /// </summary>
        private bool Guarda(string sentencia)
        {
            bool bResul = false;
            try
            {
                using (MySqlConnection cn = new MySqlConnection(cxnMySQL.ConnectionString))
                {
                    if (cn.State == ConnectionState.Closed)
                    {
                        cn.Open();
                        while (cn.State != ConnectionState.Open)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                    }
                    MySqlCommand cmd = new MySqlCommand(sentencia, cn);
                    cmd.CommandType = CommandType.Text;
                    // ExecuteReader runs the statement even though the reader is never read, which
                    // is enough for non-query statements.
                    MySqlDataReader reader = cmd.ExecuteReader();                    
                    if (cn.State == ConnectionState.Open)
                    {
                        cn.Close();
                        while (cn.State != ConnectionState.Closed)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                    }
                    // Clearing the pool for this connection string discards its pooled physical
                    // connections, so the next MySQLNew call opens a new one to the server.
                    MySqlConnection.ClearPool(cn);
                }
                bResul = true;
            }
            catch (Exception)
            {
                bResul = false;
            }

            return bResul;
        }
        #endregion
        #endregion
    }
}
