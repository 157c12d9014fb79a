/*
 * Moves the articles listed in dgvArticulos out of the warehouse flagged with AP_ALM and into
 * Apartado.sAlmacenMercancia, and loads a saved apartado document into the form. The grid is the
 * state these methods share: DespliegaAbono fills it from tblApartadosEnc and tblApartadosRen, and
 * CostoTotal writes each row's average cost into CantidadPrecio. devolucion then uses that value
 * as the unit cost of both the exit rows and the entry rows, so CostoTotal must run before either
 * loop. button4_Click picks a folio through the search dialog and hands it to DespliegaAbono.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using System.Windows.Forms;
using PS_Conexiones;
using PS_FuncionesVB;
using MiteVo;
using PS_Almacen;
using EllaZo;

namespace EllaZo
{
    public partial class frmApartados : System.Windows.Forms.Form
    {

        #region "Métodos"

        /// <summary>
        /// Writes two warehouse movements for the grid. The first is an exit (SALM, folio from
        /// TALM) on conexionOrigen. The second is an entry (EALM, folio from RMER) on
        /// ConexionProcesarDestino, and its header points back at the exit folio. Each movement
        /// writes a header through GrabarGeneralAlmacen, reads that header's NUM_MOV back, then
        /// inserts one tblRenAlmacen row, one cost layer and one stock update per grid row. The
        /// grid must hold at least one row, because the header reads row 0.
        /// </summary>
        private void devolucion(DbConnection conexionOrigen, DbConnection ConexionProcesarDestino)
        {
            // Engine code for the connection string; every GenerarFecha call below gets it so date
            // literals match the database engine.
            byte bytManejadorBD = PS_Conexiones.Conexiones.DevuelveManejadorBaseDeDatos(Apartado.sCadenaConexion);
            var funciones = new PS_FuncionesVB.clsArticulos();
            var obtenerFolio = new PS_Folios.clsFolios();
            var almacen = new PS_FuncionesVB.clsAlmacen();
            var costo = new PS_FuncionesVB.clsCostos();

            //haga el folio de la entrada por notas de cambio
            string sFolioAP = obtenerFolio.GeneraFolio(false, "TALM", Apartado.sCadenaConexion, 1, false);

            // Consecutive folio for SALM; it becomes the exit header's consecutive and the FOL_GRL
            // of every exit row.
            string sNuevoFolioConsecutivo = obtenerFolio.RegresaFolioGrl(false, "SALM", Apartado.sCadenaConexion);

            //verifico que el almacen tenga apartados activado
            string codAlm = PS_Conexiones.Conexiones.DevuelveValorConSentencia(conexionOrigen, "SELECT COD_ALM FROM tblCatAlmacenes WHERE AP_ALM <> 0");

            //recibo el almacen destino
            string destinoAlm = Apartado.sAlmacenMercancia;

            string sSucAlm = "";

            // Branch of the destination warehouse; it is stored as the exit header's observation
            // and as SUC_REF of each exit row.
            sSucAlm = PS_Conexiones.Conexiones.DevuelveValorConSentencia(conexionOrigen, "SELECT COD_SUCU FROM tblCatAlmacenes WHERE COD_ALM='" + SqlTexto(destinoAlm) + "'");

            string codTipMov = "TALM";


            // Current time as HH:mm:ss, e.g. 9:05:07 becomes "09:05:07"; both headers receive it.
            string sFec =
            DateTime.Now.Hour.ToString("00") + ":" + DateTime.Now.Minute.ToString("00") + ":" + DateTime.Now.Second.ToString("00");

            //meter el registro a la tabla general de almacen
            int iNumMon = Convert.ToInt16(dgvArticulos.Rows[0].Cells["COD_MON"].Value.ToString());
            // Currency and exchange rate for both headers come from the first grid row only;
            // Rows[0] throws when the grid is empty.
            decimal cTipCam = Convert.ToDecimal(dgvArticulos.Rows[0].Cells["TIP_CAM"].Value.ToString());
            // Grid row count, reused unchanged as the line count of the exit header and of the
            // entry header.
            long iCanRen = dgvArticulos.Rows.Count;
            decimal cCanTot = 0;
            decimal cCosTot = 0;

            //enviar la fecha de la actualizacion

            string sFec2 = DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString("00") + "-" +
                           DateTime.Now.Day.ToString("00");

            //obtiene costo total
            CostoTotal(conexionOrigen, ref cCosTot, ref cCanTot);

            //termina la parte de los costos
            string STipMov1 = "SALM";
            // The exit header's reference type is TALM; the entry header later uses RMER here.
            string SCodAlmRef = "TALM";
            // Movement date is the year-month-day text built above, with two-digit month and day;
            // both headers use it.
            string SFecMov = sFec2;
            string SGrlFol = txtFolio.Text;
            string sGrlBef = "";
            string sUsuario = Apartado.sCodVendedor;
            string nota = Apartado.sCodVendedor;
            string sGrlOBS = sSucAlm;
            string sSql = "";
            string sSCod_MovAlm = "";

            // Exit header, written on the origin connection with the false flag: codAlm is the
            // warehouse and destinoAlm the reference. The cCanTot and cCosTot passed here were
            // filled by CostoTotal just before.
            Almacenes.GrabarGeneralAlmacen(conexionOrigen, Apartado.sCadenaConexion, false, sFolioAP, sFec2, sFec, codAlm, destinoAlm, codTipMov, STipMov1, iNumMon, cTipCam, Convert.ToInt32(iCanRen),
            cCanTot, cCosTot, Almacenes.EstatusMovimientoAlmacen.APLICADO, sNuevoFolioConsecutivo, SCodAlmRef, SFecMov, SGrlFol, sGrlBef, sUsuario, sGrlOBS, ref sSql, ref sSCod_MovAlm);


            // Passed by ref to GrabarCapaDeCostos on every row, so it may not hold the connection
            // string after the first call; it is reset before the entry loop.
            string sRefMovAlmacen = Apartado.sCadenaConexion;


            //Obtenemos el costo unitario
            int iCodmon = 0;

            // Both stay 0 throughout the exit loop, so the exit cost layers receive currency 0 and
            // rate 0; they are first set per row in the entry loop.
            decimal cPrecioVentaFinal = 0;
            decimal TotalSalidaE = 0;

            // Must follow GrabarGeneralAlmacen: the header just written is found by its folio, and
            // its NUM_MOV is copied into every exit row.
            string sNumMovAlm = PS_Conexiones.Conexiones.DevuelveValorConSentencia(conexionOrigen, "SELECT NUM_MOV FROM tblGralAlmacen WHERE REF_MOV='" + SqlTexto(sFolioAP) + "';");

            string sTipCamArti = "";
            string sMon = "";

            decimal costo_salida_unitario = 0;
            // One exit row, cost layer and stock decrease per grid row, in grid order.
            for (int iCont = 0; iCont <= dgvArticulos.Rows.Count - 1; iCont++)
            {
                string cod1_art = dgvArticulos.Rows[iCont].Cells["c6"].Value.ToString();
                string cod_und = dgvArticulos.Rows[iCont].Cells["c4"].Value.ToString();
                decimal cCanArt = Convert.ToDecimal(dgvArticulos.Rows[iCont].Cells["c2"].Value.ToString());
                decimal EQV_UND = Convert.ToDecimal(dgvArticulos.Rows[iCont].Cells["EQV_UND"].Value.ToString());
                // Always 1; it is written as TC_ART of each exit row, and the entry rows write the
                // literal 1 there as well.
                decimal cCanArtInv = Math.Abs(Convert.ToDecimal(1));

                // Copies are taken before ArticuloConCaducidadActiva receives cod1_art by ref, so
                // the insert and the cost calls use the grid's article code whatever that call
                // does to cod1_art.
                string sCod1_ArtCostos = cod1_art;
                string sCod_UndCostos = cod_und;
                decimal cCanArtCostos = cCanArt;
                // CantidadPrecio holds the average cost that CostoTotal wrote, not a sale price.
                decimal cPrecioCosto = Convert.ToDecimal(dgvArticulos.Rows[iCont].Cells["CantidadPrecio"].Value.ToString());
                string sFecMovCostos = System.DateTime.Now.ToString();
                decimal Eqv_CosS = EQV_UND;

                //obtengo el costo
                sMon = dgvArticulos.Rows[iCont].Cells["COD_MON"].Value.ToString();
                Eqv_CosS = EQV_UND;

                sTipCamArti = dgvArticulos.Rows[iCont].Cells["TIP_CAM"].Value.ToString();
                // Rate of the row's currency, read from tblMonedas; COD_MON is concatenated
                // unquoted as a number.
                decimal cTipCamMoneda = Convert.ToDecimal(Conexiones.DevuelveValorConSentencia(conexionOrigen, "SELECT TIP_CAM FROM tblMonedas WHERE COD_MON=" + sMon + ";"));
                decimal cPrecioMoneda;

                // iCodmon is still 0 here, so the else branch is taken for every row.
                if (iCodmon > 1) //si es moneda extranjera 
                    cPrecioMoneda = cPrecioCosto * cTipCamMoneda / cPrecioVentaFinal;
                else
                {
                    cPrecioMoneda = cPrecioCosto * cTipCamMoneda;
                }

                //Calculamos el total de las salidas
                TotalSalidaE = cCanArtCostos * Eqv_CosS;

                //checar si tiene caducidad
                funciones.ArticuloConCaducidadActiva(Apartado.sCadenaConexion, ref cod1_art);
                // CAN_REN stores the quantity in the row's own unit, and EQV_UND stores its
                // conversion factor. NUM_LOT, FEC_CAD and NUM_PEDIM receive fixed values, and
                // FEC_PEDIM receives the current date.
                string sSql1 = "INSERT INTO tblRenAlmacen (NUM_MOV,REF_MOV,COD_ALM,ALM_REF,COD1_ART,CAN_REN,COD_UND," + "COS_UNI,COD_USU,FOL_GRL,EQV_UND,SUC_REF,TC_ART,NUM_LOT,FEC_CAD,NUM_PEDIM,FEC_PEDIM) VALUES " + "(" +
                    sNumMovAlm + ",'" + SqlTexto(sFolioAP) + "','" + SqlTexto(codAlm) + "','" + SqlTexto(destinoAlm) + "','" + SqlTexto(sCod1_ArtCostos) + "'," + cCanArtCostos + ",'" + SqlTexto(sCod_UndCostos) + "'," + cPrecioCosto + ",'" +
                    SqlTexto(sUsuario) + "','" + SqlTexto(sNuevoFolioConsecutivo) + "'," + Eqv_CosS + ",'" + SqlTexto(sGrlOBS) + "'," + cCanArtInv + ",'','18000101',''," + MiteVo.Formatos.GenerarFecha(DateTime.Now, bytManejadorBD) + ");";
                PS_Conexiones.Conexiones.EjecutaSentencia(conexionOrigen, sSql1);

                // The cost layer and the stock use the quantity in base units: TotalSalidaE = c2 ×
                // EQV_UND, e.g. 3 × 12 = 36.
                costo.GrabarCapaDeCostos(ref sRefMovAlmacen, sFolioAP, MiteVo.Formatos.GenerarFecha(DateTime.Now, bytManejadorBD), STipMov1, sCod1_ArtCostos, cCanArt, cod_und, EQV_UND, cPrecioCosto, System.Convert.ToInt16(iCodmon), cPrecioVentaFinal, codAlm, 0, TotalSalidaE, "", "'18000101'", "", MiteVo.Formatos.GenerarFecha(DateTime.Now, bytManejadorBD));
                // Run after the row's cost layer exists under sFolioAP; it returns the unit exit
                // cost through costo_salida_unitario, which is overwritten on each row.
                costo.SalidaPromedioNET(codAlm, sFolioAP, ref costo_salida_unitario, sCod1_ArtCostos, Apartado.sCadenaConexion);

                // The false flag marks the exit; the entry loop makes the same call with true for
                // the destination warehouse.
                Almacenes.ActualizarExistencia(conexionOrigen, TotalSalidaE, sCod1_ArtCostos, codAlm, false);
            }

            //EJECUTAR LA ENTRADA AL ALMACEN ORIGEN
            string sRefMov = PS_Conexiones.Conexiones.DevuelveValorConSentencia(conexionOrigen, "SELECT REF_MOV FROM tblRenAlmacen WHERE REF_MOV ='" + SqlTexto(sFolioAP) + "';");

            // The variables are switched to the entry movement, which gets a new folio and a new
            // consecutive of its own.
            codTipMov = "RMER";
            STipMov1 = "EALM";
            string sFolioLocal = obtenerFolio.GeneraFolio(false, codTipMov, Apartado.sCadenaConexion, 1, false);
            sNuevoFolioConsecutivo = obtenerFolio.RegresaFolioGrl(false, STipMov1, Apartado.sCadenaConexion);
            destinoAlm = Apartado.sAlmacenMercancia;
            // Same query that produced codAlm, so this value is the exit's warehouse as long as
            // the query returns the same row.
            string codAlmOrigen = PS_Conexiones.Conexiones.DevuelveValorConSentencia(conexionOrigen, "SELECT COD_ALM FROM tblCatAlmacenes WHERE AP_ALM <> 0");
            // Branch of the origin warehouse; it becomes sGrlOBS, and therefore SUC_REF, for the
            // entry rows.
            sSucAlm = PS_Conexiones.Conexiones.DevuelveValorConSentencia(conexionOrigen, "SELECT COD_SUCU FROM tblCatAlmacenes WHERE COD_ALM='" + SqlTexto(codAlmOrigen) + "'");
            SCodAlmRef = codTipMov;
            // The entry header's previous folio is the exit folio, which ties the two movements
            // together.
            sGrlBef = sFolioAP;
            sUsuario = Apartado.sCodVendedor;

            // Entry header, written on the destination connection with the true flag. The
            // warehouse pair is the reverse of the exit: destinoAlm is the warehouse and
            // codAlmOrigen the reference. It reuses the exit's line count, quantity total and cost
            // total.
            Almacenes.GrabarGeneralAlmacen(ConexionProcesarDestino, Apartado.sCadenaConexion, true, sFolioLocal, sFec2, sFec, destinoAlm, codAlmOrigen, codTipMov, STipMov1, iNumMon, cTipCam, Convert.ToInt32(iCanRen),
            cCanTot, cCosTot, Almacenes.EstatusMovimientoAlmacen.APLICADO, sNuevoFolioConsecutivo, SCodAlmRef, SFecMov, SGrlFol, sGrlBef, sUsuario, sGrlOBS, ref sSql, ref sSCod_MovAlm);

            // Reset because the exit loop passed this variable by ref to GrabarCapaDeCostos.
            sRefMovAlmacen = Apartado.sCadenaConexion;

            //buscar el consecutivo en log_almacen
            string logAlmacen = PS_Conexiones.Conexiones.DevuelveValorConSentencia(ConexionProcesarDestino, "SELECT NUM_MOV FROM tblGralAlmacen WHERE REF_MOV='" + SqlTexto(sFolioLocal) + "';");

            sGrlOBS = sSucAlm;

            // Walks the same grid rows in the same order as the exit loop, so each entry row
            // mirrors one exit row.
            for (int iCont = 0; iCont <= dgvArticulos.Rows.Count - 1; iCont++)
            {
                //buscar el rengo l del articulo
                System.Data.DataTable dtTemp = PS_Conexiones.Conexiones.DevuelveDataTable(ConexionProcesarDestino, "SELECT COD1_ART,EQV_UND,COD_UND FROM tblUndCosPreArt WHERE COD1_ART='" + SqlTexto(dgvArticulos.Rows[iCont].Cells["c6"].Value.ToString()) + "';");

                // Stamps the article's FEC_UCO with the current date on the destination database.
                PS_Conexiones.Conexiones.EjecutaSentencia(ConexionProcesarDestino, "UPDATE tblCatArticulos SET FEC_UCO=" + MiteVo.Formatos.GenerarFecha(DateTime.Now, bytManejadorBD) +
                                    " WHERE COD1_ART='" + SqlTexto(dgvArticulos.Rows[iCont].Cells["c6"].Value.ToString()) + "';");

                decimal cantidad = Convert.ToDecimal(dgvArticulos.Rows[iCont].Cells["CantidadPrecio"].Value.ToString());

                decimal costo_ART = cantidad;

                // COS_UCO for the row's unit becomes the origin's average cost that CostoTotal
                // placed in CantidadPrecio.
                PS_Conexiones.Conexiones.EjecutaSentencia(ConexionProcesarDestino, "UPDATE tblUndCosPreArt SET COS_UCO=" + costo_ART + " WHERE COD1_ART='" +
                    SqlTexto(dgvArticulos.Rows[iCont].Cells["c6"].Value.ToString()) + "' AND COD_UND='" + SqlTexto(dgvArticulos.Rows[iCont].Cells["c4"].Value.ToString()) + "';");

                //buscar moneda y capturarla
                string moneda = PS_Conexiones.Conexiones.DevuelveValorConSentencia(ConexionProcesarDestino, "SELECT COD_MON FROM tblCatArticulos WHERE COD1_ART='" + SqlTexto(dgvArticulos.Rows[iCont].Cells["c6"].Value.ToString()) + "';");
                // An article with no currency falls back to currency 1.
                if (moneda == null || moneda == "")
                    iCodmon = 1;
                else
                    iCodmon = Convert.ToInt32(moneda);

                //capturar el tipo de cambio
                string cambioMon = PS_Conexiones.Conexiones.DevuelveValorConSentencia(ConexionProcesarDestino, "SELECT TIP_CAM FROM tblMonedas WHERE COD_MON=" + iCodmon + ";");
                // When the currency has no rate, the rate is 1. cPrecioVentaFinal carries this
                // rate into the entry cost layer.
                if (cambioMon == null || cambioMon == "")

                    cPrecioVentaFinal = Convert.ToDecimal(1);
                else
                {
                    cPrecioVentaFinal = Convert.ToDecimal(cambioMon);

                }

                //metemos atributos
                string sSql1;
                string cod1_art = dgvArticulos.Rows[iCont].Cells["c6"].Value.ToString();
                // Quantity in base units, e.g. 2 boxes × 6 = 12; the cost layer and the stock
                // increase use it.
                decimal cantidadArt = Convert.ToDecimal(dgvArticulos.Rows[iCont].Cells["c2"].Value.ToString()) * Convert.ToDecimal(dgvArticulos.Rows[iCont].Cells["EQV_UND"].Value.ToString());

                //eligiendo articulo si es de caducidad
                funciones.ArticuloConCaducidadActiva(sRefMovAlmacen, ref cod1_art);
                // Entry row with warehouse destinoAlm and reference codAlmOrigen; article, unit,
                // quantity and cost are read straight from the grid row rather than from cod1_art.
                sSql1 = "INSERT INTO tblRenAlmacen (NUM_MOV,REF_MOV,COD_ALM,ALM_REF,COD1_ART,CAN_REN,COD_UND," + "COS_UNI,COD_USU,FOL_GRL,EQV_UND,SUC_REF,TC_ART,NUM_LOT,FEC_CAD,NUM_PEDIM,FEC_PEDIM) VALUES " + "(" +

                logAlmacen + ",'" + SqlTexto(sFolioLocal) + "','" + SqlTexto(destinoAlm) + "','" + SqlTexto(codAlmOrigen) + "','" + SqlTexto(dgvArticulos.Rows[iCont].Cells["c6"].Value.ToString()) + "'," + Convert.ToDecimal(dgvArticulos.Rows[iCont].Cells["c2"].Value.ToString()) +
                       ",'" + SqlTexto(dgvArticulos.Rows[iCont].Cells["c4"].Value.ToString()) + "'," + Convert.ToDecimal(dgvArticulos.Rows[iCont].Cells["CantidadPrecio"].Value.ToString()) + ",'" +
                       SqlTexto(sUsuario) + "','" + SqlTexto(sNuevoFolioConsecutivo) + "'," + Convert.ToDecimal(dgvArticulos.Rows[iCont].Cells["EQV_UND"].Value.ToString()) + ",'" + SqlTexto(sGrlOBS) + "'," +
                       "1,'','18000101',''," + MiteVo.Formatos.GenerarFecha(DateTime.Now, bytManejadorBD) + ");";

                PS_Conexiones.Conexiones.EjecutaSentencia(ConexionProcesarDestino, sSql1);

                Convert.ToDateTime(sFec2);
                // The entry takes article, quantity, unit and equivalence from the same grid row
                // that its outgoing row was written from.
                costo.GrabarCapaDeCostos(ref sRefMovAlmacen, sFolioLocal, MiteVo.Formatos.GenerarFecha(DateTime.Now, bytManejadorBD), STipMov1, dgvArticulos.Rows[iCont].Cells["c6"].Value.ToString(), Convert.ToDecimal(dgvArticulos.Rows[iCont].Cells["c2"].Value.ToString()), dgvArticulos.Rows[iCont].Cells["c4"].Value.ToString(), Convert.ToDecimal(dgvArticulos.Rows[iCont].Cells["EQV_UND"].Value.ToString()), Convert.ToDecimal(dgvArticulos.Rows[iCont].Cells["CantidadPrecio"].Value.ToString()), System.Convert.ToInt16(iCodmon), cPrecioVentaFinal, destinoAlm, 0, cantidadArt, "", "'18000101'", "", MiteVo.Formatos.GenerarFecha(DateTime.Now, bytManejadorBD));
                // Adds the base-unit quantity to the destination warehouse, and then the article's
                // average cost is recalculated from its layers.
                Almacenes.ActualizarExistencia(ConexionProcesarDestino, cantidadArt, dgvArticulos.Rows[iCont].Cells["c6"].Value.ToString(), destinoAlm, true);

                //Actualizar costo promedio
                costo.CalCostoPromedioNET(dgvArticulos.Rows[iCont].Cells["c6"].Value.ToString(), sRefMovAlmacen, MiteVo.Formatos.GenerarFecha(DateTime.Now, bytManejadorBD));
            }

        }

        /// <summary>
        /// Reads each grid row's COS_PRO for its article and unit and writes it into the row's
        /// CantidadPrecio cell, a side effect devolucion depends on. It returns the sum of quantity
        /// × average cost in cCostoTotal and the sum of quantities in cCantidadTotal. Both outputs
        /// are zeroed first, so an empty grid returns 0 and 0.
        /// </summary>
        private void CostoTotal(DbConnection conexionOrigen, ref decimal cCostoTotal, ref decimal cCantidadTotal)
        {
            short iCont = 0;
            decimal cCantidad = 0;
            decimal cPrecio = 0;
            decimal cCostoprom = 0;
            DataTable dtTemp = null;

            cCostoTotal = 0;
            cCantidadTotal = 0;

            for (iCont = 0; iCont < dgvArticulos.Rows.Count; iCont++)
            {
                // Looks up the costs for the row's exact unit and article.
                dtTemp = Conexiones.DevuelveDataTable(conexionOrigen, "SELECT COS_REP,COS_PRO,COS_UCO FROM tblUndCosPreArt WHERE COD_UND='" + SqlTexto(dgvArticulos.Rows[iCont].Cells["c4"].Value.ToString()) + "' AND COD1_ART='" + SqlTexto(dgvArticulos.Rows[iCont].Cells["c6"].Value.ToString()) + "';");

                cCantidad = Convert.ToDecimal(dgvArticulos.Rows[iCont].Cells["c2"].Value.ToString());

                cCostoprom = 0;
                // When no cost row exists the average cost stays 0, so the row adds nothing to the
                // cost total but still counts in the quantity total.
                if (dtTemp.Rows.Count > 0)
                {
                    cCostoprom = Convert.ToDecimal(dtTemp.Rows[0]["COS_PRO"].ToString());
                }
                // This overwrite is what later sets COS_UNI, the cost layers and COS_UCO in
                // devolucion.
                dgvArticulos.Rows[iCont].Cells["CantidadPrecio"].Value = cCostoprom;

                // Example: row A has quantity 2 at cost 15.5 and row B has quantity 3 with no cost
                // row; the totals come out as cost 31 and quantity 5.
                cCostoTotal = cCostoTotal + (cCantidad * cCostoprom);

                // Despite its name, cPrecio only carries the row quantity into the quantity total.
                cPrecio = cCantidad;
                cCantidadTotal = cCantidadTotal + cPrecio;
            }
        }

        /// <summary>
        /// Shows the search dialog modally. After it closes, the folio it left in the static
        /// frmBusquedaAbono.FolioNota is loaded, unless that folio is empty.
        /// </summary>
        private void button4_Click(System.Object sender, System.EventArgs e)
        {
            EllaZo.frmBusquedaAbono Busqueda = new EllaZo.frmBusquedaAbono();
            Busqueda.ShowDialog();

            // Read only after ShowDialog returns, so it holds whatever the dialog set before
            // closing.
            string xFolio = frmBusquedaAbono.FolioNota;
            if (xFolio.Length > 0)
            {
                DespliegaAbono(xFolio);
            }
        }

        /// <summary>
        /// Loads the apartado with REF_DOC = Folio into the form. It fills the header fields,
        /// status, amounts and button states, rebuilds the grid through Articulo, prices each row
        /// with its taxes, applies stored discounts or price changes, and shows the document
        /// totals. A header row must exist, because row 0 is read without a check.
        /// </summary>
        private void DespliegaAbono(string Folio)
        {
            DbConnection Conexion = null;
            DataTable rstNota2 = null;
            DataTable rstNota = null;
            short iCont = 0;
            decimal cImpuestos = 0;
            decimal cTotal = 0;
            decimal cCosto = 0;

            // One connection serves every read below and is closed once the totals have been
            // fetched.
            Conexion = Conexiones.Conexion(Apartado.sCadenaConexion, Apartado.bytManejadorBD);


            // Header of the document; later steps read only its first row.
            string Sql = "SELECT * FROM tblApartadosEnc WHERE REF_DOC='" + SqlTexto(Folio) + "'";
            rstNota = Conexiones.DevuelveDataTable(Conexion, Sql);

            // Detail rows of the document; they drive the grid rebuild and its prices.
            Sql = "SELECT * FROM tblApartadosRen WHERE REF_DOC='" + SqlTexto(Folio) + "'";
            rstNota2 = Conexiones.DevuelveDataTable(Conexion, Sql);


            //DESPLIEGA CABECERA
            txtFolio.Text = rstNota.Rows[0]["REF_DOC"].ToString();
            // The seller fields show the current session's seller, Apartado.sCodVendedor, not a
            // seller read from the document.
            txtCodigoV.Text = Apartado.sCodVendedor;
            txtNombreV.Text = Conexiones.DevuelveValorConSentencia(Conexion, "SELECT NOM_VEN FROM tblVendedores WHERE COD_VEN='" + SqlTexto(Apartado.sCodVendedor) + "';");

            txtClaveC.Text = rstNota.Rows[0]["COD_CLI"].ToString();
            txtNombreC.Text = Conexiones.DevuelveValorConSentencia(Conexion, "SELECT NOM_CLI FROM tblCatClientes WHERE COD_CLI='" + SqlTexto(rstNota.Rows[0]["COD_CLI"].ToString()) + "';");

            txtNotas.Text = rstNota.Rows[0]["NOTA"].ToString();

            txtPlazo.Text = rstNota.Rows[0]["PLA_PAG"].ToString();

            //se despliega el tipo de caja a la que pertenece la nota de venta

            Text = "[Caja " + rstNota.Rows[0]["COD_CAJ"].ToString() + " " + Conexiones.DevuelveValorConSentencia(Conexion, "SELECT DES_CAJ FROM tblCajas WHERE COD_CAJ=" + Convert.ToInt16(rstNota.Rows[0]["COD_CAJ"].ToString()));


            // The grid is cleared before Articulo refills it, so rows from a previously loaded
            // document do not remain.
            dgvArticulos.Rows.Clear();


            // Row and article counters are reset before the Articulo calls; their values are later
            // shown in grbCantidad.
            CantidadRen = 0;
            CantidadArts = 0;

            lblEstatus.Text = Conexiones.DevuelveValorConSentencia(Conexion, "SELECT DES_STS FROM tblStatusDoc WHERE COD_STS=" + Convert.ToInt16(rstNota.Rows[0]["STS_DOC"].ToString()));

            cTotal = 0;
            // TOT_PAG is shown in lblPR and SAL_DOC in lblS, both formatted with thousands
            // separators and two decimals.
            cTotal = Convert.ToDecimal(rstNota.Rows[0]["TOT_PAG"].ToString());


            lblPR.Text = "$ " + cTotal.ToString("#,##0.00");


            cTotal = 0;
            cTotal = Convert.ToDecimal(rstNota.Rows[0]["SAL_DOC"].ToString());


            lblS.Text = "$ " + cTotal.ToString("#,##0.00");


            // FEC_UPAG is parsed and shown as day-month-year.
            DateTime inicio = Convert.ToDateTime(rstNota.Rows[0]["FEC_UPAG"].ToString());
            lblFecha.Text = inicio.ToString("dd-MM-yyyy");


            //habilita los botones de acuerdo al status
            short HabilitaBoton = Convert.ToInt16(rstNota.Rows[0]["STS_DOC"].ToString());
            // Button states depend on STS_DOC, and Cancelado can disable more of them at the end.
            switch (HabilitaBoton)
            {
                // Status 4 disables save, notes, cancel and payment.
                case 4:
                    btnGrabar.Enabled = false;
                    btnNotas.Enabled = false;
                    btnCancelar.Enabled = false;
                    btnAbonar.Enabled = false;
                    break;

                // Status 9 enables all four buttons.
                case 9:
                    btnCancelar.Enabled = true;
                    btnAbonar.Enabled = true;
                    btnGrabar.Enabled = true;
                    btnNotas.Enabled = true;
                    break;

                // Any other status allows save and notes but not cancel or payment.
                default:
                    btnCancelar.Enabled = false;
                    btnAbonar.Enabled = false;
                    btnGrabar.Enabled = true;
                    btnNotas.Enabled = true;
                    break;
            }

            // Reset before the discount and price calls further down.
            cImpInt = 0;

            // Detail row index behind each grid row, in grid order, since Articulo may skip an
            // article.
            System.Collections.Generic.List<int> filasRen = new System.Collections.Generic.List<int>();
            // Records the detail row index of each grid row Articulo adds. Example: with detail
            // rows 0, 1 and 2, where Articulo adds nothing for row 1, filasRen becomes [0, 2], so
            // grid row 1 maps to detail row 2. Each call must add at most one row, or the later
            // lookups fall out of step.
            for (iCont = 0; iCont < rstNota2.Rows.Count; iCont++)
            {
                int filasAntes = dgvArticulos.Rows.Count;
                Articulo(rstNota2.Rows[iCont]["COD1_ART"].ToString(), rstNota2.Rows[iCont]["CAN_ART"].ToString(), rstNota2.Rows[iCont]["COD_UND"].ToString());
                if (dgvArticulos.Rows.Count > filasAntes)
                {
                    filasRen.Add(iCont);
                }
            }

            decimal cTotalArt = 0;
            decimal cPrecioU = 0;
            decimal cCantidad = 0;

            for (iCont = 0; iCont < dgvArticulos.Rows.Count; iCont++)
            {
                // Reads the detail row behind this grid row through the mapping instead of using
                // the same index.
                DataRow ren = rstNota2.Rows[filasRen[iCont]];
                cCantidad = 0;
                cTotalArt = 0;
                cPrecioU = 0;

                cCantidad = Convert.ToDecimal(ren["CAN_ART"].ToString());
                cPrecioU = Convert.ToDecimal(ren["PCIO_VEN"].ToString());

                // Unit price including taxes: PCIO_VEN plus (IMP1_REG + IMP2_REG) / CAN_ART.
                // Example: 100 + (16 + 0) / 2 = 108, so the row total is 216. A detail row with
                // CAN_ART 0 throws on the division.
                cPrecioU = cPrecioU + ((Convert.ToDecimal(ren["IMP1_REG"].ToString()) + Convert.ToDecimal(ren["IMP2_REG"].ToString())) / cCantidad);

                dgvArticulos.Rows[iCont].Cells["c2"].Value = cCantidad.ToString("#,##0.0000");
                dgvArticulos.Rows[iCont].Cells["c4"].Value = ren["COD_UND"].ToString();
                dgvArticulos.Rows[iCont].Cells["c3"].Value = cPrecioU.ToString("#,##0.0000");

                cTotalArt = (cPrecioU * cCantidad);
                dgvArticulos.Rows[iCont].Cells["c5"].Value = cTotalArt.ToString("#,##0.00");

                // The untaxed price and the two taxes are kept as raw text in hidden columns; the
                // comparison further down reads PCIO_VEN from here.
                dgvArticulos.Rows[iCont].Cells["PCIO_VEN"].Value = ren["PCIO_VEN"].ToString();
                dgvArticulos.Rows[iCont].Cells["IMP1_REG"].Value = ren["IMP1_REG"].ToString();
                dgvArticulos.Rows[iCont].Cells["IMP2_REG"].Value = ren["IMP2_REG"].ToString();

                // The original untaxed price is kept as a decimal.
                dgvArticulos.Rows[iCont].Cells["PCIO_ORIG"].Value = Convert.ToDecimal(ren["PCIO_VEN"].ToString());
            }


            // A loaded document cannot be edited line by line; only printing stays enabled here.
            txtCantidad.Enabled = false;
            txtCodigo.Enabled = false;
            btnArticulos.Enabled = false;
            btnBorrar.Enabled = false;
            btnCambiarPrecio.Enabled = false;
            btnDescuento.Enabled = false;
            txtNotas.Visible = true;
            btnImprime.Enabled = true;

            //Renglon 3 de 3    Articulo(s): 8.00
            grbCantidad.Text = "Renglón: " + CantidadRen + " de " + CantidadRen + "   Artículo(s): " + CantidadArts;
            // The text is set even though the group box is then hidden.
            grbCantidad.Visible = false;

            string xFolioNotaMetro = Conexiones.DevuelveValorConSentencia(Conexion, "SELECT FOLIO_NVEN FROM tblApartadosEnc WHERE REF_DOC='" + SqlTexto(Folio) + "';");

            // The folio labels are shown only when the document has a FOLIO_NVEN.
            if (xFolioNotaMetro.Length > 0)
            {
                lblFNV1.Text = xFolioNotaMetro;
                lblFNV1.Visible = true;
                lblFNV.Visible = true;

            }
            DataTable TemRen;
            // The detail rows are read again and indexed through filasRen, so this relies on the
            // query returning rows in the same order as rstNota2.
            TemRen = Conexiones.DevuelveDataTable(Conexion, "SELECT * FROM tblApartadosRen WHERE REF_DOC='" + SqlTexto(txtFolio.Text) + "';");

            for (iCont = 0; iCont < dgvArticulos.Rows.Count; iCont++)
            {
                decimal cTotalPrecio = Convert.ToDecimal(TemRen.Rows[filasRen[iCont]]["POR_DES"].ToString());

                // A stored POR_DES percentage is applied through Descuento1. With no discount, the
                // row is checked for a price change instead.
                if (cTotalPrecio != 0)
                {
                    Descuento1((cTotalPrecio), iCont);
                }
                else
                {
                    // Taxed unit price computed with the grid quantity, e.g. 100 + 16 / 2 + 0 / 2
                    // = 108.
                    cTotalPrecio = Convert.ToDecimal(TemRen.Rows[filasRen[iCont]]["PCIO_VEN"].ToString()) + Convert.ToDecimal(TemRen.Rows[filasRen[iCont]]["IMP1_REG"].ToString()) / Convert.ToDecimal(dgvArticulos.Rows[iCont].Cells["c2"].Value.ToString()) + Convert.ToDecimal(TemRen.Rows[filasRen[iCont]]["IMP2_REG"].ToString()) / Convert.ToDecimal(dgvArticulos.Rows[iCont].Cells["c2"].Value.ToString());
                    // The grid's PCIO_VEN holds the untaxed price, so any row with a nonzero tax
                    // differs from the taxed price here (100 against 108) and goes through
                    // CambiarPrecio1.
                    if (Convert.ToDecimal(dgvArticulos.Rows[iCont].Cells["PCIO_VEN"].Value.ToString()) != cTotalPrecio)
                    {
                        CambiarPrecio1(cTotalPrecio, iCont);
                    }
                }
            }
            //*************************
            //Actualiza totales de compras
            //*************************
            var rstTemp3 = Conexiones.DevuelveDataTable(Conexion, "SELECT SUB_DOC, IVA_DOC, TOT_DOC FROM tblApartadosEnc WHERE REF_DOC='" + SqlTexto(txtFolio.Text) + "'");

            // Closed before the totals are shown; the DataTable already holds the rows in memory.
            Conexion.Close();
            // Drops the last two characters of each stored total's text, e.g. "1234.5600" becomes
            // "1234.56". Each value must be at least two characters long.
            txtSubT.Text = rstTemp3.Rows[0]["SUB_DOC"].ToString().Substring(0, rstTemp3.Rows[0]["SUB_DOC"].ToString().Length - 2);
            txtImp.Text = rstTemp3.Rows[0]["IVA_DOC"].ToString().Substring(0, rstTemp3.Rows[0]["IVA_DOC"].ToString().Length - 2);
            txtTotal.Text = rstTemp3.Rows[0]["TOT_DOC"].ToString().Substring(0, rstTemp3.Rows[0]["TOT_DOC"].ToString().Length - 2);

            // The truncated text is reformatted with separators, e.g. "1234.56" becomes
            // "1,234.56".
            txtSubT.Text = Convert.ToDecimal(txtSubT.Text.ToString()).ToString("#,##0.00");
            txtImp.Text = Convert.ToDecimal(txtImp.Text.ToString()).ToString("#,##0.00");
            txtTotal.Text = Convert.ToDecimal(txtTotal.Text.ToString()).ToString("#,##0.00");

            // A cancelled document also disables new, articles, save, cancel, notes and code
            // entry, overriding the status-based settings above.
            if (Cancelado == true)
            {
                btnNuevo.Enabled = false;
                btnArticulos.Enabled = false;
                btnGrabar.Enabled = false;
                btnCancelar.Enabled = false;
                btnNotas.Enabled = false;
                txtCodigo.Enabled = false;

            }
        }
        #endregion

    }
}
