/*
 * Acts as the business-object model of a device DTM. It forwards each FDT request (initialize,
 * enable or disable communication, validate, print, compare, get or set parameters, status,
 * upload, download) to one FDI service proxy, mostly by creating a typed job in its JobManager and
 * starting it with BeginJob. Each Begin call returns the job manager's IAsyncResult, and the
 * matching End or Cancel call casts it back to AsyncOperation and looks the job up by its Id, so a
 * Begin/End pair must share the same object. Initialization must finish first, because
 * OnDeviceInitialized stores the PackageInfo whose instance id most later jobs and service calls
 * read. With a trial license, enabling communication arms a ten-hour timer that later shows a user
 * dialog, and Dispose stops that timer, unloads the package instance and releases the service.
 */
#region Namespaces

using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

using uDTM.Common;
using uDTM.Common.DtmCommunication;
using uDTM.Common.JobManager;

using uDTM.DataTypes;

using uDTM.Hart;
using uDTM.Core;
using uFdiDtm.DataContracts;
using uFdiDtm.Common;
using uFdiDtm.Common.Utility;
using uFdiDtm.DeviceBO;
using uFdiDtm.DeviceBO.Interfaces;

using uDTMBase.DeviceDtm.DeviceModel;
using uDTMBase.Common;

using CALVELIX.Bo.DTMBO.Jobs;
#endregion

namespace CALVELIX.Bo.DTMBO.DeviceModel
{
    /// <summary>
    /// Each instance owns one job manager and one FDI service proxy, both created in the
    /// constructor; IDisposable so the trial timer, the package instance and the service are
    /// released together.
    /// </summary>
    public class DeviceDtmBOModel : IUDeviceDtmBOModel, IDisposable
    {
        #region Properties

        /// <summary>
        /// Represents the flag whether in any FDT operation is in process.
        /// </summary>
        public bool IsActionInProgress { get; set; }

        public CommunicationStatus DeviceInfo { get; set; }

        /// <summary>
        /// Backed by _LanguageID, which BeginInitialize passes to the initialization job; a value
        /// set after initialization has completed is not applied to the loaded package by this
        /// class.
        /// </summary>
        public int LanguageId
        {
            get
            {
                return _LanguageID;
            }
            set
            {
                _LanguageID = value;
            }
        }

        public List<string> OfflineParameterMap { get; set; }

        /// <summary>
        /// Null until OnDeviceInitialized runs, so the Begin methods that read
        /// PackageInfo.InstanceInfo must only be called after initialization has completed.
        /// </summary>
        public PackageInfo PackageInfo
        {
            get
            {
                return _PackageInfo;
            }
        }
		
		/// <summary>
		/// Returns the proxy created in the constructor, read under _ServiceProxyLock.
		/// </summary>
		public IFdiService FdiService
        {
            get
            {
                lock (_ServiceProxyLock)
                {
                    return _FdiService;
                }
            }
        }
        #endregion

        #region Protected Fields

        /// <summary>
        /// Supplies AppDataPath, whose Package subfolder BeginInitialize hands to the
        /// initialization job.
        /// </summary>
        protected DtmInfo _DtmInfo;

        #endregion

        #region Events

        /// <summary>
        /// Explicit accessors over _OnDeviceModelInitialized, which OnDeviceInitialized invokes
        /// asynchronously once the package has loaded.
        /// </summary>
        internal event DeviceModelInitialized OnDeviceModelInitialized
        {
            add
            {
                _OnDeviceModelInitialized += value;
            }
            remove
            {
                _OnDeviceModelInitialized -= value;
            }
        }

        #endregion
        #region Private variables

        // Private Properties
        private JobManager _JobManager;

        // Private Fields
        private IOnlineCommunication _OnlineCommunication = null;
        private IOfflineCommunication _OfflineCommunication = null;

        private Dictionary<string, string> _ExportItemMap;

        /// <summary>
        /// Proxy returned by _UFdiDtmService.Initialize; every job created here and every direct
        /// FDI call goes through it.
        /// </summary>
        private IFdiService _FdiService;
        /// <summary>
        /// Owns the proxy's lifetime; Dispose uninitializes and disposes it after the package
        /// instance has been unloaded.
        /// </summary>
        private uFdiDtmService _UFdiDtmService;
        private ILogger _Log;
        /// <summary>
        /// Set by OnDeviceInitialized and cleared in Dispose; its InstanceInfo.InstanceId
        /// identifies the loaded package in FDI calls.
        /// </summary>
        private PackageInfo _PackageInfo;
        /// <summary>
        /// Same object as _OnlineCommunication, seen as a UI connector; it is null when that object
        /// does not implement the interface, and it is used here only to show the trial-expiry
        /// dialog.
        /// </summary>
        private uDTM.Core.IUDtmUIConnector _UIConnector;
        /// <summary>
        /// Set by OnDeviceInitialized and never reset here, so once it is true every later
        /// BeginInitialize completes immediately with true.
        /// </summary>
        private bool _IsInitialized;
        private DeviceModelInitialized _OnDeviceModelInitialized;
        /// <summary>
        /// Default that the constructor always overwrites with its languageId argument.
        /// </summary>
        private int _LanguageID = 1033;


        /// <summary>
        /// Guards reads of _FdiService through the FdiService property.
        /// </summary>
        private object _ServiceProxyLock = new object();
        /// <summary>
        /// Interval 1000 * 3600 * 10 = 36,000,000 ms, which is ten hours; a System.Timers.Timer
        /// starts disabled, and only EndEnableCommunication enables it, for trial licenses.
        /// </summary>
        private System.Timers.Timer _LicenseExpiryNotificationTimer = new System.Timers.Timer(1000 * 3600 * 10);


        #endregion
        #region public Constructors

        /// <summary>
        /// Builds everything a Begin call needs, so the proxy exists before any job is created; the
        /// online communication object serves both as the proxy's transport and as the UI
        /// connector.
        /// </summary>
        public DeviceDtmBOModel(IOnlineCommunication deviceDtmCommunication, IOfflineCommunication offlineCommunication, DtmInfo dtmInfo, int languageId, ILogger logger)
        {
            _OnlineCommunication = deviceDtmCommunication;
            _UIConnector = _OnlineCommunication as uDTM.Core.IUDtmUIConnector;
            _OfflineCommunication = offlineCommunication;
            _DtmInfo = dtmInfo;
            _JobManager = new JobManager();
            _Log = logger;

            _LanguageID = languageId;

            InitializeExportItemMap();

            _UFdiDtmService = new uFdiDtmService(_Log);
            // Initialize receives the online communication object and returns the proxy that is
            // stored and shared by every job.
            _FdiService = _UFdiDtmService.Initialize(_OnlineCommunication);
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// The first call creates a DeviceInitializationJob with the DTM name, package folder,
        /// language and proxy, subscribes OnDeviceInitialized and starts the job; it returns null
        /// if the job manager does not produce that job type. Once initialized, it instead returns
        /// an already-completed ManualAsyncOperation&lt;bool&gt; holding true, which EndInitialize
        /// recognises by its type.
        /// </summary>
        public IAsyncResult BeginInitialize(string dtmName, ErrorCallback errorCallback, AsyncCallback callback, object asyncState)
        {
            _Log.Info("DeviceDtmBOModel::BeginInitialize: (+) BeginInitialize");

            IAsyncResult asyncOperation = null;

            if (!_IsInitialized)
            {
                // The folder is AppDataPath with a Package subfolder appended by Path.Combine.
                string packageFolder = Path.Combine(_DtmInfo.AppDataPath, "Package");

                DeviceInitializationJob deviceInitializeJob = _JobManager.CreateJob(typeof(DeviceInitializationJob), dtmName, packageFolder, _LanguageID,
                    _FdiService, errorCallback, _JobManager, _Log) as DeviceInitializationJob;

                if (deviceInitializeJob != null)
                {
                    // Subscribed before BeginJob so that even a fast-finishing job reaches
                    // OnDeviceInitialized.
                    deviceInitializeJob.OnDeviceInitialized += OnDeviceInitialized;
                    asyncOperation = _JobManager.BeginJob(deviceInitializeJob.JobId, callback, asyncState);
                }

                _Log.Info(string.Format("DeviceDtmBOModel :: BeginInitialize: Returning asyncOperation {0} ", asyncOperation));
                return asyncOperation;
            }

            // Else part
            ManualAsyncOperation<bool> manualAsyncResult = new ManualAsyncOperation<bool>(
                (result, cancelToken) =>
                {
                    // Only marks success; no device work is repeated on this path.
                    result.SetComplete(true);
                }, null, null, _Log);

            // Started here so that EndInitialize's wait on its handle can return.
            manualAsyncResult.Execute();
            asyncOperation = manualAsyncResult;
            return asyncOperation;
        }



        /// <summary>
        /// Job callback: records the initialized flag and the loaded PackageInfo before notifying
        /// listeners, so handlers already see InstanceInfo set. BeginInvoke queues the delegate
        /// without waiting for it, and removing the handler afterwards stops the job from keeping a
        /// reference to this model.
        /// </summary>
        private void OnDeviceInitialized(object sender, PackageInfo packageInfo)
        {
            _IsInitialized = true;
            _PackageInfo = packageInfo;

            if (_OnDeviceModelInitialized != null)
            {
                _OnDeviceModelInitialized.BeginInvoke(null, null);
            }

            if (sender is DeviceInitializationJob)
            {
                (sender as DeviceInitializationJob).OnDeviceInitialized -= OnDeviceInitialized;

            }
        }

        /// <summary>
        /// Mirrors the two kinds of result BeginInitialize can return: the already-initialized
        /// ManualAsyncOperation is waited on and read directly, and anything else is treated as a
        /// job's AsyncOperation whose result the job manager returns as bool.
        /// </summary>
        public bool EndInitialize(IAsyncResult asyncResult)
        {
            _Log.Info("DeviceDtmBOModel (+) EndInitialize");
            bool initializationResult = false;
            if (asyncResult is ManualAsyncOperation<bool>)
            {
                // Waiting first ensures Result is read only after SetComplete has run.
                asyncResult.AsyncWaitHandle.WaitOne();
                initializationResult = (asyncResult as ManualAsyncOperation<bool>).Result;
            }
            else
            {
                Guid asyncOperationId = (asyncResult as AsyncOperation).Id;
                initializationResult = (bool)_JobManager.EndJobWithResult(asyncOperationId);
            }           

            _Log.Info(string.Format("DeviceDtmBOModel :: EndInitialize: Returning result {0}", initializationResult));

            return initializationResult;
        }

        public IAsyncResult BeginEnableCommunication(AsyncCallback callback, object asyncState)
        {
            _Log.Info("DeviceDtmBOModel :: BeginEnableCommunication: Returning asyncOperation ");
            // Goes straight to the proxy rather than through a job, using the loaded package's
            // instance id.
            return _FdiService.BeginEnableCommunication(PackageInfo.InstanceInfo.InstanceId, callback, asyncState);
        }

        /// <summary>
        /// Any exception from the proxy is logged and turned into false. On success with a trial
        /// license it arms the ten-hour timer, whose handler removes itself when it fires.
        /// </summary>
        public bool EndEnableCommunication(IAsyncResult asyncResult)
        {
            try
            {
                bool result = _FdiService.EndEnbleCommunication(asyncResult);

                if (result && _PackageInfo.InstanceInfo.LicenseType == LicenseType.trial)
                {
                    _Log.Info("You are using trial version of uFdiDtm!.DTM will work for ten hour and after that it stops the communication with device.");
                    _LicenseExpiryNotificationTimer.Elapsed += OnLicenseExpiryNotificationTimer_Elapsed;
                    _LicenseExpiryNotificationTimer.Enabled = true;
                }
                return result;
            }
            catch (Exception ex)
            {
                _Log.Info(string.Format("DeviceDtmBOModel :: EndEnableCommunication: Exception occured {0}", ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Shows Checking progress on the status bar when the online communication object is a
        /// UDeviceDtm, then starts a JobDeviceValidation that also receives this model and the
        /// error callback.
        /// </summary>
        public IAsyncResult BeginValidateDevice(Guid invokeId, ErrorCallback errorCallback, AsyncCallback callback, object asyncState)
        {
            _Log.Info("DeviceDtmBOModel (+) BeginValidateDevice");
            IAsyncResult asyncResult = null;

            if (_OnlineCommunication != null && _OnlineCommunication is uDTMBase.DeviceDtm.UDeviceDtm)
            {
                (_OnlineCommunication as uDTMBase.DeviceDtm.UDeviceDtm).NotifyStatusbarInfo(StatusBarEventTypes.Progress, "Checking");
            }

            var deviceValidationJob = _JobManager.CreateJob(typeof(JobDeviceValidation), _JobManager, _PackageInfo.InstanceInfo.InstanceId,
                _FdiService, errorCallback, _Log,this) as JobDeviceValidation;

            if (deviceValidationJob != null)
            {
                asyncResult = _JobManager.BeginJob(deviceValidationJob.JobId, callback, asyncState);
            }

            _Log.Info("DeviceDtmBOModel :: BeginValidateDevice: Returning asyncResult IAsyncResult");

            return asyncResult;
        }

        /// <summary>
        /// Returns false for anything that is not an AsyncOperation, including the null that
        /// BeginValidateDevice returns when no job was created.
        /// </summary>
        public bool EndValidateDevice(IAsyncResult asyncResult)
        {
            _Log.Info("DeviceDtmBOModel (+) EndValidateDevice");

            if (asyncResult is AsyncOperation)
            {
                Guid operationId = (asyncResult as AsyncOperation).Id;
                return (bool)_JobManager.EndJobWithResult(operationId);
            }

            _Log.Info("DeviceDtmBOModel :: EndValidateDevice: Returning bool");

            return false;
        }

        /// <summary>
        /// Cancels the validation job by its operation Id; asyncResult must be the AsyncOperation
        /// returned by BeginValidateDevice.
        /// </summary>
        public void CancelValidateDevice(IAsyncResult asyncResult)
        {
            _Log.Info("DeviceDtmBOModel (+) BeginCloseEditContext");
            Guid operationId = (asyncResult as AsyncOperation).Id;
            _JobManager.CancelJob(operationId);
            _Log.Info("DeviceDtmBOModel (-) BeginCloseEditContext");

        }

        public IAsyncResult BeginDisableCommunication(AsyncCallback callback, object asyncState)
        {
            _Log.Info("DeviceDtmBOModel :: BeginDisableCommunication: Returning  IAsyncResult");
            // Always passes DisableReason.End_Session as the reason for disabling.
            return _FdiService.BeginDisableCommunication(PackageInfo.InstanceInfo.InstanceId, DisableReason.End_Session, callback, asyncState);
        }

        public bool EndDisableCommunication(IAsyncResult asyncResult)
        {
            _Log.Info("DeviceDtmBOModel :: EndDisableCommunication: Returning bool");
            return _FdiService.EndDisableCommunication(asyncResult);

        }

        /// <summary>
        /// Unlike the other cancel methods, this one bypasses the job manager and cancels the
        /// AsyncOperation&lt;bool&gt; directly: null throws ArgumentNullException and any other
        /// type throws InvalidCastException.
        /// </summary>
        public void CancelDisconnect(IAsyncResult asyncResult)
        {
            _Log.Info("DeviceDtmBOModel (+) CancelDisconnect");
            if (asyncResult == null)
            {
                throw new ArgumentNullException("CancelDisConnect : Argument asyncResult  is null.");
            }

            if (!(asyncResult is AsyncOperation<bool>))
            {
                throw new InvalidCastException("CancelDisConnect : Argument asyncResult is not a AsyncOperation<bool> type.");
            }

            (asyncResult as AsyncOperation<bool>).Cancel();
            _Log.Info("DeviceDtmBOModel (-) CancelDisconnect");
        }
        /// <summary>
        /// Starts a JobPrintParameters with the function call id, operation mode and the progress,
        /// abort and error callbacks; EndPrint returns the job's DocumentVariables.
        /// </summary>
        public IAsyncResult BeginPrint(int funcCallID, OperationMode operationMode, ProgressCallback progressCallBack, AbortCallback abortCallBack, ErrorCallback errorCallBack, AsyncCallback callback, object asyncState)
        {
            _Log.Info("DeviceDtmBOModel (+) BeginPrint");
            IAsyncResult asyncResult = null;

            var job = _JobManager.CreateJob(typeof(JobPrintParameters), _JobManager, PackageInfo.InstanceInfo.InstanceId, funcCallID,
                _FdiService, operationMode, _Log, progressCallBack, abortCallBack, errorCallBack) as JobPrintParameters;

            if (job != null)
                asyncResult = _JobManager.BeginJob(job.JobId, callback, asyncState);

            _Log.Info("DeviceDtmBOModel :: BeginPrint: Returning asyncResult IAsyncResult ");

            return asyncResult;
        }

        /// <summary>
        /// The job result is cast to DocumentVariables, so asyncResult must come from BeginPrint;
        /// null or another IAsyncResult type fails when its Id is read.
        /// </summary>
        public DocumentVariables EndPrint(IAsyncResult asyncResult)
        {
            _Log.Info("DeviceDtmBOModel  (+) EndPrint");

            Guid operationId = (asyncResult as AsyncOperation).Id;

            _Log.Info("DeviceDtmBOModel :: EndPrint: Returning DocumentVariables");

            return (DocumentVariables)_JobManager.EndJobWithResult(operationId);
        }

        public void CancelPrint(IAsyncResult asyncResult)
        {
            _Log.Info("DeviceDtmBOModel (+) CancelPrint");
            Guid operationId = (asyncResult as AsyncOperation).Id;
            _JobManager.CancelJob(operationId);
            _Log.Info("DeviceDtmBOModel (-) CancelPrint");
        }

        #region Online Compare

        /// <summary>
        /// The compare job receives this model, the proxy, the instance id and the progress and
        /// abort callbacks; EndOnlineCompare returns its OnlineCompareResult.
        /// </summary>
        public IAsyncResult BeginOnlineCompare(ProgressCallback progressCallBack, AbortCallback abortCallBack, AsyncCallback callback, object asyncState)
        {
            _Log.Info("DeviceDtmBOModel (+) BeginOnlineCompare");
            IAsyncResult asyncResult = null;

            var job = _JobManager.CreateJob(typeof(JobOnlineCompare), _JobManager, this, _FdiService, _PackageInfo.InstanceInfo.InstanceId,
                _Log, progressCallBack, abortCallBack) as JobOnlineCompare;

            if (job != null)
                asyncResult = _JobManager.BeginJob(job.JobId, callback, asyncState);

            _Log.Info("DeviceDtmBOModel :: BeginOnlineCompare: Returning IAsyncResult");

            return asyncResult;
        }

        public OnlineCompareResult EndOnlineCompare(IAsyncResult asyncResult)
        {
            _Log.Info("DeviceDtmBOModel (+) EndOnlineCompare");

            Guid operationId = (asyncResult as AsyncOperation).Id;

            _Log.Info("DeviceDtmBOModel Returning OnlineCompareResult ");

            // The cast requires that this operation Id belongs to a job started by
            // BeginOnlineCompare.
            return (OnlineCompareResult)_JobManager.EndJobWithResult(operationId);
        }

        public void CancelOnlineCompare(IAsyncResult asyncResult)
        {
            _Log.Info("DeviceDtmBOModel (+) CancelOnlineCompare");
            Guid operationId = (asyncResult as AsyncOperation).Id;
            _JobManager.CancelJob(operationId);
            _Log.Info("DeviceDtmBOModel (-) CancelOnlineCompare");
        }

        #endregion

        #region Read

        public IAsyncResult BeginRead(string context, string itemsToRead, AsyncCallback callback, object asyncState)
        {
            _Log.Info("DeviceDtmBOModel (+) BeginRead");

            //Not Implemented

            _Log.Info("DeviceDtmBOModel :: BeginRead: Returning IAsyncResult ");

            return null;
        }

        public string EndRead(IAsyncResult asyncResult)
        {
            _Log.Info("DeviceDtmBOModel (+) EndRead");

            Guid operationId = (asyncResult as AsyncOperation).Id;

            _Log.Info("DeviceDtmBOModel :: EndRead: Returning string");

            return (string)_JobManager.EndJobWithResult(operationId);
        }

        public void CancelRead(IAsyncResult asyncResult)
        {
            _Log.Info("DeviceDtmBOModel::CancelRead: (+) CancelRead");
            Guid operationId = (asyncResult as AsyncOperation).Id;
            _JobManager.CancelJob(operationId);
            _Log.Info("DeviceDtmBOModel::CancelRead: (-) CancelRead");

        }

        #endregion

        #region Write
        public IAsyncResult BeginWrite(string context, string itemToWrite, AsyncCallback callback, object asyncState)
        {
            _Log.Info("DeviceDtmBOModel (+) BeginWrite");

            //Not Implemented

            _Log.Info("DeviceDtmBOModel :: BeginWrite: Returning IAsyncResult");
            return null;
        }

        public string EndWrite(IAsyncResult asyncResult)
        {
            _Log.Info("DeviceDtmBOModel (+) EndWrite");

            Guid operationId = (asyncResult as AsyncOperation).Id;

            _Log.Info("DeviceDtmBOModel :: EndWrite: Returning asyncOperation string");

            return (string)_JobManager.EndJobWithResult(operationId);
        }

        public void CancelWrite(IAsyncResult asyncResult)
        {
            _Log.Info("DeviceDtmBOModel (+) CancelWrite");

            Guid operationId = (asyncResult as AsyncOperation).Id;
            _JobManager.CancelJob(operationId);

            _Log.Info("DeviceDtmBOModel (-) CancelWrite");


        }
        #endregion

        #region Get Parameters
        
        /// <summary>
        /// The only job here that receives the offline communication object; it also gets the
        /// application domain and this model.
        /// </summary>
        public IAsyncResult BeginGetParameters(string applicationDomain, AsyncCallback callback, object asyncState)
        {
            _Log.Info("DeviceDtmBOModel (+) BeginGetParameters");
            IAsyncResult asyncResult = null;

            var job = _JobManager.CreateJob(typeof(JobGetParameters), _JobManager, this, _OfflineCommunication,
                applicationDomain, _FdiService, _Log) as JobGetParameters;

            if (job != null)
                asyncResult = _JobManager.BeginJob(job.JobId, callback, asyncState);

            _Log.Info("DeviceDtmBOModel :: BeginGetParameters: Returning IAsyncResult");

            return asyncResult;
        }

        public DtmVariables EndGetParameters(IAsyncResult asyncResult)
        {
            _Log.Info("DeviceDtmBOModel (+) EndGetParameters");

            Guid operationId = (asyncResult as AsyncOperation).Id;

            _Log.Info("DeviceDtmBOModel :: EndGetParameters: Returning DtmVariables ");

            // The cast requires that the job was started by BeginGetParameters.
            return (DtmVariables)_JobManager.EndJobWithResult(operationId);
        }

        #endregion

        #region Set Parameters

        /// <summary>
        /// Hands the caller's DtmVariables and error callback to JobSetParameters along with this
        /// model; EndSetParameters returns the job's bool.
        /// </summary>
        public IAsyncResult BeginSetParameters(DtmVariables dtmVariables, ErrorCallback errorCallback, AsyncCallback callback, object asyncState)
        {
            _Log.Info("DeviceDtmBOModel (+) BeginSetParameters");

            IAsyncResult asyncResult = null;

            var job = _JobManager.CreateJob(typeof(JobSetParameters), _JobManager, this, dtmVariables, _FdiService,
                errorCallback, _Log) as JobSetParameters;

            if (job != null)
                asyncResult = _JobManager.BeginJob(job.JobId, callback, asyncState);

            _Log.Info("DeviceDtmBOModel :: BeginSetParameters: Returning IAsyncResult");

            return asyncResult;
        }

        public bool EndSetParameters(IAsyncResult asyncResult)
        {
            _Log.Info("DeviceDtmBOModel (+) EndSetParameters");

            Guid operationId = (asyncResult as AsyncOperation).Id;

            _Log.Info("DeviceDtmBOModel :: EndSetParameters: Returning bool");

            return (bool)_JobManager.EndJobWithResult(operationId);
        }

        #endregion

        #region Device Status

         /// <summary>
         /// Needs only the instance id and proxy; EndGetDeviceStatus returns the job's
         /// DeviceStatusConfiguration.
         /// </summary>
         public IAsyncResult BeginGetDeviceStatus(AsyncCallback callback, object asyncState)
        {
            _Log.Info("DeviceDtmBOModel (+) BeginGetDeviceStatus");
            IAsyncResult asyncResult = null;

            var job = _JobManager.CreateJob(typeof(JobGetDeviceStatus), _JobManager, PackageInfo.InstanceInfo.InstanceId,
                _FdiService, _Log) as JobGetDeviceStatus;

            if (job != null)
                asyncResult = _JobManager.BeginJob(job.JobId, callback, asyncState);

            _Log.Info("DeviceDtmBOModel :: BeginGetDeviceStatus: Returning asyncResult IAsyncResult");

            return asyncResult;
        }

        public DeviceStatusConfiguration EndGetDeviceStatus(IAsyncResult asyncResult)
        {
            _Log.Info("DeviceDtmBOModel (+) EndGetDeviceStatus");

            Guid operationId = (asyncResult as AsyncOperation).Id;

            _Log.Info("DeviceDtmBOModel :: EndGetDeviceStatus: Returning DeviceStatusConfiguration ");

            return (DeviceStatusConfiguration)_JobManager.EndJobWithResult(operationId);
        }

        #endregion

        #region Single Device/Instance Data Operation

        #region  Device  Single Data Operation

        public IAsyncResult BeginGetSingleDeviceDataItemList(AsyncCallback callback, object asyncState)
        {
            throw new NotImplementedException();
        }

        public DtmItemInfoList EndGetSingleDeviceDataItemList(IAsyncResult asyncResult)
        {
            throw new NotImplementedException();
        }

        public IAsyncResult BeginSingleDeviceDataRead(DtmItemSelectionList itemConfig, AsyncCallback callback, object asyncState)
        {
            throw new NotImplementedException();
        }

        public DtmItemList EndSingleDeviceDataRead(IAsyncResult asyncResult)
        {
            throw new NotImplementedException();
        }

        public IAsyncResult BeginSingleDeviceDataWrite(OperationMode operationMode, DtmItemList itemConfig, AsyncCallback callback, object asyncState)
        {
            throw new NotImplementedException();
        }

        public DtmItemList EndSingleDeviceDataWrite(IAsyncResult asyncResult)
        {
            throw new NotImplementedException();
        }

        #endregion
        #region  Instance Single Data Operation

        public IAsyncResult BeginGetSingleInstanceItemList(AsyncCallback callback, object asyncState)
        {
            throw new NotImplementedException();
        }

        public DtmItemInfoList EndGetSingleInstanceItemList(IAsyncResult asyncResult)
        {
            throw new NotImplementedException();
        }

        public IAsyncResult BeginSingleInstanceRead(DtmItemSelectionList itemConfig, AsyncCallback callback, object asyncState)
        {
            throw new NotImplementedException();
        }

        public DtmItemList EndSingleInstanceRead(IAsyncResult asyncResult)
        {
            throw new NotImplementedException();
        }

        public IAsyncResult BeginSingleInstanceWrite(OperationMode operationMode, DtmItemList itemConfig, AsyncCallback callback, object asyncState)
        {
            throw new NotImplementedException();
        }

        public DtmItemList EndSingleInstanceWrite(IAsyncResult asyncResult)
        {
            throw new NotImplementedException();
        }
        #endregion

        // Cancel Single Device or Single Instance Data Operation

        public void CancelSingleDeviceDataOperation(IAsyncResult asyncResult)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Upload / Download
        /// <summary>
        /// Starts a JobUploadParameters with the instance id, the proxy and the progress, abort and
        /// error callbacks; EndUploadRequest returns the job's bool.
        /// </summary>
        public IAsyncResult BeginUploadRequest(Guid invokeId, ProgressCallback progressCallBack, AbortCallback abortCallBack, ErrorCallback errorCallback, AsyncCallback callback, object asyncState)
        {
            _Log.Info("DeviceDtmBOModel (+) BeginUploadRequest");

            IAsyncResult asyncResult = null;

            var job = _JobManager.CreateJob(typeof(JobUploadParameters), _JobManager, PackageInfo.InstanceInfo.InstanceId, _FdiService,
                progressCallBack, abortCallBack, errorCallback, _Log) as JobUploadParameters;

            if (job != null)
                asyncResult = _JobManager.BeginJob(job.JobId, callback, asyncState);

            _Log.Info("DeviceDtmBOModel :: BeginUploadRequest: Returning IAsyncResult");

            return asyncResult;
        }

        public bool EndUploadRequest(IAsyncResult asyncResult)
        {
            _Log.Info("DeviceDtmBOModel (+) EndUploadRequest");

            Guid operationId = (asyncResult as AsyncOperation).Id;

            bool response = (bool)_JobManager.EndJobWithResult(operationId);

            _Log.Info("DeviceDtmBOModel :: BeginCloseEditContext: Returning bool.");

            return response;
        }

        /// <summary>
        /// Same shape as BeginUploadRequest, but with JobDownloadParameters.
        /// </summary>
        public IAsyncResult BeginDownloadRequest(Guid invokeId, ProgressCallback progressCallBack, AbortCallback abortCallBack, ErrorCallback errorCallback, AsyncCallback callback, object asyncState)
        {
            _Log.Info("DeviceDtmBOModel (+) BeginDownloadRequest");

            IAsyncResult asyncResult = null;

            var job = _JobManager.CreateJob(typeof(JobDownloadParameters), _JobManager, PackageInfo.InstanceInfo.InstanceId,
                _FdiService, progressCallBack, abortCallBack, errorCallback, _Log) as JobDownloadParameters;

            if (job != null)
                asyncResult = _JobManager.BeginJob(job.JobId, callback, asyncState);

            _Log.Info("DeviceDtmBOModel :: BeginDownloadRequest: Returning IAsyncResult");

            return asyncResult;
        }

        public bool EndDownloadRequest(IAsyncResult asyncResult)
        {
            _Log.Info("DeviceDtmBOModel (+) EndDownloadRequest");

            Guid operationId = (asyncResult as AsyncOperation).Id;

            bool response = (bool)_JobManager.EndJobWithResult(operationId);

            _Log.Info("DeviceDtmBOModel :: EndDownloadRequest: Returning bool");

            return response;
        }

        /// <summary>
        /// Serves both upload and download, since both are jobs looked up by their AsyncOperation
        /// Id.
        /// </summary>
        public void CancelUploadDownloadOperation(IAsyncResult asyncResult)
        {
            _Log.Info("DeviceDtmBOModel (+) CancelUploadDownloadOperation");

            Guid operationId = (asyncResult as AsyncOperation).Id;
            _JobManager.CancelJob(operationId);
            _Log.Info("DeviceDtmBOModel (-) CancelUploadDownloadOperation");
        }

        #endregion

        #region Cancel Read/Write Operation

        public void CancelDeviceRead(IAsyncResult asyncResult)
        {
            throw new NotImplementedException();
        }
       
        public void CancelDeviceWrite(IAsyncResult asyncResult)
        {
            throw new NotImplementedException();
        }
        #endregion
        #endregion

        #region Private Methods

        /// <summary>
        /// Runs on a timer thread ten hours after communication was enabled on a trial license. It
        /// unsubscribes and disables the timer first, so the dialog is shown only once, then builds
        /// a warning FDT user message titled with the device name.
        /// </summary>
        private void OnLicenseExpiryNotificationTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _LicenseExpiryNotificationTimer.Elapsed -= OnLicenseExpiryNotificationTimer_Elapsed;
            _LicenseExpiryNotificationTimer.Enabled = false;

            string filename;
           #region Yoke dialog box from here
          
            FDTUserMessage msg = new FDTUserMessage();

            msg.Title = _PackageInfo.CatalogItem.GetDeviceName();

            msg.TextLine = new List<TextLine>(){
                    new TextLine(){
                    String = "Your trial license session has ended! \n\nTo continue with trial license, please disconnect and connect the DTM.\n\nTo continue with valid license session, please contact Ixtalio for the license."                   
                    }
                };
            msg.MessageButtons = MessageButtons.OK;
            msg.MessageType = MessageType.warning;
            msg.ResultMessage = ResultMessage.ok;
            // The serialized message is what ShowUserDialog receives.
            filename=Serializer<FDTUserMessage>.Serialize(msg, null, null);
            _UIConnector.ShowUserDialog(filename);
            #endregion
        }
        private void InitializeExportItemMap()
        {
            _ExportItemMap = new Dictionary<string, string>();
        }
        /// <summary>
        /// Public entry that runs the full managed teardown in Dispose(true).
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Teardown order matters: the timer is stopped so its dialog cannot fire mid-teardown, the
        /// package instance is unloaded while the proxy still exists, then the service that owns
        /// the proxy is uninitialized and disposed, and finally the references are dropped.
        /// </summary>
        protected virtual void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (_LicenseExpiryNotificationTimer != null)
                {
                    _LicenseExpiryNotificationTimer.Elapsed -= OnLicenseExpiryNotificationTimer_Elapsed;
                    _LicenseExpiryNotificationTimer.Enabled = false;
                }

                if (_PackageInfo != null && _PackageInfo.InstanceInfo != null)
                {
                    try
                    {
                        // Blocks the disposing thread for four seconds before the unload request.
                        System.Threading.Thread.Sleep(4000);
                        // Waits synchronously for the unload; any exception is swallowed so the
                        // rest of teardown still runs.
                        IAsyncResult unloadPkgAsync = _FdiService.BeginUnloadPackageInstance(_PackageInfo.InstanceInfo.InstanceId, null, null);
                        _FdiService.EndUnloadPackageInstance(unloadPkgAsync);
                    }
                    catch (Exception)
                    {
                    }
                }

                if (_UFdiDtmService != null)
                {
                    _UFdiDtmService.Uninitialize();
                    _UFdiDtmService.Dispose();
                    _UFdiDtmService = null;
                }

                if (_ExportItemMap != null)
                {
                    _ExportItemMap.Clear();
                    _ExportItemMap = null;
                }                
                _PackageInfo = null;

                // After this, Begin and End calls on this model can no longer reach a job manager.
                _JobManager = null;
                _OnlineCommunication = null;
                _OfflineCommunication = null;
            }
        }
        #endregion

    }

}
