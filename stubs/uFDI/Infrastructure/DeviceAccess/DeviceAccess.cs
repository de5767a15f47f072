// Stand-in for the maker's uFDI.Infrastructure framework (device access contracts), which can't be had: see README.md.
using System;
using System.Runtime.Serialization;
using uFDI.Infrastructure.Datatypes;

namespace uFDI.Infrastructure.DeviceAccess
{
    public enum AttributeType
    {
        Value,
        DataValue,
        EnumObject,
        VALUE,
        LABEL_ATTRIBUTE,
        DESCRIPTION_ATTRIBUTE,
        ENGINEERINGUNITS_INFO_ATTRIBUTE,
        ITEM_ARRAY_ELEMENT_ARRAY_ATTRIBUTE,
        RANGEDATA_ARRAY_ELEMENT_ARRAY_ATTRIBUTE,
    }

    /// <summary>A node of the device model: its path, in the online or the offline model.</summary>
    [DataContract(Namespace = Ns.Value)]
    public class NodeSpecifier
    {
        public NodeSpecifier(string nodePath, bool useOnline)
        {
            NodePath = nodePath;
            UseOnline = useOnline;
        }

        [DataMember]
        public string NodePath { get; set; }

        [DataMember]
        public bool UseOnline { get; set; }

        public override string ToString() => NodePath;
    }

    [DataContract(Namespace = Ns.Value)]
    public class ReadSpecifier
    {
        public ReadSpecifier(NodeSpecifier node, AttributeType attribute)
        {
            Node = node;
            Attribute = attribute;
        }

        [DataMember]
        public NodeSpecifier Node { get; set; }

        [DataMember]
        public AttributeType Attribute { get; set; }
    }

    [DataContract(Namespace = Ns.Value)]
    public class WriteSpecifier
    {
        public WriteSpecifier(NodeSpecifier node, DataValue value)
        {
            Node = node;
            Value = value;
        }

        [DataMember]
        public NodeSpecifier Node { get; set; }

        [DataMember]
        public DataValue Value { get; set; }
    }

    [DataContract(Namespace = Ns.Value)]
    public class InnerErrorInfo
    {
        [DataMember]
        public LocalizedText ErrorText { get; set; }
    }

    [DataContract(Namespace = Ns.Value)]
    public class ReadResult
    {
        [DataMember]
        public DataValue Value { get; set; }

        [DataMember]
        public StatusCode StatusCode { get; set; }

        [DataMember]
        public InnerErrorInfo InnerErrorInfo { get; set; }
    }

    [DataContract(Namespace = Ns.Value)]
    public class WriteResult
    {
        [DataMember]
        public StatusCode ResultCode { get; set; }

        [DataMember]
        public InnerErrorInfo InnerErrorInfo { get; set; }
    }

    [DataContract(Namespace = Ns.Value)]
    public class BrowseResult
    {
        [DataMember]
        public string NodePath { get; set; }

        [DataMember]
        public StatusCode StatusCode { get; set; }
    }

    [DataContract(Namespace = Ns.Value)]
    public class SubscriptionId
    {
        [DataMember]
        public Guid Id { get; set; } = Guid.NewGuid();

        [DataMember]
        public uint RevisedUpdateRate { get; set; }

        public override bool Equals(object obj) => obj is SubscriptionId other && other.Id == Id;

        public override int GetHashCode() => Id.GetHashCode();
    }

    [DataContract(Namespace = Ns.Value)]
    public class MonitoredItemId
    {
        [DataMember]
        public Guid Id { get; set; } = Guid.NewGuid();

        public override bool Equals(object obj) => obj is MonitoredItemId other && other.Id == Id;

        public override int GetHashCode() => Id.GetHashCode();
    }

    [DataContract(Namespace = Ns.Value)]
    public class MonitoredItemSpecifier
    {
        public MonitoredItemSpecifier(NodeSpecifier node, AttributeType attribute, uint clientHandle, uint samplingInterval)
        {
            Node = node;
            Attribute = attribute;
            ClientHandle = clientHandle;
            SamplingInterval = samplingInterval;
        }

        [DataMember]
        public NodeSpecifier Node { get; set; }

        [DataMember]
        public AttributeType Attribute { get; set; }

        [DataMember]
        public uint ClientHandle { get; set; }

        [DataMember]
        public uint SamplingInterval { get; set; }
    }

    [DataContract(Namespace = Ns.Value)]
    public class SubscribeResult
    {
        [DataMember]
        public MonitoredItemId MonitoredItemId { get; set; }

        [DataMember]
        public StatusCode ResultCode { get; set; }
    }

    [DataContract(Namespace = Ns.Value)]
    public class UnsubscribeResult
    {
        [DataMember]
        public StatusCode ResultCode { get; set; }
    }

    /// <summary>A change of a monitored item, reported to the subscription's callback.</summary>
    [DataContract(Namespace = Ns.Value)]
    public class ChangeNotificationData
    {
        [DataMember]
        public uint ClientHandle { get; set; }

        [DataMember]
        public DataValue Value { get; set; }

        [DataMember]
        public StatusCode StatusCode { get; set; }
    }

    public delegate void DataChangeCallback(SubscriptionId subscriptionId, uDTMList<ChangeNotificationData> changeNotificationData);

    public interface IDeviceModel
    {
        IAsyncResult BeginBrowse(NodeSpecifier nodeToBrowse, AsyncCallback callback, object asyncState);
        uDTMList<BrowseResult> EndBrowse(IAsyncResult asyncResult);
        void BeginCancelBrowse(IAsyncResult asyncResult);
        IAsyncResult BeginRead(uDTMList<ReadSpecifier> attributesToRead, bool returnInnerErrorInfo, uint maxAge, AsyncCallback callback, object asyncState);
        uDTMList<ReadResult> EndRead(IAsyncResult asyncResult);
        void BeginCancelRead(IAsyncResult asyncResult);
        IAsyncResult BeginWrite(uDTMList<WriteSpecifier> variablesToWrite, bool returnInnerErrorInfo, AsyncCallback callback, object asyncState);
        uDTMList<WriteResult> EndWrite(IAsyncResult asyncResult);
        void BeginCancelWrite(IAsyncResult asyncResult);
        IAsyncResult BeginCreateSubscription(uint requestedUpdateRate, DataChangeCallback dataChangeCallback, AsyncCallback callback, object asyncState);
        SubscriptionId EndCreateSubscription(IAsyncResult asyncResult);
        IAsyncResult BeginSubscribe(SubscriptionId subscriptionId, uDTMList<MonitoredItemSpecifier> monitoredItemsToAdd, bool returnInnerErrorInfo, AsyncCallback callback, object asyncState);
        uDTMList<SubscribeResult> EndSubscribe(IAsyncResult asyncResult);
        IAsyncResult BeginUnsubscribe(SubscriptionId subscriptionId, uDTMList<MonitoredItemId> monitoredItemIds, AsyncCallback callback, object asyncState);
        uDTMList<UnsubscribeResult> EndUnsubscribe(IAsyncResult asyncResult);
        IAsyncResult BeginDeleteSubscription(SubscriptionId subscriptionId, AsyncCallback callback, object asyncState);
        void EndDeleteSubscription(IAsyncResult asyncResult);
    }

    public interface IAccessControl
    {
        IAsyncResult BeginInitLock(NodeSpecifier node, string context, AsyncCallback callback, object asyncState);
        void EndInitLock(IAsyncResult asyncResult);
        IAsyncResult BeginExitLock(NodeSpecifier node, AsyncCallback callback, object asyncState);
        void EndExitLock(IAsyncResult asyncResult);
    }

    public interface IDirectAccess
    {
        IAsyncResult BeginInitDirectAccess(string context, AsyncCallback callback, object asyncState);
        void EndInitDirectAccess(IAsyncResult asyncResult);
        IAsyncResult BeginTransfer(string sendData, AsyncCallback callback, object asyncState);
        string EndTransfer(IAsyncResult asyncResult);
        IAsyncResult BeginExitDirectAccess(bool invalidateCache, AsyncCallback callback, object asyncState);
        void EndExitDirectAccess(IAsyncResult asyncResult);
    }

    public interface IDeviceAccess
    {
        IDeviceModel DeviceModel { get; }
        IAccessControl AccessControl { get; }
        IDirectAccess DirectAccess { get; }
    }

    internal static class Ns
    {
        internal const string Value = "http://fdi.org/2010/stand-in/deviceaccess";
    }
}
