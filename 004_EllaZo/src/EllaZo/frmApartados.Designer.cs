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
