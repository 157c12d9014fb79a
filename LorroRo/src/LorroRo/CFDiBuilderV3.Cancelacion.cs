/*
 * Handles querying, cancelling and answering cancellation requests for stamped CFDi documents,
 * plus the ticket-key and pre-invoice steps. Each public method builds a Repository, reads the
 * company's e-invoicing credentials, certificate and key from the general parameters, and reads
 * the RFC from tblEmpresa with spaces, dashes and underscores stripped. It then calls the CFDi
 * engine. ConsultarEstatusComprobante turns the service XML, or a canned scenario XML, into a
 * "code:text" pair through procesarRespuestaConsultaEstatusComprobante. The cancellation methods
 * re-query status that way after a successful request and then update tblFacturaElectronica or
 * undo advance-payment applications. Failures are reported through the shared strErrorMessage
 * field, out messages and message boxes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Linq;
using System.Xml;
using LorroRo.Models;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using System.Windows.Forms;
using FenveRex;

namespace LorroRo
{
	/// <summary>
	/// ICFDiBuilderV3
	/// </summary>
	public partial class CFDiBuilderV3 : CFDiBuilder, ICFDiBuilderV3
	{
		/// <summary>
		/// Returns the numeric status code from the status table in
		/// procesarRespuestaConsultaEstatusComprobante, with its text in mensaje. A UUID prefixed
		/// with a number and a colon skips the service and uses one of the fixed test responses
		/// below. Service or exception failures return 6 with the error text.
		/// </summary>
		public int ConsultarEstatusComprobante(string strTimbreUUID, bool estatusDeCancelacion, out string mensaje)
		{
			XmlDocument objXMLDoc = new XmlDocument();
			CFDiBuilderResponse objCFDiResponse = new CFDiBuilderResponse();
			int intResultado = 0;
			mensaje = "";
			int escenarioDummy = 0;
			// The default "*" fails int.TryParse, so a UUID without a colon always goes to the
			// real service query.
			string strPrefijo = "*";
			// Example: "3:ABCD-..." gives prefix "3" and UUID "ABCD-...". Only the part between
			// the first and second colon is kept as the UUID. A non-numeric prefix such as
			// "x:ABCD" still queries the service, with "ABCD" as the UUID.
			if (strTimbreUUID.Contains(":"))
			{ // si el UUID viene con el prefijo que te indica el escenario a probar
				strPrefijo = strTimbreUUID.Split(':')[0];
				strTimbreUUID = strTimbreUUID.Split(':')[1];
			}
			// When parsing fails, TryParse sets escenarioDummy to 0, so the real path always hands
			// 0 to the response processor as its fallback code.
			bool pudoPrefijoNumerico = int.TryParse(strPrefijo, out escenarioDummy);
			// Clears the shared error field so a message from an earlier call cannot be read as
			// belonging to this one.
			strErrorMessage = "";
			string strUltimoError = "";
			if (!pudoPrefijoNumerico)
			{
				Repository r = new Repository(_connectionStringDSN, _connectionStringAsistencia);
				ParametrosGenerales requestParams = r.GetEmpresaParametrosGenerales();

				string Username = requestParams.FacturaElectronicaUsuario;
				string Password = requestParams.FacturaElectronicaPassword;
				// Example: an RFC stored as "ABC-010101 XY1" is sent as "ABC010101XY1".
				string RFC = r.ExecuteScalar<string>("SELECT RFC1_EMP FROM tblEmpresa WHERE COD_EMPRESA = '1'").Replace(" ", "").Replace("-", "").Replace("_", "");
				// These base64 decodes run before the try block. Malformed stored certificate or
				// key data therefore throws out of this method instead of returning 6.
				byte[] Certificado = Convert.FromBase64String(requestParams.FacturaElectronicaCertificado);
				byte[] Llave = Convert.FromBase64String(requestParams.FacturaElectronicaLlave);
				string LlavePassword = requestParams.FacturaElectronicaLlavePassword;

				var cfdi = new LansaNix.Framework.CFDi.Engine.CFDi();
				try
				{
					OperationResult operationResult = cfdi.ConsultarEstatusComprobante(Username, Password, RFC, strTimbreUUID, Certificado, Llave, LlavePassword);
					string mensajeError = "";
					// Only an ErrorResponse or an exception sets strUltimoError and leads to the
					// error branch that returns 6.
					if (operationResult is ErrorResponse)
						strUltimoError = ((ErrorResponse)operationResult).Mensaje;
					else
					{
						// Each result either adds its error text or loads its XML. With several
						// successful results, the last one loaded is the one processed.
						foreach (CFDiCanceladoResult cfdiResponse in ((CFDiCancelacionResponse)operationResult).Results)
						{
							if (!string.IsNullOrEmpty(cfdiResponse.MensajeError))
								mensajeError += cfdiResponse.MensajeError + Environment.NewLine;
							else
								objXMLDoc.LoadXml(cfdiResponse.XmlRespuesta);
						}
					}
					// Per-result errors only reach strErrorMessage. They do not switch the method
					// to the error branch, so processing continues with whatever XML was loaded.
					if (mensajeError != string.Empty)
						strErrorMessage = mensajeError;
				}
				catch (Exception ex)
				{
					strUltimoError = ex.Message;
					// Shows a blocking message box before returning 6, so this path needs an
					// interactive session.
					System.Windows.Forms.MessageBox.Show("MENSAJE: Error Response(Exception:" + ex.Message);
				}
			}
			else
			{
				// Scenarios 1 to 8 feed fixed XML shaped like a real status reply into the same
				// processing as the live path. A numeric prefix outside 0 to 8 loads nothing and
				// leaves the document empty.
				switch (escenarioDummy)
				{
					case 0: // [ESCENARIO NO CONSIDERADO] 
						objXMLDoc.LoadXml("<?xml version='1.0' encoding='UTF-8'?><servicioConsultaComprobante><consultaOk>true</consultaOk><codigo></codigo><codigoEstatus></codigoEstatus><estado>Escenario No Considerado</estado></servicioConsultaComprobante>");
						break;
					case 1: // [ESCENARIO 1] Comprobante Vigente (Cancelable sin aceptación) 
						objXMLDoc.LoadXml("<?xml version='1.0' encoding='UTF-8'?><servicioConsultaComprobante><consultaOk>true</consultaOk><codigo>0</codigo><codigoEstatus>S - Comprobante obtenido satisfactoriamente. | MODO_PRUEBA</codigoEstatus><esCancelable>Cancelable sin aceptación</esCancelable><estado>Vigente</estado></servicioConsultaComprobante>");
						break;
					case 2: // [ESCENARIO 2] Facturar(CANCELADO) 
						objXMLDoc.LoadXml("<?xml version='1.0' encoding='UTF-8'?><servicioConsultaComprobante><consultaOk>true</consultaOk><codigo>0</codigo><codigoEstatus>S - Comprobante obtenido satisfactoriamente. | MODO_PRUEBA</codigoEstatus><esCancelable>Cancelable sin aceptación</esCancelable><estado>Cancelado</estado><estatusCancelacion>Cancelado sin aceptación</estatusCancelacion></servicioConsultaComprobante>");
						break;
					case 3: // [ESCENARIO 3] Comprobante Vigente sin aceptacion (Corneta) 
						objXMLDoc.LoadXml("<?xml version='1.0' encoding='UTF-8'?><servicioConsultaComprobante><consultaOk>true</consultaOk><codigo>0</codigo><codigoEstatus>S - Comprobante obtenido satisfactoriamente. | MODO_PRUEBA</codigoEstatus><esCancelable>Cancelable con aceptación</esCancelable><estado>Vigente</estado><estatusCancelacion>En proceso</estatusCancelacion></servicioConsultaComprobante>");
						break;
					case 4: // [ESCENARIO 4] Facturar Cancelado sin aceptación (Cute) 
						objXMLDoc.LoadXml("<?xml version='1.0' encoding='UTF-8'?><servicioConsultaComprobante><consultaOk>true</consultaOk><codigo>0</codigo><codigoEstatus>S - Comprobante obtenido satisfactoriamente. | MODO_PRUEBA</codigoEstatus><esCancelable>Cancelable con aceptación</esCancelable><estado>Cancelado</estado><estatusCancelacion>Cancelado con aceptación</estatusCancelacion></servicioConsultaComprobante>");
						break;
					case 5: // [ESCENARIO 5] Comprobante Cancelado (Sin aceptación, plazo vencido) 
						objXMLDoc.LoadXml("<?xml version='1.0' encoding='UTF-8'?><servicioConsultaComprobante><consultaOk>true</consultaOk><codigo>0</codigo><codigoEstatus>S - Comprobante obtenido satisfactoriamente. | MODO_PRUEBA</codigoEstatus><esCancelable>Cancelable con aceptación</esCancelable><estado>Cancelado</estado><estatusCancelacion>Plazo vencido</estatusCancelacion></servicioConsultaComprobante>");
						break;
					case 6: // [ESCENARIO 6] 602:Comprobante no encontrado 
						objXMLDoc.LoadXml("<?xml version='1.0' encoding='UTF-8'?><servicioConsultaComprobante><consultaOk>true</consultaOk><codigo>1</codigo><codigoEstatus>N - 602: Comprobante no encontrado. | MODO_PRUEBA</codigoEstatus><estado>No Encontrado</estado></servicioConsultaComprobante>");
						break;
					case 7: // [ESCENARIO 7] No Cancelable (No Cancelable Doctos. Relacionados) 
						objXMLDoc.LoadXml("<?xml version='1.0' encoding='UTF-8'?><servicioConsultaComprobante><consultaOk>true</consultaOk><codigo></codigo><codigoEstatus></codigoEstatus><estado>No Cancelable Doctos. Relacionados</estado></servicioConsultaComprobante>");
						break;
					case 8: // [ESCENARIO 8] Rechazo 
						objXMLDoc.LoadXml("<?xml version='1.0' encoding='UTF-8'?><servicioConsultaComprobante><consultaOk>true</consultaOk><codigo></codigo><codigoEstatus>El Receptor rechazó la cancelación de CFDi</codigoEstatus><estado>Vigente</estado></servicioConsultaComprobante>");
						break;
				}
			}


			if (strUltimoError == "")
			{
				strRespuestaXML = objXMLDoc.InnerXml;
				// Example: prefix 3 loads estado "Vigente" with "Cancelable con aceptación". With
				// estatusDeCancelacion false, the processor returns "3:Cancelable con aceptación".
				strRespuestaXML = procesarRespuestaConsultaEstatusComprobante(strRespuestaXML, estatusDeCancelacion, escenarioDummy);
				
				// Only the text between the first and second colon becomes mensaje. Any text after
				// a further colon is dropped.
				intResultado = Convert.ToInt32((strRespuestaXML).Split(':')[0]);
				mensaje = strRespuestaXML.Split(':')[1];	
			}
			else
			{
				intResultado = 6;
				mensaje = strUltimoError;
			}
			return intResultado;
		}

		/// <summary>
		/// Metodo para consultar las refacturaciones que puede hacer uan factura cancelada con aceptacion y ue UUID anterior
		/// </summary>
		/// <param name="timbreUUID">Folio fiscal actual</param>
		/// <returns>Regresa un nodo indicando si se puede refacturar con este UUID y los UUID que se pueden refacturar</returns>
		public OperationResult ConsultaReactivacionUUID(string timbreUUID)
		{
			XmlDocument objXMLDoc = new XmlDocument();
			CFDiBuilderResponse objCFDiResponse = new CFDiBuilderResponse();
			Repository r = new Repository(_connectionStringDSN, _connectionStringAsistencia);
			ParametrosGenerales requestParams = r.GetEmpresaParametrosGenerales();

			string Username = requestParams.FacturaElectronicaUsuario;
			string Password = requestParams.FacturaElectronicaPassword;
			string RFC = r.ExecuteScalar<string>("SELECT RFC1_EMP FROM tblEmpresa WHERE COD_EMPRESA = '1'").Replace(" ", "").Replace("-", "").Replace("_", "");
			byte[] Certificado = Convert.FromBase64String(requestParams.FacturaElectronicaCertificado);
			byte[] Llave = Convert.FromBase64String(requestParams.FacturaElectronicaLlave);
			string LlavePassword = requestParams.FacturaElectronicaLlavePassword;

			var cfdi = new LansaNix.Framework.CFDi.Engine.CFDi();

			// Returns the engine's result as-is, without error handling. Exceptions from parameter
			// decoding or the engine call reach the caller.
			OperationResult operationResult = cfdi.ConsultaReactivacionUUID(Username, Password, RFC, timbreUUID, Certificado, Llave, LlavePassword);

			return operationResult;

		}

		/// <summary>
		/// Permite Cancelar una factura especificando el estatus de la misma
		/// </summary>
		/// <returns>Regresa el estatus de la factura:      
		/// Cancelable sin aceptación
		/// Cancelable con aceptación
		/// Cancelado sin aceptación
		/// Cancelado con aceptación
		/// No cancelable
		/// No cancelable Doctos. Relacionados
		/// </returns>
		public int CancelaFacturaConAceptacion(String strFacturaFolio, string strTipoDocto, out string mensaje)
		{
			// Result stays 0 unless a status query runs or the service gate below fails. A
			// returned 0 can therefore mean "no UUID" or "cancellation rejected".
			Int32 intResultado = 0;
			mensaje = "";
			Repository r = new Repository(_connectionStringDSN, _connectionStringAsistencia);
			bool bCanceladaCorrecto = false;
			ParametrosGenerales requestParams = r.GetEmpresaParametrosGenerales();
			string strRFC = "";
			string Username = "";
			string strPwd = "";
			string strUUID = "";
			string strRFCConGuiones = "";
			string ReturnValue = "";

			Username = requestParams.FacturaElectronicaUsuario;
			strPwd = requestParams.FacturaElectronicaPassword;
			// Looks up the stamp UUID for this folio and document type. An empty result means the
			// document was never stamped.
			strUUID = r.ObtenerUUIDFactura(strFacturaFolio, strTipoDocto);
			strRFC = r.ExecuteScalar<string>("SELECT RFC1_EMP FROM tblEmpresa WHERE COD_EMPRESA = '1'");
			strRFCConGuiones = strRFC.Replace(" ", "").Replace("-", "").Replace("_", "");

			// With no UUID there is nothing to cancel at the service. The method returns 0 without
			// calling it and without touching any table.
			if (string.IsNullOrEmpty(strUUID))
			{
				bCanceladaCorrecto = true;
			}
			else
			{
				//***********************************
				//*	Llamada al web service
				//**********************************	
				var cfdi = new LansaNix.Framework.CFDi.Engine.CFDi();
				byte[] Llave = Convert.FromBase64String(requestParams.FacturaElectronicaLlave);
				string LlavePassword = requestParams.FacturaElectronicaLlavePassword;
				byte[] Certificado = Convert.FromBase64String(requestParams.FacturaElectronicaCertificado);

				OperationResult operationResult = null;
				try
				{
					operationResult = cfdi.CancelarFactura(Username, strPwd, strRFCConGuiones, strUUID, strFacturaFolio, LlavePassword, Llave, Certificado);
				}
				catch (System.Exception e)
				{
					// Any exception from the engine call, whatever its cause, is reported as code
					// 9999 with a no-Internet message, both in strErrorMessage and in mensaje.
					ReturnValue = "9999 No hay conexión a Internet.";
					this.strErrorMessage = ReturnValue;
					mensaje = ReturnValue;
					return 9999;
				}
				int codigoError = 0;
				string mensajeError = string.Empty;
				string xmlRespuesta = string.Empty;
				if (operationResult is ErrorResponse)
					mensajeError = ((ErrorResponse)operationResult).Mensaje;
				else
				{
					// codigoError keeps the value of the last result. xmlRespuesta keeps the last
					// non-empty reply. Error messages from all results are concatenated.
					foreach (CFDiCanceladoResult cfdiResponse in ((CFDiCancelacionResponse)operationResult).Results)
					{
						codigoError = cfdiResponse.CodigoError;
						if (!string.IsNullOrEmpty(cfdiResponse.XmlRespuesta))
							xmlRespuesta = cfdiResponse.XmlRespuesta;

						if (!string.IsNullOrEmpty(cfdiResponse.MensajeError))
							mensajeError += cfdiResponse.MensajeError + Environment.NewLine;
					}
				}
				// Cancellation counts as successful only when no result, and no ErrorResponse,
				// carried error text.
				if (mensajeError == string.Empty)
					bCanceladaCorrecto = true;
				else
					ReturnValue = mensajeError;
				//***********************************


				if (codigoError != -1 && xmlRespuesta != "")
				{
					string strMsjNotificacion = "El documento no pudo ser Cancelado.";
					if (strTipoDocto == "01")
						strMsjNotificacion = "La Factura no pudo ser Cancelada.";

					// On a rejected cancellation the user sees the collected errors and
					// intResultado stays 0, so neither table update below applies.
					if (!bCanceladaCorrecto)
						MessageBox.Show("Error al Cancelar. " + strMsjNotificacion + "\r\n" + ReturnValue, "LansaNix FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					else
					{
						// Re-queries the stamp to learn the outcome. A cancellation still awaiting
						// the receiver comes back as 3.
						intResultado = ConsultarEstatusComprobante(strUUID, false, out mensaje);
					}
					// Status 3 sets ESTATUS_FE to 5 for this folio. Single quotes in the folio are
					// doubled so the literal stays well formed.
					if (intResultado.Equals(3))
					{
						string comando = "UPDATE tblFacturaElectronica SET ESTATUS_FE = 5 WHERE FOLIO_INTERNO = '" + strFacturaFolio.Replace("'", "''") + "'";
						_databaseHelper.ExecuteNonQuery(comando, PSDataSources.ConexionGlobal);
					}
					// Cancelled outcomes (2 or 4) on document type "01" undo advance-payment
					// applications linked to this invoice.
					if ((intResultado.Equals(2) || intResultado.Equals(4))
					    && strTipoDocto.Equals("01"))
						DesaplicarAnticipo_CFDiRelacionados(strFacturaFolio, strTipoDocto);
				}
				else
				{
					// Also reached when the service returned an error code of -1 or no reply XML.
					intResultado = 6;
					mensaje = "No se encontró el comprobante o el servicio del SAT no está disponible. Por favor, intenta más tarde.";
				}
			}

			return intResultado;
		}


		/// <summary>
		/// Permite mandar a cancelar una factura directamente, en espera de su confirmacion por el SAT
		/// </summary>
		/// <returns>Regresa el estatus de la factura:      
		/// Indeterminado
		/// Cancelable sin aceptación
		/// Cancelable con aceptación
		/// Cancelado sin aceptación
		/// Cancelado con aceptación
		/// No cancelable
		/// No cancelable Doctos. Relacionados
		/// </returns>
		public int CancelaFacturaConAceptacion(String strFacturaFolio, string strTipoDocto, out string mensaje,
			string MotivoCancelCfdi, string DescripMotivoCanCfdi, string UuidMotivCanCfdi)
		{

			// Same flow as the overload above, but it sends the cancellation reason, its
			// description and the substituting UUID. It has no error-code or reply-XML gate.
			Int32 intResultado = 0;
			mensaje = "";
			Repository r = new Repository(_connectionStringDSN, _connectionStringAsistencia);
			bool bCanceladaCorrecto = false;
			ParametrosGenerales requestParams = r.GetEmpresaParametrosGenerales();
			string strRFC = "";
			string Username = "";
			string strPwd = "";
			string strUUID = "";
			string strRFCConGuiones = "";
			string ReturnValue = "";

			Username = requestParams.FacturaElectronicaUsuario;
			strPwd = requestParams.FacturaElectronicaPassword;
			strUUID = r.ObtenerUUIDFactura(strFacturaFolio, strTipoDocto);
			strRFC = r.ExecuteScalar<string>("SELECT RFC1_EMP FROM tblEmpresa WHERE COD_EMPRESA = '1'");
			strRFCConGuiones = strRFC.Replace(" ", "").Replace("-", "").Replace("_", "");

			if (string.IsNullOrEmpty(strUUID))
			{
				bCanceladaCorrecto = true;
			}
			else
			{
				//***********************************
				//*	Llamada al web service
				//**********************************	
				var cfdi = new LansaNix.Framework.CFDi.Engine.CFDi();
				byte[] Llave = Convert.FromBase64String(requestParams.FacturaElectronicaLlave);
				string LlavePassword = requestParams.FacturaElectronicaLlavePassword;
				byte[] Certificado = Convert.FromBase64String(requestParams.FacturaElectronicaCertificado);

				OperationResult operationResult = null;
				try
				{
					// The three reason arguments are passed through to the engine unchanged.
					operationResult = cfdi.CancelarFactura(Username, strPwd, strRFCConGuiones, strUUID, strFacturaFolio, LlavePassword, Llave, Certificado, MotivoCancelCfdi, DescripMotivoCanCfdi, UuidMotivCanCfdi);
				}
				catch (System.Exception e)
				{
					ReturnValue = "9999 No hay conexión a Internet.";
					this.strErrorMessage = ReturnValue;
					mensaje = ReturnValue;
					return 9999;
				}
				string mensajeError = string.Empty;
				if (operationResult is ErrorResponse)
					mensajeError = ((ErrorResponse)operationResult).Mensaje;
				else
				{
					foreach (CFDiCanceladoResult cfdiResponse in ((CFDiCancelacionResponse)operationResult).Results)
					{
						if (!string.IsNullOrEmpty(cfdiResponse.MensajeError))
							mensajeError += cfdiResponse.MensajeError + Environment.NewLine;
					}
				}
				if (mensajeError == string.Empty)
					bCanceladaCorrecto = true;
				else
					ReturnValue = mensajeError;
				//***********************************

				string strMsjNotificacion = "El documento no pudo ser Cancelado.";
				if (strTipoDocto == "01")
					strMsjNotificacion = "La Factura no pudo ser Cancelada.";

				// On failure the user sees the collected errors and intResultado stays 0.
				if (!bCanceladaCorrecto)
					MessageBox.Show("Error al Cancelar. " + strMsjNotificacion + "\r\n" + ReturnValue, "LansaNix FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				else
				{
					intResultado = ConsultarEstatusComprobante(strUUID, false, out mensaje);
				}
			}


			// These updates run after the whole if/else. With no UUID or a rejected cancellation,
			// intResultado is still 0 and neither applies.
			if (intResultado.Equals(3))
			{
				string sqlComando = "UPDATE tblFacturaElectronica SET ESTATUS_FE = 5 WHERE FOLIO_INTERNO = '" + strFacturaFolio.Replace("'", "''") + "'";
				_databaseHelper.ExecuteNonQuery(sqlComando, PSDataSources.ConexionGlobal);
			}

			if ((intResultado.Equals(2) || intResultado.Equals(4))
				&& strTipoDocto.Equals("01"))
				DesaplicarAnticipo_CFDiRelacionados(strFacturaFolio, strTipoDocto);


			return intResultado;
		}

		/// <summary>
		/// Cancels a UUID directly, with no folio lookup or follow-up status query. It returns true
		/// only when the service reports no error text, and mensaje carries any errors.
		/// </summary>
		public bool CancelarCFDiEgresoReactivacion(string strUUID, out string mensaje)
		{
			Repository r = new Repository(_connectionStringDSN, _connectionStringAsistencia);
			bool bCanceladaCorrecto = false;
			ParametrosGenerales requestParams = r.GetEmpresaParametrosGenerales();
			string strRFC = "";
			string Username = "";
			string strPwd = "";
			string strRFCConGuiones = "";
			string ReturnValue = "";
			mensaje = "";

			Username = requestParams.FacturaElectronicaUsuario;
			strPwd = requestParams.FacturaElectronicaPassword;

			//***********************************
			//*	Llamada al web service
			//**********************************	
			var cfdi = new LansaNix.Framework.CFDi.Engine.CFDi();
			byte[] Llave = Convert.FromBase64String(requestParams.FacturaElectronicaLlave);
			string LlavePassword = requestParams.FacturaElectronicaLlavePassword;
			byte[] Certificado = Convert.FromBase64String(requestParams.FacturaElectronicaCertificado);

			OperationResult operationResult = null;
			try
			{
				// The RFC query sits inside the try. A database failure here is reported with the
				// same 9999 no-Internet message as a service failure.
				strRFC = r.ExecuteScalar<string>("SELECT RFC1_EMP FROM tblEmpresa WHERE COD_EMPRESA = '1'");
				strRFCConGuiones = strRFC.Replace(" ", "").Replace("-", "").Replace("_", "");
				// Sends an empty folio, reason "03", a fixed description and no substituting UUID.
				operationResult = cfdi.CancelarFactura(Username, strPwd, strRFCConGuiones, strUUID, "", LlavePassword, Llave, Certificado, "03", "No se llevó a cabo la operación", "");
				string mensajeError = string.Empty;
				if (operationResult is ErrorResponse)
					mensajeError = ((ErrorResponse)operationResult).Mensaje;
				else
				{
					foreach (CFDiCanceladoResult cfdiResponse in ((CFDiCancelacionResponse)operationResult).Results)
					{
						if (!string.IsNullOrEmpty(cfdiResponse.MensajeError))
							mensajeError += cfdiResponse.MensajeError + Environment.NewLine;
					}
				}
				if (mensajeError == string.Empty)
					bCanceladaCorrecto = true;
				else
					ReturnValue = mensajeError;

				// Empty on success. Otherwise it holds the concatenated result errors.
				mensaje = ReturnValue;
			}
			catch (System.Exception e)
			{
				ReturnValue = "9999 No hay conexión a Internet.";
				mensaje = ReturnValue;
				// Returns false with the no-Internet text for any exception in the block,
				// including RFC lookup or XML errors.
				return false;
			}
			//***********************************

			return bCanceladaCorrecto;
		}

		/// <summary>
		/// Reverses advance payments applied to a cancelled invoice. For each qualifying related
		/// folio, it restores the advance's balance and the balances of the payment document and
		/// sale that consumed it.
		/// </summary>
		private void DesaplicarAnticipo_CFDiRelacionados(String strFacturaFolio, string strTipoDocto)
		{
			int intRet = 0;
			String strSQLTmp = string.Empty;

			// Only invoices (type "01") have advance applications to undo. Both callers already
			// check this too.
			if (!strTipoDocto.Equals("01"))
				return;

			Repository r = new Repository(_connectionStringDSN, _connectionStringAsistencia);
			// Each returned row supplies the related folio in FOLIO_INTERNO and the applied amount
			// in IMP_DOC.
			DataTable dtFoliosRelacionados = ObtenerFoliosRelacionadosAnticipos(strFacturaFolio, false);
			foreach (DataRow dr in dtFoliosRelacionados.Rows)
			{
				string strFolioInternoCFDIRel = dr["FOLIO_INTERNO"].ToString();
				string strImporteDocRel = dr["IMP_DOC"].ToString();
				bool bEsFolioPagoAnticipoConNC = RevisarSiEsFolioAnticipo(strFolioInternoCFDIRel);

				//Revisar si esta facturda factura por documento anticipo, entocnes deshacer aplicacion de anticipo
				strSQLTmp = "SELECT FOLIO_NV FROM tblNotasPorFactura WHERE FOLIO_FACT='" + strFacturaFolio.Replace("'", "''") + "'";
				// The query depends only on the invoice folio, so every row gets the same
				// FOLIO_NV. Null means the invoice has no linked note, and every row is skipped.
				string strFolioPago = r.ExecuteScalar<string>(strSQLTmp);
				if (bEsFolioPagoAnticipoConNC && strFolioPago != null)
				{
					//Mover antiicpo a saldos pendientes
					strSQLTmp = "UPDATE tblEncCargosAbonos SET COD_STS=3, SAL_DOC=SAL_DOC+" + strImporteDocRel +
								" WHERE FOL_DOC = '" + strFolioInternoCFDIRel + "'";
					// Adds the applied amount back to the advance's balance and sets COD_STS to 3.
					// Example: IMP_DOC 1160.00 raises that SAL_DOC by 1160.00.
					intRet = r.ExecuteNonQery(strSQLTmp, PSDataSources.ConexionGlobal);

					//Eliminar aplicacion de anticipo
					strSQLTmp = "DELETE FROM tblRenCargosAbonos WHERE FOL_DOC = '" + strFolioInternoCFDIRel + "'";
					// Removes the detail rows that recorded the advance's application.
					intRet = r.ExecuteNonQery(strSQLTmp, PSDataSources.ConexionGlobal);

					//Actualizar cargo aplicado el anircipo
					strSQLTmp = "UPDATE tblEncCargosAbonos SET SAL_DOC=SAL_DOC+" + strImporteDocRel +
								" WHERE FOL_DOC='" + strFolioPago + "' AND CON_GRL='CCLI'";
					// Adds the same amount back to the payment folio's charge header and detail
					// rows, limited to CON_GRL 'CCLI'.
					intRet = r.ExecuteNonQery(strSQLTmp, PSDataSources.ConexionGlobal);
					strSQLTmp = "UPDATE tblRenCargosAbonos SET SAL_DOC=SAL_DOC+" + strImporteDocRel +
								" WHERE FOL_DOC='" + strFolioPago + "' AND CON_GRL='CCLI'";
					intRet = r.ExecuteNonQery(strSQLTmp, PSDataSources.ConexionGlobal);

					//Actualizar venta aplicado el anircipo
					strSQLTmp = "UPDATE tblGralVentas SET TOT_PAG=0, SAL_DOC=" +
								strImporteDocRel + ",IMPORTE_CRED=" + strImporteDocRel + " WHERE REF_DOC= '" +
								strFolioPago + "'";
					// Resets the sale to unpaid. TOT_PAG becomes 0, and both SAL_DOC and
					// IMPORTE_CRED are set to the amount, replacing rather than adding to them.
					intRet = r.ExecuteNonQery(strSQLTmp, PSDataSources.ConexionGlobal);
				}
			}
		}

		/// <summary>
		/// Returns the UUIDs of cancellation requests awaiting this company's answer as one
		/// comma-separated string. It returns empty when there are none, or on error with the text
		/// in strErrorMessage.
		/// </summary>
		public string ConsultarPeticionesPendientes()
		{
			string sResult = string.Empty;
			Repository r = new Repository(_connectionStringDSN, _connectionStringAsistencia);
			ParametrosGenerales requestParams = r.GetEmpresaParametrosGenerales();
			string strRFC = "";
			string Username = "";
			string strPwd = "";
			string strRFCConGuiones = "";
			string ReturnValue = "";

			Username = requestParams.FacturaElectronicaUsuario;
			strPwd = requestParams.FacturaElectronicaPassword;
			strRFC = r.ExecuteScalar<string>("SELECT RFC1_EMP FROM tblEmpresa WHERE COD_EMPRESA = '1'");
			strRFCConGuiones = strRFC.Replace(" ", "").Replace("-", "").Replace("_", "");

			var cfdi = new LansaNix.Framework.CFDi.Engine.CFDi();
			byte[] Llave = Convert.FromBase64String(requestParams.FacturaElectronicaLlave);
			string LlavePassword = requestParams.FacturaElectronicaLlavePassword;

			// Only the user, password and RFC are sent to the service.
			OperationResult operationResult = cfdi.ConsultarPeticionesPendientes(Username, strPwd, strRFCConGuiones);
			string mensajeError = string.Empty;
			if (operationResult is ErrorResponse)
				mensajeError = ((ErrorResponse)operationResult).Mensaje;
			else
			{
				foreach (CFDiCanceladoResult cfdiResponse in ((CFDiCancelacionResponse)operationResult).Results)
				{
					if (!string.IsNullOrEmpty(cfdiResponse.MensajeError))
						mensajeError += cfdiResponse.MensajeError + Environment.NewLine;
				}
			}
			// Only the first result's XML is used.
			if (mensajeError == string.Empty)
				sResult = ((CFDiCancelacionResponse)operationResult).Results[0].XmlRespuesta;
			else
			{
				ReturnValue = mensajeError;
				strErrorMessage = ReturnValue;
				return string.Empty;
			}

			XmlDocument objXMLDoc = new XmlDocument();
			objXMLDoc.LoadXml(sResult);
			sResult = string.Empty;
			// Example: two uuid nodes "A" and "B" produce "A,B". With no uuid node the result
			// stays empty.
			if (objXMLDoc.SelectSingleNode("//servicioPeticionesPendientes/uuids") != null
				&& objXMLDoc.SelectSingleNode("//servicioPeticionesPendientes/uuids/uuid") != null)
			{
				XmlNodeList curXMLNode = objXMLDoc.SelectNodes("//servicioPeticionesPendientes/uuids/uuid");
				foreach (XmlNode node in curXMLNode)
				{
					sResult += node.InnerText + ",";
				}
				// Drops the comma left after the last UUID.
				if (sResult.EndsWith(","))
					sResult = sResult.Substring(0, sResult.Length - 1);
			}
			return sResult;
		}

		/// <summary>
		/// Accepts or rejects pending cancellation requests. It returns the service's result code,
		/// followed by ":" and the status text when the code is not "0", or empty on error.
		/// </summary>
		public string ResponderSolicitudCancelacion(string uuidsConRespuestas)
		{

			string sResult = string.Empty;
			Repository r = new Repository(_connectionStringDSN, _connectionStringAsistencia);
			ParametrosGenerales requestParams = r.GetEmpresaParametrosGenerales();
			string strRFC = "";
			string Username = "";
			string strPwd = "";
			string strRFCConGuiones = "";
			string ReturnValue = "";

			Username = requestParams.FacturaElectronicaUsuario;
			strPwd = requestParams.FacturaElectronicaPassword;
			strRFC = r.ExecuteScalar<string>("SELECT RFC1_EMP FROM tblEmpresa WHERE COD_EMPRESA = '1'");
			strRFCConGuiones = strRFC.Replace(" ", "").Replace("-", "").Replace("_", "");

			var cfdi = new LansaNix.Framework.CFDi.Engine.CFDi();
			byte[] Certificado = Convert.FromBase64String(requestParams.FacturaElectronicaCertificado);
			byte[] Llave = Convert.FromBase64String(requestParams.FacturaElectronicaLlave);
			string LlavePassword = requestParams.FacturaElectronicaLlavePassword;

			List<Guid> lstUUIDs = new List<Guid>();
			List<string> lstRespuestas = new List<string>();
			// Input is "uuid:answer" pairs separated by commas. Example: "x:A,y:R" gives UUIDs [x,
			// y] and answers ["Aceptado", "Rechazado"]. Any answer other than "A" counts as a
			// rejection.
			foreach (string search in uuidsConRespuestas.Split(','))
			{
				string[] arrRespUUID = search.Split(':');
				// A pair without a colon throws IndexOutOfRangeException. A text that is not a
				// GUID throws FormatException. Either way, nothing is sent.
				lstUUIDs.Add(new Guid(arrRespUUID[0]));
				lstRespuestas.Add(arrRespUUID[1].Equals("A") ? "Aceptado" : "Rechazado");
			}

			// The two lists are parallel, matched by position.
			OperationResult operationResult = cfdi.ResponderSolicitudCancelacion(Username, strPwd
				, strRFCConGuiones, lstUUIDs, lstRespuestas, Certificado, Llave, LlavePassword);
			string mensajeError = string.Empty;
			if (operationResult is ErrorResponse)
				mensajeError = ((ErrorResponse)operationResult).Mensaje;
			else
			{
				foreach (CFDiCanceladoResult cfdiResponse in ((CFDiCancelacionResponse)operationResult).Results)
				{
					if (!string.IsNullOrEmpty(cfdiResponse.MensajeError))
						mensajeError += cfdiResponse.MensajeError + Environment.NewLine;
				}
			}
			if (mensajeError == string.Empty)
				sResult = ((CFDiCancelacionResponse)operationResult).Results[0].XmlRespuesta;
			else
			{
				ReturnValue = mensajeError;
				strErrorMessage = ReturnValue;
				return string.Empty;
			}

			XmlDocument objXMLDoc = new XmlDocument();
			objXMLDoc.LoadXml(sResult);
			sResult = string.Empty;
			// A missing codigo node leaves the result empty.
			if (objXMLDoc.SelectSingleNode("//servicioAceptacionRechazo/codigo") != null)
			{
				sResult = objXMLDoc.SelectSingleNode("//servicioAceptacionRechazo/codigo").InnerText;
				// Example: code "0" is returned alone. Code "1" with status "N - ..." returns "1:N
				// - ...".
				if (!sResult.Equals("0"))
				{
					if (objXMLDoc.SelectSingleNode("//servicioAceptacionRechazo/codigoEstatus") != null)
						sResult += ":" + objXMLDoc.SelectSingleNode("//servicioAceptacionRechazo/codigoEstatus").InnerText;
				}
			}

			return sResult;
		}

		#region Metodos y funciones auxiliares
		/// <summary>
		/// Maps a status reply to one of the codes in the table below and returns "code:text". The
		/// text is the cancellation status or the cancellability, chosen by estatusDeCancelacion
		/// for codes 1 to 5, and fixed or reply text for the others.
		/// </summary>
		private string procesarRespuestaConsultaEstatusComprobante(string xmlRespuesta, bool estatusDeCancelacion, int escenarioDummy)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xmlRespuesta);
			string retValue = string.Empty;
			int nuevoEstatus = 0;

			//Estatus del Estado del CFDI/Estatus Cancelación:
			//1 Comprobante Vigente (Cancelable sin aceptación)
			//2 Comprobante Cancelado (Cancelado sin aceptación)
			//3 Comprobante Vigente (Cancelable con aceptación - Cancelación en proceso)
			//4 Comprobante Cancelado (Cancelado con aceptación)
			//5 Comprobante Cancelado (Cancelado sin aceptación - Plazo vencido)"
			//6 Comprobante no encontrado
			//7 No Cancelable - Doctos. Relacionados
			//8 Rechazo

			string consultaOk = xmlRespuesta.Length > 0 ? doc.SelectSingleNode("//consultaOk").InnerText : "";
			// Here codigoEstatus holds the uppercased codigo element and codigo holds the
			// codigoEstatus element. The checks below compare against codigo, the status text. A
			// missing consultaOk, codigo, codigoEstatus or estado node throws, because
			// SelectSingleNode returns null.
			string codigoEstatus = xmlRespuesta.Length > 0 ? doc.SelectSingleNode("//codigo").InnerText.ToUpper() : "";
			string codigo = xmlRespuesta.Length > 0 ? doc.SelectSingleNode("//codigoEstatus").InnerText : "";
			string esCancelable = "";
			try
			{
				// esCancelable and estatusCancelacion are optional. A missing node throws inside
				// these try blocks and leaves the value empty.
				esCancelable = xmlRespuesta.Length > 0 ? doc.SelectSingleNode("//esCancelable").InnerText : "";
			}
			catch (System.Exception e)
			{
				;
			}
			string estado = xmlRespuesta.Length > 0 ? doc.SelectSingleNode("//estado").InnerText : "";
			string estatusCancelacion = "";
			try
			{
				estatusCancelacion = xmlRespuesta.Length > 0 ? doc.SelectSingleNode("//estatusCancelacion").InnerText : "";
			}
			catch (System.Exception e)
			{
				;
			}

			if (consultaOk.Equals("true"))
			{
				// The checks run in order and later matches override earlier ones. A rejection
				// text in codigoEstatus gives 8 even when esCancelable was also recognised.
				if (estado.Equals("Vigente"))
				{
					if (esCancelable.Equals("Cancelable sin aceptación"))
						nuevoEstatus = 1;
					if (esCancelable.Equals("Cancelable con aceptación"))
						nuevoEstatus = 3;

					if (esCancelable.Equals("No cancelable"))
						nuevoEstatus = 7;
					if (codigo.Equals("No Cancelable Doctos. Relacionados"))
						nuevoEstatus = 7;

					// Example, scenario 8: estado "Vigente", no esCancelable, and codigoEstatus
					// "El Receptor rechazó la cancelación de CFDi" give 8 with that text.
					if (codigo.Equals("El Receptor rechazó la cancelación de CFDi"))
						nuevoEstatus = 8;
				}
				if (estado.Equals("Cancelado"))
				{
					if (estatusCancelacion.Equals("Cancelado sin aceptación"))
						nuevoEstatus = 2;
					if (estatusCancelacion.Equals("Cancelado con aceptación"))
						nuevoEstatus = 4;

					if (estatusCancelacion.Equals("Plazo vencido"))
						nuevoEstatus = 5;
				}
				// Matching "No Encontrado" gives 6. Any other estado, such as scenario 0's
				// "Escenario No Considerado", leaves 0 and produces the error message.
				if (estado.Equals("No Encontrado"))
				{
					nuevoEstatus = 6;
				}
			}
			else
				nuevoEstatus = escenarioDummy;

			// When consultaOk is not "true", nuevoEstatus takes the scenario number passed in. On
			// the live path that number is always 0, which gives the error text. Each of the eight
			// canned replies sets consultaOk to true.
			switch (nuevoEstatus)
			{
				case 1:
				case 2:
				case 3:
				case 4:
				case 5:
					// For codes 1 to 5, callers passing false get the cancellability text and
					// callers passing true get the cancellation status. That status may be empty
					// when the reply lacks it.
					if (estatusDeCancelacion)
						retValue = estatusCancelacion;
					else
						retValue = esCancelable;
					break;
				case 0:
					retValue = "Ocurrió un error al interpretar la respuesta del SAT." +
							   Environment.NewLine + "Inténtelo más tarde.";
					break;
				case 6:
					retValue = estado;
					break;
				case 7:
					retValue = "No Cancelable Doctos. Relacionados";
					break;
				case 8:
					retValue = codigo;
					break;
			}
			// The caller splits this on ':', so the code must stay first.
			return nuevoEstatus + ":" + retValue;
		}

		#endregion

		#region Metodos
		/// <summary>
		/// Metodo que convierte un documento (factura, nota venta, etc.) en una Clave unica en el ERP AXWEB
		/// para posteriormente convertir ese mismo documento en CFDi
		/// </summary>
		/// <param name="folioTicket">Folio del Transaccion (factura, nota venta, etc) al que queremos convertir en CFDi</param>
		/// <returns></returns>
		public string GenerarTicketsClave(string folioTicket)
		{
			// Returns a per-sale key stored encrypted in FACTWEB_CVE. It creates and saves a key
			// on the first call and decrypts the saved one afterwards, so repeated calls for one
			// ticket return the same key.
			FenveRex.Crypto.Utils utilesC = new FenveRex.Crypto.Utils();
			var sSQL = "SELECT FACTWEB_CVE FROM tblGralVentas WHERE REF_DOC = '" + folioTicket.Replace("'", "''") + "'";
			string factWebCve = Repository.ExecuteScalar<string>(sSQL);
			string sClave = string.Empty;
			if (string.IsNullOrEmpty(factWebCve))
			{
				// A GUID without dashes is 32 hexadecimal characters. The first 15 become the key.
				sClave = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 15);
				byte[] arEnc = utilesC.Encrypt(sClave);
				factWebCve = Convert.ToBase64String(arEnc, 0, arEnc.Length);
				// The stored value is the base64 of the encrypted key, not the key itself.
				sSQL = "UPDATE tblGralVentas SET FACTWEB_CVE = '" + factWebCve + "' WHERE REF_DOC = '" + folioTicket.Replace("'", "''") + "';";
				Repository.ExecuteNonQery(sSQL, PSDataSources.ConexionGlobal);
			}
			else
			{
				// Reverses the storage step: base64 decode, decrypt, then read as UTF-8.
				byte[] arDec = Convert.FromBase64String(factWebCve);
				sClave = System.Text.Encoding.UTF8.GetString(utilesC.Decrypt(arDec));
			}
			return sClave;
		}

		/// <summary>
		/// Builds the ticket's CFDi request, gets cached invoicing credentials and asks the engine
		/// for a pre-invoice. It returns the pre-invoice folio, or empty on any failure with the
		/// reason in strErrorMessage or a message box.
		/// </summary>
		public string GenerarTicketsRequest(string strFolioTicket, bool bDescuentoDesglosado, bool desglosarIEPS)
		{
			CFDiRequestV3 objRequest = GenerarTickets_PACIFIC(strFolioTicket, bDescuentoDesglosado, desglosarIEPS);
			// A null request means nothing could be built, and an empty folio is returned without
			// setting strErrorMessage here.
			if (objRequest == null)
				return string.Empty;
			else
			{
				bool bDocumentoGenerado = false;

				string Username = "";
				string strPwd = "";
				string strFolioPrefactura = "";

				FenveRex.Crypto.Utils utilesC = new FenveRex.Crypto.Utils();
				try
				{
					// The provider name passed to the cache follows the connection type:
					// "System.Data.OleDb" for an OleDbConnection, otherwise "System.Data.Odbc".
					var credenciales = CacheFacturacion.CredencialesFactura(Repository.ConnectionString, (this.Repository.Provider.CreateConnection() is OleDbConnection) ? "System.Data.OleDb" : "System.Data.Odbc");
					Username = credenciales.Key;
					strPwd = credenciales.Value;
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message, "LansaNix FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					return string.Empty;
				}

				var operationResult = new OperationResult();
				// A CodigoErrorMsj of "1" means the request builder reported a problem. ErrorMsj
				// is copied to strErrorMessage and the engine is not called.
				if (objRequest.CodigoErrorMsj != "1")
				{
					try
					{
						var cfdi = new LansaNix.Framework.CFDi.Engine.CFDi();
						bDocumentoGenerado = cfdi.GenerarPrefacturaV3(objRequest, Username, strPwd, out operationResult);
					}
					catch (System.Exception ex)
					{
						bDocumentoGenerado = false;
						strErrorMessage = ex.Message;
					}

					if (bDocumentoGenerado)
					{
						// The cast assumes a successful generation returns a CFDiResponse carrying
						// the pre-invoice folio.
						var cfdiResponse = (CFDiResponse)operationResult;
						strFolioPrefactura = cfdiResponse.FolioPrefactura;
					}
					else if (operationResult is ErrorResponse)
					{
						strErrorMessage = ((ErrorResponse)operationResult).Mensaje;
					}
				}
				else
				{
					strErrorMessage = objRequest.ErrorMsj;
				}
				// Empty unless generation succeeded. Callers read strErrorMessage to learn why.
				return strFolioPrefactura;
			}
		}
		#endregion
	}
}
