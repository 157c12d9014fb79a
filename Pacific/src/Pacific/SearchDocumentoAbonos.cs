/*
 * Document search over tblEncCargosAbonos joined to tblEstatusDoc: Show assembles the three query
 * parts of SearchDocumentos from the current date pickers, loads the grid and opens the dialog
 * modally.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace Pacific
{
	/// <summary>
	/// Descripción breve de SearchDocumentoAbonos.
	/// </summary>
	public class SearchDocumentoAbonos:SearchDocumentos
	{
		public override void Show()
		{
			this.conexionDelfinEmpresas = "";	
			DataBase basedatos = new DataBase(AppPath,companyId,conexionDelfinEmpresas);
			DateTime fechaIni	= this.FechaIni.Value;
			DateTime fechaFin	= this.FechaFin.Value;
			// The provider number decides how GenerarFecha writes each date literal for the
			// database in use.
			byte numProvider	= Convert.ToByte(basedatos.ProviderNumber);
			


			// Sql ends with BETWEEN and SqlFecha supplies both dates joined by AND, so the WHERE
			// clause is complete only after the parts are concatenated; on the first Show both
			// pickers hold today, giving a single-day range.
			this.Sql="SELECT FOL_DOC,FOL_GRL,FEC_DOC,COD_CLI,IMP_DOC,SAL_DOC,DES_STS FROM tblEncCargosAbonos INNER JOIN tblEstatusDoc ON tblEncCargosAbonos.COD_STS=tblEstatusDoc.COD_STS WHERE CON_GRL='ACLI'  AND "+" CON_CEP<>'NVEN' AND FEC_DOC BETWEEN ";
			this.SqlFecha = MiteVo.Formatos.GenerarFecha(fechaIni,numProvider)+ " AND " + MiteVo.Formatos.GenerarFecha(fechaFin,numProvider);
			this.SqlOrder="  ORDER BY FEC_DOC,FOL_DOC";
			this.ExecuteSearch();
			this.form.ShowDialog();
		}

		public SearchDocumentoAbonos(string appPath,short companyId,string conexionBDEmpresas):base(appPath,companyId,conexionBDEmpresas)
		{
		}
	}
}
