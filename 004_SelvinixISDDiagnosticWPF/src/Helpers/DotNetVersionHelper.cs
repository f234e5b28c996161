using Microsoft.Win32;

namespace Selvinix.ISD.Diagnostic.WPF.Helpers
{
    /// <summary>
    /// Reads the installed .NET Framework version (4.5 and later) from the registry.
    /// </summary>
    public static class DotNetVersionHelper
    {
        private const string SUBKEY = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\";

        /// <summary>
        /// Gets the installed .NET Framework version from the "Release" value of the v4 "Full" key,
        /// for example "4.8" for 528040.
        /// </summary>
        public static string GetVersion45Plus()
        {
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var key = baseKey.OpenSubKey(SUBKEY))
            {
                var release = key?.GetValue("Release");
                if (release is int releaseKey)
                    return GetVersion(releaseKey);
            }

            return "4.5 oder neuer nicht gefunden";
        }

        /// <summary>
        /// Maps a "Release" value to the lowest version that has at least this value.
        /// </summary>
        private static string GetVersion(int releaseKey)
        {
            if (releaseKey >= 533320)
                return "4.8.1 oder neuer";
            if (releaseKey >= 528040)
                return "4.8";
            if (releaseKey >= 461808)
                return "4.7.2";
            if (releaseKey >= 461308)
                return "4.7.1";
            if (releaseKey >= 460798)
                return "4.7";
            if (releaseKey >= 394802)
                return "4.6.2";
            if (releaseKey >= 394254)
                return "4.6.1";
            if (releaseKey >= 393295)
                return "4.6";
            if (releaseKey >= 379893)
                return "4.5.2";
            if (releaseKey >= 378675)
                return "4.5.1";
            if (releaseKey >= 378389)
                return "4.5";

            return "4.5 oder neuer nicht gefunden";
        }
    }
}
