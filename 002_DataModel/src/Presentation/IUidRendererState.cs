/*
 * Declares the state one UidRenderer shares with its view models: its context, trace and culture
 * settings, the dispatcher, the view factory and the layout settings, plus operations for opening
 * windows, showing message boxes, managing menu action controllers and reporting unhandled
 * exceptions.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Threading;
using Fdi.Ui.DataModel;
using Fdi.Ui.View;
using Fdi.Ui.ViewModel;
using Fdi.Ui.ViewModel.Layout;
using uFDI.Infrastructure.Dtm.Ui;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui.Presentation
{
    /// <summary>
    /// The state of one <see cref="UidRenderer"/> that its view models share.
    /// </summary>
    internal interface IUidRendererState : IStatusUi, INotifyPropertyChanged
    {
        /// <summary>
        /// AxisViewModel compares this with Context.Online to set the online flag of every node
        /// specifier it builds.
        /// </summary>
        Context Context { get; }

        ITrace Trace { get; }

        TraceEventTypes TraceLevel { get; }

        RegionInfo CurrentCountry { get; }

        CultureInfo CurrentCulture { get; }

        LocalizedResources LocalizedResources { get; }

        /// <summary>
        /// AxisViewModel posts each device completion callback through this dispatcher at normal
        /// priority before it touches its own state.
        /// </summary>
        Dispatcher Dispatcher { get; }

        ViewsFactory ViewFactory { get; }

        DeviceInstanceUiManager DeviceInstanceUiManager { get; }

        UidSettings UidSettings { get; }

        UidLayoutSettings LayoutSettings { get; }

        bool Specialist { get; }

        bool ValidateUidInput { get; }

        bool IsUiEnabled { get; set; }

        void OpenDetailsWindow(DeviceContext callerDeviceContext, MenuLayoutViewModelBase parentViewModel, MenuReferenceT menuReference, bool editMode);

        void OpenSingleLayoutItemWindow(SingleLayoutItemViewModel singleLayoutItemViewModel, DeviceContext callerDeviceContext, MenuLayoutViewModelBase parentViewModel);

        void DisplayWindow(MenuReferenceT menuReference, MenuLayoutViewModelBase parentMenuLayoutViewModel);

        void ShowMessageBox(MessageBoxKind messageBoxKind, params object[] args);

        MenuActionController GetMenuActionController(MenuLayoutViewModelBase menuLayoutViewModel, DeviceContext deviceContext);

        bool RemoveMenuActionController(string nodepath, DeviceContext deviceContext);

        /// <summary>
        /// AxisViewModel reports a failure to release its device lock here, with the exception
        /// marked as not terminating.
        /// </summary>
        void RaiseUnhandledExceptionEvent(object sender, UnhandledExceptionEventArgs e);
    }
}
