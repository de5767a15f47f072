using System.Windows;
using System.Windows.Input;
using Fdi.Ui.Common;
using Fdi.Ui.DataModel;
using Fdi.Ui.ViewModel.Layout;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui.ViewModel.Content
{
    /// <summary>
    /// View-model for Window Button.
    /// </summary>
    internal sealed class WindowButtonViewModel : ViewModelBase, IWindowButtonViewModel
    {
        #region Private Fields

        /// <summary>
        /// _menuReference is the only field that Update replaces; IsVisible and the open-window
        /// call always read the latest value from it.
        /// </summary>
        private readonly DeviceContext _deviceContext;
        private readonly Presentation.IUidRendererState _rendererState;
        private readonly ICommand _openWindow;
        private readonly bool _isModal;
        private readonly MenuLayoutViewModelBase _parentMenuLayoutViewModel;
        private MenuReferenceT _menuReference;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowButtonViewModel" /> class.
        /// </summary>
        /// <param name="rendererState">The rendererState.</param>
        /// <param name="deviceContext">The device context object.</param>
        /// <param name="parentMenuLayoutViewModel">Parent menu layout view model.</param>
        /// <param name="menuReference">The menu reference.</param>
        /// <param name="isModal">If set to <c>true</c> [is modal].</param>
        internal WindowButtonViewModel(
            Presentation.IUidRendererState rendererState,
            DeviceContext deviceContext,
            MenuLayoutViewModelBase parentMenuLayoutViewModel,
            MenuReferenceT menuReference,
            bool isModal) : base(rendererState)
        {
            // _rendererState keeps the renderer state so the command can open the window; the base
            // class also receives it.
            _rendererState = rendererState;
            _deviceContext = deviceContext;
            _parentMenuLayoutViewModel = parentMenuLayoutViewModel;            
            _menuReference = menuReference;
            _isModal = isModal;

            // Label and Help are copied from the reference given at construction.
            Label = menuReference.Label;
            Help = menuReference.Help;
            // The command's CanExecute follows IsVisible, so a hidden button cannot be clicked.
            _openWindow = new DelegateCommand(ExecuteOpenWindow, CanExecuteOpenWindow);
        }

        /// <summary>
        /// Update the view-model with the latest updated layout.
        /// </summary>
        /// <param name="updatedLayout">The updated layout.</param>
        internal override void Update(object updatedLayout)
        {
            // Any other type, including null, is traced and ignored. The previous reference stays,
            // and base.Update is not called.
            var menuReference = updatedLayout as MenuReferenceT;
            if (menuReference == null)
            {
                Trace(TraceEventTypes.Error,
                    "Layout update for window or dialog is of unexpected type {0}. ", updatedLayout?.GetType());
                return;
            }

            // The reference is replaced before base.Update, so its handlers already see the new
            // values.
            Update(menuReference);
            base.Update(updatedLayout);
        }

        /// <summary>
        /// Update the view-model with the latest updated layout.
        /// </summary>
        /// <param name="menuReference">The menu reference.</param>
        private void Update(MenuReferenceT menuReference)
        {
            _menuReference = menuReference;
            // Visibility derives from IsVisible, and IsVisible derives from the reference, so all
            // three are raised.
            OnPropertyChanged(nameof(MenuReference));
            OnPropertyChanged(nameof(IsVisible));
            OnPropertyChanged(nameof(Visibility));
        }

        #region IWindowButtonViewModel Members

        /// <summary>
        /// Gets the menu reference.
        /// </summary>
        public MenuReferenceT MenuReference => _menuReference;
        /// <summary>
        /// Gets the parent view model.
        /// </summary>
        public ILayoutViewModelBase ParentViewModel => _parentMenuLayoutViewModel;
        /// <summary>
        /// Gets a value indicating whether this instance is dialog.
        /// </summary>
        public bool IsDialog => _isModal;
        /// <summary>
        /// Gets the open window command.
        /// </summary>
        public ICommand OpenWindowCommand => _openWindow;
        /// <summary>
        /// Gets a value indicating whether this instance is visible.
        /// </summary>
        public bool IsVisible => !_menuReference.VisibilitySpecified || _menuReference.Visibility;
        /// <summary>
        /// Gets the visibility.
        /// </summary>
        public Visibility Visibility => IsVisible ? Visibility.Visible : Visibility.Hidden;

        /// <summary>
        /// Determines whether this instance [can execute open window] the specified parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>
        ///   <c>true</c> if this instance [can execute open window] the specified parameter; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecuteOpenWindow(object parameter)
        {
            // A Visibility flag counts only when VisibilitySpecified is set. For example, with
            // VisibilitySpecified false and Visibility false, the button is still visible.
            return IsVisible;
        }

        /// <summary>
        /// Executes the open window.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void ExecuteOpenWindow(object parameter)
        {
            // Visibility is checked again here because Execute can be called without consulting
            // CanExecute, or after visibility has changed.
            if (!IsVisible)
            {
                Trace(TraceEventTypes.Error, "Attempt to open invisible window");
                return;
            }

            // Passes the reference that is current at click time, which may come from a later
            // Update.
            _rendererState.OpenDetailsWindow(_deviceContext, _parentMenuLayoutViewModel, _menuReference, _isModal);
        }

        #endregion IWindowButtonViewModel Members
    }
}
