/*
 * Bridges a point-of-sale database and a remote invoicing web service reached through
 * PSServicioCFDiClient. Most public members forward one call to the client with the stored user
 * and password, usually the issuer RFC and often the principal branch code. Two background entry
 * points drive the heavier flows. One pulls invoiced tickets, parses each stamped CFDI and
 * rewrites the local invoice tables before removing the ticket remotely. The other replays pending
 * rows of tblBitacoraFactWeb by operation type through FacturaElectronica8, and both append
 * progress to a daily text log under strPath.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Xml;
using System.Threading;
using System.Globalization;
using System.ServiceModel;
using System.IO;

using PS_Facturacion_Electronica;


namespace LorroRo
{
    /// <summary>
    /// Each instance captures credentials, RFC and branch code once at construction and reuses them
    /// for its lifetime. fileNameLog is reset by each background entry point before it writes, so
    /// those entry points share the field but recompute its value on every call.
    /// </summary>
    class FacturacionWeb
    {
        #region "* Variables globales *"
        /// <summary>
        /// Logged when listing invoiced tickets throws, whatever the actual exception was.
        /// </summary>
        private const string str_SIN_INTERNET = "No hay conexión a Internet.";

        /// <summary>
        /// Both connection strings are passed to every Repository created in this class; nothing
        /// else reads them.
        /// </summary>
        private string _connectionStringDSN;
        private string _connectionStringAsistencia;
        /// <summary>
        /// User and password come from the userFW and passFW app settings and are the first two
        /// arguments of every client call in this class.
        /// </summary>
        private string _userName = string.Empty;
        private string _password = string.Empty;
        /// <summary>
        /// Issuer RFC with spaces, hyphens and underscores removed; see _obtenerRFCEmisor.
        /// </summary>
        private string _rfc = string.Empty;
        /// <summary>
        /// Code of the branch flagged as principal. Most ticket calls scope their tickets by it,
        /// while FW_ObtenerTicketsConEstatus_SoloWinService sends an empty code instead, and the
        /// invoice header insert copies it into COD_SUCU.
        /// </summary>
        private string _codigoSucursal = string.Empty;

        private BasicHttpBinding _binding;
        private EndpointAddress _address;
        private PSServicioCFDiClient _client;

        /// <summary>
        /// The numeric values match the literal statuses used elsewhere: 1 in
        /// FW_ObtenerTicketsPorFacturar, 3 in the Facturados methods and 2 in the operation-type-3
        /// pass of FW_ProcesarBitacoraFacturaWeb.
        /// </summary>
        public enum TicketsEstatus { Todos = 0, PorFacturar = 1, EnFacturaGlobalSAT = 2, Facturado = 3 }

        #region "* Archivo de texto auxiliar para registrar errores *"
        /// <summary>
        /// Folder for the daily event log; when the CarpetaLogFacturaWeb setting is missing, the
        /// fixed default folder is used. Both background entry points create the folder on demand.
        /// </summary>
        private string strPath = ConfigurationSettings.AppSettings["CarpetaLogFacturaWeb"] ?? @"C:\temp\PSFTWService";
        /// <summary>
        /// Full path of the current day's log file, rebuilt at the start of
        /// FW_WindowsService_TriggerDownload and FW_ProcesarBitacoraFacturaWeb; no other method
        /// sets it.
        /// </summary>
        private string fileNameLog = string.Empty;
        #endregion
        #endregion

        /// <summary>
        /// Construction runs two database reads and requires both app settings to exist, because
        /// ToString is called on each setting without a null check. The client comes from its
        /// parameterless constructor, so its endpoint and binding are taken from the application's
        /// service configuration.
        /// </summary>
        public FacturacionWeb(string connectionStringDSN, string connectionStringAsistencia)
        {
            _connectionStringDSN = connectionStringDSN;
            _connectionStringAsistencia = connectionStringAsistencia;

            _userName = ConfigurationSettings.AppSettings["userFW"].ToString();
            _password = ConfigurationSettings.AppSettings["passFW"].ToString();
            // Both lookups need the connection strings assigned just above, so these lines must
            // stay after them.
            _rfc = _obtenerRFCEmisor();
            _codigoSucursal = _obtenerCodigoSucursal();

            _client = new PSServicioCFDiClient();
        }

        #region "* Privados *"
        /// <summary>
        /// Reads the RFC for company code 1 and strips separators, so 'ab-12 3_x' becomes 'ab123x'
        /// before it is sent to the service. A null result from the query would throw on Replace.
        /// </summary>
        private string _obtenerRFCEmisor()
        {
            Repository repository = new Repository(_connectionStringDSN, _connectionStringAsistencia);
            string rfcEmisor = repository.ExecuteScalar<string>("SELECT RFC1_EMP FROM tblEmpresa WHERE COD_EMPRESA = '1'");

            return rfcEmisor.Replace(" ", "").Replace("-", "").Replace("_", "");
        }

        /// <summary>
        /// Returns whatever ExecuteScalar yields for branches whose ES_PRINCIPAL is non-zero; if
        /// several are flagged, which one comes back depends on the repository and database.
        /// </summary>
        private string _obtenerCodigoSucursal()
        {
            Repository repository = new Repository(_connectionStringDSN, _connectionStringAsistencia);
            string codigoSucursal = repository.ExecuteScalar<string>("SELECT COD_SUCU FROM tblSucursales WHERE ES_PRINCIPAL <> 0;");

            return codigoSucursal;
        }

        /// <summary>
        /// Prepares text for embedding between single quotes. Backslashes are doubled first and
        /// then each quote gets a backslash, so the backslash added before a quote is not itself
        /// doubled: O'Neil becomes O\'Neil and a\b becomes a\\b. Null is returned as is, and string
        /// concatenation then turns it into '' in the SQL.
        /// </summary>
        private static string EscaparSQL(string valor)
        {
            return (valor == null) ? valor : valor.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Rewrites a numeric string as invariant-culture text with a dot separator, independent of
        /// the es-MX thread culture set elsewhere in this class. Float style allows a sign, a
        /// decimal point and an exponent but no thousands separator, so '1e3' gives 1000 while
        /// '1,000', empty text and null all throw. Decimal keeps its scale, so '16.0000' stays
        /// '16.0000'.
        /// </summary>
        private static string NumeroSQL(string valor)
        {
            return decimal.Parse(valor, NumberStyles.Float, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }
        #endregion

        #region "* Servicio Web desde DMS *"
        /// <summary>
        /// Removes one ticket on the service for this RFC and branch and returns the raw reply;
        /// FW_WindowsService_TriggerDownload reads its Respuesta field with JSONParser.
        /// </summary>
        public string FW_EliminarTicket(string folioTicket)
        {
            string _resultado = _client.FW_EliminarTicket(_userName, _password, _rfc, _codigoSucursal, folioTicket);

            return _resultado;
        }

        /// <summary>
        /// Same scope as FW_EliminarTicket, but removes many folios in a single call.
        /// </summary>
        public string FW_EliminarTicketArreglo(string[] foliosTickets)
        {
            string _resultado = _client.FW_EliminarTicketArreglo(_userName, _password, _rfc, _codigoSucursal, foliosTickets);

            return _resultado;
        }

        /// <summary>
        /// Calls the service's FW_EliminarTickets with no folio list, so the scope is only RFC and
        /// branch.
        /// </summary>
        public string FW_LimpiarTickets()
        {
            string _resultado = _client.FW_EliminarTickets(_userName, _password, _rfc, _codigoSucursal);

            return _resultado;
        }

        public string FW_MarcarTicket(string folioTicket, int estatus)
        {
            // Estatus:
            // Por facturar = 1, Facturado = 3, EnFacturaGlobalSAT = 2.
            string _resultado = _client.FW_MarcarTicket(_userName, _password, _rfc, _codigoSucursal, folioTicket, estatus);

            return _resultado;
        }

        public string FW_MarcarTicketsArreglo(string[] foliosTickets, int estatus)
        {
            // Estatus:
            // Por facturar = 1, Facturado = 3, EnFacturaGlobalSAT = 2.
            string _resultado = _client.FW_MarcarTicketsArreglo(_userName, _password, _rfc, _codigoSucursal, foliosTickets, estatus);

            return _resultado;
        }

        /// <summary>
        /// Registers a ticket on the service with its comprobante id, status, year, returns amount
        /// and key; status values follow the comment below.
        /// </summary>
        public string FW_GuardarTicket(string folioTicket, string comprobanteID, int estatus, int año, decimal devoluciones, string clave)
        {
            // Estatus:
            // Por facturar = 1, Facturado = 3, EnFacturaGlobalSAT = 2.
            string _resultado = _client.FW_GuardarTicket(_userName, _password, _rfc, _codigoSucursal, folioTicket, comprobanteID, estatus, año, devoluciones, clave);

            return _resultado;
        }

        /// <summary>
        /// The service's array is returned untouched; no entry is parsed here.
        /// </summary>
        public string[] FW_ObtenerTicketsConEstatus()
        {
            string[] _tickets = _client.FW_ObtenerTicketsConEstatus(_userName, _password, _rfc, _codigoSucursal);

            return _tickets;
        }

        /// <summary>
        /// Asks only about the folios passed in, for this RFC and branch.
        /// </summary>
        public string[] FW_ObtenerTicketsConEstatusArreglo(string[] arregloTickets)
        {
            string[] _tickets = _client.FW_ObtenerTicketsConEstatusArreglo(_userName, _password, _rfc, _codigoSucursal, arregloTickets);

            return _tickets;
        }

        /// <summary>
        /// Differs from FW_ObtenerTicketsConEstatus only by sending an empty branch code instead of
        /// _codigoSucursal.
        /// </summary>
        public string[] FW_ObtenerTicketsConEstatus_SoloWinService()
        {
            string[] _tickets = _client.FW_ObtenerTicketsConEstatus(_userName, _password, _rfc, "");

            return _tickets;
        }

        /// <summary>
        /// Status 1 is TicketsEstatus.PorFacturar.
        /// </summary>
        public string[] FW_ObtenerTicketsPorFacturar()
        {
            string[] _tickets = _client.FW_ObtenerTicketsPorEstatus(_userName, _password, _rfc, _codigoSucursal, 1);

            return _tickets;
        }

        /// <summary>
        /// Status 3 is TicketsEstatus.Facturado.
        /// </summary>
        public string[] FW_ObtenerTicketsFacturados()
        {
            string[] _tickets = _client.FW_ObtenerTicketsPorEstatus(_userName, _password, _rfc, _codigoSucursal, 3);

            return _tickets;
        }

        /// <summary>
        /// Any integer is forwarded as is; the meaningful values are those of TicketsEstatus.
        /// </summary>
        public string[] FW_ObtenerTicketsPorEstatus(int estatus)
        {
            string[] _tickets = _client.FW_ObtenerTicketsPorEstatus(_userName, _password, _rfc, _codigoSucursal, estatus);

            return _tickets;
        }

        /// <summary>
        /// Makes the same service call as FW_ObtenerTicketsFacturados.
        /// FW_WindowsService_TriggerDownload uses this one, and it strips any '@' suffix from the
        /// entries returned.
        /// </summary>
        public string[] FW_ObtenerTicketsFacturados_SoloWinService()
        {
            string[] _tickets = _client.FW_ObtenerTicketsPorEstatus(_userName, _password, _rfc, _codigoSucursal, 3);

            return _tickets;
        }

        /// <summary>
        /// Reads the PSE user and password from tblServiciosElec and the certificate, key and key
        /// password from tblparametrosgenerales, each by a separate scalar query. It then sends
        /// them with the activation folio to the service. If either table holds several rows, the
        /// value used is whichever one ExecuteScalar returns.
        /// </summary>
        public string FW_GuardarEmisor(string folioInternoActivacion)
        {
            Repository repository = new Repository(_connectionStringDSN, _connectionStringAsistencia);
            string _usuarioPSE = string.Empty;
            string _passwordPSE = string.Empty;

            _usuarioPSE = repository.ExecuteScalar<string>("SELECT PSE_USUARIO FROM tblServiciosElec;");
            _passwordPSE = repository.ExecuteScalar<string>("SELECT PSE_PASSWORD FROM tblServiciosElec;");

            string _certificado = repository.ExecuteScalar<string>("SELECT FE_CERTIFICADO FROM tblparametrosgenerales;");
            string _llave = repository.ExecuteScalar<string>("SELECT FE_LLAVE       FROM tblparametrosgenerales;");
            string _llavePassword = repository.ExecuteScalar<string>("SELECT FE_LLAVEPWD    FROM tblparametrosgenerales;");

            string _resultado = _client.FW_GuardarEmisor(_userName, _password, _rfc, _usuarioPSE, _passwordPSE, _certificado, _llave, _llavePassword, folioInternoActivacion);

            return _resultado;
        }

        /// <summary>
        /// Performs the same five reads as FW_GuardarEmisor and adds the concept text and product
        /// key, passed straight to the V2 service call.
        /// </summary>
        public string FW_GuardarEmisorV2(string folioInternoActivacion, string concepto, string claveProducto)
        {
            Repository repository = new Repository(_connectionStringDSN, _connectionStringAsistencia);
            string _usuarioPSE = string.Empty;
            string _passwordPSE = string.Empty;

            _usuarioPSE = repository.ExecuteScalar<string>("SELECT PSE_USUARIO FROM tblServiciosElec;");
            _passwordPSE = repository.ExecuteScalar<string>("SELECT PSE_PASSWORD FROM tblServiciosElec;");

            string _certificado = repository.ExecuteScalar<string>("SELECT FE_CERTIFICADO FROM tblparametrosgenerales;");
            string _llave = repository.ExecuteScalar<string>("SELECT FE_LLAVE       FROM tblparametrosgenerales;");
            string _llavePassword = repository.ExecuteScalar<string>("SELECT FE_LLAVEPWD    FROM tblparametrosgenerales;");

            string _resultado = _client.FW_GuardarEmisorV2(_userName, _password, _rfc, _usuarioPSE, _passwordPSE, _certificado, _llave, _llavePassword, folioInternoActivacion, concepto, claveProducto);

            return _resultado;
        }

        /// <summary>
        /// Asks the service for the next folio for this RFC; no branch code is sent.
        /// </summary>
        public string FW_ObtenerSiguienteFolio()
        {
            string _folio = _client.FW_ObtenerSiguienteFolio(_userName, _password, _rfc);

            return _folio;
        }

        /// <summary>
        /// Sends the time-zone text for this RFC and branch and returns the service's reply; the
        /// local holds that reply even though it is named as a folio.
        /// </summary>
        public string FW_AsignarZonaHoraria(string zonaHoraria)
        {
            string _folio = _client.FW_AsignarZonaHoraria(_userName, _password, _rfc, _codigoSucursal, zonaHoraria);

            return _folio;
        }

        /// <summary>
        /// Copies one stamped CFDI into local invoice tables and marks the sale invoiced.
        /// folioTicket is the sale reference (REF_DOC), while strFolioTicket, read from the XML
        /// Folio attribute, keys the invoice rows. Each table is cleared for that invoice folio
        /// before its insert, so a second run for the same CFDI replaces rows instead of adding
        /// them. Returns true whenever it reaches the end; a missing node or attribute, a parse
        /// error or a database error escapes as an exception for the caller to log.
        /// </summary>
        private bool FW_GuardarXmlCFDi_en_PDVtblFacturacion(string folioTicket, string xmlCFDiSAT)
        {
            // The thread culture changes to es-MX and is not restored, so it remains for the rest
            // of the thread. Here it governs Convert.ToDecimal, Convert.ToDateTime and
            // ToString("F04"), while NumeroSQL always uses the invariant culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("es-MX", false);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("es-MX", false);

            Repository repository = new Repository(_connectionStringDSN, _connectionStringAsistencia);
            string strSQL = string.Empty;

            #region "* Procesar archivo XML *"
            XmlDocument documento = new XmlDocument();
            // With a null resolver, LoadXml does not fetch external resources the document refers
            // to, such as a DTD.
            documento.XmlResolver = null;
            documento.LoadXml(xmlCFDiSAT);

            XmlNamespaceManager nsmgr = new XmlNamespaceManager(documento.NameTable);
            //cfdi
            string _versionCFDi = documento.DocumentElement.Attributes["Version"].Value;
            // Version 3.3 selects the version-3 namespace; any other value, including 4.0, selects
            // the version-4 namespace.
            int _cdfiVersion = 1;
            if (_versionCFDi == "3.3")
            {
                _cdfiVersion = 3;
                nsmgr.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/3");
                nsmgr.AddNamespace("tfd", "http://www.sat.gob.mx/TimbreFiscalDigital");
            }
            else
            {
                _cdfiVersion = 4;
                nsmgr.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/4");
                nsmgr.AddNamespace("tfd", "http://www.sat.gob.mx/TimbreFiscalDigital");
            }

            string strFolioTicket = documento.SelectSingleNode("//*").Attributes["Folio"].Value;
            // Ends up holding the running sum of line tax amounts and is passed as the IVA value
            // of the header insert (IVA_DOC), not as a subtotal.
            string strSubtotal = "0.0000";

            // Declared outside the concept loop, so it accumulates across every concept rather
            // than per line.
            decimal impuestosRenglonesCFDi = 0;

            #region "Guardar Renglones de Tabla FacturasRen"
            // Old lines for this invoice folio are removed first so that renumbering from 1 does
            // not collide with a previous run.
            strSQL = LimpiarTBLFacturasREN(strFolioTicket);
            repository.ExecuteNonQery(strSQL, PSDataSources.ConexionGlobal);

            int _numMovRenCFDi = 1;
            // Compared below with the sale's line count: per-line discount, lot and expiry are
            // copied from tblRenVentas only when both counts are equal.
            int _cantidadPartidas = documento.SelectNodes("//cfdi:Comprobante/cfdi:Conceptos/*", nsmgr).Count;

            strSQL = "SELECT COUNT(*) AS CantidadPartidas FROM tblRenVentas WHERE REF_DOC = '" + EscaparSQL(folioTicket) + "'";
            int _cantidadPartidasNV = repository.ExecuteScalar<int>(strSQL);

            // One tblFacturasRen row is written per child of Conceptos, numbered from 1 in
            // document order.
            foreach (XmlNode conceptoNode in documento.SelectNodes("//cfdi:Comprobante/cfdi:Conceptos/*", nsmgr))
            {
                string _articuloCodigo = conceptoNode.Attributes["NoIdentificacion"].Value;
                string _cantidadArticulo = conceptoNode.Attributes["Cantidad"].Value;
                string _precioUnitario = conceptoNode.Attributes["ValorUnitario"].Value;
                string _codigoUnidad = conceptoNode.Attributes["Unidad"].Value;
                string _claveUnidad = conceptoNode.Attributes["ClaveUnidad"].Value;
                // A unit longer than four characters is replaced by the local unit code mapped to
                // the CFDI ClaveUnidad; a shorter one is kept. Either way the result then goes
                // through the trailing-parentheses cleanup below.
                if (_codigoUnidad.Length > 4)
                {
                    strSQL = "SELECT COD_UND FROM tblCatUnidades WHERE CVE_CFDI = '" + EscaparSQL(_claveUnidad) + "'";
                    _codigoUnidad = repository.ExecuteScalar<string>(strSQL);
                }


                // Limpiar Unidad
                string reverseCadena = ReverseString(_codigoUnidad);
                // The check works on the reversed text. ')' at position 0 means the unit ends with
                // ')', and '(' right before a space means ' (' precedes it, in which case
                // everything from that ' (' on is dropped. Trace: 'KG (AB)' reversed is ')BA( GK';
                // ')' is at 0, '(' at 3 and the space at 4, so Substring(5) gives 'GK', which
                // reverses back to 'KG'. IndexOf finds the first match in the reversed text, so
                // only the last parenthesized group counts, and any other unit stays unchanged.
                int indArroba = reverseCadena.IndexOf(')');
                int indSpace = reverseCadena.IndexOf(' ');
                int indPar = reverseCadena.IndexOf('(');
                if (indArroba == 0 && ((indPar + 1) == indSpace))
                    reverseCadena = reverseCadena.Substring(indSpace + 1);
                _codigoUnidad = ReverseString(reverseCadena);
                // Impuesto default en Traslado
                string _impuesto_1_Art = "0.0000"; // Campos en CFDi: TasaOCuota | Importe | Impuesto
                // Only the first tax slot is filled from the CFDI; the second slot and its code
                // stay zero for every line.
                string _impuesto_2_Art = "0.0000";
                string _impuesto_Importe = "0.0000";
                string _codigo_1_Impuesto = "0";
                string _impuesto_1_Regis = "0.0000";
                string _impuesto_2_Regis = "0.0000";
                string _codigo_2_Impuesto = "0";
                string _porcentajeDescto = "0.0000";

                // The search runs on a clone of the concept, so the '//' path is resolved inside
                // that detached copy rather than across the whole document. When a concept has
                // several Traslado entries, rate, amount and tax code keep the last entry's
                // values, while every Importe is added to the running tax sum.
                foreach (XmlNode impuestoTrasladoNode in conceptoNode.Clone().SelectNodes("//cfdi:Impuestos/cfdi:Traslados/*", nsmgr))
                {
                    // TasaOCuota and Importe fall back to '0' when absent, but Impuesto is read
                    // without a check and must exist on each Traslado.
                    _impuesto_1_Art = (impuestoTrasladoNode.Attributes["TasaOCuota"] != null ? impuestoTrasladoNode.Attributes["TasaOCuota"].Value : "0");
                    _impuesto_Importe = (impuestoTrasladoNode.Attributes["Importe"] != null ? impuestoTrasladoNode.Attributes["Importe"].Value : "0");
                    _codigo_1_Impuesto = impuestoTrasladoNode.Attributes["Impuesto"].Value; // Contiene una clave de impuesto
                    _impuesto_1_Regis = _impuesto_Importe;
                    // Parsed under the es-MX culture set above, whose decimal separator is a dot.
                    // Example: traslado amounts 16.00 on the first concept and 8.00 on the second
                    // make strSubtotal '16.0000' after the first concept and '24.0000' after the
                    // second.
                    impuestosRenglonesCFDi += Convert.ToDecimal(_impuesto_Importe);
                }

                strSubtotal = impuestosRenglonesCFDi.ToString("F04");
                // GeneraInsertSQLFacturasREN turns a null or empty equivalence into 1.
                strSQL = "SELECT EQV_UND FROM tblUndCosPreArt WHERE COD1_ART = '" + EscaparSQL(_articuloCodigo) + "' AND COD_UND = '" + EscaparSQL(_codigoUnidad) + "'";
                string _equivalenciaUnidad = repository.ExecuteScalar<string>(strSQL);
                string _codigoMoneda = "1";
                string _tipoCambio = "1";
                string _descuento_X_Articulo = "0.0000";
                string _importeSinDescto = "0.0000";
                // The line amount column receives the unit value, the same figure as the price
                // column.
                string _importe_Art = conceptoNode.Attributes["ValorUnitario"].Value;
                string _desctoGeneralImporte_X_Articulo = "0.0000";
                string _numeroLote = "";
                // Default expiry in yyyyMMdd form, kept when no sale line is matched.
                string _fechaDeCaducidad = "18000101";
                string _codigoUnidadCFDi = conceptoNode.Attributes["ClaveUnidad"].Value;
                string _folioNotaVenta = folioTicket;
                string _claveArticuloCFDi = conceptoNode.Attributes["ClaveProdServ"].Value;
                string _impuestoIntegradoRenglon = "0.0000";

                if (_cantidadPartidas == _cantidadPartidasNV)
                {
                    // A sale line is matched by sale reference, article code and quantity. If
                    // several rows match, only the first is used, and if none match the defaults
                    // above remain. FEC_CAD goes through its es-MX text form and is written back
                    // as yyyyMMdd.
                    strSQL = "SELECT DECTO_ADI, IMP_SINDESC, POR_DES, NUM_LOT, FEC_CAD FROM tblRenVentas WHERE REF_DOC='" + EscaparSQL(folioTicket) + "' AND COD1_ART = '" + EscaparSQL(_articuloCodigo) + "' AND CAN_ART = " + NumeroSQL(_cantidadArticulo);
                    DataTable dtLeerRenVtas = repository.FillRecordSet(strSQL);
                    if (dtLeerRenVtas.Rows.Count > 0)
                    {
                        _desctoGeneralImporte_X_Articulo = dtLeerRenVtas.Rows[0]["DECTO_ADI"].ToString();
                        _importeSinDescto = dtLeerRenVtas.Rows[0]["IMP_SINDESC"].ToString();
                        _descuento_X_Articulo = dtLeerRenVtas.Rows[0]["POR_DES"].ToString();
                        _numeroLote = dtLeerRenVtas.Rows[0]["NUM_LOT"].ToString();
                        _fechaDeCaducidad = Convert.ToDateTime(dtLeerRenVtas.Rows[0]["FEC_CAD"].ToString()).ToString("yyyyMMdd");
                    }
                }
                strSQL = GeneraInsertSQLFacturasREN(strFolioTicket, _articuloCodigo, _cantidadArticulo, _precioUnitario,
                    _codigoUnidad, _porcentajeDescto, _impuesto_1_Art, _impuesto_2_Art, _equivalenciaUnidad, _desctoGeneralImporte_X_Articulo,
                    _codigoMoneda, _impuesto_1_Regis, _impuesto_2_Regis, _codigo_1_Impuesto, _codigo_2_Impuesto, _impuesto_Importe,
                    _tipoCambio, _numMovRenCFDi.ToString(), _importeSinDescto, _descuento_X_Articulo, _importe_Art,
                    _numeroLote, _fechaDeCaducidad, _codigoUnidadCFDi, _folioNotaVenta, _claveArticuloCFDi, _impuestoIntegradoRenglon);
                repository.ExecuteNonQery(strSQL, PSDataSources.ConexionGlobal);
                // Incremented after each insert so NUM_MOV follows the concept order.
                _numMovRenCFDi++;
            }
            #endregion

            #region "Guardar Encabezado de Tabla FacturasEnc"
            // Fecha has the form yyyy-MM-ddTHH:mm:ss, so characters 0 to 9 give the date here and
            // characters 11 to 18 give the time used for HORA_FAC.
            string _fechaFactura = documento.SelectSingleNode("//*").Attributes["Fecha"].Value.Substring(0, 10);
            string _cliRFCcfdi = documento.SelectSingleNode("//cfdi:Comprobante/cfdi:Receptor", nsmgr).Attributes["Rfc"].Value;
            // The customer is looked up by receiver RFC among rows with COD_STS 2, ordered newest
            // first. When no code comes back, the header uses the PUBLIC customer code.
            strSQL = "SELECT COD_CLI FROM tblCatClientes WHERE RFC_CLI = '" + EscaparSQL(_cliRFCcfdi) + "' AND COD_STS = 2 ORDER BY FEC_ING DESC;";
            string _clVendedor_CatClientes = repository.ExecuteScalar<string>(strSQL);
            if (string.IsNullOrEmpty(_clVendedor_CatClientes)) _clVendedor_CatClientes = "PUBLIC";
            string _codigoCliente = _clVendedor_CatClientes;
            string _subTotal = documento.SelectSingleNode("//*").Attributes["SubTotal"].Value;
            string _total = documento.SelectSingleNode("//*").Attributes["Total"].Value;
            string _estatus = "2";
            string _folioGeneral = strFolioTicket;
            string _descuentoGeneral = "0.0000";
            string _cargo1 = "0.0000";
            string _codigoSucursal = this._codigoSucursal;
            string _impuestoTotal_X_Ticket = "0.0000";
            string _impuestoIntegradoTotal = "0.0000";
            string _importeCredito = "0.0000";
            string _codigoEmpresa = "1";
            string _fechaVenc = _fechaFactura;
            string _credito_FLAG = "0";
            strSQL = "SELECT TOTAL_TIP AS TotalTip FROM tblGralVentas WHERE REF_DOC = '" + EscaparSQL(folioTicket) + "'";
            // A null scalar result becomes '0.0000' so NumeroSQL has a number to parse.
            string _propinaTotal = repository.ExecuteScalar<string>(strSQL) ?? "0.0000";
            string _enviado_FLAG = "0";
            string _horaFactura = documento.SelectSingleNode("//*").Attributes["Fecha"].Value.Substring(11, 8);
            // FOLIO_DIG is stored as the literal text 'uuid'; the real UUID is written to
            // tblFacturaElectronica further down.
            string _folioDigital = "uuid";
            // The payment method comes from the service for the sale folio, not from the XML. Any
            // reply longer than three characters is replaced by ERR.
            string _SAT_metodoPago = FW_Obtener_CFDi_MP(folioTicket);
            if (_SAT_metodoPago.Length > 3) _SAT_metodoPago = "ERR";

            // FormaPago must be present on the root here. It is passed as the CTA_PAGO argument of
            // the header insert, while _SAT_metodoPago fills SAT_MPAGO.
            string _SAT_formaPago = documento.SelectSingleNode("//*").Attributes["FormaPago"].Value;
            string _dependenciaDestino = "";
            string _dependenciaEntrega = "0";
            string _SAT_UsoCFDi = documento.SelectSingleNode("//cfdi:Comprobante/cfdi:Receptor", nsmgr).Attributes["UsoCFDI"].Value;
            string _conf_CFDi = "";

            // The header is replaced only after every line was inserted, so if a line insert
            // throws, the previous header stays in place.
            strSQL = LimpiarTBLFacturasENC(strFolioTicket);
            repository.ExecuteNonQery(strSQL, PSDataSources.ConexionGlobal);
            // strSubtotal fills the IVA parameter, so IVA_DOC gets the summed line tax amounts,
            // while _subTotal from the XML fills SUB_DOC.
            strSQL = GeneraInsertSQLFacturasENC(strFolioTicket, _fechaFactura, _codigoCliente, _subTotal, strSubtotal,
                _total, _estatus, _folioGeneral, _descuentoGeneral, _cargo1, _codigoSucursal, _impuestoTotal_X_Ticket,
                _impuestoIntegradoTotal, _importeCredito, _codigoEmpresa, _fechaVenc, _credito_FLAG, _propinaTotal,
                _enviado_FLAG, _horaFactura, _folioDigital, _SAT_metodoPago, _SAT_formaPago, _dependenciaDestino,
                _dependenciaEntrega, _SAT_UsoCFDi, _conf_CFDi);
            repository.ExecuteNonQery(strSQL, PSDataSources.ConexionGlobal);
            #endregion

            #region "Guardar Llave de Comprobante Fiscal en tblFacturaElectronica"
            strSQL = LimpiarTBLFacturaElectronica(strFolioTicket);
            repository.ExecuteNonQery(strSQL, PSDataSources.ConexionGlobal);

            string _folioInterno = strFolioTicket;
            // Fixed series text stored for every invoice on both paths that write
            // tblFacturaElectronica.
            string _serieFiscal = "única";
            string _folioFiscal = strFolioTicket;
            string _noAprobacion = "0";
            string _selloFE = documento.SelectSingleNode("//cfdi:Comprobante/cfdi:Complemento/tfd:TimbreFiscalDigital", nsmgr).Attributes["SelloCFD"].Value;
            // The original string is fetched from the service with the sale folio, not the invoice
            // folio.
            string _cadenaOriginal = FW_ObtenerCadenaOriginal(folioTicket);
            // The first four characters of FechaTimbrado, the stamp year, are stored as a number
            // through NumeroSQL.
            string _anyoAprobacion = documento.SelectSingleNode("//cfdi:Comprobante/cfdi:Complemento/tfd:TimbreFiscalDigital", nsmgr).Attributes["FechaTimbrado"].Value.ToString().Substring(0, 4);
            string _tipoComprobante = "1";
            string _estatusFE = "0";
            string _mensajeFE = "";
            string _noCertificado = documento.SelectSingleNode("//cfdi:Comprobante", nsmgr).Attributes["NoCertificado"].Value;
            string _timbreUUID = documento.SelectSingleNode("//cfdi:Comprobante/cfdi:Complemento/tfd:TimbreFiscalDigital", nsmgr).Attributes["UUID"].Value;
            string _fechaTimbrado = documento.SelectSingleNode("//cfdi:Comprobante/cfdi:Complemento/tfd:TimbreFiscalDigital", nsmgr).Attributes["FechaTimbrado"].Value;
            string _selloSAT = documento.SelectSingleNode("//cfdi:Comprobante/cfdi:Complemento/tfd:TimbreFiscalDigital", nsmgr).Attributes["SelloSAT"].Value;
            string _certificadoSAT = documento.SelectSingleNode("//cfdi:Comprobante/cfdi:Complemento/tfd:TimbreFiscalDigital", nsmgr).Attributes["NoCertificadoSAT"].Value;
            string _regimenes = documento.SelectSingleNode("//cfdi:Comprobante/cfdi:Emisor", nsmgr).Attributes["RegimenFiscal"].Value;
            // The UNION adds every active regimen code to the one matching the CFDI regimen, and
            // ExecuteScalar keeps a single value; which row that is depends on how the database
            // orders the union.
            strSQL = "SELECT COD_REGIMEN FROM tblRegimenEmpresa WHERE CFDI_REGIMEN = '" + EscaparSQL(_regimenes) + "' AND ACTIVO <> 0 UNION SELECT COD_REGIMEN FROM tblRegimenEmpresa WHERE ACTIVO <> 0;";
            _regimenes = repository.ExecuteScalar<string>(strSQL);
            string _condicionesPago = documento.SelectSingleNode("//cfdi:Comprobante", nsmgr).Attributes["CondicionesDePago"]?.Value ?? ""; // optional in a CFDI
            string _metodoPago = _SAT_metodoPago;

            string _lugarDeExpedicion = "0";
            // Fixed account text on this path; FW_AgregaFacturaElectronica stores empty text
            // instead.
            string _numCtaPago = "No I";

            string _tipoMoneda = documento.SelectSingleNode("//cfdi:Comprobante", nsmgr).Attributes["Moneda"].Value;
            string _esConciliada = "0";

            string _cvePagoSAT = string.Empty;
            // FormaPago is optional for this column and left empty when absent.
            if (documento.SelectSingleNode("//cfdi:Comprobante", nsmgr).Attributes["FormaPago"] != null)
                _cvePagoSAT = documento.SelectSingleNode("//cfdi:Comprobante", nsmgr).Attributes["FormaPago"].Value;

            strSQL = GeneraInsertSQLFacturaElectronica(_folioInterno, _serieFiscal, _folioFiscal, _noAprobacion, _selloFE,
                _cadenaOriginal, _anyoAprobacion, _tipoComprobante, _estatusFE, _mensajeFE,
                _noCertificado, _timbreUUID, _fechaTimbrado, _selloSAT, _certificadoSAT, _regimenes,
                _condicionesPago, _metodoPago, _numCtaPago, _lugarDeExpedicion, _tipoMoneda, _esConciliada, _cvePagoSAT);
            repository.ExecuteNonQery(strSQL, PSDataSources.ConexionGlobal);
            #endregion

            #region "Guardar Folios de Facturas por Nota de Venta"
            // Any earlier link for this invoice folio is removed before one sale-to-invoice link
            // is inserted, with TOTAL_NV set to the CFDI total.
            repository.ExecuteNonQery("DELETE FROM tblNotasPorFactura WHERE FOLIO_FACT = ?", PSDataSources.ConexionGlobal, strFolioTicket);
            strSQL = "INSERT tblNotasPorFactura SELECT '" + EscaparSQL(folioTicket) + "' AS FOLIO_NV, '" + EscaparSQL(strFolioTicket) + "' AS FOLIO_FACT, " + NumeroSQL(_total) + " AS TOTAL_NV;";
            repository.ExecuteNonQery(strSQL, PSDataSources.ConexionGlobal);
            #endregion

            #region "Actualizar Cobros/Abonos por Factura"
            // Charges and payments recorded against the sale are pointed at the invoice folio.
            strSQL = "UPDATE tblEncCargosAbonos SET FOL_FACT = '" + EscaparSQL(strFolioTicket) + "' WHERE FOL_DOC = '" + EscaparSQL(folioTicket) + "';";
            repository.ExecuteNonQery(strSQL, PSDataSources.ConexionGlobal);
            #endregion

            #region "Actualizar estatus de Ticket"
            // Setting both status columns to 3 marks the sale as invoiced locally, the same value
            // as TicketsEstatus.Facturado.
            strSQL = "UPDATE tblGralVentas SET STS_DOC = 3, FACTWEB_STS = 3 WHERE REF_DOC = '" + EscaparSQL(folioTicket) + "';";
            repository.ExecuteNonQery(strSQL, PSDataSources.ConexionGlobal);
            #endregion
            #endregion

            return true;
        }

        /// <summary>
        /// Recursive: each call reverses the tail and appends the first character, so 'abc' becomes
        /// 'cb' + 'a'. Recursion depth is the length minus one, and null throws on Length.
        /// </summary>
        public static string ReverseString(string str)
        {
            return ((str.Length > 1) ? (ReverseString(str.Substring(1)) + str[0]) : str);
        }

        #region "GuardarenTablasFacturasENC"
        /// <summary>
        /// Removes the header row for an invoice folio so that it can be inserted again.
        /// </summary>
        private string LimpiarTBLFacturasENC(string strFolioFactura)
        {
            return "DELETE FROM tblFacturasEnc WHERE FOLIO_FAC = '" + EscaparSQL(strFolioFactura) + "';";
        }

        /// <summary>
        /// Builds an INSERT ... SELECT of literal values with no column list, so the value order
        /// must match the column order of tblFacturasEnc. Text goes through EscaparSQL and numbers
        /// through NumeroSQL, which throws on empty or non-numeric text. Concept, user, note,
        /// retention, cancellation and accounting columns are fixed literals.
        /// </summary>
        private string GeneraInsertSQLFacturasENC(string strFolioFactura, string strFechaFactura, string strCodCliente, string strSubtotal, string strIVA, string strTotal, string strEstatus, string strFolioGral, string strDesuento, string strCargoVenta, string strCodSucursal, string strImpuestoTot, string strImptoIntegrado, string strImporteCred, string strCodigoEmpresa, string strFechaVenc, string strCredito_FLAG, string strPropinaTotal, string strEnviado_FLAG, string strHoraFactura, string strFolioDigital, string strSATMetodoPago, string strSATCuentaPago, string strDependenciaDestino, string strDependenciaEntrega, string strSATUsoCFDi, string strCONF_CFDI)
        {
            return "INSERT tblFacturasEnc SELECT '" + EscaparSQL(strFolioFactura) + "' AS FOLIO_FAC, '" + EscaparSQL(strFechaFactura) + "' AS FEC_FAC, '" + EscaparSQL(strCodCliente) + "' AS COD_CLI, 'FACT' AS COD_CON, " + NumeroSQL(strSubtotal) + " AS SUB_DOC, " + NumeroSQL(strIVA) + " AS IVA_DOC, " + NumeroSQL(strTotal) + " AS TOT_DOC, " + NumeroSQL(strEstatus) + " AS STS_DOC, '" + EscaparSQL(strFolioGral) + "' AS FOL_GRL, '' AS NOTA, 'SIST' AS COD_USU, " + NumeroSQL(strDesuento) + " AS DES_CLI, " + NumeroSQL(strCargoVenta) + " AS CAR1_VEN, '" + EscaparSQL(strCodSucursal) + "' AS COD_SUCU, " + NumeroSQL(strImpuestoTot) + " AS IMPTO_IMPTOT, " + NumeroSQL(strImptoIntegrado) + " AS IMPTO_INT, " + NumeroSQL(strImporteCred) + " AS IMPORTE_CRED, " + NumeroSQL(strCodigoEmpresa) + " AS COD_EMPRESA, '" + EscaparSQL(strFechaVenc) + "' AS FEC_VENC, " + NumeroSQL(strCredito_FLAG) + " AS CREDITO, " + NumeroSQL(strPropinaTotal) + " AS TOTAL_TIP, " + NumeroSQL(strEnviado_FLAG) + " AS ENVIADO, '" + EscaparSQL(strHoraFactura) + "' AS HORA_FAC, '" + EscaparSQL(strFolioDigital) + "' AS FOLIO_DIG, '" + EscaparSQL(strSATMetodoPago) + "' AS SAT_MPAGO, '" + EscaparSQL(strSATCuentaPago) + "' AS CTA_PAGO, '" + EscaparSQL(strDependenciaDestino) + "' AS DP_DESTINO, " + NumeroSQL(strDependenciaEntrega) + " AS DP_ENTREGA, '" + EscaparSQL(strSATUsoCFDi) + "' AS USO_CFDI, '" + EscaparSQL(strCONF_CFDI) + "' AS CONF_CFDI, '' AS SUSTIT_FACT,0 AS FE_INTEIMP,1 AS FE_DESGIEPS,0 AS PORC_RETIVA,0 AS IMP_RETIVA,0 AS PORC_RETISR,0 AS IMP_RETISR, '1800-01-01' AS FEC_CANC, 0 AS CONTAB, 0 AS CVE_ENT;";
        }
        #endregion

        #region "GuardarenTablasFacturasREN"
        private string LimpiarTBLFacturasREN(string strFolioFactura)
        {
            return "DELETE FROM tblFacturasRen WHERE FOLIO_FAC = '" + EscaparSQL(strFolioFactura) + "';";
        }

        /// <summary>
        /// Uses the same positional INSERT ... SELECT form as the header, so parameter order must
        /// stay aligned with the column aliases. Every numeric parameter must parse under
        /// NumeroSQL.
        /// </summary>
        private string GeneraInsertSQLFacturasREN(string strFolioFactura, string strCodigoArticulo, string strCantidadArticulo, string strPrecioVenta,
            string strCodigoUnidad, string strPorcentajeDescto, string strImpuesto_1_Art, string strImpuesto_2_Art,
            string strEQUIV_Unidad, string strDesctoAdicional, string strCodigoMoneda, string strImpuesto_1_Regis,
            string strImpuesto_2_Regis, string strCodigo_1_Impuesto, string strCodigo_2_Impuesto, string strImpuesto_Importe,
            string strTipoCambio, string strNumDeMovimiento, string strImporteSinDescto, string strDescuentoGeneral, string strPrecioUnitario,
            string strNumeroLote, string strFechaDeCaducidad, string strCodigoUnidadCFDi, string strFolioNotaVenta, string strClaveArtParaCFDi, string strImpuestoIntegradoRenglon)
        {
            string strFormaItemEquivUnidad = "";
            // A null or empty equivalence defaults to 1, which is what happens when the article
            // has no row for that unit.
            if (strEQUIV_Unidad == null)
            {
                strFormaItemEquivUnidad = "1";
            }
            else
            {
                strFormaItemEquivUnidad = strEQUIV_Unidad;
            }
            if (strFormaItemEquivUnidad.Length == 0) strFormaItemEquivUnidad = "1";
            return "INSERT tblFacturasRen SELECT '" + EscaparSQL(strFolioFactura) + "' AS FOLIO_FAC, '" + EscaparSQL(strCodigoArticulo) + "' AS COD1_ART, " + NumeroSQL(strCantidadArticulo) + " AS CAN_ART, " + NumeroSQL(strPrecioVenta) + " AS PCIO_VEN, '" + EscaparSQL(strCodigoUnidad) + "' AS COD_UND, " + NumeroSQL(strPorcentajeDescto) + " AS POR_DES, " + NumeroSQL(strImpuesto_1_Art) + " AS IMP1_ART, " + NumeroSQL(strImpuesto_2_Art) + " AS IMP2_ART, " + NumeroSQL(strFormaItemEquivUnidad) + " AS EQV_UND, " + NumeroSQL(strDesctoAdicional) + " AS DECTO_ADI, " + NumeroSQL(strCodigoMoneda) + " AS COD_MON, " + NumeroSQL(strImpuesto_1_Regis) + " AS IMP1_REG, " + NumeroSQL(strImpuesto_2_Regis) + " AS IMP2_REG, " + NumeroSQL(strCodigo_1_Impuesto) + " AS COD1_IMP, " + NumeroSQL(strCodigo_2_Impuesto) + " AS COD2_IMP, " + NumeroSQL(strImpuesto_Importe) + " AS IMPTO_IMP, " + NumeroSQL(strTipoCambio) + " AS TIP_CAM, " + NumeroSQL(strNumDeMovimiento) + " AS NUM_MOV, " + NumeroSQL(strImporteSinDescto) + " AS IMP_SINDESC, " + NumeroSQL(strDescuentoGeneral) + " AS DCTO_GRAL, " + NumeroSQL(strPrecioUnitario) + " AS PCIO_UNI, '" + EscaparSQL(strNumeroLote) + "' AS NUM_LOT, '" + EscaparSQL(strFechaDeCaducidad) + "' AS FEC_CAD, '" + EscaparSQL(strCodigoUnidadCFDi) + "' AS UND_CFDI, '" + EscaparSQL(strFolioNotaVenta) + "' AS FOLIO_NV, '" + EscaparSQL(strClaveArtParaCFDi) + "' AS CVEART_CFDI, " + NumeroSQL(strImpuestoIntegradoRenglon) + " AS IMPINT_REN, 0 AS COD0_IMP, 0 AS IMP0_ART, 0 AS IMP0_REG,0 AS IMP_RETIVA,0 AS IMP_RETISR,0 AS FE_OBJIMP;";
        }
        #endregion

        #region "GuardarenTablasFacturaElectronica"
        /// <summary>
        /// Removes the fiscal row for an invoice folio so that it can be inserted again.
        /// </summary>
        private string LimpiarTBLFacturaElectronica(string strFolioFactura)
        {
            return "DELETE FROM tblFacturaElectronica WHERE FOLIO_INTERNO = '" + EscaparSQL(strFolioFactura) + "';";
        }

        /// <summary>
        /// Unlike the other builders, this one names its columns, so the values must match this
        /// column list rather than the table order. The original string is escaped once before the
        /// text is built, and FECHA_CANCELA gets a fixed minimum date literal.
        /// </summary>
        private string GeneraInsertSQLFacturaElectronica(string strFolioInterno, string strSerieFiscal, string strFolioFiscal, string strNoAprobacion, string strSelloFE, string strCadenaOriginal, string strAnyoAprobacion, string strTipoComprobante, string strEstatusFE, string strMensajeFE, string strNoCertificado, string strTimbreUUID, string strFechaTimbrado, string strSelloSAT, string strCertificadoSAT, string strRegimenes, string strCondPago, string strMetodoPago, string strNumCtaPago, string strLugarExpedicion, string strTipoMoneda, string strConciliada, string strCvePagoSAT)
        {
            string cadena = strCadenaOriginal;
            cadena = EscaparSQL(cadena);
            return "INSERT INTO tblfacturaelectronica (FOLIO_INTERNO,SERIE_FISCAL,FOLIO_FISCAL,NO_APROBACION,SELLO_FE,CADENA_ORIGINAL,ANO_APROBACION,TIPO_COMPROBANTE,ESTATUS_FE,MENSAJE_FE,NO_CERTIFICADO,TIMBRE_UUID,FECHA_TIMBRADO,SELLO_SAT,CERTIFICADO_SAT,COND_PAGO,METODO_PAGO,NUMCTA_PAGO,LUGAR_EXPED,TIPO_MONEDA,REGIMENES,CONCILIADA,CVEPAGO_SAT,FECHA_CANCELA) VALUES (" +
                    "'" + EscaparSQL(strFolioInterno) + "','" + EscaparSQL(strSerieFiscal) + "','" + EscaparSQL(strFolioFiscal) + "','" + EscaparSQL(strNoAprobacion) + "','" + EscaparSQL(strSelloFE) + "','" + cadena + "'," +
                    "" + NumeroSQL(strAnyoAprobacion) + "," + NumeroSQL(strTipoComprobante) + "," + NumeroSQL(strEstatusFE) + ",'" + EscaparSQL(strMensajeFE) + "','" + EscaparSQL(strNoCertificado) + "','" + EscaparSQL(strTimbreUUID) + "','" + EscaparSQL(strFechaTimbrado) + "','" + EscaparSQL(strSelloSAT) + "','" +
                    "" + EscaparSQL(strCertificadoSAT) + "','" + EscaparSQL(strCondPago) + "','" + EscaparSQL(strMetodoPago) + "','" + EscaparSQL(strNumCtaPago) + "'," + NumeroSQL(strLugarExpedicion) + ",'" + EscaparSQL(strTipoMoneda) + "','" + EscaparSQL(strRegimenes) + "'," + NumeroSQL(strConciliada) + ",'" + EscaparSQL(strCvePagoSAT) + "','0001-01-01T00:00:00');";
        }
        #endregion

        /// <summary>
        /// Asks the service to drop the preview of a comprobante id; the reply is discarded.
        /// </summary>
        public void FW_QuitarVistaPrevia(string comprobanteID)
        {
            _client.FW_QuitarVistaPrevia(_userName, _password, _rfc, comprobanteID);
        }
        #endregion

        #region "* Servicio Web. Windows Service *"
        /// <summary>
        /// Downloads every invoiced ticket from the service into local tables. Returns false if
        /// listing fails, an entry has no usable XML, a save fails or a remote delete is not
        /// confirmed, but it still moves on to the next ticket in each of those cases. A ticket is
        /// deleted remotely only after its local save returned true.
        /// </summary>
        public bool FW_WindowsService_TriggerDownload()
        {
            #region "* Validar si existe el archivo *"
            if (!Directory.Exists(strPath)) // Verificar carpeta
                Directory.CreateDirectory(strPath);

            // One log file per calendar day, named with the yyyyMMdd date.
            fileNameLog = strPath + "\\Events_" + DateTime.Now.ToString("yyyyMMdd") + ".TXT";
            File.AppendAllText(fileNameLog, "  Descargando información de Facturas a BD. " + DateTime.Now.ToString("HH:mm:ss") + Environment.NewLine);
            #endregion

            // Starts true and is only ever set false, so a single failure anywhere makes the whole
            // call return false.
            bool _resultado = true;
            string[] _tickets = new string[0];
            int _numeroArrayContador = 0;

            #region "* Leer Tickets por Descargar del servicio Web *"
            // Any exception from the listing call, not only a network failure, is logged as the
            // no-connection message. _tickets then stays empty, so the loop below does nothing.
            try
            {
                _tickets = FW_ObtenerTicketsFacturados_SoloWinService(); // Carga todos los folios facturados en la nube >> [0]1234...>>[n]4321...
            }
            catch (Exception)
            {
                _resultado = false;
                File.AppendAllText(fileNameLog, "  Error: 9999 " + str_SIN_INTERNET + Environment.NewLine);
            }
            #endregion

            #region "* Descargar Datos de Facturas *"
            _numeroArrayContador = 0;
            foreach (string ticket in _tickets)
            {
                string _folioTicket = ticket;
                // Entries may carry extra data after '@'; only the part before the first '@' is
                // the folio, so '1234@x' yields '1234'.
                if (ticket.Contains("@"))
                {
                    int i = ticket.IndexOf("@");
                    _folioTicket = ticket.Substring(0, i);
                }

                string xmlCFDiSAT = FW_Obtener_CFDi_SAT(_folioTicket);
                if (xmlCFDiSAT == "")
                {
                    File.AppendAllText(fileNameLog, "No fue posible obtener el xml del folio: " + _folioTicket + Environment.NewLine);
                }
                // A reply counts as XML only when it is non-empty and starts with '<'. A non-empty
                // reply that fails this test turns the result false with no log line of its own.
                bool isXML = (!string.IsNullOrEmpty(xmlCFDiSAT) && xmlCFDiSAT.Substring(0, 1).Equals("<"));
                if (!isXML)
                    _resultado = false;
                else
                {
                    Boolean bolAltaTickets = false;
                    // An exception from the save is logged with the folio and leaves
                    // bolAltaTickets false, so it ends up in the failure branch below.
                    try
                    {
                        bolAltaTickets = FW_GuardarXmlCFDi_en_PDVtblFacturacion(_folioTicket, xmlCFDiSAT);
                    }
                    catch (Exception ex)
                    {
                        File.AppendAllText(fileNameLog, ex.ToString() + _folioTicket + Environment.NewLine);
                    }

                    if (!bolAltaTickets)
                    {
                        File.AppendAllText(fileNameLog, "  No se pudo guardar el Folio de Factura: " + _folioTicket + Environment.NewLine);
                        _resultado = false;
                    }
                    else
                    {
                        File.AppendAllText(fileNameLog, "  Se guardó el Folio de Factura: " + _folioTicket + Environment.NewLine);

                        string _jsonTicket = FW_EliminarTicket(_folioTicket);
                        // The Respuesta field of the reply is read with JSONParser.
                        // Convert.ToBoolean accepts only true or false in any case, and this call
                        // sits outside a try, so any other value ends the whole download with an
                        // exception.
                        Boolean _eliminadoTicket = Convert.ToBoolean(JSONParser("Respuesta", _jsonTicket));
                        if (!_eliminadoTicket) _resultado = false;
                        if (_eliminadoTicket)
                            File.AppendAllText(fileNameLog, "  Se eliminó de la nube la Factura: " + _folioTicket + Environment.NewLine);
                        else
                            File.AppendAllText(fileNameLog, "  No se pudo eliminar de la nube la Factura: " + _folioTicket + Environment.NewLine);
                    }
                }

                _numeroArrayContador++;
            }
            #endregion

            // The overall outcome is written to the log before it is returned.
            File.AppendAllText(fileNameLog, "  Respuesta del llamado: " + (_resultado ? "TRUE" : "FALSE") + Environment.NewLine);
            return _resultado;
        }

        /// <summary>
        /// Returns the service's XML text for the folio as is; the caller tests it for emptiness
        /// and for a leading '&lt;'.
        /// </summary>
        private string FW_Obtener_CFDi_SAT(string folioTicket)
        {
            // Recuperar XML del CFDi del Web Service
            string _xmlCFDi = _client.FW_ObtenerXML(_userName, _password, _rfc, _codigoSucursal, folioTicket);

            return _xmlCFDi;
        }

        /// <summary>
        /// Returns the service's payment-method text for the sale folio; the only caller replaces
        /// anything longer than three characters with ERR.
        /// </summary>
        private string FW_Obtener_CFDi_MP(string folioTicket)
        {
            // Recuperar Tipo de Metodo de Pago del Web Service
            string _xmlMP = _client.FW_ObtenerMP(_userName, _password, _rfc, _codigoSucursal, folioTicket);

            return _xmlMP;
        }

        /// <summary>
        /// Pulls one value out of flat JSON text by string search rather than full parsing. The key
        /// must be followed by a colon and exactly one space and must be found after position 0;
        /// otherwise empty text is returned. For Respuesta the value runs up to the next comma. For
        /// any other key it runs up to the next '}', with one character trimmed from each end to
        /// drop the quotes.
        /// </summary>
        private string JSONParser(string paramValue, string fromJSON)
        {
            string _result = string.Empty;

            int i = fromJSON.IndexOf("\"" + paramValue + "\": ", 0);
            if (i > 0)
            {
                // Skips the key's two quotes, the colon and the space. Trace for {"Respuesta":
                // true, ...}: the key is found at 1, i becomes 1+9+4=14, and the next comma at 18
                // gives 'true'. For {"Mensaje": "ok"}: i is 1+7+4=12 and then 13, '}' is at 16 and
                // then 15, which gives 'ok'.
                i += paramValue.Length + 4; //quitar las comillas
                string o = (paramValue.Equals("Respuesta")) ? "," : "}";
                int j = fromJSON.IndexOf(o, i);
                if (o == "}")
                {
                    i++;
                    j--;
                }

                _result = fromJSON.Substring(i, (j - i));
            }

            return _result;
        }

        /// <summary>
        /// Builds a row insert for tblBitacoraFactWeb, the table FW_ProcesarBitacoraFacturaWeb
        /// works through. Operation type, status and sent flag are placed unquoted and without
        /// NumeroSQL, so callers must pass numeric text. The replay only picks rows with status 1
        /// and types 1 to 5.
        /// </summary>
        public string GeneraInsertSQLBitacoraFacturaWeb(string strFolioFactura, string strTipoOperacion, string strNotasVenta, string strFechaHora, string strCodigoUsuario, string strEstatusOperacion, string strCodigoSucursal, string strEnviado)
        {
            return "INSERT tblBitacoraFactWeb SELECT '" + EscaparSQL(strFolioFactura) + "' AS FOL_FACT, " + strTipoOperacion + " AS TIPO_OPE, '" + EscaparSQL(strNotasVenta) + "' AS XML_NOTAS, '" + EscaparSQL(strFechaHora) + "' AS FEC_HOR, '" + EscaparSQL(strCodigoUsuario) + "' AS COD_USU, " + strEstatusOperacion + " AS STS_OPE, '" + EscaparSQL(strCodigoSucursal) + "' AS COD_SUCU, " + strEnviado + " AS ENVIADO;";
        }

        public string FW_ValidarFacturacionTickets(string[] folioTickets)
        {
            // Metodo que verifica que los folios de tickets entregados aún no hayan sido facturados
            return _client.FW_ValidarFacturacionFolios(_userName, _password, _rfc, _codigoSucursal, folioTickets);
        }

        private string FW_ObtenerCadenaOriginal(string folioTicket)
        {
            // Metodo que obtiene la cadena original del comprobante del ticket
            return _client.FW_ObtenerCO(_userName, _password, _rfc, _codigoSucursal, folioTicket);
        }

        /// <summary>
        /// Replays pending log rows in a fixed order of operation types: 1 saves a ticket, 2
        /// deletes tickets, 3 marks tickets with status 2, 4 saves a ticket through the same call
        /// as 1, and 5 resends issuer data. Within each type, rows are taken oldest FEC_HOR first.
        /// A row is deleted only after its remote call succeeds; otherwise it stays for the next
        /// run and the result becomes false.
        /// </summary>
        public bool FW_ProcesarBitacoraFacturaWeb(string version)
        {
            #region "* Validar si existe el archivo *"
            if (!Directory.Exists(strPath)) // Verificar carpeta
                Directory.CreateDirectory(strPath);

            fileNameLog = strPath + "\\Events_" + DateTime.Now.ToString("yyyyMMdd") + ".TXT";
            File.AppendAllText(fileNameLog, "-->Entró a procesar Bitácora de FacturaWeb " + DateTime.Now.ToString("HH:mm:ss") + Environment.NewLine);
            #endregion

            bool _resultado = true;
            string _tipoOperacion = string.Empty;
            string[] _facturas = new string[0];
            Repository repository = new Repository(_connectionStringDSN, _connectionStringAsistencia);
            // FE8 is built from the repository's connection string with an empty second argument
            // and serves all five passes.
            FacturaElectronica8 FE8 = new FacturaElectronica8(repository.ConnectionString, string.Empty);

            // %VAR% is replaced as text by the operation type before each query runs.
            string strSqlQuery = "SELECT FOL_FACT, XML_NOTAS, FEC_HOR FROM tblBitacoraFactWeb WHERE TIPO_OPE = %VAR% AND STS_OPE = 1 ORDER BY FEC_HOR;";
            #region "* Alta de tickets *"
            _tipoOperacion = "1";
            foreach (DataRow drBitacoraWeb in repository.FillRecordSet(strSqlQuery.Replace("%VAR%", _tipoOperacion)).Rows)
            {
                // XML_NOTAS holds comma-separated sale folios. '123' yields one folio, while
                // '123,456' or '123,' yields two, so that row is logged as an error and kept.
                _facturas = ObtenerNotasVentas(drBitacoraWeb["XML_NOTAS"].ToString());

                if (_facturas.Count() == 1)
                {
                    foreach (string _folioTicket in _facturas)
                    {
                        CFDiBuilderV3 CDFi3 = new CFDiBuilderV3(repository.ConnectionString, string.Empty);
                        // The returns amount is computed locally and sent as text, together with
                        // the year of the row's timestamp and the version argument.
                        decimal _devoluciones = CDFi3.ObtenerTickets_DEVOLUCIONES(_folioTicket);
                        DateTime fecha = (DateTime)drBitacoraWeb["FEC_HOR"];
                        Boolean _guardado = FE8.GuardarTicket(version, _folioTicket, fecha.Year
                          , _devoluciones.ToString()
                          , "-N/A-");
                        if (_guardado)
                        {
                            // The row is identified by invoice folio, operation type and timestamp
                            // formatted to whole seconds.
                            string strSQLDelete = GeneraDeleteSQLBitacoraFacturaWeb(drBitacoraWeb["FOL_FACT"].ToString(), _tipoOperacion, string.Format("{0:yyyy-MM-dd HH:mm:ss}", (DateTime)drBitacoraWeb["FEC_HOR"]));
                            repository.ExecuteNonQery(strSQLDelete, PSDataSources.ConexionGlobal);
                            File.AppendAllText(fileNameLog, "   Guardado el Ticket de la NV: " + drBitacoraWeb["XML_NOTAS"].ToString() + " con FOL_FACT = " + drBitacoraWeb["FOL_FACT"].ToString() + Environment.NewLine);
                        }
                        else
                        {
                            _resultado = false;
                            File.AppendAllText(fileNameLog, "   No se pudo guardar ticket de NV: " + drBitacoraWeb["XML_NOTAS"].ToString() + " con FOL_FACT = " + drBitacoraWeb["FOL_FACT"].ToString() + Environment.NewLine);
                        }
                    }
                }
                else
                {
                    _resultado = false;
                    File.AppendAllText(fileNameLog, "   ERR: Considerar registro con varias NV's con FOL_FACT = " + drBitacoraWeb["FOL_FACT"].ToString() + Environment.NewLine);
                }
            }
            #endregion

            #region "* Baja de tickets *"
            _tipoOperacion = "2";
            foreach (DataRow drBitacoraWeb in repository.FillRecordSet(strSqlQuery.Replace("%VAR%", _tipoOperacion)).Rows)
            {
                // Doubled commas are collapsed in a single pass before the list is sent, so 'A,,B'
                // is sent as 'A,B'.
                Boolean _eliminadoTickets = FE8.EliminarTicketsArreglo(drBitacoraWeb["XML_NOTAS"].ToString()
                                                    .Replace(",,", ","));
                if (_eliminadoTickets)
                {
                    string strSQLDelete = GeneraDeleteSQLBitacoraFacturaWeb(drBitacoraWeb["FOL_FACT"].ToString(), _tipoOperacion, string.Format("{0:yyyy-MM-dd HH:mm:ss}", (DateTime)drBitacoraWeb["FEC_HOR"]));
                    repository.ExecuteNonQery(strSQLDelete, PSDataSources.ConexionGlobal);
                    File.AppendAllText(fileNameLog, "   Eliminados Ticket(s): " + drBitacoraWeb["XML_NOTAS"].ToString() + " con FOL_FACT = " + drBitacoraWeb["FOL_FACT"].ToString() + Environment.NewLine);
                }
                else
                {
                    _resultado = false;
                    File.AppendAllText(fileNameLog, "   No se pudo eliminar Ticket(s) de la NV: " + drBitacoraWeb["XML_NOTAS"].ToString() + " con FOL_FACT = " + drBitacoraWeb["FOL_FACT"].ToString() + Environment.NewLine);
                }

            }
            #endregion

            #region "* Enviar a Esperando sat..! *"
            _tipoOperacion = "3";
            foreach (DataRow drBitacoraWeb in repository.FillRecordSet(strSqlQuery.Replace("%VAR%", _tipoOperacion)).Rows)
            {
                // Status 2 is TicketsEstatus.EnFacturaGlobalSAT.
                Boolean ventaG = FE8.MarcarTicketsArreglo(drBitacoraWeb["XML_NOTAS"].ToString()
                                                .Replace(",,", ","), 2);
                if (ventaG)
                {
                    string strSQLDelete = GeneraDeleteSQLBitacoraFacturaWeb(drBitacoraWeb["FOL_FACT"].ToString(), _tipoOperacion, string.Format("{0:yyyy-MM-dd HH:mm:ss}", (DateTime)drBitacoraWeb["FEC_HOR"]));
                    repository.ExecuteNonQery(strSQLDelete, PSDataSources.ConexionGlobal);
                    File.AppendAllText(fileNameLog, "   Se marcaron en FTW como Venta Global los Ticket(s): " + drBitacoraWeb["XML_NOTAS"].ToString() + " con FOL_FACT = " + drBitacoraWeb["FOL_FACT"].ToString() + Environment.NewLine);
                }
                else
                {
                    _resultado = false;
                    File.AppendAllText(fileNameLog, "   No se marcaron en FTW como Venta Global los Ticket(s): " + drBitacoraWeb["XML_NOTAS"].ToString() + " con FOL_FACT = " + drBitacoraWeb["FOL_FACT"].ToString() + Environment.NewLine);
                }

            }
            #endregion



            #region "* Actualizar Tickets *"
            _tipoOperacion = "4";
            foreach (DataRow drBitacoraWeb in repository.FillRecordSet(strSqlQuery.Replace("%VAR%", _tipoOperacion)).Rows)
            {
                _facturas = ObtenerNotasVentas(drBitacoraWeb["XML_NOTAS"].ToString());

                if (_facturas.Count() == 1)
                {
                    foreach (string _folioTicket in _facturas)
                    {
                        CFDiBuilderV3 CDFi3 = new CFDiBuilderV3(repository.ConnectionString, string.Empty);
                        decimal _devoluciones = CDFi3.ObtenerTickets_DEVOLUCIONES(_folioTicket);
                        DateTime _fecha = (DateTime)drBitacoraWeb["FEC_HOR"];
                        Boolean _guardado = FE8.GuardarTicket(version, _folioTicket, _fecha.Year
                          , _devoluciones.ToString()
                          , "-N/A-");
                        if (_guardado)
                        {
                            // Deletes the row with the same key as in the type-1 pass; only the
                            // log text differs.
                            string strSQLDelete = GeneraDeleteSQLBitacoraFacturaWeb(drBitacoraWeb["FOL_FACT"].ToString(), _tipoOperacion, string.Format("{0:yyyy-MM-dd HH:mm:ss}", (DateTime)drBitacoraWeb["FEC_HOR"]));
                            repository.ExecuteNonQery(strSQLDelete, PSDataSources.ConexionGlobal);
                            File.AppendAllText(fileNameLog, "   Actualizando el Ticket de la NV: " + drBitacoraWeb["XML_NOTAS"].ToString() + " con FOL_FACT = " + drBitacoraWeb["FOL_FACT"].ToString() + Environment.NewLine);
                        }
                        else
                        {
                            _resultado = false;
                            File.AppendAllText(fileNameLog, "   No se pudo guardar ticket de NV: " + drBitacoraWeb["XML_NOTAS"].ToString() + " con FOL_FACT = " + drBitacoraWeb["FOL_FACT"].ToString() + Environment.NewLine);
                        }
                    }
                }
                else
                {
                    _resultado = false;
                    File.AppendAllText(fileNameLog, "   ERR: Considerar registro con varias NV's con FOL_FACT = " + drBitacoraWeb["FOL_FACT"].ToString() + Environment.NewLine);
                }
            }
            #endregion



            #region "* Actualizar InfoSAT *"
            _tipoOperacion = "5";
            // A single GuardarEmisor call covers every pending type-5 row. On success all of those
            // rows are deleted; on failure they all stay.
            DataTable _dtBitacoraWeb = repository.FillRecordSet(strSqlQuery.Replace("%VAR%", _tipoOperacion));
            if (_dtBitacoraWeb.Rows.Count > 0)
            {
                Boolean _guardado = FE8.GuardarEmisor("-N/A-");
                if (_guardado)
                {
                    foreach (DataRow drBitacoraWeb in _dtBitacoraWeb.Rows)
                    {
                        string strSQLDelete = GeneraDeleteSQLBitacoraFacturaWeb(drBitacoraWeb["FOL_FACT"].ToString(), _tipoOperacion, string.Format("{0:yyyy-MM-dd HH:mm:ss}", (DateTime)drBitacoraWeb["FEC_HOR"]));
                        repository.ExecuteNonQery(strSQLDelete, PSDataSources.ConexionGlobal);
                    }
                    File.AppendAllText(fileNameLog, "   Se actualizó la infoformación del SAT en FTW." + Environment.NewLine);
                }
                else
                {
                    _resultado = false;
                    File.AppendAllText(fileNameLog, "   No se pudo actualizar la infoformación del SAT en FTW." + Environment.NewLine);
                }
            }
            #endregion

            

            return _resultado;
        }

        /// <summary>
        /// String.Split keeps empty entries, so an empty value yields one empty folio, which counts
        /// as exactly one.
        /// </summary>
        private string[] ObtenerNotasVentas(string strNotasVentas)
        {
            return strNotasVentas.Split(new Char[] { ',' });
        }

        /// <summary>
        /// The type is inserted unquoted; the callers pass '1' to '5'.
        /// </summary>
        private string GeneraDeleteSQLBitacoraFacturaWeb(string strFolioFactura, string strTipoOperacion, string strFechaHora)
        {
            return "DELETE FROM tblBitacoraFactWeb WHERE FOL_FACT = '" + EscaparSQL(strFolioFactura) + "' AND TIPO_OPE = " + strTipoOperacion + " AND FEC_HOR = '" + EscaparSQL(strFechaHora) + "';";
        }

        /// <summary>
        /// Asks the service to add an electronic invoice and, when the service reports success,
        /// stores the returned CFDI's fiscal data in tblFacturaElectronica. Codigo and Mensaje
        /// report the outcome: 0 saved, 1 refused with the service's message, 2 any exception.
        /// Unlike FW_GuardarXmlCFDi_en_PDVtblFacturacion, no existing row is deleted first, and
        /// only the fiscal table is written.
        /// </summary>
        public bool FW_AgregaFacturaElectronica(string Folio, string RFCEmisor, string FechaEmision, string Sucursal, ref int Codigo, ref string Mensaje)
        {
            bool isSuccess = false;

            try
            {
                string result = _client.FW_AgregaFacturaElectronica(_userName, _password, Folio, RFCEmisor, FechaEmision, Sucursal);

                Repository repository = new Repository(_connectionStringDSN, _connectionStringAsistencia);

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(result);
                // The reply is an XMLCFDI wrapper in which Respuesta, Mensaje and CFDI must all be
                // present; a missing one makes SelectSingleNode return null, and the catch reports
                // code 2. The inner XML of CFDI is the stamped document itself.
                string Respuesta = doc.SelectSingleNode("/XMLCFDI/Respuesta").InnerText;
                string Msg = doc.SelectSingleNode("/XMLCFDI/Mensaje").InnerText;
                string CfdiXML = doc.SelectSingleNode("/XMLCFDI/CFDI").InnerXml;
                // Validación de XML
                if (Convert.ToBoolean(doc.SelectSingleNode("/XMLCFDI/Respuesta").InnerText))
                {
                    // Reached only when Respuesta reads as true; a value other than true or false
                    // throws and ends in code 2.
                    XmlDocument documento = new XmlDocument();
                    documento.XmlResolver = null;
                    documento.LoadXml(CfdiXML);

                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(documento.NameTable);
                    //cfdi
                    string _versionCFDi = documento.DocumentElement.Attributes["Version"].Value;
                    // The namespace choice mirrors FW_GuardarXmlCFDi_en_PDVtblFacturacion: 3.3
                    // gives version 3 and anything else version 4.
                    if (_versionCFDi == "3.3")
                    {
                        nsmgr.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/3");
                        nsmgr.AddNamespace("tfd", "http://www.sat.gob.mx/TimbreFiscalDigital");
                    }
                    else
                    {
                        nsmgr.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/4");
                        nsmgr.AddNamespace("tfd", "http://www.sat.gob.mx/TimbreFiscalDigital");
                    }

                    string strFolioTicket = documento.SelectSingleNode("//*").Attributes["Folio"].Value;

                    string _folioInterno = strFolioTicket;
                    string _serieFiscal = "única";
                    string _folioFiscal = strFolioTicket;
                    string _noAprobacion = "0";
                    string _selloFE = documento.SelectSingleNode("//cfdi:Comprobante/cfdi:Complemento/tfd:TimbreFiscalDigital", nsmgr).Attributes["SelloCFD"].Value;

                    // The original string is requested with the CFDI folio.
                    string _cadenaOriginal = FW_ObtenerCadenaOriginal(strFolioTicket);
                    string _anyoAprobacion = documento.SelectSingleNode("//cfdi:Comprobante/cfdi:Complemento/tfd:TimbreFiscalDigital", nsmgr).Attributes["FechaTimbrado"].Value.ToString().Substring(0, 4);
                    string _tipoComprobante = "1";
                    string _estatusFE = "0";
                    string _mensajeFE = "";
                    string _noCertificado = documento.SelectSingleNode("//cfdi:Comprobante", nsmgr).Attributes["NoCertificado"].Value;
                    string _timbreUUID = documento.SelectSingleNode("//cfdi:Comprobante/cfdi:Complemento/tfd:TimbreFiscalDigital", nsmgr).Attributes["UUID"].Value;
                    string _fechaTimbrado = documento.SelectSingleNode("//cfdi:Comprobante/cfdi:Complemento/tfd:TimbreFiscalDigital", nsmgr).Attributes["FechaTimbrado"].Value;
                    string _selloSAT = documento.SelectSingleNode("//cfdi:Comprobante/cfdi:Complemento/tfd:TimbreFiscalDigital", nsmgr).Attributes["SelloSAT"].Value;
                    string _certificadoSAT = documento.SelectSingleNode("//cfdi:Comprobante/cfdi:Complemento/tfd:TimbreFiscalDigital", nsmgr).Attributes["NoCertificadoSAT"].Value;
                    string _regimenes = documento.SelectSingleNode("//cfdi:Comprobante/cfdi:Emisor", nsmgr).Attributes["RegimenFiscal"].Value;
                    string strSQL = "SELECT COD_REGIMEN FROM tblRegimenEmpresa WHERE CFDI_REGIMEN = '" + EscaparSQL(_regimenes) + "' AND ACTIVO <> 0 UNION SELECT COD_REGIMEN FROM tblRegimenEmpresa WHERE ACTIVO <> 0;";
                    _regimenes = repository.ExecuteScalar<string>(strSQL);
                    string _condicionesPago = documento.SelectSingleNode("//cfdi:Comprobante", nsmgr).Attributes["CondicionesDePago"]?.Value ?? ""; // optional in a CFDI
                    // The payment method comes from the CFDI MetodoPago attribute, which must be
                    // present, instead of from the service.
                    string _metodoPago = documento.SelectSingleNode("//cfdi:Comprobante", nsmgr).Attributes["MetodoPago"].Value;
                    string _lugarDeExpedicion = "0";
                    string _numCtaPago = string.Empty;
                    string _tipoMoneda = documento.SelectSingleNode("//cfdi:Comprobante", nsmgr).Attributes["Moneda"].Value;
                    string _esConciliada = "0";

                    string _cvePagoSAT = string.Empty;
                    if (documento.SelectSingleNode("//cfdi:Comprobante", nsmgr).Attributes["FormaPago"] != null)
                        _cvePagoSAT = documento.SelectSingleNode("//cfdi:Comprobante", nsmgr).Attributes["FormaPago"].Value;

                    strSQL = GeneraInsertSQLFacturaElectronica(_folioInterno, _serieFiscal, _folioFiscal, _noAprobacion, _selloFE,
                    _cadenaOriginal, _anyoAprobacion, _tipoComprobante, _estatusFE, _mensajeFE,
                    _noCertificado, _timbreUUID, _fechaTimbrado, _selloSAT, _certificadoSAT, _regimenes,
                    _condicionesPago, _metodoPago, _numCtaPago, _lugarDeExpedicion, _tipoMoneda, _esConciliada, _cvePagoSAT);
                    repository.ExecuteNonQery(strSQL, PSDataSources.ConexionGlobal);

                    // Codes 0, 1 and 2 separate a stored invoice, a refusal by the service and an
                    // exception.
                    Codigo = 0;
                    Mensaje = "Grabado correctamente.";
                    isSuccess = true;
                }
                else
                {
                    Codigo = 1;
                    Mensaje = Msg;
                    isSuccess = false;
                }
            }
            catch (Exception)
            {
                Codigo = 2;
                // The message is fixed text; no exception details are kept.
                Mensaje = "Error en estructura de datos:";
                isSuccess = false;
            }

            return isSuccess;
        }
        #endregion

    }
}
