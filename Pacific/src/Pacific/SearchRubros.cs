namespace Pacific
{
    /// <summary>
    /// Clase que muestra la busqueda de los rubros
    /// </summary>
    /// <returns>
    /// Muestra la forma SearchTable, donde despliega los resultados de la busqueda
    /// </returns>
    public class SearchRubros : SearchTable
    {
        public SearchRubros(string appPath, short companyId, string conexionBDEmpresas) : base(appPath, companyId, conexionBDEmpresas) { }

        /// <summary>
        /// The same query feeds both views, so CUENTA_RUBRO also appears in the short list.
        /// </summary>
        public override void Show()
        {
            Sql = "SELECT COD_RUBRO AS Código, DES_RUBRO AS Descripción, CUENTA_RUBRO AS Cuenta FROM tblCatRubros ORDER BY COD_RUBRO;";
            SqlTable = Sql;
            Table = "RUBROS";
            ExecuteSearch();
            form.ShowDialog();
        }
    }
}
