using System.Drawing;
using System.Windows.Forms;

namespace EllaZo
{
    /// <summary>
    /// Asks what to do with the money of a paid layaway being cancelled: accion 1 moves it to another
    /// layaway of the customer, 2 leaves it as a customer advance, 0 (closing) does nothing.
    /// </summary>
    public class frmMensaje : Form
    {
        public int accion;

        public frmMensaje()
        {
            Text = "Cancelación de apartado";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(420, 110);
            Label lbl = new Label { Text = "El apartado tiene abonos. ¿Qué desea hacer con ellos?" };
            lbl.SetBounds(12, 12, 396, 20);
            Button btnTraspaso = new Button { Name = "btnTraspaso", Text = "Abonar a otro apartado" };
            btnTraspaso.SetBounds(12, 60, 150, 32);
            btnTraspaso.Click += (s, e) => { accion = 1; Close(); };
            Button btnAnticipo = new Button { Name = "btnAnticipo", Text = "Dejar como anticipo" };
            btnAnticipo.SetBounds(168, 60, 150, 32);
            btnAnticipo.Click += (s, e) => { accion = 2; Close(); };
            Button btnNada = new Button { Name = "btnNada", Text = "Cancelar", DialogResult = DialogResult.Cancel };
            btnNada.SetBounds(324, 60, 84, 32);
            Controls.AddRange(new Control[] { lbl, btnTraspaso, btnAnticipo, btnNada });
            CancelButton = btnNada;
        }
    }
}
