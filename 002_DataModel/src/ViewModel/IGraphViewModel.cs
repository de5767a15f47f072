/*
 * Graph content: one horizontal axis, a read-only observable collection of visible waveforms, an
 * update event and the device UI instance manager.
 */
using System.Collections.ObjectModel;
using System;
using Fdi.Ui.Presentation;

namespace Fdi.Ui.ViewModel
{
    public interface IGraphViewModel : IContentViewModelBase
    {
        IAxisViewModel HorizontalAxis { get; }

        ReadOnlyObservableCollection<IWaveformViewModel> VisibleWaveforms { get; }

        event EventHandler GraphUpdated;

        DeviceInstanceUiManager DeviceUiInstanceManager { get; }
    }
}
