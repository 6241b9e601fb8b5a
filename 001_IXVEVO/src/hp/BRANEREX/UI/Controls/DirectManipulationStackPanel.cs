/*
 * Stacks its children along one axis and lets the user drag them with the left mouse button,
 * scrolling by shifting every child by LocationOffset. A press starts a drag and subscribes a
 * per-frame rendering handler. While dragging, each frame moves LocationOffset by the pointer's
 * travel. On release a snapped TargetOffset is chosen. After that, each frame eases LocationOffset
 * toward TargetOffset and pulls it back inside the range from DesiredSize minus the total extent
 * up to 0, then unsubscribes. Measuring sums the children's sizes into _totalItemExtent, and
 * arranging stores each child's stacking position in a private attached property and places the
 * child shifted by the offset. After each arrange, ShowingListBegin and ShowingListEnd report how
 * far the content is scrolled away from each end, and changing SelectedIndex moves TargetOffset so
 * the selected item comes into view.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace hp.BRANEREX.UI.Controls
{
    public class DirectManipulationStackPanel : Panel, IDirectManipulationPanel
    {
        #region Private Fields

        /// <summary>
        /// Holds each child's position along the stack, measured from the content start before
        /// LocationOffset is added. ArrangeOverride writes it. A child with no local value makes
        /// MeasureOverride flag every position for recomputation.
        /// </summary>
        private static readonly DependencyProperty ChildLocationProperty =
            DependencyProperty.RegisterAttached("ChildLocation", typeof(Point), typeof(DirectManipulationStackPanel),
                new FrameworkPropertyMetadata(default(Point)));

        /// <summary>
        /// Largest cross-axis desired size among the counted children, or the available cross size
        /// when StretchContent applies. Every child is arranged with this value as its cross-axis
        /// size.
        /// </summary>
        private double _dimensionExtent = 0.0;
        /// <summary>
        /// Sum of all children's desired sizes along the stacking axis, rebuilt on every measure
        /// pass. Scrolling is kept between DesiredSize minus this value and 0.
        /// </summary>
        private double _totalItemExtent = 0.0;
        /// <summary>
        /// Pointer position at the press, compared with MovementThreshold to decide whether the
        /// press has turned into a drag.
        /// </summary>
        private Point _startPosition;
        /// <summary>
        /// Pointer position in the previous rendered frame. Its difference from the current
        /// position is the per-frame drag distance, and the release handler also uses it for the
        /// fling.
        /// </summary>
        private Point _lastPosition;
        /// <summary>
        /// Last frame's pointer travel along the axis, positive when the pointer moved toward the
        /// start (left or up).
        /// </summary>
        private double _speed = 0;
        /// <summary>
        /// Set once the pointer leaves the threshold box around _startPosition during the current
        /// press. Until then LocationOffset does not follow the pointer.
        /// </summary>
        private bool _moved = false;
        private bool _isDragging;
        /// <summary>
        /// Prevents subscribing the rendering handler twice. Each subscribe and unsubscribe in this
        /// class updates it alongside the event.
        /// </summary>
        private bool _handlerAssigned;
        /// <summary>
        /// Kept as a single delegate instance so that the same handler can later be removed from
        /// CompositionTarget.Rendering.
        /// </summary>
        private EventHandler CompositionTarget_RenderingHandler;
        /// <summary>
        /// When true, the next ArrangeOverride reassigns every child's stored location from its
        /// position in the stacking order, then clears the flag.
        /// </summary>
        private bool _childLocationInvalidated = false;
        #endregion

        #region Dependency Properties

        /// <summary>
        /// Current scroll shift added to every child's stored location along the axis. 0 puts the
        /// first item at the start edge, and negative values move the content toward the start.
        /// Changes re-run arrange.
        /// </summary>
        public static readonly DependencyProperty LocationOffsetProperty =
            DependencyProperty.Register("LocationOffset", typeof(double), typeof(DirectManipulationStackPanel),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsArrange, null));

        /// <summary>
        /// Offset the idle animation eases LocationOffset toward. It does not trigger layout
        /// itself.
        /// </summary>
        public static readonly DependencyProperty TargetOffsetProperty =
            DependencyProperty.Register("TargetOffset", typeof(double), typeof(DirectManipulationStackPanel),
                new FrameworkPropertyMetadata(0.0, null));

        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(DirectManipulationStackPanel),
             new FrameworkPropertyMetadata(Orientation.Vertical, FrameworkPropertyMetadataOptions.AffectsArrange, null));

        /// <summary>
        /// Easing factor. Each idle frame moves LocationOffset by half of Inertia times the gap to
        /// TargetOffset, and by Inertia times any overshoot past the bounds. With the default 0.2,
        /// a 100 pixel gap shrinks by 10 in the first frame.
        /// </summary>
        public static readonly DependencyProperty InertiaProperty =
            DependencyProperty.Register("Inertia", typeof(double), typeof(DirectManipulationStackPanel),
                new FrameworkPropertyMetadata(0.2, FrameworkPropertyMetadataOptions.AffectsArrange, null));

        /// <summary>
        /// When true and the available cross size is finite, every child is arranged with the full
        /// available cross size instead of the largest counted child's.
        /// </summary>
        public static readonly DependencyProperty StretchContentProperty =
            DependencyProperty.Register("StretchContent", typeof(bool), typeof(DirectManipulationStackPanel),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsArrange, null));

        /// <summary>
        /// Pointer travel in pixels, on either axis, needed from the press point before dragging
        /// moves the content.
        /// </summary>
        public static readonly DependencyProperty MovementThresholdProperty =
            DependencyProperty.Register("MovementThreshold", typeof(double), typeof(DirectManipulationStackPanel),
                new FrameworkPropertyMetadata(2.0));

        /// <summary>
        /// When true, a press starts a drag even when the whole content fits.
        /// </summary>
        public static readonly DependencyProperty DragContentWhenFullyVisibleProperty =
            DependencyProperty.Register("DragContentWhenFullyVisible", typeof(bool), typeof(DirectManipulationStackPanel),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsArrange, null));

        /// <summary>
        /// Index of the item to bring into view. -1, the default, requests nothing, and each change
        /// runs OnSelectedIndexChanged.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register("SelectedIndex", typeof(int), typeof(DirectManipulationStackPanel),
                new FrameworkPropertyMetadata(-1, OnSelectedIndexChanged));


        /// <summary>
        /// Value from 0 to 1 set by CheckEdgeBoundaries. It is 0 at LocationOffset 0 or above, or
        /// when all content fits, and rises as the content is scrolled toward the start.
        /// </summary>
        public static readonly DependencyProperty ShowingListBeginProperty =
            DependencyProperty.Register("ShowingListBegin", typeof(double), typeof(DirectManipulationStackPanel),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsArrange, null));

        /// <summary>
        /// Value from 0 to 1 set by CheckEdgeBoundaries. It is 0 at or below the end bound
        /// (DesiredSize minus _totalItemExtent), or when all content fits, and rises as
        /// LocationOffset moves up from that bound.
        /// </summary>
        public static readonly DependencyProperty ShowingListEndProperty =
            DependencyProperty.Register("ShowingListEnd", typeof(double), typeof(DirectManipulationStackPanel),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsArrange, null));

        /// <summary>
        /// Distance over which the edge values climb from 0 to 1, as a fraction of the average item
        /// size when horizontal and of the total extent when vertical.
        /// </summary>
        public static readonly DependencyProperty EdgeItemFadeNumberProperty =
            DependencyProperty.Register("EdgeItemFadeNumber", typeof(double), typeof(DirectManipulationStackPanel),
                new FrameworkPropertyMetadata(0.1, FrameworkPropertyMetadataOptions.AffectsArrange, null));


        public static readonly DependencyProperty DebugInfoProperty =
            DependencyProperty.Register("DebugInfo", typeof(string), typeof(DirectManipulationStackPanel));

        #endregion

        #region Properties

        public double LocationOffset
        {
            get { return (double)GetValue(LocationOffsetProperty); }
            set { SetValue(LocationOffsetProperty, value); }
        }

        public double TargetOffset
        {
            get { return (double)GetValue(TargetOffsetProperty); }
            set { SetValue(TargetOffsetProperty, value); }
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public double Inertia
        {
            get { return (double)GetValue(InertiaProperty); }
            set { SetValue(InertiaProperty, value); }
        }

        public bool StretchContent
        {
            get { return (bool)GetValue(StretchContentProperty); }
            set { SetValue(StretchContentProperty, value); }
        }

        public double MovementThreshold
        {
            get { return (double)GetValue(MovementThresholdProperty); }
            set { SetValue(MovementThresholdProperty, value); }
        }

        public bool DragContentWhenFullyVisible
        {
            get { return (bool)GetValue(DragContentWhenFullyVisibleProperty); }
            set { SetValue(DragContentWhenFullyVisibleProperty, value); }
        }


        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        /// <summary>
        /// Adjusts TargetOffset rather than LocationOffset, so the item glides into view through
        /// the rendering handler instead of jumping there.
        /// </summary>
        private static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Stays 0 unless the last child has not been measured yet. In that case it takes that
            // child's extent, so the overflow check below counts the child.
            double desiredTargetOffset = 0;
            DirectManipulationStackPanel dmsp = d as DirectManipulationStackPanel;
            // Does nothing when there are no children or SelectedIndex is -1 or below.
            if (dmsp.InternalChildren.Count > 0 && dmsp.SelectedIndex > -1)
            {
                FrameworkElement lastItem = dmsp.InternalChildren[dmsp.InternalChildren.Count - 1] as FrameworkElement;

                // A zero desired size means the last child has no measurement yet. Measuring it
                // against the parent's size and the current cross extent gives its size now.
                if (lastItem.DesiredSize.Width == 0 && lastItem.DesiredSize.Height == 0)
                {
                    switch (dmsp.Orientation)
                    {
                        case Orientation.Horizontal:
                            lastItem.Measure(new Size(((FrameworkElement)dmsp.Parent).ActualWidth, dmsp._dimensionExtent));
                            desiredTargetOffset = lastItem.DesiredSize.Width;
                            break;
                        default:
                            lastItem.Measure(new Size(dmsp._dimensionExtent, ((FrameworkElement)dmsp.Parent).ActualHeight));
                            desiredTargetOffset = lastItem.DesiredSize.Height;
                            break;
                    }
                }

                // End and start of the selected item along the axis, margins included, before
                // scrolling. With three 50 pixel items and SelectedIndex 1, start is 50 and end is
                // 100. For index 0, SumDimension(-1) gives a start of 0.
                double itemVisualPositionEnd = dmsp.SumDimension(dmsp.SelectedIndex);
                double itemVisualPositionStart = dmsp.SumDimension(dmsp.SelectedIndex - 1);

                // If the item starts before the visible edge, TargetOffset moves forward until the
                // item starts exactly at 0. Example: TargetOffset -80 and start 50 give -30, so
                // TargetOffset becomes -50.
                if (dmsp.TargetOffset + itemVisualPositionStart < 0)
                {
                    dmsp.TargetOffset += Math.Abs(dmsp.TargetOffset + itemVisualPositionStart);
                }
                else
                {
                    // Otherwise, if the item's end reaches the parent's size, TargetOffset is
                    // pulled back until that end lines up with the parent's edge. Example: parent
                    // 120, end 100 and TargetOffset 40 give 140, so TargetOffset drops by 20 to
                    // 20.
                    switch (dmsp.Orientation)
                    {
                        case Orientation.Horizontal:
                            if (itemVisualPositionEnd + dmsp.TargetOffset >= ((FrameworkElement)dmsp.Parent).ActualWidth)
                                dmsp.TargetOffset -= itemVisualPositionEnd + dmsp.TargetOffset - ((FrameworkElement)dmsp.Parent).ActualWidth;
                            break;
                        default:
                            if (itemVisualPositionEnd + dmsp.TargetOffset >= ((FrameworkElement)dmsp.Parent).ActualHeight)
                                dmsp.TargetOffset -= itemVisualPositionEnd + dmsp.TargetOffset - ((FrameworkElement)dmsp.Parent).ActualHeight;
                            break;
                    }

                }
                // The rendering handler, which moves LocationOffset toward the new TargetOffset,
                // is subscribed here only when the content, plus any newly measured last item, is
                // larger than the parent. Otherwise this call leaves the handler as it was.
                if ((dmsp.Orientation == Orientation.Horizontal &&
                        dmsp._totalItemExtent + desiredTargetOffset > ((FrameworkElement)dmsp.Parent).ActualWidth) ||
                    (dmsp.Orientation == Orientation.Vertical &&
                        dmsp._totalItemExtent + desiredTargetOffset > ((FrameworkElement)dmsp.Parent).ActualHeight))
                {
                    if (!dmsp._handlerAssigned)
                    {
                        dmsp._handlerAssigned = true;
                        CompositionTarget.Rendering += dmsp.CompositionTarget_RenderingHandler;
                    }
                }
            }
        }

        public double ShowingListBegin
        {
            get { return (double)GetValue(ShowingListBeginProperty); }
            set { SetValue(ShowingListBeginProperty, value); }
        }

        public double ShowingListEnd
        {
            get { return (double)GetValue(ShowingListEndProperty); }
            set { SetValue(ShowingListEndProperty, value); }
        }

        public double EdgeItemFadeNumber
        {
            get { return (double)GetValue(EdgeItemFadeNumberProperty); }
            set { SetValue(EdgeItemFadeNumberProperty, value); }
        }


        public string DebugInfo
        {
            get { return (string)GetValue(DebugInfoProperty); }
            set { SetValue(DebugInfoProperty, value); }
        }


        #endregion

        #region Constructor

        /// <summary>
        /// Tunneling preview events let the panel see presses and releases over its children before
        /// the children handle them.
        /// </summary>
        public DirectManipulationStackPanel()
            : base()
        {
            PreviewMouseLeftButtonDown += new MouseButtonEventHandler(DirectManipulationStackPanel_MouseLeftButtonDown);
            PreviewMouseLeftButtonUp += new MouseButtonEventHandler(DirectManipulationStackPanel_MouseLeftButtonUp);
            CompositionTarget_RenderingHandler = new EventHandler(CompositionTarget_Rendering);
            // Content scrolled past the panel's bounds is not clipped by the panel itself.
            this.ClipToBounds = false;
            // A non-null transparent background makes the gaps between children hit-testable, so
            // presses there still reach the panel.
            Background = new SolidColorBrush(Colors.Transparent);
        }

        #endregion

        #region Events

        private void DirectManipulationStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A drag starts only when DragContentWhenFullyVisible is set or the total extent
            // exceeds the panel's desired size along the axis. A second press during a drag is
            // ignored.
            if ((DragContentWhenFullyVisible) || ((Orientation == Orientation.Horizontal && _totalItemExtent > DesiredSize.Width) || (Orientation == Orientation.Vertical && _totalItemExtent > DesiredSize.Height)))
            {
                if (!_isDragging)
                {
                    _isDragging = true;
                    // Both positions reset to the press point, so threshold and per-frame travel
                    // are measured from there.
                    _startPosition = _lastPosition = Mouse.GetPosition(this);
                    _moved = false;
                    if (!_handlerAssigned)
                    {
                        _handlerAssigned = true;
                        CompositionTarget.Rendering += CompositionTarget_RenderingHandler;
                    }
                }
            }
        }

        private void DirectManipulationStackPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only a release that ends a drag does anything. It releases the capture taken while
            // dragging and chooses where the content settles.
            if (_isDragging)
            {
                _isDragging = false;
                if (this.IsMouseCaptured)
                {
                    Mouse.Capture(null);
                }
                switch (Orientation)
                {
                    case Orientation.Horizontal:
                        // If the pointer moved since the last frame, the last frame's travel times
                        // 10 is projected ahead and rounded to a whole number of average item
                        // slots. The result is then clamped between the end bound and 0. Example:
                        // four items totalling 400 give slot 100. With LocationOffset -130 and a 3
                        // pixel leftward move, -160 rounds to -200, which a 200 pixel wide panel
                        // keeps.
                        if (_lastPosition.X != Mouse.GetPosition(this).X)
                        {
                            double ItemSlotSize = _totalItemExtent / this.InternalChildren.Count;
                            double newTarget = ItemSlotSize * Math.Round((LocationOffset - ((_lastPosition.X - Mouse.GetPosition(this).X) * 10)) / ItemSlotSize);
                            if (newTarget > 0) TargetOffset = 0;
                            else
                                if (newTarget < DesiredSize.Width - _totalItemExtent) TargetOffset = DesiredSize.Width - _totalItemExtent;
                                else TargetOffset = newTarget;
                        }
                        else
                        {
                            // A release with no motion in the last frame settles the content where
                            // it already is.
                            TargetOffset = LocationOffset;
                        }
                        break;
                    case Orientation.Vertical:
                        // Same fling as the horizontal case, along Y and the desired height.
                        if (_lastPosition.Y != Mouse.GetPosition(this).Y)
                        {
                            double ItemSlotSize = _totalItemExtent / this.InternalChildren.Count;
                            double newTarget = ItemSlotSize * Math.Round((LocationOffset - ((_lastPosition.Y - Mouse.GetPosition(this).Y) * 10)) / ItemSlotSize);
                            if (newTarget > 0) TargetOffset = 0;
                            else
                                if (newTarget < DesiredSize.Height - _totalItemExtent) TargetOffset = DesiredSize.Height - _totalItemExtent;
                                else TargetOffset = newTarget;
                        }
                        else
                        {
                            TargetOffset = LocationOffset;
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Runs once per rendered frame while subscribed, and drives both the drag and the idle
        /// easing.
        /// </summary>
        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            if (_isDragging)
            {
                // check we've moved
                if (!_moved)
                {
                    // The press becomes a drag once the pointer is more than MovementThreshold
                    // from the press point on either axis.
                    Vector dir = _startPosition - Mouse.GetPosition(this);
                    if (Math.Abs(dir.X) > MovementThreshold || Math.Abs(dir.Y) > MovementThreshold)
                    {
                        _moved = true;
                    }
                }

                if (_moved)
                {
                    // if moving set the new location value				
                    double target;
                    switch (Orientation)
                    {
                        case Orientation.Horizontal:
                            target = Mouse.GetPosition(this).X;
                            _speed = _lastPosition.X - target;
                            // If this frame would carry LocationOffset above 0 while moving toward
                            // the end, or below the end bound while moving toward the start, the
                            // content follows only a tenth of the movement. This gives resistance
                            // past the ends. Example: at offset 0, a 10 pixel move to the right
                            // moves the content by only 1.
                            if ((LocationOffset - _speed > 0 && _speed < 0) || (LocationOffset - _speed < DesiredSize.Width - _totalItemExtent && _speed > 0))
                                LocationOffset -= _speed * 0.1;
                            else
                                LocationOffset -= _speed;
                            break;
                        case Orientation.Vertical:
                            target = Mouse.GetPosition(this).Y;
                            _speed = _lastPosition.Y - target;
                            // Same edge resistance along Y, using the desired height for the end
                            // bound.
                            if ((LocationOffset - _speed > 0 && _speed < 0) || (LocationOffset - _speed < DesiredSize.Height - _totalItemExtent && _speed > 0))
                                LocationOffset -= _speed * 0.1;
                            else
                                LocationOffset -= _speed;
                            break;
                    }

                    // ensure we've captured the mouse
                    if (!IsMouseCaptured)
                    {
                        // Capturing once the drag is real keeps mouse input on the panel while the
                        // pointer leaves it.
                        Mouse.Capture(this);
                    }
                }
                // Updated every frame, including before the threshold is passed, so the drag never
                // jumps by the distance travelled inside the threshold.
                _lastPosition = Mouse.GetPosition(this);
            }
            else
            {
                // animate towards the target
                if (LocationOffset != TargetOffset)
                {
                    // Moves a fixed share of the remaining distance each frame and snaps once
                    // within 1 pixel. Example: LocationOffset -100, TargetOffset -200 and Inertia
                    // 0.2 give -110, then -119, and so on.
                    LocationOffset -= ((LocationOffset - TargetOffset) * (Inertia * .5));
                    if (Math.Abs(LocationOffset - TargetOffset) < 1)
                        LocationOffset = TargetOffset;
                }
                else
                {
                    // At the target, an offset more than 0.05 outside the range from the end bound
                    // to 0 is pulled back by Inertia times the overshoot. Once inside, the handler
                    // unsubscribes and stays idle until the next press or selection change.
                    switch (Orientation)
                    {
                        case Orientation.Horizontal:
                            if (LocationOffset > 0.05)
                            {
                                LocationOffset -= LocationOffset * Inertia;
                            }
                            else if (LocationOffset < DesiredSize.Width - _totalItemExtent - 0.05)
                            {
                                LocationOffset = LocationOffset - (LocationOffset - (DesiredSize.Width - _totalItemExtent)) * Inertia;
                            }
                            else
                            {
                                _handlerAssigned = false;
                                CompositionTarget.Rendering -= CompositionTarget_RenderingHandler;
                            }
                            break;
                        case Orientation.Vertical:
                            if (LocationOffset > 0.05)
                            {
                                LocationOffset -= LocationOffset * Inertia;
                            }
                            else if (LocationOffset < DesiredSize.Height - _totalItemExtent - 0.05)
                            {
                                LocationOffset = LocationOffset - (LocationOffset - (DesiredSize.Height - _totalItemExtent)) * Inertia;
                            }
                            else
                            {
                                _handlerAssigned = false;
                                CompositionTarget.Rendering -= CompositionTarget_RenderingHandler;
                            }
                            break;
                    }
                    // Keeping TargetOffset equal to LocationOffset keeps the next frame in this
                    // bounds branch instead of easing back toward an outside target.
                    TargetOffset = LocationOffset;

                }
            }
        }

        #endregion

        #region Layout

        protected override Size MeasureOverride(Size availableSize)
        {
            // A change in child count forces every stored location to be recomputed at the next
            // arrange.
            if (_numKids != this.InternalChildren.Count)
            {
                _numKids = this.InternalChildren.Count;
                _childLocationInvalidated = true;
            }

            _totalItemExtent = 0;
            _dimensionExtent = 0;

            // With no children, scrolling resets to the start.
            if (InternalChildren.Count == 0)
                LocationOffset = TargetOffset = 0;

            foreach (FrameworkElement item in InternalChildren)
            {
                // Each child is measured with the panel's whole available size, so the desired
                // size along the stacking axis is not limited by the other children.
                item.Measure(availableSize);

                // Children with a stored location count toward the cross-axis size only if they
                // overlap the available area where they are scrolled to, so off-screen items do
                // not widen the panel. Every item still counts toward the total extent.
                if (item.ReadLocalValue(ChildLocationProperty) != DependencyProperty.UnsetValue)
                {
                    Point childLoc = (Point)item.ReadLocalValue(ChildLocationProperty);

                    switch (Orientation)
                    {
                        case Orientation.Horizontal:
                            _totalItemExtent += item.DesiredSize.Width;
                            if ((LocationOffset + childLoc.X + item.DesiredSize.Width > 0) &&
                                (LocationOffset + childLoc.X < availableSize.Width))
                            {
                                if (item.DesiredSize.Height > _dimensionExtent)
                                    _dimensionExtent = item.DesiredSize.Height;
                            }
                            break;
                        case Orientation.Vertical:
                            _totalItemExtent += item.DesiredSize.Height;
                            if ((LocationOffset + childLoc.Y + item.DesiredSize.Height > 0) &&
                                (LocationOffset + childLoc.Y < availableSize.Height))
                            {
                                if (item.DesiredSize.Width > _dimensionExtent)
                                    _dimensionExtent = item.DesiredSize.Width;
                            }
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    // A child without a stored location, such as one that replaced another, has
                    // the positions laid out again.
                    _childLocationInvalidated = true;
                    switch (Orientation)
                    {
                        case Orientation.Horizontal:
                            _totalItemExtent += item.DesiredSize.Width;
                            if (item.DesiredSize.Height > _dimensionExtent)
                                _dimensionExtent = item.DesiredSize.Height;
                            break;
                        case Orientation.Vertical:
                            _totalItemExtent += item.DesiredSize.Height;
                            if (item.DesiredSize.Width > _dimensionExtent)
                                _dimensionExtent = item.DesiredSize.Width;
                            break;
                    }
                }
            }
            // The desired size is the total extent along the axis and _dimensionExtent across it.
            // A result different from the last one also forces locations to be recomputed.
            switch (Orientation)
            {
                case Orientation.Horizontal:
                    if (StretchContent && !double.IsInfinity(availableSize.Height))
                        _dimensionExtent = availableSize.Height;
                    Size retval = new Size(_totalItemExtent, _dimensionExtent);
                    if (_oldSize != retval)
                    {
                        _oldSize = retval;
                        _childLocationInvalidated = true;
                    }
                    return retval;
                default:
                    if (StretchContent && !double.IsInfinity(availableSize.Width))
                        _dimensionExtent = availableSize.Width;
                    Size retval2 = new Size(_dimensionExtent, _totalItemExtent);
                    if (_oldSize != retval2)
                    {
                        _oldSize = retval2;
                        _childLocationInvalidated = true;
                    }
                    return retval2;
            }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double currentItemLoc = 0;
            Point childLoc = new Point(0, 0);
            // When flagged, each child's location becomes the sum of the desired sizes of the
            // children before it. Example: widths 30, 40 and 50 give locations 0, 30 and 70.
            if (_childLocationInvalidated)
            {
                switch (Orientation)
                {
                    case Orientation.Horizontal:
                        for (int i = 0; i < this.InternalChildren.Count; i++)
                        {
                            var item = this.InternalChildren[i];
                            if (item != null)
                            {
                                item.SetValue(ChildLocationProperty, new Point(currentItemLoc, 0));
                                currentItemLoc += item.DesiredSize.Width;
                            }
                        }
                        break;
                    case Orientation.Vertical:
                        for (int i = 0; i < this.InternalChildren.Count; i++)
                        {
                            var item = this.InternalChildren[i];
                            if (item != null)
                            {
                                item.SetValue(ChildLocationProperty, new Point(0, currentItemLoc));
                                currentItemLoc += item.DesiredSize.Height;
                            }
                        }
                        break;
                }
                currentItemLoc = 0;
                _childLocationInvalidated = false;
            }
            // Each child is then placed at its stored location plus LocationOffset, with
            // _dimensionExtent as its cross-axis size.
            foreach (FrameworkElement item in InternalChildren)
            {
                if (item.ReadLocalValue(ChildLocationProperty) != DependencyProperty.UnsetValue)
                {
                    childLoc = (Point)item.ReadLocalValue(ChildLocationProperty);
                    Rect lastSlot = LayoutInformation.GetLayoutSlot(item);
                    switch (Orientation)
                    {
                        case Orientation.Horizontal:
                            // Items entirely outside the panel where they are scrolled to, and
                            // where they were last arranged, are skipped. Items skipped in this way
                            // keep their previous arrangement.
                            if (((LocationOffset + childLoc.X + item.DesiredSize.Width > 0) &&
                                (LocationOffset + childLoc.X < finalSize.Width)) ||
                                ((lastSlot.Right > 0) &&
                                (lastSlot.Left < finalSize.Width)))
                            {
                                // The arranged width is the desired width plus the left and right
                                // margins, and the height is the shared cross extent.
                                item.Arrange(new Rect(
                                    LocationOffset + childLoc.X,
                                    childLoc.Y, 
                                    item.DesiredSize.Width + item.Margin.Left+item.Margin.Right,
                                    _dimensionExtent
                                    ));
                            }
                            break;
                        case Orientation.Vertical:
                            // Same visibility test as the horizontal case, using Y positions,
                            // heights and the last slot's top and bottom.
                            if (((LocationOffset + childLoc.Y + item.DesiredSize.Height > 0) &&
                                (LocationOffset + childLoc.Y < finalSize.Height)) ||
                                ((lastSlot.Bottom > 0) &&
                                (lastSlot.Top < finalSize.Height)))
                            {
                                item.Arrange(new Rect(
                                    childLoc.X, 
                                    LocationOffset + childLoc.Y, 
                                    _dimensionExtent,
                                    item.DesiredSize.Height + item.Margin.Top + item.Margin.Bottom
                                    ));
                            }
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    // A child with no stored location uses whatever childLoc last held, which is
                    // (0,0) when no earlier child had one.
                    switch (Orientation)
                    {
                        case Orientation.Horizontal:
                            item.Arrange(new Rect(LocationOffset + childLoc.X, childLoc.Y, item.DesiredSize.Width + item.Margin.Left + item.Margin.Right, _dimensionExtent));
                            break;
                        case Orientation.Vertical:
                            item.Arrange(new Rect(childLoc.X, LocationOffset + childLoc.Y, _dimensionExtent, item.DesiredSize.Height + item.Margin.Top + item.Margin.Bottom));
                            break;
                    }
                }
            }
            // Runs after every arrange. Since LocationOffset affects arrange, the edge values
            // track every drag and easing step.
            CheckEdgeBoundaries();
            return finalSize;
        }

        private void CheckEdgeBoundaries()
        {
            switch (Orientation)
            {
                case Orientation.Horizontal:
                    // When all content fits along the axis, both edge values are 0.
                    if (_totalItemExtent <= DesiredSize.Width)
                    {
                        ShowingListBegin = ShowingListEnd = 0.0;
                        return;
                    }
                    // Average item size, used only for the horizontal fade span.
                    double ItemSlotSize = _totalItemExtent / InternalChildren.Count;
                    if (LocationOffset >= 0)
                    {
                        ShowingListBegin = 0;
                    }
                    else
                    {
                        // Example: four items totalling 400 give slot 100, so EdgeItemFadeNumber
                        // 0.1 gives a span of 10. LocationOffset -5 gives 0.5, and -10 or further
                        // gives 1.
                        ShowingListBegin =
                        Math.Min(1, Math.Abs(LocationOffset) / (EdgeItemFadeNumber * ItemSlotSize));
                    }

                    if (LocationOffset <= DesiredSize.Width - _totalItemExtent)
                    {
                        ShowingListEnd = 0;
                    }
                    else
                    {
                        // Measured up from the end bound. Example: panel 200 and total 400 give a
                        // bound of -200, so LocationOffset -195 with a span of 10 gives 0.5.
                        ShowingListEnd = Math.Min(1, ((LocationOffset - (DesiredSize.Width - _totalItemExtent)) / (EdgeItemFadeNumber * ItemSlotSize)));
                    }
                    break;
                case Orientation.Vertical:
                    if (_totalItemExtent <= DesiredSize.Height)
                    {
                        ShowingListBegin = ShowingListEnd = 0.0;
                        return;
                    }
                    // The vertical case divides by EdgeItemFadeNumber times the total extent
                    // instead of an item slot. A total of 400 with 0.1 gives a span of 40.
                    if (LocationOffset >= 0)
                    {
                        ShowingListBegin = 0;
                    }
                    else
                    {
                        ShowingListBegin =
                        Math.Min(1, Math.Abs(LocationOffset) / (EdgeItemFadeNumber * _totalItemExtent));
                    }

                    if (LocationOffset <= DesiredSize.Height - _totalItemExtent)
                    {
                        ShowingListEnd = 0;
                    }
                    else
                    {
                        ShowingListEnd = Math.Min(1, ((LocationOffset - (DesiredSize.Height - _totalItemExtent)) / (EdgeItemFadeNumber * _totalItemExtent)));
                    }
                    break;
            }
        }

        /// <summary>
        /// The result is the sum of the extents plus margins of items 0 through the given index, or
        /// through the last item when the index is past it. A negative index returns 0.
        /// </summary>
        private double SumDimension(int ItemIndexToSumThrough)
        {
            double sum = 0;
            for (int i = 0; i <= ItemIndexToSumThrough && i < InternalChildren.Count; i++)
            {
                switch (Orientation)
                {
                    case Orientation.Horizontal:
                        sum += InternalChildren[i].DesiredSize.Width +
                            ((FrameworkElement)InternalChildren[i]).Margin.Left +
                            ((FrameworkElement)InternalChildren[i]).Margin.Right;
                        break;
                    case Orientation.Vertical:
                        sum += InternalChildren[i].DesiredSize.Height +
                            ((FrameworkElement)InternalChildren[i]).Margin.Top +
                            ((FrameworkElement)InternalChildren[i]).Margin.Bottom;
                        break;
                    default:
                        break;
                }
            }
            return sum;
        }

        /// <summary>
        /// Writes a local value, which MeasureOverride treats as a valid location. It is replaced
        /// whenever positions are next recomputed.
        /// </summary>
        public static void SetChildLocation(UIElement element, Point point)
        {
            element.SetValue(ChildLocationProperty, point);
        }

        /// <summary>
        /// A child with no value gets the property default, (0,0).
        /// </summary>
        public static Point GetChildLocation(UIElement element)
        {
            return (Point)element.GetValue(ChildLocationProperty);
        }

        /// <summary>
        /// Child count seen by the last measure pass. A difference from the current count triggers
        /// recomputing locations.
        /// </summary>
        private int _numKids = 0;

        /// <summary>
        /// Desired size returned by the last measure pass. A change in it triggers recomputing
        /// locations.
        /// </summary>
        private Size _oldSize;

        #endregion

        #region Public Methods


        /// <summary>
        /// Jumps without animation and leaves TargetOffset unchanged. If the rendering handler is
        /// subscribed, it then eases back toward that target.
        /// </summary>
        public void ScrollToTop()
        {
            LocationOffset = 0;
        }

        /// <summary>
        /// Aligns the content's end with the parent's actual size, not the panel's desired size.
        /// TargetOffset is left unchanged, as in ScrollToTop.
        /// </summary>
        public void ScrollToBottom()
        {
            switch (Orientation)
            {
                case Orientation.Horizontal:
                    LocationOffset = ((FrameworkElement)Parent).ActualWidth - _totalItemExtent;
                    break;
                case Orientation.Vertical:
                    LocationOffset = ((FrameworkElement)Parent).ActualHeight - _totalItemExtent;
                    break;
            }
        }

        #endregion
    }
}
