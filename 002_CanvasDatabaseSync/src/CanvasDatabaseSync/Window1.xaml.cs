/*
 * Builds the main window, starts an image database update, and shuts down the whole application
 * when the session-change handler raises its event.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CanvasDatabaseSync
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        /// <summary>
        /// Kept in a field so the handler stays referenced while the window lives.
        /// </summary>
        private PhotoCanvas.Helpers.WTSSessionChangeHandler WtsSession;
        public Window1()
        {
            InitializeComponent();

            WtsSession = new PhotoCanvas.Helpers.WTSSessionChangeHandler();
            WtsSession.WTS_Event += new EventHandler(WtsSession_WTS_Event);

            var updater = new ImageDatabaseSynchronizer();
            updater.StartUpdate();
        }

        void WtsSession_WTS_Event(object sender, EventArgs e)
        {
            // Ends the entire application, not only this window.
            System.Windows.Application.Current.Shutdown();
        }
    }
}
