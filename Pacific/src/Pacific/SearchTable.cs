/*
 * Builds a modal lookup dialog with a read-only grid and a tool strip. Subclasses fill it by
 * setting Sql, SqlTable and Table in their Show override, then calling ExecuteSearch and
 * ShowDialog. The grid is loaded through DataBase.FillDataset, and filtering reruns Sql and
 * narrows the rows with a LIKE filter on the column of the selected cell. Keyboard shortcuts and
 * strip clicks both go through FunctionsBar_ItemClicked, which dispatches on item names. Choosing
 * a row stores its first column in principalField and closes the form, so callers read
 * PrincipalField after Show returns; printing runs SqlTable and lays out pages per Table in two
 * passes through temporary EMF files.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Windows.Forms;

namespace Pacific
{
    /// <summary>
    /// Abstract so each catalogue supplies its own Show; the base Show does nothing, so a subclass
    /// that doesn't override it never shows the form.
    /// </summary>
    public abstract class SearchTable
    {
        /// <summary>
        /// Company number passed to every DataBase built here, and compared against NUM_EMP when
        /// the report header looks up the company name.
        /// </summary>
        internal short enterpriseNumber;
        /// <summary>
        /// Stays empty until a row is chosen, so PrincipalField returns an empty string when the
        /// dialog is closed with Escape or with an empty grid.
        /// </summary>
        string principalField = "";
        internal string AppPath = "";
        /// <summary>
        /// Taken from the constructor but overwritten with an empty string before every DataBase is
        /// built below, so the passed value is not what those calls receive.
        /// </summary>
        internal string conexionDelfinEmpresas = "";
        /// <summary>
        /// Query that fills the grid; both ExecuteSearch overloads rerun it, so it must be set
        /// before either is called.
        /// </summary>
        internal string Sql = "";
        /// <summary>
        /// Query used only by ImprimeTabla; it may differ from Sql, and the printout ignores any
        /// filter shown in the grid.
        /// </summary>
        internal string SqlTable = "";
        /// <summary>
        /// Printed as the report title and matched against the literal cases in ImprimeTabla and
        /// Encabezado to choose the column layout; a name with no matching case gets the default
        /// two-column layout.
        /// </summary>
        internal string Table = "";

        internal Form form;
        internal DataGridView dataGrid;
        internal ToolStrip FunctionsBar;
        internal ToolStripButton FunctionOrder;
        internal ToolStripButton FunctionFilter;
        internal ToolStripTextBox FunctionSearch;
        internal ToolStripButton FunctionRefresh;
        internal ToolStripButton FunctionPrint;
        internal ToolStripButton FunctionHelp;
        internal ToolStripButton FunctionEscape;
        
        /// <summary>
        /// Builds the whole dialog up front but loads no data; the grid stays empty until a
        /// subclass sets Sql and calls ExecuteSearch.
        /// </summary>
        public SearchTable(string appPath, short companyId, string conexionBDEmpresas)
        {
            this.enterpriseNumber = companyId;
            AppPath = appPath;
            conexionDelfinEmpresas = conexionBDEmpresas;
            form = new Form();
            // Fixed 530x410 window that can't be resized, because the grid and strip are placed at
            // absolute coordinates below.
            form.Size = new System.Drawing.Size(530, 410);
            form.FormBorderStyle = FormBorderStyle.FixedSingle;
            form.MaximizeBox = false;
            form.MinimizeBox = false;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.Text = "Búsquedas";
            // KeyPreview lets form_KeyDown see Escape and the Alt shortcuts even while the grid or
            // the search box has focus.
            form.KeyPreview = true;
            form.ShowIcon = false;
            form.KeyDown += new System.Windows.Forms.KeyEventHandler(form_KeyDown);
            //
            dataGrid = new DataGridView();
            dataGrid.Size = new System.Drawing.Size(505, 270);
            dataGrid.Location = new System.Drawing.Point(10, 10);
            dataGrid.AllowUserToAddRows = false;
            dataGrid.AllowUserToDeleteRows = false;
            dataGrid.MultiSelect = false;
            // Read-only, single-cell selection: the grid is only for picking a row, and the filter
            // takes its column from the first selected cell.
            dataGrid.ReadOnly = true;
            dataGrid.SelectionMode = DataGridViewSelectionMode.CellSelect;
            dataGrid.DoubleClick += new EventHandler(dataGrid_DoubleClick);
            dataGrid.KeyPress += new System.Windows.Forms.KeyPressEventHandler(dataGrid_KeyPress);
            dataGrid.KeyDown += new System.Windows.Forms.KeyEventHandler(dataGrid_KeyDown);
            form.Controls.Add(dataGrid);
            //
            FunctionFilter = new ToolStripButton();
            FunctionFilter.AutoSize = false;
            FunctionFilter.ImageScaling = ToolStripItemImageScaling.None;
            FunctionFilter.ImageTransparentColor = System.Drawing.Color.Magenta;
            // The Name given to each item is the key FunctionsBar_ItemClicked switches on;
            // renaming one silently disables its action.
            FunctionFilter.Name = "FunctionFilter";
            FunctionFilter.Size = new System.Drawing.Size(50, 57);
            FunctionFilter.Text = "Alt+F";
            FunctionFilter.ToolTipText = "Filtrar";
            FunctionFilter.Image = Pacific.Resources.Resource1.filter.ToBitmap();
            FunctionFilter.TextImageRelation = TextImageRelation.ImageAboveText;
            //
            FunctionSearch = new ToolStripTextBox();
            FunctionSearch.AutoSize = false;
            FunctionSearch.ImageScaling = ToolStripItemImageScaling.None;
            FunctionSearch.ImageTransparentColor = System.Drawing.Color.Magenta;
            FunctionSearch.Name = "FunctionSearch";
            FunctionSearch.Size = new System.Drawing.Size(100, 57);
            FunctionSearch.TextBox.MinimumSize = new System.Drawing.Size(100, 0); // Mono lays tool strip items out at their text's width
            FunctionSearch.Text = "";
            FunctionSearch.ToolTipText = "Buscar";
            FunctionSearch.TextImageRelation = TextImageRelation.ImageAboveText;
            // This handler stops apostrophes from being typed; ExecuteSearch(field, value) also
            // doubles any that arrive another way, such as by pasting.
            FunctionSearch.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.FunctionSearch_KeyPress);
            //
            FunctionRefresh = new ToolStripButton();
            FunctionRefresh.AutoSize = false;
            FunctionRefresh.ImageScaling = ToolStripItemImageScaling.None;
            FunctionRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            FunctionRefresh.Name = "FunctionRefresh";
            FunctionRefresh.Size = new System.Drawing.Size(50, 57);
            FunctionRefresh.Text = "Alt+R";
            FunctionRefresh.ToolTipText = "Actualizar";
            FunctionRefresh.Image = Pacific.Resources.Resource1.refresh.ToBitmap();
            FunctionRefresh.TextImageRelation = TextImageRelation.ImageAboveText;
            //
            FunctionPrint = new ToolStripButton();
            FunctionPrint.AutoSize = false;
            FunctionPrint.ImageScaling = ToolStripItemImageScaling.None;
            FunctionPrint.ImageTransparentColor = System.Drawing.Color.Magenta;
            FunctionPrint.Name = "FunctionPrint";
            FunctionPrint.Size = new System.Drawing.Size(50, 57);
            FunctionPrint.Text = "Alt+P";
            FunctionPrint.ToolTipText = "Imprimir Tabla";
            FunctionPrint.Image = Pacific.Resources.Resource1.PRINT7.ToBitmap();
            FunctionPrint.TextImageRelation = TextImageRelation.ImageAboveText;
            //
            FunctionHelp = new ToolStripButton();
            FunctionHelp.AutoSize = false;
            FunctionHelp.ImageScaling = ToolStripItemImageScaling.None;
            FunctionHelp.ImageTransparentColor = System.Drawing.Color.Magenta;
            FunctionHelp.Name = "FunctionHelp";
            FunctionHelp.Size = new System.Drawing.Size(50, 57);
            FunctionHelp.Text = "F1";
            FunctionHelp.ToolTipText = "Ayuda";
            FunctionHelp.Image = Pacific.Resources.Resource1.Help.ToBitmap();
            FunctionHelp.TextImageRelation = TextImageRelation.ImageAboveText;
            //
            FunctionEscape = new ToolStripButton();
            FunctionEscape.AutoSize = false;
            FunctionEscape.ImageScaling = ToolStripItemImageScaling.None;
            FunctionEscape.ImageTransparentColor = System.Drawing.Color.Magenta;
            FunctionEscape.Name = "FunctionEscape";
            FunctionEscape.Size = new System.Drawing.Size(50, 57);
            FunctionEscape.Text = "Esc";
            FunctionEscape.ToolTipText = "Salir";
            FunctionEscape.Image = Pacific.Resources.Resource1.Exit.ToBitmap();
            FunctionEscape.TextImageRelation = TextImageRelation.ImageAboveText;

            FunctionsBar = new ToolStrip();
            // Dock None keeps the strip at this absolute spot, below the grid, whose bottom edge
            // is at y 280.
            FunctionsBar.Location = new System.Drawing.Point(35, 300);
            FunctionsBar.Dock = DockStyle.None;
            FunctionsBar.GripStyle = ToolStripGripStyle.Hidden;

            // The order here is the left-to-right order on the strip, with the search box between
            // Filter and Refresh.
            FunctionsBar.Items.AddRange(new ToolStripItem[] {
                FunctionFilter, FunctionSearch, FunctionRefresh, FunctionPrint, FunctionHelp, FunctionEscape});
            FunctionsBar.ItemClicked += new ToolStripItemClickedEventHandler(FunctionsBar_ItemClicked);
            
            form.Controls.Add(FunctionsBar);
        }

        /// <summary>
        /// Return typed in the grid is handled like a double-click: it picks the current row and
        /// closes the dialog.
        /// </summary>
        private void dataGrid_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (e.KeyChar == Convert.ToChar(Keys.Return))
                this.dataGrid_DoubleClick(dataGrid, EventArgs.Empty);
        }

        /// <summary>
        /// Moves the current cell one column right on the same row, wrapping to the first column:
        /// with 3 columns, column 2 goes to (2+1)%3 = 0. Handled is set so the grid's default Enter
        /// handling does not also run.
        /// </summary>
        private void dataGrid_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                if (this.dataGrid.Rows.Count > 0)
                {
                    DataGridViewCell currentCell = dataGrid.CurrentCell;
                    int idx = currentCell.ColumnIndex;
                    idx = (idx + 1) % this.dataGrid.Columns.Count;
                    currentCell = dataGrid.CurrentRow.Cells[idx];
                    this.dataGrid.CurrentCell = currentCell;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Rejects the apostrophe so the search text cannot end the quoted literal built in
        /// ExecuteSearch(field, value); every other key passes through.
        /// </summary>
        private void FunctionSearch_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == Convert.ToChar("'"))
            {
                e.Handled = true;
                return;
            }
            e.Handled = false;
        }
       
        /// <summary>
        /// Every shortcut is routed through FunctionsBar_ItemClicked with a synthetic click
        /// argument, so keyboard and mouse take the same path; only e.ClickedItem matters there,
        /// not the sender passed. F1 is caught but does nothing, like the Help button.
        /// </summary>
        private void form_KeyDown(object sender, KeyEventArgs e)
        {
            ToolStripItemClickedEventArgs ItemEscape = new ToolStripItemClickedEventArgs(this.FunctionEscape);
            ToolStripItemClickedEventArgs ItemFilter = new ToolStripItemClickedEventArgs(this.FunctionFilter);
            ToolStripItemClickedEventArgs ItemRefresh = new ToolStripItemClickedEventArgs(this.FunctionRefresh);
            ToolStripItemClickedEventArgs ItemPrint = new ToolStripItemClickedEventArgs(this.FunctionPrint);

            switch (e.KeyCode)
            {
                case Keys.Escape:
                    FunctionsBar_ItemClicked(FunctionsBar, ItemEscape);
                    break;
                case Keys.F1:
                    break;
            }

            // Alt+F filters with the current search text and selected column, Alt+R reloads
            // unfiltered, and Alt+P prints.
            if( e.Alt && e.KeyCode == Keys.F )
                FunctionsBar_ItemClicked(FunctionsBar, ItemFilter);
            if (e.Alt && e.KeyCode == Keys.R )
                FunctionsBar_ItemClicked(FunctionRefresh, ItemRefresh);            
            if (e.Alt && e.KeyCode == Keys.P)
                FunctionsBar_ItemClicked(FunctionRefresh, ItemPrint);
        }

        /// <summary>
        /// Stores column 0 of the current row no matter which column was clicked. With no rows,
        /// principalField keeps its previous value; the form closes either way.
        /// </summary>
        private void dataGrid_DoubleClick(object sender, System.EventArgs e)
        {
            if (dataGrid.Rows.Count > 0)
                principalField = dataGrid[0, dataGrid.CurrentCell.RowIndex].Value.ToString();
            form.Close();
        }
        /// <summary>
        /// Read it after a subclass's Show returns; in SearchUnidades that call blocks on
        /// ShowDialog until a row is picked or the form is closed.
        /// </summary>
        public string PrincipalField
        {
            get { return principalField; }
        }

        /// <summary>
        /// Dispatches on the item's Name, not its reference, so the key shortcuts only need a
        /// ToolStripItemClickedEventArgs naming the right item. The Search and Help cases do
        /// nothing, so a click in the search box just falls through.
        /// </summary>
        private void FunctionsBar_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            ToolStripItem menu = e.ClickedItem;
            string sField;

            switch (menu.Name)
            {
                case "FunctionFilter":
                    if (FunctionSearch.Text.Length > 0 && dataGrid.SelectedCells.Count > 0)
                    {
                        sField = dataGrid.SelectedCells[0].OwningColumn.HeaderText;
                        this.ExecuteSearch(sField, FunctionSearch.Text);
                    }
                    break;

                case "FunctionSearch":
                    break;

                case "FunctionRefresh":
                    this.ExecuteSearch();
                    break;

                case "FunctionPrint":
                    ImprimeTabla();
                    break;
            
                case "FunctionHelp":
                    break;

                case "FunctionEscape":
                    form.Close();
                    break;
            }
        }

        /// <summary>
        /// Base does nothing; a subclass sets Sql, SqlTable and Table, calls ExecuteSearch, then
        /// shows the form.
        /// </summary>
        public virtual void Show()
        {
        }

        /// <summary>
        /// Binds the first result table directly, which also drops any filter left by
        /// ExecuteSearch(field, value).
        /// </summary>
        internal void ExecuteSearch()
        {
            conexionDelfinEmpresas = "";
            DataBase database = new DataBase(this.AppPath, this.enterpriseNumber, conexionDelfinEmpresas);
            DataSet dsSearch = database.FillDataset(Sql);
            dataGrid.DataSource = dsSearch.Tables[0];
        }
        /// <summary>
        /// Reruns Sql in full and filters the rows client-side through a BindingSource instead of
        /// changing the query.
        /// </summary>
        internal void ExecuteSearch(string field, string value)
        {
            conexionDelfinEmpresas = "";
            DataBase database = new DataBase(this.AppPath, this.enterpriseNumber, conexionDelfinEmpresas);
            DataSet dsSearch = database.FillDataset(Sql);
            BindingSource               searchTable = new BindingSource();
            searchTable.DataSource = dsSearch.Tables[0];
            // Quotes in the value are doubled for the filter expression, so O'Neil becomes
            // '%O''Neil%'; a null value is treated as an empty string.
            searchTable.Filter = field + " LIKE '%" + (value ?? "").Replace("'", "''") + "%'";
            dataGrid.DataSource = searchTable;
        }

        /// <summary>
        /// Prints SqlTable's rows in two passes. The first pass draws each page and exports it to
        /// an EMF file. The second imports those files into one document, so each page can be
        /// stamped with its number out of a page count that is only known after the first pass.
        /// </summary>
        internal void ImprimeTabla()
        {
            short iRen = 0;
            int iPage = 0;
            int iPages = 0;
            String myTime;

            iPages = 1;
            // HHmmss with two-digit parts, so 9:05:03 gives 090503; this is the shared prefix of
            // this run's temporary page files.
            myTime = DateTime.Now.Hour.ToString("0#") + DateTime.Now.Minute.ToString("0#") +  DateTime.Now.Second.ToString("0#");
            conexionDelfinEmpresas = "";
            DataBase database = new DataBase(this.AppPath, this.enterpriseNumber, conexionDelfinEmpresas);
            DataSet dsTable = database.FillDataset(SqlTable);

            ReportView objPreview = new ReportView();
            objPreview.Show();
            objPreview.Preview.StartDoc();
            // Encabezado draws the header and leaves iRen at 600, the line of the column titles.
            Encabezado(objPreview, ref iRen);
            

            foreach (DataRow row in dsTable.Tables[0].Rows)
            {
                // Each row moves down 300 before it is drawn, so the first row lands at 900. Rows
                // at 900 through 14100 fit, 45 per page; the next would be at 14400, which is over
                // 14300 and starts a new page.
                iRen = (short)(iRen + 300);
                if (iRen > 14300)
                {
                    objPreview.Preview.EndDoc();
                    // The finished page is saved under AppPath's TEMP folder as time_page.emf, for
                    // example 090503_1.emf.
                    objPreview.Preview.ExportPage(this.AppPath + "\\TEMP\\" + myTime + "_" + iPages + ".emf", 1);
                    objPreview.Preview.Action = VIEWPR32Lib.enumAction.PV_ACTION_NONE;
                    iPages++;
                    objPreview.Preview.StartDoc();
                    // The header is redrawn on every page and resets iRen to 600, so the row that
                    // caused the break is drawn at 900 on the new page.
                    Encabezado(objPreview, ref iRen);
                    iRen = (short)(iRen + 300);
                }
                // Column positions here must track the titles written by the matching case in
                // Encabezado; both switches test the same literal Table names.
                switch (this.Table)
                {
                    case "AGRUPACIONES DE PROVEEDORES":
                    case "AGRUPACIONES DE CLIENTES":
                    case "AGRUPACIONES DE ARTÍCULOS":
                    case "FORMAS DE PAGO":
                    case "LISTAS DE PRECIOS":
                    case "SUCURSALES":
                    case "ALMACENES":
                        objPreview.Preview.DrawText(100, iRen,  row[0].ToString ());
                        objPreview.Preview.DrawText(800, iRen,  row[1].ToString ());
                        if (this.Table == "SUCURSALES")
                        {
                            if (row[2].ToString() == "1")
                                objPreview.Preview.DrawText(7000, iRen, "Principal");
                        }
                        else if (this.Table == "ALMACENES")
                        {
                            objPreview.Preview.DrawText(4500, iRen, row[2].ToString());
                            objPreview.Preview.DrawText(7000, iRen, row[3].ToString());
                        }
                        else
                        {
                            objPreview.Preview.DrawText(7000, iRen, row[2].ToString());
                        }
                        break;
                    case "CONCEPTOS":
                    case "SERIES DE FACTURAS":                        
                        objPreview.Preview.DrawText(100, iRen,  row[0].ToString());
                        objPreview.Preview.DrawText(800, iRen,  row[1].ToString());
                        objPreview.Preview.DrawText(5000, iRen, row[2].ToString());
                        objPreview.Preview.DrawText(8200, iRen, row[3].ToString());
                        if (this.Table == "CONCEPTOS")
                            objPreview.Preview.DrawText(9600, iRen, row[4].ToString());
                        break;
                    case "CONCEPTOS DE INGRESOS Y RETIROS":
                    case "FOLIOS GENERALES":
                        objPreview.Preview.DrawText(100, iRen,  row[0].ToString());
                        objPreview.Preview.DrawText(800, iRen,  row[1].ToString());
                        objPreview.Preview.DrawText(8000, iRen, row[2].ToString());
                        break;
                    case "MONEDAS":
                        objPreview.Preview.DrawText( 100, iRen, row[0].ToString());
                        objPreview.Preview.DrawText( 800, iRen, row[1].ToString());
                        // Right alignment is set before the rate so the numeric column lines up;
                        // the reset after the switch restores left alignment for the next row.
                        objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VP_TOP_RIGHT;                        
                        decimal tcambio = Convert.ToDecimal(row[2].ToString());
                        // Four decimals with grouping, so 1234.5 prints as 1,234.5000;
                        // Convert.ToDecimal parses the cell text with the current culture.
                        objPreview.Preview.DrawText(9200, iRen, tcambio.ToString("#,##0.0000"));
                        break;
                    case "VENDEDORES":
                        objPreview.Preview.DrawText( 100, iRen, row[0].ToString());
                        objPreview.Preview.DrawText( 800, iRen, row[1].ToString());
                        objPreview.Preview.DrawText( 6000, iRen, row[2].ToString());
                        objPreview.Preview.DrawText( 8000, iRen, row[3].ToString());
                        break;
                    case "PROVEEDORES":
                        objPreview.Preview.DrawText( 100, iRen, row[0].ToString());
                        objPreview.Preview.DrawText( 800, iRen, row[1].ToString());
                        objPreview.Preview.DrawText( 4800, iRen, row[2].ToString());
                        objPreview.Preview.DrawText( 6800, iRen, row[3].ToString());
                        break;
                    case "CAJAS":
                        objPreview.Preview.DrawText( 400, iRen, row[0].ToString());
                        objPreview.Preview.DrawText( 1000, iRen, row[1].ToString());

                        // "1" in the third column prints Cobranza/Dev. and skips the two flag
                        // columns; any other value prints Ventas, then Activo or No activo for the
                        // fourth and fifth columns.
                        if (row[2].ToString () == "1")
                            objPreview.Preview.DrawText( 5200, iRen, "Cobranza/Dev.");
                        else
                        {
                            objPreview.Preview.DrawText( 5200, iRen, "Ventas");

                            if (row[3].ToString () == "1")
                                objPreview.Preview.DrawText( 6550, iRen, "Activo");
                            else
                                objPreview.Preview.DrawText( 6500, iRen, "No activo");

                            if (row[4].ToString () == "1")
                                objPreview.Preview.DrawText( 7550, iRen, "Activo");
                            else
                                objPreview.Preview.DrawText( 7500, iRen, "No activo");
                        }
                        break;
                    case "CIUDADES":
                    case "ESTADOS":
                    case "PAÍSES":
                        objPreview.Preview.DrawText( 100, iRen, row[0].ToString());
                        objPreview.Preview.DrawText( 1000, iRen, row[1].ToString());
                        objPreview.Preview.DrawText( 6500, iRen, row[2].ToString());
                        if (this.Table == "ESTADOS")
                        {
                            objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VP_TOP_RIGHT;
                            if (row[3].ToString() != null)
                                objPreview.Preview.DrawText(8850, iRen, row[3].ToString());
                        }
                        break;
                    case "CAMIONES":
                        objPreview.Preview.DrawText( 100, iRen, row[0].ToString());
                        objPreview.Preview.DrawText( 1000, iRen, row[1].ToString());
                        objPreview.Preview.EraseArea(3800, iRen, 5000, 200 );
                        objPreview.Preview.DrawText( 4000, iRen, row[2].ToString());
                        objPreview.Preview.DrawText( 5100, iRen, row[3].ToString());
                        objPreview.Preview.EraseArea(9450, iRen, 5000, 200 );
                        objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VP_TOP_RIGHT;
                        decimal dcajamax = Convert.ToDecimal(row[4].ToString());
                        // Two decimals with grouping, so 2500 prints as 2,500.00.
                        objPreview.Preview.DrawText( 10400, iRen, dcajamax.ToString("#,##0.00"));
                        break;
                    case "USUARIOS":
                        objPreview.Preview.DrawText( 100, iRen, row[0].ToString());
                        objPreview.Preview.DrawText( 800, iRen, row[1].ToString());
                        objPreview.Preview.DrawText( 6900, iRen, row[3].ToString());
                        objPreview.Preview.DrawText( 9500, iRen, row[4].ToString());
                        objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VP_TOP_RIGHT;
                        // Drawn last because it is the only right-aligned value in this layout;
                        // the other columns are drawn while alignment is still left.
                        objPreview.Preview.DrawText( 6250, iRen, row[2].ToString());

                        break;
                    case "RUBROS":
                        objPreview.Preview.DrawText( 500, iRen, row[0].ToString ());
                        objPreview.Preview.DrawText(2000, iRen, row[1].ToString()  );
                        objPreview.Preview.DrawText(5000, iRen, row[2].ToString () );
                        break;
                    case "CLIENTES":
                        objPreview.Preview.DrawText( 100, iRen, row[0].ToString());
                        objPreview.Preview.DrawText( 800, iRen, row[1].ToString());
                        objPreview.Preview.DrawText( 2000, iRen, row[2].ToString());                       
                        objPreview.Preview.DrawText( 6250, iRen, row[3].ToString());
                        objPreview.Preview.DrawText( 6900, iRen, row[4].ToString());
                        objPreview.Preview.DrawText( 9500, iRen, row[5].ToString());
                        break;
                    // Every Table not listed above, UNIDADES included, prints code and
                    // description; only RUTAS adds a third, right-aligned column.
                    default:
                        objPreview.Preview.DrawText( 500, iRen, row[0].ToString());
                        objPreview.Preview.DrawText( 1500, iRen, row[1].ToString());
                        objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VP_TOP_RIGHT;
                        if (this.Table == "RUTAS")
                            objPreview.Preview.DrawText(9000, iRen, row[2].ToString());
                        break;
                }
                // Reset on every row because several cases switch alignment to right.
                objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VP_TOP_LEFT;
            }
            // Closes and exports the last page, which may hold fewer than 45 rows, or only the
            // header if the table is empty; iPages is then at least 1.
            objPreview.Preview.EndDoc();
            objPreview.Preview.ExportPage(this.AppPath + "\\TEMP\\" + myTime + "_" + iPages + ".emf", 1);
            objPreview.Preview.Action = VIEWPR32Lib.enumAction.PV_ACTION_NONE;

            // Second pass: a fresh document that only assembles the exported pages and stamps
            // their numbers.
            objPreview.Preview.StartDoc();
            objPreview.Preview.ForeColor = Color.Blue;
            objPreview.Preview.FontName = VIEWPR32Lib.enumFontName.PV_FONT_ARRIAL;
            objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VP_TOP_LEFT;
            objPreview.Preview.FontBold = false;
            
            objPreview.Preview.FontSize = 8;
            for (iPage =1 ; iPage <= iPages ; iPage++)
            {
                objPreview.Preview.ImportPage(this.AppPath + "\\TEMP\\" + myTime + "_" + iPage + ".emf");
                // Stamped at y 340, level with the Reporte line of the header; the second of three
                // pages reads Página  : 2 / 3.
                objPreview.Preview.DrawText(8500, 340, "Página  : " + iPage + " / " + iPages);
                // Each temporary file is deleted right after it is imported, so a print that
                // completes leaves none behind.
                System.IO.File.Delete(this.AppPath + "\\TEMP\\" + myTime + "_" + iPage + ".emf");
                // NewPage runs only between pages, so no blank page follows the last one.
                if (iPage < iPages)
                    objPreview.Preview.NewPage();

            }

            objPreview.Preview.EndDoc();
            objPreview.Preview.Action = VIEWPR32Lib.enumAction.PV_ACTION_NONE;
            // Opens the preview on page 1 and sets the window's page label to match.
            objPreview.Preview.CurrentPage = 1;
            objPreview.Preview.Preview();

            objPreview.NumberPage.Text = "Página: 1/" + iPages;
            Cursor.Current = Cursors.Default;

        }

        /// <summary>
        /// Draws the page header between SaveAttributes and RestoreAttributes, so its font and
        /// colour settings do not carry into the row drawing, and leaves iRen at 600 for the
        /// caller.
        /// </summary>
        internal void Encabezado(ReportView objPreview, ref short iRen )
        {
            objPreview.Preview.SaveAttributes();
            objPreview.Preview.ForeColor = Color.Blue;
            objPreview.Preview.FontName = VIEWPR32Lib.enumFontName.PV_FONT_ARRIAL;
            objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.VP_TOP_LEFT;
            objPreview.Preview.FontBold = false;
            
            objPreview.Preview.FontSize = 8;
            // Title lines start at y 100: company name and date at 100, report name at 340, and a
            // double rule at 550 and 590.
            iRen = 100;
            
            conexionDelfinEmpresas = "";
            DataBase database = new DataBase(this.AppPath, this.enterpriseNumber, conexionDelfinEmpresas);
            DbConnection conn = null;

            // A connection is opened on every page just to read the company name, and it is closed
            // before the layout continues.
            conn = database.CreateDBConnectionDelfin(this.AppPath, conexionDelfinEmpresas);
            conn.Open();
            DbDataReader drFilds = database.ExecuteReader("SELECT NOM_EMP FROM tblEmpresas WHERE NUM_EMP=" + this.enterpriseNumber + ";", conn);
            // If no company row matches enterpriseNumber, the Empresa line is left out.
            if (drFilds.HasRows)
            {
                drFilds.Read();
                objPreview.Preview.DrawText(0, iRen, "Empresa   :   " + drFilds.GetString(0));
            }
            drFilds.Close();

            conn.Close();
            objPreview.Preview.DrawText(0, (iRen + 240), "Reporte   :   " + this.Table);

            // The abbreviated month name follows the current culture.
            objPreview.Preview.DrawText(8500, iRen , "Fecha   :" + DateTime.Now.Date.ToString("dd/MMM/yyyy"));

            objPreview.Preview.DrawLine2(0, (iRen + 450), 10500, (iRen + 450));
            objPreview.Preview.DrawLine2(0, (iRen + 490), 10500, (iRen + 490));

            iRen = 600;
            switch (this.Table)
            {
                case "AGRUPACIONES DE PROVEEDORES":
                case "AGRUPACIONES DE CLIENTES":
                case "AGRUPACIONES DE ARTÍCULOS":
                    objPreview.Preview.DrawText(100, iRen , "Código");
                    objPreview.Preview.DrawText(800, iRen , "Descripción");
                    objPreview.Preview.DrawText(7000, iRen , "Grupo");
                    break;
                case "FORMAS DE PAGO":
                // Both "LISTA DE PRECIOS" and "LISTAS DE PRECIOS" are accepted here; the row
                // switch in ImprimeTabla uses "LISTAS DE PRECIOS".
                case "LISTA DE PRECIOS":
                case "LISTAS DE PRECIOS":
                case "SUCURSALES":
                case "ALMACENES":
                    objPreview.Preview.DrawText(100, iRen , "Código");
                    objPreview.Preview.DrawText(800, iRen , "Descripción");
                    if (this.Table == "ALMACENES")
                    {
                        objPreview.Preview.DrawText(4600, iRen , "Tipo");
                        objPreview.Preview.DrawText(7000, iRen , "Sucursal");
                    }
                    else
                        objPreview.Preview.DrawText( 7000, iRen , "Tipo");
                    break;
                case "CONCEPTOS":
                case "SERIES DE FACTURAS":
                    objPreview.Preview.DrawText(100, iRen , "Código");
                    objPreview.Preview.DrawText(800, iRen , "Descripción");
                    objPreview.Preview.DrawText(5000, iRen , "Tipo");
                    objPreview.Preview.DrawText(8200, iRen , "Folio");
                    if (this.Table == "CONCEPTOS")
                        objPreview.Preview.DrawText(9400, iRen , "Indentifica");
                    break;
                case "CONCEPTOS DE INGRESOS Y RETIROS":
                    objPreview.Preview.DrawText(100, iRen , "Código");
                    objPreview.Preview.DrawText(800, iRen , "Descripción");
                    objPreview.Preview.DrawText(8000, iRen , "Ingreso/Egreso");
                    break;
                case "FOLIOS GENERALES":
                    objPreview.Preview.DrawText(100, iRen , "Código");
                    objPreview.Preview.DrawText(800, iRen , "Descripción");
                    objPreview.Preview.DrawText(8000, iRen , "Folio");
                    break;
                case "MONEDAS":
                    objPreview.Preview.DrawText(100, iRen , "Código");
                    objPreview.Preview.DrawText(800, iRen , "Descripción");
                    objPreview.Preview.DrawText(8000, iRen , "Tipo de Cambio");
                    break;
                case "VENDEDORES":
                    objPreview.Preview.DrawText(100, iRen , "Código");
                    objPreview.Preview.DrawText(800, iRen , "Nombre");
                    objPreview.Preview.DrawText(6000, iRen , "Teléfono");
                    objPreview.Preview.DrawText(8000, iRen , "Ruta");
                    break;
                case "PROVEEDORES":
                    objPreview.Preview.DrawText(100, iRen , "Código");
                    objPreview.Preview.DrawText(800, iRen , "Nombre");
                    objPreview.Preview.DrawText(4800, iRen , "Teléfono");
                    objPreview.Preview.DrawText(6800, iRen , "Contacto");
                    break;
                case "CAJAS":
                    objPreview.Preview.DrawText(100, iRen , "Código");
                    objPreview.Preview.DrawText(1000, iRen , "Descripción");
                    objPreview.Preview.DrawText(5200, iRen , "Tipo");
                    objPreview.Preview.DrawText(6500, iRen , "Crédito");
                    objPreview.Preview.DrawText(7500, iRen , "Factura");
                    break;
                case "CIUDADES":
                case "ESTADOS":
                case "PAÍSES":
                    objPreview.Preview.DrawText(100, iRen , "Código");
                    objPreview.Preview.DrawText(1000, iRen , "Descripción");
                    objPreview.Preview.DrawText(6500, iRen , "Nomenclatura");
                    if (this.Table == "ESTADOS")
                        objPreview.Preview.DrawText(8500, iRen , "# Estado");
                    break;
                case "CAMIONES":
                    objPreview.Preview.DrawText(100, iRen , "Código");
                    objPreview.Preview.DrawText(1000, iRen , "Descripción");
                    objPreview.Preview.DrawText(4000, iRen , "Placas");
                    objPreview.Preview.DrawText(5100, iRen , "Responsable");
                    objPreview.Preview.DrawText(9500, iRen , "Carga Max.");
                    break;
                case "USUARIOS":
                    objPreview.Preview.DrawText(100, iRen , "Código");
                    objPreview.Preview.DrawText(800, iRen , "Nombre");
                    objPreview.Preview.DrawText(5600, iRen , "Max.Dscto.");
                    objPreview.Preview.DrawText(6900, iRen , "Tipo");
                    objPreview.Preview.DrawText(9500, iRen , "Estatus");
                    break;
                case "CLIENTES":
                    objPreview.Preview.DrawText(100, iRen , "Código");
                    objPreview.Preview.DrawText(800, iRen , "Nombre");
                    objPreview.Preview.DrawText(6250, iRen , "Calle");
                    objPreview.Preview.DrawText(6900, iRen , "Telefono");
                    objPreview.Preview.DrawText(9500, iRen , "RFC");
                    // Ruta is written last but sits at x 2000, between Nombre and Calle, matching
                    // the third field drawn for CLIENTES rows.
                    objPreview.Preview.DrawText(2000, iRen , "Ruta");
                    break;
                default:
                    objPreview.Preview.DrawText(500, iRen , "Código");
                    objPreview.Preview.DrawText(1500, iRen , "Descripción");
                    if (this.Table == "RUTAS")
                        objPreview.Preview.DrawText(8500, iRen , "% de Carga");
                    break;
            }
            objPreview.Preview.DrawLine2(0, (iRen + 170), 10500, (iRen + 170));
            objPreview.Preview.DrawLine2(0, (iRen + 190), 10500, (iRen + 190));
            objPreview.Preview.RestoreAttributes();
        }
    }
}
