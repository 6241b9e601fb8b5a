using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace IXVEVO.Helpers
{
    /// <summary>
    /// Turns an element's mouse and stylus (touch) input into at most two contacts. One contact
    /// raises TouchDown, TouchMove and TouchUp; with two down, each move also raises TouchZoomed
    /// (distance), TouchRotated (angle) and TouchPanned (midpoint).
    /// </summary>
    public class TouchEventListener
    {
        private const int MOUSE_DEVICE = -1;
        // A release this long after the last move hands on no momentum.
        private static readonly TimeSpan MOMENTUM_WINDOW = TimeSpan.FromMilliseconds(100);

        private readonly UIElement Target;
        private readonly ContactPoint[] Contacts = { new ContactPoint(), new ContactPoint() };
        private readonly Dictionary<int, ContactPoint> Devices = new Dictionary<int, ContactPoint>();
        private DateTime LastMove;
        private double LastAngleChanged;

        public event TouchDownDelegate TouchDown;
        public event TouchUpDelegate TouchUp;
        public event TouchMoveDelegate TouchMove;
        public event TouchPanDelegate TouchPanned;
        public event TouchRotateDelegate TouchRotated;
        public event TouchZoomDelegate TouchZoomed;

        public TouchEventListener(UIElement target)
        {
            Target = target;
            // Handled events too: the canvas and its items mark their mouse downs handled.
            target.AddHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(Target_MouseDown), true);
            target.AddHandler(UIElement.MouseMoveEvent, new MouseEventHandler(Target_MouseMove), true);
            target.AddHandler(UIElement.MouseUpEvent, new MouseButtonEventHandler(Target_MouseUp), true);
            target.AddHandler(UIElement.StylusDownEvent, new StylusDownEventHandler(Target_StylusDown), true);
            target.AddHandler(UIElement.StylusMoveEvent, new StylusEventHandler(Target_StylusMove), true);
            target.AddHandler(UIElement.StylusUpEvent, new StylusEventHandler(Target_StylusUp), true);
        }

        #region Input
        // Mouse events promoted from a stylus or a finger carry its StylusDevice; the stylus
        // handlers already took those.
        private void Target_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.StylusDevice == null && e.ChangedButton == MouseButton.Left)
            {
                Target.CaptureMouse();
                Down(MOUSE_DEVICE, e.GetPosition(Target));
            }
        }

        private void Target_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.StylusDevice == null)
            {
                Move(MOUSE_DEVICE, e.GetPosition(Target));
            }
        }

        private void Target_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.StylusDevice == null && e.ChangedButton == MouseButton.Left)
            {
                Up(MOUSE_DEVICE, e.GetPosition(Target));
                Target.ReleaseMouseCapture();
            }
        }

        private void Target_StylusDown(object sender, StylusDownEventArgs e)
        {
            // Captured, as the mouse is, so a lift over another element still ends the contact.
            // The capture goes to the element under the contact, inside the target: its moves and
            // lift still bubble here, and the mouse down promoted from it still reaches it.
            e.StylusDevice.Capture((IInputElement)e.OriginalSource);
            Down(e.StylusDevice.Id, e.GetPosition(Target));
        }

        private void Target_StylusMove(object sender, StylusEventArgs e)
        {
            Move(e.StylusDevice.Id, e.GetPosition(Target));
        }

        private void Target_StylusUp(object sender, StylusEventArgs e)
        {
            Up(e.StylusDevice.Id, e.GetPosition(Target));
            e.StylusDevice.Capture(null);
        }
        #endregion

        #region Contacts
        private void Down(int device, Point position)
        {
            ContactPoint contact = Array.Find(Contacts, c => !c.IsDown);
            if (contact == null || Devices.ContainsKey(device))
            {
                return;
            }
            Devices[device] = contact;
            contact.IsDown = true;
            contact.Position = position;
            contact.PositionChanged = new Point();
            contact.SourceElement = HitTest(position);
            LastMove = DateTime.Now;
            LastAngleChanged = 0;

            if (TouchDown != null)
            {
                TouchDown(this, Fill(new TouchDownEventArgs(), contact, new Point()));
            }
        }

        private void Move(int device, Point position)
        {
            ContactPoint contact;
            if (!Devices.TryGetValue(device, out contact) || contact.Position == position)
            {
                return;
            }
            Point previous = contact.Position;
            contact.PositionChanged = new Point(position.X - previous.X, position.Y - previous.Y);
            contact.Position = position;
            LastMove = DateTime.Now;

            ContactPoint other = contact == Contacts[0] ? Contacts[1] : Contacts[0];
            if (!other.IsDown)
            {
                if (TouchMove != null)
                {
                    TouchMove(this, Fill(new TouchMoveEventArgs(), contact, contact.PositionChanged));
                }
                return;
            }

            // The other contact stood still, so the midpoint moved half as far as this one.
            Point panned = new Point(contact.PositionChanged.X / 2, contact.PositionChanged.Y / 2);
            if (TouchMove != null)
            {
                TouchMove(this, Fill(new TouchMoveEventArgs(), contact, panned));
            }

            double before = FindDistance(previous, other.Position);
            if (TouchZoomed != null && before > 0)
            {
                TouchZoomEventArgs zoom = Fill(new TouchZoomEventArgs(), contact, panned);
                zoom.ScaleChanged = FindDistance(position, other.Position) / before - 1;
                TouchZoomed(this, zoom);
            }

            LastAngleChanged = FindAngleChange(other.Position, previous, position);
            if (TouchRotated != null)
            {
                TouchRotateEventArgs rotate = Fill(new TouchRotateEventArgs(), contact, panned);
                rotate.AngleChanged = LastAngleChanged;
                TouchRotated(this, rotate);
            }

            if (TouchPanned != null)
            {
                TouchPanned(this, Fill(new TouchPanEventArgs(), contact, panned));
            }
        }

        private void Up(int device, Point position)
        {
            ContactPoint contact;
            if (!Devices.TryGetValue(device, out contact))
            {
                return;
            }
            Move(device, position);
            Devices.Remove(device);
            contact.IsDown = false;
            if (DateTime.Now - LastMove > MOMENTUM_WINDOW)
            {
                // The contact rested before it lifted, so nothing slides on.
                contact.PositionChanged = new Point();
                LastAngleChanged = 0;
            }

            TouchUpEventArgs up = Fill(new TouchUpEventArgs(), contact, contact.PositionChanged);
            up.Momentum = new TouchMomentum { Movement = contact.PositionChanged, Angle = LastAngleChanged };
            if (TouchUp != null)
            {
                TouchUp(this, up);
            }
            contact.SourceElement = null;
            contact.PositionChanged = new Point();
        }

        private T Fill<T>(T args, ContactPoint sender, Point positionChanged) where T : TwoTouchEventArgs
        {
            args.SenderPoint = sender;
            args.FirstPoint = Contacts[0];
            args.SecondPoint = Contacts[1];
            args.PositionChanged = positionChanged;
            return args;
        }

        /// <summary>
        /// The framework element nearest to what lies under the point in the target.
        /// </summary>
        private FrameworkElement HitTest(Point position)
        {
            HitTestResult result = VisualTreeHelper.HitTest(Target, position);
            DependencyObject hit = result == null ? null : result.VisualHit;
            while (hit != null && !(hit is FrameworkElement))
            {
                hit = VisualTreeHelper.GetParent(hit);
            }
            return (FrameworkElement)hit;
        }
        #endregion

        #region Geometry
        private static double FindDistance(Point a, Point b)
        {
            return Math.Sqrt(Math.Pow(b.X - a.X, 2) + Math.Pow(b.Y - a.Y, 2));
        }

        /// <summary>
        /// Degrees by which the line from the pivot turned when its end moved, within -180 to 180.
        /// </summary>
        private static double FindAngleChange(Point pivot, Point from, Point to)
        {
            double change = (Math.Atan2(to.Y - pivot.Y, to.X - pivot.X) - Math.Atan2(from.Y - pivot.Y, from.X - pivot.X)) * 180 / Math.PI;
            if (change > 180)
            {
                change -= 360;
            }
            else if (change < -180)
            {
                change += 360;
            }
            return change;
        }
        #endregion
    }
}
