using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Joins a client to its application server, by the server's host name and TCP port, over
    /// net.tcp without security.
    /// </summary>
    public class ServiceWrapper<T>
    {
        ChannelFactory<T> factory;

        public ServiceWrapper(string servidor, string puerto)
        {
            factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), "net.tcp://" + servidor + ":" + puerto + "/");
        }

        public T Channel
        {
            get { return factory.CreateChannel(); }
        }
    }
}
