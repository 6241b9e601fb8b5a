using System.Windows;
using System.Windows.Media;

namespace IXVEVO.TouchSmart.Library.SCHelpers
{
    /// <summary>
    /// The state and the two contact points of one touch message. Equal touches compare equal, so
    /// the SmartCenter can drop a repeated one.
    /// </summary>
    public class TouchClass
    {
        public TouchClass()
        {
        }

        public TouchClass(TouchState state, Point firstPoint, Point secondPoint)
        {
            State = state;
            FirstPoint = firstPoint;
            SecondPoint = secondPoint;
        }

        public TouchState State { get; private set; }
        public Point FirstPoint { get; private set; }
        public Point SecondPoint { get; private set; }

        public override bool Equals(object obj)
        {
            TouchClass other = obj as TouchClass;
            return other != null && State == other.State && FirstPoint == other.FirstPoint && SecondPoint == other.SecondPoint;
        }

        public override int GetHashCode()
        {
            return State.GetHashCode() ^ FirstPoint.GetHashCode() ^ SecondPoint.GetHashCode();
        }
    }

    /// <summary>
    /// The user's theme as the SmartCenter reads it from Theme.xml; Valid only when it was read
    /// whole.
    /// </summary>
    public class ThemeClass
    {
        public ThemeClass()
        {
            BackgroundPicturePath = string.Empty;
        }

        public Color PrimaryForegroundColor { get; set; }
        public Color PrimaryBackgroundColor { get; set; }
        public Color SecondaryForegroundColor { get; set; }
        public Color SecondaryBackgroundColor { get; set; }
        public string BackgroundPicturePath { get; set; }
        public bool Valid { get; set; }

        public override bool Equals(object obj)
        {
            ThemeClass other = obj as ThemeClass;
            return other != null && Valid == other.Valid &&
                PrimaryForegroundColor == other.PrimaryForegroundColor &&
                PrimaryBackgroundColor == other.PrimaryBackgroundColor &&
                SecondaryForegroundColor == other.SecondaryForegroundColor &&
                SecondaryBackgroundColor == other.SecondaryBackgroundColor &&
                BackgroundPicturePath == other.BackgroundPicturePath;
        }

        public override int GetHashCode()
        {
            return PrimaryForegroundColor.GetHashCode() ^ PrimaryBackgroundColor.GetHashCode() ^
                SecondaryForegroundColor.GetHashCode() ^ SecondaryBackgroundColor.GetHashCode() ^
                (BackgroundPicturePath ?? string.Empty).GetHashCode() ^ Valid.GetHashCode();
        }
    }

    /// <summary>
    /// The layout the SmartCenter derived from the window's size; Valid once one was derived.
    /// </summary>
    public class LayoutClass
    {
        public LayoutState State { get; set; }
        public bool Valid { get; set; }

        public override bool Equals(object obj)
        {
            LayoutClass other = obj as LayoutClass;
            return other != null && State == other.State && Valid == other.Valid;
        }

        public override int GetHashCode()
        {
            return State.GetHashCode() ^ Valid.GetHashCode();
        }
    }
}
