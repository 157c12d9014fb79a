using System.Drawing.Imaging;
using ZXing;
using ZXing.Common;

namespace LorroRo
{
    /// <summary>The two-dimensional code (QR) printed on an invoice, written as a JPEG image.</summary>
    public class QRGenerator
    {
        public void GenerateAndSaveDisk(string data, string path)
        {
            var writer = new BarcodeWriter
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new EncodingOptions { Width = 200, Height = 200, Margin = 1 }
            };
            using (var imagen = writer.Write(data))
                imagen.Save(path, ImageFormat.Jpeg);
        }
    }
}
