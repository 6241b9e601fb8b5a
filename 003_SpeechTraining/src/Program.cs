using System;

namespace SpeechTraining
{
    class Program
    {
        static void Main(string[] args)
        {
            DisplaySpeechTraining();
        }

        //### TRAIN YOUR SPEECH ###
        public static void DisplaySpeechTraining()
        {
            try
            {
                System.Diagnostics.Process procSmartCenter = new System.Diagnostics.Process();
                procSmartCenter.StartInfo.UseShellExecute = false;
                procSmartCenter.StartInfo.FileName = "C:\\Program Files (x86)\\Hewlett-Packard\\TouchSmart\\SmartCenter\\SmartCenter.exe";
                procSmartCenter.StartInfo.Arguments = "minimize";
                procSmartCenter.Start();

                System.Diagnostics.Process proc = new System.Diagnostics.Process();
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.WorkingDirectory = "C:\\Windows\\System32\\Speech\\SpeechUX";
                proc.StartInfo.FileName = "C:\\Windows\\System32\\Speech\\SpeechUX\\SpeechUXWiz.exe";
                proc.StartInfo.Arguments = "UserTraining,en-US";
                proc.Start(); 
            }
            catch (Exception)
            {                
            }
        }
    }
}
