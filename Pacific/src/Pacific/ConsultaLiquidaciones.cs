/*
 * Builds a landscape "Liquidaciones" report in a preview control from a filtered SQL query,
 * drawing one row per record and a totals line. Preview composes the WHERE clause from the date
 * range plus any route, vendor and vehicle filters, then draws each row at fixed x positions while
 * advancing the shared vertical cursor iRen. When iRen passes LengthPage, SaltoDePagina exports
 * the current one-page document to a numbered .emf file and starts a new page with fresh headers.
 * After the totals, Preview imports every exported page into one document, stamps "Página i / n"
 * on each, deletes the temp files and shows page 1.
 */
using System;
using System.IO;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Common;
using System.Data.Odbc;
using MiteVo;

namespace Pacific
{
    public class ConsultaLiquidaciones : Consulta
    {
        /// <summary>
        /// Holds the folio of the row being drawn, cut to its last 10 characters; it is overwritten
        /// on every row.
        /// </summary>
        internal string folioRecortado = "";
        public ConsultaLiquidaciones(string appPath,short companyId, string conexionBDEmpresas)
        {
            AppPath = appPath;
            conexionDelfinEmpresas = "";
            this.companyId = companyId;
                
            // DB is assigned before GetDatosEmpresa is called.
            DB = new DataBase(AppPath, companyId, conexionDelfinEmpresas);
            GetDatosEmpresa();
        }

        public override void Preview()
        {
            base.Preview();
            iRen = 0;
            int i = 0;
            iNumPags = 0;
            sPrefijoVP = "";
            iNumPags = 1;
            // Prefix for the temp page files is the current time as HHmmss, e.g. 09:05:03 gives
            // "090503", so pages are saved as "090503_1.emf", "090503_2.emf" and so on.
            sPrefijoVP = DateTime.Now.Hour.ToString("0#") + DateTime.Now.Minute.ToString("0#") + DateTime.Now.Second.ToString("0#");
            objPreview.Show();
            objPreview.Preview.Orientation = VIEWPR32Lib.enumOrientation.ORIENT_LANDSCAPE;
            objPreview.Preview.StartDoc();

            // The header sets iRen to 1100, so the subheader draws its titles at 1100 and the
            // first data row lands at 1350.
            DrawEncabezado("Liquidaciones");
            DrawSubHeader();


            string sOrden = " ORDER BY tblLiquidaciones.FOL_LIQ, tblLiquidaciones.FEC_LIQ ";
            string sCampos = "";

            if (rutas.Count > 0)
            {
                // Each route key is wrapped in single quotes with embedded quotes doubled, and a
                // comma is added after it; e.g. R1 and O'X give "'R1','O''X',".
                foreach (string clave in rutas)
                {
                    sCampos = sCampos + "'" + clave.Replace("'", "''") + "'" + ",";
                }
            }

            if (sCampos.Length > 0)
            {
                // The trailing comma is dropped, giving " tblRutas.COD_RUTA IN ('R1','O''X')".
                sCampos = sCampos.Substring(0, sCampos.Length - 1);
                sCampos = " tblRutas.COD_RUTA IN (" + sCampos + ")";
            }

            if (vendedor.Length > 0)
            {
                // The vendor condition is prefixed with AND only when a route condition already
                // exists; the vehicle condition below follows the same rule.
                if (sCampos.Length > 0)
                {
                    sCampos = sCampos + " AND tblVendedores.COD_VEN='" + vendedor.Replace("'", "''") + "'";
                }
                else
                {
                    sCampos = sCampos + " tblVendedores.COD_VEN='" + vendedor.Replace("'", "''") + "'";
                }
            }

            if (vehiculo.Length > 0)
            {
                if (sCampos.Length > 0)
                {
                    sCampos = sCampos + " AND tblCamiones.NUM_CAM='" + vehiculo.Replace("'", "''") + "'";
                }
                else
                {
                    sCampos = sCampos + " tblCamiones.NUM_CAM='" + vehiculo.Replace("'", "''") + "'";
                }
            }

            // The provider number goes to GenerarFecha together with each date used in the range.
            byte pn = DB.ProviderNumber;

            if (sCampos.Length > 0)
            {
                // The date range is always applied; any other conditions are joined to it with
                // AND.
                sCampos = " WHERE  tblLiquidaciones.FEC_LIQ BETWEEN " + Formatos.GenerarFecha(fechaInicial, pn) + " AND " + Formatos.GenerarFecha(fechaFinal, pn) + " AND " + sCampos;
            }
            else
            {
                sCampos = " WHERE  tblLiquidaciones.FEC_LIQ BETWEEN " + Formatos.GenerarFecha(fechaInicial, pn) + " AND " + Formatos.GenerarFecha(fechaFinal, pn);
            }

            // All joins are INNER JOINs, so a liquidation with no matching route, vendor, vehicle
            // or status row is left out of the report and its totals.
            string sQuery = "SELECT tblLiquidaciones.FOL_LIQ, tblLiquidaciones.FEC_LIQ, tblRutas.DES_RUTA, tblVendedores.NOM_VEN, tblCamiones.DES_CAM, tblLiquidaciones.IMPORTE, tblLiquidaciones.VTAS_CONT, tblLiquidaciones.VTAS_CRED, tblLiquidaciones.COBRADO, tblLiquidaciones.SALDO, tblEstatusLiq.DES_STS FROM (((tblLiquidaciones INNER JOIN tblRutas ON tblLiquidaciones.RUTA=tblRutas.COD_RUTA) INNER JOIN  tblVendedores ON tblLiquidaciones.COD_VEN=tblVendedores.COD_VEN) INNER JOIN tblCamiones ON tblLiquidaciones.COD_VEH=tblCamiones.NUM_CAM) INNER JOIN tblEstatusLiq ON tblLiquidaciones.EN_RUTA=tblEstatusLiq.COD_STS ";
            objPreview.Preview.FontSize = 7;


            decimal importeTotal=0.0m;
            decimal vtasContadoTotal=0.0m;
            decimal vtasCredito=0.0m;
            decimal cobranzaTotal=0.0m;
            decimal saldoTotal=0.0m;

            DbConnection myConnection = DB.CreateDBConnection();
            myConnection.Open();
            DbDataReader myDataReader = DB.ExecuteReader(sQuery + sCampos + sOrden, myConnection);



            while (myDataReader.Read())
            {
                folioRecortado = myDataReader["FOL_LIQ"].ToString();
                // Long folios keep their right-hand end, e.g. "ABC1234567890" (13 chars) becomes
                // "1234567890".
                if (folioRecortado.Length > 10)
                {
                    folioRecortado = folioRecortado.Substring(folioRecortado.Length - 10, 10);
                }
                objPreview.Preview.DrawText(0, this.iRen, folioRecortado );
                objPreview.Preview.DrawText(1000, this.iRen, Convert.ToDateTime(myDataReader["FEC_LIQ"]).ToShortDateString() );
                objPreview.Preview.DrawText(1900, this.iRen, myDataReader["DES_STS"].ToString() );
                objPreview.Preview.DrawText(2900, this.iRen, FunctionStatic.Formatea( myDataReader["DES_RUTA"].ToString(),15,1 ) );
                objPreview.Preview.DrawText(4300, this.iRen, FunctionStatic.Formatea( myDataReader["NOM_VEN"].ToString(),20,1 ) );
                objPreview.Preview.DrawText(6300, this.iRen, FunctionStatic.Formatea( myDataReader["DES_CAM"].ToString(),20,1) );

                // Amounts are drawn right-aligned; alignment is set back to left afterwards so the
                // next row's text columns start left-aligned again.
                objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VA_RIGHT;
                objPreview.Preview.DrawText(9400, this.iRen, Convert.ToDecimal(myDataReader["IMPORTE"]).ToString("#,##0.00"));
                objPreview.Preview.DrawText(10850, this.iRen, Convert.ToDecimal(myDataReader["VTAS_CONT"]).ToString("#,##0.00"));
                objPreview.Preview.DrawText(12250, this.iRen, Convert.ToDecimal(myDataReader["VTAS_CRED"]).ToString("#,##0.00"));
                objPreview.Preview.DrawText(13400, this.iRen, Convert.ToDecimal(myDataReader["COBRADO"]).ToString("#,##0.00"));
                objPreview.Preview.DrawText(14400, this.iRen, Convert.ToDecimal(myDataReader["SALDO"]).ToString("#,##0.00"));
                objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VA_LEFT;


                // The amounts are read from the reader a second time to build the totals; a NULL
                // amount makes Convert.ToDecimal throw.
                importeTotal += Convert.ToDecimal(myDataReader["IMPORTE"]);
                vtasContadoTotal += Convert.ToDecimal(myDataReader["VTAS_CONT"]);
                vtasCredito += Convert.ToDecimal(myDataReader["VTAS_CRED"]);
                cobranzaTotal += Convert.ToDecimal(myDataReader["COBRADO"]);
                saldoTotal += Convert.ToDecimal(myDataReader["SALDO"]);

                // Each row takes 250 units. Starting at 1350, the cursor reaches 1350 + 250 * 35 =
                // 10100 after the 35th row, which is over 10000, so each page holds 35 rows.
                this.iRen = (short)(this.iRen + 250);
                if (this.iRen > LengthPage)
                {
                    this.SaltoDePagina();
                }
            }


            myDataReader.Close();
            myConnection.Close();


            // The totals line is drawn in blue at the row after the last data row, under the same
            // right-aligned amount columns.
            objPreview.Preview.FontSize = 8;
            objPreview.Preview.ForeColor = System.Drawing.Color.Blue;
            objPreview.Preview.DrawText(7400, this.iRen, "TOTAL");
            objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VA_RIGHT;
            objPreview.Preview.DrawText(9400, this.iRen, importeTotal.ToString("#,##0.00"));
            objPreview.Preview.DrawText(10850, this.iRen, vtasContadoTotal.ToString("#,##0.00"));
            objPreview.Preview.DrawText(12250, this.iRen,vtasCredito.ToString("#,##0.00"));
            objPreview.Preview.DrawText(13400, this.iRen, cobranzaTotal.ToString("#,##0.00"));
            objPreview.Preview.DrawText(14400, this.iRen, saldoTotal.ToString("#,##0.00"));
            objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VA_LEFT;

            // The last page is exported like the others, under the current iNumPags, so files
            // 1..iNumPags all exist before they are merged.
            objPreview.Preview.EndDoc();
            AxVIEWPR32Lib.AxViewPro svpDest = objPreview.Preview;
            string[] sResultado = new string[6]{ AppPath, "\\TEMP\\", sPrefijoVP,"_",
                                iNumPags.ToString(),".emf"};
            svpDest.ExportPage(string.Concat(sResultado), 1);
            objPreview.Preview.Action = VIEWPR32Lib.enumAction.PR_SHOW;
            // A second document is started and the exported pages are rebuilt into it in order.
            objPreview.Preview.StartDoc();
            objPreview.Preview.ForeColor = System.Drawing.Color.Blue;
            objPreview.Preview.FontName = VIEWPR32Lib.enumFontName.PR_HELV;
            objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VA_LEFT;
            objPreview.Preview.FontBold = false;
            objPreview.Preview.FontSize = 8;
            i = 1;
            while (i <= iNumPags)
            {
                AxVIEWPR32Lib.AxViewPro svpOrigen = objPreview.Preview;
                string[] strArrays1 = new string[6]{ AppPath, "\\TEMP\\", sPrefijoVP,"_",
                                            i.ToString(),".emf"};
                svpOrigen.ImportPage(string.Concat(strArrays1));
                AxVIEWPR32Lib.AxViewPro svpDest1 = objPreview.Preview;
                string[] sPagActual = new string[4]{ "Página  : ",
                                               i.ToString(),
                                               " / ",
                                               (this.iNumPags).ToString()};
                // The page label goes at y 720 in the right-hand column, the slot left free
                // between "Reporte" at 0 and "Fecha" at 480.
                svpDest1.DrawText(9500, 720, string.Concat(sPagActual));
                string[] strArrays2 = new string[6]{ AppPath, "\\TEMP\\", sPrefijoVP,"_",
                                          (i).ToString(),".emf"};
                // Each temp file is deleted right after it has been imported.
                File.Delete(string.Concat(strArrays2));
                // A new page is added only between pages, so no blank page follows the last one.
                if (i < iNumPags)
                {
                    objPreview.Preview.NewPage();
                }
                i++;
            }
            objPreview.Preview.EndDoc();

            objPreview.Preview.Action = VIEWPR32Lib.enumAction.PR_SHOW;
            // The preview opens on page 1 and the page label matches that.
            objPreview.Preview.CurrentPage = 1;
            objPreview.Preview.Preview();
            objPreview.NumberPage.Text = string.Concat("Página: 1/", (this.iNumPags).ToString());
        }

        /// <summary>
        /// Draws the column titles at the current cursor with a rule 200 units below them, then
        /// moves the cursor 250 down; e.g. from 1100 the rule is at 1300 and rows start at 1350.
        /// Saving and restoring the attributes keeps the caller's font, colour and alignment
        /// unchanged.
        /// </summary>
        private void DrawSubHeader()
        {
            objPreview.Preview.SaveAttributes();
            objPreview.Preview.ForeColor = System.Drawing.Color.Blue;
            objPreview.Preview.FontName = VIEWPR32Lib.enumFontName.PR_HELV;
            objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VA_LEFT;
            objPreview.Preview.FontBold = false;
            objPreview.Preview.FontSize = 8;

            objPreview.Preview.DrawText(0, iRen, "Folio");
            objPreview.Preview.DrawText(1000, iRen, "Fecha");
            objPreview.Preview.DrawText(1900, iRen, "Estatus");
            objPreview.Preview.DrawText(2900, iRen, "Ruta");
            objPreview.Preview.DrawText(4300, iRen, "Vendedor");
            objPreview.Preview.DrawText(6300, iRen, "Vehiculo");
            objPreview.Preview.DrawText(8700, iRen, "Importe");
            objPreview.Preview.DrawText(9700, iRen, "Vtas Contado");
            objPreview.Preview.DrawText(11100, iRen, "Vtas Crédito");
            objPreview.Preview.DrawText(12600, iRen, "Cobranza");
            objPreview.Preview.DrawText(13900, iRen, "Saldo");

            objPreview.Preview.DrawLine2(0, this.iRen + 200, 14400, this.iRen + 200);

            objPreview.Preview.RestoreAttributes();
            iRen = (short)(iRen + 250);
        }

        internal override void DrawEncabezado(string Titulo)
        {
            objPreview.Preview.SaveAttributes();
            objPreview.Preview.ForeColor = System.Drawing.Color.Blue;
            objPreview.Preview.FontName = VIEWPR32Lib.enumFontName.PR_HELV;
            objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VA_LEFT;
            objPreview.Preview.FontBold = false;
            objPreview.Preview.FontSize = 8;

            iRen = 0;

            objPreview.Preview.DrawText(0, (int)iRen, "Empresa   :" + empresa);
            objPreview.Preview.DrawText(0, (int)iRen + 240, "Dirección :" + direccion);
            objPreview.Preview.DrawText(0, (int)iRen + 480, "R.F.C.    :" + RFC);
            objPreview.Preview.DrawText(0, (int)iRen + 720, "Teléfonos :" + telefonos);

            // A 2500 by 200 rectangle at x 6900 on the second line is blanked.
            objPreview.Preview.EraseArea(6900, (int)iRen + 240, 2500, 200);

            objPreview.Preview.DrawText(9500, iRen, "Reporte :" + Titulo);
            objPreview.Preview.DrawText(9500, iRen + 480, "Fecha   :" + DateTime.Now.Date.ToShortDateString());

            objPreview.Preview.DrawLine2(0, iRen + 960, 14400, iRen + 960);
            objPreview.Preview.DrawLine2(0, iRen + 1000, 14400, iRen + 1000);
            
            objPreview.Preview.RestoreAttributes();
            iRen = 1100;
        }

        /// <summary>
        /// Ends the current one-page document, exports its page under the current iNumPags, then
        /// increments the count and starts a new document with both headers. DrawEncabezado sets
        /// iRen to 1100 again, so the reset to 0 here does not decide where the new page's rows
        /// begin.
        /// </summary>
        private void SaltoDePagina()
        {
            iRen = 0;

            objPreview.Preview.EndDoc();
            AxVIEWPR32Lib.AxViewPro svpDest = objPreview.Preview;
            string[] sResultado = new string[6]{ AppPath, "\\TEMP\\", sPrefijoVP,"_",
                                iNumPags.ToString(),".emf"};
            svpDest.ExportPage(string.Concat(sResultado), 1);
            objPreview.Preview.Action = VIEWPR32Lib.enumAction.PR_SHOW;
            iNumPags++;
            objPreview.Preview.StartDoc();
            DrawEncabezado("Liquidaciones");
            DrawSubHeader();
        }

        /// <summary>
        /// Vertical limit for the row cursor; a row that moves iRen past 10000 triggers a page
        /// break.
        /// </summary>
        private static decimal LengthPage = 10000m;
    }
}
