namespace Lantedor.ITS.DMS.Client.ConfigPages
{
    /// <summary>
    /// Interaction logic for DmsSchedulesConfigPageView.xaml
    /// </summary>
    public partial class DmsSchedulesConfigPageView
    {
        public DmsSchedulesConfigPageView()
        {
            InitializeComponent();
        }
    }
}
