/*
 * Presents a selection prompt with the option labels and answers with the zero-based index of the
 * chosen option. The constructor rejects requests that carry no options, and selection starts at
 * the first option.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using DM = Fdi.Ui.DataModel;

namespace Fdi.Ui.ViewModel.PendingAction
{
	public class SelectionRequestViewModel : ActionRequestViewModel
	{
		readonly IEnumerable<string> _options;
		int _indexOfSelectedItemOption;

		internal SelectionRequestViewModel(PendingActionViewModel pendingActionViewModel, DM::SelectionRequestT selectionRequest)
			: base(pendingActionViewModel.RendererState)
		{
			Prompt = selectionRequest.Prompt;

			// A missing OptionList, a null array or an empty array all throw, so Options always
			// has at least one entry.
			if (selectionRequest.OptionList == null || selectionRequest.OptionList.Option == null || selectionRequest.OptionList.Option.Length == 0)
				throw new InvalidOperationException("Received selection request without option list.");

			// A deferred LINQ query over the request's option array, evaluated again on every
			// enumeration of Options.
			_options = from o in selectionRequest.OptionList.Option select o.Label;
			_indexOfSelectedItemOption = 0;

			Buttons = new[] { new ButtonViewModel(pendingActionViewModel.AbortText, pendingActionViewModel.AbortCommand), new ButtonViewModel(pendingActionViewModel.NextText, pendingActionViewModel.NextCommand) };
		}

		public IEnumerable<string> Options
		{
			get { return _options; }
		}

		/// <summary>
		/// The index refers to positions in Options order; with labels "A", "B", "C", choosing "C"
		/// means index 2.
		/// </summary>
		public int IndexOfSelectedOption
		{
			get { return _indexOfSelectedItemOption; }
			set
			{
				_indexOfSelectedItemOption = value;
				OnPropertyChanged("IndexOfSelectedOption");
			}
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "FIXME")]
		internal override string CreateResponseUidXml()
		{
			// The selected index is sent as an unsigned value; index 2 is serialized as
			// SelectedOption 2.
			var actionResponseContent = new DM::SelectionResponseT {
				SelectedOption = (ulong)_indexOfSelectedItemOption,
			};

			return CreateResponseUidXmlHelper(DM::ActionResponseType.SelectionResponse, actionResponseContent);
		}
	}
}
