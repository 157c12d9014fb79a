using System;
using System.Data;
using System.Data.Common;

namespace PS_FuncionesVB
{
    /// <summary>
    /// Customer receivables: charges (CON_GRL 'CCLI') and credits (CON_GRL 'ACLI') in
    /// tblEncCargosAbonos, with the notes each credit pays in tblRenCargosAbonos. SAL_DOC is what
    /// is still open: the unpaid part of a charge, the unapplied part of a credit.
    /// </summary>
    public partial class clsCartera
    {
        /// <summary>
        /// Books a sale note in receivables: a charge of importe under the note's folio whose open
        /// balance is credito, and, for the part paid at once (importe - credito), a credit of
        /// concept NVEN applied to the same note. Date, time and settlement are the note's.
        /// </summary>
        public void CargosAbonos(string cadenaConexion, string folioNotaVenta, decimal importe, decimal credito, string sucursal, short caja, string codigoCliente, string usuario, byte formaPago, string nota, int plazo, int a, int b, int c)
        {
            using (DbConnection conexion = Conexion.Abrir(cadenaConexion))
            {
                DataTable venta = Conexion.Tabla(conexion, "SELECT FEC_DOC, FOL_LIQ, IVA_DOC FROM tblGralVentas WHERE REF_DOC=?", folioNotaVenta);
                DateTime fecha = venta.Rows.Count > 0 ? Convert.ToDateTime(venta.Rows[0]["FEC_DOC"]) : DateTime.Today;
                string liquidacion = venta.Rows.Count > 0 ? venta.Rows[0]["FOL_LIQ"].ToString() : "";
                decimal iva = venta.Rows.Count > 0 ? Conexion.Decimal(venta.Rows[0]["IVA_DOC"]) : 0;
                Encabezado(conexion, folioNotaVenta, Conexion.FolioGeneral(conexion, "CCLI"), "NVEN", "CCLI", fecha, codigoCliente, importe, iva, credito, usuario, caja, sucursal, liquidacion, nota, plazo, 0);
                if (importe - credito > 0)
                {
                    string folioGeneral = Conexion.FolioGeneral(conexion, "ACLI");
                    Encabezado(conexion, folioNotaVenta, folioGeneral, "NVEN", "ACLI", fecha, codigoCliente, importe - credito, 0, 0, usuario, caja, sucursal, liquidacion, nota, 0, 0);
                    Renglon(conexion, folioNotaVenta, folioGeneral, "NVEN", fecha, codigoCliente, folioNotaVenta, importe - credito, credito, importe);
                }
            }
        }

        /// <summary>
        /// Books a customer payment of total: a credit of the concept concepto (folio from
        /// tblConceptos) whose lines pay the notes of facturas (0 folio, 1 amount). Each note's
        /// charge and the note itself lose that balance; what the lines do not use stays open on
        /// the credit. A note without a charge throws before anything is written.
        /// </summary>
        public void GrabarAbono(short tipoAbono, decimal total, short movimientoAbono, DateTime fecha, string concepto, string codigoCliente, string usuario, string referencia, short caja, string cadenaConexion, ref Array facturas, string folioEnlazar, ref string folioLiquidacion, string nota, int a, int b, int c, int d)
        {
            using (DbConnection conexion = Conexion.Abrir(cadenaConexion))
            {
                decimal aplicado = 0;
                for (int i = 0; i < facturas.GetLength(1); i++)
                {
                    if (Conexion.Valor(conexion, "SELECT SAL_DOC FROM tblEncCargosAbonos WHERE FOL_DOC=? AND CON_GRL='CCLI'", facturas.GetValue(0, i).ToString()) == null)
                    {
                        throw new InvalidOperationException("No existe el cargo " + facturas.GetValue(0, i));
                    }
                    aplicado += Conexion.Decimal(facturas.GetValue(1, i));
                }
                string folio = Conexion.SiguienteFolio(conexion, "tblConceptos", "FOL_CON", "COD_CON", concepto);
                string folioGeneral = Conexion.FolioGeneral(conexion, "ACLI");
                Encabezado(conexion, folio, folioGeneral, concepto, "ACLI", fecha, codigoCliente, total, 0, total - aplicado, usuario, caja, "", folioLiquidacion, referencia, 0, 0);
                Conexion.Ejecuta(conexion, "UPDATE tblEncCargosAbonos SET FOL_ENL=? WHERE FOL_DOC=? AND CON_GRL='ACLI'", folioEnlazar, folio);
                for (int i = 0; i < facturas.GetLength(1); i++)
                {
                    string nv = facturas.GetValue(0, i).ToString();
                    decimal abono = Conexion.Decimal(facturas.GetValue(1, i));
                    Conexion.Ejecuta(conexion, "UPDATE tblEncCargosAbonos SET SAL_DOC=SAL_DOC-? WHERE FOL_DOC=? AND CON_GRL='CCLI'", abono, nv);
                    Conexion.Ejecuta(conexion, "UPDATE tblGralVentas SET TOT_PAG=TOT_PAG+?, SAL_DOC=SAL_DOC-? WHERE REF_DOC=?", abono, abono, nv);
                    DataTable cargo = Conexion.Tabla(conexion, "SELECT SAL_DOC, IMP_DOC FROM tblEncCargosAbonos WHERE FOL_DOC=? AND CON_GRL='CCLI'", nv);
                    Renglon(conexion, folio, folioGeneral, concepto, fecha, codigoCliente, nv, abono, Conexion.Decimal(cargo.Rows[0]["SAL_DOC"]), Conexion.Decimal(cargo.Rows[0]["IMP_DOC"]));
                }
            }
        }

        /// <summary>
        /// Books a return as a customer advance: a credit of concept DCLI for the returned amount
        /// (net + taxes), left wholly open for later use, and the goods of devolucion (0 quantity,
        /// 1 article, 2 unit, 6 unit cost) back into the warehouse as a new cost layer, after which
        /// the article's average cost is worked out again.
        /// </summary>
        public void DevolucionGeneraAnticipo(string cadenaConexion, Pacific.PSProyectos proyecto, string factura, DateTime fecha, string codigoCliente, string usuario, string almacen, decimal importeSinImpuesto, decimal impuestoIntegrado, decimal impuesto, decimal impuestoExtra, decimal importePuntos, string categoria, ref Array devolucion, short caja, bool puntos, string nota)
        {
            clsCostos costos = new clsCostos();
            using (DbConnection conexion = Conexion.Abrir(cadenaConexion))
            {
                decimal importe = Math.Round(importeSinImpuesto + impuesto + impuestoExtra, 2);
                string folio = Conexion.SiguienteFolio(conexion, "tblConceptos", "FOL_CON", "COD_CON", "DCLI");
                Encabezado(conexion, folio, Conexion.FolioGeneral(conexion, "ACLI"), "DCLI", "ACLI", fecha, codigoCliente, importe, Math.Round(impuesto, 2), importe, usuario, caja, "", "", nota, 0, (short)proyecto);
                Conexion.Ejecuta(conexion, "UPDATE tblEncCargosAbonos SET FOL_FACT=? WHERE FOL_DOC=? AND CON_GRL='ACLI'", factura, folio);
                for (int i = 0; i < devolucion.GetLength(1); i++)
                {
                    if (devolucion.GetValue(0, i) == null)
                    {
                        continue;
                    }
                    string articulo = devolucion.GetValue(1, i).ToString();
                    decimal equivalencia = Conexion.Equivalencia(conexion, articulo, devolucion.GetValue(2, i).ToString());
                    decimal cantidad = Conexion.Decimal(devolucion.GetValue(0, i)) * equivalencia;
                    Conexion.MueveExistencia(conexion, articulo, almacen, cantidad);
                    Conexion.Ejecuta(conexion, "INSERT INTO tblCostos (REF_MOV, FEC_MOV, COD1_ART, CAN_ART, COS_UNI, SAL_ART, EXI_ART, TIP_MOV, COD_ALM, COD_UND, EQV_UND) VALUES (?,?,?,?,?,0,?,'DCLI',?,?,?)",
                        folio, fecha.Date, articulo, cantidad, Conexion.Decimal(devolucion.GetValue(6, i)) / equivalencia, cantidad, almacen, devolucion.GetValue(2, i).ToString(), equivalencia);
                    costos.CalCostoPromedioNET(articulo, cadenaConexion, "'" + fecha.ToString("yyyy-MM-dd") + "'");
                }
            }
        }

        private static void Encabezado(DbConnection conexion, string folio, string folioGeneral, string concepto, string conceptoGeneral, DateTime fecha, string codigoCliente, decimal importe, decimal iva, decimal saldo, string usuario, short caja, string sucursal, string liquidacion, string nota, int plazo, short proyecto)
        {
            Conexion.Ejecuta(conexion, "INSERT INTO tblEncCargosAbonos (FOL_DOC, FOL_GRL, COD_CON, CON_CEP, CON_GRL, FEC_DOC, HORA_DOC, FEC_REG, COD_CLI, IMP_DOC, IVA_DOC, SAL_DOC, COD_STS, COD_USU, COD_CAJ, COD_SUCU, FOL_LIQ, NOTA, PLA_PAG, PROYECTO) VALUES (?,?,?,?,?,?,?,?,?,?,?,?,1,?,?,?,?,?,?,?)",
                folio, folioGeneral, concepto, concepto, conceptoGeneral, fecha.Date, DateTime.Now, DateTime.Today, codigoCliente, importe, iva, saldo, usuario, caja, sucursal, liquidacion, nota, plazo, proyecto);
        }

        private static void Renglon(DbConnection conexion, string folio, string folioGeneral, string concepto, DateTime fecha, string codigoCliente, string folioReferencia, decimal importe, decimal saldo, decimal totalDocumento)
        {
            Conexion.Ejecuta(conexion, "INSERT INTO tblRenCargosAbonos (FOL_DOC, FEC_DOC, SAL_DOC, IMP_DOC, COD_CON, CON_CEP, CON_GRL, FOL_GRL, COD_CLI, FOL_REF, COD_STS, TOT_DOC) VALUES (?,?,?,?,?,?,'ACLI',?,?,?,1,?)",
                folio, fecha.Date, saldo, importe, concepto, concepto, folioGeneral, codigoCliente, folioReferencia, totalDocumento);
        }
    }
}
