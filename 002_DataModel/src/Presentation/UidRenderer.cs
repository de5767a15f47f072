/*
 * Hosts a device user interface as a WPF content control. It asynchronously creates a
 * DeviceContext, subscribes to the root layout at the given node path, and builds a side-tree root
 * menu, a table, or a plain layout view model and view from the first good layout update. Later
 * layout updates go to whichever root view model exists, and InitializationCompletedEvent reports
 * success or a UiEngineException. The IUidRendererState members open child layouts, details
 * windows and message boxes; they share the current layout view model, the WindowManager and a
 * cache of MenuActionControllers. Closing runs BeginClose, then a dispatcher-queued teardown that
 * waits for the DeviceContext to uninitialize, then EndClose off the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using uFDI.Infrastructure.Frame;
using uFDI.Infrastructure.Dtm.Ui;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Fdi.Ui.Common.Utilities;
using Fdi.Ui.DataModel;
using Fdi.Ui.View;
using uFDI.Infrastructure.DeviceAccess;
using Fdi.Ui.ViewModel;
using Fdi.Ui.ViewModel.Layout;

namespace Fdi.Ui.Presentation
{
    using StatusCode = uFDI.Infrastructure.DeviceAccess.StatusCode;
    /// <summary>
    /// See <see cref="IUidRenderer"/> docuementation
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    internal sealed class UidRenderer : ContentControl, IUidRenderer, IUidRendererState, IStatusUi, INotifyPropertyChanged
    {
        /// <summary>
        /// Passed to the DeviceContext and to the side-tree RootMenuViewModel.
        /// </summary>
        private IEditContext _editContext;
        private readonly UidLayoutSettings _layoutSettings;
        private readonly ViewsFactory _viewFactory;
        private readonly string _nodePath;
        private readonly DeviceInstanceUiManager _deviceInstanceUiManager;
        private readonly WindowManager _windowManager;
        private readonly UidSettings _uidSettings;
        /// <summary>
        /// Forces the plain layout path in CreateRootLayoutView, is passed to every
        /// UidLayoutContext and seeds _isModal.
        /// </summary>
        private readonly bool _isMenuDisplay;
        private readonly bool _validateUidInput;

        private bool _isModal;
        private DeviceContext _deviceContext;
        private bool _specialist;
        /// <summary>
        /// Handle from the root layout subscription, handed to the root view models built from it.
        /// </summary>
        private uint _rootLayoutSubscriptionHandle;
        private RootMenuViewModel _rootMenuViewModel;
        private FrameworkElement _rootMenuView;
        private MenuLayoutViewModelBase _menuLayoutViewModel;
        private FrameworkElement _layoutView;
        /// <summary>
        /// Latest good layout that arrived while the first root view was still being built. Only
        /// the last one is kept, and it is applied once creation succeeds.
        /// </summary>
        private MenuT _pendingLayoutUpdate;

        /// <summary>
        /// _initializing is true from the first good layout update until CreateRootLayoutView
        /// reports back. _isInitialized is set when that creation ends, even if it failed.
        /// </summary>
        private bool _initializing;
        private bool _isInitialized;
        /// <summary>
        /// _isCloseRequested blocks a second BeginClose. _uiClosed is set only after the close
        /// continuation ran, and it makes a late DeviceContext be released at once.
        /// </summary>
        private bool _isCloseRequested;
        private bool _uiClosed;
        private bool _isUiEnabled = true;

        /// <summary>
        /// One controller per node path and DeviceContext instance, created on demand by
        /// GetMenuActionController.
        /// </summary>
        private readonly Dictionary<MenuActionControllerKey, MenuActionController> _menuActionControllers =
            new Dictionary<MenuActionControllerKey, MenuActionController>();
        /// <summary>
        /// Raised for a null settings change argument and by RaiseUnhandledExceptionEvent.
        /// </summary>
        public event UnhandledExceptionEventHandler UnhandledException;

        public UidRenderer(string nodePath,
                           IEditContext editContext,
                           DeviceInstanceUiManager deviceInstanceUiManager,
                           ITrace trace,
                           bool isMenuDisplay,
                           TraceEventTypes traceLevel = TraceEventTypes.Warning,
                           Context context = Context.Operator,
                           RegionInfo currentCountry = null,
                           CultureInfo currentCulture = null,
                           ViewsFactory customViewFactory = null,
                           UidSettings uidSettings = null,
                           bool skipInitialization = false)
        {
            _nodePath = nodePath;
            _deviceInstanceUiManager = deviceInstanceUiManager;
            Trace = trace;
            TraceLevel = traceLevel;
            Context = context;
            // Without explicit values, both country and culture come from the current thread's UI
            // culture, the country through its LCID.
            CurrentCountry = currentCountry ?? new RegionInfo(Thread.CurrentThread.CurrentUICulture.LCID);
            CurrentCulture = currentCulture ?? Thread.CurrentThread.CurrentUICulture;

            ViewsFactory viewsFactory = customViewFactory ?? deviceInstanceUiManager.DefaultViewFactory;

            // Views are created through an exception-catching wrapper that traces to Trace, while
            // localized resources are looked up with the unwrapped factory.
            _viewFactory = new ExceptionSafeViewsFactory(viewsFactory, Trace);
            // The resource lookup reads the culture back from HostCultureInfo.HostCulture, so it
            // must be assigned first.
            HostCultureInfo.HostCulture = CurrentCulture;
            LocalizedResources = LocalizedResourcesRespository.GetLocalizedResources(viewsFactory, HostCultureInfo.HostCulture);

            _editContext = editContext;
            _uidSettings = uidSettings;
            // Without settings the renderer uses HART layout settings, specialist mode and input
            // validation. With settings, only a null LayoutSettings falls back to HART.
            if (_uidSettings != null)
            {
                _layoutSettings = _uidSettings.LayoutSettings ?? UidLayoutSettings.HartLayoutSettings;
                _validateUidInput = _uidSettings.ValidateUidInput;
                _specialist = _uidSettings.Specialist;
                // This subscription is removed again in CloseUidRenderer.
                _uidSettings.PropertyChanged += OnUidSettingPropertyChanged;
            }
            else
            {
                _layoutSettings = UidLayoutSettings.HartLayoutSettings;
                _specialist = true;
                _validateUidInput = true;
            }

            _isInitialized = false;
            _initializing = false;
            _menuLayoutViewModel = null;
            _layoutView = null;
            _isMenuDisplay = isMenuDisplay;
            // A menu display always starts modal; CreateRootLayoutViewModelAndView can switch
            // modality on but never off.
            _isModal = isMenuDisplay;
            _windowManager = new WindowManager(this);

            // With skipInitialization no DeviceContext or layout subscription is created, so no
            // root view is ever built from a layout update.
            if (!skipInitialization)
            {
                _deviceContext = null;
                // The context reports itself through OnDeviceContextCreated. Only the instance
                // delivered to that callback is stored, not the object created here.
                new DeviceContext(this, editContext, OnDeviceContextCreated);
            }
        }

        /// <summary>
        /// Callback for DeviceContext creation. On failure the exception goes straight to
        /// InitializationCompletedEvent. On success the renderer takes a reference and subscribes
        /// to root layout updates for _nodePath, which drives OnRootLayoutUpdate. If the UI already
        /// closed, the context is not kept: one reference is taken and at once released.
        /// </summary>
        private void OnDeviceContextCreated(DeviceContext deviceContext, Exception ex)
        {
            if (_uiClosed && ex == null)
            {
                deviceContext.AddReference();
                deviceContext.ReleaseReference();
            }
            else if (ex != null)
            {
                RaiseInitializationCompletedEvent(this, new InitializationCompletedEventArgs(ex));
            }
            else
            {
                deviceContext.AddReference();
                _deviceContext = deviceContext;
                // The handle is kept so root view models can share the same subscription.
                _rootLayoutSubscriptionHandle = _deviceContext.LayoutSubscriptionManager.Subscribe(_nodePath, OnRootLayoutUpdate);
            }
        }


        public FrameworkElement MenuTreeView
        {
            get
            {
                // Throws when read off the renderer's dispatcher thread. The view is only set for
                // the side-tree root menu style, and it is exposed here rather than placed in
                // Content.
                Dispatcher.VerifyAccess();
                return _rootMenuView;
            }
        }

        public bool IsModal
        {
            get
            {
                return _isModal;
            }
        }

        public TraceEventTypes TraceLevel { get; set; }

        /// <summary>
        /// Optional target of the IStatusUi forwarding members below.
        /// </summary>
        public IStatusUi StatusUi { get; set; }

        public IRootMenuViewModel RootMenuViewModel
        {
            get
            {
                return _rootMenuViewModel;
            }
        }

        public ILayoutViewModelBase LayoutViewModel
        {
            get
            {
                return _menuLayoutViewModel;
            }
        }

        /// <summary>
        /// Starts closing and returns an async result to pass to EndClose. Must be called on the UI
        /// thread, and only once per instance: a second call throws even after the first close has
        /// finished.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope",
            Justification = "AsyncResult is disposed by client code.")]
        public IAsyncResult BeginClose(bool uiCancelled, AsyncCallback callback, object asyncState)
        {
            Dispatcher.VerifyAccess();
            if (_isCloseRequested)
            {
                // We cannot start another closing sequence, or there are potential race conditions.
                throw new InvalidOperationException("Uidrender instance is already disposed or another closing sequence is already in proggress");
            }
            _isCloseRequested = true;
            if (_menuLayoutViewModel != null)
            {
                // A cancelled close tells the current layout view model not to run its post-edit
                // actions.
                _menuLayoutViewModel.InvokePostEditActions = !uiCancelled;
            }
            var asyncResult = new ManualAsyncResult<bool>(callback, asyncState);
            // The teardown is queued rather than run inline, so it happens on a later dispatcher
            // turn. The returned result completes only when the DeviceContext has uninitialized.
            Dispatcher.BeginInvoke(new Action(() => CloseUidRenderer(asyncResult)));
            return asyncResult;
        }

        /// <summary>
        /// Adapts the continuation-based close to the async result. Success reports true; an
        /// exception thrown during the synchronous part is traced and reported as a failure.
        /// </summary>
        private void CloseUidRenderer(ManualAsyncResult<bool> asyncResult)
        {
            try
            {
                CloseUidRenderer(
                    () =>
                        {
                            asyncResult.ReportCompletion(true);
                        });
            }
            catch (Exception ex)
            {
                TraceError("Failed to close uidrender. Exception: " + ex.Message);
                asyncResult.ReportFailure(ex);
            }
        }

        /// <summary>
        /// Tears down in order: child windows, embedded layout, root menu, settings subscription,
        /// then the DeviceContext reference. Without a context the continuation runs immediately;
        /// otherwise it runs only when the context raises Uninitialized after the release.
        /// </summary>
        private void CloseUidRenderer(Action continuation)
        {
            Action continuationCallback = () =>
                {
                    continuation();
                    // _uiClosed is set only after the continuation has run.
                    _uiClosed = true;
                };
            _windowManager.CloseAllWindows();
            DisposeLayoutViewModelAndView();
            DisposeRootMenuViewModelAndView();
            if (_uidSettings != null)
            {
                _uidSettings.PropertyChanged -= OnUidSettingPropertyChanged;
            }
            if (_deviceContext != null)
            {
                _deviceContext.Uninitialized += (s, a) => continuationCallback();
                _deviceContext.ReleaseReference();
            }
            else
            {
                continuationCallback();
            }
        }


        public void EndClose(IAsyncResult asyncResult)
        {
            // Only results created by BeginClose can be passed; any other IAsyncResult makes this
            // cast throw.
            var uidRendererAsyncResult = ((ManualAsyncResult<bool>)asyncResult);
            // Blocking the UI thread would stop the dispatcher from running the queued teardown
            // and the Uninitialized callback. Waiting there for an unfinished close is therefore
            // refused, but a completed result may be ended on any thread.
            if (!uidRendererAsyncResult.IsCompleted && Dispatcher.CheckAccess())
            {
                throw new InvalidOperationException("It is illegal to wait for the completion of a Uidrenderer closing sequence on UI thread.");
            }
            uidRendererAsyncResult.AsyncWaitHandle.WaitOne();
            var success = uidRendererAsyncResult.Result;
        }

        public Context Context { get; private set; }

        public ITrace Trace { get; private set; }

        public RegionInfo CurrentCountry { get; private set; }

        public CultureInfo CurrentCulture { get; private set; }


        public LocalizedResources LocalizedResources { get; private set; }

        ViewsFactory IUidRendererState.ViewFactory { get { return _viewFactory; } }

        DeviceInstanceUiManager IUidRendererState.DeviceInstanceUiManager { get { return _deviceInstanceUiManager; } }

        UidSettings IUidRendererState.UidSettings { get { return _uidSettings; } }

        UidLayoutSettings IUidRendererState.LayoutSettings { get { return _layoutSettings; } }

        bool IUidRendererState.Specialist { get { return _specialist; } }

        bool IUidRendererState.ValidateUidInput { get { return _validateUidInput; } }

        bool IUidRendererState.IsUiEnabled
        {
            get
            {
                return _isUiEnabled;
            }
            set
            {
                // Enabling or disabling applies to every window held by the WindowManager and to
                // this control itself.
                _isUiEnabled = value;
                _windowManager.EnableAllWindows(value);
                IsEnabled = value;
            }
        }

        void IUidRendererState.OpenDetailsWindow(DeviceContext callerDeviceContext,
                                                 MenuLayoutViewModelBase parentViewModel,
                                                 MenuReferenceT menuReference,
                                                 bool isModal)
        {
            // A request for the menu already shown in the embedded layout under the same parent is
            // ignored.
            if (_menuLayoutViewModel != null && _menuLayoutViewModel.Parent == parentViewModel &&
                _menuLayoutViewModel.NodePath == menuReference.NodePath)
            {
                // We may not mind, but this indicates a bondage because original menu is replaned from this.
                // We do nothing here.
                return;
            }

            _windowManager.OpenDetailsWindow(callerDeviceContext, parentViewModel, menuReference, isModal);
        }

        void IUidRendererState.OpenSingleLayoutItemWindow(SingleLayoutItemViewModel singleLayoutItemViewModel,
                                                          DeviceContext callerDeviceContext,
                                                          MenuLayoutViewModelBase parentViewModel)
        {
            _windowManager.OpenSingleLayoutItemWindow(singleLayoutItemViewModel, callerDeviceContext, parentViewModel);
        }

        /// <summary>
        /// Replaces the embedded layout with the referenced menu, or clears it when menuReference
        /// is null. If a window for that node path is already open, it is activated instead. The
        /// new content appears only after InitializeMenu reports success through
        /// LayoutViewModelInitializationCompleted.
        /// </summary>
        void IUidRendererState.DisplayWindow(MenuReferenceT menuReference,
                                             MenuLayoutViewModelBase parentMenuLayoutViewModel)
        {
            if (menuReference != null && _menuLayoutViewModel != null && _menuLayoutViewModel.Parent == parentMenuLayoutViewModel &&
                _menuLayoutViewModel.NodePath == menuReference.NodePath)
            {
                // We may not mind, but this indicates a bondage because original menu is replaned from this.
                // We do nothing here.
                return;
            }

            // The previous embedded layout is disposed before any of the branches below.
            DisposeLayoutViewModelAndView();

            if (menuReference == null)
            {
                _layoutView = null;
                _menuLayoutViewModel = null;
                Content = null;
                return;
            }

            // A window already open for the same node path is brought to the front instead of
            // embedding a second copy.
            WindowInfo wndInfo = _windowManager[menuReference.NodePath];
            if (wndInfo != null)
            {
                wndInfo.DeviceWindow.Activate();
                return;
            }

            var uidLayoutContext = new UidLayoutContext(0, false, false, false, _isMenuDisplay);

            var layoutViewModel = new MenuLayoutViewModel(this, _deviceContext, uidLayoutContext, parentMenuLayoutViewModel, menuReference);
            _menuLayoutViewModel = layoutViewModel;
            _layoutView = _viewFactory.CreateUidLayoutView(layoutViewModel);
            // A null view leaves Content empty and disposes the new view model at once.
            if (_layoutView == null)
            {
                TraceError("Failed to create view for menu item :." + _menuLayoutViewModel.NodePath);
                Content = null;
                DisposeLayoutViewModelAndView();
                return;
            }

            layoutViewModel.InitializeMenu(succeded => LayoutViewModelInitializationCompleted(layoutViewModel, succeded));
        }

        /// <summary>
        /// Completion of InitializeMenu for an embedded layout. Nothing happens if the layout was
        /// disposed in the meantime. A failure shows a FailedToInitializeMenu box with the quoted
        /// label and disposes the layout; success shows the prepared view.
        /// </summary>
        private void LayoutViewModelInitializationCompleted(MenuLayoutViewModel menuLayoutViewModel, bool succeded)
        {
            if (_menuLayoutViewModel == null)
            {
                return;
            }
            if (!succeded)
            {
                ((IUidRendererState)this).ShowMessageBox(MessageBoxKind.FailedToInitializeMenu,
                    "'" + menuLayoutViewModel.Label + "'");
                Content = null;
                DisposeLayoutViewModelAndView();
                return;
            }
            Content = _layoutView;
        }

        /// <summary>
        /// Shows a host message box modally. The call does not return until the host callback sets
        /// frame.Continue to false, while PushFrame keeps the dispatcher processing messages. If
        /// starting the box throws, no frame is pushed, since nothing would ever end it. Requires
        /// _deviceContext to be set.
        /// </summary>
        void IUidRendererState.ShowMessageBox(MessageBoxKind messageBoxKind, params object[] args)
        {
            var windowFactory = _deviceInstanceUiManager.WindowFactory;
            var frame = new DispatcherFrame();
            try
            {
                windowFactory.BeginShowMessageBox(
                    messageBoxKind,
                    MessageBoxImage.Hand,
                    MessageBoxButton.OK,
                    _deviceContext.EditContext,
                    args,
                    asyncResult =>
                    {
                        try
                        {
                            windowFactory.EndShowMessageBox(asyncResult);
                        }
                        catch (Exception ex)
                        {
                            TraceError("Host failed to show message box: " + ex.Message);
                        }
                        frame.Continue = false;
                    }, null);
            }
            catch (Exception ex)
            {
                TraceError("Host failed to show message box: " + ex.Message);
                return;
            }

            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Returns the cached controller for this node path and DeviceContext, or creates one whose
        /// parent is the parent layout view model's controller. Root layouts get no parent
        /// controller.
        /// </summary>
        MenuActionController IUidRendererState.GetMenuActionController(MenuLayoutViewModelBase menuLayoutViewModel, DeviceContext deviceContext)
        {
            var key = new MenuActionControllerKey(menuLayoutViewModel.NodePath, deviceContext);
            if (_menuActionControllers.ContainsKey(key))
            {
                return _menuActionControllers[key];
            }
            MenuActionController parentMenuActionController = (menuLayoutViewModel.Parent == null) ? null : menuLayoutViewModel.Parent.MenuActionController;
            var controller = new MenuActionController(deviceContext, this, parentMenuActionController);
            _menuActionControllers.Add(key, controller);
            return controller;
        }

        bool IUidRendererState.RemoveMenuActionController(string nodepath, DeviceContext deviceContext)
        {
            var key = new MenuActionControllerKey(nodepath, deviceContext);
            // Returns false when no controller was cached for that pair.
            return _menuActionControllers.ContainsKey(key) && _menuActionControllers.Remove(key);
        }

        /// <summary>
        /// Handles every root layout notification. Good statuses start the one-time root view
        /// creation or update the existing root view model, and UncertainInitialValue is ignored.
        /// Any other status disposes the embedded layout after initialization, or before it closes
        /// the renderer with FailedToGetLayout, including while creation is still running.
        /// </summary>
        void OnRootLayoutUpdate(StatusCode statusCode, MenuT updatedLayout)
        {
            switch (statusCode)
            {
                case StatusCode.Good:
                case StatusCode.GoodCascadeLayoutUpdate:
                case StatusCode.GoodCascadeDataOnly:
                case StatusCode.GoodMenuSkippedForSubscription:
                case StatusCode.GoodLayoutNotModifiedForSubscription:
                    // Updates during creation are parked: if updates A and then B arrive before
                    // creation ends, only B is applied afterwards.
                    if (_initializing)
                    {
                        _pendingLayoutUpdate = updatedLayout;
                        break;
                    }

                    if (!_isInitialized)
                    {
                        _initializing = true;

                        CreateRootLayoutView(updatedLayout, (bool succeded) =>
                            {
                                // A parked update is applied only on success and is discarded
                                // otherwise.
                                if (succeded && _pendingLayoutUpdate != null)
                                {
                                    UpdateRootMenuViewModel(_pendingLayoutUpdate);
                                }
                                // Flags are reset before the event is raised, so handlers and
                                // later updates see the finished state.
                                _isInitialized = true;
                                _initializing = false;
                                _pendingLayoutUpdate = null;

                                if (succeded)
                                {
                                    RaiseInitializationCompletedEvent(this, new InitializationCompletedEventArgs(null));
                                }
                                else
                                {
                                    // With neither a root menu view nor a layout view the failure
                                    // is FailedToCreateView; if a view exists, the menu's
                                    // initialization failed and is reported as FailedCreateMenu.
                                    // The event is raised only after the close sequence has
                                    // finished.
                                    var throwable = (_rootMenuView == null) && (_layoutView == null) ?
                                        new UiEngineException(UiEngineErrorCode.FailedToCreateView) :
                                        new UiEngineException(UiEngineErrorCode.FailedCreateMenu);
                                    CloseUidRenderer(
                                        () => RaiseInitializationCompletedEvent(this, new InitializationCompletedEventArgs(throwable)));
                                }
                            });
                        break;
                    }
                    // After initialization, each good update goes to the existing root view model.
                    UpdateRootMenuViewModel(updatedLayout);
                    break;

                case StatusCode.UncertainInitialValue:
                    break;

                default:
                    if (_isInitialized)
                    {
                        DisposeLayoutViewModelAndView();
                    }
                    else
                    {
                        CloseUidRendererAfterFailedInitialization();
                    }
                    break;
            }
        }

        /// <summary>
        /// The side-tree root menu view model takes precedence; otherwise the plain or table layout
        /// view model is updated. With neither, the update is dropped.
        /// </summary>
        private void UpdateRootMenuViewModel(MenuT updatedLayout)
        {
            if (_rootMenuViewModel != null)
            {
                _rootMenuViewModel.UpdateLayoutAndRaiseLayoutUpdatedEvent(updatedLayout);
            }
            else if (_menuLayoutViewModel != null)
            {
                _menuLayoutViewModel.UpdateLayoutAndRaiseLayoutUpdatedEvent(updatedLayout);
            }
        }

        private void CloseUidRendererAfterFailedInitialization()
        {
            TraceError("Trying to close UID renderer after failed initialization.");
            var exception = new UiEngineException(UiEngineErrorCode.FailedToGetLayout);
            var args = new InitializationCompletedEventArgs(exception);
            // If closing throws synchronously, the event is still raised, so the listener learns
            // about the failure.
            try
            {
                CloseUidRenderer(() => RaiseInitializationCompletedEvent(this, args));
            }
            catch (Exception ex)
            {
                TraceError("Failed to close UID renderer after failed initialization." + ex);
                RaiseInitializationCompletedEvent(this, args);
            }
        }

        internal event EventHandler<InitializationCompletedEventArgs> InitializationCompletedEvent;

        private void RaiseInitializationCompletedEvent(object sender, InitializationCompletedEventArgs e)
        {
            // Copying the delegate first keeps a handler removed on another thread, between the
            // check and the call, from causing a NullReferenceException.
            var initializationCompletedEvent = InitializationCompletedEvent;
            if (initializationCompletedEvent != null)
            {
                initializationCompletedEvent(sender, e);
            }
        }

        /// <summary>
        /// Picks the root presentation. A menu display always uses a plain layout. Otherwise a
        /// MenuWithSideTreeView style builds the side-tree root menu, Table builds a table, and any
        /// other or missing style builds a plain layout. Each branch reports success through
        /// continuation.
        /// </summary>
        private void CreateRootLayoutView(MenuT layout, Action<bool> continuation)
        {
            if (_isMenuDisplay)
            {
                CreateRootLayoutViewModelAndView(layout, continuation);
                return;
            }

            var menuStyle = GetRootMenuStyle(layout);
            if (menuStyle != null && menuStyle == MenuStyleT.MenuWithSideTreeView)
            {
                CreateRootMenuLayoutViewModelAndView(layout, continuation);
            }
            else if (menuStyle != null && menuStyle == MenuStyleT.Table)
            {
                CreateRootTableViewModelAndView(layout, continuation);
            }
            else
            {
                CreateRootLayoutViewModelAndView(layout, continuation);
            }
        }

        private MenuStyleT? GetRootMenuStyle(MenuT rootMenu)
        {
            // An explicit style counts only if it is not Page, Group, Collection, Record or
            // ItemArray; those fall through to the pattern defaults, just like an unspecified
            // style.
            if (rootMenu.StyleSpecified &&
                rootMenu.Style != MenuStyleT.Page && rootMenu.Style != MenuStyleT.Group &&
                rootMenu.Style != MenuStyleT.Collection && rootMenu.Style != MenuStyleT.Record &&
                rootMenu.Style != MenuStyleT.ItemArray)
            {
                return rootMenu.Style;
            }

            // Takes the first default whose pattern matches the node path. When none matches,
            // FirstOrDefault yields a default pair with a null Key, which maps to null. For
            // example, a root menu styled Page with no matching pattern ends up as a plain layout.
            var styleRegExPair = _layoutSettings.RootMenusDefaultStyles.FirstOrDefault(x => x.Key.Match(rootMenu.NodePath).Success);
            return styleRegExPair.Key == null ? (MenuStyleT?)null : styleRegExPair.Value;
        }

        /// <summary>
        /// Builds the side-tree root menu. The continuation runs synchronously and reports success
        /// exactly when a view was created; that view is exposed by MenuTreeView, not placed in
        /// Content.
        /// </summary>
        private void CreateRootMenuLayoutViewModelAndView(MenuT menuLayout, Action<bool> continuation)
        {
            var uidLayoutContext = new UidLayoutContext(0, false, false, false, _isMenuDisplay);
            _rootMenuViewModel = new RootMenuViewModel(this, _editContext, _deviceInstanceUiManager.WindowFactory, _deviceContext,
                    uidLayoutContext, menuLayout, review: false, layoutSubscriptionHandle: _rootLayoutSubscriptionHandle);

            _rootMenuView = _viewFactory.CreateRootMenuView(_rootMenuViewModel);

            continuation(_rootMenuView != null);
        }

        private void CreateRootLayoutViewModelAndView(MenuT updatedLayout, Action<bool> continuation)
        {
            // Modality is sticky: it stays on if already set, and it is switched on for Dialog and
            // EditDisplay root menus.
            _isModal = _isModal ||
            (updatedLayout.StyleSpecified &&
             (updatedLayout.Style == MenuStyleT.Dialog ||
              updatedLayout.Style == MenuStyleT.EditDisplay));

            var uidLayoutContext = new UidLayoutContext(0, _isModal, false, false, _isMenuDisplay);
            var layoutViewModel = new MenuLayoutViewModel(this, _deviceContext, uidLayoutContext, null, updatedLayout,
                                                          review: false, layoutSubscriptionHandle: _rootLayoutSubscriptionHandle);
            _menuLayoutViewModel = layoutViewModel;
            _layoutView = _viewFactory.CreateUidLayoutView(layoutViewModel);
            // A missing view is reported as failure at once. The view model stays set, so the
            // close that follows the failure disposes it.
            if (_layoutView == null)
            {
                TraceError("Failed to create device root menu view.");
                continuation(false);
                return;
            }
            layoutViewModel.InitializeMenu(
                (bool succeded) =>
                {
                    // Content is set, or the layout disposed, before the creation result is passed
                    // on.
                    LayoutViewModelInitializationCompleted(layoutViewModel, succeded);
                    continuation(succeded);
                });
        }


        private void CreateRootTableViewModelAndView(MenuT updatedLayout, Action<bool> continuation)
        {
            var uidLayoutContext = new UidLayoutContext(0, _isModal, false, true, _isMenuDisplay);
            _menuLayoutViewModel = new TableViewModel(this, _deviceContext, uidLayoutContext, null, updatedLayout,
                                                       review: false, layoutSubscriptionHandle: _rootLayoutSubscriptionHandle);
            _layoutView = _viewFactory.CreateUidTableView((TableViewModel)_menuLayoutViewModel);
            // Content is assigned even when the view is null. Success reflects only whether a view
            // was created, with no separate menu initialization step.
            Content = _layoutView;

            continuation(_layoutView != null);
        }

        /// <summary>
        /// Settings changes are handled on the dispatcher. A null event argument is reported
        /// through UnhandledException as a non-terminating ArgumentNullException. Otherwise only a
        /// Specialist change is handled, and PropertyChanged is raised only when the value actually
        /// differs.
        /// </summary>
        private void OnUidSettingPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (e == null)
                {
                    if (UnhandledException != null)
                    {
                        UnhandledException(this, new UnhandledExceptionEventArgs(new ArgumentNullException("e"), false));
                    }
                }
                else if (e.PropertyName == "Specialist")
                {
                    if (_specialist != _uidSettings.Specialist)
                    {
                        _specialist = _uidSettings.Specialist;
                        OnPropertyChanged("Specialist");
                    }
                }
            }));
        }

        /// <summary>
        /// Disposes the embedded layout view and its view model, tracing any failure. Nothing
        /// happens without a view model, even if a view is still referenced. Each field is cleared
        /// only after its dispose returns without throwing.
        /// </summary>
        private void DisposeLayoutViewModelAndView()
        {
            if (_menuLayoutViewModel == null)
            {
                return;
            }
            if (_layoutView != null)
            {
                try
                {
                    DisposeObject(_layoutView);
                    _layoutView = null;
                }
                catch (Exception ex)
                {
                    TraceError("Failed to dispose layout view of UID renderer. Exception: " + ex);
                }
            }

            try
            {
                _menuLayoutViewModel.Dispose();
                _menuLayoutViewModel = null;
            }
            catch (Exception ex)
            {
                TraceError("Failed to dispose layout view model of UID renderer. Exception: " + ex);
            }
        }

        /// <summary>
        /// Same for the side-tree root menu, except that the view model and the view are handled
        /// independently of each other.
        /// </summary>
        private void DisposeRootMenuViewModelAndView()
        {
            if (_rootMenuViewModel != null)
            {
                try
                {
                    _rootMenuViewModel.Dispose();
                    _rootMenuViewModel = null;
                }
                catch (Exception ex)
                {
                    TraceError("Failed to dispose root menu view model of UID renderer. Exception: " + ex);
                }
            }
            if (_rootMenuView != null)
            {
                try
                {
                    DisposeObject(_rootMenuView);
                    _rootMenuView = null;
                }
                catch (Exception ex)
                {
                    TraceError("Failed to dispose root menu view of UID renderer. Exception: " + ex);
                }
            }
        }

        /// <summary>
        /// The IStatusUi members forward to StatusUi when one is set and do nothing otherwise.
        /// </summary>
        void IStatusUi.ShowStatus(Fdi.Ui.StatusCode statusCode, params string[] arguments)
        {
            if (StatusUi != null)
            {
                StatusUi.ShowStatus(statusCode, arguments);
            }
        }

        void IStatusUi.ShowStatus(string statusText)
        {
            if (StatusUi != null)
            {
                StatusUi.ShowStatus(statusText);
            }
        }

        void IStatusUi.UpdateProgress(bool isIndeteminante, int percentage)
        {
            if (StatusUi != null)
            {
                StatusUi.UpdateProgress(isIndeteminante, percentage);
            }
        }

        event EventHandler IStatusUi.ProgressCancelRequested
        {
            // A handler added while StatusUi is null is not recorded, so a StatusUi assigned later
            // never receives it.
            add
            {
                if (StatusUi != null)
                {
                    StatusUi.ProgressCancelRequested += value;
                }
            }
            remove
            {
                if (StatusUi != null)
                {
                    StatusUi.ProgressCancelRequested -= value;
                }
            }
        }

        public void RaiseUnhandledExceptionEvent(object sender, UnhandledExceptionEventArgs e)
        {
            if (UnhandledException != null)
            {
                UnhandledException(sender, e);
            }
        }

        /// <summary>
        /// Disposes only IDisposable objects; anything else is ignored, and exceptions from Dispose
        /// are traced and swallowed.
        /// </summary>
        private void DisposeObject(object objectToDispose)
        {
            var disposableObject = objectToDispose as IDisposable;
            if (disposableObject == null)
            {
                return;
            }

            try
            {
                disposableObject.Dispose();
            }
            catch (Exception ex)
            {
                TraceError(string.Format("Failed to dispose object {0}. Exception {1}", disposableObject, ex));
            }
        }

        private void TraceError(string message)
        {
            // Without a Trace, errors are discarded.
            if (Trace != null)
            {
                Trace.TraceEvent(TraceEventTypes.Error, string.Empty, message);
            }
        }

        /// <summary>
        /// Dictionary key for MenuActionControllers. Two keys are equal when their node paths match
        /// by value and both refer to the same DeviceContext instance. The hash combines both, so
        /// neither may be null.
        /// </summary>
        private class MenuActionControllerKey : IEquatable<MenuActionControllerKey>
        {
            private readonly string _layoutNodepath;
            private readonly DeviceContext _deviceContext;

            public MenuActionControllerKey(string layoutNodePath, DeviceContext deviceContext)
            {
                _layoutNodepath = layoutNodePath;
                _deviceContext = deviceContext;
            }

            public bool Equals(MenuActionControllerKey other)
            {
                // The device context is compared by reference, bypassing any equality
                // DeviceContext defines.
                return _layoutNodepath == other._layoutNodepath && (object)_deviceContext == (object)other._deviceContext;
            }

            public override bool Equals(object obj)
            {
                var objKey = obj as MenuActionControllerKey;
                return (objKey != null && Equals(objKey));
            }

            public override int GetHashCode()
            {
                return _layoutNodepath.GetHashCode() ^ _deviceContext.GetHashCode();
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Lets collaborators reach this control's dispatcher through the state interface.
        /// </summary>
        Dispatcher IUidRendererState.Dispatcher
        {
            get { return Dispatcher; }
        }
    }
}
