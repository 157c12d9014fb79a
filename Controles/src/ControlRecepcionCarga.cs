/*
 * A WinForms user control for receiving a route's load back into a warehouse; it builds on
 * ControlRegistraCarga and reuses its grid, lists and fields. The public FillControl stores the
 * application path, user, company and connection string and resets the form, so it must be called
 * before ConfirmarRecepcion or PrintDocument, which read those stored values. ConfirmarRecepcion
 * looks up the folio's EN_RUTA state and splits the grid rows by concept and sign of quantity. It
 * then posts warehouse entries and exits, imports or reloads the route-sale XML for the folio, and
 * credits the seller. Finally it updates tblLiquidaciones and tblCargas, prints a ticket and
 * resets the form through the parameterless FillControl.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using Pacific;


namespace Controles
{
	/// <summary>
	/// Summary description for ControlRecepcionCarga.
	/// </summary>
	public class ControlRecepcionCarga : Controles.ControlRegistraCarga
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		public ControlRecepcionCarga()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Besides resetting the form, this stores the user, path, company and connection string in
		/// fields that the parameterless FillControl, ConfirmarRecepcion and PrintDocument read
		/// later.
		/// </summary>
		public override void FillControl(string appPath, string codUser, short companyId, string conexionBDEmpresas) {
			StatusLiquidacion.Text = "";

			this.dataGrid.Columns[this.Cliente.Name].Visible = true;
			this.dataGrid.Columns[this.Cliente.Name].Width = 100;
			this.dataGrid.Columns[this.Cant.Name].Visible = true;
			this.dataGrid.Columns[this.Codigo.Name].Visible = true;
			this.dataGrid.Columns[this.Descripcion.Name].Visible = true;
			this.dataGrid.Columns[this.Descripcion.Name].Width = 185;
			this.dataGrid.Columns[this.Und.Name].Visible = true;
			this.dataGrid.Columns[this.Concepto.Name].Visible = true;
			this.dataGrid.Columns[this.NotaVenta.Name].Visible = true;

			CodUser = codUser;
			// FillingControl is true only while the warehouse, vehicle and route lists are
			// refilled below, and is set back to false once the grid has been reset.
			FillingControl = true;
			AppPath = appPath;
			this.companyId = companyId;
			this.conexionDelfinEmpresas = conexionBDEmpresas;
			FunctionsLiquidacion funLiq = new FunctionsLiquidacion(AppPath, companyId, conexionDelfinEmpresas);
			funLiq.FillListAlmacenes (ref ListAlmacenes);
			funLiq.FillListCamionesDisponibles (ref ListVehiculos);

			Fecha.Format = DateTimePickerFormat.Short;
			Fecha.Value = DateTime.Today;
			Fecha.Enabled = false;

			Total.Text = "0.00";
			Folio.Text = "";
			// Rows are removed from the last index down to 0 so each remaining index stays valid.
			// With no rows the start value is -1 and the loop does not run; either way exactly one
			// blank row is added afterwards.
			short intCont = Convert.ToInt16(this.dataGrid.RowCount - 1);
			for(short i = intCont; i >= 0; i--)
			{
				this.dataGrid.Rows.Remove (this.dataGrid.Rows[i]);
			}

			dataGrid.Rows.Add();

			funLiq.FillListRutas (ref ListRutas);
			FillingControl = false;
			// After a reset, only the folio box is editable. The warehouse list is hidden, the
			// grid is disabled, and the route, vehicle and seller lists are locked.
			this.ListAlmacenes.Visible = false;
			this.label2.Visible = false;
			this.dataGrid.Enabled = false;
			Folio.Enabled = true;
			this.groupBox1.Enabled = true;
			this.salidaRuta = false;

			this.ListRutas.Enabled = false;
			this.ListVehiculos.Enabled = false;
			this.ListVendedores.Enabled = false;
			
			this.dataGrid.Width = 790;
			this.SalidaRuta.Left = 257;
			this.label8.Left = 590;
			this.Total.Left = 641;
		}

		/// <summary>
		/// Repeats the public reset without taking parameters. It relies on AppPath, companyId and
		/// conexionDelfinEmpresas already stored by the public overload, and it leaves CodUser
		/// unchanged; ConfirmarRecepcion calls it after a successful receipt.
		/// </summary>
		private void FillControl()
		{
			StatusLiquidacion.Text = "";

			this.dataGrid.Columns[this.Cliente.Name].Visible = true;
			this.dataGrid.Columns[this.Cliente.Name].Width = 100;
			this.dataGrid.Columns[this.Cant.Name].Visible = true;
			this.dataGrid.Columns[this.Codigo.Name].Visible = true;
			this.dataGrid.Columns[this.Descripcion.Name].Visible = true;
			this.dataGrid.Columns[this.Descripcion.Name].Width = 185;
			this.dataGrid.Columns[this.Und.Name].Visible = true;
			this.dataGrid.Columns[this.Concepto.Name].Visible = true;
			this.dataGrid.Columns[this.NotaVenta.Name].Visible = true;

			FillingControl = true;
			FunctionsLiquidacion funLiq = new FunctionsLiquidacion (AppPath, companyId, conexionDelfinEmpresas);
			funLiq.FillListAlmacenes (ref ListAlmacenes);
			funLiq.FillListCamionesDisponibles (ref ListVehiculos);

			Fecha.Format = DateTimePickerFormat.Short;
			Fecha.Value = DateTime.Today;
			Fecha.Enabled = false;
			Total.Text = "0.00";
			Folio.Text = "";
			short intCont = Convert.ToInt16(this.dataGrid.RowCount - 1);
			for(short i = intCont; i >= 0; i--)
			{
				this.dataGrid.Rows.Remove (this.dataGrid.Rows[i]);
			}
			
			dataGrid.Rows.Add();

			funLiq.FillListRutas (ref ListRutas);
			FillingControl = false;
			this.ListAlmacenes.Visible = false;
			this.label2.Visible = false;
			this.dataGrid.Enabled = false;
			Folio.Enabled = true;
			this.groupBox1.Enabled = true;
			this.salidaRuta = false;

			this.ListRutas.Enabled = false;
			this.ListVehiculos.Enabled = false;
			this.ListVendedores.Enabled = false;
			
			this.dataGrid.Width = 790;
			this.SalidaRuta.Left = 257;
			this.label8.Left = 590;
			this.Total.Left = 641;
		}
		
		protected internal override void EnabledSalidaRuta(byte EN_RUTA)
		{
			// Only EN_RUTA 1 enables the confirm button. Any other value disables the whole group
			// box, which locks the folio box and the grid with it.
			if(EN_RUTA == 1)
				this.SalidaRuta.Enabled = true;
			else
				this.groupBox1.Enabled = false;
		}

		protected internal override void EnabledCells()
		{
			this.dataGrid.Enabled = true;

			// Only the last grid row gets its code, description and unit cells made read-only;
			// earlier rows keep their current ReadOnly state.
			this.dataGrid[this.Codigo.Name, this.dataGrid.RowCount - 1].ReadOnly = true;
			this.dataGrid[this.Descripcion.Name, this.dataGrid.RowCount - 1].ReadOnly = true;
			this.dataGrid[this.Und.Name, this.dataGrid.RowCount - 1].ReadOnly = true;
		}

		protected internal override void dataGrid_CellLeave(object sender, DataGridViewCellEventArgs e) {
			// Leaving column index 1 with a value commits the edit first, so the quantity read
			// here is the newly typed one. Importe becomes Cant × Precio; for example, 3 × 12.50
			// gives 37.50, formatted with MSK01. The total is then recomputed through
			// CalculaImporte.
			if(e.ColumnIndex == 1 && this.dataGrid[e.ColumnIndex, e.RowIndex].Value != null) {
				this.dataGrid.CommitEdit(DataGridViewDataErrorContexts.Commit);
				this.dataGrid[this.Importe.Name, e.RowIndex].Value = (Convert.ToDecimal(this.dataGrid[this.Cant.Name, e.RowIndex].Value) * Convert.ToDecimal(this.dataGrid[Precio.Name, e.RowIndex].Value)).ToString(MSK01);
				this.Total.Text = CalculaImporte().ToString(MSK01);
			}
		}
									
		/// <summary>
		/// Returns false at the first row with a positive quantity and a null or empty concept.
		/// Rows with zero or negative quantities are not checked, and an empty grid returns true. A
		/// blank Cant cell converts to 0 and is skipped.
		/// </summary>
		private bool ValidaConcepto() {
			foreach(DataGridViewRow row in this.dataGrid.Rows) {
				decimal cantidad = Convert.ToDecimal(this.dataGrid[this.Cant.Name, row.Index].Value);

				if(cantidad > 0) {
					if(this.dataGrid[this.Concepto.Name, row.Index].Value == null || this.dataGrid[this.Concepto.Name, row.Index].Value.ToString() == "")
						return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Doubles every single quote so the value can sit inside a quoted SQL literal, for example
		/// a'b becomes a''b. Null becomes an empty string.
		/// </summary>
		private static string EscapeSql(string value)
		{
			if(value == null)
				return "";
			return value.Replace("'", "''");
		}

		/// <summary>
		/// Returns true only when the folio's EN_RUTA is 1, the user answers Yes, the grid is
		/// enabled and every positive-quantity row has a concept. Every other path returns false,
		/// before any warehouse or table change is made.
		/// </summary>
		public bool ConfirmarRecepcion() 
		{
			byte EnRuta = 0;
			decimal totalMovementsLiquidation = 0;

			DataBase dataBase = new DataBase(AppPath, companyId, conexionDelfinEmpresas);
			DbConnection cnn = dataBase.CreateDBConnection();
			cnn.Open();
			// When no liquidation matches the folio, EnRuta stays 0 and the method falls through
			// to the final else, returning false.
			DbDataReader rd = dataBase.ExecuteReader("SELECT EN_RUTA FROM tblLiquidaciones WHERE FOL_LIQ='" + EscapeSql(this.Folio.Text) + "'", cnn);
			if(rd.HasRows) {
				rd.Read();
				
				EnRuta = Convert.ToByte(rd["EN_RUTA"]);
			}
			rd.Close();

	
			if(EnRuta == 1)
			{
				//BUSCAMOS LA VENTA
				string strPathXml = FunctionStatic.ReadIni("VTA EN RUTA", "PATHXML", AppPath);

				string strProcesados = strPathXml + "\\Archivos procesados\\";
				// Files already imported for this folio are kept as "<folio>_dd-MM-yyyy
				// HHmmss.Xml", which the pattern folio_*.Xml matches; a longer folio that starts
				// with this one does not. A missing folder means none.
				string[] mFileArray = System.IO.Directory.Exists(strProcesados) ? System.IO.Directory.GetFiles(strProcesados, this.Folio.Text + "_*.Xml") : new string[0];

				// When nothing has been processed yet, the message only warns that the XML file is
				// missing or holds no movements. Execution still goes on to the confirmation
				// question.
				if(mFileArray.GetLength(0) == 0)
				{
					if(!System.IO.File.Exists(strPathXml + "\\" + this.Folio.Text + ".Xml"))
						MessageBox.Show("No se han descargado los movimientos...","Información",MessageBoxButtons.OK,MessageBoxIcon.Information);
					else {
						GlobalContainer globalSale = new GlobalContainer();
						globalSale.LiquidationFolio = Folio.Text;
						globalSale.LoadXml(strPathXml + "\\");

						if(globalSale.MovementsNumber == 0) 
							MessageBox.Show("No se han descargado los movimientos...","Información",MessageBoxButtons.OK,MessageBoxIcon.Information);
					}
				}

				if(MessageBox.Show("¿Deseas recibir la carga?", "Recepción de Carga", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
					return false;

				if(this.dataGrid.Enabled)
				{
					if(!ValidaConcepto()) {
						MessageBox.Show("Si la cantidad es mayor que cero, debe seleccionar un Concepto","Información",MessageBoxButtons.OK,MessageBoxIcon.Information);
						return false;
					}

					Functions funEntrada = new Functions(AppPath, companyId, conexionDelfinEmpresas);
					// FillArray returns a two-dimensional array with one column per grid row
					// (dimension 1). As used here, field 1 holds the quantity and field 11 holds
					// the concept.
					Array matEntrada = funEntrada.FillArray(dataGrid);

					#region SEPARAR SOBRANTE, INTERCAMBIO, DEVOLUCION
					// This first pass only counts matches so the per-concept matrices can be sized
					// exactly. For example, quantities 5 SOBRANTE, 2 INTERCAMBIO and -1 give one
					// surplus, one exchange and one shortage column.
					short numSobrante = 0;
					short numInterc = 0;
					short numDev = 0;
					short numFalt = 0;
					for(short i = 0; i <= matEntrada.GetLength(1) - 1 ; i++)
					{
						if(Convert.ToDecimal(matEntrada.GetValue(1, i)) > 0) {
							if(matEntrada.GetValue(11, i).ToString() == "SOBRANTE")
								numSobrante++;
							if(matEntrada.GetValue(11, i).ToString() == "INTERCAMBIO")
								numInterc++;
							if(matEntrada.GetValue(11, i).ToString() == "DEVOLUCION")
								numDev++;
						}
						else if(Convert.ToDecimal(matEntrada.GetValue(1, i)) < 0) {
							numFalt++;
						}
					}

					// Each matrix keeps every field of the source and gets one column per counted
					// row. The second pass must use the same tests as the first, or SetValue would
					// index past a matrix's last column.
					Array matEnSobrante = new string[matEntrada.GetLength(0), numSobrante];
					Array matEnInterc = new string[matEntrada.GetLength(0), numInterc];
					Array matEnFalt = new string[matEntrada.GetLength(0), numFalt];
					int cellSobrante = 0;
					int cellInterc = 0;
					int cellDev = 0;
					int cellFalt = 0;
					short colSobr = 0;
					short colInterc = 0;
					short colFalt = 0;
					// Each matched row's fields are copied as strings into the next free column of
					// its matrix. Rows with a negative quantity go to the shortage matrix whatever
					// their concept.
					for(short i = 0; i <= matEntrada.GetLength(1) - 1 ; i++)
					{
						if(Convert.ToDecimal(matEntrada.GetValue(1, i)) > 0) {
							if(matEntrada.GetValue(11, i).ToString() == "SOBRANTE") {
								for(short j = 0; j < matEnSobrante.GetLength(0); j++) {
									 matEnSobrante.SetValue(matEntrada.GetValue(j, i).ToString(), j, colSobr);
								}
								cellSobrante += matEntrada.GetLength(0);
								colSobr++;
							}
							if(matEntrada.GetValue(11, i).ToString() == "INTERCAMBIO") {
								for(short j = 0; j < matEnInterc.GetLength(0); j++) {
									matEnInterc.SetValue(matEntrada.GetValue(j, i).ToString(), j, colInterc);
								}

								cellInterc += matEntrada.GetLength(0);
								colInterc++;
							}
						}
						else if(Convert.ToDecimal(matEntrada.GetValue(1, i)) < 0) {
							for(short j = 0; j < matEnFalt.GetLength(0); j++) {
								matEnFalt.SetValue(matEntrada.GetValue(j, i).ToString(), j, colFalt);
							}

							cellFalt += matEntrada.GetLength(0);
							colFalt++;
						}
						cellDev += matEntrada.GetLength(0);
					}
					#endregion
					DateTime fecSys = DateTime.Today;
					Almacenista funAlma = new Almacenista(AppPath, companyId, conexionDelfinEmpresas);

					//Ejecuta Entradas almacen y salidas almacen
					ItemData itemAlmacen = (ItemData)ListAlmacenes.Items[ListAlmacenes.SelectedIndex];
					// "SALM" is passed as the last argument to both ExecuteSalida calls below.
					string mNumDocs = "SALM";
					string strAlmSobrante;
					string strAlmRuta;

					strAlmSobrante = FunctionStatic.ReadIni("VTA EN RUTA", "SOBRANTE", AppPath);

					strAlmRuta = FunctionStatic.ReadIni("VTA EN RUTA", "ALMRUTA", AppPath);

					// Surplus rows go to ExecuteSalida with the ALMRUTA value and then to
					// ExecuteEntrada with the selected warehouse code and the SOBRANTE value.
					// Exchange rows go only to ExecuteEntrada, with the ENTCAMBIO value, and
					// shortage rows only to ExecuteSalida, against the selected warehouse.
					funAlma.ExecuteSalida(CodUser, AppPath, fecSys, matEnSobrante, strAlmRuta, mNumDocs);
					funAlma.ExecuteEntrada(CodUser, AppPath, fecSys, matEnSobrante, itemAlmacen.CodeItem, strAlmSobrante);

					string strAlmEntCambio;
					strAlmEntCambio = FunctionStatic.ReadIni("VTA EN RUTA", "ENTCAMBIO", AppPath);

					funAlma.ExecuteEntrada(CodUser, AppPath, fecSys, matEnInterc, itemAlmacen.CodeItem, strAlmEntCambio);
					funAlma.ExecuteSalida(CodUser, AppPath, fecSys, matEnFalt, itemAlmacen.CodeItem, mNumDocs);

					#region INTERCAMBIO

					// Already processed files are all read into one DataSet built from
					// VRFileSchema, so their movements are counted together. Only when none exist
					// is the pending file loaded and imported. If neither exists, the movement
					// count stays 0.
					if(mFileArray.GetLength(0) > 0)
					{
						GlobalContainer globalSale = new GlobalContainer();
						globalSale.LiquidationFolio = Folio.Text;
						DataSet ds = globalSale.VRFileSchema();
						for(int i = 0; i < mFileArray.GetLength(0); i++)
							ds.ReadXml(mFileArray[i]);
						globalSale.LoadXml(ds);
						totalMovementsLiquidation = globalSale.MovementsNumber;
					}
					else if(System.IO.File.Exists(strPathXml + "\\" + this.Folio.Text + ".Xml")) 
					{
						GlobalContainer globalSale = new GlobalContainer();
						globalSale.LiquidationFolio = Folio.Text;
						globalSale.LoadXml(strPathXml + "\\");

						totalMovementsLiquidation = globalSale.MovementsNumber;

						if(globalSale.MovementsNumber > 0)
						{
							// Import order is sales, orders, payments, returns, visits. Any
							// exception moves the file to "Archivos con error" with a note holding
							// the message, so it is no longer treated as pending and is never
							// retried from here.
							try {
						
								XmlDocument xmlDocument = new XmlDocument();
								xmlDocument.Load(strPathXml + "\\" + this.Folio.Text + ".Xml");
								ReadXmlVentaRuta readFile = new ReadXmlVentaRuta(xmlDocument, AppPath, companyId, conexionDelfinEmpresas);
								readFile.ReadVentas(CodUser);
								readFile.ReadPedidos();
								readFile.ReadAbonos(CodUser);
								readFile.ReadDevoluciones(CodUser);
								readFile.ReadVisitas();

								// The file is moved only after all five reads succeed. Because the
								// moved name ends in "_" plus a timestamp, the folio_*.Xml lookup
								// above finds it on later calls instead of the pending file.
								if(!System.IO.Directory.Exists(strPathXml + "\\Archivos procesados"))
									System.IO.Directory.CreateDirectory(strPathXml + "\\Archivos procesados");
								
								System.IO.File.Move(strPathXml + "\\" + this.Folio.Text + ".Xml", strPathXml + "\\Archivos procesados\\" + this.Folio.Text + "_" + DateTime.Now.Date.ToString("dd-MM-yyyy") + " " + DateTime.Now.ToString("HHmmss") + ".Xml");
							}
							catch (Exception ex) {
								if(!System.IO.Directory.Exists(strPathXml + "\\Archivos con error"))
									System.IO.Directory.CreateDirectory(strPathXml + "\\Archivos con error");

								// The moved .Xml and its .Txt note share one base name.
								// AppendAllText creates the note, or adds to it if one with that
								// name already exists.
								string pathError = strPathXml + "\\Archivos con error\\" + this.Folio.Text + "_" + DateTime.Now.Date.ToString("dd-MM-yyyy") + " " + DateTime.Now.ToString("HHmmss");
								System.IO.File.Move(strPathXml + "\\" + this.Folio.Text + ".Xml", pathError + ".Xml");
								System.IO.File.AppendAllText(pathError + ".Txt", ex.ToString() + Environment.NewLine);
							}
						}
					}
					#endregion

					#region ABONO AL VENDEDOR
					// The seller is credited only when the grid total is above zero. itemAlmacen
					// is reused here to hold the selected seller rather than the warehouse.
					if(Convert.ToDecimal(this.Total.Text) > 0)
					{
						itemAlmacen = (ItemData)ListVendedores.Items[ListVendedores.SelectedIndex];
						Liquidador liq = new Liquidador(AppPath, companyId, conexionDelfinEmpresas);
						string strAbonoVendedor = FunctionStatic.ReadIni("VTA EN RUTA", "ABVEND", AppPath);
						liq.GeneraAbonoVendedor(itemAlmacen.CodeItem, this.Folio.Text, Convert.ToDecimal(this.Total.Text), strAbonoVendedor);
					}
					#endregion


					// SALDO is reduced by the grid total; for example, a total of 150.00 subtracts
					// 150.00. EN_RUTA becomes 3 when no movements were loaded and 2 otherwise.
					if(totalMovementsLiquidation == 0)
						dataBase.ExecuteCommand("UPDATE tblLiquidaciones SET SALDO=SALDO - " + Convert.ToDecimal(Total.Text) + ", EN_RUTA=3 WHERE FOL_LIQ='" + EscapeSql(this.Folio.Text) + "' ");
					else
						dataBase.ExecuteCommand("UPDATE tblLiquidaciones SET SALDO=SALDO - " + Convert.ToDecimal(Total.Text) + ", EN_RUTA=2 WHERE FOL_LIQ='" + EscapeSql(this.Folio.Text) + "' ");
			
					#region RECEPCION
					// For each positive-quantity row, the tblCargas line is matched by folio,
					// article code, unit and customer. INTERCAMBIO sets CAN_CAM to the quantity.
					// SOBRANTE sets CAN_DEV to the quantity and CAN_VTA to CAN_REC minus it; for
					// example, CAN_REC 10 with SOBRANTE 3 gives CAN_DEV 3 and CAN_VTA 7. Any other
					// concept leaves the table unchanged.
					for(short i = 0; i < dataGrid.Rows.Count; i++)
					{
						if(Convert.ToDecimal(dataGrid[this.Cant.Name, i].Value) > 0)
						{
							//MODIFICAR TABLA DE CARGAS
							switch(dataGrid[this.Concepto.Name, i].Value.ToString()) {
								case "INTERCAMBIO" :
									dataBase.ExecuteCommand("UPDATE tblCargas SET CAN_CAM= " + Convert.ToDecimal(dataGrid[this.Cant.Name, i].Value) + " WHERE  FOL_LIQ='" + EscapeSql(this.Folio.Text) + "' AND COD1_ART='" + EscapeSql(dataGrid[this.Codigo.Name, i].Value.ToString()) + "' AND COD_UND='" + EscapeSql(dataGrid[this.Und.Name, i].Value.ToString()) + "' AND COD_CTE='" + EscapeSql(dataGrid[this.Cliente.Name, i].Value.ToString()) + "' ");
									break;
								case "SOBRANTE":
									dataBase.ExecuteCommand("UPDATE tblCargas SET CAN_DEV=" + Convert.ToDecimal(dataGrid[this.Cant.Name, i].Value) + ", CAN_VTA=CAN_REC  - " + Convert.ToDecimal(dataGrid[this.Cant.Name, i].Value) + " WHERE  FOL_LIQ='" + EscapeSql(this.Folio.Text) + "' AND COD1_ART='" + EscapeSql(dataGrid[this.Codigo.Name, i].Value.ToString()) + "' AND COD_UND='" + EscapeSql(dataGrid[this.Und.Name, i].Value.ToString()) + "' AND COD_CTE='" + EscapeSql(dataGrid[this.Cliente.Name, i].Value.ToString()) + "' ");
									break;
								default:
									break;
							}
						}
					}
					#endregion

					// PrintDocument opens its own connection and handles its own exceptions, so a
					// print failure still lets the receipt reset the form and return true.
					PrintDocument(); 

					FillControl();
					cnn.Close();
					return true;
				}
				else
				{
					return false;
				}
			}
			else 
			{
				cnn.Close();
				return false;
			}
		}

		/// <summary>
		/// Builds a one-dimensional array of the first element's runtime type and copies the
		/// shorter of the old length and the new size. Resizing 5 elements to 3 copies 3; resizing
		/// them to 8 copies 5 and leaves the rest at their default. The array must have a non-null
		/// first element, since its type is taken from it.
		/// </summary>
		private static Array RedimPreserve(Array matriz, int nuevoTamanho)
		{
			Array matrizTemp;
			matrizTemp = Array.CreateInstance(matriz.GetValue(0).GetType(), nuevoTamanho);

			int longitud = nuevoTamanho;
			if(nuevoTamanho > matriz.Length)
				longitud = matriz.Length;

			Array.Copy(matriz, 0, matrizTemp, 0, longitud);
			return matrizTemp;
		}

		protected internal override void dataGrid_CurrentCellDirtyStateChanged(object sender, EventArgs e) {
			// Column index 11 is committed at once so the chosen value is checked
			// (dataGrid_CellValueChanged) before leaving the cell.
			if(this.dataGrid.CurrentCell.ColumnIndex == 11 && this.dataGrid.IsCurrentCellDirty)
				this.dataGrid.CommitEdit(DataGridViewDataErrorContexts.Commit);
		}

		/// <summary>
		/// DEVOLUCION needs both Cliente and NotaVenta, or the concept is cleared. Mono's grid never
		/// raises CurrentCellDirtyStateChanged: there the check runs when the concept is committed on
		/// leaving the cell.
		/// </summary>
		private void dataGrid_CellValueChanged(object sender, DataGridViewCellEventArgs e) {
			// Setting the concept to an empty string raises CellValueChanged again. That second
			// pass sees a value other than DEVOLUCION and stops, so no loop occurs.
			if(e.ColumnIndex == 11) {
				if(this.dataGrid[Cliente.Name, e.RowIndex].Value == null || this.dataGrid[Cliente.Name, e.RowIndex].Value.ToString() == "" || this.dataGrid[NotaVenta.Name, e.RowIndex].Value == null || this.dataGrid[NotaVenta.Name, e.RowIndex].Value.ToString() == "")
					if(this.dataGrid[Concepto.Name, e.RowIndex].Value.ToString() == "DEVOLUCION")
					{
						MessageBox.Show("Debe asignar Cliente y Nota de Venta","Información",MessageBoxButtons.OK,MessageBoxIcon.Information);
						this.dataGrid[Concepto.Name, e.RowIndex].Value = "";
					}
			}
		}

		/// <summary>
		/// Overridden with an empty body, so calling DeleteRows on this control leaves every grid
		/// row in place.
		/// </summary>
		public override void DeleteRows() {
		}

		/// <summary>
		/// Builds a 40-character ticket with the company data, a header and the sections Sobrante,
		/// Devoluciones, Intercambios and Entrada al almacén, followed by a total and signature
		/// footer. Any exception shows a message instead of printing, and the caller is not told.
		/// </summary>
		protected internal override void PrintDocument()
		{
			try
			{
				DataBase db = new DataBase(AppPath, companyId, conexionDelfinEmpresas);
				DbConnection cnn = db.CreateDBConnection();
				cnn.Open();

				DateTime fecSys = Fecha.Value;

				ItemData iData;

				Printer impresora = new Printer(AppPath);
				TicketLiquidacion ticket = new TicketLiquidacion(AppPath, impresora);
				// Only company row 1 is read. Address parts are appended only when non-empty; for
				// example, street "Av. X", exterior "12" and postal code "80000" with no interior
				// number give "Av. X #Ext. 12 CP 80000".
				DbDataReader rdEmpresa = db.ExecuteReader("SELECT NOM_EMP, DIR1_EMP,EXT_EMP,INT_EMP,COL_EMP,CP_EMP, NOM_CID, NOM_EST, RFC1_EMP FROM (tblEmpresa LEFT JOIN tblCiudad ON tblEmpresa.COD_CD=tblCiudad.COD_CID) LEFT JOIN tblEstado ON tblEmpresa.COD_EDO=tblEstado.COD_EST WHERE COD_EMPRESA=1", cnn);
				if(rdEmpresa.HasRows) {
					string datoDireccion = "";

					rdEmpresa.Read();
					
					ticket.AddDatoEmpresa(rdEmpresa.GetString(0));
					datoDireccion = rdEmpresa["DIR1_EMP"].ToString();
					if(rdEmpresa["EXT_EMP"].ToString().Length > 0)
						datoDireccion += " #Ext. " + rdEmpresa["EXT_EMP"].ToString();
					if(rdEmpresa["INT_EMP"].ToString().Length > 0)
						datoDireccion += " #Int. " + rdEmpresa["INT_EMP"].ToString();
					if(rdEmpresa["COL_EMP"].ToString().Length > 0)
						datoDireccion += " " + rdEmpresa["COL_EMP"].ToString();
					if(rdEmpresa["CP_EMP"].ToString().Length > 0)
						datoDireccion += " CP " + rdEmpresa["CP_EMP"].ToString();
					ticket.AddDatoEmpresa(datoDireccion);

					string ciudad = rdEmpresa["NOM_CID"].ToString();
					if(ciudad.Length > 0)
						ticket.AddDatoEmpresa(ciudad + ", " + rdEmpresa["NOM_EST"].ToString());
					else
						ticket.AddDatoEmpresa(rdEmpresa["NOM_EST"].ToString());

					ticket.AddDatoEmpresa(rdEmpresa["RFC1_EMP"].ToString());
				}
				rdEmpresa.Close();

				ticket.AddHeaderLine("");
				ticket.AddHeaderLine("     CARGA RECIBIDA");
				ticket.AddHeaderLine("     Folio: " + this.Folio.Text);
				ticket.AddHeaderLine("     Fecha: " + fecSys.ToShortDateString() + "   " + DateTime.Now.ToShortTimeString());

				iData = (ItemData)ListAlmacenes.Items[ListAlmacenes.SelectedIndex];
				string stringLen = iData.Name;
				// Names longer than 26 characters are cut to 25, while a name of exactly 26
				// characters is printed whole.
				if(stringLen.Length > 26)
					stringLen = stringLen.Substring(0, 25);
				ticket.AddHeaderLine("     Almacen: " + stringLen);
				
				iData = (ItemData)ListRutas.Items[ListRutas.SelectedIndex];
				ticket.AddHeaderLine("     Ruta: " + iData.Name);


				iData = (ItemData)ListVendedores.Items[ListVendedores.SelectedIndex];
				
				ticket.AddHeaderLine("     " + iData.Name);
				ticket.AddHeaderLine("");
				ticket.AddHeaderLine("Cant.   Descripcion               Unidad");
				ticket.AddHeaderLine("----------------------------------------");

				string strCant = "";
				string strDesc = "";
				string strUnid = "";
				string strPrec = "";
				string strImp = "";
				string strTotal = "";
				string strFormatoCantidad = FunctionStatic.ReadIni("TICKET", "FORMATOCANT", AppPath);
				string strFormatoPrecio = FunctionStatic.ReadIni("TICKET", "FORMATOPREC", AppPath);
				// Detail lines use an 8-wide right-aligned quantity, a 13-wide description (padded
				// or cut) and a right-aligned unit filling the line to 40. For example, an
				// 8-character quantity and unit "PZA" leave 40-8-1-13-1-3 = 14 spaces before the
				// unit.
				short mLenSpaceDesc = 13;
				short mLenLine = 40;

				bool band = false;
				foreach(DataGridViewRow row in dataGrid.Rows)
				{//Sobrante
					// The last grid row is skipped here and in the Intercambio loop, but not in
					// the Entrada loop.
					if(row.Index == dataGrid.Rows.Count - 1) 
						break;

					if(Convert.ToDecimal(row.Cells[this.Cant.Name].Value) > 0 && row.Cells[this.Concepto.Name].Value.ToString() == "SOBRANTE") 
					{
						// band makes each section heading print once, before that section's first
						// matching row; it is reset between sections.
						if(!band) ticket.Detalles.Add("Sobrante:");

						strCant = Convert.ToDecimal(row.Cells[this.Cant.Name].Value).ToString(strFormatoCantidad);
						if(strCant.Length < 8)
							strCant = new string(' ', 8 - strCant.Length) + strCant;
						strDesc = row.Cells[this.Descripcion.Name].Value.ToString();
						if(Convert.ToInt16(strDesc.Length) < mLenSpaceDesc)
							strDesc = strDesc + new string(' ', mLenSpaceDesc - strDesc.Length);
						else
							strDesc = strDesc.Substring(0, mLenSpaceDesc);
						strUnid = row.Cells[this.Und.Name].Value.ToString();
						strUnid = new string(' ', mLenLine - strCant.Length - 1 - strDesc.Length - 1 - strUnid.Length) + strUnid;

						ticket.Detalles.Add(strCant + " " + strDesc + " " + strUnid);
						
						band = true;
					}
				}
				band = false;

				string PathXml = FunctionStatic.ReadIni("VTA EN RUTA","PATHXML", AppPath);


				// Uses the same processed-file lookup as ConfirmarRecepcion. When the print runs
				// right after an import, the pending file has already been moved, so the processed
				// copies are what is found.
				string[] mFileArray = System.IO.Directory.Exists(PathXml + "\\Archivos procesados\\") ? System.IO.Directory.GetFiles(PathXml + "\\Archivos procesados\\", this.Folio.Text + "_*.Xml") : new string[0];

				if(System.IO.File.Exists(PathXml + "\\" + this.Folio.Text + ".Xml") || mFileArray.GetLength(0) > 0)
				{
					GlobalContainer globalSale = new GlobalContainer();

					DataSet ds = globalSale.VRFileSchema();
					for(int i = 0; i < mFileArray.GetLength(0); i++)
						ds.ReadXml(mFileArray[i]);

					globalSale.LiquidationFolio = this.Folio.Text;

					// Processed files take precedence: the pending file is read only when no
					// processed copy exists.
					if(mFileArray.GetLength(0) > 0)
						globalSale.LoadXml(ds);
					else
						globalSale.LoadXml(PathXml + "\\");

					if(globalSale.MovementsNumber > 0)
					{
						DataSet movXml = new DataSet();
						if(mFileArray.GetLength(0) > 0)
							movXml = ds;
						else
							movXml.ReadXml(PathXml + "\\" + this.Folio.Text + ".Xml");
						DataTable dt = movXml.Tables["Movements"];
						// Returns are Movements rows with MovementType '4'. Each one's SaleRows
						// are matched by IdMovement, and each article's description comes from
						// tblCatArticulos, falling back to the article id when no row is found.
						DataRow[] dr = dt.Select("MovementType='4'");//Devolucion
						DataTable dtRows = movXml.Tables["SaleRows"];
						
						//Devoluciones
						for(short i = 0; i < dr.Length; i++)
						{
							if(!band) ticket.Detalles.Add("Devoluciones:");
							string idMov = dr[i]["IdMovement"].ToString();
							DataRow[] drDetails = dtRows.Select("IdMovement='" + idMov + "'");
							for(short j = 0; j < drDetails.Length; j++)
							{
                                // The return quantity is printed as the raw Amount text, without
                                // the 8-wide padding used by the grid sections.
                                strCant = drDetails[j]["Amount"].ToString();
								string strIdArticle = drDetails[j]["IdArticle"].ToString();
							
								strDesc = strIdArticle;
								DbDataReader rdArt = db.ExecuteReader("SELECT DES1_ART FROM tblCatArticulos WHERE COD1_ART='" + EscapeSql(strIdArticle) + "';", cnn);
								if(rdArt.HasRows) {
									rdArt.Read();
									strDesc = rdArt["DES1_ART"].ToString();
								}
								rdArt.Close();

								if(Convert.ToInt16(strDesc.Length) < mLenSpaceDesc)
									strDesc = strDesc + new string(' ', mLenSpaceDesc - strDesc.Length);
								else
									strDesc = strDesc.Substring(0, mLenSpaceDesc);

								strUnid = drDetails[j]["Unit"].ToString();
								// The unit is right-aligned so the line reaches 40 characters,
								// using the actual length of the unpadded quantity.
								strUnid = new string(' ', mLenLine - strCant.Length - 1 - strDesc.Length - 1 - strUnid.Length) + strUnid;
	
								ticket.Detalles.Add(strCant + " " + strDesc + " " + strUnid);
							}
							band = true;
						}
					}
				}
				band = false;
				//Intercambio
				foreach(DataGridViewRow row in dataGrid.Rows)
				{
					if(row.Index == dataGrid.Rows.Count - 1) 
						break;

					if(Convert.ToDecimal(row.Cells[this.Cant.Name].Value) > 0 && row.Cells[this.Concepto.Name].Value.ToString() == "INTERCAMBIO") 
					{
						if(!band) ticket.Detalles.Add("Intercambios:");

						strCant = Convert.ToDecimal(row.Cells[this.Cant.Name].Value).ToString(strFormatoCantidad);
						if(strCant.Length < 8)
							strCant = new string(' ', 8 - strCant.Length) + strCant;
						strDesc = row.Cells[this.Descripcion.Name].Value.ToString();
						if(Convert.ToInt16(strDesc.Length) < mLenSpaceDesc)
							strDesc = strDesc + new string(' ', mLenSpaceDesc - strDesc.Length);
						else
							strDesc = strDesc.Substring(0, mLenSpaceDesc);
						// Unlike the surplus section, the exchange unit is appended unpadded, so
						// these lines can be shorter than 40 characters.
						strUnid = row.Cells[this.Und.Name].Value.ToString();

						ticket.Detalles.Add(strCant + " " + strDesc + " " + strUnid);

						band = true;
					}
				}
				band = false;

				
				//Entradas
				foreach(DataGridViewRow row in dataGrid.Rows)
				{
					// The ENTRADA AL ALMACEN heading is printed before the first grid row is
					// examined. It therefore appears even when no row has a positive quantity.
					if(!band) {
						ticket.Detalles.Add("----------------------------------------");
						ticket.Detalles.Add("ENTRADA AL ALMACEN:");
					}

				if(Convert.ToDecimal(row.Cells[this.Cant.Name].Value) > 0)
				{
					// Entry lines print the quantity's raw text padded to 8, a 13-wide
					// description, the price in FORMATOPREC padded to 8, and the amount in MSK01
					// padded to 10.
					strCant = row.Cells[this.Cant.Name].Value.ToString();
					if(strCant.Length < 8)
						strCant = new string(' ', 8 - strCant.Length) + strCant;
						strDesc = row.Cells[this.Descripcion.Name].Value.ToString();
						if(Convert.ToInt16(strDesc.Length) < mLenSpaceDesc)
							strDesc = strDesc + new string(' ', mLenSpaceDesc - strDesc.Length);
						else
							strDesc = strDesc.Substring(0, mLenSpaceDesc);
						strPrec = Convert.ToDecimal(row.Cells[this.Precio.Name].Value).ToString(strFormatoPrecio);
						if(strPrec.Length < 8)
							strPrec = new string(' ', 8 - strPrec.Length) + strPrec;
						strImp = Convert.ToDecimal(row.Cells[this.Importe.Name].Value).ToString(MSK01);
						if(strImp.Length < 10)
							strImp = new string(' ', 10 - strImp.Length) + strImp;

						ticket.Detalles.Add(strCant + " " + strDesc + " " + strPrec + " " + strImp);
				}
					band = true;
				}
				// The total is right-aligned in 10 characters so it lines up with the amount
				// column of the entry lines.
				strTotal = Convert.ToDecimal(Total.Text).ToString(MSK01);
				if(strTotal.Length < 10)
					strTotal = new string(' ', 10 - strTotal.Length) + strTotal;

				ticket.AddFooterLine("");
				ticket.AddFooterLine("Importe Total Regresado:      " + strTotal);
				ticket.AddFooterLine("----------------------------------------");
				ticket.AddFooterLine("");
				ticket.AddFooterLine("-------------------  -------------------");
				ticket.AddFooterLine("      Entrega                Recibe     ");
				ticket.Print();
				cnn.Close();
			}
			catch
			{
				MessageBox.Show("Error al intentar imprimir el ticket","Información",MessageBoxButtons.OK,MessageBoxIcon.Information);
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Size = new System.Drawing.Size(168, 18);
			this.label1.Text = "RECEPCIÓN DE RUTA";
			// 
			// ListRutas
			// 
			this.ListRutas.Location = new System.Drawing.Point(255, 50);
			// 
			// Fecha
			// 
			this.Fecha.Location = new System.Drawing.Point(60, 83);
			this.Fecha.Size = new System.Drawing.Size(102, 20);
			// 
			// Folio
			// 
			this.Folio.Location = new System.Drawing.Point(60, 53);
			this.Folio.MaxLength = 17;
			this.Folio.Size = new System.Drawing.Size(147, 20);
			// 
			// label2
			// 
			this.label2.Size = new System.Drawing.Size(140, 16);
			this.label2.Text = "Almacén que recibe:";
			// 
			// groupBox1
			// 
			this.groupBox1.Location = new System.Drawing.Point(11, 10);
			this.groupBox1.Size = new System.Drawing.Size(846, 454);
			// 
			// ListVehiculos
			// 
			this.ListVehiculos.Location = new System.Drawing.Point(496, 84);
			// 
			// ListVendedores
			// 
			this.ListVendedores.Location = new System.Drawing.Point(496, 54);
			// 
			// SalidaRuta
			// 
			this.SalidaRuta.Location = new System.Drawing.Point(357, 415);
			this.SalidaRuta.Size = new System.Drawing.Size(151, 29);
			this.SalidaRuta.Text = "Confirmar Recepción";
			this.SalidaRuta.Visible = false;
			this.dataGrid.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGrid_CellValueChanged);
			// 
			// ControlRecepcionCarga
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.Name = "ControlRecepcionCarga";
			this.Size = new System.Drawing.Size(874, 477);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
