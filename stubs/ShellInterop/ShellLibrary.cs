// Stand-in for the ShellInterop library, which is not to be had here: only the members that the
// two PicturesLibraryLoader classes call. It reads the library's folders from the library's
// definition file instead of asking the Windows shell for them, and resolves the known folders
// that the file names through the shell's known-folder lookup, or where that lookup isn't there
// (as under Mono) through a table of the Pictures folders.
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;

namespace ShellInterop
{
    public class ShellLibrary
    {
        public enum LibraryKnownFolder
        {
            Pictures
        }

        // Where the shell's lookup isn't there: the known folders a library names by default.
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
                    location = GetKnownFolderPath(location.Substring("knownfolder:".Length), file);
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

        [DllImport("shell32.dll")]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppszPath);

        /// <summary>
        /// The path of a known folder, given by its id; throws when it can't be resolved.
        /// </summary>
        private static string GetKnownFolderPath(string id, string file)
        {
            try
            {
                IntPtr path;
                int result = SHGetKnownFolderPath(new Guid(id), 0, IntPtr.Zero, out path);
                try
                {
                    if (result >= 0)
                    {
                        return Marshal.PtrToStringUni(path);
                    }
                }
                finally
                {
                    Marshal.FreeCoTaskMem(path);
                }
            }
            catch (TypeLoadException)
            {
                // No shell32, or one without the lookup.
                object known = KnownFolders[id];
                if (known != null)
                {
                    return Environment.GetFolderPath((Environment.SpecialFolder)known);
                }
            }
            throw new NotSupportedException("Unknown folder in " + file + ": knownfolder:" + id);
        }
    }
}
