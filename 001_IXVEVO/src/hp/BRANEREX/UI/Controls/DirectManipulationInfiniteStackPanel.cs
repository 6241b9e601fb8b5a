/*
 * Lays out children in a row or column that loops around, keeps the selected child centered, and
 * lets the pointer drag and fling them. A press starts a per-frame CompositionTarget.Rendering
 * loop. While the button is down, each frame's pointer delta moves LocationOffset, and
 * ComputeSelectedIndex steps SelectedIndex and shifts the offset back one slot whenever it passes
 * half a slot. After release, each frame spends a fraction of TargetOffset until it is nearly
 * zero, then the loop detaches. Setting SelectedIndex from outside becomes a TargetOffset glide
 * over the same loop, and MeasureOverride fixes the slot size and whether the layout wraps.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace hp.BRANEREX.UI.Controls
{
    public class DirectManipulationInfiniteStackPanel : Panel, IDirectManipulationPanel
    {
        #region Fields

        /// <summary>
        /// Width of one slot: the widest child's desired width plus its left and right margins. It
        /// is only ever raised, so it never shrinks when children get smaller or are removed.
        /// </summary>
        private double _slotWidth;
        /// <summary>
        /// Same rule for the height of one slot, using top and bottom margins.
        /// </summary>
        private double _slotHeight;

        /// <summary>
        /// Panel extent from the last measure, replaced by the slot size on an axis where the
        /// available size was infinite. Arranged items take _panelHeight in a row or _panelWidth in
        /// a column as their cross size.
        /// </summary>
        private double _panelWidth;
        private double _panelHeight;

        /// <summary>
        /// Half the panel's length along the orientation. _offsetCenterPoint is where a slot must
        /// start to be centered on it: width 500 and _slotWidth 100 give 250 and 200.
        /// </summary>
        private double _centerPoint;
        private double _offsetCenterPoint;

        /// <summary>
        /// Pointer position at the press, used only for the movement threshold. _lastPosition is
        /// the pointer at the previous frame, and _speed is the last frame's delta.
        /// </summary>
        private Point _startPosition;
        private Point _lastPosition;
        private Vector _speed;

        /// <summary>
        /// _moved turns true once the pointer leaves the threshold box and stays true until the
        /// next press. _internal marks the next SelectedIndex change as made by the panel itself,
        /// so OnSelectedIndexChanged does not turn it into a glide.
        /// </summary>
        private bool _moved;
        private bool _isDragging;
        private bool _internal;

        /// <summary>
        /// -1 when all children fit and the layout does not wrap. Otherwise it is ceil(Count / 2),
        /// which in a row is the number of slots placed from the selected item forward, the rest
        /// going before it: Count 5 gives 3, Count 4 gives 2.
        /// </summary>
        private int _wrapIndex = -1;

        /// <summary>
        /// Displacement of the whole strip from its resting place, kept within half a slot either
        /// way by ComputeSelectedIndex. AffectsArrange makes each change re-run the layout, which
        /// is how a drag or glide is drawn.
        /// </summary>
        public static readonly DependencyProperty LocationOffsetProperty =
            DependencyProperty.Register("LocationOffset",
            typeof(Point), typeof(DirectManipulationInfiniteStackPanel),
            new FrameworkPropertyMetadata(new Point(0.0, 0.0), FrameworkPropertyMetadataOptions.AffectsArrange, null));

        /// <summary>
        /// Distance still to glide after release or after an outside selection change. Each frame
        /// takes Inertia of it and passes that to ComputeSelectedIndex; by itself it does not
        /// affect arrange.
        /// </summary>
        public static readonly DependencyProperty TargetOffsetProperty =
            DependencyProperty.Register("TargetOffset",
            typeof(Point), typeof(DirectManipulationInfiniteStackPanel),
            new FrameworkPropertyMetadata(new Point(0.0, 0.0)));

        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation",
            typeof(Orientation), typeof(DirectManipulationInfiniteStackPanel),
            new FrameworkPropertyMetadata(Orientation.Vertical, FrameworkPropertyMetadataOptions.AffectsArrange, null));

        /// <summary>
        /// Fraction of the remaining TargetOffset used per frame. 0.12 leaves 88% for the next
        /// frame, so -80 becomes -70.4 after one frame.
        /// </summary>
        public static readonly DependencyProperty InertiaProperty =
            DependencyProperty.Register("Inertia", typeof(double),
            typeof(DirectManipulationInfiniteStackPanel),
            new FrameworkPropertyMetadata(0.12, FrameworkPropertyMetadataOptions.AffectsArrange, null));

        /// <summary>
        /// Pointer distance, along either axis, that a press must exceed before it counts as a
        /// drag; smaller moves leave it a click.
        /// </summary>
        public static readonly DependencyProperty MovementThresholdProperty =
            DependencyProperty.Register("MovementThreshold", typeof(double),
            typeof(DirectManipulationInfiniteStackPanel),
            new FrameworkPropertyMetadata(2.0));

        /// <summary>
        /// -1 until the first measure sets it to 0, and a change from -1 is never animated.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register("SelectedIndex", typeof(int),
            typeof(DirectManipulationInfiniteStackPanel),
            new FrameworkPropertyMetadata(-1, OnSelectedIndexChanged));

        /// <summary>
        /// Keeps the Rendering handler from being attached twice; every place that detaches it
        /// clears this flag.
        /// </summary>
        private bool _handlerAssigned;

        /// <summary>
        /// One delegate instance is kept, so the object that was added is the same one that is
        /// removed.
        /// </summary>
        private EventHandler CompositionTarget_RenderingHandler;
        #endregion

        public DirectManipulationInfiniteStackPanel()
        {
            // Preview events let the panel see the press even when a child handles it. The events
            // are not marked handled, so children still receive them.
            this.PreviewMouseLeftButtonDown += DirectManipulationInfiniteStackPanel_MouseLeftButtonDown;
            this.PreviewMouseLeftButtonUp += DirectManipulationInfiniteStackPanel_MouseLeftButtonUp;
            this.CompositionTarget_RenderingHandler = new EventHandler(CompositionTarget_Rendering);
            // Wrapped items are arranged partly outside the panel, so they are clipped. The
            // transparent background makes empty space hit-testable, so presses between items
            // start a drag too.
            this.ClipToBounds = true;
            this.Background = new SolidColorBrush(Colors.Transparent);
        }

        private void DirectManipulationInfiniteStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Drags start only when the layout wraps; a non-wrapping panel ignores the pointer.
            // Capture is taken in the frame handler once the threshold is passed, not here, so a
            // click still reaches the child.
            if (_wrapIndex > -1 && !_isDragging)
            {
                _isDragging = true;

                _startPosition = _lastPosition = Mouse.GetPosition(this);
                _moved = false;

                if (!_handlerAssigned)
                {
                    _handlerAssigned = true;
                    CompositionTarget.Rendering += this.CompositionTarget_RenderingHandler;
                }
            }
        }

        private void DirectManipulationInfiniteStackPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isDragging)
            {
                _isDragging = false;

                // Capture is held only if the drag passed the threshold.
                if (this.IsMouseCaptured)
                {
                    Mouse.Capture(null);
                }

                // Fling: the last frame's pointer delta times 10 gives the throw, rounded so the
                // glide ends on an item boundary. _slotWidth 100, LocationOffset.X 20, delta -8: round(100
                // / 100) = 1, i = 100, TargetOffset.X = -80, so the offset rises by 80 to 100, one
                // full item.
                if (_moved)
                {
                    if (_lastPosition.X != Mouse.GetPosition(this).X)
                    {
                        var i = _slotWidth * Math.Round((LocationOffset.X - (_lastPosition.X - Mouse.GetPosition(this).X) * 10) / _slotWidth);
                        this.TargetOffset = new Point(-i + LocationOffset.X, TargetOffset.Y);
                    }
                    else
                    {
                        // The pointer did not move on X since the last frame, so there is no
                        // throw. The glide removes exactly the current offset and the item settles
                        // back to center: LocationOffset.X 20 gives TargetOffset.X 20, spent as 20
                        // in all.
                        TargetOffset = LocationOffset;
                    }

                    // Both axes are computed whatever the orientation, but the glide reads only
                    // the axis of Orientation.
                    if (_lastPosition.Y != Mouse.GetPosition(this).Y)
                    {
                        var j = _slotHeight * Math.Round((LocationOffset.Y - (_lastPosition.Y - Mouse.GetPosition(this).Y) * 10) / _slotHeight);
                        this.TargetOffset = new Point(TargetOffset.X, -j + LocationOffset.Y);
                    }
                    else
                    {
                        // Same settle-to-center rule on Y, keeping the X just set.
                        TargetOffset = new Point(TargetOffset.X, LocationOffset.Y);
                    }
                }
            }
        }

        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            // Runs once per rendered frame. It follows the pointer while the button is down and
            // otherwise spends TargetOffset.
            if (_isDragging)
            {
                var position = Mouse.GetPosition(this);
                if (!_moved)
                {
                    var difference = _startPosition - position;
                    // Distance is measured from the press point, not from the last frame, so slow
                    // movement still crosses the threshold.
                    if (Math.Abs(difference.X) > this.MovementThreshold || Math.Abs(difference.Y) > this.MovementThreshold)
                    {
                        _moved = true;
                    }
                }

                if (_moved)
                {
                    // Positive when the pointer moved left or up. ComputeSelectedIndex subtracts
                    // it from LocationOffset, so the strip follows the pointer.
                    _speed = _lastPosition - position;

                    switch (this.Orientation)
                    {
                        case Orientation.Horizontal:
                            ComputeSelectedIndex(_speed.X);
                            break;
                        case Orientation.Vertical:
                            ComputeSelectedIndex(_speed.Y);
                            break;
                    }

                    if (!this.IsMouseCaptured)
                    {
                        // Taken once moving, so the drag keeps tracking the pointer after it
                        // leaves the panel.
                        Mouse.Capture(this);
                    }
                }

                // Updated on every frame, even before the threshold, so the distance covered
                // before the threshold is not replayed as one jump.
                _lastPosition = position;
            }
            else
            {
                switch (this.Orientation)
                {
                    case Orientation.Horizontal:
                        if (this.TargetOffset.X != 0)
                        {
                            // Each frame moves the strip by Inertia of the remaining target and
                            // keeps the rest. With Inertia 0.12 and TargetOffset.X -80, the offset
                            // rises 9.6 and the target becomes -70.4.
                            this.ComputeSelectedIndex(this.TargetOffset.X * this.Inertia);
                            this.TargetOffset = new Point(this.TargetOffset.X - (this.TargetOffset.X * this.Inertia), this.TargetOffset.Y);

                            // Under 0.1 left, the glide ends. The fling was rounded to a slot
                            // boundary, so LocationOffset has wrapped to near zero (20 plus 80
                            // reaches 100 and wraps at 50 to 0), and zeroing drops only the
                            // residue.
                            if (Math.Abs(this.TargetOffset.X) < 0.1)
                            {
                                LocationOffset = this.TargetOffset = new Point(0, 0);
                                this._handlerAssigned = false;
                                CompositionTarget.Rendering -= this.CompositionTarget_RenderingHandler;
                            }
                        }
                        else
                        {
                            // Nothing to glide, as after a plain click: the handler is detached.
                            this._handlerAssigned = false;
                            CompositionTarget.Rendering -= this.CompositionTarget_RenderingHandler;
                        }
                        break;
                    case Orientation.Vertical:
                        if (this.TargetOffset.Y != 0)
                        {
                            // Same glide on Y, stepping with _slotHeight.
                            this.ComputeSelectedIndex(this.TargetOffset.Y * this.Inertia);
                            this.TargetOffset = new Point(this.TargetOffset.X, this.TargetOffset.Y - (this.TargetOffset.Y * this.Inertia));

                            if (Math.Abs(this.TargetOffset.Y) < 0.1)
                            {
                                LocationOffset = this.TargetOffset = new Point(0, 0);
                                this._handlerAssigned = false;
                                CompositionTarget.Rendering -= this.CompositionTarget_RenderingHandler;
                            }
                        }
                        else
                        {
                            // Nothing to glide, as after a plain click: the handler is detached.
                            this._handlerAssigned = false;
                            CompositionTarget.Rendering -= this.CompositionTarget_RenderingHandler;
                        }
                        break;
                }
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            _panelWidth = availableSize.Width;
            _panelHeight = availableSize.Height;

            // Gives the first measure a selection. The old value is -1, so OnSelectedIndexChanged
            // applies it without a glide.
            if (this.SelectedIndex == -1)
            {
                this.SelectedIndex = 0;
            }

            foreach (FrameworkElement item in this.InternalChildren)
            {
                item.Measure(availableSize);

                // The stored size is compared, not reset per pass, so the slot keeps the largest
                // margin-inclusive width seen.
                if (_slotWidth < item.DesiredSize.Width + item.Margin.Left + item.Margin.Right)
                {
                    _slotWidth = item.DesiredSize.Width + item.Margin.Left + item.Margin.Right;
                }
                if (_slotHeight < item.DesiredSize.Height + item.Margin.Top + item.Margin.Bottom)
                {
                    _slotHeight = item.DesiredSize.Height + item.Margin.Top + item.Margin.Bottom;
                }
            }

            switch (Orientation)
            {
                case Orientation.Horizontal:
                    _centerPoint = availableSize.Width * 0.5;
                    _offsetCenterPoint = _centerPoint - _slotWidth * 0.5;

                    // Wraps only when the children together are longer than the panel: five items
                    // of 100 in 400 give 500 > 400 and _wrapIndex 3. An infinite available length
                    // never compares greater, so it never wraps.
                    if (InternalChildren.Count * _slotWidth > availableSize.Width)
                    {
                        _wrapIndex = (int)Math.Ceiling(InternalChildren.Count * 0.5);
                    }
                    else
                    {
                        _wrapIndex = -1;
                    }
                    break;
                case Orientation.Vertical:
                    _centerPoint = availableSize.Height * 0.5;
                    _offsetCenterPoint = _centerPoint - _slotHeight * 0.5;

                    if (InternalChildren.Count * _slotHeight > availableSize.Height)
                    {
                        _wrapIndex = (int)Math.Ceiling(InternalChildren.Count * 0.5);
                    }
                    else
                    {
                        _wrapIndex = -1;
                    }
                    break;
            }


            foreach (UIElement item in this.InternalChildren)
            {
                item.Measure(availableSize);
            }

            // With no limit on an axis, the panel asks for one slot there and uses that as its own
            // extent in arrange.
            if (Double.IsInfinity(availableSize.Width))
            {
                availableSize.Width = _panelWidth = _slotWidth;
            }
            if (Double.IsInfinity(availableSize.Height))
            {
                availableSize.Height = _panelHeight = _slotHeight;
            }

            return availableSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The wrap decision from the last measure picks the layout. Non-wrapping layouts
            // ignore LocationOffset and SelectedIndex.
            switch (Orientation)
            {
                case Orientation.Horizontal:
                    if (_wrapIndex > -1)
                    {
                        DoWrappingHorizontalLayout();
                    }
                    else
                    {
                        DoNonWrappingHorizontalLayout();
                    }
                    break;
                case Orientation.Vertical:
                    if (_wrapIndex > -1)
                    {
                        DoWrappingVerticalLayout();
                    }
                    else
                    {
                        DoNonWrappingVerticalLayout();
                    }
                    break;
            }

            return finalSize;
        }

        /// <summary>
        /// Forward steps from SelectedIndex to trueIndex, wrapping past the end. Count 5,
        /// SelectedIndex 3, trueIndex 1 gives 3 (3, 4, 0, 1). A SelectedIndex at or past the end
        /// wraps to 0 on its first step.
        /// </summary>
        private int ComputeVirtualIndex(int trueIndex)
        {
            int pSelectedIndex = SelectedIndex;
            int virtualIndex = 0;
            while (pSelectedIndex != trueIndex)
            {
                virtualIndex++;
                if (pSelectedIndex >= InternalChildren.Count - 1)
                {
                    pSelectedIndex = 0;
                }
                else
                {
                    pSelectedIndex++;
                }
            }
            return virtualIndex;
        }

        /// <summary>
        /// Same forward count as above, starting from the given index instead of SelectedIndex.
        /// OnSelectedIndexChanged uses it to count between the old and new values.
        /// </summary>
        private int ComputeVirtualIndex(int trueIndex, int selectedIndex)
        {
            int pSelectedIndex = selectedIndex;
            int virtualIndex = 0;
            while (pSelectedIndex != trueIndex)
            {
                virtualIndex++;
                if (pSelectedIndex >= InternalChildren.Count - 1)
                {
                    pSelectedIndex = 0;
                }
                else
                {
                    pSelectedIndex++;
                }
            }
            return virtualIndex;
        }

        /// <summary>
        /// Routes a displacement to the axis of Orientation. Both drag and glide pass through here,
        /// so every pointer-driven SelectedIndex change happens below.
        /// </summary>
        private void ComputeSelectedIndex(double value)
        {
            switch (Orientation)
            {
                case Orientation.Horizontal:
                    ComputeSelectedIndexForHorizontalLayout(value);
                    break;
                case Orientation.Vertical:
                    ComputeSelectedIndexForVerticalLayout(value);
                    break;
            }
        }

        private void ComputeSelectedIndexForHorizontalLayout(double value)
        {
            // % keeps value's sign and caps a step below one item width, so the selection moves at
            // most one item per call: _slotWidth 100, value 250 gives v 50.
            var v = value % _slotWidth;

            // Past half an item, the neighbour is nearer the center. The index steps, wrapping at
            // both ends, and the offset shifts by one width to stay within ±_slotWidth/2. _slotWidth 100, offset
            // 40, v -20: 60 > 50, index -1, offset -40.
            if (this.LocationOffset.X - v > _slotWidth * 0.5)
            {
                // Set just before the index changes, so OnSelectedIndexChanged treats the change
                // as internal and starts no glide.
                _internal = true;

                if (SelectedIndex == 0)
                {
                    // Stepping back from the first item wraps to the last.
                    SelectedIndex = InternalChildren.Count - 1;
                }
                else
                {
                    SelectedIndex -= 1;
                }

                this.LocationOffset = new Point((this.LocationOffset.X - v) - _slotWidth, this.LocationOffset.Y);
            }
            else if (this.LocationOffset.X - v < -_slotWidth * 0.5)
            {
                _internal = true;

                if (SelectedIndex == InternalChildren.Count - 1)
                {
                    // Stepping forward from the last item wraps to the first.
                    SelectedIndex = 0;
                }
                else
                {
                    SelectedIndex += 1;
                }

                this.LocationOffset = new Point((this.LocationOffset.X - v) + _slotWidth, this.LocationOffset.Y);
            }
            else
            {
                _internal = false;
                this.LocationOffset = new Point(this.LocationOffset.X - v, this.LocationOffset.Y);
            }
        }

        private void ComputeSelectedIndexForVerticalLayout(double value)
        {
            // Same rules as the horizontal case, on Y with _slotHeight.
            var v = value % _slotHeight;
            if (this.LocationOffset.Y - v > _slotHeight * 0.5)
            {
                _internal = true;

                if (SelectedIndex == 0)
                {
                    SelectedIndex = InternalChildren.Count - 1;
                }
                else
                {
                    SelectedIndex -= 1;
                }

                this.LocationOffset = new Point(this.LocationOffset.X, (this.LocationOffset.Y - v) - _slotHeight);
            }
            else if (this.LocationOffset.Y - v < -_slotHeight * 0.5)
            {
                _internal = true;

                if (SelectedIndex == InternalChildren.Count - 1)
                {
                    SelectedIndex = 0;
                }
                else
                {
                    SelectedIndex += 1;
                }

                this.LocationOffset = new Point(this.LocationOffset.X, (this.LocationOffset.Y - v) + _slotHeight);
            }
            else
            {
                _internal = false;
                this.LocationOffset = new Point(this.LocationOffset.X, this.LocationOffset.Y - v);
            }
        }

        /// <summary>
        /// Items whose forward distance is below _wrapIndex go right of the centered selected slot,
        /// the rest to its left. With Count 5 and SelectedIndex 1, items 1, 2, 3 get distances 0,
        /// 1, 2; item 4 (distance 3) gets n 2 and item 0 gets n 1, giving the order 4, 0, 1, 2, 3.
        /// </summary>
        private void DoWrappingHorizontalLayout()
        {
            for (int i = 0; i < InternalChildren.Count; i++)
            {
                var item = InternalChildren[i];

                if (item != null)
                {
                    var virtualIndex = ComputeVirtualIndex(i);
                    if (virtualIndex >= _wrapIndex)
                    {
                        int n;
                        // n is the backward distance from the selected item to i, wrapping past
                        // the start.
                        if (i < this.SelectedIndex)
                        {
                            n = this.SelectedIndex - i;
                        }
                        else
                        {
                            n = this.SelectedIndex + (InternalChildren.Count - i);
                        }

                        // Every position shifts by LocationOffset, so a drag moves all items
                        // together.
                        item.Arrange(new Rect(this.LocationOffset.X + _offsetCenterPoint - n * _slotWidth,
                            this.LocationOffset.Y, _slotWidth, _panelHeight));
                    }
                    else
                    {
                        item.Arrange(new Rect(this.LocationOffset.X + virtualIndex * _slotWidth + _offsetCenterPoint,
                            this.LocationOffset.Y, _slotWidth, _panelHeight));
                    }
                }
            }
        }

        private void DoNonWrappingHorizontalLayout()
        {
            // Centers the whole block: width 500 with three slots of 100 puts the first at 100.
            double translationX = _centerPoint - this.InternalChildren.Count * _slotWidth * 0.5;

            for (int i = 0; i < InternalChildren.Count; i++)
            {
                var item = InternalChildren[i];

                if (item != null)
                {
                    item.Arrange(new Rect(translationX + i * _slotWidth, 0, _slotWidth, _panelHeight));
                }
            }
        }

        /// <summary>
        /// Same placement as the horizontal wrap, on Y, except for the split rule below.
        /// </summary>
        private void DoWrappingVerticalLayout()
        {
            for (int i = 0; i < InternalChildren.Count; i++)
            {
                var item = InternalChildren[i];

                if (item != null)
                {
                    var virtualIndex = ComputeVirtualIndex(i);

                    // Unlike the horizontal layout, the split depends on whether the forward slot
                    // would start past the bottom edge, not on _wrapIndex. Height 300, _slotHeight 50,
                    // center offset 125: virtual 4 starts at 325 and goes above.
                    if (virtualIndex * _slotHeight + _offsetCenterPoint > _panelHeight)
                    {
                        int n;
                        if (i < this.SelectedIndex)
                        {
                            n = this.SelectedIndex - i;
                        }
                        else
                        {
                            n = this.SelectedIndex + (InternalChildren.Count - i);
                        }

                        item.Arrange(new Rect(this.LocationOffset.X, this.LocationOffset.Y + _offsetCenterPoint - n * _slotHeight, _panelWidth, _slotHeight));
                    }
                    else
                    {
                        item.Arrange(new Rect(this.LocationOffset.X,
                            this.LocationOffset.Y + virtualIndex * _slotHeight + _offsetCenterPoint, _panelWidth, _slotHeight));
                    }
                }
            }
        }

        private void DoNonWrappingVerticalLayout()
        {
            // Centers the block vertically by the same rule as the horizontal case.
            double translationY = _centerPoint - this.InternalChildren.Count * _slotHeight * 0.5;

            for (int i = 0; i < InternalChildren.Count; i++)
            {
                var item = InternalChildren[i];

                if (item != null)
                {
                    item.Arrange(new Rect(0, translationY + i * _slotHeight, _panelWidth, _slotHeight));
                }
            }
        }

        public Point LocationOffset
        {
            get
            {
                return (Point)GetValue(LocationOffsetProperty);
            }

            set
            {
                this.SetValue(LocationOffsetProperty, value);
            }
        }

        public Point TargetOffset
        {
            get { return (Point)GetValue(TargetOffsetProperty); }
            set { SetValue(TargetOffsetProperty, value); }
        }

        public Orientation Orientation
        {
            get
            {
                return (Orientation)GetValue(OrientationProperty);
            }
            set
            {
                this.SetValue(OrientationProperty, value);
            }
        }

        public double Inertia
        {
            get { return (double)GetValue(InertiaProperty); }
            set { SetValue(InertiaProperty, value); }
        }

        public double MovementThreshold
        {
            get { return (double)GetValue(MovementThresholdProperty); }
            set { SetValue(MovementThresholdProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        /// <summary>
        /// Runs for every SelectedIndex change. An outside change while wrapping becomes a glide:
        /// the index is put back to its old value and TargetOffset gets the distance, so
        /// SelectedIndex then changes item by item as the glide passes each one.
        /// </summary>
        private static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var pStackPanel = d as DirectManipulationInfiniteStackPanel;

            var oldValue = (int)e.OldValue;
            var newValue = (int)e.NewValue;
            // The flag marks one internal assignment, so it is cleared as that change arrives.
            bool isInternal = pStackPanel._internal;
            pStackPanel._internal = false;
            // Skipped when not wrapping, for the first assignment from -1, and for changes the
            // panel made itself.
            if (pStackPanel._wrapIndex > -1 && oldValue != -1 && oldValue != newValue && !isInternal)
            {
                //Virtualize the selected index
                int vdiff = pStackPanel.ComputeVirtualIndex(oldValue, newValue);

                switch (pStackPanel.Orientation)
                {
                    case Orientation.Horizontal:
                        // Takes the shorter way round. With _wrapIndex 3 and Count 5, vdiff 3
                        // glides backward 3 slots (negative target, offset rises, index goes 1, 0,
                        // 4, 3). Old 1 and new 2 give vdiff 4 > 3, so it glides forward Count - 4
                        // = 1 slot instead; a tie goes backward.
                        if (vdiff > pStackPanel._wrapIndex)
                        {
                            pStackPanel.TargetOffset =
                                new Point((pStackPanel.InternalChildren.Count - vdiff) * pStackPanel._slotWidth + pStackPanel.TargetOffset.X,
                                pStackPanel.TargetOffset.Y);
                        }
                        else
                        {
                            // Adds to any glide already under way rather than replacing it.
                            pStackPanel.TargetOffset = new Point(-vdiff * pStackPanel._slotWidth + pStackPanel.TargetOffset.X,
                                pStackPanel.TargetOffset.Y);
                        }
                        break;
                    case Orientation.Vertical:
                        if (vdiff > pStackPanel._wrapIndex)
                        {
                            pStackPanel.TargetOffset = new Point(pStackPanel.TargetOffset.X,
                                (pStackPanel.InternalChildren.Count - vdiff) * pStackPanel._slotHeight + pStackPanel.TargetOffset.Y);
                        }
                        else
                        {
                            pStackPanel.TargetOffset = new Point(pStackPanel.TargetOffset.X, -vdiff * pStackPanel._slotHeight + pStackPanel.TargetOffset.Y);
                        }
                        break;
                }

                // Put back through the internal flag; the nested callback sees isInternal, clears
                // it and does nothing.
                pStackPanel._internal = true;
                pStackPanel.SelectedIndex = oldValue;

                // Starts the frame loop if no drag or glide already has it running.
                if (!pStackPanel._handlerAssigned)
                {
                    pStackPanel._handlerAssigned = true;
                    CompositionTarget.Rendering += pStackPanel.CompositionTarget_RenderingHandler;
                }
            }
        }

        public void ScrollToTop()
        {
        }

        public void ScrollToBottom()
        {
        }
    }
}
