using System;
using System.Collections.Generic;
using Selvinix.ISD.Diagnostic.Models;

namespace Selvinix.ISD.Diagnostic.Results
{
    /// <summary>
    /// Ergebnis des asynchronen Holens der Kreise <see cref="Circuit"/>.
    /// </summary>
    public class GetCircuitResult
    {
        /// <summary>
        /// Initialisiert ein neues Exemplar der <see cref="GetCircuitResult"/>-Klasse.
        /// </summary>
        /// <param name="circuits">Die geholten Kreise.</param>
        /// <param name="exception">Die evtl. aufgetretene Exception.</param>
        /// <exception cref="ArgumentNullException"><paramref name="circuits"/> ist <c>null</c>.</exception>
        public GetCircuitResult(IEnumerable<Circuit> circuits, Exception exception)
        {
            // A null exception is allowed and means the fetch succeeded. Null circuits are
            // rejected.
            Circuits = circuits ?? throw new ArgumentNullException(nameof(circuits));
            Exception = exception;
        }

        /// <summary>
        /// Die geholten Kreise.
        /// </summary>
        public IEnumerable<Circuit> Circuits { get; }

        /// <summary>
        /// Die evtl. aufgetretene Exception beim Holen der Kreise.
        /// </summary>
        public Exception Exception { get; }
    }
}
