using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Fdi.Ui.Common;
using Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;
using Fdi.Ui.ViewModel.Content;
using uFDI.Infrastructure.Frame;
using MenuStyleT = Fdi.Ui.DataModel.MenuStyleT;

namespace Fdi.Ui.ViewModel.Layout
{
    /// <summary>
    /// A menu shown as a table. It tracks usage initialization, the callers waiting for it, and any
    /// uninitialize or dispose requested while initialization runs.
    /// </summary>
    internal sealed class TableViewModel : MenuLayoutViewModelBase, ITableViewModel
    {
        private readonly IUidRendererState _rendererState;

        private ObservableCollection<IViewModelBase> _childTableViewModels;
        private ReadOnlyObservableCollection<IViewModelBase> _childTableViewModelsReadonly;

        private DisplayOptions _displayOptions;
        private MenuItemKind _menuItemKind;

        private readonly bool _skipInitializationUsageOnMenuActivate;
        private readonly bool _skipUninitializationUsageOnMenuDeactive;

        /// <summary>
        /// Holds the combined continuations of every caller waiting for initialization. They are
        /// invoked once with one shared result, and then cleared.
        /// </summary>
        private Action<bool> _requestsWaitingForInitialization;
        /// <summary>
        /// Set when uninitialization is requested. If initialization completes after this, the menu
        /// is uninitialized again instead of reporting success.
        /// </summary>
        private bool _unInitializationRequested;
        private bool _disposed;

        /// <summary>
        /// Constructs a new instance of <see cref="TableViewModel"/> when main Layout or Child 
        /// menus from the main table layout is received.
        /// </summary>
        /// <param name="rendererState">The renderer state</param>
        /// <param name="deviceContext">The device context.</param>
        /// <param name="parentViewModel">The parent view-model. For root table it is null. </param>
        /// <param name="layout">The layout. Shouldn't be null.</param>       
        /// <param name="review">If set to <c>true</c> [show descriptions].</param>
        /// <param name="layoutSubscriptionHandle">The layout subscription handle. This is used for update notification subscription.
        /// For multiple childs, this gets reused. Shouldn't be null.</param>
        /// <param name="activateMenuOnInitialLayoutUpdateProcess">if <c>true</c> menu will be activated on initial layout update</param>
        /// <param name="skipInitializationUsageOnMenuActivate">if <c>true</c> initialization usage will be skipped on MenuActivate</param>
        /// <param name="skipUninitializationUsageOnMenuDeactive">if set to <c>true</c> [skip uninitialization usage on menu deactive].</param>
        internal TableViewModel(IUidRendererState rendererState, DeviceContext deviceContext, UidLayoutContext layoutContext,
            MenuLayoutViewModelBase parentViewModel, MenuT layout, bool review, uint layoutSubscriptionHandle, bool activateMenuOnInitialLayoutUpdateProcess = false,
            bool skipInitializationUsageOnMenuActivate = false, bool skipUninitializationUsageOnMenuDeactive = false)
            : base(rendererState, deviceContext, parentViewModel, layoutContext, layout, review, layoutSubscriptionHandle, false)
        {
            _rendererState = rendererState;
            ActivateMenuOnInitialLayoutUpdateProcess = activateMenuOnInitialLayoutUpdateProcess;
            _skipInitializationUsageOnMenuActivate = skipInitializationUsageOnMenuActivate;
            _skipUninitializationUsageOnMenuDeactive = skipUninitializationUsageOnMenuDeactive;
            ItemSelectedCommand = new DelegateCommand(parameter => ItemSelected());
            LabelHeaderText = this.GetLocalizedString(View.ResourceKey.LabelTextKey);
            ValueHeaderText = this.GetLocalizedString(View.ResourceKey.ValueTextKey);
            UnitHeaderText = this.GetLocalizedString(View.ResourceKey.UnitTextKey);
            StatusHeaderText = this.GetLocalizedString(View.ResourceKey.StatusTextKey);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TableViewModel"/> class that can hold menu
        /// details only.
        /// </summary>
        /// <param name="rendererState">The renderer state.</param>
        /// <param name="deviceContext">The device context.</param>
        /// <param name="parentViewModel">The parent view-model.</param>
        /// <param name="layoutContext">The layout context.</param>
        /// <param name="menuReference">The menu reference from uid.</param>
        internal TableViewModel(IUidRendererState rendererState, DeviceContext deviceContext, MenuLayoutViewModelBase parentViewModel, UidLayoutContext layoutContext, MenuReferenceT menuReference)
            : base(rendererState, deviceContext, parentViewModel, layoutContext, menuReference, false)
        {
            _rendererState = rendererState;
            ItemSelectedCommand = new DelegateCommand(parameter => ItemSelected());
            LabelHeaderText = this.GetLocalizedString(View.ResourceKey.LabelTextKey);
            ValueHeaderText = this.GetLocalizedString(View.ResourceKey.ValueTextKey);
            UnitHeaderText = this.GetLocalizedString(View.ResourceKey.UnitTextKey);
            StatusHeaderText = this.GetLocalizedString(View.ResourceKey.StatusTextKey);
        }

        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;

            // An initialized menu is uninitialized first, and the disposal finishes in the
            // continuation. If initialization is still running with waiters, neither branch
            // applies, and MenuActionControllerInitializationCompleted finishes the disposal.
            if (InitializationState == InitializationState.InitializationSucceeded)
            {
                UninitializeMenu(() => FinishDispose(disposing));
            }
            else if (InitializationState == InitializationState.Uninitialized || _requestsWaitingForInitialization == null)
            {
                // The waiters are copied and cleared before they are invoked. A continuation that
                // calls back in therefore finds nothing pending.
                var requestsForInitialization = _requestsWaitingForInitialization;
                _requestsWaitingForInitialization = null;
                requestsForInitialization?.Invoke(false);
                FinishDispose(disposing);
            }
        }

        private void FinishDispose(bool disposing)
        {
            _childTableViewModels?.Clear();
            base.Dispose(disposing);
        }

        internal override void Update(object updatedLayout)
        {
            // After disposal, layout updates are ignored.
            if (_disposed)
            {
                return;
            }

            // Only a table nested in another table resolves its kind from the updated menu style.
            if (Parent is TableViewModel)
            {
                UpdateMenu(updatedLayout);
            }

            // This is evaluated before base.Update, so it reflects whether a menu layout existed
            // before this update.
            var isInitialLayoutUpdate = updatedLayout is MenuT && CurrentLayout == null;
            base.Update(updatedLayout);
            if (isInitialLayoutUpdate)
            {
                // InitializeUsage waits while there is no layout. The first menu layout resumes
                // those waiting requests here.
                CompletePendingMenuInitializationWaitingForInitialLayoutUpdate();
            }
        }

        private void CompletePendingMenuInitializationWaitingForInitialLayoutUpdate()
        {
            // This applies only while still uninitialized and while someone is waiting.
            if (InitializationState != InitializationState.Uninitialized || _requestsWaitingForInitialization == null)
            {
                return;
            }

            // If uninitialization was requested while waiting for the layout, the waiters get
            // false and initialization is not started.
            if (_unInitializationRequested)
            {
                var requestsForInitialization = _requestsWaitingForInitialization;
                _requestsWaitingForInitialization = null;
                requestsForInitialization(false);
            }
            else
            {
                ActivateMenu();
            }
        }

        private void UpdateMenu(object updatedLayout)
        {
            // Null for a non-menu layout or an unhandled rendering option, and the current kind is
            // then kept.
            var newMenuItemKind = ResolveMenuItemKind(updatedLayout as MenuT);
            if (newMenuItemKind == null)
            {
                return;
            }

            MenuItemKind = (MenuItemKind)newMenuItemKind;
            // Any kind other than Menu shows this submenu through a link. Its inline child view
            // models are disposed and the collections are dropped.
            if (MenuItemKind != MenuItemKind.Menu)
            {
                if (_childTableViewModels != null)
                {
                    foreach (var childTableViewModel in _childTableViewModels)
                    {
                        DisposeObject(childTableViewModel);
                    }
                }
                _childTableViewModels = null;
                Children = null;
            }
        }

        private MenuItemKind? ResolveMenuItemKind(MenuT menu)
        {
            if (menu == null)
            {
                return null;
            }

            var resolvedStyle = menu.StyleSpecified ? (MenuStyleT?)menu.Style : null;
            var childRenderingOption = GetChildMenuRenderingOption(MenuStyleT.Table, resolvedStyle);
            switch (childRenderingOption)
            {
                case RenderingOption.Allowed:
                    return GetMenuItemKind((MenuStyleT)resolvedStyle);

                // None and other unhandled options return null.
                case RenderingOption.Default:
                    // Default option means inherit parent's style or use default for the child. For table we have a 
                    // fixed default HTML style independent of the MenuStyle, so we first need to check whether the HTML 
                    // version of the submenu contains parameters and then assume an HTML style table if the submenu 
                    // contains no parameters.
                    {
                        var containsParameters = menu.ItemList != null && menu.ItemList.Any(item => item is ParameterT);
                        return GetMenuItemKind(GetDefaultChildMenuStyle(MenuStyleT.Table, containsParameters));
                    }

                case RenderingOption.LinkToDisplayOnModelessWindow:
                    return MenuItemKind.Window;

                case RenderingOption.LinkToDisplayOnModalWindow:
                    return MenuItemKind.Dialog;
            }

            return null;
        }

        private static MenuItemKind GetMenuItemKind(MenuStyleT menuStyle)
        {
            switch (menuStyle)
            {
                // A table-style submenu is shown inline as a menu.
                case MenuStyleT.Table: return MenuItemKind.Menu;
                case MenuStyleT.Window: return MenuItemKind.Window;
                case MenuStyleT.Dialog:
                case MenuStyleT.ItemArray:
                case MenuStyleT.EditDisplay: return MenuItemKind.Dialog;
                default:
                    // Should never happen, since the style of existing menus will always be table, dialog or window.
                    Debug.Fail($"{menuStyle} is not specified in the if-else statement.");
                    return MenuItemKind.Dialog;
            }
        }

        public string LabelHeaderText { get; }
        public string ValueHeaderText { get; }
        public string UnitHeaderText { get; }
        public string StatusHeaderText { get; }

        /// <summary>
        /// Activates menu on initial layout update process. If true menu will be activated on initial layout update
        /// </summary>
        /// <value>
        ///   <c>true</c> if [activate menu on initial layout update process]; otherwise, <c>false</c>.
        /// </value>
        public bool ActivateMenuOnInitialLayoutUpdateProcess { get; }

        public ICommand ItemSelectedCommand { get; }

        public MenuItemKind MenuItemKind
        {
            get { return _menuItemKind; }
            private set
            {
                if (_menuItemKind != value)
                {
                    _menuItemKind = value;
                    OnPropertyChanged(nameof(MenuItemKind));
                }
            }
        }

        public DisplayOptions DisplayOptions
        {
            get { return _displayOptions; }
            set
            {
                OwnerThread.VerifyAccess();
                _displayOptions = value;
                OnPropertyChanged(nameof(DisplayOptions));
            }
        }

        public ReadOnlyObservableCollection<IViewModelBase> Children
        {
            get { return _childTableViewModelsReadonly; }
            set
            {
                // PropertyChanged is raised only when a different collection instance is assigned.
                if (ReferenceEquals(_childTableViewModelsReadonly, value))
                {
                    return;
                }
                _childTableViewModelsReadonly = value;
                OnPropertyChanged(nameof(Children));
            }
        }

        /// <summary>
        /// Activates the usage menu and send menu continuation. Initializes the usage if required.
        /// The method might be skipped based on the custom-view that is associated with the view-model as view
        /// initialization is not required in few cases like title table, docked user menu.
        /// </summary>
        /// <param name="continuation">The menu continuation.</param>
        public void ActivateMenu(Action<bool> continuation)
        {
            // When initialization is skipped, the continuation still reports success.
            if (_skipInitializationUsageOnMenuActivate)
            {
                continuation?.Invoke(true);
                return;
            }

            ((IMenuItemViewModel)this).InitializeUsage(continuation);
        }

        /// <summary>
        /// Deactivates the usage menu i.e. uninitialize's the usage and send menu continuation
        /// The method might be skipped based on the custom-view that is associated with the view-model as view
        /// initialization is not required in few cases like title table, docked user menu.
        /// </summary>
        public void DeactivateMenu()
        {
            if (_skipUninitializationUsageOnMenuDeactive)
            {
                return;
            }

            ((IMenuItemViewModel)this).UninitializeUsage(() => { });
        }

        void IMenuItemViewModel.InitializeUsage(Action<bool> continuation)
        {
            // Throws when called off the dispatcher thread.
            _rendererState.Dispatcher.VerifyAccess();

            // A null continuation is replaced with a no-op, so it can be combined with others and
            // invoked.
            continuation = continuation ?? (succeded => { });

            if (_disposed)
            {
                continuation(false);
            }
            else
            {
                if (InitializationState == InitializationState.InitializationSucceeded)
                {
                    continuation(true);
                }
                else
                {
                    // A new initialization request cancels an earlier uninitialize request.
                    _unInitializationRequested = false;
                    // Callers are combined here, so several requests made during one
                    // initialization all receive its result.
                    _requestsWaitingForInitialization += continuation;

                    // Without a layout, activation waits for the first menu layout in Update.
                    if (CurrentLayout != null)
                    {
                        ActivateMenu();
                    }
                }
            }
        }

        void IMenuItemViewModel.UninitializeUsage(Action continuation)
        {
            _rendererState.Dispatcher.VerifyAccess();

            continuation = continuation ?? (() => { });
            // Only the first request on an initialized menu actually uninitializes it. Later
            // requests, or requests made before initialization succeeded, only set the flag and
            // continue at once. The flag then makes a running initialization end by
            // uninitializing.
            if (InitializationState == InitializationState.InitializationSucceeded && !_unInitializationRequested)
            {
                _unInitializationRequested = true;
                UninitializeMenu(continuation);
            }
            else
            {
                _unInitializationRequested = true;
                continuation();
            }
        }

        /// <summary>
        /// Creates the child view model and view.
        /// </summary>
        /// <param name="newItem">The new item for which view model needs to be created.</param>
        /// <param name="viewModel">The view model that will be created if supported.</param>
        /// <param name="view">The view that will be created if supported.</param>
        public void CreateChildViewModelAndView(object newItem, out IViewModelBase viewModel, out UIElement view)
        {
            viewModel = CreateChildViewModel(newItem);
            if (viewModel == null)
            {
                view = null;
                return;
            }

            view = _rendererState.ViewFactory.CreateUidTableItemView(viewModel);
            if (_childTableViewModels == null)
            {
                _childTableViewModels = new ObservableCollection<IViewModelBase>();
            }

            _childTableViewModels.Add(viewModel);
        }

        private IViewModelBase CreateChildViewModel(object newItem)
        {
            // An invalid item gets no view model and no view.
            if (!IsLayoutItemValid(newItem))
            {
                return null;
            }

            // Menu references are checked before content types.
            if (newItem is MenuReferenceT menuReference)
            {
                return CreateMenuViewModel(menuReference);
            }

            var contentType = ViewModelBase.GetContentType(newItem);
            if (contentType != null)
            {
                return CreateContentViewModel(newItem, contentType.Value);
            }

            return null;
        }

        private IMenuItemViewModel CreateMenuViewModel(MenuReferenceT menuReference)
        {
            var resolvedStyle = menuReference.StyleSpecified ? (MenuStyleT?)menuReference.Style : null;
            var renderingOption = GetChildMenuRenderingOption(MenuStyleT.Table, resolvedStyle);
            // A reference whose rendering option is None is not shown.
            return renderingOption == RenderingOption.None ? null : new TableViewModel(_rendererState, DeviceContext, this, LayoutContext, menuReference);
        }

        private IViewModelBase CreateContentViewModel(object menuItem, ContentType contentType)
        {
            var renderingOption = GetContentRenderingOption(MenuStyleT.Table, contentType);

            switch (renderingOption)
            {
                case RenderingOption.Allowed:
                    var parameter = menuItem as ParameterT;
                    if (parameter != null)
                    {
                        return ParameterViewModelBase.CreateParameterViewModel(RendererState, DeviceContext, parameter, this, false);
                    }

                    var text = menuItem as string;
                    if (text != null)
                    {
                        return new TextViewModel(text, _rendererState, this);
                    }

                    var action = menuItem as ActionT;
                    if (action != null)
                    {
                        return new ActionMenuItemViewModel(_rendererState, DeviceContext, this, action, true);
                    }

                    var plugin = menuItem as PluginT;
                    if (plugin != null)
                    {
                        return new PlugInMenuItemViewModel(_rendererState, plugin);
                    }

                    // An allowed item of any other type gets no view model.
                    break;

                case RenderingOption.LinkToDisplayOnModalWindow:
                    // Content with the modal-window option is shown as an item that opens it in a
                    // modal window.
                    return new SingleLayoutItemViewModel(_rendererState, this, menuItem, true);

                case RenderingOption.None:
                    break;
            }

            return null;
        }

        public void RemoveChildViewModel(IViewModelBase viewModel)
        {
            // Only a view model held by this table is disposed.
            if (_childTableViewModels.Remove(viewModel))
            {
                DisposeObject(viewModel);
            }
        }

        private void ActivateMenu()
        {
            InitializeUsage(MenuActionControllerInitializationCompleted);
        }

        private void MenuActionControllerInitializationCompleted(bool succeeded)
        {
            var requestsForInitialization = _requestsWaitingForInitialization;
            _requestsWaitingForInitialization = null;

            // On failure every waiter gets false. A disposal that was deferred during
            // initialization is completed here.
            if (!succeeded)
            {
                requestsForInitialization(false);
                if (_disposed)
                {
                    FinishDispose(true);
                }
            }
            else if (!_unInitializationRequested && !_disposed)
            {
                // Initialization succeeded and the menu is still wanted, so every waiter gets
                // true.
                requestsForInitialization(true);
            }
            else
            {
                // Initialization succeeded, but uninitialize or dispose was requested in the
                // meantime. The menu is undone first, then the waiters get false and any deferred
                // disposal is finished.
                UninitializeMenu(() =>
                {
                    requestsForInitialization(false);

                    if (_disposed)
                    {
                        FinishDispose(true);
                    }
                });
            }
        }

        private void UninitializeMenu(Action continuation)
        {
            UninitializeUsage(() =>
            {
                // The flag is reset only after uninitialization completes, so a later request can
                // start a new cycle.
                _unInitializationRequested = false;
                continuation();
            });
        }

        public void ItemSelected()
        {
            switch (_menuItemKind)
            {
                case MenuItemKind.Window:
                    // Window opens the details without edit mode and Dialog opens them with edit
                    // mode. Other kinds do nothing.
                    _rendererState.OpenDetailsWindow(DeviceContext, this, MenuReference, editMode: false);
                    break;

                case MenuItemKind.Dialog:
                    _rendererState.OpenDetailsWindow(DeviceContext, this, MenuReference, editMode: true);
                    break;

                default:
                    break;
            }
        }
    }
}
