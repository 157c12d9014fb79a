using LansaNix.Framework.CFDi.Business.Entity.Contract;

namespace LorroRo
{
    /// <summary>The PACIFIC data of a CFDI 4.0 request that every builder sets alike (folio, type, serie, payment).</summary>
    public abstract partial class CFDiBuilder
    {
        protected void DefinirNumeroDelFolio(CFDiRequestV4 cfdi, string tipoDocumento, string folio, short manejarIgual = 0)
        {
            // 0 keeps the folio as given; any other value sends only its numeric part.
            cfdi.Folio = (manejarIgual == 0) ? folio : Utils.ObtieneParteNumericaEnFolio(folio);
        }

        protected void DefinirPrecomprobante(CFDiRequestV4 cfdi)
        {
            cfdi.PreComprobante = true;
        }

        /// <summary>The document type code ("1" to "9") as the SAT letter and the PACIFIC type; other codes leave both unset.</summary>
        protected void DefinirTipoPrecomprobante(CFDiRequestV4 cfdi, string tipoDocumento)
        {
            switch (tipoDocumento)
            {
                case "1": AsignarTipoPrecomprobante(cfdi, "I", TipoComprobante.Factura); break;
                case "2": AsignarTipoPrecomprobante(cfdi, "E", TipoComprobante.PolizaCargos); break;
                case "3": AsignarTipoPrecomprobante(cfdi, "I", TipoComprobante.FacturaAnticipada); break;
                case "4": AsignarTipoPrecomprobante(cfdi, "E", TipoComprobante.NotaCreditoAnticipada); break;
                case "5": AsignarTipoPrecomprobante(cfdi, "N", TipoComprobante.NotaDeVentaAReservar); break;
                case "6": AsignarTipoPrecomprobante(cfdi, "P", TipoComprobante.PolizaAbonos); break;
                case "7": AsignarTipoPrecomprobante(cfdi, "A", TipoComprobante.Factura); break;
                case "8": AsignarTipoPrecomprobante(cfdi, "E", TipoComprobante.PolizaCargos); break;
                case "9": AsignarTipoPrecomprobante(cfdi, "T", TipoComprobante.FacturaDeTraslado); break;
            }
        }

        protected void AsignarTipoPrecomprobante(CFDiRequestV4 cfdi, string tipoSAT, TipoComprobante tipoPacific)
        {
            cfdi.TipoDeComprobante = tipoSAT;
            cfdi.TipoDeComprobantePS = tipoPacific;
        }

        /// <summary>An empty folio takes the serie given; otherwise the invoice's concept (COD_CON), "unica" for FACT or none.</summary>
        protected void DefinirSerie(CFDiRequestV4 cfdi, string folio, string serie = "")
        {
            if (folio.Length.Equals(0))
                cfdi.Serie = serie;
            else
            {
                var series = Repository.ExecuteScalar<string>($"SELECT COD_CON FROM tblFacturasEnc WHERE FOLIO_FAC = '{folio.Replace("'", "''")}'");
                cfdi.Serie = series == "FACT" || string.IsNullOrEmpty(series) ? "unica" : series;
            }
        }

        protected void AsignarFormaDePago(CFDiRequestV4 cfdi, string formaPagoSAT, FormaPago formaPagoPacific = FormaPago.PagoEnUnaSolaExhibicion)
        {
            cfdi.FormaPago = formaPagoSAT;
            cfdi.FormaDePago = formaPagoPacific;
        }

        protected void AsignarMetodoDePago(CFDiRequestV4 cfdi, c_MetodoPago metodoPagoSAT, string metodoPagoPacific)
        {
            cfdi.MetodoPago = metodoPagoSAT;
            cfdi.MetodoDePago = metodoPagoPacific;
        }
    }
}
