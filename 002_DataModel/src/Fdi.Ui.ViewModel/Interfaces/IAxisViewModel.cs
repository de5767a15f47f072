namespace Fdi.Ui.ViewModel
{
    public interface IAxisViewModel : IViewModelBase
    {
    }
}
