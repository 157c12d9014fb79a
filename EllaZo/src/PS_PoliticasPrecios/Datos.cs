using System.Data;
using System.Data.Common;

namespace PS_PoliticasPrecios
{
    /// <summary>
    /// Parameterized reads of the company database for the pricing classes and the screen's own
    /// dialogs, through the documents library's connection helper (values as "?" parameters).
    /// </summary>
    internal static class Datos
    {
        internal static DataTable Tabla(string sCadenaConexion, string sSentencia, params object[] valores)
        {
            using (DbConnection cnn = PS_FuncionesVB.Conexion.Abrir(sCadenaConexion))
                return PS_FuncionesVB.Conexion.Tabla(cnn, sSentencia, valores);
        }

        internal static decimal Decimal(object valor)
        {
            return PS_FuncionesVB.Conexion.Decimal(valor);
        }
    }
}
