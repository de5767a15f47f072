/*
 * Four chart value series, X to KeypointY, indexed 0–3; None is 4, outside that range.
 */
namespace Fdi.Ui.ViewModel.Chart
{
    internal enum ValuesIndex
    {
        FirstIndex = 0,
        X = FirstIndex,
        Y,
        KeypointX,
        KeypointY,
        LastIndex = KeypointY,
        None,
    }
}
