// Stand-in for the ChartDirector chart renderer (netchartdir_cp), which is not served: see README.md.
using System.Collections.Generic;
using System.Drawing;

namespace ChartDirector
{
    /// <summary>
    /// A chart with x and y axes and the layers drawn on them. The stand-in draws nothing; it keeps its axes, layers and plot area.
    /// </summary>
    public class XYChart : BaseChart
    {
        private readonly Axis _xAxis = new Axis(true);
        private readonly Axis _yAxis = new Axis(false);
        private readonly List<Axis> _addedAxes = new List<Axis>();
        private readonly List<Layer> _layers = new List<Layer>();

        public XYChart(int width, int height)
            : base(width, height)
        {
        }

        /// <summary>The plot area given last (x, y, width, height).</summary>
        public Rectangle PlotArea { get; private set; }

        /// <summary>The margin around the plot area outside of which nothing is drawn, once clipping is set.</summary>
        public int? ClippingMargin { get; private set; }

        /// <summary>The axes added beside the x and y axes.</summary>
        public IList<Axis> AddedAxes
        {
            get { return _addedAxes.AsReadOnly(); }
        }

        /// <summary>The layers in the order they were added.</summary>
        public IList<Layer> Layers
        {
            get { return _layers.AsReadOnly(); }
        }

        public void setPlotArea(int x, int y, int width, int height, int bgColor, int altBgColor, int edgeColor, int hGridColor, int vGridColor)
        {
            PlotArea = new Rectangle(x, y, width, height);
        }

        public void setClipping(int margin = 0)
        {
            ClippingMargin = margin;
        }

        public Axis xAxis()
        {
            return _xAxis;
        }

        public Axis yAxis()
        {
            return _yAxis;
        }

        /// <summary>
        /// Adds a y axis on the given side, <paramref name="offset"/> pixels away from the plot area.
        /// </summary>
        public Axis addAxis(int alignment, int offset)
        {
            var axis = new Axis(false);
            _addedAxes.Add(axis);
            return axis;
        }

        public LineLayer addLineLayer()
        {
            var layer = new LineLayer(_yAxis);
            _layers.Add(layer);
            return layer;
        }

        public LineLayer addLineLayer(double[] data, int color)
        {
            LineLayer layer = addLineLayer();
            layer.addDataSet(data, color);
            return layer;
        }
    }
}
