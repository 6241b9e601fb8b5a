/*
 * Lays out children in one row or column and lets the user drag that row with the left mouse
 * button, then animates the content toward a resting offset once the button is released. A mouse
 * press arms dragging and subscribes a per-frame rendering handler. Each frame moves
 * LocationOffset by the pointer's movement, damped past either end. Release projects a
 * TargetOffset from the last frame's movement, snapped to whole average item lengths and clamped
 * to the scroll range, and later frames ease LocationOffset toward it, pull it back inside the
 * range and then unsubscribe. MeasureOverride sums child lengths into _totalItemExtent, while
 * ArrangeOverride stores each child's start in an attached property, positions it shifted by
 * LocationOffset and updates the ShowingListBegin and ShowingListEnd edge values. Changing
 * SelectedIndex moves TargetOffset so the selected item lies inside the parent's bounds.
 */
#region Using directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

#endregion

namespace MivoNo.UserControls.WPF.Print.Customized_Controls
{
        /// <summary>
        /// Represents a direct manipulation stack panel control.
        /// </summary>
        public class DirectManipulationStackPanel : Panel, hp.BRANEREX.UI.Controls.IDirectManipulationPanel
        {
            #region Fields

            /// <summary>
            /// Largest cross-axis size among the measured children (height when horizontal, width
            /// when vertical), or the available cross size when StretchContent applies; every child
            /// is arranged with this as its cross size.
            /// </summary>
            private double _dimensionExtent;                     
            /// <summary>
            /// Sum of the children's desired lengths along Orientation, rebuilt on every measure
            /// pass. The scroll range runs from 0 down to the panel length minus this value.
            /// </summary>
            private double _totalItemExtent;
            /// <summary>
            /// Pointer position at the press; it is used only to test MovementThreshold before a
            /// drag counts as moved.
            /// </summary>
            private Point _startPosition;           
            /// <summary>
            /// Pointer position at the end of the previous rendering frame; the difference from the
            /// current position is the movement for one frame.
            /// </summary>
            private Point _lastPosition;       
            /// <summary>
            /// Movement in the last frame along Orientation, computed as last position minus
            /// current position, so it is positive when the pointer moves toward the start (left or
            /// up).
            /// </summary>
            private double _speed;              
            /// <summary>
            /// Set once the pointer leaves the MovementThreshold square around _startPosition.
            /// Until then frames do not move the content, so a plain click on a child does not
            /// scroll.
            /// </summary>
            private bool _moved;                
            /// <summary>
            /// True from an accepted press until the next left button release.
            /// </summary>
            private bool _isDragging;           
            /// <summary>
            /// Guards against adding the rendering handler a second time, which would run it twice
            /// per frame; it is cleared when the handler unsubscribes itself.
            /// </summary>
            private bool _handlerAssigned;      
            /// <summary>
            /// When true, the next arrange pass recomputes every child's ChildLocation from the
            /// running sum of desired lengths; it is set by every measure pass.
            /// </summary>
            private bool _childLocationInvalidated;
            /// <summary>
            /// Child count recorded at each measure pass.
            /// </summary>
            private int _numKids;               
            /// <summary>
            /// Size returned by the previous measure; a different size also marks the child
            /// locations for recomputation.
            /// </summary>
            private Size _oldSize;              
            /// <summary>
            /// Attached value holding each child's start point within the content, without the
            /// scroll offset; ArrangeOverride writes it and adds LocationOffset only when
            /// arranging.
            /// </summary>
            private static readonly DependencyProperty ChildLocationProperty =
                DependencyProperty.RegisterAttached("ChildLocation", typeof(Point), typeof(DirectManipulationStackPanel),
                    new FrameworkPropertyMetadata(default(Point)));
            /// <summary>
            /// Current scroll offset added to each child's position along Orientation: 0 shows the
            /// start and negative values move the content toward the start. Because it affects
            /// arrange, every per-frame change re-arranges the children, which is how the motion
            /// becomes visible.
            /// </summary>
            public static readonly DependencyProperty LocationOffsetProperty =
                DependencyProperty.Register("LocationOffset", typeof(double), typeof(DirectManipulationStackPanel),
                    new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsArrange, null));
            /// <summary>
            /// Resting offset that the frames ease toward while no drag is on. It does not affect
            /// arrange by itself; only LocationOffset moves children.
            /// </summary>
            public static readonly DependencyProperty TargetOffsetProperty =
                DependencyProperty.Register("TargetOffset", typeof(double), typeof(DirectManipulationStackPanel),
                    new FrameworkPropertyMetadata(0.0));
            public static readonly DependencyProperty OrientationProperty =
                DependencyProperty.Register("Orientation", typeof(Orientation), typeof(DirectManipulationStackPanel),
                    new FrameworkPropertyMetadata(Orientation.Vertical, FrameworkPropertyMetadataOptions.AffectsArrange, null));
            /// <summary>
            /// Easing factor for each frame: half of it is used when closing the gap to
            /// TargetOffset, and the full value when pulling back from beyond an end. The default
            /// 0.2 closes 10% of the gap to the target per frame.
            /// </summary>
            public static readonly DependencyProperty InertiaProperty =
                DependencyProperty.Register("Inertia", typeof(double), typeof(DirectManipulationStackPanel),
                    new FrameworkPropertyMetadata(0.2, FrameworkPropertyMetadataOptions.AffectsArrange, null));
            public static readonly DependencyProperty StretchContentProperty =
                DependencyProperty.Register("StretchContent", typeof(bool), typeof(DirectManipulationStackPanel),
                    new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsArrange, null));
            /// <summary>
            /// Pixels the pointer must travel from the press, in X or in Y, before dragging moves
            /// the content; the default is 2.
            /// </summary>
            public static readonly DependencyProperty MovementThresholdProperty =
                DependencyProperty.Register("MovementThreshold", typeof(double), typeof(DirectManipulationStackPanel),
                    new FrameworkPropertyMetadata(2.0));
            /// <summary>
            /// When true, a press starts a drag even when all content fits inside the panel.
            /// </summary>
            public static readonly DependencyProperty DragContentWhenFullyVisibleProperty =
                DependencyProperty.Register("DragContentWhenFullyVisible", typeof(bool), typeof(DirectManipulationStackPanel),
                    new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsArrange, null));
            /// <summary>
            /// The default of -1 selects nothing; the change callback scrolls so the selected item
            /// is visible.
            /// </summary>
            public static readonly DependencyProperty SelectedIndexProperty =
                DependencyProperty.Register("SelectedIndex", typeof(int), typeof(DirectManipulationStackPanel),
                    new FrameworkPropertyMetadata(-1, new PropertyChangedCallback(OnSelectedIndexChanged)));
            /// <summary>
            /// Ranges from 0 to 1. It is 0 while the start of the content is shown and rises as
            /// content is scrolled past the start edge, reaching 1 after EdgeItemFadeNumber average
            /// item lengths. It is computed in CheckEdgeBoundaries.
            /// </summary>
            public static readonly DependencyProperty ShowingListBeginProperty =
                DependencyProperty.Register("ShowingListBegin", typeof(double), typeof(DirectManipulationStackPanel),
                    new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsArrange, null));
            /// <summary>
            /// Ranges from 0 to 1. It is 0 once the end of the content is reached and rises with
            /// the length still hidden past the far edge, on the same scale as ShowingListBegin.
            /// </summary>
            public static readonly DependencyProperty ShowingListEndProperty =
                DependencyProperty.Register("ShowingListEnd", typeof(double), typeof(DirectManipulationStackPanel),
                    new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsArrange, null));
            /// <summary>
            /// Number of average item lengths over which ShowingListBegin and ShowingListEnd ramp
            /// from 0 to 1; the default 0.1 ramps within a tenth of an item.
            /// </summary>
            public static readonly DependencyProperty EdgeItemFadeNumberProperty =
                DependencyProperty.Register("EdgeItemFadeNumber", typeof(double), typeof(DirectManipulationStackPanel),
                    new FrameworkPropertyMetadata(0.1, FrameworkPropertyMetadataOptions.AffectsArrange, null));
            public static readonly DependencyProperty DebugInfoProperty =
                DependencyProperty.Register("DebugInfo", typeof(string), typeof(DirectManipulationStackPanel));
            /// <summary>
            /// Kept in a field so the same delegate instance is added to
            /// CompositionTarget.Rendering and later removed from it.
            /// </summary>
            EventHandler CompositionTarget_RenderingHandler;

            #endregion

            #region Constructor

            public DirectManipulationStackPanel()
                : base()
            {
                // Preview (tunnelling) events reach the panel before a child can handle the press,
                // so a drag can begin over any child.
                this.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(DirectManipulationStackPanel_MouseLeftButtonDown);
                this.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(DirectManipulationStackPanel_MouseLeftButtonUp);
                CompositionTarget_RenderingHandler = new EventHandler(CompositionTarget_Rendering);
                // Children shifted beyond the panel's bounds by LocationOffset are not clipped by
                // this panel.
                this.ClipToBounds = false;
				    				
				// A null background is not hit-tested in WPF, so gaps between children would get
				// no mouse events; a transparent brush makes the whole panel area respond.
				Background = new SolidColorBrush(Colors.Transparent); 
            }
            #endregion



            protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
            {
                base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            }


            #region Dragging operations

            /// <summary>
            /// Begins the dragging of the DirectManipulationStackPanel when its content exceeds its size in the direction of the Orientation,
            /// or always when DragContentWhenFullyVisible is set.
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void DirectManipulationStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
            {
                // DesiredSize is limited by layout to the space the parent offered, so it acts as
                // the visible length here: only content longer than that can be dragged unless
                // DragContentWhenFullyVisible is set.
                if (DragContentWhenFullyVisible || ((Orientation == Orientation.Horizontal && _totalItemExtent > DesiredSize.Width) || (Orientation == Orientation.Vertical && _totalItemExtent > DesiredSize.Height)))
                {
                    // Further presses during a drag are ignored, so the start point is not reset
                    // halfway through a drag.
                    if (_isDragging == false)
                    {
                        _isDragging = true;
                        // Both positions start at the press point, so the first frame sees zero
                        // movement and the threshold is measured from the press.
                        _startPosition = _lastPosition = Mouse.GetPosition(this);
                        _moved = false;

                        // Subscribing starts the per-frame processing, which handles both dragging
                        // and the settling afterward; the handler removes itself once the content
                        // is at rest.
                        if (_handlerAssigned == false)
                        {
                            _handlerAssigned = true;
                            CompositionTarget.Rendering += CompositionTarget_RenderingHandler;
                        }
                    }
                }
            }

            /// <summary>
            /// Stops the dragging of the DirectManipulationStackPanel by releasing the captured Mouse
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void DirectManipulationStackPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
            {
                if(_isDragging == true)
                {
                    _isDragging = false;

                    // Releases the capture taken by the rendering handler once the drag passed the
                    // threshold.
                    if (this.IsMouseCaptured == true)
                        Mouse.Capture(null);

                    switch (this.Orientation)
                    {
                        case Orientation.Horizontal:
                            // Movement since the last frame means the pointer was still moving at
                            // release, so a landing point is projected; otherwise the content
                            // simply stays where it is.
                            if (_lastPosition.X != Mouse.GetPosition(this).X)
                            {
                                double averageItemExtent = _totalItemExtent / InternalChildren.Count;
                                // Projects the release into a landing offset. The last frame's
                                // movement is multiplied by 10 and applied to the current offset,
                                // and the result is expressed in average item lengths. Example:
                                // items totalling 500 across 5 children give averageItemExtent = 100. With
                                // LocationOffset -130 and a last-frame move of 3 px toward the
                                // start, landingOffset = (-130 - 30) / 100 = -1.6.
                                double landingOffset = ((LocationOffset - (_lastPosition.X - Mouse.GetPosition(this).X) * 10) / averageItemExtent);

                                // Snaps to a whole number of average item lengths: -1.6 rounds to
                                // -2, giving -200. Math.Round rounds halves to the even integer,
                                // so -2.5 becomes -2.
                                landingOffset = averageItemExtent * System.Math.Round(landingOffset);

                                // Clamps to the scroll range. Positive offsets go to 0 (start
                                // aligned), and offsets below panel width minus content length go
                                // to that limit. Example: panel 300 and content 500 give a limit
                                // of -200, so -300 becomes -200.
                                if (landingOffset > 0)
                                {
                                    TargetOffset = 0.0;
                                }
                                else if (landingOffset < DesiredSize.Width - _totalItemExtent)
                                {
                                    TargetOffset = DesiredSize.Width - _totalItemExtent;
                                }
                                else 
                                {
                                    TargetOffset = landingOffset;
                                }   
                            }
                            else
                            {
                                // No movement in the last frame means no fling; the later frames
                                // only pull the content back if it is past an end.
                                TargetOffset = LocationOffset;
                            }
                            break;
                        case Orientation.Vertical:
                            if (_lastPosition.Y != Mouse.GetPosition(this).Y)
                            {
                                double averageItemExtent = _totalItemExtent / InternalChildren.Count;
                                // Same projection as the horizontal case, using Y positions.
                                // Example: averageItemExtent 100, offset -130 and a 3 px last-frame move give
                                // -1.6, which rounds to -200.
                                double landingOffset = ((LocationOffset - (_lastPosition.Y - Mouse.GetPosition(this).Y) * 10) / averageItemExtent);

                                landingOffset = averageItemExtent * System.Math.Round(landingOffset);

                                if (landingOffset > 0)
                                {
                                    TargetOffset = 0.0;
                                }
                                else if (landingOffset < DesiredSize.Height - _totalItemExtent)
                                {
                                    TargetOffset = DesiredSize.Height - _totalItemExtent;
                                }
                                else
                                {
                                    TargetOffset = landingOffset;
                                }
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
            /// Handles all the movements of the panel in the horizontal and vertical directions
            /// while the mouse button is being held down (dragging). 
            /// 
            /// While in drag mode, the delta offsets moved from the start position to the second
            /// to last position is captured. 
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void CompositionTarget_Rendering(object sender, EventArgs e)
            {
                if (_isDragging == true)
                {
                    double mousePosition;
                    if (_moved == false)
                    {
                        // The threshold is tested on both axes whatever the Orientation, so a
                        // mostly perpendicular movement also starts the drag.
                        Vector Diff = (_startPosition - Mouse.GetPosition(this));

                        if (Math.Abs(Diff.X) > MovementThreshold ||
                            Math.Abs(Diff.Y) > MovementThreshold)
                        {
                            _moved = true;
                        }
                    }

                    if (_moved == true)
                    {
                        switch (Orientation)
                        {
                            case Orientation.Horizontal:
                                mousePosition = Mouse.GetPosition(this).X;
                                // Example: last X 100 and current X 90 give _speed 10, so
                                // LocationOffset drops by 10 and the content follows the pointer
                                // to the left.
                                _speed = _lastPosition.X - mousePosition;
                                
                                // Rubber-band damping: when this frame's movement would take the
                                // offset above 0 while moving toward positive, or below the end
                                // limit while moving toward negative, only a tenth of the movement
                                // is applied. Example: offset -5 and _speed -10 give -5 + 10 = 5 >
                                // 0, so the offset moves by 1 to -4.
                                if (((LocationOffset - _speed) > 0 && _speed < 0) ||
                                    (((LocationOffset - _speed) < DesiredSize.Width - _totalItemExtent) && _speed > 0))
                                {
                                    LocationOffset -= (_speed * 0.1);
                                }
                                else
                                {
                                    LocationOffset -= (_speed);
                                }
                                break;
                            case Orientation.Vertical:
                                mousePosition = Mouse.GetPosition(this).Y;
                                _speed = _lastPosition.Y - mousePosition;
                                if (((LocationOffset - _speed) > 0 && _speed < 0) ||
                                    (((LocationOffset - _speed) < DesiredSize.Height - _totalItemExtent) && _speed > 0))
                                {
                                    LocationOffset -= (_speed * 0.1);
                                }
                                else
                                {
                                    LocationOffset -= (_speed);
                                }
                                break;
                            default:
                                break;
                        }

                        // Capture sends mouse input to the panel even when the pointer leaves it,
                        // so the drag continues and the release is still seen here.
                        if (this.IsMouseCaptured == false)
                            Mouse.Capture(this);
                    }

                    // Updated every frame, including frames before the threshold is passed, so the
                    // first moving frame measures only its own movement, not the whole distance
                    // from the press.
                    _lastPosition = Mouse.GetPosition(this);
                }

                #region When not dragging, the stack panel will animate to the specified TargetOffset
                else
                {
                    if (LocationOffset != TargetOffset)
                    {
                        // Closes Inertia times 0.5 of the remaining gap each frame. Example:
                        // Inertia 0.2, offset -100 and target -200 give -110, then -119, and so
                        // on.
                        LocationOffset -= (LocationOffset - TargetOffset) * (Inertia * 0.5);
                        // Geometric easing never reaches the target exactly, so the offset snaps
                        // to it once within 1 pixel.
                        if (Math.Abs(LocationOffset - TargetOffset) < 1)
                        {
                            LocationOffset = TargetOffset;
                        }
                    }
                    else
                    {
                        // Reached once the offset equals the target: an offset still beyond either
                        // end is pulled back by Inertia times the overshoot per frame. Example:
                        // offset 20 with Inertia 0.2 becomes 16.
                        switch (Orientation)
                        {
                            case Orientation.Horizontal:
                                if (LocationOffset > 0.05)
                                {
                                    LocationOffset -= LocationOffset * (Inertia);
                                }
                                else if (LocationOffset < (DesiredSize.Width - _totalItemExtent) - 0.05)
                                {
                                    LocationOffset = LocationOffset - (((LocationOffset) - (DesiredSize.Width - _totalItemExtent)) * (Inertia));
                                }
                                else
                                {
                                    // Inside the range, with no easing left to do, the handler
                                    // unsubscribes; a later press or SelectedIndex change
                                    // subscribes it again.
                                    _handlerAssigned = false;
                                    CompositionTarget.Rendering -= CompositionTarget_RenderingHandler;
                                }
                                break;
                            case Orientation.Vertical:
                                if (LocationOffset > 0.05)
                                {
                                    LocationOffset -= LocationOffset * (Inertia);
                                }
                                else if (LocationOffset < (DesiredSize.Height - _totalItemExtent) - 0.05)
                                {
                                    LocationOffset = LocationOffset - (((LocationOffset) - (DesiredSize.Height - _totalItemExtent)) * (Inertia));
                                }
                                else
                                {
                                    _handlerAssigned = false;
                                    CompositionTarget.Rendering -= CompositionTarget_RenderingHandler;
                                }
                                break;
                            default:
                                break;
                        }

                        // Keeping the target equal to the offset keeps the next frame in this
                        // branch, so the pull-back continues instead of easing back toward an
                        // older target.
                        TargetOffset = LocationOffset;
                    }
                }
                #endregion
            }

            #endregion

            #region WPF Overrides    
            /// <summary>
            /// Measures the child elements of the panel
            /// in anticipation of arranging them during the ArrangeOverride pass.
            /// </summary>
            /// <param name="availableSize">An upper limit <see cref="T:System.Windows.Size"/> that should not be exceeded.</param>
            /// <returns>
            /// A <see cref="T:System.Windows.Size"/> that represents the size that is required to arrange child content.
            /// </returns>
            protected override Size MeasureOverride(Size availableSize)
            {
                _numKids = InternalChildren.Count;
                _childLocationInvalidated = true;
                // The content length is rebuilt from scratch on every pass, so removed children
                // and size changes are reflected.
                _totalItemExtent = 0;

                if (InternalChildren.Count == 0)
                {
                    // With no children both offsets return to 0, so children added later start at
                    // the beginning.
                    LocationOffset = TargetOffset = 0;
                }
                
                // Measure all children
                foreach (FrameworkElement element in InternalChildren)
                {
                    // Each child is measured with the panel's full available size, so it reports
                    // its natural length along the stacking axis.
                    element.Measure(availableSize);

                    // Once a child has a stored location, it adds to the cross-axis size only if
                    // its unshifted span overlaps 0 to the available length. Its length always
                    // counts toward _totalItemExtent.
                    if (element.ReadLocalValue(ChildLocationProperty) != DependencyProperty.UnsetValue)
                    {
                        Point childLoc = (Point)element.ReadLocalValue(ChildLocationProperty);

                        switch (Orientation)
                        {
                            case Orientation.Horizontal:
                                _totalItemExtent += element.DesiredSize.Width;

                                if (childLoc.X + element.DesiredSize.Width > 0
                                    && childLoc.X < availableSize.Width)
                                {
                                    if (element.DesiredSize.Height > _dimensionExtent)
                                    {
                                        _dimensionExtent = element.DesiredSize.Height;
                                    }
                                }
                                break;
                            case Orientation.Vertical:
                                _totalItemExtent += element.DesiredSize.Height;
                                if (childLoc.Y + element.DesiredSize.Height > 0
                                    && childLoc.Y < availableSize.Height)
                                {
                                    if (element.DesiredSize.Width > _dimensionExtent)
                                    {
                                        _dimensionExtent = element.DesiredSize.Width;
                                    }
                                }
                                break;
                            default:
                                break;
                        }

                    }
                    else
                    {
                        // A child with no stored location yet, such as one not arranged so far,
                        // always counts toward the cross-axis size.
                        switch (Orientation)
                        {
                            case Orientation.Horizontal:
                                _totalItemExtent += element.DesiredSize.Width;

                                if (element.DesiredSize.Height > _dimensionExtent)
                                {
                                    _dimensionExtent = element.DesiredSize.Height;
                                }
                                break;
                            case Orientation.Vertical:
                                _totalItemExtent += element.DesiredSize.Height;

                                if (element.DesiredSize.Width > _dimensionExtent)
                                {
                                    _dimensionExtent = element.DesiredSize.Width;
                                }
                                break;
                        }
                    }
                }

                // Calculate the size required to arrange the child content
                switch (Orientation)
                {
                    case Orientation.Horizontal:
                        // With StretchContent the full available height becomes the cross size.
                        // This is skipped when the height is infinite, since a measure result
                        // cannot be infinite in WPF.
                        if (StretchContent && !double.IsInfinity(availableSize.Height))
                        {
                            _dimensionExtent = availableSize.Height;
                        }

                        Size size = new Size(_totalItemExtent, _dimensionExtent);
                        // A changed size means the children's starting points may have moved, so
                        // the next arrange pass recomputes them.
                        if (_oldSize != size)
                        {
                            _oldSize = size;
                            _childLocationInvalidated = true;
                        }
                        return size;
                    // Vertical and any other orientation use this branch, with width as the cross
                    // size and the content length as the height.
                    default:
                        if (StretchContent && !double.IsInfinity(availableSize.Width))
                        {
                            _dimensionExtent = availableSize.Width;
                        }

                        Size newSize = new Size(_dimensionExtent, _totalItemExtent);
                        if (_oldSize != newSize)
                        {
                            _oldSize = newSize;
                            _childLocationInvalidated = true;
                        }
                        return newSize;
                }
            }


            /// <summary>
            /// Arranges and sizes the children of the panel.
            /// </summary>
            /// <param name="finalSize">The computed size of the panel.</param>
            /// <returns>The size that is required to arrange the child content.</returns>
            protected override Size ArrangeOverride(Size finalSize)
            {
                double nextLocation = 0;
                Point childLocation = new Point(0, 0);

                // A single child is always put at the origin with LocationOffset 0, so a lone item
                // is shown without scrolling.
                if (Children.Count == 1)
                {
                    LocationOffset = 0;

                    SetChildLocation(Children[0], childLocation);
                }

                // Starting points are running sums of desired lengths. Example: widths 120, 80 and
                // 100 give X values 0, 120 and 200.
                if (_childLocationInvalidated)
                {
                    switch (Orientation)
                    {
                        case Orientation.Horizontal:
                            #region Horizontal
                            for (int i = 0; i < InternalChildren.Count; i++)
                            {
                                UIElement item = InternalChildren[i];
                                if (item != null)
                                {
                                    item.SetValue(ChildLocationProperty, new Point(nextLocation, 0));

                                    nextLocation += item.DesiredSize.Width;
                                }
                            }
                            #endregion
                            break;
                        case Orientation.Vertical:
                            #region Vertical
                            for (int i = 0; i < InternalChildren.Count; i++)
                            {
                                UIElement item = InternalChildren[i];
                                if (item != null)
                                {
                                    item.SetValue(ChildLocationProperty, new Point(0, nextLocation));

                                    nextLocation += item.DesiredSize.Height;
                                }
                            }
                            #endregion
                            break;
                        default:
                            break;
                    }
                    
                    nextLocation = 0;
                    _childLocationInvalidated = false;
                }

                // Only children whose unshifted span overlaps 0 to finalSize along the axis are
                // arranged in this pass; LocationOffset is then added to shift them into view.
                foreach (FrameworkElement element in InternalChildren)
                {
                    if (element.ReadLocalValue(ChildLocationProperty) != DependencyProperty.UnsetValue)
                    {
                        childLocation = (Point)element.ReadLocalValue(ChildLocationProperty);

                        switch (Orientation)
                        {
                            case Orientation.Horizontal:
                                if (childLocation.X + element.DesiredSize.Width > 0
                                    && childLocation.X < finalSize.Width)
                                {
                                    // The child's cross size is the shared _dimensionExtent, so
                                    // all children in a row share one height.
                                    element.Arrange(new Rect(LocationOffset + childLocation.X,
                                        childLocation.Y,
                                        element.DesiredSize.Width + element.Margin.Left + element.Margin.Right,
                                        _dimensionExtent)
                                    );
                                }
                                break;
                            case Orientation.Vertical:
                                if (childLocation.Y + element.DesiredSize.Height > 0
                                    && childLocation.Y < finalSize.Height)
                                {
                                    element.Arrange(new Rect(childLocation.X,
                                        LocationOffset + childLocation.Y,
                                        _dimensionExtent,
                                        element.DesiredSize.Height + element.Margin.Top + element.Margin.Bottom)
                                    );
                                }
                                break;
                            default:
                                break;
                        }

                    }
                    else
                    {
                        switch (Orientation)
                        {
                            case Orientation.Horizontal:
                                element.Arrange(new Rect(LocationOffset + childLocation.X,
                                    childLocation.Y,
                                    element.DesiredSize.Width + element.Margin.Left + element.Margin.Right,
                                    _dimensionExtent)
                                );
                                break;
                            case Orientation.Vertical:
                                element.Arrange(new Rect(childLocation.X,
                                    LocationOffset + childLocation.Y,
                                    _dimensionExtent,
                                    element.DesiredSize.Height + element.Margin.Top + element.Margin.Bottom)
                                );
                                break;
                            default:
                                break;
                        }
                    }
                }

                // Runs after every arrange, and arrange follows every LocationOffset change, so
                // the edge values track the scrolling frame by frame.
                CheckEdgeBoundaries();

                // The panel always claims the full size it was given.
                return finalSize;
            }


            /// <summary>
            /// Derives ShowingListBegin and ShowingListEnd from LocationOffset. Both are fractions
            /// from 0 to 1 that ramp over EdgeItemFadeNumber average item lengths from the start
            /// edge and from the end limit.
            /// </summary>
            private void CheckEdgeBoundaries()
            {
                switch (Orientation)
                {
                    case Orientation.Horizontal:
                        // When the content fits, nothing is hidden, so both values are 0.
                        if (_totalItemExtent <= DesiredSize.Width)
                        {
                            ShowingListBegin = ShowingListEnd = 0;
                        }
                        else
                        {
                            double ItemWidth = _totalItemExtent / InternalChildren.Count;

                            if (LocationOffset >= 0)
                            {
                                ShowingListBegin = 0;
                            }
                            else
                            {
                                // Example: an average item of 100 and EdgeItemFadeNumber 0.1 give
                                // a 10 pixel ramp, so offset -5 gives 0.5 and offset -30 is capped
                                // at 1.
                                ShowingListBegin = Math.Min(1, (Math.Abs(LocationOffset) / ((EdgeItemFadeNumber) * ItemWidth)));
                            }

                            if (LocationOffset <= (DesiredSize.Width - _totalItemExtent))
                            {
                                ShowingListEnd = 0;
                            }
                            else
                            {
                                // Example: panel 300 and content 500 give an end limit of -200, so
                                // offset -195 is 5 pixels before the limit, giving 5 / 10 = 0.5.
                                ShowingListEnd = Math.Min(1, (LocationOffset - (DesiredSize.Width - _totalItemExtent))
                                            / (EdgeItemFadeNumber * ItemWidth));
                            }
                        }
                        break;
                    case Orientation.Vertical:
                        if (_totalItemExtent <= DesiredSize.Height)
                        {
                            ShowingListBegin = ShowingListEnd = 0;
                        }
                        else
                        {
                            // The same scale as horizontally, the average item height.
                            double ItemHeight = _totalItemExtent / InternalChildren.Count;

                            if (LocationOffset >= 0)
                            {
                                ShowingListBegin = 0;
                            }
                            else
                            {
                                ShowingListBegin = Math.Min(1, (Math.Abs(LocationOffset) / ((EdgeItemFadeNumber) * ItemHeight)));
                            }

                            if (LocationOffset <= (DesiredSize.Height - _totalItemExtent))
                            {
                                ShowingListEnd = 0;
                            }
                            else
                            {
                                // The far-end value uses the same scale as the start.
                                ShowingListEnd = Math.Min(1, (LocationOffset - (DesiredSize.Height - _totalItemExtent))
                                            / (EdgeItemFadeNumber * ItemHeight));
                            }
                        }
                        break;
                    default:
                        break;
                }
            }


            /// <summary>
            /// Returns the length of items 0 through ItemIndexToSumThrough inclusive; the desired
            /// sizes already hold the margins. An index of -1 returns 0, so it gives the start of
            /// item 0.
            /// </summary>
            private double SumDimension(int ItemIndexToSumThrough)
            {
                // Children are read in index order, so the result is the distance from the content
                // start to the end of the given item.
                double totalDimension = 0;

                for (int i = 0; i <= ItemIndexToSumThrough; i++)
                {
                    switch (Orientation)
                    {
                        case Orientation.Horizontal:
                            totalDimension += ((FrameworkElement)InternalChildren[i]).DesiredSize.Width;
                            break;
                        case Orientation.Vertical:
                            totalDimension += ((FrameworkElement)InternalChildren[i]).DesiredSize.Height;
                            break;
                        default:
                            break;
                    }
                }

                return totalDimension;
            }


            #endregion

            #region Location property attached to children

            /// <summary>
            /// Sets the child location.
            /// </summary>
            /// <param name="element">The element.</param>
            /// <param name="point">The point.</param>
            public static void SetChildLocation(UIElement element, Point point)
            {
                element.SetValue(ChildLocationProperty, point);
            }

            /// <summary>
            /// Gets the child location.
            /// </summary>
            /// <param name="element">The element.</param>
            /// <returns></returns>
            public static Point GetChildLocation(UIElement element)
            {
                // GetValue returns the default Point (0, 0) for an element whose location was
                // never set.
                return (Point)element.GetValue(ChildLocationProperty);
            }

            #endregion

            #region Dependency properties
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

            /// <summary>
            /// Gets or sets the orientation.
            /// </summary>
            /// <value>The orientation.</value>
            public Orientation Orientation
            {
                get { return (Orientation)GetValue(OrientationProperty); }
                set { SetValue(OrientationProperty, value); }
            }

            /// <summary>
            /// Gets or sets the inertia.
            /// </summary>
            /// <value>The inertia.</value>
            public double Inertia
            {
                get
                {
                    return (double)GetValue(InertiaProperty);
                }
                set
                {
                    SetValue(InertiaProperty, value);
                }
            }

            /// <summary>
            /// Gets or sets whether the content is stretched across the panel.
            /// </summary>
            /// <value>Whether the content is stretched.</value>
            public bool StretchContent
            {
                get
                {
                    return (bool)GetValue(StretchContentProperty);
                }
                set
                {
                    SetValue(StretchContentProperty, value);
                }
            }

            public double MovementThreshold
            {
                get
                {
                    return (double)GetValue(MovementThresholdProperty);
                }
                set
                {
                    SetValue(MovementThresholdProperty, value);
                }
            }

            public bool DragContentWhenFullyVisible
            {
                get
                {
                    return (bool)GetValue(DragContentWhenFullyVisibleProperty);
                }
                set
                {
                    SetValue(DragContentWhenFullyVisibleProperty, value);
                }
            }

            public int SelectedIndex
            {
                get
                {
                    return (int)GetValue(SelectedIndexProperty);
                }
                set
                {
                    SetValue(SelectedIndexProperty, value);
                }
            }

            /// <summary>
            /// Moves TargetOffset so the selected item lies inside the parent's visible length, and
            /// subscribes the frame handler if the content is long enough to scroll.
            /// </summary>
            private static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                double newItemLength = 0;

                DirectManipulationStackPanel stack = d as DirectManipulationStackPanel;

                // Does nothing when there are no children or nothing is selected (-1).
                if (stack.InternalChildren.Count > 0 && stack.SelectedIndex > -1)
                {
                    FrameworkElement lastChild = stack.InternalChildren[stack.InternalChildren.Count - 1] as FrameworkElement;

                    // A last child with zero desired size has not been measured yet, as with one
                    // just added. It is measured here against the parent's size and the cross
                    // extent, and its length feeds only the scroll check at the end.
                    if (lastChild.DesiredSize.Width == 0 && lastChild.DesiredSize.Height == 0)
                    {
                        switch (stack.Orientation)
                        {
                            case Orientation.Horizontal:
                                lastChild.Measure(new Size(((FrameworkElement)stack.Parent).ActualWidth, stack._dimensionExtent));
                                newItemLength = lastChild.DesiredSize.Width;
                                break;
                            default:
                                lastChild.Measure(new Size(stack._dimensionExtent, ((FrameworkElement)stack.Parent).ActualHeight));
                                newItemLength = lastChild.DesiredSize.Height;
                                break;
                        }
                    }

                    // val is the end of the selected item and prevItemSum its start. Example:
                    // items of 100 each with index 3 give a start of 300 and an end of 400.
                    double val = stack.SumDimension(stack.SelectedIndex);
                    double prevItemSum = stack.SumDimension(stack.SelectedIndex - 1);

                    // If the item starts before the visible area, the target shifts so its start
                    // sits at 0. Example: target -350 and start 300 give -50, so the target
                    // becomes -300.
                    if (stack.TargetOffset + prevItemSum < 0)
                    {
                        stack.TargetOffset = stack.TargetOffset + Math.Abs(stack.TargetOffset + prevItemSum);
                    }
                    else
                    {
                        switch (stack.Orientation)
                        {
                            case Orientation.Horizontal:
                                // If the item ends at or past the parent's width, the target
                                // shifts so the item's end meets the parent's far edge. Example:
                                // target 0, end 400 and parent width 350 give a target of -50.
                                if (val + stack.TargetOffset >= ((FrameworkElement)stack.Parent).ActualWidth)
                                {
                                    stack.TargetOffset = stack.TargetOffset - (val + stack.TargetOffset - ((FrameworkElement)stack.Parent).ActualWidth);
                                }
                                break;
                            default:
                                if (val + stack.TargetOffset >= ((FrameworkElement)stack.Parent).ActualHeight)
                                {
                                    stack.TargetOffset = stack.TargetOffset - (val + stack.TargetOffset - ((FrameworkElement)stack.Parent).ActualHeight);
                                }
                                break;
                        }
                    }

                    // The frame handler is needed only when the content, plus the length of a
                    // newly measured last child, is longer than the parent, because only then can
                    // the offset move.
                    if ((stack.Orientation == Orientation.Horizontal &&
                             (stack._totalItemExtent + newItemLength) > ((FrameworkElement)stack.Parent).ActualWidth) ||
                            (stack.Orientation == Orientation.Vertical &&
                              (stack._totalItemExtent + newItemLength) > ((FrameworkElement)stack.Parent).ActualHeight))
                    {
                        if (stack._handlerAssigned == false)
                        {
                            stack._handlerAssigned = true;
                            CompositionTarget.Rendering += stack.CompositionTarget_RenderingHandler;
                        }
                    }
                }
            }

            public double ShowingListBegin
            {
                get
                {
                    return (double)GetValue(ShowingListBeginProperty);
                }
                set
                {
                    SetValue(ShowingListBeginProperty, value);
                }
            }

            public double ShowingListEnd
            {
                get
                {
                    return (double)GetValue(ShowingListEndProperty);
                }
                set
                {
                    SetValue(ShowingListEndProperty, value);
                }
            }

            public double EdgeItemFadeNumber
            {
                get
                {
                    return (double)GetValue(EdgeItemFadeNumberProperty);
                }
                set
                {
                    SetValue(EdgeItemFadeNumberProperty, value);
                }
            }

            public string DebugInfo
            {
                get
                {
                    return (string)GetValue(DebugInfoProperty);
                }
                set
                {
                    SetValue(DebugInfoProperty, value);
                }
            }

            #endregion

            #region Public Function
            /// <summary>
            /// Only LocationOffset changes. While the frame handler is subscribed, it will ease the
            /// offset back toward the unchanged TargetOffset.
            /// </summary>
            public void ScrollToTop()
            {
                LocationOffset = 0;
            }
            /// <summary>
            /// Aligns the end of the content with the parent's far edge. Example: parent width 300
            /// and content 500 give -200; content shorter than the parent gives a positive offset.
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
                    default:
                        break;
                }
            }
            #endregion
        }   
}
