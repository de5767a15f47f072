/*
 * Chooses the data template for chart tooltip content by testing the item's runtime type and
 * returning a keyed template from one resource dictionary.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Fdi.Ui.ViewModel;

namespace Fdi.Ui.View.Charts
{
    /// <summary>
    /// A template selector for the Chart's custom tooltip
    /// </summary>
    /// <seealso cref="System.Windows.Controls.DataTemplateSelector" />
    internal class ToolTipContentTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Static, so the dictionary is loaded once on first use of this type and shared by every
        /// selector instance.
        /// </summary>
        private static readonly ResourceDictionary _resourceDictionary = new ResourceDictionary{Source = new Uri("/Fdi.Ui.View2.1.8;component/Charts/Generic.xaml", UriKind.RelativeOrAbsolute)};

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Checks run in the same order as CustomToolTip's content checks, so an item matching
            // several types gets the first template. A missing key or a non-template entry yields
            // null through the as cast.
            if (item is ChartSeriesDataItem)
            {
                return _resourceDictionary["ChartSeriesDataItemToolTipDataTemplate"] as DataTemplate;
            }
            if (item is IWaveformViewModel)
            {
                return _resourceDictionary["WaveformToolTipDataTemplate"] as DataTemplate;
            }
            if (item is IChartParameterViewModel)
            {
                return _resourceDictionary["ChartSeriesToolTipDataTemplate"] as DataTemplate;
            }
            if (item is LabelHelpToolTipViewModel)
            {
                return _resourceDictionary["LabelHelpToolTipViewModelDataTemplate"] as DataTemplate;
            }
            if(item is IAxisViewModel)
            {
                return _resourceDictionary["AxisToolTipTemplate"] as DataTemplate;
            }

            // Null and unmatched items fall through to the default template.
            return _resourceDictionary["DefaultToolTipDataTemplate"] as DataTemplate;
        }
    }
}
