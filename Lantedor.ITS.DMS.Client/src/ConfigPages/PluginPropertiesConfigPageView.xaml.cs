/*
 * Code-behind of the plug-in properties view. Its one handler lets the user choose the
 * external-control folder with a Windows Forms folder dialog.
 */
using System.Windows;
using System.Windows.Forms;

namespace Lantedor.ITS.DMS.Client.ConfigPages
{
    /// <summary>
    /// Interaction logic for PluginPropertiesConfigPageView.xaml
    /// </summary>
    public partial class PluginPropertiesConfigPageView
    {
        public PluginPropertiesConfigPageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Picks the folder the server writes the external-control file to.
        /// </summary>
        private void BrowseFilePath_OnClick(object sender, RoutedEventArgs e)
        {
            // Does nothing unless the DataContext is the matching page.
            if (!(DataContext is PluginPropertiesConfigPage page))
                return;

            // The dialog opens at the page's current path and is disposed when the block ends.
            using (var dialog = new FolderBrowserDialog { Description = Properties.Resources.STE_MESSAGE_INSTRUCTION_SELECT_DMS_EXT_CTRL_FILE_PATH, SelectedPath = page.ExternalControlFilePath })
            {
                // A cancelled dialog leaves the path unchanged.
                if (dialog.ShowDialog() == DialogResult.OK)
                    page.ExternalControlFilePath = dialog.SelectedPath;
            }
        }
    }
}
