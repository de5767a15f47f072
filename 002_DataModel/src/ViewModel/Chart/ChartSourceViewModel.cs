/*
 * Keeps one chart data source in step with its SourceT description and runs its device actions.
 * Initialize runs the source's init action list on the chart's device context and, on success,
 * calls UpdateSource, which copies display properties and reconciles the child parameter view
 * models. Parameters are held twice: in a dictionary keyed by NodePath and in an observable
 * collection exposed read-only. Every asynchronous step hands control on through continuation
 * callbacks, so the stages run in a fixed order: remove, then add, then update. Uninitialize runs
 * the exit action list only after a successful init, then removes every parameter. Refresh either
 * describes the refresh actions for the caller to run or runs them itself.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using Fdi.Ui.Common;
using Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui.ViewModel.Chart
{
    /// <summary>
    /// View model for a single chart source; its properties stay at their defaults until
    /// initialization succeeds.
    /// </summary>
    internal class ChartSourceViewModel : ViewModelBase, IChartSourceViewModel, IAsyncInitialization, IAsyncUninitialization
    {
        #region Fields

        private readonly IUidRendererState _rendererState;
        private readonly ChartViewModel _chart;
        private readonly string _name;
        /// <summary>
        /// Keyed by NodePath and kept in step with _parameterCollection: each add or remove below
        /// touches both.
        /// </summary>
        private readonly Dictionary<string, ChartParameterViewModel> _parameters;
        private readonly ObservableCollection<IChartParameterViewModel> _parameterCollection;
        /// <summary>
        /// Wraps _parameterCollection so consumers can observe changes through Parameters but
        /// cannot modify the list.
        /// </summary>
        private readonly ReadOnlyObservableCollection<IChartParameterViewModel> _readOnlyParameterCollection;

        private bool _initializationRequested;
        /// <summary>
        /// Gates UpdateSource, the exit actions and Refresh; it is set only after the init action
        /// list reports success.
        /// </summary>
        private bool _initializationSucceeded;
        private bool _uninitializationRequested;

        /// <summary>
        /// Replaced with the newer description on each UpdateSource call made after a successful
        /// init.
        /// </summary>
        private SourceT _source;
        private bool _isVisible;
        private bool _emphasis;
        private string _lineColorName;
        private Color? _lineColor;
        private LineTypeT? _lineType;
        private AxisViewModel _verticalAxis;

        #endregion

        #region Constructor 

        /// <summary>
        /// The name is copied once here, so it stays the same even if later updates pass a source
        /// with a different Name.
        /// </summary>
        internal ChartSourceViewModel(IUidRendererState rendererState, ChartViewModel chart, SourceT source) : base(rendererState)
        {
            _rendererState = rendererState;
            _chart = chart;

            _parameters = new Dictionary<string, ChartParameterViewModel>();
            _parameterCollection = new ObservableCollection<IChartParameterViewModel>();
            _readOnlyParameterCollection = new ReadOnlyObservableCollection<IChartParameterViewModel>(_parameterCollection);
            _source = source;
            _name = source.Name;

            _initializationRequested = false;
            _initializationSucceeded = false;
            _uninitializationRequested = false;
        }

        #endregion

        #region Initialization

        /// <summary>
        /// The callback passed to ExecuteActionList must return a value, and null is returned after
        /// handing the result on.
        /// </summary>
        void IAsyncInitialization.Initialize(Action<Exception> continuation)
        {
            _initializationRequested = true;
            _chart.DeviceContext.ExecuteActionList(_source.InitActionList, (suceeded) =>
                {
                    InitActionCompleted(suceeded, continuation);
                    return null;
                });
        }

        /// <summary>
        /// On failure the continuation receives an exception and no properties or parameters are
        /// built. The flag is set before UpdateSource because UpdateSource returns at once while it
        /// is false.
        /// </summary>
        private void InitActionCompleted(bool succeeded, Action<Exception> continuation)
        {
            if (!succeeded)
            {
                continuation(new Exception("Failed to initialize chart source"));
                return;
            }

            _initializationSucceeded = true;
            UpdateSource(_source, () => continuation(null));
        }

        #endregion

        #region Uninitialization

        /// <summary>
        /// If init never succeeded, the exit action list is skipped and the removal runs as if it
        /// had succeeded, so the continuation gets no exception.
        /// </summary>
        void IAsyncUninitialization.Uninitialize(Action<Exception> continuation)
        {
            _uninitializationRequested = true;
            if (!_initializationSucceeded)
            {
                ExitActionCompleted(true, continuation);
                return;
            }

            _chart.DeviceContext.ExecuteActionList(_source.ExitActionList, (suceeded) =>
                {
                    ExitActionCompleted(suceeded, continuation);
                    return null;
                });
        }

        private void ExitActionCompleted(bool succeeded, Action<Exception> continuation)
        {
            // The exit failure is reported only after all parameters are removed. Errors from
            // uninitializing individual parameters are only traced and never reach the
            // continuation.
            Exception exception = succeeded ? null : new Exception(string.Format("Exit Action for chart source '{0}' failed.", _name));

            // The collection is copied into a queue first because RemoveSourceParameters removes
            // items from _parameterCollection while it works through the queue.
            var parametersToConsider = new Queue<ChartParameterViewModel>(_parameterCollection.Cast<ChartParameterViewModel>());
            RemoveSourceParameters(parametersToConsider, () => continuation(exception));
        }

        #endregion

        #region IChartSourceViewModel

        public string Name
        {
            get { return _name; }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            private set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    OnPropertyChanged("IsVisible");
                }
            }
        }

        public bool Emphasis
        {
            get { return _emphasis; }
            private set
            {
                if (_emphasis != value)
                {
                    _emphasis = value;
                    OnPropertyChanged("Emphasis");
                }
            }
        }

        public string LineColorName
        {
            get { return _lineColorName; }
            private set
            {
                if (_lineColorName != value)
                {
                    _lineColorName = value;
                    OnPropertyChanged("LineColorName");
                }
            }
        }

        public Color? LineColor
        {
            get { return _lineColor; }
            set
            {
                if (_lineColor != value)
                {
                    _lineColor = value;
                    OnPropertyChanged("LineColor");
                }
            }
        }

        public LineTypeT? LineType
        {
            get { return _lineType; }
            private set
            {
                if (_lineType != value)
                {
                    _lineType = value;
                    OnPropertyChanged("LineType");
                }
            }
        }

        public IAxisViewModel VerticalAxis
        {
            get { return _verticalAxis; }
        }

        public ReadOnlyObservableCollection<IChartParameterViewModel> Parameters
        {
            get { return _readOnlyParameterCollection; }
        }

        #endregion

        #region Update

        /// <summary>
        /// Before a successful init this only calls the continuation and changes nothing.
        /// </summary>
        internal void UpdateSource(SourceT source, Action continuation)
        {
            if (!_initializationSucceeded)
            {
                continuation();
                return;
            }

            // Update properties
            _source = source;
            Label = _source.Label;
            Help = _source.Help;
            // Visibility counts only when it is specified: if VisibilitySpecified is false the
            // source is visible, and if it is true with Visibility false the source is hidden.
            IsVisible = !source.VisibilitySpecified || source.Visibility;
            Emphasis = source.Emphasis;
            LineColorName = source.LineColor;
            // LineColorName keeps the raw string while LineColor holds the parsed value, which is
            // null for an empty or unparsable string.
            LineColor = GetLineColor(source.LineColor);
            LineType = _source.LineTypeSpecified ? (LineTypeT?)_source.LineType : null;
            // The axis is looked up by AxisRef on the chart. A missing VerticalAxis gives null,
            // and the change notice is raised only when the axis reference actually differs.
            AxisViewModel newVerticalAxis = source.VerticalAxis == null ? null : _chart.FindAxisByName(source.VerticalAxis.AxisRef);
            if (_verticalAxis != newVerticalAxis)
            {
                _verticalAxis = newVerticalAxis;
                OnPropertyChanged("VerticalAxis");
            }

            // Update parameters
            UpdateSourceParameters(continuation);
        }

        /// <summary>
        /// Empty or null input returns null without parsing. WPF's ColorConverter accepts forms
        /// such as "Red" or "#FF0000"; any exception it throws is traced and turned into null.
        /// </summary>
        private Color? GetLineColor(string lineColor)
        {
            try
            {
                return string.IsNullOrEmpty(lineColor) ? null : ColorConverter.ConvertFromString(lineColor) as Color?;
            }
            catch (Exception)
            {
                Trace(TraceEventTypes.Error, "Chart with invalid line color received:" + lineColor);
                return null;
            }
        }

        private void UpdateSourceParameters(Action continuation)
        {
            // Gather all parameters to be processed for this source, and combine duplicated parameters
            ParameterT[] parametersToConsider =
                _source.ParameterList == null || _source.ParameterList.Parameter == null
                    ? null
                    : _source.ParameterList.Parameter.GroupBy(x => x.NodePath).Select(group => group.First()).ToArray();

            // Create a plan to update existing parameters
            Queue<ChartParameterViewModel> parametersToRemove;
            // The grouping above keeps only the first entry for each NodePath, so [A, B, A']
            // becomes [A, B]. This matters because _parameters.Add throws on a key it already
            // holds.
            Queue<ParameterT> chartParametersToAdd;
            Queue<CustomTuple<ChartParameterViewModel, ParameterT>> chartSourcesToUpdate;
            _parameters.CreateUpdatePlan(parametersToConsider, par => par.NodePath, out parametersToRemove, out chartParametersToAdd, out chartSourcesToUpdate);

            // Each stage calls the next one only once its own queue is used up, so removals finish
            // before additions start and updates run last.
            RemoveSourceParameters(parametersToRemove,
                () => AddSourceParameters(chartParametersToAdd,
                    () => UpdateSourceParameters(chartSourcesToUpdate, continuation)));
        }

        /// <summary>
        /// Handles one parameter per call and recurses from the uninitialize callback. The
        /// parameter leaves both the dictionary and the collection before its async teardown, and a
        /// failure is traced without stopping the loop.
        /// </summary>
        private void RemoveSourceParameters(Queue<ChartParameterViewModel> parametersToRemove, Action continuation)
        {
            if (parametersToRemove == null || parametersToRemove.Count == 0)
            {
                continuation();
                return;
            }

            var parameterToRemove = parametersToRemove.Dequeue();
            _parameters.Remove(parameterToRemove.NodePath);
            _parameterCollection.Remove(parameterToRemove);

            AsyncUninitializeObject(parameterToRemove, exception =>
                {
                    if (exception != null)
                        Trace(TraceEventTypes.Error, "Error while uninitializing chart source {0}. Exception: {1}", _source.Label, exception);

                    RemoveSourceParameters(parametersToRemove, continuation);
                }
            );
        }

        /// <summary>
        /// Initializes new parameters one at a time; a parameter whose init failed is still added,
        /// after tracing the error.
        /// </summary>
        private void AddSourceParameters(Queue<ParameterT> chartSourcesToAdd, Action continuation)
        {
            if (chartSourcesToAdd == null || chartSourcesToAdd.Count == 0)
            {
                // Nothing to do, move the the next step
                continuation();
                return;
            }

            // Process one element
            var parameterToAdd = chartSourcesToAdd.Dequeue();
            var newChartParameter = new ChartParameterViewModel(_rendererState, _chart, parameterToAdd);
            // The parameter is stored only inside the callback, so the collection order follows
            // the order in which initialization finishes.
            AsyncInitializeObject(newChartParameter, exception =>
                {
                    // store in order of initialization
                    if (exception != null)
                        Trace(TraceEventTypes.Error, "Error while initializing chart source {0}. Exception: {1}", _source.Label, exception);

                    // Update the list of parameters (unordered)
                    _parameters.Add(newChartParameter.NodePath, newChartParameter);
                    _parameterCollection.Add(newChartParameter);
                    AddSourceParameters(chartSourcesToAdd, continuation);
                });
        }

        /// <summary>
        /// Runs synchronously: it applies each new ParameterT to its existing view model by
        /// enumerating the queue without dequeuing, then calls the continuation once.
        /// </summary>
        private void UpdateSourceParameters(Queue<CustomTuple<ChartParameterViewModel, ParameterT>> chartParametersToUpdate, Action continuation)
        {
            // Done, exit
            if (chartParametersToUpdate == null || chartParametersToUpdate.Count == 0)
            {
                continuation();
                return;
            }

            // Update each existing chart parameter
            foreach (var updateInformation in chartParametersToUpdate)
            {
                var chartParameter = updateInformation.Item1;
                var parameter = updateInformation.Item2;
                chartParameter.UpdateParameter(parameter);
            }

            // Done
            continuation();
        }

        #endregion

        /// <summary>
        /// When there is nothing to run, or init has not succeeded, this returns whatever the
        /// continuation returns. In both other paths the continuation always receives true, and a
        /// failed action is only traced.
        /// </summary>
        public ActionExecutionInfo Refresh(Func<bool, ActionExecutionInfo> continuation, bool isActionExecutionStarted)
        {
            // Skip if no action
            if (!_initializationSucceeded || _source.RefreshActionList == null || _source.RefreshActionList.Action == null || _source.RefreshActionList.Action.Length == 0)
                return continuation(isActionExecutionStarted);

            // When an action execution is already under way, the actions are not run here. They
            // are returned as an implicit action for the caller to run, labelled with the first
            // action's Label and Help.
            if (isActionExecutionStarted)
            {
                var actionList = _source.RefreshActionList.Action;

                return new ActionExecutionInfo(actionList[0].Label, actionList[0].Help, actionList, ActionType.ImplicitAction, (succeeded) =>
                    {
                        if (!succeeded)
                            Trace(TraceEventTypes.Error, "Failed to execute refresh action for chartsource {0}.", _name);

                        return continuation(true);
                    }
                );
            }
            // Otherwise the refresh list runs directly on the device context, and the result
            // arrives later through the continuation.
            _chart.DeviceContext.ExecuteActionList(_source.RefreshActionList, isSuccessfull =>
                {
                    if (!isSuccessfull)
                        Trace(TraceEventTypes.Error, "Failed to execute refresh action for chartsource {0}.", _name);

                    return continuation(true);
                }
            );

            // Null tells the caller the actions were started here rather than handed back.
            return null;
        }

        /// <summary>
        /// Returns the source name fixed at construction.
        /// </summary>
        public override string ToString()
        {
            return _name;
        }
    }
}
