/*
 * Renders dates and times as SQL literal text whose delimiters and separators depend on a numeric
 * provider code, and wraps a few character and string conversions. Every member is static and
 * independent: callers pass the provider code into GenerarFecha or GenerarHora and splice the
 * returned text into their query strings.
 */
namespace MiteVo {
    using System;
    using System.Text;

    internal class Formatos {
        /// <summary>
        /// Code 2 gives #yyyy/MM/dd#, code 4 gives 'yyyy-MM-dd', and code 3 or any other value
        /// gives 'yyyyMMdd'. The 0# format pads month and day to two digits, so month 3 becomes 03,
        /// while a four-digit year stays whole.
        /// </summary>
        public static string GenerarFecha(DateTime dtFecha, byte bytManejador) {
            string fecha = "";
            switch (bytManejador) {
                case 2:
                    fecha = "#" + dtFecha.Year.ToString("0#") + "/" + dtFecha.Month.ToString("0#") + "/" + dtFecha.Day.ToString("0#") + "#";
                    return fecha;

                case 3:
                    fecha = "'" + dtFecha.Year.ToString("0#") + dtFecha.Month.ToString("0#") + dtFecha.Day.ToString("0#") + "'";
                    return fecha;

                case 4:
                    fecha = "'" + dtFecha.Year.ToString("0#") + "-" + dtFecha.Month.ToString("0#") + "-" + dtFecha.Day.ToString("0#") + "'";
                    return fecha;
            }
            fecha = string.Concat(new object[] { "'", dtFecha.Year.ToString("0#"), dtFecha.Month.ToString("0#"), dtFecha.Day.ToString("0#"), "'" });
            return fecha;
        }

        /// <summary>
        /// Code 2 wraps HH:mm:ss in # signs and every other code wraps it in single quotes; the
        /// hour is the 24-hour value.
        /// </summary>
        public static string GenerarHora(DateTime dtHora, byte bytManejador) {
            string hora = "";
            if (2 == bytManejador) {
                hora = string.Concat(new object[] { "#", dtHora.Hour.ToString("0#"), ":", dtHora.Minute.ToString("0#"), ":", dtHora.Second.ToString("0#"), "#" });
                return hora;
            }
            string prefijo = "";
            hora = string.Concat(new object[] { prefijo, "'", dtHora.Hour.ToString("0#"), ":", dtHora.Minute.ToString("0#"), ":", dtHora.Second.ToString("0#"), "'" });
            return hora;
        }

        /// <summary>
        /// An empty string throws here, and a non-ASCII first character comes back as the code of
        /// '?'.
        /// </summary>
        public static int Asc(string s) {
            byte[] bytes = Encoding.ASCII.GetBytes(s);
            return bytes[0];
        }
        public static char Chr(int c) {
            return Convert.ToChar(c);
        }

        public static string InvertirCadena(string sCadenaOriginal) {
            char[] caracteres = sCadenaOriginal.ToCharArray();
            Array.Reverse(caracteres);
            return new string(caracteres);
        }
        public static string ReemplazarCadena(string sCadenaOriginal, string sCadenaBuscada, string sCadenaNueva) {
            string cadena = sCadenaOriginal;
            return cadena.Replace(sCadenaBuscada, sCadenaNueva);
        }
    }
}
