/*
 * Runs as a job of the job manager: Execute starts an asynchronous package load on the FDI
 * service. The load's callback passes the package info to the subscribers of OnDeviceInitialized
 * and then completes the job's async result with true. A missing service completes the job with
 * false. Any exception in the callback, including one thrown by a subscriber, is logged, passed to
 * the error callback and completes the job with false.
 */
using System;
using uDTM.Common;
using uDTM.Common.JobManager;
using uFdiDtm.Common;
using uFdiDtm.DeviceBO.Interfaces;

namespace CALVELIX.Bo.DTMBO.Jobs
{
    /// <summary>
    /// Loads the DTM's device package from its package folder into a package instance of the FDI service
    /// and hands the package info to the device model through <see cref="OnDeviceInitialized"/>.
    /// </summary>
    public class DeviceInitializationJob : Job
    {
        private string _DtmName;
        private string _PackageFolder;
        private int _LanguageId;
        private IFdiService _FdiService;
        private ErrorCallback _ErrorCallback;
        private ILogger _Log;
        private DeviceInitialized _OnDeviceInitialized;

        public DeviceInitializationJob(string dtmName, string packageFolder, int languageId, IFdiService fdiService, ErrorCallback errorCallback, IJobManager jobManager, ILogger logger)
            : base(jobManager)
        {
            _DtmName = dtmName;
            _PackageFolder = packageFolder;
            _LanguageId = languageId;
            _FdiService = fdiService;
            _ErrorCallback = errorCallback;
            _Log = logger;
        }

        internal event DeviceInitialized OnDeviceInitialized
        {
            add
            {
                _OnDeviceInitialized += value;
            }
            remove
            {
                _OnDeviceInitialized -= value;
            }
        }

        protected override void Execute()
        {
            // Without a service the job fails at once, and the error callback is not told.
            if (_FdiService == null)
            {
                _Log.Error("DeviceInitializationJob::Execute: _FdiService is null");
                _AsyncResult.Complete(false);
                return;
            }

            _Log.Info(string.Format("DeviceInitializationJob::Execute: loading the package of {0} from {1}", _DtmName, _PackageFolder));

            _FdiService.BeginLoadPackageInstance(_PackageFolder, _LanguageId, (result) =>
            {
                try
                {
                    // Any exception from EndLoadPackageInstance is handled by the catch below.
                    PackageInfo packageInfo = _FdiService.EndLoadPackageInstance(result);

                    // Subscribers run before Complete, so they see the package info before the
                    // job's result is completed.
                    if (_OnDeviceInitialized != null)
                    {
                        _OnDeviceInitialized(this, packageInfo);
                    }

                    _AsyncResult.Complete(true);
                }
                catch (Exception ex)
                {
                    _Log.Exception("DeviceInitializationJob::Execute: Failed to load the package instance", ex);

                    if (_ErrorCallback != null)
                    {
                        _ErrorCallback(string.Format("{0}: the device package in {1} could not be loaded. {2}", _DtmName, _PackageFolder, ex.Message));
                    }

                    _AsyncResult.Complete(false);
                }
            }, null);
        }

        protected override void Dispose(bool isDisposed)
        {
            if (isDisposed)
            {
                // Dropping the delegates and the service lets the job release its subscribers and
                // the service once it is disposed.
                _OnDeviceInitialized = null;
                _ErrorCallback = null;
                _FdiService = null;
                _Log = null;
            }

            base.Dispose(isDisposed);
        }
    }
}
