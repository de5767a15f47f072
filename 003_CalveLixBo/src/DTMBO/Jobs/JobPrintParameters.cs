/*
 * Builds a printable document of device parameter values from the first XML report definition
 * found in the AppData/Report folder beside the executing assembly. Execute deserializes that file
 * into a Report, picks the print definition whose ID matches the function call id, and makes one
 * child document per print group. For each named item, ReadParameterValue reads the value through
 * the service proxy and then calls the label, description, enumeration, range and unit readers in
 * that order, all on the same instance and edit context. Each of these six reads blocks its
 * caller: it waits on the BeginRead handle, then pushes a DispatcherFrame that its callback
 * releases. The job completes the inherited _AsyncResult with the document, an empty document when
 * no folder or XML file exists, or null when the definition is missing or has no items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using System.Xml.Serialization;
using uDTM.Common;
using uDTM.Common.DataContracts;
using uDTM.Common.EventHandlers;
using uDTM.Common.JobManager;
using uDTM.DataTypes;
using uFDI.Infrastructure.DeviceAccess;
using uFDI.Infrastructure.Datatypes;
using uFdiDtm.Common;
using uFdiDtm.DataContracts;
using uFdiDtm.DeviceBO.Common;
using uFdiDtm.DeviceBO.Interfaces;
using static uFDI.Infrastructure.DeviceAccess.AttributeType;

namespace CALVELIX.Bo.DTMBO.Jobs
{
    /// <summary>
    /// Job that reports its outcome only through the inherited _AsyncResult; callers get a
    /// DocumentVariables tree with one level of groups holding one DocumentVariable per printed
    /// parameter.
    /// </summary>
    public class JobPrintParameters : Job
    {
        ProgressCallback _ProgressCallback;
        AbortCallback _AbortCallback;
        /// <summary>
        /// Service proxy used by every read in this class; each BeginRead is paired with EndRead
        /// inside its own callback.
        /// </summary>
        IFdiService _ServiceClientProxy;
        string _ApplicationDomain = string.Empty;
        /// <summary>
        /// Device instance passed as the first argument to every BeginRead.
        /// </summary>
        string _InstanceId;
        ILogger _Logger;
        /// <summary>
        /// Matched against the ID of each print definition in the report to choose which one to
        /// print.
        /// </summary>
        int _FuncCallId;
        /// <summary>
        /// Offline selects offline parameters and offline node specifiers; any other mode reads
        /// online.
        /// </summary>
        OperationMode _OperationMode;

        /// <summary>
        /// Only stores its collaborators; no file access or device read happens until Execute runs.
        /// </summary>
        public JobPrintParameters(IJobManager jobManager, string instanceId, int funcCallId, IFdiService serviceClientProxy, OperationMode operationMode, ILogger logger, ProgressCallback progressCallback, AbortCallback abortCallback, ErrorCallback errorCallback) : base(jobManager)
        {
            _InstanceId = instanceId;
            _FuncCallId = funcCallId;
            _ServiceClientProxy = serviceClientProxy;
            _OperationMode = operationMode;
            _ProgressCallback = progressCallback;
            _AbortCallback = abortCallback;
            _Logger = logger;
        }

        /// <summary>
        /// Returns nothing directly; every exit path completes _AsyncResult exactly once before
        /// returning.
        /// </summary>
        protected override void Execute()
        {
            DocumentVariables print = new DocumentVariables();
            string xmlFileName = string.Empty;
            // Both the report folder and the device icon path are resolved relative to this
            // directory, not the working directory.
            string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // A missing report folder is not treated as an error: the result is an empty document
            // rather than null.
            if (!Directory.Exists(Path.Combine(dir, "AppData", "Report")))
            {
                _AsyncResult.Complete(print);
                return;
            }
            // Files are listed without a search pattern, so the extension filter below decides
            // which one is used.
            string[] files = Directory.GetFiles(Path.Combine(dir, "AppData", "Report"));
            if (files.Count() != 0)
            {
                // Equals is ordinal and case-sensitive, so only a ".xml" extension matches; if
                // several match, the first in GetFiles order wins.
                xmlFileName = files.Where(package => Path.GetExtension(package).Equals(".xml")).FirstOrDefault();

                if (!string.IsNullOrEmpty(xmlFileName))
                {
                    // The XML must deserialize into Report, whose Print entries carry ID, Label
                    // and PrintGroup lists of PrintItem.
                    XmlSerializer reader = new XmlSerializer(typeof(Report));

                    System.IO.TextReader file = new System.IO.StreamReader(xmlFileName);

                    Report report = reader.Deserialize(file) as Report;

                    file.Close();

                    // Only the first definition with a matching ID is used; later duplicates are
                    // ignored.
                    var printDef = report.Print.ToList().Where(P => P.ID == _FuncCallId).FirstOrDefault();
                    // Null here, unlike the empty document above, tells the caller a definition
                    // was expected but unusable.
                    if (printDef == null || printDef.PrintGroup == null)
                    {
                        _Logger.Error(string.Format("JobPrintParameters:Execute:Unable to find the print definition for function ID {0}", _FuncCallId.ToString()));
                        _AsyncResult.Complete(null);
                        return;
                    }

                    print.Name = printDef.Label;
                    // Running count of completed value reads, shared by reference across every
                    // ReadParameterValue call to compute progress.
                    int index = 0;

                    // Items are counted across all groups before any read so progress has a
                    // denominator up front; unnamed items are included here and removed later as
                    // they are met.
                    int printItemsCount = 0;
                    List<PrintItem> printItems = new List<PrintItem>();
                    foreach (PrintGroup pg in printDef.PrintGroup)
                    {
                        foreach (PrintItem pt in pg.PrintItem)
                        {
                            printItems.Add(pt);
                        }
                    }
                    printItemsCount = printItems.Count();
                    // A definition whose groups hold no items at all yields null instead of an
                    // empty report.
                    if (printItemsCount == 0)
                    {
                        _Logger.Error(string.Format("JobPrintParameters:Execute:No Print Items available in the Print {0}", _FuncCallId.ToString()));
                        _AsyncResult.Complete(null);
                        return;
                    }
                    print.ChildDocumentVariables = new List<DocumentVariables>();

                    #region DeviceIconLogo

                    // The icon is attached whether or not any parameter read succeeds.
                    print.GraphicReference = new List<GraphicReference>
                        {
                            new GraphicReference
                            {
                                Path = Path.Combine(dir, "Package\\Resources\\Device.ico")
                            }
                        };
                    #endregion

                    // Children keep the group order of the definition, and items keep their order
                    // within each group.
                    foreach (PrintGroup printGroup in printDef.PrintGroup)
                    {
                        DocumentVariables printGroupDoc = new DocumentVariables();
                        printGroupDoc.Name = printGroup.Label;
                        printGroupDoc.DocumentVariable = new List<DocumentVariable>();
                        foreach (PrintItem printItem in printGroup.PrintItem)
                        {
                            DocumentVariable paramDoc = new DocumentVariable();
                            // Unnamed items are skipped and the denominator shrinks so progress
                            // still ends at 100; with items A, unnamed, C, D the count starts at
                            // 4, A reports 1/4 = 25, the skip makes it 3, then C reports 2/3 = 66
                            // and D 3/3 = 100.
                            if (printItem.Name == null)
                            {
                                //reduce number of items by 1 as we are ignoring this item from print and progress.
                                printItemsCount--;
                                continue;
                            }
                            EditContextReference ec = _OperationMode == OperationMode.Offline ? EditContextReference.OfflineParameters : EditContextReference.OnlineParameters;
                            // Blocks until the value and all its attribute reads have finished, so
                            // items are read strictly one after another.
                            ReadParameterValue(printItem.Name, paramDoc, ec, ref index, ref printItemsCount);
                            // Added even when a read failed; such entries keep whatever fields
                            // were filled before the failure.
                            printGroupDoc.DocumentVariable.Add(paramDoc);
                        }
                        print.ChildDocumentVariables.Add(printGroupDoc);
                    }
                    _AsyncResult.Complete(print);
                    return;
                }
                // Reached when the folder holds files but none has the .xml extension.
                _AsyncResult.Complete(print);
            }
            else
            {
                // An empty report folder also produces an empty document.
                _AsyncResult.Complete(print);
            }
        }


        /// <summary>
        /// Reads one parameter's value, sets its status and display text, then fills its label,
        /// descriptor, enumeration label, range and unit through further blocking reads.
        /// </summary>
        private void ReadParameterValue(string name, DocumentVariable documentVariable, EditContextReference editContexRef, ref int numOfItems, ref int printItemcount)
        {
            // Ref parameters cannot be captured by a lambda, so both counters are copied to
            // locals, updated in the callback and written back once the frame exits.
            int numOfItem = numOfItems;
            int numOfPrintItems = printItemcount;
            bool isOnline = _OperationMode != OperationMode.Offline;
            // A single specifier asks for the VALUE attribute, so responseValues[0] below is this
            // parameter's value.
            uDTMList<ReadSpecifier> specifiers = new uDTMList<ReadSpecifier>() { new ReadSpecifier(new NodeSpecifier(name, isOnline), VALUE) };
            DispatcherFrame dispatcherFrame = new DispatcherFrame();
            // WaitOne blocks until the asynchronous read signals completion; the callback then
            // clears dispatcherFrame.Continue on every path so the PushFrame below can return.
            _ServiceClientProxy.BeginRead(_InstanceId, editContexRef, specifiers, true, 0, result =>
            {
                FdiResponse fdiResponse = new FdiResponse()
                {
                    InvokeId = Guid.NewGuid().ToString(),
                    ResponseType = FdiResponseTypes.Success
                };

                try
                {
                    // Progress counts attempted reads, reported before cancellation and EndRead;
                    // for example the third of four items gives (3 / 4) * 100 = 75, cast to short.
                    var progressPercentage = (short)(((float)(++numOfItem) / numOfPrintItems) * 100);
                    _ProgressCallback(new ProgressInfo(progressPercentage));
                    (result as AsyncOperation)?.ThrowIfCancellationRequested();

                    //Session instance may be null as we might have to attend signalR disconection.
                    fdiResponse.ResponseData = _ServiceClientProxy.EndRead(result);
                    // On a null or mistyped response the DocumentVariable keeps its defaults,
                    // including an unset StatusFlag, and is still added by Execute.
                    if (fdiResponse.ResponseData == null)
                    {
                        _Logger.Error("JobPrintParameters:BuildPrintReport:Unable to load the ItemValueResultCollection");
                        dispatcherFrame.Continue = false;
                        return;
                    }
                    var responseValues = fdiResponse.ResponseData as uDTMList<ReadResult>;
                    if(responseValues == null)
                    {
                        _Logger.Error("JobPrintParameters:BuildPrintReport:Unable to load the ItemValueResultCollection");
                        dispatcherFrame.Continue = false;
                        return;
                    }
                    // With one specifier this checks the single value; any BAD result marks the
                    // entry as an error, though its display text is still filled.
                    var badResult = responseValues.Find(readResult => readResult.StatusCode == ResultCode.BAD);
                    documentVariable.StatusFlag = (badResult != null) ? StatusFlag.Error : StatusFlag.Ok;

                    //Read Parameter label Name
                    documentVariable.Name = string.Empty;
                    // The nested reads run inside this callback, each with its own frame; the
                    // order matters because the enumeration read compares against Display set just
                    // below.
                    ReadParameterLabel(name, editContexRef, documentVariable, isOnline);

                    //Read Parameter Descriptor
                    documentVariable.Descriptor = string.Empty;
                    ReadParameterDecription(name, editContexRef, documentVariable, isOnline);

                    //Read Parameter Display
                    documentVariable.Display = string.Empty;
                    // Display holds the raw value as text; for enumerated parameters this is the
                    // index string that ReadParameterEnumeration replaces with its label.
                    if (responseValues[0].Value != null)
                        documentVariable.Display = responseValues[0].Value.Value.ToString();

                    //Read Parameter Enumeration
                    ReadParameterEnumeration(name, editContexRef, documentVariable, documentVariable.Display, isOnline);

                    //Read Parameter Range
                    ReadParameterRange(name, editContexRef, documentVariable, isOnline);

                    //Read Parameter unit
                    ReadParameterUnit(name, editContexRef, documentVariable, isOnline);

                    // Released only after all nested reads have returned, so the caller sees a
                    // fully filled DocumentVariable.
                    dispatcherFrame.Continue = false;
                }
                catch (Exception ex)
                {
                    // Any failure, including cancellation or a fault in a nested read, is logged
                    // and still releases the frame; fields set before the failure are kept.
                    _Logger.Exception("uFDIDTM::Read:Failed to read the request,  ExceptionOccured => {ex.Message}", ex);
                    fdiResponse.IsErrorResponse = true;
                    fdiResponse.ResponseData = ex.InnerException?.Message ?? ex.Message;
                    dispatcherFrame.Continue = false;
                }
            }, null).AsyncWaitHandle.WaitOne();

            // Runs a nested dispatcher loop until the callback sets Continue to false.
            Dispatcher.PushFrame(dispatcherFrame);
            // The incremented count is written back so the next item's progress continues from
            // here.
            numOfItems = numOfItem;
            printItemcount = numOfPrintItems;

        }

        /// <summary>
        /// Fills Unit from the engineering-units attribute, but only when the unit has non-empty
        /// display name text; otherwise Unit is left untouched.
        /// </summary>
        private void ReadParameterUnit(string name, EditContextReference editContexRef, DocumentVariable documentVariable,
            bool isOnline)
        {
            // One specifier, so only the first ReadResult is examined.
            uDTMList<ReadSpecifier> specifiers = new uDTMList<ReadSpecifier>()
            {
                new ReadSpecifier(new NodeSpecifier(name,isOnline),ENGINEERINGUNITS_INFO_ATTRIBUTE)
            };
            DispatcherFrame frame = new DispatcherFrame();

            _ServiceClientProxy.BeginRead(_InstanceId,
                editContexRef,
                specifiers, true, 0,
                result =>
                {
                    FdiResponse fdiResponse = new FdiResponse()
                    {
                        InvokeId = Guid.NewGuid().ToString(),
                        ResponseType = FdiResponseTypes.Success
                    };

                    try
                    {
                        (result as AsyncOperation)?.ThrowIfCancellationRequested();
                        fdiResponse.ResponseData = _ServiceClientProxy.EndRead(result);
                        //Session instance may be null as we might have to attend signalR disconection.
                        if (fdiResponse.ResponseData == null)
                        {
                            _Logger.Error("JobPrintParameters:ReadParameterUnit:Unable to load the ResponseData");
                            return;
                        }
                        var responseValue = fdiResponse.ResponseData as uDTMList<ReadResult>;
                        // Returns without setting Unit when the result, its value or the unit's
                        // display name text is missing.
                        if (responseValue?[0].Value == null || responseValue[0].Value.Value == null ||
                            string.IsNullOrEmpty((responseValue[0].Value.Value as EUInfo)
                            .DisplayName.Text))
                        {
                            return;
                        }
                        
                        // Builds the nested Unit, EnumeratorVariable and FdtVariable chain so the
                        // entry assignment below has a parent to attach to.
                        documentVariable.Unit = new Unit
                        {
                            EnumeratorVariable = new EnumeratorVariable
                            {
                                Variable = new FdtVariable()
                                {
                                    EnumeratorEntry = new EnumeratorEntry()
                                }
                            }
                        };
                        // The unit's display text becomes the entry name and its unit id, cast to
                        // uint, becomes the entry index.
                        documentVariable.Unit.EnumeratorVariable.Variable.EnumeratorEntry =
                             new EnumeratorEntry
                             {
                                 Name = (responseValue[0].Value.Value as EUInfo).DisplayName.Text,
                                 Index = (uint)(responseValue[0].Value.Value as EUInfo).UnitId
                             };

                        return;

                    }
                    catch (Exception ex)
                    {
                        _Logger.Exception("JobPrintParameters:ReadParameterUnit:", ex);
                    }
                    finally
                    {
                        // Runs on every path, including the early returns and a caught exception,
                        // so the caller's frame always ends.
                        frame.Continue = false;
                    }

                }, null).AsyncWaitHandle.WaitOne();
            // Does not return until the callback has released the frame.
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Replaces Display with the label of the enumeration entry whose index text equals the raw
        /// display value; for example a display of "3" becomes the label of the entry with Index 3,
        /// while no match leaves "3" in place.
        /// </summary>
        private void ReadParameterEnumeration(string name, EditContextReference editContexRef, DocumentVariable documentVariable, string display, bool isOnline)
        {
            uDTMList<ReadSpecifier> specifiers = new uDTMList<ReadSpecifier>() { new ReadSpecifier(new NodeSpecifier(name, isOnline), ITEM_ARRAY_ELEMENT_ARRAY_ATTRIBUTE) };
            DispatcherFrame frame = new DispatcherFrame();

            _ServiceClientProxy.BeginRead(_InstanceId,
                editContexRef,
                specifiers, true, 0,
                result =>
                {
                    FdiResponse fdiResponse = new FdiResponse()
                    {
                        InvokeId = Guid.NewGuid().ToString(),
                        ResponseType = FdiResponseTypes.Success
                    };

                    try
                    {
                        (result as AsyncOperation)?.ThrowIfCancellationRequested();

                        //Session instance may be null as we might have to attend signalR disconection.
                        fdiResponse.ResponseData = _ServiceClientProxy.EndRead(result);
                        if (fdiResponse.ResponseData == null)
                        {
                            _Logger.Error("JobPrintParameters:ReadParameterEnumeration:Unable to load the ResponseData");
                            return;
                        }
                        var responseValue = fdiResponse.ResponseData as uDTMList<ReadResult>;
                        // An item with no array element data leaves Display as the raw value.
                        if (responseValue?[0].Value == null || responseValue[0].Value.Value == null)
                        {
                            return;
                        }
                        // Assumes the value is an ArrayValue of DataValue holding a uDTMList; any
                        // other shape throws, the catch logs it and Display stays unchanged.
                        var entries = ((responseValue[0].Value as ArrayValue<DataValue>).Value as uDTMList<DataValue>);
                        foreach (DataValue entry in entries)
                        {
                            if (entry is EnumValue)
                            {
                                var enumValue = entry as EnumValue;
                                // Compares against the display parameter, not the field, so
                                // earlier replacements do not affect later matches; if several
                                // entries match, the last one wins.
                                if (display.Equals(enumValue.Value.Index.ToString()))
                                {
                                    documentVariable.Display = enumValue.Value.Label.Text;
                                }
                            }
                        }

                        return;

                    }
                    catch (Exception ex)
                    {
                        _Logger.Exception("JobPrintParameters:ReadParameterEnumeration: {ex.Message}", ex);
                    }
                    finally
                    {
                        frame.Continue = false;
                    }

                }, null).AsyncWaitHandle.WaitOne();
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Fills Descriptor from the description attribute; any failure is swallowed and leaves the
        /// empty string the caller set beforehand.
        /// </summary>
        private void ReadParameterDecription(string name, EditContextReference editContexRef, DocumentVariable documentVariable, bool isOnline)
        {
            uDTMList<ReadSpecifier> specifiers = new uDTMList<ReadSpecifier>() { new ReadSpecifier(new NodeSpecifier(name, isOnline), DESCRIPTION_ATTRIBUTE) };
            DispatcherFrame frame = new DispatcherFrame();

            _ServiceClientProxy.BeginRead(_InstanceId,
                editContexRef,
                specifiers, true, 0,
                result =>
                {
                    FdiResponse fdiResponse = new FdiResponse()
                    {
                        InvokeId = Guid.NewGuid().ToString(),
                        ResponseType = FdiResponseTypes.Success
                    };

                    try
                    {
                        (result as AsyncOperation)?.ThrowIfCancellationRequested();

                        //Session instance may be null as we might have to attend signalR disconection.
                        fdiResponse.ResponseData = _ServiceClientProxy.EndRead(result);
                        if (fdiResponse.ResponseData == null)
                        {
                            // A null response leaves Descriptor empty without logging.
                            return;
                        }
                        var responseValue = fdiResponse.ResponseData as uDTMList<ReadResult>;
                        if (responseValue?[0].Value == null || responseValue[0].Value.Value == null)
                        {
                            return;
                        }
                        // The attribute value is converted with ToString, so its text depends on
                        // that type's override.
                        documentVariable.Descriptor = responseValue[0].Value.Value.ToString();
                        return;
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        frame.Continue = false;
                    }

                }, null).AsyncWaitHandle.WaitOne();
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Fills Name from the label attribute; like the descriptor read, failures are swallowed
        /// and leave Name as the empty string set by the caller.
        /// </summary>
        private void ReadParameterLabel(string name, EditContextReference editContexRef, DocumentVariable documentVariable, bool isOnline)
        {
            uDTMList<ReadSpecifier> specifiers = new uDTMList<ReadSpecifier>() { new ReadSpecifier(new NodeSpecifier(name, isOnline), LABEL_ATTRIBUTE) };
            DispatcherFrame frame = new DispatcherFrame();
            _ServiceClientProxy.BeginRead(_InstanceId,
                editContexRef,
                specifiers, true, 0,
                result =>
                {
                    FdiResponse fdiResponse = new FdiResponse()
                    {
                        InvokeId = Guid.NewGuid().ToString(),
                        ResponseType = FdiResponseTypes.Success
                    };

                    try
                    {
                        (result as AsyncOperation)?.ThrowIfCancellationRequested();

                        //Session instance may be null as we might have to attend signalR disconection.
                        fdiResponse.ResponseData = _ServiceClientProxy.EndRead(result);
                        if (fdiResponse.ResponseData == null)
                        {
                            return;
                        }
                        var responseValue = fdiResponse.ResponseData as uDTMList<ReadResult>;
                        if (responseValue?[0].Value == null || responseValue[0].Value.Value == null)
                        {
                            return;
                        }
                        // Name is overwritten only when a value was actually returned.
                        documentVariable.Name = responseValue[0].Value.Value.ToString();
                        return;
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        frame.Continue = false;
                    }

                }, null).AsyncWaitHandle.WaitOne();
            Dispatcher.PushFrame(frame);

        }

        /// <summary>
        /// Attaches a Ranges object holding one Range, only when the range attribute comes back as
        /// a non-null array; otherwise Ranges is left untouched.
        /// </summary>
        private void ReadParameterRange(string name, EditContextReference editContexRef, DocumentVariable documentVariable, bool isOnline)
        {
            uDTMList<ReadSpecifier> specifiers = new uDTMList<ReadSpecifier>() { new ReadSpecifier(new NodeSpecifier(name, isOnline), RANGEDATA_ARRAY_ELEMENT_ARRAY_ATTRIBUTE) };
            DispatcherFrame frame = new DispatcherFrame();

            _ServiceClientProxy.BeginRead(_InstanceId,
                editContexRef,
                specifiers, true, 0,
                result =>
                {
                    FdiResponse fdiResponse = new FdiResponse()
                    {
                        InvokeId = Guid.NewGuid().ToString(),
                        ResponseType = FdiResponseTypes.Success
                    };

                    try
                    {
                        (result as AsyncOperation)?.ThrowIfCancellationRequested();

                        //Session instance may be null as we might have to attend signalR disconection.
                        fdiResponse.ResponseData = _ServiceClientProxy.EndRead(result);
                        if (fdiResponse.ResponseData == null)
                        {
                            _Logger.Error("JobPrintParameters:BuildPrintReport:Unable to load the ItemValueResultCollection");
                            return;
                        }

                        var responseValue = fdiResponse.ResponseData as uDTMList<ReadResult>;
                        // Missing result or value leaves Ranges unset.
                        if (responseValue?[0].Value == null)
                        {
                            return;
                        }

                        // A value of any other type, or an array with null contents, also leaves
                        // Ranges unset.
                        if (!(responseValue[0].Value is ArrayValue<DataValue>) || ((responseValue[0].Value as ArrayValue<DataValue>).Value) == null)
                        {
                            return;
                        }

                        RangeType upper = new RangeType();
                        RangeType lower = new RangeType();
                        // Both bounds share this one NumberData instance, so anything written
                        // through the lower bound's NumberData also appears on the upper bound.
                        lower.NumberData = upper.NumberData = new NumberData();
                        documentVariable.Ranges = new Ranges();
                        var range = new uDTM.DataTypes.Range
                        {
                            LowerRange = lower,
                            UpperRange = upper
                        };
                        documentVariable.Ranges.Range = new List<uDTM.DataTypes.Range>();
                        // The list always holds exactly one Range when this point is reached.
                        documentVariable.Ranges.Range.Add(range);
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        // Released on every path, including the silent catch, so
                        // ReadParameterRange always returns to ReadParameterValue.
                        frame.Continue = false;
                    }

                }, null).AsyncWaitHandle.WaitOne();
            Dispatcher.PushFrame(frame);
        }
    }
}
