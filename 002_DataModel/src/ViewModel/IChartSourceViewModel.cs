/*
 * One chart source: name, visibility, emphasis, optional line colour and line type, the vertical
 * axis it uses, and a read-only observable collection of its parameters.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;
using Fdi.Ui.DataModel;

namespace Fdi.Ui.ViewModel
{
    public interface IChartSourceViewModel : IViewModelBase
    {
        string Name { get; }

        bool IsVisible { get; }

        bool Emphasis { get; }

        Color? LineColor { get; }

        LineTypeT? LineType { get; }

        IAxisViewModel VerticalAxis { get; }

        ReadOnlyObservableCollection<IChartParameterViewModel> Parameters { get; }
    }
}
