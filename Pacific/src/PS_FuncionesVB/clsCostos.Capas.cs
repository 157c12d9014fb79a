using System;
using System.Data;
using System.Data.Common;
using System.Globalization;

namespace PS_FuncionesVB
{
    /// <summary>The cost routines callers reach through the COM interface of clsCostos.</summary>
    public interface _clsCostos
    {
        void GrabarCapaDeCostos(ref string cadenaConexion, string referenciaMovimiento, string fechaSql, string conceptoGeneral, string codigoArticulo, decimal cantidad, string codigoUnidad, decimal equivalencia, decimal costo, short moneda, decimal tipoCambio, string codigoAlmacen, int renglon, decimal cantidadBase, string lote, string fechaCaducidadSql, string pedimento, string fechaPedimentoSql);
        void CalCostoPromedioNET(string codigoArticulo, string cadenaConexion, string fechaSql);
    }

    public partial class clsCostos : _clsCostos
    {
        /// <summary>
        /// Books the cost of one line of warehouse movement referenciaMovimiento. An entry (general
        /// concept E..., e.g. EALM) opens a layer of cantidadBase base units in the warehouse at
        /// costo of the unit divided by its equivalence; an output (S..., e.g. SALM) takes
        /// cantidadBase from the warehouse's layers, oldest first. Dates come as SQL literals, as
        /// MiteVo.Formatos writes them.
        /// </summary>
        public void GrabarCapaDeCostos(ref string cadenaConexion, string referenciaMovimiento, string fechaSql, string conceptoGeneral, string codigoArticulo, decimal cantidad, string codigoUnidad, decimal equivalencia, decimal costo, short moneda, decimal tipoCambio, string codigoAlmacen, int renglon, decimal cantidadBase, string lote, string fechaCaducidadSql, string pedimento, string fechaPedimentoSql)
        {
            using (DbConnection conexion = Conexion.Abrir(cadenaConexion))
            {
                if (conceptoGeneral.StartsWith("E", StringComparison.OrdinalIgnoreCase))
                {
                    Conexion.Ejecuta(conexion, "INSERT INTO tblCostos (REF_MOV, FEC_MOV, COD1_ART, CAN_ART, COS_UNI, SAL_ART, EXI_ART, COD_MON, TIP_CAM, TIP_MOV, COD_ALM, COD_UND, EQV_UND, NUM_LOT, FEC_CAD, NUM_PEDIM, FEC_PEDIM) VALUES (?,?,?,?,?,0,?,?,?,?,?,?,?,?,?,?,?)",
                        referenciaMovimiento, Fecha(fechaSql), codigoArticulo, cantidadBase, equivalencia == 0 ? costo : costo / equivalencia, cantidadBase, moneda == 0 ? (short)1 : moneda, tipoCambio == 0 ? 1m : tipoCambio,
                        conceptoGeneral, codigoAlmacen, codigoUnidad, equivalencia == 0 ? 1m : equivalencia, lote ?? "", Fecha(fechaCaducidadSql), pedimento ?? "", Fecha(fechaPedimentoSql));
                    return;
                }
                TomaDeCapas(conexion, codigoArticulo, codigoAlmacen, cantidadBase);
            }
        }

        /// <summary>Takes pendiente base units from the warehouse's layers with stock left, oldest first.</summary>
        private static void TomaDeCapas(DbConnection conexion, string codigoArticulo, string codigoAlmacen, decimal pendiente)
        {
            DataTable capas = Conexion.Tabla(conexion, "SELECT REF_MOV, EXI_ART FROM tblCostos WHERE COD1_ART=? AND COD_ALM=? AND EXI_ART>0 ORDER BY FEC_MOV, REF_MOV", codigoArticulo, codigoAlmacen);
            foreach (DataRow capa in capas.Rows)
            {
                if (pendiente <= 0)
                {
                    break;
                }
                decimal toma = Math.Min(pendiente, Conexion.Decimal(capa["EXI_ART"]));
                Conexion.Ejecuta(conexion, "UPDATE tblCostos SET SAL_ART=SAL_ART+?, EXI_ART=EXI_ART-? WHERE REF_MOV=? AND COD1_ART=? AND COD_ALM=?", toma, toma, capa["REF_MOV"].ToString(), codigoArticulo, codigoAlmacen);
                pendiente -= toma;
            }
        }

        /// <summary>An SQL date literal ('yyyy-MM-dd', 'yyyyMMdd' or #yyyy/MM/dd#) as a date; empty gives null.</summary>
        private static object Fecha(string fechaSql)
        {
            string texto = (fechaSql ?? "").Trim().Trim('\'', '#');
            if (texto.Length == 0)
            {
                return null;
            }
            return DateTime.ParseExact(texto, new[] { "yyyy-MM-dd", "yyyyMMdd", "yyyy/MM/dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }
    }
}
