/*
 * Runs ProcesarMovimientos.exe under Mono as a separate process on route files dropped into an XML
 * folder, then checks through the mysql client what it booked in enterprise_test_pm. Prepare
 * builds the bin folder only once: it copies the program and its libraries, writes DELFIN.INI,
 * sets the database up with Comun.Instalar and loads the rows in Datos. Each test holds Lock while
 * it writes a file, runs the program and queries the tables, because all tests share the folder,
 * the INI file and the database. Run starts any command in that folder and returns its combined
 * output, and Sql wraps mysql around it.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 001: ProcesarMovimientos.exe run under mono from a bin folder of its own (db/setup.sh, database
    /// enterprise_test_pm), on route files made by hand and by Pacific.GlobalContainer.
    /// </summary>
    public class ProcesarMovimientosTests
    {
        const string Db = "enterprise_test_pm";
        /// <summary>
        /// Inside the test output folder; Prepare deletes and rebuilds it the first time it runs in
        /// a process.
        /// </summary>
        static readonly string Bin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pm_bin");
        /// <summary>
        /// DELFIN.INI points PATHXML here, and the program moves each file it handles into
        /// 'Archivos procesados' or 'Archivos con error' below it.
        /// </summary>
        static readonly string Xml = Path.Combine(Bin, "XML");
        /// <summary>
        /// Held for the whole of Prepare and for each whole test, so no two tests run the program
        /// or rewrite the INI at the same time, even from different threads.
        /// </summary>
        static readonly object Lock = new object();
        /// <summary>
        /// Set only after all of Prepare has succeeded, so a failed setup is tried again by the
        /// next test.
        /// </summary>
        static bool prepared;

        /// <summary>
        /// C0001 and C0002 are on route R01. ART001 and ART002 carry tax 1 (IVA 16) and ART003 tax
        /// 2 (IEPS 8 with INTEGRA_IMP 1, which the last test expects to stay inside the subtotal).
        /// ART002's CJA has an equivalence of 12. C0001 owes two open credit notes, NV0000123 for
        /// 300 and NV0000130 for 200. LIQ0000001 and LIQ0000002 are settlements of seller V01.
        /// </summary>
        const string Datos = @"INSERT INTO tblUsuarios (COD_USU, NOM_USU, TIP_USU) VALUES ('ADMIN', 'ADMINISTRADOR', 'A');
INSERT INTO tblCatClientes (COD_CLI, NOM_CLI, POR_DES, COD_RUTA) VALUES ('C0001', 'ABARROTES LUPITA', 0, 'R01'), ('C0002', 'MISCELANEA EL SOL', 0, 'R01');
INSERT INTO tblImpuestos (COD_IMP, DES_IMP, POR_IMP, GRAVA_IMP, INTEGRA_IMP) VALUES (1, 'IVA', 16, 1, 0), (2, 'IEPS', 8, 1, 1);
INSERT INTO tblCatArticulos (COD1_ART, DES1_ART, COD_MON, COD_IMP, EXI_ACT) VALUES ('ART001', 'REFRESCO 600ML', 1, 1, 100), ('ART002', 'AGUA 1L CAJA', 1, 1, 288), ('ART003', 'GALLETAS', 1, 2, 100);
INSERT INTO tblUndCosPreArt (COD1_ART, COD_UND, EQV_UND, IMPTO_IMP, COS_PRO) VALUES ('ART001', 'PZA', 1, 0, 30), ('ART002', 'CJA', 12, 0, 60), ('ART003', 'PZA', 1, 0, 50);
INSERT INTO tblExiPorAlmacen (COD1_ART, COD_ALM, EXI_ALM) VALUES ('ART001', 'RUTA', 100), ('ART002', 'RUTA', 288), ('ART003', 'RUTA', 100);
INSERT INTO tblCostos (REF_MOV, FEC_MOV, COD1_ART, CAN_ART, COS_UNI, EXI_ART, TIP_MOV, COD_ALM, COD_UND, EQV_UND) VALUES ('EA000001', '2024-03-01', 'ART001', 100, 30, 100, 'EALM', 'RUTA', 'PZA', 1), ('EA000001', '2024-03-01', 'ART002', 288, 5, 288, 'EALM', 'RUTA', 'PZA', 1), ('EA000001', '2024-03-01', 'ART003', 100, 50, 100, 'EALM', 'RUTA', 'PZA', 1);
INSERT INTO tblSucursales (COD_SUCU, DES_SUCU, ES_PRINCIPAL) VALUES ('01', 'MATRIZ', -1);
INSERT INTO tblCajas (COD_CAJ, DES_CAJ) VALUES (1, 'CAJA 1');
INSERT INTO tblVendedores (COD_VEN, NOM_VEN, NUM_CAM, COD_RUTA) VALUES ('V01', 'JUAN PEREZ', 'C01', 'R01');
INSERT INTO tblLiquidaciones (FOL_LIQ, FEC_LIQ, RUTA, COD_VEN, EN_RUTA) VALUES ('LIQ0000001', '2024-03-05', 'R01', 'V01', 1);
INSERT INTO tblGralVentas (REF_DOC, FEC_DOC, COD_CLI, SUB_DOC, IVA_DOC, TOT_DOC, CREDITO, IMPORTE_CRED, SAL_DOC) VALUES ('NV0000123', '2024-02-20', 'C0001', 258.62, 41.38, 300, 1, 300, 300), ('NV0000130', '2024-02-27', 'C0001', 172.41, 27.59, 200, 1, 200, 200);
INSERT INTO tblEncCargosAbonos (FOL_DOC, FOL_GRL, COD_CON, CON_CEP, CON_GRL, FEC_DOC, COD_CLI, IMP_DOC, SAL_DOC) VALUES ('NV0000123', '01CCLI000001', 'NVEN', 'NVEN', 'CCLI', '2024-02-20', 'C0001', 300, 300), ('NV0000130', '01CCLI000002', 'NVEN', 'NVEN', 'CCLI', '2024-02-27', 'C0001', 200, 200);
INSERT INTO tblLiquidaciones (FOL_LIQ, FEC_LIQ, RUTA, COD_VEN, EN_RUTA) VALUES ('LIQ0000002', '2024-03-06', 'R01', 'V01', 1);";

        /// <summary>
        /// Movement types as the first test reads them: 1 sale, 2 order, 3 payment, 4 return, with
        /// PaymentForm 0 cash and 1 credit. VTA0001 is 4 × 58.00 = 232.00 in cash to C0001 (200
        /// plus 32 of VAT at 16%), and VTA0002 is one piece on credit to C0002. PAG0001 pays 150 as
        /// 100 on NV0000123 and 50 on NV0000130. DEV0001 returns one case at 120.00, and PED0001
        /// orders two cases for 240.00.
        /// </summary>
        const string Ruta = @"<?xml version=""1.0"" standalone=""yes""?>
<StructTransation>
  <LiquidationFolio><Folio>LIQ0000001</Folio></LiquidationFolio>
  <Visits><IdVisit>1</IdVisit><IdClient>C0001</IdClient><IdSeller>V01</IdSeller><VisitDate>2024-03-05</VisitDate><ArrivalHour>09:10:00</ArrivalHour><ExitHour>09:25:00</ExitHour><Report>01</Report><Note>Sin novedad</Note><MovementNumber>3</MovementNumber></Visits>
  <Visits><IdVisit>2</IdVisit><IdClient>C0002</IdClient><IdSeller>V01</IdSeller><VisitDate>2024-03-05</VisitDate><ArrivalHour>10:00:00</ArrivalHour><ExitHour>10:12:00</ExitHour><Report>02</Report><Note></Note><MovementNumber>2</MovementNumber></Visits>
  <Movements><IdMovement>VTA0001</IdMovement><IdVisit>1</IdVisit><MovementType>1</MovementType><SaleAmount>232.00</SaleAmount><PaymentForm>0</PaymentForm></Movements>
  <Movements><IdMovement>PAG0001</IdMovement><IdVisit>1</IdVisit><MovementType>3</MovementType><SaleAmount>150.00</SaleAmount><PaymentForm>0</PaymentForm></Movements>
  <Movements><IdMovement>DEV0001</IdMovement><IdVisit>1</IdVisit><MovementType>4</MovementType><SaleAmount>0</SaleAmount><PaymentForm>0</PaymentForm></Movements>
  <Movements><IdMovement>VTA0002</IdMovement><IdVisit>2</IdVisit><MovementType>1</MovementType><SaleAmount>58.00</SaleAmount><PaymentForm>1</PaymentForm></Movements>
  <Movements><IdMovement>PED0001</IdMovement><IdVisit>2</IdVisit><MovementType>2</MovementType><SaleAmount>240.00</SaleAmount><PaymentForm>0</PaymentForm></Movements>
  <SaleRows><IdMovement>VTA0001</IdMovement><IdArticle>ART001</IdArticle><Amount>4</Amount><Unit>PZA</Unit><Price>58.00</Price></SaleRows>
  <SaleRows><IdMovement>VTA0002</IdMovement><IdArticle>ART001</IdArticle><Amount>1</Amount><Unit>PZA</Unit><Price>58.00</Price></SaleRows>
  <SaleRows><IdMovement>DEV0001</IdMovement><IdArticle>ART002</IdArticle><Amount>1</Amount><Unit>CJA</Unit><Price>120.00</Price></SaleRows>
  <SaleRows><IdMovement>PED0001</IdMovement><IdArticle>ART002</IdArticle><Amount>2</Amount><Unit>CJA</Unit><Price>120.00</Price></SaleRows>
  <PaymentRows><IdMovement>PAG0001</IdMovement><DebtFolio>NV0000123</DebtFolio><DebtAmount>100.00</DebtAmount></PaymentRows>
  <PaymentRows><IdMovement>PAG0001</IdMovement><DebtFolio>NV0000130</DebtFolio><DebtAmount>50.00</DebtAmount></PaymentRows>
</StructTransation>
";

        static string Run(string file, params string[] args)
        {
            // The arguments are joined with spaces into one command line, so an argument holding
            // spaces must carry its own quotes, as Sql and Prepare do.
            ProcessStartInfo info = new ProcessStartInfo(file, string.Join(" ", args));
            info.UseShellExecute = false;
            // Standard input is redirected only so it can be closed below, which gives a program
            // that reads it end of input instead of a wait.
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.WorkingDirectory = Bin;
            // MONO_IOMAP=all makes Mono resolve file paths case-insensitively, and LANG pins the
            // locale the child runs under.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["LANG"] = "C.UTF-8";
            System.Text.StringBuilder output = new System.Text.StringBuilder();
            using (Process p = new Process())
            {
                // The note's opener (xdg-open) keeps the program's output open while its editor is shown:
                // the program's own end is what is waited for.
                p.StartInfo = info;
                // Output and error are gathered line by line into one buffer, locked because the
                // two events can fire on different threads; reading them asynchronously also keeps
                // a full pipe from stalling the child.
                p.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                p.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                p.Start();
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                p.StandardInput.Close();
                // A program still running after 120 seconds fails the test, naming the file.
                Assert.True(p.WaitForExit(120000), file + " did not end");
                // The short pause gives late output events time to reach the buffer before it is
                // read.
                System.Threading.Thread.Sleep(200);
                lock (output) return output.ToString();
            }
        }

        static string Sql(string sql)
        {
            // -N drops the column header and -B prints tab-separated rows, one per line, the shape
            // the assertions compare. The query is wrapped in double quotes so it stays one
            // argument, so it must not contain any itself, and Trim removes the final newline.
            return Run("mysql", "-N", "-B", Db, "-e", "\"" + sql + "\"").Trim();
        }

        static void Prepare()
        {
            lock (Lock)
            {
                // The check sits inside the lock so two first callers cannot both build the
                // folder.
                if (prepared) return;
                // A folder left by an earlier run is removed so none of its route files or INI is
                // seen.
                if (Directory.Exists(Bin)) Directory.Delete(Bin, true);
                // This also creates Bin, since Xml lies inside it.
                Directory.CreateDirectory(Xml);
                // Copies the libraries, native .so files and their configs, plus every file whose
                // name begins with ProcesarMovimientos.exe, such as its config.
                foreach (string f in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                    if (f.EndsWith(".dll") || f.EndsWith(".so") || f.EndsWith(".dll.config") || Path.GetFileName(f).StartsWith("ProcesarMovimientos.exe"))
                        File.Copy(f, Path.Combine(Bin, Path.GetFileName(f)));
                // ADMIN is the user Datos inserts into tblUsuarios.
                WriteIni("ADMIN");
                Comun.Instalar(Bin, Db);
                File.WriteAllText(Path.Combine(Bin, "datos.sql"), Datos);
                // The input redirect needs a shell, and Run closes standard input, so bash feeds
                // datos.sql to mysql after Comun.Instalar has set up the database.
                Run("bash", "-c", "\"mysql " + Db + " < datos.sql\"");
                prepared = true;
            }
        }

        static void WriteIni(string user)
        {
            // PATHXML points the program at the Xml folder and USUARIOVR names the user it books
            // as, the only value the tests change.
            File.WriteAllText(Path.Combine(Bin, "DELFIN.INI"), "[VTA EN RUTA]\nPATHXML=" + Xml + "\nUSUARIOVR=" + user +
                "\nFOLIOCAJA=0\nALMRUTA=RUTA\nCODARTIC=1\nABCLIENTE=ABCL\n[FAST FOOD]\nMERCANCIA=PRIN\n[VARIOS]\nEDICION=0\n[PUNTOS]\nACTIVO=0\n");
        }

        [Fact]
        public void BooksSalesPaymentsReturnsOrdersAndVisits()
        {
            Prepare();
            lock (Lock)
            {
                // The file is named after the folio passed on the command line.
                File.WriteAllText(Path.Combine(Xml, "LIQ0000001.Xml"), Ruta);
                // The arguments are the settlement folio and company number 1.
                string output = Run("mono", "ProcesarMovimientos.exe", "LIQ0000001", "1");
                Assert.Contains("Visitas procesadas.", output);
                Assert.False(File.Exists(Path.Combine(Xml, "LIQ0000001.Xml")));
                // The handled file leaves the XML folder and appears once under 'Archivos
                // procesados' with a suffix after the folio.
                Assert.Single(Directory.GetFiles(Path.Combine(Xml, "Archivos procesados"), "LIQ0000001_*.Xml"));
                // the cash and the credit sale notes, with their totals and open balances
                Assert.Equal("C0001\t200.0000\t32.0000\t232.0000\t0.0000\nC0002\t50.0000\t8.0000\t58.0000\t58.0000",
                    Sql("SELECT COD_CLI, SUB_DOC, IVA_DOC, TOT_DOC, SAL_DOC FROM tblGralVentas WHERE FOL_LIQ='LIQ0000001' ORDER BY REF_DOC"));
                // the payment of 150 spread over the two open notes
                Assert.Equal("NV0000123\t200.0000\nNV0000130\t150.0000", Sql("SELECT FOL_DOC, SAL_DOC FROM tblEncCargosAbonos WHERE FOL_DOC LIKE 'NV00001%' ORDER BY FOL_DOC"));
                // the return became an open advance of 120
                Assert.Equal("C0001\t120.0000\t120.0000", Sql("SELECT COD_CLI, IMP_DOC, SAL_DOC FROM tblEncCargosAbonos WHERE CON_CEP='DCLI'"));
                // PED0001 becomes an order of 2 × 120.00 = 240.00 for C0002, keeping the movement
                // id as its reference.
                Assert.Equal("C0002\t240.0000\tPED0001", Sql("SELECT COD_CLI, TOT_PED, FOL_REF FROM tblEncPedidos"));
                Assert.Equal("2", Sql("SELECT COUNT(*) FROM tblVisitasRuta WHERE FOL_LIQ='LIQ0000001'"));
                // The settlement sums its movements: 232 in cash sales, 58 on credit and 150
                // collected.
                Assert.Equal("232.0000\t58.0000\t150.0000", Sql("SELECT VTAS_CONT, VTAS_CRED, COBRADO FROM tblLiquidaciones WHERE FOL_LIQ='LIQ0000001'"));
            }
        }

        [Fact]
        public void UnknownUserGetsANoteAndTheFileGoesToTheErrorFolder()
        {
            Prepare();
            lock (Lock)
            {
                File.WriteAllText(Path.Combine(Xml, "LIQ0000009.Xml"), Ruta);
                // NADIE is not in tblUsuarios; the finally block restores ADMIN even if Run
                // throws, since the other tests share the INI.
                WriteIni("NADIE");
                try
                {
                    Run("mono", "ProcesarMovimientos.exe", "LIQ0000009", "1");
                }
                finally
                {
                    WriteIni("ADMIN");
                }
                // A rejected file goes to 'Archivos con error' with a .Txt note beside it giving
                // the reason.
                string errores = Path.Combine(Xml, "Archivos con error");
                Assert.Single(Directory.GetFiles(errores, "LIQ0000009_*.Xml"));
                Assert.Contains("El usuario no es válido", File.ReadAllText(Directory.GetFiles(errores, "LIQ0000009_*.Txt")[0]));
                // The file no longer sits in the XML folder, so a later run will not pick it up
                // again.
                Assert.False(File.Exists(Path.Combine(Xml, "LIQ0000009.Xml")));
            }
        }

        [Fact]
        public void BooksAFileWrittenThroughGlobalContainer()
        {
            Prepare();
            lock (Lock)
            {
                // Each group of properties is set and then recorded by its Add call, the visit
                // before its movement and the movement before its rows, as in the hand-made file.
                Pacific.GlobalContainer container = new Pacific.GlobalContainer();
                container.LiquidationFolio = "LIQ0000002";
                container.AddLiquidationFolio();
                container.IdVisit = "1";
                container.IdClient = "C0002";
                container.IdSeller = "V01";
                container.VisitDate = new DateTime(2024, 3, 6);
                container.ArrivalHour = new DateTime(2024, 3, 6, 9, 0, 0);
                container.ExitHour = new DateTime(2024, 3, 6, 9, 15, 0);
                container.Report = "01";
                container.Note = "";
                container.MovementsCount = 1;
                container.AddNewVisit();
                container.IdMovement = "VTA0100";
                container.MovementType = Pacific.MovementsType.Sale;
                container.PaymentForm = Pacific.PaymentsForms.Credit;
                // 224 is 108 for the biscuits plus 2 × 58.00.
                container.SaleAmount = 224m;
                container.AddNewMovement();
                DataTable rows = new DataTable();
                // All columns are text, and AddSaleRows receives them together with the id of the
                // movement they belong to.
                foreach (string column in new[] { "IdArticle", "Description", "Amount", "Unit", "Price" }) rows.Columns.Add(column);
                // an article whose tax is included in its price, then one whose tax is not
                rows.Rows.Add("ART003", "GALLETAS", "1", "PZA", "108.00");
                rows.Rows.Add("ART001", "REFRESCO 600ML", "2", "PZA", "58.00");
                container.AddSaleRows(rows, "VTA0100");
                // The file lands in the XML folder, where the program looks for LIQ0000002.
                container.SaveFile(Xml + "/");
                Run("mono", "ProcesarMovimientos.exe", "LIQ0000002", "1");
                Assert.Single(Directory.GetFiles(Path.Combine(Xml, "Archivos procesados"), "LIQ0000002_*.Xml"));
                // 108 with its 8 included, plus 116 of which 16 is VAT
                Assert.Equal("C0002\t208.0000\t16.0000\t224.0000\t224.0000", Sql("SELECT COD_CLI, SUB_DOC, IVA_DOC, TOT_DOC, SAL_DOC FROM tblGralVentas WHERE FOL_LIQ='LIQ0000002'"));
                // As a credit sale, the 224 is summed into the settlement's VTAS_CRED.
                Assert.Equal("224.0000", Sql("SELECT VTAS_CRED FROM tblLiquidaciones WHERE FOL_LIQ='LIQ0000002'"));
            }
        }
    }
}
