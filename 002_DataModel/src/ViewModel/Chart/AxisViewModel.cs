/*
 * Holds one chart or graph axis for the view: its label with an optional unit, whether the scaling
 * is linear, the declared minimum and maximum, and the zoomed range being displayed. Update copies
 * a new AxisT into these properties, and a changed minimum or maximum resets the matching zoom
 * bound. WriteViewMinViewMax sends the zoom bounds to the device. It takes a reference on the
 * device context, acquires the init lock, writes, releases the lock and the reference, and then
 * calls the continuation. Each asynchronous completion is posted to the renderer's dispatcher, and
 * each caught failure also ends in WriteViewMinViewMaxCompleted.
 */
using System;
using System.Windows.Threading;
using Fdi.Ui.Common.Utilities;
using Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;
using uFDI.Infrastructure.Datatypes;
using uFDI.Infrastructure.DeviceAccess;
using uFDI.Infrastructure.Dtm.Ui;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui.ViewModel.Chart
{
    /// <summary>
    /// Axis of a chart or a graph: its label, unit, scaling and range, and the range the view displays,
    /// which is written to the device nodes of the axis' displayed range before the chart or graph is refreshed.
    /// </summary>
    internal class AxisViewModel : ViewModelBase, IAxisViewModel
    {
        #region Fields

        private readonly IUidRendererState _rendererState;
        private readonly DeviceContext _deviceContext;
        /// <summary>
        /// The node path is empty, and the online flag comes from the renderer context. This
        /// specifier is passed to both the lock call and the unlock call.
        /// </summary>
        private readonly NodeSpecifier _deviceNodeSpecifier;
        /// <summary>
        /// Taken from the first AxisT and kept; later Update calls do not change it.
        /// </summary>
        private readonly string _name;

        /// <summary>
        /// The AxisT from the latest Update. Its DisplayedRange decides which nodes
        /// WriteViewMinViewMax writes.
        /// </summary>
        private AxisT _axis;
        private string _units;
        private bool _linear;
        private double? _minimum;
        private double? _maximum;
        /// <summary>
        /// Zoom bounds. They are reset to Minimum and Maximum whenever those change and can
        /// otherwise be set by the view. A null bound is not written.
        /// </summary>
        private double? _axisZoomMinValue;
        private double? _axisZommMaxValue;

        /// <summary>
        /// Set to true just before BeginWrite and cleared by UnlockDeviceIfLocked. A failure before
        /// the lock is acquired therefore does not try to release a lock.
        /// </summary>
        private bool _deviceIsLocked;

        #endregion

        #region Constructor

        internal AxisViewModel(IUidRendererState rendererState, DeviceContext deviceContext, AxisT axis)
            : base(rendererState)
        {
            _rendererState = rendererState;
            _deviceContext = deviceContext;
            _deviceNodeSpecifier = new NodeSpecifier(string.Empty, rendererState.Context == Context.Online);
            _name = axis.Name;

            // The constructor goes through Update, so the properties and zoom bounds start from
            // the given axis and raise change notifications during construction.
            Update(axis);
        }

        #endregion

        #region Update

        internal void Update(AxisT axis)
        {
            _axis = axis;
            base.Update(axis);
            // AxisLabel depends on Label from the base class. It is announced after base.Update
            // even when the unit stays the same.
            OnPropertyChanged("AxisLabel");

            Units = axis.Unit;
            // Every ScalingT value other than Linear gives false.
            Linear = axis.Scaling == ScalingT.Linear;
            // A missing bound becomes null rather than zero. Minimum and Maximum are set last
            // because their setters also reset the zoom bounds.
            Minimum = ToDouble(axis.MinimumValue);
            Maximum = ToDouble(axis.MaximumValue);
        }

        /// <summary>
        /// Returns null for a missing variant or one with no Item; otherwise Variant2Double from
        /// the base class converts it.
        /// </summary>
        private double? ToDouble(VariantT variant)
        {
            if (variant == null || variant.Item == null)
            {
                return null;
            }

            return Variant2Double(variant);
        }

        #endregion

        #region IAxisViewModel

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Title of the axis in the chart: the label, followed by the unit if the axis has one.
        /// </summary>
        public string AxisLabel
        {
            // Example: with Label "Pressure" and unit "bar", the result is "Pressure [bar]". With
            // a null or empty unit, the result is just "Pressure".
            get { return string.IsNullOrEmpty(_units) ? Label : string.Format("{0} [{1}]", Label, _units); }
        }

        public string Units
        {
            get { return _units; }
            private set
            {
                if (_units != value)
                {
                    _units = value;
                    OnPropertyChanged("Units");
                    // AxisLabel includes the unit, so it must be announced whenever the unit
                    // changes.
                    OnPropertyChanged("AxisLabel");
                }
            }
        }

        public bool Linear
        {
            get { return _linear; }
            private set
            {
                if (_linear != value)
                {
                    _linear = value;
                    OnPropertyChanged("Linear");
                }
            }
        }

        public double? Minimum
        {
            get { return _minimum; }
            private set
            {
                if (_minimum != value)
                {
                    _minimum = value;
                    // A changed axis range discards any zoom on that end. For example, if Minimum
                    // changes from 0 to 10, AxisZoomMinValue becomes 10 even if the view had set
                    // it to 5. An unchanged value returns early and leaves the zoom as it is.
                    AxisZoomMinValue = value;
                    OnPropertyChanged("Minimum");
                }
            }
        }

        public double? Maximum
        {
            get { return _maximum; }
            private set
            {
                if (_maximum != value)
                {
                    _maximum = value;
                    AxisZommMaxValue = value;
                    OnPropertyChanged("Maximum");
                }
            }
        }

        #endregion

        #region Displayed range

        /// <summary>
        /// Lower end of the range the view displays (the zoomed range); follows <see cref="Minimum"/> when the axis range changes.
        /// </summary>
        public double? AxisZoomMinValue
        {
            get { return _axisZoomMinValue; }
            set
            {
                if (_axisZoomMinValue != value)
                {
                    _axisZoomMinValue = value;
                    OnPropertyChanged("AxisZoomMinValue");
                }
            }
        }

        /// <summary>
        /// Upper end of the range the view displays (the zoomed range); follows <see cref="Maximum"/> when the axis range changes.
        /// </summary>
        public double? AxisZommMaxValue
        {
            get { return _axisZommMaxValue; }
            set
            {
                if (_axisZommMaxValue != value)
                {
                    _axisZommMaxValue = value;
                    OnPropertyChanged("AxisZommMaxValue");
                }
            }
        }

        /// <summary>
        /// Writes the displayed range to the device nodes named by the axis' displayed range, then continues.
        /// A failure is traced; the continuation is called in any case.
        /// </summary>
        internal void WriteViewMinViewMax(Action continuation)
        {
            // This is empty when the axis has no displayed range, or when neither bound has both a
            // node path and a value. In that case nothing is locked or referenced, and the
            // continuation runs at once.
            var writeSpecifiers = CreateViewMinViewMaxWriteSpecifiers();
            if (writeSpecifiers.Count == 0)
            {
                continuation();
                return;
            }

            // Paired with ReleaseReference in WriteViewMinViewMaxCompleted, which each caught
            // failure below reaches. This keeps the context referenced until the asynchronous
            // chain ends.
            _deviceContext.AddReference();
            try
            {
                // The lock is requested before anything is written. Its completion goes to
                // InitLockCompleted, which receives the prepared specifiers.
                _deviceContext.EditContext.AccessControl.BeginInitLock(
                    _deviceNodeSpecifier,
                    null,
                    asyncResult => InitLockCompleted(asyncResult, writeSpecifiers, continuation),
                    null);
            }
            catch (Exception exception)
            {
                // No lock is held yet, so the completion only releases the reference and
                // continues.
                Trace(TraceEventTypes.Error, "Failed to acquire the lock to write the displayed range of axis {0}. Exception: {1}", _name, exception);
                WriteViewMinViewMaxCompleted(continuation);
            }
        }

        private uDTMList<WriteSpecifier> CreateViewMinViewMaxWriteSpecifiers()
        {
            var writeSpecifiers = new uDTMList<WriteSpecifier>();
            var displayedRange = _axis.DisplayedRange;
            if (displayedRange == null)
            {
                return writeSpecifiers;
            }

            // Each bound is added only when both its node path and its value are present, so one
            // end can be written without the other. For example, a minimum path with zoom minimum
            // 2.5 and no maximum path gives a single DoubleValue write.
            AddWriteSpecifier(writeSpecifiers, displayedRange.NodePathViewMinimum, _axisZoomMinValue);
            AddWriteSpecifier(writeSpecifiers, displayedRange.NodePathViewMaximum, _axisZommMaxValue);
            return writeSpecifiers;
        }

        private void AddWriteSpecifier(uDTMList<WriteSpecifier> writeSpecifiers, string nodePath, double? value)
        {
            if (string.IsNullOrEmpty(nodePath) || !value.HasValue)
            {
                return;
            }

            writeSpecifiers.Add(new WriteSpecifier(new NodeSpecifier(nodePath, _rendererState.Context == Context.Online), new DoubleValue(value.Value)));
        }

        private void InitLockCompleted(IAsyncResult asyncResult, uDTMList<WriteSpecifier> writeSpecifiers, Action continuation)
        {
            // The rest of the chain is posted to the renderer's dispatcher rather than run on the
            // callback's thread.
            _rendererState.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    try
                    {
                        _deviceContext.EditContext.AccessControl.EndInitLock(asyncResult);
                    }
                    catch (Exception exception)
                    {
                        // EndInitLock failed, so _deviceIsLocked is still false and no unlock is
                        // attempted.
                        Trace(TraceEventTypes.Error, "Failed to acquire the lock to write the displayed range of axis {0}. Exception: {1}", _name, exception);
                        WriteViewMinViewMaxCompleted(continuation);
                        return;
                    }

                    try
                    {
                        // Set before BeginWrite so that if BeginWrite throws, the completion below
                        // still releases the lock.
                        _deviceIsLocked = true;
                        // The write completion goes to WriteCompleted, which ends the chain.
                        _deviceContext.EditContext.DeviceModel.BeginWrite(
                            writeSpecifiers,
                            true,
                            writeAsyncResult => WriteCompleted(writeAsyncResult, continuation),
                            null);
                    }
                    catch (Exception exception)
                    {
                        Trace(TraceEventTypes.Error, "Failed to write the displayed range of axis {0}. Exception: {1}", _name, exception);
                        WriteViewMinViewMaxCompleted(continuation);
                    }
                }));
        }

        private void WriteCompleted(IAsyncResult asyncResult, Action continuation)
        {
            _rendererState.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    try
                    {
                        var writeResults = _deviceContext.EditContext.DeviceModel.EndWrite(asyncResult);
                        foreach (var writeResult in writeResults)
                        {
                            // A result counts as failed if it is missing, if its code is not good,
                            // or if it carries an error text even with a good code. Each failure
                            // is traced and the loop goes on; nothing is retried.
                            if (writeResult == null
                                || !writeResult.ResultCode.IsGood()
                                || (writeResult.InnerErrorInfo != null && writeResult.InnerErrorInfo.ErrorText != null && writeResult.InnerErrorInfo.ErrorText.Text != null))
                            {
                                Trace(TraceEventTypes.Error, "Failed to write the displayed range of axis {0}. Result: {1}", _name, writeResult == null ? null : (object)writeResult.ResultCode);
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        Trace(TraceEventTypes.Error, "Failed to write the displayed range of axis {0}. Exception: {1}", _name, exception);
                    }

                    // This call sits outside the try, so the lock and reference are released and
                    // the continuation runs whether EndWrite succeeded, reported failures or
                    // threw.
                    WriteViewMinViewMaxCompleted(continuation);
                }));
        }

        private void WriteViewMinViewMaxCompleted(Action continuation)
        {
            // The order is: unlock, then release the reference, then continue. The continuation
            // does not wait for the asynchronous unlock to finish.
            UnlockDeviceIfLocked();
            _deviceContext.ReleaseReference();
            continuation();
        }

        private void UnlockDeviceIfLocked()
        {
            if (!_deviceIsLocked)
            {
                return;
            }

            try
            {
                // Cleared before BeginExitLock, so a second call cannot release the lock twice,
                // even if BeginExitLock throws.
                _deviceIsLocked = false;
                _deviceContext.EditContext.AccessControl.BeginExitLock(
                    _deviceNodeSpecifier,
                    asyncResult =>
                    {
                        try
                        {
                            _deviceContext.EditContext.AccessControl.EndExitLock(asyncResult);
                        }
                        catch (Exception exception)
                        {
                            // An unlock failure is reported to the renderer rather than traced,
                            // and it has no effect on the continuation.
                            _rendererState.RaiseUnhandledExceptionEvent(this, new UnhandledExceptionEventArgs(exception, false));
                        }
                    },
                    null);
            }
            catch (Exception exception)
            {
                _rendererState.RaiseUnhandledExceptionEvent(this, new UnhandledExceptionEventArgs(exception, false));
            }
        }

        #endregion
    }
}
