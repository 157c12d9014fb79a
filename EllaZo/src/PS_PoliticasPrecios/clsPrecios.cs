using System;
using System.Data;
using System.Windows.Forms;

namespace PS_PoliticasPrecios
{
    /// <summary>
    /// Price rules: the split of a price into the price without taxes and the price with taxes, a new
    /// price or a discount checked against the user's limit (tblUsuarios.MAX_DES, a percentage) and the
    /// unit's average cost (tblUndCosPreArt.COS_PRO). A price "without taxes" keeps the fixed tax per
    /// unit (IMPTO_IMP) inside it, as DevuelvePrecios does: percentage taxes apply to the rest.
    /// </summary>
    public partial class clsPrecios
    {
        public decimal PrecioSinImpuesto { get; private set; }
        public decimal PrecioConImpuesto { get; private set; }
        public decimal CostoArticulo { get; private set; }
        public decimal ImpuestoEnImporte { get; private set; }

        /// <summary>
        /// Takes cPrecioNuevo (with taxes) as the article's price in the unit. A restrictive change (a
        /// lower price) may lower the price without taxes by at most the user's MAX_DES percent. The
        /// results are left in the properties, with the unit's cost when bValidarCosto (the caller
        /// compares it). False when the policy refuses the price; bMostrarMensajes tells the user why.
        /// </summary>
        public bool PrecioModificadoConImpuesto(ref string sCadenaConexion, ref string sUsuario, ref string sCodigoArticulo,
            ref string sUnidad, ref decimal cPrecioSinImpuesto, ref decimal cImpuestoEnImporte, ref decimal cPrecioNuevo,
            bool bRestrictivo, bool bValidarCosto, bool bMostrarMensajes)
        {
            clsArticulo articulo = new clsArticulo();
            articulo.DefinicionArticulo(sCadenaConexion, ref sCodigoArticulo);
            RecalcularPorParametros(1, false, articulo.Impuesto1Gravable, 4, articulo.PorcentajeImpuesto1,
                articulo.PorcentajeImpuesto2, cPrecioSinImpuesto, cPrecioNuevo, cImpuestoEnImporte);
            CostoArticulo = bValidarCosto ? Costo(sCadenaConexion, sCodigoArticulo, sUnidad) : 0;
            if (bRestrictivo && cPrecioSinImpuesto > 0)
            {
                DataTable t = Datos.Tabla(sCadenaConexion, "SELECT MAX_DES FROM tblUsuarios WHERE COD_USU=?", sUsuario);
                decimal cMaximo = t.Rows.Count > 0 ? Datos.Decimal(t.Rows[0]["MAX_DES"]) : 0;
                decimal cRebaja = (cPrecioSinImpuesto - PrecioSinImpuesto) * 100 / cPrecioSinImpuesto;
                if (cRebaja > cMaximo)
                {
                    if (bMostrarMensajes)
                        MessageBox.Show("La rebaja de " + cRebaja.ToString("0.00") + "% excede el máximo del usuario " + sUsuario + " (" + cMaximo.ToString("0.00") + "%)", "Precios", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Lowers the unit's price without taxes (tblUndCosPreArt.PRE_UND at the article's exchange rate;
        /// cPrecioSinImpuesto when the unit has no row) by cPorcentaje percent and works out the price
        /// with taxes, so a discount applied again gives the same price.
        /// </summary>
        public void PrecioDescuentoConImpuesto(ref string sCadenaConexion, ref string sCodigoArticulo, ref string sUnidad,
            ref decimal cPrecioSinImpuesto, ref decimal cImpuestoEnImporte, ref decimal cPorcentaje, ref bool bValidarPrecios)
        {
            clsArticulo articulo = new clsArticulo();
            articulo.DefinicionArticulo(sCadenaConexion, ref sCodigoArticulo);
            DataTable t = Datos.Tabla(sCadenaConexion, "SELECT PRE_UND FROM tblUndCosPreArt WHERE COD1_ART=? AND COD_UND=?", sCodigoArticulo, sUnidad);
            decimal cPrecio = t.Rows.Count > 0 ? Datos.Decimal(t.Rows[0]["PRE_UND"]) * articulo.TipoDeCambio : cPrecioSinImpuesto;
            decimal cSinImp = (cPrecio - cImpuestoEnImporte) * (1 - cPorcentaje / 100) + cImpuestoEnImporte;
            RecalcularPorParametros(0, false, articulo.Impuesto1Gravable, 4, articulo.PorcentajeImpuesto1,
                articulo.PorcentajeImpuesto2, cSinImp, 0, cImpuestoEnImporte);
            CostoArticulo = Costo(sCadenaConexion, sCodigoArticulo, sUnidad);
        }

        /// <summary>
        /// Takes the split prices as final, rounded to iDecimalesSinImpuesto and iDecimalesConImpuesto
        /// places (-1: four).
        /// </summary>
        public void RecalcularPrecioPorParametros(string sCadenaConexion, string sCodigoArticulo, decimal cPrecioSinImpuesto,
            decimal cPrecioConImpuesto, decimal cImpuestoEnImporte, int iDecimalesSinImpuesto, int iDecimalesConImpuesto)
        {
            PrecioSinImpuesto = Math.Round(cPrecioSinImpuesto, iDecimalesSinImpuesto < 0 ? 4 : iDecimalesSinImpuesto, MidpointRounding.AwayFromZero);
            PrecioConImpuesto = Math.Round(cPrecioConImpuesto, iDecimalesConImpuesto < 0 ? 4 : iDecimalesConImpuesto, MidpointRounding.AwayFromZero);
            ImpuestoEnImporte = cImpuestoEnImporte;
        }

        /// <summary>
        /// iModo 0: from the price without taxes works out the one with taxes; 1: the other way. Tax 2
        /// is charged on top of tax 1 when bImpuesto1Gravable; an exempt sale (bExento) charges neither.
        /// </summary>
        public void RecalcularPorParametros(int iModo, bool bExento, bool bImpuesto1Gravable, int iDecimales,
            decimal cPorcentajeImpuesto1, decimal cPorcentajeImpuesto2, decimal cPrecioSinImpuesto,
            decimal cPrecioConImpuesto, decimal cImpuestoEnImporte)
        {
            decimal i1 = bExento ? 0 : cPorcentajeImpuesto1 / 100;
            decimal i2 = bExento ? 0 : cPorcentajeImpuesto2 / 100;
            decimal factor = bImpuesto1Gravable ? (1 + i1) * (1 + i2) : 1 + i1 + i2;
            if (iModo == 0)
            {
                PrecioSinImpuesto = Math.Round(cPrecioSinImpuesto, iDecimales, MidpointRounding.AwayFromZero);
                PrecioConImpuesto = Math.Round((cPrecioSinImpuesto - cImpuestoEnImporte) * factor + cImpuestoEnImporte, iDecimales, MidpointRounding.AwayFromZero);
            }
            else
            {
                PrecioConImpuesto = Math.Round(cPrecioConImpuesto, iDecimales, MidpointRounding.AwayFromZero);
                PrecioSinImpuesto = Math.Round((cPrecioConImpuesto - cImpuestoEnImporte) / factor + cImpuestoEnImporte, iDecimales, MidpointRounding.AwayFromZero);
            }
            ImpuestoEnImporte = cImpuestoEnImporte;
        }

        static decimal Costo(string sCadenaConexion, string sCodigoArticulo, string sUnidad)
        {
            DataTable t = Datos.Tabla(sCadenaConexion, "SELECT COS_PRO FROM tblUndCosPreArt WHERE COD1_ART=? AND COD_UND=?", sCodigoArticulo, sUnidad);
            return t.Rows.Count > 0 ? Datos.Decimal(t.Rows[0]["COS_PRO"]) : 0;
        }
    }
}
