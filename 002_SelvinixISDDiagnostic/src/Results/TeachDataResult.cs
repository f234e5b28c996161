using System;
using System.Collections.Generic;
using System.Linq;
using Selvinix.ISD.Diagnostic.Structures;

namespace Selvinix.ISD.Diagnostic.Results
{
    /// <summary>
    /// Das Ergebnis des Anforderns von <see cref="TeachData"/>.
    /// </summary>
    public class TeachDataResult
    {
        /// <summary>
        /// Initialisiert ein neues Exemplar der <see cref="TeachDataResult"/>-Klasse.
        /// </summary>
        /// <param name="position">Die Nummer des Teach-Datensatzes.</param>
        /// <param name="teachData">Die geholten Teachdaten.</param>
        /// <exception cref="ArgumentOutOfRangeException"><list type="bullet">
        /// <item><paramref name="position"/> ist außerhalb des zulässigen Bereichs.</item>
        /// <item><paramref name="teachData"/> hat mehr als <see cref="Bounds.MaximumTeachDataCount"/> Einträge.</item>
        /// </list></exception>
        public TeachDataResult(int position, IEnumerable<TeachData> teachData)
        {
            // The upper bound is inclusive, so a position equal to MaximumTeachDataCount is
            // accepted, giving MaximumTeachDataCount + 1 valid positions.
            if ((position < 0) || (position > Bounds.MaximumTeachDataCount))
                throw new ArgumentOutOfRangeException(nameof(position), position, $"Der Wert muss zwischen 0 und {Bounds.MaximumTeachDataCount} liegen.");
            // Count() may enumerate the sequence up to twice: once for the check and once for the
            // exception value.
            if (teachData.Count() > Bounds.MaximumTeachDataCount)
                throw new ArgumentOutOfRangeException(nameof(teachData), teachData.Count(), $"Es dürfen maximal {Bounds.MaximumTeachDataCount} Einträge vorhanden sein.");

            Position = position;
            TeachData = teachData;
        }

        /// <summary>
        /// Die Nummer des Teach-Datensatzes.
        /// </summary>
        public int Position { get; }

        /// <summary>
        /// Die geholten Teachdaten.
        /// </summary>
        public IEnumerable<TeachData> TeachData { get; }
    }
}
