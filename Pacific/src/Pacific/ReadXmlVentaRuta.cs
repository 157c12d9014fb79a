/*
 * Turns a route liquidation XML document, rooted at StructTransation, into database postings and
 * in-memory summaries. Most methods walk the Movements elements and keep those of one
 * MovementType. For each one they find the client in the Visits element with the same IdVisit.
 * They then collect the SaleRows or PaymentRows whose IdMovement matches, counting them first to
 * size a string matrix indexed [column, row]. The Read methods pass these matrices to
 * PS_FuncionesVB routines or write with direct SQL, taking settings from ini sections located
 * through AppPath. The Get methods only build Ventas, Pagos, Pedidos, Devoluciones and
 * Intercambios objects from the same XML.
 */
using System;
using System.Data.Common;
using System.Xml;
using System.Xml.XPath;
using PS_ValidarArticulo;
namespace Pacific
{	
    
    /// <summary>
    /// Each instance wraps one liquidation document. Every method creates its own DataBase object,
    /// and where needed its own connection, from AppPath, companyId and conexionDelfinEmpresas, so
    /// no connection is kept open between calls.
    /// </summary>
    public class ReadXmlVentaRuta{
        /// <summary>
        /// Company number handed to every DataBase, ManagerProducts, Precios, Product and
        /// ComplementaRowsVentas this class creates.
        /// </summary>
        short companyId;
        /// <summary>
        /// The liquidation document; every method reads it through a fresh XPathNavigator and none
        /// of them modifies it.
        /// </summary>
        XmlDocument xmlLiquidacion = null;
        /// <summary>
        /// Location passed to FunctionStatic.ReadIni for the VTA EN RUTA, FAST FOOD, VARIOS and
        /// PUNTOS settings, and to every DataBase as its first argument.
        /// </summary>
        string AppPath = "";
        /// <summary>
        /// Third argument to every DataBase and helper object built here; internal, so other code
        /// in the assembly can read or set it after construction.
        /// </summary>
        internal string conexionDelfinEmpresas = "";
        /// <summary>
        /// Stores the document, ini location and company for later calls; no XML is read and no
        /// database is touched until a Read or Get method runs.
        /// </summary>
        public ReadXmlVentaRuta(System.Xml.XmlDocument xmlLiquidacion, string appPath, short companyId, string conexionBDEmpresas)
        {
            AppPath = appPath;
            this.companyId = companyId;
            this.xmlLiquidacion = xmlLiquidacion;
            this.conexionDelfinEmpresas = "";
		}
		/// <summary>
		/// Posts every MovementType 1 movement as a sale note. For each one it fills a 44-column
		/// row matrix and lets ComplementaRowsVentas compute totals. It adds the sale amount to the
		/// liquidation's credit or cash sales and calls GeneraNotaVenta. Then it calls CargosAbonos
		/// with the folio that GeneraNotaVenta produced. usuarioRegistra goes to both
		/// PS_FuncionesVB calls.
		/// </summary>
		public void ReadVentas( string usuarioRegistra )
		{
			int cont = 0;
			XPathNavigator nav = xmlLiquidacion.CreateNavigator();
			XPathNodeIterator xmlIterator = nav.Select("StructTransation/Movements");
			// Sixteen columns and zero rows. It is created once per call and passed by reference
			// to GeneraNotaVenta for each movement, so whatever array that call leaves in the
			// variable is what the next movement passes.
			Array datoslote = new string[16, 0];
			//Datos de la venta				
			while(xmlIterator.MoveNext())
			{
				// This child iterator is never advanced, so its Current stays on the Movements
				// element itself and the relative paths below read that element's own children.
				XPathNodeIterator xmlIteratorEx = xmlIterator.Current.SelectChildren(XPathNodeType.Text);
				// MovementType is compared as text, so only the exact string "1" selects a sale; a
				// Movements element without a MovementType child makes SelectSingleNode return
				// null and the Value access throws.
				if(xmlIteratorEx.Current.SelectSingleNode("MovementType").Value.ToString()=="1")
				{
                    string idVisit = "";										
					string folioMovimiento = "";
					decimal totalversum=0;
					string formaPago = "";
					short almacen = 0;
					string folioEnlazar = "";
					
					folioMovimiento = xmlIteratorEx.Current.SelectSingleNode("IdMovement").Value;							
					// FOLIOCAJA decides the link folio: when it is 0 the movement's own IdMovement
					// is passed to GeneraNotaVenta as folioEnlazar, otherwise an empty string is
					// passed. A non-numeric ini value makes Convert.ToInt16 throw.
					almacen = Convert.ToInt16(FunctionStatic.ReadIni("VTA EN RUTA", "FOLIOCAJA", AppPath));
					if(almacen == 0 )
					{
						folioEnlazar = folioMovimiento;
					}
					idVisit = xmlIteratorEx.Current.SelectSingleNode("IdVisit").Value;					
					// SaleAmount is parsed with the current culture and later becomes either the
					// credit amount or the cash increment on the liquidation.
					totalversum = Convert.ToDecimal(xmlIteratorEx.Current.SelectSingleNode("SaleAmount").Value);
					formaPago=xmlIteratorEx.Current.SelectSingleNode("PaymentForm").Value;
                    decimal porDescuento=0;
					string idCliente="";
					string idSeller="";
					DateTime fecha=DateTime.Today;
                    // The route warehouse code from ALMRUTA is copied into column 6 of every row
                    // of this sale.
                    string a_codalm = FunctionStatic.ReadIni("VTA EN RUTA", "ALMRUTA", AppPath);

					// The visit search does not stop at the first match, so when two Visits share
					// the IdVisit the last one supplies client, seller and date. With no match
					// idCliente stays empty, idSeller stays empty and fecha stays today.
					XPathNodeIterator xmlIteratorPadre = nav.Select("StructTransation/Visits");
					while(xmlIteratorPadre.MoveNext())
					{					
						if(xmlIteratorPadre.Current.SelectSingleNode("IdVisit").Value.ToString()==idVisit)
						{
							idCliente = xmlIteratorPadre.Current.SelectSingleNode("IdClient").Value;
							idSeller = xmlIteratorPadre.Current.SelectSingleNode("IdSeller").Value;
							// VisitDate is parsed with Convert.ToDateTime under the current
							// culture; an unparsable value throws and stops the whole method.
							fecha = Convert.ToDateTime(xmlIteratorPadre.Current.SelectSingleNode("VisitDate").Value);
						}
					}
					// A new DataBase and connection are made for each sale movement. The
					// connection serves the client and branch readers only; it is closed before
					// the UPDATE, and the PS_FuncionesVB calls get the connection string instead.
					DataBase dataBase = new DataBase(this.AppPath, this.companyId, this.conexionDelfinEmpresas);
					DbConnection connection = dataBase.CreateDBConnection();
					connection.Open();
					// The customer's discount percent is copied into every row below. When the
					// customer is not found it stays 0. The reader is closed before the connection
					// is reused for the next query.
					DbDataReader reader = dataBase.ExecuteReader("SELECT POR_DES FROM tblCatClientes WHERE COD_CLI='"+idCliente.Replace("'", "''")+"'", connection);
					if(reader.HasRows)
					{
						reader.Read();
						porDescuento = Convert.ToDecimal(reader["POR_DES"]);
					}
					reader.Close();
                    //Detalle venta
                    XPathNodeIterator xmlIteratorPadre2 = nav.Select("StructTransation/SaleRows");								

                    // First pass over SaleRows only counts the rows of this movement so the matrix
                    // can be sized exactly; the second pass fills them in document order.
                    cont = 0;
                    while (xmlIteratorPadre2.MoveNext())
                    {
                        if (xmlIteratorPadre2.Current.SelectSingleNode("IdMovement").Value.ToString() == folioMovimiento)
                        {
                            cont++;
                        }
                    }
                    // Column layout filled below: 0 quantity, 1 unit, 5 seller, 6 warehouse, 7
                    // client discount, 9 article code, 14 and 22 price, and fixed defaults in 8,
                    // 11, 16 to 21 and 23 to 43. Columns 2 to 4, 10, 12, 13 and 15 are left null
                    // here.
                    Array datosVenta = new string[44, cont]; // [columnas,renglones]

					int renglon = 0;
                    string idArticulo = "";
                    // CODARTIC selects which article code goes into the rows: 1 means the
                    // principal code, any other number is passed to CodigoAlternoDeArticulo as the
                    // alternate code kind.
                    short codigoArticulo = Convert.ToInt16(FunctionStatic.ReadIni("VTA EN RUTA", "CODARTIC", AppPath));
                    xmlIteratorPadre2 = nav.Select("StructTransation/SaleRows");
                    ManagerProducts managerProducts1 = new ManagerProducts(this.AppPath, this.companyId, this.conexionDelfinEmpresas);
                    while (xmlIteratorPadre2.MoveNext())
					{
						XPathNodeIterator xmlIteratorHijo = xmlIteratorPadre2.Current.SelectChildren(XPathNodeType.Text);
						if(xmlIteratorPadre2.Current.SelectSingleNode("IdMovement").Value.ToString()==folioMovimiento)
						{
                            datosVenta.SetValue(xmlIteratorHijo.Current.SelectSingleNode("Amount").Value, 0, renglon);
                            datosVenta.SetValue(xmlIteratorHijo.Current.SelectSingleNode("Unit").Value, 1, renglon);
                            idArticulo = xmlIteratorHijo.Current.SelectSingleNode("IdArticle").Value;
                            // IdArticle is always normalised to its principal code first. With
                            // CODARTIC 2, for example, the row gets
                            // CodigoAlternoDeArticulo(principal, 2) instead of the code sent in
                            // the XML.
                            string principal = managerProducts1.CodigoPrincipalDeArticulo(idArticulo);
                            idArticulo = principal;
                            if (codigoArticulo == 1)
                            {
                                datosVenta.SetValue(idArticulo, 9, renglon);
                            }
                            else
                            {
                                string secundario = managerProducts1.CodigoAlternoDeArticulo(idArticulo, codigoArticulo);
                                datosVenta.SetValue(secundario, 9, renglon);
                            }

                            // The XML price is written twice, into column 14 and again into column
                            // 22 further down, both as the raw string from the document.
                            datosVenta.SetValue(xmlIteratorHijo.Current.SelectSingleNode("Price").Value, 14, renglon);															
                            datosVenta.SetValue(a_codalm, 6, renglon);
                            datosVenta.SetValue(idSeller, 5, renglon);
                            datosVenta.SetValue(porDescuento.ToString(), 7, renglon);
                            datosVenta.SetValue("0", 8, renglon);//segundo descuento                            
                            datosVenta.SetValue("0", 11, renglon);
                            datosVenta.SetValue("", 16, renglon);                            
                            datosVenta.SetValue("", 17, renglon);
                            datosVenta.SetValue("0", 18, renglon);
                            datosVenta.SetValue("0", 19, renglon);
                            datosVenta.SetValue("0", 20, renglon);
                            datosVenta.SetValue("1", 21, renglon);
                            datosVenta.SetValue(xmlIteratorHijo.Current.SelectSingleNode("Price").Value, 22, renglon);
                            datosVenta.SetValue("", 23, renglon);
                            datosVenta.SetValue("", 24, renglon);
                            datosVenta.SetValue("", 25, renglon);
                            datosVenta.SetValue("", 26, renglon);
                            datosVenta.SetValue("", 27, renglon);
                            datosVenta.SetValue("", 28, renglon);
                            datosVenta.SetValue("0", 29, renglon);
                            datosVenta.SetValue("", 30, renglon);
                            datosVenta.SetValue("", 31, renglon);
                            datosVenta.SetValue("0", 32, renglon);
                            datosVenta.SetValue("", 33, renglon);
                            datosVenta.SetValue("", 34, renglon);
                            datosVenta.SetValue("", 35, renglon); //aditoria de cantidad minima | Lote

                            datosVenta.SetValue("", 36, renglon); //aditoria de cantidad minima | Fecha caducidad
                            // The minimum-quantity and bulk fields, columns 37 to 40, are always
                            // zero for route sales.
                            int _CantidadMinima = 0,
                                _ArticuloGranel = 0,
                                _CantidadMinimaGranel = 0;
                            decimal _CostoMinimo = 0;

                            datosVenta.SetValue(_CantidadMinima.ToString(), 37, renglon);
                            datosVenta.SetValue(_ArticuloGranel.ToString(), 38, renglon);
                            datosVenta.SetValue(_CantidadMinimaGranel.ToString(), 39, renglon);
                            datosVenta.SetValue(_CostoMinimo.ToString(), 40, renglon);

                            // Columns 41 to 43 are fixed at "1", "0" and "0" for every row.
                            int valida_lote = 1;
                            byte lotepedimen = 0;
                            byte agrugaarticulos = 0;
                            datosVenta.SetValue(valida_lote.ToString(), 41, renglon);
                            datosVenta.SetValue(lotepedimen.ToString(), 42, renglon);
                            datosVenta.SetValue(agrugaarticulos.ToString(), 43, renglon);

                            // Once cont rows are filled the scan stops early, since no further
                            // SaleRows of this movement can exist; the row index therefore never
                            // passes the matrix size.
                            renglon++;
							if(renglon==cont)
								break;
						}
					}					
					// ComplementaRowsVentas receives the filled matrix and the client; its Total,
					// SubTotal, Iva and IntegradoImpuesto are read next and passed to
					// GeneraNotaVenta.
					ComplementaRowsVentas datosComplementados = new ComplementaRowsVentas(datosVenta,this.AppPath, this.companyId, conexionDelfinEmpresas, idCliente);

					PS_FuncionesVB.clsDocumentos documentos = new PS_FuncionesVB.clsDocumentos();
                    short tipoDocu = 0;
					string factura = "";
					string serie = "";
                    decimal Anticipo = 0;
					decimal creditosVenta = 0;				
						
					decimal importeTotal= datosComplementados.Total;
					decimal totalbruto= datosComplementados.SubTotal;
					decimal impuesto= datosComplementados.Iva;
					decimal integradoImpuesto= datosComplementados.IntegradoImpuesto;
					bool valida=false;//factura
                    // PaymentForm "1" marks a credit sale. For example, a SaleAmount of 250 with
                    // form "1" gives creditosVenta 250 and adds 250 to VTAS_CRED. Any other form
                    // leaves creditosVenta at 0 and adds 250 to VTAS_CONT instead.
                    if (formaPago == "1")
                    {
                        creditosVenta = Convert.ToDecimal(totalversum);
                    }

					// If several branches are flagged principal, the last row read supplies serie;
					// with none, serie stays empty.
					DbDataReader registros = dataBase.ExecuteReader("SELECT COD_SUCU FROM tblSucursales WHERE ES_PRINCIPAL=-1", connection);
					while(registros.Read())
					{
						serie = registros["COD_SUCU"].ToString();
					}
					registros.Close();
                    connection.Close();

					// Only the first LiquidationFolio element is read here, whereas ReadAbonos and
					// ReadVisitas keep the last one.
					XPathNodeIterator xmlIteratorPadre3 = nav.Select("StructTransation/LiquidationFolio");
					xmlIteratorPadre3.MoveNext();
					string liquidacionVenta = xmlIteratorPadre3.Current.SelectSingleNode("Folio").Value;

                    if (formaPago == "1")
					{
						dataBase.ExecuteCommand("UPDATE tblLiquidaciones SET VTAS_CRED= VTAS_CRED + '" + creditosVenta.ToString() + "' WHERE FOL_LIQ='" + liquidacionVenta.Replace("'", "''") + "'");
					}
					else
					{
						dataBase.ExecuteCommand("UPDATE tblLiquidaciones SET VTAS_CONT= VTAS_CONT + '" + totalversum.ToString() + "' WHERE FOL_LIQ='" + liquidacionVenta.Replace("'", "''") + "'");
					}
					// The PS_FuncionesVB routines receive this connection string and work with it
					// on their own, after the local connection has been closed.
					string conexion = dataBase.ConnectionString;
					short corE=1;
					short corS=1;
					bool noFact = false;
                    short respuVTL = 0;
					// Fixed arguments: corE and corS 1, noFact false, tipoDocu 0, empty factura,
					// zero anticipo and valida false. datosVenta and datoslote go by reference,
					// and respuVTL is written back by the call.
					documentos.GeneraNotaVenta(conexion,corE,corS,noFact, idCliente, fecha, importeTotal, ref datosVenta, tipoDocu, totalbruto, impuesto, integradoImpuesto, usuarioRegistra, factura, serie, Anticipo, creditosVenta, valida, folioEnlazar, liquidacionVenta, ref datoslote, "", ref respuVTL);					
																					
					PS_FuncionesVB.clsCartera cartera = new PS_FuncionesVB.clsCartera();
					// FolioNotaVenta is read after GeneraNotaVenta, so this order must stay; the
					// charge in CargosAbonos is registered against the note folio just created.
					string refer = documentos.FolioNotaVenta;//get refer nota de venta
					byte forPago = 0;   //forma de pago efectivo
					// The charge uses the same total, credit amount, branch series and document
					// type as the sale note, so both postings describe the same amounts.
					cartera.CargosAbonos(conexion, refer, importeTotal, creditosVenta, serie, tipoDocu, idCliente, usuarioRegistra, forPago,"",0,0,0,0);
				}
			}
		}
		/// <summary>
		/// Posts every MovementType 2 movement as an order through GeneraPedido, with the warehouse
		/// from the FAST FOOD MERCANCIA setting and noFact true. The rows hold price without tax
		/// and an exempt amount per line. The summed integrated tax is passed as importeIntegrado.
		/// No liquidation totals are changed for orders.
		/// </summary>
		public void ReadPedidos()
		{
			int cont = 0;
			XPathNavigator nav = xmlLiquidacion.CreateNavigator();
			XPathNodeIterator xmlIterator = nav.Select("StructTransation/Movements");
            // Declared outside the loop but reset at the start of every order, so each
            // GeneraPedido call receives only its own rows' tax.
            decimal importeIntegrado = 0;
			
			//Datos de la venta				
			while(xmlIterator.MoveNext())
			{
				XPathNodeIterator xmlIteratorEx = xmlIterator.Current.SelectChildren(XPathNodeType.Text);
				if(xmlIteratorEx.Current.SelectSingleNode("MovementType").Value.ToString()=="2")
				{
					string idVisit = "";										
					string folioMovimiento = "";
					folioMovimiento = xmlIteratorEx.Current.SelectSingleNode("IdMovement").Value;
					idVisit = xmlIteratorEx.Current.SelectSingleNode("IdVisit").Value;
					decimal totalversum = Convert.ToDecimal(xmlIteratorEx.Current.SelectSingleNode("SaleAmount").Value);
					string idCliente="";
					string idSeller="";
					DateTime fecha=DateTime.Today;
					// The order warehouse comes from a different ini section than the route sales
					// warehouse used in ReadVentas and ReadDevoluciones.
					string alm = FunctionStatic.ReadIni("FAST FOOD", "MERCANCIA", AppPath);

					XPathNodeIterator xmlIteratorPadre = nav.Select("StructTransation/Visits");
					while(xmlIteratorPadre.MoveNext())
					{					
						if(xmlIteratorPadre.Current.SelectSingleNode("IdVisit").Value.ToString()==idVisit)
						{
							idCliente = xmlIteratorPadre.Current.SelectSingleNode("IdClient").Value;
							idSeller = xmlIteratorPadre.Current.SelectSingleNode("IdSeller").Value;
							fecha = Convert.ToDateTime(xmlIteratorPadre.Current.SelectSingleNode("VisitDate").Value);
						}
					}
					DataBase dataBase = new DataBase(this.AppPath, this.companyId, this.conexionDelfinEmpresas);
					DbConnection connection = dataBase.CreateDBConnection();
					connection.Open();
                    importeIntegrado = 0;
                    //Detalle pedido
                    XPathNodeIterator xmlIteratorPadre2 = nav.Select("StructTransation/SaleRows");								

					cont=0;
					while(xmlIteratorPadre2.MoveNext())
					{
						if(xmlIteratorPadre2.Current.SelectSingleNode("IdMovement").Value.ToString()==folioMovimiento)
						{
							cont++;
						}
					}
					// The order matrix is 7 columns by cont + 4 rows. Rows 0 to 3 are pre-seeded
					// below with quantity "0" and no article, and article rows start at row 4.
					Array pedido = new string[7,cont + 4]; // [columnas,renglones]

                    // Article rows start after the four seeded rows, so with 3 matching SaleRows
                    // the rows used are 4, 5 and 6 of a 7-row matrix.
                    int renglon = 0;
                    string idArticulo = "";
                    // Same CODARTIC rule as in ReadVentas: 1 keeps the principal code, any other
                    // number asks for that alternate code.
                    short codigoArticulo = Convert.ToInt16(FunctionStatic.ReadIni("VTA EN RUTA", "CODARTIC", AppPath));
                    xmlIteratorPadre2 = nav.Select("StructTransation/SaleRows");

                    ManagerProducts managerProducts = new ManagerProducts(this.AppPath, this.companyId, this.conexionDelfinEmpresas);
                    pedido.SetValue("0", 0, 0);
                    pedido.SetValue("0", 0, 1);
                    pedido.SetValue("0", 0, 2);
                    pedido.SetValue("0", 0, 3);
                    renglon = 4;
                    while(xmlIteratorPadre2.MoveNext())
					{
						XPathNodeIterator xmlIteratorHijo = xmlIteratorPadre2.Current.SelectChildren(XPathNodeType.Text);
						if(xmlIteratorPadre2.Current.SelectSingleNode("IdMovement").Value.ToString()==folioMovimiento)
						{
							// Columns here differ from the sale layout: 0 quantity, 1 article
							// code, 2 unit, 3 XML price, 4 price without IVA, 5 fixed "0", 6
							// exempt amount times quantity.
							pedido.SetValue(xmlIteratorHijo.Current.SelectSingleNode("Amount").Value, 0, renglon);
							pedido.SetValue(xmlIteratorHijo.Current.SelectSingleNode("Unit").Value, 2, renglon);                            
                            idArticulo = xmlIteratorHijo.Current.SelectSingleNode("IdArticle").Value;
                            string principal1 = managerProducts.CodigoPrincipalDeArticulo(idArticulo);
                            idArticulo = principal1;
                            if (codigoArticulo == 1)
                            {
                                pedido.SetValue(idArticulo, 1, renglon);
                            }
                            else
                            {
                                string secundario = managerProducts.CodigoAlternoDeArticulo(idArticulo, codigoArticulo);
                                pedido.SetValue(secundario, 1, renglon);
                            }
                            pedido.SetValue(xmlIteratorHijo.Current.SelectSingleNode("Price").Value,3, renglon);
                            // Precios receives the code, unit and price already stored in the row,
                            // so its result depends on the code chosen by CODARTIC, not on the raw
                            // IdArticle.
                            Precios prc = new Precios(pedido.GetValue(1, renglon).ToString(), pedido.GetValue(2, renglon).ToString(), Convert.ToDecimal(pedido.GetValue(3, renglon)), this.AppPath, this.companyId, conexionDelfinEmpresas);
                            decimal precioSinIva = prc.PrecioSinIVA;

                            pedido.SetValue(precioSinIva.ToString(), 4, renglon);
                            pedido.SetValue("0", 5, renglon);

                            // Product is looked up by the code in column 1, and
                            // CalculaImporteExento takes the unit. For example, a per-unit exempt
                            // amount of 8 with quantity 3 stores "24" in column 6.
                            Product product = new Product(pedido.GetValue(1, renglon).ToString(), this.AppPath, this.companyId, this.conexionDelfinEmpresas);
                            decimal importe = product.CalculaImporteExento(pedido.GetValue(2, renglon).ToString());
                            importe = importe * Convert.ToDecimal(pedido.GetValue(0, renglon));
                            pedido.SetValue(importe.ToString(), 6, renglon);

                            // The integrated tax is scaled by quantity and summed over the order.
                            // For example, rows giving 1.5 times 3 and 2 times 1 leave
                            // importeIntegrado at 6.5.
                            decimal importe2 = product.CalculaImporteIntegrado(precioSinIva);
                            importe2 = importe2 * Convert.ToDecimal(pedido.GetValue(0, renglon));
                            importeIntegrado += importe2;//imp de impuestos

                            renglon++;
							// Stops once all counted rows are filled; the limit is cont + 4
							// because of the seeded rows.
							if(renglon==cont + 4)
								break;
						}
					}					
					PS_FuncionesVB.clsDocumentos documentos = new PS_FuncionesVB.clsDocumentos();
					string referencia="";
                    string serie = "";
					
                    // noFact is true for orders, while ReadVentas passes false to GeneraNotaVenta.
                    bool noFact = true;
					DbDataReader registros = dataBase.ExecuteReader("SELECT COD_SUCU FROM tblSucursales WHERE ES_PRINCIPAL=-1", connection);
					while(registros.Read())
					{
						serie = registros["COD_SUCU"].ToString();
					}
					registros.Close();
					connection.Close();
					string conexion = dataBase.ConnectionString;
					// folioMovimiento and pedido are passed by reference, so GeneraPedido may
					// replace either; both are local to this movement.
					documentos.GeneraPedido(conexion, ref folioMovimiento, idSeller, idCliente, ref pedido, fecha, alm, referencia, importeIntegrado, serie, noFact, 0, "", 0);
				}
			}
		}
		/// <summary>
		/// Posts every MovementType 4 movement through clsCartera.DevolucionGeneraAnticipo. Each
		/// row gets its cost and integrated tax converted by the article currency's exchange rate.
		/// clsFunctions.CalculaImpuestoIntegrado then builds the tax totals and the cierre amount.
		/// The points flag and the program edition pick the remaining arguments. codUser is passed
		/// as the user.
		/// </summary>
		public void ReadDevoluciones(string codUser)
		{
			int cont = 0;
			XPathNavigator nav = xmlLiquidacion.CreateNavigator();
			XPathNodeIterator xmlIterator = nav.Select("StructTransation/Movements");
			//Datos de la venta				
			while(xmlIterator.MoveNext())
			{
				// A DataBase and open connection are made for every Movements element, whatever
				// its type, and closed at the end of each pass of the loop.
				DataBase dataBase = new DataBase(this.AppPath, this.companyId, this.conexionDelfinEmpresas);
				DbConnection connection = dataBase.CreateDBConnection();
				string conexion = dataBase.ConnectionString;
				connection.Open();
				XPathNodeIterator xmlIteratorEx = xmlIterator.Current.SelectChildren(XPathNodeType.Text);
												
				if(xmlIteratorEx.Current.SelectSingleNode("MovementType").Value.ToString()=="4")
				{
					string idVisit = "";										
					string folioMovimiento = "";
					short almacen = 0;
					folioMovimiento = xmlIteratorEx.Current.SelectSingleNode("IdMovement").Value;
					almacen = Convert.ToInt16(FunctionStatic.ReadIni("VTA EN RUTA", "FOLIOCAJA", AppPath));
					idVisit = xmlIteratorEx.Current.SelectSingleNode("IdVisit").Value;
					string idCliente="";
					string idSeller="";
					DateTime fecha=DateTime.Today;
					string a_codalm = FunctionStatic.ReadIni("VTA EN RUTA", "ALMRUTA", AppPath);
					XPathNodeIterator xmlIteratorPadre = nav.Select("StructTransation/Visits");
					while(xmlIteratorPadre.MoveNext())
					{					
						if(xmlIteratorPadre.Current.SelectSingleNode("IdVisit").Value.ToString()==idVisit)
						{
							idCliente = xmlIteratorPadre.Current.SelectSingleNode("IdClient").Value;
							idSeller = xmlIteratorPadre.Current.SelectSingleNode("IdSeller").Value;
							fecha = Convert.ToDateTime(xmlIteratorPadre.Current.SelectSingleNode("VisitDate").Value);
						}
					}
					DbDataReader readerCli = dataBase.ExecuteReader("SELECT POR_DES FROM tblCatClientes WHERE COD_CLI='"+idCliente.Replace("'", "''")+"'", connection);
					if(readerCli.HasRows)
					{
						readerCli.Read();
						Convert.ToDecimal(readerCli["POR_DES"]);
					}//get descuent cliente
					readerCli.Close();
					//Detalle venta
					XPathNodeIterator xmlIteratorPadre2 = nav.Select("StructTransation/SaleRows");								
					cont = 0;
					while(xmlIteratorPadre2.MoveNext())
					{
						if(xmlIteratorPadre2.Current.SelectSingleNode("IdMovement").Value.ToString()==folioMovimiento)
						{
							cont++;
						}
					}
					// Nine columns per row: quantity, article code, unit, price, lot, a fixed "0",
					// converted cost, converted integrated tax and exchange rate.
					Array devArt = new string[9,cont]; // [columnas,renglones]
					int renglon = 0;
                    string idArticulo = "";
                    short codigoArticulo = Convert.ToInt16(FunctionStatic.ReadIni("VTA EN RUTA", "CODARTIC", AppPath));
                    xmlIteratorPadre2 = nav.Select("StructTransation/SaleRows");
                    // One reader variable is reused for every lookup below; each reader is closed
                    // before the next query runs on the same connection.
                    DbDataReader reader = null;

                    ManagerProducts managerProducts2 = new ManagerProducts(this.AppPath, this.companyId, this.conexionDelfinEmpresas);

                    while(xmlIteratorPadre2.MoveNext())
					{
						XPathNodeIterator xmlIteratorHijo = xmlIteratorPadre2.Current.SelectChildren(XPathNodeType.Text);
						if(xmlIteratorPadre2.Current.SelectSingleNode("IdMovement").Value.ToString()==folioMovimiento)
						{
							devArt.SetValue(xmlIteratorHijo.Current.SelectSingleNode("Amount").Value,0, renglon);    //--Cantidad
							devArt.SetValue(xmlIteratorHijo.Current.SelectSingleNode("Unit").Value, 2,renglon);    //--Unidad de medida
                            idArticulo = xmlIteratorHijo.Current.SelectSingleNode("IdArticle").Value;
                            string principal = managerProducts2.CodigoPrincipalDeArticulo(idArticulo);
                            idArticulo = principal;
                            if (codigoArticulo == 1)
                            {
                                devArt.SetValue(idArticulo, 1, renglon);
                            }
                            else
                            {
                                string secundario = managerProducts2.CodigoAlternoDeArticulo(idArticulo, codigoArticulo);
                                devArt.SetValue(secundario, 1, renglon);
                            }
                            devArt.SetValue(xmlIteratorHijo.Current.SelectSingleNode("Price").Value, 3,renglon);    //--Precio unitario					                                  										        			                        
							devArt.SetValue("", 4, renglon);                           //--Numero de lote cadena vacia
                            devArt.SetValue("0", 5,renglon);                            //"0"   --precio
                            short moneda = 0;
							// The currency is looked up by the code stored in column 1, which
							// depends on CODARTIC. If no article matches, moneda stays 0.
							reader = dataBase.ExecuteReader("SELECT COD_MON FROM tblCatArticulos WHERE COD1_ART='"+devArt.GetValue(1,renglon).ToString().Replace("'", "''")+"'", connection);
							if (reader.HasRows)
							{
								reader.Read();
								moneda = Convert.ToInt16(reader["COD_MON"]);
							}
							reader.Close();
							decimal Tcambio = 1;
							// Any currency other than 1 triggers a rate lookup, including 0 for an
							// unknown article; if tblMonedas has no such row, Tcambio stays 1.
							if (moneda != 1)//check moneda
							{
								reader = dataBase.ExecuteReader("SELECT TIP_CAM FROM tblMonedas WHERE COD_MON=" + moneda, connection);
								if (reader.HasRows)
								{
									reader.Read();
									Tcambio = Convert.ToDecimal(reader["TIP_CAM"]);
								}
								reader.Close();
							}
                            decimal Costo = 0;
                            decimal ImpuestoIntegrado = 0;
							// Cost and integrated tax are taken for the code and unit pair and
							// scaled by the rate. For example, COS_PRO 10, IMPTO_IMP 1.6 and rate
							// 18 give 180 and 28.8. Without a matching row both stay 0.
							reader = dataBase.ExecuteReader("SELECT COS_PRO,IMPTO_IMP FROM tblUndCosPreArt WHERE COD1_ART='" + devArt.GetValue(1, renglon).ToString().Replace("'", "''") + "' AND COD_UND='" + devArt.GetValue(2, renglon).ToString().Replace("'", "''") + "'", connection);
							if (reader.HasRows)
							{
								reader.Read();
								Costo = Convert.ToDecimal(reader["COS_PRO"]) * Tcambio;
								ImpuestoIntegrado = Convert.ToDecimal(reader["IMPTO_IMP"]) * Tcambio;
							}
							reader.Close();
							devArt.SetValue(Costo.ToString(), 6, renglon);               //---costouni
							devArt.SetValue(ImpuestoIntegrado.ToString(), 7, renglon);   //---i_precimp
							devArt.SetValue(Tcambio.ToString(), 8, renglon);             //--t_cambio
							renglon++;
							if(renglon==cont)
								break;
						}
					}					
					short numcaja = 0;
					// The till number is taken from the first row tblCajas returns, or 0 when the
					// table is empty.
					reader = dataBase.ExecuteReader("SELECT COD_CAJ FROM tblCajas;", connection);
					if (reader.HasRows)
					{
						reader.Read();
						numcaja = Convert.ToInt16(reader["COD_CAJ"]);
					}
					reader.Close();
					// Totals accumulated across all return rows below and passed together to
					// DevolucionGeneraAnticipo.
					decimal impDto = 0;
					decimal impTD = 0; // impuesto extra 
					decimal impTE = 0; // impuesto extra 
					decimal impTotalAntiIGV = 0;
					decimal impuestototal = 0;
					decimal impuestototextrafront = 0;
					decimal impuestoint = 0;
					string codigoArticulo1 = "";
					decimal precioUnitario = 0;
					decimal precioImpuesto = 0;
					string numMovd = "";
					string linkcateg = "";
					string factura = "";
					decimal cierre = 0;
					byte nivel = 0;//monedero
					decimal importIntegrado = 0;
					PS_FuncionesVB.clsFunctions calImp = new PS_FuncionesVB.clsFunctions();
					// Recomputes the totals from the finished matrix. precioUnitario is read from
					// column 0 (quantity) and precioImpuesto from column 3 (price), and the unit
					// in column 2 is passed as numMovd.
					for (short x = 0; x <= devArt.GetLength(1) - 1; x++)//calcular de nuevo
					{
						if (devArt.GetValue(0, x) != null)
						{
							codigoArticulo1 = devArt.GetValue(1, x).ToString();
							precioUnitario = Convert.ToDecimal(devArt.GetValue(0, x));
							precioImpuesto = Convert.ToDecimal(devArt.GetValue(3, x));
							importIntegrado += precioImpuesto * precioUnitario;
							numMovd = devArt.GetValue(2, x).ToString();
							// The three ref outputs are reset before each call, so each row's
							// discount and extra taxes are added exactly once to their running
							// totals.
							impDto = 0;
							impTD = 0;	// impuesto extra 
							impTE = 0; // impuesto extra 
							// The returned integrated tax is added to impuestoint, and the ref
							// outputs are added to impTotalAntiIGV, impuestototal and
							// impuestototextrafront.
							impuestoint += calImp.CalculaImpuestoIntegrado(conexion,codigoArticulo1, precioUnitario, precioImpuesto, numMovd, ref impDto, ref impTD, ref impTE);
							impTotalAntiIGV += impDto;
							impuestototal += impTD;
							impuestototextrafront += impTE;
							// REST_PTOS of the article decides, through nivel, whether this row's
							// amount is added to cierre.
							reader = dataBase.ExecuteReader("SELECT REST_PTOS FROM tblCatArticulos WHERE COD1_ART='" + codigoArticulo1.Replace("'", "''") + "';", connection);
							if (reader.HasRows)
							{
								reader.Read();
								nivel = Convert.ToByte(reader["REST_PTOS"]);
							}
							reader.Close();
							if (nivel == 0)
							{
								// cierre adds the row amount. Example: with amounts 10 and 20 and
								// nivel 0 on both, cierre becomes 30.
								cierre = cierre + precioImpuesto * precioUnitario;
							}
						}
					}
					PS_FuncionesVB.clsCartera cartera = new PS_FuncionesVB.clsCartera();
					bool activo = false;
					// This lookup passes the full ini file path rather than AppPath. Points are
					// off when the value is empty, "(error)" or "0"; any other text turns them on.
					string puntosActivo = FunctionStatic.ReadIni("PUNTOS", "ACTIVO", AppPath + @"\Delfin.ini");
					if (puntosActivo.Length == 0 || puntosActivo == "(error)" || puntosActivo == "0")
					{
						activo = false;
					}
					else
					{
						activo = true;
					}
					// The VARIOS EDICION number is cast to EDICION_PS. PuntoDeVenta selects the
					// PuntoDeVenta project and every other value selects Restaurantes; a
					// non-numeric setting throws.
					EDICION_PS edicion1 = (EDICION_PS)Convert.ToInt16(FunctionStatic.ReadIni("VARIOS", "EDICION", AppPath));
					if (edicion1 == EDICION_PS.PuntoDeVenta)
					{
						// factura and linkcateg are always empty here, and devArt goes by
						// reference together with the till number and points flag.
						cartera.DevolucionGeneraAnticipo(conexion, PSProyectos.PuntoDeVenta, factura, fecha, idCliente, codUser, a_codalm, impTotalAntiIGV, impuestoint, impuestototal, impuestototextrafront, cierre, linkcateg, ref devArt, numcaja, activo, "");
					}
					else
					{
						cartera.DevolucionGeneraAnticipo(conexion, PSProyectos.Restaurantes, factura, fecha, idCliente, codUser, a_codalm, impTotalAntiIGV, impuestoint, impuestototal, impuestototextrafront, cierre, linkcateg, ref devArt, numcaja, activo, "");
					}
				}
				connection.Close();
			}
		}
		/// <summary>
		/// Posts every MovementType 3 movement as a customer payment through
		/// clsCartera.GrabarAbono. Each one is applied to the debt folios listed in its
		/// PaymentRows, and its amount is added to the liquidation's COBRADO total.
		/// </summary>
		public void ReadAbonos(string usuarioRegistra)
		{
			string liquidacion = "";
			XPathNavigator nav = xmlLiquidacion.CreateNavigator();
			XPathNodeIterator xmlIteratorPadre3 = nav.Select("StructTransation/LiquidationFolio");
			// If several LiquidationFolio elements exist, the last one's Folio is used; with none,
			// liquidacion stays empty and the UPDATE matches no FOL_LIQ.
			while(xmlIteratorPadre3.MoveNext())
			{					
				liquidacion = xmlIteratorPadre3.Current.SelectSingleNode("Folio").Value;
			}
			int cont=0;
			XPathNodeIterator xmlIterator = nav.Select("StructTransation/Movements");
			//Datos de la venta				
			while(xmlIterator.MoveNext())
			{
				XPathNodeIterator xmlIteratorEx = xmlIterator.Current.SelectChildren(XPathNodeType.Text);
				if(xmlIteratorEx.Current.SelectSingleNode("MovementType").Value.ToString()=="3")
				{
                    string idVisit = "";										
					string folioMovimiento = "";
					decimal totalversum=0;
					short almacen = 0;
					string folioEnlazar = "";
					
					folioMovimiento = xmlIteratorEx.Current.SelectSingleNode("IdMovement").Value;							
					// Same FOLIOCAJA rule as for sales: 0 makes the payment carry its own
					// IdMovement as folioEnlazar.
					almacen = Convert.ToInt16(FunctionStatic.ReadIni("VTA EN RUTA", "FOLIOCAJA", AppPath));
					if(almacen == 0 )
					{
						folioEnlazar = folioMovimiento;
					}
					idVisit = xmlIteratorEx.Current.SelectSingleNode("IdVisit").Value;					
					totalversum = Convert.ToDecimal(xmlIteratorEx.Current.SelectSingleNode("SaleAmount").Value);
					string idCliente="";
					string idSeller="";
					DateTime fecha=DateTime.Today;
					XPathNodeIterator xmlIteratorPadre = nav.Select("StructTransation/Visits");
					// Unlike the sale lookup, this search stops at the first visit with the same
					// IdVisit.
					while(xmlIteratorPadre.MoveNext())
					{					
						if(xmlIteratorPadre.Current.SelectSingleNode("IdVisit").Value.ToString()==idVisit)
						{
							idCliente = xmlIteratorPadre.Current.SelectSingleNode("IdClient").Value;
							idSeller = xmlIteratorPadre.Current.SelectSingleNode("IdSeller").Value;
							fecha = Convert.ToDateTime(xmlIteratorPadre.Current.SelectSingleNode("VisitDate").Value);
							break;
						}
					}
					DataBase dataBase = new DataBase(this.AppPath, this.companyId, this.conexionDelfinEmpresas);
					DbConnection connection = dataBase.CreateDBConnection();
					// The connection string is read from the connection object before it is opened
					// and then handed to GrabarAbono.
					string conexion = connection.ConnectionString;
					connection.Open();
					cont=0;
					XPathNodeIterator xmlIteratorPadre2 = nav.Select("StructTransation/PaymentRows");
					while(xmlIteratorPadre2.MoveNext())
					{
						if(xmlIteratorPadre2.Current.SelectSingleNode("IdMovement").Value.ToString()==folioMovimiento)
						{
							cont++;
						}
					}
					// Two columns per paid document: the debt folio and the amount applied to it,
					// both as XML text.
					Array facturas = new string[2,cont]; // [columnas,renglones]
					int renglon=0;
					xmlIteratorPadre2 = nav.Select("StructTransation/PaymentRows");
					while(xmlIteratorPadre2.MoveNext())
					{
						XPathNodeIterator xmlIteratorHijo = xmlIteratorPadre2.Current.SelectChildren(XPathNodeType.Text);
						if(xmlIteratorPadre2.Current.SelectSingleNode("IdMovement").Value.ToString()==folioMovimiento)
						{
							facturas.SetValue(xmlIteratorHijo.Current.SelectSingleNode("DebtFolio").Value, 0, renglon);
							facturas.SetValue(xmlIteratorHijo.Current.SelectSingleNode("DebtAmount").Value, 1, renglon);
							renglon++;
							if(renglon==cont)
								break;
						}
					}
					short numcaja=0;
					// Till number from the first tblCajas row, 0 when the table is empty.
					DbDataReader reader = dataBase.ExecuteReader("SELECT COD_CAJ FROM tblCajas;", connection);
					if(reader.HasRows)
					{
						reader.Read();
						numcaja = Convert.ToInt16(reader["COD_CAJ"]);
					}
					reader.Close();
					connection.Close();
					// COBRADO grows by the movement's SaleAmount. For example, a payment of 300
					// spread over two folios of 100 and 200 adds 300 once.
					dataBase.ExecuteCommand("UPDATE tblLiquidaciones SET COBRADO= COBRADO + '"+totalversum+"' WHERE FOL_LIQ='" + liquidacion.Replace("'", "''") + "'");
					short tipoAbono=1;
					short moViAb=0;
					// The ABCLIENTE ini text is passed to GrabarAbono unchanged as fechaValor.
					string fechaValor = FunctionStatic.ReadIni("VTA EN RUTA", "ABCLIENTE", AppPath);
					string referencia="";
					PS_FuncionesVB.clsCartera cartera = new PS_FuncionesVB.clsCartera();
					// Fixed tipoAbono 1 and moViAb 0. facturas and liquidacion go by reference, so
					// GrabarAbono may update them.
					cartera.GrabarAbono(tipoAbono,totalversum,moViAb,fecha,fechaValor,idCliente,usuarioRegistra,referencia,numcaja,conexion,ref facturas, folioEnlazar, ref liquidacion, "", 0, 0, 0, 0);
				}
			}
		}
		
		/// <summary>
		/// Returns all MovementType 5 rows as one 3-column matrix: quantity, article code and unit,
		/// with movements appended in document order. It returns null when no such movement exists.
		/// </summary>
		public Array ReadIntercambios()
		{
			DataBase dataBase = new DataBase(this.AppPath, this.companyId, this.conexionDelfinEmpresas);
			DbConnection connection = dataBase.CreateDBConnection();
			connection.Open();
			Array intercambios = null;
			Array intercambiosMovimiento = null;
			int cont=0;
			XPathNavigator nav = xmlLiquidacion.CreateNavigator();
			XPathNodeIterator xmlIterator = nav.Select("StructTransation/Movements");
			//Datos de la venta				
			while(xmlIterator.MoveNext())
			{
				XPathNodeIterator xmlIteratorEx = xmlIterator.Current.SelectChildren(XPathNodeType.Text);
				if(xmlIteratorEx.Current.SelectSingleNode("MovementType").Value.ToString()=="5")
				{					
                    string idVisit = "";
					string folioMovimiento = "";					
					folioMovimiento = xmlIteratorEx.Current.SelectSingleNode("IdMovement").Value;
					idVisit = xmlIteratorEx.Current.SelectSingleNode("IdVisit").Value;
					//Detalle venta
					cont=0;
					XPathNodeIterator xmlIteratorPadre = nav.Select("StructTransation/SaleRows");
					while(xmlIteratorPadre.MoveNext())
					{
						if(xmlIteratorPadre.Current.SelectSingleNode("IdMovement").Value.ToString()==folioMovimiento)
						{
							cont++;
						}
					}
					// A fresh matrix per exchange movement; column 1 holds the principal or
					// alternate code according to CODARTIC.
					intercambiosMovimiento = new string[3,cont]; // [columnas,renglones]
					int renglon = 0;
                    string idArticulo = "";
                    short codigoArticulo = Convert.ToInt16(FunctionStatic.ReadIni("VTA EN RUTA", "CODARTIC", AppPath));
                    xmlIteratorPadre = nav.Select("StructTransation/SaleRows");

                    ManagerProducts managerProducts3 = new ManagerProducts(this.AppPath, this.companyId, this.conexionDelfinEmpresas);
                    while(xmlIteratorPadre.MoveNext())
					{
						XPathNodeIterator xmlIteratorHijo = xmlIteratorPadre.Current.SelectChildren(XPathNodeType.Text);
						if(xmlIteratorPadre.Current.SelectSingleNode("IdMovement").Value.ToString()==folioMovimiento)
						{
							intercambiosMovimiento.SetValue(xmlIteratorHijo.Current.SelectSingleNode("Amount").Value, 0, renglon);
							intercambiosMovimiento.SetValue(xmlIteratorHijo.Current.SelectSingleNode("Unit").Value, 2, renglon);
                            idArticulo = xmlIteratorHijo.Current.SelectSingleNode("IdArticle").Value;
                            string principal = managerProducts3.CodigoPrincipalDeArticulo(idArticulo);
                            idArticulo = principal;
                            if (codigoArticulo == 1)
                            {
                                intercambiosMovimiento.SetValue(idArticulo, 1, renglon);
                            }
                            else
                            {
                                string secundario = managerProducts3.CodigoAlternoDeArticulo(idArticulo, codigoArticulo);
                                intercambiosMovimiento.SetValue(secundario, 1, renglon);
                            }
                            renglon++;
							if(renglon==cont)
								break;
						}
					}
					// The first movement's matrix is used as is. Later ones are merged by
					// allocating a larger array and copying the earlier rows and then the new
					// rows.
					if (intercambios == null)
					{
						intercambios = intercambiosMovimiento;
					}
					else
					{
						Type currentType = intercambiosMovimiento.GetType().GetElementType();
						Array intercambiosPrevios = intercambios;
						// Example: 2 earlier rows plus 3 new rows give 5 rows. In each column, the
						// first loop copies rows 0 and 1, leaving indiceY at 2. The second loop
						// then fills rows 2 to 4 from new rows 0 to 2.
						intercambios = Array.CreateInstance(currentType, 3, intercambios.GetLength(1) + intercambiosMovimiento.GetLength(1));
						short indiceX = 0;
						for (short i = 0; i < intercambios.GetLength(0); i++)
						{
							short indiceY;
							for (indiceY = 0; indiceY < intercambiosPrevios.GetLength(1); indiceY++)
								intercambios.SetValue(intercambiosPrevios.GetValue(i, indiceY), (int)i, (int)indiceY);

							for (indiceX = indiceY; indiceX < intercambiosMovimiento.GetLength(1) + indiceY; indiceX++)
								intercambios.SetValue(intercambiosMovimiento.GetValue(i, indiceX - indiceY), (int)i, (int)indiceX);
						}
                    }
				}
			}
			connection.Close();
			return intercambios;
		}

		/// <summary>
		/// Inserts one tblVisitasRuta row per Visits element, tagged with the last LiquidationFolio
		/// in the document. Arrival, exit and visit date are parsed from the XML and written in the
		/// format that MiteVo.Formatos produces for the database provider number.
		/// </summary>
		public void ReadVisitas()
		{
			DataBase dataBase = new DataBase(this.AppPath, this.companyId, this.conexionDelfinEmpresas);
			string liquidacion = "";
			XPathNavigator nav = xmlLiquidacion.CreateNavigator();
			XPathNodeIterator xmlIteratorPadre3 = nav.Select("StructTransation/LiquidationFolio");
			while(xmlIteratorPadre3.MoveNext())
			{					
				liquidacion = xmlIteratorPadre3.Current.SelectSingleNode("Folio").Value;
			}
			XPathNodeIterator xmlIterator = nav.Select("StructTransation/Visits");
			//Datos de la venta				
			while(xmlIterator.MoveNext())
			{
				string idClient = xmlIterator.Current.SelectSingleNode("IdClient").Value;
				string report = xmlIterator.Current.SelectSingleNode("Report").Value;
				string notes = xmlIterator.Current.SelectSingleNode("Note").Value;
				DateTime dSalida = Convert.ToDateTime(xmlIterator.Current.SelectSingleNode("ExitHour").Value);
				DateTime dLlegada = Convert.ToDateTime(xmlIterator.Current.SelectSingleNode("ArrivalHour").Value);
				DateTime fecha = Convert.ToDateTime(xmlIterator.Current.SelectSingleNode("VisitDate").Value);
                // MovementNumber is stored as NUM_TRANS; it is parsed as Int64 and written without
                // quotes.
                long numTrans = Convert.ToInt64(xmlIterator.Current.SelectSingleNode("MovementNumber").Value);
                byte providerNumber = dataBase.ProviderNumber;
                // Text values have single quotes doubled; the time and date literals come from
                // GenerarHora and GenerarFecha for the provider, so their quoting depends on those
                // helpers.
                dataBase.ExecuteCommand("INSERT INTO tblVisitasRuta (FOL_LIQ, CLIENTE, HR_LLEG, HR_SAL, COD_REP, NOTAS, FECHA, NUM_TRANS) " +
                    "VALUES ('" + liquidacion.Replace("'", "''") + "', '" + idClient.Replace("'", "''") + "', " + MiteVo.Formatos.GenerarHora(dLlegada, providerNumber) + ", "+ 
                    MiteVo.Formatos.GenerarHora(dSalida, providerNumber) + ", '" + report.Replace("'", "''") + "', '" + notes.Replace("'", "''") + "', " + MiteVo.Formatos.GenerarFecha(fecha, 
                    providerNumber) + ", " + numTrans + ")");
			}
		}
		/// <summary>
		/// Sums the quantity of one article in one unit over all MovementType 1 sale rows. For
		/// example, matching rows of 2 and 3 in two sales return 5. Unmatched article or unit gives
		/// 0.
		/// </summary>
		public decimal CantidadVendida(string codigoArticulo, string codigoUnidad)
		{
			DataBase dataBase = new DataBase(this.AppPath, this.companyId, this.conexionDelfinEmpresas);
			DbConnection connection = dataBase.CreateDBConnection();
			connection.Open();
			string codigoArticulo1="";
			decimal cantidad=0;
			XPathNavigator nav = xmlLiquidacion.CreateNavigator();
			XPathNodeIterator xmlIterator = nav.Select("StructTransation/Movements");
			while(xmlIterator.MoveNext())
			{
				XPathNodeIterator xmlIteratorEx = xmlIterator.Current.SelectChildren(XPathNodeType.Text);
				if(xmlIteratorEx.Current.SelectSingleNode("MovementType").Value.ToString()=="1")
				{
					string folioMovimiento = "";                
					folioMovimiento = xmlIteratorEx.Current.SelectSingleNode("IdMovement").Value;
                    string idVisit = xmlIteratorEx.Current.SelectSingleNode("IdVisit").Value;
					string idCliente="";
					XPathNodeIterator xmlIteratorPadre = nav.Select("StructTransation/Visits");
					while(xmlIteratorPadre.MoveNext())
					{					
						if(xmlIteratorPadre.Current.SelectSingleNode("IdVisit").Value.ToString()==idVisit)
						{
							idCliente = xmlIteratorPadre.Current.SelectSingleNode("IdClient").Value;
						}
					}
                    short codigoArticulo2 = Convert.ToInt16(FunctionStatic.ReadIni("VTA EN RUTA", "CODARTIC", AppPath));
                    XPathNodeIterator xmlIteratorPadre2 = nav.Select("StructTransation/SaleRows");
                    ManagerProducts managerProducts4 = new ManagerProducts(this.AppPath, this.companyId, this.conexionDelfinEmpresas);
                    // The parameter itself is replaced by its principal code inside the movement
                    // loop, and that value is used for every later comparison.
                    string principal = managerProducts4.CodigoPrincipalDeArticulo(codigoArticulo);
                    codigoArticulo = principal;
                    while (xmlIteratorPadre2.MoveNext())
					{
						XPathNodeIterator xmlIteratorHijo = xmlIteratorPadre2.Current.SelectChildren(XPathNodeType.Text);
						if(xmlIteratorPadre2.Current.SelectSingleNode("IdMovement").Value.ToString()==folioMovimiento)
						{
                            // The code compared with IdArticle follows CODARTIC: the principal
                            // code for 1, otherwise the alternate code of that kind. IdArticle
                            // from the XML is compared as sent.
                            if (codigoArticulo2 == 1)
                            {
                                codigoArticulo1 = codigoArticulo;
                            }
                            else
                            {
                                string secundario = managerProducts4.CodigoAlternoDeArticulo(codigoArticulo, codigoArticulo2);
                                codigoArticulo1 = secundario;
                            }
                            // Both the article code and the unit must match exactly as strings for
                            // the row's Amount to be added.
                            if (codigoArticulo1==xmlIteratorHijo.Current.SelectSingleNode("IdArticle").Value.ToString() && codigoUnidad==xmlIteratorHijo.Current.SelectSingleNode("Unit").Value.ToString())
							{
								cantidad = cantidad + Convert.ToDecimal(xmlIteratorHijo.Current.SelectSingleNode("Amount").Value);
							}
						}
					}
				}
			}
			connection.Close();
			return cantidad;
		}

		/// <summary>
		/// Obtiene las ventas
		/// </summary>
		/// <returns></returns>
		public Ventas GetVentas()
		{
			// Builds one Venta per MovementType 1 movement with folio, total, PaymentForm as Tipo,
			// client and a Detalle for each matching SaleRow. Nothing is read from or written to
			// the database.
			Ventas ventas = new Ventas();

			int cont = 0;
			XPathNavigator nav = xmlLiquidacion.CreateNavigator();
			XPathNodeIterator xmlIterator = nav.Select("StructTransation/Movements");
			//Datos de la venta				
			while(xmlIterator.MoveNext())
			{
				XPathNodeIterator xmlIteratorEx = xmlIterator.Current.SelectChildren(XPathNodeType.Text);
				if(xmlIteratorEx.Current.SelectSingleNode("MovementType").Value.ToString()=="1")
				{
                    string idVisit = "";
                    Venta venta = new Venta();
					venta.folio = xmlIteratorEx.Current.SelectSingleNode("IdMovement").Value;
					venta.Total = Convert.ToDecimal(xmlIteratorEx.Current.SelectSingleNode("SaleAmount").Value);
					// PaymentForm is converted to a byte, so a value outside 0 to 255 or a
					// non-numeric value throws.
					venta.Tipo = Convert.ToByte(xmlIteratorEx.Current.SelectSingleNode("PaymentForm").Value);
					idVisit = xmlIteratorEx.Current.SelectSingleNode("IdVisit").Value;
					XPathNodeIterator xmlIteratorPadre = nav.Select("StructTransation/Visits");
					while(xmlIteratorPadre.MoveNext())
					{					
						if(xmlIteratorPadre.Current.SelectSingleNode("IdVisit").Value.ToString()==idVisit)
						{
							venta.CodigoCliente = xmlIteratorPadre.Current.SelectSingleNode("IdClient").Value;							
						}
					}
					//Detalle venta
					XPathNodeIterator xmlIteratorPadre2 = nav.Select("StructTransation/SaleRows");								

					cont=0;
					while(xmlIteratorPadre2.MoveNext())
					{
						if(xmlIteratorPadre2.Current.SelectSingleNode("IdMovement").Value.ToString()==venta.Folio)
						{
							cont++;
						}
					}
					int renglon = 0;
					xmlIteratorPadre2 = nav.Select("StructTransation/SaleRows");
					while(xmlIteratorPadre2.MoveNext())
					{
						XPathNodeIterator xmlIteratorHijo = xmlIteratorPadre2.Current.SelectChildren(XPathNodeType.Text);
						if( xmlIteratorPadre2.Current.SelectSingleNode("IdMovement").Value.ToString()==venta.Folio)
						{
							Detalle detalle = new Detalle( 
								Convert.ToDecimal(xmlIteratorHijo.Current.SelectSingleNode("Amount").Value),
								xmlIteratorHijo.Current.SelectSingleNode("IdArticle").Value.ToString(),
								Convert.ToDecimal(xmlIteratorHijo.Current.SelectSingleNode("Price").Value),
								xmlIteratorHijo.Current.SelectSingleNode("Unit").Value.ToString(),
								String.Empty);
							// Each row's Detalle carries quantity, article, price and unit from
							// the XML as given, with no code conversion, and is attached to the
							// sale through its += operator.
							venta += detalle;
							renglon++;
							if(renglon==cont)
								break;
						}
					}
					// The sale is assigned through the collection's indexer at position Count,
					// once all its rows are attached.
					ventas[ventas.Count] = venta;
				}
			}
			return ventas;
		}

		/// <summary>
		/// Obtiene los Pagos
		/// </summary>
		/// <returns></returns>
		public Pagos GetPagos()
		{
			// Builds one Pago per MovementType 3 movement with folio, total, client and one
			// DetallePago per matching PaymentRow holding the debt amount and folio.
			Pagos pagos = new Pagos();

			int cont = 0;
			XPathNavigator nav = xmlLiquidacion.CreateNavigator();
			XPathNodeIterator xmlIterator = nav.Select("StructTransation/Movements");
			//Datos de la venta				
			while(xmlIterator.MoveNext())
			{
				XPathNodeIterator xmlIteratorEx = xmlIterator.Current.SelectChildren(XPathNodeType.Text);
				if(xmlIteratorEx.Current.SelectSingleNode("MovementType").Value.ToString()=="3")
				{
                    string idVisit = "";
                    Pago pago = new Pago();
					pago.Folio = xmlIteratorEx.Current.SelectSingleNode("IdMovement").Value;
					idVisit = xmlIteratorEx.Current.SelectSingleNode("IdVisit").Value;
					pago.total = Convert.ToDecimal(xmlIteratorEx.Current.SelectSingleNode("SaleAmount").Value);
					XPathNodeIterator xmlIteratorPadre = nav.Select("StructTransation/Visits");
					while(xmlIteratorPadre.MoveNext())
					{					
						if(xmlIteratorPadre.Current.SelectSingleNode("IdVisit").Value.ToString()==idVisit)
						{
							pago.CodigoCliente = xmlIteratorPadre.Current.SelectSingleNode("IdClient").Value;
							// As in ReadAbonos, the first visit with the same IdVisit supplies the
							// client.
							break;
						}
					}
					cont=0;
					XPathNodeIterator xmlIteratorPadre2 = nav.Select("StructTransation/PaymentRows");
					while(xmlIteratorPadre2.MoveNext())
					{
						if(xmlIteratorPadre2.Current.SelectSingleNode("IdMovement").Value.ToString()==pago.Folio)
						{
							cont++;
						}
					}
					int renglon = 0;
					xmlIteratorPadre2 = nav.Select("StructTransation/PaymentRows");
					while(xmlIteratorPadre2.MoveNext())
					{
						XPathNodeIterator xmlIteratorHijo = xmlIteratorPadre2.Current.SelectChildren(XPathNodeType.Text);
						if( xmlIteratorPadre2.Current.SelectSingleNode("IdMovement").Value.ToString()==pago.Folio)
						{
							DetallePago detalle = new DetallePago( 
								Convert.ToDecimal(xmlIteratorHijo.Current.SelectSingleNode("DebtAmount").Value),
								xmlIteratorHijo.Current.SelectSingleNode("DebtFolio").Value.ToString());
							pago += detalle;
							renglon++;
							if(renglon==cont)
								break;
						}
					}
					pagos[pagos.Count] = pago;
				}
			}
			return pagos;
		}

		/// <summary>
		/// Obtiene los Pedidos
		/// </summary>
		/// <returns></returns>
		public Pedidos GetPedidos()
		{
			// Builds one Pedido per MovementType 2 movement from the same SaleRows used by
			// ReadPedidos, with article codes exactly as sent in the XML.
			Pedidos pedidos = new Pedidos();

			int cont = 0;
			XPathNavigator nav = xmlLiquidacion.CreateNavigator();
			XPathNodeIterator xmlIterator = nav.Select("StructTransation/Movements");
            //Datos de la venta				
			while(xmlIterator.MoveNext())
			{
				XPathNodeIterator xmlIteratorEx = xmlIterator.Current.SelectChildren(XPathNodeType.Text);
				if(xmlIteratorEx.Current.SelectSingleNode("MovementType").Value.ToString()=="2")
				{
					string idVisit = "";
					Pedido pedido = new Pedido();
					pedido.Folio = xmlIteratorEx.Current.SelectSingleNode("IdMovement").Value;
					pedido.Total = Convert.ToDecimal(xmlIteratorEx.Current.SelectSingleNode("SaleAmount").Value);
					idVisit = xmlIteratorEx.Current.SelectSingleNode("IdVisit").Value;
					XPathNodeIterator xmlIteratorPadre = nav.Select("StructTransation/Visits");
					while(xmlIteratorPadre.MoveNext())
					{					
						if(xmlIteratorPadre.Current.SelectSingleNode("IdVisit").Value.ToString()==idVisit)
						{
							pedido.CodigoCliente = xmlIteratorPadre.Current.SelectSingleNode("IdClient").Value;
							
						}
					}					
					cont=0;
					XPathNodeIterator xmlIteratorPadre2 = nav.Select("StructTransation/SaleRows");
					while(xmlIteratorPadre2.MoveNext())
					{
						if(xmlIteratorPadre2.Current.SelectSingleNode("IdMovement").Value.ToString()==pedido.Folio)
						{
							cont++;
						}
					}
					int renglon = 0;
					xmlIteratorPadre2 = nav.Select("StructTransation/SaleRows");
					while(xmlIteratorPadre2.MoveNext())
					{
						XPathNodeIterator xmlIteratorHijo = xmlIteratorPadre2.Current.SelectChildren(XPathNodeType.Text);
						if( xmlIteratorPadre2.Current.SelectSingleNode("IdMovement").Value.ToString()==pedido.Folio)
						{
							Detalle detalle = new Detalle( 
								Convert.ToDecimal(xmlIteratorHijo.Current.SelectSingleNode("Amount").Value),
								xmlIteratorHijo.Current.SelectSingleNode("IdArticle").Value.ToString(),
								Convert.ToDecimal(xmlIteratorHijo.Current.SelectSingleNode("Price").Value),
								xmlIteratorHijo.Current.SelectSingleNode("Unit").Value.ToString(),
								"");
							pedido += detalle;
							renglon++;
							if(renglon==cont)
								break;
						}
					}
					pedidos[pedidos.Count] = pedido;
				}
			}
			return pedidos;
		}

		/// <summary>
		/// Obtiene las devoluciones
		/// </summary>
		/// <returns></returns>
		public Devoluciones GetDevoluciones()
		{
			// Builds one Devolucion per MovementType 4 movement, with client and Detalle rows
			// taken from SaleRows as sent.
			Devoluciones devoluciones = new Devoluciones();

			int cont = 0;
			XPathNavigator nav = xmlLiquidacion.CreateNavigator();
			XPathNodeIterator xmlIterator = nav.Select("StructTransation/Movements");
			//Datos de la venta				
			while(xmlIterator.MoveNext())
			{
				// A DataBase and open connection are made for every Movements element and closed
				// at the end of each pass of the loop.
				DataBase dataBase = new DataBase(this.AppPath, this.companyId, this.conexionDelfinEmpresas);
				DbConnection connection = dataBase.CreateDBConnection();
				string conexion = dataBase.ConnectionString;
				connection.Open();
				XPathNodeIterator xmlIteratorEx = xmlIterator.Current.SelectChildren(XPathNodeType.Text);
												
				if(xmlIteratorEx.Current.SelectSingleNode("MovementType").Value.ToString()=="4")
				{
					string idVisit = "";
					Devolucion devolucion = new Devolucion();
					devolucion.Folio = xmlIteratorEx.Current.SelectSingleNode("IdMovement").Value;
					idVisit = xmlIteratorEx.Current.SelectSingleNode("IdVisit").Value;
					XPathNodeIterator xmlIteratorPadre = nav.Select("StructTransation/Visits");
					while(xmlIteratorPadre.MoveNext())
					{					
						if(xmlIteratorPadre.Current.SelectSingleNode("IdVisit").Value.ToString()==idVisit)
						{
							devolucion.CodigoCliente = xmlIteratorPadre.Current.SelectSingleNode("IdClient").Value;
						}
					}
					//Detalle venta
					XPathNodeIterator xmlIteratorPadre2 = nav.Select("StructTransation/SaleRows");								

					cont=0;
					while(xmlIteratorPadre2.MoveNext())
					{
						if(xmlIteratorPadre2.Current.SelectSingleNode("IdMovement").Value.ToString()==devolucion.Folio)
						{
							cont++;
						}
					}
					int renglon = 0;
					xmlIteratorPadre2 = nav.Select("StructTransation/SaleRows");
					while(xmlIteratorPadre2.MoveNext())
					{
						XPathNodeIterator xmlIteratorHijo = xmlIteratorPadre2.Current.SelectChildren(XPathNodeType.Text);
						if( xmlIteratorPadre2.Current.SelectSingleNode("IdMovement").Value.ToString()==devolucion.Folio)
						{
							Detalle detalle = new Detalle( 
								Convert.ToDecimal(xmlIteratorHijo.Current.SelectSingleNode("Amount").Value),
								xmlIteratorHijo.Current.SelectSingleNode("IdArticle").Value.ToString(),
								Convert.ToDecimal(xmlIteratorHijo.Current.SelectSingleNode("Price").Value),
								xmlIteratorHijo.Current.SelectSingleNode("Unit").Value.ToString(),
								"");
							devolucion += detalle;
							renglon++;
							if(renglon==cont)
								break;
						}
					}
					devoluciones[devoluciones.Count] = devolucion;
				}
				connection.Close();
			}
			return devoluciones;	
		}

		/// <summary>
		/// Obtiene los intercambios
		/// </summary>
		/// <returns></returns>
		public Intercambios GetIntercambios()
		{
			// Builds one Intercambio per MovementType 5 movement, with client and Detalle rows,
			// keeping the raw XML article codes that ReadIntercambios converts.
			Intercambios intercambios = new Intercambios();
			int cont = 0;
			XPathNavigator nav = xmlLiquidacion.CreateNavigator();
			XPathNodeIterator xmlIterator = nav.Select("StructTransation/Movements");
			//Datos de la venta				
			while(xmlIterator.MoveNext())
			{
				XPathNodeIterator xmlIteratorEx = xmlIterator.Current.SelectChildren(XPathNodeType.Text);
				if(xmlIteratorEx.Current.SelectSingleNode("MovementType").Value.ToString()=="5")
				{					
                    string idVisit = "";
                    Intercambio intercmabio = new Intercambio();
					intercmabio.Folio = xmlIteratorEx.Current.SelectSingleNode("IdMovement").Value;
					idVisit = xmlIteratorEx.Current.SelectSingleNode("IdVisit").Value;					
					XPathNodeIterator xmlIteratorPadre = nav.Select("StructTransation/Visits");
					while(xmlIteratorPadre.MoveNext())
					{					
						if(xmlIteratorPadre.Current.SelectSingleNode("IdVisit").Value.ToString()==idVisit)
						{
							intercmabio.CodigoCliente = xmlIteratorPadre.Current.SelectSingleNode("IdClient").Value;							
						}
					}
					//Detalle venta
					cont=0;
					XPathNodeIterator xmlIteratorPadre2 = nav.Select("StructTransation/SaleRows");
					while(xmlIteratorPadre2.MoveNext())
					{
						if(xmlIteratorPadre2.Current.SelectSingleNode("IdMovement").Value.ToString()==intercmabio.Folio)
						{
							cont++;
						}
					}
					int renglon = 0;
					xmlIteratorPadre2 = nav.Select("StructTransation/SaleRows");
					while(xmlIteratorPadre2.MoveNext())
					{
						XPathNodeIterator xmlIteratorHijo = xmlIteratorPadre2.Current.SelectChildren(XPathNodeType.Text);
						if( xmlIteratorPadre2.Current.SelectSingleNode("IdMovement").Value.ToString()==intercmabio.Folio)
						{
							Detalle detalle = new Detalle( 
								Convert.ToDecimal(xmlIteratorHijo.Current.SelectSingleNode("Amount").Value),
								xmlIteratorHijo.Current.SelectSingleNode("IdArticle").Value.ToString(),
								Convert.ToDecimal(xmlIteratorHijo.Current.SelectSingleNode("Price").Value),
								xmlIteratorHijo.Current.SelectSingleNode("Unit").Value.ToString(),
								string.Empty);
							intercmabio += detalle;
							renglon++;
							if(renglon==cont)
								break;
						}
					}
					intercambios[intercambios.Count] = intercmabio;
				}
			}
			return intercambios;
		}
	}
}
