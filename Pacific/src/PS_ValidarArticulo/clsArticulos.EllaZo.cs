using System;
using System.Data.Common;

namespace PS_ValidarArticulo
{
    /// <summary>Checks on an article code made before it is priced or ordered.</summary>
    public partial class clsArticulos
    {
        /// <summary>
        /// The catalog code of what was scanned or typed: the code itself when it is in
        /// tblCatArticulos, else the article of an extra code (tblCodArticuloExtra) or of a unit's
        /// barcode (tblUndCosPreArt.COD_BARRAS); a code found nowhere comes back as it is.
        /// </summary>
        public string CodigoPrincipalDelArticulo(string sCadenaConexion, string sCodigo, bool bSoloActivos, bool bMostrarMensajes)
        {
            string[] consultas =
            {
                "SELECT COD1_ART FROM tblCatArticulos WHERE COD1_ART=?",
                "SELECT COD_ART FROM tblCodArticuloExtra WHERE CODART_EXTRA=?",
                "SELECT COD1_ART FROM tblUndCosPreArt WHERE COD_BARRAS=?"
            };
            foreach (string consulta in consultas)
            {
                object codigo = Valor(sCadenaConexion, consulta, sCodigo);
                if (codigo != null && codigo != DBNull.Value && codigo.ToString().Length > 0)
                    return codigo.ToString();
            }
            return sCodigo;
        }

        /// <summary>True when the article is of the kind asked.</summary>
        public bool ValidarArticulo(string sCadenaConexion, string sCodigo, PSValidacionDeArticulo validacion, bool bSoloActivos, bool bMostrarMensajes)
        {
            switch (validacion)
            {
                case PSValidacionDeArticulo.EsTiempoAire:
                    return Valor(sCadenaConexion, "SELECT g.COD1_ART FROM tblGpoArticulos g INNER JOIN tblParametrosGenerales p ON p.TA_AGR=g.COD_AGR WHERE g.COD1_ART=?", sCodigo) != null;
                case PSValidacionDeArticulo.EsSegmento:
                    return Valor(sCadenaConexion, "SELECT COD1_ART FROM tblCatArticulos WHERE COD1_ART=? AND COD_TIPO=3", sCodigo) != null;
                default:
                    throw new ArgumentOutOfRangeException("validacion");
            }
        }

        static object Valor(string sCadenaConexion, string sSentencia, params object[] valores)
        {
            using (DbConnection cnn = PS_FuncionesVB.Conexion.Abrir(sCadenaConexion))
                return PS_FuncionesVB.Conexion.Valor(cnn, sSentencia, valores);
        }
    }
}
