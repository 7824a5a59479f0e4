using System.Windows.Controls;

namespace Lantedor.ITS.DMS.Client.ConfigPages
{
    /// <summary>
    /// Interaction logic for DMSLocationConfigPageView.xaml
    /// </summary>
    public partial class DMSLocationConfigPageView : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DMSLocationConfigPageView()
        {
            // Builds the markup-defined ListBox; DirectionsListBox stays null until this call
            // returns.
            InitializeComponent();
        }
    }
}
