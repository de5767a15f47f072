/*
 * Turns a tree level into a left margin of 19 units per level; for example, level 2 gives a left
 * inset of 38. The value must be a boxed int.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Fdi.Ui.View.Converters
{
    class LevelToIndentConverter : IValueConverter
    {
        private const double IndentSize = 19.0;
        public object Convert(object o, Type type, object parameter, CultureInfo culture) { return new Thickness((int) o * IndentSize, 0.0, 0.0, 0.0); }
        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture) { throw new NotImplementedException(); }
    }
}
