using System.Runtime.Serialization;
using System.Diagnostics;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>
    /// Modelo transporte Impuestos a nivel de concepto
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [DataContractAttribute(Name = "ImpuestoConcepto", Namespace = "http://services.lansanix.com.mx/cfdi/v1/")]
    public class ImpuestoConcepto : IExtensibleDataObject
    {

        private ExtensionDataObject extensionDataField;

        private decimal BaseField;

        private string ClaveImpuestoField;

        private decimal ImporteField;

        private decimal TasaField;

        private TipoImpuestos TipoField;

        private string TipoFactorField;

        public ExtensionDataObject ExtensionData
        {
            get
            {
                return this.extensionDataField;
            }
            set
            {
                this.extensionDataField = value;
            }
        }

        [DataMemberAttribute()]
        public decimal Base
        {
            get
            {
                return this.BaseField;
            }
            set
            {
                this.BaseField = value;
            }
        }

        [DataMemberAttribute()]
        public string ClaveImpuesto
        {
            get
            {
                return this.ClaveImpuestoField;
            }
            set
            {
                this.ClaveImpuestoField = value;
            }
        }

        [DataMemberAttribute()]
        public decimal Importe
        {
            get
            {
                return this.ImporteField;
            }
            set
            {
                this.ImporteField = value;
            }
        }

        [DataMemberAttribute()]
        public decimal Tasa
        {
            get
            {
                return this.TasaField;
            }
            set
            {
                this.TasaField = value;
            }
        }

        [DataMemberAttribute()]
        public TipoImpuestos Tipo
        {
            get
            {
                return this.TipoField;
            }
            set
            {
                this.TipoField = value;
            }
        }

        [DataMemberAttribute()]
        public string TipoFactor
        {
            get
            {
                return this.TipoFactorField;
            }
            set
            {
                this.TipoFactorField = value;
            }
        }
    }
}
