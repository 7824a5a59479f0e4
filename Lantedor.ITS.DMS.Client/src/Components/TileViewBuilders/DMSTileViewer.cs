namespace Lantedor.ITS.DMS.Client.Components.TileViewBuilders
{
    using Client.Contents;
    using System.Windows.Controls;
    /// <summary>
    /// Interaction logic for DMSTileViewer.xaml
    /// </summary>
    public partial class DMSTileViewer : UserControl
    {
        #region Constructor

        public DMSTileViewer()
        {
            // Must run first so the XAML-defined elements exist before any binding or Update call.
            InitializeComponent();
        }

        //==========================================================
        #endregion Constructor

        #region Methods

        public void Update(GraphicMsgContent content)
        {
            // Replacing DataContext rebinds every binding in the XAML to this content; passing
            // null clears them, and each update swaps the whole source rather than patching
            // fields. Clearing it first rebinds the same content too, once its pages are redrawn.
            DataContext = null;
            DataContext = content;
        }

        //==========================================================
        #endregion Methods
    }
}
