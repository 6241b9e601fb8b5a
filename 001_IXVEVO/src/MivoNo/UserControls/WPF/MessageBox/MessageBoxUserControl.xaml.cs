using System;
using System.Windows;
using System.Windows.Controls;

namespace MivoNo.UserControls.WPF.MessageBox
{
    public partial class MessageBoxUserControl : UserControl
    {
        /// <summary>
        /// The event uses direct routing, so only handlers attached to this control receive it.
        /// </summary>
        public static readonly RoutedEvent OkayButtonClickedEvent = EventManager.RegisterRoutedEvent("OkayButtonClicked", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(MessageBoxUserControl));
        public event RoutedEventHandler OkayButtonClicked
        {
            add { AddHandler(OkayButtonClickedEvent, value); }
            remove { RemoveHandler(OkayButtonClickedEvent, value); }
        }

        /// <summary>
        /// This sender is passed back as the event source when OK is pressed. A later Show call
        /// replaces it.
        /// </summary>
        object exceptionSender;
        /// <summary>
        /// Initializes a new instance of the <see cref="MessageBoxUserControl"/> class.
        /// </summary>
        public MessageBoxUserControl()
        {
            InitializeComponent();
            // The OK handler is attached on Loaded and removed on Unloaded, so reloading the
            // control does not add a second handler.
            Loaded += new RoutedEventHandler(this.MessageBoxUserControl_Loaded);
            Unloaded += new RoutedEventHandler(this.MessageBoxUserControl_Unloaded);
        }

        #region event handling

        /// <summary>
        /// Handles the Unloaded event of the MessageBoxUserControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void MessageBoxUserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            SetHandles(false);
        }

        /// <summary>
        /// Handles the Loaded event of the MessageBoxUserControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void MessageBoxUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SetHandles(true);
        }

        /// <summary>
        /// The box is hidden before the event is raised. A handler that calls Show again therefore
        /// keeps the new message visible.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
            // The event source is the sender given to Show, not this control.
            RoutedEventArgs args = new RoutedEventArgs(OkayButtonClickedEvent, exceptionSender);
            RaiseEvent(args);
        }

        #endregion


        /// <summary>
        /// Helper method to set handlers.
        /// </summary>
        /// <param name="setHandles">if set to <c>true</c> [set handles].</param>
        private void SetHandles(bool setHandles)
        {
            // Removal works with a new delegate because delegates with the same target and method
            // are equal.
            if (setHandles)
            {
                btnOk.Click += new RoutedEventHandler(btnOk_Click);
            }
            else
            {
                // This removes the handler that was added when the control loaded.
                btnOk.Click -= new RoutedEventHandler(btnOk_Click);
            }
        }

        #region A Bunch of Show() methods

        /// <summary>
        /// Shows the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="sender">The sender.</param>
        internal void Show(string message, object sender)
        {
            // Each Show overload sets the text, stores the sender, makes the box visible and then
            // sets which buttons appear.
            txtMessage.Text = message;
            this.exceptionSender = sender;
            Visibility = Visibility.Visible;
            SetControlButtonVisibility(false, false);           
        }

        /// <summary>
        /// Shows the specified exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="sender">The sender.</param>
        internal void Show(Exception exception, object sender)
        {
            // Only the exception message is displayed. Neither the stack trace nor inner
            // exceptions are shown.
            txtMessage.Text = exception.Message;
            this.exceptionSender = sender;
            Visibility = Visibility.Visible;
            SetControlButtonVisibility(false, false);            
        }

        /// <summary>
        /// Shows the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="sender">The sender.</param>
        /// <param name="isYesNoDialog">if set to <c>true</c> [is yes no dialog].</param>
        /// <param name="allowNegation">if set to <c>true</c> [allow negation].</param>
        internal void Show(string message, object sender, bool isYesNoDialog, bool allowNegation)
        {
            txtMessage.Text = message;
            this.exceptionSender = sender;
            Visibility = Visibility.Visible;
            SetControlButtonVisibility(isYesNoDialog, allowNegation);          
        }

        /// <summary>
        /// Shows the specified exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="sender">The sender.</param>
        /// <param name="isYesNoDialog">if set to <c>true</c> [is yes no dialog].</param>
        /// <param name="allowNegation">if set to <c>true</c> [allow negation].</param>
        internal void Show(Exception exception, object sender, bool isYesNoDialog, bool allowNegation)
        {
            txtMessage.Text = exception.Message;
            this.exceptionSender = sender;
            Visibility = Visibility.Visible;
            SetControlButtonVisibility(isYesNoDialog, allowNegation);         
        }
        #endregion

        /// <summary>
        /// Sets the control button visibility.
        /// </summary>
        /// <param name="isYesNoDialog">if set to <c>true</c> [is yes no dialog].</param>
        /// <param name="allowNegation">if set to <c>true</c> [allow negation].</param>
        private void SetControlButtonVisibility(bool isYesNoDialog, bool allowNegation)
        {
            // Exactly one layout applies: OK alone, or Yes with an optional No. OK and No share
            // the same grid column and are never shown together.
            if (!isYesNoDialog)
            {               
                btnOk.Visibility = Visibility.Visible;
                btnNo.Visibility = Visibility.Collapsed;
                btnYes.Visibility = Visibility.Collapsed;               
            }
            else
            {               
                btnOk.Visibility = Visibility.Collapsed;
                btnYes.Visibility = Visibility.Visible;
                if (allowNegation)
                    btnNo.Visibility = Visibility.Visible;
                else
                    btnNo.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        private void Close()
        {
            // Hidden keeps the layout space, unlike Collapsed.
            Visibility = Visibility.Hidden;
        }
    }
}
