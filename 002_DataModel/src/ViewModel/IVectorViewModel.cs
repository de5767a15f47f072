/*
 * Vector content holding a read-only collection of child view models.
 */
using System.Collections.ObjectModel;

namespace Fdi.Ui.ViewModel
{
    public interface IVectorViewModel : IContentViewModelBase
    {
        ReadOnlyCollection<IViewModelBase> Items { get; }
    }
}
