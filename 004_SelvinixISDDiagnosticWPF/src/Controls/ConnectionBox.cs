/*
 * Draws the connection box icon: a light gray framed rectangle with two contact rows at one and
 * two thirds of the height. Each row gets terminal dots at 20 % and 80 % of the width and a line
 * whose pen and end point depend on that contact's open flag. Both flags are registered to affect
 * rendering, so changing either one redraws the icon.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Selvinix.ISD.Diagnostic.WPF.Controls
{
    /// <summary>
    /// Icon of a connection box with two contacts, drawn as switches one above the other: a closed
    /// contact is a green line between its terminals, an open one a red line lifted off the right
    /// terminal.
    /// </summary>
    public class ConnectionBox : FrameworkElement
    {
        /// <summary>
        /// Frozen so the pens shared by every instance can't change and need no change tracking.
        /// </summary>
        private static readonly Pen BOX_PEN = CreateFrozenPen(Brushes.Black, 1);
        private static readonly Pen CLOSED_CONTACT_PEN = CreateFrozenPen(Brushes.Green, 2);
        private static readonly Pen OPEN_CONTACT_PEN = CreateFrozenPen(Brushes.Red, 2);

        public static readonly DependencyProperty IsContact1OpenProperty =
            DependencyProperty.Register(nameof(IsContact1Open), typeof(bool), typeof(ConnectionBox),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty IsContact2OpenProperty =
            DependencyProperty.Register(nameof(IsContact2Open), typeof(bool), typeof(ConnectionBox),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Gets or sets whether the upper contact is open.
        /// </summary>
        public bool IsContact1Open
        {
            get { return (bool)GetValue(IsContact1OpenProperty); }
            set { SetValue(IsContact1OpenProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the lower contact is open.
        /// </summary>
        public bool IsContact2Open
        {
            get { return (bool)GetValue(IsContact2OpenProperty); }
            set { SetValue(IsContact2OpenProperty, value); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Asks for a fixed 28 x 34 whatever space is offered; layout may still arrange the
            // control larger or smaller, and drawing follows the arranged RenderSize.
            return new Size(28, 34);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var width = RenderSize.Width;
            var height = RenderSize.Height;
            // With width or height of 2 or less there is no room for the frame inside its pen, so
            // nothing is drawn.
            if (width <= 2 || height <= 2)
                return;

            // Offsetting by half a unit and shrinking by one keeps the 1-wide outline inside the
            // bounds; at 28 x 34 the rectangle spans 0.5 to 27.5 by 0.5 to 33.5.
            drawingContext.DrawRectangle(Brushes.LightGray, BOX_PEN, new Rect(0.5, 0.5, width - 1, height - 1));

            // At a height of 34 the two contacts sit at y = 11.33 and y = 22.67.
            DrawContact(drawingContext, height / 3, IsContact1Open);
            DrawContact(drawingContext, height * 2 / 3, IsContact2Open);
        }

        private void DrawContact(DrawingContext drawingContext, double y, bool isOpen)
        {
            var width = RenderSize.Width;
            var left = new Point(width * 0.2, y);
            var right = new Point(width * 0.8, y);
            // The terminal radius scales with width but never drops below 1; at a width of 28 it
            // is 1.68.
            var terminalRadius = Math.Max(1, width * 0.06);

            drawingContext.DrawEllipse(Brushes.Black, null, left, terminalRadius, terminalRadius);
            drawingContext.DrawEllipse(Brushes.Black, null, right, terminalRadius, terminalRadius);

            // An open contact rises from the left terminal to 75 % of the width and 15 % of the
            // height above its row, ending short of the right terminal; at 28 x 34 it runs from
            // (5.6, y) to (21, y - 5.1).
            if (isOpen)
                drawingContext.DrawLine(OPEN_CONTACT_PEN, left, new Point(width * 0.75, y - RenderSize.Height * 0.15));
            else
                drawingContext.DrawLine(CLOSED_CONTACT_PEN, left, right);
        }

        private static Pen CreateFrozenPen(Brush brush, double thickness)
        {
            var pen = new Pen(brush, thickness);
            pen.Freeze();
            return pen;
        }
    }
}
