namespace KactusDiscovery
{
    using System.ServiceModel;

    /// <summary>
    /// Opens the WCF channel to the application server: valueA is the server's host and valueB its
    /// port. The contract requires a session, so the binding is a session binding.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string valueA, string valueB)
        {
            var lc_fabrica = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/KBiPcediWCF"));
            Channel = lc_fabrica.CreateChannel();
        }

        /// <summary>
        /// The open channel, which KBiPcedi.Dispose casts to IClientChannel.
        /// </summary>
        public T Channel { get; private set; }
    }
}
