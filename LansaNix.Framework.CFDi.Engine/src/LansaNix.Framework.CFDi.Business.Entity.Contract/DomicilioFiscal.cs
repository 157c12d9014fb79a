using System.Runtime.Serialization;
using System.Diagnostics;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>
    /// Clase transporte informacion del Domicilio Fiscal (emisor/receptor)
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [DataContractAttribute(Name = "DomicilioFiscal", Namespace = "http://services.lansanix.com.mx/cfdi/v1/")]
    public class DomicilioFiscal : IExtensibleDataObject
    {

        private ExtensionDataObject extensionDataField;

        private string CalleField;

        private string CiudadField;

        private string CodigoPostalField;

        private string ColoniaField;

        private string EntidadFederativaField;

        private string LocalidadField;

        private string NumeroExteriorField;

        private string NumeroInteriorField;

        private string PaisField;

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
        public string Calle
        {
            get
            {
                return this.CalleField;
            }
            set
            {
                this.CalleField = value;
            }
        }

        [DataMemberAttribute()]
        public string Ciudad
        {
            get
            {
                return this.CiudadField;
            }
            set
            {
                this.CiudadField = value;
            }
        }

        [DataMemberAttribute()]
        public string CodigoPostal
        {
            get
            {
                return this.CodigoPostalField;
            }
            set
            {
                this.CodigoPostalField = value;
            }
        }

        [DataMemberAttribute()]
        public string Colonia
        {
            get
            {
                return this.ColoniaField;
            }
            set
            {
                this.ColoniaField = value;
            }
        }

        [DataMemberAttribute()]
        public string EntidadFederativa
        {
            get
            {
                return this.EntidadFederativaField;
            }
            set
            {
                this.EntidadFederativaField = value;
            }
        }

        [DataMemberAttribute()]
        public string Localidad
        {
            get
            {
                return this.LocalidadField;
            }
            set
            {
                this.LocalidadField = value;
            }
        }

        [DataMemberAttribute()]
        public string NumeroExterior
        {
            get
            {
                return this.NumeroExteriorField;
            }
            set
            {
                this.NumeroExteriorField = value;
            }
        }

        [DataMemberAttribute()]
        public string NumeroInterior
        {
            get
            {
                return this.NumeroInteriorField;
            }
            set
            {
                this.NumeroInteriorField = value;
            }
        }

        [DataMemberAttribute()]
        public string Pais
        {
            get
            {
                return this.PaisField;
            }
            set
            {
                this.PaisField = value;
            }
        }
    }
}
