/*
 * Shows an unsigned integer parameter as a set of labelled bit masks. Layout updates rebuild one
 * BitEnumerationItemViewModel per item in the parameter's UI template and then replay the stored
 * value, so each item's checked state and the display text are recomputed against the new list.
 * Server values arrive through ValueUpdatedByServer and flow into CurrentValue, whose setter
 * drives UpdateBitsState and SetDisplayVlaue. Changes to display options re-run the bit update, so
 * a hidden value shows every bit as unknown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui.ViewModel.Content
{
    internal sealed class BitEnumerationViewModel : ParameterViewModelBase, IBitEnumerationViewModel
    {
        /// <summary>
        /// Raw value from the server; the CurrentValue getter masks it when values are hidden, but
        /// this field stays intact.
        /// </summary>
        private ulong? _currentValue;
        private string _displayValue;
        private BitEnumerationItemViewModel[] _bitEnumDescriptions;

        private readonly IUidRendererState _rendererState;

        internal BitEnumerationViewModel(Fdi.Ui.DataModel.ParameterT uidParameter, DeviceContext deviceContext,
            Fdi.Ui.ViewModel.Layout.LayoutViewModelBase parentLayoutViewModel, Fdi.Ui.Presentation.IUidRendererState rendererState, bool isParameterInputRequest)
            : base(uidParameter, deviceContext, parentLayoutViewModel, rendererState, isParameterInputRequest)
        {
            _rendererState = rendererState;
            // Without a UI template there are no items to build, so the item array stays null
            // until a later layout update.
            if (uidParameter.UITemplate == null)
            {
                return;
            }

            Update(uidParameter);
        }

        internal override void Update(object updatedLayout)
        {
            base.Update(updatedLayout);
            ParameterT parameter;
            if (!ValidateLayoutUpdate(updatedLayout, out parameter))
            {
                return;
            }

            Update(parameter);
        }

        /// <summary>
        /// Called from the constructor and from Update(object) once the layout has passed
        /// validation.
        /// </summary>
        private void Update(Fdi.Ui.DataModel.ParameterT parameter)
        {
            var bitEnumList = parameter.UITemplate.Item as BitEnumerationItemListT;
            // A missing list or item array clears the items rather than keeping stale ones, and
            // BitEnumDescriptions then returns null.
            if (bitEnumList == null || bitEnumList.BitEnumerationItem == null)
            {
                Trace(TraceEventTypes.Warning, "Layout information with empty bit-enumerations recevied.");
                _bitEnumDescriptions = null;
            }
            else
            {
                _bitEnumDescriptions = new BitEnumerationItemViewModel[bitEnumList.BitEnumerationItem.Length];
                for (int i = 0; i < _bitEnumDescriptions.Length; i++)
                {
                    var bitEnum = bitEnumList.BitEnumerationItem[i];
                    _bitEnumDescriptions[i] = new BitEnumerationItemViewModel(_rendererState)
                    {
                        Value = bitEnum.Value,
                        Description = bitEnum.Label,
                        Help = bitEnum.Help
                    };
                }
            }

            OnPropertyChanged("BitEnumDescriptions");

            // With exactly one bit and no visible label, that item's own label and help stand in
            // for the parameter's.
            if (_bitEnumDescriptions?.Length == 1 && !IsLabelVisible)
            {
                Label = _bitEnumDescriptions[0].Description;
                Help = _bitEnumDescriptions[0].Help;
            }

            // Replays the stored value so the new items get checked states, with
            // IsUpdatingServerValue set just as for a real server update.
            IsUpdatingServerValue = true;
            ValueUpdatedByServer(_currentValue);
            IsUpdatingServerValue = false;
        }

        public ulong? CurrentValue
        {
            get
            {
                if (this.DisplayOptions.HasFlag(DisplayOptions.HideValue))
                {
                    return null;
                }

                return _currentValue;
            }

            set
            {
                _currentValue = value;
                OnPropertyChanged("CurrentValue");
                UpdateBitsState();
                SetDisplayVlaue();
            }
        }

        public string DisplayValue
        {
            get
            {
                if (this.DisplayOptions.HasFlag(DisplayOptions.HideValue))
                {
                    return string.Empty;
                }

                return _displayValue;
            }

            private set
            {
                _displayValue = value;
                OnPropertyChanged("DisplayValue");
            }
        }

        public IEnumerable<IBitEnumerationItemViewModel> BitEnumDescriptions
        {
            get
            {
                return _bitEnumDescriptions;
            }
        }

        /// <summary>
        /// Null clears the value. Only a boxed ulong is accepted; any other type, such as a boxed
        /// int, fails the cast, is traced as an error and leaves the current value unchanged.
        /// </summary>
        protected override void ValueUpdatedByServer(object newValue)
        {
            if (newValue == null)
            {
                CurrentValue = null;
                return;
            }

            var longValue = newValue as ulong?;
            if (longValue == null)
            {
                Trace(TraceEventTypes.Error, "Parameter value recevied with invalid type. Expected Type :ulong. Actual Type: "
                    + newValue.GetType()?.ToString());
                return;
            }

            CurrentValue = longValue.Value;
        }

        protected override void OnDisplayOptionsChanged()
        {
            base.OnDisplayOptionsChanged();
            OnPropertyChanged("CurrentValue");
            OnPropertyChanged("DisplayValue");
            UpdateBitsState();
        }

        /// <summary>
        /// Reads the CurrentValue property rather than the field, so while HideValue is set every
        /// bit becomes null.
        /// </summary>
        private void UpdateBitsState()
        {
            if (BitEnumDescriptions == null)
            {
                return;
            }

            foreach (var bit in BitEnumDescriptions)
            {
                // For a ChangeState not listed here the item keeps its previous state.
                switch (ChangeState)
                {
                    case ChangeState.None:
                    case ChangeState.Pending:
                    case ChangeState.WriteFailed:
                    case ChangeState.Written:
                        // A bit is checked only when all of its mask bits are set: value 0x06 with
                        // mask 0x02 gives true, with mask 0x05 gives 0x04 and so false; a zero
                        // mask is always true.
                        bit.CheckedState = CurrentValue != null ? ((CurrentValue & bit.Value) == bit.Value) : (bool?)null;
                        break;
                }
            }
        }

        /// <summary>
        /// Works from the field, not the property, so the text is built even while hidden; the
        /// DisplayValue getter hides it.
        /// </summary>
        private void SetDisplayVlaue()
        {
            if (_currentValue == null)
            {
                DisplayValue = string.Empty;
                return;
            }

            // A single bit reads as the localized on or off text; otherwise the whole value shows
            // in uppercase hex, for example 255 as 0xFF.
            if (_bitEnumDescriptions != null && _bitEnumDescriptions.Count() == 1)
            {
                DisplayValue = ((_bitEnumDescriptions[0].Value & _currentValue.Value) == _bitEnumDescriptions[0].Value) ?
                    GetLocalizedString(Fdi.Ui.View.ResourceKey.BitEnumerationOnTextKey) : GetLocalizedString(Fdi.Ui.View.ResourceKey.BitEnumerationOffTextKey);
            }
            else
            {
                DisplayValue = "0x" + _currentValue.Value.ToString("X");
            }
        }
    }
}
