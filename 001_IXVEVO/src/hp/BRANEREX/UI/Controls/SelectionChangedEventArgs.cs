/*
 * Routed event data that carries the selected item and the kind of user input that caused the
 * selection. Both values are set at construction and can only be read afterwards. The two-argument
 * constructor passes UserInputType.Undefined on to the three-argument one.
 */
using System.Windows;

namespace hp.BRANEREX.UI.Controls
{
    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        private object _selectedItem;
        private UserInputType _inputType;

        public object SelectedItem
        {
            get { return _selectedItem; }
        }

        public UserInputType InputType
        {
            get { return _inputType; }
        }

        public SelectionChangedEventArgs(RoutedEvent id, object selectedItem)
            : this(id, selectedItem, UserInputType.Undefined)
        {
        }

        public SelectionChangedEventArgs(RoutedEvent id, object selectedItem, UserInputType inputType)
        {
            RoutedEvent = id;
            _selectedItem = selectedItem;
            _inputType = inputType;
        }
    }
}
