/*
 * Read-only view of one chart parameter: numeric value, display format, change state, status info,
 * tooltip text and colour, state image, and visibility as bool and WPF Visibility.
 */
using System.Windows;
using System.Windows.Media;

namespace Fdi.Ui.ViewModel
{
    public interface IChartParameterViewModel : IViewModelBase
    {
        double Value { get; }

        string DisplayFormat { get; }

        ChangeState ChangeState { get; }

        string StatusInfo { get; }

        string ChangeStateToolTipText { get; }

        Brush ChangeStateToolTipTextColor { get; }

        object ChangeStateImage { get; }

        Visibility Visibility { get; }

        bool IsVisible { get; }
    }
}
