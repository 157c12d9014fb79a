/*
 * Shows an article picker. The caller passes a SELECT statement and an open connection. The Load
 * handler fills the grid, and it can first remove the articles of a configured group. The user can
 * narrow the list with a LIKE search or redisplay the loaded list. Choosing a row by double-click
 * or Enter stores its first-column value in idSeleccionado and closes the form; Escape, the exit
 * button or any other close leaves idSeleccionado empty. CellClick records the clicked column's
 * name in nombre, and that name decides whether the search matches the code or the description.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;


namespace EllaZo
{
    public class FrmBusqueda : Form
    {
        /// <summary>
        /// InitializeComponent never assigns this field, so Dispose skips it while it stays null.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox gpbBusqueda;
        private System.Windows.Forms.TextBox txtFiltro;
        private System.Windows.Forms.Button btnSalir;
        private System.Windows.Forms.Button btnFiltrar;
        private System.Windows.Forms.Button btnActualizar;
        private System.Windows.Forms.DataGridView dgvBusqueda;
        private String sentencia;
        /// <summary>
        /// Holds the list built in Load; Actualizar and an empty filter both redisplay it without
        /// querying again.
        /// </summary>
        private DataTable tablaDeDatos;
        private DataTable tablasDeDatos2;
        private DataTable tabla;
        /// <summary>
        /// Holds the name of the last clicked or Enter-selected grid column. btnFiltrar searches
        /// COD1_ART only when this equals "Código" and searches DES1_ART otherwise, including while
        /// it is still null.
        /// </summary>
        internal String nombre;
        internal String id;
        internal String codigota;
        internal String activo;
        /// <summary>
        /// Set true only when a row is chosen; FrmBusqueda_FormClosed relies on it to clear
        /// idSeleccionado for every other way of closing.
        /// </summary>
        internal bool bandera;
        private System.Data.Common.DbConnection conexion;
        /// <summary>
        /// The caller reads this result after the form closes; an empty string means no selection.
        /// </summary>
        public String idSeleccionado = "";

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmBusqueda));
            this.gpbBusqueda = new System.Windows.Forms.GroupBox();
            this.txtFiltro = new System.Windows.Forms.TextBox();
            this.btnSalir = new System.Windows.Forms.Button();
            this.btnFiltrar = new System.Windows.Forms.Button();
            this.btnActualizar = new System.Windows.Forms.Button();
            this.dgvBusqueda = new System.Windows.Forms.DataGridView();
            this.gpbBusqueda.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvBusqueda)).BeginInit();
            this.SuspendLayout();
            // 
            // gpbBusqueda
            // 
            this.gpbBusqueda.BackColor = System.Drawing.Color.Transparent;
            this.gpbBusqueda.Controls.Add(this.txtFiltro);
            this.gpbBusqueda.Controls.Add(this.btnSalir);
            this.gpbBusqueda.Controls.Add(this.btnFiltrar);
            this.gpbBusqueda.Controls.Add(this.btnActualizar);
            this.gpbBusqueda.Font = new System.Drawing.Font("Calibri", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.gpbBusqueda.Location = new System.Drawing.Point(12, 12);
            this.gpbBusqueda.Name = "gpbBusqueda";
            this.gpbBusqueda.Size = new System.Drawing.Size(623, 109);
            this.gpbBusqueda.TabIndex = 11;
            this.gpbBusqueda.TabStop = false;
            // 
            // txtFiltro
            // 
            this.txtFiltro.Font = new System.Drawing.Font("Calibri", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtFiltro.Location = new System.Drawing.Point(15, 28);
            this.txtFiltro.Name = "txtFiltro";
            this.txtFiltro.Size = new System.Drawing.Size(207, 27);
            this.txtFiltro.TabIndex = 5;
            // 
            // btnSalir
            // 
            this.btnSalir.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnSalir.Font = new System.Drawing.Font("Calibri", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnSalir.Image = ((System.Drawing.Image)(resources.GetObject("btnSalir.Image")));
            this.btnSalir.Location = new System.Drawing.Point(503, 19);
            this.btnSalir.Name = "btnSalir";
            this.btnSalir.Size = new System.Drawing.Size(93, 82);
            this.btnSalir.TabIndex = 4;
            this.btnSalir.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnSalir.UseVisualStyleBackColor = true;
            this.btnSalir.Click += new System.EventHandler(this.btnSalir_Click);
            // 
            // btnFiltrar
            // 
            this.btnFiltrar.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnFiltrar.Font = new System.Drawing.Font("Calibri", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnFiltrar.Image = ((System.Drawing.Image)(resources.GetObject("btnFiltrar.Image")));
            this.btnFiltrar.Location = new System.Drawing.Point(263, 19);
            this.btnFiltrar.Name = "btnFiltrar";
            this.btnFiltrar.Size = new System.Drawing.Size(93, 82);
            this.btnFiltrar.TabIndex = 2;
            this.btnFiltrar.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnFiltrar.UseVisualStyleBackColor = true;
            this.btnFiltrar.Click += new System.EventHandler(this.btnFiltrar_Click);
            // 
            // btnActualizar
            // 
            this.btnActualizar.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnActualizar.Font = new System.Drawing.Font("Calibri", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnActualizar.Image = ((System.Drawing.Image)(resources.GetObject("btnActualizar.Image")));
            this.btnActualizar.Location = new System.Drawing.Point(384, 19);
            this.btnActualizar.Name = "btnActualizar";
            this.btnActualizar.Size = new System.Drawing.Size(93, 82);
            this.btnActualizar.TabIndex = 3;
            this.btnActualizar.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnActualizar.UseVisualStyleBackColor = true;
            this.btnActualizar.Click += new System.EventHandler(this.btnActualizar_Click);
            // 
            // dgvBusqueda
            // 
            this.dgvBusqueda.AllowUserToAddRows = false;
            this.dgvBusqueda.AllowUserToDeleteRows = false;
            this.dgvBusqueda.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvBusqueda.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvBusqueda.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.dgvBusqueda.Location = new System.Drawing.Point(12, 127);
            this.dgvBusqueda.Name = "dgvBusqueda";
            this.dgvBusqueda.ReadOnly = true;
            this.dgvBusqueda.RowHeadersVisible = false;
            this.dgvBusqueda.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvBusqueda.Size = new System.Drawing.Size(623, 332);
            this.dgvBusqueda.TabIndex = 10;
            this.dgvBusqueda.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvBusqueda_CellClick);
            this.dgvBusqueda.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvBusqueda_CellDoubleClick);
            this.dgvBusqueda.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dgvBusqueda_KeyDown);
            // 
            // FrmBusqueda
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 19F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.AliceBlue;
            this.ClientSize = new System.Drawing.Size(647, 471);
            this.Controls.Add(this.gpbBusqueda);
            this.Controls.Add(this.dgvBusqueda);
            this.Font = new System.Drawing.Font("Calibri", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmBusqueda";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "BÚSQUEDA";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FrmBusqueda_FormClosed);
            this.Load += new System.EventHandler(this.FrmBusqueda_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FrmBusqueda_KeyDown);
            this.gpbBusqueda.ResumeLayout(false);
            this.gpbBusqueda.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvBusqueda)).EndInit();
            this.ResumeLayout(false);
        }

        public FrmBusqueda(String sentencia, System.Data.Common.DbConnection conexionBD)
        {
            InitializeComponent();
            conexion = conexionBD;
            // KeyPreview lets FrmBusqueda_KeyDown see Escape even while the grid has focus.
            KeyPreview = true;
            this.sentencia = sentencia;
        }

        /// <summary>
        /// Carga el DataGridView con la tabla de datos 
        /// </summary>
        private void FrmBusqueda_Load(object sender, EventArgs e)
        {
            bandera = false;
            // TA_ACT decides the load path. "0" shows the caller's query as it is. Any other
            // value, including the empty string returned when no row exists, removes the articles
            // of group TA_AGR.
            activo = PS_Conexiones.Conexiones.DevuelveValorConSentencia(conexion, "SELECT TA_ACT FROM tblParametrosGenerales");
            if (activo == "0")
            {
                tablaDeDatos = PS_Conexiones.Conexiones.DevuelveDataTable(conexion, sentencia);
            }
            else
            {
                                tabla = PS_Conexiones.Conexiones.DevuelveDataTable(conexion, sentencia);
                codigota = PS_Conexiones.Conexiones.DevuelveValorConSentencia(conexion, "SELECT TA_AGR FROM tblParametrosGenerales");
                // codigota must parse as a 16-bit integer; the group's codes come back in one
                // column, which JuntaTablasArticulos reads by position 0.
                tablasDeDatos2 = PS_Conexiones.Conexiones.DevuelveDataTable(conexion, "SELECT COD1_ART AS 'Código' FROM tblGpoArticulos WHERE COD_AGR=" + Convert.ToInt16(codigota));
                                tablaDeDatos = JuntaTablasArticulos(tabla, tablasDeDatos2);
            }



            PS_ControlesNET.ControlesNetGeneral.LlenaGrid(dgvBusqueda, tablaDeDatos);

        }

        /// <summary>
        /// Builds a Código/Nombre table from columns 0 and 1 of Tabla1 and leaves out each row
        /// whose code appears in column 0 of Tabla2. Codes in the listed exclusions never count as
        /// matches, so those rows are always kept. Example: Tabla1 holding A, B and VTADIA, with
        /// Tabla2 holding B and VTADIA, yields A and VTADIA. If Tabla2 is empty, every row is kept.
        /// </summary>
        private DataTable JuntaTablasArticulos(DataTable Tabla1, DataTable Tabla2)
        {
            int contRenglon1 = Tabla1.Rows.Count;
            int contRenglon2 = Tabla2.Rows.Count;
            DataTable TablaFinal = new DataTable();
            TablaFinal.Columns.Add("Código");
            TablaFinal.Columns.Add("Nombre");
            DataRow R1;
            bool bandera = false;
            for (int i = 0; i < contRenglon1; i++)
            {
                bandera = false;
                for (int j = 0; j < contRenglon2; j++)
                {
                    if (Tabla1.Rows[i][0].ToString() != "VTADIA" && Tabla1.Rows[i][0].ToString() != "DEPURADO" && Tabla1.Rows[i][0].ToString() != "PSECOMISION" && Tabla1.Rows[i][0].ToString() != "PS_CFDI33_GLOBAL_SAT" && Tabla1.Rows[i][0].ToString() != "PS_CFDI_PUBLICOG_SAT" && Tabla1.Rows[i][0].ToString() != "PS_PEDIDO_CARGO_SERV" && Tabla2.Rows[j][0].ToString() != "VTADIA" && Tabla2.Rows[j][0].ToString() != "DEPURADO" && Tabla2.Rows[j][0].ToString() != "PSECOMISION" && Tabla2.Rows[j][0].ToString() != "PS_CFDI33_GLOBAL_SAT" && Tabla2.Rows[j][0].ToString() != "PS_PEDIDO_CARGO_SERV")
                    {
                        if (Tabla1.Rows[i][0].ToString() == Tabla2.Rows[j][0].ToString())
                        {
                            bandera = true;
                            // Pushing j past the bound ends the inner loop at the first match.
                            j = contRenglon2 + 1;
                        }
                    }
                }
                if(!bandera)
                {
                    R1 = TablaFinal.NewRow();
                    R1["Código"] = Tabla1.Rows[i][0].ToString();
                    R1["Nombre"] = Tabla1.Rows[i][1].ToString();
                    TablaFinal.Rows.Add(R1);
                }
            }
            return TablaFinal;
        }
        /// <summary>
        /// Actualiza el DataGridView para eliminar los filtrados
        /// </summary>
        private void btnActualizar_Click(object sender, EventArgs e)
        {
            PS_ControlesNET.ControlesNetGeneral.LlenaGrid(dgvBusqueda, tablaDeDatos);

        }

        /// <summary>
        /// Realiza el filtrado de los datos en el DataGridView
        /// </summary>
        private void btnFiltrar_Click(object sender, EventArgs e)
        {
            DataTable nuevaTabla = new DataTable();
            String campo;
            // An empty filter restores the loaded list. Otherwise the search queries the whole
            // tblCatArticulos table rather than filtering tablaDeDatos, so the group removal from
            // Load does not apply to its results.
            if (txtFiltro.Text != "")
            {
                if (nombre == "Código")
                {
                    campo = "COD1_ART";
                }
                else
                {
                    campo = "DES1_ART";
                }
                // The text matches anywhere in the field, EscapaCadena doubles any quotes, and the
                // rows are ordered by the searched column.
                nuevaTabla = PS_Conexiones.Conexiones.DevuelveDataTable(conexion, "SELECT COD1_ART AS Código, DES1_ART AS Nombre FROM tblCatArticulos WHERE " + campo + " LIKE '%" + PS_Conexiones.Conexiones.EscapaCadena(txtFiltro.Text) + "%' ORDER BY " + campo);
                PS_ControlesNET.ControlesNetGeneral.LlenaGrid(dgvBusqueda, nuevaTabla);
            }
            else
            {
                PS_ControlesNET.ControlesNetGeneral.LlenaGrid(dgvBusqueda, tablaDeDatos);
            }
        }

        /// <summary>
        /// Guarda el nombre de la columna en la que se hizo click en el DataGridView
        /// </summary>
        private void dgvBusqueda_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            int columna = e.ColumnIndex;
            // Clicks outside the data columns report ColumnIndex -1 and are ignored; a
            // column-header click still sets nombre.
            if (columna >= 0)
            {
                nombre = dgvBusqueda.Columns[columna].Name.ToString();
            }
        }

        private void dgvBusqueda_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (dgvBusqueda.CurrentCell == null)
            {
                return;
            }
            // The value always comes from column 0 of the current row, whichever cell was
            // double-clicked.
            idSeleccionado = dgvBusqueda[0, dgvBusqueda.CurrentCell.RowIndex].Value.ToString();
            bandera = true;
            Close();
        }

        /// <summary>
        /// Evento que detecta que se ha presionado la tecla Esc. Cierra la ventana.
        /// </summary>
        private void FrmBusqueda_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                idSeleccionado = "";
                Close();
            }
        }

        private void dgvBusqueda_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                if (dgvBusqueda.CurrentCell == null)
                {
                    return;
                }
                // Enter records the current column, as a click would, before taking column 0 of
                // the current row.
                int columna = dgvBusqueda.CurrentCellAddress.X;
                nombre = dgvBusqueda.Columns[columna].Name.ToString();
                idSeleccionado = dgvBusqueda[0, dgvBusqueda.CurrentCell.RowIndex].Value.ToString();
                bandera = true;
                Close();
            }
        }

        /// <summary>
        /// Botón que cierra la ventana. Devuelve una cadena vacía
        /// </summary>
        private void btnSalir_Click(object sender, EventArgs e)
        {
            idSeleccionado = "";
            Close();
        }

        private void FrmBusqueda_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Any close without a choice, including the title-bar button, ends with idSeleccionado
            // empty.
            if (bandera == false)
            {
                idSeleccionado = "";
            }
        }
    }
}
