/*
 * Seven distinct modification states, None through ModificationCompleted, valued 0 to 6; every
 * later member only aliases one of them, so comparisons cannot tell aliases apart.
 */
namespace Fdi.Ui.ViewModel
{
    public enum ModificationState
    {
        None,
        PreparingModification,
        ModificationPending,
        CompletingModification,
        ModificationFailed,
        Invalid,
        ModificationCompleted,
        /// <summary>
        /// These are aliases of None; ToString on that value may print any of these names.
        /// </summary>
        NotModified = None,
        Unknown = None,
        ModificationPrepared = ModificationPending,
        Modifying = ModificationPending,
        Idle = None,
        Unmodified = None,
        CanModifyNotLoaded = None,
        Entering = None,
        Valid = ModificationPending,
        ValueChanged = ModificationPending,
        WritingToBeApplied = ModificationPending,
        WaitingForServerResponse = ModificationPending,
        /// <summary>
        /// Failed and the members below it all equal ModificationFailed, value 4.
        /// </summary>
        Failed = ModificationFailed,
        InvalidValue = ModificationFailed,
        FailedServerSideError = ModificationFailed,
        PolledButNotModified = ModificationFailed,
        WaitingForServerAcknowledgmentAndErrored = ModificationFailed,
    }
}
