/*
 * Marker for enumeration parameter view models; declares no members of its own.
 */
namespace Fdi.Ui.ViewModel
{
    public interface IEnumerationViewModel : IParameterViewModelBase
    {
    }
}
