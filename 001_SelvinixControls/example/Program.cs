/*
 * Parses the progress and output path, sets up a gradient progress bar renderer, draws it on an
 * in-memory Skia surface, then snapshots the surface, encodes the image as PNG and writes it to
 * the file.
 */
using System;
using System.Globalization;
using System.IO;
using SkiaSharp;
using Selvinix.Controls;
using Selvinix.Controls.Core.Renderers;

// Draws a 400 x 40 progress bar with the progress given on the command line into a PNG file.
// Usage: dotnet run --project 001_SelvinixControls/example -- 0.6 progress.png
if (args.Length != 2)
{
    Console.Error.WriteLine("Usage: ProgressBarExample <progress 0..1> <file.png>");
    return 1;
}

// The invariant culture makes "0.6" parse the same under any locale; text that is not a number
// throws before anything is drawn.
var renderer = new LinearGradientProgressBarRenderer
{
    Progress = float.Parse(args[0], CultureInfo.InvariantCulture),
    ProgressColor = SKColors.Blue,
    StrokeColor = SKColors.Black,
};
renderer.BackgroundGradientStops.Add(new GradientStop { Color = SKColors.Green, Offset = 0 });
renderer.BackgroundGradientStops.Add(new GradientStop { Color = SKColors.Yellow, Offset = 0.5f });
renderer.BackgroundGradientStops.Add(new GradientStop { Color = SKColors.Red, Offset = 1 });

var info = new SKImageInfo(400, 40);
using (var surface = SKSurface.Create(info))
{
    renderer.Render(surface, info);

    // The snapshot is taken after Render, so it holds the drawn bar.
    using (var image = surface.Snapshot())
    using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
    using (var file = File.Create(args[1]))
    {
        data.SaveTo(file);
    }
}

Console.WriteLine($"Wrote {args[1]} (progress {renderer.Progress:0.##}).");
// Exit code 0 marks success; the usage error above returns 1.
return 0;
