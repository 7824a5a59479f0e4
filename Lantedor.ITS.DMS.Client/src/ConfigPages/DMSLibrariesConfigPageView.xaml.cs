/*
 * Builds the XAML-defined control and forwards a double-click to the bound page's edit-message
 * action.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Lantedor.ITS.DMS.Client.ConfigPages
{
  public partial class DMSLibrariesConfigPageView : UserControl
  {
    public DMSLibrariesConfigPageView()
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// Does nothing when DataContext is null or another type.
    /// </summary>
    private void SelectedMessageDoubleClick(object sender, MouseButtonEventArgs e)
    {
      (this.DataContext as DMSLibrariesConfigPage)?.ExecuteEditMessageCommand();
    }
  }
}
