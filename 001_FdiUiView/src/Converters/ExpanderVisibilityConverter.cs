/*
 * Shows an expander only for a table view model whose MenuItemKind is Table. Any other value,
 * including null, gives Hidden, which still reserves layout space.
 */
using Fdi.Ui.ViewModel;
using Fdi.Ui.DataModel;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Fdi.Ui.View.Converters
{
    class ExpanderVisibilityConverter : IValueConverter
    {
        public object Convert(object o, Type type, object parameter, CultureInfo culture) { return o is ITableViewModel tableViewModel && tableViewModel.MenuItemKind == MenuItemKind.Table ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden; }
        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture) { throw new NotImplementedException(); }
    }
}
