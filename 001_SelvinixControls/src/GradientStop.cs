/*
 * Represents a gradient stop as an SKColor plus an offset kept within 0 to 1, with value equality
 * on both so that stops with the same color and offset compare and hash alike.
 */
using SkiaSharp;
using System;
using System.Collections.Generic;

namespace Selvinix.Controls
{
    public class GradientStop : IEquatable<GradientStop>
    {
        private float _position;

        public override bool Equals(object obj)
        {
            return Equals(obj as GradientStop);
        }

        public bool Equals(GradientStop other)
        {
            // A null argument gives false; otherwise both Color and Offset must match.
            return other != null &&
                   EqualityComparer<SKColor>.Default.Equals(Color, other.Color) &&
                   Offset == other.Offset;
        }

        public override int GetHashCode()
        {
            var hashCode = 1107944354;
            hashCode = hashCode * -1521134295 + EqualityComparer<SKColor>.Default.GetHashCode(Color);
            hashCode = hashCode * -1521134295 + Offset.GetHashCode();
            return hashCode;
        }

        public static bool operator==(GradientStop stop1, GradientStop stop2)
        {
            // The default comparer treats two nulls as equal and a single null as unequal before
            // it calls Equals, so neither operator throws on null.
            return EqualityComparer<GradientStop>.Default.Equals(stop1, stop2);
        }

        public static bool operator!=(GradientStop stop1, GradientStop stop2)
        {
            return !(stop1 == stop2);
        }

        public SKColor Color { get; set; }

        public float Offset {
            get {
                return _position;
            }
            set
            {
                // Both bounds are inclusive, so 0 and 1 are accepted. A value such as 1.5 throws
                // and keeps the previous offset.
                if (value < 0 || value > 1)
                    throw new ArgumentOutOfRangeException("value", value, "Der Wert muss zwischen 0 und 1 liegen.");

                _position = value;
            }
        }
    }
}
