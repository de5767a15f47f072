/*
 * Runs one layout update against either a root menu tree or one of its menu items, whichever
 * container the handler was built with. Execute matches the view model's current layout with the
 * prior rendered items and then builds the target list. Unmatched items get a new child view model
 * and view from the view model, while matched ones reuse theirs and receive the new layout item.
 * Cursors over the target list and over the prior items then drive the base UpdateLayout, which
 * inserts, moves and removes views in the container. The target list is returned as fresh
 * RenderedItem snapshots for the next update.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Fdi.Ui.DataModel;
using Fdi.Ui.ViewModel;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui.View.LayoutViews
{
	internal sealed class RootMenuUpdateHandler : LayoutUpdateHandlerBase
	{
		private readonly IRootMenuViewModel _viewModel;
		private readonly IEnumerable<RenderedItem> _itemsRenderedInPriorLayoutUpdates;
		/// <summary>
		/// Exactly one of the two containers is set, chosen by the public constructor, and every
		/// container operation branches on whether _rootMenu is null.
		/// </summary>
		private readonly RootMenuView _rootMenu;
		private readonly RootMenuItemView _rootMenuItem;

		private List<LayoutItemToRender> _layoutItemsToRender;
		private IEnumerator<LayoutItemToRender> _layoutItemsToRenderEnumerator;
		private IEnumerator<RenderedItem> _itemsRenderedInPriorLayoutUpdatesEnumerator;

		private RootMenuUpdateHandler(IRootMenuViewModel viewModel, IEnumerable<RenderedItem> itemsRenderedInPriorLayoutUpdates)
		{
			_viewModel = viewModel;
			_itemsRenderedInPriorLayoutUpdates = itemsRenderedInPriorLayoutUpdates;
			_layoutItemsToRenderEnumerator = null;
			_itemsRenderedInPriorLayoutUpdatesEnumerator = null;
		}

		public RootMenuUpdateHandler(RootMenuView rootMenu, IRootMenuViewModel viewModel,
			IEnumerable<RenderedItem> itemsRenderedInPriorLayoutUpdates) : this(viewModel, itemsRenderedInPriorLayoutUpdates)
		{
			_rootMenu = rootMenu;
			_rootMenuItem = null;
		}

		public RootMenuUpdateHandler(RootMenuItemView rootMenuItem, IRootMenuViewModel viewModel,
			IEnumerable<RenderedItem> itemsRenderedInPriorLayoutUpdates) : this(viewModel, itemsRenderedInPriorLayoutUpdates)
		{
			_rootMenu = null;
			_rootMenuItem = rootMenuItem;
		}

		/// <summary>
		/// The steps must run in this order. Matching must finish before AddOrUpdateChildMenuItems
		/// fills _layoutItemsToRender, and both enumerators must exist before UpdateLayout calls
		/// the cursor overrides. The prior items are enumerated twice, so they must yield the same
		/// items in the same order both times.
		/// </summary>
		public IEnumerable<RenderedItem> Execute()
		{
			var newLayoutItemsAndMatchingRenderedItems = MatchNewLayoutItemsAndRenderedItems(_viewModel.CurrentLayout,
				_itemsRenderedInPriorLayoutUpdates);
			AddOrUpdateChildMenuItems(newLayoutItemsAndMatchingRenderedItems);
			_layoutItemsToRenderEnumerator = _layoutItemsToRender.GetEnumerator();
			_itemsRenderedInPriorLayoutUpdatesEnumerator = _itemsRenderedInPriorLayoutUpdates.GetEnumerator();
			UpdateLayout();

			// Fresh snapshots have NewLayoutItem set to null, so the next update starts with every
			// item unclaimed. Items whose view could not be created were never added to the list,
			// so they are absent here too.
			return _layoutItemsToRender.Select(layoutItem => new RenderedItem(layoutItem)).ToArray();
		}

		protected override bool IsLayoutItemValid(object newLayoutItem)
		{
			return _viewModel.IsLayoutItemValid(newLayoutItem);
		}

		private void AddOrUpdateChildMenuItems(IEnumerable<LayoutUpdateItem> newLayoutItemsAndMatchingRenderedItems)
		{
			_layoutItemsToRender = new List<LayoutItemToRender>();
			foreach (var updateItem in newLayoutItemsAndMatchingRenderedItems)
			{
				if (updateItem.MatchingRenderedItem == null)
				{
					AddNewChildLayoutItem(updateItem);
				}
				else
				{
					UpdateExistingChildLayoutItem(updateItem);
				}
			}
		}

		/// <summary>
		/// An item is kept only when the view model returns a view, and it is then recorded with
		/// style MENU whatever the layout item asked for. If neither a view nor a view model comes
		/// back, a warning is traced; if a view model comes back without a view, an error is
		/// traced. In both cases the item is neither rendered nor returned.
		/// </summary>
		private void AddNewChildLayoutItem(LayoutUpdateItem layoutUpdateItem)
		{
			IMenuItemViewModel childViewModel;
			UIElement childView;
			_viewModel.CreateChildViewModelAndView(layoutUpdateItem.NewLayoutItem, out childViewModel, out childView);
			if (childView != null)
			{
				var childVM = childViewModel as ViewModelBase;
				var layoutItemToRender = new LayoutItemToRender(layoutUpdateItem.NodePath, MenuStyleT.MENU, layoutUpdateItem.MatchingRenderedItem, childVM, childView);
				_layoutItemsToRender.Add(layoutItemToRender);
			}
			else if (childViewModel == null)
			{
				_viewModel.Trace(TraceEventTypes.Warning, string.Format("The layout item {0} is not allowed in current menu(of style MENU)", layoutUpdateItem.NewLayoutItem.GetType()));
			}
			else
			{
				_viewModel.Trace(TraceEventTypes.Error, string.Format("Unexpected error occured while creating view for: {0}", layoutUpdateItem.NewLayoutItem.GetType()));
			}
		}

		/// <summary>
		/// The earlier view model and view are reused, and the new layout item is pushed into the
		/// view model so that it refreshes itself and raises its own layout update.
		/// </summary>
		private void UpdateExistingChildLayoutItem(LayoutUpdateItem layoutUpdateItem)
		{
			var newLayoutItem = layoutUpdateItem.NewLayoutItem;
			var nodePathOfNewLayoutItem = NodePathOfLayoutItem(newLayoutItem);
			var childViewModel = layoutUpdateItem.MatchingRenderedItem.ViewModel;
			var childView = layoutUpdateItem.MatchingRenderedItem.View;
			if (childViewModel != null)
			{
				childViewModel.UpdateLayoutAndRaiseLayoutUpdatedEvent(newLayoutItem);
			}
			_layoutItemsToRender.Add(new LayoutItemToRender(nodePathOfNewLayoutItem, layoutUpdateItem.RenderableType,
				layoutUpdateItem.MatchingRenderedItem, childViewModel, childView));
		}

		protected override LayoutItemToRender GetNextLayoutItemToRender()
		{
			return _layoutItemsToRenderEnumerator.MoveNext() ? _layoutItemsToRenderEnumerator.Current : null;
		}

		protected override RenderedItem GetNextItemRenderedInPriorLayoutUpdates()
		{
			return _itemsRenderedInPriorLayoutUpdatesEnumerator.MoveNext()
				? _itemsRenderedInPriorLayoutUpdatesEnumerator.Current
				: null;
		}

		/// <summary>
		/// A view that is already in the container is taken out first, so that inserting it never
		/// adds it twice.
		/// </summary>
		protected override void RenderItem(LayoutItemToRender currentLayoutItem, ref int indexOfNextLayoutItem)
		{
			if (_rootMenu != null)
			{
				if (_rootMenu.Items.Contains(currentLayoutItem.View))
				{
					_rootMenu.Items.Remove(currentLayoutItem.View);
				}
				_rootMenu.Items.Insert(indexOfNextLayoutItem, currentLayoutItem.View);
			}
			else
			{
				if (_rootMenuItem.Items.Contains(currentLayoutItem.View))
				{
					_rootMenuItem.Items.Remove(currentLayoutItem.View);
				}
				_rootMenuItem.Items.Insert(indexOfNextLayoutItem, currentLayoutItem.View);
			}
			indexOfNextLayoutItem++;
		}

		/// <summary>
		/// The view always leaves the container. Only when disposeViewModelAndView is set is the
		/// child view model also handed back to the view model for removal.
		/// </summary>
		protected override void RemoveItemRenderedInPriorLayoutUpdate(RenderedItem currentRenderedItem,
			bool disposeViewModelAndView)
		{
			if (_rootMenu != null)
			{
				_rootMenu.Items.Remove(currentRenderedItem.View);
			}
			else
			{
				_rootMenuItem.Items.Remove(currentRenderedItem.View);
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
		/// A matched view keeps its place and is inserted only when it is missing from the
		/// container. The index advances in every case, so the items that follow land after it.
		/// </summary>
		protected override void AdjustItemRenderedInPriorLayoutUpdate(RenderedItem currentRenderedItem,
			ref int indexOfNextLayoutItem)
		{
			if (_rootMenu != null)
			{
				if (!_rootMenu.Items.Contains(currentRenderedItem.View))
				{
					_rootMenu.Items.Insert(indexOfNextLayoutItem, currentRenderedItem.View);
				}
			}
			else if (!_rootMenuItem.Items.Contains(currentRenderedItem.View))
			{
				_rootMenuItem.Items.Insert(indexOfNextLayoutItem, currentRenderedItem.View);
			}

			indexOfNextLayoutItem++;
		}
	}
}
