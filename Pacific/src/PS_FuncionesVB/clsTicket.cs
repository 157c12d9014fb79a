/*
 * Builds the ticket of a sale note as plain text and appends it to the configured port file.
 * ImprimeTicket reads the port first and stops before any database work when none is set. It then
 * reads the note's header, the company and customer names, and the note's lines through Conexion.
 * Every line is formatted to the fixed width with Centra or Renglon, and the whole text is written
 * in a single append after the connection is closed.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text;

namespace PS_FuncionesVB
{
    /// <summary>
    /// The point of sale's ticket printer: the ticket of a sale note, sent as text to the port
    /// DELFIN.INI [TICKET] PUERTO names (a device or file; a relative name is taken in appPath).
    /// </summary>
    public partial class clsTicket
    {
        /// <summary>
        /// Width in characters of every ticket line; Centra, Renglon and the dashed separators all
        /// size to it, so changing it reflows the whole ticket.
        /// </summary>
        private const int Ancho = 40;

        /// <summary>
        /// Prints the sale note folioNotaVenta as it was written (tblGralVentas, tblRenVentas): the
        /// company, folio, date, register, user and customer, one line per article with its amount
        /// with taxes, then subtotal, taxes, total and the tip when there is one. Without a port
        /// in DELFIN.INI nothing is printed.
        /// </summary>
        public void ImprimeTicket(string cadenaConexion, byte proveedor, string appPath, string folioNotaVenta, ref Array series, string usuario, short caja, short vendedor, decimal propina, decimal comision, decimal cortesiaImpuesto, short listaPrecio, ref Array comandas, ref Array parametros, ref bool reimpresion, ref Array seriesDetalle, ref string folioSeries, ref string loteSeries, ref string peceras, ref string puntos)
        {
            string puerto = Pacific.FunctionStatic.ReadIni("TICKET", "PUERTO", appPath);
            // A value of "(error)" or a blank value both mean no port, and returning here also
            // skips opening the database.
            if (puerto == "(error)" || puerto.Trim().Length == 0)
            {
                return;
            }
            StringBuilder ticket = new StringBuilder();
            using (DbConnection conexion = Conexion.Abrir(cadenaConexion))
            {
                DataTable nota = Conexion.Tabla(conexion, "SELECT FEC_DOC, HORA_DOC, COD_CLI, SUB_DOC, IVA_DOC, IMPTO_INT, TOT_DOC, DES_CLI FROM tblGralVentas WHERE REF_DOC=?", folioNotaVenta);
                if (nota.Rows.Count == 0)
                {
                    // A missing note throws instead of printing an empty ticket, and nothing has
                    // been written to the port yet.
                    throw new InvalidOperationException("No existe la nota de venta " + folioNotaVenta);
                }
                DataRow encabezado = nota.Rows[0];
                // Both lookups are printed through ?? "", so a null result leaves the company line
                // or the customer name blank.
                object empresa = Conexion.Valor(conexion, "SELECT NOM_EMP FROM tblEmpresa");
                object cliente = Conexion.Valor(conexion, "SELECT NOM_CLI FROM tblCatClientes WHERE COD_CLI=?", encabezado["COD_CLI"].ToString());
                ticket.AppendLine(Centra((empresa ?? "").ToString()));
                ticket.AppendLine(Centra("NOTA DE VENTA " + folioNotaVenta));
                ticket.AppendLine(Convert.ToDateTime(encabezado["FEC_DOC"]).ToString("dd/MM/yyyy") + " " + encabezado["HORA_DOC"] + "  CAJA " + caja);
                ticket.AppendLine("ATENDIO: " + usuario);
                ticket.AppendLine("CLIENTE: " + encabezado["COD_CLI"] + " " + (cliente ?? ""));
                ticket.AppendLine(new string('-', Ancho));
                // The LEFT JOIN keeps lines whose article has no catalog row; their DES1_ART is
                // DBNull and the article code is printed instead. NUM_REN keeps the lines in entry
                // order.
                DataTable renglones = Conexion.Tabla(conexion, "SELECT CAN_ART, tblRenVentas.COD1_ART, DES1_ART, PCIO_VEN, POR_DES, IMP1_REG, IMP2_REG, IMPTO_IMP FROM tblRenVentas LEFT JOIN tblCatArticulos ON tblRenVentas.COD1_ART=tblCatArticulos.COD1_ART WHERE REF_DOC=? ORDER BY NUM_REN", folioNotaVenta);
                foreach (DataRow renglon in renglones.Rows)
                {
                    decimal cantidad = Conexion.Decimal(renglon["CAN_ART"]);
                    // The amount is the discounted price times the quantity, plus both stored
                    // taxes and the fixed tax. Example: 2 × 50.00 with POR_DES 10 gives 90.00, and
                    // IMP1_REG 14.40 makes 104.40.
                    decimal importe = cantidad * Conexion.Decimal(renglon["PCIO_VEN"]) * (1 - Conexion.Decimal(renglon["POR_DES"]) / 100) + Conexion.Decimal(renglon["IMP1_REG"]) + Conexion.Decimal(renglon["IMP2_REG"]) + Conexion.Decimal(renglon["IMPTO_IMP"]);
                    string descripcion = renglon["DES1_ART"] == DBNull.Value ? renglon["COD1_ART"].ToString() : renglon["DES1_ART"].ToString();
                    // The "0.##" format drops trailing zeros in the current culture: 2.00 prints
                    // as "2" and 1.50 as "1.5".
                    ticket.AppendLine(Renglon(cantidad.ToString("0.##") + " " + descripcion, importe));
                }
                ticket.AppendLine(new string('-', Ancho));
                ticket.AppendLine(Renglon("SUBTOTAL", Conexion.Decimal(encabezado["SUB_DOC"])));
                // The taxes come from the header's IVA_DOC plus IMPTO_INT, not from a sum of the
                // lines.
                ticket.AppendLine(Renglon("IMPUESTOS", Conexion.Decimal(encabezado["IVA_DOC"]) + Conexion.Decimal(encabezado["IMPTO_INT"])));
                if (Conexion.Decimal(encabezado["DES_CLI"]) != 0)
                {
                    ticket.AppendLine(Renglon("DESCUENTO", Conexion.Decimal(encabezado["DES_CLI"])));
                }
                ticket.AppendLine(Renglon("TOTAL", Conexion.Decimal(encabezado["TOT_DOC"])));
                if (propina != 0)
                {
                    ticket.AppendLine(Renglon("PROPINA", propina));
                    // The tip is added only to this printed figure; TOT_DOC itself is left as
                    // read.
                    ticket.AppendLine(Renglon("TOTAL CON PROPINA", Conexion.Decimal(encabezado["TOT_DOC"]) + propina));
                }
            }
            // The blank line separates this ticket from the next one, because the file is appended
            // to and never overwritten.
            ticket.AppendLine();
            // A rooted port is used as it is; any other port is joined to appPath with the
            // platform separator.
            string archivo = Path.IsPathRooted(puerto) ? puerto : appPath + Path.DirectorySeparatorChar + puerto;
            File.AppendAllText(archivo, ticket.ToString(), Encoding.GetEncoding(850));
        }

        private static string Centra(string texto)
        {
            // Text is cut to Ancho and then left-padded by half the free space, rounded down: a
            // 25-character name gets 7 spaces.
            texto = texto.Length > Ancho ? texto.Substring(0, Ancho) : texto;
            return new string(' ', (Ancho - texto.Length) / 2) + texto;
        }

        private static string Renglon(string texto, decimal importe)
        {
            // The invariant culture always gives a comma for thousands and a point for decimals:
            // 1234.5 prints as "1,234.50".
            string cifra = importe.ToString("#,##0.00", System.Globalization.CultureInfo.InvariantCulture);
            int espacio = Ancho - cifra.Length - 1;
            texto = texto.Length > espacio ? texto.Substring(0, espacio) : texto;
            // The text is cut or padded to espacio, so the figure ends at column 40. Example:
            // "SUBTOTAL" with "1,234.50" is padded to 31, then one space and 8 characters make 40.
            return texto.PadRight(espacio) + " " + cifra;
        }
    }
}
