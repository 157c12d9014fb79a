/*
 * Specializes SearchDocumentos by filling its inherited query pieces Sql, SqlFecha and SqlOrder
 * with a search over tblEncCargosAbonos joined to its status descriptions. The search is limited
 * to CON_GRL 'ACLI' and to the FechaIni to FechaFin date range. Both entry points build these
 * pieces first and then call ExecuteSearch and show the results form modally, so the pieces must
 * be set before ExecuteSearch runs. Date literals are formatted by Formatos.GenerarFecha for the
 * provider number reported by DataBase.
 */
using MiteVo;

namespace Dortavex
{

	public class SearchDocumentoPagos : SearchDocumentos
	{
		public override void Show()
		{
			// The inherited conexionDelfinEmpresas is cleared before DataBase is built, so any
			// value stored there earlier is not used for this search.
			conexionDelfinEmpresas = "";
			DataBase dataBase = new DataBase(base.AppPath, companyId, conexionDelfinEmpresas);
			System.DateTime fecha = FechaIni.Value;
			System.DateTime fecha2 = FechaFin.Value;
			byte tipoConeccion = System.Convert.ToByte(dataBase.ProviderNumber);
			Sql = "SELECT FOL_DOC,FOL_GRL,FEC_DOC,COD_CLI,IMP_DOC,SAL_DOC,DES_STS FROM tblEncCargosAbonos INNER JOIN tblEstatusDoc ON tblEncCargosAbonos.COD_STS=tblEstatusDoc.COD_STS WHERE (CON_GRL ='ACLI') AND FEC_DOC BETWEEN ";
			SqlFecha = Formatos.GenerarFecha(fecha, tipoConeccion) + " AND " + Formatos.GenerarFecha(fecha2, tipoConeccion);
			SqlOrder = " ORDER BY FEC_DOC,FOL_GRL;";
			ExecuteSearch();
			form.ShowDialog();
		}

		/// <summary>
		/// Not an override, so it is reached only through a SearchDocumentoPagos reference. A null
		/// COD_CON becomes an empty string, and single quotes are doubled before being placed in
		/// the filter.
		/// </summary>
		public void Show(string COD_CON)
		{
			conexionDelfinEmpresas = "";
			DataBase dataBase = new DataBase(base.AppPath, companyId, conexionDelfinEmpresas);
			System.DateTime fecha = FechaIni.Value;
			System.DateTime fecha2 = FechaFin.Value;
			byte tipoConeccion = System.Convert.ToByte(dataBase.ProviderNumber);
			Sql = "SELECT FOL_DOC,FOL_GRL,FEC_DOC,COD_CLI,IMP_DOC,SAL_DOC,DES_STS FROM tblEncCargosAbonos INNER JOIN tblEstatusDoc ON tblEncCargosAbonos.COD_STS=tblEstatusDoc.COD_STS WHERE (CON_GRL ='ACLI' AND COD_CON='" + (COD_CON ?? "").Replace("'", "''") + "')  AND FEC_DOC BETWEEN ";
			SqlFecha = Formatos.GenerarFecha(fecha, tipoConeccion) + " AND " + Formatos.GenerarFecha(fecha2, tipoConeccion);
			SqlOrder = " ORDER BY FEC_DOC,FOL_GRL;";
			ExecuteSearch();
			form.ShowDialog();
		}

		public SearchDocumentoPagos(string appPath, short companyId, string conexionBDEmpresas) : base(appPath, companyId, conexionBDEmpresas)
		{
		}
	}
}
