using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;

namespace Fdi.Ui.ViewModel.Chart
{
    /// <summary>
    /// The view model for a <see cref="IWaveformCoordinateViewModel{IWaveformElementViewModel,IWaveformElementViewModel}"/>
    /// The two instances refer to two server settings, the source elements.
    /// The x and y source elements are either both single elements or both within a vector.
    /// They cannot be mixed, such as x as single element and y within a vector.
    /// If both x and y source elements are vector elements, a single instance of WaveformElementViewModel
    /// has a reference to the waveform, waveform's x and y coordinates are then represented by two instances
    /// of <see cref="WaveformCoordinateViewModel"/> that contain instances of this type.
    /// </summary>
    internal class WaveformElementViewModel : ViewModelBase, IWaveformElementViewModel
    {
        #region fields
        /// <summary>
        /// _serverValue holds the last server value after scaling. CurrentValue and DisplayValue
        /// are reset to it whenever a change is undone.
        /// </summary>
        private double _serverValue;
        private double _currentValue;
        private string _displayValue;
        private readonly WaveformViewModel _waveformViewModel;
        private WaveformVectorElementT _waveformVectorElement;
        private readonly double? _scalingFactor;
        private readonly ValuesIndex _valuesIndex;
        private ModificationState _modificationState;
        #endregion

        internal WaveformElementViewModel(WaveformVectorElementT waveformVectorElement, WaveformViewModel waveformViewModel,
            ValuesIndex valuesIndex, IUidRendererState rendererState)
            : base(rendererState)
        {
            _waveformViewModel = waveformViewModel;
            _valuesIndex = valuesIndex;
            // The factor is read only here. Later Update calls replace the element settings but
            // keep this factor. A factor of 0 or 1, or none at all, means values pass through
            // unscaled.
            _scalingFactor = waveformVectorElement.ScalingFactorSpecified ? (double?)waveformVectorElement.ScalingFactor : null;
            Update(waveformVectorElement);
        }

        /// <summary>
        /// Layouts of any other type are ignored after the base update, so the element keeps its
        /// previous settings.
        /// </summary>
        internal override void Update(object updatedLayout)
        {
            base.Update(updatedLayout);
            var element = updatedLayout as WaveformVectorElementT;
            if (element == null) {
                return;
            }
            Update(element);
        }
        private void Update(WaveformVectorElementT waveformVectorElement)
        {
            _waveformVectorElement = waveformVectorElement;
            OnPropertyChanged("Handling");
            OnPropertyChanged("IsReadOnly");
            OnPropertyChanged("Background");
        }

        #region implementation of IWaveformElementViewModel

        public HandlingT Handling {
            get {
                // A read-only waveform makes every element read-only, whatever the element's own
                // handling says.
                if (_waveformViewModel.Handling == HandlingT.ro) {
                    return HandlingT.ro;
                } else {
                    return _waveformVectorElement.Handling;
                }
            }
        }

        public bool IsReadOnly {
            get {
                return Handling == HandlingT.ro;
            }
        }

        public Brush Background {
            get {
                if (IsReadOnly) {
                    return SystemColors.ControlBrush;
                } else {
                    return Brushes.White;
                }
            }
        }

        public double CurrentValue {
            get => _currentValue;
            set {
                _currentValue = value;
                OnPropertyChanged("CurrentValue");
            }
        }

        public string DisplayValue {
            get => _displayValue;
            set {
                _displayValue = value;
                OnPropertyChanged("DisplayValue");
            }
        }

        public ModificationState ModificationState {
            get { return _modificationState; }
            private set {
                _modificationState = value;
                OnPropertyChanged("ModificationState");
            }
        }

        public bool IsUpdatingServerValue { get; private set; }

        #endregion


        /// <summary>
        /// Null, empty or unparseable text gives null rather than an exception. NumberStyles.Float
        /// allows a sign, a decimal point and an exponent but no group separators. With a '.'
        /// decimal culture, "1.5e3" gives 1500 and "1,500" gives null.
        /// </summary>
        public double? ParseValue(string text)
        {
            if (String.IsNullOrEmpty(text)) {
                return null;
            }
            double result;
            if (double.TryParse(text, NumberStyles.Float, CurrentCulture, out result)) {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Prepare the modification of the corresponding server value.
        /// The continuation must be called with <code>exception == null</code>
        /// if the modification can proceed, or <code>exception != null</code>
        /// otherwise.
        /// If all goes well, this method should be immediately called again,
        /// such as when the user starts changing the value:
        /// <code>viewModel.PrepareModification(result => {})</code>.
        /// If, then the user cancels the change, such as by closing the dialog,
        /// FailModification must be invoked.
        /// If the user confirms the changed value, CompleteModification
        /// should be invoked.
        /// The method CompleteModification must always be invoked after all
        /// other <code>Prepare/Fail/CompleteModification</code> methods, whether
        /// by the user or internally.
        /// <para/>
        /// Thus, the order of method calls should be
        /// { P F|C }+
        /// </summary>
        /// <param name="coordinate">Must always be <see cref="Coordinate.None"/></param>
        /// <param name="continuation"></param>
        public void PrepareModification(Coordinate coordinate, Action<Exception> continuation)
        {
            // Failures are reported only through the continuation and never thrown, so a null
            // continuation is replaced to keep every path callable.
            if (continuation == null) {
                continuation = ex => {};
            }
            if (coordinate != Coordinate.None) {
                UndoChanges();
                ModificationState = ModificationState.ModificationFailed;
                continuation(new InvalidDataException(string.Format("Coordinate value {0} is not allowed for WaveformElementViewModel. It must be Coordinate.None.", coordinate)));
                return;
            }
            // This flag is set while CurrentValue or DisplayValue is pushed from inside this
            // class. A PropertyChanged handler that starts an edit in reaction to that push is
            // rejected here.
            if (IsUpdatingServerValue) {
                UndoChanges();
                ModificationState = ModificationState.ModificationFailed;
                continuation(new InvalidOperationException("PrepareModification must not be called while the server value is being updated."));
                return;
            }
            // ModificationFailed is accepted as a start state so that an edit can be retried after
            // a failure.
            if (_modificationState != ModificationState.None && _modificationState != ModificationState.ModificationFailed) {
                UndoChanges();
                ModificationState = ModificationState.ModificationFailed;
                continuation(new InvalidOperationException("PrepareModification is only allowed in either ModificationState.None or ModificationState.ModificationFailed"));
                return;
            }
            // The element becomes pending only once the waveform, and through it the graph, has
            // accepted. On rejection the shown value is reverted before the caller is told.
            _waveformViewModel.PrepareModification(ex => {
                ModificationState = ex == null ? ModificationState.ModificationPending : ModificationState.ModificationFailed;
                if (ModificationState == ModificationState.ModificationFailed) {
                    UndoChanges();
                }
                continuation(ex);
            });
        }

        /// <summary>
        /// Fail a modification.
        /// FailModification is only allowed in <see cref="ModificationState.ModificationPending"/>,
        /// otherwise an <see cref="InvalidOperationException"/> is thrown.
        /// </summary>
        public void FailModification()
        {
            // Unlike Prepare and Complete, a call in the wrong state throws instead of reporting
            // through a continuation.
            if (_modificationState != ModificationState.ModificationPending) {
                throw new InvalidOperationException("FailModification is only allowed in ModificationState.ModificationPending");
            }
            _waveformViewModel.FailModification();
            UndoChanges();
            ModificationState = ModificationState.ModificationFailed;
        }

        /// <summary>
        /// Completes a modification of the server value.
        /// Completing the modification is only allowed if the ModificationState is
        /// set to <see cref="ModificationState.ModificationPending"/>.
        /// The coordinate must be <see cref="Coordinate.None"/>, otherwise an
        /// <see cref="InvalidDataException"/> is passed to the continuation.
        /// The continuation is always called, passing the exception if one has occurred.
        /// At the time continuation is called the ModificationState is already corrected.
        /// </summary>
        /// <param name="coordinate">Must be Coordinate.None</param>
        /// <param name="newValue">The new value</param>
        /// <param name="continuation">The continuation which is always executed, even if an exception has occured</param>
        public void CompleteModification(Coordinate coordinate, double newValue, Action<Exception> continuation)
        {
            if (continuation == null) {
                continuation = exception => {};
            }
            if (coordinate != Coordinate.None) {
                ModificationState = ModificationState.ModificationFailed;
                UndoChanges();
                _waveformViewModel.FailModification();
                continuation(new System.IO.InvalidDataException(string.Format("Coordinate value {0} is not allowed for WaveformElementViewModel. It must be Coordinate.None.", coordinate)));
                return;
            }
            if (_modificationState != ModificationState.ModificationPending) {
                ModificationState = ModificationState.ModificationFailed;
                UndoChanges();
                _waveformViewModel.FailModification();
                continuation(new System.InvalidOperationException("CompleteModification is only allowed in ModificationState.ModificationPending."));
                return;
            }
            // The new value must be stored before the waveform is asked to complete. The waveform
            // reads CurrentUnscaledValue of all elements synchronously when it builds the data to
            // write. DisplayValue is not touched here.
            ModificationState = ModificationState.CompletingModification;
            SetCurrentValue(newValue);
            _waveformViewModel.CompleteModification(_valuesIndex, ex => OnModificationCompletion(continuation, ex));
        }

        /// <summary>
        /// The state is settled before the continuation runs. The caller sees None on success, or
        /// ModificationFailed with the server value restored.
        /// </summary>
        private void OnModificationCompletion(Action<Exception> continuation, Exception exception)
        {
            if (exception != null) {
                UndoChanges();
                ModificationState = ModificationState.ModificationFailed;
            } else {
                ModificationState = ModificationState.None;
            }
            continuation(exception);
        }

        private void UndoChanges()
        {
            ProcessServerValue();
        }

        /// <summary>
        /// Converts the edited value back to the server's scale. With a factor of 4, a CurrentValue
        /// of 10 gives 2.5. Excluding a factor of zero keeps this from dividing by zero.
        /// </summary>
        internal double CurrentUnscaledValue {
            get {
                if (_scalingFactor.HasValue &&
                    _scalingFactor.Value != 0 &&
                    _scalingFactor.Value != 1) {
                    try {
                        return (1d / _scalingFactor.Value) * _currentValue;
                    }
                    catch (Exception) {
                        // overflow may occur in calculation
                        return double.NaN;
                    }
                }
                return _currentValue;
            }
        }

        /// <summary>
        /// Takes a raw server value, scales it for display and overwrites any edit in progress.
        /// With a factor of 4, an unscaled 2.5 becomes 10.
        /// </summary>
        internal void UpdateValue(double unscaledValue)
        {
            if (_scalingFactor.HasValue &&
                _scalingFactor.Value != 0 &&
                _scalingFactor.Value != 1) {
                _serverValue = _scalingFactor.Value * unscaledValue;
            } else {
                _serverValue = unscaledValue;
            }
            ProcessServerValue();
        }

        private void ProcessServerValue()
        {
            SetCurrentValue(_serverValue);
            SetDisplayValue(_serverValue.ToString(CurrentCulture));
        }

        /// <summary>
        /// IsUpdatingServerValue is true only while the setter and its PropertyChanged handlers
        /// run. Handlers can therefore tell a value set by this class from one set through the
        /// public setter.
        /// </summary>
        private void SetCurrentValue(double newValue)
        {
            IsUpdatingServerValue = true;
            CurrentValue = newValue;
            IsUpdatingServerValue = false;
        }
        private void SetDisplayValue(string newValue)
        {
            IsUpdatingServerValue = true;
            DisplayValue = newValue;
            IsUpdatingServerValue = false;
        }
    }
}
