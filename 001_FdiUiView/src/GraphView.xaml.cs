/*
 * Renders a view model's visible waveforms into a ChartDirector XYChart shown in a WinForms chart
 * viewer, building a new chart object on every change instead of patching the old one. Waveform,
 * data point, axis, collection and viewport events all lead to CreateChart, queued through the
 * Dispatcher. CreateChart puts the first waveform on the built-in y axis and adds left-hand axes,
 * keyed by name, for the others. Each axis has a LocalVerticalAxis record that holds its full and
 * zoomed range, which is pushed to the viewer through setFullRange. The zoom buttons scale those
 * ranges by ten percent, and overlay callbacks swap the live chart for a snapshot image.
 */
using ChartDirector;
using Fdi.Ui.Common;
using Fdi.Ui.View.Charts;
using Fdi.Ui.View.Charts.AxisChart;
using Fdi.Ui.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Forms = System.Windows.Forms;

namespace Fdi.Ui.View
{
    /// <summary>
    /// Dynamic generic xy axis view. 
    /// </summary>
    public partial class GraphView : ContentControl, IDisposable
    {
        #region Member Variables
        /// <summary>
        /// Source of waveforms, axes and culture. Handlers attached to it and its children are
        /// detached again in UninitializeGraph, which Dispose calls.
        /// </summary>
        private readonly IGraphViewModel _viewModel;
        /// <summary>
        /// Set after the first GraphUpdated notification, so ProcessInitialGraphLayoutUpdate, which
        /// attaches the per-waveform handlers, runs only once for this view.
        /// </summary>
        private bool _graphInitialized;

        /// <summary>
        /// Chart data for the drawing area
        /// </summary>
        private XYChart _XYChart;

        /// <summary>
        /// Running palette index passed by ref to Palette.GetLineColor. CreateChart resets it to 0,
        /// so waveforms get the same default colors in the same order on every rebuild.
        /// </summary>
        private int _defaultLineColorIndex;

        /// <summary>
        /// The species xAxis labels
        /// </summary>
        private double[] _XDataset;

        /// <summary>
        /// To geet the maximum count of xy points
        /// </summary>
        private int _xyDataPointCount;

        /// <summary>
        /// The axis view model that raised the last axis change
        /// </summary>
        private IAxisViewModel _AxisViewModel;

        /// <summary>
        /// Helps to set the initial value of graph
        /// </summary>
        private bool _IsInitialized;

        /// <summary>
        /// Count of list items
        /// </summary>
        private int _ListCount;

        /// <summary>
        /// Count for overlay value indicators
        /// </summary>
        private int _OverlayCount;

        /// <summary>
        /// Offset for rendering the next Y axis
        /// </summary>
        private int _YAxisoffsetCount = 5;

        /// <summary>
        /// Observable collection for vertical axis
        /// </summary>
        private ObservableCollection<CustomTuple<string, Axis>> _YAxislabelCollection;

        /// <summary>
        /// Collection for Invoke id
        /// </summary>
        private List<Guid> _InvokeIdCollection;

        /// <summary>
        /// Observable collection for XyPoints
        /// </summary>
        private ObservableCollection<double> _XYPointsCollection;

        /// <summary>
        /// To differtiate the first axis of the graph
        /// </summary>
        private bool _IsFirstItem = true;

        /// <summary>
        /// Observable collection for storing local vertical axis 
        /// </summary>
        private ObservableCollection<LocalVerticalAxis> _VarticalAxisCollection;

        /// <summary>
        /// Count for drawing crossing line in vertical axis
        /// </summary>
        private int xAxisValueCount;

        /// <summary>
        /// Lowest and highest value plotted on each vertical axis in this chart pass, by axis name
        /// </summary>
        private readonly Dictionary<string, double> yMinValues = new Dictionary<string, double>();
        /// <summary>
        /// An axis name missing from either dictionary reads as 0 in updataYaxisMaxMinValue, so the
        /// tracked range always includes 0.
        /// </summary>
        private readonly Dictionary<string, double> yMaxValues = new Dictionary<string, double>();

        /// <summary>
        /// If zoom enabled in axis values
        /// </summary>
        private bool _IsZoomEnabled;

        /// <summary>
        /// If axis maximum value is defined
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is x axis maximum value defined; otherwise, <c>false</c>.
        /// </value>
        private bool _IsXAxisMaxValueDefined;
        #endregion Member Variables

        /// <summary>
        /// Per-axis range record keyed by AxisName. AxisMinValue and AxisMaxValue hold the full
        /// range, the two zoom properties hold the range currently shown, and IsUpdateFullRange
        /// marks that the zoom range still has to be pushed to the chart viewer.
        /// </summary>
        private class LocalVerticalAxis : INotifyPropertyChanged
        {
            #region Declaring properties
            private string _AxisName;
            public string AxisName
            {
                get
                {
                    return _AxisName;
                }

                set
                {
                    _AxisName = value;
                    // Each setter raises PropertyChanged even when the new value equals the old
                    // one.
                    OnPropertyChanged("AxisName");
                }
            }

            /// <summary>
            /// Default Minimum value set to zero 
            /// </summary>
            private double? _AxisMinValue = 0;
            /// <summary>
            /// Nullable, but the range pushes and zoom code cast it straight to double, so a null
            /// here throws InvalidOperationException there.
            /// </summary>
            public double? AxisMinValue
            {
                get
                {
                    return _AxisMinValue;
                }

                set
                {
                    _AxisMinValue = value;
                    OnPropertyChanged("AxisMinValue");
                }
            }

            /// <summary>
            /// Default Maximum value set to one
            /// </summary>
            private double? _AxisMaxValue = 1;
            public double? AxisMaxValue
            {
                get
                {
                    return _AxisMaxValue;
                }

                set
                {
                    _AxisMaxValue = value;
                    OnPropertyChanged("AxisMaxValue");
                }
            }

            /// <summary>
            /// Initial zoomed minimum value set to zero
            /// </summary>
            private double? _AxisZoomMinValue = 0;
            public double? AxisZoomMinValue
            {
                get
                {
                    return _AxisZoomMinValue;
                }

                set
                {
                    _AxisZoomMinValue = value;
                    OnPropertyChanged("AxisZoomMinValue");
                }
            }

            /// <summary>
            /// Initial zoomed maximum value set to one
            /// </summary>
            private double? _AxisZommMaxValue = 1;
            public double? AxisZommMaxValue
            {
                get
                {
                    return _AxisZommMaxValue;
                }

                set
                {
                    _AxisZommMaxValue = value;
                    OnPropertyChanged("AxisZommMaxValue");
                }
            }
            /// <summary>
            /// Set whenever a range changes. OnYAxisRangeUpdate and OnYAxisUpdateRangeUpdate
            /// consume it: they call setFullRange with the zoom values and then reset it to false.
            /// </summary>
            private bool _IsUpdateFullRange;
            public bool IsUpdateFullRange
            {
                get
                {
                    return _IsUpdateFullRange;
                }
                set
                {
                    _IsUpdateFullRange = value;
                    OnPropertyChanged("IsUpdateFullRange");
                }
            }

            /// <summary>
            /// Raises PropertyChanged with the given property name when at least one handler is
            /// attached.
            /// </summary>
            private void OnPropertyChanged(string name)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
            #endregion Declaring properties
        }

        #region reload a control to set win form host visibility as collapsed if graph visibility is false
        /// <summary>
        /// Imports the print window.
        /// </summary>
        /// <param name="hwnd">The HWND.</param>
        /// <param name="hDC">The h device context.</param>
        /// <param name="nFlags">The n flags.</param>
        /// <returns>true/false</returns>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool PrintWindow(IntPtr hwnd, IntPtr hDC, uint nFlags);

        /// <summary>
        /// Frees the GDI bitmap handle that Bitmap.GetHbitmap creates in GetScreenInt. The managed
        /// Bitmap does not own that handle, so it must be released separately.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        #endregion reload a control to set win form host visibility as collapsed if graph visibility is false

        #region Initialize localized text
        /// <summary>
        /// Gets the select waveform text.
        /// </summary>
        public string SelectWaveformText { get; private set; }

        /// <summary>
        /// Gets the select key point XText.
        /// </summary>
        public string XText { get; private set; }

        /// <summary>
        /// Gets the select key point YText.
        /// </summary>
        public string YText { get; private set; }

        /// <summary>
        /// Gets the select key point XText.
        /// </summary>
        public string KeyPointXText { get; private set; }

        /// <summary>
        /// Gets the select key point YText.
        /// </summary>
        public string KeyPointYText { get; private set; }

        /// <summary>
        /// Gets the edit graph  text.
        /// </summary>
        public string EditGraphText { get; private set; }

        /// <summary>
        /// Gets the select key points  text.
        /// </summary>
        public string KeyPointsText { get; private set; }

        /// <summary>
        /// Initializes the localized text.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        private void InitializeLocalizedText(IGraphViewModel viewModel)
        {
            // These properties are set only here, so they reflect the view model's culture at
            // construction time.
            this.SelectWaveformText = Localizer.GetLocalizedString(viewModel, ResourceKey.Select_Waveform);
            this.XText = Localizer.GetLocalizedString(viewModel, ResourceKey.Select_X);
            this.YText = Localizer.GetLocalizedString(viewModel, ResourceKey.Select_Y);
            this.KeyPointXText = Localizer.GetLocalizedString(viewModel, ResourceKey.Select_KeyPointX);
            this.KeyPointYText = Localizer.GetLocalizedString(viewModel, ResourceKey.Select_KeyPointY);
            this.EditGraphText = Localizer.GetLocalizedString(viewModel, ResourceKey.Edit_Graph);
            this.KeyPointsText = Localizer.GetLocalizedString(viewModel, ResourceKey.Select_KeyPoints);
        }

        #endregion Initialize localized text

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphView"/> class.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        public GraphView(IGraphViewModel viewModel)
        {
            // set the culture based on the language code we have loaded
            var xmlLanguage = XmlLanguage.GetLanguage(viewModel.CurrentCulture.Name);
            // The element's Language is set from the view model culture before
            // InitializeComponent, so bindings in the loaded XAML format values for that culture.
            this.SetValue(LanguageProperty, xmlLanguage);
            InitializeComponent();
            // The XAML bindings and the header binding to Label resolve against this view model.
            this.DataContext = viewModel;
            InitializeLocalizedText(viewModel);
            _InvokeIdCollection = new List<Guid>();
            // The horizontal viewport shows 20 percent of the full range, pinned to the right end:
            // width 0.2 gives left 1 - 0.2 = 0.8.
            this.chartViewer.ViewPortWidth = 0.2;
            this.chartViewer.ViewPortLeft = 1 - this.chartViewer.ViewPortWidth;
            _viewModel = viewModel;

            _graphHeader.SetBinding(TextBlock.TextProperty, new Binding("Label"));

            #region Set chart license
            // Reads the ChartDirector license code from a text file embedded in this assembly. The
            // resource name must match the embedded file's namespace-qualified name.
            Assembly _Assembly = Assembly.GetExecutingAssembly();
            if (_Assembly != null)
            {
                using (Stream _Stream = _Assembly.GetManifestResourceStream("Fdi.Ui.View.Charts.License.txt"))
                {
                    Chart.setLicenseCode(new StreamReader(_Stream).ReadToEnd());
                }
            }

            #endregion Set chart license

            // The collections are created once here. UninitializeGraph sets them back to null.
            if (_YAxislabelCollection == null)
            {
                _YAxislabelCollection = new ObservableCollection<CustomTuple<string, Axis>>();
            }

            if (_XYPointsCollection == null)
            {
                _XYPointsCollection = new ObservableCollection<double>();
            }

            // The WinForms host stays collapsed until its Loaded event makes it visible in
            // winformHost_Loaded.
            this.winformHost.Visibility = Visibility.Collapsed;

            // Placeholder chart of a fixed 500 x 250 size, shown until the first CreateChart
            // replaces it with one sized to the control. Its plot area is 500 - (5 + 60) = 435
            // wide and 250 - 70 = 180 high.
            _XYChart = new XYChart(500, 250);

            _XYChart.setPlotArea(_YAxisoffsetCount, 10, _XYChart.getWidth() - (_YAxisoffsetCount + 60), _XYChart.getHeight() - 70, 0xffffff, -1, -1, Chart.Transparent, Chart.Transparent);
            // Only the first GraphUpdated notification lays out the graph. Later ones return at
            // once because _graphInitialized is set.
            _viewModel.GraphUpdated += (s, e) =>
            {
                if (_graphInitialized)
                {
                    return;
                }

                this.ProcessInitialGraphLayoutUpdate();
                _graphInitialized = true;
            };

            // HorizontalAxis and IsEnabled changes on the view model queue a rebuild in
            // OnGraphPropertyChanged.
            _viewModel.PropertyChanged += new PropertyChangedEventHandler(OnGraphPropertyChanged);
            if (viewModel.DeviceUiInstanceManager != null)
            {
                if (viewModel.DeviceUiInstanceManager.WindowFactory != null)
                {
                    // Overlay show and hide callbacks let the view replace the hosted chart with a
                    // snapshot while overlays are open.
                    viewModel.DeviceUiInstanceManager.WindowFactory.OverlayEventHandlerCallback += this.OnOverlayEventHandler;
                }
            }

            // Scrolling, zooming and updateViewPort calls raise ViewPortChanged, which queues a
            // rebuild when the viewer reports the chart needs updating.
            this.chartViewer.ViewPortChanged += new WinViewPortEventHandler(this.ChartViewer_ViewPortChanged);
            this.chartViewer.Chart = _XYChart;
        }

        /// <summary>
        /// Releases the graph event subscriptions.
        /// </summary>
        public void Dispose()
        {
            // Only detaches handlers and clears state. The chart viewer and its ChartDirector
            // objects are not disposed here.
            this.UninitializeGraph();
        }

        /// <summary>
        /// View port changed event
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="WinViewPortEventArgs"/> instance containing the event data.</param>
        private void ChartViewer_ViewPortChanged(object sender, WinViewPortEventArgs e)
        {
            // The rebuild is queued with BeginInvoke instead of running inside the viewer's event,
            // so CreateChart replaces the viewer's chart after this handler has returned.
            if (e.NeedUpdateChart)
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    this.CreateChart();
                }));
            }
        }

        /// <summary>
        /// Handler for a graph property changed event. 
        /// </summary>
        /// <param name="sender">sender of the notification</param>
        /// <param name="e">The event args.</param>
        private void OnGraphPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Both property names lead to the same queued rebuild. Other view model properties are
            // ignored.
            if (e.PropertyName == "HorizontalAxis")
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    this.CreateChart();
                }));
            }
            else if (e.PropertyName == "IsEnabled")
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    this.CreateChart();
                }));
            }
        }

        /// <summary>
        /// Updates the layout when the data is loaded.
        /// </summary>
        private void ProcessInitialGraphLayoutUpdate()
        {
            // Removing the handler before adding it keeps a single subscription if this runs again
            // for the same collection.
            if (_viewModel.VisibleWaveforms != null)
            {
                ((System.Collections.Specialized.INotifyCollectionChanged)_viewModel.VisibleWaveforms).CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(OnWaveformsCollectionChanged);
                ((System.Collections.Specialized.INotifyCollectionChanged)_viewModel.VisibleWaveforms).CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(OnWaveformsCollectionChanged);
            }

            // Each non-null waveform gets handlers on its vertical axis, on each XY data point
            // present now, and on itself. Points added to XyDataPoints later are not subscribed
            // here.
            foreach (IWaveformViewModel loopWaveform in _viewModel.VisibleWaveforms)
            {
                if (loopWaveform == null)
                {
                    continue;
                }

                if (loopWaveform.VerticalAxis != null)
                {
                    loopWaveform.VerticalAxis.PropertyChanged += new PropertyChangedEventHandler(VerticalAxis_PropertyChanged);
                }

                if (loopWaveform.XyDataPoints != null)
                {
                    foreach (IWaveformCoordinateViewModel loopDataPoint in loopWaveform.XyDataPoints)
                    {
                        loopDataPoint.PropertyChanged += new PropertyChangedEventHandler(DataPoint_PropertyChanged);
                    }
                }

                loopWaveform.PropertyChanged += new PropertyChangedEventHandler(WaveForm_PropertyChanged);
            }

            // Draws the first chart once the current dispatcher work has finished.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                this.CreateChart();
            }));
        }

        #region Chart

        #region Chart creation
        /// <summary>
        /// Creates the chart for all visible waveforms.
        /// </summary>
        public void CreateChart()
        {
            // Every pass starts from a new XYChart, so all layers, marks and axes of the previous
            // pass are dropped. The counters restart too: colors from index 0 and the axis offset
            // from 5 px.
            _defaultLineColorIndex = 0;
            _YAxisoffsetCount = 5;
            // Chart size follows the control: an ActualWidth of 800 and an ActualHeight of 400
            // give a chart of 800 - 210 - 5 = 585 by 400 - 60 = 340 pixels.
            _XYChart = new XYChart((int)this.ActualWidth - 210 - _YAxisoffsetCount, (int)this.ActualHeight - 60);
            // Clips the plotted data to the plot area, so lines outside a zoomed range are not
            // drawn over the axes.
            _XYChart.setClipping();
            if (_viewModel?.VisibleWaveforms.Count != 0)
            {
                // With waveforms present, the plot area starts at the current offset.
                // UpdateSingleSourceLayer and CreateYAxis move its left edge again as they add
                // axes.
                _XYChart.setPlotArea(_YAxisoffsetCount, 20, _XYChart.getWidth() - (_YAxisoffsetCount + 60), _XYChart.getHeight() - 70, 0xffffff, -1, -1, Chart.Transparent, Chart.Transparent);
            }

            // The first non-null waveform of this pass goes on the chart's built-in y axis. Later
            // ones go through CreateYAxis.
            _IsFirstItem = true;
            yMinValues.Clear();
            yMaxValues.Clear();
            this.ClearYAxisCollection();
            if (_viewModel.HorizontalAxis != null)
            {
                // A configured horizontal maximum is kept as the only entry of
                // _XYPointsCollection. CreateXAxis appends it after each waveform's X values so
                // the x axis reaches that maximum.
                if (_viewModel.HorizontalAxis.Maximum.HasValue && _XYPointsCollection != null)
                {
                    _XYPointsCollection.Clear();
                    _XYPointsCollection.Add(_viewModel.HorizontalAxis.Maximum.Value);
                    // Nothing here resets this flag. After one maximum has been seen, later passes
                    // without a maximum keep appending the last stored value.
                    _IsXAxisMaxValueDefined = true;
                }
            }

            foreach (IWaveformViewModel waveform in _viewModel.VisibleWaveforms)
            {
                if (waveform == null)
                {
                    continue;
                }

                if (_IsFirstItem)
                {
                    this.UpdateSingleSourceLayer(waveform);
                    _IsFirstItem = false;
                }
                else
                {
                    // Later waveforms get their own y axis or share one with the same name. Their
                    // data layer is added before their key-point layer, the reverse of the order
                    // in UpdateSingleSourceLayer.
                    Axis yAxis = this.CreateYAxis(waveform);
                    var lineColor = Palette.GetLineColor(waveform.LineColor, ref _defaultLineColorIndex);
                    // A new WaveformUiInfo each pass means DataSeries and KeyPointsSeries start
                    // out null, so the plot helpers always create new layers on the new chart.
                    WaveformUiInfo waveformUiInfo = new WaveformUiInfo { Color = lineColor, YAxis = yAxis };
                    // Tag is filled only once, so it keeps the first pass's info object while this
                    // pass draws with the local one. WaveForm_PropertyChanged only checks that Tag
                    // holds a WaveformUiInfo.
                    if (waveform.Tag == null)
                    {
                        waveform.Tag = waveformUiInfo;
                    }

                    this.UpdateWaveformDataPlot(waveform, waveformUiInfo);
                    this.UpdateWaveformKeyPointsPlot(waveform, waveformUiInfo);
                    string axisName = waveform.VerticalAxis != null ? waveform.VerticalAxis.Name : waveform.Name;
                    // Registers the axis range record if it is missing and pushes any pending
                    // range to the viewer.
                    this.OnYAxisRangeUpdate(axisName, waveform);
                }
            }

            // Handing the finished chart to the viewer redraws it. _IsInitialized then lets
            // DataPoint_PropertyChanged queue rebuilds.
            this.chartViewer.Chart = _XYChart;
            _IsInitialized = true;
        }

        /// <summary>
        /// Clears the y axis collection when more than one axis is stored.
        /// </summary>
        private void ClearYAxisCollection()
        {
            // Keeps the collection when it holds at most one entry, and does nothing when it is
            // null. With two or more entries, all are dropped and rebuilt by this pass.
            if (_YAxislabelCollection?.Count > 1)
            {
                _YAxislabelCollection.Clear();
            }
        }

        /// <summary>
        /// Adds the first waveform on the default y axis of the chart.
        /// </summary>
        /// <param name="waveForm">The waveform to add.</param>
        private void UpdateSingleSourceLayer(IWaveformViewModel waveForm)
        {
            if (waveForm == null)
            {
                return;
            }

            // Example: from the reset offset of 5, the first axis moves the plot's left edge to 65
            // px. On a 585 px chart the plot is then 585 - (65 + 20) = 500 px wide.
            _YAxisoffsetCount += 60;                     // Add offset for rendering y axis
            _XYChart.setPlotArea(_YAxisoffsetCount, 20, _XYChart.getWidth() - (_YAxisoffsetCount + 20), _XYChart.getHeight() - 70, 0xffffff, -1, -1, Chart.Transparent, Chart.Transparent);
            var lineColor = Palette.GetLineColor(waveForm.LineColor, ref _defaultLineColorIndex);
            // The first waveform uses the chart's built-in y axis, not an added one.
            WaveformUiInfo waveformUiInfo = new WaveformUiInfo { Color = lineColor, YAxis = _XYChart.yAxis() };
            if (waveForm.Tag == null)
            {
                waveForm.Tag = waveformUiInfo;
            }

            this.UpdateWaveformKeyPointsPlot(waveForm, waveformUiInfo);
            this.UpdateWaveformDataPlot(waveForm, waveformUiInfo);
            // Records the axis name against the built-in y axis unless that name is already
            // stored, so CreateYAxis finds it for later waveforms with the same name.
            if (waveForm.VerticalAxis != null && _YAxislabelCollection != null)
            {
                if (_YAxislabelCollection.Count == 0)
                {
                    _YAxislabelCollection.Add(new CustomTuple<string, Axis>(waveForm.VerticalAxis.Name, _XYChart.yAxis()));
                    this.AddVerticalAxis(waveForm);
                }
                else if (_YAxislabelCollection.Where(whr => whr.Item1 == waveForm.VerticalAxis.Name).FirstOrDefault() == null)
                {
                    _YAxislabelCollection.Add(new CustomTuple<string, Axis>(waveForm.VerticalAxis.Name, _XYChart.yAxis()));
                    this.AddVerticalAxis(waveForm);
                }
            }
            else if (_YAxislabelCollection != null
                && _YAxislabelCollection.Where(whr => whr.Item1 == waveForm.Name).FirstOrDefault() == null)
            {
                // Without a VerticalAxis, the waveform's own name keys the axis.
                _YAxislabelCollection.Add(new CustomTuple<string, Axis>(waveForm.Name, _XYChart.yAxis()));
                this.AddVerticalAxis(waveForm);
            }

            // The axis title is the VerticalAxis label, or null when the waveform has no
            // VerticalAxis.
            _XYChart.yAxis().setTitle(waveForm.VerticalAxis?.AxisLabel, "Arial", 9).setAlignment(Chart.Left);
            string axisName = waveForm.VerticalAxis != null ? waveForm.VerticalAxis.Name : waveForm.Name;
            this.OnYAxisRangeUpdate(axisName, waveForm);
            // Binds the built-in y axis to the viewer's viewport under the axis name, so
            // setFullRange with that name decides the range the axis shows.
            chartViewer.syncLinearAxisWithViewPort(axisName, _XYChart.yAxis());
            // Turns off rounding at both ends of the scale, so the axis shows exactly the
            // synchronized range and is not stretched to round tick values.
            _XYChart.yAxis().setRounding(false, false);
        }

        /// <summary>
        /// Creates the y axis.
        /// </summary>
        /// <param name="waveform">The waveform.</param>
        /// <returns>The <see cref="Axis"/>.</returns>
        private Axis CreateYAxis(IWaveformViewModel waveform)
        {
            Axis yAxis = null;
            // Without a VerticalAxis, waveforms with the same name share one axis. A new axis is
            // added at the current offset, and the offset then grows by 60 px.
            if (waveform.VerticalAxis == null)
            {
                var axisTuple = _YAxislabelCollection.Where(whr => whr.Item1 == waveform.Name).FirstOrDefault();
                if (axisTuple != null)
                {
                    return axisTuple.Item2;
                }

                // addAxis(Chart.Left, offset) places the extra axis that many pixels to the left
                // of the plot area.
                yAxis = _XYChart.addAxis(Chart.Left, _YAxisoffsetCount);
                _YAxislabelCollection.Add(new CustomTuple<string, Axis>(waveform.Name, yAxis));
                _YAxisoffsetCount += 60;                     // Add offset for rendering y axis
                // Example: a second axis at offset 65 moves the plot's left edge to 125 px. On a
                // 585 px chart the plot is then 585 - (125 + 30) = 430 px wide.
                _XYChart.setPlotArea(_YAxisoffsetCount, 20, _XYChart.getWidth() - (_YAxisoffsetCount + 30), _XYChart.getHeight() - 70, 0xffffff, -1, -1, Chart.Transparent, Chart.Transparent);

                // Synchronize the viewport with this y axis.
                chartViewer.syncLinearAxisWithViewPort(waveform.Name, yAxis);
                return yAxis;
            }

            if (_YAxislabelCollection != null)
            {
                CustomTuple<string, Axis> axisTuple = null;
                // VerticalAxis is non-null on this path, so the name is always VerticalAxis.Name.
                string yAxisName = waveform.VerticalAxis != null ? waveform.VerticalAxis.Name : waveform.Name;
                axisTuple = _YAxislabelCollection.Where(whr => whr.Item1 == yAxisName).FirstOrDefault();
                if (axisTuple == null)
                {
                    yAxis = _XYChart.addAxis(Chart.Left, _YAxisoffsetCount);
                    _YAxislabelCollection.Add(new CustomTuple<string, Axis>(yAxisName, yAxis));
                    // Always true here, because the null case returned above. Each new named axis
                    // gets its title and the 60 px offset step.
                    if (waveform.VerticalAxis != null)
                    {
                        yAxis.setTitle(waveform.VerticalAxis.AxisLabel, "Arial", 9).setAlignment(Chart.Left);
                        _YAxisoffsetCount += 60;                     // Add offset for rendering y axis
                        _XYChart.setPlotArea(_YAxisoffsetCount, 20, _XYChart.getWidth() - (_YAxisoffsetCount + 30), _XYChart.getHeight() - 70, 0xffffff, -1, -1, Chart.Transparent, Chart.Transparent);
                    }
                }
                else
                {
                    // An existing axis with this name is reused, and another tuple for it is
                    // appended, so the collection can hold the same name more than once.
                    yAxis = axisTuple.Item2;
                    _YAxislabelCollection.Add(new CustomTuple<string, Axis>(yAxisName, yAxis));
                }
            }
            else
            {
                // Reached only when _YAxislabelCollection is null, which happens after
                // UninitializeGraph. The axis is added but not recorded.
                yAxis = _XYChart.addAxis(Chart.Left, _YAxisoffsetCount);
                _YAxisoffsetCount += 60;                     // Add offset for rendering y axis
                _XYChart.setPlotArea(_YAxisoffsetCount, 20, _XYChart.getWidth() - (_YAxisoffsetCount + 30), _XYChart.getHeight() - 70, 0xffffff, -1, -1, Chart.Transparent, Chart.Transparent);
            }

            string axisName = waveform.VerticalAxis != null ? waveform.VerticalAxis.Name : waveform.Name;

            // Synchronize the viewport with this y axis.
            chartViewer.syncLinearAxisWithViewPort(axisName, yAxis);
            return yAxis;
        }

        /// <summary>
        /// Handle y axis range update.
        /// </summary>
        /// <param name="axisName">Name of the axis.</param>
        /// <param name="source">The source of the viewmodel.</param>
        private void OnYAxisRangeUpdate(string axisName, IWaveformViewModel source)
        {
            // Makes sure a LocalVerticalAxis record exists for this waveform before it is looked
            // up.
            this.AddVerticalAxis(source);

            // This is the same name the callers pass as axisName, computed again from the
            // waveform.
            string axisLable = (source.VerticalAxis == null ? source.Name : source.VerticalAxis.Name);
            var axis = GetVerticalAxis(axisLable);

            // Only a pending range is pushed. setFullRange takes the zoom values, and
            // updateViewPort(true, false) raises ViewPortChanged, which queues another rebuild.
            // Clearing the flag means that rebuild does not push the range again and loop.
            if (axis != null && axis.IsUpdateFullRange)
            {
                this.chartViewer.setFullRange(axisName, (double)axis.AxisZoomMinValue, (double)axis.AxisZommMaxValue);
                this.chartViewer.updateViewPort(true, false);
                axis.IsUpdateFullRange = false;
            }
        }

        /// <summary>
        /// Handle y axis range update.
        /// </summary>
        /// <param name="axis">The axis.</param>
        private void OnYAxisUpdateRangeUpdate(string axis)
        {
            // Does the same push as OnYAxisRangeUpdate, but by axis name only and without
            // registering a new axis. The zoom buttons and ResetChart use it.
            LocalVerticalAxis axisRange = GetVerticalAxis(axis);
            if (axisRange != null && axisRange.IsUpdateFullRange)
            {
                this.chartViewer.setFullRange(axis, (double)axisRange.AxisZoomMinValue, (double)axisRange.AxisZommMaxValue);
                this.chartViewer.updateViewPort(true, false);
                axisRange.IsUpdateFullRange = false;
            }
        }

        /// <summary>
        /// Update the waveform data
        /// </summary>
        /// <param name="waveformToAdd">The waveform to add.</param>
        /// <param name="waveformUiInfo">The waveform graph control info.</param>
        private void UpdateWaveformDataPlot(IWaveformViewModel waveformToAdd, WaveformUiInfo waveformUiInfo)
        {
            // XY and YT both draw as a line layer of data points. Horizontal and Vertical draw
            // marker lines. Any other type draws nothing.
            switch (waveformToAdd.WaveformType)
            {
                case WaveformType.XY:
                case WaveformType.YT:
                        this.UpdateXyLayer(waveformToAdd, waveformUiInfo);
                    break;

                case WaveformType.Horizontal:
                        this.UpdateHorizontalWaveform(waveformToAdd, waveformUiInfo);
                    break;

                case WaveformType.Vertical:
                        this.UpdateVerticalWaveform(waveformToAdd, waveformUiInfo);
                    break;
            }
        }

        /// <summary>
        /// Update the waveform key points plot
        /// </summary>
        /// <param name="waveformToAdd">The waveform to add.</param>
        /// <param name="waveformUiInfo">The waveform graph control info.</param>
        private void UpdateWaveformKeyPointsPlot(IWaveformViewModel waveformToAdd, WaveformUiInfo waveformUiInfo)
        {

            if (waveformToAdd.KeyPoints != null)
            {
                // Always null with the new info objects CreateChart passes, so a new line layer
                // bound to the waveform's y axis is added each pass.
                if (waveformUiInfo.KeyPointsSeries == null)
                {
                    LineLayer waveformPlot = _XYChart.addLineLayer();
                    waveformPlot.setUseYAxis(waveformUiInfo.YAxis);
                    waveformUiInfo.KeyPointsSeries = waveformPlot;
                }

                int index = 0;
                // The array is sized by the full count, so null key points leave zeros at the end:
                // four key points with one null give [y1, y2, y3, 0].
                double[] keyPointsData = new double[waveformToAdd.KeyPoints.Count()];
                var keypointsCount = waveformToAdd.KeyPoints.Count();
                foreach (var keypoint in waveformToAdd.KeyPoints)
                {
                    if (keypoint != null)
                    {
                        // While zoomed, the tracked extremes stay frozen. Otherwise they grow only
                        // for axes that lack a configured Minimum or Maximum.
                        if (!this._IsZoomEnabled)
                        {
                            if (waveformToAdd.VerticalAxis == null
                                || waveformToAdd.VerticalAxis?.Minimum == null
                                || waveformToAdd.VerticalAxis?.Maximum == null)
                            {
                                updataYaxisMaxMinValue(keypoint.Y, waveformToAdd);
                            }
                        }

                        keyPointsData[index] = keypoint.Y;
                        index++;
                    }
                }

                // No x data, color or name is set on this layer, unlike the data layer.
                waveformUiInfo.KeyPointsSeries.addDataSet(keyPointsData);
            }
        }

        /// <summary>
        /// Creates the waveform key point plot.
        /// </summary>
        /// <param name="waveForm">The waveform to create.</param>
        /// <param name="waveformUiInfo">The waveform graph control info.</param>
        /// <returns>The <see cref="Layer"/>.</returns>
        private Layer CreateWaveformKeyPointPlot(IWaveformViewModel waveForm, WaveformUiInfo waveformUiInfo)
        {
            // Builds the data line layer for an XY or YT waveform on its first use by
            // UpdateXyLayer, together with the shared x dataset.
            int index = 0;
            // As with key points, null points leave zeros at the end of this array.
            double[] yValues = new double[waveForm.XyDataPoints.Count()];
            int xYPointscount = waveForm.XyDataPoints.Count();

            // _xyDataPointCount keeps the largest point count seen across waveforms and passes.
            // DataPoint_PropertyChanged compares its counter against it.
            if (_xyDataPointCount < xYPointscount)
            {
                _xyDataPointCount = waveForm.XyDataPoints.Count();
            }

            foreach (var dataPoint in waveForm.XyDataPoints)
            {
                if (dataPoint != null)
                {
                    if (!this._IsZoomEnabled)
                    {
                        if (waveForm.VerticalAxis == null
                            || waveForm.VerticalAxis?.Minimum == null
                            || waveForm.VerticalAxis?.Maximum == null)
                        {
                            updataYaxisMaxMinValue(dataPoint.Y, waveForm);
                        }
                    }

                    yValues[index] = dataPoint.Y;
                    index++;
                }
            }

            // The shared x dataset is refilled from index 0 for each waveform. CreateXAxis
            // advances xAxisValueCount as it writes.
            xAxisValueCount = 0;
            this.CreateXAxis(waveForm);
            LineLayer layer = _XYChart.addLineLayer();
            layer.setUseYAxis(waveformUiInfo.YAxis);
            layer.setLineWidth(1);
            layer.setXData(_XDataset);
            // Color 1 is the fallback when no color was assigned.
            int lineColor = 1;
            if (waveformUiInfo.Color != null)
            {
                // Converts the RGB bytes to a 0xRRGGBB integer through a hex string: R 255, G 128,
                // B 0 give "FF8000", which parses to 16744448. The alpha channel is dropped.
                lineColor = int.Parse(waveformUiInfo.Color.Color.R.ToString("X2") +
                        waveformUiInfo.Color.Color.G.ToString("X2") +
                        waveformUiInfo.Color.Color.B.ToString("X2"), NumberStyles.HexNumber); // color
            }

            // The waveform name becomes this dataset's name in ChartDirector.
            layer.addDataSet(yValues, lineColor, waveForm.Name);
            return layer;
        }

        /// <summary>
        /// Handles the Loaded event of the winformHost control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void winformHost_Loaded(object sender, RoutedEventArgs e)
        {
            // Shows the hosted chart once the WinForms host has loaded. The constructor collapsed
            // it.
            this.winformHost.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Handle waveform data point property changed event.
        /// </summary>
        /// <param name="sender">The waveform.</param>
        /// <param name="e">The data point property changed event args.</param>
        private void DataPoint_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Y changes count. Other point properties are ignored.
            if (e.PropertyName == "Y")
            {
                // Throttles rebuilds. With _xyDataPointCount at 3, changes one to three raise the
                // counter to 3, and the fourth change queues CreateChart and resets the counter.
                // One rebuild therefore follows every N + 1 Y changes.
                if (_IsInitialized && _ListCount == _xyDataPointCount)
                {
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        this.CreateChart();
                    }));
                    _ListCount = 0;
                }
                else
                {
                    _ListCount++;
                }
            }
        }

        /// <summary>
        /// Waveforms the list_ collection changed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void OnWaveformsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Add and Remove are handled alike. Move and Reset cause no rebuild.
            switch (e.Action)
            {
                // The action is that one or more items have been added.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                // The action is that one or more items have been removed.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    // NewItems is null for Remove, so only added waveforms get handlers. Removing
                    // each handler before adding it keeps a single subscription. Data points of
                    // added waveforms are not subscribed here.
                    if (e.NewItems != null)
                    {
                        foreach (IWaveformViewModel newWaveform in e.NewItems.OfType<IWaveformViewModel>())
                        {
                            newWaveform.PropertyChanged -= new PropertyChangedEventHandler(WaveForm_PropertyChanged);
                            newWaveform.PropertyChanged += new PropertyChangedEventHandler(WaveForm_PropertyChanged);
                            if (newWaveform.VerticalAxis != null)
                            {
                                newWaveform.VerticalAxis.PropertyChanged -= new PropertyChangedEventHandler(VerticalAxis_PropertyChanged);
                                newWaveform.VerticalAxis.PropertyChanged += new PropertyChangedEventHandler(VerticalAxis_PropertyChanged);
                            }
                        }
                    }

                    // ResetChart does nothing unless zoom is active. When zoom is active, it is
                    // cleared before the rebuild.
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        this.ResetChart();
                        this.CreateChart();
                    }));
                    break;

                // Replaced waveforms get no handlers here. Only a rebuild is queued.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        this.ResetChart();
                        this.CreateChart();
                    }));
                    break;
            }
        }

        /// <summary>
        /// Waveforms the property changed event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void WaveForm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var waveform = sender as IWaveformViewModel;
            if (waveform == null || e == null)
            {
                return;
            }

            // Waveforms not yet drawn have no WaveformUiInfo in Tag and are ignored until
            // CreateChart has tagged them.
            if (waveform.Tag == null
                || waveform.Tag as WaveformUiInfo == null)
            {
                return;
            }

            switch (e.PropertyName)
            {
                // Only these property names queue a rebuild. Any other change is ignored.
                case "LineColor":
                case "WaveformType":
                case "XyDataPoints":
                case "Y":
                case "X":
                case "KeyPoints":
                case "VerticalAxis":
                    {
                        Dispatcher.BeginInvoke((Action)(() =>
                        {
                            this.CreateChart();
                        }));
                        break;
                    }

                default:
                    break;
            }
        }
        #endregion Chart creation

        #region Chart updates
        /// <summary>
        /// Update the vertical graph control
        /// </summary>
        /// <param name="waveForm">Wave form to update</param>
        /// <param name="waveformUiInfo">The waveform graph control info.</param>
        private void UpdateVerticalWaveform(IWaveformViewModel waveForm, WaveformUiInfo waveformUiInfo)
        {
            // Each X element becomes a vertical mark line on the x axis at its CurrentValue,
            // colored like the waveform.
            foreach (var value in waveForm.X)
            {
                if (value != null)
                {
                    var XValue = value.CurrentValue;

                    WaveformUiInfo info = waveForm.Tag as WaveformUiInfo;
                    int lineColor = 1;

                    if (info != null && info.Color != null)
                    {
                        lineColor = int.Parse(info.Color.Color.R.ToString("X2") +
                            info.Color.Color.G.ToString("X2") +
                            info.Color.Color.B.ToString("X2"), NumberStyles.HexNumber); // color
                    }

                    // addMark draws a line across the plot at that x value, and setLineWidth(1)
                    // makes it one pixel wide.
                    _XYChart.xAxis().addMark(XValue, lineColor).setLineWidth(1);
                    // The element's Tag records that the change handler is attached, so later
                    // passes over the same element do not attach it again.
                    if (value.Tag == null || (bool)(value.Tag) == false)
                    {
                        value.Tag = true;
                        // The lambda captures XValue, the element and this view, so it outlives
                        // every chart pass. It acts only when CurrentValue differs from the last
                        // value it saw.
                        value.PropertyChanged += (s, e) =>
                        {
                            if (e.PropertyName == "CurrentValue" && XValue != value.CurrentValue)
                            {
                                XValue = value.CurrentValue;
                                // _XDataset has one spare slot after the filled entries, and a new
                                // X value larger than the last filled one is written there.
                                // Example: with 7 slots, 6 filled and _XDataset[5] = 40, a new
                                // value of 45 goes into index 6.
                                if (_XDataset != null && this.xAxisValueCount > 0 && _XDataset[this.xAxisValueCount - 1] < XValue)
                                {
                                    _XDataset[this.xAxisValueCount] = XValue;
                                }

                                // While not zoomed, the marker value also feeds the waveform's
                                // y-axis extremes.
                                if (!this._IsZoomEnabled)
                                {
                                    if (waveForm.VerticalAxis == null
                                     || waveForm.VerticalAxis?.Minimum == null
                                     || waveForm.VerticalAxis?.Maximum == null)
                                    {
                                        this.updataYaxisMaxMinValue(XValue, waveForm);
                                    }
                                }

                                Dispatcher.BeginInvoke((Action)(() =>
                                {
                                    this.CreateChart();
                                }));
                            }
                        };
                    }
                }
            }
        }


        /// <summary>
        /// Updating Y axis max and min values.
        /// </summary>
        /// <param name="value">value</param>
        /// <param name="waveForm">wave form</param>
        private void updataYaxisMaxMinValue(double value, IWaveformViewModel waveForm)
        {
            // Axes are keyed by the VerticalAxis name or, without a VerticalAxis, by the waveform
            // name.
            string axisLable = (waveForm.VerticalAxis == null ? waveForm.Name : waveForm.VerticalAxis.Name);
            // A missing key leaves the default of 0, so the first values are compared against 0.
            // Values 3 and then 7 give a min of 0 and a max of 7; a later -2 lowers the min to -2.
            yMinValues.TryGetValue(axisLable, out double yMinValue);
            yMaxValues.TryGetValue(axisLable, out double yMaxValue);
            if (value > yMaxValue)
            {
                yMaxValues[axisLable] = yMaxValue = value;
            }

            if (value < yMinValue)
            {
                yMinValues[axisLable] = yMinValue = value;
            }

            // The full and zoom ranges both follow the tracked extremes. IsUpdateFullRange is left
            // as it is, so these values reach the viewer only when another step sets that flag.
            var axis = GetVerticalAxis(axisLable);
            if (axis != null)
            {
                axis.AxisZommMaxValue =
                 axis.AxisMaxValue = yMaxValue;
                axis.AxisZoomMinValue =
                axis.AxisMinValue = yMinValue;
            }
        }

        /// <summary>
        /// Update the horizontal graph control 
        /// </summary>
        /// <param name="waveform">Wave form to update</param>
        /// <param name="waveformUiInfo">The waveform graph control info.</param>
        private void UpdateHorizontalWaveform(IWaveformViewModel waveform, WaveformUiInfo waveformUiInfo)
        {
            // Each Y element becomes a horizontal mark line at its CurrentValue. The mark always
            // goes on the chart's built-in y axis, not on waveformUiInfo.YAxis.
            foreach (var value in waveform.Y)
            {
                if (value != null)
                {
                    var YValue = value.CurrentValue;
                    WaveformUiInfo info = waveform.Tag as WaveformUiInfo;
                    int lineColor = 1;

                    if (info != null && info.Color != null)
                    {
                        lineColor = int.Parse(info.Color.Color.R.ToString("X2") +
                            info.Color.Color.G.ToString("X2") +
                            info.Color.Color.B.ToString("X2"), NumberStyles.HexNumber); // color
                    }

                    _XYChart.yAxis().addMark(YValue, lineColor).setLineWidth(1);
                    // As in UpdateVerticalWaveform, Tag records that the handler is attached. This
                    // handler only queues a rebuild and leaves the tracked extremes alone.
                    if (value.Tag == null || (bool)(value.Tag) == false)
                    {
                        value.Tag = true;
                        value.PropertyChanged += (s, e) =>
                        {
                            if (e.PropertyName == "CurrentValue" && YValue != value.CurrentValue)
                            {
                                YValue = value.CurrentValue;
                                Dispatcher.BeginInvoke((Action)(() =>
                                {
                                    this.CreateChart();
                                }));
                            }
                        };
                    }
                }
            }
        }
       
        /// <summary>
        /// Updates the xy layer.
        /// </summary>
        /// <param name="waveform">The waveform to update</param>
        /// <param name="waveformUiInfo">The waveform graph control info.</param>
        private void UpdateXyLayer(IWaveformViewModel waveform, WaveformUiInfo waveformUiInfo)
        {
            if (waveform.XyDataPoints != null)
            {
                // CreateChart always passes a new info object, so this branch runs and creates the
                // layer with its x data and color. The code below it, which appends a plain
                // dataset to an existing layer, runs only when DataSeries already holds a layer.
                if (waveformUiInfo.DataSeries == null)
                {
                    var waveformPlot = this.CreateWaveformKeyPointPlot(waveform, waveformUiInfo);
                    waveformUiInfo.DataSeries = waveformPlot;
                    return;
                }

                Layer lyr = waveformUiInfo.DataSeries as Layer;
                if (lyr == null)
                {
                    return;
                }

                int index = 0;
                // Sized by the full count, so null points leave zeros at the end.
                double[] yValues = new double[waveform.XyDataPoints.Count()];

                int xYPointscount = waveform.XyDataPoints.Count();

                foreach (var dataPoint in waveform.XyDataPoints)
                {
                    if (dataPoint != null)
                    {
                        yValues[index] = dataPoint.Y;
                        index++;
                    }
                }

                lyr.addDataSet(yValues);
            }
            else if (waveformUiInfo.DataSeries != null)
            {
                // Without data points, a stored Layer is dropped. A DataSeries that is not a Layer
                // is left as it is.
                if (!(waveformUiInfo.DataSeries is Layer))
                {
                    return;
                }

                waveformUiInfo.DataSeries = null;
            }
        }

        /// <summary>
        /// Creates the x axis.
        /// </summary>
        /// <param name="waveform">The waveform to creat</param>
        private void CreateXAxis(IWaveformViewModel waveform)
        {
            // Needs both the stored maximum collection and data points. Otherwise _XDataset and
            // xAxisValueCount stay as they are.
            if (this._XYPointsCollection == null || waveform.XyDataPoints == null)
            {
                return;
            }

            // The length is points + stored maxima + 1 spare slot for the Vertical marker handler,
            // so 5 points and one stored maximum give 7 slots. The array is reallocated only when
            // that length changes.
            if (_XDataset == null
                || _XDataset?.Count() != (waveform.XyDataPoints?.Count() + this._XYPointsCollection.Count() + 1))
            {
                _XDataset = new double[waveform.XyDataPoints.Count() + this._XYPointsCollection.Count() + 1];
            }

            if (this._viewModel.HorizontalAxis != null)
            {
                // Removing the handler before adding it keeps one subscription, however many
                // passes call this.
                this._viewModel.HorizontalAxis.PropertyChanged -= new PropertyChangedEventHandler(HorizontalAxis_PropertyChanged);
                this._viewModel.HorizontalAxis.PropertyChanged += new PropertyChangedEventHandler(HorizontalAxis_PropertyChanged);
                _XYChart.xAxis().setTitle(this._viewModel.HorizontalAxis.AxisLabel, "Arial", 9);
            }

            foreach (var dataPoint in waveform.XyDataPoints)
            {
                if (dataPoint != null)
                {
                    // X values are written in the same order as the y values and skip nulls the
                    // same way, so index i of both arrays refers to the same point.
                    _XDataset[xAxisValueCount] = dataPoint.X;
                    xAxisValueCount++;
                }
            }

            // Appends the stored horizontal maximum after the points, so the x axis extends to it.
            if (_IsXAxisMaxValueDefined)
            {
                foreach (var item in this._XYPointsCollection)
                {
                    _XDataset[xAxisValueCount] = item;
                    xAxisValueCount++;
                }
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the HorizontalAxis control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void HorizontalAxis_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Records the sender. Only Maximum and Minimum changes queue a rebuild.
            this._AxisViewModel = sender as IAxisViewModel;
            switch (e.PropertyName)
            {
                case "Maximum":
                case "Minimum":
                    {
                        Dispatcher.BeginInvoke((Action)(() =>
                        {
                            this.CreateChart();
                        }));
                        break;
                    }
            }
        }

        /// <summary>
        /// Vertical axis property changed event handler
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void VerticalAxis_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Minimum and Maximum changes are copied into the matching axis record. Other
            // properties are ignored.
            this._AxisViewModel = sender as IAxisViewModel;
            switch (e.PropertyName)
            {
                case "Maximum":
                case "Minimum":
                    {
                        VericalAxisUpdate(this._AxisViewModel);
                        break;
                    }
            }
        }

        /// <summary>
        /// Verticals the axis update.
        /// </summary>
        /// <param name="axisViewModel">The axis view model.</param>
        private void VericalAxisUpdate(IAxisViewModel axisViewModel)
        {
            // Reads the field set by VerticalAxis_PropertyChanged, which holds the same object as
            // the parameter.
            if (this._AxisViewModel == null)
            {
                return;
            }

            // Records are matched by axis name. With no match, only the rebuild is queued.
            var axis = _VarticalAxisCollection.Where(whr => whr.AxisName.Equals(_AxisViewModel.Name)).FirstOrDefault();
            if (axis != null && _AxisViewModel.Maximum != null)
            {
                // A configured bound replaces both the full and the zoomed value and marks the
                // range to be pushed to the viewer on the next pass.
                axis.AxisZommMaxValue = axis.AxisMaxValue = _AxisViewModel.Maximum;
                axis.IsUpdateFullRange = true;
            }

            if (axis != null && _AxisViewModel.Minimum != null)
            {
                axis.AxisZoomMinValue = axis.AxisMinValue = _AxisViewModel.Minimum;
                axis.IsUpdateFullRange = true;
            }

            // ResetChart first clears any active zoom, and the rebuild then applies the new range
            // through OnYAxisRangeUpdate.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                ResetChart();
                this.CreateChart();
            }));
        }

        /// <summary>
        /// Updates the overlay.
        /// </summary>
        /// <param name="invokeId">The invoke identifier.</param>
        /// <param name="value">The value to update</param>
        /// <param name="overlay">Overlay instance</param>
        /// <param name="visibility">if set to true [visibility].</param>
        private void OnOverlayEventHandler(Guid invokeId, object value, Fdi.Ui.Overlay overlay, bool visibility)
        {
            // On hide, only ids recorded when an overlay was shown are counted down. The live
            // chart comes back once the last one closes and the viewer reports itself not visible.
            if (visibility == false)
            {
                if (_OverlayCount > 0 && _InvokeIdCollection != null)
                {
                    if (_InvokeIdCollection != null && _InvokeIdCollection.Contains(invokeId))
                    {
                        _InvokeIdCollection?.Remove(invokeId);
                        _OverlayCount--;

                        if (!this.chartViewer.Visible && _OverlayCount == 0)
                        {
                            TempImage.Source = null;
                            TempImage.Visibility = Visibility.Hidden;
                            this.winformHost.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
            else
            {
                // On show, the current chart is captured into TempImage and the host is hidden,
                // because a WindowsFormsHost draws above any WPF content placed over it. If the
                // viewer is not visible, nothing is recorded, so a later hide for that id is
                // ignored.
                if (this.chartViewer.Visible)
                {
                    TempImage.Source = this.GetScreenInt();
                    TempImage.Visibility = Visibility.Visible;
                    this.winformHost.Visibility = Visibility.Hidden;
                    _InvokeIdCollection?.Add(invokeId);
                    _OverlayCount++;
                }
            }
        }
        #endregion Chart updates
        #endregion Chart

        /// <summary>
        /// Gets the screen int.
        /// </summary>
        /// <returns>To get screen as image</returns>
        public BitmapSource GetScreenInt()
        {
            // The bitmap is sized to the viewer's client area. PrintWindow with flags 0 asks the
            // window to draw itself into the bitmap's device context.
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(this.chartViewer.ClientRectangle.Width, this.chartViewer.ClientRectangle.Height);
            System.Drawing.Graphics image = System.Drawing.Graphics.FromImage(bitmap);

            PrintWindow(this.chartViewer.Handle, image.GetHdc(), 0);
            // The device context must be released before the Graphics is disposed and before the
            // bitmap is read.
            image.ReleaseHdc();
            image.Flush();
            image.Dispose();
            // GetHbitmap creates a separate GDI bitmap. CreateBitmapSourceFromHBitmap copies its
            // pixels, so the handle can be deleted right after.
            IntPtr hBitmap = bitmap.GetHbitmap();
            BitmapSource bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                                   hBitmap,
                                   IntPtr.Zero,
                                   Int32Rect.Empty,
                                   BitmapSizeOptions.FromEmptyOptions());

            // Freezing makes the image immutable and usable across threads. Deleting the GDI
            // handle afterwards keeps it from staying allocated.
            bitmapSource.Freeze();
            DeleteObject(hBitmap);

            bitmap.Dispose();
            bitmap = null;
            return bitmapSource;
        }

        #region local AxisVertical
        /// <summary>
        /// Gets the vertical axis.
        /// </summary>
        /// <param name="AxisLable">The axis lable.</param>
        /// <returns>The <see cref="Axis"/>.</returns>
        private LocalVerticalAxis GetVerticalAxis(string AxisLable)
        {
            LocalVerticalAxis Axis = null;
            if (_VarticalAxisCollection != null)
            {
                // Returns the first record whose name equals the label, or null when there is none
                // or the collection has not been created yet.
                Axis = _VarticalAxisCollection.Where(whr => whr.AxisName.Equals(AxisLable)).FirstOrDefault();
            }

            return Axis;
        }

        /// <summary>
        /// This function is used to store the axis in a collection.
        /// </summary>
        /// <param name="source">waveform source</param>
        private void AddVerticalAxis(IWaveformViewModel source)
        {
            // A record is allocated on every call but added only when no record with that name
            // exists. Each axis name is therefore registered once and keeps the range of its first
            // registration.
            LocalVerticalAxis axis = new LocalVerticalAxis();
            if (_VarticalAxisCollection == null)
            {
                _VarticalAxisCollection = new ObservableCollection<LocalVerticalAxis>();
            }

            if (source.VerticalAxis != null)
            {
                IAxisViewModel verticalAxis = source.VerticalAxis;
                if (verticalAxis != null && _VarticalAxisCollection != null
                    && !_VarticalAxisCollection.Any(any => any.AxisName.Equals(source.VerticalAxis.Name)))
                {
                    axis.AxisName = source.VerticalAxis.Name;

                    // Use the configured Minimum value if one is set,
                    // otherwise keep the default range
                    if (verticalAxis.Minimum != null)
                    {
                        // Example: Minimum 2 and Maximum 8 give a range of 2 to 8. Maximum is
                        // taken only when both bounds are set and Minimum is below it; otherwise
                        // the default maximum of 1 stays.
                        axis.AxisMinValue = verticalAxis.Minimum;
                        axis.AxisZoomMinValue = verticalAxis.Minimum;
                    }

                    if (verticalAxis.Maximum != null && verticalAxis.Minimum != null)
                    {
                        if (verticalAxis.Minimum < verticalAxis.Maximum)
                        {
                            axis.AxisMaxValue = verticalAxis.Maximum;
                            axis.AxisZommMaxValue = verticalAxis.Maximum;
                        }
                    }
                    // A new record is always marked, so its range is pushed to the viewer on the
                    // next OnYAxisRangeUpdate.
                    axis.IsUpdateFullRange = true;
                    _VarticalAxisCollection.Add(axis);
                }
            }
            else
            {
                // Waveforms without a VerticalAxis start with a range of 0 to 10 under their own
                // name.
                if (!_VarticalAxisCollection.Any(any => any.AxisName.Equals(source.Name)))
                {
                    axis.AxisName = source.Name;
                    axis.AxisMinValue = 0;
                    axis.AxisZoomMinValue = 0;
                    axis.AxisMaxValue = 10;
                    axis.AxisZommMaxValue = 10;
                    axis.IsUpdateFullRange = true;
                    _VarticalAxisCollection.Add(axis);
                }
            }
        }

        #endregion local AxisVertical

        #region Chart Zoom Control
        /// <summary>
        /// Handles the Click event of the btnZmOut control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnBtnZoomOutClicked(object sender, RoutedEventArgs e)
        {
            // Setting the zoom flag freezes the tracked extremes, so incoming data does not change
            // the zoomed range.
            this._IsZoomEnabled = true;
            foreach (LocalVerticalAxis axis in this._VarticalAxisCollection ?? Enumerable.Empty<LocalVerticalAxis>())
            {
                // Zoom out widens each side by 10 percent of the current zoom span: 0 to 100
                // becomes -10 to 110.
                double axisRange = GetRangePercentage(axis.AxisZommMaxValue, axis.AxisZoomMinValue);

                double minValue = 0;
                double maxvalue = 1;
                minValue = (double)(axis.AxisZoomMinValue - axisRange);
                maxvalue = (double)(axis.AxisZommMaxValue + axisRange);
                // Skipped for a zero-width span, where min equals max.
                if (minValue < maxvalue)
                {
                    axis.AxisZommMaxValue = maxvalue;
                    axis.AxisZoomMinValue = minValue;

                    axis.IsUpdateFullRange = true;

                    // Pushes the new range to the viewer. The ViewPortChanged event that follows
                    // queues the rebuild.
                    this.OnYAxisUpdateRangeUpdate(axis.AxisName);
                }
            }

            // The zoom buttons act as one-shot actions, so their checked state is cleared after
            // each click.
            this.btnZmOut.IsChecked = false;
            this.btnZmReset.IsChecked = false;
        }

        /// <summary>
        /// Handles the Click event of the btnZmIn control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnBtnZoomInClicked(object sender, RoutedEventArgs e)
        {
            this._IsZoomEnabled = true;
            foreach (LocalVerticalAxis axis in this._VarticalAxisCollection ?? Enumerable.Empty<LocalVerticalAxis>())
            {
                double axisRange = GetRangePercentage(axis.AxisZommMaxValue, axis.AxisZoomMinValue);

                double minValue = 0;
                double maxvalue = 1;
                // Zoom in narrows each side by 10 percent of the current span: 0 to 100 becomes 10
                // to 90, and the next click gives 18 to 82.
                minValue = (double)(axis.AxisZoomMinValue + axisRange);
                maxvalue = (double)(axis.AxisZommMaxValue - axisRange);
                // Applied only while the result is still a proper range. A span of 0 is left as it
                // is.
                if (minValue < maxvalue)
                {
                    axis.AxisZommMaxValue = maxvalue;
                    axis.AxisZoomMinValue = minValue;

                    axis.IsUpdateFullRange = true;

                    this.OnYAxisUpdateRangeUpdate(axis.AxisName);
                }
            }

            this.btnZmIn.IsChecked = false;
            this.btnZmReset.IsChecked = false;
        }

        /// <summary>
        /// Handles the Click event of the btnReset control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnBtnResetClicked(object sender, RoutedEventArgs e)
        {
            // Queued on the dispatcher. It does nothing when no zoom is active.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                this.ResetChart();
            }));
        }

        /// <summary>
        /// Resets the chart.
        /// </summary>
        private void ResetChart()
        {
            if (!this._IsZoomEnabled)
            {
                return;
            }

            // Restores the default mouse behavior and re-syncs the viewer's x and y viewport with
            // the built-in axes before each axis range is restored.
            this.chartViewer.MouseUsage = WinChartMouseUsage.Default;
            this.chartViewer.syncLinearAxisWithViewPort("x", this._XYChart.xAxis());
            this.chartViewer.syncLinearAxisWithViewPort("y", this._XYChart.yAxis());
            this.chartViewer.updateViewPort(true, false);

            this.btnZmIn.IsChecked = false;
            this.btnZmOut.IsChecked = false;
            this.btnZmReset.IsChecked = false;

            foreach (LocalVerticalAxis axis in this._VarticalAxisCollection ?? Enumerable.Empty<LocalVerticalAxis>())
            {
                // Each record's zoom range is set back to its full range, marked, and pushed to
                // the viewer.
                axis.AxisZommMaxValue = (double)axis.AxisMaxValue;
                axis.AxisZoomMinValue = (double)axis.AxisMinValue;
                axis.IsUpdateFullRange = true;
                this.OnYAxisUpdateRangeUpdate(axis.AxisName);
            }

            // Clearing the flag lets data updates widen the tracked extremes again.
            this._IsZoomEnabled = false;
        }

        /// <summary>
        /// Gets the range percentage.
        /// </summary>
        /// <param name="axisMaxValue">The axis maximum value.</param>
        /// <param name="axisMinValue">The axis minimum value.</param>
        /// <returns>To get axis range</returns>
        private double GetRangePercentage(double? axisMaxValue, double? axisMinValue)
        {
            // Ten percent of the absolute span: a max of 20 and a min of -30 give 50 * 10 / 100 =
            // 5. Both values must be non-null.
            return (Math.Abs((double)axisMaxValue - (double)axisMinValue) * 10) / 100;
        }
        #endregion Chart Zoom Control

        #region Initialize/Uninitialize graph

        /// <summary>
        /// Uninitializes the graph.
        /// </summary>
        private void UninitializeGraph()
        {
            // View model, overlay, collection and per-waveform handlers are detached only when
            // VisibleWaveforms is non-null. The viewer and horizontal axis handlers below are
            // detached in every case.
            if (this._viewModel.VisibleWaveforms != null)
            {
                this._viewModel.PropertyChanged -= new PropertyChangedEventHandler(OnGraphPropertyChanged);
                if (this._viewModel.DeviceUiInstanceManager != null)
                {
                    if (this._viewModel.DeviceUiInstanceManager.WindowFactory != null)
                    {
                        this._viewModel.DeviceUiInstanceManager.WindowFactory.OverlayEventHandlerCallback -= this.OnOverlayEventHandler;
                    }
                }

                ((System.Collections.Specialized.INotifyCollectionChanged)this._viewModel.VisibleWaveforms).CollectionChanged -= this.OnWaveformsCollectionChanged;

                foreach (IWaveformViewModel waveform in this._viewModel.VisibleWaveforms)
                {
                    if (waveform == null)
                    {
                        continue;
                    }

                    if (waveform.VerticalAxis != null)
                    {
                        waveform.VerticalAxis.PropertyChanged -= new PropertyChangedEventHandler(VerticalAxis_PropertyChanged);
                    }

                    if (waveform.XyDataPoints != null)
                    {
                        foreach (IWaveformCoordinateViewModel item in waveform.XyDataPoints)
                        {
                            item.PropertyChanged -= new PropertyChangedEventHandler(DataPoint_PropertyChanged);
                        }
                    }

                    // X and Y marker elements are disposed; their change handlers were attached in
                    // UpdateVerticalWaveform and UpdateHorizontalWaveform.
                    if (waveform.X != null)
                    {
                        foreach (IWaveformElementViewModel item in waveform.X)
                        {
                            item.Dispose();
                        }
                    }

                    if (waveform.Y != null)
                    {
                        foreach (IWaveformElementViewModel item in waveform.Y)
                        {
                            item.Dispose();
                        }
                    }

                    waveform.PropertyChanged -= new PropertyChangedEventHandler(WaveForm_PropertyChanged);

                    // The shared axis and point collections are cleared and set to null at the
                    // first tagged waveform. Later waveforms find them already null.
                    WaveformUiInfo info = waveform.Tag as WaveformUiInfo;
                    if (info != null)
                    {
                        if (this._YAxislabelCollection != null)
                        {
                            this._YAxislabelCollection.Clear();
                            this._YAxislabelCollection = null;
                        }

                        if (this._XYPointsCollection != null)
                        {
                            this._XYPointsCollection.Clear();
                            this._XYPointsCollection = null;
                        }

                        info.KeyPointsSeries = null;
                        info.YAxis = null;
                        this._defaultLineColorIndex = 0;
                    }
                }
            }

            if (this._InvokeIdCollection != null)
            {
                this._InvokeIdCollection.Clear();
                this._InvokeIdCollection = null;
            }

            // Detached outside the VisibleWaveforms check, together with the horizontal axis
            // handler added in CreateXAxis.
            this.chartViewer.ViewPortChanged -= new WinViewPortEventHandler(this.ChartViewer_ViewPortChanged);
            if (_viewModel.HorizontalAxis != null)
            {
                _viewModel.HorizontalAxis.PropertyChanged -= new PropertyChangedEventHandler(HorizontalAxis_PropertyChanged);
            }
        }
        #endregion Initialize/Uninitialize graph
    }
}
