using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Threading;
using PhotoCanvas.Workers;

namespace IXVEVO.Visuals {
    /// <summary>
    /// Interaction logic for TagSelector.xaml
    /// </summary>
    public partial class TagSelector : UserControl {
        #region DATA
        public DatabaseUpdateWorker _tagFetcher;
        public DatabaseUpdateWorker TagFetcher {
            get { return _tagFetcher; }
            set {
                _tagFetcher = value;
                // Assigning a fetcher starts loading tags immediately.
                PopulateTags();
            }
        }
        #endregion

        #region CONSTANTS
        public const double MAINSELECTOR_ANIM_TIME = 0.3;
        private const int INSERT_SLEEP_TIME = 200;
        private int IMAGE_HEIGHT = 100;
        #endregion

        #region MEMBERS
        private double WidthToAnimateTo;
        private Thread ItemAdder;
        private Thread DBUpdater;
        #endregion

        #region CONSTRUCTORS
        public TagSelector() {
            InitializeComponent();
        }
        #endregion

        #region EVENT HANDLERS
        private void TagSelector_Loaded(object sender, RoutedEventArgs e) {
            UpdateWidthResource();
        }
        private void MainSelector_ItemSelected(object sender, SelectionChangedEventArgs e) {
            if (ItemAdder != null && ItemAdder.IsAlive) {
                // Abort the previous filler so it stops pushing the old tag's thumbnails into
                // SubSelector once it has been reset for the new tag.
                ItemAdder.Abort();
            }

            SubSelector.ResetItems();

            // Only the first added item is used, and it is expected to be an ImageTagIcon.
            ImageTagIcon selectedItem = (ImageTagIcon)e.AddedItems[0];

            // move the sub selector to match the item
            SubSelector.Margin = new Thickness(selectedItem.TranslatePoint(new Point(0, 0), this).X - 7, SubSelector.Margin.Top, SubSelector.Margin.Right, SubSelector.Margin.Bottom);

            // Create a thread to update the subselector
            ItemAdder = new Thread(() => {
                // The database lookup runs on the worker thread; only element creation and
                // insertion go through the dispatcher.
                string[] imagePaths = DatabaseUpdateWorker.DBGetFilePathsFromTag(selectedItem.TagName);

                for (int i = 0; i < imagePaths.Length; i++) {
                    // Create the element to insert
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Loaded, (ThreadStart)delegate {
                        // Dispatcher.Invoke blocks until the delegate has run, so imagePaths[i] is
                        // read while i still holds this pass's index.
                        VirtualizableImage obj = new VirtualizableImage(imagePaths[i], IMAGE_HEIGHT, true);
                        SubSelector.AddItem(obj);
                        ShowSubSelector();
                    });

                    // Wait a few milliseconds for the load and animation to finish
                    Thread.Sleep(50);
                }
            });
            ItemAdder.Start();
        }
        private void MainSelector_ItemReSelected(object sender, SelectionChangedEventArgs e) {
            // Tapping the already selected tag deselects it, which hides and clears the sub
            // selector through ItemUnSelected.
            MainSelector.DeselectItem();
        }
        private void MainSelector_ItemUnSelected(object sender, SelectionChangedEventArgs e) {
            if (ItemAdder != null && ItemAdder.IsAlive) {
                ItemAdder.Abort();
            }
            HideSubSelector();
            SubSelector.ResetItems();
        }
        private void ToggleButton_Checked(object sender, RoutedEventArgs e) {
            ShowMainSelector();
        }
        private void ToggleButton_Unchecked(object sender, RoutedEventArgs e) {
            HideMainSelector();
            HideSubSelector();
        }
        #endregion

        #region PUBLIC METHODS
        internal void RePopulate() {
            MainSelector.ResetItems();
            SubSelector.ResetItems();
            HideSubSelector();
            PopulateTags();
        }
        // Populates the MainSelector with the tags on the DB
        public void PopulateTags() {
            // Only one fill runs at a time. A call made while a fill is running returns without
            // queueing another.
            if (DBUpdater != null && DBUpdater.IsAlive) { return; }

            // Scrolling stays off while tags are streamed in. It comes back on at the end, or
            // early if an insert throws.
            MainSelector.Scrollable = false;
            DBUpdater = new Thread(delegate() {
                // First get all the tags
                string[] tags = DatabaseUpdateWorker.DBGetAllTags();

                // Add the event handler back in, once however often the tags are filled
                TagFetcher.DatabaseChanged -= new RoutedEventHandler(updater_DatabaseChanged);
                TagFetcher.DatabaseChanged += new RoutedEventHandler(updater_DatabaseChanged);

                // Each tag is inserted on the UI thread, then the worker pauses INSERT_SLEEP_TIME
                // (200 ms) so icons appear one by one.
                for (int j = 0; j < tags.Length; j++) {
                    // Try to find the tag in the mainselector, and add/update it
                    this.Dispatcher.Invoke((ThreadStart)delegate {
                        try {
                            this.InsertOrUpdateTag(tags[j]);
                        } catch {
                            // An exception re-enables scrolling, and the loop goes on with the
                            // next tag.
                            MainSelector.Scrollable = true;
                        }
                    });
                    Thread.Sleep(INSERT_SLEEP_TIME);
                }
                this.Dispatcher.Invoke((ThreadStart)delegate() {
                    MainSelector.Scrollable = true;
                });
            });
            DBUpdater.Start();
        }

        // Adds all new tags and all new images to the tag selector
        void updater_DatabaseChanged(object sender, RoutedEventArgs e) {
            // A database change abandons any running fill and starts over from a fresh tag list.
            if (DBUpdater != null && DBUpdater.IsAlive) {
                DBUpdater.Abort();
            }

            DBUpdater = new Thread(delegate() {
                // First get all the tags
                string[] tags = DatabaseUpdateWorker.DBGetAllTags();

                // First add any tags that have been added
                for (int j = 0; j < tags.Length; j++) {
                    // Try to find the tag in the mainselector, and add/update it
                    this.Dispatcher.Invoke((ThreadStart)delegate {
                        this.InsertOrUpdateTag(tags[j]);
                    });
                    Thread.Sleep(INSERT_SLEEP_TIME);
                }

                // Now search through all the tags in the main selector, and remove
                // any that are no longer present
                for (int j = 0; j < MainSelector.Count; j++) {
                    this.Dispatcher.Invoke((ThreadStart)delegate {
                        ImageTagIconData data = (ImageTagIconData)MainSelector.ItemData[j];
                        bool found = false;
                        for (int i = 0; i < tags.Length; i++) {
                            if (data.TagName == tags[i]) {
                                found = true;
                                break;
                            }
                        }
                        if (!found) {
                            // The selected tag is deselected before its icon is removed, so the
                            // sub selector does not keep showing a tag that is gone.
                            if (MainSelector.SelectedItem != null && ((ImageTagIcon)MainSelector.SelectedItem).TagName == data.TagName) {
                                MainSelector.DeselectItem();
                            }
                            // After RemoveAt the next item moves into index j. The decrement below
                            // makes the loop check that slot again instead of skipping it.
                            MainSelector.RemoveAt(j);

                            // Try to stay on the last index we were at
                            j--;
                        }
                    });
                    Thread.Sleep(INSERT_SLEEP_TIME);
                }

                // Update the selector; scrolling comes back on here too, since this may have
                // aborted a fill that had turned it off.
                this.Dispatcher.Invoke((ThreadStart)delegate() {
                    MainSelector.Scrollable = true;
                    // The width is recomputed and the panel re-animated only while it is open.
                    if (ToggleButton.IsChecked.Value) {
                        UpdateWidthResource();
                        ShowMainSelector();
                    }
                });
            });
            DBUpdater.Start();
        }
        // Adds the tag if it does not exist
        // Returns the index of where the tag is
        // Updates any tags that already exist
        public int InsertOrUpdateTag(string tag) {
            // This linear scan relies on the items being in alphabetical order. The first name
            // that sorts after the tag marks the insertion point. For example, with "cat" and
            // "dog" present, "cow" goes in at index 1.
            ImageTagIconData[] itemData = (ImageTagIconData[])MainSelector.ItemData.ToArray(typeof(ImageTagIconData));
            for (int i = 0; i < itemData.Length; i++) {
                // If the tag is found already, update the number & images
                if (itemData[i].TagName == tag) {
                    UpdateTag(i, ref itemData[i]);
                    // If it already exists, update it
                    ImageTagIcon icon = (ImageTagIcon)MainSelector.GetVisibleItemFromDataIndex(i);
                    // The icon is null when the item is not currently realized. Visible icons are
                    // rebuilt only when the database reports that the tag changed.
                    if (icon != null && DatabaseUpdateWorker.DBTagHasRecentlyChanged(tag)) {
                        icon.InitializeFromData(itemData[i]);
                    }
                    return i;
                } else if (itemData[i].TagName.CompareTo(tag) > 0) {
                    // Insert the new tag in alphabetical order, and update the width
                    MainSelector.InsertItem(i, CreateImageTag(tag));
                    // When the panel is open it animates to the new width. When it is closed, only
                    // the target width is recomputed.
                    if (ToggleButton.IsChecked.Value) {
                        ShowMainSelector();
                    } else {
                        UpdateWidthResource();
                    }
                    return i;
                }
            }
            // If we have not inserted yet, add it to the end
            MainSelector.AddItem(CreateImageTag(tag));
            if (ToggleButton.IsChecked.Value) {
                ShowMainSelector();
            } else {
                UpdateWidthResource();
            }
            // The tag was appended, so it is the last item.
            return MainSelector.Count - 1;
        }
        // Searches for an imagetag already in the style: tag;num;image1;image2;...
        public ImageTagIcon FindImageTag(string tag) {
            string[] itemData = MainSelector.ItemData.Cast<ImageTagIconData>().Select(d => d.TagName + ";").ToArray();
            for (int i = 0; i < itemData.Length; i++) {
                // The tag name is the text before the first ';'.
                if (itemData[i].Substring(0, itemData[i].IndexOf(';')) == tag) {
                    return (ImageTagIcon)MainSelector.GetItems()[i];
                } else if (itemData[i].Substring(0, itemData[i].IndexOf(';')).CompareTo(tag) > 0) {
                    // Since this array should be in alphabetical order, we should not continue if our tag is not found
                    // Simply return null
                    return null;
                }
            }
            return null;
        }
        // Adds an image tag, and makes sure it is in alphabetical order
        public void AddImageTag(string tag) {
            string[] itemData = MainSelector.ItemData.Cast<ImageTagIconData>().Select(d => d.TagName + ";").ToArray();

            for (int i = 0; i < itemData.Length; i++) {
                if (itemData[i].Substring(0, itemData[i].IndexOf(';')).CompareTo(tag) > 0) {
                    MainSelector.InsertItem(i, CreateImageTag(tag));
                    ShowMainSelector();
                    return;
                }
            }
            //If we are here, we havent inserted yet, so insert at the end
            MainSelector.AddItem(CreateImageTag(tag));
            ShowMainSelector();
        }

        // Takes in a tag that exists, and creates a new imagetag data object
        private static ImageTagIcon CreateImageTag(string tag) {
            string[] obj = DatabaseUpdateWorker.DBGetFilePathsFromTag(tag);
            ImageTagIcon imagetag = new ImageTagIcon(tag, obj, true);
            return imagetag;
        }

        // Updates an imagetagicon - checks for any image deletions or additions
        private void UpdateTag(int i, ref ImageTagIconData data) {
            // data is passed by ref so the caller's array element receives the changes. A preview
            // path no longer in the database is replaced by the first database path not already
            // shown. If every path is already shown, the slot becomes empty.
            string[] images = DatabaseUpdateWorker.DBGetFilePathsFromTag(data.TagName);

            // First update the number of images
            data.NumImages = images.Length;

            // Now search for any images in the tag that are no longer there
            for (int j = 0; j < data.ImagePaths.Length; j++) {
                int index = FindStringInArray(images, data.ImagePaths[j]);
                if (index == -1) {
                    // If the loop did not break, this item is not there and we should find an image to fill it
                    for (int k = 0; k < images.Length; k++) {
                        if (FindStringInArray(data.ImagePaths, images[k]) == -1) {
                            data.ImagePaths[j] = images[k];
                            MainSelector.UpdateItem(i, data);
                            break;
                        } else if (k == images.Length - 1) {
                            // Remove it
                            data.ImagePaths[j] = String.Empty;
                            MainSelector.UpdateItem(i, data);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Uses ordinal string equality and returns -1 when the string is absent.
        /// </summary>
        private static int FindStringInArray(string[] array, string search) {
            for (int j = 0; j < array.Length; j++) {
                if (array[j] == search) {
                    return j;
                }
            }
            return -1;
        }

        // This method is executed when an outside source (The canvas) recieves a tagging event
        // And notifies the tag selector
        internal void AddTaggedPicture(string tag, string file) {
            // This guarantees the tag exists and gives its index, whether it was found or just
            // inserted.
            int index = InsertOrUpdateTag(tag);
            ImageTagIconData data = (ImageTagIconData)MainSelector.ItemData[index];

            // If this image is already in the set, STOP
            foreach (string img in data.ImagePaths) {
                if (file == img) {
                    return;
                }
            }
            // We need to add the image to the tag and update the mainselector if we are currently
            // showing this image afterwards
            if (data.ImagePaths.Length < 4) {
                // A slot emptied by UpdateTag (String.Empty) at position 0 is reused before the
                // array grows.
                if (data.ImagePaths.Length > 0 && data.ImagePaths[0].Length == 0) {
                    data.ImagePaths[0] = file;
                } else {
                    // Add image
                    string[] newPaths = new string[data.ImagePaths.Length + 1];
                    data.ImagePaths.CopyTo(newPaths, 0);
                    newPaths[data.ImagePaths.Length] = file;
                    data.ImagePaths = newPaths;
                }
            }
            // NumImages counts every tagged image, even though the preview paths stop at four.
            data.NumImages++;
            MainSelector.UpdateItem(index, data);
        }
        #endregion

        #region PRIVATE/PROTECTED
        // Automatically updates the width resource to match the main selector
        protected void UpdateWidthResource() {
            // First try finding an item with a valid width, then use the width of the item x numitems
            // to update the animation to that width
            double itemWidth;
            try {
                // Uses the first realized child's width. The catch covers an empty panel, and a 0
                // width before layout falls back to 110.
                itemWidth = ((MainSelector.ItemsPanel.Children[0]) as FrameworkElement).ActualWidth;
                if (itemWidth == 0) {
                    itemWidth = 110;
                }
            } catch {
                itemWidth = 110;
            }
            // Width is max(1, count) × item width plus a third of an item, capped at MaxWidth. For
            // example, 5 items at 110 give 550 + 36.67 = 586.67, and an empty list still gets
            // 146.67.
            WidthToAnimateTo = Math.Min(Math.Max(1, MainSelector.Count) * (itemWidth) + itemWidth / 3, MainSelector.MaxWidth);
        }
        protected void UpdateWidthResource(int width) {
            WidthToAnimateTo = width;
        }

        // Shows the selector in a pretty way
        public void ShowMainSelector() {
            UpdateWidthResource();

            if (!ToggleButton.IsChecked.Value) {
                // Setting IsChecked raises Checked, which calls this method again with IsChecked
                // true and runs the animation.
                ToggleButton.IsChecked = true; // This calls the method again -- this time performing the animation
                return;
            }

            // Show the main selector
            var fadeIn = new DoubleAnimation() { Duration = TimeSpan.FromSeconds(MAINSELECTOR_ANIM_TIME), To = 1 };
            fadeIn.BeginTime = TimeSpan.FromSeconds(0);
            Storyboard.SetTargetName(fadeIn, MainSelector.Name);
            Storyboard.SetTargetProperty(fadeIn, new PropertyPath(UIElement.OpacityProperty));

            // Do the animation
            var scaleIn = new DoubleAnimation() { Duration = TimeSpan.FromSeconds(MAINSELECTOR_ANIM_TIME), To = WidthToAnimateTo };
            scaleIn.BeginTime = TimeSpan.FromSeconds(0);
            Storyboard.SetTargetName(scaleIn, MainSelector.Name);
            Storyboard.SetTargetProperty(scaleIn, new PropertyPath(WidthProperty));

            Storyboard story = new Storyboard();
            story.Children.Add(scaleIn);
            story.Children.Add(fadeIn);
            // Both animations start together and take MAINSELECTOR_ANIM_TIME (0.3 s).
            story.Begin(this);
        }

        // Try to hide the selector in a pretty way
        public void HideMainSelector() {
            // Setting IsChecked to false raises Unchecked when it was checked, which calls this
            // method again and also hides the sub selector.
            ToggleButton.IsChecked = false;

            // Fade the whole thing out
            var fadeOut = new DoubleAnimation() { Duration = TimeSpan.FromSeconds(MAINSELECTOR_ANIM_TIME), To = 0 };
            fadeOut.BeginTime = TimeSpan.FromSeconds(0);
            Storyboard.SetTargetName(fadeOut, MainSelector.Name);
            Storyboard.SetTargetProperty(fadeOut, new PropertyPath(UIElement.OpacityProperty));

            // Do the animation
            var scaleOut = new DoubleAnimation() { Duration = TimeSpan.FromSeconds(MAINSELECTOR_ANIM_TIME), To = 0 };
            scaleOut.BeginTime = TimeSpan.FromSeconds(0);
            Storyboard.SetTargetName(scaleOut, MainSelector.Name);
            Storyboard.SetTargetProperty(scaleOut, new PropertyPath(WidthProperty));

            Storyboard story = new Storyboard();
            story.Children.Add(scaleOut);
            story.Children.Add(fadeOut);
            story.Begin(this);
        }

        // Transitions for the subselector
        public void ShowSubSelector() {
            // Allows 80 per thumbnail, capped at 575. For example, 3 images give 240, and 8 images
            // give 575.
            double newWidth = Math.Min((SubSelector.Count * (80)), 575);

            // Animate the canvas
            Storyboard sb = (Storyboard)TryFindResource("ShowSubSelector");
            (sb.Children[2] as DoubleAnimation).To = newWidth;
            // Children[2] is the Width animation in the ShowSubSelector resource, so reordering
            // that storyboard's children breaks this.
            sb.Begin(this);
        }
        public void HideSubSelector() {
            Storyboard sb = (Storyboard)TryFindResource("ShowSubSelector");
            if (sb != null) {
                // The show storyboard is stopped first so its held Visibility and Width values do
                // not fight the hide animation.
                sb.Stop();
            }

            sb = (Storyboard)TryFindResource("HideSubSelector");
            if (sb != null) {
                sb.Begin(this);
            }
        }
        #endregion
    }
}
