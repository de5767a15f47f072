namespace Fdi.Ui.DefaultUipManager
{
    /// <summary>
    /// Creates the hosting instance of the UIP service for a UIP to be started.
    /// </summary>
    public interface IUipServiceHostFactory
    {
        /// <summary>
        /// Receives the starting UIP itself; the caller opens the returned host.
        /// </summary>
        UipServiceHostBase CreateServiceHost(IUipInfo uipInfo);
    }
}
