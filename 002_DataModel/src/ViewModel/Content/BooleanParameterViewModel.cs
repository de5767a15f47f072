/*
 * Holds a nullable boolean parameter value. Values sent by the server arrive through
 * ValueUpdatedByServer and are exposed through CurrentValue, which reads as null while the
 * HideValue display option is set; a change of display options re-raises the CurrentValue
 * notification so bound views read it again under the new flag.
 */
using Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui.ViewModel.Content
{
    internal sealed class BooleanParameterViewModel : ParameterViewModelBase, IBooleanParameterViewModel
    {
        private bool? _currentValue;

        internal BooleanParameterViewModel(ParameterT uidParameter, DeviceContext deviceContext, Layout.LayoutViewModelBase parentLayoutViewModel, IUidRendererState rendererState,
            bool isParameterInputRequest)
            : base(uidParameter, deviceContext, parentLayoutViewModel, rendererState, isParameterInputRequest)
        {
        }

        public bool? CurrentValue
        {
            get
            {
                // HideValue only masks the stored value without clearing it, so turning the flag
                // off shows the last value again.
                return DisplayOptions.HasFlag(DisplayOptions.HideValue) ? (bool?)null : _currentValue;
            }
            set
            {
                _currentValue = value;
                OnPropertyChanged(nameof(CurrentValue));
            }
        }

        protected override void ValueUpdatedByServer(object serverValue)
        {
            // A null from the server clears the value, while a value of any other non-bool type is
            // only traced and leaves the previous value in place.
            if (serverValue == null)
            {
                CurrentValue = null;
            }
            else if (serverValue is bool)
            {
                CurrentValue = (bool)serverValue;
            }
            else
            {
                Trace(TraceEventTypes.Error, "Parameter value recevied with invalid type. Expected Type :bool. Actual Type: " + serverValue.GetType());
            }
        }

        protected override void OnDisplayOptionsChanged()
        {
            base.OnDisplayOptionsChanged();
            OnPropertyChanged(nameof(CurrentValue));
        }
    }
}
