/*
 * Keeps a point-of-sale layaway in step across several tables. It builds SQL text by string
 * concatenation and runs it through the PS_Conexiones helpers, while PS_Folios supplies document
 * and general folios that are first peeked and later consumed. A new layaway goes through
 * GuardaEncAbono and then GuardaRenAbono once per line. Each instalment goes through Pago, which
 * gathers payment rows and hands them to GrabaAbono; the last one goes through PagoFinal,
 * GrabaAbonoFinal, GeneraNV or GeneraNVCancelar, and CargoNota, while advances take the separate
 * GrabaAnticipo path. Connection settings, customer, user, seller and register come from static
 * members of Apartado, and Apartado.sFolioDocNota carries the last saved receivable header into
 * CargoNota, so an instalment header must be saved before a note is built.
 */
using System;

namespace EllaZo
{
	/// <summary>
	/// Saves layaway headers and lines, records instalment and advance payments in customer
	/// receivables and the cash ledger, and turns a fully paid layaway into a sales note. One
	/// instance holds one folio generator, and bCancelar selects the cancellation path in the
	/// payment methods.
	/// </summary>
	internal class clsOperaciones
	{
		/// <summary>
		/// Last document folio reserved by GuardaEncAbono. It is static, so every instance shares
		/// it and the latest save overwrites it.
		/// </summary>
		public static string sFolioDoc;

		/// <summary>
		/// General folio of the APAR series, reserved together with sFolioDoc and written to
		/// FOL_GRL of the layaway header. Being static, it is shared by every instance and every
		/// save in the process, so concurrent callers would see each other's values.
		/// </summary>
		public static string sFolioGral;

		/// <summary>
		/// When set, Pago and PagoFinal build a single payment row themselves instead of opening
		/// the capture screen. Cash ledger entries are then skipped in GrabaAbono, and
		/// GrabaAbonoFinal builds its note through GeneraNVCancelar.
		/// </summary>
		internal bool bCancelar;

		/// <summary>
		/// One generator serves every series used here: APAR for layaways, the flagged instalment
		/// concept and the ACLI general series for receivables, OCAJ for the cash ledger, CCLI for
		/// note charges and ANTI for advances. GeneraFolio takes a concept code and RegresaFolioGrl
		/// a general series; with false they return the next value without advancing, with true
		/// they advance the counter.
		/// </summary>
		private PS_Folios.clsFolios objFolios = new PS_Folios.clsFolios();

		/// <summary>
		/// Movement status codes for receivables. The methods below write plain numbers into
		/// COD_STS rather than these members: instalments use 1, the same number as APLICADO, and
		/// advances use 3, the same number as NOAPLICADO.
		/// </summary>
		public enum EstatusMovimientoCartera : int
		{
			APLICADO = 1,
			CANCELADO = 2,
			NOAPLICADO = 3
		}

		/// <summary>
		/// Doubles single quotes so a value can sit inside a quoted SQL literal; null is returned
		/// as null. Folio values and numbers are concatenated elsewhere without passing through
		/// here.
		/// </summary>
		private static string EscapaTexto(string texto)
		{
			// For example, it's becomes it''s, which the SQL parser reads back as a single
			// apostrophe inside the quoted literal.
			return texto == null ? texto : texto.Replace("'", "''");
		}

		/// <summary>
		/// Inserts a layaway header with a freshly reserved folio. The balance SAL_DOC starts equal
		/// to TOT_DOC, and TOT_PAG starts at 0 whatever value is passed in. REF_DOC, FOL_GRL and
		/// TOT_PAG are ignored in favour of the generated folios and the zero. Returns true only
		/// when a row was inserted; after 30 failed rounds it returns false.
		/// </summary>
		public bool GuardaEncAbono(string REF_DOC, string FEC_DOC, string COD_CLI, decimal SUB_DOC, decimal IVA_DOC, decimal TOT_DOC, decimal TOT_PAG, short STS_DOC, short PLA_PAG, string FOL_GRL, string NOTA, string COD_USU, string FEC_VEN, string FEC_UPAG, decimal IMPTO_IMPTOT, decimal IMPTO_INT)
		{
			// result ends the outer loop, while fallo records whether it ended by giving up. After
			// 30 rounds both are true, so only fallo tells a saved header apart from a give-up.
			bool result = false;
			bool fallo = false;
			int rondas = 0;
			// The first argument false reads the next folio without consuming it. The true calls
			// after a successful insert are what advance the counter.
			sFolioDoc = objFolios.GeneraFolio(false, "APAR", Apartado.sCadenaConexion, 1, false);
			sFolioGral = objFolios.RegresaFolioGrl(false, "APAR", Apartado.sCadenaConexion);
			// One connection serves every insert attempt and every existence check in the loops
			// below. It is closed once the loop ends, before the folios are consumed.
			System.Data.Common.DbConnection dbConnection = PS_Conexiones.Conexiones.Conexion(Apartado.sCadenaConexion, Apartado.bytManejadorBD);
			while (true)
			{
				// Up to 40 insert attempts per folio pair. Any exception is swallowed so the loop
				// can try again.
				for (int intentos = 0; intentos < 40; intentos++)
				{
					try
					{
						int numReg = 0;
						// Decimal arguments are appended with their default ToString, so they
						// carry the current culture's decimal separator. iNumCaja must fit in a
						// short for COD_CAJ; a failed conversion is caught below and counts as a
						// failed attempt. FOLIO_NVEN starts empty and is later filled in by the
						// note builders together with status 10.
						PS_Conexiones.Conexiones.EjecutaSentencia(dbConnection, "INSERT INTO tblApartadosEnc (REF_DOC,FOL_GRL,FEC_DOC,COD_CLI,SUB_DOC,IVA_DOC,TOT_DOC,TOT_PAG,SAL_DOC,STS_DOC,PLA_PAG,NOTA,COD_USU,FEC_VEN,FEC_UPAG,IMPTO_IMPTOT,IMPTO_INT,COD_CAJ,FOLIO_NVEN) VALUES ('" + EscapaTexto(sFolioDoc) + "', '" + EscapaTexto(sFolioGral) + "','" + EscapaTexto(FEC_DOC) + "','" + EscapaTexto(COD_CLI) + "'," + SUB_DOC + "," + IVA_DOC + "," + TOT_DOC + ",0," + TOT_DOC + "," + STS_DOC + "," + PLA_PAG + ",'" + EscapaTexto(NOTA) + "','" + EscapaTexto(COD_USU) + "','" + EscapaTexto(FEC_VEN) + "','" + EscapaTexto(FEC_UPAG) + "'," + IMPTO_IMPTOT + "," + IMPTO_INT + "," + global::System.Convert.ToInt16(Apartado.iNumCaja) + ",'');", ref numReg);
						// numReg receives the affected-row count through ref, and only a nonzero
						// count marks the header as saved. An exception leaves result false, and
						// the next attempt reuses the same folio pair.
						if (numReg != 0)
						{
							// Setting intentos past the limit of 40 ends the inner loop as soon as one
							// row has been inserted.
							intentos = 51;
							result = true;
						}
					}
					catch
					{
					}
				}
				// This code also runs after a success, so sFolioDoc and sFolioGral are overwritten
				// with fresh peeked folios before the method returns. Callers reading the statics
				// afterwards get those peeked values, not the folio that was inserted.
				rondas++;
				// After a failed round, the peeked folio is looked up in tblApartadosEnc. If it is
				// already used, both counters are consumed so the next peek returns a new pair; if
				// it is free, the failure had another cause and the next round retries the same
				// numbers. For example, if the peeked folio exists, round one fails 40 times, the
				// counters advance, and round two tries the following folio.
				if (!result && PS_FuncionesVB.Conexion.Valor(dbConnection, "SELECT REF_DOC FROM tblApartadosEnc WHERE REF_DOC=?", sFolioDoc) != null)
				{
					objFolios.GeneraFolio(true, "APAR", Apartado.sCadenaConexion, 1, false);
					objFolios.RegresaFolioGrl(true, "APAR", Apartado.sCadenaConexion);
				}
				sFolioDoc = objFolios.GeneraFolio(false, "APAR", Apartado.sCadenaConexion, 1, false);
				sFolioGral = objFolios.RegresaFolioGrl(false, "APAR", Apartado.sCadenaConexion);
				// After 30 rounds of 40 tries, which is 1200 insert attempts, fallo marks failure.
				// result is also set true here only so the loop can break.
				if (rondas == 30)
				{
					fallo = true;
					result = true;
				}
				if (result)
				{
					break;
				}
			}
			// Closed on both outcomes. The folio calls below are given the connection string, not
			// this connection.
			dbConnection.Close();
			// The inserted folios are consumed only when an insert succeeded. Each failed round
			// whose folio was already taken has already advanced both counters.
			if (!fallo)
			{
				// Consumes the pair in the order it was peeked, document folio first and general
				// folio second, so the next layaway peeks fresh values.
				objFolios.GeneraFolio(true, "APAR", Apartado.sCadenaConexion, 1, false);
				objFolios.RegresaFolioGrl(true, "APAR", Apartado.sCadenaConexion);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Inserts one layaway line. The three COD0/IMP0 values passed in are ignored, and 0 is
		/// always stored in those columns. Errors from the insert propagate to the caller.
		/// </summary>
		public void GuardaRenAbono(string REF_DOC, string COD1_ART, decimal CAN_ART, string COD_UND, decimal PCIO_VEN, decimal IMP1_ART, decimal IMP2_ART, decimal EQV_UND, string FOL_GRL, short COD_MON, decimal IMP1_REG, decimal IMP2_REG, decimal TIP_CAM, short COD1_IMP, short COD2_IMP, decimal IMPTO_IMP, decimal POR_DES, short COD0_IMP, decimal IMP0_ART, decimal IMP0_REG)
		{
			// A connection is opened and closed for each line, so saving an article list costs one
			// connection per row. REF_DOC and FOL_GRL link the line to a header and are stored as
			// given; nothing here checks that the header exists.
			System.Data.Common.DbConnection dbConnection = PS_Conexiones.Conexiones.Conexion(Apartado.sCadenaConexion, Apartado.bytManejadorBD);
			// The decimal values go in through their default ToString, following the current
			// culture's decimal separator as in the header insert. COD0_IMP, IMP0_ART and IMP0_REG
			// are written as literal zeros at the end of the VALUES list.
			PS_Conexiones.Conexiones.EjecutaSentencia(dbConnection, "INSERT INTO tblApartadosRen (REF_DOC, COD1_ART, CAN_ART, COD_UND, PCIO_VEN, IMP1_ART, IMP2_ART, EQV_UND, FOL_GRL, COD_MON, IMP1_REG, IMP2_REG, TIP_CAM, COD1_IMP, COD2_IMP, IMPTO_IMP, POR_DES, COD0_IMP, IMP0_ART, IMP0_REG) VALUES ('" + EscapaTexto(REF_DOC) + "', '" + EscapaTexto(COD1_ART) + "', " + CAN_ART + ", '" + EscapaTexto(COD_UND) + "', " + PCIO_VEN + ", " + IMP1_ART + ", " + IMP2_ART + ", " + EQV_UND + ", '" + EscapaTexto(FOL_GRL) + "', " + COD_MON + ", " + IMP1_REG + ", " + IMP2_REG + ", " + TIP_CAM + ", " + COD1_IMP + ", " + COD2_IMP + ", " + IMPTO_IMP + ", " + POR_DES + ",0,0,0);");
			dbConnection.Close();
		}

		/// <summary>
		/// Records one instalment: a receivable header and line under concept ACLI, an update of
		/// the layaway balance, and, unless bCancelar is set, one cash ledger entry per payment
		/// row. If the header cannot be saved after 3 folio advances, it shows a message and
		/// throws without touching the balance or the ledger.
		/// </summary>
		public void GrabaAbono(global::System.Int32 iTipo, global::System.Decimal AbonoRealizado, global::System.Int32 CodigoImpuesto, global::System.String sFechaDelAbono, global::System.String sNombreCliente, global::System.String FOL_DOCApartado, global::System.String FOL_REFApartado, global::System.Decimal SaldoApartado, global::System.Data.DataTable rstArregloPagos, global::System.Decimal cTCCambio, global::System.Decimal cTotCambio, global::System.Decimal cTotCambioME, global::System.Int32 iMonCambio, global::System.Int16 ManejadorBaseDatos, global::System.String sReferenciaPagoTC)
		{
			// numReg receives the row count of the header insert and keeps the retry loop running
			// while it is 0. intentos counts passes since the last forced folio advance, and
			// reintentos counts those advances up to the limit of 3.
			int numReg = 0;
			int intentos = 0;
			int reintentos = 0;
			long numMov = 0L;
			// These receive error codes and a card message back from the clsAuxiliarDeCaja calls
			// through their ref parameters.
			short errorAuxiliar = 0;
			short errorTarjeta = 0;
			string mensajeTarjeta = "";
			string numRefFE = "";
			decimal saldoCambio = 0m;
			decimal porcentajeImpuesto = 0m;
			decimal importeImpuesto = 0m;
			decimal saldoDoc;
			string valor = "";
			string folioDoc;
			string folioGral;
			PS_FuncionesVB.clsAuxiliarDeCaja clsAuxiliarDeCaja = new PS_FuncionesVB.clsAuxiliarDeCaja();
			PS_Mensajes.clsMensajes clsMensajes = new PS_Mensajes.clsMensajes();
			// The date and time are taken once, so the header, its line, the layaway update and
			// every ledger entry of this instalment share one stamp. They are parsed back with
			// Convert.ToDateTime and formatted for the engine in bytManejadorBD by
			// MiteVo.Formatos.
			string fecha = DateTime.Now.ToString("yyyy-MM-dd");
			string hora = DateTime.Now.ToString("HH:mm:ss");
			System.Data.Common.DbConnection dbConnection = PS_Conexiones.Conexiones.Conexion(Apartado.sCadenaConexion, Apartado.bytManejadorBD);
			// When the tax code has no row, valor stays null or empty, the rate stays 0, and the
			// header records no tax.
			valor = PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT POR_IMP FROM tblImpuestos WHERE COD_IMP=" + CodigoImpuesto + ";");
			if (valor != null && valor != "")
			{
				porcentajeImpuesto = global::System.Convert.ToDecimal(valor);
			}
			// Tax is computed on the payment amount itself. For example, a payment of 116 at 16
			// percent gives 116 × 0.16 = 18.56.
			if (porcentajeImpuesto > 0m)
			{
				importeImpuesto = AbonoRealizado * (porcentajeImpuesto / 100m);
			}
			// The main branch is the one whose ES_PRINCIPAL is 1 or -1, so either common encoding
			// of a true flag is accepted.
			string sucursal = PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT COD_SUCU FROM tblSucursales WHERE (ES_PRINCIPAL IN (1,-1));");
			// The receivable concept is the one flagged for instalments with movement type ACLI.
			// It names the document folio series and fills COD_CON and CON_CEP, while the general
			// series and CON_GRL stay fixed at ACLI.
			string concepto = PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT COD_CON FROM tblConceptos WHERE (AP_ABONO<>0) AND (TIP_MOV ='ACLI');");
			string conceptoGral = "ACLI";
			// Type 1 stores a zero open balance on the receivable header; any other type leaves
			// the whole payment as open balance.
			if (iTipo == 1)
			{
				saldoDoc = 0m;
			}
			else
			{
				// Pago passes 2 on both of its paths, so instalment headers keep the payment as
				// open balance until GeneraNV or GeneraNVCancelar sets SAL_DOC to 0 for every
				// header tied to the layaway.
				saldoDoc = AbonoRealizado;
			}
			// Status 1 goes into COD_STS of both the header and its line.
			short codStatus = 1;
			do
			{
				// Each pass starts from a peeked pair. A pass after a forced advance therefore
				// sees counters that have already moved.
				folioDoc = objFolios.GeneraFolio(false, concepto, Apartado.sCadenaConexion, 1, false);
				folioGral = objFolios.RegresaFolioGrl(false, conceptoGral, Apartado.sCadenaConexion);
				// Skips the insert when either folio already exists. numReg then stays 0 and the
				// loop moves on to other folios.
				valor = PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT FOL_GRL FROM tblEncCargosAbonos WHERE FOL_GRL='" + folioGral + "' OR FOL_DOC='" + folioDoc + "';");
				if (valor == null || valor == "")
				{
					try
					{
						// IMP_DOC holds the whole payment and IVA_DOC the tax on it, with PLA_PAG
						// 0 and empty note, settlement and invoice fields. sFolioDocNota is set
						// whenever the insert returns without throwing, even if it reports no
						// rows, and CargoNota later reads the header back through it.
						PS_Conexiones.Conexiones.EjecutaSentencia(dbConnection, "INSERT INTO tblEncCargosAbonos (FOL_DOC, FEC_DOC, FEC_REG, HORA_DOC, SAL_DOC, IMP_DOC, IVA_DOC, POR_IMP, COD_CLI, COD_CON, CON_CEP, CON_GRL, FOL_GRL, PLA_PAG, COD_STS, COD_USU, COD_CAJ, NOTA, COD_SUCU, ENVIADO, CONTAB, FOL_LIQ, CONF_CFDI, FOL_FACT) VALUES ('" + folioDoc + "', " + MiteVo.Formatos.GenerarFecha(global::System.Convert.ToDateTime(fecha), global::System.Convert.ToByte(Apartado.bytManejadorBD)) + ", " + MiteVo.Formatos.GenerarFecha(global::System.Convert.ToDateTime(fecha), global::System.Convert.ToByte(Apartado.bytManejadorBD)) + ", " + MiteVo.Formatos.GenerarHora(global::System.Convert.ToDateTime(hora), global::System.Convert.ToByte(Apartado.bytManejadorBD)) + ", " + saldoDoc + ", " + AbonoRealizado + ", " + importeImpuesto + ", " + porcentajeImpuesto + ", '" + EscapaTexto(Apartado.sCodCliente) + "', '" + EscapaTexto(concepto) + "', '" + EscapaTexto(concepto) + "', '" + conceptoGral + "', '" + folioGral + "', 0, " + codStatus + ", '" + EscapaTexto(Apartado.sCodUsuario) + "', " + Apartado.iNumCaja + ", '', '" + EscapaTexto(sucursal) + "', 0, 0, '', '','');", ref numReg);
						Apartado.sFolioDocNota = folioDoc;
					}
					catch
					{
					}
				}
				// numReg == 0 after a failed or skipped insert makes this branch run, not the
				// else. Each pass here force-advances both folios, and a fourth failure gives up
				// with an exception.
				if (intentos >= 40 || numReg == 0)
				{
					// For example, if the peeked pair already exists on three passes in a row,
					// passes one to three skip the insert and force advances that raise reintentos
					// to 3, and pass four shows the message and throws. A first pass that inserts
					// a row goes to the else branch instead and ends the loop.
					if (reintentos == 3)
					{
						global::System.Windows.Forms.MessageBox.Show(clsMensajes.RecursosDeMensajes(146, PS_Mensajes.TipoIdiomaPacific.Idioma_Spanish) + Environment.NewLine + clsMensajes.RecursosDeMensajes(817, PS_Mensajes.TipoIdiomaPacific.Idioma_Spanish), clsMensajes.RecursosDeMensajes(100, PS_Mensajes.TipoIdiomaPacific.Idioma_Spanish), global::System.Windows.Forms.MessageBoxButtons.OK, global::System.Windows.Forms.MessageBoxIcon.Asterisk);
						dbConnection.Close();
						// The connection is closed before throwing. Pago catches the exception and
						// returns false, and nothing has been written to the layaway or the cash
						// ledger by then.
						throw new InvalidOperationException(PS_Conexiones.Conexiones.sMensajeDeError);
					}
					folioDoc = objFolios.GeneraFolio(true, concepto, Apartado.sCadenaConexion, 1, false);
					folioGral = objFolios.RegresaFolioGrl(true, "ACLI", Apartado.sCadenaConexion);
					reintentos++;
					intentos = 0;
				}
				else
				{
					// Reached only after a successful insert, which also ends the loop. The
					// statements below use these re-read values, so they rely on a peek returning
					// the same folio until it is consumed after the NUM_MOV lookup.
					folioDoc = objFolios.GeneraFolio(false, concepto, Apartado.sCadenaConexion, 1, false);
					folioGral = objFolios.RegresaFolioGrl(false, "ACLI", Apartado.sCadenaConexion);
				}
				intentos++;
			}
			while (numReg == 0);
			// Looks up NUM_MOV, apparently filled in by the database, so the receivable line can
			// point at its header. The folios are consumed only after the header exists.
			decimal importeAbono = AbonoRealizado;
			// If the header is not found under this folio and ACLI, numMov stays 0 and the line is
			// stored with NUM_MOV 0.
			valor = PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT NUM_MOV FROM tblEncCargosAbonos WHERE FOL_DOC='" + folioDoc + "' AND CON_GRL='" + conceptoGral + "';");
			if (valor != null && valor != "")
			{
				numMov = global::System.Convert.ToInt64(valor);
			}
			objFolios.GeneraFolio(true, concepto, Apartado.sCadenaConexion, 1, false);
			objFolios.RegresaFolioGrl(true, "ACLI", Apartado.sCadenaConexion);
			// The line stores the instalment with SAL_DOC 0, IMP_DOC equal to the payment and
			// TOT_DOC equal to the layaway balance passed in. FOL_REF carries the layaway
			// reference, which the note builders later use to find every instalment of the layaway
			// and repoint it at the note.
			PS_Conexiones.Conexiones.EjecutaSentencia(dbConnection, "INSERT INTO tblRenCargosAbonos (FOL_DOC, FEC_DOC, SAL_DOC, IMP_DOC, COD_CON, CON_CEP, CON_GRL, FOL_GRL, COD_CLI, FOL_REF, COD_STS, TOT_DOC, NUM_MOV) VALUES ('" + folioDoc + "', " + MiteVo.Formatos.GenerarFecha(global::System.Convert.ToDateTime(fecha), global::System.Convert.ToByte(Apartado.bytManejadorBD)) + ", 0, " + AbonoRealizado + ", '" + EscapaTexto(concepto) + "', '" + EscapaTexto(concepto) + "', 'ACLI', '" + folioGral + "', '" + EscapaTexto(Apartado.sCodCliente) + "', '" + EscapaTexto(FOL_REFApartado) + "', " + codStatus + ", " + SaldoApartado + ", " + numMov + ");");
			System.Data.DataTable encApartado = PS_Conexiones.Conexiones.DevuelveDataTable(dbConnection, "SELECT SAL_DOC,TOT_PAG,TOT_DOC FROM tblApartadosEnc WHERE REF_DOC='" + EscapaTexto(FOL_REFApartado) + "';");
			if (encApartado.Rows.Count > 0)
			{
				for (int i = 0; i < encApartado.Rows.Count; i++)
				{
					// The new balance is the stored balance minus the payment, floored at 0. For
					// example, 300 − 500 becomes 0.
					saldoCambio = global::System.Convert.ToDecimal(encApartado.Rows[i]["SAL_DOC"].ToString()) - importeAbono;
					// For example, a stored TOT_PAG of 200 and a payment of 100 give 300.
					decimal totalPagado = global::System.Convert.ToDecimal(encApartado.Rows[i]["TOT_PAG"].ToString()) + importeAbono;
					if (saldoCambio < 0m)
					{
						saldoCambio = 0m;
					}
					// The cap compares the stored TOT_PAG, not the new sum. A payment that
					// overshoots TOT_DOC is therefore not capped on the same update.
					if (global::System.Convert.ToDecimal(encApartado.Rows[i]["TOT_PAG"].ToString()) > global::System.Convert.ToDecimal(encApartado.Rows[i]["TOT_DOC"].ToString()))
					{
						totalPagado = global::System.Convert.ToDecimal(encApartado.Rows[i]["TOT_DOC"].ToString());
					}
					// Reads by FOL_REFApartado but updates by FOL_DOCApartado. Each row read
					// issues an UPDATE on the same row set, so duplicate reads repeat the update.
					PS_Conexiones.Conexiones.EjecutaSentencia(dbConnection, "UPDATE tblApartadosEnc SET SAL_DOC=" + saldoCambio + ",TOT_PAG=" + totalPagado + ",FEC_UPAG=" + MiteVo.Formatos.GenerarFecha(global::System.Convert.ToDateTime(fecha), global::System.Convert.ToByte(Apartado.bytManejadorBD)) + " WHERE REF_DOC='" + EscapaTexto(FOL_DOCApartado) + "';");
				}
			}
			if (!bCancelar)
			{
				int numPago = 0;
				int totalPagos = 0;
				// clsAuxiliarDeCaja works on an ADODB connection passed by ref, so a second
				// connection to the same database is opened once for all payment rows and closed
				// after the online card step.
				ADODB.Connection adoConnection = new ADODB.ConnectionClass();
				adoConnection.Open(Apartado.sCadenaConexion, null, null, 0);
				for (int i = 0; i < rstArregloPagos.Rows.Count; i++)
				{
					// A cash ledger folio is peeked for each payment row and consumed after that
					// row is saved.
					string folioCaja = objFolios.RegresaFolioGrl(false, "OCAJ", Apartado.sCadenaConexion);
					// The count is the same on every pass. Together with numPago it identifies the
					// last row, which is the only one that carries the change.
					totalPagos = rstArregloPagos.Rows.Count;
					bool grabarReferenciaTC = false;
					// Each cell is read as text and converted, so an empty or non-numeric COD_FRP,
					// MON_PAG, TIP_CAM, TOT_PAG, IMP_CAR or POR_CAR throws. That ends the save
					// after the receivable header, its line and the layaway update have already
					// been written.
					int codFormaPago = global::System.Convert.ToInt32(rstArregloPagos.Rows[i]["COD_FRP"].ToString());
					string referenciaPago = rstArregloPagos.Rows[i]["REF_PAG"].ToString();
					int moneda = global::System.Convert.ToInt32(rstArregloPagos.Rows[i]["MON_PAG"].ToString());
					decimal tipoCambio = global::System.Convert.ToDecimal(rstArregloPagos.Rows[i]["TIP_CAM"].ToString());
					decimal totalPago = global::System.Convert.ToDecimal(rstArregloPagos.Rows[i]["TOT_PAG"].ToString());
					decimal importeCargo = global::System.Convert.ToDecimal(rstArregloPagos.Rows[i]["IMP_CAR"].ToString());
					decimal porcentajeCargo = global::System.Convert.ToDecimal(rstArregloPagos.Rows[i]["POR_CAR"].ToString());
					string usuarioAutoriza = rstArregloPagos.Rows[i]["USU_AUT"].ToString();
					numRefFE = rstArregloPagos.Rows[i]["NUM_REF_FE"].ToString();
					// Asked on every row with the same register and card reference. The answer
					// decides below whether a payment row of kind 2 also gets its card reference
					// recorded.
					bool hayPagosEnLinea = clsAuxiliarDeCaja.HayPagosEnLinea(ref adoConnection, global::System.Convert.ToInt16(Apartado.iNumCaja), sReferenciaPagoTC);
					// The table built by Pago names this column RENGLON. DataTable column lookup
					// by name falls back to a case-insensitive match when only one column fits, so
					// Renglon finds it.
					int renglon = global::System.Convert.ToInt32(rstArregloPagos.Rows[i]["Renglon"].ToString());
					numPago++;
					decimal cambioME = 0m;
					// Defaults for a row that carries no change: change currency 1, change rate 1
					// and no foreign change.
					int monedaCambio = 1;
					decimal tipoCambioCambio = 1m;
					decimal importeME;
					decimal importeMB;
					// The change handling below runs once for each matching row of tblFormasPago,
					// so it expects COD_FRP to match exactly one payment form.
					System.Data.DataTable formasPago = PS_Conexiones.Conexiones.DevuelveDataTable(dbConnection, "SELECT COD_PAG FROM tblFormasPago WHERE COD_FRP=" + codFormaPago + ";");
					// Currency 1 is handled as the base currency. The foreign amount is 0, and the
					// base amount is the row total after any change.
					if (moneda == 1)
					{
						for (int j = 0; j < formasPago.Rows.Count; j++)
						{
							// A row gets its card reference recorded after it is saved only when
							// its payment form has COD_PAG 2 and online card payments exist for
							// this register and reference.
							if (global::System.Convert.ToInt32(formasPago.Rows[j]["COD_PAG"].ToString()) == 2 && hayPagosEnLinea)
							{
								grabarReferenciaTC = true;
							}
							// Change is charged against the last payment row only. For example,
							// with rows 200 and 100 and change of 20, the second row records 80
							// and the change of 20.
							if (numPago == totalPagos)
							{
								totalPago -= cTotCambio;
								// saldoCambio is reused here to hold the change amount passed to
								// GrabarAuxiliarDeCaja. The layaway update that used it for the
								// balance has already run.
								saldoCambio = cTotCambio;
								cambioME = cTotCambioME;
								monedaCambio = iMonCambio;
								tipoCambioCambio = cTCCambio;
							}
							else
							{
								saldoCambio = 0m;
							}
						}
						importeME = 0m;
						importeMB = totalPago;
					}
					else
					{
						for (int j = 0; j < formasPago.Rows.Count; j++)
						{
							if (numPago == totalPagos)
							{
								// For a foreign-currency row, the change, which is in base
								// currency, is converted at that row's rate. For example, change
								// of 20 at a rate of 20 takes 1 off the row amount.
								totalPago -= cTotCambio / tipoCambio;
								saldoCambio = cTotCambio;
								cambioME = cTotCambioME;
								monedaCambio = iMonCambio;
								tipoCambioCambio = cTCCambio;
							}
							else
							{
								saldoCambio = 0m;
							}
						}
						importeME = totalPago;
						// A nonzero DIF_TC means the capture screen already worked out the base
						// amount. Its exchange difference is subtracted from IMP_MB instead of
						// recalculating the amount.
						if (rstArregloPagos.Rows[i]["DIF_TC"].ToString() != "0")
						{
							// For example, IMP_MB 2000 with DIF_TC 50 stores 1950 as the base
							// amount. The test compares text, so a DIF_TC written as 0.00 is not
							// equal to "0" and also takes this branch.
							importeMB = global::System.Convert.ToDecimal(rstArregloPagos.Rows[i]["IMP_MB"].ToString()) - global::System.Convert.ToDecimal(rstArregloPagos.Rows[i]["DIF_TC"].ToString());
						}
						else
						{
							// For example, a row of 100 at a rate of 20 gives a base amount of
							// 2000.
							importeMB = totalPago * tipoCambio;
						}
					}
					formasPago.Clear();
					bool grabado = false;
					int intentosCaja = 0;
					// Retries until the ledger entry is saved, advancing the folio when it is
					// already in use. If GrabarAuxiliarDeCaja keeps failing, it throws after 40
					// failed attempts.
					do
					{
						// The check covers only entries under general concept OCAJ that already
						// use this folio.
						System.Data.DataTable auxCaja = PS_Conexiones.Conexiones.DevuelveDataTable(dbConnection, "SELECT FOL_GRL FROM tblAuxCaja WHERE (FOL_GRL='" + folioCaja + "') AND CON_GRL='OCAJ';");
						if (auxCaja.Rows.Count > 0)
						{
							// A used folio is consumed, and the returned value is checked on the
							// next pass. These passes do not count toward the 40 failed attempts.
							folioCaja = objFolios.RegresaFolioGrl(true, "OCAJ", Apartado.sCadenaConexion);
						}
						else if (clsAuxiliarDeCaja.GrabarAuxiliarDeCaja(ref adoConnection, folioDoc, MiteVo.Formatos.GenerarFecha(global::System.Convert.ToDateTime(fecha), global::System.Convert.ToByte(ManejadorBaseDatos)), Apartado.sCodCliente, folioCaja, referenciaPago, FOL_DOCApartado, global::System.Convert.ToInt16(codFormaPago), global::System.Convert.ToInt16(moneda), tipoCambio, saldoCambio, importeME, importeMB, concepto, concepto, global::System.Convert.ToInt16(Apartado.iNumCaja), Apartado.sCodUsuario, usuarioAutoriza, MiteVo.Formatos.GenerarHora(global::System.Convert.ToDateTime(hora), global::System.Convert.ToByte(ManejadorBaseDatos)), "OCAJ", folioCaja, importeCargo, porcentajeCargo, tipoCambioCambio, global::System.Convert.ToInt16(monedaCambio), cambioME, global::System.Convert.ToInt16(Apartado.iCajaTurno), "", ref numRefFE, false, false, ref errorAuxiliar, ref errorTarjeta, "", "", "", "", "", "", "", "", ""))
						{
							grabado = true;
						}
						else if (++intentosCaja >= 40)
						{
							adoConnection.Close();
							dbConnection.Close();
							throw new InvalidOperationException("No se pudo grabar el auxiliar de caja");
						}
						auxCaja.Clear();
					}
					while (!grabado);
					if (grabarReferenciaTC)
					{
						// The card reference is linked to the receivable header folio and the
						// payment row number, together with the base amount and any card charge.
						clsAuxiliarDeCaja.GrabarReferenciasFoliosTC(ref adoConnection, global::System.Convert.ToInt16(Apartado.iNumCaja), sReferenciaPagoTC, folioDoc, global::System.Convert.ToInt16(renglon), importeMB, importeCargo, ref mensajeTarjeta, ref errorTarjeta);
					}
					// Consumes the folio used by the saved entry before the next row peeks its
					// own.
					objFolios.RegresaFolioGrl(true, "OCAJ", Apartado.sCadenaConexion);
				}
				// Online card movements are recorded once, after every payment row has been saved.
				if (clsAuxiliarDeCaja.HayPagosEnLinea(ref adoConnection, global::System.Convert.ToInt16(Apartado.iNumCaja), sReferenciaPagoTC))
				{
					clsAuxiliarDeCaja.GrabarMovimientoTarjetaEnLinea(Apartado.sCadenaConexion, ref adoConnection, Apartado.sRutaApp, global::System.Convert.ToInt16(Apartado.iNumCaja), sReferenciaPagoTC, global::System.Convert.ToByte(ManejadorBaseDatos));
				}
				adoConnection.Close();
			}
			// Closes the main connection on the normal path. The exception paths above close it
			// before throwing.
			dbConnection.Close();
		}

		/// <summary>
		/// The last instalment. It follows the same receivable steps as GrabaAbono, then creates
		/// the sales note and writes the cash ledger entries against the note's folio under
		/// IVEN/NVEN. The receivable header always stores a zero open balance. On giving up after 3
		/// folio advances it closes dbConnection and throws.
		/// </summary>
		public void GrabaAbonoFinal(global::System.Int32 iTipo, global::System.Decimal AbonoRealizado, global::System.Int32 CodigoImpuesto, global::System.String fechadelAbono, global::System.String NombreCliete, global::System.String FOL_DOCApartado, global::System.String FOL_REFApartado, global::System.Decimal SaldoApartado, global::System.Data.DataTable rstArregloPagos, global::System.Decimal cTCCambio, global::System.Decimal cTotCambio, global::System.Decimal cTotCambioME, global::System.Int32 iMonCambio, global::System.Int16 ManejadorBaseDatos, global::System.String sReferenciaPagoTC, global::System.Windows.Forms.DataGridView dgvArticulos, global::System.Boolean AlmacenNV, global::System.Decimal TotalParaNV, global::System.Decimal SubTotalNV, global::System.Decimal cIva, global::System.String FolioANV, global::System.Decimal cImpIntNV)
		{
			// The locals mirror GrabaAbono, and the receivable header, line and balance update
			// below follow the same steps. Only the header balance, the note and the ledger keys
			// differ.
			int numReg = 0;
			int intentos = 0;
			int reintentos = 0;
			long numMov = 0L;
			short errorAuxiliar = 0;
			short errorTarjeta = 0;
			string mensajeTarjeta = "";
			string numRefFE = "";
			decimal saldoCambio = 0m;
			decimal porcentajeImpuesto = 0m;
			decimal importeImpuesto = 0m;
			string valor = "";
			string folioDoc;
			string folioGral;
			PS_FuncionesVB.clsAuxiliarDeCaja clsAuxiliarDeCaja = new PS_FuncionesVB.clsAuxiliarDeCaja();
			PS_Mensajes.clsMensajes clsMensajes = new PS_Mensajes.clsMensajes();
			string fecha = DateTime.Now.ToString("yyyy-MM-dd");
			string hora = DateTime.Now.ToString("HH:mm:ss");
			System.Data.Common.DbConnection dbConnection = PS_Conexiones.Conexiones.Conexion(Apartado.sCadenaConexion, Apartado.bytManejadorBD);
			valor = PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT POR_IMP FROM tblImpuestos WHERE COD_IMP=" + CodigoImpuesto + ";");
			if (valor != null && valor != "")
			{
				porcentajeImpuesto = global::System.Convert.ToDecimal(valor);
			}
			if (porcentajeImpuesto > 0m)
			{
				importeImpuesto = AbonoRealizado * (porcentajeImpuesto / 100m);
			}
			string sucursal = PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT COD_SUCU FROM tblSucursales WHERE (ES_PRINCIPAL IN (1,-1));");
			string concepto = PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT COD_CON FROM tblConceptos WHERE (AP_ABONO<>0) AND (TIP_MOV ='ACLI');");
			string conceptoGral = "ACLI";
			short codStatus = 1;
			// SAL_DOC of the final header is always 0; iTipo does not change it here.
			decimal saldoDoc = 0m;
			do
			{
				folioDoc = objFolios.GeneraFolio(false, concepto, Apartado.sCadenaConexion, 1, false);
				folioGral = objFolios.RegresaFolioGrl(false, conceptoGral, Apartado.sCadenaConexion);
				valor = PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT FOL_GRL FROM tblEncCargosAbonos WHERE FOL_GRL='" + folioGral + "' OR FOL_DOC='" + folioDoc + "';");
				if (valor == null || valor == "")
				{
					try
					{
						PS_Conexiones.Conexiones.EjecutaSentencia(dbConnection, "INSERT INTO tblEncCargosAbonos (FOL_DOC, FEC_DOC, FEC_REG, HORA_DOC, SAL_DOC, IMP_DOC, IVA_DOC, POR_IMP, COD_CLI, COD_CON, CON_CEP, CON_GRL, FOL_GRL, PLA_PAG, COD_STS, COD_USU, COD_CAJ, NOTA, COD_SUCU, ENVIADO, CONTAB, FOL_LIQ, CONF_CFDI, FOL_FACT) VALUES ('" + folioDoc + "', " + MiteVo.Formatos.GenerarFecha(global::System.Convert.ToDateTime(fecha), global::System.Convert.ToByte(Apartado.bytManejadorBD)) + ", " + MiteVo.Formatos.GenerarFecha(global::System.Convert.ToDateTime(fecha), global::System.Convert.ToByte(Apartado.bytManejadorBD)) + ", " + MiteVo.Formatos.GenerarHora(global::System.Convert.ToDateTime(hora), global::System.Convert.ToByte(Apartado.bytManejadorBD)) + ", " + saldoDoc + ", " + AbonoRealizado + ", " + importeImpuesto + ", " + porcentajeImpuesto + ", '" + EscapaTexto(Apartado.sCodCliente) + "', '" + EscapaTexto(concepto) + "', '" + EscapaTexto(concepto) + "', '" + conceptoGral + "', '" + folioGral + "', 0, " + codStatus + ", '" + EscapaTexto(Apartado.sCodUsuario) + "', " + Apartado.iNumCaja + ", '', '" + EscapaTexto(sucursal) + "', 0, 0, '', '', '');", ref numReg);
						// This must happen before the note is built below, because CargoNota looks
						// up this header through sFolioDocNota and copies its fields into the note
						// charge.
						Apartado.sFolioDocNota = folioDoc;
					}
					catch
					{
					}
				}
				if (intentos >= 40 || numReg == 0)
				{
					if (reintentos == 3)
					{
						global::System.Windows.Forms.MessageBox.Show(clsMensajes.RecursosDeMensajes(146, PS_Mensajes.TipoIdiomaPacific.Idioma_Spanish) + Environment.NewLine + clsMensajes.RecursosDeMensajes(817, PS_Mensajes.TipoIdiomaPacific.Idioma_Spanish), clsMensajes.RecursosDeMensajes(100, PS_Mensajes.TipoIdiomaPacific.Idioma_Spanish), global::System.Windows.Forms.MessageBoxButtons.OK, global::System.Windows.Forms.MessageBoxIcon.Asterisk);
						dbConnection.Close();
						throw new InvalidOperationException(PS_Conexiones.Conexiones.sMensajeDeError);
					}
					folioDoc = objFolios.GeneraFolio(true, concepto, Apartado.sCadenaConexion, 1, false);
					folioGral = objFolios.RegresaFolioGrl(true, "ACLI", Apartado.sCadenaConexion);
					reintentos++;
					intentos = 0;
				}
				else
				{
					folioDoc = objFolios.GeneraFolio(false, concepto, Apartado.sCadenaConexion, 1, false);
					folioGral = objFolios.RegresaFolioGrl(false, "ACLI", Apartado.sCadenaConexion);
				}
				intentos++;
			}
			while (numReg == 0);
			decimal importeAbono = AbonoRealizado;
			valor = PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT NUM_MOV FROM tblEncCargosAbonos WHERE FOL_DOC='" + folioDoc + "' AND CON_GRL='" + conceptoGral + "';");
			if (valor != null && valor != "")
			{
				numMov = global::System.Convert.ToInt64(valor);
			}
			objFolios.GeneraFolio(true, concepto, Apartado.sCadenaConexion, 1, false);
			objFolios.RegresaFolioGrl(true, "ACLI", Apartado.sCadenaConexion);
			// As in GrabaAbono, FOL_REF ties this line to the layaway so the note builders can
			// find it, set its header balance to 0 and repoint it at the note.
			PS_Conexiones.Conexiones.EjecutaSentencia(dbConnection, "INSERT INTO tblRenCargosAbonos (FOL_DOC, FEC_DOC, SAL_DOC, IMP_DOC, COD_CON, CON_CEP, CON_GRL, FOL_GRL, COD_CLI, FOL_REF, COD_STS, TOT_DOC, NUM_MOV) VALUES ('" + folioDoc + "', " + MiteVo.Formatos.GenerarFecha(global::System.Convert.ToDateTime(fecha), global::System.Convert.ToByte(Apartado.bytManejadorBD)) + ", 0, " + AbonoRealizado + ", '" + EscapaTexto(concepto) + "', '" + EscapaTexto(concepto) + "', 'ACLI', '" + folioGral + "', '" + EscapaTexto(Apartado.sCodCliente) + "', '" + EscapaTexto(FOL_REFApartado) + "', " + codStatus + ", " + SaldoApartado + ", " + numMov + ");");
			System.Data.DataTable encApartado = PS_Conexiones.Conexiones.DevuelveDataTable(dbConnection, "SELECT SAL_DOC,TOT_PAG,TOT_DOC FROM tblApartadosEnc WHERE REF_DOC='" + EscapaTexto(FOL_REFApartado) + "';");
			if (encApartado.Rows.Count > 0)
			{
				for (int i = 0; i < encApartado.Rows.Count; i++)
				{
					saldoCambio = global::System.Convert.ToDecimal(encApartado.Rows[i]["SAL_DOC"].ToString()) - importeAbono;
					decimal totalPagado = global::System.Convert.ToDecimal(encApartado.Rows[i]["TOT_PAG"].ToString()) + importeAbono;
					if (saldoCambio < 0m)
					{
						saldoCambio = 0m;
					}
					if (global::System.Convert.ToDecimal(encApartado.Rows[i]["TOT_PAG"].ToString()) > global::System.Convert.ToDecimal(encApartado.Rows[i]["TOT_DOC"].ToString()))
					{
						totalPagado = global::System.Convert.ToDecimal(encApartado.Rows[i]["TOT_DOC"].ToString());
					}
					// For example, with SAL_DOC 100 and a final payment of 100, the stored balance
					// becomes 0 and TOT_PAG grows by 100.
					PS_Conexiones.Conexiones.EjecutaSentencia(dbConnection, "UPDATE tblApartadosEnc SET SAL_DOC=" + saldoCambio + ",TOT_PAG=" + totalPagado + ",FEC_UPAG=" + MiteVo.Formatos.GenerarFecha(global::System.Convert.ToDateTime(fecha), global::System.Convert.ToByte(Apartado.bytManejadorBD)) + " WHERE REF_DOC='" + EscapaTexto(FOL_DOCApartado) + "';");
				}
			}
			// The note is created before any payments reach the cash ledger, because each ledger
			// entry references folioNota.
			int numPago = 0;
			int totalPagos = 0;
			string folioNota;
			if (bCancelar)
			{
				// The cancellation builder takes no cIva argument and creates the note with 0 tax.
				folioNota = GeneraNVCancelar(dgvArticulos, AlmacenNV, TotalParaNV, SubTotalNV, FolioANV, cImpIntNV, FOL_DOCApartado);
			}
			else
			{
				folioNota = GeneraNV(dgvArticulos, AlmacenNV, TotalParaNV, SubTotalNV, cIva, FolioANV, cImpIntNV, FOL_DOCApartado);
			}
			// From here on the ledger entries use concept IVEN and CON_CEP NVEN, while the
			// receivable records above keep the flagged instalment concept.
			concepto = "IVEN";
			string conceptoCep = "NVEN";
			ADODB.Connection adoConnection = new ADODB.ConnectionClass();
			adoConnection.Open(Apartado.sCadenaConexion, null, null, 0);
			for (int i = 0; i < rstArregloPagos.Rows.Count; i++)
			{
				// folioCaja stays empty here, and no check is made for a folio already in use. The
				// ledger entries key on the note folio instead.
				string folioCaja = "";
				totalPagos = rstArregloPagos.Rows.Count;
				bool grabarReferenciaTC = false;
				int codFormaPago = global::System.Convert.ToInt32(rstArregloPagos.Rows[i]["COD_FRP"].ToString());
				string referenciaPago = rstArregloPagos.Rows[i]["REF_PAG"].ToString();
				int moneda = global::System.Convert.ToInt32(rstArregloPagos.Rows[i]["MON_PAG"].ToString());
				decimal tipoCambio = global::System.Convert.ToDecimal(rstArregloPagos.Rows[i]["TIP_CAM"].ToString());
				decimal totalPago = global::System.Convert.ToDecimal(rstArregloPagos.Rows[i]["TOT_PAG"].ToString());
				decimal importeCargo = global::System.Convert.ToDecimal(rstArregloPagos.Rows[i]["IMP_CAR"].ToString());
				decimal porcentajeCargo = global::System.Convert.ToDecimal(rstArregloPagos.Rows[i]["POR_CAR"].ToString());
				string usuarioAutoriza = rstArregloPagos.Rows[i]["USU_AUT"].ToString();
				numRefFE = rstArregloPagos.Rows[i]["NUM_REF_FE"].ToString();
				bool hayPagosEnLinea = clsAuxiliarDeCaja.HayPagosEnLinea(ref adoConnection, global::System.Convert.ToInt16(Apartado.iNumCaja), sReferenciaPagoTC);
				int renglon = global::System.Convert.ToInt32(rstArregloPagos.Rows[i]["Renglon"].ToString());
				numPago++;
				decimal cambioME = 0m;
				int monedaCambio = 1;
				decimal tipoCambioCambio = 1m;
				decimal importeME;
				decimal importeMB;
				System.Data.DataTable formasPago = PS_Conexiones.Conexiones.DevuelveDataTable(dbConnection, "SELECT COD_PAG FROM tblFormasPago WHERE COD_FRP=" + codFormaPago + ";");
				if (moneda == 1)
				{
					for (int j = 0; j < formasPago.Rows.Count; j++)
					{
						if (global::System.Convert.ToInt32(formasPago.Rows[j]["COD_PAG"].ToString()) == 2 && hayPagosEnLinea)
						{
							grabarReferenciaTC = true;
						}
						if (numPago == totalPagos)
						{
							totalPago -= cTotCambio;
							saldoCambio = cTotCambio;
							cambioME = cTotCambioME;
							monedaCambio = iMonCambio;
							tipoCambioCambio = cTCCambio;
						}
						else
						{
							saldoCambio = 0m;
						}
					}
					importeME = 0m;
					importeMB = totalPago;
				}
				else
				{
					for (int j = 0; j < formasPago.Rows.Count; j++)
					{
						if (numPago == totalPagos)
						{
							totalPago -= cTotCambio / tipoCambio;
							saldoCambio = cTotCambio;
							cambioME = cTotCambioME;
							monedaCambio = iMonCambio;
							tipoCambioCambio = cTCCambio;
						}
						else
						{
							saldoCambio = 0m;
						}
					}
					importeME = totalPago;
					if (rstArregloPagos.Rows[i]["DIF_TC"].ToString() != "0")
					{
						importeMB = global::System.Convert.ToDecimal(rstArregloPagos.Rows[i]["IMP_MB"].ToString()) - global::System.Convert.ToDecimal(rstArregloPagos.Rows[i]["DIF_TC"].ToString());
					}
					else
					{
						importeMB = totalPago * tipoCambio;
					}
				}
				formasPago.Clear();
				// With bCancelar set, the payments are parsed but never written. Only the online
				// card movement check below still runs.
				if (!bCancelar)
				{
					bool grabado = false;
					int intentosCaja = 0;
					do
					{
						// Here the note folio fills both the document position and the second
						// folio position, and the receivable header folio takes the reference
						// position that GrabaAbono fills with the layaway folio. No OCAJ folio is
						// peeked, checked or consumed.
						if (clsAuxiliarDeCaja.GrabarAuxiliarDeCaja(ref adoConnection, folioNota, MiteVo.Formatos.GenerarFecha(global::System.Convert.ToDateTime(fecha), global::System.Convert.ToByte(ManejadorBaseDatos)), Apartado.sCodCliente, folioNota, referenciaPago, folioDoc, global::System.Convert.ToInt16(codFormaPago), global::System.Convert.ToInt16(moneda), tipoCambio, saldoCambio, importeME, importeMB, concepto, conceptoCep, global::System.Convert.ToInt16(Apartado.iNumCaja), Apartado.sCodUsuario, usuarioAutoriza, MiteVo.Formatos.GenerarHora(global::System.Convert.ToDateTime(hora), global::System.Convert.ToByte(ManejadorBaseDatos)), "OCAJ", folioCaja, importeCargo, porcentajeCargo, tipoCambioCambio, global::System.Convert.ToInt16(monedaCambio), cambioME, global::System.Convert.ToInt16(Apartado.iCajaTurno), "", ref numRefFE, false, false, ref errorAuxiliar, ref errorTarjeta, "", "", "", "", "", "", "", "", ""))
						{
							grabado = true;
						}
						else if (++intentosCaja >= 40)
						{
							adoConnection.Close();
							dbConnection.Close();
							throw new InvalidOperationException("No se pudo grabar el auxiliar de caja");
						}
					}
					while (!grabado);
					if (grabarReferenciaTC)
					{
						// As in GrabaAbono, the card reference is linked to the receivable header
						// folio, not to the note.
						clsAuxiliarDeCaja.GrabarReferenciasFoliosTC(ref adoConnection, global::System.Convert.ToInt16(Apartado.iNumCaja), sReferenciaPagoTC, folioDoc, global::System.Convert.ToInt16(renglon), importeMB, importeCargo, ref mensajeTarjeta, ref errorTarjeta);
					}
				}
			}
			// This runs on both paths, so an online card movement is recorded even when bCancelar
			// skipped the ledger entries.
			if (clsAuxiliarDeCaja.HayPagosEnLinea(ref adoConnection, global::System.Convert.ToInt16(Apartado.iNumCaja), sReferenciaPagoTC))
			{
				clsAuxiliarDeCaja.GrabarMovimientoTarjetaEnLinea(Apartado.sCadenaConexion, ref adoConnection, Apartado.sRutaApp, global::System.Convert.ToInt16(Apartado.iNumCaja), sReferenciaPagoTC, global::System.Convert.ToByte(ManejadorBaseDatos));
			}
			adoConnection.Close();
			dbConnection.Close();
		}

		/// <summary>
		/// Builds the item and ticket arrays from the grid, creates the sales note, marks the
		/// layaway as status 10 with the note folio, moves its receivables onto the note, and
		/// prints the ticket. Every cell read must be non-null, or ToString throws. Returns the
		/// note folio, which may be empty or stale when creation fails.
		/// </summary>
		public string GeneraNV(global::System.Windows.Forms.DataGridView dgvArticulos, global::System.Boolean AlmacenNV, global::System.Decimal TotalParaNV, global::System.Decimal SubTotalNV, global::System.Decimal cIva, global::System.String FolioANV, global::System.Decimal cImpIntNV, global::System.String FOL_DOCApartado)
		{
			// clsDocumentos creates the note and exposes its folio through FolioNotaVenta, and
			// clsTicket prints the ticket for that folio.
			PS_FuncionesVB.clsDocumentos clsDocumentos = new PS_FuncionesVB.clsDocumentos();
			PS_FuncionesVB.clsTicket clsTicket = new PS_FuncionesVB.clsTicket();
			bool reimpresion = false;
			string fecha = DateTime.Now.ToString("yyyy-MM-dd");
			string almacen = "";
			// One connection serves the per-row catalogue lookups and the updates made after the
			// note exists.
			System.Data.Common.DbConnection dbConnection = null;
			dbConnection = PS_Conexiones.Conexiones.Conexion(Apartado.sCadenaConexion, Apartado.bytManejadorBD);
			// The 44 by N and 11 by N layouts are positional, so each index must match what
			// GeneraNotaVenta and ImprimeTicket expect.
			string[,] partidasNota = new string[44, dgvArticulos.Rows.Count];
			string[,] partidasTicket = new string[11, dgvArticulos.Rows.Count];
			// new string[6] starts with nulls, and the loop sets all six to empty strings. With an
			// empty grid they stay null.
			string[] parametrosTicket = new string[6];
			// An empty array of 20 rows and no columns, passed by ref as the order data of the
			// note.
			string[,] seriesNota = new string[20, 0];
			for (int i = 0; i < dgvArticulos.Rows.Count; i++)
			{
				// Cells are read by column name, so the grid must contain every column named here.
				// c6 is the value matched against COD1_ART in every catalogue query below.
				partidasNota[0, i] = dgvArticulos.Rows[i].Cells["c2"].Value.ToString();
				partidasNota[1, i] = dgvArticulos.Rows[i].Cells["c4"].Value.ToString();
				partidasNota[2, i] = dgvArticulos.Rows[i].Cells["PCIO_VEN"].Value.ToString();
				partidasNota[3, i] = dgvArticulos.Rows[i].Cells["IMP1_ART"].Value.ToString();
				partidasNota[4, i] = dgvArticulos.Rows[i].Cells["IMP2_ART"].Value.ToString();
				// Every line gets the seller from Apartado.sCodVendedor.
				partidasNota[5, i] = Apartado.sCodVendedor;
				// When AlmacenNV is set, the warehouse query has no article filter, so every row
				// asks for a warehouse flagged with AP_ALM. Otherwise each row gets
				// Apartado.sAlmacenMercancia.
				if (AlmacenNV)
				{
					// almacen ends up holding the warehouse of the last row, and that warehouse alone
					// picks the branch passed as sCentro.
					almacen = (partidasNota[6, i] = PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT COD_ALM FROM tblCatAlmacenes WHERE AP_ALM <> 0"));
				}
				else
				{
					almacen = (partidasNota[6, i] = Apartado.sAlmacenMercancia);
				}
				partidasNota[7, i] = "0";
				partidasNota[8, i] = "0";
				partidasNota[9, i] = dgvArticulos.Rows[i].Cells["c6"].Value.ToString();
				partidasNota[10, i] = dgvArticulos.Rows[i].Cells["C1"].Value.ToString();
				// The result of this query is discarded.
				PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT POR_DES FROM tblApartadosRen WHERE COD1_ART='" + EscapaTexto(dgvArticulos.Rows[i].Cells["c6"].Value.ToString()) + "' AND REF_DOC='" + EscapaTexto(FOL_DOCApartado) + "'");
				partidasNota[11, i] = dgvArticulos.Rows[i].Cells["cTotFactura"].Value.ToString();
				partidasNota[12, i] = dgvArticulos.Rows[i].Cells["IMPTO_IMP"].Value.ToString();
				partidasNota[13, i] = dgvArticulos.Rows[i].Cells["Gravable"].Value.ToString();
				partidasNota[14, i] = dgvArticulos.Rows[i].Cells["c3"].Value.ToString();
				partidasNota[15, i] = PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT REST_PTOS FROM tblCatArticulos WHERE COD1_ART='" + EscapaTexto(dgvArticulos.Rows[i].Cells["c6"].Value.ToString()) + "'");
				partidasNota[16, i] = "";
				partidasNota[17, i] = "";
				partidasNota[18, i] = "0";
				partidasNota[19, i] = "0";
				partidasNota[20, i] = "0";
				partidasNota[21, i] = "1";
				partidasNota[22, i] = dgvArticulos.Rows[i].Cells["PCIO_ORIG"].Value.ToString();
				partidasNota[23, i] = "";
				partidasNota[24, i] = "";
				partidasNota[25, i] = "";
				partidasNota[26, i] = "";
				partidasNota[27, i] = "";
				partidasNota[28, i] = "";
				partidasNota[29, i] = "0";
				partidasNota[30, i] = "";
				partidasNota[31, i] = "0";
				partidasNota[32, i] = "0";
				// The unit price comes from the pair of article c6 and unit c4.
				partidasNota[33, i] = PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT PRE_UND FROM tblUndCosPreArt WHERE COD1_ART='" + EscapaTexto(dgvArticulos.Rows[i].Cells["c6"].Value.ToString()) + "' AND COD_UND='" + EscapaTexto(dgvArticulos.Rows[i].Cells["c4"].Value.ToString()) + "';");
				partidasNota[34, i] = "";
				partidasNota[35, i] = "";
				partidasNota[36, i] = "";
				// These Convert calls throw when the article is missing from the catalogue,
				// because the query then returns nothing to convert.
				int impuestoLocal = global::System.Convert.ToInt32(PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT IMP_LOCAL FROM tblCatArticulos WHERE COD1_ART='" + EscapaTexto(dgvArticulos.Rows[i].Cells["c6"].Value.ToString()) + "';"));
				int codImpuesto = global::System.Convert.ToInt32(PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT COD_IMP FROM tblCatArticulos WHERE COD1_ART='" + EscapaTexto(dgvArticulos.Rows[i].Cells["c6"].Value.ToString()) + "';"));
				int impuesto2 = global::System.Convert.ToInt32(PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT IMP2_ART FROM tblCatArticulos WHERE COD1_ART='" + EscapaTexto(dgvArticulos.Rows[i].Cells["c6"].Value.ToString()) + "';"));
				// The local tax code read just above selects the tax row whose IMPTE_IMP amount
				// goes into position 40.
				decimal importeImpuestoLocal = global::System.Convert.ToDecimal(PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT IMPTE_IMP FROM tblImpuestos WHERE COD_IMP=" + impuestoLocal + ";"));
				partidasNota[37, i] = impuestoLocal.ToString();
				partidasNota[38, i] = codImpuesto.ToString();
				partidasNota[39, i] = impuesto2.ToString();
				partidasNota[40, i] = importeImpuestoLocal.ToString();
				int monedaArticulo = global::System.Convert.ToInt32(PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT COD_MON FROM tblCatArticulos WHERE COD1_ART='" + EscapaTexto(dgvArticulos.Rows[i].Cells["c6"].Value.ToString()) + "';"));
				// Convert.ToByte accepts only 0 to 255, so a flag stored as -1 throws
				// OverflowException here.
				byte esServicio = global::System.Convert.ToByte(PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT ES_SERVICIO FROM tblCatArticulos WHERE COD1_ART='" + EscapaTexto(dgvArticulos.Rows[i].Cells["c6"].Value.ToString()) + "';"));
				byte manejaCaducidad = global::System.Convert.ToByte(PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT ART_CAD FROM tblCatArticulos WHERE COD1_ART='" + EscapaTexto(dgvArticulos.Rows[i].Cells["c6"].Value.ToString()) + "';"));
				partidasNota[41, i] = monedaArticulo.ToString();
				partidasNota[42, i] = esServicio.ToString();
				partidasNota[43, i] = manejaCaducidad.ToString();
				// The ticket array takes its cells in its own order: c2, c6, c4, PCIO_VEN, Exento,
				// c3 and cTotFactura, with fixed values in the remaining positions.
				partidasTicket[0, i] = dgvArticulos.Rows[i].Cells["c2"].Value.ToString();
				partidasTicket[1, i] = dgvArticulos.Rows[i].Cells["c6"].Value.ToString();
				partidasTicket[2, i] = dgvArticulos.Rows[i].Cells["c4"].Value.ToString();
				partidasTicket[3, i] = dgvArticulos.Rows[i].Cells["PCIO_VEN"].Value.ToString();
				partidasTicket[4, i] = dgvArticulos.Rows[i].Cells["Exento"].Value.ToString();
				partidasTicket[5, i] = dgvArticulos.Rows[i].Cells["c3"].Value.ToString();
				partidasTicket[6, i] = "0";
				partidasTicket[7, i] = "";
				partidasTicket[8, i] = dgvArticulos.Rows[i].Cells["cTotFactura"].Value.ToString();
				partidasTicket[9, i] = "";
				partidasTicket[10, i] = "";
				parametrosTicket[0] = "";
				parametrosTicket[1] = "";
				parametrosTicket[2] = "";
				parametrosTicket[3] = "";
				parametrosTicket[4] = "";
				parametrosTicket[5] = "";
			}
			// GeneraNotaVenta and ImprimeTicket take their arrays as ref Array, so each typed
			// array is first held in an Array variable.
			Array forValidacion = partidasNota;
			Array pObjectRegistro = partidasTicket;
			Array pParametrosFormasPago = parametrosTicket;
			Array valoresOrdenCompra = seriesNota;
			// An empty 2 by 0 array of per-form amounts, passed by ref to ImprimeTicket.
			Array importesporFormaVtaEmp = new string[2, 0];
			string sCentro = PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT COD_SUCU FROM tblCatAlmacenes WHERE COD_ALM='" + EscapaTexto(almacen) + "'");
			short ArticulosBorrados = 0;
			// The note gets the customer, today's date, TotalParaNV, SubTotalNV, cIva and
			// cImpIntNV, and the item array and order data are passed by ref. ArticulosBorrados is
			// also passed by ref, so the call can change it.
			if (clsDocumentos.GeneraNotaVenta(Apartado.sCadenaConexion, 1, 1, Apartado.bFacEmp, Apartado.sCodCliente, global::System.Convert.ToDateTime(fecha), TotalParaNV, ref forValidacion, global::System.Convert.ToInt16(Apartado.iNumCaja), SubTotalNV, cIva, cImpIntNV, Apartado.sCodUsuario, "", sCentro, 0m, 0m, true, "", "", ref valoresOrdenCompra, "", ref ArticulosBorrados))
			{
				// The layaway header keyed by FolioANV gets status 10 and the new note folio.
				PS_Conexiones.Conexiones.EjecutaSentencia(dbConnection, "UPDATE tblApartadosEnc SET FOLIO_NVEN='" + EscapaTexto(clsDocumentos.FolioNotaVenta) + "', STS_DOC=10 WHERE REF_DOC='" + EscapaTexto(FolioANV) + "';");
				// These are the receivable lines written by GrabaAbono and GrabaAbonoFinal with
				// FOL_REF set to the layaway reference.
				System.Data.DataTable abonos = PS_Conexiones.Conexiones.DevuelveDataTable(dbConnection, "SELECT FOL_DOC FROM tblRenCargosAbonos WHERE FOL_REF='" + EscapaTexto(FolioANV) + "';");
				foreach (System.Data.DataRow abono in abonos.Rows)
				{
					// Zeroes the open balance of every instalment tied to the layaway, since the
					// debt now lives on the note.
					PS_Conexiones.Conexiones.EjecutaSentencia(dbConnection, "UPDATE tblEncCargosAbonos SET SAL_DOC = 0 WHERE FOL_DOC='" + EscapaTexto(abono["FOL_DOC"].ToString()) + "';");
				}
				// Must run before FOL_REF is repointed. CargoNota reads the header saved last in
				// Apartado.sFolioDocNota.
				CargoNota(clsDocumentos.FolioNotaVenta, FOL_DOCApartado);
				PS_Conexiones.Conexiones.EjecutaSentencia(dbConnection, "UPDATE tblRenCargosAbonos SET FOL_REF='" + EscapaTexto(clsDocumentos.FolioNotaVenta) + "' WHERE FOL_REF='" + EscapaTexto(FolioANV) + "';");
				// The layaway's own tax total is read by FolioANV and then copied onto the note
				// below.
				decimal ivaApartado = global::System.Convert.ToDecimal(PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT IVA_DOC FROM tblApartadosEnc WHERE REF_DOC='" + EscapaTexto(FolioANV) + "';"));
				// An UPDATE sent through a value-returning call. The layaway tax total replaces
				// the tax total on the note.
				PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "UPDATE tblGralVentas SET IVA_DOC=" + ivaApartado + " WHERE REF_DOC='" + EscapaTexto(clsDocumentos.FolioNotaVenta) + "';");
				Array pArregloTotalCapturaPagos = new string[11, 0];
				string sImpuestos = "";
				string sContpaq = "";
				string sNombreImpuestoExento = "";
				// The ticket prints the note folio with the line array built above.
				// pArregloTotalCapturaPagos is empty, so no payment detail is passed.
				clsTicket.ImprimeTicket(Apartado.sCadenaConexion, Apartado.bytManejadorBD, Apartado.sRutaApp, clsDocumentos.FolioNotaVenta, ref importesporFormaVtaEmp, Apartado.sCodVendedor, global::System.Convert.ToInt16(Apartado.iNumCaja), 0, 0m, 0m, 0m, 1, ref pObjectRegistro, ref pParametrosFormasPago, ref reimpresion, ref pArregloTotalCapturaPagos, ref sImpuestos, ref sContpaq, ref sNombreImpuestoExento, ref Apartado.sVersionExe);
			}
			else
			{
				// When this runs, the instalment's receivable records and the balance update are
				// already saved, and the layaway keeps its status without a note folio.
				// GrabaAbonoFinal then goes on to write ledger entries against the folio returned
				// here.
				global::System.Windows.Forms.MessageBox.Show("Cuenta saldada, pero no se pudo generar la nota de venta", "Abonos", global::System.Windows.Forms.MessageBoxButtons.OK, global::System.Windows.Forms.MessageBoxIcon.Asterisk);
			}
			dbConnection.Close();
			// FolioNotaVenta is returned on both paths. After a failure it holds whatever
			// clsDocumentos left there.
			return clsDocumentos.FolioNotaVenta;
		}

		/// <summary>
		/// The same as GeneraNV, but it reads the grid columns prefixed with c and passes 0 as the
		/// note's tax. Column 10 is fixed at "0".
		/// </summary>
		public string GeneraNVCancelar(global::System.Windows.Forms.DataGridView dgvArticulos, global::System.Boolean AlmacenNV, global::System.Decimal TotalParaNV, global::System.Decimal SubTotalNV, global::System.String FolioANV, global::System.Decimal cImpIntNV, global::System.String FOL_DOCApartado)
		{
			PS_FuncionesVB.clsDocumentos clsDocumentos = new PS_FuncionesVB.clsDocumentos();
			PS_FuncionesVB.clsTicket clsTicket = new PS_FuncionesVB.clsTicket();
			bool reimpresion = false;
			string fecha = DateTime.Now.ToString("yyyy-MM-dd");
			string almacen = "";
			System.Data.Common.DbConnection dbConnection = null;
			dbConnection = PS_Conexiones.Conexiones.Conexion(Apartado.sCadenaConexion, Apartado.bytManejadorBD);
			// The same arrays and positional layout as GeneraNV, filled from the grid's prefixed
			// columns.
			string[,] partidasNota = new string[44, dgvArticulos.Rows.Count];
			string[,] partidasTicket = new string[11, dgvArticulos.Rows.Count];
			string[] parametrosTicket = new string[6];
			string[,] seriesNota = new string[20, 0];
			for (int i = 0; i < dgvArticulos.Rows.Count; i++)
			{
				// The columns read here are the prefixed set: cc2, cc4, cc6, cc3, ccTotFactura and
				// the cPCIO, cIMP, cGravable and cExento cells. cc6 is the value matched against
				// COD1_ART.
				partidasNota[0, i] = dgvArticulos.Rows[i].Cells["cc2"].Value.ToString();
				partidasNota[1, i] = dgvArticulos.Rows[i].Cells["cc4"].Value.ToString();
				partidasNota[2, i] = dgvArticulos.Rows[i].Cells["cPCIO_VEN"].Value.ToString();
				partidasNota[3, i] = dgvArticulos.Rows[i].Cells["cIMP1_ART"].Value.ToString();
				partidasNota[4, i] = dgvArticulos.Rows[i].Cells["cIMP2_ART"].Value.ToString();
				partidasNota[5, i] = Apartado.sCodVendedor;
				if (AlmacenNV)
				{
					almacen = (partidasNota[6, i] = PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT COD_ALM FROM tblCatAlmacenes WHERE AP_ALM <> 0"));
				}
				else
				{
					almacen = (partidasNota[6, i] = Apartado.sAlmacenMercancia);
				}
				partidasNota[7, i] = "0";
				partidasNota[8, i] = "0";
				partidasNota[9, i] = dgvArticulos.Rows[i].Cells["cc6"].Value.ToString();
				// Position 10 gets "0", where GeneraNV copies the C1 cell.
				partidasNota[10, i] = "0";
				PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT POR_DES FROM tblApartadosRen WHERE COD1_ART='" + EscapaTexto(dgvArticulos.Rows[i].Cells["cc6"].Value.ToString()) + "' AND REF_DOC='" + EscapaTexto(FOL_DOCApartado) + "'");
				partidasNota[11, i] = dgvArticulos.Rows[i].Cells["ccTotFactura"].Value.ToString();
				partidasNota[12, i] = dgvArticulos.Rows[i].Cells["cIMPTO_IMP"].Value.ToString();
				partidasNota[13, i] = dgvArticulos.Rows[i].Cells["cGravable"].Value.ToString();
				partidasNota[14, i] = dgvArticulos.Rows[i].Cells["cc3"].Value.ToString();
				partidasNota[15, i] = PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT REST_PTOS FROM tblCatArticulos WHERE COD1_ART='" + EscapaTexto(dgvArticulos.Rows[i].Cells["cc6"].Value.ToString()) + "'");
				partidasNota[16, i] = "";
				partidasNota[17, i] = "";
				partidasNota[18, i] = "0";
				partidasNota[19, i] = "0";
				partidasNota[20, i] = "0";
				partidasNota[21, i] = "1";
				partidasNota[22, i] = dgvArticulos.Rows[i].Cells["cPCIO_ORIG"].Value.ToString();
				partidasNota[23, i] = "";
				partidasNota[24, i] = "";
				partidasNota[25, i] = "";
				partidasNota[26, i] = "";
				partidasNota[27, i] = "";
				partidasNota[28, i] = "";
				partidasNota[29, i] = "0";
				partidasNota[30, i] = "";
				partidasNota[31, i] = "0";
				partidasNota[32, i] = "0";
				partidasNota[33, i] = PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT PRE_UND FROM tblUndCosPreArt WHERE COD1_ART='" + EscapaTexto(dgvArticulos.Rows[i].Cells["cc6"].Value.ToString()) + "' AND COD_UND='" + EscapaTexto(dgvArticulos.Rows[i].Cells["cc4"].Value.ToString()) + "';");
				partidasNota[34, i] = "";
				partidasNota[35, i] = "";
				partidasNota[36, i] = "";
				int impuestoLocal = global::System.Convert.ToInt32(PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT IMP_LOCAL FROM tblCatArticulos WHERE COD1_ART='" + EscapaTexto(dgvArticulos.Rows[i].Cells["cc6"].Value.ToString()) + "';"));
				int codImpuesto = global::System.Convert.ToInt32(PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT COD_IMP FROM tblCatArticulos WHERE COD1_ART='" + EscapaTexto(dgvArticulos.Rows[i].Cells["cc6"].Value.ToString()) + "';"));
				int impuesto2 = global::System.Convert.ToInt32(PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT IMP2_ART FROM tblCatArticulos WHERE COD1_ART='" + EscapaTexto(dgvArticulos.Rows[i].Cells["cc6"].Value.ToString()) + "';"));
				decimal importeImpuestoLocal = global::System.Convert.ToDecimal(PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT IMPTE_IMP FROM tblImpuestos WHERE COD_IMP=" + impuestoLocal + ";"));
				partidasNota[37, i] = impuestoLocal.ToString();
				partidasNota[38, i] = codImpuesto.ToString();
				partidasNota[39, i] = impuesto2.ToString();
				partidasNota[40, i] = importeImpuestoLocal.ToString();
				int monedaArticulo = global::System.Convert.ToInt32(PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT COD_MON FROM tblCatArticulos WHERE COD1_ART='" + EscapaTexto(dgvArticulos.Rows[i].Cells["cc6"].Value.ToString()) + "';"));
				byte esServicio = global::System.Convert.ToByte(PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT ES_SERVICIO FROM tblCatArticulos WHERE COD1_ART='" + EscapaTexto(dgvArticulos.Rows[i].Cells["cc6"].Value.ToString()) + "';"));
				byte manejaCaducidad = global::System.Convert.ToByte(PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT ART_CAD FROM tblCatArticulos WHERE COD1_ART='" + EscapaTexto(dgvArticulos.Rows[i].Cells["cc6"].Value.ToString()) + "';"));
				partidasNota[41, i] = monedaArticulo.ToString();
				partidasNota[42, i] = esServicio.ToString();
				partidasNota[43, i] = manejaCaducidad.ToString();
				partidasTicket[0, i] = dgvArticulos.Rows[i].Cells["cc2"].Value.ToString();
				partidasTicket[1, i] = dgvArticulos.Rows[i].Cells["cc6"].Value.ToString();
				partidasTicket[2, i] = dgvArticulos.Rows[i].Cells["cc4"].Value.ToString();
				partidasTicket[3, i] = dgvArticulos.Rows[i].Cells["cPCIO_VEN"].Value.ToString();
				partidasTicket[4, i] = dgvArticulos.Rows[i].Cells["cExento"].Value.ToString();
				partidasTicket[5, i] = dgvArticulos.Rows[i].Cells["cc3"].Value.ToString();
				partidasTicket[6, i] = "0";
				partidasTicket[7, i] = "";
				partidasTicket[8, i] = dgvArticulos.Rows[i].Cells["ccTotFactura"].Value.ToString();
				partidasTicket[9, i] = "";
				partidasTicket[10, i] = "";
				parametrosTicket[0] = "";
				parametrosTicket[1] = "";
				parametrosTicket[2] = "";
				parametrosTicket[3] = "";
				parametrosTicket[4] = "";
				parametrosTicket[5] = "";
			}
			Array forValidacion = partidasNota;
			Array pObjectRegistro = partidasTicket;
			Array pParametrosFormasPago = parametrosTicket;
			Array valoresOrdenCompra = seriesNota;
			Array importesporFormaVtaEmp = new string[2, 0];
			string sCentro = PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT COD_SUCU FROM tblCatAlmacenes WHERE COD_ALM='" + EscapaTexto(almacen) + "'");
			short ArticulosBorrados = 0;
			// The tax argument is 0 here, yet the layaway's tax total is still copied onto
			// tblGralVentas after the note exists.
			if (clsDocumentos.GeneraNotaVenta(Apartado.sCadenaConexion, 1, 1, Apartado.bFacEmp, Apartado.sCodCliente, global::System.Convert.ToDateTime(fecha), TotalParaNV, ref forValidacion, global::System.Convert.ToInt16(Apartado.iNumCaja), SubTotalNV, 0m, cImpIntNV, Apartado.sCodUsuario, "", sCentro, 0m, 0m, true, "", "", ref valoresOrdenCompra, "", ref ArticulosBorrados))
			{
				PS_Conexiones.Conexiones.EjecutaSentencia(dbConnection, "UPDATE tblApartadosEnc SET FOLIO_NVEN='" + EscapaTexto(clsDocumentos.FolioNotaVenta) + "', STS_DOC=10 WHERE REF_DOC='" + EscapaTexto(FolioANV) + "';");
				System.Data.DataTable abonos = PS_Conexiones.Conexiones.DevuelveDataTable(dbConnection, "SELECT FOL_DOC FROM tblRenCargosAbonos WHERE FOL_REF='" + EscapaTexto(FolioANV) + "';");
				foreach (System.Data.DataRow abono in abonos.Rows)
				{
					PS_Conexiones.Conexiones.EjecutaSentencia(dbConnection, "UPDATE tblEncCargosAbonos SET SAL_DOC = 0 WHERE FOL_DOC='" + EscapaTexto(abono["FOL_DOC"].ToString()) + "';");
				}
				// The same order as in GeneraNV: the charge is written before the instalment lines
				// are repointed from the layaway to the note.
				CargoNota(clsDocumentos.FolioNotaVenta, FOL_DOCApartado);
				PS_Conexiones.Conexiones.EjecutaSentencia(dbConnection, "UPDATE tblRenCargosAbonos SET FOL_REF='" + EscapaTexto(clsDocumentos.FolioNotaVenta) + "' WHERE FOL_REF='" + EscapaTexto(FolioANV) + "';");
				decimal ivaApartado = global::System.Convert.ToDecimal(PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT IVA_DOC FROM tblApartadosEnc WHERE REF_DOC='" + EscapaTexto(FolioANV) + "';"));
				PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "UPDATE tblGralVentas SET IVA_DOC=" + ivaApartado + " WHERE REF_DOC='" + EscapaTexto(clsDocumentos.FolioNotaVenta) + "';");
				Array pArregloTotalCapturaPagos = new string[11, 0];
				string sImpuestos = "";
				string sContpaq = "";
				string sNombreImpuestoExento = "";
				clsTicket.ImprimeTicket(Apartado.sCadenaConexion, Apartado.bytManejadorBD, Apartado.sRutaApp, clsDocumentos.FolioNotaVenta, ref importesporFormaVtaEmp, Apartado.sCodVendedor, global::System.Convert.ToInt16(Apartado.iNumCaja), 0, 0m, 0m, 0m, 1, ref pObjectRegistro, ref pParametrosFormasPago, ref reimpresion, ref pArregloTotalCapturaPagos, ref sImpuestos, ref sContpaq, ref sNombreImpuestoExento, ref Apartado.sVersionExe);
			}
			else
			{
				global::System.Windows.Forms.MessageBox.Show("Cuenta saldada, pero no se pudo generar la nota de venta", "Abonos", global::System.Windows.Forms.MessageBoxButtons.OK, global::System.Windows.Forms.MessageBoxIcon.Asterisk);
			}
			dbConnection.Close();
			return clsDocumentos.FolioNotaVenta;
		}

		/// <summary>
		/// Inserts a NCAR/CCLI charge for the new note. It copies its fields from the last saved
		/// instalment header and uses the layaway's TOT_DOC as the amount. It needs at least one
		/// matching row; Rows[0] throws if none is found.
		/// </summary>
		private void CargoNota(string Folio, string FOL_DOCApartado)
		{
			System.Data.Common.DbConnection dbConnection = null;
			dbConnection = PS_Conexiones.Conexiones.Conexion(Apartado.sCadenaConexion, Apartado.bytManejadorBD);
			// sFolioDocNota holds the header saved last by GrabaAbono or GrabaAbonoFinal in this
			// process. The charge therefore copies customer, user, tax, branch, register and flags
			// from that instalment.
			System.Data.DataTable encAbono = PS_Conexiones.Conexiones.DevuelveDataTable(dbConnection, "SELECT * FROM tblEncCargosAbonos WHERE FOL_DOC='" + EscapaTexto(Apartado.sFolioDocNota) + "';");
			// The charge uses the note folio itself as FOL_DOC, which links it to the note by
			// folio.
			string folioDoc = Folio;
			// The CCLI general folio is only peeked here and is consumed after the insert, with no
			// existence check or retry in between.
			string folioGral = objFolios.RegresaFolioGrl(false, "CCLI", Apartado.sCadenaConexion);
			string concepto = "NCAR";
			string codCliente = encAbono.Rows[0]["COD_CLI"].ToString();
			DateTime fechaDoc = global::System.Convert.ToDateTime(encAbono.Rows[0]["FEC_DOC"].ToString());
			string horaDoc = encAbono.Rows[0]["HORA_DOC"].ToString();
			string codUsuario = encAbono.Rows[0]["COD_USU"].ToString();
			short codStatus = global::System.Convert.ToInt16(encAbono.Rows[0]["COD_STS"].ToString());
			decimal importeImpuesto = global::System.Convert.ToDecimal(encAbono.Rows[0]["IVA_DOC"].ToString());
			string conceptoCep = "NVEN";
			string conceptoGral = "CCLI";
			string nota = encAbono.Rows[0]["NOTA"].ToString();
			// The amount is the layaway total, not the instalment amount. For example, a layaway
			// of 1000 paid in four instalments of 250 gets a charge of 1000.
			decimal totalApartado = global::System.Convert.ToDecimal(PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT TOT_DOC FROM tblApartadosEnc WHERE REF_DOC='" + EscapaTexto(FOL_DOCApartado) + "';"));
			DateTime fechaReg = global::System.Convert.ToDateTime(encAbono.Rows[0]["FEC_REG"].ToString());
			// The charge is stored with no open balance.
			decimal saldoDoc = new decimal(0);
			decimal porcentajeImpuesto = global::System.Convert.ToDecimal(encAbono.Rows[0]["POR_IMP"].ToString());
			long plazoPago = global::System.Convert.ToInt64(encAbono.Rows[0]["PLA_PAG"].ToString());
			short caja = global::System.Convert.ToInt16(encAbono.Rows[0]["COD_CAJ"].ToString());
			string sucursal = encAbono.Rows[0]["COD_SUCU"].ToString();
			short contabilizado = global::System.Convert.ToInt16(encAbono.Rows[0]["CONTAB"].ToString());
			string folioLiquidacion = encAbono.Rows[0]["FOL_LIQ"].ToString();
			short enviado = global::System.Convert.ToInt16(encAbono.Rows[0]["ENVIADO"].ToString());
			// Dates go in as literal yyyy-MM-dd strings here, unlike the other inserts, which
			// format them through GenerarFecha.
			PS_Conexiones.Conexiones.EjecutaSentencia(dbConnection, "INSERT INTO tblEncCargosAbonos (FOL_DOC, FOL_GRL, COD_CON, COD_CLI, FEC_DOC, HORA_DOC, COD_USU, COD_STS, IVA_DOC, CON_CEP, CON_GRL, NOTA, IMP_DOC, FEC_REG, SAL_DOC, POR_IMP, PLA_PAG, COD_CAJ, COD_SUCU, CONTAB, FOL_LIQ, ENVIADO, CONF_CFDI,FOL_FACT) VALUES ('" + EscapaTexto(folioDoc) + "', '" + EscapaTexto(folioGral) + "', '" + concepto + "', '" + EscapaTexto(codCliente) + "', '" + fechaDoc.ToString("yyyy-MM-dd") + "', '" + EscapaTexto(horaDoc) + "', '" + EscapaTexto(codUsuario) + "', " + codStatus + ", " + importeImpuesto + ", '" + conceptoCep + "', '" + conceptoGral + "', '" + EscapaTexto(nota) + "', " + totalApartado + ", '" + fechaReg.ToString("yyyy-MM-dd") + "', " + saldoDoc + ", " + porcentajeImpuesto + ", " + plazoPago + ", " + caja + ", '" + EscapaTexto(sucursal) + "', " + contabilizado + ", '" + EscapaTexto(folioLiquidacion) + "', " + enviado + ", '', '');");
			// Consumed whatever the insert did, since EjecutaSentencia is called here without a
			// row-count argument.
			objFolios.RegresaFolioGrl(true, "CCLI", Apartado.sCadenaConexion);
		}

		/// <summary>
		/// Takes one instalment. With bCancelar set, it records a single cash row for the full
		/// amount; otherwise it uses whatever the capture screen returns. Returns false when the
		/// screen is dismissed or the save throws, as it does when GrabaAbono gives up after its
		/// message.
		/// </summary>
		public bool Pago(global::System.Int32 CodigoImpuesto, global::System.String fecha, global::System.String nombrecliente, global::System.String FOL_DOC, global::System.String FOL_REF, global::System.Decimal TotalImporteAbono, global::System.Decimal SaldoDelAbono)
		{
			bool result = false;
			string pTCCuenta = "";
			string pTCPassword = "";
			string sitioTC = "";
			string llaveTC = "";
			string empresaTC = "";
			bool pNoMultiplesPagos = false;
			short pTiempoDeEspera = 0;
			System.Data.Common.DbConnection dbConnection = null;
			// This connection only reads settings for the capture screen. The save itself opens
			// its own connections inside GrabaAbono.
			dbConnection = PS_Conexiones.Conexiones.Conexion(Apartado.sCadenaConexion, Apartado.bytManejadorBD);
			// Card site settings are read only when the database engine code is not 2 and the card
			// service is enabled.
			if (Apartado.bytManejadorBD != 2)
			{
				// TC_SERVICIO is converted with ToInt16. When the service is off, or when the
				// engine code is 2, the site, key and company stay empty strings.
				if (global::System.Convert.ToInt16(PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT TC_SERVICIO FROM tblParametrosGenerales")) != 0)
				{
					sitioTC = PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT TC_IDSITIO FROM tblParametrosGenerales");
					llaveTC = PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT TC_KEY FROM tblParametrosGenerales");
					empresaTC = PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT TC_EMPRESA FROM tblParametrosGenerales");
				}
			}
			// When an electronic-services user exists, it becomes the account passed to the
			// capture screen, and its stored password is passed through clsRegistros.Desencriptar
			// first.
			string usuarioPSE = PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT PSE_USUARIO FROM tblServiciosElec");
			if (global::System.Convert.ToString(usuarioPSE) != "")
			{
				pTCCuenta = usuarioPSE;
				string pPassWord = PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT PSE_PASSWORD FROM tblServiciosElec");
				PSRegistros.clsRegistros clsRegistros = new PSRegistros.clsRegistros();
				pTCPassword = clsRegistros.Desencriptar(pPassWord);
			}
			else
			{
				pTCCuenta = "";
				pTCPassword = "";
			}
			result = false;
			// Columns added by name alone are string columns, so every value, including the
			// register number and decimals, is stored as text and converted back by GrabaAbono.
			System.Data.DataTable pDT = new global::System.Data.DataTable();
			pDT.Columns.Add("NUM_CAJ");
			pDT.Columns.Add("COD_FRP");
			pDT.Columns.Add("REF_PAG");
			pDT.Columns.Add("MON_PAG");
			pDT.Columns.Add("TIP_CAM");
			pDT.Columns.Add("TOT_PAG");
			pDT.Columns.Add("TOT_PAG_PTOS");
			pDT.Columns.Add("TOT_APA");
			pDT.Columns.Add("USU_AUT");
			pDT.Columns.Add("IMP_CAR");
			pDT.Columns.Add("POR_CAR");
			pDT.Columns.Add("RENGLON");
			pDT.Columns.Add("IMP_MB");
			pDT.Columns.Add("DIF_TC");
			pDT.Columns.Add("NUM_REF_FE");
			pDT.Columns.Add("REFER_TARJETA");
			pDT.Columns.Add("ANTICIPO");
			// The 17 values follow the column order of pDT.
			object[] renglonPago = new object[17];
			if (bCancelar)
			{
				try
				{
					// Payment form 1, currency 1, exchange rate 1, row 1, with no exchange
					// difference and no change.
					renglonPago = new object[17]
					{
						Apartado.iNumCaja,
						"1",
						"",
						"1",
						"1",
						TotalImporteAbono,
						"",
						TotalImporteAbono,
						"",
						"0",
						"0",
						"1",
						TotalImporteAbono,
						"0",
						"",
						"",
						"0"
					};
					pDT.Rows.Add(renglonPago);
					// iTipo 2 keeps the payment as open balance on the header. A rate of 1, zero
					// change and an empty card reference are passed, and GrabaAbono skips the cash
					// ledger because bCancelar is set.
					GrabaAbono(2, TotalImporteAbono, CodigoImpuesto, fecha, nombrecliente, FOL_DOC, FOL_REF, SaldoDelAbono, pDT, 1m, 0m, 0m, 1, global::System.Convert.ToInt16(Apartado.bytManejadorBD), "");
					result = true;
				}
				catch
				{
					result = false;
				}
			}
			else
			{
				Array arregloTotalCapturaPagos = new string[0, 0];
				PS_CapturaPagos.clsFrmPVCapturaPago clsFrmPVCapturaPago = new PS_CapturaPagos.clsFrmPVCapturaPago();
				// A TC_SERVICIO of "0" gives 0, and any other text is converted to a byte. A value
				// outside 0 to 255, or one that is not numeric, throws before the screen opens.
				byte pUtilizaTarjeta = (PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT TC_SERVICIO FROM tblParametrosGenerales") == "0") ? global::System.Convert.ToByte(0) : global::System.Convert.ToByte(PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT TC_SERVICIO FROM tblParametrosGenerales"));
				// The connection closes here, and dbConnection.Close near the end of PagoFinal is
				// not reached on this path.
				dbConnection.Close();
				// The screen is opened for an instalment of TotalImporteAbono in collection mode.
				// The captured rows come back through rstArregloPago, and the change and card
				// reference through its properties.
				clsFrmPVCapturaPago.Show(Apartado.sCadenaConexion, Apartado.bEsDependencia, Apartado.sRutaApp, Apartado.sRutaApp + "\\Temp\\PS_PVManual.pdf", PS_CapturaPagos.PSTipoDeTransaccionCaja.ABONO_APARTADO, global::System.Convert.ToInt16(Apartado.iNumCaja), Apartado.bTarjetaEnLineaActiva, pUtilizaTarjeta, sitioTC, llaveTC, empresaTC, Apartado.sCodCliente, TotalImporteAbono, Apartado.sCodVendedor, Apartado.sCodVendedor, PS_CapturaPagos.PSEdicionCaja.CajaCobranza, ref arregloTotalCapturaPagos, pTCCuenta, pTCPassword, pTiempoDeEspera, pNoMultiplesPagos, "", "");
				// When Modifica is false, no payments were accepted and nothing is saved.
				if (clsFrmPVCapturaPago.Modifica)
				{
					ADODB.Recordset rstArregloPago = clsFrmPVCapturaPago.rstArregloPago;
					// GetString reads from the current record, so the recordset is moved to its
					// start first.
					rstArregloPago.MoveFirst();
					// Fields are separated by spaces and rows by CR. A value containing a space
					// shifts every later field, and a row with fewer than 17 fields throws.
					string pagos = rstArregloPago.GetString(ADODB.StringFormatEnum.adClipString, rstArregloPago.RecordCount, " ", "", "");
					string[] renglones = pagos.Split('\r');
					for (int i = 0; i < rstArregloPago.RecordCount; i++)
					{
						string[] campos = renglones[i].Split(' ');
						for (int j = 0; j < 17; j++)
						{
							renglonPago[j] = campos[j];
						}
						// renglonPago is reused for every row. Rows.Add copies its values into a
						// new DataRow, so later rows do not change earlier ones.
						pDT.Rows.Add(renglonPago);
					}
					try
					{
						// The change amount, its foreign equivalent, the change currency and rate,
						// and the card reference come from the screen. GrabaAbono charges the
						// change against the last payment row.
						GrabaAbono(2, TotalImporteAbono, CodigoImpuesto, fecha, nombrecliente, FOL_DOC, FOL_REF, SaldoDelAbono, pDT, clsFrmPVCapturaPago.TCCambio, clsFrmPVCapturaPago.TotalCambio, clsFrmPVCapturaPago.TotalCambioME, clsFrmPVCapturaPago.MonedaCambio, global::System.Convert.ToInt16(Apartado.bytManejadorBD), clsFrmPVCapturaPago.ReferenciaPacificTC);
						result = true;
					}
					catch
					{
						result = false;
					}
				}
				else
				{
					result = false;
				}
			}
			return result;
		}

		/// <summary>
		/// The final-instalment counterpart of Pago. It calls GrabaAbonoFinal, so a success also
		/// creates the note and prints the ticket. A save that throws returns false.
		/// </summary>
		public bool PagoFinal(global::System.Int32 CodigoImpuesto, global::System.String fecha, global::System.String nombrecliente, global::System.String FOL_DOC, global::System.String FOL_REF, global::System.Decimal TotalImporteAbono, global::System.Decimal SaldoDelAbono, global::System.Windows.Forms.DataGridView dgvArticulos, global::System.Boolean AlmacenNV, global::System.Decimal TotalParaNV, global::System.Decimal SubTotalNV, global::System.Decimal cIva, global::System.String FolioANV, global::System.Decimal cImpIntNV)
		{
			bool result = false;
			string pTCCuenta = "";
			string pTCPassword = "";
			string sitioTC = "";
			string llaveTC = "";
			string empresaTC = "";
			bool pNoMultiplesPagos = false;
			short pTiempoDeEspera = 0;
			System.Data.Common.DbConnection dbConnection = null;
			// Unlike in Pago, this connection stays open through the capture screen and the save,
			// and it is closed once at the end on every path.
			dbConnection = PS_Conexiones.Conexiones.Conexion(Apartado.sCadenaConexion, Apartado.bytManejadorBD);
			if (Apartado.bytManejadorBD != 2)
			{
				if (global::System.Convert.ToInt16(PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT TC_SERVICIO FROM tblParametrosGenerales")) != 0)
				{
					sitioTC = PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT TC_IDSITIO FROM tblParametrosGenerales");
					llaveTC = PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT TC_KEY FROM tblParametrosGenerales");
					empresaTC = PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT TC_EMPRESA FROM tblParametrosGenerales");
				}
			}
			string usuarioPSE = PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT PSE_USUARIO FROM tblServiciosElec");
			if (global::System.Convert.ToString(usuarioPSE) != "")
			{
				pTCCuenta = usuarioPSE;
				string pPassWord = PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT PSE_PASSWORD FROM tblServiciosElec");
				PSRegistros.clsRegistros clsRegistros = new PSRegistros.clsRegistros();
				pTCPassword = clsRegistros.Desencriptar(pPassWord);
			}
			else
			{
				pTCCuenta = "";
				pTCPassword = "";
			}
			result = false;
			System.Data.DataTable pDT = new global::System.Data.DataTable();
			pDT.Columns.Add("NUM_CAJ");
			pDT.Columns.Add("COD_FRP");
			pDT.Columns.Add("REF_PAG");
			pDT.Columns.Add("MON_PAG");
			pDT.Columns.Add("TIP_CAM");
			pDT.Columns.Add("TOT_PAG");
			pDT.Columns.Add("TOT_PAG_PTOS");
			pDT.Columns.Add("TOT_APA");
			pDT.Columns.Add("USU_AUT");
			pDT.Columns.Add("IMP_CAR");
			pDT.Columns.Add("POR_CAR");
			pDT.Columns.Add("RENGLON");
			pDT.Columns.Add("IMP_MB");
			pDT.Columns.Add("DIF_TC");
			pDT.Columns.Add("NUM_REF_FE");
			pDT.Columns.Add("REFER_TARJETA");
			pDT.Columns.Add("ANTICIPO");
			object[] renglonPago = new object[17];
			if (bCancelar)
			{
				// The same single row as in Pago: payment form 1, currency 1, rate 1, row 1, with
				// the full amount as TOT_PAG, TOT_APA and IMP_MB and no exchange difference.
				renglonPago = new object[17]
				{
					Apartado.iNumCaja,
					"1",
					"",
					"1",
					"1",
					TotalImporteAbono,
					"",
					TotalImporteAbono,
					"",
					"0",
					"0",
					"1",
					TotalImporteAbono,
					"0",
					"",
					"",
					"0"
				};
				pDT.Rows.Add(renglonPago);
				try
				{
					// Because bCancelar is set, GrabaAbonoFinal builds the note with
					// GeneraNVCancelar and writes no ledger entries.
					GrabaAbonoFinal(2, TotalImporteAbono, CodigoImpuesto, fecha, nombrecliente, FOL_DOC, FOL_REF, SaldoDelAbono, pDT, 1m, 0m, 0m, 1, global::System.Convert.ToInt16(Apartado.bytManejadorBD), "", dgvArticulos, AlmacenNV, TotalParaNV, SubTotalNV, cIva, FolioANV, cImpIntNV);
					result = true;
				}
				catch
				{
					result = false;
				}
			}
			else
			{
				result = false;
				Array arregloTotalCapturaPagos = new string[0, 0];
				PS_CapturaPagos.clsFrmPVCapturaPago clsFrmPVCapturaPago = new PS_CapturaPagos.clsFrmPVCapturaPago();
				// The same TC_SERVICIO rule as in Pago, so a value that does not fit a byte throws
				// here before the screen opens.
				byte pUtilizaTarjeta = (PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT TC_SERVICIO FROM tblParametrosGenerales") == "0") ? global::System.Convert.ToByte(0) : global::System.Convert.ToByte(PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT TC_SERVICIO FROM tblParametrosGenerales"));
				clsFrmPVCapturaPago.Show(Apartado.sCadenaConexion, Apartado.bEsDependencia, Apartado.sRutaApp, Apartado.sRutaApp + "\\Temp\\PS_PVManual.pdf", PS_CapturaPagos.PSTipoDeTransaccionCaja.ABONO_APARTADO, global::System.Convert.ToInt16(Apartado.iNumCaja), Apartado.bTarjetaEnLineaActiva, pUtilizaTarjeta, sitioTC, llaveTC, empresaTC, Apartado.sCodCliente, TotalImporteAbono, Apartado.sCodVendedor, Apartado.sCodVendedor, PS_CapturaPagos.PSEdicionCaja.CajaCobranza, ref arregloTotalCapturaPagos, pTCCuenta, pTCPassword, pTiempoDeEspera, pNoMultiplesPagos, "", "");
				if (clsFrmPVCapturaPago.Modifica)
				{
					ADODB.Recordset rstArregloPago = clsFrmPVCapturaPago.rstArregloPago;
					rstArregloPago.MoveFirst();
					string pagos = rstArregloPago.GetString(ADODB.StringFormatEnum.adClipString, rstArregloPago.RecordCount, " ", "", "");
					string[] renglones = pagos.Split('\r');
					for (int i = 0; i < rstArregloPago.RecordCount; i++)
					{
						string[] campos = renglones[i].Split(' ');
						for (int j = 0; j < 17; j++)
						{
							renglonPago[j] = campos[j];
						}
						pDT.Rows.Add(renglonPago);
					}
					try
					{
						// A true result does not mean a note exists. GeneraNV shows a message and
						// returns normally when GeneraNotaVenta fails.
						GrabaAbonoFinal(2, TotalImporteAbono, CodigoImpuesto, fecha, nombrecliente, FOL_DOC, FOL_REF, SaldoDelAbono, pDT, clsFrmPVCapturaPago.TCCambio, clsFrmPVCapturaPago.TotalCambio, clsFrmPVCapturaPago.TotalCambioME, clsFrmPVCapturaPago.MonedaCambio, global::System.Convert.ToInt16(Apartado.bytManejadorBD), clsFrmPVCapturaPago.ReferenciaPacificTC, dgvArticulos, AlmacenNV, TotalParaNV, SubTotalNV, cIva, FolioANV, cImpIntNV);
						result = true;
					}
					catch
					{
						result = false;
					}
				}
				else
				{
					result = false;
				}
			}
			dbConnection.Close();
			return result;
		}

		/// <summary>
		/// Records an advance as a receivable header with concept ANTI and status 3. It returns the
		/// saved folio, or an empty string when it gives up after 3 rounds of folio advances.
		/// CodigoImpuesto is used as the tax code, through codImpuesto.
		/// </summary>
		public string GrabaAnticipo(global::System.Int32 iTipo, global::System.Decimal AbonoRealizado, global::System.Int32 CodigoImpuesto, global::System.String fechadelAbono, global::System.String NombreCliente)
		{
			// The same counters as in GrabaAbono: numReg keeps the loop running while it is 0, and
			// reintentos caps the forced folio advances at 3.
			int numReg = 0;
			int reintentos = 0;
			int intentos = 0;
			string hora = "";
			string fecha = "";
			string conceptoGral = "";
			string sucursal = "";
			string concepto = "";
			string folioAnticipo = "";
			string folioDoc = "";
			string folioGral = "";
			int codImpuesto = 0;
			decimal importeImpuesto = 0m;
			decimal saldoDoc = 0m;
			PS_Mensajes.clsMensajes clsMensajes = new PS_Mensajes.clsMensajes();
			decimal importeAbono = AbonoRealizado;
			codImpuesto = CodigoImpuesto;
			decimal porcentajeImpuesto = 0m;
			string valor = "";
			fecha = DateTime.Now.ToString("yyyy-MM-dd");
			hora = DateTime.Now.ToString("HH:mm:ss");
			System.Data.Common.DbConnection dbConnection = PS_Conexiones.Conexiones.Conexion(Apartado.sCadenaConexion, Apartado.bytManejadorBD);
			valor = PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT POR_IMP FROM tblImpuestos WHERE COD_IMP=" + codImpuesto + ";");
			if (valor != null && valor != "")
			{
				porcentajeImpuesto = global::System.Convert.ToDecimal(valor);
			}
			reintentos = 0;
			intentos = 0;
			importeImpuesto = 0m;
			if (porcentajeImpuesto > 0m)
			{
				importeImpuesto = AbonoRealizado * (porcentajeImpuesto / 100m);
			}
			// The document series is ANTI, while the general series and CON_GRL are ACLI, so
			// advances draw general folios from the same series as instalments.
			concepto = "ANTI";
			sucursal = PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT COD_SUCU FROM tblSucursales WHERE (ES_PRINCIPAL IN(1,-1));");
			// For example, iTipo 1 stores SAL_DOC 0, while any other value keeps an advance of 500
			// as an open balance of 500.
			if (iTipo == 1)
			{
				saldoDoc = 0m;
			}
			else
			{
				saldoDoc = importeAbono;
			}
			int codStatus = 3;
			// Unlike the other retry loops, both branches consume the folios with true, so each
			// attempt uses a new pair.
			do
			{
				folioDoc = objFolios.GeneraFolio(false, concepto, Apartado.sCadenaConexion, 1, false);
				folioGral = objFolios.RegresaFolioGrl(false, "ACLI", Apartado.sCadenaConexion);
				concepto = "ANTI";
				conceptoGral = "ACLI";
				valor = "";
				valor = PS_Conexiones.Conexiones.DevuelveValorConSentencia(dbConnection, "SELECT FOL_GRL FROM tblEncCargosAbonos WHERE FOL_GRL='" + folioGral + "' OR FOL_DOC='" + folioDoc + "';");
				if (valor == null || valor == "")
				{
					try
					{
						// Tax is computed on the full advance, as in GrabaAbono. No line row,
						// layaway update or ledger entry is written for an advance.
						PS_Conexiones.Conexiones.EjecutaSentencia(dbConnection, "INSERT INTO tblEncCargosAbonos (FOL_DOC, FEC_DOC, FEC_REG, HORA_DOC, SAL_DOC, IMP_DOC, IVA_DOC, POR_IMP, COD_CLI, COD_CON, CON_CEP, CON_GRL, FOL_GRL, PLA_PAG, COD_STS, COD_USU, COD_CAJ, NOTA, COD_SUCU, ENVIADO, CONTAB, FOL_LIQ, CONF_CFDI, FOL_FACT) VALUES ('" + folioDoc + "', " + MiteVo.Formatos.GenerarFecha(global::System.Convert.ToDateTime(fecha), global::System.Convert.ToByte(Apartado.bytManejadorBD)) + ", " + MiteVo.Formatos.GenerarFecha(global::System.Convert.ToDateTime(fecha), global::System.Convert.ToByte(Apartado.bytManejadorBD)) + ", " + MiteVo.Formatos.GenerarHora(global::System.Convert.ToDateTime(hora), global::System.Convert.ToByte(Apartado.bytManejadorBD)) + ", " + saldoDoc + ", " + AbonoRealizado + ", " + importeImpuesto + ", " + porcentajeImpuesto + ", '" + EscapaTexto(Apartado.sCodCliente) + "', '" + concepto + "', '" + concepto + "', '" + conceptoGral + "', '" + folioGral + "', 0, " + codStatus + ", '" + EscapaTexto(Apartado.sCodUsuario) + "', " + Apartado.iNumCaja + ", '', '" + EscapaTexto(sucursal) + "', 0, 0, '','','');", ref numReg);
						// folioAnticipo is set whenever the insert returns without throwing, even
						// if it reports no rows. The value returned on giving up can therefore be
						// a folio that saved nothing.
						folioAnticipo = folioDoc;
					}
					catch
					{
					}
				}
				if (intentos >= 40 || numReg == 0)
				{
					if (reintentos == 3)
					{
						global::System.Windows.Forms.MessageBox.Show(clsMensajes.RecursosDeMensajes(146, PS_Mensajes.TipoIdiomaPacific.Idioma_Spanish) + Environment.NewLine + clsMensajes.RecursosDeMensajes(817, PS_Mensajes.TipoIdiomaPacific.Idioma_Spanish), clsMensajes.RecursosDeMensajes(100, PS_Mensajes.TipoIdiomaPacific.Idioma_Spanish), global::System.Windows.Forms.MessageBoxButtons.OK, global::System.Windows.Forms.MessageBoxIcon.Asterisk);
						// Returns without closing dbConnection.
						return folioAnticipo;
					}
					folioDoc = objFolios.GeneraFolio(true, concepto, Apartado.sCadenaConexion, 1, false);
					folioGral = objFolios.RegresaFolioGrl(true, "ACLI", Apartado.sCadenaConexion);
					reintentos++;
					intentos = 0;
				}
				else
				{
					// A successful first pass consumes the pair here and ends the loop. The method
					// then closes the connection and returns the folio of the inserted row.
					folioDoc = objFolios.GeneraFolio(true, concepto, Apartado.sCadenaConexion, 1, false);
					folioGral = objFolios.RegresaFolioGrl(true, "ACLI", Apartado.sCadenaConexion);
				}
				intentos++;
			}
			while (numReg == 0);
			dbConnection.Close();
			// On success this is the folio just inserted, with both counters already advanced past
			// it.
			return folioAnticipo;
		}
	}
}
