/*
 * Shows a single layout item's view in a scrollable window, inside a UidPanel with gutters on its
 * edges. The constructor creates the view through the view model, adds it to the panel and sets
 * its UidPanel width and height from the layout item. On each LayoutUpdated event the sizes of
 * that same view are recalculated from the view model's current layout item, with panel layouting
 * suppressed. Dispose unsubscribes and clears the panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Fdi.Ui.View.Controls;
using Fdi.Ui.ViewModel;

namespace Fdi.Ui.View.LayoutViews
{
    internal class SingleLayoutItemWindowView : ScrollViewer, IDisposable
    {
        private readonly ISingleLayoutItemWindowViewModel _viewModel;
        private readonly FrameworkElement _singleLayoutItemView;
        private readonly UidPanel _uidPanel;

        private EventHandler _layoutUpdatedEventHandler;
        private bool _disposed;

        public SingleLayoutItemWindowView(ISingleLayoutItemWindowViewModel viewModel)
        {
            _viewModel = viewModel;

            SetResourceReference(FrameworkElement.StyleProperty, typeof(ScrollViewer));

            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;

            var layoutSettings = viewModel.LayoutSettings;
            // The top padding equals the gap between column items.
            Padding = new Thickness(0, _viewModel.LayoutSettings.GapBetweenColumnItems, 0, 0);

            SetBinding(IsEnabledProperty, "IsEnabled");

            // With no enclosing group, the full nesting allowance is added. For example, 200 + 10
            // * 3 = 230.
            _uidPanel = new UidPanel(layoutSettings)
            {
                ColumnWidth = layoutSettings.MinimumColumnWidth + layoutSettings.HorizontalSpaceOfGroupFrame * layoutSettings.MaximumGroupNesting,
                ShowGutterOnEdges = true
            };
            _uidPanel.HorizontalAlignment = layoutSettings.CanvasAlignment;
            Content = _uidPanel;
            ClipToBounds = true;

            // The add and the sizing both run inside the scope returned by SuppressLayouting; the
            // using block ends that scope even on the early return.
            using (_uidPanel.SuppressLayouting())
            {
                _singleLayoutItemView = _viewModel.CreateLayoutItemView();
                if (_singleLayoutItemView == null)
                {
                    _viewModel.Trace(uFDI.Infrastructure.Frame.TraceEventTypes.Critical, "Failed to create view for menu item " + _viewModel.NodePath);
                    // Returning here skips the subscription, so ProcessLayoutUpdate never runs
                    // with a null view and Dispose finds no handler to remove.
                    return;
                }

                _uidPanel.Children.Add(_singleLayoutItemView);
                SetUidSizes(_singleLayoutItemView, _viewModel.LayoutItem);
            }

            _layoutUpdatedEventHandler = (sender, args) =>
            {
                ProcessLayoutUpdate();
            };
            viewModel.LayoutUpdated += _layoutUpdatedEventHandler;
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            if (_layoutUpdatedEventHandler != null)
            {
                _viewModel.LayoutUpdated -= _layoutUpdatedEventHandler;
                _layoutUpdatedEventHandler = null;
            }

            _disposed = true;

            _uidPanel.Children.Clear();
        }

        protected override void OnScrollChanged(ScrollChangedEventArgs e)
        {
            base.OnScrollChanged(e);

            // Only a stretched panel has its measure invalidated, on every scroll change,
            // including viewport size changes.
            if (_viewModel.LayoutSettings.CanvasAlignment == HorizontalAlignment.Stretch)
            {
                _uidPanel.InvalidateMeasure();
            }
        }

        private void ProcessLayoutUpdate()
        {
            using (_uidPanel.SuppressLayouting())
            {
                SetUidSizes(_singleLayoutItemView, _viewModel.LayoutItem);
            }
        }

        /// <summary>
        /// Checks run in order and the first match wins: image, then action, plugin or string, then
        /// anything not sizeable, then a parameter with a bit enumeration template, and finally any
        /// other sizeable element. A null size is also applied as a value.
        /// </summary>
        private static void SetUidSizes(UIElement view, object newLayoutItem)
        {
            var image = newLayoutItem as DataModel.ImageT;
            if (image != null)
            {
                // An inline image gets a width of XXX_SMALLL; other images get a null width.
                UidPanel.SetUidWidth(view, image.Inline ? (UidSize?)UidSize.XXX_SMALLL : null);
                UidPanel.SetUidHeight(view, null);
                return;
            }

            if (newLayoutItem is DataModel.ActionT || newLayoutItem is DataModel.PluginT || newLayoutItem is string)
            {
                UidPanel.SetUidWidth(view, UidSize.XX_SMALL);
                UidPanel.SetUidHeight(view, null);
                return;
            }

            var element = newLayoutItem as DataModel.UiElementSizeableT;
            if (element == null)
            {
                UidPanel.SetUidWidth(view, null);
                UidPanel.SetUidHeight(view, null);
                return;
            }

            DataModel.ParameterT parameter = element as DataModel.ParameterT;
            if (parameter != null && parameter.UITemplate != null && parameter.UITemplate.Item is DataModel.BitEnumerationItemListT)
            {
                // A bit enumeration with exactly one item and no label gets a height of
                // XXX_SMALLL. A null item array or any other count gives a null height, while the
                // width always comes from the shared helper.
                if (((DataModel.BitEnumerationItemListT)parameter.UITemplate.Item).BitEnumerationItem != null && ((DataModel.BitEnumerationItemListT)parameter.UITemplate.Item).BitEnumerationItem.Length == 1 && !parameter.DisplayLabel)
                {
                    UidPanel.SetUidHeight(view, UidSize.XXX_SMALLL);
                }
                else
                {
                    UidPanel.SetUidHeight(view, null);
                }

                UidPanel.SetUidWidth(view, LayoutUpdateHandler.UidWidthForSizeableElement(element));

                return;
            }

            // The general case takes both dimensions from the LayoutUpdateHandler helpers.
            UidPanel.SetUidWidth(view, LayoutUpdateHandler.UidWidthForSizeableElement(element));
            UidPanel.SetUidHeight(view, LayoutUpdateHandler.UidHeightForSizeableElement(element));
        }
    }
}
