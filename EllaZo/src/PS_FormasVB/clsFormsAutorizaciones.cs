using System.Windows.Forms;
using PS_PermisosNET;

namespace PS_FormasVB
{
    /// <summary>Program asking for the authorization (it names the dialog).</summary>
    public enum PSProyectos
    {
        DelFin_cx = 0,
        PS_mnuAplicacion = 1
    }

    /// <summary>Actions that need a supervisor; the number is tblAutorizaciones.COD_AUT.</summary>
    public enum PSOpcionesDeAutorizacion
    {
        PV_CambiarPreciosVenta = 20
    }

    /// <summary>
    /// Asks a supervisor's password and checks it as PS_PermisosNET does: an active user
    /// (tblUsuarios.PASS_USU, SHA-256) holding the option in tblAutorizaciones.
    /// </summary>
    public partial class clsFormsAutorizaciones
    {
        public bool AutorizacionExitosa { get; private set; }
        /// <summary>Code of the user who authorized, "" when nobody did.</summary>
        public string UsuarioAutoriza { get; private set; } = "";

        public void MostrarPasswordAutorizacion(string sCadenaConexion, bool bConexionExterna, PSProyectos proyecto, PSOpcionesDeAutorizacion opcion)
        {
            AutorizacionExitosa = false;
            UsuarioAutoriza = "";
            using (frmPassword forma = new frmPassword(proyecto == PSProyectos.DelFin_cx ? "DelFin - Autorización" : "Autorización", "Contraseña del supervisor:"))
            {
                string sPassword = forma.PedirPassword();
                if (sPassword == null)
                    return;
                Permisos permisos = new Permisos();
                AutorizacionExitosa = permisos.AutorizacionPassword(sCadenaConexion, bConexionExterna, (Permisos.OpcionesDeAutorizacion)(short)opcion, sPassword, true);
                UsuarioAutoriza = permisos.CodigoDelUsuario();
            }
            if (!AutorizacionExitosa)
                MessageBox.Show("Contraseña no autorizada", "Autorización", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
    }

    /// <summary>Points/amount capture of the point of sale; the layaway screen creates it but asks nothing of it.</summary>
    public partial class clsFrmPtoImporte
    {
    }
}
