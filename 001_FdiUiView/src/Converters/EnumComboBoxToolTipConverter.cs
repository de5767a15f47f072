/*
 * Builds a tooltip for a combo box only when its text would not fit. values[0] is the text, and
 * values[1] is the ComboBox, whose DataContext must be a parameter view model. The text is
 * measured with the box's font and the view model's culture. If it is wider than ActualWidth, a
 * CustomToolTip with the full text is returned; otherwise null, which shows no tooltip.
 */
using Fdi.Ui.View.Controls;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Fdi.Ui.ViewModel;

namespace Fdi.Ui.View.Converters
{
    using Fdi.Ui.View.Charts;
    class EnumComboBoxToolTipConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Count() < 3)
                return null;
            string text = values[0] as string;
            if (string.IsNullOrEmpty(text))
                return null;
            ComboBox comboBox = values[1] as ComboBox;
            if (comboBox == null)
                return null;
            IParameterViewModelBase viewModel = comboBox.DataContext as IParameterViewModelBase;
            if (viewModel == null)
                return null;
            Typeface fontFamily = new Typeface(comboBox.FontFamily, comboBox.FontStyle, comboBox.FontWeight, comboBox.FontStretch);
            FormattedText formattedText = new FormattedText(text, viewModel.CurrentCulture, comboBox.FlowDirection, fontFamily, comboBox.FontSize, comboBox.Foreground);
            // Trailing spaces count toward the width, so text padded with spaces can still trigger
            // the tooltip.
            double textWidth = formattedText.WidthIncludingTrailingWhitespace;
            if (comboBox.ActualWidth < textWidth)
                return new CustomToolTip { Content = text };

            return null;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) { throw new NotImplementedException(); }
    }
}
