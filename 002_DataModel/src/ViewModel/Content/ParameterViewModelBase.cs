/*
 * Backs one device parameter shown in the UID renderer: a static factory picks a concrete subclass
 * from the parameter's UI template, and the base class keeps the parameter's display state, status
 * and edit workflow. Each instance registers the parameter's node path in the device context's
 * data item store, subscribes to its value updates on the renderer dispatcher, and hands server
 * values to the subclass through ValueUpdatedByServer. Edits follow PrepareModification (pre-edit
 * actions) then CompleteModification (convert, lock the device, write, post-edit actions, unlock),
 * or end with CancelModification or FailModification, all tracked in ModificationState. The status
 * code drives the change state, status text, colours and icon, and the enabled flag is recomputed
 * from display options, parent access and review, specialist class and handling. Asynchronous
 * completions are queued back onto the dispatcher, and Dispose defers teardown while a write is in
 * flight.
 */
#define TRACE

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Fdi.Ui.Common.Utilities;
using Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;
using Fdi.Ui.View;
using Fdi.Ui.ViewModel.Layout;
using uFDI.Infrastructure.Datatypes;
using uFDI.Infrastructure.DeviceAccess;
using uFDI.Infrastructure.Dtm.Ui;
using uFDI.Infrastructure.Frame;
using System.Windows.Media;

namespace Fdi.Ui.ViewModel.Content
{
	using ResourceKey = Fdi.Ui.View.ResourceKey;
	using StatusCode = uFDI.Infrastructure.DeviceAccess.StatusCode;

	/// <summary>
	/// Subclasses implement ValueUpdatedByServer and may override OnDisplayOptionsChanged and
	/// OnFocusChanged. All other state is owned here and changed through setters that raise the
	/// property notifications the bound controls depend on.
	/// </summary>
	internal abstract class ParameterViewModelBase : ViewModelBase, IParameterViewModelBase
	{
		#region Private members

		/// <summary>
		/// Node specifier with an empty path, with its online flag taken from the renderer context
		/// at construction. It is the target of the device lock taken and released around a write,
		/// so the lock covers the device as a whole, not this node.
		/// </summary>
		private readonly NodeSpecifier _deviceNodeSpecifier;
		private readonly IUidRendererState _rendererState;
		private readonly DeviceContext _deviceContext;
		private readonly IEditContext _editContext;
		
		private readonly string _nodePath;
		private readonly UiTemplateType _uiTemplateType;
		private readonly LayoutViewModelBase _parentLayoutViewModel;
		private readonly UidLayoutContext _layoutContext;

		/// <summary>
		/// Replaced by every layout update that passes ValidateLayoutUpdate; the node path,
		/// template type and data type it carries stay the same for the whole life of the instance.
		/// </summary>
		private ParameterT _uidParameter;

		/// <summary>
		/// Handle returned by AddDataItem. It stays null for a doomed parameter, is cleared when
		/// the store has no item for the path, and is cleared after removal; UninitializeViewModel
		/// checks HasValue to decide whether the store needs a RemoveDataItem call.
		/// </summary>
		private uint? _clientHandle;
		private DataItem _dataItem;
		private readonly DataType _fdiDataType;

		/// <summary>
		/// Set only once the dispatcher-queued subscription in DataItemAdded has actually run, so
		/// UninitializeViewModel never unsubscribes a handler that was never attached.
		/// </summary>
		private bool _dataUpdateHandlerRegistered;

		/// <summary>
		/// Once set, this class never clears it: the parameter stays read-only with a Bad status,
		/// rejects every later layout update and refuses CompleteModification.
		/// </summary>
		private bool _doomed;

		/// <summary>
		/// Edit workflow state: None, PreparingModification, ModificationPending,
		/// CompletingModification or ModificationFailed. It is only changed through the
		/// ModificationState setter so that change notifications are raised.
		/// </summary>
		private ModificationState _modificationState;
		private ModificationFailure _modificationFailure;
		private ChangeState _changeState;
		private StatusCode _statusCode;
		private string _statusInfo = string.Empty;
		private bool _isVisible;
		private int _templateSize;
		private HandlingT _handling;
		private object _changeStateImage;
		DisplayOptions _displayOptions;
		private bool _isFocused;

		private bool _disposed;

		/// <summary>
		/// True from a successful EndInitLock until UnlockDeviceIfLocked, so the device lock is
		/// only exited when this instance actually holds it.
		/// </summary>
		private bool _deviceIsLocked;

		/// <summary>
		/// Latest status and value pushed by the server. They are stored even while an edit is in
		/// progress, so UndoChanges can show the newest server data afterwards.
		/// </summary>
		private StatusCode _serverStatuCode;
		private DataValue _serverValue;
		/// <summary>
		/// When true, this view serves an input dialogue for a read-only parameter. Pre-edit
		/// actions are skipped and the renderer UI enabled flag is neither saved nor changed for
		/// it.
		/// </summary>
		private readonly bool _isParameterInputRequest;

		/// <summary>
		/// Renderer IsUiEnabled value captured before the UI is disabled for an edit, and written
		/// back when the edit ends.
		/// </summary>
		private bool _wasUiEnabled;

		private bool _isEnabled;

		#endregion

		#region Constructor,Destructor and Validator
		/// <summary>
		/// Initializes the parameter view model.
		/// </summary>
		/// <param name="uidParameter">The parameter Model</param>
		/// <param name="deviceContext">Device context</param>
		/// <param name="parentLayoutViewModel">Parent Layout view model</param>
		/// <param name="rendererState">The Ui Renderer State</param>
		/// <param name="isParameterInputRequest">true if the view has been requested by the behaviour object of a read-only parameter.</param>
		protected ParameterViewModelBase(ParameterT uidParameter, DeviceContext deviceContext, LayoutViewModelBase parentLayoutViewModel, IUidRendererState rendererState, bool isParameterInputRequest)
			: base(rendererState)
		{
			// An empty node path makes the lock below apply to the whole device rather than to
			// this parameter's node.
			_deviceNodeSpecifier = new NodeSpecifier(string.Empty, rendererState.Context == Context.Online);
			_deviceContext = deviceContext;
			_parentLayoutViewModel = parentLayoutViewModel;
		    _editContext = deviceContext.EditContext;
			_rendererState = rendererState;
			_uidParameter = uidParameter;
		    _isParameterInputRequest = isParameterInputRequest;

			// Removed again in UninitializeViewModel, so an instance that is never disposed stays
			// referenced by the renderer state.
			_rendererState.PropertyChanged += OnRenderStatePropertyChanged;

			if(parentLayoutViewModel != null)
			{
				// This handler reacts to "Access"; the second handler added below reacts to
				// "AggregatedReview". Registering the change state is undone by
				// UnregisterChangeState during teardown.
				parentLayoutViewModel.PropertyChanged += OnParentPropertyChanged;
				parentLayoutViewModel.RegisterChangeState(this);
				parentLayoutViewModel.PropertyChanged += OnParentLayoutPropertyChanged;
				_layoutContext = parentLayoutViewModel.LayoutContext;
			}
			else
			{
				// Without a parent there is no shared layout context, so a standalone one is built
				// for this parameter.
				_layoutContext = new UidLayoutContext(0, true, false, false, true);
			}

			_doomed = false;
			_modificationFailure = ModificationFailure.None;
			_modificationState = ModificationState.None;
			_changeState = ChangeState.NotModified;
			// Size, template type and data type are parsed once here. Layout updates must keep the
			// template type and data type, because the concrete subclass was chosen from them.
			_templateSize = ParameterTypeParser.GetTempalateSize(uidParameter);
			_uiTemplateType = ParameterTypeParser.GetUiTemplateType(uidParameter.UITemplate);
			_fdiDataType = ParameterTypeParser.GetFdiDataType(uidParameter);

			// A zero data type or a template with no item cannot be rendered, so the parameter is
			// doomed before anything is registered in the data item store.
			if(_fdiDataType == 0 || uidParameter.UITemplate == null || uidParameter.UITemplate.Item == null)
			{
				Trace(TraceEventTypes.Error, "parameter with unexpected uitemplate:" + uidParameter.UITemplate);
				SetDoomed();
			}

			_nodePath = uidParameter.NodePath;
			// The argument is a ParameterT, so this binds to the private Update(ParameterT)
			// overload, which skips validation and applies visibility, size and handling directly.
			Update(uidParameter);
			Label = uidParameter.Label;
			Help = uidParameter.Help;
			// The handling field is reset to read-only without notification or recomputing
			// IsEnabled; the parameter's real handling is applied in DataItemAdded once the store
			// reports the item.
			_handling = HandlingT.ro;
			_dataItem = null;
			_dataUpdateHandlerRegistered = false;

			// A doomed parameter never registers a data item, so _clientHandle stays null and
			// teardown has nothing to remove.
			if(!_doomed)
			{
				_clientHandle = deviceContext.DataItemStore.AddDataItem(uidParameter.NodePath, DataItemAdded);
				// Shown until the first server value arrives; through ChangeStateFromStatusCode it
				// maps to ChangeState.Warning.
				StatusCode = StatusCode.Uncertain_InitialValue;
			}

			_deviceIsLocked = false;

			_serverValue = null; 
		}

		/// <summary>
		/// Data Item Added in the Store
		/// </summary>
		/// <param name="statusCode"></param>
		private void DataItemAdded(StatusCode statusCode)
		{
			// The store may report completion after the view model was disposed; nothing is
			// touched in that case.
			if (_disposed)
			{
				return;
			}
			// Only a non-good result replaces the status. A good result leaves
			// Uncertain_InitialValue in place until data arrives through OnDataUpdated.
			if (!statusCode.IsGood())
			{
				_serverStatuCode = statusCode;
				this.StatusCode = _serverStatuCode;
			}
			// The item is looked up by node path; a missing item means there is nothing to
			// subscribe to and nothing to remove later.
			_dataItem = _deviceContext.DataItemStore[_uidParameter.NodePath];
			if(_dataItem == null)
			{
				_clientHandle = null;
			}
			else
			{
				// Only now does the control get the parameter's declared handling, so it can
				// become editable once the data item exists.
				Handling = _uidParameter.Handling;
				// The DataUpdated subscription is made on the renderer's dispatcher thread rather
				// than inside the store callback.
				_rendererState.Dispatcher.BeginInvoke(
					new Action(() =>
						{
							// Re-checked because teardown may have cleared _dataItem between
							// queuing this action and its execution.
							if(_dataItem == null)
							{
							    return;
							}
						    _dataItem.DataUpdated += OnDataUpdated;
						    _dataUpdateHandlerRegistered = true;
						}));
			}
		}

		/// <summary>
		/// Create a new ViemModel that represents the given Parameter's UiTemplate. If the UiTemplate is not supported a empty
		/// string is shown. 
		/// </summary>
		/// <param name="rendererState">An instance of IUidRendererState, which holds the valid UID renderer state.</param>
		/// <param name="deviceContext">Device context</param>
		/// <param name="uidParameter">
		/// Ui Template</param>
		/// <param name="parentLayoutViewModel">The parent's ViewModel (Must be a LayoutViewModelBase)</param>
		/// <param name="isParameterInputRequest">true if the view has been requested by the behaviour object of a read-only parameter.</param>
		/// <returns>The created ParameterViewModelBase instance. If the uiTemplate type is unknown null will be returned.</returns>
		internal static ParameterViewModelBase CreateParameterViewModel(IUidRendererState rendererState, DeviceContext deviceContext, ParameterT uidParameter, LayoutViewModelBase parentLayoutViewModel, bool isParameterInputRequest = false)
		{
			// The template type alone decides the concrete view model; every branch forwards the
			// same constructor arguments.
			var tmpl = ParameterTypeParser.GetUiTemplateType(uidParameter.UITemplate);
			switch(tmpl)
			{
				case UiTemplateType.Enumeration:
					return new EnumerationViewModel(uidParameter, deviceContext, parentLayoutViewModel, rendererState, isParameterInputRequest);

				case UiTemplateType.BitEnumeration:
					return new BitEnumerationViewModel(uidParameter, deviceContext, parentLayoutViewModel, rendererState, isParameterInputRequest);

				case UiTemplateType.Date:
				case UiTemplateType.DateTime:
				case UiTemplateType.Time:
					return new DateTimeParameterViewModel(uidParameter, deviceContext, parentLayoutViewModel, rendererState, isParameterInputRequest);

				case UiTemplateType.Duration:
					return new UidTimeSpanViewModel(uidParameter, deviceContext, parentLayoutViewModel, rendererState, isParameterInputRequest);

				// Size decides between the two time representations: a template size of 4 or less
				// yields a UidTimeSpanViewModel, a size of 8 yields a DateTimeParameterViewModel.
				case UiTemplateType.TimeValue:
					return ParameterTypeParser.GetTempalateSize(uidParameter) <= 4
							? new UidTimeSpanViewModel(uidParameter, deviceContext, parentLayoutViewModel, rendererState, isParameterInputRequest)
							: (ParameterViewModelBase)new DateTimeParameterViewModel(uidParameter, deviceContext, parentLayoutViewModel, rendererState, isParameterInputRequest);

				case UiTemplateType.Boolean:
					return new BooleanParameterViewModel(uidParameter, deviceContext, parentLayoutViewModel, rendererState, isParameterInputRequest);

				case UiTemplateType.Password:
				case UiTemplateType.Ascii:
				case UiTemplateType.PackedAscii:
				case UiTemplateType.HexDecimal:
				case UiTemplateType.BitString:
				case UiTemplateType.Euc:
				case UiTemplateType.Visible:
					return new StringParameterViewModel(uidParameter, deviceContext, parentLayoutViewModel, rendererState, isParameterInputRequest);

				case UiTemplateType.Octets:
					return new OctetParameterViewModel(uidParameter, deviceContext, parentLayoutViewModel, rendererState, isParameterInputRequest);

				case UiTemplateType.SignedInteger:
				case UiTemplateType.UnSignedInteger:
				case UiTemplateType.FloatingPoint:
				case UiTemplateType.Double:
					return new NumericParameterViewModel(uidParameter, deviceContext, parentLayoutViewModel, rendererState, isParameterInputRequest);
				// Unknown template types are traced to the renderer trace, when it has one, and to
				// System.Diagnostics.Trace. The caller gets null and must handle it.
				default:
					var traceMsg = "Unknown UiTemplateType: " + tmpl;
					if(rendererState.Trace != null)
					{
						rendererState.Trace.TraceEvent(TraceEventTypes.Error, string.Empty, traceMsg);
					}
					System.Diagnostics.Trace.WriteLine(traceMsg);
					return null;
			}
		}

		#endregion

		#region Implementation of IDisposable

		/// <summary>
		///   See base class documentation.
		/// </summary>
		/// <param name="disposing">
		///   true to release both managed and unmanaged resources; false to release only unmanaged resources.
		/// </param>
		protected override void Dispose(bool disposing)
		{
			// Repeated Dispose calls return here, so teardown runs at most once through this path.
			if(_disposed)
			{
				return;
			}
			try
			{
				// On the finalizer path no managed objects are touched; the finally block still
				// marks the instance disposed and calls the base class.
				if(!disposing)
				{
					return;
				}

				// if the modification state is completing modification We want to defer any Uninitialization until 
				// the modification has completed. This is because CompleteModification is issuing an asyncrhonous write operation.
				// If we would Uninitialize here the method in EndWrite would crash with unexpected unhandled exception in code
				// due to the destroyed ParameterViewModel.
				// At the end of the write procesdure we will initiate the unintialization.
				if(ModificationState != ModificationState.CompletingModification)
				{
					UninitializeViewModel();
				}
			}
			finally
			{
				// Set even when teardown is deferred; UninitiaizeIfRequested relies on this flag
				// to perform the postponed teardown.
				_disposed = true;
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Detaches from the renderer state and parent layout first, then unsubscribes from the
		/// data item and removes it from the store. This order means no event reaches the view
		/// model while it is being torn down.
		/// </summary>
		private void UninitializeViewModel()
		{
			_rendererState.PropertyChanged -= OnRenderStatePropertyChanged;
			if (_parentLayoutViewModel != null)
			{
				_parentLayoutViewModel.UnregisterChangeState(this);
				_parentLayoutViewModel.PropertyChanged -= OnParentLayoutPropertyChanged;
			}
			// Without a handle the store holds nothing for this instance, so there is nothing to
			// unsubscribe or remove.
			if(!_clientHandle.HasValue)
			{
				return;
			}
			if(_dataUpdateHandlerRegistered)
			{
				DataItem.DataUpdated -= OnDataUpdated;
				_dataUpdateHandlerRegistered = false;
			}

			// Keeps the device context alive until the asynchronous removal completes; the
			// callback below releases this reference whatever the result status is.
			_deviceContext.AddReference();

			_deviceContext.DataItemStore.RemoveDataItem(_clientHandle.Value, statusCode =>
				{
					_deviceContext.ReleaseReference();
					if(!statusCode.IsGood())
					{
						// A failed removal is only traced; the local handle and data item are
						// still cleared below.
						Trace(TraceEventTypes.Error, "Failed to remove data item for parameter {0}. Reason: {1}", _uidParameter.NodePath, statusCode);
					}
				});
			// Cleared right away rather than in the callback, so a queued subscription in
			// DataItemAdded sees null and does nothing.
			_dataItem = null;
			_clientHandle = null;
		}

		/// <summary>
		/// Called at the end of every modification path, so a Dispose that arrived during
		/// CompletingModification is carried out once the write has finished.
		/// </summary>
		private void UninitiaizeIfRequested()
		{
			if(_disposed)
			{
				UninitializeViewModel();
			}
		}
		#endregion

		/// <summary>
		/// When review mode turns on while an edit is pending, the edit is discarded by showing the
		/// last server value again and the state returns to None. IsEnabled is recomputed on every
		/// review change, so review mode disables the control.
		/// </summary>
		private void OnParentLayoutPropertyChanged(object sender, PropertyChangedEventArgs eventArgs)
		{
			if(eventArgs.PropertyName == "AggregatedReview")
			{
				if(_parentLayoutViewModel.AggregatedReview && ModificationState == ModificationState.ModificationPending)
				{
					UndoChanges();
					ModificationFailure = ModificationFailure.None;
					ModificationState = ModificationState.None;
				}
				UpdateIsEnabled();
			}
		}

		/// <summary>
		/// Method to be called if user properties are changed
		/// </summary>
		/// <param name="sender">ignored</param>
		/// <param name="args">ignored</param>
		private void OnRenderStatePropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			// Only the specialist flag matters here; it decides whether parameters of class
			// SPECIALIST may be edited.
			if(args.PropertyName == "Specialist")
			{
				UpdateIsEnabled();
			}
		}

		/// <summary>
		/// Update view model if new layout version has been submitted by the Service.
		/// </summary>
		/// <param name="updatedLayout">Updated Layout</param>
		internal override void Update(object updatedLayout)
		{
			// Invalid updates are rejected and may doom the instance; valid ones refresh this
			// class's state first, then the base class's state.
			ParameterT newParameter;
			if(ValidateLayoutUpdate(updatedLayout, out newParameter))
			{
				Update(newParameter);
				base.Update(newParameter);
			}
		}

		/// <summary>
		/// Accepts a layout update only when it is a ParameterT with a template item and keeps the
		/// node path, template type and data type. Every rejection except the already-doomed case
		/// traces an error and dooms the instance.
		/// </summary>
		protected bool ValidateLayoutUpdate(object updatedLayout, out ParameterT parameter)
		{
			// A doomed instance ignores all further layout updates, without tracing.
			if(_doomed)
			{
				parameter = null;
				return false;
			}
			parameter = updatedLayout as ParameterT;
			if(parameter == null)
			{
				Trace(TraceEventTypes.Error, "Layout update for parameter {0} is of unexpected type {1}. ", _nodePath, updatedLayout.GetType());
				SetDoomed();
				return false;
			}
			if(parameter.UITemplate == null || parameter.UITemplate.Item == null)
			{
				Trace(TraceEventTypes.Error, "Layout update for parameter with empty uiTemplate.");
				SetDoomed();
				return false;
			}
			// With no current parameter there is nothing to compare against, so any parameter with
			// a template item is accepted.
			if(_uidParameter == null)
			{
				return true;
			}
			// Labels, help, visibility and handling may change through an update, but the identity
			// and type checks below must match, since the subclass and data item were chosen from
			// them.
			if(parameter.NodePath != _nodePath)
			{
				Trace(TraceEventTypes.Error, "Layout update for parameter with unexpected node path. Expected: {0}, received: {1}", _nodePath, parameter.NodePath);
				SetDoomed();
				return false;
			}
			var parameterType = ParameterTypeParser.GetUiTemplateType(parameter.UITemplate);
			if(_uiTemplateType != parameterType)
			{
				Trace(TraceEventTypes.Error, "Layout update for parameter with unexpected uiTemplate. Expected:{0}, Actual:{1}", _uiTemplateType, parameterType);
				SetDoomed();
				return false;
			}
			var fdiDataType = ParameterTypeParser.GetFdiDataType(parameter);
			if(FdiDataType != fdiDataType)
			{
				Trace(TraceEventTypes.Error, "Layout update for {0} with unexpected data template.");
				SetDoomed();
				return false;
			}
			return true;
		}

		/// <summary>
		/// Makes the parameter permanently read-only: the Handling setter recomputes IsEnabled, and
		/// the Bad status maps to ChangeState.Error with its red marker.
		/// </summary>
		protected void SetDoomed()
		{
			_doomed = true;
			Handling = HandlingT.ro;
			StatusCode = StatusCode.Bad;
		}

		/// <summary>
		/// Set the Ui information for the view model. Parameter Data for the model is updated from parameter
		/// </summary>
		/// <param name="parameter">the new ui information for this model</param>
		private void Update(ParameterT parameter)
		{
			// Stores the new parameter and raises notifications for every property computed from
			// it, because those getters read UidParameter directly and have no setters of their
			// own.
			_uidParameter = parameter;
			_templateSize = ParameterTypeParser.GetTempalateSize(parameter);
			// Visible unless visibility is explicitly specified as false; for example,
			// VisibilitySpecified false with Visibility false still gives true.
			_isVisible = !parameter.VisibilitySpecified || parameter.Visibility;
			// Goes through the setter, so IsEnabled is recomputed from the new handling.
			Handling = parameter.Handling;
			OnPropertyChanged("Unit");
			OnPropertyChanged("ParameterLabel");
			OnPropertyChanged("IsLabelVisible");
			OnPropertyChanged("LabelVisibility");
			OnPropertyChanged("IsValueVisible");
			OnPropertyChanged("ValueVisibility");
			OnPropertyChanged("IsUnitVisible");
			OnPropertyChanged("UnitVisibility");
			OnPropertyChanged("TemplateSize");
			OnPropertyChanged("Class");
			OnPropertyChanged("IsVisible");
			OnPropertyChanged("Visibility");
		}

		#region Public Properties

		/// <summary>
		/// Gets the Data Item of the view model
		/// </summary>
		internal DataItem DataItem
		{
			get { return _dataItem; }
		}

		public UidLayoutContext LayoutContext
		{
			get { return _layoutContext; }
		}

		/// <summary>
		/// Gets the Layout ViewModel in which the ParameterViewModel is currently present.
		/// </summary>
		public ILayoutViewModelBase ParentViewModel
		{
			get { return _parentLayoutViewModel; }
		}

		/// <summary>
		/// Gets the Model of the Parameter
		/// </summary>
		public ParameterT UidParameter
		{
			get
			{
				return _uidParameter;
			}
		}

		/// <summary>
		/// Gets the Ui template type by parsing parameter's UI Template.
		/// </summary>
		public UiTemplateType UiTemplateType
		{
			get { return _uiTemplateType; }
		}

		/// <summary>
		/// Provides label text of the model in the format "Name [Unit]". Unit is omitted if it is empty.
		/// </summary>
		public string ParameterLabel
		{
			get
			{
				// For example, Label "Pressure" with Unit "bar" gives "Pressure [bar]"; with an
				// empty or null Unit it gives "Pressure".
				return Label + (string.IsNullOrEmpty(Unit) ? string.Empty : " [" + Unit + "]");
			}
		}
		/// <summary>
		/// Provides the unit of the model. Unit is Empty if model is doomed.
		/// </summary>
		public string Unit
		{
			get
			{
				// A null unit is reported as an empty string, which ParameterLabel and
				// UnitVisibility treat as no unit.
				return _uidParameter.Unit ?? string.Empty;
			}
		}
		/// <summary>
		/// Gets the Handling of the parameter
		/// </summary>
		public HandlingT Handling
		{
			get
			{
				return _handling;
			}
			// Has no equality check: every assignment raises a notification and recomputes
			// IsEnabled.
			private set
			{
				_handling = value;
				OnPropertyChanged("Handling");
				UpdateIsEnabled();
			}
		}

		/// <summary>
		/// Indicates whether the control that represents this view model is enabled. <c>true</c> if it is enabled; otherwise,
		/// <c>false</c>.
		/// </summary>
		public bool IsEnabled
		{
			get
			{
				return _isEnabled;
			}
			// IsReadOnly and Background are both derived from IsEnabled, so their notifications
			// are raised together with it.
			private set
			{
				_isEnabled = value;
				OnPropertyChanged("IsEnabled");
				OnPropertyChanged("IsReadOnly");
				OnPropertyChanged("Background");
			}
		}

		public bool IsLabelVisible
		{
			get { return UidParameter.DisplayLabel; }
		}

		public Visibility LabelVisibility
		{
			get { return UidParameter.DisplayLabel ? Visibility.Visible : Visibility.Collapsed; }
		}

		public bool IsValueVisible
		{
			get { return UidParameter.DisplayValue; }
		}

		public Visibility ValueVisibility
		{
			get { return UidParameter.DisplayValue ? Visibility.Visible : Visibility.Collapsed; }
		}

		public bool IsUnitVisible
		{
			get { return UidParameter.DisplayUnit; }
		}

		public Visibility UnitVisibility
		{
			// Collapsed when the unit is empty, even if the parameter asks for the unit to be
			// displayed.
			get { return string.IsNullOrEmpty(Unit) || !UidParameter.DisplayUnit ? Visibility.Collapsed : Visibility.Visible; }
		}
		/// <summary>
		/// Indicates whether the model is visible.
		/// </summary>
		public bool IsVisible
		{
			get
			{
				return _isVisible;
			}
			set
			{
				_isVisible = value;
				OnPropertyChanged("IsVisible");
				OnPropertyChanged("Visibility");
			}
		}

		/// <summary>
		/// Visibility of the Parameter
		/// </summary>
		public Visibility Visibility
		{
			// Uses Hidden rather than Collapsed, so WPF keeps the control's layout space when the
			// parameter is invisible.
			get { return _isVisible ? Visibility.Visible : Visibility.Hidden; }
		}

		/// <summary>
		/// Gets the template size of the parameter
		/// </summary>
		public int TemplateSize
		{
			get { return _templateSize; }
		}

		/// <summary>
		/// Gets the class of the parameter model.
		/// </summary>
		/// <value>
		/// The class of the parameter model.
		/// </value>
		public ParameterClassT? Class
		{
			get
			{
				// Null when the parameter does not specify a class; UpdateIsEnabled then skips the
				// specialist check.
				return (UidParameter != null && UidParameter.ClassSpecified) ? (ParameterClassT?)UidParameter.Class : null;
			}
		}

		/// <summary>
		/// Indicates whether the control that contains this model has input focus.
		/// </summary>
		public bool IsFocused
		{
			get { return _isFocused; }
			set
			{
				// Repeated assignments of the same value are ignored. On a real change the
				// subclass hook runs before listeners are notified.
				if(_isFocused == value)
				{
					return;
				}
				_isFocused = value;
				OnFocusChanged();
				OnPropertyChanged("IsFocused");
			}
		}

		/// <summary>
		/// Gets the FDI data type of the data that are encapsulated by this parameter view model.
		/// </summary>
		/// <value>
		/// The FDI data type of the data that are encapsulated by this parameter view model.
		/// </value>
		public DataType FdiDataType { get { return _fdiDataType; } }

		public StatusCode StatusCode
		{
			get
			{
				// With HideValue set, the status always reads Good, so no status is shown for a
				// hidden value; the stored code is kept for when the flag is cleared.
				return EnumExtensions.HasFlag(this.DisplayOptions, DisplayOptions.HideValue) ? StatusCode.Good : _statusCode;
			}
			protected set
			{
				// An unchanged code returns early, so derived state and the icon are refreshed
				// only on a real change.
				if(_statusCode == value)
				{
					return;
				}
				_statusCode = value;
				// Change state and status text are derived from the stored code, not from the
				// masked getter value. ChangeStateFromStatusCode throws for codes it does not
				// list, and that exception leaves this setter.
				ChangeState = ChangeStateFromStatusCode(_statusCode);
				StatusInfo = StatusInfoFromStatusCode(_statusCode);
				OnPropertyChanged("StatusCode");
				OnPropertyChanged("ChangeStateToolTipText");
				OnPropertyChanged("ChangeStateToolTipTextColor");
				OnPropertyChanged("ChangeStateColor");
				UpdateChangeStateImageIfRequired();
			}
		}

		public ChangeState ChangeState
		{
			get
			{
				// Masked like StatusCode: HideValue reports NotModified regardless of the stored
				// change state.
				return EnumExtensions.HasFlag(this.DisplayOptions, DisplayOptions.HideValue) ? ChangeState.NotModified : _changeState;
			}
			private set
			{
				if(_changeState == value)
				{
					return;
				}
				_changeState = value;
				OnPropertyChanged("ChangeState");
			}
		}

		public string StatusInfo
		{
			get
			{
				// Empty when either HideValue or HideStatusInfo is set; the stored text is kept
				// and comes back once both flags are cleared.
				return (EnumExtensions.HasFlag(this.DisplayOptions, DisplayOptions.HideValue) || EnumExtensions.HasFlag(this.DisplayOptions, DisplayOptions.HideStatusInfo))
					? string.Empty
					: _statusInfo;
			}
			protected set
			{
				_statusInfo = value;
				OnPropertyChanged("StatusInfo");
			}
		}

		public string ChangeStateToolTipText
		{
			get
			{
				// Uses the handling declared by the parameter, not the _handling field, so a
				// write-only parameter is recognised even before DataItemAdded has applied its
				// handling.
				return GetChangeStateToolTipText(ChangeState, StatusCode, UidParameter.Handling, DisplayOptions, LocalizedResources, _rendererState);
			}
		}

		public Brush ChangeStateToolTipTextColor
		{
			get { return GetChangeStateToolTipTextColor(ChangeState, StatusCode, UidParameter.Handling, DisplayOptions); }
		}

		public Brush ChangeStateColor
		{
			// Reads the _displayOptions field directly, which holds the same value the
			// DisplayOptions getter returns.
			get { return GetChangeStateColor(ChangeState, StatusCode, UidParameter.Handling, _displayOptions); }
		}

		public object ChangeStateImage
		{
			get { return _changeStateImage; }
			set
			{
				// Must be set on the owner thread; VerifyAccess is checked before the value or
				// notification changes.
				OwnerThread.VerifyAccess();
				_changeStateImage = value;
				OnPropertyChanged("ChangeStateImage");
			}
		}

		/// <summary>
		/// Gets the background of the control.
		/// </summary>
		/// <value>
		/// The background of the control.
		/// </value>
		public Brush Background
		{
			// White while editable, the system control colour otherwise.
			get { return IsEnabled ? Brushes.White : SystemColors.ControlBrush; }
		}
		/// <summary>
		/// Indicates whether the user can change the value of the control.
		/// </summary>
		/// <value>
		///   <c>true</c> if the user cannot change the value of the control; otherwise, <c>false</c>.
		/// </value>
		/// <comment>
		/// Inverting this logic causes controls to not be readable during modification.
		/// </comment>
		public bool IsReadOnly
		{
			// Derived from IsEnabled, so it cannot be set on its own; the IsEnabled setter raises
			// its notification.
			get { return !IsEnabled; }
		}

		/// <summary>
		/// Gets how the view model is shown in this application.
		/// </summary>
		/// <value>
		/// How the view model is shown in this application.
		/// </value>
		public DisplayOptions DisplayOptions
		{
			get
			{
				return _displayOptions;
			}
			set
			{
				// Owner-thread only. An unchanged value returns early; otherwise the
				// OnDisplayOptionsChanged hook refreshes the dependent properties before
				// DisplayOptions itself is announced.
				OwnerThread.VerifyAccess();
				if(_displayOptions == value)
				{
					return;
				}
				_displayOptions = value;
				OnDisplayOptionsChanged();
				OnPropertyChanged("DisplayOptions");
			}
		}

		/// <summary>
		/// The cause of the failure if ModificationState.ModificationFailed is reached.
		/// ModificationFailure.None if ModificationState does not equal ModificationState.ModificationFailed.
		/// </summary>
		public ModificationFailure ModificationFailure
		{
			get
			{
				return _modificationFailure;
			}
			private set
			{
				// Only changed from within this class; ModificationFailed sets it before switching
				// the state.
				if(_modificationFailure == value)
				{
					return;
				}
				_modificationFailure = value;
				OnPropertyChanged("ModificationFailure");
			}
		}

		/// <summary>
		/// Gets the Modification state
		/// </summary>
		public ModificationState ModificationState
		{
			get
			{
				return _modificationState;
			}
			private set
			{
				// Private setter: outside code moves the state only through the public workflow
				// methods.
				if(_modificationState == value)
				{
					return;
				}
				_modificationState = value;
				OnPropertyChanged("ModificationState");
			}
		}

		/// <summary>
		/// Indicates wether the viewmodel is updateing its value from a server notification.
		/// </summary>
		public bool IsUpdatingServerValue
		{
			// True only while ProcessServerValue passes a server value to the subclass. Subclasses
			// can use it to tell server-driven changes from user edits, and PrepareModification
			// refuses to start while it is set.
			get;
			internal set;
		}

		protected bool IsDoomed
		{
			get { return _doomed; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// This event is raised before <see cref="PrepareModification"/> initiates the actual preparation.
		/// </summary>
		public event EventHandler PreparingModification;

		/// <summary>
		/// Gives the presentation layer the opportunity to prepare the modification of the parameter. This e.g. includes invocation
		/// of the PreEditActions of the parameter. The asynchronous nature of the preparation is regarded. The prepare modification
		/// process is concluded by the user by calling CompleteModification or UndoModification.
		/// 
		/// The renderer engine UI will be disabled as part of the process. It will be re-enabled, after the modification has not been
		/// concluded by UndoModification or CompleteModification respectively.
		/// </summary>
		/// <param name="continuation">
		/// The continuation to be called when preparing the modification has been completed, i.e. the PreEditAction has been processed.
		/// Additionally on success, the method raises the ModificationPending event. On failure, the method will raise the ModificationFailed
		/// event.
		/// </param>
		public void PrepareModification(Action<Exception> continuation = null)
		{
			// Must run on the owner thread. PreparingModification is raised before any state
			// check, so listeners see it even when the preparation is then refused.
			OwnerThread.VerifyAccess();
			if(PreparingModification != null)
			{
				PreparingModification(this, EventArgs.Empty);
			}
			if(continuation == null)
			{
				// A no-op continuation lets every later path call it without a null check.
				continuation = ex => { };
			}

            //We won't go for modification in normal sense if this is a dialogue opened by auto generated edit
            if (_isParameterInputRequest)
            {
                ModificationFailure = ModificationFailure.None;
                ModificationState = ModificationState.ModificationPending;
                continuation(null);
                return;
            }
            // Starting an edit while a server value is being applied would mix the two changes, so
            // the edit is refused and the server value is shown again.
            if (IsUpdatingServerValue)
			{
				UndoChanges();
				ModificationFailed(ModificationFailure.InvalidModification);
				continuation(new InvalidOperationException("PrepareModification must not be called while the server value is updated."));

				return;
			}

			// Allowed only from None or ModificationFailed. For example, a second call while
			// ModificationPending undoes the edit, sets ModificationFailed with
			// InvalidModification and passes an exception; because the state is then
			// ModificationFailed, a following call is accepted.
			if(_modificationState != ModificationState.None && _modificationState != ModificationState.ModificationFailed)
			{
				UndoChanges();
				ModificationFailed(ModificationFailure.InvalidModification);
				continuation(new InvalidOperationException("PrepareModification is only allowed in either ModificationState.None or ModificationState.ModificationFailed"));
				return;
			}

			// Captured so that every ending of the preparation puts the renderer UI back as it
			// was.
			_wasUiEnabled = _rendererState.IsUiEnabled;

			try
			{
				// Without pre-edit actions the edit is pending at once and the UI is never
				// disabled.
				if(_uidParameter.PreEditActionList == null || _uidParameter.PreEditActionList.Action == null || _uidParameter.PreEditActionList.Action.Length == 0)
				{
					ModificationFailure = ModificationFailure.None;
					ModificationState = ModificationState.ModificationPending;
					continuation(null);
					return; // OK, no PreEditActions, thus we are done.
				}

				ModificationFailure = ModificationFailure.None;
				// The state stays PreparingModification while the actions run; server updates
				// arriving now are stored but not displayed. The first action's label and help
				// describe the whole list.
				ModificationState = ModificationState.PreparingModification;
				_rendererState.ShowStatus(Fdi.Ui.StatusCode.PreparingModification, _uidParameter.Label);
				_rendererState.IsUiEnabled = false;
				_deviceContext.ExecuteAction(_uidParameter.PreEditActionList.Action[0].Label, _uidParameter.PreEditActionList.Action[0].Help, _uidParameter.PreEditActionList.Action, ActionType.ImplicitAction,
				                             succeeded => OnPreEditActionCompletion(succeeded, continuation));
			}
			catch(Exception ex)
			{
                // If starting the actions throws, the displayed value is reset, the UI is restored
                // and the state becomes ModificationFailed with PreEditActionFailed.
                UndoChanges();
                _rendererState.ShowMessageBox(MessageBoxKind.FailedToModifyParameter, _uidParameter.Label);
                Trace(TraceEventTypes.Error, string.Empty, "Preparing modification failed: Parameter " + _uidParameter.Label + ". Exception: " + ex.Message);
                _rendererState.IsUiEnabled = _wasUiEnabled;
                ModificationFailed(ModificationFailure.PreEditActionFailed);
				continuation(ex);
			}
		}

		/// <summary>
		/// The action callback may arrive on another thread, so all work is queued to the renderer
		/// dispatcher and null is returned at once as the execution info.
		/// </summary>
		private ActionExecutionInfo OnPreEditActionCompletion(bool succeeded, Action<Exception> continuation)
		{
			_rendererState.Dispatcher.BeginInvoke(
				new Action(
					() =>
						{
							// If review mode turned on while the actions ran, the edit is dropped:
							// the state returns to None, the server value is shown again, and the
							// continuation gets an OperationCanceledException.
							if(_parentLayoutViewModel != null && _parentLayoutViewModel.AggregatedReview)
							{
								ModificationState = ModificationState.None;
								UndoChanges();
								_rendererState.IsUiEnabled = _wasUiEnabled;
								continuation(new OperationCanceledException());
								return;
							}
							// On success the edit becomes pending and the status switches to
							// GoodEdited, which maps to ChangeState.Modified and a yellow marker.
							if(succeeded)
							{
								ModificationState = ModificationState.ModificationPending;
								_rendererState.ShowStatus(Fdi.Ui.StatusCode.None);
								_rendererState.IsUiEnabled = _wasUiEnabled;
								StatusCode = StatusCode.GoodEdited;
								continuation(null);
								return;
							}

							// On failure the user is told, the UI is restored, the state becomes
							// ModificationFailed with PreEditActionFailed, and the last server
							// value is shown again.
							Trace(TraceEventTypes.Error, string.Empty, "The invocation of a pre-edit action failed for parameter " + Label);
							_rendererState.ShowStatus(Fdi.Ui.StatusCode.PreparingModificationFailed, _uidParameter.Label);
							_rendererState.ShowMessageBox(MessageBoxKind.PreEditActionOfParameterFailed, _uidParameter.Label);
							_rendererState.IsUiEnabled = _wasUiEnabled;
							ModificationFailed(ModificationFailure.PreEditActionFailed);
							UndoChanges();
							continuation(new UiEngineException(UiEngineErrorCode.PreEditActionFailed));
						}));
			return null;
		}

		/// <summary>
		/// Complete the parameter modification process started by calling PrepareModification.
		/// The parameter state will be updated with the value given, and this value will also be transferred to the device.
		/// Updates will be requested from the device engine.
		/// 
		/// If the method is called while the parameter is in a state different then ModificationState.ModificationPending, continuation
		/// will be called with the corresponding exception and no modification is performed.
		/// 
		/// At the end of the method the current ModificationState is either ModificationState.None if the modification process "completed successfully"
		/// or ModificationState.ModificationFailed if an error occured.
		/// </summary>
		/// <param name="newValue">The new value of the parameter.</param>
		/// <param name="continuation">
		/// The continuation to be called when the modification has been completed, i.e. the PostEditAction have been invoked.
		/// </param>
		public void CompleteModification(object newValue, Action<Exception> continuation = null)
		{
			// Must run on the renderer dispatcher thread, because the whole completion chain is
			// marshalled back onto it.
			_rendererState.Dispatcher.VerifyAccess();

			if(continuation == null)
			{
				continuation = ex => { };
			}

			// A doomed instance reports an error without changing state or the displayed value.
			if(_doomed)
			{
				continuation(new InvalidOperationException("View model is doomed."));
				return;
			}

			// Completing is only valid after a successful preparation. Otherwise the edit is
			// undone and marked ModificationFailed with InvalidModification.
			if(_modificationState != ModificationState.ModificationPending)
			{
				UndoChanges();
				ModificationFailed(ModificationFailure.InvalidModification);
				continuation(new InvalidOperationException("CompleteModification is only allowed in ModificationState.ModificationPending"));
				return;
			}

			// Skipped for input-request views, whose dialogue keeps its own UI state.
			DisableUiIfNecessary();

			// While in this state, Dispose defers teardown, and server updates are still displayed
			// as they arrive.
			ModificationState = ModificationState.CompletingModification;
			_rendererState.ShowStatus(Fdi.Ui.StatusCode.CompletingModification, _uidParameter.Label);

			// Every ending of the chain releases this reference exactly once: failures through
			// CompletingModificationFailed, successes in InvokePostEditAction or
			// OnPostEditActionCompletion.
			_deviceContext.AddReference();
			DataValue newDataValue;
			// The UI value is converted to the parameter's FDI data type before the device is
			// locked, so a value that cannot be converted never reaches the device.
			if(!FdiDataValueConverter.CreateFdiDataValue(newValue, FdiDataType, out newDataValue))
			{
				Trace(TraceEventTypes.Error, string.Empty, "Failed to create FDI value for parameter " + _uidParameter.Label);
				_rendererState.ShowStatus(Fdi.Ui.StatusCode.CompletingModificationFailed, _uidParameter.Label);
				_rendererState.ShowMessageBox(MessageBoxKind.FailedToModifyParameter, _uidParameter.Label);
				CompletingModificationFailed(ModificationFailure.InvalidModification);
				continuation(new UiEngineException(UiEngineErrorCode.CompletingModificationFailed));
				return;
			}

			try
			{
				// Locks the whole device through the empty-path specifier; InitLockCompleted then
				// continues the chain with the converted value.
				_editContext.AccessControl.BeginInitLock(_deviceNodeSpecifier, null, ar => InitLockCompleted(ar, newDataValue, continuation), null);
			}
			catch(Exception ex)
			{
				Trace(TraceEventTypes.Error, string.Empty, "Completing modification failed: Parameter " + _uidParameter.Label + ". Exception: " + ex.Message);
				_rendererState.ShowStatus(Fdi.Ui.StatusCode.FailedToAcquireLock);
				_rendererState.ShowMessageBox(MessageBoxKind.FailedToAcquireLock);
				CompletingModificationFailed(ModificationFailure.FailedToAcquireLock);
				continuation(ex);
			}
		}

		/// <summary>
		/// Input-request views neither save nor change the renderer UI flag; other views save it
		/// and disable the UI for the edit.
		/// </summary>
		private void DisableUiIfNecessary()
		{
			if(!_isParameterInputRequest)
			{
				_wasUiEnabled = _rendererState.IsUiEnabled;
				_rendererState.IsUiEnabled = false;
			}
		}

		/// <summary>
		/// Counterpart of DisableUiIfNecessary, writing back the value it saved; it does nothing
		/// for input-request views.
		/// </summary>
		private void RestoreUiIfNecessary()
		{
			if(!_isParameterInputRequest)
			{
				_rendererState.IsUiEnabled = _wasUiEnabled;
			}
		}

		/// <summary>
		/// Ends the lock request on the dispatcher thread, then issues the write. Lock failures end
		/// the chain before _deviceIsLocked is set, so no exit-lock call follows.
		/// </summary>
		private void InitLockCompleted(IAsyncResult asyncResult, DataValue newDataValue, Action<Exception> continuation)
		{
			_rendererState.Dispatcher.BeginInvoke(
				new Action(
					() =>
						{
							try
							{
								_editContext.AccessControl.EndInitLock(asyncResult);
							}
							catch(Exception ex)
							{
								_rendererState.ShowStatus(Fdi.Ui.StatusCode.FailedToAcquireLock);
								_rendererState.ShowMessageBox(MessageBoxKind.FailedToAcquireLock);
								CompletingModificationFailed(ModificationFailure.FailedToAcquireLock);
								continuation(ex);
								return;
							}

							try
							{
								// Marked locked before the write is started, so any later failure
								// path releases the lock through UnlockDeviceIfLocked.
								_deviceIsLocked = true;
								// A single write of the converted value to this parameter's node,
								// using the online flag of the current renderer context.
								var writeSpecifier = new WriteSpecifier(new NodeSpecifier(_dataItem.NodePath, _rendererState.Context == Context.Online), newDataValue);
								var writeSpecifiers = new uDTMList<WriteSpecifier>
									{
										writeSpecifier
									};
								// The raw value inside the DataValue is passed on for comparison
								// with the server value once the write has finished.
								_editContext.DeviceModel.BeginWrite(writeSpecifiers, true, ar => WriteCompleted(ar, newDataValue.Value, continuation), null);
							}
							catch(Exception ex)
							{
								_rendererState.RaiseUnhandledExceptionEvent(this, new UnhandledExceptionEventArgs(ex, false));
								Trace(TraceEventTypes.Error, string.Empty, "Failed to wrtie modified parameter value to EditContext. Parameter: " + _uidParameter.Label);
								_rendererState.ShowStatus(Fdi.Ui.StatusCode.PreparingModificationFailed, _uidParameter.Label);
								_rendererState.ShowMessageBox(MessageBoxKind.FailedToModifyParameter, _uidParameter.Label);
								CompletingModificationFailed(ModificationFailure.FailedToWrite);
								continuation(new UiEngineException(UiEngineErrorCode.CompletingModificationFailed));
							}
						}));
		}

		/// <summary>
		/// Evaluates the write result on the dispatcher thread. Failures go through
		/// CompletingModificationFailed; success moves on to the post-edit actions.
		/// </summary>
		private void WriteCompleted(IAsyncResult ar, object newValue, Action<Exception> continuation)
		{
			_rendererState.Dispatcher.BeginInvoke(
				new Action(
					() =>
						{
							try
							{
								var writeResultList = _editContext.DeviceModel.EndWrite(ar);
								// Only a result list with exactly one entry is checked; any other
								// count goes straight to the post-edit actions.
								if(writeResultList.Count == 1)
								{
									var writeResult = writeResultList[0];
									// The write counts as failed if the result is missing, carries
									// error text, or has a non-good result code.
									if(writeResult == null
									   || (writeResult.InnerErrorInfo != null && writeResult.InnerErrorInfo.ErrorText != null && writeResult.InnerErrorInfo.ErrorText.Text != null)
									   || !writeResult.ResultCode.IsGood())
									{
										_rendererState.ShowStatus(Fdi.Ui.StatusCode.WritingParameterToServerFailed, _uidParameter.Label);
										_rendererState.ShowMessageBox(MessageBoxKind.FailedToModifyParameter, _uidParameter.Label);
										CompletingModificationFailed(ModificationFailure.FailedToWrite);
										continuation(new UiEngineException(UiEngineErrorCode.CompletingModificationFailed));
										return;
									}
									// If the stored server value already equals the written value,
									// UndoChanges redisplays it, so the server's status replaces
									// the edited one.
									if(CheckIfModifiedValueEqualsToServerValue(newValue))
									{
										UndoChanges();
									}
								}
							}
							catch(Exception ex)
							{
								_rendererState.ShowStatus(Fdi.Ui.StatusCode.WritingParameterToServerFailed, _uidParameter.Label);
								_rendererState.ShowMessageBox(MessageBoxKind.FailedToModifyParameter, _uidParameter.Label);
								CompletingModificationFailed(ModificationFailure.FailedToWrite);
								continuation(ex);
								return;
							}
							// Runs outside the try block, so an exception from the post-edit step
							// is not reported as a write failure.
							InvokePostEditAction(continuation);
						}));
		}

		/// <summary>
		/// Runs the post-edit actions, or finishes at once when there are none. The no-action path
		/// releases the lock, status, UI, state, pending teardown and device reference in the same
		/// order as OnPostEditActionCompletion.
		/// </summary>
		private void InvokePostEditAction(Action<Exception> continuation)
		{
			try
			{
				if(UidParameter.PostEditActionList == null || UidParameter.PostEditActionList.Action == null || UidParameter.PostEditActionList.Action.Length == 0)
				{
					UnlockDeviceIfLocked();
					_rendererState.ShowStatus(Fdi.Ui.StatusCode.None);
					RestoreUiIfNecessary();
					// The state returns to None before any deferred teardown runs, so the view
					// model is torn down in a settled state.
					ModificationState = ModificationState.None;
					UninitiaizeIfRequested();
					_deviceContext.ReleaseReference();
					continuation(null);
					return; // OK, no need to invoke PostEditActions.
				}
				// As with pre-edit actions, the first action's label and help describe the list;
				// completion is handled by OnPostEditActionCompletion.
				_deviceContext.ExecuteAction(_uidParameter.PostEditActionList.Action[0].Label, _uidParameter.PostEditActionList.Action[0].Help, UidParameter.PostEditActionList.Action,
				                             ActionType.ImplicitAction, succeeded => OnPostEditActionCompletion(succeeded, continuation));
			}
			catch(Exception ex)
			{
				_rendererState.RaiseUnhandledExceptionEvent(this, new UnhandledExceptionEventArgs(ex, false));
				Trace(TraceEventTypes.Error, string.Empty, "The invocation of a post-edit action failed for parameter " + _uidParameter.Label);
				_rendererState.ShowStatus(Fdi.Ui.StatusCode.CompletingModificationFailed, _uidParameter.Label);
				ShowPostEditActionFailedMessageBox();
				CompletingModificationFailed(ModificationFailure.PostEditActionFailed);
				continuation(new UiEngineException(UiEngineErrorCode.PostEditActionFailed));
			}
		}

		/// <summary>
		/// Unlocks the device, clears the status and restores the UI on both outcomes. On failure
		/// the state becomes ModificationFailed with PostEditActionFailed and the server value is
		/// shown again; both paths perform any deferred teardown and release the device reference.
		/// </summary>
		private ActionExecutionInfo OnPostEditActionCompletion(bool succeeded, Action<Exception> continuation)
		{
			UnlockDeviceIfLocked();
			_rendererState.ShowStatus(Fdi.Ui.StatusCode.None);
			RestoreUiIfNecessary();
			if(succeeded)
			{
				ModificationState = ModificationState.None;
				UninitiaizeIfRequested();
				_deviceContext.ReleaseReference();
				continuation(null);
				return null;
			}
			ShowPostEditActionFailedMessageBox();
			ModificationFailed(ModificationFailure.PostEditActionFailed);
			UndoChanges();
			UninitiaizeIfRequested();
			_deviceContext.ReleaseReference();
			continuation(new UiEngineException(UiEngineErrorCode.PostEditActionFailed));
			return null;
		}

		/// <summary>
		/// Input-request views suppress this message box.
		/// </summary>
		private void ShowPostEditActionFailedMessageBox()
		{
			if(!_isParameterInputRequest)
			{
				_rendererState.ShowMessageBox(MessageBoxKind.PostEditActionOfParameterFailed, _uidParameter.Label);
			}
		}

		/// <summary>
		/// Common cleanup for failures after CompleteModification took its device reference:
		/// release the lock, show the server value, record the failure, restore the UI, run any
		/// deferred teardown, then release the reference.
		/// </summary>
		private void CompletingModificationFailed(ModificationFailure causeOfFailure)
		{
			UnlockDeviceIfLocked();
			UndoChanges();
			ModificationFailed(causeOfFailure);
			RestoreUiIfNecessary();
			UninitiaizeIfRequested();
			_deviceContext.ReleaseReference();
		}

		/// <summary>
		/// Compares the written value with the last server value. It returns false when there is no
		/// server value or when the runtime type codes differ; for example, a float 1.5f from the
		/// server against a double 1.5 is false.
		/// </summary>
		private bool CheckIfModifiedValueEqualsToServerValue(object modifiedValue)
		{
			if(_serverValue == null || _serverValue is NullValue || _serverValue.Value == null)
			{
				return false;
			}
			var serverValueTypeCode = Type.GetTypeCode(_serverValue.Value.GetType());
			if(Type.GetTypeCode(modifiedValue.GetType()) != serverValueTypeCode)
			{
				return false;
			}
			switch(serverValueTypeCode)
			{
				// Single and Double values are compared through DataValidator.Compare; all other
				// types use Equals, so two Int32 values of 5 are equal.
				case TypeCode.Single:
					return DataValidator.Compare((float)_serverValue.Value, (float)modifiedValue) == 0;
				case TypeCode.Double:
					return DataValidator.Compare((double)_serverValue.Value, (double)modifiedValue) == 0;
				default:
					return _serverValue.Value.Equals(modifiedValue);
			}
		}

		/// <summary>
		/// Cancel the parameter modification process started by calling PrepareModification.
		/// Calling this method in ModificationState.PreparingModification, ModificationState.CompletingModification, and ModificationState.None
		/// will fail with the corresponding exception, no state transition happens.
		/// 
		/// The ModificationState afterwards is always ModificationState.None
		/// </summary>
		/// <exception cref="InvalidOperationException">
		/// ModificationState property was not ModificationState.ModificationPending.
		/// </exception>
		public void CancelModification()
		{
			// Unlike the other workflow methods, this throws instead of reporting through a
			// continuation.
			_rendererState.Dispatcher.VerifyAccess();

			if(_modificationState != ModificationState.ModificationPending)
			{
				throw new InvalidOperationException("CancelModification is only allowed in ModificationState.ModificationPending");
			}
			_rendererState.ShowStatus(Fdi.Ui.StatusCode.None);
			// Re-enables the renderer UI outright rather than writing back _wasUiEnabled, then
			// shows the server value again.
			_rendererState.IsUiEnabled = true;
			ModificationState = ModificationState.None;
			UndoChanges();
		}

		/// <summary>
		/// This method moves the ViewModel to the ModificationState ModificationFailed. The ModificationFailure cause will be ModificationFailure.InvalidUserInput.
		/// </summary>
		/// <exception cref="InvalidOperationException">ModificationState property was not ModificationState.ModificationPending.</exception>
		public void FailModification()
		{
			// Called by a subclass or view when the user's input is invalid. It leaves
			// ModificationFailed with InvalidUserInput and shows the server value again; a new
			// PrepareModification may then start.
			_rendererState.Dispatcher.VerifyAccess();
			if(_modificationState != ModificationState.ModificationPending)
			{
				throw new InvalidOperationException("FailModification is only allowed in ModificationState.ModificationPending");
			}
			_rendererState.ShowStatus(Fdi.Ui.StatusCode.None);
			ModificationFailed(ModificationFailure.InvalidUserInput);
			_rendererState.IsUiEnabled = true;
			UndoChanges();
		}

		/// <summary>
		/// Only re-enables the renderer UI on the dispatcher thread; the modification state is not
		/// touched.
		/// </summary>
		public void ControlModify()
		{
			_rendererState.Dispatcher.VerifyAccess();
			_rendererState.IsUiEnabled = true;
		}

		/// <summary>
		/// Clears the flag before exiting the lock, so a second call does nothing. Errors from
		/// starting or ending the exit are reported through RaiseUnhandledExceptionEvent and never
		/// thrown to the caller.
		/// </summary>
		private void UnlockDeviceIfLocked()
		{
			if(!_deviceIsLocked)
			{
				return;
			}
			try
			{
				_deviceIsLocked = false;
				_editContext.AccessControl.BeginExitLock(_deviceNodeSpecifier,
				                                        ar =>
					                                        {
						                                        try
						                                        {
							                                        _editContext.AccessControl.EndExitLock(ar);
						                                        }
						                                        catch(Exception ex)
						                                        {
							                                        _rendererState.RaiseUnhandledExceptionEvent(this, new UnhandledExceptionEventArgs(ex, false));
						                                        }
					                                        }, null);
			}
			catch(Exception ex)
			{
				_rendererState.RaiseUnhandledExceptionEvent(this, new UnhandledExceptionEventArgs(ex, false));
			}
		}

		/// <summary>
		/// The cause is set before the state, so listeners that react to ModificationFailed already
		/// see the matching ModificationFailure.
		/// </summary>
		private void ModificationFailed(ModificationFailure causeOfFailure)
		{
			ModificationFailure = causeOfFailure;
			ModificationState = ModificationState.ModificationFailed;
		}
		#endregion

		/// <summary>
		/// A change of the parent's access can switch offline editability, so IsEnabled is
		/// recomputed.
		/// </summary>
		private void OnParentPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if(args.PropertyName == "Access")
			{
				UpdateIsEnabled();
			}
		}

		/// <summary>
		/// The newest server status and value are always stored, but shown only in None,
		/// ModificationFailed or CompletingModification. During preparation or a pending edit the
		/// user's input stays on screen, and UndoChanges later shows the stored value.
		/// </summary>
		private void OnDataUpdated(object sender, DataUpdateEventArgs e)
		{
			if(_disposed)
			{
				return;
			}
			_serverStatuCode = e.StatusCode;
			_serverValue = e.Value;
			if(_modificationState == ModificationState.None || _modificationState == ModificationState.ModificationFailed || _modificationState == ModificationState.CompletingModification)
			{
				ProcessServerValue();
			}
		}

		/// <summary>
		/// Passes the stored server value to the subclass, with IsUpdatingServerValue set for the
		/// duration of each branch. A missing value becomes null with the server status; a wrong
		/// data type becomes null with BadTypeMismatch; otherwise the status is set first and then
		/// the value.
		/// </summary>
		private void ProcessServerValue()
		{
			if(_serverValue == null || _serverValue is NullValue || _serverValue.Value == null)
			{
				IsUpdatingServerValue = true;
				ValueUpdatedByServer(null);
				StatusCode = _serverStatuCode;
				IsUpdatingServerValue = false;
				return;
			}
			// A type mismatch replaces the server's status with BadTypeMismatch, which maps to
			// ChangeState.Error, and the subclass gets null instead of the wrong-typed value.
			if(!ValidateDataType(_serverValue.DataType))
			{
				IsUpdatingServerValue = true;
				StatusCode = StatusCode.BadTypeMismatch;
				ValueUpdatedByServer(null);
				IsUpdatingServerValue = false;
				return;
			}
			IsUpdatingServerValue = true;
			StatusCode = _serverStatuCode;
			ValueUpdatedByServer(_serverValue.Value);
			IsUpdatingServerValue = false;
		}

		/// <summary>
		/// Implemented by each subclass to show the value; it receives null when there is no usable
		/// server value.
		/// </summary>
		protected abstract void ValueUpdatedByServer(object serverValue);

		/// <summary>
		/// Discarding an edit simply shows the last stored server value and status again; before
		/// any update arrives, that means a null value with whatever _serverStatuCode holds.
		/// </summary>
		private void UndoChanges()
		{
			ProcessServerValue();
		}

		/// <summary>
		/// Only an exact data type match is accepted; a mismatch is traced with the parameter label
		/// and both types.
		/// </summary>
		private bool ValidateDataType(DataType dataType)
		{
			if(FdiDataType == dataType)
			{
				return true;
			}
			Trace(TraceEventTypes.Error, "Data with unexpected data type is recieved. Parameter: {0}; Expected type: {1};  Actual type: {2}.", _uidParameter.Label, FdiDataType, dataType);
			return false;
		}

		/// <summary>
		/// Checks run in a fixed order: the DisableUi display option, then offline access read-only
		/// on the parent, then review mode on the parent, then a SPECIALIST class without the
		/// specialist flag. If none applies, handling decides: for example, rw or wo enables the
		/// control and ro disables it.
		/// </summary>
		private void UpdateIsEnabled()
		{
			if(EnumExtensions.HasFlag(DisplayOptions, DisplayOptions.DisableUi))
			{
				IsEnabled = false;
			}
			else
			{
				if(_parentLayoutViewModel != null)
				{
					if(_rendererState.Context == Context.Offline && _parentLayoutViewModel.Access == AccessT.ro)
					{
						IsEnabled = false;
						return;
					}
					if(_parentLayoutViewModel.AggregatedReview)
					{
						IsEnabled = false;
						return;
					}
				}
				if(Class != null)
				{
					if(EnumExtensions.HasFlag((ParameterClassT)Class, ParameterClassT.SPECIALIST) && _rendererState.Specialist == false)
					{
						IsEnabled = false;
						return;
					}
				}
				IsEnabled = _handling == HandlingT.rw || _handling == HandlingT.wo;
			}
		}

		/// <summary>
		/// Every status-related getter masks its value by display options, so all of them are
		/// announced again and the icon is refreshed. An override that skips the base call leaves
		/// them stale.
		/// </summary>
		protected virtual void OnDisplayOptionsChanged()
		{
			UpdateIsEnabled();
			OnPropertyChanged("StatusCode");
			OnPropertyChanged("StatusInfo");
			OnPropertyChanged("ChangeState");
			OnPropertyChanged("ChangeStateToolTipText");
			OnPropertyChanged("ChangeStateToolTipTextColor");
			OnPropertyChanged("ChangeStateColor");
			UpdateChangeStateImageIfRequired();
		}

		/// <summary>
		/// Empty hook, called from the IsFocused setter before its notification.
		/// </summary>
		protected virtual void OnFocusChanged()
		{

		}

		protected string StatusInfoFromStatusCode(StatusCode statusCode)
		{
			return StatusInfoFromStatusCode(statusCode, LocalizedResources, _rendererState);
		}

		/// <summary>
		/// Good and Good_DependentValueChanged map to NotModified, GoodEdited to Modified, the Bad
		/// codes to Error, and local overrides, BadOutOfRange and the Uncertain codes to Warning.
		/// Any other code throws ArgumentOutOfRangeException.
		/// </summary>
		internal static ChangeState ChangeStateFromStatusCode(StatusCode statusCode)
		{
			switch(statusCode)
			{
				case StatusCode.Good:
				case StatusCode.Good_DependentValueChanged:
					return ChangeState.NotModified;

				case StatusCode.GoodEdited:
					return ChangeState.Modified;

				case StatusCode.Bad:
				case StatusCode.BadAlreadyLocked:
				case StatusCode.BadAttributeInvalid:
				case StatusCode.BadConfigurationError:
				case StatusCode.BadDeviceFailure:
				case StatusCode.BadIndexRangeInvalid:
				case StatusCode.BadInvalidState:
				case StatusCode.BadMaxAgeInvalid:
				case StatusCode.BadNodeInvalid:
				case StatusCode.BadNotConnected:
				case StatusCode.BadNothingToDo:
				case StatusCode.BadRequestCancelledByClient:
				case StatusCode.BadNotWritable:
				case StatusCode.BadNotReadable:
				case StatusCode.BadNotSupported:
				case StatusCode.BadOutOfService:
				case StatusCode.BadSensorFailure:
				case StatusCode.BadSubscriptionIdInvalid:
				case StatusCode.BadTimeout:
				case StatusCode.BadTooManyOperations:
				case StatusCode.BadTooManySubscriptions:
				case StatusCode.BadTypeMismatch:
				case StatusCode.BadUIPHandleInvalid:
				case StatusCode.BadUnexpectedError:
				case StatusCode.BadUserAccessDenied:
				case StatusCode.BadWaitingForInitialData:
				case StatusCode.Offline_Bad_DominantValueChanged:
				case StatusCode.Offline_Bad_DependentValueChanged:
					return ChangeState.Error;
				case StatusCode.GoodLocalOverride:
				case StatusCode.Good_LocalOverride_PostActionFailed:
				case StatusCode.BadOutOfRange:
					return ChangeState.Warning;
				case StatusCode.Uncertain:
				case StatusCode.Uncertain_NoCommunicationLastValue:
				case StatusCode.Uncertain_LastUsableValue:
				case StatusCode.Uncertain_SubstituteValue:
				case StatusCode.Uncertain_InitialValue:
				case StatusCode.Uncertain_SensorNotAccurate:
				case StatusCode.Uncertain_EngineeringUnitsExceeded:
				case StatusCode.Uncertain_Subnormal:
				case StatusCode.Uncertain_DominantValueChanged:
				case StatusCode.Offline_Uncertain_DependentValueChanged:
					return ChangeState.Warning;

				default:

					throw new ArgumentOutOfRangeException("statusCode");
			}
		}

		/// <summary>
		/// Maps each status code to localized text. Several codes pick an online or offline
		/// resource key from the current renderer context; unlisted codes give an empty string
		/// instead of throwing.
		/// </summary>
		internal static string StatusInfoFromStatusCode(StatusCode statusCode, LocalizedResources localizedResources, IUidRendererState rendererState)
		{
			switch(statusCode)
			{
				case StatusCode.Good:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_GoodKey);
				case StatusCode.GoodLocalOverride:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_Good_LocalOverrideKey);
				case StatusCode.GoodEdited:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, rendererState.Context == Context.Online ? ResourceKey.StatusText_Good_EditedKey : ResourceKey.StatusText_Offline_Good_EditedKey);
                case StatusCode.Good_LocalOverride_PostActionFailed:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_Good_PostActionFailedKey);
				case StatusCode.Good_DependentValueChanged:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, rendererState.Context == Context.Online ? ResourceKey.StatusText_Good_DependentValueChangedKey : ResourceKey.StatusText_Offline_Good_DependentValueChangedKey);
				case StatusCode.Bad:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_BadKey);
				case StatusCode.BadAlreadyLocked:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_Bad_AlreadyLockedKey);
				case StatusCode.BadAttributeInvalid:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_Bad_AttributeInvalidKey);
				case StatusCode.BadConfigurationError:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_Bad_ConfigurationErrorKey);
				case StatusCode.BadDeviceFailure:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_Bad_DeviceFailureKey);
				case StatusCode.BadIndexRangeInvalid:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_Bad_IndexRangeInvalidKey);
				case StatusCode.BadInvalidState:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_Bad_InvalidStateKey);
				case StatusCode.BadMaxAgeInvalid:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_Bad_MaxAgeInvalidKey);
				case StatusCode.BadNodeInvalid:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_Bad_NodeInvalidKey);
				case StatusCode.BadNotConnected:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_Bad_NotConnectedKey);
				case StatusCode.BadNothingToDo:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_Bad_NothingToDoKey);
				case StatusCode.BadNotWritable:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_Bad_NotWritableKey);
				case StatusCode.BadNotSupported:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_Bad_NotSupportedKey);
				case StatusCode.BadRequestCancelledByClient:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_Bad_RequestCancelledKey);
				case StatusCode.BadNotReadable:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_Bad_NotReadableKey);
				case StatusCode.BadOutOfRange:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_Bad_OutOfRangeKey);
				case StatusCode.BadOutOfService:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_Bad_OutOfServiceKey);
				case StatusCode.BadSensorFailure:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_Bad_SensorFailureKey);
				case StatusCode.BadSubscriptionIdInvalid:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_Bad_SubscriptionIdInvalidKey);
				case StatusCode.BadTimeout:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_Bad_TimeoutKey);
				case StatusCode.BadTooManyOperations:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_Bad_TooManyOperationsKey);
				case StatusCode.BadTooManySubscriptions:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_Bad_TooManySubscriptionsKey);
				case StatusCode.BadTypeMismatch:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_Bad_TypeMismatchKey);
				case StatusCode.BadUIPHandleInvalid:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_Bad_UIPHandleInvalidKey);
				case StatusCode.BadUnexpectedError:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_Bad_UnexpectedErrorKey);
				case StatusCode.BadUserAccessDenied:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_Bad_UserAccessDeniedKey);
				case StatusCode.BadWaitingForInitialData:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_Bad_WaitingForInitialDataKey);
				case StatusCode.Offline_Bad_DominantValueChanged:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, rendererState.Context == Context.Online ? ResourceKey.StatusText_Bad_DominantValueChangedKey : ResourceKey.StatusText_Offline_Bad_DominantValueChangedKey);
				case StatusCode.Offline_Bad_DependentValueChanged:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, rendererState.Context == Context.Online ? ResourceKey.StatusText_Bad_DependentValueChangedKey : ResourceKey.StatusText_Offline_Bad_DependentValueChangedKey);
				case StatusCode.Uncertain:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_UncertainKey);
				case StatusCode.Uncertain_NoCommunicationLastValue:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_Uncertain_NoCommunicationLastValueKey);
				case StatusCode.Uncertain_LastUsableValue:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_Uncertain_LastUsableValueKey);
				case StatusCode.Uncertain_SubstituteValue:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_Uncertain_SubstituteValueKey);
				case StatusCode.Uncertain_InitialValue:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_Uncertain_InitialValueKey);
				case StatusCode.Uncertain_SensorNotAccurate:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_Uncertain_SensorNotAccurateKey);
				case StatusCode.Uncertain_EngineeringUnitsExceeded:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_Uncertain_EngineeringUnitsExceededKey);
				case StatusCode.Uncertain_Subnormal:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_Uncertain_SubnormalKey);
				case StatusCode.Uncertain_DominantValueChanged:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.StatusText_Uncertain_DominantValueChangedKey);
				case StatusCode.Offline_Uncertain_DependentValueChanged:
					return ViewModelBase.GetLocalizedString(localizedResources, rendererState, rendererState.Context == Context.Online ? ResourceKey.StatusText_Uncertain_DependentValueChangedKey : ResourceKey.StatusText_Offline_Uncertain_DependentValueChangedKey);
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// A write-only parameter with BadNotReadable gets no error text, because such a parameter
		/// cannot be read back. Modified and NotModified have no tooltip.
		/// </summary>
		internal static string GetChangeStateToolTipText(ChangeState changeState, StatusCode statusCode, HandlingT handling, DisplayOptions displayOptions, LocalizedResources localizedResources, IUidRendererState rendererState)
		{
            if (EnumExtensions.HasFlag(displayOptions, DisplayOptions.HideValue) || EnumExtensions.HasFlag(displayOptions, DisplayOptions.HideStatusInfo))
            {
                return string.Empty;
            }
            switch (changeState)
            {
                case ChangeState.Error:
                    return IsWriteOnlyParameterWithValidStatus(handling, statusCode) ? string.Empty : ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.ChangeStateText_ErrorKey);

                case ChangeState.Warning:
                    return ViewModelBase.GetLocalizedString(localizedResources, rendererState, ResourceKey.ChangeStateText_WarningKey);

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Tooltip text colour: red for errors, dark orange for warnings, black otherwise,
        /// including when status info is hidden.
        /// </summary>
        internal static Brush GetChangeStateToolTipTextColor(ChangeState changeState, StatusCode statusCode, HandlingT handling, DisplayOptions displayOptions)
        {
            if (EnumExtensions.HasFlag(displayOptions, DisplayOptions.HideValue) || EnumExtensions.HasFlag(displayOptions, DisplayOptions.HideStatusInfo))
            {
                return Brushes.Black;
            }
            switch (changeState)
            {
                case ChangeState.Error:
                    return IsWriteOnlyParameterWithValidStatus(handling, statusCode) ? Brushes.Black : Brushes.Red;

                case ChangeState.Warning:
                    return Brushes.DarkOrange;

                default:
                    return Brushes.Black;
            }
        }

        /// <summary>
        /// Marker colour: red for errors, dark orange for warnings, yellow for edited values,
        /// transparent otherwise. Hidden values or status info and write-only BadNotReadable
        /// parameters get no colour.
        /// </summary>
        internal static Brush GetChangeStateColor(ChangeState changeState, StatusCode statusCode, HandlingT handling, DisplayOptions displayOptions)
        {
            if (EnumExtensions.HasFlag(displayOptions, DisplayOptions.HideValue) || EnumExtensions.HasFlag(displayOptions, DisplayOptions.HideStatusInfo))
            {
                return Brushes.Transparent;
            }
            switch (changeState)
            {
                case ChangeState.Error:
                    return IsWriteOnlyParameterWithValidStatus(handling, statusCode) ? Brushes.Transparent : Brushes.Red;

                case ChangeState.Warning:
                    return Brushes.DarkOrange;

                case ChangeState.Modified:
                    return Brushes.Yellow;

                default:
                    return Brushes.Transparent;
            }
        }

        /// <summary>
        /// Unlike the tooltip and colour helpers, this does not check display options itself;
        /// callers pass the masked ChangeState and StatusCode getters. NotModified only shows an
        /// icon for Good_DependentValueChanged.
        /// </summary>
        internal static object GetChangeStateImage(ChangeState changeState, StatusCode statusCode, HandlingT handling, LocalizedResources localizedResources)
		{
			switch(changeState)
			{
				case ChangeState.Modified:
					return localizedResources[ResourceKey.ModifiedIconKey];

				case ChangeState.Warning:
					return localizedResources[ResourceKey.WarningIconKey];

				case ChangeState.Error:
					return IsWriteOnlyParameterWithValidStatus(handling, statusCode) ? localizedResources[ResourceKey.InformationIconKey] : localizedResources[ResourceKey.ErrorIconKey];
				case ChangeState.NotModified:
					return statusCode == StatusCode.Good_DependentValueChanged ? localizedResources[ResourceKey.DependenciesIconKey] : null;
			}
			return null;
		}

		/// <summary>
		/// BadNotReadable is the expected status for a write-only parameter, so it is treated as
		/// information rather than an error.
		/// </summary>
		private static bool IsWriteOnlyParameterWithValidStatus(HandlingT handling, StatusCode statusCode)
		{
			return statusCode == StatusCode.BadNotReadable && handling == HandlingT.wo;
		}

		/// <summary>
		/// With UseCustomChangeStateImage set, the image is left to whoever set it externally and
		/// is not overwritten here.
		/// </summary>
		private void UpdateChangeStateImageIfRequired()
		{
			if(!EnumExtensions.HasFlag(DisplayOptions, DisplayOptions.UseCustomChangeStateImage))
			{
				ChangeStateImage = GetChangeStateImage(ChangeState, StatusCode, UidParameter.Handling, LocalizedResources);
			}
		}
	}
}
