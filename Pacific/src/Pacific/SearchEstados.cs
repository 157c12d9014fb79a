/*
 * Sets up the shared search form for the state table: Show fills in the queries and table name,
 * then runs the search and opens the form modally.
 */
namespace Pacific
{
    public class SearchEstados : SearchTable
    {
        #region Methods

        public override void Show()
        {
            // Both queries read tblEstado ordered by code; SqlTable adds nomenclature and number
            // columns to the code and description of Sql, and both are set before ExecuteSearch
            // runs.
            Sql = "SELECT COD_EST AS Código, DES_EST AS Descripción " +
                  "FROM tblEstado " +
                  "ORDER BY COD_EST;";

            SqlTable = "SELECT COD_EST AS Código, DES_EST AS Descripción, NOM_EST AS Nomenclatura, NUM_EST AS Num_Estado " +
                       "FROM tblEstado " +
                       "ORDER BY COD_EST;";
            Table = "ESTADOS";
            ExecuteSearch();
            form.ShowDialog();
        }

        #endregion

        public SearchEstados(string appPath, short companyId, string conexionBDEmpresas)
            : base(appPath, companyId, conexionBDEmpresas)
        {

        }
    }
}
