/*
 * Four initialization states; Initializing is zero, so it is the default.
 */
namespace Fdi.Ui.ViewModel.Layout
{
    internal enum InitializationState
    {
        Initializing,
        InitializationSucceeded,
        InitializationFailed,
        Uninitialized,
    }
}
