/*
 * A menu layout view model that picks how it renders (group, page, window or dialog) from its
 * layout context and builds the child view model and view for each layout item it contains.
 * InitializeMenu(continuation) connects a caller's continuation to the base InitializeUsage. It
 * answers at once when initialization has already finished. Otherwise it stores the continuation
 * and starts initialization when a layout is present; if none is, Update starts it once a MenuT
 * arrives. Dispose postpones base disposal until uninitialization finishes, or until
 * MenuInitializationCompleted runs if Dispose came during initialization. Group children are
 * nested MenuLayoutViewModel instances that are initialized right after creation and disposed if
 * that fails.
 */
using System;
using System.Windows;
using Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;
using Fdi.Ui.View;
using Fdi.Ui.ViewModel.Chart;
using Fdi.Ui.ViewModel.Content;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui.ViewModel.Layout
{
    internal class MenuLayoutViewModel : MenuLayoutViewModelBase, IMenuLayoutViewModel
    {
        /// <summary>
        /// Kept so that Dispose can detach OnParentViewModelPropertyChanged; the base class keeps
        /// its own parent reference for its own handler.
        /// </summary>
        private readonly MenuLayoutViewModelBase _parentViewModel;
        /// <summary>
        /// Continuation waiting for initialization to finish. It is cleared before it is called, so
        /// it runs at most once. A non-null value also tells Update that initialization was
        /// requested before any layout existed.
        /// </summary>
        private Action<bool> _pendingInitializationCallack;

        /// <summary>
        /// Separate from the base class flag. It is set at the start of Dispose so that an
        /// initialization completing later can finish the postponed disposal.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Constructor for a menu whose MenuT is already known; the base sets CurrentLayout from it
        /// at once. The final false means layout updated events are held back until initialization
        /// succeeds.
        /// </summary>
        internal MenuLayoutViewModel(IUidRendererState rendererState, DeviceContext deviceContext, UidLayoutContext layoutContext, MenuLayoutViewModelBase parentViewModel, MenuT menu, bool review, uint layoutSubscriptionHandle)
            : base(rendererState, deviceContext, parentViewModel, layoutContext, menu, review, layoutSubscriptionHandle, false)
        {
            // Computed once here; RenderedMenuStyle has no setter.
            RenderedMenuStyle = DetermineMenuStyleFromLayoutContext(layoutContext);

            if (parentViewModel != null)
            {
                _parentViewModel = parentViewModel;
                // This handler is in addition to the base class's own parent handler, and Dispose
                // removes it.
                parentViewModel.PropertyChanged += OnParentViewModelPropertyChanged;
            }
        }

        /// <summary>
        /// Constructor for a menu reached through a MenuReferenceT. The base subscribes for the
        /// referenced layout, so CurrentLayout stays null until an update delivers a MenuT.
        /// </summary>
        internal MenuLayoutViewModel(IUidRendererState rendererState, DeviceContext deviceContext, UidLayoutContext layoutContext, MenuLayoutViewModelBase parentViewModel, MenuReferenceT menuReference)
            : base(rendererState, deviceContext, parentViewModel, layoutContext, menuReference, false)
        {
            RenderedMenuStyle = DetermineMenuStyleFromLayoutContext(layoutContext);

            if (parentViewModel != null)
            {
                _parentViewModel = parentViewModel;
                parentViewModel.PropertyChanged += OnParentViewModelPropertyChanged;
            }
        }

        /// <summary>
        /// Re-applies the current layout when the parent's AggregatedReview changes. The change is
        /// ignored while no layout exists.
        /// </summary>
        private void OnParentViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // When the AggregatedReview bit changes, we must update our visibilities and re-render.
            if ((args != null) && (args.PropertyName == "AggregatedReview") && (CurrentLayout != null))
            {
                UpdateLayoutAndRaiseLayoutUpdatedEvent(CurrentLayout);
            }
        }

        /// <summary>
        /// Precedence runs from any group nesting, to page, to modeless window, and modal dialog is
        /// what remains. Example: GroupNesting 0, IsPage false, IsModal true gives Dialog;
        /// GroupNesting 1 gives Group whatever the other flags are.
        /// </summary>
        private static MenuStyleT DetermineMenuStyleFromLayoutContext(UidLayoutContext layoutContext)
        {
            if (layoutContext.GroupNesting > 0)
                return MenuStyleT.Group;

            if (layoutContext.IsPage)
                return MenuStyleT.Page;

            if (layoutContext.IsModal == false)
                return MenuStyleT.Window;

            return MenuStyleT.Dialog;
        }

        /// <summary>
        /// What happens depends on the initialization state. After success, usage is uninitialized
        /// first and base disposal runs in its continuation. When uninitialized or failed, base
        /// disposal runs now. While initializing, nothing more happens here, and
        /// MenuInitializationCompleted finishes the job when it sees _disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            _disposed = true;

            if (_parentViewModel != null)
            {
                _parentViewModel.PropertyChanged -= OnParentViewModelPropertyChanged;
            }

            if (InitializationState == InitializationState.InitializationSucceeded)
            {
                // base.Dispose runs only after the menu action controller has finished
                // uninitializing.
                UninitializeUsage(() => base.Dispose(disposing));
            }
            else if (InitializationState != InitializationState.Initializing)
            {
                base.Dispose(disposing);
            }
        }

        internal override void Update(object updatedLayout)
        {
            if (_disposed)
                return;

            base.Update(updatedLayout);

            // Starts an initialization that InitializeMenu(continuation) postponed because no
            // layout existed yet. The Uninitialized check stops a second start once initialization
            // is running or finished.
            if ((updatedLayout is MenuT) && (InitializationState == InitializationState.Uninitialized)
                                        && (_pendingInitializationCallack != null))
            {
                InitializeMenu();
            }
        }

        /// <summary>
        /// An earlier stored continuation is replaced, so if this is called twice while
        /// initializing, only the second continuation is ever called.
        /// </summary>
        internal void InitializeMenu(Action<bool> continuation)
        {
            if ((InitializationState == InitializationState.InitializationSucceeded)
             || (InitializationState == InitializationState.InitializationFailed))
            {
                continuation(InitializationState == InitializationState.InitializationSucceeded);
                return;
            }

            _pendingInitializationCallack = continuation;

            // Initialization is already running; its completion will call the continuation just
            // stored.
            if (InitializationState == InitializationState.Initializing)
                return;

            // With no layout yet, start waits for Update to receive a MenuT.
            if (CurrentLayout != null)
            {
                InitializeMenu();
            }
        }

        private void InitializeMenu()
        {
            InitializeUsage(MenuInitializationCompleted);
        }

        /// <summary>
        /// Completion callback from the base InitializeUsage. The base has already stored the final
        /// state, and on success it raises the layout updated event only after this returns.
        /// </summary>
        private void MenuInitializationCompleted(bool succeeded)
        {
            if (!succeeded)
            {
                // A menu that failed to initialize is hidden, and the base also reports IsEnabled
                // false.
                IsVisible = false;
            }

            if (_pendingInitializationCallack != null)
            {
                // The field is copied and cleared before the call, so the continuation runs only
                // once even if it leads to further calls on this object.
                Action<bool> pendingInitializationCallack = _pendingInitializationCallack;
                _pendingInitializationCallack = null;
                pendingInitializationCallack(succeeded);
            }

            // Handle a Dispose() call that came in while we were initializing.
            if (_disposed)
            {
                // Mirrors Dispose: after success, usage is uninitialized before base disposal;
                // after failure, base disposal runs directly.
                if (succeeded)
                {
                    UninitializeUsage(() => base.Dispose(true));
                }
                else
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Content rendering options for children are looked up against this style.
        /// </summary>
        public MenuStyleT RenderedMenuStyle { get; }

        // Child layout factories
        public void CreateChildViewModelAndView(object newLayoutItem, string nodePath, MenuStyleT? resolvedMenuStyle, out ViewModelBase viewModel, out UIElement view)
        {
            viewModel = null;
            view = null;

            if (IsLayoutItemValid(newLayoutItem) == false)
                return;

            switch (newLayoutItem)
            {
                case MenuReferenceT menuReference:
                {
                    CreateChildMenuViewModelAndView(menuReference, nodePath, resolvedMenuStyle, out viewModel, out view);
                    break;
                }
                default:
                {
                    CreateChildContentViewModelAndView(newLayoutItem, nodePath, ref viewModel, ref view);
                    break;
                }
            }
        }

        #region Private helpers for CreateChildViewModelAndView

        private void CreateChildMenuViewModelAndView(MenuReferenceT menuReference, string nodePath, MenuStyleT? menuStyle, out ViewModelBase viewModel, out UIElement view)
        {
            view = null;
            viewModel = null;

            // A reference whose style could not be resolved is not rendered.
            if (menuStyle == null)
                return;

            // Styles with no case below leave both outputs null.
            switch (menuStyle.Value)
            {
                case MenuStyleT.Menu:
                {
                    var inLayoutMenuViewModel = new InLayoutMenuViewModel(RendererState, DeviceContext, this, LayoutContext, menuReference);
                    viewModel = inLayoutMenuViewModel;
                    view = RendererState.ViewFactory.CreateInLayoutMenuView(inLayoutMenuViewModel);
                    break;
                }
                case MenuStyleT.Window:
                {
                    // The window button takes its modality from this layout, so a Window child
                    // inside a modal layout also opens modally.
                    CreateChildViewModelAndViewForWindowButton(menuReference, nodePath, LayoutContext.IsModal, out viewModel, out view);
                    break;
                }
                case MenuStyleT.Dialog:
                case MenuStyleT.EditDisplay:
                {
                    // Dialog and EditDisplay always open modally, whatever this layout's context
                    // is.
                    CreateChildViewModelAndViewForWindowButton(menuReference, nodePath, true, out viewModel, out view);
                    break;
                }
                case MenuStyleT.Page:
                {
                    CreateChildViewModelAndViewForPage(menuReference, nodePath, out viewModel, out view);
                    break;
                }
                case MenuStyleT.Group:
                case MenuStyleT.Record:
                case MenuStyleT.Collection:
                case MenuStyleT.ItemArray:
                {
                    CreateChildViewModelAndViewForGroup(menuReference, nodePath, out viewModel, out view);
                    break;
                }
                case MenuStyleT.Table:
                {
                    // The table gets a new context with nesting reset to 0, IsPage false and the
                    // fourth flag set, unlike the page and group contexts. The modal and method UI
                    // flags are carried over.
                    var ctx = new UidLayoutContext(0, LayoutContext.IsModal, false, true, LayoutContext.IsMethodUi);
                    var tableViewModel = new TableViewModel(RendererState, DeviceContext, this, ctx, menuReference);
                    viewModel = tableViewModel;
                    view = RendererState.ViewFactory.CreateUidTableView(tableViewModel);
                    break;
                }
            }
        }


        /// <summary>
        /// Takes ref parameters because the caller has already set both to null, and every early
        /// return leaves them that way.
        /// </summary>
        private void CreateChildContentViewModelAndView(object newLayoutItem, string nodePath, ref ViewModelBase viewModel, ref UIElement view)
        {
            var contentType = GetContentType(newLayoutItem);
            if (contentType == null)
                return;

            // The same content type can render in one menu style and not in another, because the
            // lookup uses this menu's RenderedMenuStyle.
            if (GetContentRenderingOption(RenderedMenuStyle, contentType.Value) == RenderingOption.None)
                return;

            switch (contentType.Value)
            {
                case ContentType.Variable:
                {
                    // The as casts here and below rely on GetContentType having matched the item's
                    // runtime type.
                    var parameter = newLayoutItem as ParameterT;
                    var parameterViewModel = ParameterViewModelBase.CreateParameterViewModel(RendererState, DeviceContext, parameter, this, false);
                    viewModel = parameterViewModel;
                    view = RendererState.ViewFactory.CreateUidParameterView(parameterViewModel);
                    break;
                }
                case ContentType.Graph:
                {
                    var graph = newLayoutItem as GraphT;
                    var graphViewModel = new GraphViewModel(RendererState, DeviceContext, graph, this);
                    viewModel = graphViewModel;
                    view = RendererState.ViewFactory.CreateUidGraphView(graphViewModel);
                    break;
                }
                case ContentType.Chart:
                {
                    // Unlike the other content types, charts are also filtered by NodePath.
                    CreateChildViewModelAndViewForChart(newLayoutItem, nodePath, this, out viewModel, out view);
                    break;
                }
                case ContentType.Grid:
                {
                    var gridViewModel = new GridViewModel(newLayoutItem as GridT, DeviceContext, this, RendererState);
                    viewModel = gridViewModel;
                    view = RendererState.ViewFactory.CreateUidGridView(gridViewModel);
                    break;
                }
                case ContentType.Image:
                {
                    var image = newLayoutItem as ImageT;
                    var imageViewModel = new ImageViewModel(RendererState, this.DeviceContext, this, LayoutContext, image);
                    viewModel = imageViewModel;
                    view = RendererState.ViewFactory.CreateUidImageView(imageViewModel);
                    break;
                }
                case ContentType.Method:
                {
                    var action = newLayoutItem as ActionT;
                    var actionViewModel = new ActionViewModel(RendererState, this.DeviceContext, action, this);
                    viewModel = actionViewModel;
                    view = RendererState.ViewFactory.CreateUidActionView(actionViewModel);
                    break;
                }
                case ContentType.Plugin:
                {
                    var plugin = newLayoutItem as PluginT;
                    var pluginViewModel = new PluginViewModel(RendererState, plugin, this);
                    viewModel = pluginViewModel;
                    view = RendererState.ViewFactory.CreateUidPluginView(pluginViewModel);
                    break;
                }
                case ContentType.StaticText:
                {
                    var textViewModel = new TextViewModel(newLayoutItem as string, RendererState, this);
                    viewModel = textViewModel;
                    view = RendererState.ViewFactory.CreateUidTextView(textViewModel);
                    break;
                }
            }
        }

        /// <summary>
        /// A button is created only when the reference's NodePath equals nodePath; otherwise both
        /// outputs are null.
        /// </summary>
        private void CreateChildViewModelAndViewForWindowButton(MenuReferenceT menuReference, string nodePath, bool isModal, out ViewModelBase viewModel, out UIElement view)
        {
            // MenuReferenceT with WINDOW, DIALOG or EDIT_DISPLAY styles
            // are rendered only by the LayoutViewModelBase.

            if (menuReference.NodePath != nodePath)
            {
                view = null;
                viewModel = null;
                return;
            }

            var windowButton = new WindowButtonViewModel(RendererState, DeviceContext, this, menuReference, isModal);
            viewModel = windowButton;
            view = RendererState.ViewFactory.CreateUidWindowButtonView(windowButton);
        }

        private void CreateChildViewModelAndViewForPage(object newLayoutItem, string nodePath, out ViewModelBase viewModel, out UIElement view)
        {
            // PAGE menu references are rendered by an AccordionExpander occupying the child area of it's parent.
            // PAGE menus are rendered by their own Page View, which anchors itself to the child area
            // Occupied by the accordion expander for his MenuReferenceT.

            if (!(newLayoutItem is MenuReferenceT pageReference) || (pageReference.NodePath != nodePath))
            {
                view = null;
                viewModel = null;
                return;
            }

            
            // The page context resets nesting to 0, sets IsPage and carries over the modal and
            // method UI flags.
            var pageLayoutContext = new UidLayoutContext(0, LayoutContext.IsModal, true, false, LayoutContext.IsMethodUi);
            var pageViewModel = new PageViewModel(RendererState, DeviceContext, pageLayoutContext, this, pageReference);
            FrameworkElement pageView = RendererState.ViewFactory.CreateUidPageView(pageViewModel);
            viewModel = pageViewModel;
            view = pageView;
        }

        private void CreateChildViewModelAndViewForGroup(object newLayoutItem, string nodePath, out ViewModelBase viewModel, out UIElement view)
        {
            var groupReference = newLayoutItem as MenuReferenceT;
            if ((groupReference == null) || (groupReference.NodePath != nodePath))
            {
                view = null;
                viewModel = null;
                return;
            }

            // Adding one nesting level makes the child's DetermineMenuStyleFromLayoutContext
            // return Group. Example: nesting 1 here gives 2 for the child.
            var nestedLayoutViewModelContext = new UidLayoutContext(LayoutContext.GroupNesting + 1, LayoutContext.IsModal, LayoutContext.IsPage, false, LayoutContext.IsMethodUi);
            
            var groupLayoutViewModel = new MenuLayoutViewModel(RendererState, DeviceContext, nestedLayoutViewModelContext, this, groupReference);
            FrameworkElement groupLayoutView = RendererState.ViewFactory.CreateUidGroupView(groupLayoutViewModel);

            viewModel = groupLayoutViewModel;
            view = groupLayoutView;

            // If the factory gives no view, the view model is still returned in viewModel, but it
            // is never initialized.
            if (view == null)
            {
                Trace(TraceEventTypes.Error, "Failed to create view for menu item ", viewModel.Label);
                return;
            }

            // Initialization starts only once the view exists. If the group has no layout yet, it
            // waits for the group's first MenuT update.
            groupLayoutViewModel.InitializeMenu(succeeded => LayoutViewModelInitializationCompleted(groupLayoutViewModel, groupLayoutView, succeeded));
        }

        /// <summary>
        /// On failure, shows a message with the menu label in quotes, then disposes the view model
        /// and, if it is disposable, the view. Exceptions from disposal are traced, not rethrown.
        /// On success nothing is done here.
        /// </summary>
        private void LayoutViewModelInitializationCompleted(MenuLayoutViewModel menuLayoutViewModel, FrameworkElement layoutView, bool succeeded)
        {
            if (succeeded == false)
            {
                RendererState.ShowMessageBox(MessageBoxKind.FailedToInitializeMenu, "'" + menuLayoutViewModel.Label + "'");

                try
                {
                    menuLayoutViewModel.Dispose();
                    if (layoutView is IDisposable disposableLayoutView)
                        disposableLayoutView?.Dispose();
                }
                catch (Exception ex)
                {
                    Trace(TraceEventTypes.Error, "Failed to dispose layout view model or view for {0}. Exception: {1}", menuLayoutViewModel.Label, ex);
                }
            }
        }

        /// <summary>
        /// The parent is passed in explicitly; the only caller passes this.
        /// </summary>
        private void CreateChildViewModelAndViewForChart(object newLayoutItem, string nodePath, MenuLayoutViewModelBase parentViewModel, out ViewModelBase viewModel, out UIElement view)
        {
            var chart = newLayoutItem as ChartT;
            if ((chart == null) || (chart.NodePath != nodePath))
            {
                view = null;
                viewModel = null;
                return;
            }

            var chartViewModel = new ChartViewModel(RendererState, DeviceContext, chart, parentViewModel);
            viewModel = chartViewModel;
            view = RendererState.ViewFactory.CreateUidChartView(chartViewModel);
        }

        #endregion

        #region Private helpers

        /// <summary>
        /// Just delegates to the renderer's view factory.
        /// </summary>
        public ITabView CreateTabView(UidLayoutSettings layoutSettings)
        {
            return RendererState.ViewFactory.CreateUidTabView(layoutSettings);
        }
        #endregion
    }
}
