using System;
using System.IO;
using System.Reflection;
using System.Windows;
using Fdi.Ui.ViewModel;

namespace Fdi.Ui.View
{
    /// <summary>
    /// Represents an abstract class that must be implemented by the end users who desires to provide
    /// custom views for the base Fdi Client implementation. The instance of this class must be published
    /// by using <see cref="Fdi.Ui.UiEngine.CreateDefaultUipManager"/> method.
    /// </summary>
    public abstract class ViewsFactory : IDisposable
    {
        /// <summary>
        /// This method will be called once per every combination of culture information and
        /// synchronization context and the UIP manager. The implementor must update the values of
        /// the localized resources asynchronously. End users must provide localized to widget binding for example main menu titles, grid captions 
        /// for the location of the icon to be bound for the selected language. 
        /// </summary>
        /// <param name="localizesResources">The localized resources instance.</param>
        /// <param name="currentCulture">The culture information.</param>
        public abstract void SetLocalizedResources(LocalizedResources localizesResources, System.Globalization.CultureInfo currentCulture);

        /// <summary>
        /// Creates a view for the root menu.
        /// </summary>
        /// <param name="viewModel">The view model implementation.</param>
        /// <returns>An instance of user interface element.</returns>
        public abstract FrameworkElement CreateRootMenuView(IRootMenuViewModel viewModel);
        
        /// <summary>
        /// Creats a view for a menu item that is in the root menu.
        /// </summary>
        /// <param name="viewModel">The view model implementation.</param>
        /// <returns>An instance of user interface element.</returns>
        public abstract FrameworkElement CreateRootMenuItemView(IMenuItemViewModel viewModel);

        /// <summary>
        /// Creates a view for a uid layout element.
        /// </summary>
        /// <param name="viewModel">The view model implementation.</param>
        /// <returns>An instance of user interface element.</returns>
        public abstract FrameworkElement CreateUidLayoutView(IMenuLayoutViewModel viewModel);

        /// <summary>
        /// Creates a view for the menu that opens inside layout.
        /// </summary>
        /// <param name="viewModel">The view model implementation.</param>
        /// <returns>An instance of user interface element.</returns>
        public abstract FrameworkElement CreateInLayoutMenuView(IInLayoutMenuViewModel viewModel);

        /// <summary>
        /// Creates a view for a menu item that opens inside layout.
        /// </summary>
        /// <param name="viewModel">The view model implementation.</param>
        /// <returns>An instance of user interface element.</returns>
        public abstract FrameworkElement CreateInLayoutMenuItemView(IMenuItemViewModel viewModel);

        /// <summary>
        /// Creates a view to host UIP plugins.
        /// </summary>
        /// <param name="viewModel">The view model implementation.</param>
        /// <returns>An instance of user interface element.</returns>
        public abstract FrameworkElement CreateUidPluginView(IPluginViewModel viewModel);

        /// <summary>
        /// Creates a view to host images.
        /// </summary>
        /// <param name="viewModel">The view model implementation.</param>
        /// <returns>An instance of user interface element.</returns>
        public abstract FrameworkElement CreateUidImageView(IImageViewModel viewModel);

        /// <summary>
        /// Creates a view for text.
        /// </summary>
        /// <param name="viewModel">The view model implementation.</param>
        /// <returns>An instance of user interface element.</returns>
        public abstract FrameworkElement CreateUidTextView(ITextViewModel viewModel);

        /// <summary>
        /// Creates a view for a parent container that can show pages.
        /// </summary>
        /// <param name="layoutSettings">The layout setting for uid and upi plugins.</param>
        /// <returns>An instance of user interface element.</returns>
        public abstract ITabView CreateUidTabView(UidLayoutSettings layoutSettings);

        /// <summary>
        /// Creates a view for a page.
        /// </summary>
        /// <param name="viewModel">The view model implementation.</param>
        /// <returns>An instance of user interface element.</returns>
        public abstract FrameworkElement CreateUidPageView(IPageViewModel viewModel);

        /// <summary>
        /// Creates a view for a group.
        /// </summary>
        /// <param name="viewModel">The view model implementation.</param>
        /// <returns>An instance of user interface element.</returns>
        public abstract FrameworkElement CreateUidGroupView(IMenuLayoutViewModel viewModel);

        /// <summary>
        /// Creates a view for a chart.
        /// </summary>
        /// <param name="viewModel">The view model implementation.</param>
        /// <returns>An instance of user interface element.</returns>
        public abstract FrameworkElement CreateUidChartView(IChartViewModel viewModel);

        /// <summary>
        /// Creates a view for a graph.
        /// </summary>
        /// <param name="viewModel">The view model implementation.</param>
        /// <returns>An instance of user interface element.</returns>
        public abstract FrameworkElement CreateUidGraphView(IGraphViewModel viewModel);

        /// <summary>
        /// Creates a view for a parameter.
        /// </summary>
        /// <param name="viewModel">The view model implementation.</param>
        /// <returns>An instance of user interface element.</returns>
        public abstract FrameworkElement CreateUidParameterView(IParameterViewModelBase viewModel);

        /// <summary>
        /// Creates a view for a table.
        /// </summary>
        /// <param name="viewModel">The view model implementation.</param>
        /// <returns>An instance of user interface element.</returns>
        public abstract FrameworkElement CreateUidTableView(ITableViewModel viewModel);

        /// <summary>
        /// Creates a view for an item inside table.
        /// </summary>
        /// <param name="viewModel">The view model implementation.</param>
        /// <returns>An instance of user interface element.</returns>
        public abstract FrameworkElement CreateUidTableItemView(IViewModelBase viewModel);

        /// <summary>
        /// Creates a view for a grid.
        /// </summary>
        /// <param name="viewModel">The view model implementation.</param>
        /// <returns>An instance of user interface element.</returns>
        public abstract FrameworkElement CreateUidGridView(IGridViewModel viewModel);

        /// <summary>
        /// Creates a view for an action component.
        /// </summary>
        /// <param name="viewModel">The view model implementation.</param>
        /// <returns>An instance of user interface element.</returns>
        public abstract FrameworkElement CreateUidActionView(IActionViewModel viewModel);

        /// <summary>
        /// Creates a view for a window button of a uipplugin host window.
        /// </summary>
        /// <param name="viewModel">The view model implementation.</param>
        /// <returns>An instance of user interface element.</returns>
        public abstract FrameworkElement CreateUidWindowButtonView(IWindowButtonViewModel viewModel);

        /// <summary>
        /// Creates a view for an action area component that is a container for all the actions of an uip.
        /// It is a part of the uip titlebar implementation.
        /// </summary>
        /// <param name="viewModel">An instance of <see cref="IUipActionAreaViewModel"/>.</param>
        /// <returns>An instance of user interface element.</returns>
        public abstract FrameworkElement CreateUidActionAreaView(IUipActionAreaViewModel viewModel);

        /// <summary>
        /// Creates a view for an pending action.
        /// </summary>
        /// <param name="viewModel">The actions view model.</param>
        /// <returns>An instance of user interface element.</returns>
        public abstract FrameworkElement CreatePendingActionView(IPendingActionViewModel viewModel);
        
        /// <summary>
        /// Creates a view for a single layout item view.
        /// </summary>
        /// <param name="viewModel">The view model for the single layout item window.</param>
        /// <returns>An instance of user interface element.</returns>
        public abstract FrameworkElement CreateSingleLayoutItemWindowView(ISingleLayoutItemWindowViewModel viewModel);

        /// <summary>
        /// Returns an instance of build in UIP views factory.
        /// </summary>
        /// <returns>Instance of build in UIP views factory.</returns>
        public static ViewsFactory GetDefaultViewFactory()
        {
            // The default implementation is loaded from a file next to this assembly rather than
            // by reference. The file must be deployed in the same folder under exactly this name,
            // or LoadFrom throws.
            var assembly
                = Assembly.LoadFrom(
                    Path.Combine(
                        Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName,
                        "Fdi.Ui.View2.1.8.dll"));

            // GetType returns null when no type has this full name, and CreateInstance then
            // throws. The type also needs a public parameterless constructor.
            var factory
                = assembly.GetType("Fdi.Ui.View.DefaultViewFactory");
            
            // Each call creates a new instance. Repository keys compare factories by reference, so
            // every instance gets its own set of localized resources and its own Disposed cleanup.
            // The cast throws unless the loaded type derives from this ViewsFactory.
            return (ViewsFactory)(Activator.CreateInstance(factory));
        }

        /// <summary>
        /// Implements the <see cref="IDisposable.Dispose"/> to free up the all active instance
        /// of <see cref="LocalizedResources"/>.
        /// </summary>
        public void Dispose()
        {
            // Suppressing finalization first means a finalizer in a subclass never runs once
            // Dispose has been called, even if Dispose(true) throws.
            GC.SuppressFinalize(this);
            // Subclass cleanup runs before Disposed is raised. If it throws, the event is skipped
            // and the repository keeps its entries for this factory.
            this.Dispose(true);

            // The repository's handler removes every localized resources entry for this factory
            // and then unsubscribes itself. A second Dispose call therefore runs Dispose(true)
            // again but no longer reaches the repository.
            if (this.Disposed != null)
            {
                this.Disposed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Internal, so only this assembly can subscribe. Derived factories learn of disposal by
        /// overriding Dispose(bool) instead.
        /// </summary>
        internal event EventHandler Disposed;

        /// <summary>
        /// Override this method to dispose resources.
        /// </summary>
        /// <param name="disposing">True to close all resources.</param>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
