namespace LansaNix.Framework.CFDi.Business.Entity.Contract {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="NominaDeducciones_v33", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    public class NominaDeducciones_v33 : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private NominaDeduccionesDeduccion_v33[] DeduccionField;
        
        private decimal TotalImpuestosRetenidosField;
        
        private bool TotalImpuestosRetenidosSpecifiedField;
        
        private decimal TotalOtrasDeduccionesField;
        
        private bool TotalOtrasDeduccionesSpecifiedField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public NominaDeduccionesDeduccion_v33[] Deduccion {
            get {
                return this.DeduccionField;
            }
            set {
                this.DeduccionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal TotalImpuestosRetenidos {
            get {
                return this.TotalImpuestosRetenidosField;
            }
            set {
                this.TotalImpuestosRetenidosField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool TotalImpuestosRetenidosSpecified {
            get {
                return this.TotalImpuestosRetenidosSpecifiedField;
            }
            set {
                this.TotalImpuestosRetenidosSpecifiedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal TotalOtrasDeducciones {
            get {
                return this.TotalOtrasDeduccionesField;
            }
            set {
                this.TotalOtrasDeduccionesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool TotalOtrasDeduccionesSpecified {
            get {
                return this.TotalOtrasDeduccionesSpecifiedField;
            }
            set {
                this.TotalOtrasDeduccionesSpecifiedField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="NominaEmisor", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    public partial class NominaEmisor : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private string CurpField;
        
        private string RegistroPatronalField;
        
        private string RfcPatronOrigenField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Curp {
            get {
                return this.CurpField;
            }
            set {
                this.CurpField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RegistroPatronal {
            get {
                return this.RegistroPatronalField;
            }
            set {
                this.RegistroPatronalField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RfcPatronOrigen {
            get {
                return this.RfcPatronOrigenField;
            }
            set {
                this.RfcPatronOrigenField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="NominaPercepciones_v33", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    public class NominaPercepciones_v33 : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private NominaPercepcionesJubilacionPensionRetiro JubilacionPensionRetiroField;
        
        private NominaPercepcionesPercepcion_v33[] PercepcionField;
        
        private NominaPercepcionesSeparacionIndemnizacion SeparacionIndemnizacionField;
        
        private decimal TotalExentoField;
        
        private decimal TotalGravadoField;
        
        private decimal TotalJubilacionPensionRetiroField;
        
        private bool TotalJubilacionPensionRetiroSpecifiedField;
        
        private decimal TotalSeparacionIndemnizacionField;
        
        private bool TotalSeparacionIndemnizacionSpecifiedField;
        
        private decimal TotalSueldosField;
        
        private bool TotalSueldosSpecifiedField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public NominaPercepcionesJubilacionPensionRetiro JubilacionPensionRetiro {
            get {
                return this.JubilacionPensionRetiroField;
            }
            set {
                this.JubilacionPensionRetiroField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public NominaPercepcionesPercepcion_v33[] Percepcion {
            get {
                return this.PercepcionField;
            }
            set {
                this.PercepcionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public NominaPercepcionesSeparacionIndemnizacion SeparacionIndemnizacion {
            get {
                return this.SeparacionIndemnizacionField;
            }
            set {
                this.SeparacionIndemnizacionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal TotalExento {
            get {
                return this.TotalExentoField;
            }
            set {
                this.TotalExentoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal TotalGravado {
            get {
                return this.TotalGravadoField;
            }
            set {
                this.TotalGravadoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal TotalJubilacionPensionRetiro {
            get {
                return this.TotalJubilacionPensionRetiroField;
            }
            set {
                this.TotalJubilacionPensionRetiroField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool TotalJubilacionPensionRetiroSpecified {
            get {
                return this.TotalJubilacionPensionRetiroSpecifiedField;
            }
            set {
                this.TotalJubilacionPensionRetiroSpecifiedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal TotalSeparacionIndemnizacion {
            get {
                return this.TotalSeparacionIndemnizacionField;
            }
            set {
                this.TotalSeparacionIndemnizacionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool TotalSeparacionIndemnizacionSpecified {
            get {
                return this.TotalSeparacionIndemnizacionSpecifiedField;
            }
            set {
                this.TotalSeparacionIndemnizacionSpecifiedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal TotalSueldos {
            get {
                return this.TotalSueldosField;
            }
            set {
                this.TotalSueldosField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool TotalSueldosSpecified {
            get {
                return this.TotalSueldosSpecifiedField;
            }
            set {
                this.TotalSueldosSpecifiedField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="NominaReceptor", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    public partial class NominaReceptor : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private string AntigüedadField;
        
        private string BancoField;
        
        private string ClaveEntFedField;
        
        private string CuentaBancariaField;
        
        private string CurpField;
        
        private string DepartamentoField;
        
        private System.DateTime FechaInicioRelLaboralField;
        
        private string NumEmpleadoField;
        
        private string NumSeguridadSocialField;
        
        private string PeriodicidadPagoField;
        
        private string PuestoField;
        
        private string RiesgoPuestoField;
        
        private decimal SalarioBaseCotAporField;
        
        private decimal SalarioDiarioIntegradoField;
        
        private LansaNix.Framework.CFDi.Business.Entity.Contract.NominaReceptorSindicalizado SindicalizadoField;
        
        private string TipoContratoField;
        
        private string TipoJornadaField;
        
        private string TipoRegimenField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Antigüedad {
            get {
                return this.AntigüedadField;
            }
            set {
                this.AntigüedadField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Banco {
            get {
                return this.BancoField;
            }
            set {
                this.BancoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ClaveEntFed {
            get {
                return this.ClaveEntFedField;
            }
            set {
                this.ClaveEntFedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CuentaBancaria {
            get {
                return this.CuentaBancariaField;
            }
            set {
                this.CuentaBancariaField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Curp {
            get {
                return this.CurpField;
            }
            set {
                this.CurpField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Departamento {
            get {
                return this.DepartamentoField;
            }
            set {
                this.DepartamentoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime FechaInicioRelLaboral {
            get {
                return this.FechaInicioRelLaboralField;
            }
            set {
                this.FechaInicioRelLaboralField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string NumEmpleado {
            get {
                return this.NumEmpleadoField;
            }
            set {
                this.NumEmpleadoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string NumSeguridadSocial {
            get {
                return this.NumSeguridadSocialField;
            }
            set {
                this.NumSeguridadSocialField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PeriodicidadPago {
            get {
                return this.PeriodicidadPagoField;
            }
            set {
                this.PeriodicidadPagoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Puesto {
            get {
                return this.PuestoField;
            }
            set {
                this.PuestoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RiesgoPuesto {
            get {
                return this.RiesgoPuestoField;
            }
            set {
                this.RiesgoPuestoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal SalarioBaseCotApor {
            get {
                return this.SalarioBaseCotAporField;
            }
            set {
                this.SalarioBaseCotAporField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal SalarioDiarioIntegrado {
            get {
                return this.SalarioDiarioIntegradoField;
            }
            set {
                this.SalarioDiarioIntegradoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public LansaNix.Framework.CFDi.Business.Entity.Contract.NominaReceptorSindicalizado Sindicalizado {
            get {
                return this.SindicalizadoField;
            }
            set {
                this.SindicalizadoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TipoContrato {
            get {
                return this.TipoContratoField;
            }
            set {
                this.TipoContratoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TipoJornada {
            get {
                return this.TipoJornadaField;
            }
            set {
                this.TipoJornadaField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TipoRegimen {
            get {
                return this.TipoRegimenField;
            }
            set {
                this.TipoRegimenField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="NominaIncapacidad_v33", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    public class NominaIncapacidad_v33 : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private int DiasIncapacidadField;
        
        private decimal ImporteMonetarioField;
        
        private bool ImporteMonetarioSpecifiedField;
        
        private string TipoIncapacidadField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int DiasIncapacidad {
            get {
                return this.DiasIncapacidadField;
            }
            set {
                this.DiasIncapacidadField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal ImporteMonetario {
            get {
                return this.ImporteMonetarioField;
            }
            set {
                this.ImporteMonetarioField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ImporteMonetarioSpecified {
            get {
                return this.ImporteMonetarioSpecifiedField;
            }
            set {
                this.ImporteMonetarioSpecifiedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TipoIncapacidad {
            get {
                return this.TipoIncapacidadField;
            }
            set {
                this.TipoIncapacidadField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="NominaOtroPago", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    public class NominaOtroPago : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private string ClaveField;
        
        private NominaOtroPagoCompensacionSaldosAFavor CompensacionSaldosAFavorField;
        
        private string ConceptoField;
        
        private decimal ImporteField;
        
        private NominaOtroPagoSubsidioAlEmpleo SubsidioAlEmpleoField;
        
        private string TipoOtroPagoField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Clave {
            get {
                return this.ClaveField;
            }
            set {
                this.ClaveField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public NominaOtroPagoCompensacionSaldosAFavor CompensacionSaldosAFavor {
            get {
                return this.CompensacionSaldosAFavorField;
            }
            set {
                this.CompensacionSaldosAFavorField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Concepto {
            get {
                return this.ConceptoField;
            }
            set {
                this.ConceptoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal Importe {
            get {
                return this.ImporteField;
            }
            set {
                this.ImporteField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public NominaOtroPagoSubsidioAlEmpleo SubsidioAlEmpleo {
            get {
                return this.SubsidioAlEmpleoField;
            }
            set {
                this.SubsidioAlEmpleoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TipoOtroPago {
            get {
                return this.TipoOtroPagoField;
            }
            set {
                this.TipoOtroPagoField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="NominaDeduccionesDeduccion_v33", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    public class NominaDeduccionesDeduccion_v33 : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private string ClaveField;
        
        private string ConceptoField;
        
        private decimal ImporteField;
        
        private string TipoDeduccionField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Clave {
            get {
                return this.ClaveField;
            }
            set {
                this.ClaveField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Concepto {
            get {
                return this.ConceptoField;
            }
            set {
                this.ConceptoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal Importe {
            get {
                return this.ImporteField;
            }
            set {
                this.ImporteField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TipoDeduccion {
            get {
                return this.TipoDeduccionField;
            }
            set {
                this.TipoDeduccionField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="NominaOtroPagoCompensacionSaldosAFavor", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    public class NominaOtroPagoCompensacionSaldosAFavor : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private short AñoField;
        
        private decimal RemanenteSalFavField;
        
        private decimal SaldoAFavorField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public short Año {
            get {
                return this.AñoField;
            }
            set {
                this.AñoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal RemanenteSalFav {
            get {
                return this.RemanenteSalFavField;
            }
            set {
                this.RemanenteSalFavField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal SaldoAFavor {
            get {
                return this.SaldoAFavorField;
            }
            set {
                this.SaldoAFavorField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="NominaOtroPagoSubsidioAlEmpleo", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    public class NominaOtroPagoSubsidioAlEmpleo : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private decimal SubsidioCausadoField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal SubsidioCausado {
            get {
                return this.SubsidioCausadoField;
            }
            set {
                this.SubsidioCausadoField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="NominaPercepcionesJubilacionPensionRetiro", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    public class NominaPercepcionesJubilacionPensionRetiro : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private decimal IngresoAcumulableField;
        
        private decimal IngresoNoAcumulableField;
        
        private decimal MontoDiarioField;
        
        private bool MontoDiarioSpecifiedField;
        
        private decimal TotalParcialidadField;
        
        private bool TotalParcialidadSpecifiedField;
        
        private decimal TotalUnaExhibicionField;
        
        private bool TotalUnaExhibicionSpecifiedField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal IngresoAcumulable {
            get {
                return this.IngresoAcumulableField;
            }
            set {
                this.IngresoAcumulableField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal IngresoNoAcumulable {
            get {
                return this.IngresoNoAcumulableField;
            }
            set {
                this.IngresoNoAcumulableField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal MontoDiario {
            get {
                return this.MontoDiarioField;
            }
            set {
                this.MontoDiarioField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool MontoDiarioSpecified {
            get {
                return this.MontoDiarioSpecifiedField;
            }
            set {
                this.MontoDiarioSpecifiedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal TotalParcialidad {
            get {
                return this.TotalParcialidadField;
            }
            set {
                this.TotalParcialidadField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool TotalParcialidadSpecified {
            get {
                return this.TotalParcialidadSpecifiedField;
            }
            set {
                this.TotalParcialidadSpecifiedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal TotalUnaExhibicion {
            get {
                return this.TotalUnaExhibicionField;
            }
            set {
                this.TotalUnaExhibicionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool TotalUnaExhibicionSpecified {
            get {
                return this.TotalUnaExhibicionSpecifiedField;
            }
            set {
                this.TotalUnaExhibicionSpecifiedField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="NominaPercepcionesSeparacionIndemnizacion", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    public class NominaPercepcionesSeparacionIndemnizacion : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private decimal IngresoAcumulableField;
        
        private decimal IngresoNoAcumulableField;
        
        private int NumAñosServicioField;
        
        private decimal TotalPagadoField;
        
        private decimal UltimoSueldoMensOrdField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal IngresoAcumulable {
            get {
                return this.IngresoAcumulableField;
            }
            set {
                this.IngresoAcumulableField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal IngresoNoAcumulable {
            get {
                return this.IngresoNoAcumulableField;
            }
            set {
                this.IngresoNoAcumulableField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int NumAñosServicio {
            get {
                return this.NumAñosServicioField;
            }
            set {
                this.NumAñosServicioField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal TotalPagado {
            get {
                return this.TotalPagadoField;
            }
            set {
                this.TotalPagadoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal UltimoSueldoMensOrd {
            get {
                return this.UltimoSueldoMensOrdField;
            }
            set {
                this.UltimoSueldoMensOrdField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="NominaPercepcionesPercepcion_v33", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    public class NominaPercepcionesPercepcion_v33 : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private NominaPercepcionesPercepcionAccionesOTitulos AccionesOTitulosField;
        
        private string ClaveField;
        
        private string ConceptoField;
        
        private NominaPercepcionesPercepcionHorasExtra[] HorasExtraField;
        
        private decimal ImporteExentoField;
        
        private decimal ImporteGravadoField;
        
        private string TipoPercepcionField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public NominaPercepcionesPercepcionAccionesOTitulos AccionesOTitulos {
            get {
                return this.AccionesOTitulosField;
            }
            set {
                this.AccionesOTitulosField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Clave {
            get {
                return this.ClaveField;
            }
            set {
                this.ClaveField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Concepto {
            get {
                return this.ConceptoField;
            }
            set {
                this.ConceptoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public NominaPercepcionesPercepcionHorasExtra[] HorasExtra {
            get {
                return this.HorasExtraField;
            }
            set {
                this.HorasExtraField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal ImporteExento {
            get {
                return this.ImporteExentoField;
            }
            set {
                this.ImporteExentoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal ImporteGravado {
            get {
                return this.ImporteGravadoField;
            }
            set {
                this.ImporteGravadoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TipoPercepcion {
            get {
                return this.TipoPercepcionField;
            }
            set {
                this.TipoPercepcionField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="NominaPercepcionesPercepcionAccionesOTitulos", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    public class NominaPercepcionesPercepcionAccionesOTitulos : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private decimal PrecioAlOtorgarseField;
        
        private decimal ValorMercadoField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal PrecioAlOtorgarse {
            get {
                return this.PrecioAlOtorgarseField;
            }
            set {
                this.PrecioAlOtorgarseField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal ValorMercado {
            get {
                return this.ValorMercadoField;
            }
            set {
                this.ValorMercadoField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="NominaPercepcionesPercepcionHorasExtra", Namespace="http://services.lansanix.com.mx/cfdi/v1/")]
    public class NominaPercepcionesPercepcionHorasExtra : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private int DiasField;
        
        private int HorasExtraField;
        
        private decimal ImportePagadoField;
        
        private string TipoHorasField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Dias {
            get {
                return this.DiasField;
            }
            set {
                this.DiasField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int HorasExtra {
            get {
                return this.HorasExtraField;
            }
            set {
                this.HorasExtraField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal ImportePagado {
            get {
                return this.ImportePagadoField;
            }
            set {
                this.ImportePagadoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TipoHoras {
            get {
                return this.TipoHorasField;
            }
            set {
                this.TipoHorasField = value;
            }
        }
    }
}
