using System.Collections.Specialized;
using System.Windows;

namespace hp.BRANEREX.UI.Controls
{
    /// <summary>
    /// A list selector that shows its selected value and opens its list in a pop-up to choose
    /// another, like a spinner; a chosen value closes the pop-up.
    /// </summary>
    public class DirectManipulationSpinnerListSelector : DirectManipulationListSelector
    {
        public static readonly DependencyProperty IsPopUpOpenProperty = DependencyProperty.Register(
            "IsPopUpOpen",
            typeof(bool),
            typeof(DirectManipulationSpinnerListSelector),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public DirectManipulationSpinnerListSelector()
        {
            ItemSelected += new ItemSelectedEventHandler(Spinner_ItemSelected);
        }

        public bool IsPopUpOpen
        {
            get { return (bool)GetValue(IsPopUpOpenProperty); }
            set { SetValue(IsPopUpOpenProperty, value); }
        }

        private void Spinner_ItemSelected(object sender, ItemSelectedEventArgs e)
        {
            IsPopUpOpen = false;
        }

        // The selected value is shown while the list's containers, in the closed pop-up, are not
        // yet made: it is taken from the items at SelectedIndex.
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == SelectedIndexProperty)
            {
                ShowSelectedValue();
            }
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            ShowSelectedValue();
        }

        private void ShowSelectedValue()
        {
            SelectedItem = SelectedIndex >= 0 && SelectedIndex < Items.Count ? Items[SelectedIndex] : null;
        }
    }
}
