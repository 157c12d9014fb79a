/*
 * Shows a modal lookup of supplier groups, code and description sorted by code, using one query
 * for both Sql and SqlTable.
 */
namespace Pacific
{
    public class SearchGrupoProveedores : SearchTable
    {
        public SearchGrupoProveedores(string appPath, short companyId, string conexionBDEmpresas)
            : base(appPath, companyId, conexionBDEmpresas)
        {
        }

        public override void Show()
        {
            Sql = "SELECT COD_GPO AS Código, DES_GPO AS Descripción FROM tblGpoProveedor ORDER BY COD_GPO;";
            SqlTable = Sql;
            Table = "GRUPOS DE PROVEEDORES";
            ExecuteSearch();
            form.ShowDialog();
        }
    }
}
