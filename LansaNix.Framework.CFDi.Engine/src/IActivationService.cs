namespace LansaNix.Framework.CFDi.Engine
{
    using System.Runtime.InteropServices;
    using LansaNix.Framework.CFDi.Business.Entity.Contract;

    /// <summary>COM default interface of ActivationService: licence activation and folio balance at the broker.</summary>
    [ComVisible(true)]
    [Guid("8e2b6d41-7c3a-4b59-a0d2-3f6e1c9b5a27")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IActivationService
    {
        bool ActivarLicencia(string serialNumber, string userName, string passwordEncodedInB64, string RFC, string codigoSucursal, string nombreSucursal, string zonaHoraria, out OperationResult resultado);
        bool ConsultarFolios(string userName, string passwordEncodedInB64, string RFC, out OperationResult resultado);
    }

    /// <summary>
    /// The IObjectSafety interface a browser asks of an ActiveX control before scripting it (IID CB5BDC81-...);
    /// ActivationService answers that it is safe for untrusted callers and data.
    /// </summary>
    [ComVisible(true)]
    [Guid("CB5BDC81-93C1-11CF-8F20-00805F2CD064")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IObjectSafety
    {
        [PreserveSig]
        int GetInterfaceSafetyOptions(ref System.Guid riid, out int pdwSupportedOptions, out int pdwEnabledOptions);
        [PreserveSig]
        int SetInterfaceSafetyOptions(ref System.Guid riid, int dwOptionSetMask, int dwEnabledOptions);
    }
}
