// Plain stand-in for the host programs that SpeechTraining starts: the touch shell's
// SmartCenter.exe and Windows' speech-training wizard SpeechUXWiz.exe. It does nothing but record
// how it was started, in "<its own file name>.started" beside itself: the arguments on the first
// line, the working folder on the second.
using System;
using System.IO;
using System.Reflection;

namespace HostStandIn
{
    public class Program
    {
        static void Main(string[] args)
        {
            string self = Assembly.GetEntryAssembly().Location;
            File.WriteAllText(self + ".started", string.Join(" ", args) + "\n" + Environment.CurrentDirectory + "\n");
        }
    }
}
