/*
 * Reads vendor types and vendors, and keeps a per-vendor ledger of charges in tblMovRepartidor. A
 * charge is inserted with its balance SAL_VEN equal to its amount, and payments lower that balance
 * by folio concept. GetMovimientos lists only charges with a balance above zero, so a charge paid
 * down to zero drops out of the list. Each method builds its own DataBase from appPath and
 * companyId.
 */
using System;
using System.Collections.Generic;

namespace Pacific
 {
  public class ManagerVendedores
   {
    private short companyId;                 
    private string appPath = "";                
    internal string conexionDelfinEmpresas = "";
	/// <summary>
	/// The conexionBDEmpresas argument is not stored; conexionDelfinEmpresas is always empty.
	/// </summary>
	public ManagerVendedores(string appPath,short companyId,string conexionBDEmpresas)
	 {
       this.appPath = appPath;
       this.companyId = companyId;
       this.conexionDelfinEmpresas = "";
	 }

    /// <summary>
    /// Doubles single quotes so text stays inside its SQL literal; null becomes an empty string.
    /// </summary>
    private static string EscapaSql(string valor)
    {
      return valor == null ? "" : valor.Replace("'", "''");
    }

    public List<TipoVendedor> GetAllTiposVendedor()
    {
      List<TipoVendedor> listaTipoVendedor = new List<TipoVendedor>();
      TipoVendedor tipoVendedor = null;
      DataBase DB = new DataBase(appPath, (short)companyId, conexionDelfinEmpresas);
      System.Data.Common.DbConnection connection = DB.CreateDBConnection();
      connection.Open();
      // Types are ordered by description. COD_TIP must fit a short, or Convert.ToInt16 throws
      // OverflowException.
      string consultaSQL = "SELECT COD_TIP, DES_TIP FROM tblTipoVendedor ORDER BY DES_TIP";
      System.Data.Common.DbDataReader reader = DB.ExecuteReader(consultaSQL, connection);
      while (reader.Read())
      {
        tipoVendedor = new TipoVendedor();
        tipoVendedor.Codigo = System.Convert.ToInt16(reader["COD_TIP"]);
        tipoVendedor.Descripcion = reader["DES_TIP"].ToString();
        listaTipoVendedor.Add(tipoVendedor);
      }
      reader.Close();
      connection.Close();
      return listaTipoVendedor;
    }

    public List<Vendedor> GetVendedores(short tipoVendedor)
    {
      List<Vendedor> listaVendedores = new List<Vendedor>();
      Vendedor vendedor = null;
      DataBase DB = new DataBase(appPath, (short)companyId, conexionDelfinEmpresas);
      System.Data.Common.DbConnection connection = DB.CreateDBConnection();
      connection.Open();
      // Only vendors of the given type are returned, ordered by name.
      string consultaSQL = "SELECT COD_VEN, NOM_VEN, DIR_VEN, TEL_VEN, NUM_CAM, COD_RUTA, COM_VEN, COD_TIP, PASS_VEN, COD_STS FROM tblVendedores WHERE COD_TIP=" + tipoVendedor + " ORDER BY NOM_VEN";
      System.Data.Common.DbDataReader reader = DB.ExecuteReader(consultaSQL,connection);
      while (reader.Read())
      {
        vendedor = new Vendedor();
        vendedor.Codigo = reader["COD_VEN"].ToString();
        vendedor.Nombre = reader["NOM_VEN"].ToString();
        vendedor.Direccion = reader["DIR_VEN"].ToString();
        vendedor.Telefono = reader["TEL_VEN"].ToString();
        vendedor.Vehiculo = reader["NUM_CAM"].ToString();
        vendedor.Ruta = reader["COD_RUTA"].ToString();
        // COM_VEN, COD_TIP and COD_STS go through Convert, which throws on NULL. The text columns
        // become "" because DBNull.ToString returns an empty string.
        vendedor.Comision = System.Convert.ToDecimal(reader["COM_VEN"]);
        vendedor.Tipo = System.Convert.ToInt16(reader["COD_TIP"]);
        vendedor.Password = reader["PASS_VEN"].ToString(); 
        vendedor.Estatus = System.Convert.ToInt16(reader["COD_STS"]);
        listaVendedores.Add(vendedor);
      }
      reader.Close();
      connection.Close();
      return listaVendedores;
    }

    /// <summary>
    /// Records a charge that is not tied to an order or sales note. FOL_NV and FOL_PED are stored
    /// empty, which is how the second query in GetMovimientos finds the charge again.
    /// </summary>
    public void GeneraCargoRepartidor(string codigoVendedor, decimal importe, string concepto)
    {
        DataBase DB = new DataBase(appPath, companyId, conexionDelfinEmpresas);
        
        // Folios are first obtained with afectar false and written in the insert. After the
        // insert, the same two calls are repeated with afectar true and their results are not
        // used. Both overloads keep this order.
        bool afectar = false;
        string folioConcepto = FunctionStatic.GeneraFolio(afectar, concepto, appPath, companyId, conexionDelfinEmpresas);

        string folioGeneral = FunctionStatic.RegresaFolioGrl(afectar, "CLIQ", appPath, companyId, conexionDelfinEmpresas);

        // SAL_VEN starts equal to IMPORTE, so a charge of 150.00 opens with a balance of 150.00.
        // CON_GRL is always CLIQ.
        DB.ExecuteCommand("INSERT INTO tblMovRepartidor (tblMovRepartidor.FOL_NV, tblMovRepartidor.FOL_PED, tblMovRepartidor.FOL_GRL, tblMovRepartidor.COD_CON, tblMovRepartidor.CON_GRL, tblMovRepartidor.IMPORTE, tblMovRepartidor.COD_VEN, tblMovRepartidor.SAL_VEN, tblMovRepartidor.FOL_CON) VALUES ('','','" + folioGeneral + "','" + EscapaSql(concepto) + "','CLIQ'," + importe + ", '" + EscapaSql(codigoVendedor) + "', " + importe + ",'" + folioConcepto + "') ;");

        afectar = true;
        string folioPedidoConcepto = FunctionStatic.GeneraFolio(afectar, concepto, appPath, companyId, conexionDelfinEmpresas);
        string folioGeneralConcepto = FunctionStatic.RegresaFolioGrl(afectar, "CLIQ" , appPath, companyId, conexionDelfinEmpresas);
       
    }

    /// <summary>
    /// Works like the three-argument overload, but stores the order and sales-note folios so the
    /// first query in GetMovimientos can join the charge to its order.
    /// </summary>
    public void GeneraCargoRepartidor(string codigoVendedor, decimal importe, string concepto,string folioPedido,string folioNotaVenta)
    {
        DataBase DB = new DataBase(appPath, companyId, conexionDelfinEmpresas);

        bool afectar = false;
        string folioConcepto = FunctionStatic.GeneraFolio(afectar, concepto, appPath, companyId, conexionDelfinEmpresas);

        string folioGeneral = FunctionStatic.RegresaFolioGrl(afectar, "CLIQ", appPath, companyId, conexionDelfinEmpresas);

        DB.ExecuteCommand("INSERT INTO tblMovRepartidor (tblMovRepartidor.FOL_NV, tblMovRepartidor.FOL_PED, tblMovRepartidor.FOL_GRL, tblMovRepartidor.COD_CON, tblMovRepartidor.CON_GRL, tblMovRepartidor.IMPORTE, tblMovRepartidor.COD_VEN, tblMovRepartidor.SAL_VEN, tblMovRepartidor.FOL_CON) VALUES ('" + EscapaSql(folioNotaVenta) + "','" + EscapaSql(folioPedido) + "','" + folioGeneral + "','" + EscapaSql(concepto) + "','CLIQ'," + importe + ", '" + EscapaSql(codigoVendedor) + "'," + importe + ", '" + folioConcepto + "') ;");

        afectar = true;
        string folioPedidoConcepto = FunctionStatic.GeneraFolio(afectar, concepto, appPath, companyId, conexionDelfinEmpresas);
        string folioGeneralConcepto = FunctionStatic.RegresaFolioGrl(afectar, "CLIQ",appPath, companyId, conexionDelfinEmpresas);
    }


    /// <summary>
    /// Lowers the balance of every row with this folio concept and vendor by importe: a balance of
    /// 150 and a payment of 40 leave 110.
    /// </summary>
    public void GeneraAbonoRepartidor(string codigoVendedor, decimal importe, string folioConcepto)
    {
      DataBase DB = new DataBase(appPath, companyId, conexionDelfinEmpresas);
      DB.ExecuteCommand("UPDATE tblMovRepartidor SET SAL_VEN=SAL_VEN-" + importe + " WHERE FOL_CON='" + EscapaSql(folioConcepto)  + "' AND COD_VEN='" + EscapaSql(codigoVendedor) + "';");
    }

    /// <summary>
    /// Removes every charge row for this order and vendor, whatever its balance.
    /// </summary>
    public void DeleteCargoRepartidor(string codigoVendedor, string folioPedido)
    {
      DataBase DB = new DataBase(appPath, companyId, conexionDelfinEmpresas);
      DB.ExecuteCommand("DELETE FROM tblMovRepartidor WHERE FOL_PED='" + EscapaSql(folioPedido) + "' AND COD_VEN='" + EscapaSql(codigoVendedor) + "';");
    }

    /// <summary>
    /// Returns null when no vendor has the code; if several rows match, the last one read is
    /// returned.
    /// </summary>
    public Vendedor GetVendedor(string codigoVendedor)
    {
      Vendedor vendedor = null;

      DataBase DB = new DataBase(appPath, (short)companyId, conexionDelfinEmpresas);
      System.Data.Common.DbConnection connection = DB.CreateDBConnection();
      connection.Open();

      string consultaSQL = "SELECT COD_VEN, NOM_VEN, DIR_VEN, TEL_VEN, NUM_CAM, COD_RUTA, COM_VEN, COD_TIP, PASS_VEN, COD_STS FROM tblVendedores WHERE COD_VEN='" + EscapaSql(codigoVendedor) + "'";
      System.Data.Common.DbDataReader reader = DB.ExecuteReader(consultaSQL, connection);
      while (reader.Read())
      {
        vendedor = new Vendedor();
        vendedor.Codigo = reader["COD_VEN"].ToString();
        vendedor.Nombre = reader["NOM_VEN"].ToString();
        vendedor.Direccion = reader["DIR_VEN"].ToString();
        vendedor.Telefono = reader["TEL_VEN"].ToString();
        vendedor.Vehiculo = reader["NUM_CAM"].ToString();
        vendedor.Ruta = reader["COD_RUTA"].ToString();
        vendedor.Comision = System.Convert.ToDecimal(reader["COM_VEN"]);
        vendedor.Tipo = System.Convert.ToInt16(reader["COD_TIP"]);
        vendedor.Password = reader["PASS_VEN"].ToString();
        vendedor.Estatus = System.Convert.ToInt16(reader["COD_STS"]);
      }
      reader.Close();
      connection.Close();
      return vendedor;
    }

    public List<MovimientoRepartidor> GetMovimientos(string codigoVendedor)
    {
      List<MovimientoRepartidor> movimientosRepartidor = new List<MovimientoRepartidor>();
      MovimientoRepartidor movimiento = null;

      DataBase DB = new DataBase(appPath, (short)companyId, conexionDelfinEmpresas);
      System.Data.Common.DbConnection connection = DB.CreateDBConnection();
      connection.Open();

      // First pass: order-linked charges with a positive balance whose order in tblEncPedidos has
      // STS_PED 5, sorted by order folio.
      string consultaSQL = "SELECT FOL_NV, tblMovRepartidor.FOL_PED, FOL_GRL, FOL_CON, COD_CON, CON_GRL, IMPORTE, tblMovRepartidor.COD_VEN, SAL_VEN FROM tblMovRepartidor INNER JOIN tblEncPedidos ON tblMovRepartidor.FOL_PED=tblEncPedidos.FOL_PED  WHERE tblMovRepartidor.COD_VEN='" + EscapaSql(codigoVendedor) + "'  AND SAL_VEN>0  AND tblEncPedidos.STS_PED=5 ORDER BY FOL_PED";
      System.Data.Common.DbDataReader reader = DB.ExecuteReader(consultaSQL, connection);
      while (reader.Read())
      {
        movimiento = new MovimientoRepartidor();
        movimiento.FolioNotaVenta = reader["FOL_NV"].ToString();
        movimiento.FolioPedido = reader["FOL_PED"].ToString();
        movimiento.FolioGeneral = reader["FOL_GRL"].ToString();
        movimiento.FolioConcepto = reader["FOL_CON"].ToString();
        movimiento.CodigoConcepto = reader["COD_CON"].ToString();
        movimiento.CodigoGeneral = reader["CON_GRL"].ToString();
        movimiento.Importe = System.Convert.ToDecimal(reader["IMPORTE"]);
        movimiento.Vendedor = reader["COD_VEN"].ToString();
        movimiento.Saldo = System.Convert.ToDecimal(reader["SAL_VEN"]);
        movimientosRepartidor.Add(movimiento);
      }//end while
      // The first reader is closed before the second query runs on the same connection.
      reader.Close();

      // Second pass: charges with an empty FOL_PED, added after the order-linked ones. A charge
      // whose FOL_PED is set but has no order with STS_PED 5 appears in neither pass.
      consultaSQL = "SELECT FOL_NV, FOL_PED, FOL_GRL, FOL_CON, COD_CON, CON_GRL, IMPORTE, COD_VEN, SAL_VEN FROM tblMovRepartidor WHERE COD_VEN='" + EscapaSql(codigoVendedor) + "'  AND SAL_VEN>0 AND FOL_PED=''  ORDER BY FOL_PED";
      System.Data.Common.DbDataReader reader2 = DB.ExecuteReader(consultaSQL, connection);
      while (reader2.Read())
      {
          movimiento = new MovimientoRepartidor();
          movimiento.FolioNotaVenta = reader2["FOL_NV"].ToString();
          movimiento.FolioPedido = reader2["FOL_PED"].ToString();
          movimiento.FolioGeneral = reader2["FOL_GRL"].ToString();
          movimiento.FolioConcepto = reader2["FOL_CON"].ToString();
          movimiento.CodigoConcepto = reader2["COD_CON"].ToString();
          movimiento.CodigoGeneral = reader2["CON_GRL"].ToString();
          movimiento.Importe = System.Convert.ToDecimal(reader2["IMPORTE"]);
          movimiento.Vendedor = reader2["COD_VEN"].ToString();
          movimiento.Saldo = System.Convert.ToDecimal(reader2["SAL_VEN"]);
          movimientosRepartidor.Add(movimiento);
      }//end while
      reader2.Close();
        
      connection.Close();
      return movimientosRepartidor;
    }
   }//end class
}//end namespace
