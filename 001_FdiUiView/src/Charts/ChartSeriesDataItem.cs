/*
 * Wraps a chart parameter view model as a bindable chart data item. The constructor fixes the
 * label, help, brush, font size, emphasis and legend visibility once, while state-dependent values
 * are read live from the wrapped view model. It subscribes to the wrapped view model's
 * PropertyChanged and re-raises its own notifications, fanning one source change out to every
 * property that depends on it. Value, GaugeValue and ValueVisibility all depend on ChangeState
 * being Ok or Undefined. The subscription keeps this item reachable from the wrapped view model
 * until Dispose removes the handler, so each instance must be disposed when the chart drops it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Fdi.Ui.ViewModel;

namespace Fdi.Ui.View.Charts
{
    /// <summary>
    /// This is a wrapper around a ParameterViewModel so that it can be used in binding
    /// for charting. Using ParameterViewModel directly seems to lead to massive numbers
    /// of event subscriptions and massive leaks.
    /// </summary>
    /// <seealso cref="IChartParameterViewModel" />
    public class ChartSeriesDataItem : INotifyPropertyChanged, IDisposable
    {
        #region fields

        private readonly IChartParameterViewModel   _parameterViewModel;        
        private readonly string                     _label;
        private readonly string                     _help;
        private readonly SolidColorBrush            _colorBrush;        
        private readonly double                     _fontSize;
        private readonly bool                       _emphasis;
        private readonly Visibility                 _showOnLegend;        

        #endregion
        
        internal ChartSeriesDataItem(IChartSourceViewModel source, IChartParameterViewModel parameterViewModel, SolidColorBrush lineColorBrush,bool showOnLegend,double fontSize)
        {
            _parameterViewModel = parameterViewModel;

            // With a single parameter, the source's own label and help take priority and fall back
            // to those of Parameters[0], not of parameterViewModel. With several parameters, each
            // item uses its own parameter's label and help.
            if (source.Parameters.Count == 1)
            {
                _label = string.IsNullOrEmpty(source.Label) ? source.Parameters[0].Label : source.Label;
                _help = string.IsNullOrEmpty(source.Help) ? source.Parameters[0].Help : source.Help;    
            }
            else
            {
                _label = parameterViewModel.Label;
                _help = parameterViewModel.Help;
            }

            _colorBrush         = lineColorBrush;
            _emphasis           = source.Emphasis;
            _fontSize           = fontSize;
            // Converted once here so the legend can bind to it directly; false gives Collapsed,
            // which also takes no layout space.
            _showOnLegend       = showOnLegend?Visibility.Visible:Visibility.Collapsed;

            // Paired with the unsubscribe in Dispose; until then this handler ties the item's
            // lifetime to the wrapped view model.
            parameterViewModel.PropertyChanged += OnParameterViewModelPropertyChanged;
        }

        #region private methods

        private void OnParameterViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Property names not listed here are not forwarded. A ChangeState change also
            // re-raises Value, GaugeValue and ValueVisibility because their getters return
            // substitutes (NaN, PositiveInfinity, Collapsed) depending on that state.
            switch (e.PropertyName)
            {
                // ValueVisibility depends on whether the value is NaN or infinite, so it must
                // refresh together with Value.
                case "Value":
                    OnPropertyChanged("Value");
                    OnPropertyChanged("GaugeValue");
                    OnPropertyChanged("ValueVisibility");
                    break;
                case "ChangeState":
                    OnPropertyChanged("Value");
                    OnPropertyChanged("GaugeValue");
                    OnPropertyChanged("ChangeState");
                    OnPropertyChanged("ChangeStateImageVisibility");
                    OnPropertyChanged("ValueVisibility");
                    break;
                case "StatusInfo":
                    OnPropertyChanged("StatusInfo");
                    break;
                case "ChangeStateToolTipText":
                    OnPropertyChanged("ChangeStateToolTipText");
                    break;
                case "ChangeStateToolTipTextColor":
                    OnPropertyChanged("ChangeStateToolTipTextColor");
                    break;
                case "ChangeStateColor":
                    OnPropertyChanged("ChangeStateColor");
                    break;
                case "ChangeStateImage":
                    OnPropertyChanged("ChangeStateImage");
                    break;
            }
        }

        #endregion

        public void Dispose()
        {
            _parameterViewModel.PropertyChanged -= OnParameterViewModelPropertyChanged;
        }

       
        #region public members

        public string               Label                   => _label;

        public string               Help                    => _help;

        public SolidColorBrush      ColorBrush              => _colorBrush;

        public double               FontSize                => _fontSize;

        public bool                 Emphasis                => _emphasis;

        public Visibility           ShowOnLegend            => _showOnLegend;

        //Delegated properties from _parameterViewModel
        public ChangeState          ChangeState             => _parameterViewModel.ChangeState;
        public string               StatusInfo              => _parameterViewModel.StatusInfo;
        public string               ChangeStateToolTipText  => _parameterViewModel.ChangeStateToolTipText;
        public Brush                ChangeStateToolTipTextColor => _parameterViewModel.ChangeStateToolTipTextColor;
        public object               ChangeStateImage        => _parameterViewModel.ChangeStateImage;
        public Visibility           ChangeStateImageVisibility => Visibility.Visible;
        /// <summary>
        /// Example: a font size of 12 gives an image size of 14, while a font size of 10 or smaller
        /// gives 10.
        /// </summary>
        public double               ChangeStateImageSize    => _fontSize > 10 ? 14 : 10;
        public Visibility           ValueVisibility        
        {
            get
            {
                // Example: a finite value with state Ok returns the wrapped view model's
                // Visibility, while a NaN value, an infinite value or any other state gives
                // Collapsed.
                if (_parameterViewModel.ChangeState ==ChangeState.Ok || _parameterViewModel.ChangeState == ChangeState.Undefined)
                {
                    if(!double.IsNaN(Value) && !double.IsInfinity(Value))
                    {
                        return _parameterViewModel.Visibility;
                    }
                }                
                return Visibility.Collapsed;
            }
        }

        public double               GaugeValue              
        {
            get
            {
                // Outside Ok and Undefined, or for a NaN or infinite value, the gauge gets
                // PositiveInfinity instead, so a value of negative infinity is also reported as
                // positive infinity.
                if (_parameterViewModel.ChangeState ==ChangeState.Ok || _parameterViewModel.ChangeState == ChangeState.Undefined)
                {
                    if(!double.IsNaN(Value) && !double.IsInfinity(Value))
                    {                        
                        return _parameterViewModel.Value;
                    }
                }                
                return double.PositiveInfinity;
            }
        }

        public double               Value                   
        {
            get
            {
                // Any other ChangeState hides the raw value behind NaN, which in turn makes
                // GaugeValue and ValueVisibility fall back to their substitutes.
                if (_parameterViewModel.ChangeState ==ChangeState.Ok || _parameterViewModel.ChangeState == ChangeState.Undefined)
                {                    
                    return _parameterViewModel.Value;
                }
                
                return double.NaN;
            }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call makes raising the event a no-op while nothing is
            // subscribed.
            PropertyChanged?.Invoke(this,new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
