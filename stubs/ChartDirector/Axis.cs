// Stand-in for the ChartDirector chart renderer (netchartdir_cp), which is not served: see README.md.
using System;
using System.Collections.Generic;

namespace ChartDirector
{
    /// <summary>
    /// An axis of an <see cref="XYChart"/>: its title, labels, marks and scale. The stand-in draws nothing; it keeps what it is given.
    /// </summary>
    public class Axis
    {
        private readonly List<Mark> _marks = new List<Mark>();

        internal Axis(bool isHorizontal)
        {
            IsHorizontal = isHorizontal;
            Title = new TextBox(null);
            LabelStyle = new TextBox(null);
        }

        /// <summary>Whether the axis runs left to right (the x axis) rather than bottom to top.</summary>
        public bool IsHorizontal { get; private set; }

        public TextBox Title { get; private set; }

        public TextBox LabelStyle { get; private set; }

        public string[] Labels { get; private set; }

        public int LabelStep { get; private set; }

        public string LabelFormat { get; private set; }

        public bool RoundMinimum { get; private set; } = true;

        public bool RoundMaximum { get; private set; } = true;

        /// <summary>The lower end of the scale, once a scale is set.</summary>
        public double? Minimum { get; private set; }

        /// <summary>The upper end of the scale, once a scale is set.</summary>
        public double? Maximum { get; private set; }

        public IList<Mark> Marks
        {
            get { return _marks.AsReadOnly(); }
        }

        public TextBox setTitle(string text, string font, double fontSize)
        {
            Title = new TextBox(text) { Font = font, FontSize = fontSize };
            return Title;
        }

        public void setRounding(bool roundMin, bool roundMax)
        {
            RoundMinimum = roundMin;
            RoundMaximum = roundMax;
        }

        /// <summary>
        /// Adds a line across the plot area at <paramref name="value"/> on this axis.
        /// </summary>
        public Mark addMark(double value, int lineColor)
        {
            var mark = new Mark(value, lineColor);
            _marks.Add(mark);
            return mark;
        }

        public TextBox setLabels(string[] labels)
        {
            Labels = labels;
            return LabelStyle;
        }

        public void setLabelStep(int majorTickStep)
        {
            LabelStep = majorTickStep;
        }

        public TextBox setLabelStyle(string font = "normal", double fontSize = 8, int fontColor = 0)
        {
            LabelStyle.Font = font;
            LabelStyle.FontSize = fontSize;
            return LabelStyle;
        }

        public void setLabelFormat(string formatString)
        {
            LabelFormat = formatString;
        }

        /// <summary>
        /// Sets a date scale from <paramref name="lowerLimit"/> to <paramref name="upperLimit"/> with the given labels;
        /// the stand-in keeps the limits as OLE automation dates.
        /// </summary>
        public void setDateScale2(DateTime lowerLimit, DateTime upperLimit, string[] labels)
        {
            setScale(lowerLimit.ToOADate(), upperLimit.ToOADate());
            Labels = labels;
        }

        /// <summary>
        /// The HTML image map of the axis labels. The stand-in renders no labels, so the map is empty.
        /// </summary>
        public string getHTMLImageMap(string url, string queryFormat, string extraAttr)
        {
            return string.Empty;
        }

        internal void setScale(double minimum, double maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }
    }
}
