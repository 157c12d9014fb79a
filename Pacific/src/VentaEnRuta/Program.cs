using System;
using System.IO;
using System.Windows.Forms;

namespace VentaEnRuta
{
    static class Program
    {
        /// <summary>
        /// VentaEnRuta.exe [company number] [user]. Without arguments they come from DELFIN.INI,
        /// [VTA EN RUTA] EMPRESA and USUARIOVR.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            string appPath = Application.StartupPath;
            // The reports export their pages to TEMP before assembling them.
            Directory.CreateDirectory(Path.Combine(appPath, "TEMP"));
            string empresa = args.Length > 0 ? args[0] : FunctionStatic.ReadIni("VTA EN RUTA", "EMPRESA", appPath);
            string usuario = args.Length > 1 ? args[1] : FunctionStatic.ReadIni("VTA EN RUTA", "USUARIOVR", appPath);
            Application.EnableVisualStyles();
            Application.Run(new MainForm(appPath, Convert.ToInt16(empresa), usuario));
        }
    }
}
