/*
 * Parameterless delegate that the status bar view model queues through Dispatcher.BeginInvoke.
 */
namespace CALVELIX.Ui
{
	internal delegate void InvokeDelegate();
}
