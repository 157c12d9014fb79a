using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ZXing;
using ZXing.Common;

namespace DaldaDor
{
    [ComVisible(true)]
    [Guid("A1B2C3D4-E5F6-47AA-8899-112233445566")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class TicketPrinter
    {
        public string printerName;
        public int ticketWidth = 220; // Ancho en píxeles

        private List<byte> buffer = new List<byte>();
        private List<PreviewElement> previewElements = new List<PreviewElement>();

        public enum ThermalAlign { Left = 0, Center = 1, Right = 2 }

        // ==========================================
        // CONTROL DE ANCHO DE TICKET (58mm / 80mm)
        // ==========================================
        
        /// <summary>
        /// Obtiene el número de caracteres por línea según el ancho del ticket
        /// </summary>
        /// <returns>32 para 58mm, 48 para 80mm</returns>
        private int GetCharsPerLine()
        {
            // Si ticketWidth es mayor a 220px, es impresora de 80mm
            // 80mm -> 48 caracteres
            // 58mm -> 32 caracteres
            return ticketWidth > 220 ? 48 : 32;
        }

        // ==========================================
        // 1. MÉTODOS DE INICIALIZACIÓN
        // ==========================================

        public void Inicia(string printerName, int width)
        {
            this.printerName = printerName;
            ticketWidth = (width <= 0) ? 220 : width; // 58mm ≈ 220px, 80mm ≈ 576px
            buffer.Clear();
            previewElements.Clear();
            buffer.AddRange(new byte[] { 0x1B, 0x40 }); // ESC @ (Reset impresora)
        }

        /// <summary>
        /// Alineación 0=Izq, 1=Centro, 2=Der
        /// </summary>
        private void SetAlign(ThermalAlign align)
        {
            byte n = (align == ThermalAlign.Center) ? (byte)1 : (align == ThermalAlign.Right) ? (byte)2 : (byte)0;
            buffer.AddRange(new byte[] { 0x1B, 0x61, n });
        }

        private void AddText(string text, ThermalAlign align)
        {
            AddPreviewText(text, align);
            SetAlign(align);
            byte[] data = System.Text.Encoding.GetEncoding(437).GetBytes(text + "\n");
            buffer.AddRange(data);
        }

        private delegate void PreviewElement(Graphics g, ref int yPos);

        private void AddPreviewText(string text, ThermalAlign align)
        {
            previewElements.Add((Graphics g, ref int yPos) => {
                using (Font f = new Font("Courier New", 9, FontStyle.Bold))
                using (StringFormat sf = new StringFormat())
                {
                    if (align == ThermalAlign.Center) sf.Alignment = StringAlignment.Center;
                    else if (align == ThermalAlign.Right) sf.Alignment = StringAlignment.Far;
                    else sf.Alignment = StringAlignment.Near;

                    RectangleF textRect = new RectangleF(0, yPos, ticketWidth, 100);
                    g.DrawString(text, f, Brushes.Black, textRect, sf);
                    
                    SizeF size = g.MeasureString(text, f, ticketWidth);
                    yPos += (int)size.Height + 5;
                }
            });
        }

        private void AddPreviewImage(Image image, ThermalAlign align, int customWidth)
        {
            if (image == null) return;
            Bitmap previewImage = new Bitmap(image);
            previewElements.Add((Graphics g, ref int yPos) => {
                int w = customWidth > 0 ? customWidth : previewImage.Width;
                if (w > ticketWidth) w = ticketWidth - 4; // Margen
                int h = Math.Max(1, (int)((float)previewImage.Height / previewImage.Width * w));
                float x = 0;
                if (align == ThermalAlign.Center) x = (ticketWidth - w) / 2f;
                else if (align == ThermalAlign.Right) x = ticketWidth - w;

                g.DrawImage(previewImage, x, yPos, w, h);
                yPos += h + 10;
            });
        }

        // ==========================================
        // 2. MÉTODOS DE TEXTO (PARA PREVIEW WINDOWS)
        // ==========================================

        public void TextoIzquierda(string texto) { AddText(texto, ThermalAlign.Left); }
        public void TextoDerecha(string texto) { AddText(texto, ThermalAlign.Right); }
        public void TextoCentro(string texto) { AddText(texto, ThermalAlign.Center); }

        public void LineasGuion() { TextoIzquierda(new string('-', GetCharsPerLine())); }
        public void LineasAsterisco() { TextoIzquierda(new string('*', GetCharsPerLine())); }
        public void LineasIgual() { TextoIzquierda(new string('=', GetCharsPerLine())); }
        public void LineasTotales() { TextoIzquierda(new string('-', GetCharsPerLine() / 2)); }

        /// <summary>
        /// Imprime par1 a la izquierda y par2 a la derecha, adaptado dinámicamente al ancho del ticket (58mm o 80mm)
        /// </summary>
        public void TextoExtremos(string par1, string par2)
        {
            int chars = GetCharsPerLine(); // 32 para 58mm, 48 para 80mm
            int espacios = chars - (par1.Length + par2.Length);
            if (espacios < 1) espacios = 1;
            TextoIzquierda(par1 + new string(' ', espacios) + par2);
        }

        /// <summary>
        /// Línea de artículo: Nombre, Cant, Precio, Total adaptado dinámicamente a 32 o 48 caracteres
        /// </summary>
        public void AgregaArticulo(string nombre, int cant, double precio, double total)
        {
            int chars = GetCharsPerLine(); // 32 para 58mm, 48 para 80mm
            string sCant = cant.ToString();
            string sPrecio = precio.ToString("0.00");
            string sTotal = total.ToString("0.00");

            int n_len = chars - (Math.Max(3, sCant.Length) + Math.Max(7, sPrecio.Length) + Math.Max(7, sTotal.Length) + 3);
            if (nombre.Length > n_len) nombre = nombre.Substring(0, n_len);

            string linea = nombre.PadRight(n_len) + " " + sCant.PadLeft(3) + " " + sPrecio.PadLeft(7) + " " + sTotal.PadLeft(7);
            TextoIzquierda(linea);
        }

        public void AgregaTotales(string texto, double total)
        {
            string stotal = total.ToString("0.00");
            TextoExtremos(texto, "$" + stotal);
        }

        // ==========================================
        // 3. CÓDIGOS DE BARRAS, QR E IMÁGENES (ESC/POS)
        // ==========================================

        /// <summary>
        /// Código 128 nativo ESC/POS con ancho 2 y altura 80.
        /// </summary>
        public void CodigoBarras1(string data)
        {
            // Centrar el código de barras en el ticket
            SetAlign(ThermalAlign.Center);

            // GS h 80 : Altura del código de barras (80 puntos)
            buffer.AddRange(new byte[] { 0x1D, 0x68, 0x50 });

            // GS w 2 : Ancho (RM) = 2
            buffer.AddRange(new byte[] { 0x1D, 0x77, 0x02 });

            // GS H 2 : Mostrar el texto legible bajo el código de barras
            buffer.AddRange(new byte[] { 0x1D, 0x48, 0x02 });

            // GS k 73 n (Code 128)
            string fullData = "{B" + data;
            byte[] dataBytes = System.Text.Encoding.ASCII.GetBytes(fullData);

            buffer.AddRange(new byte[] { 0x1D, 0x6B, 0x49, (byte)dataBytes.Length });
            buffer.AddRange(dataBytes);
            buffer.Add(0x0A); // Salto de línea
        }

        /// <summary>
        /// Código 128 nativo ESC/POS, reiniciando la impresora antes de imprimirlo.
        /// </summary>
        public void CodigoBarras2(string data)
        {
            SetAlign(ThermalAlign.Center);
            buffer.AddRange(new byte[] { 0x1B, 0x40 }); // Reset impresora
            buffer.AddRange(new byte[] { 0x1D, 0x68, 0x50 }); // GS h 80 (Altura 80)
            buffer.AddRange(new byte[] { 0x1D, 0x77, 0x02 }); // GS w 2 (Ancho 2)
            buffer.AddRange(new byte[] { 0x1D, 0x48, 0x02 }); // GS H 2 (HRI)
            buffer.AddRange(new byte[] { 0x1D, 0x66, 0x00 }); // GS f 0 (Fuente HRI 0)
            
            string fullData = "{B" + data;
            byte[] dataBytes = System.Text.Encoding.ASCII.GetBytes(fullData);

            buffer.AddRange(new byte[] { 0x1D, 0x6B, 0x49, (byte)dataBytes.Length });
            buffer.AddRange(dataBytes);
            buffer.Add(0x0A); // Salto de línea
        }

        /// <summary>
        /// Genera y agrega el código de barras (Code 128) centrado como imagen Rasterizada.
        /// Se ajusta de forma dinámica al ancho del papel (58mm o 80mm).
        /// Dibuja el código y los dígitos inferiores (data) en una sola pieza.
        /// </summary>
        public void CodigoBarras(string data)
        {
            if (string.IsNullOrWhiteSpace(data)) return;

            // Centrar el código de barras en el ticket
            SetAlign(ThermalAlign.Center);

            // Ajustar anchos según el tamaño del ticket (58mm o 80mm)
            int maxPrintableWidthDots = ticketWidth <= 220 ? 384 : 576;
            int barcodeSubWidth = Math.Max(120, maxPrintableWidthDots - 20);

            try
            {
                var writer = new BarcodeWriter();
                writer.Format = BarcodeFormat.CODE_128;
                writer.Options = new EncodingOptions
                {
                    Height = 80, // Altura de 80 puntos
                    Width = barcodeSubWidth,
                    Margin = 2,
                    PureBarcode = false // Muestra los dígitos automáticamente debajo del código rasterizado
                };

                // Renderiza el código de barras como imagen
                using (Bitmap barcodeBitmap = writer.Write(data))
                {
                    // Agregar al buffer de impresión y al buffer virtual de previsualización de Windows
                    AddPreviewImage(barcodeBitmap, ThermalAlign.Center, Math.Min(ticketWidth - 4, barcodeSubWidth));
                    ImprimirImagenESC_POS(barcodeBitmap);
                }
            }
            catch
            {
                // Si por algún motivo falla la generación de ZXing, recurrir al modo nativo de respaldo
                CodigoBarrasCode128Nativo(data);
            }
        }

        /// <summary>
        /// Rutina interna privada de respaldo para imprimir Code 128 nativo si la generación por ZXing falla.
        /// </summary>
        private void CodigoBarrasCode128Nativo(string data)
        {
            SetAlign(ThermalAlign.Center);
            buffer.AddRange(new byte[] { 0x1D, 0x68, 0x50 }); // GS h 80 (Altura 80)
            buffer.AddRange(new byte[] { 0x1D, 0x77, 0x02 }); // GS w 2 (Ancho 2)
            buffer.AddRange(new byte[] { 0x1D, 0x48, 0x02 }); // GS H 2 (HRI)
            buffer.AddRange(new byte[] { 0x1D, 0x66, 0x00 }); // GS f 0 (Fuente HRI 0)
            
            string fullData = "{B" + data;
            byte[] dataBytes = System.Text.Encoding.ASCII.GetBytes(fullData);

            buffer.AddRange(new byte[] { 0x1D, 0x6B, 0x49, (byte)dataBytes.Length });
            buffer.AddRange(dataBytes);
            buffer.Add(0x0A); // Salto de línea
        }

        /// <summary>
        /// Convierte el objeto Bitmap al
        /// formato estándar de impresión térmica ESC/POS de 1-bit (Raster Bit Image)
        /// con escala de grises y umbralización manual
        /// </summary>
        public void ImprimirImagenESC_POS(Bitmap bmp)
        {
            // 1. Crear un lienzo monocromático blanco y negro puro
            Bitmap monoBmp = new Bitmap(bmp.Width, bmp.Height);
            for (int y = 0; y < bmp.Height; y++)
            {
                for (int x = 0; x < bmp.Width; x++)
                {
                    Color pixel = bmp.GetPixel(x, y);
                    // Convertir a escala de grises usando promedio RGB
                    int gray = (pixel.R + pixel.G + pixel.B) / 3;

                    // Umbralización (Threshold): Menos de 128 es Negro (donde se quema térmico), de lo contrario Blanco
                    monoBmp.SetPixel(x, y, gray < 128 ? Color.Black : Color.White);
                }
            }

            int width = monoBmp.Width;
            int height = monoBmp.Height;
            int bytesPerRow = (width + 7) / 8;

            // 2. Escribir comando de impresión de imagen bitmap ESC/POS: GS v 0
            // format: m=0 (Normal), xL xH (bytes por linea), yL yH (altura en píxeles)
            buffer.AddRange(new byte[] { 
                0x1D, 0x76, 0x30, 0x00, 
                (byte)(bytesPerRow % 256), (byte)(bytesPerRow / 256), 
                (byte)(height % 256), (byte)(height / 256) 
            });

            // 3. Escribir bits de los píxeles
            for (int y = 0; y < height; y++)
            {
                for (int xByte = 0; xByte < bytesPerRow; xByte++)
                {
                    byte b = 0;
                    for (int bit = 0; bit < 8; bit++)
                    {
                        int x = (xByte * 8) + bit;
                        if (x < width)
                        {
                            // Como convertimos a blanco puro o negro puro, solo chequeamos luma promedio o Red
                            if (monoBmp.GetPixel(x, y).R == 0) // Negro
                            {
                                // Los valores para hacer activa la impresora en posición correcta (MSB a LSB)
                                b |= (byte)(1 << (7 - bit));
                            }
                        }
                    }
                    buffer.Add(b);
                }
            }
            buffer.Add(0x0A); // Salto de línea tras imagen
        }

        /// <summary>
        /// Imprime un código QR nativo (QR Model 2) y genera su imagen para la vista previa.
        /// Centrado automáticamente en el ticket.
        /// </summary>
        public void CodigoQR(string data)
        {
            // Centrar el QR en el ticket
            SetAlign(ThermalAlign.Center);

            byte[] dataBytes = System.Text.Encoding.UTF8.GetBytes(data);

            // Método de QR Nativo ESC/POS
            // 1. Select QR code model 2
            buffer.AddRange(new byte[] { 0x1D, 0x28, 0x6B, 0x04, 0x00, 0x31, 0x41, 0x32, 0x00 });
            // 2. Set module size (6x6 px - Ideal 58mm y 80mm)
            buffer.AddRange(new byte[] { 0x1D, 0x28, 0x6B, 0x03, 0x00, 0x31, 0x43, 0x06 });
            // 3. Set correction level Low (48)
            buffer.AddRange(new byte[] { 0x1D, 0x28, 0x6B, 0x03, 0x00, 0x31, 0x45, 0x30 });
            // 4. Store data
            int len = dataBytes.Length + 3;
            buffer.AddRange(new byte[] { 0x1D, 0x28, 0x6B, (byte)(len % 256), (byte)(len / 256), 0x31, 0x50, 0x30 });
            buffer.AddRange(dataBytes);
            // 5. Print QR code
            buffer.AddRange(new byte[] { 0x1D, 0x28, 0x6B, 0x03, 0x00, 0x31, 0x51, 0x30 });
            buffer.Add(0x0A);

            // Para el preview visual en la PC
            try
            {
                var writer = new BarcodeWriter();
                writer.Format = BarcodeFormat.QR_CODE;
                writer.Options = new EncodingOptions { Height = 120, Width = 120, Margin = 0 };
                using (Bitmap qrBitmap = writer.Write(data))
                {
                    AddPreviewImage(qrBitmap, ThermalAlign.Center, 120);
                }
            }
            catch { }
        }

        /// <summary>
        /// Lee el logotipo almacenado en base64 desde la base de datos o un archivo local y lo imprime.
        /// </summary>
        public void Logo(string codigo, string campoLectura, string nombreTabla, string campofiltro, bool numerico, string conexion, int posicion, string ruta)
        {
            Image logoImage = null;

            // 1. Cargar imagen de la base de datos o archivo físico
            if (string.IsNullOrEmpty(ruta))
            {
                // Imprimir desde la base de datos
                try
                {
                    clsBaseDatos.cxnBD = conexion;
                    clsBaseDatos bd = new clsBaseDatos();
                    
                    string query = "";
                    switch (clsBaseDatos.TipoBaseDatos)
                    {
                        case "MySQL":
                        case "MySQLNew":
                            query = "SELECT CAST(" + campoLectura + " AS CHAR(1000000) CHARACTER SET utf8) FROM " + nombreTabla +
                                    " WHERE " + campofiltro + " = " + ValorSql(codigo, numerico, true) + ";";
                            break;
                        case "MSSQL":
                            query = "SELECT CAST(" + campoLectura + " AS VARCHAR(MAX)) FROM " + nombreTabla +
                                    " WHERE " + campofiltro + " = " + ValorSql(codigo, numerico, false) + ";";
                            break;
                    }

                    string imagenBase64 = bd.stringValor(query);
                    if (!string.IsNullOrEmpty(imagenBase64))
                    {
                        byte[] imageBytes = Convert.FromBase64String(imagenBase64);
                        // A copy: an image read from a stream needs the stream while it lives.
                        using (MemoryStream ms = new MemoryStream(imageBytes))
                        using (Image imagenLeida = Image.FromStream(ms))
                        {
                            logoImage = new Bitmap(imagenLeida);
                        }
                    }
                }
                catch { }
            }
            else
            {
                // Imprimir desde archivo físico
                try
                {
                    logoImage = Image.FromFile(ruta);
                }
                catch { }
            }

            if (logoImage == null) return;

            // 2. Clonar bitmap para redimensionarlo
            Bitmap bmp = new Bitmap(logoImage);

            // 3. Redimensionar proporcionalmente al ancho del ticket
            int maxPrintableWidthDots = ticketWidth <= 220 ? 384 : 576;
            if (bmp.Width > maxPrintableWidthDots)
            {
                float ratio = (float)maxPrintableWidthDots / bmp.Width;
                int newHeight = (int)(bmp.Height * ratio);
                Bitmap resized = new Bitmap(bmp, new Size(maxPrintableWidthDots, newHeight));
                bmp.Dispose();
                bmp = resized;
            }

            // 4. Alineación según la posición (1=Izq, 2=Der, otro=Centro)
            if (posicion == 1)
                SetAlign(ThermalAlign.Left);
            else if (posicion == 2)
                SetAlign(ThermalAlign.Right);
            else
                SetAlign(ThermalAlign.Center);

            // 5. Convertir píxeles a comandos bitmap ESC/POS nativos
            byte[] escPosImage = EscPosImage.Convert(bmp);
            buffer.AddRange(escPosImage);

            // Vista previa gráfica en C#
            AddPreviewImage(bmp, posicion == 1 ? ThermalAlign.Left : (posicion == 2 ? ThermalAlign.Right : ThermalAlign.Center), Math.Min(ticketWidth - 4, bmp.Width));

            buffer.Add(0x0A); // Salto de línea tras imagen
        }

        /// <summary>
        /// Devuelve el valor del filtro como literal SQL seguro.
        /// </summary>
        private static string ValorSql(string valor, bool numerico, bool mysql)
        {
            if (numerico)
            {
                decimal numero;
                if (decimal.TryParse(valor, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out numero))
                    return valor;
            }
            string texto = valor ?? "";
            if (mysql) texto = texto.Replace("\\", "\\\\");
            texto = texto.Replace("'", "''");
            return "'" + texto + "'";
        }

        // ==========================================
        // 4. RENDERIZADO PREVIEW GRÁFICO WINDOWS Y ENVÍO RAW
        // ==========================================

        public Bitmap GeneratePreview()
        {
            int width = Math.Max(1, ticketWidth);
            Bitmap bmp = new Bitmap(width, 5000); // Max preview height
            int yPos = 10;

            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                foreach (var element in previewElements)
                {
                    element(g, ref yPos);
                }
            }

            int finalHeight = Math.Min(bmp.Height, Math.Max(1, yPos + 10));
            Bitmap cropped = bmp.Clone(new Rectangle(0, 0, width, finalHeight), bmp.PixelFormat);
            bmp.Dispose();
            return cropped;
        }

        public bool PrintToThermal()
        {
            if (buffer.Count == 0) return false;
            // Si la impresora no recibe el trabajo, el ticket queda en el buffer para reintentar
            if (!RawPrinterHelper.SendBytesToPrinter(printerName, buffer.ToArray())) return false;
            buffer.Clear();
            return true;
        }

        public void CortaTicket()
        {
            buffer.AddRange(new byte[] { 0x0A, 0x0A, 0x0A, 0x0A }); // Saltos de línea
            buffer.AddRange(new byte[] { 0x1B, 0x64, 0x05 });       // Avanza 5 líneas
            buffer.AddRange(new byte[] { 0x1D, 0x56, 0x00 });       // Corte total nativo
        }

        public void AbreCajon()
        {
            buffer.AddRange(new byte[] { 0x1B, 0x70, 0x00, 0x19, 0xFA }); // Pin 2, Pulso 25ms * 2
        }
    }

    // =======================================================
    // CLASE DE USO INTERNO (RAW DOTNET PARA IMPRESION EN COLA)
    // =======================================================
    public class RawPrinterHelper
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct DOCINFOA
        {
            [MarshalAs(UnmanagedType.LPStr)] public string pDocName;
            [MarshalAs(UnmanagedType.LPStr)] public string pOutputFile;
            [MarshalAs(UnmanagedType.LPStr)] public string pDataType;
        }

        [DllImport("winspool.Drv", EntryPoint = "OpenPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPStr)] string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

        [DllImport("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "StartDocPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool StartDocPrinter(IntPtr hPrinter, int level, ref DOCINFOA di);

        [DllImport("winspool.Drv", EntryPoint = "EndDocPrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "StartPagePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "EndPagePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "WritePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool WritePrinter(IntPtr hPrinter, byte[] bytes, int count, out int written);

        public static bool SendBytesToPrinter(string printerName, byte[] bytes)
        {
            IntPtr hPrinter;
            DOCINFOA di = new DOCINFOA { pDocName = "Ticket", pDataType = "RAW" };

            if (!OpenPrinter(printerName, out hPrinter, IntPtr.Zero)) return false;
            if (!StartDocPrinter(hPrinter, 1, ref di))
            {
                ClosePrinter(hPrinter);
                return false;
            }
            if (!StartPagePrinter(hPrinter))
            {
                EndDocPrinter(hPrinter);
                ClosePrinter(hPrinter);
                return false;
            }

            bool ok = WritePrinter(hPrinter, bytes, bytes.Length, out _);

            EndPagePrinter(hPrinter);
            EndDocPrinter(hPrinter);
            ClosePrinter(hPrinter);
            return ok;
        }
    }

    // =======================================================
    // CLASE DE CONVERSIÓN DE BITMAP A BITMAP ESC/POS (1-BIT)
    // =======================================================
    public class EscPosImage
    {
        /// <summary>
        /// Convierte un objeto Bitmap (ya sea generado localmente o cargado de BD) al
        /// formato estándar de impresión térmica ESC/POS de 1-bit (Raster Bit Image)
        /// con escala de grises y umbralización manual
        /// </summary>
        public static byte[] Convert(Bitmap bmp)
        {
            int width = bmp.Width;
            int height = bmp.Height;

            // Cada fila de la impresora térmica se imprime en bytes de 8 bits (1 byte = 8 pixeles horizontales)
            int bytesPerRow = (width + 7) / 8;

            using (MemoryStream ms = new MemoryStream())
            {
                // Comando: GS v 0 (Print raster bit image)
                // m = 0 (modo normal), xL xH = numero de bytes horizontales por fila, yL yH = alto en píxeles
                ms.WriteByte(0x1D);
                ms.WriteByte(0x76);
                ms.WriteByte(0x30);
                ms.WriteByte(0x00);
                ms.WriteByte((byte)(bytesPerRow % 256));
                ms.WriteByte((byte)(bytesPerRow / 256));
                ms.WriteByte((byte)(height % 256));
                ms.WriteByte((byte)(height / 256));

                for (int y = 0; y < height; y++)
                {
                    for (int xByte = 0; xByte < bytesPerRow; xByte++)
                    {
                        byte b = 0;
                        for (int bit = 0; bit < 8; bit++)
                        {
                            int x = xByte * 8 + bit;
                            if (x < width)
                            {
                                Color pixel = bmp.GetPixel(x, y);
                                // Escala de grises y threshold de 128 a Negro absoluto (Imprime Negro) o Blanco absoluto (No imprime)
                                int gray = (pixel.R + pixel.G + pixel.B) / 3;
                                if (gray < 128)
                                {
                                    b |= (byte)(1 << (7 - bit));
                                }
                            }
                        }
                        ms.WriteByte(b);
                    }
                }

                return ms.ToArray();
            }
        }
    }
}
