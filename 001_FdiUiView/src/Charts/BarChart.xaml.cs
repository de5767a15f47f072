using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using Fdi.Ui.ViewModel;

namespace Fdi.Ui.View.Charts
{
    /// <summary>
    /// The vertical bar chart (VerticalBar): one column per source of the chart, the values of its
    /// parameters stacked from the bottom as bars in the source's line colour, scaled to the source's vertical axis.
    /// The bars follow the view model through their bindings.
    /// </summary>
    public partial class BarChart : ContentControl, IDisposable
    {
        public static readonly DependencyProperty PlotHeightProperty =
            DependencyProperty.Register("PlotHeight", typeof(double), typeof(BarChart), new PropertyMetadata(0.0));

        private readonly IChartViewModel _viewModel;

        public BarChart(IChartViewModel viewModel)
        {
            _viewModel = viewModel;
            // The language is set before the XAML is loaded so that the bindings it creates format
            // numbers in the view model's culture, not the WPF default of en-US.
            this.SetValue(LanguageProperty, XmlLanguage.GetLanguage(viewModel.CurrentCulture.Name));
            InitializeComponent();
            this.DataContext = viewModel;
        }

        /// <summary>The height the bars share; the height of the plot area less the source labels.</summary>
        public double PlotHeight
        {
            get { return (double)GetValue(PlotHeightProperty); }
            set { SetValue(PlotHeightProperty, value); }
        }

        public void Dispose()
        {
            this.DataContext = null;
            // The view owns the view model and disposes it with itself. The DataContext is cleared
            // first so the bindings detach before the view model goes away.
            _viewModel.Dispose();
        }

        private void OnPlotAreaSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Leave room for the source label under each column.
            PlotHeight = Math.Max(0, e.NewSize.Height - 2 * FontSize);
        }
    }

    /// <summary>
    /// The length of a bar: the part of the axis range (minimum, maximum) the value covers, times the height of the plot.
    /// An axis without a minimum starts at 0; one without a maximum ends at 100.
    /// </summary>
    internal class BarLengthConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // values are value, axis minimum, axis maximum and plot height, in that order. A value
            // or height that is not yet a double (for example, an unresolved binding) draws no
            // bar.
            if (!(values[0] is double) || !(values[3] is double))
            {
                return 0.0;
            }

            double value = (double)values[0];
            double minimum = values[1] is double ? (double)values[1] : 0;
            double maximum = values[2] is double ? (double)values[2] : 100;
            double plotHeight = (double)values[3];
            // A NaN value, or a range with no width or an inverted range, gives no bar. This also
            // keeps the division below from dividing by zero or going negative.
            if (double.IsNaN(value) || maximum <= minimum)
            {
                return 0.0;
            }

            // For example, minimum 0, maximum 200, value 50 and height 300 give 0.25 * 300 = 75.
            // Values outside the range are clamped to an empty or a full bar.
            double ratio = Math.Max(0, Math.Min(1, (value - minimum) / (maximum - minimum)));
            return ratio * plotHeight;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The brush of a source's line colour; the first colour of the palette where the source gives none.
    /// </summary>
    internal class LineColorBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A fresh index on every call, so every source without a colour gets the same first
            // palette colour rather than stepping through the palette.
            int defaultColorIndex = 0;
            return Palette.GetLineColor(value as Color?, ref defaultColorIndex);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
