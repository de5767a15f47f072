using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Fdi.Ui.Common.Utilities;
using Fdi.Ui.Presentation;
using DM = Fdi.Ui.DataModel;

namespace Fdi.Ui.ViewModel.PendingAction
{
	/// <summary>
	/// Serves as the base for pending-action prompts: it holds the prompt text and the buttons, and
	/// requires each subclass to serialize its answer. The static helper wraps any response payload
	/// into the common UID XML envelope.
	/// </summary>
	public abstract class ActionRequestViewModel : ViewModelBase
	{
		string _prompt;
		IEnumerable<ButtonViewModel> _buttons;

		internal abstract string CreateResponseUidXml();

		internal ActionRequestViewModel(IUidRendererState rendererState)
			: base(rendererState)
		{ }

		public string Prompt
		{
			get { return _prompt; }
			set
			{
				if (_prompt == value)
					return;

				_prompt = value;
				OnPropertyChanged("Prompt");
			}
		}

		public IEnumerable<ButtonViewModel> Buttons
		{
			get { return _buttons; }
			set
			{
				// Object.Equals compares array references, so assigning a newly built button array
				// always counts as a change.
				if (Object.Equals(_buttons, value))
					return;

				_buttons = value;
				OnPropertyChanged("Buttons");
			}
		}

		/// <summary>
		/// By default this completes synchronously with true; subclasses may override it to do
		/// asynchronous setup first.
		/// </summary>
		internal virtual void Initialize(Action<bool> continuation)
		{
			continuation(true);
		}

		/// <summary>
		/// The payload goes into ActionResponseT.Item with its element name, inside
		/// UidLayoutInformation, and is serialized through UidXmlSerializer.
		/// </summary>
		internal static string CreateResponseUidXmlHelper(DM::ActionResponseType actionResponseElementName, object actionResponseContent)
		{
			var uidLayoutInformation = new DM::UidLayoutInformation {
				Item = new DM::ActionResponseT {
					Item = actionResponseContent,
					ItemElementName = actionResponseElementName,
				},
			};
			return UidXmlSerializer.Serialize(uidLayoutInformation);
		}
	}
}
