using System;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace PS_ArchivosTexto
{
    public static class ArchivosTexto
    {
        //Declaraciones API
        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern int WritePrivateProfileString(string section, string key, string val, string filePath);
        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, System.Text.StringBuilder retVal, int size, string filePath);
        [System.Runtime.InteropServices.DllImport("user32")]
        public static extern int WinHelp(int hwnd, string lpHelpFile, int wCommand, int dwData);

        #region "Rutinas Archivos INI"
        /// <summary>
        /// Permite leer un campo específico de un archivo INI
        /// </summary>
        /// <param name="encabezado">Nombre del encabezado</param>
        /// <param name="campo">Nombre del campo</param>
        /// <param name="Path">Camino^Nombre.INI del archivo.</param>
        /// <returns>Valor del campo especificado.</returns>
        public static string LeerArchivoINI(string encabezado, string campo, string Path)
        {
            // This initial value is replaced right away; the buffer is sized by EnsureCapacity
            // instead.
            string SS = "                                                                                                                                                                                                                                                                ";
            int I = 0;
            string Archivo = "";
            string ValorSalida = "";

            //tomar el directorio de la estación
            SS = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System);
            
            StringBuilder temp = new StringBuilder(SS);
            temp.EnsureCapacity(255);
            Archivo = Path;

            // The return value is the number of characters copied. A missing key gives the default
            // "(error)", and values longer than the 255-character buffer are cut.
            I = GetPrivateProfileString(encabezado, campo, "(error)", temp, 255, Archivo);
            SS = temp.ToString();
            // The string is cut to that count so any leftover buffer text past the value is
            // dropped.
            ValorSalida = SS.Substring(0, I);
            return ValorSalida;
        }

        /// <summary>
        /// Permite escribir un campo específico en un archivo INI. Si el archivo no existe, lo crea con los datos entregados
        /// </summary>
        /// <param name="encabezado">Nombre del encabezado</param>
        /// <param name="campo">Nombre del campo</param>
        /// <param name="valor">Valor del campo volviendo a escribirlo. Ej.: 'Hola' lo vuelve a escribir con comillas simples</param>
        /// <param name="Path">Camino^Nombre.INI del archivo.</param>
        public static void EscribirArchivoINI(string encabezado, string campo, string valor, string Path)
        {
            string Archivo = "";

            Archivo = Path;
            // The return value is ignored, so a failed write goes unnoticed.
            WritePrivateProfileString(encabezado, campo, valor, Archivo);
        }
        #endregion
    }
}
