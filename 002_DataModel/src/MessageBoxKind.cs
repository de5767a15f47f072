/*
 * Kinds of message box the UI raises, mostly failures around locking, parameter editing, menus and
 * windows.
 */
namespace Fdi.Ui
{
    public enum MessageBoxKind
    {
        FailedToAcquireLock,
        UipCouldNotCloseProperly,
        FailedToModifyParameter,
        PreEditActionOfParameterFailed,
        PostEditActionOfParameterFailed,
        FailedToModifyWaveform,
        FailedToWriteZoomingValues,
        FailedToInitializeMenu,
        FailedToCreateEddWindow,
        FileOverwirtePrompt
    }
}
