using System.Data;
using System.Windows.Forms;

namespace PS_PoliticasPrecios
{
    /// <summary>Who may lower a price: an active user (tblUsuarios.ESTATUS=1) whose MAX_DES is above 0.</summary>
    public partial class clsDescuentos
    {
        /// <summary>True when the user may give discounts; otherwise tells the user why not.</summary>
        public bool PermitirDescuento(string sCadenaConexion, ref string sUsuario)
        {
            DataTable t = Datos.Tabla(sCadenaConexion, "SELECT MAX_DES FROM tblUsuarios WHERE COD_USU=? AND ESTATUS=1", sUsuario);
            if (t.Rows.Count > 0 && Datos.Decimal(t.Rows[0]["MAX_DES"]) > 0)
                return true;
            MessageBox.Show("El usuario " + sUsuario + " no tiene permiso para otorgar descuentos", "Descuentos", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            return false;
        }
    }
}
