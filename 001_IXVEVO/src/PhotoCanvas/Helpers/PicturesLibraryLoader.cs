using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using ShellInterop;

namespace PhotoCanvas.Helpers
{
	/// <summary>
	/// This class is a utility class with methods to retrieve picture libraries and their contents.
	/// </summary>
	public static class PicturesLibraryLoader
	{
        /// <summary>
        /// Gets the pictures library subfolders.
        /// </summary>
        /// <returns>String array of all sub folders of the PicturesLibrary folder.</returns>
        public static string[] GetPicturesLibrarySubfolders()
        {
            // Uses ShellInterop to ask the shell for the folders in the Pictures library.
            ArrayList subFolders = ShellInterop.ShellLibrary.GetFolders(ShellLibrary.LibraryKnownFolder.Pictures);
            // ToArray with typeof(string) throws InvalidCastException if any entry is not a
            // string.
            return (string[])subFolders.ToArray(typeof(string));
        }
    }
}
