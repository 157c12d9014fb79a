namespace PS_Folios
{
    /// <summary>The folio routine callers reach through the COM interface of clsFolios.</summary>
    public interface _clsFolios
    {
        string GeneraFolio(bool bIncrementa, string sConcepto, string sCadenaConexion, int iEmpresa, bool bMostrarMensajes);
    }

    /// <summary>
    /// Folios of a concept as the layaway screen asks for them: Pacific.FunctionStatic's folios
    /// (branch + concept + counter), read through the registry Delfin.mdb of the program folder.
    /// </summary>
    public partial class clsFolios : _clsFolios
    {
        /// <summary>Program folder whose Delfin.mdb gives the company database; the host sets its app folder (Apartado.sRutaApp), else the program's.</summary>
        public static string sRutaApp = System.Windows.Forms.Application.StartupPath;

        /// <summary>Folio of concept sConcepto (tblConceptos.FOL_CON) of company iEmpresa, advanced first with bIncrementa.</summary>
        public string GeneraFolio(bool bIncrementa, string sConcepto, string sCadenaConexion, int iEmpresa, bool bMostrarMensajes)
        {
            return Pacific.FunctionStatic.GeneraFolio(bIncrementa, sConcepto, sRutaApp, (short)iEmpresa, sCadenaConexion);
        }

        /// <summary>General folio of the concept's type (tblTipoConcepto.FOL_TIP) of company 1.</summary>
        public string RegresaFolioGrl(bool bIncrementa, string sConcepto, string sCadenaConexion)
        {
            return Pacific.FunctionStatic.RegresaFolioGrl(bIncrementa, sConcepto, sRutaApp, 1, sCadenaConexion);
        }
    }
}
