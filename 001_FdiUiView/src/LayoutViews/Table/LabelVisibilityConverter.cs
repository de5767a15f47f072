/*
 * Multi-binding converter that gives a label's visibility from values[0], which is expected to be
 * a Visibility, and values[1], an optional collection of bit-enumeration item view models. A
 * missing or non-Visibility first value yields Visible.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Fdi.Ui.ViewModel;


namespace Fdi.Ui.View.LayoutViews.Table
{
    internal class LabelVisibilityConverter : IMultiValueConverter
    {
        #region Implementation of IMultiValueConverter

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || !values.Any()) return Visibility.Visible;
            var visibility = values[0] as Visibility?;
            // With only one value supplied, the requested visibility is ignored and Visible is
            // returned.
            if (visibility == null || values.Count() <= 1) return Visibility.Visible;
            var itemVmsOfEnumerationVm = values[1] as IEnumerable<IBitEnumerationItemViewModel>;
            //bits only hide label if there is > 1 bit item in the enumeration viewmodel
            if (itemVmsOfEnumerationVm != null)
            {
                // Exactly one bit item forces Visible. A null or non-matching second value, or any
                // other count including zero, returns values[0].
                if (itemVmsOfEnumerationVm.Count() == 1)
                    return Visibility.Visible;
            }

            return visibility.Value;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
