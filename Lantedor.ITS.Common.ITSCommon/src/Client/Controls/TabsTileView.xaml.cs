/*
 * A WPF user control that holds a bindable collection of Tab items in a dependency property and
 * lets callers choose the shown tab by index on the TabControl created from its XAML.
 */
using Lantedor.ITS.Common.ITSCommon.Client.Controls.Content;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace Lantedor.ITS.Common.ITSCommon.Client.Controls
{
    /// <summary>
    /// Interaction logic for TabsTileView.xaml
    /// </summary>
    public partial class TabsTileView : UserControl
    {
        #region Private&Public Members
        /// <summary>
        /// Registered with no metadata, so Tabs starts as null and no change callback runs when it
        /// is set.
        /// </summary>
        public static readonly DependencyProperty TabsProperty = DependencyProperty.Register(
            "Tabs", typeof(ObservableCollection<Tab>), typeof(TabsTileView));

        public ObservableCollection<Tab> Tabs
        {
            get { return (ObservableCollection<Tab>)GetValue(TabsProperty); }
            set { SetValue(TabsProperty, value); }
        }
        #endregion

        #region Helpers
        public void SelectedTabIndex(int index)
        {
            // Passing -1 clears the selection, as with any WPF Selector.
            TabControl.SelectedIndex = index;
        }
        #endregion

        #region Contructor
        public TabsTileView()
        {
            // Builds the XAML content and assigns the TabControl field that SelectedTabIndex
            // writes to.
            InitializeComponent();
        }
        #endregion
    }

}
