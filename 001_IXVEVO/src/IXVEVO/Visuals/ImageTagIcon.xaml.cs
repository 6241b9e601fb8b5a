/*
 * Draws a tag as a small stack of up to four tilted photo previews, with a title that shows the
 * image count. Each of the four borders gets a random height, tilt and offset when the icon is
 * built from files. When it is rebuilt from an ImageTagIconData snapshot made by GenerateData, the
 * borders get the saved values instead. Previews decode on a worker thread and are handed to the
 * UI thread, where the shared _loadCount lets only the newest load set them. Virtualize frees the
 * previews and voids pending loads, and UnVirtualize and InitializeFromData start a fresh load
 * from the kept paths.
 */
namespace IXVEVO.Visuals {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using IXVEVO.Helpers;
    using System.Threading;
    
    
    /// <summary>
    /// ImageTagIcon
    /// </summary>
	public partial class ImageTagIcon : System.Windows.Controls.UserControl, IXVEVO.Visuals.IVirtualizable {

        /// <summary>
        /// Only the first NUM_IMGS paths are kept and shown, matching the four RectBack/PrevImg
        /// pairs; the count in the title still uses the full file count.
        /// </summary>
        public const int NUM_IMGS = 4;
        /// <summary>
        /// Height in pixels passed to the loader for every preview.
        /// </summary>
        public const int PIXEL_HEIGHT = 40;
        /// <summary>
        /// Upper bound for the whole title text, count suffix included; see NumImages.
        /// </summary>
        public const int MAX_TITLE_LENGTH = 17;

        /// <summary>
        /// Ranges for RandomizeImageSizeAndPosition; Random.Next excludes the upper bound, so
        /// angles run 0 to 49 degrees either way and heights 30 to 49.
        /// </summary>
        public const int MAX_IMG_ANGLE = 50;
        public const int MAX_IMG_HEIGHT = 50;
        public const int MIN_IMG_HEIGHT = 30;

        /// <summary>
        /// Left margin falls in 5 to 49 and top margin in 15 to 24.
        /// </summary>
        public const int MIN_SPACE_LEFT = 5;
        public const int MIN_SPACE_TOP = 15;
        public const int MAX_SPACE_LEFT = 50;
        public const int MAX_SPACE_TOP = 25;

        /// <summary>
        /// At most NUM_IMGS paths, the ones loaded again after virtualization or a rebuild.
        /// </summary>
        string[] ImagePaths;
        string _tagName;
        /// <summary>
        /// Untruncated tag text; TagTitle shows the shortened form built by NumImages.
        /// </summary>
        string Title;

        public string TagName
        {
            get { return _tagName; }
        }

        int _numImages;
        int NumImages 
        {
            get { return _numImages; }
            set
            {
                _numImages = value;

                // Setting the count rebuilds TagTitle, so Title must be set first. When title plus
                // " (n)" passes 17 characters, the title is cut by the excess plus 3 and "..." is
                // added, making exactly 17. Example: "Summer Holidays 2" with 12 gives 22
                // characters, diff 8, so the first 9 are kept: "Summer Ho... (12)".
                if ((Title + " (" + value + ")").Length > MAX_TITLE_LENGTH)
                {
                    int diff = (Title + " (" + value + ")").Length - MAX_TITLE_LENGTH + 3;
                    TagTitle.Text = Title.Remove(Title.Length - diff, diff) + "...";
                }
                else
                {
                    TagTitle.Text = Title;
                }
                TagTitle.Text += " (" + value + ")";
            }
        }

        bool _virtualized;

        // Counts the loads started and the virtualizations, so a load for earlier data, or one
        // still running when the icon is virtualized, sets no image.
        int _loadCount;

        // One generator seeds every icon, so icons made within one clock tick still differ.
        static readonly Random SeedSource = new Random();

        /// <summary>
        /// ImageTagIcon constructor
        /// </summary>
        public ImageTagIcon() {
            InitializeComponent();

            // Title is still null here; the null concatenates as empty, so the title shows only "
            // (0)".
            NumImages = 0;
            ImagePaths = new string[NUM_IMGS];
        }

        /// <summary>
        /// ImageTagIcon constructor
        /// </summary>
        public ImageTagIcon(string tag, string[] files, bool virtualized) {
            InitializeComponent();
            
            _tagName = tag;
            Title = tag;
            // Copies at most four paths; with fewer files the later borders get no path.
            ImagePaths = new string[Math.Min(NUM_IMGS, files.Length)];

            for (int i = 0; i < ImagePaths.Length; i++)
            {
                ImagePaths[i] = files[i];
            }

            // Title was set just above, so the count suffix is built from the tag text.
            NumImages = files.Length;

            // Layout is randomized even for virtualized icons, so GenerateData has a layout to
            // save before any image loads.
            RandomizeImages();

            _virtualized = virtualized;

            // A virtualized icon starts with no previews; UnVirtualize loads them later.
            if (!virtualized)
            {
                InitializePhotos(files);
            }
        }

        private void RandomizeImages()
        {
            RandomizeImageSizeAndPosition(RectBack1, 1);
            RandomizeImageSizeAndPosition(RectBack2, 2);
            RandomizeImageSizeAndPosition(RectBack3, 3);
            RandomizeImageSizeAndPosition(RectBack4, 4);
        }

        /// <summary>
        /// Draws one seed from the shared generator, then seeds a fresh Random with seed through
        /// seed+4 for five values, one draw apiece: height, angle, sign of the angle, left margin
        /// and top margin. The border's RenderTransform must be a RotateTransform or the cast
        /// throws.
        /// </summary>
        private static void RandomizeImageSizeAndPosition(Border element, int i)
        {
            int seed = SeedSource.Next();
            Random rnd = new Random(seed);
            element.Height = rnd.Next(MIN_IMG_HEIGHT, MAX_IMG_HEIGHT);
            
            rnd = new Random(seed+1);
            RotateTransform transf = (RotateTransform)element.RenderTransform;
            transf.Angle = rnd.Next(MAX_IMG_ANGLE);
            
            rnd = new Random(seed+2);
            // An even draw from 0 to 999 mirrors the tilt, so about half the borders lean the
            // other way.
            if (rnd.Next(1000) % 2 == 0)
            {
                transf.Angle = -transf.Angle;
            }

            rnd = new Random(seed+3);
            int x = rnd.Next(MIN_SPACE_LEFT, MAX_SPACE_LEFT);

            rnd = new Random(seed +4);
            int y = rnd.Next(MIN_SPACE_TOP, MAX_SPACE_TOP);

            element.Margin = new Thickness(x, y, 0, 0);
        }

        /// <summary>
        /// The worker decodes each of the first four non-empty paths in turn and waits on
        /// Dispatcher.Invoke while the UI thread sets that image, so previews appear one by one.
        /// </summary>
        public void InitializePhotos(String[] files)
        {
            // The lambda captures this number; Virtualize and later loads raise _loadCount, and
            // each UI-thread check compares against it so older results are dropped.
            int load = ++_loadCount;
            System.Threading.Thread initThread =
                new Thread(() => { 
                    if (files.Length > 0 && !string.IsNullOrEmpty(files[0]))
                    {
                        try
                        {
                            BitmapImage bmi = ImageCreation.GetFrozenImageSource(files[0], PIXEL_HEIGHT);
                            this.Dispatcher.Invoke(new ThreadStart(() =>
                            {
                                // Sets the image only when the slot is empty and no newer load or
                                // virtualization came after; Opacity 1 then reveals the border.
                                if (PrevImg1.Source == null && load == _loadCount)
                                {
                                    PrevImg1.Source = bmi;

                                    RectBack1.Opacity = 1;
                                }
                            }));
                        }
                        catch {}
                    }
                    // A file that fails to load is skipped by the empty catch, and the next path
                    // is still tried. The second path fills PrevImg3 and the third fills PrevImg2,
                    // so slot numbers don't follow path order.
                    if (files.Length > 1 && !string.IsNullOrEmpty(files[1]))
                    {
                        try {
                            BitmapImage bmi = ImageCreation.GetFrozenImageSource(files[1], PIXEL_HEIGHT);
                            this.Dispatcher.Invoke(new ThreadStart(() =>
                            {
                                if (PrevImg3.Source == null && load == _loadCount)
                                {
                                    PrevImg3.Source = bmi;

                                    RectBack3.Opacity = 1;
                                }
                            }));
                        }
                        catch { }
                    }
                    if (files.Length > 2 && !string.IsNullOrEmpty(files[2]))
                    {
                        try {
                            BitmapImage bmi = ImageCreation.GetFrozenImageSource(files[2], PIXEL_HEIGHT);
                            this.Dispatcher.Invoke(new ThreadStart(() =>
                            {
                                if (PrevImg2.Source == null && load == _loadCount)
                                {
                                    PrevImg2.Source = bmi;

                                    RectBack2.Opacity = 1;
                                }
                            }));
                        }
                        catch { }
                    }
                    if (files.Length > 3 && !string.IsNullOrEmpty(files[3]))
                    {
                        try
                        {
                            BitmapImage bmi = ImageCreation.GetFrozenImageSource(files[3], PIXEL_HEIGHT);
                            this.Dispatcher.Invoke(new ThreadStart(() =>
                            {
                                if (PrevImg4.Source == null && load == _loadCount)
                                {
                                    PrevImg4.Source = bmi;
                                    
                                    RectBack4.Opacity = 1;
                                }
                            }));
                        }
                        catch
                        {
                        }
                    }
                });
            
            initThread.Start();
        }

        /// <summary>
        /// Disposes each preview's StreamSource and clears the Source, which also reopens the slot
        /// for the Source == null check in a later load.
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

        /// <summary>
        /// Snapshots what is needed to rebuild the icon without its images: the names, the count,
        /// the kept paths, and each border's margin, height and angle. The paths array is shared by
        /// reference, not copied.
        /// </summary>
        public object GenerateData()
        {
            ImageTagIconData data = new ImageTagIconData();

            data.TagName = TagName;
            data.Title = Title;
            data.NumImages = NumImages;
            data.ImagePaths = ImagePaths;

            data.RectTransforms = new RectBackTransform[NUM_IMGS];

            data.RectTransforms[0] = new RectBackTransform(RectBack1.Margin.Left, RectBack1.Margin.Top, RectBack1.Height, ((RotateTransform)RectBack1.RenderTransform).Angle);
            data.RectTransforms[1] = new RectBackTransform(RectBack2.Margin.Left, RectBack2.Margin.Top, RectBack2.Height, ((RotateTransform)RectBack2.RenderTransform).Angle);
            data.RectTransforms[2] = new RectBackTransform(RectBack3.Margin.Left, RectBack3.Margin.Top, RectBack3.Height, ((RotateTransform)RectBack3.RenderTransform).Angle);
            data.RectTransforms[3] = new RectBackTransform(RectBack4.Margin.Left, RectBack4.Margin.Top, RectBack4.Height, ((RotateTransform)RectBack4.RenderTransform).Angle);
            
            return data;
        }

        /// <summary>
        /// Rebuilds a reused control from a GenerateData snapshot; data must be an ImageTagIconData
        /// or the cast throws.
        /// </summary>
        public void InitializeFromData(object data)
        {
            ImageTagIconData d = (ImageTagIconData)data;

            _tagName = d.TagName;
            // Title goes before NumImages, whose setter builds TagTitle from it.
            Title = d.Title;
            NumImages = d.NumImages;
            ImagePaths = d.ImagePaths;

            // The saved layout replaces the random one, so the icon looks as it did when saved.
            SetupRectFromData(RectBack1, d.RectTransforms[0].X, d.RectTransforms[0].Y, d.RectTransforms[0].Height, d.RectTransforms[0].Angle);
            SetupRectFromData(RectBack2, d.RectTransforms[1].X, d.RectTransforms[1].Y, d.RectTransforms[1].Height, d.RectTransforms[1].Angle);
            SetupRectFromData(RectBack3, d.RectTransforms[2].X, d.RectTransforms[2].Y, d.RectTransforms[2].Height, d.RectTransforms[2].Angle);
            SetupRectFromData(RectBack4, d.RectTransforms[3].X, d.RectTransforms[3].Y, d.RectTransforms[3].Height, d.RectTransforms[3].Angle);

            // Old previews are cleared first; otherwise the Source == null check would keep the
            // previous tag's images.
            DisposeOfImages();

            // Starts loading even when the icon is marked virtualized; _virtualized isn't changed
            // here.
            InitializePhotos(d.ImagePaths);
        }

        private static void SetupRectFromData(Border element, double x, double y, double height, double angle)
        {
            element.Height = height;
            (element.RenderTransform as RotateTransform).Angle = angle;
            element.Margin = new Thickness(x, y, 0, 0);
        }

        /// <summary>
        /// Clearing the images and raising _loadCount together means a load still running sets
        /// nothing afterward.
        /// </summary>
        public void Virtualize()
        {
            DisposeOfImages();
            _loadCount++;
            _virtualized = true;
        }

        public void UnVirtualize()
        {
            // Loads from the kept paths, at most four.
            InitializePhotos(ImagePaths);
            _virtualized = false;
        }

        public bool IsVirtualized()
        {
            return _virtualized;
        }
    }

#region Serialization

    /// <summary>
    /// Snapshot of one icon, passed from GenerateData to InitializeFromData.
    /// </summary>
    public struct ImageTagIconData
    {
        public String TagName;
        public String Title;
        public int NumImages;
        public String[] ImagePaths;

        public RectBackTransform[] RectTransforms;

        /// <summary>
        /// Two snapshots are equal when their TagName matches, whatever their paths or layout. Any
        /// object that isn't an ImageTagIconData, null included, fails the unboxing and gives
        /// false.
        /// </summary>
        public override bool Equals(object obj)
        {
            try { return this.TagName == ((ImageTagIconData)obj).TagName; } catch { return false; }
        }

        public override int GetHashCode()
        {
            return this.TagName.GetHashCode();
        }

        public static bool operator ==(ImageTagIconData a, ImageTagIconData b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(ImageTagIconData a, ImageTagIconData b)
        {
            return !a.Equals(b);
        }
    }

    /// <summary>
    /// Margin position, height and tilt of one preview border.
    /// </summary>
    public struct RectBackTransform
    {
        public double X;
        public double Y;
        public double Angle;
        public double Height;

        /// <summary>
        /// Arguments come as x, y, height, angle, unlike the field order.
        /// </summary>
        public RectBackTransform(double x, double y, double height, double angle)
        {
            X = x;
            Y = y;
            Angle = angle;
            Height = height;
        }

        public override bool Equals(object obj)
        {
            return this.Height == ((RectBackTransform)obj).Height && this.Angle == ((RectBackTransform)obj).Angle
                && this.X == ((RectBackTransform)obj).X && this.Y == ((RectBackTransform)obj).Y;
        }

        public override int GetHashCode()
        {
            // Combines the four hashes with bitwise AND; equal transforms give equal hashes, as
            // Equals requires.
            return this.Height.GetHashCode() & this.Angle.GetHashCode() & this.X.GetHashCode() & this.Y.GetHashCode();
        }

        public static bool operator ==(RectBackTransform a, RectBackTransform b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(RectBackTransform a, RectBackTransform b)
        {
            return !a.Equals(b);
        }
    }

#endregion
}
