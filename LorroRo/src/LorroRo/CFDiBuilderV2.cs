/*
 * Builds a CFDI 3.2 invoice request from a sale, return or charge/credit document stored in the
 * local database, then has the engine produce and stamp it. Generar is the entry point. It calls
 * GeneraFacturaPacific to read the header, lines, taxes, client, currency and payment data through
 * the inherited Repository, all keyed by the same folio. The request is then validated and the
 * stamping credentials are fetched. The engine returns a pre-invoice, and MostrarPrefactura
 * decides whether it is kept, which leads to a QR image, or cancelled. Failures are recorded
 * against the folio in tblFEPendientes. Payroll receipts go to CFDiBuilderV3, which uses the same
 * two connection strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LansaNix.Framework.CFDi.Engine;
using PS_Factura_Common;
using PS_Factura_Common.Crypto;
using LorroRo;
using LorroRo.Models;

namespace LorroRo
{
    /// <summary>
    /// Overrides Generar and GenerarNomina of CFDiBuilder. All data access goes through the base
    /// class's Repository, and the request fields are filled by the private GeneraFacturaPacific.
    /// </summary>
    public class CFDiBuilderV2 : CFDiBuilder, ICFDiBuilderV2
    {
        /// <summary>
        /// Checks the finished request in Generar before any credentials are fetched or the engine
        /// is called. A request that fails this check is queued as pending and never reaches the
        /// engine.
        /// </summary>
        private readonly ICFDiValidatorV2 _cfDiValidatorV2;

        /// <summary>
        /// The base class receives the same two connection strings. Copies are also kept in this
        /// class because GenerarNomina needs them to build a CFDiBuilderV3.
        /// </summary>
        public CFDiBuilderV2(string connectionStringDsn, string connectionStringAsistencia) : base(connectionStringDsn, connectionStringAsistencia)
        {
            _cfDiValidatorV2 = new CFDiValidatorV2();
            _connectionStringDsn = connectionStringDsn;
            _connectionStringAsistencia = connectionStringAsistencia;
        }

        /// <summary>
        /// Set only in the constructor and read only by GenerarNomina.
        /// </summary>
        private readonly string _connectionStringDsn;
        private readonly string _connectionStringAsistencia;

        /// <summary>
        /// Payroll receipts exist only as CFDI 3.3 with the payroll complement 1.2, which this 3.2 builder does not
        /// write: CFDiBuilderV3 builds and stamps them from the same databases.
        /// </summary>
        public override bool GenerarNomina(string strPersona, string strPeriodo, string strEmails)
        {
            // A new V3 builder is created on each call, and its boolean result is returned
            // unchanged.
            return new CFDiBuilderV3(_connectionStringDsn, _connectionStringAsistencia).GenerarNomina(strPersona, strPeriodo, strEmails);
        }

        #region ICFDiBuilder implementation

        /// <summary>
        /// Returns true only when the invoice was stamped: a declined preview or a refused stamp gives
        /// false. Every failure path either queues the folio in tblFEPendientes or shows a message.
        /// </summary>
        public override bool Generar(string strFacturaFolio, byte strTipoDocto, string strEmails, bool bRevisaFacturasPendientes, bool bDescuentoDesglosado, byte bOrigenDatos, string metodoPago, string cuentaPago, bool imprimirNotasVenta)
        {
            // Stays false until the engine reports success and MostrarPrefactura confirms the
            // preview, so every early return and every failure branch yields false.
            bool banderaGeneracion = false;
            CFDiRequestV2 cfdiRequest = null;
            try
            {
                // The byte document type is turned into the two-character code that
                // GeneraFacturaPacific switches on. For example, 1 becomes "01" (invoice), 4
                // becomes "04" (return), and any other value selects charges/credits.
                cfdiRequest = GeneraFacturaPacific(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, bRevisaFacturasPendientes, bDescuentoDesglosado, metodoPago, cuentaPago, imprimirNotasVenta);
            }
            catch (Exception ex)
            {
                // Any exception raised while reading data or assembling the request, such as a
                // missing folio or a bad conversion, is stored as the pending reason for this
                // folio.
                Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, ex.Message);
                return false;
            }
            // An empty string is stored as the reason here, because the validator returns only a
            // boolean and gives no message.
            if (cfdiRequest == null || !_cfDiValidatorV2.Execute(cfdiRequest))
            {
                Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, string.Empty);
                return false;
            }

            // Remain empty if the cache lookup throws. In that case the method returns before
            // these values are used.
            string username = "";
            string password = "";
            var utils = new PS_Factura_Common.Crypto.Utils();
            // The provider name passed to the cache is chosen by testing the type of a connection
            // newly created from Repository.Provider: an OleDb connection selects
            // "System.Data.OleDb" and anything else selects "System.Data.Odbc". The emitter lookup
            // later uses the same test.
            try
            {
                // Creamos el par de llaves
                var credenciales = CacheFacturacion.CredencialesFactura(
                    Repository.ConnectionString,
                    Repository.Provider.CreateConnection() is System.Data.OleDb.OleDbConnection
                        ? "System.Data.OleDb"
                        : "System.Data.Odbc"
                );

                // The cached pair carries the user name in Key and the password in Value, and both
                // are handed to the engine.
                username = credenciales.Key;
                password = credenciales.Value;
            }
            catch (Exception ex)
            {
                // A credentials failure is only shown to the user and is not queued in
                // tblFEPendientes. The caller gets false and the folio is not recorded as pending.
                MessageBox.Show(ex.Message, "Northwind FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }

            // Created beforehand so that result is still a non-null OperationResult when
            // GenerarPrefacturaV2 throws before setting its out parameter.
            var result = new OperationResult();
            try
            {
                var engineFactory = new LansaNix.Framework.CFDi.Engine.CFDi();
                // The request is sent with PreComprobante set to true. The engine returns true
                // with a CFDiResponse in result, or false with an error object in result.
                banderaGeneracion = engineFactory.GenerarPrefacturaV2(cfdiRequest, username, password, out result);
            }
            catch (Exception ex)
            {
                // The exception text becomes the pending reason. The plain OperationResult is not
                // an ErrorResponse, so the else branch below does not record this failure a second
                // time.
                banderaGeneracion = false;
                Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, ex.Message);
            }
            if (banderaGeneracion)
            {
                // On success the result is cast directly to CFDiResponse. Any other type would
                // throw InvalidCastException at this point.
                CFDiResponse responseComprobante = (CFDiResponse)result;
                string folioPrefactura = responseComprobante.FolioPrefactura;
                var nombreDocumentoPrefactura = strFacturaFolio;
                string empresaRfc = cfdiRequest.Emisor.RFC;
                // The base-class preview receives the document type, the engine response, the
                // pre-invoice folio, the internal folio as the document name and the emitter RFC.
                // Its ProcesoExitoso becomes this method's return value.
                CFDiBuilderResponse deboAplicarCancelacion = MostrarPrefactura(
                    cfdiRequest.TipoDeComprobante,
                    responseComprobante,
                    folioPrefactura,
                    nombreDocumentoPrefactura,
                    empresaRfc
                );
                banderaGeneracion = deboAplicarCancelacion.ProcesoExitoso;
                if (deboAplicarCancelacion.ProcesoExitoso == true)
                {
                    // The QR image is generated only for a preview that was accepted, keyed by the
                    // internal folio.
                    Generar_QRCodeImagen(strFacturaFolio);
                }
                else
                {
                    // With no error text, a declined preview is cancelled, and the type code has
                    // every "4" replaced by "2". Byte 4 becomes "02" and byte 1 stays "01". When
                    // error text is present, the folio is queued as pending with that text and is
                    // not cancelled.
                    if (String.IsNullOrEmpty(deboAplicarCancelacion.ErrorMessage))
                        CancelaFactura(strFacturaFolio, "0" + strTipoDocto.ToString().Replace("4", "2")); //Cancelar Prefactura
                    else
                        Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, deboAplicarCancelacion.ErrorMessage);
                }
            }
            else
            {
                // Only ErrorResponse failures are shown and queued here; an exception was already
                // queued where it was caught.
                if (result is ErrorResponse)
                {
                    var listadoErrores = result as ErrorResponse;
                    MessageBox.Show(
                        "La factura '" + strFacturaFolio + "' no pudo ser generada." +
                        "\r\nErrorID: " + listadoErrores.ErrorID +
                        "\r\nMensaje: " + listadoErrores.Mensaje,
                        "Northwind FE (DLL)",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk
                    );
                    string strXml = "<EI><INVOICES><INVOICE FolioInterno=\"" + strFacturaFolio + "\" TipoDeComprobante=\"" + strTipoDocto + "\" status=\"-1\" folio_fiscal=\"\" serie_fiscal=\"\" error_message=\"Error al comunicarse con el Broker.\" sello=\"\" anoAprobacion=\"\" noAprobacion=\"\" noCertificado=\"\" cadenaOriginal=\"\" /></INVOICES></EI>";
                    // The same text as the message box above is stored as the pending reason, so
                    // the queue entry shows the engine's ErrorID and message.
                    string tipoMultiplesErrores = "La factura '" + strFacturaFolio + "' no pudo ser generada." +
                        "\r\nErrorID: " + listadoErrores.ErrorID +
                        "\r\nMensaje: " + listadoErrores.Mensaje;
                    Repository.GuardaEntblFEPendientes(strFacturaFolio, "0" + strTipoDocto.ToString(), strEmails, tipoMultiplesErrores);
                }
            }

            // True only when the engine succeeded and the preview was accepted.
            return banderaGeneracion;
        }

        #endregion

        #region Generacion de CFD

        /// <summary>
        /// Doubles each single quote so that a value can sit inside a quoted SQL literal: O'Neil
        /// becomes O''Neil, and null passes through as null. Numeric values later concatenated
        /// without quotes, such as NUM_MOV and tax codes, do not go through it.
        /// </summary>
        private static string EscaparSql(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// Reads every part of the request from the database and returns a filled CFDiRequestV2; it
        /// never returns null. It throws when the folio has no header, and also when a required row
        /// such as the client or the currency is missing, because Rows[0] of an empty table throws
        /// IndexOutOfRangeException. It sets the wait cursor while it runs.
        /// </summary>
        private CFDiRequestV2 GeneraFacturaPacific(string strFacturaFolio, string strTipoDocto, string strEmails,
            bool bRevisaFacturasPendientes, bool bDescuentoDesglosado, string metodoPago, string cuentaPago,
            bool imprimirNotasVenta)
        {
            DataTable rstFacturas;
            DataTable rstClientes = new DataTable();
            DataTable rstDet = new DataTable();
            string folioSql = EscaparSql(strFacturaFolio);

            // Sums the per-line tax amounts by tax code (COD1_IMP and COD2_IMP). The non-services
            // branch turns these sums into transferred or local taxes. Two lines of 16.00 and 8.00
            // under code 2 become {2: 24.00}.
            IDictionary<int, decimal> totalPorTipoImpuesto = new Dictionary<int, decimal>();


            // Each branch aliases its own columns to the same names (TOT_DOC, SUB_DOC, FEC_FAC,
            // NOTA and others), so the code below reads one header shape. Returns and charges fix
            // DES_CLI, IMPORTE_CRED, CREDITO and IMPTO_INT to zero and COD_EMPRESA to 1.
            switch (strTipoDocto)
            {
                case "01":
                    rstFacturas = Repository.FillRecordSet(
                            "SELECT COD_CLI, TOT_DOC, SUB_DOC, DES_CLI, IMPORTE_CRED, FEC_VENC, FEC_FAC, HORA_FAC, COD_EMPRESA, CREDITO, NOTA, IMPTO_INT FROM tblFacturasEnc WHERE FOLIO_FAC = '" + folioSql + "'");
                    break;
                case "04":
                    // For returns, SUB_DOC already includes IMPTO_INT and IMPTO_INT is reported as
                    // 0, so the later SUB_DOC + IMPTO_INT sum does not count that tax twice.
                    rstFacturas = Repository.FillRecordSet(
                        "SELECT COD_CLI, TOT_DEV AS TOT_DOC, SUB_DEV + IMPTO_INT AS SUB_DOC, 0.00 AS DES_CLI, 0.00 AS IMPORTE_CRED, '' AS FEC_VENC, FEC_REG AS FEC_FAC, HORA_REG AS HORA_FAC, 1 AS COD_EMPRESA, IVA_DEV AS IVA_DOC, 0 AS CREDITO, NOTA, 0 AS IMPTO_INT FROM tblEncDevolucion WHERE FOL_DEV = '" +
                        folioSql + "'");
                    break;
                default:
                    // Every code other than "01" and "04" reads tblEncCargosAbonos. SUB_DOC is
                    // derived as IMP_DOC − IVA_DOC, so 116.00 with 16.00 of IVA gives 100.00.
                    rstFacturas = Repository.FillRecordSet(
                        "SELECT COD_CLI, IMP_DOC AS TOT_DOC, IMP_DOC - IVA_DOC AS SUB_DOC, 0.00 AS DES_CLI, 0.00 AS IMPORTE_CRED, '' AS FEC_VENC, FEC_DOC AS FEC_FAC, HORA_DOC AS HORA_FAC, 1 AS COD_EMPRESA, IVA_DOC, 0 AS CREDITO, NOTA, 0 AS IMPTO_INT FROM tblEncCargosAbonos WHERE FOL_GRL = '" +
                        folioSql.Trim() + "'");
                    break;
            }

            // Drops the leading zero added by Generar, so "01" becomes "1" and "04" becomes "4".
            // The type tests from here on compare against the short form.
            if (strTipoDocto.Length > 1)
                strTipoDocto = strTipoDocto.Remove(0, 1);
            var pacificRequest = new CFDiRequestV2();

            var param = Repository.GetEmpresaParametrosGenerales();
            // This check runs after the header query, so a folio with no header row is rejected
            // before any request field is filled. Generar catches the exception and queues the
            // message.
            if (rstFacturas.Rows.Count == 0)
            {
                throw new ApplicationException("No hay registros en folio: " + strFacturaFolio);
            }
            string strCSQLTrnW;
            decimal ImporteTotalDeConceptos;
            ImporteTotalDeConceptos = 0;
            Cursor.Current = Cursors.WaitCursor;
            // A count above zero marks the folio as a services invoice. That switches the tax
            // branch to tblFacturasServ and switches the payment-method source further down.
            int existeEnBdServicios = Repository.ExecuteScalar<int>("SELECT COUNT(*) AS EXISTE FROM tblFacturasServ WHERE FOLIO_FAC = '" + folioSql + "'");
            bool variableServicios = Convert.ToBoolean(existeEnBdServicios);
            
            // When FacturaElectronicaFolioNumero is 0, the folio is sent as stored. Otherwise only
            // its numeric part, as extracted by Utils.ObtieneParteNumericaEnFolio, is sent.
            if (param.FacturaElectronicaFolioNumero == 0)
                pacificRequest.Folio = strFacturaFolio;
            else
                pacificRequest.Folio = Utils.ObtieneParteNumericaEnFolio(strFacturaFolio);
            
            Random random = new Random();
            int porcentajeDiasDelCertificado = -1;

            //se comprueba que el certificado aun esta vigente
            try
            {
                DateTime fechaVencimiento = param.CertificadoFechaVencimiento;
                // Convert.ToInt32 rounds the fractional day count to the nearest integer, with
                // halves going to even. An expired certificate gives a negative count, which falls
                // into the under-15 band.
                int diasAlVencimiento = Convert.ToInt32((fechaVencimiento - DateTime.Now).TotalDays);
                // Bands: under 15 days gives 100, under 30 gives 50, under 45 gives 25, and 45 or
                // more leaves −1, which means no warning.
                if (diasAlVencimiento < 15)
                    porcentajeDiasDelCertificado = 100;
                else if (diasAlVencimiento < 30)
                    porcentajeDiasDelCertificado = 50;
                else if (diasAlVencimiento < 45)
                    porcentajeDiasDelCertificado = 25;
                if (porcentajeDiasDelCertificado > 0)
                {
                    // random.Next(0, 100) draws 0 to 99, and the warning appears when the draw is
                    // ≤ the band value. At 100 it always appears. At 50 it appears for 51 of the
                    // 100 draws.
                    int numAleatorio = random.Next(0, 100);
                    if (numAleatorio <= porcentajeDiasDelCertificado)
                        MessageBox.Show(string.Format("Faltan {0} días para el vencimiento de su certificado.",
                            diasAlVencimiento));
                }
            }
            catch (Exception ex)
            {
                // Any error here, such as an unreadable expiry date, is shown and then rethrown as
                // an ApplicationException naming the folio, which stops the build.
                MessageBox.Show(ex.Message);
                throw new ApplicationException("Error de fecha en vencimiento de Certificado. " +
                                               strFacturaFolio);
            }

            // The request is always sent as a pre-invoice, which is why Generar runs a preview
            // step before the document is kept or cancelled.
            pacificRequest.PreComprobante = true;
            // Types 2 and 4 both map to Egreso. Any other short code leaves TipoDeComprobante at
            // its default.
            switch (strTipoDocto)
            {
                case "1":
                    pacificRequest.TipoDeComprobante = TipoComprobante.Ingreso;
                    break;
                case "2":
                    pacificRequest.TipoDeComprobante = TipoComprobante.Egreso;
                    break;
                case "3":
                    pacificRequest.TipoDeComprobante = TipoComprobante.Traslado;
                    break;
                case "4":
                    pacificRequest.TipoDeComprobante = TipoComprobante.Egreso;
                    break;
            }

            // The series is read from tblFacturasEnc for every document type. The value "FACT" and
            // an empty string are both replaced by "unica".
            strCSQLTrnW = Repository.ExecuteScalar<string>("SELECT COD_CON FROM tblFacturasEnc WHERE FOLIO_FAC = '" + folioSql + "'");
            pacificRequest.Serie = strCSQLTrnW == "FACT" ? "unica" : strCSQLTrnW;
            pacificRequest.Serie = pacificRequest.Serie == "" ? "unica" : pacificRequest.Serie;
            strCSQLTrnW = "";

            // A zero credit amount means payment in a single installment. Any non-zero
            // IMPORTE_CRED marks the document as credit. Returns and charges alias IMPORTE_CRED to
            // 0.00, so they are always single-installment.
            if (Convert.ToDecimal(rstFacturas.Rows[0]["IMPORTE_CRED"].ToString()) == 0)
                pacificRequest.FormaDePago = FormaPago.PagoEnUnaSolaExhibicion;
            else
                pacificRequest.FormaDePago = FormaPago.Credito;
            strCSQLTrnW = "";

            // For credit, the term is the whole-day gap between the due date and the document
            // date; a due date 30 days after the document gives "A 30 DIAS". The time of day is
            // dropped by .Date, so it does not affect the count.
            if (Convert.ToDecimal(rstFacturas.Rows[0]["IMPORTE_CRED"].ToString()) == 0)
            {
                pacificRequest.CondicionesDePago = "A 0 DIAS";
            }
            else
            {
                DateTime dtFechaVencimiento = Convert.ToDateTime(rstFacturas.Rows[0]["FEC_VENC"].ToString()).Date;
                DateTime dtFechaDocumento = Convert.ToDateTime(rstFacturas.Rows[0]["FEC_FAC"].ToString()).Date;
                pacificRequest.CondicionesDePago = "A " + (dtFechaVencimiento - dtFechaDocumento).Days.ToString() + " DIAS";
            }

            // Only the invoice-line loop adds to this total. It reaches the request only when it
            // is positive and bDescuentoDesglosado is set.
            var InfoDescto = new Descuento();
            InfoDescto.TotalDescuento = 0;
            InfoDescto.MotivoDescuento = "DESCUENTO";

            pacificRequest.TotalFacturar = Convert.ToDecimal(rstFacturas.Rows[0]["TOT_DOC"].ToString());

            strCSQLTrnW = "";
            string rfcCliente = string.Empty;
            bool esVentaDelDia = false;
            decimal precioConIncremento = 0;

            string unidadSat;

            // Invoices build their lines from tblFacturasRen. Returns and charges/credits are
            // handled in the else branch.
            if (strTipoDocto == "1")
            {
                unidadSat = "";
                short descripcionUnidad = param.FacturaDescripcionUnidad;


                strCSQLTrnW =
                    "SELECT tblCatClientes.RFC_CLI FROM tblCatClientes WHERE COD_CLI = '" +
                    EscaparSql(rstFacturas.Rows[0]["COD_CLI"].ToString()) + "'";
                rstClientes = Repository.FillRecordSet(strCSQLTrnW);

                // Spaces, hyphens and underscores are stripped before comparing, so "ABC-010101
                // XY9" becomes "ABC010101XY9". The receptor RFC is normalized the same way later.
                rfcCliente = rstClientes.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "").Replace("_", "");
                strCSQLTrnW =
                    "SELECT COUNT(*) AS Contador FROM tblFacturasRen WHERE FOLIO_FAC='" + folioSql +
                    "' AND COD1_ART = 'VTADIA'";
                int numeroCodArtVTADIA = Repository.ExecuteScalar<int>(strCSQLTrnW);
                //segundo counteo de la cantidad de articulos en una estructura
                strCSQLTrnW =
                    "SELECT COUNT(*) AS Contador FROM tblFacturasRen WHERE FOLIO_FAC='" + folioSql +
                    "'";
                int numeroTotalArticulosDentroFactura = Repository.ExecuteScalar<int>(strCSQLTrnW);

                // "Sale of the day" applies only when the client RFC equals this literal and every
                // line of the folio is a VTADIA article. Each line query below carries the same
                // COUNT condition.
                if ("XAXX010101000" == rfcCliente && numeroCodArtVTADIA == numeroTotalArticulosDentroFactura)
                {
                    esVentaDelDia = true;
                    // Collapses the folio to one grouped row. Amount columns are summed, the unit
                    // is fixed to 'N/A'/'0'/'No Aplica' and the lot is empty, so a single concept
                    // is built below.
                    rstDet =
                        Repository.FillRecordSet(
                            " SELECT tblFacturasRen.FOLIO_FAC, tblFacturasRen.COD1_ART, tblFacturasRen.CAN_ART, SUM(tblFacturasRen.PCIO_VEN) AS PCIO_VEN, 'N/A' AS COD_UND, tblFacturasRen.POR_DES, SUM(tblFacturasRen.IMP1_ART) AS IMP1_ART, SUM(tblFacturasRen.IMP2_ART) AS IMP2_ART, tblFacturasRen.EQV_UND, tblFacturasRen.DECTO_ADI, tblFacturasRen.COD_MON, SUM(tblFacturasRen.IMP1_REG) AS IMP1_REG, SUM(tblFacturasRen.IMP2_REG) AS IMP2_REG, tblFacturasRen.COD1_IMP, tblFacturasRen.COD2_IMP, SUM(tblFacturasRen.IMPTO_IMP) AS IMPTO_IMP, tblFacturasRen.TIP_CAM, tblFacturasRen.NUM_MOV, tblFacturasRen.DCTO_GRAL, SUM(tblFacturasRen.PCIO_UNI) AS PCIO_UNI, '' AS NUM_LOT, FEC_CAD, tblCatArticulos.DES2_ART as DES1_ART, '0' AS UND_CFDI, 'No Aplica' AS DES_UND FROM (tblFacturasRen INNER JOIN tblCatArticulos ON tblFacturasRen.COD1_ART = tblCatArticulos.COD1_ART) WHERE FOLIO_FAC='" +
                            folioSql + "' GROUP BY FOLIO_FAC;");
                }
                else
                    rstDet =
                        Repository.FillRecordSet(
                            " SELECT tblFacturasRen.* ,tblCatArticulos.DES1_ART AS DES1_ART, tblCatArticulos.UND_CFDI, tblCatUnidades.DES_UND FROM (tblFacturasRen INNER JOIN tblCatArticulos ON tblFacturasRen.COD1_ART = tblCatArticulos.COD1_ART) INNER JOIN tblCatUnidades ON tblFacturasRen.COD_UND = tblCatUnidades.COD_UND WHERE FOLIO_FAC='" +
                            folioSql + "'");
                // Customs rows for the whole folio are read once here and then filtered per line
                // inside the loop.
                string strCSQLTrn =
                    "SELECT * FROM tblPedimentosVtas WHERE folio = '" + folioSql + "' AND TIPO = 'FACT'";
                DataTable rstRenglonesAduana = Repository.FillRecordSet(strCSQLTrn);
                var conceptos = new List<Concepto>();
                
                #region Detalle de la factura

                // Each detail row becomes one Concepto. The shared accumulators
                // (ImporteTotalDeConceptos, InfoDescto and totalPorTipoImpuesto) are updated as
                // the loop goes.
                foreach (DataRow detalle in rstDet.Rows)
                {
                    unidadSat = detalle["UND_CFDI"].ToString();
                    Concepto concepto = new Concepto();

                    if (bDescuentoDesglosado)
                    {
                        // With itemized discount, the unit price is grossed up from the discounted
                        // price: PCIO_VEN 90 with DCTO_GRAL 10 gives 90 / 90 × 100 = 100. The
                        // amount comes from IMP_SINDESC. A DCTO_GRAL of 100 divides by zero and
                        // throws.
                        precioConIncremento =
                            Convert.ToDecimal(detalle["PCIO_VEN"]) /
                            (100 - Convert.ToDecimal(detalle["DCTO_GRAL"])) * 100;
                        concepto.Importe = Convert.ToDecimal(detalle["IMP_SINDESC"]);
                    }
                    else
                    {
                        precioConIncremento = Convert.ToDecimal(detalle["PCIO_VEN"]);
                        // Without itemized discount, the amount is price × quantity rounded to 2
                        // decimals through double arithmetic: 12.345 × 2 gives 24.69.
                        concepto.Importe = (Decimal)Math.Round((double)precioConIncremento * Convert.ToDouble(detalle["CAN_ART"]), 2);
                    }
                    concepto.ValorUnitario = precioConIncremento;
                    ImporteTotalDeConceptos += Math.Round(concepto.Importe, 2);
                    // When the line amount is zero, it is replaced by the unrounded price ×
                    // quantity, and that product is also added to the running total.
                    if (concepto.Importe == 0)
                    {
                        ImporteTotalDeConceptos += precioConIncremento *
                                                   Convert.ToDecimal(
                                                       detalle["CAN_ART"]);
                        concepto.Importe = precioConIncremento *
                                           Convert.ToDecimal(
                                               detalle["CAN_ART"]);
                    }

                    strCSQLTrn =
                        "SELECT DESC_ART FROM tblFEDescripciones WHERE FOLIO = '" + folioSql +
                        "' AND COD_ART = '" + EscaparSql(detalle["COD1_ART"].ToString()) + "' AND NUM_MOV = " +
                        detalle["NUM_MOV"].ToString();
                    
                    DataTable rstDatosTemporalesDet = Repository.FillRecordSet(strCSQLTrn);
                    
                    // A description in tblFEDescripciones for this folio, article and movement
                    // replaces the catalog text only when exactly one row exists. Zero rows or
                    // several rows fall back to DES1_ART, with lot and expiry details appended.
                    if (rstDatosTemporalesDet.Rows.Count == 1)
                        concepto.Descripcion = rstDatosTemporalesDet.Rows[0]["DESC_ART"].ToString();
                    else
                    {
                        concepto.Descripcion = detalle["DES1_ART"].ToString();
                        if (detalle["NUM_LOT"].ToString() != string.Empty)
                            concepto.Descripcion = concepto.Descripcion + " -- No. Lote: " +
                                                   detalle["NUM_LOT"].ToString();
                        // The expiry date is appended only when FEC_CAD is non-empty and later
                        // than 1800-01-01. It is formatted like 05/Mar/2024 in the current
                        // culture.
                        if (detalle["FEC_CAD"].ToString() != string.Empty && Convert.ToDateTime(detalle["FEC_CAD"]) > Convert.ToDateTime("1800-01-01"))
                            concepto.Descripcion = concepto.Descripcion + " -- Fecha de caducidad: " +
                                                   string.Format("{0:dd/MMM/yyyy}", detalle["FEC_CAD"]);
                    }
					// For sale of the day, the description is cut back, the invoice note is
					// appended on a new line, and the folio's sale notes are added with their
					// totals.
					if (esVentaDelDia)
                    {
                        string cadenaAInvertirDescripcion = concepto.Descripcion;
                        string cadenaAInvertirInvertido = FacturacionWeb.ReverseString(cadenaAInvertirDescripcion);
                        // The text is reversed so that IndexOf finds the last '%' of the original
                        // first; each pass removes everything up to the space that preceded that
                        // word. "VENTA DIA IVA 16%" is reduced to "VENTA DIA IVA ". A '%' in the
                        // first word, with no space before it, makes IndexOf return −1, and
                        // Substring then throws.
                        while (cadenaAInvertirInvertido.IndexOf('%') > -1)
                        {
                            int extraccionPorcentaje = cadenaAInvertirInvertido.IndexOf('%');
                            int extraccionPrecedenteEspacio = cadenaAInvertirInvertido.IndexOf(' ', extraccionPorcentaje);
                            cadenaAInvertirInvertido = cadenaAInvertirInvertido.Substring(extraccionPrecedenteEspacio);
                        }
                        cadenaAInvertirDescripcion = FacturacionWeb.ReverseString(cadenaAInvertirInvertido);

                        concepto.Descripcion = cadenaAInvertirDescripcion;
                        concepto.Descripcion = concepto.Descripcion + System.Environment.NewLine + rstFacturas.Rows[0]["NOTA"].ToString();

                        strCSQLTrnW = "SELECT FOL_GRL AS FOLIO_NV, ROUND(TOT_DOC,2) AS TOT_DOC, ROUND(SUB_DOC+IMPTO_INT,2) AS SUB_DOC, ROUND(IVA_DOC,2) AS IVA_DOC FROM tblGralVentas INNER JOIN tblNotasPorFactura ON tblGralVentas.REF_DOC = tblNotasPorFactura.FOLIO_NV WHERE tblNotasPorFactura.FOLIO_FACT = '" + folioSql + "';";
                        DataTable dtFolios = Repository.FillRecordSet(strCSQLTrnW);
                        // Each note is appended as FOLIO($total $subtotal $iva), with values
                        // rounded to 2 decimals by the query.
                        foreach (DataRow rw in dtFolios.Rows)
                            concepto.Descripcion += " " + rw["FOLIO_NV"].ToString() + "($" + rw["TOT_DOC"].ToString() + " $" + rw["SUB_DOC"].ToString() + " $" + rw["IVA_DOC"].ToString() + ")";
                        // Spaces are collapsed repeatedly until no double space is left, so the
                        // text joined from the cut description, the note and the notes ends up
                        // with single spaces.
                        while (concepto.Descripcion.Contains("  "))
                            concepto.Descripcion = concepto.Descripcion.Replace("  ", " ");
                    }
                    
                    // A SAT unit of "0" is shown as "No Aplica". Otherwise
                    // FacturaDescripcionUnidad == 1 selects the unit's description and any other
                    // value selects its code.
                    if (unidadSat.Equals("0"))
                        concepto.Unidad = "No Aplica";
                    else
                    {
                        if (descripcionUnidad == 1)
                            concepto.Unidad = detalle["DES_UND"].ToString();
                        else
                            concepto.Unidad = detalle["COD_UND"].ToString();
                        // A non-1 equivalence is appended, rounded to a whole number with halves
                        // going to even: "CAJA" with EQV_UND 12 becomes "CAJA (12)".
                        if (Convert.ToDecimal(detalle["EQV_UND"]) != 1)
                            concepto.Unidad = concepto.Unidad + " (" + Math.Round(Convert.ToDecimal(detalle["EQV_UND"])) + ")";
                    }
                    concepto.Cantidad = Convert.ToDecimal(detalle["CAN_ART"].ToString());
                    strCSQLTrn =
                        "SELECT COD_BARRAS FROM tblUndCosPreArt WHERE COD1_ART = '" + EscaparSql(detalle["COD1_ART"].ToString()) +
                        "' AND COD_UND = '" + EscaparSql(detalle["COD_UND"].ToString()) + "'";
                    DataTable rstDatosTemporales = Repository.FillRecordSet(strCSQLTrn);
                    // Uses the barcode registered for this article and unit. When there is no such
                    // row, or the first column holds an empty string, the article code COD1_ART is
                    // used instead.
                    concepto.Clave =
                        (rstDatosTemporales.Rows.Count.Equals(0) ||
                         rstDatosTemporales.Rows[0][0].Equals(String.Empty))
                            ? detalle["COD1_ART"].ToString()
                            : rstDatosTemporales.Rows[0]["COD_BARRAS"].ToString();
                    // The unit value plus the first tax rate applied to it: 100 with IMP1_ART 16
                    // gives 116.
                    concepto.ValorUnitarioConImpuesto = concepto.ValorUnitario +
                                                        concepto.ValorUnitario *
                                                        Convert.ToDecimal(detalle["IMP1_ART"]) /
                                                        100;
                    concepto.Descuento = Convert.ToDecimal(detalle["POR_DES"]);
                    // The general discount is accumulated as the line amount × DCTO_GRAL / 100: an
                    // amount of 200 at 5 adds 10.
                    InfoDescto.TotalDescuento += concepto.Importe *
                                                 (Convert.ToDecimal(detalle["DCTO_GRAL"]) / 100);

                    // The first tax code is always recorded, even when its amount is zero. The
                    // second code counts only when its rate IMP2_ART is positive.
                    int tc = (Convert.ToInt32(detalle["COD1_IMP"].ToString()));
                    if (!totalPorTipoImpuesto.ContainsKey(tc))
                    {
                        totalPorTipoImpuesto.Add(tc,
                            Convert.ToDecimal(detalle["IMP1_REG"]));
                    }
                    else
                    {
                        totalPorTipoImpuesto[tc] = totalPorTipoImpuesto[tc] +
                                                   Convert.ToDecimal(
                                                       detalle["IMP1_REG"]);
                    }
                    int tc2 = (Convert.ToInt32(detalle["COD2_IMP"].ToString()));
                    if (!totalPorTipoImpuesto.ContainsKey(tc2))
                    {
                        if (Convert.ToDecimal(detalle["IMP2_ART"]) > 0)
                            totalPorTipoImpuesto.Add(tc2,
                                Convert.ToDecimal(detalle["IMP2_REG"]));
                    }
                    else
                    {
                        if (Convert.ToDecimal(detalle["IMP2_ART"]) > 0)
                            totalPorTipoImpuesto[tc2] = totalPorTipoImpuesto[tc2] +
                                                        Convert.ToDecimal(
                                                            detalle["IMP2_REG"]);
                    }

                    // A tax flagged INTEGRA_IMP = 1 is folded into the price. Its line amount is
                    // spread per unit and added to both unit values and to the amount: IMP1_REG 30
                    // over 3 units adds 10 per unit and 30 to the amount. The tax summary later
                    // leaves these codes out of the transferred taxes.
                    int resultadoLocales =
                        Repository.ExecuteScalar<int>(
                            "SELECT COUNT(*) FROM tblImpuestos WHERE COD_IMP = " + tc + " AND INTEGRA_IMP = 1;");
                    if (resultadoLocales > 0)
                    {
                        concepto.ValorUnitario +=
                            Convert.ToDecimal(detalle["IMP1_REG"].ToString()) /
                            Convert.ToDecimal(detalle["CAN_ART"]);
                        concepto.ValorUnitarioConImpuesto +=
                            Convert.ToDecimal(detalle["IMP1_REG"].ToString()) /
                            Convert.ToDecimal(detalle["CAN_ART"]);
                        concepto.Importe +=
                            Convert.ToDecimal(detalle["IMP1_REG"].ToString());
                    }
                    resultadoLocales =
                        Repository.ExecuteScalar<int>(
                            "SELECT COUNT(*) FROM tblImpuestos WHERE COD_IMP = " + tc2 +
                            " AND INTEGRA_IMP = 1;");
                    if (resultadoLocales > 0)
                    {
                        concepto.ValorUnitario +=
                            Convert.ToDecimal(detalle["IMP2_REG"].ToString()) /
                            Convert.ToDecimal(detalle["CAN_ART"]);
                        concepto.ValorUnitarioConImpuesto +=
                            Convert.ToDecimal(detalle["IMP2_REG"].ToString()) /
                            Convert.ToDecimal(detalle["CAN_ART"]);
                        concepto.Importe +=
                            Convert.ToDecimal(detalle["IMP2_REG"].ToString());
                    }

                    // Customs rows are matched by article and NUM_MOV. Field<string> and
                    // Field<Int16> require those columns to hold exactly those types.
                    var listaAduanas = rstRenglonesAduana.AsEnumerable()
                        .Where(
                            aduana =>
                                aduana.Field<string>("COD1_ART") == detalle["COD1_ART"].ToString() &&
                                aduana.Field<Int16>("NUM_MOV") == Convert.ToInt32(detalle["NUM_MOV"]));
                    var aduanas = new List<InformacionAduanal>();
                    // Rows are copied into a DataTable only when the filter matches at least one
                    // row. Each row gives a date (time dropped), a customs office and a document
                    // number. A line with no match still gets an empty list.
                    if (listaAduanas.Any())
                    {
                        DataTable aduanasRenglon = listaAduanas.CopyToDataTable();
                        foreach (DataRow aduana in aduanasRenglon.Rows)
                        {
                            aduanas.Add(new InformacionAduanal
                            {
                                FechaPedimento = Convert.ToDateTime(aduana["FECHA"].ToString()).Date,
                                NombreAduana = aduana["ADUANA"].ToString(),
                                NumeroPedimento = aduana["PEDIMENTO"].ToString()
                            });
                        }
                    }
                    concepto.InformacionDeAduana = aduanas;

                    conceptos.Add(concepto);
                }
                #endregion
                // ImporteTotalDeConceptos, InfoDescto and totalPorTipoImpuesto have all been
                // updated by the loop by this point, and the tax section below depends on
                // totalPorTipoImpuesto.
                pacificRequest.Conceptos = conceptos;
            }
            else
            {
                var rstConceptos = new List<Concepto>();

                // Returns read their lines from tblRenDevolucion with the same catalog and unit
                // joins as invoices. They have no barcode lookup, discount, integrated-tax or
                // customs handling.
                if (strTipoDocto == "4")
                {
                    unidadSat = "";

                    short descripcionUnidad = param.FacturaDescripcionUnidad;

                    rstDet =
                        Repository.FillRecordSet(
                            " SELECT tblRenDevolucion.* ,tblCatArticulos.DES1_ART, tblCatArticulos.UND_CFDI, tblCatUnidades.DES_UND FROM (tblRenDevolucion INNER JOIN tblCatArticulos ON tblRenDevolucion.COD1_ART = tblCatArticulos.COD1_ART) INNER JOIN tblCatUnidades ON tblRenDevolucion.COD_UND = tblCatUnidades.COD_UND WHERE FOL_DEV='" +
                            folioSql + "'");

                    #region Detalle de la devolución

                    foreach (DataRow detalle in rstDet.Rows)
                    {
                        unidadSat = detalle["UND_CFDI"].ToString();

                        Concepto concepto = new Concepto();
                        // The unit value is the line's net total divided by the returned quantity,
                        // so the amount equals PCIO_NETO: 150 for 3 units gives 50 each and an
                        // amount of 150. A CAN_DEV of 0 divides by zero and throws.
                        precioConIncremento = Convert.ToDecimal(detalle["PCIO_NETO"]) / Convert.ToDecimal(detalle["CAN_DEV"]);
                        concepto.ValorUnitario = precioConIncremento;
                        ImporteTotalDeConceptos += precioConIncremento * Convert.ToDecimal(detalle["CAN_DEV"]);
                        concepto.Importe = precioConIncremento * Convert.ToDecimal(detalle["CAN_DEV"]);
                        string strCSQLTrn =
                            "SELECT DESC_ART FROM tblFEDescripciones WHERE FOLIO = '" + folioSql +
                            "' AND COD_ART = '" + EscaparSql(detalle["COD1_ART"].ToString()) + "' AND NUM_MOV = " +
                            detalle["NUM_MOV"].ToString();
                        // An override text from tblFEDescripciones is used when the scalar is
                        // non-empty. A null or empty scalar falls back to the catalog description.
                        string descripcionArticulo = Repository.ExecuteScalar<string>(strCSQLTrn);
                        if (!string.IsNullOrEmpty(descripcionArticulo))
                            concepto.Descripcion = descripcionArticulo;
                        else
                            concepto.Descripcion = detalle["DES1_ART"].ToString();

                        if (unidadSat.Equals("0"))
                            concepto.Unidad = "No Aplica";
                        else
                        {
                            if (descripcionUnidad == 1)
                                concepto.Unidad = detalle["DES_UND"].ToString();
                            else
                                concepto.Unidad = detalle["COD_UND"].ToString();
                            if (Convert.ToDecimal(detalle["EQV_UND"]) != 1)
                                concepto.Unidad = concepto.Unidad + " (" + Math.Round(Convert.ToDecimal(detalle["EQV_UND"])) + ")";
                        }

                        concepto.Cantidad = Convert.ToDecimal(detalle["CAN_DEV"].ToString());
                        concepto.Clave = detalle["COD1_ART"].ToString();

                        // Tax totals are accumulated with the same rules as the invoice lines: the
                        // first code is always recorded, and the second only when IMP2_ART is
                        // greater than zero.
                        int tc = (Convert.ToInt32(detalle["COD1_IMP"].ToString()));
                        if (!totalPorTipoImpuesto.ContainsKey(tc))
                        {
                            totalPorTipoImpuesto.Add(tc,
                                Convert.ToDecimal(detalle["IMP1_REG"]));
                        }
                        else
                        {
                            totalPorTipoImpuesto[tc] = totalPorTipoImpuesto[tc] +
                                                       Convert.ToDecimal(
                                                           detalle["IMP1_REG"]);
                        }
                        int tc2 = (Convert.ToInt32(detalle["COD2_IMP"].ToString()));
                        if (!totalPorTipoImpuesto.ContainsKey(tc2))
                        {
                            if (Convert.ToDecimal(detalle["IMP2_ART"]) > 0)
                                totalPorTipoImpuesto.Add(tc2,
                                    Convert.ToDecimal(detalle["IMP2_REG"]));
                        }
                        else
                        {
                            if (Convert.ToDecimal(detalle["IMP2_ART"]) > 0)
                                totalPorTipoImpuesto[tc2] = totalPorTipoImpuesto[tc2] +
                                                            Convert.ToDecimal(
                                                                detalle["IMP2_REG"]);
                        }

                        rstConceptos.Add(concepto);
                    }
                    #endregion

                    pacificRequest.Conceptos = rstConceptos;
                }
                else
                {
                    // Charges and credits read their detail lines from tblRenCargosAbonos by the
                    // general folio.
                    rstDet =
                        Repository.FillRecordSet("SELECT * FROM tblRenCargosAbonos WHERE FOL_GRL = '" + folioSql + "'");
                    // With no detail rows, a single concept carries the header's pre-tax amount
                    // (IMP_DOC − IVA_DOC), quantity 1, unit "PZA", key "0", and the name of the
                    // linked concept as its description.
                    if (rstDet.Rows.Count == 0)
                    {
                        Concepto concepto = new Concepto();
                        precioConIncremento = Convert.ToDecimal(rstFacturas.Rows[0]["SUB_DOC"].ToString());
                        concepto.ValorUnitario = precioConIncremento;
                        ImporteTotalDeConceptos += precioConIncremento;
                        concepto.Importe = precioConIncremento;
                        concepto.Descripcion =
                            Repository.ExecuteScalar<string>(
                                "SELECT DES_CON FROM tblConceptos INNER JOIN TBLENCCARGOSABONOS on tblConceptos.COD_CON = TBLENCCARGOSABONOS.COD_CON WHERE TBLENCCARGOSABONOS.FOL_GRL='" +
                                folioSql + "'");
                        concepto.Unidad = "PZA";
                        concepto.Cantidad = 1;
                        concepto.Clave = "0";

                        rstConceptos.Add(concepto);
                    }
                    else
                    {
                        foreach (DataRow detalle in rstDet.Rows)
                        {
                            // Example: a header TOT_DOC of 116 with IVA_DOC 16 and a row IMP_DOC
                            // of 58 gives 58 − 16 × 58 / 116 = 50. A TOT_DOC of 0 divides by zero
                            // and throws.
                            Concepto concepto = new Concepto();
                            // Each detail row is given its IMP_DOC minus its share of the
                            // header's IVA_DOC, with quantity 1 and unit price equal to the amount.
                            concepto.Importe = Convert.ToDecimal(detalle["IMP_DOC"].ToString()) -
                                               Convert.ToDecimal(rstFacturas.Rows[0]["IVA_DOC"]) * Convert.ToDecimal(detalle["IMP_DOC"].ToString()) / Convert.ToDecimal(rstFacturas.Rows[0]["TOT_DOC"]);
                            concepto.ValorUnitario = concepto.Importe;
                            concepto.Descripcion = detalle["CON_CEP"].ToString() + " - " + detalle["CON_GRL"].ToString();
                            concepto.Unidad = "PZA";
                            concepto.Cantidad = 1;
                            concepto.Clave = "0";
                            rstConceptos.Add(concepto);
                            ImporteTotalDeConceptos += concepto.Importe;
                        }

                    }
                }
                // Sets the concepts for both return and charge documents. On the return path this
                // replaces the same list reference that was already set.
                pacificRequest.Conceptos = rstConceptos;
            }

            // The discount block is attached only when itemized discount is requested and the
            // invoice lines produced a positive total.
            if (InfoDescto.TotalDescuento > 0 && bDescuentoDesglosado)
                pacificRequest.InformacionDeDescuento = InfoDescto;

            // Subtotal: SUB_DOC + IMPTO_INT, plus DES_CLI when the discount is itemized. SUB_DOC
            // 100, DES_CLI 10 and IMPTO_INT 0 give 110 with itemizing and 100 without.
            if (bDescuentoDesglosado)
                pacificRequest.SubTotal = Convert.ToDecimal(rstFacturas.Rows[0]["SUB_DOC"]) +
                                          Convert.ToDecimal(rstFacturas.Rows[0]["DES_CLI"]) +
                                          Convert.ToDecimal(rstFacturas.Rows[0]["IMPTO_INT"]);
            else
                pacificRequest.SubTotal = Convert.ToDecimal(rstFacturas.Rows[0]["SUB_DOC"]) +
                                          Convert.ToDecimal(rstFacturas.Rows[0]["IMPTO_INT"]);


            strCSQLTrnW = "";
            // Emitter data comes from the cache, keyed by the connection string, by the provider
            // name chosen by the connection-type test, and by the header's COD_EMPRESA (1 for
            // returns and charges).
            pacificRequest.Emisor = CacheFacturacion.ObtenerEmisor(
                Repository.ConnectionString,
                Repository.Provider.CreateConnection() is System.Data.OleDb.OleDbConnection
                    ? "System.Data.OleDb"
                    : "System.Data.Odbc",
                rstFacturas.Rows[0]["COD_EMPRESA"].ToString()
            );


            //Se obtiene el receptor del comprobante
            string sELECT = string.Empty;
            // The inner joins require the client's city, state and country codes to exist in their
            // tables. If any is missing, no row comes back and Rows[0] throws.
            sELECT =
                "SELECT tblCatClientes.NOM_CLI, tblCatClientes.RFC_CLI, tblCatClientes.CALL_NUM, tblCatClientes.COP_CLI, tblCatClientes.COL_CLI, tblCiudad.DES_CID, tblCiudad.MUN_CID, tblEstado.DES_EST, tblPais.DES_PAIS, tblCatClientes.NUM_EXT, tblCatClientes.NUM_INT FROM tblCatClientes\r\n                        INNER JOIN tblCiudad on tblCatClientes.COD_CID = tblCiudad.COD_CID\r\n                        INNER JOIN tblEstado  on tblCatClientes.COD_EST = tblEstado.COD_EST\r\n                        INNER JOIN tblPais on tblCatClientes.COD_PAIS = tblPais.COD_PAIS\r\n                         WHERE COD_CLI = '" + EscaparSql(rstFacturas.Rows[0]["COD_CLI"].ToString()) + "'";
            rstClientes = Repository.FillRecordSet(sELECT);
            var receptor = new Receptor();
            receptor.RazonSocial = rstClientes.Rows[0]["NOM_CLI"].ToString();
            // The RFC is normalized by removing spaces, hyphens and underscores. The e-mail list
            // passed in by the caller becomes the receptor's e-mail.
            receptor.RFC = rstClientes.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "").Replace("_", "");
            receptor.Email = strEmails;
            var domicilio = new DomicilioFiscal();
            domicilio.Calle = rstClientes.Rows[0]["CALL_NUM"].ToString();
            // An empty postal code or interior number is sent as null instead of "". When the
            // municipality is empty, the locality falls back to the city name.
            domicilio.CodigoPostal = string.IsNullOrEmpty(rstClientes.Rows[0]["COP_CLI"].ToString())
                ? null
                : rstClientes.Rows[0]["COP_CLI"].ToString();
            domicilio.Colonia = rstClientes.Rows[0]["COL_CLI"].ToString();
            domicilio.Ciudad = rstClientes.Rows[0]["DES_CID"].ToString();
            domicilio.Localidad = string.IsNullOrEmpty(rstClientes.Rows[0]["MUN_CID"].ToString())
                ? rstClientes.Rows[0]["DES_CID"].ToString()
                : rstClientes.Rows[0]["MUN_CID"].ToString();

            domicilio.EntidadFederativa = rstClientes.Rows[0]["DES_EST"].ToString();
            domicilio.Pais = rstClientes.Rows[0]["DES_PAIS"].ToString();
            domicilio.NumeroExterior = rstClientes.Rows[0]["NUM_EXT"].ToString();
            domicilio.NumeroInterior = string.IsNullOrEmpty(rstClientes.Rows[0]["NUM_INT"].ToString())
                ? null
                : rstClientes.Rows[0]["NUM_INT"].ToString();
            receptor.Domicilio = domicilio;
            pacificRequest.Receptor = receptor;

            //se obtienen los impuesto especificados en la factura y los que deben de ser trasladados
            var relacionImpuestos = new Impuestos();
            decimal totalImpuestos = 0;
            var listadoImpuestosTransladados = new List<ImpuestoTranslado>();
            var listadoImpuestosRetenciones = new List<ImpuestoRetencion>();
            ImpuestosLocales impuestosLocalesCompletos = null;
            var transladosLocales = new List<ImpuestosLocalesTrasladosLocales>();
            var retencionesLocales = new List<ImpuestosLocalesRetencionesLocales>();

            #region Capturando impuestos por factura

            // Services invoices take their taxes from the first tblFacturasServ row, which carries
            // one primary tax, one secondary tax and the IVA and ISR retentions. Other documents
            // derive their taxes from totalPorTipoImpuesto.
            if (variableServicios)
            {
                DataTable impuestosPorFacturaServ =
                    Repository.FillRecordSet(
                        "SELECT TI.DES_TIPO, TS.COD_IMPTO, TS.PORC_IMPTO, TS.IMP_IMPTO, TS.COD_IMPTO2, TS.PORC_IMPTO2, TS.IMP_IMPTO2, TS.PORC_RETIVA, TS.IMP_RETIVA, TS.PORC_RETISR, TS.IMP_RETISR, T1.TIPO_IMP, T2.TIPO_IMP AS TIPO_IMP2, T2.DES_IMP AS DES_TIPO2, TI2.DES_TIPO AS TIPOIMP2 FROM ((( tblFacturasServ AS TS JOIN tblImpuestos AS T1 ON TS.COD_IMPTO = T1.COD_IMP) JOIN tblTipoImpuesto AS TI ON T1.TIPO_IMP = TI.COD_TIPO) JOIN tblImpuestos AS T2 ON T2.COD_IMP = TS.COD_IMPTO2) JOIN tblTipoImpuesto AS TI2 ON T2.TIPO_IMP = TI2.COD_TIPO WHERE FOLIO_FAC = '" + folioSql + "'");

                #region Capturación de impuestos preeliminar
                var impuestosIniciales = new ImpuestoTranslado();
                // An exempt primary tax adds nothing, and its retentions are skipped as well,
                // because the retention code sits inside this block.
                if (impuestosPorFacturaServ.Rows[0]["DES_TIPO"].ToString() != "EXENTO")
                {
                    impuestosIniciales.Importe =
                        Convert.ToDecimal(impuestosPorFacturaServ.Rows[0]["IMP_IMPTO"].ToString());
                    impuestosIniciales.Nombre = impuestosPorFacturaServ.Rows[0]["DES_TIPO"].ToString() +
                                           " " +
                                           Convert.ToInt32(impuestosPorFacturaServ.Rows[0]["PORC_IMPTO"]) + "%";
                    impuestosIniciales.Tasa =
                        Convert.ToDecimal(impuestosPorFacturaServ.Rows[0]["PORC_IMPTO"].ToString());
                    // The tax type name (for example "IVA") is parsed case-insensitively into
                    // TipoImpTranslados. A name that matches no enum member throws
                    // ArgumentException. The transfer is kept only when its amount is positive.
                    impuestosIniciales.TipoImpuesto =
                        (TipoImpTranslados)
                        Enum.Parse(
                            typeof (TipoImpTranslados),
                            impuestosPorFacturaServ.Rows[0]["DES_TIPO"].ToString(),
                            true);
                    if (impuestosIniciales.Importe > 0)
                        listadoImpuestosTransladados.Add(impuestosIniciales);


                    // Retained IVA and ISR are added only when their amounts are positive, named
                    // like "IVA 4%" from the integer part of their rates.
                    var impuestosRetenidosIva = new ImpuestoRetencion();
                    impuestosRetenidosIva.Importe =
                        Convert.ToDecimal(impuestosPorFacturaServ.Rows[0]["IMP_RETIVA"].ToString());
                    impuestosRetenidosIva.Nombre = "IVA " + Convert.ToInt32(impuestosPorFacturaServ.Rows[0]["PORC_RETIVA"]) +
                                                   "%";
                    impuestosRetenidosIva.TipoImpuesto = TipoImpRetenidos.Iva;
                    if (impuestosRetenidosIva.Importe > 0)
                        listadoImpuestosRetenciones.Add(impuestosRetenidosIva);

                    var impuestosRetenidosIsr = new ImpuestoRetencion();
                    impuestosRetenidosIsr.Importe =
                        Convert.ToDecimal(impuestosPorFacturaServ.Rows[0]["IMP_RETISR"].ToString());
                    impuestosRetenidosIsr.Nombre = "ISR " +
                                                   Convert.ToInt32(impuestosPorFacturaServ.Rows[0]["PORC_RETISR"]) + "%";
                    impuestosRetenidosIsr.TipoImpuesto = TipoImpRetenidos.Isr;
                    if (impuestosRetenidosIsr.Importe > 0)
                        listadoImpuestosRetenciones.Add(impuestosRetenidosIsr);
                }
                #endregion

                #region Ajustar impuestos2

                // A secondary tax of type 3 is a local tax. It goes to the local-tax complement
                // and is not added to the transferred list.
                if (impuestosPorFacturaServ.Rows[0]["TIPO_IMP2"].ToString() == "3")
                {
                    if (impuestosLocalesCompletos == null)
                        impuestosLocalesCompletos = new ImpuestosLocales();
                    var trasladosLocalesAdicionales = new ImpuestosLocalesTrasladosLocales();
                    trasladosLocalesAdicionales.Importe =
                        Convert.ToDecimal(impuestosPorFacturaServ.Rows[0]["IMP_IMPTO2"].ToString());
                    trasladosLocalesAdicionales.ImpLocTrasladado =
                        impuestosPorFacturaServ.Rows[0]["DES_TIPO2"].ToString();
                    trasladosLocalesAdicionales.TasadeTraslado =
                        Convert.ToDecimal(impuestosPorFacturaServ.Rows[0]["PORC_IMPTO2"].ToString());

                    transladosLocales.Add(trasladosLocalesAdicionales);
                }
                else if (impuestosPorFacturaServ.Rows[0]["TIPOIMP2"].ToString() != "EXENTO")
                {

                    // A secondary IVA is merged into a transfer with the same rate when one
                    // exists: a primary of 16.00 at 16% plus a secondary of 4.00 at 16% gives one
                    // transfer of 20.00. With no match, a new transfer is added.
                    if (impuestosPorFacturaServ.Rows[0]["DES_TIPO2"].ToString().Contains("IVA"))
                    {
                        bool existencia = false;
                        foreach (ImpuestoTranslado itr in listadoImpuestosTransladados)
                        {
                            if (itr.Tasa == Convert.ToDecimal(impuestosPorFacturaServ.Rows[0]["PORC_IMPTO2"].ToString()))
                            {
                                existencia = true;
                                itr.Importe += Convert.ToDecimal(impuestosPorFacturaServ.Rows[0]["IMP_IMPTO2"]);
                                break;
                            }
                        }
                        if (existencia == false)
                        {
                            var impuestosAdicionalesIva = new ImpuestoTranslado();
                            impuestosAdicionalesIva.Importe =
                                Convert.ToDecimal(impuestosPorFacturaServ.Rows[0]["IMP_IMPTO2"].ToString());
                            // The new entry's name uses the primary tax type's description with
                            // the secondary rate, while its enum type is parsed from the secondary
                            // type name.
                            impuestosAdicionalesIva.Nombre = impuestosPorFacturaServ.Rows[0]["DES_TIPO"].ToString() +
                                                             " " +
                                                             Convert.ToInt32(impuestosPorFacturaServ.Rows[0]["PORC_IMPTO2"]) + "%";
                            impuestosAdicionalesIva.Tasa =
                                Convert.ToDecimal(impuestosPorFacturaServ.Rows[0]["PORC_IMPTO2"].ToString());
                            impuestosAdicionalesIva.TipoImpuesto =
                                (TipoImpTranslados)
                                Enum.Parse(
                                    typeof (TipoImpTranslados),
                                    impuestosPorFacturaServ.Rows[0]["TIPOIMP2"].ToString(), 
                                    true);

                            if (impuestosAdicionalesIva.Importe > 0)
                                listadoImpuestosTransladados.Add(impuestosAdicionalesIva);
                        }
                    }
                    // A secondary ISR adds to a retention whose name starts with the same three
                    // letters and contains the rate text. Without a match, it is added as a new
                    // ISR or IVA retention, chosen by the first three letters of its name, and
                    // only when its amount is positive.
                    if (impuestosPorFacturaServ.Rows[0]["DES_TIPO2"].ToString().Contains("ISR"))
                    {

                        bool existencia = false;
                        foreach (ImpuestoRetencion irt in listadoImpuestosRetenciones)
                        {
                            if (irt.Nombre.Substring(0,3).Contains(impuestosPorFacturaServ.Rows[0]["DES_TIPO2"].ToString().Substring(0, 3))
                                && irt.Nombre.Contains(impuestosPorFacturaServ.Rows[0]["PORC_IMPTO2"].ToString()))
                            {
                                existencia = true;
                                irt.Importe += Convert.ToDecimal(impuestosPorFacturaServ.Rows[0]["IMP_IMPTO2"]);
                                break;
                            }
                        }
                        if (existencia == false)
                        {
                            if (impuestosPorFacturaServ.Rows[0]["DES_TIPO2"].ToString().Substring(0,3).Contains("IVA"))
                            {
                                var impuestosAdicionalesIva = new ImpuestoRetencion();

                                impuestosAdicionalesIva.Importe =
                                    Convert.ToDecimal(impuestosPorFacturaServ.Rows[0]["IMP_IMPTO2"].ToString());
                                impuestosAdicionalesIva.Nombre = "IVA " +
                                                                 Convert.ToInt32(impuestosPorFacturaServ.Rows[0]["PORC_IMPTO2"]) + "%";
                                impuestosAdicionalesIva.TipoImpuesto = TipoImpRetenidos.Iva;
                                if (impuestosAdicionalesIva.Importe > 0)
                                    listadoImpuestosRetenciones.Add(impuestosAdicionalesIva);
                            }
                            if (impuestosPorFacturaServ.Rows[0]["DES_TIPO2"].ToString().Substring(0, 3).Contains("ISR"))
                            {
                                var impuestosAdicionalesIsr = new ImpuestoRetencion();
                                impuestosAdicionalesIsr.Importe =
                                    Convert.ToDecimal(impuestosPorFacturaServ.Rows[0]["IMP_IMPTO2"].ToString());
                                impuestosAdicionalesIsr.Nombre = "ISR " +
                                                                 Convert.ToInt32(impuestosPorFacturaServ.Rows[0]["PORC_IMPTO2"]) + "%";
                                impuestosAdicionalesIsr.TipoImpuesto = TipoImpRetenidos.Isr;
                                if (impuestosAdicionalesIsr.Importe > 0)
                                    listadoImpuestosRetenciones.Add(impuestosAdicionalesIsr);
                            }
                        }
                    }
                }
                #endregion
            }
            else
            {
                // Each accumulated tax code is looked up in tblImpuestos. Type 3 becomes a local
                // transfer carrying the accumulated amount and rate. A code that is neither exempt
                // nor integrated (INTEGRA_IMP of 1 or −1) becomes a transferred tax. Integrated
                // taxes are skipped because their amounts already sit in the concept prices.
                foreach (KeyValuePair<int, decimal> totalPorTipoPersonalizado in totalPorTipoImpuesto)
                {
                    DataTable datosImpuestos =
                        Repository.FillRecordSet(
                            "SELECT DES_TIPO,POR_IMP,INTEGRA_IMP,TIPO_IMP,DES_IMP FROM tblImpuestos  JOIN tblTipoImpuesto ON tblImpuestos.TIPO_IMP = tblTipoImpuesto.COD_TIPO WHERE COD_IMP = " + totalPorTipoPersonalizado.Key);
                    if (datosImpuestos.Rows[0]["TIPO_IMP"].ToString() == "3")
                    {
                        if (impuestosLocalesCompletos == null)
                            impuestosLocalesCompletos = new ImpuestosLocales();
                        var trasladosLocalesAdicionales = new ImpuestosLocalesTrasladosLocales();
                        trasladosLocalesAdicionales.Importe = totalPorTipoPersonalizado.Value;
                        trasladosLocalesAdicionales.ImpLocTrasladado =
                            datosImpuestos.Rows[0]["DES_IMP"].ToString();
                        trasladosLocalesAdicionales.TasadeTraslado =
                            Convert.ToDecimal(datosImpuestos.Rows[0]["POR_IMP"].ToString());

                        transladosLocales.Add(trasladosLocalesAdicionales);
                    }
                    else
                    {
                        if (datosImpuestos.Rows[0]["DES_TIPO"].ToString() != "EXENTO" &&
                            !Math.Abs(Convert.ToInt32(datosImpuestos.Rows[0]["INTEGRA_IMP"])).Equals(1)
                            )
                        {
                            var impuestoGlobal = new ImpuestoTranslado();
                            impuestoGlobal.Importe = totalPorTipoPersonalizado.Value;
                            impuestoGlobal.Nombre = datosImpuestos.Rows[0]["DES_TIPO"].ToString();
                            impuestoGlobal.Tasa = Convert.ToDecimal(datosImpuestos.Rows[0]["POR_IMP"].ToString());
                            impuestoGlobal.TipoImpuesto =
                                (TipoImpTranslados)
                                Enum.Parse(
                                    typeof (TipoImpTranslados),
                                    datosImpuestos.Rows[0]["DES_TIPO"].ToString(),
                                    true);
                            listadoImpuestosTransladados.Add(impuestoGlobal);
                        }
                    }
                }

                // A zero ISR retention is always added on the non-services path, so the retention
                // list is never empty there, while its total stays 0.
                var impuestoTempRetenciones = new ImpuestoRetencion();
                impuestoTempRetenciones.Importe = Convert.ToDecimal(0);
                impuestoTempRetenciones.Nombre = "ISR";
                impuestoTempRetenciones.TipoImpuesto = TipoImpRetenidos.Isr;
                listadoImpuestosRetenciones.Add(impuestoTempRetenciones);
            }

            // Charge/credit documents replace every transferred tax gathered so far with a single
            // IVA entry built from their header, provided a header row is found.
            if (strTipoDocto == "2")
            {
                DataTable rstDatos;

                if (strTipoDocto == "2")
                    rstDatos =
                        Repository.FillRecordSet(
                            "SELECT IMP_DOC, IVA_DOC, POR_IMP FROM tblEncCargosAbonos WHERE FOL_GRL = '" + folioSql.Trim() + "'");
                else
                    rstDatos = new DataTable("tblEncDevolucion");
                if (rstDatos.Rows.Count > 0)
                {
                    listadoImpuestosTransladados.Clear();
                    var impuestosTempIva = new ImpuestoTranslado();
                    impuestosTempIva.Nombre = "IVA";
                    // When POR_IMP is 0, the rate is derived from the totals: IMP_DOC 116 with
                    // IVA_DOC 16 gives 116 × 100 / 100 − 100 = 16. The direct (Decimal) casts
                    // require these columns to hold decimal values.
                    if (Convert.ToDecimal(rstDatos.Rows[0]["POR_IMP"]).Equals(0))
                        impuestosTempIva.Tasa =
                            Math.Round(
                                Convert.ToDecimal(((Decimal) rstDatos.Rows[0]["IMP_DOC"]*100)/
                                                  ((Decimal) rstDatos.Rows[0]["IMP_DOC"] -
                                                   (Decimal) rstDatos.Rows[0]["IVA_DOC"]) - 100), 0);
                    else
                        impuestosTempIva.Tasa = Convert.ToDecimal(rstDatos.Rows[0]["POR_IMP"]);
                    impuestosTempIva.TipoImpuesto = TipoImpTranslados.Iva;
                    impuestosTempIva.Importe =
                        Convert.ToDecimal(rstDatos.Rows[0]["IVA_DOC"].ToString());
                    listadoImpuestosTransladados.Add(impuestosTempIva);
                    totalImpuestos += impuestosTempIva.Importe;
                }
            }

            // Totals are summed over the ungrouped lists, zero entries included, before the merge
            // below. Grouping does not change a sum, so the totals match the grouped list.
            relacionImpuestos.TotalImpuestosTransladados = listadoImpuestosTransladados.Sum(P => P.Importe);
            relacionImpuestos.TotalImpuestosRetenidos = listadoImpuestosRetenciones.Sum(P => P.Importe);
            #region Agrupaion de impuestos
            // Entries with the same rate and tax type are merged into copies, so the originals
            // keep their values: IVA 16% entries of 10 and 6 become one entry of 16. A zero amount
            // never starts a new group.
            var listadoImpuestosTransladados2 = new List<ImpuestoTranslado>();
            foreach (ImpuestoTranslado it in listadoImpuestosTransladados)
            {
                bool AgregadoOComparado = false;
                foreach (ImpuestoTranslado it2 in listadoImpuestosTransladados2)
                {
                    if (it2.Tasa.Equals(it.Tasa) && it2.TipoImpuesto.Equals(it.TipoImpuesto))
                    {
                        it2.Importe += it.Importe;
                        AgregadoOComparado = true;
                        break;
                    }
                }
                if (!AgregadoOComparado && it.Importe > 0)
                {
                    var tempAgregar = new ImpuestoTranslado();
                    tempAgregar.Importe = it.Importe;
                    tempAgregar.Nombre = it.Nombre;
                    tempAgregar.Tasa = it.Tasa;
                    tempAgregar.TipoImpuesto = it.TipoImpuesto;
                    listadoImpuestosTransladados2.Add(tempAgregar);
                }
            }
            relacionImpuestos.Transladados = listadoImpuestosTransladados2;
            #endregion

            var listadoImpuestosRetenciones2 = new List<ImpuestoRetencion>();
            listadoImpuestosRetenciones2 = listadoImpuestosRetenciones;
            // Retentions are passed through ungrouped, so two ISR entries with the same rate stay
            // separate.
            relacionImpuestos.Retenciones = listadoImpuestosRetenciones2;
            pacificRequest.Impuestos = relacionImpuestos;
            #endregion
            #region Complementos
            var complementosInformacion = new Complemento();
            // The local-tax complement is attached only when a local transfer or retention was
            // collected. Adding a local transfer always creates impuestosLocalesCompletos first,
            // so it exists here. The retention list is attached only when its total is positive.
            if (transladosLocales.Count > 0 || retencionesLocales.Count > 0)
            {
                impuestosLocalesCompletos.TotaldeTraslados = transladosLocales.Sum(P => P.Importe);
                impuestosLocalesCompletos.TotaldeRetenciones = retencionesLocales.Sum(P => P.Importe);
                impuestosLocalesCompletos.TrasladosLocales = transladosLocales;
                if (impuestosLocalesCompletos.TotaldeRetenciones > 0)
                    impuestosLocalesCompletos.RetencionesLocales = retencionesLocales;
                complementosInformacion.Complementos.Add(impuestosLocalesCompletos);
                pacificRequest.Complemento = complementosInformacion;
            }
            #endregion

            #region Tipo de cambio y moneda
            //Se selecciona la moneda del comprobante y el tipo de cambio que se usa en la factura.
            sELECT = "SELECT DES_MON,TIP_CAM, ABREVIA FROM tblMonedas WHERE COD_MON = 1";
            // Currency code 1 supplies the currency name, the exchange rate and, further down, the
            // abbreviation. If that row is missing, Rows[0] throws.
            DataTable rstDMoneda = Repository.FillRecordSet(sELECT);
            pacificRequest.Moneda = rstDMoneda.Rows[0]["DES_MON"].ToString();
            pacificRequest.TipoDeCambio = Convert.ToDecimal(rstDMoneda.Rows[0]["TIP_CAM"]);
            // The rate read from the table is passed to TomarTipoDeCambioDeArchivoIni, and its
            // return value becomes the request's exchange rate.
            pacificRequest.TipoDeCambio = TomarTipoDeCambioDeArchivoIni(pacificRequest.TipoDeCambio);
            #endregion

            // The printed payment form is always the single-installment text, whatever FormaDePago
            // was set to above.
            pacificRequest.FormaDePagoFactura = "PAGO EN UNA SOLA EXHIBICIÓN.";

            // Services invoices take the SAT payment method and account from their own row. An
            // empty method becomes "99" and an empty account becomes "No Identificado". The
            // metodoPago and cuentaPago arguments are not used on this path.
            if (variableServicios)
            {
                sELECT =
                    "SELECT SAT_MPAGO, NUM_CTA FROM tblFacturasServ JOIN tblFormasPago ON tblFacturasServ.MET_PAGO = tblFormasPago.COD_FRP WHERE FOLIO_FAC = '" +
                    folioSql + "';";
                DataTable rsMetodos = Repository.FillRecordSet(sELECT);
                pacificRequest.MetodoDePago = rsMetodos.Rows[0]["SAT_MPAGO"].ToString();
                if (pacificRequest.MetodoDePago.Trim().Equals(string.Empty))
                    pacificRequest.MetodoDePago = "99";
                pacificRequest.NumeroCuentaPago = rsMetodos.Rows[0]["NUM_CTA"].ToString().Trim();
                if (pacificRequest.NumeroCuentaPago.Equals(string.Empty))
                    pacificRequest.NumeroCuentaPago = "No Identificado";
            }
            else
            {
                // An explicit metodoPago from the caller takes priority over the cash-register
                // lookup.
                if (!string.IsNullOrEmpty(metodoPago))
                {
                    pacificRequest.MetodoDePago = metodoPago;
                }
                else
                {
                    // Each type queries the cash movements linked to the document and groups them
                    // by SAT method, largest summed amount first. Types 2 and 3 go through
                    // tblEncCargosAbonos, and 4 goes through tblEncDevolucion.
                    switch (strTipoDocto)
                    {
                        case "1":
                            pacificRequest.TipoDeComprobante = TipoComprobante.Ingreso;
                            sELECT =
                                "(SELECT DISTINCT tblFormasPago.SAT_MPAGO, SUM(IMP_MBA) AS SUMATORIA\r\n                                 FROM (tblNotasporFactura JOIN tblAuxCaja ON tblNotasporFactura.FOLIO_NV = tblAuxCaja.REF_DOC)\r\n                                             JOIN tblFormasPago ON tblFormasPago.COD_FRP = tblAuxCaja.COD_FRP\r\n                                 WHERE FOLIO_FACT = '" + folioSql + "' GROUP BY tblFormasPago.SAT_MPAGO ORDER BY SUMATORIA DESC) ";
                            break;
                        case "2":
                        case "3":
                            sELECT =
                                "(SELECT DISTINCT tblFormasPago.SAT_MPAGO, SUM(IMP_MBA) AS SUMATORIA\r\n                                 FROM (tblEncCargosAbonos JOIN tblAuxCaja ON tblEncCargosAbonos.FOL_DOC = tblAuxCaja.REF_DOC)\r\n                                             JOIN tblFormasPago ON tblFormasPago.COD_FRP = tblAuxCaja.COD_FRP\r\n                                 WHERE tblEncCargosAbonos.FOL_GRL = '" + folioSql + "' GROUP BY tblFormasPago.SAT_MPAGO ORDER BY SUMATORIA DESC) ";
                            break;
                        case "4":
                            sELECT = "(SELECT DISTINCT tblFormasPago.SAT_MPAGO, SUM(IMP_MBA) AS SUMATORIA\r\n                                 FROM (tblEncDevolucion JOIN tblAuxCaja ON tblEncDevolucion.FOL_DEV = tblAuxCaja.REF_DOC)\r\n                                             JOIN tblFormasPago ON tblFormasPago.COD_FRP = tblAuxCaja.COD_FRP\r\n                                 WHERE FOL_DEV = '" + folioSql +
                                     "' GROUP BY tblFormasPago.SAT_MPAGO ORDER BY SUMATORIA DESC) ";
                            break;
                    }
                    DataTable rsMetodos = Repository.FillRecordSet(sELECT);
                    pacificRequest.MetodoDePago = string.Empty;
                    // The codes are joined with commas in that order: methods "03" (500) and "01"
                    // (200) give "03,01". No rows leave the value empty, which the next check
                    // turns into "99".
                    for (int i = 0; i < rsMetodos.Rows.Count; i++)
                        pacificRequest.MetodoDePago = pacificRequest.MetodoDePago + (pacificRequest.MetodoDePago != string.Empty ? "," : "") +
                                                      rsMetodos.Rows[i]["SAT_MPAGO"].ToString();
                }
                if (pacificRequest.MetodoDePago.Trim().Equals(string.Empty))
                    pacificRequest.MetodoDePago = "99";
                // With an explicit method, the account is cuentaPago, or "No Identificado" when
                // cuentaPago is empty. Without one, the account is looked up from the cash
                // movements.
                if (!string.IsNullOrEmpty(metodoPago))
                {
                    if (!String.IsNullOrEmpty(cuentaPago))
                    {
                        pacificRequest.NumeroCuentaPago = cuentaPago;
                    }
                    else
                    {
                        pacificRequest.NumeroCuentaPago = "No Identificado";
                    }

                }
                else
                {
                    // Selects the account of the largest cash movement that has a non-empty
                    // account and whose payment form is not code 1.
                    switch (strTipoDocto)
                    {
                        case "1":
                            pacificRequest.TipoDeComprobante = TipoComprobante.Ingreso;
                            sELECT =
                                "SELECT tblAuxCaja.CTA_PAGO\r\n                                 FROM tblNotasporFactura JOIN tblAuxCaja ON tblNotasporFactura.FOLIO_NV = tblAuxCaja.REF_DOC                                 \r\n                                 WHERE FOLIO_FACT = '" + folioSql +
                                "' AND tblAuxCaja.CTA_PAGO <> '' AND tblAuxCaja.COD_FRP<>1 ORDER BY IMP_MBA DESC";
                            break;
                        case "2":
                        case "3":
                            sELECT =
                                "SELECT tblAuxCaja.CTA_PAGO\r\n                                 FROM tblEncCargosAbonos JOIN tblAuxCaja ON tblEncCargosAbonos.FOL_DOC = tblAuxCaja.REF_DOC                                 \r\n                                 WHERE tblEncCargosAbonos.FOL_GRL = '" + folioSql +
                                "' AND tblAuxCaja.CTA_PAGO <> '' AND tblAuxCaja.COD_FRP<>1 ORDER BY IMP_MBA DESC";
                            break;
                        case "4":
                            sELECT =
                                "SELECT tblAuxCaja.CTA_PAGO\r\n                                 FROM tblEncDevolucion JOIN tblAuxCaja ON tblEncDevolucion.FOL_DEV = tblAuxCaja.REF_DOC                                 \r\n                                 WHERE FOL_DEV = '" + folioSql +
                                "' AND tblAuxCaja.CTA_PAGO <> '' AND tblAuxCaja.COD_FRP<>1 ORDER BY IMP_MBA DESC";
                            break;
                    }
                    DataTable rsMetodos = Repository.FillRecordSet(sELECT);
                    // No row, an empty value, or an account shorter than 4 characters gives "No
                    // Identificado". "12" is replaced, while "1234" is kept.
                    pacificRequest.NumeroCuentaPago = rsMetodos.Rows.Count.Equals(0) ||
                           rsMetodos.Rows[0][0].Equals(String.Empty) || rsMetodos.Rows[0][0].ToString().Length < 4
                        ? "No Identificado"
                        : rsMetodos.Rows[0]["CTA_PAGO"].ToString();
                }
            }
            sELECT =
                "SELECT DES_EXPED FROM tblEmpresa JOIN tblExpedicion ON tblEmpresa.EXPEDICION = tblExpedicion.COD_EXPED WHERE COD_EMPRESA = 1";
            DataTable rstDMonOpt = Repository.FillRecordSet(sELECT);
            // The issuing place comes from company 1's expedition record. No row or an empty value
            // gives "No Identificado".
            pacificRequest.LugarDeExpedicion = rstDMonOpt.Rows.Count.Equals(0) ||
                                               rstDMonOpt.Rows[0][0].Equals(String.Empty)
                ? "No Identificado"
                : rstDMonOpt.Rows[0]["DES_EXPED"].ToString();
            // The abbreviation is taken from the same currency row read for the exchange rate.
            pacificRequest.TipoMonedaAbrev = rstDMoneda.Rows[0]["ABREVIA"].ToString();

            pacificRequest.NotaFactura = rstFacturas.Rows[0]["NOTA"].ToString();

            var notasDeVentasAuxiliar = new List<string>();
            // Sale notes are listed only when requested. For a sale-of-the-day invoice the list
            // stays empty, because those notes were already written into the single concept's
            // description.
            if (imprimirNotasVenta)
            {
                switch (strTipoDocto)
                {
                    case "1":
                        if (esVentaDelDia)
                        {
                        }
                        else
                        {
                            sELECT =
                                "SELECT FOL_GRL AS FOLIO_NV, ROUND(TOT_DOC,2) AS TOT_DOC, ROUND(SUB_DOC+IMPTO_INT,2) AS SUB_DOC, ROUND(IVA_DOC,2) AS IVA_DOC FROM tblGralVentas INNER JOIN tblNotasPorFactura ON tblGralVentas.REF_DOC = tblNotasPorFactura.FOLIO_NV WHERE tblNotasPorFactura.FOLIO_FACT = '" +
                                folioSql + "';";
                            DataTable rstNVentaTemp = Repository.FillRecordSet(sELECT);
                            foreach (DataRow rw in rstNVentaTemp.Rows)
                                notasDeVentasAuxiliar.Add(rw["FOLIO_NV"].ToString()
                                                          + "($" + rw["TOT_DOC"].ToString() + " $" + rw["SUB_DOC"].ToString() + " $"
                                                          + rw["IVA_DOC"].ToString() + ")");
                        }
                        break;
                    default:
                        // For non-invoice types, the distinct reference folios of the
                        // charge/credit detail lines are listed, without amounts.
                        sELECT =
                             "SELECT DISTINCT tblRenCargosAbonos.FOL_REF AS FOLIO_NV\r\n                                FROM tblEncCargosAbonos JOIN tblRenCargosAbonos ON tblEncCargosAbonos.FOL_DOC = tblRenCargosAbonos.FOL_DOC \r\n                                WHERE tblEncCargosAbonos.FOL_GRL = '" + folioSql + "'";
                        var rstNVentaTemp2 = Repository.FillRecordSet(sELECT);
                        foreach (DataRow rw in rstNVentaTemp2.Rows)
                            notasDeVentasAuxiliar.Add(rw["FOLIO_NV"].ToString());
                        break;
                }
            }
            // Always assigned, so the request carries an empty list when printing is off or
            // nothing was found.
            pacificRequest.NotaDeVentas = notasDeVentasAuxiliar;

            // Restores the cursor set to WaitCursor near the start; this line runs only when the
            // method reaches its normal return.
            Cursor.Current = Cursors.Default;

            // The request still has to pass _cfDiValidatorV2 in Generar before it is sent to the
            // engine.
            return pacificRequest;
        }


        #endregion
    }
}
