/*
 * Presents an enumeration parameter as a list of labelled items plus the selected item. Items come
 * from the layout's UITemplate, and server values arrive as ulong and are matched to an item by
 * Value. When no item matches, a synthetic item labelled with the hex value and the localized
 * unknown text is appended to a copy of the list so the selection can still be shown. Once a known
 * value is selected again, the shown list goes back to the layout items. Layout updates rebuild
 * both lists and then re-apply the current selection.
 */
using System.Collections.Generic;
using System.Linq;
using Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui.ViewModel.Content
{
    internal sealed class EnumerationViewModel : ParameterViewModelBase, IEnumerationViewModel
    {
        /// <summary>
        /// The shown list: either the same array as _enumerationsFromUid, or a copy of it with one
        /// synthetic item appended.
        /// </summary>
        private IEnumerable<EnumerationItemT> _enumerations;
        private IEnumerable<EnumerationItemT> _enumerationsFromUid;
        private EnumerationItemT _currentValue;

        private readonly string _unknownEnumerationHelpText;

        internal EnumerationViewModel(ParameterT uidParameter, DeviceContext deviceContext, Layout.LayoutViewModelBase parentLayoutViewModel, IUidRendererState rendererState,
            bool isParameterInputRequest)
            : base(uidParameter, deviceContext, parentLayoutViewModel, rendererState, isParameterInputRequest)
        {
            _unknownEnumerationHelpText = this.GetLocalizedString(View.ResourceKey.UnknownEnumerationTextKey);
            // Fills both lists before any server value can arrive, so the selection lookup never
            // sees null lists.
            Update(uidParameter);
        }

        internal override void Update(object updatedLayout)
        {
            ParameterT parameter;
            if (!ValidateLayoutUpdate(updatedLayout, out parameter))
            {
                return;
            }
            Update(parameter);
            // Brackets the re-selection so it is flagged as a server update.
            IsUpdatingServerValue = true;
            if (_currentValue != null)
            {
                // Update enumerations list. Also retain selected item.
                ValueUpdatedByServer(_currentValue.Value);
            }
            else
            {
                // With no selection, only the rebuilt list needs to be announced.
                OnPropertyChanged(nameof(Enumerations));
            }
            IsUpdatingServerValue = false;
            base.Update(updatedLayout);
        }

        private void Update(ParameterT parameter)
        {
            var enumerationList = parameter.UITemplate.Item as EnumerationItemListT;
            if (enumerationList == null ||
                 enumerationList.EnumerationItem == null)
            {
                // A missing item list becomes an empty array, so the later FirstOrDefault and
                // ToList calls need no null checks.
                _enumerations = _enumerationsFromUid = new EnumerationItemT[] { };
            }
            else
            {
                // Null entries and entries without a Label are dropped; for example, items [A,
                // null, B with a null Label] leave only [A].
                _enumerations = _enumerationsFromUid = enumerationList.EnumerationItem.Where(item => item != null && item.Label != null).ToArray();
            }
        }

        public IEnumerable<EnumerationItemT> Enumerations => _enumerations;

        public EnumerationItemT CurrentValue
        {
            get
            {
                return DisplayOptions.HasFlag(DisplayOptions.HideValue) ? null : _currentValue;
            }
            set
            {
                // A non-null value is resolved by its Value through UpdateEnumerationSelection, so
                // the stored item is the matching list entry or a synthetic one, not the passed
                // instance.
                if (value == null)
                {
                    _currentValue = null;
                    OnPropertyChanged(nameof(CurrentValue));
                }
                else
                {
                    var selectedTypedValue = value.Value;
                    UpdateEnumerationSelection(selectedTypedValue);
                }
            }
        }

        protected override void ValueUpdatedByServer(object newValue)
        {
            if (newValue == null)
            {
                CurrentValue = null;
                return;
            }

            // Only a boxed ulong is accepted; a boxed int 3, for example, is traced and ignored
            // rather than converted.
            if (!(newValue is ulong))
            {
                Trace(TraceEventTypes.Error, "Parameter value recevied with invalid type. Expected Type :ulong. Actual Type: " + newValue.GetType());
                return;
            }

            UpdateEnumerationSelection((ulong)newValue);
        }

        protected override void OnDisplayOptionsChanged()
        {
            base.OnDisplayOptionsChanged();
            OnPropertyChanged(nameof(CurrentValue));
        }

        private void UpdateEnumerationSelection(ulong newTypedValue)
        {
            // Only the layout items are searched, so a synthetic item from an earlier call is
            // never matched and is rebuilt each time.
            var item = _enumerationsFromUid.FirstOrDefault(i => i.Value == newTypedValue);
            if (item == null)
            {
                // We need to add a fake enumeration to make the UI consistent.
                var list = _enumerationsFromUid.ToList();

                // For value 255 the label becomes "0xFF-" followed by the localized unknown text.
                item = new EnumerationItemT {Help = _unknownEnumerationHelpText, Label = $"0x{newTypedValue.ToString("X")}-{_unknownEnumerationHelpText}", Value = newTypedValue};
                list.Add(item);
                _enumerations = list.ToArray();
            }
            else if (!ReferenceEquals(_enumerations, _enumerationsFromUid))
            {
                // We need to update enumerations based on uid
                _enumerations = _enumerationsFromUid;
            }

            // Enumerations is announced before CurrentValue, so the list already holds the item
            // when the selection changes.
            OnPropertyChanged(nameof(Enumerations));
            _currentValue = item;
            OnPropertyChanged(nameof(CurrentValue));
        }
    }
}
