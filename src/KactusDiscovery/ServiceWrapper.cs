using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Abre el canal net.tcp hacia el servicio T del servidor de aplicaciones.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private readonly T g_channel;

        /// <param name="pStServidor">Nombre del servidor.</param>
        /// <param name="pStPuerto">Puerto TCP.</param>
        public ServiceWrapper(string pStServidor, string pStPuerto)
        {
            NetTcpBinding mbbBinding = new NetTcpBinding(SecurityMode.Transport);
            EndpointAddress mbbDireccion = new EndpointAddress("net.tcp://" + pStServidor + ":" + pStPuerto + "/" + typeof(T).Name);
            g_channel = new ChannelFactory<T>(mbbBinding, mbbDireccion).CreateChannel();
        }

        public T Channel
        {
            get { return g_channel; }
        }
    }
}
