/*
 * Reads sales data through the class's Repository. One method lists this year's ticket folios and
 * totals for a given web-invoice status. The other adds up the returned value of one ticket, with
 * taxes. They share no state besides Repository and can be called in any order.
 */
using System;
using System.ServiceModel;
using System.Xml.XPath;
using System.Data;
using System.Windows.Forms;

namespace LorroRo
{

    public partial class CFDiBuilderV3 : CFDiBuilder, ICFDiBuilderV3
    {

        public DataTable ObtenerTickets_PACIFIC(string estatus)
        {
            int intAnio = DateTime.Now.Year;
            int intAnioSiguiente = intAnio + 1;
            int intEstatus = 0;
            // If estatus does not parse, intEstatus stays 0.
            int.TryParse(estatus, out intEstatus);
            // BETWEEN is inclusive, so the range runs from the year followed by "0101" through
            // January first of the next year.
            string strSQLTickets = "SELECT REF_DOC AS FolioTicket, TOT_DOC AS TotalNV FROM tblGralVentas WHERE (FEC_DOC BETWEEN '" + intAnio + "0101' AND '" + intAnioSiguiente + "0101') AND FACTWEB_STS = " + intEstatus + " AND STS_DOC = 2 AND CREDITO = 0 ORDER BY REF_DOC;";
            DataTable dtTickets = this.Repository.FillRecordSet(strSQLTickets);
            return dtTickets;
        }        

        public decimal ObtenerTickets_DEVOLUCIONES(string folioTicket)
        {
            decimal totalDev = 0;
            // A null folio becomes empty, and single quotes are doubled so the value stays inside
            // the SQL literal.
            string folioSeguro = (folioTicket ?? string.Empty).Replace("'", "''");
            string strSQLDevoluciones = "SELECT CAN_ART,CAN_DEV,PCIO_VEN,IMP1_ART,IMP2_ART,IMP1_REG,IMP2_REG FROM tblRenVentas WHERE REF_DOC='" + folioSeguro + "';";
            DataTable dtDevoluciones = this.Repository.FillRecordSet(strSQLDevoluciones);
            foreach (DataRow row in dtDevoluciones.Rows)
            {
                decimal importeIVA = 0;
                decimal importeIEPS = 0;
                decimal cantidadDev = Convert.ToDecimal(row["CAN_DEV"].ToString());
                if (cantidadDev > 0)
                {
                    totalDev += cantidadDev * Convert.ToDecimal(row["PCIO_VEN"].ToString());
                    // If CAN_ART is zero, taxes are skipped to avoid dividing by zero.
                    if (Convert.ToDecimal(row["CAN_ART"].ToString()) != 0)
                    {
                        if (Convert.ToDecimal(row["IMP1_ART"].ToString()) > 0)
                            importeIVA = cantidadDev * Math.Round(Convert.ToDecimal(row["IMP1_REG"].ToString()) / Convert.ToDecimal(row["CAN_ART"].ToString()), 4);
                        if (Convert.ToDecimal(row["IMP2_ART"].ToString()) > 0)
                            importeIEPS = cantidadDev * Math.Round(Convert.ToDecimal(row["IMP2_REG"].ToString()) / Convert.ToDecimal(row["CAN_ART"].ToString()), 4);
                    }
                    // Taxes are added only for lines with returns.
                    totalDev = totalDev + importeIVA + importeIEPS;
                }
            }
            return totalDev;
        }

    }
}
