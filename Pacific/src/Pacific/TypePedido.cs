namespace Pacific
{
    /// <summary>
    /// Kind of order, kept as its number in tblEncPedidos.TIPO_PED. Orders taken on the route by the
    /// handheld carry 0; home-delivery orders carry 1 and read their status text from tblEstatusED.
    /// </summary>
    public enum TypePedido : byte
    {
        EntregaDomicilio = 1
    }
}
