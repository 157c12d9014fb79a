/*
 * A fixed-size modal dialog that shows a caption and a prompt over a masked box. PedirPassword
 * shows it and gives back the typed text. The caller creates and disposes it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PS_FormasVB
{
    /// <summary>A supervisor's password dialog: a caption, a masked box, Aceptar and Cancelar.</summary>
    public class frmPassword : Form
    {
        protected readonly TextBox txtPassword = new TextBox();
        protected readonly Label lblMensaje = new Label();

        public frmPassword(string sTitulo, string sMensaje)
        {
            Text = sTitulo;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(320, 120);
            lblMensaje.Text = sMensaje;
            lblMensaje.SetBounds(12, 12, 296, 20);
            txtPassword.Name = "txtPassword";
            txtPassword.UseSystemPasswordChar = true;
            txtPassword.SetBounds(12, 40, 296, 24);
            // Both buttons close the dialog through their DialogResult, so no click handlers are
            // needed.
            Button btnAceptar = new Button { Name = "btnAceptar", Text = "Aceptar", DialogResult = DialogResult.OK };
            btnAceptar.SetBounds(132, 80, 85, 28);
            Button btnCancelar = new Button { Name = "btnCancelar", Text = "Cancelar", DialogResult = DialogResult.Cancel };
            btnCancelar.SetBounds(223, 80, 85, 28);
            Controls.AddRange(new Control[] { lblMensaje, txtPassword, btnAceptar, btnCancelar });
            // Enter accepts and Esc cancels.
            AcceptButton = btnAceptar;
            CancelButton = btnCancelar;
        }

        /// <summary>The password typed, or null when the dialog was cancelled.</summary>
        public string PedirPassword()
        {
            // Accepting with an empty box returns "", which callers can tell apart from null for a
            // cancel.
            return ShowDialog() == DialogResult.OK ? txtPassword.Text : null;
        }
    }
}
