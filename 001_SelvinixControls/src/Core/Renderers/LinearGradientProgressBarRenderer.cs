/*
 * Draws a horizontal progress bar: a left-to-right gradient background, an hourglass-shaped
 * pointer at the progress position, then an outline. Render clears the surface and calls the three
 * protected virtual draw steps in that order, so subclasses can replace any one.
 */
using System;
using System.Linq;
using SkiaSharp;

namespace Selvinix.Controls.Core.Renderers
{
    public class LinearGradientProgressBarRenderer : IControlRenderer
    {
        float _progress = 0;

        public float Progress
        {
            get => _progress;

            set
            {
                // Limiting to 0..1 keeps the pointer center computed in Render between 0 and the
                // surface width.
                if (value < 0.0f || value > 1.0f)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), value, "Der Wert muss zwischen 0 und 1 liegen.");
                }

                _progress = value;
            }
        }

        public GradientStopCollection BackgroundGradientStops { get; set; } = new GradientStopCollection();

        public SKColor StrokeColor { get; set; } = SKColors.Black;

        public SKColor ProgressColor { get; set; } = SKColors.Black;

        public float ProgressPointerWidth { get; set; } = 8;

        public virtual void Render(SKSurface surface, SKImageInfo info)
        {
            if (surface == null)
            {
                throw new ArgumentNullException(nameof(surface));
            }

            var canvas = surface.Canvas;
            // Clear mode replaces every pixel with transparent, so no earlier frame shows through.
            canvas.DrawColor(SKColors.Transparent, SKBlendMode.Clear);

            DrawBackground(canvas, info);

            // Example: width 200 and Progress 0.25 center the pointer at x = 50.
            float progressPixels = info.Width * Progress;
            DrawProgress(canvas, info, progressPixels);

            // Drawn last so the outline lies over background and pointer.
            DrawStroke(canvas, info);
        }

        protected virtual void DrawBackground(SKCanvas canvas, SKImageInfo info)
        {
            // Sorted ascending because gradient positions must increase; colors and offsets come
            // from the same sorted array, so they stay paired.
            var stops = BackgroundGradientStops.OrderBy(stop => stop.Offset).ToArray();

            // Clamp extends the end colors past the outer stops; DrawPaint fills the whole canvas.
            using (var shader = SKShader.CreateLinearGradient(new SKPoint(0, 0),
                new SKPoint(info.Width, 0),
                stops.Select(stop => stop.Color).ToArray(),
                stops.Select(stop => stop.Offset).ToArray(),
                SKShaderTileMode.Clamp))
            using (var paint = new SKPaint { Shader = shader, IsAntialias = true })
                canvas.DrawPaint(paint);
        }

        protected virtual void DrawProgress(SKCanvas canvas, SKImageInfo info, float xPosition)
        {
            using (var progressPath = new SKPath())
            {
                // With xPosition 50 and width 8, x0 is 46 and x1 is 54.
                float x0 = xPosition - ProgressPointerWidth / 2;
                float x1 = xPosition + ProgressPointerWidth / 2;
                float y0 = 0;
                float y1 = info.Height;

                // The path crosses itself diagonally, forming two triangles that meet at
                // mid-height.
                progressPath.MoveTo(x0, y0);
                progressPath.LineTo(x1, y0);
                progressPath.LineTo(x0, y1);
                progressPath.LineTo(x1, y1);
                progressPath.LineTo(x0, y0);

                using (var paint = new SKPaint { Color = ProgressColor, IsAntialias = true })
                    canvas.DrawPath(progressPath, paint);
            }
        }

        protected virtual void DrawStroke(SKCanvas canvas, SKImageInfo info)
        {
            using (var paint = new SKPaint { Color = StrokeColor, IsAntialias = true, IsStroke = true })
                canvas.DrawRect(info.Rect, paint);
        }
    }
}
