/*
 * Two search dialogs built on Pacific.SearchTable. Each Show puts the query in Sql and SqlTable
 * and a title in Table, then runs ExecuteSearch and shows the base form modally.
 */
using System.Windows.Forms;

namespace Dortavex
{
    #region FORMULARIOS DE BUSQUEDA
    public class SearchVendedores  : Pacific.SearchTable
    {
        
        public override void Show()
		{
			 // These fields are set before ExecuteSearch is called.
			 Sql="SELECT COD_TIP AS Código, DES_TIP AS Descripción FROM tblTipoVendedor ORDER BY COD_TIP;";
			SqlTable=Sql;
			Table="TIPOS DE VENDEDORES";
            ExecuteSearch();
            this.form.ShowDialog();
		}
        public SearchVendedores(string appPath, short companyId, string conexionBDEmpresas) : base(appPath, companyId, conexionBDEmpresas) { }
    }

    public class SearchMonedas : Pacific.SearchTable
    {
        public override void Show()
        {
            // The currency search adds TIP_CAM as a third column, named Tipo_de_Cambio.
            Sql = "SELECT COD_MON AS Código, DES_MON AS Descripción, TIP_CAM AS Tipo_de_Cambio FROM tblMonedas ORDER BY COD_MON;";
            SqlTable = Sql;
            Table = "MONEDAS";
            this.ExecuteSearch();
            this.form.ShowDialog();
        }
        public SearchMonedas(string appPath, short companyId, string conexionBDEmpresas) : base(appPath, companyId, conexionBDEmpresas) { }
    }

    #endregion
}
