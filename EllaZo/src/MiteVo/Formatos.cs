/*
 * Static helpers that format dates and times as SQL literals according to a driver code (2 Access,
 * 3 SQL Server, 4 ODBC), plus a few small character and string utilities.
 */
using System;
using System.Data;
using System.Text;

namespace MiteVo
{
    class Formatos
    {
        #region "Funciones para generar fechas y horas"

        /// <summary>
        /// Access gets #yyyy/MM/dd#, ODBC gets 'yyyy-MM-dd', and SQL Server or any other code gets
        /// 'yyyyMMdd'. The "0#" format pads the month and day to two digits, so month 3 becomes 03,
        /// while the year keeps all its digits.
        /// </summary>
        public static string GenerarFecha(DateTime dtFecha, byte bytManejador)
        {
            string sFecha = "";
            switch (bytManejador)
            {
                case 2:  //ACCESS
                    sFecha = "#" + dtFecha.Year.ToString("0#") + "/" + dtFecha.Month.ToString("0#") + "/" + dtFecha.Day.ToString("0#") + "#";
                    break;
                case 3: //SQL SERVER
                    sFecha = "'" + dtFecha.Year.ToString("0#") + dtFecha.Month.ToString("0#") + dtFecha.Day.ToString("0#") + "'";
                    break;
                case 4: //ODBC
                    sFecha = "'" + dtFecha.Year.ToString("0#") + "-" + dtFecha.Month.ToString("0#") + "-" + dtFecha.Day.ToString("0#") + "'";
                    break;
                default:
                    sFecha = "'" + dtFecha.Year.ToString("0#") + dtFecha.Month.ToString("0#") + dtFecha.Day.ToString("0#") + "'";
                    break;
            }
            return sFecha;
        }

        public static string GenerarHora(DateTime dtHora, byte bytManejador)
        {
            string sHora = "";
            // Only code 2 gets # delimiters and every other code gets single quotes. Each part is
            // padded to two digits, so 9 h 5 min 7 s gives 09:05:07.
            if (bytManejador == 2) //ACCESS
                sHora = "#" + dtHora.Hour.ToString("0#") + ":" + dtHora.Minute.ToString("0#") + ":" + dtHora.Second.ToString("0#") + "#";
            else
                sHora = "'" + dtHora.Hour.ToString("0#") + ":" + dtHora.Minute.ToString("0#") + ":" + dtHora.Second.ToString("0#") + "'";
            return sHora;
        }

        public static int Asc(string s)
        {
            // Returns the first byte of the ASCII encoding. A non-ASCII first character encodes as
            // '?' (63), and an empty string makes the index throw.
            return Encoding.ASCII.GetBytes(s)[0];
        }

        public static char Chr(int c)
        {
            // Values outside 0 to 65535 make Convert.ToChar throw an OverflowException.
            return Convert.ToChar(c);
        }

        public static string InvertirCadena(string sCadenaOriginal)
        {
            // Reverses the string one UTF-16 code unit at a time.
            Array miArreglo = sCadenaOriginal.ToCharArray();
            Array.Reverse(miArreglo);
            return new String((char[])miArreglo);
        }

        public static string ReemplazarCadena(string sCadenaOriginal, string sCadenaBuscada, string sCadenaNueva)
        {
            string miCadena = sCadenaOriginal;
            // Replaces every occurrence; an empty sCadenaBuscada makes String.Replace throw.
            miCadena = miCadena.Replace(sCadenaBuscada, sCadenaNueva);
            return miCadena;
        }
        #endregion
    }
}
