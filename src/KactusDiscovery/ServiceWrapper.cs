namespace KactusDiscovery
{
    using System.ServiceModel;

    /// <summary>
    /// Opens the WCF channel to the application server: p_servidor is the server's host and
    /// p_puerto its port. The contract requires a session, so the binding is a session binding.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string p_servidor, string p_puerto)
        {
            var lc_fabrica = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + p_servidor + ":" + p_puerto + "/KBiPcediWCF"));
            Channel = lc_fabrica.CreateChannel();
        }

        /// <summary>
        /// The open channel, which KBiPcedi.Dispose casts to IClientChannel.
        /// </summary>
        public T Channel { get; private set; }
    }
}
