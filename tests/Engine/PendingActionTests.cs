using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Threading;
using Fdi.Ui;
using Fdi.Ui.Common;
using Fdi.Ui.Common.Utilities;
using Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;
using Fdi.Ui.View;
using Fdi.Ui.ViewModel;
using Fdi.Ui.ViewModel.Layout;
using Fdi.Ui.ViewModel.PendingAction;
using uFDI.Infrastructure.Dtm.Ui;
using uFDI.Infrastructure.Frame;
using Xunit;

namespace Tests.Engine
{
    public class PendingActionTests
    {
        // Mono cannot construct PendingActionViewModel (its constructor reads LocalizedResources, whose
        // indexer uses BitmapImage) nor JIT HandleActionRequest (it names ParameterInputRequestViewModel and
        // MenuDisplayRequestViewModel, which hold WPF elements). So the request view models are built from
        // the request document here the way CreateActionRequestViewModel builds them, beside a
        // PendingActionViewModel whose fields are those its constructor sets.
        [Fact]
        public void InputRequestDocumentIsAnsweredWithItsInitialValue()
        {
            var pendingAction = CreatePendingActionViewModel();
            var inputRequest = (InputRequestT)ReadActionRequest(
                "<InputRequest><Prompt>Enter the damping</Prompt>" +
                "<InputValue><Label>Damping</Label><InitialValue><Integer>42</Integer></InitialValue>" +
                "<Type><NumericType>SignedInteger</NumericType></Type></InputValue></InputRequest>").Item;

            var request = new NumericInputRequestViewModel(pendingAction, inputRequest);

            Assert.Equal("Enter the damping", request.Prompt);
            Assert.Equal("Damping", request.Label);
            var answer = ReadInputResponse(request.CreateResponseUidXml());
            Assert.Equal(FdiVariantType.Integer, answer.ItemElementName);
            Assert.Equal("42", answer.Item);
        }

        [Fact]
        public void InputTextThatDoesNotParseDisablesNext()
        {
            var pendingAction = CreatePendingActionViewModel();
            var numericRequest = new NumericInputRequestViewModel(pendingAction, CreateInputRequest(
                new VariantT { Item = 1.5, ItemElementName = FdiVariantType.Double }, null));

            numericRequest.Value = string.Empty;

            Assert.False(numericRequest.IsValueValid);
            Assert.False(pendingAction.NextCommand.CanExecute(null));
            Assert.Equal(1.5, numericRequest.GetInputValue().Item);

            var dateRequest = new DateTimeInputRequestViewModel(pendingAction, CreateInputRequest(
                new VariantT { Item = new DateTime(2020, 1, 2), ItemElementName = FdiVariantType.Date }, DateTimeDataT.Date));

            dateRequest.Value = "not a date";

            Assert.False(dateRequest.IsValueValid);
            Assert.False(pendingAction.NextCommand.CanExecute(null));
        }

        [Fact]
        public void DateAndDurationInputsAnswerTheEnteredValueInXmlForm()
        {
            var pendingAction = CreatePendingActionViewModel();
            var dateRequest = new DateTimeInputRequestViewModel(pendingAction, CreateInputRequest(
                new VariantT { Item = new DateTime(2020, 1, 2), ItemElementName = FdiVariantType.Date }, DateTimeDataT.Date));
            var durationRequest = new DateTimeInputRequestViewModel(pendingAction, CreateInputRequest(
                new VariantT { Item = "PT1M", ItemElementName = FdiVariantType.Duration }, null));

            Assert.Equal("01/02/2020", dateRequest.Value);
            Assert.Equal("0:01:00", durationRequest.Value);
            dateRequest.Value = "03/05/2024";
            durationRequest.Value = "1:30:00";

            Assert.True(pendingAction.NextCommand.CanExecute(null));
            var date = ReadInputResponse(dateRequest.CreateResponseUidXml());
            Assert.Equal(FdiVariantType.Date, date.ItemElementName);
            Assert.Equal(new DateTime(2024, 3, 5), date.Item);
            var duration = ReadInputResponse(durationRequest.CreateResponseUidXml());
            Assert.Equal(FdiVariantType.Duration, duration.ItemElementName);
            Assert.Equal("PT1H30M", duration.Item);
        }

        [Fact]
        public void EnumerationInputAnswersTheValueOfTheSelectedItem()
        {
            var pendingAction = CreatePendingActionViewModel();
            var items = new EnumerationItemListT
            {
                EnumerationItem = new[]
                {
                    new EnumerationItemT { Label = "Off", Value = 0 },
                    new EnumerationItemT { Label = "On", Value = 7 },
                },
            };
            var request = new EnumInputRequestViewModel(pendingAction, CreateInputRequest(
                new VariantT { Item = "7", ItemElementName = FdiVariantType.UnsignedInteger }, items));

            Assert.Equal(new[] { "Off", "On" }, request.Options);
            Assert.Equal(1, request.IndexOfSelectedOption);
            request.IndexOfSelectedOption = 0;

            var answer = ReadInputResponse(request.CreateResponseUidXml());
            Assert.Equal(FdiVariantType.UnsignedInteger, answer.ItemElementName);
            Assert.Equal("0", answer.Item);
        }

        [Fact]
        public void EnumerationInputWhoseInitialValueIsNoItemWaitsForASelection()
        {
            var pendingAction = CreatePendingActionViewModel();
            var items = new EnumerationItemListT { EnumerationItem = new[] { new EnumerationItemT { Label = "Off", Value = 0 } } };

            var request = new EnumInputRequestViewModel(pendingAction, CreateInputRequest(
                new VariantT { Item = "5", ItemElementName = FdiVariantType.UnsignedInteger }, items));

            Assert.Equal(-1, request.IndexOfSelectedOption);
            Assert.False(pendingAction.NextCommand.CanExecute(null));
            request.IndexOfSelectedOption = 0;
            Assert.True(pendingAction.NextCommand.CanExecute(null));
        }

        private static ActionRequestT ReadActionRequest(string requestElement)
        {
            var document = UidXmlSerializer.Deserialize(null,
                "<UidLayoutInformation xmlns='http://fdi.org/2010/client'><ActionRequest>" + requestElement +
                "</ActionRequest></UidLayoutInformation>", false, null);
            return Assert.IsType<ActionRequestT>(document.Item);
        }

        private static VariantT ReadInputResponse(string responseUidXml)
        {
            var document = UidXmlSerializer.Deserialize(null, responseUidXml, false, null);
            var response = Assert.IsType<ActionResponseT>(document.Item);
            Assert.Equal(ActionResponseType.InputResponse, response.ItemElementName);
            return Assert.IsType<InputResponseT>(response.Item).InputValue;
        }

        private static InputRequestT CreateInputRequest(VariantT initialValue, object type)
        {
            return new InputRequestT
            {
                Prompt = "Prompt",
                InputValue = new InputValueT
                {
                    Label = "Value",
                    InitialValue = initialValue,
                    Type = type == null ? null : new InputValueTypeT { Item = type },
                },
            };
        }

        private static PendingActionViewModel CreatePendingActionViewModel()
        {
            var rendererState = new RendererState();
            var viewModel = (PendingActionViewModel)FormatterServices.GetUninitializedObject(typeof(PendingActionViewModel));
            SetField(typeof(ViewModelBase), viewModel, "_rendererState", rendererState);
            SetField(typeof(PendingActionViewModel), viewModel, "_rendererState", rendererState);
            SetField(typeof(PendingActionViewModel), viewModel, "_nextCommand",
                new DelegateCommand(arguments => viewModel.FinishCurrentActionRquest(), arguments => viewModel.NextCommandEnabled));
            SetField(typeof(PendingActionViewModel), viewModel, "_nextCommandEnabled", true);
            return viewModel;
        }

        private static void SetField(Type type, object target, string name, object value)
        {
            type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        private sealed class RendererState : IUidRendererState
        {
            public Context Context => Context.Operator;
            public ITrace Trace => null;
            public TraceEventTypes TraceLevel => TraceEventTypes.Warning;
            public RegionInfo CurrentCountry => RegionInfo.CurrentRegion;
            public CultureInfo CurrentCulture => CultureInfo.InvariantCulture;
            public LocalizedResources LocalizedResources => null;
            public Dispatcher Dispatcher => Dispatcher.CurrentDispatcher;
            public ViewsFactory ViewFactory => null;
            public DeviceInstanceUiManager DeviceInstanceUiManager => null;
            public UidSettings UidSettings => null;
            public UidLayoutSettings LayoutSettings => null;
            public bool Specialist => true;
            public bool ValidateUidInput => false;
            public bool IsUiEnabled { get; set; }
            public void OpenDetailsWindow(DeviceContext callerDeviceContext, MenuLayoutViewModelBase parentViewModel, MenuReferenceT menuReference, bool editMode) { }
            public void OpenSingleLayoutItemWindow(SingleLayoutItemViewModel singleLayoutItemViewModel, DeviceContext callerDeviceContext, MenuLayoutViewModelBase parentViewModel) { }
            public void DisplayWindow(MenuReferenceT menuReference, MenuLayoutViewModelBase parentMenuLayoutViewModel) { }
            public void ShowMessageBox(MessageBoxKind messageBoxKind, params object[] args) { }
            public MenuActionController GetMenuActionController(MenuLayoutViewModelBase menuLayoutViewModel, DeviceContext deviceContext) => null;
            public bool RemoveMenuActionController(string nodepath, DeviceContext deviceContext) => false;
            public void RaiseUnhandledExceptionEvent(object sender, UnhandledExceptionEventArgs e) { }
            public void ShowStatus(Fdi.Ui.StatusCode statusCode, params string[] arguments) { }
            public void ShowStatus(string statusText) { }
            public void UpdateProgress(bool isIndeteminante, int percentage) { }
            public event EventHandler ProgressCancelRequested;
            public event PropertyChangedEventHandler PropertyChanged;
        }
    }
}
