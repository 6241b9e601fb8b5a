using System;
using System.Runtime.InteropServices;

namespace IXVEVO.TouchSmart.Library.NativeMethods
{
    public static class TabletConstants
    {
        // WM_TABLET_DEFBASE (0x02C0) + 12
        public const int WM_TABLET_QUERYSYSTEMGESTURESTATUS = 0x02CC;
        public const int TABLET_DISABLE_PRESSANDHOLD = 0x00000001;
        public const int TABLET_DISABLE_TOUCHUIFORCEOFF = 0x00000200;
        public const int TABLET_DISABLE_FLICKS = 0x00010000;
    }

    public static class RestartManagerConstants
    {
        public const int WM_QUERYENDSESSION = 0x0011;
        public const int WM_ENDSESSION = 0x0016;
        public const uint ENDSESSION_CLOSEAPP = 0x00000001;
    }

    internal static class User32
    {
        public const int GWL_EXSTYLE = -20;
        public const int WS_EX_TOOLWINDOW = 0x00000080;
        public const int WS_EX_APPWINDOW = 0x00040000;

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern uint RegisterWindowMessage(string lpString);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
    }
}
