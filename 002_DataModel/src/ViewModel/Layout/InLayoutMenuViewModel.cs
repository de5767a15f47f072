using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;

namespace Fdi.Ui.ViewModel.Layout
{
    /// <summary>
    /// A menu of style MENU shown inside a layout: a button opening the list of its items, whose sub-menus
    /// are shown as nested in-layout menus or open in a window.
    /// </summary>
    /// <threadsafety>
    /// All methods except for <see cref="ViewModelBase.Dispose()"/> must be called on the <see cref="ViewModelBase.OwnerThread"/>.
    /// </threadsafety>
    internal sealed class InLayoutMenuViewModel : MenuLayoutViewModelBase, IInLayoutMenuViewModel
    {
        /// <summary>
        /// Owns the item view models it creates: they are disposed on removal, on disposal, and
        /// when this menu stops listing its items.
        /// </summary>
        private readonly List<IMenuItemViewModel> _childMenuViewModels = new List<IMenuItemViewModel>();
        private readonly bool _isSubMenu;
        private MenuItemKind _menuItemKind;

        /// <summary>
        /// Creates the view model of a menu reference rendered as an in-layout menu.
        /// </summary>
        /// <param name="rendererState">The UID renderer state.</param>
        /// <param name="deviceContext">The device context of the layout.</param>
        /// <param name="parentViewModel">The layout containing the menu reference, or the in-layout menu this menu is an item of.</param>
        /// <param name="layoutContext">The layout context of the containing layout.</param>
        /// <param name="menuReference">The reference of the menu.</param>
        internal InLayoutMenuViewModel(IUidRendererState rendererState, DeviceContext deviceContext, MenuLayoutViewModelBase parentViewModel, UidLayoutContext layoutContext, MenuReferenceT menuReference)
            : base(rendererState, deviceContext, parentViewModel, layoutContext, menuReference, true)
        {
            // The layout containing the top in-layout menu has already resolved its style to MENU:
            // only the sub-menus resolve their own style.
            _isSubMenu = parentViewModel is InLayoutMenuViewModel;
            MenuStyleT? menuStyle = menuReference.StyleSpecified ? new MenuStyleT?(menuReference.Style) : null;
            // A menu reference does not carry the item list, so true is assumed for the parameter
            // check until Update sees the menu. The top menu is always a group.
            _menuItemKind = _isSubMenu ? ResolveMenuItemKind(menuStyle, true) : MenuItemKind.Group;
        }

        protected override void Dispose(bool disposing)
        {
            // Children are disposed before the base releases the action controller and the device
            // context.
            foreach (IMenuItemViewModel childViewModel in _childMenuViewModels)
            {
                DisposeObject(childViewModel);
            }

            _childMenuViewModels.Clear();
            base.Dispose(disposing);
        }

        internal override void Update(object updatedLayout)
        {
            base.Update(updatedLayout);

            // Updates may also carry a MenuReferenceT, which the base applies. Only a MenuT has
            // its own style and items.
            MenuT updatedMenu = updatedLayout as MenuT;
            if (_isSubMenu && updatedMenu != null)
            {
                UpdateMenuItemKind(updatedMenu);
            }
        }

        private void UpdateMenuItemKind(MenuT menu)
        {
            MenuStyleT? menuStyle = menu.StyleSpecified ? new MenuStyleT?(menu.Style) : null;
            // A null item list counts as holding no parameters.
            bool containsParameters = menu.ItemList != null && menu.ItemList.Any(item => item is ParameterT);
            MenuItemKind = ResolveMenuItemKind(menuStyle, containsParameters);

            // Only a menu listing its items has children.
            if (MenuItemKind != MenuItemKind.Group)
            {
                foreach (IMenuItemViewModel child in _childMenuViewModels)
                {
                    DisposeObject(child);
                }

                _childMenuViewModels.Clear();
            }
        }

        private MenuItemKind ResolveMenuItemKind(MenuStyleT? menuStyle, bool containsParameters)
        {
            // The parent style is always MENU, since this menu sits inside an in-layout menu.
            switch (GetChildMenuRenderingOption(MenuStyleT.Menu, menuStyle))
            {
                case RenderingOption.Allowed:
                    return GetMenuItemKind(menuStyle.Value);

                case RenderingOption.Default:
                    // The default style depends on whether the menu holds parameters.
                    return GetMenuItemKind(GetDefaultChildMenuStyle(MenuStyleT.Menu, containsParameters));

                case RenderingOption.LinkToDisplayOnModalWindow:
                    return MenuItemKind.Dialog;

                case RenderingOption.LinkToDisplayOnModelessWindow:
                case RenderingOption.DefaultWhenParentInWindowElseLinkToDisplayOnModelessWindow:
                    // A window opened from a modal layout must itself be modal, so it becomes a
                    // dialog.
                    return LayoutContext.IsModal ? MenuItemKind.Dialog : MenuItemKind.Window;

                default:
                    // Any other option hides the menu. ItemSelected then does nothing.
                    return MenuItemKind.None;
            }
        }

        private MenuItemKind GetMenuItemKind(MenuStyleT menuStyle)
        {
            switch (menuStyle)
            {
                case MenuStyleT.Menu:
                    return MenuItemKind.Group;

                case MenuStyleT.Window:
                    return LayoutContext.IsModal ? MenuItemKind.Dialog : MenuItemKind.Window;

                default:
                    // Every style other than MENU and WINDOW opens as a modal dialog.
                    return MenuItemKind.Dialog;
            }
        }

        /// <summary>
        /// Gets how this menu is shown: <see cref="ViewModel.MenuItemKind.Group"/> when it lists its items,
        /// <see cref="ViewModel.MenuItemKind.Window"/> or <see cref="ViewModel.MenuItemKind.Dialog"/> when selecting it opens a window.
        /// </summary>
        public MenuItemKind MenuItemKind
        {
            get { return _menuItemKind; }
            private set
            {
                // Raises the change only when the kind actually changes.
                if (_menuItemKind == value)
                {
                    return;
                }

                _menuItemKind = value;
                OnPropertyChanged("MenuItemKind");
            }
        }

        /// <summary>
        /// Creates the item view model and its menu item view for a layout item of this menu.
        /// </summary>
        public void CreateChildViewModelAndView(object newLayoutItem, out IMenuItemViewModel viewModel, out UIElement view)
        {
            // A nested menu gets this menu as its parent, so it resolves its own kind.
            viewModel = CreateMenuItemViewModelForLayoutItem(newLayoutItem,
                menuReference => new InLayoutMenuViewModel(RendererState, DeviceContext, this, LayoutContext, menuReference));
            // Items that cannot be shown in a menu yield no view model and no view.
            if (viewModel == null)
            {
                view = null;
                return;
            }

            // Tracked before the view is created, so the view model is still disposed if view
            // creation throws.
            _childMenuViewModels.Add(viewModel);
            view = RendererState.ViewFactory.CreateInLayoutMenuItemView(viewModel);
        }

        /// <summary>
        /// Releases the item view model created for a layout item no longer in this menu.
        /// </summary>
        public void RemoveChildViewModel(IMenuItemViewModel viewModel)
        {
            // Only view models this menu created are disposed. A second removal of the same one
            // does nothing, so nothing is disposed twice.
            if (_childMenuViewModels.Remove(viewModel))
            {
                DisposeObject(viewModel);
            }
        }

        void IMenuItemViewModel.InitializeUsage(Action<bool> continuation)
        {
            InitializeUsage(continuation);
        }

        void IMenuItemViewModel.UninitializeUsage(Action continuation)
        {
            UninitializeUsage(continuation);
        }

        /// <summary>
        /// Opens the menu in a window or dialog when it is shown as a link; a menu listing its items
        /// is opened by its view.
        /// </summary>
        public void ItemSelected()
        {
            // A group and a hidden menu do nothing here. The last argument selects the modal
            // window.
            switch (_menuItemKind)
            {
                case MenuItemKind.Window:
                    RendererState.OpenDetailsWindow(DeviceContext, this, MenuReference, false);
                    return;

                case MenuItemKind.Dialog:
                    RendererState.OpenDetailsWindow(DeviceContext, this, MenuReference, true);
                    return;
            }
        }
    }
}
