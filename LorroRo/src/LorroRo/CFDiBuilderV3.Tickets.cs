/*
 * Builds a CFDI version 3 request for one sales ticket and fills a CFDiRequestV3 with it. It reads
 * the ticket's header, lines, payments, customer, taxes, customs records, currency and place of
 * issue from database tables through Repository. Each ticket line becomes a concept whose amount,
 * discount and transferred taxes are worked out from stored values. Per-tax-code totals gather in
 * a dictionary, which later yields the document's transfer and local-tax summaries, and subtotal,
 * discount and taxes then give the final total. Credit sales return null instead of a request, and
 * ErrorCfdiException failures come back as the response with its error fields set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using LorroRo.Models;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using System.Data.OleDb;

namespace LorroRo
{
    public partial class CFDiBuilderV3 : CFDiBuilder, ICFDiBuilderV3
    {
        /// <summary>
        /// Returns null when the ticket has credit, a response with CodigoErrorMsj "1" when an
        /// ErrorCfdiException is raised, and otherwise the filled request. bDescuentoDesglosado
        /// shows line discounts as separate Descuento amounts and changes how unit values and tax
        /// bases are taken; desglosarIEPS only changes the unit value formula inside that
        /// breakdown. Only ErrorCfdiException is caught, so any other exception, such as reading
        /// Rows[0] of an empty table, reaches the caller.
        /// </summary>
        public CFDiRequestV3 GenerarTickets_PACIFIC(string strFolioTicket, bool bDescuentoDesglosado, bool desglosarIEPS)
        {
            DataTable dtVentasTickets;
            DataTable dtClientes;
            DataTable dtRenglonesTicket;
            DataTable dtStringTemplate;
            // Holds the transferred amount per tax code (COD_IMP), summed over all lines and
            // rounded to cents per line. It is the single source for the document-level tax
            // summary built after the loop.
            IDictionary<int, decimal> dctImpuestos = new Dictionary<int, decimal>();
            CFDiRequestV3 response = new CFDiRequestV3();
            ParametrosGenerales pargralEmp;
            // The folio is escaped once and this copy goes into every query; the raw
            // strFolioTicket is kept for the error message, the folio number and the series.
            string folioSql = EscaparValorSql(strFolioTicket);
            try
            {
                //*****FACTURA GENERAL
                string strQuery = "SELECT COD_CLI, TOT_DOC, SUB_DOC, DES_CLI, IMPORTE_CRED, FEC_VENC, FEC_REG, " +
                                  "HORA_REG, COD_EMPRESA, CREDITO, NOTA, " +
                                  "IMPTO_INT, 'P01' AS USO_CFDI, '' AS CONF_CFDI " +
                                  "FROM tblGralVentas WHERE REF_DOC = '" + folioSql + "'";
                // USO_CFDI and CONF_CFDI are constant columns in this query, so the receptor's use
                // is always P01 and the confirmation read later is empty.
                dtVentasTickets = Repository.FillRecordSet(strQuery);
                pargralEmp = Repository.GetEmpresaParametrosGenerales();
                if (dtVentasTickets.Rows.Count == 0)
                    throw new ErrorCfdiException("No hay registros en ticket: " + strFolioTicket);

                // The precomprobante type is fixed at "1" here, so the first condition of the
                // payment-form check below is always true.
                string strTipoPrecomprobante = "1";
                decimal totalx = 0;

                Cursor.Current = Cursors.WaitCursor;
                DefinirNumeroDelFolio(response, strTipoPrecomprobante, strFolioTicket, 0);
                DefinirPrecomprobante(response);
                DefinirTipoPrecomprobante(response, strTipoPrecomprobante);
                DefinirSerie(response, strFolioTicket, "");

                strQuery = "SELECT CREDITO FROM tblGralVentas WHERE REF_DOC = '" + folioSql + "';";
                DataTable dataTableCredito;
                dataTableCredito = Repository.FillRecordSet(strQuery);

                // A positive CREDITO marks a credit sale. No request is built and the caller gets
                // null rather than an error response, so callers must test for null. Rows[0]
                // relies on the header row having been found above.
                if (Convert.ToDecimal(dataTableCredito.Rows[0][0].ToString()) > 0)
                {
                    response = null;
                    return response;
                }

                // Payments are summed per SAT payment key and sorted largest first, so the key
                // that covered most of the ticket becomes FormaPago. Example: 300 in cash and 200
                // by card picks the cash key.
                strQuery = "(SELECT DISTINCT tblFormasPago.CLAVE_SAT, SUM(IMP_MBA) AS SUMATORIA " +
                    "FROM tblAuxCaja " +
                                "JOIN tblFormasPago ON tblFormasPago.COD_FRP = tblAuxCaja.COD_FRP " +
                    "WHERE tblAuxCaja.REF_DOC = '" + folioSql + "' GROUP BY tblFormasPago.CLAVE_SAT ORDER BY SUMATORIA DESC) ";
                dtStringTemplate = Repository.FillRecordSet(strQuery);
                response.FormaPago = String.Empty;
                // When no payments are found, FormaPago stays empty and the check below turns it
                // into "99". A payment key that reads as blank is handled the same way.
                if (strTipoPrecomprobante.Equals("1")
                    && dtStringTemplate.Rows.Count.Equals(0))
                {
                    strQuery = "SELECT '01' AS CLAVE_SAT";
                    dtStringTemplate = Repository.FillRecordSet(strQuery);
                }
                else if (dtStringTemplate.Rows.Count > 0)
                    response.FormaPago = dtStringTemplate.Rows[0]["CLAVE_SAT"].ToString();
                if (response.FormaPago.Trim().Equals(String.Empty))
                    response.FormaPago = "99";

                string strCondicionesDePago = "";
                // CondicionesDePago starts as "A 0 DIAS" and is cleared at the end for types T, P
                // and N.
                response.CondicionesDePago = "A 0 DIAS";

                // descuento collects the rounded line discounts. It is attached to the response
                // only when the breakdown is on and the sum is positive, and its total is
                // subtracted when TotalFacturar is recomputed.
                Descuento descuento = new Descuento();
                descuento.TotalDescuento = 0;
                descuento.MotivoDescuento = "DESCUENTO";

                // This stored ticket total is provisional; TotalFacturar is recomputed from
                // subtotal, discount and taxes near the end.
                response.TotalFacturar = Convert.ToDecimal(dtVentasTickets.Rows[0]["TOT_DOC"].ToString());
                string strQueryClientesTam = String.Empty;
                string strQueryClientesRFC = String.Empty;
                decimal decTotFac = 0;
                string claveConfirmacion = "";

                string strErrorMsg = "No se pudo enviar ticket."; //INICIA FACTURA
                short facturaDescripcionUnidad = pargralEmp.FacturaDescripcionUnidad;

                strQueryClientesTam = "SELECT tblCatClientes.RFC_CLI FROM tblCatClientes WHERE COD_CLI = '" +
                                      EscaparValorSql(dtVentasTickets.Rows[0]["COD_CLI"].ToString()) + "'";
                dtClientes = Repository.FillRecordSet(strQueryClientesTam);
                // Spaces, hyphens and underscores are stripped from the RFC, so "ABC-010101 X_Y1"
                // gives "ABC010101XY1".
                strQueryClientesRFC = dtClientes.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "").Replace("_", "");
                strQueryClientesTam = "SELECT COUNT(*) AS Contador FROM " +
                                      "tblRenVentas WHERE REF_DOC ='" + folioSql + "'";
                int contadorRenglones = Repository.ExecuteScalar<int>(strQueryClientesTam);

                // The left joins keep ticket lines whose article or unit is missing from the
                // catalogs; such lines come back with empty COD1_ART_CAT or COD_UND_CAT and are
                // rejected in the loop. IMPINT_REN is selected as the literal 0, so the amounts
                // subtracted through it are 0. The article's CFDI key is aliased CVEART_CFDI so it
                // can be read apart from the unit's CVE_CFDI.
                dtRenglonesTicket = Repository.FillRecordSet("SELECT 0 AS IMPINT_REN,tblCatArticulos.COD1_ART AS COD1_ART_CAT,tblCatUnidades.COD_UND AS COD_UND_CAT,tblCatArticulos.CVE_CFDI AS CVEART_CFDI, tblRenVentas.* ," +
                                                        "tblCatArticulos.DES1_ART AS DES1_ART, tblCatArticulos.UND_CFDI, tblCatUnidades.DES_UND, tblCatUnidades.CVE_CFDI " +
                                                        "FROM (tblRenVentas LEFT JOIN tblCatArticulos ON tblRenVentas.COD1_ART = tblCatArticulos.COD1_ART) " +
                                                        "LEFT JOIN tblCatUnidades ON tblRenVentas.COD_UND = tblCatUnidades.COD_UND WHERE REF_DOC=" + "'" + folioSql + "'");

                // Customs records are fetched once for the whole ticket and then filtered per line
                // in memory by article and line number.
                string queryAduanas = $"SELECT * FROM tblPedimentosVtas WHERE folio = '{folioSql}' AND TIPO = 'NVEN'";
                DataTable dataTableAduanas = Repository.FillRecordSet(queryAduanas);
                List<ConceptoV33> lstConceptosCap = new List<ConceptoV33>();
                if (dtRenglonesTicket.Rows.Count > 0)
                {
                    foreach (DataRow row in dtRenglonesTicket.Rows) //CONCEPTOS
                    {
                        GC.GetTotalMemory(true);
                        // A line without a catalog article or unit aborts the whole request with
                        // the generic send error, because its product and unit keys could not be
                        // filled.
                        if (row["COD1_ART_CAT"].ToString() == "" || row["COD_UND_CAT"].ToString() == "")
                        {
                            throw new ErrorCfdiException(strErrorMsg);
                        }

                        claveConfirmacion = row["UND_CFDI"].ToString();
                        ConceptoV33 conceptoTicket = new ConceptoV33();
                        decimal decDescuentoConcepto = 0;
                        decimal impuestoIetu = 0;
                        decimal desct = 0;

                        //AQUI VALIDAR TIPO DE IMPUESTO 
                        int cod_imp1 = Convert.ToInt32(row["COD1_IMP"].ToString());
                        int cod_imp2 = Convert.ToInt32(row["COD2_IMP"].ToString());

                        DataTable dataTableIntegraImp1 = Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + cod_imp1);
                        DataTable dataTableIntegraImp2 = Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + cod_imp2);

                        // Both tax codes must exist in tblImpuestos. This check also guarantees
                        // that the later Rows[0] reads for the same codes find a row.
                        if (dataTableIntegraImp1.Rows.Count == 0 || dataTableIntegraImp2.Rows.Count == 0)
                        {
                            throw new ErrorCfdiException(strErrorMsg);
                        }
                        // With the discount breakdown, and for types other than T and P, the unit
                        // value is the price before discount and Importe is the undiscounted
                        // amount, so the discount can be shown apart.
                        if (!(response.TipoDeComprobante == "T" || response.TipoDeComprobante == "P") && bDescuentoDesglosado)
                        {
                            // Without desglosarIEPS the unit value is IMP_SINDESC divided by the
                            // quantity: 200 over 4 gives 50. With it, the discounted PCIO_VEN is
                            // grossed back up: 90 at DCTO_GRAL 10 gives 90 / 90 × 100 = 100. A
                            // CAN_ART of 0 or a DCTO_GRAL of 100 makes the divisor zero and
                            // throws.
                            if (!desglosarIEPS)
                                decDescuentoConcepto = Convert.ToDecimal(row["IMP_SINDESC"]) / Convert.ToDecimal(row["CAN_ART"].ToString());
                            else
                                decDescuentoConcepto = (Convert.ToDecimal(row["PCIO_VEN"])) / (100 - Convert.ToDecimal(row["DCTO_GRAL"])) * 100;

                            // impuestoIetu takes IMPINT_REN only when both taxes have INTEGRA_IMP
                            // "0". In either case it reduces the amount the discount percent
                            // applies to.
                            if (dataTableIntegraImp1.Rows[0][0].ToString() != "0" || dataTableIntegraImp2.Rows[0][0].ToString() != "0") { }
                            else
                            {
                                impuestoIetu = Convert.ToDecimal(row["IMPINT_REN"]);
                            }
                            // desct is the line discount in money, rounded to cents: IMP_SINDESC
                            // 200 with DCTO_GRAL 10 gives 20.00.
                            desct = Math.Round(((Convert.ToDecimal(row["IMP_SINDESC"]) - impuestoIetu) * (Convert.ToDecimal(row["DCTO_GRAL"]) / 100)), 2);
                            conceptoTicket.Importe = Convert.ToDecimal(row["IMP_SINDESC"]);
                        }
                        else
                        {
                            // Without the breakdown the unit value is the sale price itself, and
                            // Importe is price × quantity rounded to cents, worked in double:
                            // 12.50 × 3 gives 37.50.
                            decDescuentoConcepto = Convert.ToDecimal(row["PCIO_VEN"]);

                            if (dataTableIntegraImp1.Rows[0][0].ToString() != "0" || dataTableIntegraImp2.Rows[0][0].ToString() != "0") { }
                            else
                            {
                                impuestoIetu = Convert.ToDecimal(row["IMPINT_REN"]);
                            }
                            desct = Math.Round(((Convert.ToDecimal(row["IMP_SINDESC"]) - impuestoIetu) * (Convert.ToDecimal(row["DCTO_GRAL"]) / 100)), 2);
                            conceptoTicket.Importe = (decimal)Math.Round((double)decDescuentoConcepto * Convert.ToDouble(row["CAN_ART"]), 2);
                        }

                        // A zero unit value is replaced by 0.000001 so the concept never carries a
                        // zero ValorUnitario. The zero-amount rule further down then works from
                        // this tiny value.
                        if (decDescuentoConcepto == 0)
                            decDescuentoConcepto = 0.000001M;
                        conceptoTicket.ValorUnitario = decDescuentoConcepto;
                        // Returned units come off the amount at the unit value: 5 units of 10 with
                        // 2 returned turn an Importe of 50 into 30.
                        if (Convert.ToDecimal(row["CAN_DEV"]) > 0)
                        {
                            conceptoTicket.Importe -= Math.Round(decDescuentoConcepto * Convert.ToDecimal(row["CAN_DEV"]), 2);
                        }

                            totalx += Math.Round(conceptoTicket.Importe, 2);

                        // A zero amount is replaced by unit value × the quantity kept after
                        // returns. Example: 0.000001 × 5 = 0.000005.
                        if (conceptoTicket.Importe == 0)
                        {
                            totalx += decDescuentoConcepto * (Convert.ToDecimal(row["CAN_ART"]) - Convert.ToDecimal(row["CAN_DEV"]));
                            conceptoTicket.Importe = decDescuentoConcepto * (Convert.ToDecimal(row["CAN_ART"]) - Convert.ToDecimal(row["CAN_DEV"]));
                        }

                        // A free-text description saved for this ticket line overrides the catalog
                        // one, but only when exactly one row matches the folio, the article and
                        // the movement number.
                        strQuery = "SELECT DESC_ART FROM tblNVDescripciones WHERE FOLIO_NV = '" + folioSql + "' AND COD_ART = '" + EscaparValorSql(row["COD1_ART"].ToString()) + "' AND NUM_MOV = " + row["NUM_MOV"].ToString();
                        DataTable dtDescripcionesNV = Repository.FillRecordSet(strQuery);
                        if (dtDescripcionesNV.Rows.Count.Equals(1))
                            conceptoTicket.Descripcion = dtDescripcionesNV.Rows[0]["DESC_ART"].ToString();
                        else
                        {
                            conceptoTicket.Descripcion = row["DES1_ART"].ToString();
                            if (row["NUM_LOT"].ToString() != string.Empty)
                                conceptoTicket.Descripcion += " -- No. Lote: " + row["NUM_LOT"].ToString();
                            // The expiry date is appended only when it is later than 1800-01-01.
                            // The month is printed as its short name in the current culture.
                            if (row["FEC_CAD"].ToString() != string.Empty && Convert.ToDateTime(row["FEC_CAD"]) > Convert.ToDateTime("1800-01-01"))
                                conceptoTicket.Descripcion += " -- Fecha de caducidad: " + string.Format("{0:dd/MMM/yyyy}", row["FEC_CAD"]);
                        }
                        // ClaveProdServ comes from the article catalog and ClaveDeUnidad from the
                        // unit catalog.
                        conceptoTicket.ClaveProdServ = row["CVEART_CFDI"].ToString();
                        conceptoTicket.ClaveDeUnidad = row["CVE_CFDI"].ToString();
                        // With FacturaDescripcionUnidad equal to 1, the unit is its description
                        // cut to 20 characters; otherwise it is the unit code.
                        if (facturaDescripcionUnidad == 1)
                            conceptoTicket.Unidad = row["DES_UND"].ToString().Length > 20 ? row["DES_UND"].ToString().Substring(0, 20) : row["DES_UND"].ToString();
                        else
                            conceptoTicket.Unidad = row["COD_UND"].ToString();

                        // A unit equivalence other than 1 is appended in parentheses, as in "
                        // (12)". Math.Round on a decimal rounds halves to even, so 2.5 shows as 2.
                        if (Convert.ToDecimal(row["EQV_UND"]) != 1)
                            conceptoTicket.Unidad += " (" + Math.Round(Convert.ToDecimal(row["EQV_UND"])) + ")";
                        // Cantidad is the quantity kept after returns, and the tax prorating below
                        // multiplies by it.
                        conceptoTicket.Cantidad = Convert.ToDecimal(row["CAN_ART"].ToString());

                        if (Convert.ToDecimal(row["CAN_DEV"]) > 0)
                        {
                            conceptoTicket.Cantidad -= Convert.ToDecimal(row["CAN_DEV"]);
                        }

                        strQuery = "SELECT COD_BARRAS FROM tblUndCosPreArt WHERE COD1_ART = '" + EscaparValorSql(row["COD1_ART"].ToString()) +
                                   "' AND COD_UND = '" + EscaparValorSql(row["COD_UND"].ToString()) + "'";
                        DataTable dtCodBarras = Repository.FillRecordSet(strQuery);
                        // Clave is the barcode for this article and unit. It falls back to
                        // COD1_ART only when there is no row or the barcode is an empty string.
                        conceptoTicket.Clave = dtCodBarras.Rows.Count.Equals(0) || dtCodBarras.Rows[0][0].Equals(string.Empty) ?
                            row["COD1_ART"].ToString() : dtCodBarras.Rows[0]["COD_BARRAS"].ToString();
                        // This is the unit value minus desct per unit, with tax 1's percent added
                        // on top. Example: 100 with desct 0 and IMP1_ART 16 gives 116.
                        decimal desctUnitario = Convert.ToDecimal(row["CAN_ART"]) != 0 ? desct / Convert.ToDecimal(row["CAN_ART"]) : desct;
                        // desctUnitario spreads desct over CAN_ART, not over the kept quantity.
                        // With desct 20 over 4 units it is 5, so a unit value of 100 at IMP1_ART
                        // 16 gives 95 × 1.16 = 110.20.
                        conceptoTicket.ValorUnitarioConImpuesto =
                            conceptoTicket.ValorUnitario - desctUnitario + (conceptoTicket.ValorUnitario - desctUnitario) * (Convert.ToDecimal(row["IMP1_ART"]) / 100);
                        decimal decDescuentoConceptoLocal = desct;

                        // Only with the breakdown does the discount become the concept's Descuento
                        // and count in the document discount. Without it, desct only affects
                        // ValorUnitarioConImpuesto.
                        if (bDescuentoDesglosado && decDescuentoConceptoLocal > 0)
                        {
                            conceptoTicket.Descuento += decDescuentoConceptoLocal;
                            descuento.TotalDescuento += conceptoTicket.Descuento;
                        }

                        // decTotFac becomes SubTotal. It sums the line amounts and, further down,
                        // the second tax of lines where that tax is integrated.
                        decTotFac += conceptoTicket.Importe; //SUMA PARA EL TOTAL DE LA FACTURA
                        
                        // localRepo is used only for EsImpuestoIntegrado. A positive result keeps
                        // that tax off the concept, while its amount still goes into dctImpuestos.
                        Repository localRepo = new Repository(_connectionStringDSN, _connectionStringAsistencia);
                        List < ImpuestoConcepto> lstImpuestosConcepto = new List<ImpuestoConcepto>();
                        int cod_imp1_int = Convert.ToInt32(row["COD1_IMP"].ToString());
                        DataTable impuesto = Repository.FillRecordSet("SELECT CLAVE_CFDI, EN_IMPORTE, TIPO_IMP FROM tblImpuestos WHERE COD_IMP = " + row["COD1_IMP"].ToString());
                        // Codes with TIPO_IMP "3" add nothing to the line's tax list; their amount
                        // goes to the summary, for the local-tax complement.
                        if (impuesto.Rows[0]["TIPO_IMP"].ToString() != "3")
                        { // 03 = IEPS
                            ImpuestoConcepto impuestoConcepto = new ImpuestoConcepto();
                            // With the breakdown, the base is the undiscounted amount minus the
                            // line discount. Without it, the base is Importe, which already
                            // reflects the price and any returns.
                            if (bDescuentoDesglosado)
                                impuestoConcepto.Base = Convert.ToDecimal(row["IMP_SINDESC"]) - conceptoTicket.Descuento - Convert.ToDecimal(row["IMPINT_REN"]);
                            else
                                impuestoConcepto.Base = conceptoTicket.Importe - Convert.ToDecimal(row["IMPINT_REN"]);
                            // The breakdown base still covers the whole sold quantity, so returns
                            // prorate it: a base of 90 with 5 sold and 3 kept becomes 54.
                            if (bDescuentoDesglosado && Convert.ToDecimal(row["CAN_DEV"]) > 0)
                                impuestoConcepto.Base = impuestoConcepto.Base * conceptoTicket.Cantidad / Convert.ToDecimal(row["CAN_ART"]);

                            if (Math.Round(conceptoTicket.Importe, 2).Equals(0)) //Ajuste para mostrar la base correcta para prod y servicios
                                impuestoConcepto.Base = conceptoTicket.ValorUnitario;

                            // The base is rounded to six decimals after every adjustment,
                            // including the zero-amount case that uses ValorUnitario.
                            impuestoConcepto.Base = Math.Round(impuestoConcepto.Base,6);
                            impuestoConcepto.ClaveImpuesto = impuesto.Rows[0]["CLAVE_CFDI"].ToString();
                            impuestoConcepto.Tipo = TipoImpuestos.Traslado;

                            // EN_IMPORTE maps "0" to Tasa, "1" to Cuota and "9" to an empty
                            // factor; any other value leaves TipoFactor unset.
                            switch (impuesto.Rows[0]["EN_IMPORTE"].ToString())
                            {
                                case "0":
                                    impuestoConcepto.TipoFactor = "Tasa";
                                    break;
                                case "1":
                                    impuestoConcepto.TipoFactor = "Cuota";
                                    break;
                                case "9":
                                    impuestoConcepto.TipoFactor = string.Empty;
                                    break;
                            }

                            // The rate is the percent over 100, so 16 gives 0.16. The amount is
                            // the stored IMP1_REG, not recomputed from base and rate.
                            impuestoConcepto.Tasa = Convert.ToDecimal(row["IMP1_ART"]) / 100;
                            impuestoConcepto.Importe = Math.Round(Convert.ToDecimal(row["IMP1_REG"]), 2);

                            // Returns prorate the tax the same way as the base: 48.00 with 5 sold
                            // and 3 kept gives 28.80.
                            if (Convert.ToDecimal(row["CAN_DEV"]) > 0)
                                impuestoConcepto.Importe = Math.Round(conceptoTicket.Cantidad * (impuestoConcepto.Importe / Convert.ToDecimal(row["CAN_ART"])), 2);

                            // Each code's amount is added to dctImpuestos whether or not the tax
                            // is integrated. The summary later skips codes whose INTEGRA_IMP is 1
                            // or -1.
                            if (!dctImpuestos.ContainsKey(cod_imp1_int))
                                dctImpuestos.Add(cod_imp1_int, Math.Round(impuestoConcepto.Importe, 2));
                            else
                                dctImpuestos[cod_imp1_int] += Math.Round(impuestoConcepto.Importe, 2);

                            if (!(localRepo.EsImpuestoIntegrado(cod_imp1_int) > 0))
                                lstImpuestosConcepto.Add(impuestoConcepto);
                        }
                        else if (!dctImpuestos.ContainsKey(cod_imp1_int))
                            dctImpuestos.Add(cod_imp1_int, Math.Round(Convert.ToDecimal(row["IMP1_REG"]), 2));
                        else
                            dctImpuestos[cod_imp1_int] += Math.Round(Convert.ToDecimal(row["IMP1_REG"]), 2);

                        // Both branches below set the flag the same way, so only IMP2_ART > 0
                        // decides whether the second tax is processed.
                        bool impuesto2EstaOcupado = false;
                        int cod_imp2_local = Convert.ToInt32(row["COD2_IMP"].ToString());
                        if (!dctImpuestos.ContainsKey(cod_imp2_local))
                        {
                            if (Convert.ToDecimal(row["IMP2_ART"]) > 0)
                            {
                                impuesto2EstaOcupado = true;
                            }
                        }
                        else
                        {
                            if (Convert.ToDecimal(row["IMP2_ART"]) > 0)
                            {
                                impuesto2EstaOcupado = true;
                            }
                        }

                        if (impuesto2EstaOcupado)
                        {
                            // The first tax's lookup table is cleared and refilled with the second
                            // tax's row. Rows[0] again relies on the INTEGRA_IMP existence check
                            // at the top of the loop.
                            impuesto.Clear();
                            impuesto = Repository.FillRecordSet("SELECT CLAVE_CFDI, EN_IMPORTE, TIPO_IMP FROM tblImpuestos WHERE COD_IMP = " + row["COD2_IMP"].ToString());
                            if (impuesto.Rows[0]["TIPO_IMP"].ToString() != "3")
                            { // 03 = IEPS
                                ImpuestoConcepto impuestoConcepto = new ImpuestoConcepto();
                                // The second tax's base is always IMP_SINDESC minus the line
                                // discount, whatever bDescuentoDesglosado is. Without the
                                // breakdown Descuento stays 0, so the base is IMP_SINDESC. With
                                // returns it is prorated to the quantity kept, as the tax is.
                                impuestoConcepto.Base = Convert.ToDecimal(row["IMP_SINDESC"]) - conceptoTicket.Descuento;
                                if (Convert.ToDecimal(row["CAN_DEV"]) > 0)
                                    impuestoConcepto.Base = impuestoConcepto.Base * conceptoTicket.Cantidad / Convert.ToDecimal(row["CAN_ART"]);

                                if (Math.Round(conceptoTicket.Importe, 2).Equals(0)) //Ajuste para mostrar la base correcta para prod y servicios
                                    impuestoConcepto.Base = conceptoTicket.ValorUnitario;

                                impuestoConcepto.Base = Math.Round(impuestoConcepto.Base, 6);
                                impuestoConcepto.ClaveImpuesto = impuesto.Rows[0]["CLAVE_CFDI"].ToString();
                                impuestoConcepto.Tipo = TipoImpuestos.Traslado;

                                switch (impuesto.Rows[0]["EN_IMPORTE"].ToString())
                                {
                                    case "0":
                                        impuestoConcepto.TipoFactor = "Tasa";
                                        break;
                                    case "1":
                                        impuestoConcepto.TipoFactor = "Cuota";
                                        break;
                                    case "9":
                                        impuestoConcepto.TipoFactor = string.Empty;
                                        break;
                                }

                                // The rate and amount come from IMP2_ART and IMP2_REG, with the
                                // same return proration as the first tax.
                                impuestoConcepto.Tasa = Convert.ToDecimal(row["IMP2_ART"]) / 100;
                                impuestoConcepto.Importe = Math.Round(Convert.ToDecimal(row["IMP2_REG"]), 2);

                                if (Convert.ToDecimal(row["CAN_DEV"]) > 0)
                                    impuestoConcepto.Importe = Math.Round(conceptoTicket.Cantidad * (impuestoConcepto.Importe / Convert.ToDecimal(row["CAN_ART"])), 2);

                                if (!dctImpuestos.ContainsKey(cod_imp2_local))
                                {
                                    dctImpuestos.Add(cod_imp2_local, Math.Round(impuestoConcepto.Importe, 2));
                                }
                                else
                                    dctImpuestos[cod_imp2_local] += Math.Round(impuestoConcepto.Importe, 2);


                                // Unlike the first tax, an integrated second tax is added to
                                // decTotFac, so it raises the subtotal instead of appearing on the
                                // concept.
                                if (!(localRepo.EsImpuestoIntegrado(cod_imp2_local) > 0))
                                    lstImpuestosConcepto.Add(impuestoConcepto);
                                else
                                    decTotFac += impuestoConcepto.Importe;
                                }
                            else if (!dctImpuestos.ContainsKey(cod_imp2_local))
                                dctImpuestos.Add(cod_imp2_local, Math.Round(Convert.ToDecimal(row["IMP2_REG"]), 2));
                            else
                                dctImpuestos[cod_imp2_local] += Math.Round(Convert.ToDecimal(row["IMP2_REG"]), 2);
                            }

                        // The concept gets a tax list only when at least one tax that is neither
                        // integrated nor of TIPO_IMP "3" was added.
                        if (lstImpuestosConcepto.Count() > 0)
                            conceptoTicket.Impuestos = lstImpuestosConcepto;

                        // Customs records match on the article code and on NUM_MOV equal to this
                        // line's NUM_REN. NUM_MOV is read as Int16, so the column must have that
                        // type.
                        var aduanas = dataTableAduanas.AsEnumerable().Where(aduana => aduana.Field<string>("COD1_ART") == row["COD1_ART"].ToString() && aduana.Field<Int16>("NUM_MOV") == Convert.ToInt32(row["NUM_REN"].ToString()));
                        List<InformacionAduanal> lstInformacionAduanal = new List<InformacionAduanal>();
                        if (aduanas.Any())
                        {
                            DataTable dtInfAduanal = aduanas.CopyToDataTable();
                            foreach (DataRow aduana in dtInfAduanal.Rows)
                            {
                                InformacionAduanal informacionAduanal = new InformacionAduanal();
                                informacionAduanal.NumeroPedimento = aduana["PEDIMENTO"].ToString();
                                lstInformacionAduanal.Add(informacionAduanal);
                            }
                        }
                        // InformacionDeAduana is always set, as an empty list when no record
                        // matches.
                        conceptoTicket.InformacionDeAduana = lstInformacionAduanal;

                        lstConceptosCap.Add(conceptoTicket);
                    }
                    response.Conceptos = lstConceptosCap;
                }
                else
                {
                    // A ticket header with no lines fails with the generic send error.
                    throw new ErrorCfdiException(strErrorMsg);
                }

                // The document discount is rounded to cents and attached only with the breakdown;
                // otherwise InformacionDeDescuento is null.
                if (descuento.TotalDescuento > 0 && bDescuentoDesglosado)
                {
                    descuento.TotalDescuento = Math.Round(descuento.TotalDescuento, 2);
                    response.InformacionDeDescuento = descuento;
                }

                else
                    response.InformacionDeDescuento = null;

                // SubTotal is decTotFac in both branches.
                if (bDescuentoDesglosado)
                {
                    response.SubTotal = decTotFac;
                }
                else
                {
                    response.SubTotal = decTotFac;
                }

                strCondicionesDePago = "";


                // The issuer is obtained through CacheFacturacion from the connection string, a
                // provider name chosen by connection type (OleDb, otherwise Odbc) and the ticket's
                // company code.
                response.Emisor = CacheFacturacion.ObtenerEmisor(Repository.ConnectionString,
                                                                 Repository.Provider.CreateConnection() is OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc",
                                                                 dtVentasTickets.Rows[0]["COD_EMPRESA"].ToString());

                //INICIO DE RECEPTOR

                string strQueryClientesRFCDomicilio = String.Empty;
                // The inner joins require the client to have a city, a state and a country.
                // Without them no row comes back, and the Rows[0] reads below throw.
                strQueryClientesRFCDomicilio = "SELECT tblCatClientes.NOM_CLI, tblCatClientes.RFC_CLI, tblCatClientes.CALL_NUM, tblCatClientes.COP_CLI, tblCatClientes.COL_CLI, tblCiudad.DES_CID, tblCiudad.MUN_CID, tblEstado.DES_EST, tblPais.DES_PAIS, tblCatClientes.NUM_EXT, tblCatClientes.NUM_INT, tblPais.NOM_PAIS, tblCatClientes.RIF_CFDI FROM tblCatClientes" +
                            @"
                        INNER JOIN tblCiudad on tblCatClientes.COD_CID = tblCiudad.COD_CID
                        INNER JOIN tblEstado  on tblCatClientes.COD_EST = tblEstado.COD_EST
                        INNER JOIN tblPais on tblCatClientes.COD_PAIS = tblPais.COD_PAIS
                         WHERE COD_CLI = '" + EscaparValorSql(dtVentasTickets.Rows[0]["COD_CLI"].ToString()) + "'";

                dtClientes = Repository.FillRecordSet(strQueryClientesRFCDomicilio);

                ReceptorV3 receptor = new ReceptorV3();

                receptor.RazonSocial = dtClientes.Rows[0]["NOM_CLI"].ToString();
                receptor.RFC = dtClientes.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "").Replace("_", "");
                receptor.Email = string.Empty;
                // Clients whose NOM_PAIS is not "MEX" also get a residence country and a foreign
                // tax id taken from RIF_CFDI.
                if (!dtClientes.Rows[0]["NOM_PAIS"].ToString().Equals("MEX"))
                {
                    receptor.PaisResidencia = dtClientes.Rows[0]["NOM_PAIS"].ToString();
                    receptor.ClaveTributariaExterior = dtClientes.Rows[0]["RIF_CFDI"].ToString();
                }
                receptor.UsoCFDi = dtVentasTickets.Rows[0]["USO_CFDI"].ToString();

                LansaNix.Framework.CFDi.Business.Entity.Contract.DomicilioFiscal domicilio = new LansaNix.Framework.CFDi.Business.Entity.Contract.DomicilioFiscal();
                domicilio.Calle = dtClientes.Rows[0]["CALL_NUM"].ToString();
                // An empty postal code or interior number becomes null rather than an empty
                // string.
                domicilio.CodigoPostal = string.IsNullOrEmpty(dtClientes.Rows[0]["COP_CLI"].ToString()) ? null : dtClientes.Rows[0]["COP_CLI"].ToString();
                domicilio.Colonia = dtClientes.Rows[0]["COL_CLI"].ToString();
                domicilio.Ciudad = dtClientes.Rows[0]["DES_CID"].ToString();
                // When the municipality is empty, the locality falls back to the city name.
                domicilio.Localidad = string.IsNullOrEmpty(dtClientes.Rows[0]["MUN_CID"].ToString()) ? dtClientes.Rows[0]["DES_CID"].ToString() : dtClientes.Rows[0]["MUN_CID"].ToString();
                domicilio.EntidadFederativa = dtClientes.Rows[0]["DES_EST"].ToString();
                domicilio.Pais = dtClientes.Rows[0]["DES_PAIS"].ToString();
                domicilio.NumeroExterior = dtClientes.Rows[0]["NUM_EXT"].ToString();
                domicilio.NumeroInterior = string.IsNullOrEmpty(dtClientes.Rows[0]["NUM_INT"].ToString()) ? null : dtClientes.Rows[0]["NUM_INT"].ToString();
                receptor.Domicilio = domicilio;


                response.Receptor = receptor;
                //FINALIZA RECEPTOR

                //INICIO DE IMPUESTOS
                ComprobanteImpuestos impuestos = new ComprobanteImpuestos();

                List<ComprobanteImpuestosTraslado> lstTraslados = new List<ComprobanteImpuestosTraslado>();
                List<ComprobanteImpuestosRetencion> lstRetenciones = new List<ComprobanteImpuestosRetencion>();
                List<ComprobanteImpuestosTraslado> lstTrasladosTotal = new List<ComprobanteImpuestosTraslado>();
                List<ComprobanteImpuestosRetencion> lstRetencionesTotal = new List<ComprobanteImpuestosRetencion>();
                ImpuestosLocales impuestosLocalesTotal = null;
                List<ImpuestosLocalesTrasladosLocales> lstTrasladosLocales = new List<ImpuestosLocalesTrasladosLocales>();
                List<ImpuestosLocalesRetencionesLocales> lstRetencionesLocales = new List<ImpuestosLocalesRetencionesLocales>();

                // Each tax code gathered from the lines becomes at most one summary entry. Local
                // taxes go to the local-tax list, exempt or integrated taxes are skipped, and the
                // rest become federal transfers.
                foreach (KeyValuePair<int, decimal> entry in dctImpuestos)
                {
                    // The join on tblTipoImpuesto requires a tax type row; without it Rows[0]
                    // throws.
                    DataTable impuesto = Repository.FillRecordSet("SELECT DES_TIPO, POR_IMP, INTEGRA_IMP, TIPO_IMP, DES_IMP, EN_IMPORTE, tblImpuestos.CLAVE_CFDI FROM tblImpuestos " +
                                                             "JOIN tblTipoImpuesto ON tblImpuestos.TIPO_IMP = tblTipoImpuesto.COD_TIPO WHERE COD_IMP = " + entry.Key);

                    if (impuesto.Rows[0]["TIPO_IMP"].ToString() == "3")  //IMPUESTO LOCAL
                    {
                        if (impuestosLocalesTotal == null)
                            impuestosLocalesTotal = new ImpuestosLocales();

                        ImpuestosLocalesTrasladosLocales trasladoLocal = new ImpuestosLocalesTrasladosLocales();
                        trasladoLocal.Importe = entry.Value;
                        trasladoLocal.ImpLocTrasladado = impuesto.Rows[0]["DES_IMP"].ToString();
                        // The local rate is POR_IMP over 100 from the tax catalog, while the
                        // amount is the sum of the line amounts.
                        trasladoLocal.TasadeTraslado = Convert.ToDecimal(impuesto.Rows[0]["POR_IMP"].ToString()) / 100;
                        lstTrasladosLocales.Add(trasladoLocal);
                    }
                    else
                    {
                        // An INTEGRA_IMP of 1 or -1 marks an integrated tax, which is left out of
                        // the transfers just as exempt types are.
                        if (impuesto.Rows[0]["DES_TIPO"].ToString() != "EXENTO" && Math.Abs(Convert.ToInt32(impuesto.Rows[0]["INTEGRA_IMP"])) != 1)
                        {
                            ComprobanteImpuestosTraslado traslado = new ComprobanteImpuestosTraslado();
                            // CLAVE_CFDI must be a name of ComprobanteImpuestosTrasladoImpuesto.
                            // Otherwise Enum.Parse throws an ArgumentException, which this method
                            // does not catch.
                            traslado.Impuesto = (ComprobanteImpuestosTrasladoImpuesto)Enum.Parse(typeof(ComprobanteImpuestosTrasladoImpuesto), impuesto.Rows[0]["CLAVE_CFDI"].ToString());
                            switch (impuesto.Rows[0]["EN_IMPORTE"].ToString())
                            {
                                case "0":
                                    traslado.TipoFactor = "Tasa";
                                    break;
                                case "1":
                                    traslado.TipoFactor = "Cuota";
                                    break;
                                case "9":
                                    traslado.TipoFactor = string.Empty;
                                    break;
                            }

                            traslado.Tasa = Convert.ToDecimal(impuesto.Rows[0]["POR_IMP"]) / 100;
                            traslado.Importe = entry.Value;
                            lstTraslados.Add(traslado);
                        }
                    }
                }

                impuestos.Traslados = lstTrasladosTotal.ToArray();
                // Transfers with the same rate and tax are merged, so IVA 0.16 entries of 16 and 8
                // from two codes give one entry of 24. The first entry for a pair is copied only
                // when its amount is not negative.
                foreach (ComprobanteImpuestosTraslado traslado in lstTraslados)
                {
                    decimal decontieneTraslado = 0;

                    foreach (ComprobanteImpuestosTraslado trasladoTotal in lstTrasladosTotal)
                    {
                        if (trasladoTotal.Tasa.Equals(traslado.Tasa) && trasladoTotal.Impuesto.Equals(traslado.Impuesto))
                        {
                            trasladoTotal.Importe += traslado.Importe;
                            decontieneTraslado = 1;
                            break;
                        }
                    }

                    if (decontieneTraslado == 0 && traslado.Importe >= 0)
                    {
                        ComprobanteImpuestosTraslado nuevoTraslado = new ComprobanteImpuestosTraslado();

                        nuevoTraslado.Importe = traslado.Importe;
                        nuevoTraslado.TipoFactor = traslado.TipoFactor;
                        nuevoTraslado.Tasa = traslado.Tasa;
                        nuevoTraslado.Impuesto = traslado.Impuesto;
                        lstTrasladosTotal.Add(nuevoTraslado);
                    }

                }

                impuestos.Traslados = lstTrasladosTotal.ToArray();
                // The totals sum the unmerged entries, each rounded to cents. No retention is
                // built in this method, so the retained total is 0.
                impuestos.TotalImpuestosTrasladados = lstTraslados.Sum(P => Math.Round(P.Importe, 2));
                impuestos.TotalImpuestosTrasladadosSpecified = true;
                impuestos.TotalImpuestosRetenidos = lstRetenciones.Sum(P => Math.Round(P.Importe, 2));
                impuestos.TotalImpuestosRetenidosSpecified = true;
                lstRetencionesTotal = lstRetenciones;
                impuestos.Retenciones = lstRetencionesTotal.ToArray();

                // Empty transfer and retention arrays are replaced by null.
                if (impuestos.Traslados.Count().Equals(0))
                    impuestos.Traslados = null;
                if (impuestos.Retenciones.Count().Equals(0))
                    impuestos.Retenciones = null;


                response.Impuestos = impuestos;
                //FINALIZA IMPUESTOS


                Complemento complementos = new Complemento();
                // impuestosLocalesTotal is created together with the first local transfer, so it
                // exists whenever this branch runs. Local retentions are never added in this
                // method.
                if (lstTrasladosLocales.Count > 0 || lstRetencionesLocales.Count > 0)
                {
                    impuestosLocalesTotal.TotaldeTraslados = lstTrasladosLocales.Sum(P => P.Importe);
                    impuestosLocalesTotal.TotaldeRetenciones = lstRetencionesLocales.Sum(P => P.Importe);
                    impuestosLocalesTotal.TrasladosLocales = lstTrasladosLocales;
                    impuestosLocalesTotal.RetencionesLocales = lstRetencionesLocales;
                    complementos.Complementos.Add(impuestosLocalesTotal);
                    response.Complemento = complementos;
                }

                // TotalFacturar is SubTotal minus discount plus transfers minus retentions,
                // rounded, plus the rounded net local taxes: 100 − 10 + 14.40 gives 104.40. The
                // discount is nonzero only with the breakdown.
                response.TotalFacturar = Math.Round((response.SubTotal - descuento.TotalDescuento) +
                (response.Impuestos.TotalImpuestosTrasladados - response.Impuestos.TotalImpuestosRetenidos), 2) ;
                if (impuestosLocalesTotal != null)
                    response.TotalFacturar += Math.Round((impuestosLocalesTotal.TotaldeTraslados - impuestosLocalesTotal.TotaldeRetenciones),2);

                //INICIO DE MONEDA

                strQueryClientesTam = "SELECT DES_MON, TIP_CAM, ABREVIA FROM tblMonedas WHERE COD_MON = 1";
                // The currency comes from the row with COD_MON 1. The table's exchange rate is
                // passed to TomarTipoDeCambioDeArchivoIni, and its return value replaces it.
                DataTable dtMonedas = Repository.FillRecordSet(strQueryClientesTam);
                response.Moneda = dtMonedas.Rows[0]["DES_MON"].ToString();
                response.TipoDeCambio = Convert.ToDecimal(dtMonedas.Rows[0]["TIP_CAM"]);
                response.TipoDeCambio = TomarTipoDeCambioDeArchivoIni(response.TipoDeCambio);

                // Tickets are always issued as a single-payment (PUE) invoice.
                response.FormaDePagoFactura = "PAGO EN UNA SOLA EXHIBICIÓN.";
                response.MetodoPago = c_MetodoPago.PUE;
                response.MetodoDePago = c_MetodoPago.PUE.ToString();

                strQueryClientesTam = @"SELECT CP_EMP, DES_EXPED FROM tblEmpresa JOIN tblExpedicion ON tblEmpresa.EXPEDICION = tblExpedicion.COD_EXPED WHERE COD_EMPRESA = 1";
                DataTable dtExpedicion = Repository.FillRecordSet(strQueryClientesTam);
                // The place of issue is "No Identificado" when company 1 has no row or its CP_EMP
                // is an empty string; otherwise it uses the postal code and the issuing place's
                // description.
                response.LugarExpedicion = dtExpedicion.Rows.Count.Equals(0) || dtExpedicion.Rows[0][0].Equals(string.Empty) ? "No Identificado" : dtExpedicion.Rows[0]["CP_EMP"].ToString() ?? "";
                response.LugarDeExpedicion = dtExpedicion.Rows.Count.Equals(0) || dtExpedicion.Rows[0][0].Equals(string.Empty) ? "No Identificado" : dtExpedicion.Rows[0]["DES_EXPED"].ToString();

                if (!dtVentasTickets.Rows[0]["CONF_CFDI"].ToString().Trim().Equals(String.Empty))
                    response.Confirmacion = dtVentasTickets.Rows[0]["CONF_CFDI"].ToString();
                //FINALIZA MONEDA
                response.TipoMonedaAbrev = dtMonedas.Rows[0]["ABREVIA"].ToString();
                // For totals of 2 or more, the currency name is uppercased and "PESO MEXICANO"
                // becomes "PESOS MEXICANOS"; below 2 it keeps the table's text.
                if (response.TotalFacturar >= 2)
                    response.Moneda = response.Moneda.ToUpper().Replace("PESO MEXICANO", "PESOS MEXICANOS");
                response.NotaFactura = dtVentasTickets.Rows[0]["NOTA"].ToString();
                response.NotaDeVentas = new List<string>();

                Cursor.Current = Cursors.Default;

                // Types T and P drop the conditions, taxes, payment form and payment method; type
                // N drops the conditions and taxes. TotalFacturar was already computed with taxes
                // and is not changed here.
                switch (response.TipoDeComprobante)
                {
                    case "T":
                    case "P":
                        response.CondicionesDePago = null;
                        response.Impuestos = null;
                        response.FormaPago = null;
                        response.MetodoDePago = null;
                        break;
                    case "N":
                        response.CondicionesDePago = null;
                        response.Impuestos = null;
                        break;
                }

                // Complemento ends as a new Complemento instance on every successful return,
                // including when the local-tax complement was assigned above.
                response.Complemento = new Complemento();
            }
            catch (ErrorCfdiException ex)
            {
                // The partly filled response is returned with error code "1" and the exception
                // message, and fields set before the failure keep their values.
                response.CodigoErrorMsj = "1";
                response.ErrorMsj = ex.Message;
            }
            return response;
        }
    }
}
