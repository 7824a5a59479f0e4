/*
 * Lets the user choose whether a font read from a sign is saved to a folder or uploaded to the
 * plugin, then runs that step through the control service and reports the outcome in a message
 * box. Both choices are static fields, so they keep their values across dialog instances for the
 * life of the process. DoShowDialog drives the whole flow: it shows the dialog and, only on OK,
 * runs either the file path or the plugin path. Each path hands the service's error text to
 * ShowMessageBox, which treats empty text as success.
 */
using Lantedor.ITS.DMS.Client.Contracts;
using Lantedor.ITS.DMS.Client.Properties;
using Lantedor.Plugins.CommonEx.WPF;
using Lantedor.Sdk.Workspace;
using System;
using System.Windows;
using System.Windows.Forms;
using Lantedor.Sdk.Diagnostics.Logging.Core;

namespace Lantedor.ITS.DMS.Client.ConfigPages.Dialogs
{
    /// <summary>
    /// Interaction logic for DownloadFontDialog.xaml
    /// </summary>
    public partial class DownloadFontDialog
    {                                
        /// <summary>
        /// Defaults are file off and plugin on, so the first dialog shown starts with plugin upload
        /// selected.
        /// </summary>
        static bool _saveFontToFile = false;
        static bool _saveFontToPlugin = true;

        public DownloadFontDialog()
        {
            // Setting the data context before InitializeComponent means the markup loads with this
            // instance as its context.
            DataContext = this;
            InitializeComponent();            
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            // A true DialogResult is what makes ShowDialog in DoShowDialog go on to the download;
            // any other close returns false.
            DialogResult = true;
            Close();
        }

        public static bool SaveFontToFile
        {
            get { return _saveFontToFile; }
            set
            {
                if (value == _saveFontToFile) return;
                _saveFontToFile = value;                
            }
        }

        public static bool SaveFontToPlugin
        {
            get { return _saveFontToPlugin; }
            set
            {
                if (value == _saveFontToPlugin) return;
                _saveFontToPlugin = value;                
            }
        }
        public static bool DoShowDialog(Workspace workspace, Guid signId, IDMSControlService service, int fontIndex, Logger logger)
        {
            if (workspace == null)
                throw new ArgumentNullException(nameof(workspace));

            // Owning the dialog by the active monitor's window keeps it in front of that window
            // while it is modal.
            var dlg = new DownloadFontDialog {Owner = workspace.ActiveMonitor.Window};

            // A null result, as from closing the window, counts as cancel through
            // GetValueOrDefault.
            if (!dlg.ShowDialog().GetValueOrDefault())
                return false;

            // SaveFontToFile alone decides the branch: when it is false, the plugin upload runs
            // even if SaveFontToPlugin is also false.
            if (SaveFontToFile)
                ExecuteDownloadFontFile(signId, service, fontIndex, logger);
            else
                ExecuteDownloadFontToPlugin(signId, service, fontIndex, logger);

            return true;
        }

        private static void ExecuteDownloadFontFile(Guid signId, IDMSControlService service, int fontIndex, Logger logger)
        {
            var fbd = new FolderBrowserDialog { Description = Properties.Resources.STE_MESSAGE_SELECT_FOLDER_WHERE_TO_SAVE_FONT };
            // Stays empty until a folder is chosen; cancelling the folder browser skips the
            // download.
            var folder = string.Empty;
            using (fbd)
            {
                if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    folder = fbd.SelectedPath;
                }
                else
                {
                    return;
                }
            }

            service.SaveFontToFileFromSign(signId, fontIndex, folder, out var errorMsg);
            ShowMessageBox(logger, errorMsg);
        }

        private static void ExecuteDownloadFontToPlugin(Guid signId, IDMSControlService service, int fontIndex, Logger logger)
        {
            service.UploadFontToPluginFromSign(signId, fontIndex, out var errorMsg);
            ShowMessageBox(logger, errorMsg);
        }

        private static void ShowMessageBox(Logger logger, string errorMsg)
        {
            // A null message is not equal to string.Empty, so it takes the error branch as well.
            if (errorMsg != string.Empty)
            {

                EmoMessageBox.Show(Properties.Resources.STE_TITLE_ERROR, Properties.Resources.STE_MESSAGE_OPERATION_FAILED + " " + errorMsg,
                    Properties.Resources.STE_BUTTON_OK ?? "", null, null, "", Image.ScenarioFailed, Input.None,
                    TimeSpan.FromSeconds(30));
                // Failures are logged as well as shown; success is only shown.
                logger.TraceError(errorMsg);
            }
            else
            {
                EmoMessageBox.Show(Properties.Resources.STE_TITLE_SUCCESS,
                    Properties.Resources.STE_MESSAGE_OPERATION_SUCCEEDED + " " + errorMsg, Properties.Resources.STE_BUTTON_OK ?? "", null, null,
                    "", Image.ScenarioSuccessful, Input.None, TimeSpan.FromSeconds(30));
            }
        }
    }
}
