using System.Windows.Forms;
using System.Data.Common;

namespace Pacific
{
    /// <summary>
    /// Clase que muestra la busqueda de los usuarios
    /// </summary>
    /// <returns>
    /// Muestra la forma SearchTable, donde despliega los resultados de la busqueda
    /// </returns>
    public class SearchUsuarios : SearchTable
    {
        public SearchUsuarios(string appPath, short companyId, string conexionBDEmpresas) : base(appPath, companyId, conexionBDEmpresas) { }

        /// <summary>
        /// The short list shows code and name. The table view joins user type and status, so users
        /// whose TIP_USU or ESTATUS has no catalog row appear only in the short list.
        /// </summary>
        public override void Show()
        {
            Sql = "SELECT COD_USU AS Código, NOM_USU AS Descripción FROM tblUsuarios ORDER BY COD_USU;";
            SqlTable = "SELECT COD_USU AS Código, NOM_USU AS Descripción, MAX_DES AS Max_Dscto, DES_TIP AS Tipo, DES_EST AS Estatus FROM (tblUsuarios INNER JOIN tblTipoUsuarios ON tblUsuarios.TIP_USU=tblTipoUsuarios.COD_TIP) INNER JOIN tblStatUsuarios ON tblUsuarios.ESTATUS=tblStatUsuarios.COD_EST ORDER BY COD_USU;";
            Table = "USUARIOS";
            ExecuteSearch();
            form.ShowDialog();
        }
    }
}
