using System;
using System.Data;
using System.Data.Common;

namespace PS_FuncionesVB
{
    /// <summary>
    /// Tax and rounding helpers of the documents library.
    /// </summary>
    public partial class clsFunctions
    {
        /// <summary>
        /// Splits the tax-included amount cantidad × precio of one article in one unit. The fixed
        /// tax per unit (tblUndCosPreArt.IMPTO_IMP) comes off first, then both rates of the article
        /// (tblCatArticulos.COD_IMP and IMP2_ART in tblImpuestos) at once: importeSinImpuesto gets
        /// the net amount, impuesto1 the first tax, impuestoExtra the second tax plus the fixed tax.
        /// Returns the part of the taxes flagged INTEGRA_IMP. Example: 2 × 58.00 at 16% gives net
        /// 100.00 and tax 16.00.
        /// </summary>
        public decimal CalculaImpuestoIntegrado(string cadenaConexion, string codigoArticulo, decimal cantidad, decimal precio, string codigoUnidad, ref decimal importeSinImpuesto, ref decimal impuesto1, ref decimal impuestoExtra)
        {
            using (DbConnection conexion = Conexion.Abrir(cadenaConexion))
            {
                decimal fijo = Conexion.Decimal(Conexion.Valor(conexion, "SELECT IMPTO_IMP FROM tblUndCosPreArt WHERE COD1_ART=? AND COD_UND=?", codigoArticulo, codigoUnidad)) * cantidad;
                decimal tasa1 = 0, tasa2 = 0;
                bool integra1 = false, integra2 = false;
                DataTable articulo = Conexion.Tabla(conexion, "SELECT COD_IMP, IMP2_ART FROM tblCatArticulos WHERE COD1_ART=?", codigoArticulo);
                if (articulo.Rows.Count > 0)
                {
                    Tasa(conexion, articulo.Rows[0]["COD_IMP"], ref tasa1, ref integra1);
                    Tasa(conexion, articulo.Rows[0]["IMP2_ART"], ref tasa2, ref integra2);
                }
                decimal neto = (cantidad * precio - fijo) / (1 + tasa1 + tasa2);
                importeSinImpuesto = neto;
                impuesto1 = neto * tasa1;
                impuestoExtra = neto * tasa2 + fijo;
                return (integra1 ? neto * tasa1 : 0) + (integra2 ? neto * tasa2 : 0);
            }
        }

        private static void Tasa(DbConnection conexion, object codigoImpuesto, ref decimal tasa, ref bool integra)
        {
            DataTable impuesto = Conexion.Tabla(conexion, "SELECT POR_IMP, INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP=?", Convert.ToInt16(Conexion.Decimal(codigoImpuesto)));
            if (impuesto.Rows.Count > 0)
            {
                tasa = Conexion.Decimal(impuesto.Rows[0]["POR_IMP"]) / 100;
                integra = Conexion.Decimal(impuesto.Rows[0]["INTEGRA_IMP"]) != 0;
            }
        }

        /// <summary>
        /// Rounds to the given decimals, halves away from zero (2.345 gives 2.35).
        /// </summary>
        public double RedondeaX(double valor, short decimales)
        {
            return Math.Round(valor, decimales, MidpointRounding.AwayFromZero);
        }
    }
}
