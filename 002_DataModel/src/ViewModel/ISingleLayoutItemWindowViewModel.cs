/*
 * Window model holding one layout item and its node path, creating that item's view.
 */
using System.Windows;

namespace Fdi.Ui.ViewModel
{
    public interface ISingleLayoutItemWindowViewModel : IViewModelBase
    {
        object LayoutItem { get; }

        string NodePath { get; }

        FrameworkElement CreateLayoutItemView();
    }
}
