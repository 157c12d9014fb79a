using Pacific;

namespace PS_ValidarArticulo
{
    /// <summary>
    /// Price of an article in a unit without its taxes, from the tax-included price: the fixed tax
    /// of the unit (Product.CalculaImporteExento) comes off, then both rates of the article at
    /// once. Example: 58.00 at 16% with no fixed tax gives 50.00.
    /// </summary>
    public partial class Precios
    {
        private decimal precioSinIVA;

        public Precios(string codigoArticulo, string codigoUnidad, decimal precioConImpuesto, string appPath, short companyId, string conexionBDEmpresas)
        {
            Product product = new Product(codigoArticulo, appPath, companyId, conexionBDEmpresas);
            Impuestos impuestos = new Impuestos(codigoArticulo, appPath, companyId, conexionBDEmpresas);
            precioSinIVA = (precioConImpuesto - product.CalculaImporteExento(codigoUnidad)) / (1 + impuestos.PorcentajeDivididoImpuesto1 + impuestos.PorcentajeDivididoImpuesto2);
        }

        public decimal PrecioSinIVA
        {
            get { return precioSinIVA; }
        }
    }
}
