namespace Lantedor.ITS.DMS.Client.ConfigPages
{
    /// <summary>
    /// Interaction logic for BlackListConfigPageView.xaml
    /// </summary>
    public partial class BlackListConfigPageView
    {
        public BlackListConfigPageView()
        {
            InitializeComponent();
        }
    }
}
