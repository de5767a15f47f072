// Stand-in for a device's UIP (user interface plug-in) assembly, which comes with a device package that is not rebuilt: see README.md.
using System.Windows.Controls;

namespace DeviceUip
{
    /// <summary>
    /// The UIP's control, empty. The engine verifies the strong-name signature of this assembly before it starts
    /// the UIP host program; the UIP host stand-in (stubs/UipHost) does not load it.
    /// </summary>
    public class DeviceUipControl : UserControl
    {
    }
}
