/*
 * Creates electronic tax documents (invoices and payroll receipts) from an original string that
 * the engine has already prepared. It shows a PDF preview, signs the string with RSA and SHA-256
 * using the certificate, key and protected password looked up for the current connection, and
 * sends the signed request to the broker through CFDi.GenerarFactura. It then stores the stamped
 * XML and shows the printable version. Derived classes implement Generar and GenerarNomina and
 * pass the engine's CFDiResponse to MostrarPrefactura or MostrarPrerecibo. Both of those share
 * GenerarSello256 and the single repository built in the constructor. The class also cancels
 * stamped documents by UUID and writes a QR image for a folio.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LansaNix.Framework.CFDi.Engine;
using LorroRo.Models;
using LorroRo;
using PS_Factura_Common.Crypto;

namespace LorroRo
{
    public abstract partial class CFDiBuilder : ICFDiBuilder
    {
        /// <summary>
        /// Path of the last temporary PDF written for a preview; MostrarPrefactura and
        /// MostrarFactura each overwrite it, so it only ever names the newest file.
        /// </summary>
        string _strReportFileName = string.Empty;
        readonly IRepository _repository;

        /// <summary>
        /// One Repository built from both connection strings serves every query, update and cache
        /// lookup here; derived classes reach it through the Repository property.
        /// </summary>
        protected CFDiBuilder(string connectionStringDSN, string connectionStringAsistencia)
        {
            _repository = new Repository(connectionStringDSN, connectionStringAsistencia);
            _strReportFileName = string.Empty;
        }

        /// <summary>
        /// Implemented by derived classes to build a sales document for a folio; the shown helpers
        /// are what such an implementation calls to preview, seal and stamp it.
        /// </summary>
        public abstract bool Generar(string strFacturaFolio,  byte strTipoDocto, string strEmails, bool bRevisaFacturasPendientes, bool bDescuentoDesglosado, byte bOrigenDatos, string metodoPago, string cuentaPago, bool imprimirNotasVenta);

        /// <summary>
        /// Implemented by derived classes to build a payroll receipt for one person and period,
        /// typically ending in MostrarPrerecibo.
        /// </summary>
        public abstract bool GenerarNomina(string strPersona, string strPeriodo, string strEmails);

        protected IRepository Repository { get { return _repository; } }
        /// <summary>
        /// Looks for FactIdeaDll.ini beside the executable. Each line is upper-cased, stripped of
        /// spaces and split on '=', so "tipo_cambio = 17.50" becomes key TIPO_CAMBIO and value
        /// "17.50", which returns 17.50. Only the first matching line counts, and Convert.ToDecimal
        /// parses it with the current culture. An empty value after '=' throws FormatException. A
        /// missing file or missing key returns the argument unchanged.
        /// </summary>
        protected decimal TomarTipoDeCambioDeArchivoIni(decimal tipoDeCambio)
        {
            var strPathName = Application.StartupPath + "\\FactIdeaDll.ini";
            if (System.IO.File.Exists(strPathName))
            {
                using (var sr = new StreamReader(strPathName))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        var arrLine = line.ToUpper().Replace(" ", "").Split('=');
                        if (arrLine[0].Equals("TIPO_CAMBIO")) return (Convert.ToDecimal(arrLine[1]));
                    }
                }
            }
            return tipoDeCambio;
        }

        /// <summary>
        /// Counts header rows in tblEncCargosAbonos for this folio whose concept has CFDI_PAGO = 2;
        /// any match makes the result true. A null folio is treated as empty, and quotes are
        /// doubled before the folio is placed in the literal.
        /// </summary>
        protected bool RevisarSiEsFolioAnticipo(string folio)
        {
            bool bRegresa = Repository.ExecuteScalar<int>("SELECT COUNT(*) " +
                                                                         "FROM tblEncCargosAbonos AS CA " +
                                                                         "INNER JOIN tblConceptos AS CO ON CA.CON_CEP = CO.COD_CON " +
                                                                         "WHERE CA.FOL_DOC = '" + (folio ?? "").Replace("'", "''") + "' AND CO.CFDI_PAGO = 2;") > 0;
            return bRegresa;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, e.g. "AB'C"
        /// becomes "AB''C". Null stays null, which string concatenation then turns into an empty
        /// literal.
        /// </summary>
        private static string EscaparSql(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        #region Metodos Generar Factura

        /// <summary>
        /// Genera el sello a partir de la cadena original, esto para la generación de la factura electrónica
        /// </summary>
        /// <param name="cadena_original"></param>
        /// <param name="strCertificadoB64"></param>
        /// <param name="strLlavePrivadaB64"></param>
        /// <param name="llaveArchivoKey"></param>
        /// <returns></returns>
        private string GenerarSello256(string cadena_original, string strCertificadoB64, string strLlavePrivadaB64, string llaveArchivoKey)
        {
            string sello;
            const string algoritmo = "SHA256";

            // The certificate and the PKCS#8 private key both arrive base64-encoded from the CSD
            // cache, so a malformed string throws FormatException before any signing starts.
            byte[] binCertificado = Convert.FromBase64String(strCertificadoB64);
            byte[] binLlavePrivada = Convert.FromBase64String(strLlavePrivadaB64);

            var keyfile = Convert.FromBase64String(llaveArchivoKey);

            var password =
                Encoding.UTF8.GetString(new PS_Factura_Common.Crypto.Utils().Decrypt(keyfile));
            // The certificate is built from its DER bytes; an unreadable blob throws from this
            // constructor and reaches the caller, which reports it as a sealing failure.
            X509Certificate2 certBuilder = new X509Certificate2(binCertificado);

            if (certBuilder != null)
            {

                // The password that opens the private key is derived from the protected key-file
                // string by ProcessPassword, not taken from the UTF-8 text decoded just above.
                var passwordDesencriptado = new PS_Factura_Common.Crypto.Utils().ProcessPassword(llaveArchivoKey, true, true);

                // PKCS8 receives the password and the encrypted key bytes; DERPkcs8 then yields
                // the usable key, or null when it cannot produce one.
                var p8 = new PKCS8();
                // Decript key
                p8.SetParams(passwordDesencriptado, binLlavePrivada);

                // The private key is decoded from the DER PKCS#8 bytes. The cast below expects it
                // to be an RSACryptoServiceProvider.
                var key = p8.DERPkcs8();

                // A null key means the private key could not be opened, which is reported as "no
                // private key loaded" rather than as a password error.
                if (key != null)
                {
                    RSACryptoServiceProvider rsaCryptoServiceProvider = (RSACryptoServiceProvider)key;
                    try
                    {
                        UTF8Encoding encoding = new UTF8Encoding();
                        // The seal covers exactly the UTF-8 bytes of the original string, so any
                        // change to its characters or whitespace after this point makes the seal
                        // stop matching what the broker receives.
                        byte[] encodedCadenaOrigen = encoding.GetBytes(cadena_original);
                        try
                        {
                            // SignData hashes the bytes with SHA-256 (the OID looked up from the
                            // name) and signs the hash with PKCS#1 v1.5 padding. The base64 of
                            // that signature is the seal placed in the request.
                            var firmaBin = rsaCryptoServiceProvider.SignData(encodedCadenaOrigen, CryptoConfig.MapNameToOID(algoritmo));

                            sello = Convert.ToBase64String(firmaBin);
                        }
                        catch (CryptographicException e)
                        {
                            // Signing errors are rewrapped as a plain Exception with a fixed
                            // prefix; both callers catch Exception and show this message.
                            throw new Exception("Error interno al sellar la cadena. " + e.Message);
                        }
                    }
                    finally
                    {
                        // Turning off persistence before Clear keeps the imported key out of the
                        // key container once signing ends, whether or not it succeeded.
                        rsaCryptoServiceProvider.PersistKeyInCsp = false;
                        if (rsaCryptoServiceProvider != null)
                        {
                            rsaCryptoServiceProvider.Clear();

                        }
                    }
                }
                else
                {
                    throw new Exception("No se ha cargado una llave privada al certificado.");
                }
            }
            else
            {
                throw new Exception("No se ha cargado un certificado.");
            }

            return sello;

        }

        /// <summary>
        /// Shortcut that always shows the preview dialog first, so stamping depends on the user's
        /// choice in that window.
        /// </summary>
        protected CFDiBuilderResponse MostrarPrefactura(TipoComprobante tipoComp, CFDiResponse CFDiRes, string comprobanteId, string folioFactura, string rfcEmisor)
        {
            return MostrarPrefactura(tipoComp, CFDiRes, comprobanteId, folioFactura, rfcEmisor, false);
        }

        /// <summary>
        /// Writes the unstamped PDF to a temporary file and, unless autoTimbrar is set, waits on a
        /// modal preview. If stamping proceeds, it seals the original string, sends it to the
        /// broker, saves the stamped XML, removes the pending record and shows the stamped PDF.
        /// Every failure path sets ProcesoExitoso to false and shows a message box.
        /// </summary>
        protected CFDiBuilderResponse MostrarPrefactura(TipoComprobante tipoComp, CFDiResponse CFDiRes, string comprobanteId, string folioFactura, string rfcEmisor, bool autoTimbrar)
        {
            #region Declaraciones
            // General parameters are read up front because FacturaElectronicaFolioNumero later
            // decides how the folio is sent.
            ParametrosGenerales paramsGrls = _repository.GetEmpresaParametrosGenerales();

            string cadenaOriginal = CFDiRes.CadenaOriginal;
            string folioPrefactura = CFDiRes.FolioPrefactura;
            TipoEmisor tipoEmiteFactura = CFDiRes.TipoDeEmisor;
            Byte[] documento = CFDiRes.Documento;
            #endregion Declaraciones
            CFDiBuilderResponse CFDiBuilRes = new CFDiBuilderResponse();
            // GetTempFileName creates an empty .tmp file and returns an absolute path, so
            // Path.Combine returns that temp path with its extension changed to .pdf.
            _strReportFileName = Path.Combine(
                Application.StartupPath,
                Path.ChangeExtension(Path.GetTempFileName(), "pdf"));

            File.WriteAllBytes(_strReportFileName, documento);

            frmPreviewRPT frmVisorFact = new frmPreviewRPT(_strReportFileName);
            // The cancel button is offered for every document type except Nómina.
            frmVisorFact.boolShowCancelBttn = true;
            if (tipoComp.Equals(TipoComprobante.Nómina))
                frmVisorFact.boolShowCancelBttn = false;

            if (!autoTimbrar)
                frmVisorFact.ShowDialog();

            // The preview form's flag tells whether the user chose to continue; when autoTimbrar
            // is set the dialog never opened, so the next lines force the flag to true.
            var boolMuestraPreview = frmVisorFact.boolReturnPreviewWindow;

            if (autoTimbrar)
                boolMuestraPreview = true;

            if (boolMuestraPreview)
            {
                Cursor.Current = Cursors.WaitCursor;
                // CSD data is cached per connection string and provider name. The provider is
                // decided by whether the factory creates an OleDbConnection, and anything else is
                // treated as Odbc. A missing dictionary key throws KeyNotFoundException here,
                // outside any try block.
                IDictionary<string, string> InfoCSD = CacheFacturacion.ObtenerInfoCSD(_repository.ConnectionString, _repository.Provider.CreateConnection() is OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc");
                var certificado = InfoCSD["Certificado"];
                var llavePrivada = InfoCSD["LlavePrivada"];
                var passwordLlavePrivada = InfoCSD["PasswordLlavePrivada"];

                CFDi CFDi = new CFDi();
                string selloDigital = "";
                try
                {
                    // Any exception from sealing, whatever its cause, produces the same
                    // error_message "Error en Certificado Vencido." and ErrorID CFDI-9999, and the
                    // method returns before contacting the broker.
                    selloDigital = GenerarSello256(cadenaOriginal, certificado, llavePrivada, passwordLlavePrivada);
                }
                catch (Exception ex)
                {
                    CFDiBuilRes.ProcesoExitoso = false;
                    // Failures return this fixed EI/INVOICES/INVOICE shape with status="-1" and
                    // empty fiscal fields, with the internal folio and document type filled in.
                    CFDiBuilRes.XmlResponse = "<EI><INVOICES><INVOICE FolioInterno=\"" + folioFactura + "\" TipoDeComprobante=\"" + tipoComp + "\" status=\"-1\" folio_fiscal=\"\" serie_fiscal=\"\" error_message=\"Error en Certificado Vencido.\" sello=\"\" anoAprobacion=\"\" noAprobacion=\"\" noCertificado=\"\" cadenaOriginal=\"\" /></INVOICES></EI>";
                    CFDiBuilRes.ErrorMessage = "La factura '" + folioFactura + "' no pudo ser generada.\r\nErrorID: CFDI-9999\r\nMensaje: " + ex.Message;
                    MessageBox.Show(CFDiBuilRes.ErrorMessage, "Sistemas Andinos FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    CFDiBuilRes.ProcesoExitoso = false;
                    return CFDiBuilRes;
                }
                CFDiTimbradoRequest CFDITRequest = new CFDiTimbradoRequest();
                CFDITRequest.CadenaOriginal = cadenaOriginal;
                CFDITRequest.CertificadoDigital = certificado;
                CFDITRequest.ComprobanteId = comprobanteId;

                // With FacturaElectronicaFolioNumero equal to 0 the folio is sent unchanged; any
                // other value sends only what ObtieneParteNumericaEnFolio extracts from it.
                if (paramsGrls.FacturaElectronicaFolioNumero == 0) //Si el broker no maneja el tipo texto se envía el folio numérico
                    CFDITRequest.FolioFactura = folioFactura;
                else
                    CFDITRequest.FolioFactura = Utils.ObtieneParteNumericaEnFolio(folioFactura);

                CFDITRequest.RfcEmisor = rfcEmisor;
                CFDITRequest.SelloDigital = selloDigital;

                // ProcesoExitoso starts false, so any path that does not reach the success branch
                // reports failure.
                bool exito = false;
                CFDiBuilRes.ProcesoExitoso = exito;
                try
                {
                    // Broker credentials come from the same cache, keyed the same way as the CSD
                    // data.
                    var userPass = CacheFacturacion.CredencialesFactura(_repository.ConnectionString, _repository.Provider.CreateConnection() is OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc");
                    string usuario = userPass.Key;
                    string password = userPass.Value;
                    OperationResult result = new OperationResult();
                    // On success the out result is a CFDiTimbradoResponse whose Factura holds the
                    // stamped XML and whose VersionImpresa holds the printable bytes.
                    exito = CFDi.GenerarFactura(CFDITRequest, usuario, password, out result);

                    if (exito)
                    {
                        // The stamped XML is stored before the pending record is removed. If
                        // storing throws, the outer catch runs instead, the pending record stays
                        // and the user is told it was kept in pending.
                        _repository.GuardaEnTblFacturaElectronicaDesdeBroker(((CFDiTimbradoResponse)result).Factura.OuterXml, cadenaOriginal, tipoComp, folioFactura);
                        // Si la factura electrónica es guardada correctamente, Se elimina la factura de pendientes.
                        try
                        {
                            // A failure to delete the pending record is only shown; the document
                            // still counts as stamped.
                            _repository.EliminarFacturaPendiente(folioFactura);
                        }
                        catch (Exception exc)
                        {
                            MessageBox.Show(exc.Message);
                        }

                        // The stamped PDF is shown modally, so the response is filled in only
                        // after the user closes that window.
                        MostrarFactura(tipoComp, (CFDiTimbradoResponse)result);
                        CFDiBuilRes.XmlResponse = ((CFDiTimbradoResponse)result).Factura.OuterXml;
                        CFDiBuilRes.ErrorMessage = "";
                        CFDiBuilRes.ProcesoExitoso = true;
                    }
                    else
                    {
                        // Only an ErrorResponse, matched by type name, fills in the error fields.
                        // A failed call that returns another result type leaves XmlResponse and
                        // ErrorMessage as constructed, with ProcesoExitoso still false.
                        if (result.GetType().Name == "ErrorResponse")
                        {
                            MessageBox.Show("La factura no pudo ser generada.\r\nErrorID: " + ((ErrorResponse)result).ErrorID + "\r\nMensaje: " + ((ErrorResponse)result).Mensaje, "Sistemas Andinos FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            CFDiBuilRes.XmlResponse = "<EI><INVOICES><INVOICE FolioInterno=\"" + folioFactura + "\" TipoDeComprobante=\"" + tipoComp + "\" status=\"-1\" folio_fiscal=\"\" serie_fiscal=\"\" error_message=\"Error al comunicarse con el Broker.\" sello=\"\" anoAprobacion=\"\" noAprobacion=\"\" noCertificado=\"\" cadenaOriginal=\"\" /></INVOICES></EI>";
                            CFDiBuilRes.ErrorMessage = "La factura '" + folioFactura + "' no pudo ser generada.\r\nErrorID: " + ((ErrorResponse)result).ErrorID + "\r\nMensaje: " + ((ErrorResponse)result).Mensaje;
                            CFDiBuilRes.ProcesoExitoso = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the credential lookup, the broker call or the save ends
                    // here, and ex.Source is put into the error message in place of a broker
                    // ErrorID.
                    MessageBox.Show(ex.Message, "Sistemas Andinos FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    MessageBox.Show("La información de la factura fue guardada en pendientes.", "Sistemas Andinos FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    CFDiBuilRes.XmlResponse = "<EI><INVOICES><INVOICE FolioInterno=\"" + folioFactura + "\" TipoDeComprobante=\"" + tipoComp + "\" status=\"-1\" folio_fiscal=\"\" serie_fiscal=\"\" error_message=\"Error al comunicarse con el Broker.\" sello=\"\" anoAprobacion=\"\" noAprobacion=\"\" noCertificado=\"\" cadenaOriginal=\"\" /></INVOICES></EI>"; ;
                    CFDiBuilRes.ErrorMessage = "La factura '" + folioFactura + "' no pudo ser generada.\r\nErrorSource: " + ex.Source + "\r\nMensaje: " + ex.Message;
                    CFDiBuilRes.ProcesoExitoso = false;
                }
                Cursor.Current = Cursors.Default;
            }
            return CFDiBuilRes;
        }

        /// <summary>
        /// Payroll counterpart of MostrarPrefactura. It shows no preview and always seals and
        /// stamps, and on success it updates tblRecibosEnc for the person and period instead of the
        /// invoice tables. The TipoDeComprobante attribute in its failure XML is left empty.
        /// </summary>
        protected CFDiBuilderResponse MostrarPrerecibo(string IDPersona, string periodo, CFDiResponse CFDiRes, string comprobanteId, string folioFactura, string rfcEmisor)
        {
            #region Declaraciones
            string cadenaOriginal = CFDiRes.CadenaOriginal;
            string folioPrefactura = CFDiRes.FolioPrefactura;
            TipoEmisor tipoEmiteFactura = CFDiRes.TipoDeEmisor;
            Byte[] documento = CFDiRes.Documento;

            #endregion Declaraciones
            CFDiBuilderResponse CFDiBuilRes = new CFDiBuilderResponse();
            ParametrosGenerales paramsGrls = _repository.GetEmpresaParametrosGenerales();

            // Fixed to true, so the stamping block below runs on every call.
            bool boolMuestraPreview = true;

            if (boolMuestraPreview)
            {
                Cursor.Current = Cursors.WaitCursor;
                IDictionary<string, string> InfoCSD = CacheFacturacion.ObtenerInfoCSD(this.Repository.ConnectionString, this.Repository.Provider.CreateConnection() is OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc");
                var certificado = InfoCSD["Certificado"];
                var llavePrivada = InfoCSD["LlavePrivada"];
                var passwordLlavePrivada = InfoCSD["PasswordLlavePrivada"];

                CFDi CFDi = new CFDi();
                string selloDigital = "";
                try
                {
                    // Sealing failures are reported with the same fixed certificate message and
                    // CFDI-9999 ErrorID as for invoices, and nothing is written to tblRecibosEnc.
                    selloDigital = GenerarSello256(cadenaOriginal, certificado, llavePrivada, passwordLlavePrivada);
                }
                catch (Exception ex)
                {
                    CFDiBuilRes.ProcesoExitoso = false;
                    CFDiBuilRes.XmlResponse = "<EI><INVOICES><INVOICE FolioInterno=\"" + folioFactura + "\" TipoDeComprobante=\"" +
                                             "\" status=\"-1\" folio_fiscal=\"\" serie_fiscal=\"\" error_message=\"Error en Certificado Vencido.\" " +
                                             "sello=\"\" anoAprobacion=\"\" noAprobacion=\"\" noCertificado=\"\" cadenaOriginal=\"\" /></INVOICES></EI>";
                    CFDiBuilRes.ErrorMessage = "La factura '" + folioFactura + "' no pudo ser generada.\r\nErrorID: CFDI-9999\r\nMensaje: " + ex.Message;
                    MessageBox.Show(CFDiBuilRes.ErrorMessage, "Sistemas Andinos FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                    return CFDiBuilRes;
                }
                CFDiTimbradoRequest CFDITRequest = new CFDiTimbradoRequest();
                CFDITRequest.CadenaOriginal = cadenaOriginal;
                CFDITRequest.CertificadoDigital = certificado;
                CFDITRequest.ComprobanteId = comprobanteId;

                if (paramsGrls.FacturaElectronicaFolioNumero == 0) //Si el broker no maneja el tipo texto se envía el folio numérico
                    CFDITRequest.FolioFactura = folioFactura;
                else
                    CFDITRequest.FolioFactura = Utils.ObtieneParteNumericaEnFolio(folioFactura);

                CFDITRequest.RfcEmisor = rfcEmisor;
                CFDITRequest.SelloDigital = selloDigital;

                bool exito = false;
                CFDiBuilRes.ProcesoExitoso = exito;
                try
                {                    
                    var userPass = CacheFacturacion.CredencialesFactura(this.Repository.ConnectionString, this.Repository.Provider.CreateConnection() is OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc");
                    string usuario = userPass.Key;
                    string password = userPass.Value;
                    OperationResult result = new OperationResult();
                    exito = CFDi.GenerarFactura(CFDITRequest, usuario, password, out result);
                    // Unlike the invoice path, the broker's result is copied to ProcesoExitoso
                    // right away, before the success or error branch runs.
                    CFDiBuilRes.ProcesoExitoso = exito;
                    if (exito)
                    {
                        // The whole stamped response, together with the person and period, is
                        // handed to the repository, which updates the receipt row.
                        this.Repository.ActualizaEnTblRecibosEncDesdeBroker((CFDiTimbradoResponse)result, cadenaOriginal, IDPersona, periodo, folioFactura);
                        
                        CFDiBuilRes.XmlResponse = ((CFDiTimbradoResponse)result).Factura.OuterXml;
                        CFDiBuilRes.ErrorMessage = "";
                    }
                    else
                    {
                        if (result.GetType().Name == "ErrorResponse")
                        {
                            MessageBox.Show("La factura no pudo ser generada.\r\nErrorID: " + ((ErrorResponse)result).ErrorID + "\r\nMensaje: " + ((ErrorResponse)result).Mensaje, "Sistemas Andinos FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            CFDiBuilRes.XmlResponse = "<EI><INVOICES><INVOICE FolioInterno=\"" + folioFactura + "\" TipoDeComprobante=\"" +
                                                     "\" status=\"-1\" folio_fiscal=\"\" serie_fiscal=\"\" error_message=\"Error al comunicarse con el Broker.\" sello=\"\" anoAprobacion=\"\"" +
                                                     " noAprobacion=\"\" noCertificado=\"\" cadenaOriginal=\"\" /></INVOICES></EI>";
                            CFDiBuilRes.ErrorMessage = "La factura '" + folioFactura + "' no pudo ser generada.\r\nErrorID: " + ((ErrorResponse)result).ErrorID + "\r\nMensaje: " + ((ErrorResponse)result).Mensaje;
                            CFDiBuilRes.ProcesoExitoso = false;

                            // A non-numeric period leaves periodoNumero at 0, so the update then
                            // targets ID_PERIODO = 0; "15" would target period 15.
                            long periodoNumero;
                            long.TryParse(periodo, out periodoNumero);
                            // Quotes are removed from the error message rather than doubled, while
                            // IDPersona is escaped. The statement runs against the assistance
                            // connection, not the main one.
                            string queryMensaje = "UPDATE tblRecibosEnc SET MENSAJE='" + CFDiBuilRes.ErrorMessage.Replace("'", "") + "' WHERE ID_PERSONA = '" + EscaparSql(IDPersona) + "' AND ID_PERIODO = " + periodoNumero;
                            try
                            {
                                _repository.ExecuteNonQery(queryMensaje, PSDataSources.ConexionAsistencia);
                            }
                            catch (Exception exc)
                            {
                                MessageBox.Show(exc.Message);
                                // If saving the message fails, the already-filled failure response
                                // is returned at once.
                                return CFDiBuilRes;
                            }
                        }
                    }
                }             
                catch (Exception ex)
                {
                    // Any exception from the credential lookup, the broker call or the receipt
                    // update ends here with two message boxes and a failure response carrying
                    // ex.Source.
                    MessageBox.Show(ex.Message, "Sistemas Andinos FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    MessageBox.Show("La información de la factura fue guardada en pendientes.", "Sistemas Andinos FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    CFDiBuilRes.XmlResponse = "<EI><INVOICES><INVOICE FolioInterno=\"" + folioFactura + "\" TipoDeComprobante=\"" + "\" status=\"-1\" folio_fiscal=\"\" serie_fiscal=\"\" error_message=\"Error al comunicarse con el Broker.\" sello=\"\" anoAprobacion=\"\" noAprobacion=\"\" noCertificado=\"\" cadenaOriginal=\"\" /></INVOICES></EI>"; ;
                    CFDiBuilRes.ErrorMessage = "La factura '" + folioFactura + "' no pudo ser generada.\r\nErrorSource: " + ex.Source + "\r\nMensaje: " + ex.Message;
                    CFDiBuilRes.ProcesoExitoso = false;
                }
                Cursor.Current = Cursors.Default;
            }
            return CFDiBuilRes;
        }
        /// <summary>
        /// Writes the stamped PDF bytes to a new temporary .pdf path, stores that path in
        /// _strReportFileName and shows it modally. The cursor is reset first, so it does not stay
        /// busy while the viewer is open.
        /// </summary>
        protected void MostrarFactura(TipoComprobante tipoComp, CFDiTimbradoResponse CFDiTim)
        {
            XmlElement documentoTimbrado = CFDiTim.Factura;
            Byte[] documento = CFDiTim.VersionImpresa;

            _strReportFileName = Path.Combine(
                Application.StartupPath,
                Path.ChangeExtension(Path.GetTempFileName(), "pdf"));

            File.WriteAllBytes(_strReportFileName, documento);

            frmPreviewRPT frmVisorFact = new frmPreviewRPT(_strReportFileName);
            Cursor.Current = Cursors.Default;
            frmVisorFact.ShowDialog();
        }

        protected void Generar_QRCodeImagen(string strFacturaFolio)
        {
            // The folio is escaped once here, so every query below embeds the escaped value.
            strFacturaFolio = EscaparSql(strFacturaFolio);
            string empresa = "";
            string strRfc_cliente = "";
            string strRfc_empresa = "";
            string datoTotal = "";
            string uuid = "";
            string codCliente = "";

            var pathName = System.IO.Path.Combine(Application.StartupPath, @"\FE_Imagen.jpg");
            // The image always goes to FE_Imagen.jpg in the startup folder. Deleting it first
            // (File.Delete does not throw for a missing file) means incomplete data leaves no old
            // image behind.
            pathName = Application.StartupPath + @"\FE_Imagen.jpg";
            File.Delete(pathName);

            empresa = _repository.ExecuteScalar<string>("SELECT COD_EMPRESA FROM tblFacturasEnc WHERE FOLIO_FAC = '" + strFacturaFolio + "'");
            string consulta = _repository.ExecuteScalar<string>("SELECT COUNT(*) FROM tblFacturasEnc WHERE FOLIO_FAC = '" + strFacturaFolio + "';");
            // COUNT(*) is compared as the string "1", so the invoice tables are used only when
            // exactly one header row has this folio; zero or duplicate rows fall through to the
            // payment and return lookups.
            if (consulta == "1")
            {
                // An invoice header with an empty company code is treated as company "1", and its
                // amount and client are read from tblEncCargosAbonos by FOL_GRL instead.
                if (empresa != "")
                {
                    datoTotal = _repository.ExecuteScalar<string>("SELECT TOT_DOC FROM tblFacturasEnc WHERE FOLIO_FAC = '" + strFacturaFolio + "'");
                    codCliente = _repository.ExecuteScalar<string>("SELECT COD_CLI FROM tblFacturasEnc WHERE FOLIO_FAC = '" + strFacturaFolio + "'");
                }
                else
                {
                    empresa = "1";
                    datoTotal = _repository.ExecuteScalar<string>("SELECT IMP_DOC FROM tblEncCargosAbonos WHERE FOL_GRL = '" + strFacturaFolio + "'");
                    codCliente = _repository.ExecuteScalar<string>("SELECT COD_CLI FROM tblEncCargosAbonos WHERE FOL_GRL = '" + strFacturaFolio + "'");
                }
            }
            else
            {
                // For a payment document the QR total is the sum of IMP_DOC over the payment's
                // detail rows that reference sale notes listed in tblNotasPorFactura.
                var consulta1 = _repository.ExecuteScalar<string>("SELECT COUNT(*) FROM tblEncCargosAbonos WHERE FOL_DOC = '" + strFacturaFolio + "';");
                if (consulta1 == "1")
                {
                    empresa = "1";
                    datoTotal = _repository.ExecuteScalar<string>(@"SELECT SUM(IMP_DOC) AS IMP_PAGADO FROM tblNotasPorFactura JOIN tblRenCargosAbonos ON tblNotasPorFactura.FOLIO_NV = tblRenCargosAbonos.FOL_REF WHERE tblRenCargosAbonos.FOL_DOC = '" + strFacturaFolio + "';");
                    codCliente = _repository.ExecuteScalar<string>("SELECT COD_CLI FROM tblEncCargosAbonos WHERE FOL_DOC = '" + strFacturaFolio + "'");
                }
                else
                {
                    // Last lookup: a return document, whose total is TOT_DEV. If no source
                    // matches, the total stays empty and no image is generated.
                    var consulta2 = _repository.ExecuteScalar<string>("SELECT COUNT(*) FROM tblEncDevolucion WHERE FOL_DEV = '" + strFacturaFolio + "';");
                    if (consulta2 == "1")
                    {
                        empresa = "1";
                        datoTotal = _repository.ExecuteScalar<string>("SELECT TOT_DEV AS IMP_PAGADO FROM tblEncDevolucion WHERE FOL_DEV = '" + strFacturaFolio + "';");
                        codCliente = _repository.ExecuteScalar<string>("SELECT COD_CLI FROM tblEncDevolucion WHERE FOL_DEV = '" + strFacturaFolio + "'");
                    }
                }
            }

            strRfc_empresa = _repository.ExecuteScalar<string>("SELECT RFC1_EMP FROM tblEmpresa WHERE COD_EMPRESA = '" + EscaparSql(empresa) + "'");

            uuid = _repository.ExecuteScalar<string>("SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = '" + strFacturaFolio + "'");
            strRfc_cliente = _repository.ExecuteScalar<string>("SELECT RFC_CLI FROM tblCatClientes WHERE COD_CLI = '" + EscaparSql(codCliente) + "'");
            // Spaces, hyphens and underscores are stripped from both RFCs before they go into the
            // QR text.
            strRfc_empresa = strRfc_empresa.Replace(" ", "").Replace("-", "").Replace("_", "");
            strRfc_cliente = strRfc_cliente.Replace(" ", "").Replace("-", "").Replace("_", "");
            // All four values must be non-empty. With RFCs E1 and R1, total 116.00 and UUID U, the
            // encoded text is "?re=E1&rr=R1&tt=116.00&id=U".
            if (strRfc_empresa != "" && strRfc_cliente != "" && datoTotal != "" && uuid != "")
                GeneraQR(string.Format("?re={0}&rr={1}&tt={2}&id={3}", strRfc_empresa, strRfc_cliente, datoTotal, uuid), pathName);
        }

        /// <summary>
        /// Encodes the text as a QR code and saves the image to the given path, replacing the file
        /// deleted earlier.
        /// </summary>
        private void GeneraQR(string data, string path)
        {
            QRGenerator gen = new QRGenerator();
            gen.GenerateAndSaveDisk(data, path);
        }
        #endregion Metodos Generar Factura

        #region Cancela Factura
        /// <summary>
        /// Looks up the UUID stamped for this folio and type. With no UUID the method returns true
        /// without contacting the broker. Otherwise it cancels in one of two modes chosen by
        /// FacturaElectronicaCancelaSAT and returns true only when the broker reports no error
        /// text.
        /// </summary>
        public bool CancelaFactura(string strFacturaFolio, string strTipoDocto)
        {

            bool exito = false;

            ParametrosGenerales paramsGrls = _repository.GetEmpresaParametrosGenerales();
            string usuario = "";
            string password = "";
            string emisorRFC = "";
            string emisorRFC2 = "";
            string uuid = "";
            string errorCancelar = "";

            // Cancellation uses the credentials stored in the general parameters, not the cached
            // ones used for stamping.
            usuario = paramsGrls.FacturaElectronicaUsuario;
            password = paramsGrls.FacturaElectronicaPassword;
            uuid = _repository.ObtenerUUIDFactura(strFacturaFolio, strTipoDocto);
            // The issuer RFC is always read for company code '1', then stripped of spaces, hyphens
            // and underscores.
            emisorRFC = _repository.ExecuteScalar<string>("SELECT RFC1_EMP FROM tblEmpresa WHERE COD_EMPRESA = '1'");
            emisorRFC2 = emisorRFC.Replace(" ", "").Replace("-", "").Replace("_", "");
            if (string.IsNullOrEmpty(uuid))
            {
                exito = true;

            }
            else
            {
                CFDi CFDi = new CFDi();

                switch (paramsGrls.FacturaElectronicaCancelaSAT)
                {
                    case 0:
                        // With the parameter at 0, the broker's own boolean result decides success
                        // and any error text comes back through errorCancelar.
                        exito = CFDi.CancelarFactura(usuario, password, emisorRFC2, uuid, strFacturaFolio, out errorCancelar);
                        break;
                    default:
                        // Any other value sends the key bytes decoded from FacturaElectronicaLlave
                        // together with FacturaElectronicaLlavePassword along with the request.
                        var certificado = Convert.FromBase64String(paramsGrls.FacturaElectronicaLlave);
                        var llavePrivada = paramsGrls.FacturaElectronicaLlavePassword;
                        OperationResult resultCancelar = CFDi.CancelarFactura(usuario, password, emisorRFC2, uuid, strFacturaFolio, llavePrivada, certificado);
                        string InfoMensajes = string.Empty;
                        // An ErrorResponse contributes its Mensaje; otherwise each cancellation
                        // result with a non-empty MensajeError adds that text plus a newline. Two
                        // results where only one reports "X" give "X" plus a newline, which counts
                        // as failure.
                        if (resultCancelar is ErrorResponse)
                            InfoMensajes = ((ErrorResponse)resultCancelar).Mensaje;
                        else
                            foreach (CFDiCanceladoResult cResulst in ((CFDiCancelacionResponse)resultCancelar).Results)
                                if (!string.IsNullOrEmpty(cResulst.MensajeError))
                                    InfoMensajes += cResulst.MensajeError + Environment.NewLine;

                        // Success means no message was gathered; any gathered text becomes the
                        // error shown below.
                        if (InfoMensajes == string.Empty)
                            exito = true;
                        else
                            errorCancelar = InfoMensajes;
                        break;
                }

                var tipoDocTexto = "El documento no pudo ser Cancelado.";
                // Document type "01" switches the message to the invoice wording; the message box
                // appears only when cancellation failed.
                if (strTipoDocto == "01") tipoDocTexto = "La Factura no pudo ser Cancelada.";
                if (!exito)
                    MessageBox.Show("Error al Cancelar. " + tipoDocTexto + "\r\n" + errorCancelar, "Sistemas Andinos FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            return exito;
        }
        #endregion

        /// <summary>
        /// This overload, with integrarImptos and desglosarIEPS, returns false for every argument
        /// and does not call the abstract Generar.
        /// </summary>
        public bool Generar(string strFacturaFolio, byte strTipoDocto, string strEmails, bool bRevisaFacturasPendientes, bool bDescuentoDesglosado, byte bOrigenDatos, string metodoPago, string cuentaPago, bool imprimirNotasVenta, bool integrarImptos, bool desglosarIEPS)
        {
            return false;
        }
    }
}
