using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the channel to the application server. pStServidor is its host and pStPuerto its
    /// port. The contract requires a session, so the binding is NetTcpBinding without security.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string pStServidor, string pStPuerto)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + pStServidor + ":" + pStPuerto + "/" + typeof(T).Name));
            Channel = factory.CreateChannel();
        }
    }
}
