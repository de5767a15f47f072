/*
 * Octet parameter whose text parses to a byte array, flagging type mismatches.
 */
namespace Fdi.Ui.ViewModel
{
    public interface IOctetParameterViewModel : IParameterViewModelBase
    {
        byte[] ParseValue(string text, out bool typeMismatch);

        void UpdateChangeStateAndStatusInfoAfterModification(string text);
    }
}
