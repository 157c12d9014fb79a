using System.Runtime.Serialization;
using System.Diagnostics;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>
    /// Modelo transporte Impuestos Retenidos
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [DataContractAttribute(Name = "ImpuestoRetencion", Namespace = "http://services.lansanix.com.mx/cfdi/v1/")]
    public class ImpuestoRetencion : IExtensibleDataObject
    {

        private ExtensionDataObject extensionDataField;

        private decimal ImporteField;

        private string NombreField;

        private TipoImpRetenidos TipoImpuestoField;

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

        [DataMemberAttribute(IsRequired = true)]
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

        [DataMemberAttribute(IsRequired = true)]
        public string Nombre
        {
            get
            {
                return this.NombreField;
            }
            set
            {
                this.NombreField = value;
            }
        }

        [DataMemberAttribute(IsRequired = true)]
        public TipoImpRetenidos TipoImpuesto
        {
            get
            {
                return this.TipoImpuestoField;
            }
            set
            {
                this.TipoImpuestoField = value;
            }
        }
    }
}
