/*
 * Wraps a single call to the external clsFastFood.DevuelvePrecioNet routine. The constructors
 * store the inputs, swap the article code for its principal code through ManagerProducts, and then
 * call GetPrecio. GetPrecio hands almost every field to that routine by reference, so the same
 * fields carry the inputs in and the priced results out. The read-only properties expose whatever
 * the routine left in those fields, and Error tells whether it returned 1.
 */
namespace Dortavex
{

	public class DevuelvePrecio
	{
		private decimal cantidadArticulo;

		private System.Array arrayPartidas;

		private decimal precioConImpuesto;

		private decimal precioSinImpuesto;

		private decimal impuestoExento;

		private byte gravable;

		private decimal totalImpuesto1;

		private decimal totalImpuesto2;

		private decimal descuento;

		/// <summary>
		/// Passed in as false and never exposed; whatever the routine writes to these four flags
		/// stays private.
		/// </summary>
		private bool VerBascula;

		private bool SumaCantidad;

		private bool Checador;

		private bool PV;

		private bool error;

		private string connectionString = "";

		private string codigoCliente = "";

		private string codigo1Articulo = "";

		private string codigoUnidad = "";

		private string AppPath = "";

		private string equivalenciaUnidad = "";

		private string descripcionArticulo = "";

		/// <summary>
		/// Starts at 2 and is handed to the routine by reference like every other field.
		/// </summary>
		private short Opcion = 2;

		public string Codigo1Articulo
		{
			get
			{
				return this.codigo1Articulo;
			}
		}

		public decimal PrecioConImpuesto
		{
			get
			{
				return this.precioConImpuesto;
			}
		}

		public decimal PrecioSinImpuesto
		{
			get
			{
				return this.precioSinImpuesto;
			}
		}

		public decimal ImpuestoExento
		{
			get
			{
				return this.impuestoExento;
			}
		}

		public byte Gravable
		{
			get
			{
				return this.gravable;
			}
		}

		public decimal TotalImpuesto1
		{
			get
			{
				return this.totalImpuesto1;
			}
		}

		public decimal TotalImpuesto2
		{
			get
			{
				return this.totalImpuesto2;
			}
		}

		public decimal Descuento
		{
			get
			{
				return this.descuento;
			}
		}

		public decimal CantidadArticulo
		{
			get
			{
				return this.cantidadArticulo;
			}
		}

		public string CodigoUnidad
		{
			get
			{
				return this.codigoUnidad;
			}
		}

		public string EquivalenciaUnidad
		{
			get
			{
				return this.equivalenciaUnidad;
			}
		}

		public string DescripcionArticulo
		{
			get
			{
				return this.descripcionArticulo;
			}
		}

		public string CodigoCliente
		{
			get
			{
				return this.codigoCliente;
			}
		}

		public bool Error
		{
			get
			{
				return this.error;
			}
		}

		/// <summary>
		/// This overload leaves codigoUnidad as an empty string, so the routine receives no unit.
		/// companyId is used only to build the ManagerProducts lookup.
		/// </summary>
		public DevuelvePrecio(string codigoCliente, decimal cantidadArticulo, string codigo1Articulo, System.Array arrayPartidas, string connectionString, string AppPath, short companyId)
		{
			this.codigoCliente = codigoCliente;
			this.cantidadArticulo = cantidadArticulo;
			ManagerProducts managerProducts = new ManagerProducts(AppPath, companyId, connectionString);
			// The stored code is the principal code, so Codigo1Articulo may differ from the value
			// passed in.
			this.codigo1Articulo = managerProducts.CodigoPrincipalDeArticulo(codigo1Articulo);
			this.arrayPartidas = arrayPartidas;
			this.AppPath = AppPath;
			this.connectionString = connectionString;
			this.GetPrecio();
		}

		public DevuelvePrecio(string codigoCliente, decimal cantidadArticulo, string codigo1Articulo, string codigoUnidad, System.Array arrayPartidas, string connectionString, string AppPath, short companyId)
		{
			this.codigoCliente = codigoCliente;
			this.cantidadArticulo = cantidadArticulo;
			ManagerProducts managerProducts = new ManagerProducts(AppPath, companyId, connectionString);
			this.codigo1Articulo = managerProducts.CodigoPrincipalDeArticulo(codigo1Articulo);
			this.codigoUnidad = codigoUnidad;
			this.arrayPartidas = arrayPartidas;
			this.AppPath = AppPath;
			this.connectionString = connectionString;
			this.GetPrecio();
		}

		/// <summary>
		/// Fields are passed by ref because C# cannot pass properties by reference. The routine may
		/// therefore overwrite inputs such as codigo1Articulo or cantidadArticulo as well as the
		/// price outputs.
		/// </summary>
		private void GetPrecio()
		{
			PS_Comandas.clsFastFood clsFastFood = new PS_Comandas.clsFastFood();
			// Only a return of exactly 1 marks an error; any other value leaves Error false, and
			// the output fields keep whatever the call wrote.
			if (clsFastFood.DevuelvePrecioNet(ref this.connectionString, ref this.codigo1Articulo, ref this.precioConImpuesto, ref this.precioSinImpuesto, ref this.impuestoExento, ref this.gravable, ref this.totalImpuesto1, ref this.totalImpuesto2, ref this.descuento, ref this.cantidadArticulo, ref this.codigoUnidad, ref this.equivalenciaUnidad, ref this.descripcionArticulo, ref this.VerBascula, ref this.SumaCantidad, ref this.Opcion, ref this.arrayPartidas, ref this.AppPath, ref this.codigoCliente, ref this.Checador, ref this.PV) == 1)
			{
				this.error = true;
			}
		}
	}
}
