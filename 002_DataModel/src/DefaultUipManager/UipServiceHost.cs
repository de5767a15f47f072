namespace Fdi.Ui.DefaultUipManager
{
    using System;
    using System.Globalization;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using Fdi.Ui.Common;

    /// <summary>
    /// WCF ServiceHost class to expose <see cref="UipService"/> that implements
    /// <see cref="IUipServiceContract"/>
    /// </summary>
    internal class UipServiceHost : UipServiceHostBase
    {
        private const string ServiceUriFormat = "net.pipe://localhost/fieldcomm.org/fdi.ui.uipmanager/{0}/v.1.1";

        // Each UIP uses a unique URI (in same format in [MS-RPCE] sec. 2.1.1.3).
        // This URI is generated in the constructor.
        private readonly Uri _serviceUri;

        /// <summary>
        /// Initializes a UipServiceHost instance.
        /// </summary>
        public UipServiceHost(UipService hostingService) : base(hostingService)
        {
            // Generate a unique URI for this UIP.  [MS-RPCE] sec. 2.1.1.3.
            var uniqueId = System.Guid.NewGuid().ToString();

            // A new GUID per host gives each UIP its own pipe address, so two hosts in one process
            // never collide.
            _serviceUri = new Uri(string.Format(CultureInfo.InvariantCulture, ServiceUriFormat, uniqueId));

            // The MaxValue timeouts mean opening, sending, receiving and closing never time out.
            // The size limit is raised to int.MaxValue so large messages are not rejected.
            var netPipeBinding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport)
                                 {
                                     OpenTimeout = TimeSpan.MaxValue,
                                     ReceiveTimeout = TimeSpan.MaxValue,
                                     CloseTimeout = TimeSpan.MaxValue,
                                     SendTimeout = TimeSpan.MaxValue,
                                     MaxReceivedMessageSize = int.MaxValue
                                 };

            var serviceContract = typeof(IUipServiceContract);

            // The endpoint listens at exactly _serviceUri, the value UipServiceContractUri returns
            // to callers.
            AddServiceEndpoint(serviceContract, netPipeBinding, _serviceUri);
        }

        /// <summary>
        /// Gets the URI of the UIP service contract endpoint.
        /// </summary>
        public override Uri UipServiceContractUri
        {
            get { return _serviceUri; }
        }
    }
}
