/*
 * Draws a round gauge as four layers stacked in one Grid: a canvas for the scale arc, the
 * band-limit marks and the band light; a canvas for the background disc, ticks, labels and dial
 * text; a grid holding the caller's pointer shapes; and the pointer cap on top. Loaded runs
 * Redraw, which draws the scale, then the range layer, then the pointers, all placed through
 * AngleOf and PointAt so every mark of one value sits at the same angle. The plain CLR properties
 * redraw nothing when set, so they take effect at the next load or redraw. Setting
 * CurrentValueList turns only the pointers, while AutoPointerValue resets MinValue and MaxValue
 * and redraws everything when they change.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Fdi.Ui.ViewModel;

namespace Fdi.Ui.View.GaugeControl
{
    /// <summary>
    /// A round gauge: a scale from <see cref="MinValue"/> to <see cref="MaxValue"/> swept from <see cref="ScaleStartAngle"/>
    /// (degrees, clockwise from the right), its ticks and labels, the limits of its bands, a dial text and one pointer per
    /// value of <see cref="CurrentValueList"/>. Where the scale is not given, <see cref="AutoPointerValueProperty"/> is
    /// bound to the values and the scale is taken from them.
    /// </summary>
    public class CircularGaugeControl : ContentControl, IDisposable
    {
        public static readonly DependencyProperty GaugeTypeProperty =
            DependencyProperty.Register("GaugeType", typeof(GaugeType), typeof(CircularGaugeControl),
                new PropertyMetadata(GaugeType.FullGauge));

        public static readonly DependencyProperty LegendVisibilityProperty =
            DependencyProperty.Register("LegendVisibility", typeof(Visibility), typeof(CircularGaugeControl),
                new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// The callback runs only when another collection is set, so adding or changing items
        /// inside the current one does not move the pointers until a redraw runs.
        /// </summary>
        public static readonly DependencyProperty CurrentValueListProperty =
            DependencyProperty.Register("CurrentValueList", typeof(ObservableCollection<CustomTuple<Path, PointerValues>>), typeof(CircularGaugeControl),
                new PropertyMetadata(null, (d, e) => ((CircularGaugeControl)d).DrawPointers()));

        /// <summary>
        /// Feeds only the scale range: its values set MinValue and MaxValue, and it draws no
        /// pointer itself; the pointers come from CurrentValueList.
        /// </summary>
        public static readonly DependencyProperty AutoPointerValueProperty =
            DependencyProperty.Register("AutoPointerValue", typeof(ObservableCollection<CustomTuple<Path, PointerValues>>), typeof(CircularGaugeControl),
                new PropertyMetadata(null, (d, e) => ((CircularGaugeControl)d).OnAutoPointerValueChanged()));

        private readonly Canvas _scaleCanvas = new Canvas();
        private readonly Canvas _rangeCanvas = new Canvas();
        private readonly Grid _pointerGrid = new Grid();
        private readonly Ellipse _pointerCap = new Ellipse();
        private readonly Grid _root = new Grid();
        /// <summary>
        /// The light now on the range canvas, kept so that DrawLight can take it off before adding
        /// a new one; without it each call would stack another ellipse.
        /// </summary>
        private Ellipse _light;

        public CircularGaugeControl()
        {
            // The defaults give a 0 to 100 scale with five major steps of 20, each split into five
            // minor steps of 4. The scale starts at 120 degrees (lower left, since angles grow
            // clockwise from the right) and sweeps to 420, which is 60 degrees (lower right),
            // leaving the gap at the bottom. Radius gets no value here, so until it is set every
            // layer is sized 0.
            MinValue = 0;
            MaxValue = 100;
            MajorDivisionsCount = 5;
            MinorDivisionsCount = 5;
            ScaleStartAngle = 120;
            ScaleSweepAngle = 300;
            BandRangeCollection = new ObservableCollection<BandRange>();

            // Later children draw on top, so the range layer lies under the ticks, the pointers
            // over both, and the cap over the pointers' inner ends.
            _root.Children.Add(_rangeCanvas);
            _root.Children.Add(_scaleCanvas);
            _root.Children.Add(_pointerGrid);
            _root.Children.Add(_pointerCap);
            Content = _root;
            // The first drawing waits for Loaded, so property values set after construction but
            // before loading are used.
            Loaded += OnLoaded;
        }

        public GaugeType GaugeType
        {
            get { return (GaugeType)GetValue(GaugeTypeProperty); }
            set { SetValue(GaugeTypeProperty, value); }
        }

        public Visibility LegendVisibility
        {
            get { return (Visibility)GetValue(LegendVisibilityProperty); }
            set { SetValue(LegendVisibilityProperty, value); }
        }

        /// <summary>The pointers and their values; setting it turns the pointers to the values.</summary>
        public ObservableCollection<CustomTuple<Path, PointerValues>> CurrentValueList
        {
            get { return (ObservableCollection<CustomTuple<Path, PointerValues>>)GetValue(CurrentValueListProperty); }
            set { SetValue(CurrentValueListProperty, value); }
        }

        public ObservableCollection<BandRange> BandRangeCollection { get; set; }

        public double MinValue { get; set; }

        public double MaxValue { get; set; }

        public int MajorDivisionsCount { get; set; }

        public int MinorDivisionsCount { get; set; }

        /// <summary>The radius of the whole dial.</summary>
        public double Radius { get; set; }

        public Color GaugeBackgroundColor { get; set; }

        /// <summary>The radius at which the ticks stand.</summary>
        public double ScaleRadius { get; set; }

        public double ScaleStartAngle { get; set; }

        public double ScaleSweepAngle { get; set; }

        public double ScaleLabelRadius { get; set; }

        public Size ScaleLabelSize { get; set; }

        public double ScaleLabelFontSize { get; set; }

        public Color ScaleLabelForeground { get; set; }

        public Size MajorTickSize { get; set; }

        public Size MinorTickSize { get; set; }

        public Color MajorTickColor { get; set; }

        public Color MinorTickColor { get; set; }

        /// <summary>The radius and thickness of the arc that marks the scale.</summary>
        public double RangeIndicatorRadius { get; set; }

        public double RangeIndicatorThickness { get; set; }

        /// <summary>The radius and thickness of the marks of the band limits, outside the scale.</summary>
        public double RangeExternalIndicatorRadius { get; set; }

        public double RangeExternalIndicatorThickness { get; set; }

        /// <summary>The radius of the light that shows the colour of the band the first value is in; 0 shows no light.</summary>
        public double RangeIndicatorLightRadius { get; set; }

        /// <summary>How far below the centre the light stands.</summary>
        public double RangeIndicatorLightOffset { get; set; }

        /// <summary>How far below the centre an image of the dial would stand; the dial shows no image.</summary>
        public double ImageOffset { get; set; }

        public double PointerLength { get; set; }

        public double PointerThickness { get; set; }

        public double PointerCapRadius { get; set; }

        public string DialText { get; set; }

        public Color DialTextColor { get; set; }

        public double DialTextFontSize { get; set; }

        /// <summary>How far below the centre the dial text stands.</summary>
        public double DialTextOffset { get; set; }

        /// <summary>
        /// Draws the scale arc and the marks of the band limits again, after <see cref="BandRangeCollection"/> changed.
        /// </summary>
        public void DrawRangeIndicator()
        {
            // Clearing the canvas also removes the light, which is why DrawLight runs again at the
            // end.
            _rangeCanvas.Children.Clear();
            SetSize(_rangeCanvas);
            // The full scale arc, drawn in the control's Foreground brush.
            _rangeCanvas.Children.Add(CreateArc(RangeIndicatorRadius, RangeIndicatorThickness, Foreground, ScaleStartAngle, ScaleSweepAngle));

            if (BandRangeCollection == null)
            {
                return;
            }

            // A limit is marked by a short arc across it, in the colour of its band.
            double markSweep = Math.Min(2, ScaleSweepAngle / 100);
            foreach (BandRange band in BandRangeCollection)
            {
                // A band with a NaN limit gets no mark; DrawLight never picks it either, since no
                // comparison with NaN holds.
                if (double.IsNaN(band.Limit))
                {
                    continue;
                }

                // AngleOf clamps, so a limit outside MinValue..MaxValue is marked at the nearer
                // end of the scale.
                double angle = AngleOf(band.Limit);
                _rangeCanvas.Children.Add(CreateArc(RangeExternalIndicatorRadius, RangeExternalIndicatorThickness,
                    new SolidColorBrush(band.Color), angle - markSweep / 2, markSweep));
            }

            DrawLight();
        }

        public void Dispose()
        {
            Loaded -= OnLoaded;
            _pointerGrid.Children.Clear();
            _scaleCanvas.Children.Clear();
            _rangeCanvas.Children.Clear();
            BandRangeCollection = null;
            // Clearing the two pointer properties fires their callbacks with null: DrawPointers
            // empties the pointer grid and returns, and the auto-scale callback finds no values
            // and returns.
            ClearValue(AutoPointerValueProperty);
            ClearValue(CurrentValueListProperty);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Redraw();
        }

        private void Redraw()
        {
            DrawScale();
            DrawRangeIndicator();
            DrawPointers();
        }

        private void DrawScale()
        {
            _scaleCanvas.Children.Clear();
            SetSize(_scaleCanvas);

            _scaleCanvas.Children.Add(new Ellipse
            {
                Width = 2 * Radius,
                Height = 2 * Radius,
                Fill = new SolidColorBrush(GaugeBackgroundColor)
            });

            // At least one division each, so the steps below never divide by zero. With the
            // defaults majorStep is 20, giving major ticks and labels at 0, 20, ..., 100 and minor
            // ticks at 4, 8, 12 and 16 past each major tick except the last.
            int majorCount = Math.Max(1, MajorDivisionsCount);
            int minorCount = Math.Max(1, MinorDivisionsCount);
            double majorStep = (MaxValue - MinValue) / majorCount;
            for (int major = 0; major <= majorCount; major++)
            {
                double value = MinValue + major * majorStep;
                AddTick(value, MajorTickSize, MajorTickColor);
                AddLabel(value);

                // The last major tick is MaxValue itself; stopping here keeps minor ticks from
                // running past the end of the scale.
                if (major == majorCount)
                {
                    break;
                }

                for (int minor = 1; minor < minorCount; minor++)
                {
                    AddTick(value + minor * majorStep / minorCount, MinorTickSize, MinorTickColor);
                }
            }

            if (!string.IsNullOrEmpty(DialText))
            {
                // The dial text spans the dial's full width, centred; a font size of 0 or less
                // falls back to the control's FontSize, as the scale labels do.
                var dialText = new TextBlock
                {
                    Text = DialText,
                    FontSize = DialTextFontSize > 0 ? DialTextFontSize : FontSize,
                    Foreground = new SolidColorBrush(DialTextColor),
                    Width = 2 * Radius,
                    TextAlignment = TextAlignment.Center
                };
                Canvas.SetLeft(dialText, 0);
                Canvas.SetTop(dialText, Radius + DialTextOffset / 2);
                _scaleCanvas.Children.Add(dialText);
            }
        }

        private void AddTick(double value, Size size, Color color)
        {
            // A tick is a bar along the radius, its outer end on the scale radius, turned about the centre.
            var tick = new Rectangle
            {
                Width = size.Width,
                Height = size.Height,
                Fill = new SolidColorBrush(color),
                RenderTransform = new RotateTransform(AngleOf(value), size.Width - ScaleRadius, size.Height / 2)
            };
            // With this Left the tick's outer end lies at Radius + ScaleRadius, on the scale
            // radius at angle 0, and the rotation centre (size.Width - ScaleRadius from its left
            // edge) lands on the dial centre. Example: Radius 100, ScaleRadius 80 and width 10
            // give Left 170 and a centre at 170 - 70 = 100.
            Canvas.SetLeft(tick, Radius + ScaleRadius - size.Width);
            Canvas.SetTop(tick, Radius - size.Height / 2);
            _scaleCanvas.Children.Add(tick);
        }

        private void AddLabel(double value)
        {
            // The label's centre goes on ScaleLabelRadius at the value's angle; the format keeps
            // up to three decimals and drops trailing zeros, so 20 reads "20" and 12.5 reads
            // "12.5", with the current culture's decimal separator.
            Point position = PointAt(AngleOf(value), ScaleLabelRadius);
            var label = new TextBlock
            {
                Text = value.ToString("#0.###", CultureInfo.CurrentCulture),
                FontSize = ScaleLabelFontSize > 0 ? ScaleLabelFontSize : FontSize,
                Foreground = new SolidColorBrush(ScaleLabelForeground),
                Width = ScaleLabelSize.Width,
                Height = ScaleLabelSize.Height,
                TextAlignment = TextAlignment.Center
            };
            Canvas.SetLeft(label, position.X - ScaleLabelSize.Width / 2);
            Canvas.SetTop(label, position.Y - ScaleLabelSize.Height / 2);
            _scaleCanvas.Children.Add(label);
        }

        /// <summary>
        /// The pointer shapes belong to the caller; this method only turns them and places them.
        /// The cap is resized each time because its radius is a plain property.
        /// </summary>
        private void DrawPointers()
        {
            _pointerGrid.Children.Clear();
            SetSize(_pointerGrid);
            _pointerCap.Width = _pointerCap.Height = 2 * PointerCapRadius;
            _pointerCap.Fill = Foreground;

            ObservableCollection<CustomTuple<Path, PointerValues>> pointers = CurrentValueList;
            if (pointers == null)
            {
                return;
            }

            foreach (CustomTuple<Path, PointerValues> pointer in pointers)
            {
                Path shape = pointer.Item1;
                if (shape == null)
                {
                    continue;
                }

                // The shape turns about its inner end, which its own transform moves to the centre.
                var rotation = (shape.RenderTransform as TransformGroup)?.Children.OfType<RotateTransform>().FirstOrDefault();
                // A shape with no RotateTransform inside a TransformGroup, or whose value is
                // missing or NaN, keeps its angle; OldValue is updated to NewValue only when the
                // pointer is actually turned.
                if (rotation != null && pointer.Item2 != null && !double.IsNaN(pointer.Item2.NewValue))
                {
                    rotation.Angle = AngleOf(pointer.Item2.NewValue);
                    pointer.Item2.OldValue = pointer.Item2.NewValue;
                }

                // A visual can have only one parent, so a shape still inside another panel is
                // taken out first; shapes that were in this grid were already freed by the Clear
                // above.
                var parent = VisualTreeHelper.GetParent(shape) as Panel;
                if (parent != null)
                {
                    parent.Children.Remove(shape);
                }

                _pointerGrid.Children.Add(shape);
            }

            // The light follows the first value, so it is redrawn with every pointer update.
            DrawLight();
        }

        private void DrawLight()
        {
            if (_light != null)
            {
                _rangeCanvas.Children.Remove(_light);
            }

            // No light when its radius is 0 or less or there are no bands; the old light has
            // already been removed in either case.
            if (RangeIndicatorLightRadius <= 0 || BandRangeCollection == null)
            {
                return;
            }

            // The light takes the colour of the highest band limit the first value has reached.
            PointerValues first = CurrentValueList?.Select(pointer => pointer.Item2).FirstOrDefault(values => values != null && !double.IsNaN(values.NewValue));
            // Example: limits 0 (green), 60 (yellow) and 80 (red) with a first value of 70 leave
            // the limits 0 and 60, so the light is yellow; a value below every limit gives a
            // transparent light. The first value is that of the first pointer, in collection
            // order, with a non-NaN value.
            BandRange band = first == null
                ? null
                : BandRangeCollection.Where(range => range.Limit <= first.NewValue).OrderBy(range => range.Limit).LastOrDefault();
            var light = _light = new Ellipse
            {
                Width = 2 * RangeIndicatorLightRadius,
                Height = 2 * RangeIndicatorLightRadius,
                Fill = band == null ? Brushes.Transparent : new SolidColorBrush(band.Color)
            };
            // The light is centred horizontally and stands RangeIndicatorLightOffset below the
            // dial centre.
            Canvas.SetLeft(light, Radius - RangeIndicatorLightRadius);
            Canvas.SetTop(light, Radius + RangeIndicatorLightOffset - RangeIndicatorLightRadius);
            _rangeCanvas.Children.Add(light);
        }

        private void OnAutoPointerValueChanged()
        {
            // Only non-NaN values count; with none, the scale stays as it is.
            var pointers = (ObservableCollection<CustomTuple<Path, PointerValues>>)GetValue(AutoPointerValueProperty);
            double[] values = pointers == null
                ? new double[0]
                : pointers.Where(pointer => pointer.Item2 != null && !double.IsNaN(pointer.Item2.NewValue)).Select(pointer => pointer.Item2.NewValue).ToArray();
            if (values.Length == 0)
            {
                return;
            }

            // The scale runs from zero (or the lowest value, where below zero) to the highest value.
            double minimum = Math.Min(0, values.Min());
            // Example: values -5 and 30 give -5..30, and a single 5 gives 0..5. A single 0 gives
            // 0..1, because the maximum is kept at least one above the minimum so AngleOf never
            // sees an empty span.
            double maximum = Math.Max(values.Max(), minimum + 1);
            // Redraws only when the range actually changes; Redraw also turns the pointers to the
            // new scale.
            if (minimum != MinValue || maximum != MaxValue)
            {
                MinValue = minimum;
                MaxValue = maximum;
                Redraw();
            }
        }

        /// <summary>
        /// Maps a value linearly onto the sweep, clamped to its ends. With the defaults, 50 gives
        /// ratio 0.5 and 120 + 150 = 270 degrees, straight up; 150 clamps to 420; an empty span
        /// puts every value at the start angle.
        /// </summary>
        private double AngleOf(double value)
        {
            double span = MaxValue - MinValue;
            double ratio = span == 0 ? 0 : (value - MinValue) / span;
            ratio = Math.Max(0, Math.Min(1, ratio));
            return ScaleStartAngle + ratio * ScaleSweepAngle;
        }

        /// <summary>
        /// Screen Y grows downward, so increasing angles turn clockwise; points are relative to the
        /// dial's box, whose centre is (Radius, Radius).
        /// </summary>
        private Point PointAt(double angle, double radius)
        {
            double radians = angle * Math.PI / 180;
            return new Point(Radius + radius * Math.Cos(radians), Radius + radius * Math.Sin(radians));
        }

        private Path CreateArc(double radius, double thickness, Brush stroke, double startAngle, double sweepAngle)
        {
            Point start = PointAt(startAngle, radius);
            Point end = PointAt(startAngle + sweepAngle, radius);
            var figure = new PathFigure { StartPoint = start };
            // Two end points alone leave the arc ambiguous, so the large-arc flag is set for
            // sweeps over 180 degrees (the default 300-degree scale needs it) and the direction is
            // fixed to clockwise to match PointAt.
            figure.Segments.Add(new ArcSegment(end, new Size(radius, radius), 0, sweepAngle > 180, SweepDirection.Clockwise, true));
            var geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            return new Path { Data = geometry, Stroke = stroke, StrokeThickness = thickness };
        }

        /// <summary>
        /// Every layer gets the same 2 × Radius box, so all of them share one coordinate system
        /// centred at (Radius, Radius).
        /// </summary>
        private void SetSize(FrameworkElement element)
        {
            element.Width = 2 * Radius;
            element.Height = 2 * Radius;
        }
    }
}
