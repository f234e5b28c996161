// Stand-in for the LiveCharts 0.9 chart library (not served by the package registry) that draws nothing:
// an element at a chart position.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace LiveCharts.Wpf
{
    /// <summary>
    /// Holds <see cref="UIElement"/> for the position (<see cref="X"/>, <see cref="Y"/>) on the Y axis
    /// <see cref="AxisY"/>; the stand-in does not show it.
    /// </summary>
    public class VisualElement : FrameworkElement
    {
        public static readonly DependencyProperty XProperty =
            DependencyProperty.Register(nameof(X), typeof(double), typeof(VisualElement), new PropertyMetadata(0d));

        public static readonly DependencyProperty YProperty =
            DependencyProperty.Register(nameof(Y), typeof(double), typeof(VisualElement), new PropertyMetadata(0d));

        public static readonly DependencyProperty AxisYProperty =
            DependencyProperty.Register(nameof(AxisY), typeof(int), typeof(VisualElement), new PropertyMetadata(0));

        public static readonly DependencyProperty UIElementProperty =
            DependencyProperty.Register(nameof(UIElement), typeof(UIElement), typeof(VisualElement), new PropertyMetadata(null));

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
