using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Dortavex;
using Pacific;
using Xunit;
using static Tests.Comun;

namespace Tests
{
    /// <summary>
    /// The reports of "Sistema Venta en Ruta y Liquidaciones" on a database of their own,
    /// enterprise_test_reports: each report is drawn for real and its figures are read back from the
    /// pages of the preview window it opens.
    /// </summary>
    public partial class PacificTests
    {
        /// <summary>
        /// Lazy, so Prepara and the seeding run only once, for whichever report test asks first;
        /// all report tests then share these rows, and a test that changed them would shift the
        /// totals the others expect.
        /// </summary>
        static readonly Lazy<string> ReportesPath = new Lazy<string>(() =>
        {
            string bin = Prepara("reports_tests", "enterprise_test_reports");
            // seq_1_to_40 is MariaDB's Sequence table, one row per seq from 1 to 40. Route R1
            // therefore gets L01 to L40 with IMPORTE, VTAS_CONT, VTAS_CRED, COBRADO and SALDO of
            // 10, 5, 3, 2 and 1 times seq; since 1 to 40 sums to 820, the totals are 8,200, 4,100,
            // 2,460, 1,640 and 820.
            string[] datos = {
                "INSERT INTO tblRutas (COD_RUTA, DES_RUTA) VALUES ('R1', 'NORTE'), ('R2', 'SUR')",
                "INSERT INTO tblVendedores (COD_VEN, NOM_VEN, COD_RUTA, COD_TIP) VALUES ('V1', 'JUAN PEREZ', 'R1', 1), ('V2', 'ANA RUIZ', 'R2', 1)",
                "INSERT INTO tblCamiones (NUM_CAM, DES_CAM) VALUES ('C1', 'NISSAN')",
                "INSERT INTO tblEstatusLiq (COD_STS, DES_STS) VALUES (2, 'RECIBIDA')",
                // 40 settlements of route R1 today: two pages of Liquidaciones.
                "INSERT INTO tblLiquidaciones (FOL_LIQ, FEC_LIQ, RUTA, COD_VEN, COD_VEH, IMPORTE, VTAS_CONT, VTAS_CRED, COBRADO, SALDO, EN_RUTA) " +
                "SELECT CONCAT('L', LPAD(seq, 2, '0')), CURDATE(), 'R1', 'V1', 'C1', seq * 10, seq * 5, seq * 3, seq * 2, seq, 2 FROM seq_1_to_40",
                // Route R2: settlement LQ0 ten days ago and LQ1 today, with its visits, load, sales and collection.
                "INSERT INTO tblLiquidaciones (FOL_LIQ, FEC_LIQ, RUTA, COD_VEN, COD_VEH, IMPORTE, VTAS_CONT, VTAS_CRED, COBRADO, SALDO, EN_RUTA) VALUES " +
                "('LQ0', CURDATE() - INTERVAL 10 DAY, 'R2', 'V2', 'C1', 500, 300, 100, 0, 100, 2), ('LQ1', CURDATE(), 'R2', 'V2', 'C1', 1000, 600, 300, 150, 50, 2)",
                "INSERT INTO tblCatClientes (COD_CLI, NOM_CLI) VALUES ('CL1', 'TIENDA LUPITA'), ('CL2', 'ABARROTES MEX')",
                "INSERT INTO tblRepVisitas (COD_REP, DES_REP) VALUES ('01', 'SIN NOVEDAD')",
                "INSERT INTO tblVisitasRuta (FOL_LIQ, CLIENTE, HR_LLEG, HR_SAL, COD_REP, NOTAS, FECHA) VALUES " +
                "('LQ1', 'CL1', '09:15', '09:40', '01', 'PAGA EL LUNES', CURDATE()), ('LQ1', 'CL2', '11:05', '11:20', NULL, '', CURDATE())",
                "INSERT INTO tblCatArticulos (COD1_ART, DES1_ART) VALUES ('A1', 'REFRESCO COLA'), ('A2', 'AGUA NATURAL')",
                "INSERT INTO tblCargas (FOL_LIQ, COD1_ART, COD_UND, CAN_REC, CAN_VTA, CAN_CAM, CAN_DEV) VALUES ('LQ1', 'A1', 'PZA', 120, 95, 7, 18), ('LQ1', 'A2', 'CJA', 30, 26, 0, 4)",
                "INSERT INTO tblGralVentas (REF_DOC, FEC_DOC, COD_CLI, TOT_DOC, FOL_LIQ) VALUES ('NV1', CURDATE(), 'CL1', 116, 'LQ1'), ('NV2', CURDATE(), 'CL2', 58, 'LQ1')",
                // NV1: 10 at 10.00 plus 16.00 of tax, 2 returned: 2 x 11.60 = 23.20.
                "INSERT INTO tblRenVentas (REF_DOC, NUM_REN, COD1_ART, COD_UND, CAN_ART, CAN_DEV, PCIO_VEN, IMP1_REG) VALUES " +
                "('NV1', 1, 'A1', 'PZA', 10, 2, 10, 16), ('NV2', 1, 'A2', 'CJA', 5, 0, 10, 8)",
                "INSERT INTO tblEncCargosAbonos (FOL_DOC, CON_GRL, COD_CLI, FEC_DOC, IMP_DOC, FOL_LIQ) VALUES ('AB1', 'ACLI', 'CL1', CURDATE(), 150, 'LQ1')",
                "INSERT INTO tblRenCargosAbonos (FOL_DOC, FOL_REF, IMP_DOC) VALUES ('AB1', 'NV0', 150)",
                "INSERT INTO tblConceptos (COD_CON, DES_CON) VALUES ('ABVEN', 'ABONO DE VENDEDOR')",
                "INSERT INTO tblMovVendedor (FOL_LIQ, COD_CON, CON_GRL, IMPORTE, COD_VEN) VALUES ('LQ0', 'SRUT', 'CLIQ', 500, 'V2'), ('LQ0', 'ABVEN', 'ALIQ', 200, 'V2'), " +
                "('LQ1', 'SRUT', 'CLIQ', 1000, 'V2'), ('LQ1', 'ABVEN', 'ALIQ', 800, 'V2')",
                "INSERT INTO tblPais (COD_PAIS, DES_PAIS, NOM_PAIS) VALUES ('MEX', 'MEXICO', 'MX')" };
            // The statements run after Prepara has set the database up, so these rows sit on top
            // of what that setup leaves.
            Comun.Ejecutar(Comun.Conexion("enterprise_test_reports"), datos);
            return bin;
        });

        /// <summary>A folder under TEMP made by db/setup.sh on a fresh database, with the TEMP folder the reports write to.</summary>
        static string Prepara(string carpeta, string baseDatos)
        {
            string bin = Path.Combine(Path.GetTempPath(), carpeta);
            Comun.Instalar(bin, baseDatos);
            Directory.CreateDirectory(Path.Combine(bin, "TEMP"));
            return bin;
        }

        /// <summary>Runs a report and hands back the texts of each page of the preview window it opened, which is closed.</summary>
        static string[][] Paginas(Action reporte)
        {
            reporte();
            // Last takes the most recently opened ReportView, which is the one this report just
            // showed provided it opened one.
            ReportView vista = Application.OpenForms.OfType<ReportView>().Last();
            // Pages are numbered from 1, and PageTexts takes a short, hence the cast; each page
            // yields its texts in the order the preview returns them.
            string[][] paginas = Enumerable.Range(1, vista.Preview.TotalPages).Select(i => vista.Preview.PageTexts((short)i)).ToArray();
            // Closing the window once read keeps previews from piling up in OpenForms across
            // tests.
            vista.Close();
            return paginas;
        }

        static string Todo(string[][] paginas)
        {
            // With '|' between texts, a row's neighbouring cells such as 'PZA|120.00|95.00' can be
            // matched as one substring.
            return string.Join("|", paginas.SelectMany(p => p));
        }

        [Fact]
        public void SettlementsReportTotalsAndStampsEachOfItsPages()
        {
            ConsultaLiquidaciones liquidaciones = new ConsultaLiquidaciones(ReportesPath.Value, 1, "");
            liquidaciones.AddRuta("R1");
            string[][] paginas = Paginas(liquidaciones.Preview);
            // Forty rows split into 35 on page one and 5 on page two, and each page is stamped
            // with its number over the total.
            Assert.Equal(2, paginas.Length);
            Assert.Contains("Página  : 1 / 2", paginas[0]);
            Assert.Contains("Página  : 2 / 2", paginas[1]);
            // Every text beginning with L is counted, so the check takes folios L01 to L35 to be
            // the only such texts on page one.
            Assert.Equal(35, paginas[0].Count(t => t.StartsWith("L")));
            Assert.Equal(new[] { "L36", "L37", "L38", "L39", "L40" }, paginas[1].Where(t => t.StartsWith("L")).ToArray());
            // The totals follow their TOTAL label: 10, 5, 3, 2 and 1 times 820 give 8,200.00,
            // 4,100.00, 2,460.00, 1,640.00 and 820.00, with thousands separators and two decimals.
            string[] totales = paginas[1].SkipWhile(t => t != "TOTAL").ToArray();
            Assert.Equal(new[] { "TOTAL", "8,200.00", "4,100.00", "2,460.00", "1,640.00", "820.00" }, totales.Take(6).ToArray());
        }

        [Fact]
        public void PreviewWindowPagesThroughAndZooms()
        {
            ConsultaLiquidaciones liquidaciones = new ConsultaLiquidaciones(ReportesPath.Value, 1, "");
            liquidaciones.AddRuta("R1");
            // Preview leaves the window open and objPreview hands it back, so the test can drive
            // its handlers directly instead of clicking.
            liquidaciones.Preview();
            ReportView vista = liquidaciones.objPreview;
            // Last, previous, next and first: with two pages these land on 2, 1, 2 and 1, and
            // NumberPage shows the page over the total.
            Llama(vista, "PFIN_Click", vista, EventArgs.Empty);
            Assert.Equal(2, vista.Preview.CurrentPage);
            Assert.Equal("Página: 2/2", vista.NumberPage.Text);
            Llama(vista, "PANT_Click", vista, EventArgs.Empty);
            Assert.Equal("Página: 1/2", vista.NumberPage.Text);
            Llama(vista, "PSIG_Click", vista, EventArgs.Empty);
            Assert.Equal(2, vista.Preview.CurrentPage);
            Llama(vista, "PINI_Click", vista, EventArgs.Empty);
            Assert.Equal(1, vista.Preview.CurrentPage);
            ((ToolStripComboBox)typeof(ReportView).GetField("cmbZoom", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(vista)).SelectedIndex = 8;
            Assert.Equal(200, vista.Preview.Zoom);
            vista.Close();
        }

        [Fact]
        public void VisitsReportListsEachCustomerVisitedWithItsHours()
        {
            ConsultaRelacionVisitas visitas = new ConsultaRelacionVisitas(ReportesPath.Value, 1, "");
            visitas.FolioLiquidacion = "LQ1";
            // Only LQ1 has visits: CL1 arrives at 09:15 and leaves at 09:40 with report 01, CL2
            // leaves at 11:20 with no report and an empty note.
            string todo = Todo(Paginas(visitas.Preview));
            Assert.Contains("TIENDA LUPITA", todo);
            // Times print in the current culture's short time format, so the expected text is
            // built with ToShortTimeString instead of being written out.
            Assert.Contains(new DateTime(1, 1, 1, 9, 15, 0).ToShortTimeString() + "|" + "PAGA EL LUNES", todo);
            Assert.Contains("SIN NOVEDAD", todo);
            Assert.Contains(new DateTime(1, 1, 1, 11, 20, 0).ToShortTimeString(), todo);
        }

        [Fact]
        public void LoadsReportShowsLoadSoldExchangedAndReturnedPerArticle()
        {
            ConsultaRelacionCargas cargas = new ConsultaRelacionCargas(ReportesPath.Value, 1, "");
            cargas.FolioLiquidacion = "LQ1";
            string todo = Todo(Paginas(cargas.Preview));
            Assert.Contains("A1|REFRESCO COLA", todo);
            // Each load row gives its unit, then the loaded, sold, exchanged and returned amounts
            // from tblCargas with two decimals: A1 120, 95, 7, 18 and A2 30, 26, 0, 4.
            Assert.Contains("PZA|120.00|95.00|7.00|18.00", todo);
            Assert.Contains("CJA|30.00|26.00|0.00|4.00", todo);
        }

        [Fact]
        public void SalesByRouteGivesTheSameSalesAndReturnsInItsThreeLayouts()
        {
            // A new report per layout, so no setting from the previous pass carries over.
            foreach (TypeReport tipo in new[] { TypeReport.Detallado, TypeReport.Resumido, TypeReport.Global })
            {
                ConsultaVentasPorRuta ventas = new ConsultaVentasPorRuta(ReportesPath.Value, 1, "");
                ventas.AddRuta("R2");
                ventas.Type = tipo;
                string todo = Todo(Paginas(ventas.Preview));
                // Only the detailed layout is checked for the note folio NV1.
                if (tipo == TypeReport.Detallado)
                    Assert.Contains("NV1", todo);
                // 174.00 is NV1's 116 plus NV2's 58. 23.20 is the two units returned on NV1 at
                // 10.00 plus 1.60 of tax each (16 over 10 units); NV2 has no returns. The spaces
                // allow for padded cells.
                Assert.Matches(@"TOTAL GLOBAL\| *174\.00\| *23\.20", todo);
            }
        }

        [Fact]
        public void SellerLedgerCarriesTheOpeningBalanceAndEachSettlement()
        {
            ConsultaAuxiliarVendedores auxiliar = new ConsultaAuxiliarVendedores(ReportesPath.Value, 1, "");
            auxiliar.Vendedor = "V2";
            // Starting yesterday puts LQ0, ten days old, before the period: its 500 charged less
            // 200 credited shows as the opening balance of 300 beside the seller's name, and LQ1
            // follows as its own row.
            auxiliar.FechaInicial = DateTime.Today.AddDays(-1);
            string todo = Todo(Paginas(auxiliar.Preview));
            Assert.Matches(@"ANA RUIZ *\|300\.00\|LQ1\|", todo);
            // LQ1's row: 1,000.00 charged, 800.00 credited, and 200.00, their difference.
            Assert.Contains("|1,000.00|800.00|200.00", todo);
        }

        [Fact]
        public void SettlementReportShowsItsSalesCollectionAndSummary()
        {
            string todo = Todo(Paginas(new ReporteLiquidacion(ReportesPath.Value, "LQ1", 1, "").Preview));
            Assert.Contains("Liquidación: LQ1", todo);
            // NV1's line shows 10 units at 11.60, which is the 10.00 price plus the 16.00 of tax
            // spread over the 10 units.
            Assert.Matches(@"NV1\|CL1\|TIENDA LUPITA *\|A1 *\|REFRESCO COLA *\| *10\.00\|11\.60", todo);
            Assert.Contains("AB1|CL1", todo);
            // Devuelto 100.00 is LQ1's load of 1,000 less 600 in cash and 300 on credit; the other
            // figures come straight from its row.
            Assert.Matches(@"Importe Carga:\|1,000\.00\|Devuelto:\|100\.00\|Venta de Contado:\|600\.00\|Venta de crédito:\|300\.00\|Cobranza:\|150\.00", todo);
            // Faltante equals the 50 stored as SALDO on LQ1.
            Assert.Contains("Faltante:|50.00", todo);
        }

        [Fact]
        public void CatalogPrintListsTheRowsUnderTheirHeadings()
        {
            SearchPaises paises = new SearchPaises(ReportesPath.Value, 1, "");
            // Alt+P prints the catalog from the shown form and opens a preview; closing the form
            // then lets Show return, so Paginas finds that preview still open.
            AlMostrar(paises.form, delegate
            {
                Llama(paises, "form_KeyDown", paises.form, new KeyEventArgs(Keys.Alt | Keys.P));
                paises.form.Close();
            });
            string todo = Todo(Paginas(paises.Show));
            Assert.Contains("Código|Descripción|Nomenclatura", todo);
            // MEX|MEXICO|MX is the tblPais row inserted by ReportesPath, printed under the
            // headings checked just above.
            Assert.Contains("MEX|MEXICO|MX", todo);

            SearchConceptos conceptos = new SearchConceptos(ReportesPath.Value, 1, "");
            AlMostrar(conceptos.form, delegate
            {
                Llama(conceptos, "form_KeyDown", conceptos.form, new KeyEventArgs(Keys.Alt | Keys.P));
                conceptos.form.Close();
            });
            todo = Todo(Paginas(conceptos.Show));
            // SRUT is not among the rows ReportesPath adds to tblConceptos, so its description,
            // group and folio come from the database as Prepara sets it up.
            Assert.Contains("SRUT|SALIDA A RUTA|CARGOS A VENDEDORES|SR000000", todo);
        }
    }
}
