using hp.BRANEREX.UI.Controls;

namespace hp.BRANEREX.UI.Controls
{
    /// <summary>
    /// define the user input type
    /// </summary>
    public enum UserInputType
    {
        /// <summary>
        /// undefined input
        /// </summary>
        Undefined,
        /// <summary>
        /// mouse wheel input
        /// </summary>
        MouseWheel,
        /// <summary>
        /// mouse left button up input
        /// </summary>
        MouseLeftButtonUp,
        /// <summary>
        /// keyboard input
        /// </summary>
        Keyboard,
    }
}
