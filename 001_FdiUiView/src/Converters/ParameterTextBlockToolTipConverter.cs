/*
 * Gives a TextBlock a tooltip with its full text only when that text is wider than the block's
 * ActualWidth. values[0] must be the TextBlock, whose DataContext supplies the culture through any
 * view model, and values[1] the text. Missing or mismatched inputs, or empty text, return null and
 * so no tooltip. Width is measured with the block's own font settings.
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
    class ParameterTextBlockToolTipConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {   //values第一个为文本框元素，第2个为目标文本，第3个为本地化文本
            if (values == null || values.Count() < 3)
                return null;
            TextBlock textBlock = values[0] as TextBlock;
            if (textBlock == null)
                return null;
            string text = values[1] as string;
            if (string.IsNullOrEmpty(text))
                return null;
            IViewModelBase viewModel = textBlock.DataContext as IViewModelBase;
            if (viewModel == null)
                return null;
            Typeface fontFamily = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);
            // Example: if the measured width is 140 and ActualWidth is 120, a CustomToolTip
            // holding the text is returned; at a width of 100 it returns null.
            FormattedText formattedText = new FormattedText(text, viewModel.CurrentCulture, textBlock.FlowDirection, fontFamily, textBlock.FontSize, textBlock.Foreground);
            double textWidth = formattedText.WidthIncludingTrailingWhitespace;
            if (textBlock.ActualWidth < textWidth)
                return new CustomToolTip { Content = text };
            
            return null;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) { throw new NotImplementedException(); }
    }
}
