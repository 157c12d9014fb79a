/*
 * Shows a modal lookup of item groupings. Each row gives a grouping's code and description with
 * its group's description, joined through COD_GPO and sorted by group then code. The same query is
 * used for both Sql and SqlTable.
 */
namespace Pacific
{
    public class SearchAgrupacionesArticulos : SearchTable
    {
        public SearchAgrupacionesArticulos(string appPath, short companyId, string conexionBDEmpresas)
            : base(appPath, companyId, conexionBDEmpresas)
        {
        }

        public override void Show()
        {
            Sql = "SELECT COD_AGR AS Código, DES_AGR AS Descripción, DES_GPO AS Grupo FROM tblCatAgrupacionArt " +
                  "INNER JOIN tblAgrupacionArt ON tblCatAgrupacionArt.COD_GPO=tblAgrupacionArt.COD_GPO ORDER BY DES_GPO,COD_AGR;";
            SqlTable = Sql;
            Table = "AGRUPACIONES DE ARTÍCULOS";
            ExecuteSearch();
            form.ShowDialog();
        }
    }
}
