using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a channel of the contract T to the application server. The endpoint is
    /// net.tcp://HOST:PORT/NAME, NAME being the contract's name without its leading I. Each
    /// instance makes a fresh channel, and so a new session.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            string name = typeof(T).Name.Substring(1);
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/" + name));
            Channel = factory.CreateChannel();
        }
    }
}
