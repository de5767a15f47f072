/*
 * Runs DeviceDtmBOModel's asynchronous jobs as Begin/End pairs and blocks on each through
 * DtmHost.Wait, which allows 10 s. A test starts either from Initialize, which leaves the model
 * offline with its package loaded, or from Connect, which also enables communication and validates
 * the device. The jobs' error callbacks fill _Errors, and several tests end by asserting that it
 * is empty. The helpers Variables, Variable and Number build and pick parameter sets, and
 * DeviceDtmRuleTests uses them too. The culture test sits in its own non-parallel collection
 * because it changes the process-wide default culture.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using CALVELIX.Bo.DTMBO.DeviceModel;
using uDTM.Common.DataContracts;
using uDTM.DataTypes;
using uFDI.Infrastructure.Datatypes;
using uFDI.Infrastructure.DeviceAccess;
using uFdiDtm.Common;
using uFdiDtm.DataContracts;
using uFdiDtm.DataContracts.FDIEnums;
using Xunit;
using static Tests.Dtm.DtmHost;

namespace Tests.Dtm
{
    /// <summary>The CALVELIX DTM's jobs through DeviceDtmBOModel, each on its own model and device.</summary>
    public class DeviceDtmJobTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test starts with an empty
        /// error queue.
        /// </summary>
        private readonly ConcurrentQueue<string> _Errors = new ConcurrentQueue<string>();

        [Fact]
        public void InitializeLoadsThePackageThenValidatesTheDeviceOnline()
        {
            DeviceDtmBOModel model = Initialize(_Errors);

            // These values come from the Package.xml that DtmHost copies into the temporary
            // application data folder.
            Assert.Equal("CALVELIX-1", model.PackageInfo.InstanceInfo.InstanceId);
            Assert.Equal("CALVELIX motor", model.PackageInfo.CatalogItem.GetDeviceName());
            Assert.Equal(LicenseType.trial, model.PackageInfo.InstanceInfo.LicenseType);

            // Validation needs communication enabled first; without it ValidateDevice returns
            // false and leaves DeviceInfo Offline, as ValidationFailsWhileTheDeviceDoesNotAnswer
            // shows.
            Assert.True(model.EndEnableCommunication(Wait(model.BeginEnableCommunication(null, null))));
            Assert.True(model.EndValidateDevice(Wait(model.BeginValidateDevice(Guid.NewGuid(), _Errors.Enqueue, null, null))));
            Assert.Equal(CommunicationStatus.Online, model.DeviceInfo);
            Assert.True(model.EndDisableCommunication(Wait(model.BeginDisableCommunication(null, null))));
            Assert.Empty(_Errors);
        }

        [Fact]
        public void GetParametersReadsTheOfflineValuesOfTheMenuParameters()
        {
            DeviceDtmBOModel model = Initialize(_Errors);

            // The name passed here comes back as the variables' semantic ApplicationDomain, which
            // is checked below for rated_speed.
            DtmVariables variables = model.EndGetParameters(Wait(model.BeginGetParameters(DtmName, null, null)));

            // The comparison is ordered, so the model must return the variables in exactly this
            // sequence, not merely the same set.
            Assert.Equal(
                new[] { "/device/tag", "/motor/rated_power", "/motor/rated_speed", "/motor/operating_mode", "/motor/commissioning_date", "/motor/winding_temperature" },
                variables.DtmVariable.Select(variable => variable.Name));
            Assert.Equal("M-101", Variable(variables, "/device/tag").Value.Variant.StringData.String);
            // Number gives the value's text, so "7.5" and "7.50" would not match; the format is
            // part of the contract.
            Assert.Equal("7.5", Number(variables, "/motor/rated_power"));
            Assert.Equal(FdtDataType.FloatingPoint32, Variable(variables, "/motor/rated_power").Value.Variant.DataType);
            Assert.Equal(new DateTime(2024, 3, 1), Variable(variables, "/motor/commissioning_date").Value.Variant.TimeData.Time);
            Assert.Equal(DtmName, Variable(variables, "/motor/rated_speed").SemanticInformation.Single().ApplicationDomain);
        }

        [Fact]
        public void SetParametersWritesValuesThatGetParametersReadsBack()
        {
            DeviceDtmBOModel model = Initialize(_Errors);
            // SetParameters is given a float and an ASCII string, and GetParameters must then read
            // back the new offline values.
            DtmVariables changes = Variables(
                DtmVariable.CreateNumberVariable("/motor/rated_power", FdtDataType.FloatData, 9.5f, string.Empty, string.Empty),
                DtmVariable.CreateStringVariable("/device/tag", FdtDataType.Ascii, "M-202"));

            Assert.True(model.EndSetParameters(Wait(model.BeginSetParameters(changes, _Errors.Enqueue, null, null))));

            DtmVariables variables = model.EndGetParameters(Wait(model.BeginGetParameters(DtmName, null, null)));
            Assert.Equal("9.5", Number(variables, "/motor/rated_power"));
            Assert.Equal("M-202", Variable(variables, "/device/tag").Value.Variant.StringData.String);
        }

        [Fact]
        public void UploadAnswersItsProgressRequestAndTakesTheDeviceValues()
        {
            DeviceDtmBOModel model = Connect(_Errors);
            var progress = new ConcurrentQueue<ProgressInfo>();

            // Exactly one progress report is expected, at 0 percent. After the upload, the offline
            // values are the device's (rated power 11, operating mode 2) in place of the package's
            // 7.5 and 1.
            Assert.True(model.EndUploadRequest(Wait(model.BeginUploadRequest(Guid.NewGuid(), progress.Enqueue, null, _Errors.Enqueue, null, null))));

            Assert.Equal(0, progress.Single().Percent);
            DtmVariables variables = model.EndGetParameters(Wait(model.BeginGetParameters(DtmName, null, null)));
            Assert.Equal("11", Number(variables, "/motor/rated_power"));
            Assert.Equal("2", Number(variables, "/motor/operating_mode"));
        }

        [Fact]
        public void DownloadAnswersItsQuestionAndWritesTheOfflineValuesIntoTheDevice()
        {
            DeviceDtmBOModel model = Connect(_Errors);

            Assert.True(model.EndDownloadRequest(Wait(model.BeginDownloadRequest(Guid.NewGuid(), null, null, _Errors.Enqueue, null, null))));

            // ReadDevice returns an object and Assert.Equal compares with Equals, so the device
            // must hold a float 7.5 and a byte 1; a double 7.5 or an int 1 would fail.
            Assert.Equal(7.5f, ReadDevice(model, "/motor/rated_power"));
            Assert.Equal((byte)1, ReadDevice(model, "/motor/operating_mode"));
            Assert.Empty(_Errors);
        }

        [Fact]
        public void OnlineCompareReportsTheValuesThatDifferFromTheDevice()
        {
            DeviceDtmBOModel model = Connect(_Errors);

            // Only the offline values 7.5 and 1 differ from the device's 11 and 2, so exactly
            // these two entries are expected, in this order.
            OnlineCompareResult result = model.EndOnlineCompare(Wait(model.BeginOnlineCompare(null, null, null, null)));

            Assert.Null(result.CommunicationError);
            Assert.Equal(CompareStatusFlag.NotEqual, result.CompareResult.StatusFlag);
            Assert.Equal(new[] { "/motor/rated_power", "/motor/operating_mode" }, result.CompareResult.StatusInformation.EnumeratorEntries.Select(entry => entry.Name));
            // The descriptor puts the offline value first and the device value second, in this
            // exact wording.
            Assert.Equal("Dtm value = 7.5, Device value = 11", result.CompareResult.StatusInformation.EnumeratorEntries[0].Descriptor);
        }

        [Fact]
        public void PrintProducesTheItemsOfTheReportDefinition()
        {
            DeviceDtmBOModel model = Initialize(_Errors);
            var progress = new ConcurrentQueue<ProgressInfo>();

            // An offline print needs no connection, so the test uses a model that is only
            // initialised.
            DocumentVariables print = model.EndPrint(Wait(model.BeginPrint(1, OperationMode.Offline, progress.Enqueue, null, _Errors.Enqueue, null, null)));

            Assert.Equal("CALVELIX motor", print.Name);
            Assert.Equal(new[] { "Identification", "Motor" }, print.ChildDocumentVariables.Select(group => group.Name));
            DocumentVariable[] motor = print.ChildDocumentVariables[1].DocumentVariable.ToArray();
            // Winding temperature appears in GetParameters but not in the printed Motor group, so
            // the report definition sets the printed items, not the parameter list.
            Assert.Equal(new[] { "Rated power", "Rated speed", "Operating mode", "Commissioning date" }, motor.Select(item => item.Name));
            Assert.All(motor, item => Assert.Equal(StatusFlag.Ok, item.StatusFlag));
            Assert.Equal("7.5", motor[0].Display);
            Assert.Equal("kW", motor[0].Unit.EnumeratorVariable.Variable.EnumeratorEntry.Name);
            // The operating mode prints as the label of its enumeration entry, here Automatic for
            // the offline value 1, not as the number.
            Assert.Equal("Automatic", motor[2].Display);
            // Only the last report is checked, and it must reach 100 percent.
            Assert.Equal(100, progress.Last().Percent);
        }

        [Fact]
        public void DeviceStatusComesFromTheHealthAction()
        {
            DeviceDtmBOModel model = Connect(_Errors);

            // The test uses a connected model; once communication is disabled, the same call gives
            // RedBlink, as FailingDeviceReadsAreReportedAsCommunicationErrors shows.
            DeviceStatusConfiguration status = model.EndGetDeviceStatus(Wait(model.BeginGetDeviceStatus(null, null)));

            Assert.Equal(StatusFlag.GreenIntense, status.DtmDeviceStatus.StatusFlag);
            Assert.Equal(BooleanType.True, status.DtmDeviceStatus.Valid);
        }

        internal static DtmVariables Variables(params DtmVariable[] variables)
        {
            // The list is a copy of the params array, so changing the array afterwards does not
            // change the set.
            return new DtmVariables { Name = "DeviceVariables", DtmVariable = variables.ToList() };
        }

        internal static DtmVariable Variable(DtmVariables variables, string name)
        {
            // Single throws when the name is missing or appears twice, so a duplicated variable
            // also fails the calling test.
            return variables.DtmVariable.Single(variable => variable.Name == name);
        }

        internal static string Number(DtmVariables variables, string name)
        {
            return Variable(variables, name).Value.Variant.NumberData.Number;
        }

        /// <summary>What the device holds: an online read through the model's FDI service.</summary>
        private static object ReadDevice(DeviceDtmBOModel model, string nodePath)
        {
            // EditContextReference.OnlineParameters reads the device and not the model's offline
            // values, and a maxAge of 0 is passed with it.
            var read = new uDTMList<ReadSpecifier> { new ReadSpecifier(new NodeSpecifier(nodePath, true), AttributeType.Value) };
            IAsyncResult result = model.FdiService.BeginRead(model.PackageInfo.InstanceInfo.InstanceId, EditContextReference.OnlineParameters, read, false, 0, null, null);
            // The raw value object is returned, so callers compare it against typed values such as
            // 7.5f or (byte)1.
            return model.FdiService.EndRead(result).Single().Value.Value;
        }
    }

    /// <summary>A job under a culture that writes a decimal comma; runs alone, since that culture is the process's default.</summary>
    [CollectionDefinition(nameof(DeviceDtmCultureTests), DisableParallelization = true)]
    [Collection(nameof(DeviceDtmCultureTests))]
    public class DeviceDtmCultureTests
    {
        [Fact]
        public void GetParametersReadsNumbersUnderACultureWithADecimalComma()
        {
            // The model is initialised before the culture changes, so only the GetParameters job
            // runs under de-DE.
            DeviceDtmBOModel model = Initialize(new ConcurrentQueue<string>());
            // Under de-DE, 7.5 formats as "7,5", so getting "7.5" shows that the number text does
            // not follow the default culture.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                DtmVariables variables = model.EndGetParameters(Wait(model.BeginGetParameters(DtmName, null, null)));
                Assert.Equal("7.5", DeviceDtmJobTests.Number(variables, "/motor/rated_power"));
            }
            finally
            {
                // Resetting to null stops the de-DE default from leaking into tests that run later
                // in the same process.
                CultureInfo.DefaultThreadCurrentCulture = null;
            }
        }
    }
}
