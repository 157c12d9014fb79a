using System;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>Payroll complement 1.1 (CFDI 3.2): the employee's regime, risk, bank account and the earnings and deductions.</summary>
    public class Nomina : ComplementoCfdiBase
    {
        /// <summary>SAT c_TipoRegimen; 1 (assimilated to wages) has no employer registration or job risk.</summary>
        public int TipoRegimen { get; set; }
        public string RegistroPatronal { get; set; }
        /// <summary>SAT c_RiesgoPuesto, 1 to 5.</summary>
        public int RiesgoPuesto { get; set; }
        public DateTime FechaInicioRelLaboral { get; set; }
        /// <summary>The employee's 18-digit bank account (CLABE).</summary>
        public string CLABE { get; set; }
        public NominaPercepciones Percepciones { get; set; }
        public NominaDeducciones Deducciones { get; set; }
    }

    public class NominaPercepciones
    {
        public NominaPercepcionesPercepcion[] Percepcion { get; set; }
    }

    public class NominaPercepcionesPercepcion
    {
        public string Clave { get; set; }
        public string Concepto { get; set; }
    }

    public class NominaDeducciones
    {
        public NominaDeduccionesDeduccion[] Deduccion { get; set; }
    }

    public class NominaDeduccionesDeduccion
    {
        public string Clave { get; set; }
        public string Concepto { get; set; }
    }
}
