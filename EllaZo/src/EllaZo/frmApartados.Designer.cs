namespace EllaZo
{
    partial class frmApartados : System.Windows.Forms.Form
    {
        /// <summary>
        /// Variable del diseñador requerida.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Limpiar los recursos que se estén usando.
        /// </summary>
        /// <param name="disposing">true si los recursos administrados se deben desechar; false en caso contrario.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls, lays out the screen and wires the handlers. The two grids hold 25
        /// columns each in the order of the rows Articulo builds (Fila[25]); columns past c7 are hidden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.grbCantidad = new System.Windows.Forms.GroupBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.txtNombreV = new System.Windows.Forms.TextBox();
            this.txtCodigoV = new System.Windows.Forms.TextBox();
            this.txtFolio = new System.Windows.Forms.TextBox();
            this.txtNombreC = new System.Windows.Forms.TextBox();
            this.txtClaveC = new System.Windows.Forms.TextBox();
            this.txtPlazo = new System.Windows.Forms.TextBox();
            this.txtCodigo = new System.Windows.Forms.TextBox();
            this.txtCantidad = new System.Windows.Forms.TextBox();
            this.txtTotal = new System.Windows.Forms.TextBox();
            this.txtImp = new System.Windows.Forms.TextBox();
            this.txtSubT = new System.Windows.Forms.TextBox();
            this.txtNotas = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.lblEstatus = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.lbl = new System.Windows.Forms.Label();
            this.lblFecha = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.lblS = new System.Windows.Forms.Label();
            this.lblPR = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.lblFNV1 = new System.Windows.Forms.Label();
            this.lblFNV = new System.Windows.Forms.Label();
            this.btnAbonar = new System.Windows.Forms.Button();
            this.btnNuevo = new System.Windows.Forms.Button();
            this.btnBorrar = new System.Windows.Forms.Button();
            this.button4 = new System.Windows.Forms.Button();
            this.btnNotas = new System.Windows.Forms.Button();
            this.btnImprime = new System.Windows.Forms.Button();
            this.btnArticulos = new System.Windows.Forms.Button();
            this.btnGrabar = new System.Windows.Forms.Button();
            this.btnESC = new System.Windows.Forms.Button();
            this.btnCancelar = new System.Windows.Forms.Button();
            this.btnDescuento = new System.Windows.Forms.Button();
            this.btnCambiarPrecio = new System.Windows.Forms.Button();
            this.dgvArticulos = new System.Windows.Forms.DataGridView();
            this.dgvAbonoCancelar = new System.Windows.Forms.DataGridView();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            System.Windows.Forms.Label lblTotal = new System.Windows.Forms.Label();
            this.C1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.c2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.c3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.c4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.c5 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.c6 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.c7 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.c8 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.PCIO_VEN = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.IMP1_ART = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.IMP2_ART = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.EQV_UND = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.COD_MON = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.IMP1_REG = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.IMP2_REG = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.TIP_CAM = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.COD1_IMP = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.COD2_IMP = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.IMPTO_IMP = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.IMPTO_INT = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Exento = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Gravable = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CantidadPrecio = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cTotFactura = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.PCIO_ORIG = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cC1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cc2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cc3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cc4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cc5 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cc6 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cc7 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cc8 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cPCIO_VEN = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cIMP1_ART = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cIMP2_ART = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cEQV_UND = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cCOD_MON = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cIMP1_REG = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cIMP2_REG = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cTIP_CAM = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cCOD1_IMP = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cCOD2_IMP = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cIMPTO_IMP = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cIMPTO_INT = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cExento = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cGravable = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cCantidadPrecio = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ccTotFactura = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cPCIO_ORIG = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.dgvArticulos)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvAbonoCancelar)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Location = new System.Drawing.Point(12, 6);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(870, 88);
            this.groupBox1.Text = "Apartado";
            this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] { this.label1, this.txtFolio, this.label5, this.lblEstatus, this.label6, this.txtPlazo, this.label2, this.txtCodigoV, this.txtNombreV, this.label3, this.txtClaveC, this.txtNombreC });
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(10, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(60, 20);
            this.label1.Text = "Folio";
            // 
            // txtFolio
            // 
            this.txtFolio.Location = new System.Drawing.Point(75, 21);
            this.txtFolio.Name = "txtFolio";
            this.txtFolio.Size = new System.Drawing.Size(130, 24);
            this.txtFolio.TabIndex = 0;
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(220, 24);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(55, 20);
            this.label5.Text = "Estatus";
            // 
            // lblEstatus
            // 
            this.lblEstatus.Location = new System.Drawing.Point(280, 24);
            this.lblEstatus.Name = "lblEstatus";
            this.lblEstatus.Size = new System.Drawing.Size(130, 20);
            this.lblEstatus.Text = "";
            this.lblEstatus.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(420, 24);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(85, 20);
            this.label6.Text = "Plazo (días)";
            // 
            // txtPlazo
            // 
            this.txtPlazo.Location = new System.Drawing.Point(510, 21);
            this.txtPlazo.Name = "txtPlazo";
            this.txtPlazo.Size = new System.Drawing.Size(60, 24);
            this.txtPlazo.ReadOnly = true;
            this.txtPlazo.TabStop = false;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(10, 58);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(60, 20);
            this.label2.Text = "Vendedor";
            // 
            // txtCodigoV
            // 
            this.txtCodigoV.Location = new System.Drawing.Point(75, 55);
            this.txtCodigoV.Name = "txtCodigoV";
            this.txtCodigoV.Size = new System.Drawing.Size(80, 24);
            this.txtCodigoV.ReadOnly = true;
            this.txtCodigoV.TabStop = false;
            // 
            // txtNombreV
            // 
            this.txtNombreV.Location = new System.Drawing.Point(160, 55);
            this.txtNombreV.Name = "txtNombreV";
            this.txtNombreV.Size = new System.Drawing.Size(250, 24);
            this.txtNombreV.ReadOnly = true;
            this.txtNombreV.TabStop = false;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(420, 58);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(55, 20);
            this.label3.Text = "Cliente";
            // 
            // txtClaveC
            // 
            this.txtClaveC.Location = new System.Drawing.Point(480, 55);
            this.txtClaveC.Name = "txtClaveC";
            this.txtClaveC.Size = new System.Drawing.Size(90, 24);
            this.txtClaveC.ReadOnly = true;
            this.txtClaveC.TabStop = false;
            // 
            // txtNombreC
            // 
            this.txtNombreC.Location = new System.Drawing.Point(575, 55);
            this.txtNombreC.Name = "txtNombreC";
            this.txtNombreC.Size = new System.Drawing.Size(285, 24);
            this.txtNombreC.ReadOnly = true;
            this.txtNombreC.TabStop = false;
            // 
            // grbCantidad
            // 
            this.grbCantidad.Location = new System.Drawing.Point(12, 100);
            this.grbCantidad.Name = "grbCantidad";
            this.grbCantidad.Size = new System.Drawing.Size(600, 80);
            this.grbCantidad.Text = "";
            this.grbCantidad.Controls.AddRange(new System.Windows.Forms.Control[] { this.label7, this.txtCodigo, this.lbl, this.txtCantidad });
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(10, 36);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(60, 20);
            this.label7.Text = "Código";
            // 
            // txtCodigo
            // 
            this.txtCodigo.Location = new System.Drawing.Point(75, 33);
            this.txtCodigo.Name = "txtCodigo";
            this.txtCodigo.Size = new System.Drawing.Size(250, 24);
            this.txtCodigo.TabIndex = 1;
            // 
            // lbl
            // 
            this.lbl.Location = new System.Drawing.Point(345, 36);
            this.lbl.Name = "lbl";
            this.lbl.Size = new System.Drawing.Size(65, 20);
            this.lbl.Text = "Cantidad";
            // 
            // txtCantidad
            // 
            this.txtCantidad.Location = new System.Drawing.Point(415, 33);
            this.txtCantidad.Name = "txtCantidad";
            this.txtCantidad.Size = new System.Drawing.Size(120, 24);
            this.txtCantidad.Text = "1.0000";
            this.txtCantidad.TabIndex = 2;
            this.txtCantidad.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // txtNotas
            // 
            this.txtNotas.Location = new System.Drawing.Point(12, 106);
            this.txtNotas.Name = "txtNotas";
            this.txtNotas.Size = new System.Drawing.Size(600, 74);
            this.txtNotas.Multiline = true;
            this.txtNotas.Visible = false;
            this.txtNotas.MaxLength = 250;
            // 
            // groupBox3
            // 
            this.groupBox3.Location = new System.Drawing.Point(620, 100);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(262, 80);
            this.groupBox3.Text = "Pagos";
            this.groupBox3.Controls.AddRange(new System.Windows.Forms.Control[] { this.label8, this.lblPR, this.label9, this.lblS, this.label12, this.lblFecha });
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(8, 18);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(80, 18);
            this.label8.Text = "Pagado";
            // 
            // lblPR
            // 
            this.lblPR.Location = new System.Drawing.Point(95, 18);
            this.lblPR.Name = "lblPR";
            this.lblPR.Size = new System.Drawing.Size(150, 18);
            this.lblPR.Text = "$ 0.00";
            // 
            // label9
            // 
            this.label9.Location = new System.Drawing.Point(8, 38);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(80, 18);
            this.label9.Text = "Saldo";
            // 
            // lblS
            // 
            this.lblS.Location = new System.Drawing.Point(95, 38);
            this.lblS.Name = "lblS";
            this.lblS.Size = new System.Drawing.Size(150, 18);
            this.lblS.Text = "$ 0.00";
            // 
            // label12
            // 
            this.label12.Location = new System.Drawing.Point(8, 58);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(80, 18);
            this.label12.Text = "Último pago";
            // 
            // lblFecha
            // 
            this.lblFecha.Location = new System.Drawing.Point(95, 58);
            this.lblFecha.Name = "lblFecha";
            this.lblFecha.Size = new System.Drawing.Size(150, 18);
            this.lblFecha.Text = "";
            // 
            // dgvArticulos
            // 
            this.dgvArticulos.Location = new System.Drawing.Point(12, 186);
            this.dgvArticulos.Name = "dgvArticulos";
            this.dgvArticulos.Size = new System.Drawing.Size(870, 300);
            this.dgvArticulos.AllowUserToAddRows = false;
            this.dgvArticulos.AllowUserToDeleteRows = false;
            this.dgvArticulos.ReadOnly = true;
            this.dgvArticulos.MultiSelect = false;
            this.dgvArticulos.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvArticulos.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvArticulos.TabIndex = 3;
            this.dgvArticulos.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { this.C1, this.c2, this.c3, this.c4, this.c5, this.c6, this.c7, this.c8, this.PCIO_VEN, this.IMP1_ART, this.IMP2_ART, this.EQV_UND, this.COD_MON, this.IMP1_REG, this.IMP2_REG, this.TIP_CAM, this.COD1_IMP, this.COD2_IMP, this.IMPTO_IMP, this.IMPTO_INT, this.Exento, this.Gravable, this.CantidadPrecio, this.cTotFactura, this.PCIO_ORIG });
            // 
            // dgvAbonoCancelar
            // 
            this.dgvAbonoCancelar.Location = new System.Drawing.Point(12, 186);
            this.dgvAbonoCancelar.Name = "dgvAbonoCancelar";
            this.dgvAbonoCancelar.Size = new System.Drawing.Size(300, 100);
            this.dgvAbonoCancelar.AllowUserToAddRows = false;
            this.dgvAbonoCancelar.Visible = false;
            this.dgvAbonoCancelar.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { this.cC1, this.cc2, this.cc3, this.cc4, this.cc5, this.cc6, this.cc7, this.cc8, this.cPCIO_VEN, this.cIMP1_ART, this.cIMP2_ART, this.cEQV_UND, this.cCOD_MON, this.cIMP1_REG, this.cIMP2_REG, this.cTIP_CAM, this.cCOD1_IMP, this.cCOD2_IMP, this.cIMPTO_IMP, this.cIMPTO_INT, this.cExento, this.cGravable, this.cCantidadPrecio, this.ccTotFactura, this.cPCIO_ORIG });
            // 
            // grid columns
            // 
            this.C1.Name = "C1"; this.C1.HeaderText = "Descripción"; this.C1.Width = 250;
            this.c2.Name = "c2"; this.c2.HeaderText = "Cantidad"; this.c2.Width = 90;
            this.c3.Name = "c3"; this.c3.HeaderText = "Precio"; this.c3.Width = 100;
            this.c4.Name = "c4"; this.c4.HeaderText = "Unidad"; this.c4.Width = 70;
            this.c5.Name = "c5"; this.c5.HeaderText = "Importe"; this.c5.Width = 110;
            this.c6.Name = "c6"; this.c6.HeaderText = "Código"; this.c6.Width = 110;
            this.c7.Name = "c7"; this.c7.HeaderText = "Impuesto"; this.c7.Width = 90;
            this.c8.Name = "c8"; this.c8.HeaderText = "c8"; this.c8.Visible = false;
            this.PCIO_VEN.Name = "PCIO_VEN"; this.PCIO_VEN.HeaderText = "PCIO_VEN"; this.PCIO_VEN.Visible = false;
            this.IMP1_ART.Name = "IMP1_ART"; this.IMP1_ART.HeaderText = "IMP1_ART"; this.IMP1_ART.Visible = false;
            this.IMP2_ART.Name = "IMP2_ART"; this.IMP2_ART.HeaderText = "IMP2_ART"; this.IMP2_ART.Visible = false;
            this.EQV_UND.Name = "EQV_UND"; this.EQV_UND.HeaderText = "EQV_UND"; this.EQV_UND.Visible = false;
            this.COD_MON.Name = "COD_MON"; this.COD_MON.HeaderText = "COD_MON"; this.COD_MON.Visible = false;
            this.IMP1_REG.Name = "IMP1_REG"; this.IMP1_REG.HeaderText = "IMP1_REG"; this.IMP1_REG.Visible = false;
            this.IMP2_REG.Name = "IMP2_REG"; this.IMP2_REG.HeaderText = "IMP2_REG"; this.IMP2_REG.Visible = false;
            this.TIP_CAM.Name = "TIP_CAM"; this.TIP_CAM.HeaderText = "TIP_CAM"; this.TIP_CAM.Visible = false;
            this.COD1_IMP.Name = "COD1_IMP"; this.COD1_IMP.HeaderText = "COD1_IMP"; this.COD1_IMP.Visible = false;
            this.COD2_IMP.Name = "COD2_IMP"; this.COD2_IMP.HeaderText = "COD2_IMP"; this.COD2_IMP.Visible = false;
            this.IMPTO_IMP.Name = "IMPTO_IMP"; this.IMPTO_IMP.HeaderText = "IMPTO_IMP"; this.IMPTO_IMP.Visible = false;
            this.IMPTO_INT.Name = "IMPTO_INT"; this.IMPTO_INT.HeaderText = "IMPTO_INT"; this.IMPTO_INT.Visible = false;
            this.Exento.Name = "Exento"; this.Exento.HeaderText = "Exento"; this.Exento.Visible = false;
            this.Gravable.Name = "Gravable"; this.Gravable.HeaderText = "Gravable"; this.Gravable.Visible = false;
            this.CantidadPrecio.Name = "CantidadPrecio"; this.CantidadPrecio.HeaderText = "CantidadPrecio"; this.CantidadPrecio.Visible = false;
            this.cTotFactura.Name = "cTotFactura"; this.cTotFactura.HeaderText = "cTotFactura"; this.cTotFactura.Visible = false;
            this.PCIO_ORIG.Name = "PCIO_ORIG"; this.PCIO_ORIG.HeaderText = "PCIO_ORIG"; this.PCIO_ORIG.Visible = false;
            this.cC1.Name = "cC1"; this.cC1.HeaderText = "Descripción";
            this.cc2.Name = "cc2"; this.cc2.HeaderText = "Cantidad";
            this.cc3.Name = "cc3"; this.cc3.HeaderText = "Precio";
            this.cc4.Name = "cc4"; this.cc4.HeaderText = "Unidad";
            this.cc5.Name = "cc5"; this.cc5.HeaderText = "Importe";
            this.cc6.Name = "cc6"; this.cc6.HeaderText = "Código";
            this.cc7.Name = "cc7"; this.cc7.HeaderText = "Impuesto";
            this.cc8.Name = "cc8"; this.cc8.HeaderText = "c8"; this.cc8.Visible = false;
            this.cPCIO_VEN.Name = "cPCIO_VEN"; this.cPCIO_VEN.HeaderText = "PCIO_VEN"; this.cPCIO_VEN.Visible = false;
            this.cIMP1_ART.Name = "cIMP1_ART"; this.cIMP1_ART.HeaderText = "IMP1_ART"; this.cIMP1_ART.Visible = false;
            this.cIMP2_ART.Name = "cIMP2_ART"; this.cIMP2_ART.HeaderText = "IMP2_ART"; this.cIMP2_ART.Visible = false;
            this.cEQV_UND.Name = "cEQV_UND"; this.cEQV_UND.HeaderText = "EQV_UND"; this.cEQV_UND.Visible = false;
            this.cCOD_MON.Name = "cCOD_MON"; this.cCOD_MON.HeaderText = "COD_MON"; this.cCOD_MON.Visible = false;
            this.cIMP1_REG.Name = "cIMP1_REG"; this.cIMP1_REG.HeaderText = "IMP1_REG"; this.cIMP1_REG.Visible = false;
            this.cIMP2_REG.Name = "cIMP2_REG"; this.cIMP2_REG.HeaderText = "IMP2_REG"; this.cIMP2_REG.Visible = false;
            this.cTIP_CAM.Name = "cTIP_CAM"; this.cTIP_CAM.HeaderText = "TIP_CAM"; this.cTIP_CAM.Visible = false;
            this.cCOD1_IMP.Name = "cCOD1_IMP"; this.cCOD1_IMP.HeaderText = "COD1_IMP"; this.cCOD1_IMP.Visible = false;
            this.cCOD2_IMP.Name = "cCOD2_IMP"; this.cCOD2_IMP.HeaderText = "COD2_IMP"; this.cCOD2_IMP.Visible = false;
            this.cIMPTO_IMP.Name = "cIMPTO_IMP"; this.cIMPTO_IMP.HeaderText = "IMPTO_IMP"; this.cIMPTO_IMP.Visible = false;
            this.cIMPTO_INT.Name = "cIMPTO_INT"; this.cIMPTO_INT.HeaderText = "IMPTO_INT"; this.cIMPTO_INT.Visible = false;
            this.cExento.Name = "cExento"; this.cExento.HeaderText = "Exento"; this.cExento.Visible = false;
            this.cGravable.Name = "cGravable"; this.cGravable.HeaderText = "Gravable"; this.cGravable.Visible = false;
            this.cCantidadPrecio.Name = "cCantidadPrecio"; this.cCantidadPrecio.HeaderText = "CantidadPrecio"; this.cCantidadPrecio.Visible = false;
            this.ccTotFactura.Name = "ccTotFactura"; this.ccTotFactura.HeaderText = "cTotFactura"; this.ccTotFactura.Visible = false;
            this.cPCIO_ORIG.Name = "cPCIO_ORIG"; this.cPCIO_ORIG.HeaderText = "PCIO_ORIG"; this.cPCIO_ORIG.Visible = false;
            // 
            // lblFNV1
            // 
            this.lblFNV1.Location = new System.Drawing.Point(12, 496);
            this.lblFNV1.Name = "lblFNV1";
            this.lblFNV1.Size = new System.Drawing.Size(100, 20);
            this.lblFNV1.Text = "Nota de venta:";
            this.lblFNV1.Visible = false;
            // 
            // lblFNV
            // 
            this.lblFNV.Location = new System.Drawing.Point(115, 496);
            this.lblFNV.Name = "lblFNV";
            this.lblFNV.Size = new System.Drawing.Size(150, 20);
            this.lblFNV.Text = "";
            this.lblFNV.Visible = false;
            // 
            // groupBox4
            // 
            this.groupBox4.Location = new System.Drawing.Point(622, 490);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(260, 110);
            this.groupBox4.Text = "";
            this.groupBox4.Controls.AddRange(new System.Windows.Forms.Control[] { this.label14, this.txtSubT, this.label15, this.txtImp, lblTotal, this.txtTotal });
            // 
            // label14
            // 
            this.label14.Location = new System.Drawing.Point(10, 18);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(80, 20);
            this.label14.Text = "Subtotal";
            // 
            // txtSubT
            // 
            this.txtSubT.Location = new System.Drawing.Point(100, 15);
            this.txtSubT.Name = "txtSubT";
            this.txtSubT.Size = new System.Drawing.Size(150, 24);
            this.txtSubT.Text = "0.00";
            this.txtSubT.ReadOnly = true;
            this.txtSubT.TabStop = false;
            this.txtSubT.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label15
            // 
            this.label15.Location = new System.Drawing.Point(10, 48);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(80, 20);
            this.label15.Text = "Impuesto";
            // 
            // txtImp
            // 
            this.txtImp.Location = new System.Drawing.Point(100, 45);
            this.txtImp.Name = "txtImp";
            this.txtImp.Size = new System.Drawing.Size(150, 24);
            this.txtImp.Text = "0.00";
            this.txtImp.ReadOnly = true;
            this.txtImp.TabStop = false;
            this.txtImp.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            lblTotal.Location = new System.Drawing.Point(10, 80);
            lblTotal.Size = new System.Drawing.Size(80, 20);
            lblTotal.Text = "Total";
            // 
            // txtTotal
            // 
            this.txtTotal.Location = new System.Drawing.Point(100, 75);
            this.txtTotal.Name = "txtTotal";
            this.txtTotal.Size = new System.Drawing.Size(150, 24);
            this.txtTotal.Text = "0.00";
            this.txtTotal.ReadOnly = true;
            this.txtTotal.TabStop = false;
            this.txtTotal.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtTotal.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
            // 
            // btnNuevo
            // 
            this.btnNuevo.Location = new System.Drawing.Point(12, 522);
            this.btnNuevo.Name = "btnNuevo";
            this.btnNuevo.Size = new System.Drawing.Size(95, 34);
            this.btnNuevo.Text = "F2 Nuevo";
            this.btnNuevo.TabStop = false;
            this.btnNuevo.UseVisualStyleBackColor = true;
            this.toolTip1.SetToolTip(this.btnNuevo, "Nuevo apartado");
            // 
            // btnBorrar
            // 
            this.btnBorrar.Location = new System.Drawing.Point(112, 522);
            this.btnBorrar.Name = "btnBorrar";
            this.btnBorrar.Size = new System.Drawing.Size(95, 34);
            this.btnBorrar.Text = "F3 Borrar";
            this.btnBorrar.TabStop = false;
            this.btnBorrar.UseVisualStyleBackColor = true;
            this.toolTip1.SetToolTip(this.btnBorrar, "Borrar el renglón");
            // 
            // button4
            // 
            this.button4.Location = new System.Drawing.Point(212, 522);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(95, 34);
            this.button4.Text = "F4 Buscar";
            this.button4.TabStop = false;
            this.button4.UseVisualStyleBackColor = true;
            this.toolTip1.SetToolTip(this.button4, "Buscar un apartado del cliente");
            // 
            // btnNotas
            // 
            this.btnNotas.Location = new System.Drawing.Point(312, 522);
            this.btnNotas.Name = "btnNotas";
            this.btnNotas.Size = new System.Drawing.Size(95, 34);
            this.btnNotas.Text = "F5 Notas";
            this.btnNotas.TabStop = false;
            this.btnNotas.UseVisualStyleBackColor = true;
            this.toolTip1.SetToolTip(this.btnNotas, "Notas del apartado");
            // 
            // btnArticulos
            // 
            this.btnArticulos.Location = new System.Drawing.Point(412, 522);
            this.btnArticulos.Name = "btnArticulos";
            this.btnArticulos.Size = new System.Drawing.Size(95, 34);
            this.btnArticulos.Text = "F7 Artículos";
            this.btnArticulos.TabStop = false;
            this.btnArticulos.UseVisualStyleBackColor = true;
            this.toolTip1.SetToolTip(this.btnArticulos, "Buscar artículos");
            // 
            // btnGrabar
            // 
            this.btnGrabar.Location = new System.Drawing.Point(512, 522);
            this.btnGrabar.Name = "btnGrabar";
            this.btnGrabar.Size = new System.Drawing.Size(95, 34);
            this.btnGrabar.Text = "F10 Grabar";
            this.btnGrabar.TabStop = false;
            this.btnGrabar.UseVisualStyleBackColor = true;
            this.toolTip1.SetToolTip(this.btnGrabar, "Grabar el apartado");
            // 
            // btnCambiarPrecio
            // 
            this.btnCambiarPrecio.Location = new System.Drawing.Point(12, 562);
            this.btnCambiarPrecio.Name = "btnCambiarPrecio";
            this.btnCambiarPrecio.Size = new System.Drawing.Size(95, 34);
            this.btnCambiarPrecio.Text = "Precio";
            this.btnCambiarPrecio.TabStop = false;
            this.btnCambiarPrecio.UseVisualStyleBackColor = true;
            this.toolTip1.SetToolTip(this.btnCambiarPrecio, "Cambiar el precio del renglón");
            // 
            // btnDescuento
            // 
            this.btnDescuento.Location = new System.Drawing.Point(112, 562);
            this.btnDescuento.Name = "btnDescuento";
            this.btnDescuento.Size = new System.Drawing.Size(95, 34);
            this.btnDescuento.Text = "Descuento";
            this.btnDescuento.TabStop = false;
            this.btnDescuento.UseVisualStyleBackColor = true;
            this.toolTip1.SetToolTip(this.btnDescuento, "Descuento al renglón");
            // 
            // btnAbonar
            // 
            this.btnAbonar.Location = new System.Drawing.Point(212, 562);
            this.btnAbonar.Name = "btnAbonar";
            this.btnAbonar.Size = new System.Drawing.Size(95, 34);
            this.btnAbonar.Text = "Abonar";
            this.btnAbonar.TabStop = false;
            this.btnAbonar.UseVisualStyleBackColor = true;
            this.toolTip1.SetToolTip(this.btnAbonar, "Abonar al apartado");
            // 
            // btnCancelar
            // 
            this.btnCancelar.Location = new System.Drawing.Point(312, 562);
            this.btnCancelar.Name = "btnCancelar";
            this.btnCancelar.Size = new System.Drawing.Size(95, 34);
            this.btnCancelar.Text = "Cancelar";
            this.btnCancelar.TabStop = false;
            this.btnCancelar.UseVisualStyleBackColor = true;
            this.toolTip1.SetToolTip(this.btnCancelar, "Cancelar el apartado");
            // 
            // btnImprime
            // 
            this.btnImprime.Location = new System.Drawing.Point(412, 562);
            this.btnImprime.Name = "btnImprime";
            this.btnImprime.Size = new System.Drawing.Size(95, 34);
            this.btnImprime.Text = "Imprimir";
            this.btnImprime.TabStop = false;
            this.btnImprime.UseVisualStyleBackColor = true;
            this.toolTip1.SetToolTip(this.btnImprime, "Reimprimir el apartado");
            // 
            // btnESC
            // 
            this.btnESC.Location = new System.Drawing.Point(512, 562);
            this.btnESC.Name = "btnESC";
            this.btnESC.Size = new System.Drawing.Size(95, 34);
            this.btnESC.Text = "Esc Salir";
            this.btnESC.TabStop = false;
            this.btnESC.UseVisualStyleBackColor = true;
            this.toolTip1.SetToolTip(this.btnESC, "Salir");
            // 
            // frmApartados
            // 
            this.ClientSize = new System.Drawing.Size(894, 612);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.groupBox1, this.grbCantidad, this.txtNotas, this.groupBox3, this.dgvArticulos, this.dgvAbonoCancelar, this.lblFNV1, this.lblFNV, this.groupBox4, this.btnNuevo, this.btnBorrar, this.button4, this.btnNotas, this.btnArticulos, this.btnGrabar, this.btnCambiarPrecio, this.btnDescuento, this.btnAbonar, this.btnCancelar, this.btnImprime, this.btnESC });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "frmApartados";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Apartados";
            this.Load += new System.EventHandler(this.frmApartados_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmApartados_KeyDown);
            this.btnNuevo.Click += new System.EventHandler(this.btnNuevo_Click);
            this.btnNuevo.MouseMove += new System.Windows.Forms.MouseEventHandler(this.btnNuevo_MouseMove);
            this.btnNotas.Click += new System.EventHandler(this.button5_Click);
            this.btnArticulos.Click += new System.EventHandler(this.button7_Click);
            this.btnESC.Click += new System.EventHandler(this.button10_Click);
            this.button4.Click += new System.EventHandler(this.button4_Click);
            this.txtCodigo.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtCodigo_KeyDown);
            this.txtCodigo.Leave += new System.EventHandler(this.txtCodigo_Leave);
            this.txtCantidad.Leave += new System.EventHandler(this.txtCantidad_Leave);
            this.txtCantidad.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtCantidad_KeyDown);
            this.txtFolio.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtFolio_KeyDown);
            this.dgvArticulos.RowsRemoved += new System.Windows.Forms.DataGridViewRowsRemovedEventHandler(this.dataGridView1_RowsRemoved);
            this.dgvArticulos.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellClick);
            this.dgvArticulos.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvArticulos_CellDoubleClick);
            this.dgvArticulos.CellEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvArticulos_CellEnter);
            this.btnBorrar.Click += new System.EventHandler(this.btnBorrar_Click);
            this.btnGrabar.Click += new System.EventHandler(this.btnGrabar_Click);
            this.btnAbonar.Click += new System.EventHandler(this.btnAbonar_Click);
            this.btnCancelar.Click += new System.EventHandler(this.btnCancelar_Click);
            this.btnImprime.Click += new System.EventHandler(this.btnImprime_Click);
            this.btnCambiarPrecio.Click += new System.EventHandler(this.btnCambiarPrecio_Click);
            this.btnDescuento.Click += new System.EventHandler(this.btnDescuento_Click);
            ((System.ComponentModel.ISupportInitialize)(this.dgvArticulos)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvAbonoCancelar)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox txtNombreV;
        private System.Windows.Forms.TextBox txtCodigoV;
        private System.Windows.Forms.TextBox txtFolio;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtNombreC;
        private System.Windows.Forms.TextBox txtClaveC;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label lblEstatus;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox txtPlazo;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.GroupBox grbCantidad;
        private System.Windows.Forms.TextBox txtCodigo;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox txtCantidad;
        private System.Windows.Forms.Label lbl;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label lblFecha;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label lblS;
        private System.Windows.Forms.Label lblPR;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Button btnAbonar;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.TextBox txtTotal;
        private System.Windows.Forms.TextBox txtImp;
        private System.Windows.Forms.TextBox txtSubT;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Button btnNuevo;
        private System.Windows.Forms.Button btnBorrar;
        private System.Windows.Forms.Button button4;
        private System.Windows.Forms.Button btnNotas;
        private System.Windows.Forms.Button btnImprime;
        private System.Windows.Forms.Button btnArticulos;
        private System.Windows.Forms.Button btnGrabar;
        private System.Windows.Forms.Button btnESC;
        private System.Windows.Forms.DataGridView dgvArticulos;
        private System.Windows.Forms.Button btnCancelar;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label lblFNV1;
        private System.Windows.Forms.Label lblFNV;
        private System.Windows.Forms.Button btnDescuento;
        private System.Windows.Forms.Button btnCambiarPrecio;
        private System.Windows.Forms.TextBox txtNotas;
        private System.Windows.Forms.DataGridView dgvAbonoCancelar;
        private System.Windows.Forms.DataGridViewTextBoxColumn cC1;
        private System.Windows.Forms.DataGridViewTextBoxColumn cc2;
        private System.Windows.Forms.DataGridViewTextBoxColumn cc3;
        private System.Windows.Forms.DataGridViewTextBoxColumn cc4;
        private System.Windows.Forms.DataGridViewTextBoxColumn cc5;
        private System.Windows.Forms.DataGridViewTextBoxColumn cc6;
        private System.Windows.Forms.DataGridViewTextBoxColumn cc7;
        private System.Windows.Forms.DataGridViewTextBoxColumn cc8;
        private System.Windows.Forms.DataGridViewTextBoxColumn cPCIO_VEN;
        private System.Windows.Forms.DataGridViewTextBoxColumn cIMP1_ART;
        private System.Windows.Forms.DataGridViewTextBoxColumn cIMP2_ART;
        private System.Windows.Forms.DataGridViewTextBoxColumn cEQV_UND;
        private System.Windows.Forms.DataGridViewTextBoxColumn cCOD_MON;
        private System.Windows.Forms.DataGridViewTextBoxColumn cIMP1_REG;
        private System.Windows.Forms.DataGridViewTextBoxColumn cIMP2_REG;
        private System.Windows.Forms.DataGridViewTextBoxColumn cTIP_CAM;
        private System.Windows.Forms.DataGridViewTextBoxColumn cCOD1_IMP;
        private System.Windows.Forms.DataGridViewTextBoxColumn cCOD2_IMP;
        private System.Windows.Forms.DataGridViewTextBoxColumn cIMPTO_IMP;
        private System.Windows.Forms.DataGridViewTextBoxColumn cIMPTO_INT;
        private System.Windows.Forms.DataGridViewTextBoxColumn cExento;
        private System.Windows.Forms.DataGridViewTextBoxColumn cGravable;
        private System.Windows.Forms.DataGridViewTextBoxColumn cCantidadPrecio;
        private System.Windows.Forms.DataGridViewTextBoxColumn ccTotFactura;
        private System.Windows.Forms.DataGridViewTextBoxColumn cPCIO_ORIG;
        private System.Windows.Forms.DataGridViewTextBoxColumn C1;
        private System.Windows.Forms.DataGridViewTextBoxColumn c2;
        private System.Windows.Forms.DataGridViewTextBoxColumn c3;
        private System.Windows.Forms.DataGridViewTextBoxColumn c4;
        private System.Windows.Forms.DataGridViewTextBoxColumn c5;
        private System.Windows.Forms.DataGridViewTextBoxColumn c6;
        private System.Windows.Forms.DataGridViewTextBoxColumn c7;
        private System.Windows.Forms.DataGridViewTextBoxColumn c8;
        private System.Windows.Forms.DataGridViewTextBoxColumn PCIO_VEN;
        private System.Windows.Forms.DataGridViewTextBoxColumn IMP1_ART;
        private System.Windows.Forms.DataGridViewTextBoxColumn IMP2_ART;
        private System.Windows.Forms.DataGridViewTextBoxColumn EQV_UND;
        private System.Windows.Forms.DataGridViewTextBoxColumn COD_MON;
        private System.Windows.Forms.DataGridViewTextBoxColumn IMP1_REG;
        private System.Windows.Forms.DataGridViewTextBoxColumn IMP2_REG;
        private System.Windows.Forms.DataGridViewTextBoxColumn TIP_CAM;
        private System.Windows.Forms.DataGridViewTextBoxColumn COD1_IMP;
        private System.Windows.Forms.DataGridViewTextBoxColumn COD2_IMP;
        private System.Windows.Forms.DataGridViewTextBoxColumn IMPTO_IMP;
        private System.Windows.Forms.DataGridViewTextBoxColumn IMPTO_INT;
        private System.Windows.Forms.DataGridViewTextBoxColumn Exento;
        private System.Windows.Forms.DataGridViewTextBoxColumn Gravable;
        private System.Windows.Forms.DataGridViewTextBoxColumn CantidadPrecio;
        private System.Windows.Forms.DataGridViewTextBoxColumn cTotFactura;
        private System.Windows.Forms.DataGridViewTextBoxColumn PCIO_ORIG;

        internal decimal Subtotal;
        internal decimal Impuesto;
        internal decimal TOTAL;
        internal decimal cImpInt;
        internal decimal CantidadArts;
        internal int CantidadRen;
        internal string valida;
        internal int COD_Empresa;
        internal bool Almacen;
        internal bool Saldado;
        internal bool F7Bandera;
        internal bool Cancelado;
        internal bool VentaSinExistencia;
        private frmCaptura ventana1;
    }
}
