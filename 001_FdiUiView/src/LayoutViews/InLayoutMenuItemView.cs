/*
 * Shows a menu item whose header shows its label with ellipsis trimming. It has a tooltip, binds
 * visibility and enablement, and reports clicks to the view model through ItemSelected. When the
 * view model is also an IInLayoutMenuViewModel, each LayoutUpdated event rebuilds the item's
 * children. A Group kind runs InLayoutMenuUpdateHandler, and any other kind just clears the
 * children. InLayoutMenuUpdateHandler updates a menu's children to match its view model's current
 * layout. It pairs new layout items with items rendered earlier, then creates or updates child
 * view models and views. Finally it feeds the new and prior lists one by one to the base class,
 * whose callbacks insert, move or remove views in the Items of either an InLayoutMenuView or an
 * InLayoutMenuItemView. The items it returns are kept for the next update.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Fdi.Ui.View.Controls;
using Fdi.Ui.ViewModel;

namespace Fdi.Ui.View.LayoutViews
{
    using Fdi.Ui.View.Charts;
    internal sealed class InLayoutMenuItemView : MenuItem
    {
        private readonly IMenuItemViewModel _viewModel;
        /// <summary>
        /// Null when the view model is not an IInLayoutMenuViewModel. In that case there is no
        /// LayoutUpdated subscription, so ProcessLayoutUpdate, which dereferences this field, never
        /// runs.
        /// </summary>
        private readonly IInLayoutMenuViewModel _inLayoutMenuItemViewModel;
        private IEnumerable<LayoutUpdateHandlerBase.RenderedItem> _renderedItems;

        public InLayoutMenuItemView(IMenuItemViewModel viewModel)
        {
            SetResourceReference(StyleProperty, typeof(MenuItem));

            _viewModel = viewModel;
            _inLayoutMenuItemViewModel = viewModel as IInLayoutMenuViewModel;
            if (_inLayoutMenuItemViewModel != null)
            {
                _inLayoutMenuItemViewModel.LayoutUpdated += (sender, args) => 
                {
                    ProcessLayoutUpdate(); 
                };
                _renderedItems = new LayoutUpdateHandlerBase.RenderedItem[0];
            }
            DataContext = viewModel;
            var headerText = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis,
                TextWrapping = TextWrapping.NoWrap,
                MaxWidth = 150
            };
            headerText.SetBinding(TextBlock.TextProperty, "Label");
            SetBinding(VisibilityProperty, "Visibility");
            SetBinding(IsEnabledProperty, "IsEnabled");

            Header = headerText;

            var toolTip = new CustomToolTip();
            toolTip.SetBinding(ContentControl.ContentProperty, new Binding { Source = viewModel });
            // Attached to the whole menu item rather than to the header text.
            ToolTipService.SetToolTip(this, toolTip);
            SetValue(ToolTipService.ShowOnDisabledProperty, true);
        }

        private void ProcessLayoutUpdate()
        {
            if (_inLayoutMenuItemViewModel.CurrentLayout == null)
            {
                return;
            }

            // NOTE: This View is used by menus of style (INLINE or BUTTON). But the root one which are 
            //       shared with the windows menu are always of type INLINE. So we only need to check the 
            //       top-level inline group to update the UI and ignore others because when they are updated,
            //       all other will be regenerated.
            if (_inLayoutMenuItemViewModel.MenuItemKind == MenuItemKind.Group)
            {
                // Passing this selects the constructor that edits this menu item's Items
                // collection.
                var layoutUpdateHandler = new InLayoutMenuUpdateHandler(this, _inLayoutMenuItemViewModel, _renderedItems);
                _renderedItems = layoutUpdateHandler.Execute();
            }
            else
            {
                // As menu items of style ITEM are replaced without disposal by the parent menu, for a ITEM menu, only 
                // the first layout update is actually refreshed.
                Items.Clear();
                // Reset together with the cleared Items so the recorded list and the shown
                // children stay in step.
                _renderedItems = new LayoutUpdateHandlerBase.RenderedItem[0];
            }
        }

        protected override void OnClick()
        {
            // The view model is told before base.OnClick raises Click.
            _viewModel.ItemSelected();
            base.OnClick();
        }
    }

    /// <summary>
    /// Reconciles the Items of exactly one target menu with the view model's current layout. Create
    /// one handler per update and call Execute once.
    /// </summary>
    internal sealed class InLayoutMenuUpdateHandler : LayoutUpdateHandlerBase
    {
        private readonly IInLayoutMenuViewModel _viewModel;
        /// <summary>
        /// Read twice: once for matching in Execute and again through an enumerator during
        /// UpdateLayout. It therefore must be re-enumerable; callers pass an array.
        /// </summary>
        private readonly IEnumerable<RenderedItem> _itemsRenderedInPriorLayoutUpdates;
        private readonly InLayoutMenuView _inLayoutMenu;
        /// <summary>
        /// Only one of this field and _inLayoutMenu is set, depending on which public constructor
        /// was used. Every Items operation branches on whether _inLayoutMenu is null.
        /// </summary>
        private readonly InLayoutMenuItemView _inLayoutMenuItem;
        private List<LayoutItemToRender> _layoutItemsToRender;
        private IEnumerator<LayoutItemToRender> _layoutItemsToRenderEnumerator;
        private IEnumerator<RenderedItem> _itemsRenderedInPriorLayoutUpdatesEnumerator;

        private InLayoutMenuUpdateHandler(IInLayoutMenuViewModel viewModel, IEnumerable<RenderedItem> itemsRenderedInPriorLayoutUpdates)
        {
            _viewModel = viewModel;
            _itemsRenderedInPriorLayoutUpdates = itemsRenderedInPriorLayoutUpdates;
            _layoutItemsToRenderEnumerator = null;
            _itemsRenderedInPriorLayoutUpdatesEnumerator = null;
        }

        public InLayoutMenuUpdateHandler(InLayoutMenuView inLayoutMenu, IInLayoutMenuViewModel viewModel, IEnumerable<RenderedItem> itemsRenderedInPriorLayoutUpdates) : this(viewModel, itemsRenderedInPriorLayoutUpdates)
        {
            _inLayoutMenu = inLayoutMenu;
            _inLayoutMenuItem = null;
        }

        public InLayoutMenuUpdateHandler(InLayoutMenuItemView rootMenuItem, IInLayoutMenuViewModel viewModel, IEnumerable<RenderedItem> itemsRenderedInPriorLayoutUpdates) : this(viewModel, itemsRenderedInPriorLayoutUpdates)
        {
            _inLayoutMenu = null;
            _inLayoutMenuItem = rootMenuItem;
        }

        /// <summary>
        /// The order matters. Matching and building _layoutItemsToRender must finish, and both
        /// enumerators must exist, before UpdateLayout, because the GetNext overrides call MoveNext
        /// on them. Layout items whose view could not be created never enter _layoutItemsToRender,
        /// so they are missing from the result.
        /// </summary>
        public IEnumerable<RenderedItem> Execute()
        {
            var newLayoutItemsAndMatchingRenderedItems = MatchNewLayoutItemsAndRenderedItems(_viewModel.CurrentLayout, _itemsRenderedInPriorLayoutUpdates);
            AddOrUpdateChildMenuItems(newLayoutItemsAndMatchingRenderedItems);

            _layoutItemsToRenderEnumerator = _layoutItemsToRender.GetEnumerator();
            _itemsRenderedInPriorLayoutUpdatesEnumerator = _itemsRenderedInPriorLayoutUpdates.GetEnumerator();

            UpdateLayout();

            // Materialized as an array so the next update can enumerate it twice.
            return _layoutItemsToRender.Select(layoutItem => new RenderedItem(layoutItem)).ToArray();
        }

        protected override bool IsLayoutItemValid(object newLayoutItem)
        {
            return _viewModel.IsLayoutItemValid(newLayoutItem);
        }

        private void AddOrUpdateChildMenuItems(IEnumerable<LayoutUpdateItem> newLayoutItemsAndMatchingRenderedItems)
        {
            // A new list each run; it keeps the order of the new layout.
            _layoutItemsToRender = new List<LayoutItemToRender>();
            foreach (var layoutUpdateItem in newLayoutItemsAndMatchingRenderedItems)
            {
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
            IMenuItemViewModel childViewModel;
            UIElement childView;
            _viewModel.CreateChildViewModelAndView(layoutUpdateItem.NewLayoutItem, out childViewModel, out childView);

            // Only items with a view are rendered. The trace level tells the failures apart: no
            // view model at all gives a Warning, while a view model without a view gives a
            // Critical.
            if (childView != null)
            {
                var childViewModelBase = childViewModel as ViewModelBase;
                // MatchingRenderedItem is null on this path, and the style is always INLINE.
                var layoutItemToRender = new LayoutItemToRender(layoutUpdateItem.NodePath, DataModel.MenuStyleT.INLINE, layoutUpdateItem.MatchingRenderedItem, childViewModelBase, childView);
                _layoutItemsToRender.Add(layoutItemToRender);
            }
            else
            {
                if (childViewModel == null)
                {
                    _viewModel.Trace(uFDI.Infrastructure.Frame.TraceEventTypes.Warning, string.Format("The layout item {0} is not allowed in current menu(of style MENU)", layoutUpdateItem.NewLayoutItem.GetType()));
                }
                else
                {
                    _viewModel.Trace(uFDI.Infrastructure.Frame.TraceEventTypes.Critical, string.Format("Unexpected error occured while creating view for: {0}", layoutUpdateItem.NewLayoutItem.GetType()));
                }
            }
        }

        /// <summary>
        /// Reuses the existing view and view model instead of creating new ones. Updating the view
        /// model raises its LayoutUpdated event, so a child subscribed to it, such as an
        /// InLayoutMenuItemView, rebuilds its own children.
        /// </summary>
        private void UpdateExistingChildLayoutItem(LayoutUpdateItem layoutUpdateItem)
        {
            var newLayoutItem = layoutUpdateItem.NewLayoutItem;
            var nodePath = NodePathOfLayoutItem(newLayoutItem);
            var matchingViewModelBase = layoutUpdateItem.MatchingRenderedItem.ViewModel;
            var matchingView = layoutUpdateItem.MatchingRenderedItem.View;

            // Without a view model the view is still kept and rendered; only the layout refresh is
            // skipped.
            if (matchingViewModelBase != null)
            {
                matchingViewModelBase.UpdateLayoutAndRaiseLayoutUpdatedEvent(newLayoutItem);
            }

            _layoutItemsToRender.Add(new LayoutItemToRender(nodePath, layoutUpdateItem.RenderableType, layoutUpdateItem.MatchingRenderedItem, matchingViewModelBase, matchingView));
        }

        protected override LayoutItemToRender GetNextLayoutItemToRender()
        {
            // Returns null once the list is exhausted, which signals the end of the sequence.
            return _layoutItemsToRenderEnumerator.MoveNext() ? _layoutItemsToRenderEnumerator.Current : null;
        }

        protected override RenderedItem GetNextItemRenderedInPriorLayoutUpdates()
        {
            return _itemsRenderedInPriorLayoutUpdatesEnumerator.MoveNext() ? _itemsRenderedInPriorLayoutUpdatesEnumerator.Current : null;
        }

        /// <summary>
        /// Removing first makes a view that is already present move rather than appear twice. For
        /// example, a view at index 3 with indexOfNextLayoutItem 1 is removed and reinserted at 1,
        /// and the index then becomes 2.
        /// </summary>
        protected override void RenderItem(LayoutItemToRender currentLayoutItem, ref int indexOfNextLayoutItem)
        {
            if (_inLayoutMenu != null)
            {
                if (_inLayoutMenu.Items.Contains(currentLayoutItem.View))
                {
                    _inLayoutMenu.Items.Remove(currentLayoutItem.View);
                }
                _inLayoutMenu.Items.Insert(indexOfNextLayoutItem, currentLayoutItem.View);
            }
            else
            {
                if (_inLayoutMenuItem.Items.Contains(currentLayoutItem.View))
                {
                    _inLayoutMenuItem.Items.Remove(currentLayoutItem.View);
                }
                _inLayoutMenuItem.Items.Insert(indexOfNextLayoutItem, currentLayoutItem.View);
            }

            indexOfNextLayoutItem += 1;
        }

        /// <summary>
        /// The view always leaves Items. Its view model is handed to RemoveChildViewModel only when
        /// disposal is requested and the view model is an IMenuItemViewModel.
        /// </summary>
        protected override void RemoveItemRenderedInPriorLayoutUpdate(RenderedItem currentRenderedItem, bool disposeViewModelAndView)
        {
            if (_inLayoutMenu != null)
            {
                _inLayoutMenu.Items.Remove(currentRenderedItem.View);
            }
            else
            {
                _inLayoutMenuItem.Items.Remove(currentRenderedItem.View);
            }

            if (disposeViewModelAndView)
            {
                var menuItemViewModel = currentRenderedItem.ViewModel as IMenuItemViewModel;
                if (menuItemViewModel != null)
                {
                    _viewModel.RemoveChildViewModel(menuItemViewModel);
                }
            }
        }

        /// <summary>
        /// A kept item stays where it is and is inserted only if missing. The index advances either
        /// way so later items land after it.
        /// </summary>
        protected override void AdjustItemRenderedInPriorLayoutUpdate(RenderedItem currentRenderedItem, ref int indexOfNextLayoutItem)
        {
            if (_inLayoutMenu != null)
            {
                if (!_inLayoutMenu.Items.Contains(currentRenderedItem.View))
                {
                    _inLayoutMenu.Items.Insert(indexOfNextLayoutItem, currentRenderedItem.View);
                }
            }
            else
            {
                if (!_inLayoutMenuItem.Items.Contains(currentRenderedItem.View))
                {
                    _inLayoutMenuItem.Items.Insert(indexOfNextLayoutItem, currentRenderedItem.View);
                }
            }
            indexOfNextLayoutItem += 1;
        }
    }
}
