/*
 * Finds the database a company uses and hands out connections, readers, commands and data sets for
 * it. The company-lookup constructors read tblEmpresas in Delfin.mdb under the application path,
 * taking CONEXION as the connection string and MOTORDEDATOS as the provider; the remaining
 * constructor takes a connection string and infers the provider from its form. CreateDBConnection
 * turns those two values into an unopened connection and records the provider factory that
 * CreateDataAdapter later uses. Callers open and close the connections they get, except where
 * ExecuteCommand or DbDataAdapter.Fill do it themselves.
 */
using System;
using System.Text;
using System.Data.Common;
using System.Data;
using System.Windows.Forms;
using System.Data.OleDb;

namespace Dortavex
{
    #region CLASE DATABASE

    public class DataBase
    {
        /// <summary>
        /// Factory last set by CreateDBConnection or CreateDBConnectionDelfin; each
        /// CreateDataAdapter overload calls one of them first, so the adapter comes from the same
        /// provider as its command's connection.
        /// </summary>
        private System.Data.Common.DbProviderFactory providerName;
        private short CompanyId;
        /// <summary>
        /// Invariant provider name: empty, or System.Data.OleDb, System.Data.SqlClient or
        /// System.Data.Odbc; ProviderNumber maps it back to the codes 2, 3 and 4.
        /// </summary>
        private string ProviderDB = "";
        private string connectionString = "";
        private string conexionDelfinEmpresas = "";
        private string AppPath = "";

        /// <summary>
        /// The company is looked up at once, so the connection string and provider are known before
        /// any connection is made; if no row matches, both keep their empty start values.
        /// </summary>
        public DataBase(string appPath, short companyId, string conexionBDEmpresas)
        {
            AppPath = appPath;
            CompanyId = companyId;
            conexionDelfinEmpresas = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + AppPath + "\\Delfin.mdb";
            this.ActiveCompany(companyId, conexionDelfinEmpresas);

        }

        public DataBase(string appPath, string connectionString, string conexionBDEmpresas)
        {
            AppPath = appPath;
            conexionDelfinEmpresas = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + AppPath + "\\Delfin.mdb";
            this.connectionString = connectionString;
            // The provider follows the connection string's form: Provider= is OleDb, Driver= or DSN= is Odbc,
            // anything else SqlClient.
            string form = connectionString.ToUpper().Replace(" ", "");
            // Provider= is tested first, so a string holding both Provider= and DSN= gives OleDb.
            // For example "provider = x" still counts as OleDb, because case and spaces are
            // removed first, while "Data Source=srv;Initial Catalog=db" gives
            // System.Data.SqlClient.
            this.ProviderDB = form.Contains("PROVIDER=") ? "System.Data.OleDb" : (form.Contains("DRIVER=") || form.Contains("DSN=")) ? "System.Data.Odbc" : "System.Data.SqlClient";
        }

        /// <summary>
        /// With seekCompany true, the connectionString argument goes to ActiveCompany as the
        /// company number and is then replaced by that company's CONEXION. With false, it is kept
        /// as given and ProviderDB keeps its empty start value.
        /// </summary>
        public DataBase(string appPath, string connectionString, bool seekCompany, string conexionBDEmpresas)
        {
            AppPath = appPath;
            this.connectionString = connectionString;
            conexionDelfinEmpresas = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + AppPath + "\\Delfin.mdb";
            if (seekCompany)
            {
                this.ActiveCompany(connectionString, conexionDelfinEmpresas);
            }

        }

        /// <summary>
        /// METODO PARA ESTABLECER LA CONEXION CON LA BASE DE DATOS
        /// </summary>
        public System.Data.Common.DbConnection CreateDBConnection()
        {
            // Returns an unopened connection, or null when connectionString is null; a failure in
            // getting the factory or creating the connection is shown and rethrown.
            DbConnection cnx = null;
            if (this.connectionString != null)
            {
                try
                {
                    // ProviderDB stays "" when no company row was found or MOTORDEDATOS is not 2,
                    // 3 or 4. GetFactory then throws, the message is shown, and the error goes on
                    // to the caller.
                    this.providerName = System.Data.Common.DbProviderFactories.GetFactory(this.ProviderDB);
                    cnx = providerName.CreateConnection();
                    cnx.ConnectionString = this.connectionString;
                }
                catch
                {
                    if (cnx != null)
                    {
                        cnx = null;
                    }
                    MessageBox.Show("Error de conexión");
                    throw;
                }
            }
            return cnx;
        }

        /// <summary>
        /// METODO PARA ESTABLECER LA CONEXION CON LA BASE DE DATOS
        /// </summary>
        public System.Data.Common.DbConnection CreateDBConnectionDelfin(string appPath, string conexionBDEmpresas)
        {
            // Builds the Jet OleDb connection string for Delfin.mdb from appPath, which also
            // replaces AppPath for later calls, and sets providerName to the OleDb factory. Unlike
            // CreateDBConnection, a failure is only shown in a message box, and null is returned.
            AppPath = appPath;
            DbConnection cnx = null;
            string myConnectionString = "";
            myConnectionString = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + AppPath + "\\Delfin.mdb";
            try
            {

                this.providerName = System.Data.Common.DbProviderFactories.GetFactory("System.Data.OleDb");
                cnx = providerName.CreateConnection();

                cnx.ConnectionString = myConnectionString;

            }
            catch (System.Exception err)
            {
                if (cnx != null)
                {
                    cnx = null;
                }

                MessageBox.Show(err.Message);
            }
            return cnx;
        }

        /// <summary>
        /// The connection must already be open; the reader is returned open, and the caller closes
        /// it and the connection.
        /// </summary>
        public DbDataReader ExecuteReader(string Sql, DbConnection Cnx)
        {
            DbCommand cmd = Cnx.CreateCommand();
            cmd.CommandText = Sql;
            DbDataReader datareader = cmd.ExecuteReader();
            return datareader;
        }

        /// <summary>
        /// Opens a connection of its own for the one statement and closes it afterwards, so it can
        /// run while another connection is busy with a reader; the returned command has already
        /// been executed.
        /// </summary>
        public DbCommand ExecuteCommand(string Sql)
        {
            DbConnection cnx = this.CreateDBConnection();
            cnx.Open();
            DbCommand sqlcommand = cnx.CreateCommand();
            sqlcommand.CommandText = Sql;
            sqlcommand.ExecuteNonQuery();
            cnx.Close();
            return sqlcommand;
        }
        /// <summary>
        /// The passed connection must be closed on entry, since ADO.NET providers throw when Open
        /// is called on an open connection; it is closed again before returning.
        /// </summary>
        public DbCommand ExecuteCommand(string Sql, DbConnection cnx)
        {

            cnx.Open();
            DbCommand sqlcommand = cnx.CreateCommand();
            sqlcommand.CommandText = Sql;
            sqlcommand.ExecuteNonQuery();
            cnx.Close();
            return sqlcommand;
        }

        /// <summary>
        /// Column 4 (CONEXION) becomes the connection string, and column 3 (MOTORDEDATOS), read as
        /// a 16-bit integer, picks the provider: 3 gives System.Data.SqlClient, for example. Any
        /// other code leaves ProviderDB unchanged, and only the first matching row is read.
        /// </summary>
        private void ActiveCompany(short companyId, string conexionDelfin)
        {
            DbConnection cnxDelfin = null;
            cnxDelfin = this.CreateDBConnectionDelfin(AppPath, conexionDelfin);
            cnxDelfin.Open();
            DbDataReader Companies = this.ExecuteReader("SELECT NUM_EMP,NOM_EMP,NOM_COM,MOTORDEDATOS,CONEXION FROM tblEmpresas WHERE NUM_EMP=" + companyId + ";", cnxDelfin);
            if (Companies.HasRows)
            {
                Companies.Read();
                this.connectionString = Companies.GetString(4);
                switch (Companies.GetInt16(3))
                {
                    case 2: this.ProviderDB = "System.Data.OleDb"; break;
                    case 3: this.ProviderDB = "System.Data.SqlClient"; break;
                    case 4: this.ProviderDB = "System.Data.Odbc"; break;

                }
            }
            Companies.Close();
            cnxDelfin.Close();
        }

        /// <summary>
        /// The connectionString argument is used as the company number in the WHERE clause; the
        /// company's CONEXION then becomes the connection string.
        /// </summary>
        private void ActiveCompany(string connectionString, string conexionDelfin)
        {
            DbConnection cnxDelfin = null;
            cnxDelfin = this.CreateDBConnectionDelfin(AppPath, conexionDelfin);
            cnxDelfin.Open();

            DbDataReader Companies = this.ExecuteReader("SELECT NUM_EMP,NOM_EMP,NOM_COM,MOTORDEDATOS,CONEXION FROM tblEmpresas WHERE NUM_EMP=" + connectionString + ";", cnxDelfin);
            if (Companies.HasRows)
            {
                Companies.Read();
                // This overload also takes the company number from column 0, so CompanyID reflects
                // the row found although the caller passed the number as text.
                this.CompanyId = Companies.GetInt16(0);
                this.connectionString = Companies.GetString(4);
                switch (Companies.GetInt16(3))
                {
                    case 2: this.ProviderDB = "System.Data.OleDb"; break;
                    case 3: this.ProviderDB = "System.Data.SqlClient"; break;
                    case 4: this.ProviderDB = "System.Data.Odbc"; break;

                }
            }
            Companies.Close();
            cnxDelfin.Close();
        }

        /// <summary>
        /// DbDataAdapter.Fill opens the adapter's closed connection and closes it again itself, so
        /// no Open is needed here.
        /// </summary>
        public DataSet FillDataset(string sql)
        {
            DbConnection cnx = this.CreateDBConnection();
            DbDataAdapter dataAdapter = CreateDataAdapter(sql);
            DataSet dataSetBuild = new DataSet();
            dataAdapter.Fill(dataSetBuild);
            return dataSetBuild;
        }

        /// <summary>
        /// The command runs on a new connection to Delfin.mdb under AppPath; only the
        /// ConnectionString of the passed connection is read.
        /// </summary>
        public DataSet FillDataset(string sql, DbConnection CnxDelfin)
        {
            DbDataAdapter dataAdapter = CreateDataAdapter(sql, CnxDelfin);
            DataSet dataSetBuild = new DataSet();
            dataAdapter.Fill(dataSetBuild);
            return dataSetBuild;
        }

        /// <summary>
        /// CreateDBConnection must run first because it sets providerName, which supplies the
        /// adapter.
        /// </summary>
        private DbDataAdapter CreateDataAdapter(string sql)
        {
            DbConnection cnx = this.CreateDBConnection();
            DbCommand sqlCommand = cnx.CreateCommand();
            sqlCommand.CommandText = sql;
            DbDataAdapter dataAdapter = providerName.CreateDataAdapter();
            dataAdapter.SelectCommand = sqlCommand;
            return dataAdapter;
        }

        private DbDataAdapter CreateDataAdapter(string sql, DbConnection cnxDelfin)
        {
            string myConnectionString = cnxDelfin.ConnectionString;
            cnxDelfin = this.CreateDBConnectionDelfin(AppPath, myConnectionString);
            DbCommand sqlCommand = cnxDelfin.CreateCommand();
            sqlCommand.CommandText = sql;
            DbDataAdapter dataAdapter = providerName.CreateDataAdapter();
            dataAdapter.SelectCommand = sqlCommand;
            return dataAdapter;
        }

        /// <summary>
        /// Rewrites ConexionDelfin with extra Jet OLE DB options and returns true in every case;
        /// nothing is opened.
        /// </summary>
        public bool ValidarDelfinEmpresas()
        {
            this.conexionDelfinEmpresas = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + AppPath + "\\Delfin.mdb;Persist Security Info=False;Jet OLEDB:Database Password=";
            return true;
        }
        public short CompanyID
        {
            get { return this.CompanyId; }
        }

        public string ProviderName
        {
            get { return this.ProviderDB; }
        }

        public string ConexionDelfin
        {
            get { return this.conexionDelfinEmpresas; }
        }

        /// <summary>
        /// Reverses the mapping in ActiveCompany: System.Data.Odbc gives 4, while an empty or other
        /// name gives 0.
        /// </summary>
        public byte ProviderNumber
        {
            get
            {
                byte med = 0;
                switch (this.ProviderDB)
                {
                    case "System.Data.OleDb": med = 2;
                        break;
                    case "System.Data.SqlClient": med = 3;
                        break;
                    case "System.Data.Odbc": med = 4;
                        break;
                }
                return med;

            }

        }

        public string ConnectionString
        {
            get
            {
                return connectionString;
            }
        }
    }

    #endregion
}
