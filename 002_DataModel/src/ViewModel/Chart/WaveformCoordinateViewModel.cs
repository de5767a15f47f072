/*
 * Holds the editable X and Y values of one point of a vector waveform, or of a keypoint, and runs
 * the edit protocol for either axis against the owning WaveformViewModel. Server values arrive
 * through UpdateXValue/UpdateYValue, are multiplied by the element's scaling factor and pushed
 * into the bound X/Y values and display strings; UnscaledXValue/UnscaledYValue divide back. An
 * edit goes PrepareModification, then FailModification or CompleteModification, forwarding to the
 * waveform while _modifiedCoordinate tracks the edited axis and ModificationState tracks progress.
 * Most failure paths restore that axis from its last server value through UndoChanges. Read-only
 * handling and background follow the waveform's handling before the element's.
 */
using Fdi.Ui.DataModel;
using System;
using Fdi.Ui.Presentation;

namespace Fdi.Ui.ViewModel.Chart
{
    /// <summary>
    /// The view model for a coordinate of a keypoint or a waveform element when both in a vector.
    /// Visually it corresponds to a combination of two <see cref="IWaveformElementViewModel"/> instances.
    /// </summary>
    internal class WaveformCoordinateViewModel : ViewModelBase, IWaveformCoordinateViewModel
    {
        #region fields
        /// <summary>
        /// Owning waveform; its Handling overrides each element's handling, and it receives the
        /// Prepare/Fail/CompleteModification calls forwarded from here.
        /// </summary>
        private readonly WaveformViewModel _waveformViewModel;

        /// <summary>
        /// Last values received from the server, already scaled; UndoChanges restores from these. A
        /// completed edit does not change them, only UpdateXValue/UpdateYValue do.
        /// </summary>
        private double _xServerValue;
        private double _yServerValue;
        /// <summary>
        /// Values bound to the view; they differ from the server values while an edit is in flight.
        /// </summary>
        private double _xCurrentValue;
        private double _yCurrentValue;
        private string _xDisplayValue;
        private string _yDisplayValue;
        /// <summary>
        /// Read once in the constructor and null when the element specifies no factor; later calls
        /// to UpdateWaveformCoordinate do not change them.
        /// </summary>
        private readonly double? _xScalingFactor;
        private readonly double? _yScalingFactor;
        /// <summary>
        /// Selects KeypointX/KeypointY instead of X/Y as the index passed to the waveform.
        /// </summary>
        private readonly bool _isKeypoint;
        private WaveformVectorElementT _xElementT;
        private WaveformVectorElementT _yElementT;
        /// <summary>
        /// Axis being edited between a successful PrepareModification and the end of the edit; null
        /// when no edit is open.
        /// </summary>
        private Coordinate? _modifiedCoordinate;
        private ModificationState _modificationState;

        #endregion

        /// <summary>
        /// X, Y and the display strings stay at 0 and null until UpdateXValue/UpdateYValue is
        /// called.
        /// </summary>
        internal WaveformCoordinateViewModel(WaveformVectorElementT xElementT, WaveformVectorElementT yElementT,
            WaveformViewModel waveformViewModel, bool isKeypoints, IUidRendererState rendererState)
            : base(rendererState)
        {
            _waveformViewModel = waveformViewModel;
            _isKeypoint = isKeypoints;
            _xScalingFactor = xElementT.ScalingFactorSpecified ? (double?)xElementT.ScalingFactor : null;
            _yScalingFactor = yElementT.ScalingFactorSpecified ? (double?)yElementT.ScalingFactor : null;
            UpdateWaveformCoordinate(xElementT, yElementT);
        }

        /// <summary>
        /// Replaces the source elements and raises change notifications for every property derived
        /// from their handling; X, Y and the display values are left untouched.
        /// </summary>
        internal void UpdateWaveformCoordinate(WaveformVectorElementT xElementT, WaveformVectorElementT yElementT)
        {
            _xElementT = xElementT;
            _yElementT = yElementT;
            OnPropertyChanged("XHandling");
            OnPropertyChanged("YHandling");
            OnPropertyChanged("IsXReadOnly");
            OnPropertyChanged("IsYReadOnly");
            OnPropertyChanged("XBackground");
            OnPropertyChanged("YBackground");
        }

        #region implementation of IWaveformCoordinateViewModel

        /// <summary>
        /// A read-only waveform makes both axes read-only whatever the element says; otherwise the
        /// element's own handling applies.
        /// </summary>
        public HandlingT XHandling {
            get {
                if (_waveformViewModel.Handling == HandlingT.ro) {
                    return HandlingT.ro;
                } else {
                    return _xElementT.Handling;
                }
            }
        }
        public HandlingT YHandling {
            get {
                if (_waveformViewModel.Handling == HandlingT.ro) {
                    return HandlingT.ro;
                } else {
                    return _yElementT.Handling;
                }
            }
        }

        public bool IsXReadOnly {
            get {
                return XHandling == HandlingT.ro;
            }
        }
        public bool IsYReadOnly {
            get {
                return YHandling == HandlingT.ro;
            }
        }

        /// <summary>
        /// Read-only fields get the system control colour, editable ones white.
        /// </summary>
        public System.Windows.Media.Brush XBackground {
            get {
                if (IsXReadOnly) {
                    return System.Windows.SystemColors.ControlBrush;
                } else {
                    return System.Windows.Media.Brushes.White;
                }
            }
        }
        public System.Windows.Media.Brush YBackground {
            get {
                if (IsYReadOnly) {
                    return System.Windows.SystemColors.ControlBrush;
                } else {
                    return System.Windows.Media.Brushes.White;
                }
            }
        }

        /// <summary>
        /// The setter raises a change notification even when the value is unchanged, and touches
        /// neither the server value nor the display string.
        /// </summary>
        public double X {
            get => _xCurrentValue;
            set {
                _xCurrentValue = value;
                OnPropertyChanged("X");
            }
        }
        public double Y {
            get => _yCurrentValue;
            set {
                _yCurrentValue = value;
                OnPropertyChanged("Y");
            }
        }

        public string XDisplayValue {
            get => _xDisplayValue;
            set {
                _xDisplayValue = value;
                OnPropertyChanged("XDisplayValue");
            }
        }
        public string YDisplayValue {
            get => _yDisplayValue;
            set {
                _yDisplayValue = value;
                OnPropertyChanged("YDisplayValue");
            }
        }

        public ModificationState ModificationState {
            get { return _modificationState; }
            private set {
                _modificationState = value;
                OnPropertyChanged("ModificationState");
            }
        }

        /// <summary>
        /// True only while SetValue or SetDisplayValue is writing, so change handlers triggered by
        /// those writes see it set; PrepareModification refuses to start then.
        /// </summary>
        public bool IsUpdatingServerValue { get; private set; }

        /// <summary>
        /// Converts the current value back to server units by dividing by the scaling factor, e.g.
        /// factor 2 and X 10 give 5. No factor, or a factor of 0 or 1, returns X unchanged, so no
        /// division by zero happens.
        /// </summary>
        internal double UnscaledXValue {
            get {
                if (_xScalingFactor.HasValue &&
                    _xScalingFactor.Value != 0 &&
                    _xScalingFactor.Value != 1) {
                    try {
                        return (1d / _xScalingFactor.Value) * _xCurrentValue;
                    }
                    catch (Exception) {
                        // overflow may occur in calculation
                        return double.NaN;
                    }
                }
                return _xCurrentValue;
            }
        }
        internal double UnscaledYValue {
            get {
                if (_yScalingFactor.HasValue &&
                    _yScalingFactor.Value != 0 &&
                    _yScalingFactor.Value != 1) {
                    try {
                        return (1d / _yScalingFactor.Value) * _yCurrentValue;
                    } catch (Exception) {
                        // overflow may occur in calculation
                        return double.NaN;
                    }
                }
                return _yCurrentValue;
            }
        }

        /// <summary>
        /// Inverse of UnscaledXValue: factor 2 and an unscaled 5 give 10. The result becomes the
        /// baseline used by UndoChanges and is written to X and to its culture-formatted display
        /// string.
        /// </summary>
        internal void UpdateXValue(double unscaledValue)
        {
            if (_xScalingFactor.HasValue &&
                _xScalingFactor.Value != 0 &&
                _xScalingFactor.Value != 1) {
                _xServerValue = _xScalingFactor.Value * unscaledValue;
            } else {
                _xServerValue = unscaledValue;
            }
            SetValue(_xServerValue, _isKeypoint ? ValuesIndex.KeypointX : ValuesIndex.X);
            SetDisplayValue(_xServerValue.ToString(CurrentCulture), _isKeypoint ? ValuesIndex.KeypointX : ValuesIndex.X);
        }
        internal void UpdateYValue(double unscaledValue)
        {
            if (_yScalingFactor.HasValue &&
                _yScalingFactor.Value != 0 &&
                _yScalingFactor.Value != 1) {
                _yServerValue = _yScalingFactor.Value * unscaledValue;
            } else {
                _yServerValue = unscaledValue;
            }
            SetValue(_yServerValue, _isKeypoint ? ValuesIndex.KeypointY : ValuesIndex.Y);
            SetDisplayValue(_yServerValue.ToString(CurrentCulture), _isKeypoint ? ValuesIndex.KeypointY : ValuesIndex.Y);
        }

        #endregion





        #region implementation of IWaveformEditSupport

        /// <summary>
        /// Parses in the view's current culture, so the decimal separator follows it;
        /// NumberStyles.Float allows sign, exponent and surrounding white space but not group
        /// separators. Null, empty or unparseable text gives null instead of an exception.
        /// </summary>
        public double? ParseValue(string text)
        {
            if (string.IsNullOrEmpty(text)) {
                return null;
            }
            double result;
            if (double.TryParse(text, System.Globalization.NumberStyles.Float, CurrentCulture, out result)) {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Starts editing one axis. Each early rejection calls the continuation once with an
        /// exception; otherwise it is called from the waveform's callback after ModificationState
        /// is set.
        /// </summary>
        public void PrepareModification(Coordinate coordinate, Action<Exception> continuation)
        {
            // A null continuation becomes a no-op so later calls need no null checks.
            if (continuation == null) {
                continuation = ex => {
                };
            }
            // None is rejected before being recorded, so nothing is undone on this path.
            if (coordinate == Coordinate.None) {
                ModificationState = ModificationState.ModificationFailed;
                continuation(new System.IO.InvalidDataException(string.Format("Coordinate value {0} is not allowed for WaveformCoordinateViewModel.", coordinate)));
                return;
            }
            // Recorded before the following checks so their UndoChanges calls restore the
            // requested axis.
            _modifiedCoordinate = coordinate;
            // Refuses calls made from change handlers raised during SetValue or SetDisplayValue.
            if (IsUpdatingServerValue) {
                UndoChanges();
                ModificationState = ModificationState.ModificationFailed;
                continuation(new InvalidOperationException("PrepareModification must not be called while the server value is being updated."));
                return;
            }
            // A new edit may start only from None or ModificationFailed; ModificationPending or
            // CompletingModification mean an edit is still open.
            if (_modificationState != ModificationState.None && _modificationState != ModificationState.ModificationFailed) {
                UndoChanges();
                ModificationState = ModificationState.ModificationFailed;
                continuation(new InvalidOperationException("PrepareModification is not allowed before completing the current modification."));
                return;
            }
            _waveformViewModel.PrepareModification(ex => {
                // The waveform decides: a null exception moves to ModificationPending, any
                // exception to ModificationFailed with the axis restored and forgotten.
                ModificationState = ex == null ? ModificationState.ModificationPending : ModificationState.ModificationFailed;
                if (ModificationState == ModificationState.ModificationFailed) {
                    UndoChanges();
                    _modifiedCoordinate = null;
                }
                continuation(ex);
            });
        }

        /// <summary>
        /// Cancels a pending edit; any other state throws instead of reporting through a
        /// continuation.
        /// </summary>
        public void FailModification()
        {
            if (_modificationState != ModificationState.ModificationPending) {
                throw new InvalidOperationException("FailModification is only allowed in ModificationState.ModificationPending");
            }
            CompleteModificationFailed();
        }

        /// <summary>
        /// Finishes the pending edit of the axis recorded by PrepareModification. A wrong state,
        /// Coordinate.None or a different axis each end the edit as failed, tell the waveform, and
        /// pass an exception to the continuation.
        /// </summary>
        public void CompleteModification(Coordinate coordinate, double newValue, Action<Exception> continuation)
        {
            if (continuation == null) {
                continuation = exception => {
                };
            }
            if (_modificationState != ModificationState.ModificationPending) {
                CompleteModificationFailed();
                continuation(new System.InvalidOperationException("CompletionModification is not allowed prior PreparingModificaiton."));
                return;
            }
            if (coordinate == Coordinate.None) {
                CompleteModificationFailed();
                continuation(new System.IO.InvalidDataException(string.Format("Coordinate value {0} is not allowed for WaveformCoordinateViewModel.", coordinate)));
                return;
            }
            // _modifiedCoordinate has a value here because ModificationPending is only reached
            // through PrepareModification's success callback, which keeps it recorded.
            if (_modifiedCoordinate.Value != coordinate) {
                CompleteModificationFailed();
                continuation(new System.InvalidOperationException(string.Format("CompletionModification invoked with invalid coordinate. Expected: {0}. Actual:{1}", _modifiedCoordinate.Value, coordinate)));
                return;
            }
            var index = (coordinate == Coordinate.X) ?
                (_isKeypoint ? ValuesIndex.KeypointX : ValuesIndex.X) :
                (_isKeypoint ? ValuesIndex.KeypointY : ValuesIndex.Y);
            // Only the bound value changes before the waveform is asked to complete; the server
            // value and display string stay as they were.
            ModificationState = ModificationState.CompletingModification;
            SetValue(newValue, index);
            // The waveform gets the index of the edited axis, e.g. KeypointY for a keypoint's Y.
            _waveformViewModel.CompleteModification(index, exception => OnModificationCompletion(continuation, exception));
        }

        /// <summary>
        /// Runs when the waveform reports the outcome. Failure restores the axis before clearing
        /// _modifiedCoordinate, which UndoChanges reads; success keeps the new value. The state is
        /// final before the continuation runs.
        /// </summary>
        private void OnModificationCompletion(Action<Exception> continuation, Exception exception)
        {
            if (exception != null) {
                UndoChanges();
                _modifiedCoordinate = null;
                ModificationState = ModificationState.ModificationFailed;
            } else {
                _modifiedCoordinate = null;
                ModificationState = ModificationState.None;
            }
            continuation(exception);
        }

        /// <summary>
        /// Shared failure path: restore first, since UndoChanges needs _modifiedCoordinate, then
        /// notify the waveform and clear the axis.
        /// </summary>
        private void CompleteModificationFailed()
        {
            UndoChanges();
            _waveformViewModel.FailModification();
            _modifiedCoordinate = null;
            ModificationState = ModificationState.ModificationFailed;
        }

        /// <summary>
        /// Restores the recorded axis, both value and display string, from its last server value.
        /// With no recorded axis the comparison with Coordinate.X is false, so the Y axis is
        /// restored.
        /// </summary>
        private void UndoChanges()
        {
            var valueIndex = _modifiedCoordinate == Coordinate.X ?
                (_isKeypoint ? ValuesIndex.KeypointX : ValuesIndex.X) :
                (_isKeypoint ? ValuesIndex.KeypointY : ValuesIndex.Y);

            if (valueIndex == ValuesIndex.X || valueIndex == ValuesIndex.KeypointX) {
                SetValue(_xServerValue, valueIndex);
                SetDisplayValue(_xServerValue.ToString(CurrentCulture), valueIndex);
            } else {
                SetValue(_yServerValue, valueIndex);
                SetDisplayValue(_yServerValue.ToString(CurrentCulture), valueIndex);
            }
        }

        /// <summary>
        /// Sets IsUpdatingServerValue around the write so handlers of the X/Y change notification
        /// can tell a programmatic write from a user edit.
        /// </summary>
        private void SetValue(double newValue, ValuesIndex valuesIndex)
        {
            IsUpdatingServerValue = true;
            if (valuesIndex == ValuesIndex.X || valuesIndex == ValuesIndex.KeypointX) {
                X = newValue;
            } else {
                Y = newValue;
            }
            IsUpdatingServerValue = false;
        }

        /// <summary>
        /// Writes the field directly and raises its notification under the same
        /// IsUpdatingServerValue guard as SetValue.
        /// </summary>
        private void SetDisplayValue(string newValue, ValuesIndex valuesIndex)
        {
            IsUpdatingServerValue = true;
            if (valuesIndex == ValuesIndex.X || valuesIndex == ValuesIndex.KeypointX) {
                _xDisplayValue = newValue;
                OnPropertyChanged("XDisplayValue");
            } else {
                _yDisplayValue = newValue;
                OnPropertyChanged("YDisplayValue");
            }
            IsUpdatingServerValue = false;
        }

        #endregion

    }
}
