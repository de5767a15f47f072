using System;
using Fdi.Ui.Presentation;
using Fdi.Ui.DefaultDeviceWindowFactory;
using Fdi.Ui.DefaultUipManager;
using uFDI.Infrastructure.Frame;
using Fdi.Ui.View;
using System.Globalization;

namespace Fdi.Ui
{
    /// <summary>
    /// Provides various methods for creating various Ui Engine components.
    /// </summary>
    public sealed class UiEngine
    {
        /// <summary>
        /// Only static factory methods are exposed, so no instance can be created.
        /// </summary>
        private UiEngine()
        {
        }

        /// <summary>
        /// Creates an implementation of <see cref="IDeviceInstanceUiManager"/>.
        /// </summary>
        /// <param name="clientSite">The client site object to interact with the core component.</param>
        /// <param name="uidSettings">The settings related to Uid.</param>
        /// <param name="currentCountry">A specified country.It is used with currentCulture.Sometimes culture can't provide
        /// enough information about global settings,so we can apply a region to make more precise settings.Default value is <see cref="NumberLocalizationManager.CurrentRegionInfo"/></param>
        /// <param name="currentCulture">A culture info instance.Its default value is current thread's <see cref="Thread.CurrentThread.CurrentCulture"/></param>
        /// <returns>An instance of <see cref="IDeviceInstanceUiManager"/></returns>
        public static IDeviceInstanceUiManager CreateDeviceInstanceUiManager(
                  IDeviceInstanceUiManagerClientSite clientSite, UidSettings uidSettings, RegionInfo currentCountry = null, CultureInfo currentCulture = null)
        {
            // The argument order differs from this method's parameters: the constructor takes
            // country and culture before the settings.
            return new DeviceInstanceUiManager(clientSite, currentCountry, currentCulture, uidSettings);
        }

        /// <summary>
        /// Create the default implementation of <see cref="IDeviceWindowFactory"/>.
        /// </summary>
        /// <param name="editContextProvider">Edit context provider being used by window controller.</param>
        /// <param name="trace">Trace instance to be used for creating debug messages.</param>
        /// <returns>An instance of default <see cref="IDeviceWindowFactory"/>.</returns>
        [Obsolete("This method will be removed in the next release - use CreateDefaultDeviceWindowFactory with 4 parameters instead")]
        public static IDeviceWindowFactory CreateDefaultDeviceWindowFactory(
              EditContextProvider editContextProvider,
              uFDI.Infrastructure.Frame.ITrace trace)
        {
            // Forwards with an empty caption and a null culture, so the caption rule of the
            // four-parameter overload applies.
            return CreateDefaultDeviceWindowFactory(editContextProvider, trace, string.Empty, null);
        }

        /// <summary>
        /// Creates the default implementation of <see cref="IDeviceWindowFactory"/>.
        /// </summary>
        /// <param name="editContextProvider">Edit context provider being used by window controller.</param>
        /// <param name="trace">Trace instance to be used for creating debug messags.</param>
        /// <param name="captionOfMessageBox">Text of the caption for message box that will be used by <see cref="DeviceWindowFactory"/>.
        ///  If its value is empty string the value of the entry assembly's FileVersionInfo.ProductName will be used with culture info for locale.</param>
        /// <param name="currentCulture">Current culture for locale</param>
        /// <returns>Default device window factory.</returns>
        public static IDeviceWindowFactory CreateDefaultDeviceWindowFactory(EditContextProvider editContextProvider, uFDI.Infrastructure.Frame.ITrace trace,
            string captionOfMessageBox, CultureInfo currentCulture = null)
        {
            return new DeviceWindowFactory(editContextProvider, trace, captionOfMessageBox, currentCulture);
        }

        /// <summary>
        /// Create the defaul tevent based implementation of <see cref="IUipManager"/>.
        /// </summary>
        /// <param name="uipManagerClientSite">An instance of uip manager client site for interaction.</param>
        /// <param name="windowManager">An instance of <see cref="IDeviceWindowFactory"/> to manage uip windows.</param>
        /// <param name="customViewFactory">An instance of optional custom <see cref="ViewsFactory"/>.May be null.</param>
        [Obsolete("This method will be removed in the next version. Use another overload instead.")]
        public static IUipManager CreateDefaultUipManager(IDefaultUipManagerClientSite uipManagerClientSite, IDeviceWindowFactory windowManager, Fdi.Ui.View.ViewsFactory customViewFactory)
        {
            return new UipManager(uipManagerClientSite, windowManager, null);
        }

        /// <summary>
        /// Create the defaul tevent based implementation of <see cref="IUipManager"/>.
        /// </summary>
        /// <param name="uipManagerClientSite">An instance of uip manager client site for interaction.</param>
        /// <param name="windowManager">An instance of <see cref="IDeviceWindowFactory"/> to manage uip windows.</param>
        /// <param name="uipHostingSettings">Specifies the optional UIP hosting settings.</param>
        public static IUipManager CreateDefaultUipManager(
            IDefaultUipManagerClientSite uipManagerClientSite, 
            IDeviceWindowFactory windowManager, 
            UipHostingSettings uipHostingSettings = null)
        {
            // A null uipHostingSettings is passed through unchanged.
            return new UipManager(uipManagerClientSite, windowManager, uipHostingSettings);
        }
    }
}
