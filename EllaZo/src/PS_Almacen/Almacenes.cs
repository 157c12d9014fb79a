using System.Data.Common;

namespace PS_Almacen
{
    /// <summary>
    /// Warehouse movements: the header of an output or an entry (tblGralAlmacen, NUM_MOV given by
    /// the database) and the stock of an article in a warehouse (tblExiPorAlmacen, with the
    /// article's total in tblCatArticulos.EXI_ACT). The lines go to tblRenAlmacen by the caller.
    /// </summary>
    public static class Almacenes
    {
        /// <summary>Status of a movement (tblStatMovim.COD_STS).</summary>
        public enum EstatusMovimientoAlmacen
        {
            APLICADO = 1,
            CANCELADO = 2
        }

        /// <summary>
        /// Writes the header of movement sRefMov of warehouse sCodAlm (whose stock changes) with
        /// sAlmRef the other warehouse of a transfer: concept sCodCon (e.g. TALM), general concept
        /// sConGrl (SALM output, EALM entry), general folio sFolGrl, the concept of the movement it
        /// answers sConCep, the document it belongs to sRefAdi (a layaway folio) and the movement it
        /// pairs with sRefTra. sFecMov is yyyy-MM-dd and sHora HH:mm:ss. The INSERT made is
        /// returned in sSql and the new NUM_MOV in sNumMov. bEntrada only names the direction:
        /// the stock changes through ActualizarExistencia. The folios of sCodCon and sConGrl move on.
        /// </summary>
        public static bool GrabarGeneralAlmacen(DbConnection cnn, string sCadenaConexion, bool bEntrada, string sRefMov, string sFecMov, string sHora, string sCodAlm, string sAlmRef, string sCodCon, string sConGrl, int iCodMon, decimal cTipCam, long lNumRen, decimal cSumCan, decimal cCosTot, EstatusMovimientoAlmacen estatus, string sFolGrl, string sConCep, string sFecReg, string sRefAdi, string sRefTra, string sCodUsu, string sSucRef, ref string sSql, ref string sNumMov)
        {
            sSql = "INSERT INTO tblGralAlmacen (REF_MOV, FEC_MOV, HORA_MOV, COD_ALM, ALM_REF, COD_CON, CON_GRL, COD_MON, TIP_CAM, NUM_REN, SUM_CAN, COS_TOT, COD_STS, FOL_GRL, CON_CEP, FEC_REG, REF_ADI, REF_TRA, COD_USU, SUC_REF) VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)";
            int filas = PS_FuncionesVB.Conexion.Ejecuta(cnn, sSql, sRefMov, sFecMov, sHora, sCodAlm, sAlmRef, sCodCon, sConGrl, (short)iCodMon, cTipCam, (int)lNumRen, cSumCan, cCosTot, (short)estatus, sFolGrl, sConCep, sFecReg, sRefAdi, sRefTra, sCodUsu, sSucRef);
            sNumMov = System.Convert.ToString(PS_FuncionesVB.Conexion.Valor(cnn, "SELECT NUM_MOV FROM tblGralAlmacen WHERE REF_MOV=?", sRefMov));
            // The callers peek the folios of the concept and of the general concept: the movement written takes them.
            PS_Folios.clsFolios folios = new PS_Folios.clsFolios();
            folios.GeneraFolio(true, sCodCon, sCadenaConexion, 1, false);
            folios.RegresaFolioGrl(true, sConGrl, sCadenaConexion);
            return filas > 0;
        }

        /// <summary>
        /// Adds (bEntrada) or takes away cCantidad base units of the article in the warehouse; a
        /// warehouse without a row for the article gets one.
        /// </summary>
        public static void ActualizarExistencia(DbConnection cnn, decimal cCantidad, string sCodArt, string sCodAlm, bool bEntrada)
        {
            PS_FuncionesVB.Conexion.MueveExistencia(cnn, sCodArt, sCodAlm, bEntrada ? cCantidad : -cCantidad);
        }
    }
}
