/*
 * Shows a fixed piece of layout text. The text becomes both Label and Help at construction, and
 * the element is always visible with no update handling of its own.
 */
using System.Windows;
using Fdi.Ui.Presentation;

namespace Fdi.Ui.ViewModel.Content
{
    using Fdi.Ui.ViewModel.Layout;

    internal sealed class TextViewModel : ViewModelBase, ITextViewModel
    {
        private readonly LayoutViewModelBase _parentViewModel;

        #region Constructor/Destructor
        internal TextViewModel(string uidText, IUidRendererState rendereState, LayoutViewModelBase parentViewModel)
            : base(rendereState)
        {
            Label = Help = uidText;
            _parentViewModel = parentViewModel;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the ParentViewModel
        /// </summary>
        public ILayoutViewModelBase ParentViewModel
        {
            get
            {
                return _parentViewModel;
            }
        }

        /// <summary>
        /// IsVisible
        /// </summary>
        public bool IsVisible
        {
            get
            {
                // This is a constant, so no change notification is needed for IsVisible or
                // Visibility.
                return true;
            }
        }
        /// <summary>
        /// Visibility
        /// </summary>
        public Visibility Visibility
        {
            get
            {
                return Visibility.Visible;
            }
        }
        #endregion
    }
}
