/*
 * Editable waveform key point exposing its X and Y coordinates.
 */
namespace Fdi.Ui.ViewModel
{
    public interface IWaveformCoordinateViewModel : IViewModelBase, IWaveformEditSupport
    {
        double X { get; }

        double Y { get; }
    }
}
