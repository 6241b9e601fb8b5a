using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using PhotoCanvas.Workers;

namespace IXVEVO.Visuals
{
    /// <summary>
    /// The folder browser, the twin of TagSelector: one ImageFolderIcon per folder of the
    /// database in the MainSelector, and the pictures of a tapped folder in the SubSelector.
    /// </summary>
    public partial class FolderSelector : UserControl
    {
        public const double ITEM_WIDTH = 110;
        private const int INSERT_SLEEP_TIME = 200;
        private const int IMAGE_HEIGHT = 100;

        private DatabaseUpdateWorker _folderFetcher;
        private Thread ItemAdder;
        private Thread DBUpdater;

        public FolderSelector()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Assigning a fetcher loads the folders, and reloads them whenever the database changes.
        /// </summary>
        public DatabaseUpdateWorker FolderFetcher
        {
            get { return _folderFetcher; }
            set
            {
                _folderFetcher = value;
                _folderFetcher.DatabaseChanged += new RoutedEventHandler(FolderFetcher_DatabaseChanged);
                PopulateFolders();
            }
        }

        #region Event handlers
        private void MainSelector_ItemSelected(object sender, SelectionChangedEventArgs e)
        {
            AbortThread(ItemAdder);
            SubSelector.ResetItems();

            ImageFolderIcon selectedItem = (ImageFolderIcon)e.AddedItems[0];
            SubSelector.Margin = new Thickness(selectedItem.TranslatePoint(new Point(0, 0), this).X - 7, SubSelector.Margin.Top, SubSelector.Margin.Right, SubSelector.Margin.Bottom);
            string folder = selectedItem.FullPath;

            ItemAdder = new Thread(() =>
            {
                string[] files = DatabaseUpdateWorker.DBGetFilePathsFromDirectory(folder);
                foreach (string file in files)
                {
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Loaded, (ThreadStart)delegate
                    {
                        SubSelector.AddItem(new VirtualizableImage(file, IMAGE_HEIGHT, true));
                        ShowSubSelector();
                    });
                    Thread.Sleep(50);
                }
            });
            ItemAdder.Start();
        }

        private void MainSelector_ItemReSelected(object sender, SelectionChangedEventArgs e)
        {
            MainSelector.DeselectItem();
        }

        private void MainSelector_ItemUnSelected(object sender, SelectionChangedEventArgs e)
        {
            AbortThread(ItemAdder);
            HideSubSelector();
            SubSelector.ResetItems();
        }

        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            ShowMainSelector();
        }

        private void ToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            HideMainSelector();
            HideSubSelector();
        }

        private void FolderFetcher_DatabaseChanged(object sender, RoutedEventArgs e)
        {
            // Abort doesn't wait for the thread to end, so the guard would still see it alive.
            AbortThread(DBUpdater);
            DBUpdater = null;
            PopulateFolders();
        }
        #endregion

        #region Folders
        internal void RePopulate()
        {
            AbortThread(DBUpdater);
            DBUpdater = null;
            MainSelector.ResetItems();
            SubSelector.ResetItems();
            HideSubSelector();
            PopulateFolders();
        }

        /// <summary>
        /// Brings the MainSelector in step with the database's folders on a worker thread: adds
        /// new ones in order, refreshes changed ones and removes those that are gone.
        /// </summary>
        public void PopulateFolders()
        {
            if (DBUpdater != null && DBUpdater.IsAlive)
            {
                return;
            }

            DBUpdater = new Thread(delegate()
            {
                string[] folders = DatabaseUpdateWorker.DBGetAllFolders();
                foreach (string folder in folders)
                {
                    bool changed = DatabaseUpdateWorker.DBFolderHasRecentlyChanged(folder);
                    int count = DatabaseUpdateWorker.DBGetNumFilesInDirectory(folder);
                    Dispatcher.Invoke((ThreadStart)delegate { InsertOrUpdateFolder(folder, changed, count); });
                    Thread.Sleep(INSERT_SLEEP_TIME);
                }

                Dispatcher.Invoke((ThreadStart)delegate
                {
                    for (int i = MainSelector.Count - 1; i >= 0; i--)
                    {
                        if (Array.IndexOf(folders, ((ImageFolderIconData)MainSelector.ItemData[i]).FullPath) < 0)
                        {
                            ImageFolderIcon selected = MainSelector.SelectedItem as ImageFolderIcon;
                            if (selected != null && selected.FullPath == ((ImageFolderIconData)MainSelector.ItemData[i]).FullPath)
                            {
                                MainSelector.DeselectItem();
                            }
                            MainSelector.RemoveAt(i);
                        }
                    }
                    if (ToggleButton.IsChecked == true)
                    {
                        ShowMainSelector();
                    }
                });
            });
            DBUpdater.Start();
        }

        /// <summary>
        /// Adds the folder in alphabetical order, or refreshes its icon when its files changed.
        /// </summary>
        private void InsertOrUpdateFolder(string folder, bool changed, int count)
        {
            for (int i = 0; i < MainSelector.Count; i++)
            {
                ImageFolderIconData data = (ImageFolderIconData)MainSelector.ItemData[i];
                if (data.FullPath == folder)
                {
                    if (changed || data.NumImages != count)
                    {
                        MainSelector.UpdateItem(i, CreateFolderIcon(folder).GenerateData());
                    }
                    return;
                }
                if (string.Compare(data.FullPath, folder, StringComparison.OrdinalIgnoreCase) > 0)
                {
                    MainSelector.InsertItem(i, CreateFolderIcon(folder));
                    return;
                }
            }
            MainSelector.AddItem(CreateFolderIcon(folder));
        }

        private static ImageFolderIcon CreateFolderIcon(string folder)
        {
            return new ImageFolderIcon(folder, DatabaseUpdateWorker.DBGetFilePathsFromDirectory(folder), true);
        }

        private static void AbortThread(Thread thread)
        {
            if (thread != null && thread.IsAlive)
            {
                thread.Abort();
            }
        }
        #endregion

        #region Transitions
        public void ShowMainSelector()
        {
            if (ToggleButton.IsChecked != true)
            {
                // Checking the toggle comes back here through ToggleButton_Checked.
                ToggleButton.IsChecked = true;
                return;
            }
            Begin("ShowMainSelector", Math.Min(Math.Max(1, MainSelector.Count) * ITEM_WIDTH + ITEM_WIDTH / 3, MainSelector.MaxWidth));
        }

        public void HideMainSelector()
        {
            ToggleButton.IsChecked = false;
            Begin("HideMainSelector", null);
        }

        public void ShowSubSelector()
        {
            Begin("ShowSubSelector", Math.Min(SubSelector.Count * 80, 575));
        }

        public void HideSubSelector()
        {
            ((Storyboard)FindResource("ShowSubSelector")).Stop(this);
            Begin("HideSubSelector", null);
        }

        /// <summary>
        /// Plays a storyboard of this control; a width sets the To of its Width animation.
        /// </summary>
        private void Begin(string key, double? width)
        {
            Storyboard story = (Storyboard)FindResource(key);
            if (width.HasValue)
            {
                foreach (Timeline animation in story.Children)
                {
                    DoubleAnimation widthAnimation = animation as DoubleAnimation;
                    if (widthAnimation != null && Storyboard.GetTargetProperty(widthAnimation).Path == "Width")
                    {
                        widthAnimation.To = width;
                    }
                }
            }
            story.Begin(this, true);
        }
        #endregion
    }
}
