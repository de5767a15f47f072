/*
 * Grid content: a read-only collection of vector view models laid out in one orientation.
 */
using System.Collections.ObjectModel;
using Fdi.Ui.DataModel;

namespace Fdi.Ui.ViewModel
{
    public interface IGridViewModel : IContentViewModelBase
    {
        ReadOnlyCollection<IVectorViewModel> Vectors { get; }

        OrientationT Orientation { get; }
    }
}
