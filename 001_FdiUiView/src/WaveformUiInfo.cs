/*
 * Holds the chart axis, key-point layer, data series and brush tied to one waveform. Only Color
 * raises PropertyChanged, so bindings follow brush changes but not later replacement of the other
 * properties.
 */
using System.ComponentModel;
using System.Windows.Media;
using ChartDirector;

namespace Fdi.Ui.View
{
    internal class WaveformUiInfo : INotifyPropertyChanged
    {
        private SolidColorBrush _colorBrush;

        public Axis YAxis { get; set; }
        public Layer KeyPointsSeries { get; set; }
        public object DataSeries { get; set; }
        public SolidColorBrush Color
        {
            get { return _colorBrush; }
            set
            {
                _colorBrush = value;
                OnPropertyChanged("Color");
            }
        }

        /// <summary>
        /// Raises PropertyChanged for the given name, but only while at least one handler is
        /// attached.
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
