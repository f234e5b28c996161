using System.Globalization;

namespace Selvinix.ISD.Diagnostic.WPF.Models
{
    /// <summary>
    /// A language the user can choose. Two instances are equal when their cultures are equal.
    /// </summary>
    public class Language
    {
        /// <summary>
        /// Gets or sets the culture of the language.
        /// </summary>
        public CultureInfo Culture { get; set; }

        public static bool operator ==(Language left, Language right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(Language left, Language right)
        {
            return !Equals(left, right);
        }

        public override bool Equals(object obj)
        {
            return obj is Language other && Equals(Culture, other.Culture);
        }

        public override int GetHashCode()
        {
            return Culture?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// Gives the culture's native name, for display.
        /// </summary>
        public override string ToString()
        {
            return Culture?.NativeName ?? string.Empty;
        }
    }
}
