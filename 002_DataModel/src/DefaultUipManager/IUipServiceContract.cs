using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using uFDI.Infrastructure;
using uFDI.Infrastructure.Datatypes;
using uFDI.Infrastructure.DeviceAccess;
using uFDI.Infrastructure.Frame;
using uFDI.Infrastructure.Frame.ImportExport;
using AuditTrail = uFDI.Infrastructure.Frame.AuditTrail;

namespace Fdi.Ui.DefaultUipManager
{
    /// <summary>
    /// Represents UIP service contract.
    /// </summary>
    /// <remarks>
    /// FDI access architecture is client-server: server has no reference to client. Pattern of interaction for such architecture is sessional.
    /// Service provides public interface of UIP. Service instance has session affinity to the client. Service will be calling client callback instance whenever it's needed.
    /// 
    /// GENERIC METHODS SECTION
    /// FDI UIP protocol is compliant with WCF services guidelines, in particular:
    /// <list type="">
    /// <item>
    /// <description> - service methods are through underlying system thread (WCF server channel receiving thread), methods shouldn't take care about this - WCF infrastructure solves this.</description>
    /// </item> 
    /// <item>
    /// <description> - any method completes by itself, doesn't repeatedly call client callback. Client callback method is invoked by the service in case of service's need. Note, that usually there is an exception from this rule for every method which takes callback as one of the input parameters.</description>
    /// </item>
    /// <item>
    /// <description> - method returns after all work completed within service, i.e. method contains all processing and is blocking. Method remains opened during the client callbacks.</description>
    /// </item>
    /// </list>
    /// There is an additional note, though, related to why we can't use asynchronous operations in this service. The problem is'asymmetric' client-server architecture, - when the client can't call the server on any asynchronous operation without notifying the server about the callback - it's the same problem with mandatory client callback in operations; we need to use contract with adding/holding callback in state at least. Another possibility could be another mechanism to notify the server.
    /// 
    /// CUSTOM METHODS SECTION
    /// <list type="">
    /// <item>
    /// <description> - Connection to service. To connct to service, client needs to connect to <see cref="UipService"/> (endpoint to support session).</description>
    /// </item>
    /// <item>
    /// <description> - Trace file. For this purpose, the custom methods <see cref="IUipServiceContract.TraceEvent"/> and <see cref="IUipServiceContract.TraceData"/> are provided.
    /// TraceEvent overload takes trace entry type, category and message. Empty category is permitted (will be written to trace file as an empty string). Empty message is not permitted.
    /// TraceData overload takes trace entry type, category, message and arbitrary number of arbitrary strings that will be written to trace file line after line.
    /// </description>
    /// </item>
    /// <item>
    /// <description>
    /// - IDTM user settings. For this we have custom methods that take a list of <see cref="UserSetting"/> objects and return a list of <see cref="UserSetting"/> respectively.
    /// Each UserSetting within a list contains a pair of name-value.
    /// </description>
    /// </item>
    /// <item>
    /// <description>
    /// - Audit trail notify message can be sent only via custom method <see cref="Notify"/>.
    /// </description>
    /// </item>
    /// <item>
    /// <description>
    /// - Device offline operations are provided through custom methods:
    ///     - <see cref="BeginBrowse"/> + <see cref="EndBrowse"/> + <see cref="CancelBrowse"/>
    ///     - <see cref="BeginRead"/> + <see cref="EndRead"/> + <see cref="CancelRead"/>
    ///     - <see cref="BeginWrite"/> + <see cref="EndWrite"/> + <see cref="CancelWrite"/>
    /// </description>
    /// </item>
    /// <item>
    /// <description>
    /// - Device Online operations that are controlled by a Integrating UI are provided through custom methods:
    ///     - <see cref="BeginSubscribe"/> + <see cref="EndSubscribe"/>
    ///     - <see cref="BeginUnsubscribe"/> + <see cref="EndUnsubscribe"/> + <see cref="BeginSubscribe"/> + <see cref="EndSubscribe"/>
    ///     - <see cref="BeginCreateSubscription"/> + <see cref="EndCreateSubscription"/>
    ///     - <see cref="BeginDeleteSubscription"/> + <see cref="EndDeleteSubscription"/> + <see cref="BeginUnsubscribe"/> + <see cref="EndUnsubscribe"/>
    /// </description>
    /// </item>
    /// </list>
    /// </remarks>
    /// <seealso cref="IUipServiceCallbackContract"/>    
    [ServiceKnownType(typeof(IntValue))]
    [ServiceKnownType(typeof(ByteValue))]
    [ServiceKnownType(typeof(UIntValue))]
    [ServiceKnownType(typeof(LongValue))]
    [ServiceKnownType(typeof(ULongValue))]
    [ServiceKnownType(typeof(StringValue))]
    [ServiceKnownType(typeof(EUInfoValue))]
    [ServiceKnownType(typeof(BooleanValue))]
    [ServiceKnownType(typeof(SByteValue))]
    [ServiceKnownType(typeof(DoubleValue))]
    [ServiceKnownType(typeof(FloatValue))]
    [ServiceKnownType(typeof(ShortValue))]
    [ServiceKnownType(typeof(ArrayValue<DataValue>))]
    [ServiceKnownType(typeof(RangeValue<bool>))]
    [ServiceKnownType(typeof(RangeValue<double>))]
    [ServiceKnownType(typeof(RangeValue<byte>))]
    [ServiceKnownType(typeof(RangeValue<EnumEntry>))]
    [ServiceKnownType(typeof(RangeValue<EUInfo>))]
    [ServiceKnownType(typeof(RangeValue<DateTime>))]
    [ServiceKnownType(typeof(RangeValue<byte[]>))]
    [ServiceKnownType(typeof(RangeValue<string>))]
    [ServiceKnownType(typeof(RangeValue<float>))]
    [ServiceKnownType(typeof(RangeValue<ulong>))]
    [ServiceKnownType(typeof(RangeValue<long>))]
    [ServiceKnownType(typeof(RangeValue<uint>))]
    [ServiceKnownType(typeof(RangeValue<int>))]
    [ServiceKnownType(typeof(RangeValue<TimeSpan>))]
    [ServiceKnownType(typeof(UShortValue))]
    [ServiceKnownType(typeof(NullValue))]
    [ServiceKnownType(typeof(EnumValue))]
    [ServiceKnownType(typeof(DateTimeValue))]
    [ServiceKnownType(typeof(TimeSpanValue))]
    [ServiceKnownType(typeof(BinaryValue))]
    [ServiceKnownType(typeof(SubscriptionId))]
    [ServiceKnownType(typeof(NodeSpecifier))]
    [ServiceKnownType(typeof(MonitoredItemId))]
    [ServiceKnownType(typeof(ChangeNotificationData))]
    [ServiceKnownType(typeof(InnerErrorInfo))]
    [ServiceKnownType(typeof(LocalizedText))]
    [ServiceKnownType(typeof(InvokeId))]
    [ServiceKnownType(typeof(Guid))]
    [ServiceKnownType(typeof(HostProperty))]
    [ServiceKnownType(typeof(InitImportResponse))]
    [ServiceKnownType(typeof(InitExportResponse))]
    [ServiceContract(CallbackContract = typeof(IUipServiceCallbackContract), SessionMode = SessionMode.Required)]
    public interface IUipServiceContract
    {
        #region Initialization operations

        /// <summary>
        /// Begins initialization of the UIP service session.
        /// </summary>
        /// <returns>An IAsyncResult that references the asynchronous initialization.</returns>
        /// <seealso cref="uFDI.Infrastructure.Frame.IUipFinalizer"/>
        [OperationContract(IsInitiating = true, AsyncPattern = true)]
        [FaultContract(typeof(UipServiceErrorCode))]
        IAsyncResult BeginInitialize(AsyncCallback asyncCallback, object asyncState);

        /// <summary>Frees internal resources.</summary>
        void EndInitialize(IAsyncResult asyncResult);

        /// <summary>
        /// Tears down connection to UIP service, stops callbacks to client.
        /// Stops the session, no more calls are permitted.
        /// </summary>
        /// <remarks>
        /// Blocking function, must wait until all asynchronous operations complete.
        /// </remarks>
        [OperationContract(IsTerminating = true, IsOneWay = true)]
        void Uninitialize();

        /// <summary>
        /// Notification on that system message boxes has opened.
        /// </summary>
        /// <param name="messageBoxWindowHandle">Handle of the message box.</param>
        /// <remarks>
        /// Notification must be sent every time when message box is opened from Integrating UI.
        /// Notification shouldn't be sent for the message boxes opened from Integrating UI due to Fdi.Infrastructure.Frame.IHostingServices.MessageBox() callback.
        /// </remarks>
        [OperationContract(IsTerminating = false, IsOneWay = true)]
        void MessageBoxOpened(IntPtr messageBoxWindowHandle);

        /// <summary>
        /// Notification on that system message boxes is closed.
        /// </summary>
        /// <param name="messageBoxWindowHandle">Handle of the message box.</param>
        [OperationContract(IsTerminating = false, IsOneWay = true)]
        void MessageBoxClosed(IntPtr messageBoxWindowHandle);

        /// <summary>
        /// Notification of what audit trail notify messages to be sent.
        /// </summary>
        /// <param name="auditTrailNotifications">List of received audit trail notification.</param>
        /// <param name="description">Related description for audit trail.</param>
        /// <param name="isOnlineNotification">Value of the field notes passed notification is of online audit trail or not.</param>
        [OperationContract]
        void Notify(uDTMList<AuditTrail.AuditTrailNotification> auditTrailNotifications, string description, bool isOnlineNotification);
        #endregion

        #region Dialog operation
        /// <summary>
        /// Opens non-modal dialog operation.
        /// </summary>
        /// <param name="functionId">Identifier of function to open dialog for.</param>
        /// <remarks>
        /// Blocking function, must wait until operation complete.
        /// </remarks>
        /// <returns>New invokeId that can be used to close the dialog.</returns>
        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(FdiAlreadyOpenedNonModalException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        IAsyncResult BeginOpenDtmUi(Guid functionId, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Adopts asynchrnous operation result previously passed to Begin function.
        /// Frees internal resources.
        /// </summary>
        /// <returns>New invokeId to identify the dialog.</returns>
        [FaultContract(typeof(FdiAlreadyOpenedNonModalException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        InvokeId EndOpenDtmUi(IAsyncResult asyncResult);

        /// <summary>
        /// Closes non-modal dialog operation.
        /// </summary>
        /// <param name="invokeId">InvokeId of dialog to close; to identify the dialog, must be the same invokeId as returned by OpenDtmUi operation.</param>
        /// <remarks>
        /// Blocking function, must wait until operation complete.
        /// </remarks>
        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(FdiCannotCloseUiException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        IAsyncResult BeginCloseDtmUi(InvokeId invokeId, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Adopts asynchrnous operation result previously passed to Begin function.
        /// Frees internal resources.
        /// </summary>
        [FaultContract(typeof(FdiCannotCloseUiException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        void EndCloseDtmUi(IAsyncResult asyncResult);

        /// <summary>
        /// Opens dialog of particular operation of specific device or component.
        /// </summary>
        /// <remarks>
        /// Blocking function, must wait until operation complete.
        /// </remarks>
        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(FdiAlreadyOpenedModalException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        IAsyncResult BeginOpenDtmUiModal(Guid functionId, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Adopts asynchrnous operation result previously passed to Begin function.
        /// Frees internal resources.
        /// </summary>
        [FaultContract(typeof(FdiAlreadyOpenedModalException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        void EndOpenDtmUiModal(IAsyncResult asyncResult);
        #endregion

        #region File operations

        /// <summary>
        /// Starts process of file import from device for Integrating UI.
        /// </summary>
        /// <param name="suggestedFileName">File name that should be initially suggested to the user/integrating UI.</param>
        /// <param name="filter">Filter that the file should match.</param>
        /// <param name="suggestedFilterIndex">Index of the filter that should be default.</param>
        /// <returns>Handle to temporary file of import data, operations InitImport/FinishImport define it's scope; infrastructure guarantees that input handle is unique within the session.</returns>
        /// <remarks>
        /// Blocking function, must wait until operation complete.
        /// </remarks>
        [OperationContract(IsTerminating = false, AsyncPattern = true)]
        [FaultContract(typeof(FdiTimeoutException))]
        [FaultContract(typeof(FdiRequestCancelledException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        IAsyncResult BeginInitImport(string suggestedFileName, string filter, int suggestedFilterIndex, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Adopts asynchrnous operation result previously passed to Begin function.
        /// Frees internal resources.
        /// </summary>
        [FaultContract(typeof(FdiTimeoutException))]
        [FaultContract(typeof(FdiRequestCancelledException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        InitImportResponse EndInitImport(IAsyncResult asyncResult);

        /// <summary>
        /// Reads data within import session.
        /// </summary>
        /// <param name="fileHandle">Temporary file handle previously obtained from InitImport operation.</param>
        /// <param name="maxLength">Max length of data to read.</param>
        /// <remarks>
        /// Blocking function, must wait until operation complete.
        /// </remarks>
        [OperationContract(IsTerminating = false, AsyncPattern = true)]
        [FaultContract(typeof(FdiInvalidArgumentsException))]
        [FaultContract(typeof(FdiRequestCancelledException))]
        [FaultContract(typeof(FdiIOException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        IAsyncResult BeginReadImport(uint fileHandle, Int32 maxLength, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Adopts asynchrnous operation result previously passed to Begin function.
        /// Frees internal resources.
        /// </summary>
        [FaultContract(typeof(FdiInvalidArgumentsException))]
        [FaultContract(typeof(FdiRequestCancelledException))]
        [FaultContract(typeof(FdiIOException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        byte[] EndReadImport(IAsyncResult asyncResult);

        /// <summary>
        /// Finishes import session successfully, releases session-specific resources, Handle is released.
        /// </summary>
        /// <param name="fileHandle">Temporary file handle previously obtained from InitImport operation and passed to ReadImport calls.</param>
        /// <remarks>
        /// Blocking function, must wait until operation complete.
        /// </remarks>
        [OperationContract(IsTerminating = false, AsyncPattern = true)]
        [FaultContract(typeof(FdiInvalidArgumentsException))]
        [FaultContract(typeof(FdiIOException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        IAsyncResult BeginFinishImport(uint fileHandle, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Adopts asynchrnous operation result previously passed to Begin function.
        /// Frees internal resources.
        /// </summary>
        [FaultContract(typeof(FdiInvalidArgumentsException))]
        [FaultContract(typeof(FdiIOException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        void EndFinishImport(IAsyncResult asyncResult);

        /// <summary>
        /// Starts process of file export to device for Integrating UI.
        /// </summary>
        /// <param name="suggestedFileName">File name that should be initially suggested to the user/integrating UI.</param>
        /// <param name="filter">Filter that the file should match.</param>
        /// <param name="suggestedFilterIndex">Index of the filter that should be default.</param>
        /// <returns>Handle to temporary file of export data, operations InitExport/FinishExport define it's scope; infrastructure guarantees that input handle is unique within the session.</returns>
        /// <remarks>
        /// Blocking function, must wait until operation complete.
        /// </remarks>
        [OperationContract(IsTerminating = false, AsyncPattern = true)]
        [FaultContract(typeof(FdiTimeoutException))]
        [FaultContract(typeof(FdiRequestCancelledException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        IAsyncResult BeginInitExport(string suggestedFileName, string filter, int suggestedFilterIndex, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Adopts asynchrnous operation result previously passed to Begin function.
        /// Frees internal resources.
        /// </summary>
        [FaultContract(typeof(FdiTimeoutException))]
        [FaultContract(typeof(FdiRequestCancelledException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        InitExportResponse EndInitExport(IAsyncResult asyncResult);

        /// <summary>
        /// Handles process of device data export to file.
        /// </summary>
        /// <param name="fileHandle">Temporary file handle previously obtained from InitExport operation.</param>
        /// <param name="data">Arbitrary specified data to write to export file.</param>
        /// <remarks>
        /// Blocking function, must wait until operation complete.
        /// </remarks>
        [OperationContract(IsTerminating = false, AsyncPattern = true)]
        [FaultContract(typeof(FdiInvalidArgumentsException))]
        [FaultContract(typeof(FdiRequestCancelledException))]
        [FaultContract(typeof(FdiOutOfMemoryException))]
        [FaultContract(typeof(FdiIOException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        IAsyncResult BeginWriteExport(uint fileHandle, byte[] data, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Adopts asynchrnous operation result previously passed to Begin function.
        /// Frees internal resources.
        /// </summary>
        [FaultContract(typeof(FdiInvalidArgumentsException))]
        [FaultContract(typeof(FdiRequestCancelledException))]
        [FaultContract(typeof(FdiOutOfMemoryException))]
        [FaultContract(typeof(FdiIOException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        void EndWriteExport(IAsyncResult asyncResult);

        /// <summary>
        /// Complets export session - either with saving intermediate file or discarding it.
        /// </summary>
        /// <param name="fileHandle">Temporary file handle previously obtained from Importexport operation and passed to Writeexport calls.</param>
        /// <param name="doSave">Value indicating whether to save export file or discard it.</param>
        /// <remarks>
        /// Blocking function, must wait until operation complete.
        /// </remarks>
        [OperationContract(IsTerminating = false, AsyncPattern = true)]
        [FaultContract(typeof(FdiInvalidArgumentsException))]
        [FaultContract(typeof(FdiIOException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        IAsyncResult BeginFinishExport(uint fileHandle, bool doSave, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Adopts asynchrnous operation result previously passed to Begin function.
        /// Frees internal resources.
        /// </summary>
        [FaultContract(typeof(FdiInvalidArgumentsException))]
        [FaultContract(typeof(FdiIOException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        void EndFinishExport(IAsyncResult asyncResult);

        /// <summary>
        /// Asks the host application to open given file with default application.
        /// </summary>
        /// <param name="suggestedFileName">File name that should be initially suggested to the user/integrating UI.</param>
        /// <returns>Handle to temporary file of import data, operations InitOpenFileWithDefaultApplication/FinishOpenDefaultApplication define it's scope; infrastructure guarantees that input handle is unique within the session.</returns>
        /// <remarks>
        /// Blocking function, must wait until operation complete.
        /// </remarks>
        [OperationContract(IsTerminating = false, AsyncPattern = true)]
        [FaultContract(typeof(FdiNotSupportedException))]
        [FaultContract(typeof(FdiRequestCancelledException))]
        [FaultContract(typeof(FdiAccessDeniedException))]
        [FaultContract(typeof(FdiTimeoutException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        IAsyncResult BeginInitOpenDefaultApplication(string suggestedFileName, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Adopts asynchrnous operation result previously passed to Begin function.
        /// Frees internal resources.
        /// </summary>
        [FaultContract(typeof(FdiNotSupportedException))]
        [FaultContract(typeof(FdiRequestCancelledException))]
        [FaultContract(typeof(FdiAccessDeniedException))]
        [FaultContract(typeof(FdiTimeoutException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        uint EndInitOpenDefaultApplication(IAsyncResult asyncResult);

        /// <summary>
        /// Handles process of device data opening with default application.
        /// </summary>
        /// <param name="fileHandle">Temporary file handle previously obtained from InitOpenDefaultApplication operation.</param>
        /// <param name="data">Arbitrary specified data to write to temp file.</param>
        /// <remarks>
        /// Blocking function, must wait until operation complete.
        /// </remarks>
        [OperationContract(IsTerminating = false, AsyncPattern = true)]
        [FaultContract(typeof(FdiInvalidArgumentsException))]
        [FaultContract(typeof(FdiRequestCancelledException))]
        [FaultContract(typeof(FdiOutOfMemoryException))]
        [FaultContract(typeof(FdiIOException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        IAsyncResult BeginWriteOpenDefaultApplication(uint fileHandle, byte[] data, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Adopts asynchrnous operation result previously passed to Begin function.
        /// Frees internal resources.
        /// </summary>
        [FaultContract(typeof(FdiInvalidArgumentsException))]
        [FaultContract(typeof(FdiRequestCancelledException))]
        [FaultContract(typeof(FdiOutOfMemoryException))]
        [FaultContract(typeof(FdiIOException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        void EndWriteOpenDefaultApplication(IAsyncResult asyncResult);

        /// <summary>
        /// Complets operation, Handle is released.
        /// </summary>
        /// <param name="fileHandle">Temporary file handle previously obtained from ImportexportOpenFileWithDefaultApplication operation and passed to Writeimportexport calls.</param>
        /// <param name="doOpen">Value indicating whether to open file or not.</param>
        /// <remarks>
        /// Blocking function, must wait until operation complete.
        /// </remarks>
        [OperationContract(IsTerminating = false, AsyncPattern = true)]
        [FaultContract(typeof(FdiInvalidArgumentsException))]
        [FaultContract(typeof(FdiIOException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        IAsyncResult BeginFinishOpenDefaultApplication(uint fileHandle, bool doOpen, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Adopts asynchrnous operation result previously passed to Begin function.
        /// Frees internal resources.
        /// </summary>
        [FaultContract(typeof(FdiInvalidArgumentsException))]
        [FaultContract(typeof(FdiIOException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        void EndFinishOpenDefaultApplication(IAsyncResult asyncResult);
        #endregion

        #region Host services
        /// <summary>
        /// Gets host application information.
        /// </summary>
        /// <remarks>
        /// Blocking function, must wait until operation complete.
        /// </remarks>
        [OperationContract(IsTerminating = false)]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        uDTMList<HostProperty> GetHostingProperties();

        /// <summary>
        /// Writes message to host application log.
        /// </summary>
        /// <param name="eventType">Type caption as specified by Fdi.Infrastructure.Frame.TraceEvents enumeration.</param>
        /// <param name="classification">
        /// String to categorize the trace event (e.g. LogicalGroup).
        /// If empty string, shouldn't be written to log file.
        /// </param>
        /// <param name="message">Additional information to be written to log.</param>
        /// <param name="data">Arbitrary data to be logged.</param>
        [OperationContract(IsTerminating = false)]
        void TraceData(TraceEventTypes eventType, string classification, string message, string[] data);

        /// <summary>
        /// Writes message to host application log.
        /// </summary>
        /// <param name="eventType">Type caption as specified by Fdi.Infrastructure.Frame.TraceEvents enumeration.</param>
        /// <param name="classification">
        /// String to categorize the trace event (e.g. LogicalGroup).
        /// If empty string, shouldn't be written to log file.
        /// </param>
        /// <param name="message">Additional information to be written to log.</param>
        [OperationContract(IsTerminating = false)]
        void TraceEvent(TraceEventTypes eventType, string classification, string message);

        /// <summary>
        /// Loads user settings from application-related storage.
        /// </summary>
        /// <remarks>
        /// Blocking function, must wait until operation complete.
        /// </remarks>
        [OperationContract]
        uDTMList<UserSetting> LoadUserSettings();

        /// <summary>
        /// Saves user settings to application-related storage.
        /// </summary>
        /// <param name="settings">List of user settings to save.</param>
        /// <remarks>
        /// Blocking function, must wait until operation complete.
        /// </remarks>
        [OperationContract]
        void SaveUserSettings(uDTMList<UserSetting> settings);
        #endregion

        #region Offline operations
        #region // Transactional
        /// <summary>
        /// Locks access to the device or host. Blocking operation, must wait until operation complete.
        /// </summary>
        /// <param name="node">Node to lock (currently must be managed node identifier).</param>
        /// <param name="context">Parameter is an integrating UI defined string indicating the context in which the lock is set. This can be used by the server to determine how to process any existing or conflicting lock requests.</param>
        /// <exception cref="FdiNotSupportedException">Not supported; need another independent means of notification.</exception>
        /// <exception cref="FdiAlreadyLockedException">Another application
        /// (not the current one) has already locked, so the current application cannot obtain lock until the other one releases it.</exception>
        /// <exception cref="FdiInvalidStateException">Session is already open.</exception>
        /// <exception cref="FdiInvalidNodeException">NodeSpecifier isn't valid managed node identifier.</exception>
        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(FdiNotSupportedException))]
        [FaultContract(typeof(FdiAlreadyLockedException))]
        [FaultContract(typeof(FdiInvalidStateException))]
        [FaultContract(typeof(FdiInvalidNodeException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        IAsyncResult BeginInitLock(NodeSpecifier node, string context, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Adopts asynchrnous operation result previously passed to Begin function.
        /// Frees internal resources.
        /// </summary>
        [FaultContract(typeof(FdiNotSupportedException))]
        [FaultContract(typeof(FdiAlreadyLockedException))]
        [FaultContract(typeof(FdiInvalidStateException))]
        [FaultContract(typeof(FdiTimeoutException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        void EndInitLock(IAsyncResult asyncResult);

        /// <summary>
        /// Releases access lock. If the specified node isn't currently locked, FDI stack raises FdiAccessDeniedException.
        /// </summary>
        /// <param name="node">Identifies the node to unlock; must be a valid managed node specifier.</param>
        /// <exception cref="FdiAccessDeniedException">Unlock() was called by an Integrating UI that does not have a current lock on the specified node.</exception>
        /// <exception cref="FdiNotSupportedException">Not supported; need another independent means of notification.</exception>
        /// <exception cref="FdiInvalidStateException">Lock is not opened.</exception>
        /// <exception cref="FdiInvalidNodeException">NodeSpecifier isn't valid managed node identifier.</exception>
        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(FdiNotSupportedException))]
        [FaultContract(typeof(FdiInvalidStateException))]
        [FaultContract(typeof(FdiInvalidNodeException))]
        [FaultContract(typeof(FdiTimeoutException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        IAsyncResult BeginExitLock(NodeSpecifier node, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Adopts asynchrnous operation result previously passed to Begin function.
        /// Frees internal resources.
        /// </summary>
        [FaultContract(typeof(FdiNotSupportedException))]
        [FaultContract(typeof(FdiInvalidStateException))]
        [FaultContract(typeof(FdiInvalidNodeException))]
        [FaultContract(typeof(FdiTimeoutException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        void EndExitLock(IAsyncResult asyncResult);
        #endregion
        
        #region // Generic
        /// <summary>
        /// Browses the given node starting at the given node. This operation begins and ends the asynchronous operation.
        /// </summary>
        /// <param name="nodeToBrowse">Node from which to begin browsing.</param>
        /// <param name="transcationId">Transaction identifier.</param>
        /// <param name="callback">The AsyncCallback delegate.</param>
        /// <param name="asyncState">An object, specified by the application, that contains state information associated with the asynchronous operation.</param>
        /// <returns>An IAsyncResult that references the asynchronous creation.</returns>
        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(FdiInvalidNodeException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        IAsyncResult BeginBrowse(ulong transcationId, NodeSpecifier nodeToBrowse, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Cancels asynchronous Browse operation that was started before.
        /// </summary>
        /// <param name="transcationId">Transaction identifier.</param>
        [OperationContract]
        [FaultContract(typeof(FdiTimeoutException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        void CancelBrowse(ulong transcationId);

        /// <summary>
        /// This method completes an asynchronous Browse operation.
        /// </summary>
        /// <param name="asyncResult">An IAsyncResult that references the asynchronous creation.</param>
        [FaultContract(typeof(FdiServiceResultException))]
        [FaultContract(typeof(FdiTimeoutException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        uDTMList<BrowseResult> EndBrowse(IAsyncResult asyncResult);

        /// <summary>
        /// Reads all the specified attributes including device values
        /// and their associated properties. This operation begins and ends the asynchronous operation.
        /// </summary>
        /// <param name="transactionId">Transaction identifier.</param>
        /// <param name="attributesToRead">The node attribute reads in bulk.</param>
        /// <param name="returnInnerErrorInfo">Indicates whether inner error info specific to individual operations must be returned.</param>
        /// <param name="maxAge">
        /// Maximum age in milliseconds of response data to be returned.
        /// If response data are older (time between response data time stamping and this call), fault is thrown.
        /// </param>
        /// <param name="callback">The AsyncCallback delegate.</param>
        /// <param name="asyncState">An object, specified by the application, that contains state information associated with the asynchronous operation.</param>
        /// <returns>An IAsyncResult reference to the asynchronous creation.</returns>
        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(FdiMaxAgeInvalidException))]
        [FaultContract(typeof(FdiNothingToDoException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        IAsyncResult BeginRead(ulong transactionId, uDTMList<ReadSpecifier> attributesToRead, bool returnInnerErrorInfo, uint maxAge, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Cancels asynchronous read operation that was started before.
        /// </summary>
        /// <param name="transactionId">Transaction identifier.</param>
        [OperationContract]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        void CancelRead(ulong transactionId);

        /// <summary>
        /// This method completes an asynchronous read operation.
        /// </summary>
        /// <param name="asyncResult">An IAsyncResult that references the asynchronous creation.</param>
        [FaultContract(typeof(FdiMaxAgeInvalidException))]
        [FaultContract(typeof(FdiTooManyOperationsException))]
        [FaultContract(typeof(FdiServiceResultException))]
        [FaultContract(typeof(FdiTimeoutException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        uDTMList<ReadResult> EndRead(IAsyncResult asyncResult);

        /// <summary>
        /// Writes all the specified variables of a specified node. This operation begins and ends the asynchronous operation.
        /// </summary>
        /// <param name="transactionId">Transaction identifier.</param>
        /// <param name="variablesToWrite">The node variable writes in bulk.</param>
        /// <param name="returnInnerErrorInfo">Indicates whether inner error info specific to individual operations must be returned.</param>
        /// <param name="callback">The AsyncCallback delegate.</param>
        /// <param name="asyncState">An object, specified by the application, that contains state information associated with the asynchronous operation.</param>
        /// <returns>An IAsyncResult reference to the asynchronous creation.</returns>
        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(FdiLockRequiredException))]
        [FaultContract(typeof(FdiNothingToDoException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        IAsyncResult BeginWrite(ulong transactionId, uDTMList<WriteSpecifier> variablesToWrite, bool returnInnerErrorInfo, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Cancels asynchronous write operation that was started before.
        /// </summary>
        /// <param name="transactionId">Transaction identifier.</param>
        [OperationContract]
        [FaultContract(typeof(FdiTimeoutException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        void CancelWrite(ulong transactionId);

        /// <summary>
        /// This method completes an asynchronous write operation.
        /// </summary>
        /// <param name="asyncResult">The IAsyncResult that asyncResult references the asynchronous creation..</param>
        [FaultContract(typeof(FdiLockRequiredException))]
        [FaultContract(typeof(FdiTooManyOperationsException))]
        [FaultContract(typeof(FdiServiceResultException))]
        [FaultContract(typeof(FdiTimeoutException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        uDTMList<WriteResult> EndWrite(IAsyncResult asyncResult);
        #endregion

        #region // Subscription
        /// <summary>
        /// Begins the asynchronous subscription c operation.
        /// </summary>
        /// <param name="requestedUpdateRate">The requested update rate in milliseconds.</param>
        /// <param name="callback">The AsyncCallback delegate.</param>
        /// <param name="asyncState">An object, specified by the application, that contains state information associated with the asynchronous operation.</param>
        /// <returns>An IAsyncResult that references the asynchronous subscription creation.</returns>
        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(FdiTooManyOperationsException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        IAsyncResult BeginCreateSubscription(uint requestedUpdateRate, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Ends the asynchronous subscription operation.
        /// </summary>
        /// <param name="asyncResult">An System.IAsyncResult that references the asynchronous subscription creation.</param>
        [FaultContract(typeof(FdiTooManySubscriptionsException))]
        [FaultContract(typeof(FdiServiceResultException))]
        [FaultContract(typeof(FdiTimeoutException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        SubscriptionId EndCreateSubscription(IAsyncResult asyncResult);

        /// <summary>
        /// Begins the asynchronous subscribe c operation.
        /// </summary>
        /// <param name="subscriptionId">Specifies subscription to create monitored items on.</param>
        /// <param name="monitoredItemsToAdd">Specified items for subscription.</param>
        /// <param name="returnInnerErrorInfo">Indicates whether inner error info specific to individual operations must be returned.</param>
        /// <param name="callback">The AsyncCallback delegate.</param>
        /// <param name="asyncState">An object, specified by the application, that contains state information associated with the asynchronous operation.</param>
        /// <returns>An IAsyncResult that references the asynchronous subscription creation.</returns>
        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(FdiInvalidSubscriptionIdException))]
        [FaultContract(typeof(FdiNothingToDoException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        IAsyncResult BeginSubscribe(SubscriptionId subscriptionId, uDTMList<MonitoredItemSpecifier> monitoredItemsToAdd, bool returnInnerErrorInfo, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Ends the asynchronous subscribe operation.
        /// </summary>
        /// <param name="asyncResult">An System.IAsyncResult that references the asynchronous subscription creation.</param>
        [FaultContract(typeof(FdiInvalidSubscriptionIdException))]
        [FaultContract(typeof(FdiTooManyOperationsException))]
        [FaultContract(typeof(FdiTimeoutException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        uDTMList<SubscribeResult> EndSubscribe(IAsyncResult asyncResult);

        /// <summary>
        /// Begins the asynchronous unsubscribe operation.
        /// </summary>
        /// <param name="subscriptionId">Subscription unsubscribe from subscription operation is performed for.</param>
        /// <param name="monitoredItemIds">Specified monitored items of subscription with subscriptionId to remove.</param>
        /// <param name="callback">The AsyncCallback delegate.</param>
        /// <param name="asyncState">An object, specified by the application, that contains state information associated with the asynchronous operation.</param>
        /// <returns>An IAsyncResult that references the asynchronous unsubscription.</returns>
        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(FdiInvalidSubscriptionIdException))]
        [FaultContract(typeof(FdiNothingToDoException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        IAsyncResult BeginUnsubscribe(SubscriptionId subscriptionId, uDTMList<MonitoredItemId> monitoredItemIds, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Ends the asynchronous unsubscribe operation.
        /// </summary>
        /// <param name="asyncResult">An System.IAsyncResult that references the asynchronous subscription deleting.</param>
        [FaultContract(typeof(FdiInvalidSubscriptionIdException))]
        [FaultContract(typeof(FdiServiceResultException))]
        [FaultContract(typeof(FdiTimeoutException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        uDTMList<UnsubscribeResult> EndUnsubscribe(IAsyncResult asyncResult);

        /// <summary>
        /// Begins the asynchronous deleting of subscription operation.
        /// </summary>
        /// <param name="subscriptionId">Subscription identifier to remove item from subscription.</param>
        /// <param name="callback">The AsyncCallback delegate.</param>
        /// <param name="asyncState">An object, specified by the application, that contains state information associated with the asynchronous operation.</param>
        /// <returns>An IAsyncResult that references the asynchronous subscription deleting.</returns>
        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(FdiInvalidSubscriptionIdException))]
        [FaultContract(typeof(FdiServiceResultException))]
        [FaultContract(typeof(FdiTimeoutException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        IAsyncResult BeginDeleteSubscription(SubscriptionId subscriptionId, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Ends the asynchronous deleting of subscription operation.
        /// </summary>
        /// <param name="asyncResult">An System.IAsyncResult that references the asynchronous subscription deleting.</param>
        [FaultContract(typeof(FdiInvalidSubscriptionIdException))]
        [FaultContract(typeof(FdiServiceResultException))]
        [FaultContract(typeof(FdiTimeoutException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        void EndDeleteSubscription(IAsyncResult asyncResult);
        #endregion

        #region # Diagnostic services
        #region ## Direct access
        /// <summary>
        /// Initiates a direct access session. Direct access is down-level
        /// communication support that allows access to a device using control signals
        /// (hart, dtm). This operation begins and ends the asynchronous operation.
        /// </summary>
        /// <param name="context">
        /// Fdi.Ui defined string that specifies the context for the operation, e.g. 'Calibration'
        /// </param>
        /// <param name="callback">The AsyncCallback delegate</param>
        /// <param name="asyncState">An object, specified by the application, that contains state information associated with the asynchronous operation.</param>
        /// <returns>An IAsyncResult reference to the asynchronous creation.</returns>
        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(FdiLockRequiredException))]
        [FaultContract(typeof(FdiNotSupportedException))]
        [FaultContract(typeof(FdiServiceResultException))]
        [FaultContract(typeof(FdiInvalidStateException))]
        [FaultContract(typeof(FdiTimeoutException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        IAsyncResult BeginInitDirectAccess(string context, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Ends the asynchronous opening of the direct access service.
        /// </summary>
        /// <param name="asyncResult">An System.IAsyncResult that references the asynchronous opening.</param>
        /// <exception cref="FdiLockRequiredException">Direct access requires the specified node to be locked first</exception>
        /// <exception cref="FdiNotSupportedException">Direct access is not supported on selected node.</exception>
        /// <exception cref="FdiInvalidStateException">Session is already open.</exception>
        [FaultContract(typeof(FdiLockRequiredException))]
        [FaultContract(typeof(FdiNotSupportedException))]
        [FaultContract(typeof(FdiServiceResultException))]
        [FaultContract(typeof(FdiInvalidStateException))]
        [FaultContract(typeof(FdiTimeoutException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        void EndInitDirectAccess(IAsyncResult asyncResult);

        /// <summary>
        /// Begins the asynchronous transfer operation. This operation is used to
        /// send data to a device and then to collect the response. This operation begins and ends the asynchronous operation.
        /// </summary>
        /// <param name="sendData">
        /// String that contains an appropriate sequence of control
        /// signals
        /// </param>
        /// <param name="callback">The AsyncCallback delegate</param>
        /// <param name="asyncState">An object, specified by the application, that contains state information associated with the asynchronous operation.</param>
        /// <returns>An IAsyncResult reference to the asynchronous creation.</returns>
        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(FdiInvalidStateException))]
        [FaultContract(typeof(FdiNotSupportedException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        IAsyncResult BeginTransfer(string sendData, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Ends the asynchronous transfer operation.
        /// </summary>
        /// <param name="asyncResult">An System.IAsyncResult that references the asynchronous transfer.</param>
        /// <returns>
        /// String that contains the response data formatted as unframed
        /// Hart data with 2 hexadecimal digits per character.
        /// </returns>
        [FaultContract(typeof(FdiInvalidStateException))]
        [FaultContract(typeof(FdiNotSupportedException))]
        [FaultContract(typeof(FdiServiceResultException))]
        [FaultContract(typeof(FdiTimeoutException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        string EndTransfer(IAsyncResult asyncResult);

        /// <summary>
        /// Initiates closing of direct access session. Closes the direct access service. 
        /// This operation begins and ends the asynchronous operation.
        /// </summary>
        /// <param name="invalidateCache">If true, all cached variables within enclosing access session are discarded.</param>
        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(FdiInvalidStateException))]
        [FaultContract(typeof(FdiNotSupportedException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        IAsyncResult BeginExitDirectAccess(bool invalidateCache, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Ends direct access operation.
        /// </summary>
        /// <param name="asyncResult">An System.IAsyncResult that references the asynchronous closing.</param>
        /// <exception cref="FdiInvalidStateException">Session is not opened.</exception>
        [FaultContract(typeof(FdiInvalidStateException))]
        [FaultContract(typeof(FdiNotSupportedException))]
        [FaultContract(typeof(FdiServiceResultException))]
        [FaultContract(typeof(FdiTimeoutException))]
        [FaultContract(typeof(FdiUnexpectedErrorException))]
        void EndExitDirectAccess(IAsyncResult asyncResult);
        #endregion
        #endregion
        #endregion
    }
}
