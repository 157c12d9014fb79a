namespace LansaNix.Framework.CFDi.Business.Entity.Contract.Generales
{
    /// <summary>
    /// XML namespace of the broker's contract, the one its data contracts (DomicilioFiscal...) already carry.
    /// </summary>
    public static class EspaciosDeNombres
    {
        public const string Servicios = "http://services.lansanix.com.mx/cfdi/v1/";
    }
}
