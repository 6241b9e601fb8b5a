/*
 * Returns the Pictures library folders from ShellLibrary as a string array.
 */
using System.Linq;
using ShellInterop;

namespace IXVEVO.Helpers
{
  public static class PicturesLibraryLoader
  {
    public static string[] GetPicturesLibrarySubfolders()
    {
      return ShellLibrary.GetFolders(ShellLibrary.LibraryKnownFolder.Pictures).ToArray(typeof(string)) as string[];
    }
  }
}
