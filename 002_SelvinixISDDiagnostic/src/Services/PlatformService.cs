/*
 * Classifies the operating system reported by PlatformHelper: Windows counts as desktop, Android
 * and iOS as mobile.
 */
using Selvinix.ISD.Diagnostic.Helpers;

namespace Selvinix.ISD.Diagnostic.Services
{
    public class PlatformService
    {
        public bool IsDesktop => (PlatformHelper.OperatingSystem == Helpers.OS.Windows);
        public bool IsMobile => (PlatformHelper.OperatingSystem == Helpers.OS.Android) || (PlatformHelper.OperatingSystem == Helpers.OS.iOS);
    }
}
