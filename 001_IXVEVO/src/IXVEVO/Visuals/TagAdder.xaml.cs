using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IXVEVO.Helpers;
using PhotoCanvas.Workers;

namespace IXVEVO.Visuals
{
    /// <summary>
    /// Tags the files of the canvas's selected photos, and shows and removes their tags.
    /// </summary>
    public partial class TagAdder : UserControl
    {
        private readonly ObservableCollection<string> Tags = new ObservableCollection<string>();
        private string[] Files = new string[0];

        public TagAdder()
        {
            InitializeComponent();
            TagList.ItemsSource = Tags;
        }

        /// <summary>
        /// The tag browser, told of each picture tagged here.
        /// </summary>
        public TagSelector TagSelector { get; set; }

        /// <summary>
        /// The files of the selected photos.
        /// </summary>
        public void SetFiles(IEnumerable<string> files)
        {
            Files = files.ToArray();
            AddBtn.IsEnabled = Files.Length > 0;
            if (IsVisible)
            {
                ShowTags();
            }
        }

        private void ShowTags()
        {
            Tags.Clear();
            foreach (string tag in Files.SelectMany(DatabaseUpdateWorker.DBGetAssociatedTags).Distinct())
            {
                Tags.Add(tag);
            }
        }

        private void TagAdder_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                ShowTags();
            }
        }

        private void TagBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                AddBtn_Click(sender, e);
            }
        }

        private void AddBtn_Click(object sender, RoutedEventArgs e)
        {
            // The keywords are stored joined by ';', so a tag can't hold one.
            string tag = TagBox.Text.Replace(";", "").Trim();
            if (tag.Length == 0 || Files.Length == 0)
            {
                return;
            }
            foreach (string file in Files)
            {
                // The file's own keywords: the database follows them only once 002 has seen the change.
                string[] tags = null;
                if (Write(() => tags = ImageTagging.GetTags(file) ?? new string[0]) && !tags.Contains(tag)
                    && Write(() => ImageTagging.AddTag(file, tag)) && TagSelector != null)
                {
                    TagSelector.AddTaggedPicture(tag, file);
                }
            }
            if (!Tags.Contains(tag))
            {
                Tags.Add(tag);
            }
            TagBox.Clear();
        }

        private void RemoveTag_Click(object sender, RoutedEventArgs e)
        {
            string tag = (string)((Button)sender).Content;
            foreach (string file in Files)
            {
                Write(() => ImageTagging.RemoveTag(file, tag));
            }
            Tags.Remove(tag);
        }

        /// <summary>
        /// Writes a file's keywords; a file that is busy, gone or no JPEG is left as it is.
        /// </summary>
        private static bool Write(Action write)
        {
            try
            {
                write();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
