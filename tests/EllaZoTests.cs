/*
 * Tests the layaway program's pricing routine and its layaway screen against one database that the
 * nested class seeds once for all tests. Pricing cases call DevuelvePrecios.DevuelvePrecio
 * directly and then read the figures it computed from its static accessors. Screen cases set
 * Apartado's static settings, open a real frmApartados and call its private handlers through
 * Llama. A 100 ms timer answers the modal dialogs those handlers raise, one scripted action per
 * newly seen dialog, taken in the order Responde queued them. Each outcome is then checked by
 * querying the database through Valor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using EllaZo;
using Xunit;
using static Tests.Comun;

namespace Tests
{
    /// <summary>
    /// The layaway screen's pricing (004 EllaZo) on a database of its own, enterprise_test_ellazo,
    /// made by db/setup.sh. Article A1 sells at 100.00 + 16% VAT (116.00) per piece, with a volume
    /// price of 90.00 from 10 pieces (a CAJA of 6 at 550.00); A2 is the same article under the offer "PL * 0.8".
    /// </summary>
    public class EllaZoTests : IClassFixture<EllaZoTests.BaseDeDatos>
    {
        /// <summary>
        /// xUnit builds this once for the whole class, so every test shares these rows and the
        /// stock and balances earlier tests leave behind.
        /// </summary>
        public class BaseDeDatos
        {
            /// <summary>
            /// Connection string for enterprise_test_ellazo, used by the pricing calls, the
            /// screen's static settings and every Valor query.
            /// </summary>
            public readonly string Conexion;
            /// <summary>
            /// Static, so Pantalla can point both program paths here without an instance; the
            /// ticket test also finds TICKET.prn in it.
            /// </summary>
            public static readonly string Carpeta = Path.Combine(Path.GetTempPath(), "ellazo_tests");

            public BaseDeDatos()
            {
                // A program folder of its own: the layaway program's DELFIN.INI and the registry Delfin.mdb the folios read.
                Directory.CreateDirectory(Carpeta);
                // Overwrite is true, so a run that finds the folder from an earlier run still
                // succeeds.
                File.Copy(Path.Combine(Comun.Raiz(), "EllaZo", "src", "Apartados", "DELFIN.INI"), Path.Combine(Carpeta, "DELFIN.INI"), true);
                Comun.Instalar(Carpeta, "enterprise_test_ellazo");
                Conexion = Comun.Conexion("enterprise_test_ellazo");
                // The date goes in as yyyy-MM-dd, so offers O1 and O2 run from yesterday to
                // tomorrow and are in force whenever the tests run.
                string hoy = DateTime.Today.ToString("yyyy-MM-dd");
                // A1 PZA is 100/116, its CAJA of 6 is 550/638, and its volume tiers are
                // 10→90/104.40 and 100→80/92.80. C2 carries POR_DES 10. Only A2 has a
                // warehouse-type row, so its stock of 1 is the only one checked. SUPER's password
                // is stored as a SHA2 hash of '1234', which Clave types.
                string[] datos =
                {
                    "INSERT INTO tblImpuestos (COD_IMP, DES_IMP, POR_IMP, INTEGRA_IMP) VALUES (0, 'EXENTO', 0, 0), (1, 'IVA', 16, 0)",
                    "INSERT INTO tblCatArticulos (COD1_ART, DES1_ART, COD_IMP, IMP2_ART, COD_MON) VALUES ('A1', 'SILLA', 1, 0, 1), ('A2', 'MESA', 1, 0, 1)",
                    "INSERT INTO tblUndCosPreArt (COD1_ART, COD_UND, EQV_UND, PRE_UND, PRE_IVA, COS_PRO) VALUES ('A1', 'PZA', 1, 100, 116, 60), ('A1', 'CAJA', 6, 550, 638, 360), ('A2', 'PZA', 1, 100, 116, 60)",
                    "INSERT INTO tblPrecVolum (COD1_ART, COD_UND, CAN_VOL, PRE_ART, PRE_IVA) VALUES ('A1', 'PZA', 10, 90, 104.40), ('A1', 'PZA', 100, 80, 92.80)",
                    "UPDATE tblUndCosPreArt SET COD_BARRAS = '7501000000017' WHERE COD1_ART = 'A1' AND COD_UND = 'PZA'",
                    "INSERT INTO tblCatClientes (COD_CLI, NOM_CLI, COD_LISTA, POR_DES) VALUES ('C1', 'ANA', 1, 0), ('C2', 'LUIS', 1, 10)",
                    "INSERT INTO tblOfertas (CVE_OFR, FOR_OFR, FEC_INI, FEC_FIN) VALUES ('O1', 'PL * 0.8', DATE_SUB('" + hoy + "', INTERVAL 1 DAY), DATE_ADD('" + hoy + "', INTERVAL 1 DAY))",
                    "INSERT INTO tblListaDeOfertas (COD1_ART, CVE_OFR) VALUES ('A2', 'O1')",
                    "INSERT INTO tblOfertasUni (CVE_OFR, COD_UND, CANTIDAD, CANT_LIM) VALUES ('O1', 'PZA', 0, 0)",
                    // A5 carries a fixed tax of 2.00 a piece; its offer O2 only states a condition.
                    "INSERT INTO tblCatArticulos (COD1_ART, DES1_ART, COD_IMP, IMP2_ART, COD_MON) VALUES ('A5', 'REFRESCO', 1, 0, 1)",
                    "INSERT INTO tblUndCosPreArt (COD1_ART, COD_UND, EQV_UND, PRE_UND, PRE_IVA, IMPTO_IMP, COS_PRO) VALUES ('A5', 'PZA', 1, 22, 25.20, 2, 10)",
                    "INSERT INTO tblOfertas (CVE_OFR, FOR_OFR, FEC_INI, FEC_FIN) VALUES ('O2', 'PL > 10', DATE_SUB('" + hoy + "', INTERVAL 1 DAY), DATE_ADD('" + hoy + "', INTERVAL 1 DAY))",
                    "INSERT INTO tblListaDeOfertas (COD1_ART, CVE_OFR) VALUES ('A5', 'O2')",
                    "INSERT INTO tblOfertasUni (CVE_OFR, COD_UND, CANTIDAD, CANT_LIM) VALUES ('O2', 'PZA', 0, 0)",
                    // The layaway screen: A1 in stock, A3 with expiry, A2 short; warehouse AP takes the layaways.
                    "INSERT INTO tblCatArticulos (COD1_ART, DES1_ART, COD_IMP, ART_CAD) VALUES ('A3', 'LAMPARA', 1, 1)",
                    "INSERT INTO tblUndCosPreArt (COD1_ART, COD_UND, EQV_UND, PRE_UND, PRE_IVA, COS_PRO) VALUES ('A3', 'PZA', 1, 50, 58, 30)",
                    "INSERT INTO tblExiPorAlmacen (COD1_ART, COD_ALM, EXI_ALM) VALUES ('A1', '01', 100), ('A2', '01', 1), ('A3', '01', 10)",
                    // Stock is checked only for articles with warehouse-type rows.
                    "INSERT INTO tblArtTiposAlmacen (COD1_ART, COD_TIP) VALUES ('A2', 1)",
                    "INSERT INTO tblVendedores (COD_VEN, NOM_VEN) VALUES ('V01', 'PEDRO')",
                    "INSERT INTO tblCatAlmacenes (COD_ALM, COD_SUCU, AP_ALM) VALUES ('01', '01', 0), ('AP', '01', 1)",
                    "INSERT INTO tblCajas (COD_CAJ, DES_CAJ, IMP_APTICKET, IMP_GRAFICA) VALUES (1, 'CAJA UNO', 1, 1)",
                    "INSERT INTO tblFormasPago (COD_FRP, DES_FRP, COD_PAG) VALUES (1, 'EFECTIVO', 1)",
                    "INSERT INTO tblSucursales (COD_SUCU, ES_PRINCIPAL) VALUES ('01', 1)",
                    "INSERT INTO tblUsuarios (COD_USU, PASS_USU, MAX_DES) VALUES ('SUPER', SHA2('1234', 256), 15)",
                    "INSERT INTO tblAutorizaciones (COD_USU, COD_AUT) VALUES ('SUPER', 20), ('SUPER', 21), ('SUPER', 22)",
                };
                Comun.Ejecutar(Conexion, datos);
            }
        }

        readonly BaseDeDatos db;

        public EllaZoTests(BaseDeDatos db)
        {
            this.db = db;
        }

        /// <summary>
        /// Prices one unit of PZA with a fresh engine started by EvalInicia and returns the
        /// routine's status byte, which the tests expect to be 0. The computed prices stay in
        /// DevuelvePrecios' statics, so each accessor check must follow its own Precio call. The 4
        /// matches bytManejadorBD in Pantalla.
        /// </summary>
        byte Precio(string cliente, string articulo, decimal cantidad)
        {
            LansaNixDLL.LansaNix motor = new LansaNixDLL.LansaNix();
            motor.EvalInicia();
            string cs = db.Conexion;
            // Passed by ref; the tests never read its value afterwards.
            bool sumar = false;
            return DevuelvePrecios.DevuelvePrecio(ref cliente, articulo, cantidad, "PZA", 1, ref motor, ref cs, 4, new string[3, 0], ref sumar);
        }

        [Fact]
        public void PricesFromListCustomerDiscountVolumeAndOffer()
        {
            // C1 has no discount: 100.00 list + 16% = 116.00.
            Assert.Equal(0, Precio("C1", "A1", 1));
            Assert.Equal(116.00m, DevuelvePrecios.PrecioConImpuestos());
            Assert.Equal(100.00m, DevuelvePrecios.PrecioSinImpuestos());
            Assert.Equal(16.00m, DevuelvePrecios.ImpuestoRegistrado1());

            // C2 has 10% off the price without taxes: 90.00 + 16% = 104.40.
            Assert.Equal(0, Precio("C2", "A1", 1));
            Assert.Equal(104.40m, DevuelvePrecios.PrecioConImpuestos());
            Assert.Equal(90.00m, DevuelvePrecios.PrecioSinImpuestos());

            // Scanned by its barcode, in its unit PZA.
            Assert.Equal(0, Precio("C1", "7501000000017", 1));
            // The barcode resolves to A1 in PZA, so the price matches the first case.
            Assert.Equal(116.00m, DevuelvePrecios.PrecioConImpuestos());

            // 12 pieces reach the 10-piece volume price, 100 pieces the 100-piece one.
            Assert.Equal(0, Precio("C1", "A1", 12));
            // 12 ≥ 10 selects the 90.00 tier: 90.00 × 1.16 = 104.40.
            Assert.Equal(104.40m, DevuelvePrecios.PrecioConImpuestos());
            // The reported discount is the list price minus the tier price: 100.00 − 90.00.
            Assert.Equal(10.00m, DevuelvePrecios.DescuentoAplicadoAlPrecio());
            Assert.Equal(0, Precio("C1", "A1", 100));
            // 100 pieces meet both tiers, and the 100-piece tier wins: 80.00 × 1.16 = 92.80.
            Assert.Equal(92.80m, DevuelvePrecios.PrecioConImpuestos());

            // The offer's formula gives the price: PL (100.00) * 0.8 = 80.00 + 16% = 92.80.
            Assert.Equal(0, Precio("C1", "A2", 1));
            Assert.Equal(92.80m, DevuelvePrecios.PrecioConImpuestos());
            Assert.Equal(80.00m, DevuelvePrecios.PrecioSinImpuestos());
            Assert.Equal("O1", DevuelvePrecios.OfertaAplicada());

            // An offer that only states a condition keeps the list price: (22.00 - 2.00) * 1.16 + 2.00 = 25.20.
            Assert.Equal(0, Precio("C1", "A5", 1));
            Assert.Equal(25.20m, DevuelvePrecios.PrecioConImpuestos());
            Assert.Equal("O2", DevuelvePrecios.OfertaAplicada());
        }
    
        // ---- The layaway screen, driven through its own handlers; its dialogs are answered as they open. ----

        readonly Queue<Action<Form>> respuestas = new Queue<Action<Form>>();
        /// <summary>
        /// Dialogs already answered. HashSet.Add returns false for a form seen before, so a dialog
        /// still open on a later tick is not answered twice.
        /// </summary>
        readonly HashSet<Form> atendidos = new HashSet<Form>();

        /// <summary>
        /// Apartado's settings are static and shared by every test, so each screen sets them all
        /// again. sRutaApp is set on both Apartado and clsFolios so that folios read from Carpeta.
        /// Dialogs asking for a password are answered with Clave, which matches SUPER's seeded
        /// hash.
        /// </summary>
        frmApartados Pantalla(string cliente = "C1")
        {
            Apartado.sCadenaConexion = db.Conexion;
            Apartado.bytManejadorBD = 4;
            Apartado.sRutaApp = PS_Folios.clsFolios.sRutaApp = BaseDeDatos.Carpeta;
            Apartado.iNumCaja = 1;
            Apartado.sCodCliente = cliente;
            Apartado.sCodVendedor = "V01";
            Apartado.sCodUsuario = "CAJERO";
            Apartado.sAlmacenMercancia = "01";
            frmApartados f = new frmApartados();
            // Show, not ShowDialog, so the test keeps control and drives the handlers itself.
            f.Show();
            // A WinForms timer ticks on the UI message loop, which keeps running inside a
            // handler's ShowDialog, so answers arrive while that handler is blocked.
            Timer t = new Timer { Interval = 100 };
            t.Tick += (s, e) =>
            {
                if (respuestas.Count == 0)
                    return;
                // Walks back from the last open form, so the most recently opened dialog is tried
                // first.
                for (int i = Application.OpenForms.Count - 1; i >= 0; i--)
                {
                    Form d = Application.OpenForms[i];
                    // Skips the screen itself, hidden or non-modal forms, and any dialog already
                    // answered.
                    if (d != f && d.Visible && d.Modal && atendidos.Add(d))
                    {
                        // One answer per tick, so a dialog that opens right after another waits
                        // for the next tick.
                        respuestas.Dequeue()(d);
                        return;
                    }
                }
            };
            t.Start();
            // Disposing the timer on close stops it ticking against later tests' forms.
            f.FormClosed += (s, e) => t.Dispose();
            return f;
        }

        /// <summary>
        /// Searches child controls recursively and takes the first match; a missing name throws
        /// IndexOutOfRangeException.
        /// </summary>
        static Control Control(Control padre, string nombre) => padre.Controls.Find(nombre, true)[0];

        /// <summary>
        /// Only the dialog's direct children are searched. If no button carries that result,
        /// setting DialogResult on the form still closes the modal dialog.
        /// </summary>
        static void Boton(Form d, DialogResult r)
        {
            foreach (Control c in d.Controls)
                if (c is Button b && b.DialogResult == r) { b.PerformClick(); return; }
            d.DialogResult = r;
        }

        /// <summary>
        /// Answers must be queued before the call that opens their dialogs, because that call does
        /// not return until the dialogs close.
        /// </summary>
        void Responde(params Action<Form>[] pasos)
        {
            foreach (Action<Form> p in pasos)
                respuestas.Enqueue(p);
        }

        static Action<Form> Si => d => Boton(d, DialogResult.Yes);
        static Action<Form> Ok => d => Boton(d, DialogResult.OK);
        /// <summary>
        /// Types the amount into txtImporte and confirms with btnAceptar.
        /// </summary>
        static Action<Form> Importe(string importe) => d => { Control(d, "txtImporte").Text = importe; ((Button)Control(d, "btnAceptar")).PerformClick(); };
        static Action<Form> Paga => d => ((Button)Control(d, "btnAceptar")).PerformClick();
        /// <summary>
        /// "1234" is the password whose SHA2 hash is stored for SUPER.
        /// </summary>
        static Action<Form> Clave => d => { Control(d, "txtPassword").Text = "1234"; Boton(d, DialogResult.OK); };

        /// <summary>
        /// Reads a private instance field by name. A wrong name makes GetField return null, so
        /// GetValue throws.
        /// </summary>
        static T Campo<T>(frmApartados f, string nombre) =>
            (T)typeof(frmApartados).GetField(nombre, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f);

        /// <summary>
        /// Quantity goes in before the code, because Enter in txtCodigo looks up the article and
        /// adds the row with that quantity.
        /// </summary>
        static void Agrega(frmApartados f, string codigo, string cantidad)
        {
            Campo<TextBox>(f, "txtCantidad").Text = cantidad;
            Campo<TextBox>(f, "txtCodigo").Text = codigo;
            Llama(f, "txtCodigo_KeyDown", f, new KeyEventArgs(Keys.Enter));
        }

        /// <summary>F10 with a down payment paid in cash; gives the folio saved.</summary>
        string Graba(frmApartados f, string enganche)
        {
            // Read before F10, so this is the folio the screen shows at that moment.
            string folio = Campo<TextBox>(f, "txtFolio").Text;
            // Five answers in order: confirm with Yes, acknowledge, enter the down payment, pay
            // it, and acknowledge the result.
            Responde(Si, Ok, Importe(enganche), Paga, Ok);
            Llama(f, "frmApartados_KeyDown", f, new KeyEventArgs(Keys.F10));
            return folio;
        }

        /// <summary>
        /// Enter in txtFolio loads the saved layaway for that folio back into the screen.
        /// </summary>
        void Abre(frmApartados f, string folio)
        {
            Campo<TextBox>(f, "txtFolio").Text = folio;
            Llama(f, "txtFolio_KeyDown", f, new KeyEventArgs(Keys.Enter));
        }

        string Valor(string sql)
        {
            return Leer(db.Conexion, sql);
        }

        [Fact]
        public void LayawayWithDownPaymentPaidInTwoInstallmentsBecomesASaleNote()
        {
            // Trace: 2 × 116.00 + 1 × 104.40 = 336.40. Payments of 100 + 32 + 204.40 settle it,
            // and the paid layaway then becomes sale note FOLIO_NVEN.
            frmApartados f = Pantalla();
            // Baselines are read first because the shared database keeps stock moved by other
            // tests; IFNULL covers the case where AP has no A1 row yet.
            decimal antes = Convert.ToDecimal(Valor("SELECT EXI_ALM FROM tblExiPorAlmacen WHERE COD1_ART='A1' AND COD_ALM='01'"));
            decimal apartados = Convert.ToDecimal(Valor("SELECT IFNULL(SUM(EXI_ALM), 0) FROM tblExiPorAlmacen WHERE COD1_ART='A1' AND COD_ALM='AP'"));
            Agrega(f, "A1", "2");
            // A second row with 10% off: 90.00 + 16% = 104.40, kept when the layaway is reopened.
            Agrega(f, "A1", "1");
            DataGridView g = Campo<DataGridView>(f, "dgvArticulos");
            // The discount applies to the current row, so the second row is selected first.
            g.CurrentCell = g.Rows[1].Cells[0];
            // Password first, then the 10 percent.
            Responde(Clave, Importe("10"));
            Llama(f, "btnDescuento_Click", f, EventArgs.Empty);
            string folio = Graba(f, "100");
            // Balance after the down payment: 336.40 − 100.00 = 236.40.
            Assert.Equal(236.40m, Convert.ToDecimal(Valor("SELECT SAL_DOC FROM tblApartadosEnc WHERE REF_DOC='" + folio + "'")));
            // The three pieces laid away now sit in warehouse AP.
            Assert.Equal(apartados + 3, Convert.ToDecimal(Valor("SELECT EXI_ALM FROM tblExiPorAlmacen WHERE COD1_ART='A1' AND COD_ALM='AP'")));
            Abre(f, folio);
            Assert.Equal("104.4000", g.Rows[1].Cells["c3"].Value);
            // 236.40 − 32.00 leaves 204.40, which the next payment clears.
            Responde(Importe("32"), Paga, Ok);
            Llama(f, "btnAbonar_Click", f, EventArgs.Empty);
            // Reopened so the second payment works from the balance saved after the first.
            Abre(f, folio);
            Responde(Importe("204.40"), Paga, Ok);
            Llama(f, "btnAbonar_Click", f, EventArgs.Empty);
            f.Close();

            // The sale note is found only if the layaway is closed (STS_DOC 10), has a zero
            // balance and has 336.40 paid.
            string nota = Valor("SELECT FOLIO_NVEN FROM tblApartadosEnc WHERE REF_DOC='" + folio + "' AND STS_DOC=10 AND SAL_DOC=0 AND TOT_PAG=336.40").ToString();
            Assert.Equal(336.40m, Convert.ToDecimal(Valor("SELECT TOT_DOC FROM tblGralVentas WHERE REF_DOC='" + nota + "' AND SAL_DOC=0")));
            Assert.Equal(336.40m, Convert.ToDecimal(Valor("SELECT SUM(CAN_ART * PCIO_VEN + IMP1_REG + IMP2_REG) FROM tblRenVentas WHERE REF_DOC='" + nota + "'")));
            Assert.Equal(336.40m, Convert.ToDecimal(Valor("SELECT SUM(IMP_DOC) FROM tblRenCargosAbonos WHERE FOL_REF='" + nota + "'")));
            Assert.Equal(336.40m, Convert.ToDecimal(Valor("SELECT IMP_DOC FROM tblEncCargosAbonos WHERE FOL_DOC='" + nota + "' AND CON_GRL='CCLI'")));
            // Cash movements of the layaway and the note add up to 100 + 32 + 204.40.
            Assert.Equal(336.40m, Convert.ToDecimal(Valor("SELECT SUM(IMP_MBA) FROM tblAuxCaja WHERE FOL_DOC='" + folio + "' OR REF_DOC='" + nota + "'")));
            Assert.Equal(antes - 3, Convert.ToDecimal(Valor("SELECT EXI_ALM FROM tblExiPorAlmacen WHERE COD1_ART='A1' AND COD_ALM='01'")));
            // Completion takes the pieces out of AP and out of warehouse 01.
            Assert.Equal(apartados, Convert.ToDecimal(Valor("SELECT EXI_ALM FROM tblExiPorAlmacen WHERE COD1_ART='A1' AND COD_ALM='AP'")));
        }

        [Fact]
        public void ALayawayWhoseFolioIsTakenIsSavedUnderTheNextOne()
        {
            // C2's 10% discount makes A1 104.40, and the 33.00 down payment marks this layaway in
            // the query below.
            frmApartados f = Pantalla("C2");
            Agrega(f, "A1", "1");
            // Generates the APAR folio that is due next, then stores a C1 layaway under it so that
            // folio is taken before F10.
            string tomado = new PS_Folios.clsFolios().GeneraFolio(false, "APAR", db.Conexion, 1, false);
            Comun.Ejecutar(db.Conexion, new[] { "INSERT INTO tblApartadosEnc (REF_DOC, COD_CLI) VALUES ('" + tomado + "', 'C1')" });
            Graba(f, "33");
            f.Close();
            // Exactly one C2 layaway with 33 paid exists, and it is under some other folio.
            Assert.Equal("1", Valor("SELECT COUNT(*) FROM tblApartadosEnc WHERE COD_CLI='C2' AND TOT_PAG=33 AND REF_DOC<>'" + tomado + "'"));
        }

        [Fact]
        public void PaidLayawayCancelledToAnAdvance()
        {
            frmApartados f = Pantalla();
            Agrega(f, "A1", "1");
            string folio = Graba(f, "50");
            Abre(f, folio);
            // Password, choose the advance, confirm, acknowledge.
            Responde(Clave, d => ((Button)Control(d, "btnAnticipo")).PerformClick(), Si, Ok);
            Llama(f, "btnCancelar_Click", f, EventArgs.Empty);
            f.Close();

            // The layaway's status becomes 4 after cancelling.
            Assert.Equal(4, Convert.ToInt32(Valor("SELECT STS_DOC FROM tblApartadosEnc WHERE REF_DOC='" + folio + "'")));
            // The 50.00 deposit itself is marked with status 2.
            Assert.Equal(2, Convert.ToInt32(Valor("SELECT e.COD_STS FROM tblEncCargosAbonos e JOIN tblRenCargosAbonos r ON r.FOL_DOC=e.FOL_DOC WHERE r.FOL_REF='" + folio + "'")));
            // The newest ANTI movement for C1 is an advance of 50.00 with status 3.
            Assert.Equal(50m, Convert.ToDecimal(Valor("SELECT IMP_DOC FROM tblEncCargosAbonos WHERE COD_CON='ANTI' AND COD_STS=3 AND COD_CLI='C1' ORDER BY NUM_MOV DESC LIMIT 1")));
            // The advance leaves C1 with a balance of −50.00.
            Assert.Equal(-50m, Convert.ToDecimal(Valor("SELECT SAL_CLI FROM tblCatClientes WHERE COD_CLI='C1'")));
        }

        [Fact]
        public void PaidLayawayCancelledToAnotherLayaway()
        {
            frmApartados f = Pantalla();
            Agrega(f, "A1", "1");
            // destino: 116.00 with 20.00 paid, leaving 96.00.
            string destino = Graba(f, "20");
            Agrega(f, "A1", "1");
            string origen = Graba(f, "50");
            Abre(f, origen);
            // Password, choose transfer, take the chooser's current row with Elige (the other open
            // layaway), confirm, then acknowledge twice.
            Responde(Clave, d => ((Button)Control(d, "btnTraspaso")).PerformClick(), d => Llama(d, "Elige"), Si, Ok, Ok);
            Llama(f, "btnCancelar_Click", f, EventArgs.Empty);
            f.Close();

            Assert.Equal(4, Convert.ToInt32(Valor("SELECT STS_DOC FROM tblApartadosEnc WHERE REF_DOC='" + origen + "'")));
            // 20 + 50 transferred = 70 paid, leaving 116.00 − 70.00 = 46.00.
            Assert.Equal(70m, Convert.ToDecimal(Valor("SELECT TOT_PAG FROM tblApartadosEnc WHERE REF_DOC='" + destino + "' AND SAL_DOC=46")));
            // The cancelled layaway keeps its deposit, cancelled; the other one got a deposit of its own.
            Assert.Equal(2, Convert.ToInt32(Valor("SELECT e.COD_STS FROM tblEncCargosAbonos e JOIN tblRenCargosAbonos r ON r.FOL_DOC=e.FOL_DOC WHERE r.FOL_REF='" + origen + "'")));
            Assert.Equal(70m, Convert.ToDecimal(Valor("SELECT SUM(IMP_DOC) FROM tblRenCargosAbonos WHERE FOL_REF='" + destino + "'")));
        }

        [Fact]
        public void LayawayTicketHoldsFolioArticlesAndTotals()
        {
            frmApartados f = Pantalla();
            // 3 × 116.00 = 348.00; after the 100.00 passed below, the balance is 248.00.
            Agrega(f, "A1", "3");
            string ticket = Path.Combine(Apartado.sRutaApp, "TICKET.prn");
            // Deleted first, so the lines read below come only from this print.
            File.Delete(ticket);
            // Substring(1) removes the currency sign, so "100.00" is passed as the amount paid.
            new clsImprime().TicketApartadoR(Apartado.sRutaApp, "AP-77", "PEDRO", "ANA", Campo<DataGridView>(f, "dgvArticulos"), Campo<TextBox>(f, "txtTotal").Text, "$100.00".Substring(1), "ABIERTO");
            f.Close();
            string[] lineas = File.ReadAllLines(ticket);
            Assert.Contains("Folio: AP-77     ABIERTO", lineas);
            Assert.Contains("3.00      A1 PZA              348.00", lineas);
            Assert.Contains("TOTAL    :                        348.00", lineas);
            Assert.Contains("SALDO    :                        248.00", lineas);
        }

        [Fact]
        public void RowsAddedUnitChangedAndDeletedKeepTheTotals()
        {
            frmApartados f = Pantalla();
            Agrega(f, "A1", "2");
            // A3 has ART_CAD set and is refused with one dialog; this Ok answers it.
            Responde(Ok);
            Agrega(f, "A3", "1");
            Agrega(f, "A1", "1");
            // 232.00 + 116.00 = 348.00; the tax is 16% of 300.00, which is 48.00.
            Assert.Equal("348.00", Campo<TextBox>(f, "txtTotal").Text);
            Assert.Equal("48.00", Campo<TextBox>(f, "txtImp").Text);
            // The first row's unit (double-click on c4) becomes CAJA: 2 x 638.00 + 116.00.
            Responde(d => { DataGridView u = (DataGridView)Control(d, "dgvUnidades"); u.CurrentCell = u.Rows[1].Cells[0]; Llama(d, "Elige"); });
            // Column index 3 is c4 and row 0 is the first article; the queued answer picks the
            // second unit listed, which is CAJA.
            Llama(f, "dgvArticulos_CellDoubleClick", f, new DataGridViewCellEventArgs(3, 0));
            Assert.Equal("1,392.00", Campo<TextBox>(f, "txtTotal").Text);
            // 2 × 550.00 + 100.00 = 1,200.00 before tax.
            Assert.Equal("1,200.00", Campo<TextBox>(f, "txtSubT").Text);
            // The next-to-last row goes; an article refused after that leaves the last row in place.
            DataGridView g = Campo<DataGridView>(f, "dgvArticulos");
            g.CurrentCell = g.Rows[0].Cells[0];
            // Deleting a row asks for the password.
            Responde(Clave);
            Llama(f, "btnBorrar_Click", f, EventArgs.Empty);
            Assert.Equal("116.00", Campo<TextBox>(f, "txtTotal").Text);
            Assert.Equal("100.00", Campo<TextBox>(f, "txtSubT").Text);
            Assert.Equal("16.00", Campo<TextBox>(f, "txtImp").Text);
            // A2 × 5 exceeds its stock of 1 and is refused.
            Responde(Ok);
            Agrega(f, "A2", "5");
            // An empty queue shows that every expected dialog appeared and was answered.
            Assert.Empty(respuestas);
            Assert.Equal("A1", g.Rows[0].Cells["c6"].Value);
            Assert.Equal("116.00", Campo<TextBox>(f, "txtTotal").Text);
            f.Close();
        }

        [Fact]
        public void RefusesReservedExpiredAndShortArticles()
        {
            frmApartados f = Pantalla();
            // One refusal each: VTADIA, which is reserved, A3, which has an expiry date, and A2,
            // which is short.
            Responde(Ok, Ok, Ok);
            Agrega(f, "VTADIA", "1");
            Agrega(f, "A3", "1");
            Agrega(f, "A2", "5");
            Assert.Empty(respuestas);
            // Only the blank row the cleared slip starts with.
            DataGridView g = Campo<DataGridView>(f, "dgvArticulos");
            Assert.Single(g.Rows);
            Assert.Equal("", g.Rows[0].Cells[0].Value);
            f.Close();
        }
    }
}
