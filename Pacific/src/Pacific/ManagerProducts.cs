/*
 * Reads product data for one company: dish groups with their dishes, the average cost per article
 * and unit, and the mapping between an article's main code and its extra codes in
 * tblCodArticuloExtra. Every public query method builds its own DataBase, opens a connection,
 * reads, and closes the reader and connection before returning. The constructor decides which
 * DataBase constructor the code lookups use. EscapaSql doubles quotes in text values spliced into
 * SQL.
 */
using System;
using System.Collections.Generic;

namespace Pacific
{
  public class ManagerProducts
 {
    private short companyId;                 
    private string appPath = "";                
    internal string conexionDelfinEmpresas = "";
    internal string connectionStringEmpresa = "";

        /// <summary>
        /// conexionDelfinEmpresas is always left empty. The passed connection string is kept only
        /// when companyId is 0, in connectionStringEmpresa.
        /// </summary>
        public ManagerProducts(string appPath,short companyId,string conexionBDEmpresas)
    {
      this.appPath = appPath;
      this.companyId = companyId;
      this.conexionDelfinEmpresas = "";
      if (companyId == 0)
      {
          connectionStringEmpresa = conexionBDEmpresas;
        }
    }

    /// <summary>
    /// Doubles single quotes so a value stays inside its SQL literal: O'Hara becomes O''Hara, and
    /// null becomes an empty string.
    /// </summary>
    private static string EscapaSql(string valor)
    {
      return valor == null ? "" : valor.Replace("'", "''");
    }


    public List<GrupoPlatillos> GetAllGruposPlatillo()
    {
      List<GrupoPlatillos> listaGrupoPlatillos = new List<GrupoPlatillos>();
      GrupoPlatillos grupoPlatillos = null;
      DataBase DB = new DataBase(appPath, (short)companyId, conexionDelfinEmpresas);
      System.Data.Common.DbConnection connection = DB.CreateDBConnection();
      connection.Open();
      // Groups come out by ORD_GPO, then COD_GPO. Each group's dishes come from a second query
      // ordered by description, then code.
      string consultaSQL = "SELECT COD_GPO,DES_GPO FROM tblGruposPVEnc ORDER BY ORD_GPO,COD_GPO;";
      System.Data.Common.DbDataReader reader = DB.ExecuteReader(consultaSQL, connection);
      while (reader.Read())
      {
        grupoPlatillos = new GrupoPlatillos();
        // Convert.ToByte throws OverflowException for a group code above 255.
        grupoPlatillos.Codigo = System.Convert.ToByte(reader["COD_GPO"]);
        grupoPlatillos.Descripcion = reader["DES_GPO"].ToString();
        System.Data.Common.DbDataReader reader2 = DB.ExecuteReader("SELECT (tblCatArticulos.COD1_ART) AS COD1_ART, COD_UND, tblCatArticulos.ARCHIVO, tblCatArticulos.DES1_ART FROM tblCatArticulos INNER JOIN tblGruposPVRen ON tblCatArticulos.COD1_ART=tblGruposPVRen.COD1_ART  WHERE tblGruposPVRen.COD_GPO=" + grupoPlatillos.Codigo + " ORDER BY DES1_ART,COD1_ART;", connection);
        while (reader2.Read())
        {
          Platillo platillo = new Platillo();
          platillo.Codigo1Articulo = reader2["COD1_ART"].ToString();
          platillo.CodigoUnidad = reader2["COD_UND"].ToString();
          platillo.Descripcion1Articulo = reader2["DES1_ART"].ToString();
          platillo.Imagen = reader2["ARCHIVO"].ToString();
          grupoPlatillos.Platillos.Add(platillo);
        }
        reader2.Close();
        listaGrupoPlatillos.Add(grupoPlatillos);
      }
      reader.Close();
      connection.Close();
      return listaGrupoPlatillos;
    }


    public List<Platillo> GetPlatillos(string codigoGrupo)
    {
      List<Platillo> listaPlatillos = new List<Platillo>();
      return listaPlatillos;
    }


        public decimal GetCostoPromedio(string codigo1Articulo, string codigoUnidad)
        {
            decimal costoPromedio = 0;
            // Unlike the code lookups, this always connects through companyId, even when
            // connectionStringEmpresa is set.
            DataBase DB = new DataBase(appPath, companyId, conexionDelfinEmpresas);
            System.Data.Common.DbConnection connection = DB.CreateDBConnection();
            connection.Open();
            System.Data.Common.DbDataReader reader = DB.ExecuteReader("SELECT COS_PRO FROM tblUndCosPreArt WHERE COD_UND='" + EscapaSql(codigoUnidad) + "' AND (COD1_ART='" + EscapaSql(codigo1Articulo) + "');", connection);
            // If several rows match, the last one read wins; with no row the result stays 0.
            while (reader.Read())
            {
                costoPromedio = System.Convert.ToDecimal(reader["COS_PRO"]);
            }
            reader.Close();
            connection.Close();
            return costoPromedio;
        }

        public string CodigoPrincipalDeArticulo(string codigoCapturado)
        {
            string codigo1Articulo = "";
            DataBase DB = null;
            // A non-empty connectionStringEmpresa, which is set only when the manager was built
            // with companyId 0, takes precedence over companyId.
            if (connectionStringEmpresa.Length > 0)
            {
                DB = new DataBase(appPath, connectionStringEmpresa, conexionDelfinEmpresas);
            }
            else
            {
                DB = new DataBase(appPath, companyId, conexionDelfinEmpresas);
            }
            System.Data.Common.DbConnection connection = DB.CreateDBConnection();
            connection.Open();

            System.Data.Common.DbDataReader reader = DB.ExecuteReader("SELECT COD_ART FROM tblCodArticuloExtra WHERE CODART_EXTRA='" + EscapaSql(codigoCapturado) + "';", connection);
            // Only the first matching row is read.
            while (reader.Read())
            {
                codigo1Articulo = System.Convert.ToString(reader["COD_ART"] );
                break;
            }
            reader.Close();
            connection.Close();

            // Falls back to the captured code when no extra code matches or COD_ART is empty or
            // NULL, since Convert.ToString gives "" for DBNull. "X1" mapped to "A100" returns
            // "A100", while an unmapped "Z9" returns "Z9".
            if (codigo1Articulo.Length == 0)
            {
                codigo1Articulo = codigoCapturado;
            }
            return codigo1Articulo;
        }

        public string CodigoAlternoDeArticulo(string codigoArticulo,int ordenCodigo)
        {
            // Starts as the input, so an article with no extra code at that position returns
            // itself.
            string codigoExtra = codigoArticulo;

            DataBase DB = null;
            if (connectionStringEmpresa.Length > 0)
            {
                DB = new DataBase(appPath, connectionStringEmpresa, conexionDelfinEmpresas);
            }
            else
            {
                DB = new DataBase(appPath, companyId, conexionDelfinEmpresas);
            }
            System.Data.Common.DbConnection connection = DB.CreateDBConnection();
            connection.Open();

            // Looks up the extra code stored for this article at position ordenCodigo; only the
            // first row is used.
            System.Data.Common.DbDataReader reader = DB.ExecuteReader("SELECT CODART_EXTRA FROM tblCodArticuloExtra WHERE COD_ART='" + EscapaSql(codigoArticulo) + "' AND ORDEN_COD=" + ordenCodigo + ";", connection);
            while (reader.Read())
            {
                codigoExtra = System.Convert.ToString(reader["CODART_EXTRA"]);
                break;
            }
            reader.Close();
            connection.Close();
            // An empty stored extra code also falls back to the article code.
            if (codigoExtra.Length == 0)
            {
                codigoExtra = codigoArticulo;
            }
            return codigoExtra;
        }

      

  }//end class
}//end namespace
