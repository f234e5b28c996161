namespace System.Collections.Generic
{
    using System.Linq;

    /// <summary>
    /// Erweitert die <see cref="IEnumerable{Byte}"/>-Implementierung um zusätzlichen Funktionen.
    /// </summary>
    public static class IEnumerableByteExtensions
    {
        /// <summary>
        /// Gibt die <c>ToString()</c>-Methode zur Darstellung im Hexadezimalsystem aus.
        /// </summary>
        /// <param name="bytes">Die Eingabefolge</param>
        /// <returns>Die hexadezimale Darstellung des <see cref="IEnumerable{Byte}"/>.</returns>
        public static string ToHexString(this IEnumerable<byte> bytes)
        {
            // Null gives the text "<null>" rather than throwing. An empty sequence gives "{  }".
            if (bytes == null)
                return "<null>";
            else
                return "{ " + string.Join(", ", bytes.Select(b => $"0x{b:X2}")) + " }";
        }
    }
}
