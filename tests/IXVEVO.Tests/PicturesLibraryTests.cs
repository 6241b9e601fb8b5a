using System;
using System.IO;
using Xunit;

namespace IXVEVO.Tests
{
    /// <summary>
    /// The synchronizer's folder list, read from the Pictures library's definition.
    /// </summary>
    public class PicturesLibraryTests : IDisposable
    {
        private readonly string previousConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly string appData = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public PicturesLibraryTests()
        {
            // Under Mono the application data folder follows XDG_CONFIG_HOME.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previousConfig);
            if (Directory.Exists(appData))
            {
                Directory.Delete(appData, true);
            }
        }

        private void WriteLibrary(params string[] urls)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Windows", "Libraries");
            Directory.CreateDirectory(folder);
            string locations = "";
            foreach (string url in urls)
            {
                locations += "<searchConnectorDescription><simpleLocation><url>" + url + "</url></simpleLocation></searchConnectorDescription>";
            }
            File.WriteAllText(Path.Combine(folder, "Pictures.library-ms"),
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?><libraryDescription xmlns=\"http://schemas.microsoft.com/windows/2009/library\">" +
                "<searchConnectorDescriptionList>" + locations + "</searchConnectorDescriptionList></libraryDescription>");
        }

        [Fact]
        public void TheSubfoldersAreTheLibrarysFoldersWithoutATrailingSeparator()
        {
            WriteLibrary("knownfolder:{33E28130-4E1E-4676-835A-98395C3BC3BB}", "/srv/photos/holiday/");

            string[] folders = IXVEVO.Helpers.PicturesLibraryLoader.GetPicturesLibrarySubfolders();

            Assert.Equal(new[] { Environment.GetFolderPath(Environment.SpecialFolder.MyPictures).TrimEnd('/'), "/srv/photos/holiday" }, folders);
        }

        [Fact]
        public void AnUnreadableLibraryThrowsInsteadOfListingNoFolders()
        {
            // An empty list would make the synchronizer delete every row.
            Assert.ThrowsAny<Exception>(() => IXVEVO.Helpers.PicturesLibraryLoader.GetPicturesLibrarySubfolders());
            WriteLibrary();
            Assert.ThrowsAny<Exception>(() => IXVEVO.Helpers.PicturesLibraryLoader.GetPicturesLibrarySubfolders());
            WriteLibrary("knownfolder:{00000000-0000-0000-0000-0000000000AB}");
            Assert.ThrowsAny<Exception>(() => IXVEVO.Helpers.PicturesLibraryLoader.GetPicturesLibrarySubfolders());
        }
    }
}
