/*
 * Prevents a second copy from running, closes the application on any Windows session change, and
 * runs an image database update during construction. The instance check happens before anything
 * else is set up. Any exception from the update is appended to an error log under local
 * application data instead of stopping startup.
 */
using System;
using System.Linq;
using System.Windows;
using System.IO;
using System.Diagnostics;
using PhotoCanvas.Helpers;

namespace CanvasDatabaseSync
{
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public partial class App : Application
  {
        private WTSSessionChangeHandler WtsSession;
        
        public App()
        {
            var currentProcess = Process.GetCurrentProcess();
            // Processes are matched by name only, leaving out this process's Id, so any other
            // process started from an executable with the same name counts as an already running
            // copy.
            var runningProcess = from process in Process.GetProcessesByName(currentProcess.ProcessName)
                                 where
                                   process.Id != currentProcess.Id
                                 select process;

            if (runningProcess.Any())
            {
                Application.Current.Shutdown();
                return;
            }

            // setup our event handler for when Windows tells us that there has been a session change
            WtsSession = new WTSSessionChangeHandler();
            // Every session-change notification shuts the application down, whatever kind of
            // change it was.
            WtsSession.WTS_Event += new EventHandler(WtsSession_WTS_Event);

            #region Update Database
            {
              ImageDatabaseSynchronizer Sync = null;
              try
              {
                Sync = new ImageDatabaseSynchronizer();
                // The update runs inside the constructor, so startup waits until StartUpdate
                // returns or throws.
                Sync.StartUpdate();
              }
              catch (Exception exc)
              {
                // Failures are logged, not rethrown. Each one appends a separator line, a
                // timestamp, the exception, any inner exception and a closing separator, and then
                // startup continues.
                string filename = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                                      @"\MellaDor\TouchSmart\Canvas\error.log";
                File.AppendAllText(filename, "----------------------------------------------------------");
                File.AppendAllText(filename, "\r\n");
                File.AppendAllText(filename, DateTime.Now.ToString());
                File.AppendAllText(filename, "\r\n");
                File.AppendAllText(filename, exc.ToString());
                File.AppendAllText(filename, "\r\n");
                if (exc.InnerException != null)
                {
                  File.AppendAllText(filename, exc.InnerException.ToString());
                }
                File.AppendAllText(filename, "\r\n");
                File.AppendAllText(filename, "----------------------------------------------------------");
              }
            }
            #endregion //Update Database
        }

        private void WtsSession_WTS_Event(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
        }
  }
}
