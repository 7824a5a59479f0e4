using System.Windows.Controls;

namespace Lantedor.ITS.DMS.Client.ConfigPages
{
    /// <summary>
    /// Interaction logic for DMSPropertiesConfigPageView.xaml
    /// </summary>
    public partial class DMSPropertiesConfigPageView : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DMSPropertiesConfigPageView()
        {
            // Builds the markup-defined layout; AuthTextbox stays null until this call returns.
            InitializeComponent();
        }
    }
}
