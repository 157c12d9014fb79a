/*
 * Builds and shows a print preview of loaded goods per liquidation. Optional route, folio, seller
 * and vehicle filters are combined with a mandatory date range into one SQL WHERE clause. Rows
 * come back ordered by folio, so a blue header line (folio, seller, route, date, vehicle) is drawn
 * each time the folio changes, followed by one line per article with its quantities. After the
 * first document ends, its pages are read back from temporary EMF files in a second pass that
 * stamps "Página n / total" on each page and deletes the file. The row cursor iRen, the page count
 * iNumPags and the file prefix sPrefijoVP are fields shared with DrawSubHeader and SaltoDePagina.
 */
using AxVIEWPR32Lib;
using VIEWPR32Lib;
using MiteVo;
using System;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Pacific
{
    public class ConsultaRelacionCargas : ConsultaRelacionVisitas
    {
        public override void Preview()
        {
            // Resets the shared layout state so a second call to Preview starts again at the top
            // of page one.
            iRen   = 0;
            int iPagActual = 0;
            iNumPags = 0;
            sPrefijoVP = "";
            AxViewPro objViewPro;

            iNumPags = 1;
            // The temporary file prefix is the current time as two-digit hour, minute and second,
            // so 09:05:07 gives "090507" and page 2 is saved as "090507_2.emf".
            sPrefijoVP = DateTime.Now.Hour.ToString( "0#" ) + DateTime.Now.Minute.ToString( "0#" ) + DateTime.Now.Second.ToString( "0#" );
            objPreview.Show();
            objPreview.Preview.StartDoc();
            // The title and column headings are drawn before any row; DrawSubHeader moves iRen
            // down 500 units.
            DrawEncabezado( "Relación de Cargas" );
            DrawSubHeader();
            string sOrden;
            sOrden=" ORDER BY tblLiquidaciones.FOL_LIQ ";

            string rutasIds="";

            // Each route is quoted and escaped, so routes {"R1","R2"} give "'R1','R2',", and the
            // trailing comma is removed below.
            if(rutas.Count>0)
            {
                foreach(string item in rutas)
                {
                    rutasIds+="'"+EscapaComillas(item)+"',";
                }
            }

            if( rutasIds.Length > 0 )
            {
                rutasIds = rutasIds.Substring( 0, rutasIds.Length - 1 );
                rutasIds = " tblRutas.COD_RUTA IN (" + rutasIds  + ")";
            }

            // Each optional filter is prefixed with AND only when some earlier condition already
            // exists, so the joined text never starts with AND.
            if( folioLiquidacion.Length > 0 )
            {
                if( rutasIds.Length > 0 )
                {
                    rutasIds = rutasIds + " AND tblLiquidaciones.FOL_LIQ='" + EscapaComillas( folioLiquidacion ) + "'";
                }
                else
                {
                    rutasIds = rutasIds + " tblLiquidaciones.FOL_LIQ='" + EscapaComillas( folioLiquidacion ) + "'";
                }
            }

            if( vendedor.Length > 0 )
            {
                if( rutasIds.Length > 0 )
                {
                    rutasIds = rutasIds + " AND tblVendedores.COD_VEN='" + EscapaComillas( vendedor ) + "'";
                }
                else
                {
                    rutasIds = rutasIds + " tblVendedores.COD_VEN='" + EscapaComillas( vendedor ) + "'";
                }
            }

            if( vehiculo.Length > 0 )
            {
                if( rutasIds.Length > 0 )
                {
                    rutasIds = rutasIds + " AND tblCamiones.NUM_CAM='" + EscapaComillas( vehiculo ) + "'";
                }
                else
                {
                    rutasIds = rutasIds + " tblCamiones.NUM_CAM='" + EscapaComillas( vehiculo ) + "'";
                }
            }
           
            // The provider number is passed to GenerarFecha so that the date literals are written
            // in the format of the connected database.
            byte iConnectionType = DB.ProviderNumber;

            // The date range is always applied, and any other conditions are appended after it
            // with AND.
            if( rutasIds.Length > 0 )
            {
                rutasIds = " WHERE  tblLiquidaciones.FEC_LIQ BETWEEN " + Formatos.GenerarFecha( fechaInicial, iConnectionType ) + " AND " + Formatos.GenerarFecha( fechaFinal, iConnectionType ) + " AND " + rutasIds;
            }
            else
            {
                rutasIds = " WHERE  tblLiquidaciones.FEC_LIQ BETWEEN " + Formatos.GenerarFecha( fechaInicial, iConnectionType ) + " AND " + Formatos.GenerarFecha( fechaFinal, iConnectionType );
            }

            // Every join is an INNER JOIN, so a load row is left out when its article, seller,
            // route or vehicle has no matching record.
            string sSQL = @"SELECT tblLiquidaciones.FOL_LIQ, tblVendedores.NOM_VEN, tblRutas.DES_RUTA, tblLiquidaciones.FEC_LIQ, tblCamiones.DES_CAM, tblCargas.COD1_ART, tblCatArticulos.DES1_ART, tblCargas.COD_UND, tblCargas.CAN_REC, tblCargas.CAN_VTA, tblCargas.CAN_DEV, tblCargas.CAN_CAM, tblCargas.CAN_REG   FROM ((((tblLiquidaciones INNER JOIN tblCargas ON tblLiquidaciones.FOL_LIQ=tblCargas.FOL_LIQ) INNER JOIN tblCatArticulos ON tblCargas.COD1_ART=tblCatArticulos.COD1_ART) INNER JOIN tblVendedores ON tblLiquidaciones.COD_VEN=tblVendedores.COD_VEN) INNER JOIN tblRutas ON tblLiquidaciones.RUTA=tblRutas.COD_RUTA)  INNER JOIN tblCamiones ON tblLiquidaciones.COD_VEH=tblCamiones.NUM_CAM ";
            objPreview.Preview.FontSize = 7;
            string folLiqAnterior = "";
            string folio   = "";

            DbConnection Cnx = DB.CreateDBConnection();
            Cnx.Open();
            // The ORDER BY on the folio keeps all rows of one liquidation together, and the header
            // logic below depends on that grouping.
            DbDataReader Reader = DB.ExecuteReader( sSQL + rutasIds + sOrden, Cnx );

            while( Reader.Read() )
            {
                objPreview.Preview.FontSize = 7;
                
                // The first row always starts a group because folLiqAnterior is still empty.
                if( folLiqAnterior == "" || folLiqAnterior != Reader["FOL_LIQ"].ToString()  )
                {
                    objPreview.Preview.ForeColor = Color.Blue;
                    objPreview.Preview.FontName = enumFontName.Arial;
                    objPreview.Preview.ObjectAlign = enumObjectAlign.OBJEND;
                    objPreview.Preview.FontBold = false;

                    folio = Reader["FOL_LIQ"].ToString();
                    // Only the last 10 characters of a long folio are shown, so "000000012345" is
                    // printed as "0000012345".
                    if( folio.Length > 10 )
                    {
                        folio = folio.Substring( folio.Length - 10, 10 );
                    }
                    objPreview.Preview.DrawText( 0, iRen,  folio );
                    // The x positions match the heading columns drawn by DrawSubHeader.
                    objPreview.Preview.DrawText( 4100, iRen,  FunctionStatic.Formatea( Reader["DES_RUTA"].ToString(), 15, 1 ) );
                    objPreview.Preview.DrawText( 5550, iRen,  Convert.ToDateTime(Reader["FEC_LIQ"]).ToShortDateString() );
                    objPreview.Preview.DrawText( 1800, iRen,  FunctionStatic.Formatea( Reader["NOM_VEN"].ToString(), 24, 1 ) );
                    objPreview.Preview.DrawText( 6550, iRen, FunctionStatic.Formatea( Reader["DES_CAM"].ToString(), 30, 1 ) );

                    // Each printed line takes 250 units, and a page break is made as soon as iRen
                    // passes LengthPage.
                    iRen = (short)(iRen + 250);

                    if( iRen > LengthPage )
                    {
                        SaltoDePagina();
                    }

                    objPreview.Preview.RestoreAttributes();
                }

                objPreview.Preview.FontSize = 7;
                objPreview.Preview.DrawText( 0, iRen,  Reader["COD1_ART"].ToString() );
                objPreview.Preview.DrawText( 1800, iRen,  FunctionStatic.Formatea( Reader["DES1_ART"].ToString(), 25, 1 ) );
                objPreview.Preview.DrawText( 4100, iRen,   Reader["COD_UND"].ToString() );
                // The quantities are drawn with OBJBEST alignment, and OBJEND is set again
                // afterwards for the text columns of the next row.
                objPreview.Preview.ObjectAlign = enumObjectAlign.OBJBEST;
                // "#,##0.00" prints 1234.5 as "1,234.50". Exchanges (CAN_CAM) are drawn before
                // returns (CAN_DEV), in the same order as the headings.
                objPreview.Preview.DrawText( 6050, iRen,  Convert.ToDecimal( Reader["CAN_REC"] ).ToString( "#,##0.00" ) );
                objPreview.Preview.DrawText( 7150, iRen, Convert.ToDecimal( Reader["CAN_VTA"] ).ToString( "#,##0.00" ) );
                objPreview.Preview.DrawText( 8950, iRen, Convert.ToDecimal( Reader["CAN_CAM"] ).ToString( "#,##0.00" ) );
                objPreview.Preview.DrawText( 10500, iRen, Convert.ToDecimal( Reader["CAN_DEV"] ).ToString( "#,##0.00" ) );
                objPreview.Preview.ObjectAlign = enumObjectAlign.OBJEND;
                // The folio is stored after the row is drawn, so the next row can be compared with
                // it to find a group change.
                folLiqAnterior = Reader["FOL_LIQ"].ToString();
                iRen = (short)(iRen + 250);

                if( iRen > LengthPage )
                {
                    SaltoDePagina();
                }

            }

            // The reader and the connection are closed before the export and re-import pass.
            Reader.Close();
            Cnx.Close();

            objPreview.Preview.EndDoc();

            objViewPro = objPreview.Preview;
            // The last page is exported under the current iNumPags, the same name pattern that the
            // import loop reads.
            objViewPro.ExportPage(AppPath + "\\TEMP\\" + sPrefijoVP + "_" + iNumPags + ".emf" ,1);
            
            // A second document is started, and every stored page is imported into it.
            objPreview.Preview.Action = 0;
            objPreview.Preview.StartDoc();
            objPreview.Preview.ForeColor = Color.Blue;
            objPreview.Preview.FontName = enumFontName.Arial;
            objPreview.Preview.ObjectAlign = enumObjectAlign.OBJEND;
            objPreview.Preview.FontBold = false;
            objPreview.Preview.FontSize = 8;

            for( iPagActual = 1; iPagActual <= iNumPags; iPagActual++ )
            {
                objPreview.Preview.ImportPage(AppPath + "\\TEMP\\" + sPrefijoVP + "_" + iPagActual + ".emf" );
                // Writes the page stamp, for example "Página  : 2 / 3", over the imported page.
                objPreview.Preview.DrawText( 7000, 720, "Página  : " + iPagActual + " / " + iNumPags );
                File.Delete(AppPath + "\\TEMP\\" + sPrefijoVP + "_" + iPagActual + ".emf");
              
                // A new page is added only between pages, so the rebuilt document has no blank
                // page at the end.
                if( iPagActual < iNumPags )
                {
                    objPreview.Preview.NewPage();
                }
            }

            objPreview.Preview.EndDoc();
            objPreview.Preview.Action = 0;
            // Opens the preview at page 1 and sets the page label to match.
            objPreview.Preview.CurrentPage = 1;
            objPreview.Preview.Preview();
            objPreview.NumberPage.Text = "Página: 1/" + iNumPags;
        }

        /// <summary>
        /// Doubles single quotes so a value such as O'Brien becomes O''Brien inside the SQL
        /// literal; null is returned unchanged.
        /// </summary>
        private static string EscapaComillas( string valor )
        {
            return valor == null ? valor : valor.Replace( "'", "''" );
        }

        /// <summary>
        /// The conexionBDEmpresas argument goes only to the base constructor. The DataBase created
        /// here uses the field conexionDelfinEmpresas, which has just been set to an empty string,
        /// and company data is loaded right away.
        /// </summary>
        public ConsultaRelacionCargas(string AppPath, short companyId, string conexionBDEmpresas)
            : base(AppPath, companyId, conexionBDEmpresas)
        {
            titulo = "Relación de Cargas";
            this.AppPath = AppPath;
            this.companyId = companyId;
            conexionDelfinEmpresas = "";
            DB = new DataBase(AppPath, companyId, conexionDelfinEmpresas);
            GetDatosEmpresa();
        }

        /// <summary>
        /// Draws two heading rows and a rule 200 units below the second one, moving iRen down 500
        /// units in total. Drawing attributes are saved first and restored at the end, so the
        /// caller's font settings are left unchanged.
        /// </summary>
        internal override void DrawSubHeader()
        {
            objPreview.Preview.SaveAttributes();
            objPreview.Preview.ForeColor = Color.Blue;
            objPreview.Preview.FontName = enumFontName.Arial;
            objPreview.Preview.ObjectAlign = enumObjectAlign.OBJEND;
            objPreview.Preview.FontBold = false;
            objPreview.Preview.FontSize = 8;

            objPreview.Preview.DrawText(0, iRen, "Folio");
            objPreview.Preview.DrawText(1800, iRen, "Vendedor");
            objPreview.Preview.DrawText( 4100, iRen, "Ruta");
            objPreview.Preview.DrawText(5550, iRen, "Fecha");
            objPreview.Preview.DrawText(6550, iRen, "Vehiculo");

            iRen = (short)(iRen + 250);

            objPreview.Preview.DrawText( 0, iRen, "Articulo");
            objPreview.Preview.DrawText(1800, iRen, "Descripcion");
            objPreview.Preview.DrawText(4100, iRen, "Unidad");
            objPreview.Preview.DrawText(5550, iRen, "Carga");
            objPreview.Preview.DrawText(6550, iRen, "Ventas");
            objPreview.Preview.DrawText(7800, iRen, "Intercambios");
            objPreview.Preview.DrawText(9250, iRen, "Cant Devuelta");
            objPreview.Preview.DrawLine2(0, iRen + 200, 10500, iRen + 200);
            objPreview.Preview.RestoreAttributes();
            iRen = (short)(iRen + 250);
        }
    }
}
