namespace Fdi.Ui.ViewModel
{
    public interface IVectorViewModel : IContentViewModelBase
    {
    }
}
