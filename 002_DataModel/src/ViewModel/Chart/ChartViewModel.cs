/*
 * Drives a chart view model through an explicit state machine in which initialization, layout
 * updates, zooms, periodic refreshes and teardown all run as asynchronous callback chains. Only
 * one operation runs at a time. Requests that arrive while the chart is busy are recorded in flags
 * or pending fields. EnterReadyState picks them up when the current operation ends, in a fixed
 * priority: uninitialize, zoom, layout update, refresh. Source and axis view models are reconciled
 * against each new layout by the CreateUpdatePlan extension, which splits items into remove, add
 * and update queues. Those queues are then drained one item at a time through continuation
 * callbacks.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Fdi.Ui.DataModel;
using Fdi.Ui.Common;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using Fdi.Ui.ViewModel.Layout;
using uFDI.Infrastructure.Dtm.Ui;
using uFDI.Infrastructure.Frame;

using Fdi.Ui.Presentation;
namespace Fdi.Ui.ViewModel.Chart
{
    /// <summary>
    /// Chart uid renderer class. This class provides routines to render chart 
    /// disunit either with real time data or non real time data.
    /// </summary>
    internal class ChartViewModel : ViewModelBase, IChartViewModel, IAsyncUninitialization
    {
        #region Service Injection

        private readonly LayoutViewModelBase _parentViewModel;
        private readonly IUidRendererState _rendererState;
        private readonly DeviceContext _deviceContext;
        private readonly DataItemStore _dataItemStore;
        /// <summary>
        /// Created only when the first layout update completes, and set back to null on
        /// uninitialization; the Initialized property depends on whether this is null.
        /// </summary>
        private DispatcherTimer _refreshActionTimer;
        #endregion

        #region Model

        private readonly ChartTypeT _chartType;

        /// <summary>
        /// Keyed by axis name; FindAxisByName and zoom handling read from it.
        /// </summary>
        private readonly Dictionary<string, AxisViewModel> _axisDictionary;
        /// <summary>
        /// Keyed by source name and kept in step with _sourcesCollection. RefreshSource takes its
        /// count from this dictionary but indexes into the collection, so every add or remove must
        /// touch both.
        /// </summary>
        private readonly Dictionary<string, ChartSourceViewModel> _sources;
        private readonly ObservableCollection<IChartSourceViewModel> _sourcesCollection;
        private readonly ReadOnlyObservableCollection<IChartSourceViewModel> _readOnlySourcesCollection;

        #endregion

        #region State Variables

        /// <summary>
        /// Ready is the only state in which new work starts; every other state means an
        /// asynchronous chain is in progress and incoming requests are deferred.
        /// </summary>
        enum State
        {
            Initializing,
            Ready,
            Refreshing,
            Zooming,
            UpdatingLayout,
            Uninitializing,
            Uninitialized
        }

        private State _state;
        
        /// <summary>
        /// Guards the parent's forced layout update so it happens at most once, on the first layout
        /// completion that needs it.
        /// </summary>
        private bool _forcedLayoutUpdateDuringInitialization;

        private bool _uninitializationRequested;
        /// <summary>
        /// Multicast delegate: each Uninitialize call adds a wrapped continuation, and all of them
        /// are invoked together when teardown finishes.
        /// </summary>
        private Action<Exception> _uninitializationCallbacks;

        /// <summary>
        /// Set by each timer tick and cleared when a refresh starts, so several ticks that arrive
        /// while busy lead to a single refresh.
        /// </summary>
        private bool _refreshRequested;

        /// <summary>
        /// Holds only the newest layout waiting to be processed; a later Update overwrites an
        /// earlier one that has not started yet.
        /// </summary>
        private ChartT _unprocessedlayoutUpdate;
        /// <summary>
        /// Continuation of the single zoom in progress; it is cleared before being invoked.
        /// </summary>
        private Action<Exception> _performZoomPendingCallback;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor of chart render
        /// </summary>
        /// <param name="rendererState"></param>
        /// <param name="deviceContext"></param>
        /// <param name="chart"></param>
        /// <param name="parentViewModel"></param>
        internal ChartViewModel(
            IUidRendererState rendererState,
            DeviceContext deviceContext,
            ChartT chart,
            LayoutViewModelBase parentViewModel)
            : base(rendererState)
        {
            _deviceContext = deviceContext;
            _rendererState = rendererState;
            _parentViewModel = parentViewModel;

            _chartType = chart.Type;
            
            _state = State.Initializing;
            _uninitializationRequested = false;
            _refreshRequested = false;
            // The initial layout is queued rather than applied, because it is processed when the
            // data item store reports creation and EnterReadyState finds it pending.
            _unprocessedlayoutUpdate = chart;

            Label = chart.Label;
            Help = chart.Help;

            _axisDictionary = new Dictionary<string, AxisViewModel>();
            _sources = new Dictionary<string, ChartSourceViewModel>();
            _sourcesCollection = new ObservableCollection<IChartSourceViewModel>();
            _readOnlySourcesCollection = new ReadOnlyObservableCollection<IChartSourceViewModel>(_sourcesCollection);

            // Computed here because the data item store below needs the cycle time; it is computed
            // again when the first layout completes.
            UpdateCycleTimeAndChartLength(chart);

            // The store reports back asynchronously through DataItemStoreCreated, and the state
            // stays Initializing until then.
            _dataItemStore = new DataItemStore(
                deviceContext.EditContext.DeviceModel,
                rendererState.Trace,
                rendererState.Dispatcher,
                rendererState.Context == Context.Immediate,
                _cycleTime,
                DataItemStoreCreated);
        }

        private void DataItemStoreCreated(Exception exception)
        {
            // On failure the chart goes straight to Uninitialized. Any callbacks registered during
            // initialization are invoked with null, and a later Uninitialize call then completes
            // immediately.
            if (exception != null)
            {
                _state = State.Uninitialized;
                if (_uninitializationCallbacks != null)
                {
                    _uninitializationCallbacks(null);
                }
                return;
            }

            EnterReadyState();
        }

        /// <summary>
        /// Resolves both values from the layout strings with fallbacks. A missing, unparsable or
        /// zero cycle time uses the default, and a value below the minimum is raised to the
        /// minimum. If the resulting length is shorter than the cycle time, both revert to
        /// defaults. Example: with length "500", cycle time "2000" and a minimum of 100, the cycle
        /// time stays 2000, 500 &lt; 2000 triggers the warning, and both defaults are used.
        /// </summary>
        private void UpdateCycleTimeAndChartLength(ChartT chart)
        {
            var length = ExtractUIntValue(chart.Length);
            _chartLength = length.HasValue ? length.GetValueOrDefault() : _rendererState.LayoutSettings.DefaultChartLength;

            var cycleTime = ExtractUIntValue(chart.CycleTime);
            _cycleTime = (cycleTime == null || cycleTime.Value == 0)
                ? _rendererState.LayoutSettings.DefaultChartCycleTime
                : cycleTime.Value;

            _cycleTime = (_cycleTime < _rendererState.LayoutSettings.MinimumSupportedChartCycleTime)
                ? _rendererState.LayoutSettings.MinimumSupportedChartCycleTime
                : _cycleTime;

            if (_chartLength < _cycleTime)
            {
                Trace(TraceEventTypes.Warning, "chart cycleTime ( {0} ) is greater than chart length ( {1} ). Using default chart length and cycleTime settings.", _cycleTime, _chartLength);
                _cycleTime = _rendererState.LayoutSettings.DefaultChartCycleTime;
                _chartLength = _rendererState.LayoutSettings.DefaultChartLength;
            }
        }

        /// <summary>
        /// DispatcherTimer ticks on the dispatcher of the thread that creates it, so _disTimer_Tick
        /// runs there, interval equal to the cycle time in milliseconds.
        /// </summary>
        private void StartRefreshTimer()
        {
            var dueTime = TimeSpan.FromMilliseconds(_cycleTime);
            _refreshActionTimer = new DispatcherTimer { Interval = dueTime };

            _refreshActionTimer.Tick += _disTimer_Tick;
            _refreshActionTimer.IsEnabled = true;
            _refreshActionTimer.Start();
        }

        #endregion

        #region Dispose

        private bool _disposed;
        /// <summary>
        /// Teardown only runs for explicit disposal and completes asynchronously with its result
        /// ignored. _disposed is set in finally, so a second call does nothing even if
        /// uninitialization throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            try
            {
                if (!disposing)
                {
                    return;
                }

                ((IAsyncUninitialization)this).Uninitialize(exception =>
                {
                    // Uninitialzied
                });
            }
            finally
            {
                _disposed = true;
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Stopping the timer first prevents new refresh requests. If another operation is running,
        /// the state is not Ready and teardown waits for EnterReadyState to see
        /// _uninitializationRequested.
        /// </summary>
        void IAsyncUninitialization.Uninitialize(Action<Exception> continuation)
        {
            if (_refreshActionTimer != null)
            {
                _refreshActionTimer.Stop();
                _refreshActionTimer = null;
            }

            _uninitializationRequested = true;

            if (_state == State.Uninitialized)
            {
                continuation(null);
                return;
            }

            // Keeps the device context referenced until teardown completes; the matching release
            // is in the wrapped callback.
            _deviceContext.AddReference();
            _uninitializationCallbacks += exception =>
                                              {
                                                  _deviceContext.ReleaseReference();

                                                  continuation(exception);
                                              };

            if (_state == State.Ready)
            {
                Uninitialize();
            }
        }

        #endregion

        #region Initialize

        /// <summary>
        /// Removes every source one after another, and only then uninitializes the data item store.
        /// </summary>
        private void Uninitialize()
        {
            _state = State.Uninitializing;
            var queue = new Queue<ChartSourceViewModel>(_sources.Values);
            RemoveChartSources(queue, UninitializeDataItemStore);
        }

        private void UninitializeDataItemStore()
        {
            // The exception reported by the store is not passed on; registered callbacks receive
            // null.
            _dataItemStore.Uninitialize(exception =>
                                            {
                                                _state = State.Uninitialized;

                                                if (_uninitializationCallbacks != null)
                                                {
                                                    _uninitializationCallbacks(null);
                                                }
                                            }
                                          );
        }

        /// <summary>
        /// Central dispatcher for deferred work. It checks pending requests in priority order and
        /// starts at most one, since each started operation calls back here when done. If nothing
        /// is pending the chart simply stays Ready.
        /// </summary>
        private void EnterReadyState()
        {
            _state = State.Ready;

            if (_uninitializationRequested)
            {
                Uninitialize();
                return;
            }

            if (_zoomRequested)
            {
                PerformZoom();
                return;
            }

            if (_unprocessedlayoutUpdate != null)
            {
                UpdateLayout();
                return;
            }

            if (_refreshRequested)
            {
                RefreshSources();
            }
        }

        #endregion

        #region Update

        /// <summary>
        /// Layouts that arrive during or after teardown are dropped, as are objects that are not
        /// ChartT and charts of a different type; a type change is never applied to an existing
        /// instance.
        /// </summary>
        internal override sealed void Update(object updatedLayout)
        {
            if (_state == State.Uninitializing
                || _state == State.Uninitialized)
            {
                return;
            }

            base.Update(updatedLayout);

            var chart = updatedLayout as ChartT;
            if (chart == null)
            {
                return;
            }

            if (chart.Type != _chartType)
            {
                return;
            }

            _unprocessedlayoutUpdate = chart;

            // When busy, the layout stays pending and EnterReadyState processes it once the
            // current operation finishes.
            if (_state != State.Ready)
            {
                return;
            }

            UpdateLayout();
        }

        /// <summary>
        /// Clearing the pending field before starting lets a newer Update queue another layout
        /// while this one is being applied.
        /// </summary>
        private void UpdateLayout()
        {
            var layoutUpdateToProcess = _unprocessedlayoutUpdate;
            _unprocessedlayoutUpdate = null;

            _state = State.UpdatingLayout;

            // Unspecified sizes default to MEDIUM; visibility is true unless explicitly specified
            // as false.
            Width = layoutUpdateToProcess.WidthSpecified ? layoutUpdateToProcess.Width : SizeT.MEDIUM;
            Height = layoutUpdateToProcess.HeightSpecified ? layoutUpdateToProcess.Height : SizeT.MEDIUM;
            IsVisible = !layoutUpdateToProcess.VisibilitySpecified || layoutUpdateToProcess.Visibility;
            // The chart stays disabled until OnUpdateLayoutComplete re-enables it, so it cannot be
            // used mid-update.
            IsEnabled = false;
            UpdateAxisDictionary(layoutUpdateToProcess.AxisList);
            UpdateSources(layoutUpdateToProcess, () => OnUpdateLayoutComplete(layoutUpdateToProcess));
        }

        /// <summary>
        /// Initialized is false until the refresh timer exists, so the first branch only runs for
        /// the first completed layout.
        /// </summary>
        private void OnUpdateLayoutComplete(ChartT chart)
        {
            if (Initialized == false)
            {
                // When any source declares init actions, the parent is asked to force a layout
                // update once. The chart returns to Ready without starting the timer, so timer
                // start waits for the next completed layout update.
                if (!_forcedLayoutUpdateDuringInitialization && IsForceLayoutUpdateRequired(chart))
                {
                    _parentViewModel.ForceLayoutUpdate();
                    _forcedLayoutUpdateDuringInitialization = true;

                    EnterReadyState();
                    return;
                }

                // Recomputed from the processed layout, which may differ from the one seen in the
                // constructor.
                UpdateCycleTimeAndChartLength(chart);

                StartRefreshTimer();
                // Makes the EnterReadyState call below run the first refresh right away instead of
                // waiting one cycle.
                _refreshRequested = true;
            }

            if (ChartUpdated != null)
            {
                ChartUpdated(this, EventArgs.Empty);
            }

            IsEnabled = true;
            EnterReadyState();
        }

        /// <summary>
        /// True when at least one source has a non-empty init action list; null lists at any level
        /// count as no actions.
        /// </summary>
        private bool IsForceLayoutUpdateRequired(ChartT chart)
        {
            var sources = chart.SourceList == null ? null : chart.SourceList.Source;
            return sources != null &&
                    sources.Any(
                        source =>
                            source.InitActionList != null &&
                            source.InitActionList.Action != null &&
                            source.InitActionList.Action.Any());
        }

        /// <summary>
        /// Axes are reconciled synchronously by name. Removed axes are dropped from the dictionary,
        /// new names get new view models, and existing ones are updated in place.
        /// </summary>
        private void UpdateAxisDictionary(AxisListT axisList)
        {
            var axes = axisList == null ? null : axisList.Axis;

            Queue<AxisViewModel> axisIndicesToRemove;
            Queue<AxisT> axesToAdd;
            Queue<CustomTuple<AxisViewModel, AxisT>> axesToUpdate;

            _axisDictionary.CreateUpdatePlan(
                axes,
                axis => axis.Name,
                out axisIndicesToRemove,
                out axesToAdd,
                out axesToUpdate);

            foreach (var axisViewModel in axisIndicesToRemove)
            {
                _axisDictionary.Remove(axisViewModel.Name);
            }

            foreach (var axisToAdd in axesToAdd)
            {
                // CreateUpdatePlan can put the same name into the add queue twice when the layout
                // repeats an axis name; this skips the second one so Add does not throw.
                if (_axisDictionary.ContainsKey(axisToAdd.Name))
                {
                    continue;
                }

                _axisDictionary.Add(axisToAdd.Name, new AxisViewModel(_rendererState, _deviceContext, axisToAdd));
            }

            foreach (var axisToUpdate in axesToUpdate)
            {
                var axisViewModel = axisToUpdate.Item1;
                var axis = axisToUpdate.Item2;
                axisViewModel.Update(axis);
            }
        }

        /// <summary>
        /// Duplicate source names are collapsed to the first occurrence before planning, so the
        /// dictionary keyed by name never meets a duplicate add. The three phases run strictly in
        /// sequence: all removals, then all additions, then all updates.
        /// </summary>
        private void UpdateSources(ChartT layoutUpdateToProcess, Action continuation)
        {
            Queue<SourceT> chartSourcesToAdd;
            Queue<CustomTuple<ChartSourceViewModel, SourceT>> chartSourcesToUpdate;
            var sources =
                (layoutUpdateToProcess.SourceList == null || layoutUpdateToProcess.SourceList.Source == null)
                    ? null
                    : layoutUpdateToProcess.SourceList.Source.GroupBy(x => x.Name).Select(group => group.First()).ToArray();

            Queue<ChartSourceViewModel> chartSourcesToRemove;
            _sources.CreateUpdatePlan(
                sources,
                source => source.Name,
                out chartSourcesToRemove,
                out chartSourcesToAdd,
                out chartSourcesToUpdate);

            RemoveChartSources(chartSourcesToRemove, () => AddChartSources(chartSourcesToAdd, () => UpdateChartSources(chartSourcesToUpdate, continuation)));
        }

        /// <summary>
        /// Drains the queue recursively through callbacks. Each source is taken out of both the
        /// dictionary and the visible collection before its asynchronous uninitialization. An error
        /// is traced and the chain continues with the next source.
        /// </summary>
        private void RemoveChartSources(Queue<ChartSourceViewModel> chartSourcesToRemove, Action continuation)
        {
            if (chartSourcesToRemove == null || chartSourcesToRemove.Count == 0)
            {
                continuation();
                return;
            }

            var sourceToRemove = chartSourcesToRemove.Dequeue();
            _sources.Remove(sourceToRemove.Name);
            _sourcesCollection.Remove(sourceToRemove);
            AsyncUninitializeObject(sourceToRemove, exception =>
            {
                if (exception != null)
                {
                    Trace(TraceEventTypes.Error, "Error while uninitializing chart source {0}. Exception: {1}", sourceToRemove, exception);
                }

                RemoveChartSources(chartSourcesToRemove, continuation);
            });
        }

        /// <summary>
        /// Sources are initialized one at a time and registered in the callback; an initialization
        /// error is traced and the chain still continues with the next item.
        /// </summary>
        private void AddChartSources(Queue<SourceT> chartSourcesToAdd, Action continuation)
        {
            if (chartSourcesToAdd == null || chartSourcesToAdd.Count == 0)
            {
                continuation();
                return;
            }

            var sourceToAdd = chartSourcesToAdd.Dequeue();
            var newChartSource = new ChartSourceViewModel(_rendererState, this, sourceToAdd);
            AsyncInitializeObject(newChartSource, exception =>
                                                      {
                                                          if (exception != null)
                                                          {
                                                              Trace(TraceEventTypes.Error, "Error while initializing chart source {0}. Exception: {1}", newChartSource.Label, exception);
                                                          }

                                                          _sources.Add(newChartSource.Name, newChartSource);

                                                          _sourcesCollection.Add(newChartSource);
                                                          AddChartSources(chartSourcesToAdd, continuation);
                                                      }
                );
        }

        /// <summary>
        /// Updates run sequentially, with each source's UpdateSource completion driving the next
        /// dequeue.
        /// </summary>
        private void UpdateChartSources(Queue<CustomTuple<ChartSourceViewModel, SourceT>> chartSourcesToUpdate, Action continuation)
        {
            if (chartSourcesToUpdate == null || chartSourcesToUpdate.Count == 0)
            {
                continuation();
                return;
            }

            var item = chartSourcesToUpdate.Dequeue();
            var viewModel = item.Item1;
            var chartSource = item.Item2;
            viewModel.UpdateSource(chartSource, () => UpdateChartSources(chartSourcesToUpdate, continuation));
        }

        #endregion

        #region Refresh

        /// <summary>
        /// Only records the request when the chart is busy; the refresh then starts from
        /// EnterReadyState once the current operation ends.
        /// </summary>
        private void _disTimer_Tick(object sender, EventArgs e)
        {
            _refreshRequested = true;

            if (_state != State.Ready)
            {
                return;
            }

            RefreshSources();
        }

        /// <summary>
        /// The completion is posted through the dispatcher with BeginInvoke, so the ChartRefreshed
        /// event and the return to Ready run asynchronously on the dispatcher thread.
        /// </summary>
        private void RefreshSources()
        {
            _state = State.Refreshing;
            _refreshRequested = false;

            RefreshSource(0, false, () =>
            {
                _rendererState.Dispatcher.BeginInvoke(
                    new Action(
                        () =>
                        {
                            if (ChartRefreshed != null)
                            {
                                ChartRefreshed(this, EventArgs.Empty);
                            }
                            EnterReadyState();
                        }));
            });
        }

        /// <summary>
        /// Refreshes sources in collection order, starting at iSource. Each source's completion
        /// value is passed to the next one as isActionExecutionStarted. The return value is
        /// whatever the first source's Refresh returns, or null when there are no sources left.
        /// </summary>
        private ActionExecutionInfo RefreshSource(int iSource, bool isActionExecutionStarted, Action continuation)
        {
            if (_sources == null || iSource >= _sources.Count)
            {
                continuation();
                return null;
            }

            // The pre-increment means the callback continues with the next index: after the source
            // at 0 completes, index 1 is refreshed.
            return
                ((ChartSourceViewModel)_sourcesCollection[iSource]).Refresh(bRet => RefreshSource(++iSource, bRet, continuation), isActionExecutionStarted);
        }

        #endregion

        #region Member Variable Accessors

        internal DeviceContext DeviceContext
        {
            get { return _deviceContext; }
        }

        internal DataItemStore DataItemStore
        {
            get { return _dataItemStore; }
        }

        internal AxisViewModel FindAxisByName(string name)
        {
            // Returns null for an unknown name instead of throwing.
            return _axisDictionary.ContainsKey(name) ? _axisDictionary[name] : null;
        }

        public ILayoutViewModelBase ParentViewModel
        {
            get { return _parentViewModel; }
        }

        public ChartTypeT Type
        {
            get { return _chartType; }
        }

        #endregion

        #region Notifiable Properties
        private SizeT _width;
        private SizeT _height;
        private bool _isVisible;

        public SizeT Width
        {
            get { return _width; }
            set
            {
                if (_width != value)
                {
                    _width = value;
                    OnPropertyChanged("Width");
                }
            }
        }

        public SizeT Height
        {
            get { return _height; }
            set
            {
                if (_height != value)
                {
                    _height = value;
                    OnPropertyChanged("Height");
                }
            }
        }

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }

            // Setting this also signals Visibility, because that property is derived from it.
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    OnPropertyChanged("IsVisible");
                    OnPropertyChanged("Visibility");
                }
            }
        }

        public Visibility Visibility
        {
            // Hidden rather than Collapsed, so an invisible chart still takes up its layout space.
            get { return _isVisible ? Visibility.Visible : Visibility.Hidden; }
        }

        private bool _isEnabled;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            // Unlike the other setters, this raises the change notification even when the value is
            // unchanged.
            set { _isEnabled = value; OnPropertyChanged("IsEnabled"); }
        }

        private uint _cycleTime;

        public uint CycleTime
        {
            get { return _cycleTime; }
        }

        private ulong _chartLength;

        public ulong Length
        {
            get { return _chartLength; }
        }

        public ReadOnlyObservableCollection<IChartSourceViewModel> Sources
        {
            get { return _readOnlySourcesCollection; }
        }

        #endregion

        #region Notifiable Events
        public event EventHandler ChartUpdated;
        public event EventHandler ChartRefreshed;
        #endregion

        #region Zoom Handling
        private bool _zoomRequested;

        /// <summary>
        /// Only one zoom may be outstanding; a second request is rejected through its continuation
        /// rather than thrown. When the chart is busy the zoom waits for EnterReadyState, and it
        /// takes priority over pending layouts and refreshes.
        /// </summary>
        public void PerformZoom(Action<Exception> continuation)
        {
            if (_zoomRequested)
            {
                continuation(new InvalidOperationException("It is invalid to perform zoom, while another zoom request is in process."));
                return;
            }

            _zoomRequested = true;
            _performZoomPendingCallback = continuation;

            IsEnabled = false;

            if (_state != State.Ready)
            {
                return;
            }

            PerformZoom();
        }

        /// <summary>
        /// Writes the view range of each axis in turn, then refreshes every source, then reports
        /// completion. With no axes it completes at once without a refresh.
        /// </summary>
        private void PerformZoom()
        {
            _state = State.Zooming;

            if (_axisDictionary == null || _axisDictionary.Count <= 0)
            {
                // The flag and callback are cleared before EnterReadyState; otherwise that method
                // would see _zoomRequested still set and start the zoom again.
                Action<Exception> callback = _performZoomPendingCallback;
                _performZoomPendingCallback = null;
                _zoomRequested = false;

                IsEnabled = true;
                EnterReadyState();

                callback(null);
                return;
            }

            // The enumerator is advanced once here, so WriteViewMinViewMax always receives an
            // enumerator positioned on a valid item, or null when there are no items.
            IEnumerator<KeyValuePair<string, AxisViewModel>> axisEnumerator = _axisDictionary.GetEnumerator();
            WriteViewMinViewMax(axisEnumerator.MoveNext() ? axisEnumerator : null, () =>
                {
                    _state = State.Refreshing;
                    RefreshSource(0, false, () =>
                    {
                        Action<Exception> callback = _performZoomPendingCallback;
                        _performZoomPendingCallback = null;
                        _zoomRequested = false;

                        IsEnabled = true;
                        EnterReadyState();

                        callback(null);
                    });
                });
        }

        /// <summary>
        /// A null enumerator marks the end of the axes. Each axis's asynchronous write calls back
        /// to advance to the next axis.
        /// </summary>
        private void WriteViewMinViewMax(IEnumerator<KeyValuePair<string, AxisViewModel>> axisEnumerator, Action continuation)
        {
            if (axisEnumerator == null)
            {
                continuation();
                return;
            }

            var axisViewModel = axisEnumerator.Current.Value;
            axisViewModel.WriteViewMinViewMax(() => 
                WriteViewMinViewMax(axisEnumerator.MoveNext() ? axisEnumerator : null, continuation));
        }
        #endregion

        #region Hepler Methods

        /// <summary>
        /// Wraps the error code, and the inner exception when one is given, in a UiEngineException
        /// and raises it through the renderer state.
        /// </summary>
        protected void RaiseUnhandledException(UiEngineErrorCode errorCode, Exception ex, bool isTerminating)
        {
            if (ex != null)
            {
                var unhandledExceptionEventArgs = new UnhandledExceptionEventArgs(new UiEngineException(errorCode, ex), isTerminating);
                _rendererState.RaiseUnhandledExceptionEvent(_rendererState, unhandledExceptionEventArgs);

                return;
            }

            var exceptionEventArgs = new UnhandledExceptionEventArgs(new UiEngineException(errorCode), isTerminating);
            _rendererState.RaiseUnhandledExceptionEvent(_rendererState, exceptionEventArgs);
        }

        /// <summary>
        /// Parses with XmlConvert. Any parse failure is traced and turned into null, which callers
        /// treat as absent. The trace text mentions cycle time but is also used for the chart
        /// length.
        /// </summary>
        private uint? ExtractUIntValue(string s)
        {
            try
            {
                return XmlConvert.ToUInt32(s);
            }
            catch (Exception e)
            {
                Trace(TraceEventTypes.Error, "Invalid value for cycletime is received. Message: " + e.Message);
                return (uint?)null;
            }
        }

        #endregion
        
        #region Properties
        private bool Initialized
        {
            // True only between starting the refresh timer and uninitialization or disposal.
            get { return !_disposed && _refreshActionTimer != null; }
        }

        public DeviceInstanceUiManager DeviceUiInstanceManager
        {
            get
            {
                return _rendererState.DeviceInstanceUiManager;
            }
        }
        
        #endregion

    }

    internal static class DictionaryExtension
    {
        /// <summary>
        /// Compares existing view models with a new layout by name. Example: existing {A, B} and
        /// layout [B, C] give remove A, add C and update (B, layout B). A null or empty layout
        /// removes everything. With no existing view models, everything in the layout is added as
        /// is, duplicates included.
        /// </summary>
        internal static void CreateUpdatePlan<TViewModel, TDataModel>(this Dictionary<string, TViewModel> viewModels, TDataModel[] layoutUpdate, Func<TDataModel, string> extractName, out Queue<TViewModel> toRemove, out Queue<TDataModel> toAdd, out Queue<CustomTuple<TViewModel, TDataModel>> toUpdate)
            where TViewModel : class
            where TDataModel : class
        {
            toUpdate = new Queue<CustomTuple<TViewModel, TDataModel>>();
            if (layoutUpdate == null || layoutUpdate.Length == 0)
            {
                toRemove = new Queue<TViewModel>(viewModels.Values);
                toAdd = new Queue<TDataModel>();
                return;
            }

            if (viewModels == null || viewModels.Count == 0)
            {
                toRemove = new Queue<TViewModel>();
                toAdd = new Queue<TDataModel>(layoutUpdate);
                return;
            }

            toAdd = new Queue<TDataModel>();
            toRemove = new Queue<TViewModel>();

            foreach (var layout in layoutUpdate)
            {
                var name = extractName(layout);
                if (viewModels.ContainsKey(name))
                {
                    toUpdate.Enqueue(new CustomTuple<TViewModel, TDataModel>(viewModels[name], layout));
                }
                else
                {
                    toAdd.Enqueue(layout);
                }
            }

            foreach (var viewModel in viewModels)
            {
                var name = viewModel.Key;
                // A view model is removed only when no layout item has its name; this scans the
                // whole layout once per existing entry.
                if (layoutUpdate.FirstOrDefault(dataModel => name == extractName(dataModel)) == null)
                {
                    toRemove.Enqueue(viewModel.Value);
                }
            }
        }
    }
}
