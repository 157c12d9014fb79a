/*
 * Sends raw ESC/POS byte streams to the Windows print queue named at construction. Text is encoded
 * to bytes. Images are scaled to at most a given dot width, thresholded to black and white, and
 * packed into 24-dot bands of bit-image commands. Every public call goes through the nested
 * RawPrinterHelper, which opens the printer, wraps the bytes in one RAW spool document and closes
 * it again. Each call is therefore its own print job, and no printer handle is kept between calls.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.IO;

namespace DaldaDor
{
    class ThermalPrinter
    {
        /// <summary>
        /// Queue name passed to every OpenPrinter call and never checked here, so a wrong name
        /// shows up only as a false return, or as nothing at all from the void methods.
        /// </summary>
        private string printerName;

        public ThermalPrinter(string printerName)
        {
            this.printerName = printerName;
        }

        // ========================= MÉTODOS PÚBLICOS =========================

        public bool PrintText(string text, System.Text.Encoding encoding = null)
        {
            // With no encoding given, code page 437 is used, and characters it cannot represent
            // become the encoder's replacement character instead of failing.
            if (encoding == null) encoding = System.Text.Encoding.GetEncoding("IBM437");

            // The appended newline ends the printed line, so "Total" goes out as six bytes.
            byte[] bytes = encoding.GetBytes(text + "\n");
            return RawPrinterHelper.SendBytesToPrinter(printerName, bytes);
        }

        public bool PrintImage(Image image, Align align = Align.Center, int maxWidth = 384)
        {
            if (image == null) return false;

            // --- escalar proporcionalmente ---
            Bitmap src = new Bitmap(image);
            // Images are only shrunk, never enlarged. An 800x600 image with maxWidth 384 gives
            // scale 0.48 and 384x288, while a 200-pixel-wide image stays 200 wide.
            int targetWidth = Math.Min(maxWidth, src.Width);
            double scale = (double)targetWidth / src.Width;
            int targetHeight = (int)(src.Height * scale);

            Bitmap resized = new Bitmap(src, new Size(targetWidth, targetHeight));

            // --- convertir a blanco y negro ---
            Bitmap mono = ConvertToMonochrome(resized);

            // --- preparar alineación ---
            switch (align)
            {
                // The alignment command goes out as its own spool job before the image, and its
                // result is ignored, so the return value reflects only the image send.
                case Align.Left:
                    RawPrinterHelper.SendBytesToPrinter(printerName, new byte[] { 0x1B, 0x61, 0x00 });
                    break;
                case Align.Center:
                    RawPrinterHelper.SendBytesToPrinter(printerName, new byte[] { 0x1B, 0x61, 0x01 });
                    break;
                case Align.Right:
                    RawPrinterHelper.SendBytesToPrinter(printerName, new byte[] { 0x1B, 0x61, 0x02 });
                    break;
            }

            // --- convertir a formato ESC/POS ---
            byte[] escposData = ConvertToEscPosImage(mono);
            return RawPrinterHelper.SendBytesToPrinter(printerName, escposData);
        }

        public void CutPaper()
        {
            // GS V 0 = corte total
            byte[] cutCmd = new byte[] { 0x1D, 0x56, 0x00 };
            // The send result is discarded, so a failed cut is not reported, and the same holds
            // for OpenDrawer.
            RawPrinterHelper.SendBytesToPrinter(printerName, cutCmd);
        }

        public void OpenDrawer()
        {
            // ESC p 0 = abre cajón conectado a pin 2
            byte[] openCmd = new byte[] { 0x1B, 0x70, 0x00, 0x3C, 0x78 };
            RawPrinterHelper.SendBytesToPrinter(printerName, openCmd);
        }

        // ========================= MÉTODOS AUXILIARES =========================

        private Bitmap ConvertToMonochrome(Bitmap original)
        {
            int width = original.Width;
            int height = original.Height;
            // The output holds only pure white and pure black pixels, which ConvertToEscPosImage
            // later tells apart by the red channel.
            Bitmap mono = new Bitmap(width, height, PixelFormat.Format24bppRgb);

            using (Graphics g = Graphics.FromImage(mono))
            {
                // Starting all white means the loop below only has to paint black pixels.
                g.Clear(Color.White);
            }

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color pixel = original.GetPixel(x, y);
                    // Weighted gray: (200,150,100) gives 60 + 88.5 + 11 = 159.5, truncated to 159,
                    // which is below 170 and prints black, while pure white gives 255 and stays
                    // white. Alpha is not considered.
                    int gray = (int)(pixel.R * 0.3 + pixel.G * 0.59 + pixel.B * 0.11);
                    if (gray < 170) // umbral de negro (ajustable)
                    {
                        mono.SetPixel(x, y, Color.Black);
                    }
                }
            }

            return mono;
        }

        /// <summary>
        /// For each 24-row band it writes a bit-image header with the width split into low and high
        /// bytes. It then writes three bytes per column, each covering eight rows with the top row
        /// in the most significant bit, followed by a line feed that advances one band.
        /// </summary>
        private static byte[] ConvertToEscPosImage(Bitmap bmp)
        {
            using (var ms = new MemoryStream())
            {
                int width = bmp.Width;
                int height = bmp.Height;

                // ESC 3 n sets the line spacing to 24 dots so the bands join without gaps.
                ms.Write(new byte[] { 0x1B, 0x33, 24 }, 0, 3);

                // A 50-pixel-tall image gives bands at y = 0, 24 and 48. The last band holds only
                // rows 48 and 49, and its other bits stay 0, which prints as white.
                for (int y = 0; y < height; y += 24)
                {
                    ms.WriteByte(0x1B); // ESC
                    ms.WriteByte(0x2A); // *
                    ms.WriteByte(33);   // 24 puntos, doble densidad
                    // Width 384 is sent as 128 then 1 (1*256 + 128), and it must equal the number
                    // of column triples written below.
                    ms.WriteByte((byte)(width % 256));
                    ms.WriteByte((byte)(width / 256));

                    for (int x = 0; x < width; x++)
                    {
                        for (int k = 0; k < 3; k++)
                        {
                            byte slice = 0;
                            for (int b = 0; b < 8; b++)
                            {
                                int yy = y + k * 8 + b;
                                if (yy < height)
                                {
                                    Color pixel = bmp.GetPixel(x, yy);
                                    // After ConvertToMonochrome the red channel is either 0 or
                                    // 255, so 128 just separates black from white.
                                    if (pixel.R < 128)
                                        slice |= (byte)(1 << (7 - b));
                                }
                            }
                            ms.WriteByte(slice);
                        }
                    }
                    ms.WriteByte(0x0A);
                }

                // Restores the default line spacing so text printed after the image is not left at
                // 24-dot spacing.
                ms.Write(new byte[] { 0x1B, 0x32 }, 0, 2); // line spacing default
                return ms.ToArray();
            }
        }

        // ========================= RawPrinterHelper (Windows API) =========================
        private static class RawPrinterHelper
        {
            [DllImport("winspool.Drv", EntryPoint = "OpenPrinterA", SetLastError = true)]
            public static extern Boolean OpenPrinter(String src, out IntPtr hPrinter, IntPtr pd);
            [DllImport("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true)]
            public static extern Boolean ClosePrinter(IntPtr hPrinter);
            [DllImport("winspool.Drv", EntryPoint = "StartDocPrinterA", SetLastError = true)]
            public static extern Boolean StartDocPrinter(IntPtr hPrinter, Int32 level, [In] DOCINFOA di);
            [DllImport("winspool.Drv", EntryPoint = "EndDocPrinter", SetLastError = true)]
            public static extern Boolean EndDocPrinter(IntPtr hPrinter);
            [DllImport("winspool.Drv", EntryPoint = "StartPagePrinter", SetLastError = true)]
            public static extern Boolean StartPagePrinter(IntPtr hPrinter);
            [DllImport("winspool.Drv", EntryPoint = "EndPagePrinter", SetLastError = true)]
            public static extern Boolean EndPagePrinter(IntPtr hPrinter);
            [DllImport("winspool.Drv", EntryPoint = "WritePrinter", SetLastError = true)]
            public static extern Boolean WritePrinter(IntPtr hPrinter, byte[] data, Int32 count, out Int32 written);

            /// <summary>
            /// Each stage runs only if the previous one succeeded, and each opened stage is closed
            /// in reverse order. The result is true only when WritePrinter reports success, and a
            /// failed open, document start or page start returns false without writing.
            /// </summary>
            public static bool SendBytesToPrinter(string printerName, byte[] data)
            {
                IntPtr hPrinter;
                // The RAW data type has the spooler pass the bytes through unrendered, and
                // pOutputFile stays null so output goes to the printer's port.
                DOCINFOA di = new DOCINFOA() { pDocName = "RAW Document", pDataType = "RAW" };
                Boolean success = false;

                // Normalize converts the name to Unicode form C before it is marshalled as an ANSI
                // string for OpenPrinterA.
                if (OpenPrinter(printerName.Normalize(), out hPrinter, IntPtr.Zero))
                {
                    if (StartDocPrinter(hPrinter, 1, di))
                    {
                        if (StartPagePrinter(hPrinter))
                        {
                            Int32 written;
                            success = WritePrinter(hPrinter, data, data.Length, out written);
                            EndPagePrinter(hPrinter);
                        }
                        EndDocPrinter(hPrinter);
                    }
                    ClosePrinter(hPrinter);
                }
                return success;
            }

            /// <summary>
            /// Sequential layout with ANSI string pointers matches the level-1 document info that
            /// StartDocPrinterA reads, so the field order must stay as written.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public class DOCINFOA
            {
                [MarshalAs(UnmanagedType.LPStr)] public string pDocName;
                [MarshalAs(UnmanagedType.LPStr)] public string pOutputFile;
                [MarshalAs(UnmanagedType.LPStr)] public string pDataType;
            }
        }

        public enum Align
        {
            Left,
            Center,
            Right
        }

    }
}
