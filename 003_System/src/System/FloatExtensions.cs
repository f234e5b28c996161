namespace System
{
    /// <summary>
    /// Erweit Gleitkommazahlen um zusätzliche Methoden. Für das Mapping wird die .NET-Implementierung von https://processing.org/reference/map_.html verwendet.
    /// </summary>
    public static class FloatExtensions
    {
        /// <summary>
        /// Prüft, ob die Zahl eine ganze Zahl ist.
        /// </summary>
        /// <param name="value">Die Zahl.</param>
        /// <returns><c>true</c>, wenn die Zahl eine ganze Zahl ist, ansonsten <c>false</c></returns>
        public static bool IsWholeNumber(this float value)
        {
            // Same rule as the double version. Float precision means large values such as 16777217
            // are already rounded to whole numbers.
            return (value % 1) == 0;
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
        public static float Map(this float value, float from1, float to1, float from2, float to2)
        {
            // Same linear formula in float arithmetic, e.g. 5 from [0, 10] to [100, 200] gives
            // 150. A zero-width input range divides by zero.
            return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
        }
    }
}
