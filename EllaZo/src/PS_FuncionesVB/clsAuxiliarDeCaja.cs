using System;

namespace PS_FuncionesVB
{
    /// <summary>
    /// The cash register's ledger (tblAuxCaja): one row per payment line of a document, with what
    /// it brought in by payment form and currency and the change given. Online card payments of a
    /// register are kept by their reference in tblTarjetaEnLinea until their documents are known.
    /// Works on the register's ADODB connection.
    /// </summary>
    public partial class clsAuxiliarDeCaja
    {
        /// <summary>Whether the register holds online card payments under the reference sReferenciaTC.</summary>
        public bool HayPagosEnLinea(ref ADODB.Connection cnn, short iCaja, string sReferenciaTC)
        {
            if (string.IsNullOrEmpty(sReferenciaTC))
            {
                return false;
            }
            object filas;
            return Comando(cnn, "SELECT REF_TC FROM tblTarjetaEnLinea WHERE NUM_CAJ=? AND REF_TC=?", iCaja, sReferenciaTC).Execute(out filas).RecordCount > 0;
        }

        /// <summary>
        /// Writes one ledger row: document sRefDoc and the document it pays sFolDoc, general folio
        /// sFolGrl of concept sConGrl (OCAJ), the payment form, currency and rate, the amount in
        /// that currency (cImporteME, 0 for the base currency) and in the base currency
        /// (cImporteMB), the change in the base currency (cCambio) and in the currency it was given
        /// (cCambioME, iMonedaCambio at cTCCambio), the card charge and the shift. Dates and
        /// hours come as SQL literals. True when the row was written.
        /// </summary>
        public bool GrabarAuxiliarDeCaja(ref ADODB.Connection cnn, string sRefDoc, string sFechaSql, string sCodCli, string sFolRef, string sRefPag, string sFolDoc, short iCodFrp, short iCodMon, decimal cTipCam, decimal cCambio, decimal cImporteME, decimal cImporteMB, string sCodCon, string sConCep, short iCaja, string sCodUsu, string sUsuAut, string sHoraSql, string sConGrl, string sFolGrl, decimal cImpCargo, decimal cPorCargo, decimal cTCCambio, short iMonedaCambio, decimal cCambioME, short iTurno, string sRfcOrden, ref string sNumRefFE, bool bAnticipo, bool bPuntos, ref short iError, ref short iErrorTarjeta, string sBancoOrden, string sCuentaOrden, string sRfcBenef, string sCuentaBenef, string sTipoCadena, string sCertificado, string sCadena, string sSello, string sCuentaPago)
        {
            object filas;
            ADODB.Command cmd = Comando(cnn, "INSERT INTO tblAuxCaja (REF_DOC, FEC_DOC, HORA_DOC, COD_CLI, FOL_REF, REF_PAG, FOL_DOC, COD_FRP, COD_MON, TC_CAMBIO, CAMBIO, IMP_MEX, IMP_MBA, COD_CON, CON_CEP, COD_CAJ, COD_USU, USU_AUT, CON_GRL, FOL_GRL, IMP_CAR, POR_CAR, TC_CAMBIOME, MON_CAMBIO, CAMBIO_ME, COD_TUR, NUM_REF_FE, RFC_ORDEN, BANCO_ORDEN, CUENTA_ORDEN, RFC_BENEF, CUENTA_BENEF, TIPCAD_PAGO, CERT_PAGO, CAD_PAGO, SELLO_PAGO, CTA_PAGO) VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)",
                sRefDoc, Literal(sFechaSql), Literal(sHoraSql), sCodCli, sFolRef, sRefPag, sFolDoc, iCodFrp, iCodMon, cTipCam, cCambio, cImporteME, cImporteMB, sCodCon, sConCep, iCaja, sCodUsu, sUsuAut, sConGrl, sFolGrl, cImpCargo, cPorCargo, cTCCambio, iMonedaCambio, cCambioME, iTurno, sNumRefFE, sRfcOrden, sBancoOrden, sCuentaOrden, sRfcBenef, sCuentaBenef, sTipoCadena, sCertificado, sCadena, sSello, sCuentaPago);
            cmd.Execute(out filas);
            iError = 0;
            return Convert.ToInt32(filas) > 0;
        }

        /// <summary>Ties the online card payment of line iRenglon under sReferenciaTC to the document sFolDoc.</summary>
        public void GrabarReferenciasFoliosTC(ref ADODB.Connection cnn, short iCaja, string sReferenciaTC, string sFolDoc, short iRenglon, decimal cImporteMB, decimal cImpCargo, ref string sMensaje, ref short iError)
        {
            object filas;
            Comando(cnn, "UPDATE tblTarjetaEnLinea SET FOL_DOC=?, IMP_MBA=?, IMP_CAR=? WHERE NUM_CAJ=? AND REF_TC=? AND RENGLON=?", sFolDoc, cImporteMB, cImpCargo, iCaja, sReferenciaTC, iRenglon).Execute(out filas);
            iError = (short)(Convert.ToInt32(filas) > 0 ? 0 : 1);
            sMensaje = iError == 0 ? "" : "No existe el pago con tarjeta " + sReferenciaTC + " renglón " + iRenglon;
        }

        /// <summary>Marks the online card payments under sReferenciaTC as booked.</summary>
        public void GrabarMovimientoTarjetaEnLinea(string sCadenaConexion, ref ADODB.Connection cnn, string sRutaApp, short iCaja, string sReferenciaTC, byte bytManejador)
        {
            object filas;
            Comando(cnn, "UPDATE tblTarjetaEnLinea SET APLICADO=1 WHERE NUM_CAJ=? AND REF_TC=?", iCaja, sReferenciaTC).Execute(out filas);
        }

        private static ADODB.Command Comando(ADODB.Connection cnn, string sql, params object[] valores)
        {
            ADODB.Command cmd = new ADODB.Command { ActiveConnection = cnn, CommandText = sql };
            foreach (object valor in valores)
            {
                cmd.Parameters.Append(cmd.CreateParameter("", ADODB.DataTypeEnum.adVarChar, ADODB.ParameterDirectionEnum.adParamInput, 0, valor is decimal ? Math.Round((decimal)valor, 4) : valor));
            }
            return cmd;
        }

        /// <summary>The value of an SQL date or time literal ('2024-03-07', #2024/03/07#, '09:05:03').</summary>
        private static string Literal(string sql)
        {
            return (sql ?? "").Trim().Trim('\'', '#').Replace('/', '-');
        }
    }
}
