/*
 * Picks the data grid template for a waveform from the WaveformType carried in a CustomTuple item,
 * and looks the template up by key in the container's resources. Items of any other type, a
 * waveform type not listed, or a container that is not a FrameworkElement get null.
 */
using System.Windows;
using System.Windows.Controls;
using Fdi.Ui.ViewModel;

namespace Fdi.Ui.View
{
    internal class WaveformGridSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var element = container as FrameworkElement;

            // FindResource is a FrameworkElement member, so other containers cannot resolve a
            // template.
            if (element == null)
            {
                return null;
            }

            var tuple = item as CustomTuple<IWaveformViewModel, WaveformType>;

            if (tuple != null)
            {
                switch (tuple.Item2)
                {
                    // The three point-list kinds share one template, while horizontal and vertical
                    // waveforms each get their own.
                    case WaveformType.XOnly:
                    case WaveformType.XY:
                    case WaveformType.YT:
                        return element.FindResource("XYOrYTWaveformDataGrid") as DataTemplate;

                    case WaveformType.Horizontal:
                        return element.FindResource("HorizontalWaveformDataGrid") as DataTemplate;

                    case WaveformType.Vertical:
                        return element.FindResource("VerticalWaveformDataGrid") as DataTemplate;
                }
            }
            return null;
        }
    }
}
