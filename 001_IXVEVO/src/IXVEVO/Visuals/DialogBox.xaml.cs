/*
 * A user control that shows a message with either two response buttons or only the positive one.
 * Clicking a button raises ResultSelected, passing true for the positive button or false for the
 * negative one, and then hides the control itself. The two-argument constructor collapses the
 * negative button, so only a positive answer can come back from that form.
 */
using System.Windows;
using System.Windows.Controls;

namespace IXVEVO.Visuals
{
	/// <summary>
	/// Interaction logic for DialogBox.xaml
	/// </summary>
	public partial class DialogBox : UserControl
	{
        /// <summary>
        /// Opens the DialogBox with a message and options determined by the message constructor:  
        /// 1. Positive or Negative response
        /// 2. Positive response only.
        /// </summary>
        public delegate void ResultSelectedHandler(object sender, bool result);
        public event ResultSelectedHandler ResultSelected;

        /// <summary>
        /// This form fills both button labels through their named text elements and leaves both
        /// buttons visible.
        /// </summary>
        public DialogBox(string message, string positiveResponse, string negativeResponse)
        {
            this.InitializeComponent();
            this.Message.Text = message;
            this.PositiveText.Text = positiveResponse;
            this.NegativeText.Text = negativeResponse;
        }

        public DialogBox(string message, string positiveResponse)
        {
            this.InitializeComponent();
            this.Message.Text = message;
            ((TextBlock)this.PositiveBtn.Content).Text = positiveResponse;
            this.NegativeBtn.Visibility = Visibility.Collapsed;
        }

        private void PositiveBtn_Click(object sender, RoutedEventArgs e)
        {
            // Handlers run before the control collapses; with no subscribers, a click only hides
            // the box.
            if (this.ResultSelected != null)
            {
                ResultSelected(this, true);
            }
            this.Visibility = Visibility.Collapsed;
        }

        private void NegativeBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.ResultSelected != null)
            {
                ResultSelected(this, false);
            }
            this.Visibility = Visibility.Collapsed;
        }
    }
}
