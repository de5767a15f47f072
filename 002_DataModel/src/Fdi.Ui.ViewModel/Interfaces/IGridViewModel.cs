namespace Fdi.Ui.ViewModel
{
    public interface IGridViewModel : IContentViewModelBase
    {
    }
}
