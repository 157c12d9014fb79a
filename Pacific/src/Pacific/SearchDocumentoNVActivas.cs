/*
 * Sets up and opens the document search for the date range chosen in the dialog. Show fills the
 * Sql, SqlFecha and SqlOrder fields used by the base search, runs ExecuteSearch, and then opens
 * the form modally.
 */
using System;
using System.Windows.Forms;
using System.Data.Common;
using MiteVo;

namespace Pacific
{
    public class SearchDocumentoNVActivas : SearchDocumentos
    {
        public SearchDocumentoNVActivas(string appPath, short companyId, string conexionBDEmpresas) : base(appPath, companyId, conexionBDEmpresas) { }

        public override void Show()
        {
            conexionDelfinEmpresas = "";
            DataBase DB = new DataBase( AppPath,companyId, conexionDelfinEmpresas);
            DateTime dtFechaInicial = FechaIni.Value;
            DateTime dtFechaFinal = FechaFin.Value;
            byte iConnectionType = Convert.ToByte( DB.ProviderNumber );

            // The join with tblRenVentas repeats a document once per line, so DISTINCT is needed.
            // CAN_ART>CAN_DEV keeps only documents with at least one line that has not been fully
            // returned.
            Sql = "SELECT DISTINCT FEC_DOC,tblGralVentas.REF_DOC,CAJA_DOC,COD_CLI,TOT_DOC,DES_STS FROM (tblGralVentas INNER JOIN tblStatusDoc ON tblGralVentas.STS_DOC=tblStatusDoc.COD_STS) INNER JOIN tblRenVentas ON tblGralVentas.REF_DOC=tblRenVentas.REF_DOC WHERE (tblGralVentas.STS_DOC IN (2,3)) AND (CAN_ART>CAN_DEV) AND FEC_DOC BETWEEN "; 

            // The Sql text ends with BETWEEN, and SqlFecha supplies both date bounds in the format
            // of the connected database.
            SqlFecha = Formatos.GenerarFecha( dtFechaInicial,iConnectionType ) + " AND " + Formatos.GenerarFecha( dtFechaFinal,iConnectionType );
            SqlOrder = " ORDER BY FEC_DOC,tblGralVentas.REF_DOC;";
            ExecuteSearch();
            form.ShowDialog();
        }
    }
}
