/*
 * Plugin content exposing a LaunchUipCommand and its WPF visibility.
 */
using System.Windows;
using System.Windows.Input;

namespace Fdi.Ui.ViewModel
{
    public interface IPluginViewModel : IContentViewModelBase
    {
        ICommand LaunchUipCommand { get; }

        Visibility Visibility { get; }
    }
}
