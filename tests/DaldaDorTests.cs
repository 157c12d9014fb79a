using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using DaldaDor;
using MySql.Data.MySqlClient;
using Xunit;

namespace Tests
{
    /// <summary>009 DaldaDor: raw tickets go through winspool (stubs/winapi) to WINSPOOL_DIR/&lt;printer&gt;.prn.</summary>
    public class DaldaDorTests
    {
        /// <summary>
        /// The process id keeps the spool folder apart from other test runs on the same machine.
        /// </summary>
        static readonly string Spool = Path.Combine(Path.GetTempPath(), "daldador-spool-" + Process.GetCurrentProcess().Id);
        static readonly Encoding Cp437 = Encoding.GetEncoding(437);

        public DaldaDorTests()
        {
            Directory.CreateDirectory(Spool);
            // xUnit builds a new instance for each test, so every test starts with WINSPOOL_DIR on
            // the working spool folder.
            Environment.SetEnvironmentVariable("WINSPOOL_DIR", Spool);
        }

        static byte[] Job(string printer)
        {
            return File.ReadAllBytes(Path.Combine(Spool, printer + ".prn"));
        }

        /// <summary>
        /// Strings are encoded in CP437 like the ticket text, and any other part must be a byte[]
        /// or the cast throws.
        /// </summary>
        static byte[] Bytes(params object[] parts)
        {
            var list = new System.Collections.Generic.List<byte>();
            foreach (object p in parts)
            {
                if (p is string) list.AddRange(Cp437.GetBytes((string)p));
                else list.AddRange((byte[])p);
            }
            return list.ToArray();
        }

        /// <summary>
        /// A plain scan from index from that returns the first full match or -1; the loop bound
        /// keeps data[i + j] inside the array.
        /// </summary>
        static int Find(byte[] data, byte[] what, int from)
        {
            for (int i = from; i <= data.Length - what.Length; i++)
            {
                int j = 0;
                while (j < what.Length && data[i + j] == what[j]) j++;
                if (j == what.Length) return i;
            }
            return -1;
        }

        [Fact]
        public void TicketIsOneRawJobInPrintingOrder()
        {
            // A fresh GUID gives each test its own .prn file, so no test reads another test's job.
            string printer = "Caja1-" + Guid.NewGuid().ToString("N");
            var t = new TicketPrinter();
            t.Inicia(printer, 220);
            t.TextoCentro("Jamón y piña");
            t.CodigoBarras("A-000123");
            t.CodigoQR("folio=123");
            t.CortaTicket();
            t.AbreCajon();
            Assert.True(t.PrintToThermal());

            byte[] job = Job(printer);
            Assert.Equal(0, Find(job, new byte[] { 0x1B, 0x40 }, 0));
            // Searching from 2 skips the leading reset found at 0.
            int texto = Find(job, Bytes(new byte[] { 0x1B, 0x61, 0x01 }, "Jam\u00F3n y pi\u00F1a\n"), 2);
            // The match starts with the three-byte align-centre command, and "Jamón y pi" is 10
            // characters, so texto + 3 + 10 lands on the ñ.
            Assert.Equal(0xA4, job[texto + 3 + 10]); // ñ in CP437
            int barras = Find(job, new byte[] { 0x1B, 0x61, 0x01, 0x1D, 0x76, 0x30, 0x00 }, texto);
            int qr = Find(job, Bytes(new byte[] { 0x1D, 0x28, 0x6B, 12, 0, 0x31, 0x50, 0x30 }, "folio=123"), barras);
            int corte = Find(job, new byte[] { 0x1B, 0x64, 0x05, 0x1D, 0x56, 0x00 }, qr);
            // Each search starts at the previous match, so a missing command gives -1 and fails
            // this ordering check.
            Assert.True(texto > 0 && barras > texto && qr > barras && corte > qr);
            // The drawer command is five bytes long, so finding it at job.Length - 5 proves it is
            // the last thing in the job.
            Assert.Equal(job.Length - 5, Find(job, new byte[] { 0x1B, 0x70, 0x00, 0x19, 0xFA }, corte));
        }

        [Theory]
        [InlineData(220, 32)]
        [InlineData(576, 48)]
        public void ArticleLineFitsThePaper(int width, int chars)
        {
            string printer = "Caja2-" + Guid.NewGuid().ToString("N");
            var t = new TicketPrinter();
            t.Inicia(printer, width);
            t.AgregaArticulo("Refresco de cola sabor original 600 ml", 2, 18.50, 37.00);
            t.PrintToThermal();

            byte[] job = Job(printer);
            // Skips the five bytes before the text and the final newline, leaving only the article
            // line.
            string linea = Cp437.GetString(job, 5, job.Length - 6);
            // The quantity and price columns take 19 characters, so at 32 characters 13 are left
            // for the description; at 48, 29 are left.
            Assert.Equal(chars, linea.Length);
            Assert.StartsWith("Refresco de", linea);
            Assert.EndsWith("  2   18.50   37.00", linea);
        }

        [Fact]
        public void FailedRawPrintKeepsTheTicket()
        {
            string printer = "Caja3-" + Guid.NewGuid().ToString("N");
            var t = new TicketPrinter();
            t.Inicia(printer, 220);
            t.TextoIzquierda("Total $10.00");
            // A spool folder that does not exist makes the raw print fail.
            Environment.SetEnvironmentVariable("WINSPOOL_DIR", Path.Combine(Spool, "no-existe"));
            Assert.False(t.PrintToThermal());
            Environment.SetEnvironmentVariable("WINSPOOL_DIR", Spool);
            // The second call prints the same ticket, so a failed print must not clear it.
            Assert.True(t.PrintToThermal());
            // The file holds exactly one copy of the ticket, so the failed attempt wrote nothing
            // there.
            Assert.Equal(Bytes(new byte[] { 0x1B, 0x40, 0x1B, 0x61, 0x00 }, "Total $10.00\n"), Job(printer));
        }

        [Fact]
        public void LogoComesFromTheDatabase()
        {
            // Recreates the database and its user on every run, so earlier runs leave no rows
            // behind.
            Mysql("DROP DATABASE IF EXISTS enterprise_test_daldador; CREATE DATABASE enterprise_test_daldador; " +
                  "CREATE TABLE enterprise_test_daldador.logos (num_emp INT PRIMARY KEY, imagen LONGTEXT); " +
                  "CREATE OR REPLACE USER 'daldador'@'127.0.0.1' IDENTIFIED BY 'daldador'; " +
                  "GRANT ALL ON enterprise_test_daldador.* TO 'daldador'@'127.0.0.1';");
            string conexion = "Data Source=127.0.0.1;Database=enterprise_test_daldador;Uid=daldador;Pwd=daldador;SslMode=None;";

            var logo = new Bitmap(40, 12);
            using (Graphics g = Graphics.FromImage(logo))
            {
                g.Clear(Color.White);
                g.FillRectangle(Brushes.Black, 3, 2, 20, 8);
            }
            using (var ms = new MemoryStream())
            using (var cn = new MySqlConnection(conexion))
            {
                logo.Save(ms, ImageFormat.Png);
                cn.Open();
                var cmd = new MySqlCommand("INSERT INTO logos VALUES (@n, @i)", cn);
                cmd.Parameters.AddWithValue("@n", 7);
                cmd.Parameters.AddWithValue("@i", Convert.ToBase64String(ms.ToArray()));
                cmd.ExecuteNonQuery();
            }

            string printer = "Caja4-" + Guid.NewGuid().ToString("N");
            var t = new TicketPrinter();
            t.Inicia(printer, 220);
            t.Logo("7", "imagen", "logos", "num_emp", true, conexion, 0, "");
            t.PrintToThermal();

            // PNG is lossless, so the Base64 image read from the table converts to the same raster
            // as the bitmap drawn here.
            Assert.Equal(Bytes(new byte[] { 0x1B, 0x40, 0x1B, 0x61, 0x01 }, EscPosImage.Convert(logo), "\n"), Job(printer));
        }

        static void Mysql(string sql)
        {
            // Escaping the double quotes keeps the SQL as one argument to -e.
            var psi = new ProcessStartInfo("mysql", "-e \"" + sql.Replace("\"", "\\\"") + "\"") { UseShellExecute = false, RedirectStandardError = true };
            using (Process p = Process.Start(psi))
            {
                // Standard error is read to the end before waiting, so a full pipe cannot block
                // mysql, and the text becomes the failure message.
                string error = p.StandardError.ReadToEnd();
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, error);
            }
        }
    }
}
