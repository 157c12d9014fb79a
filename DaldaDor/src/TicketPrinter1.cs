/*
 * Builds a receipt as an ordered list of deferred drawing actions, renders them onto a fixed-width
 * bitmap, and sends that bitmap to a Windows printer. Inicia must run first, because it creates
 * the lists, the fonts and the 5000-pixel-tall canvas that every other method uses. The text
 * methods lay out monospaced lines by character count from GetCharsPerLine and queue them. The
 * logo, barcode and QR methods queue image draws. Nothing is drawn until GeneratePreview replays
 * the queue from the top and moves a shared vertical cursor; PrintToThermal prints that image, and
 * a cut requested earlier waits for it.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Windows;
using MySql.Data.MySqlClient;
using System.Drawing.Printing;

using ZXing;                            // Librería Codigo de Barras
using ZXing.Common;                     // Params for Barcode
using System.Net.Sockets;
using Keys = System.Windows.Forms.Keys;
using System.IO.Ports;

namespace DaldaDor
{
    public class TicketPrinter1
    {
        // Propiedades existentes
        public string printerName;
        /// <summary>
        /// Width of the receipt in pixels. It drives both the canvas width and the number of
        /// characters per line.
        /// </summary>
        public int ticketWidth = 220;

        /// <summary>
        /// Canvas that every queued action paints on. Its fixed height of 5000 pixels is the hard
        /// limit for one receipt, and anything drawn lower is lost.
        /// </summary>
        private Bitmap ticketBitmap;
        private Graphics g;
        /// <summary>
        /// Vertical drawing cursor shared by DrawText and DrawImage. Each draw advances it, and
        /// GeneratePreview resets it to 10.
        /// </summary>
        private int yPos;

        // Fuente de impresión
        private Font fontNormal;
        private Font fontBold;

        private List<ProductItem> products;

        // Efectos / diseño: lista de elementos a ejecutar en orden (dibujos y otros efectos)
        private List<Action> elements;

        public int PortablePrinter = 0;

        /// <summary>
        /// Resets the receipt state, so it must be called before queuing anything and again to
        /// start a new receipt.
        /// </summary>
        public void Inicia(string printerName, int width)
        {
            try
            {
                // An empty name falls back to the Windows text-only printer driver name.
                this.printerName = string.IsNullOrEmpty(printerName) ? "Generic / Text Only" : printerName;
                // Zero or negative widths become 220 pixels.
                this.ticketWidth = width <= 0 ? 220 : width;
                products = new List<ProductItem>();
                elements = new List<Action>();
                // Clears the print counter and any pending cut left from a previous receipt.
                impresos = 0; cortePendiente = false;

                // También creamos el bitmap por compatibilidad y preview
                ticketBitmap = new Bitmap(ticketWidth, 5000);
                g = Graphics.FromImage(ticketBitmap);
                g.Clear(Color.White);

                // 8 pt: a ~6.4 px por carácter la línea completa (GetCharsPerLine) cabe en el ancho
                 fontNormal = new Font("Courier New", 8, System.Drawing.FontStyle.Bold);
                fontBold   = new Font("Courier New", 8, System.Drawing.FontStyle.Bold);

                // Compares the raw argument rather than the adjusted width. A width of 0 is drawn
                // at 220 pixels but still leaves PortablePrinter at 0.
                PortablePrinter = ((width == 220) ? 1 : 0);

                yPos = 10;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Erro: " + ex.Message + " - " + ex.InnerException);
            }
        }

        // Número de caracteres por línea según ancho configurado.
        // Asumimos fuente monoespaciada de ~7px por carácter
        private int GetCharsPerLine()
        {
            // LONGITUD = ANCHO / (ANCHO DE LETRA PROM.)
            int charWidthPx = (int) Math.Ceiling(ticketWidth / 7.0); // heurística simple
            // Despite its name, this holds the character count: the width divided by 7 and rounded
            // up. For example, 220/7 = 31.4 gives 32, and 300/7 = 42.9 gives 43.
            return charWidthPx;
        }

        private string Truncate(string text, int maxChars)
        {
            if (string.IsNullOrEmpty(text)) return "";
            // Cuts without an ellipsis, so the line length stays exact for the column math.
            if (text.Length > maxChars) return text.Substring(0, maxChars);
            return text;
        }

        private class ProductItem
        {
            public string Name;
            public decimal Qty;
            public decimal Price;
            public ProductItem(string name, decimal qty, decimal price) { Name = name; Qty = qty; Price = price; }
        }

        public enum ThermalAlign
        {
            Left = 0,
            Center = 1,
            Right = 2
        }

        // -------------------------
        // ---- MÉTODOS DE LÍNEAS ----
        // -------------------------
        public void LineasGuion() => AddSeparator(1);
        public void LineasAsterisco() => AddSeparator(2);
        public void LineasIgual() => AddSeparator(3);
        public void LineasTotales() => AddSeparator(4);

        // -------------------------
        // ---- ENCABEZADO / LÍNEA VENTA ----
        // -------------------------
        public void EncabezadoVenta()
        {
            int chars = GetCharsPerLine();
            // Widths up to 238 pixels give at most 34 characters and use the compact header. For
            // example, 239/7 rounds up to 35 and selects the wide one.
            if (chars < 35)
            TextoIzquierda("Articulo  Can  P.Unit    Importe");
            else
            TextoIzquierda("Articulo        Can    P.Unit    Importe");
        }

        // -------------------------
        // ---- TEXTO SIMPLE ----
        // -------------------------
        public void TextoIzquierda(string texto) => AddText(texto, ThermalAlign.Left, false);
        public void TextoDerecha(string texto) => AddText(texto, ThermalAlign.Right, false);
        public void TextoCentro(string texto) => AddText(texto, ThermalAlign.Center, false);

        public void TextoExtremos(string par1, string par2)
        {
            int chars = GetCharsPerLine();
            // Each side gets at most half the line. With 32 characters, "Fecha" and "12:00" each
            // keep 5 characters and are separated by 22 spaces.
            int half = chars / 2;
            parte1 = Truncate(par1, half);
            parte2 = Truncate(par2, half);

            int spaces = chars - (parte1.Length + parte2.Length);
            // The shared ticket field is only scratch space. AddText captures the string value at
            // queue time, so later reuse of the field does not change lines already queued.
            ticket = parte1 + new string(' ', Math.Max(0, spaces)) + parte2;

            TextoIzquierda(ticket);
        }

        // -------------------------
        // ---- AGREGA ARTICULO ----
        // -------------------------
        public void AgregaArticulo(string par1, int cant, double precio, double total)
        {
            // Layout sugerido:
            // [Articulo (aprox 45%)] [espacio] [Cantidad] [espacio] [Precio] [Importe]
            int chars = GetCharsPerLine();

            // With 32 characters this is 14, and the portable adjustment below makes it 12 so the
            // row still fits.
            int artLen = (int) (chars * 0.45);          // 45% para artículo
            if (PortablePrinter == 1)
            artLen -= 2;

            parte1 = Truncate(par1, artLen);
            string cantStr = cant.ToString();
            // The "$" is a literal in the format. The decimal separator follows the current
            // culture, and the value is rounded to two places.
            string precioStr = precio.ToString("$0.00");
            string importeStr = total.ToString("$0.00");

            // espacios variables para nivelar:
            int s1 = Math.Max(1, artLen - parte1.Length + 1);
            // The quantity itself is not padded, so quantities with more digits push the price and
            // total columns right.
            int s2 = Math.Max(1, 8 - precioStr.Length);
            int s3 = Math.Max(1, 10 - importeStr.Length);

            ticket = parte1 + new string(' ', s1) + cantStr + new string(' ', s2) + precioStr + new string(' ', s3) + importeStr;
            TextoIzquierda(ticket);
        }

        public void AgregaTotales(string par1, double total)
        {
            int chars = GetCharsPerLine();
            // The label may take 60% of the line, which is 19 characters when the line holds 32.
            int partLen = (int) (chars * 0.6);
            parte1 = Truncate(par1, partLen);
            parte2 = total.ToString("$0.00");
            int spaces = chars - (parte1.Length + parte2.Length);
            // The amount is right-aligned against the line end. The trailing line break is part of
            // the queued text.
            ticket = parte1 + new string(' ', Math.Max(0, spaces)) + parte2 + "\n";
            TextoIzquierda(ticket);
        }

        // -------------------------
        // ---- IMAGEN / LOGO (BD o archivo) ----
        // -------------------------
        // ruta != null -> archivo, si no hay ruta intenta BD.
        public void Logo(string codigo, string campoLectura, string nombreTabla, string campofiltro, bool numerico, string conexion, int posicion, string ruta)
        {
            Image imagen = null;

            // A file path takes priority. Only without one is the image read from the database.
            if (string.IsNullOrEmpty(ruta))
            {
                try
                {
                    // Assigns the static connection string before the query object is created.
                    clsBaseDatos.cxnBD = conexion;
                    var conn = new clsBaseDatos();
                    string query = "";
                    // Any other database type leaves the query empty.
                    switch (clsBaseDatos.TipoBaseDatos)
                    {
                        case "MySQL":
                        case "MySQLNew":
                            query = "SELECT CAST(" + campoLectura + " AS CHAR(1000000) CHARACTER SET utf8) FROM " + nombreTabla +
                                " WHERE " + campofiltro + " = " + (numerico ? ValorNumerico(codigo) : ValorTexto(codigo, true)) + ";";
                            break;
                        case "MSSQL":
                            query = "SELECT CAST(" + campoLectura + " AS VARCHAR(MAX)) FROM " + nombreTabla +
                                " WHERE " + campofiltro + " = " + (numerico ? ValorNumerico(codigo) : ValorTexto(codigo, false)) + ";";
                            break;
                    }

                    // The column is expected to hold the image as Base64 text, hence the cast to a
                    // character type.
                    string valor = conn.stringValor(query);

                    if (!string.IsNullOrEmpty(valor))
                    {
                        byte[] bytea = Convert.FromBase64String(valor);
                        using (var ms = new MemoryStream(bytea))
                        using (var img = Image.FromStream(ms))
                        {
                            // Copies into a new Bitmap so the image no longer depends on the
                            // MemoryStream. GDI+ needs the source stream to stay open for the
                            // lifetime of an image loaded from it.
                            imagen = new Bitmap(img);
                        }
                    }
                }
                catch
                {
                    // silenciar errores de carga de logo
                }
            }
            else
            {
                try
                {
                    imagen = Image.FromFile(ruta);
                }
                catch
                {
                }
            }

            // If loading failed in either branch, the logo is skipped silently and nothing is
            // queued.
            if (imagen != null)
            {
                // escala: ancho * 0.4
                int desiredWidth = (int) (ticketWidth * 0.4);
                if (desiredWidth > ticketWidth - 10) desiredWidth = ticketWidth - 10;
                // Añadimos elemento que se dibujará en GeneratePreview / PrintToThermal
                if (posicion == 1) // left
                    elements.Add(() => DrawImage(imagen, ThermalAlign.Left, desiredWidth));
                else if (posicion == 2) // right
                    elements.Add(() => DrawImage(imagen, ThermalAlign.Right, desiredWidth));
                else // center
                    elements.Add(() => DrawImage(imagen, ThermalAlign.Center, desiredWidth));
            }
        }

        // Literal de texto SQL con comillas escapadas
        private static string ValorTexto(string valor, bool mySql)
        {
            string v = valor ?? "";
            // MySQL reads backslash as an escape character in string literals by default, so
            // backslashes are doubled before the quotes are.
            if (mySql) v = v.Replace("\\", "\\\\");
            // Quotes are doubled, so O'Brien becomes 'O''Brien'. A null value becomes the empty
            // literal ''.
            return "'" + v.Replace("'", "''") + "'";
        }

        // Literal numérico SQL; si no es un número válido no coincide con ningún registro
        private static string ValorNumerico(string valor)
        {
            decimal numero;
            // Only an optional sign and a decimal point are accepted, using the invariant culture.
            // "12.5" passes unchanged, while "12,5", " 12" and "1e5" fail.
            if (decimal.TryParse(valor, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out numero))
                return valor;
            // Comparing a column with NULL using = is never true, so an invalid code matches no
            // row.
            return "NULL";
        }

        // -------------------------
        // ---- CODIGO DE BARRAS ----
        // -------------------------
        public void CodigoBarras(string cadena)
        {
            // The barcode is generated at render time, on every preview, not when this method is
            // called.
            elements.Add(() =>
            {
                try
                {
                    BarcodeWriter writer = new BarcodeWriter();
                    writer.Format = BarcodeFormat.CODE_128;
                    writer.Options = new EncodingOptions
                    {
                        Height = 60,
                        Width = Math.Max(50, ticketWidth - 20),
                        Margin = 0,
                        PureBarcode = false
                    };
                    Bitmap bar = writer.Write(cadena);
                    DrawImage(bar, ThermalAlign.Center, ticketWidth - 20);
                }
                catch (Exception ex)
                {
                    // Content that Code 128 cannot encode, or an empty string, only produces this
                    // debug message, and nothing is drawn.
                    Debug.WriteLine("CodigoBarras(): " + ex.Message);
                }
            });
        }

        // -------------------------
        // ---- CODIGO QR ----
        // -------------------------
        public void CodigoQR(string cadena)
        {
            elements.Add(() =>
            {
                try
                {
                    BarcodeWriter qrWriter = new BarcodeWriter();
                    qrWriter.Format = BarcodeFormat.QR_CODE;
                    qrWriter.Options = new EncodingOptions
                    {
                        Height = 120,
                        Width = 120,
                        Margin = 0
                    };
                    Bitmap qr = qrWriter.Write(cadena);
                    // Drawn at a fixed 120 pixels regardless of the receipt width.
                    DrawImage(qr, ThermalAlign.Center, 120);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("CodigoQR(): " + ex.Message);
                }
            });
        }

        // -------------------------
        // ---- CORTE y CAJON ----
        // -------------------------
        public void CortaTicket()
        {
            // ejecuta sobre la térmica seleccionada (usa ThermalPrinter basado en printerName)
            // Un ticket con líneas que aún esperan PrintToThermal se corta después de imprimirse.
            if (elements.Count > impresos) { cortePendiente = true; return; }
            // Reached only when every queued element has already been sent by PrintToThermal,
            // either on a direct call or on the deferred call made after printing.
            try
            {
                var tp = new DaldaDor.ThermalPrinter(printerName);
                tp.CutPaper();
            }
            catch (Exception ex)
            {
                Debug.WriteLine("CortaTicket(): " + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the cut, the drawer opens immediately, even if queued lines have not been printed
        /// yet.
        /// </summary>
        public void AbreCajon()
        {
            try
            {
                var tp = new DaldaDor.ThermalPrinter(printerName);
                tp.OpenDrawer();
            }
            catch (Exception ex)
            {
                Debug.WriteLine("AbreCajon(): " + ex.Message);
            }
        }

        // -------------------------
        // ---- MÉTODOS AUXILIARES DE DIBUJO ----
        // -------------------------
        private void AddText(string text, ThermalAlign align, bool bold)
        {
            // Añadimos la acción para generar el bloque de texto en la lista de efectos
            elements.Add(() => DrawText(text, align, bold));
        }

        private void AddSeparator(int i)
        {
            int chars = GetCharsPerLine();
            string line = "";
            switch (i)
            {
                case 1: line = new string('-', chars) + "\n"; break;
                case 2: line = new string('*', chars) + "\n"; break;
                case 3: line = new string('=', chars) + "\n"; break;
                // The totals separator spans a third of the line: 10 dashes at 32 characters. An
                // unknown code queues an empty line.
                case 4: line = new string('-', Math.Max(1, chars / 3)) + "\n"; break;
            }
            AddText(line, ThermalAlign.Center, false);
        }

        private void DrawText(string text, ThermalAlign align, bool bold)
        {
            Font f = bold ? fontBold : fontNormal;
            StringFormat sf = new StringFormat();
            if (align == ThermalAlign.Center)
                sf.Alignment = StringAlignment.Center;
            else if (align == ThermalAlign.Right)
                sf.Alignment = StringAlignment.Far;
            else
                sf.Alignment = StringAlignment.Near;

            sf.LineAlignment = StringAlignment.Near;
            // The layout box is 100 pixels tall, so wrapped text taller than that is clipped. The
            // cursor still advances by the measured height.
            RectangleF rect = new RectangleF(0, yPos, ticketWidth, 100);
            g.DrawString(text, f, Brushes.Black, rect, sf);
            // Measures with the same width used for drawing, so long text wraps identically and
            // the cursor moves past every wrapped line plus 5 pixels of spacing.
            SizeF size = g.MeasureString(text, f, ticketWidth);
            yPos += (int)size.Height + 5;
        }

        private void DrawImage(Image img, ThermalAlign align, int customWidth)
        {
            int desiredWidth = customWidth > 0 ? customWidth : img.Width;
            // Oversized images are fit to the width minus a 4-pixel margin.
            if (desiredWidth > ticketWidth) desiredWidth = ticketWidth - 4;
            // Keeps the aspect ratio: a 300×150 logo drawn at 88 pixels wide is 44 pixels high.
            int desiredHeight = (int)(((float)img.Height / (float)img.Width) * desiredWidth);
            float x = 0;
            if (align == ThermalAlign.Center)
                x = (ticketWidth - desiredWidth) / 2;
            else if (align == ThermalAlign.Right)
                x = ticketWidth - desiredWidth;

            g.DrawImage(img, x, yPos, desiredWidth, desiredHeight);
            yPos += desiredHeight + 10;
        }

        // -------------------------
        // ---- PREVIEW E IMPRESIÓN ----
        // -------------------------
        // GeneratePreview reconstruye el bitmap ejecutando elementos en orden (reinicia yPos).
        public Bitmap GeneratePreview()
        {
            // reset
            yPos = 10;
            // Actions run in the order they were queued, which is the order of calls made by the
            // caller.
            foreach (var a in elements) a();
            // devolver recorte (usa el bitmap subyacente)
            return ticketBitmap.Clone(new Rectangle(0, 0, ticketWidth, Math.Min(ticketBitmap.Height, yPos + 10)), ticketBitmap.PixelFormat);
        }

        public void PrintToThermal()
        {
            Bitmap ticket = GeneratePreview();

            PrintDocument pd = new PrintDocument();
            pd.PrinterSettings.PrinterName = printerName;
            pd.PrintPage += (s, e) =>
            {
                // The whole receipt is drawn at the page origin on a single page.
                e.Graphics.DrawImage(ticket, 0, 0);
            };
            try
            {
                pd.Print();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error al imprimir: " + ex.Message);
            }
            // Queued elements are marked as printed even if printing raised an error. This
            // releases a cut that CortaTicket deferred.
            impresos = elements.Count;
            if (cortePendiente)
            {
                cortePendiente = false;
                // Runs now that the queue count equals the printed count, so the cut is executed
                // instead of being deferred again.
                CortaTicket();
            }
        }

        // Variables temporales de layout
        string ticket = "";
        string parte1;
        string parte2;
        /// <summary>
        /// Set when a cut is requested before the queued lines have been printed.
        /// </summary>
        bool cortePendiente;
        /// <summary>
        /// Number of queued elements already sent to the printer. CortaTicket compares it with the
        /// queue length.
        /// </summary>
        int impresos;
    }

    // Datos de imagen en puntos (BitArray) con sus dimensiones
    public class BitmapData1
    {
        /// <summary>
        /// Dot data for an image, with its size kept in the two properties below.
        /// </summary>
        public System.Collections.BitArray Dots { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }
    }
}
