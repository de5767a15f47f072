/*
 * Validates the device in two chained asynchronous reads on the FDI service. The first reads the
 * identification layout from the offline parameters as a serialized string; the second reads,
 * online, every parameter that layout lists. The second read starts from the first one's callback,
 * and each callback has its own try, since an exception in the later callback is not caught by the
 * earlier one. Every failure path goes through Fail, which marks the model offline, tells the
 * error callback and completes the job with false. Only a fully Good second read marks it online.
 */
using System;
using System.Linq;
using CALVELIX.Bo.DTMBO.DeviceModel;
using Fdi.Ui.DataModel;
using uDTM.Common;
using uDTM.Common.JobManager;
using uDTM.DataTypes;
using uFDI.Infrastructure.Datatypes;
using uFDI.Infrastructure.DeviceAccess;
using uFdiDtm.DataContracts;
using uFdiDtm.DeviceBO.Interfaces;

namespace CALVELIX.Bo.DTMBO.Jobs
{
    /// <summary>
    /// Checks that the device answers: reads the parameters of the device's identification menu from the device.
    /// When every one is read the device model is online, otherwise the error goes to the error callback.
    /// </summary>
    public class JobDeviceValidation : Job
    {
        private const string IdentificationMenu = "/device_root_menu/identification/UID";

        private string _InstanceId;
        private IFdiService _FdiService;
        private ErrorCallback _ErrorCallback;
        private ILogger _Log;
        private DeviceDtmBOModel _DeviceModel;

        public JobDeviceValidation(IJobManager jobManager, string instanceId, IFdiService fdiService, ErrorCallback errorCallback, ILogger logger, DeviceDtmBOModel deviceModel)
            : base(jobManager)
        {
            _InstanceId = instanceId;
            _FdiService = fdiService;
            _ErrorCallback = errorCallback;
            _Log = logger;
            _DeviceModel = deviceModel;
        }

        protected override void Execute()
        {
            var menuRead = new uDTMList<ReadSpecifier>
            {
                new ReadSpecifier(new NodeSpecifier(IdentificationMenu, false), AttributeType.Value)
            };

            _FdiService.BeginRead(_InstanceId, EditContextReference.OfflineParameters, menuRead, true, 0, (menuResult) =>
            {
                try
                {
                ReadResult menu = _FdiService.EndRead(menuResult).FirstOrDefault();
                // Only a string value is deserialized; a missing result, another value kind or a
                // layout whose item is not a MenuT leaves identification null.
                MenuT identification = menu != null && menu.Value is StringValue
                    ? Serializer<UidLayoutInformation>.Deserialize(menu.Value.Value.ToString()).Item as MenuT
                    : null;

                var deviceRead = new uDTMList<ReadSpecifier>();
                if (identification != null && identification.ItemList != null)
                {
                    // Items of the menu that are not ParameterT are skipped; each parameter is
                    // read by its node path.
                    foreach (ParameterT parameter in identification.ItemList.OfType<ParameterT>())
                    {
                        deviceRead.Add(new ReadSpecifier(new NodeSpecifier(parameter.NodePath, true), AttributeType.Value));
                    }
                }

                // An empty list would validate nothing, so a null menu or one without parameters
                // fails the job.
                if (deviceRead.Count == 0)
                {
                    Fail(string.Format("The device identification {0} names no parameter.", IdentificationMenu));
                    return;
                }

                // A cancelled job throws here, before the device read, and the catch turns that
                // into Fail.
                _AsyncResult.ThrowIfCancellationRequested();

                _FdiService.BeginRead(_InstanceId, EditContextReference.OnlineParameters, deviceRead, true, 0, (deviceResult) =>
                {
                    try
                    {
                    uDTMList<ReadResult> readResults = _FdiService.EndRead(deviceResult);
                    // The first result that is not Good decides the failure; its inner error text
                    // is added when it has one.
                    ReadResult failed = readResults.FirstOrDefault(result => result.StatusCode != StatusCode.Good);
                    if (failed != null)
                    {
                        string details = failed.InnerErrorInfo != null && failed.InnerErrorInfo.ErrorText != null ? failed.InnerErrorInfo.ErrorText.Text : string.Empty;
                        Fail(string.Format("The device did not answer ({0}). {1}", failed.StatusCode, details));
                        return;
                    }

                    _DeviceModel.DeviceInfo = CommunicationStatus.Online;
                    _Log.Info("JobDeviceValidation::Execute: the device answered");
                    _AsyncResult.Complete(true);
                    }
                    catch (Exception ex)
                    {
                        Fail(ex.Message);
                    }
                }, null);
                }
                catch (Exception ex)
                {
                    Fail(ex.Message);
                }
            }, null);
        }

        private void Fail(string error)
        {
            _Log.Error(string.Format("JobDeviceValidation::Execute: {0}", error));
            // Fail sets the model offline even when it was online before this job.
            _DeviceModel.DeviceInfo = CommunicationStatus.Offline;

            if (_ErrorCallback != null)
            {
                _ErrorCallback(error);
            }

            _AsyncResult.Complete(false);
        }

        protected override void Dispose(bool isDisposed)
        {
            if (isDisposed)
            {
                _ErrorCallback = null;
                _FdiService = null;
                _Log = null;
                _DeviceModel = null;
            }

            base.Dispose(isDisposed);
        }
    }
}
