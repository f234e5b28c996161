using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Selvinix.ISD.Diagnostic.WPF
{
    /// <summary>
    /// Switches a window's maximise and minimise buttons on and off through its native window style.
    /// </summary>
    public static class WindowExtensions
    {
        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x00010000;
        private const int WS_MINIMIZEBOX = 0x00020000;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Disables the maximise button.
        /// </summary>
        public static void DisableMaximizeButton(this Window window)
        {
            SetStyleFlag(window, WS_MAXIMIZEBOX, false);
        }

        /// <summary>
        /// Enables the maximise button.
        /// </summary>
        public static void EnableMaximizeButton(this Window window)
        {
            SetStyleFlag(window, WS_MAXIMIZEBOX, true);
        }

        /// <summary>
        /// Disables the minimise button.
        /// </summary>
        public static void DisableMinimizeButton(this Window window)
        {
            SetStyleFlag(window, WS_MINIMIZEBOX, false);
        }

        /// <summary>
        /// Enables the minimise button.
        /// </summary>
        public static void EnableMinimizeButton(this Window window)
        {
            SetStyleFlag(window, WS_MINIMIZEBOX, true);
        }

        /// <summary>
        /// Sets or clears <paramref name="flag"/> in the window style. The native window is created
        /// first if it does not exist yet.
        /// </summary>
        private static void SetStyleFlag(Window window, int flag, bool isSet)
        {
            if (window == null)
                throw new ArgumentNullException(nameof(window));

            var handle = new WindowInteropHelper(window).EnsureHandle();
            var style = GetWindowLong(handle, GWL_STYLE);

            SetWindowLong(handle, GWL_STYLE, isSet ? style | flag : style & ~flag);
        }
    }
}
