// Stand-in for the LiveCharts 0.9 chart library (not served by the package registry) that draws nothing:
// a series of values in a chart.
using System.Windows;

namespace LiveCharts.Wpf
{
    /// <summary>
    /// A series of values; a logical child of its chart, so its bindings see the chart's DataContext.
    /// </summary>
    public abstract class Series : FrameworkElement
    {
        public static readonly DependencyProperty ValuesProperty =
            DependencyProperty.Register(nameof(Values), typeof(IChartValues), typeof(Series), new PropertyMetadata(null));

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(Series), new PropertyMetadata(null));

        public static readonly DependencyProperty ScalesYAtProperty =
            DependencyProperty.Register(nameof(ScalesYAt), typeof(int), typeof(Series), new PropertyMetadata(0));

        public IChartValues Values
        {
            get { return (IChartValues)GetValue(ValuesProperty); }
            set { SetValue(ValuesProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Index of the Y axis of the chart this series is scaled on.
        /// </summary>
        public int ScalesYAt
        {
            get { return (int)GetValue(ScalesYAtProperty); }
            set { SetValue(ScalesYAtProperty, value); }
        }
    }

    /// <summary>
    /// A line series.
    /// </summary>
    public class LineSeries : Series
    {
    }

    /// <summary>
    /// A column series.
    /// </summary>
    public class ColumnSeries : Series
    {
    }
}
