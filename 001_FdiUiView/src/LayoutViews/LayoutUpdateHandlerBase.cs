/*
 * Reconciles a newly arrived menu layout with the items drawn by earlier layout updates, so that
 * unchanged children keep their view model and view while new children are created and dropped
 * ones removed. MatchNewLayoutItemsAndRenderedItems pairs each valid new layout item with an
 * earlier rendered item of the same node path and marks that rendered item as claimed. A subclass
 * turns these pairs into LayoutItemToRender entries. UpdateLayout then walks the new entries and
 * the earlier items in step through the abstract cursor methods, calling RenderItem,
 * AdjustItemRenderedInPriorLayoutUpdate or RemoveItemRenderedInPriorLayoutUpdate. The
 * indexOfNextLayoutItem counter, passed by ref, gives each placed item its position in the
 * container.
 */
using System.Linq;
using System.Windows;
using Fdi.Ui.DataModel;
using Fdi.Ui.View.Controls;
using Fdi.Ui.ViewModel;

// ReSharper disable once CheckNamespace
namespace Fdi.Ui.View.LayoutViews
{
	internal abstract class LayoutUpdateHandlerBase
	{
		/// <summary>
		/// Result of the matching step: one valid new layout item, its node path, the style
		/// requested by a menu reference (null for any other item), and the earlier rendered item
		/// it reuses, which is null when the item has to be created.
		/// </summary>
		internal class LayoutUpdateItem
		{
			public LayoutUpdateItem(object newLayoutItem, string nodePath, MenuStyleT? renderableType,
				RenderedItem matchingRenderedItem)
			{
				NewLayoutItem = newLayoutItem;
				NodePath = nodePath;
				RenderableType = renderableType;
				MatchingRenderedItem = matchingRenderedItem;
			}

			public object NewLayoutItem { get; private set; }
			public string NodePath { get; private set; }
			public MenuStyleT? RenderableType { get; private set; }
			public RenderedItem MatchingRenderedItem { get; private set; }
		}

		/// <summary>
		/// One item as it will stand after this update, carrying the view model and view that were
		/// either reused from MatchingRenderedItem or newly created.
		/// </summary>
		internal class LayoutItemToRender
		{
			public LayoutItemToRender(string nodePath, MenuStyleT? resolvedType, RenderedItem matchingRenderedItem,
				ViewModelBase viewModel, UIElement view)
			{
				NodePath = nodePath;
				ResolvedType = resolvedType;
				MatchingRenderedItem = matchingRenderedItem;
				ViewModel = viewModel;
				View = view;
			}

			/// <summary>
			/// The entry has only the break element as its view and a null MatchingRenderedItem, so
			/// UpdateLayout never pairs it with an earlier item and always renders it as a new
			/// element.
			/// </summary>
			public LayoutItemToRender(UidBreak uidBreak) :
				this(null, null, null, null, uidBreak)
			{
			}

			public string NodePath { get; private set; }
			public MenuStyleT? ResolvedType { get; private set; }
			public RenderedItem MatchingRenderedItem { get; private set; }
			public ViewModelBase ViewModel { get; private set; }
			public UIElement View { get; private set; }
		}

		/// <summary>
		/// Snapshot of an item after an update, which the view keeps and passes into the next
		/// update as a prior item. NewLayoutItem is its only settable member and starts null.
		/// Matching fills it, which stops a second new item with the same node path from reusing
		/// the snapshot and tells UpdateLayout to keep it rather than remove it.
		/// </summary>
		internal class RenderedItem
		{
			public RenderedItem(LayoutItemToRender layoutItemToRender)
			{
				NodePath = layoutItemToRender.NodePath;
				RenderedAsType = layoutItemToRender.ResolvedType;
				ViewModel = layoutItemToRender.ViewModel;
				View = layoutItemToRender.View;
			}

			public string NodePath { get; private set; }
			public MenuStyleT? RenderedAsType { get; private set; }
			public ViewModelBase ViewModel { get; private set; }
			public UIElement View { get; private set; }
			public object NewLayoutItem { get; set; }
		}

		/// <summary>
		/// A null ItemList gives an empty list, and items rejected by IsLayoutItemValid are dropped
		/// entirely. An item matches only when its node path is non-empty and equals the path of a
		/// still-unclaimed earlier item. For example, with earlier items A and B and new items B,
		/// C, B, the first B claims the earlier B, the second B finds it already claimed and gets
		/// null, and C gets null.
		/// </summary>
		internal System.Collections.Generic.List<LayoutUpdateItem> MatchNewLayoutItemsAndRenderedItems(MenuT newLayout,
			System.Collections.Generic.IEnumerable<RenderedItem> itemsRenderedInPriorLayoutUpdates)
		{
			var newLayoutItemsAndMatchingRenderedItems = new System.Collections.Generic.List<LayoutUpdateItem>();
			if (newLayout.ItemList == null)
			{
				return newLayoutItemsAndMatchingRenderedItems;
			}
			for (var i = 0; i < newLayout.ItemList.Length; i++)
			{
				var layoutItem = newLayout.ItemList[i];
				if (IsLayoutItemValid(layoutItem))
				{
					var nodePathOfNewLayoutItem = NodePathOfLayoutItem(layoutItem);
					RenderedItem matchingRenderedItem = null;
					if (itemsRenderedInPriorLayoutUpdates != null && !string.IsNullOrEmpty(nodePathOfNewLayoutItem))
					{
						matchingRenderedItem =
							itemsRenderedInPriorLayoutUpdates.FirstOrDefault(
								renderedChild =>
									renderedChild.NodePath == nodePathOfNewLayoutItem && renderedChild.NewLayoutItem == null);
					}
					if (matchingRenderedItem != null)
					{
						matchingRenderedItem.NewLayoutItem = layoutItem;
					}
					// A requested style is taken only from a menu reference whose style flag is
					// set.
					var renderableType = layoutItem is MenuReferenceT && ((MenuReferenceT) layoutItem).StyleSpecified
						? ((MenuReferenceT) layoutItem).Style
						: (MenuStyleT?) null;
					newLayoutItemsAndMatchingRenderedItems.Add(new LayoutUpdateItem(layoutItem, nodePathOfNewLayoutItem,
						renderableType, matchingRenderedItem));
				}
			}
			return newLayoutItemsAndMatchingRenderedItems;
		}

		/// <summary>
		/// Two-pointer merge over the new order and the prior order. Example: prior A, B, C and new
		/// B, D, where B was matched. Unclaimed A is removed. B matches the prior B and is adjusted
		/// at index 0. D has no match while C is unclaimed, so C is removed first, and then D is
		/// rendered at index 1.
		/// </summary>
		internal void UpdateLayout()
		{
			var indexOfNextLayoutItem = 0;
			var nextLayoutItemToRender = GetNextLayoutItemToRender();
			var nextItemRenderedInAPriorLayoutUpdate = GetNextItemRenderedInPriorLayoutUpdates();
			while (nextLayoutItemToRender != null || nextItemRenderedInAPriorLayoutUpdate != null)
			{
				if (nextLayoutItemToRender == null)
				{
					// end of new layout
					// must remove any items which were rendered in last layout but aren't in new layout
					if (nextItemRenderedInAPriorLayoutUpdate.NewLayoutItem == null)
					{
						// remove item because they are no longer in the new layout
						RemoveItemRenderedInPriorLayoutUpdate(nextItemRenderedInAPriorLayoutUpdate, true);
					}
					nextItemRenderedInAPriorLayoutUpdate = GetNextItemRenderedInPriorLayoutUpdates();
				}
				else if (nextItemRenderedInAPriorLayoutUpdate == null)
				{
					// reached end of prior layout update items; not items left to remove
					RenderItem(nextLayoutItemToRender, ref indexOfNextLayoutItem);
					nextLayoutItemToRender = GetNextLayoutItemToRender();
				}
				else if (nextLayoutItemToRender.MatchingRenderedItem == nextItemRenderedInAPriorLayoutUpdate)
				{
					// these items match - just update ordering etc.
					AdjustItemRenderedInPriorLayoutUpdate(nextItemRenderedInAPriorLayoutUpdate, ref indexOfNextLayoutItem);
					nextLayoutItemToRender = GetNextLayoutItemToRender();
					nextItemRenderedInAPriorLayoutUpdate = GetNextItemRenderedInPriorLayoutUpdates();
				}
				else if (nextItemRenderedInAPriorLayoutUpdate.NewLayoutItem == null)
				{
					// there's an item rendered in prior layout which the new layout doesn't contain - remove it
					RemoveItemRenderedInPriorLayoutUpdate(nextItemRenderedInAPriorLayoutUpdate, true);
					nextItemRenderedInAPriorLayoutUpdate = GetNextItemRenderedInPriorLayoutUpdates();
				}
				else if (nextLayoutItemToRender.MatchingRenderedItem == null)
				{
					// this new layout item doesn't exist in the prior layout - render it
					RenderItem(nextLayoutItemToRender, ref indexOfNextLayoutItem);
					nextLayoutItemToRender = GetNextLayoutItemToRender();
				}
				else
				{
					// remove item in prior layout and create new item for new layout
					RemoveItemRenderedInPriorLayoutUpdate(nextLayoutItemToRender.MatchingRenderedItem, false);
					RenderItem(nextLayoutItemToRender, ref indexOfNextLayoutItem);
					nextLayoutItemToRender = GetNextLayoutItemToRender();
				}
			}
		}

		/// <summary>
		/// By default every item is accepted; an override filters items before matching.
		/// </summary>
		protected virtual bool IsLayoutItemValid(object newLayoutItem)
		{
			return true;
		}

		/// <summary>
		/// Only the four known item kinds yield a path; any other object gets null and so can never
		/// be matched to an earlier item.
		/// </summary>
		internal static string NodePathOfLayoutItem(object layoutItem)
		{
			var menu = layoutItem as MenuT;
			if (menu != null)
			{
				return menu.NodePath;
			}

			var menuRef = layoutItem as MenuReferenceT;
			if (menuRef != null)
			{
				return menuRef.NodePath;
			}

			var image = layoutItem as ImageT;
			if (image != null)
			{
				return image.NodePath;
			}

			var uiContainer = layoutItem as UiElementSizeableT;
			if (uiContainer != null)
			{
				return uiContainer.NodePath;
			}
			return null;
		}

		/// <summary>
		/// Returns null once the new order is exhausted, which UpdateLayout treats as the end of
		/// the new layout.
		/// </summary>
		protected abstract LayoutItemToRender GetNextLayoutItemToRender();
		protected abstract RenderedItem GetNextItemRenderedInPriorLayoutUpdates();
		/// <summary>
		/// UpdateLayout owns the index and threads it through here and through
		/// AdjustItemRenderedInPriorLayoutUpdate; the shown override advances it by one per placed
		/// item.
		/// </summary>
		protected abstract void RenderItem(LayoutItemToRender currentLayoutItem, ref int indexOfNextLayoutItem);
		/// <summary>
		/// UpdateLayout passes false only when a matched view is being moved, and true when the
		/// item has left the layout.
		/// </summary>
		protected abstract void RemoveItemRenderedInPriorLayoutUpdate(RenderedItem currentRenderedItem,
			bool disposeViewModelAndView);
		protected abstract void AdjustItemRenderedInPriorLayoutUpdate(RenderedItem currentRenderedItem,
			ref int indexOfNextLayoutItem);
	}
}
