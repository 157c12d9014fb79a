using System.Data.Common;
using System.Windows.Forms;

namespace Pacific
{
    /// <summary>
    /// Clase que genera la busqueda de los servicios
    /// </summary>
    /// <returns>
    /// Muestra la forma SearchTable, donde despliega los resultados de la busqueda
    /// </returns>
    public class SearchServicios : SearchTable
    {
        public SearchServicios(string appPath, short companyId, string conexionBDEmpresas) : base(appPath, companyId, conexionBDEmpresas) { }

        /// <summary>
        /// The same query feeds both the short list and the table view. ShowDialog is modal, so
        /// Show returns only after the dialog closes.
        /// </summary>
        public override void Show()
        {
            Sql = "SELECT COD_SER AS Código, DES_SER AS Descripción FROM tblServicios ORDER BY COD_SER;";
            SqlTable = Sql;
            Table = "SERVICIOS";
            ExecuteSearch();
            form.ShowDialog();
        }
    }
}
