/*
 * Holds gauge data and converters. PointerValues pairs a pointer's new and old value, and
 * BandRange names a colored band up to a limit. Two value converters build a transform and a
 * radial brush for gauge parts. GetGaugeType keeps the gauge type and legend visibility in static
 * properties, so every reader in the process shares one setting.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Fdi.Ui.View.GaugeControl
{
    public class PointerValues
    {
        public PointerValues(double newValue, double oldValue)
        {
            NewValue = newValue;
            OldValue = oldValue;
        }
        public double NewValue { get; set; }
        public double OldValue { get; set; }
    }
    public class BandRange
    {
        public string Name { get; set; }
        public double Limit { get; set; }
        public Color Color { get; set; }
    }

    /// <summary>
    /// description代表方向旋转、高度的平移
    /// </summary>
     public class RangeIndicatorLightPositionConverter : IValueConverter
     {
         /// <summary>
         /// A null value gives no shift; otherwise it must be a boxed double, used as the vertical
         /// offset. The rotation keeps its default zero angle, so only the translation moves the
         /// element; for example, 12.5 moves it 12.5 units down.
         /// </summary>
         public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
         {
             double move=0;

             if (value != null)
             {
                 move = (double)value;
             }
             TransformGroup group = new TransformGroup();
             RotateTransform rotate = new RotateTransform();
             TranslateTransform translate = new TranslateTransform();
             translate.Y = move;
             group.Children.Add(rotate);
             group.Children.Add(translate);
             return group;
         } public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
         {
             throw new NotImplementedException();
         }
     }

     /// <summary>
     /// description背景颜色
     /// </summary>
     public class BackgroundColorConverter : IValueConverter
     {
         /// <summary>
         /// The value must be a boxed Color. The second stop keeps the default offset of 0, so the
         /// brush runs from a fixed color at the center to the given color at 0.982, near the rim.
         /// </summary>
         public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
         {
             Color status = (Color)value;
             RadialGradientBrush bg = new RadialGradientBrush();
             GradientStop stop = new GradientStop();
             stop.Offset = 0.982;

             stop.Color = status;
             GradientStop stop2 = new GradientStop();
             stop2.Color = Color.FromArgb(255, 175, 178, 176);
             bg.GradientStops.Add(stop);
             bg.GradientStops.Add(stop2);
             return bg;
         } public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
         {
             throw new NotImplementedException();
         }
     }
    /// <summary>
    /// description钟表初始化
    /// </summary>
    internal class GetGaugeType
    {
        static public GaugeType GaugeType { get; set; }
        static public Visibility LegendVisibility { get; set; }
}
}
