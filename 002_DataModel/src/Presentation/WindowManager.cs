/*
 * Opens and tracks the windows and dialogs that show a device menu or a single layout item,
 * keeping at most one registered window per node path in a dictionary. A request first checks that
 * dictionary. If no window is registered, the window factory is asked asynchronously for a window
 * or dialog, and a continuation then binds the new window to a device context: the caller's own
 * context when the edit contexts match, otherwise a newly created one. Menus are then filled from
 * a layout subscription and shown once their view model initializes, while other layout items get
 * their view built at once. Closing a window removes its entry, disposes its view and view model
 * and releases the device context reference it took.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using Fdi.Ui.DataModel;
using Fdi.Ui.ViewModel;
using Fdi.Ui.ViewModel.Layout;
using uFDI.Infrastructure.DeviceAccess;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui.Presentation
{
    using StatusCode = uFDI.Infrastructure.DeviceAccess.StatusCode;
    /// <summary>
    /// Each registered window is described by a WindowInfo that holds its node path, device window,
    /// view, view model and device context; all lookups go through the node path key.
    /// </summary>
    class WindowManager
    {
        /// <summary>
        /// Supplies the window and view factories, the dispatcher, tracing, message boxes, the UI
        /// enable flag and the unhandled-exception event that every method here relies on.
        /// </summary>
        readonly IUidRendererState _rendererState;

        /// <summary>
        /// An entry is added in the window-created continuations and removed only in WindowClosed,
        /// so a window whose layout is still loading already counts as open.
        /// </summary>
        readonly Dictionary<string, WindowInfo> _nodeToWindowInfoMap = new Dictionary<string, WindowInfo>();

        public WindowManager(IUidRendererState rendererState)
        {
            _rendererState = rendererState;
        }

        /// <summary>
        /// Returns before anything is shown: if a window for this node path is registered it is
        /// only activated, otherwise creation continues asynchronously in EddWindowCreated.
        /// </summary>
        public void OpenDetailsWindow(DeviceContext callerDeviceContext, MenuLayoutViewModelBase parentViewModel, MenuReferenceT menuReference, bool isModal)
        {
            if (_nodeToWindowInfoMap.ContainsKey(menuReference.NodePath))
            {
                _nodeToWindowInfoMap[menuReference.NodePath].DeviceWindow.Activate();
                return;
            }

            // The lambda carries the caller's context, parent view model and menu reference
            // through the asynchronous factory call.
            CreateEddWindow(callerDeviceContext.EditContext, isModal,
                newEddWindow => EddWindowCreated(newEddWindow, callerDeviceContext, parentViewModel, menuReference, isModal));

        }

        /// <summary>
        /// Disables the whole UI while the factory works, and restores the flag in the factory
        /// callback. The continuation receives either the new window or null after a failure, and a
        /// failure has already been reported to the user.
        /// </summary>
        void CreateEddWindow(IEditContext editContext, bool isModal, Action<IEddWindowBase> continuation)
        {
            IDeviceWindowFactory windowFactory = _rendererState.DeviceInstanceUiManager.WindowFactory;

            // The previous value is saved so that the restore does not enable a UI that was
            // already disabled before this call.
            bool wasEnabled = _rendererState.IsUiEnabled;

            _rendererState.IsUiEnabled = false;

            if (isModal)
            {
                // A modal request uses the factory's dialog Begin/End pair; the state object
                // passed is null.
                windowFactory.BeginCreateEddDialog(editContext, _rendererState.LayoutSettings, asyncResult =>
                {
                    // Without this try-catch block when an expception occurs UI becomes disabled.
                    IEddWindowBase newEddWindow;
                    try
                    {
                        // The flag is restored before the End call so that it comes back even when
                        // EndCreateEddDialog throws.
                        _rendererState.IsUiEnabled = wasEnabled;
                        newEddWindow = windowFactory.EndCreateEddDialog(asyncResult);
                    }
                    catch (Exception e)
                    {
                        TraceError("WindowFactory failed to create EDD dialog. " + e.Message);
                        newEddWindow = null;
                    }

                    // Reached both when End threw and when the factory returned null; either way
                    // the user sees one message box.
                    if (newEddWindow == null)
                    {
                        _rendererState.ShowMessageBox(MessageBoxKind.FailedToCreateEddWindow);
                        TraceError("WindowFactory failed to create EDD dialog.");
                    }

                    // The continuation runs even with null, so every continuation must return
                    // early on a null window.
                    continuation(newEddWindow);
                }, null);
            }
            else
            {
                // A non-modal request follows the same steps with the factory's window Begin/End
                // pair.
                windowFactory.BeginCreateEddWindow(editContext, _rendererState.LayoutSettings, asyncResult =>
                {
                    // Without this try-catch block when an expception occurs UI becomes disabled.
                    IEddWindowBase newEddWindow;
                    try
                    {
                        _rendererState.IsUiEnabled = wasEnabled;
                        newEddWindow = windowFactory.EndCreateEddWindow(asyncResult);
                    }
                    catch (Exception e)
                    {
                        TraceError("WindowFactory failed to create EDD window. " + e.Message);
                        newEddWindow = null;
                    }

                    if (newEddWindow == null)
                    {
                        _rendererState.ShowMessageBox(MessageBoxKind.FailedToCreateEddWindow);
                        TraceError("WindowFactory failed to create EDD window.");
                    }

                    continuation(newEddWindow);
                }, null);
            }
        }

        /// <summary>
        /// Registers the new window and attaches a device context to it. The layout subscription is
        /// then started directly, or only after a dedicated device context has been created.
        /// </summary>
        void EddWindowCreated(IEddWindowBase newEddWindow, DeviceContext callerDeviceContext, MenuLayoutViewModelBase parentViewModel, MenuReferenceT menuReference, bool isModal)
        {
            if (newEddWindow == null)
            {
                return;
            }

            // True when the factory gave the window its own edit context; the flag is later passed
            // to Show or ShowDialog.
            bool hasDedicatedDeviceContext = callerDeviceContext.EditContext != newEddWindow.EditContext;
            WindowInfo windowInfo = new WindowInfo(menuReference.NodePath, isModal, newEddWindow, hasDedicatedDeviceContext);

            // Review counts only when it was both specified and set on the menu reference.
            bool reviewQualifierOfMenu = menuReference.ReviewSpecified && menuReference.Review;

            // The Closed handler is attached before registration, so closing the window at any
            // later stage removes the entry and frees its resources.
            newEddWindow.Closed += (sender, args) => WindowClosed(windowInfo);

            // Dictionary.Add throws on a duplicate key; OpenDetailsWindow checked for the key
            // before starting creation.
            _nodeToWindowInfoMap.Add(windowInfo.NodePath, windowInfo);

            //Create the layout view model.
            UidLayoutContext layoutContext = new UidLayoutContext(0, windowInfo.IsModal, false, false, parentViewModel.LayoutContext.IsMethodUi);
            // With a shared edit context the caller's device context is reused and gets one more
            // reference, which WindowClosed releases.
            if (newEddWindow.EditContext == callerDeviceContext.EditContext)
            {
                SubscribeForWindowLayout(windowInfo, parentViewModel, callerDeviceContext, layoutContext, reviewQualifierOfMenu);
                windowInfo.DeviceContext = callerDeviceContext;
                callerDeviceContext.AddReference();
            }
            else
            {
                // The DeviceContext object is not kept here; its completion callback hands it, or
                // an exception, to OnNewDeviceContextCreated.
                new DeviceContext(_rendererState, newEddWindow.EditContext, (deviceContext, ex) => OnNewDeviceContextCreated(ex, windowInfo, reviewQualifierOfMenu, parentViewModel, deviceContext, layoutContext));
            }
        }

        /// <summary>
        /// A reference is added and stored only on success. A failed creation leaves DeviceContext
        /// null on the WindowInfo, so WindowClosed has nothing to release.
        /// </summary>
        void OnNewDeviceContextCreated(Exception ex, WindowInfo windowInfo, bool reviewQualifierOfMenu, MenuLayoutViewModelBase parentViewModel, DeviceContext deviceContextForNewWindow, UidLayoutContext layoutContext)
        {
            if (ex != null)
            {
                TraceError("New device context for window could not be created" + ex);
            }
            else
            {
                windowInfo.DeviceContext = deviceContextForNewWindow;
                deviceContextForNewWindow.AddReference();
            }

            SubscribeForWindowLayout(windowInfo, parentViewModel, deviceContextForNewWindow, layoutContext, reviewQualifierOfMenu);
        }

        /// <summary>
        /// The callback may fire many times for the node path: the first accepted layout builds the
        /// view model and view, and later ones update that view model in place.
        /// </summary>
        void SubscribeForWindowLayout(WindowInfo windowInfo, MenuLayoutViewModelBase parentViewModel, DeviceContext deviceContextForNewWindow, UidLayoutContext layoutContext, bool reviewQaulifierOfMenu)
        {
            // The local is assigned before the lambda captures it, which C# definite assignment
            // requires; the lambda passes the handle on to the view model it creates.
            uint layoutSubscriptionHandle = 0;
            layoutSubscriptionHandle = deviceContextForNewWindow.LayoutSubscriptionManager.Subscribe(windowInfo.NodePath, (statusCode, layout) =>
            {
                TraceInfo("Received layout update for window " + windowInfo.NodePath);

                switch (statusCode)
                {
                    case StatusCode.Good:
                    case StatusCode.GoodCheckNextLayout:
                    case StatusCode.UserPreferences:
                    case StatusCode.GoodUpdateAttributes:
                    case StatusCode.GoodUpdateNameAndAttributes:
                        // A null ViewModel means no accepted layout has arrived yet for this
                        // window.
                        if (windowInfo.ViewModel == null)
                        {
                            CreateLayoutViewAndShowWindow(windowInfo, parentViewModel, deviceContextForNewWindow, layoutContext, layout,
                                reviewQaulifierOfMenu, layoutSubscriptionHandle);
                        }
                        else
                        {
                            windowInfo.ViewModel.UpdateLayoutAndRaiseLayoutUpdatedEvent(layout);
                        }

                        break;

                    // An uncertain initial value is ignored, and the window waits for the next
                    // update.
                    case StatusCode.UncertainInitialValue:
                        break;

                    // Post-edit and exit actions are switched off before closing, so an
                    // invalidated menu closes without running them.
                    case StatusCode.GoodMenuInvalidated:
                        TraceInfo("Closing window because it became invalid. NodePath=" + windowInfo.NodePath);

                        if (windowInfo.ViewModel is MenuLayoutViewModelBase)
                        {
                            ((MenuLayoutViewModelBase)windowInfo.ViewModel).InvokePostEditActions = false;
                            ((MenuLayoutViewModelBase)windowInfo.ViewModel).InvokeExitActions = false;
                        }

                        windowInfo.DeviceWindow.BeginClose(result => OnWindoCloseCompletion(result, windowInfo), null);
                        break;

                    // Any other status closes the window in the same way, then traces the status
                    // and raises a non-terminating InvalidMenuLayout exception event.
                    default:

                        if (windowInfo.ViewModel is MenuLayoutViewModelBase)
                        {
                            ((MenuLayoutViewModelBase)windowInfo.ViewModel).InvokePostEditActions = false;
                            ((MenuLayoutViewModelBase)windowInfo.ViewModel).InvokeExitActions = false;
                        }

                        windowInfo.DeviceWindow.BeginClose(result => OnWindoCloseCompletion(result, windowInfo), null);
                        TraceError("Received layout update for " + windowInfo.NodePath + " with following status code: " + statusCode);
                        RaiseUnhandledException(UiEngineErrorCode.InvalidMenuLayout, null, false);
                        break;
                }
            });
        }

        /// <summary>
        /// Builds the view model and view for the first layout. In a table context a TableViewModel
        /// is used, otherwise a MenuLayoutViewModel. Showing waits for the view model's
        /// asynchronous initialization.
        /// </summary>
        void CreateLayoutViewAndShowWindow(WindowInfo windowInfo, MenuLayoutViewModelBase parentViewModel, DeviceContext deviceContextForNewWindow, UidLayoutContext layoutContext, MenuT layout, bool reviewQaulifierOfMenu, uint layoutSubscriptionHandle)
        {
            TraceInfo("Creating view model and view for " + windowInfo.NodePath);

            if (layoutContext.IsTable)
            {
                // A style mismatch is only traced; the layout is still treated as a table.
                if (layout.StyleSpecified && layout.Style != MenuStyleT.Table)
                {
                    TraceError(string.Format("Invalid layout style '{0}' in the current context. Forcing layout style to {1}", layout.Style, MenuStyleT.Table));
                }

                TableViewModel tableViewModel = new TableViewModel(_rendererState, deviceContextForNewWindow, layoutContext, parentViewModel, layout,
                    reviewQaulifierOfMenu, layoutSubscriptionHandle, true, true, true);
                // For tables the view model is stored before the view is created, so a failed view
                // still leaves it on the WindowInfo for disposal when the window closes.
                windowInfo.ViewModel = tableViewModel;

                windowInfo.View = _rendererState.ViewFactory.CreateUidTableView(tableViewModel);
                if (windowInfo.View == null)
                {
                    TraceError("Failed to create view for menu item " + tableViewModel.NodePath);
                    windowInfo.DeviceWindow.BeginClose(result => OnWindoCloseCompletion(result, windowInfo), null);
                    return;
                }

                ((IMenuItemViewModel)tableViewModel).InitializeUsage(succeded => LayoutViewModelInitializationCompleted(windowInfo, tableViewModel, succeded));
            }
            else
            {
                MenuLayoutViewModel layoutViewModel = new MenuLayoutViewModel(_rendererState, deviceContextForNewWindow, layoutContext, parentViewModel, layout, reviewQaulifierOfMenu, layoutSubscriptionHandle);

                FrameworkElement layoutView = _rendererState.ViewFactory.CreateUidLayoutView(layoutViewModel);
                // A null view closes the window before the view model is stored on the WindowInfo.
                if (layoutView == null)
                {
                    TraceError("Failed to create view for menu item " + layoutViewModel.NodePath);
                    windowInfo.DeviceWindow.BeginClose(result => OnWindoCloseCompletion(result, windowInfo), null);
                    return;
                }

                windowInfo.ViewModel = layoutViewModel;
                windowInfo.View = layoutView;

                // The window is shown only after InitializeMenu reports success.
                layoutViewModel.InitializeMenu(succeded => LayoutViewModelInitializationCompleted(windowInfo, layoutViewModel, succeded));
            }
        }

        /// <summary>
        /// Posts the decision to the renderer's dispatcher. By the time it runs, CloseAllWindows
        /// may have marked the window as closing.
        /// </summary>
        void LayoutViewModelInitializationCompleted(WindowInfo windowInfo, MenuLayoutViewModelBase menuLayoutViewModel, bool succeded)
        {
            _rendererState.Dispatcher.BeginInvoke(new Action(() =>
            {
                // IsClosing is set only by CloseAllWindows; such a window is neither shown nor
                // closed again here.
                if (windowInfo.IsClosing)
                {
                    return;
                }

                if (!succeded)
                {
                    // The menu label is quoted in the failure message before the window is closed.
                    _rendererState.ShowMessageBox(MessageBoxKind.FailedToInitializeMenu, "'" + menuLayoutViewModel.Label + "'");
                    windowInfo.DeviceWindow.BeginClose(result => OnWindoCloseCompletion(result, windowInfo), null);
                }
                else
                {
                    DisplayWindow(windowInfo, menuLayoutViewModel);
                }
            }));
        }

        /// <summary>
        /// Does nothing unless the device window is an IEddWindowBase. Cancelling the window
        /// switches off the view model's post-edit actions. A dialog is shown with ShowDialog, and
        /// any other window is cast to IEddWindow and shown with Show.
        /// </summary>
        void DisplayWindow(WindowInfo windowInfo, MenuLayoutViewModelBase menuLayoutViewModel)
        {
            IEddWindowBase eddWindow = windowInfo.DeviceWindow as IEddWindowBase;
            if (eddWindow != null)
            {
                eddWindow.Cancelled += (sender, args) =>
                {
                    menuLayoutViewModel.InvokePostEditActions = false;
                };

                // A window without a view is closed instead of shown.
                if (windowInfo.View == null)
                {
                    windowInfo.DeviceWindow.BeginClose(result => OnWindoCloseCompletion(result, windowInfo), null);
                    return;
                }

                IEddDialog eddDialog = windowInfo.DeviceWindow as IEddDialog;
                if (eddDialog != null)
                {
                    TraceInfo("About to show new dialog for " + windowInfo.NodePath);
                    // The view and the dedicated-context flag are handed to the dialog; the last
                    // argument is null.
                    eddDialog.ShowDialog(windowInfo.View, windowInfo.HasDedicatedDeviceContext, null);
                }
                else
                {
                    TraceInfo("About to show new window for " + windowInfo.NodePath);
                    ((IEddWindow)windowInfo.DeviceWindow).Show(windowInfo.View, windowInfo.HasDedicatedDeviceContext);
                }
            }
        }

        /// <summary>
        /// Finishes BeginClose on the dispatcher. Failures of EndClose are traced and not rethrown,
        /// so one bad close does not stop the others.
        /// </summary>
        void OnWindoCloseCompletion(IAsyncResult asyncResult, WindowInfo windowInfo)
        {
            _rendererState.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    windowInfo.DeviceWindow.EndClose(asyncResult);
                }
                catch (Exception ex)
                {
                    TraceError("Excpetion occured during eddwindow closing. " +
                        "nodepath of eddwindow: " + windowInfo.NodePath + ". Expection:" + ex);
                }
            }));
        }

        /// <summary>
        /// Runs from the window's Closed event. The entry is removed first, so the same node path
        /// can be opened again at once.
        /// </summary>
        void WindowClosed(WindowInfo windowInfo)
        {
            _nodeToWindowInfoMap.Remove(windowInfo.NodePath);
            // The view and view model are disposed before the device context reference is
            // released.
            CleanupLayoutViewModelAndView(windowInfo);

            if (windowInfo.DeviceContext != null)
            {
                windowInfo.DeviceContext.ReleaseReference();
            }

            // Unsubscribing stops a later Disposed event of the source item view model from trying
            // to close this already closed window.
            if (windowInfo.SingleLayoutItemViewModel != null)
            {
                windowInfo.SingleLayoutItemViewModel.Disposed -= windowInfo.SingleLayoutItemViewModelDisposedEventHandler;
                windowInfo.SingleLayoutItemViewModel = null;
                windowInfo.SingleLayoutItemViewModelDisposedEventHandler = null;
            }

            // The WindowInfo itself is disposed last, after all its members were detached.
            windowInfo.Dispose();
        }

        /// <summary>
        /// Disposes the view and then the view model, each in its own try block, so a failing view
        /// still lets the view model be disposed.
        /// </summary>
        void CleanupLayoutViewModelAndView(WindowInfo windowInfo)
        {
            if (windowInfo.View != null)
            {
                // This disables all content within the view. Main purpose is to prevent
                // various weirdness that happens when the DD writer updates a measurand while
                // its view is cleaning itself up.
                windowInfo.View.IsEnabled = false;
            }

            // Only views that implement IDisposable are disposed; any other view is simply left
            // disabled.
            try
            {
                IDisposable disposableView = windowInfo.View as IDisposable;
                if (disposableView != null)
                {
                    disposableView.Dispose();
                }
            }
            catch (Exception disposeViewException)
            {
                TraceError("Failed to dispose layout view: " + disposeViewException);
            }

            try
            {
                if (windowInfo.ViewModel != null)
                {
                    windowInfo.ViewModel.Dispose();
                }
            }
            catch (Exception disposeViewModelException)
            {
                TraceError("Failed to dispose layout view model: " + disposeViewModelException);
            }
        }

        /// <summary>
        /// Opens a window for one layout item. A null or empty node path does nothing, and an open
        /// window for that path is only activated.
        /// </summary>
        public void OpenSingleLayoutItemWindow(SingleLayoutItemViewModel singleLayoutItemViewModel, DeviceContext callerDeviceContext, MenuLayoutViewModelBase parentViewModel)
        {
            object layoutItem = singleLayoutItemViewModel.LayoutItem;
            string nodePath = SingleLayoutItemWindowViewModel.GetNodePath(layoutItem);

            if (string.IsNullOrEmpty(nodePath))
            {
                return;
            }

            // Check if there exists a window with the current node path.
            if (_nodeToWindowInfoMap.ContainsKey(nodePath))
            {
                //Bring opened window to the front
                _nodeToWindowInfoMap[nodePath].DeviceWindow.Activate();
                return;
            }

            // The item view model decides whether a dialog or a plain window is requested.
            CreateEddWindow(callerDeviceContext.EditContext, singleLayoutItemViewModel.IsModal,
                eddWindow => EddWindowForSingleLayoutCreated(eddWindow, callerDeviceContext, parentViewModel, singleLayoutItemViewModel, nodePath));
        }

        /// <summary>
        /// Follows the same steps as EddWindowCreated, except that with a shared edit context the
        /// device context is stored and referenced before any view is built.
        /// </summary>
        void EddWindowForSingleLayoutCreated(IEddWindowBase window, DeviceContext callerDeviceContext, MenuLayoutViewModelBase parentViewModel, SingleLayoutItemViewModel singleLayoutItemViewModel, string nodePath)
        {
            if (window == null)
            {
                return;
            }

            bool hasDedicatedDeviceContext = callerDeviceContext.EditContext != window.EditContext;
            WindowInfo windowInfo = new WindowInfo(nodePath, singleLayoutItemViewModel.IsModal, window, hasDedicatedDeviceContext);

            // As before, the Closed handler is in place before the entry is registered.
            window.Closed += (sender, args) => WindowClosed(windowInfo);
            _nodeToWindowInfoMap.Add(windowInfo.NodePath, windowInfo);

            //Create the layout view model.
            if (window.EditContext == callerDeviceContext.EditContext)
            {
                windowInfo.DeviceContext = callerDeviceContext;
                windowInfo.DeviceContext.AddReference();

                CreateViewModelAndViewForLayoutItemAndShowWindow(callerDeviceContext, parentViewModel, singleLayoutItemViewModel, windowInfo);
            }
            else
            {
                // The new context arrives through the callback; creation failures are handled in
                // OnNewDeviceContextForSingleLayoutWindowCreated.
                new DeviceContext(_rendererState, window.EditContext, (deviceContext, ex) => OnNewDeviceContextForSingleLayoutWindowCreated(ex, singleLayoutItemViewModel, windowInfo, parentViewModel, deviceContext));
            }
        }

        /// <summary>
        /// Stores and references the new context only on success, then builds the item's view in
        /// either case.
        /// </summary>
        void OnNewDeviceContextForSingleLayoutWindowCreated(Exception ex, SingleLayoutItemViewModel singleLayoutItemViewModel, WindowInfo windowInfo, MenuLayoutViewModelBase parentMenuLayoutViewModel, DeviceContext deviceContextForNewWindow)
        {
            if (ex != null)
            {
                TraceError("New device context for window could not be created" + ex);
            }
            else
            {
                windowInfo.DeviceContext = deviceContextForNewWindow;
                deviceContextForNewWindow.AddReference();
            }

            CreateViewModelAndViewForLayoutItemAndShowWindow(deviceContextForNewWindow, parentMenuLayoutViewModel, singleLayoutItemViewModel, windowInfo);
        }

        /// <summary>
        /// A menu or menu reference goes through the same layout subscription as a details window.
        /// Any other item gets a SingleLayoutItemWindowViewModel and a view at once.
        /// </summary>
        void CreateViewModelAndViewForLayoutItemAndShowWindow(DeviceContext deviceContextForNewWindow, MenuLayoutViewModelBase parentMenuLayoutViewModel, SingleLayoutItemViewModel singleLayoutItemViewModel, WindowInfo windowInfo)
        {
            // Item menu, menu reference
            object layoutItem = singleLayoutItemViewModel.LayoutItem;
            if (layoutItem is MenuT || layoutItem is MenuReferenceT)
            {
                // Compared with the details window, the fourth constructor argument here is true;
                // it is the position the other branch fills from the parent's IsTable.
                UidLayoutContext layoutContext = new UidLayoutContext(0, windowInfo.IsModal, false, true, parentMenuLayoutViewModel.LayoutContext.IsMethodUi);
                // The review qualifier exists only on a MenuReferenceT; a MenuT always yields
                // false.
                bool reviewQualifierOfMenu = layoutItem is MenuReferenceT && ((MenuReferenceT)layoutItem).ReviewSpecified && ((MenuReferenceT)layoutItem).Review;

                SubscribeForWindowLayout(windowInfo, parentMenuLayoutViewModel, deviceContextForNewWindow, layoutContext, reviewQualifierOfMenu);
            }

            // Other types of layout items: command, unit menu, wao, variable
            else
            {
                // Copies the parent's context values, apart from the second argument, which is
                // forced to true.
                UidLayoutContext layoutContext = new UidLayoutContext(
                    parentMenuLayoutViewModel.LayoutContext.GroupNesting,
                    true,
                    parentMenuLayoutViewModel.LayoutContext.IsPage,
                    parentMenuLayoutViewModel.LayoutContext.IsTable,
                    parentMenuLayoutViewModel.LayoutContext.IsMethodUi);
                SingleLayoutItemWindowViewModel singleLayoutItemWindowViewModel = new SingleLayoutItemWindowViewModel(layoutItem,
                    deviceContextForNewWindow, parentMenuLayoutViewModel, layoutContext, _rendererState);

                FrameworkElement layoutItemView = _rendererState.ViewFactory.CreateSingleLayoutItemWindowView(singleLayoutItemWindowViewModel);
                if (layoutItemView == null)
                {
                    TraceError("Failed to create view for layut item " + singleLayoutItemWindowViewModel.NodePath);
                    windowInfo.DeviceWindow.BeginClose(result => OnWindoCloseCompletion(result, windowInfo), null);
                    return;
                }

                // The stored View is the device window itself when it is a FrameworkElement, so
                // EnableAllWindows and cleanup act on the whole window; the item view created
                // above is not stored.
                windowInfo.View = windowInfo.DeviceWindow as FrameworkElement;
                windowInfo.ViewModel = singleLayoutItemWindowViewModel;
                windowInfo.SingleLayoutItemViewModel = singleLayoutItemViewModel;
                // The handler is stored on the WindowInfo so that WindowClosed can detach exactly
                // this delegate.
                windowInfo.SingleLayoutItemViewModelDisposedEventHandler = (sender, args) => OnSingleLayoutItemWindowViewModelDisposed(windowInfo);
                singleLayoutItemViewModel.Disposed += windowInfo.SingleLayoutItemViewModelDisposedEventHandler;

                // This branch always shows a dialog, whatever IsModal says about the item.
                IEddDialog eddDialog = windowInfo.DeviceWindow as IEddDialog;

                TraceInfo("About to show new dialog for " + windowInfo.NodePath);
                eddDialog.ShowDialog(layoutItemView, windowInfo.HasDedicatedDeviceContext, null);
            }
        }

        /// <summary>
        /// Closes the window when the item view model it shows is disposed elsewhere.
        /// </summary>
        void OnSingleLayoutItemWindowViewModelDisposed(WindowInfo windowInfo)
        {
            windowInfo.DeviceWindow.BeginClose(result => OnWindoCloseCompletion(result, windowInfo), null);
        }

        /// <summary>
        /// Returns null for a node path with no registered window instead of throwing.
        /// </summary>
        public WindowInfo this[string nodePath]
        {
            get
            {
                if (!_nodeToWindowInfoMap.ContainsKey(nodePath))
                {
                    return null;
                }

                return _nodeToWindowInfoMap[nodePath];
            }
        }

        /// <summary>
        /// Sets IsEnabled on every registered window that has a view; null entries and entries
        /// without a view are skipped.
        /// </summary>
        internal void EnableAllWindows(bool enable)
        {
            var windowInfoList = _nodeToWindowInfoMap.Values;
            foreach (var windowInfo in windowInfoList)
            {
                if (windowInfo != null && windowInfo.View != null)
                {
                    windowInfo.View.IsEnabled = enable;
                }
            }
        }

        /// <summary>
        /// The entries are copied with ToList first, because a close that finishes at once raises
        /// Closed, and WindowClosed then removes entries from the dictionary. Enumerating a
        /// dictionary while it changes throws. IsClosing keeps a pending initialization from
        /// showing the window afterwards.
        /// </summary>
        public void CloseAllWindows()
        {
            _nodeToWindowInfoMap.Values.Where(wi => wi.DeviceWindow != null).ToList().ForEach(eddWindow =>
            {
                eddWindow.IsClosing = true;
                eddWindow.DeviceWindow.BeginClose(result => OnWindoCloseCompletion(result, eddWindow), null);
            });
        }

        /// <summary>
        /// Wraps the error code, and the inner exception when there is one, in a UiEngineException
        /// and raises it through the renderer state.
        /// </summary>
        void RaiseUnhandledException(UiEngineErrorCode errorCode, Exception ex, bool isTerminating)
        {
            if (ex != null)
            {
                _rendererState.RaiseUnhandledExceptionEvent(_rendererState, new UnhandledExceptionEventArgs(new UiEngineException(errorCode, ex), isTerminating));
            }
            else
            {
                _rendererState.RaiseUnhandledExceptionEvent(_rendererState, new UnhandledExceptionEventArgs(new UiEngineException(errorCode), isTerminating));
            }
        }

        /// <summary>
        /// Tracing is skipped when no trace is set on the renderer state.
        /// </summary>
        void TraceError(string message)
        {
            if (_rendererState.Trace != null)
            {
                _rendererState.Trace.TraceEvent(TraceEventTypes.Error, string.Empty, message);
            }
        }

        /// <summary>
        /// Same as TraceError, but at information level.
        /// </summary>
        void TraceInfo(string message)
        {
            if (_rendererState.Trace != null)
            {
                _rendererState.Trace.TraceEvent(TraceEventTypes.Information, string.Empty, message);
            }
        }
    }
}
