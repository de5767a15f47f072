/*
 * Writes a nested set of DTM variables to a device instance's offline parameters through the FDI
 * service, as one asynchronous job. Execute first flattens the nested DtmVariables into
 * _DtmVariableCollection with GetDtmVariableCollection. ToFdiWriteSpecifier then turns each entry
 * into a WriteSpecifier. Finally it chains BeginInitLock, BeginWrite and ExitLock as nested
 * callbacks. Each path ends by completing the inherited _AsyncResult, either on an early exit,
 * after the lock is released, or when a lock step throws. Only a missing DtmVariables input
 * completes with false; skipped or failed writes are logged and complete with true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using CALVELIX.Bo.DTMBO.DeviceModel;
using uDTM.Common;
using uDTM.Common.JobManager;
using uDTM.DataTypes;
using uFDI.Infrastructure.DeviceAccess;
using uFDI.Infrastructure.Datatypes;
using uFdiDtm.DataContracts;
using uFdiDtm.DeviceBO.Interfaces;

namespace CALVELIX.Bo.DTMBO.Jobs
{
    /// <summary>
    /// The constructor only stores its dependencies, and all work happens when the job manager runs
    /// Execute.
    /// </summary>
    public class JobSetParameters : Job
    {
        //Instance fields
        private DtmVariables _DtmVariables;

        private ErrorCallback _ErrorCallback;

        /// <summary>
        /// A flat list that GetDtmVariableCollection appends to depth-first, with each level's own
        /// variables placed before those of its child lists.
        /// </summary>
        private List<DtmVariable> _DtmVariableCollection;

        /// <summary>
        /// Used for the lock, write and exit-lock calls, which all receive the same _InstanceId.
        /// </summary>
        private IFdiService _FdiServiceClientProxy;

        private ILogger _Logger;

        /// <summary>
        /// Stays null when the device model has no PackageInfo, and is passed unchanged to every
        /// service call.
        /// </summary>
        private string _InstanceId;

        private DeviceDtmBOModel _DeviceModel;

        #region Constructor

        /// <summary>
        /// constructor to initialize different members.
        /// </summary>
        /// <param name="jobManager"></param>
        /// <param name="deviceModel"></param>
        /// <param name="dtmVariables"></param>
        /// <param name="serviceClient"></param>
        /// <param name="errorCallback"></param>
        /// <param name="logger"></param>
        public JobSetParameters(IJobManager jobManager, DeviceDtmBOModel deviceModel, DtmVariables dtmVariables, IFdiService serviceClient, ErrorCallback errorCallback, ILogger logger)
            : base(jobManager)
        {
            _DtmVariables = dtmVariables;
            _ErrorCallback = errorCallback;
            _DtmVariableCollection = new List<DtmVariable>();
            _FdiServiceClientProxy = serviceClient;
            _Logger = logger;
            _DeviceModel = deviceModel;

            // PackageInfo may be absent, and in that case _InstanceId is left null.
            if (_DeviceModel.PackageInfo != null)
            {
                _InstanceId = deviceModel.PackageInfo.InstanceInfo.InstanceId;
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        ///  Executes to set the parameters
        /// </summary>
        protected override void Execute()
        {
            // This is the only exit in the class that reports failure (false); every other exit
            // below completes with true.
            if (_DtmVariables == null)
            {
                _Logger.Error("JobSetParameters::SetDtmVariables:Failed to load DtmVariables.DtmVariables object is NULL.");
                _AsyncResult.Complete(false);
                return;
            }

            // While the device model reports another action in progress, the job ends at once as
            // successful without writing anything.
            if (_DeviceModel.IsActionInProgress)
            {
                _AsyncResult.Complete(true);
                return;
            }

            //fill the collection of DtmVariable from DtmVariables.
            GetDtmVariableCollection(_DtmVariables);

            // Having nothing to write is not treated as a failure, so the job completes with true.
            if (_DtmVariableCollection == null || _DtmVariableCollection.Count == 0)
            {
                _Logger.Error("JobSetParameters::SetDtmVariables:No DtmVariable has been identified");
                _AsyncResult.Complete(true);
                return;
            }

            //Convert DtmVariable collection into WriteSpecifier collection.
            uDTMList<WriteSpecifier> parameters = ToFdiWriteSpecifier(_DtmVariableCollection);

            // ToFdiWriteSpecifier drops entries with null values, unparsable numbers or unhandled
            // types, so this can be empty even when the collection was not.
            if (parameters == null || parameters.Count == 0)
            {
                _Logger.Error("JobSetParameters::SetDtmVariables:None of the DtmVariables has converted to Write Specifiers.");
                _AsyncResult.Complete(true);
                return;
            }

            // Only synchronous exceptions from BeginInitLock reach the outer catch; errors raised
            // later are handled inside the callbacks.
            try
            {
                //Set Parameters
                NodeSpecifier node = new NodeSpecifier("SetParameters", true);

                // The lock is taken on the node "SetParameters" before writing, and the same
                // NodeSpecifier instance is later handed to ExitLock to release it.
                _FdiServiceClientProxy.BeginInitLock(_InstanceId, node, "SetParameters",

                (result) =>
                {
                    // Records whether EndInitLock returned, so the catch below knows whether a
                    // lock is held and must be released before completing.
                    bool isLocked = false;
                    try
                    {
                        _FdiServiceClientProxy.EndInitLock(result);
                        isLocked = true;
                        // The write targets EditContextReference.OfflineParameters, so it updates
                        // the offline data set and not the live device values.
                        _FdiServiceClientProxy.BeginWrite(_InstanceId, EditContextReference.OfflineParameters, parameters, false,

                        (callBack) =>
                        {
                            try
                            {
                                WriteResult writeResult = _FdiServiceClientProxy.EndWrite(callBack);

                                // A null result is only logged; control falls through so the lock
                                // is still released and the job still completes.
                                if (writeResult == null)
                                {
                                    _Logger.Error("JobSetParameters::SetDtmVariables: dmsGetParametersResult is NULL.");
                                    //continue exit lock and complete the job.
                                }

                                // ExitLock is what completes the job, so it runs on both the
                                // success path and the exception path of the write callback.
                                ExitLock(node);
                            }
                            catch (Exception ex)
                            {
                                _Logger.Exception("JobSetParameters::SetDtmVariables:Exception occured in EndWrite", ex);
                                ExitLock(node);
                            }
                        }, null);
                    }
                    catch (Exception ex)
                    {
                        _Logger.Exception("JobSetParameters::SetDtmVariables:Exception occured in EndInitLock", ex);
                        // If the exception came from BeginWrite after the lock was granted, the
                        // lock is released, which also completes the job. Otherwise no lock is
                        // held and the job is completed directly.
                        if (isLocked)
                        {
                            ExitLock(node);
                        }
                        else
                        {
                            _AsyncResult.Complete(true);
                        }
                    }
                }, null);
            }
            catch (Exception ex)
            {
                // A synchronous failure of BeginInitLock completes with true, like the other
                // non-fatal exits.
                _Logger.Exception("JobSetParameters::SetDtmVariables: Failed to load dmsGetParameters {ex.Message}", ex);
                _AsyncResult.Complete(true);
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// To exit from the Dms given node.
        /// </summary>
        /// <param name="node"></param>
        private void ExitLock(NodeSpecifier node)
        {
            // Completes the job in every outcome: in the callback's finally block after
            // EndExitLock, or directly if BeginExitLock throws. Callers rely on this and do not
            // complete _AsyncResult themselves after calling it.
            try
            {
                _FdiServiceClientProxy.BeginExitLock(_InstanceId, node,
                (asyncResult) =>
                {
                    try
                    {
                        _FdiServiceClientProxy.EndExitLock(asyncResult);
                    }
                    catch (Exception ex)
                    {
                        _Logger.Exception("JobSetParameters::ExitLock:Exception occured in EndExitLock", ex);
                    }
                    finally
                    {
                        _AsyncResult.Complete(true);
                    }
                }, null);
            }
            catch (Exception ex)
            {
                _Logger.Exception("JobSetParameters::ExitLock:Exception occured in BeginExitLock", ex);
                _AsyncResult.Complete(true);
            }
        }

        /// <summary>
        /// To convert the DtmVariable collection into WriteSpecifier collection.
        /// </summary>
        /// <param name="variables"></param>
        /// <returns></returns>
        private uDTMList<WriteSpecifier> ToFdiWriteSpecifier(List<DtmVariable> variables)
        {
            // A list is always returned, never null; an empty list means that no variable could be
            // converted.
            uDTMList<WriteSpecifier> fdiParameters = new uDTMList<WriteSpecifier>();

            if (variables == null || variables.Count <= 0)
            {
                _Logger.Error("JobSetParameters::ToFdiParameters: _DtmVariableCollection is NULL.");
                return fdiParameters;
            }

            foreach (DtmVariable dtmVariable in variables)
            {
                // Incomplete entries are skipped one by one rather than failing the whole batch.
                if (dtmVariable == null || dtmVariable.Value == null || dtmVariable.Value.Variant == null)
                {
                    _Logger.Error("JobSetParameters::ToFdiParameters: dtmVariable is NULL or dtmVariable.Value is null or dtmVariable.Value.Variant is null.");
                    continue;
                }

                // Stays null for unparsable numbers, missing number or time data, and any data
                // type not listed in the switch; the check after the switch drops such entries.
                DataValue data = null;

                switch (dtmVariable.Value.Variant.DataType)
                {
                    case FdtDataType.UInt8:
                        byte byteValue = 0;

                        // Integer types parse with the default integer style of the current
                        // culture. For example, "300" fails Byte.TryParse because it exceeds 255,
                        // so that variable is skipped.
                        if (dtmVariable.Value.Variant.NumberData != null && Byte.TryParse(dtmVariable.Value.Variant.NumberData.Number, out byteValue))
                        {
                            data = new ByteValue(byteValue);
                        }
                        break;
                    case FdtDataType.FloatData:
                        float floatValue = 0;

                        // Floating types parse with the invariant culture. "1.5" therefore gives
                        // 1.5 in any locale, while "1,5" fails under NumberStyles.Float and the
                        // variable is skipped.
                        if (dtmVariable.Value.Variant.NumberData != null && float.TryParse(dtmVariable.Value.Variant.NumberData.Number, NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue))
                        {
                            data = new FloatValue(floatValue);
                        }
                        break;
                    case FdtDataType.DoubleData:
                        double doubleValue = 0;

                        if (dtmVariable.Value.Variant.NumberData != null && double.TryParse(dtmVariable.Value.Variant.NumberData.Number, NumberStyles.Float, CultureInfo.InvariantCulture, out doubleValue))
                        {
                            data = new DoubleValue(doubleValue);
                        }
                        break;
                    case FdtDataType.Int32:
                        int intValue = 0;

                        if (dtmVariable.Value.Variant.NumberData != null && Int32.TryParse(dtmVariable.Value.Variant.NumberData.Number, out intValue))
                        {
                            data = new IntValue(intValue);
                        }
                        break;
                    case FdtDataType.UInt32:
                        UInt32 uIntValue = 0;

                        if (dtmVariable.Value.Variant.NumberData != null && UInt32.TryParse(dtmVariable.Value.Variant.NumberData.Number, out uIntValue))
                        {
                            data = new UIntValue(uIntValue);
                        }
                        break;
                    // All text-like types, including IP addresses and UUIDs, are sent as
                    // StringValue. Missing StringData gives a StringValue holding null, which is
                    // still added, unlike the numeric cases.
                    case FdtDataType.Ascii:
                        data = new StringValue((dtmVariable.Value.Variant.StringData == null) ? null : dtmVariable.Value.Variant.StringData.String);
                        break;
                    case FdtDataType.AsciiText:
                        data = new StringValue((dtmVariable.Value.Variant.StringData == null) ? null : dtmVariable.Value.Variant.StringData.String);
                        break;
                    case FdtDataType.IP4Address:
                        data = new StringValue((dtmVariable.Value.Variant.StringData == null) ? null : dtmVariable.Value.Variant.StringData.String);
                        break;
                    case FdtDataType.IP6Address:
                        data = new StringValue((dtmVariable.Value.Variant.StringData == null) ? null : dtmVariable.Value.Variant.StringData.String);
                        break;
                    case FdtDataType.UUID:
                        data = new StringValue((dtmVariable.Value.Variant.StringData == null) ? null : dtmVariable.Value.Variant.StringData.String);
                        break;
                    // Date and time values both map to DateTimeValue built from the same
                    // TimeData.Time field.
                    case FdtDataType.DateData:
                        if (dtmVariable.Value.Variant.TimeData != null)
                        {
                            data = new DateTimeValue(dtmVariable.Value.Variant.TimeData.Time);
                        }
                        break;
                    case FdtDataType.TimeData:
                        if (dtmVariable.Value.Variant.TimeData != null)
                        {
                            data = new DateTimeValue(dtmVariable.Value.Variant.TimeData.Time);
                        }
                        break;
                    // These dynamic types produce no DataValue, so variables of these types are
                    // always dropped.
                    case FdtDataType.OctetDyn:
                        break;
                    case FdtDataType.BitEnumDyn:
                        break;
                    case FdtDataType.StructVarDyn:
                        break;
                }

                if (data == null)
                {
                    _Logger.Error("JobSetParameters::ToFdiParameters: data is NULL.");
                    continue;
                }

                // Each parameter is addressed by the variable's Name in a NodeSpecifier created
                // with false, unlike the true used for the lock node.
                fdiParameters.Add(new WriteSpecifier(new NodeSpecifier(dtmVariable.Name, false), data));
            }
            return fdiParameters;
        }

        /// <summary>
        /// Get the DtmVariable collection from DtmVariables.
        /// </summary>
        /// <param name="dtmVariables"></param>
        private void GetDtmVariableCollection(DtmVariables dtmVariables)
        {
            // Recurses depth-first. For example, a parent with one variable and two children
            // holding two variables each yields five entries: the parent's one, then the first
            // child's two, then the second child's two.
            if (dtmVariables == null)
            {
                _Logger.Error("JobSetParameters::GetDtmVariableCollection:failed to load DtmVariables.");
                return;
            }

            foreach (DtmVariable dtmVariable in dtmVariables.DtmVariable)
            {
                _DtmVariableCollection.Add(dtmVariable);
            }

            if (dtmVariables.DtmVariableList != null)
            {
                foreach (DtmVariables dtmVarirables in dtmVariables.DtmVariableList)
                {
                    GetDtmVariableCollection(dtmVarirables);
                }
            }
        }

        /// <summary>
        /// Called on disposal of Job.
        /// </summary>
        /// <param name="isDisposed"></param>
        protected override void Dispose(bool isDisposed)
        {
            // References are released only on explicit disposal, and the list is cleared before it
            // is dropped; _DeviceModel and _FdiServiceClientProxy are left as they are.
            if (isDisposed)
            {
                if (_DtmVariables != null)
                {
                    _DtmVariables = null;
                }
                if (_ErrorCallback != null)
                {
                    _ErrorCallback = null;
                }
                if (_DtmVariableCollection != null)
                {
                    _DtmVariableCollection.Clear();
                    _DtmVariableCollection = null;
                }
                if (_Logger != null)
                {
                    _Logger = null;
                }
            }
            base.Dispose(isDisposed);
        }
        #endregion
    }
}
