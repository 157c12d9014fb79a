/*
 * Builds a CFDI 4.0 egreso request that takes one or more sale notes back out of a global invoice
 * that already has a stored UUID. The method first checks the global folio and looks up its
 * TIMBRE_UUID. It then reloads the request stored for that UUID, copying only its
 * InformacionGlobal, and reads payment terms, payment forms, issuer and receiver from the
 * database. Next it groups the invoice lines of the given notes by their pair of tax codes,
 * turning each group into one concept of quantity one, and adds up each tax code's amounts in a
 * shared dictionary. After the loop, those totals become document-level transfers, local taxes and
 * the final total; a missing folio or UUID returns null instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml.Serialization;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using PS_Facturacion_Electronica;
using System.Linq;
using System.Security.Cryptography;
using Image = System.Drawing.Image;
using LorroRo.Models;
using LansaNix.Framework.CFDi.Business.Entity;
using System.ServiceModel;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Diagnostics.Eventing.Reader;
using System.Security.Policy;

namespace LorroRo
{
    public partial class CFDiBuilderV4 : CFDiBuilder, ICFDiBuilderV3
    {
        /// <summary>
        /// strFolioNV is a semicolon-separated list of note folios and strFolioGlobal is the global
        /// invoice folio. bDescuentoDesglosado and desglosarIEPS choose how each concept's unit
        /// value, discount and tax base are computed. The cursor is set to wait here and set back
        /// to default before each return of null and before the request is returned.
        /// </summary>
        private CFDiRequestV4 ReactivarTicketEnGlobal_PACIFIC(string strFolioNV, string strFolioGlobal, string strTipoDocto, string strEmails, bool bDescuentoDesglosado, bool desglosarIEPS)
        {
            Cursor.Current = Cursors.WaitCursor;
            var dtFolios = new DataTable();
            var dtReceptor = new DataTable();
            var dtDetalle = new DataTable();
            var dtFormasPagos = new DataTable();
            var request = new CFDiRequestV4();

            // Only the folio number setting of these general parameters is used, in
            // DefinirNumeroDelFolio below.
            var parametros = Repository.GetEmpresaParametrosGenerales();


            // A separate repository built from the DSN and asistencia connection strings; it runs
            // the UUID lookups and the EsImpuestoIntegrado checks, while the other queries go
            // through Repository.
            var repositoryAdmon = new Repository(_connectionStringDSN, _connectionStringAsistencia);
            // Keyed by tax code (COD1_IMP or COD2_IMP). Each value is the sum of the line tax
            // amounts, each rounded to 2 decimals. It is filled in the concept loop and read after
            // it to build the document taxes.
            IDictionary<int, decimal> dicImpuestosGlobales = new Dictionary<int, decimal>();
            var strQry = string.Empty;


            // Reused for every detail row as that concept's unit value; it is overwritten in both
            // branches of the loop.
            var dblDesc_Cliente = 0.0000M;

            // When this check is false, nothing is built and the method returns null.
            bool blnDevolucion = RevisarSiEsFolioGlobal(strFolioGlobal);
            // Single quotes are doubled so the folio can sit inside the quoted SQL literals below;
            // a null folio stays null.
            var strFolioGlobalSql = strFolioGlobal == null ? null : strFolioGlobal.Replace("'", "''");


            if (!blnDevolucion)
            {
                Cursor.Current = Cursors.Default;
                return null;
            }
            else
            {
                //Consulta uuid de la factura global
                var dtUuid = repositoryAdmon.FillRecordSet("SELECT TIMBRE_UUID FROM tblFacturaElectronica INNER JOIN tblFacturasEnc ON FOLIO_INTERNO = FOLIO_FAC WHERE FOLIO_INTERNO = '" + strFolioGlobalSql + "';");
                // Without a row that joins the electronic invoice to the invoice header, there is
                // no UUID to reference, so the method gives up.
                if (dtUuid.Rows.Count.Equals(0))
                {
                    Cursor.Current = Cursors.Default;
                    return null;
                }
                // The result is cast to ConsultaReactivacionUUIDResponse; any other response type
                // throws here. Its Results.Request holds an XML-serialized CFDiRequestV4, which is
                // deserialized below.
                var response = ConsultaRequestUUIDReactivarTicketGlobal(dtUuid.Rows[0]["TIMBRE_UUID"].ToString());
                var responseUUID = ((ConsultaReactivacionUUIDResponse)response).Results;
                var requestOriginal = new CFDiRequestV4();
                using (TextReader reader = new StringReader(responseUUID.Request))
                {
                    var deserializer = new XmlSerializer(typeof(CFDiRequestV4));
                    requestOriginal = (CFDiRequestV4)deserializer.Deserialize(reader);
                }
                // Only InformacionGlobal is taken from the earlier request; every other field of
                // the new request is built fresh from the database.
                request.InformacionGlobal = requestOriginal.InformacionGlobal;





                // This must run before strFolioNV is rewritten into a quoted SQL list further
                // down, so numbering gets the raw semicolon-separated value.
                DefinirNumeroDelFolio(request, "8", strFolioNV, parametros.FacturaElectronicaFolioNumero);
                DefinirPrecomprobante(request);
                AsignarTipoPrecomprobante(request, "E", TipoComprobante.Egreso);
                DefinirSerie(request, "", "unica");//no llenamos la serie, viene vacía
                // Rows[0] is read without a count check, so a global folio with no header row
                // throws here.
                strQry = "SELECT SAT_MPAGO, IMPORTE_CRED, FEC_VENC, FEC_FAC FROM tblfacturasEnc WHERE folio_fac = '" + strFolioGlobalSql + "';";
                var dtConditionPayFact = Repository.FillRecordSet(strQry);
                // Only a trimmed SAT_MPAGO of "PUE" gives PUE; any other value, including empty,
                // gives PPD.
                if (dtConditionPayFact.Rows[0]["SAT_MPAGO"].ToString().Trim() == "PUE")
                    AsignarMetodoDePago(request, c_MetodoPago.PUE, "PUE");
                else
                    AsignarMetodoDePago(request, c_MetodoPago.PPD, "PPD");

                // A zero credit amount gives "A 0 DIAS". Otherwise the terms are the whole days
                // from invoice date to due date; a due date 30 days after the invoice date gives
                // "A 30 DIAS".
                if (Convert.ToDecimal(dtConditionPayFact.Rows[0]["IMPORTE_CRED"].ToString()) == 0)
                {
                    request.CondicionesDePago = "A 0 DIAS";
                }
                else
                {
                    // Taking .Date on both values drops the times, so a time of day cannot shorten
                    // the day count.
                    var dtVencimiento = Convert.ToDateTime(dtConditionPayFact.Rows[0]["FEC_VENC"].ToString()).Date;
                    var dtFechaFact = Convert.ToDateTime(dtConditionPayFact.Rows[0]["FEC_FAC"].ToString()).Date;
                    request.CondicionesDePago = "A " + ((dtVencimiento - dtFechaFact).Days).ToString() + " DIAS";
                }
                // Sums the payments of every note on the global invoice per SAT payment key,
                // largest sum first, so row 0 is the dominant payment form.
                strQry = "(SELECT DISTINCT tblFormasPago.CLAVE_SAT, SUM(IMP_MBA) AS SUMATORIA\r\n                        FROM (tblNotasporFactura JOIN tblAuxCaja ON tblNotasporFactura.FOLIO_NV = tblAuxCaja.REF_DOC)\r\n                                    JOIN tblFormasPago ON tblFormasPago.COD_FRP = tblAuxCaja.COD_FRP\r\n                        WHERE FOLIO_FACT = '" + strFolioGlobalSql +
                          "' GROUP BY tblFormasPago.CLAVE_SAT ORDER BY SUMATORIA DESC) ";


                var dtFormaPago = Repository.FillRecordSet(strQry);
                // When no payments are found, the query is swapped for a constant row with key 99.
                // Otherwise the same grouped query runs a second time on the next line.
                if (dtFormaPago.Rows.Count == 0)
                    strQry = "SELECT 99 AS CLAVE_SAT";
                dtFormasPagos = Repository.FillRecordSet(strQry);
                request.FormaPago = string.Empty;

                // For document type "1", a result that is still empty falls back to key '01'.
                if (strTipoDocto.Equals("1") && dtFormasPagos.Rows.Count.Equals(0)) // Cont
                {
                    strQry = "SELECT '01' AS CLAVE_SAT";
                    dtFormasPagos = Repository.FillRecordSet(strQry);
                }

                // The first row is the key with the largest summed payment, or one of the fallback
                // keys above.
                var clave_sat = dtFormasPagos.Rows[0]["CLAVE_SAT"].ToString();
                AsignarFormaDePago(request, clave_sat, FormaPago.Efectivo);

                // Currency is fixed to Mexican pesos whatever the original invoice used.
                request.Moneda = "PESOS MEXICANOS";
                request.TipoMonedaAbrev = "MXN";

                // Accumulates concept discounts only when bDescuentoDesglosado is set; it is
                // subtracted from the total at the end.
                Descuento TotalDescuento = new Descuento();
                TotalDescuento.TotalDescuento = 0.0M;
                TotalDescuento.MotivoDescuento = "DESCUENTO";


                // Runs the same join as the UUID lookup again, this time to get the global
                // invoice's total and internal folio for the related-CFDI entry.
                var dtInfFactura = repositoryAdmon.FillRecordSet("SELECT TIMBRE_UUID, TOT_DOC,FOLIO_INTERNO FROM tblFacturaElectronica INNER JOIN tblFacturasEnc ON FOLIO_INTERNO = FOLIO_FAC WHERE FOLIO_INTERNO = '" + strFolioGlobalSql + "';");
                if (dtInfFactura.Rows.Count.Equals(0))
                {
                    Cursor.Current = Cursors.Default;
                    return null;
                }
                else
                {
                    // Links the new egreso to the global invoice with relation type "01": one
                    // related entry carrying its UUID, internal folio and TOT_DOC as the amount.
                    // Convert.ToDecimal throws if TOT_DOC is empty.
                    List<ComprobanteCfdiRelacionadosCfdiRelacionado> ListCfdiRelacionado = new List<ComprobanteCfdiRelacionadosCfdiRelacionado>();
                    ComprobanteCfdiRelacionados objCFDiRelacionados = new ComprobanteCfdiRelacionados();
                    ComprobanteCfdiRelacionadosCfdiRelacionado objFolio_CFDiRelacionado = new ComprobanteCfdiRelacionadosCfdiRelacionado();
                    objFolio_CFDiRelacionado.FolioInternoPS = dtInfFactura.Rows[0]["FOLIO_INTERNO"].ToString();
                    objFolio_CFDiRelacionado.UUID = dtInfFactura.Rows[0]["TIMBRE_UUID"].ToString();
                    string total = (dtInfFactura.Rows[0]["TOT_DOC"].ToString());
                    objFolio_CFDiRelacionado.Importe = Convert.ToDecimal((total));

                    ListCfdiRelacionado.Add(objFolio_CFDiRelacionado);

                    objCFDiRelacionados.CfdiRelacionado = ListCfdiRelacionado.ToArray();
                    objCFDiRelacionados.TipoRelacion = "01";
                    request.CfdiRelacionados = objCFDiRelacionados;



                    // The provider name passed in depends on whether the repository's provider
                    // creates an OleDbConnection; any other connection type is reported as Odbc.
                    request.Emisor = CacheFacturacion.ObtenerEmisor(
                        Repository.ConnectionString, Repository.Provider.CreateConnection() is OleDbConnection
                            ? "System.Data.OleDb"
                            : "System.Data.Odbc", "1");


                    // The receiver is the client of the global invoice, joined to city, state and
                    // country. A client missing any of those joins yields no row and Rows[0] below
                    // throws.
                    strQry =
                        $"SELECT tblCatClientes.NOM_CLI, tblCatClientes.RFC_CLI, tblCatClientes.CALL_NUM, tblCatClientes.COP_CLI, tblCatClientes.COL_CLI, tblCiudad.DES_CID, tblCiudad.MUN_CID, tblEstado.DES_EST, tblPais.DES_PAIS, tblCatClientes.NUM_EXT, tblCatClientes.NUM_INT, tblPais.NOM_PAIS, tblCatClientes.RIF_CFDI,tblCatClientes.REGIMEN FROM tblCatClientes\r\n                            INNER JOIN tblCiudad on tblCatClientes.COD_CID = tblCiudad.COD_CID\r\n                            INNER JOIN tblEstado  on tblCatClientes.COD_EST = tblEstado.COD_EST\r\n                            INNER JOIN tblPais on tblCatClientes.COD_PAIS = tblPais.COD_PAIS\r\n                            WHERE COD_CLI = (SELECT DISTINCT COD_CLI FROM tblFacturasEnc WHERE FOLIO_FAC = '" + strFolioGlobalSql + "' )";
                    dtReceptor = Repository.FillRecordSet(strQry);
                    ReceptorV4 receptor = new ReceptorV4();

                    // Spaces, hyphens and underscores are removed, so "ABC-123 45_6" becomes
                    // "ABC123456".
                    receptor.RFC = dtReceptor.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "")
                        .Replace("_", "");
                    receptor.RazonSocial = dtReceptor.Rows[0]["NOM_CLI"].ToString();
                    receptor.Email = strEmails;

                    // Any country code other than "MEX" also sets the residence country and the
                    // foreign tax id from RIF_CFDI.
                    if (!dtReceptor.Rows[0]["NOM_PAIS"].ToString().Equals("MEX"))
                    {
                        receptor.PaisResidencia = dtReceptor.Rows[0]["NOM_PAIS"].ToString();
                        receptor.ClaveTributariaExterior = dtReceptor.Rows[0]["RIF_CFDI"].ToString();
                    }
                    receptor.DomicilioFiscalReceptor = dtReceptor.Rows[0]["COP_CLI"].ToString();
                    receptor.RegimenFiscalReceptor = dtReceptor.Rows[0]["REGIMEN"].ToString();
                    // Use of CFDI is fixed to "S01" for this document.
                    receptor.UsoCFDi = "S01";

                    var domicilio = new DomicilioFiscal();
                    domicilio.Calle = dtReceptor.Rows[0]["CALL_NUM"].ToString();
                    // An empty postal code or interior number is stored as null rather than an
                    // empty string.
                    domicilio.CodigoPostal = string.IsNullOrEmpty(dtReceptor.Rows[0]["COP_CLI"].ToString()) ? null : dtReceptor.Rows[0]["COP_CLI"].ToString();
                    domicilio.Colonia = dtReceptor.Rows[0]["COL_CLI"].ToString();
                    domicilio.Ciudad = dtReceptor.Rows[0]["DES_CID"].ToString();
                    // Locality falls back to the city name when the municipality is empty.
                    domicilio.Localidad = string.IsNullOrEmpty(dtReceptor.Rows[0]["MUN_CID"].ToString()) ? dtReceptor.Rows[0]["DES_CID"].ToString() : dtReceptor.Rows[0]["MUN_CID"].ToString();
                    domicilio.EntidadFederativa = dtReceptor.Rows[0]["DES_EST"].ToString();
                    domicilio.Pais = dtReceptor.Rows[0]["DES_PAIS"].ToString();
                    domicilio.NumeroExterior = dtReceptor.Rows[0]["NUM_EXT"].ToString();
                    domicilio.NumeroInterior = string.IsNullOrEmpty(dtReceptor.Rows[0]["NUM_INT"].ToString()) ? null : dtReceptor.Rows[0]["NUM_INT"].ToString();

                    receptor.Domicilio = domicilio;
                    request.Receptor = receptor;

                    // decSumaImportes becomes the document SubTotal. The other two sums are
                    // accumulated per concept but do not feed the request.
                    decimal decSumaImportes = 0,
                            decSumaImportesIVA = 0,
                            dblSubTotalConDescuento = 0,
                            decImporte = 0;

                    string strUndCfdi = "";
                    // Turns "A;B" into the inner part of a SQL IN list. The loop gives "'A','B',";
                    // cutting the last two characters gives "'A','B"; dropping the first gives
                    // "A','B", and the query's own outer quotes make ('A','B'). An empty input
                    // ends as IN ('').
                    var splRenglonFac = strFolioNV.Split(new[] { ';' });
                    strFolioNV = string.Empty;
                    for (int i = 0; i < splRenglonFac.Length; i++)
                        strFolioNV = strFolioNV + "'" + splRenglonFac[i].Replace("'", "''") + "',";
                    strFolioNV = strFolioNV.Substring(0, strFolioNV.Length - 2);
                    strFolioNV = strFolioNV.Substring(1);
                    // One row per pair of tax codes (COD1_IMP, COD2_IMP) across the selected
                    // notes, with amounts summed. Unit, discount, currency and exchange-rate
                    // columns are constants.
                    dtDetalle =
                        Repository.FillRecordSet(
                            "SELECT FOLIO_FAC, COD1_ART, SUM(CAN_ART) AS CAN_ART," +
                            " SUM(PCIO_VEN) AS PCIO_VEN, SUM(PCIO_VEN * CAN_ART) AS IMP_LINEAS, 'ACT' AS COD_UND, 0.0000 AS POR_DES, IMP1_ART, IMP2_ART, 1 AS EQV_UND, 0.0000 AS DECTO_ADI," +
                            " 1 AS COD_MON, SUM(IMP1_REG) AS IMP1_REG, SUM(IMP2_REG) AS IMP2_REG, COD1_IMP," +
                            " COD2_IMP, SUM(IMPTO_IMP) AS IMPTO_IMP, 1 AS TIP_CAM, 0 AS NUM_MOV, SUM(IMP_SINDESC) AS IMP_SINDESC, SUM(DCTO_GRAL) AS DCTO_GRAL, SUM(PCIO_UNI) AS PCIO_UNI, '' NUM_LOT, FEC_CAD, 'ACT' AS UND_CFDI, FOLIO_NV, CVEART_CFDI, SUM(IMPINT_REN) AS IMPINT_REN " +
                            "FROM tblFacturasRen WHERE FOLIO_FAC = '" + strFolioGlobalSql + "' AND FOLIO_NV IN ('" + strFolioNV + "') " +
                            "GROUP BY COD1_IMP, COD2_IMP;");


                    var conceptos = new List<ConceptoV4>();
                    foreach (DataRow row in dtDetalle.Rows)
                    {
                        // Passing true forces a full garbage collection on every detail row.
                        GC.GetTotalMemory(true);
                        strUndCfdi = row["UND_CFDI"].ToString();
                        ConceptoV4 concepto = new ConceptoV4();
                        decimal descuento = 0;



                        decimal impuestosIn = 0;
                        // Two ways to derive the unit value and discount. This branch is taken
                        // when discounts are itemized and the type is neither "T" nor "P";
                        // otherwise the summed line amounts are used.
                        if (!(request.TipoDeComprobante == "T" || request.TipoDeComprobante == "P") && bDescuentoDesglosado)
                        {
                            // Without IEPS breakdown the unit value is the pre-discount amount,
                            // since the quantity is one. With it, the sale price is grossed back
                            // up by the discount: PCIO_VEN 90 with DCTO_GRAL 10 gives 90/90*100 =
                            // 100. DCTO_GRAL must stay below 100.
                            dblDesc_Cliente = !desglosarIEPS ? Convert.ToDecimal(row["IMP_SINDESC"]) :
                                             Convert.ToDecimal(row["PCIO_VEN"]) / (100 - Convert.ToDecimal(row["DCTO_GRAL"])) * 100;

                            // IMPINT_REN is removed from the discount base only when both tax
                            // codes have INTEGRA_IMP "0". A code missing from tblImpuestos makes
                            // Rows[0] throw.
                            var IMP_INT = Convert.ToInt32(row["COD1_IMP"].ToString());
                            var IMP_INT2 = Convert.ToInt32(row["COD2_IMP"].ToString());
                            var impuestoIntegrado = Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + IMP_INT);
                            var impuestoIntegrado2 = Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + IMP_INT2);
                            if (impuestoIntegrado.Rows[0][0].ToString() != "0" || impuestoIntegrado2.Rows[0][0].ToString() != "0")
                            {
                            }
                            else
                            {
                                impuestosIn = Convert.ToDecimal(row["IMPINT_REN"]);
                            }

                            // With IMP_SINDESC 200, nothing removed and DCTO_GRAL 10, the discount
                            // is round(200 * 10 / 100, 2) = 20.00.
                            descuento = Math.Round((Convert.ToDecimal(row["IMP_SINDESC"]) - impuestosIn)
                                                * Convert.ToDecimal(row["DCTO_GRAL"]) / 100, 2);

                            concepto.Importe = Convert.ToDecimal(row["IMP_SINDESC"]); //TOTAL ITEM SIN IMPTO 
                        }
                        else
                        {
                            // IMP_LINEAS is the sum of PCIO_VEN * CAN_ART for the group, used as
                            // the unit value.
                            dblDesc_Cliente = Convert.ToDecimal(row["IMP_LINEAS"]);
                            decimal impuestosIn2 = 0;
                            var IMP_INT = Convert.ToInt32(row["COD1_IMP"].ToString());
                            var IMP_INT2 = Convert.ToInt32(row["COD2_IMP"].ToString());
                            var impuestoIntegrado = Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + IMP_INT);
                            var impuestoIntegrado2 = Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + IMP_INT2);
                            if (impuestoIntegrado.Rows[0][0].ToString() != "0" || impuestoIntegrado2.Rows[0][0].ToString() != "0")
                            {
                            }
                            else
                            {
                                impuestosIn2 = Convert.ToDecimal(row["IMPINT_REN"]);
                            }

                            // Same discount rule as the other branch, using impuestosIn2.
                            descuento = Math.Round((Convert.ToDecimal(row["IMP_SINDESC"]) - impuestosIn2)
                                                * Convert.ToDecimal(row["DCTO_GRAL"]) / 100, 2);

                            // Amount is the sum of the line amounts, rounded to 2 decimals.
                            concepto.Importe = Math.Round(dblDesc_Cliente, 2);
                            //importe = ROUND(precioUnitario * cantidad, 2) Calcular el importe multiplicando el precio unitario por la cantidad
                        }

                        // A zero unit value becomes 0.000001. Importe was set before this, so it
                        // can still be zero and is handled just below.
                        if (dblDesc_Cliente == 0)
                            dblDesc_Cliente = 0.000001M;
                        concepto.ValorUnitario = dblDesc_Cliente;

                        dblSubTotalConDescuento = dblSubTotalConDescuento + Math.Round(concepto.Importe, 2);









                        // A zero amount is replaced by the tiny unit value times the summed
                        // quantity, so the concept's amount is never exactly zero.
                        if (concepto.Importe == 0)
                        {
                            dblSubTotalConDescuento += dblDesc_Cliente * Convert.ToDecimal(row["CAN_ART"]);
                            concepto.Importe = dblDesc_Cliente * Convert.ToDecimal(row["CAN_ART"]);
                        }

                        // Each grouped row is emitted as one discount concept with a fixed product
                        // key, unit "ACT" and quantity 1, so its unit value carries the whole
                        // group amount.
                        concepto.Descripcion =
                            "Descuento (PS_CFDI_PUBLICOG_SAT)";
                        concepto.ClaveProdServ = "84111506";
                        concepto.ClaveDeUnidad = "ACT";
                        concepto.Unidad = "ACT";
                        concepto.Cantidad = 1;
                        concepto.Clave = row["COD1_ART"].ToString();
                        // Unit value net of discount plus the first tax rate on it: 100 with
                        // discount 10 and IMP1_ART 16 gives 90 + 14.40 = 104.40.
                        concepto.ValorUnitarioConImpuesto = (concepto.ValorUnitario - descuento) +
                                                            ((concepto.ValorUnitario - descuento) *
                                                             Convert.ToDecimal(row["IMP1_ART"]) / 100);

                        concepto.ObjetoImp = "02";


                        decSumaImportesIVA += Convert.ToDecimal(
                            concepto.ValorUnitarioConImpuesto);

                        decImporte = descuento;

                        // The discount is attached to the concept and added to the document total
                        // only when itemizing is on and the discount is positive.
                        if (bDescuentoDesglosado && decImporte > 0)
                        {
                            concepto.Descuento += decImporte;
                            TotalDescuento.TotalDescuento += concepto.Descuento;
                        }
                        decSumaImportes = decSumaImportes + concepto
                            .Importe;

                        //impuestos
                        var impuestosConcepto = new List<ImpuestoConcepto>();


                        // The first tax's rounded amount goes into the dictionary for every row,
                        // including local (TIPO_IMP 3) and integrated taxes. Two rows with code 2
                        // and IMP1_REG 16.004 and 8.006 accumulate 16.00 + 8.01 = 24.01.
                        var cod1Imp = Convert.ToInt32(row["COD1_IMP"].ToString());
                        var dtImpuesto =
                                    Repository.FillRecordSet("SELECT CLAVE_CFDI, EN_IMPORTE, TIPO_IMP FROM tblImpuestos WHERE COD_IMP = " + row["COD1_IMP"].ToString());

                        if (!dicImpuestosGlobales.ContainsKey(cod1Imp))
                            dicImpuestosGlobales.Add(cod1Imp, Math.Round(Convert.ToDecimal(row["IMP1_REG"]), 2));
                        else
                            dicImpuestosGlobales[cod1Imp] +=
                                Math.Round(Convert.ToDecimal(row["IMP1_REG"]), 2);

                        // Local taxes (TIPO_IMP "3") get no concept-level entry; they reach the
                        // local-tax complement only through the dictionary.
                        if (dtImpuesto.Rows[0]["TIPO_IMP"].ToString() != "3")
                        {
                            var impuesto = new ImpuestoConcepto();
                            // When itemizing, the base is the amount before discount minus the
                            // discount minus the integrated tax: 200 - 20 - 0 = 180. Otherwise it
                            // is the concept amount minus the integrated tax.
                            if (bDescuentoDesglosado)
                                impuesto.Base = ((Convert.ToDecimal(row["IMP_SINDESC"]) - concepto.Descuento) - Convert.ToDecimal(
                                   row["IMPINT_REN"]));//impuesto integrado en precio (ieps)

                            else
                                impuesto.Base = ((concepto.Importe) - Convert.ToDecimal(row["IMPINT_REN"]));


                            // A concept whose amount rounds to zero uses its unit value as the
                            // base instead.
                            if (Math.Round(concepto.Importe, 2).Equals(0))
                                impuesto.Base = concepto.ValorUnitario;

                            impuesto.Base = Math.Round(impuesto.Base, 6);

                            impuesto.ClaveImpuesto = dtImpuesto.Rows[0]["CLAVE_CFDI"].ToString();
                            impuesto.Tipo = TipoImpuestos.Traslado;

                            // EN_IMPORTE "0" maps to Tasa and "1" to Cuota; "9" gives an empty
                            // factor, and any other value leaves TipoFactor unset.
                            switch (dtImpuesto.Rows[0]["EN_IMPORTE"].ToString())
                            {
                                case "0": { impuesto.TipoFactor = "Tasa"; break; }
                                case "1": { impuesto.TipoFactor = "Cuota"; break; }
                                case "9": { impuesto.TipoFactor = string.Empty; break; }
                            }

                            impuesto.Tasa = Convert.ToDecimal(row["IMP1_ART"]) / 100;

                            impuesto.Importe = Math.Round(Convert.ToDecimal(row["IMP1_REG"]), 2);

                            // The tax is attached to the concept only when EsImpuestoIntegrado
                            // returns zero or less for the code.
                            if (!(repositoryAdmon.EsImpuestoIntegrado(cod1Imp) > 0))
                                impuestosConcepto.Add(impuesto);
                        }

                        // The second tax is handled only when IMP2_ART is above zero, whether or
                        // not its code is already in the dictionary.
                        var aplicaImpuesto2 =
                            false;

                        var cod2Imp = Convert.ToInt32(row["COD2_IMP"].ToString());
                        if (!dicImpuestosGlobales.ContainsKey(cod2Imp))
                        {
                            // The second tax is only counted when its rate is above zero. aplicaImpuesto2
                            // records this for the detail block below.
                            if (Convert.ToDecimal(row["IMP2_ART"]) > 0)
                            {
                                aplicaImpuesto2 = true;
                                dicImpuestosGlobales.Add(cod2Imp, Math.Round(Convert.ToDecimal(row["IMP2_REG"]), 2));
                            }
                        }
                        else
                        {
                            if (Convert.ToDecimal(row["IMP2_ART"]) > 0)
                            {
                                aplicaImpuesto2 = true;
                                dicImpuestosGlobales[Convert.ToInt32(row["COD2_IMP"].ToString())] +=
                                    Math.Round(Convert.ToDecimal(row["IMP2_REG"]), 2);
                            }
                        }
                        if (aplicaImpuesto2)
                        {
                            dtImpuesto.Clear();
                            dtImpuesto = Repository.FillRecordSet("SELECT CLAVE_CFDI, EN_IMPORTE, TIPO_IMP FROM tblImpuestos WHERE COD_IMP = " + row["COD2_IMP"].ToString());

                            if (dtImpuesto.Rows[0]["TIPO_IMP"].ToString() != "3")
                            {
                                var impuesto = new ImpuestoConcepto();

                                // Unlike the first tax, this base subtracts only the concept
                                // discount, not IMPINT_REN.
                                impuesto.Base = Convert.ToDecimal(row["IMP_SINDESC"]) - concepto.Descuento;

                                if (Math.Round(concepto.Importe, 2).Equals(0))
                                    impuesto.Base = concepto.ValorUnitario;

                                impuesto.Base = Math.Round(impuesto.Base, 6);

                                impuesto.ClaveImpuesto = dtImpuesto.Rows[0]["CLAVE_CFDI"].ToString();
                                impuesto.Tipo = TipoImpuestos.Traslado;

                                switch (dtImpuesto.Rows[0]["EN_IMPORTE"].ToString())
                                {
                                    case "0": { impuesto.TipoFactor = "Tasa"; break; }
                                    case "1": { impuesto.TipoFactor = "Cuota"; break; }
                                    case "9": { impuesto.TipoFactor = string.Empty; break; }
                                }

                                impuesto.Tasa = Convert.ToDecimal(row["IMP2_ART"]) / 100;

                                impuesto.Importe = Math.Round(Convert.ToDecimal(row["IMP2_REG"]), 2);

                                // An integrated second tax is not attached to the concept; its
                                // amount is added to the subtotal instead.
                                if (!(repositoryAdmon.EsImpuestoIntegrado(
                                      cod2Imp)
                                      > 0))
                                    impuestosConcepto.Add(impuesto);
                                else
                                    decSumaImportes = decSumaImportes + impuesto.Importe;
                            }
                        }

                        // Impuestos is assigned only when at least one tax was attached; otherwise
                        // the concept keeps its default value.
                        if (impuestosConcepto.Count() > 0)
                            concepto.Impuestos = impuestosConcepto;
                        conceptos.Add(concepto);

                    } //FIN CICLO FOR




                    /////////*********Aqui inicia sección de impuestos********/////




                    request.Conceptos = conceptos;

                    // SubTotal is the sum of concept amounts plus any integrated second-tax
                    // amounts added in the loop.
                    request.SubTotal = decSumaImportes;

                    var impuestos = new ComprobanteImpuestos();
                    var traslados = new List<ComprobanteImpuestosTraslado>();
                    var retenciones = new List<ComprobanteImpuestosRetencion>();


                    var traslados2 = new List<ComprobanteImpuestosTraslado>();
                    var retenciones2 = new List<ComprobanteImpuestosRetencion>();
                    ImpuestosLocales objImpuestosLocales = null;
                    var traslados3 = new List<ImpuestosLocalesTrasladosLocales>();
                    var retenciones3 = new List<ImpuestosLocalesRetencionesLocales>();
                    // Each tax code in the dictionary becomes either a local transfer (TIPO_IMP
                    // "3") or a document transfer. Document transfers skip EXENTO types and codes
                    // whose INTEGRA_IMP is 1 or -1.
                    foreach (var item in dicImpuestosGlobales)
                    {
                        var part = new List<ConceptoV4>();
                        part = request.Conceptos;
                        // This query is lazy and is enumerated when the base sum below runs.
                        var conceptoImpuestos = part.SelectMany(x => x.Impuestos);
                        var dtImpuestos = Repository.FillRecordSet("SELECT DES_TIPO, POR_IMP, INTEGRA_IMP, TIPO_IMP, DES_IMP, EN_IMPORTE, tblImpuestos.CLAVE_CFDI FROM tblImpuestos JOIN tblTipoImpuesto ON tblImpuestos.TIPO_IMP = tblTipoImpuesto.COD_TIPO WHERE COD_IMP = " + item.Key);
                        if (dtImpuestos.Rows[0]["TIPO_IMP"].ToString() == "3")
                        {
                            if (objImpuestosLocales == null)
                                objImpuestosLocales = new ImpuestosLocales();

                            var localImpuesto = new ImpuestosLocalesTrasladosLocales();
                            localImpuesto.Importe = item.Value;
                            localImpuesto.ImpLocTrasladado = dtImpuestos.Rows[0]["DES_IMP"].ToString();
                            localImpuesto.TasadeTraslado = Convert.ToDecimal(dtImpuestos.Rows[0]["POR_IMP"].ToString()) / 100;
                            traslados3.Add(localImpuesto);
                        }
                        else
                        {
                            if (dtImpuestos.Rows[0]["DES_TIPO"].ToString() != "EXENTO" && Math.Abs(Convert.ToInt32(dtImpuestos.Rows[0]["INTEGRA_IMP"])) != 1)
                            {
                                var imptoConcepto = new ComprobanteImpuestosTraslado();
                                // CLAVE_CFDI must match a member name of
                                // ComprobanteImpuestosTrasladoImpuesto, or Enum.Parse throws.
                                imptoConcepto.Impuesto = (ComprobanteImpuestosTrasladoImpuesto)Enum.Parse(typeof(ComprobanteImpuestosTrasladoImpuesto), dtImpuestos.Rows[0]["CLAVE_CFDI"].ToString());

                                switch (dtImpuestos.Rows[0]["EN_IMPORTE"].ToString())
                                {
                                    case "0": { imptoConcepto.TipoFactor = "Tasa"; break; }
                                    case "1": { imptoConcepto.TipoFactor = "Cuota"; break; }
                                    case "9": { imptoConcepto.TipoFactor = "Exento"; break; }
                                }

                                imptoConcepto.Tasa = Convert.ToDecimal(dtImpuestos.Rows[0]["POR_IMP"]) / 100;

                                // The document base is the sum of concept tax bases that share
                                // this tax key and rate.
                                imptoConcepto.Base =
                                    conceptoImpuestos.Where(imp => imp.ClaveImpuesto == dtImpuestos.Rows[0]["CLAVE_CFDI"].ToString())
                                                     .Where(x => x.Tasa == imptoConcepto.Tasa).Sum(itembase => itembase.Base);

                                imptoConcepto.Importe = item.Value;

                                traslados.Add(imptoConcepto);
                            }
                        }

                        impuestos.Traslados = traslados2.ToArray();
                    }
                    // Merges transfers that share rate and tax. Two codes that are both 16% IVA,
                    // with bases 100 and 50, become one entry with base 150. An unmerged entry is
                    // kept only when its amount is zero or more.
                    foreach (var traslado in traslados)
                    {
                        var agrupado = false;

                        foreach (var theTraslado in traslados2)
                        {
                            if (theTraslado.Tasa.Equals(traslado.Tasa) && theTraslado.Impuesto.Equals(traslado.Impuesto))
                            {
                                theTraslado.Base += traslado.Base;
                                theTraslado.Importe += traslado.Importe;
                                agrupado = true;
                                break;
                            }
                        }

                        if (!agrupado)
                        {
                            if (traslado.Importe >= 0)
                            {
                                var traslado2 = new ComprobanteImpuestosTraslado();
                                traslado2.Base = traslado.Base;
                                traslado2.Importe = traslado.Importe;
                                traslado2.TipoFactor = traslado.TipoFactor;
                                traslado2.Tasa = traslado.Tasa;
                                traslado2.Impuesto = traslado.Impuesto;
                                traslados2.Add(traslado2);
                            }
                        }
                    }
                    impuestos.Traslados = traslados2.ToArray();

                    // The total is taken from the unmerged list, with each amount rounded to 2
                    // decimals.
                    impuestos.TotalImpuestosTrasladados = traslados.Sum(P => Math.Round(P.Importe, 2));
                    impuestos.TotalImpuestosTrasladadosSpecified = true;

                    // No retention is built in this method, so this total is 0 and Retenciones
                    // becomes null below.
                    impuestos.TotalImpuestosRetenidos = retenciones.Sum(P => Math.Round(P.Importe, 2));
                    impuestos.TotalImpuestosRetenidosSpecified = true;
                    retenciones2 = retenciones;

                    impuestos.Retenciones = retenciones2.ToArray();

                    // Empty arrays are replaced by null, so the request carries no empty transfer
                    // or retention lists.
                    if (impuestos.Traslados.Count().Equals(0))
                        impuestos.Traslados = null;

                    if (impuestos.Retenciones.Count().Equals(0))
                        impuestos.Retenciones = null;

                    request.Impuestos = impuestos;

                    // The local taxes go to the document in their complement, as the ticket builder does.
                    if (objImpuestosLocales != null)
                    {
                        // Local totals are plain sums of the dictionary values for TIPO_IMP "3"
                        // codes.
                        objImpuestosLocales.TotaldeTraslados = traslados3.Sum(P => P.Importe);
                        objImpuestosLocales.TotaldeRetenciones = retenciones3.Sum(P => P.Importe);
                        objImpuestosLocales.TrasladosLocales = traslados3;
                        objImpuestosLocales.RetencionesLocales = retenciones3;
                        request.Complemento = new Complemento();
                        request.Complemento.Complementos.Add(objImpuestosLocales);
                    }

                    // Total is round(SubTotal - discounts + transfers - retentions, 2). A SubTotal
                    // of 200, discounts of 20 and transfers of 28.80 give 208.80, and local
                    // transfers of 3.00 then make it 211.80.
                    request.TotalFacturar = Math.Round(
                        request.SubTotal - TotalDescuento.TotalDescuento + request.Impuestos.TotalImpuestosTrasladados -
                        request.Impuestos.TotalImpuestosRetenidos, 2);
                    if (objImpuestosLocales != null)
                        request.TotalFacturar += Math.Round(objImpuestosLocales.TotaldeTraslados - objImpuestosLocales.TotaldeRetenciones, 2);

                    // The note list and note text are left empty on this request.
                    request.NotaDeVentas = new List<string>();
                    request.NotaFactura = string.Empty;

                    Cursor.Current = Cursors.Default;

                    return request;
                }
            }

        }
    }
}
