/*
 * Builds the request for a payment-receipt CFDI (type "P") from one charges-and-payments document.
 * GeneraPagos_PACIFIC reads the issuing location, the receiver and the grouped payment forms, then
 * gives each payment form the related invoices or notes with installment number, prior balance,
 * paid amount and remaining balance. The two anticipos helpers gather related folios into one
 * DataTable: the outer one walks notes and payment lines, and the inner one copies the running
 * table and appends the first stamped row it finds. Folio values placed in SQL text first pass
 * through EscaparValorSql.
 */
using System;
using System.Collections.Generic;
using System.Data;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LorroRo.Models;

namespace LorroRo
{
    public partial class CFDiBuilderV3 : CFDiBuilder, ICFDiBuilderV3
    {
        /// <summary>
        /// Runs in one of two directions. For an invoice folio, it finds the invoice's notes, then
        /// the payment lines of concepts with CFDI_PAGO = 2 that reference each note, and adds each
        /// payment document. For an advance folio, it reads the document's own lines, maps each
        /// referenced note to its invoices, and passes the line's IMP_DOC as the amount. The result
        /// is threaded through every helper call and reassigned each time.
        /// </summary>
        private DataTable ObtenerFoliosRelacionadosAnticipos(string facturaFolio, bool esFolioAnticipo)
        {
            // Starts with no columns. The helper treats zero columns as the signal to take its
            // schema from the first query that returns rows. If nothing is found, this column-less
            // table is returned.
            DataTable doctoPrevs = new DataTable();
            if (!esFolioAnticipo)
            {
                DataTable nvs = Repository.FillRecordSet("SELECT FOLIO_NV FROM tblNotasPorFactura WHERE FOLIO_FACT = '" + EscaparValorSql(facturaFolio) + "';");
                foreach (DataRow nv in nvs.Rows)
                {
                    DataTable pagos = Repository.FillRecordSet("SELECT CA.FOL_DOC FROM tblRenCargosAbonos AS CA INNER JOIN tblConceptos AS CO ON CA.CON_CEP = CO.COD_CON WHERE CA.FOL_REF = '" + EscaparValorSql(nv["FOLIO_NV"].ToString()) + "' AND CO.CFDI_PAGO = 2;");
                    foreach (DataRow pago in pagos.Rows)
                        doctoPrevs = ObtenerFoliosRelacionadosAnticipos_DatosCFDI(pago["FOL_DOC"].ToString(), esFolioAnticipo, false, null, doctoPrevs);
                }
            }
            else
            {
                DataTable nvs = Repository.FillRecordSet("SELECT FOL_REF, IMP_DOC FROM tblRenCargosAbonos WHERE FOL_DOC = '" + EscaparValorSql(facturaFolio) + "';");
                foreach (DataRow nv in nvs.Rows)
                {
                    DataTable fac = Repository.FillRecordSet("SELECT FOLIO_FACT FROM tblNotasPorFactura WHERE FOLIO_NV = '" + EscaparValorSql(nv["FOL_REF"].ToString()) + "';");
                    // A note with no invoice is looked up under its own folio. Only here and below
                    // is generarError true, so a missing electronic record throws instead of being
                    // skipped.
                    if (fac.Rows.Count.Equals(0))
                        doctoPrevs = ObtenerFoliosRelacionadosAnticipos_DatosCFDI(nv["FOL_REF"].ToString(), esFolioAnticipo, true, nv["IMP_DOC"].ToString(), doctoPrevs);
                    else
                    {
                        foreach (DataRow factura in fac.Rows)
                            doctoPrevs = ObtenerFoliosRelacionadosAnticipos_DatosCFDI(factura["FOLIO_FACT"].ToString(), esFolioAnticipo, true, nv["IMP_DOC"].ToString(), doctoPrevs);
                    }
                }
            }
            return doctoPrevs;
        }

        /// <summary>
        /// Returns a new table rather than changing prevValues, so callers must use the return
        /// value. Only the first row of the query is imported, even when the join returns several.
        /// </summary>
        private DataTable ObtenerFoliosRelacionadosAnticipos_DatosCFDI(string folio, bool esFolioAnticipo, bool generarError, string monto, DataTable prevValues)
        {
            DataTable factura = new DataTable();
            DataTable doctoPrev = new DataTable();
            // Copy duplicates both the schema and the rows, so the caller's table is left
            // unchanged.
            if (!prevValues.Columns.Count.Equals(0))
                doctoPrev = prevValues.Copy();

            // On the invoice path, IMP_DOC comes from the charge lines joined by FOL_DOC.
            if (!esFolioAnticipo)
                factura = Repository.FillRecordSet("SELECT FOLIO_INTERNO, TIMBRE_UUID, IMP_DOC FROM tblFacturaElectronica INNER JOIN tblRenCargosAbonos ON FOLIO_INTERNO = FOL_DOC WHERE FOLIO_INTERNO = '" + EscaparValorSql(folio) + "';");
            else
                factura = Repository.FillRecordSet("SELECT FOLIO_INTERNO, TIMBRE_UUID, " + monto + " AS IMP_DOC FROM tblFacturaElectronica INNER JOIN tblFacturasEnc ON FOLIO_INTERNO = FOLIO_FAC WHERE FOLIO_INTERNO = '" + EscaparValorSql(folio) + "';");
            
            if (factura.Rows.Count > 0)
            {
                // Both queries produce FOLIO_INTERNO, TIMBRE_UUID and IMP_DOC, so a schema cloned
                // from either branch accepts rows from later calls.
                if (doctoPrev.Columns.Count.Equals(0))
                    doctoPrev = factura.Clone();
                doctoPrev.ImportRow(factura.Rows[0]);
            }
            else if (generarError)
            {
                // Reached only when the caller asked for errors. The invoice path lets missing
                // folios drop out silently.
                throw new Exception("No existe el Documento Relacionado para NV: " + folio);
            }
            return doctoPrev;
        }

        /// <summary>
        /// Returns every column of tblferelacionados for the folio, without further processing.
        /// </summary>
        private DataTable ObtenerFoliosRelacionadosEsServicio(string facturaFolio)
        {
            DataTable dtRelacionadosMaquinas = Repository.FillRecordSet("SELECT * FROM tblferelacionados WHERE FOLIO = '" + EscaparValorSql(facturaFolio) + "'");
            return dtRelacionadosMaquinas;
        }

        /// <summary>
        /// Builds a payment CFDI request for the document strFacturaFolio. The document must exist
        /// in tblEncCargosAbonos and must have a receiver row, because both are read through
        /// Rows[0] without a count check. An empty result there throws.
        /// </summary>
        private CFDiRequestV3 GeneraPagos_PACIFIC(string strFacturaFolio, string strTipoDocto, string strEmails, bool bRevisaFacturasPendientes, bool bDescuentoDesglosado, string formaPagoSAT, string cuentaPago, bool imprimirNotasVenta)
        {
            CFDiRequestV3 cfdiRequestC = new CFDiRequestV3();
            ParametrosGenerales dtParametrosGenerales = Repository.GetEmpresaParametrosGenerales();
            // The second repository uses the DSN and asistencia connection strings. It runs the
            // METODO_PAGO, installment, prior-payment and invoice-total queries; all other queries
            // use Repository.
            Repository RepositoryAsis = new Repository(_connectionStringDSN, _connectionStringAsistencia);
            string strSQL = string.Empty;
            string strFolioSql = EscaparValorSql(strFacturaFolio);
            DefinirNumeroDelFolio(cfdiRequestC, "6", strFacturaFolio, dtParametrosGenerales.FacturaElectronicaFolioNumero);
            AsignarTipoPrecomprobante(cfdiRequestC, "P", TipoComprobante.I);
            DefinirSerie(cfdiRequestC, "", "unica");
            // A payment receipt carries zero subtotal and total. The amounts travel in the
            // RecepcionPagos complements built below.
            cfdiRequestC.SubTotal = 0;
            cfdiRequestC.Moneda = "PESOS MEXICANOS";
            cfdiRequestC.TipoMonedaAbrev = "XXX";
            cfdiRequestC.TotalFacturar = Math.Round(0M, 2);
            strSQL = "SELECT CP_EMP, DES_EXPED FROM tblEmpresa JOIN tblExpedicion ON tblEmpresa.EXPEDICION = tblExpedicion.COD_EXPED WHERE COD_EMPRESA = 1";
            DataTable dtDatosEmpresa = Repository.FillRecordSet(strSQL);
            // Falls back to "No Identificado" when there is no company row or its first column
            // (CP_EMP) is empty. The DES_EXPED line below uses the same CP_EMP test.
            cfdiRequestC.LugarExpedicion = !dtDatosEmpresa.Rows.Count.Equals(0) && !dtDatosEmpresa.Rows[0][0].Equals(string.Empty) ? dtDatosEmpresa.Rows[0]["CP_EMP"].ToString() : "No Identificado";
            cfdiRequestC.LugarDeExpedicion = !dtDatosEmpresa.Rows.Count.Equals(0) && !dtDatosEmpresa.Rows[0][0].Equals(string.Empty) ? dtDatosEmpresa.Rows[0]["DES_EXPED"].ToString() : "No Identificado";
            cfdiRequestC.Confirmacion = "";
            strSQL = "SELECT CONF_CFDI, FEC_DOC, HORA_DOC FROM tblEncCargosAbonos WHERE FOL_DOC = '" + strFolioSql + "';";
            DataTable dtDatosRelacionados = Repository.FillRecordSet(strSQL);
            // Confirmacion keeps the empty string set above unless CONF_CFDI has non-blank text.
            if (!dtDatosRelacionados.Rows[0]["CONF_CFDI"].ToString().Trim().Equals(string.Empty))
                cfdiRequestC.Confirmacion = dtDatosRelacionados.Rows[0]["CONF_CFDI"].ToString();
            // The provider name passed to the cache is chosen from the runtime type of a newly
            // created connection: OleDb when it is an OleDbConnection, otherwise Odbc.
            cfdiRequestC.Emisor = CacheFacturacion.ObtenerEmisor(Repository.ConnectionString, Repository.Provider.CreateConnection() is System.Data.OleDb.OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc", "1");
            strSQL = @"SELECT DISTINCT tblCatClientes.NOM_CLI, tblCatClientes.RFC_CLI, tblCatClientes.CALL_NUM, tblCatClientes.COP_CLI, tblCatClientes.COL_CLI, tblCiudad.DES_CID, tblCiudad.MUN_CID, tblEstado.DES_EST, tblPais.DES_PAIS, tblCatClientes.NUM_EXT, tblCatClientes.NUM_INT, tblPais.NOM_PAIS, tblCatClientes.RIF_CFDI FROM tblCatClientes
                        INNER JOIN tblCiudad on tblCatClientes.COD_CID = tblCiudad.COD_CID
                        INNER JOIN tblEstado  on tblCatClientes.COD_EST = tblEstado.COD_EST
                        INNER JOIN tblPais on tblCatClientes.COD_PAIS = tblPais.COD_PAIS
                        INNER JOIN tblEncCargosAbonos ON tblCatClientes.COD_CLI = tblEncCargosAbonos.COD_CLI
                         WHERE FOL_DOC = '" + strFolioSql + "'";
            DataTable dtRecibirPago = Repository.FillRecordSet(strSQL);
            ReceptorV3 strReceptorRequest = new ReceptorV3();
            // Strips spaces, hyphens and underscores from the RFC. For example, "ABC-123 45_6"
            // becomes "ABC123456".
            strReceptorRequest.RFC = dtRecibirPago.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "").Replace("_", "");
            strReceptorRequest.RazonSocial = dtRecibirPago.Rows[0]["NOM_CLI"].ToString();
            strReceptorRequest.Email = strEmails;
            // A receiver whose NOM_PAIS is anything other than "MEX" also gets its country and its
            // foreign tax id from RIF_CFDI.
            if (!dtRecibirPago.Rows[0]["NOM_PAIS"].ToString().Equals("MEX"))
            {
                strReceptorRequest.PaisResidencia = dtRecibirPago.Rows[0]["NOM_PAIS"].ToString();
                strReceptorRequest.ClaveTributariaExterior = dtRecibirPago.Rows[0]["RIF_CFDI"].ToString();
            }
            strReceptorRequest.UsoCFDi = "P01";
            DomicilioFiscal strDomicilioFiscalRequest = new DomicilioFiscal();
            strDomicilioFiscalRequest.Calle = dtRecibirPago.Rows[0]["CALL_NUM"].ToString();
            // Empty postal codes become null rather than empty strings. NumeroInterior below is
            // handled the same way.
            strDomicilioFiscalRequest.CodigoPostal = string.IsNullOrEmpty(dtRecibirPago.Rows[0]["COP_CLI"].ToString()) ? null : dtRecibirPago.Rows[0]["COP_CLI"].ToString();
            strDomicilioFiscalRequest.Colonia = dtRecibirPago.Rows[0]["COL_CLI"].ToString();
            strDomicilioFiscalRequest.Ciudad = dtRecibirPago.Rows[0]["DES_CID"].ToString();
            // Localidad falls back to the city description when the municipality is empty.
            strDomicilioFiscalRequest.Localidad = string.IsNullOrEmpty(dtRecibirPago.Rows[0]["MUN_CID"].ToString()) ? dtRecibirPago.Rows[0]["DES_CID"].ToString() : dtRecibirPago.Rows[0]["MUN_CID"].ToString();
            strDomicilioFiscalRequest.EntidadFederativa = dtRecibirPago.Rows[0]["DES_EST"].ToString();
            strDomicilioFiscalRequest.Pais = dtRecibirPago.Rows[0]["DES_PAIS"].ToString();
            strDomicilioFiscalRequest.NumeroExterior = dtRecibirPago.Rows[0]["NUM_EXT"].ToString();
            strDomicilioFiscalRequest.NumeroInterior = string.IsNullOrEmpty(dtRecibirPago.Rows[0]["NUM_INT"].ToString()) ? null : dtRecibirPago.Rows[0]["NUM_INT"].ToString();
            strReceptorRequest.Domicilio = strDomicilioFiscalRequest;
            cfdiRequestC.Receptor = strReceptorRequest;
            ////////////CONCEPTOS////////////////////////
            ConceptoV33 concepto = new ConceptoV33();
            concepto.ClaveProdServ = "84111506";
            concepto.Cantidad = 1M;
            concepto.ClaveDeUnidad = "ACT";
            concepto.Unidad = "ACT";
            concepto.Descripcion = "Pago";
            concepto.ValorUnitario = Math.Round(0M, 2);
            concepto.Importe = Math.Round(0M, 2);
            cfdiRequestC.Conceptos = new List<ConceptoV33>();
            cfdiRequestC.Conceptos.Add(concepto);
            // Sums IMP_MBA per SAT payment-form key and orders the groups by that sum, descending.
            // The first complement is therefore the largest payment form.
            strSQL = @"(SELECT tblFormasPago.CLAVE_SAT, SUM(tblAuxCaja.IMP_MBA) AS SUMATORIA, tblMonedas.ABREVIA AS MONEDA, tblAuxCaja.TC_CAMBIO, tblAuxCaja.REF_PAG,
                                 tblAuxCaja.RFC_ORDEN AS RfcEmisorCtaOrd, tblAuxCaja.BANCO_ORDEN AS NomBancoOrdExt, CUENTA_ORDEN AS CtaOrdenante, RFC_BENEF AS RfcEmisorCtaBen, CUENTA_BENEF AS CtaBeneficiario, TIPCAD_PAGO AS TipoCadPago
                                ,tblAuxCaja.CERT_PAGO AS CertDigPago, tblAuxCaja.CAD_PAGO AS CadenaPago, tblAuxCaja.SELLO_PAGO AS SelloPago
                        FROM tblAuxCaja JOIN tblFormasPago ON tblAuxCaja.COD_FRP = tblFormasPago.COD_FRP
                                        JOIN tblMonedas ON tblAuxCaja.COD_MON = tblMonedas.COD_MON
                        WHERE REF_DOC = '" + strFolioSql + "' GROUP BY tblFormasPago.CLAVE_SAT ORDER BY SUMATORIA DESC) ";
            DataTable dtFormasPago = Repository.FillRecordSet(strSQL);
            Complemento complement = null;
            // Each payment-form row becomes one RecepcionPagos, and all of them go into a single
            // Complemento. The related-document queries inside do not filter by payment form, so
            // every payment entry gets the same related documents.
            foreach (DataRow rFormasPago in dtFormasPago.Rows)
            {
                DateTime strFechaDocto = Convert.ToDateTime(dtDatosRelacionados.Rows[0]["FEC_DOC"]);
                RecepcionPagos recepcionPago = new RecepcionPagos();
                // Only the date of FEC_DOC is kept; the payment time is fixed at 12:00:00.
                recepcionPago.FechaPago = Convert.ToDateTime(strFechaDocto.ToString("yyyy-MM-dd") + "T12:00:00");
                recepcionPago.FormaPago = rFormasPago["CLAVE_SAT"].ToString();
                recepcionPago.Moneda = rFormasPago["MONEDA"].ToString();
                // TipoDeCambio is set only for non-MXN payments and otherwise keeps its default.
                if (!rFormasPago["MONEDA"].ToString().Equals("MXN"))
                {
                    recepcionPago.TipoDeCambio = Convert.ToDecimal(rFormasPago["TC_CAMBIO"].ToString());
                }
                recepcionPago.Monto = Math.Round(Convert.ToDecimal(rFormasPago["SUMATORIA"].ToString()), 2);
                recepcionPago.NumeroOperacion = rFormasPago["REF_PAG"].ToString();
                recepcionPago.RfcEmisorCtaOrdenante = rFormasPago["RfcEmisorCtaOrd"].ToString();
                recepcionPago.NombreBancoOrdenante = rFormasPago["NomBancoOrdExt"].ToString();
                recepcionPago.CuentaOrdenante = rFormasPago["CtaOrdenante"].ToString();
                recepcionPago.RfcEmisorCuentaBeneficiario = rFormasPago["RfcEmisorCtaBen"].ToString();
                recepcionPago.CuentaBeneficiario = rFormasPago["CtaBeneficiario"].ToString();

                // The certification block is attached only when TipoCadPago has a value.
                if (!rFormasPago["TipoCadPago"].ToString().Equals(string.Empty))
                {
                    CertificacionDePago certificacion = new CertificacionDePago();
                    certificacion.TipoCadenaPago = rFormasPago["TipoCadPago"].ToString();
                    certificacion.CertificadoDigital = rFormasPago["CertDigPago"].ToString();
                    certificacion.CadenaDePago = rFormasPago["CadenaPago"].ToString();
                    certificacion.SelloDePago = rFormasPago["SelloPago"].ToString();
                    recepcionPago.CertificacionDePago = certificacion;
                }
                recepcionPago.DocumentoRelacionado = new List<DocumentoRelacionadoPago>();
                //////// parcialidades///////
                strSQL = "SELECT FOLIO_FACT AS FOLIO_REL, FOL_REF AS FOLIO_NV, " +
                                  "SUM(IMP_DOC) AS IMP_PAGADO, SUM(TOT_DOC) AS IMP_TOTAL, " +
                                  "SUM(TOT_DOC) - SUM(IMP_DOC) AS IMP_SALDO " +
                                  "FROM tblNotasPorFactura " +
                                  "JOIN tblRenCargosAbonos ON tblNotasPorFactura.FOLIO_NV = tblRenCargosAbonos.FOL_REF " +
                                  "WHERE tblRenCargosAbonos.FOL_DOC = '" + strFolioSql + "' GROUP BY FOLIO_FACT " +
                                  "UNION " +
                                  "SELECT FOL_REF AS FOLIO_REL, FOL_REF AS FOLIO_NV, " +
                                   "SUM(IMP_DOC) AS IMP_PAGADO, SUM(TOT_DOC) AS IMP_TOTAL, " +
                                  "SUM(TOT_DOC) - SUM(IMP_DOC) AS IMP_SALDO " +
                                  "FROM tblRenCargosAbonos AS RCA " +
                                  "LEFT OUTER JOIN tblNotasPorFactura AS NPF ON RCA.FOL_REF = NPF.FOLIO_NV " +
                                  "WHERE RCA.FOL_DOC = '" + strFolioSql + "' AND NPF.FOLIO_NV IS NULL GROUP BY FOL_REF;";
                // The union returns one row per invoice for notes listed in tblNotasPorFactura.
                // Paid notes with no invoice are returned under their own folio, so the note
                // itself stands as the related document.
                DataTable dtDocsRelacionados = Repository.FillRecordSet(strSQL);
                foreach (DataRow rDocsRelacionados in dtDocsRelacionados.Rows)
                {
                    string strFolioFac = rDocsRelacionados["FOLIO_REL"].ToString();
                    string strFolioFacSql = EscaparValorSql(strFolioFac);
                    // Adds the active (COD_STS = 1) CCLI adjustment-concept lines on the notes
                    // paid by this document. Only notes listed under strFolioFac in
                    // tblNotasPorFactura count. IFNULL makes the sum 0 when no line matches, so
                    // Rows[0] always exists.
                    strSQL = "SELECT IFNULL(SUM(T1.IMP_DOC),0) AS AJUSTESUMA " +
                            "FROM tblRenCargosAbonos AS T1 " +
                            "JOIN tblRenCargosAbonos ON T1.FOL_REF = tblRenCargosAbonos.FOL_REF " +
                            "JOIN tblNotasPorFactura ON tblNotasPorFactura.FOLIO_NV = tblRenCargosAbonos.FOL_REF " +
                            "JOIN tblConceptos AS T3 ON T3.CON_AJUSTE = 1 AND T3.TIP_MOV = 'CCLI' " +
                            "WHERE tblRenCargosAbonos.FOL_DOC = '" + strFolioSql + "' " +
                            "AND tblNotasPorFactura.FOLIO_FACT = '" + strFolioFacSql + "' " +
                            "AND T1.COD_CON = T3.COD_CON " +
                            "AND T1.COD_STS = 1 ";
                    DataTable dtDatosAjustes = Repository.FillRecordSet(strSQL);

                    DocumentoRelacionadoPago docRelacionado = new DocumentoRelacionadoPago();
                    strSQL = "SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = '" + strFolioFacSql + "'";
                    DataTable dtUUID = Repository.FillRecordSet(strSQL);
                    // Requires a stamped record for the folio. The Guid constructor throws if
                    // TIMBRE_UUID is not a valid GUID string.
                    docRelacionado.IdDocumento = new Guid(dtUUID.Rows[0]["TIMBRE_UUID"].ToString());
                    docRelacionado.Serie = "unica";
                    docRelacionado.Folio = strFolioFac;
                    // Every related document takes the currency of COD_MON = 1, not a currency
                    // read from its own invoice.
                    strSQL = "SELECT DES_MON, TIP_CAM, ABREVIA FROM tblMonedas WHERE COD_MON = 1";
                    DataTable dtMoneda = Repository.FillRecordSet(strSQL);
                    docRelacionado.Moneda = dtMoneda.Rows[0]["ABREVIA"].ToString();
                    /// Nueva regla para calcular el tipo de cambio
                    if (docRelacionado.Moneda.Equals("MXN"))
                    {
                        if (!recepcionPago.Moneda.Equals("MXN"))
                            docRelacionado.TipoCambio = Convert.ToDecimal(1);
                    }
                    else
                        docRelacionado.TipoCambio = Convert.ToDecimal(dtMoneda.Rows[0]["TIP_CAM"]);
                    // The value returned by TomarTipoDeCambioDeArchivoIni replaces the rate chosen
                    // above.
                    docRelacionado.TipoCambio = TomarTipoDeCambioDeArchivoIni(docRelacionado.TipoCambio);
                    // When the document and payment currencies match, the rate is forced to 0
                    // after the ini step, overriding any value read.
                    if (docRelacionado.Moneda.Equals(recepcionPago.Moneda))
                        docRelacionado.TipoCambio = 0;

                    strSQL = "SELECT METODO_PAGO FROM tblFacturaElectronica WHERE FOLIO_INTERNO = '" + strFolioFacSql + "'";
                    DataTable dtMetodoPago = RepositoryAsis.FillRecordSet(strSQL);
                    docRelacionado.MetodoDePago = dtMetodoPago.Rows[0]["METODO_PAGO"].ToString();
                    // "NO IDENTIFICADO" in any letter case is treated as PPD, so such documents
                    // take the installment branch.
                    if (docRelacionado.MetodoDePago.ToUpper() == "NO IDENTIFICADO")
                        docRelacionado.MetodoDePago = "PPD";

                    // Only PPD documents get an installment number and a prior balance computed
                    // from earlier payments.
                    if (docRelacionado.MetodoDePago.Equals("PPD"))
                    {
                        docRelacionado.NumeroParcialidad = 1;
                        // Counts the distinct other stamped (ESTATUS_FE = 0) documents with active
                        // ACLI lines on this invoice's notes, then adds one. Two earlier payments
                        // give installment 3. Excluding strFolioSql keeps a regenerated document
                        // from counting itself.
                        strSQL = "SELECT IFNULL(COUNT(DISTINCT FOL_DOC),0)+1 AS PARCIALIDAD FROM tblNotasPorFactura " +
                                "RIGHT JOIN tblRenCargosAbonos ON tblNotasPorFactura.FOLIO_NV = tblRenCargosAbonos.FOL_REF AND tblRenCargosAbonos.COD_STS = 1 AND tblRenCargosAbonos.CON_GRL = 'ACLI' " +
                                "INNER JOIN tblFacturaElectronica ON tblFacturaElectronica.FOLIO_INTERNO = tblRenCargosAbonos.FOL_DOC AND ESTATUS_FE = 0 " +
                                "WHERE tblNotasPorFactura.FOLIO_FACT = '" + strFolioFacSql + "' " +
                                "AND tblRenCargosAbonos.FOL_DOC <> '" + strFolioSql + "' ";
                        DataTable dtParcialidad = RepositoryAsis.FillRecordSet(strSQL);
                        if (dtParcialidad.Rows.Count > 0)
                            docRelacionado.NumeroParcialidad = Convert.ToInt32(dtParcialidad.Rows[0]["PARCIALIDAD"].ToString());

                        // Uses the same filters as the installment count, and also excludes
                        // TIPO_COMPROBANTE 7. It returns one row per invoice-and-note pair, and
                        // the loop below adds them up.
                        strSQL = "SELECT FOLIO_FACT AS FOLIO_REL, FOL_REF AS FOLIO_NV, " +
                                  "IFNULL(SUM(IMP_DOC),0) AS IMP_PAGADO, SUM(TOT_DOC) AS IMP_TOTAL, " +
                                  "SUM(TOT_DOC) - SUM(IMP_DOC) AS IMP_SALDO FROM tblNotasPorFactura " +
                                  "RIGHT JOIN tblRenCargosAbonos ON tblNotasPorFactura.FOLIO_NV = tblRenCargosAbonos.FOL_REF " +
                                    "AND tblRenCargosAbonos.COD_STS = 1 AND tblRenCargosAbonos.CON_GRL = 'ACLI' " +
                                  "INNER JOIN tblFacturaElectronica ON tblFacturaElectronica.FOLIO_INTERNO = tblRenCargosAbonos.FOL_DOC " +
                                    "AND ESTATUS_FE = 0 AND tblFacturaElectronica.TIPO_COMPROBANTE <> 7 " +
                                  "WHERE tblNotasPorFactura.FOLIO_FACT = '" + strFolioFacSql + "' " +
                                  "AND tblRenCargosAbonos.FOL_DOC <> '" + strFolioSql + "' GROUP BY FOLIO_FACT, FOL_REF ;";
                        decimal decImporteImpPagadoAnterior = new decimal();
                        DataTable dtPartFac = RepositoryAsis.FillRecordSet(strSQL);
                        //////// parcialidades///////
                        if (dtPartFac.Rows.Count > 0)
                        {
                            foreach (DataRow rPartFac in dtPartFac.Rows)
                            {
                                decImporteImpPagadoAnterior += Convert.ToDecimal(rPartFac["IMP_PAGADO"].ToString());
                            }
                        }
                        // The total comes from tblFacturasEnc for an invoice, or from
                        // tblEncCargosAbonos IMP_DOC when the folio is a note. Example: a total of
                        // 1000 with 300 paid earlier gives a prior balance of 700.
                        strSQL = "SELECT TOT_DOC FROM tblFacturasEnc WHERE FOLIO_FAC = '" + strFolioFacSql + "'" +
                                 " UNION " +
                                 "SELECT IMP_DOC AS TOT_DOC FROM tblEncCargosAbonos WHERE FOL_DOC = '" + strFolioFacSql + "';";
                        docRelacionado.ImporteSaldoAnterior = Math.Round(Convert.ToDecimal(RepositoryAsis.FillRecordSet(strSQL).Rows[0]["TOT_DOC"].ToString()), 2) - decImporteImpPagadoAnterior;
                    }

                    // The amount paid by this document is its summed IMP_DOC plus any adjustment
                    // lines found above.
                    decimal decImporteImpPagado = Convert.ToDecimal(rDocsRelacionados["IMP_PAGADO"].ToString()) + Convert.ToDecimal(dtDatosAjustes.Rows[0]["AJUSTESUMA"].ToString());
                    docRelacionado.ImportePagado = Math.Round(decImporteImpPagado, 2);

                    if (docRelacionado.MetodoDePago.Equals("PPD"))
                    {
                        // Example: a prior balance of 700 with 200 paid now leaves 500
                        // outstanding.
                        docRelacionado.ImporteSaldoInsoluto = docRelacionado.ImporteSaldoAnterior - docRelacionado.ImportePagado;
                    }
                    else
                    {
                        // For non-PPD documents the prior balance is set to the amount paid, and
                        // the remaining balance is not set.
                        docRelacionado.ImporteSaldoAnterior = docRelacionado.ImportePagado;
                    }
                    recepcionPago.DocumentoRelacionado.Add(docRelacionado);
                }
                // The Complemento is created once, on the first payment form. When no payment-form
                // rows exist, Complemento is never assigned.
                if (complement == null)
                {
                    complement = new Complemento();
                    cfdiRequestC.Complemento = complement;
                }
                cfdiRequestC.Complemento.Complementos.Add(recepcionPago);
            }
            // The request returns empty note lists for a payment receipt.
            cfdiRequestC.NotaDeVentas = new List<string>();
            cfdiRequestC.NotaFactura = string.Empty;
            return cfdiRequestC;
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal; null passes
        /// through as null. For example, O'Neil becomes O''Neil.
        /// </summary>
        private static string EscaparValorSql(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }
    }
}
