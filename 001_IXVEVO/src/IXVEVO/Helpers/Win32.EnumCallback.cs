/*
 * Declares two bool-returning callback signatures, each taking a window handle plus one more
 * argument.
 */
using System;

namespace IXVEVO.Helpers
{
    public delegate bool EnumCallback(IntPtr windowHandle, string message);
    public delegate bool EnumWindowsCallback(IntPtr hwnd, int lParam);
}
