/*
 * Reads a device's health status through the FDI service and completes the job with a
 * DeviceStatusConfiguration that holds the mapped status flag. Execute starts from a RedBlink
 * status, takes a lock on the GetHealthStatus action node, invokes that action on the online
 * parameters and turns the returned integer into a StatusFlag with GetDeviceStatusFlag. Each step
 * runs in the callback of the asynchronous call before it, so Execute returns before any result
 * exists. Once the lock callback runs, both the success and the failure paths start the lock
 * release and complete the job with the same configuration object, so a failure leaves the initial
 * RedBlink status in place.
 */
using System;
using System.Windows;
using uDTM.Common;
using uDTM.Common.JobManager;
using uDTM.DataTypes;
using uFdiDtm.DataContracts;
using uFdiDtm.DeviceBO;
using uFdiDtm.DeviceBO.Interfaces;
using uFdiDtm.DeviceBO.DataContracts;
using uFDI.Infrastructure.DeviceAccess;
using uFdiDtm.DataContracts.FDIEnums;
using uFDI.Infrastructure.Datatypes;


namespace CALVELIX.Bo.DTMBO.Jobs
{
    /// <summary>
    /// Job class to get the device status
    /// </summary>
    public class JobGetDeviceStatus : Job
    {
        private IFdiService _FdiService;
        private ILogger _Log;

        /// <summary>
        /// Identifies the device instance in every lock, action and release call made to the
        /// service.
        /// </summary>
        string _InstanceId;
        #region Public Methods
        /// <summary>
        ///     Public Constructor to initialize the member variables
        /// </summary>
        public JobGetDeviceStatus(IJobManager jobManager,string instanceId, IFdiService fdiService ,ILogger logger)
            : base(jobManager)
        {
            _InstanceId = instanceId;
            _FdiService = fdiService;
            _Log = logger;
        }
        #endregion

        #region Abstract Methods
        protected override void Execute()
        {
            // Created up front so that every completion path, failures included, hands back this
            // one object; its status changes only when the action returns a usable value.
            DeviceStatusConfiguration deviceStatus = new DeviceStatusConfiguration()
                {
                    DtmDeviceStatus = new DtmDeviceStatus()
                };

            //Updates device status in Device Status panel in DTM GUI
            deviceStatus.DtmDeviceStatus = deviceStatus.DtmDeviceStatus.GetDtmDeviceStatus( StatusFlag.RedBlink,
                                                                                            BooleanType.True,
                                                                                            string.Empty,
                                                                                            string.Empty);
            // The lock, the action invocation and the release all use this one node path, so they
            // must stay in step if it changes.
            NodeSpecifier path = new NodeSpecifier("/ActionSet/GetHealthStatus", true);
            //Check to see if we have lock on this resource
            _FdiService.BeginInitLock(_InstanceId, path, "GetHealthStatus", (result) =>
            {
                try
                {
                    _FdiService.EndInitLock(result);
                }
                catch (Exception ex)
                {
                    // A failed lock acquisition is only logged; the action is still invoked
                    // afterwards.
                    _Log.Exception("uFDIDTM::UpdateDeviceStatus:Exception occured in EndInitLock", ex);
                }
                try
                {
                    _FdiService.BeginInvokeAction(_InstanceId, EditContextReference.OnlineParameters, Guid.NewGuid(), path, (resultCallback) =>
                    {
                        try
                        {
                            DataValue returnValue = _FdiService.EndInvokeAction(resultCallback);
                            // A null result, a null value or an Invalid data type counts as no
                            // reading; the early return still runs the finally block below, so the
                            // lock is released and the job completes with RedBlink.
                            if (returnValue == null || returnValue.Value == null || returnValue.DataType == uFDI.Infrastructure.Datatypes.DataType.Invalid)
                            {
                                _Log.Error("JobGetDeviceStatus::Execute::Failed to get the device status, return value as null");
                                return;
                            }

                            // Convert.ToInt32 throws on a value that is not numeric or does not
                            // fit an int; that lands in the catch below and the status stays
                            // RedBlink.
                            StatusFlag deviceFlag = GetDeviceStatusFlag(Convert.ToInt32(returnValue.Value));
                            //Updates the device status
                            deviceStatus.DtmDeviceStatus = deviceStatus.DtmDeviceStatus.GetDtmDeviceStatus( deviceFlag,
                                                                                                            BooleanType.True,
                                                                                                            string.Empty,
                                                                                                            string.Empty);
                        }
                        catch (Exception ex1)
                        {
                            _Log.Exception("uFDIDTM::UpdateDeviceStatus:Exception occured in EndInvokeAction", ex1);
                        }
                        finally
                        {
                            // Runs on every outcome of the action callback; the release is only
                            // started here, so the job can complete before the lock is actually
                            // freed.
                            DeviceStatusExitLock(path);
                            _AsyncResult.Complete(deviceStatus);
                        }

                    }, null);
                }
                catch (Exception ex2)
                {
                    // Reached when starting the action throws synchronously; the action callback
                    // then never runs, so the lock release and the completion are repeated here.
                    _Log.Exception("uFDIDTM::UpdateDeviceStatus:Exception occured in BeginInvokeAction", ex2);
                    DeviceStatusExitLock(path);
                    _AsyncResult.Complete(deviceStatus);
                }
            }, null);
        }

        /// <summary>
        /// Starts the lock release without waiting for it; failures in starting or finishing the
        /// release are logged and swallowed, so they never stop the job from completing.
        /// </summary>
        private void DeviceStatusExitLock(NodeSpecifier path)
        {
            try
            {
                _FdiService.BeginExitLock(_InstanceId, path, (asyncResult) =>
                {
                    try
                    {
                        _FdiService.EndExitLock(asyncResult);
                    }
                    catch (Exception ex)
                    {
                        _Log.Exception("uFDIDTM::UpdateDeviceStatus:Exception occured in EndExitLock", ex);
            }
                }, null);
            }
            catch (Exception ex)
            {
                _Log.Exception("uFDIDTM::UpdateDeviceStatus:Exception occured in BeginExitLock", ex);
            }
        }

        /// <summary>
        /// Maps the integer from the health status action to a GUI flag: 0, 2, 3 and 4 give
        /// GreenIntense, 1 gives RedBlink and 5 gives Green. Any other value, such as 7 or -1,
        /// falls through to RedIntense.
        /// </summary>
        private StatusFlag GetDeviceStatusFlag(int status)
        {
            StatusFlag deviceFlag = StatusFlag.None;
            switch (status)
            {
                //'Live list Available'
                case 0:
                //'Operational'
                case 2:
                //'Configuration Changed'
                case 3:
                //'Demo Mode'
                case 4:
                    deviceFlag = StatusFlag.GreenIntense;
                    break;

                //'Functional Check'
                case 1:
                    deviceFlag = StatusFlag.RedBlink;
                    break;

                //'Maintenance Required'
                case 5:
                    deviceFlag = StatusFlag.Green;
                    break;
                default:
                    deviceFlag = StatusFlag.RedIntense;
                    break;
            }
            return deviceFlag;
        }
        #endregion

        /// <summary>
        /// Clears only the logger reference, and only when isDisposable is true; base.Dispose runs
        /// in both cases.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            //if dispose success then clear the handlers alocated inside the functions 
            if (isDisposable)
            {
                if (_Log != null)
                {
                    _Log = null;
                }
            }
            base.Dispose(isDisposable);
        }

        #region IDisposable
        /// <summary>
        ///     Clean up any resources being used.
        ///     Executed when job removed from the queue regardless of job execution status 
        /// </summary>
        #endregion IDisposable
    }
}
