/*
 * Shows a group of layout items inside a group box whose header is the view model's label with a
 * tooltip. Visibility and enablement are bound to the view model. The group's child items live in
 * a UidPanel. Each LayoutUpdated event from the view model runs a new LayoutUpdateHandler, which
 * takes the items rendered by the previous update and returns the items for the next one. Dispose
 * unsubscribes from LayoutUpdated, clears the panel and disposes each rendered view and view model
 * through the view model. The panel's column count and its change event are exposed through
 * IIntegratedUidLayout.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Fdi.Ui.View.Controls;
using Fdi.Ui.ViewModel;

namespace Fdi.Ui.View.LayoutViews
{
    using Fdi.Ui.View.Charts;
    internal sealed class GroupView : GroupBox, IDisposable, IIntegratedUidLayout
    {
        private readonly IMenuLayoutViewModel _viewModel;
        private readonly UidPanel _uidPanel;

        /// <summary>
        /// Starts as an empty array, so the first update has nothing to match against; Dispose sets
        /// it to null.
        /// </summary>
        private IEnumerable<LayoutUpdateHandlerBase.RenderedItem> _renderedItems;
        private bool _disposed;
        /// <summary>
        /// Held in a field so Dispose can unsubscribe this same delegate instance.
        /// </summary>
        private EventHandler _layoutUpdatedEventHandler;

        public GroupView(IMenuLayoutViewModel viewModel)
        {
            SetResourceReference(FrameworkElement.StyleProperty, typeof(GroupBox));
            _viewModel = viewModel;

            _layoutUpdatedEventHandler = (sender, args) => 
            {
                ProcessLayoutUpdate();
            };
            viewModel.LayoutUpdated += _layoutUpdatedEventHandler;
            _renderedItems = new LayoutUpdateHandlerBase.RenderedItem[0];
            
            DataContext = viewModel;

            var headerText = new TextBlock
            {
                Padding = new Thickness(0),
                VerticalAlignment = VerticalAlignment.Center,
                FontWeight = FontWeights.SemiBold,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            headerText.SetBinding(TextBlock.TextProperty, "Label");
            var toolTip = new CustomToolTip();
            // The tooltip's content is bound directly to the view model through Source, not
            // through DataContext.
            toolTip.SetBinding(ContentProperty, new Binding { Source = viewModel });

            ToolTipService.SetToolTip(headerText, toolTip);
            // Lets the tooltip appear even while the group is disabled by the IsEnabled binding.
            headerText.SetValue(ToolTipService.ShowOnDisabledProperty, true);

            Header = headerText;

            SetBinding(VisibilityProperty, "Visibility");
            SetBinding(IsEnabledProperty, "IsEnabled");

            var layoutSettings = viewModel.LayoutSettings;

            // Shallower groups get wider columns, by one frame allowance per remaining nesting
            // level. For example, MinimumColumnWidth 200, HorizontalSpaceOfGroupFrame 10,
            // MaximumGroupNesting 3 and GroupNesting 1 give 200 + 10 * 2 = 220.
            _uidPanel = new UidPanel(layoutSettings) 
            { 
                ColumnWidth = layoutSettings.MinimumColumnWidth + layoutSettings.HorizontalSpaceOfGroupFrame * (layoutSettings.MaximumGroupNesting - viewModel.LayoutContext.GroupNesting) 
            };
            Content = _uidPanel;

            var bottomPadding = 0.0;
            var topPadding = 0.0;
            // Only the part of HeightUnit above 22.96 becomes padding, split evenly. For example,
            // 26 gives 1.52 at the top and 1.52 at the bottom; 20 gives no padding.
            if (layoutSettings.HeightUnit > 22.96)
            {
                bottomPadding = topPadding = (layoutSettings.HeightUnit - 22.96) / 2;
            }

            Padding = new Thickness(0, topPadding, 0, bottomPadding);
            FontFamily = new FontFamily("Calibre");
            FontSize = 12.0;
        }

        public void Dispose()
        {
            // Repeated calls return here, so views and view models are disposed only once.
            if (_disposed)
            {
                return;
            }

            _disposed = true;

            if (_layoutUpdatedEventHandler != null)
            {
                _viewModel.LayoutUpdated -= _layoutUpdatedEventHandler;
                _layoutUpdatedEventHandler = null;
            }
            
            _uidPanel.Children.Clear();

            // The field is cleared before the loop. Because _disposed is already set,
            // ProcessLayoutUpdate returns early and never reads the null.
            var renderedItems = _renderedItems;
            _renderedItems = null;

            if (renderedItems == null)
            {
                return;
            }

            foreach (var renderedItem in renderedItems)
            {
                _viewModel.DisposeObject(renderedItem.View);
                _viewModel.DisposeObject(renderedItem.ViewModel);
            }
        }

        /// <summary>
        /// Does nothing once disposed or while there is no current layout. Otherwise the returned
        /// items replace _renderedItems and become the baseline for the next update.
        /// </summary>
        private void ProcessLayoutUpdate()
        {
            if (_viewModel.CurrentLayout == null || _disposed)
            {
                return;
            }
            var layoutUpdateHandler = new LayoutUpdateHandler(_uidPanel, _viewModel, _renderedItems);
            _renderedItems = layoutUpdateHandler.Execute();
        }

        /// <summary>
        /// A group never spans a whole row of its parent layout.
        /// </summary>
        bool IIntegratedUidLayout.SpanRow
        {
            get { return false; }
        }

        int? IIntegratedUidLayout.ColumnCount
        {
            get { return _uidPanel.ColumnCount; }
        }

        event EventHandler IIntegratedUidLayout.ColumnCountChanged
        {
            // Subscribers are attached directly to the panel's event, so they receive the panel's
            // column-count changes without a relay.
            add { _uidPanel.ColumnCountChanged += value; }
            remove { _uidPanel.ColumnCountChanged -= value; }
        }
    }
}
