/*
 * Static helpers that turn image files into WPF BitmapImages, test whether a file decodes as an
 * image or carries a JPEG extension, and produce a Base64 JPEG thumbnail. Each loader reads the
 * whole file into a MemoryStream before decoding. Some loaders decode at a reduced width, and the
 * frozen variants also make the bitmap immutable.
 */
using System;
using System.Linq;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows;

namespace IXVEVO.Helpers
{
  public static class ImageCreation
  {
    #region New Stuff


    /// <summary>
    /// File.ReadAllBytes closes the file before decoding starts. Setting only DecodePixelWidth
    /// keeps the aspect ratio: 200 turns a 2000×1000 photo into 200×100.
    /// </summary>
    public static BitmapImage GetImageSource(String filename, int decodePixelWidth)
    {
      byte[] imageBytes = File.ReadAllBytes(filename);

      var imageStream = new MemoryStream(imageBytes);

      BitmapImage bi = new BitmapImage();

      bi.BeginInit();
      bi.CacheOption = BitmapCacheOption.Default;
      bi.StreamSource = imageStream;
      bi.DecodePixelWidth = decodePixelWidth;
      bi.EndInit();

      return bi;
    }

    public static BitmapImage GetImageSource(String filename)
    {
      byte[] imageBytes = File.ReadAllBytes(filename);

      var imageStream = new MemoryStream(imageBytes);

      BitmapImage bi = new BitmapImage();

      bi.BeginInit();
      bi.CacheOption = BitmapCacheOption.Default;
      bi.StreamSource = imageStream;
      bi.EndInit();

      return bi;
    }

    /// <summary>
    /// Freeze makes the bitmap immutable, so it can be used from threads other than the one that
    /// created it.
    /// </summary>
    public static BitmapImage GetFrozenImageSource(String filename, int decodePixelWidth)
    {
      byte[] imageBytes = File.ReadAllBytes(filename);

      var imageStream = new MemoryStream(imageBytes);

      BitmapImage bi = new BitmapImage();

      bi.BeginInit();
      bi.CacheOption = BitmapCacheOption.Default;
      bi.StreamSource = imageStream;
      bi.DecodePixelWidth = decodePixelWidth;
      bi.EndInit();
      bi.Freeze();

      return bi;
    }

    public static BitmapImage GetFrozenImageSource(String filename)
    {
      byte[] imageBytes = File.ReadAllBytes(filename);

      var imageStream = new MemoryStream(imageBytes);

      BitmapImage bi = new BitmapImage();

      bi.BeginInit();
      bi.CacheOption = BitmapCacheOption.Default;
      bi.StreamSource = imageStream;
      bi.EndInit();
      bi.Freeze();

      return bi;
    }


    /// <summary>
    /// The file bytes are fully decoded, and a decode exception returns false. If reading the file
    /// itself throws, the method instead builds a BitmapImage from the name as a URI and returns
    /// false only if that constructor throws.
    /// </summary>
    public static bool IsImage(String filename)
    {
      try
      {
        byte[] imageBytes = File.ReadAllBytes(filename);

        using (var imageStream = new MemoryStream(imageBytes))
        {
          try
          {
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.StreamSource = imageStream;
            bitmapImage.EndInit();
          }
          catch
          {
            //Bad Image
            return false;
          }
        }
      }
      catch
      {
        try
        {
          BitmapImage bitmapImage = new BitmapImage(new Uri(filename, UriKind.RelativeOrAbsolute));
        }
        catch
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Only the extension is checked, ignoring case, so a PNG renamed to .jpg passes.
    /// </summary>
    public static bool IsJpegImage(String filename)
    {
      return filename.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) ||
             filename.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase) ||
             filename.EndsWith(".jpe", StringComparison.OrdinalIgnoreCase) ||
             filename.EndsWith(".jif", StringComparison.OrdinalIgnoreCase) ||
             filename.EndsWith(".jfif", StringComparison.OrdinalIgnoreCase) ||
             filename.EndsWith(".jfi", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Because &amp;&amp; short-circuits, files without a JPEG extension are never read.
    /// </summary>
    public static bool IsReallyJpegImage(String filename)
    {
        return IsJpegImage(filename) && IsImage(filename);
    }
    public static String GetSerializedImageThumbnail(String filename)
    {
      byte[] imageBytes = File.ReadAllBytes(filename);

      var imageStream = new MemoryStream(imageBytes);

      BitmapImage bi = new BitmapImage();

      bi.BeginInit();
      bi.CacheOption = BitmapCacheOption.None;
      bi.StreamSource = imageStream;

      // Setting both width and height drops the aspect ratio, so a 200×100 image is stretched into
      // a 100×100 thumbnail.
      bi.DecodePixelWidth = 100; // width for the thumbnail
      bi.DecodePixelHeight = 100; // height for the thumbnail

      bi.EndInit();

      // The decoded thumbnail is encoded as a JPEG; these bytes are that thumbnail, not the
      // original file.
      var encoder = new JpegBitmapEncoder();
      encoder.Frames.Add(BitmapFrame.Create(bi));
      var myMemoryStream = new MemoryStream();
      encoder.Save(myMemoryStream);
      var imageBytesThumb = myMemoryStream.ToArray();
      // Base64 output is about four characters for every three thumbnail bytes.
      return Convert.ToBase64String(imageBytesThumb);
    }

    #endregion
  }
}
