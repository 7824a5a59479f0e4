namespace Lantedor.ITS.DMS.Client.ConfigPages
{
    /// <summary>
    /// Interaction logic for DmsSignGraphicsConfigPageView.xaml
    /// </summary>
    public partial class DmsSignGraphicsConfigPageView
    {
        public DmsSignGraphicsConfigPageView()
        {
            InitializeComponent();
        }
    }
}
