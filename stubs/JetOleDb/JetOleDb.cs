// Stands in for the Jet OLE DB provider that the code reaches through DbProviderFactories.GetFactory("System.Data.OleDb")
// with "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=<folder>\Delfin.mdb": the Data Source file is opened as an
// SQLite database (Mono.Data.Sqlite), and the Jet SQL that SQLite lacks is translated before it runs.
using System;
using System.Data;
using System.Configuration;
using System.Data.Common;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace JetOleDb
{
    /// <summary>The factory registered for invariant System.Data.OleDb in the programs' config.</summary>
    public sealed class JetOleDbFactory : DbProviderFactory
    {
        public static readonly JetOleDbFactory Instance = new JetOleDbFactory();

        /// <summary>
        /// Applies the program config's &lt;DbProviderFactories&gt; rows to the invariants the framework registers itself
        /// (System.Data.OleDb among them): DbProviderFactories keeps its own row for those whatever the config says.
        /// Pacific calls it when it is loaded.
        /// </summary>
        public static void ApplyConfig()
        {
            DataSet config = ConfigurationManager.GetSection("system.data") as DataSet;
            if (config == null || !config.Tables.Contains("DbProviderFactories")) return;
            MethodInfo providerTable = typeof(DbProviderFactories).GetMethod("GetProviderTable", BindingFlags.NonPublic | BindingFlags.Static);
            DataTable table = (DataTable)providerTable.Invoke(null, null);
            foreach (DataRow wanted in config.Tables["DbProviderFactories"].Rows)
            {
                DataRow row = table.Rows.Find(wanted["InvariantName"]);
                if (row != null && !row["AssemblyQualifiedName"].Equals(wanted["AssemblyQualifiedName"]))
                {
                    table.Rows.Remove(row);
                    table.Rows.Add(wanted.ItemArray);
                }
            }
        }

        public override DbConnection CreateConnection() { return new JetOleDbConnection(); }
        public override DbDataAdapter CreateDataAdapter() { return new JetOleDbDataAdapter(); }
    }

    public sealed class JetOleDbDataAdapter : DbDataAdapter
    {
    }

    /// <summary>A Jet connection string over an SQLite file: only Data Source counts (Provider, Persist Security
    /// Info and the empty Jet database password have no meaning here). The file must exist, as with Jet.</summary>
    public sealed class JetOleDbConnection : DbConnection
    {
        private readonly SqliteConnection inner = new SqliteConnection();
        private string connectionString = "";

        internal SqliteConnection Inner { get { return inner; } }

        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                connectionString = value ?? "";
                DbConnectionStringBuilder jet = new DbConnectionStringBuilder { ConnectionString = connectionString };
                object source;
                string file = jet.TryGetValue("Data Source", out source) ? Convert.ToString(source).Replace('\\', '/') : "";
                inner.ConnectionString = "Data Source=" + file + ";FailIfMissing=True";
            }
        }

        public override string Database { get { return ""; } }
        public override string DataSource { get { return inner.DataSource; } }
        public override string ServerVersion { get { return inner.ServerVersion; } }
        public override ConnectionState State { get { return inner.State; } }
        public override void Open() { inner.Open(); }
        public override void Close() { inner.Close(); }
        public override void ChangeDatabase(string databaseName) { inner.ChangeDatabase(databaseName); }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { return inner.BeginTransaction(isolationLevel); }
        protected override DbCommand CreateDbCommand() { return new JetOleDbCommand { Connection = this }; }
        protected override DbProviderFactory DbProviderFactory { get { return JetOleDbFactory.Instance; } }

        protected override void Dispose(bool disposing)
        {
            if (disposing) inner.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>Runs the command text on SQLite after <see cref="Translate"/>.</summary>
    public sealed class JetOleDbCommand : DbCommand
    {
        private readonly SqliteCommand inner = new SqliteCommand();
        private JetOleDbConnection connection;
        private string commandText = "";

        public override string CommandText
        {
            get { return commandText; }
            set { commandText = value ?? ""; inner.CommandText = Translate(commandText); }
        }

        public override int CommandTimeout { get { return inner.CommandTimeout; } set { inner.CommandTimeout = value; } }
        public override CommandType CommandType { get { return inner.CommandType; } set { inner.CommandType = value; } }
        public override bool DesignTimeVisible { get { return false; } set { } }
        public override UpdateRowSource UpdatedRowSource { get { return inner.UpdatedRowSource; } set { inner.UpdatedRowSource = value; } }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set { connection = (JetOleDbConnection)value; inner.Connection = connection == null ? null : connection.Inner; }
        }

        protected override DbParameterCollection DbParameterCollection { get { return inner.Parameters; } }

        protected override DbTransaction DbTransaction
        {
            get { return inner.Transaction; }
            set { inner.Transaction = (SqliteTransaction)value; }
        }

        public override void Cancel() { inner.Cancel(); }
        public override void Prepare() { inner.Prepare(); }
        protected override DbParameter CreateDbParameter() { return inner.CreateParameter(); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return inner.ExecuteReader(behavior); }
        public override int ExecuteNonQuery() { return inner.ExecuteNonQuery(); }
        public override object ExecuteScalar() { return inner.ExecuteScalar(); }

        private static readonly Regex JetLiteral = new Regex(
            @"#(?<y>\d{4})/(?<m>\d{1,2})/(?<d>\d{1,2})#|#(?<t>\d{1,2}:\d{2}(:\d{2})?)#|\b(?<b>true|false)\b",
            RegexOptions.IgnoreCase);

        /// <summary>Jet SQL to SQLite, outside quoted text: #yyyy/MM/dd# dates become 'yyyy-MM-dd', #HH:mm:ss# times
        /// 'HH:mm:ss', and True/False become Jet's stored values -1/0 (SQLite's TRUE would be 1).</summary>
        internal static string Translate(string sql)
        {
            StringBuilder result = new StringBuilder();
            string[] parts = sql.Split('\'');
            for (int i = 0; i < parts.Length; i++)
            {
                if (i > 0) result.Append('\'');
                // Even parts are outside quotes ('' inside a literal splits into an empty odd part and stays right).
                result.Append(i % 2 == 1 ? parts[i] : JetLiteral.Replace(parts[i], m =>
                    m.Groups["y"].Success ? "'" + m.Groups["y"].Value + "-" + m.Groups["m"].Value.PadLeft(2, '0') + "-" + m.Groups["d"].Value.PadLeft(2, '0') + "'"
                    : m.Groups["t"].Success ? "'" + m.Groups["t"].Value + "'"
                    : m.Groups["b"].Value.ToLowerInvariant() == "true" ? "-1" : "0"));
            }
            return result.ToString();
        }
    }
}
