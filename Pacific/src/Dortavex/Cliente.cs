/*
 * Holds one customer record as a set of independent read/write properties, each backed by its own
 * private field with no validation, conversion or change notification. Nothing in the class links
 * the values to one another. Setting LimiteCredito does not update FechaCambioLimiteCredito, and
 * Saldo is never compared with LimiteCredito, so any such rule has to be applied by whoever fills
 * the object. A new instance has null strings, zero numbers and DateTime.MinValue dates until
 * callers set them.
 */
using System;

namespace Dortavex
{
	/// <summary>
	/// Has only the implicit parameterless constructor, so instances are built empty and then
	/// filled through the setters or an object initializer.
	/// </summary>
	public class Cliente
	{
		private string codigo;
		private string nombre;
		private string calle;
		private string colonia;
		private string codigoPostal;
		private string ciudad;
		private string estado;
		private string pais;
		private string telefono1;
		private string telefono2;
		private string fax;
		private string rFC;
		private string mail;
		/// <summary>
		/// Stored as a plain string code; nothing here resolves it to another Cliente instance or
		/// checks that it differs from Codigo.
		/// </summary>
		private string clienteMatriz;
		/// <summary>
		/// Any decimal is accepted, including negatives, and nothing here checks Saldo against this
		/// limit.
		/// </summary>
		private decimal limiteCredito;
		/// <summary>
		/// A 16-bit signed value, so the largest term it can hold is 32767; wider integers need an
		/// explicit cast by the caller.
		/// </summary>
		private short plazoCredito;
		/// <summary>
		/// Until set, these four dates read as DateTime.MinValue, not null, so an unset date cannot
		/// be told apart from a stored minimum date by value alone.
		/// </summary>
		private DateTime fechaAlta;
		private DateTime fechaUltimaVenta;
		private DateTime fechaUltimoPago;
		private DateTime fechaCambioLimiteCredito;
		/// <summary>
		/// Kept exactly as assigned; nothing here fixes whether ten percent is written as 10 or as
		/// 0.10, so readers must agree with whoever writes it.
		/// </summary>
		private decimal porcentajeDescuento;
		/// <summary>
		/// No allowed set of values is defined in this class; any short is stored.
		/// </summary>
		private short estatus;
		private decimal saldo;
		private string imagen;
		private string ruta;
		/// <summary>
		/// A number, not a code string, unlike most other catalog-like fields in this record.
		/// </summary>
		private short listadePrecio;
		/// <summary>
		/// Four fixed contact and position pairs instead of a collection; a Contacto pairs with the
		/// Puesto of the same number only by naming, and nothing requires both of a pair to be set.
		/// </summary>
		private string contacto1;
		private string puesto1;
		private string contacto2;
		private string puesto2;
		private string contacto3;
		private string puesto3;
		private string contacto4;
		private string puesto4;
		private string cURP;

		public string Codigo
		{
			get
			{
				return codigo;
			}
			set
			{
				codigo = value;
			}
		}

		public string Nombre
		{
			get
			{
				return nombre;
			}
			set
			{
				nombre = value;
			}
		}

		public string Calle
		{
			get
			{
				return calle;
			}
			set
			{
				calle = value;
			}
		}

		public string Colonia
		{
			get
			{
				return colonia;
			}
			set
			{
				colonia = value;
			}
		}

		public string CodigoPostal
		{
			get
			{
				return codigoPostal;
			}
			set
			{
				codigoPostal = value;
			}
		}

		public string Ciudad
		{
			get
			{
				return ciudad;
			}
			set
			{
				ciudad = value;
			}
		}

		public string Estado
		{
			get
			{
				return estado;
			}
			set
			{
				estado = value;
			}
		}

		public string Pais
		{
			get
			{
				return pais;
			}
			set
			{
				pais = value;
			}
		}

		public string Telefono1
		{
			get
			{
				return telefono1;
			}
			set
			{
				telefono1 = value;
			}
		}

		public string Telefono2
		{
			get
			{
				return telefono2;
			}
			set
			{
				telefono2 = value;
			}
		}

		public string Fax
		{
			get
			{
				return fax;
			}
			set
			{
				fax = value;
			}
		}

		public string RFC
		{
			get
			{
				return rFC;
			}
			set
			{
				rFC = value;
			}
		}

		public string Mail
		{
			get
			{
				return mail;
			}
			set
			{
				mail = value;
			}
		}

		public string ClienteMatriz
		{
			get
			{
				return clienteMatriz;
			}
			set
			{
				clienteMatriz = value;
			}
		}

		public decimal LimiteCredito
		{
			get
			{
				return limiteCredito;
			}
			set
			{
				limiteCredito = value;
			}
		}

		public short PlazoCredito
		{
			get
			{
				return plazoCredito;
			}
			set
			{
				plazoCredito = value;
			}
		}

		public DateTime FechaAlta
		{
			get
			{
				return fechaAlta;
			}
			set
			{
				fechaAlta = value;
			}
		}

		public DateTime FechaUltimaVenta
		{
			get
			{
				return fechaUltimaVenta;
			}
			set
			{
				fechaUltimaVenta = value;
			}
		}

		public DateTime FechaUltimoPago
		{
			get
			{
				return fechaUltimoPago;
			}
			set
			{
				fechaUltimoPago = value;
			}
		}

		public DateTime FechaCambioLimiteCredito
		{
			get
			{
				return fechaCambioLimiteCredito;
			}
			set
			{
				fechaCambioLimiteCredito = value;
			}
		}

		public decimal PorcentajeDescuento
		{
			get
			{
				return porcentajeDescuento;
			}
			set
			{
				porcentajeDescuento = value;
			}
		}

		public short Estatus
		{
			get
			{
				return estatus;
			}
			set
			{
				estatus = value;
			}
		}

		public decimal Saldo
		{
			get
			{
				return saldo;
			}
			set
			{
				saldo = value;
			}
		}

		public string Imagen
		{
			get
			{
				return imagen;
			}
			set
			{
				imagen = value;
			}
		}

		public string Ruta
		{
			get
			{
				return ruta;
			}
			set
			{
				ruta = value;
			}
		}

		public short ListadePrecio
		{
			get
			{
				return listadePrecio;
			}
			set
			{
				listadePrecio = value;
			}
		}

		public string Contacto1
		{
			get
			{
				return contacto1;
			}
			set
			{
				contacto1 = value;
			}
		}

		public string Puesto1
		{
			get
			{
				return puesto1;
			}
			set
			{
				puesto1 = value;
			}
		}

		public string Contacto2
		{
			get
			{
				return contacto2;
			}
			set
			{
				contacto2 = value;
			}
		}

		public string Puesto2
		{
			get
			{
				return puesto2;
			}
			set
			{
				puesto2 = value;
			}
		}

		public string Contacto3
		{
			get
			{
				return contacto3;
			}
			set
			{
				contacto3 = value;
			}
		}

		public string Puesto3
		{
			get
			{
				return puesto3;
			}
			set
			{
				puesto3 = value;
			}
		}

		public string Contacto4
		{
			get
			{
				return contacto4;
			}
			set
			{
				contacto4 = value;
			}
		}

		public string Puesto4
		{
			get
			{
				return puesto4;
			}
			set
			{
				puesto4 = value;
			}
		}

		public string CURP
		{
			get
			{
				return cURP;
			}
			set
			{
				cURP = value;
			}
		}
	}
}
