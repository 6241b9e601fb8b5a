/*
 * Routed event arguments carrying the item a selection event refers to, one class for a newly
 * selected item and one for an item selected again. Each takes the routed event and the item in
 * its constructor and exposes the item read-only.
 */
using System.Windows;
using System.Windows.Controls;

namespace hp.BRANEREX.UI.Controls
{
    public class ItemSelectedEventArgs : RoutedEventArgs
    {
        private object _selectedItem;
        public object SelectedItem
        {
            get { return this._selectedItem; }
        }

        public ItemSelectedEventArgs(RoutedEvent id, object selectedItem)
        {
            this.RoutedEvent = id;
            this._selectedItem = selectedItem;
        }
    }

    public class ItemReSelectedEventArgs : RoutedEventArgs
    {
        private object _reSelectedItem;
        public object ReSelectedItem
        {
            get { return this._reSelectedItem; }
        }

        public ItemReSelectedEventArgs(RoutedEvent id, object reSelectedItem)
        {
            this.RoutedEvent = id;
            this._reSelectedItem = reSelectedItem;
        }
    }

}
