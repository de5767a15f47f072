/*
 * Keeps one chart parameter's value and status live for the chart. Initialize registers the node
 * path with the chart's data item store, and its callback looks up the data item and subscribes
 * OnDataUpdated, or reports failure through the continuation. Each update stores the raw server
 * value, applies the status code and recomputes Value by converting to double and scaling. Setting
 * StatusCode derives the change state, status info, tooltip notifications and change-state image.
 * UpdateParameter applies a new layout definition and recomputes from the last stored server
 * value. Uninitialize unsubscribes and then removes the data item through its client handle.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using Fdi.Ui.Common;
using Fdi.Ui.Common.Utilities;
using Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;
using Fdi.Ui.ViewModel.Content;
using uFDI.Infrastructure.Datatypes;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui.ViewModel.Chart
{
    using StatusCode = uFDI.Infrastructure.DeviceAccess.StatusCode;

    /// <summary>
    /// A parameter of a chart source. Its value is kept live through the data item store of the chart,
    /// which refreshes it at the cycle time of the chart.
    /// </summary>
    internal class ChartParameterViewModel : ViewModelBase, IChartParameterViewModel, IAsyncInitialization, IAsyncUninitialization
    {
        #region Fields

        private readonly IUidRendererState _rendererState;
        private readonly ChartViewModel _chart;
        private readonly string _nodePath;

        /// <summary>
        /// Replaced by UpdateParameter; read for scaling, display format, handling and the tooltip
        /// and image lookups.
        /// </summary>
        private ParameterT _parameter;
        /// <summary>
        /// Handle returned by AddDataItem; null when nothing is registered, which tells
        /// Uninitialize to skip removal.
        /// </summary>
        private uint? _clientHandle;
        private DataItem _dataItem;
        /// <summary>
        /// Last raw value from the device, kept so UpdateParameter can rescale it without waiting
        /// for new data.
        /// </summary>
        private DataValue _serverValue;

        private StatusCode _statusCode;
        private ChangeState _changeState;
        private string _statusInfo;
        private object _changeStateImage;
        private double _value;
        private bool _isVisible;

        #endregion

        #region Constructor

        internal ChartParameterViewModel(IUidRendererState rendererState, ChartViewModel chart, ParameterT parameter)
            : base(rendererState)
        {
            _rendererState = rendererState;
            _chart = chart;
            _parameter = parameter;
            _nodePath = parameter.NodePath;
            // NaN until the first numeric update arrives.
            _value = double.NaN;

            Label = parameter.Label;
            Help = parameter.Help;
            // Visible unless a visibility is specified and false; with VisibilitySpecified false,
            // Visibility is ignored.
            _isVisible = !parameter.VisibilitySpecified || parameter.Visibility;

            // Assigned through the property, so the derived state is computed unless the value
            // equals the field's default.
            StatusCode = StatusCode.Uncertain_InitialValue;
        }

        #endregion

        #region Initialization

        void IAsyncInitialization.Initialize(Action<Exception> continuation)
        {
            // The continuation runs from the store's callback, so initialization completes
            // asynchronously.
            _clientHandle = _chart.DataItemStore.AddDataItem(_nodePath, statusCode =>
                {
                    // A good status is not applied here; it arrives with the first DataUpdated.
                    if (!statusCode.IsGood())
                    {
                        StatusCode = statusCode;
                    }

                    // A null item means the subscription failed; clearing the handle keeps
                    // Uninitialize from removing it.
                    _dataItem = _chart.DataItemStore[_nodePath];
                    if (_dataItem == null)
                    {
                        _clientHandle = null;
                        continuation(new Exception(string.Format("Failed to subscribe chart parameter '{0}'. Reason: {1}", _nodePath, statusCode)));
                        return;
                    }

                    // Subscribed only after the item is known to exist.
                    _dataItem.DataUpdated += OnDataUpdated;
                    continuation(null);
                });
        }

        #endregion

        #region Uninitialization

        void IAsyncUninitialization.Uninitialize(Action<Exception> continuation)
        {
            // Unsubscribe first so no update reaches this object while its item is being removed.
            if (_dataItem != null)
            {
                _dataItem.DataUpdated -= OnDataUpdated;
                _dataItem = null;
            }

            if (!_clientHandle.HasValue)
            {
                continuation(null);
                return;
            }

            var clientHandle = _clientHandle.Value;
            // Cleared before the removal call, so a second Uninitialize skips straight to
            // continuation(null).
            _clientHandle = null;
            // The continuation gets null on a good status, otherwise an exception naming the node
            // path and status.
            _chart.DataItemStore.RemoveDataItem(clientHandle, statusCode =>
                continuation(statusCode.IsGood()
                    ? null
                    : new Exception(string.Format("Failed to remove data item for chart parameter '{0}'. Reason: {1}", _nodePath, statusCode))));
        }

        #endregion

        #region Update

        internal string NodePath
        {
            get { return _nodePath; }
        }

        internal void UpdateParameter(ParameterT parameter)
        {
            _parameter = parameter;
            Label = parameter.Label;
            Help = parameter.Help;
            IsVisible = !parameter.VisibilitySpecified || parameter.Visibility;
            // DisplayFormat is read from _parameter, so replacing it needs an explicit
            // notification.
            OnPropertyChanged("DisplayFormat");

            // The scaling factor and the handling may have changed with the layout.
            Value = ScaledValue(_serverValue);
            // These getters are computed from _parameter.Handling and have no setter to raise
            // notifications.
            OnPropertyChanged("ChangeStateToolTipText");
            OnPropertyChanged("ChangeStateToolTipTextColor");
            ChangeStateImage = ParameterViewModelBase.GetChangeStateImage(_changeState, _statusCode, _parameter.Handling, LocalizedResources);
        }

        private void OnDataUpdated(object sender, DataUpdateEventArgs e)
        {
            _serverValue = e.Value;
            // Status is set before Value, so listeners reacting to Value already see the new
            // status.
            StatusCode = e.StatusCode;
            Value = ScaledValue(_serverValue);
        }

        /// <summary>
        /// The value of the device, multiplied by the scaling factor of the parameter; NaN when the device gives no number.
        /// </summary>
        private double ScaledValue(DataValue serverValue)
        {
            // A missing value gives NaN, which leaves a gap rather than a false point.
            if (serverValue == null || serverValue is NullValue || serverValue.Value == null)
            {
                return double.NaN;
            }

            double value;
            try
            {
                // Invariant culture makes a string such as "3.5" convert to 3.5 whatever the UI
                // culture is.
                value = Convert.ToDouble(serverValue.Value, CultureInfo.InvariantCulture);
            }
            catch (Exception exception)
            {
                // A value that cannot convert is logged as a warning and shown as NaN.
                Trace(TraceEventTypes.Warning, "Value of chart parameter {0} is not a number. Message: {1}", _nodePath, exception.Message);
                return double.NaN;
            }

            // Factors 0 and 1 leave the value unchanged; for example 2.5 with factor 100 gives
            // 250, with factor 0 stays 2.5.
            if (_parameter.ScalingFactorSpecified && _parameter.ScalingFactor != 0 && _parameter.ScalingFactor != 1)
            {
                value *= _parameter.ScalingFactor;
            }

            return value;
        }

        private StatusCode StatusCode
        {
            get { return _statusCode; }
            set
            {
                // A repeated status recomputes nothing and raises no notifications.
                if (_statusCode == value)
                {
                    return;
                }

                _statusCode = value;
                // ChangeState is updated first because the image lookup below reads _changeState.
                ChangeState = ParameterViewModelBase.ChangeStateFromStatusCode(_statusCode);
                StatusInfo = ParameterViewModelBase.StatusInfoFromStatusCode(_statusCode, LocalizedResources, _rendererState);
                OnPropertyChanged("ChangeStateToolTipText");
                OnPropertyChanged("ChangeStateToolTipTextColor");
                ChangeStateImage = ParameterViewModelBase.GetChangeStateImage(_changeState, _statusCode, _parameter.Handling, LocalizedResources);
            }
        }

        #endregion

        #region IChartParameterViewModel

        public double Value
        {
            get { return _value; }
            private set
            {
                // Equals treats NaN as equal to NaN, so repeated missing values raise no
                // notification, unlike !=.
                if (!_value.Equals(value))
                {
                    _value = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        public string DisplayFormat
        {
            get { return _parameter.DisplayFormat; }
        }

        public ChangeState ChangeState
        {
            get { return _changeState; }
            private set
            {
                if (_changeState != value)
                {
                    _changeState = value;
                    OnPropertyChanged("ChangeState");
                }
            }
        }

        public string StatusInfo
        {
            get { return _statusInfo; }
            private set
            {
                if (_statusInfo != value)
                {
                    _statusInfo = value;
                    OnPropertyChanged("StatusInfo");
                }
            }
        }

        public string ChangeStateToolTipText
        {
            // DisplayOptions.None hides nothing in the tooltip.
            get { return ParameterViewModelBase.GetChangeStateToolTipText(_changeState, _statusCode, _parameter.Handling, DisplayOptions.None, LocalizedResources, _rendererState); }
        }

        public Brush ChangeStateToolTipTextColor
        {
            get { return ParameterViewModelBase.GetChangeStateToolTipTextColor(_changeState, _statusCode, _parameter.Handling, DisplayOptions.None); }
        }

        public object ChangeStateImage
        {
            get { return _changeStateImage; }
            private set
            {
                // Reference comparison: only a different image object raises a notification.
                if (_changeStateImage != value)
                {
                    _changeStateImage = value;
                    OnPropertyChanged("ChangeStateImage");
                }
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            private set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    OnPropertyChanged("IsVisible");
                    // Visibility is derived from _isVisible, so both names are notified.
                    OnPropertyChanged("Visibility");
                }
            }
        }

        public Visibility Visibility
        {
            // Hidden rather than Collapsed keeps the parameter's layout space reserved.
            get { return _isVisible ? Visibility.Visible : Visibility.Hidden; }
        }

        #endregion
    }
}
