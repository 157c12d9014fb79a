/*
 * Exposes CFDI generation, cancellation and status queries, license activation, ticket and PDF
 * printing, and web self-invoicing calls to COM clients. Operations that take a version string
 * mostly switch on it and build a new v2, v3 or v4 builder from the two stored connection strings,
 * so no builder state survives between calls. Lookups such as RFC, UUID and parameters use
 * _repository and _paramGrales. These are set by the constructor that takes connection strings or
 * by AsignarConexiones, so an instance made with the parameterless constructor needs
 * AsignarConexiones before anything else. Web ticket calls go through FacturacionWeb, read its
 * replies with JSONParser and write their outcome into the shared public fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LansaNix.Framework.CFDi.Engine;
using PS_ArchivosTexto;
using PS_Factura_Common.Crypto;
using LorroRo.Models;
using System.ServiceModel;

namespace LorroRo
{
    /// <summary>
    /// COM-visible facade over the CFDI builders and the web self-invoicing service. Most methods
    /// report success as a bool and leave details in strErrorMessage, strRespuestaXML,
    /// strArregloTickets and iCantidadRegistros, so callers read those fields after each call.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class FacturaElectronica8
    {
        /// <summary>
        /// Built from the company and attendance connection strings. It answers the RFC, branch
        /// name, UUID and scalar-query lookups and runs the upload loop's status update.
        /// </summary>
        private IRepository _repository;
        /// <summary>
        /// Read once when the connections are set. ActivarLicencia takes the time zone label and
        /// branch code from it, and ReimpresionFE takes the invoicing user and password from it, so
        /// changed settings are seen only after AsignarConexiones runs again.
        /// </summary>
        private ParametrosGenerales _paramGrales;
        /// <summary>
        /// The raw strings are kept because each builder and FacturacionWeb instance is created per
        /// call from these two strings rather than from the repository.
        /// </summary>
        private string _connectionString;
        private string _connectionStringAsistencia;

        /// <summary>
        /// Text stored by MensajeErrorAsignar_SinInternet() when a web service call throws. Several
        /// callers then prefix it, giving "9999 No hay conexión a Internet.".
        /// </summary>
        private const string str_SIN_INTERNET = "No hay conexión a Internet.";

        private string activeDir = string.Empty;
        /// <summary>
        /// Not reset automatically: some methods clear it first, and others overwrite it only on
        /// certain paths (the v2 generation paths never touch it). A caller must therefore read it
        /// right after the call it belongs to.
        /// </summary>
        public string strErrorMessage = "";
        /// <summary>
        /// Holds the folios returned by the ticket queries. The same calls set iCantidadRegistros
        /// to its length.
        /// </summary>
        public string[] strArregloTickets = null;
        public int iCantidadRegistros = 0;

        private readonly string reportFileName = "";

        /// <summary>
        /// Filled with the builder's XML response after v3 and v4 generation, payroll, transfer and
        /// reactivation calls that return without throwing.
        /// </summary>
        public string strRespuestaXML = "";

        /// <summary>
        /// Loads the general parameters at once, so the company database is queried as soon as the
        /// object is created.
        /// </summary>
        public FacturaElectronica8(string strEmpresaDSN, string connectionStringAsistencia)
        {
            _repository = new Repository(strEmpresaDSN, connectionStringAsistencia);
            _paramGrales = _repository.GetEmpresaParametrosGenerales();

            _connectionString = strEmpresaDSN;
            _connectionStringAsistencia = connectionStringAsistencia;
        }

        /// <summary>
        /// Replaces the repository and reloads the general parameters, so later calls use the new
        /// company and attendance connections.
        /// </summary>
        public void AsignarConexiones(string conexionEmpresa, string conexionAsistencia)
        {
            // The repository and parameters are replaced before the strings. If
            // GetEmpresaParametrosGenerales throws, the strings keep their previous values while
            // _repository already points at the new connection.
            _repository = new Repository(conexionEmpresa, conexionAsistencia);
            _paramGrales = _repository.GetEmpresaParametrosGenerales();

            _connectionString = conexionEmpresa;
            _connectionStringAsistencia = conexionAsistencia;
        }

        /// <summary>
        /// COM activation needs a public parameterless constructor. An instance made this way has
        /// no repository or connections until AsignarConexiones is called.
        /// </summary>
        public FacturaElectronica8()
        {
        }

        /// <summary>
        /// Looks up the printer name under section TICKET, key PUERTO, of the INI file at sAppPath
        /// and prints one page drawn by OnPrintPage. A print failure is written only to the
        /// console, so the caller gets no sign of it.
        /// </summary>
        public void Imprimir_QRCodeImagen(string sAppPath)
        {
            var printer = PS_ArchivosTexto.ArchivosTexto.LeerArchivoINI("TICKET", "PUERTO", sAppPath);
            // "Ticket.txt" or an empty setting means no physical ticket printer is configured, so
            // nothing is printed.
            if (printer == "Ticket.txt" || printer == "") return;

            PrintDocument docToPrint = new PrintDocument();
            // The printer is chosen by the name read from the INI file. A name that matches no
            // installed printer makes Print throw, which the catch below handles.
            docToPrint.PrinterSettings.PrinterName = printer;
            docToPrint.DocumentName = "Impresion de QRCodigo";
            // Each Print call raises PrintPage once here, because OnPrintPage never sets
            // HasMorePages, which defaults to false.
            docToPrint.PrintPage += new PrintPageEventHandler(this.OnPrintPage);
            try
            {
                // StandardPrintController prints without showing the progress dialog.
                docToPrint.PrintController = new StandardPrintController();
                docToPrint.Print();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: No Printer Installed. " + ex.Message);
            }
        }

        /// <summary>
        /// Places the QR image on a slightly larger bitmap and draws that bitmap at the top-left of
        /// the page.
        /// </summary>
        private void OnPrintPage(object sender, PrintPageEventArgs ppea)
        {
            try
            {
                // The QR image is read from FE_Imagen.jpg in the application folder. Any error is
                // shown in a message box.
                Bitmap bmp = new Bitmap(Application.StartupPath + @"\FE_Imagen.jpg");
                // The canvas adds a margin of 30 horizontally and 50 vertically, and the image is
                // drawn at offset (25, 10). A 200×100 image gives a 230×150 canvas.
                Bitmap returnImage = new Bitmap(bmp.Width + 30, bmp.Height + 50);
                // Only the bottom-right pixel is painted. The rest of a new Bitmap starts as
                // transparent pixels, so the margin around the image prints blank.
                returnImage.SetPixel(returnImage.Width - 1, returnImage.Height - 1, Color.Gray);

                using (Graphics gr = Graphics.FromImage((Image)returnImage))
                {
                    gr.DrawImage((Image)bmp, 25, 10);
                }
                Graphics graphics = ppea.Graphics;
                // Drawn at (0, 0) of the page graphics, without using ppea.MarginBounds.
                graphics.DrawImage((Image)returnImage, 0, 0);

            }
            catch(Exception ex)
            {
                // A failure to load or draw the image is shown in a message box, and the page is
                // then sent with nothing drawn on it.
                MessageBox.Show(ex.Message);
            }
        }

        private string _tituloMensaje = "Facturador FE (DLL)";
        /// <summary>
        /// Shows a modal information box titled with _tituloMensaje. The call blocks until the user
        /// closes it, so methods that use it need an interactive session.
        /// </summary>
        private void MostrarMensaje(string mensaje)
        {
            MessageBox.Show(mensaje, _tituloMensaje, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Sends the serial, user name and password to the activation service together with the
        /// company RFC, branch code, branch name and Windows time zone ID. It then reports the
        /// outcome in a message box and returns the service's bool.
        /// </summary>
        [ComVisible(true)]
        public bool ActivarLicencia(string serialNumber, string userName, string password)
        {

            // These lookups run before the try block, so a repository failure here reaches the
            // caller instead of being shown as a message.
            string rfc = _repository.ObtenerRFCEmpresa();
            string zonaHoraria = TraduceZonaHoraria(_paramGrales.ZonaHoraria);
            string nombreSucursal = _repository.ObtenerNombreSucursal(_paramGrales.CodigoSucursal);

            // Stays false when the service call throws, so the method returns false after the
            // exception message is shown.
            bool resultado = false;
            OperationResult operationResult = new OperationResult();
            ActivationService activationService = new ActivationService();
            try
            {
                // The password is sent Base64-encoded. The time zone is sent as the Windows ID
                // from TraduceZonaHoraria.
                resultado = activationService.ActivarLicencia(serialNumber, userName, Utils.Base64Encode(password), rfc, _paramGrales.CodigoSucursal, nombreSucursal, TraduceZonaHoraria(_paramGrales.ZonaHoraria), out operationResult);
            }
            catch (Exception exception)
            {
                MostrarMensaje(exception.Message);
            }

            // The result type is decided by name before casting. If the call threw,
            // operationResult is still the empty base instance and no second message is shown.
            if (resultado)
                MostrarMensaje("Licencia activada." + Environment.NewLine + "No.Folios: " + ((ActivationResponse)operationResult).NumeroFolios + Environment.NewLine + "SerialID : " + ((ActivationResponse)operationResult).SerialID);
            else if (operationResult.GetType().Name == "ErrorResponse")
                MostrarMensaje("La licencia no pudo ser activada." + Environment.NewLine + "ErrorID: " + ((ErrorResponse)operationResult).ErrorID + Environment.NewLine + "Mensaje: " + ((ErrorResponse)operationResult).Mensaje);

            return resultado;
        }

        /// <summary>
        /// Maps the time zone label stored in the parameters to a Windows time zone ID. Labels must
        /// match exactly; any other text yields an empty string.
        /// </summary>
        private string TraduceZonaHoraria(string zonaHorariaMapa)
        {
            // Labels not listed below, such as "UTC(-05:00)" or a label missing an accent, keep
            // this empty default.
            string zonaHorariaReturn = string.Empty;

            // Example: "UTC(-07:00) - Arizona" gives "US Mountain Standard Time". Only eight
            // labels, from UTC-08:00 to UTC-06:00, are recognised.
            switch (zonaHorariaMapa)
            {
                case "UTC(-08:00) - Baja California":
                    zonaHorariaReturn = "Pacific Standard Time (Mexico)";
                    break;
                case "UTC(-08:00) - Hora del Pacífico (EE.UU. y Canadá)":
                    zonaHorariaReturn = "Pacific Standard Time";
                    break;
                case "UTC(-07:00) - Arizona":
                    zonaHorariaReturn = "US Mountain Standard Time";
                    break;
                case "UTC(-07:00) - Chihuahua, La Paz, Mazatlán":
                    zonaHorariaReturn = "Mountain Standard Time (Mexico)";
                    break;
                case "UTC(-07:00) - Hora de las Montañas Rocosas (EE.UU. y Canadá)":
                    zonaHorariaReturn = "Mountain Standard Time";
                    break;
                case "UTC(-06:00) - América Central":
                    zonaHorariaReturn = "Central America Standard Time";
                    break;
                case "UTC(-06:00) - Guadalajara, Ciudad de México, Monterrey":
                    zonaHorariaReturn = "Central Standard Time (Mexico)";
                    break;
                case "UTC(-06:00) - Hora central (EE.UU. y Canadá)":
                    zonaHorariaReturn = "Central Standard Time";
                    break;
            }

            return zonaHorariaReturn;
        }

        /// <summary>
        /// Returns the number of stamps available for the company RFC. It uses the invoicing
        /// credentials that CacheFacturacion holds for the current repository connection.
        /// </summary>
        [ComVisible(true)]
        public int ConsultarFolios()
        {
            // -1 means the stamp count could not be obtained: credentials were unavailable, the
            // service refused, or the call threw.
            int numeroFolios = -1;
            string userName;
            string password;

            try
            {
                // The cache lookup needs the provider name, which is inferred from the concrete
                // type of a fresh connection.
                KeyValuePair<string, string> credenciales = CacheFacturacion.CredencialesFactura(_repository.ConnectionString, _repository.Provider.CreateConnection() is OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc");
                userName = credenciales.Key;
                password = credenciales.Value;
            }
            catch (Exception)
            {
                // Failing to get credentials returns -1 silently: no message box is shown and
                // strErrorMessage keeps its previous value.
                return numeroFolios;
            }

            OperationResult operationResult = new OperationResult();
            ActivationService activationService = new ActivationService();
            try
            {
                // The company RFC is read inside the try, so a repository failure here is shown as
                // a message and -1 is returned.
                if (activationService.ConsultarFolios(userName, password, _repository.ObtenerRFCEmpresa(), out operationResult))
                {
                    // The service answers with the count as text, so it is converted here.
                    numeroFolios = Convert.ToInt32(((ActivationResponse)operationResult).NumeroFolios);
                }
                else if (operationResult.GetType().Name == "ErrorResponse")
                {
                    // On an error response only the message is stored, and the method still
                    // returns -1. On success strErrorMessage keeps whatever an earlier call left.
                    strErrorMessage = ((ErrorResponse)operationResult).Mensaje;
                }
            }
            catch (Exception ex)
            {
                // A failed conversion of the stamp count also lands here, so a non-numeric count
                // is shown as a message and -1 is returned.
                MostrarMensaje(ex.Message);
            }

            return numeroFolios;
        }

        /// <summary>
        /// Passes the Base64 certificate, the Base64 private key and the key password to the crypto
        /// utilities' ValidateCertificate and returns its result.
        /// </summary>
        [ComVisible(true)]
        public bool ValidaDatosSAT(string clave, string certificadoB64, string llaveB64) 
        {
            string messageError = string.Empty;
            bool resultado = new PS_Factura_Common.Crypto.Utils().ValidateCertificate(certificadoB64, llaveB64, clave, true, out messageError);

            // Any message from the validation is shown, even when validation succeeds.
            if (messageError != string.Empty) MostrarMensaje(messageError);

            return resultado;   
        }

        /// <summary>
        /// Returns the whole file as Base64. Every 3 bytes become 4 characters, so a 3,000-byte
        /// file gives 4,000 characters.
        /// </summary>
        [ComVisible(true)]
        public string HelperBase64Encode(string path)
        {
            return System.Convert.ToBase64String(FileIO.ReadFile(path));
        }

        /// <summary>
        /// COM overload that forwards to the 18-argument version with integrarImptos and
        /// desglosarIEPS set to false and UsoCFDIAnticipo empty. In the callee, imprimirNotasVenta
        /// moves after metodoPago and cuentaPago.
        /// </summary>
        [ComVisible(true)]
        public bool GeneraFactura(string version, string facturaFolio, byte tipoDocto, string emails, bool revisaFacturasPendientes, bool descuentoDesglosado, byte origenDatos, bool imprimirNotasVenta, string metodoPago, string cuentaPago, string Periodicidad, string DescPeriodicidad, string Meses, string DescMeses, string Año)
        {
            return GeneraFactura(version, facturaFolio, tipoDocto, emails, revisaFacturasPendientes, descuentoDesglosado, origenDatos, metodoPago, cuentaPago, imprimirNotasVenta, false, false, Periodicidad, DescPeriodicidad, Meses, DescMeses, Año, "");
        }

        /// <summary>
        /// Passes a null payment method and account and empty period, month, year and
        /// advance-payment usage values, so only the basic invoice fields reach the builder.
        /// </summary>
        public bool GeneraFactura(string version, string facturaFolio, byte tipoDocto, string emails, bool revisaFacturasPendientes, bool descuentoDesglosado, byte origenDatos, bool imprimirNotasVenta)
        {
            return GeneraFactura(version, facturaFolio, tipoDocto, emails, revisaFacturasPendientes, descuentoDesglosado, origenDatos, null, null, imprimirNotasVenta, false, false,"","","","","","");
        }

        /// <summary>
        /// Passes a null payment method and account to the COM overload, which always uses the v3
        /// builder.
        /// </summary>
        public bool GeneraTraslados(string version, string facturaFolio, byte tipoDocto, string emails, byte origenDatos, bool cartaPorte)
        {
            return GeneraTraslados(version, facturaFolio, tipoDocto, emails, origenDatos, null, null, cartaPorte);
        }

        /// <summary>
        /// Generates the invoice with the builder for the requested version. Only the v3 and v4
        /// paths catch builder exceptions and copy the builder's error and XML fields. A v2 builder
        /// exception reaches the caller, and both fields keep their previous values.
        /// </summary>
        [ComVisible(true)]
        public bool GeneraFactura(string version, string facturaFolio, byte tipoDocto, string emails, bool revisaFacturasPendientes, bool descuentoDesglosado, byte origenDatos, string metodoPago, string cuentaPago, bool imprimirNotasVenta, bool integrarImptos, bool desglosarIEPS, string Periodicidad, string DescPeriodicidad, string Meses, string DescMeses, string Año, string UsoCFDIAnticipo)
        {
            bool resultado = false;

            // An unknown version returns false without doing anything. The same applies to the
            // other version switches in this class.
            switch (version)
            {
                case "v2":
                    // The v2 builder does not receive integrarImptos, desglosarIEPS or the period
                    // and advance-payment arguments.
                    resultado = new CFDiBuilderV2(_connectionString, _connectionStringAsistencia).Generar(facturaFolio, tipoDocto, emails, revisaFacturasPendientes, descuentoDesglosado, origenDatos, metodoPago, cuentaPago, imprimirNotasVenta);
                    break;
                case "v3":
                    CFDiBuilderV3 cfdv3 = new CFDiBuilderV3(_connectionString, _connectionStringAsistencia);
                    // Builder exceptions are shown to the user and the method returns false.
                    // strErrorMessage and strRespuestaXML are then not updated.
                    try
                    {
                        resultado = cfdv3.Generar(facturaFolio, tipoDocto, emails, revisaFacturasPendientes, descuentoDesglosado, origenDatos, metodoPago, cuentaPago, imprimirNotasVenta, integrarImptos, desglosarIEPS);
                        // Copied whether Generar returned true or false, so a false result comes
                        // with the builder's reason.
                        strErrorMessage = cfdv3.strErrorMessage;
                        strRespuestaXML = cfdv3.strRespuestaXML;
                    }
                    catch (Exception ex)
                    {
                        // The message and then the stack trace appear in two separate dialogs.
                        // resultado stays false, so no advance-payment CFDI follows.
                        MessageBox.Show(ex.Message, "Facturador FE (DLL)");
                        MessageBox.Show(ex.StackTrace);
                    }

                    // The advance-payment CFDI is generated only after the main invoice succeeds,
                    // and its result becomes the return value.
                    if (resultado && cfdv3.boolGenerarCFDIAnticipo)
                    {
                        // The advance-payment CFDI uses the invoice folio the builder recorded
                        // during Generar, not facturaFolio. Its outcome replaces resultado, but
                        // strErrorMessage and strRespuestaXML still hold the main invoice's
                        // values.
                        resultado = cfdv3.GenerarAnticipo(cfdv3.strAnticipos_FolioFactura, tipoDocto, emails, true);
                    }
                    break;
                case "v4":
                    CFDiBuilderV4 cfdv4 = new CFDiBuilderV4(_connectionString, _connectionStringAsistencia);
                    try
                    {
                        // The v4 builder also receives the periodicity, month and year values and
                        // the advance-payment usage.
                        resultado = cfdv4.Generar(facturaFolio, tipoDocto, emails, revisaFacturasPendientes, descuentoDesglosado, origenDatos, metodoPago, cuentaPago, imprimirNotasVenta, integrarImptos, desglosarIEPS, Periodicidad, DescPeriodicidad, Meses, DescMeses, Año, UsoCFDIAnticipo);
                        strErrorMessage = cfdv4.strErrorMessage;
                        strRespuestaXML = cfdv4.strRespuestaXML;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Facturador FE (DLL)");
                        MessageBox.Show(ex.StackTrace);
                    }

                    if (resultado && cfdv4.boolGenerarCFDIAnticipo)
                    {
                        // Unlike the v3 path, v4 also passes UsoCFDIAnticipo to the
                        // advance-payment CFDI.
                        resultado = cfdv4.GenerarAnticipo(cfdv4.strAnticipos_FolioFactura, tipoDocto, emails, true, UsoCFDIAnticipo);
                    }
                    break;
            }

            return resultado;
        }

        /// <summary>
        /// Same flow as the overload without sustituirFactura. The only difference is that a
        /// substitution skips the advance-payment step for v3 and v4.
        /// </summary>
        [ComVisible(true)]
        public bool GeneraFactura(string version, string facturaFolio, byte tipoDocto, string emails, bool revisaFacturasPendientes, bool descuentoDesglosado, byte origenDatos, string metodoPago, string cuentaPago, bool imprimirNotasVenta, bool integrarImptos, bool desglosarIEPS, string Periodicidad, string DescPeriodicidad, string Meses, string DescMeses, string Año, string UsoCFDIAnticipo, bool sustituirFactura)
        {
            bool resultado = false;

            switch (version)
            {
                case "v2":
                    resultado = new CFDiBuilderV2(_connectionString, _connectionStringAsistencia).Generar(facturaFolio, tipoDocto, emails, revisaFacturasPendientes, descuentoDesglosado, origenDatos, metodoPago, cuentaPago, imprimirNotasVenta);
                    break;
                case "v3":
                    CFDiBuilderV3 cfdv3 = new CFDiBuilderV3(_connectionString, _connectionStringAsistencia);
                    try
                    {
                        resultado = cfdv3.Generar(facturaFolio, tipoDocto, emails, revisaFacturasPendientes, descuentoDesglosado, origenDatos, metodoPago, cuentaPago, imprimirNotasVenta, integrarImptos, desglosarIEPS);
                        strErrorMessage = cfdv3.strErrorMessage;
                        strRespuestaXML = cfdv3.strRespuestaXML;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Facturador FE (DLL)");
                        MessageBox.Show(ex.StackTrace);
                    }

                    // When the invoice is a substitution, no advance-payment CFDI is generated,
                    // even if the builder requests one.
                    if (!sustituirFactura && resultado && cfdv3.boolGenerarCFDIAnticipo)
                    {
                        resultado = cfdv3.GenerarAnticipo(cfdv3.strAnticipos_FolioFactura, tipoDocto, emails, true);
                    }
                    break;
                case "v4":
                    CFDiBuilderV4 cfdv4 = new CFDiBuilderV4(_connectionString, _connectionStringAsistencia);
                    try
                    {
                        resultado = cfdv4.Generar(facturaFolio, tipoDocto, emails, revisaFacturasPendientes, descuentoDesglosado, origenDatos, metodoPago, cuentaPago, imprimirNotasVenta, integrarImptos, desglosarIEPS, Periodicidad, DescPeriodicidad, Meses, DescMeses, Año, UsoCFDIAnticipo);
                        strErrorMessage = cfdv4.strErrorMessage;
                        strRespuestaXML = cfdv4.strRespuestaXML;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Facturador FE (DLL)");
                        MessageBox.Show(ex.StackTrace);
                    }

                    if (!sustituirFactura && resultado && cfdv4.boolGenerarCFDIAnticipo)
                    {
                        resultado = cfdv4.GenerarAnticipo(cfdv4.strAnticipos_FolioFactura, tipoDocto, emails, true, UsoCFDIAnticipo);
                    }
                    break;
            }

            return resultado;
        }

        /// <summary>
        /// Generates an advance-payment CFDI directly for an existing folio. Only v3 and v4 are
        /// handled, so v2 or any other version returns false.
        /// </summary>
        [ComVisible(true)]
        public bool GeneraAnticipos(string version, string facturaFolio, byte tipoDocto, string emails, string UsoCFDI)
        {
            bool resultado = false;

            // Advance-payment CFDIs are generated only for document type 7. Other types return
            // false without contacting any builder.
            if (!tipoDocto.Equals(7)) return resultado;

            // Builder exceptions are not caught on either path, so they reach the caller, and
            // strErrorMessage is not updated.
            switch (version)
            {
                case "v3":
                    CFDiBuilderV3 cfdv3 = new CFDiBuilderV3(_connectionString, _connectionStringAsistencia);
                    // The last argument is false here, while the generation methods pass true when
                    // they chain this call after an invoice.
                    resultado = cfdv3.GenerarAnticipo(facturaFolio, tipoDocto, emails, false);
                    break;
                case "v4":
                    CFDiBuilderV4 cfdv4 = new CFDiBuilderV4(_connectionString, _connectionStringAsistencia);
                    resultado = cfdv4.GenerarAnticipo(facturaFolio, tipoDocto, emails, false, UsoCFDI);
                    break;
            }
            return resultado;
        }

        /// <summary>
        /// Asks the CFDI engine to send the stamped invoice, identified by folio and UUID, to the
        /// given address, with the wait cursor shown during the call.
        /// </summary>
        public bool ReEnviarFacturaEmail(string strFacturaFolio, string strTimbreUUID, string strEmail)
        {
            // Only an empty string is rejected here.
            if (strEmail == "")
            {
                MessageBox.Show("Debe especificar un correo electrónico para enviar la factura.", "Información", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }

            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
            // This local repository hides the _repository field and is built from the stored
            // strings. Its credentials come from ObtenerCredenciales, not from _paramGrales as in
            // ReimpresionFE.
            Repository _repository = new Repository(_connectionString, _connectionStringAsistencia);
            Credenciales _credenciales = _repository.ObtenerCredenciales();

            LansaNix.Framework.CFDi.Engine.CFDi _versionActual = new LansaNix.Framework.CFDi.Engine.CFDi();

            bool resultado = _versionActual.ReenviarFactura(_credenciales.UserName, _credenciales.Password, _repository.ObtenerRFCEmpresa(), strTimbreUUID, strFacturaFolio, strEmail);

            System.Windows.Forms.Cursor.Current = Cursors.Default;

            return resultado;
        }

        [ComVisible(true)]
        public void ReimpresionFE(string facturaFolio)
        {
            // Reprints use document type "1" by default.
            ReimpresionFE(facturaFolio, "1");
        }

        /// <summary>
        /// Downloads the printable version of a stamped CFDI, writes it to a PDF file and opens it
        /// in a preview window. Failures are reported only in message boxes.
        /// </summary>
        [ComVisible(true)]
        public void ReimpresionFE(string facturaFolio, string tipoDeComprobante)
        {
            string mensaje = string.Empty;
            string rfcEmisor = string.Empty;
            string timbreUUID = string.Empty;

            // The UUID is looked up by folio and document type, so the same folio can map to
            // different CFDIs for different types.
            timbreUUID = _repository.ObtenerUUIDFactura(facturaFolio, tipoDeComprobante);

            // Without a stamp UUID there is no CFDI to render, so only a message is shown.
            if (timbreUUID == null || timbreUUID == string.Empty)
            {
                MostrarMensaje("Error al Generar Versión Impresa." + Environment.NewLine + "Mensaje: La Factura '" + facturaFolio + "' no pudo ser generada" + Environment.NewLine + "debido a que no es un CFDI válido.");
            }
            else
            {
                rfcEmisor = _repository.ObtenerRFCEmpresa();

                LansaNix.Framework.CFDi.Engine.CFDi _versionActual = new LansaNix.Framework.CFDi.Engine.CFDi();

                // Uses the invoicing user and password from the general parameters. On failure
                // results is null, and mensaje carries the engine's explanation shown below.
                byte[] results = _versionActual.GenerarVersionImpresa(_paramGrales.FacturaElectronicaUsuario, _paramGrales.FacturaElectronicaPassword, rfcEmisor, timbreUUID, facturaFolio, out mensaje);
                PS_Factura_Common.Crypto.Utils utils = new PS_Factura_Common.Crypto.Utils();

                if (results != null)
                {
                    // The PDF takes a temporary file's name with a .pdf extension. Because
                    // GetTempFileName returns a full path, Path.Combine yields that temp path, not
                    // a path in the application folder.
                    string strPdfName = Path.Combine(Application.StartupPath, Path.ChangeExtension(Path.GetTempFileName(), "pdf"));
                    // Path.GetTempFileName also creates an empty .tmp file. ChangeExtension only
                    // changes the name, so the PDF is written as a second file beside it.
                    File.WriteAllBytes(strPdfName, results);

                    // The preview receives the same credentials, RFC, UUID and folio used for the
                    // download, with boolShowEmailSent set to true.
                    frmPreviewRPT form = new frmPreviewRPT(strPdfName)
                    {
                        strEMail_User = _paramGrales.FacturaElectronicaUsuario,
                        strEMail_PassEnc = _paramGrales.FacturaElectronicaPassword,
                        strEMail_RFCEmisor = rfcEmisor,
                        strEMail_TimbreUUID = timbreUUID,
                        strEMail_FacturaFolio = facturaFolio,
                        boolShowEmailSent = true
                    };
                    // Modal: the method returns only after the preview window is closed.
                    form.ShowDialog();
                }
                else
                {
                    MostrarMensaje("Error al Generar Versión Impresa." + Environment.NewLine + "Mensaje: La Factura no pudo ser Generada." + Environment.NewLine + mensaje);
                }
            }
        }

        /// <summary>
        /// Cancels through the v2 builder. Convert.ToInt32 requires tipoDocto to be numeric text,
        /// so a value such as "F" throws before anything is cancelled.
        /// </summary>
        [ComVisible(true)]
        public bool CancelaFactura(string version, string facturaFolio, string tipoDocto)
        {
            // Before an invoice (type 1) is cancelled, its related document of type "7" is
            // cancelled too if it has a stamp UUID. That first result is not checked; only the
            // invoice cancellation decides the return value.
            if (Convert.ToInt32(tipoDocto).Equals(1)) //F
            {
                // The related document shares the invoice's folio and is stored as type "7", the
                // same type GeneraAnticipos requires.
                string timbreUUID = _repository.ObtenerUUIDFactura(facturaFolio, "7");

                if (!string.IsNullOrEmpty(timbreUUID)) new CFDiBuilderV2(_connectionString, _connectionStringAsistencia).CancelaFactura(facturaFolio, "7");
            }

            // The returned bool reflects only this cancellation of the requested type.
            return new CFDiBuilderV2(_connectionString, _connectionStringAsistencia).CancelaFactura(facturaFolio, tipoDocto);
        }

        /// <summary>
        /// Generates a payroll CFDI for one person and period. The v3 and v4 paths catch builder
        /// exceptions and copy the builder's fields, v2 does neither, and any other version returns
        /// false.
        /// </summary>
        [ComVisible(true)]
        public bool GeneraNomina(string version, string persona, string periodo, string emails)
        {
            bool resultado = false;

            switch (version)
            {
                case "v2":
                    resultado = new CFDiBuilderV2(_connectionString, _connectionStringAsistencia).GenerarNomina(persona, periodo, emails);
                    break;
                case "v3":
                    CFDiBuilderV3 cfdv3 = new CFDiBuilderV3(_connectionString, _connectionStringAsistencia);
                    try
                    {
                        resultado = cfdv3.GenerarNomina(persona, periodo, emails);
                        strErrorMessage = cfdv3.strErrorMessage;
                        strRespuestaXML = cfdv3.strRespuestaXML;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Facturador FE (DLL)");
                        MessageBox.Show(ex.StackTrace);
                    }
                    break;
                case "v4":
                    CFDiBuilderV4 cfdv4 = new CFDiBuilderV4(_connectionString, _connectionStringAsistencia);
                    try
                    {
                        resultado = cfdv4.GenerarNomina(persona, periodo, emails);
                        strErrorMessage = cfdv4.strErrorMessage;
                        strRespuestaXML = cfdv4.strRespuestaXML;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Facturador FE (DLL)");
                        MessageBox.Show(ex.StackTrace);
                    }
                    break;
            }

            return resultado;
        }

        /// <summary>
        /// Dispatches GenerarPagos to the v3 or v4 builder. Neither path catches exceptions or
        /// copies strErrorMessage and strRespuestaXML, and the v3 builder does not receive UsoCFDI.
        /// </summary>
        [ComVisible(true)]
        public bool GeneraPagos(string version, string facturaFolio, byte tipoDocto, string emails, bool revisaFacturasPendientes, bool descuentoDesglosado, byte origenDatos, string metodoPago, string cuentaPago, bool imprimirNotasVenta, string UsoCFDI)
        {
            bool resultado = false;

            switch (version)
            {
                case "v3":
                    resultado = new CFDiBuilderV3(_connectionString, _connectionStringAsistencia).GenerarPagos(facturaFolio, tipoDocto, emails, revisaFacturasPendientes, descuentoDesglosado, origenDatos, metodoPago, cuentaPago, imprimirNotasVenta);
                    break;
                case "v4":
                    resultado = new CFDiBuilderV4(_connectionString, _connectionStringAsistencia).GenerarPagos(facturaFolio, tipoDocto, emails, revisaFacturasPendientes, descuentoDesglosado, origenDatos, metodoPago, cuentaPago, imprimirNotasVenta, UsoCFDI);
                    break;
            }

            return resultado;
        }
        /// <summary>
        /// Dispatches GenerarINE to the v3 or v4 builder with the process type, committee type,
        /// accounting ID, entity key and scope. Exceptions are not caught, the shared message
        /// fields are not updated, and other versions return false.
        /// </summary>
        [ComVisible(true)]
        public bool GeneraINE(string version, string facturaFolio, string emails, bool bDescuentoDesglosado, bool bImprimirNotasVenta, string tipoProceso, string tipoComite, int idContabilidad, string claveEntidad, string ambito, bool integrarImptos, bool desglosarIEPS)
        {
            bool resultado = false;

            switch (version)
            {
                case "v3":
                    resultado = new CFDiBuilderV3(_connectionString, _connectionStringAsistencia).GenerarINE(facturaFolio, emails, bDescuentoDesglosado, bImprimirNotasVenta, tipoProceso, tipoComite, idContabilidad, claveEntidad, ambito, integrarImptos, desglosarIEPS);
                    break;
                case "v4":
                    resultado = new CFDiBuilderV4(_connectionString, _connectionStringAsistencia).GenerarINE(facturaFolio, emails, bDescuentoDesglosado, bImprimirNotasVenta, tipoProceso, tipoComite, idContabilidad, claveEntidad, ambito, integrarImptos, desglosarIEPS);
                    break;
            }

            return resultado;
        }

        /// <summary>
        /// Always uses the v3 builder, whichever version is passed. It follows the same catch, copy
        /// and advance-payment chaining as the v3 invoice path.
        /// </summary>
        [ComVisible(true)]
        public bool GeneraTraslados(string version, string facturaFolio, byte tipoDocto, string emails, byte origenDatos, string metodoPago, string cuentaPago, bool cartaPorte)
        {
            bool resultado = false;

            CFDiBuilderV3 cfdv3 = new CFDiBuilderV3(_connectionString, _connectionStringAsistencia);
            try
            {
                resultado = cfdv3.GenerarTraslados(facturaFolio, tipoDocto, emails, origenDatos, metodoPago, cuentaPago, cartaPorte);
                strErrorMessage = cfdv3.strErrorMessage;
                strRespuestaXML = cfdv3.strRespuestaXML;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Facturador FE (DLL)");
                MessageBox.Show(ex.StackTrace);
            }

            if (resultado && cfdv3.boolGenerarCFDIAnticipo)
            {
                resultado = cfdv3.GenerarAnticipo(cfdv3.strAnticipos_FolioFactura, tipoDocto, emails, true);
            }
            
            return resultado;
        }

        /// <summary>
        /// Returns the builder's status code and message for a UUID. An unknown version returns 0
        /// with an empty message.
        /// </summary>
        [ComVisible(true)]
        public int ConsultarEstatusComprobante(string version, string timbreUUID, bool estatusDeCancelacion, out string mensaje)
        {
            int retorno = 0;
            string strMessage = string.Empty;

            switch (version)
            {
                case "v3":
                    retorno = new CFDiBuilderV3(_connectionString, _connectionStringAsistencia).ConsultarEstatusComprobante(timbreUUID, estatusDeCancelacion, out strMessage);
                    break;
                case "v4":
                    retorno = new CFDiBuilderV4(_connectionString, _connectionStringAsistencia).ConsultarEstatusComprobante(timbreUUID, estatusDeCancelacion, out strMessage);
                    break;
            }

            mensaje = strMessage;
            return retorno;
        }

        /// <summary>
        /// Returns the reactivation details of a UUID through out parameters. If the builder
        /// returns another result type, the cast to ConsultaReactivacionUUIDResponse throws
        /// InvalidCastException, and the catch turns that into false with the exception message.
        /// </summary>
        [ComVisible(true)]
        public bool ConsultaReactivacionUUID(string version, string timbreUUID, out string totalFacturar, out string folioInterno, out string mensaje)
        {
            XmlDocument xDoc = new XmlDocument();
            totalFacturar = "";
            folioInterno = "";
            mensaje = "";
            // Starts true, so an unrecognised version returns true with all three outputs empty.
            bool bResponse = true;

            try
            {
                switch (version)
                {
                    case "v3":
                        OperationResult _result = new CFDiBuilderV3(_connectionString, _connectionStringAsistencia).ConsultaReactivacionUUID(timbreUUID);
                        ConsultaReactivacionUUIDResult consultaReactivacionUUIDResult = ((ConsultaReactivacionUUIDResponse)_result).Results;
                        // A nonzero error code gives false, but the message, total and internal
                        // folio are still returned to the caller.
                        if (consultaReactivacionUUIDResult.CodigoError != 0)
                            bResponse = false;
                        mensaje = consultaReactivacionUUIDResult.MensajeError;
                        totalFacturar = consultaReactivacionUUIDResult.TotalFacturar;
                        folioInterno = consultaReactivacionUUIDResult.FolioInterno;
                        break;
                    case "v4":
                        OperationResult _result2 = new CFDiBuilderV4(_connectionString, _connectionStringAsistencia).ConsultaReactivacionUUID(timbreUUID);
                        LansaNix.Framework.CFDi.Business.Entity.Contract.ConsultaReactivacionUUIDResult consultaReactivacionUUIDResult2 = ((ConsultaReactivacionUUIDResponse)_result2).Results;
                        if (consultaReactivacionUUIDResult2.CodigoError != 0)
                            bResponse = false;
                        mensaje = consultaReactivacionUUIDResult2.MensajeError;
                        totalFacturar = consultaReactivacionUUIDResult2.TotalFacturar;
                        folioInterno = consultaReactivacionUUIDResult2.FolioInterno;
                        break;
                }
            }
            catch (Exception ex)
            {
                mensaje = ex.Message.ToString();
                return false;
            }
            
            return bResponse;
        }

        /// <summary>
        /// Cancels through the v3 builder's CancelaFacturaConAceptacion and returns its integer
        /// result.
        /// </summary>
        [ComVisible(true)]
        public int CancelaFactura(string facturaFolio, string tipoDocto, out string mensaje)
        {
            mensaje = "";

            // Same order as the other overload: the related type "7" document goes first when
            // stamped. mensaje is then overwritten by the invoice cancellation's message.
            if (Convert.ToInt32(tipoDocto).Equals(1)) //F
            {
                string timbreUUID = _repository.ObtenerUUIDFactura(facturaFolio, "7");

                if (!string.IsNullOrEmpty(timbreUUID))
                {
                    // This call's result is discarded. Only its message is kept, until the next
                    // line overwrites it.
                    new CFDiBuilderV3(_connectionString, _connectionStringAsistencia).CancelaFacturaConAceptacion(facturaFolio, "7", out mensaje);
                }
            }

            return new CFDiBuilderV3(_connectionString, _connectionStringAsistencia).CancelaFacturaConAceptacion(facturaFolio, tipoDocto, out mensaje);
        }

        /// <summary>
        /// Same flow through the v4 builder. Both cancellations receive the cancellation reason
        /// code, its description and the replacing UUID.
        /// </summary>
        [ComVisible(true)]
        public int CancelaFactura(string version, string facturaFolio, string tipoDocto, out string mensaje, string MotivoCancelCfdi, string DescripMotivoCanCfdi, string UuidMotivCanCfdi)
        {
            mensaje = "";

            // Reason "01" needs the UUID of the replacing CFDI. Without it nothing is cancelled
            // and 0 is returned.
            if (MotivoCancelCfdi == "01" && UuidMotivCanCfdi == "")
            {
                MessageBox.Show("Es necesario capturar el UUID relacionado válido que sustituye al CFDI que se cancela.");
                // 0 is returned before any lookup, and mensaje stays empty because the explanation
                // goes only to the message box.
                return 0;
            }


            // The related type "7" document is cancelled first with the same reason and
            // replacement UUID.
            if (Convert.ToInt32(tipoDocto).Equals(1)) //F
            {
                string timbreUUID = _repository.ObtenerUUIDFactura(facturaFolio, "7");

                if (!string.IsNullOrEmpty(timbreUUID))
                {
                    new CFDiBuilderV4(_connectionString, _connectionStringAsistencia).CancelaFacturaConAceptacion(facturaFolio, "7", out mensaje,MotivoCancelCfdi, DescripMotivoCanCfdi, UuidMotivCanCfdi);
                }
            }

            return new CFDiBuilderV4(_connectionString, _connectionStringAsistencia).CancelaFacturaConAceptacion(facturaFolio, tipoDocto, out mensaje, MotivoCancelCfdi, DescripMotivoCanCfdi, UuidMotivCanCfdi);
            
        }

        /// <summary>
        /// Dispatches CancelarCFDiEgresoReactivacion for a UUID. resultado starts true, so an
        /// unknown version returns true with an empty message.
        /// </summary>
        [ComVisible(true)]
        public bool CancelarCFDiEgresoReactivacion(string version, string strUUID, out string mensaje)
        {
            bool resultado = true;
            string strMessage = string.Empty;

            switch (version)
            {
                case "v3":
                    resultado = new CFDiBuilderV3(_connectionString, _connectionStringAsistencia).CancelarCFDiEgresoReactivacion(strUUID, out strMessage);
                    break;
                case "v4":
                    resultado = new CFDiBuilderV4(_connectionString, _connectionStringAsistencia).CancelarCFDiEgresoReactivacion(strUUID, out strMessage);
                    break;
            }


            mensaje = strMessage;
            return resultado;
        }

        /// <summary>
        /// Returns the builder's text for pending requests unchanged. Any other version gives an
        /// empty string.
        /// </summary>
        [ComVisible(true)]
        public string ConsultarPeticionesPendientes(string version)
        {
            string result = string.Empty;

            switch (version)
            {
                case "v3":
                    result = new CFDiBuilderV3(_connectionString, _connectionStringAsistencia).ConsultarPeticionesPendientes();
                    break;
                case "v4":
                    result = new CFDiBuilderV4(_connectionString, _connectionStringAsistencia).ConsultarPeticionesPendientes();
                    break;
            }

            return result;
        }

        /// <summary>
        /// Passes the combined UUID and answer string to the builder unchanged and returns its
        /// text. An unknown version gives an empty string.
        /// </summary>
        [ComVisible(true)]
        public string ResponderSolicitudCancelacion(string version, string uuidsConRespuestas)
        {
            string result = string.Empty;

            switch (version)
            {
                case "v3":
                    result = new CFDiBuilderV3(_connectionString, _connectionStringAsistencia).ResponderSolicitudCancelacion(uuidsConRespuestas);
                    break;
                case "v4":
                    result = new CFDiBuilderV4(_connectionString, _connectionStringAsistencia).ResponderSolicitudCancelacion(uuidsConRespuestas);
                    break;
            }

            return result;
        }

        #region "Facturación Web"
        /// <summary>
        /// Reads one value from the service reply by text search, without a JSON library. It works
        /// only for flat replies where the key is followed by a colon and one space.
        /// </summary>
        private string JSONParser(string paramValue, string fromJSON)
        {
            string result = string.Empty;
            // Finds the key as written with a colon and a single space. A match at index 0 is
            // treated the same as not found, and either way the result is empty.
            int starts = fromJSON.IndexOf("\"" + paramValue + "\": ", 0);

            if (starts > 0)
            {
                // Skips the opening quote, the key, the closing quote, the colon and the space
                // (length + 4). For "Mensaje" that is 7 + 4 = 11 characters.
                starts = starts + paramValue.Length + 4;

                // "Respuesta" is read as a bare value up to the next comma. Any other key is read
                // up to the next closing brace.
                string terminaCon = (paramValue.Equals("Respuesta")) ? "," : "}";
                // Brace-terminated values run to the first closing brace after the key, so they
                // come out right only when that key is the last one. With {"Mensaje": "OK",
                // "Respuesta": true}, Mensaje would come out as OK", "Respuesta": tru.
                int ends = fromJSON.IndexOf(terminaCon, starts);

                // For brace-terminated keys this trims the value's surrounding quotes. With
                // {"Respuesta": true, "Mensaje": "OK"}, "Respuesta" gives "true" and "Mensaje"
                // gives OK.
                if (terminaCon == "}")
                {
                    starts = starts + 1;
                    ends = ends - 1;
                }

                // If the terminator is missing, ends is -1 (or -2 after trimming), and Substring
                // throws ArgumentOutOfRangeException, which reaches the caller.
                result = fromJSON.Substring(starts, ends - starts);
            }

            // An empty result makes the callers' Convert.ToBoolean throw FormatException, since it
            // accepts only "true" or "false" text in any letter case.
            return result;
        }

        /// <summary>
        /// Deletes one ticket in the web service. If the call throws, strErrorMessage becomes "9999
        /// No hay conexión a Internet." and false is returned; otherwise the reply's Mensaje and
        /// Respuesta become the message and the result.
        /// </summary>
        [ComVisible(true)]
        public bool EliminarTicket(string folioTicket)
        {
            string resultadoJSON = string.Empty;

            try
            {
                resultadoJSON = new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_EliminarTicket(folioTicket);
            }
            catch (Exception)
            {
                MensajeErrorAsignar_SinInternet();

                strErrorMessage = "9999 " + strErrorMessage;
                return false;
            }

            // Parsing happens outside the try, so a reply without the expected keys throws to the
            // caller instead of being reported as no connection.
            strErrorMessage = JSONParser("Mensaje", resultadoJSON);
            return System.Convert.ToBoolean(JSONParser("Respuesta", resultadoJSON));
        }

        /// <summary>
        /// Example: "A1;B2" is sent as two folios. An empty string still yields one empty folio,
        /// because Split returns a single "".
        /// </summary>
        [ComVisible(true)]
        public bool EliminarTicketsArreglo(string foliosTickets)
        {
            string resultadoJSON = string.Empty;

            try
            {
                // Folios are passed as one string separated by semicolons.
                resultadoJSON = new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_EliminarTicketArreglo(foliosTickets.Split(';'));
            }
            catch (Exception)
            {
                MensajeErrorAsignar_SinInternet();

                strErrorMessage = "9999 " + strErrorMessage;
                return false;
            }


            strErrorMessage = JSONParser("Mensaje", resultadoJSON);
            return System.Convert.ToBoolean(JSONParser("Respuesta", resultadoJSON));
        }

        /// <summary>
        /// The array is passed to the service as given and is not reassigned here.
        /// </summary>
        [ComVisible(true)]
        public bool EliminarTicketsArreglo(ref string[] foliosTickets)
        {
            string resultadoJSON = string.Empty;

            try
            {
                resultadoJSON = new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_EliminarTicketArreglo(foliosTickets);
            }
            catch (Exception)
            {
                MensajeErrorAsignar_SinInternet();

                strErrorMessage = "9999 " + strErrorMessage;
                return false;
            }


            strErrorMessage = JSONParser("Mensaje", resultadoJSON);
            return System.Convert.ToBoolean(JSONParser("Respuesta", resultadoJSON));
        }

        /// <summary>
        /// Unlike the other ticket calls, the service call is not in a try, so a connection failure
        /// throws to the caller instead of setting the "9999" message.
        /// </summary>
        [ComVisible(true)]
        public bool LimpiarTickets()
        {
            string resultadoJSON = new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_LimpiarTickets();

            strErrorMessage = JSONParser("Mensaje", resultadoJSON);

            return System.Convert.ToBoolean(JSONParser("Respuesta", resultadoJSON));
        }

        /// <summary>
        /// Sets the given status on one ticket. Errors and parsing follow the same rules as
        /// EliminarTicket.
        /// </summary>
        [ComVisible(true)]
        public bool MarcarTicket(string folioTicket, int estatus)
        {
            string resultadoJSON = string.Empty;

            try
            {
                resultadoJSON = new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_MarcarTicket(folioTicket, estatus);
            }
            catch (Exception)
            {
                MensajeErrorAsignar_SinInternet();

                strErrorMessage = "9999 " + strErrorMessage;
                return false;
            }


            strErrorMessage = JSONParser("Mensaje", resultadoJSON);
            return System.Convert.ToBoolean(JSONParser("Respuesta", resultadoJSON));
        }

        /// <summary>
        /// Every one of the semicolon-separated folios receives the same status.
        /// </summary>
        [ComVisible(true)]
        public bool MarcarTicketsArreglo(string foliosTickets, int estatus)
        {
            string resultadoJSON = string.Empty;

            try
            {
                resultadoJSON = new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_MarcarTicketsArreglo(foliosTickets.Split(';'), estatus);
            }
            catch (Exception)
            {
                MensajeErrorAsignar_SinInternet();

                strErrorMessage = "9999 " + strErrorMessage;
                return false;
            }


            strErrorMessage = JSONParser("Mensaje", resultadoJSON);
            return System.Convert.ToBoolean(JSONParser("Respuesta", resultadoJSON));
        }

        /// <summary>
        /// Array form of the call above, with the same status for every folio.
        /// </summary>
        [ComVisible(true)]
        public bool MarcarTicketsArreglo(ref string[] foliosTickets, int estatus)
        {
            string resultadoJSON = string.Empty;

            try
            {
                resultadoJSON = new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_MarcarTicketsArreglo(foliosTickets, estatus);
            }
            catch (Exception)
            {
                MensajeErrorAsignar_SinInternet();

                strErrorMessage = "9999 " + strErrorMessage;
                return false;
            }

            strErrorMessage = JSONParser("Mensaje", resultadoJSON);
            return System.Convert.ToBoolean(JSONParser("Respuesta", resultadoJSON));
        }

        /// <summary>
        /// Uploads one ticket: it generates the ticket's key, reads the IEPS breakdown flag, asks
        /// the builder for the request body, then sends it with status 1. Returns false when the
        /// body cannot be built or the service answers Respuesta false.
        /// </summary>
        [ComVisible(true)]
        public bool GuardarTicket(string version, string folioTicket, int año, string devoluciones, string clave)
        {
            bool resultado = true;
            string resultadoJSON = string.Empty;

            // The clave argument is always replaced by the key the builder generates for this
            // ticket.
            clave = GenerarTicketsClave(version, folioTicket);

            strErrorMessage = String.Empty;

            // The query has no WHERE clause, so the flag comes from the first row the query
            // returns.
            string iepsValor = _repository.ExecuteScalar<string>("SELECT FACTWEB_DESIEPS FROM tblServiciosElec;");
            // The stored flag is "0" for no IEPS breakdown. Any other value enables it.
            bool desglosarIEPS = (iepsValor.Equals("0") ? false : true);

            // The discount breakdown is always false for uploaded tickets.
            resultadoJSON = GenerarTicketsRequest(version, folioTicket, false, desglosarIEPS);

            // These substrings come from service connection and timeout errors. Those errors get
            // the no-connection text with the "9999 " prefix, the same prefix the other web calls
            // use.
            if (strErrorMessage.Contains("http") || strErrorMessage.Contains("SendTimeout") ||
                strErrorMessage.Contains("PSServiceUrl"))
            {
                MensajeErrorAsignar_SinInternet();

                strErrorMessage = "9999 " + strErrorMessage;
            }

            int estatus = 1;

            // An empty request means the builder could not build the ticket. Nothing is sent and
            // the builder's message stays in strErrorMessage.
            if (resultadoJSON != String.Empty)
            {
                FacturacionWeb facturacionWeb = new FacturacionWeb(_connectionString, _connectionStringAsistencia);
                // devoluciones is parsed with the current culture, so the text must use the local
                // decimal separator. The upload loop builds it with decimal.ToString, which uses
                // the same culture.
                resultadoJSON = facturacionWeb.FW_GuardarTicket(folioTicket, resultadoJSON, estatus, año, Convert.ToDecimal(devoluciones), clave);

                // A reply replaces any no-connection text set above with the service's Mensaje.
                strErrorMessage = JSONParser("Mensaje", resultadoJSON);
                if (!Convert.ToBoolean(JSONParser("Respuesta", resultadoJSON))) resultado = false;
            }
            else
                resultado = false;

            return resultado;
        }

        /// <summary>
        /// Fetches the folios of tickets waiting to be invoiced into strArregloTickets.
        /// </summary>
        [ComVisible(true)]
        public bool ObtenerTicketsPorFacturar()
        {
            return ObtenerTickets_General(FacturacionWeb.TicketsEstatus.PorFacturar, false);
        }

        /// <summary>
        /// A null status selects the query for all tickets with their status.
        /// </summary>
        [ComVisible(true)]
        public bool ObtenerTicketsConEstatus()
        {
            return ObtenerTickets_General(null, false);
        }

        /// <summary>
        /// Limits the status query to the given semicolon-separated folios.
        /// </summary>
        [ComVisible(true)]
        public bool ObtenerTicketsConEstatusArreglo(string arregloTickets)
        {
            return ObtenerTickets_General(null, false, arregloTickets.Split(';'));
        }

        /// <summary>
        /// Same as ObtenerTicketsConEstatus, but through the Windows-service query.
        /// </summary>
        [ComVisible(true)]
        public bool ObtenerTicketsConEstatus_SoloWindowsService()
        {
            return ObtenerTickets_General(null, true);
        }

        /// <summary>
        /// Unlike ObtenerTickets_General, this call catches exceptions and stores the full
        /// exception text. It also skips the single-entry error check.
        /// </summary>
        [ComVisible(true)]
        public bool ObtenerTicketsPorEstatus(int estatus)
        {
            // Clears the message and list first, so a failed call leaves an empty list rather than
            // stale tickets.
            MensajeErrorLimpiar();

            try
            {
                strArregloTickets = new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_ObtenerTicketsPorEstatus(estatus);
            }
            catch (Exception Ex)
            {
                MensajeErrorAsignar_SinInternet(Ex.ToString());
                return false;
            }

            // Counts every returned entry, including a lone error text, since this method skips
            // that check.
            iCantidadRegistros = strArregloTickets.Length;

            return true;
        }

        [ComVisible(true)]
        public bool ObtenerTicketsFacturados()
        {
            return ObtenerTickets_General(FacturacionWeb.TicketsEstatus.Facturado, false);
        }

        [ComVisible(true)]
        public bool ObtenerTicketsFacturados_SoloWindowsService()
        {
            return ObtenerTickets_General(FacturacionWeb.TicketsEstatus.Facturado, true);
        }

        /// <summary>
        /// Overload with no folio filter.
        /// </summary>
        private bool ObtenerTickets_General(FacturacionWeb.TicketsEstatus? estatus, bool soloWinService)
        {
            return ObtenerTickets_General(estatus, soloWinService, null);
        }

        /// <summary>
        /// Chooses the query by status and Windows-service flag, then interprets the returned
        /// array. Service exceptions are not caught here.
        /// </summary>
        private bool ObtenerTickets_General(FacturacionWeb.TicketsEstatus? estatus, bool soloWinService, string[] arreglo)
        {
            bool resultadoEjecucion = false;
            // Cleared first, so after this call the message can only be a lone error entry from
            // the service.
            strErrorMessage = "";

            // A status with no case here leaves strArregloTickets as it was.
            switch (estatus)
            {
                case FacturacionWeb.TicketsEstatus.PorFacturar:
                    strArregloTickets = new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_ObtenerTicketsPorFacturar();
                    break;
                case FacturacionWeb.TicketsEstatus.EnFacturaGlobalSAT:
                    // This status runs no query and leaves the list null.
                    strArregloTickets = null;
                    break;
                case FacturacionWeb.TicketsEstatus.Facturado:
                    strArregloTickets = (!soloWinService) ? new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_ObtenerTicketsFacturados() : new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_ObtenerTicketsFacturados_SoloWinService();
                    break;
                case null:
                    // A folio filter is used only with the null status. soloWinService has no
                    // effect when a filter is given.
                    if (arreglo != null)
                        strArregloTickets = new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_ObtenerTicketsConEstatusArreglo(arreglo);
                    else
                    {
                        strArregloTickets = (!soloWinService) ? new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_ObtenerTicketsConEstatus() : new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_ObtenerTicketsConEstatus_SoloWinService();
                    }
                    break;
            }

            // The service can return a single element holding an error text instead of folios. A
            // lone entry of 20 or more characters is taken as that error: it moves to
            // strErrorMessage and the list is emptied. A shorter entry counts as one ticket.
            switch (strArregloTickets.Length)
            {
                case 0:
                    resultadoEjecucion = true;
                    break;
                case 1:
                    // Example: a single 6-character folio such as "NV1045" counts as one ticket
                    // and returns true. A 35-character entry moves to strErrorMessage, and false
                    // is returned with a count of 0.
                    if (strArregloTickets[0].Length < 20)
                        resultadoEjecucion = true;
                    else
                    {
                        strErrorMessage = strArregloTickets[0];
                        strArregloTickets = new string[] { };
                    }
                    break;
                default:
                    resultadoEjecucion = true;
                    break;
            }

            // Always reflects the list after the error entry has been removed.
            iCantidadRegistros = strArregloTickets.Length;

            return resultadoEjecucion;
        }

        /// <summary>
        /// Clears the message and replaces the ticket list with an empty array. iCantidadRegistros
        /// is left unchanged.
        /// </summary>
        private void MensajeErrorLimpiar()
        {
            strErrorMessage = string.Empty;
            strArregloTickets = new string[] { };
        }

        private void MensajeErrorAsignar_SinInternet()
        {
            strErrorMessage = str_SIN_INTERNET;
        }

        /// <summary>
        /// Despite the name, stores the given text as it is, not the no-connection constant.
        /// </summary>
        private void MensajeErrorAsignar_SinInternet(string Ex)
        {
            strErrorMessage = Ex;
        }

        /// <summary>
        /// Registers the issuer in the web service under the activation internal folio. Exceptions
        /// set the no-connection message without the "9999 " prefix.
        /// </summary>
        [ComVisible(true)]
        public bool GuardarEmisor(string folioInternoActivacion)
        {
            MensajeErrorLimpiar();

            string resultadoJSON = string.Empty;

            try
            {
                // An empty folio only shows a warning; the request is still sent.
                if (String.IsNullOrEmpty(folioInternoActivacion)) MessageBox.Show("El folio interno no debe ser NULL o Vacío.");

                resultadoJSON = new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_GuardarEmisor(folioInternoActivacion);
            }
            catch (Exception)
            {
                MensajeErrorAsignar_SinInternet();

                return false;
            }

            strErrorMessage = JSONParser("Mensaje", resultadoJSON);
            return System.Convert.ToBoolean(JSONParser("Respuesta", resultadoJSON));
        }

        /// <summary>
        /// Registers the issuer through FW_GuardarEmisorV2, which also sends a concept and a
        /// product key.
        /// </summary>
        [ComVisible(true)]
        public bool GuardarEmisor(string folioInternoActivacion, string concepto, string claveProducto)
        {
            MensajeErrorLimpiar();

            string resultadoJSON = string.Empty;

            try
            {
                if (String.IsNullOrEmpty(concepto))
                {
                    MessageBox.Show("El Concepto no puede ser NULL o Vacío.");
                    return false;
                }

                if (String.IsNullOrEmpty(claveProducto))
                {
                    MessageBox.Show("La Clave del Producto no puede ser NULL o Vacío.");
                    return false;
                }

                // As in the other overload, an empty folio only warns and the request goes ahead,
                // while an empty concept or product key stops it.
                if (String.IsNullOrEmpty(folioInternoActivacion)) MessageBox.Show("El folio interno no debe ser NULL o Vacío.");

                resultadoJSON = new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_GuardarEmisorV2(folioInternoActivacion, concepto, claveProducto);
            }
            catch (Exception)
            {
                MensajeErrorAsignar_SinInternet();

                return false;
            }

            strErrorMessage = JSONParser("Mensaje", resultadoJSON);
            return System.Convert.ToBoolean(JSONParser("Respuesta", resultadoJSON));
        }

        /// <summary>
        /// Returns the ticket key built by the v3 or v4 builder. Any other version gives an empty
        /// string, which GuardarTicket then sends as the key.
        /// </summary>
        [ComVisible(true)]
        public string GenerarTicketsClave(string version, string folioTicket)
        {
            string result = string.Empty;

            switch (version)
            {
                case "v3":
                    result = new CFDiBuilderV3(_connectionString, _connectionStringAsistencia).GenerarTicketsClave(folioTicket);
                    break;
                case "v4":
                    result = new CFDiBuilderV4(_connectionString, _connectionStringAsistencia).GenerarTicketsClave(folioTicket);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Builds the request body for one ticket and leaves the builder's message in
        /// strErrorMessage when no body is produced. An unknown version returns an empty body and
        /// leaves strErrorMessage unchanged, so GuardarTicket returns false with an empty message.
        /// </summary>
        private String GenerarTicketsRequest(string version, string folioTicket, bool bDescuentoDesglosado, bool desglosarIEPS)
        {
            String result = "";

            switch (version)
            {
                case "v3":
                    CFDiBuilderV3 cfdv3 = new CFDiBuilderV3(_connectionString, _connectionStringAsistencia);

                    // Cleared before the builder runs, so a message from an earlier call cannot be
                    // taken for this ticket's error.
                    strErrorMessage = string.Empty;
                    result = cfdv3.GenerarTicketsRequest(folioTicket, bDescuentoDesglosado, desglosarIEPS);
                    // The builder's message is copied only when no request was produced.
                    if (result.Equals(String.Empty)) strErrorMessage = cfdv3.strErrorMessage;
                    break;

                case "v4":
                    CFDiBuilderV4 cfdv4 = new CFDiBuilderV4(_connectionString, _connectionStringAsistencia);

                    strErrorMessage = string.Empty;
                    result = cfdv4.GenerarTicketsRequest(folioTicket, bDescuentoDesglosado, desglosarIEPS);
                    if (result.Equals(String.Empty)) strErrorMessage = cfdv4.strErrorMessage;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Returns the service reply as received, without JSONParser, and leaves its interpretation
        /// to the caller. On success strErrorMessage is empty.
        /// </summary>
        [ComVisible(true)]
        public string ObtenerSiguienteFolioWeb()
        {
            MensajeErrorLimpiar();

            string resultadoJSON = string.Empty;

            try
            {
                resultadoJSON = new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_ObtenerSiguienteFolio();
            }
            catch (Exception)
            {
                // On failure an empty string is returned and strErrorMessage holds the
                // no-connection text.
                MensajeErrorAsignar_SinInternet();
            }

            return resultadoJSON;
        }

        /// <summary>
        /// Translates the label with TraduceZonaHoraria and sends the resulting Windows time zone
        /// ID to the web service.
        /// </summary>
        public bool ActualizarSucursalZonaHoraria(string zonaHorariaMapa)
        {
            MensajeErrorLimpiar();

            // An unrecognised label is sent as an empty zone ID.
            string zonaHoraria = TraduceZonaHoraria(zonaHorariaMapa);
            string resultadoJSON = string.Empty;

            try
            {
                resultadoJSON = new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_AsignarZonaHoraria(zonaHoraria);
            }
            catch (Exception)
            {
                MensajeErrorAsignar_SinInternet();
                return false;
            }

            strErrorMessage = JSONParser("Mensaje", resultadoJSON);
            return System.Convert.ToBoolean(JSONParser("Respuesta", resultadoJSON));
        }

        /// <summary>
        /// Triggers the service-side download and returns its bool.
        /// </summary>
        [ComVisible(true)]
        public bool WindowsService_TriggerDownload()
        {
            bool resultado = new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_WindowsService_TriggerDownload();

            // The service gives only a bool, so a generic message is set on failure.
            if (!resultado) strErrorMessage = "Ocurrió un error durante el procesamiento.";

            return resultado;
        }

        /// <summary>
        /// Folder for the daily upload logs; it is created on first use.
        /// </summary>
        string strPath = System.Configuration.ConfigurationManager.AppSettings["CarpetaLogFacturaWeb"] ?? @"C:\temp\PSFTWService";
        /// <summary>
        /// Set on every upload run to that day's file, so a run after midnight writes to a new
        /// file.
        /// </summary>
        string fileNameLog = string.Empty;


        /// <summary>
        /// Uploads pending tickets to the web service one at a time and logs each outcome to the
        /// daily file. The ticket table always comes from the v4 builder; version only selects the
        /// builder used inside GuardarTicket.
        /// </summary>
        [ComVisible(true)]
        public bool WindowsService_TriggerUpload(string version)
        {
            // Appends to one log file per day, named Events_yyyyMMdd.TXT.
            if (!System.IO.Directory.Exists(strPath)) System.IO.Directory.CreateDirectory(strPath);
            fileNameLog = strPath + @"\Events_" + System.DateTime.Now.ToString("yyyyMMdd") + ".TXT";

            System.IO.File.AppendAllText(fileNameLog, "  Actualizando información de NV's a la nube. " + System.DateTime.Now.ToString("HH:mm:ss") + Environment.NewLine);

            bool resultado = true;

            CFDiBuilderV4 cfdv4 = new CFDiBuilderV4(_connectionString, _connectionStringAsistencia);
            // Rows are read by the FolioTicket and TotalNV column names.
            DataTable dt = cfdv4.ObtenerTickets_PACIFIC("0");
            foreach (DataRow dr in dt.Rows)
            {
                // This ticket's returned amount, as computed by the builder, is compared with
                // TotalNV below.
                decimal valorDevoluciones = cfdv4.ObtenerTickets_DEVOLUCIONES(dr["FolioTicket"].ToString());
                // TotalNV goes to text and back to decimal, so it is parsed with the current
                // culture.
                decimal totalNV = Convert.ToDecimal(dr["TotalNV"].ToString());

                // Tickets whose returns equal or exceed their total are skipped. For example, a
                // total of 100 with 100 returned is never uploaded.
                if (totalNV > valorDevoluciones)
                {
                    string folioTicket = dr["FolioTicket"].ToString();

                    // The current year is sent as the ticket year, and the returns amount is sent
                    // as text and converted back in GuardarTicket.
                    if (!GuardarTicket(version, folioTicket, System.DateTime.Now.Year, valorDevoluciones.ToString(), "-N/A-"))
                    {
                        // One failed ticket makes the whole run return false, but the loop
                        // continues with the remaining tickets.
                        resultado = false;
                        // The log records the message GuardarTicket left, which comes from the
                        // builder or from the service reply.
                        System.IO.File.AppendAllText(fileNameLog, "  Error: " + strErrorMessage + Environment.NewLine);
                    }
                    else
                    {
                        // The local ticket is marked as uploaded only after the cloud save
                        // succeeds. Single quotes are doubled because the folio is concatenated
                        // into the SQL.
                        string query = "UPDATE tblGralVentas SET FACTWEB_STS = 1 WHERE REF_DOC = '" + folioTicket.Replace("'", "''") + "';";
                        // The update runs on the global connection data source.
                        _repository.ExecuteNonQery(query, PSDataSources.ConexionGlobal);

                        System.IO.File.AppendAllText(fileNameLog, "  Se Guardó en la nube la NV: " + folioTicket + Environment.NewLine);
                    }
                }
                
            }

            System.IO.File.AppendAllText(fileNameLog, "  Respuesta del llamado: " + ((resultado) ? "TRUE" : "FALSE") + Environment.NewLine);

            // On full success any message left by the last GuardarTicket is cleared.
            if (resultado) strErrorMessage = "";

            return resultado;
        }

        /// <summary>
        /// Passes the version to FacturacionWeb to process the invoicing log. No message is set on
        /// failure.
        /// </summary>
        [ComVisible(true)]
        public bool EnviarBitacora_FacturaWeb(string version)
        {
            bool resultado = new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_ProcesarBitacoraFacturaWeb(version);

            return resultado;
        }

        /// <summary>
        /// Asks the web service how many of the semicolon-separated tickets are already invoiced.
        /// Only a count of zero or less allows invoicing.
        /// </summary>
        public bool ValidarFacturacionTickets(string folioTickets)
        {
            MensajeErrorLimpiar();
            // The message is preset for the "already invoiced" case. It is cleared only when the
            // service reports zero invoiced tickets.
            strErrorMessage = "No es posible generar factura. Uno o más tickets ya están facturados.";

            // "999" is the fallback when the call throws. It converts to a positive count, so a
            // failed call returns false with the no-connection message.
            string resultadoJSON = "999";

            try
            {
                resultadoJSON = new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_ValidarFacturacionTickets(folioTickets.Split(';'));
            }
            catch (Exception)
            {
                MensajeErrorAsignar_SinInternet();
            }

            // Example: a reply of "0" returns true with an empty message, and "2" returns false
            // with the preset text. A negative reply returns true yet keeps the preset text, and a
            // non-numeric reply makes Convert.ToInt32 throw to the caller.
            int resultInt32 = System.Convert.ToInt32(resultadoJSON);
            if (resultInt32.Equals(0)) strErrorMessage = string.Empty;
            
            // Any positive count of already-invoiced tickets blocks invoicing.
            return (resultInt32 > 0) ? false : true;
        }

        #endregion

        /// <summary>
        /// Dispatches ReactivarTicketEnGlobal to the v3 or v4 builder for a ticket folio and a
        /// general folio, passing false for both trailing flags. Exceptions are shown as an
        /// untitled message followed by the stack trace, and false is returned.
        /// </summary>
        [ComVisible(true)]
        public bool ReactivarTicketEnGlobal(string version, string folioNV, string folioGeneral, byte tipoDocto, string emails)
        {
            bool resultado = false;

            switch (version)
            {
                case "v3":
                    CFDiBuilderV3 cfdv3 = new CFDiBuilderV3(_connectionString, _connectionStringAsistencia);
                    try
                    {
                        resultado = cfdv3.ReactivarTicketEnGlobal(folioNV, folioGeneral, tipoDocto, emails, false, false);
                        strErrorMessage = cfdv3.strErrorMessage;
                        strRespuestaXML = cfdv3.strRespuestaXML;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        MessageBox.Show(ex.StackTrace);
                    }
                    break;
                case "v4":
                    CFDiBuilderV4 cfdv4 = new CFDiBuilderV4(_connectionString, _connectionStringAsistencia);
                    try
                    {
                        resultado = cfdv4.ReactivarTicketEnGlobal(folioNV, folioGeneral, tipoDocto, emails, false, false);
                        strErrorMessage = cfdv4.strErrorMessage;
                        strRespuestaXML = cfdv4.strRespuestaXML;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        MessageBox.Show(ex.StackTrace);
                    }
                    break;
            }


            return resultado;
        }
        /// <summary>
        /// Calls the web service directly and returns its bool. None of the shared fields is
        /// updated.
        /// </summary>
        [ComVisible(true)]
        public bool AgregaFacturaElectronica(string Folio, string RFCEmisor, string FechaEmisor, string Sucursal, ref int Codigo, ref string Mensaje)
        {
            bool resultado = false;

            // Codigo and Mensaje are filled by the web service call.
            resultado = new FacturacionWeb(_connectionString, _connectionStringAsistencia).FW_AgregaFacturaElectronica(Folio, RFCEmisor, FechaEmisor, Sucursal, ref Codigo, ref Mensaje);

            return resultado;
        }

    }
}
