/*
 * Button model with a menu reference, a dialog flag and a command that opens a window.
 */
using System.Windows.Input;
using Fdi.Ui.DataModel;

namespace Fdi.Ui.ViewModel
{
    public interface IWindowButtonViewModel : IContentViewModelBase
    {
        MenuReferenceT MenuReference { get; }

        bool IsDialog { get; }

        ICommand OpenWindowCommand { get; }
    }
}
