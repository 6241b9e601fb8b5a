using System.Windows.Controls;
using System.Windows.Media;
using IXVEVO.Helpers;

namespace IXVEVO.Touch
{
    /// <summary>
    /// A photo on the canvas: one image file. Virtualized, it shows a small thumbnail instead of
    /// the full picture.
    /// </summary>
    public class ManipulableImage : ManipulableControl
    {
        public const int DISPLAY_WIDTH = 300;
        public const int THUMBNAIL_WIDTH = 64;

        private readonly Image Picture = new Image();
        private ImageSource Thumbnail;

        /// <summary>
        /// The data that InitializeFromData restores a photo from: its placement and its file.
        /// </summary>
        public struct ManipulableImageData
        {
            public ManipulableControlData Placement;
            public string FilePath;
        }

        public ManipulableImage()
        {
            Picture.Width = DISPLAY_WIDTH;
            Picture.Stretch = Stretch.Uniform;
            Content = Picture;
        }

        public ManipulableImage(string filePath)
            : this()
        {
            FilePath = filePath;
            UnVirtualize();
        }

        public string FilePath { get; private set; }

        public override void Virtualize()
        {
            base.Virtualize();
            if (Thumbnail == null)
            {
                Thumbnail = ImageCreation.GetFrozenImageSource(FilePath, THUMBNAIL_WIDTH);
            }
            Picture.Source = Thumbnail;
        }

        public override void UnVirtualize()
        {
            base.UnVirtualize();
            Picture.Source = ImageCreation.GetImageSource(FilePath, DISPLAY_WIDTH);
        }

        public override object GenerateData()
        {
            return new ManipulableImageData { Placement = (ManipulableControlData)base.GenerateData(), FilePath = FilePath };
        }

        public override void InitializeFromData(object dataobj)
        {
            ManipulableImageData data = (ManipulableImageData)dataobj;
            FilePath = data.FilePath;
            Thumbnail = null;
            UnVirtualize();
            base.InitializeFromData(data.Placement);
        }
    }
}
