/*
 * Settlement lookup: Show builds a settlement query limited to the range in the base class's date
 * fields, runs the search and opens the form as a modal dialog.
 */
using System;
using System.Windows.Forms;

namespace Pacific
{
    public class SearchDocumentoLiquidaciones : SearchDocumentos
    {
        public SearchDocumentoLiquidaciones(string appPath, short companyId,
            string conexionBDEmpresas) : base(appPath, companyId, conexionBDEmpresas)
        {
        }

        public override void Show()
        {
            conexionDelfinEmpresas = "";
            // A DataBase helper is created here only to read ProviderNumber, which GenerarFecha
            // receives with each date.
            DataBase DB = new DataBase(AppPath, companyId, conexionDelfinEmpresas);
            DateTime fechaIni, fechaFin;
            byte providerNumber;

            fechaIni = FechaIni.Value;
            fechaFin = FechaFin.Value;
            providerNumber = Convert.ToByte(DB.ProviderNumber);

            // Sql ends in an open BETWEEN; SqlFecha holds the two bounds joined by AND, and
            // SqlOrder holds the sort. The inner joins leave out settlements with no matching
            // status or route.
            Sql = "SELECT (tblLiquidaciones.FEC_LIQ) AS FECHA, (tblLiquidaciones.FOL_LIQ) AS FOLIO, " +
                  "(tblRutas.DES_RUTA) AS RUTA, (tblLiquidaciones.COD_VEN) AS VENDEDOR, " +
                  "(tblLiquidaciones.COD_VEH) AS VEHICULO, (tblLiquidaciones.IMPORTE) AS IMPORTE, " +
                  "(tblLiquidaciones.ALM_ENT) AS ALMACEN, (tblEstatusLiq.DES_STS) AS ESTATUS " +
                  "FROM (tblLiquidaciones INNER JOIN tblEstatusLiq ON tblLiquidaciones.EN_RUTA=tblEstatusLiq.COD_STS) " +
                  "INNER JOIN tblRutas ON tblLiquidaciones.RUTA=tblRutas.COD_RUTA " +
                  "WHERE tblLiquidaciones.FEC_LIQ BETWEEN ";
            SqlFecha = MiteVo.Formatos.GenerarFecha(fechaIni, providerNumber) + " AND " +
                       MiteVo.Formatos.GenerarFecha(fechaFin, providerNumber);
            SqlOrder = " ORDER BY tblLiquidaciones.FEC_LIQ, tblLiquidaciones.FOL_LIQ;";

            ExecuteSearch();
            form.ShowDialog();
        }
    }
}
