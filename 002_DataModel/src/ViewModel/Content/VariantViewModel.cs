/*
 * Wraps one layout variant so that its Item can be bound as ItemValue, with an empty label and
 * help.
 */
using System.Windows;
using Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;

namespace Fdi.Ui.ViewModel.Content
{
    internal class VariantViewModel : ViewModelBase, IVariantViewModel
    {
        #region Backing fields

        private readonly VariantT _uidVariant;
        #endregion

        internal VariantViewModel(VariantT uidVariant, IUidRendererState rendererState)
            : base(rendererState)
        {
            Label = Help = string.Empty;
            _uidVariant = uidVariant;
        }

        #region Public Properties

        public object ItemValue
        {
            get
            {
                // A null variant yields a null ItemValue instead of throwing.
                if (_uidVariant == null)
                {
                    return null;
                }

                return _uidVariant.Item;
            }
        }

        #endregion
    }
}
