/*
 * Date, time or timestamp parameter whose ParseValue reports type mismatch and out-of-range
 * through out flags.
 */
namespace Fdi.Ui.ViewModel
{
    public interface IDateTimeOrTimestampParameterViewModelBase : IParameterViewModelBase
    {
        object ParseValue(string text, out bool isTypeMismatch, out bool isOutOfRange);

        void UpdateChangeStateAndStatusInfoAfterModification(string text);
    }
}
