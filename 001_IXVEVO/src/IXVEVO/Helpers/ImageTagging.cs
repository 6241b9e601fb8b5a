using System;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;

namespace IXVEVO.Helpers
{
    /// <summary>
    /// This class helps reading and writing of the Keywords property of a jpeg image, which is commonly known as the "Tag" property.
    /// </summary>
    public static class ImageTagging
    {
        #region properties

        /// <summary>
        /// Windows property name for the keyword list, used as the metadata query when writing
        /// tags.
        /// </summary>
        public const string PROPERTY_ID = "System.Keywords";

        #endregion

        #region methods

        /// <summary>
        /// Gets all the tags from a filename
        /// </summary>
        /// <param name="filename">path to the file</param>
        /// <returns>string array of the tags for the given file - null if no tags exists</returns>
        public static string[] GetTags(string filename)
        {
            // The stream is closed before meta is read. With BitmapCacheOption.Default this relies
            // on the metadata already being available after the decode.
            using (Stream stream = File.Open(filename, FileMode.Open, System.IO.FileAccess.Read))
            {
                BitmapDecoder decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.Default);
                BitmapFrame frame = decoder.Frames[0];
                BitmapMetadata meta = (BitmapMetadata)frame.Metadata;
                stream.Close();

                if (meta != null && meta.Keywords != null)
                    return meta.Keywords.ToArray<string>();

                // Returns null, not an empty array, when there are no keywords.
                return null;
            }
        }

        /// <summary>
        /// Gets all the tags (keywords) from a filename.
        /// </summary>
        /// <param name="filename">path to the file</param>
        /// <param name="separator">separater between the tags</param>
        /// <returns>the tags joined by the separator - empty if no tags exist</returns>
        public static string GetTags(string filename, string separator)
        {
            using (Stream stream = File.Open(filename, FileMode.Open, System.IO.FileAccess.Read))
            {
                BitmapDecoder decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.Default);
                BitmapFrame frame = decoder.Frames[0];
                BitmapMetadata meta = (BitmapMetadata)frame.Metadata;
                stream.Close();

                if (meta != null && meta.Keywords != null)
                    return string.Join(separator, meta.Keywords.ToArray<string>());

                // Unlike the array overload, returns an empty string when there are no keywords. For
                // example, keywords {"a","b"} with separator ", " give "a, b".
                return string.Empty;
            }
        }

        /// <summary>
        /// Falls back to the file's creation time when there is no metadata or no DateTaken.
        /// DateTime.Parse uses the current culture.
        /// </summary>
        public static DateTime GetDateTaken(string filename)
        {
            using (Stream stream = File.Open(filename, FileMode.Open, System.IO.FileAccess.Read))
            {
                BitmapDecoder decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.Default);
                BitmapFrame frame = decoder.Frames[0];
                BitmapMetadata meta = (BitmapMetadata)frame.Metadata;
                stream.Close();

                if(meta != null && meta.DateTaken != null)
                return DateTime.Parse(meta.DateTaken);
                return File.GetCreationTime(filename);
            }
        }



        /// <summary>
        /// Adds a tag to the image file using the Keywords (Tag) property of a jpeg image.
        /// </summary>
        /// <param name="filename">path to the file</param>
        /// <param name="tag">tag to be added</param>
        public static void AddTag(string filename, string tag)
        {
            // Semicolons are removed because the keyword list can be shown as one semicolon-joined
            // string, so a ';' inside a tag would look like two tags. This method does not check
            // for duplicates, so an existing tag is added again.
            tag = tag.Replace(";", "");
            using (Stream stream = File.Open(filename, FileMode.Open, System.IO.FileAccess.ReadWrite))
            {
                BitmapDecoder decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.Default);
                BitmapFrame frame = decoder.Frames[0];
                BitmapMetadata meta = (BitmapMetadata)frame.Metadata;
                InPlaceBitmapMetadataWriter writer = frame.CreateInPlaceBitmapMetadataWriter();
                string[] allTags;

                if (meta != null && meta.Keywords != null)
                {
                    // Copies the existing keywords and adds the new tag last. For example, 3 tags give
                    // an array of 4 with the new tag at index 3.
                    allTags = new string[meta.Keywords.Count + 1];
                    int i = 0;
                    foreach (string t in meta.Keywords)
                    {
                        allTags[i] = t;
                        i++;
                    }
                    allTags[i] = tag;
                    writer.SetQuery(PROPERTY_ID, allTags);
                }
                else
                {
                    allTags = new string[1];
                    allTags[0] = tag;
                    writer.SetQuery(PROPERTY_ID, allTags);
                }

                // TrySave fails when the new metadata won't fit in the file's existing space. The
                // stream must be closed first, because the fallback reopens and replaces the same
                // file.
                if (!writer.TrySave())
                {
                    stream.Close();
                    SetUpMetadataOnImage(filename, allTags);
                }
                stream.Close();
            }
        }

        /// <summary>
        /// Set all tags to the image file using the Keywords (Tag) property of a jpeg image.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="tags"></param>
        public static void SetTags(string filename, string[] tags)
        {
            // Changes the caller's array in place by removing ';' from each element.
            int i;
            for (i = 0; i < tags.Length; i++)
                tags[i] = tags[i].Replace(";", "");
            using (Stream stream = File.Open(filename, FileMode.Open, System.IO.FileAccess.ReadWrite))
            {
                BitmapDecoder decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.Default);
                BitmapFrame frame = decoder.Frames[0];
                BitmapMetadata meta = (BitmapMetadata)frame.Metadata;
                InPlaceBitmapMetadataWriter writer = frame.CreateInPlaceBitmapMetadataWriter();
                writer.SetQuery(PROPERTY_ID, tags);
                if (!writer.TrySave())
                {
                    stream.Close();
                    SetUpMetadataOnImage(filename, tags);
                }
                stream.Close();
            }
        }

        /// <summary>
        /// Removes a tag from the image file using the Keywords (Tag) property of a jpeg image.
        /// </summary>
        /// <param name="filename">path to the file</param>
        /// <param name="tag">tag to be removed</param>
        public static void RemoveTag(string filename, string tag)
        {
            using (Stream stream = File.Open(filename, FileMode.Open, System.IO.FileAccess.Read))
            {
                BitmapDecoder decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.Default);
                BitmapFrame frame = decoder.Frames[0];
                BitmapMetadata meta = (BitmapMetadata)frame.Metadata;
                stream.Close();

                if (meta != null && meta.Keywords != null)
                {
                    // Only the first match is removed. If the tag is missing, nothing is written.
                    int i = meta.Keywords.IndexOf(tag);

                    if (i >= 0)
                    {
                        string[] tags = meta.Keywords.ToArray<string>();
                        // Builds a copy that skips index i. For example, tags [a,b,c] with i=1 give
                        // [a,c].
                        string[] finTags = new string[tags.Length - 1];
                        for (int p = 0; p < tags.Length; p++)
                        {
                            if (p < i)
                                finTags[p] = tags[p];
                            else if (p > i)
                                finTags[p - 1] = tags[p];
                        }
                        SetTags(filename, finTags);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the padding for the given file, because the metadata exceeds the allotted standard size.
        /// This method replaces the image source with a new image.
        /// </summary>
        /// <param name="filename">the file path of the image</param>
        /// <param name="tags">the tags to be added to the metadata keywords</param>
        private static void SetUpMetadataOnImage(string filename, string[] tags)
        {
            // Re-encodes the JPEG with 2048 bytes of padding in the EXIF, IFD and XMP blocks, so
            // later in-place writes have room and don't need another re-encode.
            uint padding = 2048;
            BitmapDecoder decoder;
            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
            using (Stream stream = File.Open(filename, FileMode.Open, System.IO.FileAccess.Read))
            {
                // BitmapCacheOption.None makes decoding lazy, so the encoder must save while the
                // source stream is still open, inside this using block.
                decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);

                if (decoder.Frames[0] != null && decoder.Frames[0].Metadata != null)
                {
                    BitmapFrame frame = (BitmapFrame)decoder.Frames[0].Clone();
                    BitmapMetadata metadata = (BitmapMetadata)decoder.Frames[0].Metadata.Clone();

                    metadata.SetQuery("/app1/ifd/PaddingSchema:Padding", padding);
                    metadata.SetQuery("/app1/ifd/exif/PaddingSchema:Padding", padding);
                    metadata.SetQuery("/xmp/PaddingSchema:Padding", padding);
                    metadata.SetQuery(ImageTagging.PROPERTY_ID, tags);
                    encoder.Frames.Add(BitmapFrame.Create(frame, frame.Thumbnail, metadata, frame.ColorContexts));
                }
                // Writes to a .tmp file first. The original is only replaced after the .tmp file
                // is confirmed to be a valid image.
                using (Stream outputStream = File.Open(filename + ".tmp", FileMode.Create, System.IO.FileAccess.ReadWrite))
                {
                    encoder.Save(outputStream);
                }
            }

            if (ImageCreation.IsImage(filename + ".tmp"))
            {
                File.Delete(filename);
                File.Move(filename + ".tmp", filename);
            }
        }

        #endregion

    }
}
