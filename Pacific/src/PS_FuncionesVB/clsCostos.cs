using System;
using System.Data;
using System.Data.Common;

namespace PS_FuncionesVB
{
    /// <summary>
    /// Average costs over the cost layers of tblCostos: each entry keeps its quantity in base units
    /// (CAN_ART), its unit cost (COS_UNI), what outputs took from it (SAL_ART) and what is left
    /// (EXI_ART).
    /// </summary>
    public partial class clsCostos
    {
        /// <summary>
        /// Average unit cost of what is left of the article's entries up to the date (an SQL date
        /// literal as MiteVo.Formatos writes it), stored in tblUndCosPreArt.COS_PRO of each unit
        /// times its equivalence. Nothing changes when no entry has stock left.
        /// </summary>
        public void CalCostoPromedioNET(string codigoArticulo, string cadenaConexion, string fechaSql)
        {
            using (DbConnection conexion = Conexion.Abrir(cadenaConexion))
            {
                DataTable suma = Conexion.Tabla(conexion, "SELECT SUM(EXI_ART*COS_UNI), SUM(EXI_ART) FROM tblCostos WHERE COD1_ART=? AND EXI_ART>0 AND FEC_MOV<=" + fechaSql, codigoArticulo);
                decimal existencia = Conexion.Decimal(suma.Rows[0][1]);
                if (existencia > 0)
                {
                    decimal promedio = Conexion.Decimal(suma.Rows[0][0]) / existencia;
                    Conexion.Ejecuta(conexion, "UPDATE tblUndCosPreArt SET COS_PRO=?*EQV_UND WHERE COD1_ART=?", promedio, codigoArticulo);
                }
            }
        }

        /// <summary>
        /// Takes from the warehouse's entries, oldest first, what its stock (tblExiPorAlmacen) shows
        /// went out and the layers do not reflect yet. sinEntradas is set when the entries do not
        /// cover the outputs.
        /// </summary>
        public void AplicarSalidasNET(string codigoAlmacen, string codigoArticulo, string cadenaConexion, ref bool sinEntradas)
        {
            using (DbConnection conexion = Conexion.Abrir(cadenaConexion))
            {
                decimal existencia = Conexion.Decimal(Conexion.Valor(conexion, "SELECT EXI_ALM FROM tblExiPorAlmacen WHERE COD1_ART=? AND COD_ALM=?", codigoArticulo, codigoAlmacen));
                decimal capas = Conexion.Decimal(Conexion.Valor(conexion, "SELECT SUM(EXI_ART) FROM tblCostos WHERE COD1_ART=? AND COD_ALM=? AND EXI_ART>0", codigoArticulo, codigoAlmacen));
                TomaDeCapas(conexion, codigoArticulo, codigoAlmacen, capas - existencia);
                sinEntradas = existencia < 0;
            }
        }

        /// <summary>
        /// Unit cost of an output of the article: the average of the warehouse's layers with stock
        /// left, or else the article's average cost (COS_PRO of its base unit). It is returned in
        /// costo and written to the output's lines in tblRenAlmacen (times their equivalence).
        /// </summary>
        public void SalidaPromedioNET(string codigoAlmacen, string referenciaMovimiento, ref decimal costo, string codigoArticulo, string cadenaConexion)
        {
            using (DbConnection conexion = Conexion.Abrir(cadenaConexion))
            {
                DataTable suma = Conexion.Tabla(conexion, "SELECT SUM(EXI_ART*COS_UNI), SUM(EXI_ART) FROM tblCostos WHERE COD1_ART=? AND COD_ALM=? AND EXI_ART>0", codigoArticulo, codigoAlmacen);
                decimal existencia = Conexion.Decimal(suma.Rows[0][1]);
                if (existencia > 0)
                {
                    costo = Conexion.Decimal(suma.Rows[0][0]) / existencia;
                }
                else
                {
                    costo = Conexion.Decimal(Conexion.Valor(conexion, "SELECT MIN(COS_PRO/EQV_UND) FROM tblUndCosPreArt WHERE COD1_ART=? AND EQV_UND>0", codigoArticulo));
                }
                Conexion.Ejecuta(conexion, "UPDATE tblRenAlmacen SET COS_UNI=?*EQV_UND WHERE REF_MOV=? AND COD1_ART=? AND COD_ALM=?", costo, referenciaMovimiento, codigoArticulo, codigoAlmacen);
            }
        }
    }
}
