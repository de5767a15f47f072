using System.Windows.Forms.Integration;

namespace Fdi.Ui.View.Charts.AxisChart
{
    /// <summary>
    /// The host of the Windows Forms chart viewer in the chart and graph views: the views hide it (and show a picture
    /// of the chart in its place) while an overlay is open above them.
    /// </summary>
    public class DWindowsFormsHostExtended : WindowsFormsHost
    {
    }
}
