/*
 * Builds and sends a prefactura request for one ticket, lists the current year's tickets by a
 * web-invoicing status, and totals what was returned on a ticket including taxes.
 * GenerarTicketsRequest gets a request from GenerarTickets_PACIFIC, loads PAC credentials, and
 * calls the CFDi engine. It reports failure by returning an empty folio and setting
 * strErrorMessage. The two queries run through Repository.FillRecordSet and share no state with
 * the request path.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.ServiceModel;

using FenveRex.Crypto;

namespace LorroRo
{
    public partial class CFDiBuilderV4 : CFDiBuilder, ICFDiBuilderV3
    {
        #region Metodos Publicos

        public string GenerarTicketsRequest(string strFolioTicket, bool bDescuentoDesglosado, bool desglosarIEPS)
        {
            LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiRequestV4 cFDiRequest = GenerarTickets_PACIFIC(strFolioTicket, bDescuentoDesglosado, desglosarIEPS);

            if (cFDiRequest == null)
                return String.Empty;

            bool retorno = false;
            string clavePAC = "";
            string passPAC = "";
            string sFolio = "";
            
            FenveRex.Crypto.Utils objUtil = new FenveRex.Crypto.Utils();

            try
            {
                // The credential lookup is told "System.Data.OleDb" when the provider makes an
                // OleDbConnection, otherwise "System.Data.Odbc". If the lookup throws, a message
                // box is shown and an empty folio is returned without contacting the engine.
                KeyValuePair<string, string> credenciales = CacheFacturacion.CredencialesFactura(Repository.ConnectionString, Repository.Provider.CreateConnection() is System.Data.OleDb.OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc");
                clavePAC = credenciales.Key;
                passPAC = credenciales.Value;
            }
            catch (Exception exc)
            {
                System.Windows.Forms.MessageBox.Show(exc.Message, "LansaNix FE (DLL)", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                return String.Empty;
            }

            LansaNix.Framework.CFDi.Business.Entity.Contract.OperationResult result = new LansaNix.Framework.CFDi.Business.Entity.Contract.OperationResult();
            
            // A CodigoErrorMsj of "1" skips the engine call entirely and only copies the request's
            // ErrorMsj into strErrorMessage.
            if (cFDiRequest.CodigoErrorMsj != "1")
            {
                try {
                    
                    LansaNix.Framework.CFDi.Engine.CFDi respCFD = new LansaNix.Framework.CFDi.Engine.CFDi();
                    retorno = respCFD.GenerarPrefacturaV4(cFDiRequest, clavePAC, passPAC, out result);
                }
                catch(Exception exc)
                {
                    retorno = false;           
                    strErrorMessage = exc.Message;
                }
                if (retorno)
                {
                    LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiResponse cfdRespon = (LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiResponse)result;
                    sFolio = cfdRespon.FolioPrefactura;
                }
                else
                {
                    // The as-cast leaves strErrorMessage as set by a caught exception (or
                    // unchanged) when result is not an ErrorResponse.
                    LansaNix.Framework.CFDi.Business.Entity.Contract.ErrorResponse errorResponse = (object)result as LansaNix.Framework.CFDi.Business.Entity.Contract.ErrorResponse;
                    if (errorResponse != null)
                        strErrorMessage = errorResponse.Mensaje;
                }
            }
            else
            {
                strErrorMessage = cFDiRequest.ErrorMsj;
            }

            // sFolio stays empty on every failure path, so callers must check strErrorMessage to
            // learn why.
            return sFolio;
        }

        #endregion Metodos Publicos

        #region Métodos Publicos

        public System.Data.DataTable ObtenerTickets_PACIFIC(string estatus)
        {
            int anio = DateTime.Now.Year;
            int anio_Siguiente = anio + 1;
            int estatusNumerico;
            // Only text that parses as an int reaches the SQL; anything else becomes NULL, and
            // FACTWEB_STS = NULL matches no rows.
            string estatusSql = int.TryParse(estatus, out estatusNumerico) ? estatusNumerico.ToString() : "NULL";
            // BETWEEN is inclusive, so the range runs from January 1 of this year through January
            // 1 of next year, that day included.
            string sQuery = $@"SELECT REF_DOC AS FolioTicket, TOT_DOC AS TotalNV FROM tblGralVentas WHERE (FEC_DOC BETWEEN '{anio}0101' AND '{anio_Siguiente}0101') AND FACTWEB_STS = {estatusSql} AND STS_DOC = 2 AND CREDITO = 0 ORDER BY REF_DOC;";

            System.Data.DataTable recordset = Repository.FillRecordSet(sQuery);
            return recordset; 
        }

        public decimal ObtenerTickets_DEVOLUCIONES(string folioTicket)
        {
            decimal valor = new decimal();
            
            string sQueryD = String.Empty;

            // Doubling single quotes keeps the folio inside the SQL literal; a null folio queries
            // for an empty REF_DOC.
            sQueryD = "SELECT CAN_ART,CAN_DEV,PCIO_VEN,IMP1_ART,IMP2_ART,IMP1_REG,IMP2_REG FROM tblRenVentas WHERE REF_DOC='" + (folioTicket ?? String.Empty).Replace("'", "''") + "';";

            DataTable data = Repository.FillRecordSet(sQueryD);
            foreach (DataRow selectedRow in data.Rows)
            {
                decimal IVA = 0;
                decimal IEPS = 0;

                decimal devoluciones = Convert.ToDecimal(selectedRow["CAN_DEV"].ToString());
                // Lines with no returned units add nothing.
                if (devoluciones > 0)
                {
                    valor += devoluciones * Convert.ToDecimal(selectedRow["PCIO_VEN"].ToString());

                    // The CAN_ART check avoids dividing by zero; with zero sold, only the returned
                    // price is counted.
                    if (Convert.ToDecimal(selectedRow["CAN_ART"].ToString()) != 0)
                    {
                        // Tax per unit is the line tax divided by units sold, rounded to 4 places.
                        // For example, IMP1_REG 16 over CAN_ART 3 gives 5.3333, and 2 returned
                        // units give 10.6666 of IVA.
                        if (Convert.ToDecimal(selectedRow["IMP1_ART"].ToString()) > 0)
                            IVA = devoluciones * Math.Round((Convert.ToDecimal(selectedRow["IMP1_REG"].ToString()) / Convert.ToDecimal(selectedRow["CAN_ART"].ToString())), 4);
                        if (Convert.ToDecimal(selectedRow["IMP2_ART"].ToString()) > 0)
                            IEPS = devoluciones * Math.Round((Convert.ToDecimal(selectedRow["IMP2_REG"].ToString()) / Convert.ToDecimal(selectedRow["CAN_ART"].ToString())), 4);
                    }
                    valor += IVA + IEPS;
                }
            }

            return valor;
        }
        #endregion Métodos Publicos

    }
}
