/*
 * Plain data tree of the Carta Porte complement: CartaPorteComplemento holds the stops
 * (UbicacionTraslado, each with a Domicilio) and a Mercancias block with its items, road
 * transport, vehicle, insurance and trailers. Deriving from ComplementoCfdiBase lets it travel in
 * Complemento.Complementos. Every value is a string, so numbers, weights and dates arrive already
 * formatted by whoever fills the tree, and nothing here checks them. No constructor creates the
 * lists or child objects: they stay null until the caller assigns them.
 */
using System.Collections.Generic;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>Carta Porte 2.0 complement of a transfer CFDI: where the goods go and what carries them.</summary>
    public class CartaPorteComplemento : ComplementoCfdiBase
    {
        public string TyPe { get; set; }
        public string Version { get; set; }
        public string TranspInternac { get; set; }
        public string TotalDistRec { get; set; }
        /// <summary>
        /// Null unless assigned, as is every list in this tree; the caller must create it before
        /// adding stops.
        /// </summary>
        public List<UbicacionTraslado> Ubicaciones { get; set; }
        public Mercancias Mercancias { get; set; }
    }

    public class UbicacionTraslado
    {
        public string TipoEstacion { get; set; }
        public string TipoUbicacion { get; set; }
        public string RFCRemitenteDestinatario { get; set; }
        public string NombreRemitenteDestinatario { get; set; }
        public string NumRegIdTrib { get; set; }
        public string ResidenciaFiscal { get; set; }
        public string NombreEstacion { get; set; }
        /// <summary>
        /// A string, not DateTime, so the caller chooses its format.
        /// </summary>
        public string FechaHoraSalidaLlegada { get; set; }
        public string DistanciaRecorrida { get; set; }
        public Domicilio Domicilio { get; set; }
    }

    /// <summary>
    /// The address of one stop, in the same string-only form as the rest of the tree.
    /// </summary>
    public class Domicilio
    {
        public string Calle { get; set; }
        public string NumeroExterior { get; set; }
        public string NumeroInterior { get; set; }
        public string Colonia { get; set; }
        public string Localidad { get; set; }
        public string Municipio { get; set; }
        public string Estado { get; set; }
        public string Pais { get; set; }
        public string CodigoPostal { get; set; }
    }

    public class Mercancias
    {
        public string PesoBrutoTotal { get; set; }
        public string UnidadPeso { get; set; }
        public string PesoNetoTotal { get; set; }
        public string NumTotalMercancia { get; set; }
        public string CargoPorTasacion { get; set; }
        /// <summary>
        /// This property's name is singular, yet it holds the list of items. The type Mercancias
        /// and the property Mercancias on CartaPorteComplemento share one name, which C# allows.
        /// </summary>
        public List<Mercancia> Mercancia { get; set; }
        public Autotrasporte Autotrasporte { get; set; }
    }

    public class Mercancia
    {
        public string BienesTransp { get; set; }
        public string ClaveSTCC { get; set; }
        public string Descripcion { get; set; }
        public string Cantidad { get; set; }
        public string ClaveUnidad { get; set; }
        public string Dimensiones { get; set; }
        public string MaterialPeligroso { get; set; }
        public string CveMaterialPeligroso { get; set; }
        public string Embalaje { get; set; }
        public string DescripcionEmbalaje { get; set; }
        public string PesoEnKg { get; set; }
        public string ValorMercancia { get; set; }
        public string Moneda { get; set; }
    }

    /// <summary>
    /// The road-transport block, spelled as it stands; it groups the permit, the vehicle, the
    /// insurance and the list of trailers.
    /// </summary>
    public class Autotrasporte
    {
        public string PermSCT { get; set; }
        public string NumPermisoSCT { get; set; }
        public IdentificacionVehicular IdentificacionVehicular { get; set; }
        public Seguros Seguros { get; set; }
        public List<Remolque> Remolques { get; set; }
    }

    public class IdentificacionVehicular
    {
        public string ConfigVehicular { get; set; }
        public string PlacaVM { get; set; }
        public string AnioModeloVM { get; set; }
    }

    public class Seguros
    {
        public string AseguraRespCivil { get; set; }
        public string PolizaRespCivil { get; set; }
        public string AseguraMedAmbiente { get; set; }
        public string PolizaMedAmbiente { get; set; }
    }

    public class Remolque
    {
        public string SubTipoRem { get; set; }
        public string Placa { get; set; }
    }
}
