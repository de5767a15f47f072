// Stand-in for a device behind the maker's uFDI.Infrastructure device access (a device is not rebuilt): see README.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using uFDI.Infrastructure.Datatypes;

namespace uFDI.Infrastructure.DeviceAccess
{
    /// <summary>
    /// A device over the node tree of its data file (Device.xml): menus answer a UID document
    /// (a StringValue) at their node path, parameters their value and attributes, writes are stored
    /// or answered with the status code a device gives, subscribers hear of every change.
    /// Every operation but an action completes at once: the AsyncCallback is called before Begin returns.
    /// </summary>
    public class DeviceStandIn : IDeviceModel, IAccessControl, IDirectAccess, IDeviceAccess
    {
        private const string DataResource = "uFDI.Device.Device.xml";
        private const string UidNamespace = "http://fdi.org/2010/client";

        private readonly object _sync = new object();
        private readonly Dictionary<string, XmlElement> _nodes = new Dictionary<string, XmlElement>();
        private readonly Dictionary<string, DataValue> _values = new Dictionary<string, DataValue>();
        private readonly Dictionary<SubscriptionId, Subscription> _subscriptions = new Dictionary<SubscriptionId, Subscription>();
        private readonly Dictionary<string, KeyValuePair<string, int>> _locks = new Dictionary<string, KeyValuePair<string, int>>(); // node: holder, times taken
        private bool _directAccessOpen;

        /// <summary>Loads the device from its data file, embedded in this assembly.</summary>
        public DeviceStandIn()
        {
            var document = new XmlDocument();
            using (var stream = typeof(DeviceStandIn).Assembly.GetManifestResourceStream(DataResource))
            {
                document.Load(stream);
            }

            foreach (var node in document.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                var nodePath = node.GetAttribute("NodePath");
                _nodes.Add(nodePath, node);
                if (node.Name == "Parameter")
                {
                    _values.Add(nodePath, ParseValue(node, node.GetAttribute("Value")));
                }
            }
        }

        public IDeviceModel DeviceModel => this;

        public IAccessControl AccessControl => this;

        public IDirectAccess DirectAccess => this;

        #region IDeviceModel

        public IAsyncResult BeginBrowse(NodeSpecifier nodeToBrowse, AsyncCallback callback, object asyncState)
        {
            return Run(() =>
            {
                var nodePath = nodeToBrowse?.NodePath ?? string.Empty;
                IEnumerable<string> children;
                lock (_sync)
                {
                    if (nodePath.Length == 0 || nodePath == "/")
                    {
                        children = _nodes.Keys.ToList();
                    }
                    else
                    {
                        children = Items(Node(nodePath)).ToList();
                    }
                }

                return new uDTMList<BrowseResult>(children.Select(child => new BrowseResult { NodePath = child, StatusCode = StatusCode.Good }));
            }, callback, asyncState);
        }

        public uDTMList<BrowseResult> EndBrowse(IAsyncResult asyncResult) => End<uDTMList<BrowseResult>>(asyncResult);

        public void BeginCancelBrowse(IAsyncResult asyncResult)
        {
            // Nothing to cancel: a browse completes in its Begin.
        }

        public IAsyncResult BeginRead(uDTMList<ReadSpecifier> attributesToRead, bool returnInnerErrorInfo, uint maxAge, AsyncCallback callback, object asyncState)
        {
            return Run(() =>
            {
                RequireSome(attributesToRead);
                var results = new uDTMList<ReadResult>();
                lock (_sync)
                {
                    foreach (var specifier in attributesToRead)
                    {
                        var nodePath = specifier.Node?.NodePath;
                        var status = ReadAttribute(nodePath, specifier.Attribute, out var value);
                        results.Add(new ReadResult { Value = value, StatusCode = status, InnerErrorInfo = ErrorInfo(returnInnerErrorInfo, status, nodePath) });
                    }
                }

                return results;
            }, callback, asyncState);
        }

        public uDTMList<ReadResult> EndRead(IAsyncResult asyncResult) => End<uDTMList<ReadResult>>(asyncResult);

        public void BeginCancelRead(IAsyncResult asyncResult)
        {
            // Nothing to cancel: a read completes in its Begin.
        }

        public IAsyncResult BeginWrite(uDTMList<WriteSpecifier> variablesToWrite, bool returnInnerErrorInfo, AsyncCallback callback, object asyncState)
        {
            var changed = new List<string>();
            var result = Run(() =>
            {
                RequireSome(variablesToWrite);
                var results = new uDTMList<WriteResult>();
                lock (_sync)
                {
                    foreach (var specifier in variablesToWrite)
                    {
                        var nodePath = specifier.Node?.NodePath;
                        var status = WriteValue(nodePath, specifier.Value);
                        if (status == StatusCode.Good)
                        {
                            changed.Add(nodePath);
                        }

                        results.Add(new WriteResult { ResultCode = status, InnerErrorInfo = ErrorInfo(returnInnerErrorInfo, status, nodePath) });
                    }
                }

                return results;
            }, callback, asyncState);
            ReportChanges(changed);
            return result;
        }

        public uDTMList<WriteResult> EndWrite(IAsyncResult asyncResult) => End<uDTMList<WriteResult>>(asyncResult);

        public void BeginCancelWrite(IAsyncResult asyncResult)
        {
            // Nothing to cancel: a write completes in its Begin.
        }

        public IAsyncResult BeginCreateSubscription(uint requestedUpdateRate, DataChangeCallback dataChangeCallback, AsyncCallback callback, object asyncState)
        {
            return Run(() =>
            {
                if (dataChangeCallback == null)
                {
                    throw new FdiInvalidArgumentsException("A subscription needs a data change callback.");
                }

                var subscriptionId = new SubscriptionId { RevisedUpdateRate = requestedUpdateRate };
                lock (_sync)
                {
                    _subscriptions.Add(subscriptionId, new Subscription(dataChangeCallback));
                }

                return subscriptionId;
            }, callback, asyncState);
        }

        public SubscriptionId EndCreateSubscription(IAsyncResult asyncResult) => End<SubscriptionId>(asyncResult);

        /// <summary>Adds monitored items; once the subscribe completes, the callback hears the current values of the items added.</summary>
        public IAsyncResult BeginSubscribe(SubscriptionId subscriptionId, uDTMList<MonitoredItemSpecifier> monitoredItemsToAdd, bool returnInnerErrorInfo, AsyncCallback callback, object asyncState)
        {
            DataChangeCallback dataChangeCallback = null;
            var initialValues = new uDTMList<ChangeNotificationData>();
            var result = Run(() =>
            {
                RequireSome(monitoredItemsToAdd);
                var results = new uDTMList<SubscribeResult>();
                lock (_sync)
                {
                    var subscription = FindSubscription(subscriptionId);
                    foreach (var item in monitoredItemsToAdd)
                    {
                        var status = ReadAttribute(item.Node?.NodePath, item.Attribute, out var value);
                        if (status != StatusCode.Good)
                        {
                            results.Add(new SubscribeResult { ResultCode = status });
                            continue;
                        }

                        var monitoredItemId = new MonitoredItemId();
                        subscription.Items.Add(monitoredItemId, item);
                        results.Add(new SubscribeResult { MonitoredItemId = monitoredItemId, ResultCode = status });
                        initialValues.Add(new ChangeNotificationData { ClientHandle = item.ClientHandle, Value = value, StatusCode = status });
                    }

                    dataChangeCallback = subscription.Callback;
                }

                return results;
            }, callback, asyncState);

            if (initialValues.Count > 0)
            {
                dataChangeCallback(subscriptionId, initialValues);
            }

            return result;
        }

        public uDTMList<SubscribeResult> EndSubscribe(IAsyncResult asyncResult) => End<uDTMList<SubscribeResult>>(asyncResult);

        public IAsyncResult BeginUnsubscribe(SubscriptionId subscriptionId, uDTMList<MonitoredItemId> monitoredItemIds, AsyncCallback callback, object asyncState)
        {
            return Run(() =>
            {
                RequireSome(monitoredItemIds);
                var results = new uDTMList<UnsubscribeResult>();
                lock (_sync)
                {
                    var subscription = FindSubscription(subscriptionId);
                    foreach (var monitoredItemId in monitoredItemIds)
                    {
                        var removed = monitoredItemId != null && subscription.Items.Remove(monitoredItemId);
                        results.Add(new UnsubscribeResult { ResultCode = removed ? StatusCode.Good : StatusCode.BadNodeInvalid });
                    }
                }

                return results;
            }, callback, asyncState);
        }

        public uDTMList<UnsubscribeResult> EndUnsubscribe(IAsyncResult asyncResult) => End<uDTMList<UnsubscribeResult>>(asyncResult);

        public IAsyncResult BeginDeleteSubscription(SubscriptionId subscriptionId, AsyncCallback callback, object asyncState)
        {
            return Run(() =>
            {
                lock (_sync)
                {
                    FindSubscription(subscriptionId);
                    _subscriptions.Remove(subscriptionId);
                }

                return null;
            }, callback, asyncState);
        }

        public void EndDeleteSubscription(IAsyncResult asyncResult) => End<object>(asyncResult);

        #endregion

        #region Actions

        /// <summary>
        /// Runs an action (the device side of IEditContext.InvokeAction) off the caller's thread: its steps set
        /// parameters or hand an action request to <paramref name="askUser"/>, which answers the response document;
        /// an answer goes to the node its step names. A request without an answer (the user aborted) or
        /// <paramref name="abort"/> runs the action's Abort steps instead and fails the action. Its result is the
        /// value of its Result node. A step the device refuses fails the action.
        /// </summary>
        public IAsyncResult BeginInvokeAction(NodeSpecifier node, Func<string, string> askUser, CancellationToken abort, AsyncCallback callback, object asyncState)
        {
            var result = new Operation(asyncState, false);
            ThreadPool.QueueUserWorkItem(_ => Complete(result, () => RunAction(node?.NodePath, askUser, abort), callback));
            return result;
        }

        private DataValue RunAction(string nodePath, Func<string, string> askUser, CancellationToken abort)
        {
            XmlElement action;
            lock (_sync)
            {
                action = Node(nodePath);
                if (action.Name != "Action")
                {
                    throw new FdiInvalidNodeException("Node '" + nodePath + "' is not an action.");
                }
            }

            foreach (var step in action.ChildNodes.OfType<XmlElement>().Where(step => step.Name != "Abort"))
            {
                if (abort.IsCancellationRequested || !RunStep(nodePath, step, askUser))
                {
                    foreach (var abortStep in action.ChildNodes.OfType<XmlElement>().Where(part => part.Name == "Abort").SelectMany(part => part.ChildNodes.OfType<XmlElement>()))
                    {
                        RunStep(nodePath, abortStep, askUser);
                    }

                    throw new FdiRequestCancelledException("Action '" + nodePath + "' was aborted.");
                }
            }

            lock (_sync)
            {
                var resultPath = action.GetAttribute("Result");
                return resultPath.Length == 0 ? new NullValue() : _values[resultPath];
            }
        }

        /// <summary>Runs a step of an action; false when its request got no answer.</summary>
        private bool RunStep(string actionPath, XmlElement step, Func<string, string> askUser)
        {
            var value = step.GetAttribute("Value");
            if (step.Name == "Ask")
            {
                try
                {
                    var response = new XmlDocument();
                    response.LoadXml(askUser(step["UidLayoutInformation", UidNamespace].OuterXml));
                    value = response.DocumentElement.SelectSingleNode("(//*[not(*)])[last()]").InnerText;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            var targetPath = step.GetAttribute("NodePath");
            if (targetPath.Length == 0)
            {
                return true;
            }

            lock (_sync)
            {
                var target = Node(targetPath);
                var status = Accept(target, ParseValue(target, value), out var stored);
                if (status != StatusCode.Good)
                {
                    var error = ErrorInfo(true, status, targetPath);
                    throw new FdiServiceResultException("Action '" + actionPath + "' failed: " + error.ErrorText.Text, null, status, error);
                }

                _values[targetPath] = stored;
            }

            ReportChanges(new[] { targetPath });
            return true;
        }

        public DataValue EndInvokeAction(IAsyncResult asyncResult) => End<DataValue>(asyncResult);

        #endregion

        #region IAccessControl

        /// <summary>Locks a node; the holder (the lock's context) may take it again, and holds it until it has released it as often.</summary>
        public IAsyncResult BeginInitLock(NodeSpecifier node, string context, AsyncCallback callback, object asyncState)
        {
            return Run(() =>
            {
                var nodePath = node?.NodePath ?? string.Empty;
                lock (_sync)
                {
                    if (_locks.TryGetValue(nodePath, out var held) && held.Key != (context ?? string.Empty))
                    {
                        throw new FdiAlreadyLockedException("Node '" + nodePath + "' is already locked.");
                    }

                    _locks[nodePath] = new KeyValuePair<string, int>(context ?? string.Empty, held.Value + 1);
                }

                return null;
            }, callback, asyncState);
        }

        public void EndInitLock(IAsyncResult asyncResult) => End<object>(asyncResult);

        public IAsyncResult BeginExitLock(NodeSpecifier node, AsyncCallback callback, object asyncState)
        {
            return Run(() =>
            {
                var nodePath = node?.NodePath ?? string.Empty;
                lock (_sync)
                {
                    if (!_locks.TryGetValue(nodePath, out var held))
                    {
                        throw new FdiAccessDeniedException("Node '" + nodePath + "' is not locked.");
                    }

                    if (held.Value == 1)
                    {
                        _locks.Remove(nodePath);
                    }
                    else
                    {
                        _locks[nodePath] = new KeyValuePair<string, int>(held.Key, held.Value - 1);
                    }
                }

                return null;
            }, callback, asyncState);
        }

        public void EndExitLock(IAsyncResult asyncResult) => End<object>(asyncResult);

        #endregion

        #region IDirectAccess

        public IAsyncResult BeginInitDirectAccess(string context, AsyncCallback callback, object asyncState)
        {
            return Run(() =>
            {
                lock (_sync)
                {
                    if (_directAccessOpen)
                    {
                        throw new FdiInvalidStateException("Direct access is already open.");
                    }

                    _directAccessOpen = true;
                }

                return null;
            }, callback, asyncState);
        }

        public void EndInitDirectAccess(IAsyncResult asyncResult) => End<object>(asyncResult);

        /// <summary>
        /// Answers a command given as unframed HART data, 2 hexadecimal digits a byte (command, byte count, data):
        /// the command, the byte count, response code and device status 00 (success), and the data echoed back.
        /// </summary>
        public IAsyncResult BeginTransfer(string sendData, AsyncCallback callback, object asyncState)
        {
            return Run(() =>
            {
                lock (_sync)
                {
                    if (!_directAccessOpen)
                    {
                        throw new FdiInvalidStateException("Direct access is not open.");
                    }
                }

                var hex = new string((sendData ?? string.Empty).Where(c => !char.IsWhiteSpace(c)).ToArray());
                byte[] request;
                try
                {
                    request = Enumerable.Range(0, hex.Length / 2).Select(i => byte.Parse(hex.Substring(2 * i, 2), NumberStyles.HexNumber)).ToArray();
                }
                catch (FormatException)
                {
                    request = null;
                }

                if (request == null || hex.Length % 2 != 0 || request.Length < 2 || request[1] != request.Length - 2)
                {
                    throw new FdiInvalidArgumentsException("'" + sendData + "' is not a command: command, byte count and data in hexadecimal digits.");
                }

                // Every command gets response code and device status 00 and its own data bytes
                // back, whatever the command; a HART device answers with that command's reply
                // data, so command 0, sent with no data, would carry its identity data in a real
                // device's reply rather than an empty echo.
                var response = new[] { request[0], (byte)(request[1] + 2), (byte)0, (byte)0 }.Concat(request.Skip(2));
                return string.Concat(response.Select(b => b.ToString("X2", CultureInfo.InvariantCulture)));
            }, callback, asyncState);
        }

        public string EndTransfer(IAsyncResult asyncResult) => End<string>(asyncResult);

        public IAsyncResult BeginExitDirectAccess(bool invalidateCache, AsyncCallback callback, object asyncState)
        {
            return Run(() =>
            {
                lock (_sync)
                {
                    if (!_directAccessOpen)
                    {
                        throw new FdiInvalidStateException("Direct access is not open.");
                    }

                    _directAccessOpen = false;
                }

                return null;
            }, callback, asyncState);
        }

        public void EndExitDirectAccess(IAsyncResult asyncResult) => End<object>(asyncResult);

        #endregion

        #region Nodes and values

        private XmlElement Node(string nodePath)
        {
            if (nodePath == null || !_nodes.TryGetValue(nodePath, out var node))
            {
                throw new FdiInvalidNodeException("Node '" + nodePath + "' does not exist.");
            }

            return node;
        }

        /// <summary>The nodes of a menu's items: their NodePath, an action's Name.</summary>
        private static IEnumerable<string> Items(XmlElement menu) =>
            menu.GetElementsByTagName("ItemList", UidNamespace).OfType<XmlElement>().Take(1).SelectMany(list => list.ChildNodes.OfType<XmlElement>())
                .Select(item => item.HasAttribute("NodePath") ? item.GetAttribute("NodePath") : item["Name", UidNamespace]?.InnerText)
                .Where(nodePath => !string.IsNullOrEmpty(nodePath)).Distinct();

        private static IEnumerable<XmlElement> Entries(XmlElement parameter) =>
            parameter.ChildNodes.OfType<XmlElement>().Where(entry => entry.Name == "Entry");

        private StatusCode ReadAttribute(string nodePath, AttributeType attribute, out DataValue value)
        {
            value = null;
            if (nodePath == null || !_nodes.TryGetValue(nodePath, out var node))
            {
                return StatusCode.BadNodeInvalid;
            }

            switch (attribute)
            {
                case AttributeType.Value:
                case AttributeType.DataValue:
                case AttributeType.VALUE:
                    if (node.Name == "Menu")
                    {
                        value = new StringValue(node["UidLayoutInformation", UidNamespace].OuterXml);
                        return StatusCode.Good;
                    }

                    if (node.Name == "Parameter")
                    {
                        value = _values[nodePath];
                        return StatusCode.Good;
                    }

                    return StatusCode.BadNotReadable;
                case AttributeType.LABEL_ATTRIBUTE:
                    value = new StringValue(node.GetAttribute("Label"));
                    return StatusCode.Good;
                case AttributeType.DESCRIPTION_ATTRIBUTE:
                    value = new StringValue(node.GetAttribute("Help"));
                    return StatusCode.Good;
                case AttributeType.ENGINEERINGUNITS_INFO_ATTRIBUTE:
                    if (node.HasAttribute("Unit"))
                    {
                        var unitId = node.HasAttribute("UnitId") ? XmlConvert.ToInt32(node.GetAttribute("UnitId")) : 0;
                        value = new EUInfoValue(new EUInfo { UnitId = unitId, DisplayName = Text(node.GetAttribute("Unit")) });
                        return StatusCode.Good;
                    }

                    break;
                case AttributeType.EnumObject:
                case AttributeType.ITEM_ARRAY_ELEMENT_ARRAY_ATTRIBUTE:
                    if (Entries(node).Any())
                    {
                        value = new ArrayValue<DataValue>(new uDTMList<DataValue>(Entries(node).Select(entry => (DataValue)new EnumValue(new EnumEntry
                        {
                            Index = XmlConvert.ToUInt64(entry.GetAttribute("Value")),
                            Label = Text(entry.GetAttribute("Label")),
                            Help = Text(entry.GetAttribute("Help")),
                        }))));
                        return StatusCode.Good;
                    }

                    break;
                case AttributeType.RANGEDATA_ARRAY_ELEMENT_ARRAY_ATTRIBUTE:
                    if (node.HasAttribute("Min"))
                    {
                        var range = new RangeValue<float> { Min = XmlConvert.ToSingle(node.GetAttribute("Min")), Max = XmlConvert.ToSingle(node.GetAttribute("Max")) };
                        value = new ArrayValue<DataValue>(new uDTMList<DataValue>(range));
                        return StatusCode.Good;
                    }

                    break;
            }

            return StatusCode.BadAttributeInvalid;
        }

        private StatusCode WriteValue(string nodePath, DataValue written)
        {
            if (nodePath == null || !_nodes.TryGetValue(nodePath, out var node))
            {
                return StatusCode.BadNodeInvalid;
            }

            if (node.Name != "Parameter" || node.GetAttribute("Handling") == "ro")
            {
                return StatusCode.BadNotWritable;
            }

            var status = Accept(node, written, out var stored);
            if (status == StatusCode.Good)
            {
                _values[nodePath] = stored;
            }

            return status;
        }

        /// <summary>What the device makes of a value written to a parameter: the value it stores, or why not.</summary>
        private static StatusCode Accept(XmlElement parameter, DataValue written, out DataValue stored)
        {
            stored = null;
            var raw = written?.Value;
            var type = parameter.GetAttribute("Type");
            switch (type)
            {
                case "Float":
                    if (!IsNumber(raw))
                    {
                        return StatusCode.BadTypeMismatch;
                    }

                    var number = Convert.ToDouble(raw, CultureInfo.InvariantCulture);
                    if (!InRange(parameter, number))
                    {
                        return StatusCode.BadOutOfRange;
                    }

                    stored = new FloatValue((float)number);
                    return StatusCode.Good;
                case "FloatArray":
                    var size = ((ArrayValue<DataValue>)ParseValue(parameter, parameter.GetAttribute("Value"))).Value.Count;
                    if (!(raw is uDTMList<DataValue> elements) || elements.Count != size || elements.Any(element => !IsNumber(element?.Value)))
                    {
                        return StatusCode.BadTypeMismatch;
                    }

                    if (elements.Any(element => !InRange(parameter, Convert.ToDouble(element.Value, CultureInfo.InvariantCulture))))
                    {
                        return StatusCode.BadOutOfRange;
                    }

                    stored = new ArrayValue<DataValue>(new uDTMList<DataValue>(elements.Select(element => (DataValue)new FloatValue(Convert.ToSingle(element.Value, CultureInfo.InvariantCulture)))));
                    return StatusCode.Good;
                case "Enumeration":
                case "BitEnumeration":
                    if (raw is EnumEntry entry)
                    {
                        raw = entry.Index;
                    }

                    if (!IsNumber(raw) || raw is float || raw is double)
                    {
                        return StatusCode.BadTypeMismatch;
                    }

                    var integer = Convert.ToDecimal(raw, CultureInfo.InvariantCulture);
                    var indices = Entries(parameter).Select(e => XmlConvert.ToUInt64(e.GetAttribute("Value"))).ToList();
                    var allBits = indices.Aggregate(0UL, (bits, bit) => bits | bit);
                    if (integer < 0
                        || (type == "Enumeration" && !indices.Contains((ulong)integer))
                        || (type == "BitEnumeration" && ((ulong)integer & ~allBits) != 0))
                    {
                        return StatusCode.BadOutOfRange;
                    }

                    stored = new ULongValue((ulong)integer);
                    return StatusCode.Good;
                case "String":
                    if (!(raw is string text))
                    {
                        return StatusCode.BadTypeMismatch;
                    }

                    if (parameter.HasAttribute("Length") && text.Length > XmlConvert.ToInt32(parameter.GetAttribute("Length")))
                    {
                        return StatusCode.BadOutOfRange;
                    }

                    stored = new StringValue(text);
                    return StatusCode.Good;
                case "Date":
                    if (!(raw is DateTime date))
                    {
                        return StatusCode.BadTypeMismatch;
                    }

                    stored = new DateTimeValue(date);
                    return StatusCode.Good;
                default:
                    return StatusCode.BadTypeMismatch;
            }
        }

        private static bool InRange(XmlElement parameter, double number) =>
            (!parameter.HasAttribute("Min") || number >= XmlConvert.ToDouble(parameter.GetAttribute("Min")))
            && (!parameter.HasAttribute("Max") || number <= XmlConvert.ToDouble(parameter.GetAttribute("Max")));

        private static bool IsNumber(object value) =>
            value is byte || value is sbyte || value is short || value is ushort || value is int || value is uint
            || value is long || value is ulong || value is float || value is double;

        /// <summary>A value as the data file gives it.</summary>
        private static DataValue ParseValue(XmlElement parameter, string text)
        {
            switch (parameter.GetAttribute("Type"))
            {
                case "Float":
                    return new FloatValue(XmlConvert.ToSingle(text));
                case "Enumeration":
                case "BitEnumeration":
                    return new ULongValue(XmlConvert.ToUInt64(text));
                case "String":
                    return new StringValue(text);
                case "Date":
                    return new DateTimeValue(XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.Unspecified));
                case "FloatArray":
                    return new ArrayValue<DataValue>(new uDTMList<DataValue>(text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(number => (DataValue)new FloatValue(XmlConvert.ToSingle(number)))));
                case "Image":
                    return new ImageValue(Convert.FromBase64String(text));
                default:
                    throw new InvalidDataException("Parameter '" + parameter.GetAttribute("NodePath") + "' has no known Type.");
            }
        }

        private static LocalizedText Text(string text) => new LocalizedText { Text = text, Locale = "en" };

        #endregion

        #region Completion and subscriptions

        private static void RequireSome<T>(ICollection<T> list)
        {
            if (list == null || list.Count == 0)
            {
                throw new FdiNothingToDoException("Nothing to do: the list is empty.");
            }
        }

        private static InnerErrorInfo ErrorInfo(bool wanted, StatusCode status, string nodePath) =>
            wanted && status != StatusCode.Good ? new InnerErrorInfo { ErrorText = new LocalizedText { Text = status + " at node '" + nodePath + "'." } } : null;

        private Subscription FindSubscription(SubscriptionId subscriptionId)
        {
            if (subscriptionId == null || !_subscriptions.TryGetValue(subscriptionId, out var subscription))
            {
                throw new FdiInvalidSubscriptionIdException("Unknown subscription.");
            }

            return subscription;
        }

        /// <summary>Tells each subscription the new values of its monitored items on the changed nodes.</summary>
        private void ReportChanges(ICollection<string> changedNodePaths)
        {
            if (changedNodePaths.Count == 0)
            {
                return;
            }

            var reports = new List<KeyValuePair<SubscriptionId, uDTMList<ChangeNotificationData>>>();
            var callbacks = new List<DataChangeCallback>();
            lock (_sync)
            {
                foreach (var subscription in _subscriptions)
                {
                    var changes = new uDTMList<ChangeNotificationData>();
                    foreach (var item in subscription.Value.Items.Values.Where(item => changedNodePaths.Contains(item.Node.NodePath)))
                    {
                        var status = ReadAttribute(item.Node.NodePath, item.Attribute, out var value);
                        changes.Add(new ChangeNotificationData { ClientHandle = item.ClientHandle, Value = value, StatusCode = status });
                    }

                    if (changes.Count > 0)
                    {
                        reports.Add(new KeyValuePair<SubscriptionId, uDTMList<ChangeNotificationData>>(subscription.Key, changes));
                        callbacks.Add(subscription.Value.Callback);
                    }
                }
            }

            for (var i = 0; i < reports.Count; i++)
            {
                callbacks[i](reports[i].Key, reports[i].Value);
            }
        }

        /// <summary>Runs an operation at once and calls back; its End gives the result or throws the device's failure.</summary>
        private static IAsyncResult Run(Func<object> operation, AsyncCallback callback, object asyncState)
        {
            var result = new Operation(asyncState, true);
            Complete(result, operation, callback);
            return result;
        }

        private static void Complete(Operation result, Func<object> operation, AsyncCallback callback)
        {
            try
            {
                result.Result = operation();
            }
            catch (Exception failure)
            {
                result.Failure = failure;
            }

            result.Done.Set();
            callback?.Invoke(result);
        }

        private static T End<T>(IAsyncResult asyncResult)
        {
            if (!(asyncResult is Operation operation))
            {
                throw new FdiInvalidArgumentsException("The IAsyncResult was not given by this device.");
            }

            operation.Done.WaitOne();
            if (operation.Failure != null)
            {
                throw operation.Failure;
            }

            return (T)operation.Result;
        }

        private sealed class Subscription
        {
            public Subscription(DataChangeCallback callback)
            {
                Callback = callback;
            }

            public DataChangeCallback Callback { get; }

            public Dictionary<MonitoredItemId, MonitoredItemSpecifier> Items { get; } = new Dictionary<MonitoredItemId, MonitoredItemSpecifier>();
        }

        private sealed class Operation : IAsyncResult
        {
            public Operation(object asyncState, bool completedSynchronously)
            {
                AsyncState = asyncState;
                CompletedSynchronously = completedSynchronously;
            }

            public object Result { get; set; }

            public Exception Failure { get; set; }

            public ManualResetEvent Done { get; } = new ManualResetEvent(false);

            public object AsyncState { get; }

            public bool IsCompleted => Done.WaitOne(0);

            public bool CompletedSynchronously { get; }

            public WaitHandle AsyncWaitHandle => Done;
        }

        #endregion
    }
}
