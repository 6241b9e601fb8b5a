/*
 * An items control whose selection follows the SelectedIndex dependency property and is changed by
 * mouse wheel steps and by left-button taps. Each index change goes through OnSelectedIndexChanged
 * to SetSelectedIndex(), which marks the matching ListBoxItem container, updates SelectedItem and
 * raises SelectionChanged carrying the input type that caused it. That input type is handed over
 * in the _userInputType field: the private setters store it just before assigning SelectedIndex,
 * and it is cleared once used. A press records the item under the pointer and checks pointer
 * travel once per rendered frame; a release that stayed within MovementThreshold raises the item
 * events and then selects that item.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace hp.BRANEREX.UI.Controls
{
    /// <summary>
    /// Containers are ListBoxItem, either generated or supplied as items, which SetSelectedIndex()
    /// relies on when it casts each container.
    /// </summary>
    public class DirectManipulationListSelector : ItemsControl
    {
        #region parameters

        #region SelectedIndexChangeWrapsProperty
        /// <summary>
        /// When false, wheel steps past either end stay on the first or last item; when true they
        /// wrap round to the other end.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexChangeWrapsProperty = DependencyProperty.Register(
            "SelectedIndexChangeWraps",
            typeof(bool),
            typeof(DirectManipulationListSelector),
            new FrameworkPropertyMetadata(false));

        public bool SelectedIndexChangeWraps
        {
            get { return (bool)GetValue(SelectedIndexChangeWrapsProperty); }
            set { SetValue(SelectedIndexChangeWrapsProperty, value); }
        }
        #endregion

        #region MovementThreshold
        /// <summary>
        /// Distance in device-independent units, checked on each axis separately, that the pointer
        /// must exceed before a press counts as a drag rather than a tap.
        /// </summary>
        public static readonly DependencyProperty MovementThresholdProperty = DependencyProperty.Register(
            "MovementThreshold",
            typeof(double),
            typeof(DirectManipulationListSelector),
            new FrameworkPropertyMetadata(2.0));

        public double MovementThreshold
        {
            get { return (double)GetValue(MovementThresholdProperty); }
            set { SetValue(MovementThresholdProperty, value); }
        }

        #endregion

        #region SelectedItem

        /// <summary>
        /// Written by SetSelectedIndex(); it has no change callback, so setting it directly does
        /// not move the selection.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(DirectManipulationListSelector));

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }
        #endregion

        #region SelectedIndex

        /// <summary>
        /// Starts at -1, which matches no container, so nothing is selected until an index is set.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(
            "SelectedIndex",
            typeof(int),
            typeof(DirectManipulationListSelector),
            new FrameworkPropertyMetadata(-1, new PropertyChangedCallback(OnSelectedIndexChanged))
            );

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        /// <summary>
        /// Runs only when the value actually changes; setting the current index again does not
        /// reach it.
        /// </summary>
        private static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DirectManipulationListSelector)d).SetSelectedIndex();
        }

        #endregion
        #endregion

        #region events

        #region selectionchange
        /// <summary>
        /// Its args type resolves to the SelectionChangedEventArgs of this namespace, built with
        /// the routed event, the selected item and a UserInputType.
        /// </summary>
        public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged",
            RoutingStrategy.Bubble, typeof(SelectionChangedEventHandler), typeof(DirectManipulationListSelector));

        public event SelectionChangedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }
        #endregion
        #region itemselected
        public delegate void ItemSelectedEventHandler(object sender, ItemSelectedEventArgs e);

        public static readonly RoutedEvent ItemSelectedEvent = EventManager.RegisterRoutedEvent("ItemSelected",
            RoutingStrategy.Bubble, typeof(ItemSelectedEventHandler), typeof(DirectManipulationListSelector));

        public event ItemSelectedEventHandler ItemSelected
        {
            add { AddHandler(ItemSelectedEvent, value); }
            remove { RemoveHandler(ItemSelectedEvent, value); }
        }
        #endregion
        #region itemreselected
        public delegate void ItemReSelectedEventHandler(object sender, ItemReSelectedEventArgs e);

        /// <summary>
        /// Raised for a tap on the item that is already selected, just before ItemSelected for the
        /// same tap.
        /// </summary>
        public static readonly RoutedEvent ItemReSelectedEvent = EventManager.RegisterRoutedEvent("ItemReSelected",
            RoutingStrategy.Bubble, typeof(ItemReSelectedEventHandler), typeof(DirectManipulationListSelector));

        public event ItemReSelectedEventHandler ItemReSelected
        {
            add { AddHandler(ItemReSelectedEvent, value); }
            remove { RemoveHandler(ItemReSelectedEvent, value); }
        }
        #endregion
        #endregion

        /// <summary>
        /// Pointer position relative to this control, taken at the latest left-button press.
        /// </summary>
        private Point _startPosition;
        /// <summary>
        /// Becomes true once a frame sees travel beyond MovementThreshold and stays so until the
        /// next press.
        /// </summary>
        private bool _moved = false;
        /// <summary>
        /// Item found at press time; null when the press was not on an item, and then the release
        /// selects nothing.
        /// </summary>
        private object _potentialSelectedItem;
        /// <summary>
        /// Input type for the next SelectionChanged; set just before SelectedIndex is assigned and
        /// reset to Undefined once the event args are built.
        /// </summary>
        private UserInputType _userInputType = UserInputType.Undefined;

        /// <summary>
        /// One delegate instance, so the press, release and render handlers add and remove the same
        /// subscription.
        /// </summary>
        private EventHandler CompositionTarget_RenderingHandler;

        public DirectManipulationListSelector()
        {
            // Preview events reach this control before its children, so presses are seen even when
            // an item template handles the bubbling event.
            PreviewMouseLeftButtonDown += DirectManipulationListSelector_MouseLeftButtonDown;
            PreviewMouseLeftButtonUp += DirectManipulationListSelector_MouseLeftButtonUp;
            MouseWheel += DirectManipulationListSelector_MouseWheel;
            CompositionTarget_RenderingHandler = CompositionTarget_Rendering;
            Loaded += DirectManipulationListSelector_Loaded;
        }

        /// <summary>
        /// Containers may not exist yet when SelectedIndex is first set; syncing again after load
        /// applies that index once they do.
        /// </summary>
        private void DirectManipulationListSelector_Loaded(object sender, RoutedEventArgs e)
        {
            SetSelectedIndex();
        }

        /// <summary>
        /// With five items: up at index 2 gives 1; up at index 0 gives 4 when wrapping, else stays
        /// 0; down at index 4 gives 0 when wrapping, else stays 4.
        /// </summary>
        private void DirectManipulationListSelector_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A positive Delta moves toward the start of the list.
            if (e.Delta > 0 && SelectedIndex > 0)
            {
                SelectedIndexAdd(-1, UserInputType.MouseWheel);
            }
            else if (e.Delta > 0)
            {
                if (SelectedIndexChangeWraps)
                {
                    SetSelectedIndex(Items.Count - 1, UserInputType.MouseWheel);
                }
                else
                {
                    SetSelectedIndex(0, UserInputType.MouseWheel);
                }
            }
            else if (e.Delta < 0 && SelectedIndex < Items.Count - 1)
            {
                SelectedIndexAdd(1, UserInputType.MouseWheel);
            }
            else if (e.Delta < 0)
            {
                if (SelectedIndexChangeWraps)
                {
                    SetSelectedIndex(0, UserInputType.MouseWheel);
                }
                else
                {
                    SetSelectedIndex(Items.Count - 1, UserInputType.MouseWheel);
                }
            }
        }

        /// <summary>
        /// The change is always plus or minus one, so the change callback runs and can pass on the
        /// stored input type.
        /// </summary>
        private void SelectedIndexAdd(int delta, UserInputType userInputType)
        {
            this._userInputType = userInputType;
            SelectedIndex += delta;
        }

        /// <summary>
        /// Used where the target may equal the current index, as when a wheel step is clamped at an
        /// end.
        /// </summary>
        private void SetSelectedIndex(int value, UserInputType userInputType)
        {
            this._userInputType = userInputType;
            SelectedIndex = value;
            // Setting the same index fires no change, so the input type is cleared here too.
            this._userInputType = UserInputType.Undefined;
        }


        /// <summary>
        /// Finds the pressed item in one of three ways: the source is itself a ListBoxItem; the
        /// source is an item whose generated container is a ListBoxItem; or the pressed element's
        /// templated parent is a ContentPresenter or ListBoxItem, whose Content is taken.
        /// </summary>
        private void DirectManipulationListSelector_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsItemItsOwnContainerOverride(e.Source))
            {
                _potentialSelectedItem = e.Source;
            }
            else
            {
                object container = ItemContainerGenerator.ContainerFromItem(e.Source);
                if (container != null && container.GetType() == typeof(ListBoxItem))
                {
                    _potentialSelectedItem = ((ListBoxItem)container).Content;
                }
                else
                {
                    // A press on a text run inside an item template hits a content element.
                    container = e.OriginalSource is FrameworkContentElement
                        ? ((FrameworkContentElement)e.OriginalSource).TemplatedParent
                        : ((FrameworkElement)e.OriginalSource).TemplatedParent;
                    if (container != null && container.GetType() == typeof(ContentPresenter))
                    {
                        _potentialSelectedItem = ((ContentPresenter)container).Content;
                    }
                    else if (container != null && container.GetType() == typeof(ListBoxItem))
                    {
                        _potentialSelectedItem = ((ListBoxItem)container).Content;
                    }
                    else
                    {
                        _potentialSelectedItem = null;
                    }
                }
            }

            // Each press starts a fresh tap test from the current pointer position.
            _startPosition = Mouse.GetPosition(this);
            _moved = false;

            // Pointer travel is polled once per rendered frame while the button is down instead of
            // through mouse-move events; the handler is removed again on button-up, or once the
            // button is found up after a release outside the control.
            CompositionTarget.Rendering -= CompositionTarget_RenderingHandler;
            // Added right after the removal above, so repeated presses without a release never
            // leave two subscriptions.
            CompositionTarget.Rendering += CompositionTarget_RenderingHandler;
        }

        /// <summary>
        /// Both item events are raised before SelectedIndex changes, so their handlers still see
        /// the old selection; a tap on the selected item raises ItemReSelected and then
        /// ItemSelected.
        /// </summary>
        private void DirectManipulationListSelector_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_moved && _potentialSelectedItem != null)
            {
                // Finds the pressed item by equality; -1 means it is not in Items, and the tap is
                // dropped.
                int index = Items.IndexOf(_potentialSelectedItem);
                if (index >= 0)
                {
                    if (SelectedIndex == index)
                    {
                        ItemReSelectedEventArgs reselectedArgs = new ItemReSelectedEventArgs(DirectManipulationListSelector.ItemReSelectedEvent, _potentialSelectedItem);
                        reselectedArgs.Source = this;

                        this.RaiseEvent(reselectedArgs);
                    }

                    ItemSelectedEventArgs selectedArgs = new ItemSelectedEventArgs(DirectManipulationListSelector.ItemSelectedEvent, _potentialSelectedItem);
                    selectedArgs.Source = this;

                    this.RaiseEvent(selectedArgs);
                    // Setting the same index does not fire the change callback; the input type is
                    // cleared all the same.
                    SetSelectedIndex(index, UserInputType.MouseLeftButtonUp);
                }
            }
            // Stops frame checks whether or not the release counted as a tap.
            CompositionTarget.Rendering -= CompositionTarget_RenderingHandler;

        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ListBoxItem();
        }

        /// <summary>
        /// Items that are already ListBoxItem serve as their own containers, which the press
        /// handler checks first.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(Object item)
        {
            return item is ListBoxItem;
        }

        /// <summary>
        /// With the default threshold 2.0, a start of (10,10) and a current position of (13,10)
        /// give |-3| &gt; 2 on X, so the press becomes a drag; (11,11) leaves it a tap.
        /// </summary>
        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            Point position = Mouse.GetPosition(this);
            Vector diff = _startPosition - position;

            if (Math.Abs((double)diff.X) > MovementThreshold || Math.Abs((double)diff.Y) > MovementThreshold)
            {
                _moved = true;
            }
            // A release outside the control never reaches the button-up handler, so checks stop
            // here once the button reads as up.
            if (Mouse.LeftButton == MouseButtonState.Released)
            {
                CompositionTarget.Rendering -= CompositionTarget_RenderingHandler;
            }
        }

        /// <summary>
        /// Compares by reference and returns the first matching position; the loop ends by
        /// returning a match or by reaching Items.Count.
        /// </summary>
        public int IndexOf(Object Item)
        {
            int i = 0;
            for (bool found = false; !found && i < Items.Count; i++)
            {
                if (Items[i] == Item)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Walks every index, skipping containers not yet generated, so SelectionChanged is raised
        /// only when the container at SelectedIndex exists. An index outside the list, such as -1,
        /// only clears any selected container.
        /// </summary>
        private void SetSelectedIndex()
        {
            for (int index = 0; index < Items.Count; index++)
            {
                ListBoxItem item = (ListBoxItem)ItemContainerGenerator.ContainerFromIndex(index);
                if (item != null)
                {
                    if (index == SelectedIndex)
                    {
                        SelectedItem = item.Content;
                        item.IsSelected = true;

                        SelectionChangedEventArgs e = new SelectionChangedEventArgs(DirectManipulationListSelector.SelectionChangedEvent, SelectedItem, _userInputType);
                        // Cleared as soon as it is passed on, so a later change made without the
                        // private setters reports Undefined.
                        _userInputType = UserInputType.Undefined;
                        e.Source = this;

                        this.RaiseEvent(e);
                    }
                    else if (item.IsSelected)
                    {
                        item.IsSelected = false;
                    }
                }
            }
        }

        public void ScrollToTop()
        {
            // Works only when the template part named ItemHolder implements
            // IDirectManipulationPanel; otherwise the call does nothing.
            IDirectManipulationPanel directManipulationPanel = GetTemplateChild("ItemHolder") as IDirectManipulationPanel;
            if (directManipulationPanel == null) return;
            directManipulationPanel.ScrollToTop();
        }

        public void ScrollToBottom()
        {
            IDirectManipulationPanel directManipulationPanel = GetTemplateChild("ItemHolder") as IDirectManipulationPanel;
            if (directManipulationPanel == null) return;
            directManipulationPanel.ScrollToBottom();
        }
    }

    /// <summary>
    /// Every instance reports the same fixed message from the override.
    /// </summary>
    public class InvalidItemsPanelTypeException : Exception
    {
        public override string Message
        {
            get { return "ItemsPanel must implement IDirectManipulationPanel."; }
        }
    }
}
