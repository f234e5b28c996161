namespace System
{
    /// <summary>
    /// Erweit Gleitkommazahlen um zusätzliche Methoden. Für das Mapping wird die .NET-Implementierung von https://processing.org/reference/map_.html verwendet.
    /// </summary>
    public static class DoubleExtensions
    {
        /// <summary>
        /// Prüft, ob die Zahl eine ganze Zahl ist.
        /// </summary>
        /// <param name="value">Die Zahl.</param>
        /// <returns><c>true</c>, wenn die Zahl eine ganze Zahl ist, ansonsten <c>false</c></returns>
        public static bool IsWholeNumber(this double value)
        {

            // True for 3.0 and -2.0, false for 2.5. NaN and infinities give NaN here and so count
            // as not whole.
            return value % 1 == 0;
        }

        /// <summary>
        /// Transformiert (mapped) einen Wert in einem Wertebereich zu einem andere.
        /// </summary>
        /// <param name="value">Der Eingabewert.</param>
        /// <param name="from1">Das Minimum des Eingabebereichs.</param>
        /// <param name="to1">Das Maximum des Eingabebereichs.</param>
        /// <param name="from2">Das Minimum des Ausgabebereichs.</param>
        /// <param name="to2">Das Maximum des Ausgabebereichs.</param>
        /// <returns>Der transformierte Wert.</returns>
        public static double Map(this double value, double from1, double to1, double from2, double to2)
        {
            // Linear mapping, e.g. 5 from [0, 10] to [100, 200] gives 150. Values outside the
            // input range are not clamped, and from1 == to1 divides by zero.
            return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
        }
    }
}
