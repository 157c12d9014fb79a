/*
 * Holds one order's header data, its totals object and its list of detail lines as plain
 * read/write properties with no validation. Totales and Detalles are created along with the
 * instance, so a fresh order reads an empty list and a default Totales rather than null. The
 * setters can still replace them with null. Detalles returns the stored list itself, so adding or
 * removing lines through it changes this order directly.
 */
using System;
using System.Collections.Generic;

namespace Dortavex
{
	public class PedidoED
	{
		private string folio;

		private DateTime fecha;

		private string ruta;

		private string cliente;

		private string vendedor;

		/// <summary>
		/// Kept apart from fecha; nothing here combines the two into one moment.
		/// </summary>
		private TimeSpan hora;

		/// <summary>
		/// Byte-sized, so only 0 to 255 can be stored; no allowed values are defined here.
		/// </summary>
		private byte estatus;

		private string vehiculo;

		private string almacen;

		/// <summary>
		/// Created with Totales' parameterless constructor for every new order.
		/// </summary>
		private Totales totales = new Totales();

		private List<DetallePedido> detalles = new List<DetallePedido>();

		private string nota;

		private string referencia;

		private string sucursal;

		/// <summary>
		/// Stored as assigned; nothing here recomputes it from the detail lines or from Totales.
		/// </summary>
		private decimal impuestoTotalenImporte;

		private decimal impuestoIntegrado;

		private byte tipo;

		private decimal cambio;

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

		public DateTime Fecha
		{
			get
			{
				return this.fecha;
			}
			set
			{
				this.fecha = value;
			}
		}

		public string Ruta
		{
			get
			{
				return this.ruta;
			}
			set
			{
				this.ruta = value;
			}
		}

		public string Cliente
		{
			get
			{
				return this.cliente;
			}
			set
			{
				this.cliente = value;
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

		public TimeSpan Hora
		{
			get
			{
				return this.hora;
			}
			set
			{
				this.hora = value;
			}
		}

		public byte Estatus
		{
			get
			{
				return this.estatus;
			}
			set
			{
				this.estatus = value;
			}
		}

		public string Vehiculo
		{
			get
			{
				return this.vehiculo;
			}
			set
			{
				this.vehiculo = value;
			}
		}

		public string Almacen
		{
			get
			{
				return this.almacen;
			}
			set
			{
				this.almacen = value;
			}
		}

		public Totales Totales
		{
			get
			{
				return this.totales;
			}
			set
			{
				this.totales = value;
			}
		}

		public List<DetallePedido> Detalles
		{
			get
			{
				return this.detalles;
			}
			set
			{
				this.detalles = value;
			}
		}

		public string Nota
		{
			get
			{
				return this.nota;
			}
			set
			{
				this.nota = value;
			}
		}

		public string Referencia
		{
			get
			{
				return this.referencia;
			}
			set
			{
				this.referencia = value;
			}
		}

		public string Sucursal
		{
			get
			{
				return this.sucursal;
			}
			set
			{
				this.sucursal = value;
			}
		}

		public decimal ImpuestoTotalenImporte
		{
			get
			{
				return this.impuestoTotalenImporte;
			}
			set
			{
				this.impuestoTotalenImporte = value;
			}
		}

		public decimal ImpuestoIntegrado
		{
			get
			{
				return this.impuestoIntegrado;
			}
			set
			{
				this.impuestoIntegrado = value;
			}
		}

		public byte Tipo
		{
			get
			{
				return this.tipo;
			}
			set
			{
				this.tipo = value;
			}
		}

		public decimal Cambio
		{
			get
			{
				return this.cambio;
			}
			set
			{
				this.cambio = value;
			}
		}
	}
}
