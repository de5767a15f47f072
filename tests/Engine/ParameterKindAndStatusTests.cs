using System;
using Fdi.Ui.Common.Utilities;
using Fdi.Ui.DataModel;
using Fdi.Ui.ViewModel;
using Fdi.Ui.ViewModel.Content;
using Xunit;
using StatusCode = uFDI.Infrastructure.DeviceAccess.StatusCode;

namespace Tests.Engine
{
    public class ParameterKindAndStatusTests
    {
        // ParameterView (001, WPF) picks a parameter's template by its kind; its string branch (BitString, Float, String,
        // ByteString, VariableString, AuditTrail) casts the view model to IStringParameterViewModel. Numeric and octet
        // parameters, whose view models are not string ones, must get kinds that are other members.
        [Fact]
        public void NumericAndOctetKindsAreNotNamesOfTheViewsStringBranch()
        {
            var stringBranch = new[] { UiTemplateType.BitString, UiTemplateType.Float, UiTemplateType.String, UiTemplateType.ByteString, UiTemplateType.VariableString, UiTemplateType.AuditTrail };
            var templates = new object[]
            {
                new NumericTemplateT { DataType = NumericDataT.FloatingPoint },
                new NumericTemplateT { DataType = NumericDataT.Double },
                new NumericTemplateT { DataType = NumericDataT.SignedInteger },
                new NumericTemplateT { DataType = NumericDataT.UnsignedInteger },
                new StringTemplateT { DataType = StringDataT.OCTET },
            };

            foreach (var template in templates)
            {
                // This only checks that each kind lies outside the string branch, not which kind
                // each template gets.
                Assert.DoesNotContain(ParameterTypeParser.GetUiTemplateType(new UiTemplateT { Item = template }), stringBranch);
            }
        }

        // The codes the date/time and numeric view models set on the user's text give the change state their icon shows;
        // a code the switch does not know throws.
        [Fact]
        public void CodesSetOnTheUsersTextHaveAChangeState()
        {
            // Ok maps to NotModified, type mismatch and invalid value map to Error, and out of
            // range maps to Warning. A code the view models start to set needs a case here, or it
            // throws.
            Assert.Equal(ChangeState.NotModified, ParameterViewModelBase.ChangeStateFromStatusCode(StatusCode.Ok));
            Assert.Equal(ChangeState.Error, ParameterViewModelBase.ChangeStateFromStatusCode(StatusCode.UiItem_TypeMismatch));
            Assert.Equal(ChangeState.Error, ParameterViewModelBase.ChangeStateFromStatusCode(StatusCode.WarningInvalidParameterValue));
            Assert.Equal(ChangeState.Warning, ParameterViewModelBase.ChangeStateFromStatusCode(StatusCode.UiItem_OutOfRange));
            Assert.Equal(ChangeState.Warning, ParameterViewModelBase.ChangeStateFromStatusCode(StatusCode.WarningOutOfRangeParameterValue));
            Assert.Throws<ArgumentOutOfRangeException>(() => ParameterViewModelBase.ChangeStateFromStatusCode(StatusCode.Dsa001_LayoutNotFound));
        }
    }
}
