/*
 * Shows a modal seller lookup: Show lists all sellers, and Show(tipoVendedor) lists only those of
 * one type. Both leave out the code 'BORR'. Sql returns code, name and seller type, while SqlTable
 * returns code, name, phone and route. The two queries therefore expose different columns.
 */
namespace Pacific
{
    public class SearchCatalogoVendedores : SearchTable
    {
        public SearchCatalogoVendedores(string appPath, short companyId, string conexionBDEmpresas)
            : base(appPath, companyId, conexionBDEmpresas)
        {
        }

        public override void Show()
        {
            Sql = "SELECT COD_VEN AS Código, NOM_VEN AS Nombre, DES_TIP AS Tipo FROM tblVendedores " +
                  "INNER JOIN tblTipoVendedor ON " +
                  "tblVendedores.COD_TIP=tblTipoVendedor.COD_TIP " +
                  "WHERE COD_VEN<>'BORR' ORDER BY COD_VEN;";
            SqlTable = "SELECT COD_VEN AS Código, NOM_VEN AS Descripción, TEL_VEN AS Teléfono, DES_RUTA AS Ruta " +
                "FROM tblVendedores INNER JOIN tblRutas ON tblVendedores.COD_RUTA=tblRutas.COD_RUTA " +
                "WHERE COD_VEN<>'BORR' ORDER BY COD_VEN;";
            Table = "VENDEDORES";
            ExecuteSearch();
            // The column key comes from the Nombre alias in Sql, so renaming that alias breaks
            // this lookup. The width is set after ExecuteSearch and before the dialog opens.
            dataGrid.Columns["Nombre"].Width = 261;
            form.ShowDialog();
        }

        public void Show(short tipoVendedor)
        {
            Sql = "SELECT COD_VEN AS Código, NOM_VEN AS Nombre, DES_TIP AS Tipo FROM tblVendedores " +
                  "INNER JOIN tblTipoVendedor ON " +
                  "tblVendedores.COD_TIP=tblTipoVendedor.COD_TIP " +
                  "WHERE COD_VEN<>'BORR' AND tblVendedores.COD_TIP=" + tipoVendedor + " ORDER BY COD_VEN;";
            SqlTable = "SELECT COD_VEN AS Código, NOM_VEN AS Descripción, TEL_VEN AS Teléfono, DES_RUTA AS Ruta " +
                "FROM tblVendedores INNER JOIN tblRutas ON tblVendedores.COD_RUTA=tblRutas.COD_RUTA " +
                "WHERE COD_VEN<>'BORR' AND tblVendedores.COD_TIP=" + tipoVendedor + " ORDER BY COD_VEN;";
            Table = "VENDEDORES";
            ExecuteSearch();
            dataGrid.Columns["Nombre"].Width = 261;
            form.ShowDialog();
        }
    }
}
