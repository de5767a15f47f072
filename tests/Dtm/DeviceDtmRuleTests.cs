/*
 * Drives DeviceDtmBOModel through its Begin/End pairs, and each Begin result passes through Wait
 * so that End runs only after the job has signalled completion. Each test takes a model from
 * Initialize, which leaves it offline, or from Connect, which leaves it online and validated.
 * Error callbacks feed the _Errors queue, so a test can require exactly one message. Tests first
 * disturb the model by disabling communication, unloading the package instance or cancelling from
 * the dialog handler, then check how results report the failure.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using CALVELIX.Bo.DTMBO.DeviceModel;
using uDTM.DataTypes;
using uFdiDtm.DataContracts;
using uFdiDtm.DataContracts.UpDownload;
using Xunit;
using static Tests.Dtm.DeviceDtmJobTests;
using static Tests.Dtm.DtmHost;

namespace Tests.Dtm
{
    /// <summary>The rules the DTM's jobs rest on: a failing device read, a failing FDI service read, a cancelled dialog, a parameter the device lacks.</summary>
    public class DeviceDtmRuleTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so this queue starts empty in every
        /// test.
        /// </summary>
        private readonly ConcurrentQueue<string> _Errors = new ConcurrentQueue<string>();

        [Fact]
        public void ValidationFailsWhileTheDeviceDoesNotAnswer()
        {
            DeviceDtmBOModel model = Initialize(_Errors);

            // The model is only initialised, never connected, so validation must return false and
            // leave exactly one communication error.
            Assert.False(model.EndValidateDevice(Wait(model.BeginValidateDevice(Guid.NewGuid(), _Errors.Enqueue, null, null))));

            Assert.Equal(CommunicationStatus.Offline, model.DeviceInfo);
            Assert.Contains("FDI_ERROR_COMMUNICATION", Assert.Single(_Errors));
        }

        [Fact]
        public void FailingDeviceReadsAreReportedAsCommunicationErrors()
        {
            DeviceDtmBOModel model = Connect(_Errors);
            // Communication is switched off after connecting, so the compare and status reads that
            // follow hit a device that no longer answers.
            Assert.True(model.EndDisableCommunication(Wait(model.BeginDisableCommunication(null, null))));

            OnlineCompareResult compare = model.EndOnlineCompare(Wait(model.BeginOnlineCompare(null, null, null, null)));
            DeviceStatusConfiguration status = model.EndGetDeviceStatus(Wait(model.BeginGetDeviceStatus(null, null)));

            Assert.Equal(CommunicationErrorsEnum.Unexpected, compare.CommunicationError.CommunicationErrorAttr);
            Assert.Null(compare.CompareResult);
            Assert.Equal(StatusFlag.RedBlink, status.DtmDeviceStatus.StatusFlag);
        }

        [Fact]
        public void ReadsThatFailWhileThePackageInstanceIsGoneAreReportedAndMadeAgainLater()
        {
            DeviceDtmBOModel model = Connect(_Errors);
            string instanceId = model.PackageInfo.InstanceInfo.InstanceId;
            model.FdiService.EndUnloadPackageInstance(model.FdiService.BeginUnloadPackageInstance(instanceId, null, null));

            // With the package instance unloaded, the read yields an empty variable list instead
            // of throwing.
            Assert.Empty(model.EndGetParameters(Wait(model.BeginGetParameters(DtmName, null, null))).DtmVariable);

            // Reloading the package from the same folder makes the next read return 7.5, which
            // shows the earlier empty result was not kept as the answer.
            model.FdiService.EndLoadPackageInstance(model.FdiService.BeginLoadPackageInstance(PackageFolder, 1033, null, null));
            Assert.Equal("7.5", Number(model.EndGetParameters(Wait(model.BeginGetParameters(DtmName, null, null))), "/motor/rated_power"));

            // A second unload checks that the compare reports the same failure with no result.
            model.FdiService.EndUnloadPackageInstance(model.FdiService.BeginUnloadPackageInstance(instanceId, null, null));
            OnlineCompareResult compare = model.EndOnlineCompare(Wait(model.BeginOnlineCompare(null, null, null, null)));
            Assert.Equal(CommunicationErrorsEnum.Unexpected, compare.CommunicationError.CommunicationErrorAttr);
            Assert.Null(compare.CompareResult);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CancellingWhileTheDialogIsOpenEndsTheTransferWithItsError(bool upload)
        {
            DeviceDtmBOModel model = Connect(_Errors);
            IAsyncResult transfer = null;
            var begun = new ManualResetEventSlim();

            // Raised before the job's own handler: the frame cancels while the dialog request is open.
            model.FdiService.OnHandleUpDownloadDialogRequest += (transactionId, request) =>
            {
                Assert.True(begun.Wait(TimeSpan.FromSeconds(10)));
                model.CancelUploadDownloadOperation(transfer);
            };
            transfer = upload
                ? model.BeginUploadRequest(Guid.NewGuid(), null, null, _Errors.Enqueue, null, null)
                : model.BeginDownloadRequest(Guid.NewGuid(), null, null, _Errors.Enqueue, null, null);
            begun.Set();

            // Cancelling must make End return false and leave exactly one error that mentions the
            // cancellation.
            Assert.False(upload ? model.EndUploadRequest(Wait(transfer)) : model.EndDownloadRequest(Wait(transfer)));
            Assert.Contains("cancelled", Assert.Single(_Errors));
        }

        [Fact]
        public void AParameterMissingFromTheDeviceLeavesTheOthersWritten()
        {
            DeviceDtmBOModel model = Initialize(_Errors);
            // rated_torque does not exist on the device, but rated_speed does.
            DtmVariables changes = Variables(
                DtmVariable.CreateNumberVariable("/motor/rated_torque", FdtDataType.FloatData, 48f, string.Empty, string.Empty),
                DtmVariable.CreateNumberVariable("/motor/rated_speed", FdtDataType.UInt32, 1500u, string.Empty, string.Empty));

            // The write still reports success because the missing parameter does not fail the
            // whole write.
            Assert.True(model.EndSetParameters(Wait(model.BeginSetParameters(changes, _Errors.Enqueue, null, null))));

            DtmVariables variables = model.EndGetParameters(Wait(model.BeginGetParameters(DtmName, null, null)));
            Assert.Equal("1500", Number(variables, "/motor/rated_speed"));
            // Reading back shows rated_speed at 1500, while rated_torque never appears.
            Assert.DoesNotContain(variables.DtmVariable, variable => variable.Name == "/motor/rated_torque");
        }
    }
}
