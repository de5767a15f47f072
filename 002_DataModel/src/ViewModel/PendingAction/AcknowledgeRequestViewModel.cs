/*
 * Shows an acknowledgement message with Abort and Next buttons, and answers with an empty response
 * tagged as an acknowledgement response.
 */
using System.Diagnostics.CodeAnalysis;
using DM = Fdi.Ui.DataModel;

namespace Fdi.Ui.ViewModel.PendingAction
{
	public class AcknowledgeRequestViewModel : ActionRequestViewModel
	{
		internal AcknowledgeRequestViewModel(PendingActionViewModel pendingActionViewModel, DM::AcknowledgementRequestT acknowledgementRequest)
			: base(pendingActionViewModel.RendererState)
		{
			Prompt = acknowledgementRequest.Message;
			// Button order is Abort then Next, matching the selection request; each button is
			// bound to the command exposed by the pending action view model.
			Buttons = new[] { new ButtonViewModel(pendingActionViewModel.AbortText, pendingActionViewModel.AbortCommand), new ButtonViewModel(pendingActionViewModel.NextText, pendingActionViewModel.NextCommand) };
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "FIXME")]
		internal override string CreateResponseUidXml()
		{
			var actionResponseContent = new DM::ResponseT();
			return CreateResponseUidXmlHelper(DM::ActionResponseType.AcknowledgementResponse, actionResponseContent);
		}
	}
}
