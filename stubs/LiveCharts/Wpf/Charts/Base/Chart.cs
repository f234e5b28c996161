// Stand-in for the LiveCharts 0.9 chart library (not served by the package registry): the chart control. It holds
// series, axes and visual elements and draws a plain placeholder (border, one line or columns per series, labels
// of the first X and Y axis); the real renderer is not rebuilt.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LiveCharts.Wpf.Charts.Base
{
    /// <summary>
    /// Base of the charts: series, axes, visual elements and the updater state.
    /// </summary>
    public abstract class Chart : Control
    {
        public static readonly DependencyProperty UpdaterStateProperty =
            DependencyProperty.Register(nameof(UpdaterState), typeof(UpdaterState), typeof(Chart),
                new FrameworkPropertyMetadata(UpdaterState.Running, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty SeriesProperty =
            DependencyProperty.Register(nameof(Series), typeof(SeriesCollection), typeof(Chart), new PropertyMetadata(null, Collection_Changed));

        public static readonly DependencyProperty AxisXProperty =
            DependencyProperty.Register(nameof(AxisX), typeof(AxesCollection), typeof(Chart), new PropertyMetadata(null, Collection_Changed));

        public static readonly DependencyProperty AxisYProperty =
            DependencyProperty.Register(nameof(AxisY), typeof(AxesCollection), typeof(Chart), new PropertyMetadata(null, Collection_Changed));

        private static readonly Brush[] Palette = { Brushes.SteelBlue, Brushes.IndianRed, Brushes.SeaGreen, Brushes.DarkOrange };

        /// <summary>
        /// Series, axes and visual elements; they are logical children so their bindings see the DataContext.
        /// </summary>
        private readonly List<FrameworkElement> _parts = new List<FrameworkElement>();

        /// <summary>
        /// The UIElements of the visual elements; they are visual children.
        /// </summary>
        private readonly List<UIElement> _elements = new List<UIElement>();

        protected Chart()
        {
            VisualElements = new VisualElementsCollection();
            VisualElements.CollectionChanged += (sender, e) => UpdateParts();
            SetCurrentValue(SeriesProperty, new SeriesCollection());
            SetCurrentValue(AxisXProperty, new AxesCollection());
            SetCurrentValue(AxisYProperty, new AxesCollection());
        }

        /// <summary>
        /// Paused draws only the border until the state is Running again.
        /// </summary>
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

        public VisualElementsCollection VisualElements { get; }

        protected override IEnumerator LogicalChildren => _parts.ToList().GetEnumerator();

        protected override int VisualChildrenCount => _elements.Count;

        protected override Visual GetVisualChild(int index) => _elements[index];

        /// <summary>
        /// Makes the current series, axes and visual elements children of the chart and redraws.
        /// </summary>
        internal void UpdateParts()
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

            var elements = VisualElements.Where(v => v.UIElement != null).Select(v => v.UIElement).ToList();
            foreach (var element in _elements.Except(elements).ToList())
            {
                RemoveVisualChild(element);
                _elements.Remove(element);
            }

            foreach (var element in elements.Except(_elements).ToList())
            {
                AddVisualChild(element);
                _elements.Add(element);
            }

            InvalidateMeasure();
            InvalidateVisual();
        }

        protected override Size MeasureOverride(Size constraint)
        {
            foreach (var element in _elements)
            {
                element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            }

            return new Size();
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            var plot = GetPlotArea(arrangeBounds);
            foreach (var visualElement in VisualElements.Where(v => v.UIElement != null))
            {
                var size = visualElement.UIElement.DesiredSize;
                var left = ToX(visualElement.X, GetRange(true, visualElement.AxisX), plot);
                var top = ToY(visualElement.Y, GetRange(false, visualElement.AxisY), plot);
                switch (visualElement.HorizontalAlignment)
                {
                    case HorizontalAlignment.Left:
                        left -= size.Width;
                        break;
                    case HorizontalAlignment.Center:
                    case HorizontalAlignment.Stretch:
                        left -= size.Width / 2;
                        break;
                }

                switch (visualElement.VerticalAlignment)
                {
                    case VerticalAlignment.Top:
                        top -= size.Height;
                        break;
                    case VerticalAlignment.Center:
                    case VerticalAlignment.Stretch:
                        top -= size.Height / 2;
                        break;
                }

                var margin = visualElement.Margin;
                visualElement.UIElement.Arrange(new Rect(
                    new Point(left + margin.Left - margin.Right, top + margin.Top - margin.Bottom), size));
            }

            return arrangeBounds;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var bounds = new Rect(RenderSize);
            drawingContext.DrawRectangle(Background, new Pen(BorderBrush ?? Brushes.LightGray, 1), bounds);
            if (UpdaterState == UpdaterState.Paused)
            {
                return;
            }

            var plot = GetPlotArea(RenderSize);
            drawingContext.PushClip(new RectangleGeometry(bounds));
            var allSeries = Items(Series).OfType<LiveCharts.Wpf.Series>().ToList();
            for (int i = 0; i < allSeries.Count; i++)
            {
                var series = allSeries[i];
                var rangeX = GetRange(true, series.ScalesXAt);
                var rangeY = GetRange(false, series.ScalesYAt);
                var points = series.GetPoints()
                    .Select(p => new Point(ToX(p.X, rangeX, plot), ToY(p.Y, rangeY, plot)))
                    .ToList();
                var brush = Palette[i % Palette.Length];
                if (series is ColumnSeries)
                {
                    var pen = new Pen(brush, Math.Max(2, plot.Width / Math.Max(1, points.Count) / 2));
                    foreach (var point in points)
                    {
                        drawingContext.DrawLine(pen, new Point(point.X, plot.Bottom), point);
                    }
                }
                else if (points.Count > 0)
                {
                    var geometry = new StreamGeometry();
                    using (var context = geometry.Open())
                    {
                        context.BeginFigure(points[0], false, false);
                        context.PolyLineTo(points.Skip(1).ToList(), true, false);
                    }

                    drawingContext.DrawGeometry(null, new Pen(brush, 2), geometry);
                }
            }

            DrawLabels(drawingContext, true, plot);
            DrawLabels(drawingContext, false, plot);
            drawingContext.Pop();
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

        private static double ToX(double value, (double Min, double Max) range, Rect plot)
        {
            return plot.Left + (value - range.Min) / (range.Max - range.Min) * plot.Width;
        }

        private static double ToY(double value, (double Min, double Max) range, Rect plot)
        {
            return plot.Bottom - (value - range.Min) / (range.Max - range.Min) * plot.Height;
        }

        private void Collection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateParts();
        }

        private Rect GetPlotArea(Size size)
        {
            var padding = Padding;
            return new Rect(padding.Left, padding.Top,
                Math.Max(0, size.Width - padding.Left - padding.Right),
                Math.Max(0, size.Height - padding.Top - padding.Bottom));
        }

        /// <summary>
        /// The range of an X or Y axis: its MinValue and MaxValue where set, else the range of the
        /// values of the series scaled on it.
        /// </summary>
        private (double Min, double Max) GetRange(bool isX, int index)
        {
            var min = double.PositiveInfinity;
            var max = double.NegativeInfinity;
            foreach (var series in Items(Series).OfType<LiveCharts.Wpf.Series>()
                         .Where(s => (isX ? s.ScalesXAt : s.ScalesYAt) == index))
            {
                foreach (var point in series.GetPoints())
                {
                    var value = isX ? point.X : point.Y;
                    if (!double.IsNaN(value))
                    {
                        min = Math.Min(min, value);
                        max = Math.Max(max, value);
                    }
                }
            }

            var axes = isX ? AxisX : AxisY;
            if (axes != null && index >= 0 && index < axes.Count)
            {
                if (!double.IsNaN(axes[index].MinValue))
                {
                    min = axes[index].MinValue;
                }

                if (!double.IsNaN(axes[index].MaxValue))
                {
                    max = axes[index].MaxValue;
                }
            }

            if (double.IsInfinity(min) && double.IsInfinity(max))
            {
                min = 0;
                max = 1;
            }
            else if (double.IsInfinity(min))
            {
                min = max - 1;
            }
            else if (double.IsInfinity(max))
            {
                max = min + 1;
            }

            if (max <= min)
            {
                max = min + 0.5;
                min -= 0.5;
            }

            return (min, max);
        }

        /// <summary>
        /// Labels the first X or Y axis at every separator step, or at its ends when no step is set
        /// or the steps would be too many.
        /// </summary>
        private void DrawLabels(DrawingContext drawingContext, bool isX, Rect plot)
        {
            var axes = isX ? AxisX : AxisY;
            if (axes == null || axes.Count == 0 || !axes[0].ShowLabels)
            {
                return;
            }

            var axis = axes[0];
            var range = GetRange(isX, 0);
            var step = axis.Separator?.Step ?? double.NaN;
            var values = new List<double>();
            if (step > 0 && (range.Max - range.Min) / step <= 20)
            {
                for (var value = Math.Ceiling(range.Min / step) * step; value <= range.Max; value += step)
                {
                    values.Add(value);
                }
            }
            else
            {
                values.Add(range.Min);
                values.Add(range.Max);
            }

            var typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
            var pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            foreach (var value in values)
            {
                var text = axis.LabelFormatter != null ? axis.LabelFormatter(value) : value.ToString("G4", CultureInfo.CurrentCulture);
                var formattedText = new FormattedText(text ?? string.Empty, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    typeface, FontSize, Foreground ?? Brushes.Gray, pixelsPerDip);
                var origin = isX
                    ? new Point(ToX(value, range, plot) - formattedText.Width / 2, plot.Bottom - formattedText.Height)
                    : new Point(plot.Left + 2, ToY(value, range, plot) - formattedText.Height / 2);
                drawingContext.DrawText(formattedText, origin);
            }
        }
    }
}
