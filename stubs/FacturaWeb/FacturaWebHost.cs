// Stand-in for the cloud self-invoicing service "Factura Web": hosts ServicioFacturaWeb over BasicHttpBinding on one
// address of this machine. Facturar is the customer's side of the web (invoicing a kept ticket), outside the contract.
using System;
using System.ServiceModel;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using PS_Facturacion_Electronica;

namespace FacturaWeb
{
    public sealed class FacturaWebHost : IDisposable
    {
        private readonly ServicioFacturaWeb _servicio;
        private readonly ServiceHost _host;

        public FacturaWebHost(string direccion, string usuario, string password)
        {
            _servicio = new ServicioFacturaWeb(usuario, password);
            var binding = new BasicHttpBinding { MaxReceivedMessageSize = 16 * 1024 * 1024 };
            binding.ReaderQuotas.MaxStringContentLength = binding.ReaderQuotas.MaxArrayLength = 16 * 1024 * 1024;
            _host = new ServiceHost(_servicio);
            _host.AddServiceEndpoint(typeof(IPSServicioCFDi), binding, direccion);
        }

        public void Open()
        {
            _host.Open();
        }

        /// <summary>A customer invoices the issuer's ticket to their tax data; returns the invoice's folio.</summary>
        public string Facturar(string rfcEmisor, string folioTicket, ReceptorV4 cliente, string metodoPago)
        {
            return _servicio.Facturar(rfcEmisor, folioTicket, cliente, metodoPago);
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
