/*
 * Base for typed input requests. It copies the prompt, label and help from the request and shows
 * Abort and Next buttons bound to the parent pending action's commands. When the response is
 * built, the subclass's GetInputValue result is wrapped in an InputResponseT.
 */
using Fdi.Ui.Common.Utilities;
using Fdi.Ui.DataModel;

using uFDI.Infrastructure.Frame;

namespace Fdi.Ui.ViewModel.PendingAction
{
    public abstract class InputRequestViewModelBase : ActionRequestViewModel
    {
        private readonly PendingActionViewModel _pendingActionViewModel;

        internal InputRequestViewModelBase(PendingActionViewModel pendingActionViewModel, InputRequestT inputRequest)
            : base(pendingActionViewModel.RendererState)
        {
            _pendingActionViewModel = pendingActionViewModel;
            Prompt = inputRequest.Prompt;

            var inputValue = inputRequest.InputValue;

            Label = inputValue.Label;
            Help = inputValue.Help;

            Buttons = new[]
            {
                new ButtonViewModel(pendingActionViewModel.AbortText, pendingActionViewModel.AbortCommand),
                new ButtonViewModel(pendingActionViewModel.NextText, pendingActionViewModel.NextCommand),
            };
        }

        /// <summary>
        /// Forwards to the parent so a subclass can gate the shared Next command, for example on
        /// validation.
        /// </summary>
        internal bool NextCommandEnabled
        {
            get { return _pendingActionViewModel.NextCommandEnabled; }
            set { _pendingActionViewModel.NextCommandEnabled = value; }
        }

        internal override string CreateResponseUidXml()
        {
            var inputValue = GetInputValue();

            var inputResponse = new InputResponseT { InputValue = inputValue };
            return CreateResponseUidXmlHelper(ActionResponseType.InputResponse, inputResponse);
        }

        /// <summary>
        /// Subclasses return the user's value as a variant; it becomes the InputValue of the
        /// response.
        /// </summary>
        internal abstract VariantT GetInputValue();
    }
}
