/*
 * Gives price and tax figures for one article. The constructor resolves the article code, opens a
 * connection just long enough to read the exchange rate of the article's currency, and closes it
 * again. CalculaImporteExento multiplies the exempt amount of an article and unit by that rate.
 * CalculaImporteIntegrado uses the article's Impuestos settings to find the tax included in a
 * tax-inclusive price.
 */
using System;
using System.Data.Common;

namespace Pacific
{
    /// <summary>
    /// Price and tax helper for one article. The code is resolved to its principal code on
    /// construction. Its connection is open only while a lookup runs.
    /// </summary>
    public class Product
    {
        short companyId = 0;
        string CodigoArticulo = "";
        string AppPath = "";
        /// <summary>
        /// The exchange rate stays 0 when the article has no matching currency row, and in that
        /// case CalculaImporteExento always returns 0.
        /// </summary>
        decimal tipoCambio = 0;
        DataBase DB;
        internal string conexionDelfinEmpresas = "";
        DbConnection Cnx;

        public Product(string codigoArticulo, string appPath, short companyId, string conexionBDEmpresas)
        {
            // The argument is replaced with an empty string before use, so ManagerProducts and
            // DataBase both receive an empty connection string.
            conexionBDEmpresas = "";
            ManagerProducts m = new ManagerProducts(appPath, companyId, conexionBDEmpresas);
            string equivalencia = m.CodigoPrincipalDeArticulo(codigoArticulo);
            CodigoArticulo = equivalencia;
            AppPath = appPath;
            this.companyId = companyId;
            conexionDelfinEmpresas = conexionBDEmpresas;
            DB     = new DataBase(AppPath, companyId, conexionDelfinEmpresas);
            Cnx    = DB.CreateDBConnection();
            Cnx.Open();
            // GetTipoCambio reads through Cnx without opening it, so it must only be called while
            // the connection is open, as it is here.
            GetTipoCambio();
            Cnx.Close();
        }

        public decimal TipoCambio
        {
            get
            {
                return tipoCambio;
            }
        }

        /// <summary>
        /// Returns 0 when the article and unit have no row. Otherwise the result is IMPTO_IMP times
        /// the exchange rate, for example 5 × 20 = 100.
        /// </summary>
        public decimal CalculaImporteExento( string unidad )
        {
            decimal importeExento = 0;
            Cnx.Open();
            using (DbDataReader Reader = DB.ExecuteReader("SELECT IMPTO_IMP FROM tblUndCosPreArt WHERE COD1_ART='"+EscapaComillas(CodigoArticulo)+"' AND COD_UND='"+EscapaComillas(unidad)+"';",Cnx ))
            {
                if (Reader.HasRows)
                {
                    Reader.Read();
                    importeExento = (Reader.GetDecimal(0) * tipoCambio );
                }
            }
            Cnx.Close();
            return importeExento;
        }

        private void GetTipoCambio()
        {
            using (DbDataReader Reader = DB.ExecuteReader( "SELECT TIP_CAM FROM tblCatArticulos INNER JOIN tblMonedas ON tblCatArticulos.COD_MON=tblMonedas.COD_MON WHERE COD1_ART='" + EscapaComillas( CodigoArticulo ) + "';" ,Cnx))
            {
                if(Reader.HasRows)
                {
                    Reader.Read();
                    tipoCambio = Reader.GetDecimal(0);
                }
            }
        }

        private static string EscapaComillas( string valor )
        {
            return valor == null ? valor : valor.Replace( "'", "''" );
        }
        
        /// <summary>
        /// Returns only the included tax amounts that are flagged as integrated, or 0 if neither is
        /// flagged. Because decimal is a value type, changes to precioSinIVA stay inside this
        /// method.
        /// </summary>
        public decimal CalculaImporteIntegrado( decimal precioSinIVA )
        {
            decimal importeIntegrado = 0;
            Impuestos impuesto = new Impuestos(CodigoArticulo, AppPath, companyId, conexionDelfinEmpresas);

            // When the article is not taxable or the second rate is 0, both rates are removed in
            // one step: 116 with a first rate of 0.16 gives 116 / 1.16 = 100, and the included tax
            // is 16.
            if( impuesto.Gravable == 0 || impuesto.PorcentajeDivididoImpuesto2 == 0 )
            {
                precioSinIVA = precioSinIVA /( impuesto.PorcentajeDivididoImpuesto1 + impuesto.PorcentajeDivididoImpuesto2+1 );

                if( impuesto.IntegradoImpuesto1 == 1 )
                {
                    importeIntegrado = precioSinIVA * impuesto.PorcentajeDivididoImpuesto1;
                }

                if( impuesto.IntegradoImpuesto2 == 1 )
                {
                    importeIntegrado = importeIntegrado + precioSinIVA * impuesto.PorcentajeDivididoImpuesto2;
                }
            }
            else
            {
                // Otherwise the second tax is removed first and the first one afterwards: 126.44 /
                // 1.09 = 116, giving 10.44, then 116 / 1.16 = 100, giving 16, for a total of
                // 26.44.
                precioSinIVA = precioSinIVA / ( impuesto.PorcentajeDivididoImpuesto2 + 1 );

                if( impuesto.IntegradoImpuesto2 == 1 )
                {
                    importeIntegrado = precioSinIVA * impuesto.PorcentajeDivididoImpuesto2;
                }

                precioSinIVA = precioSinIVA / ( impuesto.PorcentajeDivididoImpuesto1 + 1 );

                if( impuesto.IntegradoImpuesto1 == 1 )
                {
                    importeIntegrado = importeIntegrado + precioSinIVA * impuesto.PorcentajeDivididoImpuesto1;
                }
            }

            return importeIntegrado;
        }
    }
}
