// Stand-in for the card-movements web service ServicioMP.svc (SOAP 1.1, contract IBriraRia at http://tempuri.org/)
// that EvveRix.NetPay reports each pin-pad movement to. Only the operation the code calls, GuardaMovimientos: it
// keeps each movement (the JSON of a clsGuarda) in the order it came and answers "1".
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace ServicioMP
{
    [ServiceContract(Name = "IBriraRia", Namespace = "http://tempuri.org/")]
    public interface IServicioMP
    {
        [OperationContract(Action = "http://tempuri.org/IBriraRia/GuardaMovimientos", ReplyAction = "http://tempuri.org/IBriraRia/GuardaMovimientosResponse")]
        string GuardaMovimientos(string terminal);
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class Servicio : IServicioMP, IDisposable
    {
        private readonly List<string> movimientos = new List<string>();
        private ServiceHost host;

        public event Action<string> Recibido;

        /// <summary>Opens the service at the given address, e.g. http://127.0.0.1:8008/MPTemp/ServicioMP.svc</summary>
        public Servicio(string direccion)
        {
            host = new ServiceHost(this);
            host.AddServiceEndpoint(typeof(IServicioMP), new BasicHttpBinding(), new Uri(direccion));
            host.Open();
        }

        /// <summary>The movements received so far.</summary>
        public List<string> Movimientos
        {
            get { lock (movimientos) { return new List<string>(movimientos); } }
        }

        public string GuardaMovimientos(string terminal)
        {
            lock (movimientos) { movimientos.Add(terminal); }
            Recibido?.Invoke(terminal);
            return "1";
        }

        public void Dispose()
        {
            if (host != null) { host.Close(); host = null; }
        }
    }
}
