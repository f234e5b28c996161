namespace System.Linq
{
    using Collections.Generic;
    using Threading.Tasks;

    /// <summary>
    /// Erweitert IEnumerable um zusätzliche Erweiterungsmethoden.
    /// </summary>
    public static class IEnumerableTExtensions
    {
        /// <summary>
        /// Gibt die letzten x Elemente einer Sequenz zurück.
        /// </summary>
        /// <typeparam name="T">Der Typ der Sammlung.</typeparam>
        /// <param name="source">Die Sammlung.</param>
        /// <param name="count">Die Anzahl der letzten Elemente.</param>
        /// <exception cref="ArgumentNullException">Der Parameter <paramref name="source"/> ist kein Objeketverweis.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="count"/> ist kleiner als 0.</exception>
        /// <returns>Die Teilmenge der letzten Elemente.</returns>
        public static IEnumerable<T> TakeLast<T>(this IEnumerable<T> source, int count)
        {
            // Only count is checked. A null source fails later, when Count() is called.
            if (count < 0)
                throw new ArgumentOutOfRangeException(nameof(count), count, "Die Anzahl darf nicht kleiner als 0 sein.");

            // Count() enumerates the source once, and Skip/Take enumerates it again, so a sequence
            // that cannot be replayed gives wrong results. Example: 5 items with count 2 skip 3.
            // When count exceeds the length, skip is 0 and every item is returned.
            int skip = Math.Max(source.Count() - count, 0);
            return source.Skip(skip).Take(count);
        }

        /// <summary>
        /// Wendet eine Projektionsfunktion auf jedes Element zusammen mit seinem vorangehenden Element an und gibt die Auswahlkriterien als Datenstrom zurück.
        /// Das erste Element wird dabei mit sich selbst als Vorgänger verarbeitet.
        /// </summary>
        /// <typeparam name="TSource">Der Typ der Elemente des Eingabez Datenstroms.</typeparam>
        /// <typeparam name="TResult">Der Typ der Werte, die <paramref name="projection"/> zurückgibt, und der Typ der Elemente des Ausgabedatenstroms.</typeparam>
        /// <param name="source">Der in einer Sequenz zu verarbeitende Datenstrom von Werten.</param>
        /// <param name="projection">Eine Funktion, die für jedes Element eines Eingabedatenstroms angewendet wird, wobei dieses als dessen Vorgängerelement bereitgesteltl wird. Die zweite Logik auf das Ergebnis.</param>
        /// <returns>Ein Datenstrom der schrittweisen Berechnungswerte.</returns>
        public static IEnumerable<TResult> SelectWithPrevious<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, TSource, TResult> projection)
        {
            // Lazy iterator: the source is read only during enumeration, one pass per enumeration
            // of the result.
            using (var enumerator = source.GetEnumerator())
            {
                if (enumerator.MoveNext())
                {
                    // The first element is paired with itself, so the output always has the same
                    // length as the input, and an empty input gives no output.
                    var current = enumerator.Current;
                    do
                    {
                        yield return projection(current, enumerator.Current);
                        // Current is updated after the yield, so each call receives (previous,
                        // current).
                        current = enumerator.Current;
                    } while (enumerator.MoveNext());
                }
            }
        }

        /// <summary>
        /// Wendet eine Projektionsfunktion auf jedes Element des vorherigen Ergebnisses und des aktuellen Elemementes an und gibt die Auswahlkriterien als Datenstrom zurück.
        /// </summary>
        /// <typeparam name="TSource">Der Typ der Elemente des Eingabez Datenstroms.</typeparam>
        /// <typeparam name="TResult">Der Typ der Werte, die <paramref name="projection"/> zurückgibt, und der Typ der Elemente des Ausgabedatenstroms.</typeparam>
        /// <param name="source">Der in einer Sequenz zu verarbeitende Datenstrom von Werten.</param>
        /// <param name="projection">Eine auf jedes Element einer Eingabe für die Sequenze nzuwendende Funktion. Die zweite Logik auf das Ergebnis.</param>
        /// <returns>Ein Datenstrom der schrittweisen Berechnungswerte.</returns>
        public static IEnumerable<TResult> SelectWithPreviousResult<TSource, TResult>(this IEnumerable<TSource> source, Func<TResult, TSource, TResult> projection)
        {
            // Running fold that yields each intermediate result. Example: summing over 1, 2, 3
            // yields 1, 3, 6.
            using (var enumerator = source.GetEnumerator())
            {
                if (enumerator.MoveNext())
                {
                    // The first projection receives default(TResult), meaning 0 or null, as its
                    // previous result.
                    var current = default(TResult);
                    do
                    {
                        current = projection(current, enumerator.Current);
                        yield return current;
                    } while (enumerator.MoveNext());
                }
            }
        }

        /// <summary>
        /// Definiert ein Paar von aufeinanderfolgenden Werte, sodass sie ausgetauscht werden. Das heißt, der Nachfolger des ersten wird der Vorgänger des zweiten usw.
        /// </summary>
        /// <typeparam name="T">Der Typ der zu verarbeitenden Elemente.</typeparam>
        /// <param name="source">Der Datenstrom.</param>
        /// <param name="index">Der Index des ersten Elements des austauschenden Paars. Der Wert muss größer als 0 sein.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/> ist kleiner als 1.</exception>
        /// <returns>Der Datenstrom mit dem ausgetauschten Paar.</returns>
        /// <example><c>SwapWithPrevious(1)</c> tauscht das erste und das zweite Element.</example>
        public static IEnumerable<T> SwapWithPrevious<T>(this IEnumerable<T> source, int index)
        {
            // Unlike the other checks, this throw only happens when the result is first
            // enumerated, because the method is an iterator.
            if (index < 1)
                throw new ArgumentOutOfRangeException(nameof(index), index, "Der Wert muss größer als 0 sein.");

            using (var enumerator = source.GetEnumerator())
            {
                if (!enumerator.MoveNext())
                    yield break;

                // The counter is 1-based: with index 1, the elements at positions 1 and 2 (the
                // first and second) are exchanged.
                int current = 0;
                var swap = false;
                do
                {
                    // The swap happens at most once. After it, the rest of the sequence passes
                    // through unchanged.
                    if (!swap && index == ++current)
                    {
                        var item = enumerator.Current;
                        // When the item is the last element, it is yielded alone, so an index at
                        // or past the end leaves the order unchanged.
                        if (enumerator.MoveNext())
                            yield return enumerator.Current;

                        yield return item;
                        swap = true;
                    }
                    else
                        yield return enumerator.Current;
                } while (enumerator.MoveNext());
            }
        }
    }
}
