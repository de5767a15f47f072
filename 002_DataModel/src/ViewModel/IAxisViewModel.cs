/*
 * Read-only axis description: name, label, units, optional nullable minimum and maximum, and
 * whether it is linear.
 */
namespace Fdi.Ui.ViewModel
{
    public interface IAxisViewModel : IViewModelBase
    {
        string Name { get; }

        string AxisLabel { get; }

        string Units { get; }

        double? Minimum { get; }

        double? Maximum { get; }

        bool Linear { get; }
    }
}
