using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LansaNix.Framework.CFDi.Business.Entity.Contract;

namespace LorroRo
{
    /// <summary>The Carta Porte 2.0 complement of a transfer CFDI (v3 and v4), from the document's own data.</summary>
    public abstract partial class CFDiBuilder
    {
        /// <summary>
        /// The goods of the document leave the issuer's place of issue (its fiscal address when it has none) for the
        /// receiver's address, by road inside Mexico: one location each, the concepts as the goods (product key, unit,
        /// quantity and value). Weights, distance and vehicle are not kept by the suite and go unsent.
        /// </summary>
        protected CartaPorteComplemento ComplementoCartaPorte(Emisor emisor, Receptor receptor, IEnumerable<ConceptoV33> conceptos, string moneda)
        {
            string salida = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            var origen = new UbicacionTraslado
            {
                TipoUbicacion = "Origen",
                RFCRemitenteDestinatario = emisor.RFC,
                NombreRemitenteDestinatario = emisor.RazonSocial,
                FechaHoraSalidaLlegada = salida,
                Domicilio = DomicilioCartaPorte(emisor.LugarExpedicion != null && !string.IsNullOrEmpty(emisor.LugarExpedicion.Calle) ? emisor.LugarExpedicion : emisor.DomicilioFiscal)
            };
            var destino = new UbicacionTraslado
            {
                TipoUbicacion = "Destino",
                RFCRemitenteDestinatario = receptor.RFC,
                NombreRemitenteDestinatario = receptor.RazonSocial,
                FechaHoraSalidaLlegada = salida,
                Domicilio = DomicilioCartaPorte(receptor.Domicilio)
            };
            List<Mercancia> mercancia = conceptos.Select(c => new Mercancia
            {
                BienesTransp = c.ClaveProdServ,
                Descripcion = c.Descripcion,
                Cantidad = c.Cantidad.ToString("0.######", CultureInfo.InvariantCulture),
                ClaveUnidad = c.ClaveDeUnidad,
                ValorMercancia = (c.Importe != 0 ? c.Importe : c.Cantidad * c.ValorUnitario).ToString("0.00", CultureInfo.InvariantCulture),
                Moneda = moneda
            }).ToList();
            return new CartaPorteComplemento
            {
                TyPe = "CartaPorte",
                Version = "2.0",
                TranspInternac = "No",
                Ubicaciones = new List<UbicacionTraslado> { origen, destino },
                Mercancias = new Mercancias
                {
                    UnidadPeso = "KGM",
                    NumTotalMercancia = mercancia.Count.ToString(CultureInfo.InvariantCulture),
                    Mercancia = mercancia
                }
            };
        }

        private static Domicilio DomicilioCartaPorte(DomicilioFiscal domicilio)
        {
            if (domicilio == null)
                return null;
            return new Domicilio
            {
                Calle = domicilio.Calle,
                NumeroExterior = domicilio.NumeroExterior,
                NumeroInterior = domicilio.NumeroInterior,
                Colonia = domicilio.Colonia,
                Localidad = domicilio.Localidad,
                Municipio = domicilio.Ciudad,
                Estado = domicilio.EntidadFederativa,
                Pais = domicilio.Pais,
                CodigoPostal = domicilio.CodigoPostal
            };
        }
    }
}
