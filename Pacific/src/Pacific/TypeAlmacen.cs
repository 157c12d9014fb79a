namespace Pacific
{
    /// <summary>
    /// Warehouse type code of tblCatAlmacenes.COD_TIP; callers cast the stored code to it.
    /// </summary>
    public enum TypeAlmacen : byte
    {
    }
}
