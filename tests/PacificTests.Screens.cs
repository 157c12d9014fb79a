using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Dortavex;
using Pacific;
using PS_PermisosNET;
using Xunit;
using static Tests.Comun;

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
            string bin = Prepara("screens_tests", "enterprise_test_screens");
            string hoy = DateTime.Today.ToString("yyyy-MM-dd");
            Comun.Ejecutar(Comun.Conexion("enterprise_test_screens"), "INSERT INTO tblRutas (COD_RUTA, DES_RUTA) VALUES ('R1', 'NORTE'), ('R2', 'SUR'), ('R3', 'SURESTE')",
                "INSERT INTO tblEstatusLiq (COD_STS, DES_STS) VALUES (0, 'CARGADA')",
                "INSERT INTO tblLiquidaciones (FOL_LIQ, FEC_LIQ, RUTA, COD_VEN, COD_VEH, IMPORTE, EN_RUTA) VALUES " +
                "('L1', DATE_SUB('" + hoy + "', INTERVAL 10 DAY), 'R1', 'V1', 'C1', 100, 0), " +
                "('L2', DATE_SUB('" + hoy + "', INTERVAL 3 DAY), 'R2', 'V1', 'C1', 200, 0), " +
                "('L3', '" + hoy + "', 'R1', 'V1', 'C1', 300, 0)",
                "INSERT INTO tblGralAlmacen (REF_MOV, FEC_MOV, COD_CON, CON_CEP) VALUES ('SA1', DATE_SUB('" + hoy + "', INTERVAL 10 DAY), 'SALM', 'SALM'), " +
                "('SA2', DATE_SUB('" + hoy + "', INTERVAL 3 DAY), 'SALM', 'SALM'), ('NV1', DATE_SUB('" + hoy + "', INTERVAL 3 DAY), 'NVEN', 'NVEN')");
            screensPath = bin;
            return bin;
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
                Llama(rutas, "form_KeyDown", rutas.form, new KeyEventArgs(Keys.Alt | Keys.F));
                filas = rutas.dataGrid.Rows.Count;
                rutas.dataGrid.CurrentCell = rutas.dataGrid[1, 1];
                Llama(rutas, "dataGrid_KeyPress", rutas.dataGrid, new KeyPressEventArgs('\r'));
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
                Llama(liquidaciones, "dataGrid_DoubleClick", liquidaciones.dataGrid, EventArgs.Empty);
            });
            liquidaciones.Show();
            Assert.Equal("L2 ", folios);
            Assert.Equal("L2", liquidaciones.PrincipalField);

            // Warehouse movements: sale-note exits are left out.
            SearchDocumentoAlmacen almacen = new SearchDocumentoAlmacen(Pantallas(), 1, "");
            string movimientos = "";
            AlMostrar(almacen.form, delegate
            {
                almacen.FechaIni.Value = DateTime.Today.AddDays(-5);
                almacen.FechaFin.Value = DateTime.Today.AddDays(-1);
                foreach (DataGridViewRow fila in almacen.dataGrid.Rows)
                    movimientos += fila.Cells[0].Value + " ";
                almacen.form.Close();
            });
            almacen.Show();
            Assert.Equal("SA2 ", movimientos);
        }

        /// <summary>Runs xdotool on the display of the tests; true when it succeeds (a search finds a window).</summary>
        static bool Xdo(string argumentos)
        {
            Process p = Process.Start(new ProcessStartInfo("xdotool", argumentos) { UseShellExecute = false, RedirectStandardOutput = true });
            p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return p.ExitCode == 0;
        }

        /// <summary>True once a window whose title matches `titulo` is on screen (within 15 s), or, with `hay` false, while none is.</summary>
        static bool Ventana(string titulo, bool hay = true)
        {
            for (int i = 0; i < 30 && Xdo("search --onlyvisible --name " + titulo) != hay; i++)
                System.Threading.Thread.Sleep(500);
            return Xdo("search --onlyvisible --name " + titulo) == hay;
        }

        /// <summary>Types a password into the login dialog on screen, over what its box held, and presses Enter.</summary>
        static void Contrasena(string clave)
        {
            Assert.True(Ventana("^Usuario$"));
            Xdo("search --onlyvisible --name ^Usuario$ mousemove --window %1 150 60 click 1 key End " + string.Concat(Enumerable.Repeat("BackSpace ", 12)) + "type " + clave);
            Xdo("key Return");
            System.Threading.Thread.Sleep(2000);
        }

        /// <summary>
        /// SisLogin reads Delfin.mdb beside the program (Application.StartupPath), so VentaEnRuta.exe runs from the
        /// folder db/setup.sh made, and the password is typed into its windows (xdotool) as a user would: menu access
        /// (mode 0) before a catalog opens, authorization (mode 1) before the rights editor opens.
        /// </summary>
        [Fact]
        public void LoginOfTheProgramRefusesAWrongPasswordAndOpensTheOptionWithTheRightOne()
        {
            string bin = Pantallas();
            foreach (string archivo in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                if (new[] { ".dll", ".exe", ".config", ".so" }.Contains(Path.GetExtension(archivo)))
                    File.Copy(archivo, Path.Combine(bin, Path.GetFileName(archivo)), true);
            // Each mode from a fresh start: without a window manager the main window takes no keys once a dialog closed.
            Func<string, Process> abre = delegate(string menu)
            {
                ProcessStartInfo inicio = new ProcessStartInfo("mono", "VentaEnRuta.exe 1 SUPERVISOR") { WorkingDirectory = bin, UseShellExecute = false };
                inicio.EnvironmentVariables["MONO_IOMAP"] = "all";
                Process programa = Process.Start(inicio);
                Assert.True(Ventana("^Sistema.Venta"));
                Xdo("search --onlyvisible --name ^Sistema.Venta mousemove --window %1 400 300 click 1 key " + menu + " Return");
                return programa;
            };
            Process acceso = abre("alt+c");
            try
            {
                Contrasena("equivocada");
                Assert.True(Ventana("squedas$", false));
                Contrasena("admin");
                Assert.True(Ventana("squedas$"));
                Assert.True(Ventana("^Usuario$", false));
            }
            finally
            {
                acceso.Kill();
            }
            Process autorizacion = abre("alt+s");
            try
            {
                Contrasena("cajero");
                Assert.True(Ventana("^Accesos$", false));
                Contrasena("admin");
                Assert.True(Ventana("^Accesos$"));
            }
            finally
            {
                autorizacion.Kill();
            }
        }

        [Fact]
        public void RightsSavedInMenusAreReadBack()
        {
            string bin = Pantallas();
            // An option under the first menu, and a template option the user's tree lacks.
            Comun.Ejecutar(Comun.Conexion("enterprise_test_screens"),
                "INSERT INTO tblMenusVentaRuta (COD_USUARIO, NUM_EMPRESA, COD_MENU, TIPO_MENU, NAME_MENU, CAPTION_MENU, ENABLE_MENU) VALUES ('SUPERVISOR', 1, 1, 1, 'mnuHijo', 'HIJO', 1)",
                "INSERT INTO tblPlantillaMenus (COD_PERFIL, MODULO_EDICION, NOMBRE_OPCION, ORDEN_MENU, DES_OPCION) VALUES (1, 1, 'mnuNueva', '99', 'NUEVA')");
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
                Llama(editor, "Menus_KeyDown", editor, new KeyEventArgs(Keys.F10));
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
