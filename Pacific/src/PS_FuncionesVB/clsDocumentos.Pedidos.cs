using System;
using System.Data.Common;

namespace PS_FuncionesVB
{
    public partial class clsDocumentos
    {
        /// <summary>
        /// Sale note of the fast-food point of sale: the note GeneraNotaVenta writes from the same
        /// 44-row matrix (price list 1, no invoice, paid at once), with the texto as its note and
        /// the discount given (descuento + descuentoEfectivo) kept in DES_CLI.
        /// </summary>
        public bool GeneraNotaVentaFF(string cadenaConexion, string codigoCliente, decimal descuento, DateTime fecha, short caja, decimal subTotal, decimal impuestoIntegrado, decimal iva, decimal total, ref Array partidas, string usuario, string appPath, decimal descuentoEfectivo, string sucursal, string texto, int cupones, short unidadNegocio, string folioEnlazar, ref short clienteCupones)
        {
            Array series = new string[16, 0];
            bool generada = GeneraNotaVenta(cadenaConexion, 1, 1, false, codigoCliente, fecha, total, ref partidas, caja, subTotal, iva, impuestoIntegrado, usuario, texto, sucursal, 0, 0, true, folioEnlazar, "", ref series, "", ref clienteCupones);
            using (DbConnection conexion = Conexion.Abrir(cadenaConexion))
            {
                Conexion.Ejecuta(conexion, "UPDATE tblGralVentas SET DES_CLI=? WHERE REF_DOC=?", descuento + descuentoEfectivo, folioNotaVenta);
            }
            return generada;
        }
    }
}
