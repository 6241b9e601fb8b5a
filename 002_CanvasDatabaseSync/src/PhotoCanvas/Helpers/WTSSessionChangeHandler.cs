/*
 * Turns Windows session notifications into a .NET event. A Control registers its window handle for
 * session-change messages of its own session, and WndProc raises WTS_Event with SessionEventArgs
 * holding the process's session ID, the active console session ID and the reason code.
 * Registration is undone when the handle is destroyed.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace PhotoCanvas.Helpers
{
    public class WTSSessionChangeHandler : Control
    {
        [DllImport("WtsApi32.dll")]
        extern static bool WTSRegisterSessionNotification(IntPtr hWnd, [MarshalAs(UnmanagedType.U4)] Int32 dwFlags);
        [DllImport("WtsApi32.dll")]
        extern static bool WTSUnRegisterSessionNotification(IntPtr hWnd);
        const int NOTIFY_FOR_THIS_SESSION = 0;
        const int NOTIFY_FOR_ALL_SESSIONS = 1;
        const int WM_WTSSESSION_CHANGE = 0x02B1;
        [DllImport("kernel32.dll")]
        public static extern Int32 WTSGetActiveConsoleSessionId();

        public enum WTSMessage
        {
            WTS_CONSOLE_CONNECT = 0x1,
            WTS_CONSOLE_DISCONNECT = 0x2,
            WTS_REMOTE_CONNECT = 0x3,
            WTS_REMOTE_DISCONNECT = 0x4,
            WTS_SESSION_LOGON = 0x5,
            WTS_SESSION_LOGOFF = 0x6,
            WTS_SESSION_LOCK = 0x7,
            WTS_SESSION_UNLOCK = 0x8,
            WTS_SESSION_REMOTE_CONTROL = 0x9
        }

        int thisSessionId;

        public WTSSessionChangeHandler()
        {
            // Reading Handle creates the window if needed; NOTIFY_FOR_THIS_SESSION limits messages
            // to this process's session.
            WTSRegisterSessionNotification(this.Handle, NOTIFY_FOR_THIS_SESSION);
            thisSessionId = Process.GetCurrentProcess().SessionId;
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            WTSUnRegisterSessionNotification(this.Handle);
            base.OnHandleDestroyed(e);
        }
        public event EventHandler WTS_Event;
        protected override void WndProc(ref Message m)
        {
            // Queried for every message, before the message type is checked.
            int activeSessionID = WTSGetActiveConsoleSessionId();
            if (m.Msg == WM_WTSSESSION_CHANGE)
            {
                // WParam carries the reason code; a value outside WTSMessage still casts and is
                // passed on as a number.
                WTSMessage message = (WTSMessage)m.WParam.ToInt32();

                Trace.WriteLine(String.Format("Session message {0} Active Session ID:{1} Current Process Session ID:{2}", message, activeSessionID, thisSessionId));

                if (WTS_Event != null)
                {
                    WTS_Event(this, new SessionEventArgs(thisSessionId, activeSessionID, message));
                }
            }
            // Every message, session change or not, still gets default handling.
            base.WndProc(ref m);
        }
    }
}
