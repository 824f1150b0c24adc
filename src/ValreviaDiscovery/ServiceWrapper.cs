using System;
using System.ServiceModel;

namespace ValreviaDiscovery
{
    /// <summary>
    /// Opens the session channel to the application server from the two endpoint values: valueA is
    /// the server's host and valueB its port, at net.tcp://valueA:valueB/ followed by the contract's
    /// name.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None));
            Channel = factory.CreateChannel(new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + factory.Endpoint.Contract.Name));
        }
    }
}
