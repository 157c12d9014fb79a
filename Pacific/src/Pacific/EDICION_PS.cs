namespace Pacific
{
    /// <summary>
    /// Product edition installed, read as a number from DELFIN.INI [VARIOS] EDICION.
    /// </summary>
    public enum EDICION_PS : short
    {
        PuntoDeVenta = 0,
        Restaurantes = 1,
        Comercial = 2
    }
}
