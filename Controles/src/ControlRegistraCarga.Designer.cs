namespace Controles
{
    partial class ControlRegistraCarga
    {
        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.StatusLiquidacion = new System.Windows.Forms.Label();
            this.lblFolio = new System.Windows.Forms.Label();
            this.Folio = new System.Windows.Forms.TextBox();
            this.lblFecha = new System.Windows.Forms.Label();
            this.Fecha = new System.Windows.Forms.DateTimePicker();
            this.lblRuta = new System.Windows.Forms.Label();
            this.ListRutas = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.ListAlmacenes = new System.Windows.Forms.ComboBox();
            this.lblVendedor = new System.Windows.Forms.Label();
            this.ListVendedores = new System.Windows.Forms.ComboBox();
            this.lblCamion = new System.Windows.Forms.Label();
            this.ListVehiculos = new System.Windows.Forms.ComboBox();
            this.dataGrid = new System.Windows.Forms.DataGridView();
            this.Cliente = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Cant = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Codigo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Descripcion = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Und = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Precio = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Importe = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.FolPed = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.NotaVenta = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Cargado = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CostoPromedio = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Concepto = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.SalidaRuta = new System.Windows.Forms.Button();
            this.label8 = new System.Windows.Forms.Label();
            this.Total = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.StatusLiquidacion);
            this.groupBox1.Controls.Add(this.lblFolio);
            this.groupBox1.Controls.Add(this.Folio);
            this.groupBox1.Controls.Add(this.lblFecha);
            this.groupBox1.Controls.Add(this.Fecha);
            this.groupBox1.Controls.Add(this.lblRuta);
            this.groupBox1.Controls.Add(this.ListRutas);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.ListAlmacenes);
            this.groupBox1.Controls.Add(this.lblVendedor);
            this.groupBox1.Controls.Add(this.ListVendedores);
            this.groupBox1.Controls.Add(this.lblCamion);
            this.groupBox1.Controls.Add(this.ListVehiculos);
            this.groupBox1.Controls.Add(this.dataGrid);
            this.groupBox1.Controls.Add(this.SalidaRuta);
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.Total);
            this.groupBox1.Location = new System.Drawing.Point(11, 10);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(840, 426);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Bold);
            this.label1.Location = new System.Drawing.Point(15, 20);
            this.label1.Name = "label1";
            // 
            // StatusLiquidacion
            // 
            this.StatusLiquidacion.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold);
            this.StatusLiquidacion.ForeColor = System.Drawing.Color.DarkRed;
            this.StatusLiquidacion.Location = new System.Drawing.Point(255, 20);
            this.StatusLiquidacion.Name = "StatusLiquidacion";
            this.StatusLiquidacion.Size = new System.Drawing.Size(200, 18);
            // 
            // lblFolio
            // 
            this.lblFolio.Location = new System.Drawing.Point(12, 56);
            this.lblFolio.Size = new System.Drawing.Size(45, 16);
            this.lblFolio.Text = "Folio:";
            // 
            // Folio
            // 
            this.Folio.Name = "Folio";
            this.Folio.TabIndex = 1;
            this.Folio.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Folio_KeyPress);
            // 
            // lblFecha
            // 
            this.lblFecha.Location = new System.Drawing.Point(12, 86);
            this.lblFecha.Size = new System.Drawing.Size(45, 16);
            this.lblFecha.Text = "Fecha:";
            // 
            // Fecha
            // 
            this.Fecha.Name = "Fecha";
            this.Fecha.Size = new System.Drawing.Size(102, 20);
            this.Fecha.TabIndex = 2;
            // 
            // lblRuta
            // 
            this.lblRuta.Location = new System.Drawing.Point(215, 53);
            this.lblRuta.Size = new System.Drawing.Size(38, 16);
            this.lblRuta.Text = "Ruta:";
            // 
            // ListRutas
            // 
            this.ListRutas.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ListRutas.Name = "ListRutas";
            this.ListRutas.Size = new System.Drawing.Size(160, 21);
            this.ListRutas.TabIndex = 3;
            this.ListRutas.SelectedIndexChanged += new System.EventHandler(this.ListRutas_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(170, 87);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(125, 16);
            this.label2.Text = "Almacén que surte:";
            // 
            // ListAlmacenes
            // 
            this.ListAlmacenes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ListAlmacenes.Location = new System.Drawing.Point(300, 84);
            this.ListAlmacenes.Name = "ListAlmacenes";
            this.ListAlmacenes.Size = new System.Drawing.Size(130, 21);
            this.ListAlmacenes.TabIndex = 4;
            // 
            // lblVendedor
            // 
            this.lblVendedor.Location = new System.Drawing.Point(440, 57);
            this.lblVendedor.Size = new System.Drawing.Size(62, 16);
            this.lblVendedor.Text = "Vendedor:";
            // 
            // ListVendedores
            // 
            this.ListVendedores.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ListVendedores.Name = "ListVendedores";
            this.ListVendedores.Size = new System.Drawing.Size(160, 21);
            this.ListVendedores.TabIndex = 5;
            // 
            // lblCamion
            // 
            this.lblCamion.Location = new System.Drawing.Point(440, 87);
            this.lblCamion.Size = new System.Drawing.Size(62, 16);
            this.lblCamion.Text = "Camión:";
            // 
            // ListVehiculos
            // 
            this.ListVehiculos.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ListVehiculos.Name = "ListVehiculos";
            this.ListVehiculos.Size = new System.Drawing.Size(160, 21);
            this.ListVehiculos.TabIndex = 6;
            // 
            // dataGrid
            // 
            this.dataGrid.AllowUserToAddRows = false;
            this.dataGrid.AllowUserToDeleteRows = false;
            this.dataGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Cliente,
            this.Cant,
            this.Codigo,
            this.Descripcion,
            this.Und,
            this.Precio,
            this.Importe,
            this.FolPed,
            this.NotaVenta,
            this.Cargado,
            this.CostoPromedio,
            this.Concepto});
            this.dataGrid.Location = new System.Drawing.Point(15, 115);
            this.dataGrid.Name = "dataGrid";
            this.dataGrid.RowHeadersWidth = 20;
            this.dataGrid.Size = new System.Drawing.Size(810, 245);
            this.dataGrid.TabIndex = 7;
            this.dataGrid.CellLeave += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGrid_CellLeave);
            this.dataGrid.CurrentCellDirtyStateChanged += new System.EventHandler(this.dataGrid_CurrentCellDirtyStateChanged);
            // 
            // columns
            // 
            this.Cliente.HeaderText = "Cliente";
            this.Cliente.Name = "Cliente";
            this.Cliente.Visible = false;
            this.Cant.HeaderText = "Cant.";
            this.Cant.Name = "Cant";
            this.Cant.Width = 70;
            this.Codigo.HeaderText = "Código";
            this.Codigo.Name = "Codigo";
            this.Codigo.ReadOnly = true;
            this.Descripcion.HeaderText = "Descripción";
            this.Descripcion.Name = "Descripcion";
            this.Descripcion.ReadOnly = true;
            this.Descripcion.Width = 200;
            this.Und.HeaderText = "Unidad";
            this.Und.Name = "Und";
            this.Und.ReadOnly = true;
            this.Und.Width = 60;
            this.Precio.HeaderText = "Precio";
            this.Precio.Name = "Precio";
            this.Precio.ReadOnly = true;
            this.Precio.Width = 80;
            this.Importe.HeaderText = "Importe";
            this.Importe.Name = "Importe";
            this.Importe.ReadOnly = true;
            this.Importe.Width = 90;
            this.FolPed.HeaderText = "Pedido";
            this.FolPed.Name = "FolPed";
            this.FolPed.ReadOnly = true;
            this.FolPed.Visible = false;
            this.NotaVenta.HeaderText = "Nota de venta";
            this.NotaVenta.Name = "NotaVenta";
            this.NotaVenta.Visible = false;
            this.Cargado.HeaderText = "Cargado";
            this.Cargado.Name = "Cargado";
            this.Cargado.ReadOnly = true;
            this.Cargado.Visible = false;
            this.Cargado.Width = 70;
            this.CostoPromedio.HeaderText = "Costo";
            this.CostoPromedio.Name = "CostoPromedio";
            this.CostoPromedio.ReadOnly = true;
            this.CostoPromedio.Visible = false;
            this.Concepto.HeaderText = "Concepto";
            this.Concepto.Items.AddRange(new object[] { "", "SOBRANTE", "INTERCAMBIO", "DEVOLUCION" });
            this.Concepto.Name = "Concepto";
            this.Concepto.Visible = false;
            this.Concepto.Width = 110;
            // 
            // SalidaRuta
            // 
            this.SalidaRuta.Name = "SalidaRuta";
            this.SalidaRuta.Size = new System.Drawing.Size(130, 29);
            this.SalidaRuta.TabIndex = 8;
            this.SalidaRuta.Click += new System.EventHandler(this.SalidaRuta_Click);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold);
            this.label8.Location = new System.Drawing.Point(590, 372);
            this.label8.Name = "label8";
            this.label8.Text = "Total";
            // 
            // Total
            // 
            this.Total.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Total.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold);
            this.Total.Location = new System.Drawing.Point(641, 370);
            this.Total.Name = "Total";
            this.Total.Size = new System.Drawing.Size(150, 20);
            this.Total.Text = "0.00";
            this.Total.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // ControlRegistraCarga
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Name = "ControlRegistraCarga";
            this.Size = new System.Drawing.Size(867, 443);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        protected internal System.Windows.Forms.GroupBox groupBox1;
        protected internal System.Windows.Forms.Label label1;
        protected internal System.Windows.Forms.Label label2;
        protected internal System.Windows.Forms.Label label8;
        protected internal System.Windows.Forms.Label StatusLiquidacion;
        protected internal System.Windows.Forms.Label Total;
        private System.Windows.Forms.Label lblFolio;
        private System.Windows.Forms.Label lblFecha;
        private System.Windows.Forms.Label lblRuta;
        private System.Windows.Forms.Label lblVendedor;
        private System.Windows.Forms.Label lblCamion;
        protected internal System.Windows.Forms.TextBox Folio;
        protected internal System.Windows.Forms.DateTimePicker Fecha;
        protected internal System.Windows.Forms.ComboBox ListRutas;
        protected internal System.Windows.Forms.ComboBox ListAlmacenes;
        protected internal System.Windows.Forms.ComboBox ListVendedores;
        protected internal System.Windows.Forms.ComboBox ListVehiculos;
        protected internal System.Windows.Forms.DataGridView dataGrid;
        protected internal System.Windows.Forms.DataGridViewTextBoxColumn Cliente;
        protected internal System.Windows.Forms.DataGridViewTextBoxColumn Cant;
        protected internal System.Windows.Forms.DataGridViewTextBoxColumn Codigo;
        protected internal System.Windows.Forms.DataGridViewTextBoxColumn Descripcion;
        protected internal System.Windows.Forms.DataGridViewTextBoxColumn Und;
        protected internal System.Windows.Forms.DataGridViewTextBoxColumn Precio;
        protected internal System.Windows.Forms.DataGridViewTextBoxColumn Importe;
        protected internal System.Windows.Forms.DataGridViewTextBoxColumn FolPed;
        protected internal System.Windows.Forms.DataGridViewTextBoxColumn NotaVenta;
        protected internal System.Windows.Forms.DataGridViewTextBoxColumn Cargado;
        protected internal System.Windows.Forms.DataGridViewTextBoxColumn CostoPromedio;
        protected internal System.Windows.Forms.DataGridViewComboBoxColumn Concepto;
        protected internal System.Windows.Forms.Button SalidaRuta;
    }
}
