namespace hp.BRANEREX.UI.Controls
{
    /// <summary>
    /// expose the top and bottom scroll property for the controllor who uses direct mipulation
    /// </summary>
    internal interface IDirectManipulationPanel
    {
        /// <summary>
        /// This scrolls the content to the start of the panel.
        /// </summary>
        void ScrollToTop();
        /// <summary>
        /// This scrolls the content to the end of the panel.
        /// </summary>
        void ScrollToBottom();
    }
}
