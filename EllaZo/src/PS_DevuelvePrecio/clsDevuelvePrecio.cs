namespace PS_DevuelvePrecio
{
    /// <summary>
    /// The tax split of a price with taxes, for callers that hold the price already: the same split
    /// DevuelvePrecios makes at the end of a price look-up (EllaZo.DevuelvePrecios.CalculaPrecios_Impuestos).
    /// </summary>
    public partial class clsDevuelvePrecio
    {
        /// <summary>Tax 1 per unit.</summary>
        public decimal ImpuestoRegistrado1 { get; private set; }
        /// <summary>Tax 2 per unit.</summary>
        public decimal ImpuestoRegistrado2 { get; private set; }
        public decimal PrecioSinImpuestos { get; private set; }

        /// <summary>
        /// Splits cPrecioConImpuesto (which holds cImpuestoEnImporte, a fixed tax per unit) into the
        /// price without taxes and the two percentage taxes. The last two arguments are the decimals of
        /// the two prices, -1 for the default of four; the split rounds to four.
        /// </summary>
        public void CalculaPrecios_Impuestos(string sCadenaConexion, string sCodigoArticulo, decimal cPrecioConImpuesto,
            decimal cImpuestoEnImporte, decimal cPorcentajeImpuesto1, decimal cPorcentajeImpuesto2,
            bool bImpuesto1Gravable, bool bImpuesto1Integrado, bool bImpuesto2Integrado,
            int iDecimalesSinImpuesto = -1, int iDecimalesConImpuesto = -1)
        {
            EllaZo.DevuelvePrecios.CalculaPrecios_Impuestos(sCadenaConexion, sCodigoArticulo, "", cPrecioConImpuesto,
                cImpuestoEnImporte, cPorcentajeImpuesto1, cPorcentajeImpuesto2, bImpuesto1Gravable,
                bImpuesto1Integrado, bImpuesto2Integrado);
            ImpuestoRegistrado1 = EllaZo.DevuelvePrecios.ImpuestoRegistrado1();
            ImpuestoRegistrado2 = EllaZo.DevuelvePrecios.ImpuestoRegistrado2();
            PrecioSinImpuestos = EllaZo.DevuelvePrecios.PrecioSinImpuestos();
        }
    }
}
