using System;
using System.Data;
using System.Data.Common;

namespace PS_FuncionesVB
{
    /// <summary>
    /// Writes sale notes (tblGralVentas, tblRenVentas) and customer orders (tblEncPedidos,
    /// tblRenPedidos) from the item matrices the callers build, indexed [field, row].
    /// </summary>
    public partial class clsDocumentos
    {
        private string folioNotaVenta = "";

        /// <summary>
        /// Folio (REF_DOC) of the last sale note GeneraNotaVenta wrote.
        /// </summary>
        public string FolioNotaVenta
        {
            get { return folioNotaVenta; }
        }

        /// <summary>
        /// Writes one sale note with the totals given and one line per row of partidas whose
        /// quantity is set: 0 quantity, 1 unit, 2 unit price without tax, 3 and 4 tax percents, 5
        /// seller, 6 warehouse, 7 discount percent, 9 article, 12 fixed tax per unit, 35 lot, 36
        /// expiry. The folio is the next one of concept NVEN (tblConceptos). Each line takes its
        /// quantity out of its warehouse at the average cost (clsCostos). A credit amount leaves
        /// that balance open on the note (CREDITO 1, SAL_DOC); the rest counts as paid.
        /// </summary>
        public bool GeneraNotaVenta(string cadenaConexion, short listaPrecio, short tipoFactura, bool factura, string codigoCliente, DateTime fecha, decimal total, ref Array partidas, short caja, decimal subTotal, decimal iva, decimal impuestoIntegrado, string usuario, string nota, string sucursal, decimal anticipo, decimal credito, bool valida, string folioEnlazar, string folioLiquidacion, ref Array series, string texto, ref short respuesta)
        {
            clsCostos costos = new clsCostos();
            using (DbConnection conexion = Conexion.Abrir(cadenaConexion))
            {
                folioNotaVenta = Conexion.SiguienteFolio(conexion, "tblConceptos", "FOL_CON", "COD_CON", "NVEN");
                DateTime ahora = DateTime.Now;
                Conexion.Ejecuta(conexion, "INSERT INTO tblGralVentas (REF_DOC, FOL_GRL, FEC_DOC, HORA_DOC, CAJA_DOC, COD_CLI, SUB_DOC, IVA_DOC, IMPTO_INT, TOT_DOC, CREDITO, IMPORTE_CRED, TOT_PAG, SAL_DOC, STS_DOC, FOL_LIQ, FOL_ENL, COD_SUCU, NOTA, COD_USU, FEC_REG, HORA_REG) VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,2,?,?,?,?,?,?,?)",
                    folioNotaVenta, folioNotaVenta, fecha.Date, ahora, caja, codigoCliente, subTotal, iva, impuestoIntegrado, total, (short)(credito > 0 ? 1 : 0), credito, total - credito, credito, folioLiquidacion, folioEnlazar, sucursal, nota, usuario, ahora.Date, ahora);
                short renglon = 0;
                for (int i = 0; i < partidas.GetLength(1); i++)
                {
                    if (partidas.GetValue(0, i) == null)
                    {
                        continue;
                    }
                    decimal cantidad = Conexion.Decimal(partidas.GetValue(0, i));
                    string unidad = partidas.GetValue(1, i).ToString();
                    decimal precio = Conexion.Decimal(partidas.GetValue(2, i));
                    decimal descuento = Conexion.Decimal(partidas.GetValue(7, i));
                    string almacen = (partidas.GetValue(6, i) ?? "").ToString();
                    string articulo = partidas.GetValue(9, i).ToString();
                    decimal importe = cantidad * precio * (1 - descuento / 100);
                    decimal equivalencia = Conexion.Equivalencia(conexion, articulo, unidad);
                    decimal costo = 0;
                    costos.SalidaPromedioNET(almacen, folioNotaVenta, ref costo, articulo, cadenaConexion);
                    renglon++;
                    Conexion.Ejecuta(conexion, "INSERT INTO tblRenVentas (REF_DOC, NUM_REN, COD1_ART, COD_UND, EQV_UND, CAN_ART, CAN_DEV, PCIO_VEN, IMP1_ART, IMP2_ART, IMP1_REG, IMP2_REG, IMPTO_IMP, POR_DES, COD_ALM, COD_VEN, COS_UNI, NUM_LOT, FEC_CAD) VALUES (?,?,?,?,?,?,0,?,?,?,?,?,?,?,?,?,?,?,?)",
                        folioNotaVenta, renglon, articulo, unidad, equivalencia, cantidad, precio, Conexion.Decimal(partidas.GetValue(3, i)), Conexion.Decimal(partidas.GetValue(4, i)),
                        importe * Conexion.Decimal(partidas.GetValue(3, i)) / 100, importe * Conexion.Decimal(partidas.GetValue(4, i)) / 100, Conexion.Decimal(partidas.GetValue(12, i)) * cantidad,
                        descuento, almacen, (partidas.GetValue(5, i) ?? "").ToString(), costo * equivalencia, (partidas.GetValue(35, i) ?? "").ToString(), (partidas.GetValue(36, i) ?? "").ToString());
                    Conexion.MueveExistencia(conexion, articulo, almacen, -cantidad * equivalencia);
                    bool sinEntradas = false;
                    costos.AplicarSalidasNET(almacen, articulo, cadenaConexion, ref sinEntradas);
                }
                respuesta = 0;
                return true;
            }
        }

        /// <summary>
        /// Writes one customer order from pedido: 0 quantity, 1 article, 2 unit, 3 unit price with
        /// tax, 4 unit price without tax, 5 discount percent, 6 fixed tax of the row; rows without
        /// an article are skipped. The order takes the next general folio of type PEDI, returned in
        /// folio; the folio it came with is kept as FOL_REF. The route and truck are the seller's
        /// (tblVendedores).
        /// </summary>
        public void GeneraPedido(string cadenaConexion, ref string folio, string vendedor, string codigoCliente, ref Array pedido, DateTime fecha, string almacen, string referencia, decimal impuestoIntegrado, string sucursal, bool noFacturar, int tipoPedido, string nota, int estatus)
        {
            using (DbConnection conexion = Conexion.Abrir(cadenaConexion))
            {
                string folioPedido = Conexion.FolioGeneral(conexion, "PEDI");
                DataTable datosVendedor = Conexion.Tabla(conexion, "SELECT COD_RUTA, NUM_CAM FROM tblVendedores WHERE COD_VEN=?", vendedor);
                string ruta = datosVendedor.Rows.Count > 0 ? datosVendedor.Rows[0]["COD_RUTA"].ToString() : "";
                string camion = datosVendedor.Rows.Count > 0 ? datosVendedor.Rows[0]["NUM_CAM"].ToString() : "";
                decimal subTotal = 0, total = 0, fijo = 0;
                for (int i = 0; i < pedido.GetLength(1); i++)
                {
                    if (pedido.GetValue(1, i) == null)
                    {
                        continue;
                    }
                    decimal cantidad = Conexion.Decimal(pedido.GetValue(0, i));
                    decimal factor = 1 - Conexion.Decimal(pedido.GetValue(5, i)) / 100;
                    subTotal += cantidad * Conexion.Decimal(pedido.GetValue(4, i)) * factor;
                    total += cantidad * Conexion.Decimal(pedido.GetValue(3, i)) * factor;
                    fijo += Conexion.Decimal(pedido.GetValue(6, i));
                    DataTable tasas = Conexion.Tabla(conexion, "SELECT I1.POR_IMP, I2.POR_IMP FROM (tblCatArticulos LEFT JOIN tblImpuestos I1 ON tblCatArticulos.COD_IMP=I1.COD_IMP) LEFT JOIN tblImpuestos I2 ON tblCatArticulos.IMP2_ART=I2.COD_IMP WHERE COD1_ART=?", pedido.GetValue(1, i).ToString());
                    Conexion.Ejecuta(conexion, "INSERT INTO tblRenPedidos (FOL_PED, COD1_ART, COD_UND, PCIO_UNI, CAN_HNH, CAN_PRE, CAN_CAR, CAN_ENT, IMP1_ART, IMP2_ART, PRE_ART, POR_DES, IMPTO_IMP, COD_RUTA, STS_PED, CAN_BACK, IMP0_ART) VALUES (?,?,?,?,?,0,0,0,?,?,?,?,?,?,?,0,0)",
                        folioPedido, pedido.GetValue(1, i).ToString(), pedido.GetValue(2, i).ToString(), Conexion.Decimal(pedido.GetValue(3, i)), cantidad,
                        tasas.Rows.Count > 0 ? Conexion.Decimal(tasas.Rows[0][0]) : 0m, tasas.Rows.Count > 0 ? Conexion.Decimal(tasas.Rows[0][1]) : 0m,
                        Conexion.Decimal(pedido.GetValue(4, i)), Conexion.Decimal(pedido.GetValue(5, i)), Conexion.Decimal(pedido.GetValue(6, i)), ruta, (byte)estatus);
                }
                Conexion.Ejecuta(conexion, "INSERT INTO tblEncPedidos (FOL_PED, FEC_PED, COD_RUTA, COD_CLI, COD_VEN, HORA_DOC, STS_PED, NUM_CAM, COD_ALM, SUB_PED, IVA_PED, TOT_PED, NOTA, REF_PED, COD_SUCU, IMPTO_IMPTOT, IMPTO_INT, TIPO_PED, CAM_PED, ENVIADO, FOL_REF, VEN_ENT, FOL_FACTURA, CARGO_PED, CVE_ENT) VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,0,0,?,'','',0,0)",
                    folioPedido, fecha.Date, ruta, codigoCliente, vendedor, DateTime.Now, (byte)estatus, camion, almacen, subTotal, total - subTotal - fijo, total, nota, referencia, sucursal, fijo, impuestoIntegrado, (byte)tipoPedido, folio);
                folio = folioPedido;
            }
        }
    }
}
