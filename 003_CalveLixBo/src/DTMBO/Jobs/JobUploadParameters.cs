/*
 * Reads a device instance's online parameters through an FDI upload, run as an asynchronous job.
 * Execute subscribes to the service's up/download dialog event, creates an online edit context
 * synchronously and starts BeginUpload with a callback that completes the job. While the upload
 * runs, OnHandleUpDownlaodDialogRequest answers each dialog request and forwards progress and
 * abort notices to the callbacks. It also collects warning and error lines in _ErrorString and
 * sets _IsUploadFailed on errors. The upload callback needs an Okay result and no error dialog to
 * succeed; otherwise it passes the collected text to _ErrorCallback.
 */
using System;
using System.Text;
using uDTM.Common;
using uDTM.Common.JobManager;
using uDTM.Common.DataContracts;
using uFDI.Infrastructure.DeviceAccess;
using uFdiDtm.DataContracts;
using uFdiDtm.DataContracts.UpDownload;
using uFdiDtm.DeviceBO.Interfaces;

namespace CALVELIX.Bo.DTMBO.Jobs
{
    /// <summary>
    /// This class to upload the parameters to catch the device parameters.
    /// </summary>
    public class JobUploadParameters : Job
    {
        private ILogger _Log;

        private ProgressCallback _ProgressCallBack;

        private AbortCallback _AbortCallBack;

        private ErrorCallback _ErrorCallback;

        private IFdiService _FdiServiceClient;

        private StringBuilder _ErrorString;

        private string _InstanceId;

        /// <summary>
        /// Kept so that a cancellation noticed in the dialog handler can cancel this particular
        /// upload through _FdiServiceClient.Cancel.
        /// </summary>
        private IAsyncResult _UploadOperation;

        /// <summary>
        /// Set by the dialog handler on Error or AbortOperation requests. The upload callback fails
        /// the job when this is set, even if the service reports Okay.
        /// </summary>
        bool _IsUploadFailed;

        public JobUploadParameters(IJobManager jobManager, string instanceId, IFdiService fdiServiceClient, ProgressCallback progressCallback, AbortCallback abortCallback, ErrorCallback errorCallback, ILogger log)
            : base(jobManager)
        {
            _Log = log;
            _InstanceId = instanceId;
            _ProgressCallBack = progressCallback;
            _AbortCallBack = abortCallback;
            _ErrorCallback = errorCallback;
            _FdiServiceClient = fdiServiceClient;
            _ErrorString = new StringBuilder();
        }

        protected override void Execute()
        {
            // Without a service client nothing can run, so the job fails at once.
            if (_FdiServiceClient == null)
            {
                _Log.Error("JobUploadParameters:: Execute: _FdiServiceClient is null");
                _AsyncResult.Complete(false);
                return;
            }

            // Subscribed before the upload starts so that dialog requests raised during it reach
            // this job; Dispose removes the handler again.
            _FdiServiceClient.OnHandleUpDownloadDialogRequest += new HandleUpDownloadDialogRequest(OnHandleUpDownlaodDialogRequest);

            // Calling End right after Begin blocks this thread until the online edit context
            // exists, and the upload then runs against that context.
            IAsyncResult result = _FdiServiceClient.BeginCreateEditContext(_InstanceId, EditContextReference.OnlineParameters,
            null, null);

            EditContextReference editContextReference = _FdiServiceClient.EndCreateEditContext(result);

            try
            {
                _UploadOperation = _FdiServiceClient.BeginUpload(_InstanceId, editContextReference,
                (operationResult) =>
                {
                    DmsUploadResult dmsUploadResult = null;
                    try
                    {
                        dmsUploadResult = _FdiServiceClient.EndUpload(operationResult);
                        //set true only when response status code is 0.
                        if (dmsUploadResult.ResultCode == StatusCode.Okay && !_IsUploadFailed)
                        {
                            _AsyncResult.Complete(true);
                        }
                        else
                        {
                            // Collected lines are reported only on failure; on success, any
                            // warnings gathered in _ErrorString are not passed to _ErrorCallback.
                            if (_ErrorCallback != null && !string.IsNullOrEmpty(_ErrorString.ToString()))
                            {
                                _ErrorCallback(_ErrorString.ToString());
                            }
                            _AsyncResult.Complete(false);
                        }
                    }
                    catch (Exception ex)
                    {
                        _Log.Exception("JobUploadParameters:: Execute: Failed to upload result {e.Message}", ex);
                        _AsyncResult.Complete(false);
                    }
                }, null);
            }
            catch (Exception ex)
            {
                _Log.Exception("JobUploadParameters:: Execute: Failed to upload result {e.Message}", ex);
                _AsyncResult.Complete(false);
            }
        }

        private void OnHandleUpDownlaodDialogRequest(System.Guid transactionId, DialogRequest dialogRequest)
        {
            Action<DialogResponse> sendUpDownloadDialogResponse = (dialogResponse) =>
            {
                _FdiServiceClient.SendUpDownloadDialogResponse(_InstanceId, transactionId, dialogResponse);
            };

            try
            {
                // Checked on each dialog request, so a cancelled job is noticed the next time the
                // service asks something, and it is handled in the
                // AsyncOperationCancelledException branch.
                _AsyncResult.ThrowIfCancellationRequested();

                switch (dialogRequest.DialogType)
                {
                    case DialogRequestType.Progress:
                        ProgressInfo uploadProgressDetails = new ProgressInfo((int)dialogRequest.ProgressInPercent, transactionId)
                        {
                            Message = dialogRequest.Message
                        };
                        // Progress is acknowledged with Ok before the progress callback runs.
                        sendUpDownloadDialogResponse(DialogResponse.Ok);

                        if (_ProgressCallBack != null)
                        {
                            _ProgressCallBack(uploadProgressDetails);
                        }
                        break;

                    // The abort question is always answered with Abort, after _AbortCallBack has
                    // been informed.
                    case DialogRequestType.AbortQuestion:

                        if (_AbortCallBack != null)
                        {
                            _AbortCallBack(new AbortMessage(dialogRequest.Details));
                        }

                        sendUpDownloadDialogResponse(DialogResponse.Abort);
                        break;

                    case DialogRequestType.Warning:
                    case DialogRequestType.Information:
                        // IsLogMessage selects Message, otherwise Details is used. Warnings and
                        // information are only recorded and do not fail the upload.
                        string warningMessage = (dialogRequest.IsLogMessage == true) ? dialogRequest.Message : dialogRequest.Details;
                        string message = string.Format("Warning : {0}", warningMessage);
                        FailedParameterList(message);
                        sendUpDownloadDialogResponse(DialogResponse.Ok);
                        break;

                    case DialogRequestType.Error:
                    case DialogRequestType.AbortOperation:
                        string errorMessage = (dialogRequest.IsLogMessage == true) ? dialogRequest.Message : dialogRequest.Details;
                        string errorLine = string.Format("Error : {0}", errorMessage);
                        FailedParameterList(errorLine);
                        sendUpDownloadDialogResponse(DialogResponse.Ok);
                        // Marks the upload as failed, so the completion callback returns false
                        // even when the result code is Okay.
                        _IsUploadFailed = true;
                        break;

                    case DialogRequestType.DeviceCommunicationQuestion:
                        // Communication questions are always answered with Retry.
                        sendUpDownloadDialogResponse(DialogResponse.Retry);
                        break;

                    case DialogRequestType.NonRecoverableError:
                        // Only log-type non-recoverable errors are recorded and answered; for
                        // other ones this handler sends no response.
                        if (dialogRequest.IsLogMessage)
                        {
                            string msg = string.Format("Info : {0}", dialogRequest.Message);
                            FailedParameterList(msg);
                            sendUpDownloadDialogResponse(DialogResponse.Ok);
                        }
                        break;

                    default:
                        sendUpDownloadDialogResponse(DialogResponse.Ok);
                        break;
                }
            }
            catch (AsyncOperationCancelledException ex)
            {
                // Cancels the running upload, records the message for _ErrorCallback and answers
                // the pending dialog with Abort.
                _Log.Exception("JobUploadParameters:: Execute: Exception occured {ex.Message}", ex);
                FailedParameterList(ex.Message);
                _FdiServiceClient.Cancel(_InstanceId, _UploadOperation);
                sendUpDownloadDialogResponse(DialogResponse.Abort);
            }
            catch (Exception ex)
            {
                _Log.Exception("JobUploadParameters:: Execute: Exception occured {ex.Message}", ex);
                // Any other exception is recorded and answered with Abort, but the upload itself
                // is not cancelled here.
                FailedParameterList(ex.Message);
                sendUpDownloadDialogResponse(DialogResponse.Abort);
            }
        }

        /// <summary>
        /// Each call adds one line to _ErrorString, which builds up the newline-separated text
        /// passed to _ErrorCallback.
        /// </summary>
        void FailedParameterList(string errorDetails)
        {
            _ErrorString.AppendLine(errorDetails);
        }
        protected override void Dispose(bool isDisposed)
        {
            if (isDisposed)
            {
                // Unsubscribing with a new delegate for the same method and target removes the
                // subscription made in Execute.
                if (_FdiServiceClient != null)
                {
                    _FdiServiceClient.OnHandleUpDownloadDialogRequest -= new HandleUpDownloadDialogRequest(OnHandleUpDownlaodDialogRequest);
                    _FdiServiceClient = null;
                }

                _Log = null;
                _ProgressCallBack = null;
                _AbortCallBack = null;
                _ErrorCallback = null;
                _FdiServiceClient = null;
                _ErrorString = null;

                base.Dispose(isDisposed);
            }
        }
    }
}
