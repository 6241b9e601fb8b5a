/*
 * Shows a folder as a stack of up to four tilted thumbnail cards, captioned with the folder name
 * and its file count, and drops and reloads those thumbnails when virtualized. The constructor
 * takes the last backslash-separated segment of the path as the title, keeps the first four file
 * paths, and gives each card a random height, angle and margin. Unless the icon starts
 * virtualized, it then starts a background thread that decodes the thumbnails and hands each one
 * to the UI thread. GenerateData captures path, title, count, paths and card layout in an
 * ImageFolderIconData, and InitializeFromData restores them and reloads the images. _loadCount
 * ties each load to the state it started in, so Virtualize or a newer load makes an older load
 * discard its results.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using IXVEVO.Helpers;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Linq;

namespace IXVEVO.Visuals
{
    public partial class ImageFolderIcon : IVirtualizable
    {
        /// <summary>
        /// Number of preview cards (RectBack1–4 and PrevImg1–4); it also caps the paths kept and
        /// sets the length of the saved transform array.
        /// </summary>
        public const int NUM_IMGS = 4;
        /// <summary>
        /// Height passed to ImageCreation.GetFrozenImageSource for each thumbnail.
        /// </summary>
        public const int PIXEL_HEIGHT = 40;
        /// <summary>
        /// Limit on the whole caption, counting the title plus the " (n)" suffix; the NumImages
        /// setter shortens the title to stay within it.
        /// </summary>
        public const int MAX_TITLE_LENGTH = 17;
        /// <summary>
        /// Random.Next upper bounds are exclusive, so heights fall in 30..49, angles in 0..49
        /// before a possible sign flip, left margins in 5..49 and top margins in 15..24.
        /// </summary>
        public const int MAX_IMG_ANGLE = 50;
        public const int MAX_IMG_HEIGHT = 50;
        public const int MIN_IMG_HEIGHT = 30;
        public const int MIN_SPACE_LEFT = 5;
        public const int MIN_SPACE_TOP = 15;
        public const int MAX_SPACE_LEFT = 50;
        public const int MAX_SPACE_TOP = 25;

        public string FullPath 
        { 
            get{ return _fullPath; } 
        }

        /// <summary>
        /// Holds at most NUM_IMGS paths; reloads after virtualization and after InitializeFromData
        /// use only these, not the full file list.
        /// </summary>
        private string[] ImagePaths;
        private string _fullPath;
        public string Title;

        private int _numImages;

        /// <summary>
        /// Setting this rebuilds the caption from Title, so Title must be assigned before the
        /// count.
        /// </summary>
        private int NumImages
        {
            get { return _numImages; }
            set
            {
                _numImages = value;
                if ((Title + " (" + value + ")").Length > MAX_TITLE_LENGTH)
                {
                    // The + 3 makes room for the "...". Example: Title "Summer Holidays Trip" (20
                    // chars) with value 7 gives a 24-char caption, 7 over, so amtOver = 10. The
                    // result is "Summer Hol" + "..." + " (7)", which is exactly 17 chars.
                    int amtOver = (Title + " (" + value + ")").Length - MAX_TITLE_LENGTH + 3;
                    this.FolderName.Text = Title.Remove(Title.Length - amtOver, amtOver);
                    this.FolderName.Text += "...";
                }
                else
                {
                    this.FolderName.Text = Title;
                }

                this.FolderName.Text += (" (" + value + ")");
            }
        }

        private bool _virtualized;

        // Counts the loads started and the virtualizations, so a load for earlier data, or one
        // still running when the icon is virtualized, sets no image.
        private int _loadCount;

        public ImageFolderIcon()
        {
            // InitializeComponent must run first because the NumImages setter writes FolderName.
            InitializeComponent();
            // Title is still null here, so the caption reads just " (0)".
            NumImages = 0;
            ImagePaths = new string[NUM_IMGS];
        }

        public ImageFolderIcon(string directory, string[] files, bool virtualized)
        {
            InitializeComponent();
            _fullPath = directory;
            var folderPath = directory.Split('\\');
            // The title is whatever follows the last backslash; a path ending in a backslash
            // yields an empty title.
            Title = folderPath.Last();

            // Keeps only the first NUM_IMGS paths; a shorter file list gives a shorter array.
            ImagePaths = new string[Math.Min(NUM_IMGS, files.Length)];

            for (int i = 0; i < ImagePaths.Length; i++)
            {
                ImagePaths[i] = files[i];
            }
            // The caption shows the full file count, not the number of paths kept.
            NumImages = files.Length;
            RandomizeImages();
            _virtualized = virtualized;
            

            // A virtualized icon starts with blank cards; UnVirtualize loads them later from
            // ImagePaths.
            if (!virtualized)
                InitializePhotos(files);
            
            
        }

        private void RandomizeImages()
        {
            RandomizeImageSizeAndPosition(RectBack1, 1);
            RandomizeImageSizeAndPosition(RectBack2, 2);
            RandomizeImageSizeAndPosition(RectBack3, 3);
            RandomizeImageSizeAndPosition(RectBack4, 4);
        }

        /// <summary>
        /// Each Random is seeded from the tick count times the card number plus an offset 0..4, so
        /// the cards in one call get different seeds even when the clock has not advanced. The cast
        /// requires the card's RenderTransform to be a RotateTransform and throws otherwise.
        /// </summary>
        private static void RandomizeImageSizeAndPosition(Border element, int i)
        {
            element.Height = (new Random((int)DateTime.Now.Ticks * i)).Next(MIN_IMG_HEIGHT, MAX_IMG_HEIGHT);

            ((RotateTransform)element.RenderTransform).Angle = (new Random((int)DateTime.Now.Ticks * i + 1)).Next(MAX_IMG_ANGLE);
            // An even draw negates the angle, so cards tilt either way, up to 49 degrees.
            if ((new Random((int)DateTime.Now.Ticks * i + 2)).Next(1000) % 2 == 0)
                ((RotateTransform)element.RenderTransform).Angle = -((RotateTransform)element.RenderTransform).Angle;

            int marLeft = (new Random((int)DateTime.Now.Ticks * i + 3)).Next(MIN_SPACE_LEFT, MAX_SPACE_LEFT);
            int marTop = (new Random((int)DateTime.Now.Ticks * i + 4)).Next(MIN_SPACE_TOP, MAX_SPACE_TOP);

            element.Margin = new Thickness(marLeft, marTop, 0, 0);           
        }

        /// <summary>
        /// Each call takes a new load number. A result is applied only if _loadCount still equals
        /// that number when the UI thread runs the callback, so a newer call or Virtualize cancels
        /// it.
        /// </summary>
        public void InitializePhotos(string[] files)
        {
            int load = ++_loadCount;
            // Dispatcher.Invoke blocks this thread until the UI thread has run each callback, so
            // slots are applied in order.
            Thread tempLoadThread = new Thread(() =>
             {
                // Files 0, 1, 2 and 3 go to PrevImg1, PrevImg3, PrevImg2 and PrevImg4 in that
                // order. A null or empty path leaves its card unset.
                if(files.Length>0 && !string.IsNullOrEmpty(files[0]))
                    try
                    {
                        // An exception while loading or applying one file is swallowed, leaving
                        // that card blank, and the next file is still tried.
                        BitmapImage target = ImageCreation.GetFrozenImageSource(files[0], PIXEL_HEIGHT);
                        Dispatcher.Invoke((ThreadStart)delegate
                        {
                            // The null check keeps an image that is already shown, so a second
                            // load running at the same time cannot replace it; a virtualized icon
                            // takes none.
                            if (PrevImg1.Source == null && load == _loadCount)
                            {
                                PrevImg1.Source = target;
                                // The card's opacity is raised to 1 only when its image is
                                // actually set.
                                RectBack1.Opacity = 1;
                            }
                        });
                    }
                    catch
                    {
                    }
                if (files.Length > 1 && !string.IsNullOrEmpty(files[1]))
                    try
                    {
                        BitmapImage target = ImageCreation.GetFrozenImageSource(files[1], PIXEL_HEIGHT);
                        Dispatcher.Invoke((ThreadStart)delegate
                        {
                            if (PrevImg3.Source == null && load == _loadCount)
                            {
                                PrevImg3.Source = target;
                                RectBack3.Opacity = 1;
                            }
                        });
                    }
                    catch
                    {
                    }
                if (files.Length > 2 && !string.IsNullOrEmpty(files[2]))
                    try
                    {
                        BitmapImage target = ImageCreation.GetFrozenImageSource(files[2], PIXEL_HEIGHT);
                        Dispatcher.Invoke((ThreadStart)delegate
                        {
                            if (PrevImg2.Source == null && load == _loadCount)
                            {
                                PrevImg2.Source = target;
                                RectBack2.Opacity = 1;
                            }
                        });
                    }
                    catch
                    {
                    }
                if (files.Length > 3 && !string.IsNullOrEmpty(files[3]))
                    try
                    {
                        BitmapImage target = ImageCreation.GetFrozenImageSource(files[3], PIXEL_HEIGHT);
                        Dispatcher.Invoke((ThreadStart)delegate
                        {
                            if (PrevImg4.Source == null && load == _loadCount)
                            {
                                PrevImg4.Source = target;
                                RectBack4.Opacity = 1;
                            }
                        });
                    }
                    catch
                    {
                    }
             });

             // Start returns immediately; callers never wait for the thumbnails.
             tempLoadThread.Start();
        }

        /// <summary>
        /// Disposes each shown image's stream and clears the slot, so a later load finds null and
        /// can fill it again.
        /// </summary>
        public void DisposeOfImages()
        {
            if (PrevImg1.Source != null)
            {
                (PrevImg1.Source as BitmapImage).StreamSource.Dispose();
                PrevImg1.Source = null;
            }
            if (PrevImg2.Source != null)
            {
                (PrevImg2.Source as BitmapImage).StreamSource.Dispose();
                PrevImg2.Source = null;
            }
            if (PrevImg3.Source != null)
            {
                (PrevImg3.Source as BitmapImage).StreamSource.Dispose();
                PrevImg3.Source = null;
            }
            if (PrevImg4.Source != null)
            {
                (PrevImg4.Source as BitmapImage).StreamSource.Dispose();
                PrevImg4.Source = null;
            }
        }

        #region IVirtualizable

        /// <summary>
        /// The returned data shares this icon's ImagePaths array by reference; it does not copy it.
        /// </summary>
        public object GenerateData()
        {
            ImageFolderIconData data = new ImageFolderIconData();

            data.FullPath = this.FullPath;
            data.Title = Title;
            data.NumImages = NumImages;
            data.ImagePaths = ImagePaths;
            // Card layouts are stored in order RectBack1..4, with the left margin as X and the top
            // margin as Y; InitializeFromData reads them back by the same indexes.
            data.RectTransforms = new RectBackTransform[NUM_IMGS];

            data.RectTransforms[0] = new RectBackTransform(RectBack1.Margin.Left, RectBack1.Margin.Top,
                                                        RectBack1.Height,((RotateTransform)RectBack1.RenderTransform).Angle);
            data.RectTransforms[1] = new RectBackTransform(RectBack2.Margin.Left, RectBack2.Margin.Top,
                                                        RectBack2.Height, ((RotateTransform)RectBack2.RenderTransform).Angle);
            data.RectTransforms[2] = new RectBackTransform(RectBack3.Margin.Left, RectBack3.Margin.Top,
                                                        RectBack3.Height, ((RotateTransform)RectBack3.RenderTransform).Angle);
            data.RectTransforms[3] = new RectBackTransform(RectBack4.Margin.Left, RectBack4.Margin.Top,
                                                        RectBack4.Height, ((RotateTransform)RectBack4.RenderTransform).Angle);
            return data;
        }

        /// <summary>
        /// Expects an ImageFolderIconData with at least NUM_IMGS transforms, and the cast throws
        /// for any other type. Title is assigned before NumImages so the caption is built from the
        /// new title.
        /// </summary>
        public void InitializeFromData(object data)
        {   
            ImageFolderIconData ifd = (ImageFolderIconData)data;

            _fullPath = ifd.FullPath;
            ImagePaths = ifd.ImagePaths;
            Title = ifd.Title;
            NumImages = ifd.NumImages;

            SetupRectFromData(RectBack1, ifd.RectTransforms[0].X, ifd.RectTransforms[0].Y,
                                        ifd.RectTransforms[0].Height, ifd.RectTransforms[0].Angle);
            SetupRectFromData(RectBack2, ifd.RectTransforms[1].X, ifd.RectTransforms[1].Y,
                                        ifd.RectTransforms[1].Height, ifd.RectTransforms[1].Angle);
            SetupRectFromData(RectBack3, ifd.RectTransforms[2].X, ifd.RectTransforms[2].Y,
                                        ifd.RectTransforms[2].Height, ifd.RectTransforms[2].Angle);
            SetupRectFromData(RectBack4, ifd.RectTransforms[3].X, ifd.RectTransforms[3].Y,
                                        ifd.RectTransforms[3].Height, ifd.RectTransforms[3].Angle);

            // Clearing comes before the reload because InitializePhotos fills only empty slots;
            // otherwise the previous folder's thumbnails would stay.
            DisposeOfImages();
            InitializePhotos(ifd.ImagePaths);
        }

        /// <summary>
        /// Same placement as the random layout, but using saved values, so a restored icon looks as
        /// it did when captured.
        /// </summary>
        private static void SetupRectFromData(Border element, double x, double y, double height, double angle)
        {
            element.Height = height;

            ((RotateTransform)element.RenderTransform).Angle = angle;

            element.Margin = new Thickness(x, y, 0, 0);
        }

        /// <summary>
        /// Leaves layout and caption untouched, so UnVirtualize only has to reload thumbnails.
        /// </summary>
        public void Virtualize()
        {
            DisposeOfImages();
            _loadCount++;
            _virtualized = true;
        }

        public void UnVirtualize()
        {
            // Reloads from ImagePaths, so at most NUM_IMGS thumbnails; a slot that already holds
            // an image keeps it.
            InitializePhotos(ImagePaths);
            _virtualized = false;
        }

        public bool IsVirtualized()
        {
            return _virtualized;
        }

        #endregion
    }

    /// <summary>
    /// Equality and hashing use FullPath alone, so two snapshots of the same folder compare equal
    /// even if title, count or layout differ.
    /// </summary>
    public struct ImageFolderIconData
    {
        public string FullPath;
        public string Title;
        public int NumImages;
        public string[] ImagePaths;
        public RectBackTransform[] RectTransforms;

        public override bool Equals(object obj)
        {
            try
            {
                // For a null obj or any other type the unboxing throws, and the catch turns that
                // into false.
                return this.FullPath == ((ImageFolderIconData)obj).FullPath;
            }
            catch
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // Requires FullPath to be set; a null FullPath makes this call throw.
            return this.FullPath.GetHashCode();
        }

        public static bool operator == (ImageFolderIconData a, ImageFolderIconData b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(ImageFolderIconData a, ImageFolderIconData b)
        {
            return !a.Equals(b);
        }
    }
}
