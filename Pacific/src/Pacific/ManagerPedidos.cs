/*
 * Loads, stores and advances orders kept as a header row in tblEncPedidos plus line rows in
 * tblRenPedidos, mapping them to PedidoED objects that carry a Detalles list of DetallePedido.
 * Each public method builds its own DataBase from the three fields set by the constructor, opens
 * and closes any connection inside the call, and builds SQL by joining text, with EscaparTexto
 * quoting strings and Numero formatting decimals. AddPedido and UpdatePedido write a header first
 * and then its lines. UpdateEstatusPedido reloads the order through GetPedido and, depending on
 * the stored status and the one asked for, also moves stock, creates a sale note, charges and
 * payments, a delivery charge, and prints a ticket. GetSumaCambiosPedidos and GetCodigoCaja are
 * single-query lookups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PS_FuncionesVB;
using PS_ValidarArticulo;
using clsArticulos = PS_ValidarArticulo.clsArticulos;
using MiteVo;
using System.Data.Common;
using Pacific;
using System.Windows.Forms;

namespace Pacific
{
    /// <summary>
    /// Keeps no connection or reader between calls. Instances can be reused, because each method
    /// starts from the fields and nothing else carries over from one call to the next.
    /// </summary>
    public class ManagerPedidos
    {
        /// <summary>
        /// companyId and appPath are set once by the constructor. Together with
        /// conexionDelfinEmpresas, they are passed to every DataBase, ManagerProducts, Almacenista,
        /// ManagerVendedores and Impuestos instance and every RegresaFolioGrl call here. appPath is
        /// also the path given to each ReadIni call.
        /// </summary>
        short companyId;
        /// <summary>
        /// Internal, so other code in the assembly can change it after construction. Each method
        /// passes on whatever value it holds at the moment of the call.
        /// </summary>
        internal string conexionDelfinEmpresas = "";
        string appPath = "";
        public ManagerPedidos(string appPath, short companyId, string conexionBDEmpresas)//Constructor 
        {
            this.appPath = appPath;
            this.companyId = companyId;
            this.conexionDelfinEmpresas = "";
        }

        private static string EscaparTexto(string valor)
        {
            // Doubles every single quote so the value can sit between quotes in the SQL text. For
            // example, 12'A becomes 12''A. A null input returns null, and joining null into a
            // string adds nothing, so the column then receives an empty literal ''.
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// A decimal as SQL reads it, with a point whatever the culture.
        /// </summary>
        private static string Numero(decimal valor)
        {
            // Example: under a culture whose decimal separator is a comma, 12.5m.ToString() gives
            // "12,5", which inside a VALUES list would read as two values. With InvariantCulture
            // the text is "12.5", and no group separators are added.
            return valor.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns the order whose header matches both the folio and the type, with all its lines,
        /// or null when no header matches. Callers such as UpdateEstatusPedido rely on that null to
        /// mean "nothing to change".
        /// </summary>
        public PedidoED GetPedido(string folio, TypePedido tipoPedido)
        {
            PedidoED pedido = null;
            DataBase db = new DataBase(this.appPath, this.companyId, this.conexionDelfinEmpresas);
            DbConnection connection = db.CreateDBConnection();
            // This one connection carries the header reader and every line reader opened inside
            // the loop, and it is closed only after the last header row.
            connection.Open();

            // The enum is sent as its byte value. Convert.ToByte throws OverflowException if an
            // enum value lies outside 0 to 255.
            System.Data.Common.DbDataReader dr = db.ExecuteReader("SELECT tblEncPedidos.FOL_PED, tblEncPedidos.FEC_PED, tblEncPedidos.COD_RUTA, tblEncPedidos.COD_CLI, tblEncPedidos.COD_VEN, tblEncPedidos.HORA_DOC, tblEncPedidos.STS_PED, tblEncPedidos.NUM_CAM, tblEncPedidos.COD_ALM, tblEncPedidos.SUB_PED, tblEncPedidos.IVA_PED, tblEncPedidos.TOT_PED, tblEncPedidos.NOTA, tblEncPedidos.REF_PED, tblEncPedidos.COD_SUCU, tblEncPedidos.IMPTO_IMPTOT, tblEncPedidos.IMPTO_INT, tblEncPedidos.TIPO_PED, tblEncPedidos.CAM_PED FROM tblEncPedidos WHERE tblEncPedidos.FOL_PED ='" + EscaparTexto(folio) + "' AND TIPO_PED=" + Convert.ToByte(tipoPedido) + " ;", connection);
            // When more than one header matches, each one is built with its own lines, and the
            // pedido returned is the last one read.
            while (dr.Read())
            {
                pedido = new PedidoED();
                pedido.Folio = dr["FOL_PED"].ToString();
                // Convert.ToDateTime, ToDecimal and ToByte throw on DBNull, so every numeric and
                // date column read this way must hold a value. Text columns go through ToString,
                // which turns DBNull into an empty string.
                pedido.Fecha = Convert.ToDateTime(dr["FEC_PED"]);
                pedido.Ruta = dr["COD_RUTA"].ToString();
                pedido.Cliente = dr["COD_CLI"].ToString();
                pedido.Vendedor = dr["COD_VEN"].ToString();
                // HORA_DOC is cast directly, so the provider must hand the column back as a
                // TimeSpan. Any other type, including DBNull, throws InvalidCastException.
                pedido.Hora = (TimeSpan)dr["HORA_DOC"];
                pedido.Estatus = Convert.ToByte(dr["STS_PED"]);
                pedido.Vehiculo = dr["NUM_CAM"].ToString();
                pedido.Almacen = dr["COD_ALM"].ToString();
                // The totals are written into the Totales object the new PedidoED already holds,
                // not into a new one.
                pedido.Totales.SubTotal = Convert.ToDecimal(dr["SUB_PED"]);
                pedido.Totales.Iva = Convert.ToDecimal(dr["IVA_PED"]);
                pedido.Totales.Total = Convert.ToDecimal(dr["TOT_PED"]);
                pedido.Nota = dr["NOTA"].ToString();
                pedido.Referencia = dr["REF_PED"].ToString();
                pedido.Sucursal = dr["COD_SUCU"].ToString();
                pedido.ImpuestoTotalenImporte = Convert.ToDecimal(dr["IMPTO_IMPTOT"]);
                pedido.ImpuestoIntegrado = Convert.ToDecimal(dr["IMPTO_INT"]);
                pedido.Tipo = Convert.ToByte(dr["TIPO_PED"]);
                pedido.Cambio = Convert.ToDecimal(dr["CAM_PED"]);

                // Lines are selected by FOL_PED alone, with no TIPO_PED filter. This reader runs
                // on the same connection while the header reader is still open.
                System.Data.Common.DbDataReader drDetalle = db.ExecuteReader("SELECT tblRenPedidos.COD1_ART, tblRenPedidos.COD_UND, tblRenPedidos.PCIO_UNI, tblRenPedidos.CAN_HNH, tblRenPedidos.CAN_PRE, tblRenPedidos.CAN_CAR,tblRenPedidos.CAN_ENT, tblRenPedidos.IMP1_ART, tblRenPedidos.IMP2_ART, tblRenPedidos.PRE_ART, tblRenPedidos.POR_DES, tblRenPedidos.IMPTO_IMP FROM tblRenPedidos WHERE tblRenPedidos.FOL_PED ='" + EscaparTexto(folio) + "';", connection);
                while (drDetalle.Read())
                {
                    DetallePedido detalle = new DetallePedido();
                    detalle.Codigo1Articulo = drDetalle["COD1_ART"].ToString();
                    detalle.Unidad = drDetalle["COD_UND"].ToString();
                    detalle.PrecioUnitario = Convert.ToDecimal(drDetalle["PCIO_UNI"]);
                    detalle.CantidadHandHeld = Convert.ToDecimal(drDetalle["CAN_HNH"]);
                    detalle.CantidadPreventa = Convert.ToDecimal(drDetalle["CAN_PRE"]);
                    detalle.CantidadCargada = Convert.ToDecimal(drDetalle["CAN_CAR"]);
                    detalle.CantidadEntregada = Convert.ToDecimal(drDetalle["CAN_ENT"]);
                    detalle.Impuesto1 = Convert.ToDecimal(drDetalle["IMP1_ART"]);
                    detalle.Impuesto2 = Convert.ToDecimal(drDetalle["IMP2_ART"]);
                    detalle.PreciosinImpuesto = Convert.ToDecimal(drDetalle["PRE_ART"]);
                    detalle.PorcentajeDescuento = Convert.ToDecimal(drDetalle["POR_DES"]);
                    detalle.ImpuestoExento = Convert.ToDecimal(drDetalle["IMPTO_IMP"]);

                    // There is no ORDER BY, so Detalles follows whatever row order the database
                    // returns.
                    pedido.Detalles.Add(detalle);
                }
                // The line reader is closed before the next header row is read, so at most one
                // line reader is open at a time.
                drDetalle.Close();
            }
            dr.Close();
            // The connection is closed after the header reader, which was opened on it.
            connection.Close();
            return pedido;
        }//GetPedido


        /// <summary>
        /// Same mapping as GetPedido, for every header of the given type. It returns an empty list,
        /// never null, when none match. One line query runs per header, so 30 orders cost 31
        /// queries.
        /// </summary>
        public List<PedidoED> GetPedidos(TypePedido tipoPedido)
        {
            // The list is created before the query, so a type with no headers still returns an
            // empty list.
            List<PedidoED> pedidos = new List<PedidoED>();
            // Reassigned on every header row, so each list element is a separate PedidoED object.
            PedidoED pedido = null;
            DataBase db = new DataBase(this.appPath, this.companyId, this.conexionDelfinEmpresas);
            DbConnection connection = db.CreateDBConnection();
            connection.Open();

            // The only filter is TIPO_PED, so orders of every status are returned.
            System.Data.Common.DbDataReader dr = db.ExecuteReader("SELECT tblEncPedidos.FOL_PED, tblEncPedidos.FEC_PED, tblEncPedidos.COD_RUTA, tblEncPedidos.COD_CLI, tblEncPedidos.COD_VEN, tblEncPedidos.HORA_DOC, tblEncPedidos.STS_PED, tblEncPedidos.NUM_CAM, tblEncPedidos.COD_ALM, tblEncPedidos.SUB_PED, tblEncPedidos.IVA_PED, tblEncPedidos.TOT_PED, tblEncPedidos.NOTA, tblEncPedidos.REF_PED, tblEncPedidos.COD_SUCU, tblEncPedidos.IMPTO_IMPTOT, tblEncPedidos.IMPTO_INT, tblEncPedidos.TIPO_PED, tblEncPedidos.CAM_PED FROM tblEncPedidos WHERE TIPO_PED=" + Convert.ToByte(tipoPedido) + " ;", connection);
            while (dr.Read())
            {
                pedido = new PedidoED();
                pedido.Folio = dr["FOL_PED"].ToString();
                pedido.Fecha = Convert.ToDateTime(dr["FEC_PED"]);
                pedido.Ruta = dr["COD_RUTA"].ToString();
                pedido.Cliente = dr["COD_CLI"].ToString();
                pedido.Vendedor = dr["COD_VEN"].ToString();
                pedido.Hora = (TimeSpan)dr["HORA_DOC"];
                pedido.Estatus = Convert.ToByte(dr["STS_PED"]);
                pedido.Vehiculo = dr["NUM_CAM"].ToString();
                pedido.Almacen = dr["COD_ALM"].ToString();
                pedido.Totales.SubTotal = Convert.ToDecimal(dr["SUB_PED"]);
                pedido.Totales.Iva = Convert.ToDecimal(dr["IVA_PED"]);
                pedido.Totales.Total = Convert.ToDecimal(dr["TOT_PED"]);
                pedido.Nota = dr["NOTA"].ToString();
                pedido.Referencia = dr["REF_PED"].ToString();
                pedido.Sucursal = dr["COD_SUCU"].ToString();
                pedido.ImpuestoTotalenImporte = Convert.ToDecimal(dr["IMPTO_IMPTOT"]);
                pedido.ImpuestoIntegrado = Convert.ToDecimal(dr["IMPTO_INT"]);
                pedido.Tipo = Convert.ToByte(dr["TIPO_PED"]);
                pedido.Cambio = Convert.ToDecimal(dr["CAM_PED"]);

                // The folio comes back from the header row just read and is escaped again before
                // it goes into the line query.
                System.Data.Common.DbDataReader drDetalle = db.ExecuteReader("SELECT tblRenPedidos.COD1_ART, tblRenPedidos.COD_UND, tblRenPedidos.PCIO_UNI, tblRenPedidos.CAN_HNH, tblRenPedidos.CAN_PRE, tblRenPedidos.CAN_CAR,tblRenPedidos.CAN_ENT, tblRenPedidos.IMP1_ART, tblRenPedidos.IMP2_ART, tblRenPedidos.PRE_ART, tblRenPedidos.POR_DES, tblRenPedidos.IMPTO_IMP FROM tblRenPedidos WHERE tblRenPedidos.FOL_PED ='" + EscaparTexto(pedido.Folio) + "';", connection);
                while (drDetalle.Read())
                {
                    DetallePedido detalle = new DetallePedido();
                    detalle.Codigo1Articulo = drDetalle["COD1_ART"].ToString();
                    detalle.Unidad = drDetalle["COD_UND"].ToString();
                    detalle.PrecioUnitario = Convert.ToDecimal(drDetalle["PCIO_UNI"]);
                    detalle.CantidadHandHeld = Convert.ToDecimal(drDetalle["CAN_HNH"]);
                    detalle.CantidadPreventa = Convert.ToDecimal(drDetalle["CAN_PRE"]);
                    detalle.CantidadCargada = Convert.ToDecimal(drDetalle["CAN_CAR"]);
                    detalle.CantidadEntregada = Convert.ToDecimal(drDetalle["CAN_ENT"]);
                    detalle.Impuesto1 = Convert.ToDecimal(drDetalle["IMP1_ART"]);
                    detalle.Impuesto2 = Convert.ToDecimal(drDetalle["IMP2_ART"]);
                    detalle.PreciosinImpuesto = Convert.ToDecimal(drDetalle["PRE_ART"]);
                    detalle.PorcentajeDescuento = Convert.ToDecimal(drDetalle["POR_DES"]);
                    detalle.ImpuestoExento = Convert.ToDecimal(drDetalle["IMPTO_IMP"]);

                    pedido.Detalles.Add(detalle);
                }
                drDetalle.Close();
                // The order is added after its lines are loaded, so every element already holds
                // its full Detalles list.
                pedidos.Add(pedido);
            }
            dr.Close();
            connection.Close();
            return pedidos;
        }//GetPedidos

        /// <summary>
        /// Same as the single-filter GetPedidos, but the header query also filters STS_PED. For
        /// example, passing En_Ruta returns only orders whose stored status is En_Ruta.
        /// </summary>
        public List<PedidoED> GetPedidos(TypePedido tipoPedido, EstatusPedido estatusPedido)
        {
            // Empty, never null, when no header matches both values.
            List<PedidoED> pedidos = new List<PedidoED>();
            PedidoED pedido = null;
            DataBase db = new DataBase(this.appPath, this.companyId, this.conexionDelfinEmpresas);
            DbConnection connection = db.CreateDBConnection();
            connection.Open();

            // Both enums are sent as their byte values, so the numbers stored in TIPO_PED and
            // STS_PED must match the enum numbering.
            System.Data.Common.DbDataReader dr = db.ExecuteReader("SELECT tblEncPedidos.FOL_PED, tblEncPedidos.FEC_PED, tblEncPedidos.COD_RUTA, tblEncPedidos.COD_CLI, tblEncPedidos.COD_VEN, tblEncPedidos.HORA_DOC, tblEncPedidos.STS_PED, tblEncPedidos.NUM_CAM, tblEncPedidos.COD_ALM, tblEncPedidos.SUB_PED, tblEncPedidos.IVA_PED, tblEncPedidos.TOT_PED, tblEncPedidos.NOTA, tblEncPedidos.REF_PED, tblEncPedidos.COD_SUCU, tblEncPedidos.IMPTO_IMPTOT, tblEncPedidos.IMPTO_INT, tblEncPedidos.TIPO_PED, tblEncPedidos.CAM_PED FROM tblEncPedidos WHERE TIPO_PED=" + Convert.ToByte(tipoPedido) + " AND tblEncPedidos.STS_PED=" + Convert.ToByte(estatusPedido) + " ;", connection);
            while (dr.Read())
            {
                pedido = new PedidoED();
                pedido.Folio = dr["FOL_PED"].ToString();
                pedido.Fecha = Convert.ToDateTime(dr["FEC_PED"]);
                pedido.Ruta = dr["COD_RUTA"].ToString();
                pedido.Cliente = dr["COD_CLI"].ToString();
                pedido.Vendedor = dr["COD_VEN"].ToString();
                pedido.Hora = (TimeSpan)dr["HORA_DOC"];
                pedido.Estatus = Convert.ToByte(dr["STS_PED"]);
                pedido.Vehiculo = dr["NUM_CAM"].ToString();
                pedido.Almacen = dr["COD_ALM"].ToString();
                pedido.Totales.SubTotal = Convert.ToDecimal(dr["SUB_PED"]);
                pedido.Totales.Iva = Convert.ToDecimal(dr["IVA_PED"]);
                pedido.Totales.Total = Convert.ToDecimal(dr["TOT_PED"]);
                pedido.Nota = dr["NOTA"].ToString();
                pedido.Referencia = dr["REF_PED"].ToString();
                pedido.Sucursal = dr["COD_SUCU"].ToString();
                pedido.ImpuestoTotalenImporte = Convert.ToDecimal(dr["IMPTO_IMPTOT"]);
                pedido.ImpuestoIntegrado = Convert.ToDecimal(dr["IMPTO_INT"]);
                pedido.Tipo = Convert.ToByte(dr["TIPO_PED"]);
                pedido.Cambio = Convert.ToDecimal(dr["CAM_PED"]);

                // Again filtered by folio only, as in GetPedido.
                System.Data.Common.DbDataReader drDetalle = db.ExecuteReader("SELECT tblRenPedidos.COD1_ART, tblRenPedidos.COD_UND, tblRenPedidos.PCIO_UNI, tblRenPedidos.CAN_HNH, tblRenPedidos.CAN_PRE, tblRenPedidos.CAN_CAR,tblRenPedidos.CAN_ENT, tblRenPedidos.IMP1_ART, tblRenPedidos.IMP2_ART, tblRenPedidos.PRE_ART, tblRenPedidos.POR_DES, tblRenPedidos.IMPTO_IMP FROM tblRenPedidos WHERE tblRenPedidos.FOL_PED ='" + EscaparTexto(pedido.Folio) + "';", connection);
                while (drDetalle.Read())
                {
                    DetallePedido detalle = new DetallePedido();
                    detalle.Codigo1Articulo = drDetalle["COD1_ART"].ToString();
                    detalle.Unidad = drDetalle["COD_UND"].ToString();
                    detalle.PrecioUnitario = Convert.ToDecimal(drDetalle["PCIO_UNI"]);
                    detalle.CantidadHandHeld = Convert.ToDecimal(drDetalle["CAN_HNH"]);
                    detalle.CantidadPreventa = Convert.ToDecimal(drDetalle["CAN_PRE"]);
                    detalle.CantidadCargada = Convert.ToDecimal(drDetalle["CAN_CAR"]);
                    detalle.CantidadEntregada = Convert.ToDecimal(drDetalle["CAN_ENT"]);
                    detalle.Impuesto1 = Convert.ToDecimal(drDetalle["IMP1_ART"]);
                    detalle.Impuesto2 = Convert.ToDecimal(drDetalle["IMP2_ART"]);
                    detalle.PreciosinImpuesto = Convert.ToDecimal(drDetalle["PRE_ART"]);
                    detalle.PorcentajeDescuento = Convert.ToDecimal(drDetalle["POR_DES"]);
                    detalle.ImpuestoExento = Convert.ToDecimal(drDetalle["IMPTO_IMP"]);

                    pedido.Detalles.Add(detalle);
                }
                drDetalle.Close();
                // Each order is added with its lines already filled in.
                pedidos.Add(pedido);
            }
            dr.Close();
            connection.Close();
            return pedidos;
        }//GetPedidos

        /// <summary>
        /// Inserts the order header and then its lines, always with status En_Preparacion and the
        /// current clock time. A duplicate folio is retried with a new folio taken from the PEDI
        /// counter. Every 40 failures the counter is called with true and the count starts again.
        /// Any other failure removes what was written of the order and is thrown to the caller.
        /// </summary>
        public void AddPedido(PedidoED pedido)
        {
            // The same DataBase object runs every statement of the insert. The cleanup after a
            // failure is done by explicit DELETE statements in the catch block.
            DataBase db = new DataBase(this.appPath, this.companyId, this.conexionDelfinEmpresas);
            Boolean add = false;
            // FEC_PED comes from pedido.Fecha, while HORA_DOC comes from the clock value taken
            // here. pedido.Hora is not read by this method.
            DateTime fecha = pedido.Fecha;
            DateTime hora = DateTime.Now;
            // The provider number is passed to both Formatos calls, together with the value to
            // format.
            Byte proveedor = db.ProviderNumber;
            // Counts folio collisions since the last reset. It goes back to 0 at 40, so a Byte is
            // enough.
            Byte intentos = 0;
            // The loop ends only when add is true after the lines are written, or when the catch
            // block rethrows.
            while (!add)
            {
                try
                {
                    // Totals and quantities are joined into the SQL with a decimal point.
                    db.ExecuteCommand("INSERT INTO tblEncPedidos (FOL_PED, FEC_PED, COD_RUTA, COD_CLI, COD_VEN, HORA_DOC, STS_PED, NUM_CAM, COD_ALM, SUB_PED, IVA_PED, TOT_PED, NOTA, REF_PED, COD_SUCU, IMPTO_IMPTOT, IMPTO_INT, TIPO_PED, CAM_PED, ENVIADO, FOL_REF, VEN_ENT, FOL_FACTURA, CARGO_PED, CVE_ENT) VALUES ('" + EscaparTexto(pedido.Folio) + "', " + Formatos.GenerarFecha(fecha,proveedor) + ",'" + EscaparTexto(pedido.Ruta) + "','" + EscaparTexto(pedido.Cliente) + "','" + EscaparTexto(pedido.Vendedor) + "', " + Formatos.GenerarHora(hora,proveedor) + "," + Convert.ToByte(EstatusPedido.En_Preparacion) + ",'" + EscaparTexto(pedido.Vehiculo) + "', '" + EscaparTexto(pedido.Almacen) + "', " + Numero(pedido.Totales.SubTotal) + ", " + Numero(pedido.Totales.Iva) + ", " + Numero(pedido.Totales.Total) + ",'" + EscaparTexto(pedido.Nota) + "', '" + EscaparTexto(pedido.Referencia) + "', '" + EscaparTexto(pedido.Sucursal) + "', " + Numero(pedido.ImpuestoTotalenImporte) + "," + Numero(pedido.ImpuestoIntegrado) + "," + pedido.Tipo + "," + Numero(pedido.Cambio) + ",0,'','','',0,0)");
                    // add is set only once the header insert has returned. If ExecuteCommand
                    // throws, add is still false when the catch block runs, so that block deletes
                    // nothing.
                    add = true;

                    // A separate connection opened only for the tblEncPedidosRest check. It is
                    // closed before any line insert.
                    DbConnection connection = db.CreateDBConnection();
                    connection.Open();

                    // A folio that already exists in tblEncPedidosRest is not accepted. The header
                    // that was just inserted is deleted, add goes back to false, and the loop runs
                    // again with the next folio of the PEDI counter.
                    System.Data.Common.DbDataReader dr = db.ExecuteReader("SELECT FOL_PED FROM tblEncPedidosRest WHERE FOL_PED='" + EscaparTexto(pedido.Folio) + "';", connection);
                    // Any returned row whose FOL_PED is not empty rejects the folio. A row with an
                    // empty FOL_PED changes nothing.
                    while (dr.Read())
                    {
                        // When this is true, add drops back to false and the header just written
                        // is deleted, so the order is never left half-stored under a folio already
                        // used in tblEncPedidosRest.
                        if (dr["FOL_PED"].ToString().Length > 0)
                        {
                            add = false;
                            db.ExecuteCommand("DELETE FROM tblEncPedidos WHERE FOL_PED='" + EscaparTexto(pedido.Folio) + "'");
                        }
                    }
                    connection.Close();
                    // Example: folio P100 is found in tblEncPedidosRest. The P100 header is
                    // deleted, pedido.Folio is replaced by the result of RegresaFolioGrl(true,
                    // "PEDI", ...), and the loop inserts the header again under the new folio.
                    if (!add)
                        pedido.Folio = FunctionStatic.RegresaFolioGrl(true, "PEDI", this.appPath, this.companyId, this.conexionDelfinEmpresas);
                    // Reached only when the header is stored and the folio passed the
                    // tblEncPedidosRest check.
                    if (add)
                    {
                        foreach (DetallePedido detalle in pedido.Detalles)
                        {
                            // Each line takes FOL_PED and COD_RUTA from the header. It gets
                            // STS_PED En_Preparacion like the header, and fixed zeros for CAN_BACK
                            // and IMP0_ART.
                            db.ExecuteCommand("INSERT INTO tblRenPedidos (FOL_PED, COD1_ART, COD_UND, PCIO_UNI, CAN_HNH, CAN_PRE, CAN_CAR, CAN_ENT, IMP1_ART, IMP2_ART, PRE_ART, POR_DES, IMPTO_IMP, COD_RUTA,STS_PED,CAN_BACK,IMP0_ART) VALUES ('" + EscaparTexto(pedido.Folio) + "', '" + EscaparTexto(detalle.Codigo1Articulo) + "','" + EscaparTexto(detalle.Unidad) + "'," + Numero(detalle.PrecioUnitario) + "," + Numero(detalle.CantidadHandHeld) + "," + Numero(detalle.CantidadPreventa) + "," + Numero(detalle.CantidadCargada) + "," + Numero(detalle.CantidadEntregada) + "," + Numero(detalle.Impuesto1) + "," + Numero(detalle.Impuesto2) + "," + Numero(detalle.PreciosinImpuesto) + "," + Numero(detalle.PorcentajeDescuento) + "," + Numero(detalle.ImpuestoExento) + ",'" + EscaparTexto(pedido.Ruta) + "'," + Convert.ToByte(EstatusPedido.En_Preparacion) + ",0,0);");
                        }
                        // The counter is called once more after the lines are written, and its
                        // return value is discarded. pedido.Folio keeps the folio the order was
                        // stored under.
                        FunctionStatic.RegresaFolioGrl(true, "PEDI", this.appPath, this.companyId, this.conexionDelfinEmpresas);
                        // add is already true here. The loop ends when control leaves the try
                        // block.
                        add = true;
                    }
                }
                catch
                {
                    // A failure after the header was kept, during the line inserts, removes that
                    // header and the lines already written, and the loop runs again.
                    if (add)
                    {
                        // The lines are deleted before the header, both by the current
                        // pedido.Folio, which is the folio the lines were written under.
                        db.ExecuteCommand("DELETE FROM tblRenPedidos WHERE FOL_PED='" + EscaparTexto(pedido.Folio) + "';");
                        db.ExecuteCommand("DELETE FROM tblEncPedidos WHERE FOL_PED='" + EscaparTexto(pedido.Folio) + "'");
                        add = false;
                    }
                    // Only a folio already taken is tried again; any other failure would come
                    // back on every round.
                    using (DbConnection cnn = Conexion.Abrir(db.ConnectionString))
                        if (Conexion.Valor(cnn, "SELECT FOL_PED FROM tblEncPedidos WHERE FOL_PED=?", pedido.Folio) == null)
                            throw;
                    // Reached only when a header row with pedido.Folio was found, which is the
                    // case of a folio already taken.
                    intentos++;
                    // Example: failures 1 to 39 each fetch the next folio with
                    // RegresaFolioGrl(false, ...). On the 40th failure intentos reaches 40, the
                    // call is made with true, and counting starts again at 0.
                    if (intentos >= 40)
                    {
                        pedido.Folio = FunctionStatic.RegresaFolioGrl(true, "PEDI", this.appPath, this.companyId, this.conexionDelfinEmpresas);
                        // The reset keeps the Byte counter within 0 to 40.
                        intentos = 0;
                    }
                    else { pedido.Folio = FunctionStatic.RegresaFolioGrl(false, "PEDI", this.appPath, this.companyId, this.conexionDelfinEmpresas); }
                }
            }
        }//AddPedido

        /// <summary>
        /// Rewrites the header and lines of the order whose FOL_PED equals pedido.Folio. FOL_PED is
        /// set to that same folio, so the key stays the same. STS_PED is put back to En_Preparacion
        /// whatever status the order had. If no header has that folio, the UPDATE changes no row,
        /// but the line delete and inserts still run.
        /// </summary>
        public void UpdatePedido(PedidoED pedido)
        {
            DataBase db = new DataBase(this.appPath, this.companyId, this.conexionDelfinEmpresas);
            DateTime fecha = pedido.Fecha;
            // The stored time is the TimeSpan placed on the first day of year 1. For example,
            // 13:45 becomes 0001-01-01 13:45, and GenerarHora receives that DateTime.
            DateTime horaTs = new DateTime(pedido.Hora.Ticks);            
            // The provider number goes to both Formatos calls, as in AddPedido.
            Byte proveedor = db.ProviderNumber;
            db.ExecuteCommand("UPDATE tblEncPedidos SET FOL_PED='" + EscaparTexto(pedido.Folio) + "', FEC_PED=" + Formatos.GenerarFecha(fecha,proveedor) + ", COD_RUTA='" + EscaparTexto(pedido.Ruta) + "', COD_CLI='" + EscaparTexto(pedido.Cliente) + "', COD_VEN='" + EscaparTexto(pedido.Vendedor) + "', HORA_DOC=" + Formatos.GenerarHora(horaTs,proveedor) + ", STS_PED=" + Convert.ToByte(EstatusPedido.En_Preparacion) + ", NUM_CAM='" + EscaparTexto(pedido.Vehiculo) + "', COD_ALM='" + EscaparTexto(pedido.Almacen) + "', SUB_PED=" + Numero(pedido.Totales.SubTotal) + ", IVA_PED=" + Numero(pedido.Totales.Iva) + ", TOT_PED=" + Numero(pedido.Totales.Total) + ", NOTA='" + EscaparTexto(pedido.Nota) + "', REF_PED='" + EscaparTexto(pedido.Referencia) + "', COD_SUCU='" + EscaparTexto(pedido.Sucursal) + "', IMPTO_IMPTOT=" + Numero(pedido.ImpuestoTotalenImporte) + ", IMPTO_INT=" + Numero(pedido.ImpuestoIntegrado) + ", TIPO_PED=" + pedido.Tipo + ", CAM_PED=" + Numero(pedido.Cambio) + " WHERE FOL_PED='" + EscaparTexto(pedido.Folio) + "'");
            // Lines are replaced as a whole: every stored line for the folio is deleted, then each
            // element of Detalles is inserted. An empty Detalles leaves the order with no lines.
            db.ExecuteCommand("DELETE FROM tblRenPedidos WHERE FOL_PED='" + EscaparTexto(pedido.Folio) + "';");

            foreach (DetallePedido detalle in pedido.Detalles)
            {
                // Same column list and fixed values as the line insert in AddPedido, so a line
                // written by either method has the same shape.
                db.ExecuteCommand("INSERT INTO tblRenPedidos (FOL_PED, COD1_ART, COD_UND, PCIO_UNI, CAN_HNH, CAN_PRE, CAN_CAR, CAN_ENT, IMP1_ART, IMP2_ART, PRE_ART, POR_DES, IMPTO_IMP, COD_RUTA,STS_PED,CAN_BACK,IMP0_ART) VALUES ('" + EscaparTexto(pedido.Folio) + "', '" + EscaparTexto(detalle.Codigo1Articulo) + "','" + EscaparTexto(detalle.Unidad) + "'," + Numero(detalle.PrecioUnitario) + "," + Numero(detalle.CantidadHandHeld) + "," + Numero(detalle.CantidadPreventa) + "," + Numero(detalle.CantidadCargada) + "," + Numero(detalle.CantidadEntregada) + "," + Numero(detalle.Impuesto1) + "," + Numero(detalle.Impuesto2) + "," + Numero(detalle.PreciosinImpuesto) + "," + Numero(detalle.PorcentajeDescuento) + "," + Numero(detalle.ImpuestoExento) + ",'" + EscaparTexto(pedido.Ruta) + "'," + Convert.ToByte(EstatusPedido.En_Preparacion) + ",0,0);");
            }
        }//UpdatePedido

        /// <summary>
        /// The status passed in names the step being finished, not the status that results. Passing
        /// En_Preparacion moves an En_Preparacion order to Para_Entrega, Para_Entrega moves to
        /// En_Ruta, and En_Ruta moves to Entregado. Cancelado and Liquidado are set directly. It
        /// returns true only when one of these transitions is carried out.
        /// </summary>
        public Boolean UpdateEstatusPedido(string folioPedido, EstatusPedido estatusPedido, string userRegistra, Int16 codigoCaja,string codigoVendedor)
        {
            // Stays false for every pair of requested and stored status that has no case below.
            Boolean actualiza = false;
            DataBase db = new DataBase(this.appPath, this.companyId, this.conexionDelfinEmpresas);            
            // The order is looked up as TypePedido.EntregaDomicilio only. A folio of any other
            // type gives null, and the method returns false without writing.
            PedidoED pedido = this.GetPedido(folioPedido, TypePedido.EntregaDomicilio);

            if (pedido != null)
            {
                // Outer switch: the status asked for. Inner switches: the status stored in the
                // header before this call. The stored value is cast from its byte to
                // EstatusPedido.
                switch (estatusPedido)
                {
                    case EstatusPedido.En_Preparacion:
                        // Only a stored status of En_Preparacion takes part in this transition;
                        // any other stored status falls to default and returns false.
                        switch ((EstatusPedido)pedido.Estatus)
                        {
                            case EstatusPedido.En_Preparacion:
                                // STS_PED is written before the stock transfer. If anything after
                                // this throws, the order is already Para_Entrega.
                                db.ExecuteCommand("UPDATE tblEncPedidos SET STS_PED=" + Convert.ToByte(EstatusPedido.Para_Entrega) + " WHERE FOL_PED='" + EscaparTexto(folioPedido) + "'");

                                // One column per order line. Of the 11 rows, only rows 1
                                // (quantity), 2 (article code), 4 (unit) and 10 (average cost) are
                                // filled; the rest stay null.
                                string[,] listaArticulos = new string[11, pedido.Detalles.Count];
                                // Column index into listaArticulos, advanced once per line.
                                Int16 columna = 0;
                                ManagerProducts managerProducts = new ManagerProducts(this.appPath, this.companyId, this.conexionDelfinEmpresas);
                                foreach (DetallePedido detalle in pedido.Detalles)
                                {
                                    string cadenaConexion = db.ConnectionString;
                                    string codigoArticulo = detalle.Codigo1Articulo;
                                    clsArticulos objValidarArticulo = new clsArticulos();
                                    // When the article code passes the EsSegmento check, the
                                    // transfer uses the code that SegmentableDelArticulo returns
                                    // instead of the line's own code.
                                    if (objValidarArticulo.ValidarArticulo(cadenaConexion, codigoArticulo, PSValidacionDeArticulo.EsSegmento, false, false))
                                    {
                                        codigoArticulo = objValidarArticulo.SegmentableDelArticulo(cadenaConexion, codigoArticulo, false);
                                    }
                                    // The average cost is looked up under the substituted code and
                                    // the line's unit, so cost and code in the same column always
                                    // refer to the same article.
                                    decimal costoPromedioArticulo = managerProducts.GetCostoPromedio(codigoArticulo, detalle.Unidad);
                                    // CantidadCargada is the quantity moved. Here, ToString uses
                                    // the current culture, not Numero.
                                    listaArticulos.SetValue(detalle.CantidadCargada.ToString(), 1, columna);
                                    listaArticulos.SetValue(codigoArticulo, 2, columna);
                                    listaArticulos.SetValue(detalle.Unidad, 4, columna);
                                    listaArticulos.SetValue(costoPromedioArticulo.ToString(), 10, columna);
                                    columna++;
                                }

                                // Both warehouse codes are read from the settings on every call,
                                // so a change in the settings applies to the next status change.
                                string almacenMerma = Convert.ToString(FunctionStatic.ReadIni("ENTREGA DOMICILIO", "ALMACEN_VIRTUAL", this.appPath));
                                string mercanciaComida = Convert.ToString(FunctionStatic.ReadIni("FAST FOOD", "MERCANCIA", this.appPath));

                                // A single Almacenista performs the whole transfer with the list
                                // built above.
                                Almacenista almacenista = new Almacenista(this.appPath, this.companyId, this.conexionDelfinEmpresas);
                                // On preparation, goods move from the FAST FOOD MERCANCIA warehouse
                                // to the ALMACEN_VIRTUAL one. Cancellation from Para_Entrega
                                // passes the same two values in the opposite order, which returns
                                // the goods.
                                almacenista.TraspasoAlmacen(userRegistra, this.appPath, DateTime.Now, listaArticulos, almacenMerma, mercanciaComida);

                                // true only once the transfer call has returned.
                                actualiza = true;
                                break;
                            default:
                                break;
                        }
                        break;
                    // Delivery dispatch: only a stored status of Para_Entrega is handled, and only
                    // that one produces a sale note.
                    case EstatusPedido.Para_Entrega:
                        switch ((EstatusPedido)pedido.Estatus)
                        {
                            case EstatusPedido.Para_Entrega:
                                // COD_VEN is replaced by codigoVendedor. A later cancellation from
                                // En_Ruta reads that same value back as pedido.Vendedor to delete
                                // this delivery charge.
                                db.ExecuteCommand("UPDATE tblEncPedidos SET STS_PED=" + Convert.ToByte(EstatusPedido.En_Ruta) + ", COD_VEN='" + EscaparTexto(codigoVendedor) + "' WHERE FOL_PED='" + EscaparTexto(folioPedido) + "'");
                                clsDocumentos objGeneraDocumento = new clsDocumentos();
                                // EDICION must be a number; Convert.ToInt16 throws otherwise. An
                                // edition other than Restaurantes or Comercial leaves the order
                                // En_Ruta with no sale note, and the method returns false.
                                EDICION_PS edicion = (EDICION_PS)Convert.ToInt16(FunctionStatic.ReadIni("VARIOS", "EDICION", this.appPath));
                                // This is the same ALMACEN_VIRTUAL setting that the preparation
                                // transfer uses; it is written into row 6 of every line.
                                string almacenVirtual = Convert.ToString(FunctionStatic.ReadIni("ENTREGA DOMICILIO", "ALMACEN_VIRTUAL", this.appPath));
                                // An empty 16 by 0 array, passed by ref only to GeneraNotaVenta in
                                // the Comercial case.
                                Array listaSeries = new string[16, 0];
                                switch (edicion)
                                {
                                    case EDICION_PS.Restaurantes:
                                        // The fixed values below go to GeneraNotaVentaFF and
                                        // ImprimeTicket unchanged. Subtotal, integrated tax, VAT
                                        // and total come from the stored header, not from a new
                                        // calculation over the lines.
                                        Int16 listaPrecioRest = 1;
                                        Int16 tipoFacturaRest = 1;
                                        decimal propinaRest = 0;
                                        decimal comisionRest = 0;
                                        decimal cortesiaImpuestoRest = 0;
                                        string clienteRest = pedido.Cliente;
                                        decimal descuentoRest = 0;
                                        DateTime fechaRest = DateTime.Now;
                                        decimal subTotalRest = pedido.Totales.SubTotal;
                                        decimal impuestoIntegradoRest = pedido.ImpuestoIntegrado;
                                        decimal ivaRest = pedido.Totales.Iva;
                                        decimal totalRest = pedido.Totales.Total;
                                        // 44 rows per line and one column per order line. The
                                        // meaning of each row is set only by its index, and the
                                        // Comercial case fills the same rows in the same way.
                                        Array listaArticulosRest = new string[44, pedido.Detalles.Count];
                                        // The 8-row command list is the one passed to
                                        // ImprimeTicket.
                                        Array listaComandasRest = new string[8, pedido.Detalles.Count];
                                        int j = 0;
                                        foreach (DetallePedido detalle in pedido.Detalles)
                                        {
                                            // A new Almacenista and an article lookup run for
                                            // every line; the article supplies only row 15.
                                            Almacenista almacenista = new Almacenista(this.appPath, this.companyId, this.conexionDelfinEmpresas);
                                            Articulo articulo = almacenista.GetArticulo(detalle.Codigo1Articulo);
                                            // Rows 0 to 4: quantity loaded, unit, price without
                                            // tax, and the two tax values. These are formatted
                                            // with the current culture.
                                            listaArticulosRest.SetValue(detalle.CantidadCargada.ToString(), 0, j);
                                            listaArticulosRest.SetValue(detalle.Unidad.ToString(), 1, j);
                                            listaArticulosRest.SetValue(detalle.PreciosinImpuesto.ToString(), 2, j);
                                            listaArticulosRest.SetValue(detalle.Impuesto1.ToString(), 3, j);
                                            listaArticulosRest.SetValue(detalle.Impuesto2.ToString(), 4, j);
                                            // Rows 5 and 6 hold the driver passed in and the
                                            // ALMACEN_VIRTUAL warehouse, the same for every line.
                                            listaArticulosRest.SetValue(codigoVendedor, 5, j);
                                            listaArticulosRest.SetValue(almacenVirtual, 6, j);
                                            listaArticulosRest.SetValue(detalle.PorcentajeDescuento.ToString(), 7, j);
                                            listaArticulosRest.SetValue("0", 8, j);
                                            // Rows 9 and 10 both take the line's own article code,
                                            // without the segment substitution used for transfers.
                                            listaArticulosRest.SetValue(detalle.Codigo1Articulo, 9, j);
                                            listaArticulosRest.SetValue(detalle.Codigo1Articulo, 10, j);
                                            listaArticulosRest.SetValue("0", 11, j);//descuento en efectivo
                                            listaArticulosRest.SetValue(detalle.ImpuestoExento.ToString(), 12, j);
                                            // One Impuestos is built per line for its article;
                                            // only Gravable is used, in row 13.
                                            Impuestos impuestos = new Impuestos(detalle.Codigo1Articulo, this.appPath, this.companyId, this.conexionDelfinEmpresas);
                                            listaArticulosRest.SetValue(impuestos.Gravable.ToString(), 13, j);
                                            listaArticulosRest.SetValue(detalle.PrecioUnitario.ToString(), 14, j);
                                            listaArticulosRest.SetValue(articulo.RestringePuntos.ToString(), 15, j);
                                            listaArticulosRest.SetValue("", 16, j);//MODIFICADOR_ARTICULO
                                            listaArticulosRest.SetValue("", 17, j);//MODIFICACIONES_ARTICULO
                                            listaArticulosRest.SetValue("0", 18, j);//COSTEO_IMPORTE
                                            listaArticulosRest.SetValue("0", 19, j);//CORTESIA
                                            listaArticulosRest.SetValue("0", 20, j);//COD_DIFERENTE
                                            listaArticulosRest.SetValue("1", 21, j);//PRECIOSINIMPUESTO strMODIFICARPRECIOCONIMPUESTOS
                                            // Row 22 repeats the price without tax that row 2
                                            // already holds.
                                            listaArticulosRest.SetValue(detalle.PreciosinImpuesto.ToString(), 22, j);
                                            listaArticulosRest.SetValue("", 23, j);//strCANCELADOS
                                            listaArticulosRest.SetValue("", 24, j);//strDESCUENTODEL
                                            listaArticulosRest.SetValue("", 25, j);//strDESCUENTOAL
                                            listaArticulosRest.SetValue("", 26, j);//strAGREGAR
                                            listaArticulosRest.SetValue("", 27, j);//strQUITAR
                                            listaArticulosRest.SetValue("", 28, j);//strRESTAURANTE_ARTICULO
                                            listaArticulosRest.SetValue("0", 29, j);//strIMPRESO
                                            listaArticulosRest.SetValue("", 30, j);//strUSUARIO_INGRESO
                                            listaArticulosRest.SetValue("", 31, j);//strNUMEROCOMANDA
                                            listaArticulosRest.SetValue("0", 32, j);//strIMPRIMIR
                                            listaArticulosRest.SetValue("", 33, j);//strMOTIVO_CORTESIA
                                            listaArticulosRest.SetValue("", 34, j);//strAUTORIZA_CORTESIA
                                            listaArticulosRest.SetValue("", 35, j);//strNUMERO_REFERENCIA
                                            listaArticulosRest.SetValue("", 36, j);//strHORAPIDIO
                                            listaArticulosRest.SetValue("0", 37, j);//LNOTHING
                                            listaArticulosRest.SetValue("0", 38, j);//LNIMPUESTOSERVICIOS
                                            listaArticulosRest.SetValue("0", 39, j);//LND_COTIZACION
                                            listaArticulosRest.SetValue("0", 40, j);//LND_COMISIONGRACIABRUTO
                                            listaArticulosRest.SetValue("1", 41, j);//lImprimir
                                            listaArticulosRest.SetValue("0", 42, j);//nIdPreciosConImpuesto
                                            listaArticulosRest.SetValue("0", 43, j);//PEDIDO_ENVIADO

                                            // Command rows 0 to 5 repeat quantity, code, unit,
                                            // price without tax, exempt tax and unit price. Rows 6
                                            // and 7 are fixed.
                                            listaComandasRest.SetValue(detalle.CantidadCargada.ToString(), 0, j);
                                            listaComandasRest.SetValue(detalle.Codigo1Articulo, 1, j);
                                            listaComandasRest.SetValue(detalle.Unidad.ToString(), 2, j);
                                            listaComandasRest.SetValue(detalle.PreciosinImpuesto.ToString(), 3, j);
                                            listaComandasRest.SetValue(detalle.ImpuestoExento.ToString(), 4, j);
                                            listaComandasRest.SetValue(detalle.PrecioUnitario.ToString(), 5, j);
                                            listaComandasRest.SetValue("0", 6, j);
                                            listaComandasRest.SetValue("", 7, j);

                                            // Column index into both arrays, advanced together so
                                            // that column j of each array refers to the same line.
                                            j++;
                                        }//foreach (DetallePedido detalle in pedido.Detalles)
                                        decimal descEfectivoRest = 0;
                                        string sucursalRest = pedido.Sucursal;
                                        string textoRest = "";
                                        Int16 unidadNegocio = 0;
                                        // The connection string and provider number of this
                                        // DataBase go to GeneraNotaVentaFF, CargosAbonos and
                                        // ImprimeTicket.
                                        string cadenaconexionRest = db.ConnectionString;
                                        Byte proveedorRest = db.ProviderNumber;
                                        Int16 clienteCuponesRest = 0;
                                        // Creates the sale note. The article list is passed by
                                        // ref, so the call may replace it.
                                        objGeneraDocumento.GeneraNotaVentaFF(cadenaconexionRest, clienteRest, descuentoRest, fechaRest, codigoCaja, subTotalRest, impuestoIntegradoRest, ivaRest, totalRest, ref listaArticulosRest,
                                            userRegistra, this.appPath, descEfectivoRest, sucursalRest, textoRest, 0, unidadNegocio, "", ref clienteCuponesRest);

                                        clsCartera objCarteraRest = new clsCartera();
                                        // FolioNotaVenta is read only after GeneraNotaVentaFF has
                                        // run; CargosAbonos, GeneraCargoRepartidor and
                                        // ImprimeTicket all need that folio, so this order of
                                        // calls must be kept.
                                        string folioNotaVentaRest = objGeneraDocumento.FolioNotaVenta;
                                        Byte pagoTarjetaRest = 0;
                                        // Charges and payments use the order total from the header
                                        // and a payment-by-card value of 0.
                                        objCarteraRest.CargosAbonos(cadenaconexionRest, folioNotaVentaRest, totalRest, descuentoRest, sucursalRest, codigoCaja, clienteRest, userRegistra, pagoTarjetaRest, "", 0, 0, 0, 0);

                                        ManagerVendedores managerVendedoresRest = new ManagerVendedores(this.appPath, this.companyId, this.conexionDelfinEmpresas);
                                        // The charge type is read from ENTREGA DOMICILIO
                                        // CARGO_VENTA on each call.
                                        string tipoCargoRest = Convert.ToString(FunctionStatic.ReadIni("ENTREGA DOMICILIO", "CARGO_VENTA", this.appPath));
                                        // The delivery charge links the driver, the order total,
                                        // the order folio and the sale note folio.
                                        managerVendedoresRest.GeneraCargoRepartidor(codigoVendedor, totalRest, tipoCargoRest, folioPedido, objGeneraDocumento.FolioNotaVenta);

                                        // Six empty printing parameters; the name beside each
                                        // index is the only indication of its role.
                                        Array parametrosRest = new string[6];
                                        parametrosRest.SetValue("", 0);//Kardex
                                        parametrosRest.SetValue("", 1);//NotaEntrada
                                        parametrosRest.SetValue("", 2);//PageInicio
                                        parametrosRest.SetValue("", 3);//PagesCount
                                        parametrosRest.SetValue("", 4);//Venta
                                        parametrosRest.SetValue("", 5);//TextoFactura

                                        // Empty series arrays, with the size the ticket call
                                        // receives by ref.
                                        Array seriesRest = new string[1, 0];
                                        Array seriesDetallesRest = new string[11, 0];
                                        string strFolioSeriesRest = "";
                                        string strLoteSeriesRest = "";
                                        clsTicket objClsTicketRest = new clsTicket();
                                        Boolean boolValorLlaveRest = false;
                                        string numPecerasRest = "";
                                        string puntosRest = "0";
                                        // Prints the ticket for the new sale note with the command
                                        // list. Most of the arguments are passed by ref and may be
                                        // changed by the call.
                                        objClsTicketRest.ImprimeTicket(cadenaconexionRest, proveedorRest, this.appPath, folioNotaVentaRest, ref seriesRest, userRegistra, codigoCaja, tipoFacturaRest, propinaRest, comisionRest, cortesiaImpuestoRest, listaPrecioRest, ref listaComandasRest, ref parametrosRest,
                                               ref boolValorLlaveRest, ref seriesDetallesRest, ref strFolioSeriesRest, ref strLoteSeriesRest, ref numPecerasRest, ref puntosRest);
                                        // Set after the ticket call has returned.
                                        actualiza = true;
                                        break;
                                    // Same steps as Restaurantes, except that the sale note is
                                    // made by GeneraNotaVenta, which also receives the price list,
                                    // invoice flags, comment and the empty series list.
                                    case EDICION_PS.Comercial:
                                        Int16 listaPrecio = 1;
                                        Int16 tipoFactura = 1;
                                        Int16 claveVendedor=1;
                                        decimal propina = 0;
                                        decimal comision = 0;
                                        decimal cortesiaImpuesto = 0;                                        
                                        Boolean factura = false;
                                        DateTime fecha = DateTime.Now;
                                        // Same 44-row layout, filled with the same values per row
                                        // as in Restaurantes.
                                        Array listaArticulos = new string[44, pedido.Detalles.Count];
                                        Array listaComandas = new string[8, pedido.Detalles.Count];
                                        int i = 0;
                                        foreach (DetallePedido detalle in pedido.Detalles)
                                        {
                                            listaArticulos.SetValue(detalle.CantidadCargada.ToString(), 0, i);
                                            listaArticulos.SetValue(detalle.Unidad.ToString(), 1, i);
                                            listaArticulos.SetValue(detalle.PreciosinImpuesto.ToString(), 2, i);
                                            listaArticulos.SetValue(detalle.Impuesto1.ToString(), 3, i);
                                            listaArticulos.SetValue(detalle.Impuesto2.ToString(), 4, i);
                                            listaArticulos.SetValue(codigoVendedor, 5, i);
                                            listaArticulos.SetValue(almacenVirtual, 6, i);
                                            listaArticulos.SetValue(detalle.PorcentajeDescuento.ToString(), 7, i);
                                            listaArticulos.SetValue("0", 8, i);
                                            listaArticulos.SetValue(detalle.Codigo1Articulo, 9, i);
                                            listaArticulos.SetValue(detalle.Codigo1Articulo, 10, i);
                                            listaArticulos.SetValue("0", 11, i);//descuento en efectivo
                                            listaArticulos.SetValue(detalle.ImpuestoExento.ToString(), 12, i);
                                            // One Impuestos per line, as in Restaurantes; only
                                            // Gravable is used, in row 13.
                                            Impuestos impuestos = new Impuestos(detalle.Codigo1Articulo, this.appPath, this.companyId, this.conexionDelfinEmpresas);
                                            listaArticulos.SetValue(impuestos.Gravable.ToString(), 13, i);
                                            listaArticulos.SetValue(detalle.PrecioUnitario.ToString(), 14, i);
                                            // Here the article lookup runs after the tax lookup,
                                            // but the value lands in the same row 15.
                                            Almacenista almacenista = new Almacenista(this.appPath, this.companyId, this.conexionDelfinEmpresas);
                                            Articulo articulo = almacenista.GetArticulo(detalle.Codigo1Articulo);
                                            listaArticulos.SetValue(articulo.RestringePuntos.ToString(), 15, i);
                                            listaArticulos.SetValue("", 16, i);//MODIFICADOR_ARTICULO
                                            listaArticulos.SetValue("", 17, i);//MODIFICACIONES_ARTICULO
                                            listaArticulos.SetValue("0", 18, i);//COSTEO_IMPORTE    
                                            listaArticulos.SetValue("0", 19, i);//CORTESIA  
                                            listaArticulos.SetValue("0", 20, i);//COD_DIFERENTE    
                                            listaArticulos.SetValue("1", 21, i);//PRECIOSINIMPUESTO strMODIFICARPRECIOCONIMPUESTOS    
                                            listaArticulos.SetValue(detalle.PreciosinImpuesto.ToString(), 22, i);
                                            listaArticulos.SetValue("", 23, i);//strCANCELADOS    
                                            listaArticulos.SetValue("", 24, i);//strDESCUENTODEL    
                                            listaArticulos.SetValue("", 25, i);//strDESCUENTOAL    
                                            listaArticulos.SetValue("", 26, i);//strAGREGAR    
                                            listaArticulos.SetValue("", 27, i);//strQUITAR    
                                            listaArticulos.SetValue("", 28, i);//strRESTAURANTE_ARTICULO    
                                            listaArticulos.SetValue("0", 29, i);//strIMPRESO    
                                            listaArticulos.SetValue("", 30, i);//strUSUARIO_INGRESO    
                                            listaArticulos.SetValue("", 31, i);//strNUMEROCOMANDA    
                                            listaArticulos.SetValue("0", 32, i);//strIMPRIMIR    
                                            listaArticulos.SetValue("", 33, i);//strMOTIVO_CORTESIA    
                                            listaArticulos.SetValue("", 34, i);//strAUTORIZA_CORTESIA    
                                            listaArticulos.SetValue("", 35, i);//strNUMERO_REFERENCIA    
                                            listaArticulos.SetValue("", 36, i);//strHORAPIDIO    

                                            // These locals are all zero, so rows 37 to 40 get "0",
                                            // the same as the string literals in Restaurantes.
                                            Int32 nothingRest = 0;
                                            Int32 nimpuestoServicios = 0;
                                            Int32 cotizacionRest = 0;
                                            decimal comisionGraciaBruto = 0;
                                            listaArticulos.SetValue(nothingRest.ToString(), 37, i);//LNOTHING
                                            listaArticulos.SetValue(nimpuestoServicios.ToString(), 38, i);//LNIMPUESTOSERVICIOS
                                            listaArticulos.SetValue(cotizacionRest.ToString(), 39, i);//LND_COTIZACION
                                            listaArticulos.SetValue(comisionGraciaBruto.ToString(), 40, i);//LND_COMISIONGRACIABRUTO

                                            // Row 41 gets "1", and rows 42 and 43 get "0", as in
                                            // Restaurantes.
                                            Int32 lImprimir = 1;
                                            Int16 nIdPreciosConImpuesto = 0;
                                            Int16 pedidoEnviado = 0;
                                            listaArticulos.SetValue(lImprimir.ToString(), 41, i);//lImprimir
                                            listaArticulos.SetValue(nIdPreciosConImpuesto.ToString(), 42, i);//nIdPreciosConImpuesto
                                            listaArticulos.SetValue(pedidoEnviado.ToString(), 43, i);//PEDIDO_ENVIADO    

                                            // Command rows 0 to 7 are the same as in Restaurantes.
                                            listaComandas.SetValue(detalle.CantidadCargada.ToString(), 0, i);
                                            listaComandas.SetValue(detalle.Codigo1Articulo, 1, i);
                                            listaComandas.SetValue(detalle.Unidad.ToString(), 2, i);
                                            listaComandas.SetValue(detalle.PreciosinImpuesto.ToString(), 3, i);
                                            listaComandas.SetValue(detalle.ImpuestoExento.ToString(), 4, i);
                                            listaComandas.SetValue(detalle.PrecioUnitario.ToString(), 5, i);
                                            listaComandas.SetValue("0", 6, i);
                                            listaComandas.SetValue("", 7, i);

                                            i++;
                                        }//foreach (DetallePedido detalle in pedido.Detalles)            
                                        string cliente = pedido.Cliente;
                                        // The variable named descuento holds the header total.
                                        // That one value goes to GeneraNotaVenta, CargosAbonos and
                                        // GeneraCargoRepartidor.
                                        decimal descuento = pedido.Totales.Total;
                                        decimal normal = pedido.Totales.SubTotal;
                                        decimal IVA = pedido.Totales.Iva;
                                        decimal imptoPorArticulo = pedido.ImpuestoIntegrado;
                                        string comentario = pedido.Nota;
                                        string sucursal = pedido.Sucursal;
                                        decimal descEfectivo = 0;
                                        // A decimal zero in the argument position GeneraNotaVenta
                                        // takes for textoCupon.
                                        decimal textoCupon = 0;
                                        Boolean aplicaNotaVenta = true;
                                        string listaDescuentos = "";
                                        string listaPromocion = "";
                                        string cadenaconexion = db.ConnectionString;
                                        Byte proveedor = db.ProviderNumber;
                                        Int16 cliente_cupones_factura = 0;
                                        // Creates the sale note. listaArticulos, listaSeries and
                                        // cliente_cupones_factura are passed by ref.
                                        objGeneraDocumento.GeneraNotaVenta(cadenaconexion, listaPrecio, tipoFactura, factura, cliente, fecha, descuento, ref listaArticulos, codigoCaja, normal,
                                            IVA, imptoPorArticulo, userRegistra, comentario, sucursal, descEfectivo, textoCupon, aplicaNotaVenta, listaDescuentos, listaPromocion, ref listaSeries, "", ref cliente_cupones_factura);

                                        clsCartera objCartera = new clsCartera();
                                        // Read after GeneraNotaVenta, for the same reason as in
                                        // Restaurantes.
                                        string folioNotaVenta = objGeneraDocumento.FolioNotaVenta;
                                        Byte pagoTarjeta = 0;
                                        // propina (0) sits where Restaurantes passes descuentoRest
                                        // (also 0), so both cases send the same values.
                                        objCartera.CargosAbonos(cadenaconexion, folioNotaVenta, descuento, propina, sucursal, codigoCaja, cliente, userRegistra, pagoTarjeta, "",0,0,0,0);

                                        ManagerVendedores managerVendedores = new ManagerVendedores(this.appPath, this.companyId, this.conexionDelfinEmpresas);
                                        string tipoCargo = Convert.ToString(FunctionStatic.ReadIni("ENTREGA DOMICILIO", "CARGO_VENTA", this.appPath));
                                        // The same delivery charge as in Restaurantes, with the
                                        // header total as amount.
                                        managerVendedores.GeneraCargoRepartidor(codigoVendedor, descuento, tipoCargo, folioPedido, objGeneraDocumento.FolioNotaVenta);
                                        

                                        // Same six empty parameters as in Restaurantes.
                                        Array parametros = new string[6];
                                        parametros.SetValue("", 0);//Kardex
                                        parametros.SetValue("", 1);//NotaEntrada
                                        parametros.SetValue("", 2);//PageInicio
                                        parametros.SetValue("", 3);//PagesCount
                                        parametros.SetValue("", 4);//Venta
                                        parametros.SetValue("", 5);//TextoFactura


                                        Array series = new string[1, 0];
                                        Array seriesDetalles = new string[11, 0];
                                        string strFolioSeries = "";
                                        string strLoteSeries = "";
                                        clsTicket objClsTicket = new clsTicket();
                                        Boolean boolValorLlave = false;
                                        string numPeceras = "";
                                        string puntos = "0";
                                        // claveVendedor (1) sits where Restaurantes passes
                                        // tipoFacturaRest (also 1).
                                        objClsTicket.ImprimeTicket(cadenaconexion, proveedor, this.appPath, folioNotaVenta, ref series, userRegistra, codigoCaja, claveVendedor, propina, comision, cortesiaImpuesto, listaPrecio, ref listaComandas, ref parametros,
                                               ref boolValorLlave, ref seriesDetalles, ref strFolioSeries, ref strLoteSeries, ref numPeceras, ref puntos);
                                        // Set after printing, as in Restaurantes.
                                        actualiza = true;
                                        break;
                                }//switch (edicion)
                                // Leaves the inner switch. A stored status other than Para_Entrega
                                // gets no case and returns false.
                                break;
                        }//switch (pedido.Estatus)
                        break;
                    // Cancellation depends on how far the order has gone: it only changes the
                    // status, also reverses stock, does nothing, or also removes the delivery
                    // charge.
                    case EstatusPedido.Cancelado:
                        switch ((EstatusPedido)pedido.Estatus)
                        {
                            case EstatusPedido.En_Preparacion:
                                // No stock has been moved in En_Preparacion, so changing the
                                // status is all that is needed.
                                db.ExecuteCommand("UPDATE tblEncPedidos SET STS_PED=" + Convert.ToByte(EstatusPedido.Cancelado) + " WHERE FOL_PED='" + EscaparTexto(folioPedido) + "'");
                                actualiza = true;
                                break;
                            case EstatusPedido.Para_Entrega:
                                // Cancelling an order that was ready for delivery undoes the
                                // preparation transfer. The goods go back from ALMACEN_VIRTUAL to
                                // MERCANCIA at the current average cost, under the code they
                                // were moved out under: a segment's segmentable article.
                                db.ExecuteCommand("UPDATE tblEncPedidos SET STS_PED=" + Convert.ToByte(EstatusPedido.Cancelado) + " WHERE FOL_PED='" + EscaparTexto(folioPedido) + "'");

                                // Built exactly like the preparation list: the same rows, the same
                                // segment substitution, and the average cost read again now.
                                string[,] listaArticulos = new string[11, pedido.Detalles.Count];
                                Int16 columna = 0;
                                ManagerProducts managerProducts = new ManagerProducts(this.appPath, this.companyId, this.conexionDelfinEmpresas);
                                foreach (DetallePedido detalle in pedido.Detalles)
                                {
                                    string codigoArticulo = detalle.Codigo1Articulo;
                                    clsArticulos objValidarArticulo = new clsArticulos();
                                    // The same segment check as at preparation, so the goods
                                    // return under the same code they left under.
                                    if (objValidarArticulo.ValidarArticulo(db.ConnectionString, codigoArticulo, PSValidacionDeArticulo.EsSegmento, false, false))
                                    {
                                        codigoArticulo = objValidarArticulo.SegmentableDelArticulo(db.ConnectionString, codigoArticulo, false);
                                    }
                                    // The cost is read at cancellation time; it can differ from
                                    // the cost used when the goods were moved out.
                                    decimal costoPromedioArticulo = managerProducts.GetCostoPromedio(codigoArticulo, detalle.Unidad);
                                    listaArticulos.SetValue(detalle.CantidadCargada.ToString(), 1, columna);
                                    listaArticulos.SetValue(codigoArticulo, 2, columna);
                                    listaArticulos.SetValue(detalle.Unidad, 4, columna);
                                    listaArticulos.SetValue(costoPromedioArticulo.ToString(), 10, columna);
                                    columna++;
                                }

                                // Read each call, the same two settings as at preparation.
                                string mercanciaComida = Convert.ToString(FunctionStatic.ReadIni("FAST FOOD", "MERCANCIA", this.appPath));
                                string almacenMerma = Convert.ToString(FunctionStatic.ReadIni("ENTREGA DOMICILIO", "ALMACEN_VIRTUAL", this.appPath));

                                Almacenista almacenista = new Almacenista(this.appPath, this.companyId, this.conexionDelfinEmpresas);
                                // The warehouse arguments are in the opposite order from the
                                // preparation transfer.
                                almacenista.TraspasoAlmacen(userRegistra, this.appPath, DateTime.Now, listaArticulos, mercanciaComida, almacenMerma);

                                actualiza = true;
                                break;
                            case EstatusPedido.Cancelado:
                                // Shows a modal message box and waits for it to close before
                                // returning false. The stored status is not written again.
                                MessageBox.Show("El Pedido ya fue cancelado anteriormente...", "Información", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                actualiza = false;
                                break;
                            case EstatusPedido.En_Ruta:
                                // The status becomes Cancelado before the delivery charge is
                                // deleted. If the delete throws, the order stays Cancelado.
                                db.ExecuteCommand("UPDATE tblEncPedidos SET STS_PED=" + Convert.ToByte(EstatusPedido.Cancelado) + " WHERE FOL_PED='" + EscaparTexto(folioPedido) + "'");
                                ManagerVendedores managerVendedores = new ManagerVendedores(this.appPath, this.companyId, this.conexionDelfinEmpresas);
                                // pedido.Vendedor is the COD_VEN written when the order went
                                // En_Ruta, so the charge deleted belongs to that driver and this
                                // folio.
                                managerVendedores.DeleteCargoRepartidor(pedido.Vendedor, folioPedido);
                                actualiza = true;
                                break;
                            default:
                                break;
                        }
                        break;
                    // Delivery: only an order already En_Ruta moves on, to Entregado.
                    case EstatusPedido.En_Ruta:
                        switch ((EstatusPedido)pedido.Estatus)
                        {
                            case EstatusPedido.En_Ruta:
                                db.ExecuteCommand("UPDATE tblEncPedidos SET STS_PED=" + Convert.ToByte(EstatusPedido.Entregado) + " WHERE FOL_PED='" + EscaparTexto(folioPedido) + "'");
                                actualiza = true;
                                break;
                            default:
                                break;
                        }
                        break;
                    // Asking for Entregado never changes anything; the result is false.
                    case EstatusPedido.Entregado:
                        break;
                    // Settlement is accepted from En_Ruta or from Entregado. Any other stored
                    // status returns false.
                    case EstatusPedido.Liquidado:
                        switch ((EstatusPedido)pedido.Estatus)
                        {
                            case EstatusPedido.En_Ruta:
                                db.ExecuteCommand("UPDATE tblEncPedidos SET STS_PED=" + Convert.ToByte(EstatusPedido.Liquidado) + " WHERE FOL_PED='" + EscaparTexto(folioPedido) + "'");
                                actualiza = true;
                                break;
                            case EstatusPedido.Entregado:
                                db.ExecuteCommand("UPDATE tblEncPedidos SET STS_PED=" + Convert.ToByte(EstatusPedido.Liquidado) + " WHERE FOL_PED='" + EscaparTexto(folioPedido) + "'");
                                actualiza = true;
                                break;
                            default:
                                break;
                        }
                        break;
                    default:
                        break;
                }//switch (estatusPedido)
            }//if (pedido != null)
            // true only when a case above set it. An unknown folio, a wrong type or a status pair
            // with no case all return false.
            return actualiza;
        }//UpdateEstatusPedido

        /// <summary>
        /// Sums CAM_PED over the given folios; no folio, or none stored, gives 0. Each element must
        /// be a string, or the foreach throws.
        /// </summary>
        public decimal GetSumaCambiosPedidos(ArrayList foliosPedidos)
        {
            // Stays 0 when the list is empty or no row has a CAM_PED value.
            decimal suma = 0;
            string listaFolios = string.Empty;
            // Each element is escaped and quoted, then followed by a comma.
            foreach (string folio in foliosPedidos)
            {
                listaFolios = listaFolios + "'" + EscaparTexto(folio) + "',";
            }
            if (listaFolios.Length > 0)
            {
                // Example: the folios A and B give "'A','B',", and dropping the last character
                // gives "'A','B'" for the IN list.
                listaFolios = listaFolios.Substring(0, listaFolios.Length - 1);
            }
            else
            {
                // An empty list returns before any connection is opened.
                return suma;
            }

            DataBase db = new DataBase(this.appPath, this.companyId, this.conexionDelfinEmpresas);
            DbConnection connection = db.CreateDBConnection();
            connection.Open();
            // With folios but no matching rows, SUM returns NULL and the sum stays 0.
            System.Data.Common.DbDataReader dr = db.ExecuteReader("SELECT SUM(CAM_PED) AS SUMACAMBIOS FROM  tblEncPedidos WHERE FOL_PED IN (" + listaFolios + ");", connection);
            // SUM without GROUP BY returns exactly one row, so this loop runs once.
            while (dr.Read())
            {
                if (dr["SUMACAMBIOS"] != DBNull.Value)
                    suma = Convert.ToDecimal(dr["SUMACAMBIOS"]);
            }
            dr.Close();
            connection.Close();
            return suma;
        }//GetSumaCambiosPedidos


        //TRAER EL CODIGO DE LA CAJA A QUE CORRESPONDA SEGUN EL CODIGO DE LA CAJA Y EL TIPO DE CAJA (POS O ENTREGA DOMICILIO)
        public Int16 GetCodigoCaja(Int16 tipoCaja, Int16 codigoCaja)
        {            
            // 0 is the result when no row matches.
            Int16 caja = 0;
            // Its own DataBase and connection, as in the other readers.
            DataBase db = new DataBase(this.appPath, this.companyId, this.conexionDelfinEmpresas);
            DbConnection connection = db.CreateDBConnection();
            connection.Open();
            // Both numbers are joined as integers. Rows must match both the type in VEN_CAJ and
            // the code in COD_CAJ.
            System.Data.Common.DbDataReader dr = db.ExecuteReader("SELECT COD_CAJ,DES_CAJ,TUR_CAJ FROM tblCajas WHERE VEN_CAJ=" + tipoCaja + " AND COD_CAJ=" + codigoCaja + ";", connection);            
            while (dr.Read())
            {
                // COD_CAJ is filtered to codigoCaja, so the result is either that code or 0.
                // Example: tipoCaja 2 and codigoCaja 5 return 5 if tblCajas has a row with VEN_CAJ
                // 2 and COD_CAJ 5, and 0 otherwise.
                caja = Convert.ToInt16(dr["COD_CAJ"]);
            }
            dr.Close();
            connection.Close();
            // Reader and connection are closed before the code is returned.
            return caja;
        }
    }
}
