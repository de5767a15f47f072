/*
 * Common base for content view models; declares nothing beyond the view model base.
 */
namespace Fdi.Ui.ViewModel
{
    public interface IContentViewModelBase : IViewModelBase
    {
    }
}
