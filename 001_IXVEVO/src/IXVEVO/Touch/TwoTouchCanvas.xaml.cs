/*
 * Hosts movable controls on an inner canvas and turns mouse input and two-finger touch input into
 * selection, dragging, zooming, rotating, panning and lasso selection. Touch events come from the
 * listener created in the constructor. Each handler finds the control under a finger with
 * FindManipulableParent, then changes either that one control or every member of SelectedControls.
 * The mouse handlers build the lasso as a path geometry in Lasso.Data, and the touch-up handler
 * turns a finished lasso into a selection. SelectedControls, MaxZIndex and Lasso.Data are shared
 * by all handlers, and selection changes are reported through SelectionChanged. After all touches
 * end, a background thread brings the controls back from virtualization one by one through the
 * dispatcher.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using IXVEVO.Helpers;
using System.Threading;
using System.Windows.Ink;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace IXVEVO.Touch
{
    /// <summary>
    /// A canvas that allows images to be manipulated
    /// in a multi-touch way
    /// </summary>
    public partial class TwoTouchCanvas : UserControl
    {
        public const int MOVE_WAIT_TIME = 200;
        public const int MAX_DIST = 25;
        public const int STACK_HIGHLIGHT_WIDTH = 40;
        public const int BORDER_THICKNESS = 5;
        /// <summary>
        /// Number of selected controls left unvirtualized when a selected control is touched. The
        /// first Count − 8 entries of SelectedControls are virtualized, so with 10 selected,
        /// indices 0 and 1 are virtualized.
        /// </summary>
        public const int NUM_IMAGES_UNVIRTUALIZED = 8;

        /// <summary>
        /// TouchEvent listener used to track touch events.
        /// </summary>
        public TouchEventListener Gestures;
        /// <summary>
        /// Background thread started when all fingers lift. It unvirtualizes the canvas children
        /// one at a time. A touch-down on a selected control, or a later touch-up, aborts it before
        /// new work starts.
        /// </summary>
        private Thread VirtualizationThread;

        /// <summary>
        /// Controls currently selected on the canvas.
        /// </summary>
        public ArrayList SelectedControls;

        /// <summary>
        /// Constructor for TwoTouchCanvas.
        /// </summary>
        public TwoTouchCanvas()
        {
            this.InitializeComponent();

            // The list is created before the reset and before any handler is attached, and it is
            // only ever replaced by a new list, so handlers can use it without a null check.
            this.SelectedControls = new ArrayList();
            this.ResetSelectedControls();

            // The listener is built around this control, and its six gesture events are routed to
            // the handlers below.
            Gestures = new TouchEventListener(this);
            Gestures.TouchRotated += new TouchRotateDelegate(Gestures_TwoTouchRotated);
            Gestures.TouchZoomed += new TouchZoomDelegate(Gestures_TwoTouchZoomed);
            Gestures.TouchMove += new TouchMoveDelegate(Gestures_TouchMove);
            Gestures.TouchUp += new TouchUpDelegate(Gestures_TouchUp);
            Gestures.TouchDown += new TouchDownDelegate(Gestures_TwoTouchDown);
            Gestures.TouchPanned += new TouchPanDelegate(Gestures_TwoTouchPanned);
        }

        /// <summary>
        /// Gets the width of the canvas.
        /// </summary>
        public double CanvasWidth
        {
            get
            {
                // CanvasLeft is never above 0 and CanvasRight is never below ActualWidth, so this
                // is the span from the leftmost edge to the rightmost edge. Controls at X = −50
                // and reaching 900 on an 800-wide canvas give 50 + 900 = 950.
                return Math.Abs(this.CanvasLeft) + Math.Abs(this.CanvasRight);
            }
        }

        /// <summary>
        /// Gets the height of the canvas.
        /// </summary>
        public double CanvasHeight
        {
            get
            {
                // Works like CanvasWidth on the vertical axis: CanvasTop is at most 0 and
                // CanvasBottom is at least ActualHeight.
                return Math.Abs(this.CanvasTop) + Math.Abs(this.CanvasBottom);
            }
        }

        /// <summary>
        /// Gets the left point on canvas.
        /// </summary>
        public double CanvasLeft
        {
            get
            {
                // Starting at 0 keeps the visible left edge as a floor, so only controls pushed to
                // a negative X lower the result. These bounds use X and ActualWidth, not the
                // scaled values.
                double max = 0;

                // Every child of TouchCanvas is cast to ManipulableControl here and in the other
                // loops over Children, so a child of any other type throws InvalidCastException.
                foreach (ManipulableControl ctrl in TouchCanvas.Children)
                {
                    max = Math.Min(max, ctrl.X);
                }

                return max;
            }
        }

        /// <summary>
        /// Gets the right point on the canvas.
        /// </summary>
        public double CanvasRight
        {
            get
            {
                // Starting at the control's own width means the result is never smaller than the
                // visible area.
                double max = this.ActualWidth;

                foreach (ManipulableControl ctrl in TouchCanvas.Children)
                {
                    max = Math.Max(max, ctrl.X + ctrl.ActualWidth);
                }

                return max;
            }
        }

        /// <summary>
        /// Gets the top point on the canvas.
        /// </summary>
        public double CanvasTop
        {
            get
            {
                double max = 0;

                foreach (ManipulableControl ctrl in TouchCanvas.Children)
                {
                    max = Math.Min(max, ctrl.Y);
                }

                return max;
            }
        }

        /// <summary>
        /// Gets the bottom point on the canvas.
        /// </summary>
        public double CanvasBottom
        {
            get
            {
                double max = this.ActualHeight;

                foreach (ManipulableControl ctrl in TouchCanvas.Children)
                {
                    max = Math.Max(max, ctrl.Y + ctrl.ActualHeight);
                }

                return max;
            }
        }

        #region Standard Events
        #region SelectionChanged

        /// <summary>
        /// Routed event identity carried in the SelectionChangedEventArgs this class builds. Each
        /// report is raised directly on SelectionChanged subscribers.
        /// </summary>
        public static readonly RoutedEvent SelectionEvent = EventManager.RegisterRoutedEvent("Selection",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TwoTouchCanvas));

        public event SelectionChangedEventHandler SelectionChanged;

        #endregion

        #region MouseDown

        /// <summary>
        /// Handles clicks on the canvas and, through AddControl, on each control. A click on the
        /// canvas itself clears the selection. A click on an unselected control makes that control
        /// the only selection. A click on an already selected control keeps the whole group.
        /// </summary>
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Lasso.Data = null;

            if (sender == this)
            {
                this.ResetSelectedControls();
            }
            else if (!this.SelectedControls.Contains(sender))
            {
                this.ResetSelectedControls();
                this.SelectControl((ManipulableControl)sender);
            }

            // With nothing selected, the press starts a lasso: a path figure anchored at the
            // pointer, kept invisible at opacity 0 until the pointer moves.
            if (this.SelectedControls.Count == 0)
            {
                PathFigure pf = new PathFigure();
                pf.StartPoint = e.GetPosition(this);
                pf.Segments = new PathSegmentCollection();

                PathFigureCollection pfc = new PathFigureCollection();
                pfc.Add(pf);

                PathGeometry pg = new PathGeometry();
                pg.Figures = pfc;

                Lasso.Opacity = 0;
                Lasso.Data = pg;
            }

            // Marking the bubbling event as handled keeps it from reaching handlers further up
            // that do not ask for handled events.
            e.Handled = true;
        }

        #endregion

        #region MouseMove

        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            // Only an open lasso grows, which is one started on mouse-down with an empty
            // selection. Each move adds a straight segment to its single figure and shows the
            // lasso at 0.8 opacity.
            if (Lasso.Data != null)
            {
                LineSegment ls = new LineSegment();
                ls.Point = e.GetPosition(this);
                ((PathGeometry)Lasso.Data).Figures[0].Segments.Add(ls);

                Lasso.Opacity = 0.8;
            }
        }

        #endregion

        #region MouseDoubleClick

        /// <summary>
        /// The earlier selection loses its frames before the list is replaced.
        /// </summary>
        private void Control_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.ResetSelectedControls();
            this.SelectedControls = new ArrayList();
            this.SelectStack((ManipulableControl)sender);
        }

        #endregion
        #endregion

        #region Touch Events
        #region TouchDown

        /// <summary>
        /// Brings each touched control to the front, and makes a touched unselected control the
        /// only selection.
        /// </summary>
        void Gestures_TwoTouchDown(object sender, TouchDownEventArgs e)
        {
            ManipulableControl mc = FindManipulableParent(e.SenderPoint.SourceElement);

            if (mc != null && !SelectedControls.Contains(mc))
            {
                ResetSelectedControls();
                SelectControl(mc);
            }

            // Touching a selected control aborts any running unvirtualize pass and virtualizes all
            // but the last NUM_IMAGES_UNVIRTUALIZED selected controls. With 3 selected, the loop
            // bound is negative and nothing is virtualized.
            if (mc != null && SelectedControls.Contains(mc))
            {
                if (VirtualizationThread != null && VirtualizationThread.IsAlive)
                {
                    VirtualizationThread.Abort();
                }

                for (int i = 0; i < SelectedControls.Count - NUM_IMAGES_UNVIRTUALIZED; i++)
                {
                    ((ManipulableControl)SelectedControls[i]).Virtualize();
                }
            }

            // A second finger down discards any lasso in progress, so the following touch-up takes
            // the momentum path instead of lasso selection.
            if (e.FirstPoint.IsDown && e.SecondPoint.IsDown)
            {
                Lasso.Data = null;
            }

            // Each finger that is down lifts the control under it to a new highest Z. MaxZIndex
            // only grows.
            if (e.FirstPoint.IsDown)
            {
                if ((mc = FindManipulableParent(e.FirstPoint.SourceElement)) != null)
                {
                    MaxZIndex++;
                    mc.Z = MaxZIndex;
                }
            }

            if (e.SecondPoint.IsDown)
            {
                if ((mc = FindManipulableParent(e.SecondPoint.SourceElement)) != null)
                {
                    MaxZIndex++;
                    mc.Z = MaxZIndex;
                }
            }
        }

        #endregion

        #region TouchMove

        /// <summary>
        /// Two cases. If both fingers are on the same element, several controls are selected, or
        /// only one finger is down, the whole selection follows the gesture's position change.
        /// Otherwise two fingers on two different items each drag their own item.
        /// </summary>
        void Gestures_TouchMove(object sender, TouchMoveEventArgs e)
        {
            ManipulableControl mc;

            if (e.FirstPoint.SourceElement == e.SecondPoint.SourceElement || this.SelectedControls.Count > 1 || !e.FirstPoint.IsDown || !e.SecondPoint.IsDown)
            {
                // The control under the active finger joins the selection first, so it always
                // moves with the group. SelectControl does nothing for a control already selected.
                if (e.FirstPoint.IsDown)
                {
                    if ((mc = FindManipulableParent(e.FirstPoint.SourceElement)) != null)
                    {
                        SelectControl(mc);
                    }
                }
                else if (e.SecondPoint.IsDown)
                {
                    if ((mc = FindManipulableParent(e.SecondPoint.SourceElement)) != null)
                    {
                        SelectControl(mc);
                    }
                }

                // Moves change the scaled coordinates, while the pan handler shifts X and Y.
                foreach (ManipulableControl ctrl in this.SelectedControls)
                {
                    ctrl.ScaledX += e.PositionChanged.X;
                    ctrl.ScaledY += e.PositionChanged.Y;
                }
            }
            else
            {
                // Only the finger that moved has changed, so only its item moves. It may rest
                // outside any item; the lookup then returns null and that move is skipped.
                try
                {
                    mc = FindManipulableParent(e.SenderPoint.SourceElement);
                    mc.ScaledX += e.SenderPoint.PositionChanged.X;
                    mc.ScaledY += e.SenderPoint.PositionChanged.Y;
                }
                catch
                {
                    // Ignore exception
                }
            }
        }

        #endregion

        #region TouchUp

        /// <summary>
        /// On lift, this either gives momentum to what was being moved or, when a lasso is open,
        /// finishes the lasso selection. In both cases, once no finger is down, it starts the
        /// unvirtualize thread.
        /// </summary>
        void Gestures_TouchUp(object sender, TouchUpEventArgs e)
        {
            ManipulableControl mc;
            if (Lasso.Data == null)
            {
                // Group gestures and same-element gestures give every selected control the
                // gesture's angle and movement. Otherwise only the control under the lifting
                // finger gets its own last position change, with angle 0. The canvas's actual size
                // is passed with each call.
                if (e.FirstPoint.SourceElement == e.SecondPoint.SourceElement || this.SelectedControls.Count > 1)
                {
                    foreach (ManipulableControl ctrl in this.SelectedControls)
                    {
                        ctrl.CreateMomentum(e.Momentum.Angle, e.Momentum.Movement, new Point(this.ActualWidth, this.ActualHeight));
                    }
                }
                else if ((mc = FindManipulableParent(e.SenderPoint.SourceElement)) != null)
                {
                    mc.CreateMomentum(0, e.SenderPoint.PositionChanged, new Point(this.ActualWidth, this.ActualHeight));
                }
            }
            else
            {
                Point p;

                foreach (ManipulableControl ctrl in this.TouchCanvas.Children)
                {
                    // A control is caught when its scaled centre lies inside the lasso's filled
                    // area, within a tolerance of half its shorter scaled side. A 200 × 100
                    // control has centre (ScaledX + 100, ScaledY + 50) and tolerance 50.
                    p = new Point(ctrl.ScaledX + (ctrl.ScaledWidth / 2), ctrl.ScaledY + (ctrl.ScaledHeight / 2));
                    if (Lasso.Data.FillContains(p, Math.Min(ctrl.ScaledHeight / 2, ctrl.ScaledWidth / 2), ToleranceType.Absolute))
                    {
                        SelectControl(ctrl);
                    }
                }

                if (SelectionChanged != null)
                {
                    // Raised once after the whole lasso pass. Each SelectControl call above has
                    // already reported its own addition.
                    SelectionChanged(this, new SelectionChangedEventArgs(TwoTouchCanvas.SelectionEvent, new ArrayList(), this.SelectedControls));
                }

                // Closing the lasso makes the next touch-up a momentum pass again.
                Lasso.Data = null;
            }

            // Captured before the thread starts. The thread compares it with the live child count
            // to detect controls being added or removed.
            int count = this.TouchCanvas.Children.Count;
            if (!e.FirstPoint.IsDown && !e.SecondPoint.IsDown)
            {
                if (VirtualizationThread != null && VirtualizationThread.IsAlive)
                {
                    VirtualizationThread.Abort();
                }

                // Each step runs on the UI thread through Dispatcher.Invoke, because WPF elements
                // can only be used there. Between steps the thread sleeps 2 ms per child, so 50
                // children give 100 ms pauses and about 5 seconds for a full pass.
                VirtualizationThread = new Thread(delegate()
                    {
                        for (int i = 0; i < count; i++)
                        {
                            this.Dispatcher.Invoke((ThreadStart)delegate()
                            {
                                // If the number of children changed since the pass began, the
                                // indices no longer line up, so the pass restarts from the first
                                // child with the new count.
                                if (this.TouchCanvas.Children.Count == count && this.TouchCanvas.Children.Count > i)
                                {
                                    ((ManipulableControl)this.TouchCanvas.Children[i]).UnVirtualize();
                                }
                                else
                                {
                                    // The loop's increment brings this to 0, the first child.
                                    i = -1;
                                    count = this.TouchCanvas.Children.Count;
                                }
                            });

                            Thread.Sleep(count * 2);
                        }
                    });
                VirtualizationThread.Start();
            }
        }

        #endregion

        #region TouchZoomed

        void Gestures_TwoTouchZoomed(object sender, TouchZoomEventArgs e)
        {
            // Zoom applies only to one item held by both fingers, or to a multi-selection. Two
            // fingers on two different items are left to TouchMove's separate drags.
            if (e.FirstPoint.SourceElement == e.SecondPoint.SourceElement || this.SelectedControls.Count > 1)
            {
                foreach (ManipulableControl ctrl in this.SelectedControls)
                {
                    // The scale change is added to each control's Scale, not multiplied.
                    ctrl.Scale += e.ScaleChanged;
                }
            }
        }

        #endregion

        #region TouchRotate

        void Gestures_TwoTouchRotated(object sender, TouchRotateEventArgs e)
        {
            // Uses the same rule as zooming. The angle change is added to each selected control's
            // Angle.
            if (e.FirstPoint.SourceElement == e.SecondPoint.SourceElement || this.SelectedControls.Count > 1)
            {
                foreach (ManipulableControl ctrl in this.SelectedControls)
                {
                    ctrl.Angle += e.AngleChanged;
                }
            }
        }

        #endregion

        #region TouchPan

        /// <summary>
        /// Handles two-point translation on the TwoTouchCanvas. Pans the canvas by
        /// moving every control on it.
        /// </summary>
        /// <param name="sender">Object that raises the event.</param>
        /// <param name="e">Event arguments for the event being raised.</param>
        public void Gestures_TwoTouchPanned(object sender, TouchPanEventArgs e)
        {
            // Pans only when both fingers share one source and nothing is selected. Every control
            // shifts by the same X and Y change, and any lasso started by the first finger is
            // dropped.
            if (e.FirstPoint.SourceElement == e.SecondPoint.SourceElement && this.SelectedControls.Count == 0)
            {
                Lasso.Data = null;

                foreach (ManipulableControl ctrl in this.TouchCanvas.Children)
                {
                    ctrl.X = ctrl.X + e.PositionChanged.X;
                    ctrl.Y += e.PositionChanged.Y;
                }
            }
        }

        #endregion
        #endregion

        #region Content Methods
        #region AddControl
        /// <summary>
        /// Each control gets a push of 0 to 24 units on each axis, with a random sign on each, and
        /// an angle value from 0 to 29. It is then placed at the given point. The momentum is
        /// created before the control joins the canvas.
        /// </summary>
        public void AddControlsAroundPoint(ArrayList ctrlList, Point point)
        {
            int x, y;
            int count = 1;
            Random rand;
            double t;

            foreach (ManipulableControl ctrl in ctrlList)
            {
                // The seed combines the clock with count, which is multiplied by 67 for each
                // control. Controls added within one clock tick therefore get different random
                // sequences.
                rand = new Random((int)(DateTime.Now.Ticks * count));
                x = rand.Next(MAX_DIST);
                if (rand.Next(2) > 0)
                    x = -x;
                y = rand.Next(MAX_DIST);
                if (rand.Next(2) > 0)
                    y = -y;
                t = rand.Next(30);
                ctrl.CreateMomentum(t, new Point(x, y), new Point(this.ActualWidth, this.ActualHeight));
                this.AddControl(ctrl, new Point(point.X, point.Y));

                count *= 67;
            }
        }

        /// <summary>
        /// Each added control is placed above all others, and its mouse-down and double-click
        /// events are wired to this canvas's selection handlers.
        /// </summary>
        public void AddControl(ManipulableControl ctrl)
        {
            this.MaxZIndex++;
            ctrl.Z = this.MaxZIndex;
            ctrl.MouseDown += new MouseButtonEventHandler(UserControl_MouseDown);
            ctrl.MouseDoubleClick += new MouseButtonEventHandler(Control_MouseDoubleClick);
            this.TouchCanvas.Children.Add(ctrl);
        }

        public void AddControl(ManipulableControl ctrl, Point location)
        {
            // The position is set in unscaled X and Y before the control joins the canvas.
            ctrl.X = location.X;
            ctrl.Y = location.Y;

            this.AddControl(ctrl);
        }
        #endregion

        #region ClearSelectedControls
        /// <summary>
        /// Removes each selected control from the canvas, then clears the selection. The reset's
        /// event lists the removed controls as deselected.
        /// </summary>
        public void ClearSelectedControls()
        {
            foreach(ManipulableControl ctrl in SelectedControls)
            {
                TouchCanvas.Children.Remove(ctrl);
            }

            ResetSelectedControls();
        }
        #endregion

        #region ClearCanvas
        /// <summary>
        /// The reset still clears the frames of the selected controls after they leave the canvas,
        /// and its event reports them as removed.
        /// </summary>
        public void ClearCanvas()
        {
            this.TouchCanvas.Children.Clear();

            ResetSelectedControls();
        }

        #endregion

        #region RemoveControl
        /// <summary>
        /// The event is raised only if the removed control was selected. It carries that control as
        /// the removed item and the remaining selection as the added items.
        /// </summary>
        public void RemoveControl(ManipulableControl ctrl)
        {
            this.TouchCanvas.Children.Remove(ctrl);
            if (this.SelectedControls.Contains(ctrl))
            {
                this.SelectedControls.Remove(ctrl);

                if (SelectionChanged != null)
                {
                    ArrayList removedItems = new ArrayList();
                    removedItems.Add(ctrl);
                    SelectionChanged(this, new SelectionChangedEventArgs(TwoTouchCanvas.SelectionEvent, removedItems, this.SelectedControls));
                }
            }
        }
        #endregion

        #region SelectControl

        /// <summary>
        /// Adding a control brings it to the front and stops its movement, ignoring any exception
        /// from Stop. It then frames the control in white and reports the whole current selection.
        /// A control that is already selected is left unchanged and no event fires.
        /// </summary>
        public void SelectControl(ManipulableControl ctrl)
        {
            if (!this.SelectedControls.Contains(ctrl))
            {
                this.SelectedControls.Add(ctrl);
                this.MaxZIndex++;
                ctrl.Z = this.MaxZIndex;
                try
                {
                    ctrl.Stop();
                }
                catch
                {
                    // Ignore exception
                }
                ctrl.BorderBrush = Brushes.White;
                ctrl.BorderThickness = new Thickness(BORDER_THICKNESS);
                // The negative margin equals the border thickness, so the 5-unit frame grows
                // outward and the content does not shift.
                ctrl.Margin = new Thickness(-1 * BORDER_THICKNESS);

                if (SelectionChanged != null)
                {
                    SelectionChanged(this, new SelectionChangedEventArgs(TwoTouchCanvas.SelectionEvent, new ArrayList(), this.SelectedControls));
                }
            }
        }

        /// <summary>
        /// Selects the control and, recursively, every control whose scaled bounds overlap it or
        /// overlap one already reached, so a chain of overlapping items is picked up as one stack.
        /// Skipping selected controls ends the recursion. SelectionChanged fires for each newly
        /// selected control and again at the end of each recursion level.
        /// </summary>
        public void SelectStack(ManipulableControl ctrl)
        {
            this.SelectControl(ctrl);

            Rect r1 = new Rect(ctrl.ScaledX, ctrl.ScaledY, ctrl.ScaledWidth, ctrl.ScaledHeight);

            foreach (ManipulableControl c in this.TouchCanvas.Children)
            {
                if (!SelectedControls.Contains(c))
                {
                    Rect r2 = new Rect(c.ScaledX, c.ScaledY, c.ScaledWidth, c.ScaledHeight);
                    if (r1.IntersectsWith(r2))
                    {
                        SelectStack(c);
                    }
                }
            }

            if (SelectionChanged != null)
            {
                SelectionChanged(this, new SelectionChangedEventArgs(TwoTouchCanvas.SelectionEvent, new ArrayList(), this.SelectedControls));
            }
        }

        public void ResetSelectedControls()
        {
            // The items deselected are reported, so they are copied before the list is cleared.
            ArrayList removedItems = new ArrayList(this.SelectedControls ?? new ArrayList());
            // Frames are removed only from controls in the list, and the event fires even when
            // nothing was selected.
            if (this.SelectedControls != null && this.SelectedControls.Count > 0)
            {
                foreach (ManipulableControl control in this.SelectedControls)
                {
                    control.BorderThickness = new Thickness(0);
                    control.Margin = new Thickness(0);
                }

                this.SelectedControls.Clear();
            }

            if (SelectionChanged != null)
            {
                SelectionChanged(this, new SelectionChangedEventArgs(TwoTouchCanvas.SelectionEvent, removedItems, new ArrayList()));
            }
        }

        #endregion
        #endregion

        #region Helper Methods
        /// <summary>
        /// Finds the nearest manimpulable parent to the child object.
        /// </summary>
        /// <param name="child">Child that serves as the starting point</param>
        /// <returns>Returns the first manimpulable parent found.</returns>
        public ManipulableControl FindManipulableParent(FrameworkElement child)
        {
            // Walks up the logical Parent chain. It returns null at this canvas, or at a parent
            // that is not a FrameworkElement, so a touch outside every control gives null.
            while (child != null)
            {
                if (child is ManipulableControl)
                    return (ManipulableControl)child;
                else if (child == this)
                    return null;
                else
                    child = child.Parent is FrameworkElement ? (FrameworkElement)child.Parent : null;
            }

            return null;
        }

        /// <summary>
        /// Find the distance between two points.
        /// </summary>
        /// <param name="a">One point.</param>
        /// <param name="b">Another point.</param>
        /// <returns>Returns the distance between two points.</returns>
        private static double FindDistance(Point a, Point b)
        {
            return Math.Sqrt(Math.Pow(b.X - a.X, 2) + Math.Pow(b.Y - a.Y, 2));
        }

        /// <summary>
        /// Find the angle, in Radians, between two points.
        /// </summary>
        /// <param name="a">One point.</param>
        /// <param name="b">Another point.</param>
        /// <returns>Returns the angle, in Radians, between two points.</returns>
        private static double FindAngleBetween(Point a, Point b)
        {
            if (a.Y > b.Y && a.Y != b.Y)
                return Math.Atan((b.X - a.X) / (b.Y - a.Y));
            else if (a.Y != b.Y)
                return Math.Atan((a.X - b.X) / (a.Y - b.Y));
            else
                return 0;
        }

        /// <summary>
        /// Find the midpoint between two points.
        /// </summary>
        /// <param name="a">One point.</param>
        /// <param name="b">Another point.</param>
        /// <returns>Returns the midpoint between two points.</returns>
        private static Point FindMidpointBetween(Point a, Point b)
        {
            return new Point((a.X + b.X) / 2, (a.Y + b.Y) / 2);
        }
        #endregion

        /// <summary>
        /// Integer containing the maximum Z position of the items in the TouchCanvas
        /// </summary>
        public int MaxZIndex = 1;
    }
}
