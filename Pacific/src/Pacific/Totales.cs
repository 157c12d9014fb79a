namespace Pacific
{
	/// <summary>
	/// Amounts of an order (PedidoED): subtotal without tax (SUB_PED), its tax (IVA_PED) and the total
	/// (TOT_PED).
	/// </summary>
	public class Totales
	{
		private decimal subTotal;
		private decimal iva;
		private decimal total;

		public decimal SubTotal
		{
			get
			{
				return this.subTotal;
			}
			set
			{
				this.subTotal = value;
			}
		}

		public decimal Iva
		{
			get
			{
				return this.iva;
			}
			set
			{
				this.iva = value;
			}
		}

		public decimal Total
		{
			get
			{
				return this.total;
			}
			set
			{
				this.total = value;
			}
		}
	}
}
