// Stand-in for the LiveCharts 0.9 chart library (not served by the package registry) that draws nothing:
// a chart with X and Y axes.
using LiveCharts.Wpf.Charts.Base;

namespace LiveCharts.Wpf
{
    /// <summary>
    /// A chart of series on X and Y axes.
    /// </summary>
    public class CartesianChart : Chart
    {
    }
}
