/*
 * Turns an unsigned-integer input request into a list of checkable flags and folds the ticked
 * flags back into one number for the response. The constructor checks the item list and the
 * initial value, then marks each flag whose bits are all set in that value. Value ORs the checked
 * flags together, and GetInputValue sends the result as an unsigned integer.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Fdi.Ui.DataModel;

namespace Fdi.Ui.ViewModel.PendingAction
{
    /// <summary>
    /// One selectable flag of a bit enumeration, holding its bit mask, label and checked state.
    /// </summary>
    public class BitEnumDescription : ViewModelBase
    {
        private bool _checkedState;

        internal BitEnumDescription(Presentation.IUidRendererState rendererState) : base(rendererState)
        {
        }

        public ulong BitValue { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Raises a change notification on every assignment, so bound checkboxes stay in sync.
        /// </summary>
        public bool CheckedState
        {
            get { return _checkedState; }
            set
            {
                _checkedState = value;
                OnPropertyChanged(nameof(CheckedState));
            }
        }
    }

    public class BitEnumInputRequestViewModel : InputRequestViewModelBase
    {
        private readonly IEnumerable<BitEnumDescription> _bitEnumDescriptions;

        internal BitEnumInputRequestViewModel(PendingActionViewModel pendingActionViewModel,
            InputRequestT inputRequest) : base(pendingActionViewModel, inputRequest)
        {
            // Is null when the type item is null, which the next check turns into an
            // InvalidOperationException.
            var bitEnumItemList = (BitEnumerationItemListT) inputRequest.InputValue.Type.Item;
            if (bitEnumItemList == null || bitEnumItemList.BitEnumerationItem == null ||
                bitEnumItemList.BitEnumerationItem.Length == 0)
            {
                throw new InvalidOperationException("No bit enumeration items provided for bit enumeration request.");
            }

            ulong value;
            var initialValue = inputRequest.InputValue.InitialValue;
            // The initial value must be an UnsignedInteger variant whose text parses as ulong;
            // otherwise construction fails.
            if (initialValue.ItemElementName != FdiVariantType.UnsignedInteger ||
                !ulong.TryParse(initialValue.Item.ToString(), out value))
            {
                throw new InvalidOperationException("No initial value provided for bit enumeration request");
            }

            var bitEnumDescriptions = new List<BitEnumDescription>();
            foreach (var bitEnumItem in bitEnumItemList.BitEnumerationItem)
            {
                bitEnumDescriptions.Add(new BitEnumDescription(pendingActionViewModel.RendererState)
                {
                    Description = bitEnumItem.Label,
                    BitValue = bitEnumItem.Value,
                    Help = bitEnumItem.Help,
                    CheckedState = (bitEnumItem.Value & value) == bitEnumItem.Value
                });
            }

            _bitEnumDescriptions = bitEnumDescriptions;
        }

        /// <summary>
        /// Bits not covered by any item are dropped. For example, with initial value 9 and items 1
        /// and 2, only item 1 is checked and Value returns 1.
        /// </summary>
        public ulong Value
        {
            get
            {
                ulong value = 0;
                foreach (var bitEnumDescription in _bitEnumDescriptions)
                {
                    if (bitEnumDescription.CheckedState)
                    {
                        value |= bitEnumDescription.BitValue;
                    }
                }

                return value;
            }
        }

        public IEnumerable<BitEnumDescription> BitEnumDescriptions
        {
            get { return _bitEnumDescriptions; }
        }

        internal override VariantT GetInputValue()
        {
            return new VariantT {Item = XmlConvert.ToString(Value), ItemElementName = FdiVariantType.UnsignedInteger};
        }
    }
}
