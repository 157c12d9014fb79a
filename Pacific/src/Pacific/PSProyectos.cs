namespace Pacific
{
    /// <summary>
    /// Program that books a document; the receivables routines mark what they write with it
    /// (tblEncCargosAbonos.PROYECTO).
    /// </summary>
    public enum PSProyectos : short
    {
        PuntoDeVenta = 0,
        Restaurantes = 1
    }
}
