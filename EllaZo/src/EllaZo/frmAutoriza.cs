using PS_PermisosNET;

namespace EllaZo
{
    /// <summary>
    /// A supervisor's password before deleting a row (mode 1) or cancelling a layaway (mode 2). The
    /// password must be an active user's holding authorization 21 or 22 in tblAutorizaciones.
    /// Autorizado keeps the answer of the last dialog.
    /// </summary>
    public class frmAutoriza : PS_FormasVB.frmPassword
    {
        public static bool Autorizado;
        readonly int modo;

        public frmAutoriza(int modo)
            : base("Autorización", modo == 2 ? "Contraseña para cancelar el apartado:" : "Contraseña para borrar el renglón:")
        {
            this.modo = modo;
            Autorizado = false;
            FormClosing += (s, e) =>
            {
                if (DialogResult != System.Windows.Forms.DialogResult.OK)
                    return;
                Permisos permisos = new Permisos();
                Autorizado = permisos.AutorizacionPassword(Apartado.sCadenaConexion, false, (Permisos.OpcionesDeAutorizacion)(short)(20 + this.modo), txtPassword.Text, true);
                if (!Autorizado)
                    System.Windows.Forms.MessageBox.Show("Contraseña no autorizada", Text, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            };
        }
    }
}
