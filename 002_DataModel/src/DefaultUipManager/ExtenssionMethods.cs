/*
 * Translates failure codes in both directions between the engine's exception type and the
 * service-side error code enum, so a failure can cross the service boundary as an enum and be
 * rebuilt as an exception on the other side. ToUipServiceErrorCode reads the exception's
 * ErrorCode, and ToUiEngineException switches on the enum and builds a new exception. Each method
 * names eleven codes, and each of those maps to the member with the same name in the other type.
 * Any code not in that list falls back to UipDoomed in both directions.
 */
using System.ServiceModel.Channels;
using System.ServiceModel;
using Fdi.Ui.Common.Utilities;
using uFDI.Infrastructure;

namespace Fdi.Ui.DefaultUipManager
{
    /// <summary>Provides extension method for Uip Service.</summary>
    public static class ExtenssionMethods
    {
        /// <summary>Appropriately converts given <see cref="uFDI.Infrastructure.UiEngineException"/> to <see cref="UipServiceErrorCode"/>.</summary>
        /// <param name="uiEngineException">Given <see cref="uFDI.Infrastructure.UiEngineException"/> that needs to be converted to <see cref="UipServiceErrorCode"/>.</param>
        /// <returns>Converted <see cref="UipServiceErrorCode"/></returns>
        public static UipServiceErrorCode ToUipServiceErrorCode(this UiEngineException uiEngineException)
        {
            // The checks run one at a time, and each compares ErrorCode for equality with a
            // different member, so their order never changes the result. Calling this on a null
            // reference fails here with a NullReferenceException, because the extension body reads
            // ErrorCode directly.
            if (uiEngineException.ErrorCode == UiEngineErrorCode.UipHostProcessStartupTimeout)
            {
                return UipServiceErrorCode.UipHostProcessStartupTimeout;
            }
            if (uiEngineException.ErrorCode == UiEngineErrorCode.UipOpeningAborted)
            {
                return UipServiceErrorCode.UipOpeningAborted;
            }
            if (uiEngineException.ErrorCode == UiEngineErrorCode.UipInUnexpectedStateException)
            {
                return UipServiceErrorCode.UipInUnexpectedStateException;
            }
            if (uiEngineException.ErrorCode == UiEngineErrorCode.FailedToLoadUipAssembly)
            {
                return UipServiceErrorCode.FailedToLoadUipAssembly;
            }
            if (uiEngineException.ErrorCode == UiEngineErrorCode.UipObjectNotFoundInAssembly)
            {
                return UipServiceErrorCode.UipObjectNotFoundInAssembly;
            }
            if (uiEngineException.ErrorCode == UiEngineErrorCode.FailedToShowUip)
            {
                return UipServiceErrorCode.FailedToShowUip;
            }
            if (uiEngineException.ErrorCode == UiEngineErrorCode.UipDoomed)
            {
                return UipServiceErrorCode.UipDoomed;
            }
            if (uiEngineException.ErrorCode == UiEngineErrorCode.UipServiceCallbackOperationInvocationNotAllowed)
            {
                return UipServiceErrorCode.UipServiceCallbackOperationInvocationNotAllowed;
            }
            if (uiEngineException.ErrorCode == UiEngineErrorCode.FailedToCreateUipHostWindow)
            {
                return UipServiceErrorCode.FailedToCreateUipHostWindow;
            }
            if (uiEngineException.ErrorCode == UiEngineErrorCode.UipHtmlFilePathIsEmptyOrNotSpecified)
            {
                return UipServiceErrorCode.UipHtmlFilePathIsEmptyOrNotSpecified;
            }
            // UnknownUipServiceError maps to its own member, so only codes outside these eleven
            // reach the fallback below.
            if (uiEngineException.ErrorCode == UiEngineErrorCode.UnknownUipServiceError)
            {
                return UipServiceErrorCode.UnknownUipServiceError;
            }
            
            // Every unmatched engine code ends up here as UipDoomed. That is the same value
            // UipDoomed itself maps to, so the service side cannot tell the two apart.
            return UipServiceErrorCode.UipDoomed;

        }

        /// <summary>Appropriately converts given <see cref="UipServiceErrorCode"/>.Error to <see cref="uFDI.Infrastructure.UiEngineException"/></summary>
        /// <param name="uipServiceErrorCode">Given <see cref="UipServiceErrorCode"/>that needs to be converted to <see cref="uFDI.Infrastructure.UiEngineException"/>.</param>
        /// <returns>Converted <see cref="uFDI.Infrastructure.UiEngineException"/></returns>
        public static UiEngineException ToUiEngineException(this UipServiceErrorCode uipServiceErrorCode)
        {
            // A new exception is built on every call and the caller throws it.
            // FaultHandledUipServiceCallbackProxy, for example, converts the Detail of a
            // FaultException this way before throwing.
            switch (uipServiceErrorCode)
            {
                case UipServiceErrorCode.UipHostProcessStartupTimeout:
                    return new UiEngineException(UiEngineErrorCode.UipHostProcessStartupTimeout);
                case UipServiceErrorCode.UipOpeningAborted:
                    return new UiEngineException(UiEngineErrorCode.UipOpeningAborted);
                case UipServiceErrorCode.UipInUnexpectedStateException:
                    return new UiEngineException(UiEngineErrorCode.UipInUnexpectedStateException);
                case UipServiceErrorCode.FailedToLoadUipAssembly:
                    return new UiEngineException(UiEngineErrorCode.FailedToLoadUipAssembly);
                case UipServiceErrorCode.UipObjectNotFoundInAssembly:
                    return new UiEngineException(UiEngineErrorCode.UipObjectNotFoundInAssembly);
                case UipServiceErrorCode.FailedToShowUip:
                    return new UiEngineException(UiEngineErrorCode.FailedToShowUip);
                case UipServiceErrorCode.UipDoomed:
                    return new UiEngineException(UiEngineErrorCode.UipDoomed);
                case UipServiceErrorCode.UipServiceCallbackOperationInvocationNotAllowed:
                    return new UiEngineException(UiEngineErrorCode.UipServiceCallbackOperationInvocationNotAllowed);
                case UipServiceErrorCode.FailedToCreateUipHostWindow:
                    return new UiEngineException(UiEngineErrorCode.FailedToCreateUipHostWindow);
                case UipServiceErrorCode.UipHtmlFilePathIsEmptyOrNotSpecified:
                    return new UiEngineException(UiEngineErrorCode.UipHtmlFilePathIsEmptyOrNotSpecified);
                case UipServiceErrorCode.UnknownUipServiceError:
                    return new UiEngineException(UiEngineErrorCode.UnknownUipServiceError);    
                // This catches an enum value that matches no named case, such as an integer cast
                // to UipServiceErrorCode outside its defined members. Like the fallback in
                // ToUipServiceErrorCode, it becomes UipDoomed.
                default:
                    return new UiEngineException(UiEngineErrorCode.UipDoomed);    
            }
        }
    }
}
