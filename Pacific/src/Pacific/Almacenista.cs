/*
 * Records warehouse stock movements for one company and reads warehouses, units, articles and
 * stock back, all through SQL text run by DataBase. ExecuteEntrada, ExecuteSalida and
 * TraspasoAlmacen first store the caller's grid in ArrayDataGrid, because CantidadTotal and
 * CostoTotal read that field to fill the header totals. Each movement then reserves a folio pair
 * through FunctionStatic, inserts a tblGralAlmacen header, advances both folio counters and reads
 * back the header's NUM_MOV. For each usable grid row it then writes a tblRenAlmacen line and a
 * tblCostos entry and adjusts stock. A transfer runs that sequence twice, out of one warehouse and
 * into the other, and links the two headers through REF_TRA, while the Get methods each open a
 * connection of their own and close it before returning.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using PS_FuncionesVB;
using PS_Folios;
using MiteVo;

namespace Pacific
{
    /// <summary>
    /// Every DataBase built here receives companyId and conexionDelfinEmpresas. The Get methods use
    /// the stored appPath, while the three movement methods use the AppPath argument they are
    /// given.
    /// </summary>
    public class Almacenista
    {
        #region MEMBERS

        private short companyId;
        /// <summary>
        /// Grid of the movement being written, indexed [column, row]. Column 1 is the quantity, 2
        /// the article code, 4 the unit code, 5 the price used by entries and exits, and 10 the
        /// price used by transfers and by CostoTotal. Each movement method assigns it before
        /// calling CantidadTotal or CostoTotal, which read it and may rewrite quantity cells.
        /// </summary>
        private System.Array ArrayDataGrid;
        private string appPath = "";
        /// <summary>
        /// Handed to every DataBase, ManagerProducts and folio call. Because it is internal, other
        /// code in the assembly can set it after construction.
        /// </summary>
        internal string conexionDelfinEmpresas = "";

        private DataGridViewTextBoxColumn Cant = new DataGridViewTextBoxColumn();
        private DataGridViewTextBoxColumn Codigo = new DataGridViewTextBoxColumn();
        private DataGridViewComboBoxColumn Und = new DataGridViewComboBoxColumn();
        private DataGridViewTextBoxColumn Precio = new DataGridViewTextBoxColumn();
        private DataGridViewTextBoxColumn CostoPromedio = new DataGridViewTextBoxColumn();

        #endregion

        /// <summary>
        /// Keeps appPath and companyId for later calls; conexionDelfinEmpresas is set to empty
        /// here.
        /// </summary>
        public Almacenista(string appPath, short companyId, string conexionBDEmpresas)
        {
            this.appPath = appPath;
            this.companyId = companyId;
            conexionDelfinEmpresas = "";
        }

        // True when a movement header already has this folio
        private static bool FolioOcupado(DataBase dataBase, string sRefMov)
        {
            // Uses a connection of its own; in the catch blocks that call it, the movement's
            // rstGAlm reader is still open. Only REF_MOV is compared, not FOL_GRL, and any
            // non-null value read back counts as taken.
            using (System.Data.Common.DbConnection cnn = Conexion.Abrir(dataBase.ConnectionString))
                return Conexion.Valor(cnn, "SELECT REF_MOV FROM tblGralAlmacen WHERE REF_MOV=?", sRefMov) != null;
        }

        // Duplica las comillas simples para insertar el valor como texto en SQL
        private static string SqlTexto(object valor)
        {
            // Doubling each quote keeps a value like a'b inside its literal as 'a''b'.
            // Convert.ToString turns null or DBNull into an empty string, so a missing value
            // becomes ''.
            return Convert.ToString(valor).Replace("'", "''");
        }

        /// <summary>
        /// Writes an incoming movement for concept CodCon into warehouse CodAlm. It writes one
        /// header, then for each usable grid row a line, a cost entry, new COS_UCO values for every
        /// unit of the article and a stock increase. The cost and stock steps need CodCon to exist
        /// in tblConceptos, since only that sets sFacturacion to 1. With an unknown concept the
        /// header, lines and cost entries are still written, typed SALM. An empty grid returns
        /// before the cursor or any connection is touched.
        /// </summary>
        public void ExecuteEntrada(string codUser, string AppPath, System.DateTime fecha, System.Array ArraydataGrid, string CodAlm, string CodCon)
        {
            this.ArrayDataGrid = ArraydataGrid;
            int mNumMov = 0;
            string addMov = "";
            string sRefMov = null;
            string RefAlmacen = null;
            string sTipMov = null;
            byte bProvInt = 0;
            string sTransRef = null;
            string sSucRef = "";
            System.DateTime dHora;
            int sRenglon = 0;
            int mIndiceMov = 0;
            short mNumRow = 0;
            short mRepeticiones = 0;
            string sCodArt = "";
            decimal mCantidad = 0m;
            decimal mPrecio = 0m;
            decimal mReqUCP = 0m;
            decimal mPrecioLocal = 0m;
            decimal mFactor = 0m;
            decimal mSL = 0m;
            string sRefTmp = null;
            string sSucursalRef = "";
            string sSaldoAlm = null;
            decimal mCosto = 0m;
            bool GenerarTemporal = false;
            bool ActualizarFolio = false;

            // 3 marks a concept not found. A found concept sets 1 below, and 1 is the value the
            // unit-cost and stock steps test for.
            byte sFacturacion = 3;
            short mCodMon = 0;
            string sUnidad;
            decimal dTipCam1 = 0m;
            bool NoGlobal = false;
            // Currency written on every header and the one whose prices need no conversion;
            // dTipCam1 holds its TIP_CAM.
            short sCodMonEnt = 1;

            dHora = System.DateTime.Now.ToLocalTime();
            // GetLength(1) counts grid rows. This count is also written as the header's NUM_REN at
            // insert time, and the line loop later replaces it with the number of rows actually
            // written.
            mIndiceMov = this.ArrayDataGrid.GetLength(1);

            if (mIndiceMov == 0) {
                return;
            }
            System.Windows.Forms.Cursor.Current = Cursors.AppStarting;

            DataBase dataBase = new DataBase(AppPath, companyId, conexionDelfinEmpresas);
            System.Data.Common.DbConnection sqlConnection = dataBase.CreateDBConnection();
            // One connection serves every reader in this method, and each reader is closed before
            // the next ExecuteReader call on it.
            sqlConnection.Open();

            System.Data.Common.DbDataReader reader = null;
            System.Data.Common.DbDataReader rstGAlm = null;
            System.Data.DataSet sqlGeneral = null;

            PS_FuncionesVB.clsCostos Costos = new PS_FuncionesVB.clsCostos();

            // The concept code goes into both COD_CON and CON_CEP of the header.
            sRefTmp = CodCon;

            // Only the rate of currency 1 is read here. If that row is missing, dTipCam1 stays 0
            // and every converted price computed from it is 0.
            reader = dataBase.ExecuteReader("SELECT TIP_CAM FROM tblMonedas WHERE COD_MON=1;", sqlConnection);

            if (reader.HasRows)
            {
                reader.Read();
                dTipCam1 = System.Convert.ToDecimal(reader["TIP_CAM"]);
            }
            reader.Close();

            // The concept's TIP_MOV selects the general folio series passed to RegresaFolioGrl and
            // is written as CON_GRL of the header.
            reader = dataBase.ExecuteReader("SELECT TIP_MOV FROM tblConceptos WHERE COD_CON='" + SqlTexto(CodCon) + "';", sqlConnection);

            if (reader.HasRows)
            {
                reader.Read();
                sTipMov = reader["TIP_MOV"].ToString();
                sFacturacion = 1;
            }
            reader.Close();


            // Copy of the movement kind, taken before the line loop reuses sTipMov: 1 makes the
            // cost entries EALM, anything else SALM.
            byte sbytTipoMov = sFacturacion;
            // Both helpers read this.ArrayDataGrid, so the assignment at the top must come first.
            // The quantity sum keeps each row's sign. The cost total multiplies the absolute
            // quantity by the column 10 price rather than the column 5 price the lines use.
            decimal Cantidad_Total = CantidadTotal();


            decimal Costo_Total = CostoTotal();

            mRepeticiones = 1;

            // sTransRef and sSucRef stay empty for an entry and are written as REF_TRA and
            // SUC_REF.
            sTransRef = "";
            sSucRef = "";

            mNumRow = 1;

            // With mRepeticiones set to 1 the body runs once, with mNumRow 1.
            for (; mNumRow <= mRepeticiones; mNumRow++) {
                // COD_ALM of the header, lines, cost entries and stock updates is CodAlm; ALM_REF
                // is written empty.
                sSucursalRef = CodAlm;
                sSaldoAlm = "";


                // The provider number goes to every Formatos.GenerarFecha and GenerarHora call
                // that builds a date or time literal below.
                bProvInt = dataBase.ProviderNumber;
                addMov = "";

                GenerarTemporal = false;
                // Reserves a folio pair. GeneraFolio and RegresaFolioGrl are called with false to
                // read the current candidates, and a header is inserted only when no header
                // already holds both. If the pair is taken, or an insert fails while FolioOcupado
                // finds the folio present, both counters advance and the loop runs again. It ends
                // only after an insert runs without an exception.
                while (!GenerarTemporal) {
                    ActualizarFolio = false;
                    sRefMov = FunctionStatic.GeneraFolio(ActualizarFolio, CodCon, AppPath, companyId, conexionDelfinEmpresas);
                    RefAlmacen = FunctionStatic.RegresaFolioGrl(ActualizarFolio, sTipMov, AppPath, companyId, conexionDelfinEmpresas);
                    rstGAlm = dataBase.ExecuteReader("SELECT REF_MOV FROM tblGralAlmacen WHERE REF_MOV='" + sRefMov + "' AND FOL_GRL='" + RefAlmacen + "';", sqlConnection);
                    // HasRows is tested without Read; rows mean the pair is taken and no insert is
                    // tried this round.
                    if (!rstGAlm.HasRows) {
                        DateTime dHoy;
                        dHoy = DateTime.Today;

                        // COD_STS is 1, CONTAB and ENVIADO are 0 and REF_ADI is empty. FEC_MOV is
                        // the date passed in, FEC_REG is today's date and HORA_MOV is the time
                        // taken at the start. COD_USU and USU_AUT both get codUser. User-supplied
                        // texts go through SqlTexto, while folios and numbers are concatenated
                        // directly.
                        addMov = "INSERT INTO tblGralAlmacen (REF_MOV,FEC_MOV,COD_ALM,ALM_REF,COD_CON,HORA_MOV,COD_MON,TIP_CAM,NUM_REN,SUM_CAN,COS_TOT,COD_STS,CON_GRL,FOL_GRL,CON_CEP,FEC_REG,REF_ADI,REF_TRA,COD_USU,SUC_REF,CONTAB,ENVIADO,USU_AUT) VALUES ('" + sRefMov + "'," + Formatos.GenerarFecha(fecha, bProvInt) + ",'" + SqlTexto(sSucursalRef) + "','" + SqlTexto(sSaldoAlm) + "','" + SqlTexto(CodCon) + "'," + Formatos.GenerarHora(dHora, bProvInt) + ", " + (short)sCodMonEnt + " ," + dTipCam1 + "," + mIndiceMov + "," + Cantidad_Total + "," + Costo_Total + ",1,'" + sTipMov + "','" + RefAlmacen + "','" + SqlTexto(sRefTmp) + "'," + Formatos.GenerarFecha(dHoy, bProvInt) + ",'','" + sTransRef + "','" + SqlTexto(codUser) + "','" + sSucRef + "',0,0,'" + SqlTexto(codUser) + "');";

                        try {
                            dataBase.ExecuteCommand(addMov);
                            GenerarTemporal = true;
                        } catch {
                            GenerarTemporal = false;
                            // Only a folio that is taken is tried again, with the next one; any
                            // other failure would come back on every round.
                            if (!FolioOcupado(dataBase, sRefMov))
                                throw;
                        }
                    }
                    rstGAlm.Close();
                    // A folio that is taken moves the counters on before the next round.
                    if (!GenerarTemporal) {
                        FunctionStatic.GeneraFolio(true, CodCon, AppPath, companyId, conexionDelfinEmpresas);
                        FunctionStatic.RegresaFolioGrl(true, sTipMov, AppPath, companyId, conexionDelfinEmpresas);
                    }
                }

                // Once the header exists the counters are advanced with true, so this pair is
                // consumed even when no grid row becomes a line.
                ActualizarFolio = true;

                new PS_Folios.clsFolios();

                FunctionStatic.GeneraFolio(ActualizarFolio, CodCon, AppPath, companyId, conexionDelfinEmpresas);
                FunctionStatic.RegresaFolioGrl(ActualizarFolio, sTipMov, AppPath, companyId, conexionDelfinEmpresas);
                // NUM_MOV is read back from the new header, found by REF_MOV alone, and carried on
                // every line row. If nothing comes back, mNumMov stays 0.
                rstGAlm = dataBase.ExecuteReader("SELECT NUM_MOV FROM tblGralAlmacen WHERE REF_MOV='" + sRefMov + "';", sqlConnection);

                if (rstGAlm.HasRows) {
                    rstGAlm.Read();
                    mNumMov = System.Convert.ToInt32(rstGAlm["NUM_MOV"]);
                }
                rstGAlm.Close();

                sRenglon = 0;

                // An exception in the line loop or in the final NUM_REN update is shown in a
                // message box and ends this movement. The header and any rows already written
                // remain in the tables.
                try {

                    mIndiceMov = 0;
                    for (; mIndiceMov < this.ArrayDataGrid.GetLength(1); mIndiceMov++)
                    {
                        // GetValue takes the column first and the row second. A null cell throws
                        // from ToString here and ends the loop through the catch.
                        sCodArt = this.ArrayDataGrid.GetValue(2, mIndiceMov).ToString();
                        mCantidad = Convert.ToDecimal(this.ArrayDataGrid.GetValue(1, mIndiceMov));
                        sUnidad = this.ArrayDataGrid.GetValue(4, mIndiceMov).ToString();
                        mPrecio = Convert.ToDecimal(this.ArrayDataGrid.GetValue(5, mIndiceMov));

                        // Rows with zero or negative quantity or no article code write nothing and
                        // are not counted. Quantities 2, 0 and 5 give three grid rows but two
                        // lines.
                        if (mCantidad > 0 && sCodArt.Length > 0)
                        {
                            sRenglon++;
                            // Joins the article with its currency and with the unit typed on the
                            // row. COD_MON and that currency's TIP_CAM drive the price conversion,
                            // and EQV_UND is the factor that turns one of this unit into stock
                            // quantity.
                            rstGAlm = dataBase.ExecuteReader("SELECT (tblCatArticulos.COD1_ART) AS COD1_ART,EQV_UND,(tblCatArticulos.COD_MON) AS COD_MON,TIP_CAM FROM (tblCatArticulos INNER JOIN tblMonedas ON tblCatArticulos.COD_MON=tblMonedas.COD_MON) INNER JOIN tblUndCosPreArt ON tblCatArticulos.COD1_ART=tblUndCosPreArt.COD1_ART WHERE ((tblCatArticulos.COD1_ART='" + SqlTexto(sCodArt) + "') AND COD_UND='" + SqlTexto(sUnidad) + "');", sqlConnection);
                            if (rstGAlm.HasRows)
                            {
                                rstGAlm.Read();
                                sCodArt = rstGAlm["COD1_ART"].ToString();
                                mCodMon = System.Convert.ToInt16(rstGAlm["COD_MON"]);
                                mReqUCP = Convert.ToDecimal(rstGAlm["TIP_CAM"]);
                                mFactor = Convert.ToDecimal(rstGAlm["EQV_UND"]);
                            }
                            rstGAlm.Close();

                            // Converts the row price into currency 1. The same currency keeps it;
                            // a code above 1 multiplies by dTipCam1 and divides by the article
                            // currency's rate; a code below 1 only multiplies by dTipCam1. The
                            // three branches cover every short value. Example: price 10, dTipCam1
                            // 2 and article rate 4 give 10 × 2 / 4 = 5.
                            if (mCodMon == sCodMonEnt)
                            {
                                mPrecioLocal = mPrecio;
                            }
                            else if (mCodMon > 1)
                            {
                                mPrecioLocal = ((mPrecio * dTipCam1) / mReqUCP);
                            }
                            else if (mCodMon < sCodMonEnt)
                            {
                                mPrecioLocal = (mPrecio * dTipCam1);
                            }

                            // For every unit of the article, COS_UCO becomes mPrecioLocal scaled
                            // by that unit's EQV_UND over the factor of the unit on the row. The
                            // first two branches are the cases where that ratio is 1/mFactor and
                            // 1. Example: 24 for a box of factor 12 gives 2 for factor 1, 12 for
                            // factor 6 and 24 for the box itself.
                            if (sFacturacion == 1)
                            {
                                // FillDataset is called without the open connection, unlike
                                // ExecuteReader. It returns every unit row of the article, the
                                // row's own unit included.
                                sqlGeneral = dataBase.FillDataset("SELECT COD1_ART,EQV_UND,COD_UND FROM tblUndCosPreArt WHERE COD1_ART='" + SqlTexto(sCodArt) + "';");

                                foreach (DataRow rsGeneral in sqlGeneral.Tables[0].Rows)
                                {
                                    if (Convert.ToDecimal(rsGeneral["EQV_UND"]) == 1)
                                    {
                                        // This division, and the one in the last branch, throw
                                        // DivideByZeroException when mFactor is 0. The catch below
                                        // shows it and the line loop ends.
                                        mCosto = (mPrecioLocal / mFactor);
                                    }
                                    else if (Convert.ToDecimal(rsGeneral["EQV_UND"]) == mFactor)
                                    {
                                        mCosto = mPrecioLocal;
                                    }
                                    else
                                    {
                                        mCosto = mPrecioLocal * (Convert.ToDecimal(rsGeneral["EQV_UND"]) / mFactor);
                                    }

                                    dataBase.ExecuteCommand("UPDATE tblUndCosPreArt SET COS_UCO=" + mCosto + " WHERE (COD1_ART='" + SqlTexto(sCodArt) + "' AND COD_UND='" + SqlTexto(rsGeneral["COD_UND"]) + "');");
                                    // FEC_UCO gets the movement date, rewritten with the same
                                    // value once per unit row.
                                    dataBase.ExecuteCommand("UPDATE tblCatArticulos SET FEC_UCO=" + Formatos.GenerarFecha(fecha, bProvInt) + " WHERE COD1_ART='" + SqlTexto(sCodArt) + "';");
                                }
                            }
                            // The line keeps the price as typed rather than mPrecioLocal, and the
                            // article currency's rate goes into TC_ART. Lot, expiry and customs
                            // fields get fixed constant values.
                            addMov = "INSERT INTO tblRenAlmacen (NUM_MOV,REF_MOV,COD_ALM,ALM_REF,COD1_ART,CAN_REN,COD_UND,COS_UNI,COD_USU,FOL_GRL,EQV_UND,SUC_REF,TC_ART,NUM_LOT,FEC_CAD,NUM_PEDIM,FEC_PEDIM) VALUES (" + mNumMov + ",'" + sRefMov + "','" + SqlTexto(sSucursalRef) + "','" + SqlTexto(sSaldoAlm) + "','" + SqlTexto(sCodArt) + "'," + mCantidad + ",'" + SqlTexto(sUnidad) + "'," + mPrecio + ",'" + SqlTexto(codUser) + "','" + RefAlmacen + "'," + mFactor + ",'" + sSucRef + "'," + mReqUCP + ",'','1800-01-01',''," + Formatos.GenerarFecha(fecha, bProvInt) + ");";
                            dataBase.ExecuteCommand(addMov);

                            // Quantity in stock units: 3 of a unit with factor 12 gives 36, the
                            // amount the cost entry and stock updates use.
                            mSL = mCantidad * mFactor;

                            // sTipMov is reused for the cost entry's TIP_MOV; the concept's
                            // TIP_MOV it held has already served the folio and the header.
                            sTipMov = "";
                            if (sbytTipoMov == 1)
                            {
                                sTipMov = "EALM";
                            }
                            else
                            {
                                sTipMov = "SALM";
                            }

                            // mSL goes into both CAN_ART and EXI_ART, the converted mPrecioLocal
                            // into COS_UNI, and SAL_ART is 0. COD_MON and TIP_CAM are the
                            // article's, not currency 1.
                            addMov = "INSERT INTO tblCostos (REF_MOV,FEC_MOV,COD1_ART,CAN_ART,COS_UNI,SAL_ART,EXI_ART,COD_MON,TIP_CAM,TIP_MOV,COD_ALM,COD_UND,EQV_UND,NUM_LOT,FEC_CAD,NUM_PEDIM,FEC_PEDIM) VALUES ('" + sRefMov + "'," + Formatos.GenerarFecha(fecha, bProvInt) + ",'" + SqlTexto(sCodArt) + "'," + mSL + "," + mPrecioLocal + ",0," + mSL + "," + mCodMon + "," + mReqUCP + ",'" + sTipMov + "','" + SqlTexto(sSucursalRef) + "','" + SqlTexto(sUnidad) + "'," + mFactor + ",'','1800-01-01',''," + Formatos.GenerarFecha(fecha, bProvInt) + ");";
                            dataBase.ExecuteCommand(addMov);

                            if (sFacturacion == 1)
                            {
                                // Adds mSL to the article's total and to its row for this
                                // warehouse. An UPDATE that matches no tblExiPorAlmacen row
                                // changes nothing, so a warehouse without a row for the article
                                // gets no stock there.
                                dataBase.ExecuteCommand("UPDATE tblCatArticulos SET EXI_ACT=EXI_ACT+" + mSL + " WHERE COD1_ART='" + SqlTexto(sCodArt) + "';");
                                dataBase.ExecuteCommand("UPDATE tblExiPorAlmacen SET EXI_ALM=EXI_ALM+" + mSL + " WHERE COD1_ART='" + SqlTexto(sCodArt) + "' AND COD_ALM='" + SqlTexto(sSucursalRef) + "';");


                                string sSQLtmp = dataBase.ConnectionString;

                                // The date goes to the costing call as the SQL literal Formatos
                                // builds, not as a DateTime.
                                string mFechaUCP = Formatos.GenerarFecha(fecha, bProvInt);
                                NoGlobal = false;

                                // Both costing calls get the connection string rather than the
                                // open connection, and they run after this line's cost entry and
                                // stock update are in place. NoGlobal is reset before each line
                                // because AplicarSalidasNET takes it by reference.
                                Costos.CalCostoPromedioNET(sCodArt, sSQLtmp, mFechaUCP);
                                Costos.AplicarSalidasNET(sSucursalRef, sCodArt, sSQLtmp, ref NoGlobal);
                            }
                        }

                    }
                    // Replaces the provisional row count with the number of lines actually
                    // written: 5 grid rows with 1 skipped turn NUM_REN from 5 into 4.
                    dataBase.ExecuteCommand("UPDATE tblGralAlmacen SET NUM_REN=" + sRenglon + " WHERE REF_MOV='" + sRefMov + "' AND FOL_GRL='" + RefAlmacen + "';");
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                }
            }
            System.Windows.Forms.Cursor.Current = Cursors.Default;

        }

        /// <summary>
        /// Writes an outgoing movement out of CodAlm under concept sCodCon, with the same folio,
        /// header and line sequence as ExecuteEntrada. Quantities are taken as absolute values, so
        /// -4 and 4 both take out 4. Every cost entry is typed SALM, and no COS_UCO values are
        /// recomputed. The average-cost exit call and the stock decrease run only when the concept
        /// exists in tblConceptos, which sets sFacturacion to 2.
        /// </summary>
        public void ExecuteSalida(string codUser, string AppPath, System.DateTime fecha, System.Array ArraydataGrid, string CodAlm, string sCodCon)
        {
            this.ArrayDataGrid = ArraydataGrid;
            int mNumMov = 0;
            string addMov = "";
            string sRefMov = null;
            string RefAlmacen = null;
            string sTipMov = null;
            byte bProvInt = 0;
            string sTransRef = null;
            string sSucRef = "";
            System.DateTime dHora;
            int sRenglon = 0;
            int mIndiceMov = 0;
            short mNumRow = 0;
            short mRepeticiones = 0;
            string sCodArt = "";
            decimal mCantidad = 0m;
            decimal mPrecio = 0m;
            decimal mReqUCP = 0m;
            decimal mPrecioLocal = 0m;
            decimal mFactor = 0m;
            decimal mSL = 0m;
            string sRefTmp = null;
            string sSucursalRef = "";
            string sSaldoAlm = null;
            decimal mCosto = 0m;
            bool GenerarTemporal = false;
            bool ActualizarFolio = false;

            byte sFacturacion = 3;
            short mCodMon = 0;
            string sUnidad;
            decimal dTipCam1 = 0m;
            short sCodMonEnt = 1;

            dHora = System.DateTime.Now.ToLocalTime();
            mIndiceMov = this.ArrayDataGrid.GetLength(1);

            if (mIndiceMov == 0) {
                return;
            }
            System.Windows.Forms.Cursor.Current = Cursors.AppStarting;

            DataBase dataBase = new DataBase(AppPath, companyId, conexionDelfinEmpresas);
            System.Data.Common.DbConnection sqlConnection = dataBase.CreateDBConnection();
            sqlConnection.Open();

            System.Data.Common.DbDataReader reader = null;
            System.Data.Common.DbDataReader rstGAlm = null;

            PS_FuncionesVB.clsCostos Costos = new PS_FuncionesVB.clsCostos();

            sRefTmp = sCodCon;

            reader = dataBase.ExecuteReader("SELECT TIP_CAM FROM tblMonedas WHERE COD_MON=1;", sqlConnection);

            if (reader.HasRows)
            {
                reader.Read();
                dTipCam1 = System.Convert.ToDecimal(reader["TIP_CAM"]);
            }
            reader.Close();

            reader = dataBase.ExecuteReader("SELECT TIP_MOV FROM tblConceptos WHERE COD_CON='" + SqlTexto(sCodCon) + "';", sqlConnection);

            if (reader.HasRows)
            {
                reader.Read();
                sTipMov = reader["TIP_MOV"].ToString();
                // 2 is the only value the switch in the line loop acts on. With an unknown concept
                // it stays 3 and stock is left unchanged.
                sFacturacion = 2;
            }
            reader.Close();


            
            byte sbytTipoMov = 2;
            decimal Cantidad_Total = CantidadTotal();
            // The header's SUM_CAN is the absolute value of the signed sum: rows of -3 and -4 give
            // 7.
            Cantidad_Total = System.Math.Abs(Cantidad_Total);

            decimal Costo_Total = CostoTotal();

            mRepeticiones = 1;
  
            sTransRef = "";
            sSucRef = "";

            mNumRow = 1;

            for (; mNumRow <= mRepeticiones; mNumRow++) {
                sSucursalRef = CodAlm;
                sSaldoAlm = "";


                bProvInt = dataBase.ProviderNumber;
                addMov = "";

                GenerarTemporal = false;
                // Same reservation as for entries, keyed by sCodCon and the concept's TIP_MOV.
                while (!GenerarTemporal) {
                    ActualizarFolio = false;
                    sRefMov = FunctionStatic.GeneraFolio(ActualizarFolio, sCodCon, AppPath, companyId, conexionDelfinEmpresas);
                    RefAlmacen = FunctionStatic.RegresaFolioGrl(ActualizarFolio, sTipMov, AppPath, companyId, conexionDelfinEmpresas);
                        rstGAlm = dataBase.ExecuteReader("SELECT REF_MOV FROM tblGralAlmacen WHERE REF_MOV='" + sRefMov + "' AND FOL_GRL='" + RefAlmacen + "';", sqlConnection);
                    if (!rstGAlm.HasRows) {
                        DateTime dHoy;
                        dHoy = DateTime.Today;

                        addMov = "INSERT INTO tblGralAlmacen (REF_MOV,FEC_MOV,COD_ALM,ALM_REF,COD_CON,HORA_MOV,COD_MON,TIP_CAM,NUM_REN,SUM_CAN,COS_TOT,COD_STS,CON_GRL,FOL_GRL,CON_CEP,FEC_REG,REF_ADI,REF_TRA,COD_USU,SUC_REF,CONTAB,ENVIADO,USU_AUT) VALUES ('" + sRefMov + "'," + Formatos.GenerarFecha(fecha, bProvInt) + ",'" + SqlTexto(sSucursalRef) + "','" + SqlTexto(sSaldoAlm) + "','" + SqlTexto(sCodCon) + "'," + Formatos.GenerarHora(dHora, bProvInt) + ", " + (short)sCodMonEnt + " ," + dTipCam1 + "," + mIndiceMov + "," + Cantidad_Total + "," + Costo_Total + ",1,'" + sTipMov + "','" + RefAlmacen + "','" + SqlTexto(sRefTmp) + "'," + Formatos.GenerarFecha(dHoy, bProvInt) + ",'','" + sTransRef + "','" + SqlTexto(codUser) + "','" + sSucRef + "',0,0,'" + SqlTexto(codUser) + "');";

                            try {
                            dataBase.ExecuteCommand(addMov);
                            GenerarTemporal = true;
                            } catch {
                                GenerarTemporal = false;
                                // The rethrow happens before the try around the line loop, so it
                                // reaches the caller rather than the message box.
                                if (!FolioOcupado(dataBase, sRefMov))
                                    throw;
                            }
                        }
                        rstGAlm.Close();
                        if (!GenerarTemporal) {
                            FunctionStatic.GeneraFolio(true, sCodCon, AppPath, companyId, conexionDelfinEmpresas);
                            FunctionStatic.RegresaFolioGrl(true, sTipMov, AppPath, companyId, conexionDelfinEmpresas);
                        }
                }

                ActualizarFolio = true;

                // Advancing here consumes the pair even if every grid row is later skipped.
                FunctionStatic.GeneraFolio(ActualizarFolio, sCodCon, AppPath, companyId, conexionDelfinEmpresas);
                FunctionStatic.RegresaFolioGrl(ActualizarFolio, sTipMov, AppPath, companyId, conexionDelfinEmpresas);
                rstGAlm = dataBase.ExecuteReader("SELECT NUM_MOV FROM tblGralAlmacen WHERE REF_MOV='" + sRefMov + "';", sqlConnection);

                if (rstGAlm.HasRows) { 
                    rstGAlm.Read();
                    mNumMov = System.Convert.ToInt32(rstGAlm["NUM_MOV"]);
                }
                rstGAlm.Close();

                sRenglon = 0;

                try {

                    mIndiceMov = 0;
                    for (; mIndiceMov < this.ArrayDataGrid.GetLength(1); mIndiceMov++)
                    {
                        sCodArt = this.ArrayDataGrid.GetValue(2, mIndiceMov).ToString();
                        mCantidad = Convert.ToDecimal(this.ArrayDataGrid.GetValue(1, mIndiceMov));
                        // Taking the absolute value before the > 0 test lets negative quantities
                        // become lines with positive amounts.
                        mCantidad = System.Math.Abs(mCantidad);
                        sUnidad = this.ArrayDataGrid.GetValue(4, mIndiceMov).ToString();
                        mPrecio = Convert.ToDecimal(this.ArrayDataGrid.GetValue(5, mIndiceMov));


                    if (mCantidad > 0 && sCodArt.Length > 0)
                    {
                        sRenglon++;
                        rstGAlm = dataBase.ExecuteReader("SELECT (tblCatArticulos.COD1_ART) AS COD1_ART,EQV_UND,(tblCatArticulos.COD_MON) AS COD_MON,TIP_CAM FROM (tblCatArticulos INNER JOIN tblMonedas ON tblCatArticulos.COD_MON=tblMonedas.COD_MON) INNER JOIN tblUndCosPreArt ON tblCatArticulos.COD1_ART=tblUndCosPreArt.COD1_ART WHERE ((tblCatArticulos.COD1_ART='" + SqlTexto(sCodArt) + "') AND COD_UND='" + SqlTexto(sUnidad) + "');", sqlConnection);
                        if (rstGAlm.HasRows)
                        {
                            rstGAlm.Read();
                            sCodArt = rstGAlm["COD1_ART"].ToString();
                            mCodMon = System.Convert.ToInt16(rstGAlm["COD_MON"]);
                            mReqUCP = Convert.ToDecimal(rstGAlm["TIP_CAM"]);
                            mFactor = Convert.ToDecimal(rstGAlm["EQV_UND"]);
                        }
                        rstGAlm.Close();


                        // Same conversion as for entries. mPrecioLocal only reaches the cost
                        // entry, while the line keeps mPrecio.
                        if (mCodMon == sCodMonEnt)
                        {
                            mPrecioLocal = mPrecio;
                        }
                        else if (mCodMon > 1)
                        {
                            mPrecioLocal = ((mPrecio * dTipCam1) / mReqUCP);
                        }
                        else if (mCodMon < sCodMonEnt)
                        {
                            mPrecioLocal = (mPrecio * dTipCam1);
                        }


                        // Same line layout as an entry, with the absolute quantity in CAN_REN.
                        addMov = "INSERT INTO tblRenAlmacen (NUM_MOV,REF_MOV,COD_ALM,ALM_REF,COD1_ART,CAN_REN,COD_UND,COS_UNI,COD_USU,FOL_GRL,EQV_UND,SUC_REF,TC_ART,NUM_LOT,FEC_CAD,NUM_PEDIM,FEC_PEDIM) VALUES (" + mNumMov + ",'" + sRefMov + "','" + SqlTexto(sSucursalRef) + "','" + SqlTexto(sSaldoAlm) + "','" + SqlTexto(sCodArt) + "'," + mCantidad + ",'" + SqlTexto(sUnidad) + "'," + mPrecio + ",'" + SqlTexto(codUser) + "','" + RefAlmacen + "'," + mFactor + ",'" + sSucRef + "'," + mReqUCP + ",'','1800-01-01',''," + Formatos.GenerarFecha(fecha, bProvInt) + ");";
                        dataBase.ExecuteCommand(addMov);

                        mSL = mCantidad * mFactor;

                        sTipMov = "";
                        if (sbytTipoMov == 1)
                        {
                            sTipMov = "EALM";
                        }
                        else
                        {
                            sTipMov = "SALM";
                        }

                        addMov = "INSERT INTO tblCostos (REF_MOV,FEC_MOV,COD1_ART,CAN_ART,COS_UNI,SAL_ART,EXI_ART,COD_MON,TIP_CAM,TIP_MOV,COD_ALM,COD_UND,EQV_UND,NUM_LOT,FEC_CAD,NUM_PEDIM,FEC_PEDIM) VALUES ('" + sRefMov + "'," + Formatos.GenerarFecha(fecha, bProvInt) + ",'" + SqlTexto(sCodArt) + "'," + mSL + "," + mPrecioLocal + ",0," + mSL + "," + mCodMon + "," + mReqUCP + ",'" + sTipMov + "','" + SqlTexto(sSucursalRef) + "','" + SqlTexto(sUnidad) + "'," + mFactor + ",'','1800-01-01',''," + Formatos.GenerarFecha(fecha, bProvInt) + ");";
                        dataBase.ExecuteCommand(addMov);

                        string sSQLtmp = dataBase.ConnectionString;
                        // Only case 2 acts. SalidaPromedioNET gets this movement's folio and runs
                        // after the cost entry is written and before stock is reduced.
                        switch (sFacturacion)
                        {
                            case  2:

                                Costos.SalidaPromedioNET(sSucursalRef, sRefMov, ref mCosto, sCodArt, sSQLtmp);

                                // Subtracts the stock-unit quantity from the article's total and
                                // from its row for CodAlm. As with entries, a missing warehouse
                                // row is left unchanged.
                                dataBase.ExecuteCommand("UPDATE tblCatArticulos SET EXI_ACT=EXI_ACT-" + mSL + " WHERE COD1_ART='" + SqlTexto(sCodArt) + "';");
                                dataBase.ExecuteCommand("UPDATE tblExiPorAlmacen SET EXI_ALM=EXI_ALM-" + mSL + " WHERE COD1_ART='" + SqlTexto(sCodArt) + "' AND COD_ALM='" + SqlTexto(sSucursalRef) + "';");

                                break;
                        }
                    }

                    }
                    // As for entries, NUM_REN ends as the number of rows written.
                    dataBase.ExecuteCommand("UPDATE tblGralAlmacen SET NUM_REN=" + sRenglon + " WHERE REF_MOV='" + sRefMov + "' AND FOL_GRL='" + RefAlmacen + "';");
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                }
            }
            System.Windows.Forms.Cursor.Current = Cursors.Default;

        }

        /// <summary>
        /// Moves the grid's articles from codAlmSalida to codAlmEntrada as two movements: a TALM
        /// exit from the source and an RMER entry into the target, each with its own folio pair,
        /// header and lines. Both passes take the price from grid column 10. The entry pass
        /// recomputes COS_UCO and raises stock like ExecuteEntrada, and the exit pass lowers stock
        /// like ExecuteSalida. Quantities are not made absolute here, so negative rows are skipped
        /// in both passes.
        /// </summary>
        public void TraspasoAlmacen(string codUser, string AppPath, System.DateTime fecha, System.Array ArraydataGrid, string codAlmEntrada, string codAlmSalida)
        {
            this.ArrayDataGrid = ArraydataGrid;
            int mNumMov = 0;
            string addMov = "";
            string sRefMov = null;
            string RefAlmacen = null;
            string sTipMov = null;
            byte bProvInt = 0;
            string sTransRef = null;
            string sSucRef = "";
            System.DateTime dHora;
            int sRenglon = 0;
            int mIndiceMov = 0;
            string sCodArt = "";
            decimal mCantidad = 0m;
            decimal mPrecio = 0m;
            decimal mPrecioLocal = 0m;
            decimal mReqUCP = 0m;
            decimal mFactor = 0m;
            decimal mSL = 0m;
            decimal mCostoSalida = 0m;
            string sRefTmp = null;
            string sSucursalRef = "";
            string sSaldoAlm = null;
            decimal mCosto = 0m;
            bool GenerarTemporal = false;
            bool ActualizarFolio = false;

            byte sFacturacion = 3;
            short mCodMon = 0;
            string sUnidad;
            decimal dTipCam1 = 0m;
            bool NoGlobal = false;
            short sCodMonEnt = 1;

            dHora = System.DateTime.Now.ToLocalTime();
            mIndiceMov = this.ArrayDataGrid.GetLength(1);

            if (mIndiceMov == 0) {
                return;
            }
            System.Windows.Forms.Cursor.Current = Cursors.AppStarting;

            DataBase dataBase = new DataBase(AppPath, companyId, conexionDelfinEmpresas);
            System.Data.Common.DbConnection sqlConnection = dataBase.CreateDBConnection();
            sqlConnection.Open();

            System.Data.Common.DbDataReader reader = null;
            System.Data.Common.DbDataReader rstGAlm = null;
            System.Data.DataSet sqlGeneral = null;

            PS_FuncionesVB.clsCostos Costos = new PS_FuncionesVB.clsCostos();

            // sRefTmp is the folio series and the header's COD_CON, and sCodCon goes into CON_CEP.
            // Both start as TALM and become RMER in the second pass.
            sRefTmp = "TALM";
            String sCodCon = sRefTmp;

            reader = dataBase.ExecuteReader("SELECT TIP_CAM FROM tblMonedas WHERE COD_MON=1;", sqlConnection);

            if (reader.HasRows)
            {
                reader.Read();
                dTipCam1 = System.Convert.ToDecimal(reader["TIP_CAM"]);
            }
            reader.Close();

            // Only the TALM concept is looked up. Its TIP_MOV serves the exit pass, and the entry
            // pass sets EALM itself.
            reader = dataBase.ExecuteReader("SELECT TIP_MOV FROM tblConceptos WHERE COD_CON='" + sCodCon + "';", sqlConnection);

            if (reader.HasRows)
            {
                reader.Read();
                sTipMov = reader["TIP_MOV"].ToString();
                sFacturacion = 2;
            }
            reader.Close();


            byte sbytTipoMov = 2;
            decimal Cantidad_Total = CantidadTotal();


            decimal Costo_Total = CostoTotal();

            // Pass 1 is the exit and pass 2 the entry; each writes its own header and lines.
            short TodosVariac = 2;

            sTransRef = "";
            sSucRef = "";

            short i2 = 1;
            for (; i2 <= TodosVariac; i2++) {
                sSucursalRef = codAlmEntrada;
                sSaldoAlm = "";
                bProvInt = System.Convert.ToByte(dataBase.ProviderNumber);

                // Pass 1 writes from the source with the target in ALM_REF, and pass 2 swaps them.
                // sFacturacion and sbytTipoMov are set per pass because they select the stock
                // direction and the cost entry type. sTipMov has to be set again for pass 2
                // because pass 1's line loop reuses it for its cost entries.
                if (i2 == 1) {
                    sFacturacion = 2;
                    sbytTipoMov = 2;
                    sSucursalRef = codAlmSalida;
                    sSaldoAlm = codAlmEntrada;
                } else if (i2 == 2) {
                    sRefTmp = "RMER";
                    sTipMov = "EALM";
                    sCodCon = "RMER";
                    sSucursalRef = codAlmEntrada;
                    sSaldoAlm = codAlmSalida;
                    sFacturacion = 1;
                    sbytTipoMov = 1;
                    bProvInt = dataBase.ProviderNumber;
                }

                addMov = "";

                GenerarTemporal = false;
                while (!GenerarTemporal) {
                    ActualizarFolio = false;
                    // Folios come from the series named by sRefTmp, so each pass draws from its
                    // own series.
                    sRefMov = FunctionStatic.GeneraFolio(ActualizarFolio, sRefTmp, AppPath, companyId, conexionDelfinEmpresas);
                    RefAlmacen = FunctionStatic.RegresaFolioGrl(ActualizarFolio, sTipMov, AppPath, companyId, conexionDelfinEmpresas);
                    rstGAlm = dataBase.ExecuteReader("SELECT REF_MOV FROM tblGralAlmacen WHERE REF_MOV='" + sRefMov + "' AND FOL_GRL='" + RefAlmacen + "';", sqlConnection);
                    if (!rstGAlm.HasRows) {
                        DateTime dHoy;
                        dHoy = DateTime.Today;

                        // COD_CON takes sRefTmp and CON_CEP takes sCodCon. REF_TRA is empty in
                        // pass 1 and holds the pass 1 folio in pass 2.
                        addMov = "INSERT INTO tblGralAlmacen (REF_MOV,FEC_MOV,COD_ALM,ALM_REF,COD_CON,HORA_MOV,COD_MON,TIP_CAM,NUM_REN,SUM_CAN,COS_TOT,COD_STS,CON_GRL,FOL_GRL,CON_CEP,FEC_REG,REF_ADI,REF_TRA,COD_USU,SUC_REF,CONTAB,ENVIADO,USU_AUT) VALUES ('" + sRefMov + "'," + Formatos.GenerarFecha(fecha, bProvInt) + ",'" + SqlTexto(sSucursalRef) + "','" + SqlTexto(sSaldoAlm) + "','" + sRefTmp + "'," + Formatos.GenerarHora(dHora, bProvInt) + ", " + (short)sCodMonEnt + " ," + dTipCam1 + "," + mIndiceMov + "," + Cantidad_Total + "," + Costo_Total + ",1,'" + sTipMov + "','" + RefAlmacen + "','" + sCodCon + "'," + Formatos.GenerarFecha(dHoy, bProvInt) + ",'','" + sTransRef + "','" + SqlTexto(codUser) + "','" + sSucRef + "',0,0,'" + SqlTexto(codUser) + "');";

                        try {
                            dataBase.ExecuteCommand(addMov);
                            GenerarTemporal = true;
                        } catch {
                            GenerarTemporal = false;
                            // Only a folio that is taken is tried again, with the next one; any
                            // other failure would come back on every round.
                            if (!FolioOcupado(dataBase, sRefMov))
                                throw;
                        }
                    }
                    rstGAlm.Close();
                    // Links the two headers. Pass 1 keeps its folio in sTransRef, pass 2's header
                    // is inserted with that folio in REF_TRA, and the TALM header's REF_TRA is
                    // then set to the RMER folio, so each header names the other. sRefTmp is TALM
                    // only in pass 1 and RMER only in pass 2, so each test matches one pass.
                    if (GenerarTemporal) {
                        if (sRefTmp == "TALM") {
                            sTransRef = sRefMov;
                        }
                        if (sRefTmp == "RMER" && i2 == 2) {
                            dataBase.ExecuteCommand("UPDATE tblGralAlmacen SET REF_TRA='" + sRefMov + "' WHERE REF_MOV='" + sTransRef + "' AND COD_CON='TALM';");
                        }
                    }
                    if (!GenerarTemporal) {
                        FunctionStatic.GeneraFolio(true, sRefTmp, AppPath, companyId, conexionDelfinEmpresas);
                        FunctionStatic.RegresaFolioGrl(true, sTipMov, AppPath, companyId, conexionDelfinEmpresas);
                    }
                }

                ActualizarFolio = true;

                FunctionStatic.GeneraFolio(ActualizarFolio, sRefTmp, AppPath, companyId, conexionDelfinEmpresas);
                FunctionStatic.RegresaFolioGrl(ActualizarFolio, sTipMov, AppPath, companyId, conexionDelfinEmpresas);
                rstGAlm = dataBase.ExecuteReader("SELECT NUM_MOV FROM tblGralAlmacen WHERE REF_MOV='" + sRefMov + "';", sqlConnection);

                if (rstGAlm.HasRows) {
                    rstGAlm.Read();
                    // GetInt32 expects NUM_MOV to come back as a 32-bit integer, whereas the other
                    // movement methods convert it with Convert.ToInt32.
                    mNumMov = rstGAlm.GetInt32(0);
                }
                rstGAlm.Close();

                sRenglon = 0;

                try {

                    mIndiceMov = 0;
                    for (; mIndiceMov < this.ArrayDataGrid.GetLength(1); mIndiceMov++)
                    {
                        sCodArt = this.ArrayDataGrid.GetValue(2, mIndiceMov).ToString();
                        mCantidad = Convert.ToDecimal(this.ArrayDataGrid.GetValue(1, mIndiceMov));
                        sUnidad = this.ArrayDataGrid.GetValue(4, mIndiceMov).ToString();
                        // Column 10 supplies the price in both passes, the same column CostoTotal
                        // uses for the header's COS_TOT.
                        mPrecio = Convert.ToDecimal(this.ArrayDataGrid.GetValue(10, mIndiceMov));

                        if (mCantidad > 0 && sCodArt.Length > 0)
                        {
                            sRenglon++;
                            rstGAlm = dataBase.ExecuteReader("SELECT (tblCatArticulos.COD1_ART) AS COD1_ART,EQV_UND,(tblCatArticulos.COD_MON) AS COD_MON,TIP_CAM FROM (tblCatArticulos INNER JOIN tblMonedas ON tblCatArticulos.COD_MON=tblMonedas.COD_MON) INNER JOIN tblUndCosPreArt ON tblCatArticulos.COD1_ART=tblUndCosPreArt.COD1_ART WHERE ((tblCatArticulos.COD1_ART='" + SqlTexto(sCodArt) + "') AND COD_UND='" + SqlTexto(sUnidad) + "');", sqlConnection);
                            if (rstGAlm.HasRows)
                            {
                                rstGAlm.Read();
                                sCodArt = rstGAlm["COD1_ART"].ToString();
                                mCodMon = System.Convert.ToInt16(rstGAlm["COD_MON"]);
                                mReqUCP = Convert.ToDecimal(rstGAlm["TIP_CAM"]);
                                mFactor = Convert.ToDecimal(rstGAlm["EQV_UND"]);
                            }
                            rstGAlm.Close();

                            if (mCodMon == sCodMonEnt)
                            {
                                mPrecioLocal = mPrecio;
                            }
                            else if (mCodMon > 1)
                            {
                                mPrecioLocal = ((mPrecio * dTipCam1) / mReqUCP);
                            }
                            else if (mCodMon < sCodMonEnt)
                            {
                                mPrecioLocal = (mPrecio * dTipCam1);
                            }


                            // Only pass 2 has sFacturacion 1, so only the entry into codAlmEntrada
                            // rewrites COS_UCO and FEC_UCO.
                            if (sFacturacion == 1)
                            {
                                sqlGeneral = dataBase.FillDataset("SELECT COD1_ART,EQV_UND,COD_UND FROM tblUndCosPreArt WHERE COD1_ART='" + SqlTexto(sCodArt) + "';");

                                foreach (DataRow rsGeneral in sqlGeneral.Tables[0].Rows)
                                {
                                    if (Convert.ToDecimal(rsGeneral["EQV_UND"]) == 1)
                                    {
                                        mCosto = (mPrecioLocal / mFactor);
                                    }
                                    else if (Convert.ToDecimal(rsGeneral["EQV_UND"]) == mFactor)
                                    {
                                        mCosto = mPrecioLocal;
                                    }
                                    else
                                    {
                                        mCosto = mPrecioLocal * (Convert.ToDecimal(rsGeneral["EQV_UND"]) / mFactor);
                                    }

                                    dataBase.ExecuteCommand("UPDATE tblUndCosPreArt SET COS_UCO=" + mCosto + " WHERE (COD1_ART='" + SqlTexto(sCodArt) + "' AND COD_UND='" + SqlTexto(rsGeneral["COD_UND"]) + "');");
                                    dataBase.ExecuteCommand("UPDATE tblCatArticulos SET FEC_UCO=" + Formatos.GenerarFecha(fecha, bProvInt) + " WHERE COD1_ART='" + SqlTexto(sCodArt) + "';");
                                }
                            }
                            addMov = "INSERT INTO tblRenAlmacen (NUM_MOV,REF_MOV,COD_ALM,ALM_REF,COD1_ART,CAN_REN,COD_UND,COS_UNI,COD_USU,FOL_GRL,EQV_UND,SUC_REF,TC_ART,NUM_LOT,FEC_CAD,NUM_PEDIM,FEC_PEDIM) VALUES (" + mNumMov + ",'" + sRefMov + "','" + SqlTexto(sSucursalRef) + "','" + SqlTexto(sSaldoAlm) + "','" + SqlTexto(sCodArt) + "'," + mCantidad + ",'" + SqlTexto(sUnidad) + "'," + mPrecio + ",'" + SqlTexto(codUser) + "','" + RefAlmacen + "'," + mFactor + ",'" + sSucRef + "'," + mReqUCP + ",'','1800-01-01',''," + Formatos.GenerarFecha(fecha, bProvInt) + ");";
                            dataBase.ExecuteCommand(addMov);

                            mSL = mCantidad * mFactor;

                            sTipMov = "";
                            if (sbytTipoMov == 1)
                            {
                                sTipMov = "EALM";
                            }
                            else
                            {
                                sTipMov = "SALM";
                            }

                            addMov = "INSERT INTO tblCostos (REF_MOV,FEC_MOV,COD1_ART,CAN_ART,COS_UNI,SAL_ART,EXI_ART,COD_MON,TIP_CAM,TIP_MOV,COD_ALM,COD_UND,EQV_UND,NUM_LOT,FEC_CAD,NUM_PEDIM,FEC_PEDIM) VALUES ('" + sRefMov + "'," + Formatos.GenerarFecha(fecha, bProvInt) + ",'" + SqlTexto(sCodArt) + "'," + mSL + "," + mPrecioLocal + ",0," + mSL + "," + mCodMon + "," + mReqUCP + ",'" + sTipMov + "','" + SqlTexto(sSucursalRef) + "','" + SqlTexto(sUnidad) + "'," + mFactor + ",'','1800-01-01',''," + Formatos.GenerarFecha(fecha, bProvInt) + ");";
                            dataBase.ExecuteCommand(addMov);

                            string sSQLtmp = dataBase.ConnectionString;
                            // Case 1 is pass 2: stock rises in codAlmEntrada and the average-cost
                            // calls rerun. Case 2 is pass 1: the average-cost exit runs for the
                            // TALM folio and stock falls in codAlmSalida.
                            switch (sFacturacion)
                            {
                                case  1:
                                    dataBase.ExecuteCommand("UPDATE tblCatArticulos SET EXI_ACT=EXI_ACT+" + mSL + " WHERE COD1_ART='" + SqlTexto(sCodArt) + "';");
                                    dataBase.ExecuteCommand("UPDATE tblExiPorAlmacen SET EXI_ALM=EXI_ALM+" + mSL + " WHERE COD1_ART='" + SqlTexto(sCodArt) + "' AND COD_ALM='" + SqlTexto(sSucursalRef) + "';");

                                    PS_FuncionesVB.clsArticulos mInventario1 = new PS_FuncionesVB.clsArticulos();

                                    NoGlobal = false;
                                    string mFechaUCP = Formatos.GenerarFecha(fecha, bProvInt);
                                    Costos.CalCostoPromedioNET(sCodArt, sSQLtmp, mFechaUCP);
                                    Costos.AplicarSalidasNET(sSucursalRef, sCodArt, sSQLtmp, ref NoGlobal);
                                    break;

                                case  2:
                                    Costos.SalidaPromedioNET(sSucursalRef, sRefMov, ref mCostoSalida, sCodArt, sSQLtmp);

                                    dataBase.ExecuteCommand("UPDATE tblCatArticulos SET EXI_ACT=EXI_ACT-" + mSL + " WHERE COD1_ART='" + SqlTexto(sCodArt) + "';");
                                    dataBase.ExecuteCommand("UPDATE tblExiPorAlmacen SET EXI_ALM=EXI_ALM-" + mSL + " WHERE COD1_ART='" + SqlTexto(sCodArt) + "' AND COD_ALM='" + SqlTexto(sSucursalRef) + "';");
                                    break;
                            }
                        }

                    }
                    // Each pass updates its own header, since sRefMov and RefAlmacen are
                    // reassigned per pass. An error in pass 1's lines is shown, and pass 2 still
                    // runs.
                    dataBase.ExecuteCommand("UPDATE tblGralAlmacen SET NUM_REN=" + sRenglon + " WHERE REF_MOV='" + sRefMov + "' AND FOL_GRL='" + RefAlmacen + "';");
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                }
            }
            System.Windows.Forms.Cursor.Current = Cursors.Default;

        }

        /// <summary>
        /// Sums the absolute quantity times the column 10 price over every grid row, including rows
        /// the line loop will skip. Example: quantities -2 and 3 with prices 5 and 4 give 10 + 12 =
        /// 22. Only the arithmetic sits inside the try, so decimal overflow is what it catches; a
        /// cell Convert.ToDecimal cannot read throws out of the method.
        /// </summary>
        private decimal CostoTotal()
        {
            short i = 0;
            decimal sCT = 0m;
            decimal mPrecio = 0m;
            decimal mCosto_Total = 0m;

            for (i = 0; i <= (this.ArrayDataGrid.GetLength(1) - 1); i++)
            {
                sCT = Convert.ToDecimal(this.ArrayDataGrid.GetValue(1, i));
                sCT = System.Math.Abs(sCT);
                mPrecio = Convert.ToDecimal(this.ArrayDataGrid.GetValue(10, i));

                try
                {
                    mCosto_Total = mCosto_Total + (sCT * mPrecio);
                }
                catch
                {
                    System.Windows.Forms.MessageBox.Show("Error en Cálculo. Las cifras exceden el límite permitido para la operación", "Cálculos", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    // After an overflow, the row's quantity cell is rewritten as the text 1.0000
                    // and the row is left out of the total. A line loop that runs afterwards reads
                    // the new value.
                    this.ArrayDataGrid.SetValue("1.0000", 1, i);
                }

            }   //Fin del Ciclo

            return mCosto_Total;

        }

        /// <summary>
        /// Adds column 1 with its sign over every grid row, skipped rows included: 3 and -1 give 2.
        /// All three movement methods call it before CostoTotal, so it reads quantities before any
        /// overflow rewrite there.
        /// </summary>
        private decimal CantidadTotal()
        {
            short i = 0;
            decimal sCT = 0;
            decimal sCantidad_Total = 0;

            for (i = 0; i <= (this.ArrayDataGrid.GetLength(1) - 1); i++)
            {
                System.Convert.ToDecimal(this.ArrayDataGrid.GetValue(1, i).ToString());

                try
                {
                    sCT = System.Convert.ToDecimal(this.ArrayDataGrid.GetValue(1, i));
                    sCantidad_Total = sCantidad_Total + sCT;
                }
                catch
                {
                    System.Windows.Forms.MessageBox.Show("Error en Cálculo. Las cifras exceden el límite permitido para la operación", "Cálculos", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    // Same overflow handling as CostoTotal: the cell becomes 1.0000 and this row
                    // adds nothing to the sum.
                    this.ArrayDataGrid.SetValue("1.0000", 1, i);
                }

            }   //Fin del Ciclo

            return sCantidad_Total;
        }

        // Obtiene todos los almacenes condicionados por tipo
        public List<Almacen> GetAlmacenes(TypeAlmacen tipoAlmacen)
        {
            // Filters on COD_TIP with the enum converted to a byte. No match gives an empty list,
            // never null.
            List<Almacen> almacenes = new List<Almacen>();
            Almacen almacen = null;
            DataBase baseDatos = new DataBase(appPath, companyId, conexionDelfinEmpresas);
            System.Data.Common.DbConnection conn = baseDatos.CreateDBConnection();
            conn.Open();
            System.Data.Common.DbDataReader reader = baseDatos.ExecuteReader("SELECT COD_ALM, DES_ALM, COD_TIP, COD_SUCU, SIN_EXIST FROM tblCatAlmacenes WHERE COD_TIP =" + Convert.ToByte(tipoAlmacen) + " ;", conn);
            while (reader.Read())
            {
                almacen = new Almacen();
                almacen.Codigo = reader["COD_ALM"].ToString();
                almacen.Descripcion = reader["DES_ALM"].ToString();
                almacen.Tipo = Convert.ToByte(reader["COD_TIP"]);
                almacen.Sucursal = reader["COD_SUCU"].ToString();
                almacen.SinExistencia = Convert.ToByte(reader["SIN_EXIST"]);
                almacenes.Add(almacen);
            }
            reader.Close();
            conn.Close();
            return almacenes;
        }

        // Obtiene un almacen por el codigo
        public Almacen GetAlmacen(string codigo)
        {
            // Never returns null. An unknown code yields an Almacen with empty texts and zero Tipo
            // and SinExistencia, so an empty Codigo is how a miss shows.
            Almacen almacen = null;
            almacen = new Almacen();
            DataBase baseDatos = new DataBase(appPath, companyId, conexionDelfinEmpresas);
            System.Data.Common.DbConnection conn = baseDatos.CreateDBConnection();
            conn.Open();
            System.Data.Common.DbDataReader reader = baseDatos.ExecuteReader("SELECT COD_ALM, DES_ALM, COD_TIP, COD_SUCU, SIN_EXIST FROM tblCatAlmacenes WHERE COD_ALM='" + SqlTexto(codigo) + "';", conn);
            if (reader.Read())
            {
                almacen.Codigo = reader["COD_ALM"].ToString();
                almacen.Descripcion = reader["DES_ALM"].ToString();
                almacen.Tipo = Convert.ToByte(reader["COD_TIP"]);
                almacen.Sucursal = reader["COD_SUCU"].ToString();
                almacen.SinExistencia = Convert.ToByte(reader["SIN_EXIST"]);
            }
            else
            {
                almacen.Codigo = "";
                almacen.Descripcion = "";
                almacen.Tipo = 0;
                almacen.Sucursal = "";
                almacen.SinExistencia = 0;
            }
            reader.Close();
            conn.Close();
            return almacen;
        }

        /// <summary>
        /// Obtiene una Unidad por codigo
        /// </summary>
        public Unidad GetUnidad(string codigo)
        {
            // Returns null when the code is not in tblCatUnidades. If several rows match, the last
            // one read wins.
            Unidad unidad = null;
            DataBase baseDatos = new DataBase(appPath, companyId, conexionDelfinEmpresas);
            System.Data.Common.DbConnection conn = baseDatos.CreateDBConnection();
            conn.Open();
            System.Data.Common.DbDataReader reader = baseDatos.ExecuteReader("SELECT COD_UND, DES_UND, ENT_UND FROM tblCatUnidades WHERE COD_UND='" + SqlTexto(codigo) + "';", conn);
            while (reader.Read())
            {
                unidad = new Unidad();
                unidad.Codigo = reader["COD_UND"].ToString();
                unidad.Descripcion = reader["DES_UND"].ToString();
                unidad.PermiteSoloEnteros = Convert.ToByte(reader["ENT_UND"]);
            }
            reader.Close();
            conn.Close();
            return unidad;
        }

        /// <summary>
        /// Obtiene las unidades por codigo de articulo
        /// </summary>
        public List<Unidad> GetUnidades(string codigo1Articulo)
        {
            List<Unidad> unidades = new List<Unidad>();
            DataBase baseDatos = new DataBase(appPath, companyId, conexionDelfinEmpresas);
            System.Data.Common.DbConnection conn = baseDatos.CreateDBConnection();
            conn.Open();
            // For each unit code linked to the article, GetUnidad opens a second connection while
            // this reader is still open. Codes missing from tblCatUnidades are left out of the
            // list.
            System.Data.Common.DbDataReader reader = baseDatos.ExecuteReader("SELECT COD_UND FROM tblUndCosPreArt WHERE COD1_ART='" + SqlTexto(codigo1Articulo) + "';", conn);
            while (reader.Read())
            {
                Unidad unidad = this.GetUnidad(reader["COD_UND"].ToString());
                if (unidad != null)
                {
                    unidades.Add(unidad);
                }
            }
            reader.Close();
            conn.Close();
            return unidades;
        }

        // Obtiene un articulo por el codigo
        public Articulo GetArticulo(string codigo)
        {
            // The code is first passed through CodigoPrincipalDeArticulo, and the query uses what
            // that returns. No matching row gives null, and several matching rows give the last
            // one read.
            Articulo articulo = null;
            DataBase baseDatos = new DataBase(appPath, companyId, conexionDelfinEmpresas);
            System.Data.Common.DbConnection conn = baseDatos.CreateDBConnection();
            conn.Open();
            ManagerProducts admArticulos = new ManagerProducts(appPath, companyId, conexionDelfinEmpresas);
            string codigoPrincipal = admArticulos.CodigoPrincipalDeArticulo(codigo);
            codigo = codigoPrincipal;
            System.Data.Common.DbDataReader reader = baseDatos.ExecuteReader("SELECT " +
                "COD1_ART, DES1_ART, DES2_ART, COD_MON, PTO_MAR, COD_IMP, IMP2_ART, EXI_ACT, ARCHIVO, ART_PAQ, FEC_UCO, FEC_VEN, FEC_ING, FEC_UCP, COD_TIPO, ES_SERVICIO, COD_AIM, REST_PTOS, COD_EMPRESA, VTA_SOLOBASE " +
                "FROM tblCatArticulos " +
                "WHERE COD1_ART ='" + SqlTexto(codigo) + "';", conn);
            while (reader.Read())
            {
                articulo = new Articulo();
                articulo.Codigo1 = reader["COD1_ART"].ToString();
                articulo.Descripcion1 = reader["DES1_ART"].ToString();
                articulo.Descripcion2 = reader["DES2_ART"].ToString();
                articulo.Moneda = Convert.ToInt16(reader["COD_MON"]);
                articulo.PorcentajeUtilidad = Convert.ToInt16(reader["PTO_MAR"]);
                articulo.CodigoImpuesto1 = Convert.ToInt16(reader["COD_IMP"]);
                articulo.CodigoImpuesto2 = Convert.ToInt16(reader["IMP2_ART"]);
                articulo.ExistenciaGlobal = Convert.ToDecimal(reader["EXI_ACT"]);
                articulo.Imagen = reader["ARCHIVO"].ToString();
                articulo.EsPaquete = Convert.ToBoolean(reader["ART_PAQ"]);
                articulo.FechaUltimaCompra = Convert.ToDateTime(reader["FEC_UCO"]);
                articulo.FechaUltimaVenta = Convert.ToDateTime(reader["FEC_VEN"]);
                articulo.FechaAlta = Convert.ToDateTime(reader["FEC_ING"]);
                articulo.FechaCambiodePrecio = Convert.ToDateTime(reader["FEC_UCP"]);
                articulo.Tipo = Convert.ToInt16(reader["COD_TIPO"]);
                articulo.EsServicio = Convert.ToInt16(reader["ES_SERVICIO"]);
                articulo.AreaImpresion = Convert.ToInt16(reader["COD_AIM"]);
                articulo.RestringePuntos = Convert.ToByte(reader["REST_PTOS"]);
                articulo.Empresa = Convert.ToInt16(reader["COD_EMPRESA"]);
                articulo.VentaSoloBase = Convert.ToByte(reader["VTA_SOLOBASE"]);
            }
            reader.Close();
            conn.Close();
            return articulo;
        }

        /// <summary>
        /// Obtiene la existencia de un articulo
        /// en unidades solicitadas
        /// y por Almacen
        /// </summary>
        public decimal GetExistencia(string codigo1Articulo, string codigoUnidad, string codigoAlmacen)
        {
            // Returns the warehouse stock divided by the unit's EQV_UND, so the amount is in the
            // requested unit: 36 in stock and a unit of factor 12 give 3. No matching row leaves
            // 0, and several leave the last value read.
            decimal existencia = 0;
            DataBase baseDatos = new DataBase(appPath, companyId, conexionDelfinEmpresas);
            System.Data.Common.DbConnection conn = baseDatos.CreateDBConnection();
            conn.Open();
            System.Data.Common.DbDataReader reader = baseDatos.ExecuteReader("SELECT (EXI_ALM/EQV_UND) AS EXISTENCIA FROM tblEx" + "iPo" + "rAlmacen INNER JOIN tblUndCosPreArt ON tblExiPorAlmacen.COD1_ART=tblUndCosPreArt.COD1_ART WHERE (tblUndCosPreArt.COD1_ART='" + SqlTexto(codigo1Articulo) + "') AND (COD_UND='" + SqlTexto(codigoUnidad) + "') AND (COD_ALM='" + SqlTexto(codigoAlmacen) + "');", conn);
            while (reader.Read())
            {
                existencia = Convert.ToDecimal(reader["EXISTENCIA"]);
            }
            reader.Close();
            conn.Close();
            return existencia;
        }
    }
}
