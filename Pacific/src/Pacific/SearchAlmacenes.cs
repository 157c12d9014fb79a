/*
 * Warehouse lookup built on SearchTable. Show sets a short code and description query, a fuller
 * query that adds warehouse type and branch, and the table label, then runs the search and opens
 * the form as a modal dialog.
 */
using System.Windows.Forms;

namespace Pacific
{
    public class SearchAlmacenes : SearchTable
    {
        public SearchAlmacenes(string appPath, short companyId,
            string conexionBDEmpresas) : base(appPath, companyId, conexionBDEmpresas)
        {
        }

        public override void Show()
        {
            Sql = "SELECT COD_ALM AS Código, DES_ALM AS Descripción FROM tblCatAlmacenes ORDER BY COD_ALM;";

            // The inner joins leave out warehouses with no matching type or branch row, so this
            // query can return fewer rows than Sql.
            SqlTable = "SELECT COD_ALM AS Código, DES_ALM AS Descripción, DES_TIP AS Tipo, DES_SUCU AS Sucursal " +
                       "FROM (tblCatAlmacenes INNER JOIN tblTiposAlmacen ON tblCatAlmacenes.COD_TIP=tblTiposAlmacen.COD_TIP) " +
                       "INNER JOIN tblSucursales ON tblCatAlmacenes.COD_SUCU=tblSucursales.COD_SUCU " +
                       "ORDER BY tblCatAlmacenes.COD_SUCU,tblCatAlmacenes.COD_TIP,COD_ALM;";
            Table = "ALMACENES";

            ExecuteSearch();
            form.ShowDialog();
        }
    }
}
