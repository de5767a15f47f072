/*
 * Property-change source exposing an item's current change state.
 */
using System.ComponentModel;

namespace Fdi.Ui.ViewModel
{
    public interface IItemWithChangeState : INotifyPropertyChanged
    {
        ChangeState ChangeState { get; }
    }
}
