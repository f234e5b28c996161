using System.Runtime.InteropServices;

namespace Selvinix.ISD.Diagnostic.Helpers
{
    /// <summary>
    /// Tells the operating system the library runs on.
    /// </summary>
    public static class PlatformHelper
    {
        /// <summary>
        /// Detected once at first use; any platform other than Windows, Android and iOS is Unknown.
        /// </summary>
        public static OS OperatingSystem { get; } = Detect();

        private static OS Detect()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return OS.Windows;
            }

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Create("ANDROID")))
            {
                return OS.Android;
            }

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Create("IOS")))
            {
                return OS.iOS;
            }

            return OS.Unknown;
        }
    }
}
