/*
 * Editable waveform element exposing its current value as a double.
 */
namespace Fdi.Ui.ViewModel
{
    public interface IWaveformElementViewModel : IViewModelBase, IWaveformEditSupport
    {
        double CurrentValue { get; }
    }
}
