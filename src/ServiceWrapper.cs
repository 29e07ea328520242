using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Joins a client to its application server: valueA is the server's host name and valueB its
    /// TCP port, reached over net.tcp without security.
    /// </summary>
    public class ServiceWrapper<T>
    {
        ChannelFactory<T> factory;

        public ServiceWrapper(string valueA, string valueB)
        {
            factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), "net.tcp://" + valueA + ":" + valueB + "/");
        }

        public T Channel
        {
            get { return factory.CreateChannel(); }
        }
    }
}
