// Stand-in for the ChartDirector chart renderer (netchartdir_cp), which is not served: see README.md.
namespace ChartDirector
{
    /// <summary>
    /// A text of the chart (title, labels, mark label) and how it is laid out.
    /// </summary>
    public class TextBox
    {
        internal TextBox(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }

        public string Font { get; internal set; }

        public double FontSize { get; internal set; }

        public int Alignment { get; private set; }

        public int Width { get; private set; }

        public int MaximumWidth { get; private set; }

        public int MaximumLines { get; private set; }

        public void setAlignment(int alignment)
        {
            Alignment = alignment;
        }

        public void setWidth(int width)
        {
            Width = width;
        }

        public void setTruncate(int maxWidth, int maxLines)
        {
            MaximumWidth = maxWidth;
            MaximumLines = maxLines;
        }
    }

    /// <summary>
    /// A line across the plot area at a value of an axis.
    /// </summary>
    public class Mark : TextBox
    {
        internal Mark(double value, int lineColor)
            : base(null)
        {
            Value = value;
            LineColor = lineColor;
            LineWidth = 1;
        }

        public double Value { get; private set; }

        public int LineColor { get; private set; }

        public int LineWidth { get; private set; }

        public void setLineWidth(int width)
        {
            LineWidth = width;
        }
    }
}
