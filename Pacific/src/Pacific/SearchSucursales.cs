/*
 * Branch search built on SearchTable: Show sets a two-column query, a variant that adds
 * ES_PRINCIPAL as Tipo, and the table name, then runs ExecuteSearch and opens the form modally.
 */
using System.Windows.Forms;

namespace Pacific
{
    public class SearchSucursales : SearchTable
    {
        public SearchSucursales(string appPath, short companyId, string conexionBDEmpresas) : base(appPath, companyId, conexionBDEmpresas) { }

        public override void Show()
        {
            Sql = "SELECT COD_SUCU AS Código, DES_SUCU AS Descripción FROM tblSucursales ORDER BY COD_SUCU;";
            SqlTable = "SELECT COD_SUCU AS Código, DES_SUCU AS Descripción, ES_PRINCIPAL AS Tipo FROM tblSucursales ORDER BY COD_SUCU;";
            Table = "SUCURSALES";
            ExecuteSearch();
            form.ShowDialog();
        }
    }
}
