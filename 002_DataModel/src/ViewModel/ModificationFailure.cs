/*
 * Kinds of modification failure; None is zero, so default-initialized values read None.
 */
namespace Fdi.Ui.ViewModel
{
    public enum ModificationFailure
    {
        None,
        PreEditActionFailed,
        FailedToAcquireLock,
        FailedToWrite,
        PostEditActionFailed,
        InvalidModification,
        InvalidUserInput
    }
}
