/*
 * Packs a waveform view model and its WaveformType into a single CustomTuple of the same type that
 * WaveformGridSelector switches on.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Fdi.Ui.ViewModel;

namespace Fdi.Ui.View
{
    internal class WaveformToTupleConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Count() != 2)
            {
                return null;
            }

            var waveformViewModel = values[0] as IWaveformViewModel;

            // The 'as' cast to a nullable enum yields null for a missing or differently typed
            // value instead of throwing.
            var waveformType = values[1] as WaveformType?;

            // Null is returned instead of a partial tuple, and the selector maps that to no
            // template.
            if (waveformViewModel == null || !waveformType.HasValue)
            {
                return null;
            }

            return new CustomTuple<IWaveformViewModel, WaveformType>(waveformViewModel, waveformType.Value);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
