/*
 * Exposes the current action request of a pending action.
 */
using Fdi.Ui.ViewModel.PendingAction;

namespace Fdi.Ui.ViewModel
{
    public interface IPendingActionViewModel : IViewModelBase
    {
        ActionRequestViewModel CurrentActionRequest { get; }
    }
}
