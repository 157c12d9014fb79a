namespace PS_FuncionesVB
{
    /// <summary>
    /// Article routines of the documents library. Almacenista only creates one; members that other
    /// parts call go in partial files of their own.
    /// </summary>
    public partial class clsArticulos
    {
    }
}
