using System.ComponentModel;
using Fdi.Ui.ViewModel;

namespace Fdi.Ui.View.Charts
{
    /// <summary>
    /// One entry of the legend under a line chart: the series name, its line colour, and the change state and status of its parameter.
    /// </summary>
    public class Legends : INotifyPropertyChanged
    {
        private ChangeState _changeState;
        private string _statusInfo;

        public string Name { get; set; }

        /// <summary>The line colour, as the brush writes it (#AARRGGBB).</summary>
        public string Color { get; set; }

        /// <summary>
        /// Only ChangeState and StatusInfo raise PropertyChanged, and they raise it on every set,
        /// even with an equal value; later changes to Name, Color or Tag do not reach bindings.
        /// </summary>
        public ChangeState ChangeState
        {
            get { return _changeState; }
            set
            {
                _changeState = value;
                OnPropertyChanged("ChangeState");
            }
        }

        public string StatusInfo
        {
            get { return _statusInfo; }
            set
            {
                _statusInfo = value;
                OnPropertyChanged("StatusInfo");
            }
        }

        /// <summary>The parameter view model of the series.</summary>
        public object Tag { get; set; }

        private void OnPropertyChanged(string name)
        {
            // No handler is attached until a binding subscribes.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
