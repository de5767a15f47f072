/*
 * Hosts a device user interface. It picks a localized resource set from the DTM language id and
 * fills its display strings and identification header from the package catalog and instance data.
 * It looks for device and manufacturer image files under the application data package folder,
 * calls the base initialization and builds a status bar view model. Apply and revert commands are
 * created on first read and share the dispatcher, edit context manager and log. Disposal releases
 * the commands and the status bar before the base disposes, and message boxes go to the DMS
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CALVELIX.Ui.ViewModel.Commands;
using uDTM.Common;
using uDTMBase.Common;
using uFdiDtm.Common;
using uFdiDtm.DataContracts;
using uFdiDtm.DataContracts.PackageInstanceManagement;
using uFdiDtm.DeviceUI;
using uFdiDtm.DeviceUI.ViewModel;

namespace CALVELIX.Ui.ViewModel
{
    public class DeviceUiHostViewModel : DeviceUiHostViewModelBase
    {
        #region Fields
        private ICommand _ApplyCommand;
        private ICommand _RevertCommand;
        private DtmInfo _DtmInfo;
        /// <summary>
        /// Pinned and unpinned are two separate flags; nothing here keeps them opposite, so the
        /// constructor leaves unpinned at its default false while pinned starts true.
        /// </summary>
        private bool _IsNavigationPinned;
        private bool _IsNavigationUnpinned;
        /// <summary>
        /// The four button texts are read once in the constructor and never change, so their
        /// properties have no setters and raise no change notification.
        /// </summary>
        private readonly string _RevertText;
        private readonly string _ApplyText;
        private readonly string _CancelText;
        private readonly string _CloseText;
        private System.Resources.ResourceManager _Resources;
        private string _MenuName;
        private string _IdentificationDeviceName;
        private string _IdentificationDescription;
        private DeviceIdentificationHeaderViewModel _IdentificationHeader;
        private FdtStatusBarViewModel _FdtStatusBarViewModel;
        #endregion Fields

        #region public fields

        /// <summary>
        /// Each setter raises PropertyChanged on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public DeviceIdentificationHeaderViewModel IdentificationHeader { get { return this._IdentificationHeader; } set { this._IdentificationHeader = value;this.OnPropertyChanged("IdentificationHeader"); } }
        public FdtStatusBarViewModel FdtStatusBarViewModel { get { return _FdtStatusBarViewModel; } set { this._FdtStatusBarViewModel = value; this.OnPropertyChanged("FdtStatusBarViewModel"); } }

        public bool IsNavigationPinned { get { return this._IsNavigationPinned; } set { this._IsNavigationPinned = value; this.OnPropertyChanged("IsNavigationPinned"); } }
        public bool IsNavigationUnpinned { get { return this._IsNavigationUnpinned; } set { this._IsNavigationUnpinned = value; this.OnPropertyChanged("IsNavigationUnpinned"); } }
        public string MenuName { get { return this._MenuName; } set { this._MenuName = value; this.OnPropertyChanged("MenuName"); } }
        public string RevertText { get { return this._RevertText; } }
        public string ApplyText { get { return this._ApplyText; } }
        public string CancelText { get { return this._CancelText; } }
        public string CloseText { get { return this._CloseText; } }
        public string IdentificationDeviceName { get { return this._IdentificationDeviceName; } set { this._IdentificationDeviceName = value; this.OnPropertyChanged("IdentificationDeviceName"); } }
        public string IdentificationDescription { get { return this._IdentificationDescription; } set { this._IdentificationDescription = value; this.OnPropertyChanged("IdentificationDescription"); } }
        #endregion public fields

        public DeviceUiHostViewModel(IUiDmsHandler uiDmsHandler, PackageInfo packageInfo,
                                        DtmInfo dtmInfo, Dispatcher dispatcher, List<EntryPoint> rootMenuList, ILogger log)
            :base(uiDmsHandler, packageInfo, dispatcher, rootMenuList, log)
        {
            // Assigned through the field, so no PropertyChanged is raised during construction.
            this._IsNavigationPinned = true;

            this._MenuName = String.Empty;
            this._DtmInfo = dtmInfo;
            // The language id is cast to int and used as a culture identifier, for example 1031
            // gives "de-DE" and so the German resources. GetCultureInfo throws if the number is
            // not a known culture.
            this._Resources = GetResourceManger(System.Globalization.CultureInfo.GetCultureInfo((int)dtmInfo.LanguageID));

            // ResourceManager.GetString returns null for a key that is absent from the resource
            // set.
            this._ApplyText = this._Resources.GetString("Res_Apply");
            this._CloseText = this._Resources.GetString("Res_Close");
            this._RevertText = this._Resources.GetString("Res_Revert");
            this._CancelText = this._Resources.GetString("Res_Cancel");
            // These two go straight to the fields, while MenuName below goes through its property
            // and raises a notification.
            _IdentificationDescription = _Resources.GetString("Res_Description");
            _IdentificationDeviceName = _Resources.GetString("Res_Device_Name");
            this.MenuName = this._Resources.GetString("Res_Navigation_Menu");

            // Each header value falls back to an empty string, or the default LicenseType, when
            // the package info or its catalog or instance part is null. The license type is
            // converted through int, so the two enum types are matched by numeric value.
            this.IdentificationHeader = new DeviceIdentificationHeaderViewModel()
            {
                DeviceName = this._PackageInfo == null
                             ? string.Empty
                             : this._PackageInfo.CatalogItem == null
                               ? string.Empty
                               : this._PackageInfo.CatalogItem.GetDeviceName(),
                Description = this._Resources.GetString("Res_DescriptionValue"),
                Vendor = this._PackageInfo == null
                             ? string.Empty
                             : this._PackageInfo.CatalogItem == null
                               ? string.Empty
                               : this._PackageInfo.CatalogItem.ManufacturerName,
                Version = this._PackageInfo == null
                          ? string.Empty
                          : this._PackageInfo.CatalogItem == null 
                            ? string.Empty 
                            : this._PackageInfo.CatalogItem.Version,
                LicenseType = this._PackageInfo == null
                              ?default(LicenseType)
                              :this._PackageInfo.InstanceInfo == null
                               ? default(LicenseType)
                               : (LicenseType)(int)this._PackageInfo.InstanceInfo.LicenseType
            };

            // The trailing backslash lets the paths below append the package id directly. For
            // example, an AppDataPath of "C:\Data" with package id "P1" gives
            // "C:\Data\Package\P1\Resources\Device.ico".
            this._PackagePath = System.IO.Path.Combine(this._DtmInfo.AppDataPath, @"Package\");

            // The icon path is only set when the file exists on disk; otherwise the header keeps
            // its default icon value.
            if(packageInfo != null && packageInfo.CatalogItem != null && System.IO.File.Exists(string.Format(@"{0}{1}\Resources\Device.ico", _PackagePath, packageInfo.CatalogItem.PackageId)))
            {
                this.IdentificationHeader.DeviceIcon =
                    string.Format(@"{0}{1}\Resources\Device.ico", _PackagePath, packageInfo.CatalogItem.PackageId);
            }

            // PNG is checked first, so when both a PNG and a JPG exist the PNG is used.
            if (packageInfo != null && packageInfo.CatalogItem != null && System.IO.File.Exists(string.Format(@"{0}{1}\Resources\Manufacturer.png", _PackagePath, packageInfo.CatalogItem.PackageId)))
            {
                this.IdentificationHeader.ManufactureIcon =
                    string.Format(@"{0}{1}\Resources\Manufacturer.png", _PackagePath, packageInfo.CatalogItem.PackageId);
            }
            else if (packageInfo != null && packageInfo.CatalogItem != null && System.IO.File.Exists(string.Format(@"{0}{1}\Resources\Manufacturer.jpg", _PackagePath, packageInfo.CatalogItem.PackageId)))
            {
                this.IdentificationHeader.ManufactureIcon =
                    string.Format(@"{0}{1}\Resources\Manufacturer.jpg", _PackagePath, packageInfo.CatalogItem.PackageId);
            }

            // Runs after the header, resources and package path have been set.
            this.Initialize((int)_DtmInfo.LanguageID);

            // Created last and handed the same resources, dispatcher and edit context manager that
            // the rest of the view model uses.
            this.FdtStatusBarViewModel = new FdtStatusBarViewModel(_DtmInfo, _Resources, _Dispatcher, this.EditContextManager);
        }
        #region Methods

        #region Properties


        /// <summary>
        /// Only exact culture names are matched, so a culture such as "de-AT" or "en-GB" falls
        /// through to the English resources. Each call builds a new ResourceManager over this
        /// assembly.
        /// </summary>
        private System.Resources.ResourceManager GetResourceManger(System.Globalization.CultureInfo culture)
        {
            if (culture.Name == "en-US")
            {
                return new System.Resources.ResourceManager("CALVELIX.Ui.Resources.Strings.Resources-EN", typeof(DeviceUiHostViewModel).Assembly);
            }
            else if (culture.Name == "ru-RU")
            {
                return new System.Resources.ResourceManager("CALVELIX.Ui.Resources.Strings.Resources-RU", typeof(DeviceUiHostViewModel).Assembly);
            }
            else if (culture.Name == "zh-CN")
            {
                return new System.Resources.ResourceManager("CALVELIX.Ui.Resources.Strings.Resources-ZH", typeof(DeviceUiHostViewModel).Assembly);
            }
            else if (culture.Name == "fr-FR")
            {
                return new System.Resources.ResourceManager("CALVELIX.Ui.Resources.Strings.Resources-FR", typeof(DeviceUiHostViewModel).Assembly);
            }
            else if (culture.Name == "de-DE")
            {
                return new System.Resources.ResourceManager("CALVELIX.Ui.Resources.Strings.Resources-DE", typeof(DeviceUiHostViewModel).Assembly);
            }
            else if (culture.Name == "ja-JP")
            {
                return new System.Resources.ResourceManager("CALVELIX.Ui.Resources.Strings.Resources-JA", typeof(DeviceUiHostViewModel).Assembly);
            }
            else if (culture.Name == "es-ES")
            {
                return new System.Resources.ResourceManager("CALVELIX.Ui.Resources.Strings.Resources-ES", typeof(DeviceUiHostViewModel).Assembly);
            }
            else if (culture.Name == "it-IT")
            {
                return new System.Resources.ResourceManager("CALVELIX.Ui.Resources.Strings.Resources-IT", typeof(DeviceUiHostViewModel).Assembly);
            }
            else
            {
                return new System.Resources.ResourceManager("CALVELIX.Ui.Resources.Strings.Resources-EN", typeof(DeviceUiHostViewModel).Assembly);
            }
        }

        #region Interface Commands

        /// <summary>
        /// The command is built on the first read and the same instance is returned afterwards
        /// until OnDispose clears the field.
        /// </summary>
        public ICommand RevertCommnad
        {
            get
            {
                if (this._RevertCommand == null)
                {
                    this._RevertCommand = new RevertCommand(_Dispatcher, this._EditContextManager, _Log);
                }
                return this._RevertCommand;
            }
        }
        public ICommand ApplyCommnad
        {
            get
            {
                if (this._ApplyCommand == null)
                {
                    // Takes the same dispatcher, edit context manager and log as the revert
                    // command.
                    this._ApplyCommand = new ApplyCommand(_Dispatcher,this._EditContextManager, _Log);
                }
                return this._ApplyCommand;
            }
        }


        #endregion Interface Commands

        #region MessageBox

        /// <summary>
        /// Returns whatever result the DMS handler's dialog gives, without any local handling.
        /// </summary>
        public override MessageBoxResult ShowMessageBox(string title, string messageBoxText, MessageBoxImage icon,
                                                        MessageBoxButton buttons)
        {
            return this._UiDmsHandler.ShowUserDialog(title, messageBoxText, icon, buttons);
        }

        #endregion MessageBox

        #endregion Properties

        #region Internal Methods

        /// <summary>
        /// Commands and the status bar are released only when isDisposable is true; base.OnDispose
        /// runs in both cases, and it runs last.
        /// </summary>
        protected override void OnDispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (this._ApplyCommand != null)
                {
                    (this._ApplyCommand as ApplyCommand).Dispose();
                    // The field is cleared, so a later read of ApplyCommnad would build a new
                    // command.
                    this._ApplyCommand = null;
                }

                if (this._RevertCommand != null)
                {
                    (this._RevertCommand as RevertCommand).Dispose();
                    this._RevertCommand = null;
                }

                if (this.FdtStatusBarViewModel != null)
                {
                    this.FdtStatusBarViewModel.Dispose();
                    // Clearing the status bar through its property raises PropertyChanged, so
                    // bound views see the null.
                    this.FdtStatusBarViewModel = null;
                }
            }

            base.OnDispose(isDisposable);
        }

        #endregion Internal Methods

        #endregion Methods
    }
}
