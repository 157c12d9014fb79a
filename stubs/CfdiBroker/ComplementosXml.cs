// Stand-in for the remote CFDi broker: the payroll (Nómina 1.2), INE 1.1 and Carta Porte 2.0 complements of a request,
// written into the stamped CFDI's cfdi:Complemento as the SAT schemas name their nodes and attributes.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using LansaNix.Framework.CFDi.Business.Entity.Contract;

namespace CfdiBroker
{
    internal static class ComplementosXml
    {
        private const string NsNomina = "http://www.sat.gob.mx/nomina12";
        private const string NsIne = "http://www.sat.gob.mx/ine";
        private const string NsCartaPorte = "http://www.sat.gob.mx/CartaPorte20";
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static void Escribir(XmlDocument doc, XmlElement complemento, IEnumerable<ComplementoCfdiBase> complementos)
        {
            foreach (var c in complementos)
            {
                if (c is NominaV2)
                    Nomina(doc, complemento, (NominaV2)c);
                else if (c is ComplementoINE)
                    Ine(doc, complemento, (ComplementoINE)c);
                else if (c is CartaPorteComplemento)
                    CartaPorte(doc, complemento, (CartaPorteComplemento)c);
            }
        }

        private static void Nomina(XmlDocument doc, XmlElement padre, NominaV2 n)
        {
            var nomina = Nodo(doc, padre, "nomina12:Nomina", NsNomina, "Version", "1.2", "TipoNomina", n.TipoNomina, "FechaPago", Fecha(n.FechaPago),
                "FechaInicialPago", Fecha(n.FechaInicialPago), "FechaFinalPago", Fecha(n.FechaFinalPago), "NumDiasPagados", n.NumDiasPagados.ToString("0.###", Inv),
                "TotalPercepciones", n.TotalPercepcionesSpecified ? Importe(n.TotalPercepciones) : null,
                "TotalDeducciones", n.TotalDeduccionesSpecified ? Importe(n.TotalDeducciones) : null,
                "TotalOtrosPagos", n.TotalOtrosPagosSpecified ? Importe(n.TotalOtrosPagos) : null);
            if (n.Emisor != null)
                Nodo(doc, nomina, "nomina12:Emisor", NsNomina, "Curp", n.Emisor.Curp, "RegistroPatronal", n.Emisor.RegistroPatronal, "RfcPatronOrigen", n.Emisor.RfcPatronOrigen);
            var r = n.Receptor;
            if (r != null)
                Nodo(doc, nomina, "nomina12:Receptor", NsNomina, "Curp", r.Curp, "NumSeguridadSocial", r.NumSeguridadSocial,
                    "FechaInicioRelLaboral", r.FechaInicioRelLaboralSpecified ? Fecha(r.FechaInicioRelLaboral) : null, "Antigüedad", r.Antigüedad,
                    "TipoContrato", r.TipoContrato, "Sindicalizado", r.SindicalizadoSpecified ? r.Sindicalizado.ToString() : null,
                    "TipoJornada", r.TipoJornadaSpecified ? r.TipoJornada : null, "TipoRegimen", r.TipoRegimen, "NumEmpleado", r.NumEmpleado,
                    "Departamento", r.Departamento, "Puesto", r.Puesto, "RiesgoPuesto", r.RiesgoPuestoSpecified ? r.RiesgoPuesto : null,
                    "PeriodicidadPago", r.PeriodicidadPago, "Banco", r.BancoSpecified ? r.Banco : null, "CuentaBancaria", r.CuentaBancaria,
                    "SalarioBaseCotApor", r.SalarioBaseCotAporSpecified ? Importe(r.SalarioBaseCotApor) : null,
                    "SalarioDiarioIntegrado", r.SalarioDiarioIntegradoSpecified ? Importe(r.SalarioDiarioIntegrado) : null, "ClaveEntFed", r.ClaveEntFed);
            var percepciones = n.Percepciones != null ? n.Percepciones.Percepcion ?? new NominaPercepcionesPercepcion_v33[0] : new NominaPercepcionesPercepcion_v33[0];
            if (percepciones.Length > 0)
            {
                var nodo = Nodo(doc, nomina, "nomina12:Percepciones", NsNomina,
                    "TotalSueldos", n.Percepciones.TotalSueldosSpecified ? Importe(n.Percepciones.TotalSueldos) : null,
                    "TotalSeparacionIndemnizacion", n.Percepciones.TotalSeparacionIndemnizacionSpecified ? Importe(n.Percepciones.TotalSeparacionIndemnizacion) : null,
                    "TotalJubilacionPensionRetiro", n.Percepciones.TotalJubilacionPensionRetiroSpecified ? Importe(n.Percepciones.TotalJubilacionPensionRetiro) : null,
                    "TotalGravado", Importe(percepciones.Sum(p => p.ImporteGravado)), "TotalExento", Importe(percepciones.Sum(p => p.ImporteExento)));
                foreach (var p in percepciones)
                {
                    var percepcion = Nodo(doc, nodo, "nomina12:Percepcion", NsNomina, "TipoPercepcion", p.TipoPercepcion, "Clave", p.Clave, "Concepto", p.Concepto,
                        "ImporteGravado", Importe(p.ImporteGravado), "ImporteExento", Importe(p.ImporteExento));
                    foreach (var h in p.HorasExtra ?? new NominaPercepcionesPercepcionHorasExtra[0])
                        Nodo(doc, percepcion, "nomina12:HorasExtra", NsNomina, "Dias", h.Dias.ToString(Inv), "TipoHoras", h.TipoHoras,
                            "HorasExtra", h.HorasExtra.ToString(Inv), "ImportePagado", Importe(h.ImportePagado));
                }
            }
            var deducciones = n.Deducciones != null ? n.Deducciones.Deduccion ?? new NominaDeduccionesDeduccion_v33[0] : new NominaDeduccionesDeduccion_v33[0];
            if (deducciones.Length > 0)
            {
                var nodo = Nodo(doc, nomina, "nomina12:Deducciones", NsNomina,
                    "TotalOtrasDeducciones", n.Deducciones.TotalOtrasDeduccionesSpecified ? Importe(n.Deducciones.TotalOtrasDeducciones) : null,
                    "TotalImpuestosRetenidos", n.Deducciones.TotalImpuestosRetenidosSpecified ? Importe(n.Deducciones.TotalImpuestosRetenidos) : null);
                foreach (var d in deducciones)
                    Nodo(doc, nodo, "nomina12:Deduccion", NsNomina, "TipoDeduccion", d.TipoDeduccion, "Clave", d.Clave, "Concepto", d.Concepto, "Importe", Importe(d.Importe));
            }
            if (n.OtrosPagos != null && n.OtrosPagos.Length > 0)
            {
                var nodo = Nodo(doc, nomina, "nomina12:OtrosPagos", NsNomina);
                foreach (var o in n.OtrosPagos)
                {
                    var pago = Nodo(doc, nodo, "nomina12:OtroPago", NsNomina, "TipoOtroPago", o.TipoOtroPago, "Clave", o.Clave, "Concepto", o.Concepto, "Importe", Importe(o.Importe));
                    if (o.SubsidioAlEmpleo != null)
                        Nodo(doc, pago, "nomina12:SubsidioAlEmpleo", NsNomina, "SubsidioCausado", Importe(o.SubsidioAlEmpleo.SubsidioCausado));
                }
            }
            if (n.Incapacidades != null && n.Incapacidades.Length > 0)
            {
                var nodo = Nodo(doc, nomina, "nomina12:Incapacidades", NsNomina);
                foreach (var i in n.Incapacidades)
                    Nodo(doc, nodo, "nomina12:Incapacidad", NsNomina, "DiasIncapacidad", i.DiasIncapacidad.ToString(Inv), "TipoIncapacidad", i.TipoIncapacidad,
                        "ImporteMonetario", i.ImporteMonetarioSpecified ? Importe(i.ImporteMonetario) : null);
            }
        }

        private static void Ine(XmlDocument doc, XmlElement padre, ComplementoINE c)
        {
            var ine = Nodo(doc, padre, "ine:INE", NsIne, "Version", c.Version, "TipoProceso", c.TipoProceso, "TipoComite", c.TipoComiteSpecified ? c.TipoComite : null,
                "IdContabilidad", c.IdContabilidadSpecified ? c.IdContabilidad.ToString(Inv) : null);
            foreach (var e in c.Entidad ?? new INEEntidad[0])
            {
                var entidad = Nodo(doc, ine, "ine:Entidad", NsIne, "ClaveEntidad", e.ClaveEntidad, "Ambito", e.AmbitoSpecified ? e.Ambito : null);
                foreach (var k in e.Contabilidad ?? new INEEntidadContabilidad[0])
                    Nodo(doc, entidad, "ine:Contabilidad", NsIne, "IdContabilidad", k.IdContabilidad.ToString(Inv));
            }
        }

        private static void CartaPorte(XmlDocument doc, XmlElement padre, CartaPorteComplemento c)
        {
            var carta = Nodo(doc, padre, "cartaporte20:CartaPorte", NsCartaPorte, "Version", c.Version, "TranspInternac", c.TranspInternac, "TotalDistRec", c.TotalDistRec);
            var ubicaciones = Nodo(doc, carta, "cartaporte20:Ubicaciones", NsCartaPorte);
            foreach (var u in c.Ubicaciones ?? new List<UbicacionTraslado>())
            {
                var ubicacion = Nodo(doc, ubicaciones, "cartaporte20:Ubicacion", NsCartaPorte, "TipoUbicacion", u.TipoUbicacion, "RFCRemitenteDestinatario", u.RFCRemitenteDestinatario,
                    "NombreRemitenteDestinatario", u.NombreRemitenteDestinatario, "NumRegIdTrib", u.NumRegIdTrib, "ResidenciaFiscal", u.ResidenciaFiscal,
                    "TipoEstacion", u.TipoEstacion, "NombreEstacion", u.NombreEstacion, "FechaHoraSalidaLlegada", u.FechaHoraSalidaLlegada, "DistanciaRecorrida", u.DistanciaRecorrida);
                var d = u.Domicilio;
                if (d != null)
                    Nodo(doc, ubicacion, "cartaporte20:Domicilio", NsCartaPorte, "Calle", d.Calle, "NumeroExterior", d.NumeroExterior, "NumeroInterior", d.NumeroInterior,
                        "Colonia", d.Colonia, "Localidad", d.Localidad, "Municipio", d.Municipio, "Estado", d.Estado, "Pais", d.Pais, "CodigoPostal", d.CodigoPostal);
            }
            var m = c.Mercancias;
            if (m == null)
                return;
            var mercancias = Nodo(doc, carta, "cartaporte20:Mercancias", NsCartaPorte, "PesoBrutoTotal", m.PesoBrutoTotal, "UnidadPeso", m.UnidadPeso,
                "PesoNetoTotal", m.PesoNetoTotal, "NumTotalMercancias", m.NumTotalMercancia, "CargoPorTasacion", m.CargoPorTasacion);
            foreach (var g in m.Mercancia ?? new List<Mercancia>())
                Nodo(doc, mercancias, "cartaporte20:Mercancia", NsCartaPorte, "BienesTransp", g.BienesTransp, "ClaveSTCC", g.ClaveSTCC, "Descripcion", g.Descripcion,
                    "Cantidad", g.Cantidad, "ClaveUnidad", g.ClaveUnidad, "Dimensiones", g.Dimensiones, "MaterialPeligroso", g.MaterialPeligroso,
                    "CveMaterialPeligroso", g.CveMaterialPeligroso, "Embalaje", g.Embalaje, "DescripEmbalaje", g.DescripcionEmbalaje, "PesoEnKg", g.PesoEnKg,
                    "ValorMercancia", g.ValorMercancia, "Moneda", g.Moneda);
            var a = m.Autotrasporte;
            if (a == null)
                return;
            var auto = Nodo(doc, mercancias, "cartaporte20:Autotransporte", NsCartaPorte, "PermSCT", a.PermSCT, "NumPermisoSCT", a.NumPermisoSCT);
            if (a.IdentificacionVehicular != null)
                Nodo(doc, auto, "cartaporte20:IdentificacionVehicular", NsCartaPorte, "ConfigVehicular", a.IdentificacionVehicular.ConfigVehicular,
                    "PlacaVM", a.IdentificacionVehicular.PlacaVM, "AnioModeloVM", a.IdentificacionVehicular.AnioModeloVM);
            if (a.Seguros != null)
                Nodo(doc, auto, "cartaporte20:Seguros", NsCartaPorte, "AseguraRespCivil", a.Seguros.AseguraRespCivil, "PolizaRespCivil", a.Seguros.PolizaRespCivil,
                    "AseguraMedAmbiente", a.Seguros.AseguraMedAmbiente, "PolizaMedAmbiente", a.Seguros.PolizaMedAmbiente);
            if (a.Remolques != null && a.Remolques.Count > 0)
            {
                var remolques = Nodo(doc, auto, "cartaporte20:Remolques", NsCartaPorte);
                foreach (var r in a.Remolques)
                    Nodo(doc, remolques, "cartaporte20:Remolque", NsCartaPorte, "SubTipoRem", r.SubTipoRem, "Placa", r.Placa);
            }
        }

        private static string Fecha(System.DateTime fecha)
        {
            return fecha.ToString("yyyy-MM-dd", Inv);
        }

        private static string Importe(decimal importe)
        {
            return importe.ToString("0.00", Inv);
        }

        /// <summary>A child element of padre with the attributes (name, value pairs) whose value is not empty.</summary>
        internal static XmlElement Nodo(XmlDocument doc, XmlNode padre, string nombre, string ns, params string[] atributos)
        {
            var e = doc.CreateElement(nombre, ns);
            for (int i = 0; i < atributos.Length; i += 2)
                if (!string.IsNullOrEmpty(atributos[i + 1]))
                    e.SetAttribute(atributos[i], atributos[i + 1]);
            padre.AppendChild(e);
            return e;
        }
    }
}
