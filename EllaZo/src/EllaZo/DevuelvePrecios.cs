/*
 * Works out the selling price of one article line for a given customer, unit and price list. The
 * results are kept in static fields that the getter methods return. DevuelvePrecio resolves the
 * article, checks its warehouse types and reads the unit's prices and costs. It publishes these as
 * named symbols through EvalModificarSimbolo. Unless the EsTiempoAire validation matches, it then
 * weighs list, customer, volume and offer prices to pick the final price, which
 * CalculaPrecios_Impuestos splits into net price and tax amounts. The helpers read static fields
 * that DevuelvePrecio sets first, so the values reflect the most recent call in the process.
 */
using System;
using System.Data;
using System.Windows.Forms;
using PS_Conexiones;
using PS_PoliticasPrecios;
using PS_ValidarArticulo;
using MiteVo;
using System.Data.Common;

namespace EllaZo
{
    /// <summary>
    /// All state is static, so there is one set of results per process and each call to
    /// DevuelvePrecio overwrites the previous one. The getters below only return what the last call
    /// left in the fields.
    /// </summary>
    class DevuelvePrecios
    {
        /// <summary>
        /// Read by CalculaPrecios_Impuestos to choose the tax split and by the customer and offer
        /// helpers when they recalculate prices. DevuelvePrecio loads it from the article
        /// definition.
        /// </summary>
        static bool bImpuestoGravable;
        static bool bImpuesto1EsIntegrado;
        static bool bImpuesto2EsIntegrado;
        /// <summary>
        /// Loaded from the article definition but not read anywhere else in this class.
        /// </summary>
        static bool bArticuloGeneraPuntos;
        static bool bArticuloEstaOfertado;

        /// <summary>
        /// Copied from the article, but forced to 1 when the article's margin is zero. It is
        /// published to the evaluator as the MB symbol.
        /// </summary>
        static int iCodigoMonedaArticulo;
        static int iCodigoImpuesto1;
        static int iCodigoImpuesto2;

        /// <summary>
        /// Copy of the quantity passed to the last DevuelvePrecio call; it is not changed
        /// afterwards.
        /// </summary>
        static decimal cCantidadArticulo;
        /// <summary>
        /// Price with taxes read from the unit row, after conversion by the exchange rate. It is
        /// the base for the discount percentage stored in cDescuentoAplicado.
        /// </summary>
        static decimal cPrecioAntesOferta;
        /// <summary>
        /// Final prices, set only by CalculaPrecios_Impuestos from what
        /// RecalcularPrecioPorParametros returns. Both are zero when the chosen price was zero.
        /// </summary>
        static decimal cPrecioConImpuesto;
        static decimal cPrecioSinImpuesto;
        /// <summary>
        /// Fixed tax amount per unit, converted by the exchange rate. When it is above zero,
        /// discounts and offer prices are worked on the price with taxes instead of the price
        /// without taxes.
        /// </summary>
        static decimal cImpuestoPorImporte;
        /// <summary>
        /// Percentage by which the final price with taxes sits below cPrecioAntesOferta, clamped at
        /// zero. It is assigned only in the non-EsTiempoAire branch.
        /// </summary>
        static decimal cDescuentoAplicado;
        /// <summary>
        /// Customer discount percentage, kept only when the customer price wins the comparison
        /// against offers. It is set to zero when an offer or plain list price is used.
        /// </summary>
        static decimal cDescuentoDelCliente;
        static decimal cPorcentajeImpuesto1;
        static decimal cPorcentajeImpuesto2;
        /// <summary>
        /// Multiplier applied to every amount read from the unit, volume and list tables. It
        /// converts the stored amounts into the currency used for the sale.
        /// </summary>
        static decimal cTipoDeCambioArticulo;
        static decimal cPrecioMaximoPublico;

        /// <summary>
        /// Tax amounts per unit split out by CalculaPrecios_Impuestos, each rounded to four
        /// decimals.
        /// </summary>
        static decimal cImpuestoRegistrado1;
        static decimal cImpuestoRegistrado2;

        static string sCodigo1Articulo;
        static string sDescripcion1Articulo;
        static string sUnidadActual;
        /// <summary>
        /// Code of the offer that gave the lowest price in the last offer search. It is empty when
        /// no offer applied.
        /// </summary>
        static string sCodigoOferta;

        /// <summary>
        /// Returns the flag that decides whether tax 1 is computed on top of tax 2 in
        /// CalculaPrecios_Impuestos.
        /// </summary>
        public static bool Impuesto1Gravable()
        { return bImpuestoGravable; }

        public static bool ArticuloEstaOfertado()
        { return bArticuloEstaOfertado; }

        public static int CodigoMonedaArticulo()
        { return iCodigoMonedaArticulo; }

        public static decimal CantidadDelArticulo()
        { return cCantidadArticulo; }

        public static decimal PrecioAntesDeOferta()
        { return cPrecioAntesOferta; }

        public static decimal PrecioConImpuestos()
        { return cPrecioConImpuesto; }

        public static decimal PrecioSinImpuestos()
        { return cPrecioSinImpuesto; }

        public static decimal ImpuestoEnImporte()
        { return cImpuestoPorImporte; }

        public static decimal DescuentoAplicadoAlPrecio()
        { return cDescuentoAplicado; }

        public static decimal DescuentoDelCliente()
        { return cDescuentoDelCliente; }

        public static decimal PorcentajeImpuesto1()
        { return cPorcentajeImpuesto1; }

        public static decimal PorcentajeImpuesto2()
        { return cPorcentajeImpuesto2; }

        public static decimal TipoDeCambioArticulo()
        { return cTipoDeCambioArticulo; }

        public static decimal PrecioMaximoPublico()
        { return cPrecioMaximoPublico; }

        public static decimal ImpuestoRegistrado1()
        { return cImpuestoRegistrado1; }

        public static decimal ImpuestoRegistrado2()
        { return cImpuestoRegistrado2; }

        public static string Codigo1Articulo()
        { return sCodigo1Articulo; }

        public static string Descripcion1Articulo()
        { return sDescripcion1Articulo; }

        public static string UnidadActual()
        { return sUnidadActual; }

        public static string OfertaAplicada()
        { return sCodigoOferta; }

        /// <summary>
        /// Main entry point. It returns 0 on success. It returns 1 for an unknown article or a
        /// closed connection, 2 when the article is not in the warehouse, 3 when no base unit row
        /// exists, 4 when the requested unit is not defined, and 5 when the offer step reports
        /// failure. Apart from code 3, each error shows a message box. sCodigoDelClienteActual is
        /// by reference, so an empty code comes back as PUBLIC. bSumarCantidad reports whether
        /// Partidas already held the same article and unit.
        /// </summary>
        public static byte DevuelvePrecio(ref string sCodigoDelClienteActual, string sCodigoDelArticuloActual,
            decimal cCantidadDelArticulo, string sUnidadSalida, int iCodLista,
            ref LansaNixDLL.LansaNix DelfinDll, ref string sCadenaConexion, byte MotorDeDatos,
            Array Partidas, ref bool bSumarCantidad)
        {
            bool bArticuloEsValido, bModuloDeAlmacenActivo = false;
            byte iCodigoDeRegreso = 0;
            decimal cPrecioLista, cPrecioIncluido, cDescuento, cComision;
            decimal cMargenDeUtilidad = 0;
            DataTable TablaDatos = new DataTable();
            DataTable TablaDatos1 = new DataTable();

            cPrecioAntesOferta = 0;
            bArticuloEstaOfertado = false;
            cCantidadArticulo = cCantidadDelArticulo;

            // PUBLIC is the marker the customer and offer helpers use to skip customer-specific
            // pricing and group checks.
            if (sCodigoDelClienteActual.Length == 0) sCodigoDelClienteActual = "PUBLIC";

            //------ Se valida el artículo, así como su unidad definida

            PS_ValidarArticulo.clsArticulos MiValidador = new PS_ValidarArticulo.clsArticulos();
            // The principal code returned here keys every later lookup on COD1_ART. The code as
            // passed is still used for the barcode lookup, the SumarCantidad and EsTiempoAire
            // checks and the tax recalculation.
            string sArticuloEnTurno = MiValidador.CodigoPrincipalDelArticulo(sCadenaConexion,
                sCodigoDelArticuloActual, false, false);
            MiValidador = null;

            PS_PoliticasPrecios.clsArticulo MiArticulo = new PS_PoliticasPrecios.clsArticulo();
            string sArticuloDefinido = sArticuloEnTurno;
            // DefinicionArticulo fills the article properties read below. When it reports the
            // article as invalid, those values are still copied into the static fields before the
            // early return.
            bArticuloEsValido = MiArticulo.DefinicionArticulo(sCadenaConexion, ref sArticuloDefinido);
            sCodigo1Articulo = MiArticulo.CodigoPrincipalArticulo;
            sDescripcion1Articulo = MiArticulo.Descripcion1Articulo;
            cTipoDeCambioArticulo = MiArticulo.TipoDeCambio;
            iCodigoMonedaArticulo = MiArticulo.CodigoDeMoneda;
            cMargenDeUtilidad = MiArticulo.MargenDeUtilidad;
            // A zero margin forces the currency code to 1. This overrides what the article
            // definition gave, and it happens before the value is stored and before it is
            // published as MB.
            if (cMargenDeUtilidad == 0) iCodigoMonedaArticulo = 1;
            cPorcentajeImpuesto1 = MiArticulo.PorcentajeImpuesto1;
            cPorcentajeImpuesto2 = MiArticulo.PorcentajeImpuesto2;
            iCodigoImpuesto1 = MiArticulo.CodigoImpuesto1;
            iCodigoImpuesto2 = MiArticulo.CodigoImpuesto2;
            bImpuestoGravable = MiArticulo.Impuesto1Gravable;
            bImpuesto1EsIntegrado = MiArticulo.Impuesto1Integrado;
            bImpuesto2EsIntegrado = MiArticulo.Impuesto2Integrado;
            bArticuloGeneraPuntos = MiArticulo.ArticuloGeneraPuntos;
            DateTime dFechaUltimaCompra, dFechaCambioDePrecio, dFechaDeAlta;

            dFechaUltimaCompra = MiArticulo.FechaDeUltimaCompra;
            dFechaCambioDePrecio = MiArticulo.FechaDeCambioDePrecio;
            dFechaDeAlta = MiArticulo.FechaDeAlta;
            // The three dates are taken before the object is released because they are only
            // published later, as OLE Automation day numbers.
            MiArticulo = null;

            if (!bArticuloEsValido)
            {
                MessageBox.Show("Artículo no Encontrado", "ARTÍCULOS", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                iCodigoDeRegreso = 1;
                return iCodigoDeRegreso;
            }

            DbConnection ConexionDB = null;

            // The connection is opened once here and shared by every helper that queries the
            // database. Each exit path after this point closes it.
            ConexionDB = Conexiones.Conexion(sCadenaConexion, MotorDeDatos);

            if (ConexionDB.State == System.Data.ConnectionState.Closed)
            {
                MessageBox.Show("No se pudo realizar la conexión con la base de datos", "ARTÍCULOS",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                iCodigoDeRegreso = 1;
                return iCodigoDeRegreso;
            }

            //---- El siguiente código sirve para determina si el artículo pertenece al almacén.
            //---- Se ha nombrado línea a los almacenes.
            //---- Sí no está definido en que almacén (línea), por omisión está activado.

            TablaDatos = Conexiones.DevuelveDataTable(ConexionDB,
                "SELECT COD_TIP FROM tblArtTiposAlmacen WHERE COD1_ART= '" + TextoSql(sArticuloEnTurno) + "'");

            //--- 0 es una municion
            //--- 1 es red
            //--- 2 son polizas
            //--- 3 nunca se han asociados a almacenes
            //--- 4 y más son otros tipos de almacenes de acuerdo al sistema

            if (TablaDatos.Rows.Count != 0)
            {
                // Any single row with COD_TIP 1 or above 3 enables the article, even if other rows
                // hold other types. For example, rows 0 and 4 enable it, and rows 0 and 2 do not.
                for (int i = 0; i < TablaDatos.Rows.Count; i++)
                {
                    if (Convert.ToInt32(TablaDatos.Rows[i]["COD_TIP"].ToString()) == 1 ||
                        Convert.ToInt32(TablaDatos.Rows[i]["COD_TIP"].ToString()) > 3) bModuloDeAlmacenActivo = true;
                }
            }
            else
                bModuloDeAlmacenActivo = true;

            // An article with no warehouse type rows counts as active, so only articles whose rows
            // are all of types 0, 2 or 3 are rejected here.
            TablaDatos.Clear();

            if (!bModuloDeAlmacenActivo)
            {
                MessageBox.Show("El Artículo no pertenece al almacén", "Artículos",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                iCodigoDeRegreso = 2;
                ConexionDB.Close();
                return iCodigoDeRegreso;
            }

            //--- Se obtienen los precios del artículo, de acuerdo a la unidad de inventario
            //--- Si la unidad esta definida.

            string PI1 = "I1";
            string PI2 = "I2";
            string SMA = "MU";
            string SMB = "MB";
            // The tax percentages, margin and currency code are turned into text with the current
            // culture's number format before being published under the names I1, I2, MU and MB.
            string Txt1 = Convert.ToString(cPorcentajeImpuesto1);
            string Txt2 = Convert.ToString(cPorcentajeImpuesto2);
            string Txt3 = Convert.ToString(cMargenDeUtilidad);
            string Txt4 = Convert.ToString(iCodigoMonedaArticulo);

            DelfinDll.EvalModificarSimbolo(ref PI1, ref Txt1);
            DelfinDll.EvalModificarSimbolo(ref PI2, ref Txt2);
            DelfinDll.EvalModificarSimbolo(ref SMA, ref Txt3);
            DelfinDll.EvalModificarSimbolo(ref SMB, ref Txt4);

            double fecha;
            // ToOADate gives the date as a double counting days since the OLE Automation epoch, so
            // date symbols can be compared as numbers in the formulas.
            fecha = dFechaUltimaCompra.ToOADate();
            string FUCA = "FUCA";
            string Texto = Convert.ToString(fecha);
            DelfinDll.EvalModificarSimbolo(ref FUCA, ref Texto);
            fecha = dFechaCambioDePrecio.ToOADate();
            string FUCP = "FUCP";
            Texto = Convert.ToString(fecha);
            DelfinDll.EvalModificarSimbolo(ref FUCP, ref Texto);

            fecha = dFechaDeAlta.ToOADate();
            string FAA = "FAA";
            Texto = Convert.ToString(fecha);
            DelfinDll.EvalModificarSimbolo(ref FAA, ref Texto);

            // With no unit requested, the row for the exact code as scanned is tried first. When
            // several rows match, the smallest EQV_UND is taken, because the query orders by it
            // and only row 0 is read. If none match, the row with equivalence 1 for the principal
            // code is used. If that is also missing, the call ends with code 3 and shows no
            // message.
            if (sUnidadSalida.Trim().Length == 0)
            {
                TablaDatos1 = Conexiones.DevuelveDataTable(ConexionDB,
                    "SELECT PRE_UND,PRE_IVA,COD_UND,EQV_UND,COS_PRO,COS_UCO,COS_REP,IMPTO_IMP,PRE_MAX,POR_DES,POR_COM FROM tblUndCosPreArt WHERE (COD_BARRAS='"
                    + TextoSql(sCodigoDelArticuloActual) + "') ORDER BY EQV_UND;");
                if (TablaDatos1.Rows.Count == 0)
                {
                    TablaDatos1.Clear();
                    TablaDatos1 = Conexiones.DevuelveDataTable(ConexionDB,
                        "SELECT PRE_UND,PRE_IVA,COD_UND,EQV_UND,COS_PRO,COS_UCO,COS_REP,IMPTO_IMP,PRE_MAX,POR_DES,POR_COM FROM tblUndCosPreArt WHERE ((COD1_ART='"
                        + TextoSql(sArticuloEnTurno) + "') AND EQV_UND=1);");
                    if (TablaDatos1.Rows.Count == 0)
                    {
                        iCodigoDeRegreso = 3;
                        TablaDatos1.Clear();
                        ConexionDB.Close();
                        return iCodigoDeRegreso;
                    }

                }
            }
            else
            {
                // A requested unit must exist for the principal code. Otherwise the user is warned
                // and the call ends with code 4.
                TablaDatos1 = Conexiones.DevuelveDataTable(ConexionDB,
                    "SELECT PRE_UND,PRE_IVA,COD_UND,EQV_UND,COS_PRO,COS_UCO,COS_REP,IMPTO_IMP,PRE_MAX,POR_DES,POR_COM FROM tblUndCosPreArt WHERE ((COD1_ART='"
                    + TextoSql(sArticuloEnTurno) + "') AND COD_UND='" + TextoSql(sUnidadSalida) + "');");
                if (TablaDatos1.Rows.Count == 0)
                {
                    MessageBox.Show("Unidad inventariable no definida", "UNIDADES", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    iCodigoDeRegreso = 4;
                    TablaDatos1.Clear();
                    ConexionDB.Close();
                    return iCodigoDeRegreso;
                }
            }


            //--- Se realizan los cálculos para determinar los descuentos para utilidad y bonificación (comisión)

            cPrecioLista = Convert.ToDecimal(TablaDatos1.Rows[0]["PRE_UND"].ToString()) * cTipoDeCambioArticulo;
            cPrecioIncluido = Convert.ToDecimal(TablaDatos1.Rows[0]["PRE_IVA"].ToString()) * cTipoDeCambioArticulo;
            cImpuestoPorImporte = Convert.ToDecimal(TablaDatos1.Rows[0]["IMPTO_IMP"].ToString()) * cTipoDeCambioArticulo;
            cDescuento = Convert.ToDecimal(TablaDatos1.Rows[0]["POR_DES"].ToString()) * cTipoDeCambioArticulo;
            cComision = Convert.ToDecimal(TablaDatos1.Rows[0]["POR_COM"].ToString()) * cTipoDeCambioArticulo;

            //--- Se coloca el precio con impuesto para calcular los descuentos
            cPrecioAntesOferta = cPrecioIncluido;

            // The unit is filled in from the row that was found, so later queries and
            // sUnidadActual use a concrete unit code.
            if (sUnidadSalida.Length == 0) sUnidadSalida = TablaDatos1.Rows[0]["COD_UND"].ToString();

            string PL = "PL";
            // PL holds the price with taxes when the unit carries a fixed tax amount, and the
            // price without taxes otherwise. The offer formulas work on the same basis.
            if (cImpuestoPorImporte > 0)
            {
                string PLO = Convert.ToString(cPrecioIncluido);
                DelfinDll.EvalModificarSimbolo(ref PL, ref PLO);
            }
            else
            {
                string PLO = Convert.ToString(cPrecioLista);
                DelfinDll.EvalModificarSimbolo(ref PL, ref PLO);
            }
            string PI = "PI";
            string Text = Convert.ToString(cPrecioIncluido);
            DelfinDll.EvalModificarSimbolo(ref PI, ref Text);

            cPrecioMaximoPublico = Convert.ToDecimal(TablaDatos1.Rows[0]["PRE_MAX"].ToString()) * cTipoDeCambioArticulo;

            string PMP = "PMP";
            string TEXT = "";
            // A positive maximum public price is passed through PrecioModificadoConImpuesto, and
            // its PrecioSinImpuesto result replaces the value before it is published as PMP. A
            // zero or negative maximum is published as 0.
            if (cPrecioMaximoPublico > 0)
            {
                clsPrecios Ejecutar;
                Ejecutar = new clsPrecios();
                Ejecutar.PrecioModificadoConImpuesto(ref sCadenaConexion,
                    ref TEXT, ref sCodigoDelArticuloActual, ref sUnidadSalida,
                    ref cPrecioLista, ref cImpuestoPorImporte, ref cPrecioMaximoPublico,
                    false, false, false);

                cPrecioMaximoPublico = Ejecutar.PrecioSinImpuesto;
            }
            else
            {
                cPrecioMaximoPublico = 0;
            }


            string PMPO = Convert.ToString(cPrecioMaximoPublico);
            DelfinDll.EvalModificarSimbolo(ref PMP, ref PMPO);

            string DA = "DA";
            string Texto1 = Convert.ToString(cDescuento);
            DelfinDll.EvalModificarSimbolo(ref DA, ref Texto1);

            string CA = "CA";
            string Texto2 = Convert.ToString(cComision);
            DelfinDll.EvalModificarSimbolo(ref CA, ref Texto2);

            //--- Si existe costo promedio, se asigna.

            if (TablaDatos1.Rows[0]["COS_PRO"].ToString() != "" || TablaDatos1.Rows[0]["COS_PRO"] != null)
            {
                string CP = "CP";
                string CP1 = TablaDatos1.Rows[0]["COS_PRO"].ToString();
                DelfinDll.EvalModificarSimbolo(ref CP, ref CP1);
            }

            //--- Si existe costo de reposición, se asigna.

            if (TablaDatos1.Rows[0]["COS_REP"].ToString() != "" || TablaDatos1.Rows[0]["COS_REP"] != null)
            {
                string CR = "CR";
                string CR1 = TablaDatos1.Rows[0]["COS_REP"].ToString();
                DelfinDll.EvalModificarSimbolo(ref CR, ref CR1);
            }

            //--- Si existe costo de última compra, se asigna.

            if (TablaDatos1.Rows[0]["COS_UCO"].ToString() != "" || TablaDatos1.Rows[0]["COS_UCO"] != null)
            {
                string CUC = "CUC";
                string CUC1 = TablaDatos1.Rows[0]["COS_UCO"].ToString();
                DelfinDll.EvalModificarSimbolo(ref CUC, ref CUC1);
            }


            // The unit's equivalence is saved before the table is cleared. The offer search uses
            // it as an alternative unit code when matching tblOfertasUni rows.
            string sEquivalenciaDeLaUnidad = TablaDatos1.Rows[0]["EQV_UND"].ToString().Trim();
            TablaDatos1.Clear();

            sUnidadActual = sUnidadSalida;

            //---------- Se realiza el cálculo de descuentos y precios

            MiValidador = new clsArticulos();
            // When the article passes the EsTiempoAire validation, the whole list, customer,
            // volume and offer block is skipped. The unit's own price with taxes then goes
            // straight to the tax calculation, and cDescuentoAplicado and cDescuentoDelCliente are
            // left as they were.
            bool bEsTiempoAire = MiValidador.ValidarArticulo(sCadenaConexion, sCodigoDelArticuloActual, 
                PSValidacionDeArticulo.EsTiempoAire, false, false);

            if (!bEsTiempoAire)
            {
                decimal cPrecioListaOferta, cPrecioListaConImpuestoOferta;
                decimal cPrecioListaClienteOferta, cPrecioListaConImpuestoClienteOferta;
                decimal cDescuentoDelClienteTMP = 0;

                //Evaluar, si el descuento del cliente si debe ser aplicado

                cPrecioListaOferta = cPrecioLista;
                cPrecioListaConImpuestoOferta = cPrecioIncluido;

                // The list price is applied to copies of the base prices. Those copies then feed
                // the customer discount, so the customer discount applies on top of the list
                // price.
                DevuelvePrecioDeLista(ConexionDB, sArticuloEnTurno, sUnidadSalida, iCodLista, ref cPrecioListaOferta,
                    ref cPrecioListaConImpuestoOferta, cTipoDeCambioArticulo);

                cPrecioListaClienteOferta = cPrecioListaOferta;
                cPrecioListaConImpuestoClienteOferta = cPrecioListaConImpuestoOferta;

                cDescuentoDelClienteTMP = 0;

                // The customer helper reads the tax fields set above from the article definition,
                // so it has to run after them.
                DevuelvePrecioDelCliente(ConexionDB, ref DelfinDll, sCodigoDelClienteActual,
                    ref cPrecioListaClienteOferta, ref cPrecioListaConImpuestoClienteOferta, 
                    ref cDescuentoDelClienteTMP);

                // Adds up the quantity of the same article and unit already in Partidas. The offer
                // search uses that total to enforce per-offer limits.
                decimal cPrecioTMP = SumarCantidad(sCadenaConexion, sArticuloEnTurno, sUnidadSalida,
                    Partidas, ref bSumarCantidad);

                decimal cPrecioListaDeMayoreo = 0;
                decimal cPrecioListaConImpuestoDeMayoreo = 0;

                // Volume prices are considered only for more than one unit. The tiers are sorted
                // from largest to smallest CAN_VOL; of the tiers the quantity reaches, the one with
                // the lowest price without taxes is used.
                if (cCantidadDelArticulo > 1)
                {
                    TablaDatos = Conexiones.DevuelveDataTable(ConexionDB,
                        "SELECT PRE_ART,PRE_IVA,CAN_VOL FROM tblPrecVolum WHERE COD1_ART='" + TextoSql(sArticuloEnTurno) +
                        "' AND COD_UND='" + TextoSql(sUnidadSalida) + "' ORDER BY CAN_VOL DESC;");
                    if (TablaDatos.Rows.Count != 0)
                    {
                        // The first row has the largest CAN_VOL. When the quantity reaches it, its
                        // price seeds the comparison.
                        if (cCantidadDelArticulo >=
                            Convert.ToDecimal(TablaDatos.Rows[0]["CAN_VOL"].ToString()))
                        {
                            cPrecioListaDeMayoreo = Convert.ToDecimal(TablaDatos.Rows[0]["PRE_ART"].ToString()) *
                                cTipoDeCambioArticulo;
                            cPrecioListaConImpuestoDeMayoreo =
                                Convert.ToDecimal(TablaDatos.Rows[0]["PRE_IVA"].ToString()) *
                                cTipoDeCambioArticulo;
                        }

                        // Each reached tier replaces the current price if none is set yet or if
                        // its converted price is lower. For example, with tiers 10 at 8, 5 at 9
                        // and 2 at 7.5, a quantity of 6 skips 10, takes 9 from tier 5, then 7.5
                        // from tier 2.
                        for (int i = 0; i < TablaDatos.Rows.Count; i++)
                        {
                            if (cCantidadDelArticulo >=
                                    Convert.ToDecimal(TablaDatos.Rows[i]["CAN_VOL"].ToString()) &&
                                (cPrecioListaDeMayoreo == 0 || cPrecioListaDeMayoreo >
                                Convert.ToDecimal(TablaDatos.Rows[i]["PRE_ART"].ToString()) * cTipoDeCambioArticulo))
                            {
                                cPrecioListaDeMayoreo = Convert.ToDecimal(TablaDatos.Rows[i]["PRE_ART"].ToString()) *
                                    cTipoDeCambioArticulo;
                                cPrecioListaConImpuestoDeMayoreo =
                                    Convert.ToDecimal(TablaDatos.Rows[i]["PRE_IVA"].ToString()) *
                                    cTipoDeCambioArticulo;
                                Convert.ToDecimal(TablaDatos.Rows[0]["CAN_VOL"].ToString());
                            }
                        }
                    }
                }

                decimal OfertaPorCantidad = 0;
                decimal OfertaPorCantidadConImpuesto = 0;

                // The offer search starts again from the unit's own prices, not from the
                // list-price copies that were modified before. The list price therefore only
                // reaches the result through the customer price.
                cPrecioListaOferta = cPrecioLista;
                cPrecioListaConImpuestoOferta = cPrecioIncluido;

                // The variable is reused to hold the offer helper's return value. A false result
                // ends the call with code 5.
                bEsTiempoAire = DevuelvePrecioDeOferta(ConexionDB, MotorDeDatos, DelfinDll, sCodigoDelClienteActual, 
                    sArticuloEnTurno, cCantidadDelArticulo,
                    sUnidadSalida, sEquivalenciaDeLaUnidad, cPrecioTMP,
                    ref cPrecioListaOferta, ref cPrecioListaConImpuestoOferta);

                if (!bEsTiempoAire)
                {
                    iCodigoDeRegreso = 5;
                    ConexionDB.Close();
                    return iCodigoDeRegreso;
                }

                // A volume price replaces the offer only when it is positive and cheaper. With no
                // offer, the volume price is taken as is, and it may be zero.
                if (cPrecioListaOferta > 0)
                {
                    if (cPrecioListaDeMayoreo < cPrecioListaOferta && cPrecioListaDeMayoreo > 0)
                    {
                        cPrecioListaOferta = cPrecioListaDeMayoreo;
                        cPrecioListaConImpuestoOferta = cPrecioListaConImpuestoDeMayoreo;
                    }
                }
                else
                {
                    cPrecioListaOferta = cPrecioListaDeMayoreo;
                    cPrecioListaConImpuestoOferta = cPrecioListaConImpuestoDeMayoreo;
                }

                // The offer or volume price wins only when it is positive and below the customer
                // price. Otherwise the customer price and its discount are used. For example, an
                // offer of 90 against a customer price of 95 gives 90.
                if (cPrecioListaOferta > 0 && cPrecioListaOferta < cPrecioListaClienteOferta)
                {
                    OfertaPorCantidad = cPrecioListaOferta;
                    OfertaPorCantidadConImpuesto = cPrecioListaConImpuestoOferta;
                }
                else
                {
                    OfertaPorCantidad = cPrecioListaClienteOferta;
                    OfertaPorCantidadConImpuesto = cPrecioListaConImpuestoClienteOferta;
                    cDescuentoDelCliente = cDescuentoDelClienteTMP;
                }

                // With neither offer nor volume price, the customer price is used and the customer
                // discount is set back to zero. This undoes the assignment just made above.
                if (cPrecioListaOferta == 0)
                {
                    cPrecioLista = cPrecioListaClienteOferta;
                    cPrecioIncluido = cPrecioListaConImpuestoClienteOferta;
                    cDescuentoDelCliente = 0;
                }
                else
                {
                    // For list 0 or 1 with no customer discount, the offer or volume price is used
                    // directly. Otherwise the lower of offer and customer price chosen above is
                    // used.
                    if (iCodLista <= 1 && cDescuentoDelClienteTMP == 0)
                    {
                        cPrecioLista = cPrecioListaOferta;
                        cPrecioIncluido = cPrecioListaConImpuestoOferta;
                        cDescuentoDelCliente = 0;
                    }
                    else
                    {
                        cPrecioLista = OfertaPorCantidad;
                        cPrecioIncluido = OfertaPorCantidadConImpuesto;
                    }
                }

                if (cPrecioAntesOferta != 0)
                {
                    // Worked example: a price of 116 before offers and a final 104.4 gives (116 −
                    // 104.4) × 100 / 116 = 10 percent. With a zero base the division is skipped
                    // and the field keeps its previous value.
                    cDescuentoAplicado = ((cPrecioAntesOferta - cPrecioIncluido) * 100) / cPrecioAntesOferta;
                }

                // A final price above the starting price, for example a higher list price for a
                // list above 1, would give a negative percentage, which is clamped to zero here.
                if (cDescuentoAplicado < 0) cDescuentoAplicado = 0;

            }

            // ---------- Se realiza el cálculo de impuestos

            CalculaPrecios_Impuestos(sCadenaConexion,
                sCodigoDelArticuloActual, sUnidadSalida, cPrecioIncluido,
                cImpuestoPorImporte, cPorcentajeImpuesto1, cPorcentajeImpuesto2, bImpuestoGravable,
                bImpuesto1EsIntegrado, bImpuesto2EsIntegrado);

            TablaDatos = null;
            TablaDatos1 = null;
            ConexionDB.Close();

            return iCodigoDeRegreso;
        }

        /// <summary>
        /// Splits a price that includes taxes into the net price and the tax amounts. It then hands
        /// those figures to RecalcularPrecioPorParametros for the final prices. It returns false
        /// and zeroes both final prices when the given price is zero. The registered tax amounts
        /// are reset to zero before anything else, so a zero price leaves them at zero.
        /// </summary>
        internal static bool CalculaPrecios_Impuestos(string sCadenaDeConexionPS, string sCodArticuloPrincipal, 
            string sUnidad, decimal cPrecioFijoConImpuesto, decimal cImpuestoEnImporte, 
            decimal cPorcentImpuesto1, decimal cPorcentImpuesto2,
            bool bImpuesto1Gravable, bool bImpuesto1Integrado, bool bImpuesto2Integrado)
        {

            PS_PoliticasPrecios.clsPrecios EjecutarI;

            cImpuestoRegistrado1 = 0;
            cImpuestoRegistrado2 = 0;

            // The parameters overwrite the static tax settings, so the getters report exactly the
            // values used in this calculation.
            cPorcentajeImpuesto1 = cPorcentImpuesto1;
            cPorcentajeImpuesto2 = cPorcentImpuesto2;
            bImpuestoGravable = bImpuesto1Gravable;
            bImpuesto1EsIntegrado = bImpuesto1Integrado;
            bImpuesto2EsIntegrado = bImpuesto2Integrado;
            cImpuestoPorImporte = cImpuestoEnImporte;

            decimal I1 = 0, I2 = 0, Prec = 0, TIVA = 0;

            Prec = cPrecioFijoConImpuesto;

            if (Prec == 0)
            {
                I1 = 0;
                I2 = 0;
                cPrecioSinImpuesto = 0;
                cPrecioConImpuesto = 0;
                return false;
            }

            I1 = cPorcentajeImpuesto1 / 100;
            I2 = cPorcentajeImpuesto2 / 100;
            // The fixed tax amount is taken out before the percentages are removed and added back
            // afterwards. Percentage taxes are therefore never charged on it.
            Prec = Prec - cImpuestoPorImporte;

            if (!bImpuestoGravable)
            {
                // When tax 1 is not flagged, both taxes apply to the same base. For example, 127.6
                // with 16 and 10 percent gives a base of 127.6 / 1.26 = 101.2698, with I1 =
                // 16.2032 and I2 = 10.1270. Each step is rounded to four decimals by formatting
                // and parsing back.
                TIVA = Prec / ((1 + I1) + I2);
                TIVA = Convert.ToDecimal(string.Format("{0:##0.0000}", TIVA));
                I1 = TIVA * I1;
                I2 = TIVA * I2;
                I1 = Convert.ToDecimal(string.Format("{0:##0.0000}", I1));
                I2 = Convert.ToDecimal(string.Format("{0:##0.0000}", I2));
            }
            else
            {
                // When tax 1 is flagged, the taxes compound, with tax 2 charged on the base plus
                // tax 1. For example, 127.6 with 16 and 10 percent gives 127.6 / 1.10 = 116.0000,
                // then 116 / 1.16 = 100.0000, I1 = 16.0000 and I2 = 11.6000.
                TIVA = Prec / (1 + I2);
                TIVA = Convert.ToDecimal(string.Format("{0:##0.0000}", TIVA));
                TIVA = TIVA / (1 + I1);
                TIVA = Convert.ToDecimal(string.Format("{0:##0.0000}", TIVA));
                I1 = TIVA * I1;
                I1 = Convert.ToDecimal(string.Format("{0:##0.0000}", I1));
                I2 = (TIVA + I1) * I2;
                I2 = Convert.ToDecimal(string.Format("{0:##0.0000}", I2));
            }

            cImpuestoRegistrado1 = I1;
            cImpuestoRegistrado2 = I2;

            // The fixed amount is added back to both the full price and the base, so the
            // recalculation receives the base including that amount as its price without taxes.
            Prec = Prec + cImpuestoPorImporte;
            TIVA = TIVA + cImpuestoPorImporte;

            EjecutarI = new PS_PoliticasPrecios.clsPrecios();
            EjecutarI.RecalcularPrecioPorParametros(sCadenaDeConexionPS, sCodArticuloPrincipal,
                Convert.ToDecimal(TIVA), Convert.ToDecimal(Prec), cImpuestoPorImporte, -1, -1);

            // The final prices and fixed amount come from the recalculation, not from the local
            // arithmetic above. Only the two registered tax amounts come from this method.
            cPrecioSinImpuesto = EjecutarI.PrecioSinImpuesto;
            cPrecioConImpuesto = EjecutarI.PrecioConImpuesto;
            cImpuestoPorImporte = EjecutarI.ImpuestoEnImporte;

            EjecutarI = null;

            return true;
        }

        /// <summary>
        /// Applies the customer's catalogue discount to the prices given by reference and publishes
        /// several customer symbols. It returns without changes for an empty or PUBLIC code and
        /// leaves everything untouched when the customer is not found. It reads
        /// cImpuestoPorImporte, the tax percentages and bImpuestoGravable from the static fields,
        /// so DevuelvePrecio must have set them for the same article first. cDescuentoDelCliente is
        /// written only when the stored discount is positive.
        /// </summary>
        static public void DevuelvePrecioDelCliente(DbConnection conexionDB, ref LansaNixDLL.LansaNix DelfinDll,
        string sCodigoDelCliente, ref decimal cPrecioSinImpuesto,
        ref decimal cPrecioConImpuesto, ref decimal cDescuentoDelCliente)
        {
            decimal cPrecioSI = 0, cPrecioCI = 0;
            double fecha = 0;
            DataTable TablaDatos = new DataTable();

            if (sCodigoDelCliente.Trim().Length == 0 || sCodigoDelCliente == "PUBLIC") return;

            // The incoming prices are kept so that both branches discount from the original values
            // while the by-reference outputs are being rewritten.
            cPrecioSI = cPrecioSinImpuesto;
            cPrecioCI = cPrecioConImpuesto;

            TablaDatos = Conexiones.DevuelveDataTable(conexionDB,
                "SELECT POR_DES,SAL_CLI,FEC_ING,FEC_UVEN,FEC_UPAG FROM tblCatClientes WHERE COD_CLI='" +
                TextoSql(sCodigoDelCliente) + "';");

            if (TablaDatos.Rows.Count != 0)
            {
                if (Convert.ToDouble(TablaDatos.Rows[0]["POR_DES"].ToString()) > 0)
                {
                    //--- se obtiene el precio antes de la oferta y con ello su descuento en porcentaje
                    cDescuentoDelCliente = Convert.ToDecimal(TablaDatos.Rows[0]["POR_DES"].ToString());

                    if (cDescuentoDelCliente > 0)
                    {
                        clsPrecios PrecioModificado = new clsPrecios();

                        // With a fixed tax amount, the discount is taken from the price with taxes
                        // and the net price is recalculated in mode 1. Otherwise it is taken from
                        // the net price and the price with taxes is recalculated in mode 0. For
                        // example, 10 percent on 116 gives 104.4.
                        if (cImpuestoPorImporte > 0)
                        {
                            cPrecioConImpuesto = cPrecioCI - cPrecioCI * (cDescuentoDelCliente / 100);
                            PrecioModificado.RecalcularPorParametros(1, false, bImpuestoGravable, 4, cPorcentajeImpuesto1,
                                cPorcentajeImpuesto2, cPrecioSI, cPrecioConImpuesto, cImpuestoPorImporte);
                            cPrecioSinImpuesto = PrecioModificado.PrecioSinImpuesto;
                        }
                        else
                        {
                            cPrecioSinImpuesto = cPrecioSI - cPrecioSI * (cDescuentoDelCliente / 100);
                            PrecioModificado.RecalcularPorParametros(0, false, bImpuestoGravable, 4, cPorcentajeImpuesto1,
                                cPorcentajeImpuesto2, cPrecioSinImpuesto, cPrecioCI, cImpuestoPorImporte);
                            cPrecioConImpuesto = PrecioModificado.PrecioConImpuesto;
                        }

                        PrecioModificado = null;
                    }
                }

                if (TablaDatos.Rows[0]["POR_DES"] != null || 
                    TablaDatos.Rows[0]["POR_DES"].ToString() != "")
                {
                    string DC = "DC";
                    string DC1 = TablaDatos.Rows[0]["POR_DES"].ToString();
                    DelfinDll.EvalModificarSimbolo(ref DC, ref DC1);
                }
                else
                {
                    string DC = "DC";
                    string DC1 = "0";
                    DelfinDll.EvalModificarSimbolo(ref DC, ref DC1);
                }

                if (TablaDatos.Rows[0]["SAL_CLI"] != null || TablaDatos.Rows[0]["SAL_CLI"].ToString() != "")
                {
                    string SA = "SA";
                    string SA1 = TablaDatos.Rows[0]["SAL_CLI"].ToString();
                    DelfinDll.EvalModificarSimbolo(ref SA, ref SA1);
                }
                else
                {
                    string SA = "SA";
                    string SA1 = "0";
                    DelfinDll.EvalModificarSimbolo(ref SA, ref SA1);
                }

                // The three customer dates are published as OLE Automation day numbers, or as 0
                // when the column is null or empty, so formulas always receive a number for each
                // of them.
                if (TablaDatos.Rows[0]["FEC_ING"] != DBNull.Value && TablaDatos.Rows[0]["FEC_ING"].ToString() != "")
                {
                    DateTime FAC = Convert.ToDateTime(TablaDatos.Rows[0]["FEC_ING"]);
                    fecha = FAC.ToOADate();
                }
                else
                {
                    fecha = 0;
                }

                string FAC1 = "FAC";
                string FAC2 = fecha.ToString();
                DelfinDll.EvalModificarSimbolo(ref FAC1, ref FAC2);

                if (TablaDatos.Rows[0]["FEC_UVEN"] != DBNull.Value && TablaDatos.Rows[0]["FEC_UVEN"].ToString() != "")
                {
                    DateTime FUCC = Convert.ToDateTime(TablaDatos.Rows[0]["FEC_UVEN"]);
                    fecha = FUCC.ToOADate();
                }
                else
                {
                    fecha = 0;
                }

                string FUCC1 = "FUCC";
                string FUCC2 = fecha.ToString();
                DelfinDll.EvalModificarSimbolo(ref FUCC1, ref FUCC2);

                if (TablaDatos.Rows[0]["FEC_UPAG"] != DBNull.Value && TablaDatos.Rows[0]["FEC_UPAG"].ToString() != "")
                {
                    DateTime FUPC = Convert.ToDateTime(TablaDatos.Rows[0]["FEC_UPAG"]);
                    fecha = FUPC.ToOADate();
                }
                else
                {
                    fecha = 0;
                }

                string FUPC1 = "FUPC";
                string FUPC2 = fecha.ToString();
                DelfinDll.EvalModificarSimbolo(ref FUPC1, ref FUPC2);

                
            }
        }

        /// <summary>
        /// Replaces the given prices with the entry for this article, unit and list when the list
        /// price is not higher than the current one. Lists above 1 take their entry even when it is
        /// higher. For example, with a current price of 100, a list price of 90 gives 90. A list
        /// price of 110 leaves 100 for list 1 and gives 110 for list 2. With no entry, nothing
        /// changes.
        /// </summary>
        static private void DevuelvePrecioDeLista(DbConnection conexionDB, string sCodigoArticuloLista , string sUnidadLista, int iCodigoListaPrecios, ref decimal cPrecioSinImpuesto, ref decimal cPrecioConImpuesto, decimal cTipoDeCambio)
        {
            DataTable TablaDatos = new DataTable();
            TablaDatos = Conexiones.DevuelveDataTable(conexionDB, "SELECT PRE_ART,PRE_IVA FROM tblPrecios WHERE COD1_ART='" + TextoSql(sCodigoArticuloLista) + "' AND COD_UND='" + TextoSql(sUnidadLista) + "' AND COD_LISTA=" + iCodigoListaPrecios + ";");
            if (TablaDatos.Rows.Count != 0)
            {
                if (cPrecioSinImpuesto >= Convert.ToDecimal(TablaDatos.Rows[0]["PRE_ART"].ToString()) * cTipoDeCambio)
                {
                    cPrecioSinImpuesto = Convert.ToDecimal(TablaDatos.Rows[0]["PRE_ART"].ToString()) * cTipoDeCambio;
                    cPrecioConImpuesto = Convert.ToDecimal(TablaDatos.Rows[0]["PRE_IVA"].ToString()) * cTipoDeCambio;
                }
                else
                {
                    if (iCodigoListaPrecios > 1)
                    {
                        cPrecioSinImpuesto = Convert.ToDecimal(TablaDatos.Rows[0]["PRE_ART"].ToString()) * cTipoDeCambio;
                        cPrecioConImpuesto = Convert.ToDecimal(TablaDatos.Rows[0]["PRE_IVA"].ToString()) * cTipoDeCambio;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the offer search across all matching offers by passing an empty offer code to the
        /// full overload.
        /// </summary>
        static private bool DevuelvePrecioDeOferta(DbConnection conexionDB, byte ManejadorBD, LansaNixDLL.LansaNix DelfinDll, string sCodigoDelCliente, string sCodigoDeArticulo, decimal cCantidadDelArticulo, string sUnidadDelArticulo, string sEquivalenciaDeUnidad, decimal cCantidadTotalOferta, ref decimal cPrecioSinImpuestoOferta, ref decimal cPrecioConImpuestoOferta)
        {
            bool bRegreso = false;

            bRegreso = DevuelvePrecioDeOferta(conexionDB, ManejadorBD, DelfinDll, sCodigoDelCliente, sCodigoDeArticulo, cCantidadDelArticulo,
                sUnidadDelArticulo, sEquivalenciaDeUnidad, cCantidadTotalOferta, ref cPrecioSinImpuestoOferta, 
                ref cPrecioConImpuestoOferta, "");

            return bRegreso;
        }

        /// <summary>
        /// Looks for active offers that have no quantity promotion, are valid for the article and
        /// apply at the current date, weekday and time. It evaluates each qualifying offer's
        /// formula and returns through the by-reference prices the lowest price without taxes
        /// found. The incoming prices are kept as fallbacks and the outputs start at zero, so no
        /// matching offer leaves them zero. It also sets sCodigoOferta and bArticuloEstaOfertado.
        /// </summary>
        static private bool DevuelvePrecioDeOferta(DbConnection conexionDB, byte ManejadorBD, LansaNixDLL.LansaNix DelfinDll, string sCodigoDelCliente, string sCodigoDeArticulo, decimal cCantidadDelArticulo, string sUnidadDelArticulo, string sEquivalenciaDeUnidad, decimal cCantidadTotalOferta, ref decimal cPrecioSinImpuestoOferta, ref decimal cPrecioConImpuestoOferta, string sCodigoDeOferta)
        {
            bool bRegreso, bPrimera, bOfertaValida;
            short supTk = 0, supSt = 0;
            DateTime dAnchor = new DateTime();
            decimal cPrecionRegreso1, cPrecionRegreso2, cPrecionCLIP1, cPrecionCLIP2;
            decimal cCantidadTMP;
            string sCantidadTMP, sTipo;
            string TipoMsg = "";
            DataTable TablaOfertassTodaFase1Fase2 = new DataTable();
            DataTable TablaTodaFase1UMedida = new DataTable();

            cPrecionRegreso1 = cPrecioSinImpuestoOferta;
            cPrecionRegreso2 = cPrecioConImpuestoOferta;
            cPrecioSinImpuestoOferta = 0;
            cPrecioConImpuestoOferta = 0;

            cPrecionCLIP1 = 0;
            cPrecionCLIP2 = 0;

            bPrimera = true;
            bRegreso = false;
            sCodigoOferta = "";

            string sCadenaTMP = "";

            dAnchor = DateTime.Now.Date;

            // Without a customer code, the group check below is skipped, just as it is for PUBLIC.
            if (sCodigoDelCliente.Length == 0) sCodigoDelCliente = "PUBLIC";

            bOfertaValida = true;

            if (sCodigoDeOferta.Length > 0)
            {
                sCadenaTMP = " AND (tblOfertas.CVE_OFR='" + TextoSql(sCodigoDeOferta) + "')";
            }
            else
            {
                sCadenaTMP = "";
            }

            string sFechaActual = MiteVo.Formatos.GenerarFecha(dAnchor, ManejadorBD);
            string sHoraActual = MiteVo.Formatos.GenerarHora(DateTime.Now, ManejadorBD);
            // Drops the last character of the date literal and the first character of the time
            // literal and joins them with a space. If both come quoted, as 'D' and 'T', the result
            // is the single literal 'D T'.
            string sFechaMasHora = sFechaActual.Substring(0, sFechaActual.Length - 1) + " " + sHoraActual.Substring(1);

            //--- Se define la sentencia para buscar ofertas globales

            sTipo = "SELECT DISTINCT tblOfertas.CVE_OFR,ACT_DOM,ACT_LUN,ACT_MAR,ACT_MIE,ACT_JUE,ACT_VIE,ACT_SAB,FOR_OFR,FEC_INI,FEC_FIN,HORA_INI,HORA_FIN,ART_INI,ART_FIN  FROM tblListaDeOfertas INNER JOIN tblOfertas ON tblListaDeOfertas.COD1_ART='" + TextoSql(sCodigoDeArticulo) + "' AND tblListaDeOfertas.CVE_OFR=tblOfertas.CVE_OFR AND tblOfertas.OFR_ACT<>0 AND (tblOfertas.PROM_CANT1=0 AND tblOfertas.PROM_CANT2=0)" + sCadenaTMP;

            // Engine code 4 gets the DAYOFWEEK, CONCAT and DATE_ADD syntax, and every other engine
            // gets DATEPART, CAST and CONVERT. Both filter the same way: the weekday flag must be
            // on and today must fall between FEC_INI and FEC_FIN. The time window is also checked,
            // and when HORA_FIN is not after HORA_INI the window runs past midnight. Before
            // midnight it is matched against today's start and tomorrow's end, after midnight
            // against yesterday's start and today's end.
            if (ManejadorBD == 4)
            {
                sTipo = sTipo + " WHERE ((DAYOFWEEK(" + sFechaActual + ") = 1 AND ACT_DOM <> 0) OR (DAYOFWEEK(" + sFechaActual + ") = 2 AND ACT_LUN <> 0) OR (DAYOFWEEK(" + sFechaActual + ") = 3 AND ACT_MAR <> 0) OR (DAYOFWEEK(" + sFechaActual + ") = 4 AND ACT_MIE <> 0) OR (DAYOFWEEK(" + sFechaActual + ") = 5 AND ACT_JUE <> 0) OR (DAYOFWEEK(" + sFechaActual + ") = 6 AND ACT_VIE <> 0) OR (DAYOFWEEK(" + sFechaActual + ") = 7 AND ACT_SAB <> 0)) AND (" + sFechaActual + " BETWEEN FEC_INI AND FEC_FIN)  AND ((HORA_FIN > HORA_INI AND (" + sFechaMasHora + " BETWEEN CONCAT(" + sFechaActual + ",' ', HORA_INI) AND CONCAT(" + sFechaActual + ",' ',HORA_FIN) ) ) OR (HORA_FIN <= HORA_INI AND ((" + sHoraActual + " >= HORA_INI AND (" + sFechaMasHora + " BETWEEN CONCAT(" + sFechaActual + ", ' ', HORA_INI) AND CONCAT( DATE_ADD(" + sFechaActual + ", INTERVAL 1 DAY),' ', HORA_FIN ))) OR (" + sHoraActual + " < HORA_FIN AND (" + sFechaMasHora + " BETWEEN CONCAT(DATE_ADD(" + sFechaActual + ", INTERVAL -1 DAY),' ', HORA_INI) AND CONCAT(" + sFechaActual + ",' ', HORA_FIN ))))))";
            }
            else
            {
                sTipo = sTipo + " WHERE ((DATEPART(dw," + sFechaActual + ") = 1 AND ACT_DOM <> 0) OR (DATEPART(dw," + sFechaActual + ") = 2 AND ACT_LUN <> 0) OR (DATEPART(dw," + sFechaActual + ") = 3 AND ACT_MAR <> 0) OR (DATEPART(dw," + sFechaActual + ") = 4 AND ACT_MIE <> 0) OR (DATEPART(dw," + sFechaActual + ") = 5 AND ACT_JUE <> 0) OR (DATEPART(dw," + sFechaActual + ") = 6 AND ACT_VIE <> 0) OR (DATEPART(dw," + sFechaActual + ") = 7 AND ACT_SAB <> 0)) AND (" + sFechaActual + " BETWEEN FEC_INI AND FEC_FIN)  AND ((HORA_FIN > HORA_INI AND (" + sFechaMasHora + " BETWEEN ( CAST(" + sFechaActual + " AS VARCHAR) + CAST(' ' AS VARCHAR) + CONVERT(VARCHAR,HORA_INI,108) ) AND ( CAST(" + sFechaActual + " AS VARCHAR) +  CAST(' ' AS VARCHAR) + CONVERT(VARCHAR,HORA_FIN,108) ))) OR (HORA_FIN <= HORA_INI AND ((" + sHoraActual + " >= HORA_INI AND (" + sFechaMasHora + " BETWEEN ( CAST(" + sFechaActual + " AS VARCHAR) + CAST(' ' AS VARCHAR) + CONVERT(VARCHAR,HORA_INI,108) ) AND ( CAST( CONVERT(DATE, DATEADD(d,1," + sFechaActual + ")) AS VARCHAR) + CAST(' ' AS VARCHAR) + CONVERT(VARCHAR,HORA_FIN,108) ))) OR (" + sHoraActual + " < HORA_FIN AND (" + sFechaMasHora + " BETWEEN ( CAST( CONVERT(DATE, DATEADD(d,-1," + sFechaActual + ")) AS VARCHAR) +  CAST(' ' AS VARCHAR) + CONVERT(VARCHAR,HORA_INI,108) ) AND ( CAST(" + sFechaActual + " AS VARCHAR) + CAST(' ' AS VARCHAR) + CONVERT(VARCHAR,HORA_FIN,108) ))))))";
            }

            //--- Se definen los filtros para escoger trabajar con Fase1-Fase2 independientemente de las UMedida:

            TablaOfertassTodaFase1Fase2 = Conexiones.DevuelveDataTable(conexionDB, sTipo);
            if (TablaOfertassTodaFase1Fase2.Rows.Count != 0)
            {
                //---- Analizar cuál es la mejor oferta, además de hacer el cálculo de la
                //---- nueva cantidad y el precio modificado

                for (int iOferta = 0; iOferta < TablaOfertassTodaFase1Fase2.Rows.Count; iOferta++)
                {
                    // ---- Si es una promoción por cantidades, 
                    // ---- entonces se verifica que tenga código de AGT válido

                    string FOR_OFR_TMP = TablaOfertassTodaFase1Fase2.Rows[iOferta]["FOR_OFR"].ToString();
                    string CVE_OFR_TMP = TablaOfertassTodaFase1Fase2.Rows[iOferta]["CVE_OFR"].ToString();

                    // Offers tied to customer groups are dropped for customers outside those
                    // groups. Anonymous sales see every offer returned by the query.
                    if (sCodigoDelCliente != "PUBLIC")
                    {
                        if (!VerificarOfertaParaCliente(conexionDB, CVE_OFR_TMP, sCodigoDelCliente)) continue;
                    }

                    string cUnidadMedida = "SELECT CANTIDAD FROM tblOfertasUni WHERE (CVE_OFR='" + 
                        TextoSql(CVE_OFR_TMP) + "') AND (COD_UND='" + TextoSql(sEquivalenciaDeUnidad) + "' OR COD_UND='" + 
                        TextoSql(sUnidadDelArticulo) + "');";
                    sCantidadTMP = Conexiones.DevuelveValorConSentencia(conexionDB, cUnidadMedida);
                    // Only offers with no CANTIDAD for this unit, or a CANTIDAD of 0, go on to the
                    // limit check and formula. An offer with a nonzero CANTIDAD produces no price
                    // in this loop.
                    if (sCantidadTMP == null || sCantidadTMP == "" || sCantidadTMP == "0")
                    {
                        sCantidadTMP = "";

                        cUnidadMedida = "SELECT CANT_LIM FROM tblOfertasUni WHERE (CVE_OFR='" + TextoSql(CVE_OFR_TMP) +
                            "') AND (COD_UND='" + TextoSql(sEquivalenciaDeUnidad) + "' OR COD_UND='" + TextoSql(sUnidadDelArticulo) + "');";
                        sCantidadTMP = Conexiones.DevuelveValorConSentencia(conexionDB, cUnidadMedida);
                        if (sCantidadTMP != null && sCantidadTMP != "")
                        {
                            // ---- Primero se calculan los factores de la multiplicación
                            // ---- Usar siempre la unidad base

                            Convert.ToDecimal(Conexiones.DevuelveValorConSentencia(conexionDB,
                                "SELECT EQV_UND FROM tblUndCosPreArt WHERE (COD1_ART='" + TextoSql(sCodigoDeArticulo) +
                                "') AND (COD_UND='" + TextoSql(sUnidadDelArticulo) + "');"));
                            // The fixed tax amount of the sale unit decides below whether a
                            // numeric formula result is read as a price with taxes.
                            decimal cImpuestoTMP = Convert.ToDecimal(Conexiones.DevuelveValorConSentencia(conexionDB,
                                "SELECT IMPTO_IMP FROM tblUndCosPreArt WHERE (COD1_ART='" + TextoSql(sCodigoDeArticulo) +
                                "') AND (COD_UND='" + TextoSql(sUnidadDelArticulo) + "');"));

                            // The purchase limit applies to what is already in Partidas plus this
                            // line. For example, with a limit of 5 and 3 already entered, adding 2
                            // passes and adding 3 skips the offer. A limit of zero or less is not
                            // checked.
                            cCantidadTMP = cCantidadTotalOferta + cCantidadDelArticulo;

                            int iCantidadTMP = Convert.ToInt32(sCantidadTMP);

                            if (iCantidadTMP > 0)
                            {
                                // Once the items already entered reach the limit, the offer is
                                // skipped without a message.
                                if (cCantidadTotalOferta >= iCantidadTMP) continue;

                                if (cCantidadTMP > iCantidadTMP)
                                {
                                    //---- Mensaje cuando ya se exedio la cantidad de artículos que aplica la oferta
                                    if (cCantidadDelArticulo > 1)
                                    {
                                        MessageBox.Show("Se ha excedido el número de artículos permitidos para la oferta " +
                                            CVE_OFR_TMP, "ARTÍCULOS", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    }

                                    continue;
                                }
                            }

                            // Quoted dates in the formula are converted to day numbers so the
                            // evaluator can compare them with the date symbols published earlier.
                            string sFormulaTMP = ConvFecha(FOR_OFR_TMP, DelfinDll);

                            DelfinDll.EvalEvaluar(ref sFormulaTMP, ref supSt, ref supTk, ref TipoMsg);

                            // A result counts only when the evaluator reports no message and a
                            // non-null result type.
                            if (TipoMsg == "" & supTk != DelfinDll.C_NULO)
                            {
                                // --- Una vez realizado el cálculo de la oferta, se realiza el cálculo del precio modificado

                                PS_PoliticasPrecios.clsPrecios MiClase;

                                MiClase = new clsPrecios();

                                // A formula with a value gives the offer price (with taxes when the
                                // unit has a fixed tax, as PL is then); one that only states a
                                // condition keeps the list price, which is without taxes.
                                decimal cPrecioFormula = supTk == DelfinDll.C_NUMERO ? Convert.ToDecimal(sFormulaTMP) : cPrecionRegreso1;

                                // Mode 1 treats the formula value as a price with taxes, and mode
                                // 0 treats it as a price without taxes. Either way, both prices
                                // are read back from the recalculation.
                                if (cImpuestoTMP > 0 && supTk == DelfinDll.C_NUMERO)
                                {
                                    MiClase.RecalcularPorParametros(1, false, bImpuestoGravable, 4, cPorcentajeImpuesto1,
                                        cPorcentajeImpuesto2, cPrecioFormula, cPrecioFormula,
                                        cImpuestoPorImporte);
                                }
                                else
                                {
                                    MiClase.RecalcularPorParametros(0, false, bImpuestoGravable, 4, cPorcentajeImpuesto1,
                                        cPorcentajeImpuesto2, cPrecioFormula, cPrecioFormula, cImpuestoPorImporte);
                                }

                                decimal cPrecioOferta1 = MiClase.PrecioSinImpuesto;
                                cPrecionRegreso2 = MiClase.PrecioConImpuesto;

                                MiClase = null;

                                //--- Se analizan si son descuentos o recargos

                                bRegreso = true;

                                // The first valid offer sets the baseline, and later ones replace
                                // it only when strictly cheaper without taxes. On a tie the
                                // earlier offer and its code are kept.
                                if (bPrimera)
                                {
                                    cPrecionCLIP1 = cPrecioOferta1;
                                    cPrecionCLIP2 = cPrecionRegreso2;
                                    bPrimera = false;
                                    sCodigoOferta = CVE_OFR_TMP;
                                }
                                else
                                {
                                    if (cPrecioOferta1 < cPrecionCLIP1)
                                    {
                                        // Si la oferta es menor, la que vale es la oferta.

                                        cPrecionCLIP1 = cPrecioOferta1;
                                        cPrecionCLIP2 = cPrecionRegreso2;
                                        sCodigoOferta = CVE_OFR_TMP;
                                    }
                                }
                            }
                        }
                    }

                    // The evaluator status is reset before the next offer so that one offer's
                    // result does not carry into the next evaluation.
                    supSt = 0;

                }
            }

            // When no offer produced a price, the code is cleared again because a skipped offer
            // never sets it.
            if (bRegreso)
            {
                cPrecioSinImpuestoOferta = cPrecionCLIP1;
                cPrecioConImpuestoOferta = cPrecionCLIP2;
            }
            else
            {
                sCodigoOferta = "";
            }

            TablaTodaFase1UMedida = null;
            TablaOfertassTodaFase1Fase2 = null;

            bArticuloEstaOfertado = bRegreso;

            return bOfertaValida;
        }

        /// <summary>
        /// An offer with no customer group entries of category 1 is open to everyone. Otherwise the
        /// customer must belong to one of those groups through tblGpoClientes. A null, empty or 0
        /// count from the first query counts as no groups.
        /// </summary>
        static private bool VerificarOfertaParaCliente(DbConnection conexionDB, string sOferta, string sCliente)
        {
            bool bRegreso = false;
            string sTipo = PS_Conexiones.Conexiones.DevuelveValorConSentencia(conexionDB,
                "SELECT COUNT(COD_AGR) AS TOTAGR FROM tblOfertasAgr WHERE CVE_OFR='" + TextoSql(sOferta) + "' AND CAT_AGR=1;");
            if (sTipo != null && sTipo != "0" && sTipo != "")
            {
                string sCantidadDeOfertas = PS_Conexiones.Conexiones.DevuelveValorConSentencia(conexionDB,
                    "SELECT COUNT(COD_CLI) AS TOTCLI " +
                    "FROM tblOfertasAgr INNER JOIN tblGpoClientes ON tblOfertasAgr.COD_AGR=tblGpoClientes.COD_AGR AND " +
                    "CVE_OFR='" + TextoSql(sOferta) + "' AND tblOfertasAgr.CAT_AGR=1 AND tblGpoClientes.COD_CLI='" + TextoSql(sCliente) + "';");
                if (sCantidadDeOfertas != null && sCantidadDeOfertas != "0")
                {
                    bRegreso = true;
                }
            }
            else
            {
                bRegreso = true;
            }
            return bRegreso;
        }

        /// <summary>
        /// Rebuilds a formula token by token, stopping at the token equal to character 13. String
        /// tokens must parse as dates and are replaced by their OLE Automation day number, and
        /// every other token is copied as is. Each token is preceded by a space. If a single string
        /// does not parse as a date, the whole result is an empty string.
        /// </summary>
        static private string ConvFecha(string sFormu, LansaNixDLL.LansaNix DelfinDll)
        {
            string sRegreso = "";
            DateTime dFecha = new DateTime();
            double fecha = 0;

            DelfinDll.EvalInitLex(ref sFormu);
            char eol = Convert.ToChar(13);
            do
            {
                DelfinDll.EvalGetToken();
                if (DelfinDll.EvalToken != eol)
                {
                    if (DelfinDll.EvalToken == DelfinDll.C_STRING)
                    {
                        try
                        {
                            dFecha = Convert.ToDateTime(DelfinDll.EvalContenido);
                        }
                        catch (Exception)
                        {
                            return "";
                        }
                        fecha = dFecha.ToOADate();
                        sRegreso = sRegreso + " " + fecha.ToString();
                    }
                    else
                    {
                        sRegreso = sRegreso + " " + DelfinDll.EvalContenido;
                    }
                }

            } while (DelfinDll.EvalToken != eol);

            return sRegreso;
        }

        /// <summary>
        /// Sums the quantities already entered for an article and unit. ArrayPartidas is read as a
        /// two-dimensional array whose columns are lines, with the code in row 0, the quantity in
        /// row 1 and the unit in row 2. Reading stops at the first column whose code or quantity is
        /// empty. For example, columns (A, 2, PZA), (B, 1, PZA), (A, 3, PZA) and then an empty one
        /// give 5 for A in PZA, and set bSumarCantidad.
        /// </summary>
        static private decimal SumarCantidad(string sCadenaConexion, string CodigoArt, string UnidadArt, Array ArrayPartidas, ref bool bSumarCantidad)
        {
            decimal cRegreso = 0;
            decimal cCantidad = 0;
            string sUnidad;

            PS_ValidarArticulo.clsArticulos MiValidador = new PS_ValidarArticulo.clsArticulos();
            // The code is resolved to its principal form so it matches the codes stored in the
            // lines, whatever code was scanned.
            CodigoArt = MiValidador.CodigoPrincipalDelArticulo(sCadenaConexion, CodigoArt, false, false);
            MiValidador = null;

            bSumarCantidad = false;

            for (int i = 0; i < ArrayPartidas.GetLength(1); i++)
            {
                if (ArrayPartidas.GetValue(0, i).ToString().Length == 0 || ArrayPartidas.GetValue(1, i).ToString().Length == 0)
                {
                    break;
                }
                // The quantity is converted before the code is compared, so every column up to the
                // first empty one must hold a number.
                cCantidad = Convert.ToDecimal(ArrayPartidas.GetValue(1, i));
                if (ArrayPartidas.GetValue(0, i).ToString() == CodigoArt)
                {
                    sUnidad = ArrayPartidas.GetValue(2, i).ToString();
                    if (UnidadArt == sUnidad)
                    {
                        cRegreso += cCantidad;
                        bSumarCantidad = true;
                    }
                }
            }
            return cRegreso;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal; for example,
        /// it's becomes it''s. Null becomes an empty string.
        /// </summary>
        static private string TextoSql(string sValor)
        {
            return sValor == null ? "" : sValor.Replace("'", "''");
        }
    }
}
