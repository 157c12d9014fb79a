/*
 * Builds CFDI requests for sales invoices, advance-payment invoices, payment documents, payroll
 * receipts, INE invoices and transfer invoices, and runs each one through the same steps. Each
 * request is built by a *_PACIFIC method and then checked. PAC credentials are loaded from
 * CacheFacturacion, and the engine's GenerarPrefacturaV4 is called. Finally the pre-invoice is
 * displayed and its outcome is handled. Results reach callers through the public fields
 * strRespuestaXML and strErrorMessage, which are overwritten only on some paths, so read them
 * right after the call that set them. Failures are shown in message boxes and, on most paths for
 * every kind except payroll, stored with GuardaEntblFEPendientes; a display failure with no error
 * message cancels the invoice instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LansaNix.Framework.CFDi.Engine;
using LorroRo.Models;
using PS_Factura_Common;
using PS_Factura_Common.Crypto;

namespace LorroRo
{
    public partial class CFDiBuilderV4 : CFDiBuilder, ICFDiBuilderV3, ICFDiBuilder {
        #region Members

        private readonly IRepository _repository;
        /// <summary>
        /// Checks sales, advance and payroll requests before they reach the engine. A false result
        /// ends the call with false.
        /// </summary>
        private readonly ICFDiValidatorV4 _cfDiValidatorV4;
        /// <summary>
        /// Runs the raw SQL used by the payroll flow, always against the attendance connection
        /// (PSDataSources.ConexionAsistencia).
        /// </summary>
        private readonly DatabaseHelper _databaseHelper;
        private string _connectionStringDSN;
        private string _connectionStringAsistencia;
        /// <summary>
        /// Holds the last error text for the caller. It is set only on failure paths and never
        /// cleared on success, so a message from an earlier call can still be here after a later
        /// successful one.
        /// </summary>
        public string strErrorMessage = "";
        /// <summary>
        /// Holds the XML from the last display step, or the one-invoice error document with status
        /// -1 built when the engine returns an ErrorResponse. It is not reset at the start of a
        /// call.
        /// </summary>
        public string strRespuestaXML = "";
        /// <summary>
        /// When true, a successful sales or transfer invoice clears strAnticipos_UUID and
        /// decAnticipos_MontoFactura. GenerarAnticipo and the other flows here never read it.
        /// </summary>
        public bool boolGenerarCFDIAnticipo = false;
        /// <summary>
        /// No method shown here changes this folio, not even the reset step that clears the UUID
        /// and the amount.
        /// </summary>
        public string strAnticipos_FolioFactura = "";
        /// <summary>
        /// Reset to an empty string after a successful sales or transfer invoice, but only when
        /// boolGenerarCFDIAnticipo is true.
        /// </summary>
        public string strAnticipos_UUID = "";
        /// <summary>
        /// Reset to 0 together with strAnticipos_UUID under the same condition.
        /// </summary>
        public decimal decAnticipos_MontoFactura = 0;
        private string activeDir = string.Empty;
        private string strPath = @"C:\temp\PSFTWService";
        private string fileNameLog = string.Empty;
        #endregion

        #region Constructor

        /// <summary>
        /// Both connection strings go to the base class and to the DatabaseHelper. The invoice
        /// flows reach their database through the inherited Repository, and the payroll SQL goes
        /// through _databaseHelper.
        /// </summary>
        public CFDiBuilderV4(string connectionStringDSN, string connectionStringAsistencia) : base(connectionStringDSN, connectionStringAsistencia)
        {
            _cfDiValidatorV4 = new CFDiValidatorV4();

            _databaseHelper = new DatabaseHelper(connectionStringDSN, connectionStringAsistencia);
            _connectionStringDSN = connectionStringDSN;
            _connectionStringAsistencia = connectionStringAsistencia;
            var culture = new CultureInfo("es-MX");
            // CurrentCulture is set only on the thread that runs the constructor. A builder used
            // later from another thread formats numbers and dates with that thread's own culture.
            Thread.CurrentThread.CurrentCulture = culture;
        }
        #endregion

        #region Facturas de venta

        public bool Generar(string strFacturaFolio, byte strTipoDocto, string strEmails, bool bRevisaFacturasPendientes, byte bOrigenDatos, string metodoPago, string cuentaPago, bool imprimirNotasVenta)
        {
            // Forwards with bDescuentoDesglosado false, the two trailing flags false and no global or advance data.
            return Generar(strFacturaFolio, strTipoDocto, strEmails, bRevisaFacturasPendientes, false, bOrigenDatos, metodoPago, cuentaPago, imprimirNotasVenta, false, false, "", "", "", "", "", "");
        }

        public override bool Generar(string strFacturaFolio, byte strTipoDocto, string strEmails, bool bRevisaFacturasPendientes, bool bDescuentoDesglosado, byte bOrigenDatos, string metodoPago, string cuentaPago, bool imprimirNotasVenta)
        {
            // Forwards with the two trailing flags false and no global or advance data.
            return Generar(strFacturaFolio, strTipoDocto, strEmails, bRevisaFacturasPendientes, bDescuentoDesglosado, bOrigenDatos, metodoPago, cuentaPago, imprimirNotasVenta, false, false, "", "", "", "", "", "");
        }



        /// <summary>
        /// Full sales-invoice flow. The document type is sent as "0" plus the byte's decimal text,
        /// so byte 1 becomes "01" and byte 12 becomes "012".
        /// </summary>
        public bool Generar(string strFacturaFolio, byte strTipoDocto, string strEmails, bool bRevisaFacturasPendientes, bool bDescuentoDesglosado, byte bOrigenDatos, string metodoPago, string cuentaPago, bool imprimirNotasVenta, bool integrarImptos, bool desglosarIEPS, string Periodicidad, string DescPeriodicidad, string Meses, string DescMeses, string Año, string UsoCFDIAnticipo)
        {
            // The periodicity, months, year and UsoCFDIAnticipo strings are handed to the builder
            // unchanged; empty strings from the shorter overloads mean no global or advance data.
            CFDiRequestV4 cfDi = GeneraFactura_PACIFIC(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, bRevisaFacturasPendientes, bDescuentoDesglosado, metodoPago, cuentaPago, imprimirNotasVenta, integrarImptos, desglosarIEPS, Periodicidad, DescPeriodicidad, Meses, DescMeses, Año, UsoCFDIAnticipo);
            // A null request and a failed validation are treated alike.
            if (cfDi == null || !_cfDiValidatorV4.Execute(cfDi))
            {
                // The folio is stored as pending with an empty message; this method shows no
                // dialog on this path.
                Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, string.Empty);
                return false;
            }

            bool bResultado = false;

            string strUserAsigPac = "";
            string strPasswordAsigPac = "";
            Utils util = new Utils();

            try
            {
                // Credentials are looked up by the repository connection string plus a provider
                // name. CreateConnection is called only to test whether the provider yields an
                // OleDbConnection; any other connection type is reported as "System.Data.Odbc".
                KeyValuePair<string, string> credenciales = CacheFacturacion.CredencialesFactura(
                    this.Repository.ConnectionString,
                    this.Repository.Provider.CreateConnection() is System.Data.OleDb.OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc"
                    );
                strUserAsigPac = credenciales.Key;
                strPasswordAsigPac = credenciales.Value;
            }
            catch (Exception ex)
            {
                // A credentials failure shows the exception text and returns false without storing
                // the folio as pending.
                MessageBox.Show(ex.Message,
                    "LansaNix FE (DLL)",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
                return false;
            }

            // This initial object remains in response only if the engine throws before assigning
            // its out parameter. Its runtime type is OperationResult, not ErrorResponse, so the
            // error branch below does not fire for it.
            OperationResult response = new OperationResult();
            try
            {
                var cfdiEngine = new LansaNix.Framework.CFDi.Engine.CFDi();

                // The code below treats a true result as meaning response holds a CFDiResponse and
                // casts it directly.
                bResultado = cfdiEngine.GenerarPrefacturaV4(cfDi, strUserAsigPac, strPasswordAsigPac, out response);
            }
            catch (Exception ex)
            {
                // An engine exception is reported and stored as pending here. The false branch
                // further down records again only if response already holds an ErrorResponse.
                bResultado = false;
                strErrorMessage = "La factura '" + strFacturaFolio + "' no pudo ser generada.\r\n" +
                                  "Mensaje: " + ex.Message;
                MessageBox.Show(strErrorMessage,
                    "LansaNix FE (DLL)",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
                Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, strErrorMessage);
            }

            if (bResultado)
            {
                // A direct cast: a response of any other type would throw InvalidCastException
                // here rather than fall into the error branch.
                CFDiResponse cfdiResponse = (CFDiResponse)response;

                string strFolioPrefactura = cfdiResponse.FolioPrefactura;
                string strFacturaFoliolFileName = strFacturaFolio;
                string strEmisorRFC = cfDi.Emisor.RFC;

                // MostrarPrefactura receives the document type from the request, the engine's
                // pre-invoice folio, the local folio as the file name and the issuer RFC. Its
                // ProcesoExitoso becomes this method's return value.
                var resultado = MostrarPrefactura(cfDi.TipoDeComprobantePS,
                    cfdiResponse,
                    strFolioPrefactura,
                    strFacturaFoliolFileName,
                    strEmisorRFC);

                bResultado = resultado.ProcesoExitoso;

                if (resultado.ProcesoExitoso)
                {
                    // The QR image is generated only after the display step succeeds, keyed by the
                    // local folio.
                    Generar_QRCodeImagen(strFacturaFolio);
                    strRespuestaXML = resultado.XmlResponse;

                    // Only the UUID and the amount are cleared; strAnticipos_FolioFactura keeps
                    // its value.
                    if (boolGenerarCFDIAnticipo)
                    {
                        strAnticipos_UUID = "";
                        decAnticipos_MontoFactura = 0;
                    }
                }
                else
                {
                    strRespuestaXML = resultado.XmlResponse;
                    strErrorMessage = resultado.ErrorMessage;

                    // An empty ErrorMessage leads to cancellation. Every 4 in the byte's text is
                    // replaced by 2 before the "0" prefix is added, so byte 4 is cancelled as
                    // "02", byte 14 as "012", and byte 1 stays "01". A non-empty message instead
                    // stores the folio as pending with that text.
                    if (string.IsNullOrEmpty(resultado.ErrorMessage))
                        CancelaFactura(strFacturaFolio, "0" + strTipoDocto.ToString().Replace("4", "2"));
                    else
                        Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails,resultado.ErrorMessage);
                }
            }
            else
            {
                // Only an ErrorResponse gets a dialog, error XML and a pending record here. Any
                // other false result falls through and returns false.
                if (response is ErrorResponse)
                {
                    var error = response as ErrorResponse;
                    MessageBox.Show("La factura '" + strFacturaFolio + "' no pudo ser generada.\r\n" +
                                    "ErrorID: " + error.ErrorID + "\r\n" +
                                    "Mensaje: " + error.Mensaje,
                        "LansaNix FE (DLL)",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk);

                    // The error XML uses the raw byte, without the "0" prefix, for
                    // TipoDeComprobante; byte 1 yields TipoDeComprobante="1". The folio is
                    // concatenated unescaped into the attribute.
                    strRespuestaXML = "<EI><INVOICES><INVOICE FolioInterno=\"" + strFacturaFolio + "\" TipoDeComprobante=\"" + strTipoDocto + "\" status=\"-1\" folio_fiscal=\"\" serie_fiscal=\"\" error_message=\"Error al comunicarse con el Broker.\" sello=\"\" anoAprobacion=\"\" noAprobacion=\"\" noCertificado=\"\" cadenaOriginal=\"\" /></INVOICES></EI>";
                    strErrorMessage = "La factura '" + strFacturaFolio + "' no pudo ser generada.\r\n" +
                                      "ErrorID: " + error.ErrorID + "\r\n" +
                                      "Mensaje: " + error.Mensaje;

                    // The pending record stores the same text that was just shown to the user.
                    Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, strErrorMessage);
                }
            }

            return bResultado;

        }

        /// <summary>
        /// Función para generar un CFDI de tipo anticipo
        /// </summary>
        public bool GenerarAnticipo(string strFacturaFolio, byte strTipoDocto, string strEmails, bool autoTimbrar, string UsoCFDI)
        {
            // Only the folio, the prefixed type, the emails and UsoCFDI reach
            // GeneraAnticipo_PACIFIC. No payment method, account or discount settings are passed.
            CFDiRequestV4 cfDi = GeneraAnticipo_PACIFIC(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, UsoCFDI);
            if (cfDi == null || !_cfDiValidatorV4.Execute(cfDi))
            {
                Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, string.Empty);
                return false;
            }
            bool bResultado = false;
            string strUserAsigPac = "";
            string strPasswordAsigPac = "";
            Utils util = new Utils();
            try
            {
                // Same credential lookup as in the sales flow; a failure returns false without a
                // pending record.
                KeyValuePair<string, string> credenciales = CacheFacturacion.CredencialesFactura(
                    this.Repository.ConnectionString,
                    this.Repository.Provider.CreateConnection() is System.Data.OleDb.OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc"
                    );
                strUserAsigPac = credenciales.Key;
                strPasswordAsigPac = credenciales.Value;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message,
                    "LansaNix FE (DLL)",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
                return false;
            }
            OperationResult response = new OperationResult();
            try
            {
                var cfdiEngine = new LansaNix.Framework.CFDi.Engine.CFDi();
                bResultado = cfdiEngine.GenerarPrefacturaV4(cfDi, strUserAsigPac, strPasswordAsigPac, out response);
            }
            catch (Exception ex)
            {
                bResultado = false;
                // The exception message goes to strErrorMessage, a dialog and the pending table,
                // in that order.
                strErrorMessage = "La factura '" + strFacturaFolio + "' no pudo ser generada.\r\nMensaje: " + ex.Message;
                MessageBox.Show(strErrorMessage, "LansaNix FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, strErrorMessage);
            }
            if (bResultado)
            {
                CFDiResponse cfdiResponse = (CFDiResponse)response;
                string strFolioPrefactura = cfdiResponse.FolioPrefactura;
                string strFacturaFoliolFileName = strFacturaFolio;
                string strEmisorRFC = cfDi.Emisor.RFC;
                // Unlike the other flows, autoTimbrar is passed on to MostrarPrefactura.
                var resultado = MostrarPrefactura(cfDi.TipoDeComprobantePS,
                    cfdiResponse,
                    strFolioPrefactura,
                    strFacturaFoliolFileName,
                    strEmisorRFC,
                    autoTimbrar);
                bResultado = resultado.ProcesoExitoso;
                if (resultado.ProcesoExitoso)
                {
                    // A successful advance leaves the anticipo fields untouched; only the sales
                    // and transfer flows reset them.
                    Generar_QRCodeImagen(strFacturaFolio);
                    strRespuestaXML = resultado.XmlResponse;
                }
                else
                {
                    // The XML and the error text from the display step are both kept before
                    // deciding between cancelling and recording as pending.
                    strRespuestaXML = resultado.XmlResponse;
                    strErrorMessage = resultado.ErrorMessage;
                    //Se cancela la factura solo si no se calló la comunicación con el Servicio Web.
                    if (string.IsNullOrEmpty(resultado.ErrorMessage))
                        CancelaFactura(strFacturaFolio, "0" + strTipoDocto.ToString().Replace("4", "2"));
                    else
                        Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, resultado.ErrorMessage);
                }
            }
            else
            {
                if (response is ErrorResponse)
                {
                    var error = response as ErrorResponse;
                    MessageBox.Show("La factura '" + strFacturaFolio + "' no pudo ser generada.\r\n" +
                                    "ErrorID: " + error.ErrorID + "\r\n" +
                                    "Mensaje: " + error.Mensaje,
                        "LansaNix FE (DLL)",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk);
                    // Same error document as in the sales flow, with the raw byte as the type.
                    strRespuestaXML = "<EI><INVOICES><INVOICE FolioInterno=\"" + strFacturaFolio + "\" TipoDeComprobante=\"" + strTipoDocto + "\" status=\"-1\" folio_fiscal=\"\" serie_fiscal=\"\" error_message=\"Error al comunicarse con el Broker.\" sello=\"\" anoAprobacion=\"\" noAprobacion=\"\" noCertificado=\"\" cadenaOriginal=\"\" /></INVOICES></EI>";
                    strErrorMessage = "La factura '" + strFacturaFolio + "' no pudo ser generada.\r\n" +
                                      "ErrorID: " + error.ErrorID + "\r\n" +
                                      "Mensaje: " + error.Mensaje;
                    Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, strErrorMessage);
                }
            }
            return bResultado;
        }

        /// <summary>
        /// Implementa la generación de pagos
        /// </summary>
        public bool GenerarPagos(string strFacturaFolio, byte strTipoDocto, string strEmails, bool bRevisaFacturasPendientes, bool bDescuentoDesglosado, byte origenDatos, string metodoPago, string cuentaPago, bool imprimirNotasVenta, string UsoCFDI)
        {
            // UsoCFDI, the payment method and account, and the discount and sales-note flags are
            // forwarded to GeneraPagos_PACIFIC.
            CFDiRequestV4 cfDi = GeneraPagos_PACIFIC(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, bRevisaFacturasPendientes, bDescuentoDesglosado, metodoPago, cuentaPago, imprimirNotasVenta, UsoCFDI);
            // Only a null request stops this flow before credentials are loaded; the folio is then
            // stored as pending with an empty message.
            if (cfDi == null)
            {
                Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, string.Empty);
                return false;
            }

            bool bResultado = false;

            string strUserAsigPac = "";
            string strPasswordAsigPac = "";
            Utils util = new Utils();

            try
            {
                KeyValuePair<string, string> credenciales = CacheFacturacion.CredencialesFactura(
                    this.Repository.ConnectionString,
                    this.Repository.Provider.CreateConnection() is System.Data.OleDb.OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc"
                    );
                strUserAsigPac = credenciales.Key;
                strPasswordAsigPac = credenciales.Value;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message,
                    "LansaNix FE (DLL)",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
                return false;
            }

            OperationResult response = new OperationResult();

            try
            {
                var cfdiEngine = new LansaNix.Framework.CFDi.Engine.CFDi();

                // The engine call is the same as in the other flows; only the request's content
                // differs.
                bResultado = cfdiEngine.GenerarPrefacturaV4(cfDi, strUserAsigPac, strPasswordAsigPac, out response);
            }
            catch (Exception ex)
            {
                bResultado = false;
                strErrorMessage = "La factura '" + strFacturaFolio + "' no pudo ser generada.\r\nMensaje: " + ex.Message;
                MessageBox.Show(strErrorMessage, "LansaNix FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                // An exception is recorded as pending with the text that was shown.
                Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, strErrorMessage);
            }

            if (bResultado)
            {
                CFDiResponse cfdiResponse = (CFDiResponse)response;

                string strFolioPrefactura = cfdiResponse.FolioPrefactura;
                string strFacturaFoliolFileName = strFacturaFolio;
                string strEmisorRFC = cfDi.Emisor.RFC;

                var resultado = MostrarPrefactura(cfDi.TipoDeComprobantePS,
                    cfdiResponse,
                    strFolioPrefactura,
                    strFacturaFoliolFileName,
                    strEmisorRFC);

                // strRespuestaXML is also left unchanged when display fails on this path.
                bResultado = resultado.ProcesoExitoso;

                // This path never sets strErrorMessage on a display failure. Callers see whatever
                // value that field held before.
                if (resultado.ProcesoExitoso)
                {
                    Generar_QRCodeImagen(strFacturaFolio);
                    strRespuestaXML = resultado.XmlResponse;
                }
                else
                {
                    //Se cancela la factura solo si no se calló la comunicación con el Servicio Web.
                    if (string.IsNullOrEmpty(resultado.ErrorMessage))
                        CancelaFactura(strFacturaFolio, "0" + strTipoDocto.ToString().Replace("4","2"));
                    else
                        Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, resultado.ErrorMessage);
                }
            }
            else
            {
                if (response is ErrorResponse)
                {
                    var error = response as ErrorResponse;
                    MessageBox.Show("La factura '" + strFacturaFolio + "' no pudo ser generada.\r\n" +
                                    "ErrorID: " + error.ErrorID + "\r\n" +
                                    "Mensaje: " + error.Mensaje,
                        "LansaNix FE (DLL)",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk);

                    // Like the sales-invoice variant, this XML starts at EI.
                    strRespuestaXML = "<EI><INVOICES><INVOICE FolioInterno=\"" + strFacturaFolio + "\" TipoDeComprobante=\"" + strTipoDocto + "\" status=\"-1\" folio_fiscal=\"\" serie_fiscal=\"\" error_message=\"Error al comunicarse con el Broker.\" sello=\"\" anoAprobacion=\"\" noAprobacion=\"\" noCertificado=\"\" cadenaOriginal=\"\" /></INVOICES></EI>";
                    strErrorMessage = "La factura '" + strFacturaFolio + "' no pudo ser generada.\r\n" +
                                      "ErrorID: " + error.ErrorID + "\r\n" +
                                      "Mensaje: " + error.Mensaje;

                    // Stored as pending with the ErrorID and Mensaje text.
                    Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, strErrorMessage);
                }
            }

            return bResultado;

        }        


        #endregion

        #region Nomina

        /// <summary>
        /// Payroll flow. Receipts are read and updated in the attendance database, and only the
        /// credentials come from the invoicing Repository. It never calls GuardaEntblFEPendientes.
        /// </summary>
        public override bool GenerarNomina(string strPersona, string strPeriodo, string strEmails)
        {
            // 1.Mandar llamar a build
            // 2.Mapear respuesta del PAC al cfdi
            // 3.Obtener pre-factura
            // 4.Validar respuesta del pac
            // 5.Mostrar la factura

            // Obtiene el folio del recibo y se lo envía para utilizarlo dentro del 
            // proceso de generación del comprobante
            DataTable dtRecibo = _databaseHelper.GetRecordSet(
                "SELECT FOLIO_RECIBO FROM tblRecibosEnc WHERE ID_PERSONA = '" + EscaparTextoSql(strPersona) + "' AND ID_PERIODO = " + NumeroSql(strPeriodo) + ";",
                PSDataSources.ConexionAsistencia
                );
            // With no matching receipt row the folio is an empty string and the request is still
            // built. The empty folio then appears in messages, in the error XML and as the file
            // name. If several rows match, only the first is used.
            string strFolioRecibo = dtRecibo.Rows.Count > 0 ? dtRecibo.Rows[0]["FOLIO_RECIBO"].ToString() : string.Empty;

            // The receipt folio is passed to the builder so the request can carry it.
            CFDiRequestV4 cfDi = GeneraNomina_PACIFIC(strPersona, strPeriodo, strEmails, strFolioRecibo);

            //Valida XML antes de enviarlo al PAC
            if (!_cfDiValidatorV4.Execute(cfDi))
                return false;

            // From here the flow matches the invoice flows until the display step.
            bool bResultado = false;

            string strUserAsigPac = "";
            string strPasswordAsigPac = "";
            Utils util = new Utils();

            try
            {
                // Credential failure shows the message and returns false; no receipt row is
                // updated.
                KeyValuePair<string, string> credenciales = CacheFacturacion.CredencialesFactura(
                    this.Repository.ConnectionString,
                    this.Repository.Provider.CreateConnection() is System.Data.OleDb.OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc"
                    );
                strUserAsigPac = credenciales.Key;
                strPasswordAsigPac = credenciales.Value;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message,
                    "LansaNix FE (DLL)",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
                return false;
            }

            OperationResult response = new OperationResult();

            try
            {
                var cfdiEngine = new LansaNix.Framework.CFDi.Engine.CFDi();

                bResultado = cfdiEngine.GenerarPrefacturaV4(cfDi, strUserAsigPac, strPasswordAsigPac, out response);
            }
            catch (Exception ex)
            {
                bResultado = false;
                // Unlike the invoice flows, an engine exception is only shown and kept in
                // strErrorMessage. Nothing is written to tblRecibosEnc.
                strErrorMessage = "La factura '" + strFolioRecibo + "' no pudo ser generada.\r\nMensaje: " + ex.Message;
                MessageBox.Show(strErrorMessage, "LansaNix FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            if (bResultado)
            {
                CFDiResponse cfdiResponse = (CFDiResponse)response;

                string strFolioPrefactura = cfdiResponse.FolioPrefactura;

                string strFacturaFoliolFileName = strFolioRecibo;

                string strEmisorRFC = cfDi.Emisor.RFC;

                // objPrefine refers to the same response object, declared with its fully qualified
                // type.
                LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiResponse objPrefine = cfdiResponse;

                // MostrarPrerecibo receives the person and period as well as the response data. No
                // QR image, cancellation or pending record follows, whatever the outcome.
                var resultado = MostrarPrerecibo(strPersona,
                    strPeriodo,
                    objPrefine,
                    strFolioPrefactura,
                    strFacturaFoliolFileName,
                    strEmisorRFC);

                // The return value reflects only the display step's ProcesoExitoso.
                bResultado = resultado.ProcesoExitoso;
            }
            else
            {
                if (response is ErrorResponse)
                {
                    var error = response as ErrorResponse;
                    MessageBox.Show("La factura '" + strFolioRecibo + "' no pudo ser generada.\r\n" +
                                    "ErrorID: " + error.ErrorID + "\r\n" +
                                    "Mensaje: " + error.Mensaje,
                        "LansaNix FE (DLL)",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk);
                    // TipoDeComprobante is fixed at "2" in the payroll error XML.
                    strRespuestaXML = "<EI><INVOICES><INVOICE FolioInterno=\"" + strFolioRecibo + "\" TipoDeComprobante=\"2\" status=\"-1\" folio_fiscal=\"\" serie_fiscal=\"\" error_message=\"Error al comunicarse con el Broker.\" sello=\"\" anoAprobacion=\"\" noAprobacion=\"\" noCertificado=\"\" cadenaOriginal=\"\" /></INVOICES></EI>";
                    strErrorMessage = "La factura '" + strFolioRecibo + "' no pudo ser generada.\r\n" +
                                      "ErrorID: " + error.ErrorID + "\r\n" +
                                      "Mensaje: " + error.Mensaje;

                    // Apostrophes are removed from the XML so it fits in the quoted literal; a
                    // folio A'1 is stored as A1. The person goes through EscaparTextoSql and the
                    // period through NumeroSql, so a non-numeric period compares ID_PERIODO with
                    // NULL, which matches no row under standard SQL comparison.
                    string strQuery = "UPDATE tblRecibosEnc SET MENSAJE='" + strRespuestaXML.Replace("'", "") + "' WHERE ID_PERSONA = '" + EscaparTextoSql(strPersona) + "' AND ID_PERIODO = " + NumeroSql(strPeriodo);
                    try
                    {
                        _databaseHelper.ExecuteNonQuery(
                            strQuery,
                            PSDataSources.ConexionAsistencia);
                    }
                    catch (Exception ex)
                    {
                        // A failed update is shown and swallowed; the method still returns false.
                        MessageBox.Show(ex.Message);
                    }
                }
            }

            return bResultado;


        }

        /// <summary>
        /// Doubles each apostrophe so the value can sit inside a single-quoted SQL literal: O'Neil
        /// becomes O''Neil. A null input becomes an empty string.
        /// </summary>
        private static string EscaparTextoSql(string valor)
        {
            return (valor ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// Accepts only text that parses as a long under invariant rules, which allow leading and
        /// trailing spaces and a leading sign. " 42 " gives 42 and "-7" gives -7. "4.5", "abc",
        /// null or a value beyond the long range gives the literal NULL.
        /// </summary>
        private static string NumeroSql(string valor)
        {
            long numero;
            return long.TryParse(valor, NumberStyles.Integer, CultureInfo.InvariantCulture, out numero)
                ? numero.ToString(CultureInfo.InvariantCulture)
                : "NULL";
        }


        #endregion

        #region CFDI INE

        /// <summary>
        /// INE flow. tipoProceso, tipoComite, idContabilidad, claveEntidad, ambito and the tax
        /// flags are passed to GeneraINE_PACIFIC, and the document type is fixed rather than taken
        /// from the caller.
        /// </summary>
        public bool GenerarINE(string facturaFolio, string emails, bool bDescuentoDesglosado, bool bImprimirNotasVenta, string tipoProceso, string tipoComite, int idContabilidad, string claveEntidad, string ambito, bool integrarImptos, bool desglosarIEPS)
        {
            // The type is already text, so the "0" prefix below turns it into "00999" for pending
            // and cancel calls, while the error XML uses "0999". Replace("4","2") changes nothing
            // because it contains no 4.
            string strTipoDocto = "0999";
            CFDiRequestV4 cfDi = GeneraINE_PACIFIC(facturaFolio, emails, bDescuentoDesglosado, bImprimirNotasVenta, tipoProceso, tipoComite, idContabilidad, claveEntidad, ambito, integrarImptos, desglosarIEPS);

            // A null request returns false with no message and no pending record.
            if (cfDi == null)
                return false;

            bool bResultado = false;

            string strUserAsigPac = "";
            string strPasswordAsigPac = "";
            Utils util = new Utils();

            try
            {
                // Same credential lookup as in the other flows.
                KeyValuePair<string, string> credenciales = CacheFacturacion.CredencialesFactura(
                    this.Repository.ConnectionString,
                    this.Repository.Provider.CreateConnection() is System.Data.OleDb.OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc"
                    );
                strUserAsigPac = credenciales.Key;
                strPasswordAsigPac = credenciales.Value;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message,
                    "LansaNix FE (DLL)",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
                return false;
            }

            OperationResult response = new OperationResult();

            try
            {
                var cfdiEngine = new LansaNix.Framework.CFDi.Engine.CFDi();

                bResultado = cfdiEngine.GenerarPrefacturaV4(cfDi, strUserAsigPac, strPasswordAsigPac, out response);
            }
            catch (Exception ex)
            {
                bResultado = false;
                strErrorMessage = "La factura '" + facturaFolio + "' no pudo ser generada.\r\nMensaje: " + ex.Message;
                MessageBox.Show(strErrorMessage, "LansaNix FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                // The pending record here uses the prefixed "00999" type.
                Repository.GuardaEntblFEPendientes(facturaFolio, "0" + strTipoDocto.ToString(), emails, strErrorMessage);
            }

            if (bResultado)
            {
                CFDiResponse cfdiResponse = (CFDiResponse)response;

                string strFolioPrefactura = cfdiResponse.FolioPrefactura;
                string strFacturaFoliolFileName = facturaFolio;
                string strEmisorRFC = cfDi.Emisor.RFC;

                // The display result decides between a QR image and cancelling or recording as
                // pending, as in the payments flow. strErrorMessage is not set from the display
                // step here.
                var resultado = MostrarPrefactura(cfDi.TipoDeComprobantePS,
                    cfdiResponse,
                    strFolioPrefactura,
                    strFacturaFoliolFileName,
                    strEmisorRFC);

                bResultado = resultado.ProcesoExitoso;

                if (resultado.ProcesoExitoso)
                {
                    Generar_QRCodeImagen(facturaFolio);
                    strRespuestaXML = resultado.XmlResponse;
                }
                else
                {
                    //Se cancela la factura solo si no se calló la comunicación con el Servicio Web.
                    if (string.IsNullOrEmpty(resultado.ErrorMessage))
                        CancelaFactura(facturaFolio, "0" + strTipoDocto.ToString().Replace("4", "2"));
                    else
                        Repository.GuardaEntblFEPendientes(facturaFolio, "0" + strTipoDocto.ToString(), emails, resultado.ErrorMessage);
                }
            }
            else
            {
                if (response is ErrorResponse)
                {
                    var error = response as ErrorResponse;
                    MessageBox.Show("La factura '" + facturaFolio + "' no pudo ser generada.\r\n" +
                                    "ErrorID: " + error.ErrorID + "\r\n" +
                                    "Mensaje: " + error.Mensaje,
                        "LansaNix FE (DLL)",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk);

                    // Like the payments variant, this XML starts at EI.
                    strRespuestaXML = "<EI><INVOICES><INVOICE FolioInterno=\"" + facturaFolio + "\" TipoDeComprobante=\"" + strTipoDocto + "\" status=\"-1\" folio_fiscal=\"\" serie_fiscal=\"\" error_message=\"Error al comunicarse con el Broker.\" sello=\"\" anoAprobacion=\"\" noAprobacion=\"\" noCertificado=\"\" cadenaOriginal=\"\" /></INVOICES></EI>";
                    strErrorMessage = "La factura '" + facturaFolio + "' no pudo ser generada.\r\n" +
                                      "ErrorID: " + error.ErrorID + "\r\n" +
                                      "Mensaje: " + error.Mensaje;

                    // Stored as pending with the same type text as the exception path.
                    Repository.GuardaEntblFEPendientes(facturaFolio, "0" + strTipoDocto.ToString(), emails, strErrorMessage);
                }
            }

            return bResultado;
        }

        #endregion CFDI INE

        #region Facturas de traslado

        /// <summary>
        /// Transfer flow that follows the sales one, including the anticipo reset. Its request
        /// comes from GeneraTraslados_PACIFIC with the cartaPorte flag and the payment method and
        /// account.
        /// </summary>
        public bool GenerarTraslados(string strFacturaFolio, byte strTipoDocto, string strEmails, byte bOrigenDatos, string metodoPago, string cuentaPago, bool cartaPorte)
        {
            CFDiRequestV4 cfDi = GeneraTraslados_PACIFIC(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, metodoPago, cuentaPago, cartaPorte);
            // A null request is stored as pending with an empty message, and the method returns
            // false without loading credentials.
            if (cfDi == null)
            {
                Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, string.Empty);
                return false;
            }

            bool bResultado = false;

            string strUserAsigPac = "";
            string strPasswordAsigPac = "";
            Utils util = new Utils();

            try
            {
                KeyValuePair<string, string> credenciales = CacheFacturacion.CredencialesFactura(
                    this.Repository.ConnectionString,
                    this.Repository.Provider.CreateConnection() is System.Data.OleDb.OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc"
                    );
                strUserAsigPac = credenciales.Key;
                strPasswordAsigPac = credenciales.Value;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message,
                    "LansaNix FE (DLL)",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
                return false;
            }

            OperationResult response = new OperationResult();

            try
            {
                var cfdiEngine = new LansaNix.Framework.CFDi.Engine.CFDi();

                // Sent through the same GenerarPrefacturaV4 call as the invoice flows.
                bResultado = cfdiEngine.GenerarPrefacturaV4(cfDi, strUserAsigPac, strPasswordAsigPac, out response);
            }
            catch (Exception ex)
            {
                bResultado = false;
                strErrorMessage = "La factura '" + strFacturaFolio + "' no pudo ser generada.\r\nMensaje: " + ex.Message;
                MessageBox.Show(strErrorMessage, "LansaNix FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, strErrorMessage);
            }

            if (bResultado)
            {
                CFDiResponse cfdiResponse = (CFDiResponse)response;

                string strFolioPrefactura = cfdiResponse.FolioPrefactura;
                string strFacturaFoliolFileName = strFacturaFolio;
                string strEmisorRFC = cfDi.Emisor.RFC;

                var resultado = MostrarPrefactura(cfDi.TipoDeComprobantePS,
                    cfdiResponse,
                    strFolioPrefactura,
                    strFacturaFoliolFileName,
                    strEmisorRFC);

                // The display step's outcome becomes the return value before the branches below
                // act on it.
                bResultado = resultado.ProcesoExitoso;

                if (resultado.ProcesoExitoso)
                {
                    Generar_QRCodeImagen(strFacturaFolio);
                    strRespuestaXML = resultado.XmlResponse;

                    // The same reset as in the sales flow. It runs only when the flag is true and
                    // the display step succeeded.
                    if (boolGenerarCFDIAnticipo)
                    {
                        strAnticipos_UUID = "";
                        decAnticipos_MontoFactura = 0;
                    }
                }
                else
                {
                    strRespuestaXML = resultado.XmlResponse;
                    // Kept for the caller before choosing between cancelling and recording as
                    // pending.
                    strErrorMessage = resultado.ErrorMessage;
                    //Se cancela la factura solo si no se calló la comunicación con el Servicio Web.
                    if (string.IsNullOrEmpty(resultado.ErrorMessage))
                        CancelaFactura(strFacturaFolio, "0" + strTipoDocto.ToString().Replace("4", "2"));
                    else
                        Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, resultado.ErrorMessage);
                }
            }
            else
            {
                if (response is ErrorResponse)
                {
                    var error = response as ErrorResponse;
                    MessageBox.Show("La factura '" + strFacturaFolio + "' no pudo ser generada.\r\n" +
                                    "ErrorID: " + error.ErrorID + "\r\n" +
                                    "Mensaje: " + error.Mensaje,
                        "LansaNix FE (DLL)",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk);

                    // Same error document as in the sales flow, with the unprefixed byte as the
                    // type and status -1.
                    strRespuestaXML = "<EI><INVOICES><INVOICE FolioInterno=\"" + strFacturaFolio + "\" TipoDeComprobante=\"" + strTipoDocto + "\" status=\"-1\" folio_fiscal=\"\" serie_fiscal=\"\" error_message=\"Error al comunicarse con el Broker.\" sello=\"\" anoAprobacion=\"\" noAprobacion=\"\" noCertificado=\"\" cadenaOriginal=\"\" /></INVOICES></EI>";
                    strErrorMessage = "La factura '" + strFacturaFolio + "' no pudo ser generada.\r\n" +
                                      "ErrorID: " + error.ErrorID + "\r\n" +
                                      "Mensaje: " + error.Mensaje;

                    Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, strErrorMessage);
                }
            }

            // False on every failure path, including a failed display step, an ErrorResponse or an
            // exception; true only when MostrarPrefactura reports success.
            return bResultado;

        }
        
        #endregion Facturas de traslado

    }
}
