using System.Runtime.Serialization;
using System.Diagnostics;
using System;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>
    /// Información Aduanal
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [DataContractAttribute(Name = "InformacionAduanal", Namespace = "http://services.lansanix.com.mx/cfdi/v1/")]
    public class InformacionAduanal : IExtensibleDataObject
    {

        private ExtensionDataObject extensionDataField;

        private DateTime FechaPedimentoField;

        private string NombreAduanaField;

        private string NumeroPedimentoField;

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
        public DateTime FechaPedimento
        {
            get
            {
                return this.FechaPedimentoField;
            }
            set
            {
                this.FechaPedimentoField = value;
            }
        }

        [DataMemberAttribute()]
        public string NombreAduana
        {
            get
            {
                return this.NombreAduanaField;
            }
            set
            {
                this.NombreAduanaField = value;
            }
        }

        [DataMemberAttribute()]
        public string NumeroPedimento
        {
            get
            {
                return this.NumeroPedimentoField;
            }
            set
            {
                this.NumeroPedimentoField = value;
            }
        }
    }
}
