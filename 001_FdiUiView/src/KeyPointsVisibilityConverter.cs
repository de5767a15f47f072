/*
 * Turns a two-value binding into a Visibility. The result is visible only when the first value is
 * an IWaveformViewModel and the second is a non-empty sequence of IWaveformCoordinateViewModel;
 * otherwise it is collapsed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Fdi.Ui.ViewModel;

namespace Fdi.Ui.View
{
    internal class KeyPointsVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A null array, or any count other than exactly two, hides the element rather than
            // throwing.
            if (values == null || values.Count() != 2)
            {
                return Visibility.Collapsed;
            }

            var waveformViewModel = values[0] as IWaveformViewModel;

            var coordinatesCollection = values[1] as IEnumerable<IWaveformCoordinateViewModel>;

            // An empty coordinate sequence also collapses, so nothing shows until at least one
            // point exists.
            if (waveformViewModel == null || coordinatesCollection == null || !coordinatesCollection.Any())
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
