using System;
using System.Windows.Controls;
using System.Windows.Media;
using IXVEVO.Helpers;

namespace IXVEVO.Visuals
{
    /// <summary>
    /// The thumbnail of one image file in a VirtualizedScroller; virtualized, it holds no picture.
    /// </summary>
    public class VirtualizableImage : Image, IVirtualizable
    {
        private bool _virtualized = true;

        /// <summary>
        /// What the scroller keeps of an item, and recycles an item from.
        /// </summary>
        public struct VirtualizableImageData
        {
            public string FilePath;
            public double Height;
        }

        public VirtualizableImage()
        {
            Stretch = Stretch.Uniform;
        }

        public VirtualizableImage(string file, int height, bool virtualized)
            : this()
        {
            FilePath = file;
            Height = height;
            if (!virtualized)
            {
                UnVirtualize();
            }
        }

        public string FilePath { get; private set; }

        public bool IsVirtualized()
        {
            return _virtualized;
        }

        public void Virtualize()
        {
            Source = null;
            _virtualized = true;
        }

        public void UnVirtualize()
        {
            try
            {
                // Decoded twice as wide as high, enough for a landscape picture at this height.
                Source = ImageCreation.GetFrozenImageSource(FilePath, (int)Height * 2);
            }
            catch (Exception)
            {
                // The file went away or is no picture: the thumbnail stays empty.
                Source = null;
            }
            _virtualized = false;
        }

        public object GenerateData()
        {
            return new VirtualizableImageData { FilePath = FilePath, Height = Height };
        }

        public void InitializeFromData(object data)
        {
            VirtualizableImageData d = (VirtualizableImageData)data;
            FilePath = d.FilePath;
            Height = d.Height;
            UnVirtualize();
        }
    }
}
