namespace Controles
{
    partial class ControlCargaCamion
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Size = new System.Drawing.Size(169, 18);
            this.label1.Text = "CARGA DE CAMIONES";
            // 
            // ListRutas
            // 
            this.ListRutas.Location = new System.Drawing.Point(255, 50);
            this.ListRutas.Size = new System.Drawing.Size(160, 21);
            // 
            // Fecha
            // 
            this.Fecha.Location = new System.Drawing.Point(60, 83);
            // 
            // Folio
            // 
            this.Folio.Location = new System.Drawing.Point(60, 53);
            this.Folio.MaxLength = 17;
            this.Folio.Size = new System.Drawing.Size(147, 20);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.pictureBox1);
            this.groupBox1.Size = new System.Drawing.Size(840, 426);
            this.groupBox1.Controls.SetChildIndex(this.StatusLiquidacion, 0);
            this.groupBox1.Controls.SetChildIndex(this.label8, 0);
            this.groupBox1.Controls.SetChildIndex(this.label1, 0);
            this.groupBox1.Controls.SetChildIndex(this.label2, 0);
            this.groupBox1.Controls.SetChildIndex(this.ListRutas, 0);
            this.groupBox1.Controls.SetChildIndex(this.ListVehiculos, 0);
            this.groupBox1.Controls.SetChildIndex(this.ListVendedores, 0);
            this.groupBox1.Controls.SetChildIndex(this.SalidaRuta, 0);
            this.groupBox1.Controls.SetChildIndex(this.ListAlmacenes, 0);
            this.groupBox1.Controls.SetChildIndex(this.Fecha, 0);
            this.groupBox1.Controls.SetChildIndex(this.Folio, 0);
            this.groupBox1.Controls.SetChildIndex(this.Total, 0);
            this.groupBox1.Controls.SetChildIndex(this.pictureBox1, 0);
            // 
            // ListVehiculos
            // 
            this.ListVehiculos.Location = new System.Drawing.Point(508, 84);
            // 
            // ListVendedores
            // 
            this.ListVendedores.Location = new System.Drawing.Point(508, 54);
            // 
            // SalidaRuta
            // 
            this.SalidaRuta.Location = new System.Drawing.Point(384, 367);
            this.SalidaRuta.Text = "Confirmar Salida";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::Controles.Properties.Resources.carga_de_camión;
            this.pictureBox1.Location = new System.Drawing.Point(679, 11);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(123, 48);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 20;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Visible = false;
            this.pictureBox1.MouseLeave += new System.EventHandler(this.pictureBox1_MouseLeave);
            this.pictureBox1.MouseEnter += new System.EventHandler(this.pictureBox1_MouseEnter);
            // 
            // ControlCargaCamion
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Name = "ControlCargaCamion";
            this.Size = new System.Drawing.Size(867, 443);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.PictureBox pictureBox1;
    }
}
