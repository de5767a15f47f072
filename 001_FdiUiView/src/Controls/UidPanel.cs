namespace Fdi.Ui.View.Controls
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
    using System.Windows.Media;

    using Fdi.Ui;
    using Fdi.Ui.View.Charts;

	/// <summary>
	/// Panel that places children in columns of ColumnWidth separated by gutters. An item stays in
	/// the current column and stacks below the items there; only a ColumnBreak moves on to the next
	/// column. Items without a width take a whole row.
	/// </summary>
	public class UidPanel : Panel
	{
		public static readonly DependencyProperty ColumnWidthProperty =
			DependencyProperty.Register("ColumnWidth", typeof(double),
							typeof(UidPanel),
							new PropertyMetadata(280.0));

		public static readonly DependencyProperty MaxColumnsProperty =
			DependencyProperty.Register("MaxColumns", typeof(int),
							typeof(UidPanel),
							new PropertyMetadata(0));

		public static readonly DependencyProperty HeightUnitProperty =
			DependencyProperty.Register("HeightUnit", typeof(double),
							typeof(UidPanel));

		public static readonly DependencyProperty ShowGutterOnEdgesProperty =
			DependencyProperty.Register("ShowGutterOnEdges", typeof(bool),
							typeof(UidPanel),
							new PropertyMetadata(false));

		public static readonly DependencyProperty GutterProperty =
			DependencyProperty.Register("Gutter", typeof(double),
							typeof(UidPanel));

		public static readonly DependencyProperty GapBetweenColumnItemsProperty =
			DependencyProperty.Register("GapBetweenColumnItems", typeof(double),
				typeof(UidPanel));

		public static readonly DependencyProperty GapBetweenRowsProperty =
			DependencyProperty.Register("GapBetweenRows", typeof(double),
				typeof(UidPanel));

        /// <summary>
        /// Read in every layout pass; the constructor dereferences it, so it must not be null.
        /// </summary>
        private readonly Fdi.Ui.UidLayoutSettings _layoutSettings;
        /// <summary>
        /// Built by MeasureOverride and reused by ArrangeOverride; while null, ArrangeOverride
        /// arranges nothing.
        /// </summary>
        private UidPanel.RowAndColumnLayout[] _rowAndColumnLayouts;
        private int _calculatedNumberOfColumns;
        /// <summary>
        /// Width handed from ArrangeOverride to the next MeasureOverride; it is used once and then
        /// cleared.
        /// </summary>
        private double? _newDesiredWidth;
        /// <summary>
        /// Width that MeasureOverride returned, kept so ArrangeOverride can detect a different
        /// final width.
        /// </summary>
        private double _measuredWidth;
        private const double FloatCompareEpsilon = 1e-10;

        private bool _suppressLayouting;
        private bool _IsColumnSpanAppear;

        // Using a DependencyProperty as the backing store for ColumnCount.  This enables animation, styling, binding, etc...
        private static readonly DependencyPropertyKey ColumnCountPropertyKey =
			DependencyProperty.RegisterReadOnly("ColumnCount", typeof(int),
				typeof(UidPanel), new PropertyMetadata(1));
		/// <summary>
		/// Read-only from outside; only MeasureOverride assigns it.
		/// </summary>
		public static DependencyProperty ColumnCountProperty = ColumnCountPropertyKey.DependencyProperty;

        // Using a DependencyProperty as the backing store for UidWidth.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty UidWidthProperty =
			DependencyProperty.RegisterAttached("UidWidth", typeof(UidSize?),
				typeof(UidPanel), new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for UidHeight.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty UidHeightProperty =
			DependencyProperty.RegisterAttached("UidHeight", typeof(UidSize?),
				typeof(UidPanel), new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for Left.  This enables animation, styling, binding, etc...
        private static readonly DependencyPropertyKey leftPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly("Left", typeof(double),
            typeof(UidPanel), new PropertyMetadata(0.0));
        public static readonly DependencyProperty LeftProperty =
            leftPropertyKey.DependencyProperty;

        // Using a DependencyProperty as the backing store for Top.  This enables animation, styling, binding, etc...
        private static readonly DependencyPropertyKey topPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly("Top", typeof(double),
            typeof(UidPanel), new PropertyMetadata(0.0));
        public static readonly DependencyProperty TopProperty =
            topPropertyKey.DependencyProperty;

        // Using a DependencyProperty as the backing store for Right.  This enables animation, styling, binding, etc...
        private static readonly DependencyPropertyKey rightPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly("Right", typeof(double),
            typeof(UidPanel), new PropertyMetadata(0.0));
        public static readonly DependencyProperty RightProperty =
            rightPropertyKey.DependencyProperty;

        // Using a DependencyProperty as the backing store for Bottom.  This enables animation, styling, binding, etc...
        private static readonly DependencyPropertyKey bottomPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly("Bottom", typeof(double),
            typeof(UidPanel), new PropertyMetadata(0.0));
        public static readonly DependencyProperty BottomProperty =
            bottomPropertyKey.DependencyProperty;

                
        static UidPanel()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UidPanel),
				new FrameworkPropertyMetadata(typeof(UidPanel)));
		}

		public UidPanel(Fdi.Ui.UidLayoutSettings layoutSettings)
		{
			_layoutSettings = layoutSettings;
			VerticalAlignment = VerticalAlignment.Top;
            // Stored as local values, which take precedence over style setters. ShowGutterOnEdges
            // is not taken from the settings and stays false unless set.
            ColumnWidth = layoutSettings.MinimumColumnWidth;
            HeightUnit = layoutSettings.HeightUnit;
            MaxColumns = layoutSettings.MaximumColumnCount;
            Gutter = layoutSettings.Gutter;
            GapBetweenColumnItems = layoutSettings.GapBetweenColumnItems;
            GapBetweenRows = layoutSettings.GapBetweenRows;
        }

		public double ColumnWidth
		{
			get { return (double)GetValue(ColumnWidthProperty); }
			set { SetValue(ColumnWidthProperty, value); }
		}

		public int MaxColumns
		{
			get { return (int)GetValue(MaxColumnsProperty); }
			set { SetValue(MaxColumnsProperty, value); }
		}

		public double HeightUnit
		{
			get { return (double)GetValue(HeightUnitProperty); }
			set { SetValue(HeightUnitProperty, value); }
		}

		public bool ShowGutterOnEdges
		{
			get { return (bool)GetValue(ShowGutterOnEdgesProperty); }
			set { SetValue(ShowGutterOnEdgesProperty, value); }
		}

		public double Gutter
		{
			get { return (double)GetValue(GutterProperty); }
			set { SetValue(GutterProperty, value); }
		}

		public double GapBetweenColumnItems
		{
			get { return (double)GetValue(GapBetweenColumnItemsProperty); }
			set { SetValue(GapBetweenColumnItemsProperty, value); }
		}

		public double GapBetweenRows
		{
			get { return (double)GetValue(GapBetweenRowsProperty); }
			set { SetValue(GapBetweenRowsProperty, value); }
		}

		public int ColumnCount
		{
			get { return (int)GetValue(ColumnCountPropertyKey.DependencyProperty); }
			private set
			{
				var old = ColumnCount;
				// The event is raised only on a real change, after the new value is stored, so
				// handlers read the new count.
				if (value != old)
				{
					SetValue(ColumnCountPropertyKey, value);
					if (ColumnCountChanged != null)
						ColumnCountChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler ColumnCountChanged;

		public static void SetUidWidth(UIElement element, UidSize? value)
		{
			element.SetValue(UidWidthProperty, value);
		}

		public static UidSize? GetUidWidth(UIElement element)
		{
			return (UidSize?)element.GetValue(UidWidthProperty);
		}

		public static void SetUidHeight(UIElement element, UidSize? value)
		{
			element.SetValue(UidHeightProperty, value);
		}

		public static UidSize? GetUidHeight(UIElement element)
		{
			return (UidSize?)element.GetValue(UidHeightProperty);
		}

        /// <summary>
        /// The four edge properties are written only for items with a column span, in
        /// ArrangeOverride. Full-width items keep their last values, initially 0.
        /// </summary>
        private static void SetLeft(UIElement element, double value)
        {
            element.SetValue(leftPropertyKey, value);
        }

        /// <summary>
        /// Gets the Left property.  This dependency property 
        /// indicates the left of the element.
        /// </summary>
        public static double GetLeft(UIElement element)
        {
            return (double)element.GetValue(LeftProperty);
        }

        private static void SetTop(UIElement element, double value)
        {
            element.SetValue(topPropertyKey, value);
        }

        /// <summary>
        /// Gets the Top property.  This dependency property 
        /// indicates the top of the element.
        /// </summary>
        public static double GetTop(UIElement element)
        {
            return (double)element.GetValue(TopProperty);
        }

        private static void SetRight(UIElement element, double value)
        {
            element.SetValue(rightPropertyKey, value);
        }

        /// <summary>
        /// Gets the Right property.  This dependency property 
        /// indicates the right of the element.
        /// </summary>
        public static double GetRight(UIElement element)
        {
            return (double)element.GetValue(RightProperty);
        }

        private static void SetBottom(UIElement element, double value)
        {
            element.SetValue(bottomPropertyKey, value);
        }

        /// <summary>
        /// Gets the Bottom property.  This dependency property 
        /// indicates the bottom of the element.
        /// </summary>
        public static double GetBottom(UIElement element)
        {
            return (double)element.GetValue(BottomProperty);
        }

		/// <summary>
		/// Runs the column calculation without touching ColumnCount or the cached layouts.
		/// </summary>
		public int CaculateColumnCount()
		{
			UidPanel.RowAndColumnLayout[] calculatedLayouts;
			int calculatedNumberOfColumns;

            // Calculations will be done for the number of columns 
            // arising from out desired size height.
            // In the MeasureOverride these calculations are also made.
            // The information is memorized in a local variable.
            CalculateRowAndColumnLayout(out calculatedLayouts,
                out calculatedNumberOfColumns);
            return calculatedNumberOfColumns;
        }

		protected override Size MeasureOverride(Size availableSize)
		{
            // While layouting is suppressed, the previous DesiredSize is returned and no child is
            // measured.
            if (_suppressLayouting)
                return DesiredSize;
                        
            if (_newDesiredWidth.HasValue)
            {
                availableSize.Width = _newDesiredWidth.Value;
                _newDesiredWidth = null;
            }

			// Calculations will be done for the number of columns 
			// arising from out desired size height.
			CalculateRowAndColumnLayout(out _rowAndColumnLayouts,
				out _calculatedNumberOfColumns);

			// This can raise ColumnCountChanged in the middle of a measure pass.
			// CalculateRowAndColumnLayout never returns fewer than 1 column.
			ColumnCount = _calculatedNumberOfColumns;

			// Storage space for the margin strips
			double edgeSpace = ShowGutterOnEdges ? _layoutSettings.HorizontalSpaceOfGroupFrame : 0.0;
			// With 3 columns, ColumnWidth 280 and Gutter 10 and no edge gutters: 2 gutters,
			// desired width 3*280 + 2*10 = 860. A single column has 0 gutters.
			int gutterCount = ShowGutterOnEdges ? ColumnCount + 1 : ColumnCount - 1;
			double desiredWidth = (ColumnCount * ColumnWidth)
				+ (gutterCount * Gutter) + edgeSpace;

			// The larger of both numbers will be the desired width
			// (minimum required width).
			double panelWidth = double.IsPositiveInfinity(availableSize.Width)
				? desiredWidth
				: Math.Max(availableSize.Width, desiredWidth);
			// An infinite available width yields the desired width; a finite one is never narrower
			// than the columns need.
			_measuredWidth = panelWidth;

			double rowHeight = 0.0;
			double columnWidth = 0.0;
			// Per column, the y below the last item placed in it; rowHeight is the lowest of these
			// seen so far.
			double[] bottomOfColumns = new double[_calculatedNumberOfColumns];

			for (int i = 0; i < _rowAndColumnLayouts.Length; i++)
			{
				RowAndColumnLayout rcLayout = _rowAndColumnLayouts[i];

				// Before proceeding with the arrangement of the 
				// first element of a row the dimensions of the 
				// groove is calculated in advance.
				if (rcLayout.IsRowBreak || i == 0)
				{
					// Determine the number of elements in the row
					int countInRow = CalculateColumnCountOfRow(_rowAndColumnLayouts, _calculatedNumberOfColumns, i);

					// Two slots per item in the row share the width left over after columns and
					// gutters. Panel 900, 3 items, no edge gutters: (900 - 20 - 840) / 6 ≈ 6.67.
					int columnSlotCount = countInRow * 2;
					int rowGutterCount = ShowGutterOnEdges ? countInRow + 1 : countInRow - 1;
					double rowColumnsWidth = countInRow * ColumnWidth;
					double rowGuttersWidth = rowGutterCount * Gutter;

					// Calculates the width of the column slot width.
					columnWidth = (panelWidth - rowGuttersWidth - rowColumnsWidth) / columnSlotCount;
				}

				// If our new element is in a new row, we increment the height measurement
				// for the end of our current element by the interval defined there again.
				if (rcLayout.IsRowBreak)
				{
					// A new row starts below everything placed so far, because every column is
					// reset to the same value. With rowHeight 100 and GapBetweenRows 8, rowHeight
					// becomes 108 and every column bottom 116.
					rowHeight += GapBetweenRows;
					SetBottomOfColumns(bottomOfColumns, 0,
						_calculatedNumberOfColumns, rowHeight + GapBetweenRows);
				}

				// Extra breaks will not be arranged. There are no elements that would be done.
				if (rcLayout.Child is UidBreak)
					continue;

				// Children that are not UIElements keep a layout entry but have nothing to
				// measure.
				UIElement uidElement = rcLayout.Child as UIElement;
				if (uidElement == null)
					continue;

				// Height units cap the height offered to the item; without them the item may take
				// any height.
				double unitHeight = (rcLayout.HeightUnits != null)
					? HeightFromHeightUnits(rcLayout.HeightUnits.Value, uidElement)
					: double.PositiveInfinity;

				// A null span means a full-width entry: items without a width, items with SpanRow,
				// and breaks.
				if (rcLayout.ColumnSpan == null)
				{
					// The Element spans across the full width
					double actualWidth = panelWidth
						- (ShowGutterOnEdges ? (2 * Gutter) : 0.0);
					uidElement.Measure(new Size(actualWidth, unitHeight));

					// A full-width item starts below the lowest column and pushes every column
					// down. Because it spans all columns, assigning rowHeight directly keeps it
					// the maximum.
					double elementTop = MaxBottomOfColumns(bottomOfColumns,
						0, _calculatedNumberOfColumns);
					double height = uidElement.DesiredSize.Height;

					rowHeight = elementTop + height + GapBetweenColumnItems;

					SetBottomOfColumns(bottomOfColumns, 0, _calculatedNumberOfColumns,
						elementTop + height + GapBetweenColumnItems);

				}
				else
				{
					double columnGap = 2 * columnWidth + Gutter;

					int firstColumn = rcLayout.FirstColumn;
					int span = rcLayout.ColumnSpan.Value;

					// Span 2 with ColumnWidth 280, a slot width of 6.67 and Gutter 10: gap 23.33,
					// width 560 + 23.33 = 583.33.
					double actualWidth = (span * ColumnWidth) + (span - 1) * columnGap;
					Size elementAvailableSize = new Size(actualWidth, unitHeight);

					uidElement.Measure(elementAvailableSize);

					double elementTop = MaxBottomOfColumns(bottomOfColumns, firstColumn, span);
					// With height units, the layout height is fixed by the units and the item's
					// own desired height is ignored.
					double elementHeight = (rcLayout.HeightUnits != null)
						? HeightFromHeightUnits(rcLayout.HeightUnits.Value, uidElement)
						: uidElement.DesiredSize.Height;
					if (rowHeight < elementTop + elementHeight + GapBetweenColumnItems)
					{
						rowHeight = elementTop + elementHeight + GapBetweenColumnItems;
					}

					SetBottomOfColumns(bottomOfColumns, firstColumn, span,
						elementTop + elementHeight + GapBetweenColumnItems);
				}
			}

			return new Size(panelWidth, rowHeight);
		}

		private double HeightFromHeightUnits(int heightUnits, UIElement uielemnet)
		{
			// Zero units give zero height; otherwise the units plus the gaps between them. For
			// example, 3 units of 20 with a gap of 5 give 70. The listed chart, gauge, button and
			// graph types use a fixed unit height instead of HeightUnit.
			if (heightUnits == 0)
            {
                return 0;
            }
            else
            if ((uielemnet is GaugeControlView || uielemnet is BarChart || uielemnet is AxisLineChart
                || uielemnet is Button || uielemnet is GraphView)
                )
            {
                return heightUnits * 26 + (heightUnits - 1) * GapBetweenColumnItems;
            }
            else
            {
            return heightUnits * HeightUnit
				+ (heightUnits - 1) * GapBetweenColumnItems;
            }
        }

        protected override Size ArrangeOverride(Size finalSize)
		{
            // While suppressed, or before any measure has built the layouts, children are not
            // arranged.
            if (_suppressLayouting)
                return finalSize;

            if (_rowAndColumnLayouts == null)
				return finalSize;

			if (ColumnCount <= 0 || _calculatedNumberOfColumns <= 0)
				return finalSize;

			//
			// If the final width does not match the initially desired width,
			// adjust the width
			//
			if (Math.Abs(_measuredWidth - finalSize.Width) > FloatCompareEpsilon
				&& _layoutSettings.CanvasAlignment == HorizontalAlignment.Stretch)
			{
				// With a stretched canvas and a final width that differs from the measured one,
				// the width goes to a new measure pass and nothing is arranged now. The epsilon
				// keeps rounding noise from causing endless re-measures.
				_newDesiredWidth = finalSize.Width;
				InvalidateMeasure();
				return finalSize;
			}

			// To be able to calculate the size of the gutters
			double widthForGutters = finalSize.Width - (ColumnCount * ColumnWidth);

			// Storage space for the margin strips
			int gutterCount = ShowGutterOnEdges
				? ColumnCount + 1
				: ColumnCount - 1;

			// If the number of indentation intervals is 0, we may not divide by zero
			double gutterWidth = (gutterCount == 0)
				? 0.0
				: Math.Min(Gutter, widthForGutters / gutterCount);

			// extra space around edge
			double edgeSpace = ShowGutterOnEdges ? _layoutSettings.HorizontalSpaceOfGroupFrame : 0.0;

			// Total width of the margin strips
			double guttersTotalWidth = (gutterCount * gutterWidth);

			// What has been requested and the smallest width that is arguably possible,
			// The larger may apply for.
			double panelWidth = Math.Max(finalSize.Width,
				ColumnCount * ColumnWidth + guttersTotalWidth
					+ edgeSpace);


			double rowHeight = 0.0;
			double columnWidth = 0.0;
			double leftOffset = 0.0;
			double[] bottomOfColumns = new double[_calculatedNumberOfColumns];

			for (int i = 0; i < _rowAndColumnLayouts.Length; i++)
			{
				RowAndColumnLayout rcLayout = _rowAndColumnLayouts[i];

				// Before proceeding with the arrangement of the 
				// first element of a row the dimensions of the 
				// groove is calculated in advance.
				if (rcLayout.IsRowBreak || i == 0)
				{
					// Determine the number of elements in the row
					int countInRow = CalculateColumnCountOfRow(_rowAndColumnLayouts, _calculatedNumberOfColumns, i);

					double columnSlotCount = countInRow * 5;
					double rowGutterCount = ShowGutterOnEdges
						? countInRow + 1
						: countInRow - 1;

					// Calculates the width of the column slot width.
					double rowWidth = Math.Max(finalSize.Width,
						panelWidth);
					double rowColumnsWidth = countInRow * ColumnWidth;
					double rowGuttersWidth = rowGutterCount * Gutter;
					// Clamped to 0 so the slots never get a negative width when the panel is
					// narrower than its columns plus gutters.
					columnWidth = Math.Max(0.0,
						rowWidth - rowColumnsWidth - rowGuttersWidth) / columnSlotCount;
					// Each row starts at the left edge, or one Gutter in from it when edge gutters
					// are shown.
					leftOffset = ShowGutterOnEdges ? Gutter : 0.0;
				}

				// If our new element is in a new row, we increment the height 
				// measurement for the second element of our current element 
				// by the interval defined there again.
				if (rcLayout.IsRowBreak)
				{
					rowHeight += GapBetweenRows;
					SetBottomOfColumns(bottomOfColumns, 0, ColumnCount,
						rowHeight + GapBetweenRows);
				}

				// Extra breaks will not be arranged. There are no elements that would be done.
				if (rcLayout.Child is UidBreak)
					continue;

				UIElement uidElement = rcLayout.Child as UIElement;
				if (uidElement == null)
					continue;

				if (rcLayout.ColumnSpan == null)
				{
					// Full-width items use the height they measured with; height units only capped
					// the measure.
					double desiredWidth = panelWidth
						- (ShowGutterOnEdges ? (2 * Gutter) : 0.0);

					double elementTop = MaxBottomOfColumns(bottomOfColumns,
						0, ColumnCount);
					double height = uidElement.DesiredSize.Height;

					rowHeight = elementTop + height + GapBetweenColumnItems;

					SetBottomOfColumns(bottomOfColumns, 0, ColumnCount,
						elementTop + height + GapBetweenColumnItems);

					uidElement.Arrange(new Rect(leftOffset, elementTop, desiredWidth, height));
				}
				else
				{
					int colFirst = rcLayout.FirstColumn;
					int colSpan = rcLayout.ColumnSpan.Value;

                    // Once an element spans more than one column,
                    // the spacing calculation is used from then on.
                    if (colSpan != 1 && colSpan != 0)
                    {
                        _IsColumnSpanAppear = true;
                    }

					double elementTop = MaxBottomOfColumns(bottomOfColumns,
						colFirst, colSpan);
					double elementHeight = rcLayout.HeightUnits != null
						? HeightFromHeightUnits(rcLayout.HeightUnits.Value, uidElement)
						: uidElement.DesiredSize.Height;
					if (rowHeight < elementTop + elementHeight + GapBetweenColumnItems)
					{
						rowHeight = elementTop + elementHeight + GapBetweenColumnItems;
					}

					SetBottomOfColumns(bottomOfColumns, colFirst, colSpan,
						elementTop + elementHeight + GapBetweenColumnItems);

					// Arrange horizontally.

                    double columnGap = 5 * columnWidth + Gutter;
                    double position = colFirst * (ColumnWidth + columnGap) + 5;

                    if (_IsColumnSpanAppear)
                    {
                        position = leftOffset + (colFirst * (ColumnWidth + columnGap) + columnWidth);
                    }
                    else
                    {
                        if(colFirst != 0)
                        {
                            position = colFirst * (ColumnWidth + 2.5) + ((colFirst * 5) + 5);
                        }
                    }

					// A one-column item is exactly ColumnWidth wide; each further column adds
					// ColumnWidth plus one gap.
					double elementWidth = colSpan * ColumnWidth + (colSpan - 1) * columnGap;

					Rect elementRect = new Rect(position, elementTop,
						elementWidth, elementHeight);

					// Stored before Arrange in panel coordinates, readable through GetLeft,
					// GetTop, GetRight and GetBottom.
					UidPanel.SetLeft(uidElement, elementRect.Left);
					UidPanel.SetTop(uidElement, elementRect.Top);
					UidPanel.SetRight(uidElement, elementRect.Right);
					UidPanel.SetBottom(uidElement, elementRect.Bottom);

					uidElement.Arrange(elementRect);
				}
			}

			return new Size(panelWidth, rowHeight);
		}

		/// <summary>
		/// Returns the highest column end in the row, at least 1. For items at column 0 with span 2
		/// and at column 2 with span 1, the result is 3. A column break counts its own column, and
		/// a full-width entry counts as all columns.
		/// </summary>
		private static int CalculateColumnCountOfRow(RowAndColumnLayout[] rowAndColumnLayouts,
			int maximumAvailableColumns, int indexOfFirstItemInRow)
		{
			int count = 1;
			for (int i = indexOfFirstItemInRow; i < rowAndColumnLayouts.Length; i++)
			{
                UidPanel.RowAndColumnLayout rowAndColumnLayout    = rowAndColumnLayouts[i];
                if (rowAndColumnLayout.IsRowBreak)
                {
                    // The break that starts the row belongs to it; the next row break ends the
                    // scan.
                    if (i != indexOfFirstItemInRow)
                        break;

                    if (rowAndColumnLayout.Child is UidBreak)
                    {
                        continue;
                    }
                }

                int numberOfColumns = rowAndColumnLayout.IsColumnBreak
						? rowAndColumnLayout.FirstColumn + 1
						: (rowAndColumnLayout.FirstColumn + rowAndColumnLayout.ColumnSpan) ?? maximumAvailableColumns;

				if (numberOfColumns > count)
					count = numberOfColumns;
			}

			return count;
		}

		/// <summary>
		/// first + span must not exceed the array length. CalculateRowAndColumnLayout sizes the
		/// column count to cover every item's first column plus its span. A span of 0 changes
		/// nothing.
		/// </summary>
		private static void SetBottomOfColumns(double[] bottomOfColumns,
			int first, int span, double newValue)
		{
			int lastColumn = first + span - 1;
			for (int i = first; i <= lastColumn; i++)
				bottomOfColumns[i] = newValue;
		}

		/// <summary>
		/// A span of 0 yields 0, which is the top of the panel.
		/// </summary>
		private static double MaxBottomOfColumns(double[] bottomOfColumns,
			int first, int span)
		{
			int lastColumn = first + span - 1;
			double value = 0.0;
			for (int i = first; i <= lastColumn; i++)
			{
				double bottom = bottomOfColumns[i];
				if (bottom > value)
					value = bottom;
			}

			return value;
		}

		/// <summary>
		/// Produces one entry per child, in Children order, and a column count of at least 1. A row
		/// break requested while handling one child is applied to the next child.
		/// </summary>
		private void CalculateRowAndColumnLayout(out RowAndColumnLayout[] layouts,
			out int numberOfColumns)
		{
			layouts = new RowAndColumnLayout[Children.Count];

			numberOfColumns = 1;

			int currentColumn = 0;
			int nextIndex = 0;

			var needBreakSet = false;
			foreach (var child in Children)
			{
				var needBreak = needBreakSet;
				needBreakSet = false;

				UidBreak uidBreak = child as UidBreak;
				if (uidBreak != null)
				{
					bool insertRowBreak = uidBreak.Type == BreakType.RowBreak;
					if (!insertRowBreak)
					{
						// A column break at the last allowed column becomes a row break.
						if ((currentColumn + 1) >= MaxColumns)
							insertRowBreak = true;
						else
						{
							// nextIndex still points at this break, so this looks at the child
							// after it. A missing child or a full-width child counts as span 1.
							// With MaxColumns 4, column 1 and a next span of 3, the next item
							// starts a new row.
							int? nextSpan = (nextIndex + 1) < Children.Count
								? CalculateColumnSpan(Children[nextIndex + 1])
								: 1;
							needBreakSet = (currentColumn + (nextSpan ?? 1)) >= MaxColumns;
						}
					}

					if (insertRowBreak)
					{
						layouts[nextIndex++]
							= new RowAndColumnLayout(child, 0, 0, null, true, false);
						currentColumn = 0;
					}
					else
					{
						currentColumn++;

						layouts[nextIndex++]
							= new RowAndColumnLayout(child, 0, currentColumn, null, needBreak, true);

						if (numberOfColumns < (currentColumn + 1))
							numberOfColumns = currentColumn + 1;

						// The next item will not fit, so it starts at column 0 of a new row.
						if (needBreakSet)
							currentColumn = 0;
					}
				}
				else
				{
					UIElement uiElement = child as UIElement;
					if (uiElement == null)
						layouts[nextIndex++]
							= new RowAndColumnLayout(child, null, currentColumn, null, false, false);
					else
					{
						UidSize? uidHeight = GetUidHeight(uiElement);
						// Gauges map UidHeight through their own table. Without a UidHeight there
						// are no height units.
						int? heightUnits = (uiElement is GaugeControlView)
							? uidHeight.HasValue ? NumberOfHeightUnitsForGaugeEddHeight(uidHeight.Value) : null
							: uidHeight.HasValue ? NumberOfHeightUnitsForEddHeight(uidHeight.Value) : (int?)null;

						int? columnCount = null;
						bool spanRow = false;
						var itegratedLayout = uiElement as IIntegratedUidLayout;
						if (itegratedLayout != null)
						{
							// A column count from IIntegratedUidLayout takes precedence over
							// UidWidth and is raised to at least 1.
							int? columnCount_i = itegratedLayout.ColumnCount;
							if (columnCount_i != null)
								columnCount = Math.Max(1, columnCount_i.Value);

							spanRow = itegratedLayout.SpanRow;
						}

						if (columnCount == null)
						{
							UidSize? uidWidth = GetUidWidth(uiElement);
							if (uidWidth != null)
							{
								columnCount = (uiElement is GaugeControlView)
									? ColumnSpanForGaugeEddWidth(uidWidth.Value)
									: ColumnSpanForEddWidth(uidWidth.Value);
							}
						}

						// The item takes a whole row, and the child after it is forced onto a new
						// row.
						if ((columnCount == null) || spanRow)
						{
							layouts[nextIndex++]
								= new RowAndColumnLayout(child, heightUnits, currentColumn, null, true, false);

							currentColumn = 0;
							needBreakSet = true;
						}
						else
						{
							layouts[nextIndex++]
								= new RowAndColumnLayout(child, heightUnits, currentColumn,
									columnCount, needBreak, false);
						}

						// The column count grows to cover this item even when it spans the row, so
						// the panel stays wide enough for it.
						if (columnCount != null)
						{
							if (numberOfColumns < (currentColumn + columnCount.Value))
								numberOfColumns = currentColumn + columnCount.Value;
						}
					}
				}
			}
		}

		/// <summary>
		/// Null means the item takes a whole row. SpanRow is checked before any column count.
		/// </summary>
		private static int? CalculateColumnSpan(UIElement uiElement)
		{
			IIntegratedUidLayout integratedLayout = uiElement as IIntegratedUidLayout;
			if (integratedLayout != null)
			{
				if (integratedLayout.SpanRow)
					return null;

				int? columnCount = integratedLayout.ColumnCount;
				if (columnCount != null)
					return Math.Max(1, columnCount.Value);
			}

			var uidWidth = GetUidWidth(uiElement);
			if (uidWidth != null)
			{
				if (uiElement is GaugeControlView)
				{
					return ColumnSpanForGaugeEddWidth(uidWidth.Value);
				}
				else
				{
					return ColumnSpanForEddWidth(uidWidth.Value);
				}
			}

			return null;
		}

		private static int ColumnSpanForEddWidth(UidSize width)
		{
			switch (width)
			{
				// Sizes not listed take a single column.
				default:
				case UidSize.XXX_SMALLL:
				case UidSize.XX_SMALL:
				case UidSize.X_SMALL:
					return 1;

				case UidSize.SMALL:
					return 2;

				case UidSize.MEDIUM:
					return 3;

				case UidSize.LARGE:
					return 4;

				case UidSize.X_LARGE:
				case UidSize.XX_LARGE:
					return 5;
			}
		}

		/// <summary>
		/// Sizes not listed take a single height unit.
		/// </summary>
		private static int NumberOfHeightUnitsForEddHeight(UidSize height)
		{
			switch (height)
			{
				default:
					return 1;

				case UidSize.XXX_SMALLL:
					// using predefined pixel height --> Bodenanzeige
					return 1;

				case UidSize.XX_SMALL:
					// Bodenanzeige/Dichteanzeige
					return 3;

				case UidSize.X_SMALL:
					// gauge with description, plus the warning --> Radaranzeige/Windanzeige
					return 5;

				case UidSize.SMALL:
					// Gauge mit plus the warning oder without --> Tankanzeige/Vakuumanzeige
					return 7;

				case UidSize.MEDIUM:
					// gauge with description, plus the warning 50% --> Totaldruckanzeige
					return 8;

				case UidSize.LARGE:
					return 9;

				case UidSize.X_LARGE:
					return 11;

				case UidSize.XX_LARGE:
					return 13;
			}
		}
		private static int? ColumnSpanForGaugeEddWidth(UidSize width)
		{
			switch (width)
			{
				case UidSize.XXX_SMALLL:
				case UidSize.XX_SMALL:
				case UidSize.X_SMALL:
					return 1;

				case UidSize.SMALL:
					return 2;

				case UidSize.MEDIUM:
					return 3;

				case UidSize.LARGE:
					return 4;

				case UidSize.X_LARGE:
				case UidSize.XX_LARGE:
					return 5;

				default:
					return 1;
			}
		}

		/// <summary>
		/// Gauges get at least 7 height units, whatever their size.
		/// </summary>
		private static int? NumberOfHeightUnitsForGaugeEddHeight(UidSize height)
		{
			switch (height)
			{
				default:
				case UidSize.XXX_SMALLL:
				case UidSize.XX_SMALL:
				case UidSize.X_SMALL:
				case UidSize.SMALL:
					return 7;

				case UidSize.MEDIUM:
					return 8;

				case UidSize.LARGE:
					return 9;

				case UidSize.X_LARGE:
					return 11;

				case UidSize.XX_LARGE:
					return 13;
			}
		}

        /// <summary>
        /// Immutable layout entry for one child. A null ColumnSpan means a full-width entry, and
        /// IsRowBreak starts a new row before the child.
        /// </summary>
        private struct RowAndColumnLayout
		{
			private readonly object _child;
			private readonly int? _heightUnits;
			private readonly int _firstColumn;
			private readonly int? _columnSpan;
			private readonly bool _isRowBreak;
			private readonly bool _isColumnBreak;

			public RowAndColumnLayout(object child, int? heightUnits, int firstColumn,
				int? columnSpan, bool isRowBreak, bool isColumnBreak)
			{
				_child = child;
				_heightUnits = heightUnits;
				_firstColumn = firstColumn;
				_columnSpan = columnSpan;
				_isRowBreak = isRowBreak;
				_isColumnBreak = isColumnBreak;
			}

			public object Child
			{
				get { return _child; }
			}

			public int? HeightUnits
			{
				get { return _heightUnits; }
			}

			public int FirstColumn
			{
				get { return _firstColumn; }
			}

			public int? ColumnSpan
			{
				get { return _columnSpan; }
			}

			public bool IsRowBreak
			{
				get { return _isRowBreak; }
			}

			public bool IsColumnBreak
			{
				get { return _isColumnBreak; }
			}
		}
                
        private class DisposableContext: IDisposable
        {
            private readonly Action _disposeAction;
            private bool _disposed;

            public DisposableContext(Action disposeAction)
            {
                _disposeAction = disposeAction;
                _disposed = false;
            }

            public void Dispose()
            {
                // The action runs at most once; further Dispose calls do nothing.
                if (_disposed)
                    return;

                _disposed = true;
                _disposeAction();
            }
        }

        /// <summary>
        /// Disables layouting for the panel.
        /// </summary>
        /// <remarks>
        /// Only one context should be open at a time.
        /// Make sure to properly dispose any open contexts.
        /// </remarks>
        /// <returns>
        /// Context; disposing it restores normal layouting and invalidates the measure.
        /// </returns>
        internal IDisposable SuppressLayouting()
        {
            _suppressLayouting = true;

            return new DisposableContext(() =>
            {
                _suppressLayouting = false;
                // Dropping the cached layouts makes ArrangeOverride do nothing until the next
                // measure rebuilds them from the current Children.
                _rowAndColumnLayouts = null;
                this.InvalidateMeasure();
            });
        }
    }
}
