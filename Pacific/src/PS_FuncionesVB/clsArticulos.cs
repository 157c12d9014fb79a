using System;
using System.Data;
using System.Data.Common;

namespace PS_FuncionesVB
{
    /// <summary>Article routines of the documents library.</summary>
    public partial class clsArticulos
    {
        /// <summary>
        /// Whether the article keeps lots with an expiry date (tblCatArticulos.ART_CAD not 0).
        /// codigoArticulo comes back as the catalog writes it; an unknown article gives false and
        /// stays as it came.
        /// </summary>
        public bool ArticuloConCaducidadActiva(string cadenaConexion, ref string codigoArticulo)
        {
            using (DbConnection conexion = Conexion.Abrir(cadenaConexion))
            {
                DataTable articulo = Conexion.Tabla(conexion, "SELECT COD1_ART, ART_CAD FROM tblCatArticulos WHERE COD1_ART=?", codigoArticulo);
                if (articulo.Rows.Count == 0)
                {
                    return false;
                }
                codigoArticulo = articulo.Rows[0]["COD1_ART"].ToString();
                return Conexion.Decimal(articulo.Rows[0]["ART_CAD"]) != 0;
            }
        }
    }
}
