namespace Fdi.Ui.ViewModel
{
    public interface IChartViewModel : IContentViewModelBase
    {
    }
}
