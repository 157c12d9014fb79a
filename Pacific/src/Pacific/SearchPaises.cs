using System.Data.Common;
using System.Windows.Forms;

namespace Pacific
{
    /// <summary>
    /// Clase que genera la busqueda de los paises
    /// </summary>
    /// <returns>
    /// Muestra la forma SearchTable, donde despliega los resultados de la busqueda
    /// </returns>
    public class SearchPaises : SearchTable
    {
        public SearchPaises(string appPath, short companyId, string conexionBDEmpresas) : base(appPath, companyId, conexionBDEmpresas) { }

        /// <summary>
        /// The short list shows only code and description. SqlTable adds the NOM_PAIS column for
        /// the full table view.
        /// </summary>
        public override void Show()
        {
            Sql = "SELECT COD_PAIS AS Código, DES_PAIS AS Descripción FROM tblPais ORDER BY COD_PAIS;";
            SqlTable = "SELECT COD_PAIS AS Código, DES_PAIS AS Descripción, NOM_PAIS AS Nomenclatura FROM tblPais ORDER BY COD_PAIS;";
            Table = "PAÍSES";
            ExecuteSearch();
            form.ShowDialog();
        }
    }
}
