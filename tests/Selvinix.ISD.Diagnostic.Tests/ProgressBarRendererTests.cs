/*
 * Renders a LinearGradientProgressBarRenderer onto a 200×20 Skia surface and samples single pixels
 * to check the gradient direction, the progress marker and the border. A second test checks that
 * Progress and GradientStop.Offset refuse values outside 0 to 1 and keep their previous value.
 */
using System;
using Selvinix.Controls;
using Selvinix.Controls.Core.Renderers;
using SkiaSharp;
using Xunit;

namespace Selvinix.ISD.Diagnostic.Tests
{
    public class ProgressBarRendererTests
    {
        [Fact]
        public void RendersGradientInOffsetOrderMarkerAtProgressAndBorder()
        {
            var renderer = new LinearGradientProgressBarRenderer { Progress = 0.25f, ProgressColor = SKColors.Blue, StrokeColor = SKColors.Black };
            // Added out of order: the renderer sorts the stops by offset.
            renderer.BackgroundGradientStops.Add(new GradientStop { Color = SKColors.Red, Offset = 1 });
            renderer.BackgroundGradientStops.Add(new GradientStop { Color = SKColors.Lime, Offset = 0 });

            var info = new SKImageInfo(200, 20);
            using var surface = SKSurface.Create(info);
            renderer.Render(surface, info);
            using var bitmap = SKBitmap.FromImage(surface.Snapshot());

            // Pixels near either end sit close to the Lime stop (offset 0) and the Red stop
            // (offset 1).
            SKColor left = bitmap.GetPixel(10, 2), right = bitmap.GetPixel(190, 2);
            Assert.True(left.Green > 200 && left.Red < 50, $"left {left}");
            Assert.True(right.Red > 200 && right.Green < 50, $"right {right}");

            // The marker is centred at 0.25 * 200 = 50.
            Assert.Equal(SKColors.Blue, bitmap.GetPixel(50, 2));
            // Ten pixels right of the centre lies outside the marker.
            Assert.NotEqual(SKColors.Blue, bitmap.GetPixel(60, 2));

            // The hairline border darkens the outermost pixels against the gradient inside.
            SKColor border = bitmap.GetPixel(100, 0), inside = bitmap.GetPixel(100, 5);
            Assert.True(border.Red + border.Green < inside.Red + inside.Green, $"border {border}, inside {inside}");
        }

        [Fact]
        public void ValuesOutsideZeroToOneAreRefusedAndTheOldValueStays()
        {
            var renderer = new LinearGradientProgressBarRenderer { Progress = 0.5f };
            Assert.Throws<ArgumentOutOfRangeException>(() => renderer.Progress = 1.5f);
            Assert.Throws<ArgumentOutOfRangeException>(() => renderer.Progress = -0.1f);
            // The refused assignments leave the earlier 0.5 in place.
            Assert.Equal(0.5f, renderer.Progress);

            var stop = new GradientStop { Offset = 0.3f };
            Assert.Throws<ArgumentOutOfRangeException>(() => stop.Offset = 2f);
            Assert.Equal(0.3f, stop.Offset);
        }
    }
}
