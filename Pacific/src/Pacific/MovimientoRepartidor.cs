namespace Pacific
{
	/// <summary>
	/// One charge of a courier's ledger (tblMovRepartidor), as ManagerVendedores.GetMovimientos reads it:
	/// the sale note and order it came from, its folios and concept, the amount charged and what is still owed.
	/// </summary>
	public class MovimientoRepartidor
	{
		private string folioNotaVenta;
		private string folioPedido;
		private string folioGeneral;
		private string folioConcepto;
		private string codigoConcepto;
		private string codigoGeneral;
		private decimal importe;
		private string vendedor;
		private decimal saldo;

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

		public string FolioPedido
		{
			get
			{
				return this.folioPedido;
			}
			set
			{
				this.folioPedido = value;
			}
		}

		public string FolioGeneral
		{
			get
			{
				return this.folioGeneral;
			}
			set
			{
				this.folioGeneral = value;
			}
		}

		public string FolioConcepto
		{
			get
			{
				return this.folioConcepto;
			}
			set
			{
				this.folioConcepto = value;
			}
		}

		public string CodigoConcepto
		{
			get
			{
				return this.codigoConcepto;
			}
			set
			{
				this.codigoConcepto = value;
			}
		}

		public string CodigoGeneral
		{
			get
			{
				return this.codigoGeneral;
			}
			set
			{
				this.codigoGeneral = value;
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

		public string Vendedor
		{
			get
			{
				return this.vendedor;
			}
			set
			{
				this.vendedor = value;
			}
		}

		public decimal Saldo
		{
			get
			{
				return this.saldo;
			}
			set
			{
				this.saldo = value;
			}
		}
	}
}
