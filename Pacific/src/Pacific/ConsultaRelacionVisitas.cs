/*
 * Builds a paged visit report. Preview queries each visit together with its liquidation, seller,
 * route, vehicle, client and optional report. It filters by date range plus any routes,
 * liquidation folio, seller and vehicle that are set, then draws the rows grouped by folio. Each
 * full page is exported to an EMF file under AppPath\TEMP, and SaltoDePagina starts the next page
 * with fresh headings. After the last row, the files are imported into a new document, stamped
 * "Página i / n", and deleted. The fields iRen, iNumPags and sPrefijoVP are shared and advanced by
 * Preview, SaltoDePagina and DrawSubHeader.
 */
namespace Pacific
{
    using AxVIEWPR32Lib;
    using MiteVo;
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Drawing;
    using System.IO;
    using VIEWPR32Lib;

    public class ConsultaRelacionVisitas : Consulta
    {
        // Variables Locales de la Clase
        internal string folioLiquidacion = "";
        // Title of the pages after the first; ConsultaRelacionCargas sets its own.
        internal string titulo = "Relación de Visitas";

        //Propiedades Públicas y/o Solo Lectura
        //Inicializar sin necesidad de guardar en BD.
        public string FolioLiquidacion
        {
            set { folioLiquidacion = value; }
            get { return folioLiquidacion; }
        }

        public ConsultaRelacionVisitas(string AppPath, short companyId, string conexionBDEmpresas)
        {
            this.AppPath = AppPath;
            this.companyId = companyId;
            // conexionDelfinEmpresas is emptied before DB is built from it, and GetDatosEmpresa is
            // called only once DB is assigned.
            this.conexionDelfinEmpresas = "";
            DB = new DataBase(AppPath, companyId, conexionDelfinEmpresas);
            GetDatosEmpresa();
        }

        /// <summary>
        /// Draws the two-line column heading at the current iRen and leaves iRen 500 lower, e.g.
        /// from 0 to 500. SaveAttributes and RestoreAttributes keep its blue 8-point Courier
        /// settings from carrying over to the caller's text. Preview draws each row's fields at the
        /// same x positions, e.g. Cliente at 1000 and Hr Llegada at 3500.
        /// </summary>
        internal virtual void DrawSubHeader()
        {
            objPreview.Preview.SaveAttributes();
            objPreview.Preview.ForeColor = Color.Blue;
            objPreview.Preview.FontName = VIEWPR32Lib.enumFontName.pscCourierNew;
            objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.pscAlignLeft;
            objPreview.Preview.FontBold = false;
            objPreview.Preview.FontSize = 8;
            objPreview.Preview.DrawText(0, iRen, "Folio");
            objPreview.Preview.DrawText(1000, iRen, "Vendedor");
            objPreview.Preview.DrawText(3500, iRen, "Ruta");
            objPreview.Preview.DrawText(5200, iRen, "Fecha");
            objPreview.Preview.DrawText(6350, iRen, "Vehiculo");
            iRen += 250;
            objPreview.Preview.DrawText(1000, iRen, "Cliente");
            objPreview.Preview.DrawText(3500, iRen, "Hr Llegada");
            objPreview.Preview.DrawText(5200, iRen, "Hr Salida");
            objPreview.Preview.DrawText(6350, iRen, "Reportes");
            objPreview.Preview.DrawText(8350, iRen, "Notas");
            // The rule sits 200 below the second heading line, between the labels and the first
            // data row 250 down.
            objPreview.Preview.DrawLine2(0, iRen + 200, 10500, iRen + 200);
            objPreview.Preview.RestoreAttributes();
            iRen += 250;
        }

        /// <summary>
        /// Doubles every single quote so a value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null comes back as null.
        /// </summary>
        private static string Escapar(string valor)
        {
            return valor == null ? valor : valor.Replace("'", "''");
        }

        public override void Preview()
        {
            base.Preview();
            iRen = 0;
            int i = 0;
            this.iNumPags = 0;
            this.sPrefijoVP = "";
            string sFolioLiquidacion = "";
            this.iNumPags = 1;
            // Time-of-day prefix for this run's temp page files, two digits per part, e.g. 9:05:03
            // gives "090503".
            this.sPrefijoVP = DateTime.Now.Hour.ToString("0#") + DateTime.Now.Minute.ToString("0#") + DateTime.Now.Second.ToString("0#");
            objPreview.Show();
            objPreview.Preview.StartDoc();
            DrawEncabezado("Relación de Visitas");
            DrawSubHeader();
            // Sorting by FOL_LIQ first keeps each liquidation's visits together, which the
            // folio-change test in the read loop needs to print one group header per folio.
            string sqlOrder = " ORDER BY tblVisitasRuta.FOL_LIQ, tblVisitasRuta.FECHA ";
            /* Construimos el Criterio de Busqueda */
            string criterio = "";
            if (rutas.Count > 0)
            {
                foreach (string r in rutas)
                {
                    // Each route becomes a quoted item followed by a comma, e.g. routes A and B
                    // give 'A','B', with a trailing comma.
                    criterio = criterio + "'" + Escapar(r) + "',";
                }
            }
            if (criterio.Length > 0)
            {
                // Drops the trailing comma and wraps the list, giving tblRutas.COD_RUTA IN
                // ('A','B').
                criterio = criterio.Substring(0, criterio.Length - 1);
                criterio = " tblRutas.COD_RUTA IN (" + criterio + ")";
            }
            // Each optional filter gets an AND prefix only when something already precedes it, so
            // the first filter present starts the criterion without one.
            if (folioLiquidacion.Length > 0)
            {
                if (criterio.Length > 0)
                {
                    criterio = criterio + " AND tblVisitasRuta.FOL_LIQ='" + Escapar(folioLiquidacion) + "'";
                }
                else
                {
                    criterio = criterio + " tblVisitasRuta.FOL_LIQ='" + Escapar(folioLiquidacion) + "'";
                }
            }

            if (vendedor.Length > 0)
            {
                if (criterio.Length > 0)
                {
                    criterio = criterio + " AND tblVendedores.COD_VEN='" + Escapar(vendedor) + "'";
                }
                else
                {
                    criterio = criterio + " tblVendedores.COD_VEN='" + Escapar(vendedor) + "'";
                }
            }

            if (vehiculo.Length > 0)
            {
                if (criterio.Length > 0)
                {
                    criterio = criterio + " AND tblCamiones.NUM_CAM='" + Escapar(vehiculo) + "'";
                }
                else
                {
                    criterio = criterio + " tblCamiones.NUM_CAM='" + Escapar(vehiculo) + "'";
                }
            }

            byte providerNumber = DB.ProviderNumber;

            // The date range is always applied, and any other filters follow it after AND, e.g.
            // WHERE tblVisitasRuta.FECHA BETWEEN start AND end AND tblRutas.COD_RUTA IN ('A').
            // GenerarFecha builds both date literals from DB's provider number.
            if (criterio.Length > 0)
            {
                criterio = " WHERE " + " " + " tblVisitasRuta.FECHA" + " BETWEEN " +
                    Formatos.GenerarFecha(fechaInicial, providerNumber)
                    + " AND "
                    +
                    Formatos.GenerarFecha(fechaFinal, providerNumber) +
                    " AND " + criterio;
            }
            else
            {
                criterio = " WHERE " + " " + " tblVisitasRuta.FECHA" + " BETWEEN " +
                    Formatos.GenerarFecha(fechaInicial, providerNumber) +
                    " AND " +
                    Formatos.GenerarFecha(fechaFinal, providerNumber);
            }

            // Only tblRepVisitas is LEFT JOINed, so visits without a report still appear. Every
            // other join is INNER, so a visit missing its liquidation, seller, route, vehicle or
            // client row is left out.
            string sql = "SELECT tblVisitasRuta.FOL_LIQ, " +
                                    "tblVendedores.NOM_VEN, " +
                                    "tblRutas.DES_RUTA, " +
                                    "tblVisitasRuta.FECHA, " +
                                    "tblCamiones.DES_CAM, " +
                                    "tblCatClientes.NOM_CLI, " +
                                    "tblVisitasRuta.HR_LLEG, " +
                                    "tblVisitasRuta.HR_SAL, " +
                                    "tblRepVisitas.DES_REP, " +
                                    "tblVisitasRuta.NOTAS " + 
                " FROM (((((tblVisitasRuta INNER JOIN " +
                " tblLiquidaciones ON tblVisitasRuta.FOL_LIQ=tblLiquidaciones.FOL_LIQ) " +
                " INNER JOIN tblVendedores ON tblLiquidaciones.COD_VEN=tblVendedores.COD_VEN) " +
                " INNER JOIN tblRutas ON tblLiquidaciones.RUTA=tblRutas.COD_RUTA) INNER JOIN " +
                " tblCamiones ON tblLiquidaciones.COD_VEH=tblCamiones.NUM_CAM) INNER JOIN " +
                " tblCatClientes ON tblVisitasRuta.CLIENTE=tblCatClientes.COD_CLI) " +
                "LEFT JOIN tblRepVisitas ON tblVisitasRuta.COD_REP=tblRepVisitas.COD_REP ";
            objPreview.Preview.FontSize = 7;
            string folioAnterior = string.Empty;

            // One connection serves the whole read loop and is closed once the reader is
            // exhausted.
            DbConnection conexion = DB.CreateDBConnection();
            conexion.Open();
            IDataReader reader = DB.ExecuteReader(sql + criterio + sqlOrder, conexion);
            while (reader.Read())
            {
                objPreview.Preview.FontSize = 7;
                // A group header is drawn for the first row, while folioAnterior is still empty,
                // and again each time FOL_LIQ changes.
                if (string.IsNullOrEmpty(folioAnterior) || folioAnterior != reader["FOL_LIQ"].ToString())
                {
                    objPreview.Preview.ForeColor = Color.Blue;
                    objPreview.Preview.FontName = VIEWPR32Lib.enumFontName.pscCourierNew;
                    objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.pscAlignLeft;
                    objPreview.Preview.FontBold = false;
                    sFolioLiquidacion = reader["FOL_LIQ"].ToString();
                    // Only the last 10 characters of a longer folio are printed, e.g. a
                    // 12-character folio loses its first two.
                    if (sFolioLiquidacion.Length > 10)
                    {
                        sFolioLiquidacion = sFolioLiquidacion.Substring(sFolioLiquidacion.Length - 10, 10);
                    }
                    objPreview.Preview.DrawText(0, iRen, sFolioLiquidacion);
                    objPreview.Preview.DrawText(3500, iRen, FunctionStatic.Formatea(reader["DES_RUTA"].ToString(), 0x11, 1));
                    // 0x1450 is 5200, the x of the Fecha heading; Hr Salida is drawn there on the
                    // detail line.
                    objPreview.Preview.DrawText(0x1450, iRen, Convert.ToDateTime(reader["FECHA"]).ToShortDateString());
                    objPreview.Preview.DrawText(1000, iRen, FunctionStatic.Formatea(reader["NOM_VEN"].ToString(), 0x19, 1));
                    objPreview.Preview.DrawText(0x18de, iRen, FunctionStatic.Formatea(reader["DES_CAM"].ToString(), 0x1e, 1));
                    iRen += 250;
                    // A page break can fall between a group header and its first visit line.
                    if (iRen > LengthPage)
                    {
                        SaltoDePagina();
                    }
                    objPreview.Preview.RestoreAttributes();
                }

                objPreview.Preview.FontSize = 7;
                objPreview.Preview.DrawText(1000, iRen, FunctionStatic.Formatea(reader["NOM_CLI"].ToString(), 0x19, 1));
                objPreview.Preview.DrawText(3500, iRen, Convert.ToDateTime(reader["HR_LLEG"].ToString()).ToShortTimeString());
                objPreview.Preview.DrawText(0x208e, iRen, FunctionStatic.Formatea(reader["NOTAS"].ToString(), 0x18, 1));
                objPreview.Preview.DrawText(0x18de, iRen, FunctionStatic.Formatea(reader["DES_REP"].ToString(), 0x18, 1));
                objPreview.Preview.DrawText(0x1450, iRen, Convert.ToDateTime(reader["HR_SAL"].ToString()).ToShortTimeString());

                // Remembered so the next row can tell whether it starts a new folio group.
                folioAnterior = reader["FOL_LIQ"].ToString();
                iRen += 250;
                // Rows are 250 apart. The row that pushes iRen past LengthPage (14000) triggers
                // SaltoDePagina before the next row is drawn.
                if (iRen > LengthPage)
                {
                    SaltoDePagina();
                }
            }
            reader.Close();
            conexion.Close();
            // The last page is still open; ending and exporting it under the current iNumPags
            // completes the files prefix_1.emf through prefix_n.emf.
            objPreview.Preview.EndDoc();
            objPreview.Preview.ExportPage(AppPath + "\\TEMP\\" + sPrefijoVP + "_" + iNumPags + ".emf", 1);
            objPreview.Preview.Action = 0;
            // Second pass: the total page count is known only now, so a new document is built in
            // which each page can show "i / n".
            objPreview.Preview.StartDoc();
            objPreview.Preview.ForeColor = Color.Blue;
            objPreview.Preview.FontName = VIEWPR32Lib.enumFontName.pscCourierNew;
            objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.pscAlignLeft;
            objPreview.Preview.FontBold = false;
            objPreview.Preview.FontSize = 8;
            for (i = 1; i <= iNumPags; i++)
            {
                objPreview.Preview.ImportPage(AppPath + "\\TEMP\\" + sPrefijoVP + "_" + i + ".emf");
                objPreview.Preview.DrawText(0x1B58, 0x2d0, "Página  : " + i + " / " + iNumPags);
                // Each temp file is deleted right after it is imported.
                File.Delete(AppPath + "\\TEMP\\" + sPrefijoVP + "_" + i + ".emf");
                // NewPage is called only between pages, so no blank page follows the last one.
                if (i < iNumPags)
                {
                    objPreview.Preview.NewPage();
                }
            }
            objPreview.Preview.EndDoc();
            objPreview.Preview.Action = 0;
            // The preview opens on the first page, and the page label uses the final count.
            objPreview.Preview.CurrentPage = 1;
            objPreview.Preview.Preview();
            objPreview.NumberPage.Text = "Página: 1/" + iNumPags;
        }

        /// <summary>
        /// Ends the current page and exports it as prefix_iNumPags.emf, then increments iNumPags
        /// and starts a new document. iRen resets to 0 and the headings are redrawn. Preview relies
        /// on these file names and on iNumPags equalling the final page count when it reassembles
        /// the pages.
        /// </summary>
        internal void SaltoDePagina()
        {
            iRen = 0;
            objPreview.Preview.EndDoc();
            objPreview.Preview.ExportPage(AppPath + @"\TEMP\" + sPrefijoVP + "_" + iNumPags + ".emf", 1);
            objPreview.Preview.Action = 0;
            iNumPags++;
            objPreview.Preview.StartDoc();
            this.DrawEncabezado(titulo);
            this.DrawSubHeader();
        }

        // Variables Locales y Globales de la Clase
        internal static decimal LengthPage = 14000M;
    }
}
