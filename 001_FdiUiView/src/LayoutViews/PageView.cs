/*
 * Hosts one page view model as a WPF tab: the header text, tooltip and enabled state are bound to
 * the view model, and the content is a UidPanel whose column width comes from the layout settings.
 * Whenever the view model raises LayoutUpdated, the panel's children are rebuilt. A
 * LayoutUpdateHandler is given the items rendered last time, and the set it returns is kept for
 * the next update. Visibility changes in the view model are copied onto the tab and the panel, and
 * they also drive the parent TabControl's visibility and selection. Selection events are passed on
 * to the view model, and Dispose detaches both subscriptions and disposes every rendered view and
 * view model through the view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Fdi.Ui.View.Controls;
using Fdi.Ui.ViewModel;

namespace Fdi.Ui.View.LayoutViews
{
    using Fdi.Ui.View.Charts;
    internal sealed class PageView : TabItem, IDisposable
    {
        #region Fields
        private readonly IPageViewModel _viewModel;
        private readonly UidPanel _uidPanel;
        /// <summary>
        /// The items currently shown in the panel, each pairing a view with its view model. It is
        /// null only after Dispose.
        /// </summary>
        private IEnumerable<LayoutUpdateHandlerBase.RenderedItem> _renderedItems;
        /// <summary>
        /// The handler is kept in a field so that Dispose can unsubscribe the same delegate
        /// instance. An inline lambda could not be removed later.
        /// </summary>
        private EventHandler _layoutUpdatedEventHandler;
        private bool _disposed;
        #endregion
        #region Construction & Destruction
        public PageView(IPageViewModel viewModel)
        {
            // Hack: WPF 4.0 sets the default sytle in the constructor of TabItem where Resource
            // can't be found since viewModel._settings is null as the visual tree isn't constructed yet.
            // So override the style again here.
            SetResourceReference(StyleProperty, typeof(TabItem));

            _viewModel = viewModel;

            //Make PageView subscribe to the LayoutUpdated event
            _layoutUpdatedEventHandler = (sender, args) => ProcessLayoutUpdate();
            viewModel.LayoutUpdated += _layoutUpdatedEventHandler;

            // Rendered items are the items which are currently in view, corresponding to
            // the those which are represented in viewmodel's current layout
            _renderedItems = new LayoutUpdateHandlerBase.RenderedItem[]{};

            // The header binding on "Label", the IsEnabled binding and UpdateTabVisibility in
            // sibling pages all resolve through this DataContext.
            DataContext = viewModel;
            var settings = viewModel.LayoutSettings;

            var header = new TextBlock
            {
                Padding = new Thickness(0),
                VerticalAlignment = VerticalAlignment.Center,
                FontWeight = FontWeights.SemiBold,
                TextTrimming = TextTrimming.CharacterEllipsis
            };

            header.SetBinding(TextBlock.TextProperty, "Label");

            // Setup the tool tip
            var toolTip = new CustomToolTip();
            // A binding with a Source and no Path gives the whole view model as the tooltip
            // content.
            toolTip.SetBinding(ContentControl.ContentProperty, new Binding { Source = viewModel });
            ToolTipService.SetToolTip(header, toolTip);
            // Lets the tooltip still appear when the IsEnabled binding disables the tab.
            header.SetValue(ToolTipService.ShowOnDisabledProperty, true);

            //Setup the data that should be displayed
            Header = header;
            SetBinding(IsEnabledProperty, "IsEnabled");

            // In case the page visibility changes, the tab control must be updated manually
            _viewModel.PropertyChanged += ViewModelOnPropertyChanged;

            // Deeper pages get narrower extra space. For example, MinimumColumnWidth 200,
            // HorizontalSpaceOfGroupFrame 10, MaximumGroupNesting 3 and GroupNesting 1 give 200 +
            // 10 * (3 - 1) = 220.
            _uidPanel =
                new UidPanel(settings)
                    {
                        ColumnWidth =
                            settings.MinimumColumnWidth +
                            settings.HorizontalSpaceOfGroupFrame *
                            (settings.MaximumGroupNesting - viewModel.LayoutContext.GroupNesting)
                    };

            Content = _uidPanel;
            MinHeight = 28;
            OverridesDefaultStyle = true;
        }
        #endregion
        #region Overrides
        protected override void OnSelected(RoutedEventArgs e)
        {
            base.OnSelected(e);
            // The base selection handling still runs after disposal, but the view model is no
            // longer notified.
            if (_disposed) return;
            _viewModel.PageSelected();
        }

        protected override void OnUnselected(RoutedEventArgs e)
        {
            base.OnUnselected(e);
            if (_disposed) return;
            _viewModel.PageUnselected();
        }
        #endregion
        #region IDisposable Members

        public void Dispose()
        {
            // Repeated calls do nothing after the first.
            if (_disposed) return;
            _disposed = true;
            _viewModel.PropertyChanged -= ViewModelOnPropertyChanged;
            if (_layoutUpdatedEventHandler != null)
            {
                _viewModel.LayoutUpdated -= _layoutUpdatedEventHandler;
                _layoutUpdatedEventHandler = null;
            }
            // The views are detached from the panel before their views and view models are
            // disposed.
            _uidPanel.Children.Clear();
            var renderedItemsToDispose = _renderedItems;
            _renderedItems = null;
            if (renderedItemsToDispose != null)
            {
                foreach (var renderedItem in renderedItemsToDispose)
                {
                    _viewModel.DisposeObject(renderedItem.View);
                    _viewModel.DisposeObject(renderedItem.ViewModel);
                }
            }
        }

        #endregion
        #region Methods
        private void ProcessLayoutUpdate()
        {
            // Without a current layout, the previously rendered items are left exactly as they
            // are.
            if (_viewModel.CurrentLayout == null || _disposed) return;
            // A new handler is built for each update and diffs the new layout against the prior
            // rendered items. Its result becomes the baseline for the next update.
            var layoutUpdateHandler = new LayoutUpdateHandler(_uidPanel, _viewModel, _renderedItems);
            _renderedItems = layoutUpdateHandler.Execute();
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the "Visibility" property is handled; every other change is ignored.
            if (e.PropertyName == "Visibility")
            {
                Visibility = _viewModel.Visibility;
                _uidPanel.Visibility = _viewModel.Visibility;

                TabControl tabControl = Parent as TabControl;
                // A page that is not hosted directly in a TabControl only updates its own
                // visibility and the panel's.
                if (tabControl == null) return;
                UpdateTabVisibility(tabControl);
                // A selected page that becomes hidden gives up the selection to another visible
                // page. With one item or fewer there is nothing to move to, and when no other page
                // is visible the selection stays.
                if (tabControl.SelectedItem == this && _viewModel.Visibility == Visibility.Hidden)
                {
                    if (tabControl.Items.Count <= 1) return;
                    PageView next = FindNextPageToSelect(tabControl);
                    if (next != null) tabControl.SelectedItem = next;
                }

                if (_viewModel.Visibility == Visibility.Visible)
                {
                    //if no visible page is selected, or it's the first (==only) visible page, select it
                    if (!IsSelectedPageVisible(tabControl) || tabControl.Items.Count == 1)
                    {
                        tabControl.SelectedItem = this;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the visibility of the tab control appropriately - set to hidden when there are no visible tab items
        /// </summary>
        /// <param name="tabControl"></param>
        private void UpdateTabVisibility(TabControl tabControl)
        {
            // The tab control stays visible as soon as one page's view model is Visible. If none
            // is, including when there are no pages, it is set to Hidden.
            var tabItems = tabControl.Items.OfType<PageView>();
            foreach (PageView item in tabItems)
            {
                IPageViewModel pageFlowContent = item.DataContext as IPageViewModel;
                if (pageFlowContent != null)
                {
                    if (pageFlowContent.Visibility == Visibility.Visible)
                    {
                        tabControl.Visibility = Visibility.Visible;
                        return;
                    }
                }
            }

            tabControl.Visibility = Visibility.Hidden;
        }

        private PageView FindNextPageToSelect(TabControl tabControl)
        {
            // Pages to the right are searched first, then those to the left. For example, with
            // pages A, B, C, D and this page B at index 1, the order is C, D, A. The method
            // returns null when none of them is visible.
            var currentPageIndex = tabControl.Items.IndexOf(this);
            var tabPages = tabControl.Items.OfType<PageView>();
            var pagesToTheLeft = tabPages.Take(currentPageIndex);
            var pagesToRight = tabPages.Skip(currentPageIndex + 1);
            var allPagesInPriority = pagesToRight.Concat(pagesToTheLeft);
            var firstVisiblePage =
                allPagesInPriority.FirstOrDefault(
                    x => x.DataContext is IPageViewModel && ((IPageViewModel) x.DataContext).Visibility == Visibility.Visible);
            return firstVisiblePage;
        }

        private bool IsSelectedPageVisible(TabControl tabControl)
        {
            // Returns false when nothing is selected or when the selection is not a PageView with
            // an IPageViewModel.
            var selectedPage = tabControl.SelectedItem as PageView;
            if (selectedPage != null)
            {
                var pageVM = selectedPage.DataContext as IPageViewModel;
                if (pageVM != null) return pageVM.Visibility == Visibility.Visible;
            }

            return false;
        }

        #endregion
        #region Internal properties
        internal Int32 ColumnCount
        {
            get { return _uidPanel.ColumnCount; }
        }
        /// <summary>
        /// Subscriptions are forwarded, so handlers attach directly to the UidPanel's event.
        /// </summary>
        internal event EventHandler ColumnCountChanged
        {
            add
            {
                _uidPanel.ColumnCountChanged += value;
            }
            remove
            {
                _uidPanel.ColumnCountChanged -= value;
            }
        }
        #endregion
    }
}
