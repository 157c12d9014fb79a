namespace PS_ValidarArticulo
{
    public partial class clsArticulos
    {
        /// <summary>
        /// The segmentable article a segment is cut from (tblCatArticulos.COD_SEGMENTABLE of the
        /// segment): its stock and cost are the ones a segment moves. An article that is no segment
        /// of another comes back as it is.
        /// </summary>
        public string SegmentableDelArticulo(string sCadenaConexion, string sCodigo, bool bMostrarMensajes)
        {
            object codigo = Valor(sCadenaConexion, "SELECT COD_SEGMENTABLE FROM tblCatArticulos WHERE COD1_ART=?", sCodigo);
            return codigo == null || codigo == System.DBNull.Value || codigo.ToString().Length == 0 ? sCodigo : codigo.ToString();
        }
    }
}
