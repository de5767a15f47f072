/*
 * Builds and updates a WPF panel of circular gauges for a chart view model. Visible sources are
 * grouped by vertical axis, and each group gets its own grid holding a header text and a
 * CircularGaugeControl, with one needle path per data source and one colored band per limit
 * source. ChartUpdated tears the whole panel down and rebuilds it, while ChartRefreshed only
 * pushes new needle values and band limits into the gauges already built, after moving onto the UI
 * thread. The field _Gauge names the gauge being configured, so helpers such as BuildGuageScale
 * and OnCreateShape need it set before they run; the refresh loop moves it across gauges and
 * restores it afterwards. Each needle Path is stored both in its source's Tag and in the gauge's
 * Tag collection, which is how a refresh finds the needle for a source.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using Fdi.Ui.Common.Utilities;
using Fdi.Ui.DataModel;
using Fdi.Ui.ViewModel;
using Fdi.Ui.View.GaugeControl;
using System.Resources;
using System.Windows.Markup;

namespace Fdi.Ui.View.Charts
{
    public partial class GaugeControlView : ContentControl, IDisposable
    {
        #region Private variables

        /// <summary>
        /// Supplies the sources, culture, size and change events; this view unsubscribes from it
        /// and disposes it in Dispose.
        /// </summary>
        private readonly IChartViewModel _viewModel;
        /// <summary>
        /// Needles of the gauge being built: a fresh collection is made per axis group in
        /// InitializeChart, and each entry pairs a pointer Path with its values.
        /// </summary>
        private ObservableCollection<CustomTuple<Path,PointerValues>> _CollectionNeedle;
        /// <summary>
        /// Legend items from every gauge in the panel share this one list, so a multi-gauge legend
        /// shows all of them; rebuilds dispose and clear it.
        /// </summary>
        private List<ChartSeriesDataItem> _LegendItemsorce = new List<ChartSeriesDataItem>();
        /// <summary>
        /// The gauge currently being configured or refreshed; the helper methods read it directly
        /// instead of taking it as a parameter.
        /// </summary>
        private CircularGaugeControl _Gauge;
        private ItemsControl _LegendItems;
        private GaugeType _GaugeType;
        /// <summary>
        /// Set after the first build so the next ChartUpdated tears the old panel down before
        /// building again.
        /// </summary>
        private bool _initialized;
        private Visibility _GaugeLegendVisibility;
        /// <summary>
        /// Passed by ref to Palette.GetLineColor, which may advance it; reset to 0 on teardown so a
        /// rebuild hands out colors in the same order.
        /// </summary>
        private int _defaultLineColorIndex = 0;
        private bool _disposed = false;

        #endregion Private variables

        /// <summary>
        /// Replaced per gauge group during InitializeChart and set to null on teardown when a
        /// legend was shown.
        /// </summary>
        public ObservableCollection<CustomTuple<Path, PointerValues>> CollectionNeedle
        {
            get { return _CollectionNeedle; }
            set { _CollectionNeedle = value; }
        }

        /// <summary>
        /// Initializes a new instance of the GaugeControlView class.
        /// </summary>
        /// <param name="viewModel">The ChartViewModel.</param>
        public GaugeControlView(IChartViewModel viewModel, ResourceManager resourceManager)
        {
            _viewModel = viewModel;
            // The Language is set before InitializeComponent so that bindings created from the
            // XAML format values with the view model's culture.
            XmlLanguage language = XmlLanguage.GetLanguage(_viewModel.CurrentCulture.Name);
            this.SetValue(LanguageProperty, language);
            InitializeComponent();

            DataContext = viewModel;

            // These subscriptions keep the view model pointing at this view until Dispose removes
            // them.
            viewModel.ChartUpdated += OnChartUpdated;
            viewModel.ChartRefreshed += OnChartRefreshed;
        }

        /// <summary>
        /// Rebuilds the whole panel from the current sources; after disposal it does nothing, so
        /// late events cannot recreate controls.
        /// </summary>
        private void OnChartUpdated(object sender, EventArgs e)
        {
            if (_disposed)
            {
                return;
            }

            if (_initialized)
            {
                UninitializeChart();
            }

            InitializeChart();
            _initialized = true;
        }

        private void OnChartRefreshed(object sender, EventArgs e)
        {
            OnChartRefreshed();
        }

        /// <summary>
        /// Updates existing gauges in place without rebuilding: band limits are rebuilt only when
        /// they differ, and needle values are changed only where they moved.
        /// </summary>
        private void OnChartRefreshed()
        {
            // Nothing has been built yet, or the gauge has no style, so there is nothing to
            // update.
            if (_Gauge == null || _Gauge.Style == null)
            {
                return;
            }

            if (this.Dispatcher.CheckAccess())
            {
                if (!IsEnabled)
                {
                    return;
                }

                // The same filter and grouping as InitializeChart, so group i here lines up with
                // the i-th panel built there, as long as the source set has not changed since.
                IEnumerable<IChartSourceViewModel> visibleSources = _viewModel.Sources.Where(source => source.IsVisible && source.Parameters != null && source.Parameters.Count > 0);
                List<CustomTuple<IAxisViewModel, List<IChartSourceViewModel>>> sourcesGroupedByAxesList = GroupSourcesByAxis(visibleSources).ToList();
                if (sourcesGroupedByAxesList == null || sourcesGroupedByAxesList.Count <= 0 || sourcesGroupedByAxesList[0].Item2 == null)
                {
                    return;
                }
                CircularGaugeControl lastGauge = _Gauge;
                // The loop stops at whichever is shorter, groups or built panels, so groups added
                // since the last build are ignored until a ChartUpdated rebuilds.
                for (int groupIndex = 0; groupIndex < sourcesGroupedByAxesList.Count && groupIndex < GaugesPlaceHolder.Children.Count; groupIndex++)
                {
                // Each placeholder child is the Grid from CreateGaugePanel holding the header and
                // the gauge; the gauge is picked out by type.
                _Gauge = (GaugesPlaceHolder.Children[groupIndex] as Grid)?.Children.OfType<CircularGaugeControl>().FirstOrDefault();
                if (_Gauge == null || sourcesGroupedByAxesList[groupIndex].Item2 == null)
                {
                    continue;
                }
                List<IChartSourceViewModel> newbandCollection = new List<IChartSourceViewModel>();
                sourcesGroupedByAxesList[groupIndex].Item2.ForEach(nb =>
                    {
                        if (nb.LineType != null && (nb.LineType == LineTypeT.HighBand || nb.LineType == LineTypeT.LowBand || nb.LineType == LineTypeT.TopUnsafe || nb.LineType == LineTypeT.BottomUnsafe))
                        {
                            newbandCollection.Add(nb);
                        }
                    }
                );
                // Bands count as changed if the counts differ, or if any existing band has no
                // source of the same name or differs in limit or color. For example, two bands and
                // two limit sources whose first parameter moved from 80 to 90 trigger a rebuild.
                bool isBandRangeChanged = false;
                if (newbandCollection.Count < _Gauge.BandRangeCollection.Count || newbandCollection.Count > _Gauge.BandRangeCollection.Count)
                {
                    isBandRangeChanged = true;
                }
                else
                {
                    _Gauge.BandRangeCollection.ToList().ForEach(b =>
                    {
                        IChartSourceViewModel source = newbandCollection.Where(nb => nb.Name == b.Name).FirstOrDefault();
                        if (source == null || source.Parameters[0].Value != b.Limit || source.LineColor.Value != b.Color)
                        {
                            isBandRangeChanged = true;
                        }
                    }
                    );
                }
                if (isBandRangeChanged)
                {
                    // A new collection replaces the old one instead of clearing it, then the
                    // indicator is redrawn from it.
                    _Gauge.BandRangeCollection = new ObservableCollection<BandRange>();
                    foreach (IChartSourceViewModel source in newbandCollection)
                    {
                        switch (source.LineType)
                        {
                            case LineTypeT.HighBand:        
                            case LineTypeT.LowBand:
                            case LineTypeT.TopUnsafe:
                            case LineTypeT.BottomUnsafe:
                                _Gauge.BandRangeCollection.Add(new BandRange() { Name = source.Name, Color = source.LineColor.Value, Limit = source.Parameters[0].Value });
                                break;
                        }
                    }
                    _Gauge?.DrawRangeIndicator();
                    _Gauge?.UpdateLayout();
                }

                // The gauge's Tag holds the needle collection assigned at the end of
                // InitializeChart.
                var newvaluesource = _Gauge.Tag as ObservableCollection<CustomTuple<Path, PointerValues>>;
                foreach (IChartSourceViewModel source in sourcesGroupedByAxesList[groupIndex].Item2)
                {
                    if (source.Tag != null)
                    {
                        if (newvaluesource != null && newvaluesource.Count() > 0)
                        {
                            // Needles are found by reference: OnCreateShape stored the same Path
                            // in the source's Tag.
                            CustomTuple<Path, PointerValues> OldItemValue = newvaluesource.Where(whr =>  whr.Item1 == source.Tag as Path).FirstOrDefault();
                            if(OldItemValue != null && OldItemValue.Item2 != null && OldItemValue.Item2.NewValue != OnLoadPointerValue(source.Parameters[0]))
                            {
                                OldItemValue.Item2.NewValue = OnLoadPointerValue(source.Parameters[0]);
                            }
                        }
                    }
                }
                // A new collection instance is assigned so CurrentValueList changes, which also
                // feeds the AutoPointerValue binding set up in BuildGuageScale.
                _Gauge.CurrentValueList = new ObservableCollection<CustomTuple<Path, PointerValues>>(newvaluesource);
                // The needle value list shows a filtered query over the collection, so it is
                // refreshed to re-run that query with the new values.
                IC_NeedleValues.Items.Refresh();
                _Gauge.Tag = newvaluesource;
                }
                // Restores the gauge that was current before the loop, so later helpers still see
                // the last gauge built.
                _Gauge = lastGauge;
            }
            else
            {
                // Called off the UI thread, the same method is queued on the dispatcher, and all
                // checks run again there.
                this.Dispatcher.BeginInvoke(new Action(() => OnChartRefreshed()));
            }
        }
        /// <summary>
        /// Invoked when ViewModel has data for the whole chart.
        /// </summary>
        private void InitializeChart()
        {
            // Both counters grow once per gauge created; the second becomes the panel's column
            // count and picks the legend layout.
            int colIndex = 0;
            int numberOfColumnsRequired = 0;

            IEnumerable<IChartSourceViewModel> visibleSources = _viewModel.Sources.Where(source => source.IsVisible && source.Parameters != null && source.Parameters.Count > 0);
            List<CustomTuple<IAxisViewModel, List<IChartSourceViewModel>>> sourcesGroupedByAxesList = GroupSourcesByAxis(visibleSources).ToList();
            // Each source group builds one gauge panel in its own column; sources whose first
            // parameter is hidden get no needle.
            if (sourcesGroupedByAxesList == null)
            {
                return;
            }

            foreach (CustomTuple<IAxisViewModel, List<IChartSourceViewModel>> sourceGroup in sourcesGroupedByAxesList)
            {
                if (sourceGroup != null)
                {
                    CollectionNeedle = new ObservableCollection<CustomTuple<Path, PointerValues>>();
                    if (sourceGroup.Item1 != null)
                    {
                        // Changes to the axis units or range clear the current gauge's bands, so
                        // the next refresh finds a count mismatch and rebuilds them.
                        sourceGroup.Item1.PropertyChanged += AxisPropertyChanged;
                    }

                    Grid ParentGuideControl = CreateGaugePanel();
                    TextBlock controlLabel = CreateGaugeHeader(sourceGroup, sourcesGroupedByAxesList.Count());
                    _Gauge = CreateGaugeControl();
                    if (_Gauge != null)
                    {
                        // The half gauge sweeps 210 degrees from 165 and shows values in the
                        // separate needle list with the units as its Tag. The full gauge sweeps
                        // 300 degrees from 120 and shows the units as dial text with the list
                        // collapsed.
                        if (_Gauge.GaugeType == GaugeType.HalfGauge)
                        {
                            _Gauge.ScaleRadius = 75;
                            _Gauge.ScaleLabelRadius = 60;
                            _Gauge.ScaleStartAngle = 165;
                            _Gauge.ScaleSweepAngle = 210;
                            IC_NeedleValues.Visibility = Visibility.Visible;
                            IC_NeedleValues.Margin = new Thickness(5, 0, 5, 5);
                            _Gauge.Margin = new Thickness(5, 10, 5, 0);

                            IC_NeedleValues.Tag = sourceGroup.Item1?.Units;
                            _Gauge.DialText = string.Empty;
                        }
                        else
                        {
                            _Gauge.ScaleSweepAngle = 300;
                            _Gauge.ScaleRadius = 78;
                            _Gauge.ScaleLabelRadius = 57;
                            _Gauge.ScaleStartAngle = 120;
                            IC_NeedleValues.Visibility = Visibility.Collapsed;
                            _Gauge.Margin = new Thickness(5, 2, 5, 2);
                            _Gauge.DialText = sourceGroup.Item1?.Units;

                        }

                        // With a legend shown the gauge sits at the top-left to leave room for it;
                        // otherwise it is centered.
                        if (_Gauge.LegendVisibility == Visibility.Visible)
                        {
                            _Gauge.HorizontalAlignment = HorizontalAlignment.Left;
                            _Gauge.VerticalAlignment = VerticalAlignment.Top;
                        }
                        else
                        {
                            _Gauge.HorizontalAlignment = HorizontalAlignment.Center;
                            _Gauge.VerticalAlignment = VerticalAlignment.Top;
                        }

                        // Runs before the needles are added, so scale limits are in place first.
                        BuildGuageScale(sourceGroup.Item1);

                        ParentGuideControl.Children.Add(controlLabel);
                        ParentGuideControl.Children.Add(_Gauge);
                        Grid.SetRow(controlLabel, 0);
                        Grid.SetRow(_Gauge, 1);

                        GaugesPlaceHolder.Children.Add(ParentGuideControl);
                        Grid.SetColumn(ParentGuideControl, colIndex);
                        colIndex++;
                        numberOfColumnsRequired++;

                        if (sourceGroup.Item2 != null)
                        {
                            foreach (IChartSourceViewModel gaugeSource in sourceGroup.Item2)
                            {
                                // Limit line types become colored bands with a transparent needle;
                                // every other type becomes a visible needle.
                                switch (gaugeSource.LineType)
                                {
                                    case LineTypeT.HighBand:
                                    case LineTypeT.LowBand:
                                    case LineTypeT.TopUnsafe:
                                    case LineTypeT.BottomUnsafe:
                                        AddLimitLine(gaugeSource, _Gauge);
                                        break;

                                    default:
                                        AddDataLine(gaugeSource, _Gauge);
                                        break;
                                }
                            }
                        }

                        // The Tag gets the live needle collection that refresh later edits, while
                        // CurrentValueList gets a copy.
                        _Gauge.Tag = CollectionNeedle;
                        _Gauge.CurrentValueList = new ObservableCollection<CustomTuple<Path, PointerValues>>(CollectionNeedle);
                        // Limit needles have a transparent fill, so only data needles reach the
                        // value list. Each group overwrites this, so the list shows the last
                        // group's needles.
                        IC_NeedleValues.ItemsSource = CollectionNeedle.Where(whr => whr.Item1.Fill != System.Windows.Media.Brushes.Transparent);
                    }
                }
            }
            // After the loop _Gauge is the last gauge created, so its range indicator is drawn
            // here and its LegendVisibility decides whether a legend is placed.
            _Gauge?.DrawRangeIndicator();
            if (_Gauge?.LegendVisibility == Visibility.Visible)
            {
                UpdateLegendPlacement(numberOfColumnsRequired);
            }
            GaugesPlaceHolder.Columns = numberOfColumnsRequired;
        }

        /// <summary>
        /// Only units, maximum and minimum changes clear the bands; other axis properties are
        /// ignored.
        /// </summary>
        void AxisPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != null && (e.PropertyName == "Units" || e.PropertyName == "Maximum" || e.PropertyName == "Minimum"))
            {
                _Gauge?.BandRangeCollection.Clear();
            }
        }

        /// <summary>
        /// Adds a visible needle and a legend entry for one data source whose first parameter is
        /// visible. Legend text is 10 for small charts and the control's font size otherwise.
        /// </summary>
        private void AddDataLine(IChartSourceViewModel gaugeSource, CircularGaugeControl gauge)
        {
            if (gaugeSource.Parameters == null || gaugeSource.Parameters.Count <= 0 || !gaugeSource.Parameters[0].IsVisible)
            {
                return;
            }

            double legendTextSize = _viewModel.Height == SizeT.Small ? 10 : this.FontSize;
            SolidColorBrush lineColorBrush = Palette.GetLineColor(gaugeSource.LineColor, ref this._defaultLineColorIndex);

            ChartSeriesDataItem lengendItem = new ChartSeriesDataItem(gaugeSource, gaugeSource.Parameters[0], lineColorBrush, true, legendTextSize);
            Path pointerShape = OnCreateShape(lineColorBrush, gaugeSource);
            pointerShape.ToolTip = lengendItem?.Label;
            Binding binder = new Binding { Source = lengendItem, Path = new PropertyPath("ValueVisibility") };
            // The needle hides and shows with its legend item's ValueVisibility.
            pointerShape.SetBinding(Path.VisibilityProperty, binder); 
            // Needle values start as NaN and get real values on the first refresh.
            CollectionNeedle.Add(new CustomTuple<Path, PointerValues>(pointerShape, new PointerValues(double.NaN,double.NaN)));
            _LegendItemsorce.Add(lengendItem);
        }

        /// <summary>
        /// Builds a needle whose geometry is stretched to the gauge's pointer length by pointer
        /// thickness, here 69 by 3 from CreateGaugeControl. The path is also stored in the source's
        /// Tag, which is the key refresh uses to find it.
        /// </summary>
        Path OnCreateShape(SolidColorBrush lineColorBrush, IChartSourceViewModel gaugeSource)
        {
            Path objPath = new Path()
            {
                Stroke = lineColorBrush,
                StrokeThickness = 1,
                Width = _Gauge.PointerLength,
                Height = _Gauge.PointerThickness,
                Fill = lineColorBrush,
                Data = Geometry.Parse("M1,1 L1,10 156.63204,10.108758 156.63243,1.1332366 z"),
                RenderTransformOrigin = new Point(0, 0.5),
                RenderTransform = OnLoadtransform(_Gauge.PointerLength),
                HorizontalAlignment = HorizontalAlignment.Center,
                Stretch = Stretch.Fill,
                Tag = 0
            };
            gaugeSource.Tag = objPath;
            return objPath;
        }

        /// <summary>
        /// The rotation is the first child, so any angle set on it is applied before the shift. The
        /// shift is half the length, so a pointer length of 69 gives X = 34.5, which moves the
        /// centered path to start at the pivot.
        /// </summary>
        Transform OnLoadtransform(double value)
        {
            TransformGroup transform = new TransformGroup();
            RotateTransform rr = new RotateTransform();
            TranslateTransform tt = new TranslateTransform();
            tt.X = value / 2;
            transform.Children.Add(rr);
            transform.Children.Add(tt);
            return transform;
        }

        /// <summary>
        /// Adds a band for one limit source, plus a transparent needle so the source still has an
        /// entry in the needle collection.
        /// </summary>
        private void AddLimitLine(IChartSourceViewModel gaugeSource, CircularGaugeControl gauge)
        {
            if (gaugeSource.Parameters == null || gaugeSource.Parameters.Count <= 0 || !gaugeSource.Parameters[0].IsVisible)
            {
                return;
            }
            Path objPath = OnCreateShape(Brushes.Transparent, gaugeSource);
            CollectionNeedle.Add(new CustomTuple<Path, PointerValues>(objPath, new PointerValues(double.NaN, double.NaN)));
            double legendTextSize = _viewModel.Height == SizeT.Small ? 10 : this.FontSize;
            SolidColorBrush lineColorBrush = Palette.GetLineColor(gaugeSource.LineColor, ref this._defaultLineColorIndex);

            ChartSeriesDataItem lengendItem = new ChartSeriesDataItem(gaugeSource, gaugeSource.Parameters[0], lineColorBrush, true, legendTextSize);
            // The band takes its color from the source's own LineColor value, while the legend
            // uses the palette brush chosen above.
            gauge.BandRangeCollection.Add(new BandRange() { Name = gaugeSource.Name, Color = gaugeSource.LineColor.Value, Limit = gaugeSource.Parameters[0].Value });
            gauge.UpdateLayout();
            _LegendItemsorce.Add(lengendItem);
        }


        /// <summary>
        /// Resolve the Pointer value from IChartParameterViewModel 
        /// </summary>
        /// <param name="chartParameterViewModel"></param>
        /// <returns></returns>
        private double OnLoadPointerValue(IChartParameterViewModel chartParameterViewModel)
        {
            // Only the Manual and Auto change states give a value; any other state, or a null
            // parameter, gives NaN.
            if (chartParameterViewModel != null && chartParameterViewModel.ChangeState == ChangeState.Manual || chartParameterViewModel != null && chartParameterViewModel.ChangeState == ChangeState.Auto)
            {
                double newvalue;
                if (chartParameterViewModel.DisplayFormat != null)
                {
                    // With a display format, the value is formatted and then parsed back, so the
                    // needle matches the displayed value rather than the raw one. If the text does
                    // not parse, NaN is returned.
                    string outvalue = Formatter.Printf(chartParameterViewModel.DisplayFormat, chartParameterViewModel.Value, _viewModel.CurrentCulture);
                    if (double.TryParse(outvalue, NumberStyles.Any, _viewModel.CurrentCulture, out newvalue))
                    {
                        return newvalue;
                    }
                }
                else
                {
                    if (double.TryParse(chartParameterViewModel.Value.ToString(), NumberStyles.Any, _viewModel.CurrentCulture, out newvalue))
                    {
                        return newvalue;
                    }

                }

            }
            return double.NaN;
        }

        #region Private methods

        /// <summary>
        ///  Check the ChartSourcesViewModels axis based on that grouped the sources for multi gauges
        /// </summary>
        /// <param name="sources"></param>
        /// <returns>returns the multiple CustomTuple</returns>
        private IEnumerable<CustomTuple<IAxisViewModel, List<IChartSourceViewModel>>> GroupSourcesByAxis(IEnumerable<IChartSourceViewModel> sources)
        {
            // Groups keep the order in which their first source appears. Sources with the same
            // axis object share a group, and each source without an axis gets a group of its own.
            // For example, A(axis X), B(no axis), C(axis X) give [X: A, C] and [null: B].
            List<CustomTuple<IAxisViewModel, List<IChartSourceViewModel>>> CustomTupleobjs = new List<CustomTuple<IAxisViewModel, List<IChartSourceViewModel>>>();
            foreach (IChartSourceViewModel source in sources)
            {
                if (source.VerticalAxis == null)
                {
                    CustomTupleobjs.Add(new CustomTuple<IAxisViewModel, List<IChartSourceViewModel>>(null, new List<IChartSourceViewModel>() { source }));
                    continue;
                }
                // The axis match is by reference, so two equal-looking axis objects still form
                // separate groups.
                CustomTuple<IAxisViewModel, List<IChartSourceViewModel>> existingSourceGroup = CustomTupleobjs.FirstOrDefault(x => x.Item1 == source.VerticalAxis);
                if (existingSourceGroup == null)
                {
                    CustomTupleobjs.Add(new CustomTuple<IAxisViewModel, List<IChartSourceViewModel>>(source.VerticalAxis, new List<IChartSourceViewModel>() { source }));
                }
                else
                {
                    existingSourceGroup.Item2.Add(source);
                }
            }
            return CustomTupleobjs;
        }

        /// <summary>
        ///  Build the gaugecontrol title based on sourceGroup and numberOfSourceGroups
        /// </summary>
        /// <param name="sourceGroup"></param>
        /// <param name="numberOfSourceGroups"></param>
        /// <returns></returns>
        private TextBlock CreateGaugeHeader(CustomTuple<IAxisViewModel, List<IChartSourceViewModel>> sourceGroup, int numberOfSourceGroups)
        {
            // A group with several sources always has an axis, as GroupSourcesByAxis builds them,
            // so it is titled by the axis. A lone gauge whose single source has at most one
            // parameter gets no title. Anything else is titled by its first source.
            string headerLabel = ((sourceGroup?.Item2.Count > 1) ? sourceGroup.Item1.Label : (numberOfSourceGroups == 1 && sourceGroup.Item2[0].Parameters.Count <= 1) ? string.Empty : sourceGroup.Item2[0].Label);
            string HeaderHelp = ((sourceGroup.Item2.Count > 1) ? sourceGroup.Item1.Help : (numberOfSourceGroups == 1 && sourceGroup.Item2[0].Parameters.Count <= 1) ? string.Empty : sourceGroup.Item2[0].Help);
            TextBlock controlLabel = new TextBlock()
            {
                Text = headerLabel,
                TextTrimming = TextTrimming.CharacterEllipsis,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new Thickness(0, 0, 0, 4)
            };
            // The header is collapsed only when it is empty on a lone gauge; with several gauges
            // an empty header keeps its row, so the gauges stay aligned.
            controlLabel.Visibility = String.IsNullOrEmpty(headerLabel) && numberOfSourceGroups == 1 ? Visibility.Collapsed : Visibility.Visible;
            controlLabel.ToolTip = new CustomToolTip() { Content = new LabelHelpToolTipViewModel(headerLabel, HeaderHelp) };
            ToolTipService.SetShowOnDisabled(controlLabel, true); ;
            return controlLabel;
        }

        /// <summary>
        ///  Create circulargaugecontrolgrid 
        /// </summary>
        /// <returns></returns>
        private Grid CreateGaugePanel()
        {
            // Two rows: 16 pixels for the header, and the rest for the gauge.
            Grid ParentGuideControl = new Grid()
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Margin = new Thickness(2, 0, 2, 0),
                RowDefinitions =
                    {
                        new RowDefinition() { Height = new GridLength(16) },// Row 1 - Header text
                        new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) }   // Row 2 -  gauge control
                    }
            };

            return ParentGuideControl;
        }

        /// <summary>
        ///  Create Gauge control with Predefined properties 
        /// </summary>
        /// <returns></returns>
        private CircularGaugeControl CreateGaugeControl()
        {
            // Tag starts as this view, and InitializeChart later replaces it with the gauge's
            // needle collection.
            var Gauge = new CircularGaugeControl()
            {
                Tag = this,
                PointerCapRadius = 14,
                RangeIndicatorThickness = 1,
                RangeExternalIndicatorThickness = 5,
                Foreground = System.Windows.Media.Brushes.Black,
                RangeIndicatorLightRadius = 0,
                RangeIndicatorLightOffset = 70,
                ScaleLabelSize = new Size(50, 15),
                ScaleLabelFontSize = 10,
                ScaleLabelForeground = System.Windows.Media.Colors.Black,
                MajorTickSize = new Size(8, 2),
                MinorTickSize = new Size(4, 1),
                MajorTickColor = System.Windows.Media.Colors.Black,
                MinorTickColor = System.Windows.Media.Colors.Black,
                ImageOffset = -50,
                GaugeBackgroundColor = System.Windows.Media.Colors.Transparent,
                PointerThickness = 3,
                DialTextFontSize = 10,
                DialTextColor = System.Windows.Media.Colors.Black,
                Radius = 85,
                RangeIndicatorRadius = 77,
                RangeExternalIndicatorRadius = 77,
                DialTextOffset = 70,
                PointerLength = 69,
                BandRangeCollection = new ObservableCollection<BandRange>()
            };

            // When GaugeStyle is found, its GaugeType and LegendVisibility setter values are
            // parsed from text and stored, including on GetGaugeType. Later gauges built without
            // that style take those stored values and use CloneGaugeStyle.
            Gauge.Style = this.TryFindResource("GaugeStyle") as Style;
            if (Gauge?.Style != null && Gauge.Style.Setters != null)
            {
                foreach (Setter setter in Gauge.Style.Setters)
                {
                    if (setter.Property == CircularGaugeControl.GaugeTypeProperty)
                    {
                        GaugeType gaugeType = (GaugeType)Enum.Parse(typeof(GaugeType), setter.Value.ToString());
                        _GaugeType = gaugeType;
                        GetGaugeType.GaugeType = gaugeType;
                    }
                    else if (setter.Property == CircularGaugeControl.LegendVisibilityProperty)
                    {
                        Visibility legendVisibility = (Visibility)Enum.Parse(typeof(Visibility), setter.Value.ToString());
                        _GaugeLegendVisibility = legendVisibility;
                        GetGaugeType.LegendVisibility = legendVisibility;
                    }
                }
            }
            else
            {
                Gauge.GaugeType = GetGaugeType.GaugeType;
                Gauge.LegendVisibility = GetGaugeType.LegendVisibility;
                Gauge.Style = this.TryFindResource("CloneGaugeStyle") as Style;
            }

            return Gauge;
        }

        /// <summary>
        ///  Create Guidescale based on the axis
        /// </summary>
        /// <param name="axis"></param>
        private void BuildGuageScale(IAxisViewModel axis)
        {
            // A range counts only when both bounds are set and the minimum is not above the
            // maximum.
            if (axis != null && axis.Maximum != null && axis.Minimum != null && axis.Minimum <= axis.Maximum)
            {
                double maximum = axis.Maximum.Value;
                double minimum = axis.Minimum.Value;
                // For a non-linear axis, bounds at or below zero become 0.1; for example, -5 to
                // 100 becomes 0.1 to 100.
                _Gauge.MinValue = axis.Linear ? minimum : ((minimum <= 0)? 0.1 : minimum);

                _Gauge.MaxValue = axis.Linear ? maximum : ((maximum <= 0)? 0.1 : maximum );

                if (axis.Linear)
                {
                    // For a linear axis the divisions are set to 5 major and 5 minor.
                    int tickLabelMaxLength = GetMaxTextLength(_Gauge.MinValue, _Gauge.MaxValue, _viewModel.CurrentCulture);
                    if (axis.Maximum == 0 && axis.Minimum == 0 || axis.Minimum == axis.Maximum)
                    {
                        _Gauge.MajorDivisionsCount = 5;
                        _Gauge.MinorDivisionsCount = 5;
                    }
                    else
                    {
                        _Gauge.MajorDivisionsCount = 5;
                        _Gauge.MinorDivisionsCount = 5;
                    }
                }
            }
            else
            {
                // Without a usable range, the gauge's AutoPointerValue is bound to its own
                // CurrentValueList, so it receives the needle values each time that list is
                // replaced.
                _Gauge.MajorDivisionsCount = 5;
                _Gauge.MinorDivisionsCount = 5;
                Binding obserableBinding = new Binding { Source = _Gauge, Path = new PropertyPath("CurrentValueList") };
                _Gauge.SetBinding(CircularGaugeControl.AutoPointerValueProperty, obserableBinding); 
            }
        }

        /// <summary>
        /// Returns the tick major interval count
        /// </summary>
        /// <param name="tickLabelMaxLength"></param>
        /// <returns></returns>
        private int GetMajorIntervalCount(int tickLabelMaxLength)
        {
            // Small charts get 2 intervals. Below Big it is 5 when labels are at most 5 characters
            // and 2 otherwise. At Big it is 8 or 5 for a half gauge and 10 or 5 for a full gauge.
            if (_viewModel.Height <= SizeT.Small)
            {
                return 2;
            }
            if (_viewModel.Height < SizeT.Big)
            {
                if (tickLabelMaxLength <= 5)
                    return 5;
                return 2;
            }
            if (_Gauge.GaugeType == GaugeType.HalfGauge)
            {
                if (tickLabelMaxLength <= 5)
                    return 8;
                return 5;
            }
            else
            {
                if (tickLabelMaxLength <= 5)
                    return 10;
                return 5;
            }
        }

        /// <summary>
        /// Returns the maximum text length of tick length
        /// </summary>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        /// <returns></returns>
        private static int GetMaxTextLength(double value1, double value2, CultureInfo cultureInfo)
        {
            // The "#" pattern drops trailing zeros and the leading zero; for example, 0.5 and 100
            // give ".5" and "100", so the result is 3.
            int tickLabelMaxLength1 = (value1.ToString("#.###############", cultureInfo).Length);
            int tickLabelMaxLength2 = (value2.ToString("#.###############", cultureInfo).Length);
            return (tickLabelMaxLength1 <= tickLabelMaxLength2) ? tickLabelMaxLength2 : tickLabelMaxLength1;
        }

        private void UpdateLegendPlacement(int numberOfColumnsRequired)
        {
            // A single gauge gets the vertical legend beside it in column 1. Several gauges get
            // the horizontal legend in row 2, under all the gauges and spanning both columns.
            _LegendItems = numberOfColumnsRequired == 1 ? this.FindResource("VerticalLegend") as ItemsControl : this.FindResource("HorizontalLegend") as ItemsControl;
            if (_LegendItems == null)
            {
                return;
            }
            _LegendItems.Margin = new Thickness(2, 8, 2, 0);
            _LegendItems.ItemsSource = _LegendItemsorce;

            if (numberOfColumnsRequired == 1)
            {
                _LegendItems.HorizontalAlignment = HorizontalAlignment.Left;
                _LegendItems.HorizontalContentAlignment = HorizontalAlignment.Left;
                _LegendItems.VerticalAlignment = VerticalAlignment.Center;
                Grid.SetColumn(_LegendItems, 1);
                Grid.SetRow(_LegendItems, 0);
                Grid.SetRowSpan(_LegendItems, 3);
                Grid.SetColumnSpan(_LegendItems, 1);
                Grid.SetRowSpan(GaugesPlaceHolder, 2);
                Grid.SetColumnSpan(GaugesPlaceHolder, 1);

                Grid.SetColumnSpan(ControlTitle, 1);
            }
            else
            {
                _LegendItems.HorizontalAlignment = HorizontalAlignment.Center;
                Grid.SetColumn(_LegendItems, 0);
                Grid.SetRow(_LegendItems, 2);
                Grid.SetColumnSpan(_LegendItems, 2);
                Grid.SetRowSpan(_LegendItems, 1);

                Grid.SetRowSpan(GaugesPlaceHolder, 1);
                Grid.SetColumnSpan(GaugesPlaceHolder, 2);

                Grid.SetColumnSpan(ControlTitle, 2);
            }
            // The legend is added only once, so repeated placements just move it.
            if (!(ControlPlaceHolder.Children.Contains(_LegendItems)))
            {
                ControlPlaceHolder.Children.Add(_LegendItems);
            }
        }

        /// <summary>
        /// Clear the set values from GaugeControlView 
        /// </summary>
        private void UninitializeChart()
        {
            // Legend items are disposed and the list cleared before the gauge panels are removed,
            // so the next build starts with an empty legend and the first palette color.
            if (_LegendItems != null)
            {
                _LegendItems.ItemsSource = null;
                _LegendItems = null;
                CollectionNeedle = null;
            }
            foreach (ChartSeriesDataItem lengenditem in _LegendItemsorce)
            {
                lengenditem.Dispose();
            }
            if (_LegendItemsorce != null)
            {
                _LegendItemsorce.Clear();
            }

            if (_disposed)
            {
                Dispose();
            }

            GaugesPlaceHolder.Children.Clear();
            _defaultLineColorIndex = 0;
            _initialized = false;
            _Gauge = null;
        }

        #endregion Private methods

        #region IDisposable implementation

        /// <summary>
        /// Unitializes the Gauge Control View
        /// </summary>
        public void Dispose()
        {
            // A second call does nothing.
            if (_disposed)
            {
                return;
            }

            UninitializeChart();

            // This view treats the view model as its own: it unsubscribes first, so no further
            // update or refresh arrives, then disposes it.
            if (_viewModel != null)
            {
                _viewModel.ChartUpdated -= OnChartUpdated;
                _viewModel.ChartRefreshed -= OnChartRefreshed;
                _viewModel.Dispose();
            }

            if (_Gauge != null)
            {
                _Gauge.Dispose();
                _Gauge = null;
            }
            _LegendItems = null;
            _disposed = true;
        }

        #endregion IDisposable implementation
    }
}
