using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Markup;
using System.Threading;

namespace IXVEVO.Visuals
{
    /// <summary>
    /// Interaction logic for VirtualizedScroller.xaml
    /// </summary>
    public partial class VirtualizedScroller : System.Windows.Controls.UserControl
    {
        /// <value>
        /// The time mouse has to be over an item in order for the HoveredOverItem event to be thrown.
        /// </value>
        private const int HOVER_TIME = 1500;

        /// <value>
        /// The distance mouse on an item can move and still have it classified as a click.
        /// </value>
        private const int MOVEMENT_ERROR = 5;

        /// <value>
        /// Extra items that the ScrollViewer will have to always have context.
        /// </value>
        private const int EXTRA_ITEMS = 6;

        /// <value>
        /// The decrement the momentum by after each scroll.
        /// </value>
        private const int MOMENTUM_DECELERATION = 20;

        /// <value>
        /// The number of pixels past the last item the scroller can move.
        /// </value>
        public const int MAX_DISTANCE_PAST_ITEMS = 25;

        /// <value>
        /// The time that it takes a mouse press and release to be classified as a click.
        /// </value>
        private const int CLICK_TIME = 150;

        /// <value>
        /// The time the thread sleeps.
        /// </value>
        /// <remarks>
        /// This constant is used for scrolling calculations.
        /// The more it sleeps, the more jumps and less smooth the 
        /// scrolling will be.
        /// </remarks>
        private const int SCROLL_SLEEPTIME = 30;

        /// <value>
        /// The amount of pixels autoscroll moves at a time.
        /// </value>
        private const int AUTO_SCROLL_DIST = 50;

        /// <value>
        /// The movement threshhold before deslecting on a drag and drop operation.
        /// </value>
        private const int DESELECT_THRESHOLD = 5;

        /// <value>
        /// The movement threshhold on a mouse down where if the item is released
        /// the same item will not be selected.
        /// </value>
        private const int DRAGGING_THRESHOLD = 10;

        public static readonly DependencyProperty ItemStyleProperty = DependencyProperty.Register("ItemStyle", typeof(Style), typeof(VirtualizedScroller));

        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(VirtualizedScroller));

        public static readonly RoutedEvent SelectionEvent = EventManager.RegisterRoutedEvent("Selection", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(VirtualizedScroller));

        /// <summary>
        /// The style of the items child, any item may overwrite this
        /// change must be propogated to all items.
        /// </summary>
        public Style ItemStyle
        {
            get
            {
                return (Style)this.GetValue(ItemStyleProperty);
            }
            set
            {
                // The existing items are restyled before the value is stored. New items read
                // ItemStyle in InitializeItem.
                this.UpdateItemStyles(value);
                this.SetValue(ItemStyleProperty, value);
            }
        }

        /// <summary>
        /// Determines the orientation of the scroller.  
        /// Orientation Vertical means the items trail down with the 
        /// scroll bar on the vertical axis.  
        /// Orientation Horizontal means the items trail to the right with the
        /// scroll bar on the horizontal axis.
        /// </summary>
        public System.Windows.Controls.Orientation Orientation
        {
            get
            {
                return (System.Windows.Controls.Orientation)this.GetValue(OrientationProperty);
            }
            set
            {
                this.SetValue(OrientationProperty, value);
            }
        }

        /// <summary>
        /// Determines if the scroller has enough items to scroll
        /// with respect to the scroller size.  If it is false,
        /// scrolling, auto-bouncing back, and momentum will be disabled.
        /// </summary>
        /// <remarks>
        /// This is found at run-time, even if you set it, it will be recalculated at run-time.
        /// </remarks>
        /// <returns>
        /// True if the contents are long enough to scroll.
        /// </returns>
        public bool Scrollable
        {
            get
            {
                if (this.Count < 1)
                {
                    return false;
                }

                Point origin = new Point(0, 0);

                FrameworkElement child = (FrameworkElement)this._visibleItems[0];
                FrameworkElement lastChild = (FrameworkElement)this._visibleItems[this._visibleItems.Count - 1];

                if (this.Orientation == Orientation.Vertical)
                {
                    if (this._scrollable == true)
                    {
                        // The scroller is non-scrollable only when all data is loaded, the first
                        // item is pushed past the leading edge, and the last item still ends
                        // before the far edge. In every other case _scrollable alone decides.
                        if (this.FirstDataIndex == 0 && this.LastDataIndex == this.ItemData.Count - 1)
                        {
                            Point firstTop = child.TranslatePoint(origin, this.Scroller);

                            if (firstTop.Y > 0)
                            {
                                Point lastEnd = lastChild.TranslatePoint(origin, this.Scroller);

                                return ((lastEnd.Y + lastChild.ActualHeight >= this.Scroller.ActualHeight) ? true : false);
                            }
                        }
                        return true;
                    }
                    return false;
                }
                else
                {
                    if (this._scrollable == true)
                    {
                        if (this.FirstDataIndex == 0 && this.LastDataIndex == this.ItemData.Count - 1)
                        {
                            Point firstTop = child.TranslatePoint(origin, this.Scroller);

                            if (firstTop.X > 0)
                            {
                                Point lastEnd = lastChild.TranslatePoint(origin, this.Scroller);

                                return ((lastEnd.X + lastChild.ActualWidth >= this.Scroller.ActualWidth) ? true : false);
                            }
                        }
                        return true;
                    }
                    return false;
                }
            }
            set
            {
                this._scrollable = value;
            }
        }

        /// <remarks>
        /// NOTE: This is a UIElement.
        /// </remarks>
        public FrameworkElement SelectedItem
        {
            get
            {
                if (this._selectedItem != null)
                {
                    return this._selectedItem.Content as FrameworkElement;
                }
                return null;
            }
        }

        /// <remarks>
        /// This is a new ArrayList.
        /// </remarks>
        public ArrayList VisibleItems
        {
            get
            {
                ArrayList ret = new ArrayList();
                foreach (ListBoxItem item in this._visibleItems)
                {
                    ret.Add(item.Content);
                }
                return ret;
            }
        }

        /// <value>
        /// The index in the visble items of the highest data item.
        /// </value>
        private int LastDataIndex
        {
            get
            {
                // _visibleItems always holds a contiguous run of ItemData starting at
                // FirstDataIndex. Every add, insert and remove has to keep that true.
                return this.FirstDataIndex + this._visibleItems.Count - 1;
            }
        }

        /// <value>
        /// The number of items in the ScrollViewer.
        /// </value>
        public int Count
        {
            get
            {
                return this.ItemData.Count;
            }
        }

        /// <value>
        /// True if the scroll viewer has all of the Visibility.Visible items it can fit.
        /// </value>
        /// <remarks>
        /// This uses RoomInBack and RoomInFront so if you change those to not return either
        /// the item looking for more items in that direction, or when there are no more items to add,
        /// then change it here.
        /// </remarks>
        private bool IsFull
        {
            get
            {
                return !(this.RoomInFront || this.RoomInBack);
            }
        }

        /// <summary>
        /// Determines if the ScrollViewer needs more items in either direction.
        /// </summary>
        private bool HasRoom
        {
            get
            {
                return this.RoomInFront || this.RoomInBack;
            }
        }

        /// <summary>
        /// Determines if the ScrollViewer can fit more items in the front without overflow.
        /// </summary>
        private bool RoomInFront
        {
            get
            {
                // Until more than EXTRA_ITEMS + 2 items exist, there is always said to be room, so
                // small lists keep getting items.
                if (this._visibleItems.Count <= VirtualizedScroller.EXTRA_ITEMS + 2)
                {
                    return true;
                }

                Point origin = new Point(0, 0);

                // Room at the front means the third item's trailing edge is still below the
                // viewport top and more data exists before the first item shown.
                FrameworkElement third = (FrameworkElement)this._visibleItems[2];

                if (this.Orientation == System.Windows.Controls.Orientation.Vertical)
                {
                    Point thirdTop = third.TranslatePoint(origin, this.Scroller);

                    if (thirdTop.Y + third.ActualHeight > 0 && this.FirstDataIndex != 0)
                    {
                        return true;
                    }
                }
                else
                {
                    Point thirdLeft = third.TranslatePoint(origin, this.Scroller);

                    if (thirdLeft.X + third.ActualWidth > 0 && this.FirstDataIndex != 0)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Determines if the ScrollViewer can fit more items in the back without overflow.
        /// </summary>
        private bool RoomInBack
        {
            get
            {
                if (this._visibleItems.Count <= VirtualizedScroller.EXTRA_ITEMS + 2)
                {
                    return true;
                }

                Point origin = new Point(0, 0);

                // Room at the back means the third item from the end starts before the viewport's
                // far edge and data remains after the last item shown.
                FrameworkElement third = (FrameworkElement)this._visibleItems[this._visibleItems.Count - 3];

                if (this.Orientation == System.Windows.Controls.Orientation.Vertical)
                {
                    Point thirdBottom = third.TranslatePoint(origin, this.Scroller);

                    if (thirdBottom.Y < this.Scroller.ActualHeight && this.LastDataIndex != this.ItemData.Count - 1)
                    {
                        return true;
                    }
                }
                else
                {
                    Point thirdRight = third.TranslatePoint(origin, this.Scroller);

                    if (thirdRight.X < this.Scroller.ActualWidth && this.LastDataIndex != this.ItemData.Count - 1)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Gets the items in the control for use in the control.
        /// </summary>
        /// <remarks>
        /// Please call the VirtualizeAll() to virtualize and save memory.
        /// </remarks>
        /// <returns>
        /// All of the VisibleItems this item housed.
        /// </returns>
        public UIElementCollection GetItems()
        {
            UIElementCollection ret = new UIElementCollection(this, this);

            FrameworkElement ItemContent;

            foreach (object o in this.ItemData)
            {
                ItemContent = this.GetNewItemContent(o);

                ret.Add(ItemContent);
            }

            return ret;
        }

        public IVirtualizable GetVisibleItemFromDataIndex(int i)
        {
            if (this.FirstDataIndex <= i && i <= this.LastDataIndex)
            {
                // This returns null for data indices outside the loaded range.
                return ((ListBoxItem)this._visibleItems[i - this.FirstDataIndex]).Content as IVirtualizable;
            }
            return null;
        }

        /// <summary>
        /// Thrown when an item is selected (clicked).
        /// </summary>
        public event SelectionChangedEventHandler ItemSelected = null;

        /// <summary>
        /// Thrown when the selected item is unselected. Note that simply switching
        /// items does not throw this event.
        /// </summary>
        public event SelectionChangedEventHandler ItemUnSelected = null;

        /// <summary>
        /// Thrown when the selected item is clicked again.
        /// </summary>
        public event SelectionChangedEventHandler ItemReSelected = null;

        public event SelectionChangedEventHandler HoveredOverItem = null;

        /// <summary>
        /// Thrown when an item is dragged out.
        /// </summary>
        /// <remarks>
        /// If you have a drag behavior, it is recommened
        /// that you handle this event and turn it into
        /// your drag behavior.
        /// </remarks>
        public event SelectionChangedEventHandler ItemDraggedOut = null;

        /// <value>
        /// Important: True if we allow scrolling (scroller can scroll), even if scrollable is set as false.
        /// </value>
        /// <remarks>
        /// This is here so that backwards compatibility is kept with
        /// how scroller was scrolled before making virtualization and
        /// scrolling more streamlined and fluid with respect to
        /// its virtualzied items.
        /// </remarks>
        public bool _scrollable = true;

        /// <value>
        /// The current item mouse is over.
        /// </value>
        private ListBoxItem CurrentItem;

        /// <value>
        /// The currently selected item.
        /// </value>
        private ListBoxItem _selectedItem;

        /// <summary>
        /// The click hover thread to timeout a click.
        /// </summary>
        private Thread HoverThread;

        /// <value>
        /// The start point of the mouse before a screen scroll.
        /// </value>
        private System.Windows.Point LastScrollPoint;

        /// <value>
        /// Negative if moving down/right
        /// Positive if moving up/left
        /// </value>
        private int Momentum;

        /// <value>
        /// Determines the index of the first item only in respect to ItemData.
        /// </value>
        private int FirstDataIndex;

        /// <value>
        /// The momentum scroll thread.
        /// </value>
        private Thread MomentumThread;

        /// <value>
        /// The point the mouse started when pressed down.
        /// </value>
        private Point MouseDownPoint;

        private int SelectedIndex = -1;

        /// <summary>
        /// The internal list of the items currently visible in the scrollviewer.
        /// </summary>
        private UIElementCollection _visibleItems;

        /// <value>
        /// The ArrayList of all the items in this control's Children.
        /// </value>
        public ArrayList ItemData;

        /// <summary>
        /// The constructor the virtualized scroller.
        /// </summary>
        public VirtualizedScroller()
        {
            this.InitializeComponent();

            this._visibleItems = this.ItemsPanel.Children;
            this.ItemData = new ArrayList();

            this.ItemsPanel.MouseDown += new MouseButtonEventHandler(TheSelector_MouseDown);

            this.MomentumThread = new Thread(this.ScrollMomentum);

            MouseDownPoint = new Point(-1, -1);
        }

        private void ItemsPanel_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.ItemsPanel.Orientation = this.Orientation;

            if (this.Orientation == System.Windows.Controls.Orientation.Vertical)
            {
                // The panel is made effectively unbounded along the scroll axis, so its size never
                // limits the offset. The margin and recycling keep it in range.
                this.ItemsPanel.Height = double.MaxValue;
            }
            else
            {
                this.ItemsPanel.Width = double.MaxValue;
            }
        }

        /// <summary>
        /// Adds an item to the scroller.
        /// </summary>
        /// <remarks>
        /// Note that the item must derive from IVirtualizable.
        /// </remarks>
        /// <exception cref="ArgumentException">
        /// Indicates the child does not derive from IVirtualizable 
        /// and cannot be added.
        /// </exception>
        /// <param name="newChild">The FrameworkElement to add.</param>
        public void AddItem(FrameworkElement newChild)
        {
            // Figure out where the child goes.
            try
            {
                // The data is stored before the visual is created, so a failed cast doesn't change
                // either list. Any exception from GenerateData is turned into the same
                // ArgumentException.
                this.ItemData.Add(((IVirtualizable)newChild).GenerateData());
            }
            catch
            {
                // Throw an exception.
                throw new ArgumentException("Item must implement IVirtualizable.");
            }

            // A new item gets a visual only while there is space at the back and the loaded run
            // reached the end before it. Otherwise it stays as data and is bound later by
            // recycling.
            if (this.RoomInBack && this.LastDataIndex == this.ItemData.Count - 2)
            {
                ListBoxItem newItem = CreateItem(newChild);

                this._visibleItems.Add(newItem);
            }
        }

        /// <summary>
        /// Inserts an item at a given index in the scroller.
        /// </summary>
        /// <remarks>
        /// Note that the item must derive from IVirtualizable.
        /// </remarks>
        /// <exception cref="ArgumentException">
        /// Indicates the child does not derive from IVirtualizable 
        /// and cannot be added.
        /// </exception>
        /// <param name="index">The index of the item.</param>
        /// <param name="newChild">The FrameworkElement to add.</param>
        public void InsertItem(int index, FrameworkElement newChild)
        {
            // Figure out where the child goes.
            try
            {
                this.ItemData.Insert(index, ((IVirtualizable)newChild).GenerateData());
            }
            catch
            {
                // Throw an exception.
                throw new ArgumentException("Item must implement IVirtualizable.");
            }

            // Only an insert inside the loaded range changes the visuals. When the scroller is
            // full, the last item is removed first so the count stays the same.
            if (this.FirstDataIndex <= index && index <= this.LastDataIndex)
            {
                if (this.IsFull)
                {
                    this._visibleItems.RemoveAt(this._visibleItems.Count - 1);
                }

                ListBoxItem newItem = this.CreateItem(newChild);

                if (index - this.FirstDataIndex < this._visibleItems.Count)
                {
                    this._visibleItems.Insert(index - this.FirstDataIndex, newItem);
                }
                else
                {
                    this._visibleItems.Add(newItem);
                }
            }
            // An insert before the loaded range moves the whole run one place up.
            else if (index < this.FirstDataIndex)
            {
                this.FirstDataIndex++;
            }
        }

        /// <summary>
        /// Removes an item from the scroller.
        /// </summary>
        /// <remarks>
        /// Note that the item must derive from IVirtualizable.
        /// </remarks>
        /// <exception cref="ArgumentException">
        /// Indicates the child does not derive from IVirtualizable 
        /// and cannot be removed.
        /// </exception>
        /// <param name="childToRemove">The FrameworkElement to remove.</param>
        public void RemoveItem(FrameworkElement childToRemove)
        {
            // Remove the child.
            // Figure out where the child goes.
            int displayIndex;

            try
            {
                // The data is looked up with ArrayList.IndexOf, so a match depends on the Equals
                // of the generated data.
                displayIndex = this.ItemData.IndexOf(((IVirtualizable)childToRemove).GenerateData());
            }
            catch
            {
                // Throw an exception.
                throw new ArgumentException("Item must implement IVirtualizable.");
            }

            // If no match is found the index is -1, and ItemData.RemoveAt throws for -1.
            this.RemoveAt(displayIndex);
        }

        /// <summary>
        /// Removes the child in the given postion.
        /// </summary>
        /// <param name="i">The index of the child to remove.</param>
        public void RemoveAt(int i)
        {
            this.ItemData.RemoveAt(i);

            if (this.FirstDataIndex <= i && i <= this.LastDataIndex)
            {
                this._visibleItems.RemoveAt(i - this.FirstDataIndex);

                // After removing a shown item, the next data entry is loaded at the back so the
                // run stays contiguous and filled.
                if (this.HasRoom && this.LastDataIndex < this.ItemData.Count - 1)
                {
                    ListBoxItem newItem = this.CreateItem(this.ItemData[this.LastDataIndex + 1]);

                    this._visibleItems.Add(newItem);
                }
            }

            // A removal before the loaded range moves the whole run one place down, so the start
            // index is moved with it.
            if (i < this.FirstDataIndex)
            {
                this.FirstDataIndex--;
            }
        }

        /// <summary>
        /// Clears all items from the ScrollViewer.
        /// </summary>
        public void ResetItems()
        {
            // The running thread is stopped before clearing so it doesn't touch items that are
            // being removed.
            if (this.MomentumThread != null)
            {
                if (this.MomentumThread.IsAlive)
                {
                    this.MomentumThread.Abort();
                }
            }

            if (this.Orientation == Orientation.Vertical)
            {
                this.Scroller.ScrollToVerticalOffset(0);
            }
            else
            {
                this.Scroller.ScrollToHorizontalOffset(0);
            }

            this._visibleItems.Clear();
            this.ItemData.Clear();

            // The margin and FirstDataIndex are reset together, so the next item added starts at
            // the origin.
            this.ItemsPanel.Margin = new Thickness(0, 0, 0, 0);

            this.FirstDataIndex = 0;

            this._selectedItem = null;
            this.SelectedIndex = -1;

            this.CurrentItem = null;
        }

        private ListBoxItem CreateItem(object data)
        {
            FrameworkElement ItemContent = this.GetNewItemContent(data);

            ListBoxItem ret = new ListBoxItem();

            ret.Content = ItemContent;

            InitializeItem(ret);

            return ret;
        }

        private ListBoxItem CreateItem(FrameworkElement content)
        {
            ListBoxItem ret = new ListBoxItem();

            ret.Content = content;
            // Reused content may have been virtualized before, so it is restored before it is
            // shown.
            if (((IVirtualizable)content).IsVirtualized())
            {
                ((IVirtualizable)content).UnVirtualize();
            }

            InitializeItem(ret);

            return ret;
        }

        private void InitializeItem(ListBoxItem newChild)
        {
            // Register the name.
            int i = 1;

            // Names are made unique by appending a counter to the current tick count. This is
            // needed because RegisterName throws on a duplicate name.
            while (this.FindName("Child" + System.DateTime.Now.Ticks + i) != null)
            {
                i++;
            }

            newChild.Name = "Child" + System.DateTime.Now.Ticks + i;

            this.RegisterName(newChild.Name, newChild);

            // Set default properties.
            newChild.Visibility = Visibility.Visible;

            // Set style.
            newChild.Style = this.ItemStyle;
        }

        public void SelectItem(ListBoxItem item)
        {
            if (this._selectedItem != null)
            {
                this._selectedItem.IsSelected = false;
            }

            this._selectedItem = item;

            this._selectedItem.IsSelected = true;

            // SelectedIndex is a data index, not a visual one, so it keeps pointing at the same
            // entry after recycling.
            this.SelectedIndex = this._visibleItems.IndexOf(item) + this.FirstDataIndex;
        }

        public void DeselectItem()
        {
            if (this._selectedItem != null)
            {
                this._selectedItem.IsSelected = false;

                this._selectedItem = null;

                this.SelectedIndex = -1;

                if (this.ItemUnSelected != null)
                {
                    this.ItemUnSelected(this, new SelectionChangedEventArgs(VirtualizedScroller.SelectionEvent, new ArrayList(), new ArrayList()));
                }
            }
        }

        /// <summary>
        /// Updates the Style of each child.
        /// </summary>
        /// <param name="value">The new style.</param>
        private void UpdateItemStyles(Style value)
        {
            foreach (ListBoxItem child in this._visibleItems)
            {
                child.Style = value;
            }
        }

        private int FindItemIndex(IVirtualizable search)
        {
            object temp = search.GenerateData();

            for (int i = 0; i < this.ItemData.Count; i++)
            {
                // The first entry whose generated data is Equal to the search item is returned, so
                // of two duplicates only the first can be found.
                if (temp.Equals(this.ItemData[i]))
                {
                    return i;
                }
            }

            return -1;
        }

        public void UpdateItem(int i, object data)
        {
            // Update the data.
            this.ItemData[i] = data;

            // Update the item if it is visible.
            if (i >= this.FirstDataIndex && i <= this.LastDataIndex)
            {
                ((IVirtualizable)((ListBoxItem)this._visibleItems[i - this.FirstDataIndex]).Content).InitializeFromData(data);
            }
        }

        /// <summary>
        /// Initializes the scroll event for the scroller.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The RoutedEventArgs holding information about the event that just took place.</param>
        private void TheSelector_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A new press stops any fling or bounce in progress, so the touch catches the content.
            if (this.MomentumThread.IsAlive)
            {
                this.MomentumThread.Abort();
            }

            this.LastScrollPoint = e.GetPosition(this);
            this.MouseDownPoint = e.GetPosition(this);

            this.UnsetCurrentItem();

            // Only one hover timer runs at a time. It is tied to the item under the pointer at the
            // moment of the press.
            if (this.HoverThread == null || !this.HoverThread.IsAlive)
            {
                ListBoxItem first = this.FindItemWithMouseOver();

                if (first != null)
                {
                    this.HoverThread = new Thread(delegate()
                    { 
                        this.CheckHover(first); 
                    });

                    this.HoverThread.Start();
                }
            }

            this.DetermineCurrentItem();

            // The mouse is captured so drags that leave the control still send move and release
            // events here.
            Mouse.Capture(this, CaptureMode.Element);
        }

        /// <summary>
        /// Handles when the scroller has a mouse move away from the event lieing in it's layout.
        /// </summary>
        /// <remarks>
        /// We needed this event to catch potential drag-outs.
        /// </remarks>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event arguments that were passed.</param>
        private void TheSelector_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.CurrentItem != null && e.LeftButton == MouseButtonState.Pressed)
            {
                FrameworkElement old = this.SelectedItem;

                this.SelectItem(this.CurrentItem);

                if (this.ItemDraggedOut != null)
                {
                    ArrayList oldItems = new ArrayList();
                    oldItems.Add(old);

                    ArrayList newItems = new ArrayList();
                    newItems.Add(this.SelectedItem);

                    this.ItemDraggedOut(this, new SelectionChangedEventArgs(VirtualizedScroller.SelectionEvent, oldItems, newItems));
                }

                this.CurrentItem = null;
            }
        }

        /// <summary>
        /// Handles when the mouse moves over the scroller.
        /// </summary>
        /// <remarks>
        /// We needed this event to scroll continually as we move the mouse over the
        /// item surface.
        /// </remarks>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event arguments that were passed.</param>
        private void TheSelector_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // (-1, -1) marks no press. It is set in the constructor and after a release, so
                // moves without a press on this control don't scroll.
                if (this.MouseDownPoint.X > -1 || this.MouseDownPoint.Y > -1)
                {
                    Point position = e.GetPosition(this);
                    if (this.Orientation == System.Windows.Controls.Orientation.Vertical)
                    {
                        // The momentum is the movement since the last move event, so the final
                        // drag speed becomes the fling speed after release.
                        this.Momentum = (int)(position.Y - this.LastScrollPoint.Y);

                        this.ScrollItems(this.Momentum);
                    }
                    else
                    {
                        this.Momentum = (int)(position.X - this.LastScrollPoint.X);

                        this.ScrollItems(this.Momentum);
                    }

                    if (this.CurrentItem != null)
                    {
                        bool draggedOut = false;

                        // A drag out is leaving the control across its width in vertical mode. Any
                        // other mode checks only the height.
                        if (this.Orientation == System.Windows.Controls.Orientation.Vertical && (position.X < 0 || position.X > this.ActualWidth))
                        {
                            draggedOut = true;
                        }
                        else if (this.Orientation != System.Windows.Controls.Orientation.Vertical && (position.Y < 0 || position.Y > this.ActualHeight))
                        {
                            draggedOut = true;
                        }

                        if (draggedOut == true)
                        {
                            FrameworkElement old = this.SelectedItem;

                            this.SelectItem(this.CurrentItem);

                            if (this.ItemDraggedOut != null)
                            {
                                ArrayList oldItems = new ArrayList();
                                oldItems.Add(old);

                                ArrayList newItems = new ArrayList();
                                newItems.Add(this.SelectedItem);

                                this.ItemDraggedOut(this, new SelectionChangedEventArgs(VirtualizedScroller.SelectionEvent, oldItems, newItems));
                            }

                            // After a drag out the content is returned within its bounds, and
                            // capture is released so the drop target gets the mouse.
                            this.BounceBackIfBeyond();

                            Mouse.Capture(null);

                            this.CurrentItem = null;
                        }
                    }
                }
            }

            // This updates on every move, pressed or not, so the next delta never includes idle
            // movement.
            this.LastScrollPoint = e.GetPosition(this);
        }

        /// <summary>
        /// Handles when the mouse is released.
        /// </summary>
        /// <remarks>
        /// We needed this so the scroller would rubber band back to its ends,
        /// and to throw the ItemSelected event.
        /// </remarks>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event arguments that were passed.</param>
        private void TheSelector_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A click needs a current item that is still under the pointer, with less than
            // DRAGGING_THRESHOLD pixels of travel along the scroll axis. Anything else is a drag
            // that ends in bounce or momentum.
            if (this.CurrentItem != null && this.IsMouseBetweenItem(this.CurrentItem) && this.DistanceBetween(e.GetPosition(this), this.MouseDownPoint) < DRAGGING_THRESHOLD)
            {
                FrameworkElement old = this.SelectedItem;

                int oldInd = this.SelectedIndex;

                this.SelectItem(this.CurrentItem);

                if (this.ItemSelected != null)
                {
                    // Clicking the same index again raises ItemSelected only when nobody listens
                    // for ItemReSelected.
                    if (oldInd != this.SelectedIndex || this.ItemReSelected == null)
                    {
                        ArrayList oldItems = new ArrayList();

                        if (old != null)
                        {
                            oldItems.Add(old);
                        }

                        ArrayList newItems = new ArrayList();
                        newItems.Add(this.SelectedItem);

                        this.ItemSelected(this, new SelectionChangedEventArgs(VirtualizedScroller.SelectionEvent, oldItems, newItems));
                    }
                }

                if (this.ItemReSelected != null)
                {
                    if (oldInd == this.SelectedIndex)
                    {
                        ArrayList newItems = new ArrayList();
                        newItems.Add(this.SelectedItem);

                        this.ItemReSelected(this, new SelectionChangedEventArgs(VirtualizedScroller.SelectionEvent, new ArrayList(), newItems));
                    }
                }

                if (this.HoverThread != null)
                {
                    // A completed click cancels the pending long-hover event.
                    this.HoverThread.Abort();
                }
            }
            else
            {
                this.BounceBackIfBeyond();
            }

            Mouse.Capture(null);

            // Clearing the press point here stops later moves from scrolling until the next press.
            this.MouseDownPoint = new Point(-1, -1);
        }

        /// <summary>
        /// Scrolls the items by increments.
        /// </summary>
        /// <remarks>
        /// Don't worry about actually scrolling off zero and getting a negative offset, you cannot
        /// scroll negative.
        /// </remarks>
        private void ScrollItems(double distance)
        {
            // Without items the lookups on _visibleItems[Count - 1] below would fail, so an empty
            // scroller ignores scrolling.
            if (this.Count > 0 && this.Scrollable)
            {
                // Any move larger than DESELECT_THRESHOLD pixels counts as a drag, so the
                // selection is cleared before scrolling.
                if (Math.Abs(distance) > DESELECT_THRESHOLD)
                {
                    this.DeselectItem();
                }

                ListBoxItem lastChild = (ListBoxItem)this._visibleItems[this._visibleItems.Count - 1];

                Point origin = new Point(0, 0);

                if (this.Orientation == System.Windows.Controls.Orientation.Vertical)
                {
                    // If the offset would stay above zero, the scroll is normal, unless this is
                    // the final data item and its trailing edge is already inside the viewport. In
                    // that case the move is cut to a quarter to give the rubber-band drag past the
                    // end.
                    if (this.Scroller.VerticalOffset - distance > 0)
                    {
                        // A positive distance moves toward the start, so it always scrolls
                        // normally. Loaded items past the end also allow a normal scroll.
                        if (distance > 0 || this.LastDataIndex < this.ItemData.Count - 1 || lastChild.TranslatePoint(origin, this.Scroller).Y + lastChild.ActualHeight > this.Scroller.ActualHeight + DESELECT_THRESHOLD)
                        {
                            this.Scroller.ScrollToVerticalOffset(this.Scroller.VerticalOffset - distance);
                        }
                        else
                        {
                            if (this.Scroller.VerticalOffset - distance < -DESELECT_THRESHOLD)
                            {
                                this.Scroller.ScrollToVerticalOffset(0);
                                // The offset can't go below zero. Past the start, the overscroll
                                // is shown by growing the panel margin by a quarter of the drag. A
                                // drag of 40 pixels adds 10 pixels of margin.
                                this.ItemsPanel.Margin = new Thickness(0, this.ItemsPanel.Margin.Top + distance / 4, 0, 0);
                            }
                            else
                            {
                                this.Scroller.ScrollToVerticalOffset(this.Scroller.VerticalOffset - (distance / 4));
                            }
                        }
                    }
                    else
                    {
                        // At or before the start of the content: only a quarter of the drag is
                        // applied, which gives the resistance felt at the start.
                        if (this.Scroller.VerticalOffset - distance < -DESELECT_THRESHOLD)
                        {
                            this.Scroller.ScrollToVerticalOffset(0);

                            this.ItemsPanel.Margin = new Thickness(0, this.ItemsPanel.Margin.Top + distance / 4, 0, 0);
                        }
                        else
                        {
                            this.Scroller.ScrollToVerticalOffset(this.Scroller.VerticalOffset - (distance / 4));
                        }
                    }
                }
                else
                {
                    if (this.Scroller.HorizontalOffset - distance > 0)
                    {
                        if (distance > 0 || this.LastDataIndex < this.ItemData.Count - 1 || lastChild.TranslatePoint(origin, this.Scroller).X + lastChild.ActualWidth > this.Scroller.ActualWidth + DESELECT_THRESHOLD)
                        {
                            this.Scroller.ScrollToHorizontalOffset(this.Scroller.HorizontalOffset - distance);
                        }
                        else
                        {
                            if (this.Scroller.HorizontalOffset - distance < -DESELECT_THRESHOLD)
                            {
                                this.Scroller.ScrollToHorizontalOffset(0);

                                this.ItemsPanel.Margin = new Thickness(this.ItemsPanel.Margin.Left + distance / 4, 0, 0, 0);
                            }
                            else
                            {
                                this.Scroller.ScrollToHorizontalOffset(this.Scroller.HorizontalOffset - (distance / 4));
                            }
                        }
                    }
                    else
                    {
                        if (this.Scroller.HorizontalOffset - distance < -DESELECT_THRESHOLD)
                        {
                            this.Scroller.ScrollToHorizontalOffset(0);

                            this.ItemsPanel.Margin = new Thickness(this.ItemsPanel.Margin.Left + distance / 4, 0, 0, 0);
                        }
                        else
                        {
                            this.Scroller.ScrollToHorizontalOffset(this.Scroller.HorizontalOffset - (distance / 4));
                        }
                    }
                }

                // Recycling runs after every scroll step so that the set of items in use follows
                // the new offset.
                this.UpdateVirtualizedItems(distance);
            }
        }

        /// <summary>
        /// Scrolls directly to the item on a new thread.
        /// </summary>
        /// <remarks>
        /// Note that at this time this method only works to scroll to a specific IVirtualizable.
        /// Does not support scrolling to an ListBoxItem.
        /// </remarks>
        /// <param name="item">The item to scroll to.</param>
        /// <returns>True if the item is in the scroller's list of children, false otherwise.</returns>
        internal bool ScrollToItem(FrameworkElement item)
        {
            int index = this.FindItemIndex((IVirtualizable)item);

            if (index > -1)
            {
                if (this.Count > 0 && this.Scrollable)
                {
                    if (this.MomentumThread != null)
                    {
                        if (this.MomentumThread.IsAlive)
                        {
                            this.MomentumThread.Abort();
                        }
                    }

                    // The scroll-to thread moves in AUTO_SCROLL_DIST steps until the target item
                    // is loaded, then aligns it with the leading edge. It also stops when either
                    // end of the content is reached.
                    this.MomentumThread = new Thread(delegate()
                    {
                        bool scrolling = true;

                        while (scrolling)
                        {
                            this.Dispatcher.Invoke(new ThreadStart(delegate()
                            {
                                if (this.FirstDataIndex <= index && index <= this.LastDataIndex)
                                {
                                    Point origin = new Point(0, 0);

                                    // Get the item's top.
                                    Point itemTop = this._visibleItems[index - this.FirstDataIndex].TranslatePoint(origin, this.Scroller);

                                    FrameworkElement chosenLastChild = (FrameworkElement)this._visibleItems[this._visibleItems.Count - 1];

                                    Point lastChildTop = chosenLastChild.TranslatePoint(origin, this.Scroller);
                                    Point firstChildTop = this._visibleItems[0].TranslatePoint(origin, this.Scroller);

                                    if (this.Orientation == System.Windows.Controls.Orientation.Vertical)
                                    {
                                        // An item that is already within DESELECT_THRESHOLD
                                        // pixels of the leading edge is snapped exactly into
                                        // place.
                                        if (itemTop.Y < DESELECT_THRESHOLD && itemTop.Y > 0)
                                        {
                                            this.Scroller.ScrollToVerticalOffset(this.Scroller.VerticalOffset + itemTop.Y);
                                            scrolling = false;
                                        }

                                        // At bottom
                                        if ((this.ItemData.Count - 1 == this.LastDataIndex && lastChildTop.Y + chosenLastChild.ActualHeight < this.Scroller.ActualHeight) || (this.FirstDataIndex == 0 && firstChildTop.Y > 0))
                                        {
                                            scrolling = false;
                                        }
                                    }
                                    else
                                    {
                                        if (itemTop.X < DESELECT_THRESHOLD && itemTop.X > 0)
                                        {
                                            this.Scroller.ScrollToHorizontalOffset(this.Scroller.HorizontalOffset + itemTop.X);
                                            scrolling = false;
                                        }

                                        // At right
                                        if ((this.ItemData.Count - 1 == this.LastDataIndex && lastChildTop.X + chosenLastChild.ActualWidth < this.Scroller.ActualWidth) || (this.FirstDataIndex == 0 && firstChildTop.X > 0))
                                        {
                                            scrolling = false;
                                        }
                                    }
                                }

                                // If the target lies past the loaded items, each pass scrolls
                                // forward one step and returns, waiting for recycling to bring it
                                // in.
                                if (index > this.LastDataIndex && scrolling)
                                {
                                    this.ScrollItems(-AUTO_SCROLL_DIST);
                                    return;
                                }

                                if (index < this.FirstDataIndex && scrolling)
                                {
                                    this.ScrollItems(AUTO_SCROLL_DIST);
                                    return;
                                }

                                // The target is loaded, so one final scroll by its leading-edge
                                // offset brings it to the edge of the viewport.
                                if (this.Orientation == System.Windows.Controls.Orientation.Vertical)
                                {
                                    this.ScrollItems(-this._visibleItems[index - this.FirstDataIndex].TranslatePoint(new Point(0, 0), this.Scroller).Y);
                                }
                                else
                                {
                                    this.ScrollItems(-this._visibleItems[index - this.FirstDataIndex].TranslatePoint(new Point(0, 0), this.Scroller).X);
                                }

                                scrolling = false;
                            }));

                            // Each scroll step is separated by SCROLL_SLEEPTIME.
                            Thread.Sleep(VirtualizedScroller.SCROLL_SLEEPTIME);
                        }
                    });

                    this.MomentumThread.Start();
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Scrolls the items in ScrollViewer on a separate thread with deceleration until
        /// the scroller stops moving.
        /// </summary>
        private void ScrollMomentum()
        {
            bool scrollable = true;

            // Scrollable reads layout positions, so it must be read on the dispatcher thread. The
            // result is copied out into a local.
            this.Dispatcher.Invoke(new ThreadStart(delegate()
            {
                scrollable = this.Scrollable;
            }));

            // Count is read here off the UI thread.
            if (this.Count > 0)
            {
                if (scrollable == true)
                {
                    // Each tick scrolls by the current momentum and then moves it toward zero by
                    // MOMENTUM_DECELERATION, clamped so it never passes zero. A flick of 70 gives
                    // 70, 50, 30, 10, then stops.
                    while (this.Momentum != 0)
                    {
                        this.Dispatcher.Invoke(new ThreadStart(delegate
                        {
                            try
                            {
                                this.ScrollItems(this.Momentum);

                                if (this.Momentum > 0)
                                {
                                    this.Momentum -= VirtualizedScroller.MOMENTUM_DECELERATION;

                                    if (this.Momentum < 0)
                                    {
                                        this.Momentum = 0;
                                    }
                                }
                                else
                                {
                                    this.Momentum += VirtualizedScroller.MOMENTUM_DECELERATION;

                                    if (this.Momentum > 0)
                                    {
                                        this.Momentum = 0;
                                    }
                                }

                                if (this.Orientation == System.Windows.Controls.Orientation.Vertical)
                                {
                                    // At the start, or with the final item short of the far edge,
                                    // momentum is cut to a quarter each tick so the content slows
                                    // fast in the overscroll zone.
                                    if (this.Scroller.VerticalOffset == 0)
                                    {
                                        this.Momentum /= 4;
                                    }

                                    if (this.LastDataIndex == this.ItemData.Count - 1)
                                    {
                                        Point lastTop = this._visibleItems[this._visibleItems.Count - 1].TranslatePoint(new Point(0, 0), this.Scroller);
                                        if (lastTop.Y + ((FrameworkElement)this._visibleItems[this._visibleItems.Count - 1]).ActualHeight < this.Scroller.ActualHeight)
                                        {
                                            this.Momentum /= 4;
                                        }
                                    }
                                }
                                else
                                {
                                    if (this.Scroller.HorizontalOffset == 0)
                                    {
                                        this.Momentum /= 4;
                                    }

                                    if (this.LastDataIndex == this.ItemData.Count - 1)
                                    {
                                        Point lastLeft = this._visibleItems[this._visibleItems.Count - 1].TranslatePoint(new Point(0, 0), this.Scroller);
                                        if (lastLeft.X + ((FrameworkElement)this._visibleItems[this._visibleItems.Count - 1]).ActualWidth < this.Scroller.ActualWidth)
                                        {
                                            this.Momentum /= 4;
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }));

                        // Momentum ticks are timed with AUTO_SCROLL_DIST, not SCROLL_SLEEPTIME, so
                        // each step lasts 50 ms.
                        Thread.Sleep(VirtualizedScroller.AUTO_SCROLL_DIST);
                    }

                    // When momentum stops, this checks whether the content ended past either end
                    // and, if so, starts the matching bounce-back on MomentumThread.
                    this.Dispatcher.Invoke(new ThreadStart(delegate
                    {
                        try
                        {
                            if (this.Orientation == System.Windows.Controls.Orientation.Vertical)
                            {
                                ListBoxItem last = (ListBoxItem)this._visibleItems[this._visibleItems.Count - 1];

                                Point lastTop = last.TranslatePoint(new Point(0, 0), this.Scroller);

                                // The end has overshot when the final data item's trailing edge
                                // sits inside the viewport. The gap that remains is how far it
                                // bounces back.
                                if (lastTop.Y + last.ActualHeight < this.Scroller.ActualHeight && this.LastDataIndex == this.ItemData.Count - 1)
                                {
                                    this.MomentumThread = new Thread(new ThreadStart(this.BounceBackFromEnd));

                                    this.MomentumThread.Start();
                                }
                                else if (this.Scroller.VerticalOffset == 0)
                                {
                                    Thickness Margin = this.ItemsPanel.Margin;

                                    // A positive top margin at offset zero means the start was
                                    // pulled past its resting place.
                                    if (Margin.Top > 0)
                                    {
                                        this.MomentumThread = new Thread(new ThreadStart(this.BounceBackFromStart));

                                        this.MomentumThread.Start();
                                    }
                                }
                            }
                            else
                            {
                                ListBoxItem last = (ListBoxItem)this._visibleItems[this._visibleItems.Count - 1];

                                Point lastTop = last.TranslatePoint(new Point(0, 0), this.Scroller);

                                if (lastTop.X + last.ActualWidth < this.Scroller.ActualWidth && this.LastDataIndex == this.ItemData.Count - 1)
                                {
                                    this.MomentumThread = new Thread(new ThreadStart(this.BounceBackFromEnd));

                                    this.MomentumThread.Start();
                                }
                                else if (this.Scroller.HorizontalOffset == 0)
                                {
                                    if (this.ItemsPanel.Margin.Left > 0)
                                    {
                                        this.MomentumThread = new Thread(new ThreadStart(this.BounceBackFromStart));

                                        this.MomentumThread.Start();
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// Handles when the scroller stops moving and bounces back this far.
        /// </summary>
        /// <remarks>
        /// Note that this must be used on a seperate thread, do not
        /// call it from the GUI thread.
        /// </remarks>
        private void BounceBackFromStart()
        {
            bool scrollable = true;

            this.Dispatcher.Invoke(new ThreadStart(delegate()
            {
                scrollable = this.Scrollable;
            }));

            if (this.Count > 0)
            {
                if (scrollable == true)
                {
                    double distance = 0;

                    // Get the distance to scroll.
                    this.Dispatcher.Invoke(new ThreadStart(delegate()
                    {
                        if (this.Orientation == System.Windows.Controls.Orientation.Vertical)
                        {
                            distance = this.ItemsPanel.Margin.Top;
                        }
                        else
                        {
                            distance = this.ItemsPanel.Margin.Left;
                        }
                    }));

                    // The margin is halved each tick until it is at most DESELECT_THRESHOLD, then
                    // set to zero, so the loop always ends. 40 goes to 20, 10, 5, then 0.
                    while (distance != 0)
                    {
                        this.Dispatcher.Invoke(new ThreadStart(delegate
                        {
                            if (this.Orientation == System.Windows.Controls.Orientation.Vertical)
                            {
                                Thickness Margin = this.ItemsPanel.Margin;

                                if (Margin.Top > DESELECT_THRESHOLD)
                                {
                                    // The scroll comes before the margin change, which keeps the
                                    // items' screen position and the offset in step during the
                                    // bounce.
                                    this.ScrollItems(this.ItemsPanel.Margin.Top / 2);
                                    this.ItemsPanel.Margin = new Thickness(0, (this.ItemsPanel.Margin.Top / 2), 0, 0);

                                    distance = this.ItemsPanel.Margin.Top;
                                }
                                else
                                {
                                    this.ScrollItems(this.ItemsPanel.Margin.Top);
                                    this.ItemsPanel.Margin = new Thickness(0, 0, 0, 0);

                                    distance = this.ItemsPanel.Margin.Top;
                                }
                            }
                            else
                            {
                                Thickness Margin = this.ItemsPanel.Margin;

                                if (Margin.Left > DESELECT_THRESHOLD)
                                {
                                    this.ScrollItems(this.ItemsPanel.Margin.Left / 2);
                                    this.ItemsPanel.Margin = new Thickness((this.ItemsPanel.Margin.Left / 2), 0, 0, 0);

                                    distance = this.ItemsPanel.Margin.Left;
                                }
                                else
                                {
                                    this.ScrollItems(this.ItemsPanel.Margin.Left);
                                    this.ItemsPanel.Margin = new Thickness(0, 0, 0, 0);

                                    distance = this.ItemsPanel.Margin.Left;
                                }
                            }
                        }));

                        Thread.Sleep(VirtualizedScroller.AUTO_SCROLL_DIST);
                    }
                }
            }
        }

        /// <summary>
        /// Handles when the scroller stops moving and bounces back this far.
        /// </summary>
        /// <remarks>
        /// Note that this must be used on a seperate thread, do not
        /// call it from the GUI thread.
        /// </remarks>
        private void BounceBackFromEnd()
        {
            double distance = 0;

            // Bounce back.
            this.Dispatcher.Invoke(new ThreadStart(delegate()
            {
                if (this.Count > 0 && this.Scrollable)
                {
                    if (this.Orientation == System.Windows.Controls.Orientation.Vertical)
                    {
                        ListBoxItem last = (ListBoxItem)this._visibleItems[this._visibleItems.Count - 1];

                        // The gap between the viewport's far edge and the last item's trailing
                        // edge. The positive distance scrolls the content back toward the end.
                        distance = this.Scroller.ActualHeight - (last.TranslatePoint(new Point(0, 0), this.Scroller).Y + last.ActualHeight);
                    }
                    else
                    {
                        ListBoxItem last = (ListBoxItem)this._visibleItems[this._visibleItems.Count - 1];

                        distance = this.Scroller.ActualWidth - (last.TranslatePoint(new Point(0, 0), this.Scroller).X + last.ActualWidth);
                    }
                }
            }));

            while (distance != 0)
            {
                this.Dispatcher.Invoke(new ThreadStart(delegate()
                {
                    // The gap is halved each tick until it is at most DESELECT_THRESHOLD, then
                    // closed fully. 40 goes to 20, 10, 5, 0. If the gap is zero or negative,
                    // nothing moves.
                    if (distance > DESELECT_THRESHOLD)
                    {
                        this.ScrollItems(distance / 2);
                        distance /= 2;
                    }
                    else
                    {
                        this.ScrollItems(distance);
                        distance = 0;
                    }
                }));

                Thread.Sleep(VirtualizedScroller.AUTO_SCROLL_DIST);
            }
        }

        /// <summary>
        /// Checks if we have moved beyond our boundaries, and if so, bounces back.
        /// </summary>
        /// <remarks>
        /// Note that we kill the MomentumThread first no matter what now.
        /// </remarks>
        private void BounceBackIfBeyond()
        {
            // Whatever the outcome, any running MomentumThread is aborted and a new one is
            // started: a bounce from the end, a bounce from the start, or a momentum fling.
            if (this.Count > 0)
            {
                if (this.Scrollable == true)
                {
                    if (this.Orientation == System.Windows.Controls.Orientation.Vertical)
                    {
                        // Determine if we moved beyond our scroll window.
                        ListBoxItem bottomChild = (ListBoxItem)this._visibleItems[this._visibleItems.Count - 1];

                        Point bottomTop = bottomChild.TranslatePoint(new Point(0, 0), this.Scroller);

                        // The far end is checked first, so a short list that has overshot at both
                        // ends bounces toward the end.
                        if (bottomTop.Y + bottomChild.ActualHeight < this.Scroller.ActualHeight && this.LastDataIndex == this.ItemData.Count - 1)
                        {
                            if (this.MomentumThread != null)
                            {
                                if (this.MomentumThread.IsAlive)
                                {
                                    this.MomentumThread.Abort();
                                }
                            }

                            this.MomentumThread = new Thread(new ThreadStart(this.BounceBackFromEnd));

                            this.MomentumThread.Start();
                        }
                        else if (this.Scroller.VerticalOffset == 0)
                        {
                            Thickness Margin = this.ItemsPanel.Margin;

                            if (Margin.Top > 0)
                            {
                                if (this.MomentumThread != null)
                                {
                                    if (this.MomentumThread.IsAlive)
                                    {
                                        this.MomentumThread.Abort();
                                    }
                                }

                                this.MomentumThread = new Thread(new ThreadStart(this.BounceBackFromStart));

                                this.MomentumThread.Start();
                            }
                            else
                            {
                                if (this.MomentumThread != null)
                                {
                                    if (this.MomentumThread.IsAlive)
                                    {
                                        this.MomentumThread.Abort();
                                    }
                                }

                                this.MomentumThread = new Thread(new ThreadStart(this.ScrollMomentum));

                                this.MomentumThread.Start();
                            }
                        }
                        else
                        {
                            if (this.MomentumThread != null)
                            {
                                if (this.MomentumThread.IsAlive)
                                {
                                    this.MomentumThread.Abort();
                                }
                            }

                            this.MomentumThread = new Thread(new ThreadStart(this.ScrollMomentum));

                            this.MomentumThread.Start();
                        }
                    }
                    else
                    {
                        // Determine if we moved beyond our scroll window.
                        ListBoxItem rightChild = (ListBoxItem)this._visibleItems[this._visibleItems.Count - 1];

                        Point rightLeft = rightChild.TranslatePoint(new Point(0, 0), this.Scroller);

                        if (rightLeft.X + rightChild.ActualWidth < this.Scroller.ActualWidth && this.LastDataIndex == this.ItemData.Count - 1)
                        {
                            if (this.MomentumThread != null)
                            {
                                if (this.MomentumThread.IsAlive)
                                {
                                    this.MomentumThread.Abort();
                                }
                            }

                            this.MomentumThread = new Thread(new ThreadStart(this.BounceBackFromEnd));

                            this.MomentumThread.Start();
                        }
                        else if (this.FirstDataIndex == 0)
                        {
                            if (this.ItemsPanel.Margin.Left > 0)
                            {
                                if (this.MomentumThread != null)
                                {
                                    if (this.MomentumThread.IsAlive)
                                    {
                                        this.MomentumThread.Abort();
                                    }
                                }

                                this.MomentumThread = new Thread(new ThreadStart(this.BounceBackFromStart));

                                this.MomentumThread.Start();
                            }
                            else
                            {
                                if (this.MomentumThread != null)
                                {
                                    if (this.MomentumThread.IsAlive)
                                    {
                                        this.MomentumThread.Abort();
                                    }
                                }

                                this.MomentumThread = new Thread(new ThreadStart(this.ScrollMomentum));

                                this.MomentumThread.Start();
                            }
                        }
                        else
                        {
                            if (this.MomentumThread != null)
                            {
                                if (this.MomentumThread.IsAlive)
                                {
                                    this.MomentumThread.Abort();
                                }
                            }

                            this.MomentumThread = new Thread(new ThreadStart(this.ScrollMomentum));

                            this.MomentumThread.Start();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shifts the items down when a child is beyond the scrolling boundaries and unbinds them.
        /// </summary>
        /// <remarks>
        /// We use the number 3 instead of 4 because it makes the scrolling smoother.  It accomplishes nothing
        /// else.
        /// </remarks>
        /// <param name="distance">A negative distance means we are scrolling back--trailing items should become
        /// added, and a positive distance means we are scrolling forward and trailing items should become removed.</param>
        private void UpdateVirtualizedItems(double distance)
        {
            // Recycling rule: an item scrolled off one end is rebound to the next data entry and
            // moved to the other end, and the panel margin absorbs its size so nothing on screen
            // appears to jump. With a 40-pixel item, dropping it from the front adds 40 to the top
            // margin while the rest of the items stay where they were.
            ListBoxItem lastFrontChild = (ListBoxItem)this._visibleItems[0];
            ListBoxItem lastBackChild = (ListBoxItem)this._visibleItems[this._visibleItems.Count - 1];

            Point origin = new Point(0, 0);

            ListBoxItem thirdFrontChild;
            ListBoxItem thirdBackChild;

            // With EXTRA_ITEMS or fewer items there is no slack to recycle from, so the check
            // falls back to the end items themselves.
            if (this._visibleItems.Count > EXTRA_ITEMS)
            {
                thirdFrontChild = (ListBoxItem)this._visibleItems[3];
                thirdBackChild = (ListBoxItem)this._visibleItems[this._visibleItems.Count - 3];
            }
            else
            {
                thirdFrontChild = lastFrontChild;
                thirdBackChild = lastBackChild;
            }

            if (this.Orientation == System.Windows.Controls.Orientation.Vertical)
            {
                if (distance < 0)
                {
                    if (this.LastDataIndex < this.ItemData.Count - 1)
                    {
                        // Determine if we need a new item.
                        Point frontThirdTop = thirdFrontChild.TranslatePoint(origin, this.Scroller);

                        // The front item is recycled only after the item at index 3 has moved
                        // above the viewport. This keeps a few hidden items ahead of the view, so
                        // a fast fling never shows empty space.
                        if (frontThirdTop.Y < 0)
                        {
                            // The margin has to grow before the item is removed. Otherwise the
                            // panel would shift up by one item for a frame.
                            this.ItemsPanel.Margin = new Thickness(0, this.ItemsPanel.Margin.Top + lastFrontChild.ActualHeight, 0, 0);

                            // Remove the item.
                            this._visibleItems.RemoveAt(0);
                            this.FirstDataIndex++;

                            // Bind the item.
                            ((IVirtualizable)lastFrontChild.Content).InitializeFromData(this.ItemData[this.LastDataIndex + 1]);

                            // Add the item.
                            this._visibleItems.Add(lastFrontChild);
                        }
                    }
                }
                else
                {
                    if (distance > 0)
                    {
                        if (this.FirstDataIndex > 0)
                        {
                            // Determine if we need a new item.
                            Point backThirdBottom = thirdBackChild.TranslatePoint(origin, this.Scroller);

                            // The mirror case for scrolling back: the last item is reused as the
                            // new first item only once the third item from the end is below the
                            // viewport.
                            if (backThirdBottom.Y > this.Scroller.ActualHeight)
                            {
                                // Remove the item.
                                this._visibleItems.RemoveAt(this._visibleItems.Count - 1);
                                this.FirstDataIndex--;

                                // Bind the item.
                                ((IVirtualizable)lastBackChild.Content).InitializeFromData(this.ItemData[this.FirstDataIndex]);

                                // Add the item.
                                this._visibleItems.Insert(0, lastBackChild);

                                // The item is reinserted before the margin shrinks by its size,
                                // which keeps the remaining items at the same screen position.
                                this.ItemsPanel.Margin = new Thickness(0, this.ItemsPanel.Margin.Top - lastBackChild.ActualHeight, 0, 0);
                            }
                        }
                    }
                }
            }
            else
            {
                if (distance < 0)
                {
                    if (this.LastDataIndex < this.ItemData.Count - 1)
                    {
                        // Determine if we need a new item.
                        Point frontThirdLeft = thirdFrontChild.TranslatePoint(origin, this.Scroller);

                        if (frontThirdLeft.X < 0)
                        {
                            // Horizontal twin of the vertical front recycle: the left margin takes
                            // the width of the item being moved.
                            this.ItemsPanel.Margin = new Thickness(this.ItemsPanel.Margin.Left + lastFrontChild.ActualWidth, 0, 0, 0);

                            // Remove the item.
                            this._visibleItems.RemoveAt(0);
                            this.FirstDataIndex++;

                            // Bind the item.
                            ((IVirtualizable)lastFrontChild.Content).InitializeFromData(this.ItemData[this.LastDataIndex + 1]);

                            // Add the item.
                            this._visibleItems.Add(lastFrontChild);
                        }
                    }
                }
                else
                {
                    if (distance > 0)
                    {
                        if (this.FirstDataIndex > 0)
                        {
                            // Determine if we need a new item.
                            Point backThirdRight = thirdBackChild.TranslatePoint(origin, this.Scroller);

                            if (backThirdRight.X > this.Scroller.ActualWidth)
                            {
                                // Remove the item.
                                this._visibleItems.RemoveAt(this._visibleItems.Count - 1);
                                this.FirstDataIndex--;

                                // Bind the item.
                                ((IVirtualizable)lastBackChild.Content).InitializeFromData(this.ItemData[this.FirstDataIndex]);

                                // Add the item.
                                this._visibleItems.Insert(0, lastBackChild);

                                // Horizontal twin of the vertical back recycle.
                                this.ItemsPanel.Margin = new Thickness(this.ItemsPanel.Margin.Left - lastBackChild.ActualWidth, 0, 0, 0);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the items list until it is full (max amount of items is viewable in the scrollviewer).
        /// </summary>
        private void Fill()
        {
            // Fill runs only when at least two items exist. Each added item calls Fill again from
            // its Loaded handler, because room can only be measured once the item is laid out.
            if (this._visibleItems.Count > 1)
            {
                if (this.RoomInFront)
                {
                    if (this.FirstDataIndex > 0)
                    {
                        ListBoxItem newItem = this.CreateItem(this.ItemData[this.FirstDataIndex - 1]);

                        this.FirstDataIndex--;

                        this._visibleItems.Insert(0, newItem);

                        RoutedEventHandler shiftMargin = null;
                        shiftMargin = delegate(object sender, RoutedEventArgs e)
                        {
                            FrameworkElement fe = (FrameworkElement)sender;
                            // Only the first load shifts the margin; a recycled item loads again.
                            fe.Loaded -= shiftMargin;

                            if (this.Orientation == System.Windows.Controls.Orientation.Vertical)
                            {
                                // An item added at the front pushes the others down by its size,
                                // so the margin is reduced by that size to keep them in place.
                                this.ItemsPanel.Margin = new Thickness(0, this.ItemsPanel.Margin.Top - fe.ActualHeight, 0, 0);
                            }
                            else
                            {
                                this.ItemsPanel.Margin = new Thickness(this.ItemsPanel.Margin.Left - fe.ActualWidth, 0, 0, 0);
                            }

                            this.Fill();
                        };
                        newItem.Loaded += shiftMargin;
                    }
                }

                if (this.RoomInBack)
                {
                    if (this.LastDataIndex < this.ItemData.Count - 1)
                    {
                        ListBoxItem newItem = this.CreateItem(this.ItemData[this.LastDataIndex + 1]);

                        this._visibleItems.Add(newItem);

                        newItem.Loaded += delegate(object sender, RoutedEventArgs e)
                        {
                            this.Fill();
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Virtualizes all of the items, must call this to save memory!
        /// </summary>
        public void VirtualizeAll()
        {
            // Only the first item is kept. GetNewItemContent needs it to find the item type.
            if (this._visibleItems.Count > 0)
            {
                this._visibleItems.RemoveRange(1, this._visibleItems.Count - 1);
            }
        }

        /// <summary>
        /// Unvirtualizes all of the items.
        /// </summary>
        public void UnVirtualizeAll()
        {
            Thread t = new Thread(delegate()
            {
                bool hasRoom = false;

                // HasRoom reads layout, so it is read through the dispatcher. Items are then added
                // one per second while room remains.
                this.Dispatcher.Invoke(new ThreadStart(delegate()
                {
                    hasRoom = this.HasRoom;
                }));

                for (int i = this.FirstDataIndex + 1; i < this.ItemData.Count; i++)
                {
                    this.Dispatcher.Invoke(new ThreadStart(delegate()
                    {
                        if (i < this.ItemData.Count && hasRoom)
                        {
                            ListBoxItem newItem = this.CreateItem(this.ItemData[i]);

                            this._visibleItems.Add(newItem);

                            hasRoom = this.HasRoom;
                        }
                    }));

                    Thread.Sleep(1000);
                }
            });

            t.Start();
        }

        /// <summary>
        /// Determines if the cursor has the item in the scroller.
        /// </summary>
        /// <param name="item">The item to check the mouse over.</param>
        /// <returns>True if the mouse is on top of the item, false otherwise.</returns>
        private bool IsMouseBetweenItem(FrameworkElement item)
        {
            if (this.Orientation == System.Windows.Controls.Orientation.Vertical)
            {
                Point mouseOnItem = Mouse.GetPosition(item);

                return ((mouseOnItem.Y < item.ActualHeight && Mouse.GetPosition(item).Y > 0) ? true : false);
            }
            else
            {
                Point mouseOnItem = Mouse.GetPosition(item);

                return ((mouseOnItem.X < item.ActualWidth && Mouse.GetPosition(item).X > 0) ? true : false);
            }
        }

        /// <summary>
        /// Determine which item has the mouse over it and set the CurrentItem
        /// </summary>
        private void DetermineCurrentItem()
        {
            if (this.CurrentItem != null)
            {
                if (!this.IsMouseBetweenItem(this.CurrentItem))
                {
                    this.UnsetCurrentItem();
                }
                else
                {
                    if (this.HoverThread == null || !this.HoverThread.IsAlive)
                    {
                        this.HoverThread = new Thread(delegate()
                        {
                            this.CheckHover(this.CurrentItem);
                        });

                        this.HoverThread.Start();
                    }
                }
            }

            if (this.CurrentItem == null)
            {
                this.SetCurrentItem(this.FindItemWithMouseOver());
            }
        }

        /// <summary>
        /// If the mouse is over a child, returns it.  Null otherwise.
        /// </summary>
        /// <returns>The item the mouse is over, null otherwise.</returns>
        private ListBoxItem FindItemWithMouseOver()
        {
            foreach (ListBoxItem item in this._visibleItems)
            {
                if (this.IsMouseBetweenItem(item))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Sets the current item to the child, and gets the hover going.
        /// </summary>
        /// <param name="child">The object the mouse is over that does not have a type.</param>
        private void SetCurrentItem(ListBoxItem child)
        {
            this.CurrentItem = child;
        }

        /// <summary>
        /// Kills the hover thread and sets the current item to null.
        /// </summary>
        private void UnsetCurrentItem()
        {
            this.CurrentItem = null;

            if (this.HoverThread != null)
            {
                // Aborting the hover thread while it sleeps stops a pending hover event.
                this.HoverThread.Abort();
            }
        }

        /// <summary>
        /// Checks if the mouse has been hovered over the item.
        /// </summary>
        /// <remarks>
        /// Note that this method must execute on a separate thread
        /// from the GUI thread (action thread).
        /// </remarks>
        /// <param name="checkedItem">The item the mouse must still be over.</param>
        private void CheckHover(ListBoxItem checkedItem)
        {
            // NOTE: This thread is locked up here for about 1.5 seconds.
            Thread.Sleep(VirtualizedScroller.HOVER_TIME);

            // The check runs back on the dispatcher after HOVER_TIME. The hover fires only if the
            // pointer is still over the item and within MOVEMENT_ERROR of the press point on both
            // axes.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                try
                {
                    Point mouseMove = Mouse.GetPosition(this);
                    if (this.IsMouseOverItem(checkedItem))
                    {
                        if (Math.Abs(this.MouseDownPoint.X - mouseMove.X) < MOVEMENT_ERROR && Math.Abs(this.MouseDownPoint.Y - mouseMove.Y) < MOVEMENT_ERROR)
                        {
                            if (this.HoveredOverItem != null)
                            {
                                ArrayList oldItems = new ArrayList();

                                ArrayList newItems = new ArrayList();
                                newItems.Add(checkedItem.Content);

                                this.HoveredOverItem(this, new SelectionChangedEventArgs(VirtualizedScroller.SelectionEvent, oldItems, newItems));
                            }
                        }
                    }
                }
                catch
                {
                }
            })
            );
        }

        /// <summary>
        /// Returns true if the mouse is on top of the frameworkElement soley by its actual location.
        /// Used when the double click is used since that event does not have the position
        /// of the mouse but requires it.
        /// </summary>
        /// <param name="frameworkElement">The item to determine if the mouse is over.</param>
        /// <returns>True if the mouse is over it, false otherwise.</returns>
        private bool IsMouseOverItem(FrameworkElement frameworkElement)
        {
            Point mouse = Mouse.GetPosition(this);
            Point org = frameworkElement.TranslatePoint(new Point(0, 0), this);

            return ((mouse.X > org.X && mouse.X < org.X + frameworkElement.ActualWidth && mouse.Y > org.Y && mouse.Y < org.Y + frameworkElement.ActualHeight) ? true : false);
        }

        /// <summary>
        /// Gets a new instance of the type of our items from the ItemData item we wish to
        /// initialize the item with.
        /// </summary>
        /// <remarks>
        /// Since we know that the all children MUST have the same type otherwise it will break,
        /// we use this method of virtualization.
        /// </remarks>
        /// <param name="data">The ItemData item we wish to bind to the item.</param>
        /// <returns>A new item of the type of items in the Scoller.</returns>
        private FrameworkElement GetNewItemContent(object data)
        {
            // New content is built with the parameterless constructor of the first item's type.
            // This needs at least one item present and every item of that type.
            FrameworkElement temp = (FrameworkElement)((ListBoxItem)this._visibleItems[0]).Content.GetType().GetConstructor(new System.Type[] { }).Invoke(new object[] { });

            ((IVirtualizable)temp).InitializeFromData(data);

            return temp;
        }

        /// <summary>
        /// Finds the distance in the orientation direction between two points.
        /// </summary>
        /// <param name="a">The first point.</param>
        /// <param name="b">The second point.</param>
        /// <returns>The distance between the two points.</returns>
        private double DistanceBetween(Point a, Point b)
        {
            if (this.Orientation == System.Windows.Controls.Orientation.Vertical)
            {
                return Math.Abs(a.Y - b.Y);
            }
            else
            {
                return Math.Abs(a.X - b.X);
            }
        }

        private void TheSelector_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // A new size can change how many items fit and where the ends lie, so the items are
            // filled first and then bounced back if they are past an end.
            this.Fill();
            this.BounceBackIfBeyond();
        }
    }
}
