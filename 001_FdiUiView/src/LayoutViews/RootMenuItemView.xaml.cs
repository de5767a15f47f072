/*
 * Shows one menu item view model as a tree node whose header template depends on the item's
 * MenuItemKind. When the view model is also an IRootMenuViewModel, the node subscribes to its
 * LayoutUpdated and PropertyChanged events and binds its Visibility to it. A change of
 * MenuItemKind picks the header template again. Each layout update either rebuilds the child items
 * through RootMenuUpdateHandler or clears them. The list of rendered items carries state between
 * updates: it is handed to the handler and replaced by what the handler returns.
 */
#region Using Directives

using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Fdi.Ui.ViewModel;

#endregion

namespace Fdi.Ui.View.LayoutViews
{
    /// <summary>
    /// Interaction logic for RootMenuItemView.xaml
    /// </summary>
    public partial class RootMenuItemView
    {
        #region Fields

        /// <summary>
        /// Backing store for OpenInNewWindowIconImageSource; the default value is null, so no image
        /// is set until a value is assigned.
        /// </summary>
        public static readonly DependencyProperty OpenInNewWindowIconImageSourceProperty =
            DependencyProperty.Register(
                "OpenInNewWindowIconImageSource", typeof (ImageSource), typeof (RootMenuItemView),
                new UIPropertyMetadata(null));

        private readonly IMenuItemViewModel _viewModel;
        private readonly IRootMenuViewModel _rootMenuViewModel;
        /// <summary>
        /// Items rendered by the last layout update. It starts as an empty array for root menus and
        /// stays null for plain items, which never receive layout updates.
        /// </summary>
        private IEnumerable<LayoutUpdateHandlerBase.RenderedItem> _renderedItems;
        #endregion

        #region Instance Properties

        public ImageSource OpenInNewWindowIconImageSource
        {
            get { return (ImageSource) GetValue(OpenInNewWindowIconImageSourceProperty); }
            set { SetValue(OpenInNewWindowIconImageSourceProperty, value); }
        }
        #endregion

        #region Constructors

        public RootMenuItemView(IMenuItemViewModel viewModel)
        {
            // Applies the style keyed by the TreeViewItem type as a resource reference, so the
            // node uses that style and follows it if the resource is replaced at runtime.
            SetResourceReference(StyleProperty, typeof(TreeViewItem));

            _viewModel = viewModel;
            _rootMenuViewModel = viewModel as IRootMenuViewModel;
            // Only root menu view models get the layout and property wiring and the Visibility
            // binding; a plain item gets none of them.
            if (_rootMenuViewModel != null)
            {
                _rootMenuViewModel.LayoutUpdated +=
                    (sender, args) => ProcessLayoutUpdate();
                _rootMenuViewModel.PropertyChanged += OnViewModelPropertyChanged;
                _renderedItems = new LayoutUpdateHandlerBase.RenderedItem[0];

                // The binding path resolves against DataContext, which is set to the view model
                // below, so the node's visibility follows the view model's Visibility property.
                SetBinding(VisibilityProperty, "Visibility");
            }

            InitializeComponent();

            var itemViewModel = _viewModel;
            // Header and DataContext both hold the view model, so the header template binds
            // directly to it.
            Header = itemViewModel;
            DataContext = itemViewModel;
            HeaderTemplate = SelectTemplate();
        }

        private void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "MenuItemKind")
            {
                HeaderTemplate = SelectTemplate();
            }
        }

        /// <summary>
        /// Maps the kind to a key: MenuWindow gives the window sub-menu template, ActionTreeMenu
        /// the menu sub-menu template and MenuItemSeparator the non-focusable one. Every other
        /// kind, and every item that is not a root menu, gets DataTemplateForActionTreeViewItem.
        /// FindResource throws if a key cannot be found.
        /// </summary>
        private DataTemplate SelectTemplate()
        {
            if (_rootMenuViewModel != null)
            {
                if (_rootMenuViewModel.MenuItemKind == MenuItemKind.MenuWindow)
                {
                    return FindResource("DataTemplateForSubMenusOfStyleWindow") as DataTemplate;
                }
                if (_rootMenuViewModel.MenuItemKind == MenuItemKind.ActionTreeMenu)
                {
                    return FindResource("DataTemplateForSubMenusOfStyleMenu") as DataTemplate;
                }
                if (_rootMenuViewModel.MenuItemKind == MenuItemKind.MenuItemSeparator)
                {
                    return FindResource("DataTemplateForNonFocusableMenuItems") as DataTemplate;
                }
            }
            return FindResource("DataTemplateForActionTreeViewItem") as DataTemplate;
        }
        #endregion

        #region Instance Methods

        private void ProcessLayoutUpdate()
        {
            // Without a current layout the update is ignored, and the existing children and
            // rendered items stay as they are.
            if (_rootMenuViewModel.CurrentLayout == null)
            {
                return;
            }

            // Only an ActionTreeMenu builds children. The handler receives the previous rendered
            // items and returns the new set, which is kept for the next update.
            if (_rootMenuViewModel.MenuItemKind == MenuItemKind.ActionTreeMenu)
            {
                var rootMenuUpdateHandler = new RootMenuUpdateHandler(this, _rootMenuViewModel, _renderedItems);
                _renderedItems = rootMenuUpdateHandler.Execute();
            }
            else
            {
                // Other kinds lose all children, and the rendered list is reset, so a later switch
                // back to ActionTreeMenu starts from an empty state.
                Items.Clear();
                _renderedItems = new LayoutUpdateHandlerBase.RenderedItem[0];
            }
        }

        /// <summary>
        /// Forwards selection of this node to the view model.
        /// </summary>
        protected override void OnSelected(RoutedEventArgs e)
        {
            _viewModel.ItemSelected();
        }
        #endregion
    }
}
