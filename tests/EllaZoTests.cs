using System;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using EllaZo;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The layaway screen's pricing (004 EllaZo) on a database of its own, enterprise_test_ellazo,
    /// made by db/setup.sh. Article A1 sells at 100.00 + 16% VAT (116.00) per piece, with a volume
    /// price of 90.00 from 10 pieces; A2 is the same article under the offer "PL * 0.8".
    /// </summary>
    public class EllaZoTests : IClassFixture<EllaZoTests.BaseDeDatos>
    {
        public class BaseDeDatos
        {
            public readonly string Conexion;

            public BaseDeDatos()
            {
                string raiz = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(raiz, "db", "setup.sh")))
                    raiz = Path.GetDirectoryName(raiz.TrimEnd('/'));
                string bin = Path.Combine(Path.GetTempPath(), "ellazo_tests");
                Process p = Process.Start(new ProcessStartInfo("bash", "\"" + Path.Combine(raiz, "db", "setup.sh") + "\" \"" + bin + "\" enterprise_test_ellazo") { UseShellExecute = false });
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
                Conexion = "Driver={MariaDB Unicode};Server=127.0.0.1;Database=enterprise_test_ellazo;Uid=enterprise_test_ellazo;Pwd=" +
                    (Environment.GetEnvironmentVariable("DB_PASSWORD") ?? "enterprise") + ";";
                string hoy = DateTime.Today.ToString("yyyy-MM-dd");
                string[] datos =
                {
                    "INSERT INTO tblImpuestos (COD_IMP, DES_IMP, POR_IMP, INTEGRA_IMP) VALUES (0, 'EXENTO', 0, 0), (1, 'IVA', 16, 0)",
                    "INSERT INTO tblCatArticulos (COD1_ART, DES1_ART, COD_IMP, IMP2_ART, COD_MON) VALUES ('A1', 'SILLA', 1, 0, 1), ('A2', 'MESA', 1, 0, 1)",
                    "INSERT INTO tblUndCosPreArt (COD1_ART, COD_UND, EQV_UND, PRE_UND, PRE_IVA, COS_PRO) VALUES ('A1', 'PZA', 1, 100, 116, 60), ('A2', 'PZA', 1, 100, 116, 60)",
                    "INSERT INTO tblPrecVolum (COD1_ART, COD_UND, CAN_VOL, PRE_ART, PRE_IVA) VALUES ('A1', 'PZA', 10, 90, 104.40)",
                    "INSERT INTO tblCatClientes (COD_CLI, NOM_CLI, COD_LISTA, POR_DES) VALUES ('C1', 'ANA', 1, 0), ('C2', 'LUIS', 1, 10)",
                    "INSERT INTO tblOfertas (CVE_OFR, FOR_OFR, FEC_INI, FEC_FIN) VALUES ('O1', 'PL * 0.8', DATE_SUB('" + hoy + "', INTERVAL 1 DAY), DATE_ADD('" + hoy + "', INTERVAL 1 DAY))",
                    "INSERT INTO tblListaDeOfertas (COD1_ART, CVE_OFR) VALUES ('A2', 'O1')",
                    "INSERT INTO tblOfertasUni (CVE_OFR, COD_UND, CANTIDAD, CANT_LIM) VALUES ('O1', 'PZA', 0, 0)",
                };
                using (OdbcConnection cnn = new OdbcConnection(Conexion))
                {
                    cnn.Open();
                    foreach (string sql in datos)
                        using (OdbcCommand cmd = new OdbcCommand(sql, cnn))
                            cmd.ExecuteNonQuery();
                }
            }
        }

        readonly BaseDeDatos db;

        public EllaZoTests(BaseDeDatos db)
        {
            this.db = db;
        }

        byte Precio(string cliente, string articulo, decimal cantidad)
        {
            LansaNixDLL.LansaNix motor = new LansaNixDLL.LansaNix();
            motor.EvalInicia();
            string cs = db.Conexion;
            bool sumar = false;
            return DevuelvePrecios.DevuelvePrecio(ref cliente, articulo, cantidad, "PZA", 1, ref motor, ref cs, 4, new string[3, 0], ref sumar);
        }

        [Fact]
        public void PricesFromListCustomerDiscountVolumeAndOffer()
        {
            Assert.Equal(0, Precio("C1", "A1", 1));
            Assert.Equal(116.00m, DevuelvePrecios.PrecioConImpuestos());
            Assert.Equal(100.00m, DevuelvePrecios.PrecioSinImpuestos());
            Assert.Equal(16.00m, DevuelvePrecios.ImpuestoRegistrado1());

            // C2 has 10% off the price without taxes: 90.00 + 16% = 104.40.
            Assert.Equal(0, Precio("C2", "A1", 1));
            Assert.Equal(104.40m, DevuelvePrecios.PrecioConImpuestos());
            Assert.Equal(90.00m, DevuelvePrecios.PrecioSinImpuestos());

            // 12 pieces reach the 10-piece volume price.
            Assert.Equal(0, Precio("C1", "A1", 12));
            Assert.Equal(104.40m, DevuelvePrecios.PrecioConImpuestos());
            Assert.Equal(10.00m, DevuelvePrecios.DescuentoAplicadoAlPrecio());

            // The offer's formula gives the price: PL (100.00) * 0.8 = 80.00 + 16% = 92.80.
            Assert.Equal(0, Precio("C1", "A2", 1));
            Assert.Equal(92.80m, DevuelvePrecios.PrecioConImpuestos());
            Assert.Equal(80.00m, DevuelvePrecios.PrecioSinImpuestos());
            Assert.Equal("O1", DevuelvePrecios.OfertaAplicada());
        }
    }
}
