using System.ServiceModel;


namespace KactusDiscovery
{
    /// <summary>
    /// Clase que crea el canal WCF (net.tcp, con sesión) hacia el servicio T del servidor de aplicaciones.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// Canal del servicio.
        /// </summary>
        public T Channel { get; private set; }

        /// <summary>
        /// Crea el canal hacia net.tcp://servidor:puerto/T.
        /// </summary>
        /// <param name="servidor">Servidor</param>
        /// <param name="puerto">Puerto</param>
        public ServiceWrapper(string servidor, string puerto)
        {
            // The service binding must use SecurityMode.None too, or the net.tcp handshake fails.
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress direccion = new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/" + typeof(T).Name);
            this.Channel = new ChannelFactory<T>(binding, direccion).CreateChannel();
        }
    }
}
