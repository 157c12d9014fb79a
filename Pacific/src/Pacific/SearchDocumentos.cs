/*
 * Base dialog for picking a document: the constructor builds a fixed-size form with a read-only
 * grid, two date pickers and a toolbar, and subclasses such as SearchDocumentoAbonos set the query
 * parts in Show before loading. Every load sends Sql + SqlFecha + SqlOrder to a new DataBase
 * object and binds the first result table to the grid; the filtered variant then narrows those
 * rows in memory with a LIKE expression. Changing either date rebuilds SqlFecha and reloads,
 * reapplying any search text. Double-click or Enter stores the current row's key in PrincipalField
 * and closes the form, so callers read PrincipalField after Show returns.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;

namespace Pacific
{
	/// <summary>
	/// Clase general con funciones para buscar documentos
	/// </summary>
	public abstract class SearchDocumentos
	{
		/// <summary>
		/// Key of the row chosen by double-click or Enter; it stays empty unless a row is chosen,
		/// so a caller can tell a search closed with Escape.
		/// </summary>
		private string principalField="";
		internal short companyId;
		internal System.Windows.Forms.Label label1;
		internal System.Windows.Forms.Label label2;
		internal System.Windows.Forms.DateTimePicker FechaIni;
		internal System.Windows.Forms.DateTimePicker FechaFin;
		internal System.Windows.Forms.Form form;
		internal System.Windows.Forms.DataGridView dataGrid;
		internal System.Windows.Forms.ToolStrip FunctionsBar;
		internal System.Windows.Forms.ToolStripButton FunctionOrder;
		internal System.Windows.Forms.ToolStripButton FunctionFilter;
		internal System.Windows.Forms.ToolStripTextBox FunctionSearch;
		internal System.Windows.Forms.ToolStripButton FunctionRefresh;
		internal System.Windows.Forms.ToolStripButton FunctionHelp;
		internal System.Windows.Forms.ToolStripButton FunctionEscape;

		internal string AppPath="";
		internal string conexionDelfinEmpresas="";
		/// <summary>
		/// The three query parts are joined with no separator, so Sql must end where the date range
		/// begins (for example with BETWEEN) and SqlOrder must start with a space.
		/// </summary>
		internal string Sql="";
		internal string SqlFecha="";
		internal string SqlOrder="";

		public SearchDocumentos(string appPath, short companyId, string conexionBDEmpresas)
		{
			this.AppPath=appPath;
			this.companyId=companyId;
			this.conexionDelfinEmpresas=conexionBDEmpresas;

			this.form				= new System.Windows.Forms.Form();
			this.form.Size			= new System.Drawing.Size(850,410);
			this.form.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.form.MaximizeBox	= false;
			this.form.MinimizeBox	= false;
			this.form.StartPosition	= System.Windows.Forms.FormStartPosition.CenterScreen;
			this.form.Text			= "Consulta de Documentos";
			// KeyPreview lets form_KeyDown see Escape, Alt+F and Alt+R before the focused control
			// receives them.
			this.form.KeyPreview	= true;
			this.form.ShowIcon		= false;
			this.form.KeyDown		+= new System.Windows.Forms.KeyEventHandler(this.form_KeyDown);
		
			this.dataGrid				= new System.Windows.Forms.DataGridView();
			this.dataGrid.Size			= new System.Drawing.Size(825,270);
			this.dataGrid.Location		= new System.Drawing.Point(10,10);
			this.dataGrid.AllowUserToAddRows	= false;
			this.dataGrid.AllowUserToDeleteRows	= false;
			this.dataGrid.MultiSelect	= false;
			this.dataGrid.ReadOnly		= true;
			// Selection starts per cell; a click on a data cell switches to whole-row selection
			// and a click on a header to column selection, in the handlers below.
			this.dataGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect; 
			this.dataGrid.DoubleClick	+= new System.EventHandler(this.dataGrid_DoubleClick);
			this.dataGrid.ColumnHeaderMouseClick	+= new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dataGrid_ColumnHeaderMouseClick);
			this.dataGrid.CellClick		+= new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGrid_CellClick);
			this.dataGrid.KeyPress			+= new System.Windows.Forms.KeyPressEventHandler(this.dataGrid_KeyPress);
			this.dataGrid.KeyDown			+= new System.Windows.Forms.KeyEventHandler(this.dataGrid_KeyDown);
			this.form.Controls.Add(this.dataGrid);

			this.label1				= new System.Windows.Forms.Label();
			this.label1.Location	= new System.Drawing.Point( 10, 302 );
			this.label1.AutoSize	= true;
			this.label1.Text			= "De la Fecha:" ;
			this.form.Controls.Add( this.label1 );

			this.label2				= new System.Windows.Forms.Label();
			this.label2.Location	= new System.Drawing.Point( 10, 340);
			this.label2.AutoSize	= true;
			this.label2.Text			= "A la Fecha:" ;
			this.form.Controls.Add(this.label2);

			this.FechaIni					= new System.Windows.Forms.DateTimePicker();
			this.FechaIni.Location			= new System.Drawing.Point(80,302);
			this.FechaIni.Size				= new System.Drawing.Size(90,50);
			// The value is set before ValueChanged is wired, so building the form runs no query
			// before Show has filled Sql.
			this.FechaIni.Value				= System.DateTime.Today;
			this.FechaIni.Format			= System.Windows.Forms.DateTimePickerFormat.Short;
			this.FechaIni.ValueChanged		+= new System.EventHandler(this.FechaIni_ValueChanged);
			this.form.Controls.Add(this.FechaIni);

			this.FechaFin					= new System.Windows.Forms.DateTimePicker();
			this.FechaFin.Location			= new System.Drawing.Point(80,340);
			this.FechaFin.Size				= new System.Drawing.Size(90,50);
			this.FechaFin.Value				= System.DateTime.Today;
			this.FechaFin.Format			= System.Windows.Forms.DateTimePickerFormat.Short;
			this.FechaFin.ValueChanged		+= new System.EventHandler(this.FechaFin_ValueChanged);
			this.form.Controls.Add(this.FechaFin);

			#region ToolStripButton Filter
			this.FunctionFilter					= new System.Windows.Forms.ToolStripButton();
			this.FunctionFilter.AutoSize		= false;
			this.FunctionFilter.ImageScaling	=	System.Windows.Forms.ToolStripItemImageScaling.None;
			this.FunctionFilter.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.FunctionFilter.Name = "FunctionFilter";
			this.FunctionFilter.Size = new System.Drawing.Size(50, 57);
			this.FunctionFilter.Text = "Alt+F";
			this.FunctionFilter.ToolTipText = "Filtrar";
			this.FunctionFilter.Image = Pacific.Resources.Resource1.filter.ToBitmap();
			this.FunctionFilter.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;

			this.FunctionSearch = new System.Windows.Forms.ToolStripTextBox();
			this.FunctionSearch.AutoSize		= false;
			this.FunctionSearch.ImageScaling	= System.Windows.Forms.ToolStripItemImageScaling.None;
			this.FunctionSearch.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.FunctionSearch.Name			= "FunctionSearch";
			this.FunctionSearch.Size			= new System.Drawing.Size(100, 57);
			this.FunctionSearch.TextBox.MinimumSize = new System.Drawing.Size(100, 0); // Mono lays tool strip items out at their text's width
			this.FunctionSearch.Text			= "";
			this.FunctionSearch.ToolTipText		= "Buscar";
			this.FunctionSearch.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.FunctionSearch.KeyPress		+= new System.Windows.Forms.KeyPressEventHandler(this.FunctionSearch_KeyPress);

			this.FunctionRefresh = new System.Windows.Forms.ToolStripButton();
			this.FunctionRefresh.AutoSize		= false;
			this.FunctionRefresh.ImageScaling	= System.Windows.Forms.ToolStripItemImageScaling.None;
			this.FunctionRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.FunctionRefresh.Name			= "FunctionRefresh";
			this.FunctionRefresh.Size			= new System.Drawing.Size(50, 57);
			this.FunctionRefresh.Text			= "Alt+R";
			this.FunctionRefresh.ToolTipText	= "Actualizar";
			this.FunctionRefresh.Image			= Pacific.Resources.Resource1.refresh.ToBitmap();
			this.FunctionRefresh.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;

			this.FunctionHelp					= new System.Windows.Forms.ToolStripButton();
			this.FunctionHelp.AutoSize			= false;
			this.FunctionHelp.ImageScaling		= System.Windows.Forms.ToolStripItemImageScaling.None;
			this.FunctionHelp.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.FunctionHelp.Name				= "FunctionHelp";
			this.FunctionHelp.Size				= new System.Drawing.Size(50, 57);
			this.FunctionHelp.Text				= "F1";
			this.FunctionHelp.ToolTipText		= "Ayuda";
			this.FunctionHelp.Image				= Pacific.Resources.Resource1.Help.ToBitmap();
			this.FunctionHelp.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;

			this.FunctionEscape					= new System.Windows.Forms.ToolStripButton();
			this.FunctionEscape.AutoSize		= false;
			this.FunctionEscape.ImageScaling	= System.Windows.Forms.ToolStripItemImageScaling.None;
			this.FunctionEscape.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.FunctionEscape.Name			= "FunctionEscape";
			this.FunctionEscape.Size			= new System.Drawing.Size(50, 57);
			this.FunctionEscape.Text			= "Esc";
			this.FunctionEscape.ToolTipText		= "Salir";
			this.FunctionEscape.Image			= Pacific.Resources.Resource1.Exit.ToBitmap();
			this.FunctionEscape.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
		
			this.FunctionsBar					=	new System.Windows.Forms.ToolStrip();
			this.FunctionsBar.Location			=	new System.Drawing.Point(175,300);
			this.FunctionsBar.Dock				=	System.Windows.Forms.DockStyle.None;
			this.FunctionsBar.GripStyle			=	System.Windows.Forms.ToolStripGripStyle.Hidden;
			// FunctionsBar_ItemClicked dispatches on each item's Name, so renaming a button
			// silently drops its action.
			this.FunctionsBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.FunctionFilter,
				this.FunctionSearch,
				this.FunctionRefresh,
				this.FunctionHelp,
				this.FunctionEscape
				});
			this.FunctionsBar.ItemClicked		+= new System.Windows.Forms.ToolStripItemClickedEventHandler(this.FunctionsBar_ItemClicked);
			this.form.Controls.Add(this.FunctionsBar);
			#endregion ToolStripButton Filter
		}

		/// <summary>
		/// Enter moves to the next column of the same row, wrapping to the first: with 7 columns,
		/// Enter on column index 6 gives (6 + 1) % 7 = 0.
		/// </summary>
		private void dataGrid_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{	if(e.KeyCode == System.Windows.Forms.Keys.Return){
						if (this.dataGrid.Rows.Count>0)
						{
							System.Windows.Forms.DataGridViewCell currentCell = this.dataGrid.CurrentCell;
							int jump=currentCell.ColumnIndex;
							jump = (jump+1) % this.dataGrid.Columns.Count ;
							currentCell = this.dataGrid.CurrentRow.Cells[jump];
							this.dataGrid.CurrentCell = currentCell;
							e.Handled=true;
						}
					}
					
		}

		/// <summary>
		/// Rejects a typed single quote in the search box; every other key is passed on to the text
		/// box.
		/// </summary>
		private void FunctionSearch_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if(e.KeyChar == Convert.ToChar("'"))
			{
				e.Handled=true;
				return;
			}
			e.Handled=false;
		}

		/// <summary>
		/// Enter on the grid chooses the current row the same way a double-click does, storing its
		/// key and closing the form.
		/// </summary>
		private void dataGrid_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if (e.KeyChar == System.Convert.ToChar(System.Windows.Forms.Keys.Return))
			{
				this.dataGrid_DoubleClick(this.dataGrid,System.EventArgs.Empty);
			}				
		}

		private void dataGrid_CellClick(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
		{
			// Header clicks arrive with RowIndex -1 and keep the column selection made by
			// dataGrid_ColumnHeaderMouseClick; any data-cell click switches to whole-row
			// selection.
			if (e.RowIndex == -1)
			{
				return;
			}
			this.dataGrid.SelectionMode=System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
		}

		/// <summary>
		/// Selects the whole clicked column. Every column is first switched to programmatic sorting
		/// because DataGridView refuses ColumnHeaderSelect while any column sorts automatically; as
		/// a result, header clicks no longer sort the grid.
		/// </summary>
		private void dataGrid_ColumnHeaderMouseClick(object sender, System.Windows.Forms.DataGridViewCellMouseEventArgs e)
		{
			foreach(System.Windows.Forms.DataGridViewColumn dgCol in this.dataGrid.Columns)
			{
				dgCol.SortMode=System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;

				// An error while clearing one column's selection is ignored so the loop still
				// reaches every remaining column.
				try
				{
					if(dgCol.Index != e.ColumnIndex )
					{
						dgCol.Selected=false;
					}
				}
				catch
				{
				}
			}

			this.dataGrid.SelectionMode=System.Windows.Forms.DataGridViewSelectionMode.ColumnHeaderSelect;
			this.dataGrid.Columns[e.ColumnIndex].Selected = true;
		}
		/// <summary>
		/// Form-wide shortcuts. Alt+F and Alt+R build the same event arguments a toolbar click
		/// would and pass them to FunctionsBar_ItemClicked, which reads only the clicked item, so
		/// the object passed as sender makes no difference.
		/// </summary>
		private void form_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			System.Windows.Forms.ToolStripItemClickedEventArgs filter= new System.Windows.Forms.ToolStripItemClickedEventArgs(this.FunctionFilter);
			System.Windows.Forms.ToolStripItemClickedEventArgs refresh= new System.Windows.Forms.ToolStripItemClickedEventArgs(this.FunctionRefresh);

			switch (e.KeyCode)
			{
				case Keys.Escape:
					this.form.Close();
					break;

				case Keys.F1:
					//ayuda
					break;
				default:
					break;
			}
			if ((e.Alt) && (e.KeyCode==Keys.F))
			{
				this.FunctionsBar_ItemClicked(this.FunctionsBar,filter);
			}
			if ((e.Alt) && (e.KeyCode==Keys.R))
			{
				this.FunctionsBar_ItemClicked(this.FunctionRefresh,refresh);
			}
		}

		/// <summary>
		/// Rebuilds the date range from both pickers whenever the start date changes, then reloads.
		/// With search text present and a cell selected, the text filter is applied again;
		/// otherwise the grid is reloaded unfiltered.
		/// </summary>
		private void FechaIni_ValueChanged(object sender, System.EventArgs e)
		{
			conexionDelfinEmpresas = "";	
			DataBase basedatos = new DataBase(AppPath,companyId,conexionDelfinEmpresas);

			DateTime FechaIni	= this.FechaIni.Value;
			DateTime FechaFin	= this.FechaFin.Value;
			byte numProvider	= Convert.ToByte(basedatos.ProviderNumber);
			
			this.SqlFecha= MiteVo.Formatos.GenerarFecha(FechaIni,numProvider) + " AND " + MiteVo.Formatos.GenerarFecha(FechaFin,numProvider);
			if (this.FunctionSearch.Text.Length >0 && this.dataGrid.SelectedCells.Count>0)
			{
				// The column is chosen by the type of the first selected cell, not by the column
				// it sits in: selecting a date cell anywhere filters on column 1, any other cell
				// on column 0.
				Type theType=dataGrid.SelectedCells[0].ValueType;
				string columnName="";
				
				if (theType.Name == "DateTime")  {
					columnName=this.dataGrid.Columns[1].Name;
				}
				else
				{
					columnName=this.dataGrid.Columns[0].Name;
				}
				this.ExecuteSearch(columnName,this.FunctionSearch.Text);
			}
			else
			{
				this.ExecuteSearch();
			}
		}

		/// <summary>
		/// Same reload as FechaIni_ValueChanged, but the text filter goes on the column that owns
		/// the first selected cell, found by its header text.
		/// </summary>
		private void FechaFin_ValueChanged(object sender, System.EventArgs e)
		{
			conexionDelfinEmpresas = "";	
			DataBase basedatos = new DataBase(AppPath,companyId,conexionDelfinEmpresas);

			DateTime FechaIni	= this.FechaIni.Value;
			DateTime FechaFin	= this.FechaFin.Value;
			byte numProvider	= Convert.ToByte(basedatos.ProviderNumber);
			
			this.SqlFecha= MiteVo.Formatos.GenerarFecha(FechaIni,numProvider) + " AND " + MiteVo.Formatos.GenerarFecha(FechaFin,numProvider);
			if (this.FunctionSearch.Text.Length >0 && this.dataGrid.SelectedCells.Count>0)
			{
				string columnName=this.dataGrid.SelectedCells[0].OwningColumn.HeaderText;
				
				this.ExecuteSearch(columnName,this.FunctionSearch.Text);
			}
			else
			{
				this.ExecuteSearch();
			}
		}

		/// <summary>
		/// Picks the key of the current row and closes the dialog. If column 0 holds a DateTime the
		/// key is read from column 1, otherwise from column 0; for example, a row whose first cell
		/// is a date and whose second is folio 1532 yields PrincipalField "1532".
		/// </summary>
		private void dataGrid_DoubleClick(object sender, System.EventArgs e)
		{
			Type theType	= null;

			// If column 0 cannot be read, for instance with no current cell or a null cell value,
			// the method returns early: PrincipalField keeps its value and the form stays open.
			try 
			{
				theType=dataGrid[0,this.dataGrid.CurrentCell.RowIndex].Value.GetType();
			}
			catch
			{
				return;
			}
			

			if (theType.Name == "DateTime")  {
				if (dataGrid.Rows.Count>0)
				{
					principalField=dataGrid[1,this.dataGrid.CurrentCell.RowIndex].Value.ToString();
				}
			}
			else
				if (dataGrid.Rows.Count>0)
				{
					principalField=dataGrid[0,this.dataGrid.CurrentCell.RowIndex].Value.ToString();
				}
				
			// Closing ends the ShowDialog call in the subclass's Show, handing control back to the
			// caller, which then reads PrincipalField.
			this.form.Close();
		}
		
		public string PrincipalField
		{
			get
			{
				return principalField;
			}
		}

		/// <summary>
		/// Runs toolbar actions by item name. Filter needs both search text and a selected cell,
		/// otherwise it does nothing; Refresh reloads with no text filter; Escape closes without
		/// choosing a row. Help and the search box have no case here, so clicking them does
		/// nothing.
		/// </summary>
		private void FunctionsBar_ItemClicked(object sender, System.Windows.Forms.ToolStripItemClickedEventArgs e)
		{
			System.Windows.Forms.ToolStripItem sourceButton = e.ClickedItem;
			switch (sourceButton.Name)
			{
				case "FunctionFilter":
					if (this.FunctionSearch.Text.Length >0 && this.dataGrid.SelectedCells.Count>0)
					{
						// Same column rule as FechaIni_ValueChanged: a DateTime in the first
						// selected cell means filtering on column 1, anything else on column 0.
						Type theType=dataGrid.SelectedCells[0].ValueType;
						string columnName="";
						
						if (theType.Name == "DateTime")  {
							columnName=this.dataGrid.Columns[1].Name;
						}
						else
						{
							columnName=this.dataGrid.Columns[0].Name;
						}
						this.ExecuteSearch(columnName,this.FunctionSearch.Text);
					}
					break;
				case "FunctionRefresh":
					this.ExecuteSearch();
					break;
				case "FunctionEscape":
					this.form.Close();
					break;
			}
		}
		/// <summary>
		/// Subclasses override this to set the query parts, load the grid and open the form
		/// modally; the base version does none of this.
		/// </summary>
		public virtual void Show()
		{
		}

		/// <summary>
		/// Sin parámetros
		/// </summary>
		internal void ExecuteSearch()
		{
			conexionDelfinEmpresas = "";	
			DataBase basedatos = new DataBase(AppPath,companyId,conexionDelfinEmpresas);

			// Each call builds a new DataBase for the company and rebinds the grid to a fresh
			// table, replacing any filtered binding left by the other overload.
			System.Data.DataSet ds = basedatos.FillDataset(this.Sql+this.SqlFecha+this.SqlOrder);
			this.dataGrid.DataSource        = ds.Tables[0];
		}

		/// <summary>
		/// Parâmetros
		/// </summary>
		internal void ExecuteSearch(string field,string value)
		{
			conexionDelfinEmpresas = "";	
			DataBase basedatos = new DataBase(AppPath,companyId,conexionDelfinEmpresas);
			// The rows are queried again rather than reused, so the filtered list also reflects
			// the current date range; the filtering itself happens in memory on the first table.
			System.Data.DataSet ds = basedatos.FillDataset(this.Sql+this.SqlFecha+this.SqlOrder);
			// With field FOL_DOC and value 12 the filter becomes FOL_DOC LIKE '%12%', keeping
			// every row whose folio contains 12 anywhere.
			System.Windows.Forms.BindingSource  bs			=	new System.Windows.Forms.BindingSource();
			bs.DataSource						=	ds.Tables[0];
			// The filter text is placed in the pattern with any single quotes doubled, so pasted
			// quotes keep the expression well formed.
			bs.Filter=field + " LIKE '%" + value.Replace("'", "''") + "%'";
			this.dataGrid.DataSource = bs;
		}
	}
}
