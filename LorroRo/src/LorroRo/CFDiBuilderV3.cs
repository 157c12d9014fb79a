/*
 * Generates CFDI pre-invoices for several document kinds, and each kind follows the same sequence.
 * A base-class Genera*_PACIFIC method builds the request, which CFDiValidatorV3 checks in three of
 * the flows. Signing credentials are then read through CacheFacturacion for Repository's
 * connection, and the engine's GenerarPrefacturaV3 creates the pre-invoice. An engine success is
 * passed to MostrarPrefactura (or MostrarPrerecibo for payroll receipts); if that also succeeds, a
 * QR image is generated, and otherwise the folio is recorded as pending or cancelled. The public
 * fields strErrorMessage and strRespuestaXML carry the outcome back to the caller, but each method
 * writes them only on some paths, so they can hold values left by an earlier call.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LansaNix.Framework.CFDi.Engine;
using LorroRo.Models;
using PS_Factura_Common.Crypto;

namespace LorroRo
{
    public partial class CFDiBuilderV3 : CFDiBuilder, ICFDiBuilderV3
    {
        // variables to log errors
        public string strErrorMessage = "";
        /// <summary>
        /// Holds either the XML from a successful MostrarPrefactura call or a one-invoice
        /// &lt;EI&gt; document with status -1 when the engine returns an ErrorResponse. Failure
        /// paths that do not write it leave the previous call's value in place.
        /// </summary>
        public string strRespuestaXML = "";

        /// <summary>
        /// When true, a successful Generar or GenerarTraslados clears strAnticipos_UUID and
        /// decAnticipos_MontoFactura. This class never changes the flag itself or
        /// strAnticipos_FolioFactura.
        /// </summary>
        public bool boolGenerarCFDIAnticipo = false;
        public string strAnticipos_FolioFactura = "";
        public string strAnticipos_UUID = "";
        public decimal decAnticipos_MontoFactura = 0;


        private readonly IRepository _repository;
        /// <summary>
        /// Called by Generar, GenerarAnticipo and GenerarNomina to reject a request before
        /// credentials are fetched. GenerarPagos, GenerarINE and GenerarTraslados only stop on a
        /// null request.
        /// </summary>
        private readonly ICFDiValidatorV3 _cfDiValidatorV3;
        /// <summary>
        /// Runs the receipt lookup and the MENSAJE update in GenerarNomina against
        /// PSDataSources.ConexionAsistencia, separately from Repository, which is used for pending
        /// records and credentials.
        /// </summary>
        private readonly DatabaseHelper _databaseHelper;
        private string _connectionStringDSN;
        private string _connectionStringAsistencia;

        private string activeDir = string.Empty;
        // configurar ruta de logs
        private string strPath = @"C:\temp\PSFTWService";
        private string fileNameLog = string.Empty;

        /// <summary>
        /// Hands both connection strings to the base class and builds the DatabaseHelper from the
        /// same pair.
        /// </summary>
        public CFDiBuilderV3(string connectionStringDSN, string connectionStringAsistencia) : base(connectionStringDSN, connectionStringAsistencia)
        {
            _cfDiValidatorV3 = new CFDiValidatorV3();
            _databaseHelper = new DatabaseHelper(connectionStringDSN, connectionStringAsistencia);

            _connectionStringDSN = connectionStringDSN;
            _connectionStringAsistencia = connectionStringAsistencia;
        }

        /// <summary>
        /// Prepares text for a single-quoted SQL literal by doubling every quote; null becomes an
        /// empty string, so the filter compares against ''. Example: O'Neil becomes O''Neil, giving
        /// ID_PERSONA = 'O''Neil'.
        /// </summary>
        private static string SqlTexto(string valor)
        {
            return valor == null ? string.Empty : valor.Replace("'", "''");
        }

        /// <summary>
        /// Produces a value for an unquoted numeric position by parsing it as a long and printing
        /// it again. Input that does not parse (null, empty, letters, or outside the long range)
        /// becomes the literal NULL. Under standard SQL comparison rules, ID_PERIODO = NULL is
        /// never true, so such a query matches no row. Example: " 15" parses, because surrounding
        /// spaces are allowed, and becomes 15; "15a" becomes NULL.
        /// </summary>
        private static string SqlNumero(string valor)
        {
            long numero;
            return long.TryParse(valor, out numero) ? numero.ToString() : "NULL";
        }

        #region Generación de Facturas (FACTURAS)

        /// <summary>
        /// Delegates to the full Generar with discount breakdown, tax integration and IEPS
        /// breakdown all switched off.
        /// </summary>
        public bool Generar(string strFacturaFolio, byte strTipoDocto, string strEmails, bool bRevisaFacturasPendientes, byte bOrigenDatos, string metodoPago, string cuentaPago, bool imprimirNotasVenta)
        {
            return Generar(strFacturaFolio, strTipoDocto, strEmails, bRevisaFacturasPendientes, false, bOrigenDatos, metodoPago, cuentaPago, imprimirNotasVenta, false, false);
        }

        /// <summary>
        /// Overrides the base-class entry point and forwards with integrarImptos and desglosarIEPS
        /// set to false, so callers through the base type reach the same flow.
        /// </summary>
        public override bool Generar(string strFacturaFolio, byte strTipoDocto, string strEmails, bool bRevisaFacturasPendientes, bool bDescuentoDesglosado, byte bOrigenDatos, string metodoPago, string cuentaPago, bool imprimirNotasVenta)
        {
            return Generar(strFacturaFolio, strTipoDocto, strEmails, bRevisaFacturasPendientes, bDescuentoDesglosado, bOrigenDatos, metodoPago, cuentaPago, imprimirNotasVenta, false, false);
        }
        
        /// <summary>
        /// Returns true only when the engine call and MostrarPrefactura both succeed. The type is
        /// sent on as a zero-prefixed string: byte 4 becomes "04" and byte 12 becomes "012". Most
        /// failures open a MessageBox, which blocks the calling thread until the user closes it.
        /// </summary>
        public bool Generar(string strFacturaFolio, byte strTipoDocto, string strEmails, bool bRevisaFacturasPendientes, bool bDescuentoDesglosado, byte bOrigenDatos, string metodoPago, string cuentaPago, bool imprimirNotasVenta, bool integrarImptos, bool desglosarIEPS)
        {
            bool iReturn = false;
            CFDiRequestV3 pacificCfdiRequest = GeneraFactura_PACIFIC(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, bRevisaFacturasPendientes, bDescuentoDesglosado, metodoPago, cuentaPago, imprimirNotasVenta, integrarImptos, desglosarIEPS);
            // A null request and a request rejected by the validator are treated alike: the folio
            // is recorded as pending with an empty message, and no dialog is shown.
            if (pacificCfdiRequest == null || !_cfDiValidatorV3.Execute(pacificCfdiRequest))
            {
                Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, string.Empty);
                return false;
            }

            string Key = "";
            string Name = "";

            try
            {
                // Credentials are read on every call. The provider name depends on the concrete
                // connection Repository's provider creates: an OleDbConnection selects
                // System.Data.OleDb, and any other type selects System.Data.Odbc. An exception
                // here, including one from creating the connection, is shown and returns false
                // without a pending record.
                KeyValuePair<string, string> creds = CacheFacturacion.CredencialesFactura(Repository.ConnectionString, Repository.Provider.CreateConnection() is System.Data.OleDb.OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc");
                Key = creds.Key;
                Name = creds.Value;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }

            // Gives the variable a value in case the engine throws. When the engine returns true,
            // the cast below throws InvalidCastException if the result is not a CFDiResponse.
            OperationResult operationResult = new OperationResult();
            try
            {
                // A new engine instance is created for each document, so no engine state is kept
                // between calls.
                var cfdi = new LansaNix.Framework.CFDi.Engine.CFDi();
                // An exception from the engine is shown, recorded as pending and returns false.
                iReturn = cfdi.GenerarPrefacturaV3(pacificCfdiRequest, Key, Name, out operationResult);
            }
            catch (Exception ex)
            {
                iReturn = false;
                // Clearing it means a caller does not read the previous document's XML after an
                // exception; strErrorMessage carries the exception text instead.
                strRespuestaXML = string.Empty;
                strErrorMessage = "La factura '" + strFacturaFolio + "' no pudo ser generada.\r\nMensaje: " + ex.Message;
                MessageBox.Show(strErrorMessage, "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, strErrorMessage);
            }

            if (iReturn)
            {
                var response = (CFDiResponse)operationResult;

                // Terminó de generar el PreCFDi exitosamente
                var formFolio = response.FolioPrefactura;
                var iFolioInterno = strFacturaFolio;
                var strRFC = pacificCfdiRequest.Emisor.RFC;
                var MostrarFacturaResponse = MostrarPrefactura(pacificCfdiRequest.TipoDeComprobantePS, response, formFolio, iFolioInterno, strRFC);
                // From here on, the return value follows MostrarPrefactura, so an engine success
                // can still end in false.
                iReturn = MostrarFacturaResponse.ProcesoExitoso;

                if (MostrarFacturaResponse.ProcesoExitoso)
                {
                    // Para insertar la celda bidimencional (QR) -------------------------
                    Generar_QRCodeImagen(strFacturaFolio);
                    // -------------------------------------------------------------------

                    // Para análisis de problemas, guarda el XML de respuesta de CFDi.
                    strRespuestaXML = MostrarFacturaResponse.XmlResponse;

                    // The advance UUID and amount are cleared only after a fully successful
                    // document. The folio field and the flag keep their values.
                    if (boolGenerarCFDIAnticipo)
                    {
                        strAnticipos_UUID = "";
                        decAnticipos_MontoFactura = 0;
                    }
                }
                else
                {
                    strRespuestaXML = MostrarFacturaResponse.XmlResponse;
                    strErrorMessage = MostrarFacturaResponse.ErrorMessage;
                    // With error text, the folio is kept as pending with that text; with no text,
                    // the document is cancelled instead. The cancel type replaces every 4 with 2:
                    // "04" becomes "02", "01" stays unchanged, and byte 14 ("014") becomes "012".
                    if (!string.IsNullOrEmpty(MostrarFacturaResponse.ErrorMessage))
                        Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, MostrarFacturaResponse.ErrorMessage);
                    else
                        CancelaFactura(strFacturaFolio, "0" + strTipoDocto.ToString().Replace("4", "2"));
                }
            }
            else
            {
                // Only an ErrorResponse is reported and recorded here. When the engine fails
                // with any other result type, the method returns false with no message and no
                // pending record. strErrorMessage and strRespuestaXML then keep whatever an
                // earlier call left in them.
                if (operationResult is ErrorResponse)
                {
                    // Le mostramos un mensaje de error al usuario
                    var errorResponse = operationResult as ErrorResponse;
                    MessageBox.Show("La factura '" + strFacturaFolio + "' no pudo ser generada.\r\nErrorID: " + errorResponse.ErrorID + "\r\nMensaje: " + errorResponse.Mensaje, "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    // This XML has a fixed status of -1 and a fixed error_message, whatever
                    // errorResponse.Mensaje says. TipoDeComprobante carries the raw byte (for
                    // example 4), while the pending record stores "04".
                    strRespuestaXML = "<EI>" +
                        "<INVOICES>" +
                        "<INVOICE FolioInterno=\"" + strFacturaFolio + "\" TipoDeComprobante=\"" + strTipoDocto + "\" status=\"-1\" folio_fiscal=\"\" serie_fiscal=\"\" error_message=\"Error al comunicarse con el Broker.\" sello=\"\" anoAprobacion=\"\" noAprobacion=\"\" noCertificado=\"\" cadenaOriginal=\"\" />" +
                        "</INVOICES>" +
                        "</EI>";
                    // Uses the same text as the dialog and stores it both for the caller and in
                    // the pending record.
                    strErrorMessage = "La factura '" + strFacturaFolio + "' no pudo ser generada.\r\nErrorID: " + errorResponse.ErrorID + "\r\nMensaje: " + errorResponse.Mensaje;
                    Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, strErrorMessage);
                }
            }

            return iReturn;
        }
        #endregion

        #region Generación de Anticipos (ANTICIPOS)

        /// <summary>
        /// Follows the same flow as Generar for the request from GeneraAnticipo_PACIFIC, except
        /// that autoTimbrar goes to the MostrarPrefactura overload and the anticipo fields are not
        /// touched.
        /// </summary>
        public bool GenerarAnticipo(string strFacturaFolio, byte strTipoDocto, string strEmails, bool autoTimbrar)
        {
            bool iReturn = false;

            CFDiRequestV3 pacificCfdiRequest = GeneraAnticipo_PACIFIC(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails);
            // A null or rejected request is recorded as pending with an empty message and shows no
            // dialog.
            if (pacificCfdiRequest == null || !_cfDiValidatorV3.Execute(pacificCfdiRequest))
            {
                Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, string.Empty);
                return false;
            }
            string Key = "";
            string Name = "";

            try
            {
                // Uses the same provider choice as Generar; a failure shows the exception and
                // returns false with nothing recorded.
                KeyValuePair<string, string> creds = CacheFacturacion.CredencialesFactura(Repository.ConnectionString, Repository.Provider.CreateConnection() is System.Data.OleDb.OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc");
                Key = creds.Key;
                Name = creds.Value;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }

            var operationResult = new OperationResult();
            try
            {
                var cfdi = new LansaNix.Framework.CFDi.Engine.CFDi();
                iReturn = cfdi.GenerarPrefacturaV3(pacificCfdiRequest, Key, Name, out operationResult);
            }
            catch (Exception ex)
            {
                iReturn = false;
                // Unlike Generar, strRespuestaXML is not cleared after an engine exception, so it
                // keeps the previous call's value.
                strErrorMessage = "La factura '" + strFacturaFolio + "' no pudo ser generada.\r\nMensaje: " + ex.Message;
                MessageBox.Show(strErrorMessage, "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, strErrorMessage);
            }
            if (iReturn)
            {
                var response = (CFDiResponse)operationResult;
                // Terminó de generar el PreCFDi exitosamente
                var formFolio = response.FolioPrefactura;
                var iFolioInterno = strFacturaFolio;
                var strRFC = pacificCfdiRequest.Emisor.RFC;
                var MostrarFacturaResponse = MostrarPrefactura(pacificCfdiRequest.TipoDeComprobantePS, response, formFolio, iFolioInterno, strRFC, autoTimbrar);
                // The result depends on the MostrarPrefactura overload that receives autoTimbrar.
                iReturn = MostrarFacturaResponse.ProcesoExitoso;

                if (MostrarFacturaResponse.ProcesoExitoso)
                {
                    // Para insertar la celda bidimencional (QR) -------------------------
                    Generar_QRCodeImagen(strFacturaFolio);
                    // -------------------------------------------------------------------

                    // Para análisis de problemas, guarda el XML de respuesta de CFDi.
                    strRespuestaXML = MostrarFacturaResponse.XmlResponse;
                }
                else
                {
                    strRespuestaXML = MostrarFacturaResponse.XmlResponse;
                    strErrorMessage = MostrarFacturaResponse.ErrorMessage;
                    // Follows the same split as Generar: error text keeps the folio pending, and
                    // no text cancels it with 4 mapped to 2 in the type.
                    if (!string.IsNullOrEmpty(MostrarFacturaResponse.ErrorMessage))
                        Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, MostrarFacturaResponse.ErrorMessage);
                    else
                        CancelaFactura(strFacturaFolio, "0" + strTipoDocto.ToString().Replace("4", "2"));
                }
            }
            else
            {
                // Only an ErrorResponse produces a dialog, XML and a pending record. Any other
                // failed result returns false and leaves both public fields unchanged.
                if (operationResult is ErrorResponse)
                {
                    // Le mostramos un mensaje de error al usuario
                    var errorResponse = operationResult as ErrorResponse;
                    MessageBox.Show("La factura '" + strFacturaFolio + "' no pudo ser generada.\r\nErrorID: " + errorResponse.ErrorID + "\r\nMensaje: " + errorResponse.Mensaje, "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    strRespuestaXML = "<EI>" +
                        "<INVOICES>" +
                        "<INVOICE FolioInterno=\"" + strFacturaFolio + "\" TipoDeComprobante=\"" + strTipoDocto + "\" status=\"-1\" folio_fiscal=\"\" serie_fiscal=\"\" error_message=\"Error al comunicarse con el Broker.\" sello=\"\" anoAprobacion=\"\" noAprobacion=\"\" noCertificado=\"\" cadenaOriginal=\"\" />" +
                        "</INVOICES>" +
                        "</EI>";
                    strErrorMessage = "La factura '" + strFacturaFolio + "' no pudo ser generada.\r\nErrorID: " + errorResponse.ErrorID + "\r\nMensaje: " + errorResponse.Mensaje;
                    Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, strErrorMessage);
                }
            }
            return iReturn;
        }

        #endregion

        #region Generación de Pagos (PAGOS)

        /// <summary>
        /// Follows the Generar flow for the request from GeneraPagos_PACIFIC, with no validator
        /// step. Only a null request is recorded as pending before credentials are fetched.
        /// </summary>
        public bool GenerarPagos(string strFacturaFolio, byte strTipoDocto, string strEmails, bool bRevisaFacturasPendientes, bool bDescuentoDesglosado, byte origenDatos, string metodoPago, string cuentaPago, bool imprimirNotasVenta)
        {
            bool iReturn = false;
            CFDiRequestV3 pacificCfdiRequest = GeneraPagos_PACIFIC(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, bRevisaFacturasPendientes, bDescuentoDesglosado, metodoPago, cuentaPago, imprimirNotasVenta);
            if (pacificCfdiRequest == null)
            {
                Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, string.Empty);
                return false;
            }

            string Key = "";
            string Name = "";

            try
            {
                KeyValuePair<string, string> creds = CacheFacturacion.CredencialesFactura(Repository.ConnectionString, Repository.Provider.CreateConnection() is System.Data.OleDb.OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc");
                Key = creds.Key;
                Name = creds.Value;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }

            OperationResult operationResult = new OperationResult();
            try
            {
                var cfdi = new LansaNix.Framework.CFDi.Engine.CFDi();
                // An exception shows a dialog and records the folio as pending, but leaves
                // strRespuestaXML unchanged.
                iReturn = cfdi.GenerarPrefacturaV3(pacificCfdiRequest, Key, Name, out operationResult);
            }
            catch (Exception ex)
            {
                iReturn = false;
                strErrorMessage = "La factura '" + strFacturaFolio + "' no pudo ser generada.\r\nMensaje: " + ex.Message;
                MessageBox.Show(strErrorMessage, "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, strErrorMessage);
            }

            if (iReturn)
            {
                CFDiResponse response = (CFDiResponse)operationResult;

                // Terminó de generar el PreCFDi exitosamente
                var formFolio = response.FolioPrefactura;
                var iFolioInterno = strFacturaFolio;
                var strRFC = pacificCfdiRequest.Emisor.RFC;
                var MostrarFacturaResponse = MostrarPrefactura(pacificCfdiRequest.TipoDeComprobantePS, response, formFolio, iFolioInterno, strRFC);
                // The return value now follows MostrarPrefactura.
                iReturn = MostrarFacturaResponse.ProcesoExitoso;

                if (MostrarFacturaResponse.ProcesoExitoso)
                {
                    // Para insertar la celda bidimencional (QR) -------------------------
                    Generar_QRCodeImagen(strFacturaFolio);
                    // -------------------------------------------------------------------
                    strRespuestaXML = MostrarFacturaResponse.XmlResponse;
                }
                else
                {
                    // On this failure path, strRespuestaXML and strErrorMessage are not updated,
                    // so both may still hold an earlier call's values. The folio is only recorded
                    // as pending or cancelled.
                    if (!string.IsNullOrEmpty(MostrarFacturaResponse.ErrorMessage))
                        Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, MostrarFacturaResponse.ErrorMessage);
                    else
                        CancelaFactura(strFacturaFolio, "0" + strTipoDocto.ToString().Replace("4", "2"));
                }
            }
            else
            {
                // Only an ErrorResponse is reported and recorded here; other failed results return
                // false quietly.
                if (operationResult is ErrorResponse)
                {
                    // Le mostramos un mensaje de error al usuario
                    var errorResponse = operationResult as ErrorResponse;
                    MessageBox.Show("La factura '" + strFacturaFolio + "' no pudo ser generada.\r\nErrorID: " + errorResponse.ErrorID + "\r\nMensaje: " + errorResponse.Mensaje, "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    strRespuestaXML = "<EI>" +
                        "<INVOICES>" +
                        "<INVOICE FolioInterno=\"" + strFacturaFolio + "\" TipoDeComprobante=\"" + strTipoDocto + "\" status=\"-1\" folio_fiscal=\"\" serie_fiscal=\"\" error_message=\"Error al comunicarse con el Broker.\" sello=\"\" anoAprobacion=\"\" noAprobacion=\"\" noCertificado=\"\" cadenaOriginal=\"\" />" +
                        "</INVOICES>" +
                        "</EI>";
                    strErrorMessage = "La factura '" + strFacturaFolio + "' no pudo ser generada.\r\nErrorID: " + errorResponse.ErrorID + "\r\nMensaje: " + errorResponse.Mensaje;
                    Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, strErrorMessage);
                }
            }

            return iReturn;
        }
        #endregion

        #region Generación de Nominas (RECIBOS)

        /// <summary>
        /// Builds a payroll receipt for one person and period. The internal folio is read from
        /// tblRecibosEnc, then the request is built and validated, and an engine success is
        /// published through MostrarPrerecibo. Errors returned as an ErrorResponse are written to
        /// tblRecibosEnc.MENSAJE instead of the pending-invoice table, and no QR image is
        /// generated.
        /// </summary>
        public override bool GenerarNomina(string strPersona, string strPeriodo, string strEmails)
        {
            bool iReturn;
            var dtEncabezado = _databaseHelper.GetRecordSet("SELECT FOLIO_RECIBO FROM tblRecibosEnc WHERE ID_PERSONA = '" + SqlTexto(strPersona) + "' AND ID_PERIODO = " + SqlNumero(strPeriodo) + ";", PSDataSources.ConexionAsistencia);
            // Only the first row is used. With no matching row (including a period that SqlNumero
            // turned into NULL), the folio is an empty string and generation still continues. A
            // DBNull FOLIO_RECIBO also becomes an empty string through ToString.
            string iFolioInterno = dtEncabezado.Rows.Count > 0 ? dtEncabezado.Rows[0]["FOLIO_RECIBO"].ToString() : string.Empty;

            var pacificCfdiRequest = GeneraNomina_PACIFIC(strPersona, strPeriodo, strEmails, iFolioInterno);
            // A rejected request returns false with no dialog and no update to tblRecibosEnc.
            if (!_cfDiValidatorV3.Execute(pacificCfdiRequest))
                return false;

            string Key = "";
            string Name = "";

            try
            {
                KeyValuePair<string, string> creds = CacheFacturacion.CredencialesFactura(Repository.ConnectionString, Repository.Provider.CreateConnection() is System.Data.OleDb.OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc");
                Key = creds.Key;
                Name = creds.Value;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }

            var operationResult = new OperationResult();
            try
            {
                var cfdi = new LansaNix.Framework.CFDi.Engine.CFDi();
                iReturn = cfdi.GenerarPrefacturaV3(pacificCfdiRequest, Key, Name, out operationResult);
            }
            catch (Exception ex)
            {
                iReturn = false;
                // An engine exception is only shown. Nothing is written to any table, and
                // strRespuestaXML keeps its previous value.
                strErrorMessage = "La factura '" + iFolioInterno + "' no pudo ser generada.\r\nMensaje: " + ex.Message;
                MessageBox.Show(strErrorMessage, "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            if (iReturn)
            {
                var response = (CFDiResponse)operationResult;

                // Terminó de generar el PreCFDi exitosamente
                var formFolio = response.FolioPrefactura;
                var iFolioInternoU = iFolioInterno;
                var strRFC = pacificCfdiRequest.Emisor.RFC;
                var MostrarFacturaResponse = MostrarPrerecibo(strPersona, strPeriodo, response, formFolio, iFolioInternoU, strRFC);
                // On success, strRespuestaXML is not set by this method, and the result is
                // whatever MostrarPrerecibo reports.
                iReturn = MostrarFacturaResponse.ProcesoExitoso;
            }
            else
            {
                if (operationResult is ErrorResponse)
                {
                    // Le mostramos un mensaje de error al usuario
                    var errorResponse = operationResult as ErrorResponse;
                    MessageBox.Show("La factura '" + iFolioInterno + "' no pudo ser generada.\r\nErrorID: " + errorResponse.ErrorID + "\r\nMensaje: " + errorResponse.Mensaje, "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    // TipoDeComprobante is fixed to 2 for receipts instead of coming from an
                    // argument.
                    strRespuestaXML = "<EI>" +
                        "<INVOICES>" +
                        "<INVOICE FolioInterno=\"" + iFolioInterno + "\" TipoDeComprobante=\"2\" status=\"-1\" folio_fiscal=\"\" serie_fiscal=\"\" error_message=\"Error al comunicarse con el Broker.\" sello=\"\" anoAprobacion=\"\" noAprobacion=\"\" noCertificado=\"\" cadenaOriginal=\"\" />" +
                        "</INVOICES>" +
                        "</EI>";
                    strErrorMessage = "La factura '" + iFolioInterno + "' no pudo ser generada.\r\nErrorID: " + errorResponse.ErrorID + "\r\nMensaje: " + errorResponse.Mensaje;
                    // The whole error XML goes into MENSAJE with single quotes removed rather than
                    // doubled. The row is selected by the same person and period filter used for
                    // the folio lookup.
                    var sSQL = "UPDATE tblRecibosEnc SET MENSAJE='" + strRespuestaXML.Replace("'", "") + "' WHERE ID_PERSONA = '" + SqlTexto(strPersona) + "' AND ID_PERIODO = " + SqlNumero(strPeriodo);
                    // A database failure is shown in a plain dialog and not rethrown, and the
                    // method still returns false.
                    try
                    {
                        _databaseHelper.ExecuteNonQuery(sSQL, PSDataSources.ConexionAsistencia);
                    }
                    catch (Exception eDatabase)
                    {
                        MessageBox.Show(eDatabase.Message);
                    }
                }
            }
            return iReturn;
        }
        #endregion

        /// <summary>
        /// Runs the same engine flow as GenerarPagos for the request from GeneraINE_PACIFIC, with a
        /// fixed document type and no validator step.
        /// </summary>
        public bool GenerarINE(string facturaFolio, string emails, bool bDescuentoDesglosado, bool bImprimirNotasVenta, string tipoProceso, string tipoComite, int idContabilidad, string claveEntidad, string ambito, bool integrarImptos, bool desglosarIEPS)
        {
            // The pending table and the cancel call receive this constant with a "0" prefix
            // ("00999"), while the error XML carries "0999". Because it contains no 4, the cancel
            // mapping leaves it unchanged.
            const string tipoDoctoStr = "0999";

            bool iReturn = false;
            CFDiRequestV3 pacificCfdiRequest = GeneraINE_PACIFIC(facturaFolio, emails, bDescuentoDesglosado, bImprimirNotasVenta, tipoProceso, tipoComite, idContabilidad, claveEntidad, ambito, integrarImptos, desglosarIEPS);
            // A null request returns false with no pending record and no dialog, unlike the other
            // invoice flows.
            if (pacificCfdiRequest == null)
            {
                return false;
            }

            string Key = "";
            string Name = "";

            try
            {
                // A credential failure shows the exception and returns false with nothing
                // recorded.
                KeyValuePair<string, string> creds = CacheFacturacion.CredencialesFactura(Repository.ConnectionString, Repository.Provider.CreateConnection() is System.Data.OleDb.OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc");
                Key = creds.Key;
                Name = creds.Value;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }

            OperationResult operationResult = new OperationResult();
            try
            {
                var cfdi = new LansaNix.Framework.CFDi.Engine.CFDi();
                iReturn = cfdi.GenerarPrefacturaV3(pacificCfdiRequest, Key, Name, out operationResult);
            }
            catch (Exception ex)
            {
                iReturn = false;
                strErrorMessage = "La factura '" + facturaFolio + "' no pudo ser generada.\r\nMensaje: " + ex.Message;
                MessageBox.Show(strErrorMessage, "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Records the pending folio with the prefixed constant, "00999".
                Repository.GuardaEntblFEPendientes(facturaFolio, "0" + tipoDoctoStr, emails, strErrorMessage);
            }

            if (iReturn)
            {
                CFDiResponse response = (CFDiResponse)operationResult;

                // Terminó de generar el PreCFDi exitosamente
                var formFolio = response.FolioPrefactura;
                var iFolioInterno = facturaFolio;
                var strRFC = pacificCfdiRequest.Emisor.RFC;
                var MostrarFacturaResponse = MostrarPrefactura(pacificCfdiRequest.TipoDeComprobantePS, response, formFolio, iFolioInterno, strRFC);
                iReturn = MostrarFacturaResponse.ProcesoExitoso;

                if (MostrarFacturaResponse.ProcesoExitoso)
                {
                    // Para insertar la celda bidimencional (QR) -------------------------
                    Generar_QRCodeImagen(facturaFolio);
                    // -------------------------------------------------------------------
                    strRespuestaXML = MostrarFacturaResponse.XmlResponse;
                }
                else
                {
                    // As in GenerarPagos, neither public field is updated here; the folio is only
                    // recorded as pending or cancelled.
                    if (!string.IsNullOrEmpty(MostrarFacturaResponse.ErrorMessage))
                        Repository.GuardaEntblFEPendientes(facturaFolio, "0" + tipoDoctoStr, emails, MostrarFacturaResponse.ErrorMessage);
                    else
                        CancelaFactura(facturaFolio, "0" + tipoDoctoStr.Replace("4", "2"));
                }
            }
            else
            {
                // Only an ErrorResponse is reported; any other failed result returns false without
                // a record.
                if (operationResult is ErrorResponse)
                {
                    // Le mostramos un mensaje de error al usuario
                    var errorResponse = operationResult as ErrorResponse;
                    MessageBox.Show("La factura '" + facturaFolio + "' no pudo ser generada.\r\nErrorID: " + errorResponse.ErrorID + "\r\nMensaje: " + errorResponse.Mensaje, "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    strRespuestaXML = "<EI>" +
                        "<INVOICES>" +
                        "<INVOICE FolioInterno=\"" + facturaFolio + "\" TipoDeComprobante=\"" + tipoDoctoStr + "\" status=\"-1\" folio_fiscal=\"\" serie_fiscal=\"\" error_message=\"Error al comunicarse con el Broker.\" sello=\"\" anoAprobacion=\"\" noAprobacion=\"\" noCertificado=\"\" cadenaOriginal=\"\" />" +
                        "</INVOICES>" +
                        "</EI>";
                    strErrorMessage = "La factura '" + facturaFolio + "' no pudo ser generada.\r\nErrorID: " + errorResponse.ErrorID + "\r\nMensaje: " + errorResponse.Mensaje;
                    Repository.GuardaEntblFEPendientes(facturaFolio, "0" + tipoDoctoStr, emails, strErrorMessage);
                }
            }

            return iReturn;
        }

        #region Generación de Traslados (TRASLADOS)

        /// <summary>
        /// Mirrors Generar for the request from GeneraTraslados_PACIFIC and passes cartaPorte
        /// through, but has no validator step. It clears the anticipo UUID and amount after success
        /// in the same way.
        /// </summary>
        public bool GenerarTraslados(string strFacturaFolio, byte strTipoDocto, string strEmails, byte bOrigenDatos, string metodoPago, string cuentaPago, bool cartaPorte)
        {
            bool iReturn = false;
            CFDiRequestV3 pacificCfdiRequest = GeneraTraslados_PACIFIC(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, metodoPago, cuentaPago, cartaPorte);
            // A null request is recorded as pending with an empty message and shows no dialog.
            if (pacificCfdiRequest == null)
            {
                Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, string.Empty);
                return false;
            }

            string Key = "";
            string Name = "";

            try
            {
                KeyValuePair<string, string> creds = CacheFacturacion.CredencialesFactura(Repository.ConnectionString, Repository.Provider.CreateConnection() is System.Data.OleDb.OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc");
                Key = creds.Key;
                Name = creds.Value;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }

            OperationResult operationResult = new OperationResult();
            try
            {
                var cfdi = new LansaNix.Framework.CFDi.Engine.CFDi();
                iReturn = cfdi.GenerarPrefacturaV3(pacificCfdiRequest, Key, Name, out operationResult);
            }
            catch (Exception ex)
            {
                iReturn = false;
                strErrorMessage = "La factura '" + strFacturaFolio + "' no pudo ser generada.\r\nMensaje: " + ex.Message;
                MessageBox.Show(strErrorMessage, "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // An exception records the folio as pending and leaves strRespuestaXML as it was.
                Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, strErrorMessage);
            }

            if (iReturn)
            {
                CFDiResponse response = (CFDiResponse)operationResult;

                // Terminó de generar el PreCFDi exitosamente
                var formFolio = response.FolioPrefactura;
                var iFolioInterno = strFacturaFolio;
                var strRFC = pacificCfdiRequest.Emisor.RFC;
                var MostrarFacturaResponse = MostrarPrefactura(pacificCfdiRequest.TipoDeComprobantePS, response, formFolio, iFolioInterno, strRFC);
                // The return value now follows MostrarPrefactura, not the engine call.
                iReturn = MostrarFacturaResponse.ProcesoExitoso;

                if (MostrarFacturaResponse.ProcesoExitoso)
                {
                    // Para insertar la celda bidimencional (QR) -------------------------
                    Generar_QRCodeImagen(strFacturaFolio);
                    // -------------------------------------------------------------------

                    // Para análisis de problemas, guarda el XML de respuesta de CFDi.
                    strRespuestaXML = MostrarFacturaResponse.XmlResponse;

                    // As in Generar, only a fully successful document clears the advance UUID and
                    // amount.
                    if (boolGenerarCFDIAnticipo)
                    {
                        strAnticipos_UUID = "";
                        decAnticipos_MontoFactura = 0;
                    }
                }
                else
                {
                    strRespuestaXML = MostrarFacturaResponse.XmlResponse;
                    strErrorMessage = MostrarFacturaResponse.ErrorMessage;
                    // Error text keeps the folio pending; empty text cancels it, with each 4 in
                    // the prefixed type replaced by 2.
                    if (!string.IsNullOrEmpty(MostrarFacturaResponse.ErrorMessage))
                        Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, MostrarFacturaResponse.ErrorMessage);
                    else
                        CancelaFactura(strFacturaFolio, "0" + strTipoDocto.ToString().Replace("4", "2"));
                }
            }
            else
            {
                // Only an ErrorResponse builds the status -1 XML and a pending record; other
                // failures return false with no message.
                if (operationResult is ErrorResponse)
                {
                    // Le mostramos un mensaje de error al usuario
                    var errorResponse = operationResult as ErrorResponse;
                    MessageBox.Show("La factura '" + strFacturaFolio + "' no pudo ser generada.\r\nErrorID: " + errorResponse.ErrorID + "\r\nMensaje: " + errorResponse.Mensaje, "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    strRespuestaXML = "<EI>" +
                        "<INVOICES>" +
                        "<INVOICE FolioInterno=\"" + strFacturaFolio + "\" TipoDeComprobante=\"" + strTipoDocto + "\" status=\"-1\" folio_fiscal=\"\" serie_fiscal=\"\" error_message=\"Error al comunicarse con el Broker.\" sello=\"\" anoAprobacion=\"\" noAprobacion=\"\" noCertificado=\"\" cadenaOriginal=\"\" />" +
                        "</INVOICES>" +
                        "</EI>";
                    strErrorMessage = "La factura '" + strFacturaFolio + "' no pudo ser generada.\r\nErrorID: " + errorResponse.ErrorID + "\r\nMensaje: " + errorResponse.Mensaje;
                    Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, strErrorMessage);
                }
            }

            return iReturn;
        }
        #endregion
    }
}
