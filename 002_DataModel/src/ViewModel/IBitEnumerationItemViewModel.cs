/*
 * One bit item: its bit value and a settable, nullable checked state.
 */
namespace Fdi.Ui.ViewModel
{
    public interface IBitEnumerationItemViewModel : IViewModelBase
    {
        bool? CheckedState { get; set; }

        ulong Value { get; }
    }
}
