/*
 * Holds one catalog article's data as plain fields behind get/set properties that read and write
 * them directly, with no validation, conversion or derived values. Nothing in the type loads or
 * saves itself; callers fill it and read it. Unset strings stay null and unset DateTime fields
 * stay DateTime.MinValue, so code reading a partly filled article must allow for those defaults.
 */
using System;

namespace Pacific
{
	public class Articulo
	{
        private string codigo1;
        private string descripcion1;
        private string descripcion2;
        /// <summary>
        /// Moneda, the two tax codes and the percentage are shorts passed through unchanged; no
        /// property here checks their range.
        /// </summary>
        private short moneda;
        private short porcentajeUtilidad;
        private short codigoImpuesto1;
        private short codigoImpuesto2;
        /// <summary>
        /// Decimal quantity, so fractional stock is kept; no setter here keeps it non-negative.
        /// </summary>
        private decimal existenciaGlobal;
        private string imagen;
        /// <summary>
        /// Kept as bool, whereas EsServicio is a short and RestringePuntos and VentaSoloBase are
        /// bytes, so those three hold whatever numeric values callers assign.
        /// </summary>
        private bool esPaquete;
        private DateTime fechaUltimaCompra;
        private DateTime fechaUltimaVenta;
        private DateTime fechaAlta;
        private DateTime fechaCambiodePrecio;
        private short tipo;
        private short esServicio;
        private short areaImpresion;
        private byte restringePuntos;
        private short empresa;
        private byte ventaSoloBase;

		public string Codigo1
		{
			get{ return codigo1; }
			set{ codigo1=value; }
		}
		public string Descripcion1
		{
			get{ return descripcion1; }
			set{ descripcion1=value; }
		}
		public string Descripcion2
		{
			get{ return descripcion2; }
			set{ descripcion2=value; }
		}
		public short Moneda
		{
			get{ return moneda; }
			set{ moneda = value; }
		}
		public short PorcentajeUtilidad
		{
			get{ return porcentajeUtilidad; }
			set{ porcentajeUtilidad = value; }
		}
		public short CodigoImpuesto1
		{
			get{ return codigoImpuesto1; }
			set{ codigoImpuesto1 = value; }
		}
		public short CodigoImpuesto2
		{
			get{ return codigoImpuesto2; }
			set{ codigoImpuesto2 = value; }
		}
		public decimal ExistenciaGlobal
		{
			get{ return existenciaGlobal; }
			set{ existenciaGlobal = value; }
		}
		public string Imagen
		{
			get{ return imagen; }
			set{ imagen=value; }
		}
		public bool EsPaquete
		{
			get{ return esPaquete; }
			set{ esPaquete = value; }
		}
		public DateTime FechaUltimaCompra
		{
			get{ return fechaUltimaCompra; }
			set{ fechaUltimaCompra = value; }
		}
		public DateTime FechaUltimaVenta
		{
			get{ return fechaUltimaVenta; }
			set{ fechaUltimaVenta = value; }
		}
		public DateTime FechaAlta
		{
			get{ return fechaAlta; }
			set{ fechaAlta = value; }
		}
		public DateTime FechaCambiodePrecio
		{
			get{ return fechaCambiodePrecio; }
			set{ fechaCambiodePrecio = value; }
		}
		public short Tipo
		{
			get{ return tipo; }
			set{ tipo=value; }
		}
		public short EsServicio
		{
			get{ return esServicio; }
			set{ esServicio = value; }
		}
		public short AreaImpresion
		{
			get{ return areaImpresion; }
			set{ areaImpresion = value; }
		}
		public byte RestringePuntos
		{
			get{ return restringePuntos; }
			set{ restringePuntos=value; }
		}
		public short Empresa
		{
			get{ return empresa; }
			set{ empresa = value; }
		}

		public byte VentaSoloBase
		{
			get{ return ventaSoloBase; }
			set{ ventaSoloBase = value; }
		}
	}
}
