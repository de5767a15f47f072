/*
 * Shared state and lifecycle for menu layout view models. It holds a reference on the device
 * context, the current MenuT layout, a menu action controller, and an initialization state that
 * decides whether layout events go out. One constructor takes a MenuT and a handle from the
 * caller. The other takes a MenuReferenceT and subscribes for the referenced layout, which then
 * arrives through OnLayoutUpdate. InitializeUsage and UninitializeUsage drive the action
 * controller through Uninitialized, Initializing, and then succeeded or failed, and
 * RaiseLayoutUpdatedEvent drops events the state does not allow. Parent changes to Access and to
 * the post-edit and exit action flags are passed down, and Dispose undoes the subscription, the
 * device reference, the parent handler and the controller.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;
using Fdi.Ui.View;
using Fdi.Ui.ViewModel.Content;
using uFDI.Infrastructure.DeviceAccess;
using uFDI.Infrastructure.Dtm.Ui;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui.ViewModel.Layout
{
    using StatusCode = uFDI.Infrastructure.DeviceAccess.StatusCode;
    /// <summary>
    /// Base UI layout view model with shared code from <see cref="MenuLayoutViewModel"/> and <see cref="InLayoutMenuViewModel"/>.
    /// </summary>
    internal abstract class MenuLayoutViewModelBase : LayoutViewModelBase
    {
        private readonly IUidRendererState _rendererState;
        private readonly DeviceContext _deviceContext;
        private readonly MenuLayoutViewModelBase _parent;
        /// <summary>
        /// Zero means there is no subscription, and Dispose then skips Unsubscribe.
        /// </summary>
        private readonly uint _layoutSubscriptionHandle;
        /// <summary>
        /// Set only by the MenuReferenceT constructor; null when built from a MenuT.
        /// </summary>
        private readonly MenuReferenceT _menuReference;
        
        private readonly MenuActionController _menuActionController;

        /// <summary>
        /// When false, layout updated events are held back until initialization succeeds, and one
        /// is raised right after that success.
        /// </summary>
        private readonly bool _processLayoutUpdatesBeforeInitialization;
        private InitializationState _initializationState;
        /// <summary>
        /// Set only by UpdateMenu. When built from a reference, it stays null until a MenuT update
        /// arrives.
        /// </summary>
        private MenuT _currentLayout;
        private readonly string _nodePath;
        private bool _disposed;
        
        /// <summary>
        /// AddReference here is matched by ReleaseReference in Dispose. The controller is requested
        /// last, after every field it might read through this has been set.
        /// </summary>
        private MenuLayoutViewModelBase(IUidRendererState rendererState, DeviceContext deviceContext, MenuLayoutViewModelBase parentViewModel, UidLayoutContext layoutContext, string nodePath, bool processLayoutUpdatesBeforeInitialization)
            : base(deviceContext, parentViewModel, layoutContext, rendererState)
        {
            _initializationState = InitializationState.Uninitialized;
            _rendererState = rendererState;
            _deviceContext = deviceContext;
            _deviceContext.AddReference();
            _nodePath = nodePath;
            _parent = parentViewModel;
            _processLayoutUpdatesBeforeInitialization = processLayoutUpdatesBeforeInitialization;

            if (parentViewModel != null)
            {
                parentViewModel.PropertyChanged += OnParentPropertyChanged;
            }

            _menuActionController = _rendererState.GetMenuActionController(this, _deviceContext);
        }

        internal MenuLayoutViewModelBase(IUidRendererState rendererState, DeviceContext deviceContext, MenuLayoutViewModelBase parentViewModel, UidLayoutContext layoutContext, MenuT menu, bool review, uint layoutSubscriptionHandle, bool processLayoutUpdatesBeforeInitialization)
            : this(rendererState, deviceContext, parentViewModel, layoutContext, menu.NodePath, processLayoutUpdatesBeforeInitialization)
        {
            _layoutSubscriptionHandle = layoutSubscriptionHandle;
            Label = menu.Label;
            Help = menu.Help;
            // Visible unless visibility is specified and false.
            IsVisible = !menu.VisibilitySpecified || menu.Visibility;

            // Stores the menu as the current layout and hands its init, pre-edit, post-edit and
            // exit action lists to the controller.
            UpdateMenu(menu);

            // Set after UpdateMenu, so the constructor's review value is the one kept.
            ReviewAttributeAggregator.Review = review;
        }

        internal MenuLayoutViewModelBase(IUidRendererState rendererState, DeviceContext deviceContext, MenuLayoutViewModelBase parentViewModel, UidLayoutContext layoutContext, MenuReferenceT menuReference, bool processLayoutUpdatesBeforeInitialization)
            : this(rendererState, deviceContext, parentViewModel, layoutContext, menuReference.NodePath, processLayoutUpdatesBeforeInitialization)
        {
            _menuReference = menuReference;

            // The handle returned here is later used by ForceLayoutUpdate and by Dispose.
            _layoutSubscriptionHandle = _deviceContext.LayoutSubscriptionManager.Subscribe(menuReference.NodePath, OnLayoutUpdate);
            Label = menuReference.Label;
            Help = menuReference.Help;
            IsVisible = !menuReference.VisibilitySpecified || menuReference.Visibility;

            UpdateMenuReference(menuReference);
        }

        /// <summary>
        /// The listed status codes are all handled like Good: visibility and layout are taken from
        /// updatedLayout. Dsa010 is ignored. Any other code is traced and reported as an unexpected
        /// error, and the layout is left unchanged.
        /// </summary>
        private void OnLayoutUpdate(StatusCode statusCode, MenuT updatedLayout)
        {
            switch (statusCode)
            {
                case StatusCode.Good:
                case StatusCode.Dsa001_LayoutNotFound:
                case StatusCode.Dsa002_LayoutHandlerNotFound:
                case StatusCode.Dsa003_LayoutReadException:
                case StatusCode.Dsa006_LayoutReadEnd:
                {
                    IsVisible = !updatedLayout.VisibilitySpecified || updatedLayout.Visibility;
                    UpdateLayoutAndRaiseLayoutUpdatedEvent(updatedLayout);
                    break;
                }
                case StatusCode.Dsa010_MenuNotFound:
                {
                    // Could be reached via menu reference returning a condition.
                    break;
                }
                default:
                {
                    Trace(TraceEventTypes.Error, String.Format("Layout update failed with status code {0}", statusCode));
                    _rendererState.RaiseUnhandledExceptionEvent(this, new UnhandledExceptionEventArgs(new UiEngineException(UiEngineErrorCode.UnexpectedError), false));
                    break;
                }
            }
        }

        /// <summary>
        /// Access is only re-announced so that bindings read it again, because it may come from the
        /// parent. The two action flags are copied from the parent, and their setters announce them
        /// in turn to this object's own children.
        /// </summary>
        private void OnParentPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "Access":
                {
                    OnPropertyChanged("Access");
                    break;
                }
                case "InvokePostEditActions":
                {
                    InvokePostEditActions = _parent.InvokePostEditActions;
                    break;
                }
                case "InvokeExitActions":
                {
                    InvokeExitActions = _parent.InvokeExitActions;
                    break;
                }
            }
        }

        /// <summary>
        /// Runs once. If the device context is null, nothing is released. Otherwise it unsubscribes
        /// the layout, releases the device reference, detaches from the parent, disposes the
        /// controller and then calls the base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            _disposed = true;

            if (_deviceContext == null)
                return;

            if (_layoutSubscriptionHandle != 0)
            {
                _deviceContext.LayoutSubscriptionManager.Unsubscribe(_layoutSubscriptionHandle);
            }

            _deviceContext.ReleaseReference();

            if (_parent != null)
            {
                _parent.PropertyChanged -= OnParentPropertyChanged;
            }

            DisposeObject(_menuActionController);

            base.Dispose(disposing);
        }

        protected InitializationState InitializationState
        {
            get { return _initializationState; }
        }

        /// <summary>
        /// The controller's callback stores the final state and announces IsEnabled before calling
        /// the continuation, so the continuation sees the result. Afterwards it raises the
        /// postponed layout event, but only if this object was not disposed meanwhile, updates were
        /// being held back, and initialization succeeded.
        /// </summary>
        protected void InitializeUsage(Action<bool> continuation)
        {
            _initializationState = InitializationState.Initializing;

            _menuActionController.InitializeUsage(initActionSucceded =>
            {
                _initializationState = initActionSucceded ? InitializationState.InitializationSucceeded : InitializationState.InitializationFailed;
                OnPropertyChanged("IsEnabled");

                continuation(initActionSucceded);

                if (!_disposed && !_processLayoutUpdatesBeforeInitialization && _initializationState == InitializationState.InitializationSucceeded)
                {
                    RaiseLayoutUpdatedEvent();
                }
            });
        }

        /// <summary>
        /// The state is reset and IsEnabled announced before the controller starts uninitializing.
        /// From then on, RaiseLayoutUpdatedEvent drops events when updates are held back.
        /// </summary>
        protected void UninitializeUsage(Action continuation)
        {
            _initializationState = InitializationState.Uninitialized;
            OnPropertyChanged("IsEnabled");
            _menuActionController.UninitializeUsage(continuation);
        }

        /// <summary>
        /// Precedence runs from explicit access on the current layout, to the parent's access, to
        /// the renderer context, where anything other than ONLINE maps to OFFLINE. _currentLayout
        /// must be set before this is read.
        /// </summary>
        public override AccessT Access
        {
            get
            {
                if (_currentLayout.AccessSpecified)
                    return _currentLayout.Access;

                // Menu refferences should use the access from the menu
                // in which it is contained.
                if (_parent != null)
                    return _parent.Access;

                return (_rendererState.Context != Context.ONLINE ? AccessT.OFFLINE : AccessT.ONLINE);
            }
        }

        /// <summary>
        /// The value is stored on the controller; the notification lets child layouts copy it
        /// through OnParentPropertyChanged.
        /// </summary>
        public override bool InvokePostEditActions
        {
            get { return _menuActionController.InvokePostEditActions; }
            set
            {
                _menuActionController.InvokePostEditActions = value;
                OnPropertyChanged("InvokePostEditActions");
            }
        }

        public override bool InvokeExitActions
        {
            get { return _menuActionController.InvokeExitActions; }
            set
            {
                _menuActionController.InvokeExitActions = value;
                OnPropertyChanged("InvokeExitActions");
            }
        }

        public override string NodePath
        {
            get { return _nodePath; }
        }

        #region Public API used by MenuFlowView

        public MenuActionController MenuActionController
        {
            get { return _menuActionController; }
        }

        #endregion  // Public API used by MenuFlowView

        /// <summary>
        /// Asks for the subscribed layout to be read again using the stored handle; does nothing
        /// after disposal.
        /// </summary>
        public override void ForceLayoutUpdate()
        {
            if (!_disposed)
                _deviceContext.LayoutSubscriptionManager.PostReadRequest(_layoutSubscriptionHandle);
        }

        /// <summary>
        /// Example: with updates held back and the state Initializing, the event is dropped;
        /// InitializeUsage raises it once initialization succeeds. A failed state drops events
        /// either way.
        /// </summary>
        protected override void RaiseLayoutUpdatedEvent()
        {
            if (_disposed)
                return;

            if (_initializationState == InitializationState.InitializationFailed)
                return;

            if (!_processLayoutUpdatesBeforeInitialization && _initializationState != InitializationState.InitializationSucceeded)
                return;

            base.RaiseLayoutUpdatedEvent();
        }

        internal override void Update(object updatedLayout)
        {
            base.Update(updatedLayout);

            switch (updatedLayout)
            {
                case MenuT updatedMenu:
                {
                    UpdateMenu(updatedMenu);
                    break;
                }
                case MenuReferenceT referencedMenu:
                {
                    UpdateMenuReference(referencedMenu);
                    break;
                }
            }
        }

        private void UpdateMenu(MenuT menu)
        {
            // The non-short-circuit | gives the same result as || on two bools: visible unless
            // specified and false.
            IsVisible = !menu.VisibilitySpecified | menu.Visibility;
            _currentLayout = menu;
            _menuActionController.SetActions(menu.InitActionList, menu.PreEditActionList, menu.PostEditActionList, menu.ExitActionList);
            OnPropertyChanged("Access");
        }

        private void UpdateMenuReference(MenuReferenceT menuReference)
        {
            IsVisible = !menuReference.VisibilitySpecified | menuReference.Visibility;
            // The reference's own Review flag replaces the aggregator's value.
            ReviewAttributeAggregator.Review = menuReference.Review;
        }

        public override bool IsEnabled
        {
            // Enabled while uninitialized or initializing; only a failed initialization disables.
            get { return InitializationState != InitializationState.InitializationFailed; }
        }

        public override MenuT CurrentLayout
        {
            get { return _currentLayout; }
        }

        public override MenuReferenceT MenuReference
        {
            get { return _menuReference; }
        }

        /// <summary>
        /// Creates the menu item view model of a layout item of a menu: a sub-menu (through <paramref name="createSubMenu"/>),
        /// a table linked to a window, an action, a plug-in, or a single layout item.
        /// </summary>
        protected IMenuItemViewModel CreateMenuItemViewModelForLayoutItem(object menuItem, Func<MenuReferenceT, IMenuItemViewModel> createSubMenu)
        {
            // Menu references are checked first; items that are neither a reference nor content of
            // a known type give null.
            MenuReferenceT menuReference = menuItem as MenuReferenceT;
            if (menuReference != null)
            {
                return CreateMenuViewModel(menuReference, createSubMenu);
            }

            ContentType? contentType = GetContentType(menuItem);
            if (contentType != null)
            {
                return CreateContentViewModel(menuItem, contentType.Value);
            }

            return null;
        }

        /// <summary>
        /// The rendering option is looked up as for a child of a Menu style. A table linked to a
        /// window becomes a single layout item, modal when this layout is modal or the option asks
        /// for a modal window. Every other style goes to createSubMenu, and an option of None gives
        /// null.
        /// </summary>
        private IMenuItemViewModel CreateMenuViewModel(MenuReferenceT menuReference, Func<MenuReferenceT, IMenuItemViewModel> createSubMenu)
        {
            MenuStyleT? menuStyle = menuReference.StyleSpecified ? new MenuStyleT?(menuReference.Style) : null;
            RenderingOption renderingOption = GetChildMenuRenderingOption(MenuStyleT.Menu, menuStyle);
            if (renderingOption == RenderingOption.None)
            {
                return null;
            }

            if (menuStyle == MenuStyleT.Table)
            {
                if (renderingOption == RenderingOption.LinkToDisplayOnModalWindow ||
                    renderingOption == RenderingOption.LinkToDisplayOnModelessWindow ||
                    renderingOption == RenderingOption.DefaultWhenParentInWindowElseLinkToDisplayOnModelessWindow)
                {
                    bool isModal = LayoutContext.IsModal || renderingOption == RenderingOption.LinkToDisplayOnModalWindow;
                    return new SingleLayoutItemViewModel(RendererState, this, menuReference, isModal);
                }
            }

            return createSubMenu(menuReference);
        }

        private IMenuItemViewModel CreateContentViewModel(object menuItem, ContentType contentType)
        {
            // Only Allowed and LinkToDisplayOnModalWindow produce an item. Under Allowed, action,
            // plug-in and string are tried in that order, and anything else gives null.
            switch (GetContentRenderingOption(MenuStyleT.Menu, contentType))
            {
                case RenderingOption.Allowed:
                    ActionT action = menuItem as ActionT;
                    if (action != null)
                    {
                        return new ActionMenuItemViewModel(RendererState, DeviceContext, this, action, false);
                    }

                    PluginT plugin = menuItem as PluginT;
                    if (plugin != null)
                    {
                        return new PlugInMenuItemViewModel(RendererState, plugin);
                    }

                    var str = menuItem as string;
                    return str != null ? new SingleLayoutItemViewModel(RendererState, this, str) : null;

                case RenderingOption.LinkToDisplayOnModalWindow:
                    return new SingleLayoutItemViewModel(RendererState, this, menuItem);
            }

            return null;
        }
    }
}
