/*
 * Marker for boolean parameter view models; adds nothing to the parameter base.
 */
namespace Fdi.Ui.ViewModel
{
    public interface IBooleanParameterViewModel : IParameterViewModelBase
    {
    }
}
