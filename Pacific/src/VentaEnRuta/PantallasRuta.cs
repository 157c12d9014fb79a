/*
 * Three dialog windows that MainForm opens modally, each docking one route control from Controles
 * and adding buttons that call its methods. PantallaLiquidacion keeps state between two steps:
 * Busca checks a folio in tblLiquidaciones, remembers its seller and unlocks the payments control,
 * then CierraLiquidacion books the captured total through Liquidador. The close button stays
 * disabled until Busca accepts a folio, so the two steps always run in that order.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Windows.Forms;
using Controles;

namespace VentaEnRuta
{
    /// <summary>
    /// "Carga de camiones": ControlCargaCamion with the buttons that save the load and confirm the
    /// truck's departure, and one that clears the screen for the next folio.
    /// </summary>
    public class PantallaCarga : Form
    {
        public readonly ControlCargaCamion Control = new ControlCargaCamion();
        public readonly Button Guardar = new Button();
        public readonly Button Salida = new Button();

        public PantallaCarga(string appPath, short companyId, string usuario)
        {
            Text = "Carga de camiones";
            ClientSize = new Size(1060, 620);
            StartPosition = FormStartPosition.CenterParent;
            Control.Dock = DockStyle.Fill;
            // Fill is added before the bottom panel: WinForms docks the last-added control first,
            // so the buttons take the bottom strip and the control fills the rest.
            Controls.Add(Control);
            // botones is already built here: field initializers run before the constructor body,
            // wherever the field is written.
            Controls.Add(botones);
            // Buttons line up in the order Boton is called.
            Boton(Guardar, "Guardar carga", delegate { Control.GuardaCarga(); });
            Boton(Salida, "Confirmar salida", delegate { Control.ConfirmarSalida(); });
            // Reloads the control so a new load can be captured after saving or confirming the
            // previous one.
            Boton(new Button(), "Nueva carga", delegate { Control.FillControl(appPath, usuario, companyId, ""); });
            // Loads the control last, once its buttons are wired.
            Control.FillControl(appPath, usuario, companyId, "");
        }

        readonly FlowLayoutPanel botones = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40 };

        void Boton(Button boton, string texto, EventHandler clic)
        {
            boton.Text = texto;
            boton.Size = new Size(150, 29);
            boton.Click += clic;
            botones.Controls.Add(boton);
        }
    }

    /// <summary>
    /// "Recepción de ruta": ControlRecepcionCarga and the button that confirms the reception.
    /// </summary>
    public class PantallaRecepcion : Form
    {
        public readonly ControlRecepcionCarga Control = new ControlRecepcionCarga();
        public readonly Button Recibir = new Button();

        public PantallaRecepcion(string appPath, short companyId, string usuario)
        {
            Text = "Recepción de ruta";
            ClientSize = new Size(1060, 640);
            StartPosition = FormStartPosition.CenterParent;
            Control.Dock = DockStyle.Fill;
            Controls.Add(Control);
            Recibir.Text = "Confirmar recepción";
            Recibir.Size = new Size(160, 29);
            // The Fill-then-Bottom order matches PantallaCarga for the same docking reason.
            Recibir.Click += delegate { Control.ConfirmarRecepcion(); };
            FlowLayoutPanel botones = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40 };
            botones.Controls.Add(Recibir);
            Controls.Add(botones);
            Control.FillControl(appPath, usuario, companyId, "");
        }
    }

    /// <summary>
    /// "Pago y cierre de liquidación": the folio of a received settlement shows what is left to
    /// settle; ControlPagoLiquidacion takes the payments, and closing books them in the register
    /// (Liquidador.CierraLiquidacion, register of the Caja box), credits them to the seller
    /// (concept DELFIN.INI [VTA EN RUTA] ABVEND) and closes the settlement.
    /// </summary>
    public class PantallaLiquidacion : Form
    {
        public readonly TextBox Folio = new TextBox();
        public readonly NumericUpDown Caja = new NumericUpDown();
        public readonly ControlPagoLiquidacion Pagos = new ControlPagoLiquidacion();
        public readonly Button Cerrar = new Button();
        readonly string appPath;
        readonly short companyId;
        readonly string usuario;
        /// <summary>
        /// Set only by a successful Busca; CierraLiquidacion credits this seller.
        /// </summary>
        string vendedor = "";

        public PantallaLiquidacion(string appPath, short companyId, string usuario)
        {
            this.appPath = appPath;
            this.companyId = companyId;
            this.usuario = usuario;
            Text = "Pago y cierre de liquidación";
            ClientSize = new Size(640, 430);
            StartPosition = FormStartPosition.CenterParent;
            Controls.Add(new Label { Text = "Folio:", Location = new Point(12, 15), AutoSize = true });
            Folio.SetBounds(60, 12, 150, 20);
            // Enter runs the search; Handled stops the key from going on to the box.
            Folio.KeyPress += delegate (object s, KeyPressEventArgs e) { if (e.KeyChar == (char)Keys.Return) { e.Handled = true; Busca(); } };
            Controls.Add(Folio);
            Controls.Add(new Label { Text = "Caja:", Location = new Point(240, 15), AutoSize = true });
            Caja.SetBounds(280, 12, 60, 20);
            // Keeps the register number at 1 or more before it is cast to short in
            // CierraLiquidacion.
            Caja.Minimum = 1;
            Controls.Add(Caja);
            Pagos.Location = new Point(0, 45);
            // Payments and the close button stay off until Busca accepts a folio.
            Pagos.Enabled = false;
            Controls.Add(Pagos);
            Cerrar.Text = "Cerrar liquidación";
            // Pagos has grown with its font (AutoScaleMode.Font; under Mono it does): the button and the window follow it.
            Cerrar.SetBounds(240, Pagos.Bottom + 8, 160, 29);
            // Grows the window but never shrinks it: if Pagos ends at 700, the width becomes 700
            // instead of 640, and the height leaves 11 pixels under the button.
            ClientSize = new Size(Math.Max(ClientSize.Width, Pagos.Right), Math.Max(ClientSize.Height, Cerrar.Bottom + 11));
            Cerrar.Enabled = false;
            Cerrar.Click += delegate { CierraLiquidacion(); };
            Controls.Add(Cerrar);
        }

        /// <summary>
        /// Only a settlement received back from its route (EN_RUTA 2 or 3) and not closed yet can
        /// be paid.
        /// </summary>
        public bool Busca()
        {
            DbConnection cnn = new DataBase(appPath, companyId, "").CreateDBConnection();
            cnn.Open();
            DataTable liquidacion = PS_FuncionesVB.Conexion.Tabla(cnn, "SELECT EN_RUTA, SALDO, COD_VEN, FEC_CIERRE FROM tblLiquidaciones WHERE FOL_LIQ=?", Folio.Text);
            // Tabla returns a DataTable, so the connection is closed before the rows are read.
            cnn.Close();
            // Starts as the not-found message; only the valid branch clears it.
            string aviso = "No existe la liquidación";
            if (liquidacion.Rows.Count > 0)
            {
                DataRow dr = liquidacion.Rows[0];
                // EN_RUTA 0 or 1 means not yet received back.
                if (Convert.ToInt16(dr["EN_RUTA"]) < 2)
                    aviso = "La liquidación no ha sido recibida";
                else if (dr["FEC_CIERRE"] != DBNull.Value)
                    aviso = "La liquidación ya está cerrada";
                else
                {
                    aviso = "";
                    vendedor = dr["COD_VEN"].ToString();
                    // SALDO gets two decimals and group separators of the current culture, so
                    // 12345.5 reads as 12,345.50 in English.
                    Pagos.SetPorLiquidar = "Por liquidar: " + Convert.ToDecimal(dr["SALDO"]).ToString("#,##0.00");
                }
            }
            if (aviso.Length > 0)
            {
                MessageBox.Show(aviso, "Información", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            Pagos.Enabled = true;
            Pagos.FillControls(appPath, companyId);
            // Locks the folio so CierraLiquidacion closes the same settlement Busca checked.
            Folio.Enabled = false;
            Cerrar.Enabled = true;
            return true;
        }

        public bool CierraLiquidacion()
        {
            decimal total = Pagos.GetTotal;
            // Zero or a negative total stops the close with nothing booked.
            if (total <= 0)
            {
                MessageBox.Show("Capture el importe pagado", "Información", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            Liquidador liquidador = new Liquidador(appPath, companyId, "");
            // Registers the close first, then credits the same total to the seller, with the
            // concept code read from the ini file.
            liquidador.CierraLiquidacion(Folio.Text, total, Pagos.GetFormasPago, (short)Caja.Value, usuario);
            liquidador.GeneraAbonoVendedor(vendedor, Folio.Text, total, FunctionStatic.ReadIni("VTA EN RUTA", "ABVEND", appPath));
            // Nothing re-enables the folio box, so another settlement needs the window opened
            // again.
            Cerrar.Enabled = false;
            Pagos.Enabled = false;
            Pagos.SetPorLiquidar = "Liquidación cerrada";
            return true;
        }
    }
}
