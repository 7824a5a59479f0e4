/*
 * Edits one sign's display values and previews them live. Each editable property reads and writes
 * a field of m_config, the working copy of the configuration. Each real change goes through
 * Changed, which marks the page dirty, raises the notification and redraws the preview. Refresh
 * replaces m_config from the stored XML, rebuilds the font list, sets the radio buttons and clears
 * the dirty flag. Save merges the page's values into a fresh read of the XML. Initialize must run
 * before Refresh, since Refresh uses m_view without a null check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DMSComms;
using DMSComms.Graphics;
using DMSComms.MULTI;
using Lantedor.ITS.DMS.Client.Composition;
using Lantedor.ITS.DMS.Client.Contracts;
using Lantedor.ITS.DMS.Client.Properties;
using Lantedor.ITS.DMS.Common.Dms;
using Color = System.Drawing.Color;

namespace Lantedor.ITS.DMS.Client.ConfigPages
{
    /// <summary>
    /// Config page of a sign's display: its technology, size in pixels, spacing, default font,
    /// justification, alignment and pixel shape, with a preview of a page of text in them. The
    /// values are kept in the sign's configuration XML.
    /// </summary>
    public sealed class DMSDisplayConfigPage : DmsEntityConfigPage
    {
        /// <summary>
        /// Starts as an empty configuration so the bindings have values before the first Refresh.
        /// Refresh then replaces it as a whole.
        /// </summary>
        private DMSConfiguration m_config = new DMSConfiguration();
        private DMSDisplayConfigPageView m_view;
        /// <summary>
        /// Holds the combo item itself rather than the guid, so the view's selection binds to one
        /// of the objects in FontItems.
        /// </summary>
        private ComboBoxItem m_selectedFont;

        protected override string Name => Resources.STE_TITLE_DISPLAY;

        protected override ImageSource Image => new BitmapImage(new Uri("pack://application:,,,/Lantedor.ITS.DMS.Client;Component/Resources/Display.png"));

        public Guid DMSEntityGuid => m_dmsGuid;

        /// <summary>
        /// The sign's known fonts; each item shows the font's name and holds its guid in Tag.
        /// </summary>
        public List<ComboBoxItem> FontItems { get; private set; } = new List<ComboBoxItem>();

        public ComboBoxItem SelectedFont
        {
            get { return m_selectedFont; }
            set
            {
                // Equals on two ComboBoxItem instances compares references, so only picking a
                // different item marks the page dirty.
                if (Equals(value, m_selectedFont))
                    return;
                m_selectedFont = value;
                Changed();
            }
        }

        public SignType SignType
        {
            get { return m_config.SignType; }
            set
            {
                // An equal value returns early without calling Changed, so setting a value the
                // page already holds does not mark it dirty. Every setter below follows the same
                // pattern.
                if (value == m_config.SignType)
                    return;
                m_config.SignType = value;
                Changed();
            }
        }

        public DmsGraphicType ColorScheme
        {
            get { return m_config.ColorScheme; }
            set
            {
                if (value == m_config.ColorScheme)
                    return;
                m_config.ColorScheme = value;
                Changed();
            }
        }

        public int HeightPixels
        {
            get { return m_config.HeightPixels; }
            set
            {
                if (value == m_config.HeightPixels)
                    return;
                m_config.HeightPixels = value;
                Changed();
            }
        }

        public int WidthPixels
        {
            get { return m_config.WidthPixels; }
            set
            {
                if (value == m_config.WidthPixels)
                    return;
                m_config.WidthPixels = value;
                Changed();
            }
        }

        public int InterLineSpacing
        {
            get { return m_config.InterLineSpacing; }
            set
            {
                if (value == m_config.InterLineSpacing)
                    return;
                m_config.InterLineSpacing = value;
                Changed();
            }
        }

        public int InterCharSpacing
        {
            get { return m_config.InterCharSpacing; }
            set
            {
                if (value == m_config.InterCharSpacing)
                    return;
                m_config.InterCharSpacing = value;
                Changed();
            }
        }

        public bool UseFontCharSpacing
        {
            get { return m_config.UseFontCharSpacing; }
            set
            {
                if (value == m_config.UseFontCharSpacing)
                    return;
                m_config.UseFontCharSpacing = value;
                Changed();
            }
        }

        public MultiJustification DefaultJustification
        {
            get { return m_config.DefaultJustification; }
            set
            {
                if (value == m_config.DefaultJustification)
                    return;
                m_config.DefaultJustification = value;
                Changed();
            }
        }

        public MultiPageJustification DefaultAlignment
        {
            get { return m_config.DefaultAlignment; }
            set
            {
                if (value == m_config.DefaultAlignment)
                    return;
                m_config.DefaultAlignment = value;
                Changed();
            }
        }

        public GraphicPage.PixelShape SelectedPixelShape
        {
            get { return m_config.PixelShape; }
            set
            {
                if (value == m_config.PixelShape)
                    return;
                m_config.PixelShape = value;
                Changed();
            }
        }

        // Shown in the preview as the sign has them; this page does not edit them.
        public int ForegroundColorInt => (int)m_config.DefaultFontColor;

        public int BackgroundColorInt => (int)m_config.DefaultBackgroundColor;

        public bool HasBeacons => m_config.HasBeacons;

        public float AspectRatio => m_config.AspectRatio;

        public Color BeaconColor => m_config.BeaconColor;

        public Color FrameColor => m_config.FrameColor;

        public int GridWidthPixels => m_config.GridSizePixels;

        protected override void Initialize()
        {
            // The view is also kept in m_view because Refresh sets its radio buttons and Changed
            // redraws its preview.
            m_view = new DMSDisplayConfigPageView { DataContext = this };
            View = m_view;
        }

        protected override void Refresh()
        {
            var config = ReadConfiguration();
            // When the entity cannot be found, the page keeps showing the values it already had.
            if (config == null)
                return;

            m_config = config;
            // A null dictionary from the service is treated as empty, which leaves FontItems empty
            // and SelectedFont null.
            var fonts = IoC.GetInstance<IDMSControlService>().GetKnownFontsDictionary(m_dmsGuid) ?? new Dictionary<Guid, FontInfo>();
            // The guid goes in Tag so that Save and the lookup below can cast it back.
            FontItems = fonts.Values.Select(f => new ComboBoxItem { Content = f.Name, Tag = f.Guid }).ToList();
            // Assigned to the field, not the property, so loading does not mark the page dirty. If
            // the stored guid matches no known font, SelectedFont is null.
            m_selectedFont = FontItems.FirstOrDefault(i => (Guid)i.Tag == m_config.FontGuid);
            // An empty name refreshes every binding at once, including FontItems, whose setter
            // raises no notification.
            OnPropertyChanged(string.Empty);

            // The radio buttons show the stored choices; checking one sets the same value again.
            foreach (var radio in new[] { m_view.FullSignTypeRadio, m_view.LineSignTypeRadio, m_view.CharSignTypeRadio })
                radio.IsChecked = Equals(radio.Tag, SignType);
            foreach (var radio in new[] { m_view.LeftJustificationButton, m_view.CenterJustificationButton, m_view.RightJustificationRadio })
                radio.IsChecked = Equals(radio.Tag, DefaultJustification);
            foreach (var radio in new[] { m_view.TopAlignmentRadio, m_view.MiddleAlignmentRadio, m_view.BottomAlignmentRadio })
                radio.IsChecked = Equals(radio.Tag, DefaultAlignment);
            m_view.RectangleRadioButton.IsChecked = SelectedPixelShape == GraphicPage.PixelShape.rectangle;
            m_view.EllipseRadioButton.IsChecked = SelectedPixelShape == GraphicPage.PixelShape.circular;

            // Cleared only after the radio buttons are set, so the page starts clean whatever
            // checking them triggers.
            IsDirty = false;
            // Called directly because Refresh wrote the fields without going through Changed.
            m_view.UpdatePreview();
        }

        /// <summary>
        /// The stored XML is read again and only the display values of this page are overwritten,
        /// so what the sign's other pages saved is kept.
        /// </summary>
        protected override void Save()
        {
            SaveConfiguration(config =>
            {
                config.SignType = SignType;
                config.ColorScheme = ColorScheme;
                config.HeightPixels = HeightPixels;
                config.WidthPixels = WidthPixels;
                config.InterLineSpacing = InterLineSpacing;
                config.InterCharSpacing = InterCharSpacing;
                config.UseFontCharSpacing = UseFontCharSpacing;
                config.DefaultJustification = DefaultJustification;
                config.DefaultAlignment = DefaultAlignment;
                config.PixelShape = SelectedPixelShape;
                // With no font selected, the stored FontGuid is left as it was. The colours,
                // beacons, aspect ratio and grid shown in the preview are not written either, so
                // their stored values stay.
                if (SelectedFont != null)
                    config.FontGuid = (Guid)SelectedFont.Tag;
            });
        }

        private void Changed([CallerMemberName] string propertyName = null)
        {
            IsDirty = true;
            OnPropertyChanged(propertyName);
            // Null-conditional because a setter can run before Initialize has created the view.
            m_view?.UpdatePreview();
        }
    }
}
