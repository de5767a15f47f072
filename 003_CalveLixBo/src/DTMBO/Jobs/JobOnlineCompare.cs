/*
 * Compares a device's stored (offline) parameter values with the values read live from the device
 * and hands an OnlineCompareResult to the job's async result. Execute drives the job: it checks
 * service and connection state, then calls GetParameterCollection twice, first for the offline
 * context and then for the online one. The first call builds the list of parameter node paths by
 * walking the device menus recursively with FilterOfflineParameters and ReadItems. That list is
 * cached on the device model and reused later. Each asynchronous read is made blocking by pumping
 * a nested dispatcher frame until the read's callback signals completion.
 */
namespace CALVELIX.Bo.DTMBO.Jobs
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Threading;
    using CALVELIX.Bo.DTMBO.DeviceModel;
    using Fdi.Ui.DataModel;
    using uDTM.Common;
    using uDTM.Common.JobManager;
    using uDTM.DataTypes;
    using uFdiDtm.DataContracts;
    using uFdiDtm.DeviceBO.Interfaces;
    using uFDI.Infrastructure.Datatypes;
    using uFDI.Infrastructure.DeviceAccess;

    /// <summary>
    /// Online Compare Job
    /// </summary>
    public class JobOnlineCompare : Job
    {
        /// <summary>
        /// Current device dtm bo model
        /// </summary>
        private DeviceDtmBOModel _DeviceModel;

        /// <summary>
        /// The instance Id
        /// </summary>
        private string _InstanceId;

        /// <summary>
        /// The observer notify action
        /// </summary>
        private ProgressCallback _ProgressCallBack;

        /// <summary>
        /// The abort callback
        /// </summary>
        private AbortCallback _AbortCallBack;

        /// <summary>
        /// The fdi service
        /// </summary>
        private IFdiService _FdiService;

        /// <summary>
        /// Offline Parameters
        /// </summary>
        private List<string> _OfflineParameters;

        /// <summary>
        /// The log
        /// </summary>
        private ILogger _Log = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="JobOnlineCompare"/> class.
        /// </summary>
        /// <param name="jobManager">The job manager.</param>
        /// <param name="deviceModel">The device model.</param>
        /// <param name="fdiService">The fdi service.</param>
        /// <param name="instanceId">The instance id.</param>
        /// <param name="progressCallback">The observer notify action.</param>
        /// <param name="abortCallback">The abort callback.</param>
        /// <param name="logger">The logger</param>
        public JobOnlineCompare(IJobManager jobManager, DeviceDtmBOModel deviceModel, IFdiService fdiService, string instanceId, ILogger logger, ProgressCallback progressCallback, AbortCallback abortCallback)
            : base(jobManager)
        {
            _FdiService = fdiService;
            _InstanceId = instanceId;
            _Log = logger;
            _ProgressCallBack = progressCallback;
            _AbortCallBack = abortCallback;
            // Starts empty so FilterOfflineParameters can append to it; if the device model
            // already holds a map, GetParameterCollection replaces this reference with it.
            _OfflineParameters = new List<string>();
            _DeviceModel = deviceModel;
        }

        /// <summary>
        /// Execute job method.
        /// </summary>
        protected override void Execute()
        {
            OnlineCompareResult result = new OnlineCompareResult();
            // Without a service nothing can be read, so the job completes with a result that
            // carries neither a CompareResult nor a CommunicationError.
            if (_FdiService == null)
            {
                _AsyncResult.Complete(result);
                return;
            }

            // Only an Online device can be compared; any other state reports an Unexpected
            // communication error with a null CompareResult.
            if (_DeviceModel.DeviceInfo != CommunicationStatus.Online)
            {
                FdtCommunicationError commmunicationError = new FdtCommunicationError()
                {
                    CommunicationErrorAttr = CommunicationErrorsEnum.Unexpected,
                    Tag = "Failed to read dtm instance data set."
                };

                result.CommunicationError = commmunicationError;
                result.CompareResult = null;
                _AsyncResult.Complete(result);
                return;
            }

            // Created up front with an empty entries list so the comparison loop can add mismatch
            // entries without null checks.
            result.CompareResult = new CompareResult()
            {
                StatusInformation = new StatusInformation() { EnumeratorEntries = new List<EnumeratorEntry>() }
            };

            // The offline read comes first because, on a device model with no cached map, this
            // call is the one that walks the menus and fills _OfflineParameters for the online
            // read.
            List<InstanceDataParameter> dtmParameters = GetParameterCollection(EditContextReference.OfflineParameters);
            // An empty offline list means there is nothing to compare, so the result is Ok; a null
            // list means the read failed and falls through to the error branch below.
            if (dtmParameters != null && dtmParameters.Count() <= 0)
            {
                _Log.Error("JobOnlineCompare::OnlineCompare: No instance parameters found to compare the data.");
                result.CompareResult = new CompareResult()
                {
                    StatusFlag = CompareStatusFlag.Ok,
                };
                _AsyncResult.Complete(result);
                return;
            }

            // When the offline read returned null the online read is skipped, and the null list
            // leads to the communication error branch.
            List<InstanceDataParameter> deviceParameters = dtmParameters == null ? null : GetParameterCollection(EditContextReference.OnlineParameters);
            if (deviceParameters == null || deviceParameters.Count() <= 0)
            {
                FdtCommunicationError commmunicationError = new FdtCommunicationError()
                {
                    CommunicationErrorAttr = CommunicationErrorsEnum.Unexpected,
                    Tag = "Failed to read dtm instance data set."
                };
                result.CommunicationError = commmunicationError;
                result.CompareResult = null;
                _AsyncResult.Complete(result);
                return;
            }

            // A single online value carrying a communication error status fails the whole
            // comparison, even if every other value was read.
            foreach (var device in deviceParameters)
            {
                if ((device.Value as ReadResult).StatusCode == StatusCode.FDI_ERROR_COMMUNICATION)
                {
                    FdtCommunicationError commmunicationError = new FdtCommunicationError()
                    {
                        CommunicationErrorAttr = CommunicationErrorsEnum.Unexpected,
                        Tag = "Failed to read dtm instance data set."
                    };
                    result.CommunicationError = commmunicationError;
                    result.CompareResult = null;
                    _AsyncResult.Complete(result);
                    return;
                }
            }

            // j numbers only the mismatches, so if the 2nd and 5th parameters differ their entries
            // get Index 0 and 1.
            uint j = 0;
            bool isEquals = true;

            foreach (InstanceDataParameter dtmParam in dtmParameters)
            {
                if (dtmParam != null)
                {
                    // Both lists were built from the same node paths, so an offline parameter is
                    // matched to its online counterpart by Name; offline parameters with no match
                    // are skipped.
                    var deviceParameter = deviceParameters.ToList().Find(parameter => parameter.Name.Equals(dtmParam.Name));
                    if (deviceParameter != null)
                    {
                        // Values are compared as strings, and a missing value becomes an empty
                        // string, so a parameter missing on both sides counts as equal.
                        string deviceValue = deviceParameter.Value != null && deviceParameter.Value != null && (deviceParameter.Value as ReadResult).Value != null && (deviceParameter.Value as ReadResult).Value.Value != null ? (deviceParameter.Value as ReadResult).Value.Value.ToString() : string.Empty;
                        string dtmValue = dtmParam.Value != null && dtmParam.Value != null && (dtmParam.Value as ReadResult).Value != null && (dtmParam.Value as ReadResult).Value.Value != null ? (dtmParam.Value as ReadResult).Value.Value.ToString() : string.Empty;

                        if (!deviceValue.Equals(dtmValue))
                        {
                            isEquals = false;
                            string descriptor = string.Format("Dtm value = {0}, Device value = {1}", dtmValue, deviceValue);
                            EnumeratorEntry enumEntry = new EnumeratorEntry
                            {
                                Index = j,
                                Name = dtmParam.Name,
                                Descriptor = descriptor
                            };

                            result.CompareResult.StatusInformation.EnumeratorEntries.Add(enumEntry);
                            j++;
                        }
                    }
                }
            }

            // When everything matches, the status becomes Ok and StatusInformation is dropped;
            // otherwise the collected entries stay on the result and StatusFlag is not set here.
            if (isEquals)
            {
                result.CompareResult.StatusFlag = CompareStatusFlag.Ok;
                result.CompareResult.StatusInformation = null;
                _Log.Debug("JobOnlineCompare::Compare: Values are equal");
            }
            else
            {
                _Log.Debug("JobOnlineCompare::Compare: Values are not equal");
            }

            _AsyncResult.Complete(result);
            return;
        }

        /// <summary>
        /// Reads all the paramater values present in the DTM
        /// </summary>
        /// <param name="editContextRef">
        /// The edit Context Ref
        /// </param>
        /// <returns>List of instance data parameter; null when a read failed</returns>
        private List<InstanceDataParameter> GetParameterCollection(EditContextReference editContextRef)
        {
            // Returning null makes Execute report a communication error.
            if (_FdiService == null)
            {
                _Log.Error("JobOnlineCompare::GetParameterCollection:Failed to get Parameter Collection. FDA Configuration Object is null");
                return null;
            }

            List<InstanceDataParameter> parameters = new List<InstanceDataParameter>();
            // Created before the try block so the catch handler can also clear its Continue flag.
            DispatcherFrame dispatcherFrame = new DispatcherFrame();

            try
            {
                // The same edit context chooses both the read context and the flag passed to every
                // NodeSpecifier built here and in the menu walk.
                bool useOnline = editContextRef == EditContextReference.OnlineParameters;

                // The menu walk runs only once per device model; later calls and later jobs reuse
                // the stored path list.
                if (_DeviceModel.OfflineParameterMap == null)
                {
                    uDTMList<ReadSpecifier> rootMenuRead = new uDTMList<ReadSpecifier>();

                    // The legacy offline root menu is used when any entry point's NodePath
                    // contains its UID path; otherwise the standard offline root menu is read.
                    if (_DeviceModel.PackageInfo != null && _DeviceModel.PackageInfo.InstanceInfo != null && _DeviceModel.PackageInfo.InstanceInfo.EntryPoints != null && _DeviceModel.PackageInfo.InstanceInfo.EntryPoints.Any(item => item.NodePath.Contains("/Legacy_offline_root_menu/UID")))
                    {
                        rootMenuRead.Add(new ReadSpecifier(new NodeSpecifier("/Legacy_offline_root_menu/UID", false), AttributeType.Value));
                    }
                    else
                    {
                        rootMenuRead.Add(new ReadSpecifier(new NodeSpecifier("/offline_root_menu/UID", false), AttributeType.Value));
                    }

                    // Exceptions thrown during the walk are caught below, so this call returns
                    // null instead of a partial list.
                    FilterOfflineParameters(rootMenuRead, useOnline);
                    // Shares the list reference, so later appends to _OfflineParameters would also
                    // change the cached map.
                    _DeviceModel.OfflineParameterMap = _OfflineParameters;
                }
                else
                {
                    _OfflineParameters = _DeviceModel.OfflineParameterMap;
                }

                uDTMList<ReadSpecifier> readspecifiers = new uDTMList<ReadSpecifier>();
                foreach (string nodepath in _OfflineParameters)
                {
                    if (nodepath != null)
                    {
                        readspecifiers.Add(new ReadSpecifier(new NodeSpecifier(nodepath, useOnline), AttributeType.Value));
                    }
                }

                // With no paths to read, an empty list is returned; for the offline context
                // Execute then reports Ok.
                if (readspecifiers.Count == 0)
                {
                    return parameters;
                }

                if (readspecifiers.Count > 0)
                {
                    // The callback runs when the read finishes, and PushFrame below keeps this
                    // method from returning before then.
                    this._FdiService.BeginRead(
                    _InstanceId,
                    editContextRef,
                    readspecifiers,
                    false,
                    1000,
                        new AsyncCallback((asyncResult) =>
                    {
                        try
                        {
                            var readStatus = this._FdiService.EndRead(asyncResult);

                            // Results are matched to specifiers by position: the ii-th non-null
                            // specifier gets readStatus[ii], and its node path becomes the
                            // parameter's Name. An empty or null status leaves the list empty.
                            if (readStatus != null && readStatus.Count > 0)
                            {
                                int ii = 0;
                                foreach (ReadSpecifier read in readspecifiers)
                                {
                                    if (read != null)
                                    {
                                        parameters.Add(new InstanceDataParameter() { Name = read.Node.NodePath, Value = readStatus[ii] });
                                        ii = ii + 1;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _Log.Exception("JobOnlineCompare::GetParameterCollection:Failed to get Parameters, exception occured", ex);
                            // Replacing the list with null tells the caller the read failed.
                            parameters = null;
                        }
                        finally
                        {
                            // Ending the frame in finally lets PushFrame return on success and on
                            // failure.
                            dispatcherFrame.Continue = false;
                        }
                    }),
                    null);

                    // Runs a nested message loop until the callback clears Continue, which turns
                    // the asynchronous read into a blocking call.
                    Dispatcher.PushFrame(dispatcherFrame);
                }
            }
            catch (Exception e)
            {
                _Log.Exception("JobOnlineCompare::GetParameterCollection:Failed to get Parameters, exception occured", e);
                dispatcherFrame.Continue = false;
                // A failure while starting the read or walking the menus returns null, which
                // Execute treats as a failed read.
                parameters = null;
            }

            return parameters;
        }

        /// <summary>
        /// Filters the offline parameters.
        /// </summary>
        /// <param name="readspecifiers">The read specifiers.</param>
        /// <param name="useOnline">if set to <c>true</c> [use online].</param>
        private void FilterOfflineParameters(uDTMList<ReadSpecifier> readspecifiers, bool useOnline)
        {
            // Collects the sub-menu references found at this level so they can all be read in one
            // batch at the next level.
            uDTMList<ReadSpecifier> readMenureferences = new uDTMList<ReadSpecifier>();
            // A null result means the read or its completion failed, and the walk stops with an
            // exception that GetParameterCollection catches.
            uDTMList<ReadResult> readResults = ReadItems(readspecifiers);

            if (readResults == null)
            {
                throw new InvalidOperationException("JobOnlineCompare::FilterOfflineParameters: Failed to read the menu.");
            }

            foreach (ReadResult readResult in readResults)
            {
                // Results that are not OK or have no value are skipped quietly, so a menu that
                // cannot be read adds nothing to the list.
                if (readResult.StatusCode == StatusCode.FDI_ERROR_OKAY && readResult.Value != null && readResult.Value.Value != null)
                {
                    // Each value is a serialized UID layout; only layouts whose item is a menu are
                    // walked.
                    UidLayoutInformation deviceUidInfo = uDTM.DataTypes.Serializer<UidLayoutInformation>.Deserialize(readResult.Value.Value.ToString());
                    if (deviceUidInfo != null && deviceUidInfo.Item != null && deviceUidInfo.Item is MenuT)
                    {
                        MenuT menu = deviceUidInfo.Item as MenuT;

                        if (menu != null && menu.ItemList != null)
                        {
                            foreach (object item in menu.ItemList)
                            {
                                if (item != null && item is ParameterT)
                                {
                                    // Parameters whose class text contains DYNAMIC are left out of
                                    // the comparison list.
                                    if (!(item as ParameterT).Class.ToString().Contains(ParameterClassT.DYNAMIC.ToString()))
                                    {
                                        // Adds a static parameter's path and moves to the next
                                        // item, so it is not also checked as a menu reference.
                                        _OfflineParameters.Add((item as ParameterT).NodePath);
                                        continue;
                                    }
                                }

                                if (item != null && item is MenuReferenceT)
                                {
                                    // Sub-menus are not read here; their paths are gathered for
                                    // the next, deeper call.
                                    readMenureferences.Add(new ReadSpecifier(new NodeSpecifier((item as MenuReferenceT).NodePath, useOnline), AttributeType.Value));
                                }
                            }
                        }
                    }
                }
            }

            // The recursion goes one menu level deeper per call and ends at a level with no menu
            // references.
            if (readMenureferences != null && readMenureferences.Count > 0)
            {
                FilterOfflineParameters(readMenureferences, useOnline);
            }
        }

        /// <summary>
        /// Reads the items.
        /// </summary>
        /// <param name="readRequests">The read requests.</param>
        /// <returns>List<ReadResult> Device value</returns>
        private uDTMList<ReadResult> ReadItems(uDTMList<ReadSpecifier> readRequests)
        {
            // Stays null unless EndRead succeeds, so any failure here comes back to
            // FilterOfflineParameters as null.
            uDTMList<ReadResult> readResult = null;
            DispatcherFrame dispatcherFrame = new DispatcherFrame();

            try
            {
                // Menu layouts are always read from the offline context, no matter which context
                // the caller is collecting.
                this._FdiService.BeginRead(_InstanceId, EditContextReference.OfflineParameters, readRequests, true, 1000, new AsyncCallback(
                    (result) =>
                    {
                        try
                        {
                            readResult = this._FdiService.EndRead(result);
                        }
                        catch (Exception ex)
                        {
                            _Log.Error(string.Format("JobOnlineCompare::ReadItems:Failed to process the End Read, exception occured {0}", ex.ToString()));
                        }
                        finally
                        {
                            // Clearing Continue ends the nested loop started by PushFrame below.
                            dispatcherFrame.Continue = false;
                        }
                    }), null);
            }
            catch (Exception e)
            {
                _Log.Error(string.Format("JobOnlineCompare::ReadItems:Failed to process the Begin Read, exception occured {0}", e.ToString()));
                // When BeginRead throws, the frame is already ended, so PushFrame returns without
                // waiting for a callback.
                dispatcherFrame.Continue = false;
            }

            // Blocks until the callback runs; readResult is returned only after it has been set or
            // left null.
            Dispatcher.PushFrame(dispatcherFrame);

            return readResult;
        }

        /// <summary>
        /// When implemented by a derived class, allows dispose of managed and native resources in derived class.
        /// </summary>
        /// <param name="isDisposed">if <c>true</c> then dispose all managed and native resource otherwise dispose only native resource.</param>
        protected override void Dispose(bool isDisposed)
        {
            // Managed references (logger and callbacks) are released only on an explicit dispose;
            // the base class then does its own cleanup.
            if (isDisposed)
            {
                _Log = null;
                _ProgressCallBack = null;
                _AbortCallBack = null;
            }

            base.Dispose(isDisposed);
        }
    }
}
