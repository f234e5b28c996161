// Stand-in for the LiveCharts 0.9 chart library (not served by the package registry) that draws nothing:
// a point with X and Y.
namespace LiveCharts.Defaults
{
    /// <summary>
    /// A chart point; its Y may change.
    /// </summary>
    public class ObservablePoint
    {
        public ObservablePoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }

        public double Y { get; set; }
    }
}
