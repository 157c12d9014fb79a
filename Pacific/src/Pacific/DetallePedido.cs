/*
 * Holds the data of one order line: folio, article code, unit, unit price, four separate
 * quantities and the tax and discount amounts. Each property reads or writes its field directly,
 * with no validation and no derived values.
 */
using System;

namespace Pacific
{
    /// <summary>
    /// Nothing here links the fields to one another, so a caller that changes the price or a
    /// quantity must also update any dependent amounts, such as the taxes.
    /// </summary>
    public class DetallePedido
    {
        /// <summary>
        /// The string fields stay null until they are set, while the decimal fields start at 0.
        /// </summary>
        private System.String folio;
        private System.String codigo1Articulo;
        private System.String unidad;
        private decimal precioUnitario;
        /// <summary>
        /// CantidadHandHeld, CantidadPreventa, CantidadCargada and CantidadEntregada are
        /// independent values, and no rule such as delivered not exceeding loaded is enforced here.
        /// </summary>
        private decimal cantidadHandHeld;
        private decimal cantidadPreventa;
        private decimal cantidadCargada;
        private decimal cantidadEntregada;
        /// <summary>
        /// Impuesto1, Impuesto2 and ImpuestoExento are stored exactly as given and are never
        /// recomputed from PrecioUnitario or PreciosinImpuesto.
        /// </summary>
        private decimal impuesto1;
        private decimal impuesto2;
        private decimal preciosinImpuesto;
        /// <summary>
        /// PorcentajeDescuento is only stored; it does not change PrecioUnitario or
        /// PreciosinImpuesto.
        /// </summary>
        private decimal porcentajeDescuento;
        private decimal impuestoExento;

        public string Folio
        {
            get
            {
                return folio;
            }
            set
            {
                folio = value;
            }
        }
        public string Codigo1Articulo
        {
            get
            {
                return codigo1Articulo;
            }
            set
            {
                codigo1Articulo = value;
            }
        }
        public string Unidad
        {
            get
            {
                return unidad;
            }
            set
            {
                unidad = value;
            }
        }
        public decimal PrecioUnitario
        {
            get
            {
                return precioUnitario;
            }
            set
            {
                precioUnitario = value;
            }
        }
        public decimal CantidadHandHeld
        {
            get
            {
                return cantidadHandHeld;
            }
            set
            {
                cantidadHandHeld = value;
            }
        }
        public decimal CantidadPreventa
        {
            get
            {
                return cantidadPreventa;
            }
            set
            {
                cantidadPreventa = value;
            }
        }
        public decimal CantidadCargada
        {
            get
            {
                return cantidadCargada;
            }
            set
            {
                cantidadCargada = value;
            }
        }
        public decimal CantidadEntregada
        {
            get
            {
                return cantidadEntregada;
            }
            set
            {
                cantidadEntregada = value;
            }
        }
        public decimal Impuesto1
        {
            get
            {
                return impuesto1;
            }
            set
            {
                impuesto1 = value;
            }
        }
        public decimal Impuesto2
        {
            get
            {
                return impuesto2;
            }
            set
            {
                impuesto2 = value;
            }
        }
        public decimal PreciosinImpuesto
        {
            get
            {
                return preciosinImpuesto;
            }
            set
            {
                preciosinImpuesto = value;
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
        public decimal ImpuestoExento
        {
            get
            {
                return impuestoExento;
            }
            set
            {
                impuestoExento = value;
            }
        }
    }
}
