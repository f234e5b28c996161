// Stand-in for the LiveCharts 0.9 chart library (not served by the package registry) that draws nothing:
// the series of a chart.
using System.Collections.ObjectModel;
using LiveCharts.Wpf;

namespace LiveCharts
{
    /// <summary>
    /// The series a chart shows.
    /// </summary>
    public class SeriesCollection : ObservableCollection<Series>
    {
    }
}
