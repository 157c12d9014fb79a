/*
 * Moves the non-service articles in an apartado grid from one warehouse to another as a paired
 * exit and entry movement. traspaso first checks that at least one grid row qualifies. It then
 * writes a TALM exit header through the origin connection, followed by its lines, cost layers,
 * average-cost exits and stock changes. After that it writes an RMER entry header through the
 * destination connection, with matching lines, cost layers, stock changes and average-cost
 * recalculations. Both passes walk the same grid rows and filter them the same way through
 * VaArtServ, so every exit line gets an entry line.
 */
#pragma warning disable CS8981, IDE1006

using System;
using System.Data;
using System.Windows.Forms;
using static MiteVo.Formatos;

namespace EllaZo
{
    public partial class frmApartados : Form {

        /// <summary>
        /// The origin connection receives the exit movement and the destination connection receives
        /// the entry. The destination warehouse is the one whose AP_ALM is nonzero in the
        /// destination catalog. When no grid row passes VerificaArtServ, the whole body is skipped
        /// and nothing is written.
        /// </summary>
        private void traspaso(System.Data.Common.DbConnection conexionOrigen, System.Data.Common.DbConnection ConexionProcesarDestino)
        {
            if (VerificaArtServ(conexionOrigen)==true) {
                string RefMov;
                string CodAlm;
                string CodUsuAplica;
                string Fecha;
                string FecMov;
                string FecAplica;
                string AlmRef;
                string MovRef;
                string Proce;
                string ProRef;
                string FecRef;
                string Folio;
                string Factura;
                string SucRef;
                string RefMovAux;
                string CodAlmAux;
                int CodMon;
                decimal TipCam;
                long Ren;
                decimal Cos;
                decimal Efe;

                // Obtiene el manejador de la base de datos
                byte Manejador = PS_Conexiones.Conexiones.DevuelveManejadorBaseDeDatos(Apartado.sCadenaConexion);
                // mem1 keeps the handler byte read from the connection string, and every
                // GenerarFecha call below receives it when building a date value for SQL.
                byte mem1 = Manejador;

                // Instanciar los objetos
                var Art = new PS_FuncionesVB.clsArticulos();
                var fld = new PS_Folios.clsFolios();
                var alm = new PS_FuncionesVB.clsAlmacen();
                var Costos = new PS_FuncionesVB.clsCostos();

                // Genera el folio
                RefMov = ((PS_Folios._clsFolios)fld).GeneraFolio(false, "TALM", Apartado.sCadenaConexion, 1, false);
                // Despite its name, FecAplica holds what RegresaFolioGrl returns for SALM, and it
                // is written to FOL_GRL on every exit line.
                FecAplica = fld.RegresaFolioGrl(false, "SALM", Apartado.sCadenaConexion);
                AlmRef = Apartado.sAlmacenMercancia;
                // CodAlm, the receiving warehouse, comes from the destination database, but its
                // branch code is read from the origin catalog, so the same code is looked up on
                // both sides.
                CodAlm = PS_Conexiones.Conexiones.DevuelveValorConSentencia(ConexionProcesarDestino, "SELECT COD_ALM FROM tblCatAlmacenes WHERE AP_ALM <> 0");
                string SUCU = "";
                SUCU = PS_Conexiones.Conexiones.DevuelveValorConSentencia(conexionOrigen, "SELECT COD_SUCU FROM tblCatAlmacenes WHERE COD_ALM='" + TextoSql(CodAlm) + "'");

                MovRef = "TALM";
                // Time and date are built from separate DateTime.Now reads and padded to two
                // digits. For example, hour 9, minute 5 and second 7 give 09:05:07, and the date
                // comes out as year-month-day.
                Fecha = System.DateTime.Now.Hour.ToString("00") + ":" + System.DateTime.Now.Minute.ToString("00") + ":" + System.DateTime.Now.Second.ToString("00");
                FecMov = System.DateTime.Now.Year.ToString() + "-" + System.DateTime.Now.Month.ToString("00") + "-" + System.DateTime.Now.Day.ToString("00");
                // Currency and exchange rate for both headers come from the first grid row; that
                // row exists because VerificaArtServ already found at least one qualifying row.
                CodMon = System.Convert.ToInt16(dgvArticulos.Rows[0].Cells["COD_MON"].Value.ToString());
                TipCam = System.Convert.ToDecimal(dgvArticulos.Rows[0].Cells["TIP_CAM"].Value.ToString());
                // Ren counts every grid row, including the rows VaArtServ rejects, although only
                // qualifying rows get lines.
                Ren = dgvArticulos.Rows.Count;
                Cos = 0;
                Efe = 0;
                // CostoTotal fills Efe and Cos by reference, and both values are then written into
                // the exit and entry headers unchanged.
                CostoTotal(conexionOrigen, ref Efe, ref Cos);

                Proce = "SALM";
                ProRef = "TALM";
                FecRef = FecMov;
                Folio = txtFolio.Text;
                Factura = "";
                CodUsuAplica = Apartado.sCodVendedor;
                SucRef = SUCU;
                RefMovAux = "";
                CodAlmAux = "";

                // Llamada a la función GrabarGeneralAlmacen
                PS_Almacen.Almacenes.GrabarGeneralAlmacen(
               conexionOrigen,
               Apartado.sCadenaConexion,
               false,
               RefMov,
               FecMov,
               Fecha,
               AlmRef,
               CodAlm,
               MovRef,
               Proce,
               CodMon,
               TipCam,
               Ren,
               Cos,
               Efe,
               PS_Almacen.Almacenes.EstatusMovimientoAlmacen.APLICADO,
               FecAplica,
               ProRef,
               FecRef,
               Folio,
               Factura,
               CodUsuAplica,
               SucRef,
               ref RefMovAux,
               ref CodAlmAux
               );

                // ConSal is passed by reference to GrabarCapaDeCostos, so it is reset to the
                // connection string before the entry pass uses it again.
                string ConSal = Apartado.sCadenaConexion;
                string SisDer;
                string RenArt;
                string ALM;
                string CodArt;
                string CodUnd;
                string CodMonTxt;
                string TipCamTxt;
                string ArtDes;
                int I;
                decimal PreVta;
                decimal EquEnt;
                decimal EquUnd;
                decimal TcArt;
                decimal CosEnt;
                decimal CosGpo;
                decimal TipCamArt;
                decimal Cot = 0;
                decimal ExiCos = 0;

                decimal Can;
                int CodMonPrv;
                decimal TipCamPrv;

                // CodMonPrv and TipCamPrv are only assigned in the entry pass. Throughout the exit
                // pass they stay 0, so the exit cost layers receive currency 0 and rate 0.
                CodMonPrv = 0;
                TipCamPrv = 0;
                ExiCos = 0;

                // Obtener el número de movimiento
                SisDer = PS_Conexiones.Conexiones.DevuelveValorConSentencia(conexionOrigen, "SELECT NUM_MOV FROM tblGralAlmacen WHERE REF_MOV='" + TextoSql(RefMov) + "';");

                // The header must be written before this loop, because its NUM_MOV, found through
                // the TALM folio, is copied into every line.
                for (I = 0; I < dgvArticulos.Rows.Count; I++)
                {
                    if (VaArtServ(conexionOrigen, dgvArticulos.Rows[I].Cells["c6"].Value.ToString())==true) {
                        CodArt = dgvArticulos.Rows[I].Cells["c6"].Value.ToString();
                        CodUnd = dgvArticulos.Rows[I].Cells["c4"].Value.ToString();
                        // Can is the quantity in the row's unit and EquUnd is the equivalence for
                        // that unit. CosGpo below is their product; for example, 3 at an
                        // equivalence of 12 gives 36, which feeds both the cost layer and the
                        // stock update.
                        Can = System.Convert.ToDecimal(dgvArticulos.Rows[I].Cells["c2"].Value.ToString());
                        EquUnd = System.Convert.ToDecimal(dgvArticulos.Rows[I].Cells["EQV_UND"].Value.ToString());
                        TcArt = System.Convert.ToDecimal(1);
                        RenArt = CodArt;
                        CosEnt = Can;
                        ALM = CodUnd;
                        // CantidadPrecio is stored as COS_UNI on the line and passed as the unit
                        // cost of the cost layer.
                        PreVta = System.Convert.ToDecimal(dgvArticulos.Rows[I].Cells["CantidadPrecio"].Value.ToString());
                        EquEnt = EquUnd;
                        CodMonTxt = dgvArticulos.Rows[I].Cells["COD_MON"].Value.ToString();
                        TipCamTxt = dgvArticulos.Rows[I].Cells["TIP_CAM"].Value.ToString();
                        Cot = PreVta;
                        TipCamArt = System.Convert.ToDecimal(PS_Conexiones.Conexiones.DevuelveValorConSentencia(conexionOrigen, "SELECT TIP_CAM FROM tblMonedas WHERE COD_MON=" + System.Convert.ToInt32(CodMonTxt) + ";"));

                        // Lógica para calcular el costo
                        if (CodMonPrv > 1)
                        {
                            Cot = PreVta * TipCamArt / TipCamPrv;
                        }
                        else
                        {
                            Cot = PreVta * TipCamArt;
                        }

                        // Calcular el costo entrante
                        CosGpo = CosEnt * EquEnt;

                        // Llamada a ArticuloConCaducidadActiva
                        Art.ArticuloConCaducidadActiva(Apartado.sCadenaConexion, ref CodArt);

                        // Lógica para agregar los registros en la base de datos
                        string Ins1 = "INSERT INTO tblRenAlmacen (NUM_MOV,REF_MOV,COD_ALM,ALM_REF,COD1_ART,CAN_REN,COD_UND,COS_UNI,COD_USU,FOL_GRL,EQV_UND,SUC_REF,TC_ART,NUM_LOT,FEC_CAD,NUM_PEDIM,FEC_PEDIM) VALUES (" + SisDer + ",'" + TextoSql(RefMov) + "','" + TextoSql(AlmRef) + "','" + TextoSql(CodAlm) + "','" + TextoSql(RenArt) + "'," + CosEnt + ",'" + TextoSql(ALM) + "'," + PreVta + ",'" + TextoSql(CodUsuAplica) + "','" + TextoSql(FecAplica) + "'," + EquEnt + ",'" + TextoSql(SucRef) + "'," + TcArt + ",'','18000101','',";
                        // FEC_PEDIM gets the current moment formatted by GenerarFecha. Lot and
                        // pedimento number are empty, and the expiry is the fixed value 18000101.
                        Ins1 += GenerarFecha(System.DateTime.Now, mem1) + ");";
                        // Lines are inserted through the origin connection, while the cost layer
                        // and average-cost calls below receive the connection string instead.
                        PS_Conexiones.Conexiones.EjecutaSentencia(conexionOrigen, Ins1);

                        // Llamada a otra función para grabar la capa de costos
                        ((PS_FuncionesVB._clsCostos)Costos).GrabarCapaDeCostos(ref ConSal, RefMov, GenerarFecha(System.DateTime.Now, mem1), Proce, RenArt, CosEnt, ALM, EquEnt, PreVta, System.Convert.ToInt16(CodMonPrv), TipCamPrv, AlmRef, 0, CosGpo, "", "'18000101'", "", GenerarFecha(System.DateTime.Now, mem1));

                        // Calcular el costo promedio
                        Costos.SalidaPromedioNET(AlmRef, RefMov, ref ExiCos, RenArt, Apartado.sCadenaConexion);

                        // Llamada a la función ActualizarExistencia
                        PS_Almacen.Almacenes.ActualizarExistencia(conexionOrigen, CosGpo, RenArt, AlmRef, false);

                    }
                }

                // The entry pass swaps the warehouses: AlmRef becomes the destination warehouse
                // and CodAlm the merchandise warehouse. It also takes its own RMER folio and its
                // own EALM value for FOL_GRL.
                MovRef = "RMER";
                Proce = "EALM";
                string RefMovDes = ((PS_Folios._clsFolios)fld).GeneraFolio(false, MovRef, Apartado.sCadenaConexion, 1, false);
                FecAplica = fld.RegresaFolioGrl(false, Proce, Apartado.sCadenaConexion);
                AlmRef = PS_Conexiones.Conexiones.DevuelveValorConSentencia(ConexionProcesarDestino, "SELECT COD_ALM FROM tblCatAlmacenes WHERE AP_ALM <> 0");
                CodAlm = Apartado.sAlmacenMercancia;
                ProRef = MovRef;
                CodUsuAplica = Apartado.sCodVendedor;

                // This header reuses the exit's date, time, currency, rate, totals and row count.
                // Where the exit header passed an empty invoice, it passes the exit folio RefMov,
                // which links the two movements.
                PS_Almacen.Almacenes.GrabarGeneralAlmacen(ConexionProcesarDestino, Apartado.sCadenaConexion, true, RefMovDes, FecMov, Fecha, AlmRef, CodAlm, MovRef, Proce, CodMon, TipCam, Ren, Cos, Efe, PS_Almacen.Almacenes.EstatusMovimientoAlmacen.APLICADO, FecAplica, ProRef, FecRef, Folio, RefMov, CodUsuAplica, SucRef, ref RefMovAux, ref CodAlmAux);

                ConSal = Apartado.sCadenaConexion;
                // NUM_MOV is read through the destination connection, because that is where the
                // entry header was just written.
                SisDer = PS_Conexiones.Conexiones.DevuelveValorConSentencia(ConexionProcesarDestino, "SELECT NUM_MOV FROM tblGralAlmacen WHERE REF_MOV='" + TextoSql(RefMovDes) + "';");
                // SucRef is cleared only after the header has been saved, so the entry header
                // keeps the branch code while every entry line carries an empty SUC_REF.
                SucRef = Factura;

                // Bucle for para actualizar la Base de Datos
                // Entry pass. It writes the last purchase date and cost, a line, a cost layer, a
                // stock increase and an average cost recalculation in the destination.
                for (I = 0; I < dgvArticulos.Rows.Count; I++)
                {
                    // Rows are filtered through the origin catalog, exactly as in the exit pass,
                    // so the same set of articles is written on both sides.
                    if (VaArtServ(conexionOrigen, dgvArticulos.Rows[I].Cells["c6"].Value.ToString())==true)
                    {
                        string Ins1 = "UPDATE tblCatArticulos SET FEC_UCO=" + GenerarFecha(System.DateTime.Now, mem1) + " WHERE COD1_ART='" + TextoSql(dgvArticulos.Rows[I].Cells["c6"].Value.ToString()) + "';";
                        PS_Conexiones.Conexiones.DevuelveDataTable(ConexionProcesarDestino, "SELECT COD1_ART,EQV_UND,COD_UND FROM tblUndCosPreArt WHERE COD1_ART='" + TextoSql(dgvArticulos.Rows[I].Cells["c6"].Value.ToString()) + "';");
                        PS_Conexiones.Conexiones.EjecutaSentencia(ConexionProcesarDestino, Ins1);

                        PreVta = Convert.ToDecimal(dgvArticulos.Rows[I].Cells["CantidadPrecio"].Value.ToString());

                        Cot = PreVta;
                        // COS_UCO is updated only for the row's own unit code; other units of the
                        // same article keep their previous last cost.
                        string ins2 = "UPDATE tblUndCosPreArt SET COS_UCO=" + Cot + " WHERE COD1_ART='" + TextoSql(dgvArticulos.Rows[I].Cells["c6"].Value.ToString()) + "' AND COD_UND='" + TextoSql(dgvArticulos.Rows[I].Cells["c4"].Value.ToString()) + "';";
                        PS_Conexiones.Conexiones.EjecutaSentencia(ConexionProcesarDestino, ins2);

                        // Obtener COD_MON desde tblCatArticulos a través de la conexión de destino
                        CodMonTxt = PS_Conexiones.Conexiones.DevuelveValorConSentencia(ConexionProcesarDestino, "SELECT COD_MON FROM tblCatArticulos WHERE COD1_ART='" + TextoSql(dgvArticulos.Rows[I].Cells["c6"].Value.ToString()) + "';");

                        // When the destination article has no COD_MON, currency 1 is used, and the
                        // rate is then read for that currency.
                        CodMonPrv = (CodMonTxt != null && CodMonTxt != "") ? Convert.ToInt32(CodMonTxt) : 1;

                        TipCamTxt = PS_Conexiones.Conexiones.DevuelveValorConSentencia(ConexionProcesarDestino, "SELECT TIP_CAM FROM tblMonedas WHERE COD_MON=" + CodMonPrv + ";");

                        // A missing rate falls back to 1, so the entry cost layer always gets a
                        // nonzero rate even when tblMonedas has no row.
                        TipCamPrv = (TipCamTxt != null && TipCamTxt != "") ? Convert.ToDecimal(TipCamTxt) : Convert.ToDecimal(1);

                        ArtDes = dgvArticulos.Rows[I].Cells["c6"].Value.ToString();

                        // Calcular el costo entrante
                        CosGpo = Convert.ToDecimal(dgvArticulos.Rows[I].Cells["c2"].Value.ToString()) * Convert.ToDecimal(dgvArticulos.Rows[I].Cells["EQV_UND"].Value.ToString());

                        // Llamada a ArticuloConCaducidadActiva
                        Art.ArticuloConCaducidadActiva(ConSal, ref ArtDes);

                        // Quantity, unit, price and equivalence are read directly from the grid
                        // cells here rather than through the locals used in the exit pass, and
                        // TC_ART is fixed at 1.
                        string CadenaInsercion = "INSERT INTO tblRenAlmacen (NUM_MOV,REF_MOV,COD_ALM,ALM_REF,COD1_ART,CAN_REN,COD_UND,COS_UNI,COD_USU,FOL_GRL,EQV_UND,SUC_REF,TC_ART,NUM_LOT,FEC_CAD,NUM_PEDIM,FEC_PEDIM) VALUES (" + SisDer + ",'" + TextoSql(RefMovDes) + "','" + TextoSql(AlmRef) + "','" + TextoSql(CodAlm) + "','" + TextoSql(dgvArticulos.Rows[I].Cells["c6"].Value.ToString()) + "'," + Convert.ToDecimal(dgvArticulos.Rows[I].Cells["c2"].Value.ToString()) + ",'" + TextoSql(dgvArticulos.Rows[I].Cells["c4"].Value.ToString()) + "'," + Convert.ToDecimal(dgvArticulos.Rows[I].Cells["CantidadPrecio"].Value.ToString()) + ",'" + TextoSql(CodUsuAplica) + "','" + TextoSql(FecAplica) + "'," + Convert.ToDecimal(dgvArticulos.Rows[I].Cells["EQV_UND"].Value.ToString()) + ",'" + TextoSql(SucRef) + "'," + Convert.ToDecimal(1) + ",'','18000101','',";
                        CadenaInsercion += GenerarFecha(System.DateTime.Now, mem1) + ");";

                        PS_Conexiones.Conexiones.EjecutaSentencia(ConexionProcesarDestino, CadenaInsercion);

                        // Llamada a la función para grabar la capa de costos
                        // The layer takes article, quantity, unit and equivalence from the grid row its
                        // exit line was written from.
                        DateTime fechaMovimiento = Convert.ToDateTime(FecMov);
                        ((PS_FuncionesVB._clsCostos)Costos).GrabarCapaDeCostos(ref ConSal, RefMovDes, GenerarFecha(System.DateTime.Now, mem1), Proce, dgvArticulos.Rows[I].Cells["c6"].Value.ToString(), Convert.ToDecimal(dgvArticulos.Rows[I].Cells["c2"].Value.ToString()), dgvArticulos.Rows[I].Cells["c4"].Value.ToString(), Convert.ToDecimal(dgvArticulos.Rows[I].Cells["EQV_UND"].Value.ToString()), PreVta, Convert.ToInt16(CodMonPrv), TipCamPrv, AlmRef, 0, CosGpo, "", "'18000101'", "", MiteVo.Formatos.GenerarFecha(System.DateTime.Now, mem1));

                        // Llamada a una función para actualizar la existencia
                        PS_Almacen.Almacenes.ActualizarExistencia(ConexionProcesarDestino, CosGpo, dgvArticulos.Rows[I].Cells["c6"].Value.ToString(), AlmRef, true);

                        // Llamada a la función para calcular el costo promedio
                        ((PS_FuncionesVB._clsCostos)Costos).CalCostoPromedioNET(dgvArticulos.Rows[I].Cells["c6"].Value.ToString(), ConSal, GenerarFecha(System.DateTime.Now, mem1));
                    }
                }
            }
        }
        /// <summary>
        /// Stops at the first grid row whose article passes VaArtServ, issuing one query per row
        /// until then. An empty grid returns false.
        /// </summary>
        private bool VerificaArtServ(System.Data.Common.DbConnection conexionOrigen) {
            bool EsServicio = false;
            string art = "";
            foreach (DataGridViewRow row in dgvArticulos.Rows) {
                art = row.Cells["c6"].Value.ToString();
                if (VaArtServ(conexionOrigen, art: art)==true) {
                    EsServicio = true;
                    break;
                }
            }
            return EsServicio;
        }
        /// <summary>
        /// Returns true only when tblCatArticulos yields exactly the text 0 for ES_SERVICIO on this
        /// article code; any other value, including no matching row, gives false.
        /// </summary>
        private bool VaArtServ(System.Data.Common.DbConnection conexionOrigen, string art) {
            bool EsServicio = false;
            string AntPrv = "";
            AntPrv = PS_Conexiones.Conexiones.DevuelveValorConSentencia(conexionOrigen, "SELECT ES_SERVICIO FROM tblCatArticulos WHERE COD1_ART = '" + TextoSql(art) + "';");
            if (AntPrv == "0")
            {
                EsServicio = true;
            }
            return EsServicio;
        }
    }
}
