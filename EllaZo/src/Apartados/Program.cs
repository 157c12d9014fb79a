using System;
using System.Windows.Forms;
using Dortavex;
using Pacific;

namespace EllaZo
{
    /// <summary>
    /// The part the point of sale plays: it fixes the layaway screen's context and opens it.
    /// Usage: Apartados.exe &lt;customer&gt; [&lt;seller&gt;]. The rest comes from DELFIN.INI beside
    /// the program, section [APARTADOS]: EMPRESA (company number in Delfin.mdb, whose CONEXION and
    /// MOTORDEDATOS give the database), CAJA, TURNO, VENDEDOR, USUARIO, ALMACEN.
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Uso: Apartados.exe <cliente> [<vendedor>]");
                return 2;
            }
            string ruta = Application.StartupPath;
            short empresa = Convert.ToInt16(Leer("EMPRESA", "1"));
            DataBase db = new DataBase(ruta, empresa, "");
            Apartado.sCadenaConexion = db.ConnectionString;
            Apartado.bytManejadorBD = db.ProviderNumber;
            Apartado.iNumeroEmpresaActiva = empresa;
            Apartado.sRutaApp = ruta;
            PS_Folios.clsFolios.sRutaApp = ruta;
            Apartado.iNumCaja = Convert.ToInt32(Leer("CAJA", "1"));
            Apartado.iCajaTurno = Convert.ToInt32(Leer("TURNO", "1"));
            Apartado.sCodVendedor = args.Length > 1 ? args[1] : Leer("VENDEDOR", "");
            Apartado.sCodUsuario = Leer("USUARIO", "");
            Apartado.sAlmacenMercancia = Leer("ALMACEN", "");
            Apartado.sCodCliente = args[0];
            Apartado.sVersionExe = typeof(Program).Assembly.GetName().Version.ToString();
            Application.EnableVisualStyles();
            Application.Run(new frmApartados());
            return 0;
        }

        static string Leer(string clave, string omision)
        {
            string valor = FunctionStatic.ReadIni("APARTADOS", clave, Application.StartupPath);
            return valor == "(error)" ? omision : valor;
        }
    }
}
