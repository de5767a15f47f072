using System;
using System.Runtime.Serialization;

namespace Fdi.Ui
{
    /// <summary>
    /// Represents exceptions that occurs in <see cref="Fdi.Ui.UiEngine"/>.
    /// </summary>
    [Serializable()]
    public class UiEngineException : Exception
    {
        /// <summary>
        /// Assigned in every constructor. It goes through serialization as its raw int under the
        /// key "ErrorCode".
        /// </summary>
        private readonly UiEngineErrorCode _errorCode;

        /// <summary>
        /// Initializes a new instance of the <see cref="UiEngineException"/> class.
        /// </summary>
        /// <param name="errorCode">The <see cref="UiEngineErrorCode"/> value indicating the cause of this exception.</param>
        public UiEngineException(UiEngineErrorCode errorCode)
            : this(errorCode, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UiEngineException"/> class.
        /// </summary>
        /// <param name="errorCode">The <see cref="UiEngineErrorCode"/> value indicating the cause of this exception.</param>
        /// <param name="inner">The exception caused this exception.</param>
        public UiEngineException(UiEngineErrorCode errorCode, Exception inner)
            : base(errorCode.ToString(), inner)
        {
            // The message is the text from UiEngineErrorCode.ToString, and codes without a case
            // there fall to its default branch. For example, UipCrashed (73) gives the message
            // "Unknown error code 73", while ErrorCode still returns 73.
            this._errorCode = errorCode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UiEngineException"/> class using SerializationInfo with specified serialized data and streaming context.
        /// </summary>
        /// <param name="info">The SerializationInfo.</param>
        /// <param name="context">The StreamingContext.</param>
        protected UiEngineException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            // GetInt32 returns an int, and the implicit conversion runs it through the range
            // check. A stream holding a value outside 0 to 80 therefore makes deserialization
            // throw ArgumentException. The key must match the one written in GetObjectData.
            this._errorCode = info.GetInt32("ErrorCode");
        }

        /// <summary>
        /// Sets the SerializationInfo with information about this exception, including its error code.
        /// </summary>
        /// <param name="info">The SerializationInfo.</param>
        /// <param name="context">The StreamingContext.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base data (message, inner exception, stack) is written first. The serialization
            // constructor reads it back through base(info, context) before it reads the code.
            base.GetObjectData(info, context);
            // GetHashCode returns the raw code, so this stores the plain int, for example 8 for
            // FailedToShowUip. The serialization constructor reads it back with GetInt32 under the
            // same key.
            info.AddValue("ErrorCode", this._errorCode.GetHashCode());
        }
        
        /// <summary>
        /// Gets the error code value indicating the cause of this exception.
        /// </summary>
        /// <value>The error code indicating the cause of this exception.</value>
        public UiEngineErrorCode ErrorCode
        {
            get
            {
                // Returns the value captured at construction or read back from the serialization
                // stream.
                return this._errorCode;
            }
        }
    }

    /// <summary>
    /// Represents error codes for <see cref="UiEngineException"/>.
    /// </summary>
    public struct UiEngineErrorCode
    {
        /// <summary>
        /// The uid renderer is in doomed state.
        /// </summary>
        public const int UidRendererDoomed = 1;

        /// <summary>
        /// Invalid plugin identifier in the device description.
        /// </summary>
        public const int InvalidPluginIdentifier = 2;

        /// <summary>
        /// Host failed to deliver UipStartupInfo.
        /// </summary>
        public const int GetUipStartupInfoFailed = 3;

        /// <summary>
        /// Failed to load Uip assembly.
        /// </summary>
        public const int FailedToLoadUipAssembly = 4;

        /// <summary>
        /// Uip object not found in assembly.
        /// </summary>
        public const int UipObjectNotFoundInAssembly = 5;

        /// <summary>
        /// Failed to create UIP object.
        /// </summary>
        public const int FailedToCreateUipObject = 6;

        /// <summary>
        /// Failed to initialize UIP object.
        /// </summary>
        public const int FailedToInitializeUipObject = 7;

        /// <summary>
        /// Failed to show UIP.
        /// </summary>
        public const int FailedToShowUip = 8;

        /// <summary>
        /// Unhandeld exception occured while trying to close UIP.
        /// </summary>
        public const int UnhandledExceptionWhileClosingModalUip = 9;

        /// <summary>
        /// Cannot open specified UIP because previous instance of a UIP is not finished closing.
        /// </summary>
        public const int CannotOpenUipBeforePreviousInstanceIsClosed = 10;

        /// <summary>
        /// Cannot open modal UIP because same UIP is already open.
        /// </summary>
        public const int CannotOpenModalUipIfSameUipIsAlreadyOpen = 11;

        /// <summary>
        /// Failed to subscribe for layout.
        /// </summary>
        public const int FailedToSubscribeForLayouts = 12;

        /// <summary>
        /// Host returned invalid subscribe layout result.
        /// </summary>
        public const int InvalidSubscribeResults = 13;

        /// <summary>
        /// Failed to unsubscribe for layout updates.
        /// </summary>
        public const int FailedUnsubscribeForLayouts = 14;

        /// <summary>
        /// Host returned invalid unsubscribe result.
        /// </summary>
        public const int InvalidUnubscribeResults = 15;

        /// <summary>
        /// Uip renderer attempted to use an invalid nodepath.
        /// </summary>
        public const int InvalidNodePath = 16;

        /// <summary>
        /// Failed to subscribe for parameter values.
        /// </summary>
        public const int FailedToSubscribeForParameters = 17;

        /// <summary>
        /// Failed to unsubscribe for parameter values.
        /// </summary>
        public const int FailedToUnsubscribeForParameters = 18;

        /// <summary>
        /// Failed to write values to server.
        /// </summary>
        public const int FailedToWriteValuesToServer = 19;

        /// <summary>
        /// Failed to cancel the write operation.
        /// </summary>
        public const int FailedToCancelWrite = 20;

        /// <summary>
        /// Host returend invalid write results.
        /// </summary>
        public const int InvalidWriteResults = 21;

        /// <summary>
        /// Host returned invalid subscription identifier for requested subscription channel.
        /// </summary>
        public const int InvalidSubscriptionIdReceived = 22;

        /// <summary>
        /// Failed to create subscription channel.
        /// </summary>
        public const int FailedToCreateSubscriptionChannel = 23;
 
        /// <summary>
        /// Invalid layout information recieved.
        /// </summary>
        public const int InvalidLayoutInformation = 24;

        /// <summary>
        /// Failed to execute action.
        /// </summary>
        public const int ActionExecutionFailed = 25;

        /// <summary>
        /// Action execution has been cancelled or cancellation is in progress.
        /// </summary>
        public const int ActionCancellationRequested = 26;

        /// <summary>
        /// Pending action window already closed.
        /// </summary>
        public const int PendingActionWindowAlreadyClosed = 27;

        /// <summary>
        /// Invalid pending action window state.
        /// </summary>
        public const int PendingActionWindowInInvalidState = 28;

        /// <summary>
        /// Invalid pending action request.
        /// </summary>
        public const int InvalidActionRequest = 29;

        /// <summary>
        /// Invocation of pre-edit action failed.
        /// </summary>
        public const int PreEditActionFailed = 30;

        /// <summary>
        /// Invocation of post-edit action failed.
        /// </summary>
        public const int PostEditActionFailed = 31;

        /// <summary>
        /// Failed to write parameter to edit context.
        /// </summary>
        public const int FailedToWriteParameterToEditContext = 32;

        /// <summary>
        /// The attempt to delete subscription channel has failed.
        /// </summary>
        public const int FailedToDeleteSubscriptionChannel = 33;

        /// <summary>
        /// Action execution failed due to inner action execution failure.
        /// </summary>
        public const int ActionExecutionFailedDueToInnerActionFailure = 34;

        /// <summary>
        /// Action execution engine is closing.
        /// </summary>
        public const int AbortingPendingAction = 35;
        
        /// <summary>
        /// Failed to close uip properly.
        /// </summary>
        public const int FailedToCloseUip = 36;

        /// <summary>
        /// Uip refused to close.
        /// </summary>
        public const int UipRefusesToClose = 37;

        /// <summary>
        /// Action execution engine refused to abort the action.
        /// </summary>
        public const int RefuseToAbortActionExecution = 38;

        /// <summary>
        /// Failed to create root menu view.
        /// </summary>
        public const int FailedToCreateRootMenuView = 39;
        
        /// <summary>
        /// Failed to start host service.
        /// </summary>
        public const int FailedToHostUipService = 40;

        /// <summary>
        /// Failed to launch UIP host process
        /// </summary>
        public const int FailedToLaunchUipHostProcess = 41;

        /// <summary>
        /// Indicates UIP host process failed to start in specified allowed time
        /// </summary>
        public const int UipHostProcessStartupTimeout = 42;

        /// <summary>
        /// UIP in host process is in unexpected state.
        /// </summary>
        public const int UipInUnexpectedStateException = 43;

        /// <summary>
        /// UIP is in doomed state.
        /// </summary>
        public const int UipDoomed = 44;

        /// <summary>
        /// UIP was closed and should be shutdown.
        /// </summary>
        public const int UipOpeningAborted = 45;

        /// <summary>
        /// UIP Service callback operation not allowed in the current state.
        /// </summary>
        public const int UipServiceCallbackOperationInvocationNotAllowed = 46;

        /// <summary>
        /// UIP host process is crashed.
        /// </summary>
        public const int UipHostProcessCrashed = 47;

        /// <summary>
        /// Failed to create host window.
        /// </summary>
        public const int FailedToCreateUipHostWindow = 48;

        /// <summary>
        /// The communication between uip host corss domain is in in unknown state.
        /// </summary>
        public const int UnknownUipServiceError = 49;

        /// <summary>
        /// UIP url is not specified.
        /// </summary>
        public const int UipHtmlFilePathIsEmptyOrNotSpecified = 50;

        // Error codes of the engine's windows, menus, layouts, subscriptions and UIP hosting.
        public const int AccessingUipInWrongState = 51;
        public const int ActionCompletedPrematurely = 52;
        public const int CannotCloseUi = 53;
        public const int CompletingModificationFailed = 54;
        public const int CouldNotConnectToUipHostProcess = 55;
        public const int CouldNotCreateUipHost = 56;
        public const int CouldNotRetrieveUipStartupInformation = 57;
        public const int CouldNotShowWindow = 58;
        public const int CouldNotStartUipHost = 59;
        public const int DtmTriedToCloseUipWhileUipWasBeingOpened = 60;
        public const int FailedCreateMenu = 61;
        public const int FailedToCreateView = 62;
        public const int FailedToGetLayout = 63;
        public const int IllegalPendingActionWindowClosingWhileExecutingNestedActionHandler = 64;
        public const int InvalidLayoutSubscriptionId = 65;
        public const int InvalidMenuLayout = 66;
        public const int InvalidSubscriptionId = 67;
        public const int LayoutSubscriptionFailed = 68;
        public const int ParamRegisterFailed = 69;
        public const int PendingActionAlreadyActive = 70;
        public const int PendingActionWindowCancelled = 71;
        public const int PendingActionWindowClosed = 72;
        public const int UipCrashed = 73;
        public const int UipDidNotCloseInTime = 74;
        public const int UipSignatureVerificationFailed = 75;
        public const int UipWouldNotCloseNow = 76;
        public const int UnableToActivateNonOperationalUip = 77;
        public const int UnexpectedError = 78;
        public const int UnexpectedErrorOccured = 79;
        public const int WrongItemInDeviceUidOfActionRequest = 80;

        /// <summary>
        /// Must stay one above the highest constant, because the constructor rejects any value at
        /// or above it. Adding code 81 without raising this to 82 makes every use of the new code
        /// throw ArgumentException.
        /// </summary>
        private const int NextErrorCode = 81;
        /// <summary>
        /// The only state of the struct. Constructed values lie in 0 to 80.
        /// default(UiEngineErrorCode) skips the constructor and also holds 0, which no constant
        /// names.
        /// </summary>
        private readonly int _errorCode;

        /// <summary>
        /// Initializes a new instance of the <see cref="UiEngineErrorCode"/> structure.
        /// </summary>
        /// <param name="errorCode">The underlying error code.</param>
        public UiEngineErrorCode(int errorCode)
        {
            // Accepts 0 to 80 inclusive, and 0 passes even though no constant names it. A value of
            // -1 or 81 throws ArgumentException with the value in its text, not
            // ArgumentOutOfRangeException.
            if (errorCode < 0 || errorCode >= UiEngineErrorCode.NextErrorCode)
            {
                throw new ArgumentException("Illegal UIEngine error code " + errorCode.ToString());
            }
            this._errorCode = errorCode;
        }

        /// <summary>
        /// Implicitly converts an int value into a <see cref="UiEngineErrorCode"/> instance.
        /// </summary>
        /// <param name="errorCode">The error code to convert.</param>
        /// <returns>The <see cref="UiEngineErrorCode"/> instance that may be compared to other instances or used in a switch statement.</returns>
        public static implicit operator UiEngineErrorCode(int errorCode)
        {
            // Every int used where a code is expected passes through here, for example in new
            // UiEngineException(UiEngineErrorCode.FailedToShowUip). An out-of-range int therefore
            // throws at the conversion, before any UiEngineException exists.
            return new UiEngineErrorCode(errorCode);
        }

        /// <summary>
        /// Returns a value indicating whether the specified instances are equal.
        /// </summary>
        /// <param name="x">An instance to compare.</param>
        /// <param name="y">An instance to compare.</param>
        /// <returns>True, if the two instances represent the same error code.</returns>
        public static bool operator ==(UiEngineErrorCode x, int y)
        {
            // Only the form code == int is defined, and the right operand is never converted or
            // range-checked. Comparing with 500 returns false rather than throwing. There is no
            // conversion to int, so two codes are compared with Equals, not ==.
            return x._errorCode == y;
        }

        /// <summary>
        /// Returns a value indicating whether the specified instances are not equal.
        /// </summary>
        /// <returns>True, if the instances do not represent the same error code; 
        /// otherwise false.
        /// </returns>
        public static bool operator !=(UiEngineErrorCode x, int y)
        {
            return x._errorCode != y;
        }

        /// <summary>
        /// Indicates whether the current object is equal to another
        /// object of the same type.
        /// </summary>
        /// <param name="other">The instance to compare with.</param>
        /// <returns>True if the current object is equal to the other;
        /// otherwise false.
        /// </returns>
        public bool Equals(UiEngineErrorCode other)
        {
            // Value equality on the raw int, consistent with GetHashCode returning that same int.
            return this._errorCode == other._errorCode;
        }
        
        /// <summary>
        /// Determines whether the specified object is equal to the current
        /// object.
        /// </summary>
        /// <param name="obj">The specified object.</param>
        /// <returns>True if the two objects are equal; otherwise false.</returns>
        public override bool Equals(object obj)
        {
            // A boxed UiEngineErrorCode unboxes into the nullable, while anything else yields
            // null, a boxed int included. So Equals((object)8) is false even where code == 8 is
            // true.
            UiEngineErrorCode? errorCode = obj as UiEngineErrorCode?;
            if (errorCode == null)
            {
                //The specified object is not of <see cref="UIEngineErrorCode"/> type. Return false.
                return false;
            }

            // The cast cannot fail here because the null case returned above.
            return Equals((UiEngineErrorCode)errorCode);
        }
        
        /// <summary>
        /// Returns the hash code of this object.
        /// </summary>
        /// <returns>The hash code of this object.</returns>
        public override int GetHashCode()
        {
            // The hash is the code itself, for example 21 for InvalidWriteResults. GetObjectData
            // serializes this value, so a different formula would write values that the
            // range-checked constructor may reject when reading back.
            return this._errorCode;
        }

        /// <summary>
        /// Returns the string representation of this object.
        /// </summary>
        /// <returns>The string representation of this object.</returns>
        public override string ToString()
        {
            // Case labels can use the public constants directly because they are const int and the
            // switch is on the raw field, not on the struct.
            switch (this._errorCode)
            {
                case UiEngineErrorCode.UidRendererDoomed:
                    return "Uid Renderer is in doomed state - all further calls to it will cause this exception";
                case UiEngineErrorCode.InvalidPluginIdentifier:
                    return "The device description contains an invalid plugin identifier.";
                case UiEngineErrorCode.GetUipStartupInfoFailed: 
                    return "Host failed to deliver UipStartupInfo";
                case UiEngineErrorCode.FailedToLoadUipAssembly:
                    return "Failed to load UipAssembly";
                case UiEngineErrorCode.UipObjectNotFoundInAssembly:
                    return "Uip object not found in assembly";
                case UiEngineErrorCode.FailedToCreateUipObject:
                    return "Failed to create UIP object";
                case UiEngineErrorCode.FailedToInitializeUipObject:
                    return "Failed to initialize UIP object";
                case UiEngineErrorCode.FailedToShowUip:
                    return "Failed to show UIP";
                case UiEngineErrorCode.UnhandledExceptionWhileClosingModalUip:
                    return "Unhandled exception while closing modal UIP";
                case UiEngineErrorCode.CannotOpenModalUipIfSameUipIsAlreadyOpen:
                    return "Cannot open modal UIP if same UIP is already opened";
                case UiEngineErrorCode.CannotOpenUipBeforePreviousInstanceIsClosed:
                    return "Cannot open UIP before previous instance is closed";
                case UiEngineErrorCode.FailedToCreateSubscriptionChannel:
                    return "Failed to create subscription channel";
                case UiEngineErrorCode.InvalidSubscriptionIdReceived:
                    return "Invalid subscription id received";
                case UiEngineErrorCode.FailedToSubscribeForLayouts:
                    return "Failed to subscribe for layout updates";
                case UiEngineErrorCode.InvalidSubscribeResults:
                    return "Invalid subscribe results received";
                case UiEngineErrorCode.FailedUnsubscribeForLayouts:
                    return "Failed to unsubscribe for layout updates";
                case UiEngineErrorCode.InvalidUnubscribeResults:
                    return "Invalid unsubscribe results received";
                case UiEngineErrorCode.InvalidNodePath:
                    return "Invalid nodepath identified";
                case UiEngineErrorCode.FailedToSubscribeForParameters:
                    return "Failed to subscribe for data updates";
                case UiEngineErrorCode.FailedToUnsubscribeForParameters:
                    return "Failed to unsubscribe for data updates";
                case UiEngineErrorCode.FailedToWriteValuesToServer:
                    return "Failed to write values to server";
                case UiEngineErrorCode.FailedToCancelWrite:
                    return "Failed to cancel the write operation";
                case UiEngineErrorCode.InvalidWriteResults:
                    return "Invalid write results received";
                case UiEngineErrorCode.InvalidLayoutInformation:
                    return "Invalid layout information received";
                case UiEngineErrorCode.ActionExecutionFailed:
                    return "Failed to execute action";
                case UiEngineErrorCode.ActionCancellationRequested:
                    return "The action has been cancelled or cancellation is in progress";
                case UiEngineErrorCode.PendingActionWindowAlreadyClosed:
                    return "The pending action window has already been closed.";
                case UiEngineErrorCode.PendingActionWindowInInvalidState:
                    return "The pending action window in in an invalid state.";
                case UiEngineErrorCode.InvalidActionRequest:
                    return "An invalid action request was made to the pending action window.";
                case UiEngineErrorCode.PreEditActionFailed:
                    return "The invocatoin of a pre-edit action failed.";
                case UiEngineErrorCode.PostEditActionFailed:
                    return "The invocatoin of a post-edit action failed.";
                case UiEngineErrorCode.FailedToWriteParameterToEditContext:
                    return "Failed to write parameter to edit context";
                case UiEngineErrorCode.FailedToDeleteSubscriptionChannel:
                    return "Failed to delete subscription channel.";
                case UiEngineErrorCode.ActionExecutionFailedDueToInnerActionFailure:
                    return "Action execution failed due to inner action exeuction failure.";
                case UiEngineErrorCode.AbortingPendingAction:
                    return "Action exection is aborting.";
                case UiEngineErrorCode.FailedToCloseUip:
                    return "Failed to close uip properly.";
                case UiEngineErrorCode.UipRefusesToClose:
                    return "Uip refuses to close";
                case UiEngineErrorCode.RefuseToAbortActionExecution:
                    return "Action execution engine refuse to abort action.";
                case UiEngineErrorCode.FailedToCreateRootMenuView:
                    return "Failed to create root menu view.";
                case UiEngineErrorCode.FailedToHostUipService:
                    return "Failed to host UIP Manager service.";
                case UiEngineErrorCode.FailedToLaunchUipHostProcess:
                    return "Failed to launch UIP host process";
                case UiEngineErrorCode.UipHostProcessStartupTimeout:
                    return "Failed to start up within the specified timeout";
                case UiEngineErrorCode.UipInUnexpectedStateException:
                    return "The UIP is in an unexpected state. The host process should be closed.";
                case UiEngineErrorCode.UipDoomed:
                    return "The UIP is doomed and the host UIP process should be closed";
                case UiEngineErrorCode.UipOpeningAborted:
                    return "The UIP was closed and the host UIP process should be closed, too.";
                case UiEngineErrorCode.UipServiceCallbackOperationInvocationNotAllowed:
                    return "The UIP service callback operation invocation not allowed in its current state.";
                case UiEngineErrorCode.UipHostProcessCrashed:
                    return "The UIP host process is crashed.";
                case UiEngineErrorCode.FailedToCreateUipHostWindow:
                    return "Failed to create UIP host window.";
                case UiEngineErrorCode.UipHtmlFilePathIsEmptyOrNotSpecified:
                    return "The UIP HTML file path is emtpy or not specified.";
                case UiEngineErrorCode.UnknownUipServiceError:
                    return "An unknown error occured during communication between host and UIP host process.";
                // Reached for 0 and for 51 to 80, which have no case here. For example,
                // CannotCloseUi gives "Unknown error code 53".
                default:
                    return ("Unknown error code " + this._errorCode.ToString());
            }
        }
    }
}
