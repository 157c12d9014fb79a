/*
 * Builds a printed settlement report for one settlement folio in a ViewPro preview window: the
 * constructor loads the company header, the settlement totals and the returned amount from the
 * database, and Preview draws the pages. Drawing shares one vertical cursor, iRen, that each
 * section advances by 250 per line; once it passes 13000, SaltoDePagina exports the finished page
 * to an EMF file and starts a new one with the headers redrawn. Because the page count is known
 * only at the end, Preview then re-imports every exported page into a second document, stamps
 * "Página n / total" on each and deletes the files.
 */
using System;
using System.Data.Common;
using System.IO;
using AxVIEWPR32Lib;
using VIEWPR32Lib;

namespace Pacific
{
    public class ReporteLiquidacion
    {
        /// <summary>
        /// Every query goes through this helper, and each method that queries opens and closes its
        /// own connection from it.
        /// </summary>
        private DataBase DB;
        /// <summary>
        /// Vertical drawing position on the current page; section methods read and advance it, and
        /// DrawEncabezado and SaltoDePagina reset it.
        /// </summary>
        private short iRen;
        /// <summary>
        /// Number of the page being drawn, which at the end is the total; it also names the
        /// exported EMF files.
        /// </summary>
        private int iNumPags;
        private decimal importeCarga;
        /// <summary>
        /// Computed in the constructor as load amount minus cash and credit sales; the other five
        /// totals are read as stored.
        /// </summary>
        private decimal devuelto;
        private decimal ventaContado;
        private decimal ventaCredito;
        private decimal cobranza;
        private decimal faltante;
        private ReportView objPreview = new ReportView();

        /// <summary>
        /// Time-based prefix for the temporary page files, set once per Preview so all pages of one
        /// run share it.
        /// </summary>
        private string sPrefijoVP = "";
        private string folioLiquidacion = "";
        /// <summary>
        /// Keeps its initial value, the time of construction, when the folio is not found.
        /// </summary>
        private DateTime fechaLiquidacion = DateTime.Now;
        private string nombreRuta = "";
        private string nombreVendedor = "";
        private string empresa = "";
        private string direccion = "";
        private string RFC = "";
        private string telefonos = "";
        private string AppPath = "";
        private short companyId;

        /// <summary>
        /// Runs its queries up front, so constructing the report needs a reachable database and the
        /// settlement totals are fixed before Preview is called.
        /// </summary>
        public ReporteLiquidacion(string appPath, string folioLiquidacion, short companyId, string conexionBDEmpresas)
        {
            AppPath = appPath;
            this.companyId = companyId;
            conexionBDEmpresas = "";
            DB = new DataBase(appPath, companyId, conexionBDEmpresas);
            this.folioLiquidacion = folioLiquidacion;
            // Company data is loaded first on its own connection, before the settlement queries
            // open theirs.
            GetDatosEmpresa();

            DbConnection con = DB.CreateDBConnection();
            con.Open();
            DbDataReader reader = DB.ExecuteReader("SELECT FOL_LIQ, FEC_LIQ, DES_RUTA, NOM_VEN, IMPORTE, VTAS_CONT, VTAS_CRED, COBRADO, SALDO FROM (tblLiquidaciones INNER JOIN tblRutas ON tblLiquidaciones.RUTA=tblRutas.COD_RUTA) INNER JOIN tblVendedores ON tblLiquidaciones.COD_VEN=tblVendedores.COD_VEN WHERE FOL_LIQ='" + EscaparSql(folioLiquidacion)  + "'", con);
            // If the folio has no row, the names stay empty and the amounts stay zero, and the
            // report still draws.
            if (reader.HasRows) 
            {
                reader.Read();
                // Replaces the field with the stored value; GetVentas and GetCobranza query by
                // this field, while the next query here still uses the argument.
                this.folioLiquidacion = reader["FOL_LIQ"].ToString();
                fechaLiquidacion = Convert.ToDateTime(reader["FEC_LIQ"]);
                nombreRuta = reader["DES_RUTA"].ToString();
                nombreVendedor = reader["NOM_VEN"].ToString();
                importeCarga = Convert.ToDecimal(reader["IMPORTE"]);
                ventaContado = Convert.ToDecimal(reader["VTAS_CONT"]);
                ventaCredito = Convert.ToDecimal(reader["VTAS_CRED"]);
                cobranza = Convert.ToDecimal(reader["COBRADO"]);
                faltante = Convert.ToDecimal(reader["SALDO"]);
            }
            
            FunctionStatic.ReadIni("VTA EN RUTA", "ABVEND", appPath);
            // Sums load minus sales over every row with this folio; for example IMPORTE 1000,
            // VTAS_CONT 300 and VTAS_CRED 200 give 500.
            DbDataReader reader1 = DB.ExecuteReader("SELECT SUM(tblLiquidaciones.IMPORTE - (tblLiquidaciones.VTAS_CONT + tblLiquidaciones.VTAS_CRED)) AS SUMAIMPORTE FROM tblLiquidaciones WHERE FOL_LIQ='" + EscaparSql(folioLiquidacion)  + "';", con);
            if (reader1.HasRows) 
            {
                reader1.Read();
                // SUM over no rows yields a database null, whose text is empty, so the returned
                // amount falls back to zero.
                if ((reader1.GetValue(0).ToString() == "")) 
                    devuelto = 0;
                else
                    devuelto = Convert.ToDecimal(reader1.GetValue(0));
            }

            con.Close();
        }

        /// <summary>
        /// Draws the whole report in a fixed order, header blocks then sales, collections and
        /// summary, because each section starts where the previous one left iRen.
        /// </summary>
        public void Preview()
        {
            iRen = 0;

            int iCut = 0;

            iNumPags = 0;
            sPrefijoVP = "";
            iNumPags = 1;
            // Hour, minute and second as two digits each, so at 09:05:07 the first page file is
            // TEMP\090507_1.emf.
            sPrefijoVP = ((DateTime.Now.Hour.ToString("0#") + DateTime.Now.Minute.ToString("0#")) + DateTime.Now.Second.ToString("0#")) + "";
            objPreview.Show();
            objPreview.Preview.StartDoc();

            DrawEncabezado("Reporte de Liquidación");
            DrawSubEncabezado();
            DrawEncabezadoVentas();
            GetVentas();
            DrawEncabezadoCobranza();
            GetCobranza();
            DrawResumen();
            objPreview.Preview.EndDoc();

            // The last page is exported here since no page break follows it; earlier pages were
            // exported by SaltoDePagina.
            objPreview.Preview.ExportPage(AppPath + "\\TEMP\\" + sPrefijoVP + "_" + iNumPags + ".emf", (short)1);
            objPreview.Preview.Action = enumAction.PV_ACTION_NONE;
            // A second document now assembles the final output from the exported pages.
            objPreview.Preview.StartDoc();
            objPreview.Preview.ForeColor = System.Drawing.Color.Blue;
            objPreview.Preview.FontName = enumFontName.viewproFontArial;
            objPreview.Preview.ObjectAlign = enumObjectAlign.viewproObjectAlignLeft;
            objPreview.Preview.FontBold = false;
            objPreview.Preview.FontSize = (short) 8;

            // Each page file is imported, stamped with its number and the total, then deleted;
            // NewPage is skipped after the last one so no blank page is added.
            for (iCut = 1; iCut <= iNumPags; iCut++)
            {
                objPreview.Preview.ImportPage(AppPath + "\\TEMP\\" + sPrefijoVP + "_" + iCut + ".emf");
                objPreview.Preview.DrawText(7000, 720, "Página  : " + iCut + " / " + iNumPags);
                File.Delete(AppPath + "\\TEMP\\" + sPrefijoVP + "_" + iCut + ".emf");
                if (iCut < iNumPags)
                {
                    objPreview.Preview.NewPage();
                }
            }
            objPreview.Preview.EndDoc();
            objPreview.Preview.Action = enumAction.PV_ACTION_NONE;
            // Opens the preview on the first page and shows the total in the window's page label.
            objPreview.Preview.CurrentPage = (short) 1;
            objPreview.Preview.Preview();
            objPreview.NumberPage.Text = "Página: 1/" + iNumPags;
        }

        /// <summary>
        /// Builds the header strings from the company row with code 1; the address appends each
        /// optional part with its label only when that part is not empty.
        /// </summary>
        private void GetDatosEmpresa() 
        {
            DbConnection con = DB.CreateDBConnection();
            con.Open();

            DbDataReader reader = DB.ExecuteReader("SELECT NOM_EMP, DIR1_EMP,EXT_EMP,INT_EMP,COL_EMP,CP_EMP, RFC1_EMP, TEL1_EMP, TEL2_EMP FROM tblEmpresa WHERE COD_EMPRESA=1", con);
            if (reader.HasRows) 
            {
                reader.Read();
                empresa = reader["NOM_EMP"].ToString();
                direccion = reader["DIR1_EMP"].ToString();
                // For example street "Av. Juárez", exterior 10, empty interior, colonia "Centro"
                // and postal code 06000 give "Av. Juárez #Ext. 10 Centro CP 06000".
                if ((reader["EXT_EMP"].ToString().Length > 0))
                {
                    direccion = direccion + " #Ext. " + reader["EXT_EMP"].ToString();
                }
                if ((reader["INT_EMP"].ToString().Length > 0)) 
                {
                    direccion = direccion + " #Int. " + reader["INT_EMP"].ToString();
                }
                if ((reader["COL_EMP"].ToString().Length > 0)) 
                {
                    direccion = direccion + " " + reader["COL_EMP"].ToString();
                }
                if ((reader["CP_EMP"].ToString().Length > 0)) 
                {
                    direccion =direccion + " CP " + reader["CP_EMP"].ToString();
                }
                RFC = reader["RFC1_EMP"].ToString();
                // Both phones are joined with a space even when one of them is empty.
                telefonos = reader["TEL1_EMP"].ToString() +" " + reader["TEL2_EMP"].ToString();
            }
            
            con.Close();
        }

        /// <summary>
        /// Prints one line per sold article for this settlement, ordered by document so the lines
        /// of one sale stay together.
        /// </summary>
        private void GetVentas() 
        {
            // presipVan holds the previous row's document, presipVal the text printed for the
            // current one.
            string presipVan = "";
            string presipVal = "";
            objPreview.Preview.FontSize = (short)7;

            DbConnection con = DB.CreateDBConnection();
            con.Open();
            DbDataReader reader = DB.ExecuteReader("SELECT  tblGralVentas.REF_DOC, tblGralVentas.COD_CLI, tblCatClientes.NOM_CLI, tblRenVentas.COD1_ART, tblCatArticulos.DES1_ART, tblRenVentas.CAN_ART, tblRenVentas.PCIO_VEN, tblRenVentas.IMP1_REG, tblRenVentas.IMP2_REG FROM ((tblGralVentas INNER JOIN tblRenVentas ON tblGralVentas.REF_DOC=tblRenVentas.REF_DOC) INNER JOIN tblCatClientes ON tblGralVentas.COD_CLI=tblCatClientes.COD_CLI) INNER JOIN tblCatArticulos ON tblRenVentas.COD1_ART=tblCatArticulos.COD1_ART WHERE tblGralVentas.FOL_LIQ='" + EscaparSql(folioLiquidacion)  + "' ORDER BY tblGralVentas.REF_DOC", con);
            while (reader.Read()) 
            {
                // Folio, client and name print only on the first line of each document; later
                // articles of the same sale leave those columns blank, also on the first line
                // after a page break.
                if ((presipVan == "" || presipVan != reader["REF_DOC"].ToString())) 
                {
                    presipVal = reader["REF_DOC"].ToString();
                    // Long document numbers keep their last ten characters, for example
                    // ABCD1234567890 becomes 1234567890.
                    if ((presipVal.Length > 10))
                        presipVal = presipVal.Substring(presipVal.Length - 10, 10);
                    objPreview.Preview.DrawText(0, iRen, presipVal);
                    objPreview.Preview.DrawText(1000, iRen, reader["COD_CLI"].ToString());
                    objPreview.Preview.DrawText(2000, iRen, FunctionStatic.Formatea(reader["NOM_CLI"].ToString(), 25, 1));
                }
                objPreview.Preview.DrawText(4400, iRen, FunctionStatic.Formatea(reader["COD1_ART"].ToString(), 20, 1));
                objPreview.Preview.DrawText(6400, iRen, FunctionStatic.Formatea(reader["DES1_ART"].ToString(), 25, 1));
                // Right alignment stays on for both numeric columns and is switched back before
                // the next row's text columns.
                objPreview.Preview.ObjectAlign = enumObjectAlign.viewproObjectAlignRight;
                objPreview.Preview.DrawText(9600, iRen, FunctionStatic.Formatea(Convert.ToString(reader.GetDecimal(5).ToString("#,##0.00")), 10, 2));
                // The price shown includes taxes spread over the quantity: price 10.00, taxes 1.60
                // and 0.00, quantity 3 give 10.00 + round(1.60 / 3, 2) = 10.53.
                if ((Convert.ToDecimal(reader["CAN_ART"]) != 0)) 
                {
                    objPreview.Preview.DrawText(10500, iRen, Convert.ToDecimal(Convert.ToDecimal(reader["PCIO_VEN"]) + Math.Round((Convert.ToDecimal(reader["IMP1_REG"]) + Convert.ToDecimal(reader["IMP2_REG"])) / Convert.ToDecimal(reader["CAN_ART"]), 2)).ToString("#,##0.00"));
                }
                else 
                {
                    // With zero quantity the taxes are added whole to avoid dividing by zero.
                    objPreview.Preview.DrawText(10500, iRen, Convert.ToDecimal(Convert.ToDecimal(reader["PCIO_VEN"]) + Convert.ToDecimal(reader["IMP1_REG"]) + Convert.ToDecimal(reader["IMP2_REG"])).ToString("#,##0.00"));
                }

                objPreview.Preview.ObjectAlign = enumObjectAlign.viewproObjectAlignLeft;

                presipVan = reader["REF_DOC"].ToString();

                // Each row advances 250 units; past 13000 the page is closed and the sales column
                // headers are redrawn on the new one.
                iRen = (short) (iRen +  250);
                if ((iRen > 13000)) 
                {
                SaltoDePagina(TipoEncabezado.Ventas);
                }
            }
            con.Close();
            objPreview.Preview.RestoreAttributes();
        }

        /// <summary>
        /// Prints the collection documents tied to the settlement, one line per referenced
        /// document, and a bold total of their amounts at the end.
        /// </summary>
        private void GetCobranza() 
        {
            string presipSan = "";
            string presipSal = "";
            decimal rdImpo = 0;
            objPreview.Preview.FontSize = 7;
            DbConnection con = DB.CreateDBConnection();
            con.Open();
            DbDataReader reader = DB.ExecuteReader("SELECT  tblEncCargosAbonos.FOL_DOC, tblEncCargosAbonos.COD_CLI, tblCatClientes.NOM_CLI, tblRenCargosAbonos.FOL_REF, tblRenCargosAbonos.IMP_DOC FROM (tblEncCargosAbonos INNER JOIN tblRenCargosAbonos ON tblEncCargosAbonos.FOL_DOC=tblRenCargosAbonos.FOL_DOC) INNER JOIN tblCatClientes ON tblEncCargosAbonos.COD_CLI=tblCatClientes.COD_CLI WHERE tblEncCargosAbonos.FOL_LIQ='" + EscaparSql(folioLiquidacion)  + "' ORDER BY tblEncCargosAbonos.FOL_DOC", con);
            while (reader.Read()) 
            {
                if ((presipSan == "" || presipSan != reader["FOL_DOC"].ToString())) 
                {
                    presipSal = reader["FOL_DOC"].ToString();
                    if ((presipSal.Length > 10))
                        presipSal = presipSal.Substring(presipSal.Length - 10, 10);
                    objPreview.Preview.DrawText(0, iRen, presipSal);
                    objPreview.Preview.DrawText(1000, iRen, reader["COD_CLI"].ToString());
                    objPreview.Preview.DrawText(2000, iRen, FunctionStatic.Formatea(reader["NOM_CLI"].ToString(), 25, 1));
                }
                // The referenced document is printed on every line, cut to its last ten characters
                // like the folio.
                presipSal = reader["FOL_REF"].ToString();
                if ((presipSal.Length > 10))
                    presipSal = presipSal.Substring(presipSal.Length - 10, 10);
                objPreview.Preview.DrawText(5000, iRen, presipSal);

                objPreview.Preview.ObjectAlign = enumObjectAlign.viewproObjectAlignRight;
                objPreview.Preview.DrawText(7700, iRen, Convert.ToString(Convert.ToDecimal(reader["IMP_DOC"]).ToString("#,##0.00")));
                objPreview.Preview.ObjectAlign = enumObjectAlign.viewproObjectAlignLeft;
                // Running total of every printed amount; for example lines of 150.00 and 250.00
                // end with 400.00 printed under the column.
                rdImpo = rdImpo + Convert.ToDecimal(reader["IMP_DOC"]);
                  
                presipSan = reader["FOL_DOC"].ToString();
                iRen =  (short)(iRen + 250);
                // Overflow here redraws the collection headers instead of the sales ones.
                if ((iRen > 13000)) 
                {
                    SaltoDePagina(TipoEncabezado.Cobranza);
                }
            }
            con.Close();
            objPreview.Preview.FontBold = true;
            objPreview.Preview.ObjectAlign = enumObjectAlign.viewproObjectAlignRight;
            // The total is drawn at the cursor after the last line, and the cursor then moves one
            // more row.
            objPreview.Preview.DrawText(7700, iRen, rdImpo.ToString("#,##0.00"));
            objPreview.Preview.ObjectAlign = enumObjectAlign.viewproObjectAlignLeft;

            iRen =(short)(iRen + 250);
            objPreview.Preview.RestoreAttributes();
        }

        /// <summary>
        /// Draws the company block and report title at the top of a page and leaves iRen at 1100,
        /// below the double rule, whatever its value on entry.
        /// </summary>
        private void DrawEncabezado(string titulo) 
        {
            // Attributes are saved and restored so the fonts set here do not carry into the
            // section drawn next.
            objPreview.Preview.SaveAttributes();
            objPreview.Preview.ForeColor = System.Drawing.Color.Blue;
            objPreview.Preview.FontName = enumFontName.viewproFontArial;
            objPreview.Preview.ObjectAlign = enumObjectAlign.viewproObjectAlignLeft;
            objPreview.Preview.FontBold = false;
            objPreview.Preview.FontSize = 8;

            iRen = 0;
            objPreview.Preview.DrawText(0, iRen, "Empresa   :" + empresa);
            objPreview.Preview.DrawText(0, iRen + 240, "Dirección :" + direccion);
            objPreview.Preview.DrawText(0, iRen + 480, "R.F.C.    :" + RFC);
            objPreview.Preview.DrawText(0, iRen + 720, "Teléfonos :" + telefonos);

            objPreview.Preview.EraseArea(6900, iRen + 240, 2500, 200);
            objPreview.Preview.DrawText(7000, iRen, "Reporte :" + titulo);
            // This is the print date; the settlement date appears in the sub-header.
            objPreview.Preview.DrawText(7000, iRen + 480, "Fecha   :" + DateTime.Now.Date.ToShortDateString());

            objPreview.Preview.DrawLine2(0, iRen + 960, 10500, iRen + 960);
            objPreview.Preview.DrawLine2(0, iRen + 1000, 10500, iRen + 1000);
            objPreview.Preview.RestoreAttributes();
            iRen = 1100;
        }

        private void DrawVentas()
        {

        }

        private void DrawCobranza()
        { 
        }

        /// <summary>
        /// Prints the stored settlement totals as labelled lines, then a closing rule and the two
        /// signature lines.
        /// </summary>
        private void DrawResumen()
        {
            objPreview.Preview.SaveAttributes();
            objPreview.Preview.ForeColor = System.Drawing.Color.Blue;
            objPreview.Preview.FontName = enumFontName.viewproFontArial;
            objPreview.Preview.ObjectAlign = enumObjectAlign.viewproObjectAlignLeft;
            objPreview.Preview.FontBold = false;
            objPreview.Preview.FontSize = (short) 8;


            // The rule sits 50 above the title and the short underline 150 below, framing the
            // RESUMEN caption.
            objPreview.Preview.DrawLine2(0, iRen - 50, 10500, iRen - 50);
            objPreview.Preview.DrawText(0, iRen, "RESUMEN");
            objPreview.Preview.DrawLine2(0, iRen + 150, 700, iRen + 150);

            objPreview.Preview.RestoreAttributes();
            iRen = (short) (iRen + 250);
            // Each summary line checks for overflow; a break here redraws only the company header
            // and sub-header, since TipoEncabezado.Resumen has no section header in SaltoDePagina.
            if ((iRen > 13000)) 
            {
                SaltoDePagina(TipoEncabezado.Resumen);
            }

            objPreview.Preview.FontSize = (short) 7;
            objPreview.Preview.DrawText(2000, iRen, "Importe Carga:");
            objPreview.Preview.ObjectAlign = enumObjectAlign.viewproObjectAlignRight;
            objPreview.Preview.DrawText(7700, iRen, importeCarga.ToString("#,##0.00"));
            objPreview.Preview.ObjectAlign = enumObjectAlign.viewproObjectAlignLeft;
            iRen = (short) (iRen + 250);
            if ((iRen > 13000)) 
            {
                SaltoDePagina(TipoEncabezado.Resumen);
            }
            objPreview.Preview.DrawText(2000, iRen, "Devuelto:");
            objPreview.Preview.ObjectAlign = enumObjectAlign.viewproObjectAlignRight;
            objPreview.Preview.DrawText(7700, iRen, this.devuelto.ToString("#,##0.00"));
            objPreview.Preview.ObjectAlign = enumObjectAlign.viewproObjectAlignLeft;
            iRen = (short) (iRen + 250);
            if ((iRen > 13000)) 
            {
                    SaltoDePagina(TipoEncabezado.Resumen);
            }

            objPreview.Preview.DrawText(2000, iRen, "Venta de Contado:");
            objPreview.Preview.ObjectAlign = enumObjectAlign.viewproObjectAlignRight;
            objPreview.Preview.DrawText(7700, iRen, ventaContado.ToString("#,##0.00"));
            objPreview.Preview.ObjectAlign = enumObjectAlign.viewproObjectAlignLeft;
            iRen = (short) (iRen + 250);
            if ((iRen > 13000)) 
            {
                SaltoDePagina(TipoEncabezado.Resumen);
            }
            objPreview.Preview.DrawText(2000, iRen, "Venta de crédito:");
            objPreview.Preview.ObjectAlign = enumObjectAlign.viewproObjectAlignRight;
            objPreview.Preview.DrawText(7700, iRen, ventaCredito.ToString("#,##0.00"));
            objPreview.Preview.ObjectAlign = enumObjectAlign.viewproObjectAlignLeft;
            iRen = (short) (iRen + 250);
            if ((iRen > 13000)) 
            {
                    SaltoDePagina(TipoEncabezado.Resumen);
            }

            objPreview.Preview.DrawText(2000, iRen, "Cobranza:");
            objPreview.Preview.ObjectAlign = enumObjectAlign.viewproObjectAlignRight;
            objPreview.Preview.DrawText(7700, iRen, cobranza.ToString("#,##0.00"));
            objPreview.Preview.ObjectAlign = enumObjectAlign.viewproObjectAlignLeft;
            iRen = (short) (iRen + 250);
            if ((iRen > 13000)) 
            {
                SaltoDePagina(TipoEncabezado.Resumen);
            }

            // Faltante is set apart at the right, with label and value both left-aligned.
            objPreview.Preview.DrawText(8500, iRen, "Faltante:");
            objPreview.Preview.DrawText(10200, iRen, faltante.ToString("#,##0.00"));
            iRen = (short) (iRen + 250);

            if ((iRen > 13000)) 
            {
                SaltoDePagina(TipoEncabezado.Resumen);
            }

            objPreview.Preview.ForeColor = System.Drawing.Color.Blue;
            objPreview.Preview.DrawLine2(0, iRen, 10500, iRen);
            // A double step separates the closing rule from the signature lines.
            iRen = (short) (iRen + 500);
            if ((iRen > 13000)) 
            {
                SaltoDePagina(TipoEncabezado.Resumen);
            }

            objPreview.Preview.ForeColor = System.Drawing.Color.Blue;
            // Each signature line spans 2200 units, and its caption starts inside that span at the
            // same height.
            objPreview.Preview.DrawLine2(1800, iRen, 4000, iRen);
            objPreview.Preview.RestoreAttributes();
            objPreview.Preview.DrawText(2600, iRen, "Entrega");

            objPreview.Preview.ForeColor = System.Drawing.Color.Blue;
            objPreview.Preview.DrawLine2(6750, iRen, 8950, iRen);
            objPreview.Preview.RestoreAttributes();
            objPreview.Preview.DrawText(7600, iRen, "Recibe");
            objPreview.Preview.RestoreAttributes();
            iRen = (short) (iRen + 250);
        }

        /// <summary>
        /// Prints the settlement folio, date, route and responsible person on one line with a rule
        /// under it, advancing the cursor one row.
        /// </summary>
        private void DrawSubEncabezado() 
        {
            objPreview.Preview.SaveAttributes();
            objPreview.Preview.ForeColor = System.Drawing.Color.Blue;
            objPreview.Preview.FontName = enumFontName.viewproFontArial;
            objPreview.Preview.ObjectAlign = enumObjectAlign.viewproObjectAlignLeft;
            objPreview.Preview.FontBold = false;
            objPreview.Preview.FontSize = (short) 8;
            objPreview.Preview.DrawLine2(0, iRen + 200, 10500, iRen + 200);
            objPreview.Preview.DrawText(0, iRen, "Liquidación: " + folioLiquidacion);
            objPreview.Preview.DrawText(3000, iRen, "Fecha: " + this.fechaLiquidacion.ToShortDateString());
            objPreview.Preview.DrawText(5000, iRen, "Ruta: " + this.nombreRuta);
            objPreview.Preview.DrawText(7000, iRen, "Responsable: " + nombreVendedor);
            objPreview.Preview.RestoreAttributes();
            iRen = (short) (iRen + 250);
        }

        /// <summary>
        /// Column titles use the same x positions as the GetVentas columns, so moving a column
        /// means changing both places.
        /// </summary>
        private void DrawEncabezadoVentas() 
        {
            objPreview.Preview.SaveAttributes();
            objPreview.Preview.ForeColor = System.Drawing.Color.Blue;
            objPreview.Preview.FontName = enumFontName.viewproFontArial;
            objPreview.Preview.ObjectAlign = enumObjectAlign.viewproObjectAlignLeft;
            objPreview.Preview.FontBold = false;
            objPreview.Preview.FontSize = (short) 8;
            objPreview.Preview.DrawText(0, iRen, "Folio");
            objPreview.Preview.DrawText(1000, iRen, "Cliente");
            objPreview.Preview.DrawText(2000, iRen, "Nombre");
            objPreview.Preview.DrawText(4400, iRen, "Producto");
            objPreview.Preview.DrawText(6400, iRen, "Descripción");
            objPreview.Preview.DrawText(8800, iRen, "Cantidad");
            objPreview.Preview.DrawText(9900, iRen, "Precio");
            objPreview.Preview.DrawLine2(0, iRen + 200, 10500, iRen + 200);
            // The titles and the Ventas caption take two rows, leaving iRen 500 lower than on
            // entry.
            iRen = (short)(iRen + 250);
            objPreview.Preview.DrawText(0, iRen, "Ventas");
            objPreview.Preview.DrawLine2(0, iRen + 150, 600, iRen + 150);
            objPreview.Preview.RestoreAttributes();
            iRen = (short) (iRen + 250);
        }

        /// <summary>
        /// Same layout as the sales header, with columns matching GetCobranza and the rule ending
        /// at 7700, the amount column's right edge.
        /// </summary>
        private void DrawEncabezadoCobranza() 
        {
            objPreview.Preview.SaveAttributes();
            objPreview.Preview.ForeColor = System.Drawing.Color.Blue;
            objPreview.Preview.FontName = enumFontName.viewproFontArial;
            objPreview.Preview.ObjectAlign = enumObjectAlign.viewproObjectAlignLeft;
            objPreview.Preview.FontBold = false;
            objPreview.Preview.FontSize = (short) 8;
            objPreview.Preview.DrawText(0, iRen, "Folio");
            objPreview.Preview.DrawText(1000, iRen, "Cliente");
            objPreview.Preview.DrawText(2000, iRen, "Nombre");
            objPreview.Preview.DrawText(5000, iRen, "Documento");
            objPreview.Preview.DrawText(7000, iRen, "Importe");
            
            objPreview.Preview.DrawLine2(0, iRen + 200, 7700, iRen + 200);
            iRen = (short) (iRen + 250);
            objPreview.Preview.DrawText(0, iRen, "Cobranza");
            objPreview.Preview.DrawLine2(0, iRen + 150, 800, iRen + 150);
            objPreview.Preview.RestoreAttributes();
            iRen = (short) (iRen + 250);
        }

        /// <summary>
        /// Closes the page in progress, exports it as file number iNumPags, then counts and starts
        /// the next page; after the second break, for example, pages 1 and 2 exist on disk and
        /// drawing continues on page 3.
        /// </summary>
        private void SaltoDePagina(TipoEncabezado encabezado) 
        {
            iRen = 0;
            objPreview.Preview.EndDoc();

            objPreview.Preview.ExportPage(AppPath + "\\TEMP\\" + sPrefijoVP + "_" + this.iNumPags + ".emf", (short)1);
            objPreview.Preview.Action = enumAction.PV_ACTION_NONE;
            iNumPags = iNumPags + 1;
            objPreview.Preview.StartDoc();
            // The page headers always repeat; a section header follows only for Ventas and
            // Cobranza.
            DrawEncabezado("Reporte de Liquidación");
            DrawSubEncabezado();
            switch (encabezado) 
            {
                case TipoEncabezado.Ventas:
                    DrawEncabezadoVentas();
                    break;
                case TipoEncabezado.Cobranza:
                    DrawEncabezadoCobranza();
                    break;
            }
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, for example
        /// O'Brien becomes O''Brien; null becomes an empty string.
        /// </summary>
        private static string EscaparSql(string valor)
        {
            return valor == null ? "" : valor.Replace("'", "''");
        }

        /// <summary>
        /// Tells SaltoDePagina which section header to repeat on the new page.
        /// </summary>
        private enum TipoEncabezado
        {
            Ventas,
            Cobranza,
            Resumen
        }
}
}
