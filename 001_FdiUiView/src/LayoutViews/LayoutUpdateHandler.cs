/*
 * Rebuilds a UidPanel's children so they match the view model's current layout, reusing views that
 * were rendered in earlier passes. Execute pairs each new layout item with a matching prior
 * rendered item. Then, while panel layouting is suppressed, it builds _layoutItemsToRender,
 * creating views for new items, updating matched ones and setting UidPanel width and height hints.
 * It sets up two enumerators and calls UpdateLayout, whose overridden hooks insert, move or remove
 * views. Items resolved to the Page style are grouped into tab views, tracked through _currentTab
 * and _currentIndexInCurrentTab. The returned rendered items are the input for the next update.
 */
using Fdi.Ui.DataModel;
using Fdi.Ui.View.Controls;
using Fdi.Ui.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using uFDI.Infrastructure.Frame;
namespace Fdi.Ui.View.LayoutViews
{
    /// <summary>
    /// Per-pass state (_layoutItemsToRender, _renderedTabs and both enumerators) is created inside
    /// Execute, so the protected overrides below depend on Execute having run first on this
    /// instance.
    /// </summary>
    internal sealed class LayoutUpdateHandler : LayoutUpdateHandlerBase
    {

        readonly UidPanel _panel;
        readonly IMenuLayoutViewModel _viewModel;
        /// <summary>
        /// Used twice per pass: once for matching against the new layout and once through an
        /// enumerator during UpdateLayout.
        /// </summary>
        readonly IEnumerable<RenderedItem> _itemsRenderedInPriorLayoutUpdates;

        /// <summary>
        /// Null until AddOrUpdateChildLayoutItems runs; afterwards it holds, in display order,
        /// every item that will be shown in this pass.
        /// </summary>
        List<LayoutItemToRender> _layoutItemsToRender;
        /// <summary>
        /// Tab views already seen or created in this pass, so that a prior page adopts its parent
        /// tab as current only the first time that tab is met.
        /// </summary>
        List<ITabView> _renderedTabs;

        /// <summary>
        /// The tab that receives the next Page item; null means the next page needs a new tab or an
        /// existing one adopted from a prior page.
        /// </summary>
        ITabView _currentTab;
        /// <summary>
        /// Insert position for the next page inside _currentTab; reset to 0 whenever the current
        /// tab changes or is cleared.
        /// </summary>
        int _currentIndexInCurrentTab;

        IEnumerator<LayoutItemToRender> _layoutItemsToRenderEnumerator;
        /// <summary>
        /// Set to null once exhausted; RenderItem checks for null before reading Current.
        /// </summary>
        IEnumerator<RenderedItem> _itemsRenderedInPriorLayoutUpdatesEnumerator;

        public LayoutUpdateHandler(UidPanel uidPanel, IMenuLayoutViewModel viewModel, IEnumerable<RenderedItem> itemsRenderedInPriorLayoutUpdates)
        {
            _panel = uidPanel;
            _viewModel = viewModel;
            _itemsRenderedInPriorLayoutUpdates = itemsRenderedInPriorLayoutUpdates;

            _layoutItemsToRender = null;
            _currentTab = null;
            _currentIndexInCurrentTab = 0;
        }

        public IEnumerable<RenderedItem> Execute()
        {
            // Matching uses only the old rendered items and the new layout, so it runs before any
            // change to the panel.
            var newLayoutItemsAndMatchingRenderedItems = MatchNewLayoutItemsAndRenderedItems(_viewModel.CurrentLayout, _itemsRenderedInPriorLayoutUpdates);

            // The object returned by SuppressLayouting is disposed when this block exits,
            // including on the return below.
            using(_panel.SuppressLayouting())
            {
                AddOrUpdateChildLayoutItems(newLayoutItemsAndMatchingRenderedItems);

                // Enumerators are created only after the list is complete;
                // GetNextLayoutItemToRender and GetNextItemRenderedInPriorLayoutUpdates advance
                // them.
                _layoutItemsToRenderEnumerator = _layoutItemsToRender.GetEnumerator();
                _itemsRenderedInPriorLayoutUpdatesEnumerator = _itemsRenderedInPriorLayoutUpdates.GetEnumerator();

                _renderedTabs = new List<ITabView>();

                UpdateLayout();

                // ToArray builds the result inside the using block instead of leaving a deferred
                // query.
                return _layoutItemsToRender.Select(
                    layoutItem => new RenderedItem(layoutItem)).ToArray();
            }
        }

        protected override bool IsLayoutItemValid(object newLayoutItem)
        {
            return _viewModel.IsLayoutItemValid(newLayoutItem);
        }

        /// <summary>
        /// A row break, column break or separator is dropped when it falls between two items
        /// resolved as Page, so consecutive pages stay in one tab; for example [Page A, RowBreak,
        /// Page B] yields [A, B]. The previous item is read from _layoutItemsToRender, so a break
        /// that was dropped earlier is not counted, and a break at the last position is never
        /// dropped.
        /// </summary>
        void AddOrUpdateChildLayoutItems(List<LayoutUpdateItem> newLayoutItemsAndMatchingRenderedItems)
        {
            _layoutItemsToRender = new List<LayoutItemToRender>();

            for (var i = 0; i < newLayoutItemsAndMatchingRenderedItems.Count; i++)
            {
                var currentLayoutItem = newLayoutItemsAndMatchingRenderedItems[i];

                var resolvedType = ResolveLayoutUpdateItem(currentLayoutItem, _viewModel);

                if (currentLayoutItem.NewLayoutItem is RowBreakT || currentLayoutItem.NewLayoutItem is ColumnBreakT || currentLayoutItem.NewLayoutItem is SeparatorT)
                {
                    if (newLayoutItemsAndMatchingRenderedItems.Count > (i + 1))
                    {
                        var nextResolvedType = ResolveLayoutUpdateItem(newLayoutItemsAndMatchingRenderedItems[i + 1], _viewModel);

                        // The Count check guards the index Count - 1 when nothing has been added
                        // yet.
                        if (_layoutItemsToRender.Count > 0 && nextResolvedType == MenuStyleT.Page && _layoutItemsToRender[_layoutItemsToRender.Count - 1].ResolvedType == MenuStyleT.Page)
                        {
                            continue;
                        }
                    }
                }

                // Breaks with a matching rendered item also take the update path and reuse that
                // rendered view.
                if (currentLayoutItem.MatchingRenderedItem == null)
                {
                    AddNewChildLayoutItem(currentLayoutItem);
                }
                else
                {
                    UpdateExistingChildLayoutItem(currentLayoutItem, resolvedType);
                }
            }
        }

        /// <summary>
        /// Row breaks go through AddNewRowBreak; column breaks and separators both become a
        /// column-type UidBreak; anything else gets a view created by the view model.
        /// </summary>
        void AddNewChildLayoutItem(LayoutUpdateItem layoutUpdateItem)
        {
            var newLayoutItem = layoutUpdateItem.NewLayoutItem;
            var resolvedType = ResolveLayoutUpdateItem(layoutUpdateItem, _viewModel);
            var nodePath = NodePathOfLayoutItem(newLayoutItem);

            if (newLayoutItem is RowBreakT)
            {
                AddNewRowBreak();
            }
            else if (newLayoutItem is ColumnBreakT || newLayoutItem is SeparatorT)
            {
                _layoutItemsToRender.Add(new LayoutItemToRender(new UidBreak { Type = BreakType.ColumnBreak }));
            }
            else
            {
                CreateAndAddLayoutItemToRender(layoutUpdateItem, newLayoutItem, nodePath, resolvedType);
            }
        }

        /// <summary>
        /// Returns null for anything that is not a menu reference, or when the rendering option
        /// forbids rendering. For example, a Page reference inside a page context with GroupNesting
        /// 1 and MaximumGroupNesting 2 becomes InfoGroup; with GroupNesting 2 it becomes Panel. A
        /// Window reference in a modal context becomes Panel.
        /// </summary>
        static MenuStyleT? ResolveLayoutUpdateItem(LayoutUpdateItem layoutUpdateItem, IMenuLayoutViewModel viewModel)
        {
            var menuReference = layoutUpdateItem.NewLayoutItem as MenuReferenceT;

            if (menuReference == null)
            {
                return null;
            }

            var context = viewModel.LayoutContext;
            var style = viewModel.RenderedMenuStyle;

            // An empty nullable here means the reference gives no style of its own.
            var styleFromReference = menuReference.StyleSpecified ? menuReference.Style : new MenuStyleT?();
            var defaultMenuStyle = viewModel.GetDefaultChildMenuStyle(style, true);
            var renderingOption = viewModel.GetChildMenuRenderingOption(style, styleFromReference);
            var actualStyle = ResolveStyle(renderingOption, styleFromReference, defaultMenuStyle);

            if (!actualStyle.HasValue)
            {
                return null;
            }

            switch (actualStyle.Value)
            {
                case MenuStyleT.Tabsheet:
                case MenuStyleT.Table:
                case MenuStyleT.Toolbar:
                case MenuStyleT.Panel:
                    return actualStyle.Value;

                case MenuStyleT.Window:
                    return context.IsModal ? MenuStyleT.Panel : MenuStyleT.Window;

                case MenuStyleT.Page:
                    // A page cannot open directly inside a page or a group; it is downgraded to an
                    // InfoGroup while nesting allows, otherwise to a Panel.
                    if (context.IsPage || context.GroupNesting > 0)
                    {
                        return context.GroupNesting < viewModel.LayoutSettings.MaximumGroupNesting ? MenuStyleT.InfoGroup : MenuStyleT.Panel;
                    }
                    return MenuStyleT.Page;

                case MenuStyleT.InfoGroup:
                case MenuStyleT.TabGroup:
                case MenuStyleT.PageGroup:
                case MenuStyleT.TableGroup:
                    // Group styles past the maximum nesting depth fall back to Panel.
                    return context.GroupNesting < viewModel.LayoutSettings.MaximumGroupNesting ? actualStyle : MenuStyleT.Panel;
            }

            // A resolved style not listed above yields null.
            return null;
        }

        /// <summary>
        /// The parameter named actualStyle receives the reference's own style, which may be null. A
        /// rendering option not listed returns null, the same as RenderNotAllowed.
        /// </summary>
        static MenuStyleT? ResolveStyle(RenderingOption renderingOption, MenuStyleT? actualStyle, MenuStyleT defaultMenuStyle)
        {
            switch (renderingOption)
            {
                case RenderingOption.RenderAccordingToReference:
                    return actualStyle;

                case RenderingOption.RenderAccordingToDestination:
                    return defaultMenuStyle;

                case RenderingOption.RenderInline:
                    return MenuStyleT.Panel;

                case RenderingOption.RenderModal:
                case RenderingOption.RenderInWindow:
                    return MenuStyleT.Window;

                case RenderingOption.RenderNotAllowed:
                    return null;
            }

            return null;
        }

        /// <summary>
        /// A row break is added only when the list is non-empty and its last item is not already a
        /// row break, so leading and repeated row breaks are dropped: [RowBreak, X, RowBreak,
        /// RowBreak] gives [X, RowBreak].
        /// </summary>
        void AddNewRowBreak()
        {
            if (_layoutItemsToRender.Count > 0)
            {
                var previousItem = _layoutItemsToRender[_layoutItemsToRender.Count - 1].View as UidBreak;

                if (previousItem == null || previousItem.Type != BreakType.RowBreak)
                {
                    _layoutItemsToRender.Add(new LayoutItemToRender(new UidBreak { Type = BreakType.RowBreak }));
                }
            }
        }

        /// <summary>
        /// CreateChildViewModelAndView has three outcomes here: with a view, the item is rendered
        /// and sized; with neither a view nor a view model, it is traced as not allowed in this
        /// context; with a view model but no view, an error is traced. Nothing is added in the last
        /// two cases.
        /// </summary>
        void CreateAndAddLayoutItemToRender(LayoutUpdateItem layoutUpdateItem, object newLayoutItem, string nodePath, MenuStyleT? resolvedType)
        {
            ViewModelBase viewModel;
            UIElement view;
            _viewModel.CreateChildViewModelAndView(newLayoutItem, nodePath, resolvedType, out viewModel, out view);

            // Note that the viewModel can be null if a layout item of the following type is added: IMenusReferenceT, IButtonEventT, IValueReferenceT or DiaplayHint.
            // That's fine as long as there is no view created for the layout item (as it's not visible).

            if (view != null)
            {
                var layoutItemToRender = new LayoutItemToRender(nodePath, resolvedType, layoutUpdateItem.MatchingRenderedItem, viewModel, view);
                _layoutItemsToRender.Add(layoutItemToRender);

                // Sizes are set on the view after it is in the list; this does not affect list
                // order.
                SetUidSizes(view, newLayoutItem, resolvedType);
            }
            else if (viewModel == null)
            {
                _viewModel.Trace(TraceEventTypes.Information, "The layout item {0} is not allowed in the current context(" +

                            "IsModal:{1} " +
                            "IsPage:{2} " +
                            "GroupNesting:{3} " +
                            "IsMethodUi:{4})",
                            newLayoutItem.GetType(),
                            _viewModel.LayoutContext.IsModal,
                            _viewModel.LayoutContext.IsPage,
                            _viewModel.LayoutContext.GroupNesting,
                            _viewModel.LayoutContext.IsMethodUi);

            }
            else
            {
                _viewModel.Trace(TraceEventTypes.Error, "Unexpected error occured while creating view for: {0}", newLayoutItem.GetType());
            }
        }

        /// <summary>
        /// Cases are checked in order: the container styles Tabsheet, Window, Panel and Toolbar
        /// come first, then images, actions, plugins and strings, then sizeable elements. Anything
        /// else gets null width and height.
        /// </summary>
        static void SetUidSizes(UIElement view, object newLayoutItem, MenuStyleT? resolvedType)
        {
            if (resolvedType.HasValue && (resolvedType == MenuStyleT.Tabsheet || resolvedType == MenuStyleT.Window || resolvedType == MenuStyleT.Panel || resolvedType == MenuStyleT.Toolbar))
            {
                UidPanel.SetUidWidth(view, UidSize.XX_SMALL);
                UidPanel.SetUidHeight(view, null);
            }
            else if (newLayoutItem is ImageT)
            {
                var image = (ImageT)newLayoutItem;
                // Inline images get a fixed small width; other images get a null width.
                UidPanel.SetUidWidth(view, image.Inline ? UidSize.XXX_SMALLL : (UidSize?)null);
                UidPanel.SetUidHeight(view, null);
            }
            else if (newLayoutItem is ActionT || newLayoutItem is PluginT || newLayoutItem is string)
            {
                UidPanel.SetUidWidth(view, UidSize.XX_SMALL);
                UidPanel.SetUidHeight(view, null);
            }
            else if (newLayoutItem is UiElementSizeableT)
            {
                var uiElementSizeable = (UiElementSizeableT)newLayoutItem;



                var parameter = uiElementSizeable as ParameterT;
                // A parameter templated as a bit enumeration list gets the smallest height only
                // when it has exactly one bit item and no label; its width still follows the
                // sizeable-element rules.
                if (parameter != null && parameter.UITemplate != null && parameter.UITemplate.Item is BitEnumerationItemListT)
                {
                    if (((BitEnumerationItemListT)parameter.UITemplate.Item).BitEnumerationItem != null && ((BitEnumerationItemListT)parameter.UITemplate.Item).BitEnumerationItem.Length == 1 && !parameter.DisplayLabel)
                    {
                        UidPanel.SetUidHeight(view, UidSize.XXX_SMALLL);
                    }
                    else
                    {
                        UidPanel.SetUidHeight(view, null);
                    }
                    UidPanel.SetUidWidth(view, UidWidthForSizeableElement(uiElementSizeable));
                }
                else
                {
                    UidPanel.SetUidWidth(view, UidWidthForSizeableElement(uiElementSizeable));
                    UidPanel.SetUidHeight(view, UidHeightForSizeableElement(uiElementSizeable));
                }

            }
            else
            {
                UidPanel.SetUidWidth(view, null);
                UidPanel.SetUidHeight(view, null);
            }
        }

        /// <summary>
        /// When no width is specified, parameters default to X_SMALL and other sizeable elements to
        /// MEDIUM.
        /// </summary>
        internal static UidSize UidWidthForSizeableElement(UiElementSizeableT uiElementSizeable)
        {
            if (!uiElementSizeable.WidthSpecified)
            {
                if (uiElementSizeable is ParameterT)
                {
                    return UidSize.X_SMALL;
                }

                return UidSize.MEDIUM;
            }

            return UidSizeFromSizeT(uiElementSizeable.Width);
        }

        /// <summary>
        /// When no height is specified, parameters default to the smallest height and other
        /// sizeable elements to MEDIUM.
        /// </summary>
        internal static UidSize UidHeightForSizeableElement(UiElementSizeableT uiElementSizeable)
        {
            if (!uiElementSizeable.HeightSpecified)
            {
                if (uiElementSizeable is ParameterT)
                {
                    return UidSize.XXX_SMALLL;
                }

                return UidSize.MEDIUM;
            }

            return UidSizeFromSizeT(uiElementSizeable.Height);
        }

        /// <summary>
        /// Maps each SizeT to the UidSize of the same rank; any value not listed falls back to
        /// MEDIUM.
        /// </summary>
        internal static UidSize UidSizeFromSizeT(SizeT size)
        {
            switch (size)
            {
                case SizeT.XXXSmall:
                    return UidSize.XXX_SMALLL;

                case SizeT.XXSmall:
                    return UidSize.XX_SMALL;

                case SizeT.XSmall:
                    return UidSize.X_SMALL;

                case SizeT.Small:
                    return UidSize.SMALL;

                case SizeT.Medium:
                    return UidSize.MEDIUM;

                case SizeT.Large:
                    return UidSize.LARGE;

                case SizeT.XLarge:
                    return UidSize.X_LARGE;

                case SizeT.XXLarge:
                    return UidSize.XX_LARGE;

                default:
                    return UidSize.MEDIUM;
            }
        }

        /// <summary>
        /// Reuses the prior view and view model, giving the view model the new layout item. The
        /// type the item was first rendered as is kept even when the new resolution differs, so a
        /// style change never re-creates an existing view; sizes are recomputed against that kept
        /// type.
        /// </summary>
        void UpdateExistingChildLayoutItem(LayoutUpdateItem layoutUpdateItem, MenuStyleT? resolvedType)
        {
            var renderedItem = layoutUpdateItem.MatchingRenderedItem;

            var newLayoutItem = layoutUpdateItem.NewLayoutItem;
            var nodePath = NodePathOfLayoutItem(newLayoutItem);

            var viewModel = renderedItem.ViewModel;
            var view = renderedItem.View;

            if (viewModel != null)
            {
                viewModel.UpdateLayoutAndRaiseLayoutUpdatedEvent(newLayoutItem);
            }

            // On a mismatch the error is only traced; the list entry below still uses the old
            // RenderedAsType.
            if (resolvedType != renderedItem.RenderedAsType)
            {
                _viewModel.Trace(TraceEventTypes.Error, "Layout update for '{0}' is resolved to invalid menu style and new menu style is ignored. Expcected: {1}. Actual {2}.", nodePath, layoutUpdateItem.RenderableType, resolvedType);
            }

            SetUidSizes(view, newLayoutItem, renderedItem.RenderedAsType);

            _layoutItemsToRender.Add(new LayoutItemToRender(nodePath, renderedItem.RenderedAsType, layoutUpdateItem.MatchingRenderedItem, viewModel, view));
        }

        protected override LayoutItemToRender GetNextLayoutItemToRender()
        {
            // Returns null once every item in _layoutItemsToRender has been handed out.
            if (!_layoutItemsToRenderEnumerator.MoveNext())
            {
                return null;
            }

            return _layoutItemsToRenderEnumerator.Current;
        }

        /// <summary>
        /// Besides returning the next prior item, this adopts that item's parent tab as _currentTab
        /// when no tab is current and the item was rendered as a Page. A tab is adopted only if it
        /// is not already in _renderedTabs, and the position inside it restarts at 0.
        /// </summary>
        protected override RenderedItem GetNextItemRenderedInPriorLayoutUpdates()
        {
            if (!_itemsRenderedInPriorLayoutUpdatesEnumerator.MoveNext())
            {
                // Nulling the enumerator tells RenderItem that no prior item is current any more.
                _itemsRenderedInPriorLayoutUpdatesEnumerator = null;
                return null;
            }

            var renderedItem = _itemsRenderedInPriorLayoutUpdatesEnumerator.Current;

            if (_currentTab == null && renderedItem.RenderedAsType == MenuStyleT.Page)
            {
                var frameworkElement = renderedItem.View as FrameworkElement;
                if (frameworkElement != null)
                {
                    var tabView = frameworkElement.Parent as ITabView;
                    if (!_renderedTabs.Contains(tabView))
                    {
                        _renderedTabs.Add(tabView);
                        _currentTab = tabView;
                        _currentIndexInCurrentTab = 0;
                    }
                }
            }

            return renderedItem;
        }

        /// <summary>
        /// Page items go into a tab through RenderPage. A non-page item is always inserted into the
        /// panel at indexOfNextLayoutItem. The tab state is kept only while the current prior item
        /// is untyped or a Page and no page has yet been placed in the current tab; otherwise the
        /// tab is cleared, so the next page opens a new tab.
        /// </summary>
        protected override void RenderItem(LayoutItemToRender currentLayoutItem, ref int indexOfNextLayoutItem)
        {
            if (currentLayoutItem.ResolvedType == MenuStyleT.Page)
            {
                RenderPage(currentLayoutItem, ref indexOfNextLayoutItem);
            }
            else if (_itemsRenderedInPriorLayoutUpdatesEnumerator != null && (_itemsRenderedInPriorLayoutUpdatesEnumerator.Current.RenderedAsType == null || _itemsRenderedInPriorLayoutUpdatesEnumerator.Current.RenderedAsType == MenuStyleT.Page) && _currentIndexInCurrentTab <= 0)
            {
                _panel.Children.Insert(indexOfNextLayoutItem++, currentLayoutItem.View);
            }
            else
            {
                _currentTab = null;
                _currentIndexInCurrentTab = 0;

                _panel.Children.Insert(indexOfNextLayoutItem++, currentLayoutItem.View);
            }

            var integratedUidLayout = currentLayoutItem.View as IIntegratedUidLayout;
            if (integratedUidLayout != null)
            {
                // This handler is detached in RemoveItemRenderedInPriorLayoutUpdate only when the
                // view is also being disposed.
                integratedUidLayout.ColumnCountChanged += ColumnCountOfIntegratedUidChanged;
            }
        }

        /// <summary>
        /// The first page after a non-page item creates a tab and inserts it into the panel,
        /// advancing the panel index once for the whole tab; later pages go inside the tab.
        /// Example: three consecutive pages starting at panel index 4 give one tab at index 4,
        /// pages at tab positions 0, 1 and 2, and a next panel index of 5. If no tab can be
        /// created, the page is not shown.
        /// </summary>
        void RenderPage(LayoutItemToRender currentLayoutItem, ref int indexOfNextLayoutItem)
        {
            if (_currentTab == null)
            {
                _currentTab = CreateTabView();

                if (_currentTab == null)
                {
                    return;
                }

                var currentTabAsFrameworkElement = _currentTab as FrameworkElement;

                if (currentTabAsFrameworkElement == null)
                {
                    return;
                }

                _renderedTabs.Add(_currentTab);

                _panel.Children.Insert(indexOfNextLayoutItem++, currentTabAsFrameworkElement);
            }

            // Removing before inserting lets a page already in this tab move to its new position
            // instead of being added twice.
            if (_currentTab.Contains(currentLayoutItem.View))
            {
                _currentTab.Remove(currentLayoutItem.View);
            }

            _currentTab.Insert(_currentIndexInCurrentTab++, currentLayoutItem.View);
        }

        /// <summary>
        /// A page view is removed from the current tab when it is there, otherwise from whatever
        /// tab holds it; a tab left empty is taken out of the panel. Other views are removed from
        /// the panel directly. The view and view model are disposed only when the flag is set.
        /// </summary>
        protected override void RemoveItemRenderedInPriorLayoutUpdate(RenderedItem currentRenderedItem, bool disposeViewModelAndView)
        {
            var integratedUidLayout = currentRenderedItem.View as IIntegratedUidLayout;
            if (disposeViewModelAndView && integratedUidLayout != null)
            {
                integratedUidLayout.ColumnCountChanged -= ColumnCountOfIntegratedUidChanged;
            }

            if (currentRenderedItem.RenderedAsType == MenuStyleT.Page)
            {
                if (_currentTab == null || !_currentTab.Contains(currentRenderedItem.View))
                {
                    RemoveCurrentPageFromTab(currentRenderedItem);
                }
                else
                {
                    _currentTab.Remove(currentRenderedItem.View);

                    // Clearing _currentTab after the empty tab is removed makes the next page
                    // create a new tab instead of using the detached one.
                    if (_currentTab.Count == 0)
                    {
                        RemoveTabViewFromPanel(_currentTab);
                        _currentTab = null;
                    }
                }
            }
            else
            {
                _panel.Children.Remove(currentRenderedItem.View);
            }

            if (disposeViewModelAndView)
            {
                _viewModel.DisposeObject(currentRenderedItem.View);
                _viewModel.DisposeObject(currentRenderedItem.ViewModel);
            }
        }

        /// <summary>
        /// Keeps a prior item in the output in order. With no current tab, a page is detached from
        /// its old tab and placed first in a new tab. With a current tab that does not hold it, the
        /// page is moved into that tab at the current position. A non-page item ends the current
        /// tab and is inserted only if the panel does not already contain it.
        /// </summary>
        protected override void AdjustItemRenderedInPriorLayoutUpdate(RenderedItem currentRenderedItem, ref int indexOfNextLayoutItem)
        {
            if (currentRenderedItem.RenderedAsType == MenuStyleT.Page)
            {
                if (_currentTab == null)
                {
                    if (!RemoveCurrentPageFromTab(currentRenderedItem))
                    {
                        return;
                    }

                    _currentIndexInCurrentTab = 0;

                    if (!RenderPageInNewTab(currentRenderedItem, indexOfNextLayoutItem))
                    {
                        return;
                    }
                }
                else if (!_currentTab.Contains(currentRenderedItem.View))
                {
                    if (!RemoveCurrentPageFromTab(currentRenderedItem))
                    {
                        return;
                    }

                    _currentTab.Insert(_currentIndexInCurrentTab, currentRenderedItem.View);
                }

                // The panel index advances only for the first page in a tab, because the tab fills
                // a single panel slot: pages at tab positions 0, 1 and 2 advance the panel index
                // once.
                if (_currentIndexInCurrentTab == 0)
                {
                    indexOfNextLayoutItem++;
                }

                _currentIndexInCurrentTab++;
            }
            else
            {
                _currentTab = null;
                _currentIndexInCurrentTab = 0;
                if (!_panel.Children.Contains(currentRenderedItem.View))
                {
                    _panel.Children.Insert(indexOfNextLayoutItem, currentRenderedItem.View);
                }
                // The index advances even when the view was already present, so the next item goes
                // after it.
                indexOfNextLayoutItem++;
            }
        }

        /// <summary>
        /// indexOfNextLayoutItem is passed by value; the caller advances it afterwards, since
        /// _currentIndexInCurrentTab is 0 at that point. Returns false when no usable tab could be
        /// created, leaving the page unplaced.
        /// </summary>
        bool RenderPageInNewTab(RenderedItem currentRenderedItem, int indexOfNextLayoutItem)
        {
            _currentTab = CreateTabView();

            if (_currentTab == null)
            {
                return false;
            }

            var currentTabAsFrameworkElement = _currentTab as FrameworkElement;

            if (currentTabAsFrameworkElement == null)
            {
                return false;
            }

            _renderedTabs.Add(_currentTab);

            _panel.Children.Insert(indexOfNextLayoutItem, currentTabAsFrameworkElement);

            _currentTab.Insert(_currentIndexInCurrentTab, currentRenderedItem.View);

            return true;
        }

        /// <summary>
        /// Returns false only when the view is not a FrameworkElement. Returns true when the view
        /// has no tab parent, since there is nothing to detach, and also after detaching it; a tab
        /// left empty is removed from the panel.
        /// </summary>
        bool RemoveCurrentPageFromTab(RenderedItem currentRenderedItem)
        {
            var renderedTab = currentRenderedItem.View as FrameworkElement;

            if (renderedTab == null)
            {
                return false;
            }

            var tabView = renderedTab.Parent as ITabView;

            if (tabView == null)
            {
                return true;
            }

            if (tabView.Contains(renderedTab))
            {
                tabView.Remove(renderedTab);

                if (tabView.Count <= 0)
                {
                    RemoveTabViewFromPanel(tabView);
                }
            }

            return true;
        }

        /// <summary>
        /// Every tab created here is subscribed to ColumnCountChanged; RemoveTabViewFromPanel
        /// removes that subscription.
        /// </summary>
        ITabView CreateTabView()
        {
            var newTabView = _viewModel.CreateTabView(_viewModel.LayoutSettings);

            if (newTabView == null)
            {
                return null;
            }

            var integratedUidLayout = newTabView as IIntegratedUidLayout;
            if (integratedUidLayout != null)
            {
                integratedUidLayout.ColumnCountChanged += ColumnCountOfIntegratedUidChanged;
            }

            return newTabView;
        }

        void RemoveTabViewFromPanel(ITabView tabView)
        {
            // Tabs reach the panel only after passing the FrameworkElement check in RenderPage or
            // RenderPageInNewTab, which this cast relies on.
            _panel.Children.Remove((UIElement)tabView);

            var tabAsIntegratedUidLayout = tabView as IIntegratedUidLayout;
            if (tabAsIntegratedUidLayout != null)
            {
                tabAsIntegratedUidLayout.ColumnCountChanged -= ColumnCountOfIntegratedUidChanged;
            }
        }

        void ColumnCountOfIntegratedUidChanged(object sender, EventArgs e)
        {
            // BeginInvoke queues the measure invalidation on the panel's dispatcher instead of
            // running it inside the event.
            _panel.Dispatcher.BeginInvoke(new Action(() => _panel.InvalidateMeasure()));
        }
    }
}
