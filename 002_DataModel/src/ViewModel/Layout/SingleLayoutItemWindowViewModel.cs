using System;
using System.Windows;
using Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;
using Fdi.Ui.ViewModel.Chart;
using Fdi.Ui.ViewModel.Content;


namespace Fdi.Ui.ViewModel.Layout
{
	/// <summary>
	/// The view model of a window showing one layout item of a menu (a parameter, chart, graph, grid, image,
	/// action, plug-in or text), opened from its <see cref="SingleLayoutItemViewModel"/>.
	/// </summary>
	/// <threadsafety>
	/// All methods except for <see cref="ViewModelBase.Dispose()"/> must be called on the <see cref="ViewModelBase.OwnerThread"/>.
	/// </threadsafety>
	internal sealed class SingleLayoutItemWindowViewModel : ViewModelBase, ISingleLayoutItemWindowViewModel
	{
		private readonly IUidRendererState _rendererState;
		private readonly DeviceContext _deviceContext;
		private readonly MenuLayoutViewModelBase _parentMenuLayoutViewModel;
		private readonly UidLayoutContext _layoutContext;
		private readonly string _nodePath;
		private ViewModelBase _layoutItemViewModel;
		private bool _disposed;

		/// <summary>
		/// Creates the view model of a window showing a layout item.
		/// </summary>
		/// <param name="layoutItem">The layout item shown in the window.</param>
		/// <param name="deviceContext">The device context of the window.</param>
		/// <param name="parentMenuLayoutViewModel">The menu containing the layout item, whose layout updates update the item.</param>
		/// <param name="layoutContext">The layout context of the window.</param>
		/// <param name="rendererState">The UID renderer state.</param>
		internal SingleLayoutItemWindowViewModel(object layoutItem, DeviceContext deviceContext, MenuLayoutViewModelBase parentMenuLayoutViewModel, UidLayoutContext layoutContext, IUidRendererState rendererState)
			: base(rendererState)
		{
			_rendererState = rendererState;
			_deviceContext = deviceContext;
			_parentMenuLayoutViewModel = parentMenuLayoutViewModel;
			_layoutContext = layoutContext;
			// The node path is taken once from the first item. Later layout updates find the item
			// again by this path, even when the item object is replaced.
			_nodePath = GetNodePath(layoutItem);

			// LayoutItem is set before subscribing, so OnParentLayoutUpdated never reads a null
			// LayoutItem.
			UpdateLayoutItem(layoutItem);
			// This subscription lasts until Dispose removes it.
			_parentMenuLayoutViewModel.LayoutUpdated += OnParentLayoutUpdated;
		}

		/// <summary>
		/// Gets the node path of a layout item, or null for a layout item without node path (a text).
		/// </summary>
		public static string GetNodePath(object layoutItem)
		{
			// Type checks run in this order and the first match wins. Strings and unlisted types
			// yield null.
			MenuT menu = layoutItem as MenuT;
			if (menu != null)
			{
				return menu.NodePath;
			}

			MenuReferenceT menuReference = layoutItem as MenuReferenceT;
			if (menuReference != null)
			{
				return menuReference.NodePath;
			}

			ImageT image = layoutItem as ImageT;
			if (image != null)
			{
				return image.NodePath;
			}

			UiElementSizeableT sizeableElement = layoutItem as UiElementSizeableT;
			if (sizeableElement != null)
			{
				return sizeableElement.NodePath;
			}

			return null;
		}

		protected override void Dispose(bool disposing)
		{
			// Repeated calls do nothing, so the handler is never removed twice and the item view
			// model is never disposed twice.
			if (_disposed)
			{
				return;
			}

			_disposed = true;
			_parentMenuLayoutViewModel.LayoutUpdated -= OnParentLayoutUpdated;
			DisposeObject(_layoutItemViewModel);
			_layoutItemViewModel = null;

			base.Dispose(disposing);
		}

		/// <summary>
		/// Gets the layout item shown in the window, as last updated.
		/// </summary>
		public object LayoutItem { get; private set; }

		/// <summary>
		/// Gets the node path of the layout item shown in the window.
		/// </summary>
		public string NodePath
		{
			get { return _nodePath; }
		}

		/// <summary>
		/// Creates the view model of the layout item and its view, as a layout creates the views of its items.
		/// </summary>
		/// <returns>The view of the layout item, or null if the layout item can not be shown.</returns>
		public FrameworkElement CreateLayoutItemView()
		{
			// Each branch keeps its view model, so Update can forward later layouts to it and
			// Dispose can release it.
			object layoutItem = LayoutItem;

			ParameterT parameter = layoutItem as ParameterT;
			if (parameter != null)
			{
				ParameterViewModelBase parameterViewModel = ParameterViewModelBase.CreateParameterViewModel(_rendererState, _deviceContext, parameter, _parentMenuLayoutViewModel, false);
				_layoutItemViewModel = parameterViewModel;
				return _rendererState.ViewFactory.CreateUidParameterView(parameterViewModel);
			}

			ChartT chart = layoutItem as ChartT;
			if (chart != null)
			{
				ChartViewModel chartViewModel = new ChartViewModel(_rendererState, _deviceContext, chart, _parentMenuLayoutViewModel);
				_layoutItemViewModel = chartViewModel;
				return _rendererState.ViewFactory.CreateUidChartView(chartViewModel);
			}

			GraphT graph = layoutItem as GraphT;
			if (graph != null)
			{
				GraphViewModel graphViewModel = new GraphViewModel(_rendererState, _deviceContext, graph, _parentMenuLayoutViewModel);
				_layoutItemViewModel = graphViewModel;
				return _rendererState.ViewFactory.CreateUidGraphView(graphViewModel);
			}

			GridT grid = layoutItem as GridT;
			if (grid != null)
			{
				GridViewModel gridViewModel = new GridViewModel(grid, _deviceContext, _parentMenuLayoutViewModel, _rendererState);
				_layoutItemViewModel = gridViewModel;
				return _rendererState.ViewFactory.CreateUidGridView(gridViewModel);
			}

			ImageT image = layoutItem as ImageT;
			if (image != null)
			{
				ImageViewModel imageViewModel = new ImageViewModel(_rendererState, _deviceContext, _parentMenuLayoutViewModel, _layoutContext, image);
				_layoutItemViewModel = imageViewModel;
				return _rendererState.ViewFactory.CreateUidImageView(imageViewModel);
			}

			ActionT action = layoutItem as ActionT;
			if (action != null)
			{
				ActionViewModel actionViewModel = new ActionViewModel(_rendererState, _deviceContext, action, _parentMenuLayoutViewModel);
				_layoutItemViewModel = actionViewModel;
				return _rendererState.ViewFactory.CreateUidActionView(actionViewModel);
			}

			PluginT plugin = layoutItem as PluginT;
			if (plugin != null)
			{
				PluginViewModel pluginViewModel = new PluginViewModel(_rendererState, plugin, _parentMenuLayoutViewModel);
				_layoutItemViewModel = pluginViewModel;
				return _rendererState.ViewFactory.CreateUidPluginView(pluginViewModel);
			}

			string text = layoutItem as string;
			if (text != null)
			{
				TextViewModel textViewModel = new TextViewModel(text, _rendererState, _parentMenuLayoutViewModel);
				_layoutItemViewModel = textViewModel;
				return _rendererState.ViewFactory.CreateUidTextView(textViewModel);
			}

			// An unsupported type is traced, and no view model is kept for it.
			Trace(uFDI.Infrastructure.Frame.TraceEventTypes.Error, "No view for a layout item of type {0} in a single layout item window.", layoutItem?.GetType());
			return null;
		}

		internal override void Update(object updatedLayout)
		{
			UpdateLayoutItem(updatedLayout);

			// Before CreateLayoutItemView has run, only the window's own label and help are
			// updated.
			if (_layoutItemViewModel != null)
			{
				_layoutItemViewModel.UpdateLayoutAndRaiseLayoutUpdatedEvent(updatedLayout);
			}
		}

		private void UpdateLayoutItem(object layoutItem)
		{
			LayoutItem = layoutItem;

			// The label and help of the item are the title and tool tip of the window.
			string text = layoutItem as string;
			if (text != null)
			{
				// A text item has no label or help of its own. The text itself becomes both, and
				// base.Update is skipped.
				Label = text;
				Help = text;
				return;
			}

			base.Update(layoutItem);
		}

		/// <summary>
		/// Updates the layout item with its new version in the updated layout of the menu containing it.
		/// </summary>
		private void OnParentLayoutUpdated(object sender, EventArgs args)
		{
			// An item without a node path, such as a text, cannot be found again, so the window
			// keeps its original item.
			if (_disposed || _nodePath == null)
			{
				return;
			}

			MenuT menu = _parentMenuLayoutViewModel.CurrentLayout;
			if (menu == null || menu.ItemList == null)
			{
				return;
			}

			foreach (object item in menu.ItemList)
			{
				// Both the type and the node path must match. An item of another type with the
				// same path is ignored, and the first match wins.
				if (item != null && item.GetType() == LayoutItem.GetType() && GetNodePath(item) == _nodePath)
				{
					UpdateLayoutAndRaiseLayoutUpdatedEvent(item);
					return;
				}
			}
		}
	}
}
