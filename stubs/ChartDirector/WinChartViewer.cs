// Stand-in for the ChartDirector chart renderer (netchartdir_cp), which is not served: see README.md.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ChartDirector
{
    /// <summary>How the mouse acts on the viewer.</summary>
    public enum WinChartMouseUsage
    {
        Default,
        ScrollOnDrag
    }

    /// <summary>The directions in which the viewer scrolls or zooms.</summary>
    public enum WinChartDirection
    {
        Vertical,
        HorizontalVertical
    }

    /// <summary>
    /// Tells the handlers of <see cref="WinChartViewer.ViewPortChanged"/> what to update.
    /// </summary>
    public class WinViewPortEventArgs : EventArgs
    {
        public WinViewPortEventArgs(bool needUpdateChart, bool needUpdateImageMap)
        {
            NeedUpdateChart = needUpdateChart;
            NeedUpdateImageMap = needUpdateImageMap;
        }

        public bool NeedUpdateChart { get; private set; }

        public bool NeedUpdateImageMap { get; private set; }
    }

    public delegate void WinViewPortEventHandler(object sender, WinViewPortEventArgs e);

    /// <summary>
    /// The Windows Forms control that shows a chart and its view port: the part of the full data range in view, as ratios
    /// of that range (left and width across, top and height down). The stand-in draws nothing; it keeps the chart, the full
    /// ranges and the view port, turns view port ratios into values and sets the scale of the axes kept in step with it.
    /// </summary>
    public class WinChartViewer : Control
    {
        private readonly Dictionary<string, double[]> _fullRanges = new Dictionary<string, double[]>();

        public WinChartViewer()
        {
            ViewPortWidth = 1;
            ViewPortHeight = 1;
            ZoomInWidthLimit = 0.01;
        }

        /// <summary>Raised by <see cref="updateViewPort"/>.</summary>
        public event WinViewPortEventHandler ViewPortChanged;

        public BaseChart Chart { get; set; }

        public double ViewPortLeft { get; set; }

        public double ViewPortWidth { get; set; }

        public double ViewPortTop { get; set; }

        public double ViewPortHeight { get; set; }

        public double ZoomInWidthLimit { get; set; }

        public WinChartMouseUsage MouseUsage { get; set; }

        public WinChartDirection ScrollDirection { get; set; }

        public WinChartDirection ZoomDirection { get; set; }

        public Cursor ScrollCursor { get; set; }

        public string ImageMap { get; set; }

        /// <summary>
        /// Sets the full range of the values named <paramref name="id"/>.
        /// </summary>
        public void setFullRange(string id, double minValue, double maxValue)
        {
            _fullRanges[id] = new[] { minValue, maxValue };
        }

        /// <summary>
        /// The value at <paramref name="ratio"/> of the full range named <paramref name="id"/> (0 to 1 where no range is set).
        /// </summary>
        public double getValueAtViewPort(string id, double ratio)
        {
            double[] range;
            if (!_fullRanges.TryGetValue(id, out range))
            {
                return ratio;
            }

            return range[0] + ratio * (range[1] - range[0]);
        }

        /// <summary>
        /// Keeps <paramref name="axis"/> in step with the view port: the axis takes the part of the full range named
        /// <paramref name="id"/> that is in view. Where that range is not set yet, it is taken from the scale of the axis.
        /// </summary>
        public void syncLinearAxisWithViewPort(string id, Axis axis)
        {
            if (!_fullRanges.ContainsKey(id))
            {
                if (axis.Minimum == null || axis.Maximum == null)
                {
                    return;
                }

                setFullRange(id, axis.Minimum.Value, axis.Maximum.Value);
            }

            double lowerRatio;
            double upperRatio;
            if (axis.IsHorizontal)
            {
                lowerRatio = ViewPortLeft;
                upperRatio = ViewPortLeft + ViewPortWidth;
            }
            else
            {
                // The top of the view port is the top of the plot area: the upper end of a vertical axis.
                lowerRatio = 1 - ViewPortTop - ViewPortHeight;
                upperRatio = 1 - ViewPortTop;
            }

            axis.setScale(getValueAtViewPort(id, lowerRatio), getValueAtViewPort(id, upperRatio));
        }

        /// <summary>
        /// Keeps the date axis <paramref name="axis"/> in step with the view port, as <see cref="syncLinearAxisWithViewPort"/> does.
        /// </summary>
        public void syncDateAxisWithViewPort(string id, Axis axis)
        {
            syncLinearAxisWithViewPort(id, axis);
        }

        /// <summary>
        /// Tells the handlers of <see cref="ViewPortChanged"/> that the view port changed.
        /// </summary>
        public void updateViewPort(bool needUpdateChart, bool needUpdateImageMap)
        {
            if (ViewPortChanged != null)
            {
                ViewPortChanged(this, new WinViewPortEventArgs(needUpdateChart, needUpdateImageMap));
            }
        }
    }
}
