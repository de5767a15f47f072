/*
 * Marker for action content view models; declares no members of its own.
 */
namespace Fdi.Ui.ViewModel
{
    public interface IActionViewModel : IContentViewModelBase
    {
    }
}
