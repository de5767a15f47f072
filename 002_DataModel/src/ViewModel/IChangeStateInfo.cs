/*
 * Property-change source exposing tooltip text that describes an item's change state.
 */
using System.ComponentModel;

namespace Fdi.Ui.ViewModel
{
    public interface IChangeStateInfo : INotifyPropertyChanged
    {
        string ChangeStateToolTipText { get; }
    }
}
