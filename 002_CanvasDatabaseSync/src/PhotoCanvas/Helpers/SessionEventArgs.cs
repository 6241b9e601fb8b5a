/*
 * Carries one session-change notification: this process's session, the active console session at
 * that moment, and the reason code.
 */
using System;

namespace PhotoCanvas.Helpers
{
    public class SessionEventArgs : EventArgs
    {
        public int pSessionID;
        public int eventSessionID;
        public WTSSessionChangeHandler.WTSMessage message;
        public SessionEventArgs(int thisID, int evtId, WTSSessionChangeHandler.WTSMessage msg)
        {
            message = msg;
            pSessionID = thisID;
            eventSessionID = evtId;
        }
    }
}
