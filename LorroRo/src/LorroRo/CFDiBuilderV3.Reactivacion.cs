/*
 * Reactivates a ticket into a global invoice. It builds a request from the ticket and global
 * folios, validates it, loads credentials, asks the CFDi engine for a prefactura, then shows and
 * seals it through MostrarPrefactura. The outcome is left in the shared fields strRespuestaXML and
 * strErrorMessage. A missing or invalid request, a generation exception or an ErrorResponse
 * records the global folio as pending. A private helper decides whether an invoice folio is a
 * global one from its client RFC and its line articles.
 */
using System;
using System.Data;
using System.Windows.Forms;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LorroRo.Models;

namespace LorroRo
{
    public partial class CFDiBuilderV3 : CFDiBuilder, ICFDiBuilderV3, ICFDiBuilder
    {
        /// <summary>
        /// Envía a timbrar los XMLs necesarios
        /// </summary>
        /// <param name="strFolioNV">conGlobal=1-> Folio de la factura original del sistema
        ///                          conGlobal=2-> Folio de la nota de venta generada por el pos</param>
        public bool ReactivarTicketEnGlobal(string strFolioNV, string strFolioGlobal, byte bTipoDocto, string strEmails, bool bDescuentoDesglosado, bool desglosarIEPS)
        {
            bool blnSuccess = false;
            // The document type is passed as text with a leading zero: bTipoDocto 1 becomes "01",
            // but 10 becomes "010". The same prefix is used for every pending record below.
            CFDiRequestV3 objCFDiRequestV3 = ReactivarTicketEnGlobal_PACIFIC(strFolioNV, strFolioGlobal,
                "0" + bTipoDocto.ToString(), strEmails, bDescuentoDesglosado, desglosarIEPS);

            // Validation runs only when a request was built, so a null request never reaches the
            // validator. Either failure stores the folio as pending with an empty message and
            // skips the engine.
            if (objCFDiRequestV3 == null || !_cfDiValidatorV3.Execute(objCFDiRequestV3, false))
            {
                Repository.GuardaEntblFEPendientes(strFolioGlobal, "0" + bTipoDocto, strEmails, string.Empty);
                return false;
            }

            string currentEnvironment = string.Empty;
            string currentToken = string.Empty;

            try
            {
                // The provider name passed to the credentials lookup follows the connection type:
                // "System.Data.OleDb" for an OleDbConnection, otherwise "System.Data.Odbc". The
                // key is used as the environment and the value as the token.
                var kpCredenciales = CacheFacturacion.CredencialesFactura(Repository.ConnectionString, (Repository.Provider.CreateConnection() is System.Data.OleDb.OleDbConnection) ? "System.Data.OleDb" : "System.Data.Odbc");
                currentEnvironment = kpCredenciales.Key;
                currentToken = kpCredenciales.Value;
            }
            catch (Exception error)
            {
                // A credentials failure returns false after the message box, without storing the
                // folio as pending.
                MessageBox.Show(error.Message, "LansaNix FE (DLL)", MessageBoxButtons.OK,
                                MessageBoxIcon.Information);
                return false;
            }

            var objOperationResult = new OperationResult();
            try
            {
                var objCFDI = new LansaNix.Framework.CFDi.Engine.CFDi();
                // Generar prefactura
                blnSuccess = objCFDI.GenerarPrefacturaV3(objCFDiRequestV3, currentEnvironment, currentToken,
                    out objOperationResult);
            }
            catch (Exception error)
            {
                // The fresh OperationResult is not an ErrorResponse, so the later branch will not
                // store this folio as pending a second time.
                blnSuccess = false;
                objOperationResult = new OperationResult();
                strErrorMessage = "La factura '" + strFolioGlobal + "' no pudo ser generada." + "\r\nMensaje: " + error.Message;
                Repository.GuardaEntblFEPendientes(strFolioGlobal, "0" + bTipoDocto, strEmails, strErrorMessage);
            }

            if (blnSuccess)
            {
                // The cast assumes a successful generation always yields a CFDiResponse.
                CFDiResponse objCFDiResponse = (CFDiResponse)objOperationResult;
                // Mostramos prefactura y sellamos
                string folioPrefactura = objCFDiResponse.FolioPrefactura;
                // The ticket folio, not the global folio, is passed to MostrarPrefactura as the
                // invoice folio.
                string folioFactura = strFolioNV;
                string rfcEmisor = objCFDiRequestV3.Emisor.RFC;
                CFDiBuilderResponse response = MostrarPrefactura(objCFDiRequestV3.TipoDeComprobantePS, objCFDiResponse, folioPrefactura, folioFactura, rfcEmisor, true);

                // The final result now depends on the display and sealing step, not only on
                // prefactura generation.
                blnSuccess = response.ProcesoExitoso;


                if (response.ProcesoExitoso)
                {
                    // The QR image is created from the global folio and only when sealing
                    // succeeded.
                    Generar_QRCodeImagen(strFolioGlobal);
                    strRespuestaXML = response.XmlResponse;
                }
                else
                {
                    strRespuestaXML = response.XmlResponse;
                    strErrorMessage = response.ErrorMessage;
                }
            }
            else
            {
                // Only an ErrorResponse result is stored as pending here; an exception was already
                // stored as pending where it was caught.
                if (objOperationResult is ErrorResponse)
                {
                    ErrorResponse objErrorResponse = (ErrorResponse)objOperationResult;
                    MessageBox.Show("La factura '" + strFolioGlobal + "' no pudo ser generada." + "\r\nErrorID: " +
                                    objErrorResponse.ErrorID + "\r\nMensaje: " + objErrorResponse.Mensaje, "LansaNix FE (DLL)",
                                   MessageBoxButtons.OK, MessageBoxIcon.Information);

                    // The caller receives a fixed failure document with status -1 and empty fiscal
                    // fields, tagged with the global folio and the numeric document type without
                    // the leading zero.
                    strRespuestaXML = "<EI><INVOICES><INVOICE FolioInterno=\"" + strFolioGlobal + "\" TipoDeComprobante=\"" + bTipoDocto + "\" status=\"-1\" folio_fiscal=\"\" serie_fiscal=\"\" error_message=\"Error al comunicarse con el Broker.\" sello=\"\" anoAprobacion=\"\" noAprobacion=\"\" noCertificado=\"\" cadenaOriginal=\"\" /></INVOICES></EI>";
                    strErrorMessage = "La factura '" + strFolioGlobal + "' no pudo ser generada." + "\r\nErrorID: " + objErrorResponse.ErrorID + "\r\nMensaje: " + objErrorResponse.Mensaje;
                    Repository.GuardaEntblFEPendientes(strFolioGlobal, "0" + bTipoDocto, strEmails, strErrorMessage);
                }
            }
            return blnSuccess;
        }
        

        #region PRIVATE methods

        /// <summary>
        /// Obtiene si el folio a revisar es un global o no
        /// </summary>
        private bool RevisarSiEsFolioGlobal(string strFacturaFolio)
        {
            bool blnOperacionExitosa = false;
            string strQry = string.Empty;
            // Single quotes are doubled before the folio is embedded in the SQL text, and a null
            // folio becomes an empty string.
            string strFolioSeguro = (strFacturaFolio ?? string.Empty).Replace("'", "''");
            strQry = "SELECT tblCatClientes.RFC_CLI FROM tblfacturasEnc INNER JOIN tblCatClientes ON tblfacturasEnc.COD_CLI = tblCatClientes.COD_CLI AND folio_fac = '" +
                     strFolioSeguro + "';";
            DataTable dtClientes = Repository.FillRecordSet(strQry);
            // The first row is read without a row check, so a folio with no matching client throws
            // here. Spaces, hyphens and underscores are removed before the comparison.
            string strRFCCliente = dtClientes.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "").Replace("_", "");
            strQry = "SELECT COUNT(*) AS Contador FROM tblFacturasRen WHERE (FOLIO_FAC='" + strFolioSeguro + "') AND (COD1_ART='PS_CFDI33_GLOBAL_SAT')";
            int intConteoGlobales = Repository.ExecuteScalar<int>(strQry);
            strQry = "SELECT COUNT(*) AS Contador FROM tblFacturasRen WHERE FOLIO_FAC='" + strFolioSeguro + "'";
            int intConteoGeneral = Repository.ExecuteScalar<int>(strQry);
            // The folio counts as global only when the normalized RFC equals this fixed value and
            // every line carries the global article. For example, 3 global lines out of 3 gives
            // true, while 2 out of 3 gives false.
            if ("XAXX010101000" == strRFCCliente && intConteoGlobales == intConteoGeneral)
                blnOperacionExitosa = true;

            return blnOperacionExitosa;
        }
        #endregion
    }
}
