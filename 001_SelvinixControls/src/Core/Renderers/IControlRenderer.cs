/*
 * Contract for drawing a control onto a SkiaSharp surface of given size.
 */
using SkiaSharp;

namespace Selvinix.Controls.Core.Renderers
{
    public interface IControlRenderer
    {
        void Render(SKSurface surface, SKImageInfo info);
    }
}
