/*
 * Builds the CFDI 4.0 payment receipt for a payment document, together with the per-invoice
 * entries of its payments. GeneraPagos_PACIFIC fills a fixed header, then the issuer and receiver
 * through the helpers shared with the advance note. It then groups the document's cash lines by
 * SAT payment form; each group becomes one payment in the complement, with one DocumentoPagado
 * entry per paid invoice or uninvoiced note. DocumentoPagado reads each entry's UUID, currency and
 * method and, for PPD, the instalment number and balances from earlier stamped payments. The
 * payment folio is escaped once and passed on already escaped, and DocumentoPagado embeds it as it
 * comes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LorroRo.Models;

namespace LorroRo
{
    public partial class CFDiBuilderV4
    {
        /// <summary>
        /// CFDI 4.0 payment receipt ("P", currency XXX, zero totals, one concept "Pago", object of tax 01) for the payment
        /// document strFacturaFolio (tblEncCargosAbonos): one payment per SAT payment form of its cash lines, each listing
        /// the invoices (or notes never invoiced) it pays, with the instalment and the balances before and after.
        /// </summary>
        private CFDiRequestV4 GeneraPagos_PACIFIC(string strFacturaFolio, string strTipoDocto, string strEmails, bool bRevisaFacturasPendientes, bool bDescuentoDesglosado, string formaPagoSAT, string cuentaPago, bool imprimirNotasVenta, string UsoCFDI)
        {
            CFDiRequestV4 cfdi = new CFDiRequestV4();
            ParametrosGenerales parametros = Repository.GetEmpresaParametrosGenerales();
            // Escaped once; every query below, and DocumentoPagado, embeds this value directly.
            string strFolioSql = SqlTexto(strFacturaFolio);
            // Folio of document type "6"; the type "P" below is registered under
            // TipoComprobante.I.
            DefinirNumeroDelFolio(cfdi, "6", strFacturaFolio, parametros.FacturaElectronicaFolioNumero);
            DefinirPrecomprobante(cfdi);
            AsignarTipoPrecomprobante(cfdi, "P", TipoComprobante.I);
            DefinirSerie(cfdi, "", "unica");
            // A payment receipt carries zero totals in currency XXX; the amounts are held in the
            // complement.
            cfdi.SubTotal = 0;
            cfdi.TotalFacturar = 0;
            cfdi.Moneda = "PESOS MEXICANOS";
            cfdi.TipoMonedaAbrev = "XXX";
            DefinirExpedicionYEmisor(cfdi);
            // Rows[0] throws when the payment document is missing; its FEC_DOC becomes the date of
            // every payment.
            DataRow pago = Repository.FillRecordSet("SELECT CONF_CFDI, FEC_DOC, HORA_DOC FROM tblEncCargosAbonos WHERE FOL_DOC = '" + strFolioSql + "';").Rows[0];
            cfdi.Confirmacion = pago["CONF_CFDI"].ToString().Trim();

            // The customer is the one on the payment header, joined through tblEncCargosAbonos.
            DataRow cliente = Repository.FillRecordSet(@"SELECT DISTINCT tblCatClientes.COD_CLI, tblCatClientes.NOM_CLI, tblCatClientes.RFC_CLI, tblCatClientes.CALL_NUM, tblCatClientes.COP_CLI, tblCatClientes.COL_CLI, tblCiudad.DES_CID, tblCiudad.MUN_CID, tblEstado.DES_EST, tblPais.DES_PAIS, tblCatClientes.NUM_EXT, tblCatClientes.NUM_INT, tblPais.NOM_PAIS, tblCatClientes.RIF_CFDI, tblCatClientes.REGIMEN FROM tblCatClientes
                        INNER JOIN tblCiudad on tblCatClientes.COD_CID = tblCiudad.COD_CID
                        INNER JOIN tblEstado on tblCatClientes.COD_EST = tblEstado.COD_EST
                        INNER JOIN tblPais on tblCatClientes.COD_PAIS = tblPais.COD_PAIS
                        INNER JOIN tblEncCargosAbonos ON tblCatClientes.COD_CLI = tblEncCargosAbonos.COD_CLI
                        WHERE FOL_DOC = '" + strFolioSql + "'").Rows[0];
            // The use is "CP01" when the caller passes none.
            var receptor = ReceptorDelCliente(cliente, strEmails, string.IsNullOrEmpty(UsoCFDI) ? "CP01" : UsoCFDI);
            cfdi.Receptor = receptor;
            // A single fixed concept of quantity 1 with no value and object of tax 01.
            cfdi.Conceptos = new List<ConceptoV4> { new ConceptoV4 { ClaveProdServ = "84111506", Cantidad = 1M, ClaveDeUnidad = "ACT", Unidad = "ACT", Descripcion = "Pago", ObjetoImp = "01" } };
            // Created before the loop, so with no cash lines the complement stays empty.
            cfdi.Complemento = new Complemento();

            // Cash lines that refer to this folio, one row per SAT payment form, largest sum
            // first: 700.00 in form 03 and 300.00 in form 01 give the 03 payment first.
            DataTable dtFormasPago = Repository.FillRecordSet(@"(SELECT tblFormasPago.CLAVE_SAT, SUM(tblAuxCaja.IMP_MBA) AS SUMATORIA, tblMonedas.ABREVIA AS MONEDA, tblAuxCaja.TC_CAMBIO, tblAuxCaja.REF_PAG,
                                 tblAuxCaja.RFC_ORDEN AS RfcEmisorCtaOrd, tblAuxCaja.BANCO_ORDEN AS NomBancoOrdExt, CUENTA_ORDEN AS CtaOrdenante, RFC_BENEF AS RfcEmisorCtaBen, CUENTA_BENEF AS CtaBeneficiario, TIPCAD_PAGO AS TipoCadPago
                                ,tblAuxCaja.CERT_PAGO AS CertDigPago, tblAuxCaja.CAD_PAGO AS CadenaPago, tblAuxCaja.SELLO_PAGO AS SelloPago
                        FROM tblAuxCaja JOIN tblFormasPago ON tblAuxCaja.COD_FRP = tblFormasPago.COD_FRP
                                        JOIN tblMonedas ON tblAuxCaja.COD_MON = tblMonedas.COD_MON
                        WHERE REF_DOC = '" + strFolioSql + "' GROUP BY tblFormasPago.CLAVE_SAT ORDER BY SUMATORIA DESC) ");
            foreach (DataRow forma in dtFormasPago.Rows)
            {
                var recepcion = new RecepcionPagos();
                // The payment document's date, with its time set to 12:00.
                recepcion.FechaPago = Convert.ToDateTime(pago["FEC_DOC"]).Date.AddHours(12);
                recepcion.FormaPago = forma["CLAVE_SAT"].ToString();
                recepcion.Moneda = forma["MONEDA"].ToString();
                // The exchange rate is set only for a payment that is not in MXN.
                if (!recepcion.Moneda.Equals("MXN"))
                    recepcion.TipoDeCambio = Convert.ToDecimal(forma["TC_CAMBIO"].ToString());
                // The payment amount is the form's summed cash lines, rounded to two decimals.
                recepcion.Monto = Math.Round(Convert.ToDecimal(forma["SUMATORIA"].ToString()), 2);
                recepcion.NumeroOperacion = forma["REF_PAG"].ToString();
                recepcion.RfcEmisorCtaOrdenante = forma["RfcEmisorCtaOrd"].ToString();
                recepcion.NombreBancoOrdenante = forma["NomBancoOrdExt"].ToString();
                recepcion.CuentaOrdenante = forma["CtaOrdenante"].ToString();
                recepcion.RfcEmisorCuentaBeneficiario = forma["RfcEmisorCtaBen"].ToString();
                recepcion.CuentaBeneficiario = forma["CtaBeneficiario"].ToString();
                // The payment-chain certification, with its certificate, chain and seal, is added
                // only when a chain type is recorded.
                if (!forma["TipoCadPago"].ToString().Equals(string.Empty))
                    recepcion.CertificacionDePago = new CertificacionDePago
                    {
                        TipoCadenaPago = forma["TipoCadPago"].ToString(),
                        CertificadoDigital = forma["CertDigPago"].ToString(),
                        CadenaDePago = forma["CadenaPago"].ToString(),
                        SelloDePago = forma["SelloPago"].ToString()
                    };
                recepcion.DocumentoRelacionado = new List<DocumentoRelacionadoPago>();
                // The invoices of the paid notes, then the paid notes that no invoice covers.
                DataTable dtDocs = Repository.FillRecordSet("SELECT FOLIO_FACT AS FOLIO_REL, SUM(IMP_DOC) AS IMP_PAGADO FROM tblNotasPorFactura " +
                    "JOIN tblRenCargosAbonos ON tblNotasPorFactura.FOLIO_NV = tblRenCargosAbonos.FOL_REF WHERE tblRenCargosAbonos.FOL_DOC = '" + strFolioSql + "' GROUP BY FOLIO_FACT " +
                    "UNION SELECT FOL_REF AS FOLIO_REL, SUM(IMP_DOC) AS IMP_PAGADO FROM tblRenCargosAbonos AS RCA LEFT OUTER JOIN tblNotasPorFactura AS NPF ON RCA.FOL_REF = NPF.FOLIO_NV " +
                    "WHERE RCA.FOL_DOC = '" + strFolioSql + "' AND NPF.FOLIO_NV IS NULL GROUP BY FOL_REF;");
                // Each paid document is priced against this payment's currency; the escaped
                // payment folio goes along for DocumentoPagado's queries.
                foreach (DataRow doc in dtDocs.Rows)
                    recepcion.DocumentoRelacionado.Add(DocumentoPagado(doc["FOLIO_REL"].ToString(), Convert.ToDecimal(doc["IMP_PAGADO"].ToString()), strFolioSql, recepcion.Moneda));
                cfdi.Complemento.Complementos.Add(recepcion);
            }
            cfdi.NotaDeVentas = new List<string>();
            cfdi.NotaFactura = string.Empty;
            return cfdi;
        }

        /// <summary>
        /// One invoice a payment pays: its UUID, currency, method, and for PPD the instalment (earlier stamped payments + 1)
        /// and the balance before (its total less earlier payments) and after this payment (plus the CCLI adjustments).
        /// </summary>
        private DocumentoRelacionadoPago DocumentoPagado(string strFolioFac, decimal importePagado, string strFolioSql, string monedaPago)
        {
            string strFolioFacSql = SqlTexto(strFolioFac);
            var docRelacionado = new DocumentoRelacionadoPago();
            // Adjustment lines (concepts with CON_AJUSTE 1 and movement CCLI, status 1) on any
            // document that refers to the notes of this invoice which this payment pays. IFNULL
            // gives 0 when there are none, and the sum is added to the paid amount below.
            decimal ajustes = Convert.ToDecimal(Repository.FillRecordSet("SELECT IFNULL(SUM(T1.IMP_DOC),0) AS AJUSTESUMA FROM tblRenCargosAbonos AS T1 " +
                "JOIN tblRenCargosAbonos ON T1.FOL_REF = tblRenCargosAbonos.FOL_REF JOIN tblNotasPorFactura ON tblNotasPorFactura.FOLIO_NV = tblRenCargosAbonos.FOL_REF " +
                "JOIN tblConceptos AS T3 ON T3.CON_AJUSTE = 1 AND T3.TIP_MOV = 'CCLI' WHERE tblRenCargosAbonos.FOL_DOC = '" + strFolioSql + "' " +
                "AND tblNotasPorFactura.FOLIO_FACT = '" + strFolioFacSql + "' AND T1.COD_CON = T3.COD_CON AND T1.COD_STS = 1 ").Rows[0]["AJUSTESUMA"].ToString());
            // Rows[0] throws if the invoice has no electronic record, and new Guid throws if the
            // stored UUID is not a GUID.
            docRelacionado.IdDocumento = new Guid(Repository.FillRecordSet("SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = '" + strFolioFacSql + "'").Rows[0]["TIMBRE_UUID"].ToString());
            docRelacionado.Serie = "unica";
            docRelacionado.Folio = strFolioFac;
            // The document currency is read from currency code 1, not from the invoice.
            DataRow moneda = Repository.FillRecordSet("SELECT DES_MON, TIP_CAM, ABREVIA FROM tblMonedas WHERE COD_MON = 1").Rows[0];
            docRelacionado.Moneda = moneda["ABREVIA"].ToString();
            // The exchange rate is worked out in steps. A non-MXN document takes TIP_CAM, and an
            // MXN document paid in another currency takes 1. The result then passes through
            // TomarTipoDeCambioDeArchivoIni, and a document in the payment's own currency ends at
            // 0. For example, an MXN invoice paid in USD gets 1 before the ini step, while an MXN
            // invoice paid in MXN ends at 0.
            if (!docRelacionado.Moneda.Equals("MXN"))
                docRelacionado.TipoCambio = Convert.ToDecimal(moneda["TIP_CAM"]);
            else if (!monedaPago.Equals("MXN"))
                docRelacionado.TipoCambio = 1;
            docRelacionado.TipoCambio = TomarTipoDeCambioDeArchivoIni(docRelacionado.TipoCambio);
            if (docRelacionado.Moneda.Equals(monedaPago))
                docRelacionado.TipoCambio = 0;
            docRelacionado.MetodoDePago = Repository.ExecuteScalar<string>("SELECT METODO_PAGO FROM tblFacturaElectronica WHERE FOLIO_INTERNO = '" + strFolioFacSql + "'");
            // A method of "No identificado", in any letter case, is treated as PPD, so it gets an
            // instalment and balances.
            if (docRelacionado.MetodoDePago.ToUpper() == "NO IDENTIFICADO")
                docRelacionado.MetodoDePago = "PPD";
            // A paid amount of 1000.00 with 16.00 of adjustments gives 1016.00.
            docRelacionado.ImportePagado = Math.Round(importePagado + ajustes, 2);
            // Only PPD documents get an instalment and a remaining balance; any other method only
            // sets the previous balance equal to the amount paid.
            if (docRelacionado.MetodoDePago.Equals("PPD"))
            {
                // Shared FROM clause: ACLI payment lines with status 1 on this invoice's notes,
                // whose payment document has an electronic record with ESTATUS_FE 0.
                string anteriores = "FROM tblNotasPorFactura RIGHT JOIN tblRenCargosAbonos ON tblNotasPorFactura.FOLIO_NV = tblRenCargosAbonos.FOL_REF AND tblRenCargosAbonos.COD_STS = 1 AND tblRenCargosAbonos.CON_GRL = 'ACLI' " +
                                    "INNER JOIN tblFacturaElectronica ON tblFacturaElectronica.FOLIO_INTERNO = tblRenCargosAbonos.FOL_DOC AND ESTATUS_FE = 0 ";
                // Limits the lines to this invoice and leaves out the current payment, so only
                // earlier payments count.
                string deEstaFactura = "WHERE tblNotasPorFactura.FOLIO_FACT = '" + strFolioFacSql + "' AND tblRenCargosAbonos.FOL_DOC <> '" + strFolioSql + "' ";
                // The instalment is the number of distinct earlier payment documents plus one: two
                // earlier payments give 3.
                docRelacionado.NumeroParcialidad = Convert.ToInt32(Repository.FillRecordSet("SELECT IFNULL(COUNT(DISTINCT FOL_DOC),0)+1 AS PARCIALIDAD " + anteriores + deEstaFactura).Rows[0]["PARCIALIDAD"].ToString());
                // Earlier payments are summed, leaving out documents whose TIPO_COMPROBANTE is 7.
                decimal pagadoAntes = Convert.ToDecimal(Repository.FillRecordSet("SELECT IFNULL(SUM(IMP_DOC),0) AS IMP_PAGADO " + anteriores + "AND tblFacturaElectronica.TIPO_COMPROBANTE <> 7 " + deEstaFactura).Rows[0]["IMP_PAGADO"].ToString());
                // The total comes from the invoice header, or from tblEncCargosAbonos when the
                // folio is a charge document; the first row of the union is taken.
                decimal total = Convert.ToDecimal(Repository.FillRecordSet("SELECT TOT_DOC FROM tblFacturasEnc WHERE FOLIO_FAC = '" + strFolioFacSql + "' UNION SELECT IMP_DOC AS TOT_DOC FROM tblEncCargosAbonos WHERE FOL_DOC = '" + strFolioFacSql + "';").Rows[0]["TOT_DOC"].ToString());
                // A total of 1160.00 with 400.00 paid before and 300.00 now gives a balance of
                // 760.00 before and 460.00 after.
                docRelacionado.ImporteSaldoAnterior = Math.Round(total, 2) - pagadoAntes;
                docRelacionado.ImporteSaldoInsoluto = docRelacionado.ImporteSaldoAnterior - docRelacionado.ImportePagado;
            }
            else
                docRelacionado.ImporteSaldoAnterior = docRelacionado.ImportePagado;
            return docRelacionado;
        }
    }
}
