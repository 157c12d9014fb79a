/*
 * Gives access to either a MySQL or a SQL Server database, picked by the DataBaseType app setting,
 * which each method reads again on every call. The constructor sets the connection string of the
 * matching connection, and statements then run against that single connection object, opened just
 * before and closed just after each one. ejecutaMySQL and stringMySQL catch errors raised by the
 * statement itself and return false or an empty string, while datatableBD lets every error reach
 * the caller. DataBaseType must be MySQL or MSSQL for any command to be built.
 */
using System;
using MySql.Data.MySqlClient;
using System.Data.SqlClient;
using System.Data.Common;
using System.Configuration;
using System.Data;

namespace PS_FacturaWebServicioWindows
{
    public class clsBaseDatos
    {

        /// <summary>
        /// Both connections exist from construction on, but only the one matching DataBaseType gets
        /// a connection string and is used.
        /// </summary>
        private MySqlConnection conexionMySQL = new MySqlConnection();

        private SqlConnection conexionMSSQL = new SqlConnection();

        String sNombreBD;  // Apuntador al nombre de la base de datos;

        /// <summary>
        /// A missing DataBaseType key makes ToString throw here; any value other than the two cases
        /// leaves both connection strings empty.
        /// </summary>
        public clsBaseDatos()
        {
            switch (ConfigurationSettings.AppSettings["DataBaseType"].ToString())
            {
                case "MySQL":
                    conexionMySQL.ConnectionString = ConfigurationSettings.AppSettings["connStringMySQL"].ToString();
                    break;
                case "MSSQL":
                    conexionMSSQL.ConnectionString = ConfigurationSettings.AppSettings["connStringMSSQL"].ToString();
                    break;
            }
        }


        //------------------------------------------------------------------------------
        // Funcion que recibe como parámetro una conexión y guarda el nombre de la base
        // de datos sobre la que se conecta.  Esto se usará para saber dónde debemos de insertar 
        // los datos.
        //------------------------------------------------------------------------------ 
        public void ConexionBD(String conexion)
        {
            String dbConexion = conexion;
            conexionMySQL = null;
            DbProviderFactory conexionFactory = null;
            // The MySQL connection is replaced by a new one from the registered MySQL provider,
            // whatever DataBaseType says, so later MySQL statements use this string instead of
            // connStringMySQL.
            conexionFactory = DbProviderFactories.GetFactory("MySql.Data.MySqlClient");
            conexionMySQL = (MySqlConnection)conexionFactory.CreateConnection();
            conexionMySQL.ConnectionString = dbConexion;
            // Opening once is only a check: the database name is recorded and the connection
            // closed again; on any failure sNombreBD keeps its previous value and the caller is
            // not told.
            try
            {
                conexionMySQL.Open();
                sNombreBD = conexionMySQL.Database.ToString();
                conexionMySQL.Close();
            }
            catch (Exception ex)
            {
                conexionMySQL.Close();
            }
        }

        //------------------------------------------------------------------------------
        //--- Revisar si la conección existe y retornar un si or no
        //------------------------------------------------------------------------------
        //--- Returns string: S or N
        //------------------------------------------------------------------------------
        public string TestConexion()
        {
            // Any exception from opening or closing the configured connection gives N.
            try
            {
                abreConexion();
                cerrarConexion();
            }
            catch (Exception ex)
            {
                return "N";
            }
            return "S";
        }

        //------------------------------------------------------------------------------
        //--- Proceso para abrir conexion
        //------------------------------------------------------------------------------
        private void abreConexion()
        {
            // Opening a connection that is already open throws, so every caller here closes it
            // again before its next statement.
            switch (ConfigurationSettings.AppSettings["DataBaseType"].ToString())
            {
                case "MySQL":
                    conexionMySQL.Open();
                    break;
                case "MSSQL":
                    conexionMSSQL.Open();
                    break;
            }
        }

        //------------------------------------------------------------------------------
        //--- Proceso para cerrar conexion
        //------------------------------------------------------------------------------
        private void cerrarConexion()
        {
            // Closing an already closed connection raises no error, so callers call this on both
            // the success and the error path.
            switch (ConfigurationSettings.AppSettings["DataBaseType"].ToString())
            {
                case "MySQL":
                    conexionMySQL.Close();
                    break;
                case "MSSQL":
                    conexionMSSQL.Close();
                    break;
            }
        }

        //------------------------------------------------------------------------------
        //--- Proceso para ejecutar un comando
        //------------------------------------------------------------------------------
        //--- Parametros:String:Comando sql
        //------------------------------------------------------------------------------
        public Boolean ejecutaMySQL(string cadena)
        {
            Boolean exitoInsert = false;
            // An empty statement returns false without touching the database.
            if (cadena.Length > 0)
            {
                DbCommand cmd = null;

                switch (ConfigurationSettings.AppSettings["DataBaseType"].ToString())
                {
                    case "MySQL":
                        cmd = this.conexionMySQL.CreateCommand();
                        break;
                    case "MSSQL":
                        cmd = this.conexionMSSQL.CreateCommand();
                        break;
                }

                cmd.CommandText = cadena;
                // The open sits outside the try, so a failure to open reaches the caller, while an
                // error from ExecuteNonQuery is caught, the connection closed and false returned.
                abreConexion();
                try
                {
                    cmd.ExecuteNonQuery();
                    cerrarConexion();
                    exitoInsert = true;
                }
                catch (Exception ex)
                {
                    cerrarConexion();
                    exitoInsert = false;
                }
            }
            return exitoInsert;
        }

        //------------------------------------------------------------------------------
        //--- Proceso para retornar tabla
        //------------------------------------------------------------------------------
        //--- Parametros:String:Comando sql
        //--- Retorna DataTable
        //------------------------------------------------------------------------------
        public DataTable datatableBD(string sentencia)
        {
            DbDataAdapter dataadapter;
            DataTable datatable;

            DbProviderFactory factory = null;
            // The provider name comes from the setting: MySQL gives MySql.Data.MySqlClient and
            // MSSQL gives System.Data.SqlClient, and that provider must be registered for
            // GetFactory to succeed.
            String nameDataBaseFactoryType = "System.Data.";

            switch (ConfigurationSettings.AppSettings["DataBaseType"].ToString())
            {
                case "MySQL":
                    nameDataBaseFactoryType = "MySql.Data.MySqlClient";
                    break;
                case "MSSQL":
                    nameDataBaseFactoryType += "SqlClient";
                    break;
            }

            factory = DbProviderFactories.GetFactory(nameDataBaseFactoryType);

            DbCommand dcommand = factory.CreateCommand();        
            dcommand.CommandText = sentencia;

            switch (ConfigurationSettings.AppSettings["DataBaseType"].ToString())
            {
                case "MySQL":
                    // The command uses this class's own connection rather than one made by the
                    // factory, so after ConexionBD the replaced MySQL connection is used here too.
                    dcommand.Connection = this.conexionMySQL;
                    break;
                case "MSSQL":
                    dcommand.Connection = this.conexionMSSQL;
                    break;
            }
            
            dataadapter = factory.CreateDataAdapter();
            dataadapter.SelectCommand = dcommand;

            datatable = new DataTable();
            // Fill opens a closed connection itself and closes it afterwards, so no abreConexion
            // is needed; query errors are not caught, and the service reads tblServiciosElec
            // through this method.
            dataadapter.Fill(datatable);

            return datatable;
        }

        //------------------------------------------------------------------------------
        //--- Proceso para retornar un string 
        //------------------------------------------------------------------------------
        //--- Parametros:String:Comando sql
        //--- Retorna string
        //------------------------------------------------------------------------------

        public string stringMySQL(string sentencia)
        {
            string valor = "";
            
            DbCommand cmd = null;
            switch (ConfigurationSettings.AppSettings["DataBaseType"].ToString())
            {
                case "MySQL":
                    cmd = this.conexionMySQL.CreateCommand();
                    break;
                case "MSSQL":
                    cmd = this.conexionMSSQL.CreateCommand();
                    break;
            }
            cmd.CommandText = sentencia;
            // As in ejecutaMySQL, a failure to open reaches the caller; only errors while running
            // or reading the query are caught.
            abreConexion();
            try
            {

                DbDataReader reader = cmd.ExecuteReader();

                // The reader is read to the end, so the result is the first column of the last
                // row: a query returning three rows gives the third row's value, and a database
                // null gives an empty string through DBNull.ToString.
                while (reader.Read()) { valor = reader.GetValue(0).ToString(); }
                cerrarConexion();

            }
            catch (Exception ex)
            {
                cerrarConexion();
            }
            // No rows, or an error after opening, leaves the empty string set at the start.
            return valor;
        }

    }
}
