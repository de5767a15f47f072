/*
 * A tree-view item that shows one view model, set as its Header, inside a table. For a table view
 * model of menu-item kind, expanding the item asks the view model to activate the menu. On
 * success, child views are rendered as Items through TableUpdateHandler. Collapsing deactivates
 * the menu and disposes the children. Every LayoutUpdated re-runs the rendering, which has an
 * effect only while the menu is activated, and may expand the item once. TableUpdateHandler
 * matches the new layout items against those rendered before, creates or updates child views and
 * view models, places the views in layout order, and returns the rendered set that the item keeps
 * for the next update.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System;
using Fdi.Ui.DataModel;
using Fdi.Ui.ViewModel;

namespace Fdi.Ui.View.LayoutViews.Table
{
    public class TableItemView : TreeViewItem, IDisposable
    {
        static TableItemView()
        {
            // Makes WPF look up a theme style keyed on TableItemView instead of the TreeViewItem
            // style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TableItemView),
                new FrameworkPropertyMetadata(typeof(TableItemView)));
        }

        #region -------------------------------------- Constructor --------------------------------------
        private bool _disposed;
        private IViewModelBase _viewModel;
        /// <summary>
        /// -1 means the level has not been computed yet; Level caches it after the first read.
        /// </summary>
        private int _level = -1;
        /// <summary>
        /// True only from a successful activation callback until the next collapse, and
        /// ProcessLayoutUpdate renders children only while it is set.
        /// </summary>
        private bool _isMenuActivated;
        /// <summary>
        /// Ensures the automatic expansion on a layout update happens only once, so later updates
        /// do not reopen an item the user collapsed.
        /// </summary>
        private bool _initialLayoutUpdateProcessed;
        private IEnumerable<LayoutUpdateHandlerBase.RenderedItem> _renderedItems;

        /// <summary>
        /// Used for the containers created by GetContainerForItemOverride. It has no view model and
        /// no subscriptions.
        /// </summary>
        internal TableItemView()
        {
        }

        public TableItemView(IViewModelBase viewModel)
        {
            // A null view model leaves the item unbound, with no subscriptions.
            if (viewModel == null) return;

            _viewModel = viewModel;
            // Rendering runs first, then the optional expansion. The expansion starts activation
            // through OnExpanded, and the activation callback renders again.
            viewModel.LayoutUpdated += (sender, args) =>
                                           {
                                               ProcessLayoutUpdate();
                                               ExpandTableItemViewIfRequired();
                                           };
            _renderedItems =  new LayoutUpdateHandlerBase.RenderedItem[] { };

            // The view model itself is the header, so the header template is chosen from its type.
            Header = viewModel;
            var tableItemViewVisibilityBinding = new Binding
            {
                Source = viewModel,
                Path = new PropertyPath("Visibility"),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            SetBinding(UIElement.VisibilityProperty, tableItemViewVisibilityBinding);
            UpdateUiOnMenuItemKindChange();
        }

        private void ExpandTableItemViewIfRequired()
        {
            var tableViewModel = _viewModel as ITableViewModel;
            if (tableViewModel != null)
            {
                // Setting IsExpanded raises OnExpanded, which starts menu activation. Rendering
                // then happens in OnMenuActivationCompletion.
                if (tableViewModel.ActivateMenuOnInitialLayoutUpdateProcess && !_initialLayoutUpdateProcessed)
                {
                    IsExpanded = true;
                    _initialLayoutUpdateProcessed = true;
                }
            }
        }

        private void UpdateUiOnMenuItemKindChange()
        {
            var menuVm = _viewModel as IMenuItemViewModel;
            if (menuVm != null)
            {
                menuVm.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "MenuItemKind")
                    {
                        // Assigning the same reference again would not count as a change. Clearing
                        // the header first forces the header template to be re-evaluated for the
                        // new menu item kind.
                        Header = null;
                        Header = menuVm;
                    }
                };
            }
        }
        #endregion

        #region -------------------------------------- Properties --------------------------------------
        /// <summary>
        /// Gets the level where current item is stored in scope of the owner TableItemView collection.
        /// </summary>
        public int Level
        {
            get
            {
                // Computed from the containing TableItemView: a top-level item is 0, its child 1
                // and a grandchild 2. The value is cached, so a read made while no parent
                // container is found stays 0.
                if (_level == -1)
                {
                    var parent = ItemsControlFromItemContainer(this) as TableItemView;
                    _level = (parent != null) ? parent.Level + 1 : 0;
                }
                return _level;
            }
        }
        #endregion
        #region -------------------------------------- Overrides --------------------------------------

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that are already TableItemViews, such as the views inserted by
            // TableUpdateHandler, are used directly; any other item gets a new TableItemView
            // container.
            return (item is TableItemView);
        }

        private void ProcessLayoutUpdate()
        {
            var tableViewModel = _viewModel as ITableViewModel;
            if (tableViewModel != null && tableViewModel.MenuItemKind == MenuItemKind.MenuItem)
            {
                // Before activation completes, layout updates leave the children untouched.
                if (_isMenuActivated)
                {
                    if (tableViewModel.CurrentLayout == null) return;
                    // After a collapse the rendered set is null. An empty set makes the handler
                    // treat every layout item as new.
                    _renderedItems = _renderedItems ?? new LayoutUpdateHandlerBase.RenderedItem[] { };
                    var layoutUpdateHandler = new TableUpdateHandler(this, tableViewModel, _renderedItems);
                    _renderedItems = layoutUpdateHandler.Execute();
                }
            }
            else
            {
                // A view model that is not a table menu item shows no child items, and its
                // rendered set is reset.
                Items.Clear();
                _renderedItems = new LayoutUpdateHandlerBase.RenderedItem[] { };
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TableItemView();
        }

        protected override void OnExpanded(RoutedEventArgs e)
        {
            var tableViewModel = _viewModel as ITableViewModel;
            if (tableViewModel != null && tableViewModel.MenuItemKind == MenuItemKind.MenuItem)
            {
                // Expansion only requests activation; children appear when the callback reports
                // success.
                tableViewModel.ActivateMenu(OnMenuActivationCompletion);
            }
        }

        private void OnMenuActivationCompletion(bool succeded)
        {
            // A failed activation leaves the flag clear and renders nothing.
            if (succeded)
            {
                _isMenuActivated = true;
                ProcessLayoutUpdate();
            }
        }

        protected override void OnCollapsed(RoutedEventArgs e)
        {
            base.OnCollapsed(e);
            var tableViewModel = _viewModel as ITableViewModel;
            if (tableViewModel != null && tableViewModel.MenuItemKind == MenuItemKind.MenuItem)
            {
                _isMenuActivated = false;
                tableViewModel.DeactivateMenu();
            }
            // Clearing the rendered set makes the next expansion rebuild every child from scratch.
            DisposeChildren();
            _renderedItems = null;
        }
        #endregion

        #region Implementation of IDisposable

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            DisposeChildren();
            _renderedItems = null;
        }

        private void DisposeChildren()
        {

            if (Items != null)
            {
                // The views are removed from Items before each rendered view and view model is
                // disposed through the owning view model.
                Items.Clear();
            }

            if (_renderedItems != null && _renderedItems.Any())
            {
                foreach (var renderedItem in _renderedItems)
                {
                    _viewModel.DisposeObject(renderedItem.View);
                    _viewModel.DisposeObject(renderedItem.ViewModel);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Rendering strategy for a TableItemView's children. Execute builds the ordered list of items
    /// to render, and the overrides below supply them and the previously rendered items one at a
    /// time and place views into the item's Items.
    /// </summary>
    internal class TableUpdateHandler : LayoutUpdateHandlerBase
    {
        #region Private members
        private readonly ITableViewModel _viewModel;
        private readonly IEnumerable<RenderedItem> _itemsRenderedInPriorLayoutUpdates;
        private readonly TableItemView _tableItemView;
        /// <summary>
        /// Filled by AddOrUpdateChildMenuItems in new-layout order. It is the source of both the
        /// rendering sequence and Execute's result.
        /// </summary>
        private List<LayoutItemToRender> _layoutItemsToRender;
        private IEnumerator<LayoutItemToRender> _layoutItemsToRenderEnumerator;
        private IEnumerator<RenderedItem> _itemsRenderedInPriorLayoutUpdatesEnumerator;
        #endregion
        #region Constructor
        public TableUpdateHandler(TableItemView tableItemView, ITableViewModel viewModel, IEnumerable<RenderedItem> itemsRenderedInPriorLayoutUpdates)
        {
            _tableItemView = tableItemView;
            _viewModel = viewModel;
            _itemsRenderedInPriorLayoutUpdates = itemsRenderedInPriorLayoutUpdates;
            _layoutItemsToRenderEnumerator = null;
            _itemsRenderedInPriorLayoutUpdatesEnumerator = null;
        }

        #endregion
        #region Methods

        internal RenderedItem[] Execute()
        {
            //Compare/sync new layout items and render items rendered in prior layout updates
            var newLayoutItemsAndMatchingRenderedItems = MatchNewLayoutItemsAndRenderedItems(_viewModel.CurrentLayout,
                                                                                         _itemsRenderedInPriorLayoutUpdates);

            //Add new and update old child menu items
            AddOrUpdateChildMenuItems(newLayoutItemsAndMatchingRenderedItems);
            // The enumerators can only be created after the list above exists, and the GetNext
            // overrides read them, so this must happen before UpdateLayout.
            _layoutItemsToRenderEnumerator = _layoutItemsToRender.GetEnumerator();
            _itemsRenderedInPriorLayoutUpdatesEnumerator = _itemsRenderedInPriorLayoutUpdates.GetEnumerator();

            //Update layout
            UpdateLayout();

            // Layout items whose view could not be created were never added, so they are absent
            // from the returned set.
            return _layoutItemsToRender.Select(layoutItem => new RenderedItem(layoutItem)).ToArray();
        }

        #region ---------------------------- Abstract override ----------------------------
        protected override bool IsLayoutItemValid(object newLayoutItem)
        {
            return _viewModel.IsLayoutItemValid(newLayoutItem);
        }
        private void AddOrUpdateChildMenuItems(IEnumerable<LayoutUpdateItem> newLayoutItemsAndMatchingRenderedItems)
        {
            _layoutItemsToRender = new List<LayoutItemToRender>();
            foreach (var layoutUpdateItem in newLayoutItemsAndMatchingRenderedItems)
            {
                // An unmatched layout item gets a new view and view model; a matched one reuses
                // what was rendered before.
                if (layoutUpdateItem.MatchingRenderedItem == null)
                {
                    AddNewChildLayoutItem(layoutUpdateItem);
                }
                else
                {
                    UpdateExistingChildLayoutItem(layoutUpdateItem);
                }
            }
        }
        private void AddNewChildLayoutItem(LayoutUpdateItem layoutUpdateItem)
        {
            // A null layout item is skipped without tracing.
            if (layoutUpdateItem.NewLayoutItem == null) return;

            // Newly created children are always marked with the MenuItem style.
            const MenuStyleT renderableType = MenuStyleT.MenuItem;
            var nodePath = NodePathOfLayoutItem(layoutUpdateItem.NewLayoutItem);

            //Create the view and viewmodel for the layout item
            IViewModelBase viewModel;
            UIElement view;
            // There are three outcomes. A non-null view is rendered. A null view with a null view
            // model is traced as a warning that the item is not allowed. A null view with a view
            // model is traced as critical. The two traced cases are not rendered.
            _viewModel.CreateChildViewModelAndView(layoutUpdateItem.NewLayoutItem, out viewModel, out view);

            //If view is not null, add it to layout items to render
            if (view != null)
            {
                //Add it to layout items to be rendered
                var vm = viewModel as ViewModelBase;
                var itemToRender = new LayoutItemToRender(nodePath, (MenuStyleT?)renderableType, layoutUpdateItem.MatchingRenderedItem, vm, view);
                _layoutItemsToRender.Add(itemToRender);
                return;
            }

            //Show error in tracing window
            if (viewModel == null)
            {
                _viewModel.Trace(uFDI.Infrastructure.Frame.TraceEventTypes.Warning, string.Format("The layout item {0} is not allowed in current menu(of style TABLE)", layoutUpdateItem.NewLayoutItem.GetType()));
                return;
            }

            _viewModel.Trace(uFDI.Infrastructure.Frame.TraceEventTypes.Critical, string.Format("Unexpected error occured while creating view for: {0}", layoutUpdateItem.NewLayoutItem.GetType()));
        }

        private void UpdateExistingChildLayoutItem(LayoutUpdateItem layoutUpdateItem)
        {
            var newLayoutItem = layoutUpdateItem.NewLayoutItem;
            var nodePath = NodePathOfLayoutItem(newLayoutItem);
            // The existing view and view model are kept. Only the view model receives the new
            // layout item, and the renderable type is taken from the match.
            var viewModel = layoutUpdateItem.MatchingRenderedItem.ViewModel;
            var view = layoutUpdateItem.MatchingRenderedItem.View;
            if (viewModel != null)
            {
                viewModel.UpdateLayoutAndRaiseLayoutUpdatedEvent(newLayoutItem);
            }
            var itemToRender = new LayoutItemToRender(nodePath, layoutUpdateItem.RenderableType, layoutUpdateItem.MatchingRenderedItem, viewModel, view);
            _layoutItemsToRender.Add(itemToRender);
        }

        protected override LayoutItemToRender GetNextLayoutItemToRender()
        {
            // Each call advances the shared enumerator, and null marks the end.
            if (!_layoutItemsToRenderEnumerator.MoveNext())
            {
                return null;
            }
            return _layoutItemsToRenderEnumerator.Current;
        }

        protected override RenderedItem GetNextItemRenderedInPriorLayoutUpdates()
        {
            if (!_itemsRenderedInPriorLayoutUpdatesEnumerator.MoveNext())
            {
                return null;
            }
            return _itemsRenderedInPriorLayoutUpdatesEnumerator.Current;
        }

        protected override void RenderItem(LayoutItemToRender currentLayoutItem, ref int indexOfNextLayoutItem)
        {
            // Moves the view to the target index and then advances the index. For example, with
            // Items [X, Y], view Y and index 0: removing gives [X], inserting at 0 gives [Y, X],
            // and the index becomes 1.
            if (_tableItemView.Items.Contains(currentLayoutItem.View))
            {
                _tableItemView.Items.Remove(currentLayoutItem.View);
            }
            _tableItemView.Items.Insert(indexOfNextLayoutItem, currentLayoutItem.View);
            indexOfNextLayoutItem++;
        }

        protected override void RemoveItemRenderedInPriorLayoutUpdate(RenderedItem currentRenderedItem,
                                                                        bool disposeViewModelAndView)
        {
            // The view always leaves Items; the view model is removed from its parent only when
            // disposal is requested.
            _tableItemView.Items.Remove(currentRenderedItem.View);

            if (!disposeViewModelAndView)
                return;

            //Dispose the VM and V at once - so that highlight etc. properties are removed properly

            //Defect along with disposal: In PageView, to avoid holding the viewmodel in memory
            //the property change subscription is removed in Dispose, so the individual controls must 
            //also dispose the event handlers

            _viewModel.RemoveChildViewModel(currentRenderedItem.ViewModel);
        }

        protected override void AdjustItemRenderedInPriorLayoutUpdate(RenderedItem currentRenderedItem,
                                                                        ref int indexOfNextLayoutItem)
        {
            // A view that is missing is inserted at the index. One already present stays where it
            // is, but the index still advances to keep later items in order.
            if (!_tableItemView.Items.Contains(currentRenderedItem.View))
            {
                _tableItemView.Items.Insert(indexOfNextLayoutItem, currentRenderedItem.View);
            }
            indexOfNextLayoutItem++;
        }
        #endregion
        #endregion

    }
}
