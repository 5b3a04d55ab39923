using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds a channel of contract T to net.tcp://{valueA}:{valueB}/{name of T}, where valueA is
    /// the application server's host and valueB its TCP port.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private ChannelFactory<T> factory;

        public ServiceWrapper(string valueA, string valueB)
        {
            factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name));
        }

        public T Channel
        {
            get { return factory.CreateChannel(); }
        }
    }
}
