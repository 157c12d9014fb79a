/*
 * Exposes licence activation and folio queries to COM callers under a fixed ProgId and GUID. Each
 * public method builds an OperationRequest from a header and an ActivationRequest body and sends
 * it through a new ServiciosElectronicClient channel. It then turns the response into a bool and
 * an out result. ActivarLicencia also ties the request to the machine by passing the caller's
 * serial number to LicenciaGenerator. The IObjectSafety members answer the host's safety queries
 * with a fixed mask and keep no state.
 */
namespace LansaNix.Framework.CFDi.Engine
{
    using System;
    using PS_Factura_Common;
    using System.Resources;
    using System.Runtime.InteropServices;
    using LansaNix.Framework.CFDi.Business.Entity.Contract;
    using LansaNix.Framework.CFDi.Engine.Client;
    using PS_Factura_Common.Crypto;
    using LansaNix.Framework.CFDi.Common.Utils;

    [
    ClassInterface(ClassInterfaceType.AutoDispatch),
    ComVisible(true),
    ProgId("LansaNix.CFdi.Activation"),
    Guid("C90DC697-0E29-4865-8876-7957FB69AB10"),
    ComDefaultInterface(typeof(IActivationService))
    ]
    public sealed class ActivationService : IActivationService, IObjectSafety
    {
        /// <summary>
        /// These are bit flags that are ORed together, so the reported mask is 1 | 2 = 3.
        /// </summary>
        private const int INTERFACESAFE_FOR_UNTRUSTED_CALLER = 0x00000001;
        private const int INTERFACESAFE_FOR_UNTRUSTED_DATA = 0x00000002;
        private const int S_OK = 0;
        /// <summary>
        /// Ignores riid and reports the same mask as both supported and enabled, so every interface
        /// the host asks about gets both flags.
        /// </summary>
        public int GetInterfaceSafetyOptions(ref Guid riid, out int pdwSupportedOptions, out int pdwEnabledOptions)
        {
            pdwSupportedOptions = INTERFACESAFE_FOR_UNTRUSTED_CALLER | INTERFACESAFE_FOR_UNTRUSTED_DATA;
            pdwEnabledOptions = pdwSupportedOptions;
            return S_OK;
        }
        /// <summary>
        /// Returns success for any requested mask without storing it, so later
        /// GetInterfaceSafetyOptions calls still report the fixed mask of 3.
        /// </summary>
        public int SetInterfaceSafetyOptions(ref Guid riid, int dwOptionSetMask, int dwEnabledOptions)
        {
            return S_OK;
        }
       
        [ComVisible(true)]
        public bool ActivarLicencia(string serialNumber, string userName, string passwordEncodedInB64, string RFC, string codigoSucursal, string nombreSucursal, string zonaHoraria, out OperationResult resultado)
        {
            ServiciosElectronicClient SEclient = new ServiciosElectronicClient();
            LicenciaGenerator Lg = new LicenciaGenerator();
            OperationRequest Request = new OperationRequest();
            PS_Factura_Common.Crypto.Utils PSUtils = new PS_Factura_Common.Crypto.Utils();
            Request.DataOperation = new OperationHeader()
            {
                Action = Operacion.CAC,
                DateOperation = DateTime.Now,
                UserName = userName,
                Version = 1,
                PasswordEncoded = passwordEncodedInB64
            };
            // The password goes out twice: as the caller's Base64 text in the header and as
            // decoded bytes here. Malformed Base64 throws FormatException before any service call.
            // SerialKey is not the raw serial number but the machine-derived string that
            // GenerarLicencia encrypts with it.
            Request.RequestData = new ActivationRequest()
            {
                CodigoSucursal = codigoSucursal,
                NombreSucursal = nombreSucursal,
                Password = Convert.FromBase64String(passwordEncodedInB64),
                RFC = RFC,
                SerialKey = Lg.GenerarLicencia(serialNumber),
                UserName = userName,
                ZonaHoraria = zonaHoraria
            };

            // This call blocks. Its exceptions are not caught here, so they reach the COM caller
            // directly.
            OperationResponse Response = SEclient.Channel.InvokeProcess(Request);

            // ErrorResponse is tested first, so an error result can never be reported as success.
            if (Response.Result is ErrorResponse)
            {
                resultado = Response.Result;
                return false;
            }
            else if (Response.Result is ActivationResponse)
            {
                resultado = Response.Result;
                return true;
            }
            else
            {
                throw new Exception("Error se obtuvo respuesta inesperada:" + (Response.Result != null ? Response.Result.GetType().FullName : "Null Data"));
            }
        }

        [ComVisible(true)]
        public bool ConsultarFolios(string userName, string passwordEncodedInB64, string RFC, out OperationResult resultado)
        {
            ServiciosElectronicClient SEclient = new ServiciosElectronicClient();
            LicenciaGenerator Lg = new LicenciaGenerator();
            PS_Factura_Common.Crypto.Utils PSUtils = new PS_Factura_Common.Crypto.Utils();
            OperationRequest Request = new OperationRequest();
            Request.DataOperation = new OperationHeader()
            {
                Action = Operacion.CFC,
                DateOperation = DateTime.Now,
                UserName = userName,
                Version = 1,
                PasswordEncoded = passwordEncodedInB64
            };
            Request.RequestData = new ActivationRequest()
            {
                UserName = userName,
                Password = Convert.FromBase64String(passwordEncodedInB64),
                SerialKey = "",
                RFC = RFC,
                CodigoSucursal = "",
                NombreSucursal = "",
                ZonaHoraria = ""
            };

            OperationResponse Response = SEclient.Channel.InvokeProcess(Request);

            if (Response.Result is ErrorResponse)
            {
                resultado = Response.Result;
                return false;
            }
            else if (Response.Result is ActivationResponse)
            {
                resultado = Response.Result;
                return true;
            }
            else
            {
                throw new Exception("Error se obtuvo respuesta inesperada:" + (Response.Result != null ? Response.Result.GetType().FullName : "Null Data"));
            }
        }
    }
}
