/*
 * Reads and writes keyword tags and reads the date taken in image files through WPF's bitmap
 * decoder and metadata classes, looking only at the first frame. The readers open the file
 * read-only and take BitmapMetadata from Frames[0]. When metadata or keywords are missing or
 * unsupported they return null, an empty string or the file's creation time. The writers strip
 * semicolons from tags and try an in-place metadata write first. When that write does not fit,
 * they call SetUpMetadataOnImage, which re-encodes the image as JPEG with padded metadata into a
 * .tmp file and swaps it in only if ImageCreation.IsImage accepts it.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;

namespace IXVEVO.Helpers
{
    public static class ImageTagging
    {
        /// <summary>
        /// Query path that AddTag and SetTags pass to the in-place writer, and that
        /// SetUpMetadataOnImage sets on the re-encoded metadata; the readers use
        /// BitmapMetadata.Keywords instead.
        /// </summary>
        public const string PROPERTY_ID = "System.Keywords";

        /// <summary>
        /// Returns the first frame's keywords as an array, or null when there is no metadata, no
        /// keywords, or reading them throws NotSupportedException. A missing file or an undecodable
        /// image still throws, since the try covers only the keyword read.
        /// </summary>
        public static string[] GetTags(string filename)
        {
            using (Stream imageStreamSource = File.Open(filename, FileMode.Open, FileAccess.Read))
            {
                BitmapDecoder decoder = BitmapDecoder.Create(imageStreamSource, BitmapCreateOptions.None, BitmapCacheOption.Default);
                BitmapFrame frame = decoder.Frames[0];
                BitmapMetadata metaData = (BitmapMetadata)frame.Metadata;
                imageStreamSource.Close();

                try
                {
                    if (metaData != null && metaData.Keywords != null)
                    {
                        return metaData.Keywords.ToArray();
                    }
                }
                catch(NotSupportedException)
                {
                    // not supported
                }

                return null;
            }
        }

        /// <summary>
        /// Joins the keywords with separator and returns an empty string instead of null; for
        /// example, keywords a and b with separator ", " give "a, b". Here the try also encloses
        /// opening and decoding, so a NotSupportedException from the decoder also yields the empty
        /// string.
        /// </summary>
        public static string GetTags(string filename, string separator)
        {
            try
            {
                using (Stream imageStreamSource = File.Open(filename, FileMode.Open, FileAccess.Read))
                {
                    BitmapDecoder decoder = BitmapDecoder.Create(imageStreamSource, BitmapCreateOptions.None, BitmapCacheOption.Default);
                    BitmapFrame frame = decoder.Frames[0];
                    BitmapMetadata metaData = (BitmapMetadata) frame.Metadata;
                    imageStreamSource.Close();

                    if (metaData != null && metaData.Keywords != null)
                    {
                        return string.Join(separator, metaData.Keywords.ToArray()); 
                    }
                }
            }
            catch(NotSupportedException)
            {
                // not supported
            }

            return string.Empty;
        }

        /// <summary>
        /// Parses the DateTaken string with DateTime.Parse under the current culture. When metadata
        /// or DateTaken is missing, or a NotSupportedException or FormatException is caught, it
        /// falls through to the file's creation time.
        /// </summary>
        public static DateTime GetDateTaken(string filename)
        {
            try
            {
                using (Stream imageStreamSource = File.Open(filename, FileMode.Open, FileAccess.Read))
                {
                    BitmapDecoder decoder = BitmapDecoder.Create(imageStreamSource, BitmapCreateOptions.None, BitmapCacheOption.Default);
                    BitmapFrame frame = decoder.Frames[0];
                    BitmapMetadata metaData = (BitmapMetadata) frame.Metadata;
                    imageStreamSource.Close();

                    if (metaData != null && metaData.DateTaken != null)
                    {
                        return DateTime.Parse(metaData.DateTaken);
                    }
                }
            }
            catch(NotSupportedException)
            {
            }
            catch(FormatException)
            {
                // a corrupt file, or a DateTaken that does not parse
            }

            // set up to the date the file was created if DateTaken was not supported
            return File.GetCreationTime(filename);
        }

        /// <summary>
        /// Appends one tag to the existing keywords without checking duplicates, so adding a tag
        /// that is already present stores it twice. Example: existing keywords a, b plus tag c give
        /// the three-element array a, b, c.
        /// </summary>
        public static void AddTag(string filename, string tag)
        {
            tag = tag.Replace(";", "");

            using (Stream imageStreamSource = File.Open(filename, FileMode.Open, FileAccess.ReadWrite))
            {
                BitmapDecoder decoder = BitmapDecoder.Create(imageStreamSource, BitmapCreateOptions.None, BitmapCacheOption.Default);
                BitmapFrame frame = decoder.Frames[0];
                BitmapMetadata metaData = frame.Metadata as BitmapMetadata;
                // The in-place writer edits the open ReadWrite stream; TrySave returns false when
                // the new metadata does not fit the space already reserved in the file.
                InPlaceBitmapMetadataWriter inplaceWriter = frame.CreateInPlaceBitmapMetadataWriter();

                string[] tags;
                if (metaData != null && metaData.Keywords != null)
                {
                    tags = new string[metaData.Keywords.Count + 1];
                    int i = 0;
                    foreach (string t in metaData.Keywords)
                    {
                        tags[i] = t;
                        i++;
                    }
                    tags[i] = tag;
                    inplaceWriter.SetQuery(PROPERTY_ID, tags);
                } else
                {
                    tags = new string[1];
                    tags[0] = tag;
                    inplaceWriter.SetQuery(PROPERTY_ID, tags);
                }
           
                // The stream is closed before the fallback so SetUpMetadataOnImage can reopen,
                // delete and replace the same file. The full tags array is passed, so the rewrite
                // keeps the old keywords along with the new one.
                if (!inplaceWriter.TrySave())
                {
                    imageStreamSource.Close();
                    SetUpMetadataOnImage(filename, tags);
                }
            
                imageStreamSource.Close();
            }
        }

        /// <summary>
        /// Replaces all keywords with tags, stripping semicolons by editing the caller's array in
        /// place; a null element throws on Replace.
        /// </summary>
        public static void SetTags(string filename, string[] tags)
        {
            for (int i = 0; i < tags.Length; i++)
            {
                tags[i] = tags[i].Replace(";", "");
            }

            using (Stream imageStreamSource = File.Open(filename, FileMode.Open, FileAccess.ReadWrite))
            {
                BitmapDecoder decoder = BitmapDecoder.Create(imageStreamSource, BitmapCreateOptions.None, BitmapCacheOption.Default);
                BitmapFrame frame = decoder.Frames[0];
                BitmapMetadata metaData = (BitmapMetadata)frame.Metadata;
                InPlaceBitmapMetadataWriter inplaceWriter = frame.CreateInPlaceBitmapMetadataWriter();

                inplaceWriter.SetQuery(PROPERTY_ID, tags);
                if (!inplaceWriter.TrySave())
                {
                    imageStreamSource.Close();
                    SetUpMetadataOnImage(filename, tags);
                }
                imageStreamSource.Close();
            }
        }

        /// <summary>
        /// Fallback writer that decodes the file again and encodes a JPEG into filename.tmp. It
        /// sets padding in the app1 IFD, EXIF and XMP blocks so later in-place writes have room,
        /// and writes the keywords.
        /// </summary>
        private static void SetUpMetadataOnImage(string filename, string[] tags)
        {
            //Windows XP SP3's bug Microsoft Knowledge Base KB967715, Setting Padding attribute to 1 
            //will eliminate this issue. All applications that use WIC for metadata writes for SP3 and 
            //later OS must have the code change. Applications that follow MSDN best practice to always 
            //use Padding=2048 do not encounter the issue and do not need the code change.  552327.

            uint Padding = 2048;
            using (Stream sourceImageStream = File.Open(filename, FileMode.Open, FileAccess.Read))
            {
                BitmapDecoder sourceDecoder = BitmapDecoder.Create(sourceImageStream,
                BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                // When the first frame has no metadata, nothing is added to the encoder.
                if (sourceDecoder.Frames[0] != null && sourceDecoder.Frames[0].Metadata != null)
                {
                    // The frame and metadata are cloned because the decoder's objects are frozen;
                    // the metadata clone is writable, so SetQuery can run on it.
                    BitmapFrame bmFrame = (BitmapFrame)sourceDecoder.Frames[0].Clone();
                    BitmapMetadata metaData = (BitmapMetadata)sourceDecoder.Frames[0].Metadata.Clone();
                    metaData.SetQuery("/app1/ifd/PaddingSchema:Padding", Padding);
                    metaData.SetQuery("/app1/ifd/exif/PaddingSchema:Padding", Padding);
                    metaData.SetQuery("/xmp/PaddingSchema:Padding", Padding);
                    metaData.SetQuery(PROPERTY_ID, tags);
                    encoder.Frames.Add(BitmapFrame.Create(bmFrame, bmFrame.Thumbnail, metaData, bmFrame.ColorContexts));
                }

                // The .tmp file is written while the source stream is still open, because with
                // BitmapCacheOption.None the decoder reads pixel data from that stream on demand
                // during Save.
                using (Stream stream = File.Open(filename + ".tmp", FileMode.Create, FileAccess.ReadWrite))
                {
                    encoder.Save(stream);
                }
            }

            // The original is deleted and replaced only if the .tmp file passes
            // ImageCreation.IsImage; otherwise the original stays untouched and the .tmp file
            // remains on disk.
            if(ImageCreation.IsImage(filename + ".tmp"))
            {
                File.Delete(filename);
                File.Move(filename + ".tmp", filename);
            }
        }
    }
}
