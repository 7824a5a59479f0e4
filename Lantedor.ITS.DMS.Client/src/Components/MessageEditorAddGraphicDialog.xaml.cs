/*
 * Lets the user pick one graphic stored on a sign and a page position for it, and hands the choice
 * back through the static ShowDialog. The constructor lists the sign's graphics by number and
 * preselects the first. The bound properties hold the choice, and each change notifies all
 * properties at once, so CanSubmit, which raises no notification of its own, is read again by the
 * view. The OK handler only sets DialogResult, which closes the modal window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using DMSComms.Graphics;
using Lantedor.ITS.DMS.Client.Annotations;
using Lantedor.ITS.DMS.Common.Dms;

namespace Lantedor.ITS.DMS.Client.Components
{
    /// <summary>
    /// Picks one of the graphics stored on a sign and where it goes on the page (column X, row Y,
    /// counted from 1), for the message editor.
    /// </summary>
    public partial class MessageEditorAddGraphicDialog : Window, INotifyPropertyChanged
    {
        private DMSGraphics m_selectedGraphic;
        private int m_xCoord = 1;
        private int m_yCoord = 1;

        /// <summary>
        /// False when the user closes the dialog; the out values are then the defaults.
        /// </summary>
        public static bool ShowDialog(DMSInfo dms, out int graphicNumber, out string graphicName, out int xCoord, out int yCoord)
        {
            // The out values must be assigned on every path, so the defaults are set before the
            // dialog can be cancelled.
            graphicNumber = 0;
            graphicName = string.Empty;
            xCoord = 1;
            yCoord = 1;

            var dialog = new MessageEditorAddGraphicDialog(dms);
            // A false or null result means the window was closed without OK. SelectedGraphic is
            // null when the sign stores no graphics.
            if (dialog.ShowDialog() != true || dialog.SelectedGraphic == null)
            {
                return false;
            }

            graphicNumber = dialog.SelectedGraphic.Number;
            graphicName = dialog.SelectedGraphic.Name;
            xCoord = dialog.XCoord;
            yCoord = dialog.YCoord;
            return true;
        }

        public MessageEditorAddGraphicDialog(DMSInfo dms)
        {
            if (dms == null)
                throw new ArgumentNullException(nameof(dms));

            // Sorted by number; for stored numbers 5, 2 and 9, the first entry, and so the
            // preselected graphic, is 2.
            Graphics = dms.StoredGraphics.OrderBy(g => g.Number).ToList();
            m_selectedGraphic = Graphics.FirstOrDefault();
            // DataContext is set before InitializeComponent so the bindings resolve against this
            // instance as the XAML loads.
            DataContext = this;
            InitializeComponent();
            Title = Properties.Resources.STE_TITLE_ADD_GRAPHIC_TO_MESSAGE;
            GraphicLabel.Text = Properties.Resources.STE_LABEL_GRAPHIC_NUMBER;
        }

        public IList<DMSGraphics> Graphics { get; }

        public DMSGraphics SelectedGraphic
        {
            get { return m_selectedGraphic; }
            set
            {
                if (ReferenceEquals(value, m_selectedGraphic))
                    return;
                m_selectedGraphic = value;
                // An empty property name tells WPF that every property may have changed, which
                // refreshes CanSubmit as well.
                OnPropertyChanged(string.Empty);
            }
        }

        public int XCoord
        {
            get { return m_xCoord; }
            set
            {
                if (value == m_xCoord)
                    return;
                m_xCoord = value;
                OnPropertyChanged(string.Empty);
            }
        }

        public int YCoord
        {
            get { return m_yCoord; }
            set
            {
                if (value == m_yCoord)
                    return;
                m_yCoord = value;
                OnPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// A graphic is chosen and both coordinates are at least 1.
        /// </summary>
        public bool CanSubmit => SelectedGraphic != null && XCoord >= 1 && YCoord >= 1;

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown modally closes it and makes ShowDialog return
            // true.
            DialogResult = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
