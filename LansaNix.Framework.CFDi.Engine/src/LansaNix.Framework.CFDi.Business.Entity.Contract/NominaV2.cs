using System;
using System.Runtime.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>Payroll complement 1.2 of a CFDI 3.3 receipt; its parts are the Nomina*_v33 data contracts beside it.</summary>
    public class NominaV2 : ComplementoCfdiBase
    {
        public string TipoNomina { get; set; }
        public DateTime FechaPago { get; set; }
        public DateTime FechaInicialPago { get; set; }
        public DateTime FechaFinalPago { get; set; }
        public decimal NumDiasPagados { get; set; }
        /// <summary>The attendance period (ID_PERIODO) the receipt pays.</summary>
        public string PeriodoNomina { get; set; }
        public NominaEmisor Emisor { get; set; }
        public NominaReceptor Receptor { get; set; }
        public NominaPercepciones_v33 Percepciones { get; set; }
        public NominaDeducciones_v33 Deducciones { get; set; }
        public NominaOtroPago[] OtrosPagos { get; set; }
        public NominaIncapacidad_v33[] Incapacidades { get; set; }
        public decimal TotalPercepciones { get; set; }
        public bool TotalPercepcionesSpecified { get; set; }
        public decimal TotalDeducciones { get; set; }
        public bool TotalDeduccionesSpecified { get; set; }
        public decimal TotalOtrosPagos { get; set; }
        public bool TotalOtrosPagosSpecified { get; set; }
    }

    public partial class NominaEmisor
    {
        /// <summary>Federal-entity resources (SNCF), only for public employers.</summary>
        [DataMember] public string EntidadSNCF { get; set; }
    }

    /// <summary>The flags are data members like the generated ones, so that the broker receives them.</summary>
    public partial class NominaReceptor
    {
        [DataMember] public bool FechaInicioRelLaboralSpecified { get; set; }
        [DataMember] public bool SindicalizadoSpecified { get; set; }
        [DataMember] public bool TipoJornadaSpecified { get; set; }
        [DataMember] public bool RiesgoPuestoSpecified { get; set; }
        [DataMember] public bool BancoSpecified { get; set; }
        [DataMember] public bool SalarioBaseCotAporSpecified { get; set; }
        [DataMember] public bool SalarioDiarioIntegradoSpecified { get; set; }
        /// <summary>Where the worker is subcontracted; none is sent by this suite.</summary>
        [DataMember] public NominaReceptorSubContratacion[] SubContratacion { get; set; }
    }

    public class NominaReceptorSubContratacion
    {
    }
}
