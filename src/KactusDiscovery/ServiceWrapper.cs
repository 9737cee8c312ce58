using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the channel to the application server. valueA is its host and valueB its port. The
    /// contract requires a session, so the binding is NetTcpBinding without security.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name));
            Channel = factory.CreateChannel();
        }
    }
}
