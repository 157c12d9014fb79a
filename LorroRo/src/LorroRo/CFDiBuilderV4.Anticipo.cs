/*
 * Builds the CFDI 4.0 credit note that applies advance payments, plus two helpers that the payment
 * receipt also uses. DefinirExpedicionYEmisor fills the place of issue and the issuer, and
 * ReceptorDelCliente maps a joined customer row to the receiver. GeneraAnticipo_PACIFIC fills the
 * header first, then reads the related stamped documents. Their quoted folio list feeds either the
 * totals query or the customer query, depending on whether the folio is itself an advance. The
 * totals must be set before the concept, which copies the subtotal. Every read goes through
 * Repository.FillRecordSet with concatenated SQL whose text values pass through SqlTexto.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LorroRo.Models;

namespace LorroRo
{
    public partial class CFDiBuilderV4
    {
        /// <summary>The place of issue of company 1 (its postal code and place, "No Identificado" without them) and the issuer.</summary>
        private void DefinirExpedicionYEmisor(CFDiRequestV4 cfdi)
        {
            // Rows[0][0] below is CP_EMP, the first column of this query, so the postal code alone
            // decides whether a place was found.
            DataTable dtLugarExpedicion = Repository.FillRecordSet("SELECT CP_EMP, DES_EXPED FROM tblEmpresa JOIN tblExpedicion ON tblEmpresa.EXPEDICION = tblExpedicion.COD_EXPED WHERE COD_EMPRESA = 1");
            // Both fields fall back together: no row, or an empty postal code, sets both of them
            // to "No Identificado".
            bool hayLugar = dtLugarExpedicion.Rows.Count > 0 && !dtLugarExpedicion.Rows[0][0].Equals(string.Empty);
            cfdi.LugarExpedicion = hayLugar ? dtLugarExpedicion.Rows[0]["CP_EMP"].ToString() : "No Identificado";
            cfdi.LugarDeExpedicion = hayLugar ? dtLugarExpedicion.Rows[0]["DES_EXPED"].ToString() : "No Identificado";
            // The provider name given to the issuer cache follows the repository's own provider:
            // OleDb when it creates an OleDbConnection, ODBC otherwise. The issuer is company "1",
            // as in the query above.
            cfdi.Emisor = CacheFacturacion.ObtenerEmisor(Repository.ConnectionString, Repository.Provider.CreateConnection() is OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc", "1");
        }

        /// <summary>The CFDI 4.0 receiver from a customer row (tblCatClientes with its city, state and country): its RFC without separators, tax regime and postal code.</summary>
        private static ReceptorV4 ReceptorDelCliente(DataRow cliente, string strEmails, string usoCFDI)
        {
            var receptor = new ReceptorV4();
            receptor.CodigoCliente = cliente["COD_CLI"].ToString();
            // Separators are stripped from the RFC: "ABC-010101 X1_2" becomes "ABC010101X12".
            receptor.RFC = cliente["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "").Replace("_", "");
            receptor.RazonSocial = cliente["NOM_CLI"].ToString();
            receptor.Email = strEmails;
            receptor.DomicilioFiscalReceptor = cliente["COP_CLI"].ToString();
            receptor.RegimenFiscalReceptor = cliente["REGIMEN"].ToString();
            // Only a customer whose country code is not "MEX" gets a residence country and a
            // foreign tax id; for Mexican customers both stay unset.
            if (!cliente["NOM_PAIS"].ToString().Equals("MEX"))
            {
                receptor.PaisResidencia = cliente["NOM_PAIS"].ToString();
                receptor.ClaveTributariaExterior = cliente["RIF_CFDI"].ToString();
            }
            receptor.UsoCFDi = usoCFDI;
            // An empty postal code or interior number becomes null rather than an empty string,
            // and an empty municipality falls back to the city name, so Localidad is filled
            // whenever the city is.
            receptor.Domicilio = new DomicilioFiscal
            {
                Calle = cliente["CALL_NUM"].ToString(),
                CodigoPostal = string.IsNullOrEmpty(cliente["COP_CLI"].ToString()) ? null : cliente["COP_CLI"].ToString(),
                Colonia = cliente["COL_CLI"].ToString(),
                Ciudad = cliente["DES_CID"].ToString(),
                Localidad = string.IsNullOrEmpty(cliente["MUN_CID"].ToString()) ? cliente["DES_CID"].ToString() : cliente["MUN_CID"].ToString(),
                EntidadFederativa = cliente["DES_EST"].ToString(),
                Pais = cliente["DES_PAIS"].ToString(),
                NumeroExterior = cliente["NUM_EXT"].ToString(),
                NumeroInterior = string.IsNullOrEmpty(cliente["NUM_INT"].ToString()) ? null : cliente["NUM_INT"].ToString()
            };
            return receptor;
        }

        /// <summary>
        /// CFDI 4.0 credit note ("E", related 07) that applies the advances paid for strFacturaFolio (an invoice whose sale
        /// notes the advances paid, or the advance document itself): one concept "Aplicación de anticipo" for the advances'
        /// amount without tax, its IVA, and the receiver with the use the caller gives.
        /// </summary>
        private CFDiRequestV4 GeneraAnticipo_PACIFIC(string strFacturaFolio, string strTipoDocto, string strEmails, string UsoCFDI)
        {
            CFDiRequestV4 cfdi = new CFDiRequestV4();
            ParametrosGenerales parGen = Repository.GetEmpresaParametrosGenerales();
            // Whether the folio is itself an advance document steers three steps: which related
            // documents are read, and which folio set the totals query and the customer query use.
            bool bEsAnticipo = RevisarSiEsFolioAnticipo(strFacturaFolio);

            // Folio of document type "7", numbered from the company's general parameters; payment
            // form 30 and method PUE below are fixed for every advance note.
            DefinirNumeroDelFolio(cfdi, "7", strFacturaFolio, parGen.FacturaElectronicaFolioNumero);
            DefinirPrecomprobante(cfdi);
            AsignarTipoPrecomprobante(cfdi, "E", TipoComprobante.NotaCreditoAnticipo);
            DefinirSerie(cfdi, "", "unica");
            AsignarFormaDePago(cfdi, "30", FormaPago.ComplementoRecibosPago);
            AsignarMetodoDePago(cfdi, c_MetodoPago.PUE, "PUE");

            #region CFDIs Relacionados
            DataTable dt = ObtenerFoliosRelacionadosAnticipos(strFacturaFolio, bEsAnticipo);
            // Each related row becomes a CFDI related by type 07, with its internal folio, UUID
            // and amount; an empty or non-numeric IMP_DOC makes Convert.ToDecimal throw.
            var relacionados = dt.Rows.Cast<DataRow>().Select(dr => new ComprobanteCfdiRelacionadosCfdiRelacionado
            {
                FolioInternoPS = dr["FOLIO_INTERNO"].ToString(),
                UUID = dr["TIMBRE_UUID"].ToString(),
                Importe = Convert.ToDecimal(dr["IMP_DOC"].ToString())
            }).ToArray();
            // Without related rows the IN lists below would be empty, so no request is built.
            if (relacionados.Length == 0) return null;
            // Quoted, escaped folios are joined for the IN lists: folios A1 and B2 give 'A1','B2'.
            string sFolios = string.Join(",", relacionados.Select(r => "'" + SqlTexto(r.FolioInternoPS) + "'"));
            if (relacionados.Length > 0)
                cfdi.CfdiRelacionados = new ComprobanteCfdiRelacionados { TipoRelacion = "07", CfdiRelacionado = relacionados };
            #endregion

            #region Subtotal, total e impuestos
            // The advance documents' amounts include their tax: IMP_DOC 1160.00 with IVA_DOC 160.00 gives 1000.00 + 160.00.
            string sSql = "SELECT SUM(IMP_DOC) AS IMP_DOC, SUM(IVA_DOC) AS IVA_DOC, MAX(POR_IMP) AS POR_IMP FROM tblEncCargosAbonos WHERE FOL_DOC " +
                          (bEsAnticipo ? "= '" + SqlTexto(strFacturaFolio) + "';" : "IN (" + sFolios + ");");
            // The aggregate returns one row. With an advance folio it sums that document alone,
            // otherwise every related folio.
            DataRow totales = Repository.FillRecordSet(sSql).Rows[0];
            cfdi.SubTotal = Math.Round(Convert.ToDecimal(totales["IMP_DOC"]) - Convert.ToDecimal(totales["IVA_DOC"]), 2);
            // The total keeps the tax, which the subtotal above subtracts; both are rounded to two
            // decimals.
            cfdi.TotalFacturar = Math.Round(Convert.ToDecimal(totales["IMP_DOC"]), 2);
            #endregion

            #region Moneda y Expedicion
            cfdi.Moneda = "PESOS MEXICANOS";
            cfdi.TipoMonedaAbrev = "MXN";
            // The issuer and place of issue come from company 1, through the same helper the
            // payment receipt uses.
            DefinirExpedicionYEmisor(cfdi);
            #endregion

            #region Receptor
            // The customer is looked up through tblFacturasEnc: by the folio itself when it is not
            // an advance, by the related folios when it is. The inner joins drop a customer that
            // has no matching city, state or country row.
            sSql = "SELECT tblCatClientes.COD_CLI, tblCatClientes.NOM_CLI, tblCatClientes.NOM_COM, tblCatClientes.RFC_CLI, tblCatClientes.CALL_NUM, tblCatClientes.COP_CLI, tblCatClientes.COL_CLI, tblCiudad.DES_CID, tblCiudad.MUN_CID, tblEstado.DES_EST, tblPais.DES_PAIS, tblCatClientes.NUM_EXT, tblCatClientes.NUM_INT, tblPais.NOM_PAIS, tblCatClientes.RIF_CFDI, tblCatClientes.REGIMEN FROM tblCatClientes " +
                   "INNER JOIN tblCiudad on tblCatClientes.COD_CID = tblCiudad.COD_CID " +
                   "INNER JOIN tblEstado on tblCatClientes.COD_EST = tblEstado.COD_EST " +
                   "INNER JOIN tblPais on tblCatClientes.COD_PAIS = tblPais.COD_PAIS " +
                   "WHERE COD_CLI = (SELECT DISTINCT COD_CLI FROM tblFacturasEnc WHERE FOLIO_FAC " +
                   (!bEsAnticipo ? "= '" + SqlTexto(strFacturaFolio) + "')" : "IN (" + sFolios + "))");
            // Rows[0] throws when no customer row comes back.
            DataRow cliente = Repository.FillRecordSet(sSql).Rows[0];
            // The use is "G02" when the caller passes none.
            var receptor = ReceptorDelCliente(cliente, strEmails, string.IsNullOrEmpty(UsoCFDI) ? "G02" : UsoCFDI);
            cfdi.Receptor = receptor;
            #endregion

            #region Conceptos
            // A single concept of quantity 1 whose unit value and amount both equal the subtotal,
            // so concept and document agree; this needs SubTotal to be set above first.
            var concepto = new ConceptoV4
            {
                ClaveProdServ = "84111506", //Servicios de facturación
                Cantidad = decimal.One,
                ClaveDeUnidad = "ACT",
                Unidad = "ACT",
                Descripcion = "Aplicación de anticipo",
                ValorUnitario = cfdi.SubTotal,
                Importe = cfdi.SubTotal,
                ObjetoImp = "02"
            };
            // The tax base is the concept's value, and this same IVA object supplies the
            // document-level transfer below, so both carry equal base, rate and amount.
            var iva = new ImpuestoConcepto
            {
                Base = concepto.ValorUnitario,
                ClaveImpuesto = "002",
                Tipo = TipoImpuestos.Traslado,
                TipoFactor = "Tasa",
                // POR_IMP is a percentage: 16 is a rate of 0.16. The amount is the stored IVA_DOC.
                Tasa = Math.Round(Convert.ToDecimal(totales["POR_IMP"]), 2) / 100,
                Importe = Math.Round(Convert.ToDecimal(totales["IVA_DOC"]), 2)
            };
            concepto.Impuestos.Add(iva);
            cfdi.Conceptos = new List<ConceptoV4> { concepto };

            // The Specified flag makes the total of transferred taxes appear in the document.
            cfdi.Impuestos = new ComprobanteImpuestos
            {
                Traslados = new[] { new ComprobanteImpuestosTraslado { Impuesto = ComprobanteImpuestosTrasladoImpuesto.IVA, TipoFactor = iva.TipoFactor, Tasa = iva.Tasa, Base = iva.Base, Importe = iva.Importe } },
                TotalImpuestosTrasladados = iva.Importe,
                TotalImpuestosTrasladadosSpecified = true
            };
            #endregion

            // No sales notes and no invoice note are attached to the credit note.
            cfdi.NotaDeVentas = new List<string>();
            cfdi.NotaFactura = string.Empty;
            return cfdi;
        }
    }
}
