using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds a channel to the application server's service of contract T, at the server's host
    /// name and port. The contract requires sessions, so the binding is net.tcp.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name));
            Channel = factory.CreateChannel();
        }
    }
}
