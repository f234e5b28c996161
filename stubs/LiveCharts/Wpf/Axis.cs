// Stand-in for the LiveCharts 0.9 chart library (not served by the package registry) that draws nothing:
// a chart axis and its separator.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;

namespace LiveCharts.Wpf
{
    /// <summary>
    /// An axis of a chart: its range (NaN: not set), label format and separator. It is a logical child of its chart
    /// and the parent of its separator, so their bindings see the chart's DataContext.
    /// </summary>
    public class Axis : FrameworkElement
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(Axis), new PropertyMetadata(null));

        public static readonly DependencyProperty LabelFormatterProperty =
            DependencyProperty.Register(nameof(LabelFormatter), typeof(Func<double, string>), typeof(Axis), new PropertyMetadata(null));

        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register(nameof(MinValue), typeof(double), typeof(Axis), new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register(nameof(MaxValue), typeof(double), typeof(Axis), new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty ShowLabelsProperty =
            DependencyProperty.Register(nameof(ShowLabels), typeof(bool), typeof(Axis), new PropertyMetadata(true));

        public static readonly DependencyProperty SeparatorProperty =
            DependencyProperty.Register(nameof(Separator), typeof(Separator), typeof(Axis), new PropertyMetadata(null, Separator_Changed));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public Func<double, string> LabelFormatter
        {
            get { return (Func<double, string>)GetValue(LabelFormatterProperty); }
            set { SetValue(LabelFormatterProperty, value); }
        }

        public double MinValue
        {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public bool ShowLabels
        {
            get { return (bool)GetValue(ShowLabelsProperty); }
            set { SetValue(ShowLabelsProperty, value); }
        }

        public Separator Separator
        {
            get { return (Separator)GetValue(SeparatorProperty); }
            set { SetValue(SeparatorProperty, value); }
        }

        protected override IEnumerator LogicalChildren =>
            (Separator == null ? new object[0] : new object[] { Separator }).GetEnumerator();

        private static void Separator_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var axis = (Axis)d;
            if (e.OldValue != null)
            {
                axis.RemoveLogicalChild(e.OldValue);
            }

            if (e.NewValue != null)
            {
                axis.AddLogicalChild(e.NewValue);
            }
        }
    }

    /// <summary>
    /// The separator of an axis: the distance between two labels (NaN: not set).
    /// </summary>
    public class Separator : FrameworkElement
    {
        public static readonly DependencyProperty StepProperty =
            DependencyProperty.Register(nameof(Step), typeof(double), typeof(Separator), new PropertyMetadata(double.NaN));

        public double Step
        {
            get { return (double)GetValue(StepProperty); }
            set { SetValue(StepProperty, value); }
        }
    }

    /// <summary>
    /// The X or Y axes of a chart, addressed by index.
    /// </summary>
    public class AxesCollection : ObservableCollection<Axis>
    {
    }
}
