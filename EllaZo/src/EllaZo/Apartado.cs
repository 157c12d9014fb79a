namespace EllaZo
{
    /// <summary>
    /// The layaway screen's context, set by the point of sale before frmApartados opens: the company
    /// database, the cash register and its shift, the seller, the customer, the user, the warehouse
    /// and the program folder. The screen and its services read them; clsOperaciones writes
    /// sFolioDocNota. Fields, not properties, because callers pass some of them by ref.
    /// </summary>
    public static class Apartado
    {
        /// <summary>Connection string of the company database ("DSN=...;UID=...;PWD=...").</summary>
        public static string sCadenaConexion = "";
        /// <summary>Database engine as PS_Conexiones numbers it: 2 Access, 3 SQL Server, 4 ODBC/MySQL.</summary>
        public static byte bytManejadorBD = 4;
        public static int iNumCaja;
        public static int iCajaTurno;
        public static int iNumeroEmpresaActiva = 1;
        public static string sCodCliente = "";
        public static string sCodVendedor = "";
        public static string sCodUsuario = "";
        /// <summary>Warehouse the goods are taken from.</summary>
        public static string sAlmacenMercancia = "";
        /// <summary>Folder of the program, where Delfin.ini lives.</summary>
        public static string sRutaApp = "";
        public static string sVersionExe = "";
        /// <summary>Folio of the sale note made by the last final installment.</summary>
        public static string sFolioDocNota = "";
        public static bool bFacEmp;
        public static bool bEsDependencia;
        public static bool bTarjetaEnLineaActiva;
    }
}
