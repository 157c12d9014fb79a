/*
 * Reprices rows of the dgvArticulos grid when a discount is applied, a price is changed or a row's
 * unit is changed, and rebuilds the form totals. Each repricing path gets a price with and without
 * tax from the pricing rules, gets the two registered taxes from CalculaPrecios_Impuestos,
 * multiplies them by the quantity in c2 and writes everything back into the row as formatted text.
 * Each path that reprices a row ends with CalcularTotalesApartado, which rebuilds the shared
 * Subtotal, Impuesto and TOTAL fields from all rows. CalcularTotalesAbonoCanc does the same for
 * dgvAbonoCancelar and overwrites those same fields. Keys in Delfin.ini under the application path
 * decide whether Descuento asks for a password and whether a price below cost is refused.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace EllaZo 
{
	public partial class frmApartados: System.Windows.Forms.Form 
	{

		
		/// <summary>
		/// Applies a discount to the grid's current row in stages, and any stage can end it with no
		/// change: a row already marked "D", a failed authorization password, an empty capture, a
		/// refused PermitirDescuento, or a price below cost. Only when all stages pass are the
		/// row's cells rewritten, the row marked "D" and the totals rebuilt. A current cell is
		/// required, because every row lookup uses CurrentCellAddress.Y.
		/// </summary>
		private void Descuento()
		{
			bool Autorizado = false;
			decimal Costo = 0, impImpues;
            string sAutoriza = "";
            DataGridViewRowCollection rows = dgvArticulos.Rows;
            // IMP1_ART and IMP2_ART are read here and passed unchanged to CalculaPrecios_Impuestos
            // near the end.
            impImpues = Convert.ToDecimal(rows[dgvArticulos.CurrentCellAddress.Y].Cells["IMP1_ART"].Value.ToString());
			rows  = dgvArticulos.Rows;
            decimal impImpues2 = Convert.ToDecimal(rows[dgvArticulos.CurrentCellAddress.Y].Cells["IMP2_ART"].Value.ToString());
			PS_FormasVB.clsFormsAutorizaciones objFormAut = new PS_FormasVB.clsFormsAutorizaciones();
			PS_FormasVB.PSProyectos ProyectoDelegado = PS_FormasVB.PSProyectos.PS_mnuAplicacion;
			PS_Mensajes.clsMensajes MensajePS = new PS_Mensajes.clsMensajes();
			rows  = dgvArticulos.Rows;
			// "D" in the row header is the mark this method and Descuento1 leave after a discount,
			// so this path discounts a row only once. Message 1004 is shown instead.
			string headerCell = rows[dgvArticulos.CurrentCellAddress.Y].HeaderCell.Value.ToString();
			if(headerCell == "D")
			{
				System.Windows.Forms.MessageBox.Show(MensajePS.RecursosDeMensajes(1004, PS_Mensajes.TipoIdiomaPacific.Idioma_Spanish), MensajePS.RecursosDeMensajes(100, PS_Mensajes.TipoIdiomaPacific.Idioma_Spanish), MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}

			// When AUTORIZACION/DESCUENTO equals 1, a password dialog must succeed first, and the
			// user who authorized is kept in sAutoriza. The key is converted with Convert.ToInt16,
			// so a value that is not an integer throws.
			if (Convert.ToInt16(PS_ArchivosTexto.ArchivosTexto.LeerArchivoINI("AUTORIZACION", "DESCUENTO", Apartado.sRutaApp + "\\Delfin.ini")) == 1)
			{
                objFormAut.MostrarPasswordAutorizacion(Apartado.sCadenaConexion, false, ProyectoDelegado, PS_FormasVB.PSOpcionesDeAutorizacion.PV_CambiarPreciosVenta);
                Autorizado = objFormAut.AutorizacionExitosa;
				sAutoriza	= objFormAut.UsuarioAutoriza;
				if(!Autorizado)
				{
					sAutoriza	= "";
					return;
				}
			}
			// frmCaptura opens modally with option 4. After it closes, ImporteTotal is the
			// captured amount and NumOpcion is read back into opcionForma.
			int opcionForma = 4;
			frmCaptura forma = new frmCaptura(opcionForma);
			forma.ShowDialog();

            decimal cTotFactura = forma.ImporteTotal;
            opcionForma = forma.NumOpcion;

			// If either NumOpcion or the captured amount is 0, the method ends without changes.
			if ((opcionForma == 0) || (cTotFactura == 0))
			{
				sAutoriza = "";
				return;
			}

			string sUsuario;
			// PermitirDescuento checks the authorizing user when a password was given, and
			// otherwise the logged user Apartado.sCodUsuario. sUsuario is passed by ref, so that
			// call may replace it.
			if( sAutoriza.Length > 0)
			{
				sUsuario = sAutoriza;				
			}
			else
			{
				sUsuario = Apartado.sCodUsuario;
			}

			sAutoriza = "";


			PS_PoliticasPrecios.clsDescuentos objDescuentos = new PS_PoliticasPrecios.clsDescuentos();
			if(objDescuentos.PermitirDescuento(Apartado.sCadenaConexion, ref sUsuario) == false)
			{
				return;
			}

			rows  = dgvArticulos.Rows;
			// c6 and c4 give the article and unit codes, IMPTO_IMP the tax value and PCIO_VEN the
			// current price without tax. All of them are inputs to PrecioDescuentoConImpuesto.
			string sCodArt = rows[dgvArticulos.CurrentCellAddress.Y].Cells["c6"].Value.ToString();
			rows  = dgvArticulos.Rows;
			string sCodUnd = rows[dgvArticulos.CurrentCellAddress.Y].Cells["c4"].Value.ToString();
			rows  = dgvArticulos.Rows;
			decimal cValImp = Convert.ToDecimal(rows[dgvArticulos.CurrentCellAddress.Y].Cells["IMPTO_IMP"].Value.ToString());
			rows  = dgvArticulos.Rows;
			decimal cSinImp = Convert.ToDecimal(rows[dgvArticulos.CurrentCellAddress.Y].Cells["PCIO_VEN"].Value.ToString());

			// VALIDA_PCIO equal to "1" turns on the below-cost check. The flag is passed by ref
			// into PrecioDescuentoConImpuesto, so the test below uses whatever value that call
			// leaves in it.
			bool bValidaPrecios = (PS_ArchivosTexto.ArchivosTexto.LeerArchivoINI("AUTORIZACION", "VALIDA_PCIO", Apartado.sRutaApp + "\\Delfin.ini") == "1");
			bool imp1Gravable = false;
			bool imp1Covisa = false;
			bool imp2Covisa = false;

			PS_PoliticasPrecios.clsPrecios objPrecio = new PS_PoliticasPrecios.clsPrecios();
			// The price rules compute the discounted prices from the unit's list price, the tax
			// value and the captured amount. The results are then read back from the object's
			// properties.
			objPrecio.PrecioDescuentoConImpuesto( ref Apartado.sCadenaConexion, ref sCodArt, ref sCodUnd, ref cSinImp, ref cValImp, ref cTotFactura, ref bValidaPrecios);
			cSinImp = objPrecio.PrecioSinImpuesto;
			decimal cConImp = objPrecio.PrecioConImpuesto;
			Costo = objPrecio.CostoArticulo;
			// The comparison uses the price without tax. For example, a new PCIO_VEN of 80.00
			// against a CostoArticulo of 85.00 shows message 904, and the row keeps its old
			// values.
			if(bValidaPrecios)
			{
				if(cSinImp < Costo)
				{
					MensajePS.MensajePS(904, PS_Mensajes.TipoIdiomaPacific.Idioma_Spanish, "", 0, PS_Mensajes.IconosMensaje.Icono_Exclamacion);
					return ;
				}
			}

			System.Data.Common.DbConnection cnPrecios = null;
			cnPrecios = PS_Conexiones.Conexiones.Conexion(Apartado.sCadenaConexion, Apartado.bytManejadorBD);
			PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnPrecios, "SELECT EQV_UND FROM tblUndCosPreArt WHERE COD1_ART='" + sCodArt.Replace("'", "''") + "' AND COD_UND='" + sCodUnd.Replace("'", "''") + "';");
			cnPrecios = null;

			// The article definition tells whether tax 1 is gravable and whether each tax is
			// integrated. These flags steer CalculaPrecios_Impuestos and decide which taxes count
			// in c8.
			PS_PoliticasPrecios.clsArticulo objArticulos = new PS_PoliticasPrecios.clsArticulo();
			objArticulos.DefinicionArticulo(Apartado.sCadenaConexion, ref sCodArt);
			imp1Gravable = objArticulos.Impuesto1Gravable;
			imp1Covisa = objArticulos.Impuesto1Integrado;
			imp2Covisa = objArticulos.Impuesto2Integrado;

			objArticulos = null;
			PS_DevuelvePrecio.clsDevuelvePrecio objPrecioDPPI = new PS_DevuelvePrecio.clsDevuelvePrecio(); 

			// The split is computed from the new price with tax and returns amounts for the two
			// registered taxes, which are read from ImpuestoRegistrado1 and 2.
			objPrecioDPPI.CalculaPrecios_Impuestos(Apartado.sCadenaConexion, sCodArt, cConImp, cValImp, impImpues, impImpues2, imp1Gravable,
				imp1Covisa, imp2Covisa);
		
			decimal ValorImp1 = objPrecioDPPI.ImpuestoRegistrado1;
			decimal ValorImp2 = objPrecioDPPI.ImpuestoRegistrado2;
			objPrecioDPPI = null;
			// The quantity in c2 turns those tax amounts into line amounts.
			decimal cCantidad = Convert.ToDecimal(dgvArticulos.Rows[dgvArticulos.CurrentCellAddress.Y].Cells["c2"].Value.ToString());
			ValorImp1 = ValorImp1 * cCantidad;
			ValorImp2 = ValorImp2 * cCantidad;
			// c8 holds only integrated taxes. With quantity 3, tax amounts 0.50 and 0.20, and only
			// tax 1 integrated, c8 is 1.5000 while IMP1_REG is 1.5000 and IMP2_REG is 0.6000.
			decimal cImpto = 0;
			if(imp1Covisa)
			{
				cImpto = ValorImp1;
			}
			if(imp2Covisa)
			{
				cImpto += ValorImp2;
			}
			dgvArticulos.Rows[dgvArticulos.CurrentCellAddress.Y].Cells["IMP1_REG"].Value = ValorImp1.ToString("#,##0.0000");
			dgvArticulos.Rows[dgvArticulos.CurrentCellAddress.Y].Cells["IMP2_REG"].Value = ValorImp2.ToString("#,##0.0000");
			dgvArticulos.Rows[dgvArticulos.CurrentCellAddress.Y].Cells["c8"].Value = cImpto.ToString("#,##0.0000");
			dgvArticulos.Rows[dgvArticulos.CurrentCellAddress.Y].Cells["c3"].Value = cConImp.ToString("#,##0.0000");	
			// The line total c5 is quantity times price with tax, written with two decimals. For
			// example, 3 × 11.6000 gives 34.80.
			decimal total = (Convert.ToDecimal(dgvArticulos.Rows[dgvArticulos.CurrentCellAddress.Y].Cells["c2"].Value.ToString()) * cConImp);
			dgvArticulos.Rows[dgvArticulos.CurrentCellAddress.Y].Cells["c5"].Value = total.ToString("#,##0.00");	
			dgvArticulos.Rows[dgvArticulos.CurrentCellAddress.Y].Cells["PCIO_VEN"].Value = cSinImp.ToString("#,##0.0000");
			// The captured amount is kept in cTotFactura, and the "D" header blocks a second
			// Descuento on this row.
			dgvArticulos.Rows[dgvArticulos.CurrentCellAddress.Y].Cells["cTotFactura"].Value = cTotFactura.ToString();
			dgvArticulos.Rows[dgvArticulos.CurrentCellAddress.Y].HeaderCell.Value = "D";
			// Totals are rebuilt only after the row is fully written, and then focus returns to
			// txtCodigo.
			CalcularTotalesApartado();
			txtCodigo.Focus();
		}
		
		/// <summary>
		/// Rebuilds the Subtotal, Impuesto and TOTAL fields from every row of dgvArticulos and
		/// shows them in txtSubT, txtImp and txtTotal. Cells are parsed from their text with
		/// Convert.ToDecimal, which accepts the group separators written by "#,##0.0000". Every row
		/// must hold values in c2, c5, c8 and PCIO_VEN.
		/// </summary>
		private void CalcularTotalesApartado()
		{

			Impuesto = 0;
			Subtotal = 0;
			TOTAL = 0;
			for(int i = 0; i < dgvArticulos.Rows.Count; i++)
			{
				// Subtotal adds quantity × PCIO_VEN plus the integrated taxes in c8. TOTAL adds
				// the line totals in c5.
				string cTotalImp = dgvArticulos.Rows[i].Cells["c8"].Value.ToString();
				decimal PCIO_VEN = (Convert.ToDecimal(dgvArticulos.Rows[i].Cells["c2"].Value.ToString()) * Convert.ToDecimal(dgvArticulos.Rows[i].Cells["PCIO_VEN"].Value.ToString()));
				Subtotal = Subtotal + Convert.ToDecimal(cTotalImp) + PCIO_VEN;
				TOTAL += Convert.ToDecimal(dgvArticulos.Rows[i].Cells["c5"].Value.ToString());
			}
			// Both sums are rounded to two decimals by formatting and parsing back, and Impuesto
			// is the difference. For example, one row with c2 2, PCIO_VEN 10.0000, c8 0.0000 and
			// c5 23.20 gives Subtotal 20.00, TOTAL 23.20 and Impuesto 3.20. Integrated taxes
			// therefore count in Subtotal, not in Impuesto.
			TOTAL = Convert.ToDecimal(String.Format("{0:##0.00}", TOTAL));
			Subtotal = Convert.ToDecimal(String.Format("{0:##0.00}", Subtotal));
			Impuesto = TOTAL - Subtotal;
			txtSubT.Text = Subtotal.ToString("#,##0.00");
			txtImp.Text = Impuesto.ToString("#,##0.00");
			txtTotal.Text = TOTAL.ToString("#,##0.00");
		}

		/// <summary>
		/// Works the same way as CalcularTotalesApartado but over dgvAbonoCancelar, reading cc2,
		/// cc5, cc8 and cPCIO_VEN. It writes the results into the strings ctxtSubT, ctxtImp and
		/// ctxtTotal. It also resets and fills the shared Subtotal, Impuesto and TOTAL fields, so
		/// whichever totals method ran last decides their values.
		/// </summary>
		private void CalcularTotalesAbonoCanc()
		{

			Impuesto = 0;
			Subtotal = 0;
			TOTAL = 0;
			for(int i = 0; i < dgvAbonoCancelar.Rows.Count; i++)
			{
				string cTotalImp = dgvAbonoCancelar.Rows[i].Cells["cc8"].Value.ToString();
				decimal PCIO_VEN = (Convert.ToDecimal(dgvAbonoCancelar.Rows[i].Cells["cc2"].Value.ToString()) * Convert.ToDecimal(dgvAbonoCancelar.Rows[i].Cells["cPCIO_VEN"].Value.ToString()));
				Subtotal = Subtotal + Convert.ToDecimal(cTotalImp) + PCIO_VEN;
				TOTAL += Convert.ToDecimal(dgvAbonoCancelar.Rows[i].Cells["cc5"].Value.ToString());
			}
			TOTAL = Convert.ToDecimal(String.Format("{0:##0.00}", TOTAL));
			Subtotal = Convert.ToDecimal(String.Format("{0:##0.00}", Subtotal));
			Impuesto = TOTAL - Subtotal;
			ctxtSubT = Subtotal.ToString("#,##0.00");
			ctxtImp = Impuesto.ToString("#,##0.00");
			ctxtTotal = TOTAL.ToString("#,##0.00");
		}
		
		/// <summary>
		/// Sets the price of row renglon from the amount cTotFactura through
		/// PrecioModificadoConImpuesto, passing the logged user Apartado.sCodUsuario. The caller
		/// supplies both the amount and the row. Unlike the discount paths, it leaves the header as
		/// it is and stores "0" in cTotFactura.
		/// </summary>
		private void CambiarPrecio1(decimal cTotFactura, int renglon)
		{
			decimal impImpues = Convert.ToDecimal(this.dgvArticulos.Rows[renglon].Cells["IMP1_ART"].Value.ToString());
			decimal impImpues2 = Convert.ToDecimal(this.dgvArticulos.Rows[renglon].Cells["IMP2_ART"].Value.ToString());
			string sAutoriza = "";
			decimal nCosto = 0;
			
			PS_FormasVB.clsFormsAutorizaciones objFormAut = new PS_FormasVB.clsFormsAutorizaciones();

			int nResp = 1;
			if(nResp != 0)
			{
			
				nResp = 98;
				decimal cCosto = Convert.ToDecimal(dgvArticulos.Rows[renglon].Cells["c3"].Value);
				string sUsuario;
				if( sAutoriza.Length > 0)
				{
					sUsuario = sAutoriza;				
				}
				else
				{
					sUsuario = Apartado.sCodUsuario;
				}
			
				sAutoriza = "";
				string sCodArt = this.dgvArticulos.Rows[renglon].Cells["c6"].Value.ToString();
				string sCodUnd = this.dgvArticulos.Rows[renglon].Cells["c4"].Value.ToString();
				decimal cValImp = Convert.ToDecimal(this.dgvArticulos.Rows[renglon].Cells["IMPTO_IMP"].Value.ToString());
				decimal cSinImp = Convert.ToDecimal(this.dgvArticulos.Rows[renglon].Cells["PCIO_VEN"].Value.ToString());
			
				bool bValidaPrecios = (PS_ArchivosTexto.ArchivosTexto.LeerArchivoINI("AUTORIZACION", "VALIDA_PCIO", Apartado.sRutaApp + "\\Delfin.ini") == "1");
				bool bRespo = false;
				bool imp1Gravable = false;
				bool imp1Covisa = false;
				bool imp2Covisa = false;

				PS_PoliticasPrecios.clsPrecios objPrecio = new PS_PoliticasPrecios.clsPrecios();
				// A false result ends the method before any cell changes. Here bValidaPrecios is
				// passed by value, so the check below uses the INI setting.
				bRespo = objPrecio.PrecioModificadoConImpuesto( ref Apartado.sCadenaConexion, ref sUsuario, ref sCodArt, ref sCodUnd,
					ref cSinImp, ref cValImp, ref cTotFactura, false, bValidaPrecios, false);
				if(!bRespo)
				{
					return;
				}
				cSinImp = objPrecio.PrecioSinImpuesto;
				decimal cConImp = objPrecio.PrecioConImpuesto;
				nCosto = objPrecio.CostoArticulo;
				PS_Mensajes.clsMensajes MensajePS = new PS_Mensajes.clsMensajes();
				// The below-cost rule is the same as in Descuento: message 904 and no change when
				// the new price without tax is under CostoArticulo.
				if(bValidaPrecios)
				{
					if(cSinImp < nCosto)
					{
						MensajePS.MensajePS(904, PS_Mensajes.TipoIdiomaPacific.Idioma_Spanish, "", 0, PS_Mensajes.IconosMensaje.Icono_Exclamacion);
						return ;
					}
				}

				// These article flags choose the tax split and which taxes go into c8, as in
				// Descuento.
				PS_PoliticasPrecios.clsArticulo objArticulos = new PS_PoliticasPrecios.clsArticulo();
				objArticulos.DefinicionArticulo(Apartado.sCadenaConexion, ref sCodArt);
				imp1Gravable = objArticulos.Impuesto1Gravable;
				imp1Covisa = objArticulos.Impuesto1Integrado;
				imp2Covisa = objArticulos.Impuesto2Integrado;
				objArticulos = null;
				PS_DevuelvePrecio.clsDevuelvePrecio objPrecioDPPI = new PS_DevuelvePrecio.clsDevuelvePrecio(); 
				objPrecioDPPI.CalculaPrecios_Impuestos(Apartado.sCadenaConexion, sCodArt, cConImp, cValImp, impImpues, impImpues2, imp1Gravable,
					imp1Covisa, imp2Covisa);
		
				decimal ValorImp1 = objPrecioDPPI.ImpuestoRegistrado1;
				decimal ValorImp2 = objPrecioDPPI.ImpuestoRegistrado2;
				objPrecioDPPI = null;
				// The tax amounts are multiplied by the quantity in c2, and c8 sums only the
				// integrated ones.
				decimal cCantidad = Convert.ToDecimal(dgvArticulos.Rows[renglon].Cells["c2"].Value.ToString());
				ValorImp1 = ValorImp1 * cCantidad;
				ValorImp2 = ValorImp2 * cCantidad;
				decimal cImpto = 0;
				if(imp1Covisa)
				{
					cImpto = ValorImp1;
				}
				if(imp2Covisa)
				{
					cImpto += ValorImp2;
				}
				this.dgvArticulos.Rows[renglon].Cells["IMP1_REG"].Value = ValorImp1.ToString("#,##0.0000");
				this.dgvArticulos.Rows[renglon].Cells["IMP2_REG"].Value = ValorImp2.ToString("#,##0.0000");
				this.dgvArticulos.Rows[renglon].Cells["c8"].Value = cImpto.ToString("#,##0.0000");
				// The line total is units times the new price including tax. c3 and c5 are updated
				// along with PCIO_VEN and the taxes.
				this.dgvArticulos.Rows[renglon].Cells["c3"].Value = cConImp.ToString("#,##0.0000");
				decimal total = Convert.ToDecimal(dgvArticulos.Rows[renglon].Cells["c2"].Value.ToString()) * cConImp;
				this.dgvArticulos.Rows[renglon].Cells["c5"].Value = total.ToString("#,##0.00");
				this.dgvArticulos.Rows[renglon].Cells["PCIO_VEN"].Value = cSinImp.ToString("#,##0.0000");
				// "0" replaces the amount, and the header is not set to "D", so a later Descuento
				// on this row is still allowed.
				this.dgvArticulos.Rows[renglon].Cells["cTotFactura"].Value = "0";
				CalcularTotalesApartado();
			}
			else
			{
				sAutoriza = "";
			}		
		}

		/// <summary>
		/// Discounts row renglon when the amount is already known. It skips the "D" check, the
		/// password, the capture dialog and PermitirDescuento that Descuento runs, and goes
		/// straight to PrecioDescuentoConImpuesto. The cells are written and the row is marked "D"
		/// in the same way as in Descuento.
		/// </summary>
		private void Descuento1(decimal cTotFactura, int renglon)
		{
			decimal Costo = 0, impImpues;
			string sAutoriza = "";
			impImpues = Convert.ToDecimal(this.dgvArticulos.Rows[renglon].Cells["IMP1_ART"].Value.ToString());
			decimal impImpues2 = Convert.ToDecimal(this.dgvArticulos.Rows[renglon].Cells["IMP2_ART"].Value.ToString());
			PS_FormasVB.clsFormsAutorizaciones PasswordAut = new PS_FormasVB.clsFormsAutorizaciones();
			PS_FormasVB.clsFrmPtoImporte frmPtoImporte = new PS_FormasVB.clsFrmPtoImporte();
			
			PS_Mensajes.clsMensajes objMensajes = new PS_Mensajes.clsMensajes();
			if(sAutoriza.Length > 0)
			{
				string sUsuario = sAutoriza;				
			}
			else
			{
			}
			
			sAutoriza = "";
			string sCodArt = this.dgvArticulos.Rows[renglon].Cells["c6"].Value.ToString();
			string sCodUnd = this.dgvArticulos.Rows[renglon].Cells["c4"].Value.ToString();
			decimal cValImp = Convert.ToDecimal(this.dgvArticulos.Rows[renglon].Cells["IMPTO_IMP"].Value.ToString());
			decimal cSinImp = Convert.ToDecimal(this.dgvArticulos.Rows[renglon].Cells["PCIO_VEN"].Value.ToString());
			
			// The flag goes into PrecioDescuentoConImpuesto by ref, so the check below sees the
			// value that call leaves.
			bool bValidaPrecios = (PS_ArchivosTexto.ArchivosTexto.LeerArchivoINI("AUTORIZACION", "VALIDA_PCIO", Apartado.sRutaApp + "\\Delfin.ini") == "1");
			bool imp1Gravable = false;
			bool imp1Covisa = false;
			bool imp2Covisa = false;

			PS_PoliticasPrecios.clsPrecios objPrecio = new PS_PoliticasPrecios.clsPrecios();
			objPrecio.PrecioDescuentoConImpuesto(ref Apartado.sCadenaConexion, ref sCodArt, ref sCodUnd,
				ref cSinImp, ref cValImp, ref cTotFactura, ref bValidaPrecios);
			cSinImp = objPrecio.PrecioSinImpuesto;
			decimal cConImp = objPrecio.PrecioConImpuesto;
			Costo = objPrecio.CostoArticulo;
			objPrecio = null;

			// A price without tax below CostoArticulo shows message 904, and the row stays
			// unchanged.
			if(bValidaPrecios)
			{
				if(cSinImp < Costo)
				{
					objMensajes.MensajePS(904, PS_Mensajes.TipoIdiomaPacific.Idioma_Spanish, "", 0, PS_Mensajes.IconosMensaje.Icono_Exclamacion);
					return ;
				}
			}

			PS_PoliticasPrecios.clsArticulo objArticulos = new PS_PoliticasPrecios.clsArticulo();
			objArticulos.DefinicionArticulo(Apartado.sCadenaConexion, ref sCodArt);
			imp1Gravable = objArticulos.Impuesto1Gravable;
			imp1Covisa = objArticulos.Impuesto1Integrado;
			imp2Covisa = objArticulos.Impuesto2Integrado;
			objArticulos = null;
			PS_DevuelvePrecio.clsDevuelvePrecio objPrecioDPPI = new PS_DevuelvePrecio.clsDevuelvePrecio(); 
			objPrecioDPPI.CalculaPrecios_Impuestos(Apartado.sCadenaConexion, sCodArt, cConImp, cValImp, impImpues, impImpues2, imp1Gravable,
				imp1Covisa, imp2Covisa);
		
			decimal ValorImp1 = objPrecioDPPI.ImpuestoRegistrado1;
			decimal ValorImp2 = objPrecioDPPI.ImpuestoRegistrado2;
			objPrecioDPPI = null;
			// The tax amounts are scaled by the quantity in c2, and c8 keeps only the integrated
			// taxes.
			decimal cCantidad = Convert.ToDecimal(dgvArticulos.Rows[renglon].Cells["c2"].Value.ToString());
			ValorImp1 = ValorImp1 * cCantidad;
			ValorImp2 = ValorImp2 * cCantidad;
			decimal cImpto = 0;
			if(imp1Covisa)
			{
				cImpto = ValorImp1;
			}
			if(imp2Covisa)
			{
				cImpto += ValorImp2;
			}
			dgvArticulos.Rows[renglon].Cells["IMP1_REG"].Value = ValorImp1.ToString("#,##0.0000");
			dgvArticulos.Rows[renglon].Cells["IMP2_REG"].Value = ValorImp2.ToString("#,##0.0000");
			dgvArticulos.Rows[renglon].Cells["c8"].Value = cImpto.ToString("#,##0.0000");
			dgvArticulos.Rows[renglon].Cells["c3"].Value = cConImp.ToString("#,##0.0000");
			decimal total = (Convert.ToDecimal(dgvArticulos.Rows[renglon].Cells["c2"].Value.ToString()) * cConImp);
			dgvArticulos.Rows[renglon].Cells["c5"].Value = total.ToString("#,##0.00");
			dgvArticulos.Rows[renglon].Cells["PCIO_VEN"].Value = cSinImp.ToString("#,##0.0000");
			// Storing the amount and marking "D" stops Descuento from discounting this row again.
			dgvArticulos.Rows[renglon].Cells["cTotFactura"].Value = cTotFactura.ToString();
			dgvArticulos.Rows[renglon].HeaderCell.Value = "D";
			CalcularTotalesApartado();
		}
		/// <summary>
		/// Handles an edit in column c4 of row renglon and ignores every other column. The user
		/// picks a unit in frmUnidades, and stock is checked unless VentaSinExistencia is set. The
		/// row is then repriced from the customer's price list through DevuelvePrecios, and its
		/// price, tax, equivalence and original-price cells are rewritten. The connection opened
		/// here serves all lookups and is closed at the end of the c4 branch.
		/// </summary>
		private void CambiaUnidad(int renglon, int columna)
		{
			bool bRes = true;
			if(this.dgvArticulos.Columns[columna].Name == "c4")
			{
				System.Data.Common.DbConnection cnInv = null;
				cnInv = PS_Conexiones.Conexiones.Conexion(Apartado.sCadenaConexion, Apartado.bytManejadorBD);

				// An empty unit cell skips both the dialog and the repricing, but the connection
				// is still closed.
				if(dgvArticulos.Rows[renglon].Cells[columna].Value.ToString().Length > 0)
				{
					frmUnidades objUnidades = new frmUnidades(cnInv);
					objUnidades.unidad = dgvArticulos.Rows[renglon].Cells[columna].Value.ToString();
					objUnidades.codArt = dgvArticulos.Rows[renglon].Cells["c6"].Value.ToString();
					objUnidades.ShowDialog();
					
					// An empty unit back from the dialog leaves the cell as it was. bRes stays
					// true, so the row is still repriced with its current unit.
					if(objUnidades.unidad.Length > 0)
					{
						if(VentaSinExistencia == true)
						{
							dgvArticulos.Rows[renglon].Cells[columna].Value = objUnidades.unidad;
						}
						else
						{
							// ValidaExisten checks the chosen unit against the quantity in c2.
							// When it fails, the old unit stays, and bRes set to false skips the
							// repricing.
							if(ValidaExisten(objUnidades.codArt, objUnidades.unidad, Convert.ToDecimal(dgvArticulos.Rows[renglon].Cells["c2"].Value), renglon) == true)
							{
								dgvArticulos.Rows[renglon].Cells[columna].Value = objUnidades.unidad;
							}
							else
							{
								System.Windows.Forms.MessageBox.Show("No se puede cambiar la unidad ya que no hay existencia suficiente.", "Apartado", MessageBoxButtons.OK, MessageBoxIcon.Information);
								bRes = false;
							}		
						}
					}
					
					if(bRes)
					{
						LansaNixDLL.LansaNix objDevPrecio = new LansaNixDLL.LansaNix();
						DataTable RstNumLista = new DataTable();
						string sCadCon = Apartado.sCadenaConexion;
                        string sCodCliente = txtClaveC.Text;
                        int NumLista;
						// EvalInicia runs before the LansaNix object is handed by ref to
						// DevuelvePrecio.
						objDevPrecio.EvalInicia();

						// The price list is the COD_LISTA of the customer whose key is in
						// txtClaveC. A customer with no row uses list 1.
						RstNumLista = PS_Conexiones.Conexiones.DevuelveDataTable(cnInv, "SELECT COD_LISTA FROM tblCatClientes WHERE COD_CLI='" + sCodCliente.Replace("'", "''") + "';");
						if(RstNumLista.Rows.Count == 0)
						{
							NumLista = 1;
						}
						else
						{
							NumLista = Convert.ToInt32(RstNumLista.Rows[0]["COD_LISTA"].ToString());
						}
						
						// These fields are cleared here and refilled by CalcularTotalesApartado
						// after a successful price lookup.
						Subtotal = 0;
						Impuesto = 0;
						TOTAL = 0;

						string sCodUnd;
						bool bRedondeo = false;
						Array cArreglo = LlenaArregloPartidas();
                        sCodUnd = dgvArticulos.Rows[renglon].Cells["c4"].Value.ToString();
						string sCodArt = dgvArticulos.Rows[renglon].Cells["c6"].Value.ToString();
						decimal nCantidad = Convert.ToDecimal(dgvArticulos.Rows[renglon].Cells["c2"].Value.ToString());

						// A result of 0 from DevuelvePrecio is the success case. Any other result
						// leaves the prices and totals untouched, although the unit cell may
						// already have been changed above.
						if(DevuelvePrecios.DevuelvePrecio(ref sCodCliente, sCodArt, nCantidad, sCodUnd, NumLista, ref objDevPrecio, ref sCadCon, Apartado.bytManejadorBD, cArreglo, ref bRedondeo) == 0)
						{
							string sImp1, sImp2;
							bool imp1Gravable = false, imp1Covisa = false, imp2Covisa = false;
							// Each tax is integrated when INTEGRA_IMP is "1" for its code. The
							// codes are the article's COD_IMP and IMP2_ART, and a code that is not
							// an integer makes Convert.ToInt16 throw.
							sImp1 = PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnInv, "SELECT COD_IMP FROM tblCatArticulos WHERE COD1_ART='" + sCodArt.Replace("'", "''") + "'");
							sImp2 = PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnInv, "SELECT IMP2_ART FROM tblCatArticulos WHERE COD1_ART='" + sCodArt.Replace("'", "''") + "'");
							sImp1 = PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnInv, "SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP=" + Convert.ToInt16(sImp1) + ";");
							sImp2 = PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnInv, "SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP=" + Convert.ToInt16(sImp2) + ";");
							if(sImp1 == "1")
							{
								imp1Covisa = true;
							}
							if(sImp2 == "1")
							{
								imp2Covisa = true;
							}

							// DevuelvePrecios supplies the price with tax, the tax amount imp, the
							// gravable flag and both tax percentages. These feed
							// CalculaPrecios_Impuestos.
							decimal conImp = DevuelvePrecios.PrecioConImpuestos();
							decimal imp = DevuelvePrecios.ImpuestoEnImporte();
							imp1Gravable = DevuelvePrecios.Impuesto1Gravable();
							decimal impuesto1 = DevuelvePrecios.PorcentajeImpuesto1();
							decimal impuesto2 = DevuelvePrecios.PorcentajeImpuesto2();
							
							PS_DevuelvePrecio.clsDevuelvePrecio objPrecioDPPI = new PS_DevuelvePrecio.clsDevuelvePrecio(); 
							objPrecioDPPI.CalculaPrecios_Impuestos(Apartado.sCadenaConexion, sCodArt, conImp, imp, impuesto1, impuesto2, imp1Gravable,
								imp1Covisa, imp2Covisa);
		
							decimal ValorImp1 = objPrecioDPPI.ImpuestoRegistrado1;
							decimal ValorImp2 = objPrecioDPPI.ImpuestoRegistrado2;
							decimal PrecioSinImp = objPrecioDPPI.PrecioSinImpuestos;
							objPrecioDPPI = null;

							// As in the other paths, c8 sums only integrated taxes times quantity.
							// For example, quantity 2 with ValorImp1 0.40 integrated and tax 2 not
							// integrated gives 0.8000.
							decimal cImpto = 0;
							if(imp1Covisa)
							{
								cImpto = ValorImp1 * nCantidad;
							}
							if(imp2Covisa)
							{
								cImpto += ValorImp2 * nCantidad;
							}
							PrecioSinImp = PrecioSinImp * nCantidad + cImpto;
							PrecioSinImp = Convert.ToDecimal(String.Format("{0:##0.0000}", PrecioSinImp));
							// c3 and c5 come from the DevuelvePrecios price with tax. PCIO_VEN and
							// PCIO_ORIG both get the unformatted price without tax, so they are
							// equal right after a unit change. c7 and Exento both hold the tax
							// amount times quantity.
							dgvArticulos.Rows[renglon].Cells["c3"].Value = DevuelvePrecios.PrecioConImpuestos().ToString("#,##0.0000");
							dgvArticulos.Rows[renglon].Cells["c5"].Value = (nCantidad * DevuelvePrecios.PrecioConImpuestos()).ToString("#,##0.00");
							dgvArticulos.Rows[renglon].Cells["c7"].Value = (imp * nCantidad).ToString("#,##0.0000");
							dgvArticulos.Rows[renglon].Cells["c8"].Value = cImpto.ToString("#,##0.0000");
							dgvArticulos.Rows[renglon].Cells["PCIO_VEN"].Value = DevuelvePrecios.PrecioSinImpuestos().ToString();
							// EQV_UND is refreshed for the new unit from tblUndCosPreart.
							dgvArticulos.Rows[renglon].Cells["EQV_UND"].Value = PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnInv, "SELECT EQV_UND FROM tblUndCosPreart WHERE (COD_UND='" + sCodUnd.Replace("'", "''") + "') AND (COD1_ART='" + dgvArticulos.Rows[renglon].Cells["c6"].Value.ToString().Replace("'", "''") + "');");
							dgvArticulos.Rows[renglon].Cells["IMP1_REG"].Value = (Convert.ToDecimal(ValorImp1) * nCantidad).ToString("#,##0.0000");
							dgvArticulos.Rows[renglon].Cells["IMP2_REG"].Value = (Convert.ToDecimal(ValorImp2) * nCantidad).ToString("#,##0.0000");
							dgvArticulos.Rows[renglon].Cells["IMPTO_IMP"].Value = imp.ToString("#,##0.0000");
							dgvArticulos.Rows[renglon].Cells["Exento"].Value = (DevuelvePrecios.ImpuestoEnImporte() * nCantidad).ToString("#,##0.0000");
							dgvArticulos.Rows[renglon].Cells["PCIO_ORIG"].Value = DevuelvePrecios.PrecioSinImpuestos().ToString();
										
							CalcularTotalesApartado();
							// After repricing, txtCantidad goes back to "1.0000" and focus returns
							// to txtCodigo.
							txtCantidad.Text = "1.0000";
				
							txtCodigo.Focus();
						}
					}
				}
				// This close is reached whether or not a unit was picked or the price lookup
				// succeeded.
				cnInv.Close();
			}
		}
		
	}

}
