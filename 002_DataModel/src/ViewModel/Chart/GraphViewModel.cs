/*
 * Keeps a chart graph's axes and waveforms in step with a graph layout description, and runs all
 * asynchronous work on the graph through a small state machine. Layout updates, timer refreshes,
 * zoom requests, data-update handling and uninitialization are recorded in flags or pending fields
 * whenever the graph is not Ready. EnterReadyState then starts them in a fixed priority order once
 * the running operation completes. Waveforms are removed, added, refreshed and updated one at a
 * time, each step starting from the previous step's callback. Initialization completes when the
 * DataItemStore reports creation. Uninitialization removes every waveform, then uninitializes the
 * store, then runs the collected callbacks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Xml;
using Fdi.Ui.Common;
using Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;
using Fdi.Ui.ViewModel.Layout;
using uFDI.Infrastructure.Dtm.Ui;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui.ViewModel.Chart
{
    /// <summary>
    /// Exposes waveforms and axes to the view as observable collections. It also exposes the device
    /// context, the data item store and axis lookup to the waveform and axis view models it
    /// creates.
    /// </summary>
    internal class GraphViewModel : ViewModelBase, IGraphViewModel, IAsyncUninitialization
    {
        #region Private Members
        private readonly LayoutViewModelBase _parentViewModel;
        private readonly IUidRendererState _rendererState;
        private readonly DeviceContext _deviceContext;
        private readonly DataItemStore _dataItemStore;
        /// <summary>
        /// Null when the graph has no cycle time or its cycle time is "0"; every use checks for
        /// null first.
        /// </summary>
        private readonly DispatcherTimer _refreshActionTimer;
        /// <summary>
        /// Resolved by name from _axisDictionary on each layout update; null when the layout names
        /// no horizontal axis or names an unknown one.
        /// </summary>
        private AxisViewModel _horizontalAxis;

        /// <summary>
        /// Keyed by axis name and kept in step with _axisCollection, which is the collection the
        /// view observes.
        /// </summary>
        private readonly Dictionary<string, AxisViewModel> _axisDictionary;
        /// <summary>
        /// Holds only waveforms whose asynchronous initialization succeeded; _waveformsCollection
        /// holds the same items in insertion order, and _visibleWaveformCollection holds the subset
        /// whose IsVisible is true.
        /// </summary>
        private readonly Dictionary<string, WaveformViewModel> _waveforms;
        private readonly ObservableCollection<IAxisViewModel> _axisCollection;
        private readonly ObservableCollection<IWaveformViewModel> _waveformsCollection;
        private readonly ReadOnlyObservableCollection<IWaveformViewModel> _readOnlyWaveformsCollection;
        private readonly ObservableCollection<IWaveformViewModel> _visibleWaveformCollection;
        private readonly ReadOnlyObservableCollection<IWaveformViewModel> _readOnlyVisibleWaveformCollection;

        /// <summary>
        /// State of Graph
        /// </summary>
        private State _state;

        /// <summary>
        /// Flag indicating uninitialization is requested. Uninitialization is executed if the Graph is
        /// already ready, if not uninitization is executed when the state changes to Ready. All pending actions
        /// prior to uninitialization gets executed first.
        /// </summary>
        private bool _uninitializationRequested;
        /// <summary>
        /// Multicast delegate: each external Uninitialize call appends one wrapper that releases
        /// the device context reference taken for that call. All wrappers run together, with a null
        /// exception, once the graph becomes Uninitialized.
        /// </summary>
        private Action<Exception> _uninitializationCallbacks;

        /// <summary>
        /// Flag indicating refresh request. Graph refresh is executed if the graph is already in ready
        /// state, if not the graph refresh is executed when the state changes to Ready.
        /// Refresh if requested while a refresh is in progress will result in another refresh request.
        /// </summary>
        private bool _refreshRequested;

        /// <summary>
        /// When Graph is updated while processing a pending action, the updated layout is stored in this
        /// variable. When ready state is reached and updated layout exists, the graph is updated immediately.
        /// </summary>
        private GraphT _unprocessedlayoutUpdate;

        /// <summary>
        /// Action representing continuation provided by the UI while requesting that PerformZoom is to be executed.
        /// This variable is not null only when a request for PerformZoom is received.
        /// If a request for PerformZoom is received while a pending transaction is in progress, PerformZoom is
        /// executed after the pending transaction is completed and the graph reaches ready state.
        /// </summary>
        private Action _performZoomPendingCallback;

        /// <summary>
        /// Layout information
        /// </summary>
        private SizeT _width;
        private SizeT _height;
        private bool _isVisible;
        /// <summary>
        /// Starts true, but the constructor sets it false; it stays false until the graph first
        /// reaches Ready.
        /// </summary>
        private bool _isEnabled = true;

        private bool _disposed;
        #endregion

        #region Construction/Initialization
        /// <summary>
        /// The initial graph is stored as an unprocessed layout update, so it is applied by the
        /// first EnterReadyState after the data item store has been created, not here.
        /// </summary>
        internal GraphViewModel(IUidRendererState rendererState, DeviceContext deviceContext, GraphT graph, LayoutViewModelBase parentViewModel)
            : base(rendererState)
        {
            _deviceContext = deviceContext;
            _rendererState = rendererState;
            _parentViewModel = parentViewModel;

            IsEnabled = false;
            _state = State.Initializing;
            _uninitializationRequested = false;
            _refreshRequested = false;

            _unprocessedlayoutUpdate = graph;

            Label = graph.Label;
            Help = graph.Help;

            _axisDictionary = new Dictionary<string, AxisViewModel>();
            _axisCollection = new ObservableCollection<IAxisViewModel>();

            _waveforms = new Dictionary<string, WaveformViewModel>();
            _waveformsCollection = new ObservableCollection<IWaveformViewModel>();
            _readOnlyWaveformsCollection = new ReadOnlyObservableCollection<IWaveformViewModel>(_waveformsCollection);

            _visibleWaveformCollection = new ObservableCollection<IWaveformViewModel>();
            _readOnlyVisibleWaveformCollection = new ReadOnlyObservableCollection<IWaveformViewModel>(_visibleWaveformCollection);

            // Example: CycleTime "500" gives a 500 ms timer. A value that XmlConvert rejects, such
            // as "abc", is parsed as 0 and falls back to 1000 ms. An empty value or "0" creates no
            // timer, so waveforms refresh only after zoom or layout changes.
            if (string.IsNullOrEmpty(graph.CycleTime) == false && graph.CycleTime != "0")
            {
                var interval = ExtractUIntValue(graph.CycleTime);
                interval = interval == 0 ? 1000 : interval;

                TimeSpan timeSpan2 = TimeSpan.FromMilliseconds(interval);

                _refreshActionTimer = new DispatcherTimer();
                _refreshActionTimer.Interval = timeSpan2;
                _refreshActionTimer.Tick += _disTimer_Tick;
            }

            // Construction of the graph finishes asynchronously: DataItemStoreCreated is the
            // callback that moves the graph out of Initializing.
            _dataItemStore = new DataItemStore(
                deviceContext.EditContext.DeviceModel,
                rendererState.Trace,
                rendererState.Dispatcher,
                rendererState.Context == Context.Maint,
                0,
                DataItemStoreCreated);
        }

        /// <summary>
        /// When store creation fails, the graph goes directly to Uninitialized and completes any
        /// uninitialization that was already requested. When it succeeds, the refresh timer starts
        /// and EnterReadyState applies the initial layout.
        /// </summary>
        private void DataItemStoreCreated(Exception exception)
        {
            if (exception != null)
            {
                _state = State.Uninitialized;
                if (_uninitializationCallbacks != null)
                {
                    _uninitializationCallbacks(null);
                }
                return;
            }
            if (_refreshActionTimer != null)
            {
                _refreshActionTimer.IsEnabled = true;
                _refreshActionTimer.Start();
            }
            EnterReadyState();
        }
        #endregion

        #region IDispose/IUninitialization

        /// <summary>
        /// Only managed disposal starts uninitialization, with a no-op continuation, and it does
        /// not wait for it to finish. The finally block marks the object disposed and calls the
        /// base class even if starting uninitialization throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            try
            {
                if (!disposing) return;
                ((IAsyncUninitialization)this).Uninitialize((exception) => { });
            }
            finally
            {
                _disposed = true;
                base.Dispose(disposing);   
            }
        }

        /// <summary>
        /// If the graph is busy, this only records the request; EnterReadyState or a failed
        /// DataItemStoreCreated carries it out later. The timer is stopped first so that no further
        /// refresh requests arrive.
        /// </summary>
        void IAsyncUninitialization.Uninitialize(Action<Exception> continuation)
        {
            if (_state == State.Uninitialized)
            {
                continuation(null);
                return;
            }

            if (_refreshActionTimer != null)
            {
                _refreshActionTimer.Stop();
            }

            _uninitializationRequested = true;
            // The device context reference taken here is released by the wrapper below, just
            // before the caller's continuation runs.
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

        /// <summary>
        /// Disables the graph and removes every waveform one after another; the data item store is
        /// uninitialized only after the last waveform has been removed.
        /// </summary>
        private void Uninitialize()
        {
            _state = State.Uninitializing;
            IsEnabled = false;

            var waveformsToRemove = new Queue<WaveformViewModel>(_waveforms.Values);
            RemoveWaveforms(waveformsToRemove, UninitializeDataItemStore);
        }

        /// <summary>
        /// Any exception reported by the store is not passed on; the collected callbacks always
        /// receive null.
        /// </summary>
        private void UninitializeDataItemStore()
        {
            _dataItemStore.Uninitialize(
                exception =>
                {
                    _state = State.Uninitialized;
                    if (_uninitializationCallbacks != null)
                    {
                        _uninitializationCallbacks(null);
                    }
                });
        }


        /// <summary>
        /// Pending data updates are handled synchronously first. After that, at most one of
        /// uninitialization, zoom, layout update or refresh is started, in that priority. Each of
        /// these ends by calling EnterReadyState again, so remaining requests are handled in later
        /// passes. Example: if a layout update and a refresh are both pending, the layout runs
        /// first, and its completion then starts the refresh.
        /// </summary>
        private void EnterReadyState()
        {
            IsEnabled = true;
            _state = State.Ready;

            if (_handleDataUpdateRequest)
            {
                HandleDataUpdate();
            }

            if (_uninitializationRequested)
            {
                Uninitialize();
            }
            else if (_performZoomPendingCallback != null)
            {
                PerformZoom();
            }
            else if (_unprocessedlayoutUpdate != null)
            {
                UpdateLayout();
            }
            else if (_refreshRequested)
            {
                RefreshWaveforms();
            }   
        }
        #endregion

        #region Layout Update
        /// <summary>
        /// Ignored once uninitialization has begun. A newer layout replaces any update that has not
        /// yet been processed, so only the latest layout received while the graph is busy gets
        /// applied.
        /// </summary>
        internal sealed override void Update(object updatedLayout)
        {
            if (_state == State.Uninitializing || _state == State.Uninitialized)
            {
                return;
            }

            base.Update(updatedLayout);

            var updatedGraph = updatedLayout as GraphT;
            if (updatedGraph == null)
            {
                return;
            }

            _unprocessedlayoutUpdate = updatedGraph;
            if (_state == State.Ready)
            {
                UpdateLayout();
            }
        }

        /// <summary>
        /// Takes and clears the pending layout before processing it, so an update that arrives
        /// during processing is queued again for the next Ready pass.
        /// </summary>
        private void UpdateLayout()
        {
            var layoutUpdateToProcess = _unprocessedlayoutUpdate;
            _unprocessedlayoutUpdate = null;

            _state = State.UpdatingLayout;
            IsEnabled = false;

            // Width and Height fall back to SizeT.Regular when not specified; visibility defaults
            // to visible when not specified.
            Width = layoutUpdateToProcess.WidthSpecified ? layoutUpdateToProcess.Width : SizeT.Regular;
            Height = layoutUpdateToProcess.HeightSpecified ? layoutUpdateToProcess.Height : SizeT.Regular;

            IsVisible = !layoutUpdateToProcess.VisibilitySpecified || layoutUpdateToProcess.Visibility;

            // Axes are updated before the horizontal axis is resolved, because that lookup
            // searches the updated _axisDictionary by name.
            UpdateAxisDictionary(layoutUpdateToProcess.AxisList);

            var axis = layoutUpdateToProcess.HorizontalAxis == null
                           ? null
                           : string.IsNullOrEmpty(layoutUpdateToProcess.HorizontalAxis.AxisRef)
                                 ? null
                                 : FindAxisByName(layoutUpdateToProcess.HorizontalAxis.AxisRef);

            // PropertyChanged for HorizontalAxis is raised only when the resolved instance
            // actually changes.
            if (!ReferenceEquals(axis, _horizontalAxis))
            {
                _horizontalAxis = axis;
                OnPropertyChanged("HorizontalAxis");
            }

            UpdateWaveforms(layoutUpdateToProcess,
            () =>
            {
                RaiseGraphUpdated();
                EnterReadyState();
            });
        }

        /// <summary>
        /// CreateUpdatePlan sorts the axes by name into removals, additions and in-place updates. A
        /// null axis list is passed through as null.
        /// </summary>
        private void UpdateAxisDictionary(AxisListT axisList)
        {
            var updatedAxisList = axisList == null ? null : axisList.Axis;

            Queue<AxisViewModel> axesToRemove;
            Queue<AxisT> axesToAdd;
            Queue<CustomTuple<AxisViewModel, AxisT>> axesToUpdate;
            _axisDictionary.CreateUpdatePlan(updatedAxisList, axis => axis.Name, out axesToRemove,
                out axesToAdd, out axesToUpdate);

            foreach (AxisViewModel axisToRemove in axesToRemove)
            {
                _axisDictionary.Remove(axisToRemove.Name);
                _axisCollection.Remove(axisToRemove);
            }

            foreach (AxisT axisToAdd in axesToAdd)
            {
                // An addition whose name is already in the dictionary is skipped, so the first
                // axis registered under a name is kept.
                if (!_axisDictionary.ContainsKey(axisToAdd.Name))
                {
                    var newAxis = new AxisViewModel(_rendererState, _deviceContext, axisToAdd);
                    _axisDictionary.Add(axisToAdd.Name, newAxis);
                    _axisCollection.Add(newAxis);
                }
            }

            foreach (CustomTuple<AxisViewModel, AxisT> itemToUpdate in axesToUpdate)
            {
                var axis = itemToUpdate.Item1;
                var updatedAxis = itemToUpdate.Item2;

                axis.Update(updatedAxis);
            }
        }

        /// <summary>
        /// Duplicate waveform names are reduced to the first occurrence; for example, a list [A, B,
        /// A'] becomes [A, B]. The steps then chain in order: remove, add, refresh the newly added
        /// waveforms, update the existing ones, and finally call the continuation.
        /// </summary>
        private void UpdateWaveforms(GraphT layoutUpdateToProcess, Action continuation)
        {
            var waveformList = layoutUpdateToProcess.WaveformList;
            var updatedWaveformList = waveformList == null || waveformList.Waveform == null
                                          ? null
                                          : waveformList.Waveform.GroupBy(x => x.Name).Select(
                                              group => group.First()).ToArray();

            Queue<WaveformT> waveformsToAdd;
            Queue<CustomTuple<WaveformViewModel, WaveformT>> waveformsToUpdate;
            Queue<WaveformViewModel> waveformsToRemove;
            _waveforms.CreateUpdatePlan(updatedWaveformList, waveform => waveform.Name, out waveformsToRemove,
                out waveformsToAdd, out waveformsToUpdate);

            var waveformsAdded = new Queue<WaveformViewModel>();
            RemoveWaveforms(waveformsToRemove,
                            () =>
                            AddWaveforms(waveformsToAdd, waveformsAdded,
                                         () =>
                                         RefreshAddedWaveforms(waveformsAdded, false,
                                                               () => UpdateWaveforms(waveformsToUpdate, continuation))
                                )
                );
        }

        /// <summary>
        /// Removes one waveform per call and recurses from the uninitialization callback. The
        /// waveform is taken out of the dictionary and collections before its asynchronous
        /// uninitialization starts, and a failure is only traced before the chain continues.
        /// </summary>
        private void RemoveWaveforms(Queue<WaveformViewModel> waveformsToRemove, Action continuation)
        {
            if (waveformsToRemove == null || waveformsToRemove.Count == 0)
            {
                continuation();
                return;
            }

            var waveformToRemove = waveformsToRemove.Dequeue();

            _waveforms.Remove(waveformToRemove.Name);
            _waveformsCollection.Remove(waveformToRemove);
            if (_visibleWaveformCollection.Contains(waveformToRemove))
            {
                _visibleWaveformCollection.Remove(waveformToRemove);
            }

            AsyncUninitializeObject(waveformToRemove, exception =>
            {
                if (exception != null)
                {
                    Trace(TraceEventTypes.Warning, "Error while uninitializing graph waveform {0}. Exception: {1}", waveformToRemove, exception);
                }
                RemoveWaveforms(waveformsToRemove, continuation);
            });
        }

        /// <summary>
        /// A waveform whose initialization fails is traced and discarded. Only successful waveforms
        /// are registered and queued in waveformsAdded for the refresh step.
        /// </summary>
        private void AddWaveforms(Queue<WaveformT> waveformsToAdd, Queue<WaveformViewModel> waveformsAdded, Action continuation)
        {
            if (waveformsToAdd == null || waveformsToAdd.Count == 0)
            {
                continuation();
                return;
            }

            WaveformT newWaveformData = waveformsToAdd.Dequeue();

            var newWaveform = new WaveformViewModel(_rendererState, this, newWaveformData);

            AsyncInitializeObject(newWaveform, exception =>
            {
                if (exception != null)
                {
                    Trace(TraceEventTypes.Warning, "Error while initializing graph waveform {0}. Exception: {1}", newWaveform.Label, exception);
                }
                else
                {
                    waveformsAdded.Enqueue(newWaveform);
                    _waveforms.Add(newWaveform.Name, newWaveform);
                    _waveformsCollection.Add(newWaveform);
                    if (newWaveform.IsVisible)
                    {
                        _visibleWaveformCollection.Add(newWaveform);
                    }
                }

                AddWaveforms(waveformsToAdd, waveformsAdded, continuation);
            });
        }

        /// <summary>
        /// Updates existing waveforms one by one. After each update, the waveform's membership in
        /// the visible collection is re-evaluated, since its visibility may have changed.
        /// </summary>
        private void UpdateWaveforms(Queue<CustomTuple<WaveformViewModel, WaveformT>> waveformsToUpdate, Action continuation)
        {
            if (waveformsToUpdate == null || waveformsToUpdate.Count == 0)
            {
                continuation();
                return;
            }

            var itemToUpdate = waveformsToUpdate.Dequeue();
            var waveform = itemToUpdate.Item1;
            var updatedWaveformData = itemToUpdate.Item2;

            waveform.UpdateWaveform(updatedWaveformData,
                                    () =>
                                    {
                                        UpdateVisibleWaveformCollection(waveform);
                                        UpdateWaveforms(waveformsToUpdate, continuation);
                                    });
        }

        /// <summary>
        /// Refreshes each newly added waveform in turn. The flag returned through each Refresh
        /// callback is passed into the next Refresh as isActionExecutionStarted. The method returns
        /// the ActionExecutionInfo from the first Refresh call, or null when there is nothing to
        /// refresh.
        /// </summary>
        private ActionExecutionInfo RefreshAddedWaveforms(Queue<WaveformViewModel> waveformsAdded, bool isActionExecutionStarted, Action continuation)
        {
            if (waveformsAdded == null || waveformsAdded.Count == 0)
            {
                continuation();
                return null;
            }

            var waveformToRefresh = waveformsAdded.Dequeue();

            return waveformToRefresh.Refresh(bRet => RefreshAddedWaveforms(waveformsAdded, bRet, continuation), isActionExecutionStarted);
        }

        /// <summary>
        /// Position comes from the full collection. Example: full [A, B, C], visible [A]; C turning
        /// visible has index 2, which is not below count 1, so it is appended, giving [A, C]. B
        /// then has index 1, which is below count 2, so it is inserted at 1, giving [A, B, C].
        /// </summary>
        private void UpdateVisibleWaveformCollection(WaveformViewModel waveform)
        {
            if (waveform.IsVisible)
            {
                if (!_visibleWaveformCollection.Contains(waveform))
                {
                    int index = _waveformsCollection.IndexOf(waveform);
                    if (index < _visibleWaveformCollection.Count)
                    {
                        _visibleWaveformCollection.Insert(index, waveform);
                    }
                    else
                    {
                        _visibleWaveformCollection.Add(waveform);
                    }
                }
            }
            else
            {
                if (_visibleWaveformCollection.Contains(waveform))
                {
                    _visibleWaveformCollection.Remove(waveform);
                }
            }
        }
        #endregion

        #region Graph Refresh
        /// <summary>
        /// Ticks that arrive while the graph is busy only set the flag, so several ticks during one
        /// operation result in a single later refresh.
        /// </summary>
        private void _disTimer_Tick(object sender, EventArgs e)
        {
            _refreshRequested = true;
            if (_state == State.Ready)
            {
                RefreshWaveforms();
            }
        }

        /// <summary>
        /// The flag is cleared before the refresh starts, so a tick during the refresh schedules
        /// one more refresh. GraphRefreshed is queued through BeginInvoke, so EnterReadyState runs
        /// before the handlers do.
        /// </summary>
        private void RefreshWaveforms()
        {
            _state = State.Refreshing;
            _refreshRequested = false;
            RefreshWaveform(0, false,
                            () =>
                            {
                                _rendererState.Dispatcher.BeginInvoke((Action)(() =>
                                {
                                    if (GraphRefreshed != null)
                                    {
                                        GraphRefreshed(this, EventArgs.Empty);
                                    }
                                }));
                                EnterReadyState();
                            });
        }
        #endregion

        #region Graph Read

        /// <summary>
        /// Walks _waveformsCollection by index, recursing with iSource + 1 from each Refresh
        /// callback. The bound is taken from _waveforms.Count, since both containers hold the same
        /// waveforms.
        /// </summary>
        private ActionExecutionInfo RefreshWaveform(int iSource, bool isActionExecutionStarted, Action continuation)
        {
            if (_waveforms == null || _waveforms.Count <= iSource)
            {
                continuation();
                return null;
            }

            return ((WaveformViewModel)_waveformsCollection[iSource]).Refresh(bRet => RefreshWaveform(iSource + 1, bRet, continuation),
                                                         isActionExecutionStarted);
        }
        #endregion

        #region Internal Members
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
            AxisViewModel axis;
            if (_axisDictionary.TryGetValue(name, out axis))
            {
                return axis;
            }
            return null;
        }

        /// <summary>
        /// Lets a waveform claim the graph for a data modification. It fails with
        /// InvalidOperationException unless the graph is Ready; on success, the caller must later
        /// call ExitModificationPendingState to release the graph.
        /// </summary>
        internal void EnterModificationPendingState(Action<Exception> continuation)
        {
            if (_state != State.Ready)
            {
                var errorMessage = "Waveform data modification is not allowed in the current state('" + _state +
                                   "') of Graph. ";
                Trace(TraceEventTypes.Warning, errorMessage);
                continuation(new InvalidOperationException(errorMessage));
                return;
            }
            _state = State.ModificationPending;
            continuation(null);
        }

        /// <summary>
        /// Returning to Ready also starts any requests that queued up during the modification.
        /// </summary>
        internal void ExitModificationPendingState()
        {
            EnterReadyState();
        }

        /// <summary>
        /// Set by each request and cleared only after HandleDataUpdate has run, so a request made
        /// while the graph is busy runs at the next EnterReadyState.
        /// </summary>
        private bool _handleDataUpdateRequest = false;
        internal void HandleDataUpdateRequest()
        {
            _handleDataUpdateRequest = true;
            if (_state != State.Ready)
            {
                return;
            }

            HandleDataUpdate();
        }

        /// <summary>
        /// Runs synchronously on every registered waveform, without changing the graph state.
        /// </summary>
        private void HandleDataUpdate()
        {
            foreach (var waveform in _waveforms.Values)
            {
                waveform.ProcessDataUpdate();
            }
            _handleDataUpdateRequest = false;
        }
        #endregion

        #region IGraphViewModel Members
        public ILayoutViewModelBase ParentViewModel
        {
            get { return _parentViewModel; }
        }

        /// <summary>
        /// PropertyChanged is raised only when the value actually changes; Height works the same
        /// way.
        /// </summary>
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
            get { return _isVisible; }
            set
            {
                if (_isVisible != value)
                {
                    // Visibility is derived from _isVisible, so a change raises notifications for
                    // both properties.
                    _isVisible = value;
                    OnPropertyChanged("IsVisible");
                    OnPropertyChanged("Visibility");
                }
            }
        }

        public Visibility Visibility
        {
            get
            {
                // Hidden rather than Collapsed, so in WPF an invisible graph still keeps its
                // layout space.
                return _isVisible ? Visibility.Visible: Visibility.Hidden;
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            // Unlike the other setters, this one raises PropertyChanged even when the value is
            // unchanged.
            internal set
            {
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        public ReadOnlyObservableCollection<IWaveformViewModel> Waveforms
        {
            get { return _readOnlyWaveformsCollection; }
        }

        public ReadOnlyObservableCollection<IWaveformViewModel> VisibleWaveforms
        {
            get { return _readOnlyVisibleWaveformCollection; }
        }

        public IAxisViewModel HorizontalAxis
        {
            get { return _horizontalAxis; }
        }

        /// <summary>
        /// Request that graph view min view max are to be written before refresh
        /// </summary>
        public void PerformZoom(Action continuation)
        {
            // Only one continuation is stored; a second request made before the zoom starts
            // replaces the stored continuation.
            IsEnabled = false;
            _performZoomPendingCallback = continuation;

            if (_state != State.Ready)
            {
                return;
            }

            PerformZoom();
        }

        /// <summary>
        /// Raised after the graph is updated.
        /// </summary>
        public event EventHandler GraphUpdated;

        /// <summary>
        /// Raised after the graph is refreshed.
        /// </summary>
        public event EventHandler GraphRefreshed;
        #endregion

        #region Private Methods
        /// <summary>
        /// With no axes, the method skips straight to the refresh that completes the zoom.
        /// Otherwise each axis writes its view min/max in turn, in dictionary enumeration order,
        /// before that refresh runs.
        /// </summary>
        private void PerformZoom()
        {
            if (_axisDictionary == null || _axisDictionary.Count <= 0)
            {
                OnAxesViewMinViewMaxWriteCompletion();
                return;
            }

            _state = State.Zooming;

            IEnumerator<KeyValuePair<string, AxisViewModel>> axisEnumerator = _axisDictionary.GetEnumerator();
            WriteViewMinViewMax(axisEnumerator.MoveNext() ? axisEnumerator : null, OnAxesViewMinViewMaxWriteCompletion);
        }

        /// <summary>
        /// A null enumerator marks the end of the axes; the enumerator is advanced inside each
        /// axis's completion callback.
        /// </summary>
        private void WriteViewMinViewMax(IEnumerator<KeyValuePair<string,AxisViewModel>> axisEnumerator, Action continuation)
        {
            if (axisEnumerator == null)
            {
                continuation();
                return;
            }

            axisEnumerator.Current.Value.WriteViewMinViewMax(() => WriteViewMinViewMax(axisEnumerator.MoveNext()? axisEnumerator : null, continuation));
        }

        private void OnAxesViewMinViewMaxWriteCompletion()
        {
            // All waveforms are refreshed from index 0 so they reflect the newly written axis
            // limits.
            _state = State.Refreshing;
            RefreshWaveform(0, false, () =>
                {
                    //Exit pending state before calling the continuation
                    var continuation = _performZoomPendingCallback;
                    _performZoomPendingCallback = null;

                    EnterReadyState();

                    //Execute after entering ready state so that if new requests are generated they are appended
                    continuation();
                });
        }

        /// <summary>
        /// Wraps the optional inner exception in a UiEngineException carrying the error code, and
        /// raises it through the renderer state.
        /// </summary>
        protected void RaiseUnhandledException(UiEngineErrorCode errorCode, Exception ex, bool isTerminating)
        {
            if (ex != null)
            {
                var eventArgs = new UnhandledExceptionEventArgs(new UiEngineException(errorCode, ex), isTerminating);
                _rendererState.RaiseUnhandledExceptionEvent(_rendererState, eventArgs);
            }
            else
            {
                var eventArgs = new UnhandledExceptionEventArgs(new UiEngineException(errorCode), isTerminating);
                _rendererState.RaiseUnhandledExceptionEvent(_rendererState, eventArgs);
            }
        }

        private void RaiseGraphUpdated()
        {
            if (GraphUpdated != null)
            {
                GraphUpdated(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Uses XmlConvert's unsignedInt parsing: for example, "-5" or "4294967296" is rejected,
        /// traced as a warning, and returns 0. The constructor turns that 0 into a 1000 ms
        /// interval.
        /// </summary>
        internal uint ExtractUIntValue(string s)
        {
            try
            {
                return XmlConvert.ToUInt32(s);
            }
            catch (Exception exception)
            {
                Trace(TraceEventTypes.Warning, "Invalid value for cycletime is received. Message: " + exception.Message);
                return 0;
            }
        }
        #endregion

        public DeviceInstanceUiManager DeviceUiInstanceManager { get { return _rendererState.DeviceInstanceUiManager; } }

        /// <summary>
        /// Ready is the only state in which pending requests start; every other state makes new
        /// requests wait, or in the case of modification requests, be rejected.
        /// </summary>
        private enum State
        {
            Initializing,
            Ready,

            //No other user initiated action allowed in the following states
            ModificationPending,
            Zooming,
            Refreshing,
            UpdatingLayout,

            Uninitializing,
            Uninitialized
        }

    }
}
