/*
 * Root menu, both layout and menu item: creates child view models and views for layout items,
 * exposes its menu layout, removes children.
 */
using System.Windows;
using Fdi.Ui.DataModel;

namespace Fdi.Ui.ViewModel
{
    public interface IRootMenuViewModel : ILayoutViewModelBase, IMenuItemViewModel
    {
        void CreateChildViewModelAndView(object newLayoutItem, out IMenuItemViewModel viewModel, out UIElement view);

        MenuT CurrentLayout { get; }

        void RemoveChildViewModel(IMenuItemViewModel viewModel);
    }
}
