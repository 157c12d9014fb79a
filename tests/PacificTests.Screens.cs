using System;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Dortavex;
using Pacific;
using PS_PermisosNET;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The screens of "Sistema Venta en Ruta y Liquidaciones" (003) on a database of their own,
    /// enterprise_test_screens, made by db/setup.sh for the folder the dialogs read Delfin.mdb from.
    /// Each dialog is shown for real; the test acts on it once it is on screen, as a user would.
    /// </summary>
    public partial class PacificTests
    {
        static string screensPath;

        /// <summary>A folder with Delfin.mdb on enterprise_test_screens, the appPath the dialogs are given.</summary>
        static string Pantallas()
        {
            if (screensPath != null)
                return screensPath;
            string raiz = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(raiz, "db", "setup.sh")))
                raiz = Path.GetDirectoryName(raiz.TrimEnd('/'));
            string bin = Path.Combine(Path.GetTempPath(), "screens_tests");
            Process p = Process.Start(new ProcessStartInfo("bash", "\"" + Path.Combine(raiz, "db", "setup.sh") + "\" \"" + bin + "\" enterprise_test_screens") { UseShellExecute = false });
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
            Directory.CreateDirectory(Path.Combine(bin, "TEMP"));
            string hoy = DateTime.Today.ToString("yyyy-MM-dd");
            Sql("INSERT INTO tblRutas (COD_RUTA, DES_RUTA) VALUES ('R1', 'NORTE'), ('R2', 'SUR'), ('R3', 'SURESTE')",
                "INSERT INTO tblEstatusLiq (COD_STS, DES_STS) VALUES (0, 'CARGADA')",
                "INSERT INTO tblLiquidaciones (FOL_LIQ, FEC_LIQ, RUTA, COD_VEN, COD_VEH, IMPORTE, EN_RUTA) VALUES " +
                "('L1', DATE_SUB('" + hoy + "', INTERVAL 10 DAY), 'R1', 'V1', 'C1', 100, 0), " +
                "('L2', DATE_SUB('" + hoy + "', INTERVAL 3 DAY), 'R2', 'V1', 'C1', 200, 0), " +
                "('L3', '" + hoy + "', 'R1', 'V1', 'C1', 300, 0)");
            screensPath = bin;
            return bin;
        }

        static readonly string ConexionPantallas = "Driver={MariaDB Unicode};Server=127.0.0.1;Database=enterprise_test_screens;Uid=enterprise_test_screens;Pwd=" +
            (Environment.GetEnvironmentVariable("DB_PASSWORD") ?? "enterprise") + ";";

        static void Sql(params string[] sentencias)
        {
            using (OdbcConnection cnn = new OdbcConnection(ConexionPantallas))
            {
                cnn.Open();
                foreach (string sql in sentencias)
                    using (OdbcCommand cmd = new OdbcCommand(sql, cnn))
                        cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Calls a handler of the dialog, as the key or click it answers would.</summary>
        static void Evento(object dialogo, string manejador, object sender, EventArgs e)
        {
            MethodInfo m = dialogo.GetType().GetMethod(manejador, BindingFlags.Instance | BindingFlags.NonPublic);
            for (Type t = dialogo.GetType(); m == null; t = t.BaseType)
                m = t.BaseType.GetMethod(manejador, BindingFlags.Instance | BindingFlags.NonPublic);
            m.Invoke(dialogo, new object[] { sender, e });
        }

        /// <summary>Runs `usuario` once the form is on screen.</summary>
        static void AlMostrar(Form form, Action usuario)
        {
            form.Shown += delegate { usuario(); };
        }

        [Fact]
        public void LookUpFiltersAndHandsBackThePickedCode()
        {
            SearchRutas rutas = new SearchRutas(Pantallas(), 1, "");
            int filas = 0;
            AlMostrar(rutas.form, delegate
            {
                rutas.FunctionSearch.Text = "SUR";
                rutas.dataGrid.CurrentCell = rutas.dataGrid[1, 0];
                Evento(rutas, "form_KeyDown", rutas.form, new KeyEventArgs(Keys.Alt | Keys.F));
                filas = rutas.dataGrid.Rows.Count;
                rutas.dataGrid.CurrentCell = rutas.dataGrid[1, 1];
                Evento(rutas, "dataGrid_KeyPress", rutas.dataGrid, new KeyPressEventArgs('\r'));
            });
            rutas.Show();
            Assert.Equal(2, filas);
            Assert.Equal("R3", rutas.PrincipalField);
        }

        [Fact]
        public void DocumentSearchKeepsOnlyTheDocumentsInsideTheDates()
        {
            SearchDocumentoLiquidaciones liquidaciones = new SearchDocumentoLiquidaciones(Pantallas(), 1, "");
            string folios = "";
            AlMostrar(liquidaciones.form, delegate
            {
                liquidaciones.FechaIni.Value = DateTime.Today.AddDays(-5);
                liquidaciones.FechaFin.Value = DateTime.Today.AddDays(-1);
                foreach (DataGridViewRow fila in liquidaciones.dataGrid.Rows)
                    folios += fila.Cells[1].Value + " ";
                liquidaciones.dataGrid.CurrentCell = liquidaciones.dataGrid[0, 0];
                Evento(liquidaciones, "dataGrid_DoubleClick", liquidaciones.dataGrid, EventArgs.Empty);
            });
            liquidaciones.Show();
            Assert.Equal("L2 ", folios);
            Assert.Equal("L2", liquidaciones.PrincipalField);
        }

        /// <summary>
        /// SisLogin reads Delfin.mdb from Application.StartupPath, which under the test host is the
        /// SDK's folder, so its check is made here through the Permisos it calls.
        /// </summary>
        [Fact]
        public void PasswordOfAnOptionHeldIsAcceptedAndAWrongOneRefused()
        {
            Pantallas();
            Permisos permisos = new Permisos();
            Assert.False(permisos.AccesoPassword(ConexionPantallas, false, Permisos.PSProyectos.VentaEnRuta, "mnuCamiones", "equivocada", true));
            Assert.Equal("", permisos.CodigoDelUsuario());
            Assert.True(permisos.AccesoPassword(ConexionPantallas, false, Permisos.PSProyectos.VentaEnRuta, "mnuCamiones", "admin", true));
            Assert.Equal("SUPERVISOR", permisos.CodigoDelUsuario());
            Assert.False(permisos.AutorizacionPassword(ConexionPantallas, false, Permisos.OpcionesDeAutorizacion.ModificarAccesos, "cajero", true));
        }

        [Fact]
        public void RightsSavedInMenusAreReadBack()
        {
            string bin = Pantallas();
            Menus editor = new Menus(bin, 1, "", "", "SUPERVISOR", "tblMenusVentaRuta", (short)Permisos.PSProyectos.VentaEnRuta, "");
            TreeView arbol = (TreeView)editor.Controls["Menues"];
            ComboBox usuarios = (ComboBox)editor.Controls["Usuarios"];
            string avisado = "";
            bool leido = true;
            editor.checkMenu += (s, nombre, habilitado, ocultar, usuario) => { if (!habilitado) avisado += nombre; };
            AlMostrar(editor, delegate
            {
                usuarios.SelectedIndex = 0;
                arbol.Nodes["mnuRutas"].Checked = false;
                Evento(editor, "Menus_KeyDown", editor, new KeyEventArgs(Keys.F10));
                usuarios.SelectedIndex = 1;
                usuarios.SelectedIndex = 0;
                leido = arbol.Nodes["mnuRutas"].Checked || !arbol.Nodes["mnuCamiones"].Checked;
                editor.Close();
            });
            editor.ShowDialog();
            Assert.Equal("mnuRutas", avisado);
            Assert.False(leido);
        }
    }
}
