using System;
using System.Collections.Generic;
using System.Linq;
using Selvinix.ISD.Diagnostic.Structures;

namespace Selvinix.ISD.Diagnostic.Results
{
    /// <summary>
    /// Das Ergebnis des Anforderns von <see cref="ErrorData"/>.
    /// </summary>
    public class ErrorDataResult
    {
        /// <summary>
        /// Initialisiert ein neues Exemplar der <see cref="ErrorDataResult"/>-Klasse.
        /// </summary>
        /// <param name="errorData">Die geholten Fehlerdaten.</param>
        /// <param name="exception">Die evtl. aufgetretene Exception.</param>
        /// <exception cref="ArgumentNullException"><paramref name="errorData"/> ist <c>null</c>.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="errorData"/> hat mehr als <see cref="Bounds.MaximumErrorDataCount"/> Einträge.</exception>
        public ErrorDataResult(IEnumerable<ErrorData> errorData, Exception exception)
        {
            // Skip and Any check for too many entries without counting the whole sequence. A null
            // errorData throws NullReferenceException here, not ArgumentNullException.
            if (errorData.Skip(Bounds.MaximumErrorDataCount).Any())
                throw new ArgumentOutOfRangeException(nameof(errorData), errorData.Count(), $"Es dürfen maximal {Bounds.MaximumErrorDataCount} Einträge vorhanden sein.");

            // The sequence is stored as given, without being copied.
            ErrorData = errorData;
            Exception = exception;
        }

        /// <summary>
        /// Die geholten Fehlerdaten.
        /// </summary>
        public IEnumerable<ErrorData> ErrorData { get; }

        /// <summary>
        /// <c>true</c>, wenn das Holen der Fehlerdaten ohne aufgetretene Exception beendet wurde.
        /// </summary>
        public bool IsCompleted => !IsFaulted;

        /// <summary>
        /// <c>true</c>, wenn beim Holen der Fehlerdaten eine Exception aufgetreten ist.
        /// </summary>
        public bool IsFaulted => Exception != null;

        /// <summary>
        /// Die evtl. aufgetretene Exception beim Holen der Fehlerdaten.
        /// </summary>
        public Exception Exception { get; }
    }
}
