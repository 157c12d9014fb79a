// Stand-in for the remote CFDi broker: hosts ServicioElectronicos over BasicHttpBinding on one address of this
// machine. Folios can be added only through this object (AgregarFolios), never through the contract.
using System;
using System.IO;
using System.ServiceModel;
using LansaNix.Framework.CFDi.Business.Entity.Contract.Services;

namespace CfdiBroker
{
    public sealed class BrokerHost : IDisposable
    {
        private readonly ServicioElectronicos _servicio;
        private readonly ServiceHost _host;

        public BrokerHost(string direccion, string buzon)
        {
            _servicio = new ServicioElectronicos(Path.GetFullPath(buzon));
            var binding = new BasicHttpBinding { MaxReceivedMessageSize = 16 * 1024 * 1024 };
            binding.ReaderQuotas.MaxStringContentLength = binding.ReaderQuotas.MaxArrayLength = 16 * 1024 * 1024;
            _host = new ServiceHost(_servicio);
            _host.AddServiceEndpoint(typeof(IServicioElectronicos), binding, direccion);
        }

        public int Folios { get { return _servicio.Folios; } }

        public void AgregarFolios(int folios)
        {
            _servicio.AgregarFolios(folios);
        }

        public void Open()
        {
            _host.Open();
        }

        public void Dispose()
        {
            if (_host.State == CommunicationState.Opened)
                _host.Close();
            else
                _host.Abort();
        }
    }
}
