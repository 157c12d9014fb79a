/*
 * Holds the four text fields of one city record. Each property reads and writes its field without
 * checks, so null and empty values pass through unchanged.
 */
namespace Pacific
{
	/// <summary>
	/// A city of tblCiudad, as Functions.GetCiudad reads it.
	/// </summary>
	public class Ciudad
	{
		private string codigo;
		private string nomenclatura;
		private string descripcion;
		private string area;

		public string Codigo
		{
			get
			{
				return codigo;
			}
			set
			{
				codigo= value;
			}
		}

		public string Nomenclatura
		{
			get
			{
				return nomenclatura;
			}
			set
			{
				nomenclatura= value;
			}
		}

		public string Descripcion
		{
			get
			{
				return descripcion;
			}
			set
			{
				descripcion= value;
			}
		}

		public string Area
		{
			get
			{
				return area;
			}
			set
			{
				area= value;
			}
		}
	}
}
