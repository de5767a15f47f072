/*
 * Defines small view models for pending-action prompts. There is a button description bundling
 * text, command and command parameter, an error prompt with a single OK button, and an information
 * prompt. Each request derives from ActionRequestViewModel and supplies its response XML through
 * CreateResponseUidXml.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;

using Fdi.Ui.Common;


using Fdi.Ui.DataModel;
using uFDI.Infrastructure.Dtm.Ui;
using System.Windows.Markup;
using uFDI.Infrastructure.Datatypes;
  

namespace Fdi.Ui.ViewModel.PendingAction
{
    /// <summary>
    /// Immutable after construction. Only this assembly can create instances because the
    /// constructor is internal.
    /// </summary>
    public class ButtonViewModel
    {
        readonly string _buttonText;
        readonly ICommand _command;
        readonly object _commandParameter;

        internal ButtonViewModel(string buttonText, ICommand command, object commandParameter = null)
        {
            _buttonText = buttonText;
            _command = command;
            _commandParameter = commandParameter;
        }

        public string ButtonText
        {
            get { return _buttonText; }
        }

        public ICommand Command
        {
            get { return _command; }
        }

        public object CommandParameter
        {
            get { return _commandParameter; }
        }
    }

    public class ErrorRequestViewModel
        : ActionRequestViewModel
    {
        internal ErrorRequestViewModel(PendingActionViewModel pendingActionViewModel, string errorMessage, Action okPressed)
            : base(pendingActionViewModel.RendererState)
        {
            this.Prompt = errorMessage;
            // The command ignores its argument and simply invokes okPressed.
            var okCommand = new DelegateCommand((arg) => okPressed());
            Buttons = new[]
                      {
                          new ButtonViewModel(pendingActionViewModel.OkText, okCommand)
                      };
        }

        internal override string CreateResponseUidXml()
        {
            return null; //no special handling required
        }
    }

    public class InfoRequestViewModel
        : ActionRequestViewModel
    {
        internal InfoRequestViewModel(PendingActionViewModel pendingActionViewModel, InfoRequestT infoRequest)
            : base(pendingActionViewModel.RendererState)
        {
            // Only the message is taken from the request; unlike the error request, Buttons is not
            // assigned here.
            this.Prompt = infoRequest.Message;
        }

        internal override string CreateResponseUidXml()
        {
            // For Info request we always send full acknowledgement.
            return ActionRequestViewModel.CreateResponseUidXmlHelper(ActionResponseType.AcknowledgementResponse, new ResponseT());
        }

        /// <summary>
        /// Produces the same acknowledgement XML as the instance method without needing an
        /// InfoRequestViewModel instance.
        /// </summary>
        internal static string CreateInfoResponseUidXml()
        {
            return ActionRequestViewModel.CreateResponseUidXmlHelper(ActionResponseType.AcknowledgementResponse, new ResponseT());
        }
    }
}
