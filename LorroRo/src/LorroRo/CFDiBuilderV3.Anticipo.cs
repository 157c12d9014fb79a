/*
 * Builds PACIFIC request objects for electronic invoices: a fixed sample transfer request and a
 * credit note that applies advance payments. GeneraAnticipo_PACIFIC drives the work, calling small
 * helpers that each write one or two fields straight onto the passed request. It then reads the
 * repository for related folios, totals, place of issue, issuer and receiver, and adds one concept
 * with one IVA transfer tax. The quoted folio list built while reading related rows feeds the
 * later IN clauses, so that query must run before the totals and receiver queries.
 */
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LorroRo.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Linq;

namespace LorroRo
{
    public partial class CFDiBuilderV3 : CFDiBuilder, ICFDiBuilderV3
    {
        #region Pruebas Id

        /// <summary>
        /// Every value in this sample is a literal and nothing is read from the database; the
        /// issuer and both of its addresses are filled with empty strings.
        /// </summary>
        public CFDiRequestV3 GeneraTrasladosPrueba_PACIFIC()
        {
            CFDiRequestV3 cfdi = new CFDiRequestV3();

            #region Emisor
            Emisor Emisor = new Emisor();
            Emisor.RazonSocial = "";
            Emisor.RFC = "";
            Emisor.Sucursal = "";
            Emisor.ClaveSucursal = "";
            DomicilioFiscal DomFiscal = new DomicilioFiscal();
            DomFiscal.Calle = "";
            DomFiscal.CodigoPostal = "";
            DomFiscal.Colonia = "";
            DomFiscal.Localidad = "";
            DomFiscal.Ciudad = "";
            DomFiscal.Pais = "";
            DomFiscal.NumeroExterior = "";
            DomFiscal.NumeroInterior = "";
            DomFiscal.EntidadFederativa = "";
            Emisor.DomicilioFiscal = DomFiscal;

            DomicilioFiscal DomExpedido = new DomicilioFiscal();
            DomExpedido.Calle = "";
            DomExpedido.CodigoPostal = "";
            DomExpedido.Colonia = "";
            DomExpedido.Localidad = "";
            DomExpedido.Ciudad = "";
            DomExpedido.Pais = "";
            DomExpedido.NumeroExterior = "";
            DomExpedido.NumeroInterior = "";
            DomExpedido.EntidadFederativa = "";
            Emisor.LugarExpedicion = DomExpedido;

            cfdi.Emisor = Emisor;
            #endregion

            #region complemento carta porte

            // The header object gets its fixed values here, and its Ubicaciones list is assigned
            // further down.
            CartaPorteComplemento carta = new CartaPorteComplemento()
            {
                TyPe = "CartaPorte",
                Version = "2.0",
                TranspInternac = "No",
                TotalDistRec = "0.01",
            };

            // The origin is added first and the destination second, and Ubicaciones keeps that
            // insertion order.
            List<UbicacionTraslado> ListUbs = new List<UbicacionTraslado>();
            UbicacionTraslado ubic = new UbicacionTraslado()
            {
                TipoEstacion = "01",
                TipoUbicacion = "Origen",
                RFCRemitenteDestinatario = "XAXX010101000",
                FechaHoraSalidaLlegada = "2021-11-03T06:15:23",
                NombreRemitenteDestinatario = "JUANITA",
                NombreEstacion = "Kino Estacion",
                DistanciaRecorrida = "500",

                Domicilio = new Domicilio
                {
                    Calle = "100 CALLE EJEMPLO",
                    Colonia = "0552",
                    Estado = "SON",
                    Localidad = "07",
                    Municipio = "030",
                    CodigoPostal = "",
                    NumeroExterior = "123",
                    NumeroInterior = "123",
                    Pais = "MEX",

                }
               
            };
            ListUbs.Add(ubic);

            // Unlike the origin, the destination also carries a foreign tax registration number
            // and a fiscal residence.
            UbicacionTraslado ubicDest = new UbicacionTraslado()
            {
                TipoEstacion = "02",
                TipoUbicacion = "Destino",
                RFCRemitenteDestinatario = "XAXX010101000",
                FechaHoraSalidaLlegada = "2021-11-03T06:15:23",
                NombreRemitenteDestinatario = "Chuchita",
                NombreEstacion = "Las Coloradas",
                NumRegIdTrib = "123456789",
                ResidenciaFiscal = "USA",
                DistanciaRecorrida = "500",
                Domicilio = new Domicilio
                {
                    Calle = "100 CALLE EJEMPLO",
                    Colonia = "0552",
                    Estado = "SON",
                    Localidad = "07",
                    Municipio = "030",
                    CodigoPostal = "",
                    NumeroExterior = "123",
                    NumeroInterior = "123",
                    Pais = "MEX",

                }


            };

            ListUbs.Add(ubicDest);
            carta.Ubicaciones = ListUbs;

            List<Mercancias> ListMerca = new List<Mercancias>();
            // Mercancias holds the shipment totals (count, gross and net weight, weight unit),
            // while the Mercancia object below describes the single item, which matches
            // NumTotalMercancia of "1".
            Mercancias Merca = new Mercancias()
            {
                CargoPorTasacion = "2100.00",
                NumTotalMercancia = "1",
                PesoBrutoTotal = "1200",
                PesoNetoTotal = "1500",
                UnidadPeso = "X44"
            };

            Mercancia merca = new Mercancia
            {
                BienesTransp = "11101606",
                ClaveSTCC = "012210",
                Descripcion = "Transporte de Perros y Manzanas de Kino Coloradas",
                Cantidad = "10",
                ClaveUnidad = "CMT",
                Dimensiones = "30/40/30 cm",
                MaterialPeligroso = "Si",
                CveMaterialPeligroso = "M0078",
                Embalaje = "4A",
                DescripcionEmbalaje = "Cajas de acero masiso",
                PesoEnKg = "700",
                ValorMercancia = "100000",
                Moneda = "MXN",

            };

            // The truck object is built up in steps: vehicle identification, insurance and trailer
            // list are each attached after being created.
            Autotrasporte auto = new Autotrasporte
            {
                PermSCT = "TPAF01",
                NumPermisoSCT = "4654465465454564",
            };

            IdentificacionVehicular ident = new IdentificacionVehicular
            {
                ConfigVehicular = "T3S3",
                PlacaVM = "VK123L",
                AnioModeloVM = "2015"
            };

            auto.IdentificacionVehicular = ident;

            Seguros segur = new Seguros
            {
                AseguraRespCivil = "PFG Seguros",
                PolizaRespCivil = "154647",
                AseguraMedAmbiente = "Olimpo",
                PolizaMedAmbiente = "987423"
            };

            auto.Seguros = segur;

            List<Remolque> ListRem = new List<Remolque>();

            Remolque rem1 = new Remolque()
            {
                SubTipoRem = "CTR018",
                Placa = "RM0934R"
            };

            ListRem.Add(rem1);
            auto.Remolques = ListRem;

            List<ComplementoCfdiBase> l_complementos = new List<ComplementoCfdiBase>();
            Complemento complem = new Complemento();

            #endregion


            return cfdi;
        }
        #endregion

        #region Procesos para generar datos propios de PACIFIC
        /// <summary>
        /// Delegates straight to AsignarNumeroDelFolio, so the folio is set the same way for every
        /// document type.
        /// </summary>
        private void DefinirNumeroDelFolio(CFDiRequestV3 cfdi, string tipoDocumento, string folio, short manejarIgual)
        {
            AsignarNumeroDelFolio(cfdi, folio, manejarIgual);
        }

        private void AsignarNumeroDelFolio(CFDiRequestV3 cfdi, string folio, short manejarIgual)
        {
            // A manejarIgual of 0 keeps the folio exactly as given; any other value keeps only the
            // numeric part that Utils.ObtieneParteNumericaEnFolio extracts.
            cfdi.Folio = (manejarIgual == 0) ? folio : Utils.ObtieneParteNumericaEnFolio(folio);
        }

        private void DefinirPrecomprobante(CFDiRequestV3 cfdi)
        {
            cfdi.PreComprobante = true;
        }

        private void DefinirTipoPrecomprobante(CFDiRequestV3 cfdi, string tipoDocumento)
        {
            // Maps the internal document code to a SAT type letter plus the PACIFIC enum; for
            // example "4" gives "E" with NotaCreditoAnticipada. Codes "1" and "7" both map to
            // Factura, but with letters "I" and "A". Codes "2" and "8" give the same pair. Any
            // other code leaves both fields unchanged.
            switch (tipoDocumento)
            {
                case "1":
                    AsignarTipoPrecomprobante(cfdi, "I", TipoComprobante.Factura);
                    break;
                case "2":
                    AsignarTipoPrecomprobante(cfdi, "E", TipoComprobante.PolizaCargos);
                    break;
                case "3":
                    AsignarTipoPrecomprobante(cfdi, "I", TipoComprobante.FacturaAnticipada);
                    break;
                case "4":
                    AsignarTipoPrecomprobante(cfdi, "E", TipoComprobante.NotaCreditoAnticipada);
                    break;
                case "5":
                    AsignarTipoPrecomprobante(cfdi, "N", TipoComprobante.NotaDeVentaAReservar);
                    break;
                case "6":
                    AsignarTipoPrecomprobante(cfdi, "P", TipoComprobante.PolizaAbonos);
                    break;
                case "7":
                    AsignarTipoPrecomprobante(cfdi, "A", TipoComprobante.Factura);
                    break;
                case "8":
                    AsignarTipoPrecomprobante(cfdi, "E", TipoComprobante.PolizaCargos);
                    break;
                case "9":
                    AsignarTipoPrecomprobante(cfdi, "T", TipoComprobante.FacturaDeTraslado);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Writes the SAT letter and the internal enum together so the two stay in step.
        /// </summary>
        private void AsignarTipoPrecomprobante(CFDiRequestV3 cfdi, string tipoSAT, TipoComprobante tipoPacific)
        {
            cfdi.TipoDeComprobante = tipoSAT;
            cfdi.TipoDeComprobantePS = tipoPacific;
        }

        /// <summary>
        /// Método para definir la serie del comprobante
        /// </summary>
        /// <param name="cfdi">DTO del Comprobante CFDi</param>
        /// <param name="folio">Folio del Comprobante CFDi</param>
        /// <param name="serie">Serie que contiene el comprobante </param>
        private void DefinirSerie(CFDiRequestV3 cfdi, string folio, string serie)
        {
            // An empty folio takes the supplied serie as is and skips the database; a null folio
            // would throw here, because Length is read directly.
            if (folio.Length.Equals(0))
                cfdi.Serie = serie;
            else
            {
                // Single quotes are doubled so the folio stays inside the SQL literal; a folio A'1
                // becomes 'A''1'.
                var series = Repository.ExecuteScalar<string>($"SELECT COD_CON FROM tblFacturasEnc WHERE FOLIO_FAC = '{folio.Replace("'", "''")}'");
                // "FACT" and an empty result both become "unica"; a null result stays null,
                // because only the empty string is replaced on the next line.
                cfdi.Serie = series == "FACT" ? "unica" : series;
                cfdi.Serie = cfdi.Serie == "" ? "unica" : cfdi.Serie;
            }
        }

        /// <summary>
        /// Sets the SAT payment-form code and the matching internal enum together.
        /// </summary>
        private void AsignarFormaDePago(CFDiRequestV3 cfdi, string formaPagoSAT, FormaPago formaPagoPacific)
        {
            cfdi.FormaPago = formaPagoSAT;
            cfdi.FormaDePago = formaPagoPacific;
        }

        /// <summary>
        /// Sets the SAT method enum and its text form together.
        /// </summary>
        private void AsignarMetodoDePago(CFDiRequestV3 cfdi, c_MetodoPago metodoPagoSAT, string metodoPagoPacific)
        {
            cfdi.MetodoPago = metodoPagoSAT;
            cfdi.MetodoDePago = metodoPagoPacific;
        }

        #endregion

        #region Generación de la nota de crédito para anticipos
        /// <summary>
        /// Returns null when no related documents are found; otherwise it returns a fully populated
        /// credit-note request. The steps depend on order: sFolios is filled by the
        /// related-documents loop and then reused in later queries.
        /// </summary>
        private CFDiRequestV3 GeneraAnticipo_PACIFIC(string strFacturaFolio, string strTipoDocto, string strEmails)
        {
            CFDiRequestV3 cfdi = new CFDiRequestV3();
            // FacturaElectronicaFolioNumero from these parameters decides whether the folio is
            // kept whole or cut to its numeric part.
            ParametrosGenerales parGen = Repository.GetEmpresaParametrosGenerales();
            Repository oPar = new Repository(_connectionStringDSN, _connectionStringAsistencia);
            string sSql = string.Empty;
            // This flag chooses the WHERE branches of the totals query and the receiver query
            // below.
            bool bEsAnticipo = RevisarSiEsFolioAnticipo(strFacturaFolio);

            #region Folio
            // Always uses document code "7", so the folio shape depends only on the company
            // parameter.
            DefinirNumeroDelFolio(cfdi, "7", strFacturaFolio, parGen.FacturaElectronicaFolioNumero);
            #endregion
            #region Datos particulares de Pacific
            DefinirPrecomprobante(cfdi);
            // Sets the type directly instead of using DefinirTipoPrecomprobante, because
            // NotaCreditoAnticipo has no code in that switch.
            AsignarTipoPrecomprobante(cfdi, "E", TipoComprobante.NotaCreditoAnticipo);
            // An empty folio makes DefinirSerie return "unica" without querying tblFacturasEnc.
            DefinirSerie(cfdi, "", "unica");
            AsignarFormaDePago(cfdi, "30", FormaPago.ComplementoRecibosPago);
            AsignarMetodoDePago(cfdi, c_MetodoPago.PUE, "PUE");
            #endregion
            #region CFDIs Relacionados
            List<ComprobanteCfdiRelacionadosCfdiRelacionado> oCfdiRelacionados = new List<ComprobanteCfdiRelacionadosCfdiRelacionado>();
            ComprobanteCfdiRelacionados CfdiRelacionados = new ComprobanteCfdiRelacionados();
            // Each row gives a related document's internal folio, UUID and amount. bEsAnticipo
            // picks the lookup mode inside ObtenerFoliosRelacionadosAnticipos.
            DataTable dt = ObtenerFoliosRelacionadosAnticipos(strFacturaFolio, bEsAnticipo);
            string sFolios = string.Empty;

            //Recolectando folios y timbres relacionados
            foreach (DataRow dr in dt.Rows)
            {
                // Builds a quoted, comma-separated list for SQL IN clauses; rows F1 and F2 give
                // 'F1','F2', and the trailing comma is removed after the loop.
                sFolios += "'" + dr["FOLIO_INTERNO"].ToString().Replace("'", "''") + "'" + ",";

                var oInfo = new ComprobanteCfdiRelacionadosCfdiRelacionado();
                oInfo.FolioInternoPS = dr["FOLIO_INTERNO"].ToString();
                oInfo.UUID = dr["TIMBRE_UUID"].ToString();
                string sImporte = dr["IMP_DOC"].ToString();
                // Convert.ToDecimal throws FormatException when IMP_DOC is empty or not numeric,
                // and a null column becomes an empty string through ToString, so it throws too.
                oInfo.Importe = Convert.ToDecimal(sImporte);

                oCfdiRelacionados.Add(oInfo);
            }
            // Without related rows the IN lists below would be empty, so no request is built.
            if (oCfdiRelacionados.Count == 0) return null;
            // The early return above guarantees at least one entry, so there is always a trailing
            // comma to cut; "'F1','F2'," becomes "'F1','F2'".
            sFolios = sFolios.Substring(0, sFolios.Length - 1);
            if (oCfdiRelacionados.Count > 0)
            {
                CfdiRelacionados.CfdiRelacionado = oCfdiRelacionados.ToArray();
                // Sets the fixed relation type code together with the array of related documents.
                CfdiRelacionados.TipoRelacion = "07";
                cfdi.CfdiRelacionados = CfdiRelacionados;
            }

            #endregion
            #region Cálculo de Subtotal, Total, impuestos segun el análisis
            // The aggregate returns a single row holding the summed amount and IVA and the highest
            // tax percentage among the matched documents.
            sSql = "SELECT SUM(IMP_DOC) AS IMP_DOC, SUM(IVA_DOC) AS IVA_DOC, MAX(POR_IMP) AS POR_IMP FROM tblEncCargosAbonos WHERE FOL_DOC ";
            // When bEsAnticipo is true, the filter is the given folio itself; otherwise it is the
            // IN list of related folios.
            sSql += bEsAnticipo ? "= '" + (strFacturaFolio ?? "").Replace("'", "''") + "';" : "IN (" + sFolios + ");";
            DataTable dtInfoFacturaRelacionada = Repository.FillRecordSet(sSql);
            // When no document matches, SUM yields NULL and Convert.ToDecimal on DBNull throws
            // InvalidCastException. As an example, IMP_DOC 1160 and IVA_DOC 160 give SubTotal
            // 1000.00 and TotalFacturar 1160.00. Math.Round here uses banker's rounding, so a
            // midpoint goes to the even cent.
            cfdi.SubTotal = Math.Round(Convert.ToDecimal((dtInfoFacturaRelacionada.Rows[0]["IMP_DOC"])) - Convert.ToDecimal(dtInfoFacturaRelacionada.Rows[0]["IVA_DOC"]), 2);
            cfdi.TotalFacturar = Math.Round(Convert.ToDecimal(dtInfoFacturaRelacionada.Rows[0]["IMP_DOC"]), 2);
            #endregion
            #region Moneda y Expedicion
            cfdi.Moneda = "PESOS MEXICANOS";
            cfdi.TipoMonedaAbrev = "MXN";
            sSql = "SELECT CP_EMP, DES_EXPED FROM tblEmpresa JOIN tblExpedicion ON tblEmpresa.EXPEDICION = tblExpedicion.COD_EXPED WHERE COD_EMPRESA = 1";
            DataTable dtLugarExpedicion = Repository.FillRecordSet(sSql);
            // Falls back to "No Identificado" when there is no row or the first column, CP_EMP, is
            // an empty string; the description on the next line follows the same test.
            cfdi.LugarExpedicion = !dtLugarExpedicion.Rows.Count.Equals(0) && !dtLugarExpedicion.Rows[0][0].Equals(string.Empty) ? dtLugarExpedicion.Rows[0]["CP_EMP"].ToString() ?? "" : "No Identificado";
            cfdi.LugarDeExpedicion = !dtLugarExpedicion.Rows.Count.Equals(0) && !dtLugarExpedicion.Rows[0][0].Equals(string.Empty) ? dtLugarExpedicion.Rows[0]["DES_EXPED"].ToString() : "No Identificado";

            #endregion
            #region Emisor
            // The connection type decides the provider name passed to the issuer cache, OleDb or
            // Odbc.
            var isOleDb = Repository.Provider.CreateConnection() is OleDbConnection;
            // Company "1" matches the COD_EMPRESA = 1 used for the place of issue above.
            cfdi.Emisor = CacheFacturacion.ObtenerEmisor(Repository.ConnectionString, isOleDb ? "System.Data.OleDb" : "System.Data.Odbc", "1");

            #endregion
            #region Receptor
            //Traer los datos del cliente
            sSql = "SELECT tblCatClientes.NOM_CLI, tblCatClientes.RFC_CLI, tblCatClientes.CALL_NUM, tblCatClientes.COP_CLI, tblCatClientes.COL_CLI, tblCiudad.DES_CID, tblCiudad.MUN_CID, tblEstado.DES_EST, tblPais.DES_PAIS, tblCatClientes.NUM_EXT, tblCatClientes.NUM_INT, tblPais.NOM_PAIS, tblCatClientes.RIF_CFDI FROM tblCatClientes " +
                            "INNER JOIN tblCiudad on tblCatClientes.COD_CID = tblCiudad.COD_CID " +
                            "INNER JOIN tblEstado  on tblCatClientes.COD_EST = tblEstado.COD_EST " +
                            "INNER JOIN tblPais on tblCatClientes.COD_PAIS = tblPais.COD_PAIS " +
                            "WHERE COD_CLI = (SELECT DISTINCT COD_CLI FROM tblFacturasEnc WHERE FOLIO_FAC ";
            // When bEsAnticipo is false, the subquery filters on the given folio; otherwise it
            // uses the related-folio list. The = comparison needs the DISTINCT subquery to yield
            // one client, and more than one makes the query fail.
            sSql += !bEsAnticipo ? "= '" + (strFacturaFolio ?? "").Replace("'", "''") + "' )" : " IN (" + sFolios + ") )";
            DataTable dtInfoReceptor = Repository.FillRecordSet(sSql);

            // The receiver is read from Rows[0], so an empty result throws
            // IndexOutOfRangeException.
            var oReceptor = new ReceptorV3();
            // Spaces, hyphens and underscores are removed, so "ABC-123 456" becomes "ABC123456".
            oReceptor.RFC = dtInfoReceptor.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "").Replace("_", "");
            oReceptor.RazonSocial = dtInfoReceptor.Rows[0]["NOM_CLI"].ToString();
            oReceptor.Email = strEmails;

            // The comparison is exact and case-sensitive: any NOM_PAIS other than "MEX", including
            // "mex", adds the foreign residence and tax id.
            if (!dtInfoReceptor.Rows[0]["NOM_PAIS"].ToString().Equals("MEX"))
            {
                oReceptor.PaisResidencia = dtInfoReceptor.Rows[0]["NOM_PAIS"].ToString();
                oReceptor.ClaveTributariaExterior = dtInfoReceptor.Rows[0]["RIF_CFDI"].ToString();
            }
            oReceptor.UsoCFDi = "P01";

            var oDomicilio = new DomicilioFiscal();
            oDomicilio.Calle = dtInfoReceptor.Rows[0]["CALL_NUM"].ToString();
            // An empty postal code becomes null instead of an empty string; the interior number
            // below gets the same treatment.
            oDomicilio.CodigoPostal = string.IsNullOrEmpty(dtInfoReceptor.Rows[0]["COP_CLI"].ToString()) ? null : dtInfoReceptor.Rows[0]["COP_CLI"].ToString();
            oDomicilio.Colonia = dtInfoReceptor.Rows[0]["COL_CLI"].ToString();
            oDomicilio.Ciudad = dtInfoReceptor.Rows[0]["DES_CID"].ToString();
            // When the municipality is empty, the city description is used as the locality.
            oDomicilio.Localidad = string.IsNullOrEmpty(dtInfoReceptor.Rows[0]["MUN_CID"].ToString()) ? dtInfoReceptor.Rows[0]["DES_CID"].ToString() : dtInfoReceptor.Rows[0]["MUN_CID"].ToString();
            oDomicilio.EntidadFederativa = dtInfoReceptor.Rows[0]["DES_EST"].ToString();
            oDomicilio.Pais = dtInfoReceptor.Rows[0]["DES_PAIS"].ToString();
            oDomicilio.NumeroExterior = dtInfoReceptor.Rows[0]["NUM_EXT"].ToString();
            oDomicilio.NumeroInterior = string.IsNullOrEmpty(dtInfoReceptor.Rows[0]["NUM_INT"].ToString()) ? null : dtInfoReceptor.Rows[0]["NUM_INT"].ToString();
            oReceptor.Domicilio = oDomicilio;
            cfdi.Receptor = oReceptor;

            #endregion
            #region Conceptos
            var concepto1 = new ConceptoV33();
            concepto1.ClaveProdServ = "84111506"; //Servicios de facturación
            // With quantity one, the unit value and the amount both equal the computed subtotal.
            concepto1.Cantidad = decimal.One;
            concepto1.ClaveDeUnidad = "ACT";
            concepto1.Unidad = "ACT";
            concepto1.Descripcion = "Aplicación de anticipo";
            concepto1.ValorUnitario = cfdi.SubTotal;
            concepto1.Importe = cfdi.SubTotal;

            var oImpuestosPorConcepto = new List<ImpuestoConcepto>();
            var impuesto1 = new ImpuestoConcepto();
            impuesto1.Base = concepto1.ValorUnitario;
            impuesto1.ClaveImpuesto = "002"; //IVA
            impuesto1.Tipo = TipoImpuestos.Traslado;
            impuesto1.TipoFactor = "Tasa";
            // The stored percentage is rounded first and then divided, so POR_IMP 16 gives a rate
            // of 0.16.
            impuesto1.Tasa = Math.Round(Convert.ToDecimal(dtInfoFacturaRelacionada.Rows[0]["POR_IMP"]), 2) / 100;
            // The tax amount comes from the stored IVA_DOC and is not recomputed as base times
            // rate, so it matches the total minus the subtotal.
            impuesto1.Importe = Math.Round(Convert.ToDecimal(dtInfoFacturaRelacionada.Rows[0]["IVA_DOC"]), 2);
            oImpuestosPorConcepto.Add(impuesto1);

            concepto1.Impuestos = oImpuestosPorConcepto;

            cfdi.Conceptos = new List<ConceptoV33>();
            cfdi.Conceptos.Add(concepto1);

            //Datos de Impuestos
           
            var impuestos = new ComprobanteImpuestos();
            // The document-level transfer copies factor, rate and amount from the concept tax, so
            // both levels report the same IVA.
            var impuestosTraslado = new List<ComprobanteImpuestosTraslado>();
            var impuestoTraslado1 = new ComprobanteImpuestosTraslado();
            impuestoTraslado1.Impuesto = ComprobanteImpuestosTrasladoImpuesto.IVA;
            impuestoTraslado1.TipoFactor = impuesto1.TipoFactor;
            impuestoTraslado1.Tasa = impuesto1.Tasa;
            impuestoTraslado1.Importe = impuesto1.Importe;

            impuestosTraslado.Add(impuestoTraslado1);
            impuestos.Traslados = impuestosTraslado.ToArray();
            // With one transfer, the total equals impuesto1.Importe; the Specified flag marks the
            // total as present.
            impuestos.TotalImpuestosTrasladados = impuestosTraslado.Sum(P => Math.Round(P.Importe, 2));
            impuestos.TotalImpuestosTrasladadosSpecified = true;
            cfdi.Impuestos = impuestos;
            #endregion

            #region Otros datos
            // No sale notes and no invoice note are attached to the credit note.
            cfdi.NotaDeVentas = new List<string>();
            cfdi.NotaFactura = string.Empty;
            return cfdi;
            #endregion
        }



        #endregion

       
    }

}
