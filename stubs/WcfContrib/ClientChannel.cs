// Stand-in for WcfContrib.Client.ClientChannel<TClient, TChannel> and ChannelManageOptions (WcfContrib, a
// third-party WCF client helper): a client built on an endpoint of the program's <system.serviceModel><client>
// section, handing each call on to a channel of System.ServiceModel's ChannelFactory<TChannel>.
using System;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceModel;
using System.Threading;

namespace WcfContrib.Client
{
    [Flags]
    public enum ChannelManageOptions
    {
        /// <summary>Each call opens a channel of its own and closes it when the answer is in.</summary>
        OpenAndClose = 1,
        /// <summary>The channel carries request/reply calls to the service.</summary>
        SendRequests = 2
    }

    public abstract class ClientChannel<TClient, TChannel> where TClient : ClientChannel<TClient, TChannel>
    {
        private readonly ChannelFactory<TChannel> _factory;

        /// <summary>The callers ask for OpenAndClose | SendRequests, the only options served.</summary>
        protected ClientChannel(string endpointConfigurationName, ChannelManageOptions options)
        {
            _factory = new ChannelFactory<TChannel>(endpointConfigurationName);
        }

        /// <summary>The service contract: every call goes through a channel of its own (OpenAndClose).</summary>
        public TChannel Channel
        {
            get { return (TChannel)new CallPerChannel(_factory).GetTransparentProxy(); }
        }

        private sealed class CallPerChannel : RealProxy
        {
            private readonly ChannelFactory<TChannel> _factory;

            public CallPerChannel(ChannelFactory<TChannel> factory) : base(typeof(TChannel))
            {
                _factory = factory;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var channel = (ICommunicationObject)_factory.CreateChannel();
                // Mono's HTTP channel may post a step of the call to the caller's SynchronizationContext; a WinForms
                // caller is blocked in this call and never runs it, so the call goes through without one.
                var contexto = SynchronizationContext.Current;
                SynchronizationContext.SetSynchronizationContext(null);
                try
                {
                    channel.Open();
                    object result = ((MethodInfo)call.MethodBase).Invoke(channel, call.InArgs);
                    channel.Close();
                    return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
                }
                catch (Exception ex)
                {
                    channel.Abort();
                    var inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                    return new ReturnMessage(inner, call);
                }
                finally
                {
                    SynchronizationContext.SetSynchronizationContext(contexto);
                }
            }
        }
    }
}
