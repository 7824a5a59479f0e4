/*
 * Relays events and holds no state of its own. Every handler reads the page again from
 * DataContext, so the handlers follow a DataContext swap and do nothing while it is not a
 * DmsPixelTestConfigPage.
 */
using System.Windows;
using System.Windows.Input;

namespace Lantedor.ITS.DMS.Client.ConfigPages
{
    /// <summary>
    /// Interaction logic for DmsPixelTestConfigPageView.xaml: the zoom buttons act on the
    /// ZoomBorder, the mouse over the result grid goes to the page, which builds the pixel
    /// tooltips.
    /// </summary>
    public partial class DmsPixelTestConfigPageView
    {
        public DmsPixelTestConfigPageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The as cast yields null for any other DataContext, and the ?. calls below turn that into
        /// no call.
        /// </summary>
        private DmsPixelTestConfigPage Page => DataContext as DmsPixelTestConfigPage;

        private void ZoomIn_OnClick(object sender, RoutedEventArgs e)
        {
            // ZoomBorder zooms about its own centre here. The wheel zooms about the cursor
            // instead.
            ZoomBorder.ZoomIn();
        }

        private void ZoomOut_OnClick(object sender, RoutedEventArgs e)
        {
            ZoomBorder.ZoomOut();
        }

        private void Home_OnClick(object sender, RoutedEventArgs e)
        {
            // Goes back to scale 1 with no pan.
            ZoomBorder.Reset();
        }

        private void PixelTestResultGrid_OnMouseMove(object sender, MouseEventArgs e)
        {
            // Both page handlers get each move, the grid handler first.
            Page?.OnGridMouseMove(sender, e);
            Page?.OnMouseMove(sender, e);
        }

        private void PixelTestResultGrid_OnMouseEnter(object sender, MouseEventArgs e)
        {
            Page?.OnMouseEnter(sender, e);
        }

        private void PixelTestResultGrid_OnMouseLeave(object sender, MouseEventArgs e)
        {
            Page?.OnMouseLeave(sender, e);
        }

        private void PixelTestResultGrid_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            Page?.OnMouseDown(sender, e);
        }

        private void PixelTestResultGrid_OnGotMouseCapture(object sender, MouseEventArgs e)
        {
            Page?.OnMouseCapture(sender, e);
        }

        private void ZoomBorder_OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the whole zoom area, not only the grid, goes to its own page method.
            Page?.OnMouseVacate(sender, e);
        }
    }
}
