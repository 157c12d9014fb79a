/*
 * Lookup dialog over tblCamiones: Show fills the query fields inherited from SearchTable, runs
 * ExecuteSearch to load the rows and then opens the form modally.
 */
using System.Data.SqlClient;
using System.Windows.Forms;

namespace Pacific
{
	/// <summary>
	/// Buscador de Camiones
	/// </summary>
	public class SearchCamiones: SearchTable
	{
		public override void Show()
		{
			// Sql selects only code and description, while SqlTable also brings plates,
			// responsible and maximum load; both are ordered by NUM_CAM.
			this.Sql="SELECT NUM_CAM AS Código, DES_CAM AS Descripción FROM tblCamiones ORDER BY NUM_CAM;";
			this.SqlTable = "SELECT NUM_CAM AS Código, DES_CAM AS Descripción, PLA_CAM AS Placas, RES_CAM AS Responsable, CAR_MAX AS Carga_Max FROM tblCamiones ORDER BY NUM_CAM;";
			this.Table="CAMIONES";
		
			this.ExecuteSearch();
			this.form.ShowDialog();
		}

		public SearchCamiones(string appPath,short companyId,string conexionBDEmpresas):base(appPath,companyId,conexionBDEmpresas)
		{
		}

	}
}
