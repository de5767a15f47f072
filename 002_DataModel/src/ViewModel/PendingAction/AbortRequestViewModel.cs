/*
 * Shows an abort message with a single OK button wired to the next command, and answers with an
 * empty response tagged as an abort response.
 */
using System.Diagnostics.CodeAnalysis;
using DM = Fdi.Ui.DataModel;

namespace Fdi.Ui.ViewModel.PendingAction
{
	public class AbortRequestViewModel : ActionRequestViewModel
	{
		internal AbortRequestViewModel(PendingActionViewModel pendingActionViewModel, DM::AbortRequestT abortRequest)
			: base(pendingActionViewModel.RendererState)
		{
			Prompt = abortRequest.Message;
			Buttons = new[] { new ButtonViewModel(pendingActionViewModel.OkText, pendingActionViewModel.NextCommand) };
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "FIXME")]
		internal override string CreateResponseUidXml()
		{
			// The response carries no data; only the AbortResponse element name distinguishes it.
			var actionResponseContent = new DM::ResponseT();
			return CreateResponseUidXmlHelper(DM::ActionResponseType.AbortResponse, actionResponseContent);
		}
	}
}
