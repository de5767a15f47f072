/*
 * Table that is both layout and menu item: menu activation with a bool continuation, a flag for
 * activating during the initial layout update, deactivation, child creation and removal, and its
 * current layout.
 */
using System;
using System.Windows;
using Fdi.Ui.DataModel;

namespace Fdi.Ui.ViewModel
{
    public interface ITableViewModel : ILayoutViewModelBase, IMenuItemViewModel
    {
        void ActivateMenu(Action<bool> continuation);

        bool ActivateMenuOnInitialLayoutUpdateProcess { get; }

        void CreateChildViewModelAndView(object newItem, out IViewModelBase viewModel, out UIElement view);

        MenuT CurrentLayout { get; }

        void DeactivateMenu();

        void RemoveChildViewModel(IViewModelBase viewModel);
    }
}
