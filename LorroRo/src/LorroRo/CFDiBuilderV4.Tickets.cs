/*
 * Builds a CFDI 4.0 request for one sales ticket from the database: it reads the sale header, its
 * lines, the customer, the tax catalog, the currency and the issuing place through Repository
 * queries and fills a CFDiRequestV4. GenerarTickets_PACIFIC first sets folio, type and series
 * through the Definir helpers and returns null for credit sales. It then turns each sale line into
 * a ConceptoV4 with its taxes, while collecting each tax code it meets in importesPorImpuesto.
 * Those codes then drive the document-level transferred-tax summary and the local-tax complement,
 * after which totals, currency, payment method and place of issue are set. An ErrorCfdi4Exception
 * is caught and handed back inside the request as CodigoErrorMsj "1" with its message, while other
 * exceptions propagate to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using System.Data.Odbc;
using LorroRo.Models;
using System.Data.OleDb;

namespace LorroRo
{
    public partial class CFDiBuilderV4 : CFDiBuilder, ICFDiBuilderV3
    {
        #region Tickets

        /// <summary>
        /// Genera un ticket con la información del documento de venta
        /// </summary>
        /// <param name="strFolioTicket">Folio del ticket de venta</param>
        /// <returns>Objeto con la información del ticket</returns>
        public CFDiRequestV4 GenerarTickets_PACIFIC(string strFolioTicket, bool bDescuentoDesglosado, bool desglosarIEPS)
        {
            // These tables are reused across several queries; dtDatosCte is filled twice, first
            // for the RFC only and later with the full customer address, and dtArticulos serves
            // both the custom description and the barcode lookup.
            DataTable dtGralVtas, dtDatosCte, dtDetalles, dtArticulos, dtConfirmation;

            // Keyed by tax code (COD_IMP) with summed, rounded per-line amounts. For local taxes
            // (TIPO_IMP "3") the summed value becomes the complement amount; for the others only
            // the keys matter, because the document totals are re-summed from the concept taxes.
            var importesPorImpuesto = new Dictionary<int, Decimal>();
            // Created before the try block so the catch can fill the error fields on this same
            // object and return it.
            var cfdiRequest = new CFDiRequestV4();

            bool bEnviadaErrorWeb = false;
            ParametrosGenerales parametrosGenerales;

            // Doubles single quotes so the folio can sit inside the quoted SQL literals below,
            // e.g. A'12 becomes A''12; a null folio becomes an empty string.
            var strFolioSql = (strFolioTicket ?? string.Empty).Replace("'", "''");

            try
            {
                // USO_CFDI and CONF_CFDI are constant columns of this query rather than stored
                // data, so the receptor's use code always comes from the literal here.
                dtGralVtas = Repository.FillRecordSet("SELECT COD_CLI, TOT_DOC, SUB_DOC, DES_CLI, IMPORTE_CRED, FEC_VENC, FEC_REG, HORA_REG, COD_EMPRESA, CREDITO, NOTA, IMPTO_INT, 'P01' AS USO_CFDI, '' AS CONF_CFDI FROM tblGralVentas WHERE REF_DOC = '" + strFolioSql + "'");
                // Its FacturaDescripcionUnidad value later decides whether a concept shows the
                // unit description or the unit code.
                parametrosGenerales = Repository.GetEmpresaParametrosGenerales();

                // With no header row every later Rows[0] read would fail, so the method stops
                // here; the exception is caught below and returned inside the request.
                if (dtGralVtas.Rows.Count == 0)
                {
                    throw new ErrorCfdi4Exception("No hay registros en ticket: " + strFolioTicket);
                }
                // Fixed at "1"; it is passed to the folio and type helpers and makes the
                // empty-payment branch below take its first arm.
                var strTipoDoc = "1";

                Decimal decEfect = 0;

                //Mostrar un puntero mientras se genera la nota de venta
                Cursor.Current = Cursors.WaitCursor;

                // Folio, precomprobante, type and series are set in this order before any line is
                // read; the discount and voucher-type branches below read the TipoDeComprobante
                // these calls leave on the request.
                DefinirNumeroDelFolio(cfdiRequest, strTipoDoc, strFolioTicket);

                DefinirPrecomprobante(cfdiRequest);

                DefinirTipoPrecomprobante(cfdiRequest, strTipoDoc);

                DefinirSerie(cfdiRequest, strFolioTicket);

                // Re-reads CREDITO for the same folio; the header check above guarantees Rows[0]
                // exists.
                string sentencia = "SELECT CREDITO FROM tblGralVentas WHERE REF_DOC = '" + strFolioSql + "';";
                DataTable credito = Repository.FillRecordSet(sentencia);

                // Any positive credit amount makes the method return null instead of a request,
                // bypassing the catch, so callers must handle a null result as well as an
                // error-carrying request.
                if (Convert.ToDecimal(credito.Rows[0][0].ToString()) > 0)
                {
                    return null;
                }

                //Obtener forma de pago the efectivo
                sentencia = "(SELECT DISTINCT tblFormasPago.CLAVE_SAT, SUM(IMP_MBA) AS SUMATORIA \r\n" +
                "                FROM tblAuxCaja \r\n" +
                "                            JOIN tblFormasPago ON tblFormasPago.COD_FRP = tblAuxCaja.COD_FRP \r\n" +
                "                WHERE tblAuxCaja.REF_DOC = '" + strFolioSql + "' GROUP BY tblFormasPago.CLAVE_SAT ORDER BY SUMATORIA DESC) ";

                // Groups cash-register entries by SAT payment key and orders by the summed amount,
                // so row 0 is the key that paid the most, e.g. 80.00 cash and 20.00 card selects
                // the cash key.
                var dtFormaPago = Repository.FillRecordSet(sentencia);

                cfdiRequest.FormaPago = string.Empty;
                // When no payment rows exist this branch only re-queries a one-row default table;
                // FormaPago stays empty, so the fallback just below applies.
                if (strTipoDoc.Equals("1") && dtFormaPago.Rows.Count.Equals(0))
                {
                    sentencia = "SELECT '01' AS CLAVE_SAT";
                    dtFormaPago = Repository.FillRecordSet(sentencia);
                }
                else if (dtFormaPago.Rows.Count > 0)
                {
                    cfdiRequest.FormaPago = dtFormaPago.Rows[0]["CLAVE_SAT"].ToString();
                }

                // A blank key, whether from no payment rows or a blank CLAVE_SAT, becomes "99".
                if (cfdiRequest.FormaPago.Trim().Equals(string.Empty))
                    cfdiRequest.FormaPago = "99";

                var strComClave = "";

                cfdiRequest.CondicionesDePago = "A 0 DIAS";

                //Desglose de descuento items                
                var descuent = new Descuento();
                // descuent gathers the line discounts when bDescuentoDesglosado is set; it is
                // attached to the request only if its total ends positive.
                descuent.TotalDescuento = 0;
                descuent.MotivoDescuento = "DESCUENTO";

                // Seeded from the header total, but replaced further down by the total recomputed
                // from subtotal, discount and taxes.
                cfdiRequest.TotalFacturar = Convert.ToDecimal(dtGralVtas.Rows[0]["TOT_DOC"].ToString());

                var strSelectQry = string.Empty;

                var strRFC = string.Empty;
                decimal decSubTotal = 0;

                var strReferencia = "";

                var strMensErroWeb = "No se pudo enviar ticket.";

                // A value of 1 makes concepts show the unit description cut to 20 characters; any
                // other value shows the unit code.
                Int16 iTipoUnidad = parametrosGenerales.FacturaDescripcionUnidad;

                strSelectQry = "SELECT tblCatClientes.RFC_CLI FROM tblCatClientes WHERE COD_CLI = '" +
                    dtGralVtas.Rows[0]["COD_CLI"].ToString().Replace("'", "''") + "'";

                dtDatosCte = Repository.FillRecordSet(strSelectQry);
                // Strips spaces, hyphens and underscores, e.g. "ABC-010101 X1" becomes
                // "ABC010101X1"; Rows[0] requires the customer to exist.
                strRFC = dtDatosCte.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "").Replace("_", "");

                strSelectQry = "SELECT COUNT(*) AS Contador FROM tblRenVentas WHERE REF_DOC ='" + strFolioSql + "'";
                var intCont = Repository.ExecuteScalar<int>(strSelectQry);

                // IMPINT_REN is selected as a literal 0, so every later subtraction of IMPINT_REN
                // subtracts zero. The LEFT JOINs keep lines whose article or unit is missing from
                // the catalogs, leaving COD1_ART_CAT or COD_UND_CAT empty for the check inside the
                // loop.
                dtDetalles = Repository.FillRecordSet("SELECT 0 AS IMPINT_REN,tblCatArticulos.COD1_ART AS COD1_ART_CAT,tblCatUnidades.COD_UND AS COD_UND_CAT,tblCatArticulos.CVE_CFDI AS CVEART_CFDI, tblRenVentas.* ,tblCatArticulos.DES1_ART AS DES1_ART, tblCatArticulos.UND_CFDI, tblCatUnidades.DES_UND, tblCatUnidades.CVE_CFDI FROM (tblRenVentas LEFT JOIN tblCatArticulos ON tblRenVentas.COD1_ART = tblCatArticulos.COD1_ART) LEFT JOIN tblCatUnidades ON tblRenVentas.COD_UND = tblCatUnidades.COD_UND WHERE REF_DOC='" + strFolioSql + "'");

                // Customs records for the whole folio are loaded once and filtered per line near
                // the end of the loop.
                strSelectQry = "SELECT * FROM tblPedimentosVtas WHERE folio = '" + strFolioSql + "' AND TIPO = 'NVEN'";
                var dtAduanaInfo = Repository.FillRecordSet(strSelectQry);


                var conceptos = new List<ConceptoV4>();
                // A ticket without lines is rejected with the generic message in the else branch
                // below.
                if (dtDetalles.Rows.Count > 0)
                {
                    foreach (DataRow row in dtDetalles.Rows)
                    {
                        GC.GetTotalMemory(true);
                        // A line whose article or unit is absent from the catalogs aborts the
                        // whole ticket.
                        if (row["COD1_ART_CAT"].ToString() == "" || row["COD_UND_CAT"].ToString() == "")
                        {
                            throw new ErrorCfdi4Exception(strMensErroWeb);
                        }

                        strReferencia = row["UND_CFDI"].ToString();

                        var concepto = new ConceptoV4();

                        // decIvaPart holds the unit value written to ValorUnitario, dIepsPartida
                        // the line discount amount, and ImpIntDetalle the amount subtracted before
                        // the discount is taken.
                        decimal decIvaPart = 0;
                        decimal dIepsPartida = 0;
                        decimal ImpIntDetalle = 0;

                        // Both codes are parsed from text, so a non-numeric value throws a
                        // FormatException that the catch does not handle.
                        int iCOD1 = Convert.ToInt32(row["COD1_IMP"].ToString());
                        int iCOD2 = Convert.ToInt32(row["COD2_IMP"].ToString());

                        DataTable dtImpInte;
                        DataTable dtImpInte2;

                        // Code 0 is looked up too when a line has no second tax, so tblImpuestos
                        // must hold a row for COD_IMP 0 or the check below aborts the ticket.
                        dtImpInte = Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + iCOD1);
                        dtImpInte2 = Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + iCOD2);

                        if (dtImpInte.Rows.Count == 0 || dtImpInte2.Rows.Count == 0)
                        {
                            throw new ErrorCfdi4Exception(strMensErroWeb);
                        }

                        // The broken-out discount path applies only when the flag is set and the
                        // voucher type is neither "T" nor "P"; otherwise the line is priced at
                        // PCIO_VEN.
                        if (cfdiRequest.TipoDeComprobante != "T" && cfdiRequest.TipoDeComprobante != "P" && bDescuentoDesglosado)
                        {
                            //Detalle con descuento
                            if (desglosarIEPS == false) decIvaPart = Convert.ToDecimal(row["IMP_SINDESC"]) / Convert.ToDecimal(row["CAN_ART"].ToString());
                            else decIvaPart = Convert.ToDecimal(row["PCIO_VEN"]) / (100 - Convert.ToDecimal(row["DCTO_GRAL"])) * 100;

                            concepto.ObjetoImp = "02";

                            if (iCOD1 == 0 && iCOD2 == 0)
                            {
                                concepto.ObjetoImp = "02";
                            }

                            // ImpIntDetalle is taken from IMPINT_REN only when both taxes have
                            // INTEGRA_IMP "0"; otherwise it stays 0.
                            if (dtImpInte.Rows[0][0].ToString() != "0" || dtImpInte2.Rows[0][0].ToString() != "0")
                            {
                            }
                            else
                            {
                                ImpIntDetalle = Convert.ToDecimal(row["IMPINT_REN"]);
                            }

                            // Discount is the undiscounted amount less ImpIntDetalle times the
                            // percent, rounded to cents, e.g. 250.00 at 10% gives 25.00.
                            dIepsPartida = Math.Round((Convert.ToDecimal(row["IMP_SINDESC"]) - ImpIntDetalle) * Convert.ToDecimal(row["DCTO_GRAL"]) / 100, 2);
                            // On this path Importe is the undiscounted line amount, and the
                            // discount travels separately in Descuento.
                            concepto.Importe = Convert.ToDecimal(row["IMP_SINDESC"]);
                        }
                        else
                        {
                            //sin descuento
                            decIvaPart = Convert.ToDecimal(row["PCIO_VEN"]);

                            concepto.ObjetoImp = "02";

                            if (iCOD1 == 0 && iCOD2 == 0)
                            {
                                concepto.ObjetoImp = "02";
                            }

                            if (dtImpInte.Rows[0][0].ToString() != "0" || dtImpInte2.Rows[0][0].ToString() != "0")
                            {
                            }
                            else
                            {
                                ImpIntDetalle = Convert.ToDecimal(row["IMPINT_REN"]);
                            }

                            // The discount is still computed here so ValorUnitarioConImpuesto
                            // below can net it out, even though Descuento is only filled when the
                            // flag is set.
                            dIepsPartida = Math.Round((Convert.ToDecimal(row["IMP_SINDESC"]) - ImpIntDetalle) * Convert.ToDecimal(row["DCTO_GRAL"]) / 100, 2);
                            // Multiplies in double and rounds to cents, e.g. 12.50 times 3 gives
                            // 37.50.
                            concepto.Importe = (decimal)Math.Round((double)decIvaPart * Convert.ToDouble(row["CAN_ART"]), 2);
                        }

                        // A zero unit value is replaced by 0.000001 so ValorUnitario is never
                        // zero; every later use on this line sees the replaced value.
                        if (decIvaPart == 0) decIvaPart = 0.000001M;

                        concepto.ValorUnitario = decIvaPart;

                        // Returned units are removed from the amount, e.g. unit 10.00, 5 sold, 2
                        // returned: 50.00 minus 20.00 gives 30.00.
                        if (Convert.ToDecimal(row["CAN_DEV"]) > 0)
                        {
                            concepto.Importe -= Math.Round(decIvaPart * Convert.ToDecimal(row["CAN_DEV"]), 2);
                        }

                        decEfect += Math.Round(concepto.Importe, 2);

                        // A line whose amount comes to zero is reported at unit value times the
                        // quantity kept after returns.
                        if (concepto.Importe == 0)
                        {
                            // E.g. a free item gets unit 0.000001, so 3 kept units give 0.000003;
                            // a fully returned line keeps 0 because the kept quantity is 0.
                            decEfect = decEfect + (decIvaPart * (Convert.ToDecimal(row["CAN_ART"]) - Convert.ToDecimal(row["CAN_DEV"])));
                            concepto.Importe = decIvaPart * (Convert.ToDecimal(row["CAN_ART"]) - Convert.ToDecimal(row["CAN_DEV"]));
                        }

                        // A custom description is used only when exactly one row matches the
                        // folio, article and movement number; zero or several matches fall back to
                        // the catalog text.
                        strSelectQry = "SELECT DESC_ART FROM tblNVDescripciones WHERE FOLIO_NV = '" + strFolioSql + "' AND COD_ART = '" + row["COD1_ART"].ToString().Replace("'", "''") + "' AND NUM_MOV = " + row["NUM_MOV"].ToString();
                        dtArticulos = Repository.FillRecordSet(strSelectQry);

                        if (dtArticulos.Rows.Count.Equals(1))
                            concepto.Descripcion = dtArticulos.Rows[0]["DESC_ART"].ToString();
                        else
                        {
                            // The catalog description gains lot and expiry suffixes; expiry is
                            // shown only when set and later than 1800-01-01, formatted with the
                            // current culture's month abbreviation.
                            concepto.Descripcion = row["DES1_ART"].ToString();

                            if (row["NUM_LOT"].ToString() != string.Empty)
                                concepto.Descripcion = concepto.Descripcion + " -- No. Lote: " +
                                                       row["NUM_LOT"].ToString();

                            if (row["FEC_CAD"].ToString() != string.Empty && Convert.ToDateTime(row["FEC_CAD"]) > Convert.ToDateTime("1800-01-01"))
                                concepto.Descripcion = concepto.Descripcion + " -- Fecha de caducidad: " + string.Format("{0:dd/MMM/yyyy}", row["FEC_CAD"]);
                        }

                        // Product and unit keys come from the catalog columns aliased in the
                        // detail query.
                        concepto.ClaveProdServ = row["CVEART_CFDI"].ToString();
                        concepto.ClaveDeUnidad = row["CVE_CFDI"].ToString();

                        if (iTipoUnidad == 1)
                            concepto.Unidad = row["DES_UND"].ToString().Length > 20 ? row["DES_UND"].ToString().Substring(0, 20) : row["DES_UND"].ToString();
                        else
                            concepto.Unidad = row["COD_UND"].ToString();

                        // A non-unit equivalence is appended in parentheses, e.g. "CAJA (12)";
                        // Math.Round on decimal rounds halves to even, so 2.5 shows as 2.
                        if (Convert.ToDecimal(row["EQV_UND"]) != 1)
                        {
                            concepto.Unidad = concepto.Unidad + " (" + Math.Round(Convert.ToDecimal(row["EQV_UND"])) + ")";
                        }
                        // Quantity is net of returns, matching the amount reduction above.
                        concepto.Cantidad = Convert.ToDecimal(row["CAN_ART"].ToString());

                        if (Convert.ToDecimal(row["CAN_DEV"]) > 0)
                        {
                            concepto.Cantidad -= Convert.ToDecimal(row["CAN_DEV"]);
                        }

                        // Barcode for the article and unit pair; the article code is used instead
                        // when no row exists or the first column equals an empty string.
                        strSelectQry = "SELECT COD_BARRAS FROM tblUndCosPreArt WHERE COD1_ART = '" + row["COD1_ART"].ToString().Replace("'", "''") + "' AND COD_UND = '" + row["COD_UND"].ToString().Replace("'", "''") + "'";
                        dtArticulos = Repository.FillRecordSet(strSelectQry);
                        concepto.Clave = dtArticulos.Rows.Count.Equals(0) || (dtArticulos.Rows[0][0].Equals(string.Empty)) ? row["COD1_ART"].ToString() : dtArticulos.Rows[0]["COD_BARRAS"].ToString();

                        // Per-unit discount, e.g. 25.00 over 5 units gives 5.00; a zero quantity
                        // keeps the whole line discount to avoid dividing by zero.
                        var dDescuentoUnitario = Convert.ToDecimal(row["CAN_ART"]) != 0 ? dIepsPartida / Convert.ToDecimal(row["CAN_ART"]) : dIepsPartida;
                        // Adds only the first tax rate to the discounted unit value, e.g. (100 -
                        // 5) plus 16% gives 110.20.
                        concepto.ValorUnitarioConImpuesto = (concepto.ValorUnitario - dDescuentoUnitario) +
                                (concepto.ValorUnitario - dDescuentoUnitario) * Convert.ToDecimal(row["IMP1_ART"]) / 100;

                        decimal dDecuent = dIepsPartida;

                        // The discount counts only when broken out and positive; TotalDescuento
                        // adds the concept's accumulated Descuento, not just this step's value.
                        if (bDescuentoDesglosado && dDecuent > 0)
                        {
                            concepto.Descuento += dDecuent;
                            descuent.TotalDescuento += concepto.Descuento;
                        }

                        // SubTotal sums line amounts after returns; an integrated second tax may
                        // add its amount further down.
                        decSubTotal += concepto.Importe;
                        // A fresh Repository per line, built from both connection strings, is used
                        // only for the EsImpuestoIntegrado checks.
                        var r = new Repository(_connectionStringDSN, _connectionStringAsistencia);
                        var impuestoConceptos = new List<ImpuestoConcepto>();

                        int idImpuesto = Convert.ToInt32(row["COD1_IMP"].ToString());
                        // Relies on the first tax code existing, which the INTEGRA_IMP check above
                        // already required.
                        DataTable dtImp = Repository.FillRecordSet("SELECT CLAVE_CFDI, EN_IMPORTE, TIPO_IMP FROM tblImpuestos WHERE COD_IMP = " + row["COD1_IMP"].ToString());

                        // Tax type "3" is not attached to the concept; its raw amount only
                        // accumulates under its code and later becomes a local-tax complement
                        // entry.
                        if (dtImp.Rows[0]["TIPO_IMP"].ToString() != "3")
                        {
                            var impuestoConcepto1 = new ImpuestoConcepto();
                            // With the broken-out discount the base is the undiscounted amount
                            // less the discount; otherwise it is the net line amount, already
                            // reduced for returns.
                            if (bDescuentoDesglosado)
                                impuestoConcepto1.Base = Convert.ToDecimal(row["IMP_SINDESC"]) - concepto.Descuento - Convert.ToDecimal(row["IMPINT_REN"]);
                            else
                                impuestoConcepto1.Base = concepto.Importe - Convert.ToDecimal(row["IMPINT_REN"]);
                            // Only the discount-path base still includes returned units, so it is
                            // prorated, e.g. base 90.00 with 3 of 5 kept gives 54.00.
                            if (bDescuentoDesglosado && Convert.ToDecimal(row["CAN_DEV"]) > 0)
                                impuestoConcepto1.Base = impuestoConcepto1.Base * concepto.Cantidad / Convert.ToDecimal(row["CAN_ART"]);

                            // A line whose amount rounds to zero uses the unit value as its base,
                            // so the base is never zero.
                            if (Math.Round(concepto.Importe, 2).Equals(0))
                                impuestoConcepto1.Base = concepto.ValorUnitario;

                            // Base is kept to six decimals, while tax amounts are kept to two.
                            impuestoConcepto1.Base = Math.Round(impuestoConcepto1.Base, 6);
                            impuestoConcepto1.ClaveImpuesto = dtImp.Rows[0]["CLAVE_CFDI"].ToString();
                            impuestoConcepto1.Tipo = TipoImpuestos.Traslado;

                            // Catalog EN_IMPORTE 0, 1 and 9 map to Tasa, Cuota and Exento, and
                            // exempt taxes are forced to key "002"; any other value leaves
                            // TipoFactor unset.
                            switch (dtImp.Rows[0]["EN_IMPORTE"].ToString())
                            {
                                case "0":
                                    impuestoConcepto1.TipoFactor = "Tasa";
                                    break;
                                case "1":
                                    impuestoConcepto1.TipoFactor = "Cuota";
                                    break;
                                case "9":
                                    impuestoConcepto1.TipoFactor = "Exento";
                                    impuestoConcepto1.ClaveImpuesto = "002";
                                    break;
                            }

                            // Rate comes from the line's own percent, e.g. 16 gives 0.16; the
                            // document summary later only matches concept taxes whose rate equals
                            // the catalog rate.
                            impuestoConcepto1.Tasa = Convert.ToDecimal(row["IMP1_ART"]) / 100;

                            // The stored tax is prorated on returns, e.g. 16.00 over 5 units with
                            // 3 kept gives 9.60.
                            impuestoConcepto1.Importe = Math.Round(Convert.ToDecimal(row["IMP1_REG"]), 2);
                            if (Convert.ToDecimal(row["CAN_DEV"]) > 0)
                                impuestoConcepto1.Importe = Math.Round(concepto.Cantidad *
                                    (impuestoConcepto1.Importe / Convert.ToDecimal(row["CAN_ART"])), 2);

                            // Adds this line's rounded amount under the tax code, creating the
                            // entry on first sight.
                            if (!importesPorImpuesto.ContainsKey(idImpuesto))
                                importesPorImpuesto.Add(idImpuesto, Math.Round(impuestoConcepto1.Importe, 2));
                            else
                                importesPorImpuesto[idImpuesto] = importesPorImpuesto[idImpuesto] + Math.Round(impuestoConcepto1.Importe, 2);
                            // Integrated taxes still count in importesPorImpuesto but are left off
                            // the concept's tax list.
                            if (r.EsImpuestoIntegrado(idImpuesto) <= 0)
                                impuestoConceptos.Add(impuestoConcepto1);
                        }
                        else
                        {
                            // Local taxes accumulate the stored IMP1_REG rounded, with no
                            // proration for returns.
                            if (!importesPorImpuesto.ContainsKey(idImpuesto))
                                importesPorImpuesto.Add(idImpuesto, Math.Round(Convert.ToDecimal(row["IMP1_REG"]), 2));
                            else
                                importesPorImpuesto[idImpuesto] = importesPorImpuesto[idImpuesto] + Math.Round(Convert.ToDecimal(row["IMP1_REG"]), 2);
                        }

                        //Se agrega el previo a validar el 2o impuesto, si hay en tblRenVentas
                        bool bTieneImpuesto2 = false;
                        // A second tax exists only when COD2_IMP is positive; its stored IMP2_REG
                        // is accumulated here before the catalog row is read.
                        int idImpuesto2 = Convert.ToInt32(row["COD2_IMP"].ToString());
                        if (!importesPorImpuesto.ContainsKey(idImpuesto2))
                        {
                            if (Convert.ToDecimal(row["COD2_IMP"]) > 0)
                            {
                                bTieneImpuesto2 = true;
                                importesPorImpuesto.Add(idImpuesto2, Math.Round(Convert.ToDecimal(row["IMP2_REG"]), 2));
                            }
                        }
                        else
                        {
                            if (Convert.ToDecimal(row["COD2_IMP"]) > 0)
                            {
                                bTieneImpuesto2 = true;
                                importesPorImpuesto[idImpuesto2] = importesPorImpuesto[idImpuesto2] + Math.Round(Convert.ToDecimal(row["IMP2_REG"]), 2);
                            }
                        }

                        // The first tax's table is cleared and replaced with the second tax's
                        // catalog row, which must exist.
                        if (bTieneImpuesto2)
                        {
                            dtImp.Clear();

                            dtImp = Repository.FillRecordSet("SELECT CLAVE_CFDI, EN_IMPORTE, TIPO_IMP FROM tblImpuestos WHERE COD_IMP = " + row["COD2_IMP"].ToString());
                            // A second tax of type "3" stops after the accumulation above and is
                            // not attached to the concept.
                            if (dtImp.Rows[0]["TIPO_IMP"].ToString() != "3")
                            {
                                var impuestoConcepto2 = new ImpuestoConcepto();
                                // The second tax's base is always taken from IMP_SINDESC minus the
                                // line discount, whatever bDescuentoDesglosado is, prorated to the
                                // quantity kept after returns as the tax is.
                                impuestoConcepto2.Base = Convert.ToDecimal(row["IMP_SINDESC"]) - concepto.Descuento;
                                if (Convert.ToDecimal(row["CAN_DEV"]) > 0)
                                    impuestoConcepto2.Base = impuestoConcepto2.Base * concepto.Cantidad / Convert.ToDecimal(row["CAN_ART"]);
                                if (Math.Round(concepto.Importe, 2).Equals(0))
                                    impuestoConcepto2.Base = concepto.ValorUnitario;

                                // Rounded to six decimals like the first tax's base.
                                impuestoConcepto2.Base = Math.Round(impuestoConcepto2.Base, 6);
                                impuestoConcepto2.ClaveImpuesto = dtImp.Rows[0]["CLAVE_CFDI"].ToString();
                                impuestoConcepto2.Tipo = TipoImpuestos.Traslado;

                                // Same EN_IMPORTE mapping as the first tax, including the forced
                                // "002" key for exempt.
                                switch (dtImp.Rows[0]["EN_IMPORTE"].ToString())
                                {
                                    case "0":
                                        impuestoConcepto2.TipoFactor = "Tasa";
                                        break;
                                    case "1":
                                        impuestoConcepto2.TipoFactor = "Cuota";
                                        break;
                                    case "9":
                                        impuestoConcepto2.TipoFactor = "Exento";
                                        impuestoConcepto2.ClaveImpuesto = "002";
                                        break;
                                }

                                // Rate from IMP2_ART, e.g. 8 gives 0.08.
                                impuestoConcepto2.Tasa = Convert.ToDecimal(row["IMP2_ART"]) / 100;
                                // Stored amount is prorated on returns the same way as the first
                                // tax.
                                impuestoConcepto2.Importe = Math.Round(Convert.ToDecimal(row["IMP2_REG"]), 2);

                                if (Convert.ToDecimal(row["CAN_DEV"]) > 0)
                                    impuestoConcepto2.Importe = Math.Round(concepto.Cantidad *
                                        (impuestoConcepto2.Importe / Convert.ToDecimal(row["CAN_ART"])), 2);

                                // Adds the prorated amount under the second code's running entry.
                                if (!importesPorImpuesto.ContainsKey(idImpuesto2))
                                {
                                    importesPorImpuesto.Add(idImpuesto2, Math.Round(impuestoConcepto2.Importe, 2));
                                }
                                else
                                {
                                    importesPorImpuesto[idImpuesto2] = importesPorImpuesto[idImpuesto2] + Math.Round(impuestoConcepto2.Importe, 2);
                                }

                                // An integrated second tax is not listed on the concept; its
                                // amount goes into SubTotal instead.
                                if (r.EsImpuestoIntegrado(idImpuesto2) <= 0)
                                    impuestoConceptos.Add(impuestoConcepto2);
                                else
                                    decSubTotal += impuestoConcepto2.Importe;
                            }
                        }

                        // Impuestos is assigned only when the line has at least one listed tax.
                        if (impuestoConceptos.Count() > 0)
                            concepto.Impuestos = impuestoConceptos;

                        // Customs rows match on article code and on NUM_MOV equal to the line's
                        // NUM_REN; Field<Int16> requires NUM_MOV to be an Int16 column, or the
                        // cast throws.
                        var rows = dtAduanaInfo.AsEnumerable()
                            .Where(aduana =>
                                aduana.Field<string>("COD1_ART") == row["COD1_ART"].ToString() &&
                                aduana.Field<Int16>("NUM_MOV") == Convert.ToInt32(row["NUM_REN"].ToString()));
                        // Every matching customs row contributes its pedimento number; lines with
                        // no match get an empty list rather than null.
                        var informaciones = new List<InformacionAduanal>();
                        if (rows.Any())
                        {
                            var dtAduanasArticulo = rows.CopyToDataTable();
                            foreach (DataRow aduana in dtAduanasArticulo.Rows)
                            {
                                var informacion = new InformacionAduanal();
                                informacion.NumeroPedimento = aduana["PEDIMENTO"].ToString();
                                informaciones.Add(informacion);
                            }
                        }
                        concepto.InformacionDeAduana = informaciones;
                        conceptos.Add(concepto);
                    }
                    cfdiRequest.Conceptos = conceptos;
                }
                else
                {
                    throw new ErrorCfdi4Exception(strMensErroWeb);
                }

                // The discount block is attached only when its total is positive and the flag is
                // set, rounded to cents; otherwise it is cleared to null.
                if (descuent.TotalDescuento > 0 & bDescuentoDesglosado)
                {
                    descuent.TotalDescuento = Math.Round(descuent.TotalDescuento, 2);
                    cfdiRequest.InformacionDeDescuento = descuent;
                }
                else
                    cfdiRequest.InformacionDeDescuento = null;

                if (bDescuentoDesglosado)
                {
                    cfdiRequest.SubTotal = decSubTotal;
                }
                else
                {
                    cfdiRequest.SubTotal = decSubTotal;
                }

                strComClave = "";

                //Emisor
                cfdiRequest.Emisor = CacheFacturacion.ObtenerEmisor(Repository.ConnectionString, Repository.Provider.CreateConnection() is OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc", dtGralVtas.Rows[0]["COD_EMPRESA"].ToString());

                string dimss_empleado = string.Empty;

                // Full customer row with INNER JOINs, so a customer whose city, state or country
                // row is missing returns no rows and Rows[0] throws.
                strSelectQry = "SELECT tblCatClientes.NOM_CLI, tblCatClientes.RFC_CLI, tblCatClientes.CALL_NUM, tblCatClientes.COP_CLI, tblCatClientes.COL_CLI, tblCiudad.DES_CID, tblCiudad.MUN_CID, tblEstado.DES_EST, tblPais.DES_PAIS, tblCatClientes.NUM_EXT, tblCatClientes.NUM_INT, tblPais.NOM_PAIS, tblCatClientes.RIF_CFDI,tblCatClientes.REGIMEN FROM tblCatClientes\r\n" +
                    "                        INNER JOIN tblCiudad on tblCatClientes.COD_CID = tblCiudad.COD_CID\r\n" +
                    "                        INNER JOIN tblEstado  on tblCatClientes.COD_EST = tblEstado.COD_EST\r\n" +
                    "                        INNER JOIN tblPais on tblCatClientes.COD_PAIS = tblPais.COD_PAIS\r\n" +
                    "                         WHERE COD_CLI = '" + dtGralVtas.Rows[0]["COD_CLI"].ToString().Replace("'", "''") + "'";
                dtDatosCte = Repository.FillRecordSet(strSelectQry);

                //Receptor
                cfdiRequest.Receptor = new ReceptorV4();
                cfdiRequest.Receptor.RazonSocial = dtDatosCte.Rows[0]["NOM_CLI"].ToString();
                // Same normalization as the earlier RFC read.
                cfdiRequest.Receptor.RFC = dtDatosCte.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "").Replace("_", "");
                cfdiRequest.Receptor.Email = string.Empty;

                // The customer's postal code doubles as the fiscal domicile.
                cfdiRequest.Receptor.DomicilioFiscalReceptor = dtDatosCte.Rows[0]["COP_CLI"].ToString();
                cfdiRequest.Receptor.RegimenFiscalReceptor = dtDatosCte.Rows[0]["REGIMEN"].ToString();

                // A country other than "MEX" adds residence and foreign tax ID; Mexican customers
                // leave both unset.
                if (!dtDatosCte.Rows[0]["NOM_PAIS"].ToString().Equals("MEX"))
                {
                    cfdiRequest.Receptor.PaisResidencia = dtDatosCte.Rows[0]["NOM_PAIS"].ToString();
                    cfdiRequest.Receptor.ClaveTributariaExterior = dtDatosCte.Rows[0]["RIF_CFDI"].ToString();
                }

                // Always the constant selected in the header query.
                cfdiRequest.Receptor.UsoCFDi = dtGralVtas.Rows[0]["USO_CFDI"].ToString();

                var domicilio = new DomicilioFiscal();
                domicilio.Calle = dtDatosCte.Rows[0]["CALL_NUM"].ToString();
                // Empty postal code and interior number become null instead of empty strings.
                domicilio.CodigoPostal = string.IsNullOrEmpty(dtDatosCte.Rows[0]["COP_CLI"].ToString()) ? null : dtDatosCte.Rows[0]["COP_CLI"].ToString();
                domicilio.Colonia = dtDatosCte.Rows[0]["COL_CLI"].ToString();
                domicilio.Ciudad = dtDatosCte.Rows[0]["DES_CID"].ToString();
                // Falls back to the city name when the municipality is empty.
                domicilio.Localidad = string.IsNullOrEmpty(dtDatosCte.Rows[0]["MUN_CID"].ToString()) ? dtDatosCte.Rows[0]["DES_CID"].ToString() : dtDatosCte.Rows[0]["MUN_CID"].ToString();
                domicilio.EntidadFederativa = dtDatosCte.Rows[0]["DES_EST"].ToString();
                domicilio.Pais = dtDatosCte.Rows[0]["DES_PAIS"].ToString();
                domicilio.NumeroExterior = dtDatosCte.Rows[0]["NUM_EXT"].ToString();
                domicilio.NumeroInterior = string.IsNullOrEmpty(dtDatosCte.Rows[0]["NUM_INT"].ToString()) ? null : dtDatosCte.Rows[0]["NUM_INT"].ToString();

                cfdiRequest.Receptor.Domicilio = domicilio;

                //Impuestos

                //Desde aqui comienza la asignacion de impuestos

                var impuestos = new ComprobanteImpuestos();
                // Holds transferred minus withheld taxes for the final total.
                decimal granTotalImptos = 0;

                // listaImptosTraslados keeps one entry per distinct rate, tax and factor;
                // listaImptosTraslados2 is the merged copy placed on the request.
                var listaImptosTraslados = new List<ComprobanteImpuestosTraslado>();
                var listaImptosRetenciones = new List<ComprobanteImpuestosRetencion>();

                var listaImptosTraslados2 = new List<ComprobanteImpuestosTraslado>();
                var listaImptosRetenciones2 = new List<ComprobanteImpuestosRetencion>();

                ImpuestosLocales impuestosLocales = null;
                // Local-tax entries are collected here and emitted as a complement rather than in
                // the main tax block.
                var trasladosTasaLocal = new List<ImpuestosLocalesTrasladosLocales>();
                var retencionTasaLocal = new List<ImpuestosLocalesRetencionesLocales>();


                // One pass per tax code seen in the lines; codes that share the same rate, key and
                // factor fold into a single summary entry.
                foreach (var item in importesPorImpuesto)
                {
                    var conceptos2 = new List<ConceptoV4>();
                    conceptos2 = cfdiRequest.Conceptos;
                    // Flattens all concept taxes; it is evaluated lazily at each query below.
                    System.Collections.Generic.IEnumerable<ImpuestoConcepto> impuestosPadre =
                            conceptos.SelectMany(x => x.Impuestos);

                    // Catalog row with its type description; Rows[0] requires the code to exist.
                    DataRow dtImptos = Repository.FillRecordSet("SELECT DES_TIPO, POR_IMP, INTEGRA_IMP, TIPO_IMP, DES_IMP, EN_IMPORTE, tblImpuestos.CLAVE_CFDI FROM tblImpuestos JOIN tblTipoImpuesto ON tblImpuestos.TIPO_IMP = tblTipoImpuesto.COD_TIPO WHERE COD_IMP = " + item.Key.ToString()).Rows[0];

                    // Local taxes take the accumulated amount directly and their rate from
                    // POR_IMP, e.g. 3 gives 0.03.
                    if (dtImptos["TIPO_IMP"].ToString() == "3")
                    {
                        if (impuestosLocales == null)
                            impuestosLocales = new ImpuestosLocales();
                        var trasladoLocal = new ImpuestosLocalesTrasladosLocales();
                        trasladoLocal.Importe = item.Value;
                        trasladoLocal.ImpLocTrasladado = dtImptos["DES_IMP"].ToString();
                        trasladoLocal.TasadeTraslado = Convert.ToDecimal(dtImptos["POR_IMP"].ToString()) / 100;
                        trasladosTasaLocal.Add(trasladoLocal);
                    }
                    else
                    {
                        // Codes described as EXENTO, or with INTEGRA_IMP of 1 or -1, add no
                        // transferred entry.
                        if (dtImptos["DES_TIPO"].ToString() != "EXENTO" && !Math.Abs(Convert.ToInt32(dtImptos["INTEGRA_IMP"])).Equals(1))
                        {
                            var imptoConcepto = new ComprobanteImpuestosTraslado();
                            // CLAVE_CFDI must match a member name of the enum, or Enum.Parse
                            // throws an ArgumentException that the catch does not handle.
                            imptoConcepto.Impuesto = (ComprobanteImpuestosTrasladoImpuesto)Enum.Parse(typeof(ComprobanteImpuestosTrasladoImpuesto), dtImptos["CLAVE_CFDI"].ToString());

                            switch (dtImptos["EN_IMPORTE"].ToString())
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

                            // Rate comes from the catalog here, not from the line percent used on
                            // the concepts.
                            imptoConcepto.Tasa = Convert.ToDecimal(dtImptos["POR_IMP"]) / 100;

                            // Skips a triple already summarized, since the sums below already
                            // cover every concept tax with that key, rate and factor.
                            if (!listaImptosTraslados.Any(x => x.Tasa == imptoConcepto.Tasa
                                && x.Impuesto == imptoConcepto.Impuesto
                                && x.TipoFactor == imptoConcepto.TipoFactor))
                            {
                                // Sums concept taxes with the same key, rate and factor, e.g. two
                                // 16% lines with bases 100 and 50 and amounts 16 and 8 give base
                                // 150 and amount 24.
                                imptoConcepto.Importe = (from c in impuestosPadre
                                                         where c.ClaveImpuesto == dtImptos["CLAVE_CFDI"].ToString() && c.Tasa == imptoConcepto.Tasa && c.TipoFactor == imptoConcepto.TipoFactor
                                                         select c.Importe).Sum();

                                imptoConcepto.Base = (from c in impuestosPadre
                                                      where c.ClaveImpuesto == dtImptos["CLAVE_CFDI"].ToString() && c.Tasa == imptoConcepto.Tasa && c.TipoFactor == imptoConcepto.TipoFactor
                                                      select c.Base).Sum();

                                listaImptosTraslados.Add(imptoConcepto);
                            }
                        }
                    }
                }


                impuestos.Traslados = listaImptosTraslados2.ToArray();

                //Insercion de elementos nuevos

                foreach (var impto in listaImptosTraslados)
                {
                    // Merges by the same rate, tax and factor triple, adding base and amount into
                    // an existing entry.
                    bool Bencontrado = false;

                    foreach (var elemento in listaImptosTraslados2)
                    {
                        if (elemento.Tasa.Equals(impto.Tasa) && elemento.Impuesto.Equals(impto.Impuesto) &&
                            elemento.TipoFactor.Equals(impto.TipoFactor))
                        {
                            elemento.Base += impto.Base;
                            elemento.Importe += impto.Importe;

                            Bencontrado = true;
                            break;
                        }
                    }


                    // Only unmatched entries with a non-negative amount are copied into the merged
                    // list.
                    if (!Bencontrado && impto.Importe >= 0)
                    {
                        var conceptos3 = new List<ConceptoV4>();
                        conceptos3 = cfdiRequest.Conceptos;
                        System.Collections.Generic.IEnumerable<ImpuestoConcepto> impuestosPadre =
                                conceptos.SelectMany(x => x.Impuestos);

                        var imptoConcepto = new ComprobanteImpuestosTraslado();
                        imptoConcepto.Base = impto.Base;
                        imptoConcepto.Importe = impto.Importe;
                        imptoConcepto.TipoFactor = impto.TipoFactor;
                        imptoConcepto.Tasa = impto.Tasa;
                        imptoConcepto.Impuesto = impto.Impuesto;

                        listaImptosTraslados2.Add(imptoConcepto);
                    }
                }

                // The merged list becomes the request's transferred taxes.
                impuestos.Traslados = listaImptosTraslados2.ToArray();


                // Total transferred is the sum of each summary amount rounded to cents.
                impuestos.TotalImpuestosTrasladados = listaImptosTraslados.Sum(P => Math.Round(P.Importe, 2));
                impuestos.TotalImpuestosTrasladadosSpecified = true;
                // Each retention amount is formatted to two decimals and parsed back before
                // summing.
                impuestos.TotalImpuestosRetenidos = listaImptosRetenciones.Sum(P => Math.Round(Convert.ToDecimal(P.Importe.ToString("F2")), 2));
                impuestos.TotalImpuestosRetenidosSpecified = true;

                listaImptosRetenciones2 = listaImptosRetenciones;
                impuestos.Retenciones = listaImptosRetenciones2.ToArray();


                // Empty arrays become null so the request carries no empty tax sections.
                if (

                        impuestos.Traslados.Count() <= 0
                    )
                {
                    impuestos.Traslados = null;
                }

                if (impuestos.Retenciones.Count() <= 0)
                {
                    impuestos.Retenciones = null;
                }

                cfdiRequest.Impuestos = impuestos;


                //Impuestos de servicios locales
                var complemento = new Complemento();
                // The local-tax complement is built only when some local entry exists, with totals
                // summed from the entries.
                if (trasladosTasaLocal.Count > 0 || retencionTasaLocal.Count > 0)
                {
                    impuestosLocales.TotaldeTraslados = trasladosTasaLocal.Sum(P => P.Importe);
                    impuestosLocales.TotaldeRetenciones = retencionTasaLocal.Sum(P => P.Importe);
                    impuestosLocales.TrasladosLocales = trasladosTasaLocal;
                    impuestosLocales.RetencionesLocales = retencionTasaLocal;
                    complemento.Complementos.Add(impuestosLocales);
                    cfdiRequest.Complemento = complemento;
                }


                //Totales
                //Total a facturar
                granTotalImptos += cfdiRequest.Impuestos.TotalImpuestosTrasladados - cfdiRequest.Impuestos.TotalImpuestosRetenidos;
                // Total is subtotal minus discount plus net taxes, rounded, e.g. 150.00 - 15.00 +
                // 21.60 = 156.60; local transfers are then added on top.
                cfdiRequest.TotalFacturar = Math.Round(((cfdiRequest.SubTotal - descuent.TotalDescuento) + granTotalImptos), 2);

                //Agrega el impuesto trasladado de los impuestos
                if (trasladosTasaLocal.Count > 0)
                    cfdiRequest.TotalFacturar += Math.Round((impuestosLocales.TotaldeTraslados - impuestosLocales.TotaldeRetenciones), 2);

                // Always reads currency code 1; the row must exist.
                strSelectQry = "SELECT DES_MON, TIP_CAM, ABREVIA FROM tblMonedas WHERE COD_MON = 1";
                var dtMoneda = Repository.FillRecordSet(strSelectQry);

                cfdiRequest.Moneda = dtMoneda.Rows[0]["DES_MON"].ToString();
                cfdiRequest.TipoDeCambio = Convert.ToDecimal(dtMoneda.Rows[0]["TIP_CAM"]);
                // The database rate is passed to TomarTipoDeCambioDeArchivoIni and replaced by its
                // result.
                cfdiRequest.TipoDeCambio = TomarTipoDeCambioDeArchivoIni(cfdiRequest.TipoDeCambio);

                cfdiRequest.FormaDePagoFactura = "PAGO EN UNA SOLA EXHIBICIÓN.";

                // Payment method is fixed as a single payment, set both as the enum and as its
                // name.
                cfdiRequest.MetodoPago = c_MetodoPago.PUE;
                cfdiRequest.MetodoDePago = c_MetodoPago.PUE.ToString();

                // Place of issue comes from company 1; with no row, or a first column equal to an
                // empty string, both fields become "No Identificado".
                strSelectQry = "SELECT CP_EMP, DES_EXPED FROM tblEmpresa JOIN tblExpedicion ON tblEmpresa.EXPEDICION = tblExpedicion.COD_EXPED WHERE COD_EMPRESA = 1";
                dtConfirmation = Repository.FillRecordSet(strSelectQry);

                cfdiRequest.LugarExpedicion = (!dtConfirmation.Rows.Count.Equals(0) && !dtConfirmation.Rows[0][0].Equals(string.Empty)) ? dtConfirmation.Rows[0]["CP_EMP"].ToString() : "No Identificado";
                cfdiRequest.LugarDeExpedicion = (!dtConfirmation.Rows.Count.Equals(0) && !dtConfirmation.Rows[0][0].Equals(string.Empty)) ? dtConfirmation.Rows[0]["DES_EXPED"].ToString() : "No Identificado";

                // Confirmacion is set only when CONF_CFDI is non-blank.
                if (!dtGralVtas.Rows[0]["CONF_CFDI"].ToString().Trim().Equals(string.Empty))
                    cfdiRequest.Confirmacion = dtGralVtas.Rows[0]["CONF_CFDI"].ToString();

                cfdiRequest.TipoMonedaAbrev = dtMoneda.Rows[0]["ABREVIA"].ToString();

                //Agregado para nombre de moneda en moneda, segun indicacion del SAT
                if (cfdiRequest.TotalFacturar >= 2)
                {
                    // Upper-cases the currency name and pluralizes that one phrase, e.g. "Peso
                    // Mexicano" becomes "PESOS MEXICANOS"; other names are only upper-cased.
                    cfdiRequest.Moneda = cfdiRequest.Moneda.ToUpper().Replace("PESO MEXICANO", "PESOS MEXICANOS");
                }

                cfdiRequest.NotaFactura = dtGralVtas.Rows[0]["NOTA"].ToString();

                var strFrases = new List<string>();

                // An empty phrase list, so no sale notes are attached.
                cfdiRequest.NotaDeVentas = strFrases;

                // Restores the cursor switched to waiting before the folio was defined.
                Cursor.Current = Cursors.Default;

                // Types "T" and "P" drop conditions, taxes, payment form and method; "N" drops
                // only conditions and taxes; any other type keeps everything.
                switch (cfdiRequest.TipoDeComprobante)
                {
                    case "T":
                    case "P":
                        cfdiRequest.CondicionesDePago = null;
                        cfdiRequest.Impuestos = null;
                        cfdiRequest.FormaPago = null;
                        cfdiRequest.MetodoDePago = null;
                        break;
                    case "N":
                        cfdiRequest.CondicionesDePago = null;
                        cfdiRequest.Impuestos = null;
                        break;

                }

            }
            catch (ErrorCfdi4Exception ex)
            {
                // The error path returns the partly filled request with code "1" and the exception
                // message instead of rethrowing.
                cfdiRequest.CodigoErrorMsj = "1";
                cfdiRequest.ErrorMsj = ex.Message;

                return cfdiRequest;

            }

            // On success the fully built request is returned.
            return cfdiRequest;
        }
        #endregion
    }
}
