/*
 * Marker for variant content view models; declares no members of its own.
 */
namespace Fdi.Ui.ViewModel
{
    public interface IVariantViewModel : IContentViewModelBase
    {
    }
}
