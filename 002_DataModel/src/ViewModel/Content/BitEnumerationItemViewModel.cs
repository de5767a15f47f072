/*
 * Holds one bit of a bit enumeration: its mask in Value, its label, and a three-state CheckedState
 * that BitEnumerationViewModel sets from the parameter's current value.
 */
using Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui.ViewModel.Content
{
    internal class BitEnumerationItemViewModel : ViewModelBase, IBitEnumerationItemViewModel
    {
        private bool? _checkedState;

        internal BitEnumerationItemViewModel(Fdi.Ui.Presentation.IUidRendererState rendererState)
            : base(rendererState)
        {
        }

        public ulong Value { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Null means the bit's state is unknown; the setter raises a change notification on every
        /// assignment, even an unchanged one.
        /// </summary>
        public bool? CheckedState
        {
            get
            {
                return _checkedState;
            }

            set
            {
                _checkedState = value;
                OnPropertyChanged("CheckedState");
            }
        }
    }
}
