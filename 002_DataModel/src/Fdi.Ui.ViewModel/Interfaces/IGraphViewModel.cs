using System;
using System.Collections.ObjectModel;

namespace Fdi.Ui.ViewModel
{
    public interface IGraphViewModel : IContentViewModelBase
    {
        IAxisViewModel HorizontalAxis { get; }

        ReadOnlyObservableCollection<IWaveformViewModel> VisibleWaveforms { get; }

        event EventHandler GraphUpdated;
    }
}
