/*
 * Tokenizes and evaluates one formula at a time with a recursive-descent parser over a
 * case-insensitive symbol table. EvalEvaluar starts the lexer and reads the first token. Each
 * parsing method then works on the current token in EvalToken and EvalContenido and calls
 * EvalGetToken to move on, so texto, posicion and the current token are state shared by every
 * call. Values inside are boxed decimal, bool or null: null spreads through arithmetic and
 * comparison and counts as false in logic. Precedence, from lowest to highest: O, Y, NO, one
 * comparison, + and -, * and /, unary sign, ^.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace LansaNixDLL
{
    /// <summary>
    /// Formula engine of the offers (tblOfertas.FOR_OFR). The caller loads symbols (I1, I2, PL, PI,
    /// DC, SA, dates as OLE Automation days...) with EvalModificarSimbolo and then evaluates a formula.
    /// A formula is an expression over numbers, symbols, "strings", the operators + - * / ^, the
    /// comparisons = &lt;&gt; &lt; &gt; &lt;= &gt;=, Y / O / NO (AND / OR / NOT) and the functions
    /// SI(condition, value[, otherwise]), MIN, MAX, ABS, REDONDEA(value, decimals) and HOY().
    /// Its value is a number, true/false, or null: SI with a false condition and no third argument,
    /// or a condition that does not hold, gives null (C_NULO).
    /// </summary>
    public class LansaNix
    {
        /// <summary>
        /// Token and result type codes; C_NULO also marks a formula that has no value.
        /// </summary>
        public readonly short C_NULO = 0;
        public readonly short C_NUMERO = 1;
        public readonly short C_STRING = 2;
        public readonly short C_SIMBOLO = 3;
        public readonly short C_OPERADOR = 4;
        public readonly short C_LOGICO = 5;
        /// <summary>Token that ends a formula: a carriage return.</summary>
        public readonly short C_FIN = 13;

        /// <summary>Type of the last token read by EvalGetToken.</summary>
        public short EvalToken;
        /// <summary>Text of the last token (a string without its quotes).</summary>
        public string EvalContenido = "";

        /// <summary>
        /// Names are matched ignoring case, and EvalModificarSimbolo trims them, so " PL" and "pl"
        /// are the same symbol. Values stay as text until a formula reads them.
        /// </summary>
        readonly Dictionary<string, string> simbolos = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        string texto = "";
        int posicion;

        /// <summary>Clears the symbol table.</summary>
        public void EvalInicia()
        {
            simbolos.Clear();
        }

        /// <summary>Defines a symbol or replaces its value.</summary>
        public void EvalModificarSimbolo(ref string nombre, ref string valor)
        {
            simbolos[nombre.Trim()] = valor;
        }

        /// <summary>Starts reading a formula token by token.</summary>
        public void EvalInitLex(ref string formula)
        {
            // A null formula reads as empty, which gives C_FIN at once and then a "Fórmula
            // incompleta" error in EvalEvaluar.
            texto = formula ?? "";
            posicion = 0;
        }

        /// <summary>Reads the next token into EvalToken and EvalContenido; C_FIN at the end.</summary>
        public void EvalGetToken()
        {
            // Blanks are skipped but a carriage return is not, so the first \r ends the formula
            // and nothing after it is read.
            while (posicion < texto.Length && char.IsWhiteSpace(texto[posicion]) && texto[posicion] != '\r')
                posicion++;
            if (posicion >= texto.Length || texto[posicion] == '\r')
            {
                EvalToken = C_FIN;
                EvalContenido = "";
                return;
            }
            char c = texto[posicion];
            int inicio = posicion;
            // A number is a run of digits and dots that starts with a digit, or with a dot
            // followed by a digit. So ".5" is a number, while a lone "." falls to the operator
            // branch.
            if (char.IsDigit(c) || (c == '.' && posicion + 1 < texto.Length && char.IsDigit(texto[posicion + 1])))
            {
                while (posicion < texto.Length && (char.IsDigit(texto[posicion]) || texto[posicion] == '.'))
                    posicion++;
                EvalToken = C_NUMERO;
                EvalContenido = texto.Substring(inicio, posicion - inicio);
            }
            else if (char.IsLetter(c) || c == '_')
            {
                while (posicion < texto.Length && (char.IsLetterOrDigit(texto[posicion]) || texto[posicion] == '_'))
                    posicion++;
                EvalToken = C_SIMBOLO;
                EvalContenido = texto.Substring(inicio, posicion - inicio);
            }
            else if (c == '"' || c == '\'')
            {
                // A string runs to the next quote of the same kind; without one it takes the rest
                // of the text.
                int fin = texto.IndexOf(c, posicion + 1);
                if (fin < 0) fin = texto.Length;
                EvalToken = C_STRING;
                EvalContenido = texto.Substring(posicion + 1, fin - posicion - 1);
                posicion = Math.Min(fin + 1, texto.Length);
            }
            else
            {
                // Only <=, >= and <> are two-character operators. Any other character, including (
                // ) , and =, becomes a one-character operator token.
                string dos = posicion + 1 < texto.Length ? texto.Substring(posicion, 2) : "";
                EvalToken = C_OPERADOR;
                if (dos == "<=" || dos == ">=" || dos == "<>")
                {
                    EvalContenido = dos;
                    posicion += 2;
                }
                else
                {
                    EvalContenido = c.ToString();
                    posicion++;
                }
            }
        }

        /// <summary>
        /// Evaluates a formula over the loaded symbols. On success formula holds the value as text,
        /// tk its type (C_NUMERO, C_LOGICO, or C_NULO when there is no value), st 0 and msg "".
        /// On an error (syntax, unknown symbol, division by zero) st is 1, tk C_NULO and msg tells it.
        /// </summary>
        public void EvalEvaluar(ref string formula, ref short st, ref short tk, ref string msg)
        {
            // The first token is read before parsing because every parsing method starts from the
            // current token.
            EvalInitLex(ref formula);
            EvalGetToken();
            try
            {
                object valor = Expresion();
                // After a full expression the only token allowed is C_FIN, so "2 3" fails, with
                // the leftover 3 in the message.
                if (EvalToken != C_FIN)
                    throw new FormatException("Sobra texto en la fórmula: " + EvalContenido);
                st = 0;
                msg = "";
                // A false result is reported the same as no value, so a bare condition gives
                // C_NULO when it fails and the text "1" when it holds.
                if (valor == null || (valor is bool && !(bool)valor))
                {
                    tk = C_NULO;
                    formula = "";
                }
                else if (valor is bool)
                {
                    tk = C_LOGICO;
                    formula = "1";
                }
                else
                {
                    tk = C_NUMERO;
                    // Numbers are written back in the current culture, as symbol values are read.
                    // Number literals inside a formula are read with the invariant culture
                    // instead, so they always use a dot.
                    formula = ((decimal)valor).ToString(CultureInfo.CurrentCulture);
                }
            }
            catch (Exception ex)
            {
                // On an error, formula keeps the text it came in with.
                st = 1;
                tk = C_NULO;
                msg = ex.Message;
            }
        }

        bool EsOperador(params string[] operadores)
        {
            // Symbol tokens count too, so the words O, Y, NO, AND, OR and NOT written as names act
            // as operators here.
            if (EvalToken != C_OPERADOR && EvalToken != C_SIMBOLO) return false;
            foreach (string o in operadores)
                if (string.Equals(EvalContenido, o, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        void Espera(string operador)
        {
            if (!EsOperador(operador))
                throw new FormatException("Se esperaba '" + operador + "' en la fórmula");
            EvalGetToken();
        }

        object Expresion()
        {
            object izq = Conjuncion();
            while (EsOperador("O", "OR", "|"))
            {
                EvalGetToken();
                object der = Conjuncion();
                // Both sides are evaluated before they are combined, so an error on the right
                // still fails the formula; null counts as false.
                izq = Logico(izq) || Logico(der);
            }
            return izq;
        }

        object Conjuncion()
        {
            object izq = Negacion();
            while (EsOperador("Y", "AND", "&"))
            {
                EvalGetToken();
                object der = Negacion();
                izq = Logico(izq) && Logico(der);
            }
            return izq;
        }

        object Negacion()
        {
            if (EsOperador("NO", "NOT", "!"))
            {
                EvalGetToken();
                // NO applies to the next negation or comparison, so NO A = B negates the whole
                // comparison.
                return !Logico(Negacion());
            }
            return Comparacion();
        }

        object Comparacion()
        {
            object izq = Suma();
            // Only one comparison is read, so 1 < 2 < 3 leaves "< 3" over and fails as extra text.
            // A null side makes the comparison null. Booleans compare as 1 and 0.
            if (EsOperador("=", "<>", "<", ">", "<=", ">="))
            {
                string op = EvalContenido;
                EvalGetToken();
                object der = Suma();
                if (izq == null || der == null) return null;
                int c = Numero(izq).CompareTo(Numero(der));
                switch (op)
                {
                    case "=": return c == 0;
                    case "<>": return c != 0;
                    case "<": return c < 0;
                    case ">": return c > 0;
                    case "<=": return c <= 0;
                    default: return c >= 0;
                }
            }
            return izq;
        }

        object Suma()
        {
            object izq = Producto();
            while (EsOperador("+", "-"))
            {
                string op = EvalContenido;
                EvalGetToken();
                object der = Producto();
                // If either side is null the sum is null, so PL - DC with DC loaded as a blank
                // value gives no value rather than PL.
                izq = (izq == null || der == null) ? null : (object)(op == "+" ? Numero(izq) + Numero(der) : Numero(izq) - Numero(der));
            }
            return izq;
        }

        object Producto()
        {
            object izq = Unario();
            while (EsOperador("*", "/"))
            {
                string op = EvalContenido;
                EvalGetToken();
                object der = Unario();
                if (izq == null || der == null) { izq = null; continue; }
                // Division by zero throws, and EvalEvaluar turns the exception into st 1; a null
                // divisor yields null before this check.
                if (op == "/" && Numero(der) == 0) throw new DivideByZeroException("División entre cero en la fórmula");
                izq = op == "*" ? Numero(izq) * Numero(der) : Numero(izq) / Numero(der);
            }
            return izq;
        }

        object Unario()
        {
            // Unary signs bind looser than ^ because the base comes from Primario, so -2^2 is -4.
            // The exponent comes from Unario, so 2^3^2 is 2^9 = 512 and 2^-1 is 0.5.
            if (EsOperador("-"))
            {
                EvalGetToken();
                object v = Unario();
                return v == null ? null : (object)(-Numero(v));
            }
            if (EsOperador("+"))
            {
                EvalGetToken();
                return Unario();
            }
            object b = Primario();
            if (EsOperador("^"))
            {
                EvalGetToken();
                object e = Unario();
                return (b == null || e == null) ? null : (object)(decimal)Math.Pow((double)Numero(b), (double)Numero(e));
            }
            return b;
        }

        object Primario()
        {
            if (EvalToken == C_NUMERO)
            {
                // Parsed with the invariant culture; a run such as "1.2.3", which the lexer
                // accepts, throws here and is reported as an error.
                decimal n = decimal.Parse(EvalContenido, CultureInfo.InvariantCulture);
                EvalGetToken();
                return n;
            }
            if (EvalToken == C_STRING)
            {
                // A quoted date is a day number, as the date symbols are.
                DateTime f = Convert.ToDateTime(EvalContenido);
                EvalGetToken();
                return (decimal)f.ToOADate();
            }
            if (EsOperador("("))
            {
                EvalGetToken();
                object v = Expresion();
                Espera(")");
                return v;
            }
            if (EvalToken == C_SIMBOLO)
            {
                string nombre = EvalContenido;
                EvalGetToken();
                // A name followed by ( is a function call; otherwise it is a symbol lookup, where
                // a blank value gives null.
                if (EsOperador("("))
                    return Funcion(nombre.ToUpperInvariant());
                string valor;
                if (!simbolos.TryGetValue(nombre, out valor))
                    throw new KeyNotFoundException("Símbolo no definido: " + nombre);
                if (valor == null || valor.Trim().Length == 0) return null;
                // Values are read in the current culture. With PL set to "200" and DC to "10", PL
                // * (1 - DC / 100) gives 200 * 0.9 = 180.
                return Convert.ToDecimal(valor, CultureInfo.CurrentCulture);
            }
            throw new FormatException("Fórmula incompleta");
        }

        object Funcion(string nombre)
        {
            // Skips the ( that Primario left as the current token. Arguments are full expressions
            // separated by commas, so they may hold comparisons and logic.
            EvalGetToken();
            List<object> args = new List<object>();
            if (!EsOperador(")"))
            {
                args.Add(Expresion());
                while (EsOperador(","))
                {
                    EvalGetToken();
                    args.Add(Expresion());
                }
            }
            Espera(")");
            switch (nombre)
            {
                case "SI":
                case "IF":
                    if (args.Count < 2) throw new FormatException("SI necesita condición y valor");
                    // Every argument was evaluated before this choice, so an error such as a
                    // division by zero in the branch not taken still fails the formula.
                    return Logico(args[0]) ? args[1] : (args.Count > 2 ? args[2] : null);
                case "MIN":
                case "MAX":
                    // Null arguments are skipped; with none left the result is null, so MAX(A, 3,
                    // 7) with A blank is 7.
                    decimal? r = null;
                    foreach (object a in args)
                    {
                        if (a == null) continue;
                        decimal n = Numero(a);
                        if (r == null || (nombre == "MIN" ? n < r : n > r)) r = n;
                    }
                    return r;
                case "ABS":
                    return args[0] == null ? null : (object)Math.Abs(Numero(args[0]));
                case "REDONDEA":
                case "ROUND":
                    // Midpoints round away from zero, and the decimals argument is truncated to an
                    // int, so REDONDEA(2.345, 2) is 2.35 and REDONDEA(2.5) is 3.
                    return args[0] == null ? null : (object)Math.Round(Numero(args[0]), args.Count > 1 ? (int)Numero(args[1]) : 0, MidpointRounding.AwayFromZero);
                case "HOY":
                case "TODAY":
                    // Today's date as an OLE Automation day number, comparable with date symbols
                    // and quoted dates.
                    return (decimal)DateTime.Today.ToOADate();
                default:
                    throw new KeyNotFoundException("Función no definida: " + nombre);
            }
        }

        static decimal Numero(object v)
        {
            // Booleans enter arithmetic as 1 and 0, so (A > B) * 5 is either 5 or 0.
            if (v is bool) return (bool)v ? 1 : 0;
            return (decimal)v;
        }

        static bool Logico(object v)
        {
            if (v == null) return false;
            if (v is bool) return (bool)v;
            return (decimal)v != 0;
        }
    }
}
