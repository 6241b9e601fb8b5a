using System;
using System.Windows;
using IXVEVO.TouchSmart.InfoviewWindow;

namespace IXVEVO
{
    /// <summary>
    /// The canvas program. The shell starts it with the argument "chromeless"; without it the
    /// window's SmartCenter shuts the program down.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The database worker starts CanvasDatabaseSync.exe from the current folder, and it
            // ships beside this program.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            new MainWindow().Show();
        }
    }
}
