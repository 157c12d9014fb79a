/*
 * Records seller charges and credits against a liquidation folio, closes a liquidation, posts its
 * payments to the cash ledger, and looks up an article's two tax rates. Liquidador builds SQL text
 * with quotes doubled by TextoSql and sends it through a fresh DataBase on each call. Each
 * folio-consuming method first calls the folio helpers with false and uses the values they return,
 * writes its rows, then calls them again with true. Impuestos does all of its queries in its
 * constructor over one shared connection and reader, and afterwards only exposes the loaded
 * values.
 */
using System;

namespace Pacific
{
    /// <summary>
    /// Holds only settings, the application path, company id and connection string, and passes them
    /// to every DataBase and FunctionStatic call, so instances can be reused across calls.
    /// </summary>
    public class Liquidador
    {
        #region Atributos
        private string AppPath = "";
        short companyId;
        internal string conexionDelfinEmpresas = "";
        #endregion
        #region Constructores
        /// <summary>
        /// The third argument is not stored; conexionDelfinEmpresas is set to an empty string and
        /// that empty value reaches every DataBase and folio call.
        /// </summary>
        public Liquidador(string appPath, short companyId, string conexionBDEmpresas) 
        {
            AppPath = appPath; 
            this.companyId = companyId;
            this.conexionDelfinEmpresas = "";
        }
        #endregion
        #region Métodos Públicos 
        /// <summary>
        /// Inserts one tblMovVendedor row with the fixed concept SRUT and general concept CLIQ. The
        /// folios written come from the false calls; the true calls run after the INSERT and their
        /// return values are dropped, so the insert must come between the two pairs.
        /// </summary>
        public void GeneraCargoVendedor(string CodigoVendedor, string FolioLiquidacion, decimal Importe)
        {
            DataBase DB = new DataBase(AppPath, companyId, conexionDelfinEmpresas);
            bool IncrementaFolio = false;
            string NuevoFolio = FunctionStatic.GeneraFolio(IncrementaFolio, "SRUT", AppPath, companyId, conexionDelfinEmpresas);
            string FolGrl = FunctionStatic.RegresaFolioGrl(IncrementaFolio, "CLIQ", AppPath, companyId, conexionDelfinEmpresas);
            DB.ExecuteCommand("INSERT INTO tblMovVendedor (tblMovVendedor.FOL_LIQ, tblMovVendedor.FOL_CON, tblMovVendedor.FOL_GRL, tblMovVendedor.COD_CON, tblMovVendedor.CON_GRL, tblMovVendedor.IMPORTE, tblMovVendedor.COD_VEN) VALUES ('" + TextoSql(FolioLiquidacion) + "','" + NuevoFolio + "','" + FolGrl + "','SRUT','CLIQ'," + Importe + ", '" + TextoSql(CodigoVendedor) + "') ;");
            IncrementaFolio = true;
            FunctionStatic.GeneraFolio(IncrementaFolio, "SRUT", AppPath, companyId, conexionDelfinEmpresas);
            FunctionStatic.RegresaFolioGrl(IncrementaFolio, "CLIQ", AppPath, companyId, conexionDelfinEmpresas);
        }

        /// <summary>
        /// Matches on FOL_LIQ only, so every tblMovVendedor row of that liquidation, charge and
        /// credit rows alike, takes the new IMPORTE.
        /// </summary>
        public void ModificaCargoVendedor(string FolioLiquidacion, decimal Importe)
        {
            DataBase DB = new DataBase(AppPath, companyId, conexionDelfinEmpresas);
            DB.ExecuteCommand("UPDATE tblMovVendedor SET tblMovVendedor.IMPORTE=" + Importe + " WHERE FOL_LIQ='" + TextoSql(FolioLiquidacion) + "' ;");
        }

        /// <summary>
        /// Same two-step folio pattern as GeneraAbonoVendedor's charge counterpart, but the
        /// caller's Concepto serves as both the folio series and COD_CON, with ALIQ as the general
        /// concept.
        /// </summary>
        public void GeneraAbonoVendedor(string CodigoVendedor, string FolioLiquidacion, decimal Importe, string Concepto)
        {
            DataBase DB = new DataBase(AppPath, companyId, conexionDelfinEmpresas);
            bool IncrementaFolio = false;
            string NuevoFolio = FunctionStatic.GeneraFolio(IncrementaFolio, Concepto, AppPath, companyId, conexionDelfinEmpresas);
            string FolGrl = FunctionStatic.RegresaFolioGrl(IncrementaFolio, "ALIQ", AppPath, companyId, conexionDelfinEmpresas);
            DB.ExecuteCommand("INSERT INTO tblMovVendedor (tblMovVendedor.FOL_LIQ, tblMovVendedor.FOL_CON, tblMovVendedor.FOL_GRL, tblMovVendedor.COD_CON, tblMovVendedor.CON_GRL, tblMovVendedor.IMPORTE, tblMovVendedor.COD_VEN) VALUES ('" + TextoSql(FolioLiquidacion) + "','" + NuevoFolio + "','" + FolGrl + "','" + TextoSql(Concepto) + "','ALIQ'," + Importe + ", '" + TextoSql(CodigoVendedor) + "') ;");
            IncrementaFolio = true;
            FunctionStatic.GeneraFolio(IncrementaFolio, Concepto, AppPath, companyId, conexionDelfinEmpresas);
            FunctionStatic.RegresaFolioGrl(IncrementaFolio, "ALIQ", AppPath, companyId, conexionDelfinEmpresas);
        }
        /// <summary>
        /// Runs in this order: updates the liquidation header, reads the seller, cash-box shift and
        /// main branch over one connection, closes it, then writes one tblAuxCaja row per grid row
        /// with a positive amount. Every row reuses FolioLiquidacion as REF_DOC, REF_GRL, REF_PAG
        /// and FOL_GRL, with LIQU as its concepts.
        /// </summary>
        public void CierraLiquidacion(string FolioLiquidacion, decimal SaldoLiquidacion, System.Windows.Forms.DataGridView DataGridPagoLiquidacion,short CodCaja,string CodUser)
        {
            DataBase DB = new DataBase(AppPath, companyId, conexionDelfinEmpresas);
            System.Data.Common.DbConnection DBCnn=DB.CreateDBConnection();
            DBCnn.Open();
            DateTime fActual = System.DateTime.Today;
            DateTime dDocHora = System.DateTime.Now.ToLocalTime();
            byte Proveedor = DB.ProviderNumber;
            // Sets EN_RUTA to 3, subtracts SaldoLiquidacion from SALDO and stamps today's date,
            // formatted for the provider number, as FEC_CIERRE.
            DB.ExecuteCommand("UPDATE tblLiquidaciones SET EN_RUTA=3, SALDO=SALDO - " + SaldoLiquidacion + ", FEC_CIERRE=" + MiteVo.Formatos.GenerarFecha(fActual, Proveedor) + " WHERE FOL_LIQ='" + TextoSql(FolioLiquidacion) + "'"); 
            System.Data.Common.DbDataReader DR;

            String Codigo = "";
            // Only the first row of each lookup is read; when a lookup finds nothing, the seller
            // code and branch stay empty strings and the shift stays 0, and those defaults are
            // inserted.
            DR = DB.ExecuteReader("SELECT COD_VEN FROM tblLiquidaciones WHERE FOL_LIQ='" + TextoSql(FolioLiquidacion) + "'",DBCnn);
            if (DR.HasRows == true)
            {
                DR.Read();
                Codigo = DR["COD_VEN"].ToString();
            }
            DR.Close();

            short Turno = 0;
            DR = DB.ExecuteReader("SELECT TUR_CAJ FROM tblCajas WHERE COD_CAJ=" + CodCaja, DBCnn);
            if (DR.HasRows == true)
            {
                DR.Read();
                Turno = Convert.ToInt16(DR["TUR_CAJ"]);
            }
            DR.Close();
            String CodigoSucursal = "";
            // Takes whichever row comes first among branches whose ES_PRINCIPAL is nonzero.
            DR = DB.ExecuteReader("SELECT COD_SUCU FROM tblSucursales WHERE ES_PRINCIPAL<>0", DBCnn);
            if (DR.HasRows == true)
            {
                DR.Read();
                CodigoSucursal = Convert.ToString(DR["COD_SUCU"]);
            }
            DR.Close();
            // The connection is closed before the inserts, which go through ExecuteCommand without
            // it.
            DBCnn.Close();


            System.Windows.Forms.DataGridView GridImporte = DataGridPagoLiquidacion;
            // Grid columns map as 5 to COD_FRP, 6 to COD_MON, 3 to TIP_CAM, 4 to IMP_MBA, and 1 to
            // IMP_EXT. A row with column 4 equal to 0 or less is skipped.
            for (short r = 0; r < GridImporte.Rows.Count; r++)
            {
                if (Convert.ToDecimal(GridImporte[4, r].Value) > 0)
                {
                    decimal SIMBOLO_MONEDA = 0;
                    // When the currency cell reads "1", IMP_EXT is forced to 0; otherwise it takes
                    // column 1. For example, currency 2, column 1 = 100, column 3 = 17.5, column 4
                    // = 1750 gives IMP_EXT 100, TIP_CAM 17.5, IMP_MBA 1750.
                    if (GridImporte[6, r].Value.ToString() == "1")
                    {
                        SIMBOLO_MONEDA = 0;
                    }
                    else
                        SIMBOLO_MONEDA = Convert.ToDecimal(GridImporte[1, r].Value);

                    // USU_AUT repeats CodUser, and CONTAB, TC_CAMBIO, MON_CAMBIO and IMPE_CAMBIO
                    // are all written as 0.
                    DB.ExecuteCommand("INSERT INTO tblAuxCaja (REF_DOC, FEC_DOC, COD_CLI, REF_GRL, REF_PAG, COD_FRP, COD_MON, TIP_CAM, IMP_EXT, IMP_MBA, SAL_DOC, COD_CON, COD_CAJ, COD_USU, USU_AUT, HORA_DOC, REF_ADI, CON_GRL, FOL_GRL, CON_CEP, IMP_CAR, POR_CAR, FOL_VIR, FOL_PAR, FOL_FIN, FOL_COR, CONTAB, TC_CAMBIO, MON_CAMBIO, IMPE_CAMBIO, TUR_CAJ, NOTAS, ENVIADO, COD_SUCU, CTA_PAGO, COD_TERMINAL,COD_TCPROMO,RFC_ORDEN,CUENTA_ORDEN,RFC_BENEF,CUENTA_BENEF,TIPCAD_PAGO,CERT_PAGO,CAD_PAGO,SELLO_PAGO,BANCO_ORDEN) VALUES ('" + TextoSql(FolioLiquidacion) + "', " + MiteVo.Formatos.GenerarFecha(fActual, Proveedor) + ", '" + TextoSql(Codigo) + "', '" + TextoSql(FolioLiquidacion) + "', '" + TextoSql(FolioLiquidacion) + "'," + Convert.ToInt16(GridImporte[5, r].Value) + ", " + Convert.ToInt16(GridImporte[6, r].Value) + ", " + Convert.ToDecimal(GridImporte[3, r].Value) + ", " + SIMBOLO_MONEDA + "," + Convert.ToDecimal(GridImporte[4, r].Value) + ",0,'LIQU'," + Convert.ToInt16(CodCaja) + ",'" + TextoSql(CodUser) + "','" + TextoSql(CodUser) + "'," + MiteVo.Formatos.GenerarHora(dDocHora, Proveedor) + ",'','LIQU','" + TextoSql(FolioLiquidacion) + "','LIQU',0,0,'','','','',0,0,0,0," + Turno + ",'',0,'" + TextoSql(CodigoSucursal) + "','',0,0,'','','','','','','','','')");
                }
            }
        }

        /// <summary>
        /// Posts each positive grid row to tblAuxCaja as a home-delivery payment for the seller.
        /// Unlike CierraLiquidacion it does not touch tblLiquidaciones, and it takes the
        /// authorizing user separately.
        /// </summary>
        public void AddPagos(System.Windows.Forms.DataGridView DataGridPagoLiquidacion, string codigoVendedor, short codigoCaja, string codeUser,string userAutoriza)
        {
            // The concept code comes from the INI file under the ENTREGA DOMICILIO and ABONO_VENTA
            // arguments and is used as the folio series, COD_CON and CON_CEP.
            string ConceptoEntrega = Convert.ToString(FunctionStatic.ReadIni("ENTREGA DOMICILIO", "ABONO_VENTA", AppPath));//CONCEPTOS DE ENTREGA A DOMICILIO
            // Both folios are read with false once, before the loop, so every row inserted in this
            // call shares the same REF_DOC and FOL_GRL; the true calls follow the loop.
            string FolioEntrega = FunctionStatic.GeneraFolio(false, ConceptoEntrega, AppPath, companyId, conexionDelfinEmpresas);
            string FolGrl = FunctionStatic.RegresaFolioGrl(false, "ALIQ", AppPath, companyId, conexionDelfinEmpresas);
            String CodigoSucursal = "";
            DataBase DB = new DataBase(AppPath, companyId, conexionDelfinEmpresas);
            System.Data.Common.DbConnection DBCnn = DB.CreateDBConnection();
            DBCnn.Open();
            DateTime fActual = System.DateTime.Today;
            DateTime dDocHora = System.DateTime.Now.ToLocalTime();
            byte Proveedor = DB.ProviderNumber;
            System.Windows.Forms.DataGridView GridImporte = DataGridPagoLiquidacion;
            short Turno = 0;
            System.Data.Common.DbDataReader DR;

            // Same shift and main-branch lookups as in CierraLiquidacion, with the same empty or
            // zero defaults when no row is found.
            DR = DB.ExecuteReader("SELECT TUR_CAJ FROM tblCajas WHERE COD_CAJ=" + codigoCaja, DBCnn);
            if (DR.HasRows == true)
            {
                DR.Read();
                Turno = Convert.ToInt16(DR["TUR_CAJ"]);
            }
            DR.Close();

            DR = DB.ExecuteReader("SELECT COD_SUCU FROM tblSucursales WHERE ES_PRINCIPAL<>0", DBCnn);
            if (DR.HasRows == true)
            {
                DR.Read();
                CodigoSucursal = Convert.ToString(DR["COD_SUCU"]);
            }
            DR.Close();
            DBCnn.Close();
            for (short r = 0; r < GridImporte.Rows.Count; r++)
            {
                if (Convert.ToDecimal(GridImporte[4, r].Value) > 0)
                {
                    decimal SIMBOLO_MONEDA = 0;
                    if (GridImporte[6, r].Value.ToString() == "1")
                    {
                        SIMBOLO_MONEDA = 0;
                    }
                    else
                        SIMBOLO_MONEDA = Convert.ToDecimal(GridImporte[1, r].Value);
                    // Here REF_PAG is empty, USU_AUT is userAutoriza, CON_GRL is ALIQ, and
                    // TC_CAMBIO and MON_CAMBIO are written as 1 where CierraLiquidacion writes 0.
                    DB.ExecuteCommand("INSERT INTO tblAuxCaja (REF_DOC, FEC_DOC, COD_CLI, REF_GRL, REF_PAG, COD_FRP, COD_MON, TIP_CAM, IMP_EXT, IMP_MBA, SAL_DOC, COD_CON, COD_CAJ, COD_USU, USU_AUT, HORA_DOC, REF_ADI, CON_GRL, FOL_GRL, CON_CEP, IMP_CAR, POR_CAR, FOL_VIR, FOL_PAR, FOL_FIN, FOL_COR, CONTAB, TC_CAMBIO, MON_CAMBIO, IMPE_CAMBIO, TUR_CAJ, NOTAS, ENVIADO, COD_SUCU, CTA_PAGO, COD_TERMINAL,COD_TCPROMO,RFC_ORDEN,CUENTA_ORDEN,RFC_BENEF,CUENTA_BENEF,TIPCAD_PAGO,CERT_PAGO,CAD_PAGO,SELLO_PAGO,BANCO_ORDEN) VALUES ('" + FolioEntrega + "', " + MiteVo.Formatos.GenerarFecha(fActual, Proveedor) + ", '" + TextoSql(codigoVendedor) + "', '" + FolGrl + "', ''," + Convert.ToInt16(GridImporte[5, r].Value) + ", " + Convert.ToInt16(GridImporte[6, r].Value) + ", " + Convert.ToDecimal(GridImporte[3, r].Value) + ", " + SIMBOLO_MONEDA + "," + Convert.ToDecimal(GridImporte[4, r].Value) + ",0,'" + TextoSql(ConceptoEntrega) + "'," + codigoCaja + ",'" + TextoSql(codeUser) + "','" + TextoSql(userAutoriza) + "'," + MiteVo.Formatos.GenerarHora(dDocHora, Proveedor) + ",'','ALIQ','" + FolGrl + "','" + TextoSql(ConceptoEntrega) + "',0,0,'','','','',0,1,1,0," + Turno + ",'',0,'" + TextoSql(CodigoSucursal) + "','',0,0,'','','','','','','','','')");
                }
            }
            FolioEntrega = FunctionStatic.GeneraFolio(true, ConceptoEntrega, AppPath, companyId, conexionDelfinEmpresas);
            FolGrl = FunctionStatic.RegresaFolioGrl(true, "ALIQ", AppPath, companyId, conexionDelfinEmpresas);
        }
        #endregion
        #region Métodos Privados
        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, and maps
        /// null to an empty string; for example D'A becomes D''A.
        /// </summary>
        private static string TextoSql(string valor)
        {
            return (valor ?? "").Replace("'", "''");
        }
        #endregion
    }
    /// <summary>
    /// Loads an article's two tax codes, their rates, fractions, integration flags and the first
    /// tax's taxable flag at construction, and exposes them as read-only properties.
    /// </summary>
    public class Impuestos
    {
        #region Atributos
        private string Codigo1Articulo = "";
        private string AppPath = "";
        short companyId;
        string ConexionDelfinEmpresa = "";

        /// <summary>
        /// DB, Cnx and DR are shared by the private lookups and valid only while the constructor
        /// runs; Cnx is closed before it returns.
        /// </summary>
        private DataBase DB;
        private System.Data.Common.DbConnection Cnx;
        private System.Data.Common.DbDataReader DR;
        private Int16 CodigoImpuesto1;
        private Int16 CodigoImpuesto2;
        private decimal porcentajeImpuesto1;
        private decimal porcentajeImpuesto2;
        private byte integradoImpuesto1;
        private byte integradoImpuesto2;
        private decimal porcentajeDivididoImpuesto1;
        private decimal porcentajeDivididoImpuesto2;
        private byte gravable;
        #endregion
        #region Constructores
        /// <summary>
        /// The article query must run first because the four lookups filter on the tax codes it
        /// sets. If the article is missing, both codes stay 0 and the lookups query COD_IMP 0; any
        /// tax not found leaves its values at 0. The conexionBDEmpresas argument is not used.
        /// </summary>
        public Impuestos(string codigo1Articulo, string appPath, short companyId, string conexionBDEmpresas)
        {
            Codigo1Articulo = codigo1Articulo;
            AppPath = appPath;
            this.companyId = companyId;
            ConexionDelfinEmpresa = "";
            DB = new DataBase(AppPath, companyId, ConexionDelfinEmpresa);
            Cnx = DB.CreateDBConnection();
            Cnx.Open();
            DR = DB.ExecuteReader("SELECT COD_IMP,IMP2_ART FROM tblCatArticulos WHERE (COD1_ART='" + (Codigo1Articulo ?? "").Replace("'", "''") + "')", Cnx);
            if (DR.HasRows == true)
            {
                DR.Read();
                this.CodigoImpuesto1 = Convert.ToInt16(DR["COD_IMP"]);
                this.CodigoImpuesto2 = Convert.ToInt16(DR["IMP2_ART"]);

            }
            DR.Close();
            GetPorcentajeImpuesto1();
            GetPorcentajeImpuesto2();
            GetIntegradoImpuesto1();
            GetIntegradoImpuesto2();
            Cnx.Close();
        }


        #endregion 

        #region Propiedades
        public decimal PorcentajeImpuesto1
        {
            get { return porcentajeImpuesto1; }
        }
        public decimal PorcentajeImpuesto2
        {
            get { return porcentajeImpuesto2; }
        }
        public byte IntegradoImpuesto1
        {
            get { return integradoImpuesto1; }
        }
        public byte IntegradoImpuesto2
        {
            get { return integradoImpuesto2; }
        }
        public decimal PorcentajeDivididoImpuesto1
        {
            get { return porcentajeDivididoImpuesto1; }
        }
        public decimal PorcentajeDivididoImpuesto2
        {
            get { return porcentajeDivididoImpuesto2; }
        }
        public byte Gravable
        {
            get { return gravable; }
        }
        #endregion 

        #region Métodos 
        /// <summary>
        /// Besides the rate, this is the only place Gravable is set, so it always reflects the
        /// first tax. The fraction is the percentage over 100, so 16 becomes 0.16.
        /// </summary>
        private void GetPorcentajeImpuesto1()
        {
            DR = DB.ExecuteReader("SELECT POR_IMP,GRAVA_IMP FROM tblImpuestos WHERE COD_IMP=" + this.CodigoImpuesto1 + ";", Cnx);
            if (DR.HasRows == true)
            {
                DR.Read();
                this.porcentajeImpuesto1 = Convert.ToDecimal(DR["POR_IMP"]);
                this.porcentajeDivididoImpuesto1 = this.porcentajeImpuesto1 / 100;
                this.gravable = Convert.ToByte(DR["GRAVA_IMP"]);
            }
            DR.Close();
        }
        /// <summary>
        /// Fills the second tax's rate and fraction the same way, for example 8 becomes 0.08, but
        /// reads no taxable flag.
        /// </summary>
        private void GetPorcentajeImpuesto2()
        {
            DR = DB.ExecuteReader("SELECT POR_IMP FROM tblImpuestos WHERE COD_IMP=" + this.CodigoImpuesto2, Cnx);
            if (DR.HasRows == true)
            {
                DR.Read();
                this.porcentajeImpuesto2 = Convert.ToDecimal(DR["POR_IMP"]);
                this.porcentajeDivididoImpuesto2 = this.porcentajeImpuesto2 / 100;
            }
            DR.Close();
        }

        /// <summary>
        /// Both integration lookups reuse the open Cnx, so they must run before the constructor
        /// closes it.
        /// </summary>
        private void GetIntegradoImpuesto1()
        {
            DR = DB.ExecuteReader("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP=" + this.CodigoImpuesto1, Cnx);
            if (DR.HasRows == true)
            {
                DR.Read();
                this.integradoImpuesto1 = Convert.ToByte(DR["INTEGRA_IMP"]);
            }
            DR.Close();
        }
        private void GetIntegradoImpuesto2()
        {
            DR = DB.ExecuteReader("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP=" + this.CodigoImpuesto2, Cnx);
            if (DR.HasRows == true)
            {
                DR.Read();
                this.integradoImpuesto2 = Convert.ToByte(DR["INTEGRA_IMP"]);
            }
            DR.Close();
        }


        #endregion 

    }
}
