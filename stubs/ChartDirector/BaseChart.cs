// Stand-in for the ChartDirector chart renderer (netchartdir_cp), which is not served: see README.md.
namespace ChartDirector
{
    /// <summary>
    /// A chart of a given size in pixels.
    /// </summary>
    public class BaseChart
    {
        private readonly int _width;
        private readonly int _height;

        public BaseChart(int width, int height)
        {
            _width = width;
            _height = height;
        }

        public int getWidth()
        {
            return _width;
        }

        public int getHeight()
        {
            return _height;
        }
    }
}
