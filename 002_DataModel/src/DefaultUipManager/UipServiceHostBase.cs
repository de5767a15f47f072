namespace Fdi.Ui.DefaultUipManager
{
    using System;
    using System.ServiceModel;

    /// <summary>
    /// An abstract base class for WCF service host classes that expose <see cref="IUipServiceContract"/> contracts with <see cref="UipService"/> implementation
    /// </summary>
    /// <remarks>
    /// This class serves as the hosting class for all concrete implementations of <see cref="IUipServiceContract"/> service contract.
    /// </remarks>
    public abstract class UipServiceHostBase : ServiceHost
    {
        /// <summary>
        /// WCF routes every call to this one service object, which requires its type to use
        /// InstanceContextMode.Single.
        /// </summary>
        protected UipServiceHostBase(object serviceInstance)
            : base(serviceInstance) { }

        /// <summary>
        /// This is the address clients use to reach this host's endpoint.
        /// </summary>
        public abstract Uri UipServiceContractUri { get; }
    }
}
