/*
 * Image content: animated image source, a command executing its link, horizontal alignment, link
 * type, whether it is inline, and its parent layout view model.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Fdi.Ui.ViewModel
{
    public interface IImageViewModel : IContentViewModelBase
    {
        ImageSource AnimatedImageSource { get; }

        ICommand ExecuteLinkCommand { get; }

        HorizontalAlignment ImageAlignment { get; }

        ImageLinkType ImageLinkType { get; }

        bool IsInline { get; }

        ILayoutViewModelBase ParentViewModel { get; }
    }
}
