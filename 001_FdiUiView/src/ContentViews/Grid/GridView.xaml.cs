using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Fdi.Ui.ViewModel;


namespace Fdi.Ui.View.ContentViews.Grid
{
	internal partial class GridView : System.Windows.Controls.UserControl
	{
		private readonly IGridViewModel _viewModel;

		public GridView(IGridViewModel viewModel)
		{
			InitializeComponent();
			_viewModel = viewModel;
			this.DataContext = viewModel;
			viewModel.LayoutUpdated += (sender, args) => ProcessLayoutUpdate();
			ProcessLayoutUpdate();
		}

		/// <summary>
		/// Rebuilds the whole grid from the view model; runs once on construction and again on
		/// every LayoutUpdated from the view model.
		/// </summary>
		private void ProcessLayoutUpdate()
		{
			// ItemsSource must be detached first, because WPF throws on Items.Clear while an
			// ItemsSource is in use.
			this.dataGrid.ItemsSource = null;
			this.dataGrid.Items.Clear();
			this.dataGrid.Columns.Clear();

			// With no vectors the grid stays empty, with no columns and no rows.
			if (_viewModel.Vectors == null || !_viewModel.Vectors.Any())
			{
				return;
			}

			// Any other orientation leaves the grid cleared.
			switch (_viewModel.Orientation)
			{
				case DataModel.OrientationT.Horizontal:
					this.BuildHorizontalDataGrid();
					break;

				case DataModel.OrientationT.Vertical:
					this.BuidVerticalDataGrid();
					break;
			}
		}

		/// <summary>
		/// Vertical layout has one column per vector and one row per item index. For example,
		/// vectors with 3 and 5 items give 2 columns and 5 rows, and rows 3 and 4 of the first
		/// column stay empty.
		/// </summary>
		private void BuidVerticalDataGrid()
		{
			this.dataGrid.HeadersVisibility = System.Windows.Controls.DataGridHeadersVisibility.Column;
			this.dataGrid.RowHeaderTemplate = null;
			var columnIndex = 0;
			// add a column for every vector
			foreach (var vectorViewModel in _viewModel.Vectors)
			{
				var column = new GridViewRowTemplateColumn(columnIndex++)
				{
					Width = new System.Windows.Controls.DataGridLength(1, System.Windows.Controls.DataGridLengthUnitType.Auto),
					Header = vectorViewModel,
					HeaderTemplate = this.FindResource("GridViewColumnHeaderTemplate") as DataTemplate,
					// add the templates
					CellTemplateSelector = this.FindResource("GridViewCellTemplateSelector") as DataTemplateSelector,
					CellEditingTemplateSelector = this.FindResource("GridViewCellEdittingTemplateSelector") as DataTemplateSelector
				};
				this.dataGrid.Columns.Add(column);
			}

			// we need to search for the rows with the most parmaters and upgrade the grid to that number of columns
			var maxNrOfRows =
				_viewModel.Vectors
				.Where(vectorViewModel => vectorViewModel != null && vectorViewModel.Items != null)
				.Select(vectorViewModel => vectorViewModel.Items.Count)
				.DefaultIfEmpty()
				.Max();

			// then we build the rows
			var rows = new List<GridViewRow>(maxNrOfRows);
			// maxNrOfRows is 0 when no vector has Items, since DefaultIfEmpty keeps Max from
			// throwing, so no rows are built.
			for (var rowIndex = 0; rowIndex < maxNrOfRows; rowIndex++)
			{
				var row = new GridViewRow();
				rows.Add(row);
				for (var vectorIndex = 0; vectorIndex < _viewModel.Vectors.Count; vectorIndex++)
				{
					var vector = _viewModel.Vectors[vectorIndex];
					if (vector.Items == null || rowIndex >= vector.Items.Count)
					{
						// no entry at the rowIndex for this vector e.g. through empty layout of non valid layout
						continue;
					}
					// The column index is the vector's position, matching the index given to that
					// vector's GridViewRowTemplateColumn.
					row.AddItem(vectorIndex, vector.Items[rowIndex]);
				}
			}

			this.dataGrid.ItemsSource = rows;
		}

		/// <summary>
		/// Horizontal layout has one row per vector, with the vector as row header, and one column
		/// per item index up to the longest vector's item count.
		/// </summary>
		private void BuildHorizontalDataGrid()
		{
			this.dataGrid.HeadersVisibility = System.Windows.Controls.DataGridHeadersVisibility.Row;
			// we need to search for the rows with the most parmaters and upgrade the grid to that number of columns
			var maxNrOfRows =
				_viewModel.Vectors
				.Where(vectorViewModel => vectorViewModel != null && vectorViewModel.Items != null)
				.Select(vectorViewModel => vectorViewModel.Items.Count)
				.DefaultIfEmpty()
				.Max();

			for (var column = 0; column < maxNrOfRows; column++)
			{
				var gridColumn = new GridViewRowTemplateColumn(column)
				{
					Width = new System.Windows.Controls.DataGridLength(1, System.Windows.Controls.DataGridLengthUnitType.Auto),
					Header = string.Empty,
					// add the templates
					CellTemplateSelector = this.FindResource("GridViewCellTemplateSelector") as DataTemplateSelector,
					CellEditingTemplateSelector = this.FindResource("GridViewCellEdittingTemplateSelector") as DataTemplateSelector
				};
				this.dataGrid.Columns.Add(gridColumn);
			}

			// go through the other vectors and build a grid rows with the parameters
			var rows = new List<GridViewRow>(_viewModel.Vectors.Count);
			foreach (var vectorViewModel in _viewModel.Vectors)
			{
				var row = new GridViewRow { RowHeader = vectorViewModel };
				rows.Add(row);
				// transform the vector into a row
				for (var columnIndex = 0; columnIndex < maxNrOfRows; columnIndex++)
				{
					if (vectorViewModel.Items == null || columnIndex >= vectorViewModel.Items.Count)
					{
						// no entry at the rowIndex for this vector e.g. through empty layout of non valid layout
						continue;
					}
					row.AddItem(columnIndex, vectorViewModel.Items[columnIndex]);
				}
			}

			this.dataGrid.ItemsSource = rows;
			this.dataGrid.RowHeaderTemplate = this.FindResource("RowHeaderTemplate") as DataTemplate;

		}
		
		private void CheckBox_StateChanged(object sender, RoutedEventArgs e)
		{
			var checkBox = sender as CheckBox;
			// An indeterminate check box (IsChecked null) sends nothing.
			if (checkBox == null || checkBox.IsChecked == null )
			{
				return;
			}

			if (!this.IsInitialized)
			{
				// ignore events triggered during initialization
				return;
			}

			// find the combobox above us because it knows which parameter this enum belongs to
			var parent = System.Windows.Media.VisualTreeHelper.GetParent(checkBox);
			// Walk up to the ComboBoxItem hosting this check box; without one the event is
			// ignored.
			while (parent != null)
			{
				if (parent is ComboBoxItem)
				{
					// We found the item.
					break;
				}

				// We didn't find the item, so we travel one more level up through the Visual Tree.
				parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
			}

			if (parent == null)
			{
				return;
			}

			// The owning ComboBox carries the parameter view model as its DataContext.
			var box = System.Windows.Controls.ItemsControl.ItemsControlFromItemContainer(parent as ComboBoxItem) as ComboBox;
			if (box == null)
			{
				return;
			}

			var parameterViewModel = box.DataContext as IBitEnumerationViewModel;
			// Nothing is sent while the view model reports IsUpdatingServerValue.
			if (parameterViewModel == null || parameterViewModel.IsUpdatingServerValue)
			{
				return;
			}

			// do not need to do anything if the current item is not an enumeration item
			var selectedEnumItem = checkBox.Tag as IBitEnumerationItemViewModel;
			if (selectedEnumItem == null)
			{
				return;
			}

			// A click during an unfinished modification is dropped, not queued.
			switch (parameterViewModel.ModificationState)
			{
				case ModificationState.PreparingModification:
				case ModificationState.ModificationPrepared:
				case ModificationState.CompletingModification:
					return;

				case ModificationState.Idle:
				case ModificationState.ModificationCompleted:
					// The value is only computed once preparation has succeeded; in any other
					// state the callback sends nothing.
					parameterViewModel.PrepareModification(exception =>
					{
						if (parameterViewModel.ModificationState == ModificationState.ModificationPrepared)
						{
							var enumItemValue = selectedEnumItem.Value;
							ulong valueToSend;
							// Without a current value, only this item's bit is sent when checked,
							// and 0 when unchecked.
							if (!parameterViewModel.CurrentValue.HasValue)
							{
								valueToSend = (checkBox.IsChecked.Value ? enumItemValue : 0);
							}
							else
							{
								// Other bits are kept. Current 0b0101 with item 0b0010 checked
								// gives 0b0111; unchecking item 0b0100 gives 0b0001.
								var currentBitEnumValue = parameterViewModel.CurrentValue.Value;
								valueToSend = checkBox.IsChecked.Value ?
									currentBitEnumValue | enumItemValue : // set the bit
									currentBitEnumValue & ~enumItemValue; // clear the corresponding bit
							}
							parameterViewModel.CompleteModification(valueToSend, null);
						}
					});
					return;
			}
		}

		private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var comboBox = sender as ComboBox;
			ParameterView.CommitSelectedValue(comboBox, comboBox?.DataContext as IParameterViewModelBase);
		}

    }

    internal sealed class GridViewRow
    {
        /// <summary>
        /// Returns null for a column with no item, which GenerateElement renders as an empty cell.
        /// </summary>
        public IViewModelBase this[int columnIndex]
        {
            get
            {
                if (!_items.ContainsKey(columnIndex))
                {
                    return null;
                }
                return _items[columnIndex];
            }
        }

        /// <summary>
        /// The first item added for a column wins, and later adds for the same index are ignored.
        /// </summary>
        public void AddItem(int columnIndex, IViewModelBase item)
        {
            if (_items.ContainsKey(columnIndex))
            {
                return;
            }
            _items.Add(columnIndex, item);
        }

	    public IVectorViewModel RowHeader { get; set; }

	    private readonly Dictionary<int, IViewModelBase> _items = new Dictionary<int, IViewModelBase>();
    }

	/// <summary>
	/// Column that shows the item at one fixed index of each GridViewRow.
	/// </summary>
	internal class GridViewRowTemplateColumn : System.Windows.Controls.DataGridTemplateColumn
	{
		private readonly int _columnIndex;
		public GridViewRowTemplateColumn(int columnIndex)
		{
			_columnIndex = columnIndex;
		}

		protected override System.Windows.FrameworkElement GenerateElement(System.Windows.Controls.DataGridCell cell, object dataItem)
		{
			var row = dataItem as GridViewRow;
			if (row == null || cell == null)
			{
				return null;
			}

			var viewModel = row[_columnIndex];
			if (viewModel == null)
			{
				return null;
			}

			// Cell templates bind to the item's own view model rather than to the whole
			// GridViewRow.
			cell.DataContext = viewModel;
			return base.GenerateElement(cell, viewModel);
		}

	}
}
