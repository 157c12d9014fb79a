/*
 * Drives the route-operation screens of VentaEnRuta through a whole run: loading a truck,
 * receiving it back, and paying off and closing its liquidation, then checks the database rows,
 * the stock and the printed ticket. Preparar installs the application folder and database once and
 * caches the folder in bin, so every test after the first reuses that same install and database.
 * Con shows each screen modally and runs the test's steps from its Shown handler, while a timer
 * clicks through message boxes and records their text. Sql reads results back as "|"-joined rows
 * for exact string asserts.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using VentaEnRuta;
using Xunit;
using static Tests.Comun;

namespace Tests
{
    /// <summary>
    /// 002: the route-operation screens of VentaEnRuta driven as a user would (fields set, their
    /// handlers called) on a database of their own (enterprise_test_controles), message boxes
    /// answered by a timer.
    /// </summary>
    public class ControlesTests
    {
        /// <summary>
        /// Passed to the setup script as the database name; Comun.Conexion also uses it as the
        /// login user.
        /// </summary>
        const string Db = "enterprise_test_controles";
        static readonly string Conexion = Comun.Conexion(Db);
        /// <summary>
        /// Null until Preparar has installed once; afterwards it holds the application folder that
        /// both tests share.
        /// </summary>
        static string bin;

        /// <summary>
        /// Preparar splits this on ";" plus newline into single statements. The price of 50 per
        /// piece gives the totals 500 for 10 pieces and 150 for 3. Currency 5, at rate 0.5, is the
        /// one the payment step picks.
        /// </summary>
        const string Datos = @"INSERT INTO tblUsuarios (COD_USU, NOM_USU, TIP_USU) VALUES ('ADMIN', 'ADMINISTRADOR', 'A');
INSERT INTO tblRutas (COD_RUTA, DES_RUTA) VALUES ('R01', 'NORTE');
INSERT INTO tblVendedores (COD_VEN, NOM_VEN, NUM_CAM, COD_RUTA) VALUES ('V01', 'JUAN PEREZ', 'C01', 'R01');
INSERT INTO tblCamiones (NUM_CAM, DES_CAM) VALUES ('C01', 'CAMION 1');
INSERT INTO tblCatAlmacenes (COD_ALM, DES_ALM) VALUES ('PRIN', 'PRINCIPAL'), ('RUTA', 'RUTA');
INSERT INTO tblEstatusLiq (COD_STS, DES_STS) VALUES (0, 'CARGADA'), (1, 'EN RUTA'), (2, 'RECIBIDA'), (3, 'LIQUIDADA');
INSERT INTO tblCatClientes (COD_CLI, NOM_CLI, POR_DES, COD_RUTA) VALUES ('C0001', 'ABARROTES LUPITA', 0, 'R01');
INSERT INTO tblImpuestos (COD_IMP, DES_IMP, POR_IMP, GRAVA_IMP, INTEGRA_IMP) VALUES (1, 'IVA', 16, 1, 0);
INSERT INTO tblCatArticulos (COD1_ART, DES1_ART, COD_MON, COD_IMP, EXI_ACT) VALUES ('ART001', 'REFRESCO 600ML', 1, 1, 100);
INSERT INTO tblUndCosPreArt (COD1_ART, COD_UND, EQV_UND, COS_PRO, PRE_UND) VALUES ('ART001', 'PZA', 1, 30, 50);
INSERT INTO tblExiPorAlmacen (COD1_ART, COD_ALM, EXI_ALM) VALUES ('ART001', 'PRIN', 100), ('ART001', 'RUTA', 0);
INSERT INTO tblCostos (REF_MOV, FEC_MOV, COD1_ART, CAN_ART, COS_UNI, EXI_ART, TIP_MOV, COD_ALM, COD_UND, EQV_UND) VALUES ('EA000001', '2024-03-01', 'ART001', 100, 30, 100, 'EALM', 'PRIN', 'PZA', 1);
INSERT INTO tblSucursales (COD_SUCU, DES_SUCU, ES_PRINCIPAL) VALUES ('01', 'MATRIZ', -1);
INSERT INTO tblCajas (COD_CAJ, DES_CAJ) VALUES (1, 'CAJA 1');
INSERT INTO tblTiposPago (COD_PAG, DES_PAG) VALUES (1, 'CONTADO');
INSERT INTO tblFormasPago (COD_FRP, DES_FRP, COD_PAG) VALUES (1, 'EFECTIVO', 1);
INSERT INTO tblMonedas (COD_MON, DES_MON, TIP_CAM) VALUES (2, 'DOLARES', 17.5), (3, 'EUROS', 19), (4, 'LIBRAS', 22), (5, 'YENES', 0.5);";

        /// <summary>
        /// One visit with one sale of 4 pieces at 58.00, so SaleAmount is 4 × 58 = 232.00. That
        /// amount turns up as VTAS_CONT once the file is received.
        /// </summary>
        const string Ruta = @"<?xml version=""1.0"" standalone=""yes""?>
<StructTransation>
  <LiquidationFolio><Folio>LIQ0000007</Folio></LiquidationFolio>
  <Visits><IdVisit>1</IdVisit><IdClient>C0001</IdClient><IdSeller>V01</IdSeller><VisitDate>2024-03-05</VisitDate><ArrivalHour>09:10:00</ArrivalHour><ExitHour>09:25:00</ExitHour><Report>01</Report><Note></Note><MovementNumber>1</MovementNumber></Visits>
  <Movements><IdMovement>VTA0001</IdMovement><IdVisit>1</IdVisit><MovementType>1</MovementType><SaleAmount>232.00</SaleAmount><PaymentForm>0</PaymentForm></Movements>
  <SaleRows><IdMovement>VTA0001</IdMovement><IdArticle>ART001</IdArticle><Amount>4</Amount><Unit>PZA</Unit><Price>58.00</Price></SaleRows>
</StructTransation>
";

        /// <summary>
        /// Deletes and rebuilds a temp folder with an XML inbox and a DELFIN.INI. It then runs
        /// db/setup.sh for that folder and Db, and inserts Datos. PATHXML points at the inbox,
        /// ALMRUTA names the route warehouse, and PUERTO sends the ticket to TICKET.prn, which the
        /// tests read back from the application folder.
        /// </summary>
        static string Preparar()
        {
            if (bin != null)
                return bin;
            string carpeta = Path.Combine(Path.GetTempPath(), "controles_tests");
            // A leftover folder from an earlier run would still hold processed route files and old
            // tickets that the asserts look for.
            if (Directory.Exists(carpeta))
                Directory.Delete(carpeta, true);
            Directory.CreateDirectory(Path.Combine(carpeta, "XML"));
            File.WriteAllText(Path.Combine(carpeta, "DELFIN.INI"), "[VTA EN RUTA]\nPATHXML=" + Path.Combine(carpeta, "XML") +
                "\nALMRUTA=RUTA\nSOBRANTE=SOBR\nENTCAMBIO=ECAM\nABVEND=ABVE\nUSUARIOVR=ADMIN\nFOLIOCAJA=0\nCODARTIC=1\nABCLIENTE=ABCL\n[FAST FOOD]\nMERCANCIA=PRIN\n" +
                "[VARIOS]\nEDICION=0\n[PUNTOS]\nACTIVO=0\n[TICKET]\nPUERTO=TICKET.prn\nAUTOCUTTER=0\nFORMATOCANT=0.00\nFORMATOPREC=0.00\n");
            Comun.Instalar(carpeta, Db);
            Comun.Ejecutar(Conexion, Datos.Split(new[] { ";\n" }, StringSplitOptions.RemoveEmptyEntries));
            // Assigned only after install and data load have both succeeded, so a failed setup
            // leaves bin null and the next call tries again.
            bin = carpeta;
            return bin;
        }

        /// <summary>
        /// Runs any statement and returns its rows, one per line, with fields joined by "|". A
        /// statement that returns no rows, such as an INSERT, gives "". A NULL field gives an empty
        /// field.
        /// </summary>
        static string Sql(string sql)
        {
            List<string> filas = new List<string>();
            using (OdbcConnection cnn = new OdbcConnection(Conexion))
            {
                cnn.Open();
                using (OdbcDataReader dr = new OdbcCommand(sql, cnn).ExecuteReader())
                    while (dr.Read())
                    {
                        string[] campos = new string[dr.FieldCount];
                        for (int i = 0; i < dr.FieldCount; i++)
                            campos[i] = Convert.ToString(dr[i], System.Globalization.CultureInfo.InvariantCulture);
                        filas.Add(string.Join("|", campos));
                    }
            }
            return string.Join("\n", filas);
        }

        /// <summary>Shows the form and runs `usuario` on it; each message box is answered with its first button (Yes/OK) and its text kept.</summary>
        static List<string> Con(Form form, Action usuario)
        {
            // Each entry is the text of one message box, in the order the boxes appeared.
            List<string> avisos = new List<string>();
            // A Windows Forms timer ticks on the UI thread, so it still fires while a message
            // box's modal loop is running inside the test's steps.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                // Only message boxes that show up in Application.OpenForms as forms whose type
                // name contains "MessageBox" are found. At most one is handled per tick.
                foreach (Form abierta in Application.OpenForms)
                    if (abierta != form && abierta.GetType().Name.Contains("MessageBox"))
                    {
                        Button boton = null;
                        StringBuilder texto = new StringBuilder();
                        // The text is every private string field of the box joined together, so
                        // the caption may be included; asserts therefore use Contains.
                        foreach (FieldInfo campo in abierta.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                            if (campo.FieldType == typeof(string))
                                texto.Append(campo.GetValue(abierta));
                        // The button with the lowest TabIndex counts as the first one, which is
                        // Yes or OK.
                        foreach (Control c in abierta.Controls)
                            if (c is Button && (boton == null || c.TabIndex < boton.TabIndex))
                                boton = (Button)c;
                        avisos.Add(texto.ToString());
                        boton.PerformClick();
                        return;
                    }
            };
            Exception error = null;
            // The steps run once the form is shown, so its controls exist and are visible. An
            // exception is caught so the form still closes and ShowDialog returns; it is then
            // rethrown, wrapped, to fail the test.
            form.Shown += delegate
            {
                timer.Start();
                try { usuario(); }
                catch (Exception e) { error = e; }
                timer.Stop();
                form.Close();
            };
            form.ShowDialog();
            if (error != null)
                throw new Exception("En la pantalla", error);
            return avisos;
        }

        /// <summary>
        /// Every item must be a Pacific.ItemData. With no match the selection stays as it was; with
        /// duplicate codes the last match wins.
        /// </summary>
        static void Elige(ComboBox lista, string codigo)
        {
            for (int i = 0; i < lista.Items.Count; i++)
                if (((Pacific.ItemData)lista.Items[i]).CodeItem == codigo)
                    lista.SelectedIndex = i;
        }

        [Fact]
        public void TruckIsLoadedSentOutReceivedPaidAndClosed()
        {
            string app = Preparar();
            const string folio = "LIQ0000007";

            // Loading: 10 pieces at 50 leave the main warehouse; the seller is charged 500.
            PantallaCarga carga = new PantallaCarga(app, 1, "ADMIN");
            List<string> avisosCarga = Con(carga, delegate
            {
                Controles.ControlCargaCamion c = carga.Control;
                c.Folio.Text = folio;
                Llama(c, "Folio_KeyPress", c.Folio, new KeyPressEventArgs('\r'));
                Elige(c.ListRutas, "R01");
                Elige(c.ListVehiculos, "C01");
                Elige(c.ListAlmacenes, "PRIN");
                // 10 pieces × 50 = 500.00 in the total below.
                c.dataGrid[c.Cant.Name, 0].Value = "10";
                c.dataGrid_CellLeave(c.dataGrid, new DataGridViewCellEventArgs(1, 0));
                Assert.Equal("500.00", c.Total.Text);
                Assert.True(c.ConfirmarSalida());
                // a departure is confirmed once
                Assert.False(c.ConfirmarSalida());
            });
            // Exactly one message box is recorded over both confirmations.
            Assert.Single(avisosCarga);
            Assert.Contains("ya salió a ruta", avisosCarga[0]);
            // EN_RUTA 1 marks the truck as on its route; the amount and the balance are both 500.
            Assert.Equal("1|500.0000|500.0000|R01|V01|C01|PRIN", Sql("SELECT EN_RUTA, IMPORTE, SALDO, RUTA, COD_VEN, COD_VEH, ALM_ENT FROM tblLiquidaciones WHERE FOL_LIQ='" + folio + "'"));
            // The main warehouse goes from 100 to 90; the route warehouse goes from 0 to 10.
            Assert.Equal("90.0000|10.0000", Sql("SELECT (SELECT EXI_ALM FROM tblExiPorAlmacen WHERE COD_ALM='PRIN'), (SELECT EXI_ALM FROM tblExiPorAlmacen WHERE COD_ALM='RUTA')"));

            // Reception: the route's XML (4 sold) is booked; 3 come back as surplus into the main warehouse.
            // The exit's next folio is already a movement's: the surplus leaves the route under the one after.
            Sql("INSERT INTO tblGralAlmacen (REF_MOV, COD_CON, FOL_GRL) VALUES ('" + Pacific.FunctionStatic.GeneraFolio(false, "SALM", app, 1, "") + "', 'SALM', 'OTRO')");
            // The route file is placed in the PATHXML inbox, named after the folio.
            File.WriteAllText(Path.Combine(app, "XML", folio + ".Xml"), Ruta);
            PantallaRecepcion recepcion = new PantallaRecepcion(app, 1, "ADMIN");
            List<string> avisosRecepcion = Con(recepcion, delegate
            {
                Controles.ControlRecepcionCarga c = recepcion.Control;
                c.Folio.Text = folio;
                Llama(c, "Folio_KeyPress", c.Folio, new KeyPressEventArgs('\r'));
                Elige(c.ListAlmacenes, "PRIN");
                // 3 surplus pieces × 50 = 150.00.
                c.dataGrid[c.Concepto.Name, 0].Value = "SOBRANTE";
                c.dataGrid[c.Cant.Name, 0].Value = "3";
                c.dataGrid_CellLeave(c.dataGrid, new DataGridViewCellEventArgs(1, 0));
                Assert.Equal("150.00", c.Total.Text);
                Assert.True(c.ConfirmarRecepcion());
            });
            Assert.Single(avisosRecepcion);
            // EN_RUTA 2 is received; the balance is 500 − 150 = 350; cash sales are the 232 from
            // the route file.
            Assert.Equal("2|350.0000|232.0000", Sql("SELECT EN_RUTA, SALDO, VTAS_CONT FROM tblLiquidaciones WHERE FOL_LIQ='" + folio + "'"));
            // 10 loaded and 3 returned, so the sold quantity is 10 − 3 = 7.
            Assert.Equal("ART001|PZA|10.0000|7.0000|3.0000", Sql("SELECT COD1_ART, COD_UND, CAN_REC, CAN_VTA, CAN_DEV FROM tblCargas WHERE FOL_LIQ='" + folio + "'"));
            // The main warehouse gets the 3 back (90 + 3 = 93). The route warehouse keeps 10 − 4
            // sold − 3 returned = 3.
            Assert.Equal("93.0000|3.0000", Sql("SELECT (SELECT EXI_ALM FROM tblExiPorAlmacen WHERE COD_ALM='PRIN'), (SELECT EXI_ALM FROM tblExiPorAlmacen WHERE COD_ALM='RUTA')"));
            // The received file is moved into "Archivos procesados" under the folio followed by an
            // underscore and a suffix.
            Assert.Single(Directory.GetFiles(Path.Combine(app, "XML", "Archivos procesados"), folio + "_*.Xml"));
            // The ticket is read as code page 850; line ends are CRLF in the expected text.
            string ticket = File.ReadAllText(Path.Combine(app, "TICKET.prn"), Encoding.GetEncoding(850));
            Assert.Contains("     CARGA RECIBIDA\r\n     Folio: " + folio, ticket);
            // The article's description is printed at 13 characters, so "REFRESCO 600ML" shows as
            // "REFRESCO 600M".
            Assert.Contains("Sobrante:\r\n    3.00 REFRESCO 600M" + new string(' ', 15) + "PZA\r\n", ticket);
            Assert.Contains("ENTRADA AL ALMACEN:\r\n       3 REFRESCO 600M    50.00     150.00\r\n", ticket);
            Assert.Contains("Importe Total Regresado:" + new string(' ', 10) + "150.00", ticket);

            // Payment: 300 pesos and 100 in the fifth currency (rate 0.5) close the 350 left.
            PantallaLiquidacion liquidacion = new PantallaLiquidacion(app, 1, "ADMIN");
            // 300 pesos + 100 × 0.5 = 50 makes the 350 owed.
            Con(liquidacion, delegate
            {
                liquidacion.Folio.Text = folio;
                Assert.True(liquidacion.Busca());
                DataGridView pagos = liquidacion.Pagos.GetFormasPago;
                pagos.CurrentCell = pagos[1, 0];
                pagos[1, 0].Value = "300";
                Llama(liquidacion.Pagos, "dataGrid_KeyPress", pagos, new KeyPressEventArgs('\r'));
                pagos.CurrentCell = pagos[1, 1];
                pagos[1, 1].Value = "100";
                ComboBox monedas = (ComboBox)typeof(Controles.ControlPagoLiquidacion).GetField("TiposMoneda", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(liquidacion.Pagos);
                // Index 4 is the fifth entry of the currency list. Picking it fills column 3 of
                // the row with that currency's rate.
                monedas.SelectedIndex = 4;
                Assert.Equal("0.5000", Convert.ToDecimal(pagos[3, 1].Value).ToString("0.0000"));
                Assert.Equal(350m, liquidacion.Pagos.GetTotal);
                Assert.True(liquidacion.CierraLiquidacion());
            });
            // EN_RUTA 3 is closed, with a zero balance and a closing date set.
            Assert.Equal("3|0.0000|1", Sql("SELECT EN_RUTA, SALDO, FEC_CIERRE IS NOT NULL FROM tblLiquidaciones WHERE FOL_LIQ='" + folio + "'"));
            // IMP_MBA holds the amount in the base currency (300, and 100 × 0.5 = 50). IMP_EXT
            // keeps the foreign amount.
            Assert.Equal("1|1|300.0000|0.0000\n1|5|50.0000|100.0000", Sql("SELECT COD_FRP, COD_MON, IMP_MBA, IMP_EXT FROM tblAuxCaja WHERE REF_DOC='" + folio + "' AND COD_CON='LIQU' ORDER BY COD_MON"));
            // the seller's ledger: charged the load, credited the surplus and the payment
            Assert.Equal("CLIQ|SRUT|01SRUTSR000000|500.0000\nALIQ|ABVE|01ABVEAV000000|150.0000\nALIQ|ABVE|01ABVEAV000001|350.0000", Sql("SELECT CON_GRL, COD_CON, FOL_CON, IMPORTE FROM tblMovVendedor WHERE FOL_LIQ='" + folio + "' AND COD_VEN='V01' ORDER BY CON_GRL DESC, IMPORTE"));
        }

        [Fact]
        public void ReturnNeedsCustomerAndSaleNoteAndATruckWithoutRouteFileIsReceived()
        {
            string app = Preparar();
            const string folio = "LIQ0000008";
            // This liquidation is inserted as already on its route, with all 10 pieces sold, so
            // the loading screen is never used for it.
            Sql("INSERT INTO tblLiquidaciones (FOL_LIQ, FEC_LIQ, RUTA, COD_VEN, COD_VEH, ALM_ENT, IMPORTE, SALDO, EN_RUTA) VALUES ('" + folio + "', '2024-03-05', 'R01', 'V01', 'C02', 'PRIN', 500, 500, 1)");
            Sql("INSERT INTO tblCargas (FOL_LIQ, COD1_ART, COD_UND, COD_CTE, CAN_REC, CAN_VTA) VALUES ('" + folio + "', 'ART001', 'PZA', '', 10, 10)");
            // no route file was ever processed here, only one of a longer folio that starts with this one
            if (Directory.Exists(Path.Combine(app, "XML", "Archivos procesados")))
                Directory.Delete(Path.Combine(app, "XML", "Archivos procesados"), true);
            Directory.CreateDirectory(Path.Combine(app, "XML", "Archivos procesados"));
            File.WriteAllText(Path.Combine(app, "XML", "Archivos procesados", folio + "1_05-03-2024 101010.Xml"), Ruta);
            PantallaRecepcion recepcion = new PantallaRecepcion(app, 1, "ADMIN");
            List<string> avisos = Con(recepcion, delegate
            {
                Controles.ControlRecepcionCarga c = recepcion.Control;
                c.Folio.Text = folio;
                Llama(c, "Folio_KeyPress", c.Folio, new KeyPressEventArgs('\r'));
                // 3 × 50 = 150, the amount the reception then takes off the balance.
                c.dataGrid[c.Cant.Name, 0].Value = "3";
                c.dataGrid_CellLeave(c.dataGrid, new DataGridViewCellEventArgs(1, 0));
                // the grid commits the concept picked: a return without customer and sale note is cleared
                c.dataGrid[c.Concepto.Name, 0].Value = "DEVOLUCION";
                Assert.Equal("", c.dataGrid[c.Concepto.Name, 0].Value);
                // and the row, with no concept, cannot be received
                Assert.False(c.ConfirmarRecepcion());
                c.dataGrid[c.Cliente.Name, 0].Value = "C0001";
                c.dataGrid[c.NotaVenta.Name, 0].Value = "NV0001";
                c.dataGrid[c.Concepto.Name, 0].Value = "DEVOLUCION";
                Assert.Equal("DEVOLUCION", c.dataGrid[c.Concepto.Name, 0].Value);
                Assert.True(c.ConfirmarRecepcion());
            });
            // Matched in order, each one by containment. The first ConfirmarRecepcion shows the
            // two prompts and then the missing-concept notice, and fails. The second shows the two
            // prompts and succeeds.
            string[] esperados = { "Debe asignar Cliente y Nota de Venta", "No se han descargado", "Deseas recibir", "debe seleccionar un Concepto", "No se han descargado", "Deseas recibir" };
            Assert.Equal(esperados.Length, avisos.Count);
            for (int i = 0; i < esperados.Length; i++)
                Assert.Contains(esperados[i], avisos[i]);
            // received with no movements: the returned 150 leaves the balance and is credited to the seller
            Assert.Equal("3|350.0000", Sql("SELECT EN_RUTA, SALDO FROM tblLiquidaciones WHERE FOL_LIQ='" + folio + "'"));
            // The seller is credited 150, the value of the returned pieces.
            Assert.Equal("150.0000", Sql("SELECT IMPORTE FROM tblMovVendedor WHERE FOL_LIQ='" + folio + "' AND CON_GRL='ALIQ'"));
            string ticket = File.ReadAllText(Path.Combine(app, "TICKET.prn"), Encoding.GetEncoding(850));
            Assert.Contains("     CARGA RECIBIDA\r\n     Folio: " + folio, ticket);
        }
    }
}
