// Stands in for ADODB (Microsoft ActiveX Data Objects, COM interop): Connection, Command with its parameters and
// Recordset, only the members the callers use. A Connection opens its connection string through ADO.NET (Jet
// strings "Provider=..." through System.Data.OleDb, any other through ODBC); a Recordset is a DataTable.
using System;
using System.Data;
using System.Data.Common;
using System.Text;

namespace ADODB
{
    public enum StringFormatEnum
    {
        adClipString = 2
    }

    public enum DataTypeEnum
    {
        adVarChar = 200
    }

    public enum ParameterDirectionEnum
    {
        adParamInput = 1
    }

    public interface Connection
    {
        void Open(string ConnectionString, string UserID, string Password, int Options);
        void Close();
        DbConnection Conexion { get; }
    }

    public class ConnectionClass : Connection
    {
        DbConnection conexion;

        /// <summary>The ADO.NET connection opened by Open; Commands run on it.</summary>
        public DbConnection Conexion
        {
            get { return conexion; }
        }

        public void Open(string ConnectionString, string UserID, string Password, int Options)
        {
            string proveedor = ConnectionString.TrimStart().StartsWith("Provider=", StringComparison.OrdinalIgnoreCase) ? "System.Data.OleDb" : "System.Data.Odbc";
            conexion = DbProviderFactories.GetFactory(proveedor).CreateConnection();
            conexion.ConnectionString = ConnectionString;
            conexion.Open();
        }

        public void Close()
        {
            if (conexion != null)
                conexion.Close();
        }
    }

    public class Parameter
    {
        public object Value;
    }

    public class Parameters
    {
        internal readonly System.Collections.Generic.List<Parameter> lista = new System.Collections.Generic.List<Parameter>();

        public void Append(Parameter Object)
        {
            lista.Add(Object);
        }
    }

    /// <summary>A command with '?' markers, filled in order from its Parameters.</summary>
    public class Command
    {
        public Connection ActiveConnection;
        public string CommandText;
        public readonly Parameters Parameters = new Parameters();

        public Parameter CreateParameter(string Name, DataTypeEnum Type, ParameterDirectionEnum Direction, int Size, object Value)
        {
            return new Parameter { Value = Value };
        }

        /// <summary>Runs the command: a query gives its rows as a Recordset; RecordsAffected gets the rows changed.</summary>
        public Recordset Execute(out object RecordsAffected)
        {
            using (DbCommand comando = ActiveConnection.Conexion.CreateCommand())
            {
                comando.CommandText = CommandText;
                foreach (Parameter p in Parameters.lista)
                {
                    DbParameter parametro = comando.CreateParameter();
                    parametro.Value = p.Value ?? DBNull.Value;
                    comando.Parameters.Add(parametro);
                }
                if (CommandText.TrimStart().StartsWith("SELECT", StringComparison.OrdinalIgnoreCase))
                {
                    DataTable tabla = new DataTable();
                    using (DbDataReader lector = comando.ExecuteReader())
                        tabla.Load(lector);
                    RecordsAffected = -1;
                    return new Recordset(tabla);
                }
                RecordsAffected = comando.ExecuteNonQuery();
                return new Recordset(new DataTable());
            }
        }
    }

    /// <summary>The rows of a DataTable with a current position.</summary>
    public class Recordset
    {
        readonly DataTable tabla;
        int posicion;

        public Recordset(DataTable tabla)
        {
            this.tabla = tabla;
        }

        public int RecordCount
        {
            get { return tabla.Rows.Count; }
        }

        public void MoveFirst()
        {
            posicion = 0;
        }

        /// <summary>
        /// NumRows rows from the current one as text: fields joined by ColumnDelimeter, each row
        /// ended by RowDelimeter (a carriage return when empty), NULL as NullExpr.
        /// The position moves past the rows read.
        /// </summary>
        public string GetString(StringFormatEnum StringFormat, int NumRows, string ColumnDelimeter, string RowDelimeter, string NullExpr)
        {
            string renglon = string.IsNullOrEmpty(RowDelimeter) ? "\r" : RowDelimeter;
            StringBuilder texto = new StringBuilder();
            for (int leidos = 0; leidos < NumRows && posicion < tabla.Rows.Count; leidos++, posicion++)
            {
                for (int i = 0; i < tabla.Columns.Count; i++)
                {
                    object valor = tabla.Rows[posicion][i];
                    texto.Append(i > 0 ? ColumnDelimeter : "").Append(valor == DBNull.Value ? NullExpr : Convert.ToString(valor, System.Globalization.CultureInfo.InvariantCulture));
                }
                texto.Append(renglon);
            }
            return texto.ToString();
        }
    }
}
