namespace System
{
    /// <summary>
    /// Erweitert Strings um zusätzliche Methoden.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Ersetzt den letzten Wert eines Strings durch einen anderen Wert.
        /// </summary>
        /// <param name="source">Der Ausgangsstring.</param>
        /// <param name="toReplace">Das was gesucht werden soll.</param>
        /// <param name="replacement">Mit was es ersetzt werden soll. <c>null</c> um <paramref name="toReplace"/> zu löschen.</param>
        /// <returns>Der modifizierte String, wenn der Teilstring gefunden wurde, ansonsten unverändert.</returns>
        public static string ReplaceLast(this string source, string toReplace, string replacement)
        {
            // A null replacement deletes the last match instead of failing in Insert.
            if (replacement == null)
                replacement = string.Empty;
            // Compared ordinally, so the match is exactly toReplace.Length characters long. A null
            // or empty toReplace behaves as that call defines.
            int startIndex = source.LastIndexOf(toReplace, StringComparison.Ordinal);
            if (startIndex < 0)
                return source;
            else
                return source.Remove(startIndex, toReplace.Length).Insert(startIndex, replacement);
        }
    }
}
