namespace Pacific
{
    /// <summary>
    /// State of a home-delivery order, kept as its number in tblEncPedidos.STS_PED and tblEstatusED.COD_STS,
    /// in the order ManagerPedidos.UpdateEstatusPedido moves an order through them. A courier's charge is
    /// open while its order is Liquidado (5, ManagerVendedores.GetMovimientos).
    /// </summary>
    public enum EstatusPedido : byte
    {
        En_Preparacion = 1,
        Para_Entrega = 2,
        En_Ruta = 3,
        Entregado = 4,
        Liquidado = 5,
        Cancelado = 6
    }
}
