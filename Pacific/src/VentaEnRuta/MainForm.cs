/*
 * Builds the main window's menu in the constructor. Grupo adds each top-level group, and Opcion
 * adds an item whose Name is its rights key and whose click goes through Abre, which asks SisLogin
 * for that key and only then runs the option's delegate. Most delegates open one or two pickers
 * through Elige and Con, or ask report filters through Filtros and Fecha, and return a code for
 * the status bar. Once the menu exists, AplicaAccesos reads the user's saved rights and
 * AplicaOpcion enables, disables or hides items by name; the rights editor opened from Accesos
 * calls the same handler.
 */
using System;
using System.Data.Common;
using System.Drawing;
using System.Windows.Forms;
using PS_PermisosNET;

namespace VentaEnRuta
{
    /// <summary>
    /// Main window: a menu whose every option asks the password of a user who holds it (SisLogin,
    /// menu access) and then opens its screen; the code a look-up hands back is shown in the status
    /// bar. The options' names are the NAME_MENU of the access-rights table, so the rights saved in
    /// Dortavex.Menus for this window's user enable or disable them.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Selects both the option rights that SisLogin checks and the rights table that
        /// Permisos.TablaDeMenus names for AplicaAccesos and the Menus editor.
        /// </summary>
        const Permisos.PSProyectos Proyecto = Permisos.PSProyectos.VentaEnRuta;
        readonly string appPath;
        readonly short companyId;
        readonly string usuario;
        /// <summary>
        /// The strip that Grupo fills and AplicaOpcion searches; it has to exist before the first
        /// Grupo call.
        /// </summary>
        internal MenuStrip Menu;
        /// <summary>
        /// Starts with the user's name; Abre then overwrites it with each option's outcome.
        /// </summary>
        internal ToolStripStatusLabel Resultado;

        public MainForm(string appPath, short companyId, string usuario)
        {
            this.appPath = appPath;
            this.companyId = companyId;
            this.usuario = usuario;
            // The title needs a database read (NombreEmpresa) while the constructor runs; with no
            // company row it ends in the dash.
            Text = "Sistema Venta en Ruta y Liquidaciones - " + NombreEmpresa();
            Size = new Size(800, 560);
            StartPosition = FormStartPosition.CenterScreen;

            // Created before any group, because Grupo adds straight into Menu.Items.
            Menu = new MenuStrip();
            ToolStripMenuItem catalogos = Grupo("&Catálogos");
            // The second argument must equal a NAME_MENU value, or saved rights never reach the
            // item.
            Opcion(catalogos, "mnuAgrupacionesArticulos", "Agrupaciones de artículos", () => Elige(new SearchAgrupacionesArticulos(appPath, companyId, "")));
            Opcion(catalogos, "mnuAlmacenes", "Almacenes", () => Elige(new SearchAlmacenes(appPath, companyId, "")));
            // Con opens the article picker only when a warehouse was chosen, and passes it that
            // warehouse code; leaving the first picker empty shows an empty code.
            Opcion(catalogos, "mnuArticulos", "Artículos de un almacén", () => Con(Elige(new SearchAlmacenes(appPath, companyId, "")), alm => { SearchArticulos s = new SearchArticulos(appPath, companyId, ""); s.Show(alm); return s.PrincipalField; }));
            Opcion(catalogos, "mnuCajas", "Cajas", () => Elige(new SearchCajas(appPath, companyId, "")));
            Opcion(catalogos, "mnuCamiones", "Camiones", () => Elige(new SearchCamiones(appPath, companyId, "")));
            // Opens the customer picker with no route filter and returns its chosen key.
            Opcion(catalogos, "mnuClientes", "Clientes", () => { SearchClientes s = new SearchClientes(appPath, companyId, ""); s.Show(); return s.PrincipalField; });
            Opcion(catalogos, "mnuClientesRuta", "Clientes de una ruta", () => Con(Elige(new SearchRutas(appPath, companyId, "")), ruta => { SearchClientes s = new SearchClientes(appPath, companyId, ""); s.Show(ruta); return s.PrincipalField; }));
            Opcion(catalogos, "mnuConceptos", "Conceptos", () => Elige(new SearchConceptos(appPath, companyId, "")));
            Opcion(catalogos, "mnuConceptosIE", "Conceptos de ingresos y retiros", () => Elige(new SearchConceptosIngresosRetiros(appPath, companyId, "")));
            Opcion(catalogos, "mnuEstados", "Estados", () => Elige(new SearchEstados(appPath, companyId, "")));
            Opcion(catalogos, "mnuFormasPago", "Formas de pago", () => Elige(new SearchFormasPago(appPath, companyId, "")));
            Opcion(catalogos, "mnuGruposArticulos", "Grupos de artículos", () => Elige(new SearchGruposArticulos(appPath, companyId, "")));
            Opcion(catalogos, "mnuGruposClientes", "Grupos de clientes", () => Elige(new SearchGruposClientes(appPath, companyId, "")));
            Opcion(catalogos, "mnuGrupoProveedores", "Grupos de proveedores", () => Elige(new SearchGrupoProveedores(appPath, companyId, "")));
            Opcion(catalogos, "mnuImpuestos", "Impuestos", () => Elige(new SearchImpuestos(appPath, companyId, "")));
            Opcion(catalogos, "mnuMonedas", "Monedas", () => Elige(new SearchMonedas(appPath, companyId, "")));
            Opcion(catalogos, "mnuPaises", "Países", () => Elige(new SearchPaises(appPath, companyId, "")));
            Opcion(catalogos, "mnuProveedores", "Proveedores", () => Elige(new SearchProveedores(appPath, companyId, "")));
            Opcion(catalogos, "mnuReporteVisitas", "Reportes de visita", () => Elige(new SearchReporteVisitas(appPath, companyId, "")));
            Opcion(catalogos, "mnuRubros", "Rubros", () => Elige(new SearchRubros(appPath, companyId, "")));
            Opcion(catalogos, "mnuRutas", "Rutas", () => Elige(new SearchRutas(appPath, companyId, "")));
            Opcion(catalogos, "mnuSeriesFacturas", "Series de facturas", () => Elige(new SearchSeriesFacturas(appPath, companyId, "")));
            Opcion(catalogos, "mnuServicios", "Servicios", () => Elige(new SearchServicios(appPath, companyId, "")));
            Opcion(catalogos, "mnuSucursales", "Sucursales", () => Elige(new SearchSucursales(appPath, companyId, "")));
            Opcion(catalogos, "mnuTiposPago", "Tipos de pago", () => Elige(new SearchTiposPago(appPath, companyId, "")));
            Opcion(catalogos, "mnuTiposVendedor", "Tipos de vendedor", () => Elige(new SearchVendedores(appPath, companyId, "")));
            Opcion(catalogos, "mnuUnidades", "Unidades", () => Elige(new SearchUnidades(appPath, companyId, "")));
            Opcion(catalogos, "mnuUsuarios", "Usuarios", () => Elige(new SearchUsuarios(appPath, companyId, "")));
            Opcion(catalogos, "mnuVendedores", "Vendedores", () => Elige(new SearchCatalogoVendedores(appPath, companyId, "")));
            // The seller-type key is turned into a short, so the option needs a numeric key; "12"
            // becomes 12 for SearchCatalogoVendedores.Show.
            Opcion(catalogos, "mnuVendedoresTipo", "Vendedores de un tipo", () => Con(Elige(new SearchVendedores(appPath, companyId, "")), tipo => { SearchCatalogoVendedores s = new SearchCatalogoVendedores(appPath, companyId, ""); s.Show(Convert.ToInt16(tipo)); return s.PrincipalField; }));
            Opcion(catalogos, "mnuVendedoresActivos", "Vendedores activos", () => Elige(new SearchCatalogoVendedoresActivos(appPath, companyId, "")));

            ToolStripMenuItem documentos = Grupo("&Documentos");
            Opcion(documentos, "mnuDocAbonos", "Abonos", () => Elige(new SearchDocumentoAbonos(appPath, companyId, "")));
            Opcion(documentos, "mnuDocAlmacen", "Movimientos de almacén", () => Elige(new SearchDocumentoAlmacen(appPath, companyId, "")));
            Opcion(documentos, "mnuDocEntradas", "Entradas de almacén", () => Elige(new SearchDocumentoEntradas(appPath, companyId, "")));
            Opcion(documentos, "mnuDocEntradasConcepto", "Entradas de un concepto", () => Con(Elige(new SearchConceptos(appPath, companyId, "")), con => { SearchDocumentoEntradas s = new SearchDocumentoEntradas(appPath, companyId, ""); s.Show(con); return s.PrincipalField; }));
            Opcion(documentos, "mnuDocFacturas", "Facturas", () => Elige(new SearchDocumentoFacturas(appPath, companyId, "")));
            Opcion(documentos, "mnuDocLiquidaciones", "Liquidaciones", () => Elige(new SearchDocumentoLiquidaciones(appPath, companyId, "")));
            Opcion(documentos, "mnuDocNVActivas", "Notas de venta activas", () => Elige(new SearchDocumentoNVActivas(appPath, companyId, "")));
            Opcion(documentos, "mnuDocNVTodas", "Notas de venta", () => Elige(new SearchDocumentoNVTodas(appPath, companyId, "")));
            Opcion(documentos, "mnuDocPagos", "Pagos de clientes", () => Elige(new SearchDocumentoPagos(appPath, companyId, "")));
            Opcion(documentos, "mnuDocPagosConcepto", "Pagos de un concepto", () => Con(Elige(new SearchConceptos(appPath, companyId, "")), con => { SearchDocumentoPagos s = new SearchDocumentoPagos(appPath, companyId, ""); s.Show(con); return s.PrincipalField; }));
            Opcion(documentos, "mnuDocPedidos", "Pedidos", () => Elige(new SearchDocumentoPedidos(appPath, companyId, "")));
            // Same picker as Pedidos, narrowed to home-delivery orders.
            Opcion(documentos, "mnuDocPedidosED", "Pedidos a domicilio", () => { SearchDocumentoPedidos s = new SearchDocumentoPedidos(appPath, companyId, ""); s.Show(TypePedido.EntregaDomicilio); return s.PrincipalField; });
            // The typed status becomes a byte cast to EstatusPedido, so "3" lists orders en ruta
            // per the prompt; an empty answer skips the picker and text that is not a number in
            // byte range fails in Convert.ToByte.
            Opcion(documentos, "mnuDocPedidosEDEstatus", "Pedidos a domicilio en un estatus", () => Con(InputBox.ShowInputBox("Estatus (1 En preparación, 2 Para entrega, 3 En ruta, 4 Entregado, 5 Liquidado, 6 Cancelado):", "Pedidos a domicilio", "1", 100, 100, ""), sts => { SearchDocumentoPedidos s = new SearchDocumentoPedidos(appPath, companyId, ""); s.Show(TypePedido.EntregaDomicilio, (EstatusPedido)Convert.ToByte(sts)); return s.PrincipalField; }));
            Opcion(documentos, "mnuDocSalidas", "Salidas de almacén", () => Elige(new SearchDocumentoSalidas(appPath, companyId, "")));
            Opcion(documentos, "mnuDocSalidasConcepto", "Salidas de un concepto", () => Con(Elige(new SearchConceptos(appPath, companyId, "")), con => { SearchDocumentoSalidas s = new SearchDocumentoSalidas(appPath, companyId, ""); s.Show(con); return s.PrincipalField; }));

            ToolStripMenuItem operaciones = Grupo("O&peraciones");
            // The operation screens are modal over this window and return an empty code, so the
            // status bar shows nothing after the label.
            Opcion(operaciones, "mnuCargaCamion", "Carga de camiones", () => { new PantallaCarga(appPath, companyId, usuario).ShowDialog(this); return ""; });
            Opcion(operaciones, "mnuRecepcionRuta", "Recepción de ruta", () => { new PantallaRecepcion(appPath, companyId, usuario).ShowDialog(this); return ""; });
            Opcion(operaciones, "mnuPagoLiquidacion", "Pago y cierre de liquidación", () => { new PantallaLiquidacion(appPath, companyId, usuario).ShowDialog(this); return ""; });

            ToolStripMenuItem reportes = Grupo("&Reportes");
            // Filtros asks route, seller, truck and dates in that order, then Reporte previews.
            Opcion(reportes, "mnuRepLiquidaciones", "Liquidaciones", () => Reporte(Filtros(new ConsultaLiquidaciones(appPath, companyId, ""))));
            // The settlement folio is asked before the filters and is assigned even when left
            // empty, since no Con guards it.
            Opcion(reportes, "mnuRepVisitas", "Relación de visitas", () => { ConsultaRelacionVisitas c = new ConsultaRelacionVisitas(appPath, companyId, ""); c.FolioLiquidacion = Elige(new SearchDocumentoLiquidaciones(appPath, companyId, "")); return Reporte(Filtros(c)); });
            Opcion(reportes, "mnuRepCargas", "Relación de cargas", () => { ConsultaRelacionCargas c = new ConsultaRelacionCargas(appPath, companyId, ""); c.FolioLiquidacion = Elige(new SearchDocumentoLiquidaciones(appPath, companyId, "")); return Reporte(Filtros(c)); });
            // Only the first letter counts after ToUpper: "resumido" gives Resumido, "g" gives
            // Global, and anything else, such as "x", gives Detallado.
            Opcion(reportes, "mnuRepVentasRuta", "Ventas por ruta", () => Con(InputBox.ShowInputBox("Tipo de reporte (D Detallado, R Resumido, G Global):", "Ventas por ruta", "D", 100, 100, ""), tipo => { ConsultaVentasPorRuta c = new ConsultaVentasPorRuta(appPath, companyId, ""); c.Type = tipo.ToUpper().StartsWith("R") ? TypeReport.Resumido : tipo.ToUpper().StartsWith("G") ? TypeReport.Global : TypeReport.Detallado; return Reporte(Filtros(c)); }));
            // This report skips Filtros: it takes only the seller and a date range, and returns
            // the seller code for the status bar.
            Opcion(reportes, "mnuRepAuxiliarVendedores", "Auxiliar de vendedores", () => Con(Elige(new SearchCatalogoVendedores(appPath, companyId, "")), ven => { ConsultaAuxiliarVendedores c = new ConsultaAuxiliarVendedores(appPath, companyId, ""); c.Vendedor = ven; c.FechaInicial = Fecha("Fecha inicial", Primero()); c.FechaFinal = Fecha("Fecha final", DateTime.Today); c.Preview(); return ven; }));
            // The folio goes to ReporteLiquidacion ahead of companyId, and is shown in the status
            // bar afterwards.
            Opcion(reportes, "mnuRepLiquidacion", "Reporte de liquidación", () => Con(Elige(new SearchDocumentoLiquidaciones(appPath, companyId, "")), folio => { new ReporteLiquidacion(appPath, folio, companyId, "").Preview(); return folio; }));

            ToolStripMenuItem sistema = Grupo("&Sistema");
            // Not built through Opcion: its click runs Accesos, which asks for its own supervisor
            // authorization instead of Abre's option check.
            ToolStripMenuItem accesos = new ToolStripMenuItem("Accesos de usuarios") { Name = "mnuAccesos" };
            accesos.Click += delegate { Accesos(); };
            sistema.DropDownItems.Add(accesos);
            // Has no Name, so no saved right can match it.
            sistema.DropDownItems.Add(new ToolStripMenuItem("Salir", null, delegate { Close(); }));

            StatusStrip barra = new StatusStrip();
            Resultado = new ToolStripStatusLabel("Usuario: " + usuario);
            barra.Items.Add(Resultado);
            Controls.Add(barra);
            Controls.Add(Menu);
            // Makes this strip the form's main menu, so the Alt-key mnemonics in the group texts
            // reach it.
            MainMenuStrip = Menu;
            // Has to run last: AplicaOpcion finds items by Name and would match nothing before
            // they are added.
            AplicaAccesos();
        }

        /// <summary>
        /// Groups appear in the order of their Grupo calls.
        /// </summary>
        ToolStripMenuItem Grupo(string texto)
        {
            ToolStripMenuItem grupo = new ToolStripMenuItem(texto);
            Menu.Items.Add(grupo);
            return grupo;
        }

        /// <summary>
        /// nombre serves twice: as the item's Name that rights match, and as the option SisLogin
        /// checks in Abre.
        /// </summary>
        void Opcion(ToolStripMenuItem grupo, string nombre, string texto, Func<string> pantalla)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(texto) { Name = nombre };
            // The delegate captures nombre and pantalla; the option's screen is built only when
            // clicked and authorized.
            item.Click += delegate { Abre(nombre, pantalla); };
            grupo.DropDownItems.Add(item);
        }

        /// <summary>Opens an option once a user who holds it gives the password; shows the code chosen.</summary>
        internal void Abre(string opcion, Func<string> pantalla)
        {
            // Asks for the password of a user who holds this project's option named opcion.
            SisLogin login = new SisLogin(companyId, "", Proyecto, opcion);
            login.ShowDialog(this);
            if (!login.UsuariOk)
            {
                Resultado.Text = "Acceso negado a " + opcion;
                return;
            }
            // pantalla runs only after a granted login. Picking warehouse "02" under Almacenes,
            // for instance, shows "Clave elegida: 02".
            Resultado.Text = "Clave elegida: " + pantalla();
        }

        /// <summary>
        /// The search classes are different types, so an overload is needed for each; each shows
        /// the picker and reads PrincipalField once Show returns.
        /// </summary>
        static string Elige(SearchTable busqueda) { busqueda.Show(); return busqueda.PrincipalField; }
        static string Elige(SearchDocumentos busqueda) { busqueda.Show(); return busqueda.PrincipalField; }
        static string Elige(Search busqueda) { busqueda.Show(); return busqueda.PrincipalField; }

        /// <summary>Runs the second picker on the first one's answer, unless it was left empty.</summary>
        static string Con(string primero, Func<string, string> segundo)
        {
            // An empty first answer short-circuits to "", so the second screen never opens.
            return primero.Length > 0 ? segundo(primero) : "";
        }

        /// <summary>Asks the filters of a report: a route, a seller and a truck (each may be left out) and the dates.</summary>
        T Filtros<T>(T consulta) where T : Consulta
        {
            // A route is added only when one was picked; seller and truck are assigned even when
            // empty.
            string ruta = Elige(new SearchRutas(appPath, companyId, ""));
            if (ruta.Length > 0)
                consulta.AddRuta(ruta);
            consulta.Vendedor = Elige(new SearchCatalogoVendedores(appPath, companyId, ""));
            consulta.Vehiculo = Elige(new SearchCamiones(appPath, companyId, ""));
            // Default range runs from the first day of the current month through today.
            consulta.FechaInicial = Fecha("Fecha inicial", Primero());
            consulta.FechaFinal = Fecha("Fecha final", DateTime.Today);
            return consulta;
        }

        /// <summary>
        /// Returns an empty code, since a report selects nothing to show in the status bar.
        /// </summary>
        static string Reporte(Consulta consulta)
        {
            consulta.Preview();
            return "";
        }

        /// <summary>
        /// Keeps the current year and month with day 1.
        /// </summary>
        static DateTime Primero() { return new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1); }

        /// <summary>A date typed as dd/MM/yyyy; what can't be read keeps the default.</summary>
        static DateTime Fecha(string titulo, DateTime omision)
        {
            DateTime fecha;
            // The default date, written in the same format, is offered as the box's starting text.
            string texto = InputBox.ShowInputBox(titulo + " (dd/mm/aaaa):", titulo, omision.ToString("dd/MM/yyyy"), 100, 100, "");
            // With a null provider both formatting and parsing use the current culture's date
            // separator for "/", so the untouched default always reads back; text such as day 31
            // in a 30-day month fails and keeps the default.
            return DateTime.TryParseExact(texto, "dd/MM/yyyy", null, System.Globalization.DateTimeStyles.None, out fecha) ? fecha : omision;
        }

        /// <summary>The rights editor asks a supervisor's authorization, then edits the menu table.</summary>
        internal void Accesos()
        {
            // Copied to locals because ref arguments need variables, and a const cannot be passed
            // by ref.
            Permisos.PSProyectos proyecto = Proyecto;
            Permisos.OpcionesDeAutorizacion opcion = Permisos.OpcionesDeAutorizacion.ModificarAccesos;
            SisLogin login = new SisLogin(companyId, "", ref proyecto, ref opcion);
            login.ShowDialog(this);
            if (!login.UsuariOk)
            {
                Resultado.Text = "Autorización negada";
                return;
            }
            // The handler is attached before ShowDialog, so each right the editor reports reaches
            // this window's menu straight away.
            Menus menus = new Menus(appPath, companyId, "", "", usuario, Permisos.TablaDeMenus(Proyecto), (short)Proyecto, "VentaEnRuta.hlp");
            menus.checkMenu += AplicaOpcion;
            menus.ShowDialog(this);
        }

        /// <summary>Handler of Menus.checkMenu, also used at start for the user's saved rights.</summary>
        internal void AplicaOpcion(object sender, string nameMenu, bool enabledMenu, bool ocultar, string userMenu)
        {
            // Mono's Find looks at one level only: each group's options are searched in turn.
            foreach (ToolStripMenuItem grupo in Menu.Items)
                foreach (ToolStripItem item in grupo.DropDownItems.Find(nameMenu, false))
                {
                    // A granted option is always enabled and visible; a denied one is greyed out,
                    // or hidden when ocultar is true.
                    item.Enabled = enabledMenu;
                    // Enabled false with ocultar false leaves the item visible but disabled, which
                    // is how AplicaAccesos applies saved rights.
                    item.Available = enabledMenu || !ocultar;
                }
        }

        void AplicaAccesos()
        {
            // Options with no row for this user keep the enabled state they were created with.
            DbConnection cnn = new DataBase(appPath, companyId, "").CreateDBConnection();
            cnn.Open();
            // Only the user is a '?' parameter; the table name comes from Permisos.TablaDeMenus.
            // ENABLE_MENU goes through Convert.ToBoolean, and ocultar is false, so no item is
            // hidden at start.
            foreach (System.Data.DataRow dr in PS_FuncionesVB.Conexion.Tabla(cnn, "SELECT NAME_MENU, ENABLE_MENU FROM " + Permisos.TablaDeMenus(Proyecto) + " WHERE COD_USUARIO=?", usuario).Rows)
                AplicaOpcion(this, dr[0].ToString(), Convert.ToBoolean(dr[1]), false, usuario);
            cnn.Close();
        }

        string NombreEmpresa()
        {
            DataBase db = new DataBase(appPath, companyId, "");
            // The company name comes from the connection made by CreateDBConnectionDelfin, not the
            // one CreateDBConnection gives the other queries here.
            DbConnection cnn = db.CreateDBConnectionDelfin(appPath, "");
            cnn.Open();
            // companyId is a short, so concatenating it only adds digits to the query.
            DbDataReader dr = db.ExecuteReader("SELECT NOM_EMP FROM tblEmpresas WHERE NUM_EMP=" + companyId + ";", cnn);
            // No matching company gives an empty name.
            string nombre = dr.Read() ? dr.GetString(0) : "";
            dr.Close();
            cnn.Close();
            return nombre;
        }
    }
}
