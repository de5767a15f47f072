// Stand-in for the maker's uFdiDtm.DeviceUI framework (edit contexts and the view models of the device UI host), which can't be had: see README.md.
// The host's base view model, which calls the Fdi.Ui engine, stands in stubs/DeviceUiHost.
using System;
using System.ComponentModel;
using uFdiDtm.Common;
using uFdiDtm.DataContracts;

namespace uFdiDtm.DeviceUI.Model
{
    /// <summary>Changes made in the UI and not yet applied: an edit context of the package instance, made through the DTM UI's handler.</summary>
    public class EditContext
    {
        private readonly IUiDmsHandler _UiDmsHandler;
        private readonly string _InstanceId;
        private bool _HasChanges;

        public EditContext(IUiDmsHandler uiDmsHandler, string instanceId, EditContextReference reference)
        {
            _UiDmsHandler = uiDmsHandler;
            _InstanceId = instanceId;
            Reference = reference;
        }

        public event Action Changed;

        public EditContextReference Reference { get; }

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

        /// <summary>Applies the changes (or, with false, throws them away) through the handler; once that is done the context has none. A commit that fails leaves them.</summary>
        public void Commit(bool applyChanges)
        {
            _UiDmsHandler.BeginCommitEditContext(_InstanceId, Reference, applyChanges, asyncResult =>
            {
                try
                {
                    _UiDmsHandler.EndCommitEditContext(asyncResult);
                }
                catch (Exception)
                {
                    return;
                }

                HasChanges = false;
            }, null);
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
}
