namespace System
{
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Erweiterungen für Ausnahmen um zusätzliche Funktionen.
    /// </summary>
    public static class ExceptionExtensions
    {
        #region Methods

        /// <summary>
        /// Gibt einen detailierten String mit der Hierarchie der verschachtelten inneren Aufnahmen zurück.
        /// </summary>
        /// <param name="exception">Die Aufnahme.</param>
        /// <returns>Die Nachricht plus den Nachrichten mit Einrückungen von der inneren Ausnahme.</returns>
        public static string ToDetailledString(this Exception exception)
        {
            // Each exception takes one line, indented by nesting depth: "outer", then "- inner",
            // then "-- innermost".
            var stringBuilder = new StringBuilder();
            stringBuilder.FillWithDetailledString(exception);
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Füllt den String Builder rekursiv mit den verschachtelten inneren Ausnahmen.
        /// </summary>
        /// <param name="this">Der String Builder.</param>
        /// <param name="exception">Die Aufnahme.</param>
        /// <param name="indentationLevel">Die Einrückungsebene.</param>
        private static void FillWithDetailledString(this StringBuilder @this, Exception exception, int indentationLevel = 0)
        {
            // The level-0 root gets no prefix, because WriteIndentation writes nothing for zero.
            @this.WriteIndentation(indentationLevel);
            @this.AppendLine(exception.Message);

            // An AggregateException follows all of its InnerExceptions, each one level deeper. Its
            // single InnerException is the first of these, so it is not visited a second time.
            if (exception is AggregateException)
            {
                foreach (var subException in ((AggregateException)exception).InnerExceptions)
                    @this.FillWithDetailledString(subException, indentationLevel + 1);
            }
            else if (exception.InnerException != null)
                @this.FillWithDetailledString(exception.InnerException, indentationLevel + 1);
        }

        /// <summary>
        /// Schreibt die Einrückung der Ausnahmehierarchie in den String Builder.
        /// </summary>
        /// <param name="this">Der String Builder.</param>
        /// <param name="indentationLevel">Die Einrückungsebene.</param>
        /// <param name="indentationCharacter">Das Einrückungszeichen.</param>
        private static void WriteIndentation(this StringBuilder @this, int indentationLevel = 1, char indentationCharacter = '-')
        {
            // Control characters are rejected so that line breaks or tabs cannot end up inside the
            // indentation prefix.
            if (char.IsControl(indentationCharacter))
                throw new ArgumentException("Es sind keine Steuerzeichen erlaubt.", nameof(indentationCharacter));
            if (indentationLevel < 0)
                throw new ArgumentOutOfRangeException(nameof(indentationLevel), "Der Wert darf nicht < 0 sein.");

            if (indentationLevel > 0)
            {
                // Writes indentationLevel copies of the character, e.g. level 3 gives "---",
                // followed by one space.
                @this.Append(string.Join(string.Empty, Enumerable.Range(0, indentationLevel).Select(v => indentationCharacter)));
                @this.Append(" ");
            }
        }

        #endregion Methods
    }
}
