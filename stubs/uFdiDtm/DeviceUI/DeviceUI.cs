// Stand-in for the maker's uFdiDtm.DeviceUI framework (the device UI host view models and edit contexts), which can't be had: see README.md.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using uDTM.Common;
using uFdiDtm.Common;
using uFdiDtm.DataContracts.PackageInstanceManagement;
using uFdiDtm.DeviceUI.Model;

namespace uFdiDtm.DeviceUI
{
    /// <summary>What the device UI host needs of the DTM's UI handler; the DTM's own handler contract extends it.</summary>
    public interface IUiDmsHandlerBase
    {
        MessageBoxResult ShowUserDialog(string title, string messageBoxText, MessageBoxImage icon, MessageBoxButton buttons);
    }
}

namespace uFdiDtm.DeviceUI.Model
{
    /// <summary>Changes made in the UI and not yet applied.</summary>
    public class EditContext
    {
        private bool _HasChanges;

        public event Action Changed;

        public bool HasChanges
        {
            get
            {
                return _HasChanges;
            }
            set
            {
                if (_HasChanges == value)
                {
                    return;
                }

                _HasChanges = value;
                Changed?.Invoke();
            }
        }

        /// <summary>Applies the changes (or, with false, throws them away); the context then has none. The stand-in keeps no values.</summary>
        public void Commit(bool applyChanges)
        {
            HasChanges = false;
        }
    }

    public class EditContextManager
    {
        private EditContext _ActiveEditContext;

        public event Action<EditContext, EditContext> ActiveEditContextChanged;

        public EditContext ActiveEditContext
        {
            get
            {
                return _ActiveEditContext;
            }
            set
            {
                EditContext oldContext = _ActiveEditContext;
                if (oldContext == value)
                {
                    return;
                }

                _ActiveEditContext = value;
                ActiveEditContextChanged?.Invoke(oldContext, value);
            }
        }
    }
}

namespace uFdiDtm.DeviceUI.ViewModel
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class DeviceIdentificationHeaderViewModel : ViewModelBase
    {
        public string DeviceName { get; set; }

        public string Description { get; set; }

        public string Vendor { get; set; }

        public string Version { get; set; }

        public LicenseType LicenseType { get; set; }

        public string DeviceIcon { get; set; }

        public string ManufactureIcon { get; set; }
    }

    /// <summary>The host of a device's UI: its package, root menus, edit contexts and messages.</summary>
    public class DeviceUiHostViewModelBase : ViewModelBase, IDisposable
    {
        protected IUiDmsHandlerBase _UiDmsHandler;
        protected PackageInfo _PackageInfo;
        protected string _PackagePath;
        protected Dispatcher _Dispatcher;
        protected EditContextManager _EditContextManager;
        protected ILogger _Log;
        private readonly List<EntryPoint> _RootMenus;
        private int _LanguageId;

        public DeviceUiHostViewModelBase(IUiDmsHandlerBase uiDmsHandler, PackageInfo packageInfo, Dispatcher dispatcher, List<EntryPoint> rootMenuList, ILogger log)
        {
            _UiDmsHandler = uiDmsHandler;
            _PackageInfo = packageInfo;
            _Dispatcher = dispatcher;
            _RootMenus = rootMenuList;
            _Log = log;
        }

        public EditContextManager EditContextManager => _EditContextManager;

        /// <summary>Starts the host in the given language: from here on it keeps the edit contexts.</summary>
        public void Initialize(int languageId)
        {
            _LanguageId = languageId;
            _EditContextManager = new EditContextManager();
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
                _EditContextManager = null;
                _UiDmsHandler = null;
            }
        }
    }
}
