using System.IO;

namespace LorroRo
{
    /// <summary>File helpers of FacturaElectronica8.</summary>
    public static class FileIO
    {
        /// <summary>All the bytes of the file (a CSD .cer or .key the point of sale picks).</summary>
        public static byte[] ReadFile(string path)
        {
            return File.ReadAllBytes(path);
        }
    }
}
