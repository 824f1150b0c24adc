using System;
using System.ServiceModel;

namespace ValreviaDiscovery
{
    /// <summary>
    /// Opens the session channel to the application server from the server's host and port, at
    /// net.tcp://servidor:puerto/ followed by the contract's name.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string servidor, string puerto)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None));
            Channel = factory.CreateChannel(new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/" + factory.Endpoint.Contract.Name));
        }
    }
}
