namespace Fdi.Ui.DefaultUipManager
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using Fdi.Ui.Common;

    /// <summary>
    /// Base factory class to create UIP hosting instances.
    /// </summary>
    internal class UipServiceHostFactory : IUipServiceHostFactory
    {
        static readonly UipServiceHostFactory _instance;

        /// <summary>
        /// The CLR runs the static constructor once, so exactly one factory exists.
        /// </summary>
        static UipServiceHostFactory()
        {
            _instance = new UipServiceHostFactory();
        }

        /// <summary>
        /// The private constructor leaves Instance as the only way to get a factory.
        /// </summary>
        private UipServiceHostFactory()
        {
        }

        public static UipServiceHostFactory Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Create a hosting UipServiceHost instance to reside and execute in the current process.
        /// </summary>
        /// <param name="uipInfo">An object that represents UIP information required to start a live UIP instance.</param>
        /// <returns>A <see cref="UipServiceHost"/> class instance representing the hosting and execution environment a live UIP instance.
        /// </returns>
        UipServiceHostBase IUipServiceHostFactory.CreateServiceHost(IUipInfo uipInfo)
        {
            // Each call builds a fresh service and host with its own URI. The host is returned
            // unopened, so the caller must open and close it.
            return new UipServiceHost(new UipService(uipInfo));
        }
    }
}
