namespace Pacific
{
	/// <summary>
	/// A movement concept of tblConceptos, as ManagerConceptos.GetConceptos reads it: its code, its
	/// current folio (FOL_CON), the movement type it books (TIP_MOV) and whether it is used up (AGOTADO).
	/// </summary>
	public class Concepto
	{
		private string codigo;
		private string descripcion;
		private string folio;
		private string tipoMovimiento;
		private string folioExtra;
		private byte agotado;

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

		public string Folio
		{
			get
			{
				return this.folio;
			}
			set
			{
				this.folio = value;
			}
		}

		public string TipoMovimiento
		{
			get
			{
				return this.tipoMovimiento;
			}
			set
			{
				this.tipoMovimiento = value;
			}
		}

		public string FolioExtra
		{
			get
			{
				return this.folioExtra;
			}
			set
			{
				this.folioExtra = value;
			}
		}

		public byte Agotado
		{
			get
			{
				return this.agotado;
			}
			set
			{
				this.agotado = value;
			}
		}
	}
}
