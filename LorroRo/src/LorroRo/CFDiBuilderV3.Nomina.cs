/*
 * Builds one payroll receipt request for a single person and period out of database rows, and
 * returns it for the caller to stamp or send. One method does it in a fixed order: it checks that
 * the period has a receipt header, then fills the issuer, the receiver, the period and the
 * employee. Next it reads the period's incidence rows by kind: 'P' perceptions, 'D' deductions,
 * 'O' other payments and 'I' incapacities. These become arrays and totals on the payroll
 * complement, and the totals feed the request's subtotal, discount and single concept. Two static
 * helpers turn the person and period strings into literals that are spliced into every query. The
 * method throws when no header row exists and returns null when a guarded conversion fails; on
 * success it also stores the receipts folder in the shared activeDir field.
 */
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Data.OleDb;
using System.Windows.Forms;

namespace LorroRo
{
    public partial class CFDiBuilderV3 : CFDiBuilder, ICFDiBuilderV3
    {
        #region Complemento de Pagos V 1.0

        /// <summary>
        /// Returns a filled CFDiRequestV3, or null as soon as any conversion inside a try block
        /// fails or a perception type leads to a message box. It throws ApplicationException when
        /// the period has no header row for the person. It also throws when a lookup that is read
        /// with Rows[0] comes back empty, or when an unguarded Convert meets a NULL column.
        /// strFacturaFolio is used only for the folio number and the error text. strEmails is
        /// copied as is to the receiver.
        /// </summary>
        private CFDiRequestV3 GeneraNomina_PACIFIC(String strPersona, String strPeriodo, String strEmails,
          String strFacturaFolio)
        {
            String mensaje = String.Empty;
            String strSQL = String.Empty;
            DataTable mySqlDataAdapter, tDatosAdicRec2, CmdIncidencias,
        CmdDeducciones, tblIncapacidades, tNomPeriodo, tNomEmpPrestaciones, tNomEmpresa,
        tblOtrosPagos;

            // The request is filled in place, section by section. On a null return, whatever was
            // already set on it is lost.
            var request = new CFDiRequestV3();

            // This query serves only as an existence check; none of its columns are read. A period
            // string that is not an integer becomes the literal NULL, so "ID_PERIODO = NULL"
            // matches no row and the method throws here instead of building an empty receipt.
            mySqlDataAdapter = _databaseHelper.GetRecordSet("SELECT * FROM tblRecibosEnc WHERE ID_PERSONA = '" + TextoSeguroSql(strPersona) + "' AND ID_PERIODO = " + EnteroSeguroSql(strPeriodo) + ";", PSDataSources.ConexionAsistencia);
            if (mySqlDataAdapter.Rows.Count == 0)
            {
                throw new System.ApplicationException("No hay registros en folio: " + strFacturaFolio);
            }
            // The folio, the receipt kind ("5") and the payment settings are fixed for payroll.
            // None of them depends on the rows read later.
            DefinirNumeroDelFolio(request, "5", strFacturaFolio, 0);
            DefinirPrecomprobante(request);
            DefinirTipoPrecomprobante(request, "5");
            DefinirSerie(request, "", "");
            AsignarFormaDePago(request, "99", FormaPago.PorEfectivo);
            AsignarMetodoDePago(request, c_MetodoPago.PUE, "PUE");
            request.InformacionDeDescuento = new LansaNix.Framework.CFDi.Business.Entity.Contract.Descuento()
            {
                TotalDescuento = 0,
                MotivoDescuento = "Deducciones nómina"
            };


            strSQL = @"SELECT DES_MON,TIP_CAM, ABREVIA FROM tblMonedas WHERE COD_MON = 1";
            DataTable DT_TipoMonedaSQL = this.Repository.FillRecordSet(strSQL);

            request.Moneda = "MXN";
            request.TipoMonedaAbrev = "MXN";

            //*** Datos del lugar de Expedición. ***//
            strSQL = "SELECT tblLugarExpedicion.CP_EXP FROM tblEmpresa JOIN tblLugarExpedicion ON tblEmpresa.EXPEDICION = tblLugarExpedicion.COD_EMPRESA WHERE tblEmpresa.COD_EMPRESA = 1;";
            DataTable tblLugarExpedicion = _databaseHelper.GetRecordSet(strSQL, PSDataSources.ConexionGlobal);
            if (!tblLugarExpedicion.Rows.Count.Equals(0) && !tblLugarExpedicion.Rows[0][0].Equals(string.Empty))
            {
                request.LugarDeExpedicion = tblLugarExpedicion.Rows[0]["CP_EXP"].ToString();
            }
            else
            {
                tblLugarExpedicion.Clear();
                // The fallback reads the company's own postal code. Rows[0] throws if company 1
                // does not exist.
                strSQL = "SELECT tblEmpresa.CP_EMP FROM tblEmpresa WHERE tblEmpresa.COD_EMPRESA = 1;";
                tblLugarExpedicion = _databaseHelper.GetRecordSet(strSQL, PSDataSources.ConexionGlobal);
                request.LugarDeExpedicion = tblLugarExpedicion.Rows[0]["CP_EMP"].ToString();
            }
            // Both expedition properties carry the same value. The confirmation code is left
            // empty.
            request.LugarExpedicion = request.LugarDeExpedicion;
            request.Confirmacion = String.Empty;

            // The issuer comes from a cache keyed by the connection string, the provider name and
            // company "1". The provider name is chosen by creating a connection and testing
            // whether it is an OleDbConnection; any other connection type is reported as ODBC.
            request.Emisor = CacheFacturacion.ObtenerEmisor(Repository.ConnectionString,
              Repository.Provider.CreateConnection() is OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc", "1");

            var request_aux = new ReceptorV3();

            // The inner joins need the person to have both an employee row and a domicile row.
            // Otherwise TDatos is empty and Rows[0] on the next lines throws
            // IndexOutOfRangeException.
            strSQL = @"SELECT NOMBRE_PERSONA AS NOM_CLI, RFC AS RFC_CLI, D.CALLE AS CALL_NUM, D.CODIGOPOSTAL AS COP_CLI, D.COLONIA AS COL_CLI, D.LOCALIDAD AS DES_CID, D.MUNICIPIO AS MUN_CID, D.ESTADO AS DES_EST, D.PAIS AS DES_PAIS, D.NUMERO_EXT AS NUM_EXT, D.NUMERO_INT AS NUM_INT FROM tblrhPersonas AS P
                        INNER JOIN tblrhEmpleados AS E ON P.ID_PERSONA = E.ID_PERSONA
                        INNER JOIN tblrhDomicilios AS D ON P.DOMICILIO_PERSONA = D.ID_DOMICILIO
                        WHERE P.ID_PERSONA = '" + TextoSeguroSql(strPersona) + "'";
            DataTable TDatos = _databaseHelper.GetRecordSet(strSQL, PSDataSources.ConexionAsistencia);

            request_aux.RazonSocial = TDatos.Rows[0]["NOM_CLI"].ToString();
            // The RFC loses spaces, hyphens and underscores. For example, "ABC-123 4_5" becomes
            // "ABC12345".
            request_aux.RFC = TDatos.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "").Replace("_", "");
            request_aux.Email = strEmails;
            request_aux.UsoCFDi = "P01";

            var receptor_domf = new DomicilioFiscal();
            receptor_domf.Calle = TDatos.Rows[0]["CALL_NUM"].ToString();
            // An empty postal code is stored as null rather than an empty string, so the property
            // reads as absent. The interior number below gets the same treatment.
            receptor_domf.CodigoPostal = string.IsNullOrEmpty(TDatos.Rows[0]["COP_CLI"].ToString()) ? null : TDatos.Rows[0]["COP_CLI"].ToString();
            receptor_domf.Colonia = TDatos.Rows[0]["COL_CLI"].ToString();
            receptor_domf.Ciudad = TDatos.Rows[0]["DES_CID"].ToString();
            // Localidad falls back to the locality column (DES_CID) when the municipality is
            // empty. Ciudad always holds DES_CID, so in that case both properties end up with the
            // same text.
            receptor_domf.Localidad = (string.IsNullOrEmpty(TDatos.Rows[0]["MUN_CID"].ToString()) ? TDatos.Rows[0]["DES_CID"].ToString() : TDatos.Rows[0]["MUN_CID"].ToString());
            receptor_domf.EntidadFederativa = TDatos.Rows[0]["DES_EST"].ToString();
            receptor_domf.Pais = TDatos.Rows[0]["DES_PAIS"].ToString();
            receptor_domf.NumeroExterior = TDatos.Rows[0]["NUM_EXT"].ToString();
            receptor_domf.NumeroInterior = string.IsNullOrEmpty(TDatos.Rows[0]["NUM_INT"].ToString()) ? null : TDatos.Rows[0]["NUM_INT"].ToString();

            request_aux.Domicilio = receptor_domf;
            request.Receptor = request_aux;

            var request_compl_nomina = new NominaV2();

            // Period dates and days come from one tblPeriodos row. Convert.ToDateTime and
            // Convert.ToDecimal throw on a DBNull value, and a missing period throws at Rows[0].
            // Neither case is caught.
            strSQL = "SELECT FECHA_PAGO AS FechaPago, FECHA_INICIAL AS FechaInicialPago, FECHA_FINAL AS FechaFinalPago, NUMERO_DIAS AS NumDiasPagados, TIPO_NOMINA AS TipoNomina FROM tblPeriodos WHERE ID_PERIODO = " + EnteroSeguroSql(strPeriodo) + ";";
            tNomPeriodo = _databaseHelper.GetRecordSet(strSQL, PSDataSources.ConexionAsistencia);
            request_compl_nomina.TipoNomina = tNomPeriodo.Rows[0]["TipoNomina"].ToString();
            request_compl_nomina.FechaPago = Convert.ToDateTime(tNomPeriodo.Rows[0]["FechaPago"]);
            request_compl_nomina.FechaFinalPago = Convert.ToDateTime(tNomPeriodo.Rows[0]["FechaFinalPago"]);
            request_compl_nomina.FechaInicialPago = Convert.ToDateTime(tNomPeriodo.Rows[0]["FechaInicialPago"]);
            request_compl_nomina.NumDiasPagados = Convert.ToDecimal(tNomPeriodo.Rows[0]["NumDiasPagados"]);

            request_compl_nomina.OtrosPagos = null;

            var request_compl_nomina_emi = new NominaEmisor();
            // No WHERE clause is used, so the first row returned from tblEmpresa supplies the
            // employer registration and the CURP. An empty CURP leaves Curp unset.
            strSQL = "SELECT Registro_Patronal, CURP FROM tblEmpresa;";
            tNomEmpresa = _databaseHelper.GetRecordSet(strSQL, PSDataSources.ConexionAsistencia);
            request_compl_nomina_emi.RegistroPatronal = tNomEmpresa.Rows[0]["Registro_Patronal"].ToString();
            if (!string.IsNullOrEmpty(tNomEmpresa.Rows[0]["CURP"].ToString())) request_compl_nomina_emi.Curp = tNomEmpresa.Rows[0]["CURP"].ToString();
            request_compl_nomina_emi.RfcPatronOrigen = request.Emisor.RFC;

            request_compl_nomina.Emisor = request_compl_nomina_emi;
            request_compl_nomina_emi.EntidadSNCF = null;

            // Se obtiene informacion del empleado
            var request_compl_nomina_rece = new NominaReceptor();
            // All joins here are LEFT JOINs, so a missing bank, department or position gives
            // DBNull columns instead of dropping the employee. The employee row itself must exist,
            // or Rows[0] throws.
            strSQL = @"SELECT E.ID_PERSONA AS NumEmpleado, E.CURP, E.TIPO_REGIMEN AS TipoRegimen, E.NUM_IMSS AS NumSeguridadSocial, D.NOMBRE AS Departamento, E.CLABE, B.ID AS Banco, E.FECHA_INICIO_LABORAL AS FechaInicioRelLaboral, E.SEMANAS AS Antiguedad, E.SUELDO_DIARIO AS SalarioBaseCotApor, E.SDI AS SalarioDiarioIntegrado , C.ESTADO AS Estado , P.NOMBRE_PUESTO AS Puesto, E.TIPO_CONTRATO AS TipoContrato, E.TIPO_JORNADA AS TipoJornada, E.PERIODICIDAD AS PeriodicidadPago, P.CLAVE_RIESGO AS RiesgoPuesto FROM tblRHEmpleados AS E LEFT JOIN tblRHDepartamentos AS D ON E.ID_DEPARTAMENTO = D.ID LEFT JOIN tblBancos AS B ON E.BANCO = B.ID LEFT JOIN tblRHPersonas AS RHP ON RHP.ID_PERSONA = E.ID_PERSONA LEFT JOIN tblRHDomicilios AS C ON C.ID_DOMICILIO = RHP.DOMICILIO_PERSONA LEFT JOIN tblRHPuestos AS P ON E.ID_PUESTO = P.ID_PUESTO LEFT JOIN tblTipoContrato AS TC ON E.TIPO_CONTRATO = TC.ID LEFT JOIN tblTipoJornada AS TJ ON E.TIPO_CONTRATO = TJ.ID LEFT JOIN tblPeriodicidadPago AS TP ON E.PERIODICIDAD = TP.ID WHERE E.ID_PERSONA = '" + TextoSeguroSql(strPersona) + "';";
            tNomEmpPrestaciones = _databaseHelper.GetRecordSet(strSQL, PSDataSources.ConexionAsistencia);
            request_compl_nomina_rece.Curp = tNomEmpPrestaciones.Rows[0]["CURP"].ToString();
            request_compl_nomina_rece.NumSeguridadSocial = tNomEmpPrestaciones.Rows[0]["NumSeguridadSocial"].ToString();
            // FechaInicioRelLaboral is unguarded, so a NULL start date throws out of the method.
            request_compl_nomina_rece.FechaInicioRelLaboral = Convert.ToDateTime(tNomEmpPrestaciones.Rows[0]["FechaInicioRelLaboral"]);
            request_compl_nomina_rece.FechaInicioRelLaboralSpecified = true;
            // The seniority column is taken as a whole number of weeks and written as an ISO 8601
            // week duration. A value of 52 gives "P52W". Convert.ToInt32 rounds a fractional value
            // to the nearest integer, with ties to even.
            request_compl_nomina_rece.Antigüedad = "P" + Convert.ToInt32(tNomEmpPrestaciones.Rows[0]["Antiguedad"]).ToString() + "W";

            try
            {
                // The code is padded to two digits, so 1 becomes "01". A DBNull value or text that
                // is not numeric ends the whole build with null instead of an exception. The
                // following guarded blocks work the same way.
                request_compl_nomina_rece.TipoContrato = Convert.ToInt32(tNomEmpPrestaciones.Rows[0]["TipoContrato"]).ToString("00");
            }
            catch
            {
                return null;
            }
            // Union membership is fixed as No for every receipt built here.
            request_compl_nomina_rece.Sindicalizado = NominaReceptorSindicalizado.No;
            request_compl_nomina_rece.SindicalizadoSpecified = true;
            try
            {
                // TipoJornada is padded to two digits in the same way as TipoContrato.
                request_compl_nomina_rece.TipoJornada = Convert.ToInt32(tNomEmpPrestaciones.Rows[0]["TipoJornada"]).ToString("00");
            }
            catch
            {
                return null;
            }
            request_compl_nomina_rece.TipoJornadaSpecified = true;
            try
            {
                // TipoRegimen is padded to two digits as well.
                request_compl_nomina_rece.TipoRegimen = Convert.ToInt32(tNomEmpPrestaciones.Rows[0]["TipoRegimen"]).ToString("00");
            }
            catch
            {
                return null;
            }
            // NumEmpleado is the person id itself, because the query aliases E.ID_PERSONA. A
            // department or position missing from the LEFT JOINs turns into an empty string.
            request_compl_nomina_rece.NumEmpleado = tNomEmpPrestaciones.Rows[0]["NumEmpleado"].ToString();
            request_compl_nomina_rece.Departamento = tNomEmpPrestaciones.Rows[0]["Departamento"].ToString();
            request_compl_nomina_rece.Puesto = tNomEmpPrestaciones.Rows[0]["Puesto"].ToString();
            try
            {
                request_compl_nomina_rece.RiesgoPuesto = tNomEmpPrestaciones.Rows[0]["RiesgoPuesto"].ToString();
            }
            catch
            {
                return null;
            }
            request_compl_nomina_rece.RiesgoPuestoSpecified = true;
            try
            {
                // A "0" is prepended and the last two characters are kept. So 4 gives "04", and 12
                // gives "012" and then "12". An empty value leaves "0", and Substring(-1, 2)
                // throws; the catch then returns null.
                String periodicidadPago = "0" + tNomEmpPrestaciones.Rows[0]["PeriodicidadPago"].ToString();
                request_compl_nomina_rece.PeriodicidadPago = periodicidadPago.Substring(periodicidadPago.Length - 2, 2);
            }
            catch
            {
                return null;
            }
            // A missing bank arrives as DBNull through the LEFT JOIN, and ToString turns it into
            // "". In that case the bank is marked as not specified. Otherwise the bank id is
            // padded to three digits, so 2 becomes "002".
            if (tNomEmpPrestaciones.Rows[0]["Banco"].ToString() == "")
            {
                request_compl_nomina_rece.BancoSpecified = false;
            }
            else
            {
                try
                {
                    request_compl_nomina_rece.Banco = Convert.ToInt32(tNomEmpPrestaciones.Rows[0]["Banco"]).ToString("000");
                }
                catch
                {
                    return null;
                }
                request_compl_nomina_rece.BancoSpecified = true;
            }
            // The CLABE is copied as text. The two salary amounts are unguarded decimals, and a
            // NULL in either one throws.
            request_compl_nomina_rece.CuentaBancaria = tNomEmpPrestaciones.Rows[0]["CLABE"].ToString();
            request_compl_nomina_rece.SalarioBaseCotApor = Convert.ToDecimal(tNomEmpPrestaciones.Rows[0]["SalarioBaseCotApor"]);
            request_compl_nomina_rece.SalarioBaseCotAporSpecified = true;
            request_compl_nomina_rece.SalarioDiarioIntegrado = Convert.ToDecimal(tNomEmpPrestaciones.Rows[0]["SalarioDiarioIntegrado"]);
            request_compl_nomina_rece.SalarioDiarioIntegradoSpecified = true;
            try
            {
                // The federal entity is the domicile's state text, taken as stored.
                request_compl_nomina_rece.ClaveEntFed = tNomEmpPrestaciones.Rows[0]["Estado"].ToString();
            }
            catch
            {
                return null;
            }

            request_compl_nomina.Receptor = request_compl_nomina_rece;
            // EntidadSNCF and SubContratacion are cleared after their objects have already been
            // attached to the complement. This only works because the same instance is still
            // referenced there.
            request_compl_nomina_rece.SubContratacion = null;

            NominaPercepciones_v33 request_compl_nomina_rece_perc = new NominaPercepciones_v33(); ;
            List<NominaPercepcionesPercepcion_v33> listPercepciones = new List<NominaPercepcionesPercepcion_v33>();

            // Perception rows are the period's incidences with Tipo 'P'. The catalog type gives
            // the grouping key, and the incidence id gives the perception key. The table is walked
            // twice: once to set the flags below, and once to build the entries.
            strSQL = @"SELECT RH.Tipo AS ClaveAgrupadora, I.Id AS ClavePercepcion, RH.Nombre_Incidencia AS Concepto, I.Importe AS ImporteGravado, I.Importe_Exento AS ImporteExento, Adicional1 FROM tblIncidencias AS I INNER JOIN tblrhTipoIncidencias AS RH ON I.id = RH.Id_Incidencia WHERE Persona = '" + TextoSeguroSql(strPersona) + "' AND Periodo = " + EnteroSeguroSql(strPeriodo) + " AND I.Tipo = 'P';";
            CmdIncidencias = _databaseHelper.GetRecordSet(strSQL, PSDataSources.ConexionAsistencia);

            bool bTieneTipoIndemnizacion = false;         //022, 023, 025 Prima Separación Indemnización, Prima Retiro, Tiempo Extra de Separación Indemnización
            bool bTieneTipoTotalJubilacion = false;       //044 Jubilaciones Programadas
            bool bTieneTotalPensionRetiro = false;        //039 Jubilaciones por incapacidad permanente, Pensiones
            bool bTieneIngresoAcumulable = false;         //045 Ingreso Acumulable
            bool bTieneTipoHorasExtras = false;           //019 Horas extras
            bool bTieneTipoSubsidioal = false;            //014 Subsidio susidio al Empleo

            // The flags must be complete before the second pass, because the 039 and 044 branches
            // depend on whether the other type also appears anywhere in the period.
            if (CmdIncidencias.Rows.Count > 0)
            {
                foreach (DataRow rowIncidencias in CmdIncidencias.Rows)
                {
                    String tipoPercepcion;
                    try
                    {
                        // A grouping key that cannot be converted stops the build already in this
                        // first pass, before any perception is created.
                        tipoPercepcion = Convert.ToInt32(rowIncidencias["ClaveAgrupadora"]).ToString("000");
                    }
                    catch
                    {
                        return null;
                    }

                    switch (tipoPercepcion)
                    {
                        case "022":
                            bTieneTipoIndemnizacion = true;
                            break;
                        case "023":
                            bTieneTipoIndemnizacion = true;
                            break;
                        case "025":
                            bTieneTipoIndemnizacion = true;
                            break;
                        case "039":
                            bTieneTotalPensionRetiro = true;
                            break;
                        case "044":
                            bTieneTipoTotalJubilacion = true;
                            break;
                        case "045":
                            bTieneIngresoAcumulable = true;
                            break;
                        case "019":
                            bTieneTipoHorasExtras = true;
                            break;
                        case "014":
                            bTieneTipoSubsidioal = true;
                            break;
                    }
                }
                // impIndemnizacion, impJubilacion and bagregarSubsidioCausado are only assigned in
                // this method. The perception object reads the totals it accumulates itself.
                bool bIndemnizacion = false;
                decimal impIndemnizacion = 0;
                bool bJubilacion = false;
                decimal impJubilacion = 0;
                bool bHorasExtras = false;
                bool bAcumulable = false;
                bool bagregarSubsidioCausado = false;
                // bIndemnizacion is true when any row had type 022, 023 or 025.
                if (bTieneTipoIndemnizacion | bTieneTipoIndemnizacion | bTieneTipoIndemnizacion) bIndemnizacion = true;
                // Both kinds together (039 and 044) take the combined form below.
                if (bTieneTipoTotalJubilacion & bTieneTotalPensionRetiro) bJubilacion = true;
                if (bTieneTipoHorasExtras) bHorasExtras = true;
                if (bTieneIngresoAcumulable) bAcumulable = true;
                if (bTieneTipoSubsidioal) bagregarSubsidioCausado = true;
                // Both special totals start as not specified. Only the 039, 044 and severance
                // branches switch them on.
                request_compl_nomina_rece_perc.TotalSeparacionIndemnizacionSpecified = false;
                request_compl_nomina_rece_perc.TotalJubilacionPensionRetiroSpecified = false;
                foreach (DataRow rowIncidencias in CmdIncidencias.Rows)
                {
                    var request_compl_nomina_rece_prec_percep_percep = new NominaPercepcionesPercepcion_v33();
                    // The perception key is padded to four digits, so id 7 becomes "0007". This
                    // conversion is not guarded, so a NULL id throws.
                    request_compl_nomina_rece_prec_percep_percep.Clave = Convert.ToInt32(rowIncidencias["ClavePercepcion"]).ToString("0000");
                    request_compl_nomina_rece_prec_percep_percep.Concepto = rowIncidencias["Concepto"].ToString();
                    try
                    {
                        request_compl_nomina_rece_prec_percep_percep.TipoPercepcion = Convert.ToInt32(rowIncidencias["ClaveAgrupadora"]).ToString("000");
                    }
                    catch
                    {
                        return null;
                    }
                    if (request_compl_nomina_rece_prec_percep_percep.TipoPercepcion == null)
                    {
                        return null;
                    }
                    // Only 022, 023, 025, 039, 044, 045 and 019 get extra data. The amounts and
                    // the list entry are added after the switch for every row that reaches it.
                    switch (request_compl_nomina_rece_prec_percep_percep.TipoPercepcion)
                    {
                        case "022":
                            if (bIndemnizacion)
                            {
                                request_compl_nomina_rece_perc.SeparacionIndemnizacion = null; //No genera ninguna casilla SeparacionIndemnizacion
                                request_compl_nomina_rece_perc.TotalSeparacionIndemnizacion = request_compl_nomina_rece_perc.TotalSeparacionIndemnizacion + Convert.ToDecimal(rowIncidencias["ImporteGravado"].ToString()) + Convert.ToDecimal(rowIncidencias["ImporteExento"].ToString());
                                request_compl_nomina_rece_perc.TotalSeparacionIndemnizacionSpecified = true;
                                impIndemnizacion = impIndemnizacion + Convert.ToDecimal(rowIncidencias["ImporteGravado"].ToString()) + Convert.ToDecimal(rowIncidencias["ImporteExento"].ToString());
                                mensaje = "No Implementado. :: incluirDatosSeparacionIndemnizacion";
                                MessageBox.Show(mensaje, "LansaNix FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                return null;
                            }
                            break;
                        case "023":
                            if (bIndemnizacion)
                            {
                                request_compl_nomina_rece_perc.SeparacionIndemnizacion = null; //No genera ninguna casilla SeparacionIndemnizacion
                                request_compl_nomina_rece_perc.TotalSeparacionIndemnizacion = request_compl_nomina_rece_perc.TotalSeparacionIndemnizacion + Convert.ToDecimal(rowIncidencias["ImporteGravado"].ToString()) + Convert.ToDecimal(rowIncidencias["ImporteExento"].ToString());
                                request_compl_nomina_rece_perc.TotalSeparacionIndemnizacionSpecified = true;
                                impIndemnizacion = impIndemnizacion + Convert.ToDecimal(rowIncidencias["ImporteGravado"].ToString()) + Convert.ToDecimal(rowIncidencias["ImporteExento"].ToString());
                                mensaje = "No Implementado. :: incluirDatosSeparacionIndemnizacion";
                                MessageBox.Show(mensaje, "LansaNix FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                return null;
                            }
                            break;
                        case "025":
                            if (bIndemnizacion)
                            {
                                request_compl_nomina_rece_perc.SeparacionIndemnizacion = null; //No genera ninguna casilla SeparacionIndemnizacion
                                request_compl_nomina_rece_perc.TotalSeparacionIndemnizacion = request_compl_nomina_rece_perc.TotalSeparacionIndemnizacion + Convert.ToDecimal(rowIncidencias["ImporteGravado"].ToString()) + Convert.ToDecimal(rowIncidencias["ImporteExento"].ToString());
                                request_compl_nomina_rece_perc.TotalSeparacionIndemnizacionSpecified = true;
                                impIndemnizacion = impIndemnizacion + Convert.ToDecimal(rowIncidencias["ImporteGravado"].ToString()) + Convert.ToDecimal(rowIncidencias["ImporteExento"].ToString());
                                mensaje = "No Implementado. :: incluirDatosSeparacionIndemnizacion";
                                MessageBox.Show(mensaje, "LansaNix FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                return null;
                            }
                            break;
                        case "039":
                            // This is the single-payment form, used when the period has 039 rows
                            // and no 044 row. Each 039 row builds a new pension object and
                            // replaces the previous one, so with rows of 1000 and 500 the object
                            // shows 500.
                            if (bTieneTotalPensionRetiro && !bTieneTipoTotalJubilacion)
                            {
                                NominaPercepcionesJubilacionPensionRetiro request_compl_nomina_rece_prec_percep_jubpenret = new NominaPercepcionesJubilacionPensionRetiro();
                                request_compl_nomina_rece_prec_percep_jubpenret.TotalUnaExhibicion = Convert.ToDecimal(rowIncidencias["ImporteGravado"].ToString()) + Convert.ToDecimal(rowIncidencias["ImporteExento"].ToString());
                                request_compl_nomina_rece_prec_percep_jubpenret.TotalUnaExhibicionSpecified = true;
                                request_compl_nomina_rece_prec_percep_jubpenret.TotalParcialidadSpecified = false;
                                request_compl_nomina_rece_prec_percep_jubpenret.MontoDiarioSpecified = false;
                                request_compl_nomina_rece_perc.JubilacionPensionRetiro = request_compl_nomina_rece_prec_percep_jubpenret;
                                // A running sum: rows of 1000 and 500 leave
                                // TotalJubilacionPensionRetiro at 1500. Every row also goes into
                                // the Percepcion list at full amount.
                                request_compl_nomina_rece_perc.TotalJubilacionPensionRetiro += Convert.ToDecimal(rowIncidencias["ImporteGravado"].ToString()) + Convert.ToDecimal(rowIncidencias["ImporteExento"].ToString());
                                request_compl_nomina_rece_perc.TotalJubilacionPensionRetiroSpecified = true;
                                // impJubilacion keeps only the current row's amount, not a sum.
                                impJubilacion = Convert.ToDecimal(rowIncidencias["ImporteGravado"].ToString()) + Convert.ToDecimal(rowIncidencias["ImporteExento"].ToString());
                            }

                            if (bTieneTipoTotalJubilacion && !bTieneTotalPensionRetiro)
                            {
                                NominaPercepcionesJubilacionPensionRetiro request_compl_nomina_rece_prec_percep_jubpenret = new NominaPercepcionesJubilacionPensionRetiro();
                                request_compl_nomina_rece_prec_percep_jubpenret.TotalUnaExhibicionSpecified = false;
                                request_compl_nomina_rece_prec_percep_jubpenret.TotalParcialidad = Convert.ToDecimal(rowIncidencias["ImporteGravado"].ToString()) + Convert.ToDecimal(rowIncidencias["ImporteExento"].ToString());
                                request_compl_nomina_rece_prec_percep_jubpenret.TotalParcialidadSpecified = true;
                                request_compl_nomina_rece_prec_percep_jubpenret.MontoDiario = request_compl_nomina_rece.SalarioDiarioIntegrado;
                                request_compl_nomina_rece_prec_percep_jubpenret.MontoDiarioSpecified = true;
                                request_compl_nomina_rece_perc.JubilacionPensionRetiro = request_compl_nomina_rece_prec_percep_jubpenret;
                                request_compl_nomina_rece_perc.TotalJubilacionPensionRetiro += Convert.ToDecimal(rowIncidencias["ImporteGravado"].ToString()) + Convert.ToDecimal(rowIncidencias["ImporteExento"].ToString());
                                request_compl_nomina_rece_perc.TotalJubilacionPensionRetiroSpecified = true;
                                impJubilacion = Convert.ToDecimal(rowIncidencias["ImporteGravado"].ToString()) + Convert.ToDecimal(rowIncidencias["ImporteExento"].ToString());
                            }
                            // bJubilacion is true only when the receipt has both 039 and 044 rows;
                            // this object then has both TotalUnaExhibicion and TotalParcialidad
                            // set, with zero accumulable and non-accumulable income.
                            if (bJubilacion)
                            {
                                // In the combined form, both the single-payment and the partial
                                // totals are set to this row's amount, and the daily amount is set
                                // as well. The object is replaced per row, so the last 039 or 044
                                // row in table order decides what it holds.
                                NominaPercepcionesJubilacionPensionRetiro request_compl_nomina_rece_prec_percep_jubpenret = new NominaPercepcionesJubilacionPensionRetiro();
                                request_compl_nomina_rece_prec_percep_jubpenret.IngresoAcumulable = 0;
                                request_compl_nomina_rece_prec_percep_jubpenret.IngresoNoAcumulable = 0;
                                request_compl_nomina_rece_prec_percep_jubpenret.TotalUnaExhibicion = Convert.ToDecimal(rowIncidencias["ImporteGravado"].ToString()) + Convert.ToDecimal(rowIncidencias["ImporteExento"].ToString());
                                request_compl_nomina_rece_prec_percep_jubpenret.TotalUnaExhibicionSpecified = true;
                                request_compl_nomina_rece_prec_percep_jubpenret.TotalParcialidad = Convert.ToDecimal(rowIncidencias["ImporteGravado"].ToString()) + Convert.ToDecimal(rowIncidencias["ImporteExento"].ToString());
                                request_compl_nomina_rece_prec_percep_jubpenret.TotalParcialidadSpecified = true;
                                request_compl_nomina_rece_prec_percep_jubpenret.MontoDiario = request_compl_nomina_rece.SalarioDiarioIntegrado;
                                request_compl_nomina_rece_prec_percep_jubpenret.MontoDiarioSpecified = true;
                                request_compl_nomina_rece_perc.JubilacionPensionRetiro = request_compl_nomina_rece_prec_percep_jubpenret;
                                request_compl_nomina_rece_perc.TotalJubilacionPensionRetiro += Convert.ToDecimal(rowIncidencias["ImporteGravado"].ToString()) + Convert.ToDecimal(rowIncidencias["ImporteExento"].ToString());
                                request_compl_nomina_rece_perc.TotalJubilacionPensionRetiroSpecified = true;
                                impJubilacion = Convert.ToDecimal(rowIncidencias["ImporteGravado"].ToString()) + Convert.ToDecimal(rowIncidencias["ImporteExento"].ToString());
                            }
                            break;
                        case "044":
                            // This is the partial-payment form, used when the period has 044 rows
                            // and no 039 row. TotalParcialidad carries this row's amount, and the
                            // total adds it to the running sum.
                            if (bTieneTipoTotalJubilacion && !bTieneTotalPensionRetiro)
                            {
                                NominaPercepcionesJubilacionPensionRetiro request_compl_nomina_rece_prec_percep_jubpenret = new NominaPercepcionesJubilacionPensionRetiro();
                                request_compl_nomina_rece_prec_percep_jubpenret.TotalUnaExhibicionSpecified = false;
                                request_compl_nomina_rece_prec_percep_jubpenret.TotalParcialidad = Convert.ToDecimal(rowIncidencias["ImporteGravado"].ToString()) + Convert.ToDecimal(rowIncidencias["ImporteExento"].ToString());
                                request_compl_nomina_rece_prec_percep_jubpenret.TotalParcialidadSpecified = true;
                                request_compl_nomina_rece_prec_percep_jubpenret.MontoDiario = request_compl_nomina_rece.SalarioDiarioIntegrado;
                                request_compl_nomina_rece_prec_percep_jubpenret.MontoDiarioSpecified = true;
                                request_compl_nomina_rece_perc.JubilacionPensionRetiro = request_compl_nomina_rece_prec_percep_jubpenret;
                                request_compl_nomina_rece_perc.TotalJubilacionPensionRetiro += Convert.ToDecimal(rowIncidencias["ImporteGravado"].ToString()) + Convert.ToDecimal(rowIncidencias["ImporteExento"].ToString());
                                request_compl_nomina_rece_perc.TotalJubilacionPensionRetiroSpecified = true;
                                impJubilacion = Convert.ToDecimal(rowIncidencias["ImporteGravado"].ToString()) + Convert.ToDecimal(rowIncidencias["ImporteExento"].ToString());
                            }
                            // As with 039, only a receipt with both kinds takes this block.
                            if (bJubilacion)
                            {
                                NominaPercepcionesJubilacionPensionRetiro request_compl_nomina_rece_prec_percep_jubpenret = new NominaPercepcionesJubilacionPensionRetiro();
                                request_compl_nomina_rece_prec_percep_jubpenret.IngresoAcumulable = 0;
                                request_compl_nomina_rece_prec_percep_jubpenret.IngresoNoAcumulable = 0;
                                request_compl_nomina_rece_prec_percep_jubpenret.TotalUnaExhibicion = Convert.ToDecimal(rowIncidencias["ImporteGravado"].ToString()) + Convert.ToDecimal(rowIncidencias["ImporteExento"].ToString());
                                request_compl_nomina_rece_prec_percep_jubpenret.TotalUnaExhibicionSpecified = true;
                                request_compl_nomina_rece_prec_percep_jubpenret.TotalParcialidad = Convert.ToDecimal(rowIncidencias["ImporteGravado"].ToString()) + Convert.ToDecimal(rowIncidencias["ImporteExento"].ToString());
                                request_compl_nomina_rece_prec_percep_jubpenret.TotalParcialidadSpecified = true;
                                request_compl_nomina_rece_prec_percep_jubpenret.MontoDiario = request_compl_nomina_rece.SalarioDiarioIntegrado;
                                request_compl_nomina_rece_prec_percep_jubpenret.MontoDiarioSpecified = true;
                                request_compl_nomina_rece_perc.JubilacionPensionRetiro = request_compl_nomina_rece_prec_percep_jubpenret;
                                request_compl_nomina_rece_perc.TotalJubilacionPensionRetiro += Convert.ToDecimal(rowIncidencias["ImporteGravado"].ToString()) + Convert.ToDecimal(rowIncidencias["ImporteExento"].ToString());
                                request_compl_nomina_rece_perc.TotalJubilacionPensionRetiroSpecified = true;
                                impJubilacion = Convert.ToDecimal(rowIncidencias["ImporteGravado"].ToString()) + Convert.ToDecimal(rowIncidencias["ImporteExento"].ToString());
                            }
                            break;
                        case "045":
                            if (bAcumulable)
                            {
                                request_compl_nomina_rece_prec_percep_percep.AccionesOTitulos = null; //No genera ninguna casilla AccionesOTitulos
                                mensaje = "No Implementado. :: incluirAccionesOTitulos";
                                MessageBox.Show(mensaje, "LansaNix FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                return null;
                            }
                            break;
                        case "019":
                            if (bHorasExtras)
                            {
                                // For an overtime row, this second query finds the period's 'P'
                                // incidences with Id 2 and the same Adicional1 value. It groups
                                // them by Adicional1 and by their combined amount. Each group
                                // becomes one HorasExtra entry: Dias is the row count and
                                // HorasExtra is the summed hours. Two 019 rows with the same
                                // Adicional1 run the same query and get the same detail.
                                strSQL = @"SELECT COUNT(*) AS Dias, Adicional1 AS TipoHoras, SUM(Hora) AS HorasExtras, I.Importe+I.Importe_Exento AS ImportePagado FROM tblIncidencias AS I INNER JOIN tblrhTipoIncidencias AS RH ON I.id = RH.Id_Incidencia WHERE Persona = '" + TextoSeguroSql(strPersona) + "' AND Periodo = " + EnteroSeguroSql(strPeriodo) + " AND I.Tipo = 'P' AND Id = 2 AND Adicional1 = '" + TextoSeguroSql(rowIncidencias["Adicional1"].ToString()) + "' GROUP BY Adicional1, I.Importe+I.Importe_Exento HAVING Dias > 0 ";
                                DataTable TRSAux = _databaseHelper.GetRecordSet(strSQL, PSDataSources.ConexionAsistencia);

                                if (TRSAux.Rows.Count > 0)
                                {
                                    List<NominaPercepcionesPercepcionHorasExtra> percepcionesHorasExtra = new List<NominaPercepcionesPercepcionHorasExtra>();
                                    foreach (DataRow dataSetRow in TRSAux.Rows)
                                    {
                                        var tInfoExtras = new NominaPercepcionesPercepcionHorasExtra();
                                        // Dias and HorasExtra are truncated to int by Convert.
                                        // ImportePagado is the group's combined taxed plus exempt
                                        // amount.
                                        tInfoExtras.Dias = Convert.ToInt32(dataSetRow["Dias"]);
                                        tInfoExtras.HorasExtra = Convert.ToInt32(dataSetRow["HorasExtras"]);
                                        tInfoExtras.ImportePagado = Convert.ToDecimal(dataSetRow["ImportePagado"]);
                                        try
                                        {
                                            // The hours type is taken from Adicional1 and padded
                                            // to two digits, so "1" becomes "01". Text that is not
                                            // numeric aborts with null.
                                            tInfoExtras.TipoHoras = Convert.ToInt32(dataSetRow["TipoHoras"].ToString()).ToString("00");
                                        }
                                        catch
                                        {
                                            return null;
                                        }
                                        percepcionesHorasExtra.Add(tInfoExtras);
                                    }
                                    // When the query finds no group, HorasExtra stays unset and
                                    // the perception still goes into the list.
                                    request_compl_nomina_rece_prec_percep_percep.HorasExtra = percepcionesHorasExtra.ToArray();
                                }

                            }
                            break;
                        case "014":
                        default:
                            break;
                    }
                    // The amounts are set here for every row, including the special types. A NULL
                    // amount throws InvalidCastException out of the method instead of returning
                    // null.
                    request_compl_nomina_rece_prec_percep_percep.ImporteGravado = Convert.ToDecimal(rowIncidencias["ImporteGravado"]);
                    request_compl_nomina_rece_prec_percep_percep.ImporteExento = Convert.ToDecimal(rowIncidencias["ImporteExento"]);
                    listPercepciones.Add(request_compl_nomina_rece_prec_percep_percep);
                }
            }


            // The totals are recomputed in SQL over the same 'P' rows. IFNULL makes an empty
            // period return a single row of zeros, so Rows[0] is always there.
            strSQL = @"SELECT IFNULL(SUM(I.Importe),0) AS TotalGravado, IFNULL(SUM(I.Importe_Exento),0) AS TotalExento FROM tblIncidencias AS I INNER JOIN tblrhTipoIncidencias AS RH ON I.id = RH.Id_Incidencia WHERE Persona = '" + TextoSeguroSql(strPersona) + "' AND Periodo = " + EnteroSeguroSql(strPeriodo) + " AND I.Tipo = 'P';";
            CmdIncidencias.Clear();
            CmdIncidencias = _databaseHelper.GetRecordSet(strSQL, PSDataSources.ConexionAsistencia);
            request_compl_nomina_rece_perc.TotalGravado = Convert.ToDecimal(CmdIncidencias.Rows[0]["TotalGravado"]);
            request_compl_nomina_rece_perc.TotalExento = Convert.ToDecimal(CmdIncidencias.Rows[0]["TotalExento"]);

            // TotalSueldos covers the 'P' rows other than the severance and pension types, which
            // have their own totals.
            request_compl_nomina_rece_perc.TotalSueldos = request_compl_nomina_rece_perc.TotalGravado + request_compl_nomina_rece_perc.TotalExento - request_compl_nomina_rece_perc.TotalSeparacionIndemnizacion - request_compl_nomina_rece_perc.TotalJubilacionPensionRetiro;
            request_compl_nomina_rece_perc.TotalSueldosSpecified = true;

            // With no perception rows, the Percepcion array is left unset instead of being set to
            // an empty array.
            if (listPercepciones.Count > 0)
                request_compl_nomina_rece_perc.Percepcion = listPercepciones.ToArray();

            request_compl_nomina.Percepciones = request_compl_nomina_rece_perc;

            var request_compl_nomina_rece_dedu = new NominaDeducciones_v33(); ;
            List<NominaDeduccionesDeduccion_v33> listDeducciones = new List<NominaDeduccionesDeduccion_v33>();

            // Deduction rows are the incidences with Tipo 'D'. Each entry's amount is the taxed
            // plus the exempt column, and the key is padded to three digits.
            strSQL = @"SELECT RH.Tipo AS ClaveAgrupadora, I.Id AS ClaveDeduccion, RH.Nombre_Incidencia AS Concepto, I.Importe AS ImporteGravado, I.Importe_Exento AS ImporteExento FROM tblIncidencias AS I INNER JOIN tblrhTipoIncidencias AS RH ON I.id = RH.Id_Incidencia WHERE Persona = '" + TextoSeguroSql(strPersona) + "' AND Periodo = " + EnteroSeguroSql(strPeriodo) + " AND I.Tipo = 'D';";
            CmdDeducciones = _databaseHelper.GetRecordSet(strSQL, PSDataSources.ConexionAsistencia);
            if (CmdDeducciones.Rows.Count > 0)
            {
                foreach (DataRow dataSetRow in CmdDeducciones.Rows)
                {
                    var tDeducciones = new NominaDeduccionesDeduccion_v33();
                    tDeducciones.Clave = Convert.ToInt32(dataSetRow["ClaveDeduccion"]).ToString("000");
                    tDeducciones.Concepto = dataSetRow["Concepto"].ToString();
                    tDeducciones.Importe = Convert.ToDecimal(dataSetRow["ImporteGravado"]) + Convert.ToDecimal(dataSetRow["ImporteExento"]);
                    try
                    {
                        tDeducciones.TipoDeduccion = Convert.ToInt32(dataSetRow["ClaveAgrupadora"]).ToString("000");
                    }
                    catch
                    {
                        return null;
                    }
                    listDeducciones.Add(tDeducciones);
                }
            }

            // The taxes withheld are the sum over 'D' rows whose catalog type is 2. With 300 of
            // type 2 and 200 of other types, the value is 300. A zero sum leaves the field unset
            // and not specified.
            strSQL = @"SELECT IFNULL(SUM(I.Importe),0) AS TotalGravado, IFNULL(SUM(I.Importe_Exento),0) AS TotalExento FROM tblIncidencias AS I INNER JOIN tblrhTipoIncidencias AS RH ON I.id = RH.Id_Incidencia WHERE Persona = '" + TextoSeguroSql(strPersona) + "' AND Periodo = " + EnteroSeguroSql(strPeriodo) + " AND I.Tipo = 'D' AND RH.Tipo = 2;";
            CmdDeducciones.Clear();
            CmdDeducciones = _databaseHelper.GetRecordSet(strSQL, PSDataSources.ConexionAsistencia);
            decimal totalImpuestosRetenidos = Convert.ToDecimal(CmdDeducciones.Rows[0]["TotalGravado"]) + Convert.ToDecimal(CmdDeducciones.Rows[0]["TotalExento"]);
            if (totalImpuestosRetenidos > 0)
            {
                request_compl_nomina_rece_dedu.TotalImpuestosRetenidos = totalImpuestosRetenidos;
                request_compl_nomina_rece_dedu.TotalImpuestosRetenidosSpecified = true;
            }

            // Other deductions are the remaining 'D' rows. In the example above this gives 200.
            // Unlike taxes withheld, this total is always marked specified, even when it is zero.
            strSQL = @"SELECT IFNULL(SUM(I.Importe),0) AS TotalGravado, IFNULL(SUM(I.Importe_Exento),0) AS TotalExento FROM tblIncidencias AS I INNER JOIN tblrhTipoIncidencias AS RH ON I.id = RH.Id_Incidencia WHERE Persona = '" + TextoSeguroSql(strPersona) + "' AND Periodo = " + EnteroSeguroSql(strPeriodo) + " AND I.Tipo = 'D' AND RH.Tipo <> 2;";
            CmdDeducciones.Clear();
            CmdDeducciones = _databaseHelper.GetRecordSet(strSQL, PSDataSources.ConexionAsistencia);
            request_compl_nomina_rece_dedu.TotalOtrasDeducciones = Convert.ToDecimal(CmdDeducciones.Rows[0]["TotalGravado"]) + Convert.ToDecimal(CmdDeducciones.Rows[0]["TotalExento"]);
            request_compl_nomina_rece_dedu.TotalOtrasDeduccionesSpecified = true;

            request_compl_nomina_rece_dedu.Deduccion = listDeducciones.ToArray();
            request_compl_nomina.Deducciones = request_compl_nomina_rece_dedu;

            List<NominaOtroPago> requestCompleNomRecOtrosPagos = new List<NominaOtroPago>();

            // Other-payment rows are the incidences with Tipo 'O'. The key column keeps the alias
            // ClaveDeduccion from the query, and each amount is taxed plus exempt.
            strSQL = @"SELECT RH.Tipo AS ClaveAgrupadora, I.Id AS ClaveDeduccion, RH.Nombre_Incidencia AS Concepto, I.Importe AS ImporteGravado, I.Importe_Exento AS ImporteExento FROM tblIncidencias AS I INNER JOIN tblrhTipoIncidencias AS RH ON I.id = RH.Id_Incidencia WHERE Persona = '" + TextoSeguroSql(strPersona) + "' AND Periodo = " + EnteroSeguroSql(strPeriodo) + " AND I.Tipo = 'O';";
            tblOtrosPagos = _databaseHelper.GetRecordSet(strSQL, PSDataSources.ConexionAsistencia);
            if (tblOtrosPagos.Rows.Count > 0)
            {
                foreach (DataRow dataSetRow in tblOtrosPagos.Rows)
                {
                    NominaOtroPago generaOtroPago = new NominaOtroPago();
                    generaOtroPago.Clave = Convert.ToInt32(dataSetRow["ClaveDeduccion"]).ToString("000");
                    generaOtroPago.Concepto = dataSetRow["Concepto"].ToString();
                    generaOtroPago.Importe = Convert.ToDecimal(dataSetRow["ImporteGravado"]) + Convert.ToDecimal(dataSetRow["ImporteExento"]);
                    try
                    {
                        generaOtroPago.TipoOtroPago = Convert.ToInt32(dataSetRow["ClaveAgrupadora"]).ToString("000");
                    }
                    catch
                    {
                        return null;
                    }
                    generaOtroPago.CompensacionSaldosAFavor = null;
                    generaOtroPago.SubsidioAlEmpleo = null;
                    // Only a row whose grouping type formats as "002" gets a SubsidioAlEmpleo
                    // block. SubsidioCausado equals that row's own amount, so a row of 150 yields
                    // a subsidy of 150.
                    if (generaOtroPago.TipoOtroPago.Equals("002"))
                    {
                        NominaOtroPagoSubsidioAlEmpleo generaOtroPagoSubsidioAlEmpleo = new NominaOtroPagoSubsidioAlEmpleo();
                        generaOtroPagoSubsidioAlEmpleo.SubsidioCausado = (Convert.ToDecimal(dataSetRow["ImporteGravado"]) + Convert.ToDecimal(dataSetRow["ImporteExento"]));
                        generaOtroPago.SubsidioAlEmpleo = generaOtroPagoSubsidioAlEmpleo;
                    }
                    requestCompleNomRecOtrosPagos.Add(generaOtroPago);
                }
            }
            tblOtrosPagos.Clear();

            // An empty list still yields an empty array, so OtrosPagos is never left null from
            // here on.
            request_compl_nomina.OtrosPagos = requestCompleNomRecOtrosPagos.ToArray();

            List<NominaIncapacidad_v33> MisIncapacidades = new List<NominaIncapacidad_v33>();

            // Incapacity rows are the incidences with Tipo 'I'. The incapacity type is taken from
            // the catalog column RH.Tipo; the Adicional1 alias in the query is not read.
            strSQL = @"SELECT I.Dias AS DiasIncapacidad, I.Adicional1 AS TipoIncapacidad, (I.Importe + I.Importe_Exento) AS Importe, RH.Tipo FROM tblIncidencias AS I INNER JOIN tblrhTipoIncidencias AS RH ON I.id = RH.Id_Incidencia WHERE Persona = '" + TextoSeguroSql(strPersona) + "' AND Periodo = " + EnteroSeguroSql(strPeriodo) + " AND I.Tipo = 'I';";
            tblIncapacidades = _databaseHelper.GetRecordSet(strSQL, PSDataSources.ConexionAsistencia);


            foreach (DataRow mySqlDataRow in tblIncapacidades.Rows)
            {
                NominaIncapacidad_v33 tInfo = new NominaIncapacidad_v33();
                // The days value is unguarded, so a NULL day count throws. The type is padded to
                // two digits.
                tInfo.DiasIncapacidad = Convert.ToInt32(mySqlDataRow["DiasIncapacidad"]);
                try
                {
                    tInfo.TipoIncapacidad = Convert.ToInt32(mySqlDataRow["Tipo"]).ToString("00");
                }
                catch
                {
                    return null;
                }
                tInfo.ImporteMonetario = Convert.ToDecimal(mySqlDataRow["Importe"]);
                tInfo.ImporteMonetarioSpecified = true;
                MisIncapacidades.Add(tInfo);
            }

            // When incapacities exist, they are attached and one deduction with key and type "006"
            // is added for their total amount. Amounts of 400 and 600 add a deduction of 1000 to
            // the list, to the rebuilt array and to TotalOtrasDeducciones.
            if (MisIncapacidades.Count() > 0)
            {
                request_compl_nomina.Incapacidades = MisIncapacidades.ToArray();
                NominaDeduccionesDeduccion_v33 dedHeadIn = new NominaDeduccionesDeduccion_v33();
                dedHeadIn.Clave = "006";
                dedHeadIn.Concepto = "Descuento por Incapacidad";
                dedHeadIn.Importe = Convert.ToDecimal(MisIncapacidades.Sum(p => p.ImporteMonetario));
                try
                {
                    dedHeadIn.TipoDeduccion = "006";
                }
                catch
                {
                    return null;
                }
                listDeducciones.Add(dedHeadIn);
                request_compl_nomina_rece_dedu.Deduccion = listDeducciones.ToArray();
                request_compl_nomina_rece_dedu.TotalOtrasDeducciones += dedHeadIn.Importe;
            }

            request_compl_nomina.TotalDeducciones = listDeducciones.Sum(P => P.Importe);
            request_compl_nomina.TotalDeduccionesSpecified = true;
            request_compl_nomina.TotalOtrosPagos = requestCompleNomRecOtrosPagos.Sum(P => P.Importe);
            request_compl_nomina.TotalOtrosPagosSpecified = true;
            request_compl_nomina.TotalPercepciones = listPercepciones.Sum(P => P.ImporteGravado) + listPercepciones.Sum(P => P.ImporteExento);
            request_compl_nomina.TotalPercepcionesSpecified = true;
            // PeriodoNomina is the raw period string, not the normalized value used in the
            // queries.
            request_compl_nomina.PeriodoNomina = strPeriodo;

            var requestOfComplementoCFD = new LansaNix.Framework.CFDi.Business.Entity.Contract.Complemento();
            requestOfComplementoCFD.Complementos.Add(request_compl_nomina);
            request.Complemento = requestOfComplementoCFD;

            // For example, perceptions of 10000 plus other payments of 200 give a subtotal of
            // 10200. Deductions of 1300 then leave a TotalFacturar of 8900. Only the discount is
            // rounded to two decimals; the subtotal is not.
            decimal subtotal = request_compl_nomina.TotalPercepciones + request_compl_nomina.TotalOtrosPagos;
            var informacionDescuentos = new LansaNix.Framework.CFDi.Business.Entity.Contract.Descuento()
            {
                MotivoDescuento = "Deducciones",
                TotalDescuento = Math.Round(listDeducciones.Sum(P => P.Importe), 2)
            };

            request.SubTotal = subtotal;
            // This replaces the placeholder discount set near the top of the method.
            request.InformacionDeDescuento = informacionDescuentos;
            request.TotalFacturar = request.SubTotal - request.InformacionDeDescuento.TotalDescuento;


            List<ConceptoV33> conceptos = new List<ConceptoV33>();
            // The whole receipt is one concept with quantity 1. Its unit value is the subtotal
            // rounded to two decimals, its amount equals that value, and its discount repeats the
            // rounded deduction total.
            var concepto_header = new ConceptoV33();
            concepto_header.ClaveProdServ = "84111505";
            concepto_header.Cantidad = 1;
            concepto_header.ClaveDeUnidad = "ACT";
            concepto_header.Descripcion = "Pago de nómina";
            concepto_header.ValorUnitario = Math.Round((request_compl_nomina.TotalPercepciones + request_compl_nomina.TotalOtrosPagos), 2);
            concepto_header.Importe = concepto_header.ValorUnitario; // -> 1 * valor unitario
            concepto_header.Descuento = Math.Round(listDeducciones.Sum(P => P.Importe), 2);

            conceptos.Add(concepto_header);

            request.Conceptos = conceptos;

            // No tax block is attached; withheld taxes appear only inside the deductions.
            request.Impuestos = null;

            request.NotaDeVentas = new List<string>();
            request.NotaFactura = string.Empty;

            // The receipts folder from the first tblEmpresa row goes into the instance field
            // activeDir. This happens only on the success path, so a null return leaves the
            // previous value in place.
            strSQL = "SELECT RUTA_RECIBOS FROM tblEmpresa;";
            tDatosAdicRec2 = _databaseHelper.GetRecordSet(strSQL, PSDataSources.ConexionAsistencia);
            activeDir = tDatosAdicRec2.Rows[0]["RUTA_RECIBOS"].ToString();

            return request;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal. For example,
        /// O'Neil becomes O''Neil. A null input becomes an empty string, which matches no id.
        /// </summary>
        private static string TextoSeguroSql(string valor)
        {
            return (valor ?? String.Empty).Replace("'", "''");
        }

        /// <summary>
        /// Normalizes an integer for splicing into SQL. Because of NumberStyles.Integer, " 7 "
        /// gives "7" and "-3" gives "-3". Text such as "1.5" or "abc" gives the literal NULL, which
        /// makes comparisons match nothing.
        /// </summary>
        private static string EnteroSeguroSql(string valor)
        {
            long numero;
            return long.TryParse(valor, NumberStyles.Integer, CultureInfo.InvariantCulture, out numero) ? numero.ToString(CultureInfo.InvariantCulture) : "NULL";
        }
        #endregion
    }
}
