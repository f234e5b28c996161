// Stand-in for the LiveCharts 0.9 chart library (not served by the package registry) that draws nothing:
// the values a series shows.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace LiveCharts
{
    /// <summary>
    /// The values of a series.
    /// </summary>
    public interface IChartValues : IList, INotifyCollectionChanged
    {
    }

    /// <summary>
    /// A collection of chart values that reports its changes.
    /// </summary>
    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
    }
}
