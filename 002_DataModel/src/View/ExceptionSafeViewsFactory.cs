/*
 * Wraps another ViewsFactory so that an exception thrown while setting resources or building a
 * view is written to the trace instead of propagating. Each Create override forwards to the
 * wrapped factory through the generic Create helper, which returns null on failure, so callers
 * must accept a null view. SetLocalizedResources uses the same trace path but has nothing to
 * return. Disposing the wrapper also disposes the wrapped factory.
 */
using System;
using System.Globalization;
using System.Windows;
using Fdi.Ui.ViewModel;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui.View
{
    /// <summary>
    /// A <see cref="ViewsFactory"/> around another one that keeps a view's failure from reaching the host:
    /// a view that fails to be created is traced and not shown.
    /// </summary>
    internal sealed class ExceptionSafeViewsFactory : ViewsFactory
    {
        /// <summary>
        /// The factory that does the real work; every call is forwarded to it, and it is disposed
        /// along with this wrapper.
        /// </summary>
        private readonly ViewsFactory _viewsFactory;
        /// <summary>
        /// May be null; TraceFailure then drops the failure without any record because of the
        /// null-conditional call.
        /// </summary>
        private readonly ITrace _trace;

        internal ExceptionSafeViewsFactory(ViewsFactory viewsFactory, ITrace trace)
        {
            _viewsFactory = viewsFactory;
            _trace = trace;
        }

        /// <summary>
        /// A failure here is only traced, and the caller gets no sign that the resources were not
        /// applied.
        /// </summary>
        public override void SetLocalizedResources(LocalizedResources localizesResources, CultureInfo currentCulture)
        {
            try
            {
                _viewsFactory.SetLocalizedResources(localizesResources, currentCulture);
            }
            catch (Exception exception)
            {
                TraceFailure("SetLocalizedResources", exception);
            }
        }

        /// <summary>
        /// This and every Create override below return null instead of throwing when the wrapped
        /// factory fails. The string passed to Create is the operation name that appears in the
        /// trace message.
        /// </summary>
        public override FrameworkElement CreateRootMenuView(IRootMenuViewModel viewModel)
        {
            return Create(() => _viewsFactory.CreateRootMenuView(viewModel), "CreateRootMenuView");
        }

        public override FrameworkElement CreateRootMenuItemView(IMenuItemViewModel viewModel)
        {
            return Create(() => _viewsFactory.CreateRootMenuItemView(viewModel), "CreateRootMenuItemView");
        }

        public override FrameworkElement CreateUidLayoutView(IMenuLayoutViewModel viewModel)
        {
            return Create(() => _viewsFactory.CreateUidLayoutView(viewModel), "CreateUidLayoutView");
        }

        public override FrameworkElement CreateInLayoutMenuView(IInLayoutMenuViewModel viewModel)
        {
            return Create(() => _viewsFactory.CreateInLayoutMenuView(viewModel), "CreateInLayoutMenuView");
        }

        public override FrameworkElement CreateInLayoutMenuItemView(IMenuItemViewModel viewModel)
        {
            return Create(() => _viewsFactory.CreateInLayoutMenuItemView(viewModel), "CreateInLayoutMenuItemView");
        }

        public override FrameworkElement CreateUidPluginView(IPluginViewModel viewModel)
        {
            return Create(() => _viewsFactory.CreateUidPluginView(viewModel), "CreateUidPluginView");
        }

        public override FrameworkElement CreateUidImageView(IImageViewModel viewModel)
        {
            return Create(() => _viewsFactory.CreateUidImageView(viewModel), "CreateUidImageView");
        }

        public override FrameworkElement CreateUidTextView(ITextViewModel viewModel)
        {
            return Create(() => _viewsFactory.CreateUidTextView(viewModel), "CreateUidTextView");
        }

        /// <summary>
        /// ITabView is an interface and so a reference type, which satisfies the class constraint
        /// of Create; a failure yields null here too.
        /// </summary>
        public override ITabView CreateUidTabView(UidLayoutSettings layoutSettings)
        {
            return Create(() => _viewsFactory.CreateUidTabView(layoutSettings), "CreateUidTabView");
        }

        public override FrameworkElement CreateUidPageView(IPageViewModel viewModel)
        {
            return Create(() => _viewsFactory.CreateUidPageView(viewModel), "CreateUidPageView");
        }

        public override FrameworkElement CreateUidGroupView(IMenuLayoutViewModel viewModel)
        {
            return Create(() => _viewsFactory.CreateUidGroupView(viewModel), "CreateUidGroupView");
        }

        public override FrameworkElement CreateUidChartView(IChartViewModel viewModel)
        {
            return Create(() => _viewsFactory.CreateUidChartView(viewModel), "CreateUidChartView");
        }

        public override FrameworkElement CreateUidGraphView(IGraphViewModel viewModel)
        {
            return Create(() => _viewsFactory.CreateUidGraphView(viewModel), "CreateUidGraphView");
        }

        public override FrameworkElement CreateUidParameterView(IParameterViewModelBase viewModel)
        {
            return Create(() => _viewsFactory.CreateUidParameterView(viewModel), "CreateUidParameterView");
        }

        public override FrameworkElement CreateUidTableView(ITableViewModel viewModel)
        {
            return Create(() => _viewsFactory.CreateUidTableView(viewModel), "CreateUidTableView");
        }

        public override FrameworkElement CreateUidTableItemView(IViewModelBase viewModel)
        {
            return Create(() => _viewsFactory.CreateUidTableItemView(viewModel), "CreateUidTableItemView");
        }

        public override FrameworkElement CreateUidGridView(IGridViewModel viewModel)
        {
            return Create(() => _viewsFactory.CreateUidGridView(viewModel), "CreateUidGridView");
        }

        public override FrameworkElement CreateUidActionView(IActionViewModel viewModel)
        {
            return Create(() => _viewsFactory.CreateUidActionView(viewModel), "CreateUidActionView");
        }

        public override FrameworkElement CreateUidWindowButtonView(IWindowButtonViewModel viewModel)
        {
            return Create(() => _viewsFactory.CreateUidWindowButtonView(viewModel), "CreateUidWindowButtonView");
        }

        public override FrameworkElement CreateUidActionAreaView(IUipActionAreaViewModel viewModel)
        {
            return Create(() => _viewsFactory.CreateUidActionAreaView(viewModel), "CreateUidActionAreaView");
        }

        public override FrameworkElement CreatePendingActionView(IPendingActionViewModel viewModel)
        {
            return Create(() => _viewsFactory.CreatePendingActionView(viewModel), "CreatePendingActionView");
        }

        public override FrameworkElement CreateSingleLayoutItemWindowView(ISingleLayoutItemWindowViewModel viewModel)
        {
            return Create(() => _viewsFactory.CreateSingleLayoutItemWindowView(viewModel), "CreateSingleLayoutItemWindowView");
        }

        /// <summary>
        /// Only an explicit Dispose releases the wrapped factory. On the finalizer path, where
        /// disposing is false, only the base class cleanup runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _viewsFactory.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs the forwarded call and catches every exception type, so a failing view never
        /// reaches the caller. The class constraint is what allows null as the failure result.
        /// Example: if CreateUidChartView throws, the trace receives "CreateUidChartView failed: "
        /// followed by the exception text, and the caller receives null.
        /// </summary>
        private T Create<T>(Func<T> create, string operation) where T : class
        {
            try
            {
                return create();
            }
            catch (Exception exception)
            {
                TraceFailure(operation, exception);
                return null;
            }
        }

        /// <summary>
        /// Logs at Error level under the "ViewsFactory" category. string.Format renders the
        /// exception through its ToString, which includes the message and the stack trace.
        /// </summary>
        private void TraceFailure(string operation, Exception exception)
        {
            _trace?.TraceEvent(TraceEventTypes.Error, "ViewsFactory", string.Format("{0} failed: {1}", operation, exception));
        }
    }
}
