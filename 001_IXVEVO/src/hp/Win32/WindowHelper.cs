/*
 * Declares P/Invoke imports of user32 window functions, with the managed structs and enum their
 * signatures use. Only GetWindowPlacement has a managed wrapper, which fills in the struct's
 * length before the native call; the rest are called directly.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;

namespace hp.Win32
{
    public static class WindowHelper
    {
        /// <summary>
        /// Passed as GetWindow's uCmd; the numbers are the Win32 GW_ codes, from first window
        /// through enabled popup.
        /// </summary>
        public enum WindowCmd : uint
        {
            First = 0,
            Last = 1,
            Next = 2,
            Prev = 3,
            Owner = 4,
            Child = 5,
            EnabledPopup = 6,
        }

        /// <summary>
        /// Win32 POINT and RECT, laid out as the native 32-bit integers.
        /// </summary>
        public struct NativePoint
        {
            public int X;
            public int Y;
        }

        public struct NativeRect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// Field order and sizes follow the Win32 WINDOWPLACEMENT struct, which the sequential
        /// struct layout reproduces for marshaling.
        /// </summary>
        public struct WindowPlacement
        {
            public int Length;
            public int Flags;
            public int ShowCmd;
            public NativePoint MinPosition;
            public NativePoint MaxPosition;
            public NativeRect NormalPosition;
        }

        [DllImport("user32.dll", EntryPoint = "GetWindowPlacement")]
        private static extern bool InternalGetWindowPlacement(IntPtr hWnd, ref WindowPlacement lpwndpl);

        public static bool GetWindowPlacement(IntPtr hWnd, out WindowPlacement placement)
        {
            placement = new WindowPlacement();
            // GetWindowPlacement needs the struct's size in this field. Three ints (12), two
            // points (16) and one rect (16) give 44 bytes.
            placement.Length = Marshal.SizeOf(typeof(WindowPlacement));

            // Returns the native result; on false, placement holds whatever the call left in it.
            return InternalGetWindowPlacement(hWnd, ref placement);
        }

        [DllImport("user32.dll", SetLastError = false)]
        public static extern IntPtr GetWindow(IntPtr hWnd, WindowCmd uCmd);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        /// <summary>
        /// Either string may be null, which in Win32 matches any class or any title.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern IntPtr FindWindow(
            string classname, string title);

        /// <summary>
        /// Fills the rect with the window's outer bounds in screen coordinates.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd,
           out NativeRect lpRect);
    }
}
