/*
 * Modal input box for one non-negative decimal, which is validated on Aceptar before the dialog
 * closes. The caller reads ImporteTotal and NumOpcion afterwards.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace EllaZo
{
    /// <summary>
    /// Captures one figure: option 3 an amount (a price or a payment), option 4 a discount
    /// percentage. ImporteTotal holds it and NumOpcion the option; NumOpcion is 0 when cancelled.
    /// </summary>
    public class frmCaptura : Form
    {
        public decimal ImporteTotal;
        public int NumOpcion;
        readonly int opcion;
        readonly TextBox txtImporte = new TextBox();

        public frmCaptura(int opcion)
        {
            this.opcion = opcion;
            Text = opcion == 4 ? "Descuento" : "Importe";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(300, 120);
            Label lbl = new Label { Text = opcion == 4 ? "Porcentaje de descuento:" : "Importe:" };
            lbl.SetBounds(12, 12, 276, 20);
            txtImporte.Name = "txtImporte";
            txtImporte.TextAlign = HorizontalAlignment.Right;
            txtImporte.SetBounds(12, 40, 276, 24);
            Button btnAceptar = new Button { Name = "btnAceptar", Text = "Aceptar" };
            btnAceptar.SetBounds(112, 80, 85, 28);
            btnAceptar.Click += btnAceptar_Click;
            // Only Cancelar carries a DialogResult. Aceptar has none, so the form stays open until
            // btnAceptar_Click accepts the text.
            Button btnCancelar = new Button { Name = "btnCancelar", Text = "Cancelar", DialogResult = DialogResult.Cancel };
            btnCancelar.SetBounds(203, 80, 85, 28);
            Controls.AddRange(new Control[] { lbl, txtImporte, btnAceptar, btnCancelar });
            // Enter in the text box runs the same validation through AcceptButton.
            AcceptButton = btnAceptar;
            CancelButton = btnCancelar;
        }

        void btnAceptar_Click(object sender, EventArgs e)
        {
            decimal importe;
            // The text is parsed with the current culture and NumberStyles.Number, so group
            // separators and a sign are allowed, but negatives are then refused. Option 4 also
            // caps the value at 100, so 12.5 passes and 150 is refused. Option 3 has no upper
            // bound and accepts 0.
            if (!decimal.TryParse(txtImporte.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out importe) || importe < 0 || (opcion == 4 && importe > 100))
            {
                MessageBox.Show(opcion == 4 ? "Capture un porcentaje entre 0 y 100" : "Capture un importe válido", Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                txtImporte.Focus();
                return;
            }
            ImporteTotal = importe;
            NumOpcion = opcion;
            // Setting DialogResult closes the modal form, and ShowDialog returns that value.
            DialogResult = DialogResult.OK;
        }
    }
}
