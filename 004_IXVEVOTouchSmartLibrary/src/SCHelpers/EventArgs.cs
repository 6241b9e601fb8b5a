using System;
using System.Windows;

namespace IXVEVO.TouchSmart.Library.SCHelpers
{
    /// <summary>
    /// A touch message from the touch dispatcher. Like the mouse messages it mirrors, each
    /// parameter packs a point: x in the low word, y in the high word, both signed. lParam holds
    /// the first contact, wParam the second.
    /// </summary>
    public class TouchEventArgs : EventArgs
    {
        public TouchEventArgs(TouchState state, IntPtr wParam, IntPtr lParam)
        {
            Touch = new TouchClass(state, ToPoint(lParam), ToPoint(wParam));
        }

        public TouchClass Touch { get; private set; }

        private static Point ToPoint(IntPtr param)
        {
            long value = param.ToInt64();
            return new Point((short)(value & 0xFFFF), (short)((value >> 16) & 0xFFFF));
        }
    }

    public class AppEventArgs : EventArgs
    {
        public AppEventArgs(AppNotification notification)
        {
            Notification = notification;
        }

        public AppNotification Notification { get; private set; }

        /// <summary>
        /// The window that the shell shows in its large view.
        /// </summary>
        public IntPtr LargeWindow { get; set; }

        /// <summary>
        /// True when the large view is this application's window.
        /// </summary>
        public bool LargeMode { get; set; }
    }

    public class LayoutChangedArgs : EventArgs
    {
        public LayoutChangedArgs()
        {
            Layout = new LayoutClass();
        }

        public LayoutClass Layout { get; private set; }
    }

    public class ThemeChangedArgs : EventArgs
    {
        public ThemeChangedArgs()
        {
            Theme = new ThemeClass();
        }

        public ThemeClass Theme { get; private set; }
    }

    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(Message message)
        {
            Message = message;
        }

        public Message Message { get; private set; }
    }

    public class RequestEventArgs : EventArgs
    {
        public RequestEventArgs(Request request)
        {
            Message = request;
        }

        /// <summary>
        /// The request; named like MessageEventArgs' member, as the SmartCenter reads it.
        /// </summary>
        public Request Message { get; private set; }
    }
}
