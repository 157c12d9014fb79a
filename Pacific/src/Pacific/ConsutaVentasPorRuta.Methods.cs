/*
 * Builds the sales-by-route report in the VIEWPR32 preview control in one of three layouts: one
 * line per sales document grouped by route, one line per route, or a single grand total. Preview
 * draws the common header and the chosen sub-header, then hands off to the layout method. That
 * method queries sales documents joined to settlement, client, route, seller and truck tables,
 * filtered by the date range and by the optional route list, seller and vehicle, and adds up each
 * document's returns from tblRenVentas. The layouts share the vertical cursor iRen with
 * SaltoDePagina, which exports the finished page as an EMF file under AppPath\TEMP once iRen
 * passes LengthPage. When drawing ends, Preview re-imports every exported page, stamps it with its
 * number and the page count, deletes the files and shows page 1.
 */
using System;
using System.Text;

namespace Pacific
{
    using AxVIEWPR32Lib;
    using VIEWPR32Lib;
    using System.Data.Common;
    using System.Windows.Forms;
    using System.Drawing;
    using MiteVo;

    public class ConsultaVentasPorRuta : Consulta
    {

        #region Propiedades

        /// <summary>
        /// Vertical limit for iRen, in the preview's drawing units. After a layout advances iRen
        /// past it, SaltoDePagina closes the page. At 250 units per row, counting from 0, that is
        /// at most 56 rows.
        /// </summary>
        private static decimal LengthPage = 14000;

        /// <summary>
        /// Layout that Preview draws. It defaults to the detailed, per-document layout.
        /// </summary>
        private TypeReport type = TypeReport.Detallado;
        public TypeReport Type
        {
            get { return type; }
            set { type = value; }
        }
        #endregion

        #region Constructores

        /// <summary>
        /// Creates the DataBase object for companyId, rooted at AppPath and given
        /// conexionDelfinEmpresas. It then calls GetDatosEmpresa before any report is drawn.
        /// </summary>
        public ConsultaVentasPorRuta(string AppPath, short companyId, string conexionBDEmpresas)
        {
            this.AppPath = AppPath;

            this.conexionDelfinEmpresas = "";
            DB = new DataBase(this.AppPath, companyId, conexionDelfinEmpresas);

            GetDatosEmpresa();
        } 
        #endregion

        #region Metodos públicos
        /// <summary>
        /// Runs in two passes. First it draws the report, exporting each full page to a temporary
        /// EMF file. Then it rebuilds the document from those files, because the page count is
        /// known only after the last row.
        /// </summary>
        public override void Preview()
        {
            base.Preview();

            iRen = 0;
            int i = 0;
            iNumPags = 0;
            sPrefijoVP = "";

            // Page numbering starts at 1. The prefix is the current time as six digits: for
            // example, 09:05:07 gives "090507", so pages go to TEMP\090507_1.emf,
            // TEMP\090507_2.emf and so on.
            iNumPags = 1;
            sPrefijoVP = DateTime.Now.Hour.ToString("0#") + DateTime.Now.Minute.ToString("0#") + DateTime.Now.Second.ToString("0#");

            objPreview.Show();
            objPreview.Preview.StartDoc();

            DrawEncabezado("Ventas Por Ruta");

            // A Type outside the three cases draws only the header, and the page is still exported
            // as page 1.
            switch (Type)
            {
                case TypeReport.Detallado:
                    this.DrawSubHeaderDetallado();
                    this.Detallado();
                    break;

                case TypeReport.Resumido:
                    this.DrawSubHeaderResumido();
                    this.Resumido();
                    break;

                case TypeReport.Global:
                    this.DrawSubHeaderGlobal();
                    this.Global();
                    break;

                default:
                    break;
            }

            // SaltoDePagina exports only pages it closes, so the page still open, numbered
            // iNumPags, is exported here.
            objPreview.Preview.EndDoc();
            objPreview.Preview.ExportPage(AppPath + "\\TEMP\\" + sPrefijoVP + "_" + iNumPags + ".emf", 1);

            // The drawn document is cancelled and a new one is started, so the final output is
            // built only from the exported files.
            objPreview.Preview.Action = VIEWPR32Lib.enumAction.VPR_PRN_CANCEL;
            objPreview.Preview.StartDoc();

            objPreview.Preview.ForeColor = System.Drawing.Color.Blue;
            objPreview.Preview.FontName = VIEWPR32Lib.enumFontName.VPR_COURIER_NEW;
            objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VPR_ALIGN_LEFT;
            objPreview.Preview.FontBold = false;
            objPreview.Preview.FontSize = 8;

            i = 1;

            // With iNumPags 3, files _1 to _3 are imported in order and stamped "Página  : 1 / 3"
            // through "3 / 3". Each file is deleted right after it is imported.
            while (i <= iNumPags)
            {

                objPreview.Preview.ImportPage(AppPath + "\\TEMP\\" + sPrefijoVP + "_" + i + ".emf");
                objPreview.Preview.DrawText(7000, 720, "Página  : " + i + " / " + iNumPags);
                System.IO.File.Delete(AppPath + "\\TEMP\\" + sPrefijoVP + "_" + i + ".emf");

                // A new page is added only between imported pages, so no blank page follows the
                // last one.
                if (i < iNumPags)
                    objPreview.Preview.NewPage();

                i++;


            }

            objPreview.Preview.EndDoc();

            objPreview.Preview.Action = VIEWPR32Lib.enumAction.VPR_PRN_CANCEL;

            // Opens the preview on the first page and sets the page label to match, e.g. "Página:
            // 1/3".
            objPreview.Preview.CurrentPage = 1;
            objPreview.Preview.Preview();

            objPreview.NumberPage.Text = "Página: 1/" + iNumPags;

        }


        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal; for
        /// example, O'Brien becomes O''Brien. A null value becomes an empty string.
        /// </summary>
        private static string SqlTexto(string valor)
        {
            return valor == null ? "" : valor.Replace("'", "''");
        }


        /// <summary>
        /// Detailed layout: one line per sales document with its sale total and returns. Documents
        /// are grouped under a route header, with a TOTAL line after each route and TOTAL GLOBAL at
        /// the end.
        /// </summary>
        private void Detallado()
        {

            // totalVentas and totalDevoluciones hold the current route's subtotals. They are
            // folded into the global totals and reset at each route change.
            decimal totalVentas = 0;
            decimal totalDevoluciones = 0;

            decimal totalVentasGlobal = 0;
            decimal totalDevolucionesGlobal = 0;
            // COD_RUTA of the previous row. While it is empty, no row has been read yet.
            String rutaDes = "";


            objPreview.Preview.FontSize = 7;


            DbConnection connection = DB.CreateDBConnection();

            // Sorting by route first keeps each route's documents together, which the route-change
            // test in the read loop depends on.
            String sOrderBy = " ORDER BY tblRutas.COD_RUTA, tblGralVentas.REF_DOC, tblGralVentas.FEC_DOC";
            String sWhere = "";



            String sSelect = "SELECT tblGralVentas.REF_DOC, tblGralVentas.FEC_DOC, tblCatClientes.NOM_CLI, tblGralVentas.TOT_DOC, tblRutas.DES_RUTA, tblVendedores.NOM_VEN, tblRutas.COD_RUTA, tblCamiones.DES_CAM " +
                                    " FROM ((((tblGralVentas INNER JOIN tblLiquidaciones ON tblGralVentas.FOL_LIQ=tblLiquidaciones.FOL_LIQ) " +
                                    " INNER JOIN tblCatClientes ON tblGralVentas.COD_CLI=tblCatClientes.COD_CLI) " +
                                    " INNER JOIN tblRutas ON tblLiquidaciones.RUTA=tblRutas.COD_RUTA) " +
                                    " INNER JOIN tblVendedores ON tblLiquidaciones.COD_VEN=tblVendedores.COD_VEN) " +
                                    " INNER JOIN tblCamiones ON tblLiquidaciones.COD_VEH=tblCamiones.NUM_CAM  ";

            #region Sección WHERE

            // Builds a quoted, comma-separated list of the selected routes. For example, routes 01
            // and 02 give '01','02', followed by a trailing comma.
            if (rutas.Count > 0)
            {
                foreach (string ruta in rutas)
                {
                    sWhere = sWhere + "'" + SqlTexto(ruta) + "',";
                }
            }

            // Drops the trailing comma and wraps the list in an IN condition. With no routes
            // selected, sWhere stays empty.
            if (sWhere.Length > 0)
            {
                sWhere = sWhere.Substring(0, sWhere.Length - 1);
                sWhere = " tblRutas.COD_RUTA IN (" + sWhere + ")";
            }

            // The seller condition gets an AND only if a route condition precedes it. The vehicle
            // condition below follows the same rule.
            if (vendedor.Length > 0)
            {
                if (sWhere.Length > 0)
                {
                    sWhere = sWhere + " AND tblVendedores.COD_VEN='" + SqlTexto(vendedor) + "'";
                }
                else
                {
                    sWhere = sWhere + " tblVendedores.COD_VEN='" + SqlTexto(vendedor) + "'";
                }
            }

            if (vehiculo.Length > 0)
            {
                if (sWhere.Length > 0)
                {
                    sWhere = sWhere + " AND tblCamiones.NUM_CAM='" + SqlTexto(vehiculo) + "'";
                }
                else
                {
                    sWhere = sWhere + " tblCamiones.NUM_CAM='" + SqlTexto(vehiculo) + "'";
                }
            }

            #endregion

            // The provider number from DB is passed to GenerarFecha along with each date of the
            // range.
            byte DataProviderEngineID = DB.ProviderNumber;

            // The date range is always present, so the query always has a WHERE clause. BETWEEN
            // includes both end dates, and any route, seller or vehicle conditions are appended
            // after it with AND.
            if (sWhere.Length > 0)
            {
                sWhere = " WHERE  tblGralVentas.FEC_DOC BETWEEN " + MiteVo.Formatos.GenerarFecha(fechaInicial, DataProviderEngineID) + " AND " + MiteVo.Formatos.GenerarFecha(fechaFinal, DataProviderEngineID) + " AND " + sWhere;
            }
            else
            {
                sWhere = " WHERE  tblGralVentas.FEC_DOC BETWEEN " + MiteVo.Formatos.GenerarFecha(fechaInicial, DataProviderEngineID) + " AND " + MiteVo.Formatos.GenerarFecha(fechaFinal, DataProviderEngineID);
            }



            connection.Open();

            // The main reader stays open on this connection for the whole loop, and the
            // per-document returns queries run on the same connection.
            DbDataReader reader = DB.ExecuteReader(sSelect + sWhere + sOrderBy, connection);




            while (reader.Read())
            {

                // Runs on the first row and on every change of COD_RUTA. It draws the route header
                // in the 8-point style.
                if ((rutaDes == "") || (rutaDes != reader["COD_RUTA"].ToString()))
                {
                    objPreview.Preview.ForeColor = System.Drawing.Color.Blue;
                    objPreview.Preview.FontName = VIEWPR32Lib.enumFontName.VPR_COURIER_NEW;
                    objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VPR_ALIGN_LEFT;
                    objPreview.Preview.FontBold = false;
                    objPreview.Preview.FontSize = 8;

                    // A previous route exists and has just ended. Its TOTAL line is printed, its
                    // subtotals are added to the global totals and reset, and the cursor moves
                    // down a row.
                    if ((rutaDes != "") && (rutaDes != reader["COD_RUTA"].ToString()))
                    {
                        objPreview.Preview.DrawText(5500, iRen, "TOTAL");
                        objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VPR_ALIGN_RIGHT;
                        objPreview.Preview.DrawText(7650, iRen, FunctionStatic.Formatea(totalVentas.ToString("#,##0.00"), 10, 2));
                        objPreview.Preview.DrawText(9700, iRen, FunctionStatic.Formatea(totalDevoluciones.ToString("#,##0.00"), 10, 2));
                        objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VPR_ALIGN_LEFT;
                        totalVentasGlobal += totalVentas;
                        totalVentas = 0;

                        totalDevolucionesGlobal += totalDevoluciones;
                        totalDevoluciones = 0;

                        iRen += 250;

                        if (iRen > LengthPage)
                        {
                            this.SaltoDePagina(TypeReport.Detallado);
                        }

                    }

                    // Seller and vehicle names appear in the route header only when the report is
                    // filtered by them. Their values come from the route's first row.
                    objPreview.Preview.DrawText(0, iRen, "Ruta : " + FunctionStatic.Formatea(reader["DES_RUTA"].ToString(), 25, 1));
                    if (vendedor.Length > 0) objPreview.Preview.DrawText(3300, iRen, "Vendedor : " + FunctionStatic.Formatea(reader["NOM_VEN"].ToString(), 25, 1));
                    if (vehiculo.Length > 0) objPreview.Preview.DrawText(7200, iRen, "Vehiculo : " + FunctionStatic.Formatea(reader["DES_CAM"].ToString(), 25, 1));
                    iRen += 250;

                    if (iRen > LengthPage)
                    {
                        this.SaltoDePagina(TypeReport.Detallado);
                    }

                    objPreview.Preview.FontSize = 7;
                    objPreview.Preview.RestoreAttributes();
                }


                // Document line: reference, short date and client name on the left, then the sale
                // total right-aligned at 7600.
                objPreview.Preview.FontSize = 7;
                objPreview.Preview.DrawText(0, iRen, reader.GetString(0));
                objPreview.Preview.DrawText(1800, iRen, reader.GetDateTime(1).ToShortDateString());
                objPreview.Preview.DrawText(2800, iRen, FunctionStatic.Formatea(reader.GetString(2), 40, 1));

                objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VPR_ALIGN_RIGHT;
                objPreview.Preview.DrawText(7600, iRen, FunctionStatic.Formatea(Convert.ToString(reader.GetDecimal(3).ToString("#,##0.00")), 10, 2));
                decimal devolucion = 0;

                // Fetches only the lines of this document that have a returned quantity (CAN_DEV >
                // 0). The document is matched by REF_DOC, escaped with SqlTexto.
                DbDataReader readerDevo = DB.ExecuteReader("SELECT CAN_DEV, CAN_ART, IMP1_REG, IMP2_REG, PCIO_VEN FROM tblRenVentas WHERE tblRenVentas.REF_DOC='" + SqlTexto(reader.GetString(0)) + "'  AND tblRenVentas.CAN_DEV>0", connection);
                if (readerDevo.HasRows == true)
                {
                    while (readerDevo.Read())
                    {
                        // Per line, each tax amount of the line is divided by the quantity sold and
                        // rounded to 4 places, then added to the unit price and multiplied by the
                        // quantity returned. For example, IMP1_REG 30, IMP2_REG 10, PCIO_VEN 100,
                        // CAN_ART 4 and CAN_DEV 2 give (7.5 + 2.5 + 100) × 2 = 220.
                        devolucion += (Math.Round(Convert.ToDecimal(readerDevo["IMP1_REG"]) / Convert.ToDecimal(readerDevo["CAN_ART"]), 4) + Math.Round(Convert.ToDecimal(readerDevo["IMP2_REG"]) / Convert.ToDecimal(readerDevo["CAN_ART"]), 4) + Convert.ToDecimal(readerDevo["PCIO_VEN"])) * Convert.ToDecimal(readerDevo["CAN_DEV"]);
                    }
                    // The returns column is drawn in both branches, so a document with no returned
                    // lines shows 0.00.
                    objPreview.Preview.DrawText(9650, iRen, FunctionStatic.Formatea(devolucion.ToString("#,##0.00"), 10, 2));
                }
                else
                    objPreview.Preview.DrawText(9650, iRen, FunctionStatic.Formatea(devolucion.ToString("#,##0.00"), 10, 2));


                objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VPR_ALIGN_LEFT;

                // Adds this document to the current route's subtotals. It records the route so the
                // next row can detect a change.
                totalVentas += Convert.ToDecimal(reader["TOT_DOC"]);
                totalDevoluciones += devolucion;

                rutaDes = reader["COD_RUTA"].ToString();


                // Each document line takes one 250-unit row and may trigger a page break with the
                // detailed sub-header.
                iRen += 250;


                if (iRen > LengthPage)
                {
                    this.SaltoDePagina(TypeReport.Detallado);
                }
            }

            reader.Close();
            connection.Close();


            // The last route's subtotals were not folded in inside the loop, so they are added
            // here. With no rows at all, every total prints as 0.00.
            totalVentasGlobal += totalVentas;
            totalDevolucionesGlobal += totalDevoluciones;

            if (iRen > LengthPage)
            {
                this.SaltoDePagina(TypeReport.Detallado);
            }

            objPreview.Preview.ForeColor = System.Drawing.Color.Blue;
            objPreview.Preview.FontName = VIEWPR32Lib.enumFontName.VPR_COURIER_NEW;
            objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VPR_ALIGN_LEFT;
            objPreview.Preview.FontBold = false;
            objPreview.Preview.FontSize = 8;

            // Prints the last route's TOTAL line, then TOTAL GLOBAL one row below it.
            objPreview.Preview.DrawText(5500, iRen, "TOTAL");
            objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VPR_ALIGN_RIGHT;
            objPreview.Preview.DrawText(7650, iRen, FunctionStatic.Formatea(totalVentas.ToString("#,##0.00"), 10, 2));
            objPreview.Preview.DrawText(9700, iRen, FunctionStatic.Formatea(totalDevoluciones.ToString("#,##0.00"), 10, 2));
            iRen += 250;

            objPreview.Preview.DrawText(5400, iRen, "TOTAL GLOBAL");
            objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VPR_ALIGN_RIGHT;
            objPreview.Preview.DrawText(7650, iRen, FunctionStatic.Formatea(totalVentasGlobal.ToString("#,##0.00"), 10, 2));
            objPreview.Preview.DrawText(9700, iRen, FunctionStatic.Formatea(totalDevolucionesGlobal.ToString("#,##0.00"), 10, 2));
            objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VPR_ALIGN_LEFT;

        }

        /// <summary>
        /// Summary layout: one line per route with its sales and returns. No document lines are
        /// drawn. Documents are still read one by one so the returns can be computed per document.
        /// </summary>
        private void Resumido()
        {

            decimal totalVentas = 0;
            decimal totalDevoluciones = 0;

            decimal totalVentasGlobal = 0;
            decimal totalDevolucionesGlobal = 0;
            String rutaDes = "";


            objPreview.Preview.FontSize = 7;


            DbConnection connection = DB.CreateDBConnection();

            String sOrderBy = " ORDER BY tblRutas.COD_RUTA, tblGralVentas.REF_DOC, tblGralVentas.FEC_DOC";
            String sWhere = "";



            String sSelect = "SELECT tblGralVentas.REF_DOC, tblGralVentas.FEC_DOC, tblCatClientes.NOM_CLI, tblGralVentas.TOT_DOC, tblRutas.DES_RUTA, tblVendedores.NOM_VEN, tblRutas.COD_RUTA, tblCamiones.DES_CAM " +
                                    " FROM ((((tblGralVentas INNER JOIN tblLiquidaciones ON tblGralVentas.FOL_LIQ=tblLiquidaciones.FOL_LIQ) " +
                                    " INNER JOIN tblCatClientes ON tblGralVentas.COD_CLI=tblCatClientes.COD_CLI) " +
                                    " INNER JOIN tblRutas ON tblLiquidaciones.RUTA=tblRutas.COD_RUTA) " +
                                    " INNER JOIN tblVendedores ON tblLiquidaciones.COD_VEN=tblVendedores.COD_VEN) " +
                                    " INNER JOIN tblCamiones ON tblLiquidaciones.COD_VEH=tblCamiones.NUM_CAM  ";

            #region Sección WHERE

            if (rutas.Count > 0)
            {
                foreach (string ruta in rutas)
                {
                    sWhere = sWhere + "'" + SqlTexto(ruta) + "',";
                }
            }

            if (sWhere.Length > 0)
            {
                sWhere = sWhere.Substring(0, sWhere.Length - 1);
                sWhere = " tblRutas.COD_RUTA IN (" + sWhere + ")";
            }

            if (vendedor.Length > 0)
            {
                if (sWhere.Length > 0)
                {
                    sWhere = sWhere + " AND tblVendedores.COD_VEN='" + SqlTexto(vendedor) + "'";
                }
                else
                {
                    sWhere = sWhere + " tblVendedores.COD_VEN='" + SqlTexto(vendedor) + "'";
                }
            }

            if (vehiculo.Length > 0)
            {
                if (sWhere.Length > 0)
                {
                    sWhere = sWhere + " AND tblCamiones.NUM_CAM='" + SqlTexto(vehiculo) + "'";
                }
                else
                {
                    sWhere = sWhere + " tblCamiones.NUM_CAM='" + SqlTexto(vehiculo) + "'";
                }
            }

            #endregion

            byte DataProviderEngineID = DB.ProviderNumber;

            if (sWhere.Length > 0)
            {
                sWhere = " WHERE  tblGralVentas.FEC_DOC BETWEEN " + MiteVo.Formatos.GenerarFecha(fechaInicial, DataProviderEngineID) + " AND " + MiteVo.Formatos.GenerarFecha(fechaFinal, DataProviderEngineID) + " AND " + sWhere;
            }
            else
            {
                sWhere = " WHERE  tblGralVentas.FEC_DOC BETWEEN " + MiteVo.Formatos.GenerarFecha(fechaInicial, DataProviderEngineID) + " AND " + MiteVo.Formatos.GenerarFecha(fechaFinal, DataProviderEngineID);
            }



            connection.Open();

            DbDataReader reader = DB.ExecuteReader(sSelect + sWhere + sOrderBy, connection);




            while (reader.Read())
            {

                // Only the route header is drawn here. It does not advance iRen, so the route's
                // totals later land on the same line.
                if ((rutaDes == "") || (rutaDes != reader["COD_RUTA"].ToString()))
                {
                    objPreview.Preview.ForeColor = System.Drawing.Color.Blue;
                    objPreview.Preview.FontName = VIEWPR32Lib.enumFontName.VPR_COURIER_NEW;
                    objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VPR_ALIGN_LEFT;
                    objPreview.Preview.FontBold = false;
                    objPreview.Preview.FontSize = 8;

                    // When the route changes, the finished route's totals are printed on the line
                    // that holds its header, right-aligned at 7600 and 9650. The cursor then drops
                    // one row for the next route.
                    if ((rutaDes != "") && (rutaDes != reader["COD_RUTA"].ToString()))
                    {
                        objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VPR_ALIGN_RIGHT;
                        objPreview.Preview.DrawText(7600, iRen, FunctionStatic.Formatea(totalVentas.ToString("#,##0.00"), 10, 2));
                        objPreview.Preview.DrawText(9650, iRen, FunctionStatic.Formatea(totalDevoluciones.ToString("#,##0.00"), 10, 2));
                        objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VPR_ALIGN_LEFT;
                        totalVentasGlobal += totalVentas;
                        totalVentas = 0;

                        totalDevolucionesGlobal += totalDevoluciones;
                        totalDevoluciones = 0;

                        iRen += 250;
                        if (iRen > LengthPage)
                        {
                            this.SaltoDePagina(TypeReport.Resumido);
                        }

                    }

                    // The route name goes at the left of the current line, with no iRen step after
                    // it.
                    objPreview.Preview.DrawText(0, iRen, "Ruta : " + FunctionStatic.Formatea(reader["DES_RUTA"].ToString(), 25, 1));
                    if (vendedor.Length > 0) objPreview.Preview.DrawText(3300, iRen, "Vendedor : " + FunctionStatic.Formatea(reader["NOM_VEN"].ToString(), 25, 1));
                    if (vehiculo.Length > 0) objPreview.Preview.DrawText(7200, iRen, "Vehiculo : " + FunctionStatic.Formatea(reader["DES_CAM"].ToString(), 25, 1));

                    objPreview.Preview.FontSize = 7;
                    objPreview.Preview.RestoreAttributes();
                }


                objPreview.Preview.FontSize = 7;

                // Unlike the detailed layout, nothing is drawn per document. Only the accumulated
                // subtotals matter.
                decimal devolucion = 0;

                DbDataReader readerDevo = DB.ExecuteReader("SELECT CAN_DEV, CAN_ART, IMP1_REG, IMP2_REG, PCIO_VEN FROM tblRenVentas WHERE tblRenVentas.REF_DOC='" + SqlTexto(reader.GetString(0)) + "'  AND tblRenVentas.CAN_DEV>0", connection);
                if (readerDevo.HasRows)
                {
                    while (readerDevo.Read())
                    {
                        // Same return valuation as the detailed layout, per line:
                        // (IMP1_REG/CAN_ART rounded to 4 + IMP2_REG/CAN_ART rounded to 4 +
                        // PCIO_VEN) × CAN_DEV.
                        devolucion += (Math.Round(Convert.ToDecimal(readerDevo["IMP1_REG"]) / Convert.ToDecimal(readerDevo["CAN_ART"]), 4) + Math.Round(Convert.ToDecimal(readerDevo["IMP2_REG"]) / Convert.ToDecimal(readerDevo["CAN_ART"]), 4) + Convert.ToDecimal(readerDevo["PCIO_VEN"])) * Convert.ToDecimal(readerDevo["CAN_DEV"]);
                    }
                }
                else
                {
                    // A document with no returned lines contributes 0 to the returns; only the
                    // alignment is reset.
                    objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VPR_ALIGN_LEFT;
                }

                totalVentas += Convert.ToDecimal(reader["TOT_DOC"]);
                totalDevoluciones += devolucion;

                // Stores the route so that the next row's comparison can tell when this route's
                // line is complete.
                rutaDes = reader["COD_RUTA"].ToString();
            }

            reader.Close();
            connection.Close();


            // Folds the last route into the global totals. Its own totals are still to be printed.
            totalVentasGlobal += totalVentas;
            totalDevolucionesGlobal += totalDevoluciones;

            if (iRen > LengthPage)
            {
                this.SaltoDePagina(TypeReport.Resumido);
            }

            objPreview.Preview.ForeColor = System.Drawing.Color.Blue;
            objPreview.Preview.FontName = VIEWPR32Lib.enumFontName.VPR_COURIER_NEW;
            objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VPR_ALIGN_LEFT;
            objPreview.Preview.FontBold = false;
            objPreview.Preview.FontSize = 8;

            objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VPR_ALIGN_RIGHT;
            // Prints the last route's totals on its header line, then moves down one row for TOTAL
            // GLOBAL.
            objPreview.Preview.DrawText(7600, iRen, FunctionStatic.Formatea(totalVentas.ToString("#,##0.00"), 10, 2));
            objPreview.Preview.DrawText(9650, iRen, FunctionStatic.Formatea(totalDevoluciones.ToString("#,##0.00"), 10, 2));
            iRen += 250;

            objPreview.Preview.DrawText(5400, iRen, "TOTAL GLOBAL");
            objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VPR_ALIGN_RIGHT;
            objPreview.Preview.DrawText(7600, iRen, FunctionStatic.Formatea(totalVentasGlobal.ToString("#,##0.00"), 10, 2));
            objPreview.Preview.DrawText(9650, iRen, FunctionStatic.Formatea(totalDevolucionesGlobal.ToString("#,##0.00"), 10, 2));
            objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VPR_ALIGN_LEFT;
        }

        /// <summary>
        /// Global layout: no route or document lines, only the grand total of sales and returns
        /// over all matching documents.
        /// </summary>
        private void Global()
        {

            decimal ventas = 0;
            decimal devoluciones = 0;

            decimal totalVentasGlobal = 0;
            decimal totalDevolucionesGlobal = 0;


            objPreview.Preview.FontSize = 7;


            // Uses the same query, filters and ordering as the other layouts. Only the totals are
            // used.
            DbConnection connection = DB.CreateDBConnection();

            String sOrderBy = " ORDER BY tblRutas.COD_RUTA, tblGralVentas.REF_DOC, tblGralVentas.FEC_DOC";
            String sWhere = "";



            String sSelect = "SELECT tblGralVentas.REF_DOC, tblGralVentas.FEC_DOC, tblCatClientes.NOM_CLI, tblGralVentas.TOT_DOC, tblRutas.DES_RUTA, tblVendedores.NOM_VEN, tblRutas.COD_RUTA, tblCamiones.DES_CAM " +
                                    " FROM ((((tblGralVentas INNER JOIN tblLiquidaciones ON tblGralVentas.FOL_LIQ=tblLiquidaciones.FOL_LIQ) " +
                                    " INNER JOIN tblCatClientes ON tblGralVentas.COD_CLI=tblCatClientes.COD_CLI) " +
                                    " INNER JOIN tblRutas ON tblLiquidaciones.RUTA=tblRutas.COD_RUTA) " +
                                    " INNER JOIN tblVendedores ON tblLiquidaciones.COD_VEN=tblVendedores.COD_VEN) " +
                                    " INNER JOIN tblCamiones ON tblLiquidaciones.COD_VEH=tblCamiones.NUM_CAM  ";

            #region Sección WHERE

            if (rutas.Count > 0)
            {
                foreach (string ruta in rutas)
                {
                    sWhere = sWhere + "'" + SqlTexto(ruta) + "',";
                }
            }

            if (sWhere.Length > 0)
            {
                sWhere = sWhere.Substring(0, sWhere.Length - 1);
                sWhere = " tblRutas.COD_RUTA IN (" + sWhere + ")";
            }

            if (vendedor.Length > 0)
            {
                if (sWhere.Length > 0)
                {
                    sWhere = sWhere + " AND tblVendedores.COD_VEN='" + SqlTexto(vendedor) + "'";
                }
                else
                {
                    sWhere = sWhere + " tblVendedores.COD_VEN='" + SqlTexto(vendedor) + "'";
                }
            }

            if (vehiculo.Length > 0)
            {
                if (sWhere.Length > 0)
                {
                    sWhere = sWhere + " AND tblCamiones.NUM_CAM='" + SqlTexto(vehiculo) + "'";
                }
                else
                {
                    sWhere = sWhere + " tblCamiones.NUM_CAM='" + SqlTexto(vehiculo) + "'";
                }
            }


            #endregion
            byte DataProviderEngineID = DB.ProviderNumber;

            if (sWhere.Length > 0)
            {
                sWhere = " WHERE  tblGralVentas.FEC_DOC BETWEEN " + MiteVo.Formatos.GenerarFecha(fechaInicial, DataProviderEngineID) + " AND " + MiteVo.Formatos.GenerarFecha(fechaFinal, DataProviderEngineID) + " AND " + sWhere;
            }
            else
            {
                sWhere = " WHERE  tblGralVentas.FEC_DOC BETWEEN " + MiteVo.Formatos.GenerarFecha(fechaInicial, DataProviderEngineID) + " AND " + MiteVo.Formatos.GenerarFecha(fechaFinal, DataProviderEngineID);
            }



            connection.Open();

            DbDataReader reader = DB.ExecuteReader(sSelect + sWhere + sOrderBy, connection);




            while (reader.Read())
            {

                // The returns for each document are valued the same way as in the other two
                // layouts.
                decimal devolucion = 0;

                DbDataReader readerDevo = DB.ExecuteReader("SELECT CAN_DEV, CAN_ART, IMP1_REG, IMP2_REG, PCIO_VEN FROM tblRenVentas WHERE tblRenVentas.REF_DOC='" + SqlTexto(reader.GetString(0)) + "'  AND tblRenVentas.CAN_DEV>0", connection);
                if (readerDevo.HasRows)
                {
                    while (readerDevo.Read())
                    {
                        devolucion += (Math.Round(Convert.ToDecimal(readerDevo["IMP1_REG"]) / Convert.ToDecimal(readerDevo["CAN_ART"]), 4) + Math.Round(Convert.ToDecimal(readerDevo["IMP2_REG"]) / Convert.ToDecimal(readerDevo["CAN_ART"]), 4) + Convert.ToDecimal(readerDevo["PCIO_VEN"])) * Convert.ToDecimal(readerDevo["CAN_DEV"]);
                    }

                }


                // Accumulates over all documents with no route grouping. No iRen step is taken, so
                // nothing here can cause a page break.
                ventas += Convert.ToDecimal(reader["TOT_DOC"]);
                devoluciones += devolucion;



            }

            reader.Close();
            connection.Close();


            // ventas and devoluciones are accumulated once, so the global totals equal them.
            totalVentasGlobal += ventas;
            totalDevolucionesGlobal += devoluciones;

            if (iRen > LengthPage)
            {
                this.SaltoDePagina(TypeReport.Global);
            }

            objPreview.Preview.ForeColor = System.Drawing.Color.Blue;
            objPreview.Preview.FontName = VIEWPR32Lib.enumFontName.VPR_COURIER_NEW;
            objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VPR_ALIGN_LEFT;
            objPreview.Preview.FontBold = false;
            objPreview.Preview.FontSize = 8;

            objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VPR_ALIGN_RIGHT;
            // The TOTAL GLOBAL label is right-aligned at 5400, on the row just below the
            // sub-header.
            objPreview.Preview.DrawText(5400, iRen, "TOTAL GLOBAL");
            objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VPR_ALIGN_RIGHT;
            objPreview.Preview.DrawText(7600, iRen, FunctionStatic.Formatea(totalVentasGlobal.ToString("#,##0.00"), 10, 2));
            objPreview.Preview.DrawText(9650, iRen, FunctionStatic.Formatea(totalDevolucionesGlobal.ToString("#,##0.00"), 10, 2));
            objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VPR_ALIGN_LEFT;
        }


        #endregion

        #region Metodos Privados Dibujado

        /// <summary>
        /// Column titles for the detailed layout, at the same x positions the document lines use.
        /// The styling sits between SaveAttributes and RestoreAttributes. It underlines 200 units
        /// below the titles and moves the cursor down one 250-unit row.
        /// </summary>
        private void DrawSubHeaderDetallado()
        {
            objPreview.Preview.SaveAttributes();
            objPreview.Preview.ForeColor = System.Drawing.Color.Blue;
            objPreview.Preview.FontName = VIEWPR32Lib.enumFontName.VPR_COURIER_NEW;
            objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VPR_ALIGN_LEFT;
            objPreview.Preview.FontBold = false;
            objPreview.Preview.FontSize = 8;

            objPreview.Preview.DrawText(0, iRen, "Folio Documento");
            objPreview.Preview.DrawText(1800, iRen, "Fecha");
            objPreview.Preview.DrawText(2800, iRen, "Cliente");
            objPreview.Preview.DrawText(7000, iRen, "Ventas");
            objPreview.Preview.DrawText(8500, iRen, "Devoluciones");

            objPreview.Preview.DrawLine2(0, iRen + 200, 10500, iRen + 200);

            objPreview.Preview.RestoreAttributes();

            iRen += 250;

        }

        /// <summary>
        /// Column titles for the summary layout: route on the left and the two amount columns. It
        /// uses the same underline and 250-unit step as the detailed sub-header.
        /// </summary>
        private void DrawSubHeaderResumido()
        {
            objPreview.Preview.SaveAttributes();
            objPreview.Preview.ForeColor = System.Drawing.Color.Blue;
            objPreview.Preview.FontName = VIEWPR32Lib.enumFontName.VPR_COURIER_NEW;
            objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VPR_ALIGN_LEFT;
            objPreview.Preview.FontBold = false;
            objPreview.Preview.FontSize = 8;

            objPreview.Preview.DrawText(0, iRen, "Ruta");
            objPreview.Preview.DrawText(7000, iRen, "Ventas");
            objPreview.Preview.DrawText(8500, iRen, "Devoluciones");

            objPreview.Preview.DrawLine2(0, iRen + 200, 10500, iRen + 200);

            objPreview.Preview.RestoreAttributes();

            iRen += 250;

        }

        /// <summary>
        /// Amount column titles only, for the grand-total layout.
        /// </summary>
        private void DrawSubHeaderGlobal()
        {
            objPreview.Preview.SaveAttributes();
            objPreview.Preview.ForeColor = System.Drawing.Color.Blue;
            objPreview.Preview.FontName = VIEWPR32Lib.enumFontName.VPR_COURIER_NEW;
            objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VPR_ALIGN_LEFT;
            objPreview.Preview.FontBold = false;
            objPreview.Preview.FontSize = 8;

            objPreview.Preview.DrawText(7000, iRen, "Ventas");
            objPreview.Preview.DrawText(8500, iRen, "Devoluciones");

            objPreview.Preview.DrawLine2(0, iRen + 200, 10500, iRen + 200);

            objPreview.Preview.RestoreAttributes();

            iRen += 250;

        }


        /// <summary>
        /// Ends the current page, exports it as file number iNumPags, then opens a new page and
        /// redraws the report header. Callers invoke it after advancing iRen past LengthPage. For
        /// example, the first break writes _1.emf and leaves iNumPags at 2.
        /// </summary>
        private void SaltoDePagina(TypeReport Encabezado)
        {
            // The cursor returns to the top before the header and sub-header are drawn again.
            iRen = 0;

            objPreview.Preview.EndDoc();
            objPreview.Preview.ExportPage(AppPath + "\\TEMP\\" + sPrefijoVP + "_" + iNumPags + ".emf", 1);
            objPreview.Preview.Action = VIEWPR32Lib.enumAction.VPR_PRN_CANCEL;

            iNumPags++;

            objPreview.Preview.StartDoc();
            DrawEncabezado("Ventas Por Ruta");


            // Only the detailed and summary layouts get their column titles repeated on the new
            // page. The Global case draws none.
            switch (Encabezado)
            {
                case TypeReport.Detallado:
                    DrawSubHeaderDetallado();
                    break;

                case TypeReport.Resumido:
                    DrawSubHeaderResumido();
                    break;

                case TypeReport.Global:
                    break;

                default:
                    break;
            }



        }
        #endregion

    }
}
