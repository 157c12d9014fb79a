/*
 * Builds the vendor ledger report ("Auxiliar de Vendedores") in a ReportView preview. The
 * constructor opens the database helper and loads the company header data. Preview then queries
 * settlements in the date range and draws one line per settlement with its charge and credit
 * totals, plus an opening-balance line whenever the vendor changes. Drawing moves the shared row
 * position iRen down the page, and when iRen passes LengthPage, SaltoDePagina exports the finished
 * page to an EMF file and starts a new one. After the last page, Preview imports every EMF again
 * to stamp "page i / n" on it and deletes the files.
 */
using System;
using System.Data.OleDb;
using VIEWPR32Lib;

namespace Pacific
{
    public class ConsultaAuxiliarVendedores
    {
        internal short companyId;
		/// <summary>
		/// Base folder; every report page is exported to, imported from and deleted in its TEMP
		/// subfolder.
		/// </summary>
		internal string AppPath = "";
		internal string conexionDelfinEmpresas = "";
		/// <summary>
		/// Preview window whose Preview surface is shared by all drawing methods; Preview shows the
		/// window before the first page is started.
		/// </summary>
		internal ReportView objPreview = new ReportView();
		/// <summary>
		/// Time-of-day prefix shared by Preview and SaltoDePagina to name page files; e.g. 09:05:03
		/// gives "090503", so page 1 is written as "090503_1.emf".
		/// </summary>
		internal string sPrefijoVP = "";
		internal System.Collections.ArrayList rutas = new System.Collections.ArrayList();

		/// <summary>
		/// Vendor code filter; an empty value lists every vendor with settlements in the date
		/// range.
		/// </summary>
		internal string vendedor = "";
		internal DateTime fechaInicial = DateTime.Now;
		internal DateTime fechaFinal = DateTime.Now;

		/// <summary>
		/// Company header text, filled once by GetDatosEmpresa and printed on every page by
		/// DrawEncabezado.
		/// </summary>
		internal string empresa = "";
		internal string direccion = "";
		internal string RFC = "";
		internal string telefonos = "";
		internal DataBase DB;
		/// <summary>
		/// Current vertical drawing position: the header sets it to 1100, the subheader adds 500
		/// and each report row adds 250.
		/// </summary>
		internal short iRen;
		/// <summary>
		/// Number of the page being drawn; once the main loop ends it is also the number of EMF
		/// files to import again.
		/// </summary>
		internal int iNumPags;

		/// <summary>
		/// Builds the DataBase helper and reads the company header right away, so a failing
		/// connection or query throws from the constructor.
		/// </summary>
		public ConsultaAuxiliarVendedores(string AppPath, short companyId,
            string conexionBDEmpresas)
        {
			this.AppPath = AppPath;
            this.companyId = companyId;

            conexionDelfinEmpresas = "";
			DB = new DataBase(AppPath, this.companyId, conexionDelfinEmpresas);
			GetDatosEmpresa();
		}

		/// <summary>
		/// Reads the row with COD_EMPRESA=1 and builds the address by appending each nonempty part
		/// with its label; e.g. street "Av. Juárez", exterior "12", empty interior, colony
		/// "Centro", CP "06000" gives "Av. Juárez #Ext. 12 Centro CP 06000". With no row, all
		/// header fields stay empty.
		/// </summary>
		internal void GetDatosEmpresa()
		{
			System.Data.Common.DbConnection cnnDatos = DB.CreateDBConnection();
			cnnDatos.Open();
			System.Data.Common.DbDataReader rs = DB.ExecuteReader("SELECT NOM_EMP, DIR1_EMP,EXT_EMP,INT_EMP,COL_EMP,CP_EMP, RFC1_EMP, TEL1_EMP, TEL2_EMP FROM tblEmpresa WHERE COD_EMPRESA=1", cnnDatos);
			if (rs.HasRows) {
				rs.Read();
				empresa = rs["NOM_EMP"].ToString();
				direccion = rs["DIR1_EMP"].ToString();
				if (rs["EXT_EMP"].ToString().Length > 0) {
					direccion = direccion + " #Ext. " + rs["EXT_EMP"].ToString();
				}
				if (rs["INT_EMP"].ToString().Length > 0) {
					direccion = direccion + " #Int. " + rs["INT_EMP"].ToString();
				}
				if (rs["COL_EMP"].ToString().Length > 0) {
					direccion = direccion + " " + rs["COL_EMP"].ToString();
				}
				if (rs["CP_EMP"].ToString().Length > 0) {
					direccion = direccion + " CP " + rs["CP_EMP"].ToString();
				}

				RFC = rs["RFC1_EMP"].ToString();
				telefonos = rs["TEL1_EMP"].ToString() + " " + rs["TEL2_EMP"].ToString();
			}

			rs.Close();
			cnnDatos.Close();
		}

		/// <summary>
		/// Draws the four company lines at 0, 240, 480 and 720, the title and today's date in the
		/// right column, and a double rule at 960 and 1000. SaveAttributes and RestoreAttributes
		/// bracket the changes so the caller's font settings come back afterwards. It leaves iRen
		/// at 1100, the first free row below the rule.
		/// </summary>
		internal void DrawEncabezado(string Titulo)
		{
			objPreview.Preview.SaveAttributes();
			objPreview.Preview.ForeColor = System.Drawing.Color.Blue;
			objPreview.Preview.FontName = VIEWPR32Lib.enumFontName.enumByLeo;
			objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.enumLeft;

			objPreview.Preview.FontBold = false;
			objPreview.Preview.FontSize = 8;

			iRen = 0;
			objPreview.Preview.DrawText(0, iRen, "Empresa   :" + empresa);
			objPreview.Preview.DrawText(0, iRen + 240, "Dirección :" + direccion);
			objPreview.Preview.DrawText(0, iRen + 480, "R.F.C.    :" + RFC);
			objPreview.Preview.DrawText(0, iRen + 720, "Teléfonos :" + telefonos);

			// Blanks a box on the address row from x=6900, 2500 wide, so address text that reaches
			// the right column is cut off there.
			objPreview.Preview.EraseArea(6900, iRen + 240, 2500, 200);
			objPreview.Preview.DrawText(7000, iRen, "Reporte :" + Titulo);
			objPreview.Preview.DrawText(7000, iRen + 480, "Fecha   :" + DateTime.Now.Date.ToShortDateString());
			objPreview.Preview.DrawLine2(0, iRen + 960, 10500, iRen + 960);
			objPreview.Preview.DrawLine2(0, iRen + 1000, 10500, iRen + 1000);

			objPreview.Preview.RestoreAttributes();

            iRen = 1100;
		}

		public string Vendedor
		{
			get
			{
				return vendedor;
			}
			set
			{
				vendedor = value;
			}
		}

		/// <summary>
		/// Start of the range; movements dated strictly before it make up each vendor's opening
		/// balance.
		/// </summary>
		public DateTime FechaInicial
		{
			get
			{
				return fechaInicial;
			}
			set
			{
				fechaInicial = value;
			}
		}

		/// <summary>
		/// End of the range, included by the BETWEEN condition.
		/// </summary>
		public DateTime FechaFinal
		{
			get
			{
				return fechaFinal;
			}
			set
			{
				fechaFinal = value;
			}
		}

		/// <summary>
		/// Two passes: the first draws the rows and exports each page, the second stamps page
		/// numbers. sFolioLiquidacionAnt holds the previous row's vendor code, not a folio.
		/// </summary>
		public void Preview()
		{
			iRen = 0;
            int iLoop = 0;
			iNumPags = 0;
			sPrefijoVP = "";
			string sFolioLiquidacionAnt = "";
			iNumPags = 1;

            decimal sumaCargos;
            decimal sumaAbonos;
            decimal saldo;
            // The "0#" format pads each time part to two digits, e.g. hour 9 becomes "09".
            sPrefijoVP = DateTime.Now.Hour.ToString("0#") + DateTime.Now.Minute.ToString("0#") + DateTime.Now.Second.ToString("0#");
			objPreview.Show();
			objPreview.Preview.StartDoc();
			// Header and subheader are drawn before any data, so the first row lands at 1600.
			DrawEncabezado("Auxiliar de Vendedores");
            DrawSubHeader();
			string orderBy = " ORDER BY tblMovVendedor.COD_VEN, tblMovVendedor.FOL_LIQ ";
			string groupBy = " GROUP BY tblLiquidaciones.FOL_LIQ ";

            string where = "";
			// Single quotes are doubled so a code such as O'Neil stays one SQL string literal.
			if (vendedor.Length > 0) {
				where = " tblVendedores.COD_VEN='" + vendedor.Replace("'", "''") + "'";
			}

			byte providerNumber = DB.ProviderNumber;

			// The date range always applies; the vendor condition is added only when Vendedor is
			// set.
			if (where.Length > 0) {
				where = " WHERE  tblLiquidaciones.FEC_LIQ BETWEEN " + MiteVo.Formatos.GenerarFecha(fechaInicial, providerNumber) + " AND " + MiteVo.Formatos.GenerarFecha(fechaFinal, providerNumber) + " AND " + where;
			}
			else {
				where = " WHERE  tblLiquidaciones.FEC_LIQ BETWEEN " + MiteVo.Formatos.GenerarFecha(fechaInicial, providerNumber) + " AND " + MiteVo.Formatos.GenerarFecha(fechaFinal, providerNumber);
			}
            // Settlements are joined to their vendor, date and concept, grouped by folio and
            // sorted by vendor then folio. Each vendor's rows therefore come together, which the
            // vendor-change test below depends on.
            string sql = "SELECT tblMovVendedor.FOL_LIQ, tblMovVendedor.COD_VEN, tblVendedores.NOM_VEN, tblLiquidaciones.FEC_LIQ, tblConceptos.DES_CON," +
                         "tblMovVendedor.IMPORTE, tblMovVendedor.CON_GRL FROM ((tblMovVendedor RIGHT  JOIN tblLiquidaciones " +
                         "ON tblMovVendedor.FOL_LIQ=tblLiquidaciones.FOL_LIQ) INNER JOIN tblConceptos " +
                         "ON tblMovVendedor.COD_CON=tblConceptos.COD_CON) INNER JOIN tblVendedores ON tblVendedores.COD_VEN=tblMovVendedor.COD_VEN ";
			objPreview.Preview.FontSize = 7;
			System.Data.Common.DbConnection cnnDatos = DB.CreateDBConnection();
			cnnDatos.Open();
			System.Data.Common.DbDataReader rs = DB.ExecuteReader(sql + where + groupBy + orderBy, cnnDatos);
            System.Data.Common.DbDataReader rs2 = null;
			while (rs.Read())
            {
				objPreview.Preview.FontSize = 7;

				// Totals are reset for every settlement row.
				sumaCargos = 0;
				sumaAbonos = 0;
				saldo = 0;
				// Charges are the sum of all CLIQ movements of this folio. SUM yields NULL when
				// nothing matches, and its text form is empty, so the total falls back to 0.
				rs2 = DB.ExecuteReader("SELECT SUM(IMPORTE) AS SUMACARGOS FROM tblMovVendedor WHERE tblMovVendedor.CON_GRL='CLIQ' AND tblMovVendedor.FOL_LIQ='" + rs["FOL_LIQ"].ToString() + "' ", cnnDatos);
                if (rs2.HasRows)
                {
					rs2.Read();
					if (string.IsNullOrEmpty(rs2["SUMACARGOS"].ToString())) {
						sumaCargos = 0;
					}
					else {
						sumaCargos = Convert.ToDecimal(rs2["SUMACARGOS"]);
					}
				}
				rs2.Close();
				// Credits are the ALIQ movements of the same folio, with the same NULL-to-0 rule.
				rs2 = DB.ExecuteReader("SELECT SUM(IMPORTE) AS SUMAABONOS FROM tblMovVendedor WHERE tblMovVendedor.CON_GRL='ALIQ' AND tblMovVendedor.FOL_LIQ='" + rs["FOL_LIQ"].ToString() + "' ", cnnDatos);
				if (rs2.HasRows) {
					rs2.Read();
					if (string.IsNullOrEmpty(rs2["SUMAABONOS"].ToString())) {
						sumaAbonos = 0;
					}
					else {
						sumaAbonos = Convert.ToDecimal(rs2["SUMAABONOS"]);
					}
				}
				rs2.Close();
				//Calculo de saldo.
				saldo = sumaCargos - sumaAbonos;

				//===========================================================================
				//Se obtiene el saldo inicial del vendedor
				//===========================================================================
				if (sFolioLiquidacionAnt == string.Empty || sFolioLiquidacionAnt != rs["COD_VEN"].ToString())
                {
					// Opening balance for a new vendor: CLIQ minus ALIQ over settlements dated
					// strictly before fechaInicial. E.g. charges of 1,500.00 and credits of 400.00
					// print 1,100.00 on the vendor line.
					decimal decCargoInicial = 0;
					decimal decAbonoInicial = 0;
					decimal decSaldoInicial = 0;

					rs2 = DB.ExecuteReader("SELECT SUM(tblMovVendedor.IMPORTE) AS CARGOINICIAL " +
                        "FROM tblMovVendedor INNER JOIN tblLiquidaciones " +
						"ON tblMovVendedor.FOL_LIQ=tblLiquidaciones.FOL_LIQ " +
                        "WHERE tblMovVendedor.CON_GRL='CLIQ' AND tblLiquidaciones.FEC_LIQ<" + 
						MiteVo.Formatos.GenerarFecha(fechaInicial, providerNumber) +
                        " AND tblMovVendedor.COD_VEN='" + rs["COD_VEN"].ToString() + "'", cnnDatos);

					if (rs2.HasRows) {
						rs2.Read();
						if (rs2["CARGOINICIAL"].ToString() == string.Empty) {
							decCargoInicial = 0;
						}
						else {
							decCargoInicial = Convert.ToDecimal(rs2["CARGOINICIAL"]);
						}
					}
					rs2.Close();
					rs2 = DB.ExecuteReader("SELECT SUM(tblMovVendedor.IMPORTE) AS ABONOINICIAL " +
                        "FROM tblMovVendedor INNER JOIN tblLiquidaciones " +
                        "ON tblMovVendedor.FOL_LIQ=tblLiquidaciones.FOL_LIQ " +
                        "WHERE tblMovVendedor.CON_GRL='ALIQ' AND tblLiquidaciones.FEC_LIQ<" + 
						MiteVo.Formatos.GenerarFecha(fechaInicial, providerNumber) + 
                        " AND tblMovVendedor.COD_VEN='" + rs["COD_VEN"].ToString() + "'", cnnDatos);

                    if (rs2.HasRows) {
						rs2.Read();
						if (rs2["ABONOINICIAL"].ToString() == string.Empty) {
							decAbonoInicial = 0;
						}
						else {
							decAbonoInicial = Convert.ToDecimal(rs2["ABONOINICIAL"]);
						}
					}
					rs2.Close();
					decSaldoInicial = decCargoInicial - decAbonoInicial;

					objPreview.Preview.ForeColor = System.Drawing.Color.Blue;
					objPreview.Preview.FontName = VIEWPR32Lib.enumFontName.enumByLeo;
					objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.enumLeft;
					objPreview.Preview.FontBold = false;

					// The vendor name, passed through FunctionStatic.Formatea, goes on the left
					// and the opening balance is right-aligned at x=10450.
					objPreview.Preview.DrawText(0, iRen, FunctionStatic.Formatea(rs["NOM_VEN"].ToString(), 25, 1));
					objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.enumRight;
					objPreview.Preview.DrawText(10450, iRen, decSaldoInicial.ToString("#,##0.00"));
					objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.enumLeft;
                    //Se actualiza a la siguiente línea
                    iRen += 250;
                    // The vendor line alone can cause a page break, before its first settlement
                    // row is drawn.
                    if (iRen > LengthPage)
                    {
                        SaltoDePagina();
                    }
                    objPreview.Preview.RestoreAttributes();
                }
                objPreview.Preview.FontSize = 7;

				//Obtiene el folio de 10 digitos
				string folioAux = rs["FOL_LIQ"].ToString();
                // Long folios keep only their last 10 characters, e.g. "ABC0000012345" prints as
                // "0000012345".
                if (folioAux.Length > 10)
                {
                    folioAux = folioAux.Substring(folioAux.Length - 10, 10);
                }
				objPreview.Preview.DrawText(0, iRen, folioAux);
				// The date is parsed back from its text form under the current culture and printed
				// in short format.
				objPreview.Preview.DrawText(1100, iRen, DateTime.Parse(rs["FEC_LIQ"].ToString()).ToShortDateString());
				objPreview.Preview.DrawText(2100, iRen, rs["DES_CON"].ToString());
				objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.enumRight;
				// Charge, credit and this folio's own balance (charge minus credit, not a running
				// total) are right-aligned at 5800, 7500 and 10450.
				objPreview.Preview.DrawText(5800, iRen, sumaCargos.ToString("#,##0.00"));
				objPreview.Preview.DrawText(7500, iRen, sumaAbonos.ToString("#,##0.00"));
				objPreview.Preview.DrawText(10450, iRen, saldo.ToString("#,##0.00"));
				objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.enumLeft;
				// Storing the vendor code here makes the opening-balance line print once per
				// vendor block.
				sFolioLiquidacionAnt = rs["COD_VEN"].ToString();

                //Se actualiza a la siguiente línea
                iRen += 250;
                // With rows 250 apart and the first at 1600, a page holds 50 rows: the row drawn
                // at 13850 moves iRen to 14100, which passes LengthPage.
                if (iRen > LengthPage)
                {
                    SaltoDePagina();
                }
            }
			rs.Close();

			cnnDatos.Close();

			objPreview.Preview.EndDoc();
			// The last page is still open after the loop, so it is exported here under the current
			// iNumPags; with no data it is page 1 with only the headers.
			objPreview.Preview.ExportPage(AppPath + "\\TEMP\\" + sPrefijoVP + "_" + iNumPags + ".emf", 1);
			objPreview.Preview.Action = 0;

			//====================================================================
			//Se regraba el reporte para agregar el número de página y el total 
			//====================================================================
			objPreview.Preview.StartDoc();
			objPreview.Preview.ForeColor = System.Drawing.Color.Blue;
			objPreview.Preview.FontName = VIEWPR32Lib.enumFontName.enumByLeo;
			objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.enumLeft;
			objPreview.Preview.FontBold = false;
			objPreview.Preview.FontSize = 8;

			// Second pass: each EMF is imported in order, the page label is drawn at x=7000,
			// y=720, where the header's right column is free, and the file is deleted. NewPage is
			// called only between pages, so no blank page is left at the end.
			for (iLoop = 1; iLoop <= iNumPags; iLoop++) {
				objPreview.Preview.ImportPage(AppPath + "\\TEMP\\" + sPrefijoVP + "_" + iLoop + ".emf");
				objPreview.Preview.DrawText(7000, 720, "Página  : " + iLoop + " / " + iNumPags);
				System.IO.File.Delete(AppPath + "\\TEMP\\" + sPrefijoVP + "_" + iLoop + ".emf");

				if (iLoop < iNumPags) {
					objPreview.Preview.NewPage();
				}
			}

			objPreview.Preview.EndDoc();
			objPreview.Preview.Action = 0;

			// Opens the preview at page 1 and sets the window's page label to match.
			objPreview.Preview.CurrentPage = 1;
			objPreview.Preview.Preview();
            	objPreview.NumberPage.Text = "Página: 1/" + iNumPags;
        }

        /// <summary>
        /// Draws two label rows (vendor and opening balance, then folio through balance) and a rule
        /// below them. Each step adds 250, so iRen ends 500 lower than on entry. The x positions
        /// match the columns Preview draws.
        /// </summary>
        internal void DrawSubHeader()
        {
			objPreview.Preview.SaveAttributes();
			objPreview.Preview.ForeColor = System.Drawing.Color.Blue;
			objPreview.Preview.FontName = VIEWPR32Lib.enumFontName.enumByLeo;
			objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.enumLeft;
			objPreview.Preview.FontBold = false;
			objPreview.Preview.FontSize = 8;

			objPreview.Preview.DrawText(0, iRen, "Vendedor");
			objPreview.Preview.DrawText(9250, iRen, "Saldo Inicial");
            
			iRen += 250;
			objPreview.Preview.DrawText(0, iRen, "Folio");
			objPreview.Preview.DrawText(1100, iRen, "Fecha");
            objPreview.Preview.DrawText(2100, iRen, "Concepto");
            objPreview.Preview.DrawText(5300, iRen, "Cargo");
            objPreview.Preview.DrawText(7000, iRen, "Abono");
            objPreview.Preview.DrawText(10000, iRen, "Saldo");
            
            objPreview.Preview.DrawLine2(0, iRen + 200, 10500, iRen + 200);
			
			objPreview.Preview.RestoreAttributes();
			iRen += 250;
		}

        /// <summary>
        /// Exports the current page under its number before incrementing, so the files run from 1
        /// to iNumPags for the second pass. The new page then gets the full header and subheader,
        /// which leaves iRen at 1600.
        /// </summary>
        internal void SaltoDePagina()
        {
            iRen = 0;
            objPreview.Preview.EndDoc();
            objPreview.Preview.ExportPage(AppPath + "\\TEMP\\" + sPrefijoVP + "_" + iNumPags + ".emf", 1);
            objPreview.Preview.Action = 0;
            iNumPags++;
            objPreview.Preview.StartDoc();
            DrawEncabezado("Auxiliar de Vendedores");
            DrawSubHeader();
        }

        /// <summary>
        /// Largest row position allowed on a page; iRen is checked against it after each drawn
        /// line.
        /// </summary>
        internal static decimal LengthPage = 14000;
    }
}
