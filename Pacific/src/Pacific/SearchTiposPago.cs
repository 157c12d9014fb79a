/*
 * Lookup dialog over tblTiposPago built on SearchTable: Show sets the query, loads it through
 * ExecuteSearch and opens the form modally.
 */
using System.Data.SqlClient;
using System.Windows.Forms;

namespace Pacific
{
	/// <summary>
	/// Descripción breve de SearchTiposPago.
	/// </summary>
	public class SearchTiposPago: SearchTable
	{
		public override void Show()
		{
			this.Sql="SELECT COD_PAG AS Código, DES_PAG AS Descripción FROM tblTiposPago ORDER BY COD_PAG;";
			// Both query fields hold the same two-column query, ordered by COD_PAG.
			this.SqlTable = this.Sql;
			this.Table	= "TIPOS DE PAGO";
		
			this.ExecuteSearch();
			this.form.ShowDialog();
		}

		public SearchTiposPago(string appPath,short companyId,string conexionBDEmpresas):base(appPath,companyId,conexionBDEmpresas)
		{
		}
	}
}
