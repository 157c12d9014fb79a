/*
 * Holds three string values, Codigo, Nomenclatura and Descripcion, each exposed as a read-write
 * property over its own field with no checks; until set, each property returns null.
 */
using System.Data.SqlClient;

namespace Pacific
{
	/// <summary>
	/// Descripción breve de Pais.
	/// </summary>
	public class Pais
	{
		private string codigo;
		private string nomenclatura;
		private string descripcion;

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
	}
}
