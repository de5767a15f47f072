/*
 * Menu layout page, told when it is selected and unselected.
 */
using Fdi.Ui.DataModel;

namespace Fdi.Ui.ViewModel
{
    public interface IPageViewModel : IMenuLayoutViewModel
    {
        MenuT CurrentLayout { get; }

        void PageSelected();

        void PageUnselected();
    }
}
