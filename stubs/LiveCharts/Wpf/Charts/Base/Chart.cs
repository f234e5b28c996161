// Stand-in for the LiveCharts 0.9 chart library (not served by the package registry) that draws nothing:
// the chart control. It holds series, axes and visual elements; the renderer is not rebuilt.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LiveCharts.Wpf.Charts.Base
{
    /// <summary>
    /// Base of the charts: series, axes, visual elements and the updater state.
    /// </summary>
    public abstract class Chart : Control
    {
        /// <summary>
        /// The state is only stored here, so setting Paused stops nothing, unlike LiveCharts, where
        /// a paused chart stops redrawing as its values change.
        /// </summary>
        public static readonly DependencyProperty UpdaterStateProperty =
            DependencyProperty.Register(nameof(UpdaterState), typeof(UpdaterState), typeof(Chart), new PropertyMetadata(UpdaterState.Running));

        public static readonly DependencyProperty SeriesProperty =
            DependencyProperty.Register(nameof(Series), typeof(SeriesCollection), typeof(Chart), new PropertyMetadata(null, Collection_Changed));

        public static readonly DependencyProperty AxisXProperty =
            DependencyProperty.Register(nameof(AxisX), typeof(AxesCollection), typeof(Chart), new PropertyMetadata(null, Collection_Changed));

        public static readonly DependencyProperty AxisYProperty =
            DependencyProperty.Register(nameof(AxisY), typeof(AxesCollection), typeof(Chart), new PropertyMetadata(null, Collection_Changed));

        /// <summary>
        /// Series, axes and visual elements; they are logical children so their bindings see the DataContext.
        /// </summary>
        private readonly List<FrameworkElement> _parts = new List<FrameworkElement>();

        protected Chart()
        {
            VisualElements = new VisualElementsCollection();
            VisualElements.CollectionChanged += (sender, e) => UpdateParts();
            SetCurrentValue(SeriesProperty, new SeriesCollection());
            SetCurrentValue(AxisXProperty, new AxesCollection());
            SetCurrentValue(AxisYProperty, new AxesCollection());
        }

        public UpdaterState UpdaterState
        {
            get { return (UpdaterState)GetValue(UpdaterStateProperty); }
            set { SetValue(UpdaterStateProperty, value); }
        }

        public SeriesCollection Series
        {
            get { return (SeriesCollection)GetValue(SeriesProperty); }
            set { SetValue(SeriesProperty, value); }
        }

        public AxesCollection AxisX
        {
            get { return (AxesCollection)GetValue(AxisXProperty); }
            set { SetValue(AxisXProperty, value); }
        }

        public AxesCollection AxisY
        {
            get { return (AxesCollection)GetValue(AxisYProperty); }
            set { SetValue(AxisYProperty, value); }
        }

        /// <summary>
        /// These elements are only kept as logical children and are never placed at their X and Y,
        /// unlike LiveCharts, which draws each one at its chart position.
        /// </summary>
        public VisualElementsCollection VisualElements { get; }

        protected override IEnumerator LogicalChildren => _parts.ToList().GetEnumerator();

        /// <summary>
        /// Makes the current series, axes and visual elements the logical children of the chart.
        /// </summary>
        private void UpdateParts()
        {
            var parts = Items(Series).Concat(Items(AxisX)).Concat(Items(AxisY)).Concat(VisualElements).ToList();
            foreach (var part in _parts.Except(parts).ToList())
            {
                RemoveLogicalChild(part);
                _parts.Remove(part);
            }

            foreach (var part in parts.Except(_parts).ToList())
            {
                AddLogicalChild(part);
                _parts.Add(part);
            }
        }

        private static void Collection_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var chart = (Chart)d;
            if (e.OldValue is INotifyCollectionChanged oldCollection)
            {
                CollectionChangedEventManager.RemoveHandler(oldCollection, chart.Collection_CollectionChanged);
            }

            if (e.NewValue is INotifyCollectionChanged newCollection)
            {
                CollectionChangedEventManager.AddHandler(newCollection, chart.Collection_CollectionChanged);
            }

            chart.UpdateParts();
        }

        private static IEnumerable<FrameworkElement> Items(IEnumerable collection)
        {
            return collection?.OfType<FrameworkElement>() ?? Enumerable.Empty<FrameworkElement>();
        }

        private void Collection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateParts();
        }
    }
}
