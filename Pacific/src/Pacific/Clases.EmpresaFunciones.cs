/*
 * Defines plain value holders, two list wrappers, a set of catalog search dialogs and a static
 * helper class over database folio counters, INI files and keystroke filters. The three folio
 * methods share one flow: open a connection through DataBase, read the stored counter, optionally
 * advance it with SumaFolio and write it back, then close the connection. RegresaFolioGrl and
 * GeneraFolio also read the branch code first and return branch code, concept code and folio
 * joined together. Each search subclass fills its query properties before calling ExecuteSearch
 * and only then shows the base form as a modal dialog.
 */
namespace Pacific
{
    using System;
    using System.Collections;
    using System.Data;
    using System.Data.Common;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows.Forms;

    /// <summary>
    /// Stores one ticket line exactly as given; nothing checks that importe equals cantidad times
    /// precioUnitario.
    /// </summary>
    public class DetalleTicketLiquidacion
    {
        private decimal cantidad;
        private string descripcion = "";
        private decimal precioUnitario;
        private decimal importe;
        public DetalleTicketLiquidacion(decimal cantidad, string descripcion, decimal precioUnitario, decimal importe)
        {
            this.cantidad = cantidad;
            this.descripcion = descripcion;
            this.precioUnitario = precioUnitario;
            this.importe = importe;
        }

        /// <summary>
        /// Decimals are turned into text with the current culture's default format, so the decimal
        /// separator follows the machine settings.
        /// </summary>
        public override string ToString()
        {
            return (cantidad.ToString() + " " + descripcion.ToString() + " " + precioUnitario.ToString() + " " + importe.ToString());
        }

        public decimal Cantidad
        {
            get
            {
                return this.cantidad;
            }
            set
            {
                this.cantidad = value;
            }
        }

        public string Descripcion
        {
            get
            {
                return this.descripcion;
            }
            set
            {
                this.descripcion = value;
            }
        }

        public decimal PrecioUnitario
        {
            get
            {
                return this.precioUnitario;
            }
            set
            {
                this.precioUnitario = value;
            }
        }

        public decimal Importe
        {
            get
            {
                return this.importe;
            }
            set
            {
                this.importe = value;
            }
        }
    }

    /// <summary>
    /// Holds one document line; the constructor stores all five values as passed, without
    /// validation.
    /// </summary>
    public class Detalle
    {
        private decimal cantidad;
        private string codigoArticulo = "";
        private decimal precio;
        private string codigoUnidad = "";
        private string descripcion1Articulo = "";

        public Detalle(decimal cantidad, string codigoArticulo, decimal precio, string codigoUnidad, string descripcion1Articulo)
        {
            this.cantidad = cantidad;
            this.codigoArticulo = codigoArticulo;
            this.precio = precio;
            this.codigoUnidad = codigoUnidad;
            this.descripcion1Articulo = descripcion1Articulo;
        }

        /// <summary>
        /// The text joins quantity, article code, price and unit code with single spaces; the
        /// article description is left out.
        /// </summary>
        public override string ToString()
        {
            return (cantidad.ToString() + " " + codigoArticulo.ToString() + " " + precio.ToString() + " " + codigoUnidad.ToString());
        }

        public decimal Cantidad
        {
            get
            {
                return this.cantidad;
            }
            set
            {
                this.cantidad = value;
            }
        }

        public string CodigoArticulo
        {
            get
            {
                return this.codigoArticulo;
            }
            set
            {
                this.codigoArticulo = value;
            }
        }

        public decimal Precio
        {
            get
            {
                return this.precio;
            }
            set
            {
                this.precio = value;
            }
        }

        public string CodigoUnidad
        {
            get
            {
                return this.codigoUnidad;
            }
            set
            {
                this.codigoUnidad = value;
            }
        }

        public string Descripcion1Articulo
        {
            get
            {
                return this.descripcion1Articulo;
            }
            set
            {
                this.descripcion1Articulo = value;
            }
        }
    }

    /// <summary>
    /// Company settings held as independent properties; no member validates or relates values, so
    /// callers fill it field by field.
    /// </summary>
    public class Empresa
    {
        private string nombreEmpresa;
        private string nombreComercial;
        private string direccion1;
        private string direccion2;
        /// <summary>
        /// Backs the Descripcion1 property.
        /// </summary>
        private string decripcion1;
        private string descripcion2;
        private string descripcion3;
        private string rFC1;
        private string rFC2;
        private string rFC3;
        private string telefono1;
        private string telefono2;
        private string telefono3;
        private string telefono4;
        private string imagen;
        private string ciudad;
        private string estado;
        private string pais;
        private string sucursal;
        private byte facturaMostrador;
        private byte facturaporEmpresa;
        private short codigo;
        private string folioNotaVenta;
        private string folioFactura;
        private byte notaFactura;

        public string NombreEmpresa
        {
            get
            {
                return this.nombreEmpresa;
            }
            set
            {
                this.nombreEmpresa = value;
            }
        }

        public string NombreComercial
        {
            get
            {
                return this.nombreComercial;
            }
            set
            {
                this.nombreComercial = value;
            }
        }

        public string Direccion1
        {
            get
            {
                return this.direccion1;
            }
            set
            {
                this.direccion1 = value;
            }
        }

        public string Direccion2
        {
            get
            {
                return this.direccion2;
            }
            set
            {
                this.direccion2 = value;
            }
        }

        public string Descripcion1
        {
            get
            {
                return this.decripcion1;
            }
            set
            {
                this.decripcion1 = value;
            }
        }

        public string Descripcion2
        {
            get
            {
                return this.descripcion2;
            }
            set
            {
                this.descripcion2 = value;
            }
        }

        public string Descripcion3
        {
            get
            {
                return this.descripcion3;
            }
            set
            {
                this.descripcion3 = value;
            }
        }

        public string RFC1
        {
            get
            {
                return this.rFC1;
            }
            set
            {
                this.rFC1 = value;
            }
        }

        public string RFC2
        {
            get
            {
                return this.rFC2;
            }
            set
            {
                this.rFC2 = value;
            }
        }

        public string RFC3
        {
            get
            {
                return this.rFC3;
            }
            set
            {
                this.rFC3 = value;
            }
        }

        public string Telefono1
        {
            get
            {
                return this.telefono1;
            }
            set
            {
                this.telefono1 = value;
            }
        }

        public string Telefono2
        {
            get
            {
                return this.telefono2;
            }
            set
            {
                this.telefono2 = value;
            }
        }

        public string Telefono3
        {
            get
            {
                return this.telefono3;
            }
            set
            {
                this.telefono3 = value;
            }
        }

        public string Telefono4
        {
            get
            {
                return this.telefono4;
            }
            set
            {
                this.telefono4 = value;
            }
        }

        public string Imagen
        {
            get
            {
                return this.imagen;
            }
            set
            {
                this.imagen = value;
            }
        }

        public string Ciudad
        {
            get
            {
                return this.ciudad;
            }
            set
            {
                this.ciudad = value;
            }
        }

        public string Estado
        {
            get
            {
                return this.estado;
            }
            set
            {
                this.estado = value;
            }
        }

        public string Pais
        {
            get
            {
                return this.pais;
            }
            set
            {
                this.pais = value;
            }
        }

        public string Sucursal
        {
            get
            {
                return this.sucursal;
            }
            set
            {
                this.sucursal = value;
            }
        }

        public byte FacturaMostrador
        {
            get
            {
                return this.facturaMostrador;
            }
            set
            {
                this.facturaMostrador = value;
            }
        }

        public byte FacturaporEmpresa
        {
            get
            {
                return this.facturaporEmpresa;
            }
            set
            {
                this.facturaporEmpresa = value;
            }
        }

        public short Codigo
        {
            get
            {
                return this.codigo;
            }
            set
            {
                this.codigo = value;
            }
        }

        public string FolioNotaVenta
        {
            get
            {
                return this.folioNotaVenta;
            }
            set
            {
                this.folioNotaVenta = value;
            }
        }

        public string FolioFactura
        {
            get
            {
                return this.folioFactura;
            }
            set
            {
                this.folioFactura = value;
            }
        }

        public byte NotaFactura
        {
            get
            {
                return this.notaFactura;
            }
            set
            {
                this.notaFactura = value;
            }
        }
    }

    /// <summary>
    /// Four text values with no behavior; Numero is kept as a string like the others.
    /// </summary>
    public class Estado
    {
        private string codigo;
        private string nomenclatura;
        private string numero;
        private string descripcion;

        public string Codigo
        {
            get
            {
                return this.codigo;
            }
            set
            {
                this.codigo = value;
            }
        }

        public string Nomenclatura
        {
            get
            {
                return this.nomenclatura;
            }
            set
            {
                this.nomenclatura = value;
            }
        }

        public string Numero
        {
            get
            {
                return this.numero;
            }
            set
            {
                this.numero = value;
            }
        }

        public string Descripcion
        {
            get
            {
                return this.descripcion;
            }
            set
            {
                this.descripcion = value;
            }
        }
    }

    public class FunctionStatic
    {
        /// <summary>
        /// Win32 INI file calls; ReadIni and WriteIni are the only callers shown.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        [DllImport("user32")]
        public static extern int WinHelp(int hwnd, string lpHelpFile, int wCommand, int dwData);

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, for example
        /// a'b becomes a''b; null is returned unchanged.
        /// </summary>
        internal static string EscapaSql(string valor)
        {
            return (valor == null) ? valor : valor.Replace("'", "''");
        }

        /// <summary>
        /// Reads one key from DELFIN.INI in the folder given by Path. A missing key yields the
        /// default text (error), and at most 254 characters are read because the buffer size passed
        /// is 255.
        /// </summary>
        public static string ReadIni(string sEnca, string sStrBus, string Path)
        {
            string buffer = "                                                                                                                                                                                                                                                                ";
            int longitud = 0;
            string filePath = "";
            // The builder starts out holding the system folder path, but the API writes the value
            // over its contents, so only the returned count of characters is kept.
            buffer = Environment.GetFolderPath(Environment.SpecialFolder.System);
            StringBuilder builder = new StringBuilder(buffer);
            builder.EnsureCapacity(0xff);
            filePath = Path + @"\DELFIN.INI";
            longitud = GetPrivateProfileString(sEnca, sStrBus, "(error)", builder, 0xff, filePath);
            buffer = builder.ToString();
            // The API returns the number of characters copied, not counting the terminating null,
            // so the substring trims the builder to exactly the value.
            return buffer.Substring(0, longitud);
        }

        /// <summary>
        /// Writes Valor under the given section and key in Delfin.ini inside Path; Windows file
        /// names ignore case, so this reaches the same file ReadIni reads.
        /// </summary>
        public static void WriteIni(string Enc, string Bod, string Valor, string Path)
        {
            string filePath = "";
            filePath = Path + @"\Delfin.ini";
            WritePrivateProfileString(Enc, Bod, Valor, filePath);
        }

        /// <summary>
        /// Returns branch code, concept code and folio joined, after optionally advancing the folio
        /// stored in tblTipoConcepto. Example: branch 01, concept FA and stored folio A0009 with
        /// bIncrementa true write A0010 back and return 01FAA0010.
        /// </summary>
        public static string RegresaFolioGrl(bool bIncrementa, string CodConcepto, string appPath, short companyId, string conexionBDEmpresas)
        {
            string folio = "";
            conexionBDEmpresas = "";
            DataBase baseDatos = new DataBase(appPath, companyId, conexionBDEmpresas);
            DbConnection connection = baseDatos.CreateDBConnection();
            connection.Open();
            string sucursal = "";
            DbDataReader reader = baseDatos.ExecuteReader("SELECT COD_SUCU FROM tblParametrosGenerales;", connection);
            // Only the first row of the parameters table is used; with no rows the branch part of
            // the result is empty.
            if (reader.HasRows)
            {
                reader.Read();
                sucursal = reader.GetString(0);
            }
            reader.Close();
            reader = null;
            // The concept code is escaped before it is placed inside the quoted literal.
            DbDataReader readerFolio = baseDatos.ExecuteReader("SELECT FOL_TIP FROM tblTipoConcepto WHERE COD_TIP='" + EscapaSql(CodConcepto) + "';", connection);
            if (readerFolio.HasRows)
            {
                readerFolio.Read();
                // An empty stored folio is neither advanced nor written, so the result is just
                // branch code plus concept code.
                if (readerFolio.GetString(0).Length > 0)
                {
                    folio = readerFolio.GetString(0);
                    if (bIncrementa)
                    {
                        // The stored value is replaced by the advanced one, so a later call
                        // without increment returns this same folio.
                        folio = SumaFolio(folio, 1);
                        baseDatos.ExecuteCommand("UPDATE tblTipoConcepto SET FOL_TIP='" + EscapaSql(folio) + "' WHERE COD_TIP='" + EscapaSql(CodConcepto) + "';");
                    }
                }
            }
            readerFolio.Close();
            // The connection is closed only when it is still open, after both readers have been
            // closed.
            if (connection.State == ConnectionState.Open)
            {
                connection.Close();
            }
            readerFolio = null;
            return (sucursal + CodConcepto + folio);
        }

        /// <summary>
        /// Same flow as RegresaFolioGrl, but the counter is the FOL_CON column of tblConceptos. The
        /// result is branch code, concept code and folio joined, with the folio advanced and saved
        /// first when bIncrementa is true.
        /// </summary>
        public static string GeneraFolio(bool bIncrementa, string CodConcepto, string appPath, short companyId, string conexionBDEmpresas)
        {
            string folio = "";
            conexionBDEmpresas = "";
            DataBase baseDatos = new DataBase(appPath, companyId, conexionBDEmpresas);
            DbConnection connection = baseDatos.CreateDBConnection();
            connection.Open();
            string sucursal = "";
            DbDataReader reader = baseDatos.ExecuteReader("SELECT COD_SUCU FROM tblParametrosGenerales;", connection);
            if (reader.HasRows)
            {
                reader.Read();
                sucursal = reader.GetString(0);
            }
            reader.Close();
            reader = null;
            DbDataReader readerFolio = baseDatos.ExecuteReader("SELECT FOL_CON FROM tblConceptos WHERE COD_CON='" + EscapaSql(CodConcepto) + "';", connection);
            if (readerFolio.HasRows)
            {
                readerFolio.Read();
                if ((readerFolio.GetString(0) != "") || (readerFolio.GetString(0) != DBNull.Value.ToString()))
                {
                    folio = readerFolio.GetString(0) ?? "";
                    if (bIncrementa)
                    {
                        folio = SumaFolio(folio, 1);
                        baseDatos.ExecuteCommand("UPDATE tblConceptos SET FOL_CON='" + EscapaSql(folio) + "' WHERE COD_CON='" + EscapaSql(CodConcepto) + "';");
                    }
                }
            }
            readerFolio.Close();
            if (connection.State == ConnectionState.Open)
            {
                connection.Close();
            }
            readerFolio = null;
            return (sucursal + CodConcepto + folio);
        }

        /// <summary>
        /// Reads or advances one of five per-route counters in tblRutas, picked by typeFolio.
        /// Unlike the other folio methods, the result is the folio alone, with no branch or route
        /// prefix.
        /// </summary>
        public static string FolioRuta(bool bIncrementa, string CodRuta, TypeFolio typeFolio, string appPath, short companyId, string conexionBDEmpresas)
        {
            string columnaFolio = "";
            // The enum is converted to its numeric value; values 0 to 4 map to the sales, order,
            // payment, return and change columns in that order.
            short tipo = Convert.ToInt16(typeFolio);
            switch (tipo)
            {
                case 0:
                    columnaFolio = "FOL_VTA";
                    break;

                case 1:
                    columnaFolio = "FOL_PED";
                    break;

                case 2:
                    columnaFolio = "FOL_PAG";
                    break;

                case 3:
                    columnaFolio = "FOL_DEV";
                    break;

                case 4:
                    columnaFolio = "FOL_CAM";
                    break;
            }
            string folio = "";
            conexionBDEmpresas = "";
            DataBase baseDatos = new DataBase(appPath, companyId, conexionBDEmpresas);
            DbConnection connection = baseDatos.CreateDBConnection();
            connection.Open();
            // The column name is placed in the query unquoted; it comes only from the switch
            // above, while the route code is escaped.
            DbDataReader reader = baseDatos.ExecuteReader("SELECT " + columnaFolio + " FROM tblRutas WHERE COD_RUTA='" + EscapaSql(CodRuta) + "';", connection);
            if (reader.HasRows)
            {
                reader.Read();
                if ((reader.GetString(0) != "") || (reader.GetString(0) != DBNull.Value.ToString()))
                {
                    if (!bIncrementa)
                    {
                        folio = reader.GetString(0) ?? "";
                    }
                    else
                    {
                        folio = reader.GetString(0) ?? "";
                        folio = SumaFolio(folio, 1);
                        // The advanced folio is written back to the same column it was read from.
                        baseDatos.ExecuteCommand("UPDATE tblRutas SET " + columnaFolio + "='" + EscapaSql(folio) + "' WHERE COD_RUTA='" + EscapaSql(CodRuta) + "';");
                    }
                }
            }
            reader.Close();
            if (connection.State == ConnectionState.Open)
            {
                connection.Close();
            }
            reader = null;
            return folio;
        }

        /// <summary>
        /// Returns true for digits, backspace, and a period only while the box text has no period
        /// yet. Example: with 12.5 in the box, typing a period returns false.
        /// </summary>
        public static bool Numeric(char c, TextBox control)
        {
            char[] teclasPermitidas = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '\b', '.' };
            if (Array.IndexOf<char>(teclasPermitidas, c) == -1)
            {
                return false;
            }
            if (c.ToString() == ".")
            {
                return (control.Text.IndexOf(".") < 0);
            }
            return true;
        }

        /// <summary>
        /// The result runs the other way from the TextBox overload: true means the key is rejected.
        /// Keys outside the list, and a period when the cell value already holds one, return true;
        /// digits, backspace and a first period return false.
        /// </summary>
        public static bool Numeric(char c, DataGridViewCell control)
        {
            char[] teclasPermitidas = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '\b', '.' };
            if (Array.IndexOf<char>(teclasPermitidas, c) == -1)
            {
                return true;
            }
            if (c.ToString() == ".")
            {
                return (control.Value.ToString().IndexOf(".") >= 0);
            }
            return false;
        }

        /// <summary>
        /// Accepts only the ten digits and backspace; a period or minus sign returns false.
        /// </summary>
        public static bool NumericInt(char c)
        {
            char[] teclasPermitidas = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '\b' };
            return (Array.IndexOf<char>(teclasPermitidas, c) != -1);
        }

        /// <summary>
        /// The key is upper-cased first, so lower-case letters and ñ pass as well. Accented vowels,
        /// digits and space return false.
        /// </summary>
        public static bool OnlyText(char c)
        {
            string teclaTexto = Convert.ToString(c);
            c = Convert.ToChar(teclaTexto.ToUpper());
            char[] teclasPermitidas = new char[] { 
                'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M', 'N', 'Ñ', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 
                'V', 'W', 'X', 'Y', 'Z', '\b'
             };
            return (Array.IndexOf<char>(teclasPermitidas, c) != -1);
        }

        /// <summary>
        /// Returns text exactly Longitud characters wide. Formato 1 pads on the right and any other
        /// value pads on the left, so AB with width 5 gives AB plus three spaces, or three spaces
        /// plus AB. Longer text is cut to its first Longitud characters in both cases, and a
        /// negative width makes Substring throw.
        /// </summary>
        public static string Formatea(string Cadena, short Longitud, short Formato)
        {
            if (Formato == 1)
            {
                if (Cadena.Length < Longitud)
                {
                    return (Cadena + new string(' ', Longitud - Cadena.Length));
                }
                return Cadena.Substring(0, Longitud);
            }
            if (Cadena.Length < Longitud)
            {
                return (new string(' ', Longitud - Cadena.Length) + Cadena);
            }
            return Cadena.Substring(0, Longitud);
        }

        /// <summary>
        /// Splits the folio into a text prefix and its trailing digits, adds AddValue to the number
        /// and keeps its digit width. Example: AB009 has prefix AB and digits 009, so adding 1
        /// gives 010 and the result is AB010.
        /// </summary>
        private static string SumaFolio(string Folio, int AddValue)
        {
            int index = 0;
            string prefijoCeros = new string('0', Folio.Length);
            index = Folio.Length;
            while (index > 0)
            {
                // Subtracting the code of '0' leaves 0 to 9 for the digits 0 to 9 and anything
                // else outside that range, which ends the scan.
                int digito = Convert.ToChar(Folio.Substring(index - 1, 1)) - '0';
                if ((digito < 0) || (digito > 9))
                {
                    break;
                }
                // One character is dropped per trailing digit, so after the loop the string's
                // length equals the prefix length; its contents are never used.
                prefijoCeros = prefijoCeros.Substring(0, prefijoCeros.Length - 1);
                index--;
            }
            // An all-digit folio has no prefix: its whole text is the number.
            if (index == 0)
            {
                prefijoCeros = "";
            }
            // The number of trailing digits, used as the minimum width of the new number.
            int length = Folio.Length - prefijoCeros.Length;
            string prefijo = Folio.Substring(0, prefijoCeros.Length);
            string consecutivo = Folio.Substring(prefijoCeros.Length);
            // A folio with no trailing digits, or an empty one, leaves consecutivo empty and
            // int.Parse throws FormatException; more than ten digits can overflow int.
            int numero = int.Parse(consecutivo);
            numero += AddValue;
            string formato = "";
            for (int i = 0; i < length; i++)
            {
                formato = formato + "0";
            }
            // A format of zeros keeps leading zeros up to the old width, and a larger number
            // simply grows: A999 plus 1 gives A1000.
            consecutivo = numero.ToString(formato);
            return prefijo + consecutivo;
        }

        /// <summary>
        /// Computes the same result as the two-argument overload by the same steps.
        /// </summary>
        private static string SumaFolio(string Folio, int AddValue, short LongFolio)
        {
            int index = 0;
            string prefijoCeros = new string('0', Folio.Length);
            index = Folio.Length;
            while (index > 0)
            {
                int digito = Convert.ToChar(Folio.Substring(index - 1, 1)) - '0';
                if ((digito < 0) || (digito > 9))
                {
                    break;
                }
                prefijoCeros = prefijoCeros.Substring(0, prefijoCeros.Length - 1);
                index--;
            }
            // An all-digit folio has no prefix: its whole text is the number.
            if (index == 0)
            {
                prefijoCeros = "";
            }
            int length = Folio.Length - prefijoCeros.Length;
            string prefijo = Folio.Substring(0, prefijoCeros.Length);
            string consecutivo = Folio.Substring(prefijoCeros.Length);
            int numero = int.Parse(consecutivo);
            numero += AddValue;
            string formato = "";
            for (int i = 0; i < length; i++)
            {
                formato = formato + "0";
            }
            consecutivo = numero.ToString(formato);
            return prefijo + consecutivo;
        }

        /// <summary>
        /// Scans row Column along the second dimension and returns the first index whose entry
        /// equals Element. When nothing matches the result is GetLength(1), one past the last
        /// index; for example a 2 by 3 array without a match returns 3.
        /// </summary>
        public static int SeekElementArray(string[,] array, string Element, short Column)
        {
            int posicion = 0;
            for (posicion = 0; posicion <= (array.GetLength(1) - 1); posicion++)
            {
                if (array[Column, posicion] == Element)
                {
                    break;
                }
            }
            return posicion;
        }

        /// <summary>
        /// Returns the first index holding Element, or array.Length when nothing matches, so
        /// callers must check the result against the length before using it. String equality
        /// compares contents, and a null Element matches null entries.
        /// </summary>
        public static int SeekElementArray(string[] array, string Element)
        {
            int posicion = 0;
            for (posicion = 0; posicion <= (array.Length - 1); posicion++)
            {
                if (array[posicion] == Element)
                {
                    break;
                }
            }
            return posicion;
        }
    }

    public class Pagos
    {
        /// <summary>
        /// Holds Pago objects; the indexer casts each entry back to Pago.
        /// </summary>
        private ArrayList pagos = new ArrayList();

        /// <summary>
        /// Each payment's text is followed by a newline, the last one included; an empty list gives
        /// an empty string.
        /// </summary>
        public override string ToString()
        {
            string texto = "";
            string separador = "\n";
            for (short i = 0; i < this.Count; i = (short) (i + 1))
            {
                texto = texto + this[i].ToString() + separador;
            }
            return texto;
        }

        public int Count
        {
            get
            {
                return this.pagos.Count;
            }
        }

        /// <summary>
        /// Any index outside 0 to Count-1 shows a message box and returns null instead of throwing,
        /// so callers must check for null.
        /// </summary>
        public Pago this[int index]
        {
            get
            {
                if ((this.pagos.Count == 0) || (index >= this.pagos.Count))
                {
                    MessageBox.Show("No se encontró", "Información", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return null;
                }
                if (index < 0)
                {
                    MessageBox.Show("No se encontró", "Información", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return null;
                }
                return (Pago) this.pagos[index];
            }
            // Assigning null removes the entry at index. Any other value replaces the entry at
            // index, or is appended when index equals Count.
            set
            {
                // Index beyond Count, a negative index, or null at index Count shows a message
                // instead of changing the list.
                if ((index > this.pagos.Count) || (index < 0) || (value == null && index == this.pagos.Count))
                {
                    MessageBox.Show("No existe", "Información", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                else if (value == null)
                {
                    // ArrayList.Remove deletes the first entry equal to the one found at index, so
                    // when the same object is stored twice the earlier copy goes.
                    this.pagos.Remove(this.pagos[index]);
                }
                else if (index == this.pagos.Count)
                {
                    this.pagos.Add(value);
                }
                else
                {
                    this.pagos[index] = value;
                }
            }
        }
    }

    /// <summary>
    /// Order list with the same indexer rules as Pagos: a null assignment removes, and any other
    /// value replaces the entry at index or is appended at index Count.
    /// </summary>
    public class Pedidos
    {
        /// <summary>
        /// Holds Pedido objects; the indexer casts each entry back to Pedido.
        /// </summary>
        private ArrayList pedidos = new ArrayList();

        /// <summary>
        /// Each order's text is followed by a newline, the last one included; an empty list gives
        /// an empty string.
        /// </summary>
        public override string ToString()
        {
            string texto = "";
            string separador = "\n";
            for (short i = 0; i < this.Count; i = (short) (i + 1))
            {
                texto = texto + this[i].ToString() + separador;
            }
            return texto;
        }

        public int Count
        {
            get
            {
                return this.pedidos.Count;
            }
        }

        public Pedido this[int index]
        {
            get
            {
                // Any index outside 0 to Count-1 shows a message box and returns null rather than
                // throwing.
                if ((this.pedidos.Count == 0) || (index >= this.pedidos.Count))
                {
                    MessageBox.Show("No se encontró", "Información", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return null;
                }
                if (index < 0)
                {
                    MessageBox.Show("No se encontró", "Información", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return null;
                }
                return (Pedido) this.pedidos[index];
            }
            set
            {
                if ((index > this.pedidos.Count) || (index < 0) || (value == null && index == this.pedidos.Count))
                {
                    MessageBox.Show("No existe", "Información", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                else if (value == null)
                {
                    this.pedidos.Remove(this.pedidos[index]);
                }
                else if (index == this.pedidos.Count)
                {
                    this.pedidos.Add(value);
                }
                else
                {
                    this.pedidos[index] = value;
                }
            }
        }
    }

    /// <summary>
    /// Lists the cash registers; Sql gives code and description, while SqlTable adds type, credit
    /// and invoice columns. Both are set before ExecuteSearch runs, and the dialog is shown only
    /// afterwards.
    /// </summary>
    public class SearchCajas : SearchTable
    {
        public override void Show()
        {
            base.Sql = "SELECT COD_CAJ AS Código, DES_CAJ AS Descripción FROM tblCajas ORDER BY COD_CAJ;";
            base.SqlTable = "SELECT COD_CAJ AS Código, DES_CAJ AS Descripción, VEN_CAJ AS Tipo, CRE_CAJ AS Crédito, FAC_CAJ AS Factura FROM tblCajas ORDER BY COD_CAJ;";
            base.Table = "CAJAS";
            base.ExecuteSearch();
            base.form.ShowDialog();
        }

        public SearchCajas(string appPath, short companyId, string conexionBDEmpresas) : base(appPath, companyId, conexionBDEmpresas)
        {
        }
    }

    /// <summary>
    /// Leaves out sellers with COD_STS 2 and the seller coded BORR. The wider SqlTable query uses
    /// an inner join to tblRutas, so a seller whose route code has no match in tblRutas is missing
    /// from that listing.
    /// </summary>
    public class SearchCatalogoVendedoresActivos : SearchCatalogoVendedores
    {
        public override void Show()
        {
            base.Sql = "SELECT COD_VEN AS Código, NOM_VEN AS Descripción FROM tblVendedores WHERE (COD_STS<>2 AND COD_VEN<>'BORR') ORDER BY COD_VEN;";
            base.SqlTable = "SELECT COD_VEN AS Código, NOM_VEN AS Descripción, TEL_VEN AS Teléfono, DES_RUTA AS Ruta FROM tblVendedores INNER JOIN tblRutas ON tblVendedores.COD_RUTA=tblRutas.COD_RUTA WHERE (COD_STS<>2 AND COD_VEN<>'BORR') ORDER BY COD_VEN;";
            base.Table = "VENDEDORES";
            base.ExecuteSearch();
            base.form.ShowDialog();
        }

        public SearchCatalogoVendedoresActivos(string appPath, short companyId, string conexionBDEmpresas) : base(appPath, companyId, conexionBDEmpresas)
        {
        }
    }

    /// <summary>
    /// Lists stock entry documents of CON_GRL EALM within the dates picked in FechaIni and
    /// FechaFin.
    /// </summary>
    public class SearchDocumentoEntradas : SearchDocumentos
    {
        public override void Show()
        {
            base.conexionDelfinEmpresas = "";
            DataBase baseDatos = new DataBase(base.AppPath, base.companyId, base.conexionDelfinEmpresas);
            DateTime fechaInicial = base.FechaIni.Value;
            DateTime fechaFinal = base.FechaFin.Value;
            // The provider number selects which literal form GenerarFecha produces for both date
            // bounds.
            byte manejador = Convert.ToByte(baseDatos.ProviderNumber);
            // Sql stops at BETWEEN; the two bounds joined by AND go in SqlFecha and the ordering
            // in SqlOrder.
            base.Sql = "SELECT REF_MOV,FOL_GRL,FEC_MOV,COD_ALM,ALM_REF,COD_CON,DES_STS FROM tblGralAlmacen INNER JOIN tblStatMovim ON tblGralAlmacen.COD_STS=tblStatMovim.COD_STS WHERE CON_GRL ='EALM' AND FEC_MOV BETWEEN ";
            base.SqlFecha = MiteVo.Formatos.GenerarFecha(fechaInicial, manejador) + " AND " + MiteVo.Formatos.GenerarFecha(fechaFinal, manejador);
            base.SqlOrder = " ORDER BY FEC_MOV,FOL_GRL;";
            base.ExecuteSearch();
            base.form.ShowDialog();
        }

        /// <summary>
        /// Same search as Show, limited to one concept code, which is escaped before it goes inside
        /// the quotes.
        /// </summary>
        public void Show(string codigoConcepto)
        {
            base.conexionDelfinEmpresas = "";
            DataBase baseDatos = new DataBase(base.AppPath, base.companyId, base.conexionDelfinEmpresas);
            DateTime fechaInicial = base.FechaIni.Value;
            DateTime fechaFinal = base.FechaFin.Value;
            byte manejador = Convert.ToByte(baseDatos.ProviderNumber);
            base.Sql = "SELECT REF_MOV,FOL_GRL,FEC_MOV,COD_ALM,ALM_REF,COD_CON,DES_STS FROM tblGralAlmacen INNER JOIN tblStatMovim ON tblGralAlmacen.COD_STS=tblStatMovim.COD_STS WHERE (CON_GRL ='EALM' AND COD_CON='" + FunctionStatic.EscapaSql(codigoConcepto) + "') AND FEC_MOV BETWEEN ";
            base.SqlFecha = MiteVo.Formatos.GenerarFecha(fechaInicial, manejador) + " AND " + MiteVo.Formatos.GenerarFecha(fechaFinal, manejador);
            base.SqlOrder = " ORDER BY FEC_MOV,FOL_GRL;";
            base.ExecuteSearch();
            base.form.ShowDialog();
        }

        public SearchDocumentoEntradas(string appPath, short companyId, string conexionBDEmpresas) : base(appPath, companyId, conexionBDEmpresas)
        {
        }
    }

    /// <summary>
    /// Lists invoices dated within the chosen range, with status text joined from tblStatusDoc. The
    /// date bounds use the literal form for the current provider number.
    /// </summary>
    public class SearchDocumentoFacturas : SearchDocumentos
    {
        public override void Show()
        {
            base.conexionDelfinEmpresas = "";
            DataBase baseDatos = new DataBase(base.AppPath, base.companyId, base.conexionDelfinEmpresas);
            DateTime fechaInicial = base.FechaIni.Value;
            DateTime fechaFinal = base.FechaFin.Value;
            byte manejador = Convert.ToByte(baseDatos.ProviderNumber);
            base.Sql = "SELECT FEC_FAC,FOLIO_FAC,COD_USU,COD_CLI,TOT_DOC,DES_STS FROM tblFacturasEnc INNER JOIN tblStatusDoc ON tblFacturasEnc.STS_DOC=tblStatusDoc.COD_STS WHERE FEC_FAC BETWEEN ";
            base.SqlFecha = MiteVo.Formatos.GenerarFecha(fechaInicial, manejador) + " AND " + MiteVo.Formatos.GenerarFecha(fechaFinal, manejador);
            base.SqlOrder = " ORDER BY FEC_FAC,FOLIO_FAC;";
            base.ExecuteSearch();
            base.form.ShowDialog();
        }

        public SearchDocumentoFacturas(string appPath, short companyId, string conexionBDEmpresas) : base(appPath, companyId, conexionBDEmpresas)
        {
        }
    }

    /// <summary>
    /// The same query serves both Sql and SqlTable, so both listings show code and description
    /// only.
    /// </summary>
    public class SearchGruposArticulos : SearchTable
    {
        public override void Show()
        {
            base.Sql = "SELECT COD_GPO AS Código, DES_GPO AS Descripción FROM tblAgrupacionArt ORDER BY COD_GPO;";
            base.SqlTable = base.Sql;
            base.Table = "GRUPOS DE ARTÍCULOS";
            base.ExecuteSearch();
            base.form.ShowDialog();
        }

        public SearchGruposArticulos(string appPath, short companyId, string conexionBDEmpresas) : base(appPath, companyId, conexionBDEmpresas)
        {
        }
    }

    /// <summary>
    /// The same query serves both Sql and SqlTable, so both listings show code and description
    /// only.
    /// </summary>
    public class SearchImpuestos : SearchTable
    {
        public override void Show()
        {
            base.Sql = "SELECT COD_IMP AS Código, DES_IMP AS Descripción FROM tblImpuestos ORDER BY COD_IMP;";
            base.SqlTable = base.Sql;
            base.Table = "IMPUESTOS";
            base.ExecuteSearch();
            base.form.ShowDialog();
        }

        public SearchImpuestos(string appPath, short companyId, string conexionBDEmpresas) : base(appPath, companyId, conexionBDEmpresas)
        {
        }
    }

    /// <summary>
    /// Lists suppliers, optionally limited to names that contain the text given to the constructor.
    /// </summary>
    public class SearchProveedores : SearchTable
    {
        private string CodProv = "";
        private string SqlProv1 = "";
        private string SqlProv2 = "";

        public override void Show()
        {
            // A non-empty filter becomes a LIKE with % on both sides, so any supplier name
            // containing the text matches; the text is escaped first.
            if (this.CodProv.Length > 0)
            {
                this.SqlProv1 = " WHERE (NOM_PROV LIKE '%" + FunctionStatic.EscapaSql(this.CodProv) + "%')";
                this.SqlProv2 = " AND (NOM_PROV LIKE '%" + FunctionStatic.EscapaSql(this.CodProv) + "%')";
            }
            else
            {
                this.SqlProv1 = "";
                this.SqlProv2 = "";
            }
            // SqlProv1 sits between the table name and ORDER BY in both queries, so each listing
            // applies the same filter.
            base.Sql = "SELECT COD_PROV AS Código, NOM_PROV AS Descripción FROM tblCatProveedor" + this.SqlProv1 + " ORDER BY COD_PROV;";
            base.SqlTable = "SELECT COD_PROV AS Código, NOM_PROV AS Descripción, TEL1_PROV AS Teléfono, CONTACTO1 AS Contacto FROM tblCatProveedor" + this.SqlProv1 + " ORDER BY COD_PROV;";
            // The fragments are cleared once the queries are built; each call to Show rebuilds
            // them from CodProv.
            this.SqlProv1 = "";
            this.SqlProv2 = "";
            base.Table = "PROVEEDORES";
            base.ExecuteSearch();
            base.form.ShowDialog();
        }

        public SearchProveedores(string appPath, short companyId, string conexionBDEmpresas) : base(appPath, companyId, conexionBDEmpresas)
        {
        }

        public SearchProveedores(string appPath, string codProv, short companyId, string conexionBDEmpresas) : base(appPath, companyId, conexionBDEmpresas)
        {
            this.CodProv = codProv;
        }
    }

    /// <summary>
    /// Lists only concepts whose movement type is FACT, with their current folio, sorted by type
    /// description and then code.
    /// </summary>
    public class SearchSeriesFacturas : SearchTable
    {
        public override void Show()
        {
            base.Sql = "SELECT COD_CON AS Código, DES_CON AS Descripción, TIP_MOV AS Tipo, FOL_CON AS Folio FROM tblTipoConcepto INNER JOIN tblConceptos ON tblTipoConcepto.COD_TIP=tblConceptos.TIP_MOV WHERE TIP_MOV='FACT' ORDER BY DES_TIP,COD_CON;";
            base.SqlTable = base.Sql;
            base.Table = "SERIES DE FACTURAS";
            base.ExecuteSearch();
            base.form.ShowDialog();
        }

        public SearchSeriesFacturas(string appPath, short companyId, string conexionBDEmpresas) : base(appPath, companyId, conexionBDEmpresas)
        {
        }
    }

    /// <summary>
    /// A numeric code paired with a description, with no behavior.
    /// </summary>
    public class TipoVendedor
    {
        private short codigo;
        private string descripcion;

        public short Codigo
        {
            get
            {
                return this.codigo;
            }
            set
            {
                this.codigo = value;
            }
        }

        public string Descripcion
        {
            get
            {
                return this.descripcion;
            }
            set
            {
                this.descripcion = value;
            }
        }
    }
}
