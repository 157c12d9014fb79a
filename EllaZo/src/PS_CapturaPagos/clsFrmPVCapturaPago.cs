/*
 * Show reads the payment forms and the non-base currencies with a positive rate on one short-lived
 * connection, picks the cash and card form codes with Forma, and opens frmCapturaPago modally.
 * Nothing is written to the database. The dialog recomputes what is paid and the change on every
 * edit through Calcula, and closes with OK only once btnAceptar_Click accepts the amounts. After
 * OK, Renglon appends a row for each amount above zero in the order card, foreign currency, cash,
 * so RENGLON counts 1, 2, 3 over the rows actually added.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace PS_CapturaPagos
{
    public enum PSTipoDeTransaccionCaja
    {
        ABONO_APARTADO = 1
    }

    public enum PSEdicionCaja
    {
        CajaCobranza = 1
    }

    /// <summary>
    /// The cash register's payment capture: how an amount is paid, in cash (base currency), by card
    /// (with its voucher reference) and in a foreign currency (tblMonedas at its rate), and the
    /// change. Show opens it modally; when accepted (Modifica) rstArregloPago holds one row per
    /// payment form used, in 17 columns (NUM_CAJ, COD_FRP, REF_PAG, MON_PAG, TIP_CAM, TOT_PAG,
    /// TOT_PAG_PTOS, TOT_APA, USU_AUT, IMP_CAR, POR_CAR, RENGLON, IMP_MB, DIF_TC, NUM_REF_FE,
    /// REFER_TARJETA, ANTICIPO), cash last, and the change is given in the base currency. The forms
    /// are those of tblFormasPago: the first of COD_PAG 1 (cash) and of COD_PAG 2 (card).
    /// </summary>
    public partial class clsFrmPVCapturaPago
    {
        public bool Modifica;
        public ADODB.Recordset rstArregloPago;
        public decimal TCCambio = 1;
        public decimal TotalCambio;
        public decimal TotalCambioME;
        public int MonedaCambio = 1;
        public string ReferenciaPacificTC = "";

        public void Show(string sCadenaConexion, bool bEsDependencia, string sRutaApp, string sManual, PSTipoDeTransaccionCaja tipo, short iCaja, bool bTarjetaEnLinea, byte bUtilizaTarjeta, string sIdSitio, string sKey, string sEmpresa, string sCodCli, decimal cTotal, string sVendedor, string sCobrador, PSEdicionCaja edicion, ref Array arregloTotalCapturaPagos, string sTCCuenta, string sTCPassword, short iTiempoDeEspera, bool bNoMultiplesPagos, string sDato1, string sDato2)
        {
            // Reset first so that every early return below leaves Modifica false.
            Modifica = false;
            DataTable formas, monedas;
            using (DbConnection cnn = PS_Conexiones.Conexiones.Conexion(sCadenaConexion))
            {
                formas = PS_Conexiones.Conexiones.DevuelveDataTable(cnn, "SELECT COD_FRP, COD_PAG FROM tblFormasPago ORDER BY COD_FRP");
                // COD_MON 1 is left out because it is the base currency. Only positive rates are
                // read, so the foreign amount is never multiplied by zero.
                monedas = PS_Conexiones.Conexiones.DevuelveDataTable(cnn, "SELECT COD_MON, DES_MON, TIP_CAM FROM tblMonedas WHERE COD_MON<>1 AND TIP_CAM>0 ORDER BY COD_MON");
            }
            // Forma returns null when no form has that COD_PAG. A missing card form only disables
            // the card boxes, but a missing cash form aborts, because both the foreign-currency
            // row and the cash row use the cash form code.
            string efectivo = Forma(formas, 1), tarjeta = Forma(formas, 2);
            if (efectivo == null)
            {
                MessageBox.Show("No hay forma de pago en efectivo (tblFormasPago)", "Pagos", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            using (frmCapturaPago frm = new frmCapturaPago(cTotal, tarjeta != null, monedas))
            {
                if (frm.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                // Columns.Add with only a name gives string columns, so every value is stored as
                // text, with numbers in invariant culture.
                DataTable pagos = new DataTable();
                foreach (string columna in new[] { "NUM_CAJ", "COD_FRP", "REF_PAG", "MON_PAG", "TIP_CAM", "TOT_PAG", "TOT_PAG_PTOS", "TOT_APA", "USU_AUT", "IMP_CAR", "POR_CAR", "RENGLON", "IMP_MB", "DIF_TC", "NUM_REF_FE", "REFER_TARJETA", "ANTICIPO" })
                {
                    pagos.Columns.Add(columna);
                }
                if (frm.Tarjeta > 0)
                {
                    // The card row is in the base currency at rate 1, and its reference fills both
                    // REF_PAG and REFER_TARJETA.
                    Renglon(pagos, iCaja, tarjeta, frm.Referencia, 1, 1, frm.Tarjeta, frm.Referencia);
                }
                if (frm.Extranjera > 0)
                {
                    // The foreign-currency row carries the amount in that currency. Renglon
                    // derives its base-currency IMP_MB from the rate.
                    Renglon(pagos, iCaja, efectivo, "", frm.Moneda, frm.TipoCambio, frm.Extranjera, "");
                }
                if (frm.Efectivo > 0)
                {
                    Renglon(pagos, iCaja, efectivo, "", 1, 1, frm.Efectivo, "");
                }
                // TCCambio and MonedaCambio keep their defaults of 1, so the change is in the base
                // currency.
                rstArregloPago = new ADODB.Recordset(pagos);
                TotalCambio = frm.Cambio;
                // Rows can be empty after OK. For example, with cTotal 0 the prefilled cash is
                // 0.00, the checks pass, no row is added and Modifica stays false.
                Modifica = pagos.Rows.Count > 0;
            }
        }

        /// <summary>
        /// Scans the rows in the query's COD_FRP order, so the lowest COD_FRP with that COD_PAG
        /// wins.
        /// </summary>
        private static string Forma(DataTable formas, int tipoPago)
        {
            foreach (DataRow forma in formas.Rows)
            {
                if (Convert.ToInt32(forma["COD_PAG"]) == tipoPago)
                {
                    return forma["COD_FRP"].ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// RENGLON is the row count before the add plus one. TOT_APA repeats the amount, and IMP_MB
        /// is amount times rate, not rounded here (20 at 17.50 gives 350.00). Points, charge,
        /// DIF_TC and ANTICIPO are always "0".
        /// </summary>
        private static void Renglon(DataTable pagos, short iCaja, string formaPago, string referencia, int moneda, decimal tipoCambio, decimal importe, string referenciaTarjeta)
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            pagos.Rows.Add(iCaja.ToString(), formaPago, referencia, moneda.ToString(), tipoCambio.ToString(c), importe.ToString(c), "0", importe.ToString(c), "", "0", "0",
                (pagos.Rows.Count + 1).ToString(), (importe * tipoCambio).ToString(c), "0", "", referenciaTarjeta, "0");
        }
    }

    /// <summary>The capture window: amounts by payment form, what is paid and the change.</summary>
    internal class frmCapturaPago : Form
    {
        /// <summary>
        /// Calcula fills these fields, and Show reads them after the dialog returns OK.
        /// </summary>
        public decimal Efectivo, Tarjeta, Extranjera, TipoCambio = 1, Cambio;
        public int Moneda = 1;
        public string Referencia = "";
        readonly decimal total;
        readonly DataTable monedas;
        readonly TextBox txtEfectivo = new TextBox(), txtTarjeta = new TextBox(), txtReferencia = new TextBox(), txtExtranjera = new TextBox();
        readonly ComboBox cboMoneda = new ComboBox();
        readonly Label lblPagado = new Label(), lblCambio = new Label();

        public frmCapturaPago(decimal total, bool conTarjeta, DataTable monedas)
        {
            this.total = total;
            this.monedas = monedas;
            Text = "Forma de pago";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(380, 290);
            int y = 12;
            Fila("A pagar:", new Label { Text = total.ToString("#,##0.00"), Font = new Font(Font, FontStyle.Bold), TextAlign = ContentAlignment.MiddleRight }, ref y);
            txtEfectivo.Name = "txtEfectivo";
            Fila("Efectivo:", txtEfectivo, ref y);
            txtTarjeta.Name = "txtTarjeta";
            txtTarjeta.Enabled = conTarjeta;
            Fila("Tarjeta:", txtTarjeta, ref y);
            txtReferencia.Name = "txtReferencia";
            txtReferencia.Enabled = conTarjeta;
            Fila("Referencia tarjeta:", txtReferencia, ref y);
            cboMoneda.Name = "cboMoneda";
            cboMoneda.DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (DataRow moneda in monedas.Rows)
            {
                // The items are added in the same order as the monedas rows, so Calcula can index
                // monedas.Rows with SelectedIndex.
                cboMoneda.Items.Add(moneda["DES_MON"].ToString() + " (" + Convert.ToDecimal(moneda["TIP_CAM"]).ToString("0.00##") + ")");
            }
            // With no foreign currency, the combo stays at index -1 and Calcula keeps Moneda 1 and
            // TipoCambio 1.
            cboMoneda.Enabled = txtExtranjera.Enabled = monedas.Rows.Count > 0;
            if (monedas.Rows.Count > 0)
            {
                cboMoneda.SelectedIndex = 0;
            }
            Fila("Moneda extranjera:", cboMoneda, ref y);
            txtExtranjera.Name = "txtExtranjera";
            Fila("Importe en esa moneda:", txtExtranjera, ref y);
            lblPagado.Name = "lblPagado";
            Fila("Pagado:", lblPagado, ref y);
            lblCambio.Name = "lblCambio";
            Fila("Cambio:", lblCambio, ref y);
            foreach (Control c in new Control[] { txtEfectivo, txtTarjeta, txtExtranjera, cboMoneda })
            {
                c.TextChanged += (s, e) => Calcula();
            }
            cboMoneda.SelectedIndexChanged += (s, e) => Calcula();
            Button btnAceptar = new Button { Name = "btnAceptar", Text = "Aceptar" };
            btnAceptar.SetBounds(192, 250, 85, 28);
            btnAceptar.Click += btnAceptar_Click;
            // Cancelar closes through its DialogResult. Aceptar has none, so the form stays open
            // until btnAceptar_Click sets OK.
            Button btnCancelar = new Button { Name = "btnCancelar", Text = "Cancelar", DialogResult = DialogResult.Cancel };
            btnCancelar.SetBounds(283, 250, 85, 28);
            Controls.AddRange(new Control[] { btnAceptar, btnCancelar });
            AcceptButton = btnAceptar;
            CancelButton = btnCancelar;
            // The cash box starts at the full amount, so accepting at once pays everything in cash
            // with no change.
            txtEfectivo.Text = total.ToString("0.00");
            Calcula();
        }

        /// <summary>
        /// Lays out one label and control pair at the running height y, then moves y down 29 pixels
        /// for the next row.
        /// </summary>
        void Fila(string etiqueta, Control control, ref int y)
        {
            Label lbl = new Label { Text = etiqueta };
            lbl.SetBounds(12, y + 3, 150, 20);
            control.SetBounds(170, y, 198, 24);
            Controls.Add(lbl);
            Controls.Add(control);
            y += 29;
        }

        /// <summary>
        /// An empty box counts as valid with 0. Text is parsed in the current culture and may use
        /// group separators, but a negative or unparsable amount makes the result false.
        /// </summary>
        static bool Importe(TextBox txt, out decimal importe)
        {
            importe = 0;
            return txt.Text.Trim().Length == 0 || (decimal.TryParse(txt.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out importe) && importe >= 0);
        }

        bool Calcula()
        {
            // The non-short-circuit & parses all three boxes, so every amount field is refreshed
            // even when one box is invalid.
            bool valido = Importe(txtEfectivo, out Efectivo) & Importe(txtTarjeta, out Tarjeta) & Importe(txtExtranjera, out Extranjera);
            if (cboMoneda.SelectedIndex >= 0)
            {
                DataRow moneda = monedas.Rows[cboMoneda.SelectedIndex];
                Moneda = Convert.ToInt32(moneda["COD_MON"]);
                TipoCambio = Convert.ToDecimal(moneda["TIP_CAM"]);
            }
            // The foreign amount is rounded to two decimals in the base currency. For example, 20
            // at 17.255 is 345.10; with a total of 500, cash 200, card 0 and that amount, pagado
            // is 545.10 and Cambio is 45.10.
            decimal pagado = Efectivo + Tarjeta + Math.Round(Extranjera * TipoCambio, 2);
            Cambio = Math.Max(0, pagado - total);
            lblPagado.Text = valido ? pagado.ToString("#,##0.00") : "?";
            lblCambio.Text = valido ? Cambio.ToString("#,##0.00") : "?";
            return valido;
        }

        void btnAceptar_Click(object sender, EventArgs e)
        {
            string error = null;
            Referencia = txtReferencia.Text.Trim().Replace(" ", "");
            // The checks run in order and only the first failure is shown. Card above the total is
            // rejected even when it covers the payment, for example card 600 on a total of 500.
            if (!Calcula())
                error = "Capture importes válidos";
            else if (Efectivo + Tarjeta + Math.Round(Extranjera * TipoCambio, 2) < total)
                error = "El pago no cubre el importe";
            else if (Tarjeta > total)
                error = "El pago con tarjeta no puede exceder el importe";
            else if (Tarjeta > 0 && Referencia.Length == 0)
                error = "Capture la referencia del pago con tarjeta";
            else if (Cambio > Efectivo + Math.Round(Extranjera * TipoCambio, 2))
                error = "El cambio sólo se da del efectivo";
            if (error != null)
            {
                MessageBox.Show(error, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            // Setting DialogResult closes the modal dialog and returns OK to ShowDialog.
            DialogResult = DialogResult.OK;
        }
    }
}
