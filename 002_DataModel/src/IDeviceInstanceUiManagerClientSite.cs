using uFDI.Infrastructure.Frame;

namespace Fdi.Ui
{
    /// <summary>
    /// Interface towards a host entity (EDDC) to access sites and resources required by the <seealso cref="IDeviceInstanceUiManager"/> instance.
    /// </summary>
    public interface IDeviceInstanceUiManagerClientSite
    {
        /// <summary>
        /// The window manager to be used when device windows (UIP, EDD, Dialogs) need to be created
        /// </summary>
        IDeviceWindowFactory WindowManager { get; }


        /// <summary>
        /// UIP manager the device instance UI manager uses through this host.
        /// </summary>
        IUipManager UipManager { get; }


        /// <summary>
        /// Trace sink through which the device instance UI manager writes its diagnostic output.
        /// </summary>
        ITrace Trace { get; }


        /// <summary>
        /// Requests to display the given status condition from within the calling instance or higher in its hierarchy.
        /// Location of actual display depends on settings.
        /// </summary>
        /// <param name="statusCode">the status severity to display</param>
        /// <param name="arguments">some extension of the status</param>
        /// <remarks>Callers may hand <b>Status</b> level items only</remarks>
        void ShowStatus(StatusCode statusCode, params string[] arguments);

        /// <summary>
        /// Requests to display the given status condition from within the calling instance or higher in its hierarchy.
        /// </summary>
        void ShowStatus(string statusText);
    }
}
