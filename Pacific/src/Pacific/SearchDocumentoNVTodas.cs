/*
 * Shows a modal list of sales documents dated from FechaIni to FechaFin, with reference, register,
 * client, total and status description. Sql stops after BETWEEN, SqlFecha holds the two date
 * bounds and SqlOrder the sort. The three read as one statement only in that order.
 */
namespace Pacific
{
    public class SearchDocumentoNVTodas : SearchDocumentos
    {
        public SearchDocumentoNVTodas(string appPath, short companyId, string conexionBDEmpresas)
            : base(appPath, companyId, conexionBDEmpresas)
        {
        }

        public override void Show()
        {
            conexionDelfinEmpresas = "";
            // A separate DataBase is built here only to read the provider number that GenerarFecha
            // uses to format the date literals.
            DataBase dtaBaseAux = new DataBase(AppPath, companyId, conexionDelfinEmpresas);
            System.DateTime fechaIni = this.FechaIni.Value;
            System.DateTime fechaFin = this.FechaFin.Value;
            byte providerNumber = (byte)dtaBaseAux.ProviderNumber;
            Sql = "SELECT FEC_DOC,REF_DOC,CAJA_DOC,COD_CLI,TOT_DOC,DES_STS FROM tblGralVentas INNER JOIN tblStatusDoc ON tblGralVentas.STS_DOC=tblStatusDoc.COD_STS " +
                  "WHERE FEC_DOC BETWEEN ";
            SqlFecha = MiteVo.Formatos.GenerarFecha(fechaIni, providerNumber) + " AND " + MiteVo.Formatos.GenerarFecha(fechaFin, providerNumber);
            SqlOrder = " ORDER BY FEC_DOC,REF_DOC;";
            ExecuteSearch();
            form.ShowDialog();
        }
    }
}
