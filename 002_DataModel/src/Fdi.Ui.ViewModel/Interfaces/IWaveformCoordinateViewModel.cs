namespace Fdi.Ui.ViewModel
{
    public interface IWaveformCoordinateViewModel : IViewModelBase, IWaveformEditSupport
    {
    }
}
