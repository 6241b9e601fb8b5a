using System.Diagnostics;
using System.IO;

namespace IXVEVO.TouchSmart.Library
{
    /// <summary>
    /// The SmartCenter's trace log: while the "SC" trace switch is on, trace output also goes to
    /// "&lt;application&gt;.log" in the temporary folder.
    /// </summary>
    public static class TRACE
    {
        private static readonly TraceSwitch traceSwitch = new TraceSwitch("SC", "SmartCenter tracing", "0");
        private static TextWriterTraceListener listener;

        public static void InitializeLogFile(string appName)
        {
            if (listener != null || traceSwitch.Level == TraceLevel.Off)
            {
                return;
            }
            try
            {
                listener = new TextWriterTraceListener(Path.Combine(Path.GetTempPath(), appName + ".log"), appName);
                Trace.Listeners.Add(listener);
                Trace.AutoFlush = true;
            }
            catch (IOException)
            {
                listener = null;
            }
        }

        public static void CloseLogFile()
        {
            if (listener == null)
            {
                return;
            }
            Trace.Listeners.Remove(listener);
            listener.Flush();
            listener.Close();
            listener = null;
        }
    }
}
