/*
 * Three search dialogs built on SearchTable and SearchDocumentos. Each Show puts SQL text into
 * inherited fields, runs ExecuteSearch and then opens the inherited form modally. The payment-form
 * and income/withdrawal concept searches are fixed lists ordered by type description, then by
 * code. The outgoing-document searches limit results to the range between the FechaIni and
 * FechaFin values, with each date formatted by GenerarFecha together with the database's provider
 * number.
 */
using System;
using System.Windows.Forms;



namespace Pacific
{
    public class SearchFormasPago:SearchTable
    {
        ////---------------------------
        /// SEARCH TABLE FORMAS DE PAGO
        ////---------------------------
        public override void Show()
        {
            // Joins payment types to payment forms so each form shows its type's description.
            // SqlTable gets the same text as Sql.
            Sql = "SELECT " +
                    "COD_FRP AS Código, DES_FRP AS Descripción, " +
                    "DES_PAG AS Tipo " +
                    "FROM tblTiposPago INNER JOIN tblFormasPago ON tblTiposPago.COD_PAG=tblFormasPago.COD_PAG " +
                    "ORDER BY DES_PAG,COD_FRP;";
            SqlTable = Sql;
            Table = "FORMAS DE PAGO";
            ExecuteSearch();
            form.ShowDialog();
        }

        public SearchFormasPago(string appPath, short companyId, string conexionBDEmpresas) : base(appPath, companyId, conexionBDEmpresas) { }
    }
    
    public class SearchDocumentoSalidas : SearchDocumentos
    {

        /// <summary>
        /// Muestra todas las Salidas
        /// </summary>
        public override void Show()
        {
            // The connection string is reset to empty before the DataBase is built. That object is
            // used only to read ProviderNumber, which goes to GenerarFecha with each date.
            conexionDelfinEmpresas = "";
            DataBase dB = new DataBase(this.AppPath, this.companyId, conexionDelfinEmpresas);
            DateTime fechaIni = FechaIni.Value;
            DateTime fechaFin = FechaFin.Value;
            byte gastoC = Convert.ToByte(dB.ProviderNumber);

            // The query stops at BETWEEN. The date range is left to SqlFecha and the ordering to
            // SqlOrder.
            Sql = "SELECT REF_MOV,FOL_GRL,FEC_MOV,COD_ALM,ALM_REF,COD_CON,DES_STS FROM tblGralAlmacen INNER JOIN tblStatMovim ON tblGralAlmacen.COD_STS=tblStatMovim.COD_STS WHERE CON_GRL ='SALM' AND FEC_MOV BETWEEN ";
            SqlFecha = MiteVo.Formatos.GenerarFecha(fechaIni, gastoC) + " AND " + MiteVo.Formatos.GenerarFecha(fechaFin, gastoC);
            SqlOrder = " ORDER BY FEC_MOV,FOL_GRL;";
            ExecuteSearch();
            form.ShowDialog();
        }

        /// <summary>
        /// Muestra las Salidas de un concepto
        /// </summary>
        public void Show(string COD_CON)
        {
            conexionDelfinEmpresas = "";
            DataBase dB = new DataBase(this.AppPath, this.companyId, conexionDelfinEmpresas);
            DateTime fechaIni = FechaIni.Value;
            DateTime fechaFin = FechaFin.Value;
            byte gastoC = Convert.ToByte(dB.ProviderNumber);

            // COD_CON is put in quotes with its single quotes doubled, and a null code becomes
            // empty. For example, O'X becomes 'O''X', so the text stays one SQL literal.
            Sql = "SELECT REF_MOV,FOL_GRL,FEC_MOV,COD_ALM,ALM_REF,COD_CON,DES_STS FROM tblGralAlmacen INNER JOIN tblStatMovim ON tblGralAlmacen.COD_STS=tblStatMovim.COD_STS WHERE (CON_GRL ='SALM' AND COD_CON='" + (COD_CON ?? "").Replace("'", "''") + "') AND FEC_MOV BETWEEN ";
            SqlFecha = MiteVo.Formatos.GenerarFecha(fechaIni, gastoC) + " AND " + MiteVo.Formatos.GenerarFecha(fechaFin, gastoC);
            SqlOrder = " ORDER BY FEC_MOV,FOL_GRL;";
            ExecuteSearch();
            form.ShowDialog();
        }

        public SearchDocumentoSalidas(string appPath, short companyId, string conexionBDEmpresas) : base(appPath, companyId, conexionBDEmpresas) { }
    }

    public class SearchConceptosIngresosRetiros : SearchTable
    {
        ////---------------------------
        /// SEARCH TABLE CONCEPTOS DE INGRESOS Y RETIROS
        ////---------------------------
        public override void Show()
        {
            // Lists each income or withdrawal concept with the description of its parent concept,
            // ordered by that description and then by code.
            Sql = "SELECT " +
                    "COD_CIE AS Código, DES_CIE AS Descripción, " +
                    "DES_CON AS Ingreso_Egreso " +
                    "FROM tblConceptoIE INNER JOIN tblConceptos ON tblConceptoIE.COD_CON=tblConceptos.COD_CON " +
                    "ORDER BY DES_CON,COD_CIE;";
            SqlTable = Sql;
            Table = "CONCEPTOS DE INGRESOS Y RETIROS";
            ExecuteSearch();
            form.ShowDialog();
        }

        public SearchConceptosIngresosRetiros(string appPath, short companyId, string conexionBDEmpresas) : base(appPath, companyId, conexionBDEmpresas) { }
    }
}
