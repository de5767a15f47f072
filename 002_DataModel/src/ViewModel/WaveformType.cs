/*
 * Five waveform layouts; XY is zero and so the default.
 */
namespace Fdi.Ui.ViewModel
{
    public enum WaveformType
    {
        XY,
        YT,
        Horizontal,
        Vertical,
        XOnly
    }
}
