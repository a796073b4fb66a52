using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Creates the session channel to the application server at net.tcp://{host}:{port}/AppServer.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/AppServer"));
            Channel = factory.CreateChannel();
        }
    }
}
