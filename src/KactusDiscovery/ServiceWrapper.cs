using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Abre el canal net.tcp hacia el servicio T del servidor de aplicaciones.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private readonly T g_channel;

        /// <param name="valueA">Nombre del servidor.</param>
        /// <param name="valueB">Puerto TCP.</param>
        public ServiceWrapper(string valueA, string valueB)
        {
            NetTcpBinding mbbBinding = new NetTcpBinding(SecurityMode.Transport);
            EndpointAddress mbbDireccion = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name);
            g_channel = new ChannelFactory<T>(mbbBinding, mbbDireccion).CreateChannel();
        }

        public T Channel
        {
            get { return g_channel; }
        }
    }
}
