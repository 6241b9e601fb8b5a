// Stand-in for the ShellInterop library, which is not to be had here: only the members that the
// two PicturesLibraryLoader classes call. It reads the library's folders from the library's
// definition file instead of asking the Windows shell for them.
using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace ShellInterop
{
    public class ShellLibrary
    {
        public enum LibraryKnownFolder
        {
            Pictures
        }

        // The known folders a library definition names by id, and where each one lies.
        private static readonly Hashtable KnownFolders = new Hashtable(StringComparer.OrdinalIgnoreCase)
        {
            { "{33E28130-4E1E-4676-835A-98395C3BC3BB}", Environment.SpecialFolder.MyPictures },
            { "{B6EBFB86-6907-413C-9AF7-4FC2ABF07CC5}", Environment.SpecialFolder.CommonPictures },
        };

        /// <summary>
        /// Returns the full paths, without a trailing backslash, of the library's folders as
        /// strings. Throws when the definition can't be read or names a folder it can't resolve,
        /// since an empty list would read as a library with no folders.
        /// </summary>
        public static ArrayList GetFolders(LibraryKnownFolder library)
        {
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Microsoft", "Windows", "Libraries", library + ".library-ms");
            XmlDocument definition = new XmlDocument();
            definition.Load(file);

            ArrayList folders = new ArrayList();
            foreach (XmlNode url in definition.SelectNodes("//*[local-name()='simpleLocation']/*[local-name()='url']"))
            {
                string location = url.InnerText.Trim();
                if (location.StartsWith("knownfolder:", StringComparison.OrdinalIgnoreCase))
                {
                    object known = KnownFolders[location.Substring("knownfolder:".Length)];
                    if (known == null)
                    {
                        throw new NotSupportedException("Unknown folder in " + file + ": " + location);
                    }
                    location = Environment.GetFolderPath((Environment.SpecialFolder)known);
                }
                if (!Path.IsPathRooted(location))
                {
                    throw new InvalidDataException("Not a folder path in " + file + ": " + location);
                }
                folders.Add(location.TrimEnd('\\', '/'));
            }
            if (folders.Count == 0)
            {
                throw new InvalidDataException(file + " names no folders");
            }
            return folders;
        }
    }
}
