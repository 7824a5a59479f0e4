/*
 * Builds the XAML-defined control and routes a double-click to the bound page's edit-tag action.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Lantedor.ITS.DMS.Client.ConfigPages
{
  public partial class TagLibraryConfigPageView : UserControl
  {
    public TagLibraryConfigPageView()
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// Ignored unless DataContext is a TagLibraryConfigPage.
    /// </summary>
    private void SelectedTagDoubleClick(object sender, MouseButtonEventArgs e)
    {
      (this.DataContext as TagLibraryConfigPage)?.ExecuteEditTagCommand();
    }
  }
}
