using System;
using System.Data;
using System.Data.Common;
using PS_FuncionesVB;

namespace PS_Comandas
{
    /// <summary>
    /// Prices of the point of sale's captured items.
    /// </summary>
    public partial class clsFastFood
    {
        /// <summary>
        /// Price of one article in one unit for the row of partidas that captured it ([field, row]:
        /// 1 unit, 7 discount percent, 9 article, 14 price with tax). From the tax-included price
        /// it works out the fixed tax of the unit (tblUndCosPreArt.IMPTO_IMP), the net price
        /// without both rates of the article and each tax; also the unit's equivalence, the
        /// description and whether the first tax is charged (GRAVA_IMP). Returns 1 when the article,
        /// its unit or its captured row is missing, else 0.
        /// </summary>
        public int DevuelvePrecioNet(ref string cadenaConexion, ref string codigoArticulo, ref decimal precioConImpuesto, ref decimal precioSinImpuesto, ref decimal impuestoExento, ref byte gravable, ref decimal totalImpuesto1, ref decimal totalImpuesto2, ref decimal descuento, ref decimal cantidad, ref string codigoUnidad, ref string equivalenciaUnidad, ref string descripcion, ref bool verBascula, ref bool sumaCantidad, ref short opcion, ref Array partidas, ref string appPath, ref string codigoCliente, ref bool checador, ref bool puntoVenta)
        {
            int renglon = -1;
            for (int i = 0; i < partidas.GetLength(1); i++)
            {
                if (codigoArticulo == (string)partidas.GetValue(9, i) && codigoUnidad == (string)partidas.GetValue(1, i))
                {
                    renglon = i;
                    break;
                }
            }
            using (DbConnection conexion = Conexion.Abrir(cadenaConexion))
            {
                DataTable articulo = Conexion.Tabla(conexion, "SELECT DES1_ART, EQV_UND, IMPTO_IMP, I1.POR_IMP AS TASA1, I1.GRAVA_IMP, I2.POR_IMP AS TASA2 FROM ((tblCatArticulos INNER JOIN tblUndCosPreArt ON tblCatArticulos.COD1_ART=tblUndCosPreArt.COD1_ART) LEFT JOIN tblImpuestos I1 ON tblCatArticulos.COD_IMP=I1.COD_IMP) LEFT JOIN tblImpuestos I2 ON tblCatArticulos.IMP2_ART=I2.COD_IMP WHERE tblCatArticulos.COD1_ART=? AND COD_UND=?", codigoArticulo, codigoUnidad);
                if (renglon < 0 || articulo.Rows.Count == 0)
                {
                    return 1;
                }
                DataRow fila = articulo.Rows[0];
                decimal tasa1 = Conexion.Decimal(fila["TASA1"]) / 100;
                decimal tasa2 = Conexion.Decimal(fila["TASA2"]) / 100;
                precioConImpuesto = Conexion.Decimal(partidas.GetValue(14, renglon));
                descuento = Conexion.Decimal(partidas.GetValue(7, renglon));
                impuestoExento = Conexion.Decimal(fila["IMPTO_IMP"]);
                precioSinImpuesto = (precioConImpuesto - impuestoExento) / (1 + tasa1 + tasa2);
                totalImpuesto1 = precioSinImpuesto * tasa1;
                totalImpuesto2 = precioSinImpuesto * tasa2;
                gravable = (byte)Conexion.Decimal(fila["GRAVA_IMP"]);
                equivalenciaUnidad = Conexion.Decimal(fila["EQV_UND"]).ToString(System.Globalization.CultureInfo.InvariantCulture);
                descripcion = fila["DES1_ART"].ToString();
                return 0;
            }
        }
    }
}
