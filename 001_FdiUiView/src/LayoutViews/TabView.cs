/*
 * Tab control that exposes its items as a list of UI elements and reports a column count taken
 * from the selected page. It follows the selected PageView's column count by moving its handler
 * from the previously selected page to the newly selected one. ColumnCountChanged is raised only
 * when the stored count actually changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Fdi.Ui.View.Controls;

// ReSharper disable once CheckNamespace

namespace Fdi.Ui.View.LayoutViews
{
	public sealed class TabView : TabControl, ITabView, IIntegratedUidLayout
	{
		public TabView(UidLayoutSettings layoutSettings)
		{
			_layoutSettings = layoutSettings;
			SetResourceReference(StyleProperty, typeof(TabControl));
			_columnCount = 1;
			SelectionChanged += OnSelectionChanged;
			FontSize = 12;
			FontFamily = new FontFamily("Calibre");
			OverridesDefaultStyle = true;
		}

		public int Count
		{
			get { return Items.Count; }
		}

		public int IndexOf(UIElement element)
		{
			return Items.IndexOf(element);
		}

		public UIElement this[int index]
		{
			get { return Items[index] as UIElement; }
		}

		public bool Contains(object containItem)
		{
			return Items.Contains(containItem);
		}

		public void Insert(int index, UIElement element)
		{
			Items.Insert(index, element);
		}

		public void Remove(UIElement element)
		{
			Items.Remove(element);
		}

		public void RemoveAt(int index)
		{
			Items.RemoveAt(index);
		}

		/// <summary>
		/// When nothing is selected, or the selected item is not a PageView, the count falls back
		/// to 1. For example, moving from a 2-column page to a 3-column page detaches from the old
		/// page, subscribes to the new one and raises the event once.
		/// </summary>
		void OnSelectionChanged(object sender, SelectionChangedEventArgs selectionChangedEventArgs)
		{
			var oldSelectedPage = _selectedPage;
			_selectedPage = SelectedItem as PageView;
			if (oldSelectedPage != null && oldSelectedPage != _selectedPage)
			{
				oldSelectedPage.ColumnCountChanged -= OnColumnCountChanged;
			}
			var selectedPagesColumnCount = _selectedPage == null ? 1 : _selectedPage.ColumnCount;
			if (_selectedPage != null)
			{
				_selectedPage.ColumnCountChanged += OnColumnCountChanged;
				selectedPagesColumnCount = _selectedPage.ColumnCount;
			}
			if (_columnCount != selectedPagesColumnCount)
			{
				_columnCount = selectedPagesColumnCount;
				if (ColumnCountChanged != null)
				{
					ColumnCountChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// The handler is attached only to the selected page, so _selectedPage is the page that
		/// raised the event.
		/// </summary>
		void OnColumnCountChanged(object sender, EventArgs e)
		{
			if (_selectedPage.ColumnCount != _columnCount)
			{
				_columnCount = _selectedPage.ColumnCount;
				if (ColumnCountChanged != null)
				{
					ColumnCountChanged(this, EventArgs.Empty);
				}
			}
		}

		public bool SpanRow => true;

		/// <summary>
		/// The result never drops below the configured minimum: with a minimum of 2 and a selected
		/// page of 1 column, this reports 2.
		/// </summary>
		public int? ColumnCount => Math.Max(_layoutSettings.MinimumVisibleColumnCount, _columnCount);

		public event EventHandler ColumnCountChanged;

		private readonly UidLayoutSettings _layoutSettings;
		private int _columnCount;
		private PageView _selectedPage;
	}
}
