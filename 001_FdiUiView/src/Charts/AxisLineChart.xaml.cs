/*
 * Hosts a ChartDirector WinForms chart viewer inside a WPF control and rebuilds a rolling
 * time-series chart each time the view model raises ChartRefreshed. Samples live in fixed-size
 * buffers: one timestamp array, plus one double array per parameter kept in that parameter's Tag.
 * New samples are written at _CurrentIndex, and once the buffers are full every array is shifted
 * left by one. ChartUpdated has to run InitializeChart before the first refresh, because that call
 * allocates the timestamp buffer and sets the x viewport that DrawChart and DrawSweepChart slice
 * from. The first source with parameters draws on the primary y-axis, and later sources get a left
 * axis created or reused by name, whose ranges are tracked in LocalVerticalAxis entries. While an
 * overlay window is shown, the live viewer is swapped for a static screenshot.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using ChartDirector;
using Fdi.Ui.DataModel;
using Fdi.Ui.ViewModel;
using Microsoft.Win32;

namespace Fdi.Ui.View.Charts
{
    public partial class AxisLineChart : ContentControl, IDisposable
    {
        #region private members

        /// <summary>
        /// Supplies chart type, sources, cycle time, width and culture; its ChartUpdated and
        /// ChartRefreshed events drive initialisation and redrawing.
        /// </summary>
        private readonly IChartViewModel _viewModel;
        /// <summary>
        /// Set after the first ChartUpdated has run InitializeChart, so later updates do not
        /// reallocate the buffers or re-register handlers.
        /// </summary>
        private bool _isChartInitialized;

        /// <summary>
        /// Rebuilt from scratch on every draw and then handed to chartViewer; axes and layers from
        /// the previous frame are not reused.
        /// </summary>
        private XYChart _XYChart;
        /// <summary>
        /// Sample times, one slot per buffer index, allocated in InitializeChart with _DataSize
        /// entries. Slots at or after _CurrentIndex have not been written yet.
        /// </summary>
        private DateTime[] _TimeStamps;
        /// <summary>
        /// Copy of the _TimeStamps range currently in the x viewport; every line layer of a
        /// DrawChart frame uses it as x data, so layers and the date scale line up.
        /// </summary>
        private DateTime[] _ViewPortTimeStamps;
        private DateTime _StartTime;
        /// <summary>
        /// Next buffer slot to write. It grows by one per frame until it equals _DataSize and then
        /// stays there, after which new samples are shifted in at the end.
        /// </summary>
        private ulong _CurrentIndex;
        /// <summary>
        /// Buffer length used for timestamps and parameter data; for sweep charts InitializeChart
        /// replaces it with _sweepLength.
        /// </summary>
        private ulong _DataSize = 10001;

        /// <summary>
        /// Time labels for the x-axis, computed in DrawChart and reused by ResetChart.
        /// </summary>
        private string[] _LabelList;
        /// <summary>
        /// Set at the start of Dispose so that redraws already queued on the dispatcher return
        /// immediately.
        /// </summary>
        private bool _IsDisposing;
        /// <summary>
        /// End of the visible time window; DrawChart derives it from the first visible timestamp
        /// and the cycle time.
        /// </summary>
        private DateTime _EndTime = DateTime.MinValue;


        /// <summary>
        /// Items shown in the LegendeItems list; emptied when sources are added or removed and
        /// refilled by UpdateLegends on the next draw.
        /// </summary>
        private ObservableCollection<Legends> _LegendCollection;

        /// <summary>
        /// Palette position handed by reference to Palette.GetLineColor; reset to 0 at the start of
        /// each draw so series get the same default colours in every frame.
        /// </summary>
        private int _DefaultLineColorIndex;
        /// <summary>
        /// Number of overlays currently shown above the chart; the live viewer is restored only
        /// when this drops back to zero.
        /// </summary>
        private int _OverlayCount;

        /// <summary>
        /// Points in one sweep, Length / CycleTime + 1; for example Length 60000 and CycleTime 1000
        /// give 61.
        /// </summary>
        private int _sweepLength;

        /// <summary>
        /// Becomes true at the first wrap of the sweep; from then on a moving mark shows the
        /// current write position.
        /// </summary>
        private bool _startSweepingData;

        private bool _isSweepChartDataInitialized;

        /// <summary>
        /// One time label per sweep slot; the slot being written gets the actual clock time on each
        /// draw.
        /// </summary>
        private string[] _SweepLabels;

        /// <summary>
        /// X position of the sweep mark; it advances with _CurrentIndex and is reset to zero at
        /// each wrap.
        /// </summary>
        private double _SwepIndex;
        /// <summary>
        /// Set when OnSystemTimeChaged has backfilled timestamps, and cleared by the next
        /// DrawChart, so only one clock change is handled per frame.
        /// </summary>
        private bool _IsTimeChagedCalled;

        /// <summary>
        /// Maps an axis key (vertical axis name, or source name when there is none) to the
        /// ChartDirector axis of the current frame; cleared on every refresh because the chart is
        /// rebuilt.
        /// </summary>
        private ObservableCollection<CustomTuple<String, Axis>> _YAxislabelCollection = new ObservableCollection<CustomTuple<string, Axis>>();
        /// <summary>
        /// Left pixel offset for the next added y-axis. It starts at 60 on each refresh, grows by
        /// 60 per added axis and is also subtracted from the chart width.
        /// </summary>
        private int _YAxisoffsetCount = 5;
        /// <summary>
        /// Ids of the overlays that caused the chart to be replaced by a screenshot.
        /// </summary>
        private List<Guid> _InvokeIdCollection;

        /// <summary>
        /// Use to store manipulated Min and Max value of vertical axis to default
        /// </summary>
        private ObservableCollection<LocalVerticalAxis> _VarticalAxisCollection;
        /// <summary>
        /// Resource manager
        /// </summary>
        private System.Resources.ResourceManager _ResourceManager;
        /// <summary>
        /// True after a zoom button until ResetChart; while it is set, SetYAxisLimit stops widening
        /// axis ranges from live values.
        /// </summary>
        private bool _IsZoomEnabled;

        /// <summary>
        /// First axis created in a frame for a source without a vertical axis. Once set,
        /// OnCreateLinearAxis returns it for every later source in that same frame; each draw
        /// resets it to null.
        /// </summary>
        private Axis _AxisOfSourcesWithoutVerticalAxis;
        #endregion private members

        #region Constructor

        /// <summary>
        /// Applies the view model culture, loads the ChartDirector licence, wires the view model
        /// and system events, and hides controls that the chart type does not use.
        /// </summary>
        public AxisLineChart(IChartViewModel viewModel, System.Resources.ResourceManager resourceManager)
        {
            _ResourceManager = resourceManager;
            // The language is set before InitializeComponent so that bindings created from the
            // XAML format values with the view model's culture.
            System.Windows.Markup.XmlLanguage xmlLanguage = System.Windows.Markup.XmlLanguage.GetLanguage(viewModel.CurrentCulture.Name);
            this.SetValue(FrameworkElement.LanguageProperty, xmlLanguage);
            this.InitializeComponent();

            _InvokeIdCollection = new List<Guid>();

            // Kept collapsed until winformHost_Loaded shows it.
            winformHost.Visibility = Visibility.Collapsed;
            _LegendCollection = new ObservableCollection<Legends>();
            // SystemEvents.TimeChanged is static, so this subscription keeps the control alive
            // until Dispose removes it.
            SystemEvents.TimeChanged += new EventHandler(OnSystemTimeChaged);
            // Retrieve license into the stream.
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            if (executingAssembly != null)
            {
                // The licence text is an embedded resource and is passed unchanged to
                // ChartDirector before any chart is drawn.
                using (System.IO.Stream licenseStream = executingAssembly.GetManifestResourceStream("Fdi.Ui.View.Charts.License.txt"))
                {
                    ChartDirector.Chart.setLicenseCode(new System.IO.StreamReader(licenseStream).ReadToEnd());
                }
            }
            this.DataContext = viewModel;
            _viewModel = viewModel;
            // Panning is offered only for the chart types that keep a scrollable history.
            if (_viewModel.Type == ChartTypeT.Sweep || _viewModel.Type == ChartTypeT.HistoryChart)
            {
                this.btnPanning.Visibility = Visibility.Collapsed;
            }
            // Binds the header text to Label on the DataContext, which is the view model set just
            // above.
            this._chartHeader.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("Label"));
            // These handlers run on the thread that raises the events; OnChartDataRefreshed moves
            // its own work to the dispatcher.
            viewModel.ChartUpdated += (s, e) => OnChartUpdated();
            viewModel.ChartRefreshed += (s, e) => OnChartDataRefreshed();
            // The overlay callback is attached only when both the instance manager and its window
            // factory exist.
            if (_viewModel.DeviceUiInstanceManager != null && _viewModel.DeviceUiInstanceManager.WindowFactory != null)
            {
                _viewModel.DeviceUiInstanceManager.WindowFactory.OverlayEventHandlerCallback += new OverlayEventHandler(OnOverlayEventHandler);
            }
        }


        #endregion Constructor

        /// <summary>
        /// OnSystemtimeChanged api will call when system time changed event is fired
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSystemTimeChaged(object sender, EventArgs e)
        {
            // Backfills timestamps for the time that passed since the last sample. For example, a
            // last stamp of 10:00:00, a new clock of 10:00:05 and CycleTime 1000 give 5 records,
            // each 1 s after the previous one; a fractional 5.5 gives 6. If the clock moved
            // backwards or did not move, the history is cleared instead.
            if (!_IsTimeChagedCalled)
            {              
                // At least one stored sample is needed to read the previous timestamp.
                if (_CurrentIndex > 0)
                {
                    _IsTimeChagedCalled = true;
                    DateTime lastTime = this._TimeStamps[_CurrentIndex - 1];
                    DateTime currentTime = DateTime.Now;
                    TimeSpan ts = currentTime.Subtract(lastTime);

                    if (ts.TotalSeconds > 0)
                    {

                        // Number of cycles that fit into the elapsed seconds, with CycleTime in
                        // milliseconds.
                        double noOfRecords = double.Parse(ts.TotalSeconds.ToString()) / (this._viewModel.CycleTime / 1000.0);
                        for (UInt64 i = 0; i < noOfRecords; i++)
                        {
                            // While there is room the stamp is appended; once the buffer is full
                            // the oldest stamp is dropped instead.
                            if (_CurrentIndex < _DataSize)
                            {
                                this._TimeStamps[_CurrentIndex] = _TimeStamps[_CurrentIndex - 1].AddMilliseconds(this._viewModel.CycleTime);
                                _CurrentIndex++;
                            }
                            else
                            {
                                //if data points fill the whole buffer, discard the first 1/3 of the buffer and bring in another 1/3 of fresh data.
                                ShiftXAxisDataPoints(this._TimeStamps, this._TimeStamps[_CurrentIndex - 1].AddMilliseconds(this._viewModel.CycleTime));
                            }
                            // Keeps the right edge of the viewport on the newest sample. For
                            // example, _CurrentIndex 5000, _DataSize 10001 and width 0.06 give
                            // left = 0.5 − 0.06 = 0.44, clamped at 0.
                            chartViewer.ViewPortLeft = Math.Max(0, ((double)_CurrentIndex / (double)(_DataSize - 1)) - chartViewer.ViewPortWidth);
                            chartViewer.updateViewPort(true, false);
                        }

                        chartViewer.ViewPortLeft += 0.15;                   
                    }
                    else
                    {
                        // A clock that moved backwards would leave timestamps out of order, so all
                        // buffered data is discarded.
                        OnClearHistory(this._viewModel?.Sources);
                    }
                }
            }
        }

        /// <summary>
        /// Used to update the chart while updating its data
        /// </summary>
        private void OnChartDataRefreshed()
        {
            // Moves the redraw to the UI thread without blocking the caller. Any exception thrown
            // while drawing is caught, so a failed frame does not stop later refreshes.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // The chart is rebuilt with no extra axes, so the axis offset and the
                    // name-to-axis map start fresh for this frame.
                    _YAxisoffsetCount = 60;
                    _YAxislabelCollection?.Clear();
                    if (_viewModel.Type == ChartTypeT.Sweep)
                    {
                        DrawSweepChart();
                    }
                    else
                    {
                        DrawChart();
                    }
                }
                catch (Exception) { }
            }));
        }

        /// <summary>
        /// Draws a sweep chart: a fixed window of _sweepLength slots is written from the left and
        /// overwritten again from slot 0 after each wrap. Because InitializeChart sets _DataSize to
        /// _sweepLength, the buffers wrap through _CurrentIndex rather than shifting.
        /// </summary>
        private void DrawSweepChart()
        {
            if (_IsDisposing) { return; }
            _DefaultLineColorIndex = 0;

            if (!_isSweepChartDataInitialized)
            {
                // Labels are built on the first draw because _sweepLength is only known once
                // InitializeChart has run.
                InitializeSweepChartData();

            }
            // Wrap point. With Length 10000 and CycleTime 1000, _sweepLength is 11; after slot 10
            // is written the index becomes 11, and the next draw resets it to 0.
            if (_CurrentIndex >= (ulong)_sweepLength)
            {
                this._CurrentIndex = 0;
                this._SwepIndex = 0;
                this._startSweepingData = true;

            }

            // Buffer index at the left edge of the viewport, because the full x range is 0 to
            // _DataSize − 1.
            int startIndex = (int)Math.Floor(chartViewer.getValueAtViewPort("x", chartViewer.ViewPortLeft));

            // Replaces the predicted label of the slot being written with the actual time, in
            // 12-hour format.
            _SweepLabels[this._CurrentIndex] = DateTime.Now.ToString("hh:mm:ss");

            // Chart size is the control size minus 100 pixels and the current axis offset in
            // width, and minus 30 pixels in height.
            this._XYChart = new XYChart((int)this.ActualWidth - 100 - _YAxisoffsetCount, (int)this.ActualHeight - 30);
            this._XYChart.setClipping(0);
            // Turns off rounding of the axis ends to tick values, so the axis shows exactly the
            // range it is given.
            _XYChart.yAxis().setRounding(false, false);

            int xaxisLableCount = GetLabelsCount();
            //applying value to each line series
            bool isBaseMessage = true;
            _AxisOfSourcesWithoutVerticalAxis = null;
            // The first source that has parameters draws on the primary y-axis; each later one
            // gets its own left axis from OnCreateLinearAxis and its range from SetYAxisLimit.
            foreach (var source in _viewModel.Sources)
            {
                if (source != null)
                {
                    if (source.Parameters != null && source.Parameters != null && source.Parameters.Count > 0)
                    {
                        if (isBaseMessage)
                        {
                            // Passes the whole sweep length as the point count, so the full sweep
                            // buffer from startIndex is drawn.
                            UpdateSingleSourceLayer(source, startIndex, _sweepLength);
                            isBaseMessage = false;
                        }
                        else
                        {
                            Axis xAxis = OnCreateLinearAxis(source);
                            source.Tag = xAxis;
                            foreach (IChartParameterViewModel parameter in source.Parameters)
                            {
                                if (source != null && parameter != null && parameter.Value != double.NaN)
                                {
                                    ChartDirector.LineLayer series = CreateChartSeries(source, parameter, startIndex, _sweepLength);
                                    series.setUseYAxis(xAxis);
                                    series.setXData(this._ViewPortTimeStamps);
                                }
                            }
                            // Key under which the axis range is registered with the viewer: the
                            // vertical axis name, or the source name when there is none.
                            string yAxislable = (source.VerticalAxis != null) ? source.VerticalAxis.Name : source.Name;

                            SetYAxisLimit(yAxislable, source);
                        }
                    }
                }
            }

            // The zoom and pan buttons are usable only while there is at least one source.
            if (_viewModel.Sources?.Count == 0)
            {
                this.Sp_Btns.IsEnabled = false;
            }
            else if (_viewModel.Sources?.Count != 0 && !this.Sp_Btns.IsEnabled)
            {
                this.Sp_Btns.IsEnabled = true;
            }

            //setting X-Axis properties
            if (_CurrentIndex > 0)
            {
                if (_viewModel?.Sources?.Count > 0)
                {
                    this._XYChart.xAxis().setLabels(_SweepLabels);
                    // Integer step between shown labels; for example 61 points and 6 labels give
                    // 60 / 6 = a label every 10 slots.
                    this._XYChart.xAxis().setLabelStep((_sweepLength - 1) / xaxisLableCount);
                    this._XYChart.xAxis().setLabelStyle("Arial", 8, 0);
                    this._XYChart.xAxis().setTitle(_ResourceManager.GetString("RES_TIME"), "Arial Bold", 10);

                }
            }
            if (this._CurrentIndex < _DataSize)
            {
                this._CurrentIndex++;
            }
            if (_startSweepingData)
            {
                // Vertical mark at the slot being overwritten, drawn only after the first wrap.
                this._XYChart.xAxis().addMark(_SwepIndex, 0x00de17).setWidth(2);
                this._SwepIndex++;
            }

            //updatin Viewport
            chartViewer.updateViewPort(true, false);
            //updating Chart
            chartViewer.Chart = this._XYChart;
        }

        /// <summary>
        /// Fills one label per sweep slot with the predicted time of that slot, now + i × CycleTime
        /// ms; for example, CycleTime 500 labels the slots now, now + 0.5 s, now + 1 s, and so on.
        /// </summary>
        private void InitializeSweepChartData()
        {
            DateTime now = DateTime.Now;
            _SweepLabels = new string[_sweepLength];

            double delay = 0;
            // setting x-axis labls
            for (int i = 0; i < _sweepLength; i++)
            {
                _SweepLabels[i] = now.AddMilliseconds(delay).ToString("hh:mm:ss");
                delay += _viewModel.CycleTime;
            }
            this._isSweepChartDataInitialized = true;
        }

        /// <summary>
        /// Draws the live or history chart. It stamps the current time at _CurrentIndex, follows
        /// the newest data when the viewport is already at the right edge, and slices the visible
        /// window. It then builds the time labels, adds a line layer per parameter and advances the
        /// index. The parameter values for the same slot are written by UpdateSingleSourceLayer and
        /// CreateChartSeries during this call, before the index advances, so timestamps and values
        /// stay aligned.
        /// </summary>
        private void DrawChart()
        {
            if (_IsDisposing) { return; }

            // Re-arms OnSystemTimeChaged so that the next clock change is handled.
            if (this._IsTimeChagedCalled)
            {
                this._IsTimeChagedCalled = false;
            }
            //update data indecies
            if (_CurrentIndex < _DataSize)
            {
                this._TimeStamps[_CurrentIndex] = DateTime.Now;
            }
            else
            {
                //if data points fill the whole buffer, discard the first 1/3 of the buffer and bring in another 1/3 of fresh data.
                ShiftXAxisDataPoints(this._TimeStamps, DateTime.Now);
            }

            _DefaultLineColorIndex = 0;
            // The viewport showed the previous newest sample at its right edge, so it is moved to
            // include the new one; otherwise the user's scrolled position is kept.
            if (_CurrentIndex - 1 == Math.Ceiling(chartViewer.getValueAtViewPort("x", chartViewer.ViewPortLeft + chartViewer.ViewPortWidth)))
            {
                // For example, _CurrentIndex 700, _DataSize 10001 and width 0.06 give 0.07 − 0.06
                // = 0.01.
                chartViewer.ViewPortLeft = ((double)_CurrentIndex / (double)(_DataSize - 1)) - chartViewer.ViewPortWidth;
            }

            int startIndex = (int)Math.Floor(chartViewer.getValueAtViewPort("x", chartViewer.ViewPortLeft));
            // Despite its name this is a count of points, not an end index. For example, an edge
            // of 100.4 gives start 100, and a right edge of 699.2 rounds up to 700, giving 700 −
            // 100 + 1 = 601 points.
            int endIndex = (int)Math.Ceiling(chartViewer.getValueAtViewPort("x", chartViewer.ViewPortLeft + chartViewer.ViewPortWidth)) - startIndex + 1;
            // arraySlice(array, start, count) returns that range as a new array, which becomes the
            // x data of every layer.
            _ViewPortTimeStamps = (DateTime[])ChartDirector.Chart.arraySlice(this._TimeStamps, startIndex, endIndex);
            this._XYChart = new XYChart((int)this.ActualWidth - 100 - _YAxisoffsetCount, (int)this.ActualHeight - 30);
            this._XYChart.setClipping(0);
            _XYChart.yAxis().setRounding(false, false);

            int xaxisLableCount = GetLabelsCount();

            _StartTime = _ViewPortTimeStamps[0];
            // The end time assumes evenly spaced samples: with CycleTime 1000 and 601 points it is
            // the start plus 600 s, and it is at least one cycle after the start.
            _EndTime = _ViewPortTimeStamps[0].AddMilliseconds(this._viewModel.CycleTime * Math.Max(1, this._ViewPortTimeStamps.Length - 1));

            //getting x axis label
            _LabelList = new string[xaxisLableCount];
            // First guess: labels one minute apart, matching the default viewport width of (labels
            // − 1) × 60 samples.
            for (int i = 0; i < xaxisLableCount; i++)
            {
                if (i == 0)
                    _LabelList[i] = this._StartTime.AddSeconds(i).ToString("HH:mm:ss");
                else
                    _LabelList[i] = this._StartTime.AddSeconds(i * 60).ToString("HH:mm:ss");
            }

            //sometimes the DateTime.Now != _LabelList[_LabelList.Length - 1], so the graph is not refreshed correctly.
            if (_EndTime.ToString("HH:mm:ss") != _LabelList[_LabelList.Length - 1])
            {
                // If the guessed last label does not match the end time, the labels are spread
                // evenly instead. For example, a 300 s span with 11 labels gives 30 s steps rather
                // than 60 s steps.
                TimeSpan diffTime = _EndTime.Subtract(_StartTime);
                double startEndDiff = double.Parse(diffTime.TotalSeconds.ToString()) / (xaxisLableCount - 1);

                for (int i = 0; i < xaxisLableCount; i++)
                {   //if the difference in seconds is less than the no. of tick marks, 
                    //some of the tick marks will be the same and we dont want that.
                    if (i == 0)
                        _LabelList[i] = this._StartTime.AddSeconds(i).ToString("HH:mm:ss");
                    else
                        _LabelList[i] = this._StartTime.AddSeconds(i * startEndDiff).ToString("HH:mm:ss");
                }
            }

            //update data
            bool isBaseMessage = true;
            // Set when at least one source has parameters; it decides whether the date axis is
            // configured and whether the control stays enabled.
            bool isAnySourceUpdated = false;
            _AxisOfSourcesWithoutVerticalAxis = null;
            foreach (var source in _viewModel.Sources)
            {
                if (source != null)
                {
                    if (source.Parameters != null && source.Parameters.Count != 0)
                    {
                        if (source.Parameters != null && source.Parameters.Count > 0)
                        {
                            isAnySourceUpdated = true;
                            if (isBaseMessage)
                            {
                                UpdateSingleSourceLayer(source, startIndex, endIndex);
                                isBaseMessage = false;
                            }
                            else
                            {
                                Axis xAxis = OnCreateLinearAxis(source);
                                source.Tag = xAxis;
                                foreach (IChartParameterViewModel parameter in source.Parameters)
                                {
                                    if (source != null && parameter != null && parameter.Value != double.NaN)
                                    {
                                        ChartDirector.LineLayer series = CreateChartSeries(source, parameter, startIndex, endIndex);
                                        series.setUseYAxis(xAxis);
                                        if (_viewModel.Type != ChartTypeT.Sweep)
                                        {
                                            series.setXData(this._ViewPortTimeStamps);
                                        }
                                    }
                                }
                                string yAxislable = (source.VerticalAxis != null) ? source.VerticalAxis.Name : source.Name;
                                SetYAxisLimit(yAxislable, source);
                            }
                        }
                    }
                }
            }

            if (_viewModel.Sources?.Count == 0)
            {
                this.Sp_Btns.IsEnabled = false;
            }
            else if (_viewModel.Sources?.Count != 0 && !this.Sp_Btns.IsEnabled)
            {
                this.Sp_Btns.IsEnabled = true;
            }


            //setting X-Axis properties
            if (_CurrentIndex > 0 && _viewModel?.Sources?.Count > 0 && isAnySourceUpdated)
            {
                // The date scale runs from the first visible timestamp to _EndTime, with ticks at
                // the times in _LabelList.
                this._XYChart.xAxis().setDateScale2(_StartTime, _EndTime, _LabelList);
                this._XYChart.xAxis().setLabelFormat("{value|hh:mm:ss}");
                this._XYChart.xAxis().setLabelStyle("Arial", 8, 0);
                this._XYChart.xAxis().setTitle(_ResourceManager.GetString("RES_TIME"), "Arial Bold", 10);
                this.IsEnabled = true;
            }
            else
            {
                this.IsEnabled = false;
            }
            // Advances only after every layer has written its value at this index; once the buffer
            // is full the index stays at _DataSize.
            if (this._CurrentIndex < _DataSize)
            {
                this._CurrentIndex++;
            }
            // clearing the historyChart if the end time is Lesser than currenttime
            if (_viewModel.Type == ChartTypeT.HistoryChart)
            {
                // A history chart is cleared once the current time passes the end of its visible
                // window.
                if (DateTime.Now > _EndTime)
                {
                    OnClearHistory(_viewModel.Sources);
                }
            }
            //updatin Viewport
            chartViewer.updateViewPort(true, false);
            //updating Chart
            chartViewer.Chart = this._XYChart;
            // Image map for the primary y-axis, giving each region a tooltip that shows its value.
            chartViewer.ImageMap = _XYChart.yAxis().getHTMLImageMap("", "", "title={value}");
        }

        /// <summary>
        /// Picks how many x labels fit the chart width: 6 for Extra, Twin, Half and Quarter, 8 for
        /// Single, and 11 for Double, any other width or a missing view model.
        /// </summary>
        private int GetLabelsCount()
        {
            if (this._viewModel == null)
            {
                return 11;
            }

            int xaxisLableCount = 11;
            switch (this._viewModel.Width)
            {
                case SizeT.Extra:
                case SizeT.Twin:
                case SizeT.Half:
                case SizeT.Quarter:
                    xaxisLableCount = 6;
                    break;
                case SizeT.Single:
                    xaxisLableCount = 8;
                    break;
                case SizeT.Double:
                default:
                    xaxisLableCount = 11;
                    break;
            }

            return xaxisLableCount;
        }


        /// <summary>
        /// Called when chart configured 
        /// </summary>
        private void OnChartUpdated()
        {
            // Only the first ChartUpdated initialises the chart; later ones are ignored.
            if (!_isChartInitialized)
            {
                InitializeChart();
                _isChartInitialized = true;
            }
        }

        /// <summary>
        /// Initialize the chart after receving configured ViewModel
        /// </summary>
        private void InitializeChart()
        {
            // For sweep charts the buffer is exactly one sweep long, so _DataSize is set before
            // the timestamp buffer is allocated.
            if (_viewModel.Type == ChartTypeT.Sweep)
            {
                // default the data size for _sweepLength
                this._sweepLength = (int)((double)_viewModel.Length / this._viewModel.CycleTime) + 1;
                this._DataSize = (ulong)this._sweepLength;
            }
            // The legend list is bound here, so legends added during drawing appear without
            // rebinding.
            this.LegendeItems.ItemsSource = _LegendCollection;
            //initilizing all array
            this._TimeStamps = new DateTime[_DataSize];
            // creatin chart object
            this._XYChart = new XYChart((int)this.ActualWidth - 90 - _YAxisoffsetCount, (int)this.ActualHeight - 30);
            // attaching the collectionChanged event to Sources
            ((System.Collections.Specialized.INotifyCollectionChanged)_viewModel?.Sources).CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(OnSourcesChanged);
            // setting the viewport related members of chartViewer

            chartViewer.setFullRange("x", 0, (_DataSize - 1));
            // Default window of (labels − 1) × 60 samples; with 11 labels and _DataSize 10001 the
            // width is 600 / 10000 = 0.06.
            double xaxisLableCount = (GetLabelsCount() - 1) * 60;
            chartViewer.ViewPortWidth = xaxisLableCount / (_DataSize - 1);
            chartViewer.ViewPortLeft = 0;
            // The full range is _DataSize − 1 units, so zooming in stops at a window of 10
            // samples, for example 10 / 10000 = 0.001.
            chartViewer.ZoomInWidthLimit = 10 / (chartViewer.getValueAtViewPort("x", 1) - chartViewer.getValueAtViewPort("x", 0));

            // Shows the placeholder chart until the first refresh builds the real one.
            chartViewer.Chart = this._XYChart;

            // Every updateViewPort call raises this event, which keeps the viewport from running
            // past the newest sample.
            chartViewer.ViewPortChanged += new WinViewPortEventHandler(OnViewPortChanged);
            // Only sources present at this point are watched for axis range changes.
            foreach (var item in _viewModel?.Sources)
            {
                if (item != null && item.VerticalAxis != null)
                    item.VerticalAxis.PropertyChanged += VerticalAxis_PropertyChanged;
            }
        }

        /// <summary>
        /// Only changes to Minimum or Maximum affect the chart; all other properties are ignored.
        /// </summary>
        private void VerticalAxis_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var axis = sender as IAxisViewModel;
            switch (e.PropertyName)
            {
                case "Maximum":
                case "Minimum":
                    OnRangeChanged(axis);
                    break;
            }
        }

        /// <summary>
        /// Applies a new explicit range from the axis view model. Both the configured range and the
        /// zoom range of the matching LocalVerticalAxis are set, so the ResetChart call that
        /// follows keeps the new values when it copies the configured range into the zoom range.
        /// </summary>
        private void OnRangeChanged(IAxisViewModel axisViewModel)
        {
            if (axisViewModel == null)
            {
                return;
            }
            if (axisViewModel.Minimum != null && axisViewModel.Maximum != null)
            {
                // Looks up the first source whose vertical axis has the same name; its name is the
                // key under which the local axis was stored.
                IChartSourceViewModel source = _viewModel.Sources.Where(whr => whr.VerticalAxis != null && whr.VerticalAxis.Name.Equals(axisViewModel.Name)).FirstOrDefault();

                var axisLocal = GetVerticalAxis(source.VerticalAxis.Name);
                if (axisLocal != null)
                {
                    axisLocal.AxisZoomMinValue = axisLocal.AxisMinValue = (double)axisViewModel.Minimum;

                    axisLocal.AxisZommMaxValue = axisLocal.AxisMaxValue = (double)axisViewModel.Maximum;
                }
            }
            // updating the chart
            ResetChart();
            chartViewer.updateViewPort(true, false);
        }


        /// <summary>
        /// Pulls the viewport back whenever its right edge passes the newest written sample. For
        /// example, _CurrentIndex 300 with _DataSize 10001 gives a limit of 0.03, so with width
        /// 0.06 the left edge is clamped to 0.
        /// </summary>
        private void OnViewPortChanged(object sender, WinViewPortEventArgs e)
        {
            if (((chartViewer.ViewPortLeft + chartViewer.ViewPortWidth) > ((double)_CurrentIndex / (double)(_DataSize - 1))))
            {
                chartViewer.ViewPortLeft = Math.Max(0, ((double)_CurrentIndex / (double)(_DataSize - 1)) - chartViewer.ViewPortWidth);
            }
            else
            {
                chartViewer.ViewPortLeft = chartViewer.ViewPortLeft;
            }
        }

        /// <summary>
        /// Discards all buffered history. Every slot of each parameter buffer is set to NaN, the
        /// written timestamps are cleared, and _CurrentIndex returns to 0 so the next draw writes
        /// from slot 0. The buffers are kept in parameter.Tag and reused.
        /// </summary>
        private void OnClearHistory(ReadOnlyObservableCollection<IChartSourceViewModel> sources)
        {
            if (sources == null)
            {
                return;
            }
            foreach (var source in sources)
            {
                if (source == null || source.Parameters == null)
                {
                    continue;
                }
                foreach (IChartParameterViewModel parameter in source.Parameters)
                {
                    if (parameter == null || parameter.Tag == null)
                    {
                        continue;
                    }

                    double[] data1 = (parameter.Tag as double[]);
                    Array.Clear(data1, 0, (int)_CurrentIndex);
                    for (UInt64 i = 0; i < _DataSize; i++)
                    {
                        data1[i] = double.NaN;
                    }
                    parameter.Tag = data1;
                }
            }

            if (this._TimeStamps != null)
            {
                Array.Clear(this._TimeStamps, 0, (int)_CurrentIndex);
            }
            chartViewer.updateViewPort(true, false);
            // Reset after updateViewPort, so the viewport event raised there still sees the old
            // index.
            _CurrentIndex = 0;
        }

        /// <summary>
        /// Only Add and Remove empty the legend list; the next draw rebuilds it from the current
        /// sources through UpdateLegends.
        /// </summary>
        private void OnSourcesChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                _LegendCollection?.Clear();
            }
        }

        /// <summary>
        /// Adds a line layer for one parameter of a non-primary source. On first use it allocates a
        /// buffer of _DataSize slots in parameter.Tag, so the history stays with the parameter
        /// across frames. It then writes this frame's value, slices the visible window and colours
        /// the line from the palette.
        /// </summary>
        private ChartDirector.LineLayer CreateChartSeries(IChartSourceViewModel source, IChartParameterViewModel parameter, int startIndex, int noOfPoints)
        {
            double[] data1 = null;
            
            if (parameter.Tag == null)
            {
                // Every slot starts as NaN, so slots never written hold no numeric sample.
                data1 = new double[_DataSize];
                for (UInt64 i = 0; i < _DataSize; i++)
                {
                    data1[i] = double.NaN;
                }
                parameter.Tag = data1;
            }
            data1 = (parameter.Tag as double[]);
            if (_CurrentIndex < _DataSize)
            {
                // filling the empty buffer
                data1[_CurrentIndex] = GetParameterValue(parameter);
            }
            else
            {
                //if data points fill the whole buffer, discard the first 1/3 of the buffer and bring in another 1/3 of fresh data.
                ShiftYAxisDataPoints(data1, parameter.Value);
            }

            // Visible part of the buffer, from startIndex for noOfPoints points, given as the
            // layer's y data.
            double[] data2 = (double[])ChartDirector.Chart.arraySlice(data1, startIndex, noOfPoints);

            //finding the color of the line
            System.Windows.Media.SolidColorBrush colorBrush = Palette.GetLineColor(source.LineColor, ref _DefaultLineColorIndex);
            int lineColor = -1;
            if (colorBrush != null)
            {
                // Packs the brush colour into a 0xRRGGBB integer and drops alpha; for example R
                // 255, G 128, B 0 gives "FF8000", which is 0xFF8000. Without a brush the colour
                // stays -1.
                lineColor = int.Parse(colorBrush.Color.R.ToString("X2") + colorBrush.Color.G.ToString("X2") + colorBrush.Color.B.ToString("X2"), System.Globalization.NumberStyles.HexNumber);
            }

            ChartDirector.LineLayer layer = _XYChart.addLineLayer(data2, lineColor);
            layer.setLineWidth(1);

            UpdateLegends(source, parameter, colorBrush);

            return layer;
        }

        /// <summary>
        /// Chooses the value stored for this frame: the 1.7e+308 marker while the control is
        /// disabled, the live Value when the change state is FULL or PARTIAL, and NaN otherwise.
        /// SetYAxisLimit skips both the marker and NaN when it widens ranges.
        /// </summary>
        private double GetParameterValue(IChartParameterViewModel parameter)
        {
            if (!this.IsEnabled)
            {
                return 1.7e+308;
            }
            //if updated return  
            if ((parameter.ChangeState == Ui.ViewModel.ChangeState.FULL || parameter.ChangeState == Ui.ViewModel.ChangeState.PARTIAL))
            {
                return parameter.Value;
            }
            return double.NaN;
        }

        //get vertical axis if already created
        private LocalVerticalAxis GetVerticalAxis(string AxisLable)
        {
            // Linear search by name; returns null when no entry matches or the collection has not
            // been created yet.
            LocalVerticalAxis verticalAxis = null;
            if (_VarticalAxisCollection != null)
            {
                verticalAxis = _VarticalAxisCollection.Where(whr => whr.AxisName.Equals(AxisLable)).FirstOrDefault();
            }
            return verticalAxis;
        }
        /// <summary>
        /// Add vertical axis into Vertcal axis Collection if the axis is already added mins and max value will be updated 
        /// </summary>
        /// <param name="source"></param>
        private void AddVerticalAxis(IChartSourceViewModel source)
        {
            LocalVerticalAxis verticalAxis = new LocalVerticalAxis();

            if (_VarticalAxisCollection == null)
            {
                _VarticalAxisCollection = new ObservableCollection<LocalVerticalAxis>();
            }
            if (source.VerticalAxis != null)
            {

                IAxisViewModel axis = source.VerticalAxis;
                // An axis name that is already registered keeps its current range; its entry is
                // not overwritten.
                if (axis != null && _VarticalAxisCollection != null && !_VarticalAxisCollection.Any(any => any.AxisName.Equals(source.VerticalAxis.Name)))
                {
                    verticalAxis.AxisName = source.VerticalAxis.Name;
                    if (axis.Minimum != null)
                    {
                        verticalAxis.AxisMinValue = axis.Minimum;
                        verticalAxis.AxisZoomMinValue = axis.Minimum;
                    }
                    if (axis.Maximum != null)
                    {
                        if (axis.Minimum < axis.Maximum && axis.Minimum != null && axis.Maximum != null)
                        {
                            verticalAxis.AxisMaxValue = axis.Maximum;
                            verticalAxis.AxisZommMaxValue = axis.Maximum;
                        }
                    }
                    verticalAxis.IsUpdateFullRange = true;
                    _VarticalAxisCollection.Add(verticalAxis);
                }
            }
            else if (!_VarticalAxisCollection.Any(any => any.AxisName.Equals(source.Name)))
            {
                verticalAxis.AxisName = source.Name;
                verticalAxis.AxisMinValue = 0;
                verticalAxis.AxisZoomMinValue = 0;
                verticalAxis.AxisMaxValue = 10;
                verticalAxis.AxisZommMaxValue = 10;
                verticalAxis.IsUpdateFullRange = true;
                _VarticalAxisCollection.Add(verticalAxis);

            }

        }

        /// <summary>
        /// Returns the y-axis for a source that is not the primary one. A source without a vertical
        /// axis, seen before any shared axis exists, gets an axis reused by its name or a new left
        /// axis, and that axis becomes the shared one for the rest of the frame. Every other source
        /// gets the shared axis if one exists; otherwise an axis is found or created under its axis
        /// key. Each new axis moves the plot area right by 60 pixels.
        /// </summary>
        private Axis OnCreateLinearAxis(IChartSourceViewModel source)
        {
            Axis yAxis = null;
            if (source.VerticalAxis == null && this._AxisOfSourcesWithoutVerticalAxis == null)
            {
                var axisData = this._YAxislabelCollection.Where(whr => whr.Item1 == source.Name).FirstOrDefault();
                if (axisData == null)
                {
                    yAxis = _XYChart.addAxis(Chart.Left, this._YAxisoffsetCount);
                    _YAxislabelCollection.Add(new CustomTuple<string, Axis>(source.Name, yAxis));
                    _YAxisoffsetCount += 60;
                    // The plot area starts at the new offset and narrows by it. For example,
                    // offset 120 and chart width 800 give a plot from x = 120 that is 650 pixels
                    // wide, with a white background and transparent grid lines.
                    _XYChart.setPlotArea(_YAxisoffsetCount, 20, this._XYChart.getWidth() - (_YAxisoffsetCount + 30), this._XYChart.getHeight() - 70, 0xffffff, -1, -1, Chart.Transparent, Chart.Transparent);
                    // Ties the axis to the viewer's vertical viewport under the source name, the
                    // same key that SetYAxisLimit passes to setFullRange.
                    this.chartViewer.syncLinearAxisWithViewPort(source.Name, yAxis);
                    this._AxisOfSourcesWithoutVerticalAxis = yAxis;
                    return yAxis;
                }
                else
                {
                    return axisData.Item2;
                }
            }
            else
            {
                if (this._AxisOfSourcesWithoutVerticalAxis != null)
                {
                    return this._AxisOfSourcesWithoutVerticalAxis;
                }
                if (this._YAxislabelCollection != null)
                {
                    CustomTuple<string, Axis> axisData = null;
                    string yAxisName = source.VerticalAxis != null ? source.VerticalAxis.Name : source.Name;
                    axisData = this._YAxislabelCollection.Where(whr => whr.Item1 == yAxisName).FirstOrDefault();
                    if (axisData == null)
                    {
                        yAxis = _XYChart.addAxis(Chart.Left, this._YAxisoffsetCount);
                        string yAxislable = source.VerticalAxis == null ? source.Name : source.VerticalAxis?.Name;
                        _YAxislabelCollection.Add(new CustomTuple<string, Axis>(yAxislable, yAxis));
                        // Only axes that belong to a named vertical axis get a title and move the
                        // plot area; a source-named axis is drawn at the current offset without
                        // widening it.
                        if (source.VerticalAxis != null)
                        {
                            yAxis.setTitle(source.VerticalAxis.AxisLabel, "Arial", 9).setAlignment(Chart.Left);
                            _YAxisoffsetCount += 60;
                            _XYChart.setPlotArea(_YAxisoffsetCount, 20, this._XYChart.getWidth() - (_YAxisoffsetCount + 30), this._XYChart.getHeight() - 70, 0xffffff, -1, -1, Chart.Transparent, Chart.Transparent);
                        }
                    }
                    else
                    {
                        yAxis = axisData.Item2;
                    }
                }
                else
                {
                    // Reached only when the name map is null, as after Dispose; the axis is then
                    // created without being registered.
                    yAxis = _XYChart.addAxis(Chart.Left, this._YAxisoffsetCount);
                    _YAxisoffsetCount += 60;
                    _XYChart.setPlotArea(_YAxisoffsetCount, 20, this._XYChart.getWidth() - (_YAxisoffsetCount + 30), this._XYChart.getHeight() - 70, 0xffffff, -1, -1, Chart.Transparent, Chart.Transparent);
                }

                string yAxislabel = source.VerticalAxis != null ? source.VerticalAxis.Name : source.Name;
                // Binds the axis to the viewer under the same key that SetYAxisLimit uses, so
                // zooming and panning change its displayed range.
                this.chartViewer.syncLinearAxisWithViewPort(yAxislabel, yAxis);

                return yAxis;
            }

        }

        /// <summary>
        /// Makes sure an axis entry exists, then, when the source has no complete explicit range
        /// and no zoom is active, widens the zoom range to include the first usable parameter value
        /// plus 5% padding. The range is pushed to the viewer only when the entry is flagged, and
        /// the flag is then cleared.
        /// </summary>
        private void SetYAxisLimit(string axis, IChartSourceViewModel source)
        {
            if (this.chartViewer == null)
            {
                return;
            }
            // add vertical axis if not alredy added, the axis will be added with default value or existing value 
            AddVerticalAxis(source);

            LocalVerticalAxis verticalAxis = null;
            if (source.VerticalAxis != null)
            {
                verticalAxis = GetVerticalAxis(source.VerticalAxis.Name);
            }
            else
            {
                verticalAxis = GetVerticalAxis(source.Name);
            }
            if (source.VerticalAxis == null || source.VerticalAxis.Minimum == null || source.VerticalAxis.Maximum == null)
            {
                if (!_IsZoomEnabled)
                {
                    //find minumum in source.Parameters if axis is not provided 
                    bool isAnyPararmeterAdded = false;
                    // Only the first parameter with a usable value is considered in each frame.
                    foreach (var item in source.Parameters)
                    {
                        if (!isAnyPararmeterAdded)
                        {
                            double parameterValue = GetParameterValue(item);
                            if (parameterValue != 1.7e+308 && parameterValue != double.NaN && !double.IsNaN(parameterValue))
                            {

                                if (verticalAxis != null)
                                {

                                    // For example, a zoom range of 0 to 10 and a value of 15 give
                                    // a span of 15 and padding of 0.75, so the maximum becomes
                                    // 15.75 and the minimum stays 0. A value inside the range
                                    // changes nothing.
                                    double axismax = Math.Max(parameterValue, (double)verticalAxis.AxisZommMaxValue);
                                    double axismin = Math.Min(parameterValue, (double)verticalAxis.AxisZoomMinValue);
                                    double padding = Math.Abs(axismax - axismin) * 0.05;
                                    if (axismax != (double)verticalAxis.AxisZommMaxValue)
                                    {
                                        verticalAxis.AxisZommMaxValue = axismax + padding;
                                        verticalAxis.IsUpdateFullRange = true;
                                    }

                                    if (axismin != (double)verticalAxis.AxisZoomMinValue)
                                    {
                                        verticalAxis.AxisZoomMinValue = axismin - padding;
                                        verticalAxis.IsUpdateFullRange = true;
                                    }
                                }
                                isAnyPararmeterAdded = true;

                            }
                        }
                    }
                }
            }
            if (verticalAxis != null && verticalAxis.IsUpdateFullRange)
            {
                // Sets the full range of the viewer axis registered under this name, which
                // rescales the synced ChartDirector axis on the next viewport update.
                this.chartViewer.setFullRange(axis, (double)verticalAxis.AxisZoomMinValue, (double)verticalAxis.AxisZommMaxValue);
                verticalAxis.IsUpdateFullRange = false;
                chartViewer.updateViewPort(true, false);
            }
        }

        /// <summary>
        /// Reteriving value from source.Parameters and create and fill each lineLayer 
        /// </summary>
        /// <param name="source"></param>
        /// <param name="startIndex"></param>
        /// <param name="noOfPoints"></param>
        private void UpdateSingleSourceLayer(IChartSourceViewModel source, int startIndex, int noOfPoints)
        {
            if (source == null)
            {
                return;
            }
            // The primary plot area has a fixed left margin of 60 pixels and a width of the chart
            // minus 120; later OnCreateLinearAxis calls replace it when they add axes.
            _XYChart.setPlotArea(60, 20, (int)_XYChart.getWidth() - 120, (int)_XYChart.getHeight() - 70, 0xffffff, -1, -1, Chart.Transparent, Chart.Transparent);
            foreach (var parameter in source.Parameters)
            {
                if (parameter != null)
                {
                    double[] data1 = null;

                    // Same lazy per-parameter buffer as in CreateChartSeries, kept in
                    // parameter.Tag and pre-filled with NaN.
                    if (parameter.Tag == null)
                    {
                        data1 = new double[_DataSize];
                        for (UInt64 i = 0; i < _DataSize; i++)
                        {
                            data1[i] = double.NaN;
                        }
                        parameter.Tag = data1;
                    }
                    data1 = (parameter.Tag as double[]);
                    if (_CurrentIndex < _DataSize)
                    {
                        // filling the empty buffer
                        data1[_CurrentIndex] = GetParameterValue(parameter);
                    }
                    else
                    {
                        //if data points fill the whole buffer, discard the first 1/3 of the buffer and bring in another 1/3 of fresh data.
                        ShiftYAxisDataPoints(data1, parameter.Value);
                    }



                    //finding the color of the line
                    System.Windows.Media.SolidColorBrush colorBrush = Palette.GetLineColor(source.LineColor, ref _DefaultLineColorIndex);
                    int lineColor = -1;
                    if (colorBrush != null)
                    {
                        lineColor = int.Parse(colorBrush.Color.R.ToString("X2") + colorBrush.Color.G.ToString("X2") + colorBrush.Color.B.ToString("X2"), System.Globalization.NumberStyles.HexNumber);
                    }
                    //inform the Layer of the new data.
                    double[] data2 = (double[])ChartDirector.Chart.arraySlice(data1, startIndex, noOfPoints);
                    ChartDirector.LineLayer lineLayer = _XYChart.addLineLayer(data2, lineColor);
                    lineLayer.setLineWidth(1);
                    // line series type linear hence this property becomes faster and optimized for line data series with a linear x-axis.
                    lineLayer.setFastLineMode();
                    // if chart type is Historic or LineChart update the XAxis according to viewPort
                    if (_viewModel.Type != ChartTypeT.Sweep)
                    {
                        // Uses the visible timestamps as x data so that points sit on the date
                        // scale set by DrawChart.
                        lineLayer.setXData(this._ViewPortTimeStamps);
                    }
                    //  new yaxis created if the new source added
                    if (source.VerticalAxis != null && this._YAxislabelCollection != null)
                    {
                        if (this._YAxislabelCollection.Count == 0)
                        {
                            this._YAxislabelCollection.Add(new CustomTuple<string, Axis>(source.VerticalAxis.Name, _XYChart.yAxis()));

                            AddVerticalAxis(source);
                        }
                        else if (this._YAxislabelCollection.Where(whr => whr.Item1 == source.VerticalAxis.Name).FirstOrDefault() == null)
                        {

                            this._YAxislabelCollection.Add(new CustomTuple<string, Axis>(source.VerticalAxis.Name, _XYChart.yAxis()));

                            AddVerticalAxis(source);
                        }
                    }
                    else if (this._YAxislabelCollection != null)
                    {
                        if (this._YAxislabelCollection.Where(whr => whr.Item1 == source.Name).FirstOrDefault() == null)
                        {
                            this._YAxislabelCollection.Add(new CustomTuple<string, Axis>(source.Name, _XYChart.yAxis()));
                            AddVerticalAxis(source);
                        }
                    }

                    UpdateLegends(source, parameter, colorBrush);
                }
            }
            // The title is null when the source has no vertical axis.
            _XYChart.yAxis().setTitle(source.VerticalAxis?.AxisLabel, "Arial", 9).setAlignment(Chart.Left);
            var axisLabel = source.VerticalAxis != null ? source.VerticalAxis.Name : source.Name;
            SetYAxisLimit(axisLabel, source);
            // Binds the primary axis to the viewer so that zooming and panning on this key rescale
            // it.
            chartViewer.syncLinearAxisWithViewPort(axisLabel, _XYChart.yAxis());
            //setting y-axis format
            _XYChart.yAxis().setLabelStyle().setTruncate(50, 1);
            _XYChart.yAxis().setRounding(false, false);
        }
        #region buttons events
        private void OnBtnResetClicked(object sender, RoutedEventArgs e)
        {
            // The reset button returns the chart to its default view.
            ResetChart();
        }

        /// <summary>
        /// Returns the chart to its default view. It turns off mouse zooming and panning, shows the
        /// default-width window at the right end of the buffer, and rebuilds the date scale from
        /// that window. It then unchecks the tool buttons and restores every axis from its
        /// configured range, which SetYAxisLimit applies on the next draw.
        /// </summary>
        private void ResetChart()
        {
            // remove zooming and panning functions of ChartViewer
            chartViewer.MouseUsage = WinChartMouseUsage.Default;
            // change xaxis range to default
            double xaxisLableCount = (GetLabelsCount() - 1) * 60;
            chartViewer.ViewPortWidth = xaxisLableCount / ((double)_DataSize - 1);
            // Anchors the window at the end of the buffer: width 0.06 gives left 0.94, which
            // starts at index 9400 when _DataSize is 10001.
            chartViewer.ViewPortLeft = 1 - chartViewer.ViewPortWidth;
            int startIndex = (int)Math.Floor(chartViewer.getValueAtViewPort("x", chartViewer.ViewPortLeft));
            int endIndex = (int)Math.Ceiling(chartViewer.getValueAtViewPort("x", chartViewer.ViewPortLeft + chartViewer.ViewPortWidth)) - startIndex + 1;
            DateTime[] timeLables = (DateTime[])ChartDirector.Chart.arraySlice(_TimeStamps, startIndex, endIndex);

            _StartTime = timeLables[0];
            // Here the span assumes 1000 ms per point rather than the view model's CycleTime.
            _EndTime = timeLables[0].AddMilliseconds(1000*Math.Max(1, timeLables.Length - 1));
            _XYChart.xAxis().setDateScale2(_StartTime, _EndTime, _LabelList);
            chartViewer.syncDateAxisWithViewPort("x", _XYChart.xAxis());
            chartViewer.syncLinearAxisWithViewPort("y", _XYChart.yAxis());
            //update ViewPort
            chartViewer.updateViewPort(true, false);

            //Reset the controll buttons
            this.btnPanning.IsChecked = false;
            this.btnZmIn.IsChecked = false;
            this.btnZmOut.IsChecked = false;
            this.btnZmReset.IsChecked = false;

            //updating vertical axis
            if (this._VarticalAxisCollection != null)
            {
                // Copies the configured range back into the zoom range and flags it, so the next
                // SetYAxisLimit pushes it to the viewer.
                foreach (LocalVerticalAxis verticalAxis in this._VarticalAxisCollection)
                {
                    verticalAxis.AxisZommMaxValue = (double)verticalAxis.AxisMaxValue;
                    verticalAxis.AxisZoomMinValue = (double)verticalAxis.AxisMinValue;
                    verticalAxis.IsUpdateFullRange = true;
                }
            }
            this._IsZoomEnabled = false;

        }

        /// <summary>
        /// Widens every axis's zoom range by 10% of its span on each side; for example 0 to 100
        /// becomes -10 to 110. Only axes with a positive span change. The new ranges reach the
        /// viewer on the next draw, and _IsZoomEnabled stops live values from widening them
        /// further.
        /// </summary>
        private void OnBtnZoomOutClicked(object sender, RoutedEventArgs e)
        {
            _IsZoomEnabled = true;
            // reteriving zommMin and zoomMax value for each axis

            foreach (LocalVerticalAxis verticalAxis in _VarticalAxisCollection ?? Enumerable.Empty<LocalVerticalAxis>())
            {
                //getting axis range percentage for zooming
                double rangePercentage = GetRangePercentage(verticalAxis.AxisZommMaxValue, verticalAxis.AxisZoomMinValue);
                double zoomMinValue = 0;
                double zommMaxValue = 1;
                if ((double)(verticalAxis.AxisZoomMinValue - rangePercentage) < (double)(verticalAxis.AxisZommMaxValue + rangePercentage))
                {
                    zoomMinValue = (double)(verticalAxis.AxisZoomMinValue - rangePercentage);
                    zommMaxValue = (double)(verticalAxis.AxisZommMaxValue + rangePercentage);
                    verticalAxis.AxisZommMaxValue = zommMaxValue;
                    verticalAxis.AxisZoomMinValue = zoomMinValue;
                    verticalAxis.IsUpdateFullRange = true;
                }
            }
            btnZmIn.IsChecked = false;
            btnZmReset.IsChecked = false;
            btnPanning.IsChecked = false;
        }

        /// <summary>
        /// Narrows every axis's zoom range by 10% of its span on each side; for example 0 to 100
        /// becomes 10 to 90, and a second click gives 18 to 82. Only axes with a positive span
        /// change, and the result is applied on the next draw.
        /// </summary>
        private void OnBtnZoomInClicked(object sender, RoutedEventArgs e)
        {
            _IsZoomEnabled = true;
            foreach (LocalVerticalAxis verticalAxis in _VarticalAxisCollection ?? Enumerable.Empty<LocalVerticalAxis>())
            {
                //getting axis range percentage for zomming
                double rangePercentage = GetRangePercentage(verticalAxis.AxisZommMaxValue, verticalAxis.AxisZoomMinValue);
                double zoomMinValue = 0;
                double zommMaxValue = 1;
                if ((double)(verticalAxis.AxisZoomMinValue + rangePercentage) < (double)(verticalAxis.AxisZommMaxValue - rangePercentage))
                {
                    zoomMinValue = (double)(verticalAxis.AxisZoomMinValue + rangePercentage);
                    zommMaxValue = (double)(verticalAxis.AxisZommMaxValue - rangePercentage);
                    verticalAxis.AxisZommMaxValue = zommMaxValue;
                    verticalAxis.AxisZoomMinValue = zoomMinValue;
                    verticalAxis.IsUpdateFullRange = true;
                }
            }
            btnZmOut.IsChecked = false;
            btnZmReset.IsChecked = false;
            btnPanning.IsChecked = false;
        }

        /// <summary>
        /// Returns 10% of the span, for example 8 for 10 to 90. Casting a null result to double
        /// throws InvalidOperationException, so both values must be set.
        /// </summary>
        private double GetRangePercentage(double? axisMaxValue, double? axisMinValue)
        {
            return (double)(axisMaxValue - axisMinValue) * 10 / 100;
        }

        /// <summary>
        /// While the button is checked, dragging scrolls the chart. Overlay charts scroll and zoom
        /// in both directions, while the other types do so only vertically. Unchecking the button
        /// changes nothing here; ResetChart restores the default mouse mode.
        /// </summary>
        private void onBtnPanEnabled(object sender, RoutedEventArgs e)
        {
            if ((sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked == true)
            {
                chartViewer.MouseUsage = WinChartMouseUsage.ScrollOnDrag;
                chartViewer.ScrollCursor = System.Windows.Forms.Cursors.Hand;
                if (this._viewModel?.Type == ChartTypeT.OverLay)
                {
                    chartViewer.ScrollDirection = WinChartDirection.HorizontalVertical;
                    chartViewer.ZoomDirection = WinChartDirection.HorizontalVertical;
                }
                else
                {
                    chartViewer.ScrollDirection = WinChartDirection.Vertical;
                    chartViewer.ZoomDirection = WinChartDirection.Vertical;
                }

                btnZmOut.IsChecked = false;
                btnZmReset.IsChecked = false;
                btnZmIn.IsChecked = false;
            }
        }

        #endregion

        /// <summary>
        /// Drops the oldest value and appends the new one, shifting every element one slot left;
        /// for example [a, b, c] with d gives [b, c, d]. With _CurrentIndex held at _DataSize, all
        /// buffers shift in step, so their indices stay aligned.
        /// </summary>
        private void ShiftYAxisDataPoints(double[] data, double newValue)
        {
            for (int i = 1; i < data.Length; ++i)
                data[i - 1] = data[i];

            data[data.Length - 1] = newValue;
        }
        /// <summary>
        /// Same one-slot shift for the timestamp buffer, keeping it aligned with the parameter
        /// buffers.
        /// </summary>
        private void ShiftXAxisDataPoints(DateTime[] data, DateTime newValue)
        {
            for (int i = 1; i < data.Length; ++i)
                data[i - 1] = data[i];

            data[data.Length - 1] = newValue;
        }

        /// <summary>
        /// Adds or updates one legend entry per series. The entry is named after the source label
        /// when the source has a single parameter and a non-empty label, and after the parameter
        /// label otherwise. An existing entry is found by name and colour string, and only its
        /// change state and status are refreshed.
        /// </summary>
        private void UpdateLegends(IChartSourceViewModel sourece, IChartParameterViewModel parameter, System.Windows.Media.SolidColorBrush lineColor)
        {
            if (parameter == null)
            {
                return;
            }
            string seriesLable = string.Empty;
            if (sourece.Parameters != null && sourece.Parameters.Count == 1 && !string.IsNullOrEmpty(sourece.Label))
            {
                seriesLable = sourece.Label;
            }
            else
            {
                seriesLable = parameter.Label;
            }


            Legends legend = _LegendCollection.Where(l => l.Name.Equals(seriesLable) && l.Color == lineColor.ToString()).FirstOrDefault();
            if (legend != null)
            {
                if (legend.ChangeState != parameter.ChangeState || legend.StatusInfo != parameter.StatusInfo)
                {
                    legend.ChangeState = parameter.ChangeState;
                    legend.StatusInfo = parameter.StatusInfo;
                }
            }
            if (legend == null)
            {
                _LegendCollection.Add(new Legends { Name = seriesLable, Color = lineColor.ToString(), ChangeState = parameter.ChangeState, StatusInfo = parameter.StatusInfo, Tag = parameter });
            }
        }

        /// <summary>
        /// Swaps the chart for a screenshot while overlays are shown, and runs on the UI thread.
        /// When an overlay appears and the viewer is visible, the current chart is captured, the
        /// host is hidden and the overlay's id is counted. When an overlay disappears, the count
        /// drops, never below zero, and for a known id the host returns only when no overlay
        /// remains and the viewer is not visible.
        /// </summary>
        private void OnOverlayEventHandler(Guid invokeId, object value, Overlay overlay, bool visibility)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!visibility)
                {
                    if (_OverlayCount > 0)
                    {
                        _OverlayCount--;
                    }
                    if (_InvokeIdCollection != null && _InvokeIdCollection.Contains(invokeId))
                    {
                        if (!this.chartViewer.Visible && _OverlayCount == 0)
                        {
                            this.TempImage.Source = null;
                            this.TempImage.Visibility = Visibility.Hidden;
                            this.winformHost.Visibility = Visibility.Visible;
                        }
                        _InvokeIdCollection?.Remove(invokeId);
                    }
                }
                else
                {
                    if (this.chartViewer.Visible)
                    {
                        this.TempImage.Source = GetScreenInt();
                        this.TempImage.Visibility = Visibility.Visible;
                        this.winformHost.Visibility = Visibility.Hidden;
                        _InvokeIdCollection?.Add(invokeId);
                        _OverlayCount++;
                    }
                }

            }));
        }

        /// <summary>
        /// Win32 PrintWindow renders a window into a device context; flag 0 captures the whole
        /// window.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        static extern bool PrintWindow(IntPtr hwnd, IntPtr hDC, uint nFlags);

        /// <summary>
        /// Frees the GDI bitmap handle created by Bitmap.GetHbitmap, which the caller must release.
        /// </summary>
        [DllImport("gdi32.dll")]
        static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Captures the chart viewer as a frozen WPF image the size of the host. The device context
        /// is released before the bitmap is read, and the GDI handle is deleted once the WPF copy
        /// exists. Freezing makes the image immutable, so it can be used from other threads.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource GetScreenInt()
        {
            var bmp = new Bitmap((int)this.winformHost.ActualWidth, (int)this.winformHost.ActualHeight);
            using (var graphics = Graphics.FromImage(bmp as System.Drawing.Image))
            {
                PrintWindow(chartViewer.Handle, graphics.GetHdc(), 0);
                graphics.ReleaseHdc();
                graphics.Flush();
                IntPtr hBitmap = bmp.GetHbitmap();
                var image = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                  hBitmap,
                  IntPtr.Zero,
                  Int32Rect.Empty,
                  BitmapSizeOptions.FromEmptyOptions());
                DeleteObject(hBitmap);
                image.Freeze();
                bmp.Dispose();
                bmp = null;
                return image;
            }
        }

        public void Dispose()
        {
            // Runs the full cleanup in Dispose(bool).
            Dispose(true);
        }

        private void winformHost_Loaded(object sender, RoutedEventArgs e)
        {
            // The host stays collapsed until it is loaded, and is shown from here.
            winformHost.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Sets the disposing flag first so that queued redraws stop. It then detaches from the
        /// viewer, the view model, the sources' axes and the static TimeChanged event, disposes the
        /// viewer and the view model, and empties and releases every collection and buffer.
        /// </summary>
        private void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                this._IsDisposing = isDisposable;
                if (this.chartViewer != null)
                {
                    this.chartViewer.ViewPortChanged -= new WinViewPortEventHandler(OnViewPortChanged);
                    this.chartViewer.Dispose();
                    this.chartViewer.Chart = null;
                }
                if (this._viewModel != null)
                {
                    this._viewModel.ChartRefreshed -= (s, e) => OnChartDataRefreshed();
                    this._viewModel.ChartUpdated -= (s, e) => OnChartUpdated();
                    ((System.Collections.Specialized.INotifyCollectionChanged)this._viewModel?.Sources).CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(OnSourcesChanged);
                    if (this._viewModel.DeviceUiInstanceManager != null && this._viewModel.DeviceUiInstanceManager.WindowFactory != null)
                    {
                        this._viewModel.DeviceUiInstanceManager.WindowFactory.OverlayEventHandlerCallback -= new OverlayEventHandler(OnOverlayEventHandler);
                    }
                    this._viewModel.Dispose();
                }
                foreach (IChartSourceViewModel source in _viewModel.Sources)
                {
                    if (source != null && source.VerticalAxis != null && source.VerticalAxis != null)
                        source.VerticalAxis.PropertyChanged -= VerticalAxis_PropertyChanged;
                }
                if (this._LegendCollection != null)
                {
                    _LegendCollection.Clear();
                    _LegendCollection = null;
                }
                if (this._YAxislabelCollection != null)
                {
                    this._YAxislabelCollection.Clear();
                    this._YAxislabelCollection = null;
                }
                if (this._InvokeIdCollection != null)
                {
                    this._InvokeIdCollection.Clear();
                    this._InvokeIdCollection = null;
                }


                if (this._VarticalAxisCollection != null)
                {
                    this._VarticalAxisCollection.Clear();
                    this._VarticalAxisCollection = null;
                }
                // Removing the handler from the static event releases the reference it holds to
                // this control.
                SystemEvents.TimeChanged -= new EventHandler(OnSystemTimeChaged);

                this._ViewPortTimeStamps = null;
                this._TimeStamps = null;
                this._LabelList = null;
                this._XYChart = null;

            }
        }

        /// <summary>
        /// Range record for one y-axis, keyed by AxisName. AxisMinValue and AxisMaxValue hold the
        /// configured range that ResetChart restores. The Zoom values hold the range currently
        /// shown, changed by the zoom buttons and by live values. IsUpdateFullRange marks a range
        /// that SetYAxisLimit still has to push to the viewer. Every setter raises PropertyChanged,
        /// even when the value is unchanged.
        /// </summary>
        private class LocalVerticalAxis : INotifyPropertyChanged
        {
            private string _AxisName;
            /// <summary>
            /// Defaults of 0 to 1 apply to any side that AddVerticalAxis does not set.
            /// </summary>
            private double? _AxisMinValue = 0;
            private double? _AxisMaxValue = 1;
            private double? _AxisZoomMinValue = 0;
            private double? _AxisZommMaxValue = 1;
            private bool _IsUpdateFullRange;

            public string AxisName
            {
                get { return _AxisName; }
                set { _AxisName = value; OnPropertyChanged("AxisName"); }
            }
            public double? AxisMinValue
            {
                get { return _AxisMinValue; }
                set { _AxisMinValue = value; OnPropertyChanged("AxisMinValue"); }
            }
            public double? AxisMaxValue
            {
                get { return _AxisMaxValue; }
                set { _AxisMaxValue = value; OnPropertyChanged("AxisMaxValue"); }
            }
            public double? AxisZoomMinValue
            {
                get { return _AxisZoomMinValue; }
                set { _AxisZoomMinValue = value; OnPropertyChanged("AxisZoomMinValue"); }
            }
            public double? AxisZommMaxValue
            {
                get { return _AxisZommMaxValue; }
                set { _AxisZommMaxValue = value; OnPropertyChanged("AxisZommMaxValue"); }
            }
            public bool IsUpdateFullRange
            {
                get { return _IsUpdateFullRange; }
                set { _IsUpdateFullRange = value; OnPropertyChanged("IsUpdateFullRange"); }
            }

            private void OnPropertyChanged(string name)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }
            public event PropertyChangedEventHandler PropertyChanged;
        }
    }
}
