namespace PS_ValidarArticulo
{
    /// <summary>What clsArticulos.ValidarArticulo checks of an article.</summary>
    public enum PSValidacionDeArticulo
    {
        /// <summary>The article is air time: it belongs to the group tblParametrosGenerales.TA_AGR.</summary>
        EsTiempoAire = 1,
        /// <summary>The article is a segment (tblCatArticulos.COD_TIPO 3) of a segmentable one (COD_TIPO 2).</summary>
        EsSegmento = 2
    }
}
