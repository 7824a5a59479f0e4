/*
 * View for the message history filter, bound to the view model passed in.
 */
using System.Windows.Controls;

namespace Lantedor.ITS.DMS.Client.Reports
{
    /// <summary>
    /// Interaction logic for DmsMessageHistoryReportFilterView.xaml
    /// </summary>
    public partial class DmsMessageHistoryReportFilterView : UserControl
    {
        public DmsMessageHistoryReportFilterView(DmsMessageHistoryReportViewModel model)
        {
            // Set before InitializeComponent so that bindings resolve against the model when the
            // XAML loads.
            DataContext = model;
            InitializeComponent();
        }
    }
}
