using System;
using System.Text;
using uDTM.DataTypes;
using uDTM.Common;
using uDTM.Common.JobManager;
using uFDI.Infrastructure.DeviceAccess;
using uFDI.Infrastructure.Datatypes;
using uFdiDtm.DataContracts;
using uFdiDtm.DataContracts.FDIEnums;
using uDTM.Common.DataContracts;
using uFdiDtm.DeviceBO.Interfaces;
using uFdiDtm.DeviceBO.DataContracts;
using uFdiDtm.DataContracts.UpDownload;



namespace CALVELIX.Bo.DTMBO.Jobs
{
    /// <summary>
    ///  This class implements the Job Items related to the DownloadParameters workflow.The instance
    ///  of the class will be pushed into the IJobManager task
    /// </summary>
    public class JobDownloadParameters : Job
    {
        #region Private Variables

        private ILogger _Log;
        private ProgressCallback _ProgressCallBack;
        private AbortCallback _AbortCallBack;
        private ErrorCallback _ErrorCallback;
        private IFdiService _FdiServiceClient;
        private StringBuilder _ErrorString;
        private string _InstanceId;
        private IAsyncResult _DownloadOperation;
        private bool _IsDownloadFailed;
        #endregion


        #region Public Methods
        /// <summary>
        ///  This is the constructor and it initializes the class instances.
        /// </summary>
        public JobDownloadParameters(IJobManager jobManager, string instanceId, IFdiService fdiServiceClient,ProgressCallback progressCallback, AbortCallback abortCallback, ErrorCallback errorCallback, ILogger log)
            : base(jobManager)
        {

            this._Log = log;
            _InstanceId = instanceId;
            _ProgressCallBack = progressCallback;
            _AbortCallBack = abortCallback;
            _ErrorCallback = errorCallback;
            _FdiServiceClient = fdiServiceClient;
            _ErrorString = new StringBuilder();
        }
        #endregion

        #region Abstract Methods
        /// <summary>
        /// Subscribes to dialog requests before the download starts, so requests raised during it
        /// reach the handler. The handler is removed only in Dispose.
        /// </summary>
        protected override void Execute()
        {
            //Fail the task if the _FdiServiceClient object is null and don't execute next steps
            if (_FdiServiceClient == null)
            {
                _Log.Error("JobDownloadParameters:: Execute: _FdiServiceClient is null");
                this._AsyncResult.Complete(false);
                return;
             }

            //Register to listen to the when SW send the download events
            _FdiServiceClient.OnHandleUpDownloadDialogRequest += OnHandleUpDownlaodDialogRequest;

            //The download needs an edit context, so create one for the online parameters
            IAsyncResult createEditContextResult = _FdiServiceClient.BeginCreateEditContext(_InstanceId, EditContextReference.OnlineParameters, null, null);
            // End is called right after Begin, so Execute blocks here until the edit context
            // exists. The download runs in that context.
            EditContextReference editContextReference = _FdiServiceClient.EndCreateEditContext(createEditContextResult);

            //Call the FDI client download operation to push the details into SW
            _DownloadOperation = _FdiServiceClient.BeginDownload(_InstanceId, editContextReference, (result) =>
            {
                try
                {
                    // A Success result code is not enough. An Error or HasError dialog during the
                    // download sets _IsDownloadFailed, and then the job completes false.
                    if (_FdiServiceClient.EndDownload(result).ResultCode == StatusCode.Success && !(_IsDownloadFailed))
                    {
                        //mark the task as success so the handler will start to execute
                        this._AsyncResult.Complete(true);
                    }
                    else
                    {
                        //Send the error string from SW
                        if (!(string.IsNullOrEmpty(_ErrorString.ToString())) && _ErrorCallback != null)
                        {
                            _ErrorCallback.Invoke(_ErrorString.ToString());
                        }
                        
                        //Download Error mark the task as error so the handler will not execute further
                        this._AsyncResult.Complete(false);
                    }

                }
                catch (Exception ex)
                {
                    //any exception during download happens then fail the task so the handler will not excute further
                    _Log.Exception("JobDownloadParameters:: Execute: Download Operation Failed {e.Message}",ex);
                    this._AsyncResult.Complete(false);
                }
            }, null);

        }
        #endregion

        /// <summary>
        /// This method will trigger when SW send the event for dialog display
        /// According to the request then we send the response to the SW
        /// </summary>
        /// <param name="transactionId"></param>
        /// <param name="DialogRequest"></param>
        private void OnHandleUpDownlaodDialogRequest(Guid transactionId, DialogRequest DialogRequest)
        {
            _Log.Info("JobDownloadParameters:: OnHandleUpDownlaodDialogRequest (+) OnHandleUpDownlaodDialogRequest");
            
            //Create delegate for send response
            Action<DialogResponse> sendUpDownloadDialogResponse = (dialogResponse) => 
            {
                _FdiServiceClient.SendUpDownloadDialogResponse(_InstanceId, transactionId, dialogResponse);
            };

            try
            {
                //if the SW download print the progress we need to cancel the task during the cancel
                this._AsyncResult.ThrowIfCancellationRequested();
                switch (DialogRequest.DialogType)
                {
                    //Download progress information 
                    case DialogRequestType.Progress:
                        
                        ProgressInfo progressInfo = new ProgressInfo((int)DialogRequest.ProgressInPercent,transactionId)
                        {
                            Message = DialogRequest.Message
                        };

                        //Send the response to the Aplication that the request is handle by the DTM
                        sendUpDownloadDialogResponse(uFdiDtm.DataContracts.UpDownload.DialogResponse.Ok);
                        if (_ProgressCallBack != null)
                        {
                            _ProgressCallBack.Invoke(progressInfo);
                        }

                        break;
                    //Abort the current task 
                    case DialogRequestType.Abort:
                        if (_AbortCallBack != null)
                        {
                            // Abort does not set _IsDownloadFailed, so the job's outcome still
                            // follows the download's result code.
                            _AbortCallBack.Invoke(new AbortMessage(DialogRequest.Details));
                        }

                        //Send the response to the Aplication that the request is handle by the DTM
                        sendUpDownloadDialogResponse(DialogResponse.Cancel);
                        break;

                    //for the Info and the warning we collect a warning message
                    case DialogRequestType.Info:
                    case DialogRequestType.Warning:
                        
                        // With the log flag set the Message is used, otherwise the Details. Errors
                        // below follow the same rule.
                        string info = DialogRequest.IsLogMessage == true ?  DialogRequest.Message : DialogRequest.Details;
                        string infoMessage = string.Format("Warning : {0}",info);
                        FailedParameterList(infoMessage);

                        //Send the response to the Aplication that the request is handle by the DTM
                        sendUpDownloadDialogResponse(uFdiDtm.DataContracts.UpDownload.DialogResponse.Ok);
                        break;
                    //when the request type as error we mark download as failed
                    case DialogRequestType.Error:
                    case DialogRequestType.HasError:
                        string error = DialogRequest.IsLogMessage == true ? DialogRequest.Message : DialogRequest.Details;
                        string errorMessage = string.Format("Error : {0}", error);
                        FailedParameterList(errorMessage);

                        //Send the response to the Aplication that the request is handle by the DTM
                        sendUpDownloadDialogResponse(uFdiDtm.DataContracts.UpDownload.DialogResponse.Ok);
                        // EndDownload's callback checks this flag, so the job fails even when the
                        // service reports success.
                        _IsDownloadFailed = true;
                        break;
                    //when the request type as question then app user need to answer as allow SW
                    case DialogRequestType.Question:
                        // Questions are always answered AllowAll; the user is never asked.
                        sendUpDownloadDialogResponse(uFdiDtm.DataContracts.UpDownload.DialogResponse.AllowAll);
                        break;
                    //When the type as DialogRequestType.Information then the message is log message
                    //if the islog flag is true we need to append to the error string 
                    case DialogRequestType.Information:
                        // Information without the log flag is neither collected nor answered here.
                        if (DialogRequest.IsLogMessage == true) {
                            string infomation = string.Format("Info : {0}", DialogRequest.Message);
                            FailedParameterList(infomation);
                            sendUpDownloadDialogResponse(uFdiDtm.DataContracts.UpDownload.DialogResponse.Ok);
                            return;
                        }
                        break;
                    default:
                        sendUpDownloadDialogResponse(uFdiDtm.DataContracts.UpDownload.DialogResponse.Ok);
                        break;
                }

            }
            catch (AsyncOperationCancelledException ex)
            {
                //Send in errr response
                _Log.Exception("JobDownloadParameters:: OnHandleUpDownlaodDialogRequest: Failed to DialogType Identification of dialogRequest. {ex.Message}",ex);
                FailedParameterList(ex.Message);

                // This cancels the whole download, not only the current dialog request.
                _FdiServiceClient.Cancel(_InstanceId, _DownloadOperation);
                sendUpDownloadDialogResponse(uFdiDtm.DataContracts.UpDownload.DialogResponse.Cancel);

            }
            catch (Exception ex)
            {
                //Send in error responsed
             _Log.Exception("JobDownloadParameters:: Failed to DialogType Identification of dialogRequest. {ex.Message}",ex);
             FailedParameterList(ex.Message);
             sendUpDownloadDialogResponse(uFdiDtm.DataContracts.UpDownload.DialogResponse.Cancel);
            }
            _Log.Info("JobDownloadParameters:: OnHandleUpDownlaodDialogRequest (-) OnHandleUpDownlaodDialogRequest");
            
        }

        /// <summary>
        /// Lines are appended in the order the requests arrive. The whole text reaches the error
        /// callback only when the download fails.
        /// </summary>
        private void FailedParameterList(string errorDetails)
        {
            _ErrorString.AppendLine(errorDetails);
        }

        /// <summary>
        /// The handler is unsubscribed so that the service stops calling into the disposed job. The
        /// base disposal runs only when isDisposed is true.
        /// </summary>
        protected override void Dispose(bool isDisposed)
        {
            //Clear all the instance create in the sourvce
            if (isDisposed)
            {
                if (_FdiServiceClient != null)
                {
                    _FdiServiceClient.OnHandleUpDownloadDialogRequest -= OnHandleUpDownlaodDialogRequest;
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
        #region IDisposable
        /// <summary>
        ///     Clean up any resources being used.
        ///     Executed when job removed from the queue regardless of job execution status 
        /// </summary>
        #endregion
    }
}
