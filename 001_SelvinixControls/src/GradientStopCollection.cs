/*
 * Holds gradient stops; the renderer sorts them by offset before drawing.
 */
using System.Collections.Generic;

namespace Selvinix.Controls
{
    public class GradientStopCollection : List<GradientStop>
    {
    }
}
