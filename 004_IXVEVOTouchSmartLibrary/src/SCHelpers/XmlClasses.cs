using System;

namespace IXVEVO.TouchSmart.Library.SCHelpers
{
    /// <summary>
    /// The shell's Theme.xml. Colours are in HTML notation (#AARRGGBB); a missing colour stays
    /// empty, which does not convert, so the theme is taken as malformed.
    /// </summary>
    public class Theme
    {
        public string PrimaryForegroundColor = string.Empty;
        public string PrimaryBackgroundColor = string.Empty;
        public string SecondaryForegroundColor = string.Empty;
        public string SecondaryBackgroundColor = string.Empty;
        public string BackgroundPicture;
    }

    /// <summary>
    /// A message that the application leaves for the shell in its Messages folder.
    /// </summary>
    public class Message
    {
        public DateTime Expiration { get; set; }
        public string Icon { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
    }

    /// <summary>
    /// A request that the application leaves for the shell in its Requests folder.
    /// </summary>
    public class Request
    {
        public string Action { get; set; }
    }
}
