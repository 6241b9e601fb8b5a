/*
 * Controls when an overlay control and its slide-in panels are shown. The Layout setter decides
 * whether the whole control and its ControlsGrid are visible. It also plays storyboard resources
 * that show or hide the speech-command panel and the tag-adder panel. These panels appear only in
 * ImageEditLayout while SwapBtn is checked, and each one also needs its own toggle button checked.
 * A second group of handlers keeps the TagSelector and FolderSelector toggle buttons mutually
 * exclusive: the checked one is disabled, so the user switches by checking the other. The
 * constructor wires those handlers before it sets the first layout.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Speech.Synthesis;
using System.Speech.Recognition;
using IXVEVO.Helpers;

namespace IXVEVO.Visuals
{
    public partial class TouchCanvasUI : UserControl
    {
        #region Fields



        /// <summary>
        /// Backing value for Layout, which ShowTagAdderAndSpeechHelp and
        /// ShowTagAdderAndSpeechHelpFast read to decide whether panels may be shown.
        /// </summary>
        private TouchSmart.Library.SCHelpers.LayoutState _layout;

        #endregion

        #region Properties

        public TouchSmart.Library.SCHelpers.LayoutState Layout
        {
            get { return _layout; }
            set 
            { 
                // Stored before the switch so that ShowTagAdderAndSpeechHelpFast, which checks
                // Layout, already sees ImageEditLayout when called below.
                _layout = value;

                switch (value)
                {
                    case TouchSmart.Library.SCHelpers.LayoutState.ImageEditLayout:
                        this.Visibility = Visibility.Visible;
                        ControlsGrid.Visibility = Visibility.Visible;
                        // Brings back, through the Fast storyboards, any panel whose button is
                        // still checked from before the layout changed.
                        ShowTagAdderAndSpeechHelpFast();
                        break;
                    case TouchSmart.Library.SCHelpers.LayoutState.ThumbnailPrintLayout:
                        this.Visibility = Visibility.Visible;
                        ControlsGrid.Visibility = Visibility.Collapsed;
                        Storyboard s;
                        // A panel is hidden only if its button is checked. The buttons keep their
                        // checked state here, which lets a later switch to ImageEditLayout show
                        // the same panels again.
                        if (VoiceHelpBtn.IsChecked == true)
                        {
                            s = (Storyboard)this.TryFindResource("FastHideSpeechCommands");
                            if (s != null)
                                s.Begin(this);
                        }

                        if (AddTagsBtn.IsChecked == true)
                        {
                            s = (Storyboard)this.TryFindResource("FastHideTagAdder");
                            if (s != null)
                                s.Begin(this);
                        }
                        break;
                    // Collapses the whole control and leaves the panel storyboards as they are.
                    case TouchSmart.Library.SCHelpers.LayoutState.Invisible:
                        this.Visibility = Visibility.Collapsed;
                        break;
                }
            }
        }
        #endregion

        #region Constructor
        public TouchCanvasUI()
        {
            // Must run first, because the handlers below attach to named elements that it creates.
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(TouchCanvasUI_Loaded);
            TagSelector.ToggleButton.Checked += new RoutedEventHandler(TagSelector_Checked);
            TagSelector.ToggleButton.Unchecked += new RoutedEventHandler(TagSelector_Unchecked);
            TagSelector.ToggleButton.IsEnabled = true;
            TagSelector.ToggleButton.IsChecked = false;

            FolderSelector.ToggleButton.Checked += new RoutedEventHandler(FolderSelector_Checked);
            FolderSelector.ToggleButton.Unchecked += new RoutedEventHandler(FolderSelector_Unchecked);
            // Starting state: FolderSelector is checked and disabled, and TagSelector is enabled
            // and unchecked. This matches the rule kept by the toggle handlers.
            FolderSelector.ToggleButton.IsEnabled = false;
            FolderSelector.ToggleButton.IsChecked = true;

            // Goes through the setter rather than the field, so the initial visibility and panel
            // storyboards are applied.
            Layout = TouchSmart.Library.SCHelpers.LayoutState.ImageEditLayout;
        }
        #endregion

        void TouchCanvasUI_Loaded(object sender, RoutedEventArgs e)
        {
            // ActualWidth is only known after layout, so this runs in Loaded. Both buttons get the
            // larger width; for example, widths 80 and 110 both become 110.
            TagSelector.ToggleButton.Width = FolderSelector.ToggleButton.Width = Math.Max(TagSelector.ToggleButton.ActualWidth, FolderSelector.ToggleButton.ActualWidth);
        }

        #region Grid-State-Toggle Logic

        void FolderSelector_Unchecked(object sender, RoutedEventArgs e)
        {
            // "!IsChecked == true" holds only when TagSelector's IsChecked is false; a null value
            // gives false. If both buttons would be unchecked, this one is checked again, so one
            // selector stays checked.
            if (!TagSelector.ToggleButton.IsChecked == true)
                FolderSelector.ToggleButton.IsChecked = true;
        }
        void TagSelector_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!FolderSelector.ToggleButton.IsChecked == true)
                TagSelector.ToggleButton.IsChecked = true;
        }
        void TagSelector_Checked(object sender, RoutedEventArgs e)
        {
            // Unchecking FolderSelector raises FolderSelector_Unchecked, which leaves it unchecked
            // because TagSelector is already checked. Disabling TagSelector stops the user from
            // unchecking the active selector.
            FolderSelector.ToggleButton.IsChecked = false;
            FolderSelector.ToggleButton.IsEnabled = true;
            TagSelector.ToggleButton.IsEnabled = false;
        }

        void FolderSelector_Checked(object sender, RoutedEventArgs e)
        {
            TagSelector.ToggleButton.IsChecked = false;
            TagSelector.ToggleButton.IsEnabled = true;
            FolderSelector.ToggleButton.IsEnabled = false;
        }

        #endregion

        #region AddTags & SpeechHelp

        private void PanelBtn_Checked(object sender, RoutedEventArgs e)
        {
            ShowTagAdderAndSpeechHelp();
        }

        /// <summary>
        /// FindResource throws if the storyboard key is missing, unlike the TryFindResource lookups
        /// in the other methods.
        /// </summary>
        private void VoiceHelpBtn_Unchecked(object sender, RoutedEventArgs e)
        {
            ((Storyboard)FindResource("FastHideSpeechCommands")).Begin(this);
        }

        private void AddTagsBtn_Unchecked(object sender, RoutedEventArgs e)
        {
            ((Storyboard)FindResource("FastHideTagAdder")).Begin(this);
        }

        private void SwapBtn_Checked(object sender, RoutedEventArgs e)
        {
            ShowTagAdderAndSpeechHelp();
        }

        private void SwapBtn_Unchecked(object sender, RoutedEventArgs e)
        {
            FolderSelector.MainSelector.DeselectItem();
            TagSelector.MainSelector.DeselectItem();

           
        }

        /// <summary>
        /// The null checks let this run even when the named buttons have not been assigned. Each
        /// panel slides in only when SwapBtn is checked, the layout is ImageEditLayout, and that
        /// panel's own button is checked.
        /// </summary>
        private void ShowTagAdderAndSpeechHelp()
        {
            if (SwapBtn != null)
            {
                if (SwapBtn.IsChecked == true && Layout == TouchSmart.Library.SCHelpers.LayoutState.ImageEditLayout)
                {
                    if (VoiceHelpBtn != null)
                    {
                        if (VoiceHelpBtn.IsChecked == true)
                        {
                            Storyboard s = (Storyboard)this.TryFindResource("ShowSpeechCommands");
                            if (s != null)
                                s.Begin(this);
                        }
                    }

                    

                    if (AddTagsBtn != null)
                    {
                        if (AddTagsBtn.IsChecked == true)
                        {
                            Storyboard s = (Storyboard)this.TryFindResource("ShowTagAdder");
                            if (s != null)
                                s.Begin(this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same checks as ShowTagAdderAndSpeechHelp but plays the Fast storyboards. The
        /// Layout setter calls it when entering ImageEditLayout.
        /// </summary>
        private void ShowTagAdderAndSpeechHelpFast()
        {
            if (SwapBtn != null)
            {
                if (SwapBtn.IsChecked == true && Layout == TouchSmart.Library.SCHelpers.LayoutState.ImageEditLayout)
                {
                    if (VoiceHelpBtn != null)
                    {
                        if (VoiceHelpBtn.IsChecked == true)
                        {
                            Storyboard s = (Storyboard)this.TryFindResource("FastShowSpeechCommands");
                            if (s != null)
                                s.Begin(this);
                        }
                    }

                    if (AddTagsBtn != null)
                    {
                        if (AddTagsBtn.IsChecked == true)
                        {
                            Storyboard s = (Storyboard)this.TryFindResource("FastShowTagAdder");
                            if (s != null)
                                s.Begin(this);
                        }
                    }
                }
            }
        }       
        #endregion
    }
}
