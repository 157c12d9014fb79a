namespace EvveRix.WServicio {
    
    // The client of IBriraRia (ServicioMP.svc) that the service reference generated beside the contract: only the
    // operation that NetPay calls.
    public partial class BriraRiaClient : System.ServiceModel.ClientBase<EvveRix.WServicio.IBriraRia> {
        
        public BriraRiaClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string GuardaMovimientos(string terminal) {
            return base.Channel.GuardaMovimientos(terminal);
        }
    }
}
