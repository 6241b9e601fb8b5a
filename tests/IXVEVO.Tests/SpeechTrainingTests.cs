using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace IXVEVO.Tests
{
    public class SpeechTrainingTests
    {
        /// <summary>
        /// Lays the host stand-in out where Mono's Process.Start finds a Windows path: it checks
        /// an executable of the path's literal name in the current folder and one under ./C:/...,
        /// then runs the literal name from the working folder (./C:/... for a Windows one).
        /// Returns the file in which the started stand-in records its arguments and folder.
        /// </summary>
        private static string LayOut(string root, string windowsPath, bool runsInItsOwnFolder)
        {
            string tree = Path.Combine(root, windowsPath.Replace('\\', '/'));
            string run = Path.Combine(runsInItsOwnFolder ? Path.GetDirectoryName(tree) : root, windowsPath);
            Directory.CreateDirectory(Path.GetDirectoryName(tree));
            foreach (string target in new[] { Path.Combine(root, windowsPath), tree, run }.Distinct())
            {
                File.Copy(typeof(HostStandIn.Program).Assembly.Location, target);
                Process.Start("chmod", "+x \"" + target + "\"").WaitForExit();
            }
            return run + ".started";
        }

        private static string[] WaitForStart(string record)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!File.Exists(record) && clock.Elapsed < TimeSpan.FromSeconds(30))
            {
                Thread.Sleep(100);
            }
            Thread.Sleep(200);
            return File.ReadAllText(record).Split('\n');
        }

        [Fact]
        public void DisplaySpeechTrainingStartsTheShellMinimizedAndTheTrainingWizard()
        {
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            string shell = LayOut(root, @"C:\Program Files (x86)\Hewlett-Packard\TouchSmart\SmartCenter\SmartCenter.exe", false);
            string wizard = LayOut(root, @"C:\Windows\System32\Speech\SpeechUX\SpeechUXWiz.exe", true);
            string previous = Environment.CurrentDirectory;
            Environment.CurrentDirectory = root;
            try
            {
                SpeechTraining.Program.DisplaySpeechTraining();
                Assert.Equal("minimize", WaitForStart(shell)[0]);
                string[] wizardStart = WaitForStart(wizard);
                Assert.Equal("UserTraining,en-US", wizardStart[0]);
                Assert.EndsWith("C:/Windows/System32/Speech/SpeechUX", wizardStart[1]);
            }
            finally
            {
                Environment.CurrentDirectory = previous;
                Directory.Delete(root, true);
            }
        }
    }
}
