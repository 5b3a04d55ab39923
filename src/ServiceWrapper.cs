using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds a channel of contract T to net.tcp://{host}:{port}/{name of T}, the application
    /// server's host and TCP port.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private ChannelFactory<T> factory;

        public ServiceWrapper(string host, string port)
        {
            factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name));
        }

        public T Channel
        {
            get { return factory.CreateChannel(); }
        }
    }
}
