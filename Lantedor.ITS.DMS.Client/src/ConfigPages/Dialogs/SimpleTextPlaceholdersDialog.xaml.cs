namespace Lantedor.ITS.DMS.Client.ConfigPages.Dialogs
{
    /// <summary>
    /// Interaction logic for SimpleTextPlaceholdersDialog.xaml: the plug-in properties page's
    /// placeholders, with its commands.
    /// </summary>
    public partial class SimpleTextPlaceholdersDialog
    {
        public SimpleTextPlaceholdersDialog()
        {
            InitializeComponent();
        }
    }
}
