/*
 * Numeric parameter with option items; ParseValue reports type mismatch and range violations, and
 * edited text can refresh change state.
 */
using System.Collections.Generic;

namespace Fdi.Ui.ViewModel
{
    public interface INumericParameterViewModel : IParameterViewModelBase
    {
        IEnumerable<VariantOptionItem> Options { get; }

        object ParseValue(string text, out bool isTypeMismatch, out bool isOutOfRange);

        void UpdateChangeStateAndStatusInfoAfterModification(string text);
    }
}
