/*
 * String parameter with options and type info; ParseValue flags type mismatch, and edited text can
 * refresh change state.
 */
using System.Collections.Generic;
using Fdi.Ui.DataModel;

namespace Fdi.Ui.ViewModel
{
    public interface IStringParameterViewModel : IParameterViewModelBase
    {
        IEnumerable<StringOptionT> Options { get; }

        string ParseValue(string text, out bool isTypeMismatch);

        StringDataT StringTypeInfo { get; }

        void UpdateChangeStateAndStatusInfoAfterModification(string text);
    }
}
