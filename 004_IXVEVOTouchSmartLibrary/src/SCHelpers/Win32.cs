using System;
using System.Windows;
using System.Windows.Interop;

namespace IXVEVO.TouchSmart.Library.SCHelpers
{
    /// <summary>
    /// Registers the window messages by which the touch dispatcher announces touches.
    /// </summary>
    public static class TouchInfo
    {
        public static uint RegisterWindowMessage(string message)
        {
            return NativeMethods.User32.RegisterWindowMessage(message);
        }
    }

    /// <summary>
    /// Registers the window messages by which the shell notifies its applications.
    /// </summary>
    public static class AppNotifyMessages
    {
        public static uint RegisterWindowMessage(string message)
        {
            return NativeMethods.User32.RegisterWindowMessage(message);
        }
    }

    public static class WindowManipulation
    {
        /// <summary>
        /// Makes the window a tool window, which Alt+Tab does not list.
        /// </summary>
        public static void HideFromAltTab(Window window)
        {
            if (window == null)
            {
                return;
            }
            IntPtr handle = new WindowInteropHelper(window).Handle;
            int style = NativeMethods.User32.GetWindowLong(handle, NativeMethods.User32.GWL_EXSTYLE);
            style = (style | NativeMethods.User32.WS_EX_TOOLWINDOW) & ~NativeMethods.User32.WS_EX_APPWINDOW;
            NativeMethods.User32.SetWindowLong(handle, NativeMethods.User32.GWL_EXSTYLE, style);
        }
    }
}
