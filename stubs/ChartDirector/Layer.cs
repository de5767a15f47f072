// Stand-in for the ChartDirector chart renderer (netchartdir_cp), which is not served: see README.md.
using System;
using System.Collections.Generic;

namespace ChartDirector
{
    /// <summary>
    /// A layer of an <see cref="XYChart"/>: its data sets, x data and the y axis it uses. The stand-in draws nothing; it keeps what it is given.
    /// </summary>
    public class Layer
    {
        private readonly List<DataSet> _dataSets = new List<DataSet>();

        internal Layer(Axis yAxis)
        {
            YAxis = yAxis;
            LineWidth = 1;
        }

        public Axis YAxis { get; private set; }

        public int LineWidth { get; private set; }

        /// <summary>The x values given last: a double[] or a DateTime[].</summary>
        public Array XData { get; private set; }

        public IList<DataSet> DataSets
        {
            get { return _dataSets.AsReadOnly(); }
        }

        public DataSet addDataSet(double[] data, int color = -1, string name = "")
        {
            var dataSet = new DataSet(data, color, name);
            _dataSets.Add(dataSet);
            return dataSet;
        }

        public void setUseYAxis(Axis axis)
        {
            YAxis = axis;
        }

        public void setLineWidth(int width)
        {
            LineWidth = width;
        }

        public void setXData(double[] data)
        {
            XData = data;
        }

        public void setXData(DateTime[] data)
        {
            XData = data;
        }
    }

    /// <summary>
    /// A layer that joins its data points with lines.
    /// </summary>
    public class LineLayer : Layer
    {
        internal LineLayer(Axis yAxis)
            : base(yAxis)
        {
        }

        public bool FastLineMode { get; private set; }

        public void setFastLineMode(bool fastMode = true)
        {
            FastLineMode = fastMode;
        }
    }

    /// <summary>
    /// The values of one series of a layer, with its colour and name.
    /// </summary>
    public class DataSet
    {
        internal DataSet(double[] data, int color, string name)
        {
            Data = data;
            Color = color;
            Name = name;
        }

        public double[] Data { get; private set; }

        public int Color { get; private set; }

        public string Name { get; private set; }
    }
}
