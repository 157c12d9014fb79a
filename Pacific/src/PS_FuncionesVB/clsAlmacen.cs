namespace PS_FuncionesVB
{
    /// <summary>
    /// Warehouse routines of the documents library. The layaway screen only creates one (its stock
    /// moves go through PS_Almacen); members that other parts call go in partial files of their own.
    /// </summary>
    public partial class clsAlmacen
    {
    }
}
