// Stand-in for the maker's uFdiDtm.DeviceUI framework (the device UI host's base view model), which can't be had: see README.md.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Threading;
using Fdi.Ui;
using uDTM.Common;
using uFDI.Infrastructure.Dtm.Ui;
using uFDI.Infrastructure.Frame;
using uFdiDtm.Common;
using uFdiDtm.DataContracts;
using uFdiDtm.DataContracts.PackageInstanceManagement;
using uFdiDtm.DeviceUI.Model;

namespace uFdiDtm.DeviceUI.ViewModel
{
    /// <summary>
    /// The host of a device's UI: its package, edit context, root menus and messages. It makes its edit context of the package instance's
    /// data set through the DTM UI's handler and shows each root menu of the package with the Fdi.Ui engine over that edit context.
    /// </summary>
    public class DeviceUiHostViewModelBase : ViewModelBase, IDisposable
    {
        protected IUiDmsHandler _UiDmsHandler;
        protected PackageInfo _PackageInfo;
        protected string _PackagePath;
        protected Dispatcher _Dispatcher;
        protected EditContextManager _EditContextManager;
        protected ILogger _Log;
        private readonly List<EntryPoint> _RootMenus;
        private int _LanguageId;

        public DeviceUiHostViewModelBase(IUiDmsHandler uiDmsHandler, PackageInfo packageInfo, Dispatcher dispatcher, List<EntryPoint> rootMenuList, ILogger log)
        {
            _UiDmsHandler = uiDmsHandler;
            _PackageInfo = packageInfo;
            _Dispatcher = dispatcher;
            _RootMenus = rootMenuList;
            _Log = log;
        }

        public EditContextManager EditContextManager => _EditContextManager;

        /// <summary>The engine's renderers of the root menus, in the order they were made.</summary>
        public ObservableCollection<IUidRenderer> Renderers { get; } = new ObservableCollection<IUidRenderer>();

        /// <summary>
        /// Starts the host in the given language on the dispatcher's thread: it asks the handler for an edit context of the data set,
        /// makes it the active one, and renders the root menus in it.
        /// </summary>
        public void Initialize(int languageId)
        {
            _LanguageId = languageId;
            _EditContextManager = new EditContextManager();
            string instanceId = _PackageInfo.InstanceInfo.InstanceId;
            _UiDmsHandler.BeginCreateEditContext(instanceId, EditContextReference.OfflineParameters, asyncResult => _Dispatcher.BeginInvoke(new Action(() =>
            {
                EditContext editContext;
                try
                {
                    editContext = new EditContext(_UiDmsHandler, instanceId, _UiDmsHandler.EndCreateEditContext(asyncResult));
                }
                catch (Exception ex)
                {
                    _Log.Exception("DeviceUiHostViewModelBase::Initialize: no edit context", ex);
                    return;
                }

                _EditContextManager.ActiveEditContext = editContext;
                RenderRootMenus(new UiDmsEditContext(_UiDmsHandler, instanceId, editContext));
            })), null);
        }

        public virtual MessageBoxResult ShowMessageBox(string title, string messageBoxText, MessageBoxImage icon, MessageBoxButton buttons)
        {
            return _UiDmsHandler.ShowUserDialog(title, messageBoxText, icon, buttons);
        }

        public void Dispose()
        {
            OnDispose(true);
        }

        protected virtual void OnDispose(bool isDisposable)
        {
            if (isDisposable)
            {
                foreach (IUidRenderer renderer in Renderers)
                {
                    renderer.BeginClose(false, null, null);
                }

                _EditContextManager = null;
                _UiDmsHandler = null;
            }
        }

        /// <summary>Makes the engine's window factory, UIP manager and device instance UI manager, and a renderer for each root menu.</summary>
        private void RenderRootMenus(UiDmsEditContext editContext)
        {
            CultureInfo culture = CultureInfo.GetCultureInfo(_LanguageId);
            var site = new UiHostSite(_Log);
            site.WindowManager = UiEngine.CreateDefaultDeviceWindowFactory((parentEditContext, targetIsDialog) => editContext, site.Trace, _PackageInfo.CatalogItem.GetDeviceName(), culture);
            site.UipManager = UiEngine.CreateDefaultUipManager(site, site.WindowManager);
            IDeviceInstanceUiManager uiManager = UiEngine.CreateDeviceInstanceUiManager(site, new UidSettings(false, UidLayoutSettings.GenericLayoutSettings), null, culture);
            foreach (EntryPoint rootMenu in _RootMenus)
            {
                uiManager.BeginCreateUidRenderer(editContext, rootMenu.NodePath, TraceEventTypes.Warning, Context.Offline, null, asyncResult => _Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        Renderers.Add(uiManager.EndCreateUidRenderer(asyncResult));
                    }
                    catch (Exception ex)
                    {
                        _Log.Exception("DeviceUiHostViewModelBase::RenderRootMenus: no renderer for " + rootMenu.NodePath, ex);
                    }
                })), null);
            }
        }
    }
}
