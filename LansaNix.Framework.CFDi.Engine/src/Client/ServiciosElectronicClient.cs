/*
 * Typed WCF client for the IServicioElectronicos contract that ActivationService uses, built on
 * the WcfContrib ClientChannel base. Both constructors bind to the same named endpoint and differ
 * only in the channel management options.
 */
namespace LansaNix.Framework.CFDi.Engine.Client
{
    using WcfContrib;
    using System.ServiceModel.Channels;
    using WcfContrib.Client;
    using LansaNix.Framework.CFDi.Business.Entity.Contract;
    using LansaNix.Framework.CFDi.Business.Entity.Contract.Generales;
    using LansaNix.Framework.CFDi.Business.Entity.Contract.Services;
    using LansaNix.Framework.CFDi.Common.Utils;


    internal class ServiciosElectronicClient : ClientChannel<ServiciosElectronicClient, IServicioElectronicos>
    {
        /// <summary>
        /// Every instance uses this endpoint name. Changing it retargets every call made by
        /// ActivationService.
        /// </summary>
        const string DefaultEndPointName = "PSServiceUrl";
        /// <summary>
        /// The default option set combines OpenAndClose with SendRequests.
        /// </summary>
        public ServiciosElectronicClient()
            : base(DefaultEndPointName, ChannelManageOptions.OpenAndClose | ChannelManageOptions.SendRequests)
        {

        }

        public ServiciosElectronicClient(ChannelManageOptions options)
            : base(DefaultEndPointName, options)
        {
        }
    }


}
