namespace Fdi.Ui.ViewModel
{
    public interface IGraphViewModel : IContentViewModelBase
    {
    }
}
