/*
 * Declares the WCF operations exchanged with a UIP host, each marked AsyncPattern = true so it is
 * written as a Begin method returning IAsyncResult plus a matching End method that completes the
 * call and yields its result. Every two-way operation declares UipServiceErrorCode as its fault
 * type. The calls cover creating a host window and getting its handle, showing the UIP with a
 * system label, context and initial trace level, activating, changing the trace level, requesting
 * close, shutting down and pushing data-change notifications. SetWindowOwner is the one call
 * without a reply.
 */
using System;
using System.ServiceModel;
using uFDI.Infrastructure.Datatypes;
using uFDI.Infrastructure.DeviceAccess;
using uFDI.Infrastructure.Dtm.Ui;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui.DefaultUipManager
{
    public interface IUipServiceCallbackContract
    {
        /// <summary>
        /// With AsyncPattern, WCF treats the Begin/End pair as a single operation named without the
        /// Begin prefix, so the End method must keep the matching name and take only the
        /// IAsyncResult.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(UipServiceErrorCode))]
        IAsyncResult BeginCreateUipHostWindow(String uipHtmlOrAssemblyPath, String title, bool isModal, String currentCountryName, String currentCultureName, String fdiRuntimeIdentifier, AsyncCallback asyncCallback, Object asyncState);
        /// <summary>
        /// Returns the native handle of the window created by the matching Begin call; pass the
        /// IAsyncResult that Begin returned.
        /// </summary>
        IntPtr EndCreateUipHostWindow(IAsyncResult asyncResult);

        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(UipServiceErrorCode))]
        IAsyncResult BeginShowUip(String systemLabel, Context context, TraceEventTypes initialTraceLevel, AsyncCallback asyncCallback, Object asyncState);
        void EndShowUip(IAsyncResult asyncResult);

        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(UipServiceErrorCode))]
        IAsyncResult BeginActivate(AsyncCallback asyncCallback, Object asyncState);
        void EndActivate(IAsyncResult asyncResult);

        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(UipServiceErrorCode))]
        IAsyncResult BeginSetTraceLevel(TraceEventTypes traceLevel, AsyncCallback asyncCallback, Object asyncState);
        void EndSetTraceLevel(IAsyncResult asyncResult);

        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(UipServiceErrorCode))]
        IAsyncResult BeginRequestClose(AsyncCallback asyncCallback, Object asyncState);
        /// <summary>
        /// The close request yields a bool outcome, unlike the other End methods, which return
        /// nothing.
        /// </summary>
        bool EndRequestClose(IAsyncResult asyncResult);

        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(UipServiceErrorCode))]
        IAsyncResult BeginShutdown(AsyncCallback asyncCallback, Object asyncState);
        void EndShutdown(IAsyncResult asyncResult);
        
        /// <summary>
        /// The known types below let the data contract serializer carry the concrete DataValue
        /// subtypes, RangeValue instantiations and identifier types inside the notification list; a
        /// subtype not listed here cannot be serialized for this operation.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(UipServiceErrorCode))]

        [ServiceKnownType(typeof(uFDI.Infrastructure.Datatypes.IntValue))]
        [ServiceKnownType(typeof(uFDI.Infrastructure.Datatypes.ByteValue))]
        [ServiceKnownType(typeof(uFDI.Infrastructure.Datatypes.UIntValue))]
        [ServiceKnownType(typeof(uFDI.Infrastructure.Datatypes.LongValue))]
        [ServiceKnownType(typeof(uFDI.Infrastructure.Datatypes.ULongValue))]
        [ServiceKnownType(typeof(uFDI.Infrastructure.Datatypes.StringValue))]
        [ServiceKnownType(typeof(uFDI.Infrastructure.Datatypes.EUInfoValue))]
        [ServiceKnownType(typeof(uFDI.Infrastructure.Datatypes.BooleanValue))]
        [ServiceKnownType(typeof(uFDI.Infrastructure.Datatypes.SByteValue))]
        [ServiceKnownType(typeof(uFDI.Infrastructure.Datatypes.DoubleValue))]
        [ServiceKnownType(typeof(uFDI.Infrastructure.Datatypes.FloatValue))]
        [ServiceKnownType(typeof(uFDI.Infrastructure.Datatypes.ShortValue))]
        [ServiceKnownType(typeof(uFDI.Infrastructure.Datatypes.ArrayValue<uFDI.Infrastructure.Datatypes.DataValue>))]
        [ServiceKnownType(typeof(uFDI.Infrastructure.Datatypes.RangeValue<bool>))]
        [ServiceKnownType(typeof(uFDI.Infrastructure.Datatypes.RangeValue<double>))]
        [ServiceKnownType(typeof(uFDI.Infrastructure.Datatypes.RangeValue<byte>))]
        [ServiceKnownType(typeof(uFDI.Infrastructure.Datatypes.RangeValue<uFDI.Infrastructure.Datatypes.EnumEntry>))]
        [ServiceKnownType(typeof(uFDI.Infrastructure.Datatypes.RangeValue<uFDI.Infrastructure.Datatypes.EUInfo>))]
        [ServiceKnownType(typeof(uFDI.Infrastructure.Datatypes.RangeValue<DateTime>))]
        [ServiceKnownType(typeof(uFDI.Infrastructure.Datatypes.RangeValue<byte[]>))]
        [ServiceKnownType(typeof(uFDI.Infrastructure.Datatypes.RangeValue<string>))]
        [ServiceKnownType(typeof(uFDI.Infrastructure.Datatypes.RangeValue<float>))]
        [ServiceKnownType(typeof(uFDI.Infrastructure.Datatypes.RangeValue<ulong>))]
        [ServiceKnownType(typeof(uFDI.Infrastructure.Datatypes.RangeValue<long>))]
        [ServiceKnownType(typeof(uFDI.Infrastructure.Datatypes.RangeValue<uint>))]
        [ServiceKnownType(typeof(uFDI.Infrastructure.Datatypes.RangeValue<int>))]
        [ServiceKnownType(typeof(uFDI.Infrastructure.Datatypes.RangeValue<TimeSpan>))]
        [ServiceKnownType(typeof(uFDI.Infrastructure.Datatypes.UShortValue))]
        [ServiceKnownType(typeof(uFDI.Infrastructure.Datatypes.NullValue))]
        [ServiceKnownType(typeof(uFDI.Infrastructure.Datatypes.EnumValue))]
        [ServiceKnownType(typeof(uFDI.Infrastructure.Datatypes.DateTimeValue))]
        [ServiceKnownType(typeof(uFDI.Infrastructure.Datatypes.TimeSpanValue))]
        [ServiceKnownType(typeof(uFDI.Infrastructure.Datatypes.BinaryValue))]

        [ServiceKnownType(typeof(SubscriptionId))]
        [ServiceKnownType(typeof(NodeSpecifier))]
        [ServiceKnownType(typeof(MonitoredItemId))]
        [ServiceKnownType(typeof(ChangeNotificationData))]
        [ServiceKnownType(typeof(InnerErrorInfo))]
        [ServiceKnownType(typeof(LocalizedText))]
        [ServiceKnownType(typeof(InvokeId))]
        [ServiceKnownType(typeof(Guid))]
        IAsyncResult BeginDataChangeNotification(SubscriptionId subscriptionId, uDTMList<ChangeNotificationData> changeNotificationData, AsyncCallback asyncCallback, Object asyncState);
        void EndDataChangeNotification(IAsyncResult asyncResult);

        /// <summary>
        /// One-way operations send no reply, so this must keep a void return and cannot declare a
        /// fault contract, and the caller is not told whether the owner was set.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void SetWindowOwner(IntPtr childWindowHandle, IntPtr ownerWindowHandle);
    }
}
