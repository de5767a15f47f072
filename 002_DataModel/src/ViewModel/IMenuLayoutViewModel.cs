/*
 * Menu-based layout: creates child view models and views for layout items at a node path, creates
 * tab views, exposes current layout and rendered style.
 */
using System.Windows;
using Fdi.Ui.DataModel;
using Fdi.Ui.View;

namespace Fdi.Ui.ViewModel
{
    public interface IMenuLayoutViewModel : ILayoutViewModelBase
    {
        void CreateChildViewModelAndView(object newLayoutItem, string nodePath, MenuStyleT? resolvedMenuStyle, out ViewModelBase viewModel, out UIElement view);

        ITabView CreateTabView(UidLayoutSettings layoutSettings);

        MenuT CurrentLayout { get; }

        MenuStyleT RenderedMenuStyle { get; }
    }
}
