namespace PS_Folios
{
    /// <summary>The folio routine callers reach through the COM interface of clsFolios.</summary>
    public interface _clsFolios
    {
        string GeneraFolio(bool bIncrementa, string sConcepto, string sCadenaConexion, int iEmpresa, bool bMostrarMensajes);
    }

    public partial class clsFolios : _clsFolios
    {
    }
}
