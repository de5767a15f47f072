using System.Collections.ObjectModel;

namespace Fdi.Ui.ViewModel
{
    public interface IChartSourceViewModel : IViewModelBase
    {
        bool Emphasis { get; }

        ReadOnlyObservableCollection<IChartParameterViewModel> Parameters { get; }
    }
}
