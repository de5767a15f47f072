/*
 * Builds the list of offline device variables for a device model and returns it through the job's
 * async result. Execute first finds the parameter node paths, either from the model's cached
 * OfflineParameterMap or by reading the UID layout menu and walking its menu references through
 * FilterOfflineParameters, which blocks on ReadItems by pumping a dispatcher frame. It then issues
 * one asynchronous read for all paths and pairs each result with its request. On a delegate
 * started with BeginInvoke, it converts each value by its FdtDataType into a DtmVariable tagged
 * with semantic information. The early exits and catch blocks in Execute complete the async result
 * with whatever list exists, which is often empty. DeviceDateTimeFormatter turns raw day, month
 * and year values into DateTime parts for Unpack, and its DayFormatter must run first because it
 * sets the logger the other two use.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Threading;
using CALVELIX.Bo.DTMBO.DeviceModel;
using Fdi.Ui.DataModel;
using uDTM.Common;
using uDTM.Common.DtmCommunication;
using uDTM.Common.JobManager;
using uDTM.DataTypes;
using uFDI.Infrastructure.DeviceAccess;
using uFDI.Infrastructure.Datatypes;
using uFdiDtm.DataContracts;
using uFdiDtm.DataContracts.PackageInstanceManagement;
using uFdiDtm.DeviceBO.Interfaces;

namespace CALVELIX.Bo.DTMBO.Jobs
{
    /// <summary>
    /// A job for the job manager whose Execute gathers offline parameter values and completes the
    /// inherited _AsyncResult with a DtmVariables collection.
    /// </summary>
    public class JobGetParameters : Job
    {
        #region Private Variables
        /// <summary>
        /// Service proxy used for every read in this class: the menu walk, the value read and the
        /// enumerator read.
        /// </summary>
        private IFdiService _ServiceClientProxy;
        private IOfflineCommunication _OfflineCommunication;
        /// <summary>
        /// Package instance the reads are addressed to; stays null when the model has no
        /// PackageInfo.
        /// </summary>
        private string _InstanceId;
        private readonly ILogger _Logger;
        private string _ApplicationDomain = string.Empty;
        private DeviceDtmBOModel _DeviceModel = null;
        /// <summary>
        /// Node paths of offline parameters; filled by FilterOfflineParameters or replaced by the
        /// model's cached list in Execute.
        /// </summary>
        private List<String> _OfflineParameters;

        #endregion

        public JobGetParameters(IJobManager jobManager, DeviceDtmBOModel deviceModel, IOfflineCommunication offlineCommunication, string applicationDomain, IFdiService serviceClientProxy, ILogger logger) : base(jobManager)
        {
            _ApplicationDomain = applicationDomain;
            _ServiceClientProxy = serviceClientProxy;
            _OfflineCommunication = offlineCommunication;
            _Logger = logger;
            _DeviceModel = deviceModel;
            _OfflineParameters = new List<string>();

            // Only PackageInfo is null-checked here; InstanceInfo is dereferenced directly once
            // PackageInfo exists.
            if (_DeviceModel.PackageInfo != null)
            {
                _InstanceId = deviceModel.PackageInfo.InstanceInfo.InstanceId;
            }
                
        }

        protected override void Execute()
        {
            // Created before the try block so each catch and early exit can complete the result
            // with this same, possibly empty, container.
            var dTM_Variables = new DtmVariables { Name = "DeviceVariables" };
            dTM_Variables.DtmVariable = new List<DtmVariable>();

            try
            {
                // While the model reports an action in progress, the job reads nothing and returns
                // an empty variable list at once.
                if (_DeviceModel.IsActionInProgress)
                {
                    _AsyncResult.Complete(dTM_Variables);
                    return;
                }
                ReadSpecifier readRequest;
                // The first run walks the menus and stores the result on the model; later jobs for
                // the same model reuse the cached paths and skip the blocking menu reads.
                if (_DeviceModel.OfflineParameterMap == null)
                {
                    uDTMList<ReadSpecifier> ReadSpecifiers = new uDTMList<ReadSpecifier>();

                    // Entry points are matched by substring, so any entry point whose path
                    // contains the legacy UID path selects the legacy root menu; otherwise the
                    // device root menu UID is read.
                    if (_DeviceModel.PackageInfo != null && _DeviceModel.PackageInfo.InstanceInfo != null &&
                        _DeviceModel.PackageInfo.InstanceInfo.EntryPoints != null &&
                        _DeviceModel.PackageInfo.InstanceInfo.EntryPoints.Any(
                            item => item.NodePath.Contains("/Legacy_offline_root_menu/UID")))
                    {
                        readRequest = new ReadSpecifier(new NodeSpecifier("/Legacy_offline_root_menu/UID", false),
                            uFDI.Infrastructure.DeviceAccess.AttributeType.DataValue);
                    }
                    else
                    {
                        readRequest = new ReadSpecifier(new NodeSpecifier("/device_root_menu/UID", false),
                            uFDI.Infrastructure.DeviceAccess.AttributeType.DataValue);
                    }

                    ReadSpecifiers.Add(readRequest);
                    // If the menu read fails, FilterOfflineParameters throws, the outer catch
                    // completes with an empty list, and OfflineParameterMap stays null so the next
                    // run tries the walk again.
                    FilterOfflineParameters(ReadSpecifiers);
                    // The model and this job now share one list instance, so later changes to
                    // _OfflineParameters are also seen through the cache.
                    _DeviceModel.OfflineParameterMap = _OfflineParameters; // Caching Offline Parameters for fast access.
                }
                else
                {
                    // The cached list is used directly rather than copied.
                    _OfflineParameters = _DeviceModel.OfflineParameterMap;
                }
                uDTMList<ReadSpecifier> readspecifiers = new uDTMList<ReadSpecifier>();

                // Null paths are skipped, so readspecifiers holds only non-null specifiers in list
                // order; the callback relies on this order when indexing results.
                foreach (string item in _OfflineParameters)
                {
                    if (item != null)
                    {
                        // Reads Each offline parameters and get the datatype and value associated with specific nodepath.
                        readRequest = new ReadSpecifier(new NodeSpecifier(item, false),
                            uFDI.Infrastructure.DeviceAccess.AttributeType.DataValue);
                        readspecifiers.Add(readRequest);
                    }
                }

                // With no offline parameters, the job completes with an empty list instead of
                // calling the service.
                if (readspecifiers.Count == 0)
                {
                    _AsyncResult.Complete(dTM_Variables);
                    return;
                }

                if (readspecifiers.Count <= 0)
                {
                    return;
                }

                // One request reads all parameter values; the lambda runs when the read finishes
                // and is the only place the result is completed on this path.
                _ServiceClientProxy.BeginRead(_InstanceId, EditContextReference.OfflineParameters, readspecifiers, false,
               1000,
               (asyncResult) =>
               {
                   try
                   {
                       List<FdiParameter> NodepathValueList = new List<FdiParameter>();
                       // EndRead may throw; the surrounding catch then logs and completes with the
                       // empty list.
                       uDTMList<ReadResult> ReadResult = _ServiceClientProxy.EndRead(asyncResult);
                       if ((null != ReadResult) && (ReadResult.Count > 0))
                       {
                           // Result index advanced once per non-null specifier, so result i
                           // belongs to the i-th request; if fewer results than requests arrive,
                           // the indexer throws into the catch below.
                           int i = 0;
                           foreach (ReadSpecifier specifier in readspecifiers)
                           {
                               if (specifier != null)
                               {
                                   FdiParameter parameter = new FdiParameter();
                                   parameter.NodePath = specifier.Node.NodePath;
                                   parameter.Value = ReadResult[i].Value;
                                   NodepathValueList.Add(parameter);
                                   i++;

                               }
                           }
                           // Conversion to DtmVariable runs on a separate delegate, and only that
                           // delegate completes the result when results were returned.
                           Action action = new Action(() =>
                           {
                               int j = 0;

                               foreach (var item in NodepathValueList)
                               {
                                   j++;
                                   if (null != item && null != item.Value)
                                   {

                                       string nodePath = item.NodePath;
                                       // The service's data type is mapped to an FdtDataType,
                                       // which chooses the conversion case below.
                                       FdtDataType valueDataType = Extension.GetFdtDataType(item.Value.DataType);
                                       object value = item.Value.Value;
                                       // Starts as an empty instance; each case replaces it, sets
                                       // it to null or leaves it, and the name check after the
                                       // switch decides whether it is added.
                                       DtmVariable dtmVar = new DtmVariable();
                                       switch (valueDataType)
                                       {
                                           case FdtDataType.Control:
                                           case FdtDataType.FloatingPoint32:
                                           case FdtDataType.SignedInteger:
                                           case FdtDataType.UnsignedInteger:
                                               // IsNumber accepts only boxed numeric primitives, so
                                               // a numeric parameter delivered as a string such as
                                               // "42" yields no variable.
                                               if (value == null || !IsNumber(value))
                                               {
                                                   dtmVar = null;
                                                   break;
                                               }

                                               float floatVal;
                                               // Round-trips through an invariant string, for
                                               // example int 42 becomes "42" and then 42f; a failed
                                               // parse leaves floatVal at 0.
                                               float.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float,
                                                   CultureInfo.InvariantCulture, out floatVal);
                                               dtmVar = DtmVariable.CreateNumberVariable(nodePath, valueDataType,
                                                   floatVal, string.Empty, string.Empty);


                                               break;
                                           case FdtDataType.FloatingPoint64:
                                               // Same as the 32-bit case but keeps double
                                               // precision, for example 3.5 becomes "3.5" and then
                                               // 3.5.
                                               if (value == null || !IsNumber(value))
                                               {
                                                   dtmVar = null;
                                                   break;
                                               }

                                               double dVal;
                                               double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float,
                                                   CultureInfo.InvariantCulture, out dVal);
                                               dtmVar = DtmVariable.CreateNumberVariable(nodePath, valueDataType,
                                                   dVal, string.Empty, string.Empty);
                                               break;
                                           case FdtDataType.Latin1:
                                           case FdtDataType.TimeDuration:
                                               // A non-null value here leaves dtmVar as the empty
                                               // instance, so whether it is added depends only on
                                               // that instance's Name.
                                               if (value == null)
                                               {
                                                   _Logger.Info("JobGetParameters :: Execute: value is null");
                                                   dtmVar = null;
                                               }

                                               break;
                                           case FdtDataType.Utf8:
                                           case FdtDataType.Iso_Latin1:
                                           case FdtDataType.Utf_Latin1:
                                           case FdtDataType.VisibleString:
                                           case FdtDataType.VisibleString65:
                                               // String types take the value's ToString output
                                               // unchanged.
                                               if (value == null)
                                               {
                                                   dtmVar = null;
                                                   break;
                                               }

                                               dtmVar = DtmVariable.CreateStringVariable(nodePath, valueDataType,
                                                   value.ToString());
                                               break;
                                           case FdtDataType.Date:
                                               if (value == null)
                                               {
                                                   dtmVar = null;
                                                   break;
                                               }

                                               DateTime dDateTimeValue = DateTime.MinValue;
                                               string stringValue;
                                               // Parsing uses the current culture; on success only
                                               // the short date text is kept, for example a parsed
                                               // date loses its time part.
                                               if (DateTime.TryParse(value.ToString(), out dDateTimeValue))
                                               {
                                                   stringValue = dDateTimeValue.ToShortDateString();
                                                   dtmVar = DtmVariable.CreateStringVariable(nodePath, valueDataType,
                                                   stringValue);
                                               }
                                               else
                                               {
                                                   _Logger.Info("JobGetParameters::Execute:Failed to convert DateTime value");
                                                   // An unparsable date is replaced with today's UTC
                                                   // date rather than dropping the variable.
                                                   string today = DateTime.UtcNow.ToShortDateString();
                                                   dtmVar = DtmVariable.CreateStringVariable(nodePath, valueDataType,
                                                    today);
                                               }
                                               break;
                                           case FdtDataType.DateAndTime:
                                           case FdtDataType.TimeValue:
                                           case FdtDataType.Time:
                                               if (value == null)
                                               {
                                                   dtmVar = null;
                                                   break;
                                               }

                                               DateTime dateTimeValue = DateTime.MinValue;
                                               // Time-like types keep the full DateTime; an
                                               // unparsable value falls back to the current UTC
                                               // time.
                                               if (DateTime.TryParse(value.ToString(), out dateTimeValue))
                                               {
                                                   dtmVar = DtmVariable.CreateDateTimeVariable(nodePath, valueDataType,
                                                   dateTimeValue);
                                               }
                                               else
                                               {
                                                   _Logger.Info("JobGetParameters::Execute:Failed to convert DateTime value");
                                                   dtmVar = DtmVariable.CreateDateTimeVariable(nodePath, valueDataType,
                                                   DateTime.UtcNow);
                                               }

                                               break;
                                           case FdtDataType.BooleanT:
                                           case FdtDataType.OctetString:
                                               // For a null boolean or octet value, dtmVar stays
                                               // the empty instance rather than becoming null.
                                               if (value == null)
                                               {
                                                   _Logger.Info("JobGetParameters :: Execute: value is null.");
                                                   break;
                                               }
                                               dtmVar = DtmVariable.CreateBinaryVariable(nodePath, valueDataType,
                                         BitConverter.ToString(value as byte[]).Replace("-", string.Empty));
                                               break;
                                           case FdtDataType.DdItemString:
                                               if (value == null)
                                               {
                                                   _Logger.Info("JobGetParameters :: Execute: value is null.");
                                                   break;
                                               }

                                               // GetStructuredItems currently returns an empty
                                               // list, so structured variables carry the value text
                                               // with no elements.
                                               List<StructElement> structuredValue = GetStructuredItems(nodePath, value);

                                               dtmVar = DtmVariable.CreateStructuredVariable(nodePath, valueDataType,
                                                   value.ToString(), structuredValue);

                                               break;
                                           case FdtDataType.LocalEnumerator:
                                               // Enumerated values are not converted here; dtmVar
                                               // stays the empty instance.
                                               break;

                                           default:
                                               if (value == null)
                                               {
                                                   _Logger.Info("JobGetParameters :: Execute: value is null.");
                                                   break;
                                               }

                                               // Any other type is passed as a number variable with
                                               // the raw value object, without the IsNumber check.
                                               dtmVar = DtmVariable.CreateNumberVariable(nodePath, valueDataType,
                                                   value, string.Empty, string.Empty);

                                               break;
                                       }

                                       // Null results and instances without a name are filtered
                                       // out here, which drops the unconverted cases above.
                                       if (dtmVar != null && !string.IsNullOrEmpty(dtmVar.Name))
                                       {

                                           // The node path doubles as the semantic id, scoped by
                                           // the application domain given to the constructor.
                                           SemanticInformation semanticInfo = new SemanticInformation()
                                           {
                                               ApplicationDomain = _ApplicationDomain,
                                               SemanticId = nodePath
                                           };

                                           dtmVar.SemanticInformation = new List<SemanticInformation>();
                                           dtmVar.SemanticInformation.Add(semanticInfo);

                                           dTM_Variables.DtmVariable.Add(dtmVar);

                                       }
                                   }
                                   else
                                   {
                                       // Reached when the read result item or its Value is null,
                                       // so that parameter is skipped.
                                       _Logger.Info("JobGetParameters :: Execute: dtmVar is null");
                                   }
                               }
                               // Completion happens after all items are processed, on the
                               // delegate's thread.
                               _AsyncResult.Complete(dTM_Variables);
                           });
                           // Execute the action asynchronously
                           action.BeginInvoke(null, null);
                       }
                       else
                       {
                           // A null or empty read result completes with the empty list without
                           // starting the delegate.
                           _AsyncResult.Complete(dTM_Variables);
                       }
                   }
                   catch (Exception ex)
                   {
                       _Logger.Info(string.Format("JobGetParameters::Execute:Failed to get Parameters, exception occured {0}", ex));
                       _AsyncResult.Complete(dTM_Variables);
                   }
               }, null);

            }
            catch (Exception ex)
            {
                // Catches failures from the menu walk or from starting the read; the result is
                // still completed so the caller is not left waiting.
                _Logger.Info(string.Format("JobGetParameters::Execute:Failed to get Parameters, exception occured {0}", ex));
                _AsyncResult.Complete(dTM_Variables);
            }
            
        }
        /// <summary>
        /// Reads the given menu nodes, adds every ParameterT node path found to _OfflineParameters,
        /// and collects MenuReferenceT paths into a new request list. It then calls itself with
        /// that list, so menus are read level by level until a level holds no references. Paths are
        /// appended in read order and duplicates are kept.
        /// </summary>
        private void FilterOfflineParameters(uDTMList<ReadSpecifier> readspecifiers)
        {
           
            uDTMList<ReadSpecifier> ReadSpecifiers = new uDTMList<ReadSpecifier>();
            // ReadItems blocks until the read completes, so the list is fully filled when the
            // outermost call returns.
            uDTMList<ReadResult> readResultData = ReadItems(readspecifiers);
            if (null == readResultData)
            {  throw new InvalidOperationException("JobGetParameters::FilterOfflineParameters: Failed to read the menu.");}
            
            foreach (ReadResult item in readResultData)
            {
                // Only results with Good status and a non-null value are parsed; others are
                // skipped silently.
                if (item.StatusCode == StatusCode.Good && item.Value != null && item.Value.Value != null)
                {
                    UidLayoutInformation layout = null;

                    if (item.Value != null)
                    {
                        // The value's string form is deserialized as a layout; only a MenuT item
                        // is walked.
                        layout = Serializer<UidLayoutInformation>.Deserialize(item.Value.Value.ToString());
                    }

                    if (layout != null && layout.Item != null && layout.Item is MenuT)
                    {
                        MenuT menu = layout.Item as MenuT;

                        if (menu != null && menu.ItemList != null)
                        {
                            foreach (object row in menu.ItemList)
                            {
                                if (row != null && row is ParameterT)
                                {
                                    _OfflineParameters.Add((row as ParameterT).NodePath);
                                }
                                else if (row != null && row is MenuReferenceT)
                                {
                                    // Referenced menus are not read here but queued for the next
                                    // recursive call.
                                    ReadSpecifiers.Add(new ReadSpecifier(new NodeSpecifier((row as MenuReferenceT).NodePath, false), uFDI.Infrastructure.DeviceAccess.AttributeType.DataValue));
                                }
                            }
                        }
                    }
                }
            }

            if (ReadSpecifiers != null)
            {
                if (ReadSpecifiers.Count > 0)
                {
                    // The recursion stops when a level produces no menu references.
                    FilterOfflineParameters(ReadSpecifiers);
                }
            }
           

        }

        /// <summary>
        /// Performs a blocking read by pushing a nested dispatcher frame that keeps processing
        /// dispatcher messages until the callback clears Continue. Returns null when BeginRead or
        /// EndRead fails, which callers must treat as a failed read.
        /// </summary>
        private uDTMList<ReadResult> ReadItems(uDTMList<ReadSpecifier> readRequests)
        {
            uDTMList<ReadResult> readResult = null;
            DispatcherFrame dispatcherFrame = new DispatcherFrame();

            try
            {
                _ServiceClientProxy.BeginRead(_InstanceId, EditContextReference.OfflineParameters, readRequests, true,
                1000,
                (result) =>
                {
                    try
                    {
                        readResult = _ServiceClientProxy.EndRead(result);
                    }
                    catch (Exception ex)
                    {
                        _Logger.Error(string.Format("JobGetParameters::ReadItems:Failed to process the End Read, exception occured {0}", ex.ToString()));
                    }
                    finally
                    {
                        // Done in finally so the frame is released even when EndRead throws;
                        // otherwise PushFrame would not return.
                        dispatcherFrame.Continue = false;
                    }
                }, null);
            }
            catch (Exception ex)
            {
                _Logger.Error(string.Format("JobGetParameters::ReadItems:Failed to process the Begin Read, exception occured {0}", ex.ToString()));
                // Clearing Continue before PushFrame makes PushFrame return immediately when the
                // read could not be started.
                dispatcherFrame.Continue = false;
            }

            Dispatcher.PushFrame(dispatcherFrame);
            return readResult;
        }

        /// <summary>
        /// Returns a new empty list whatever the arguments are.
        /// </summary>
        private List<StructElement> GetStructuredItems(string itemName, object value)
        {
            List<StructElement> retValue = new List<StructElement>();

            return retValue;
        }

        /// <summary>
        /// Reads the EnumObject attribute of the given node with a blocking dispatcher frame and
        /// returns a map from enumeration index to label text. Returns an empty map when the read
        /// result or its value is missing or is not a list of DataValue.
        /// </summary>
        private Dictionary<uint, string> GetEnumeratorItems(string itemName, string rootMenuPath)
        {
            Dictionary<uint, string> enumItems = new Dictionary<uint, string>();

            var device = EditContextReference.OfflineParameters;
            var attributesToRead = new uDTMList<ReadSpecifier>
            {
                new ReadSpecifier(new NodeSpecifier(rootMenuPath, false),
                    uFDI.Infrastructure.DeviceAccess.AttributeType.EnumObject)
            };

            if (attributesToRead == null)
            {
                _Logger.Error("JobGetParameters :: GetEnumeratorItems: attributesToRead is null.");
                return enumItems;
            }

            DispatcherFrame dispatcherFrame = new DispatcherFrame();
            _ServiceClientProxy.BeginRead(_InstanceId, device, attributesToRead,
                true, 1000, asyncCallback =>
                {
                    var readResult = _ServiceClientProxy.EndRead(asyncCallback);
                    if (readResult != null)
                    {
                        // Only the first read result is examined, as one specifier is requested.
                        var nodeCheck = readResult.FirstOrDefault()?.Value;
                        if (nodeCheck != null)
                        {
                            var dataValue = readResult.FirstOrDefault()?.Value?.Value;
                            if (dataValue is uDTMList<DataValue>)
                            {
                                foreach (DataValue item in dataValue as uDTMList<DataValue>)
                                {
                                    if (item == null)
                                    {
                                        _Logger.Error("JobGetParameters :: GetEnumeratorItems: item is null.");
                                        continue;
                                    }

                                    // List entries that are not EnumValue are ignored.
                                    if (item is EnumValue)
                                    {
                                        var enumValue = item as EnumValue;

                                        var itemLabel = enumValue.Value.Label;
                                        // The index is converted to uint for the key;
                                        // Dictionary.Add throws if an index appears twice.
                                        enumItems.Add(Convert.ToUInt32(enumValue.Value.Index), itemLabel.Text);
                                        continue;
                                    }

                                }
                            }


                        }

                    }
                    dispatcherFrame.Continue = false;
                }, null);

            Dispatcher.PushFrame(dispatcherFrame);

            return enumItems;
        }

        /// <summary>
        /// Decodes raw device bytes into a .NET value according to the FdtDataType. Any exception
        /// is logged and leaves value null, as do the types with empty cases.
        /// </summary>
        private void Unpack(FdtDataType dataType, byte[] binaryData, out object value)
        {
            value = null;
            try
            {
                switch (dataType)
                {
                    case FdtDataType.Control: // Edata Type 0: 8bit 
                    case FdtDataType.UnsignedInteger: //Data Type 4: unsigned 8bits
                        // Only the first byte is used for these types.
                        value = binaryData[0];
                        break;

                    case FdtDataType.FloatingPoint32: // Data Type 1, 4 byte float?
                    case FdtDataType.FloatingPoint64: //Data Type 2: 4 byte float double?
                        // The first four bytes are reversed before BitConverter.ToSingle, so both
                        // float types are decoded as four-byte singles.
                        byte[] binaryData_Unpack = new byte[] { binaryData[3], binaryData[2], binaryData[1], binaryData[0] };
                        value = BitConverter.ToSingle(binaryData_Unpack, 0);
                        break;

                    case FdtDataType.SignedInteger: // Data Type 3: Integer
                        uint tempCoppingValue = 0;
                        int elementCount = 0;
                        // A single byte is returned as a byte, not as a uint.
                        if (binaryData.Count() == 1)
                        {
                            value = binaryData[0];
                            break;
                        }
                        // Bytes are combined big-endian into a uint, for example {0x01, 0x02}
                        // gives 0x0102 = 258; beyond four bytes the earliest bytes are shifted
                        // out.
                        for (int i = 0; i < binaryData.Count(); ++i)
                        {
                            tempCoppingValue <<= 8;
                            tempCoppingValue |= binaryData[elementCount];
                            elementCount = elementCount + 1;
                        }
                        value = tempCoppingValue;


                        break;

                    case FdtDataType.Iso_Latin1: // Data Type 8: 
                    case FdtDataType.Utf_Latin1:
                        // Char[4] contructed from 24bit binary data 
                        byte[] tempVisCopping = new byte[binaryData.Length];
                        // With four characters per three input bytes, input longer than 99 bytes
                        // writes past this buffer, throws and leaves value null.
                        char[] visibleString = new char[133]; //1 istring[0] + 2 package control char + 130*6/8 = 133
                        Array.Copy(binaryData, 0, tempVisCopping, 0, binaryData.Length);

                        int j = 0;
                        // Each pass consumes a group of three bytes; missing bytes in the last
                        // group count as zero.
                        for (int i = 0; i < tempVisCopping.Length;)
                        {
                            int ilen = i + 3;
                            UInt32 tempBuf = 0;
                            for (; i < ilen; ++i)
                            {
                                tempBuf <<= 8;
                                if (i < tempVisCopping.Length)
                                {
                                    tempBuf |= tempVisCopping[i]; //Big endian
                                }
                            }

                            // Moves the 24 bits to the top of the 32-bit word so each six-bit
                            // field can be masked from the high end.
                            tempBuf <<= 8;

                            for (int x = 0; x < 4; x++, j++)
                            {
                                // Takes the top six bits; values with bit 0x20 clear get 0x40
                                // added, so six-bit 0x01 becomes 0x41 while 0x20 stays 0x20.
                                byte tem = (byte)((tempBuf & 0xfc00_0000) >> (24 + 2));
                                tem = ((tem & 0x20) == 0x20) ? tem : (byte)(tem | 0x40);
                                visibleString[j] = (char)tem;
                                tempBuf <<= 6;
                            }
                        }
                        // Unused buffer slots are '\0' and are trimmed with surrounding spaces.
                        value = new string(visibleString).Trim(new char[] { ' ', '\0' });
                        break;
                    case FdtDataType.VisibleString: // Data Type 11: 
                        char[] inputCharArray = new char[binaryData.Length];
                        for (int i = 0; i < binaryData.Length; ++i)
                        {
                            // Each byte becomes the char with the same code, with no encoding
                            // lookup.
                            inputCharArray[i] = (char)binaryData[i];
                        }
                        string _tempValue = new string(inputCharArray);
                        value = _tempValue.Trim(new char[] { ' ', '\0' });
                        break;
                    case FdtDataType.Date: // Data Type 13: Date in Daystamp
                        // DayFormatter must be called before the other two because it stores the
                        // logger they use on parse failure.
                        DeviceDateTimeFormatter deviceDateTimeConverter = new DeviceDateTimeFormatter();
                        int tempDayValue = deviceDateTimeConverter.DayFormatter(binaryData[0],_Logger);
                        int tempMonthValue = deviceDateTimeConverter.MonthFormatter(binaryData[1]);
                        int tempYearValue = deviceDateTimeConverter.YearFormatter(binaryData[2]);
                        // For example bytes {0, 13, 124} give day 1, month 1 and year 2024; an
                        // invalid day such as 31 in a short month makes the constructor throw and
                        // value stays null.
                        value = new DateTime(tempYearValue, tempMonthValue, tempDayValue);
                        break;

                    case FdtDataType.Time: // Data Type 14: Time in Daystamp
                        DateTime timeData = DateTime.Now;
                        // Bytes are combined big-endian into an int; more than four bytes
                        // overflow.
                        int tempD = binaryData[0];
                        for (int i = 1; i < binaryData.Length; ++i)
                        {
                            tempD = tempD << 8 | binaryData[i];
                        }
                        // The count is divided by 32000 to get total seconds, for example
                        // 117152000 gives 3661 seconds, then 1 hour, 1 minute and 1 second.
                        int totalmsc = tempD / 32000;
                        int totalmin = tempD / (32000 * 60);
                        int toalhours = tempD / (32000 * 60 * 60);
                        int msc = totalmsc;
                        int hrs = msc / 3600;
                        int rspill = msc % 3600;
                        int min = rspill / 60;
                        int mscsd1 = rspill % 60;
                        int secz = mscsd1 % 60;
                        // Negative parts from a negative count are clamped to zero; hours of 24 or
                        // more make the DateTime constructor throw into the catch.
                        if (hrs < 0)
                        {
                            hrs = 0;
                        }
                        if (min < 0)
                        {
                            min = 0;
                        }
                        if (secz < 0)
                        {
                            secz = 0;
                        }

                        // The decoded time is placed on today's local date.
                        value = new DateTime(timeData.Year, timeData.Month, timeData.Day, hrs, min, secz);
                        break;

                    // These types are not decoded and leave value null.
                    case FdtDataType.DateAndTime: // Data Type 15: Time with Time and Date
                        break;

                    case FdtDataType.TimeValue: // Data Type 16:
                        break;

                    case FdtDataType.BooleanT: // Data Type 17:
                        break;
                    case FdtDataType.DdItemString: // Data Type 18:
                        break;
                    case FdtDataType.OctetString: // Data Type 19:
                        break;
                }
            }
            catch (Exception ex)
            {
                _Logger.Exception("HartParameter::Unpack::Failed to unpack the parameter, Exception Occured {ex.Message}", ex);
            }
        }

        /// <summary>
        /// True only for boxed numeric primitives; strings, booleans and null return false.
        /// </summary>
        private bool IsNumber(object value)
        {
            return value is sbyte
                   || value is byte
                   || value is short
                   || value is ushort
                   || value is int
                   || value is uint
                   || value is long
                   || value is ulong
                   || value is float
                   || value is double
                   || value is decimal;
        }
    }

    /// <summary>
    /// Converts raw day, month and year values into DateTime components, replacing out-of-range day
    /// and month values with 1.
    /// </summary>
    public class DeviceDateTimeFormatter
    {
        ILogger _Log;
        /// <summary>
        /// Stores the logger for this instance, then parses the value's string form; an unparsable
        /// value is logged and returned as -1.
        /// </summary>
        public int DayFormatter(object devicedayValue, ILogger log)
        {
            _Log = log;
            int _DateValue = 1;
            int _tempDeviceDayValue = -1;
            if (int.TryParse(devicedayValue.ToString(), out _tempDeviceDayValue) == false)
            {
                _Log.Error("Failed to TryParse devicedayvalue");
                return _tempDeviceDayValue;
            }
            // A zero day becomes 1; other values, including those above 31, pass through
            // unchanged.
            if (_tempDeviceDayValue == 0)
            {
                _DateValue = 1;
            }
            else
            {
                _DateValue = _tempDeviceDayValue;
            }
            return _DateValue;
        }
        public int MonthFormatter(object deviceMonthValue)
        {
            int _Month = 1;
            int _tempDeviceMonthValue = -1;
            // Relies on _Log set by an earlier DayFormatter call on this instance.
            if (int.TryParse(deviceMonthValue.ToString(), out _tempDeviceMonthValue) == false)
            {
                _Log.Error("Device Month value is invalid");
                return _tempDeviceMonthValue;
            }

            // Zero or any month above 12 becomes 1, for example 13 gives 1.
            if (_tempDeviceMonthValue == 0 || _tempDeviceMonthValue > 12)
            {
                _Month = 1;
            }
            else
            {
                _Month = _tempDeviceMonthValue;
            }
            return _Month;
        }

        public int YearFormatter(object deviceYearValue)
        {

            int _tempDeviceYearValue = -1;

            // An unparsable year is logged and returned as -1 rather than offset.
            if (int.TryParse(deviceYearValue.ToString(), out _tempDeviceYearValue) == false)
            {
                _Log.Error("Device Year value is invalid");
                return _tempDeviceYearValue;
            }
            // The value is an offset from 1900, for example 124 gives 2024.
            return 1900 + _tempDeviceYearValue;
        }

    }
}
