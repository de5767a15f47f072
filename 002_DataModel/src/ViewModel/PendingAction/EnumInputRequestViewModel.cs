/*
 * Offers the labels of an enumeration as options and returns the value of the chosen item. The
 * constructor requires at least one item and an unsigned integer initial value, and it preselects
 * the item with that value. The selected index maps back to the item value, which is sent as an
 * XML unsigned integer string, and the Next command stays enabled only while the index is inside
 * the item array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using DM = Fdi.Ui.DataModel;

namespace Fdi.Ui.ViewModel.PendingAction
{
	public class EnumInputRequestViewModel : InputRequestViewModelBase
	{
		readonly DM::EnumerationItemT[] _enumerationItems;
		readonly IEnumerable<string> _options;
		int _indexOfSelectedOption;

		internal EnumInputRequestViewModel(PendingActionViewModel pendingActionViewModel, DM::InputRequestT inputRequest)
			: base(pendingActionViewModel, inputRequest)
		{
			// The declared type must be an enumeration item list holding at least one item.
			var enumerationItemList = (DM::EnumerationItemListT)inputRequest.InputValue.Type.Item;
			if (enumerationItemList == null || enumerationItemList.EnumerationItem == null || enumerationItemList.EnumerationItem.Length == 0)
				throw new InvalidOperationException("No enumeration items provided for enumeration request.");

			ulong value;
			var initialValue = inputRequest.InputValue.InitialValue;
			// The initial value must be an unsigned integer whose text parses as a ulong.
			if (initialValue.ItemElementName != DM::FdiVariantType.UnsignedInteger || !UInt64.TryParse(initialValue.Item.ToString(), out value))
				throw new InvalidOperationException("No initial value provided for enumeration request.");

			_enumerationItems = enumerationItemList.EnumerationItem;
			_options = (from item in _enumerationItems select item.Label).ToArray();
			// With items valued 1, 5 and 7 and an initial value of 5, the index is 1; a value
			// matching no item gives -1, which disables Next.
			_indexOfSelectedOption = Array.FindIndex(_enumerationItems, item => item.Value == value);
			if (_indexOfSelectedOption < 0)
				NextCommandEnabled = false;
		}

		public IEnumerable<string> Options
		{
			get { return _options; }
		}

		public int IndexOfSelectedOption
		{
			get { return _indexOfSelectedOption; }
			set
			{
				_indexOfSelectedOption = value;
				// An index outside the items, such as -1 for no selection, disables Next.
				NextCommandEnabled = value >= 0 && value < _enumerationItems.Length;
				OnPropertyChanged("IndexOfSelectedOption");
			}
		}

		internal override DM::VariantT GetInputValue()
		{
			return new DM::VariantT {
				Item = XmlConvert.ToString(_enumerationItems[_indexOfSelectedOption].Value),
				ItemElementName = DM::FdiVariantType.UnsignedInteger,
			};
		}
	}
}
