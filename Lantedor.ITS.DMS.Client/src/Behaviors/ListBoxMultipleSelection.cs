/*
 * Attached property that copies a ListBox's current selection into a bound IList, because the
 * ListBox's own SelectedItems is read-only. Assigning the property subscribes to SelectionChanged,
 * and each later selection change clears the bound list and refills it.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;

/*
 * In XAML, include a "Selected Items" property and bind it to the collection that you want synchronized with the ListBox.
 *
 * Example:
<ListBox ItemsSource="{Binding Path=VisibleFoos}"
         SelectionMode="Extended"
         Height="200" Width="200" 
         ui:ListBoxMultipleSelection.SelectedItems="{Binding Path=SelectedFoos}">
  <ListBox.ItemTemplate>
    <DataTemplate>
      <TextBlock Text="{Binding Path=FooName}"/>
    </DataTemplate>
  </ListBox.ItemTemplate>
</ListBox> 
*/

namespace Lantedor.ITS.DMS.Client.Behaviors
{
    public static class ListBoxMultipleSelection
    {
        /// <summary>
        /// Binds two-way by default and starts as null. Its change callback is what wires the list
        /// box's selection event.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.RegisterAttached("SelectedItems", typeof(IList), typeof(ListBoxMultipleSelection),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemsChanged));

        public static IList GetSelectedItems(DependencyObject d)
        {
            return (IList)d?.GetValue(SelectedItemsProperty);
        }

        public static void SetSelectedItems(DependencyObject d, IList value)
        {
            d?.SetValue(SelectedItemsProperty, value);
        }

        private static void OnSelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast throws InvalidCastException if the property is set on anything other than a
            // ListBox.
            ListBox listBox = (ListBox)d;
            listBox.SelectionChanged += listBox_SelectionChanged;
        }

        private static void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox listBox = (ListBox)sender;
            IList items = GetSelectedItems(listBox);
            // The list is cleared and refilled in place rather than replaced, so the collection
            // instance held by the binding source sees the new selection.
            items.Clear();
            
            if (listBox.SelectedItems != null)
            {
                foreach (var obj in listBox.SelectedItems)
                {
                    items.Add(obj);
                }
            }

            SetSelectedItems(listBox, items);
        }
    }
}
