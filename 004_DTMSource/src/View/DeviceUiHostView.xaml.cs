using System.Windows.Controls;

namespace CALVELIX.Ui.View
{
    /// <summary>The DTM UI's view; its DataContext is a <see cref="ViewModel.DeviceUiHostViewModel"/>.</summary>
    public partial class DeviceUiHostView : UserControl
    {
        public DeviceUiHostView()
        {
            // Builds the controls declared in the matching XAML.
            InitializeComponent();
        }
    }
}
