/*
 * Status bar control for a device window that binds its XAML to itself and reports whether its
 * progress bar should show.
 */
namespace Fdi.Ui.DefaultDeviceWindowFactory
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for DeviceWindowStatusBar.xaml
    /// </summary>
    internal partial class DeviceWindowStatusBar
    {
        public DeviceWindowStatusBar()
        {
            this.DataContext = this;
            InitializeComponent();
        }

        public Visibility ProgressBarVisibility
        {
            get
            {
                // A bar at 0 that is not indeterminate is hidden but keeps its layout space;
                // anything else is shown.
                if (ProgressBar.Value == 0.0d && ProgressBar.IsIndeterminate == false)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }
    }
}
