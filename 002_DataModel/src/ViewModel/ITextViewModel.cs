/*
 * Marker for text content view models; declares no members of its own.
 */
namespace Fdi.Ui.ViewModel
{
    public interface ITextViewModel : IContentViewModelBase
    {
    }
}
