using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace IXVEVO.Helpers
{
    /// <summary>
    /// This class is a utility class with methods to create an image.
    /// </summary>
    public static class ImageCreation
    {
        /// <summary>
        /// Loads an image from the specified file, decoded to the given pixel width.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="decodePixelWidth"></param>
        /// <returns></returns>
        public static BitmapImage GetImageSource(string filename, int decodePixelWidth)
        {
            // read the bytes since actually loading ourselves avoids locks and allows immediate disposal.
            byte[] imageBytes = File.ReadAllBytes(filename);
            // The stream is not disposed here. The bitmap holds it as its StreamSource.
            MemoryStream ms = new MemoryStream(imageBytes);
            BitmapImage bmi = new BitmapImage();
            bmi.BeginInit();
            bmi.CacheOption = BitmapCacheOption.Default; // changed to BitmapCacheOption.Default to resolve the issue in which black line at the bottom of page for some images, slight hit in performance on some desktops
            bmi.StreamSource = ms;
            // Only the width is set, so the height is scaled to keep the aspect ratio.
            bmi.DecodePixelWidth = decodePixelWidth;
            bmi.EndInit();
            return bmi;
        }

        public static BitmapImage GetImageSource(string filename)
        {
            // read the bytes since actually loading ourselves avoids locks and allows immediate disposal.
            byte[] imageBytes = File.ReadAllBytes(filename);
            MemoryStream ms = new MemoryStream(imageBytes);
            BitmapImage bmi = new BitmapImage();
            bmi.BeginInit();
            bmi.CacheOption = BitmapCacheOption.Default; // changed to BitmapCacheOption.Default to resolve the issue in which black line at the bottom of page for some images, slight hit in performance on some desktops
            bmi.StreamSource = ms;
            bmi.EndInit();
            return bmi;
        }

        public static BitmapImage GetFrozenImageSource(string filename, int decodePixelWidth)
        {
            // read the bytes since actually loading ourselves avoids locks and allows immediate disposal.
            byte[] imageBytes = File.ReadAllBytes(filename);
            MemoryStream ms = new MemoryStream(imageBytes);
            BitmapImage bmi = new BitmapImage();
            bmi.BeginInit();
            bmi.DecodePixelWidth = decodePixelWidth;
            bmi.CacheOption = BitmapCacheOption.Default; // changed to BitmapCacheOption.Default to resolve the issue in which black line at the bottom of page for some images, slight hit in performance on some desktops
            bmi.StreamSource = ms;
            bmi.EndInit();
            // Freezing makes the image readable from threads other than the one that created it.
            bmi.Freeze();
            return bmi;
        }

        public static BitmapImage GetFrozenImageSource(string filename)
        {
            // read the bytes since actually loading ourselves avoids locks and allows immediate disposal.
            byte[] imageBytes = File.ReadAllBytes(filename);
            MemoryStream ms = new MemoryStream(imageBytes);
            BitmapImage bmi = new BitmapImage();
            bmi.BeginInit();
            bmi.CacheOption = BitmapCacheOption.Default; // changed to BitmapCacheOption.Default to resolve the issue in which black line at the bottom of page for some images, slight hit in performance on some desktops
            bmi.StreamSource = ms;
            bmi.EndInit();
            bmi.Freeze();
            return bmi;
        }

        /// <summary>
        /// Determines whether the specified file is an image.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <returns>
        /// 	<c>true</c> if the specified file is an image; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsImage(string filename)
        {
            BitmapImage src;
            try
            {
                // A file that can be read but fails to decode returns false here without trying
                // the URI path.
                byte[] imageBytes = File.ReadAllBytes(filename);
                MemoryStream ms = new MemoryStream(imageBytes);
                try
                {
                    src= new BitmapImage();
                    src.BeginInit();
                    src.StreamSource = ms;
                    src.EndInit();
                }
                catch
                {
                    return false;
                }
                finally
                {
                    ms.Dispose();
                    ms.Close();
                }
            }
            catch
            {
                try
                {
                    // This runs only when the file bytes cannot be read. It retries by loading the
                    // file through a URI.
                    src = new BitmapImage(new Uri(filename, UriKind.RelativeOrAbsolute));
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Determines whether the specified filename is a jpeg image.
        /// </summary>
        /// <remarks>
        /// The file will be tested for the standard jpeg extenions.
        /// </remarks>
        /// <param name="filename">The filename.</param>
        /// <returns>
        /// 	<c>true</c> if the specified filename is a jpeg image; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsJpegImage(string filename)
        {
            return (filename.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) ||
                    filename.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase) ||
                    filename.EndsWith(".jpe", StringComparison.OrdinalIgnoreCase) ||
                    filename.EndsWith(".jif", StringComparison.OrdinalIgnoreCase) ||
                    filename.EndsWith(".jfif", StringComparison.OrdinalIgnoreCase) ||
                    filename.EndsWith(".jfi", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Determines whether the image has changed since the specified date.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="sinceDate">The date.</param>
        /// <returns>
        /// 	<c>true</c> if the specified filename has changed; otherwise, <c>false</c>.
        /// </returns>
        /// Date parts (year, month, day, hour) can change after saving, so we'll compare by ticks instead.
        public static bool HasImageChanged(string filename, DateTime sinceDate)
        {
            // 10,000,000 ticks is one second. The file counts as changed only when it was written
            // more than one second after sinceDate. A write 0.5 s later returns false.
            return (File.GetLastWriteTime(filename).Ticks - sinceDate.Ticks) > 10000000;
        }

        /// <summary>
        /// Gets the serialized image thumbnail.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <returns></returns>
        /// This is a specific intergration purpose method, similar to GetImageSource.
        public static String GetSerializedImageThumbnail(string filename)
        {
            // read the bytes since actually loading ourselves avoids locks and allows immediate disposal.
            byte[] imageBytes = File.ReadAllBytes(filename);
            MemoryStream ms = new MemoryStream(imageBytes);
            BitmapImage bmi = new BitmapImage();
            bmi.BeginInit();
            bmi.CacheOption = BitmapCacheOption.None;
            bmi.StreamSource = ms;
            bmi.DecodePixelWidth = 100;
            bmi.DecodePixelHeight = 100;
            bmi.EndInit();

            // The base64 text is built from the decoded 100 by 100 image, encoded as a JPEG.
            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bmi));
            MemoryStream thumbnail = new MemoryStream();
            encoder.Save(thumbnail);
            byte[] imageBuffer = thumbnail.ToArray();
            string serializedData = Convert.ToBase64String(imageBuffer);

            return serializedData;
        }
    }
}
