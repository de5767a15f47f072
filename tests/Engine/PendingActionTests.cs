using System;
using System.Linq;
using Fdi.Ui.Common.Utilities;
using Fdi.Ui.DataModel;
using Fdi.Ui.ViewModel.PendingAction;
using Xunit;

namespace Tests.Engine
{
    // Mono runs neither PendingAction (its fields are WPF types and it marshals through Dispatcher.BeginInvoke(Delegate, ...))
    // nor PendingActionViewModel (its constructor reads LocalizedResources, whose indexer uses BitmapImage), and the request
    // view models are built only on the latter. What Mono runs of a request is the engine's joining around them: the request
    // document read as PendingAction.HandlePendingActionRequest reads it, into the kinds PendingActionViewModel tells apart,
    // and the response documents written through ActionRequestViewModel.CreateResponseUidXmlHelper.
    public class PendingActionTests
    {
        [Fact]
        public void RequestDocumentsReadIntoTheKindsThePendingActionTellsApart()
        {
            // The request element is read as it would arrive from the device. The initial value
            // keeps its Integer kind, and Type holds the NumericDataT member.
            var input = Assert.IsType<InputRequestT>(ReadActionRequest(
                "<InputRequest><Prompt>Enter the damping</Prompt>" +
                "<InputValue><Label>Damping</Label><InitialValue><Integer>42</Integer></InitialValue>" +
                "<Type><NumericType>SignedInteger</NumericType></Type></InputValue></InputRequest>"));
            Assert.Equal("Enter the damping", input.Prompt);
            Assert.Equal("Damping", input.InputValue.Label);
            Assert.Equal(FdiVariantType.Integer, input.InputValue.InitialValue.ItemElementName);
            Assert.Equal(NumericDataT.SignedInteger, input.InputValue.Type.Item);

            var selection = Assert.IsType<SelectionRequestT>(ReadActionRequest(
                "<SelectionRequest><Prompt>Mode</Prompt><OptionList>" +
                "<Option><Label>Auto</Label></Option><Option><Label>Manual</Label></Option></OptionList></SelectionRequest>"));
            Assert.Equal(new[] { "Auto", "Manual" }, selection.OptionList.Option.Select(option => option.Label));

            // Even an empty element is read into its own type.
            Assert.IsType<AbortingNotificationT>(ReadActionRequest("<AbortingNotification/>"));
        }

        [Fact]
        public void ResponsesReadBackAsTheAnswersTheDeviceGets()
        {
            // The info response is an acknowledgement that carries no payload.
            var info = ReadActionResponse(InfoRequestViewModel.CreateInfoResponseUidXml());
            Assert.Equal(ActionResponseType.AcknowledgementResponse, info.ItemElementName);

            // A Date input comes back with its Date kind and the same DateTime value.
            var input = ReadActionResponse(ActionRequestViewModel.CreateResponseUidXmlHelper(ActionResponseType.InputResponse,
                new InputResponseT { InputValue = new VariantT { ItemElementName = FdiVariantType.Date, Item = new DateTime(2024, 3, 5) } }));
            Assert.Equal(ActionResponseType.InputResponse, input.ItemElementName);
            var value = Assert.IsType<InputResponseT>(input.Item).InputValue;
            Assert.Equal(FdiVariantType.Date, value.ItemElementName);
            Assert.Equal(new DateTime(2024, 3, 5), value.Item);
        }

        private static object ReadActionRequest(string requestElement)
        {
            // The element is wrapped in an ActionRequest inside a UidLayoutInformation root in the
            // FDI client namespace. This is the document shape the serializer is given here.
            var document = UidXmlSerializer.Deserialize(null,
                "<UidLayoutInformation xmlns='http://fdi.org/2010/client'><ActionRequest>" + requestElement +
                "</ActionRequest></UidLayoutInformation>", false, null);
            return Assert.IsType<ActionRequestT>(document.Item).Item;
        }

        private static ActionResponseT ReadActionResponse(string responseUidXml)
        {
            // The response XML is already a whole document.
            var document = UidXmlSerializer.Deserialize(null, responseUidXml, false, null);
            return Assert.IsType<ActionResponseT>(document.Item);
        }
    }
}
