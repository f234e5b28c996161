using System;
using System.Windows;
using System.Windows.Media;

namespace Selvinix.ISD.Diagnostic.WPF.Controls
{
    /// <summary>
    /// Icon of a kill switch: a red button on a yellow disk. A triggered switch shows its button
    /// pressed in (smaller and dark red).
    /// </summary>
    public class KillSwitch : FrameworkElement
    {
        private static readonly Pen OUTLINE_PEN = CreateFrozenPen(Brushes.Black, 1);

        public static readonly DependencyProperty IsTriggeredProperty =
            DependencyProperty.Register(nameof(IsTriggered), typeof(bool), typeof(KillSwitch),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Gets or sets whether the switch has been triggered.
        /// </summary>
        public bool IsTriggered
        {
            get { return (bool)GetValue(IsTriggeredProperty); }
            set { SetValue(IsTriggeredProperty, value); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return new Size(28, 28);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var size = Math.Min(RenderSize.Width, RenderSize.Height);
            if (size <= 2)
                return;

            var center = new Point(RenderSize.Width / 2, RenderSize.Height / 2);
            var radius = size / 2 - 1;

            drawingContext.DrawEllipse(Brushes.Gold, OUTLINE_PEN, center, radius, radius);

            var buttonRadius = IsTriggered ? radius * 0.5 : radius * 0.7;
            drawingContext.DrawEllipse(IsTriggered ? Brushes.DarkRed : Brushes.Red, OUTLINE_PEN, center, buttonRadius, buttonRadius);
        }

        private static Pen CreateFrozenPen(Brush brush, double thickness)
        {
            var pen = new Pen(brush, thickness);
            pen.Freeze();
            return pen;
        }
    }
}
