/*
 * Provides the modal lookup dialogs that let the user pick a code from a database table, plus
 * small data holders for a seller, a payment, an order and a dish. Each Search subclass sets its
 * SQL text in Show, calls ExecuteSearch to run it through a new DataBase and bind the first result
 * table to the grid, then blocks on form.ShowDialog. Double-clicking a row or pressing Enter
 * stores that row's first column in PrincipalField and closes the form, so callers read
 * PrincipalField after Show returns; Esc closes without a pick. Toolbar buttons and Alt shortcuts
 * sort by a selected column, filter by the search box text, or rerun the query. Vendedor loads one
 * seller's name, vehicle and route when built with a code. Pago and Pedido grow their detail lists
 * through a + operator that returns an extended clone instead of changing the left operand.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.Common;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using MiteVo;

namespace Pacific
{
    /// <summary>
    /// Seller record; the full constructor fills Nombre, Vehiculo and Ruta from tblVendedores, and
    /// the remaining properties are only set by callers.
    /// </summary>
    public class Vendedor
    {
        /// <summary>
        /// Kept so the three Get methods can run their queries on the same open connection Cnx.
        /// </summary>
        DataBase DB;
        /// <summary>
        /// Opened in the constructor and left open in this field after the lookups finish.
        /// </summary>
        DbConnection Cnx;

        short companyId;
        String codigo;
        String vehiculo;
        String nombre;
        String direccion;
        String telefono;
        String ruta;
        Decimal comision;
        short tipo;
        String password;
        short estatus;
        String AppPath = "";
        internal String conexionDelfinEmpresas = "";

        public Vendedor()
        {
        }
        /// <summary>
        /// The connection must be open before GetNombre, GetVehiculo and GetRuta run, since each
        /// reads through Cnx; if no seller matches the code, those three fields stay null.
        /// </summary>
        public Vendedor(String codigoVendedor, string appPath, short companyId, string conexionBDEmpresas)
        {
            AppPath = appPath;
            this.companyId = companyId;
            codigo = codigoVendedor;
            conexionDelfinEmpresas = "";

            DB = new DataBase(AppPath, companyId, conexionDelfinEmpresas);
            Cnx = DB.CreateDBConnection();
            Cnx.Open();
            GetNombre();
            GetVehiculo();
            GetRuta();
        }

        public String Codigo
        {
            get { return codigo; }
            set { codigo = value; }
        }
        public String Vehiculo
        {
            get { return vehiculo; }
            set { vehiculo = value; }
        }
        public String Nombre
        {
            get { return nombre; }
            set { nombre= value; }
        }
        public String Direccion
        {
            get { return direccion; }
            set { direccion = value; }
        }
        public String Telefono
        {
            get { return telefono; }
            set { telefono = value; }
        }
        public String Ruta
        {
            get { return ruta; }
            set { ruta = value; }
        }
        public Decimal Comision
        {
            get { return comision; }
            set { comision = value; }
        }
        public short Tipo
        {
            get { return tipo; }
            set { tipo = value; }
        }
        public String Password
        {
            get { return password; }
            set { password = value; }
        }
        public short Estatus
        {
            get { return estatus; }
            set { estatus = value; }
        }

        /// <summary>
        /// Reads only the first matching row; an empty result leaves nombre unchanged.
        /// </summary>
        void GetNombre()
        {
            // EscapeSql doubles quotes so a code such as A'1 becomes 'A''1' in the query text.
            DbDataReader dr=DB.ExecuteReader("SELECT NOM_VEN FROM tblVendedores WHERE COD_VEN='"+Search.EscapeSql(codigo)+"'",Cnx);
            if (dr.HasRows)
            {
                dr.Read();
                nombre = dr["NOM_VEN"].ToString();
            }
            
        }
        /// <summary>
        /// Same single-row pattern as GetNombre, reading NUM_CAM into vehiculo.
        /// </summary>
        void GetVehiculo()
        {
            DbDataReader dr = DB.ExecuteReader("SELECT NUM_CAM FROM tblVendedores WHERE COD_VEN='" + Search.EscapeSql(codigo) + "'", Cnx);
            if (dr.HasRows)
            {
                dr.Read();
                vehiculo = dr["NUM_CAM"].ToString();
            }
            
        }
        /// <summary>
        /// Same single-row pattern, reading COD_RUTA into ruta.
        /// </summary>
        void GetRuta()
        {
            DbDataReader dr = DB.ExecuteReader("SELECT COD_RUTA FROM tblVendedores WHERE COD_VEN='" + Search.EscapeSql(codigo) + "'", Cnx);
            if (dr.HasRows)
            {
                dr.Read();
                ruta = dr["COD_RUTA"].ToString();
            }
            
        }
    }

    /// <summary>
    /// Route lookup; Sql lists code and description, while SqlTable also carries POR_CAR as
    /// Porcentaje_Carga.
    /// </summary>
    public class SearchRutas : SearchTable
    {
        public SearchRutas(string appPath, short companyId, string conexionBDEmpresas)
            : base(appPath, companyId, conexionBDEmpresas)
        {
        }

        /// <summary>
        /// The members must be set before ExecuteSearch, which reads Sql, and ShowDialog blocks
        /// until the user picks or exits.
        /// </summary>
        public override void Show()
        {
            this.Sql = "SELECT COD_RUTA AS Código, DES_RUTA AS Descripción FROM tblRutas ORDER BY COD_RUTA;";
            this.SqlTable = "SELECT COD_RUTA AS Código, DES_RUTA AS Descripción, POR_CAR AS Porcentaje_Carga FROM tblRutas ORDER BY COD_RUTA;";
            this.Table = "RUTAS";

            this.ExecuteSearch();
            form.ShowDialog();
        }
    }

    /// <summary>
    /// Customer-group lookup over tblAgrupacionCte, using the same query for Sql and SqlTable.
    /// </summary>
    public class SearchGruposClientes : SearchTable
    {
        public SearchGruposClientes(string appPath, short companyId, string conexionBDEmpresas) : base(appPath, companyId, conexionBDEmpresas)
        {
        }

        public override void Show()
        {
            this.Sql = "SELECT COD_GPO AS Código, DES_GPO AS Descripción FROM tblAgrupacionCte ORDER BY COD_GPO;";
            this.SqlTable = this.Sql;
            this.Table = "GRUPOS DE CLIENTES";

            this.ExecuteSearch();
            form.ShowDialog();
        }
    }

    /// <summary>
    /// Visit-report lookup; Sql and SqlTable hold the same query text.
    /// </summary>
    public class SearchReporteVisitas : SearchTable
    {
        public SearchReporteVisitas(string appPath, short companyId, string conexionBDEmpresas)
            : base(appPath, companyId, conexionBDEmpresas)
        {
        }

        public override void Show()
        {
            this.Sql = "SELECT COD_REP AS Código, DES_REP AS Descripción FROM tblRepVisitas ORDER BY COD_REP;";
            this.SqlTable = "SELECT COD_REP AS Código, DES_REP AS Descripción FROM tblRepVisitas ORDER BY COD_REP;";
            this.Table = "REPORTE DE VISITAS";

            this.ExecuteSearch();
            form.ShowDialog();
        }
    }

    /// <summary>
    /// Warehouse-document lookup over tblGralAlmacen that shows a movement's status description,
    /// leaves out CON_CEP 'NVEN' and limits FEC_MOV to the range in FechaIni and FechaFin.
    /// </summary>
    public class SearchDocumentoAlmacen : SearchDocumentos
    {
        public SearchDocumentoAlmacen(string appPath, short companyId, string conexionBDEmpresas)
            : base(appPath, companyId, conexionBDEmpresas)
        {
        }

        /// <summary>
        /// The date range is read when Show runs, so FechaIni and FechaFin must be set before it is
        /// called.
        /// </summary>
        public override void Show()
        {
            conexionDelfinEmpresas = "";
            DataBase DB = new DataBase(AppPath, companyId, conexionDelfinEmpresas);
            
            DateTime FIni = FechaIni.Value;
            DateTime FFin = FechaFin.Value;

            // The provider number picks how Formatos.GenerarFecha writes a date literal, so the
            // BETWEEN bounds match the database's date syntax.
            byte Provider = Convert.ToByte(DB.ProviderNumber);

                // The statement ends at BETWEEN. SqlFecha supplies "date AND date" and SqlOrder
                // closes the parenthesis and supplies the ORDER BY, joined in that order.
                Sql = "SELECT REF_MOV,FOL_GRL,FEC_MOV,COD_ALM,ALM_REF,COD_CON,DES_STS FROM tblGralAlmacen " +
                      " INNER JOIN tblStatMovim ON tblGralAlmacen.COD_STS=tblStatMovim.COD_STS" +

                      " WHERE (CON_CEP<>'NVEN' AND FEC_MOV BETWEEN ";


            SqlFecha = Formatos.GenerarFecha(FIni,Provider) + " AND " + Formatos.GenerarFecha(FFin,Provider);
            SqlOrder = ") ORDER BY FEC_MOV,REF_MOV;";

            ExecuteSearch();
            form.ShowDialog();

        }

    }

    /// <summary>
    /// Base of the plain lookup dialogs: the constructor builds the form, grid and toolbar and
    /// wires every event, and subclasses only supply Sql and call ExecuteSearch and ShowDialog from
    /// Show.
    /// </summary>
    public abstract class Search
    {
        internal short companyId;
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
        /// Holds the first-column value of the row picked last; it stays "" (or its previous value)
        /// if the dialog is closed with Esc or the grid is empty.
        /// </summary>
        String principalField="";
        internal String AppPath = "";
        internal String conexionDelfinEmpresas = "";
        /// <summary>
        /// Query run by both ExecuteSearch overloads; the filter overload reruns it and filters in
        /// memory rather than changing it.
        /// </summary>
        internal String Sql = "";
        /// <summary>
        /// Builds a fixed-size, centred dialog; KeyPreview lets form_KeyDown see shortcut keys
        /// before the focused control does.
        /// </summary>
        public Search(string appPath, short companyId, string conexionBDEmpresas)
        {
            AppPath = appPath;
            this.companyId = companyId;
            conexionDelfinEmpresas = "";

            form = new Form();
            form.Size = new Size(530, 410);
            form.FormBorderStyle = FormBorderStyle.FixedSingle;
            form.MaximizeBox = false;
            form.MinimizeBox = false;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.Text = "Búsquedas";
            form.KeyPreview = true;
            form.ShowIcon = false;
            
            form.KeyDown += new KeyEventHandler(form_KeyDown);


            dataGrid = new DataGridView();
            dataGrid.Size = new Size(505, 270);
            dataGrid.Location = new Point(10, 10);
            dataGrid.AllowUserToAddRows = false;
            dataGrid.AllowUserToDeleteRows = false;
            dataGrid.MultiSelect = false;
            // The grid is read-only and single-select, so a pick always means one row.
            dataGrid.ReadOnly = true;

            dataGrid.DoubleClick += new EventHandler(dataGrid_DoubleClick);
            dataGrid.ColumnHeaderMouseClick += new DataGridViewCellMouseEventHandler(dataGrid_ColumnHeaderMouseClick);
            dataGrid.CellClick += new DataGridViewCellEventHandler(dataGrid_CellClick);
            dataGrid.KeyPress += new KeyPressEventHandler(dataGrid_KeyPress);
            dataGrid.KeyDown += new KeyEventHandler(dataGrid_KeyDown);

            form.Controls.Add(dataGrid);

            FunctionOrder = new ToolStripButton();
            FunctionOrder.AutoSize = false;
            FunctionOrder.ImageScaling = ToolStripItemImageScaling.None;
            FunctionOrder.ImageTransparentColor = System.Drawing.Color.Magenta;
            FunctionOrder.Name = "FunctionOrder";
            FunctionOrder.Size = new Size(50, 57);
            FunctionOrder.Text = "Alt+O";
            FunctionOrder.ToolTipText = "Ordenar";
            FunctionOrder.Image = Pacific.Resources.Resource1.A_Z.ToBitmap();
            FunctionOrder.TextImageRelation = TextImageRelation.ImageAboveText;

            FunctionFilter = new ToolStripButton();
            FunctionFilter.AutoSize = false;
            FunctionFilter.ImageScaling = ToolStripItemImageScaling.None;
            FunctionFilter.ImageTransparentColor = System.Drawing.Color.Magenta;
            FunctionFilter.Name = "FunctionFilter";
            FunctionFilter.Size = new Size(50, 57);
            FunctionFilter.Text = "Alt+F";
            FunctionFilter.ToolTipText = "Filtrar";
            FunctionFilter.Image = Pacific.Resources.Resource1.filter.ToBitmap();
            FunctionFilter.TextImageRelation = TextImageRelation.ImageAboveText;

            FunctionSearch = new ToolStripTextBox();
            FunctionSearch.AutoSize = false;
            FunctionSearch.ImageScaling = ToolStripItemImageScaling.None;
            FunctionSearch.ImageTransparentColor = System.Drawing.Color.Magenta;
            FunctionSearch.Name = "FunctionSearch";
            FunctionSearch.Size = new Size(100, 57);
            // Mono lays tool strip items out at their text's width, so the minimum width keeps the
            // empty search box usable.
            FunctionSearch.TextBox.MinimumSize = new Size(100, 0); // Mono lays tool strip items out at their text's width
            FunctionSearch.Text = "";
            FunctionSearch.ToolTipText = "Buscar";
            FunctionSearch.TextImageRelation = TextImageRelation.ImageAboveText;
            FunctionSearch.KeyPress+=new KeyPressEventHandler(FunctionSearch_KeyPress);

            FunctionRefresh = new ToolStripButton();
            FunctionRefresh.AutoSize = false;
            FunctionRefresh.ImageScaling = ToolStripItemImageScaling.None;
            FunctionRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            FunctionRefresh.Name = "FunctionRefresh";
            FunctionRefresh.Size = new Size(50, 57);
            FunctionRefresh.Text = "Alt+R";
            FunctionRefresh.ToolTipText = "Actualizar";
            FunctionRefresh.Image = Pacific.Resources.Resource1.refresh.ToBitmap();
            FunctionRefresh.TextImageRelation = TextImageRelation.ImageAboveText;

            FunctionHelp = new ToolStripButton();
            FunctionHelp.AutoSize = false;
            FunctionHelp.ImageScaling = ToolStripItemImageScaling.None;
            FunctionHelp.ImageTransparentColor = System.Drawing.Color.Magenta;
            FunctionHelp.Name = "FunctionHelp";
            FunctionHelp.Size = new Size(50, 57);
            FunctionHelp.Text = "F1";
            FunctionHelp.ToolTipText = "Ayuda";
            FunctionHelp.Image = Pacific.Resources.Resource1.Help.ToBitmap();
            FunctionHelp.TextImageRelation = TextImageRelation.ImageAboveText;

            FunctionEscape = new ToolStripButton();
            FunctionEscape.AutoSize = false;
            FunctionEscape.ImageScaling = ToolStripItemImageScaling.None;
            FunctionEscape.ImageTransparentColor = System.Drawing.Color.Magenta;
            FunctionEscape.Name = "FunctionEscape";
            FunctionEscape.Size = new Size(50, 57);
            FunctionEscape.Text = "Esc";
            FunctionEscape.ToolTipText = "Salir";
            FunctionEscape.Image = Pacific.Resources.Resource1.Exit.ToBitmap();
            FunctionEscape.TextImageRelation = TextImageRelation.ImageAboveText;

            FunctionsBar = new ToolStrip();
            FunctionsBar.Location = new Point(100, 300);
            FunctionsBar.Dock = DockStyle.None;
            FunctionsBar.GripStyle = ToolStripGripStyle.Hidden;

            // FunctionsBar_ItemClicked tells items apart by Name, so each Name set above must
            // match a case in that switch.
            ToolStripItemCollection col = FunctionsBar.Items;
            col.AddRange(new ToolStripItem[]{FunctionOrder,FunctionFilter,FunctionSearch,FunctionRefresh,FunctionHelp,FunctionEscape});
            FunctionsBar.ItemClicked += FunctionsBar_ItemClicked;

            form.Controls.Add(FunctionsBar);
            
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null is returned as null.
        /// </summary>
        internal static String EscapeSql(String value)
        {
            if (value == null) return value;
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Enter moves to the next column in the same row and wraps, e.g. with 3 columns from
        /// column 2: (2+1) % 3 = 0; an empty grid is ignored.
        /// </summary>
        void dataGrid_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                if (dataGrid.Rows.Count <= 0) return;
                DataGridViewCell  c = dataGrid.CurrentCell;
                int col = c.ColumnIndex;

                col = (col + 1) % dataGrid.Columns.Count;
                
                c = dataGrid.CurrentRow.Cells[col];
                dataGrid.CurrentCell = c;

                e.Handled = true;
            }
        }

        /// <summary>
        /// Blocks the apostrophe in the search box, which keeps quotes out of the filter text that
        /// ExecuteSearch(field, value) builds.
        /// </summary>
        void FunctionSearch_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == Convert.ToChar("'"))
            {
                e.Handled = true;
                return;
            }
            e.Handled = false;
        }

        /// <summary>
        /// Enter in the grid is treated like a double-click, which picks the current row and closes
        /// the form.
        /// </summary>
        void dataGrid_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == Convert.ToChar(Keys.Return))
            {
                dataGrid_DoubleClick(dataGrid, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Clicks on the header row (RowIndex -1) are left to the header handler; a data-cell click
        /// switches back to whole-row selection.
        /// </summary>
        void dataGrid_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex == -1)
            {
                return;
            }
            dataGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        }

        /// <summary>
        /// Every column is set to programmatic sort before the grid switches to ColumnHeaderSelect,
        /// because WinForms refuses that mode while any column sorts automatically; exceptions from
        /// deselecting columns are swallowed.
        /// </summary>
        void dataGrid_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            foreach (DataGridViewColumn column in dataGrid.Columns)
            {
                column.SortMode = DataGridViewColumnSortMode.Programmatic;
                try
                {
                    if (column.Index != e.ColumnIndex)
                    {
                        column.Selected = false;
                    }
                }
                catch { }
            }
            dataGrid.SelectionMode = DataGridViewSelectionMode.ColumnHeaderSelect;
            // Marks the clicked column so that the Order action, which sorts by
            // SelectedColumns[0], and the Filter action have a column to use.
            dataGrid.Columns[e.ColumnIndex].Selected = true;
        }

        /// <summary>
        /// Routes Esc and the Alt+O, Alt+F and Alt+R shortcuts to the toolbar handler, which reads
        /// only e.ClickedItem, so the sender passed does not matter; F1 does nothing.
        /// </summary>
        void form_KeyDown(object sender, KeyEventArgs e)
        {
            ToolStripItemClickedEventArgs FunctionEscapeArgs = new ToolStripItemClickedEventArgs(this.FunctionEscape);
            ToolStripItemClickedEventArgs FunctionOrderArgs = new ToolStripItemClickedEventArgs(this.FunctionOrder);
            ToolStripItemClickedEventArgs FunctionFilterArgs = new ToolStripItemClickedEventArgs(this.FunctionFilter);
            ToolStripItemClickedEventArgs FunctionRefreshArgs = new ToolStripItemClickedEventArgs(this.FunctionRefresh);

            switch (e.KeyCode)
            {
                case Keys.Escape:
                    FunctionsBar_ItemClicked(FunctionsBar, FunctionEscapeArgs);
                    break;                
                case Keys.F1:
                    break;
            }

            if (e.Alt && e.KeyCode == Keys.O)
            {
                FunctionsBar_ItemClicked(FunctionsBar, FunctionOrderArgs);
            }
            if (e.Alt && e.KeyCode == Keys.F)
            {
                FunctionsBar_ItemClicked(FunctionsBar, FunctionFilterArgs);
            }
            if (e.Alt && e.KeyCode == Keys.R)
            {
                FunctionsBar_ItemClicked(FunctionRefresh, FunctionRefreshArgs);
            }
        }

        /// <summary>
        /// Closes the form even when the grid is empty, in which case PrincipalField keeps its
        /// previous value.
        /// </summary>
        void dataGrid_DoubleClick(object sender, EventArgs e)
        {
            if (dataGrid.Rows.Count > 0)
            {
                // Column 0 is taken as the key, so each subclass's query must list its code column
                // first.
                principalField = dataGrid[0, dataGrid.CurrentCell.RowIndex].Value.ToString();
            }
            form.Close();
        }

        public String PrincipalField
        {
            get { return principalField; }
        }

        /// <summary>
        /// Dispatches on the clicked item's Name; Search and Help are no-ops.
        /// </summary>
        void FunctionsBar_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            ToolStripItem item = e.ClickedItem;
            switch (item.Name)
            {
                case "FunctionOrder":
                    if (dataGrid.SelectedColumns.Count > 0)
                    {
                        // Sorting needs a selected column, which only a header click creates;
                        // without one Order does nothing.
                        dataGrid.Sort(dataGrid.SelectedColumns[0], System.ComponentModel.ListSortDirection.Ascending);
                    }
                    break;
                case "FunctionFilter":
                    // Filter needs both search text and a selected cell; the column of the first
                    // selected cell is filtered.
                    if (FunctionSearch.Text.Length > 0)
                    {
                        if (dataGrid.SelectedCells.Count > 0)
                        {
                            // Header text is used as the filter's column name; it matches when the
                            // grid's columns were generated from the table, so aliases like Código
                            // work directly.
                            String field = dataGrid.SelectedCells[0].OwningColumn.HeaderText;
                            
                            ExecuteSearch(field, FunctionSearch.Text);
                        }
                    }
                    break;
                case "FunctionSearch":
                    break;
                case "FunctionRefresh":
                    // Reruns Sql and rebinds the raw table, which drops any filter that was
                    // active.
                    ExecuteSearch();
                    break;
                case "FunctionHelp":
                    break;                    
                case "FunctionEscape":
                    form.Close();
                    break;
            }
        }
        /// <summary>
        /// Overridden by subclasses that take no argument; the base version shows nothing.
        /// </summary>
        public virtual void Show()
        {
        }

        /// <summary>
        /// Overridden by subclasses that need one key, such as a warehouse or route code.
        /// </summary>
        public virtual void Show(String parametro){}

        /// <summary>
        /// Each call makes a new DataBase, fills a DataSet from Sql and binds the first table
        /// directly to the grid.
        /// </summary>
        internal void ExecuteSearch()
        {
            DataBase c = new DataBase(AppPath,companyId,conexionDelfinEmpresas);
            DataSet dataSet = c.FillDataset(Sql);
            dataGrid.DataSource = dataSet.Tables[0];
        }

        /// <summary>
        /// Reruns Sql and filters in memory through a BindingSource; e.g. field Nombre and value
        /// ana give the expression Nombre LIKE '%ana%', so any row whose Nombre contains ana stays.
        /// </summary>
        internal void ExecuteSearch(String field,String value)
        {
            DataBase c = new DataBase(AppPath, companyId, conexionDelfinEmpresas);
            DataSet dataSet = c.FillDataset(Sql);

            BindingSource bigTableBindingSource = new BindingSource();
            bigTableBindingSource.DataSource = dataSet.Tables[0];
            bigTableBindingSource.Filter = field + " LIKE '%" + EscapeSql(value) + "%'";
            dataGrid.DataSource =  bigTableBindingSource;
        }
        
    }

    /// <summary>
    /// Article lookup for one warehouse that shows each article with its stock there; only articles
    /// with a stock row for that warehouse appear, due to the inner join.
    /// </summary>
    public class SearchArticulos : Search
    {
        /// <summary>
        /// Optional description filter; when set before Show, only articles whose DES1_ART contains
        /// it are listed.
        /// </summary>
        String like="";
        public SearchArticulos(string appPath, short companyId, string conexionBDEmpresas)
            : base(appPath, companyId, conexionBDEmpresas)
        {
        }

        /// <summary>
        /// Both branches leave out the same list of article codes and differ only in the extra
        /// DES1_ART LIKE condition.
        /// </summary>
        public override void Show(String codigoAlmacen)
        {
            if (like.Length > 0)
            {
                Sql = "SELECT (tblCatArticulos.COD1_ART) AS Codigo_1, (tblCatArticulos.DES1_ART) AS Descripcion_1, (tblCatArticulos.DES2_ART) AS Descripcion_2, (tblExiPorAlmacen.EXI_ALM) AS Existencia" +
                      " FROM tblCatArticulos INNER JOIN tblExiPorAlmacen ON tblCatArticulos.COD1_ART=tblExiPorAlmacen.COD1_ART" +

                      " WHERE tblExiPorAlmacen.COD_ALM='" + EscapeSql(codigoAlmacen) + "'"+
                      " AND (tblCatArticulos.COD1_ART NOT IN ('VTADIA','DEPURADO','PSECOMISION','PS_CFDI33_GLOBAL_SAT','PS_PEDIDO_CARGO_SERV','PS_CFDI_PUBLICOG_SAT'))" +
                      " AND DES1_ART LIKE '%" + EscapeSql(like) + "%'" +

                      " ORDER BY tblCatArticulos.COD1_ART";
            }
            else
            {
                Sql = "SELECT (tblCatArticulos.COD1_ART) AS Codigo_1, (tblCatArticulos.DES1_ART) AS Descripcion_1, (tblCatArticulos.DES2_ART) AS Descripcion_2, (tblExiPorAlmacen.EXI_ALM) AS Existencia" +
                      " FROM tblCatArticulos INNER JOIN tblExiPorAlmacen ON tblCatArticulos.COD1_ART=tblExiPorAlmacen.COD1_ART" +

                      " WHERE tblExiPorAlmacen.COD_ALM='" + EscapeSql(codigoAlmacen) + "'" +
                      " AND (tblCatArticulos.COD1_ART NOT IN ('VTADIA','DEPURADO','PSECOMISION','PS_CFDI33_GLOBAL_SAT','PS_PEDIDO_CARGO_SERV','PS_CFDI_PUBLICOG_SAT'))" +
                     
                      " ORDER BY tblCatArticulos.COD1_ART";
            }
            
            // Sql must be set by one of the branches above before it runs.
            ExecuteSearch();
            form.ShowDialog();
        }
        public String Like
        {
            get { return like; }
            set { like = value; }
        }
    }

    /// <summary>
    /// Payment for one customer with its list of payment details.
    /// </summary>
    public class Pago
    {
        internal String nombreCliente="";
        internal String codigoCliente="";
        internal String folio="";
        internal DetallesPago detalles = new DetallesPago();
        internal decimal total = 0;
        /// <summary>
        /// Copied by Clone alongside the other fields.
        /// </summary>
        String referencia = "";

        public String NombreCliente
        {
            get { return nombreCliente; }
            set { nombreCliente = value; }
        }
        public String CodigoCliente
        {
            get { return codigoCliente; }
            set { codigoCliente = value; }
        }
        public String Folio
        {
            get { return folio; }
            set { folio = value; }
        }
        public Decimal Total
        {
            get { return total; }
            set { total = value; }
        }
        public DetallesPago Detalles
        {
            get { return detalles; }
        }
        public String Referencia
        {
            get { return referencia; }
            set { referencia = value; }
        }

        /// <summary>
        /// Leaves the left operand as it was and returns a clone with the detail written at index
        /// Count, one past the last existing one; use as pago = pago + detalle.
        /// </summary>
        public static Pago operator +(Pago pago, DetallePago detalle)
        {
            Pago p=pago.Clone();
            
            p.detalles[p.detalles.Count] = detalle;

            return p;
        }

        /// <summary>
        /// Copies the header fields into a new Pago, then copies each detail into its new
        /// DetallesPago by index from 0 to Count - 1.
        /// </summary>
        public Pago Clone()
        {
            Pago p = new Pago();
            
            p.codigoCliente = codigoCliente;
            p.nombreCliente = nombreCliente;
            p.referencia = referencia;
            p.folio = folio;
            p.total = total;

            for(short i=0;i<detalles.Count;i++)
            {
                p.detalles[i] = detalles[i];
            }

            return p;
           
        }
        /// <summary>
        /// Gives the customer name, folio and total on one line, then the details, each followed by
        /// a newline.
        /// </summary>
        public override string ToString()
        {
            String intro = "\n";
            return nombreCliente.ToString() + " " + folio.ToString() + " " + total.ToString()+intro + detalles.ToString()+intro; 
        }
    }

    /// <summary>
    /// Concept lookup that joins concepts to their type description and leaves out TIP_MOV 'FACT';
    /// only SqlTable includes IDE_CON.
    /// </summary>
    public class SearchConceptos : SearchTable
    {
        public SearchConceptos(string appPath, short companyId, string conexionBDEmpresas)
            : base(appPath, companyId, conexionBDEmpresas)
        {
        }

        public override void Show()
        {
            //Se agrega campo IDE_CON para identificar si el movimiento es INTER
            Sql = "SELECT COD_CON AS Código, DES_CON AS Descripción, DES_TIP AS Tipo, FOL_CON AS Folio" +
                  " FROM tblTipoConcepto INNER JOIN tblConceptos ON tblTipoConcepto.COD_TIP=tblConceptos.TIP_MOV" +
                  " WHERE TIP_MOV<>'FACT' ORDER BY DES_TIP,COD_CON;";

            SqlTable = "SELECT COD_CON AS Código, DES_CON AS Descripción, DES_TIP AS Tipo, FOL_CON AS Folio, IDE_CON AS Indentifica" +
                       " FROM tblTipoConcepto INNER JOIN tblConceptos ON tblTipoConcepto.COD_TIP=tblConceptos.TIP_MOV" +
                       " WHERE TIP_MOV<>'FACT' ORDER BY DES_TIP,COD_CON;";

            Table = "CONCEPTOS";
            ExecuteSearch();
            form.ShowDialog();
        }
    }

    /// <summary>
    /// Customer lookup that always leaves out COD_CLI 'PUBLIC'.
    /// </summary>
    public class SearchClientes : Search
    {
        public SearchClientes(string appPath, short companyId, string conexionBDEmpresas)
            : base(appPath, companyId, conexionBDEmpresas)
        {
        }

        /// <summary>
        /// Lists every customer but PUBLIC, without route data.
        /// </summary>
        public override void Show()
        {
            Sql = "SELECT COD_CLI AS Codigo, NOM_CLI AS Nombre, CALL_NUM AS Calle,TEL1_CLI AS Telefono, RFC_CLI RFC FROM tblCatClientes WHERE COD_CLI<>'PUBLIC' ORDER BY COD_CLI";
            ExecuteSearch();
            form.ShowDialog();
        }

        /// <summary>
        /// Limits the list to one route; the inner join with tblRutas also adds the route
        /// description as the third column.
        /// </summary>
        public override void Show(String codigoRuta)
        {
             Sql = "SELECT COD_CLI AS Codigo, NOM_CLI AS Nombre, tblRutas.DES_RUTA AS Ruta, CALL_NUM AS Calle,TEL1_CLI AS Telefono, RFC_CLI RFC FROM tblCatClientes" +
             " INNER JOIN tblRutas ON tblCatClientes.COD_RUTA=tblRutas.COD_RUTA" +
             " WHERE COD_CLI<>'PUBLIC' AND tblRutas.COD_RUTA='" + EscapeSql(codigoRuta) + "' ORDER BY COD_CLI";

             ExecuteSearch();
            form.ShowDialog();
        }
        
    }

    /// <summary>
    /// Plain holder for an article code, unit code, image value and description, with no logic.
    /// </summary>
    public class Platillo
    {
        private String codigo1Articulo;
        private String codigoUnidad;
        private String imagen;
        private String descripcion1Articulo;

        public String Codigo1Articulo
        {
            get { return codigo1Articulo; }
            set { codigo1Articulo = value; }
        }
        public String CodigoUnidad
        {
            get { return codigoUnidad; }
            set { codigoUnidad = value; }
        }
        public String Imagen
        {
            get { return imagen; }
            set { imagen = value; }
        }
        public String Descripcion1Articulo
        {
            get { return descripcion1Articulo; }
            set { descripcion1Articulo = value; }
        }
    }

    /// <summary>
    /// Order built on Movimiento, whose fields it copies when cloning.
    /// </summary>
    public class Pedido : Movimiento
    {
        /// <summary>
        /// Leaves the left operand as it was and returns a clone with the detail written at index
        /// Count, so usage is pedido = pedido + detalle.
        /// </summary>
        public static Pedido operator +(Pedido pedido, Detalle detalle)
        {
            Pedido p = pedido.Clone();

            p.detalles[p.detalles.Count] = detalle;

            return p;
        }

        /// <summary>
        /// Copies client, folio and total into a new Pedido, then copies each detail by index from
        /// 0 to Count - 1.
        /// </summary>
        public Pedido Clone()
        {
            Pedido p = new Pedido();

            p.codigoCliente = codigoCliente;
            p.nombreCliente = nombreCliente;
            p.folio = folio;
            p.total = total;

            for (short i = 0; i < detalles.Count; i++)
            {
                p.detalles[i] = detalles[i];
            }

            return p;

        }
        /// <summary>
        /// Same layout as Pago.ToString: name, folio and total on one line, then the details.
        /// </summary>
        public override string ToString()
        {
            String intro = "\n";
            return nombreCliente.ToString() + " " + folio.ToString() + " " + total.ToString() + intro + detalles.ToString() + intro;
        }
    }
}
