/*
 * Builds the CFDi request that reactivates a set of tickets already included in a stamped global
 * invoice, returning null when the folio is not global or has no stamped electronic record. The
 * ticket folios arrive as a semicolon-separated list, and the global folio is embedded in every
 * SQL query after its quotes are doubled. Header, payment, client and line data are read through
 * the repositories, and the result is related to the global invoice's UUID. The lines are grouped
 * by their pair of tax codes, each group becoming one concept with quantity 1. Per-code tax
 * amounts are gathered in a dictionary during that loop and then turned into document-level
 * transfers or a local-tax complement before the total is computed.
 */
using System;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LorroRo.Models;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace LorroRo
{
    public partial class CFDiBuilderV3 : CFDiBuilder, ICFDiBuilderV3
    {
        /// <summary>
        /// Este método sirve para convertir la parte visual de la Nota de venta a la estructura que requiere la clase de ConvertirAFactura,
        /// esta sólo se encarga de construir la factura de los tickets relacionados a una factura global.
        /// </summary>
        /// <param name="strFolioNV"> Delimitado por punto y coma </param>
        /// <param name="strTipoDocto"></param>
        /// <param name="strFolioGlobal"></param>
        /// <param name="strEmails"></param>
        /// <returns></returns>
        private CFDiRequestV3 ReactivarTicketEnGlobal_PACIFIC(string strFolioNV, string strFolioGlobal, string strTipoDocto, string strEmails, bool bDescuentoDesglosado,bool desglosarIEPS)
        {
            // The wait cursor is set before any query runs, and each of the three return paths
            // sets it back to the default before leaving.
            Cursor.Current = Cursors.WaitCursor;
            DataTable dtNotaDeVentaEncabezado, dtNotaDeVentaClientesEncabezado, dtNotaDeVentaDetalle, dtFolioFactura;
            CFDiRequestV3 oCFDiRequest = new CFDiRequestV3();
            // The general company parameters supply the folio number handed to
            // DefinirNumeroDelFolio a few steps below.
            LorroRo.Models.ParametrosGenerales _generales = Repository.GetEmpresaParametrosGenerales();
            // This second repository, built from the two connection strings, serves the
            // stamped-invoice lookup and the EsImpuestoIntegrado checks; every other query goes
            // through this.Repository.
            Repository repo = new Repository(this._connectionStringDSN, _connectionStringAsistencia);
            // Maps a tax code to its amount summed over all concept rows, each amount rounded to 2
            // places as it is added; the tax section after the loop reads only this map.
            System.Collections.Generic.IDictionary<int, decimal> TotImpRetTras = new Dictionary<int, decimal>();
            string cSQLString = string.Empty;
            // When the folio is not recognized as global, the method returns null without building
            // anything.
            var bEsGlobal = RevisarSiEsFolioGlobal(strFolioGlobal);
            #region ReactivacionQ&D
            if (!bEsGlobal)
            {
                Cursor.Current = Cursors.Default; return null;
            }
            else
            {
                #region Código para Factura Global
                // Single quotes are doubled so the folio can sit inside the SQL string literals
                // below; for example, a folio O'1 becomes O''1.
                string folioGlobalSql = (strFolioGlobal ?? string.Empty).Replace("'", "''");
                #region Definición del folio de la nota.
                // strFolioNV still holds the raw semicolon-separated list at this point; it is
                // rewritten into a quoted list only when the concepts are built.
                DefinirNumeroDelFolio(oCFDiRequest, "8", strFolioNV, _generales.FacturaElectronicaFolioNumero);
                #endregion

                #region Definición del folio de comprobación
                DefinirPrecomprobante(oCFDiRequest);
                #endregion

                #region Previsulauzacion
                this.AsignarTipoPrecomprobante(oCFDiRequest, "E", TipoComprobante.Factura);
                #endregion

                #region Serie y folio
                this.DefinirSerie(oCFDiRequest, "", "unica");
                #endregion

                #region Metodo de pago
                // Reads the global invoice header; if the folio has no header row, Rows[0] on the
                // next line throws.
                cSQLString = "SELECT SAT_MPAGO, IMPORTE_CRED, FEC_VENC, FEC_FAC FROM tblfacturasEnc WHERE folio_fac = '" + folioGlobalSql + "';";
                dtNotaDeVentaEncabezado = this.Repository.FillRecordSet(cSQLString);

                // Any method value other than a trimmed "PUE" is treated as PPD.
                if (dtNotaDeVentaEncabezado.Rows[0]["SAT_MPAGO"].ToString().Trim() == "PUE")
                    this.AsignarMetodoDePago(oCFDiRequest, c_MetodoPago.PUE, "PUE");
                else
                    this.AsignarMetodoDePago(oCFDiRequest, c_MetodoPago.PPD, "PPD");
                #endregion

                # region CONDICIONES_DE_PAGO
                // Zero credit amount means cash terms; otherwise the terms are the whole days
                // between the invoice date and the due date, both truncated to the date part.
                if (Convert.ToDecimal(dtNotaDeVentaEncabezado.Rows[0]["IMPORTE_CRED"].ToString()) == 0)
                {
                    oCFDiRequest.CondicionesDePago = ("A 0 DIAS");
                }
                else
                {
                    DateTime fechVenc = Convert.ToDateTime(dtNotaDeVentaEncabezado.Rows[0]["FEC_VENC"].ToString()).Date;
                    DateTime fechFac = Convert.ToDateTime(dtNotaDeVentaEncabezado.Rows[0]["FEC_FAC"].ToString()).Date;
                    // For example, a due date 30 days after the invoice date gives "A 30 DIAS".
                    oCFDiRequest.CondicionesDePago = ("A " + (fechVenc - fechFac).Days.ToString() + " DIAS");
                }
                #endregion

                #region Forma de pago
                // Sums the cash movements of the invoice's tickets by SAT payment key, largest sum
                // first, so the first row is the dominant form of payment.
                cSQLString = "(SELECT DISTINCT tblFormasPago.CLAVE_SAT, SUM(IMP_MBA) AS SUMATORIA " +
                        "FROM (tblNotasporFactura JOIN tblAuxCaja ON tblNotasporFactura.FOLIO_NV = tblAuxCaja.REF_DOC) " +
                                   "JOIN tblFormasPago ON tblFormasPago.COD_FRP = tblAuxCaja.COD_FRP " +
                        "WHERE FOLIO_FACT = '" + folioGlobalSql + "' GROUP BY tblFormasPago.CLAVE_SAT ORDER BY SUMATORIA DESC) ";
                DataTable dtRS = Repository.FillRecordSet(cSQLString);
                // With no movements, the query text is replaced by a constant 99 row; otherwise
                // the same grouped query simply runs a second time on the next line.
                if (dtRS.Rows.Count == 0) cSQLString = "SELECT 99 AS CLAVE_SAT";
                DataTable dtRS2 = this.Repository.FillRecordSet(cSQLString);
                oCFDiRequest.FormaPago = string.Empty;
                // Document type "1" falls back to key 01 when the second query still returns no
                // rows.
                if (strTipoDocto.Equals("1") && dtRS2.Rows.Count.Equals(0))
                {
                    cSQLString = "SELECT '01' AS CLAVE_SAT";
                    dtRS2 = this.Repository.FillRecordSet(cSQLString);
                }
                // Only the first row's key is used, which is the largest sum or the fallback.
                string strNoFormaDePago = dtRS2.Rows[0]["CLAVE_SAT"].ToString();
                this.AsignarFormaDePago(oCFDiRequest, strNoFormaDePago, LansaNix.Framework.CFDi.Business.Entity.Contract.FormaPago.Pago);
                #endregion

                #region Moneda
                oCFDiRequest.Moneda = "PESOS MEXICANOS";
                oCFDiRequest.TipoMonedaAbrev = "MXN";
                #endregion

                #region Descuento desglosado
                // Accumulates the breakdown discount across concepts; it grows only when the
                // discount is broken down and positive, and it is subtracted once when the total
                // is computed.
                Descuento descDesglosado = new Descuento();
                descDesglosado.TotalDescuento = 0.0000M;
                descDesglosado.MotivoDescuento = "DESCUENTO";
                #endregion
                #region Nota de crédito
                // Fetches the UUID, total and internal folio of the stamped global invoice;
                // without a stamped record the method returns null, because the relation below
                // needs that UUID.
                dtFolioFactura = repo.FillRecordSet("SELECT TIMBRE_UUID, TOT_DOC,FOLIO_INTERNO FROM tblFacturaElectronica INNER JOIN tblFacturasEnc ON FOLIO_INTERNO = FOLIO_FAC WHERE FOLIO_INTERNO = '" + folioGlobalSql + "';");

                if (dtFolioFactura.Rows.Count.Equals(0))
                {
                    Cursor.Current = Cursors.Default; return null;
                }
                else
                {
                    // Exactly one related document is built, the global invoice itself, carrying
                    // its UUID, folio and total amount.
                    List<ComprobanteCfdiRelacionadosCfdiRelacionado> uuidRelaciones = new List<ComprobanteCfdiRelacionadosCfdiRelacionado>();
                    ComprobanteCfdiRelacionados comprobanteCfdiRelacionados = new ComprobanteCfdiRelacionados();
                    ComprobanteCfdiRelacionadosCfdiRelacionado cfdirel = new ComprobanteCfdiRelacionadosCfdiRelacionado();
                    cfdirel.FolioInternoPS = dtFolioFactura.Rows[0]["FOLIO_INTERNO"].ToString();
                    cfdirel.UUID = dtFolioFactura.Rows[0]["TIMBRE_UUID"].ToString();
                    String cImporte = dtFolioFactura.Rows[0]["TOT_DOC"].ToString();
                    cfdirel.Importe = Convert.ToDecimal(cImporte);
                    uuidRelaciones.Add(cfdirel);
                    comprobanteCfdiRelacionados.CfdiRelacionado = uuidRelaciones.ToArray();
                    // Relation type 01 in the SAT catalog marks a credit note for the related
                    // documents, matching the region's purpose.
                    comprobanteCfdiRelacionados.TipoRelacion = "01";
                    oCFDiRequest.CfdiRelacionados = comprobanteCfdiRelacionados;
                }
                #endregion
                #region Emisor
                // The emitter comes from a cache keyed by connection string, with the provider
                // name chosen by the connection type: OleDb for an OleDbConnection and Odbc for
                // anything else.
                oCFDiRequest.Emisor = CacheFacturacion.ObtenerEmisor(this.Repository.ConnectionString, this.Repository.Provider.CreateConnection() is System.Data.OleDb.OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc", "1");
                #endregion

                #region Cliente
                // Resolves the client through the global invoice header, then joins city, state
                // and country for the fiscal address.
                cSQLString = "SELECT tblCatClientes.NOM_CLI, tblCatClientes.RFC_CLI, tblCatClientes.CALL_NUM, tblCatClientes.COP_CLI, tblCatClientes.COL_CLI, tblCiudad.DES_CID, tblCiudad.MUN_CID, tblEstado.DES_EST, tblPais.DES_PAIS, tblCatClientes.NUM_EXT, tblCatClientes.NUM_INT, tblPais.NOM_PAIS, tblCatClientes.RIF_CFDI FROM tblCatClientes" +
                            " INNER JOIN tblCiudad on tblCatClientes.COD_CID = tblCiudad.COD_CID" +
                            " INNER JOIN tblEstado  on tblCatClientes.COD_EST = tblEstado.COD_EST" +
                            " INNER JOIN tblPais on tblCatClientes.COD_PAIS = tblPais.COD_PAIS" +
                            " WHERE COD_CLI = (SELECT DISTINCT COD_CLI FROM tblFacturasEnc WHERE FOLIO_FAC = '" + folioGlobalSql + "' )";
                dtNotaDeVentaClientesEncabezado = this.Repository.FillRecordSet(cSQLString);

                ReceptorV3 receptor = new ReceptorV3();
                // Spaces, hyphens and underscores are stripped from the RFC; for example, "ABC-123
                // 45_6" becomes "ABC123456".
                receptor.RFC = dtNotaDeVentaClientesEncabezado.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "").Replace("_", "");
                receptor.RazonSocial = dtNotaDeVentaClientesEncabezado.Rows[0]["NOM_CLI"].ToString();
                receptor.Email = strEmails;
                // Only a country code other than "MEX" fills the residence country and the foreign
                // tax id.
                if (!dtNotaDeVentaClientesEncabezado.Rows[0]["NOM_PAIS"].ToString().Equals("MEX"))
                {
                    receptor.PaisResidencia = dtNotaDeVentaClientesEncabezado.Rows[0]["NOM_PAIS"].ToString();
                    receptor.ClaveTributariaExterior = dtNotaDeVentaClientesEncabezado.Rows[0]["RIF_CFDI"].ToString();
                }
                receptor.UsoCFDi = "P01";

                DomicilioFiscal domFiscal = new DomicilioFiscal();
                domFiscal.Calle = dtNotaDeVentaClientesEncabezado.Rows[0]["CALL_NUM"].ToString();
                // An empty postal code becomes null instead of an empty string, and the interior
                // number below is handled the same way.
                domFiscal.CodigoPostal = String.IsNullOrEmpty(dtNotaDeVentaClientesEncabezado.Rows[0]["COP_CLI"].ToString()) ? null : dtNotaDeVentaClientesEncabezado.Rows[0]["COP_CLI"].ToString();
                domFiscal.Colonia = dtNotaDeVentaClientesEncabezado.Rows[0]["COL_CLI"].ToString();
                domFiscal.Ciudad = dtNotaDeVentaClientesEncabezado.Rows[0]["DES_CID"].ToString();
                // When the municipality is empty, the locality falls back to the city name.
                domFiscal.Localidad = String.IsNullOrEmpty(dtNotaDeVentaClientesEncabezado.Rows[0]["MUN_CID"].ToString()) ? dtNotaDeVentaClientesEncabezado.Rows[0]["DES_CID"].ToString() : dtNotaDeVentaClientesEncabezado.Rows[0]["MUN_CID"].ToString();
                domFiscal.EntidadFederativa = dtNotaDeVentaClientesEncabezado.Rows[0]["DES_EST"].ToString();
                domFiscal.Pais = dtNotaDeVentaClientesEncabezado.Rows[0]["DES_PAIS"].ToString();
                domFiscal.NumeroExterior = dtNotaDeVentaClientesEncabezado.Rows[0]["NUM_EXT"].ToString();
                domFiscal.NumeroInterior = String.IsNullOrEmpty(dtNotaDeVentaClientesEncabezado.Rows[0]["NUM_INT"].ToString()) ? null : dtNotaDeVentaClientesEncabezado.Rows[0]["NUM_INT"].ToString();
                receptor.Domicilio = domFiscal;

                oCFDiRequest.Receptor = receptor;
                #endregion

                #region Conceptos

                // TotalImporte becomes the subtotal, and integrated second taxes are also added
                // into it inside the loop.
                Decimal TotalImporte = 0.0000M, TotalValorUnitarioConImpuesto = 0.00000000M, ImporteNVSinDescuento = 0.00M;
                Decimal auxValorUnitario = 0.00000000M;
                string UND_MED_final = "";
                // Turns the list into the inner part of an IN clause; for example, "A;B" becomes
                // "'A','B'," and then "'A','B", and after the leading quote is dropped it reads
                // A','B, which the query wraps as ('A','B').
                string[] folios_desgloce = strFolioNV.Split(new char[] { ';' });
                strFolioNV = string.Empty;
                for (int i = 0; i < folios_desgloce.Length; i++) strFolioNV += "'" + folios_desgloce[i].Replace("'", "''") + "',";
                strFolioNV = strFolioNV.Substring(0, strFolioNV.Length - 2);
                strFolioNV = strFolioNV.Substring(1);

                // Sums the selected tickets' lines of the global invoice, grouped by the first and
                // second tax codes, so each distinct tax pair yields one concept row.
                dtNotaDeVentaDetalle = this.Repository.FillRecordSet("SELECT FOLIO_FAC, COD1_ART, SUM(CAN_ART) AS CAN_ART, SUM(PCIO_VEN) AS PCIO_VEN, SUM(PCIO_VEN * CAN_ART) AS IMP_LINEAS, 'ACT' AS COD_UND, 0.0000 AS POR_DES, IMP1_ART, IMP2_ART, 1 AS EQV_UND, 0.0000 AS DECTO_ADI, 1 AS COD_MON, SUM(IMP1_REG) AS IMP1_REG, SUM(IMP2_REG) AS IMP2_REG, COD1_IMP, COD2_IMP, SUM(IMPTO_IMP) AS IMPTO_IMP, 1 AS TIP_CAM, 0 AS NUM_MOV, SUM(IMP_SINDESC) AS IMP_SINDESC, SUM(DCTO_GRAL) AS DCTO_GRAL, SUM(PCIO_UNI) AS PCIO_UNI, '' NUM_LOT, FEC_CAD, 'ACT' AS UND_CFDI, FOLIO_NV, CVEART_CFDI, SUM(IMPINT_REN) AS IMPINT_REN FROM tblFacturasRen WHERE FOLIO_FAC = '" + folioGlobalSql + "' AND FOLIO_NV IN ('" + strFolioNV + "') GROUP BY COD1_IMP, COD2_IMP;");

                List<ConceptoV33> conceptos = new List<ConceptoV33>();

                // Each grouped row produces one concept, adds its taxes to TotImpRetTras, and adds
                // its amount to TotalImporte.
                foreach (DataRow dr in dtNotaDeVentaDetalle.Rows)
                {
                    // Passing true makes GetTotalMemory wait for a full garbage collection before
                    // each row is processed.
                    GC.GetTotalMemory(true);
                    UND_MED_final = dr["UND_CFDI"].ToString();

                    ConceptoV33 cpto = new ConceptoV33();
                    decimal Desc = 0.0000M;
                    #region Cálculos para la información financiera no factura global
                    // This branch runs only when the discount is broken down and the comprobante
                    // type set earlier is neither T nor P; in every other case the else branch
                    // runs.
                    if ((!oCFDiRequest.TipoDeComprobante.Equals("T") && !oCFDiRequest.TipoDeComprobante.Equals("P")) & bDescuentoDesglosado)
                    {
                        // Without the IEPS breakdown the unit value is the pre-discount amount,
                        // since the quantity is one. With it, the net price is grossed back up. For
                        // example, PCIO_VEN 90 with DCTO_GRAL 10 gives 90 / 90 * 100 = 100. A
                        // DCTO_GRAL of 100 makes the divisor zero and throws.
                        auxValorUnitario = !desglosarIEPS ? Convert.ToDecimal(dr["IMP_SINDESC"]) : Convert.ToDecimal(dr["PCIO_VEN"]) / (100 - Convert.ToDecimal(dr["DCTO_GRAL"])) * 100;
                        // The included-tax amount is subtracted from the discount base only when
                        // both tax codes have INTEGRA_IMP equal to "0".
                        decimal aux_imp_int = 0.00M;
                        int impuestoId = Convert.ToInt32(dr["COD1_IMP"].ToString()),
                            impuestoId2 = Convert.ToInt32(dr["COD2_IMP"].ToString());

                        // A tax code missing from tblImpuestos returns no row, and Rows[0] then
                        // throws.
                        DataTable th_integra_imp1 = Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + impuestoId),
                                  th_integra_imp2 = Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + impuestoId2);
                        if (th_integra_imp1.Rows[0][0].ToString() == "0" && th_integra_imp2.Rows[0][0].ToString() == "0")
                        {
                            aux_imp_int = Convert.ToDecimal(dr["IMPINT_REN"]);
                        }
                        // For example, IMP_SINDESC 116, no included tax and DCTO_GRAL 10 give a
                        // discount of 11.60.
                        Desc = Math.Round(((Convert.ToDecimal(dr["IMP_SINDESC"]) - aux_imp_int) * Convert.ToDecimal(dr["DCTO_GRAL"])) / 100, 2);
                        cpto.Importe = Convert.ToDecimal(dr["IMP_SINDESC"]);
                    }
                    #endregion
                    #region Cálculos para la información financiera factura global

                    else
                    {
                        // In this branch the unit value is the summed line amount, price times
                        // quantity, since each concept has quantity 1.
                        auxValorUnitario = Convert.ToDecimal(dr["IMP_LINEAS"]);
                        decimal aux_imp_int = 0.00M;

                        int impuestoId = Convert.ToInt32(dr["COD1_IMP"].ToString());
                        int impuestoId2 = Convert.ToInt32(dr["COD2_IMP"].ToString());
                        DataTable th_integra_imp1 = Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + impuestoId);
                        DataTable th_integra_imp2 = Repository.FillRecordSet("SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP = " + impuestoId2);
                        if (th_integra_imp1.Rows[0][0].ToString() == "0" && th_integra_imp2.Rows[0][0].ToString() == "0")
                        {
                            aux_imp_int = Convert.ToDecimal(dr["IMPINT_REN"]);
                        }
                        // The discount is computed the same way as in the other branch, but it
                        // counts toward the totals only when bDescuentoDesglosado is true.
                        Desc = Math.Round(((Convert.ToDecimal(dr["IMP_SINDESC"]) - aux_imp_int) * Convert.ToDecimal(dr["DCTO_GRAL"])) / 100, 2);
                        // The amount is the sum of the line amounts, rounded to 2 places.
                        cpto.Importe = Math.Round(auxValorUnitario, 2);
                    }
                    #endregion
                    // VALIDAR SI VALOR UNITARIO EN CERO 
                    if (auxValorUnitario == 0)
                    {
                        // The smallest positive value is used so the concept never carries a zero
                        // unit value.
                        auxValorUnitario = 0.000001m;
                    }
                    // This is the unit value after the zero substitution above, so it is at least
                    // 0.000001.
                    cpto.ValorUnitario = auxValorUnitario;
                    ImporteNVSinDescuento = ImporteNVSinDescuento + Math.Round((cpto.Importe), 2);

                    // VALIDAR SI EL IMPORTE ES CERO
                    if (cpto.Importe == 0)
                    {
                        // A zero amount is rebuilt from the unit value and CAN_ART, so a
                        // substituted 0.000001 unit value with a quantity of 3 gives 0.000003.
                        ImporteNVSinDescuento = ImporteNVSinDescuento + (auxValorUnitario) * Convert.ToDecimal(dr["CAN_ART"]);
                        cpto.Importe = (auxValorUnitario) * Convert.ToDecimal(dr["CAN_ART"]);
                    }
                    // Every concept gets the same description, product key and unit, with quantity
                    // 1; only Clave varies, taken from COD1_ART.
                    cpto.Descripcion = "Descuento (PS_CFDI33_GLOBAL_SAT)";
                    cpto.ClaveProdServ = "84111506";
                    cpto.ClaveDeUnidad = "ACT"; 
                    cpto.Unidad = "ACT";
                    cpto.Cantidad = 1.00m;
                    cpto.Clave = dr["COD1_ART"].ToString();
                    #region Validar si puede existir el decimal
                    // The unit value is first reduced by the discount and then increased by the
                    // first tax percentage; for example, 100 minus 10 at 16 percent gives 90 +
                    // 14.4 = 104.4.
                    cpto.ValorUnitarioConImpuesto = (cpto.ValorUnitario - Desc) + (((cpto.ValorUnitario - Desc)) * Convert.ToDecimal(dr["IMP1_ART"])) / 100;
                    #endregion
                    TotalValorUnitarioConImpuesto += Convert.ToDecimal(cpto.ValorUnitarioConImpuesto);

                    #region Descuento
                    decimal auxDescuento = Desc;
                    // The discount reaches the concept and the document total only when it is
                    // broken down and greater than zero.
                    if (bDescuentoDesglosado && auxDescuento > 0)
                    {
                        cpto.Descuento += auxDescuento;
                        descDesglosado.TotalDescuento += cpto.Descuento;
                    }
                    #endregion

                    // The subtotal takes the amount before discount, because the discount is
                    // subtracted separately in the total.
                    TotalImporte += Convert.ToDecimal(cpto.Importe);

                    List<ImpuestoConcepto> impuestos = new List<ImpuestoConcepto>();
                    int nIdImp1 = Convert.ToInt32(dr["COD1_IMP"].ToString());

                    #region TotalImpRetTras
                    // The first tax's amount for the row is always added under its code, even a
                    // local tax, which is routed later by its type.
                    if (!TotImpRetTras.ContainsKey(nIdImp1))
                        TotImpRetTras.Add(nIdImp1, Math.Round(Convert.ToDecimal(dr["IMP1_REG"]), 2));
                    else { TotImpRetTras[nIdImp1] += Math.Round(Convert.ToDecimal(dr["IMP1_REG"]), 2); }
                    #endregion

                    // A code missing from the catalog returns no row, and Rows[0] then throws.
                    DataTable dtImpuestos = this.Repository.FillRecordSet("SELECT CLAVE_CFDI, EN_IMPORTE, TIPO_IMP FROM tblImpuestos WHERE COD_IMP = " + dr["COD1_IMP"].ToString());

                    // Type "3" taxes are left off the concept and appear only in the local-tax
                    // complement built after the loop.
                    if (dtImpuestos.Rows[0]["TIPO_IMP"].ToString() != "3")
                    {
                        ImpuestoConcepto imp;
                        imp = new ImpuestoConcepto();
                        #region Valores fiscales
                        // For example, IMP_SINDESC 116, discount 11.60 and IMPINT_REN 0 give a
                        // base of 104.40; without the breakdown, the concept amount minus
                        // IMPINT_REN is used instead.
                        if (bDescuentoDesglosado)
                            imp.Base = (Convert.ToDecimal(dr["IMP_SINDESC"]) - cpto.Descuento) - Convert.ToDecimal(dr["IMPINT_REN"]);
                        else imp.Base = cpto.Importe - Convert.ToDecimal(dr["IMPINT_REN"]);
                        // A concept whose amount rounds to zero uses its unit value as the base.
                        if (Math.Round(cpto.Importe, 2).Equals(0.00M)) imp.Base = cpto.ValorUnitario;
                        imp.Base = Math.Round(imp.Base, 6);
                        imp.ClaveImpuesto = dtImpuestos.Rows[0]["CLAVE_CFDI"].ToString();
                        imp.Tipo = TipoImpuestos.Traslado;
                        // EN_IMPORTE 0 means Tasa, 1 means Cuota and 9 means empty; any other
                        // value leaves TipoFactor unset.
                        switch (dtImpuestos.Rows[0]["EN_IMPORTE"].ToString())
                        {
                            case "0": imp.TipoFactor = "Tasa"; break;
                            case "1": imp.TipoFactor = "Cuota"; break;
                            case "9": imp.TipoFactor = string.Empty; break;
                        }
                        // The catalog percentage becomes a fraction, so 16 becomes 0.16.
                        imp.Tasa = Convert.ToDecimal(dr["IMP1_ART"]) / 100;
                        imp.Importe = Math.Round(Convert.ToDecimal(dr["IMP1_REG"]), 2);
                        #endregion
                        // Taxes that EsImpuestoIntegrado reports as integrated are kept off the
                        // concept, though their amount still counts in TotImpRetTras.
                        if (!(repo.EsImpuestoIntegrado(nIdImp1) > 0)) impuestos.Add(imp);
                    }
                    #region Código para el segundo impuesto
                    bool segundoImpuesto = false;
                    int nIdImp2 = Convert.ToInt32(dr["COD2_IMP"].ToString());
                    #region TotalImpRetTras

                    // The second tax is counted and emitted only when its rate IMP2_ART is
                    // positive; segundoImpuesto records this for the block below.
                    if (!TotImpRetTras.ContainsKey(nIdImp2))
                    {
                        if (Convert.ToDecimal(dr["IMP2_ART"]) > 0)
                        {
                            segundoImpuesto = true;
                            TotImpRetTras.Add(nIdImp2, Math.Round(Convert.ToDecimal(dr["IMP2_REG"]), 2));
                        }
                    }
                    else
                    {
                        if (Convert.ToDecimal(dr["IMP2_ART"]) > 0)
                        {
                            segundoImpuesto = true;
                            TotImpRetTras[nIdImp2] += Math.Round(Convert.ToDecimal(dr["IMP2_REG"]), 2);
                        }
                    }
                    #endregion

                    if (segundoImpuesto)
                    {
                        dtImpuestos.Clear();
                        // The catalog row is reloaded for the second tax code, replacing the first
                        // tax's row.
                        dtImpuestos = this.Repository.FillRecordSet("SELECT CLAVE_CFDI, EN_IMPORTE, TIPO_IMP FROM tblImpuestos WHERE COD_IMP = " + dr["COD2_IMP"].ToString());

                        if (dtImpuestos.Rows[0]["TIPO_IMP"].ToString() != "3")
                        {
                            ImpuestoConcepto imp;
                            imp = new ImpuestoConcepto();
                            #region Valores fiscales
                            // Unlike the first tax, this base ignores bDescuentoDesglosado and
                            // does not subtract IMPINT_REN.
                            imp.Base = (Convert.ToDecimal(dr["IMP_SINDESC"]) - cpto.Descuento);
                            if (Math.Round(cpto.Importe, 2).Equals(0.00M)) imp.Base = cpto.ValorUnitario;
                            imp.Base = Math.Round(imp.Base, 6);
                            imp.ClaveImpuesto = dtImpuestos.Rows[0]["CLAVE_CFDI"].ToString();
                            imp.Tipo = TipoImpuestos.Traslado;
                            switch (dtImpuestos.Rows[0]["EN_IMPORTE"].ToString())
                            {
                                case "0": imp.TipoFactor = "Tasa"; break;
                                case "1": imp.TipoFactor = "Cuota"; break;
                                case "9": imp.TipoFactor = string.Empty; break;
                            }
                            imp.Tasa = Convert.ToDecimal(dr["IMP2_ART"]) / 100;
                            imp.Importe = Math.Round(Convert.ToDecimal(dr["IMP2_REG"]), 2);
                            #endregion
                            // An integrated second tax is left off the concept but added to
                            // TotalImporte, so it becomes part of the subtotal.
                            if (!(repo.EsImpuestoIntegrado(nIdImp2) > 0)) impuestos.Add(imp);
                            else
                                TotalImporte += imp.Importe;
                        }
                    }
                    #endregion

                    // A concept without taxes keeps Impuestos unset instead of holding an empty
                    // list.
                    if (impuestos.Count() > 0) cpto.Impuestos = impuestos;
                    conceptos.Add(cpto);
                }
                oCFDiRequest.Conceptos = conceptos;

                // The subtotal is the sum of concept amounts plus any integrated second taxes.
                oCFDiRequest.SubTotal = (TotalImporte);
                #endregion
                #region Impuestos y retenciones

                ComprobanteImpuestos impuestosComprobante = new ComprobanteImpuestos();

                List<ComprobanteImpuestosTraslado> imp_traslado = new List<ComprobanteImpuestosTraslado>();
                List<ComprobanteImpuestosRetencion> imp_retenciones = new List<ComprobanteImpuestosRetencion>();

                //Facturacion globlal
                List<ComprobanteImpuestosTraslado> imp_totalTraslados = new List<ComprobanteImpuestosTraslado>();
                List<ComprobanteImpuestosRetencion> imp_totalRetenciones = new List<ComprobanteImpuestosRetencion>();


                // The local-tax block is created lazily on the first type "3" code and stays null
                // otherwise, which gates the complement and the total adjustment below.
                ImpuestosLocales impuestosLocales = null;
                List<ImpuestosLocalesTrasladosLocales> imp_trasPorcentaje = new List<ImpuestosLocalesTrasladosLocales>();
                List<ImpuestosLocalesRetencionesLocales> imp_retPorcentaje = new List<ImpuestosLocalesRetencionesLocales>();


                foreach (KeyValuePair<int, Decimal> kvp in TotImpRetTras)
                {
                    // Each accumulated code is looked up with its type description; as above, a
                    // code missing from the catalog makes Rows[0] throw.
                    DataTable achTab = this.Repository.FillRecordSet("SELECT DES_TIPO, POR_IMP, INTEGRA_IMP, TIPO_IMP, DES_IMP, EN_IMPORTE, tblImpuestos.CLAVE_CFDI FROM tblImpuestos JOIN tblTipoImpuesto ON tblImpuestos.TIPO_IMP = tblTipoImpuesto.COD_TIPO WHERE COD_IMP = " + kvp.Key);
                    if (achTab.Rows[0]["TIPO_IMP"].ToString() == "3")
                    {
                        if (impuestosLocales == null) impuestosLocales = new ImpuestosLocales();
                        ImpuestosLocalesTrasladosLocales imp_localTras = new ImpuestosLocalesTrasladosLocales();
                        imp_localTras.Importe = kvp.Value;
                        imp_localTras.ImpLocTrasladado = achTab.Rows[0]["DES_IMP"].ToString();
                        // The local rate is stored as a fraction of the catalog percentage.
                        imp_localTras.TasadeTraslado = Convert.ToDecimal(achTab.Rows[0]["POR_IMP"].ToString()) / 100;
                        imp_trasPorcentaje.Add(imp_localTras);
                    }
                    else
                    {
                        #region IEPS
                        // Exempt codes and codes with INTEGRA_IMP of 1 or -1 add no document-level
                        // transfer.
                        if (!achTab.Rows[0]["DES_TIPO"].ToString().Equals("EXENTO") && (!Math.Abs(Convert.ToInt32(achTab.Rows[0]["INTEGRA_IMP"])).Equals(1)))
                        {
                            ComprobanteImpuestosTraslado con_imp_tras = new ComprobanteImpuestosTraslado();
                            // CLAVE_CFDI must match a member name of the transfer-tax enum; any
                            // other value makes Enum.Parse throw.
                            con_imp_tras.Impuesto = (ComprobanteImpuestosTrasladoImpuesto)System.Enum.Parse(typeof(ComprobanteImpuestosTrasladoImpuesto), achTab.Rows[0]["CLAVE_CFDI"].ToString());
                            switch (achTab.Rows[0]["EN_IMPORTE"].ToString())
                            {
                                case "0": con_imp_tras.TipoFactor = "Tasa"; break;
                                case "1": con_imp_tras.TipoFactor = "Cuota"; break;
                                case "9": con_imp_tras.TipoFactor = string.Empty; break;
                            }
                            con_imp_tras.Tasa = Convert.ToDecimal(achTab.Rows[0]["POR_IMP"]) / 100;
                            con_imp_tras.Importe = kvp.Value;
                            imp_traslado.Add(con_imp_tras);
                        }
                        #endregion
                        impuestosComprobante.Traslados = imp_totalTraslados.ToArray();
                    }
                }

                // Merges the per-code transfers into one entry per pair of tax and rate; an entry
                // that matches nothing is added only when its amount is zero or more.
                foreach (ComprobanteImpuestosTraslado impuestoActual in imp_traslado)
                {
                    bool impuestoEncontrado = false;
                    foreach (ComprobanteImpuestosTraslado in_tras in imp_totalTraslados)
                    {
                        // When two codes share both the tax and the rate, their amounts are summed
                        // into the first entry.
                        if (in_tras.Tasa.Equals(impuestoActual.Tasa) && in_tras.Impuesto.Equals(impuestoActual.Impuesto))
                        {
                            in_tras.Importe += impuestoActual.Importe;
                            impuestoEncontrado = true;
                            break;
                        }
                    }
                    if (!impuestoEncontrado && impuestoActual.Importe >= 0.00M)
                    {
                        ComprobanteImpuestosTraslado con_imp_tras = new ComprobanteImpuestosTraslado();
                        con_imp_tras.Importe = impuestoActual.Importe;
                        con_imp_tras.TipoFactor = impuestoActual.TipoFactor;
                        con_imp_tras.Tasa = impuestoActual.Tasa;
                        con_imp_tras.Impuesto = impuestoActual.Impuesto;
                        imp_totalTraslados.Add(con_imp_tras);
                    }
                }

                // This assignment replaces whatever Traslados held before with the merged list.
                impuestosComprobante.Traslados = imp_totalTraslados.ToArray();

                // The total transferred is taken from the unmerged per-code entries, each rounded
                // to 2 places.
                impuestosComprobante.TotalImpuestosTrasladados = imp_traslado.Sum(P => Math.Round(P.Importe, 2));
                impuestosComprobante.TotalImpuestosTrasladadosSpecified = true;
                // No retentions are added in this method, so the retained total is zero and the
                // list is set to null below.
                impuestosComprobante.TotalImpuestosRetenidos = imp_retenciones.Sum(P => Math.Round(P.Importe, 2));
                impuestosComprobante.TotalImpuestosRetenidosSpecified = true;

                //Asignando impuestos a la factura global
                imp_totalRetenciones = imp_retenciones;
                impuestosComprobante.Retenciones = imp_totalRetenciones.ToArray();


                // Empty arrays become null so that no empty node is emitted.
                if (impuestosComprobante.Retenciones.Count() == 0) impuestosComprobante.Retenciones = null;
                if (impuestosComprobante.Traslados.Count() == 0) impuestosComprobante.Traslados = null;
                oCFDiRequest.Impuestos = impuestosComprobante;

                // The local taxes go to the document in their complement, as the ticket builder does.
                if (impuestosLocales != null)
                {
                    // Local totals sum the local transfers and retentions; only transfers are ever
                    // added in this method.
                    impuestosLocales.TotaldeTraslados = imp_trasPorcentaje.Sum(P => P.Importe);
                    impuestosLocales.TotaldeRetenciones = imp_retPorcentaje.Sum(P => P.Importe);
                    impuestosLocales.TrasladosLocales = imp_trasPorcentaje;
                    impuestosLocales.RetencionesLocales = imp_retPorcentaje;
                    // A new complement is created to hold the local taxes, replacing any
                    // complement set before.
                    oCFDiRequest.Complemento = new Complemento();
                    oCFDiRequest.Complemento.Complementos.Add(impuestosLocales);
                }

                #region Total a facturar
                // For example, a subtotal of 100, a discount of 10, transfers of 14.40 and
                // retentions of 0 give a total of 104.40.
                oCFDiRequest.TotalFacturar = Math.Round((oCFDiRequest.SubTotal - descDesglosado.TotalDescuento + oCFDiRequest.Impuestos.TotalImpuestosTrasladados - oCFDiRequest.Impuestos.TotalImpuestosRetenidos), 2);
                // The net local taxes, rounded separately, are added on top of the federal total.
                if (impuestosLocales != null) oCFDiRequest.TotalFacturar += Math.Round(impuestosLocales.TotaldeTraslados - impuestosLocales.TotaldeRetenciones, 2);
                #endregion

                #endregion
                #endregion
                // The request leaves with an empty ticket list and an empty note, and the cursor
                // is reset before it returns.
                oCFDiRequest.NotaDeVentas = new List<string>() { };
                oCFDiRequest.NotaFactura = "";
                Cursor.Current = Cursors.Default; return oCFDiRequest;
            }
            #endregion
        }
    }
}
