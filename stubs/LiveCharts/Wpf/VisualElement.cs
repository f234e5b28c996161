// Stand-in for the LiveCharts 0.9 chart library (not served by the package registry): an element shown at a chart position.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using LiveCharts.Wpf.Charts.Base;

namespace LiveCharts.Wpf
{
    /// <summary>
    /// Shows <see cref="UIElement"/> at (<see cref="X"/>, <see cref="Y"/>) on the axes
    /// <see cref="AxisX"/> and <see cref="AxisY"/>. HorizontalAlignment Right puts it right of the
    /// point, Left left of it; VerticalAlignment Bottom below it, Top above it; Margin shifts it.
    /// </summary>
    public class VisualElement : FrameworkElement
    {
        public static readonly DependencyProperty XProperty =
            DependencyProperty.Register(nameof(X), typeof(double), typeof(VisualElement), new PropertyMetadata(0d, Position_Changed));

        public static readonly DependencyProperty YProperty =
            DependencyProperty.Register(nameof(Y), typeof(double), typeof(VisualElement), new PropertyMetadata(0d, Position_Changed));

        public static readonly DependencyProperty AxisXProperty =
            DependencyProperty.Register(nameof(AxisX), typeof(int), typeof(VisualElement), new PropertyMetadata(0, Position_Changed));

        public static readonly DependencyProperty AxisYProperty =
            DependencyProperty.Register(nameof(AxisY), typeof(int), typeof(VisualElement), new PropertyMetadata(0, Position_Changed));

        public static readonly DependencyProperty UIElementProperty =
            DependencyProperty.Register(nameof(UIElement), typeof(UIElement), typeof(VisualElement), new PropertyMetadata(null, UIElement_Changed));

        public double X
        {
            get { return (double)GetValue(XProperty); }
            set { SetValue(XProperty, value); }
        }

        public double Y
        {
            get { return (double)GetValue(YProperty); }
            set { SetValue(YProperty, value); }
        }

        public int AxisX
        {
            get { return (int)GetValue(AxisXProperty); }
            set { SetValue(AxisXProperty, value); }
        }

        public int AxisY
        {
            get { return (int)GetValue(AxisYProperty); }
            set { SetValue(AxisYProperty, value); }
        }

        public UIElement UIElement
        {
            get { return (UIElement)GetValue(UIElementProperty); }
            set { SetValue(UIElementProperty, value); }
        }

        private static void Position_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (((VisualElement)d).Parent as Chart)?.InvalidateVisual();
        }

        private static void UIElement_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (((VisualElement)d).Parent as Chart)?.UpdateParts();
        }
    }

    /// <summary>
    /// The visual elements of a chart.
    /// </summary>
    public class VisualElementsCollection : ObservableCollection<VisualElement>
    {
        public void AddRange(IEnumerable<VisualElement> elements)
        {
            foreach (var element in elements)
            {
                Add(element);
            }
        }
    }
}
