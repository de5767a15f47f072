/*
 * Scrollable host for a menu's layout, made of a vertical stack that holds a UidPanel for the
 * items and a zero-size focusable block after it. Each layout update from the view model runs a
 * LayoutUpdateHandler against the panel, passing the items from the previous update and keeping
 * the items it returns. Dispose runs once: it detaches from the view model, empties both panels
 * and hands every rendered view and view model to the view model for disposal. Update events that
 * arrive after disposal are ignored.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Fdi.Ui.DataModel;
using Fdi.Ui.View.Controls;
using Fdi.Ui.ViewModel;

// ReSharper disable once CheckNamespace

namespace Fdi.Ui.View.LayoutViews
{
	internal sealed class UidLayoutView : ScrollViewer, IDisposable
	{
		public UidLayoutView(IMenuLayoutViewModel viewModel)
		{
			SetResourceReference(StyleProperty, typeof(ScrollViewer));

			DataContext = viewModel;
			_viewModel = viewModel;
			_layoutUpdatedEventHandler = (sender, args) => ProcessLayoutUpdate();
			_viewModel.LayoutUpdated += _layoutUpdatedEventHandler;
			_renderedItems = new LayoutUpdateHandlerBase.RenderedItem[0];

			const ScrollBarVisibility visiblityALWAYS = ScrollBarVisibility.Visible;
			VerticalScrollBarVisibility = visiblityALWAYS;
			HorizontalScrollBarVisibility = visiblityALWAYS;
			Padding = new Thickness(0, _viewModel.LayoutSettings.GapBetweenColumnItems, 0, 0);

			DataContext = viewModel;

			SetBinding(IsEnabledProperty, "IsEnabled");
			var settings = viewModel.LayoutSettings;
			// Columns widen by one group frame for each nesting level still available. For
			// example, a minimum width of 200, a frame spacing of 10, a maximum nesting of 3 and a
			// current nesting of 1 give 200 + 10*(3-1) = 220.
			_uidPanel = new UidPanel(settings)
						{
							ColumnWidth = (settings.MinimumColumnWidth +
								(settings.HorizontalSpaceOfGroupFrame*(settings.MaximumGroupNesting - viewModel.LayoutContext.GroupNesting))),
							ShowGutterOnEdges = true,
						};
			_uidPanel.HorizontalAlignment = HorizontalAlignment.Stretch;
			_stackPanel = new StackPanel
						  {
							  Orientation = Orientation.Vertical,
						  };
			_stackPanel.Children.Add(_uidPanel);
			_stackPanel.Children.Add(new PseudoTextBlock());

			Content = _stackPanel;
			ClipToBounds = true;
			VerticalContentAlignment = VerticalAlignment.Stretch;
			FontFamily = new FontFamily("Calibre");
			FontSize = 12;
		}

		/// <summary>
		/// The _disposed flag both stops a second run and makes ProcessLayoutUpdate a no-op
		/// afterwards. The rendered items are taken out of the field before their views and view
		/// models are disposed.
		/// </summary>
		public void Dispose()
		{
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
			if (_stackPanel != null)
			{
				_stackPanel.Children.Clear();
			}
			if (_uidPanel != null)
			{
				_uidPanel.Children.Clear();
			}
			var childMenuAndViewModels = _renderedItems;
			_renderedItems = null;
			if (childMenuAndViewModels != null)
			{
				foreach (var childViewAndViewModel in childMenuAndViewModels)
				{
					_viewModel.DisposeObject(childViewAndViewModel.View);
					_viewModel.DisposeObject(childViewAndViewModel.ViewModel);
				}
			}
		}

		protected override void OnScrollChanged(ScrollChangedEventArgs e)
		{
			base.OnScrollChanged(e);
			var newWidth = e.ExtentWidth + e.ExtentWidthChange;
			var oldWidth = e.ViewportWidth + e.ViewportWidthChange;

			// handle the situation where the actual content of the menu item doesn't fill
			// and hence the height of the previous layout not being adjusted.
			if (_viewModel.LayoutSettings.CanvasAlignment == HorizontalAlignment.Stretch)
			{
				// With a stretched canvas, the panel is remeasured on every scroll change,
				// including resizes of the viewport.
				_uidPanel.InvalidateMeasure();
			}
		}

		private void ProcessLayoutUpdate()
		{
			if (_viewModel.CurrentLayout == null || _disposed)
			{
				return;
			}
			var layoutHandler = new LayoutUpdateHandler(_uidPanel, _viewModel, _renderedItems);
			_renderedItems = layoutHandler.Execute();
		}

		private readonly IMenuLayoutViewModel _viewModel;
		private readonly StackPanel _stackPanel;
		private readonly UidPanel _uidPanel;
		private EventHandler _layoutUpdatedEventHandler;
		private IEnumerable<LayoutUpdateHandlerBase.RenderedItem> _renderedItems;
		private bool _disposed;

		/// <summary>
		/// The block has zero size but is focusable, so keyboard navigation can land on it after
		/// the panel's items. On receiving focus, it moves focus from the focused element to the
		/// next one in the Next direction and marks the event handled.
		/// </summary>
		private class PseudoTextBlock : TextBlock
		{
			public PseudoTextBlock()
			{
				Focusable = true;
				Width = 0;
				Height = 0;
				Margin = new Thickness(0);
				Padding = new Thickness(0);
			}
		    protected override void OnGotFocus(RoutedEventArgs e)
			{
				var traversalRequest = new TraversalRequest(FocusNavigationDirection.Next);
				var elementWithFocus = Keyboard.FocusedElement as UIElement;
				if (elementWithFocus != null)
				{
					elementWithFocus.MoveFocus(traversalRequest);
				}
				e.Handled = true;
			}
		}
	}
}
