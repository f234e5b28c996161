/*
 * Draws a round door-state icon centred in the control and sized by its smaller side: a filled
 * lime disk with a thin dark green outline when closed, an unfilled thick red ring when open. The
 * open flag is registered to affect rendering, so changing it redraws the icon.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Selvinix.ISD.Diagnostic.WPF.Controls
{
    /// <summary>
    /// Icon of a door state: a green disk when closed, a red ring when open.
    /// </summary>
    public class OpenClosedIndicator : FrameworkElement
    {
        private static readonly Pen CLOSED_PEN = CreateFrozenPen(Brushes.DarkGreen, 1);
        private static readonly Pen OPEN_PEN = CreateFrozenPen(Brushes.Red, 3);

        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(OpenClosedIndicator),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Gets or sets whether the door is open.
        /// </summary>
        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return new Size(20, 20);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var size = Math.Min(RenderSize.Width, RenderSize.Height);
            // At a size of 4 or less the open ring's radius, size / 2 - 2, would be zero or
            // negative.
            if (size <= 4)
                return;

            var center = new Point(RenderSize.Width / 2, RenderSize.Height / 2);

            if (IsOpen)
            {
                // The ring's 3-wide pen is centred on the path, so two units in keeps its outer
                // edge half a unit inside; at size 20 the radius is 8 and the ring reaches 9.5.
                var radius = size / 2 - 2;
                drawingContext.DrawEllipse(null, OPEN_PEN, center, radius, radius);
            }
            else
            {
                // The 1-wide outline one unit in stays inside the bounds; at size 20 the radius is
                // 9.
                var radius = size / 2 - 1;
                drawingContext.DrawEllipse(Brushes.LimeGreen, CLOSED_PEN, center, radius, radius);
            }
        }

        private static Pen CreateFrozenPen(Brush brush, double thickness)
        {
            var pen = new Pen(brush, thickness);
            pen.Freeze();
            return pen;
        }
    }
}
