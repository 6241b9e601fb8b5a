using System;
using System.Windows;

namespace IXVEVO.Helpers
{
    /// <summary>
    /// One contact (a finger, a stylus or the mouse) followed by the TouchEventListener.
    /// </summary>
    public class ContactPoint
    {
        public bool IsDown { get; internal set; }

        /// <summary>
        /// The element under the contact when it went down.
        /// </summary>
        public FrameworkElement SourceElement { get; internal set; }

        public Point Position { get; internal set; }

        /// <summary>
        /// How far the contact moved since its last event.
        /// </summary>
        public Point PositionChanged { get; internal set; }
    }

    /// <summary>
    /// The speed and spin a release hands on: per step of the canvas's momentum loop.
    /// </summary>
    public class TouchMomentum
    {
        public double Angle { get; internal set; }
        public Point Movement { get; internal set; }
    }

    /// <summary>
    /// What every touch event tells: the contact that raised it, both contacts, and how far the
    /// gesture moved (the contact's own move, or the midpoint's with two contacts down).
    /// </summary>
    public class TwoTouchEventArgs : EventArgs
    {
        public ContactPoint SenderPoint { get; internal set; }
        public ContactPoint FirstPoint { get; internal set; }
        public ContactPoint SecondPoint { get; internal set; }
        public Point PositionChanged { get; internal set; }
    }

    public class TouchDownEventArgs : TwoTouchEventArgs
    {
    }

    public class TouchMoveEventArgs : TwoTouchEventArgs
    {
    }

    public class TouchPanEventArgs : TwoTouchEventArgs
    {
    }

    public class TouchUpEventArgs : TwoTouchEventArgs
    {
        public TouchMomentum Momentum { get; internal set; }
    }

    public class TouchRotateEventArgs : TwoTouchEventArgs
    {
        /// <summary>
        /// Degrees, clockwise.
        /// </summary>
        public double AngleChanged { get; internal set; }
    }

    public class TouchZoomEventArgs : TwoTouchEventArgs
    {
        /// <summary>
        /// The change of the contacts' distance, as a share of the distance before.
        /// </summary>
        public double ScaleChanged { get; internal set; }
    }
}
