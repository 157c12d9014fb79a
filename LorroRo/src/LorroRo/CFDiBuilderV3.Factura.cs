/*
 * Builds a CFDI 3.3 request from one folio in the local database: a sales invoice, a return, or a
 * charge or credit document, chosen by the document type code. The method reads the header row and
 * resolves payment form and terms. It turns each detail row into a concept with its transferred
 * and retained taxes, and sums tax amounts per tax code into a dictionary. That dictionary and the
 * concept list then feed the document tax section, the local-tax complement and the recomputed
 * total. Last, it fills issuer, receiver, currency, payment method, place of issue, related CFDIs
 * and sales notes, and clears fields that types T, P and N do not carry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LorroRo.Models;

namespace LorroRo
{
    /// <summary>
    /// Modificaciones versión 3.3
    /// </summary>
    public partial class CFDiBuilderV3 : CFDiBuilder, ICFDiBuilderV3
    {
        #region CFDI versión 3.3
        /// <summary>
        /// Genera los datos de la factura electrónica con la versión de comprobante 3.3
        /// </summary>
        private CFDiRequestV3 GeneraFactura_PACIFIC(string strFacturaFolio, string strTipoDocto, string strEmails, bool bRevisaFacturasPendientes, bool bDescuentoDesglosado, string formaPagoSAT, string cuentaPago, bool imprimirNotasVenta, bool integrarImptos = true, bool desglosarIEPS = false)
        {
            DataTable dtEncFacturasEnc, dt = null, dtRenFacturasRen, dtCliente, dtServ;
            decimal SubTotalCalculado = 0;
            // Maps each tax code to the sum of its per-line amounts, each rounded to two decimals.
            // Every concept loop adds to it. The header tax section later reads it, either to
            // build transfers directly or to replace amounts taken from the service header.
            var impuestosPorCalcular = new Dictionary<int, decimal>();
            bool boolEsServicio = false;
            string strConsulta = "";
            string strFolioSustituido = "";
            bool bOmitirNotasVenta = false;
            // Type "00" is handled as an invoice whose sales notes are left out. It becomes "01",
            // and the flag set here later skips the sales-note listing.
            if (strTipoDocto == "00")
            {
                strTipoDocto = "01";
                bOmitirNotasVenta = true;
            }

            // Single quotes are doubled so the folio can sit inside the quoted SQL literals used
            // throughout. A null folio becomes an empty string.
            string strFolioSql = (strFacturaFolio ?? string.Empty).Replace("'", "''");

            if (bDescuentoDesglosado)
            {
                // Counts lines that carry an integrated tax amount where both of the line's taxes
                // are flagged as integrating. If any such line exists, itemized discounts are
                // switched off for the whole document. COUNT always returns one row, so reading
                // Rows[0] below holds.
                var dtImpuestosIntegrados = Repository.FillRecordSet("SELECT COUNT(FR.ImpInt_Ren) AS CambiarSiMayorACero FROM tblfacturasren AS FR LEFT JOIN tblImpuestos AS I1 ON FR.Cod1_Imp = I1.Cod_Imp                           LEFT JOIN tblImpuestos AS I2 ON FR.Cod2_Imp = I2.Cod_Imp WHERE Folio_Fac = '" + strFolioSql + "' AND FR.ImpInt_Ren > 0 \t               AND (I1.Integra_Imp IS NOT NULL AND I2.Integra_Imp IS NOT NULL AND I1.Integra_Imp > 0 AND I2.Integra_Imp > 0);");
                if (Convert.ToInt32(dtImpuestosIntegrados.Rows[0]["CambiarSiMayorACero"]) > 0) bDescuentoDesglosado = false;
            }

            // Each branch aliases its columns to one shape (TOT_DOC, SUB_DOC, FEC_FAC, USO_CFDI
            // and so on), so later code reads the header the same way for every type. Returns and
            // charge/credit documents fill discount, credit, use and substitution with constants.
            switch (strTipoDocto)
            {
                case "01":
                    dtEncFacturasEnc = Repository.FillRecordSet("SELECT COD_CLI, TOT_DOC, SUB_DOC, DES_CLI, IMPORTE_CRED, FEC_VENC, FEC_FAC, HORA_FAC, COD_EMPRESA, CREDITO, NOTA, IMPTO_INT, USO_CFDI, CONF_CFDI, SUSTIT_FACT FROM tblFacturasEnc WHERE FOLIO_FAC = '" + strFolioSql + "'");
                    break;
                case "04":
                    dtEncFacturasEnc = Repository.FillRecordSet("SELECT COD_CLI, TOT_DEV AS TOT_DOC, SUB_DEV + IMPTO_INT AS SUB_DOC, 0.00 AS DES_CLI, 0.00 AS IMPORTE_CRED, '' AS FEC_VENC, FEC_REG AS FEC_FAC, HORA_REG AS HORA_FAC, 1 AS COD_EMPRESA, IVA_DEV AS IVA_DOC, 0 AS CREDITO, NOTA, 0 AS IMPTO_INT, '' AS USO_CFDI, CONF_CFDI, '' AS SUSTIT_FACT FROM tblEncDevolucion WHERE FOL_DEV = '" + strFolioSql + "'");
                    break;
                default:
                    dtEncFacturasEnc = Repository.FillRecordSet("SELECT COD_CLI, IMP_DOC AS TOT_DOC, IMP_DOC - IVA_DOC AS SUB_DOC, 0.00 AS DES_CLI, 0.00 AS IMPORTE_CRED, '' AS FEC_VENC, FEC_DOC AS FEC_FAC, HORA_DOC AS HORA_FAC, 1 AS COD_EMPRESA, IVA_DOC, 0 AS CREDITO, NOTA, 0 AS IMPTO_INT, '' AS USO_CFDI, CONF_CFDI, '' AS SUSTIT_FACT FROM tblEncCargosAbonos WHERE FOL_DOC = '" + strFolioSql.Trim() + "'");
                    break;
            }

            // The leading digit is dropped, so "01" becomes "1" and "04" becomes "4". Every later
            // comparison uses this one-character form. A one-character code passes unchanged.
            if (strTipoDocto.Length > 1)
                strTipoDocto = strTipoDocto.Remove(0, 1);

            #region Cabecera del comprobante
            //Generar datos del comprobante.
            CFDiRequestV3 CFDi = new CFDiRequestV3();
            ParametrosGenerales Empresa = Repository.GetEmpresaParametrosGenerales();

            // The check comes before any read of Rows[0], so an unknown folio stops here and the
            // message names the folio.
            if (dtEncFacturasEnc.Rows.Count == 0)
            {
                throw new ApplicationException("No hay registros en folio: " + strFacturaFolio);
            }

            // The wait cursor is set back to Default just before the method returns.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            
            // Any row in tblFacturasServ for this folio marks the document as a service invoice.
            // Convert.ToBoolean turns any non-zero count into true.
            var esServ = Repository.ExecuteScalar<int>("SELECT COUNT(*) AS EXISTE FROM tblFacturasServ WHERE FOLIO_FAC = '" + strFolioSql + "'");
            boolEsServicio = Convert.ToBoolean(esServ);

            #region Advertencias certificados por vencer
            var generadorRandom = new Random();
            int probabilidad = -1;

            //Verificar la fecha de vencimiento del certificado
            try 
            {
                // Convert.ToInt32 rounds the fractional day count to the nearest integer. For
                // example, 14.6 days becomes 15, which lands in the 50 band rather than the 100
                // band.
                var diasRestantes = Convert.ToInt32((Empresa.CertificadoFechaVencimiento - DateTime.Now).TotalDays);

                if (diasRestantes < 15) probabilidad = 100;
                else if (diasRestantes < 30) probabilidad = 50;
                else if (diasRestantes < 45) probabilidad = 25;

                // Next(0,100) returns 0 to 99. With probability 100 the warning always shows, with
                // 50 it shows for 51 of 100 values, and with 25 for 26. At 45 days or more the
                // value stays -1 and nothing is shown.
                if (probabilidad > 0 ) {
                    if (generadorRandom.Next(0,100) <= probabilidad) {
                        System.Windows.Forms.MessageBox.Show(string.Format("Faltan {0} días para el vencimiento de su certificado.", diasRestantes));
                    }
                }          
            }
            catch (Exception exc)
            {
                // Any exception from the date arithmetic or the dialog is shown and then replaced
                // by an ApplicationException naming the folio, which stops the build.
                System.Windows.Forms.MessageBox.Show(exc.Message);
                throw new ApplicationException("Error de fecha en vencimiento de Certificado. " + strFacturaFolio);
            }
            #endregion


            // These setup calls come before the payment and concept sections. The discount branch
            // and the final switch read CFDi.TipoDeComprobante, and no line in this method assigns
            // it.
            DefinirNumeroDelFolio(CFDi, strTipoDocto, strFacturaFolio, Empresa.FacturaElectronicaFolioNumero);
            DefinirPrecomprobante(CFDi);
            DefinirTipoPrecomprobante(CFDi, strTipoDocto);
            DefinirSerie(CFDi, strFacturaFolio, "");

            string strSql;

            // For service invoices the payment form comes from the service record, or is 99 when
            // the caller's method is PPD.
            if (boolEsServicio)
            {
                if (formaPagoSAT == "PPD")
                {
                    CFDi.FormaPago = "99";
                }
                else
                {
                    // The form key comes from the payment method stored on the service record. A
                    // blank key falls back to 99.
                    strSql = "SELECT CLAVE_SAT, NUM_CTA FROM tblFacturasServ JOIN tblFormasPago ON tblFacturasServ.MET_PAGO = tblFormasPago.COD_FRP WHERE FOLIO_FAC = '" + strFolioSql + "';";
                    DataTable dtFacServ = Repository.FillRecordSet(strSql);
                    CFDi.FormaPago = dtFacServ.Rows[0]["CLAVE_SAT"].ToString();
                    if (CFDi.FormaPago.Trim().Equals(string.Empty)) CFDi.FormaPago = "99";
                }

            }
            else
            {
                strSql = string.Empty;
                // formaPagoSAT is the caller's payment method (PUE/PPD, MetodoDePago below): PPD
                // always uses form "99"; any other value looks the form up below.
                if (formaPagoSAT == "PPD")
                {
                    CFDi.FormaPago = "99";
                }
                else
                {
                    // Builds a query whose first row supplies the payment-form key, per document
                    // type. It is run once after the switch.
                    switch (strTipoDocto)
                    {
                        case "1":
                            CFDi.TipoDeComprobantePS = TipoComprobante.Ingreso;
                            strSql = "SELECT STS_DOC FROM tblFacturasEnc WHERE FOLIO_FAC = '" + strFolioSql + "'";

                            DataTable dtStatus = Repository.FillRecordSet(strSql);
                            // A status of 8 makes the query a literal that returns key 99.
                            if (dtStatus.Rows[0]["STS_DOC"].ToString() == "8")//Factura por honorarios
                            {
                                strSql = "SELECT 99 AS CLAVE_SAT";
                            }
                            else
                            {
                                // Groups the cash records of the notes billed on this invoice by
                                // form key and sorts by paid sum, highest first. Rows[0] is
                                // therefore the dominant form: cash 700 and card 300 yield the
                                // cash key.
                                strSql = "(SELECT DISTINCT tblFormasPago.CLAVE_SAT, SUM(IMP_MBA) AS SUMATORIA\r\n                                 FROM (tblNotasporFactura JOIN tblAuxCaja ON tblNotasporFactura.FOLIO_NV = tblAuxCaja.REF_DOC)\r\n                                             JOIN tblFormasPago ON tblFormasPago.COD_FRP = tblAuxCaja.COD_FRP\r\n                                 WHERE FOLIO_FACT = '" + strFolioSql + "' GROUP BY tblFormasPago.CLAVE_SAT ORDER BY SUMATORIA DESC) ";
                            }

                            break;
                        case "2":
                        case "3":
                        case "7":
                            strSql = "(SELECT DISTINCT tblFormasPago.CLAVE_SAT, SUM(IMP_MBA) AS SUMATORIA\r\n                                 FROM (tblEncCargosAbonos JOIN tblAuxCaja ON tblEncCargosAbonos.FOL_DOC = tblAuxCaja.REF_DOC)\r\n                                             JOIN tblFormasPago ON tblFormasPago.COD_FRP = tblAuxCaja.COD_FRP\r\n                                 WHERE tblEncCargosAbonos.FOL_DOC = '" + strFolioSql + "' GROUP BY tblFormasPago.CLAVE_SAT ORDER BY SUMATORIA DESC) ";
                            // This query is run once here only to test for rows. If there are
                            // none, it is replaced by a literal 99. Otherwise the same text runs
                            // again after the switch.
                            DataTable dtFormaPago = Repository.FillRecordSet(strSql);
                            if (dtFormaPago.Rows.Count == 0) {
                               strSql = "SELECT 99 AS CLAVE_SAT";
                            }
                            break;
                        case "4":
                            strSql = "SELECT TIP_DEV FROM tblEncDevolucion WHERE FOL_DEV = '" + strFolioSql + "'";
                            var dtFacturaElectronicaTip = Repository.FillRecordSet(strSql);
                            // A TIP_DEV of "0" skips both inner paths and reaches the literal '99'
                            // below.
                            if (!dtFacturaElectronicaTip.Rows[0][0].ToString().Equals("0"))
                            {
                                strSql = "SELECT CVEPAGO_SAT AS CLAVE_SAT FROM tblFacturaElectronica INNER JOIN tblEncDevolucion ON tblFacturaElectronica.Folio_interno = tblEncDevolucion.FOLIO_FACT WHERE tblEncDevolucion.FOL_DEV = '" + strFolioSql + "';";
                                var dtFacturaElectronica = Repository.FillRecordSet(strSql);
                                // When the original invoice's key is in this list, break leaves
                                // strSql as the lookup just run. The shared query below therefore
                                // re-reads the original invoice's own key, aliased as CLAVE_SAT.
                                if (dtFacturaElectronica.Rows[0]["CLAVE_SAT"].ToString() == "01"
                                    || dtFacturaElectronica.Rows[0]["CLAVE_SAT"].ToString() == "02"
                                    || dtFacturaElectronica.Rows[0]["CLAVE_SAT"].ToString() == "03"
                                    || dtFacturaElectronica.Rows[0]["CLAVE_SAT"].ToString() == "04"
                                    || dtFacturaElectronica.Rows[0]["CLAVE_SAT"].ToString() == "05"
                                    || dtFacturaElectronica.Rows[0]["CLAVE_SAT"].ToString() == "06"
                                    || dtFacturaElectronica.Rows[0]["CLAVE_SAT"].ToString() == "08"
                                    || dtFacturaElectronica.Rows[0]["CLAVE_SAT"].ToString() == "12"
                                    || dtFacturaElectronica.Rows[0]["CLAVE_SAT"].ToString() == "13"
                                    || dtFacturaElectronica.Rows[0]["CLAVE_SAT"].ToString() == "14"
                                    || dtFacturaElectronica.Rows[0]["CLAVE_SAT"].ToString() == "15"
                                    || dtFacturaElectronica.Rows[0]["CLAVE_SAT"].ToString() == "17"
                                    || dtFacturaElectronica.Rows[0]["CLAVE_SAT"].ToString() == "23"
                                    || dtFacturaElectronica.Rows[0]["CLAVE_SAT"].ToString() == "24"
                                    )
                                {
                                    //BASE A CONSIDERAR
                                    //CVEPAGO_SAT	DESCRIPCION
                                    //01	Efectivo
                                    //02	Cheque
                                    //03	Transferencia electrónica de fondos
                                    //04	Tarjeta de crédito
                                    //05	Monedero electrónico
                                    //06	Dinero electrónico
                                    //08	Vales de despensa
                                    //12	Dación en pago
                                    //13	Pago por subrogación
                                    //14	Pago por consignación
                                    //15	Condonación
                                    //17	Compensación
                                    //23	Novación
                                    //24	Confusión
                                    break;
                                }
                                // For any other key, the return's own cash records are grouped by
                                // form key, largest sum first.
                                strSql = "(SELECT DISTINCT tblFormasPago.CLAVE_SAT, SUM(IMP_MBA) AS SUMATORIA\r\n                                         FROM (tblEncDevolucion JOIN tblAuxCaja ON tblEncDevolucion.FOL_DEV = tblAuxCaja.REF_DOC)\r\n                                             JOIN tblFormasPago ON tblFormasPago.COD_FRP = tblAuxCaja.COD_FRP\r\n                                         WHERE FOL_DEV = '" + strFolioSql + "' GROUP BY tblFormasPago.CLAVE_SAT ORDER BY SUMATORIA DESC) ";
                                break;
                            }
                            // Reached only when TIP_DEV is "0", because both inner paths break.
                            strSql = "SELECT '99' AS CLAVE_SAT";
                            break;
                    }

                    DataTable dtFormasPago = Repository.FillRecordSet(strSql);
                    
                    CFDi.FormaPago = string.Empty;
                    // An invoice with no payment records falls back to '01'. Other types get no
                    // such fallback, so an empty result reaches Rows[0].
                    if (strTipoDocto.Equals("1") && dtFormasPago.Rows.Count.Equals(0))
                    {
                        strSql = "SELECT '01' AS CLAVE_SAT";
                        dtFormasPago = Repository.FillRecordSet(strSql);
                    }
                    CFDi.FormaPago = dtFormasPago.Rows[0]["CLAVE_SAT"].ToString();
                }

                // A blank key from any of the queries becomes 99.
                if (CFDi.FormaPago.Trim().Equals(string.Empty)) CFDi.FormaPago = "99";
            }

            // A zero credit amount gives immediate terms. Otherwise the whole-day gap is used: a
            // due date 30 days after the invoice date gives "A 30 DIAS".
            if (Convert.ToDecimal(dtEncFacturasEnc.Rows[0]["IMPORTE_CRED"].ToString()) == 0)
            {
                CFDi.CondicionesDePago = "A 0 DIAS";
            }
            else
            {
                DateTime dtFecVenc = Convert.ToDateTime(dtEncFacturasEnc.Rows[0]["FEC_VENC"].ToString());
                DateTime dtFecFac = Convert.ToDateTime(dtEncFacturasEnc.Rows[0]["FEC_FAC"].ToString());
                CFDi.CondicionesDePago = "A " + (dtFecVenc.Date - dtFecFac.Date).Days.ToString() + " DIAS";
            }

            #region Descuento
            // Accumulates itemized discounts across all concepts. TotalDescuento is subtracted in
            // the final total even when the node itself is not attached.
            Descuento InformacionDeDescuento = new Descuento();
            InformacionDeDescuento.TotalDescuento = 0;
            InformacionDeDescuento.MotivoDescuento = "DESCUENTO";//aqui entra el descuento del general o por articulo
            #endregion

            #region Totales comprobante
            // This is a provisional value. The total is recomputed from subtotal, discount and
            // taxes after the tax section.
            CFDi.TotalFacturar = Convert.ToDecimal(dtEncFacturasEnc.Rows[0]["TOT_DOC"].ToString());
            #endregion
            #endregion

            #region Conceptos
            var sFacturaCliRFC = string.Empty;
            var decGenDescImporteGlobal = 0M;
            var dSenPrecio = 0M;

            #region Factura de venta
            if (strTipoDocto == "1")
            {
                string UndCFDi = "";
                var intDescripcionUnidad = Empresa.FacturaDescripcionUnidad;

                strSql = "SELECT tblCatClientes.RFC_CLI FROM tblCatClientes WHERE COD_CLI = '" + dtEncFacturasEnc.Rows[0]["COD_CLI"].ToString().Replace("'", "''") + "'";
                DataTable dtCliParams = Repository.FillRecordSet(strSql);
                // Spaces, hyphens and underscores are stripped, so "ABC-010101 XY1" becomes
                // "ABC010101XY1". Here the value serves only the generic-customer test below.
                sFacturaCliRFC = dtCliParams.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "").Replace("_", "");

                strSql = "SELECT COUNT(*) AS Contador FROM tblFacturasRen WHERE FOLIO_FAC='" + strFolioSql + "' AND COD1_ART = 'VTADIA'";
                var contVentaDia = Repository.ExecuteScalar<int>(strSql);

                strSql = "SELECT COUNT(*) AS Contador FROM tblFacturasRen WHERE FOLIO_FAC='" + strFolioSql + "'";
                var wContadorVentas = Repository.ExecuteScalar<int>(strSql);

                // When the RFC is XAXX010101000 and every line is a VTADIA line, the grouped query
                // below merges rows that share a tax-code pair into one concept. It sums
                // quantities, amounts and tax amounts and uses fixed unit values. Sales notes are
                // then omitted.
                if ("XAXX010101000" == sFacturaCliRFC && contVentaDia == wContadorVentas)
                {
                    bOmitirNotasVenta = true;

                    dtRenFacturasRen = Repository.FillRecordSet("SELECT tblFacturasRen.FOLIO_FAC, tblFacturasRen.COD1_ART, SUM(tblFacturasRen.CAN_ART) AS CAN_ART, SUM(tblFacturasRen.IMP_SINDESC) AS IMP_SINDESC, SUM(tblFacturasRen.PCIO_VEN) AS PCIO_VEN, 'N/A' AS COD_UND, tblFacturasRen.POR_DES, tblFacturasRen.IMP1_ART AS IMP1_ART, tblFacturasRen.IMP2_ART AS IMP2_ART, tblFacturasRen.EQV_UND, tblFacturasRen.DECTO_ADI, tblFacturasRen.COD_MON, SUM(tblFacturasRen.IMP1_REG) AS IMP1_REG, SUM(tblFacturasRen.IMP2_REG) AS IMP2_REG, tblFacturasRen.COD1_IMP, tblFacturasRen.COD2_IMP, SUM(tblFacturasRen.IMPTO_IMP) AS IMPTO_IMP, tblFacturasRen.TIP_CAM, tblFacturasRen.NUM_MOV, tblFacturasRen.DCTO_GRAL, SUM(tblFacturasRen.PCIO_UNI) AS PCIO_UNI, '' AS NUM_LOT, FEC_CAD, tblCatArticulos.DES2_ART as DES1_ART, '0' AS UND_CFDI, 'No Aplica' AS DES_UND, tblFacturasRen.CVEART_CFDI, tblFacturasRen.IMPINT_REN, tblFacturasRen.IMP_RETIVA, tblFacturasRen.IMP_RETISR FROM (tblFacturasRen INNER JOIN tblCatArticulos ON tblFacturasRen.COD1_ART = tblCatArticulos.COD1_ART) WHERE FOLIO_FAC='" + strFolioSql + "' GROUP BY FOLIO_FAC, COD1_IMP, COD2_IMP;");
                }
                else dtRenFacturasRen = Repository.FillRecordSet(" SELECT tblFacturasRen.* ,tblCatArticulos.DES1_ART AS DES1_ART, tblCatArticulos.UND_CFDI, tblCatUnidades.DES_UND FROM (tblFacturasRen INNER JOIN tblCatArticulos ON tblFacturasRen.COD1_ART = tblCatArticulos.COD1_ART) INNER JOIN tblCatUnidades ON tblFacturasRen.COD_UND = tblCatUnidades.COD_UND WHERE FOLIO_FAC='" + strFolioSql + "'");

                #region Aduana
                // Customs entries for the whole invoice are loaded once and filtered per line
                // further down.
                strConsulta = "SELECT * FROM tblPedimentosVtas WHERE folio = '" + strFolioSql + "' AND TIPO = 'FACT'";
                var dtPedimentosVtas = Repository.FillRecordSet(strConsulta);
                #endregion

                #region ConceptosArticulosFactura

                var ConceptosCFDI = new List<ConceptoV33>();
                foreach (DataRow wRow in dtRenFacturasRen.Rows)
                {
                    // Passing true forces a full garbage collection before each line is processed.
                    GC.GetTotalMemory(true);
                    UndCFDi = wRow["UND_CFDI"].ToString();
                    var Concepto = new ConceptoV33();
                    decimal decGenDescuento = 0;
                    // Itemized discounts apply only to types other than T and P, and only while
                    // the flag survived the integrated-tax check.
                    if (CFDi.TipoDeComprobante != "T" && CFDi.TipoDeComprobante != "P" && bDescuentoDesglosado)
                    {
                        if (!desglosarIEPS)
                        {
                            // The unit price comes from the undiscounted amount: 300 over 3 units
                            // gives 100. With the IEPS flag, the general discount is backed out
                            // instead: a sale price of 90 at 10% gives 90 / 90 * 100 = 100.
                            dSenPrecio = Convert.ToDecimal(wRow["IMP_SINDESC"]) / Convert.ToDecimal(wRow["CAN_ART"].ToString());//precio unitario que debe mostrar
                        }
                        else dSenPrecio = Convert.ToDecimal(wRow["PCIO_VEN"]) / (100 - Convert.ToDecimal(wRow["DCTO_GRAL"])) * 100;
                            
                        var IMPINT_REN = 0M;
                        var wCod_Imp1 = Convert.ToInt32(wRow["COD1_IMP"].ToString());
                        var wCod_Imp2 = Convert.ToInt32(wRow["COD2_IMP"].ToString());

                        var wTmpBol1 = Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + wCod_Imp1);
                        var wTmpBol2 = Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + wCod_Imp2);
                        // The integrated amount is subtracted from the discount base only when
                        // both of the line's taxes have INTEGRA_IMP "0".
                        if (wTmpBol1.Rows[0][0].ToString() != "0" || wTmpBol2.Rows[0][0].ToString() != "0")
                        { }
                        else//Integra Impuestos Actuales
                        {
                            IMPINT_REN = Convert.ToDecimal(wRow["IMPINT_REN"]);
                        }

                        // The line discount is the general discount rate applied to the
                        // undiscounted amount less any integrated tax, rounded to cents. For
                        // example, (300 - 0) * 10 / 100 = 30.00.
                        decGenDescuento = Math.Round((Convert.ToDecimal(wRow["IMP_SINDESC"]) - IMPINT_REN) * Convert.ToDecimal(wRow["DCTO_GRAL"]) / 100, 2);

                        // On this path the amount stays undiscounted, and the discount is carried
                        // separately on the concept.
                        Concepto.Importe = Convert.ToDecimal(wRow["IMP_SINDESC"]);

                    }
                    else
                    {
                        dSenPrecio = Convert.ToDecimal(wRow["PCIO_VEN"]);//precio unitario que debe mostrar
                        var IMPINT_REN = 0M;
                        var wCod_Imp1 = Convert.ToInt32(wRow["COD1_IMP"].ToString());
                        var wCod_Imp2 = Convert.ToInt32(wRow["COD2_IMP"].ToString());

                        var wTmpBol1 = Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + wCod_Imp1);
                        var wTmpBol2 = Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + wCod_Imp2);
                        if (wTmpBol1.Rows[0][0].ToString() != "0" || wTmpBol2.Rows[0][0].ToString() != "0")
                        { }
                        else//Integra Impuestos Actuales
                        {
                            IMPINT_REN = Convert.ToDecimal(wRow["IMPINT_REN"]);
                        }
                        decGenDescuento = Math.Round((Convert.ToDecimal(wRow["IMP_SINDESC"]) - IMPINT_REN) * Convert.ToDecimal(wRow["DCTO_GRAL"]) / 100, 2);
                        // The amount is price times quantity, computed in double and rounded to
                        // cents. For example, 33.333 * 3 = 99.999 becomes 100.00.
                        Concepto.Importe = (decimal)Math.Round((double)dSenPrecio * Convert.ToDouble(wRow["CAN_ART"]), 2);

                    }
                    // A zero price is replaced by 0.000001, so ValorUnitario and the base
                    // fallbacks below are never zero.
                    if (dSenPrecio == 0) dSenPrecio = 0.000001M;
                    Concepto.ValorUnitario = dSenPrecio;
                    SubTotalCalculado += Math.Round(Concepto.Importe, 2);//subtotal calculado del comprobante
                    // A zero amount is replaced by price times quantity, for example 0.000001 * 5
                    // = 0.000005. SubTotalCalculado receives this value on top of the rounded zero
                    // added above.
                    if (Concepto.Importe == 0)
                    {
                        SubTotalCalculado += dSenPrecio * Convert.ToDecimal(wRow["CAN_ART"]);
                        Concepto.Importe = dSenPrecio * Convert.ToDecimal(wRow["CAN_ART"]);
                    }
                    strConsulta = "SELECT DESC_ART FROM tblFEDescripciones WHERE FOLIO = '" + strFolioSql + "' AND COD_ART = '" + wRow["COD1_ART"].ToString().Replace("'", "''") + "' AND NUM_MOV = " + wRow["NUM_MOV"].ToString() + "";
                    var dtFEDesc = Repository.FillRecordSet(strConsulta);
                    // A custom description replaces the article text only when exactly one row
                    // matches folio, article and movement. Zero or several rows fall back to the
                    // built description.
                    if (dtFEDesc.Rows.Count.Equals(1))
                        Concepto.Descripcion = dtFEDesc.Rows[0]["DESC_ART"].ToString();
                    else
                    {
                        Concepto.Descripcion = wRow["DES1_ART"].ToString();
                        if (wRow["NUM_LOT"].ToString() != string.Empty)
                            Concepto.Descripcion = Concepto.Descripcion + " -- No. Lote: " + wRow["NUM_LOT"].ToString();
                        // An expiry date is appended only when it is later than 1800-01-01,
                        // formatted as day/month abbreviation/year.
                        if (wRow["FEC_CAD"].ToString() != string.Empty && Convert.ToDateTime(wRow["FEC_CAD"]) > Convert.ToDateTime("1800-01-01"))
                            Concepto.Descripcion = Concepto.Descripcion + " -- Fecha de caducidad: " + string.Format("{0:dd/MMM/yyyy}", wRow["FEC_CAD"]);
                    }
                    Concepto.ClaveProdServ = wRow["CVEART_CFDI"].ToString();
                    Concepto.ClaveDeUnidad = wRow["UND_CFDI"].ToString();
                    #region Unidad
                    // Setting 1 uses the unit description cut to 20 characters. Any other setting
                    // uses the unit code.
                    if (intDescripcionUnidad == 1)
                        Concepto.Unidad = wRow["DES_UND"].ToString().Length > 20 ? wRow["DES_UND"].ToString().Substring(0, 20) : wRow["DES_UND"].ToString();
                    else
                        Concepto.Unidad = wRow["COD_UND"].ToString();

                    // A non-unit equivalence is appended rounded, so a box of 12 reads "CAJA
                    // (12)".
                    if (Convert.ToDecimal(wRow["EQV_UND"]) != 1)
                    {
                        Concepto.Unidad = Concepto.Unidad + " (" + Math.Round(Convert.ToDecimal(wRow["EQV_UND"])) + ")";
                    }
                    #endregion
                    Concepto.Cantidad = Convert.ToDecimal(wRow["CAN_ART"].ToString());
                    #region Clave o BarCode
                    strConsulta = "SELECT COD_BARRAS FROM tblUndCosPreArt WHERE COD1_ART = '" + wRow["COD1_ART"].ToString().Replace("'", "''") + "' AND COD_UND = '" + wRow["COD_UND"].ToString().Replace("'", "''") + "'";
                    var dtClave = Repository.FillRecordSet(strConsulta);
                    // The barcode for the article and unit is used when one exists and is not an
                    // empty string. Otherwise the article code is used.
                    Concepto.Clave = (dtClave.Rows.Count.Equals(0) || dtClave.Rows[0][0].Equals(string.Empty)) ? wRow["COD1_ART"].ToString() : dtClave.Rows[0]["COD_BARRAS"].ToString();
                    #endregion
                    // The line discount is spread per unit, for example 30 / 3 = 10. A zero
                    // quantity keeps the whole discount, which avoids a division by zero.
                    var decDescuentoUnitario = Concepto.Cantidad != 0 ? decGenDescuento / Concepto.Cantidad : decGenDescuento;
                    // Net unit price plus tax 1 at the article rate: (100 - 10) + 90 * 16 / 100 =
                    // 104.40.
                    Concepto.ValorUnitarioConImpuesto = Concepto.ValorUnitario - decDescuentoUnitario + ((Concepto.ValorUnitario - decDescuentoUnitario) * Convert.ToDecimal(wRow["IMP1_ART"]) / 100);//Precio*cantidad(venta)-descuento(cliente) + Precio * cantidad(venta)-descuento(cliente) * Tasa de impuesto

                    #region Informacion Descuentos
                    //Incrementar en el Concepto.Descuento y para InformacionDeDescuento.TotalDescuento
                    var decGenConceptoDescuento = decGenDescuento;

                    // Only positive itemized discounts reach the concept and the document discount
                    // total.
                    if (bDescuentoDesglosado && decGenConceptoDescuento > 0)
                    {
                        Concepto.Descuento += decGenConceptoDescuento;
                        InformacionDeDescuento.TotalDescuento += Concepto.Descuento;
                    }
                    #endregion
                    // The sum of concept amounts becomes the document SubTotal.
                    decGenDescImporteGlobal += Concepto.Importe;
                    #region Impuestos del concepto
                    // A separate repository instance answers the integrated-tax question for each
                    // tax of this line.
                    var repositorioImpuestos = new Repository(_connectionStringDSN, _connectionStringAsistencia);

                    var ImpuestosConcepto = new List<ImpuestoConcepto>();

                    var impuesto1 = Convert.ToInt32(wRow["COD1_IMP"].ToString());
                    // dtCliente is reused here to hold the catalog row of tax 1. GRAVA_IMP "1"
                    // makes tax 1 part of tax 2's base below.
                    dtCliente = Repository.FillRecordSet("SELECT CLAVE_CFDI, EN_IMPORTE, TIPO_IMP, GRAVA_IMP FROM tblImpuestos WHERE COD_IMP = " + wRow["COD1_IMP"].ToString());

                    var grava = false;
                    if (dtCliente.Rows[0]["GRAVA_IMP"].ToString() == "1")
                        grava = true;

                    // Tax 1 is accumulated for every line, including local, exempt or integrated
                    // taxes. The header section decides how each code is reported.
                    if (!impuestosPorCalcular.ContainsKey(impuesto1))
                        impuestosPorCalcular.Add(impuesto1, Math.Round(Convert.ToDecimal(wRow["IMP1_REG"]), 2));
                    else
                        impuestosPorCalcular[impuesto1] += Math.Round(Convert.ToDecimal(wRow["IMP1_REG"]), 2);

                    // Type 3 taxes get no concept entry. They are reported later as local
                    // transfers in the complement.
                    if (dtCliente.Rows[0]["TIPO_IMP"].ToString() != "3")
                    {
                        var Impuesto1 = new ImpuestoConcepto();
                        {
                            // With itemized discount the base is the undiscounted amount less
                            // discount less integrated tax: 300 - 30 - 0 = 270. Without it, the
                            // base is the line amount less integrated tax.
                            if (bDescuentoDesglosado)
                                Impuesto1.Base = Convert.ToDecimal(wRow["IMP_SINDESC"]) - Concepto.Descuento - Convert.ToDecimal(wRow["IMPINT_REN"]);
                            else
                                Impuesto1.Base = Concepto.Importe - Convert.ToDecimal(wRow["IMPINT_REN"]);
                            // A line whose amount rounds to zero uses the unit price as its base.
                            if (Math.Round(Concepto.Importe, 2).Equals(0m)) Impuesto1.Base = Concepto.ValorUnitario;
                            Impuesto1.Base = Math.Round(Impuesto1.Base, 6);
                            Impuesto1.ClaveImpuesto = dtCliente.Rows[0]["CLAVE_CFDI"].ToString();
                            Impuesto1.Tipo = TipoImpuestos.Traslado;
                            // EN_IMPORTE 0 maps to Tasa, 1 to Cuota and 9 to empty. Any other
                            // value leaves TipoFactor unset.
                            switch (dtCliente.Rows[0]["EN_IMPORTE"].ToString())
                            {
                                case "0": Impuesto1.TipoFactor = "Tasa"; break;
                                case "1": Impuesto1.TipoFactor = "Cuota"; break;
                                case "9": Impuesto1.TipoFactor = string.Empty; break;
                            }
                            Impuesto1.Tasa = Convert.ToDecimal(wRow["IMP1_ART"]) / 100;
                            Impuesto1.Importe = Math.Round(Convert.ToDecimal(wRow["IMP1_REG"]), 2);

                            // An integrated tax is left off the concept but stays in the per-code
                            // totals.
                            if (repositorioImpuestos.EsImpuestoIntegrado(impuesto1) > 0)//Verificar si se integra el impuesto
                            {
                            }
                            else
                                ImpuestosConcepto.Add(Impuesto1);
                        }
                    }

                    // Tax 2 is counted, in the totals and on the concept, only when its rate is
                    // above zero.
                    bool bImporta2 = false;
                    var impuesto2 = Convert.ToInt32(wRow["COD2_IMP"].ToString());
                    if (!impuestosPorCalcular.ContainsKey(impuesto2))
                    {
                        if (Convert.ToDecimal(wRow["IMP2_ART"]) > 0)
                        {
                            bImporta2 = true;
                            impuestosPorCalcular.Add(impuesto2, Math.Round(Convert.ToDecimal(wRow["IMP2_REG"]), 2));
                        }
                    }
                    else
                    {
                        if (Convert.ToDecimal(wRow["IMP2_ART"]) > 0)
                        {
                            bImporta2 = true;
                            impuestosPorCalcular[impuesto2] += Math.Round(Convert.ToDecimal(wRow["IMP2_REG"]), 2);
                        }
                    }
                    if (bImporta2)
                    {
                        dtCliente.Clear();
                        dtCliente = Repository.FillRecordSet("SELECT CLAVE_CFDI, EN_IMPORTE, TIPO_IMP FROM tblImpuestos WHERE COD_IMP = " + wRow["COD2_IMP"].ToString());
                        if (dtCliente.Rows[0]["TIPO_IMP"].ToString() != "3")
                        {
                            var Impuesto1 = new ImpuestoConcepto();
                            {
                                // When tax 1 taxes tax 2, tax 1's amount joins the base: 300 - 30
                                // + 21.60 = 291.60.
                                if (!grava)
                                {
                                    Impuesto1.Base = Convert.ToDecimal(wRow["IMP_SINDESC"]) - Concepto.Descuento;
                                }
                                else
                                {
                                    Impuesto1.Base = Convert.ToDecimal(wRow["IMP_SINDESC"]) + Convert.ToDecimal(wRow["IMP1_REG"]) - Concepto.Descuento;
                                }
                                if (Math.Round(Concepto.Importe, 2).Equals(0m)) Impuesto1.Base = Concepto.ValorUnitario;
                                Impuesto1.Base = Math.Round(Impuesto1.Base, 6);
                                Impuesto1.ClaveImpuesto = dtCliente.Rows[0]["CLAVE_CFDI"].ToString();
                                Impuesto1.Tipo = TipoImpuestos.Traslado;
                                switch (dtCliente.Rows[0]["EN_IMPORTE"].ToString())
                                {
                                    case "0": Impuesto1.TipoFactor = "Tasa"; break;
                                    case "1": Impuesto1.TipoFactor = "Cuota"; break;
                                    case "9": Impuesto1.TipoFactor = string.Empty; break;
                                }
                                Impuesto1.Tasa = Convert.ToDecimal(wRow["IMP2_ART"]) / 100;
                                Impuesto1.Importe = Math.Round(Convert.ToDecimal(wRow["IMP2_REG"]), 2);

                                if (repositorioImpuestos.EsImpuestoIntegrado(impuesto2) > 0)
                                {
                                }
                                else
                                    ImpuestosConcepto.Add(Impuesto1);
                            }
                        }
                    }

                    #region Retenciones IVA e ISR SERVICIOS

                    // For service invoices, retention rates and amounts come from the service
                    // header row, so every line of the folio receives the same figures. The base
                    // is the line's undiscounted amount.
                    if (boolEsServicio)
                    {

                        dtServ = Repository.FillRecordSet("SELECT PORC_RETIVA, IMP_RETIVA, PORC_RETISR, IMP_RETISR FROM tblFacturasServ WHERE FOLIO_FAC = '" + strFolioSql + "'");

                        #region IVA
                        var impuestoConceptoIVA = new ImpuestoConcepto();
                        impuestoConceptoIVA.Base = Math.Round(Convert.ToDecimal(wRow["IMP_SINDESC"]), 6);
                        impuestoConceptoIVA.ClaveImpuesto = "002";
                        impuestoConceptoIVA.Tipo = TipoImpuestos.Retenido;
                        impuestoConceptoIVA.TipoFactor = "Tasa";
                        impuestoConceptoIVA.Tasa = Convert.ToDecimal(dtServ.Rows[0]["PORC_RETIVA"]) / 100;
                        impuestoConceptoIVA.Importe = Convert.ToDecimal(dtServ.Rows[0]["IMP_RETIVA"]);
                        if (impuestoConceptoIVA.Importe > 0) ImpuestosConcepto.Add(impuestoConceptoIVA);
                        #endregion
                        #region ISR
                        var impuestoConceptoISR = new ImpuestoConcepto();
                        impuestoConceptoISR.Base = Math.Round(Convert.ToDecimal(wRow["IMP_SINDESC"]), 6);
                        impuestoConceptoISR.ClaveImpuesto = "001";
                        impuestoConceptoISR.Tipo = TipoImpuestos.Retenido;
                        impuestoConceptoISR.TipoFactor = "Tasa";
                        impuestoConceptoISR.Tasa = Convert.ToDecimal(dtServ.Rows[0]["PORC_RETISR"]) / 100;
                        impuestoConceptoISR.Importe = Convert.ToDecimal(dtServ.Rows[0]["IMP_RETISR"]);
                        if (impuestoConceptoISR.Importe > 0) ImpuestosConcepto.Add(impuestoConceptoISR);
                        #endregion
                        #region Cuenta predial
                        // A reference of type 1 matching this line's movement number becomes the
                        // concept's property account number.
                        strConsulta = "SELECT REFER_DOC FROM tblReferencias WHERE FOLIO_DOC = '" + strFolioSql + "' AND TIPO_REF = 1 AND NUM_MOV = " + wRow["NUM_MOV"].ToString();
                        dtServ = Repository.FillRecordSet(strConsulta);
                        if (dtServ.Rows.Count > 0)
                        { 
                            var comprobanteConceptoCuentaPredial = new ComprobanteConceptoCuentaPredial();
                            comprobanteConceptoCuentaPredial.Numero = dtServ.Rows[0]["REFER_DOC"].ToString();
                            Concepto.CuentaPredial = comprobanteConceptoCuentaPredial;
                        }
                        #endregion
                    }
                    else
                    {
                        // For other invoices, the retained IVA amount comes from the line, and its
                        // rate from the invoice header's PORC_RETIVA.
                        if (Convert.ToDecimal(wRow["IMP_RETIVA"].ToString()) > 0)
                        {
                            // The retention base is the base of this line's transferred 002 tax.
                            // If the line has no such tax, the line amount less any itemized
                            // discount is used, as for ISR.
                            var imp2 = ImpuestosConcepto.Where(x => x.ClaveImpuesto == "002").Where(x => x.Tipo == TipoImpuestos.Traslado).FirstOrDefault();
                            strConsulta = "SELECT * FROM tblFacturasEnc WHERE FOLIO_FAC = '" + strFolioSql + "'";
                            dtServ = Repository.FillRecordSet(strConsulta);
                            var impuestoConceptoIVA = new ImpuestoConcepto();
                            impuestoConceptoIVA.Base = Math.Round(imp2 != null ? imp2.Base : (bDescuentoDesglosado ? Concepto.Importe - Concepto.Descuento : Concepto.Importe), 6);
                            impuestoConceptoIVA.ClaveImpuesto = "002";
                            impuestoConceptoIVA.Tipo = TipoImpuestos.Retenido;
                            impuestoConceptoIVA.TipoFactor = "Tasa";
                            impuestoConceptoIVA.Tasa = Convert.ToDecimal(dtServ.Rows[0]["PORC_RETIVA"]) / 100;
                            impuestoConceptoIVA.Importe = Math.Round(Convert.ToDecimal(wRow["IMP_RETIVA"]), 2);//Calcular importe retenido
                            if (impuestoConceptoIVA.Importe > 0) ImpuestosConcepto.Add(impuestoConceptoIVA);
                        }
                        // The ISR base is the line amount, less discount when discounts are
                        // itemized. The rate is taken from the header.
                        if (Convert.ToDecimal(wRow["IMP_RETISR"].ToString()) > 0)
                        {
                            strConsulta = "SELECT * FROM tblFacturasEnc WHERE FOLIO_FAC = '" + strFolioSql + "'";
                            dtServ = Repository.FillRecordSet(strConsulta);
                            var impuestoConceptoISR = new ImpuestoConcepto();
                            if (bDescuentoDesglosado)
                                impuestoConceptoISR.Base = Concepto.Importe - Concepto.Descuento;
                            else
                                impuestoConceptoISR.Base = Concepto.Importe;
                            impuestoConceptoISR.ClaveImpuesto = "001";
                            impuestoConceptoISR.Tipo = TipoImpuestos.Retenido;
                            impuestoConceptoISR.TipoFactor = "Tasa";
                            impuestoConceptoISR.Tasa = Convert.ToDecimal(dtServ.Rows[0]["PORC_RETISR"]) / 100;
                            impuestoConceptoISR.Importe = Math.Round(Convert.ToDecimal(wRow["IMP_RETISR"]), 2);//Calcular importe retenido
                            if (impuestoConceptoISR.Importe > 0) ImpuestosConcepto.Add(impuestoConceptoISR);
                        }
                    }

                    #endregion
                    #endregion
                    // The tax list is attached only when it holds at least one entry.
                    if (ImpuestosConcepto.Count() > 0) Concepto.Impuestos = ImpuestosConcepto;

                    #region Aduana
                    // Customs rows are matched by article code and movement number. The
                    // Field<Int16> read and the (Int16) unboxing require NUM_MOV to come back as
                    // Int16, or an InvalidCastException is raised.
                    var dtInformacionAduana = from aduana in dtPedimentosVtas.AsEnumerable()
                                              where aduana.Field<string>("COD1_ART") == wRow["COD1_ART"].ToString() && aduana.Field<Int16>("NUM_MOV") == (Int16)wRow["NUM_MOV"]
                                              select aduana;
                    var informacionAduanas = new List<InformacionAduanal>();
                    if (dtInformacionAduana.Any())
                    {
                        // CopyToDataTable throws on an empty sequence, which is why Any() guards
                        // it.
                        DataTable dtAduana = dtInformacionAduana.CopyToDataTable();
                        foreach (DataRow row in dtAduana.Rows)
                        {
                            var informacionAduana = new InformacionAduanal();
                            informacionAduana.NumeroPedimento = row["PEDIMENTO"].ToString();
                            informacionAduanas.Add(informacionAduana);
                        }
                    }
                    // A line without customs rows gets an empty list rather than null.
                    Concepto.InformacionDeAduana = informacionAduanas;
                    #endregion

                    ConceptosCFDI.Add(Concepto);
                }
                CFDi.Conceptos = ConceptosCFDI;
                #endregion
            }
            #endregion

            #region Nota de Crédito
            else
            {
                var ConceptosCFDI = new List<ConceptoV33>();

                #region Devoluciones
                // Returns build one concept per returned line, with taxes recomputed from the line
                // amount.
                if (strTipoDocto == "4")
                {
                    string UndCFDi = "";
                    var intDescripcionUnidad = Empresa.FacturaDescripcionUnidad;
                    dtRenFacturasRen = Repository.FillRecordSet(" SELECT tblRenDevolucion.* ,tblCatArticulos.DES1_ART, tblCatArticulos.CVE_CFDI, tblCatArticulos.UND_CFDI, tblCatUnidades.DES_UND, tblCatUnidades.CVE_CFDI AS CVEUND_CFDI FROM (tblRenDevolucion INNER JOIN tblCatArticulos ON tblRenDevolucion.COD1_ART = tblCatArticulos.COD1_ART) INNER JOIN tblCatUnidades ON tblRenDevolucion.COD_UND = tblCatUnidades.COD_UND WHERE FOL_DEV='" + strFolioSql + "'");

                    foreach (DataRow wRow in dtRenFacturasRen.Rows)
                    {
                        UndCFDi = wRow["UND_CFDI"].ToString();
                        var Concepto = new ConceptoV33();


                        // PCIO_NETO is divided by the returned quantity: 250 over 2 units gives a
                        // unit price of 125.
                        dSenPrecio = Convert.ToDecimal(wRow["PCIO_NETO"]) / Convert.ToDecimal(wRow["CAN_DEV"]);//precio unitario que debe mostrar
                        if (dSenPrecio == 0) dSenPrecio = 0.000001M;
                        Concepto.ValorUnitario = dSenPrecio;
                        // SubTotalCalculado takes the unrounded product, while Importe is rounded
                        // to cents.
                        SubTotalCalculado += dSenPrecio * Convert.ToDecimal(wRow["CAN_DEV"]);
                        Concepto.Importe = Math.Round(dSenPrecio * Convert.ToDecimal(wRow["CAN_DEV"]), 2);

                        strConsulta = "SELECT DESC_ART FROM tblFEDescripciones WHERE FOLIO = '" + strFolioSql + "' AND COD_ART = '" + wRow["COD1_ART"].ToString().Replace("'", "''") + "' AND NUM_MOV = " + wRow["NUM_MOV"].ToString() + "";
                        var dtFEDesc = Repository.ExecuteScalar<string>(strConsulta);
                        // A non-empty custom description replaces the article name.
                        if (!string.IsNullOrEmpty(dtFEDesc))
                            Concepto.Descripcion = dtFEDesc;
                        else
                            Concepto.Descripcion = wRow["DES1_ART"].ToString();

                        Concepto.Cantidad = Convert.ToDecimal(wRow["CAN_DEV"].ToString());
                        Concepto.Clave = wRow["COD1_ART"].ToString();
                        Concepto.ClaveProdServ = wRow["CVE_CFDI"].ToString();
                        Concepto.ClaveDeUnidad = wRow["CVEUND_CFDI"].ToString();
                        Concepto.Unidad = wRow["COD_UND"].ToString();
                        decGenDescImporteGlobal += Concepto.Importe;

                        #region Impuestos del concepto
                        var repositorioImpuestos = new Repository(_connectionStringDSN, _connectionStringAsistencia);

                        var ImpuestosConcepto = new List<ImpuestoConcepto>();

                        var impuesto1 = Convert.ToInt32(wRow["COD1_IMP"].ToString());
                        dtCliente = Repository.FillRecordSet("SELECT CLAVE_CFDI, EN_IMPORTE, TIPO_IMP, GRAVA_IMP FROM tblImpuestos WHERE COD_IMP = " + wRow["COD1_IMP"].ToString());

                        var grava = false;
                        if (dtCliente.Rows[0]["GRAVA_IMP"].ToString() == "1")
                            grava = true;

                        // Unlike invoices, tax 1 is recomputed here from the amount and rate, 250
                        // * 16 / 100 = 40.00, rather than taken from the stored tax amount.
                        if (!impuestosPorCalcular.ContainsKey(impuesto1))
                            impuestosPorCalcular.Add(impuesto1, Math.Round(Concepto.Importe * Convert.ToDecimal(wRow["IMP1_ART"]) / 100, 2));
                        else
                            impuestosPorCalcular[impuesto1] += Math.Round(Concepto.Importe * Convert.ToDecimal(wRow["IMP1_ART"]) / 100, 2);

                        if (dtCliente.Rows[0]["TIPO_IMP"].ToString() != "3")
                        {
                            var Impuesto1 = new ImpuestoConcepto();
                            {
                                Impuesto1.Base = Concepto.Importe;
                                if (Math.Round(Concepto.Importe, 2).Equals(0m)) Impuesto1.Base = Concepto.ValorUnitario;
                                Impuesto1.Base = Math.Round(Impuesto1.Base, 6);
                                Impuesto1.ClaveImpuesto = dtCliente.Rows[0]["CLAVE_CFDI"].ToString();
                                Impuesto1.Tipo = TipoImpuestos.Traslado;
                                switch (dtCliente.Rows[0]["EN_IMPORTE"].ToString())
                                {
                                    case "0": Impuesto1.TipoFactor = "Tasa"; break;
                                    case "1": Impuesto1.TipoFactor = "Cuota"; break;
                                    case "9": Impuesto1.TipoFactor = string.Empty; break;
                                }
                                Impuesto1.Tasa = Convert.ToDecimal(wRow["IMP1_ART"]) / 100;
                                // The tax amount is base times rate, rounded to cents.
                                Impuesto1.Importe = Math.Round(Impuesto1.Base * Impuesto1.Tasa, 2);
                                if (repositorioImpuestos.EsImpuestoIntegrado(impuesto1) > 0)
                                {
                                }
                                else
                                    ImpuestosConcepto.Add(Impuesto1);
                            }
                        }

                        bool bImporta2 = false;
                        var impuesto2 = Convert.ToInt32(wRow["COD2_IMP"].ToString());
                        if (!impuestosPorCalcular.ContainsKey(impuesto2))
                        {
                            if (Convert.ToDecimal(wRow["IMP2_ART"]) > 0)
                            {
                                bImporta2 = true;
                                impuestosPorCalcular.Add(impuesto2, Math.Round(Convert.ToDecimal(wRow["IMP2_REG"]), 2));
                            }
                        }
                        else
                        {
                            if (Convert.ToDecimal(wRow["IMP2_ART"]) > 0)
                            {
                                bImporta2 = true;
                                impuestosPorCalcular[impuesto2] += Math.Round(Convert.ToDecimal(wRow["IMP2_REG"]), 2);
                            }
                        }
                        if (bImporta2)
                        {
                            dtCliente.Clear();
                            dtCliente = Repository.FillRecordSet("SELECT CLAVE_CFDI, EN_IMPORTE, TIPO_IMP FROM tblImpuestos WHERE COD_IMP = " + wRow["COD2_IMP"].ToString());
                            if (dtCliente.Rows[0]["TIPO_IMP"].ToString() != "3")
                            {
                                var Impuesto1 = new ImpuestoConcepto();
                                {
                                    Impuesto1.Base = Concepto.Importe;
                                    // When tax 1 taxes tax 2, the stored tax-1 amount is added to
                                    // the line amount to form the base.
                                    if (grava) Impuesto1.Base = Impuesto1.Base + Convert.ToDecimal(wRow["IMP1_REG"]);
                                    Impuesto1.Base = Math.Round(Impuesto1.Base, 6);
                                    Impuesto1.ClaveImpuesto = dtCliente.Rows[0]["CLAVE_CFDI"].ToString();
                                    Impuesto1.Tipo = TipoImpuestos.Traslado;
                                    switch (dtCliente.Rows[0]["EN_IMPORTE"].ToString())
                                    {
                                        case "0": Impuesto1.TipoFactor = "Tasa"; break;
                                        case "1": Impuesto1.TipoFactor = "Cuota"; break;
                                        case "9": Impuesto1.TipoFactor = string.Empty; break;
                                    }
                                    Impuesto1.Tasa = Convert.ToDecimal(wRow["IMP2_ART"]) / 100;
                                    Impuesto1.Importe = Math.Round(Convert.ToDecimal(wRow["IMP2_REG"]), 2);
                                    if (repositorioImpuestos.EsImpuestoIntegrado(impuesto2) > 0)
                                    {
                                    }
                                    else
                                        ImpuestosConcepto.Add(Impuesto1);
                                }
                            }
                        }

                        #region Retenciones IVA e ISR

                        if (Convert.ToDecimal(wRow["IMP_RETIVA"].ToString()) > 0)
                        {
                            // As with invoices, a line without a transferred 002 tax uses the
                            // line amount less any itemized discount, as for ISR.
                            var impuestoContent = ImpuestosConcepto.Where(x => x.ClaveImpuesto == "002").Where(x => x.Tipo == TipoImpuestos.Traslado).FirstOrDefault();
                            // The retention rate comes from the return header, and the amount from
                            // the return line.
                            strConsulta = "SELECT * FROM tblEncDevolucion WHERE FOL_DEV = '" + strFolioSql + "'";
                            dtServ = Repository.FillRecordSet(strConsulta);
                            var impuestoConceptoIVA = new ImpuestoConcepto();
                            impuestoConceptoIVA.Base = Math.Round(impuestoContent != null ? impuestoContent.Base : (bDescuentoDesglosado ? Concepto.Importe - Concepto.Descuento : Concepto.Importe), 6);
                            impuestoConceptoIVA.ClaveImpuesto = "002";
                            impuestoConceptoIVA.Tipo = TipoImpuestos.Retenido;
                            impuestoConceptoIVA.TipoFactor = "Tasa";
                            impuestoConceptoIVA.Tasa = Convert.ToDecimal(dtServ.Rows[0]["PORC_RETIVA"]) / 100;
                            impuestoConceptoIVA.Importe = Math.Round(Convert.ToDecimal(wRow["IMP_RETIVA"]), 2);//Calcular importe retenido
                            if (impuestoConceptoIVA.Importe > 0) ImpuestosConcepto.Add(impuestoConceptoIVA);
                        }
                        if (Convert.ToDecimal(wRow["IMP_RETISR"].ToString()) > 0)
                        {
                            strConsulta = "SELECT * FROM tblEncDevolucion WHERE FOL_DEV = '" + strFolioSql + "'";
                            dtServ = Repository.FillRecordSet(strConsulta);
                            var impuestoConceptoISR = new ImpuestoConcepto();
                            if (bDescuentoDesglosado)
                                impuestoConceptoISR.Base = Concepto.Importe - Concepto.Descuento;
                            else
                                impuestoConceptoISR.Base = Concepto.Importe;
                            impuestoConceptoISR.ClaveImpuesto = "001";
                            impuestoConceptoISR.Tipo = TipoImpuestos.Retenido;
                            impuestoConceptoISR.TipoFactor = "Tasa";
                            impuestoConceptoISR.Tasa = Convert.ToDecimal(dtServ.Rows[0]["PORC_RETISR"]) / 100;
                            impuestoConceptoISR.Importe = Math.Round(Convert.ToDecimal(wRow["IMP_RETISR"]), 2);//Calcular importe retenido
                            if (impuestoConceptoISR.Importe > 0) ImpuestosConcepto.Add(impuestoConceptoISR);
                        }

                        #endregion
                        #endregion
                        // Returns always attach the tax list, even when it is empty.
                        Concepto.Impuestos = ImpuestosConcepto;
                        ConceptosCFDI.Add(Concepto);
                    }
                    CFDi.Conceptos = ConceptosCFDI;
                }
                #endregion
                else
                {
                    // Charge and credit documents produce a single concept, priced at the header
                    // subtotal with quantity 1.
                    dtRenFacturasRen = Repository.FillRecordSet("SELECT * FROM tblRenCargosAbonos WHERE FOL_DOC = '" + strFolioSql + "'");
                    var concepto = new ConceptoV33();
                    dSenPrecio = Convert.ToDecimal(dtEncFacturasEnc.Rows[0]["SUB_DOC"].ToString());//precio unitario que debe mostrar
                    concepto.ValorUnitario = dSenPrecio;
                    concepto.Importe = dSenPrecio;
                    concepto.Descripcion = Repository.ExecuteScalar<string>("SELECT DES_CON FROM tblConceptos INNER JOIN tblEncCargosAbonos on tblConceptos.COD_CON = tblEncCargosAbonos.COD_CON WHERE tblEncCargosAbonos.FOL_DOC='" + strFolioSql + "'");
                    concepto.Unidad = "PZA";
                    concepto.Cantidad = 1;
                    concepto.Clave = "0";
                    SubTotalCalculado += dSenPrecio;
                    decGenDescImporteGlobal += concepto.Importe;
                    // A fixed product key and unit key are used for every charge or credit
                    // concept.
                    concepto.ClaveProdServ = "84111506";
                    concepto.ClaveDeUnidad = "ACT";

                    // Type 7 replaces the concept text from the catalog with a fixed
                    // advance-payment description.
                    if (strTipoDocto == "7") concepto.Descripcion = "Anticipo del bien o servicio";

                    var dtRenCA = Repository.FillRecordSet("SELECT POR_IMP, IVA_DOC, IMP_DOC-IVA_DOC AS IMP_SINIMP FROM tblEncCargosAbonos WHERE FOL_DOC = '" + strFolioSql + "'");
                   
                    var imp1 = new List<ImpuestoConcepto>();
                    #region Impuestos
                    if (Convert.ToDecimal(dtRenCA.Rows[0]["IVA_DOC"].ToString()) > 0)
                    {
                        // The tax code is the first type-1 tax whose percentage equals the
                        // document's POR_IMP. If no tax matches, Rows[0] throws.
                        var wPor_imp = Convert.ToInt32(Repository.FillRecordSet("SELECT COD_IMP FROM tblImpuestos WHERE TIPO_IMP = 1 AND POR_IMP = " + dtRenCA.Rows[0]["POR_IMP"].ToString()).Rows[0]["COD_IMP"]);
                        var dtTmpImp = Repository.FillRecordSet("SELECT CLAVE_CFDI, EN_IMPORTE, TIPO_IMP FROM tblImpuestos WHERE COD_IMP = " + wPor_imp.ToString());
                        if (!impuestosPorCalcular.ContainsKey(wPor_imp)) impuestosPorCalcular.Add(wPor_imp, Math.Round(Convert.ToDecimal(dtRenCA.Rows[0]["IVA_DOC"]), 2)); else impuestosPorCalcular[wPor_imp] += Math.Round(Convert.ToDecimal(dtRenCA.Rows[0]["IVA_DOC"]), 2);
                        if (dtTmpImp.Rows[0]["TIPO_IMP"].ToString() != "3")
                        {
                            var Impuesto = new ImpuestoConcepto();
                            // The base is the document amount less its IVA, and the tax amount is
                            // the stored IVA as-is.
                            Impuesto.Base = Math.Round(Convert.ToDecimal(dtRenCA.Rows[0]["IMP_SINIMP"]), 6);
                            Impuesto.ClaveImpuesto = dtTmpImp.Rows[0]["CLAVE_CFDI"].ToString();
                            Impuesto.Tipo = TipoImpuestos.Traslado;
                            switch (dtTmpImp.Rows[0]["EN_IMPORTE"].ToString())
                            {
                                case "0": Impuesto.TipoFactor = "Tasa"; break;
                                case "1": Impuesto.TipoFactor = "Cuota"; break;
                                case "9": Impuesto.TipoFactor = string.Empty; break;
                            }
                            Impuesto.Tasa = Convert.ToDecimal(dtRenCA.Rows[0]["POR_IMP"]) / 100;
                            Impuesto.Importe = Convert.ToDecimal(dtRenCA.Rows[0]["IVA_DOC"]);
                            imp1.Add(Impuesto);
                        }
                    }
                    #endregion
                    if (imp1.Count() > 0) concepto.Impuestos = imp1;

                    ConceptosCFDI.Add(concepto);
                }
                CFDi.Conceptos = ConceptosCFDI;
            }
            #endregion
            // The discount node is attached only when itemized discounts are on and total more
            // than zero, rounded to cents.
            if (InformacionDeDescuento.TotalDescuento > 0 && bDescuentoDesglosado)
            {
                InformacionDeDescuento.TotalDescuento = Math.Round(InformacionDeDescuento.TotalDescuento, 2);
                CFDi.InformacionDeDescuento = InformacionDeDescuento;
            } else CFDi.InformacionDeDescuento = null;
            #endregion

            if (bDescuentoDesglosado)
            {
                CFDi.SubTotal = decGenDescImporteGlobal;
            }
            else
            {
                CFDi.SubTotal = decGenDescImporteGlobal;
            }

            #region Emisor

            //Obtenimos los datos del emisor.
            CFDi.Emisor = CacheFacturacion.ObtenerEmisor(Repository.ConnectionString, Repository.Provider.CreateConnection() is System.Data.OleDb.OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc", dtEncFacturasEnc.Rows[0]["COD_EMPRESA"].ToString());

            #endregion
            #region Receptor
            string sWhere = string.Empty;

            // The inner joins to city, state and country mean that a customer missing any of those
            // rows yields no row, and Rows[0] then throws.
            sWhere = "SELECT tblCatClientes.NOM_CLI, tblCatClientes.RFC_CLI, tblCatClientes.CALL_NUM, tblCatClientes.COP_CLI, tblCatClientes.COL_CLI, tblCiudad.DES_CID, tblCiudad.MUN_CID, tblEstado.DES_EST, tblPais.DES_PAIS, tblCatClientes.NUM_EXT, tblCatClientes.NUM_INT, tblPais.NOM_PAIS, tblCatClientes.RIF_CFDI FROM tblCatClientes\r\n                        INNER JOIN tblCiudad on tblCatClientes.COD_CID = tblCiudad.COD_CID\r\n                        INNER JOIN tblEstado  on tblCatClientes.COD_EST = tblEstado.COD_EST\r\n                        INNER JOIN tblPais on tblCatClientes.COD_PAIS = tblPais.COD_PAIS\r\n                         WHERE COD_CLI = '" + dtEncFacturasEnc.Rows[0]["COD_CLI"].ToString().Replace("'", "''") + "'";
            dtCliente = Repository.FillRecordSet(sWhere);
            var Receptor = new ReceptorV3();
            Receptor.RazonSocial = dtCliente.Rows[0]["NOM_CLI"].ToString();
            Receptor.RFC = dtCliente.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "").Replace("_", "");
            Receptor.Email = strEmails;
            // Any country code other than MEX fills residence and foreign tax id.
            if (!dtCliente.Rows[0]["NOM_PAIS"].ToString().Equals("MEX"))
            {
                Receptor.PaisResidencia = dtCliente.Rows[0]["NOM_PAIS"].ToString();
                Receptor.ClaveTributariaExterior = dtCliente.Rows[0]["RIF_CFDI"].ToString();
            }

            if (strTipoDocto == "4")
            {
                // For returns the CFDI use is looked up from the original invoice, then set to
                // G02.
                sWhere = "SELECT tblFacturasEnc.USO_CFDI FROM tblFacturasEnc INNER JOIN tblEncDevolucion ON tblFacturasEnc.FOLIO_FAC = tblEncDevolucion.FOLIO_FACT WHERE tblEncDevolucion.FOL_DEV = '" + strFolioSql + "'";
                var dtGralVentas = Repository.FillRecordSet(sWhere);
                Receptor.UsoCFDi = dtGralVentas.Rows[0]["USO_CFDI"].ToString();
                if (strTipoDocto == "4") Receptor.UsoCFDi = "G02";
                if (string.IsNullOrEmpty(Receptor.UsoCFDi)) Receptor.UsoCFDi = "P01";
            }
            else if (strTipoDocto == "2" || strTipoDocto == "3")
            {
                // For types 2 and 3, the use comes from the invoice that billed the referenced
                // sales note. Type 2 then takes G02. An empty value becomes P01.
                sWhere = "SELECT NF.FOLIO_FACT, FE.USO_CFDI FROM tblRenCargosAbonos AS CA  INNER JOIN tblNotasporFactura AS NF ON CA.FOL_REF = NF.FOLIO_NV INNER JOIN tblFacturasEnc AS FE ON FE.FOLIO_FAC = NF.FOLIO_FACT WHERE CA.FOL_DOC = '" + strFolioSql + "'";
                var dtGralVentas = Repository.FillRecordSet(sWhere);
                Receptor.UsoCFDi = dtGralVentas.Rows[0]["USO_CFDI"].ToString();
                if (strTipoDocto == "2") Receptor.UsoCFDi = "G02";
                if (string.IsNullOrEmpty(Receptor.UsoCFDi)) Receptor.UsoCFDi = "P01";
            }
            else Receptor.UsoCFDi = dtEncFacturasEnc.Rows[0]["USO_CFDI"].ToString();
            // An advance document with no use recorded defaults to P01.
            if (strTipoDocto == "7" && Receptor.UsoCFDi == string.Empty) Receptor.UsoCFDi = "P01";

            var DomicilioFiscal = new DomicilioFiscal();
            DomicilioFiscal.Calle = dtCliente.Rows[0]["CALL_NUM"].ToString();
            // Empty postal code and interior number become null rather than empty strings.
            DomicilioFiscal.CodigoPostal = string.IsNullOrEmpty(dtCliente.Rows[0]["COP_CLI"].ToString()) ? null : dtCliente.Rows[0]["COP_CLI"].ToString();
            DomicilioFiscal.Colonia = dtCliente.Rows[0]["COL_CLI"].ToString();
            DomicilioFiscal.Ciudad = dtCliente.Rows[0]["DES_CID"].ToString();
            // An empty municipality falls back to the city name.
            DomicilioFiscal.Localidad = string.IsNullOrEmpty(dtCliente.Rows[0]["MUN_CID"].ToString()) ? dtCliente.Rows[0]["DES_CID"].ToString() : dtCliente.Rows[0]["MUN_CID"].ToString();
            DomicilioFiscal.EntidadFederativa = dtCliente.Rows[0]["DES_EST"].ToString();
            DomicilioFiscal.Pais = dtCliente.Rows[0]["DES_PAIS"].ToString();
            DomicilioFiscal.NumeroExterior = dtCliente.Rows[0]["NUM_EXT"].ToString();
            DomicilioFiscal.NumeroInterior = string.IsNullOrEmpty(dtCliente.Rows[0]["NUM_INT"].ToString()) ? null : dtCliente.Rows[0]["NUM_INT"].ToString();
            Receptor.Domicilio = DomicilioFiscal;
            CFDi.Receptor = Receptor;

            #endregion

            #region Impuestos del comprobante
            /*--------------------------------------------Comprobante Impuestos Inicio------------------------------------------------- */
            var ComprobanteImpuestos = new ComprobanteImpuestos();
            decimal sPor_imp_cfd = 0;

            var ComprobanteImpuestosTraslados = new List<ComprobanteImpuestosTraslado>();
            var ComprobanteImpuestosRetencions = new List<ComprobanteImpuestosRetencion>();

            var ComprobanteImpuestosTrasladosConsolidado = new List<ComprobanteImpuestosTraslado>();
            var ComprobanteImpuestosRetencionsConsolidado = new List<ComprobanteImpuestosRetencion>();

            /* Impuestos Locales - Servicios - INICIO*/
            ImpuestosLocales ImpuestosLocales = null;

            var ImpuestosLocalesTrasladosLs = new List<ImpuestosLocalesTrasladosLocales>();
            var ImpuestosLocalesRetencionesLs = new List<ImpuestosLocalesRetencionesLocales>();

            /* Impuestos Locales - Servicios - FIN*/

            var content = new ComprobanteImpuestosRetencion();
            var content1 = new ComprobanteImpuestosRetencion();

            /*Cálculo de retenciones por concepto*/
            foreach (ConceptoV33 wCalPorCon in CFDi.Conceptos)
            {
                foreach (ImpuestoConcepto wImpCon in wCalPorCon.Impuestos)
                {
                    if (wImpCon.Tipo == TipoImpuestos.Retenido)
                    {
                        if (wImpCon.ClaveImpuesto == "002")
                        {
                            content.Importe += Convert.ToDecimal(wImpCon.Importe);
                            content.Impuesto = ComprobanteImpuestosRetencionImpuesto.IVA;
                            content.Tasa = wImpCon.Tasa;
                            content.Nombre = "IVA " + wImpCon.Tasa + "%";
                            content.TipoFactor = "Tasa";
                        }

                        if (wImpCon.ClaveImpuesto == "001")
                        {
                            content1.Importe += Convert.ToDecimal(wImpCon.Importe);
                            content1.Impuesto = ComprobanteImpuestosRetencionImpuesto.ISR;
                            content1.Tasa = wImpCon.Tasa;
                            content1.Nombre = "ISR " + wImpCon.Tasa + "%";
                            content1.TipoFactor = "Tasa";
                        }
                    }
                }
            }

            // Each aggregate is added only when its sum is positive.
            if (content.Importe > 0)
                ComprobanteImpuestosRetencions.Add(content);

            if (content1.Importe > 0)
                ComprobanteImpuestosRetencions.Add(content1);

            DataTable dtRetISRIVASer;
            // Service invoices also add retentions built from the service header, with names using
            // the whole percentage, such as "IVA 4%".
            if (boolEsServicio)
            {
                dtRetISRIVASer = Repository.FillRecordSet("SELECT PORC_RETIVA, IMP_RETIVA, PORC_RETISR, IMP_RETISR FROM tblFacturasServ WHERE FOLIO_FAC = '" + strFolioSql + "'");

                var impuestoContenidoIVA = new ComprobanteImpuestosRetencion();
                impuestoContenidoIVA.Importe = Convert.ToDecimal(dtRetISRIVASer.Rows[0]["IMP_RETIVA"].ToString());
                impuestoContenidoIVA.Impuesto = ComprobanteImpuestosRetencionImpuesto.IVA;
                impuestoContenidoIVA.Tasa = Convert.ToDecimal(dtRetISRIVASer.Rows[0]["PORC_RETIVA"]) / 100;
                impuestoContenidoIVA.Nombre = "IVA " + (Convert.ToInt32(dtRetISRIVASer.Rows[0]["PORC_RETIVA"])) + "%";
                impuestoContenidoIVA.TipoFactor = "Tasa";
                if (impuestoContenidoIVA.Importe > 0) ComprobanteImpuestosRetencions.Add(impuestoContenidoIVA);

                var impuestoContenidoISR = new ComprobanteImpuestosRetencion();
                impuestoContenidoISR.Importe = Convert.ToDecimal(dtRetISRIVASer.Rows[0]["IMP_RETISR"].ToString());
                impuestoContenidoISR.Impuesto = ComprobanteImpuestosRetencionImpuesto.ISR;
                impuestoContenidoISR.Tasa = Convert.ToDecimal(dtRetISRIVASer.Rows[0]["PORC_RETISR"]) / 100;
                impuestoContenidoISR.Nombre = "ISR " + (Convert.ToInt32(dtRetISRIVASer.Rows[0]["PORC_RETISR"])) + "%";
                impuestoContenidoISR.TipoFactor = "Tasa";
                if (impuestoContenidoISR.Importe > 0) ComprobanteImpuestosRetencions.Add(impuestoContenidoISR);

                // Reads both taxes of the service record with their type descriptions and flags.
                // Only the first row is used.
                dtServ = Repository.FillRecordSet("SELECT TI.DES_TIPO, TS.COD_IMPTO, TS.PORC_IMPTO, TS.IMP_IMPTO, TS.COD_IMPTO2, TS.PORC_IMPTO2, TS.IMP_IMPTO2, TS.PORC_RETIVA, TS.IMP_RETIVA, TS.PORC_RETISR, TS.IMP_RETISR, T1.TIPO_IMP, T2.TIPO_IMP AS TIPO_IMP2, T2.DES_IMP AS DES_TIPO2, TI2.DES_TIPO AS TIPOIMP2, T1.DES_IMP AS DES_TIPO1, TI.DES_TIPO AS TIPOIMP1, T1.EN_IMPORTE AS EN_IMPORTE1, T2.EN_IMPORTE AS EN_IMPORTE2, T1.INTEGRA_IMP AS INTEGRA_IMP1, T2.INTEGRA_IMP AS INTEGRA_IMP2 FROM ((( tblFacturasServ AS TS JOIN tblImpuestos AS T1 ON TS.COD_IMPTO = T1.COD_IMP) JOIN tblTipoImpuesto AS TI ON T1.TIPO_IMP = TI.COD_TIPO) JOIN tblImpuestos AS T2 ON T2.COD_IMP = TS.COD_IMPTO2) JOIN tblTipoImpuesto AS TI2 ON T2.TIPO_IMP = TI2.COD_TIPO WHERE FOLIO_FAC = '" + strFolioSql + "'");

                // A local tax 1 goes to the complement list, creating the complement on first use.
                if (dtServ.Rows[0]["TIPO_IMP"].ToString() == "3")
                {
                    if (ImpuestosLocales == null) ImpuestosLocales = new ImpuestosLocales();
                    var oImpLocTr = new ImpuestosLocalesTrasladosLocales();
                    oImpLocTr.Importe = Convert.ToDecimal(dtServ.Rows[0]["IMP_IMPTO"].ToString());
                    try
                    {
                        // When the dictionary holds this tax code, its summed amount replaces the
                        // header amount. A missing key throws, the exception is swallowed, and the
                        // header amount stays.
                        oImpLocTr.Importe = impuestosPorCalcular[Convert.ToInt32(dtServ.Rows[0]["COD_IMPTO"])];
                    }
                    catch (Exception) { }

                    oImpLocTr.ImpLocTrasladado = dtServ.Rows[0]["DES_TIPO1"].ToString();
                    oImpLocTr.TasadeTraslado = Convert.ToDecimal(dtServ.Rows[0]["PORC_IMPTO"].ToString()) / 100;
                    ImpuestosLocalesTrasladosLs.Add(oImpLocTr);
                }
                else if (dtServ.Rows[0]["TIPOIMP1"].ToString() != "EXENTO")
                {
                    if (dtServ.Rows[0]["DES_TIPO1"].ToString().Contains("IVA") || (dtServ.Rows[0]["DES_TIPO1"].ToString().Contains("IEPS") && !Math.Abs(Convert.ToInt32(dtServ.Rows[0]["INTEGRA_IMP2"])).Equals(1)))
                    {
                        var bIvaExiste = false;
                        foreach (ComprobanteImpuestosTraslado imp in ComprobanteImpuestosTraslados)
                        {
                            // An existing transfer whose rate equals the raw percentage is merged.
                            // Otherwise a new transfer is built below.
                            if (imp.Tasa == Convert.ToDecimal(dtServ.Rows[0]["PORC_IMPTO"].ToString()))
                            {
                                bIvaExiste = true;
                                imp.Importe += Convert.ToDecimal(dtServ.Rows[0]["IMP_IMPTO"]);
                                try
                                {
                                    imp.Importe = impuestosPorCalcular[Convert.ToInt32(dtServ.Rows[0]["COD_IMPTO"])];
                                }
                                catch (Exception) { }
                                break;
                            }
                        }

                        if (!bIvaExiste)
                        {
                            var impuestoIVA = new ComprobanteImpuestosTraslado();
                            impuestoIVA.Importe = Convert.ToDecimal(dtServ.Rows[0]["IMP_IMPTO"].ToString());
                            try
                            {
                                impuestoIVA.Importe = impuestosPorCalcular[Convert.ToInt32(dtServ.Rows[0]["COD_IMPTO"])];
                            }
                            catch (Exception) { }
                            switch (dtServ.Rows[0]["EN_IMPORTE1"].ToString())
                            {
                                case "0": impuestoIVA.TipoFactor = "Tasa"; break;
                                case "1": impuestoIVA.TipoFactor = "Cuota"; break;
                                case "9": impuestoIVA.TipoFactor = string.Empty; break;
                            }
                            impuestoIVA.Tasa = Convert.ToDecimal(dtServ.Rows[0]["PORC_IMPTO"].ToString()) / 100;
                            // The tax kind is parsed case-insensitively from the type description,
                            // so it must name a ComprobanteImpuestosTrasladoImpuesto member.
                            impuestoIVA.Impuesto = (ComprobanteImpuestosTrasladoImpuesto)Enum.Parse(typeof(ComprobanteImpuestosTrasladoImpuesto), dtServ.Rows[0]["TIPOIMP1"].ToString(), true);

                            // For tax 1, a zero amount is still added. The tax-2 branch below
                            // requires a positive amount.
                            if (impuestoIVA.Importe >= 0) ComprobanteImpuestosTraslados.Add(impuestoIVA);
                        }
                    }

                    if (dtServ.Rows[0]["DES_TIPO1"].ToString().Contains("ISR"))
                    {
                        var bExisteISR = false;
                        foreach (ComprobanteImpuestosRetencion ret in ComprobanteImpuestosRetencions)
                        {
                            // An existing retention matches when its name starts like the type
                            // description and contains the percentage text, for example "ISR 10%"
                            // against ISR and 10.
                            if (ret.Nombre.Substring(0, 3).Contains(dtServ.Rows[0]["DES_TIPO1"].ToString().Substring(0, 3)) && ret.Nombre.Contains(dtServ.Rows[0]["PORC_IMPTO"].ToString()))
                            {
                                bExisteISR = true;
                                ret.Importe += Convert.ToDecimal(dtServ.Rows[0]["IMP_IMPTO"]);
                                try
                                {
                                    ret.Importe = impuestosPorCalcular[Convert.ToInt32(dtServ.Rows[0]["COD_IMPTO"])];
                                }
                                catch (Exception) { }
                                break;
                            }

                        }

                        if (!bExisteISR)
                        {
                            if (dtServ.Rows[0]["DES_TIPO1"].ToString().Substring(0, 3).Contains("IVA"))
                            {
                                var impuestoContenido = new ComprobanteImpuestosRetencion();
                                impuestoContenido.Importe = Convert.ToDecimal(dtServ.Rows[0]["IMP_IMPTO"].ToString());
                                try
                                {
                                    impuestoContenido.Importe = impuestosPorCalcular[Convert.ToInt32(dtServ.Rows[0]["COD_IMPTO"])];
                                }
                                catch (Exception) { }
                                impuestoContenido.Nombre = "IVA " + (Convert.ToInt32(dtServ.Rows[0]["PORC_IMPTO"])) + "%";
                                impuestoContenido.Impuesto = ComprobanteImpuestosRetencionImpuesto.IVA;
                                if (impuestoContenido.Importe > 0) ComprobanteImpuestosRetencions.Add(impuestoContenido);
                            }

                            if (dtServ.Rows[0]["DES_TIPO1"].ToString().Substring(0, 3).Contains("ISR"))
                            {
                                var impuestoContenido = new ComprobanteImpuestosRetencion();
                                impuestoContenido.Importe = Convert.ToDecimal(dtServ.Rows[0]["IMP_IMPTO"].ToString());
                                try
                                {
                                    impuestoContenido.Importe = impuestosPorCalcular[Convert.ToInt32(dtServ.Rows[0]["COD_IMPTO"])];
                                }
                                catch (Exception) { }
                                impuestoContenido.Nombre = "ISR " + (Convert.ToInt32(dtServ.Rows[0]["PORC_IMPTO"])) + "%";
                                impuestoContenido.Impuesto = ComprobanteImpuestosRetencionImpuesto.ISR;
                                if (impuestoContenido.Importe > 0) ComprobanteImpuestosRetencions.Add(impuestoContenido);
                            }
                        }
                    }
                }

                // Tax 2 follows the same rules as tax 1, using the second set of columns.
                if (dtServ.Rows[0]["TIPO_IMP2"].ToString() == "3")
                {
                    if (ImpuestosLocales == null) ImpuestosLocales = new ImpuestosLocales();
                    var oImpLocTr = new ImpuestosLocalesTrasladosLocales();
                    oImpLocTr.Importe = Convert.ToDecimal(dtServ.Rows[0]["IMP_IMPTO2"].ToString());
                    try
                    {
                        oImpLocTr.Importe = impuestosPorCalcular[Convert.ToInt32(dtServ.Rows[0]["COD_IMPTO2"])];
                    }
                    catch (Exception) { }
                    oImpLocTr.ImpLocTrasladado = dtServ.Rows[0]["DES_TIPO2"].ToString();
                    oImpLocTr.TasadeTraslado = Convert.ToDecimal(dtServ.Rows[0]["PORC_IMPTO2"].ToString()) / 100;

                    ImpuestosLocalesTrasladosLs.Add(oImpLocTr);
                }
                else if (dtServ.Rows[0]["TIPOIMP2"].ToString() != "EXENTO")
                {
                    if (dtServ.Rows[0]["DES_TIPO2"].ToString().Contains("IVA") || (dtServ.Rows[0]["DES_TIPO2"].ToString().Contains("IEPS") && !Math.Abs(Convert.ToInt32(dtServ.Rows[0]["INTEGRA_IMP2"])).Equals(1)))
                    {
                        var bIvaExiste = false;
                        foreach (ComprobanteImpuestosTraslado imp in ComprobanteImpuestosTraslados)
                        {
                            if (imp.Tasa == Convert.ToDecimal(dtServ.Rows[0]["PORC_IMPTO2"].ToString()))
                            {
                                bIvaExiste = true;
                                imp.Importe += Convert.ToDecimal(dtServ.Rows[0]["IMP_IMPTO2"]);
                                try
                                {
                                    imp.Importe = impuestosPorCalcular[Convert.ToInt32(dtServ.Rows[0]["COD_IMPTO2"])];
                                }
                                catch (Exception) { }
                                break;
                            }
                        }

                        if (!bIvaExiste)
                        {
                            var impuestoIVA = new ComprobanteImpuestosTraslado();
                            impuestoIVA.Importe = Convert.ToDecimal(dtServ.Rows[0]["IMP_IMPTO2"].ToString());
                            try
                            {
                                impuestoIVA.Importe = impuestosPorCalcular[Convert.ToInt32(dtServ.Rows[0]["COD_IMPTO2"])];
                            }
                            catch (Exception) { }
                            switch (dtServ.Rows[0]["EN_IMPORTE2"].ToString())
                            {
                                case "0": impuestoIVA.TipoFactor = "Tasa"; break;
                                case "1": impuestoIVA.TipoFactor = "Cuota"; break;
                                case "9": impuestoIVA.TipoFactor = string.Empty; break;
                            }
                            impuestoIVA.Tasa = Convert.ToDecimal(dtServ.Rows[0]["PORC_IMPTO2"].ToString()) / 100;
                            impuestoIVA.Impuesto = (ComprobanteImpuestosTrasladoImpuesto)Enum.Parse(typeof(ComprobanteImpuestosTrasladoImpuesto), dtServ.Rows[0]["TIPOIMP2"].ToString(), true);

                            if (impuestoIVA.Importe > 0) ComprobanteImpuestosTraslados.Add(impuestoIVA);
                        }
                    }

                    if (dtServ.Rows[0]["DES_TIPO2"].ToString().Contains("ISR"))
                    {
                        var bExisteISR = false;
                        foreach (ComprobanteImpuestosRetencion ret in ComprobanteImpuestosRetencions)
                        {
                            if (ret.Nombre.Substring(0, 3).Contains(dtServ.Rows[0]["DES_TIPO2"].ToString().Substring(0, 3)) && ret.Nombre.Contains(dtServ.Rows[0]["PORC_IMPTO2"].ToString()))
                            {
                                bExisteISR = true;
                                ret.Importe += Convert.ToDecimal(dtServ.Rows[0]["IMP_IMPTO2"]);
                                try
                                {
                                    ret.Importe = impuestosPorCalcular[Convert.ToInt32(dtServ.Rows[0]["COD_IMPTO2"])];
                                }
                                catch (Exception) { }
                                break;
                            }

                        }

                        if (!bExisteISR)
                        {
                            if (dtServ.Rows[0]["DES_TIPO2"].ToString().Substring(0, 3).Contains("IVA"))
                            {
                                var impuestoContenido = new ComprobanteImpuestosRetencion();
                                impuestoContenido.Importe = Convert.ToDecimal(dtServ.Rows[0]["IMP_IMPTO2"].ToString());
                                try
                                {
                                    impuestoContenido.Importe = impuestosPorCalcular[Convert.ToInt32(dtServ.Rows[0]["COD_IMPTO2"])];
                                }
                                catch (Exception) { }
                                impuestoContenido.Nombre = "IVA " + (Convert.ToInt32(dtServ.Rows[0]["PORC_IMPTO2"])) + "%";
                                impuestoContenido.Impuesto = ComprobanteImpuestosRetencionImpuesto.IVA;
                                if (impuestoContenido.Importe > 0) ComprobanteImpuestosRetencions.Add(impuestoContenido);
                            }

                            if (dtServ.Rows[0]["DES_TIPO2"].ToString().Substring(0, 3).Contains("ISR"))
                            {
                                var impuestoContenido = new ComprobanteImpuestosRetencion();
                                impuestoContenido.Importe = Convert.ToDecimal(dtServ.Rows[0]["IMP_IMPTO2"].ToString());
                                try
                                {
                                    impuestoContenido.Importe = impuestosPorCalcular[Convert.ToInt32(dtServ.Rows[0]["COD_IMPTO2"])];
                                }
                                catch (Exception) { }
                                impuestoContenido.Nombre = "ISR " + (Convert.ToInt32(dtServ.Rows[0]["PORC_IMPTO2"])) + "%";
                                impuestoContenido.Impuesto = ComprobanteImpuestosRetencionImpuesto.ISR;
                                if (impuestoContenido.Importe > 0) ComprobanteImpuestosRetencions.Add(impuestoContenido);
                            }
                        }
                    }
                }
            }
            else
            {
                // For non-service documents, each accumulated tax code becomes a transfer or a
                // local tax, carrying its summed amount.
                foreach (KeyValuePair<int, decimal> imp1 in impuestosPorCalcular)
                {
                    dt = Repository.FillRecordSet("SELECT DES_TIPO, POR_IMP, INTEGRA_IMP, TIPO_IMP, DES_IMP, EN_IMPORTE, tblImpuestos.CLAVE_CFDI FROM tblImpuestos JOIN tblTipoImpuesto ON tblImpuestos.TIPO_IMP = tblTipoImpuesto.COD_TIPO WHERE COD_IMP = " + imp1.Key);

                    if (dt.Rows[0]["TIPO_IMP"].ToString() == "3")
                    {
                        if (!boolEsServicio)
                        {
                            if (ImpuestosLocales == null) ImpuestosLocales = new ImpuestosLocales();
                            var oImpLocTr = new ImpuestosLocalesTrasladosLocales();
                            oImpLocTr.Importe = imp1.Value;
                            oImpLocTr.ImpLocTrasladado = dt.Rows[0]["DES_IMP"].ToString();
                            oImpLocTr.TasadeTraslado = Convert.ToDecimal(dt.Rows[0]["POR_IMP"].ToString()) / 100;
                            ImpuestosLocalesTrasladosLs.Add(oImpLocTr);
                        }
                    }
                    else
                    {
                        // Exempt taxes and taxes whose integration flag is 1 or -1 are not
                        // reported as transfers.
                        if (dt.Rows[0]["DES_TIPO"].ToString() != "EXENTO" && Math.Abs(Convert.ToInt32(dt.Rows[0]["INTEGRA_IMP"])).Equals(1) == false)
                        {
                            var impuestoIVA = new ComprobanteImpuestosTraslado();
                            // Here the tax kind is parsed case-sensitively from CLAVE_CFDI.
                            impuestoIVA.Impuesto = (ComprobanteImpuestosTrasladoImpuesto)Enum.Parse(typeof(ComprobanteImpuestosTrasladoImpuesto), dt.Rows[0]["CLAVE_CFDI"].ToString());
                            switch (dt.Rows[0]["EN_IMPORTE"].ToString())
                            {
                                case "0": impuestoIVA.TipoFactor = "Tasa"; break;
                                case "1": impuestoIVA.TipoFactor = "Cuota"; break;
                                case "9": impuestoIVA.TipoFactor = string.Empty; break;
                            }
                            impuestoIVA.Tasa = Convert.ToDecimal(dt.Rows[0]["POR_IMP"]) / 100;
                            impuestoIVA.Importe = imp1.Value;
                            ComprobanteImpuestosTraslados.Add(impuestoIVA);
                        }
                    }
                }
                ComprobanteImpuestos.Traslados = ComprobanteImpuestosTrasladosConsolidado.ToArray();
            }

            if (strTipoDocto == "2")
            {
                // A type 2 document with CON_GRL 'ACLI' replaces all transfers with one IVA entry
                // built from its header.
                dtServ = Repository.FillRecordSet("SELECT IMP_DOC, IVA_DOC, POR_IMP, FOL_GRL, FOL_DOC, FEC_DOC FROM tblEncCargosAbonos WHERE FOL_DOC = '" + strFolioSql.Trim() + "' AND CON_GRL='ACLI'");
                if (dtServ.Rows.Count > 0)
                {
                    ComprobanteImpuestosTraslados.Clear();
                    var impuestoIVA = new ComprobanteImpuestosTraslado();
                    impuestoIVA.Impuesto = ComprobanteImpuestosTrasladoImpuesto.IVA;

                    DataTable dtsImpuestos = Repository.FillRecordSet("SELECT COD_IMP, POR_IMP, EN_IMPORTE FROM tblImpuestos WHERE POR_IMP=" + dtServ.Rows[0]["POR_IMP"] + " ORDER BY COD_IMP;");
                    if (dtsImpuestos.Rows.Count > 0)
                    {
                        switch (dtsImpuestos.Rows[0]["EN_IMPORTE"].ToString())
                        {
                            case "0": impuestoIVA.TipoFactor = "Tasa"; break;
                            case "1": impuestoIVA.TipoFactor = "Cuota"; break;
                            // In this branch EN_IMPORTE 9 also maps to Tasa, and a missing tax row
                            // defaults to Tasa.
                            case "9": impuestoIVA.TipoFactor = "Tasa"; break;
                        }
                    }
                    else
                    {
                        impuestoIVA.TipoFactor = "Tasa";
                    }

                    // With no stored percentage, the rate is derived from amount and IVA: 116 *
                    // 100 / (116 - 16) - 100 = 16, which is rounded and then divided by 100 to
                    // give 0.16.
                    if (Convert.ToDecimal(dtServ.Rows[0]["POR_IMP"]).Equals(0))
                        impuestoIVA.Tasa = Math.Round(Convert.ToDecimal((decimal)dtServ.Rows[0]["IMP_DOC"] * 100 / ((decimal)dtServ.Rows[0]["IMP_DOC"] - (decimal)dtServ.Rows[0]["IVA_DOC"]) - 100), 0);
                    else
                        impuestoIVA.Tasa = Convert.ToDecimal(dtServ.Rows[0]["POR_IMP"]);

                    impuestoIVA.Tasa = impuestoIVA.Tasa / 100;
                    impuestoIVA.Importe = Convert.ToDecimal(dtServ.Rows[0]["IVA_DOC"].ToString());

                    ComprobanteImpuestosTraslados.Add(impuestoIVA);
                    sPor_imp_cfd += impuestoIVA.Importe;
                }
            }
            // Transfers sharing rate and tax kind are merged. Two IVA 0.16 entries of 10 and 6
            // become a single entry of 16.
            foreach (ComprobanteImpuestosTraslado wBuscaTraslado in ComprobanteImpuestosTraslados)
            {
                var cfdiTrasladosBConsolidado = false;
                foreach(var cfdiTraslados in ComprobanteImpuestosTrasladosConsolidado)
                {
                    if (cfdiTraslados.Tasa.Equals(wBuscaTraslado.Tasa) && cfdiTraslados.Impuesto.Equals(wBuscaTraslado.Impuesto))
                    {
                        cfdiTraslados.Importe += wBuscaTraslado.Importe;
                        cfdiTrasladosBConsolidado = true;
                        break;
                    }
                }
                // An unmatched entry with a negative amount is dropped from the consolidated list.
                if (!cfdiTrasladosBConsolidado && wBuscaTraslado.Importe >= 0)
                {
                    var toProductHL = new ComprobanteImpuestosTraslado();
                    toProductHL.Importe = wBuscaTraslado.Importe;
                    toProductHL.TipoFactor = wBuscaTraslado.TipoFactor;
                    toProductHL.Tasa = wBuscaTraslado.Tasa;
                    toProductHL.Impuesto = wBuscaTraslado.Impuesto;
                    ComprobanteImpuestosTrasladosConsolidado.Add(toProductHL);
                }
            }
            ComprobanteImpuestos.Traslados = ComprobanteImpuestosTrasladosConsolidado.ToArray();

            // The totals are summed from the unconsolidated lists, rounding each entry to cents.
            // Retentions pass through an F2 string first.
            ComprobanteImpuestos.TotalImpuestosTrasladados = ComprobanteImpuestosTraslados.Sum(P => Math.Round(P.Importe,2));
            ComprobanteImpuestos.TotalImpuestosTrasladadosSpecified = true;
            ComprobanteImpuestos.TotalImpuestosRetenidos = ComprobanteImpuestosRetencions.Sum(P => Math.Round(Convert.ToDecimal(P.Importe.ToString("F2")),2));
            ComprobanteImpuestos.TotalImpuestosRetenidosSpecified = true;
            ComprobanteImpuestosRetencionsConsolidado = ComprobanteImpuestosRetencions;
            ComprobanteImpuestos.Retenciones = ComprobanteImpuestosRetencionsConsolidado.ToArray();

            // Empty transfer or retention arrays are set to null, so the tax node carries no empty
            // lists.
            if (ComprobanteImpuestos.Traslados.Count().Equals(0)) ComprobanteImpuestos.Traslados = null;
            if (ComprobanteImpuestos.Retenciones.Count().Equals(0)) ComprobanteImpuestos.Retenciones = null;
            CFDi.Impuestos = ComprobanteImpuestos;

            var complemento = new Complemento();
            // The local-tax complement is attached only when some local transfer or retention was
            // collected.
            if (ImpuestosLocalesTrasladosLs.Count > 0 || ImpuestosLocalesRetencionesLs.Count > 0)
            {
                ImpuestosLocales.TotaldeTraslados = ImpuestosLocalesTrasladosLs.Sum(P => P.Importe);
                ImpuestosLocales.TotaldeRetenciones = ImpuestosLocalesRetencionesLs.Sum(P => P.Importe);
                ImpuestosLocales.TrasladosLocales = ImpuestosLocalesTrasladosLs;
                ImpuestosLocales.RetencionesLocales = ImpuestosLocalesRetencionesLs;

                complemento.Complementos.Add(ImpuestosLocales);
                CFDi.Complemento = complemento;
            }

            // The total is subtotal less discount plus transfers less retentions, plus local
            // taxes: 1000 - 100 + 144 - 0 = 1044.00.
            CFDi.TotalFacturar = Math.Round(CFDi.SubTotal - (InformacionDeDescuento.TotalDescuento) + CFDi.Impuestos.TotalImpuestosTrasladados - CFDi.Impuestos.TotalImpuestosRetenidos, 2);
            if (ImpuestosLocales != null) CFDi.TotalFacturar += Math.Round(ImpuestosLocales.TotaldeTraslados - ImpuestosLocales.TotaldeRetenciones, 2);

            /*--------------------------------------------Comprobante Impuestos Fin------------------------------------------------- */
            #endregion

            #region Moneda
            strSql = "SELECT DES_MON, TIP_CAM, ABREVIA FROM tblMonedas WHERE COD_MON = 1";
            // dtCliente now holds the currency row. The currency abbreviation for non-return
            // documents is read from it further down, so no reassignment of dtCliente may come
            // between.
            dtCliente = Repository.FillRecordSet(strSql);
            CFDi.Moneda = dtCliente.Rows[0]["DES_MON"].ToString();
            CFDi.TipoDeCambio = Convert.ToDecimal(dtCliente.Rows[0]["TIP_CAM"]);
            // The exchange rate from tblMonedas is passed through TomarTipoDeCambioDeArchivoIni,
            // and its result is kept.
            CFDi.TipoDeCambio = TomarTipoDeCambioDeArchivoIni(CFDi.TipoDeCambio);
            #endregion

            CFDi.FormaDePagoFactura = "PAGO EN UNA SOLA EXHIBICIÓN.";

            #region Método de pago
            // Service invoices default to PUE. A payment code of 0 or 3 on the service's payment
            // method switches to PPD, and a caller PPD is kept as given.
            if (boolEsServicio)
            {
                if (formaPagoSAT != "PPD")
                {
                    CFDi.MetodoDePago = c_MetodoPago.PUE.ToString();
                    sWhere = "SELECT COD_PAG FROM tblFacturasServ AS FS INNER JOIN tblFormasPago AS FP ON FS.FOLIO_FAC = '" + strFolioSql + "' AND FS.MET_PAGO = FP.COD_FRP";
                    var dtMetodoPagoServ = Repository.FillRecordSet(sWhere);
                    decimal codPago = Convert.ToInt32(dtMetodoPagoServ.Rows[0]["COD_PAG"].ToString());
                    if (codPago.Equals(0m) || codPago.Equals(3m)) CFDi.MetodoDePago = c_MetodoPago.PPD.ToString();
                }
                else
                {
                    CFDi.MetodoDePago = formaPagoSAT;
                }
            }
            else
            {
                // A method supplied by the caller wins. Otherwise it is chosen by document type.
                if (!string.IsNullOrEmpty(formaPagoSAT))
                    CFDi.MetodoDePago = formaPagoSAT;
                else
                {
                    switch (strTipoDocto)
                    {
                        case "1":
                            var dtMetodoPagoFactura = Repository.FillRecordSet("SELECT SAT_MPAGO FROM tblFacturasEnc WHERE FOLIO_FAC = '" + strFolioSql + "'");
                            CFDi.MetodoDePago = dtMetodoPagoFactura.Rows[0]["SAT_MPAGO"].ToString();
                            break;
                        case "3":
                            CFDi.MetodoDePago = c_MetodoPago.PPD.ToString();
                            break;
                        case "2":
                        case "7":
                            CFDi.MetodoDePago = c_MetodoPago.PUE.ToString();
                            break;
                        case "4":
                            sWhere = "SELECT METODO_PAGO FROM tblFacturaElectronica INNER JOIN tblEncDevolucion ON tblFacturaElectronica.Folio_interno = tblEncDevolucion.FOLIO_FACT WHERE tblEncDevolucion.FOL_DEV = '" + strFolioSql + "';";
                            var dtMetodoPagoOrigen = Repository.FillRecordSet(sWhere);
                            // Returns copy PUE or PPD from the original e-invoice. Any other
                            // stored value is read again and mapped to PPD only when it is PPD,
                            // and to PUE in every other case.
                            if (dtMetodoPagoOrigen.Rows[0]["METODO_PAGO"].ToString() == "PUE" || dtMetodoPagoOrigen.Rows[0]["METODO_PAGO"].ToString() == "PPD")
                            {
                                CFDi.MetodoDePago = dtMetodoPagoOrigen.Rows[0]["METODO_PAGO"].ToString() == "PPD" ? c_MetodoPago.PPD.ToString() : c_MetodoPago.PUE.ToString();
                            }
                            else
                            {
                                dtMetodoPagoOrigen.Clear();
                                sWhere = "SELECT FE.METODO_PAGO, FE.CVEPAGO_SAT\r\n                                                FROM tblEncDevolucion AS DEV\r\n                                                INNER JOIN tblFacturaElectronica AS FE ON FE.FOLIO_INTERNO = DEV.FOLIO_FACT\r\n                                        WHERE DEV.FOL_DEV = '" + strFolioSql + "'";
                                dtMetodoPagoOrigen = Repository.FillRecordSet(sWhere);
                                CFDi.MetodoDePago = dtMetodoPagoOrigen.Rows[0]["METODO_PAGO"].ToString() == "PPD" ? c_MetodoPago.PPD.ToString() : c_MetodoPago.PUE.ToString();
                            }
                            break;
                    }
                }
            }
            // Enum.Parse is case-insensitive, but the text must name a c_MetodoPago member or an
            // exception is thrown.
            CFDi.MetodoPago = (c_MetodoPago)Enum.Parse(typeof(c_MetodoPago), CFDi.MetodoDePago, true);
            #endregion

            #region Lugar de expedición
            sWhere = "SELECT CP_EMP, DES_EXPED FROM tblEmpresa JOIN tblExpedicion ON tblEmpresa.EXPEDICION = tblExpedicion.COD_EXPED WHERE COD_EMPRESA = 1";
            var dtExpedicion = Repository.FillRecordSet(sWhere);
            // Place of issue counts as identified only when a row exists and its first column is
            // not the empty string. Otherwise both fields read "No Identificado".
            var bExpedicionIdentificada = !dtExpedicion.Rows.Count.Equals(0) && !dtExpedicion.Rows[0][0].Equals(string.Empty);
            CFDi.LugarExpedicion = bExpedicionIdentificada ? dtExpedicion.Rows[0]["CP_EMP"].ToString() : "No Identificado";
            CFDi.LugarDeExpedicion = bExpedicionIdentificada ? dtExpedicion.Rows[0]["DES_EXPED"].ToString() : "No Identificado";
            #endregion

            // A confirmation code is copied only when it is non-blank.
            if (!dtEncFacturasEnc.Rows[0]["CONF_CFDI"].ToString().Trim().Equals(string.Empty)) CFDi.Confirmacion = dtEncFacturasEnc.Rows[0]["CONF_CFDI"].ToString();

            #region CFDI relacionados
            // Only invoices can carry a substitution folio, because the other header queries
            // return an empty string here.
            strFolioSustituido = dtEncFacturasEnc.Rows[0]["SUSTIT_FACT"].ToString();
            var listaCfdiRelacionados = new List<ComprobanteCfdiRelacionadosCfdiRelacionado>();
            var cfdiRelacionados = new ComprobanteCfdiRelacionados();
            switch (strTipoDocto)
            {
                case "1":
                    // A substituted invoice is related by its stamped UUID and total. The code
                    // also sets the two advance fields shared by the class.
                    if (strFolioSustituido.Length > 0)
                    {
                        var strSustitSql = strFolioSustituido.Replace("'", "''");
                        sWhere = "SELECT TOT_DOC FROM tblFacturasEnc WHERE FOLIO_FAC = '" + strSustitSql + "'";
                        var dtSustituida = Repository.FillRecordSet(sWhere);
                        var importeSustituida = Convert.ToDecimal(dtSustituida.Rows[0]["TOT_DOC"].ToString());
                        sWhere = "SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = '" + strSustitSql + "'";
                        var dtTimbreSustituida = Repository.FillRecordSet(sWhere);
                        var uuidSustituida = dtTimbreSustituida.Rows[0]["TIMBRE_UUID"].ToString();
                        listaCfdiRelacionados.Add(new ComprobanteCfdiRelacionadosCfdiRelacionado { FolioInternoPS = strFolioSustituido + " (SUSTIT.)", UUID = uuidSustituida, Importe = importeSustituida });
                        if (listaCfdiRelacionados.Count > 0)
                        {
                            cfdiRelacionados.CfdiRelacionado = listaCfdiRelacionados.ToArray();
                            cfdiRelacionados.TipoRelacion = "04";
                            CFDi.CfdiRelacionados = cfdiRelacionados;
                            boolGenerarCFDIAnticipo = true;
                            strAnticipos_FolioFactura = strFacturaFolio;
                        }
                    }
                    else
                    {
                        // Without substitution, advance-payment CFDIs found for the folio are
                        // related with type 07.
                        var esFolioAnticipo = RevisarSiEsFolioAnticipo(strFacturaFolio);
                        foreach (DataRow wRowAnticipo in ObtenerFoliosRelacionadosAnticipos(strFacturaFolio, esFolioAnticipo).Rows)
                        {
                            listaCfdiRelacionados.Add(new ComprobanteCfdiRelacionadosCfdiRelacionado { FolioInternoPS = wRowAnticipo["FOLIO_INTERNO"].ToString(), UUID = wRowAnticipo["TIMBRE_UUID"].ToString(), Importe = Convert.ToDecimal(wRowAnticipo["IMP_DOC"].ToString()) });
                        }
                        if (listaCfdiRelacionados.Count > 0)
                        {
                            cfdiRelacionados.CfdiRelacionado = listaCfdiRelacionados.ToArray();
                            cfdiRelacionados.TipoRelacion = "07";
                            CFDi.CfdiRelacionados = cfdiRelacionados;
                            boolGenerarCFDIAnticipo = true;
                            strAnticipos_FolioFactura = strFacturaFolio;
                        }
                        // Service relations are appended to the same list. Their type, for example
                        // TIPO_REL 4 giving "04", replaces any type set above.
                        if (boolEsServicio)
                        {
                            var dtRelacionadosServicio = ObtenerFoliosRelacionadosEsServicio(strFacturaFolio);
                            if (dtRelacionadosServicio.Rows.Count > 0)
                            {
                                foreach (DataRow wRowServicio in dtRelacionadosServicio.Rows)
                                {
                                    listaCfdiRelacionados.Add(new ComprobanteCfdiRelacionadosCfdiRelacionado { FolioInternoPS = wRowServicio["FOLIO"].ToString(), UUID = wRowServicio["UUID"].ToString(), Importe = 0 });
                                }
                                if (listaCfdiRelacionados.Count > 0)
                                {
                                    cfdiRelacionados.CfdiRelacionado = listaCfdiRelacionados.ToArray();
                                    cfdiRelacionados.TipoRelacion = "0" + dtRelacionadosServicio.Rows[0]["TIPO_REL"].ToString();
                                    CFDi.CfdiRelacionados = cfdiRelacionados;
                                }
                            }
                        }
                    }
                    break;
                case "2":
                case "3":
                    sWhere = "SELECT NF.FOLIO_FACT AS FOLIO_REL, IMP_DOC\r\n                                    FROM tblRenCargosAbonos AS CA  INNER JOIN tblNotasporFactura AS NF ON CA.FOL_REF = NF.FOLIO_NV\r\n                                    WHERE CA.FOL_DOC = '" + strFolioSql + "'";
                    var dtNotasRelacionadas = Repository.FillRecordSet(sWhere);
                    // Each referenced note adds one entry for the invoice that billed it, with its
                    // UUID and amount.
                    foreach (DataRow wRowRel in dtNotasRelacionadas.Rows)
                    {
                        var strTimbreSql = "SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = '" + wRowRel["FOLIO_REL"].ToString().Replace("'", "''") + "';";
                        var dtTimbre = Repository.FillRecordSet(strTimbreSql);
                        var uuidRelacionado = dtTimbre.Rows[0]["TIMBRE_UUID"].ToString();
                        var relacionado = new ComprobanteCfdiRelacionadosCfdiRelacionado();
                        relacionado.FolioInternoPS = wRowRel["FOLIO_REL"].ToString();
                        relacionado.UUID = uuidRelacionado;
                        relacionado.Importe = Convert.ToDecimal(wRowRel["IMP_DOC"].ToString());
                        listaCfdiRelacionados.Add(relacionado);
                    }
                    // The relation node is set even when no notes were found. Type 2 uses 01 and
                    // type 3 uses 02.
                    cfdiRelacionados.CfdiRelacionado = listaCfdiRelacionados.ToArray();
                    if (strTipoDocto.Equals("2")) cfdiRelacionados.TipoRelacion = "01"; else cfdiRelacionados.TipoRelacion = "02";
                    CFDi.CfdiRelacionados = cfdiRelacionados;
                    break;
                case "4":
                    var relacionadosDevolucion = new ComprobanteCfdiRelacionados();
                    var strDevSql = "SELECT FOLIO_FACT AS FOLIO_REL, TOT_DEV FROM tblEncDevolucion WHERE tblEncDevolucion.FOL_DEV = '" + strFolioSql + "';";
                    var dtDevolucion = Repository.FillRecordSet(strDevSql);
                    // A return must point to exactly one original invoice, or building stops.
                    if (!dtDevolucion.Rows.Count.Equals(1))
                        throw new Exception("Error: No se encontró el folio relacionado para la Devolución.");
                    var folioRelacionado = dtDevolucion.Rows[0]["FOLIO_REL"].ToString();
                    var relacionadosDev = new List<ComprobanteCfdiRelacionadosCfdiRelacionado>();
                    var relacionadoDev = new ComprobanteCfdiRelacionadosCfdiRelacionado();
                    var dtTimbreDev = Repository.FillRecordSet("SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = '" + folioRelacionado.Replace("'", "''") + "'");
                    relacionadoDev.FolioInternoPS = folioRelacionado;
                    relacionadoDev.UUID = dtTimbreDev.Rows[0]["TIMBRE_UUID"].ToString();
                    relacionadoDev.Importe = Convert.ToDecimal(dtDevolucion.Rows[0]["TOT_DEV"].ToString());
                    relacionadosDev.Add(relacionadoDev);
                    relacionadosDevolucion.TipoRelacion = "03";
                    relacionadosDevolucion.CfdiRelacionado = relacionadosDev.ToArray();
                    CFDi.CfdiRelacionados = relacionadosDevolucion;
                    break;
            }
            #endregion

            #region Tipo de moneda
            if (strTipoDocto == "4")
            {
                // Returns take the currency of the original e-invoice. MN is replaced by the
                // abbreviation of currency code 1.
                strSql = "SELECT TIPO_MONEDA AS ABREVIA FROM tblFacturaElectronica INNER JOIN tblEncDevolucion ON tblFacturaElectronica.Folio_interno = tblEncDevolucion.FOLIO_FACT WHERE tblEncDevolucion.FOL_DEV = '" + strFolioSql + "';";
                var dtMonedaOrigen = Repository.FillRecordSet(strSql);
                CFDi.TipoMonedaAbrev = dtMonedaOrigen.Rows[0]["ABREVIA"].ToString().Trim();
                if (CFDi.TipoMonedaAbrev.Equals("MN"))
                {
                    strSql = "SELECT DES_MON, TIP_CAM, ABREVIA FROM tblMonedas WHERE COD_MON = 1;";
                    var dtMonedaNacional = Repository.FillRecordSet(strSql);
                    CFDi.TipoMonedaAbrev = dtMonedaNacional.Rows[0]["ABREVIA"].ToString().Trim();
                }
            }
            else CFDi.TipoMonedaAbrev = dtCliente.Rows[0]["ABREVIA"].ToString();
            #endregion

            #region Total en letra
            // Totals of 2 or more upper-case the currency name and pluralize it. A total of 1.50
            // keeps the name as stored.
            if (CFDi.TotalFacturar >= 2)
            {
                CFDi.Moneda = CFDi.Moneda.ToUpper().Replace("PESO MEXICANO", "PESOS MEXICANOS");
            }
            #endregion

            CFDi.NotaFactura = dtEncFacturasEnc.Rows[0]["NOTA"].ToString();

            var Remisiones = new List<string>();
            #region Notas de venta
            if (imprimirNotasVenta)
            {
                switch (strTipoDocto)
                {
                    case "1":
                        if (bOmitirNotasVenta) { break; }
                        // Each note is listed as folio followed by total, subtotal and IVA, for
                        // example "NV10($116.00 $100.00 $16.00)".
                        strSql = "SELECT FOL_GRL AS FOLIO_NV, ROUND(TOT_DOC,2) AS TOT_DOC, ROUND(SUB_DOC+IMPTO_INT,2) AS SUB_DOC, ROUND(IVA_DOC,2) AS IVA_DOC FROM tblGralVentas INNER JOIN tblNotasPorFactura ON tblGralVentas.REF_DOC = tblNotasPorFactura.FOLIO_NV WHERE tblNotasPorFactura.FOLIO_FACT = '" + strFolioSql + "';";
                        var dtGralVentas = Repository.FillRecordSet(strSql);
                        foreach (DataRow wRw in dtGralVentas.Rows)
                            Remisiones.Add(wRw["FOLIO_NV"].ToString() + "($" + wRw["TOT_DOC"].ToString() + " $" + wRw["SUB_DOC"].ToString() + " $" + wRw["IVA_DOC"].ToString() + ")");
                        break;
                    default:
                        // Other document types list distinct note folios from charge/credit rows
                        // whose general folio equals this folio.
                        strSql = "SELECT DISTINCT tblRenCargosAbonos.FOL_REF AS FOLIO_NV\r\n                                FROM tblEncCargosAbonos JOIN tblRenCargosAbonos ON tblEncCargosAbonos.FOL_DOC = tblRenCargosAbonos.FOL_DOC \r\n                                WHERE tblEncCargosAbonos.FOL_GRL = '" + strFolioSql + "'";
                        var dtGralVentas1 = Repository.FillRecordSet(strSql);
                        foreach (DataRow row in dtGralVentas1.Rows) 
                            Remisiones.Add(row["FOLIO_NV"].ToString());
                        break;
                }
            }
            #endregion

            CFDi.NotaDeVentas = Remisiones;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;


            // Types T and P drop terms, taxes, payment form and method. Type N drops terms and
            // taxes.
            switch (CFDi.TipoDeComprobante)
            {
                case "T":
                case "P":
                    CFDi.CondicionesDePago = null;
                    CFDi.Impuestos = null;
                    CFDi.FormaPago = null;
                    CFDi.MetodoDePago = null;
                    break;
                case "N":
                    CFDi.CondicionesDePago = null;
                    CFDi.Impuestos = null;
                    break;
                default:
                    break;
            }
            return CFDi;
        }


        #endregion
    }
}
