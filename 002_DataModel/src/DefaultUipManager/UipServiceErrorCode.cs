namespace Fdi.Ui.DefaultUipManager
{
    /// <summary>
    /// The error a UIP service reports as the detail of its faults.
    /// </summary>
    public enum UipServiceErrorCode
    {
        /// <summary>
        /// As the first member this has the value zero, so an unset code reads as unknown.
        /// </summary>
        UnknownUipServiceError,
        UipHostProcessStartupTimeout,
        UipOpeningAborted,
        UipInUnexpectedStateException,
        FailedToLoadUipAssembly,
        UipObjectNotFoundInAssembly,
        FailedToShowUip,
        UipDoomed,
        UipServiceCallbackOperationInvocationNotAllowed,
        FailedToCreateUipHostWindow,
        UipHtmlFilePathIsEmptyOrNotSpecified,
    }
}
