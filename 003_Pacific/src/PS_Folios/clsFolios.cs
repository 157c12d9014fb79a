namespace PS_Folios
{
    /// <summary>
    /// Folio counters of the documents library. Almacenista only creates one; members that other
    /// parts call go in partial files of their own.
    /// </summary>
    public partial class clsFolios
    {
    }
}
