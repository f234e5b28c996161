// Stand-in for the LiveCharts 0.9 chart library (not served by the package registry): a series of values in a chart.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using LiveCharts.Defaults;
using LiveCharts.Wpf.Charts.Base;

namespace LiveCharts.Wpf
{
    /// <summary>
    /// A series of values; the chart redraws when the values or their points change.
    /// </summary>
    public abstract class Series : FrameworkElement
    {
        public static readonly DependencyProperty ValuesProperty =
            DependencyProperty.Register(nameof(Values), typeof(IChartValues), typeof(Series), new PropertyMetadata(null, Values_Changed));

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(Series), new PropertyMetadata(null));

        public static readonly DependencyProperty ScalesXAtProperty =
            DependencyProperty.Register(nameof(ScalesXAt), typeof(int), typeof(Series), new PropertyMetadata(0, Part_Changed));

        public static readonly DependencyProperty ScalesYAtProperty =
            DependencyProperty.Register(nameof(ScalesYAt), typeof(int), typeof(Series), new PropertyMetadata(0, Part_Changed));

        private List<INotifyPropertyChanged> _watchedPoints = new List<INotifyPropertyChanged>();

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
        /// Index of the X axis of the chart this series is scaled on.
        /// </summary>
        public int ScalesXAt
        {
            get { return (int)GetValue(ScalesXAtProperty); }
            set { SetValue(ScalesXAtProperty, value); }
        }

        /// <summary>
        /// Index of the Y axis of the chart this series is scaled on.
        /// </summary>
        public int ScalesYAt
        {
            get { return (int)GetValue(ScalesYAtProperty); }
            set { SetValue(ScalesYAtProperty, value); }
        }

        /// <summary>
        /// The values as points: ObservablePoint (X, Y), DateTimePoint (ticks, value) or a number
        /// (index, number). Must run on the UI thread.
        /// </summary>
        internal List<Point> GetPoints()
        {
            var points = new List<Point>();
            if (Values == null)
            {
                return points;
            }

            var values = new ArrayList(Values);
            for (int i = 0; i < values.Count; i++)
            {
                switch (values[i])
                {
                    case ObservablePoint point:
                        points.Add(new Point(point.X, point.Y));
                        break;
                    case DateTimePoint point:
                        points.Add(new Point(point.DateTime.Ticks, point.Value));
                        break;
                    case IConvertible number:
                        points.Add(new Point(i, number.ToDouble(CultureInfo.InvariantCulture)));
                        break;
                }
            }

            return points;
        }

        private static void Values_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var series = (Series)d;
            if (e.OldValue is INotifyCollectionChanged oldValues)
            {
                CollectionChangedEventManager.RemoveHandler(oldValues, series.Values_CollectionChanged);
            }

            if (e.NewValue is INotifyCollectionChanged newValues)
            {
                CollectionChangedEventManager.AddHandler(newValues, series.Values_CollectionChanged);
            }

            series.WatchPoints();
        }

        private static void Part_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Series)d).Invalidate();
        }

        private void Values_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            WatchPoints();
        }

        private void Point_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Invalidate();
        }

        /// <summary>
        /// Follows the property changes of the current points. Values may change on any thread.
        /// </summary>
        private void WatchPoints()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(WatchPoints));
                return;
            }

            foreach (var point in _watchedPoints)
            {
                PropertyChangedEventManager.RemoveHandler(point, Point_PropertyChanged, string.Empty);
            }

            _watchedPoints = Values == null
                ? new List<INotifyPropertyChanged>()
                : new ArrayList(Values).OfType<INotifyPropertyChanged>().ToList();
            foreach (var point in _watchedPoints)
            {
                PropertyChangedEventManager.AddHandler(point, Point_PropertyChanged, string.Empty);
            }

            Invalidate();
        }

        private void Invalidate()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(Invalidate));
                return;
            }

            (Parent as Chart)?.InvalidateVisual();
        }
    }

    /// <summary>
    /// A series drawn as a line through its points.
    /// </summary>
    public class LineSeries : Series
    {
    }

    /// <summary>
    /// A series drawn as one column per point.
    /// </summary>
    public class ColumnSeries : Series
    {
    }
}
