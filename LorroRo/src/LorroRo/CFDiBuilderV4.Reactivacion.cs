/*
 * Regenerates a ticket's invoice through the global-invoice path and reports the outcome. It also
 * checks whether a folio is a global invoice. The flow builds and validates a CFDI 4.0 request,
 * reads web-service credentials from the cache, asks the engine for a pre-invoice, and then shows
 * it. Every failure after the request is built shows a message box and, except a credentials
 * failure, queues the global folio as pending. The shared fields strErrorMessage and
 * strRespuestaXML carry the error text and response XML back to callers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using PS_Factura_Common;
using LorroRo.Models;

namespace LorroRo
{
    public partial class CFDiBuilderV4 : CFDiBuilder, ICFDiBuilderV3, ICFDiBuilder
    {
        #region CFDi40
		/// <summary>
		/// Returns true only when the pre-invoice is generated and MostrarPrefactura reports
		/// success; each early exit returns false.
		/// </summary>
		public bool ReactivarTicketEnGlobal(string strFolioNV, string strFolioGlobal, byte bTipoDocto, string strEmails, bool bDescuentoDesglosado, bool desglosarIEPS)
		{
			bool bRetorno = false;

			LansaNix.Framework.CFDi.Engine.CFDi ctrPackCFDi = new LansaNix.Framework.CFDi.Engine.CFDi();

			// The document type is prefixed with "0", so 1 becomes "01" but 12 becomes "012".
			CFDiRequestV4 objCFDi = ReactivarTicketEnGlobal_PACIFIC(strFolioNV, strFolioGlobal, "0" + bTipoDocto.ToString(), strEmails, bDescuentoDesglosado, desglosarIEPS);
			// A missing or invalid request is queued as pending with an empty message, and no
			// dialog is shown.
			if (objCFDi == null || !_cfDiValidatorV4.Execute(objCFDi, false))
			{
				Repository.GuardaEntblFEPendientes(strFolioGlobal, "0" + bTipoDocto.ToString(), strEmails, string.Empty);
				return false;
			}

			String strProveedorServicioWeb = "";
			String strProveedorCredencial = "";

			PS_Factura_Common.Crypto.Utils objCrypto = new PS_Factura_Common.Crypto.Utils();


			//ACTUALIZACION CACHE
			try
			{
				// The provider name is the namespace of OleDbFactory when the repository
				// connection is OleDb, otherwise that of OdbcFactory. The key is the web-service
				// provider and the value is its credential.
				KeyValuePair<string, string> lkvpCredenciales = CacheFacturacion.CredencialesFactura(
					Repository.ConnectionString,
					Repository.Provider.CreateConnection() is System.Data.OleDb.OleDbConnection
						? System.Data.OleDb.OleDbFactory.Instance.GetType().Namespace
						: System.Data.Odbc.OdbcFactory.Instance.GetType().Namespace);
				strProveedorServicioWeb = lkvpCredenciales.Key;
				strProveedorCredencial = lkvpCredenciales.Value;
			}
			catch (System.Exception ex)
			{
				// A cache failure is shown and ends the call without queueing the folio as
				// pending.
				MessageBox.Show(ex.Message, "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return false;
			}

			OperationResult opRes = new OperationResult();
			try
			{
				bRetorno = ctrPackCFDi.GenerarPrefacturaV4(objCFDi, strProveedorServicioWeb, strProveedorCredencial, out opRes);
			}
			catch (System.Exception ex)
			{
				// An exception is treated as a failed request; it is reported and stored as pending here.
				bRetorno = false;
				// A plain OperationResult is not an ErrorResponse, so the else branch below will
				// not report or queue this failure a second time.
				opRes = new OperationResult();
				strErrorMessage = "La factura '" + strFolioGlobal + "' no pudo ser generada."
					+ "\r\nMensaje: " + ex.Message;
				MessageBox.Show(strErrorMessage, "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
				Repository.GuardaEntblFEPendientes(strFolioGlobal, "0" + bTipoDocto.ToString(), strEmails, strErrorMessage);
			}

			if (bRetorno)
			{
				// This cast relies on a successful call yielding a CFDiResponse.
				CFDiResponse cfdiResp = (CFDiResponse)opRes;
				string strFolioPrefactura = cfdiResp.FolioPrefactura;
				// The ticket folio is passed as the invoice folio, while the QR image and every
				// message use the global folio.
				string strFacturaFolio = strFolioNV;

				string strRFCFactura = objCFDi.Emisor.RFC;

                CFDiBuilderResponse cfdiResponse = MostrarPrefactura(objCFDi.TipoDeComprobantePS, cfdiResp, strFolioPrefactura, strFacturaFolio, strRFCFactura, true);
                bRetorno = cfdiResponse.ProcesoExitoso;

                // The response XML is kept either way; the QR image is generated only on success.
                if (cfdiResponse.ProcesoExitoso)
				{
					Generar_QRCodeImagen(strFolioGlobal);
					strRespuestaXML = cfdiResponse.XmlResponse;
				}
				else
				{
					strRespuestaXML = cfdiResponse.XmlResponse;
					strErrorMessage = cfdiResponse.ErrorMessage;
				}
			}
			else
			{
				// Only an ErrorResponse result is reported and stored as pending here; an
				// exception was already reported and stored where it was caught.
				if (opRes is ErrorResponse)
				{
					ErrorResponse Error = (ErrorResponse)opRes;
					System.Windows.Forms.MessageBox.Show("La factura '" + strFolioGlobal + "' no pudo ser generada."
						+ "\r\nErrorID: " + Error.ErrorID + "\r\nMensaje: " + Error.Mensaje
						, "Contoso FE (DLL)", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
					// A fixed XML with status -1 gives callers a response in the usual shape even
					// when the broker fails.
					strRespuestaXML = @"<EI><INVOICES><INVOICE FolioInterno=""" + strFolioGlobal + @""" TipoDeComprobante=""" + bTipoDocto + @""" status=""-1"" folio_fiscal="""" serie_fiscal="""" " +
						@"error_message=""Error al comunicarse con el Broker."" sello="""" anoAprobacion="""" noAprobacion="""" " +
						@"noCertificado="""" cadenaOriginal="""" /></INVOICES></EI>";
					strErrorMessage = "La factura '" + strFolioGlobal + "' no pudo ser generada."
						+ "\r\nErrorID: " + Error.ErrorID + "\r\nMensaje: " + Error.Mensaje;
					Repository.GuardaEntblFEPendientes(strFolioGlobal, "0" + bTipoDocto.ToString(), strEmails, strErrorMessage);
				}
			}
			return bRetorno;
		}
        

		//REVISAR SI ES UNA FACTURA GLOBAL
		private bool RevisarSiEsFolioGlobal(string strFacturaFolio)
		{
			//REVISAR SI ES UN FOLIO GLOBAL
			bool bEsuvaFacturaGlobal = false;
			// Single quotes are doubled before being put into the SQL text, so A'1 becomes A''1.
			string strFolioSeguro = (strFacturaFolio ?? string.Empty).Replace("'", "''");
			string strQuery = string.Empty;
			strQuery = @"SELECT tblCatClientes.RFC_CLI FROM tblfacturasEnc " +
				"INNER JOIN tblCatClientes ON tblfacturasEnc.COD_CLI = tblCatClientes.COD_CLI " +
				"AND folio_fac = '" + strFolioSeguro + "';";
			DataTable tableRFCReceptor = Repository.FillRecordSet(strQuery);
			// Reads the first matching row, so at least one row must exist, and strips spaces,
			// hyphens and underscores, so "XAXX-010101 000" becomes "XAXX010101000".
			string strRFCReceptor = tableRFCReceptor.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "").Replace("_", "");

			//OBTIENE EL NUMERO DE RENGLONES QUE CORRESPONDAN A FACTURAS GLOBALES
			strQuery = @"SELECT COUNT(*) AS Contador FROM tblFacturasRen WHERE (FOLIO_FAC='" + strFolioSeguro
				+ "') AND (COD1_ART IN('PS_CFDI33_GLOBAL_SAT','PS_CFDI_PUBLICOG_SAT'))";
			// Counts lines whose article code is one of the two global-concept keys.
			int intCantidadRenglonesGlobal = Repository.ExecuteScalar<int>(strQuery);

			//OBTIENE EL NUMERO DE RENTLONES TOTALES DE LA FACTURA
			strQuery = @"SELECT COUNT(*) AS Contador FROM tblFacturasRen WHERE FOLIO_FAC='" + strFolioSeguro + "'";
			int intCantidadRenglonesTodos = Repository.ExecuteScalar<int>(strQuery);

			// With the generic RFC, 3 global lines out of 3 gives true and 2 out of 3 gives false;
			// a folio with no lines also gives true, because 0 equals 0.
			if ("XAXX010101000" == strRFCReceptor && intCantidadRenglonesGlobal == intCantidadRenglonesTodos)
				//INDICA QUE EL RFC DEL RECEPTOR ES PUBLICO EN GENERAL Y RENGLONES ESTAN CORRESPONDIENTES A LA CLAVE DE FACTURACION PUBLICO EN GENERAL
				bEsuvaFacturaGlobal = true;
			return bEsuvaFacturaGlobal;
		}
        #endregion

    }
}
