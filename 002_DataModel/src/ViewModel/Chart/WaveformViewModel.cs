/*
 * Keeps one graph waveform in step with its layout description and with live device arrays, and
 * writes user edits back to the device. UpdateWaveform copies the display settings, builds child
 * point view models for the waveform's kind (horizontal, vertical, XY or YT, plus optional key
 * points), then binds each array through the graph's data item store. This runs as a chain of
 * continuations: key point X, key point Y, waveform data, X parameter, Y parameter. Arriving
 * arrays are buffered per ValuesIndex slot and flagged pending, and the graph is asked to schedule
 * ProcessDataUpdate, which pushes them into the child view models. An edit runs
 * PrepareModification and then CompleteModification, which takes the device lock, writes the array
 * and releases the lock. Uninitialize runs the exit actions and unbinds every slot in order.
 */
using Fdi.Ui.Common;
using Fdi.Ui.Common.Utilities;
using Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using uFDI.Infrastructure;
using uFDI.Infrastructure.Datatypes;
using uFDI.Infrastructure.DeviceAccess;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui.ViewModel.Chart
{
    /// <summary>
    /// The per-slot state lives in parallel arrays indexed by casting a ValuesIndex to int, and
    /// ValuesIndex.None's numeric value sets their length. Initialize and Uninitialize are the
    /// asynchronous entry and exit points, and each reports through an Action&lt;Exception&gt;
    /// continuation that gets null on success.
    /// </summary>
    internal class WaveformViewModel : ViewModelBase, IWaveformViewModel, IAsyncInitialization, IAsyncUninitialization
    {
        /// <summary>
        /// The owning graph supplies the device context, the data item store, the axis lookup,
        /// value extraction and the scheduling of ProcessDataUpdate.
        /// </summary>
        private readonly GraphViewModel _graph;
        /// <summary>
        /// Captured once in the constructor; UpdateWaveform replaces _waveform but not this, so
        /// Name and ToString keep the first name.
        /// </summary>
        private readonly string _name;
        /// <summary>
        /// The latest layout description; each UpdateWaveform call replaces it, and Handling,
        /// Refresh and the key point steps read it directly.
        /// </summary>
        private WaveformT _waveform;

        // If xinitial and x increment value could change, then it should access in thread safe manner,
        // as these are acceessed during processing of data update event.
        private double? _xInitial;
        /// <summary>
        /// Together with _xInitial, this caches the YT axis start and step; while either is null,
        /// the next YT update rebuilds all points. Both are reset when the waveform type changes.
        /// </summary>
        private double? _xIncrement;
        private readonly IUidRendererState _rendererState;
        /// <summary>
        /// Set only after EndInitLock succeeds. UnlockDeviceIfLocked clears it before requesting
        /// the release, so a lock is released at most once even when several failure paths call the
        /// unlock.
        /// </summary>
        private bool _deviceIsLocked;
        /// <summary>
        /// Built with an empty node path and the offline flag taken from the renderer context at
        /// construction; the lock acquire and the lock release both use it.
        /// </summary>
        private readonly NodeSpecifier _deviceNodeSpecifier;

        /// <summary>
        /// One change-state per slot, created when a data item is bound and set to null when it is
        /// removed. The X, Y and key point change-state properties return these entries, so they
        /// can be null.
        /// </summary>
        private readonly ChangeStateInfo[] _changeStateInfos = new ChangeStateInfo[(int)ValuesIndex.None];
        /// <summary>
        /// The aggregate change-state exposed as ChangeStateInfo. It is created once, and
        /// UpdateAggregatedStatusCode only rewrites its StatusCode.
        /// </summary>
        private readonly ChangeStateInfo _changeStateInfo;
        /// <summary>
        /// The bound data item per slot; null means nothing is bound, and RemoveDataItem and
        /// UpdateWaveformParameter branch on that.
        /// </summary>
        private readonly DataItem[] _dataItems = new DataItem[(int)ValuesIndex.None];
        /// <summary>
        /// The store handle returned when a slot's item was added; RemoveDataItem needs it to
        /// unbind. It is set when AddDataItem returns, not in the store callback.
        /// </summary>
        private readonly uint?[] _clientHandles = new uint?[(int)ValuesIndex.None];
        /// <summary>
        /// The last array received per slot, kept so that a layout change can reapply values to
        /// freshly built children without another read. RemoveDataItem clears it, and so does a
        /// layout-time apply whose children don't fit the data.
        /// </summary>
        private readonly WaveformDataBuffer[] _waveformDataBuffer = new WaveformDataBuffer[(int)ValuesIndex.None];
        /// <summary>
        /// Set by DataItemUpdated and cleared by the matching Update*Data call or by
        /// RemoveDataItem. ProcessDataUpdate looks only at slots that are set.
        /// </summary>
        private readonly bool[] _pendingUpdates = new bool[(int)ValuesIndex.None];

        private bool _initializationRequested;
        /// <summary>
        /// Set only after the whole UpdateWaveform chain triggered by Initialize has finished;
        /// Uninitialize and Refresh use it to decide whether to run exit or refresh actions.
        /// </summary>
        private bool _initializationSucceeded;
        /// <summary>
        /// Once set, CompleteModification refuses to write.
        /// </summary>
        private bool _uninitializationRequested;
        /// <summary>
        /// Tracks an edit: ModificationPending after PrepareModification, CompletingModification
        /// during the write, None on success and ModificationFailed on any failure path.
        /// </summary>
        private ModificationState _modificationState;

        #region Fields used to respond to properties query

        /// <summary>
        /// These backing fields are written only through the private setters below, which raise a
        /// change only when the value really differs.
        /// </summary>
        private bool _isVisible;
        private bool _emphasis;
        private Color? _lineColor;
        private string _lineColorName;
        private LineTypeT? _lineType;
        private AxisViewModel _verticalAxis;
        private WaveformType _waveformType;
        /// <summary>
        /// Key points are built from the key point lists and fed from the KeypointX and KeypointY
        /// slots.
        /// </summary>
        private List<WaveformCoordinateViewModel> _keyPoints;
        /// <summary>
        /// Shared by the XY and YT kinds: XY takes both coordinates from device arrays, while YT
        /// computes X from the initial value and the increment.
        /// </summary>
        private List<WaveformCoordinateViewModel> _xyDatPoints;
        /// <summary>
        /// Used by the Vertical kind and fed from the FirstIndex slot.
        /// </summary>
        private List<WaveformElementViewModel> _xElements;
        /// <summary>
        /// Used by the Horizontal kind and fed from the Y slot.
        /// </summary>
        private List<WaveformElementViewModel> _yElements;
        /// <summary>
        /// The point count used for the last XY or YT rebuild; a different count forces a rebuild.
        /// </summary>
        private uint _numberOfPoints;

        #endregion

        /// <summary>
        /// The constructor binds nothing and runs no actions, so the display properties keep their
        /// defaults (IsVisible false, for example) until UpdateWaveform runs through Initialize.
        /// </summary>
        internal WaveformViewModel(IUidRendererState rendererState, GraphViewModel graph, WaveformT waveform)
            : base(rendererState)
        {
            _graph = graph;
            _rendererState = rendererState;
            _waveform = waveform;
            _name = waveform.Name;
            _changeStateInfo = new ChangeStateInfo(_rendererState);

            _initializationRequested = false;
            _initializationSucceeded = false;
            _uninitializationRequested = false;

            _deviceNodeSpecifier = new NodeSpecifier(string.Empty, rendererState.Context == uFDI.Infrastructure.Dtm.Ui.Context.Offline); // string.Empty => DMS RootNodePath not known yet
        }

        #region IAsyncInitialization methods

        /// <summary>
        /// Marks the request, then either continues at once when there is no init action list or it
        /// holds no actions, or runs the list on the device context and continues with its success
        /// flag.
        /// </summary>
        void IAsyncInitialization.Initialize(Action<System.Exception> continuation)
        {
            _initializationRequested = true;
            if (_waveform.InitActionList == null || _waveform.InitActionList.Action == null)
            {
                InitActionCompleted(true, continuation);
                return;
            }

            // This callback returns null, whereas Refresh's callbacks return their continuation's
            // result.
            _graph.DeviceContext.ExecuteActionList(_waveform.InitActionList, (suceeded) =>
                {
                    InitActionCompleted(suceeded, continuation);
                    return null;
                });
        }

        /// <summary>
        /// On failure it reports an exception and leaves _initializationSucceeded false, so later
        /// exit and refresh actions are skipped. On success it runs the full UpdateWaveform chain,
        /// including data bindings, before setting the flag and reporting null.
        /// </summary>
        private void InitActionCompleted(bool succeeded, Action<System.Exception> continuation)
        {
            if (!succeeded)
            {
                continuation(new Exception("Failed to initialize graph waveform"));
                return;
            }

            UpdateWaveform(_waveform, () =>
            {
                _initializationSucceeded = true;
                continuation(null);
            });
        }

        #endregion

        #region IAsyncUninitialization methods

        /// <summary>
        /// The flag is set first so that a CompleteModification arriving during uninitialization is
        /// refused. Exit actions and unbinding run only when initialization succeeded.
        /// </summary>
        void IAsyncUninitialization.Uninitialize(Action<System.Exception> continuation)
        {
            _uninitializationRequested = true;
            if (!_initializationSucceeded)
            {
                // no need to execute exit action if init action is not requested or failed
                continuation(null);
                return;
            }

            _graph.DeviceContext.ExecuteActionList(_waveform.ExitActionList, (suceeded) =>
                {
                    ExitActionCompleted(suceeded, continuation);
                    return null;
                });
        }

        /// <summary>
        /// A failed exit action does not stop the unbinding; its exception is kept as the first
        /// error and reported when all slots are done.
        /// </summary>
        private void ExitActionCompleted(bool succeeded, Action<System.Exception> continuation)
        {
            var priorException = succeeded ? null : new Exception($"Exit Action for waveform '{_name}' failed.");
            RemoveNextDataItem(ValuesIndex.FirstIndex, priorException, continuation);
        }

        /// <summary>
        /// Walks the slots recursively, one value at a time from FirstIndex through KeypointY, each
        /// removal starting only after the previous one completes. The first error is the one kept:
        /// an exit failure wins, and otherwise the earliest failed slot wins. For example, if the
        /// exit succeeds but the Y and KeypointY removals both fail, the continuation gets Y's
        /// exception.
        /// </summary>
        private void RemoveNextDataItem(ValuesIndex valuesIndex, Exception priorException, Action<System.Exception> continuation)
        {
            if (valuesIndex > ValuesIndex.KeypointY)
            {
                continuation(priorException);
                return;
            }

            RemoveDataItem(valuesIndex, (removeDataItemException) =>
            {
                RemoveNextDataItem(valuesIndex + 1, priorException ?? removeDataItemException, continuation);
            });
        }

        #endregion

        /// <summary>
        /// It applies settings synchronously, then continues asynchronously along one of two paths:
        /// drop the key points, or refresh them and bind their arrays. Both paths end in
        /// UpdateWaveformData, then UpdateXParameter and UpdateYParameter, and only then call the
        /// continuation.
        /// </summary>
        internal void UpdateWaveform(WaveformT waveform, Action continuation)
        {
            // Update property settings
            _waveform = waveform;

            Label = _waveform.Label;
            Help = _waveform.Help;
            // An unspecified visibility counts as visible; an explicit value is used as given.
            IsVisible = !waveform.VisibilitySpecified || waveform.Visibility;
            Emphasis = waveform.Emphasis;
            // The raw color text is kept even when it doesn't parse, in which case LineColor
            // becomes null.
            LineColorName = waveform.LineColor;
            LineColor = GetWaveformLineColor(waveform);
            LineType = _waveform.LineTypeSpecified ? (LineTypeT?)_waveform.LineType : null;
            // Handling and IsReadOnly read _waveform directly and have no setter, so their change
            // is raised on every update.
            OnPropertyChanged(nameof(Handling));
            OnPropertyChanged(nameof(IsReadOnly));

            // With no axis reference the axis is null; otherwise it is whatever the graph finds by
            // that name. The reference comparison raises VerticalAxis only when a different object
            // results.
            var axis = waveform.VerticalAxis == null || string.IsNullOrEmpty(waveform.VerticalAxis.AxisRef) ?
                    null : _graph.FindAxisByName(waveform.VerticalAxis.AxisRef);

            if (!ReferenceEquals(_verticalAxis, axis))
            {
                _verticalAxis = axis;
                OnPropertyChanged(nameof(VerticalAxis));
            }

            // Key points are used only when both coordinate lists exist, are non-empty and have
            // the same length. Any failed check drops the key points and unbinds their arrays.
            if (_waveform.KeyPointList == null ||
                _waveform.KeyPointList.Xvalues == null ||
                _waveform.KeyPointList.Xvalues.DataArrayNodePath == null ||
                _waveform.KeyPointList.Xvalues.WaveformVectorElementList == null ||
                !_waveform.KeyPointList.Xvalues.WaveformVectorElementList.Any() ||
                _waveform.KeyPointList.Yvalues == null ||
                _waveform.KeyPointList.Xvalues.DataArrayNodePath == null ||
                _waveform.KeyPointList.Yvalues.WaveformVectorElementList == null ||
                !_waveform.KeyPointList.Yvalues.WaveformVectorElementList.Any() ||
                _waveform.KeyPointList.Xvalues.WaveformVectorElementList.Count()
                != _waveform.KeyPointList.Yvalues.WaveformVectorElementList.Count())
            {
                // Errors from the key point unbinding are traced, not passed on; waveform data
                // processing always follows.
                RemoveKeyPointDataItems(() => UpdateWaveformData(continuation));
                return;
            }

            UpdateKeyPointValues(continuation);
        }

        /// <summary>
        /// The list is cleared and the change raised before the asynchronous unbinding, so views
        /// stop showing key points at once. KeypointX is removed first, then KeypointY.
        /// </summary>
        private void RemoveKeyPointDataItems(Action continuation)
        {
            _keyPoints = null;
            OnPropertyChanged(nameof(KeyPoints));

            RemoveDataItem(ValuesIndex.KeypointX, (exception) =>
                {
                    TraceException(exception);
                    RemoveDataItem(ValuesIndex.KeypointY, (exception2) =>
                        {
                            TraceException(exception2);
                            continuation();
                        });
                });
        }

        /// <summary>
        /// The list is rebuilt when its length differs from the layout, including the first time (a
        /// null list gives a null count, which never equals a number). Otherwise the existing
        /// objects are updated in place and KeyPoints raises no change. For example, 3 existing
        /// points and 4 in the layout give a new list of 4; 4 and 4 update each point.
        /// </summary>
        private void UpdateKeyPointValues(Action continuation)
        {
            if (_keyPoints?.Count != _waveform.KeyPointList.Xvalues.WaveformVectorElementList.Count())
            {
                _keyPoints = new List<WaveformCoordinateViewModel>();

                for (var i = 0; i < _waveform.KeyPointList.Xvalues.WaveformVectorElementList.Count(); ++i)
                {
                    var xElement = _waveform.KeyPointList.Xvalues.WaveformVectorElementList[i];
                    var yElement = _waveform.KeyPointList.Yvalues.WaveformVectorElementList[i];
                    // Key point coordinates pass true for this flag, while the XY and YT points
                    // pass false.
                    _keyPoints.Add(new WaveformCoordinateViewModel(xElement, yElement, this, true, _rendererState));
                }
                OnPropertyChanged(nameof(KeyPoints));
            }
            else
            {
                for (var i = 0; i < _waveform.KeyPointList.Xvalues.WaveformVectorElementList.Count(); ++i)
                {
                    var xElement = _waveform.KeyPointList.Xvalues.WaveformVectorElementList[i];
                    var yElement = _waveform.KeyPointList.Yvalues.WaveformVectorElementList[i];
                    _keyPoints[i].UpdateWaveformCoordinate(xElement, yElement);
                }
            }

            // Buffered arrays are reapplied to the possibly new points; with clearBuffer true, a
            // buffer that doesn't fit the points is discarded.
            if (_waveformDataBuffer[(int)ValuesIndex.KeypointX] != null)
            {
                UpdateKeyPointsData(_waveformDataBuffer[(int)ValuesIndex.KeypointX].DataPoints, ValuesIndex.KeypointX, true);
            }

            if (_waveformDataBuffer[(int)ValuesIndex.KeypointY] != null)
            {
                UpdateKeyPointsData(_waveformDataBuffer[(int)ValuesIndex.KeypointY].DataPoints, ValuesIndex.KeypointY, true);
            }

            // Continues the chain: bind KeypointX, then KeypointY, then process the waveform data.
            UpdateKeyPointXParameter(continuation);
        }

        /// <summary>
        /// Resolves the kind from the layout and rebuilds that kind's children, then binds the X
        /// and Y arrays. A layout without a usable type skips both steps and continues at once.
        /// </summary>
        private void UpdateWaveformData(Action continuation)
        {
            var newWaveformType = GetWaveformType(_waveform);
            if (newWaveformType == null)
            {
                // Invalid waveform data received. Waveform should not be displayed.
                continuation();
                return;
            }

            // If waveform type changes between vertical and horizontal, wajor data is removed, albeit if client handle to subscribe for it 
            // is not changed. Thus, we need to reset the cache.
            if (WaveformType != newWaveformType)
            {
                _xInitial = null;
                _xIncrement = null;
                _xyDatPoints = null;
                _xElements = null;
                _yElements = null;
            }

            // newWaveformType is non-null here; the setter raises WaveformType only when the kind
            // really changes.
            WaveformType = (WaveformType)newWaveformType;

            switch (_waveformType)
            {
                case WaveformType.Horizontal:
                    UpdateHorizontalWaveform();
                    break;

                case WaveformType.Vertical:
                    UpdateVerticalWaveform();
                    break;

                case WaveformType.XY:
                    UpdateXYWaveform();
                    break;

                case WaveformType.YT:
                    UpdateYTWaveform();
                    break;
            }

            // Binding runs after the children are built, so data that arrives from the new
            // bindings has points to go into.
            UpdateXParameter(continuation);
        }

        /// <summary>
        /// Only the Y element list matters for this kind. An invalid layout returns early and
        /// leaves the previous _yElements as they were. The X slot is unbound later because
        /// DetermineXValueNodePath returns null for this kind.
        /// </summary>
        private void UpdateHorizontalWaveform()
        {
            var horizontalWaveformType = _waveform.WaveformType as WaveformTypeHorizontalT;
            if (horizontalWaveformType == null
                || horizontalWaveformType.Yvalues == null
                || horizontalWaveformType.Yvalues.WaveformVectorElementList == null
                || !horizontalWaveformType.Yvalues.WaveformVectorElementList.Any())
            {
                // Invalid configuration
                return;
            }

            var newHorizontalValues = horizontalWaveformType.Yvalues.WaveformVectorElementList;
            // The same policy as for key points: rebuild and raise Y when the length differs or
            // the list is null, otherwise update each element in place.
            if (_yElements?.Count != newHorizontalValues.Count())
            {
                _yElements = new List<WaveformElementViewModel>();
                foreach (var yElement in newHorizontalValues)
                {
                    // Horizontal elements are tagged with ValuesIndex.Y; vertical ones get
                    // FirstIndex.
                    _yElements.Add(new WaveformElementViewModel(yElement, this, ValuesIndex.Y, _rendererState));
                }
                OnPropertyChanged(nameof(Y));
            }
            else
            {
                for (var i = 0; i < newHorizontalValues.Count(); ++i)
                {
                    _yElements[i].Update(newHorizontalValues[i]);
                }
            }

            // Reapplies the last buffered Y array to the rebuilt or updated elements.
            if (_waveformDataBuffer[(int)ValuesIndex.Y] != null)
            {
                UpdateHorizontalWaveformData(_waveformDataBuffer[(int)ValuesIndex.Y].DataPoints, true);
            }
        }

        /// <summary>
        /// The mirror image of the Horizontal case, using the X element list, the FirstIndex slot
        /// and the X property. The Y slot is later unbound because DetermineYValueNodePath returns
        /// null for Vertical.
        /// </summary>
        private void UpdateVerticalWaveform()
        {
            var verticalWaveformType = _waveform.WaveformType as WaveformTypeVerticalT;
            if (verticalWaveformType == null
                || verticalWaveformType.Xvalues == null
                || verticalWaveformType.Xvalues.WaveformVectorElementList == null
                || !verticalWaveformType.Xvalues.WaveformVectorElementList.Any())
            {
                // Invalid configuration
                return;
            }

            var newVerticalValues = verticalWaveformType.Xvalues.WaveformVectorElementList;
            if (_xElements?.Count != newVerticalValues.Count())
            {
                _xElements = new List<WaveformElementViewModel>();
                foreach (var xElement in newVerticalValues)
                {
                    _xElements.Add(new WaveformElementViewModel(xElement, this, ValuesIndex.FirstIndex, _rendererState));
                }
                OnPropertyChanged(nameof(X));
            }
            else
            {
                for (var i = 0; i < newVerticalValues.Count(); ++i)
                {
                    _xElements[i].Update(newVerticalValues[i]);
                }
            }

            if (_waveformDataBuffer[(int)ValuesIndex.FirstIndex] != null)
            {
                UpdateVerticalWaveformData(_waveformDataBuffer[(int)ValuesIndex.FirstIndex].DataPoints, true);
            }
        }

        /// <summary>
        /// XY needs both coordinate lists with node paths, non-empty and of equal length; otherwise
        /// it returns and keeps the previous points.
        /// </summary>
        private void UpdateXYWaveform()
        {
            var xyWaveformType = _waveform.WaveformType as WaveformTypeXYT;
            if (xyWaveformType == null
                || xyWaveformType.Xvalues == null
                || xyWaveformType.Xvalues.DataArrayNodePath == null
                || xyWaveformType.Xvalues.WaveformVectorElementList == null
                || !xyWaveformType.Xvalues.WaveformVectorElementList.Any()
                || xyWaveformType.Yvalues == null
                || xyWaveformType.Yvalues.DataArrayNodePath == null
                || xyWaveformType.Yvalues.WaveformVectorElementList == null
                || !xyWaveformType.Yvalues.WaveformVectorElementList.Any()
                || xyWaveformType.Xvalues.WaveformVectorElementList.Count()
                    != xyWaveformType.Yvalues.WaveformVectorElementList.Count())
            {
                return;
            }

            // An empty NUMBER_OF_POINTS text means using the whole element list; otherwise the
            // graph turns the text into a count.
            uint? numberOfPoints = 0;
            if (string.IsNullOrEmpty(xyWaveformType.NumberOfPoints))
            {
                numberOfPoints = (uint)xyWaveformType.Xvalues.WaveformVectorElementList.Count();
            }
            else
            {
                numberOfPoints = _graph.ExtractUIntValue(xyWaveformType.NumberOfPoints);
            }

            // With fewer elements than points the layout is rejected with a warning. For example,
            // 5 elements against 8 points returns early, while 10 elements against 8 points uses
            // the first 8.
            if (xyWaveformType.Xvalues.WaveformVectorElementList.Count() < numberOfPoints)
            {
                Trace(TraceEventTypes.Warning, "Points recevied in '{0} ' waveform are less than NUMBER_OF_POINTS.", _waveform.Name);
                return;
            }

            if (_xyDatPoints?.Count != xyWaveformType.Xvalues.WaveformVectorElementList.Count() || _numberOfPoints != numberOfPoints)
            {
                _numberOfPoints = (uint)numberOfPoints;
                var xyDataPointsBuffer = _xyDatPoints;
                // Old values are carried over only when the old list holds at least numberOfPoints
                // entries. For example, 8 old points and 6 new ones copy the first 6, while 4 old
                // and 6 new copy none.
                var xyDataPointsBufferRelevant = xyDataPointsBuffer != null && (xyDataPointsBuffer.Count >= numberOfPoints);

                _xyDatPoints = new List<WaveformCoordinateViewModel>();
                for (var i = 0; i < numberOfPoints; ++i)
                {
                    var xElement = xyWaveformType.Xvalues.WaveformVectorElementList[i];
                    var yElement = xyWaveformType.Yvalues.WaveformVectorElementList[i];
                    var newXyDataPoint = new WaveformCoordinateViewModel(xElement, yElement, this, false, _rendererState);
                    _xyDatPoints.Add(newXyDataPoint);

                    if (xyDataPointsBufferRelevant)
                    {
                        // copy previous data to new XyDataPoints viewmodel
                        newXyDataPoint.UpdateXValue(xyDataPointsBuffer[i].UnscaledXValue);
                        newXyDataPoint.UpdateYValue(xyDataPointsBuffer[i].UnscaledYValue);
                    }
                }
                OnPropertyChanged(nameof(XyDataPoints));
            }
            else
            {
                for (var i = 0; i < numberOfPoints; ++i)
                {
                    var xElement = xyWaveformType.Xvalues.WaveformVectorElementList[i];
                    var yElement = xyWaveformType.Yvalues.WaveformVectorElementList[i];
                    _xyDatPoints[i].UpdateWaveformCoordinate(xElement, yElement);
                }
            }

            // Reapplies both buffered arrays: FirstIndex feeds X and Y feeds Y of each point.
            if (_waveformDataBuffer[(int)ValuesIndex.FirstIndex] != null)
            {
                UpdateXYWaveformData(_waveformDataBuffer[(int)ValuesIndex.FirstIndex].DataPoints, ValuesIndex.FirstIndex, true);
            }

            if (_waveformDataBuffer[(int)ValuesIndex.Y] != null)
            {
                UpdateXYWaveformData(_waveformDataBuffer[(int)ValuesIndex.Y].DataPoints, ValuesIndex.Y, true);
            }
        }

        /// <summary>
        /// For YT only Y comes from the device; X is computed as Xinitial + i × Xincrement. The
        /// null-conditional check also rejects a WaveformType that is not YT.
        /// </summary>
        private void UpdateYTWaveform()
        {
            var ytWaveformType = _waveform.WaveformType as WaveformTypeYTT;

            if (ytWaveformType?.Xinitial == null || ytWaveformType.Xincrement == null || ytWaveformType.Yvalues == null)
            {
                // Invaid configuration
                Trace(TraceEventTypes.Warning, "Invalid layout information received for waveform type YT. " + ytWaveformType?.ToString());
                return;
            }

            // As for XY, an empty NUMBER_OF_POINTS uses the full Y element count, and any other
            // text is extracted by the graph.
            uint? numberOfPoints = 0;
            if (string.IsNullOrEmpty(ytWaveformType.NumberOfPoints))
            {
                numberOfPoints = (uint)ytWaveformType.Yvalues.WaveformVectorElementList.Count();
            }
            else
            {
                numberOfPoints = _graph.ExtractUIntValue(ytWaveformType.NumberOfPoints);
            }

            // The axis start and step are converted to double before any cache comparison.
            var initial = Variant2Double(ytWaveformType.Xinitial);
            var increment = Variant2Double(ytWaveformType.Xincrement);

            var data = ytWaveformType.Yvalues.WaveformVectorElementList;
            if (data == null || data.Count() < numberOfPoints)
            {
                Trace(TraceEventTypes.Warning, "Y value received in layout informatoin '{0} ' waveform(YT) are eitther 0 or less than NUMBER_OF_POINTS.", _waveform.Name);
                return;
            }

            // A rebuild happens when the cached start or step is missing, when the list length
            // differs from the Y element count, or when the point count changed. A change in start
            // or step alone takes the in-place branch below.
            if (!_xInitial.HasValue || !_xIncrement.HasValue || _xyDatPoints?.Count != ytWaveformType.Yvalues.WaveformVectorElementList.Count() || _numberOfPoints != numberOfPoints)
            {
                _xInitial = initial;
                _xIncrement = increment;
                _numberOfPoints = (uint)numberOfPoints;
                var xyDataPointsBuffer = _xyDatPoints;
                var xyDataPointsBufferRelevant = xyDataPointsBuffer != null && (xyDataPointsBuffer.Count >= numberOfPoints);

                _xyDatPoints = new List<WaveformCoordinateViewModel>();
                for (var i = 0; i < numberOfPoints; ++i)
                {
                    // Each point gets its own read-only X element because X is computed here and
                    // never bound to a device array.
                    var newXValue = new WaveformVectorElementT() { Handling = HandlingT.ro };
                    var yElement = ytWaveformType.Yvalues.WaveformVectorElementList[i];
                    var newXyDataPoint = new WaveformCoordinateViewModel(newXValue, yElement, this, false, _rendererState);

                    // For example, initial 0.5 and increment 0.25 give X values 0.5, 0.75, 1.0 and
                    // 1.25 for points 0 to 3.
                    newXyDataPoint.UpdateXValue(initial + i * increment);
                    // Only Y is carried over from the old list; X always comes from the current
                    // start and step.
                    if (xyDataPointsBufferRelevant)
                    {
                        // copy previous data to new XyDataPoints viewmodel
                        newXyDataPoint.UpdateYValue(xyDataPointsBuffer[i].UnscaledYValue);
                    }

                    _xyDatPoints.Add(newXyDataPoint);
                }

                OnPropertyChanged(nameof(XyDataPoints));
            }
            else
            {
                // The in-place branch recomputes X from this layout's start and step and swaps in
                // a fresh read-only X element for each point.
                for (var i = 0; i < numberOfPoints; ++i)
                {
                    _xyDatPoints[i].UpdateXValue(initial + (i * increment));
                    _xyDatPoints[i].UpdateWaveformCoordinate(new WaveformVectorElementT() { Handling = HandlingT.ro }, data[i]);
                }
            }

            // Only the Y slot is reapplied; YT binds no X array.
            if (_waveformDataBuffer[(int)ValuesIndex.Y] != null)
            {
                UpdateYTWaveformData(_waveformDataBuffer[(int)ValuesIndex.Y].DataPoints, true);
            }
        }

        /// <summary>
        /// Binds the KeypointX array, then continues with KeypointY.
        /// </summary>
        private void UpdateKeyPointXParameter(Action continuation)
        {
            UpdateWaveformParameter(ValuesIndex.KeypointX, _waveform.KeyPointList.Xvalues.DataArrayNodePath, () => UpdateKeyPointYParameter(continuation));
        }

        /// <summary>
        /// After both key point bindings the chain returns to the main waveform data.
        /// </summary>
        private void UpdateKeyPointYParameter(Action continuation)
        {
            UpdateWaveformParameter(ValuesIndex.KeypointY, _waveform.KeyPointList.Yvalues.DataArrayNodePath, () => UpdateWaveformData(continuation));
        }

        /// <summary>
        /// Only the Vertical and XY kinds have an X array path. For the other kinds, or when the
        /// path is missing, any X binding is removed, the errors are traced, and the chain goes on
        /// to Y.
        /// </summary>
        private void UpdateXParameter(Action continuation)
        {
            var nodePath = DetermineXValueNodePath();
            if (nodePath != null)
            {
                UpdateWaveformParameter(ValuesIndex.FirstIndex, nodePath, () => UpdateYParameter(continuation));
            }
            else
            {
                if (_dataItems[(int)ValuesIndex.FirstIndex] != null)
                {
                    RemoveDataItem(ValuesIndex.FirstIndex, exception => { TraceException(exception); UpdateYParameter(continuation); });
                }
                else
                {
                    UpdateYParameter(continuation);
                }
            }
        }

        /// <summary>
        /// Horizontal, XY and YT have a Y array path; for Vertical, or a missing path, any Y
        /// binding is removed before the final continuation.
        /// </summary>
        private void UpdateYParameter(Action continuation)
        {
            var nodePath = DetermineYValueNodePath();
            if (nodePath != null)
            {
                UpdateWaveformParameter(ValuesIndex.Y, nodePath, continuation);
            }
            else
            {
                if (_dataItems[(int)ValuesIndex.Y] != null)
                {
                    RemoveDataItem(ValuesIndex.Y, exception => { TraceException(exception); continuation(); });
                }
                else
                {
                    continuation();
                }
            }
        }

        /// <summary>
        /// Returns null in two cases: the kind has no X array (no trace), or a Vertical or XY
        /// layout lacks its path (traced as a warning).
        /// </summary>
        private string DetermineXValueNodePath()
        {
            var verticalWaveformType = _waveform.WaveformType as WaveformTypeVerticalT;
            if (verticalWaveformType != null)
            {
                if (verticalWaveformType.Xvalues == null || string.IsNullOrEmpty(verticalWaveformType.Xvalues.DataArrayNodePath))
                {
                    Trace(TraceEventTypes.Warning, "Invalid uid xml received for Vertical Waveform type.");
                    return null;
                }

                return verticalWaveformType.Xvalues.DataArrayNodePath;
            }

            var xyWaveformType = _waveform.WaveformType as WaveformTypeXYT;
            if (xyWaveformType != null)
            {
                if (xyWaveformType.Xvalues == null || string.IsNullOrEmpty(xyWaveformType.Xvalues.DataArrayNodePath))
                {
                    Trace(TraceEventTypes.Warning, "Invalid uid xml received for XY Waveform type.");
                    return null;
                }

                return xyWaveformType.Xvalues.DataArrayNodePath;
            }

            return null;
        }

        /// <summary>
        /// The same lookup for Y, checked for Horizontal, XY and YT in that order.
        /// </summary>
        private string DetermineYValueNodePath()
        {
            var horizontalWaveformType = _waveform.WaveformType as WaveformTypeHorizontalT;
            if (horizontalWaveformType != null)
            {
                if (horizontalWaveformType.Yvalues == null || string.IsNullOrEmpty(horizontalWaveformType.Yvalues.DataArrayNodePath))
                {
                    Trace(TraceEventTypes.Warning, "Invalid uid xml received for Horizontal Waveform type.");
                    return null;
                }

                return horizontalWaveformType.Yvalues.DataArrayNodePath;
            }

            var xyWaveformType = _waveform.WaveformType as WaveformTypeXYT;
            if (xyWaveformType != null)
            {
                if (xyWaveformType.Yvalues == null || string.IsNullOrEmpty(xyWaveformType.Yvalues.DataArrayNodePath))
                {
                    Trace(TraceEventTypes.Warning, "Invalid uid xml received for XY Waveform type.");
                    return null;
                }

                return xyWaveformType.Yvalues.DataArrayNodePath;
            }

            var ytWaveformType = _waveform.WaveformType as WaveformTypeYTT;
            if (ytWaveformType != null)
            {
                if (ytWaveformType.Yvalues == null || string.IsNullOrEmpty(ytWaveformType.Yvalues.DataArrayNodePath))
                {
                    Trace(TraceEventTypes.Warning, "Invalid uid xml received for YT Waveform type.");
                    return null;
                }

                return ytWaveformType.Yvalues.DataArrayNodePath;
            }

            return null;
        }

        /// <summary>
        /// Three cases: nothing changed (same path, or no path and nothing bound) continues; a
        /// different path, or a removed path while bound, unbinds and then binds; nothing bound
        /// with a path binds. For example, bound to "A" with new path "B" removes A and then adds
        /// B.
        /// </summary>
        private void UpdateWaveformParameter(ValuesIndex valuesIndex, string nodePath, Action continuation)
        {
            var dataItem = _dataItems[(int)valuesIndex];
            if ((dataItem == null && nodePath == null) || ((dataItem != null) && (dataItem.NodePath == nodePath)))
            {
                continuation();
                return;
            }

            if ((nodePath == null) || ((dataItem != null) && (dataItem.NodePath != nodePath)))
            {
                // We have bind with a different data item for the same value. Or the bind with x value is removed.
                RemoveDataItem(valuesIndex, exception => { TraceException(exception); AddDataItem(valuesIndex, nodePath, continuation); });
                return;
            }

            AddDataItem(valuesIndex, nodePath, continuation);
        }

        /// <summary>
        /// The store reports a status, but a bad status is only traced; success is decided by
        /// whether the store then has an item for the path. The slot's change-state is created
        /// before the DataUpdated handler is attached, so DataItemUpdated always finds it.
        /// </summary>
        private void AddDataItem(ValuesIndex valuesIndex, string nodePath, Action continuation)
        {
            if (nodePath == null)
            {
                continuation();
                return;
            }

            var clientHandle = _graph.DataItemStore.AddDataItem(nodePath, (statusCode) =>
                {
                    if (!StatusCodeExtenssions.IsGood(statusCode))
                    {
                        Trace(TraceEventTypes.Warning, "Failed to subscribe for graph waveform " + nodePath);
                    }

                    var dataItem = _graph.DataItemStore[nodePath];
                    if (dataItem == null)
                    {
                        Trace(TraceEventTypes.Warning, "Failed to subscribe for graph waveform " + nodePath);
                        continuation();
                        return;
                    }

                    _dataItems[(int)valuesIndex] = dataItem;
                    _changeStateInfos[(int)valuesIndex] = new ChangeStateInfo(_rendererState);
                    // A new slot can change which change-state is highest, so the aggregate is
                    // recomputed before views are told.
                    UpdateAggregatedStatusCode();

                    NotifyChangeStateInfoPropertyChanged(valuesIndex);
                    // The handler captures valuesIndex, so each update lands in the slot this item
                    // was bound for.
                    dataItem.DataUpdated += (sender, args) => DataItemUpdated(valuesIndex, args);
                    continuation();
                });

            // The handle is stored after the call returns, whatever the callback did, and
            // RemoveDataItem uses it to unbind.
            _clientHandles[(int)valuesIndex] = clientHandle;
        }

        /// <summary>
        /// Maps a slot to the property that exposes its change-state; any other value raises
        /// nothing.
        /// </summary>
        private void NotifyChangeStateInfoPropertyChanged(ValuesIndex valuesIndex)
        {
            switch (valuesIndex)
            {
                case ValuesIndex.FirstIndex:
                    OnPropertyChanged(nameof(XChangeStateInfo));
                    break;

                case ValuesIndex.Y:
                    OnPropertyChanged(nameof(YChangeStateInfo));
                    break;

                case ValuesIndex.KeypointX:
                    OnPropertyChanged(nameof(KeyPointXChangeStateInfo));
                    break;

                case ValuesIndex.KeypointY:
                    OnPropertyChanged(nameof(KeyPointYChangeStateInfo));
                    break;
            }
        }

        /// <summary>
        /// An unbound slot reports success at once. Otherwise all per-slot state is cleared
        /// synchronously and the views are notified before the store's asynchronous removal, so the
        /// slot looks unbound immediately. A bad removal status becomes an exception passed to the
        /// continuation.
        /// </summary>
        private void RemoveDataItem(ValuesIndex valueIndex, Action<Exception> continuation)
        {
            var dataItem = _dataItems[(int)valueIndex];
            var clientHandle = _clientHandles[(int)valueIndex];
            if (dataItem == null)
            {
                continuation(null);
                return;
            }

            _dataItems[(int)valueIndex] = null;
            _clientHandles[(int)valueIndex] = null;
            _waveformDataBuffer[(int)valueIndex] = null;
            _pendingUpdates[(int)valueIndex] = false;
            _changeStateInfos[(int)valueIndex] = null;
            UpdateAggregatedStatusCode();
            NotifyChangeStateInfoPropertyChanged(valueIndex);
            _graph.DataItemStore.RemoveDataItem(clientHandle.Value, (statusCode) =>
            {
                var removeDataItemException = StatusCodeExtenssions.IsGood(statusCode) ?
                    null : new Exception("Failed to remove data item for waveform " + _name);
                continuation(removeDataItemException);
            });
        }

        /// <summary>
        /// Maps the runtime class of the layout's WaveformType to the enum, checking XY, YT,
        /// Horizontal and Vertical in that order. A missing or unknown type is traced and returns
        /// null.
        /// </summary>
        private WaveformType? GetWaveformType(WaveformT waveform)
        {
            if (waveform.WaveformType == null)
            {
                // If WAVEFORM_TYPE  node path is not mentioned but the same WAVEFORM is included in VARIABLE_NODE list with
                // appropriate value, this could turn to non viewable, albeit the UID service may not send back the WAVEFORM_TYPE,
                // as the value is not bound. Thus, while the waveform is updated, the visibility status is checked again and
                // replaced with default (visible) after this condition is met. 
                Trace(TraceEventTypes.Warning, "waveform without type information is received.");
                return null;
            }

            if (waveform.WaveformType is WaveformTypeXYT)
            {
                return WaveformType.XY;
            }

            if (waveform.WaveformType is WaveformTypeYTT)
            {
                return WaveformType.YT;
            }

            if (waveform.WaveformType is WaveformTypeHorizontalT)
            {
                return WaveformType.Horizontal;
            }

            if (waveform.WaveformType is WaveformTypeVerticalT)
            {
                return WaveformType.Vertical;
            }

            Trace(TraceEventTypes.Warning, "waveform with unexpected type information is received.Type:", waveform.WaveformType);
            return null;
        }

        private void DataItemUpdated(ValuesIndex valuesIndex, DataUpdateEventArgs args)
        {
            var arrayValue = args.Value as ArrayValue<DataValue>;
            if (arrayValue == null)
            {
                Trace(TraceEventTypes.Warning, "Data update for graphs provided value of unexpected type. Expected type is ArrayValue<DataValue>.");
                return;
            }

            var waveformData = arrayValue.Value;
            var dataPointsWithoutHandline = new List<double>();
            foreach (var waveformDataPoint in waveformData)
            {
                double value = 0;
                try
                {
                    value = Convert.ToDouble(waveformDataPoint.Value);
                }
                catch (Exception)
                {
                    Trace(TraceEventTypes.Warning, "Data update for graphs provided value of unexpected value. Expected ArrayValue<DataVaue> where each member is numeric.");
                    value = double.NaN;
                }

                dataPointsWithoutHandline.Add(value);
            }

            var waveformDataBuffer = new WaveformDataBuffer()
            {
                DataPoints = dataPointsWithoutHandline,
                StatusCode = args.StatusCode
            };

            _waveformDataBuffer[(int)valuesIndex] = waveformDataBuffer;
            _pendingUpdates[(int)valuesIndex] = true;
            // The slot's status follows the latest update, and the aggregate is recomputed from
            // it.
            _changeStateInfos[(int)valuesIndex].StatusCode = waveformDataBuffer.StatusCode;
            UpdateAggregatedStatusCode();
            _graph.HandleDataUpdateRequest();
        }

        /// <summary>
        /// Key point slots always go to the key point update. Other slots are routed by the current
        /// kind, and a slot the kind doesn't use (FirstIndex for Horizontal or YT, Y for Vertical)
        /// stays flagged, because only the Update*Data methods clear the flag.
        /// </summary>
        internal void ProcessDataUpdate()
        {
            for (var valuesIndex = 0; valuesIndex < _pendingUpdates.Length; ++valuesIndex)
            {
                if (_pendingUpdates[valuesIndex])
                {
                    var valuesIndexEnum = (ValuesIndex)valuesIndex;
                    var waveformDataBuffer = _waveformDataBuffer[valuesIndex];

                    if (valuesIndexEnum == ValuesIndex.KeypointX || valuesIndexEnum == ValuesIndex.KeypointY)
                    {
                        UpdateKeyPointsData(waveformDataBuffer.DataPoints, valuesIndexEnum, false);
                        continue;
                    }

                    switch (_waveformType)
                    {
                        case WaveformType.XY:
                            // XY accepts both FirstIndex and Y; UpdateXYWaveformData decides from
                            // the slot which coordinate to write.
                            UpdateXYWaveformData(waveformDataBuffer.DataPoints, valuesIndexEnum, false);
                            break;

                        case WaveformType.YT:
                            if (valuesIndexEnum == ValuesIndex.Y)
                            {
                                UpdateYTWaveformData(waveformDataBuffer.DataPoints, false);
                            }
                            break;

                        case WaveformType.Horizontal:
                            if (valuesIndexEnum == ValuesIndex.Y)
                            {
                                UpdateHorizontalWaveformData(waveformDataBuffer.DataPoints, false);
                            }
                            break;

                        case WaveformType.Vertical:
                            if (valuesIndexEnum == ValuesIndex.FirstIndex)
                            {
                                UpdateVerticalWaveformData(waveformDataBuffer.DataPoints, false);
                            }

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The flag is cleared first, even when nothing is applied. Data is applied only when there
        /// are at least as many values as elements, and extra values are ignored: 4 elements with 6
        /// values apply the first 4, while 4 elements with 3 values apply nothing. A non-fitting
        /// buffer is dropped only on the layout path (clearBuffer true); from ProcessDataUpdate it
        /// is kept for the next layout change.
        /// </summary>
        private void UpdateVerticalWaveformData(List<double> newWaveformData, bool clearBuffer)
        {
            _pendingUpdates[(int)ValuesIndex.FirstIndex] = false;
            if (_xElements == null || _xElements.Count() > newWaveformData.Count)
            {
                // x values are resolved, but y value has not yet been resolved.
                // Hold the data so that we do not need to another server call 
                // when x value is resolved.
                if (clearBuffer)
                {
                    _waveformDataBuffer[(int)ValuesIndex.FirstIndex] = null;
                }

                return;
            }

            for (var i = 0; i < _xElements.Count(); ++i)
            {
                _xElements[i].UpdateValue(newWaveformData[i]);
            }
        }

        /// <summary>
        /// The Horizontal counterpart for the Y slot, with the same fit rule and buffer handling.
        /// </summary>
        private void UpdateHorizontalWaveformData(List<double> newWaveformData, bool clearBuffer)
        {
            _pendingUpdates[(int)ValuesIndex.Y] = false;
            if (_yElements == null || _yElements.Count() > newWaveformData.Count)
            {
                // y values are resolved, but x value has not yet been resolved.
                // Hold the data so that we do not need to another server call 
                // when y value is resolved.
                if (clearBuffer)
                {
                    _waveformDataBuffer[(int)ValuesIndex.Y] = null;
                }

                return;
            }

            for (var i = 0; i < _yElements.Count; ++i)
            {
                _yElements[i].UpdateValue(newWaveformData[i]);
            }
        }

        /// <summary>
        /// Writes only the Y of each YT point, because X is computed from the layout. It needs at
        /// least as many values as points.
        /// </summary>
        private void UpdateYTWaveformData(List<double> newWaveformData, bool clearBuffer)
        {
            _pendingUpdates[(int)ValuesIndex.Y] = false;
            if (_xyDatPoints == null || _xyDatPoints.Count() > newWaveformData.Count)
            {
                // y values are resolved, but initial or increment value has not yet been resolved.
                // Hold the data so that we do not need to another server call 
                // when initial or increment value has been resolved.
                if (clearBuffer)
                {
                    _waveformDataBuffer[(int)ValuesIndex.Y] = null;
                }

                return;
            }

            for (var i = 0; i < _xyDatPoints.Count; ++i)
            {
                _xyDatPoints[i].UpdateYValue(newWaveformData[i]);
            }
        }

        /// <summary>
        /// The flag is cleared for the given slot, and that slot then selects whether X
        /// (FirstIndex) or Y (any other slot) of every point is written.
        /// </summary>
        private void UpdateXYWaveformData(List<double> newWaveformData, ValuesIndex valuesIndex, bool clearBuffer)
        {
            _pendingUpdates[(int)valuesIndex] = false;
            if (_xyDatPoints == null || _xyDatPoints.Count() > newWaveformData.Count)
            {
                // y values are resolved, but initial or increment value has not yet been resolved.
                // Hold the data so that we do not need to another server call 
                // when initial or increment value has been resolved.
                if (clearBuffer)
                {
                    _waveformDataBuffer[(int)valuesIndex] = null;
                }

                return;
            }

            for (var i = 0; i < _xyDatPoints.Count; ++i)
            {
                if (valuesIndex == ValuesIndex.FirstIndex)
                {
                    _xyDatPoints[i].UpdateXValue(newWaveformData[i]);
                }
                else
                {
                    _xyDatPoints[i].UpdateYValue(newWaveformData[i]);
                }
            }
        }

        /// <summary>
        /// The same rule for key points: KeypointX writes X, and any other slot writes Y.
        /// </summary>
        private void UpdateKeyPointsData(List<double> newWaveformData, ValuesIndex valuesIndex, bool clearBuffer)
        {
            _pendingUpdates[(int)valuesIndex] = false;
            if (_keyPoints == null || _keyPoints.Count() > newWaveformData.Count)
            {
                // y values are resolved, but initial or increment value has not yet been resolved.
                // Hold the data so that we do not need to another server call 
                // when initial or increment value has been resolved.
                if (clearBuffer)
                {
                    _waveformDataBuffer[(int)valuesIndex] = null;
                }

                return;
            }

            for (var i = 0; i < _keyPoints.Count; ++i)
            {
                if (valuesIndex == ValuesIndex.KeypointX)
                {
                    _keyPoints[i].UpdateXValue(newWaveformData[i]);
                }
                else
                {
                    _keyPoints[i].UpdateYValue(newWaveformData[i]);
                }
            }
        }

        /// <summary>
        /// The aggregate takes the status of the slot whose ChangeState compares highest; only a
        /// strictly greater state replaces it, so ties keep the earlier slot. If no slot exceeds
        /// NotModified, the aggregate status is the default StatusCode. Only StatusCode is written
        /// to the aggregate, not its ChangeState.
        /// </summary>
        private void UpdateAggregatedStatusCode()
        {
            var aggegatedStatusCode = default(uFDI.Infrastructure.DeviceAccess.StatusCode);
            var aggegatedChangeState = ChangeState.NotModified;
            foreach (var changeStateInfo in _changeStateInfos)
            {
                if (changeStateInfo == null)
                {
                    continue;
                }

                if (changeStateInfo.ChangeState > aggegatedChangeState)
                {
                    aggegatedChangeState = changeStateInfo.ChangeState;
                    aggegatedStatusCode = changeStateInfo.StatusCode;
                }
            }

            _changeStateInfo.StatusCode = aggegatedStatusCode;
        }

        #region IWaveformViewModel

        public string Name
        {
            get { return _name; }
        }

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }

            private set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    OnPropertyChanged(nameof(IsVisible));
                }
            }
        }

        public bool Emphasis
        {
            get
            {
                return _emphasis;
            }

            private set
            {
                if (_emphasis != value)
                {
                    _emphasis = value;
                    OnPropertyChanged(nameof(Emphasis));
                }
            }
        }

        public string LineColorName
        {
            get
            {
                return _lineColorName;
            }

            private set
            {
                if (_lineColorName != value)
                {
                    _lineColorName = value;
                    OnPropertyChanged(nameof(LineColorName));
                }
            }
        }

        /// <summary>
        /// Nullable colors are compared by hand: null to null and equal colors are no-ops, and any
        /// other pair (null to a color, a color to null, or two different colors) assigns and
        /// raises the change.
        /// </summary>
        public Color? LineColor
        {
            get
            {
                return _lineColor;
            }

            private set
            {
                if (!_lineColor.HasValue && !value.HasValue)
                {
                    return;
                }

                if (_lineColor.HasValue && value.HasValue && (_lineColor.Value == value.Value))
                {
                    return;
                }

                _lineColor = value;
                OnPropertyChanged(nameof(LineColor));
            }
        }

        public LineTypeT? LineType
        {
            get
            {
                return _lineType;
            }

            private set
            {
                if (_lineType != value)
                {
                    _lineType = value;
                    OnPropertyChanged(nameof(LineType));
                }
            }
        }

        public IAxisViewModel VerticalAxis
        {
            get
            {
                return _verticalAxis;
            }
        }

        public WaveformType WaveformType
        {
            get
            {
                return _waveformType;
            }

            private set
            {
                if (_waveformType == value)
                {
                    return;
                }

                _waveformType = value;
                OnPropertyChanged(nameof(WaveformType));
            }
        }

        /// <summary>
        /// Read from the current layout on every access, so UpdateWaveform raises its change
        /// explicitly.
        /// </summary>
        public HandlingT Handling
        {
            get { return _waveform.Handling; }
        }

        public bool IsReadOnly
        {
            get { return Handling == HandlingT.ro; }
        }

        /// <summary>
        /// Null until the X array is bound, and again after RemoveDataItem.
        /// </summary>
        public IChangeStateInfo XChangeStateInfo
        {
            get { return _changeStateInfos[(int)ValuesIndex.FirstIndex]; }
        }

        public IChangeStateInfo YChangeStateInfo
        {
            get { return _changeStateInfos[(int)ValuesIndex.Y]; }
        }

        public IChangeStateInfo KeyPointXChangeStateInfo
        {
            get { return _changeStateInfos[(int)ValuesIndex.KeypointX]; }
        }

        public IChangeStateInfo KeyPointYChangeStateInfo
        {
            get { return _changeStateInfos[(int)ValuesIndex.KeypointY]; }
        }

        public IChangeStateInfo ChangeStateInfo
        {
            get { return _changeStateInfo; }
        }

        /// <summary>
        /// Each read returns a new list of the current elements, or null when the kind has none, so
        /// callers get a snapshot.
        /// </summary>
        public IEnumerable<IWaveformElementViewModel> X
        {
            get { return GetDataElementPoints(_xElements); }
        }

        public IEnumerable<IWaveformElementViewModel> Y
        {
            get { return GetDataElementPoints(_yElements); }
        }

        public IEnumerable<IWaveformCoordinateViewModel> KeyPoints
        {
            get { return GetDataCoardinatePoints(_keyPoints); }
        }

        public IEnumerable<IWaveformCoordinateViewModel> XyDataPoints
        {
            get { return GetDataCoardinatePoints(_xyDatPoints); }
        }

        #endregion

        #region Implicit refresh implementation

        /// <summary>
        /// There are three outcomes. Without successful initialization or refresh actions, it
        /// returns the continuation's result directly. When the caller has already started action
        /// execution, it returns an ActionExecutionInfo that describes the actions under the first
        /// action's name and help. Otherwise it runs the actions itself and returns null right
        /// away. In both action paths a failure is only traced, and the continuation is always
        /// called with true.
        /// </summary>
        public ActionExecutionInfo Refresh(Func<bool, ActionExecutionInfo> continuation, bool isActionExecutionStarted)
        {
            if (!_initializationSucceeded || _waveform.RefreshActionList == null 
                || _waveform.RefreshActionList.Action == null || _waveform.RefreshActionList.Action.Length == 0)
            {
                return continuation(isActionExecutionStarted);
            }

            if (isActionExecutionStarted)
            {
                return new ActionExecutionInfo(
                    _waveform.RefreshActionList.Action[0].Name,
                    _waveform.RefreshActionList.Action[0].Help, 
                    _waveform.RefreshActionList.Action,
                    ActionType.ImplicitAction,
                    (succeeded) =>
                    {
                        if (!succeeded)
                        {
                            Trace(TraceEventTypes.Warning, "Failed to execute refresh action for graph waveform {0}.", _name);
                        }

                        return continuation(true);
                });
            }

            _graph.DeviceContext.ExecuteActionList(_waveform.RefreshActionList, (succeeded) => 
            {
                if (!succeeded)
                {
                    Trace(TraceEventTypes.Warning, "Failed to execute refresh action for graph waveform {0}.", _name);
                }

                return continuation(true);
            });

            return null;
        }

        #endregion

        #region Graph manipulation

        /// <summary>
        /// The local state becomes ModificationPending only when the graph enters its pending state
        /// without error; the result is passed on either way.
        /// </summary>
        internal void PrepareModification(Action<System.Exception> continuation)
        {
            _graph.EnterModificationPendingState((ex) =>
            {
                if (ex == null)
                {
                    _modificationState = ModificationState.ModificationPending;
                }

                continuation(ex);
            });
        }

        /// <summary>
        /// Clears the status, marks the edit failed, re-enables the graph and leaves its pending
        /// state; the device lock is not touched here.
        /// </summary>
        internal void FailModification()
        {
            _rendererState.ShowStatus(StatusCode.None);
            _modificationState = ModificationState.ModificationFailed;
            _graph.IsEnabled = true;
            _graph.ExitModificationPendingState();
        }

        /// <summary>
        /// Steps: refuse while uninitializing; mark the edit as completing and disable the graph;
        /// take the values to write before the asynchronous lock, so they are fixed from this
        /// point; request the lock, which continues in InitLockCompleted. A synchronous exception
        /// from the lock request shows status and a message box and takes the failure path.
        /// </summary>
        internal void CompleteModification(ValuesIndex valuesIndex, Action<Exception> continuation)
        {
            if (_uninitializationRequested)
            {
                _modificationState = ModificationState.ModificationFailed;
                continuation(new InvalidOperationException("Waveform modification is not allowed while graph is uninitializing"));
                return;
            }

            this._modificationState = ModificationState.CompletingModification;
            _graph.IsEnabled = false;

            var modifiedWaveformData = GetModifiedWaveformData(valuesIndex);
            try
            {
                _rendererState.ShowStatus(StatusCode.CompletingModification, _waveform.Label);
                _graph.DeviceContext.EditContext.AccessControl.BeginInitLock(
                    _deviceNodeSpecifier,
                    null,
                    (result) =>
                    {
                        InitLockCompleted(result, valuesIndex, modifiedWaveformData, continuation);
                    },
                    null);
            }
            catch (Exception ex)
            {
                TraceError("Completing modification failed: Waveform " + _waveform.Name + ". Exception: " + ex.Message);
                _rendererState.ShowStatus(StatusCode.FailedToAcquireLock, _waveform.Name);
                _rendererState.ShowMessageBox(MessageBoxKind.FailedToAcquireLock, _waveform.Name);
                CompletingModificationFailed(ex, continuation);
            }
        }

        /// <summary>
        /// The lock callback is moved onto the renderer's dispatcher before any state is touched.
        /// If EndInitLock throws, _deviceIsLocked is still false, so the failure path requests no
        /// release. Otherwise the values are wrapped as DoubleValue entries in an array and written
        /// to the slot's node path, with the offline flag taken from the renderer context. A null
        /// value list (for example, no key points) throws inside the second try and ends in the
        /// failure path.
        /// </summary>
        private void InitLockCompleted(IAsyncResult result, ValuesIndex valuesIndex, IEnumerable<double> valuesToWrite, Action<Exception> continuation)
        {
            _rendererState.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    _graph.DeviceContext.EditContext.AccessControl.EndInitLock(result);
                }
                catch (Exception ex)
                {
                    _rendererState.ShowStatus(StatusCode.FailedToAcquireLock, _waveform.Name);
                    _rendererState.ShowMessageBox(MessageBoxKind.FailedToAcquireLock, _waveform.Name);
                    CompletingModificationFailed(ex, continuation);
                    return;
                }

                try
                {
                    _deviceIsLocked = true;

                    var list = new uDTMList<DataValue>();
                    list.AddRange(valuesToWrite.Select(valueToWrite => new DoubleValue(valueToWrite)).ToArray());
                    var array = new ArrayValue<DataValue>(list);

                    // send value to server and wait for acknowledgement before returning
                    var writeSpecifier = new WriteSpecifier(
                        new NodeSpecifier(_dataItems[(int)valuesIndex].NodePath, _rendererState.Context == uFDI.Infrastructure.Dtm.Ui.Context.Offline),
                        array);
                    _graph.DeviceContext.EditContext.DeviceModel.BeginWrite(
                        new uDTMList<WriteSpecifier>(writeSpecifier),
                        true, // If write fails, throw i.e normal failure
                        (ar) =>
                        {
                            WriteCompleted(ar, valuesIndex, continuation);
                        },
                        null);
                }
                catch (Exception ex)
                {
                    _rendererState.ShowStatus(StatusCode.WritingParameterToServerFailed, _waveform.Name);
                    _rendererState.ShowMessageBox(MessageBoxKind.FailedToModifyWaveform, _waveform.Name);
                    CompletingModificationFailed(ex, continuation);
                }
            }), new object[0]);
        }

        /// <summary>
        /// Also runs on the dispatcher. A write counts as successful only with exactly one non-null
        /// result, a good result code and no inner error text; anything else is a failure. On
        /// success the slot takes the result code, the lock is released, the state returns to None,
        /// the graph is re-enabled and leaves its pending state, and the continuation gets null.
        /// </summary>
        private void WriteCompleted(IAsyncResult result, ValuesIndex valuesIndex, Action<Exception> continuation)
        {
            _rendererState.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    var writeResults = _graph.DeviceContext.EditContext.DeviceModel.EndWrite(result);
                    if (writeResults == null || writeResults.Count() != 1 || (writeResults[0] == null) || !StatusCodeExtenssions.IsGood(writeResults[0].ResultCode)
                        || ((writeResults[0].InnerErrorInfo != null) && (writeResults[0].InnerErrorInfo.ErrorText != null) && (writeResults[0].InnerErrorInfo.ErrorText.Text != null)))
                    {
                        _rendererState.ShowStatus(StatusCode.WritingParameterToServerFailed, _waveform.Name);
                        _rendererState.ShowMessageBox(MessageBoxKind.FailedToModifyWaveform, _waveform.Name);
                        CompletingModificationFailed(new FdiUnexpectedErrorException("Invalid write results received. " + writeResults), continuation);
                        return;
                    }

                    _changeStateInfos[(int)valuesIndex].StatusCode = writeResults[0].ResultCode;
                    UpdateAggregatedStatusCode();

                    UnlockDeviceIfLocked();
                    _rendererState.ShowStatus(StatusCode.None);
                    _modificationState = ModificationState.None;
                    _graph.IsEnabled = true;
                    _graph.ExitModificationPendingState();
                    continuation(null);
                }
                catch (Exception ex)
                {
                    _rendererState.ShowStatus(StatusCode.WritingParameterToServerFailed, _waveform.Name);
                    _rendererState.ShowMessageBox(MessageBoxKind.FailedToModifyWaveform, _waveform.Name);
                    CompletingModificationFailed(ex, continuation);
                }
            }), new object[0]);
        }

        /// <summary>
        /// The shared cleanup for every CompleteModification failure: release the lock if one is
        /// held, mark the edit failed, restore the graph, then report the exception.
        /// </summary>
        private void CompletingModificationFailed(Exception ex, Action<Exception> continuation)
        {
            UnlockDeviceIfLocked();
            _modificationState = ModificationState.ModificationFailed;
            _graph.IsEnabled = true;
            _graph.ExitModificationPendingState();
            continuation(ex);
        }

        /// <summary>
        /// The flag is cleared before the release request, so a repeated call does nothing. The
        /// release result is completed on the dispatcher, and errors from either step go to the
        /// renderer's unhandled exception event rather than to any continuation.
        /// </summary>
        private void UnlockDeviceIfLocked()
        {
            if (!_deviceIsLocked)
            {
                return;
            }

            try
            {
                _deviceIsLocked = false;
                _graph.DeviceContext.EditContext.AccessControl.BeginExitLock(_deviceNodeSpecifier,
                    (ar) => _rendererState.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            try
                            {
                                _graph.DeviceContext.EditContext.AccessControl.EndExitLock(ar);
                            }
                            catch (Exception ex)
                            {
                                _rendererState.RaiseUnhandledExceptionEvent(this, new UnhandledExceptionEventArgs(ex, false));
                            }
                        }), new object[0]),
                    null);
            }
            catch (Exception ex)
            {
                _rendererState.RaiseUnhandledExceptionEvent(this, new UnhandledExceptionEventArgs(ex, false));
            }
        }

        /// <summary>
        /// Returns a new list of values from the children for the slot being written. Key points
        /// give their X or Y values, or null when there are none. FirstIndex uses the vertical
        /// elements or the padded XY/YT X values, and Y uses the horizontal elements or the padded
        /// Y values. Any other slot gives null.
        /// </summary>
        private IEnumerable<double> GetModifiedWaveformData(ValuesIndex valuesIndex)
        {
            switch (valuesIndex)
            {
                case ValuesIndex.KeypointX:
                case ValuesIndex.KeypointY:
                    if (_keyPoints == null)
                    {
                        return null;
                    }

                    return _keyPoints.Select(keyPoint => valuesIndex == ValuesIndex.KeypointX ? keyPoint.UnscaledXValue : keyPoint.UnscaledYValue).ToList();

                case ValuesIndex.FirstIndex:
                    if (_waveformType == WaveformType.Vertical)
                    {
                        return _xElements.Select(x => x.CurrentUnscaledValue).ToList();
                    }

                    return PrepareWaveformDataToTransfer(_xyDatPoints.Select(x => x.UnscaledXValue).ToList(), valuesIndex);

                case ValuesIndex.Y:
                    if (_waveformType == WaveformType.Horizontal)
                    {
                        return _yElements.Select(x => x.CurrentUnscaledValue).ToList();
                    }

                    return PrepareWaveformDataToTransfer(_xyDatPoints.Select(x => x.UnscaledYValue).ToList(), valuesIndex);
            }

            return null;
        }

        /// <summary>
        /// Pads the edited values with the tail of the last received array, so the write is as long
        /// as what the device sent. For example, 10 received values and 8 edited ones write the 8
        /// edits followed by received values 8 and 9. When there is no buffer, the buffer is
        /// shorter, or the lengths are equal, the edited list is returned unchanged.
        /// </summary>
        private IEnumerable<double> PrepareWaveformDataToTransfer(List<double> modifiedData, ValuesIndex valuesIndex)
        {
            // WriteSpecifier could not be formed if length of written data is less than length of data received from server.
            // In such case the remaining received data will be considered as written data.

            var data = _waveformDataBuffer[(int)valuesIndex]?.DataPoints;
            if (data == null || data.Count < modifiedData.Count)
            {
                return modifiedData;
            }

            var dataCount = data.Count;
            var modifiedDataCount = modifiedData.Count;
            if (dataCount == modifiedDataCount)
            {
                return modifiedData;
            }

            for (var i = modifiedDataCount; i < dataCount; ++i)
            {
                modifiedData.Add(data[i]);
            }

            // After padding, the buffer is replaced by the list being written, so a later layout
            // reapply uses the written values.
            _waveformDataBuffer[(int)valuesIndex].DataPoints = modifiedData;
            return modifiedData;
        }

        #endregion Graph manipulation

        /// <inheritdoc/>
        public override string ToString()
        {
            return _name;
        }

        /// <summary>
        /// An empty color text gives null without a warning. Text that WPF's ColorConverter
        /// rejects, or that doesn't convert to a Color, gives null with a warning.
        /// </summary>
        private Color? GetWaveformLineColor(WaveformT waveform)
        {
            if (string.IsNullOrEmpty(waveform.LineColor))
            {
                return null;
            }

            Color? lineColor;
            try
            {
                lineColor = ColorConverter.ConvertFromString(waveform.LineColor) as Color?;
            }
            catch (Exception)
            {
                lineColor = null;
            }

            if (!lineColor.HasValue)
            {
                Trace(TraceEventTypes.Warning,
                    "Invalid LineColor value recevied for waveform. Waveform:{0}, LineColor:{1}",
                   waveform, waveform.LineColor);
            }

            return lineColor;
        }

        /// <summary>
        /// One received array of doubles, already converted, together with the status code it
        /// arrived with.
        /// </summary>
        private class WaveformDataBuffer
        {
            public List<double> DataPoints { get; set; }

            public uFDI.Infrastructure.DeviceAccess.StatusCode StatusCode { get; set; }
        }

        #region Methods to Trace

        /// <summary>
        /// A null exception is ignored, so callbacks can pass their result without checking it
        /// first.
        /// </summary>
        private void TraceException(Exception exception)
        {
            if (exception == null)
            {
                return;
            }

            TraceError(exception.Message);
        }

        /// <summary>
        /// Every message is traced at warning level, passed as an argument with an empty format
        /// string.
        /// </summary>
        private void TraceError(string message)
        {
            Trace(TraceEventTypes.Warning, string.Empty, message);
        }

        #endregion Methods to Trace

        #region Entity to View Convertion Methods

        /// <summary>
        /// Copies the points into a new list of the interface type; a null list stays null, so
        /// views can tell "no points" from "empty".
        /// </summary>
        private IEnumerable<IWaveformCoordinateViewModel> GetDataCoardinatePoints(List<WaveformCoordinateViewModel> datPoints)
        {
            if (datPoints == null)
            {
                return null;
            }

            var newPoints = new List<IWaveformCoordinateViewModel>();
            foreach (var dataPoint in datPoints)
            {
                newPoints.Add(dataPoint);
            }

            return newPoints;
        }

        /// <summary>
        /// The same copy for element view models, used by the X and Y properties.
        /// </summary>
        private IEnumerable<IWaveformElementViewModel> GetDataElementPoints(List<WaveformElementViewModel> datPoints)
        {
            if (datPoints == null)
            {
                return null;
            }

            var newPoints = new List<IWaveformElementViewModel>();
            foreach (var dataPoint in datPoints)
            {
                newPoints.Add(dataPoint);
            }

            return newPoints;
        }

        #endregion
    }
}
