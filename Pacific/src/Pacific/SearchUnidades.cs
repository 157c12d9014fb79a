/*
 * Unit-catalogue lookup: Show points the shared grid and printout at tblCatUnidades, loads it,
 * then opens the dialog modally so PrincipalField holds the chosen first-column value.
 */
namespace Pacific
{
    public class SearchUnidades : SearchTable
    {
 
        public override void Show()
        {
            Sql = "SELECT COD_UND AS Código, DES_UND AS Descripción FROM tblCatUnidades ORDER BY COD_UND;";
            SqlTable = Sql;
            Table = "UNIDADES";
            ExecuteSearch();

            form.ShowDialog();

        }

        public SearchUnidades(string appPath, short companyId, string conexionBDEmpresas)
            : base(appPath, companyId, conexionBDEmpresas)
		{
		}
    }
}
