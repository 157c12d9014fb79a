/*
 * DefinicionArticulo reads the article's catalog row joined to its currency, then reads each of
 * its two tax codes with Impuesto. Each read opens its own connection through Datos.Tabla. The
 * properties are set only when the article exists. A failed look-up returns before any assignment,
 * so the instance keeps the values of any earlier load or the initial defaults.
 */
using System;
using System.Data;

namespace PS_PoliticasPrecios
{
    /// <summary>
    /// An article's definition as pricing needs it: its catalog row (tblCatArticulos), its two taxes
    /// (tblImpuestos: POR_IMP percentage, INTEGRA_IMP included in the price, GRAVA_IMP of tax 1: tax 2 is
    /// charged on top of it) and its currency's exchange rate (tblMonedas.TIP_CAM).
    /// </summary>
    public partial class clsArticulo
    {
        public string CodigoPrincipalArticulo { get; private set; } = "";
        public string Descripcion1Articulo { get; private set; } = "";
        public decimal TipoDeCambio { get; private set; } = 1;
        public decimal MargenDeUtilidad { get; private set; }
        public decimal PorcentajeImpuesto1 { get; private set; }
        public decimal PorcentajeImpuesto2 { get; private set; }
        public int CodigoDeMoneda { get; private set; } = 1;
        public int CodigoImpuesto1 { get; private set; }
        public int CodigoImpuesto2 { get; private set; }
        public bool Impuesto1Gravable { get; private set; }
        public bool Impuesto1Integrado { get; private set; }
        public bool Impuesto2Integrado { get; private set; }
        public bool ArticuloGeneraPuntos { get; private set; }
        public DateTime FechaDeUltimaCompra { get; private set; }
        public DateTime FechaDeCambioDePrecio { get; private set; }
        public DateTime FechaDeAlta { get; private set; }

        /// <summary>Loads the article; false when the code is not in the catalog.</summary>
        public bool DefinicionArticulo(string sCadenaConexion, ref string sCodigoArticulo)
        {
            // The LEFT JOIN keeps an article whose currency code has no tblMonedas row, with
            // TIP_CAM empty for it.
            DataTable t = Datos.Tabla(sCadenaConexion,
                "SELECT a.COD1_ART, a.DES1_ART, a.COD_IMP, a.IMP2_ART, a.COD_MON, a.MAR_UTI, a.REST_PTOS, a.FEC_UCO, a.FEC_UCP, a.FEC_ING, m.TIP_CAM " +
                "FROM tblCatArticulos a LEFT JOIN tblMonedas m ON m.COD_MON=a.COD_MON WHERE a.COD1_ART=?", sCodigoArticulo);
            if (t.Rows.Count == 0)
                return false;
            DataRow r = t.Rows[0];
            CodigoPrincipalArticulo = r["COD1_ART"].ToString();
            Descripcion1Articulo = r["DES1_ART"].ToString();
            CodigoDeMoneda = (int)Datos.Decimal(r["COD_MON"]);
            TipoDeCambio = Datos.Decimal(r["TIP_CAM"]);
            // A zero rate becomes 1, so prices in that currency are never multiplied by zero.
            if (TipoDeCambio == 0) TipoDeCambio = 1;
            MargenDeUtilidad = Datos.Decimal(r["MAR_UTI"]);
            // Only a REST_PTOS of 0 lets the article generate points; any other value prevents it.
            ArticuloGeneraPuntos = Datos.Decimal(r["REST_PTOS"]) == 0;
            FechaDeUltimaCompra = Fecha(r["FEC_UCO"]);
            FechaDeCambioDePrecio = Fecha(r["FEC_UCP"]);
            FechaDeAlta = Fecha(r["FEC_ING"]);
            CodigoImpuesto1 = (int)Datos.Decimal(r["COD_IMP"]);
            CodigoImpuesto2 = (int)Datos.Decimal(r["IMP2_ART"]);
            bool integrado, gravable;
            PorcentajeImpuesto1 = Impuesto(sCadenaConexion, CodigoImpuesto1, out integrado, out gravable);
            Impuesto1Integrado = integrado;
            Impuesto1Gravable = gravable;
            // Tax 2's gravable flag is read but discarded; only Impuesto1Gravable is kept.
            PorcentajeImpuesto2 = Impuesto(sCadenaConexion, CodigoImpuesto2, out integrado, out gravable);
            Impuesto2Integrado = integrado;
            return true;
        }

        /// <summary>
        /// A code missing from tblImpuestos gives 0% with both flags false. INTEGRA_IMP counts only
        /// when it is exactly 1, while any nonzero GRAVA_IMP counts.
        /// </summary>
        static decimal Impuesto(string sCadenaConexion, int iCodigo, out bool bIntegrado, out bool bGravable)
        {
            DataTable t = Datos.Tabla(sCadenaConexion, "SELECT POR_IMP, INTEGRA_IMP, GRAVA_IMP FROM tblImpuestos WHERE COD_IMP=?", iCodigo);
            bIntegrado = t.Rows.Count > 0 && Datos.Decimal(t.Rows[0]["INTEGRA_IMP"]) == 1;
            bGravable = t.Rows.Count > 0 && Datos.Decimal(t.Rows[0]["GRAVA_IMP"]) != 0;
            return t.Rows.Count > 0 ? Datos.Decimal(t.Rows[0]["POR_IMP"]) : 0;
        }

        static DateTime Fecha(object valor)
        {
            // A null or DBNull value becomes the OLE Automation zero date, not DateTime.MinValue.
            return valor == null || valor == DBNull.Value ? DateTime.FromOADate(0) : Convert.ToDateTime(valor);
        }
    }
}
