/*
 * Builds a CFDI 4.0 request (CFDiRequestV4) in memory for one stored document: an invoice, a
 * global invoice, a return, or a charge, credit or advance document. Data is read through
 * Repository from the header, line, tax, client, currency and relation tables. The one method
 * works in a fixed order: header by document type, folio and series helpers, payment form, payment
 * conditions, concepts with their transferred and withheld taxes, receiver, document-level tax
 * summary, local-tax complement, total, payment method, related CFDIs and sales notes. The order
 * matters because later steps read earlier results. The total uses the tax sums, and a PPD method
 * finally forces FormaPago to "99". A dictionary of tax codes with running amounts is filled while
 * the concepts are built and then drives the tax summary.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Linq;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using System.Xml.Serialization;
using System.Xml.Schema;
using LorroRo.Models;

namespace LorroRo
{
    public partial class CFDiBuilderV4 : CFDiBuilder, ICFDiBuilderV3
    {
        #region "Pacific"

        /// <summary>
        /// strTipoDocto is the two-character document type ("00" global, "01" invoice, "04" return,
        /// "07" and others from tblEncCargosAbonos). formaPagoSAT carries the payment method (PUE
        /// or PPD), not a payment-form key. The period arguments are read only for "00".
        /// UsoCfdiAnticipo is the fallback UsoCFDI when none is found. An unknown folio throws
        /// ApplicationException. Most lookups read Rows[0], so a missing catalog row throws
        /// IndexOutOfRangeException instead of producing a partial request.
        /// </summary>
        CFDiRequestV4 GeneraFactura_PACIFIC(string strFacturaFolio, string strTipoDocto, string strEmails, bool bRevisaFacturasPendientes, bool bDescuentoDesglosado, string formaPagoSAT, string cuentaPago, bool imprimirNotasVenta, bool integrarImptos, bool desglosarIEPS, string Periocidad, string DescPeriodicidad, string Meses, string DescMeses, string Año, string UsoCfdiAnticipo)
        {
            DataTable dtFactura, dtClientes, dtFacturasRen, dtFormasPago;
            String strComprobante = "", strSQL;
            // Maps each tax code (COD_IMP) to the sum of its per-line amounts, each rounded to 2
            // decimals before adding. Example: two lines with code 5 and IMP1_REG 16.004 and 8.006
            // accumulate 16.00 + 8.01 = 24.01. After the concepts are built, every key is looked
            // up again to decide between a local tax and a federal transfer in the document
            // summary.
            IDictionary<int, decimal> IDImpuestosRegistrados = new Dictionary<int, decimal>();
            IDictionary<int, decimal> impuestosLocalesDesglosados = new Dictionary<int, decimal>();
            CFDiRequestV4 oCFDi = new CFDiRequestV4();
            // True only for a "00" global document. It later makes the receiver's fiscal domicile
            // the issuer's expedition postal code, with regime "616". It is separate from
            // bTieneServ, which depends on tblFacturasServ rows.
            bool bTieneServicio = false;
            #region Datos Folio
            #region Informacion global
            // The global-information node is filled only from the caller's period, month and year
            // arguments; nothing here is read from the database.
            if (strTipoDocto == "00")
            {
                InformacionGlobal infoglobal = new InformacionGlobal();
                infoglobal.Periodicidad = Periocidad;
                infoglobal.DescPeriodicidad = DescPeriodicidad;
                infoglobal.Meses = Meses;
                infoglobal.DescMeses = DescMeses;
                infoglobal.Año = Año;
                oCFDi.InformacionGlobal = infoglobal;
                bTieneServicio = true;
            }
            #endregion
            bool CambiarFacturaGlobal = false;
            // From here on a global document goes through the ordinary invoice path as "01".
            // CambiarFacturaGlobal records the change so the sales-note list at the end is skipped
            // for it.
            if (strTipoDocto == "00")
            {
                strTipoDocto = "01";
                CambiarFacturaGlobal = true;
            }
            DataTable dtImpESpecial;
            // Even when the caller asks for itemized discounts, the counting query below can turn
            // them off for the whole document. It counts invoice lines carrying an integrated
            // amount (ImpInt_Ren > 0) whose first and second tax codes both have Integra_Imp > 0.
            // COUNT always returns one row, so Rows[0] is always present.
            if (bDescuentoDesglosado)
            {
                dtImpESpecial = Repository.FillRecordSet("SELECT COUNT(FR.ImpInt_Ren) AS CambiarSiMayorACero " +
                                                               "FROM tblfacturasren AS FR " +
                                                               "LEFT JOIN tblImpuestos AS I1 " +
                                                               "ON FR.Cod1_Imp = I1.Cod_Imp " +
                                                               "LEFT JOIN tblImpuestos AS I2 " +
                                                               "ON FR.Cod2_Imp = I2.Cod_Imp " +
                                                               "WHERE Folio_Fac = ? AND FR.ImpInt_Ren > 0 " +
                                                               "AND (I1.Integra_Imp IS NOT NULL " +
                                                               "AND I2.Integra_Imp IS NOT NULL " +
                                                               "AND I1.Integra_Imp > 0 AND I2.Integra_Imp > 0);", PSDataSources.ConexionGlobal, strFacturaFolio);

                // A single matching line is enough: bDescuentoDesglosado becomes false, and every
                // later branch on it (unit value, discount, tax bases, SubTotal, discount node)
                // uses the non-itemized form.
                if (Convert.ToInt32(dtImpESpecial.Rows[0]["CambiarSiMayorACero"]) > 0)
                    bDescuentoDesglosado = false;
            }


            // Each header query aliases its columns to the invoice names (TOT_DOC, SUB_DOC,
            // FEC_FAC, USO_CFDI, CVE_ENT...) and fills missing ones with constants, so the rest of
            // the method reads one row shape. For returns SUB_DOC is SUB_DEV + IMPTO_INT. For
            // tblEncCargosAbonos it is IMP_DOC - IVA_DOC, e.g. 116 - 16 = 100.
            switch (strTipoDocto)
            {
                case "01":
                    dtFactura =
                        Repository.FillRecordSet(
                            "SELECT COD_CLI, TOT_DOC, SUB_DOC, DES_CLI, IMPORTE_CRED, FEC_VENC, FEC_FAC, HORA_FAC, COD_EMPRESA, CREDITO, NOTA, IMPTO_INT, USO_CFDI, CONF_CFDI, SUSTIT_FACT,FE_INTEIMP,PORC_RETIVA,PORC_RETISR,CVE_ENT FROM tblFacturasEnc WHERE FOLIO_FAC = ?", PSDataSources.ConexionGlobal,
                            strFacturaFolio);
                    break;
                case "04":
                    dtFactura =
                        Repository.FillRecordSet(
                            "SELECT COD_CLI, TOT_DEV AS TOT_DOC, SUB_DEV + IMPTO_INT AS SUB_DOC, 0.00 AS DES_CLI, 0.00 AS IMPORTE_CRED, '' AS FEC_VENC, FEC_REG AS FEC_FAC, HORA_REG AS HORA_FAC, 1 AS COD_EMPRESA, IVA_DEV AS IVA_DOC, 0 AS CREDITO, NOTA, 0 AS IMPTO_INT, '' AS USO_CFDI, CONF_CFDI, '' AS SUSTIT_FACT, 0 AS CVE_ENT FROM tblEncDevolucion WHERE FOL_DEV = ?", PSDataSources.ConexionGlobal, strFacturaFolio);
                    break;
                case "07":
                    dtFactura = Repository.FillRecordSet("SELECT COD_CLI, IMP_DOC AS TOT_DOC, IMP_DOC - IVA_DOC AS SUB_DOC, 0.00 AS DES_CLI, 0.00 AS IMPORTE_CRED, '' AS FEC_VENC, FEC_DOC AS FEC_FAC, HORA_DOC AS HORA_FAC, 1 AS COD_EMPRESA, IVA_DOC, 0 AS CREDITO, NOTA, 0 AS IMPTO_INT, '' AS USO_CFDI, CONF_CFDI, '' AS SUSTIT_FACT, 0 AS CVE_ENT FROM tblEncCargosAbonos WHERE FOL_DOC = ?", PSDataSources.ConexionGlobal, strFacturaFolio.Trim());
                    break;
                default:
                    // Every type without its own case, including "02" and "03", reads
                    // tblEncCargosAbonos exactly like "07".
                    dtFactura = Repository.FillRecordSet("SELECT COD_CLI, IMP_DOC AS TOT_DOC, IMP_DOC - IVA_DOC AS SUB_DOC, 0.00 AS DES_CLI, 0.00 AS IMPORTE_CRED, '' AS FEC_VENC, FEC_DOC AS FEC_FAC, HORA_DOC AS HORA_FAC, 1 AS COD_EMPRESA, IVA_DOC, 0 AS CREDITO, NOTA, 0 AS IMPTO_INT, '' AS USO_CFDI, CONF_CFDI, '' AS SUSTIT_FACT, 0 AS CVE_ENT FROM tblEncCargosAbonos WHERE FOL_DOC = ?", PSDataSources.ConexionGlobal, strFacturaFolio.Trim());
                    break;
            }
            // Drops the leading character, so "01" becomes "1", "04" becomes "4" and "07" becomes
            // "7". Every later comparison on strTipoDocto uses this one-character form. A
            // one-character input is kept as it is.
            if (strTipoDocto.Length > 1) strTipoDocto = strTipoDocto.Remove(0, 1);
            ParametrosGenerales objParametros = Repository.GetEmpresaParametrosGenerales();
            // Every later read of dtFactura.Rows[0] relies on this guard. The general parameters
            // are read just before it, so a database failure there surfaces first.
            if (dtFactura.Rows.Count == 0)
            {
                throw new System.ApplicationException("No hay registros en folio: " + strFacturaFolio);
            }
            #region DomiciliosEntrega

            Decimal decTotalFactura = 0;
            // Only the invoice header selects a real CVE_ENT; the other headers fix it at 0, so
            // they never get a delivery address. A NULL CVE_ENT turns into an empty string here,
            // which Convert.ToInt32 rejects with FormatException.
            if (Convert.ToInt32(dtFactura.Rows[0]["CVE_ENT"].ToString()) > 0)
            {
                // The delivery address comes from tbldomicilios. City, state and country names are
                // then looked up by their codes. Each lookup reads Rows[0], so a missing address,
                // city, state or country row throws instead of leaving the field blank.
                string strSQLDomicilio = "SELECT * FROM tbldomicilios WHERE CVE_ENT = " + dtFactura.Rows[0]["CVE_ENT"].ToString();

                var dtDomicilios = Repository.FillRecordSet(strSQLDomicilio);

                var devliveryPoint = new DomiciliosDeEntrega();
                devliveryPoint.Calle = dtDomicilios.Rows[0]["CALLE"].ToString();
                devliveryPoint.NumeroExterior = dtDomicilios.Rows[0]["NUM_EXT"].ToString();
                devliveryPoint.NumeroInterior = dtDomicilios.Rows[0]["NUM_INT"].ToString();
                devliveryPoint.Colonia = dtDomicilios.Rows[0]["COLONIA"].ToString();
                devliveryPoint.CodigoPostal = dtDomicilios.Rows[0]["COP"].ToString();

                var dtCiudad = Repository.FillRecordSet("SELECT DES_CID FROM tblciudad WHERE COD_CID = '" + dtDomicilios.Rows[0]["COD_CID"].ToString() + "';");
                devliveryPoint.Ciudad = dtCiudad.Rows[0]["DES_CID"].ToString();

                var dtEstado = Repository.FillRecordSet("SELECT DES_EST FROM tblestado WHERE COD_EST = '" + dtDomicilios.Rows[0]["COD_EDO"].ToString() + "';");
                devliveryPoint.Estado = dtEstado.Rows[0]["DES_EST"].ToString();

                var dtPais = Repository.FillRecordSet("SELECT DES_PAIS FROM tblpais WHERE COD_PAIS = '" + dtDomicilios.Rows[0]["COD_PAIS"].ToString() + "';");
                devliveryPoint.Pais = dtPais.Rows[0]["DES_PAIS"].ToString();

                devliveryPoint.Indicaciones = dtDomicilios.Rows[0]["INDICACIONES"].ToString();
                devliveryPoint.Ruta = dtDomicilios.Rows[0]["COD_RUTA"].ToString();

                oCFDi.DomiciliosDeEntrega = devliveryPoint;
            }

            #endregion


            #endregion Datos Folio
            // The wait cursor set here is put back to the default only after all database work is
            // done, just before the final clean-up by payment method.
            Cursor.Current = Cursors.WaitCursor;
            // Any non-zero count makes bTieneServ true, because Convert.ToBoolean maps every
            // non-zero int to true. The flag then selects the service-specific payment form,
            // withholdings, predial account, payment method and extra relations.
            int iTieneServicio = Repository.ExecuteScalar<int>("SELECT COUNT(*) AS EXISTE FROM tblFacturasServ WHERE FOLIO_FAC = ?", strFacturaFolio);
            bool bTieneServ = Convert.ToBoolean(iTieneServicio);
            var Random = new Random();
            int porVencer = -1;
            try
            {
                var FechaVenceCertificado = objParametros.CertificadoFechaVencimiento;
                // Days left are rounded to the nearest whole number; an expired certificate gives
                // a negative count. Below 15 days porVencer is 100, below 30 it is 50, below 45 it
                // is 25, otherwise -1 and no message.
                var DiasVencerCert = Convert.ToInt32((FechaVenceCertificado - DateTime.Now).TotalDays);
                if (DiasVencerCert < 15)
                    porVencer = 100;
                else
                    if (DiasVencerCert < 30)
                    porVencer = 50;
                else
                    if (DiasVencerCert < 45)
                    porVencer = 25;
                // Random.Next(0, 100) returns 0 to 99, so 100 always shows the warning, 50 shows
                // it for 51 of 100 values, and 25 for 26 of 100. Example: 20 days left gives
                // porVencer 50, and the message appears whenever the draw is 50 or less.
                if (porVencer > 0)
                    if (Random.Next(0, 100) <= porVencer)
                        MessageBox.Show(string.Format("Faltan {0} días para el vencimiento de su certificado.", DiasVencerCert));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                throw new System.ApplicationException("Error de fecha en vencimiento de Certificado. " + strFacturaFolio);
            }
            #region Folio
            //Busca el num de factura
            DefinirNumeroDelFolio(oCFDi, strTipoDocto, strFacturaFolio, objParametros.FacturaElectronicaFolioNumero);

            #endregion
            #region Precomprobante
            DefinirPrecomprobante(oCFDi);
            #endregion
            #region TipoPrecomprobante
            DefinirTipoPrecomprobante(oCFDi, strTipoDocto);
            #endregion
            #region Serie
            DefinirSerie(oCFDi, strFacturaFolio, "");
            #endregion
            #region FormaPago
            // Service invoices take their payment form from tblFacturasServ. PPD always gives
            // "99"; otherwise the SAT key of the service's payment method is used, and a blank key
            // also becomes "99". The joined row must exist, or Rows[0] throws.
            if (bTieneServ)
            {
                if (formaPagoSAT == "PPD")
                {
                    oCFDi.FormaPago = "99";
                }
                else
                {
                    var strSQLBuscar = @"SELECT CLAVE_SAT, NUM_CTA FROM tblFacturasServ JOIN tblFormasPago ON tblFacturasServ.MET_PAGO = tblFormasPago.COD_FRP WHERE FOLIO_FAC = ?;";
                    var FFP = Repository.FillRecordSet(strSQLBuscar, PSDataSources.ConexionGlobal, strFacturaFolio);
                    oCFDi.FormaPago = FFP.Rows[0]["CLAVE_SAT"].ToString();
                    if (oCFDi.FormaPago.Trim().Equals(string.Empty)) oCFDi.FormaPago = "99";
                }
            }
            else
            {
                // strSQL is rebuilt per document type below. The chosen query is then run once
                // more after the switch to produce dtFormasPago.
                strSQL = string.Empty;
                #region FormaPago
                // formaPagoSAT is the caller's payment method (PUE/PPD, MetodoDePago below): PPD is paid later ("99").
                if (formaPagoSAT == "PPD")
                {
                    oCFDi.FormaPago = "99";
                }
                else
                {
                    switch (strTipoDocto)
                    {
                        // For invoices, a document with status "8" gets the fixed key "99".
                        // Otherwise the payment keys of the cash movements behind the invoice's
                        // sales notes are summed per key and ordered by amount, descending.
                        // Rows[0] is therefore the key that paid the most. Example: 600 in key
                        // "01" and 400 in key "04" gives "01".
                        case "1": //BUSCAR EN VENTA
                            oCFDi.TipoDeComprobantePS = TipoComprobante.I;
                            strSQL = "SELECT STS_DOC FROM tblFacturasEnc WHERE FOLIO_FAC = ?";
                            var dtStainsD = Repository.FillRecordSet(strSQL, PSDataSources.ConexionGlobal, strFacturaFolio);
                            if (dtStainsD.Rows[0]["STS_DOC"].ToString() == "8")
                            {
                                strSQL = "SELECT 99 AS CLAVE_SAT";
                            }
                            else
                            {
                                strSQL = "(SELECT DISTINCT tblFormasPago.CLAVE_SAT, SUM(IMP_MBA) AS SUMATORIA\r\n                                 FROM (tblNotasporFactura JOIN tblAuxCaja ON tblNotasporFactura.FOLIO_NV = tblAuxCaja.REF_DOC)\r\n                                             JOIN tblFormasPago ON tblFormasPago.COD_FRP = tblAuxCaja.COD_FRP\r\n                                 WHERE FOLIO_FACT = ? GROUP BY tblFormasPago.CLAVE_SAT ORDER BY SUMATORIA DESC) ";
                            }
                            break;
                        case "2":
                        case "3":
                        case "7":
                            // Charge, credit and advance documents use the same largest-amount
                            // rule on their own cash movements. The query runs once here only to
                            // test for rows; with none, the fixed key "99" is used instead.
                            strSQL = "(SELECT DISTINCT tblFormasPago.CLAVE_SAT, SUM(IMP_MBA) AS SUMATORIA\r\n                                 FROM (tblEncCargosAbonos JOIN tblAuxCaja ON tblEncCargosAbonos.FOL_DOC = tblAuxCaja.REF_DOC)\r\n                                             JOIN tblFormasPago ON tblFormasPago.COD_FRP = tblAuxCaja.COD_FRP\r\n                                 WHERE tblEncCargosAbonos.FOL_DOC = ? GROUP BY tblFormasPago.CLAVE_SAT ORDER BY SUMATORIA DESC) ";
                            var dtCount = Repository.FillRecordSet(strSQL, PSDataSources.ConexionGlobal, strFacturaFolio);
                            if (dtCount.Rows.Count == 0)
                            {
                                strSQL = "SELECT 99 AS CLAVE_SAT";
                            }
                            break;
                        // For returns, TIP_DEV "0" gives "99". Otherwise the stored payment key of
                        // the original invoice is read. If it is one of the listed keys, strSQL
                        // keeps that query, so the original key is reused. Any other key is
                        // replaced by the largest cash movement recorded against the return
                        // itself.
                        case "4": //Buscar en devolucion no en venta
                            strSQL = "SELECT TIP_DEV FROM tblEncDevolucion WHERE FOL_DEV = ?";
                            var dtTipoDev = Repository.FillRecordSet(strSQL, PSDataSources.ConexionGlobal, strFacturaFolio);
                            string tipDev = dtTipoDev.Rows[0][0].ToString();
                            if (tipDev.Equals("0"))
                            {
                                strSQL = "SELECT '99' AS CLAVE_SAT";
                            }
                            else
                            {
                                strSQL = "SELECT CVEPAGO_SAT AS CLAVE_SAT FROM tblFacturaElectronica INNER JOIN tblEncDevolucion ON tblFacturaElectronica.Folio_interno = tblEncDevolucion.FOLIO_FACT WHERE tblEncDevolucion.FOL_DEV = ?;";
                                var dtClaveSAT = Repository.FillRecordSet(strSQL, PSDataSources.ConexionGlobal, strFacturaFolio);
                                if (dtClaveSAT.Rows[0]["CLAVE_SAT"].ToString() == "01" || dtClaveSAT.Rows[0]["CLAVE_SAT"].ToString() == "02" || dtClaveSAT.Rows[0]["CLAVE_SAT"].ToString() == "03" || dtClaveSAT.Rows[0]["CLAVE_SAT"].ToString() == "04" || dtClaveSAT.Rows[0]["CLAVE_SAT"].ToString() == "05" || dtClaveSAT.Rows[0]["CLAVE_SAT"].ToString() == "06" || dtClaveSAT.Rows[0]["CLAVE_SAT"].ToString() == "08" || dtClaveSAT.Rows[0]["CLAVE_SAT"].ToString() == "12" || dtClaveSAT.Rows[0]["CLAVE_SAT"].ToString() == "13" || dtClaveSAT.Rows[0]["CLAVE_SAT"].ToString() == "14" || dtClaveSAT.Rows[0]["CLAVE_SAT"].ToString() == "15" || dtClaveSAT.Rows[0]["CLAVE_SAT"].ToString() == "17" || dtClaveSAT.Rows[0]["CLAVE_SAT"].ToString() == "23" || dtClaveSAT.Rows[0]["CLAVE_SAT"].ToString() == "24")
                                {
                                }
                                else
                                {
                                    strSQL = "(SELECT DISTINCT tblFormasPago.CLAVE_SAT, SUM(IMP_MBA) AS SUMATORIA\r\n                                         FROM (tblEncDevolucion JOIN tblAuxCaja ON tblEncDevolucion.FOL_DEV = tblAuxCaja.REF_DOC)\r\n                                             JOIN tblFormasPago ON tblFormasPago.COD_FRP = tblAuxCaja.COD_FRP\r\n                                         WHERE FOL_DEV = ? GROUP BY tblFormasPago.CLAVE_SAT ORDER BY SUMATORIA DESC) ";
                                }
                            }
                            break;
                        default:
                            break;

                    }
                    // Only the queries of the folio take it as their value; the fixed ones ("SELECT 99 ...") take none.
                    dtFormasPago = Repository.FillRecordSet(strSQL, PSDataSources.ConexionGlobal, strSQL.Contains("?") ? new object[] { strFacturaFolio } : new object[0]);
                    // An invoice whose sales notes have no cash movements falls back to key "01".
                    // For types 2, 3 and 7 the earlier row test already guarantees a row. A return
                    // without one throws at Rows[0].
                    oCFDi.FormaPago = String.Empty;
                    if (strTipoDocto.Equals("1") && dtFormasPago.Rows.Count.Equals(0))
                    {
                        strSQL = "SELECT '01' AS CLAVE_SAT";
                        dtFormasPago = Repository.FillRecordSet(strSQL);
                    }
                    oCFDi.FormaPago = dtFormasPago.Rows[0]["CLAVE_SAT"].ToString();
                }
                // Covers any type whose query returned an empty or blank key. The PPD branch above
                // has already set "99".
                if (oCFDi.FormaPago.Trim().Equals(string.Empty)) oCFDi.FormaPago = "99";
                #endregion
            }
            #endregion
            #region "CondicionesDePago"
            strComprobante = "";
            // Only invoices can have credit; the other headers select IMPORTE_CRED as 0.00 and
            // always get "A 0 DIAS". With credit, the days between the due date and the invoice
            // date are used. Example: a due date 30 days after the invoice date gives "A 30 DIAS".
            if (Convert.ToDecimal(dtFactura.Rows[0]["IMPORTE_CRED"].ToString()) == 0)
            {
                oCFDi.CondicionesDePago = "A 0 DIAS";
            }
            else
            {
                DateTime fvenc = Convert.ToDateTime(dtFactura.Rows[0]["FEC_VENC"].ToString()).Date;
                DateTime ffac = Convert.ToDateTime(dtFactura.Rows[0]["FEC_FAC"].ToString()).Date;
                oCFDi.CondicionesDePago = "A " + (fvenc - ffac).Days.ToString() + " DIAS";
            }
            #endregion
            #region Descuento
            // Running total of itemized concept discounts. It grows only when bDescuentoDesglosado
            // is on. It is attached to the request only when positive, and it is always subtracted
            // when the final total is computed, where it stays 0 if nothing was itemized.
            var Descuento = new Descuento();
            Descuento.TotalDescuento = 0;
            Descuento.MotivoDescuento = "DESCUENTO";
            #endregion
            // Provisional value from the header. It is overwritten by the computed total once
            // taxes are summarized.
            oCFDi.TotalFacturar = Convert.ToDecimal(dtFactura.Rows[0]["TOT_DOC"].ToString());
            string strRFC = string.Empty;
            string strCliente = string.Empty;
            string strHandleCode = string.Empty;
            Decimal decSubtot = 0;
            Decimal decCantidadXPrecio = 0;
            #region detalle Factura
            // Invoice path (types 00 and 01). Each line becomes a ConceptoV4 with its own
            // transferred taxes, optional withholdings, description, unit and customs numbers.
            if (strTipoDocto == "1")
            {
                string strUnidad = "";
                var unidad = objParametros.FacturaDescripcionUnidad;

                //Buscamos que el cliente sea el de publico en general
                strSQL = "SELECT tblCatClientes.RFC_CLI,tblCatClientes.NOM_CLI FROM tblCatClientes WHERE COD_CLI = '" + dtFactura.Rows[0]["COD_CLI"].ToString() + "'";
                dtClientes = Repository.FillRecordSet(strSQL);
                strRFC = dtClientes.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "").Replace("_", "");
                strCliente = dtClientes.Rows[0]["NOM_CLI"].ToString();
                //Si todas las partidas son venta del dia se trata como factura global
                strSQL = "SELECT COUNT(*) AS Contador FROM tblFacturasRen WHERE FOLIO_FAC=? AND COD1_ART = 'VTADIA'";
                // When every line is the VTADIA article (equal counts, which also holds for an
                // invoice with no lines) and the client is the general public, the invoice is
                // treated as a global one. Lines are grouped by folio and tax-code pair, with
                // quantities and amounts summed, unit fixed to 'N/A', UND_CFDI '0' and DES_UND 'No
                // Aplica'.
                var count1 = Repository.ExecuteScalar<int>(strSQL, strFacturaFolio);
                strSQL = "SELECT COUNT(*) AS Contador FROM tblFacturasRen WHERE FOLIO_FAC=?";
                var count2 = Repository.ExecuteScalar<int>(strSQL, strFacturaFolio);
                if ("PUBLICO EN GENERAL" == strCliente && count1 == count2)
                {
                    CambiarFacturaGlobal = true;
                    #region Consulta SQL

                    string StrgroupBy = "GROUP BY FOLIO_FAC, COD1_IMP, COD2_IMP;";
                    strSQL =
                        "SELECT tblFacturasRen.FOLIO_FAC, tblFacturasRen.COD1_ART, SUM(tblFacturasRen.CAN_ART) AS CAN_ART, " +
                        "SUM(tblFacturasRen.IMP_SINDESC) AS IMP_SINDESC, SUM(tblFacturasRen.PCIO_VEN) AS PCIO_VEN, 'N/A' AS COD_UND, " +
                        "tblFacturasRen.POR_DES, " +
                        "tblFacturasRen.IMP1_ART AS IMP1_ART, tblFacturasRen.IMP2_ART AS IMP2_ART, " +
                        "tblFacturasRen.EQV_UND, tblFacturasRen.DECTO_ADI, tblFacturasRen.COD_MON, " +
                        "SUM(tblFacturasRen.IMP1_REG) AS IMP1_REG, SUM(tblFacturasRen.IMP2_REG) AS IMP2_REG, " +
                        "tblFacturasRen.COD1_IMP, tblFacturasRen.COD2_IMP, " +
                        "SUM(tblFacturasRen.IMPTO_IMP) AS IMPTO_IMP, tblFacturasRen.TIP_CAM, tblFacturasRen.NUM_MOV, tblFacturasRen.DCTO_GRAL, " +
                        "SUM(tblFacturasRen.PCIO_UNI) AS PCIO_UNI, '' AS NUM_LOT, FEC_CAD, " +
                        "tblCatArticulos.DES2_ART as DES1_ART, '0' AS UND_CFDI, 'No Aplica' AS DES_UND, tblFacturasRen.CVEART_CFDI," +
                        "tblFacturasRen.IMPINT_REN, tblFacturasRen.IMP_RETIVA, tblFacturasRen.IMP_RETISR " +
                        "FROM (tblFacturasRen " +
                        "INNER JOIN tblCatArticulos ON tblFacturasRen.COD1_ART = tblCatArticulos.COD1_ART) " +
                        "WHERE FOLIO_FAC=? " + StrgroupBy;

                    #endregion

                }
                else
                    strSQL = " SELECT tblFacturasRen.* ,tblCatArticulos.DES1_ART AS DES1_ART, tblCatArticulos.UND_CFDI, tblCatUnidades.DES_UND FROM (tblFacturasRen INNER JOIN tblCatArticulos ON tblFacturasRen.COD1_ART = tblCatArticulos.COD1_ART) INNER JOIN tblCatUnidades ON tblFacturasRen.COD_UND = tblCatUnidades.COD_UND WHERE FOLIO_FAC=?";
                dtFacturasRen = Repository.FillRecordSet(strSQL, PSDataSources.ConexionGlobal, strFacturaFolio);

                // Customs records for the whole folio are read once here; each concept later keeps
                // only the rows matching its article and move number.
                var strSQLRet = "SELECT * FROM tblPedimentosVtas WHERE folio = ? AND TIPO = 'FACT'";
                var dtPedimentos = Repository.FillRecordSet(strSQLRet, PSDataSources.ConexionGlobal, strFacturaFolio);

                List<ConceptoV4> Conceptos = new List<ConceptoV4>();
                foreach (DataRow rengfac in dtFacturasRen.Rows)
                {
                    GC.GetTotalMemory(true);
                    strUnidad = rengfac["UND_CFDI"].ToString();
                    ConceptoV4 objConcepto = new ConceptoV4();
                    Decimal descuentoConcepto = 0;
                    #region descuento
                    // Itemized-discount path, for every type except T and P. The unit value is
                    // IMP_SINDESC / CAN_ART rounded to 4 decimals, e.g. 250 / 3 = 83.3333. A zero
                    // quantity throws DivideByZeroException.
                    if (
                        (oCFDi.TipoDeComprobante != "T" && oCFDi.TipoDeComprobante != "P") && (bDescuentoDesglosado))
                    {
                        var dCantidad = Math.Round(Convert.ToDecimal(rengfac["IMP_SINDESC"]) / Convert.ToDecimal(rengfac["CAN_ART"].ToString()), 4);

                        // With desglosarIEPS the unit value is instead PCIO_VEN grossed up by the
                        // general discount, PCIO_VEN / (100 - DCTO_GRAL) * 100. Example: 90 with
                        // DCTO_GRAL 10 gives 100. A DCTO_GRAL of 100 divides by zero.
                        if (!desglosarIEPS) decCantidadXPrecio = dCantidad;
                        else decCantidadXPrecio = Convert.ToDecimal(rengfac["PCIO_VEN"]) / (100 - Convert.ToDecimal(rengfac["DCTO_GRAL"])) * 100;

                        Decimal importe = 0;
                        #region Integrado
                        int impuesto1 = Convert.ToInt32(rengfac["COD1_IMP"].ToString());
                        int impuesto2 = Convert.ToInt32(rengfac["COD2_IMP"].ToString());
                        // ObjetoImp is "03" (subject to tax, not obliged to itemize) when the
                        // header integrates taxes (FE_INTEIMP "1") and has no IVA or ISR
                        // withholding percentage. Otherwise it is "02" (subject to tax). A line
                        // with no tax codes at all is always "02".
                        if (dtFactura.Rows[0]["FE_INTEIMP"].ToString() == "1" && Convert.ToDecimal(dtFactura.Rows[0]["PORC_RETIVA"].ToString()) == 0 && Convert.ToDecimal(dtFactura.Rows[0]["PORC_RETISR"].ToString()) == 0)
                        {
                            objConcepto.ObjetoImp = "03";
                        }
                        else
                        {
                            objConcepto.ObjetoImp = "02";
                        }
                        if (impuesto1 == 0 && impuesto2 == 0)
                        {
                            objConcepto.ObjetoImp = "02";
                        }
                        // Both tax codes, including 0, must exist in tblImpuestos, or Rows[0]
                        // throws. Only when both report INTEGRA_IMP "0" is the line's integrated
                        // amount IMPINT_REN taken out of the discount base.
                        DataTable integra1 = Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + impuesto1);
                        DataTable integra2 = Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + impuesto2);

                        if (integra1.Rows[0][0].ToString() != "0" || integra2.Rows[0][0].ToString() != "0")
                        {
                        }
                        else
                        {
                            importe = Convert.ToDecimal(rengfac["IMPINT_REN"]);

                        }
                        // Line discount = (IMP_SINDESC - integrated amount) * DCTO_GRAL / 100,
                        // rounded to 2. Example: 250 with no integrated amount and 10% gives
                        // 25.00. In this path the concept amount is the undiscounted IMP_SINDESC.
                        descuentoConcepto = Math.Round((Convert.ToDecimal(rengfac["IMP_SINDESC"]) - (importe)) * Convert.ToDecimal(rengfac["DCTO_GRAL"]) / 100, 2);
                        objConcepto.Importe = Convert.ToDecimal(rengfac["IMP_SINDESC"]);
                        #endregion
                    }
                    else
                    {
                        // Non-itemized path: the unit value is the net sale price PCIO_VEN.
                        // Importe is PCIO_VEN * CAN_ART computed in double and rounded to 2, e.g.
                        // 12.345 * 4 = 49.38.
                        decCantidadXPrecio = Convert.ToDecimal(rengfac["PCIO_VEN"]);
                        Decimal importe = 0;
                        #region Integrado
                        int impuesto1 = Convert.ToInt32(rengfac["COD1_IMP"].ToString());
                        int impuesto2 = Convert.ToInt32(rengfac["COD2_IMP"].ToString());
                        if (dtFactura.Rows[0]["FE_INTEIMP"].ToString() == "1" && Convert.ToDecimal(dtFactura.Rows[0]["PORC_RETIVA"].ToString()) == 0 && Convert.ToDecimal(dtFactura.Rows[0]["PORC_RETISR"].ToString()) == 0)
                        {
                            objConcepto.ObjetoImp = "03";
                        }
                        else
                        {
                            objConcepto.ObjetoImp = "02";
                        }
                        if (impuesto1 == 0 && impuesto2 == 0)
                        {
                            objConcepto.ObjetoImp = "02";
                        }
                        DataTable integra1 = Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + impuesto1);
                        DataTable integra2 = Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + impuesto2);

                        if (integra1.Rows[0][0].ToString() != "0" || integra2.Rows[0][0].ToString() != "0")
                        {
                        }
                        else
                        {
                            importe = Convert.ToDecimal(rengfac["IMPINT_REN"]);
                        }


                        // The discount is computed exactly as in the itemized path. Here it only
                        // feeds ValorUnitarioConImpuesto, unless itemizing is still on because the
                        // type is T or P.
                        descuentoConcepto = Math.Round((Convert.ToDecimal(rengfac["IMP_SINDESC"]) - (importe)) * Convert.ToDecimal(rengfac["DCTO_GRAL"]) / 100, 2);
                        objConcepto.Importe = (Decimal)Math.Round((Double)decCantidadXPrecio * Convert.ToDouble(rengfac["CAN_ART"]), 2);
                        #endregion
                    }
                    #endregion
                    // A zero unit value becomes 0.000001. ValorUnitario still rounds to 0.0000,
                    // but the zero-amount fallback below then gives a tiny non-zero Importe, e.g.
                    // 0.000005 for 5 units.
                    if (decCantidadXPrecio == 0) decCantidadXPrecio = new decimal(0.000001);
                    objConcepto.ValorUnitario = Math.Round(decCantidadXPrecio, 4);
                    decTotalFactura += Math.Round(objConcepto.Importe, 2);
                    if (objConcepto.Importe == 0)
                    {
                        decTotalFactura += decCantidadXPrecio * Convert.ToDecimal(rengfac["CAN_ART"]);
                        objConcepto.Importe = decCantidadXPrecio * Convert.ToDecimal(rengfac["CAN_ART"]);
                    }

                    #region Descripciones
                    // A custom description from tblFEDescripciones is used only when exactly one
                    // row matches the folio, article and move number. With zero or several rows,
                    // the catalog description is used, plus the lot and, when later than
                    // 1800-01-01, the expiry date in dd/MMM/yyyy using the current culture's month
                    // names.
                    strSQL = "SELECT DESC_ART FROM tblFEDescripciones WHERE FOLIO = ? AND COD_ART = '" + rengfac["COD1_ART"].ToString() + "' AND NUM_MOV = " + rengfac["NUM_MOV"].ToString();
                    DataTable dtDescripcion = Repository.FillRecordSet(strSQL, PSDataSources.ConexionGlobal, strFacturaFolio);

                    if (dtDescripcion.Rows.Count.Equals(1))
                        objConcepto.Descripcion = dtDescripcion.Rows[0]["DESC_ART"].ToString();
                    else
                    {
                        objConcepto.Descripcion = rengfac["DES1_ART"].ToString();
                        if (rengfac["NUM_LOT"].ToString() != string.Empty)
                            objConcepto.Descripcion += " -- No. Lote: " + rengfac["NUM_LOT"];
                        if (rengfac["FEC_CAD"].ToString() != string.Empty && Convert.ToDateTime(rengfac["FEC_CAD"]) > Convert.ToDateTime("1800-01-01"))
                            objConcepto.Descripcion += " -- Fecha de caducidad: " + string.Format("{0:dd/MMM/yyyy}", (rengfac["FEC_CAD"]));

                    }
                    #endregion
                    objConcepto.ClaveProdServ = rengfac["CVEART_CFDI"].ToString();
                    objConcepto.ClaveDeUnidad = rengfac["UND_CFDI"].ToString();

                    // With FacturaDescripcionUnidad 1 the unit description is used, cut to 20
                    // characters; otherwise the unit code is used. A unit equivalence other than 1
                    // is appended, e.g. a 12-piece box becomes "CAJA (12)". Math.Round on decimal
                    // rounds halves to even, so 2.5 shows as 2.
                    if (unidad == 1)
                        objConcepto.Unidad = rengfac["DES_UND"].ToString().Length > 20 ? rengfac["DES_UND"].ToString().Substring(0, 20) : rengfac["DES_UND"].ToString();

                    else
                        objConcepto.Unidad = rengfac["COD_UND"].ToString();
                    if (Convert.ToDecimal(rengfac["EQV_UND"]) != 1)
                        objConcepto.Unidad += " (" + Math.Round(Convert.ToDecimal(rengfac["EQV_UND"])) + ")";

                    objConcepto.Cantidad = Convert.ToDecimal(rengfac["CAN_ART"].ToString());
                    // Clave is the barcode registered for the article in this unit when a
                    // non-empty one is found, otherwise the article code.
                    strSQL = "SELECT COD_BARRAS FROM tblUndCosPreArt WHERE COD1_ART = '" + rengfac["COD1_ART"].ToString() + "' AND COD_UND = '" + rengfac["COD_UND"].ToString() + "'";
                    var dtClaveSAT1 = Repository.FillRecordSet(strSQL);
                    objConcepto.Clave = dtClaveSAT1.Rows.Count.Equals(0) || dtClaveSAT1.Rows[0][0].Equals(string.Empty) ? rengfac["COD1_ART"].ToString() : dtClaveSAT1.Rows[0]["COD_BARRAS"].ToString();

                    // The discount is spread over the quantity, and the first tax rate is applied
                    // on top. Example: unit value 100, line discount 30 over 3 units gives 10 per
                    // unit, so (100 - 10) * 1.16 = 104.40 with IMP1_ART 16. A zero quantity uses
                    // the whole line discount.
                    var descuentoUnitario = objConcepto.Cantidad != 0 ? descuentoConcepto / objConcepto.Cantidad : descuentoConcepto;
                    objConcepto.ValorUnitarioConImpuesto = objConcepto.ValorUnitario - descuentoUnitario + ((objConcepto.ValorUnitario - descuentoUnitario) * Convert.ToDecimal(rengfac["IMP1_ART"]) / Convert.ToDecimal(100));
                    Decimal importeD = descuentoConcepto;
                    // The discount is attached to the concept and to the document total only when
                    // itemizing and positive. With itemizing off, concept amounts are already net,
                    // so nothing is subtracted later.
                    if (bDescuentoDesglosado && importeD > 0)
                    {
                        objConcepto.Descuento += importeD;
                        Descuento.TotalDescuento += objConcepto.Descuento;
                    }
                    // SubTotal is the plain sum of concept amounts. When itemizing, those are
                    // gross amounts, which is why the final total subtracts TotalDescuento.
                    decSubtot += objConcepto.Importe;

                    // A separate repository per line serves the EsImpuestoIntegrado checks. A
                    // result above 0 keeps that tax out of the concept's list, while its amount
                    // still goes into the code dictionary.
                    Repository CargaManagerSettings = new Repository(_connectionStringDSN, _connectionStringAsistencia);
                    List<ImpuestoConcepto> imptoConceptos = new List<ImpuestoConcepto>();

                    int impuestoR = Convert.ToInt32(rengfac["COD1_IMP"].ToString());
                    DataTable dtImpuestos = Repository.FillRecordSet("SELECT CLAVE_CFDI, EN_IMPORTE, TIPO_IMP, GRAVA_IMP,INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + rengfac["COD1_IMP"].ToString());
                    bool bSoloImptoBase = false;
                    // GRAVA_IMP "1" on the first tax means the second tax is charged on the base
                    // plus the first tax's amount; see the second tax's base below.
                    if (dtImpuestos.Rows[0]["GRAVA_IMP"].ToString() == "1") bSoloImptoBase = true;

                    // The first tax code is registered even when it is 0. Every dictionary key is
                    // queried again for the document summary, so tblImpuestos needs a row for code
                    // 0 as well.
                    if (!IDImpuestosRegistrados.ContainsKey(impuestoR))
                        IDImpuestosRegistrados.Add(impuestoR, Math.Round(Convert.ToDecimal(rengfac["IMP1_REG"]), 2));
                    else
                        IDImpuestosRegistrados[impuestoR] += Math.Round(Convert.ToDecimal(rengfac["IMP1_REG"]), 2);

                    // Local taxes (TIPO_IMP "3") never become concept taxes. They reach the
                    // request only through the dictionary and the local-tax complement.
                    if (dtImpuestos.Rows[0]["TIPO_IMP"].ToString() != "3")
                    {
                        ImpuestoConcepto oImptoConcept = new ImpuestoConcepto();
                        // Itemized base = IMP_SINDESC - discount - IMPINT_REN; otherwise Importe -
                        // IMPINT_REN. Example: 250 gross, 25 discount, no integrated amount gives
                        // 225. A concept amount that rounds to 0 uses the unit value as base.
                        if (bDescuentoDesglosado)
                            oImptoConcept.Base = Convert.ToDecimal(rengfac["IMP_SINDESC"]) - objConcepto.Descuento - Convert.ToDecimal(rengfac["IMPINT_REN"]);
                        else
                            oImptoConcept.Base = objConcepto.Importe - Convert.ToDecimal(rengfac["IMPINT_REN"]);
                        if (Math.Round(objConcepto.Importe, 2).Equals(0)) oImptoConcept.Base = objConcepto.ValorUnitario;
                        oImptoConcept.Base = Math.Round(oImptoConcept.Base, 6);
                        oImptoConcept.ClaveImpuesto = dtImpuestos.Rows[0]["CLAVE_CFDI"].ToString();
                        oImptoConcept.Tipo = TipoImpuestos.Traslado;

                        // EN_IMPORTE "0" gives Tasa, "1" Cuota, and "9" Exento with the key forced
                        // to "002". Any other value leaves TipoFactor unset.
                        switch (dtImpuestos.Rows[0]["EN_IMPORTE"].ToString())
                        {
                            case "0":
                                oImptoConcept.TipoFactor = "Tasa";
                                break;

                            case "1":
                                oImptoConcept.TipoFactor = "Cuota";
                                break;

                            case "9":
                                oImptoConcept.TipoFactor = "Exento";
                                oImptoConcept.ClaveImpuesto = "002";
                                break;

                        }
                        // The rate is the stored percentage over 100 (16 becomes 0.16). The amount
                        // is the stored IMP1_REG rounded to 2, not base * rate, so a concept can
                        // carry a tax that does not equal its base times its rate.
                        oImptoConcept.Tasa = Convert.ToDecimal(rengfac["IMP1_ART"]) / Convert.ToDecimal(100);
                        oImptoConcept.Importe = Math.Round(Convert.ToDecimal(rengfac["IMP1_REG"]), 2);
                        if (!(CargaManagerSettings.EsImpuestoIntegrado(impuestoR) > 0))
                        {
                            imptoConceptos.Add(oImptoConcept);
                        }
                    }
                    bool bGrabaImp = false;

                    // The second tax is registered and written only when COD2_IMP is above 0, so a
                    // line without a second tax adds no dictionary entry for code 0.
                    var impuosto2R = Convert.ToInt32(rengfac["COD2_IMP"].ToString());
                    if (!IDImpuestosRegistrados.ContainsKey(impuosto2R))
                    {
                        if (Convert.ToDecimal(rengfac["COD2_IMP"]) > 0)
                        {
                            bGrabaImp = true;
                            IDImpuestosRegistrados.Add(impuosto2R, Math.Round(Convert.ToDecimal(rengfac["IMP2_REG"]), 2));
                        }
                    }
                    else
                    {
                        if (Convert.ToDecimal(rengfac["COD2_IMP"]) > 0)
                        {
                            bGrabaImp = true;
                            IDImpuestosRegistrados[impuosto2R] += Math.Round(Convert.ToDecimal(rengfac["IMP2_REG"]), 2);
                        }
                    }
                    if (bGrabaImp)
                    {
                        dtImpuestos.Clear();
                        dtImpuestos = Repository.FillRecordSet("SELECT CLAVE_CFDI, EN_IMPORTE, TIPO_IMP FROM tblImpuestos WHERE COD_IMP = " + rengfac["COD2_IMP"].ToString());
                        if (dtImpuestos.Rows[0]["TIPO_IMP"].ToString() != "3")
                        {
                            ImpuestoConcepto oImptoConcept = new ImpuestoConcepto();
                            // With GRAVA_IMP "1" on the first tax, the second tax's base also
                            // includes the first tax's amount. Example: Importe 100 and IMP1_REG 8
                            // give a second-tax base of 108, less any itemized discount.
                            if (!bSoloImptoBase)
                            {
                                if (bDescuentoDesglosado)
                                    oImptoConcept.Base = Convert.ToDecimal(rengfac["IMP_SINDESC"]) - Convert.ToDecimal(rengfac["IMPINT_REN"]) - objConcepto.Descuento;
                                else
                                    oImptoConcept.Base = objConcepto.Importe - Convert.ToDecimal(rengfac["IMPINT_REN"]);
                            }
                            else
                            {
                                if (bDescuentoDesglosado)
                                    oImptoConcept.Base = Convert.ToDecimal(rengfac["IMP_SINDESC"]) - Convert.ToDecimal(rengfac["IMPINT_REN"]) + Convert.ToDecimal(rengfac["IMP1_REG"]) - objConcepto.Descuento;
                                else
                                    oImptoConcept.Base = objConcepto.Importe - Convert.ToDecimal(rengfac["IMPINT_REN"]) + Convert.ToDecimal(rengfac["IMP1_REG"]);
                            }
                            if (Math.Round(objConcepto.Importe, 2).Equals(0))
                                oImptoConcept.Base = objConcepto.ValorUnitario;
                            oImptoConcept.Base = Math.Round(oImptoConcept.Base, 6);
                            oImptoConcept.ClaveImpuesto = dtImpuestos.Rows[0]["CLAVE_CFDI"].ToString();
                            oImptoConcept.Tipo = TipoImpuestos.Traslado;
                            switch (dtImpuestos.Rows[0]["EN_IMPORTE"].ToString())
                            {
                                case "0":
                                    oImptoConcept.TipoFactor = "Tasa";
                                    break;

                                case "1":
                                    oImptoConcept.TipoFactor = "Cuota";
                                    break;

                                case "9":
                                    oImptoConcept.TipoFactor = "Exento";
                                    oImptoConcept.ClaveImpuesto = "002";
                                    break;

                            }
                            oImptoConcept.Tasa = Convert.ToDecimal(rengfac["IMP2_ART"]) / Convert.ToDecimal(100);
                            oImptoConcept.Importe = Math.Round(Convert.ToDecimal(rengfac["IMP2_REG"]), 2);
                            if (!(CargaManagerSettings.EsImpuestoIntegrado(impuosto2R) > 0))
                                imptoConceptos.Add(oImptoConcept);
                        }
                    }

                    // Service invoices take their IVA and ISR withholdings from the document's
                    // tblFacturasServ row, not from the line. The same rate and amount are put on
                    // every concept. The IVA withholding is added only when the concept has an IVA
                    // transfer, and it reuses that transfer's base.
                    if (bTieneServ)
                    {
                        var dtServ = Repository.FillRecordSet("SELECT PORC_RETIVA, IMP_RETIVA, PORC_RETISR, IMP_RETISR FROM tblFacturasServ WHERE FOLIO_FAC = ?", PSDataSources.ConexionGlobal, strFacturaFolio);
                        var impto = imptoConceptos.Where(x => x.ClaveImpuesto == "002").Where(x => x.Tipo == TipoImpuestos.Traslado).FirstOrDefault();
                        ImpuestoConcepto oRetIVA = new ImpuestoConcepto();
                        if (impto != null)
                        {
                            oRetIVA.Base = Math.Round(impto.Base, 6);
                            oRetIVA.ClaveImpuesto = "002";
                            oRetIVA.Tipo = TipoImpuestos.Retencion;
                            oRetIVA.TipoFactor = "Tasa";
                            oRetIVA.Tasa = Convert.ToDecimal(dtServ.Rows[0]["PORC_RETIVA"]) / 100;
                            oRetIVA.Importe = Convert.ToDecimal(dtServ.Rows[0]["IMP_RETIVA"]);
                            if (oRetIVA.Importe > 0) imptoConceptos.Add(oRetIVA);
                        }
                        ImpuestoConcepto oRetISR = new ImpuestoConcepto();
                        // The ISR withholding base is the line's amount before discount. Both
                        // withholdings are added only with a positive amount.
                        oRetISR.Base = Math.Round(Convert.ToDecimal(rengfac["IMP_SINDESC"]), 6);
                        oRetISR.ClaveImpuesto = "001";
                        oRetISR.Tipo = TipoImpuestos.Retencion;
                        oRetISR.TipoFactor = "Tasa";
                        oRetISR.Tasa = Convert.ToDecimal(dtServ.Rows[0]["PORC_RETISR"]) / 100;
                        oRetISR.Importe = Convert.ToDecimal(dtServ.Rows[0]["IMP_RETISR"]);
                        if (oRetISR.Importe > 0) imptoConceptos.Add(oRetISR);

                        // The first reference of type 1 recorded for this line's move number
                        // becomes the concept's predial account number.
                        var referencia = Repository.FillRecordSet("SELECT REFER_DOC FROM tblReferencias WHERE FOLIO_DOC = ? AND TIPO_REF = 1 AND NUM_MOV = " + rengfac["NUM_MOV"].ToString(), PSDataSources.ConexionGlobal, strFacturaFolio);
                        if (referencia.Rows.Count > 0)
                        {
                            var cuentaConceto = new ComprobanteConceptoCuentaPredial();
                            cuentaConceto.Numero = referencia.Rows[0]["REFER_DOC"].ToString();
                            objConcepto.CuentaPredial = cuentaConceto;
                        }
                    }
                    else
                    {
                        // Other invoices use the line's own withheld amounts, with rates taken
                        // from the invoice header. The conditional operator binds loosest, so with
                        // an IVA transfer its base is used unchanged, and only the fallback amount
                        // has IMPINT_REN subtracted.
                        if (Convert.ToDecimal(rengfac["IMP_RETIVA"].ToString()) > 0)
                        {
                            var impto = imptoConceptos.Where(x => x.ClaveImpuesto == "002").Where(x => x.Tipo == TipoImpuestos.Traslado).FirstOrDefault();
                            var dtEnc = Repository.FillRecordSet("SELECT * FROM tblFacturasEnc WHERE FOLIO_FAC = ?", PSDataSources.ConexionGlobal, strFacturaFolio);
                            ImpuestoConcepto oRetIVA = new ImpuestoConcepto();
                            oRetIVA.Base = Math.Round(impto != null ? impto.Base : (bDescuentoDesglosado ? objConcepto.Importe - objConcepto.Descuento : objConcepto.Importe) - Convert.ToDecimal(rengfac["IMPINT_REN"]), 6);
                            oRetIVA.ClaveImpuesto = "002";
                            oRetIVA.Tipo = TipoImpuestos.Retencion;
                            oRetIVA.TipoFactor = "Tasa";
                            oRetIVA.Tasa = Convert.ToDecimal(dtEnc.Rows[0]["PORC_RETIVA"]) / 100;
                            oRetIVA.Importe = Math.Round(Convert.ToDecimal(rengfac["IMP_RETIVA"]), 2);
                            if (oRetIVA.Importe > 0) imptoConceptos.Add(oRetIVA);
                        }
                        // The ISR withholding base is the concept amount minus the itemized
                        // discount (when itemizing) and the integrated amount.
                        if (Convert.ToDecimal(rengfac["IMP_RETISR"].ToString()) > 0)
                        {
                            var dtEnc = Repository.FillRecordSet("SELECT * FROM tblFacturasEnc WHERE FOLIO_FAC = ?", PSDataSources.ConexionGlobal, strFacturaFolio);
                            ImpuestoConcepto oRetISR = new ImpuestoConcepto();
                            if (bDescuentoDesglosado)
                                oRetISR.Base = objConcepto.Importe - objConcepto.Descuento - Convert.ToDecimal(rengfac["IMPINT_REN"]);
                            else
                                oRetISR.Base = objConcepto.Importe - Convert.ToDecimal(rengfac["IMPINT_REN"]);
                            oRetISR.ClaveImpuesto = "001";
                            oRetISR.Tipo = TipoImpuestos.Retencion;
                            oRetISR.TipoFactor = "Tasa";
                            oRetISR.Tasa = Convert.ToDecimal(dtEnc.Rows[0]["PORC_RETISR"]) / 100;
                            oRetISR.Importe = Math.Round(Convert.ToDecimal(rengfac["IMP_RETISR"]), 2);
                            if (oRetISR.Importe > 0) imptoConceptos.Add(oRetISR);
                        }
                    }
                    // The concept gets a tax list only when at least one tax was built; otherwise
                    // its Impuestos keeps whatever ConceptoV4 sets by default.
                    if (imptoConceptos.Count() > 0) objConcepto.Impuestos = imptoConceptos;

                    // Field<short> and the (short) cast require NUM_MOV to come back as Int16 in
                    // both tables; any other boxed type throws InvalidCastException.
                    var rCount = from aduana in dtPedimentos.AsEnumerable()
                                 where aduana.Field<string>("COD1_ART") == rengfac["COD1_ART"].ToString() && aduana.Field<short>("NUM_MOV") == (short)rengfac["NUM_MOV"]
                                 select aduana;
                    var informacionAduanal = new List<InformacionAduanal>();
                    if (rCount.Any())
                    {
                        var dt = rCount.CopyToDataTable();
                        foreach (DataRow aduana in dt.Rows)
                        {
                            var oInfoAduanal = new InformacionAduanal();
                            oInfoAduanal.NumeroPedimento = aduana["PEDIMENTO"].ToString();
                            informacionAduanal.Add(oInfoAduanal);
                        }
                    }
                    // Every invoice concept gets a customs list, empty when the line has no
                    // pedimento.
                    objConcepto.InformacionDeAduana = informacionAduanal;
                    Conceptos.Add(objConcepto);
                }
                oCFDi.Conceptos = Conceptos;

            }
            else //else de consulta para sacar los detalles de venta
            {
                List<ConceptoV4> Conceptos = new List<ConceptoV4>();
                // Return path: one concept per returned line, with its unit value, taxes and
                // withholdings recomputed from the return line.
                if (strTipoDocto == "4")
                {
                    string strUnidad = "";
                    var unidad = objParametros.FacturaDescripcionUnidad;

                    strSQL = " SELECT tblRenDevolucion.* " +
                      ",tblCatArticulos.DES1_ART, tblCatArticulos.CVE_CFDI, tblCatArticulos.UND_CFDI, tblCatUnidades.DES_UND, tblCatUnidades.CVE_CFDI AS CVEUND_CFDI " +
                      "FROM (tblRenDevolucion INNER JOIN tblCatArticulos ON tblRenDevolucion.COD1_ART = tblCatArticulos.COD1_ART) " +
                      "INNER JOIN tblCatUnidades ON tblRenDevolucion.COD_UND = tblCatUnidades.COD_UND " +
                      "WHERE FOL_DEV=?";
                    dtFacturasRen = Repository.FillRecordSet(strSQL, PSDataSources.ConexionGlobal, strFacturaFolio);
                    foreach (DataRow rengfac in dtFacturasRen.Rows)
                    {
                        strUnidad = rengfac["UND_CFDI"].ToString();
                        ConceptoV4 objConcepto = new ConceptoV4();
                        // Unit value = net amount / returned quantity, e.g. 300 / 4 = 75.0000 and
                        // Importe 300.00. A zero quantity throws DivideByZeroException.
                        decCantidadXPrecio = Convert.ToDecimal(rengfac["PCIO_NETO"]) / Convert.ToDecimal(rengfac["CAN_DEV"]);
                        if (decCantidadXPrecio == 0) decCantidadXPrecio = new decimal(0.000001);
                        objConcepto.ValorUnitario = Math.Round(decCantidadXPrecio, 4);
                        decTotalFactura += decCantidadXPrecio * Convert.ToDecimal(rengfac["CAN_DEV"]);
                        objConcepto.Importe = Math.Round(decCantidadXPrecio * Convert.ToDecimal(rengfac["CAN_DEV"]), 2);

                        var StrSQLD = "SELECT DESC_ART FROM tblFEDescripciones WHERE FOLIO = ? AND COD_ART = '" + rengfac["COD1_ART"].ToString() + "' AND NUM_MOV = " + rengfac["NUM_MOV"].ToString();
                        // A custom description is used whenever the scalar query returns a
                        // non-empty text; otherwise the catalog description is used. Unlike
                        // invoices, no lot or expiry text is appended.
                        var oDescConcepto = Repository.ExecuteScalar<string>(StrSQLD, strFacturaFolio);

                        if (!String.IsNullOrEmpty(oDescConcepto))
                            objConcepto.Descripcion = oDescConcepto;
                        else
                            objConcepto.Descripcion = rengfac["DES1_ART"].ToString();

                        objConcepto.Cantidad = Convert.ToDecimal(rengfac["CAN_DEV"].ToString());
                        objConcepto.Clave = rengfac["COD1_ART"].ToString();
                        objConcepto.ClaveProdServ = rengfac["CVE_CFDI"].ToString();
                        objConcepto.ClaveDeUnidad = rengfac["CVEUND_CFDI"].ToString();
                        objConcepto.Unidad = rengfac["COD_UND"].ToString();
                        decSubtot += objConcepto.Importe;
                        #region Impuestos
                        int impuesto1 = Convert.ToInt32(rengfac["COD1_IMP"].ToString());
                        int impuesto2 = Convert.ToInt32(rengfac["COD2_IMP"].ToString());

                        // Returns always use ObjetoImp "02", whatever their tax codes.
                        objConcepto.ObjetoImp = "02";
                        if (impuesto1 == 0 && impuesto2 == 0)
                        {
                            objConcepto.ObjetoImp = "02";
                        }
                        var CargaManagerSettings = new Repository(_connectionStringDSN, _connectionStringAsistencia);
                        List<ImpuestoConcepto> imptoConceptos = new List<ImpuestoConcepto>();

                        int impuestoR = Convert.ToInt32(rengfac["COD1_IMP"].ToString());
                        DataTable dtImpuestos = Repository.FillRecordSet("SELECT CLAVE_CFDI, EN_IMPORTE, TIPO_IMP, GRAVA_IMP,INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + rengfac["COD1_IMP"].ToString());
                        bool bEsImptoIntegrado = false, bSoloImptoBase = false;
                        if (dtImpuestos.Rows[0]["INTEGRA_IMP"].ToString() == "1") bEsImptoIntegrado = true;
                        if (dtImpuestos.Rows[0]["GRAVA_IMP"].ToString() == "1") bSoloImptoBase = true;
                        // For returns, the first tax is registered as Importe * IMP1_ART / 100
                        // rounded to 2 (300 * 16 / 100 = 48.00), and the concept tax amount below
                        // is base * rate rounded. The stored amount is not used for the first tax;
                        // the second tax still uses its stored IMP2_REG.
                        if (!IDImpuestosRegistrados.ContainsKey(impuestoR))
                            IDImpuestosRegistrados.Add(impuestoR,
                                Math.Round(objConcepto.Importe * Convert.ToDecimal(rengfac["IMP1_ART"]) / 100, 2)
                            );
                        else
                            IDImpuestosRegistrados[impuestoR] += Math.Round(objConcepto.Importe * Convert.ToDecimal(rengfac["IMP1_ART"]) / 100, 2);

                        if (dtImpuestos.Rows[0]["TIPO_IMP"].ToString() != "3")
                        {
                            ImpuestoConcepto oImptoConcept = new ImpuestoConcepto();
                            oImptoConcept.Base = objConcepto.Importe;
                            if (Math.Round(objConcepto.Importe, 2).Equals(0)) oImptoConcept.Base = objConcepto.ValorUnitario;
                            oImptoConcept.Base = Math.Round(oImptoConcept.Base, 6);
                            oImptoConcept.ClaveImpuesto = dtImpuestos.Rows[0]["CLAVE_CFDI"].ToString();
                            oImptoConcept.Tipo = TipoImpuestos.Traslado;

                            switch (dtImpuestos.Rows[0]["EN_IMPORTE"].ToString())
                            {
                                case "0":
                                    oImptoConcept.TipoFactor = "Tasa";
                                    break;

                                case "1":
                                    oImptoConcept.TipoFactor = "Cuota";
                                    break;

                                case "9":
                                    oImptoConcept.TipoFactor = "Exento";
                                    oImptoConcept.ClaveImpuesto = "002";
                                    break;

                            }
                            oImptoConcept.Tasa = Convert.ToDecimal(rengfac["IMP1_ART"]) / Convert.ToDecimal(100);
                            oImptoConcept.Importe = Math.Round(oImptoConcept.Base * oImptoConcept.Tasa, 2);
                            if (!(CargaManagerSettings.EsImpuestoIntegrado(impuestoR) > 0))
                            {
                                imptoConceptos.Add(oImptoConcept);
                            }
                        }
                        bool bGrabaImp = false;
                        int impuesto2R = Convert.ToInt32(rengfac["COD2_IMP"].ToString());
                        if (!IDImpuestosRegistrados.ContainsKey(impuesto2R))
                        {
                            if (Convert.ToDecimal(rengfac["COD2_IMP"]) > 0)
                            {
                                bGrabaImp = true;
                                IDImpuestosRegistrados.Add(impuesto2R, Math.Round(Convert.ToDecimal(rengfac["IMP2_REG"]), 2));
                            }
                        }
                        else
                        {
                            if (Convert.ToDecimal(rengfac["COD2_IMP"]) > 0)
                            {
                                bGrabaImp = true;
                                IDImpuestosRegistrados[impuesto2R] += Math.Round(Convert.ToDecimal(rengfac["IMP2_REG"]), 2);
                            }
                        }
                        if (bGrabaImp)
                        {
                            dtImpuestos.Clear();
                            dtImpuestos = Repository.FillRecordSet("SELECT CLAVE_CFDI, EN_IMPORTE, TIPO_IMP,GRAVA_IMP FROM tblImpuestos WHERE COD_IMP = " + rengfac["COD2_IMP"].ToString());
                            if (dtImpuestos.Rows[0]["TIPO_IMP"].ToString() != "3")
                            {
                                ImpuestoConcepto oImptoConcept = new ImpuestoConcepto();
                                oImptoConcept.Base = objConcepto.Importe;
                                // Second-tax base for returns: the concept amount as is when the
                                // first tax is integrated. Otherwise it also includes the first
                                // tax's stored amount when GRAVA_IMP is "1".
                                if (bEsImptoIntegrado)
                                    oImptoConcept.Base = oImptoConcept.Base;
                                else
                                {
                                    if (bSoloImptoBase)
                                        oImptoConcept.Base = oImptoConcept.Base + Convert.ToDecimal(rengfac["IMP1_REG"]);
                                }
                                oImptoConcept.Base = Math.Round(oImptoConcept.Base, 6);
                                oImptoConcept.ClaveImpuesto = dtImpuestos.Rows[0]["CLAVE_CFDI"].ToString();
                                oImptoConcept.Tipo = TipoImpuestos.Traslado;
                                switch (dtImpuestos.Rows[0]["EN_IMPORTE"].ToString())
                                {
                                    case "0":
                                        oImptoConcept.TipoFactor = "Tasa";
                                        break;

                                    case "1":
                                        oImptoConcept.TipoFactor = "Cuota";
                                        break;

                                    case "9":
                                        oImptoConcept.TipoFactor = "Exento";
                                        oImptoConcept.ClaveImpuesto = "002";
                                        break;

                                }
                                oImptoConcept.Tasa = Convert.ToDecimal(rengfac["IMP2_ART"]) / Convert.ToDecimal(100);
                                oImptoConcept.Importe = Math.Round(Convert.ToDecimal(rengfac["IMP2_REG"]), 2);
                                if (!(CargaManagerSettings.EsImpuestoIntegrado(impuesto2R) > 0))
                                    imptoConceptos.Add(oImptoConcept);
                            }
                        }
                        // Withholding rates for returns come from the return header. The IVA base
                        // is the concept's IVA transfer base when there is one.
                        if (Convert.ToDecimal(rengfac["IMP_RETIVA"].ToString()) > 0)
                        {
                            var impto = imptoConceptos.Where(x => x.ClaveImpuesto == "002").Where(x => x.Tipo == TipoImpuestos.Traslado).FirstOrDefault();
                            var dtEnc = Repository.FillRecordSet("SELECT * FROM tblEncDevolucion WHERE FOL_DEV = ?", PSDataSources.ConexionGlobal, strFacturaFolio);
                            ImpuestoConcepto oRetIVA = new ImpuestoConcepto();
                            oRetIVA.Base = Math.Round(impto != null ? impto.Base : (bDescuentoDesglosado ? objConcepto.Importe - objConcepto.Descuento : objConcepto.Importe), 6);
                            oRetIVA.ClaveImpuesto = "002";
                            oRetIVA.Tipo = TipoImpuestos.Retencion;
                            oRetIVA.TipoFactor = "Tasa";
                            oRetIVA.Tasa = Convert.ToDecimal(dtEnc.Rows[0]["PORC_RETIVA"]) / 100;
                            oRetIVA.Importe = Math.Round(Convert.ToDecimal(rengfac["IMP_RETIVA"]), 2);
                            if (oRetIVA.Importe > 0) imptoConceptos.Add(oRetIVA);
                        }
                        if (Convert.ToDecimal(rengfac["IMP_RETISR"].ToString()) > 0)
                        {
                            var dtEnc = Repository.FillRecordSet("SELECT * FROM tblEncDevolucion WHERE FOL_DEV = ?", PSDataSources.ConexionGlobal, strFacturaFolio);
                            ImpuestoConcepto oRetISR = new ImpuestoConcepto();
                            if (bDescuentoDesglosado)
                                oRetISR.Base = objConcepto.Importe - objConcepto.Descuento;
                            else
                                oRetISR.Base = objConcepto.Importe;
                            oRetISR.ClaveImpuesto = "001";
                            oRetISR.Tipo = TipoImpuestos.Retencion;
                            oRetISR.TipoFactor = "Tasa";
                            oRetISR.Tasa = Convert.ToDecimal(dtEnc.Rows[0]["PORC_RETISR"]) / 100;
                            oRetISR.Importe = Math.Round(Convert.ToDecimal(rengfac["IMP_RETISR"]), 2);
                            if (oRetISR.Importe > 0) imptoConceptos.Add(oRetISR);
                        }
                        // Return concepts always get a tax list, even an empty one.
                        objConcepto.Impuestos = imptoConceptos;
                        #endregion
                        Conceptos.Add(objConcepto);
                    }
                    oCFDi.Conceptos = Conceptos;

                }
                else
                {
                    // Every other type (charges, credits, advances) becomes a single concept built
                    // from the header. Its value is SUB_DOC, i.e. IMP_DOC - IVA_DOC, with quantity
                    // 1, unit "PZA", key "0", product key 84111506 and unit key ACT.
                    dtFacturasRen = Repository.FillRecordSet("SELECT * FROM tblRenCargosAbonos WHERE FOL_DOC = ?", PSDataSources.ConexionGlobal, strFacturaFolio);
                    ConceptoV4 objConcepto = new ConceptoV4();
                    decCantidadXPrecio = Convert.ToDecimal(dtFactura.Rows[0]["SUB_DOC"].ToString());
                    objConcepto.ValorUnitario = Math.Round(decCantidadXPrecio, 4);
                    objConcepto.Importe = decCantidadXPrecio;
                    objConcepto.Descripcion = Repository.ExecuteScalar<string>("SELECT DES_CON FROM tblConceptos INNER JOIN tblEncCargosAbonos on tblConceptos.COD_CON = tblEncCargosAbonos.COD_CON WHERE tblEncCargosAbonos.FOL_DOC=?", strFacturaFolio);
                    objConcepto.Unidad = "PZA";
                    objConcepto.Cantidad = 1;
                    objConcepto.Clave = "0";
                    decTotalFactura += decCantidadXPrecio;
                    decSubtot += objConcepto.Importe;
                    objConcepto.ClaveProdServ = "84111506";
                    objConcepto.ClaveDeUnidad = "ACT";
                    // Advance documents ("7") replace the concept-catalog description with a fixed
                    // text.
                    if (strTipoDocto == "7")
                        objConcepto.Descripcion = "Anticipo del bien o servicio";
                    var dtImpuestos = Repository.FillRecordSet("SELECT POR_IMP, IVA_DOC, IMP_DOC-IVA_DOC AS IMP_SINIMP FROM tblEncCargosAbonos WHERE FOL_DOC = ?", PSDataSources.ConexionGlobal, strFacturaFolio);
                    List<ImpuestoConcepto> ConceptoImptoV3 = new List<ImpuestoConcepto>();
                    // ObjetoImp is "02" when the document carries IVA and "01" when it does not.
                    if (Convert.ToDecimal(dtImpuestos.Rows[0]["IVA_DOC"].ToString()) > 0)
                        objConcepto.ObjetoImp = "02";
                    else
                        objConcepto.ObjetoImp = "01";
                    if (Convert.ToDecimal(dtImpuestos.Rows[0]["IVA_DOC"].ToString()) > 0)
                    {
                        // The tax code is the first type-1 tax whose percentage equals the
                        // document's POR_IMP. No order is given, so with several matches the
                        // database decides which one is used.
                        int impuesto1 = Convert.ToInt32(
                           Repository.FillRecordSet(
                                "SELECT COD_IMP FROM tblImpuestos WHERE TIPO_IMP = 1 AND POR_IMP = " +
                                dtImpuestos.Rows[0]["POR_IMP"].ToString()).Rows[0]["COD_IMP"]);
                        DataTable dtImpuestos1 = Repository.FillRecordSet("SELECT CLAVE_CFDI, EN_IMPORTE, TIPO_IMP FROM tblImpuestos WHERE COD_IMP = " + impuesto1.ToString());

                        if (!IDImpuestosRegistrados.ContainsKey(impuesto1))
                            IDImpuestosRegistrados.Add(impuesto1, Math.Round(Convert.ToDecimal(dtImpuestos.Rows[0]["IVA_DOC"]), 2));
                        else
                            IDImpuestosRegistrados[impuesto1] += Math.Round(Convert.ToDecimal(dtImpuestos.Rows[0]["IVA_DOC"]), 2);

                        if (dtImpuestos1.Rows[0]["TIPO_IMP"].ToString() != "3")
                        {
                            ImpuestoConcepto oImptoConcept = new ImpuestoConcepto();
                            // The base is IMP_DOC - IVA_DOC and the amount is IVA_DOC unrounded.
                            // Example: IMP_DOC 116 and IVA_DOC 16 give base 100 and amount 16 at
                            // rate 0.16.
                            oImptoConcept.Base = Math.Round(Convert.ToDecimal(dtImpuestos.Rows[0]["IMP_SINIMP"]), 6);
                            oImptoConcept.ClaveImpuesto = dtImpuestos1.Rows[0]["CLAVE_CFDI"].ToString();
                            oImptoConcept.Tipo = TipoImpuestos.Traslado;

                            switch (dtImpuestos1.Rows[0]["EN_IMPORTE"].ToString())
                            {
                                case "0":
                                    oImptoConcept.TipoFactor = "Tasa";
                                    break;

                                case "1":
                                    oImptoConcept.TipoFactor = "Cuota";
                                    break;

                                case "9":
                                    oImptoConcept.TipoFactor = "Exento";
                                    oImptoConcept.ClaveImpuesto = "002";
                                    break;

                            }
                            oImptoConcept.Tasa = Convert.ToDecimal(dtImpuestos.Rows[0]["POR_IMP"]) / Convert.ToDecimal(100);
                            oImptoConcept.Importe = Convert.ToDecimal(dtImpuestos.Rows[0]["IVA_DOC"]);
                            ConceptoImptoV3.Add(oImptoConcept);
                        }
                    }
                    if (ConceptoImptoV3.Count() > 0) objConcepto.Impuestos = ConceptoImptoV3;
                    Conceptos.Add(objConcepto);
                }
                oCFDi.Conceptos = Conceptos;
            }
            #endregion
            #region Descuento
            // The discount node is attached only when itemizing stayed on and some discount was
            // accumulated; it is rounded to 2 here.
            if (Descuento.TotalDescuento > 0 && bDescuentoDesglosado)
            {
                Descuento.TotalDescuento = Math.Round(Descuento.TotalDescuento, 2);
                oCFDi.InformacionDeDescuento = Descuento;
            }
            else oCFDi.InformacionDeDescuento = null;
            #endregion
            #region Subtotal
            // Both branches use the plain sum of concept amounts. Example: concepts 250 and 100
            // with an itemized discount of 25 give SubTotal 350, and the discount is subtracted
            // only in the total.
            if (bDescuentoDesglosado)
            {
                oCFDi.SubTotal = decSubtot;
            }
            else
            {
                oCFDi.SubTotal = decSubtot;
            }
            #endregion

            #region Emisor
            strComprobante = "";
            // The issuer comes from a cache keyed by connection string, provider name and company
            // code. A connection is created only to tell OleDb from Odbc; any provider that is not
            // OleDb is named "System.Data.Odbc".
            Emisor emisor = CacheFacturacion.ObtenerEmisor(Repository.ConnectionString, (Repository.Provider.CreateConnection() is System.Data.OleDb.OleDbConnection) ? "System.Data.OleDb" : "System.Data.Odbc", dtFactura.Rows[0]["COD_EMPRESA"].ToString());
            oCFDi.Emisor = emisor;
            #endregion Emisor
            #region Cliente
            strRFC = string.Empty;
            // strRFC is reused here for the client query text. City, state and country are INNER
            // JOINed, so a client missing any of them returns no row and Rows[0] throws.
            strRFC = "SELECT tblCatClientes.COD_CLI,tblCatClientes.NOM_CLI,tblCatClientes.NOM_COM, tblCatClientes.RFC_CLI, tblCatClientes.CALL_NUM, tblCatClientes.COP_CLI, tblCatClientes.COL_CLI, tblCiudad.DES_CID, tblCiudad.MUN_CID, tblEstado.DES_EST, tblPais.DES_PAIS, tblCatClientes.NUM_EXT, tblCatClientes.NUM_INT, tblPais.NOM_PAIS, tblCatClientes.RIF_CFDI,tblCatClientes.REGIMEN FROM tblCatClientes" +
                            "\r\n                        INNER JOIN tblCiudad on tblCatClientes.COD_CID = tblCiudad.COD_CID" +
                            "\r\n                        INNER JOIN tblEstado  on tblCatClientes.COD_EST = tblEstado.COD_EST" +
                            "\r\n                        INNER JOIN tblPais on tblCatClientes.COD_PAIS = tblPais.COD_PAIS" +
                            "\r\n                         WHERE COD_CLI = '" + dtFactura.Rows[0]["COD_CLI"].ToString() + "'";
            dtClientes = Repository.FillRecordSet(strRFC);
            ReceptorV4 receptor = new ReceptorV4();
            receptor.CodigoCliente = dtClientes.Rows[0]["COD_CLI"].ToString();
            receptor.RazonSocial = dtClientes.Rows[0]["NOM_CLI"].ToString();
            receptor.NombreComercial = dtClientes.Rows[0]["NOM_COM"].ToString();
            receptor.RFC = dtClientes.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "").Replace("_", "");
            receptor.Email = strEmails;
            // A global document uses the issuer's expedition postal code and regime "616" for the
            // receiver. Every other document uses the client's postal code and regime.
            if (bTieneServicio)
            {
                receptor.DomicilioFiscalReceptor = oCFDi.Emisor.LugarExpedicion.CodigoPostal;
                receptor.RegimenFiscalReceptor = "616";
            }
            else
            {
                receptor.DomicilioFiscalReceptor = dtClientes.Rows[0]["COP_CLI"].ToString();
                receptor.RegimenFiscalReceptor = dtClientes.Rows[0]["REGIMEN"].ToString();
            }
            // Any country abbreviation other than "MEX" is treated as foreign: its residence
            // country and foreign tax ID (RIF_CFDI) are filled.
            if (!dtClientes.Rows[0]["NOM_PAIS"].ToString().Equals("MEX"))
            {
                receptor.PaisResidencia = dtClientes.Rows[0]["NOM_PAIS"].ToString();
                receptor.ClaveTributariaExterior = dtClientes.Rows[0]["RIF_CFDI"].ToString();
            }
            // For returns, the use read from the original invoice is then replaced by the RFC
            // check below: "S01" for the two generic RFCs, "G02" for any other.
            if (strTipoDocto == "4")
            {
                strSQL = "SELECT tblFacturasEnc.USO_CFDI FROM tblFacturasEnc INNER JOIN tblEncDevolucion ON tblFacturasEnc.FOLIO_FAC = tblEncDevolucion.FOLIO_FACT " +
                    "WHERE tblEncDevolucion.FOL_DEV = ?";
                var drrelac = Repository.FillRecordSet(strSQL, PSDataSources.ConexionGlobal, strFacturaFolio);
                receptor.UsoCFDi = drrelac.Rows[0]["USO_CFDI"].ToString();

                if (strTipoDocto == "4")
                {
                    if (receptor.RFC == "XAXX010101000" || (receptor.RFC == "XEXX010101000")) receptor.UsoCFDi = "S01";
                    else receptor.UsoCFDi = "G02";
                }
                if (string.IsNullOrEmpty(receptor.UsoCFDi)) receptor.UsoCFDi = UsoCfdiAnticipo != "" ? UsoCfdiAnticipo : "S01";

            }
            else if (strTipoDocto == "2" || strTipoDocto == "3")
            {
                // For types 2 and 3, the use comes from the first invoice found through the
                // referenced sales notes; at least one must exist. Type 2, or the foreign generic
                // RFC, then gets "S01" only for the domestic generic RFC and "G02" otherwise. Type
                // 3 with another RFC keeps the invoice's use.
                strSQL = "SELECT NF.FOLIO_FACT, FE.USO_CFDI FROM tblRenCargosAbonos AS CA " +
                " INNER JOIN tblNotasporFactura AS NF ON CA.FOL_REF = NF.FOLIO_NV INNER JOIN tblFacturasEnc AS FE ON FE.FOLIO_FAC = NF.FOLIO_FACT " +
                "WHERE CA.FOL_DOC = ?";
                var drrelac = Repository.FillRecordSet(strSQL, PSDataSources.ConexionGlobal, strFacturaFolio);
                receptor.UsoCFDi = drrelac.Rows[0]["USO_CFDI"].ToString();

                if (strTipoDocto == "2" || (receptor.RFC == "XEXX010101000"))
                {
                    if (receptor.RFC == "XAXX010101000") receptor.UsoCFDi = "S01";
                    else receptor.UsoCFDi = "G02";
                }
                if (string.IsNullOrEmpty(receptor.UsoCFDi)) receptor.UsoCFDi = UsoCfdiAnticipo != "" ? UsoCfdiAnticipo : "S01";
            }
            else receptor.UsoCFDi = dtFactura.Rows[0]["USO_CFDI"].ToString();
            // Advances read USO_CFDI from a header that selects an empty string, so they always
            // take UsoCfdiAnticipo or, when that is empty, "S01".
            if ((strTipoDocto == "7") && (receptor.UsoCFDi == string.Empty)) receptor.UsoCFDi = UsoCfdiAnticipo != "" ? UsoCfdiAnticipo : "S01";
            var dms = new DomicilioFiscal();
            dms.Calle = dtClientes.Rows[0]["CALL_NUM"].ToString();
            // An empty postal code or interior number becomes null rather than empty. An empty
            // municipality falls back to the city name for Localidad.
            dms.CodigoPostal = String.IsNullOrEmpty(dtClientes.Rows[0]["COP_CLI"].ToString()) ? null : dtClientes.Rows[0]["COP_CLI"].ToString();
            dms.Colonia = dtClientes.Rows[0]["COL_CLI"].ToString();
            dms.Ciudad = dtClientes.Rows[0]["DES_CID"].ToString();
            dms.Localidad = (String.IsNullOrEmpty(dtClientes.Rows[0]["MUN_CID"].ToString()) ? dtClientes.Rows[0]["DES_CID"].ToString() : dtClientes.Rows[0]["MUN_CID"].ToString());
            dms.EntidadFederativa = dtClientes.Rows[0]["DES_EST"].ToString();
            dms.Pais = dtClientes.Rows[0]["DES_PAIS"].ToString();
            dms.NumeroExterior = dtClientes.Rows[0]["NUM_EXT"].ToString();
            dms.NumeroInterior = (String.IsNullOrEmpty(dtClientes.Rows[0]["NUM_INT"].ToString()) ? null : dtClientes.Rows[0]["NUM_INT"].ToString());
            receptor.Domicilio = dms;
            oCFDi.Receptor = receptor;
            #endregion
            #region Impuestos
            ComprobanteImpuestos oCFDiViewImpuest = new ComprobanteImpuestos();
            Decimal impTotTrasladados = 0;

            List<ComprobanteImpuestosTraslado> impuestostrasladados = new List<ComprobanteImpuestosTraslado>();
            List<ComprobanteImpuestosRetencion> impuestosretenidos = new List<ComprobanteImpuestosRetencion>();
            List<ComprobanteImpuestosTraslado> ImpuestosTrasladosUnique = new List<ComprobanteImpuestosTraslado>();
            List<ComprobanteImpuestosRetencion> ImpuestosRetencionesUnique = new List<ComprobanteImpuestosRetencion>();
            ImpuestosLocales impuestosLocalesOficiales = null;
            List<ImpuestosLocalesTrasladosLocales> livitealsUnique = new List<ImpuestosLocalesTrasladosLocales>();
            List<ImpuestosLocalesRetencionesLocales> localRetUnique = new List<ImpuestosLocalesRetencionesLocales>();

            // Withholdings are summed across all concepts into one IVA and one ISR entry. Rate,
            // name and factor come from the last concept seen. Example: 10.67 and 5.33 of IVA give
            // one 16.00 entry, named e.g. "IVA 10.67%" for a rate of 0.1067.
            ComprobanteImpuestosRetencion ImptoRetComprobIVA = new ComprobanteImpuestosRetencion();
            ComprobanteImpuestosRetencion ImptoRetComprobISR = new ComprobanteImpuestosRetencion();
            foreach (var Concept in oCFDi.Conceptos)
            {
                foreach (var impuestos in Concept.Impuestos)
                {
                    if (impuestos.Tipo == TipoImpuestos.Retencion)
                    {
                        if (impuestos.ClaveImpuesto == "002") //RetIVA
                        {
                            ImptoRetComprobIVA.Importe += Convert.ToDecimal(impuestos.Importe);
                            ImptoRetComprobIVA.Impuesto = ComprobanteImpuestosRetencionImpuesto.Item002;
                            ImptoRetComprobIVA.Tasa = impuestos.Tasa;
                            ImptoRetComprobIVA.Nombre = "IVA " + Math.Round((impuestos.Tasa * 100), 2) + "%";
                            ImptoRetComprobIVA.TipoFactor = "Tasa";
                        }
                        if (impuestos.ClaveImpuesto == "001") //RetISR
                        {
                            ImptoRetComprobISR.Importe += Convert.ToDecimal(impuestos.Importe);
                            ImptoRetComprobISR.Impuesto = ComprobanteImpuestosRetencionImpuesto.Item001;
                            ImptoRetComprobISR.Tasa = impuestos.Tasa;
                            ImptoRetComprobISR.Nombre = "ISR " + Math.Round((impuestos.Tasa * 100), 2) + "%";
                            ImptoRetComprobISR.TipoFactor = "Tasa";
                        }
                    }
                }
            }

            // A withholding total is listed only when positive, so an all-zero document has no
            // retention entries.
            if (ImptoRetComprobIVA.Importe > 0) impuestosretenidos.Add(ImptoRetComprobIVA);
            if (ImptoRetComprobISR.Importe > 0) impuestosretenidos.Add(ImptoRetComprobISR);

            //IMPUESTOS LOCALES

            foreach (var itUnique in IDImpuestosRegistrados)
            {
                // All concept taxes, transfers and withholdings alike, are flattened once per
                // registered code for the sums below.
                var rIEPS = new List<ConceptoV4>();
                rIEPS = oCFDi.Conceptos;

                var localesDesglosado = rIEPS.SelectMany(x => x.Impuestos);
                var dtImpuestos = Repository.FillRecordSet("SELECT DES_TIPO, POR_IMP, INTEGRA_IMP, TIPO_IMP, DES_IMP, EN_IMPORTE, tblImpuestos.CLAVE_CFDI FROM tblImpuestos JOIN tblTipoImpuesto ON tblImpuestos.TIPO_IMP = tblTipoImpuesto.COD_TIPO WHERE COD_IMP = " + itUnique.Key);
                // Local taxes (TIPO_IMP "3") use the dictionary's accumulated amount and POR_IMP /
                // 100 as rate. The complement object is created on the first one.
                if (dtImpuestos.Rows[0]["TIPO_IMP"].ToString() == "3")
                {
                    if (impuestosLocalesOficiales == null)
                        impuestosLocalesOficiales = new ImpuestosLocales();
                    var imptoLocal = new ImpuestosLocalesTrasladosLocales();
                    imptoLocal.Importe = itUnique.Value;
                    imptoLocal.ImpLocTrasladado = dtImpuestos.Rows[0]["DES_IMP"].ToString();
                    imptoLocal.TasadeTraslado = Convert.ToDecimal(dtImpuestos.Rows[0]["POR_IMP"].ToString()) / 100;

                    livitealsUnique.Add(imptoLocal);
                }
                else
                {
                    // Exempt types and integrated taxes (INTEGRA_IMP 1 or -1) are left out of the
                    // document transfers. CLAVE_CFDI is parsed by Enum.Parse, so text that is
                    // neither a member name nor a number throws ArgumentException.
                    if (dtImpuestos.Rows[0]["DES_TIPO"].ToString() != "EXENTO" && Math.Abs(Convert.ToInt32(dtImpuestos.Rows[0]["INTEGRA_IMP"])) != 1)
                    {
                        ComprobanteImpuestosTraslado imptoConcepto = new ComprobanteImpuestosTraslado();
                        imptoConcepto.Impuesto = (ComprobanteImpuestosTrasladoImpuesto)Enum.Parse(typeof(ComprobanteImpuestosTrasladoImpuesto), dtImpuestos.Rows[0]["CLAVE_CFDI"].ToString());
                        switch (dtImpuestos.Rows[0]["EN_IMPORTE"].ToString())
                        {
                            case "0":
                                imptoConcepto.TipoFactor = "Tasa";
                                break;

                            case "1":
                                imptoConcepto.TipoFactor = "Cuota";
                                break;

                            case "9":
                                imptoConcepto.TipoFactor = "Exento";
                                break;

                        }
                        imptoConcepto.Tasa = Convert.ToDecimal(dtImpuestos.Rows[0]["POR_IMP"]) / Convert.ToDecimal(100);
                        // One entry per tax key, rate and factor. Its amount and base are the sums
                        // of every concept tax with the same key, rate and factor, not the
                        // dictionary value. Example: codes 5 and 9 both IVA at 16% give a single
                        // entry, because the second code finds the first already listed.
                        if (!ImpuestosTrasladosUnique.Any(x => x.Tasa == imptoConcepto.Tasa && x.Impuesto == imptoConcepto.Impuesto && x.TipoFactor == imptoConcepto.TipoFactor))
                        {
                            imptoConcepto.Importe = localesDesglosado.Where(c => c.ClaveImpuesto == dtImpuestos.Rows[0]["CLAVE_CFDI"].ToString()).Where(x => x.Tasa == imptoConcepto.Tasa).Where(x => x.TipoFactor == imptoConcepto.TipoFactor).Sum(itembase => itembase.Importe);
                            imptoConcepto.Base = localesDesglosado.Where(c => c.ClaveImpuesto == dtImpuestos.Rows[0]["CLAVE_CFDI"].ToString()).Where(x => x.Tasa == imptoConcepto.Tasa).Where(x => x.TipoFactor == imptoConcepto.TipoFactor).Sum(itembase => itembase.Base);
                            ImpuestosTrasladosUnique.Add(imptoConcepto);
                        }
                    }
                }
            }

            #region Info Detalle Ventas

            // For type "2" with tblEncCargosAbonos rows whose FOL_GRL is this folio, the whole
            // transfer list is replaced by one IVA entry from the first row. Its amount is
            // IVA_DOC, and its base is not set.
            if (strTipoDocto == "2")
            {
                DataTable dtRES = Repository.FillRecordSet("SELECT IMP_DOC, IVA_DOC, POR_IMP, (SELECT EN_IMPORTE FROM tblImpuestos WHERE tblImpuestos.POR_IMP = tblEncCargosAbonos.POR_IMP ORDER BY COD_IMP LIMIT 1) AS EN_IMPORTE FROM tblEncCargosAbonos WHERE FOL_GRL = ?", PSDataSources.ConexionGlobal, strFacturaFolio.Trim());
                if (dtRES.Rows.Count > 0)
                {
                    ImpuestosTrasladosUnique.Clear();
                    ComprobanteImpuestosTraslado imptoConcepto = new ComprobanteImpuestosTraslado();
                    imptoConcepto.Impuesto = ComprobanteImpuestosTrasladoImpuesto.Item002;
                    switch (dtRES.Rows[0]["EN_IMPORTE"].ToString())
                    {
                        case "0":
                            imptoConcepto.TipoFactor = "Tasa";
                            break;

                        case "1":
                            imptoConcepto.TipoFactor = "Cuota";
                            break;

                        case "9":
                            imptoConcepto.TipoFactor = "Exento";
                            break;
                    }
                    // With POR_IMP 0, the rate is derived from the totals and rounded to a whole
                    // percent. Example: IMP_DOC 116 and IVA_DOC 16 give 116 * 100 / 100 - 100 =
                    // 16, then 0.16. A document whose IVA equals its total divides by zero.
                    if (Convert.ToDecimal(dtRES.Rows[0]["POR_IMP"]).Equals(0))
                        imptoConcepto.Tasa = Math.Round(Convert.ToDecimal(((Decimal)dtRES.Rows[0]["IMP_DOC"] * 100 / ((Decimal)dtRES.Rows[0]["IMP_DOC"] - (Decimal)dtRES.Rows[0]["IVA_DOC"]) - 100)), 0);
                    else
                        imptoConcepto.Tasa = Convert.ToDecimal(dtRES.Rows[0]["POR_IMP"]);
                    imptoConcepto.Tasa /= 100;
                    imptoConcepto.Importe = Convert.ToDecimal(dtRES.Rows[0]["IVA_DOC"].ToString());
                    ImpuestosTrasladosUnique.Add(imptoConcepto);
                    impTotTrasladados += imptoConcepto.Importe;
                }
            }
            #endregion
            // Entries sharing rate, tax and factor are merged by adding base and amount. A new
            // entry is copied in only when its amount is zero or positive, so a negative unmatched
            // entry is left out of Traslados.
            foreach (var item in ImpuestosTrasladosUnique)
            {
                bool igual = false;
                foreach (var t in impuestostrasladados)
                {
                    if (t.Tasa.Equals(item.Tasa) && t.Impuesto.Equals(item.Impuesto) && t.TipoFactor.Equals(item.TipoFactor))
                    {
                        t.Base += item.Base;
                        t.Importe += item.Importe;
                        igual = true;
                        break;
                    }
                }
                if (!igual && item.Importe >= 0)
                {
                    var rIEPSUniquImpt = new List<ConceptoV4>();
                    rIEPSUniquImpt = oCFDi.Conceptos;

                    var localesUniquImpt = rIEPSUniquImpt.SelectMany(x => x.Impuestos);
                    var imptoConcepto = new ComprobanteImpuestosTraslado();
                    imptoConcepto.Base = item.Base;
                    imptoConcepto.Importe = item.Importe;
                    imptoConcepto.TipoFactor = item.TipoFactor;
                    imptoConcepto.Tasa = item.Tasa;
                    imptoConcepto.Impuesto = item.Impuesto;
                    impuestostrasladados.Add(imptoConcepto);
                }
            }
            oCFDiViewImpuest.Traslados = impuestostrasladados.ToArray<ComprobanteImpuestosTraslado>();
            // The transfer total is the sum of amounts each rounded to 2. It is taken from
            // ImpuestosTrasladosUnique, so it includes a negative entry that was left out of the
            // Traslados array.
            oCFDiViewImpuest.TotalImpuestosTrasladados = ImpuestosTrasladosUnique.Sum(P => Math.Round(P.Importe, 2));
            oCFDiViewImpuest.TotalImpuestosTrasladadosSpecified = true;
            // Each withholding is rounded through its "F2" text before summing, and both totals
            // are marked as specified even when zero.
            oCFDiViewImpuest.TotalImpuestosRetenidos = impuestosretenidos.Sum(P => Math.Round(Convert.ToDecimal(P.Importe.ToString("F2")), 2));
            oCFDiViewImpuest.TotalImpuestosRetenidosSpecified = true;
            ImpuestosRetencionesUnique = impuestosretenidos;
            oCFDiViewImpuest.Retenciones = impuestosretenidos.ToArray<ComprobanteImpuestosRetencion>();
            // Empty transfer or retention arrays become null, so the request carries no empty
            // list.
            if (oCFDiViewImpuest.Traslados.Count().Equals(0)) oCFDiViewImpuest.Traslados = null;
            if (oCFDiViewImpuest.Retenciones.Count().Equals(0)) oCFDiViewImpuest.Retenciones = null;
            oCFDi.Impuestos = oCFDiViewImpuest;
            #endregion
            #region Complemento

            Complemento oComplemento = new Complemento();
            // The complement object always exists when local transfers exist, because it is
            // created in the same step that adds them.
            if (livitealsUnique.Count > 0 || localRetUnique.Count > 0)
            {
                impuestosLocalesOficiales.TotaldeTraslados = livitealsUnique.Sum(P => P.Importe);
                impuestosLocalesOficiales.TotaldeRetenciones = localRetUnique.Sum(P => P.Importe);
                impuestosLocalesOficiales.TrasladosLocales = livitealsUnique;
                impuestosLocalesOficiales.RetencionesLocales = localRetUnique;
                oComplemento.Complementos.Add(impuestosLocalesOficiales);
                oCFDi.Complemento = oComplemento;
            }


            // Total = SubTotal - itemized discount + transferred - withheld, rounded to 2, plus
            // the net local taxes. Example: 350 - 25 + 52 - 0 = 377.00.
            oCFDi.TotalFacturar = Math.Round(oCFDi.SubTotal - Descuento.TotalDescuento + oCFDi.Impuestos.TotalImpuestosTrasladados - oCFDi.Impuestos.TotalImpuestosRetenidos, 2);
            if (impuestosLocalesOficiales != null) oCFDi.TotalFacturar += Math.Round(impuestosLocalesOficiales.TotaldeTraslados - impuestosLocalesOficiales.TotaldeRetenciones, 2);
            #endregion
            // The currency is always COD_MON 1. Its rate from the table is passed to
            // TomarTipoDeCambioDeArchivoIni, and that call's result becomes the request's exchange
            // rate.
            strSQL = "SELECT DES_MON, TIP_CAM, ABREVIA FROM tblMonedas WHERE COD_MON = 1";
            var dtMon = Repository.FillRecordSet(strSQL);
            oCFDi.Moneda = dtMon.Rows[0]["DES_MON"].ToString();
            oCFDi.TipoDeCambio = Convert.ToDecimal(dtMon.Rows[0]["TIP_CAM"]);
            oCFDi.TipoDeCambio = TomarTipoDeCambioDeArchivoIni(oCFDi.TipoDeCambio);
            oCFDi.FormaDePagoFactura = "PAGO EN UNA SOLA EXHIBICIÓN.";
            //SE AGREGA EL METODO DE PAGO 
            if (bTieneServ)
            {
                if (formaPagoSAT != "PPD")
                {

                    oCFDi.MetodoDePago = c_MetodoPago.PUE.ToString();
                    strSQL = "SELECT COD_PAG FROM tblFacturasServ AS FS INNER JOIN tblFormasPago AS FP ON FS.FOLIO_FAC = ? AND FS.MET_PAGO = FP.COD_FRP";
                    var dtCodPag = Repository.FillRecordSet(strSQL, PSDataSources.ConexionGlobal, strFacturaFolio);
                    var intCodPag = Convert.ToInt32(dtCodPag.Rows[0]["COD_PAG"].ToString());
                    if (intCodPag.Equals(0) || intCodPag.Equals(3)) oCFDi.MetodoDePago = c_MetodoPago.PPD.ToString();
                }
                else
                {
                    oCFDi.MetodoDePago = formaPagoSAT;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(formaPagoSAT)) oCFDi.MetodoDePago = formaPagoSAT;
                else
                {
                    switch (strTipoDocto)
                    {
                        case "1":
                            var dtPPD = Repository.FillRecordSet("SELECT SAT_MPAGO FROM tblFacturasEnc WHERE FOLIO_FAC = ?", PSDataSources.ConexionGlobal, strFacturaFolio);
                            oCFDi.MetodoDePago = dtPPD.Rows[0]["SAT_MPAGO"].ToString();
                            break;
                        case "3":
                            oCFDi.MetodoDePago = c_MetodoPago.PPD.ToString();
                            break;
                        case "2":
                        case "7":
                            oCFDi.MetodoDePago = c_MetodoPago.PUE.ToString();
                            break;
                        case "4":
                            strSQL = "SELECT METODO_PAGO FROM tblFacturaElectronica INNER JOIN tblEncDevolucion ON tblFacturaElectronica.Folio_interno = tblEncDevolucion.FOLIO_FACT WHERE tblEncDevolucion.FOL_DEV = ?;";
                            var dtStainsNC = Repository.FillRecordSet(strSQL, PSDataSources.ConexionGlobal, strFacturaFolio);

                            // For returns, anything other than "PPD" in the original invoice's
                            // METODO_PAGO, including a blank value, ends as PUE.
                            if (dtStainsNC.Rows[0]["METODO_PAGO"].ToString() == "PUE" || dtStainsNC.Rows[0]["METODO_PAGO"].ToString() == "PPD")
                            {
                                oCFDi.MetodoDePago = dtStainsNC.Rows[0]["METODO_PAGO"].ToString() == "PPD" ? c_MetodoPago.PPD.ToString() : c_MetodoPago.PUE.ToString();
                            }
                            else
                            {
                                dtStainsNC.Clear();
                                strSQL = "SELECT FE.METODO_PAGO, FE.CVEPAGO_SAT\r\n                                                FROM tblEncDevolucion AS DEV\r\n                                                INNER JOIN tblFacturaElectronica AS FE ON FE.FOLIO_INTERNO = DEV.FOLIO_FACT\r\n                                        WHERE DEV.FOL_DEV = ?";
                                dtStainsNC = Repository.FillRecordSet(strSQL, PSDataSources.ConexionGlobal, strFacturaFolio);

                                oCFDi.MetodoDePago = dtStainsNC.Rows[0]["METODO_PAGO"].ToString() == "PPD" ? c_MetodoPago.PPD.ToString() : c_MetodoPago.PUE.ToString();
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            // Parsing ignores case, so "ppd" is accepted. A method left unset (e.g. an unlisted
            // type with no caller value) or a SAT_MPAGO other than PUE or PPD throws here.
            oCFDi.MetodoPago = ((c_MetodoPago)(Enum.Parse(typeof(c_MetodoPago), oCFDi.MetodoDePago, true)));
            var ts = DateTime.Now.TimeOfDay;
            // The issue moment is the document's stored date plus the current time of day.
            // Example: a document dated day D, generated at 14:30, gets D at 14:30.
            oCFDi.FechaFolioFiscalOriginal = Convert.ToDateTime(dtFactura.Rows[0]["FEC_FAC"].ToString()).Add(ts);
            strSQL = "SELECT CP_EMP, DES_EXPED FROM tblEmpresa JOIN tblExpedicion ON tblEmpresa.EXPEDICION = tblExpedicion.COD_EXPED WHERE COD_EMPRESA = 1";
            var dtEmp = Repository.FillRecordSet(strSQL);
            // Both place fields come from company 1. No row, or an empty postal code in the first
            // column, gives "No Identificado" for both.
            oCFDi.LugarExpedicion = (dtEmp.Rows.Count.Equals(0) || dtEmp.Rows[0][0].Equals(string.Empty) ? "No Identificado" : dtEmp.Rows[0]["CP_EMP"].ToString());
            oCFDi.LugarDeExpedicion = (dtEmp.Rows.Count.Equals(0) || dtEmp.Rows[0][0].Equals(string.Empty) ? "No Identificado" : dtEmp.Rows[0]["DES_EXPED"].ToString());
            if (!dtFactura.Rows[0]["CONF_CFDI"].ToString().Trim().Equals(string.Empty)) oCFDi.Confirmacion = dtFactura.Rows[0]["CONF_CFDI"].ToString();

            #region Sustitucion y Relacionados
            // Only the invoice header selects SUSTIT_FACT; the other headers return an empty
            // string, so only invoices can relate a replaced document.
            string strNuevoFolio = dtFactura.Rows[0]["SUSTIT_FACT"].ToString();

            List<ComprobanteCfdiRelacionadosCfdiRelacionado> CfdiRelacionado = new List<ComprobanteCfdiRelacionadosCfdiRelacionado>();
            ComprobanteCfdiRelacionados CfdiRelacionados = new ComprobanteCfdiRelacionados();
            switch (strTipoDocto)
            {
                case "1":
                    // A substituted invoice relates the replaced folio's UUID and total under type
                    // "04" (substitution). Missing invoice or stamp rows throw at Rows[0]. It also
                    // sets boolGenerarCFDIAnticipo and strAnticipos_FolioFactura.
                    if (strNuevoFolio.Length > 0)
                    {
                        strSQL = "SELECT TOT_DOC FROM tblFacturasEnc WHERE FOLIO_FAC = '" + strNuevoFolio + "'";
                        var totsust = Repository.FillRecordSet(strSQL);
                        Decimal totalsust = Convert.ToDecimal(totsust.Rows[0]["TOT_DOC"].ToString());
                        strSQL = "SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = '" + strNuevoFolio + "'";
                        var dtRelacion = Repository.FillRecordSet(strSQL);
                        string strUUID = dtRelacion.Rows[0]["TIMBRE_UUID"].ToString();
                        var relatedCfdi = new ComprobanteCfdiRelacionadosCfdiRelacionado();
                        relatedCfdi.FolioInternoPS = strNuevoFolio + " (SUSTIT.)";
                        relatedCfdi.UUID = strUUID;
                        relatedCfdi.Importe = totalsust;
                        CfdiRelacionado.Add(relatedCfdi);
                        if (CfdiRelacionado.Count > 0)
                        {
                            CfdiRelacionados.CfdiRelacionado = CfdiRelacionado.ToArray();
                            CfdiRelacionados.TipoRelacion = "04";
                            oCFDi.CfdiRelacionados = CfdiRelacionados;
                            boolGenerarCFDIAnticipo = true;
                            strAnticipos_FolioFactura = strFacturaFolio;
                        }
                    }
                    else
                    {
                        // Without substitution, advances and applied returns are related under
                        // type "07". When a service invoice also has related folios, they are
                        // appended with amount 0, and the relation type becomes "0" plus the first
                        // row's TIPO_REL (4 gives "04") for the whole combined list.
                        bool esFolioAnticipo = RevisarSiEsFolioAnticipo(strFacturaFolio);
                        foreach (DataRow itRelac in ObtenerFoliosRelacionadosAnticipos(strFacturaFolio, esFolioAnticipo).Rows)
                        {
                            CfdiRelacionado.Add(new ComprobanteCfdiRelacionadosCfdiRelacionado()
                            {
                                FolioInternoPS = itRelac["FOLIO_INTERNO"].ToString(),
                                UUID = itRelac["TIMBRE_UUID"].ToString(),
                                Importe = Convert.ToDecimal(itRelac["IMP_DOC"].ToString())
                            });
                        }

                        foreach (DataRow itRelac in ObtenerFoliosRelacionadosAplicaDevoluciones(strFacturaFolio).Rows)
                        {
                            CfdiRelacionado.Add(new ComprobanteCfdiRelacionadosCfdiRelacionado()
                            {
                                FolioInternoPS = itRelac["FOLIO_INTERNO"].ToString(),
                                UUID = itRelac["TIMBRE_UUID"].ToString(),
                                Importe = Convert.ToDecimal(itRelac["IMP_DOC"].ToString())
                            });
                        }

                        if (CfdiRelacionado.Count > 0)
                        {
                            CfdiRelacionados.CfdiRelacionado = CfdiRelacionado.ToArray();
                            CfdiRelacionados.TipoRelacion = "07";
                            oCFDi.CfdiRelacionados = CfdiRelacionados;
                            boolGenerarCFDIAnticipo = true;
                            strAnticipos_FolioFactura = strFacturaFolio;
                        }

                        if (bTieneServ)
                        {
                            var dtFolioRelServ = ObtenerFoliosRelacionadosEsServicio(strFacturaFolio);

                            if (dtFolioRelServ.Rows.Count > 0)
                            {
                                foreach (DataRow itRelac in dtFolioRelServ.Rows)
                                {
                                    CfdiRelacionado.Add(new ComprobanteCfdiRelacionadosCfdiRelacionado()
                                    {
                                        FolioInternoPS = itRelac["FOLIO"].ToString(),
                                        UUID = itRelac["UUID"].ToString(),
                                        Importe = 0
                                    });
                                }
                                if (CfdiRelacionado.Count > 0)
                                {
                                    CfdiRelacionados.CfdiRelacionado = CfdiRelacionado.ToArray();
                                    CfdiRelacionados.TipoRelacion = "0" + dtFolioRelServ.Rows[0]["TIPO_REL"].ToString();
                                    oCFDi.CfdiRelacionados = CfdiRelacionados;
                                }
                            }
                        }
                    }
                    break;
                case "2":
                case "3":
                    // Each charge line's referenced sales note yields its invoice's UUID and
                    // amount. A note repeated on several lines gives repeated entries, and an
                    // invoice without a stamp row throws. Type 2 relates as "01", type 3 as "02".
                    // The node is set even when no row was found.
                    strSQL = "SELECT NF.FOLIO_FACT AS FOLIO_REL, IMP_DOC\r\n                                    FROM tblRenCargosAbonos AS CA  INNER JOIN tblNotasporFactura AS NF ON CA.FOL_REF = NF.FOLIO_NV\r\n                                    WHERE CA.FOL_DOC = ?";
                    var dtRelaciones = Repository.FillRecordSet(strSQL, PSDataSources.ConexionGlobal, strFacturaFolio);
                    foreach (DataRow itRelac in dtRelaciones.Rows)
                    {
                        string strSQLD = "SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = '" + itRelac["FOLIO_REL"].ToString() + "';";
                        var dtRelacion = Repository.FillRecordSet(strSQLD);
                        string strUUID = dtRelacion.Rows[0]["TIMBRE_UUID"].ToString();

                        ComprobanteCfdiRelacionadosCfdiRelacionado nRelac = new ComprobanteCfdiRelacionadosCfdiRelacionado();
                        nRelac.FolioInternoPS = itRelac["FOLIO_REL"].ToString();
                        nRelac.UUID = strUUID;
                        nRelac.Importe = Convert.ToDecimal(itRelac["IMP_DOC"].ToString());
                        CfdiRelacionado.Add(nRelac);
                    }
                    CfdiRelacionados.CfdiRelacionado = CfdiRelacionado.ToArray();
                    if (strTipoDocto.Equals("2")) CfdiRelacionados.TipoRelacion = "01";
                    else CfdiRelacionados.TipoRelacion = "02";
                    oCFDi.CfdiRelacionados = CfdiRelacionados;
                    break;
                // A return must match exactly one header row; otherwise generation stops with an
                // Exception. The original invoice's UUID is related under "03" with the return
                // total.
                case "4":
                    CfdiRelacionados = new ComprobanteCfdiRelacionados();
                    var StrSQLDev = "SELECT FOLIO_FACT AS FOLIO_REL, TOT_DEV FROM tblEncDevolucion WHERE tblEncDevolucion.FOL_DEV = ?;";
                    var dtRelDev = Repository.FillRecordSet(StrSQLDev, PSDataSources.ConexionGlobal, strFacturaFolio);
                    if (dtRelDev.Rows.Count.Equals(1))
                    {

                        var folioFactOriginal = dtRelDev.Rows[0]["FOLIO_REL"].ToString();
                        var CfdiDev = new List<ComprobanteCfdiRelacionadosCfdiRelacionado>();
                        var CfdiRel = new ComprobanteCfdiRelacionadosCfdiRelacionado();
                        string strSQLDev1 = "SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = '" + folioFactOriginal + "'";
                        var dtRelacion = Repository.FillRecordSet(strSQLDev1);

                        CfdiRel.FolioInternoPS = folioFactOriginal;
                        CfdiRel.UUID = dtRelacion.Rows[0]["TIMBRE_UUID"].ToString();
                        CfdiRel.Importe = Convert.ToDecimal(dtRelDev.Rows[0]["TOT_DEV"].ToString());
                        CfdiDev.Add(CfdiRel);
                        CfdiRelacionados.TipoRelacion = "03";
                        CfdiRelacionados.CfdiRelacionado = CfdiDev.ToArray();
                    }
                    else
                        throw new Exception("Error: No se encontró el folio relacionado para la Devolución.");
                    oCFDi.CfdiRelacionados = CfdiRelacionados;
                    break;
                default:
                    break;
            }
            #endregion

            #region Tipo de Moneda Abreviada
            // Returns keep the currency of the original invoice. Its "MN" is replaced by the
            // abbreviation of currency 1; every other type uses that abbreviation directly.
            if (strTipoDocto == "4")
            {
                strSQL = "SELECT TIPO_MONEDA AS ABREVIA FROM tblFacturaElectronica INNER JOIN tblEncDevolucion ON tblFacturaElectronica.Folio_interno = tblEncDevolucion.FOLIO_FACT WHERE tblEncDevolucion.FOL_DEV = ?;";
                var dtMonDev = Repository.FillRecordSet(strSQL, PSDataSources.ConexionGlobal, strFacturaFolio);
                oCFDi.TipoMonedaAbrev = dtMonDev.Rows[0]["ABREVIA"].ToString().Trim();
                if (oCFDi.TipoMonedaAbrev.Equals("MN"))
                {
                    strRFC = "SELECT DES_MON, TIP_CAM, ABREVIA FROM tblMonedas WHERE COD_MON = 1;";
                    var dtMon2 = Repository.FillRecordSet(strRFC);
                    oCFDi.TipoMonedaAbrev = dtMon2.Rows[0]["ABREVIA"].ToString().Trim();
                }
            }
            else oCFDi.TipoMonedaAbrev = dtMon.Rows[0]["ABREVIA"].ToString();
            #endregion
            // From a total of 2 upward the currency name is uppercased and pluralized, e.g. "Peso
            // Mexicano" becomes "PESOS MEXICANOS". Smaller totals keep the stored name and case.
            if (oCFDi.TotalFacturar >= 2) oCFDi.Moneda = oCFDi.Moneda.ToUpper().Replace("PESO MEXICANO", "PESOS MEXICANOS");
            oCFDi.NotaFactura = dtFactura.Rows[0]["NOTA"].ToString();
            List<string> strListaNotasdeVenta = new List<string>();
            string strNotasVenta;

            // Only when asked for: a non-global invoice lists each sales note as folio with
            // rounded total, subtotal and IVA, e.g. "NV10($116.00 $100.00 $16.00)". Other types
            // list the distinct notes referenced by charge documents whose FOL_GRL is this folio.
            if (imprimirNotasVenta)
            {
                switch (strTipoDocto)
                {
                    case "1":
                        if (CambiarFacturaGlobal)
                        {
                            break;
                        }
                        strNotasVenta = "SELECT FOL_GRL AS FOLIO_NV, ROUND(TOT_DOC,2) AS TOT_DOC, ROUND(SUB_DOC+IMPTO_INT,2) AS SUB_DOC, ROUND(IVA_DOC,2) AS IVA_DOC FROM tblGralVentas INNER JOIN tblNotasPorFactura ON tblGralVentas.REF_DOC = tblNotasPorFactura.FOLIO_NV WHERE tblNotasPorFactura.FOLIO_FACT = ?;";
                        DataTable dtGrlVentas = Repository.FillRecordSet(strNotasVenta, PSDataSources.ConexionGlobal, strFacturaFolio);
                        foreach (DataRow notaVta in dtGrlVentas.Rows)
                        {
                            strListaNotasdeVenta.Add((notaVta["FOLIO_NV"].ToString() + "($" + notaVta["TOT_DOC"].ToString() + " $" + notaVta["SUB_DOC"].ToString() + " $" + notaVta["IVA_DOC"].ToString() + ")"));
                        }
                        break;
                    default:
                        strNotasVenta = "SELECT DISTINCT tblRenCargosAbonos.FOL_REF AS FOLIO_NV\r\n" +
                            "                                FROM tblEncCargosAbonos JOIN tblRenCargosAbonos ON tblEncCargosAbonos.FOL_DOC = tblRenCargosAbonos.FOL_DOC \r\n" +
                            "                                WHERE tblEncCargosAbonos.FOL_GRL = ?";
                        DataTable dtSinGrlVentas = Repository.FillRecordSet(strNotasVenta, PSDataSources.ConexionGlobal, strFacturaFolio);
                        foreach (DataRow notaVta in dtSinGrlVentas.Rows)
                        {
                            strListaNotasdeVenta.Add(notaVta["FOLIO_NV"].ToString());
                        }
                        break;
                }
            }
            oCFDi.NotaDeVentas = strListaNotasdeVenta;


            Cursor.Current = Cursors.Default;
            #region Metodo de Pago
            // Final override: whatever payment form was chosen earlier, a PPD method always sends
            // "99".
            if (oCFDi.MetodoPago.Equals(c_MetodoPago.PPD)) oCFDi.FormaPago = "99";



            // Types T and P drop conditions, taxes, payment form and method; N drops conditions
            // and taxes. This runs after the total was computed, so TotalFacturar keeps its value.
            switch (oCFDi.TipoDeComprobante)
            {
                case "T":
                case "P":
                    oCFDi.CondicionesDePago = null;
                    oCFDi.Impuestos = null;
                    oCFDi.FormaPago = null;
                    oCFDi.MetodoDePago = null;
                    break;
                case "N":
                    oCFDi.CondicionesDePago = null;
                    oCFDi.Impuestos = null;
                    break;
                default:
                    break;
            }
            #endregion


            return oCFDi;
        }

        #endregion "Pacific"
    }
}
