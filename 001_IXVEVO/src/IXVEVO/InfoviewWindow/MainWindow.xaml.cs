using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using IXVEVO.Touch;
using IXVEVO.TouchSmart.Library;
using IXVEVO.TouchSmart.Library.SCHelpers;
using IXVEVO.Visuals;
using MivoNo.UserControls.WPF.Print;
using PhotoCanvas.Workers;

namespace IXVEVO.TouchSmart.InfoviewWindow
{
    /// <summary>
    /// The program's window: the canvas of photos with the tools over it, joined to the shell by
    /// a SmartCenter and to the database by one worker.
    /// </summary>
    public partial class MainWindow : Window
    {
        private const string APPLICATION_NAME = "IXVEVO";

        private readonly SmartCenter SmartCenter;
        private DatabaseUpdateWorker Worker;
        private PrintUserControl PrintScreen;

        public MainWindow()
        {
            InitializeComponent();
            // Made before the window's handle exists, as the SmartCenter hooks its creation.
            SmartCenter = new SmartCenter(this);

            CanvasUI.TagAdderSelector.TagSelector = CanvasUI.TagSelector;
            Canvas.SelectionChanged += new SelectionChangedEventHandler(Canvas_SelectionChanged);
            CanvasUI.ClearBtn.Click += new RoutedEventHandler(ClearBtn_Click);
            CanvasUI.PrintBtn.Click += new RoutedEventHandler(PrintBtn_Click);
            CanvasUI.SpeechHelpGrid.CommandRecognized += new Voice.SpeechSupport.ProcessCommand(SpeechHelpGrid_CommandRecognized);
            foreach (VirtualizedScroller thumbnails in new[] { CanvasUI.TagSelector.SubSelector, CanvasUI.FolderSelector.SubSelector })
            {
                thumbnails.ItemDraggedOut += new SelectionChangedEventHandler(Thumbnail_DraggedOut);
            }
            foreach (VirtualizedScroller icons in new[] { CanvasUI.TagSelector.MainSelector, CanvasUI.FolderSelector.MainSelector })
            {
                icons.ItemDraggedOut += new SelectionChangedEventHandler(Icon_DraggedOut);
            }

            Loaded += new RoutedEventHandler(MainWindow_Loaded);
            Closing += new CancelEventHandler(MainWindow_Closing);
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Worker = new DatabaseUpdateWorker();
            Worker.DatabaseRepopulated += new RoutedEventHandler(Worker_DatabaseRepopulated);
            CanvasUI.TagSelector.TagFetcher = Worker;
            CanvasUI.FolderSelector.FolderFetcher = Worker;
        }

        /// <summary>
        /// Stops what runs in the background: the photos' momentum and the speech recognizer.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            foreach (ManipulableControl control in Canvas.TouchCanvas.Children)
            {
                control.Stop();
            }
            CanvasUI.SpeechHelpGrid.Close();
        }

        private void Worker_DatabaseRepopulated(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke((Action)delegate
            {
                CanvasUI.TagSelector.RePopulate();
                CanvasUI.FolderSelector.RePopulate();
            });
        }

        #region Canvas
        private void Canvas_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CanvasUI.TagAdderSelector.SetFiles(Canvas.SelectedControls.OfType<ManipulableImage>().Select(photo => photo.FilePath));
        }

        private void ClearBtn_Click(object sender, RoutedEventArgs e)
        {
            Canvas.ClearCanvas();
        }

        /// <summary>
        /// A thumbnail dragged out of a browser becomes a photo where it is dropped.
        /// </summary>
        private void Thumbnail_DraggedOut(object sender, SelectionChangedEventArgs e)
        {
            VirtualizableImage thumbnail = e.AddedItems[0] as VirtualizableImage;
            ManipulableImage photo = thumbnail == null ? null : CreatePhoto(thumbnail.FilePath);
            if (photo != null)
            {
                Canvas.AddControl(photo, Mouse.GetPosition(Canvas));
            }
        }

        /// <summary>
        /// A folder or tag dragged out of a browser scatters all its photos where it is dropped.
        /// </summary>
        private void Icon_DraggedOut(object sender, SelectionChangedEventArgs e)
        {
            string[] files = new string[0];
            ImageFolderIcon folder = e.AddedItems[0] as ImageFolderIcon;
            ImageTagIcon tag = e.AddedItems[0] as ImageTagIcon;
            if (folder != null)
            {
                files = DatabaseUpdateWorker.DBGetFilePathsFromDirectory(folder.FullPath);
            }
            else if (tag != null)
            {
                files = DatabaseUpdateWorker.DBGetFilePathsFromTag(tag.TagName);
            }
            ArrayList photos = new ArrayList(files.Select(CreatePhoto).Where(photo => photo != null).ToArray());
            Canvas.AddControlsAroundPoint(photos, Mouse.GetPosition(Canvas));
        }

        /// <summary>
        /// The photo of a file, or null when the file can't be read as a picture.
        /// </summary>
        private static ManipulableImage CreatePhoto(string file)
        {
            try
            {
                return new ManipulableImage(file);
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion

        #region Print
        /// <summary>
        /// Opens the print screen with one page for each selected photo, or for every photo when
        /// none is selected.
        /// </summary>
        private void PrintBtn_Click(object sender, RoutedEventArgs e)
        {
            IEnumerable<ManipulableImage> photos = Canvas.SelectedControls.OfType<ManipulableImage>();
            if (!photos.Any())
            {
                photos = Canvas.TouchCanvas.Children.OfType<ManipulableImage>();
            }
            List<Uri> pages = photos.Select(photo => new Uri(photo.FilePath)).ToList();
            if (pages.Count == 0 || PrintScreen != null)
            {
                return;
            }

            CanvasUI.Layout = LayoutState.ThumbnailPrintLayout;
            PrintScreen = new PrintUserControl(new CultureInfo("en-US"), APPLICATION_NAME, APPLICATION_NAME, Visibility.Visible);
            PrintScreen.PreviousButtonClicked += new RoutedEventHandler(PrintScreen_Closed);
            PrintScreen.ApplicationPrintingCancelled += new RoutedEventHandler(PrintScreen_Closed);
            PrintScreen.ApplicationPrintingCompleted += new RoutedEventHandler(PrintScreen_Closed);
            PrintScreen.ApplicationLaunchXPSDoc += new RoutedEventHandler(PrintScreen_ApplicationLaunchXPSDoc);
            PrintHost.Content = PrintScreen;
            // No paper sizes given: the print screen's stored preferred sizes are used.
            PrintScreen.SetPrintContent(pages, null);
            PrintScreen.Show();
        }

        /// <summary>
        /// A virtual printer saved the pages to a file: it is opened for the user.
        /// </summary>
        private void PrintScreen_ApplicationLaunchXPSDoc(object sender, RoutedEventArgs e)
        {
            // RaiseEvent makes Source the print screen; the path stays in OriginalSource.
            Process.Start((string)e.OriginalSource);
        }

        private void PrintScreen_Closed(object sender, RoutedEventArgs e)
        {
            if (PrintScreen == null)
            {
                return;
            }
            PrintScreen.CloseAnimation();
            PrintHost.Content = null;
            PrintScreen = null;
            CanvasUI.Layout = LayoutState.ImageEditLayout;
        }
        #endregion

        /// <summary>
        /// Each command word does what its button does.
        /// </summary>
        private void SpeechHelpGrid_CommandRecognized(string command)
        {
            switch (command)
            {
                case "clear":
                    CanvasUI.ClearBtn.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                    break;
                case "print":
                    CanvasUI.PrintBtn.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                    break;
                case "tags":
                    CanvasUI.TagSelector.ToggleButton.IsChecked = true;
                    break;
                case "folders":
                    CanvasUI.FolderSelector.ToggleButton.IsChecked = true;
                    break;
            }
        }
    }
}
