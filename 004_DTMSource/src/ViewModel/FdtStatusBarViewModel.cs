/*
 * Holds the status bar's display state as bindable properties, each raising a property-change
 * notification: communication status text and icon, data source, dataset state, device health,
 * user role and a pending-changes icon. The constructor stores the DTM info, resources, dispatcher
 * and edit context manager, then calls UpdateStatusBarInfo to derive initial values from the DTM
 * state machine and to subscribe to active edit context changes. Each public Update method checks
 * dispatcher access and, when called from another thread, re-queues itself with BeginInvoke, so it
 * sets properties only on the dispatcher thread. Raw status keys are mapped to pack-URI icons and
 * to localized strings from the ResourceManager. Dispose unhooks the event handlers and clears the
 * images and references.
 */
using System;
using System.Resources;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using uDTM.DataTypes;
using uDTMBase.Common;
using uFdiDtm.DeviceUI.Model;
using uFdiDtm.DeviceUI.ViewModel;

namespace CALVELIX.Ui.ViewModel
{
	public class FdtStatusBarViewModel : ViewModelBase, IDisposable
	{ 
		#region Internal Variables

		private DtmInfo _DtmInfo;
		private Dispatcher _Dispatcher;
		private EditContextManager _EditContextManager;
		/// <summary>
		/// The edit context whose Changed event this instance is subscribed to;
		/// ActiveEditContextChanged and Dispose use it to remove that subscription.
		/// </summary>
		private EditContext _ActiveEditContext;

		private ResourceManager _Resources;
		private string _CommunicationStatus;
		private ImageSource _CommStatusIcon;
		private ImageSource _InstanceDataSetState;
		private ImageSource _DatasourceState;
		private string _DataSourceStatus;
		private string _DtmDatasetTooltip;
		private string _User;
		private ImageSource _DeviceHealth;
		private string _DeviceHealthTooltip;
		private ImageSource _ChangesInDevice;
		private ImageSource _DirectMode;
		/// <summary>
		/// Starts collapsed, so no progress indicator shows until a value is accepted while
		/// Connected.
		/// </summary>
		private Visibility _CommunicationInProgress = Visibility.Collapsed;

		#endregion

		#region Public Properties

		public string CommunicationStatus
		{
			get { return _CommunicationStatus; }
			set
			{
				_CommunicationStatus = value;
				OnPropertyChanged("CommunicationStatus");
			}
		}

		public ImageSource CommStatusIcon
		{
			get { return _CommStatusIcon; }
			set
			{
				_CommStatusIcon = value;
				OnPropertyChanged("CommStatusIcon");
			}
		}

		public ImageSource InstanceDataSetState
		{
			get { return _InstanceDataSetState; }
			set
			{
				_InstanceDataSetState = value;
				OnPropertyChanged("InstanceDataSetState");
			}
		}

		public ImageSource DatasourceState
		{
			get { return _DatasourceState; }
			set
			{
				_DatasourceState = value;
				OnPropertyChanged("DatasourceState");
			}
		}

		public string DataSourceStatus
		{
			get { return _DataSourceStatus; }
			set
			{
				_DataSourceStatus = value;
				OnPropertyChanged("DataSourceStatus");
			}
		}

		public string DtmDataSetTooltip
		{
			get { return _DtmDatasetTooltip; }
			set
			{
				_DtmDatasetTooltip = value;
				OnPropertyChanged("DtmDataSetTooltip");
			}
		}

		public string User
		{
			get { return _User; }
			set
			{
				var userlevel = GetUserLevel(value);
				// The incoming value is a raw user-level key and is not stored as given:
				// "operator" becomes the Res_UserRole text + " : {" + the Res_Operator text + "}".
				// Keys that GetUserLevel does not recognise show the Administrator label.
				_User = _Resources.GetString("Res_UserRole") + " : {" + userlevel + "}";
				OnPropertyChanged("User");
			}
		}

		public ImageSource DeviceHealth
		{
			get { return _DeviceHealth; }
			set
			{
				_DeviceHealth = value;
				OnPropertyChanged("DeviceHealth");
			}
		}

		public string DeviceHealthTooltip
		{
			get { return _DeviceHealthTooltip; }
			set
			{
				_DeviceHealthTooltip = value;
				OnPropertyChanged("DeviceHealthTooltip");
			}
		}

	    public Visibility CommunicationInProgress
		{
			get { return _CommunicationInProgress; }
			set
			{
                // A new value is applied only while the stored status equals the raw Connected
                // constant; otherwise the assignment is silently ignored and no notification is
                // raised.
                if (_CommunicationStatus == CommunicationStatusConst.Connected)
                {
                    _CommunicationInProgress = value;
                    OnPropertyChanged("CommunicationInProgress");
                }
			}
		}

		public ImageSource ChangesInDevice
		{
			get { return _ChangesInDevice; }
			set
			{
				_ChangesInDevice = value;
				OnPropertyChanged("ChangesInDevice");
			}
		}

		public ImageSource DirectMode
		{
			get { return _DirectMode; }
			set
			{
				_DirectMode = value;
				OnPropertyChanged("DirectMode");
			}
		}
		#endregion

		#region Constructor
		/// <summary>
		/// dtmInfo and dispatcher must be non-null: UpdateStatusBarInfo reads dtmInfo.StateMachine
		/// unguarded, and every Update method calls dispatcher.CheckAccess.
		/// </summary>
		public FdtStatusBarViewModel(DtmInfo dtmInfo, ResourceManager resource, Dispatcher dispatcher, EditContextManager editContextManager)
		{
			_DtmInfo = dtmInfo;
			_Dispatcher = dispatcher;
			_EditContextManager = editContextManager;
			_Resources = resource;

			UpdateStatusBarInfo();
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Public so it can be called again to refresh the status bar. Because the handler is
		/// removed before it is added, repeated calls keep a single subscription.
		/// </summary>
		public void UpdateStatusBarInfo()
		{
			// User is set only when the whole chain down to FDTUserInformation is present;
			// otherwise it keeps its previous value, which is null on first construction.
			if ((_DtmInfo != null) && (_DtmInfo.UserInfo != null) && (_DtmInfo.UserInfo.FDTUserInformation != null))
				User = _DtmInfo.UserInfo.FDTUserInformation.UserLevel.ToString();

			// States with no live connection show Standby and Dataset. The connecting and
			// disconnecting states change only the communication status and leave the data source
			// display as it was.
			switch (_DtmInfo.StateMachine)
			{
				case DTMState.DTMNotInitialized:
				case DTMState.DTMInitialized:
				case DTMState.DTMUnderTermination:
				case DTMState.DTMDisposed:
				case DTMState.DTMTerminationFailed:
				case DTMState.DTMDeviceTypeMismatch:
				case DTMState.DTMDeviceTypeUnknown:
					UpdateCommunicationStatus(CommunicationStatusConst.Standby);
					UpdateDataSourceState("Dataset");
					break;
				case DTMState.DTMDeviceConnectionEstablishment:
					UpdateCommunicationStatus(CommunicationStatusConst.Connecting);
					break;
				case DTMState.DTMConnected:
					UpdateCommunicationStatus(CommunicationStatusConst.Connected);
					UpdateDataSourceState("Device");
					break;
				case DTMState.DTMDeviceDisconnecting:
					UpdateCommunicationStatus(CommunicationStatusConst.Disconnecting);
					break;
				default:
					UpdateCommunicationStatus(CommunicationStatusConst.Standby);
					UpdateDataSourceState("Dataset");
					break;
			}
			UpdateDtmDatasetState(_DtmInfo.DtmDataState);
			// -1 falls to the default branch, which shows the passive diagnosis icon with the
			// Res_NotSupported tooltip.
			UpdateDeviceStatus(-1);

			if(_EditContextManager != null)
			{
				// Removing first keeps the handler from being attached twice when this method runs
				// more than once.
				_EditContextManager.ActiveEditContextChanged -= ActiveEditContextChanged;
				_EditContextManager.ActiveEditContextChanged += ActiveEditContextChanged;
			}
		}

		/// <summary>
		/// Moves the Changed subscription from the old context to the new one, so only the active
		/// context drives the changes icon.
		/// </summary>
		private void ActiveEditContextChanged(EditContext oldContext, EditContext newContext)
		{
			if (oldContext != null)
			{
				oldContext.Changed -= OnEditContextChanged;
			}
			if(newContext != null)
			{
				newContext.Changed += OnEditContextChanged;
			}

			_ActiveEditContext = newContext;
		}

		private void OnEditContextChanged()
		{
			// Null when no context is active yet or after Dispose; nothing is shown in either
			// case.
			if (_ActiveEditContext == null) return;

			if (_Dispatcher.CheckAccess())
			{
				// The icon is shown while the context reports unsaved changes; assigning null
				// hides it.
				ChangesInDevice = _ActiveEditContext.HasChanges
					? new BitmapImage(new Uri("pack://application:,,,/CALVELIX.Ui;component/Resources/value is changed by user.ico"))
						: null;
			}
			else
			{
				// The queued call re-reads _ActiveEditContext when it runs, so it reflects the
				// context and its HasChanges at that time, not at the time of the event.
				_Dispatcher.BeginInvoke(new InvokeDelegate(delegate
				{
					OnEditContextChanged();
				}));
			}
		}

		public void UpdateCommunicationStatus(string status)
		{
			// Null or empty status is ignored, and the current display is kept.
			if (string.IsNullOrEmpty(status)) return;

			if (_Dispatcher.CheckAccess())
			{
                if (status != CommunicationStatusConst.Connected)
                {
                    // Any status other than Connected hides the progress indicator first. The
                    // setter accepts the value only while the old status is still Connected, so
                    // this runs before the status changes.
                    CommunicationInProgress = Visibility.Collapsed;
                }
				// NotConnected is displayed as Disconnected. The icon is still chosen from the
				// original key: "NotConnected" sets CommunicationStatus to "Disconnected", gets
				// Disconnected.ico, and the Disconnected check below then replaces the text with
				// Res_Disconnected.
				CommunicationStatus = status == CommunicationStatusConst.NotConnected ? CommunicationStatusConst.Disconnected : status;
                // Computed from the raw key before the checks below replace CommunicationStatus
                // with localized text.
                CommStatusIcon = GetCommStatusIcon(status);

				// Each check compares the current CommunicationStatus, which an earlier branch may
				// already have replaced with localized text. Example: "Connected" gets
				// Connected.ico and the Res_Connected text. A key that matches no constant is
				// displayed as passed.
				if (CommunicationStatus.Equals(CommunicationStatusConst.Connected,StringComparison.Ordinal))
				{
					status = CommunicationStatus = _Resources.GetString("Res_Connected");
				}
				if (CommunicationStatus.Equals(CommunicationStatusConst.Disconnected, StringComparison.Ordinal))
				{
					status = CommunicationStatus = _Resources.GetString("Res_Disconnected");
				}
				if (CommunicationStatus.Equals(CommunicationStatusConst.Aborted, StringComparison.Ordinal))
				{
					status = CommunicationStatus = _Resources.GetString("Res_Aborted");
				}
				if (CommunicationStatus.Equals(CommunicationStatusConst.Disturbed, StringComparison.Ordinal))
				{
					status = CommunicationStatus = _Resources.GetString("Res_Disturbed");
				}
				if (CommunicationStatus.Equals(CommunicationStatusConst.InvalidDevice, StringComparison.Ordinal))
				{
					status = CommunicationStatus = _Resources.GetString("Res_InvalidDevice");
				}
				if (CommunicationStatus.Equals(CommunicationStatusConst.NotConnected, StringComparison.Ordinal))
				{
					status = CommunicationStatus = _Resources.GetString("Res_NotConnected");
				}
				if (CommunicationStatus.Equals(CommunicationStatusConst.Standby, StringComparison.Ordinal))
				{
					status = CommunicationStatus = _Resources.GetString("Res_Standby");
				}
				if (CommunicationStatus.Equals(CommunicationStatusConst.Connecting, StringComparison.Ordinal))
				{
					status = CommunicationStatus = _Resources.GetString("Res_Connecting");
				}
				if (CommunicationStatus.Equals(CommunicationStatusConst.Disconnecting, StringComparison.Ordinal))
				{
					status = CommunicationStatus = _Resources.GetString("Res_Disconnecting");
				}
				if (CommunicationStatus.Equals(CommunicationStatusConst.Checking, StringComparison.Ordinal))
				{
					status = CommunicationStatus = _Resources.GetString("Res_Checking");
				}
			}
			else
			{
				_Dispatcher.BeginInvoke(new InvokeDelegate(delegate
				{
					UpdateCommunicationStatus(status);
				}));
			}
		}

		/// <summary>
		/// No null check on state. The warning icon shows whenever state differs from
		/// DtmDataState.AllDataLoaded, and a null or unknown state also gets the Res_InitialData
		/// tooltip.
		/// </summary>
		public void UpdateDtmDatasetState(string state)
		{
			if (_Dispatcher.CheckAccess())
			{
				InstanceDataSetState = state != DtmDataState.AllDataLoaded
					? new BitmapImage(new Uri("pack://application:,,,/CALVELIX.Ui;component/Resources/DataSetUnequalDevice.ico"))
					    : null;
				DtmDataSetTooltip = GetDtmDatasetString(state);
			}
			else
			{
				_Dispatcher.BeginInvoke(new InvokeDelegate(delegate
				{
					UpdateDtmDatasetState(state);
				}));
			}
		}

		/// <summary>
		/// Unknown keys leave DataSourceStatus as the raw key and keep the previous icon.
		/// </summary>
		public void UpdateDataSourceState(string datasourceState)
		{
			if (string.IsNullOrEmpty(datasourceState)) return;

			if (_Dispatcher.CheckAccess())
			{
				// Set to the raw key first; each recognised key below overwrites it with localized
				// text.
				DataSourceStatus = datasourceState;
				if (datasourceState.Equals("Dataset",StringComparison.Ordinal))
				{
					DatasourceState = new BitmapImage(new Uri("pack://application:,,,/CALVELIX.Ui;component/Resources/database.ico"));
					DataSourceStatus = _Resources.GetString("Res_DataSet");
				}
				else if (datasourceState.Equals("Datasetlocked", StringComparison.Ordinal))
				{
					DatasourceState = new BitmapImage(new Uri("pack://application:,,,/CALVELIX.Ui;component/Resources/Locked.ico"));
					// The lock icon is shared. Only the text tells a locked connected device from
					// a locked offline dataset.
					DataSourceStatus = _DtmInfo.StateMachine == DTMState.DTMConnected
						                   ? _Resources.GetString("Res_Devicesetlocked")
						                   : _Resources.GetString("Res_Datasetlocked");
				}
				else if (datasourceState.Equals("Device", StringComparison.Ordinal))
				{
					DatasourceState = new BitmapImage(new Uri("pack://application:,,,/CALVELIX.Ui;component/Resources/device.ico"));
					DataSourceStatus = _Resources.GetString("Res_Device");
				}
				else if (datasourceState.Equals("Datasetunlocked", StringComparison.Ordinal))
				{
					// Unlocking goes back to the device or the dataset look, depending on whether
					// the DTM is connected at the moment of this call.
					DatasourceState = _DtmInfo.StateMachine == DTMState.DTMConnected ? new BitmapImage(new Uri("pack://application:,,,/CALVELIX.Ui;component/Resources/device.ico")) : new BitmapImage(new Uri("pack://application:,,,/CALVELIX.Ui;component/Resources/database.ico"));
					DataSourceStatus = _DtmInfo.StateMachine == DTMState.DTMConnected ? _Resources.GetString("Res_Device") : _Resources.GetString("Res_DataSet");
				}
			}
			else
			{
				_Dispatcher.BeginInvoke(new InvokeDelegate(delegate
				{
					UpdateDataSourceState(datasourceState);
				}));
			}
		}

		/// <summary>
		/// Health codes 1 to 5 run from Failure to Good. 0 and any other value share the passive
		/// diagnosis icon and differ only in tooltip, Res_Intermediate versus Res_NotSupported.
		/// </summary>
		public void UpdateDeviceStatus(int status)
		{
			if (_Dispatcher.CheckAccess())
			{
				switch (status)
				{
					case 0:
						DeviceHealth = new BitmapImage(
							new Uri("pack://application:,,,/CALVELIX.Ui;component/Resources/device diagnosis passiv.ico"));
						DeviceHealthTooltip = _Resources.GetString("Res_Intermediate");
						break;
					case 1:
						DeviceHealth = new BitmapImage(
							new Uri("pack://application:,,,/CALVELIX.Ui;component/Resources/device failure.ico"));
						DeviceHealthTooltip = _Resources.GetString("Res_Failure");
						break;
					case 2:
						DeviceHealth = new BitmapImage(new Uri("pack://application:,,,/CALVELIX.Ui;component/Resources/device under test.ico"));
						DeviceHealthTooltip = _Resources.GetString("Res_FunctionCheck");
						break;
					case 3:
						DeviceHealth = new BitmapImage(new Uri("pack://application:,,,/CALVELIX.Ui;component/Resources/device off specification.ico"));
						DeviceHealthTooltip = _Resources.GetString("Res_OutofSpecification");
						break;
					case 4:
						DeviceHealth = new BitmapImage(new Uri("pack://application:,,,/CALVELIX.Ui;component/Resources/device maintenance required.ico"));
						DeviceHealthTooltip = _Resources.GetString("Res_MaintenanceRequired");
						break;
					case 5:
						DeviceHealth = new BitmapImage(new Uri("pack://application:,,,/CALVELIX.Ui;component/Resources/device ok.ico"));
						DeviceHealthTooltip = _Resources.GetString("Res_Good");
						break;
					default:
						DeviceHealth = new BitmapImage(
							new Uri("pack://application:,,,/CALVELIX.Ui;component/Resources/device diagnosis passiv.ico"));
						DeviceHealthTooltip = _Resources.GetString("Res_NotSupported");
						break;
				}

			}
			else
			{
				_Dispatcher.BeginInvoke(new InvokeDelegate(delegate
				{
					UpdateDeviceStatus(status);
				}));
			}
		}

		/// <summary>
		/// InvalidDevice and Aborted share the disturbed icon, and Checking and Connecting share
		/// the connecting icon. Disturbed has no case, so it falls to default and gets the Standby
		/// icon, like any unknown key.
		/// </summary>
		private ImageSource GetCommStatusIcon(string status)
		{
			switch (status)
			{
				case CommunicationStatusConst.Connected:
					return new BitmapImage(new Uri("pack://application:,,,/CALVELIX.Ui;component/Resources/Connected.ico"));
				case CommunicationStatusConst.NotConnected:
					return new BitmapImage(new Uri("pack://application:,,,/CALVELIX.Ui;component/Resources/Disconnected.ico"));
				case CommunicationStatusConst.InvalidDevice:
				case CommunicationStatusConst.Aborted:
					return new BitmapImage(new Uri("pack://application:,,,/CALVELIX.Ui;component/Resources/DisconnectedDisturbed.ico"));
				case CommunicationStatusConst.Checking:
				case CommunicationStatusConst.Connecting:
					return new BitmapImage(new Uri("pack://application:,,,/CALVELIX.Ui;component/Resources/Connecting.ico"));
				case CommunicationStatusConst.Disconnecting:
					return new BitmapImage(new Uri("pack://application:,,,/CALVELIX.Ui;component/Resources/Disconnecting.ico"));
				case CommunicationStatusConst.Standby:
					return new BitmapImage(new Uri("pack://application:,,,/CALVELIX.Ui;component/Resources/Standby.ico"));
				default:
					return new BitmapImage(new Uri("pack://application:,,,/CALVELIX.Ui;component/Resources/Standby.ico"));
			}
		}

		/// <summary>
		/// Keys are matched case-sensitively. "default", unknown keys and null all give
		/// Res_InitialData.
		/// </summary>
		private string GetDtmDatasetString(string state)
		{
			switch (state)
			{
				case "default":
					return _Resources.GetString("Res_InitialData");
				case "validModified":
					return _Resources.GetString("Res_ValidModified");
				case "invalidModified":
					return _Resources.GetString("Res_InvalidModified");
				case "allDataLoaded":
					return _Resources.GetString("Res_AllDataLoaded");
				case "zombie":
					return _Resources.GetString("Res_Zombie");
				default:
					return _Resources.GetString("Res_InitialData");
			}
		}

		/// <summary>
		/// Matching is case-sensitive, and "Administrator" is the only key starting with a capital.
		/// Any other key, null included, gives the Administrator label.
		/// </summary>
		private string GetUserLevel(string value)
		{
			switch (value)
			{
				case "planningEngineer":
					return _Resources.GetString("Res_PlanningEngineer");
				case "operator":
					return _Resources.GetString("Res_Operator");
				case "observer":
					return _Resources.GetString("Res_Observer");
				case "maintenance":
					return _Resources.GetString("Res_Maintenance");
				case "Administrator":
					return _Resources.GetString("Res_Administrator");
				default:
					return _Resources.GetString("Res_Administrator");
			}
		}
		#endregion

		/// <summary>
		/// Only the managed cleanup path exists; there is no finalizer calling Dispose(false).
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		private void Dispose(bool isDisposable)
		{
			if(isDisposable)
			{
				// Unsubscribing removes the manager's reference to this instance and stops further
				// context-switch callbacks.
				if(_EditContextManager != null)
				{
					_EditContextManager.ActiveEditContextChanged -= ActiveEditContextChanged;
					_EditContextManager = null;
				}
				if (_ActiveEditContext != null)
				{
					// Detaching here also makes any OnEditContextChanged call already queued on
					// the dispatcher return early, because _ActiveEditContext is then null.
					_ActiveEditContext.Changed -= OnEditContextChanged;
					_ActiveEditContext = null;
				}
				// Setting the properties to null, instead of only the fields, raises
				// PropertyChanged so bound views clear their icons.
				CommStatusIcon = null;
				ChangesInDevice = null;
				DirectMode = null;
				DeviceHealth = null;
				InstanceDataSetState = null;
				DatasourceState = null;
				_DtmInfo = null;
				// After this, the Update methods must not be called, since each one starts with
				// _Dispatcher.CheckAccess.
				_Dispatcher = null;
			}
		}
	}
}
