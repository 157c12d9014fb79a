/*
 * Builds a CFDI 4.0 payroll request (CFDiRequestV4 with a NominaV2 complement) for one person and
 * one period. It reads receipt, company, employee, period and incidence tables through
 * _databaseHelper and Repository. GeneraNomina_PACIFIC runs top to bottom: header and base-class
 * settings, receptor, payroll period and employer, the employee record, then earnings ('P'),
 * deductions ('D'), other payments ('O') and incapacities ('I') incidences, and finally totals and
 * one concept built from those lists. Some steps rely on earlier ones: RfcPatronOrigen reads
 * Emisor, pension rows read SalarioDiarioIntegrado, and the incapacity deduction joins the
 * deduction list before it is summed. A missing receipt header throws ApplicationException, an
 * empty lookup elsewhere throws on Rows[0], and a failed code conversion returns null, so callers
 * must handle all three.
 */
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using System;
using System.Windows.Forms;

namespace LorroRo
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Globalization;
    using System.Data;
    using System.Data.OleDb;
    using LansaNix.Framework.CFDi.Business.Entity.Contract;
    using System.Windows.Forms;
    /// <summary>
    /// CFDiBuilderV4: Extrae de la Fuente de datos toda la información necesaria para Construir un Comprobante Fiscal Digital por Internet versión 4.0 correspondiente a complemento de nóminas, a fin de generar un CFDiRequestV4.
    /// </summary>
    public partial class CFDiBuilderV4 : CFDiBuilder, ICFDiBuilderV3, ICFDiBuilder
    {


        /// <summary>
        /// Returns the filled request, or null when any code column cannot be converted to a
        /// number. As a side effect it sets activeDir from the company table. strPersona and
        /// strPeriodo select the rows; strEmails goes to the receptor; strFacturaFolio becomes the
        /// folio and appears in the no-data message.
        /// </summary>
        private CFDiRequestV4 GeneraNomina_PACIFIC(string strPersona, string strPeriodo, string strEmails, string strFacturaFolio)
        {
            string sql = string.Empty;
            // dtIncidencia and dtDeducciones are reused: first for a per-row query, then cleared
            // and replaced by a one-row aggregate query for the totals.
            DataTable dtRecibo;
            DataTable dtIncidencia;
            DataTable dtRegistroPatronal;
            DataTable dtPersonalInfo;
            DataTable dtIncapacidades;
            DataTable dtDeducciones;
            DataTable dtOtrasDeducciones;
            DataTable dtOtrosPagos;
            DataTable dtPeriodoPagoInfo;
            DataTable dtLugarExpedicion;
            DataTable dtRutaRecibos;

            // The person id is quoted in every query, so each single quote is doubled before
            // concatenation, for example O'Neil becomes O''Neil; null becomes an empty string.
            string strPersonaSql = (strPersona ?? string.Empty).Replace("'", "''");
            long lngPeriodo;
            // The period is inlined unquoted, so only text that parses as a long is used, for
            // example "12" stays 12 while "abc" becomes NULL. ID_PERIODO = NULL matches no row, so
            // a bad period ends in the exception below.
            string strPeriodoSql = long.TryParse(strPeriodo, NumberStyles.Integer, CultureInfo.InvariantCulture, out lngPeriodo) ? lngPeriodo.ToString(CultureInfo.InvariantCulture) : "NULL";

            CFDiRequestV4 oCfdiRequest = new CFDiRequestV4();
            dtRecibo = _databaseHelper.GetRecordSet("SELECT * FROM tblRecibosEnc WHERE ID_PERSONA = '" + strPersonaSql + "' AND ID_PERIODO = " + strPeriodoSql + ";", PSDataSources.ConexionAsistencia);

            // This check guards only the receipt header; later lookups read Rows[0] without a
            // check and throw IndexOutOfRangeException when empty.
            if (dtRecibo.Rows.Count == 0) { throw new ApplicationException("No hay registros en folio: " + strFacturaFolio); }

            // The base helpers are called with literal values; the folio text comes from the
            // caller unchanged.
            base.DefinirNumeroDelFolio(oCfdiRequest, "5", strFacturaFolio, 0);
            base.DefinirPrecomprobante(oCfdiRequest);
            base.DefinirTipoPrecomprobante(oCfdiRequest, "5");
            base.DefinirSerie(oCfdiRequest, "", "");
            base.AsignarFormaDePago(oCfdiRequest, "99");
            base.AsignarMetodoDePago(oCfdiRequest, c_MetodoPago.PUE, "PUE");

            // This Descuento is replaced by a new one in the Descuento step before the method
            // returns, so these values do not reach the result.
            oCfdiRequest.InformacionDeDescuento = new Descuento();
            oCfdiRequest.InformacionDeDescuento.TotalDescuento = 0;
            oCfdiRequest.InformacionDeDescuento.MotivoDescuento = "Deducciones nómina";

            //==>Moneda
            sql = "SELECT DES_MON,TIP_CAM, ABREVIA FROM tblMonedas WHERE COD_MON = 1";
            DataTable dtMoneda = base.Repository.FillRecordSet(sql);

            oCfdiRequest.Moneda = "MXN";
            oCfdiRequest.TipoMonedaAbrev = "MXN";

            //==> Lugar de Expedición
            sql = "SELECT tblLugarExpedicion.CP_EXP FROM tblEmpresa JOIN tblLugarExpedicion ON tblEmpresa.EXPEDICION = tblLugarExpedicion.COD_EMPRESA WHERE tblEmpresa.COD_EMPRESA = 1;";
            dtLugarExpedicion = _databaseHelper.GetRecordSet(sql, PSDataSources.ConexionGlobal);
            // The expedition postal code comes from tblLugarExpedicion when a row exists and its
            // first column is not an empty string. Otherwise it falls back to the company's own
            // CP_EMP.
            if (!dtLugarExpedicion.Rows.Count.Equals(0) && !dtLugarExpedicion.Rows[0][0].Equals(string.Empty))
                oCfdiRequest.LugarDeExpedicion = dtLugarExpedicion.Rows[0]["CP_EXP"].ToString();
            else
            {
                dtLugarExpedicion.Clear();
                sql = "SELECT tblEmpresa.CP_EMP FROM tblEmpresa WHERE tblEmpresa.COD_EMPRESA = 1;";
                dtLugarExpedicion = _databaseHelper.GetRecordSet(sql, PSDataSources.ConexionGlobal);
                oCfdiRequest.LugarDeExpedicion = dtLugarExpedicion.Rows[0]["CP_EMP"].ToString();
            }
            // LugarDeExpedicion and LugarExpedicion hold the same postal code.
            oCfdiRequest.LugarExpedicion = oCfdiRequest.LugarDeExpedicion;

            oCfdiRequest.Confirmacion = "";


            // The provider name passed to the cache comes from the type of a connection the
            // repository creates: OleDbConnection selects System.Data.OleDb, anything else
            // System.Data.Odbc. Emisor must be set here because RfcPatronOrigen reads it later.
            oCfdiRequest.Emisor = CacheFacturacion.ObtenerEmisor(this.Repository.ConnectionString, this.Repository.Provider.CreateConnection() is OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc", "1");
            ReceptorV4 oReceptor = new ReceptorV4();
            sql = @"SELECT NOMBRE_PERSONA AS NOM_CLI, RFC AS RFC_CLI, D.CALLE AS CALL_NUM, D.CODIGOPOSTAL AS COP_CLI, D.COLONIA AS COL_CLI, D.LOCALIDAD AS DES_CID, D.MUNICIPIO AS MUN_CID, D.ESTADO AS DES_EST, D.PAIS AS DES_PAIS, D.NUMERO_EXT AS NUM_EXT, D.NUMERO_INT AS NUM_INT FROM tblrhPersonas AS P
                        INNER JOIN tblrhEmpleados AS E ON P.ID_PERSONA = E.ID_PERSONA
                        INNER JOIN tblrhDomicilios AS D ON P.DOMICILIO_PERSONA = D.ID_DOMICILIO
                        WHERE P.ID_PERSONA = '" + strPersonaSql + "'";

            // Both joins are INNER, so a person without an employee row or a linked address yields
            // no rows, and Rows[0] below throws.
            DataTable dtReceptor = _databaseHelper.GetRecordSet(sql, PSDataSources.ConexionAsistencia);

            oReceptor.RazonSocial = dtReceptor.Rows[0]["NOM_CLI"].ToString();
            // Spaces, hyphens and underscores are stripped from the RFC, for example "ABC-010101
            // XY_Z" becomes "ABC010101XYZ".
            oReceptor.RFC = dtReceptor.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "").Replace("_", "");
            oReceptor.Email = strEmails;
            oReceptor.UsoCFDi = "P01";

            DomicilioFiscal oDomicilioFiscal = new DomicilioFiscal();
            oDomicilioFiscal.Calle = dtReceptor.Rows[0]["CALL_NUM"].ToString();
            // An empty postal code becomes null rather than an empty string; NumeroInterior below
            // follows the same rule.
            oDomicilioFiscal.CodigoPostal = string.IsNullOrEmpty(dtReceptor.Rows[0]["COP_CLI"].ToString()) ? null : dtReceptor.Rows[0]["COP_CLI"].ToString();
            oDomicilioFiscal.Colonia = dtReceptor.Rows[0]["COL_CLI"].ToString();
            oDomicilioFiscal.Ciudad = dtReceptor.Rows[0]["DES_CID"].ToString();
            // Localidad prefers the municipality and falls back to the locality, so with MUN_CID
            // empty both Ciudad and Localidad hold DES_CID.
            oDomicilioFiscal.Localidad = string.IsNullOrEmpty(dtReceptor.Rows[0]["MUN_CID"].ToString()) ? dtReceptor.Rows[0]["DES_CID"].ToString() : dtReceptor.Rows[0]["MUN_CID"].ToString();
            oDomicilioFiscal.EntidadFederativa = dtReceptor.Rows[0]["DES_EST"].ToString();
            oDomicilioFiscal.Pais = dtReceptor.Rows[0]["DES_PAIS"].ToString();
            oDomicilioFiscal.NumeroExterior = dtReceptor.Rows[0]["NUM_EXT"].ToString();
            oDomicilioFiscal.NumeroInterior = string.IsNullOrEmpty(dtReceptor.Rows[0]["NUM_INT"].ToString()) ? null : dtReceptor.Rows[0]["NUM_INT"].ToString();
            oReceptor.Domicilio = oDomicilioFiscal;

            oCfdiRequest.Receptor = oReceptor;

            NominaV2 oNomina = new NominaV2();

            //==>Periodo Nómina
            sql = "SELECT FECHA_PAGO AS FechaPago, FECHA_INICIAL AS FechaInicialPago, FECHA_FINAL AS FechaFinalPago, NUMERO_DIAS AS NumDiasPagados, TIPO_NOMINA AS TipoNomina FROM tblPeriodos WHERE ID_PERIODO = " + strPeriodoSql + ";";
            // A period id with no row in tblPeriodos makes Rows[0] throw. Null dates or day counts
            // make the Convert calls throw; these are not caught.
            dtPeriodoPagoInfo = _databaseHelper.GetRecordSet(sql, PSDataSources.ConexionAsistencia);
            oNomina.TipoNomina = dtPeriodoPagoInfo.Rows[0]["TipoNomina"].ToString();
            oNomina.FechaPago = Convert.ToDateTime(dtPeriodoPagoInfo.Rows[0]["FechaPago"]);
            oNomina.FechaFinalPago = Convert.ToDateTime(dtPeriodoPagoInfo.Rows[0]["FechaFinalPago"]);
            oNomina.FechaInicialPago = Convert.ToDateTime(dtPeriodoPagoInfo.Rows[0]["FechaInicialPago"]);
            oNomina.NumDiasPagados = Convert.ToDecimal(dtPeriodoPagoInfo.Rows[0]["NumDiasPagados"]);
            // OtrosPagos is assigned again from the 'O' incidences further down, replacing this
            // null.
            oNomina.OtrosPagos = null; //No hay información de esto


            NominaEmisor oEmisor = new NominaEmisor();
            // There is no WHERE clause, so the registro patronal and CURP come from whichever row
            // the company table returns first.
            sql = "SELECT Registro_Patronal, CURP FROM tblEmpresa;";
            dtRegistroPatronal = _databaseHelper.GetRecordSet(sql, PSDataSources.ConexionAsistencia);
            oEmisor.RegistroPatronal = dtRegistroPatronal.Rows[0]["Registro_Patronal"].ToString();
            if (!string.IsNullOrEmpty(dtRegistroPatronal.Rows[0]["CURP"].ToString()))
                oEmisor.Curp = dtRegistroPatronal.Rows[0]["CURP"].ToString();
            oEmisor.RfcPatronOrigen = oCfdiRequest.Emisor.RFC;

            oNomina.Emisor = oEmisor;
            // oEmisor was already attached to oNomina, and assigning the field on the same object
            // still reaches the complement.
            oEmisor.EntidadSNCF = null; //No hay fuente de datos
            #region Receptor 1.2

            //-->DATOS DEL TRABAJADOR/RECEPTOR
            NominaReceptor ReceptorPersonal = new NominaReceptor();

            // Every join is LEFT, so missing department, bank or position rows give empty columns,
            // but a person absent from tblRHEmpleados returns no row and Rows[0] throws.
            sql = "SELECT E.ID_PERSONA AS NumEmpleado, E.CURP, E.TIPO_REGIMEN AS TipoRegimen, E.NUM_IMSS AS NumSeguridadSocial, D.NOMBRE AS Departamento, E.CLABE, B.ID AS Banco, E.FECHA_INICIO_LABORAL AS FechaInicioRelLaboral, E.SEMANAS AS Antiguedad, E.SUELDO_DIARIO AS SalarioBaseCotApor, E.SDI AS SalarioDiarioIntegrado , C.ESTADO AS Estado , P.NOMBRE_PUESTO AS Puesto, E.TIPO_CONTRATO AS TipoContrato, E.TIPO_JORNADA AS TipoJornada, E.PERIODICIDAD AS PeriodicidadPago, P.CLAVE_RIESGO AS RiesgoPuesto FROM tblRHEmpleados AS E LEFT JOIN tblRHDepartamentos AS D ON E.ID_DEPARTAMENTO = D.ID LEFT JOIN tblBancos AS B ON E.BANCO = B.ID LEFT JOIN tblRHPersonas AS RHP ON RHP.ID_PERSONA = E.ID_PERSONA LEFT JOIN tblRHDomicilios AS C ON C.ID_DOMICILIO = RHP.DOMICILIO_PERSONA LEFT JOIN tblRHPuestos AS P ON E.ID_PUESTO = P.ID_PUESTO LEFT JOIN tblTipoContrato AS TC ON E.TIPO_CONTRATO = TC.ID LEFT JOIN tblTipoJornada AS TJ ON E.TIPO_CONTRATO = TJ.ID LEFT JOIN tblPeriodicidadPago AS TP ON E.PERIODICIDAD = TP.ID WHERE E.ID_PERSONA = '" + strPersonaSql + "';";
            dtPersonalInfo = _databaseHelper.GetRecordSet(sql, PSDataSources.ConexionAsistencia);

            //-->DATOS GENERALES DEL RECEPTOR
            ReceptorPersonal.Curp = dtPersonalInfo.Rows[0]["CURP"].ToString();
            ReceptorPersonal.NumSeguridadSocial = dtPersonalInfo.Rows[0]["NumSeguridadSocial"].ToString();
            ReceptorPersonal.FechaInicioRelLaboral = Convert.ToDateTime(dtPersonalInfo.Rows[0]["FechaInicioRelLaboral"]);
            ReceptorPersonal.FechaInicioRelLaboralSpecified = true;
            // Seniority is written as weeks in a P…W form, for example SEMANAS 104 gives "P104W";
            // a null value makes Convert.ToInt32 throw uncaught.
            ReceptorPersonal.Antigüedad = "P" + Convert.ToInt32(dtPersonalInfo.Rows[0]["Antiguedad"]).ToString() + "W";
            // This and the following try blocks turn a conversion failure into a null result for
            // the whole request instead of an exception. ToString("00") pads single digits, for
            // example 1 becomes "01".
            try
            {
                ReceptorPersonal.TipoContrato = Convert.ToInt32(dtPersonalInfo.Rows[0]["TipoContrato"]).ToString("00");
            }
            catch
            {
                return null;
            }
            ReceptorPersonal.Sindicalizado = NominaReceptorSindicalizado.No;
            ReceptorPersonal.SindicalizadoSpecified = true;
            try
            {
                ReceptorPersonal.TipoJornada = Convert.ToInt32(dtPersonalInfo.Rows[0]["TipoJornada"]).ToString("00");
            }
            catch
            {
                return null;
            }

            ReceptorPersonal.TipoJornadaSpecified = true;
            try
            {
                ReceptorPersonal.TipoRegimen = Convert.ToInt32(dtPersonalInfo.Rows[0]["TipoRegimen"]).ToString("00");
            }
            catch
            {
                return null;
            }
            ReceptorPersonal.NumEmpleado = dtPersonalInfo.Rows[0]["NumEmpleado"].ToString();
            ReceptorPersonal.Departamento = dtPersonalInfo.Rows[0]["Departamento"].ToString();
            ReceptorPersonal.Puesto = dtPersonalInfo.Rows[0]["Puesto"].ToString();
            try
            {
                // RiesgoPuesto is copied as text without numeric padding, unlike the other catalog
                // fields.
                ReceptorPersonal.RiesgoPuesto = dtPersonalInfo.Rows[0]["RiesgoPuesto"].ToString();
            }
            catch
            {
                return null;
            }
            ReceptorPersonal.RiesgoPuestoSpecified = true;
            try {
                // Prefixing "0" and keeping the last two characters pads to two digits: "4" gives
                // "04" and "10" gives "010" then "10". An empty value gives "0", and Substring(-1,
                // 2) throws, so the method returns null.
                var periodicidadPago = "0" + dtPersonalInfo.Rows[0]["PeriodicidadPago"].ToString();
                ReceptorPersonal.PeriodicidadPago = periodicidadPago.Substring(periodicidadPago.Length - 2, 2);
            }
            catch {
                return null;
            }
            //-->DATOS CUENTA BANCARIA
            if (dtPersonalInfo.Rows[0]["Banco"].ToString() == "")
                ReceptorPersonal.BancoSpecified = false;
            else
            {
                try {
                    ReceptorPersonal.Banco = Convert.ToInt32(dtPersonalInfo.Rows[0]["Banco"]).ToString("000");
                }
                catch {
                    return null;
                }

                ReceptorPersonal.BancoSpecified = true;
            }

            // The CLABE is copied whether or not a bank was found.
            ReceptorPersonal.CuentaBancaria = dtPersonalInfo.Rows[0]["CLABE"].ToString();

            // Null salary columns make Convert.ToDecimal throw; this is not caught.
            // SalarioDiarioIntegrado must be set before the earnings loop, which copies it into
            // MontoDiario.
            ReceptorPersonal.SalarioBaseCotApor = Convert.ToDecimal(dtPersonalInfo.Rows[0]["SalarioBaseCotApor"]);
            ReceptorPersonal.SalarioBaseCotAporSpecified = true;

            ReceptorPersonal.SalarioDiarioIntegrado = Convert.ToDecimal(dtPersonalInfo.Rows[0]["SalarioDiarioIntegrado"]);
            ReceptorPersonal.SalarioDiarioIntegradoSpecified = true;


            //-->DATOS LUGAR DE LA EXPEDICIÓN
            try {
                // ClaveEntFed takes the column aliased Estado, the state of the address.
                ReceptorPersonal.ClaveEntFed = dtPersonalInfo.Rows[0]["Estado"].ToString();
            }catch
            {
                return null;
            }
            oNomina.Receptor = ReceptorPersonal;

            // ReceptorPersonal is already attached to oNomina, so this assignment still reaches
            // the complement.
            ReceptorPersonal.SubContratacion = null;
            #endregion

            #region Percepciones 3.3
            //-->PERCEPCIONES

            NominaPercepciones_v33 oPercepciones = new NominaPercepciones_v33();
            List<NominaPercepcionesPercepcion_v33> ListaPercepcion = new List<NominaPercepcionesPercepcion_v33>();

            // Adicional1 is selected so the overtime step can group hours by that value.
            sql = "SELECT RH.Tipo AS ClaveAgrupadora, I.Id AS ClavePercepcion, RH.Nombre_Incidencia AS Concepto, I.Importe AS ImporteGravado, I.Importe_Exento AS ImporteExento, Adicional1 FROM tblIncidencias AS I INNER JOIN tblrhTipoIncidencias AS RH ON I.id = RH.Id_Incidencia WHERE Persona = '" + strPersonaSql + "' AND Periodo = " + strPeriodoSql + " AND I.Tipo = 'P';";
            dtIncidencia = _databaseHelper.GetRecordSet(sql, PSDataSources.ConexionAsistencia);

            if (dtIncidencia.Rows.Count > 0)
            {
                bool SeparacionIndemnizacion = false; bool InsJubPen = false; bool InsRetiro = false; bool JubPen = false; bool Retiro = false; bool AccTit = false; bool Hrsx = false;
                // The first pass only records which agrupadora codes occur among the earnings. The
                // second pass needs to know this before it builds any row, because the pension
                // shape depends on whether 039 and 044 both appear.
                foreach (DataRow drFila in dtIncidencia.Rows)
                {
                    string cvIncidencia;
                    try {
                        // The agrupadora is padded to three digits so it matches the string cases,
                        // for example 19 becomes "019".
                        cvIncidencia = Convert.ToInt32(drFila["ClaveAgrupadora"]).ToString("000");
                    }
                    catch {
                        return null;
                    }
                    switch (cvIncidencia)
                    {
                        case "022": SeparacionIndemnizacion = true; break;
                        case "023": InsJubPen = true; break;
                        case "025": InsRetiro = true; break;
                        case "039": JubPen = true; break;
                        case "044": Retiro = true; break;
                        case "045": AccTit = true; break;
                        case "019": Hrsx = true; break;
                    }
                }
                bool varSepInd = false;
                bool varJubPenRet = false;
                bool varTotProAcc = false; bool varTotPagHE = false;

                // The separation flag is set when any one of its three codes is present. The
                // pension combination flag needs both 039 and 044.
                if (SeparacionIndemnizacion || InsJubPen ||InsRetiro)
                    varSepInd = true;
                if (JubPen && Retiro)
                    varJubPenRet = true;

                if (AccTit)
                    varTotProAcc = true;

                if (Hrsx)
                    varTotPagHE = true;

                // Both Specified flags start false and become true only when a matching row adds
                // to its total.
                oPercepciones.TotalSeparacionIndemnizacionSpecified = false;
                oPercepciones.TotalJubilacionPensionRetiroSpecified = false;
                foreach (DataRow drFila in dtIncidencia.Rows)
                {
                    NominaPercepcionesPercepcion_v33 percepcion = new NominaPercepcionesPercepcion_v33();
                    // The earnings clave is padded to four digits, for example 7 becomes "0007".
                    // Unlike the agrupadora, a failure here throws instead of returning null.
                    percepcion.Clave = Convert.ToInt32(drFila["ClavePercepcion"]).ToString("0000");
                    percepcion.Concepto = drFila["Concepto"].ToString();
                    try
                    {
                        percepcion.TipoPercepcion = Convert.ToInt32(drFila["ClaveAgrupadora"]).ToString("000");
                    }
                    catch
                    {
                        return null;
                    }

                    if (percepcion.TipoPercepcion == null)
                    {
                        return null;
                    }
                    switch (percepcion.TipoPercepcion)
                    {
                        case "022":
                        case "023":
                        case "025":
                            if (varSepInd)
                            {
                                oPercepciones.SeparacionIndemnizacion = null;
                                oPercepciones.TotalSeparacionIndemnizacion += (Convert.ToDecimal(drFila["ImporteGravado"].ToString()) + Convert.ToDecimal(drFila["ImporteExento"].ToString()));
                                oPercepciones.TotalSeparacionIndemnizacionSpecified = true;
                                MessageBox.Show("No Implementado. :: incluirDatosSeparacionIndemnizacion", "LansaNix FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                return null;
                            }
                            break;
                        // Each matching row replaces JubilacionPensionRetiro and adds to its total.
                        // Both kinds together (039 and 044) take the combined form.
                        case "039":
                        case "044":
                            if (JubPen && !Retiro)
                            {
                                // Example: two 039 rows of 800+200 and 500+0 leave
                                // JubilacionPensionRetiro with TotalUnaExhibicion 500, from the
                                // last row, while TotalJubilacionPensionRetiro is 1500.
                                NominaPercepcionesJubilacionPensionRetiro JubPenRet = new NominaPercepcionesJubilacionPensionRetiro();
                                JubPenRet.TotalUnaExhibicion = (Convert.ToDecimal(drFila["ImporteGravado"].ToString()) + Convert.ToDecimal(drFila["ImporteExento"].ToString())); //momentaneo como no hay forma de saber si la jubilacion es 1 exhibición o Parcialidades
                                JubPenRet.TotalUnaExhibicionSpecified = true;
                                JubPenRet.TotalParcialidadSpecified = false;
                                JubPenRet.MontoDiarioSpecified = false;
                                oPercepciones.JubilacionPensionRetiro = JubPenRet;
                                oPercepciones.TotalJubilacionPensionRetiro += (Convert.ToDecimal(drFila["ImporteGravado"].ToString()) + Convert.ToDecimal(drFila["ImporteExento"].ToString())); ;
                                oPercepciones.TotalJubilacionPensionRetiroSpecified = true;
                            }
                            if (Retiro && !JubPen)
                            {
                                // With only 044 present, the amount goes to TotalParcialidad and
                                // MontoDiario takes SalarioDiarioIntegrado, so it is never read
                                // from the incidence row.
                                NominaPercepcionesJubilacionPensionRetiro jubPenRet = new NominaPercepcionesJubilacionPensionRetiro();
                                jubPenRet.TotalUnaExhibicionSpecified = false;
                                jubPenRet.TotalParcialidad = (Convert.ToDecimal(drFila["ImporteGravado"].ToString()) + Convert.ToDecimal(drFila["ImporteExento"].ToString())); //momentaneo como no hay forma de saber si la jubilacion es 1 exhibición o Parcialidades
                                jubPenRet.TotalParcialidadSpecified = true;
                                jubPenRet.MontoDiario = ReceptorPersonal.SalarioDiarioIntegrado;
                                jubPenRet.MontoDiarioSpecified = true;
                                oPercepciones.JubilacionPensionRetiro = jubPenRet;
                                oPercepciones.TotalJubilacionPensionRetiro += (Convert.ToDecimal(drFila["ImporteGravado"].ToString()) + Convert.ToDecimal(drFila["ImporteExento"].ToString())); ;
                                oPercepciones.TotalJubilacionPensionRetiroSpecified = true;
                            }
                            if (varJubPenRet)
                            {
                                // In the combined case, TotalUnaExhibicion and TotalParcialidad
                                // both get the full row amount, and both ingreso fields are 0.
                                NominaPercepcionesJubilacionPensionRetiro jubPenRet = new NominaPercepcionesJubilacionPensionRetiro();
                                jubPenRet.IngresoAcumulable = 0;
                                jubPenRet.IngresoNoAcumulable = 0;
                                jubPenRet.TotalUnaExhibicion = (Convert.ToDecimal(drFila["ImporteGravado"].ToString()) + Convert.ToDecimal(drFila["ImporteExento"].ToString()));
                                jubPenRet.TotalUnaExhibicionSpecified = true;
                                jubPenRet.TotalParcialidad = (Convert.ToDecimal(drFila["ImporteGravado"].ToString()) + Convert.ToDecimal(drFila["ImporteExento"].ToString()));
                                jubPenRet.TotalParcialidadSpecified = true;
                                jubPenRet.MontoDiario = ReceptorPersonal.SalarioDiarioIntegrado;
                                jubPenRet.MontoDiarioSpecified = true;
                                oPercepciones.JubilacionPensionRetiro = jubPenRet;
                                oPercepciones.TotalJubilacionPensionRetiro += (Convert.ToDecimal(drFila["ImporteGravado"].ToString()) + Convert.ToDecimal(drFila["ImporteExento"].ToString()));
                                oPercepciones.TotalJubilacionPensionRetiroSpecified = true;
                            }
                            break;
                        case "045":
                            if (varTotProAcc)
                            {
                                percepcion.AccionesOTitulos = null;
                                MessageBox.Show("No Implementado. :: incluirAccionesOTitulos", "LansaNix FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                return null;
                            }
                            break;
                        case "019":
                            if (varTotPagHE)
                            {
                                // For each 019 row this query fetches incidences with Id = 2 and
                                // the same Adicional1, one group per amount. Each group becomes
                                // one HorasExtra entry with its day count and summed hours.
                                // Adicional1 has its quotes doubled like the person id.
                                sql = "SELECT COUNT(*) AS Dias, Adicional1 AS TipoHoras, SUM(Hora) AS HorasExtras, I.Importe+I.Importe_Exento AS ImportePagado FROM tblIncidencias AS I INNER JOIN tblrhTipoIncidencias AS RH ON I.id = RH.Id_Incidencia WHERE Persona = '" + strPersonaSql + "' AND Periodo = " + strPeriodoSql + " AND I.Tipo = 'P' AND Id = 2 AND Adicional1 = '" + drFila["Adicional1"].ToString().Replace("'", "''") + "' GROUP BY Adicional1, I.Importe+I.Importe_Exento HAVING Dias > 0 ";
                                dtOtrasDeducciones = _databaseHelper.GetRecordSet(sql, PSDataSources.ConexionAsistencia);

                                if (dtOtrasDeducciones.Rows.Count > 0)
                                {
                                    List<NominaPercepcionesPercepcionHorasExtra> horasExtras = new List<NominaPercepcionesPercepcionHorasExtra>();
                                    foreach (DataRow drFilaHorasExtras in dtOtrasDeducciones.Rows)
                                    {
                                        NominaPercepcionesPercepcionHorasExtra horaExtra = new NominaPercepcionesPercepcionHorasExtra();
                                        horaExtra.Dias = Convert.ToInt32(drFilaHorasExtras["Dias"]);
                                        // Summed hours go through Convert.ToInt32, which rounds a
                                        // fractional sum to the nearest integer; a null sum throws
                                        // uncaught.
                                        horaExtra.HorasExtra = Convert.ToInt32(drFilaHorasExtras["HorasExtras"]);
                                        horaExtra.ImportePagado = Convert.ToDecimal(drFilaHorasExtras["ImportePagado"]);
                                        try {
                                            // TipoHoras is padded to two digits, for example 1
                                            // becomes "01"; a non-numeric Adicional1 makes the
                                            // method return null.
                                            horaExtra.TipoHoras = Convert.ToInt32(drFilaHorasExtras["TipoHoras"].ToString()).ToString("00");
                                        } catch
                                        {
                                            return null;
                                        }

                                        horasExtras.Add(horaExtra);

                                    }
                                    // Two 019 rows with the same Adicional1 run the same query, so
                                    // each gets the same HorasExtra list.
                                    percepcion.HorasExtra = horasExtras.ToArray();
                                }
                            }
                            break;
                        // Code 014 and any code not listed add no sub-element; the row is still
                        // added to the list below with its amounts.
                        case "014":
                            break;

                        default:
                            //No es una incidencia para el SAT.
                            break;
                    }





                    // Every row that gets this far is listed with its taxed and exempt amounts.
                    // TotalPercepciones later sums this list, separately from the aggregate
                    // totals.
                    percepcion.ImporteGravado = Convert.ToDecimal(drFila["ImporteGravado"]);
                    percepcion.ImporteExento = Convert.ToDecimal(drFila["ImporteExento"]);
                    ListaPercepcion.Add(percepcion);
                }

            }
            // The totals come from their own aggregate query, not from the list built above.
            // IFNULL turns an empty result into 0, so Rows[0] exists even with no earnings.
            // TotalSueldos is taxed plus exempt, less the severance and pension totals, for
            // example 1000 + 200 - 0 - 0 = 1200.
            sql = "SELECT IFNULL(SUM(I.Importe),0) AS TotalGravado, IFNULL(SUM(I.Importe_Exento),0) AS TotalExento FROM tblIncidencias AS I INNER JOIN tblrhTipoIncidencias AS RH ON I.id = RH.Id_Incidencia WHERE Persona = '" + strPersonaSql + "' AND Periodo = " + strPeriodoSql + " AND I.Tipo = 'P';";
            // Clear empties the per-row table before the variable is pointed at the aggregate
            // result.
            dtIncidencia.Clear();
            dtIncidencia = _databaseHelper.GetRecordSet(sql, PSDataSources.ConexionAsistencia);
            oPercepciones.TotalGravado = Convert.ToDecimal(dtIncidencia.Rows[0]["TotalGravado"]);
            oPercepciones.TotalExento = Convert.ToDecimal(dtIncidencia.Rows[0]["TotalExento"]);
            oPercepciones.TotalSueldos = oPercepciones.TotalGravado + oPercepciones.TotalExento - oPercepciones.TotalSeparacionIndemnizacion - oPercepciones.TotalJubilacionPensionRetiro;
            oPercepciones.TotalSueldosSpecified = true;
            // With no earnings rows, Percepcion is left unset rather than set to an empty array.
            if (ListaPercepcion.Count > 0)
                oPercepciones.Percepcion = ListaPercepcion.ToArray();
            oNomina.Percepciones = oPercepciones;
            #endregion


            #region Deducciones 3.3, OtrosPagos 1.2 y Incapacidades
            //-->DEDUCCIONES
            NominaDeducciones_v33 oDeducciones = new NominaDeducciones_v33();
            List<NominaDeduccionesDeduccion_v33> ListaDeducciones = new List<NominaDeduccionesDeduccion_v33>();

            sql = "SELECT RH.Tipo AS ClaveAgrupadora, I.Id AS ClaveDeduccion, RH.Nombre_Incidencia AS Concepto, I.Importe AS ImporteGravado, I.Importe_Exento AS ImporteExento FROM tblIncidencias AS I INNER JOIN tblrhTipoIncidencias AS RH ON I.id = RH.Id_Incidencia WHERE Persona = '" + strPersonaSql + "' AND Periodo = " + strPeriodoSql + " AND I.Tipo = 'D';";
            dtDeducciones = _databaseHelper.GetRecordSet(sql, PSDataSources.ConexionAsistencia);

            if (dtDeducciones.Rows.Count > 0)
            {
                foreach (DataRow drFila in dtDeducciones.Rows)
                {
                    NominaDeduccionesDeduccion_v33 Deduccion = new NominaDeduccionesDeduccion_v33();
                    // The deduction clave is padded to three digits, and Importe adds the taxed
                    // and exempt columns, for example 150 + 0 = 150.
                    Deduccion.Clave = Convert.ToInt32(drFila["ClaveDeduccion"]).ToString("000");
                    Deduccion.Concepto = drFila["Concepto"].ToString();
                    Deduccion.Importe = Convert.ToDecimal(drFila["ImporteGravado"]) + Convert.ToDecimal(drFila["ImporteExento"]);
                    try
                    {
                        Deduccion.TipoDeduccion = Convert.ToInt32(drFila["ClaveAgrupadora"]).ToString("000");
                    }
                    catch
                    {
                        return null;
                    }
                    ListaDeducciones.Add(Deduccion);
                }
            }

            // Rows whose RH.Tipo is 2 make up totalISR. TotalImpuestosRetenidos is set and marked
            // specified only when that sum is positive, so a zero total leaves it unspecified.
            sql = "SELECT IFNULL(SUM(I.Importe),0) AS TotalGravado, IFNULL(SUM(I.Importe_Exento),0) AS TotalExento FROM tblIncidencias AS I INNER JOIN tblrhTipoIncidencias AS RH ON I.id = RH.Id_Incidencia WHERE Persona = '" + strPersonaSql + "' AND Periodo = " + strPeriodoSql + " AND I.Tipo = 'D' AND RH.Tipo = 2;";
            dtDeducciones.Clear();
            dtDeducciones = _databaseHelper.GetRecordSet(sql, PSDataSources.ConexionAsistencia);
            decimal totalISR = Convert.ToDecimal(dtDeducciones.Rows[0]["TotalGravado"]) + Convert.ToDecimal(dtDeducciones.Rows[0]["TotalExento"]);
            if (totalISR > 0)
            {
                oDeducciones.TotalImpuestosRetenidos = totalISR;
                oDeducciones.TotalImpuestosRetenidosSpecified = true;
            }

            // The remaining deduction types form TotalOtrasDeducciones, which is always specified
            // even when 0. Rows with a null RH.Tipo fail both the = 2 and <> 2 tests and count in
            // neither total.
            sql = "SELECT IFNULL(SUM(I.Importe),0) AS TotalGravado, IFNULL(SUM(I.Importe_Exento),0) AS TotalExento FROM tblIncidencias AS I INNER JOIN tblrhTipoIncidencias AS RH ON I.id = RH.Id_Incidencia WHERE Persona = '" + strPersonaSql + "' AND Periodo = " + strPeriodoSql + " AND I.Tipo = 'D' AND RH.Tipo <> 2;";
            dtDeducciones.Clear();
            dtDeducciones = _databaseHelper.GetRecordSet(sql, PSDataSources.ConexionAsistencia);
            oDeducciones.TotalOtrasDeducciones = Convert.ToDecimal(dtDeducciones.Rows[0]["TotalGravado"]) + Convert.ToDecimal(dtDeducciones.Rows[0]["TotalExento"]);
            oDeducciones.TotalOtrasDeduccionesSpecified = true;

            // This array is rebuilt later if incapacities add a deduction.
            oDeducciones.Deduccion = ListaDeducciones.ToArray();
            oNomina.Deducciones = oDeducciones;

            //-->PAGOS
            List<NominaOtroPago> ListaOtrosPagos = new List<NominaOtroPago>();
            sql = "SELECT RH.Tipo AS ClaveAgrupadora, I.Id AS ClaveDeduccion, RH.Nombre_Incidencia AS Concepto, I.Importe AS ImporteGravado, I.Importe_Exento AS ImporteExento FROM tblIncidencias AS I INNER JOIN tblrhTipoIncidencias AS RH ON I.id = RH.Id_Incidencia WHERE Persona = '" + strPersonaSql + "' AND Periodo = " + strPeriodoSql + " AND I.Tipo = 'O';";
            dtOtrosPagos = _databaseHelper.GetRecordSet(sql, PSDataSources.ConexionAsistencia);

            if (dtOtrosPagos.Rows.Count > 0)
            {


                foreach (DataRow drFila in dtOtrosPagos.Rows)
                {
                    NominaOtroPago otroPago = new NominaOtroPago();


                    // Other payments reuse the deduction layout: three-digit clave, and Importe as
                    // taxed plus exempt.
                    otroPago.Clave = Convert.ToInt32(drFila["ClaveDeduccion"]).ToString("000");
                    otroPago.Concepto = drFila["Concepto"].ToString();
                    otroPago.Importe = Convert.ToDecimal(drFila["ImporteGravado"]) + Convert.ToDecimal(drFila["ImporteExento"]);

                    try
                    {
                        otroPago.TipoOtroPago = Convert.ToInt32(drFila["ClaveAgrupadora"]).ToString("000");
                    }
                    catch
                    {
                        return null;
                    }
                    otroPago.CompensacionSaldosAFavor = null; //No hay fuente de datos


                    otroPago.SubsidioAlEmpleo = null;

                    // Type 002 also carries a SubsidioAlEmpleo whose SubsidioCausado equals the
                    // row's Importe; every other type leaves it null.
                    if (otroPago.TipoOtroPago.Equals("002"))
                    {
                        NominaOtroPagoSubsidioAlEmpleo subsidio = new NominaOtroPagoSubsidioAlEmpleo();
                        subsidio.SubsidioCausado = Convert.ToDecimal(drFila["ImporteGravado"]) + Convert.ToDecimal(drFila["ImporteExento"]);
                        otroPago.SubsidioAlEmpleo = subsidio;
                    }


                    ListaOtrosPagos.Add(otroPago);
                }
            }
            dtOtrosPagos.Clear();
            // OtrosPagos is always an array here, empty when there are no 'O' rows, which replaces
            // the earlier null.
            oNomina.OtrosPagos = ListaOtrosPagos.ToArray();

            //-->INCAPACIDADES
            List<NominaIncapacidad_v33> ListaIncapacidades = new List<NominaIncapacidad_v33>();

            sql = "SELECT I.Dias AS DiasIncapacidad, I.Adicional1 AS TipoIncapacidad, (I.Importe + I.Importe_Exento) AS Importe, RH.Tipo FROM tblIncidencias AS I INNER JOIN tblrhTipoIncidencias AS RH ON I.id = RH.Id_Incidencia WHERE Persona = '" + strPersonaSql + "' AND Periodo = " + strPeriodoSql + " AND I.Tipo = 'I';";
            dtIncapacidades = _databaseHelper.GetRecordSet(sql, PSDataSources.ConexionAsistencia);
            foreach (DataRow drFila in dtIncapacidades.Rows)
            {
                NominaIncapacidad_v33 Incapacidad = new NominaIncapacidad_v33();

                Incapacidad.DiasIncapacidad = Convert.ToInt32(drFila["DiasIncapacidad"]);
                try
                {
                    // The incapacity type is taken from the Tipo column of tblrhTipoIncidencias,
                    // padded to two digits, for example 1 becomes "01".
                    Incapacidad.TipoIncapacidad = Convert.ToInt32(drFila["Tipo"]).ToString("00");
                }
                catch
                {
                    return null;
                }
                Incapacidad.ImporteMonetario = Convert.ToDecimal(drFila["Importe"]);
                Incapacidad.ImporteMonetarioSpecified = true;

                ListaIncapacidades.Add(Incapacidad);
            }



            // Any incapacity adds one more deduction, clave 006, equal to the summed incapacity
            // amounts. The array and TotalOtrasDeducciones are then updated to include it.
            // Example: incapacities of 300 and 200 add a 500 deduction, and TotalOtrasDeducciones
            // goes from 100 to 600.
            if (ListaIncapacidades.Count() > 0)
            {
                oNomina.Incapacidades = ListaIncapacidades.ToArray();
                NominaDeduccionesDeduccion_v33 Deduccion = new NominaDeduccionesDeduccion_v33();
                Deduccion.Clave = "006";
                Deduccion.Concepto = "Descuento por Incapacidad";
                Deduccion.Importe = Convert.ToDecimal(ListaIncapacidades.Sum(p => p.ImporteMonetario));
                try
                {
                    Deduccion.TipoDeduccion = "006";
                }
                catch
                {
                    return null;
                }
                ListaDeducciones.Add(Deduccion);

                oDeducciones.Deduccion = ListaDeducciones.ToArray();
                oDeducciones.TotalOtrasDeducciones += Deduccion.Importe;
            }

            #endregion



            //==> Continúan propiedades de la Nomina
            oNomina.TotalDeducciones = ListaDeducciones.Sum(P => P.Importe);
            // TotalDeducciones sums the list after the incapacity deduction was appended, so it
            // includes that amount.
            oNomina.TotalDeduccionesSpecified = true;
            oNomina.TotalOtrosPagos = ListaOtrosPagos.Sum(P => P.Importe);
            oNomina.TotalOtrosPagosSpecified = true;
            // TotalPercepciones comes from the listed rows, not from the aggregate TotalGravado
            // and TotalExento, so the two can differ only if rows were skipped.
            oNomina.TotalPercepciones = ListaPercepcion.Sum(P => P.ImporteGravado) + ListaPercepcion.Sum(P => P.ImporteExento);
            oNomina.TotalPercepcionesSpecified = true;
            // PeriodoNomina takes the caller's period text as given, not the parsed value used in
            // the queries.
            oNomina.PeriodoNomina = strPeriodo;


            //==> Complemento
            Complemento oComplemento = new Complemento();
            oComplemento.Complementos.Add(oNomina);

            oCfdiRequest.Complemento = oComplemento;

            // SubTotal is earnings plus other payments, for example 1200 + 50 = 1250; it is not
            // rounded, while the discount below is.
            oCfdiRequest.SubTotal = oNomina.TotalPercepciones + oNomina.TotalOtrosPagos;

            //==> Descuento
            Descuento oDescuento = new Descuento();
            oDescuento.MotivoDescuento = "Deducciones";
            // The discount is all deductions, including the incapacity one, rounded to two
            // decimals.
            oDescuento.TotalDescuento = Math.Round(ListaDeducciones.Sum(P => P.Importe), 2);
            oCfdiRequest.InformacionDeDescuento = oDescuento;

            //==> Calcular el total
            oCfdiRequest.TotalFacturar = oCfdiRequest.SubTotal - oCfdiRequest.InformacionDeDescuento.TotalDescuento;

            //==> Concepto
            List<ConceptoV4> ListaConceptos = new List<ConceptoV4>();
            // One concept with quantity 1 carries the whole payment: its unit value and importe
            // are the rounded SubTotal, and its discount equals the request discount.
            ConceptoV4 oConcepto = new ConceptoV4();
            oConcepto.ClaveProdServ = "84111505";
            oConcepto.Cantidad = 1;
            oConcepto.ClaveDeUnidad = "ACT";
            oConcepto.Descripcion = "Pago de nómina";
            oConcepto.ValorUnitario = Math.Round(oNomina.TotalPercepciones + oNomina.TotalOtrosPagos, 2);

            oConcepto.Importe = oConcepto.ValorUnitario;
            oConcepto.Descuento = Math.Round(ListaDeducciones.Sum(P => P.Importe), 2);

            ListaConceptos.Add(oConcepto);
            oCfdiRequest.Conceptos = ListaConceptos;

            //-->IMPUESTOS
            //Nomina 1.2 no maneja Impuestos
            oCfdiRequest.Impuestos = null;

            //==> Notas
            oCfdiRequest.NotaDeVentas = new List<string>();
            // Notes are left as an empty list and an empty string rather than null.
            oCfdiRequest.NotaFactura = System.String.Empty;

            sql = "SELECT RUTA_RECIBOS FROM tblEmpresa;";
            // RUTA_RECIBOS is read from the first company row and stored in activeDir, so this
            // call changes instance state besides returning the request.
            dtRutaRecibos = _databaseHelper.GetRecordSet(sql, PSDataSources.ConexionAsistencia);
            activeDir = dtRutaRecibos.Rows[0]["RUTA_RECIBOS"].ToString();

            return oCfdiRequest;
        }


    }
}
