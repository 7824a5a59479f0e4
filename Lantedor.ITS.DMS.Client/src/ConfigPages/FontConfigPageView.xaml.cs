/*
 * Code-behind for the font page's view: it edits the FontConfigPage's font dictionary and hands it
 * back through UpdateFonts, and it renders font previews. Browsing adds the chosen XML files as
 * ToAdd entries under new Guids, while deleting drops, marks or refuses each selected font
 * according to its status. Selecting a font in the list or combo box fetches it from the control
 * service. The fixed three-line sample text is then rendered into the preview image with a
 * MultiParser and an image-building listener. Every handler first requires the DataContext to be a
 * FontConfigPage and does nothing otherwise.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using DMSComms;
using DMSComms.Graphics;
using DMSComms.MULTI;
using Lantedor.ITS.DMS.Client.Composition;
using Lantedor.ITS.DMS.Client.Contracts;
using Lantedor.ITS.DMS.Client.Converters;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.Sdk.Diagnostics.Logging.Core;
using Lantedor.Sdk.Workspace;
using Image = System.Windows.Controls.Image;

namespace Lantedor.ITS.DMS.Client.ConfigPages
{
    /// <summary>
    /// Interaction logic for FontConfigPageView.xaml
    /// </summary>
    public partial class FontConfigPageView
    {
        private static readonly Logger m_logger = Logger.CreateClassLogger(typeof(FontConfigPageView));

        /// <summary>
        /// Set by FontConfigPage.Initialize; used only to send the in-use warning to the logged-in
        /// user.
        /// </summary>
        public Lantedor.Sdk.Workspace.Workspace WorkSpace { get; set; }

        public FontConfigPageView()
        {
            InitializeComponent();

            var vFormat = new MultiParams
            {
                FGColor = (DMSColor)0xffff,
                InterCharSpacing = 1,
                InterLineSpacing = 1,
                Justification = MultiJustification.Right,
            };

            if (DataContext is not FontConfigPage page)
                return;

            Font font = null;
            foreach (var entry in page.Fonts)
            {
                try
                {
                    font = Font.ReadFromFile(entry.Value.Url);
                    break;
                }
                catch (Exception exception)
                {
                    m_logger.TraceError(exception, $"Could not read the font from the file: {exception.Message}");
                }
            }

            var p = new MultiParser();
            var imageListener = new ImageCreatingMultiParseListener(21, 100, font, vFormat);

            p.Listeners.Clear();
            p.Listeners.Add(imageListener);

            p.Parse(MultiUtils.ReplaceHiddenChars(ImageMulti));

            var pages = imageListener.GetGraphicMessage().CreatePageImages();
            if (pages.Count > 0)
            {
                PreviewPage(pages[0]);
            }

        }

        /// <summary>
        /// Sample MULTI text whose [nl] tags split it into the three lines ABC, DEF and GHI.
        /// </summary>
        private const string ImageMulti = "ABC[nl]DEF[nl]GHI";

        /// <summary>
        /// Converts the rendered page to a WPF ImageSource and shows it in the preview Image.
        /// </summary>
        private void PreviewPage(PageImage pageImage)
        {
            preview.Source = PageImageToImageSourceConverter.ToImageSource(pageImage);
        }

        private void ShowBrowseDialog(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataContext is not FontConfigPage page)
                return;

            // This is the page's own dictionary instance, so new entries are added to it directly;
            // UpdateFonts then marks the page dirty and refreshes the list.
            var dictionary = page.Fonts;

            using (var dialog = new System.Windows.Forms.OpenFileDialog())
            {
                dialog.Multiselect = true;
                dialog.Filter = "XML Files|*.xml";

                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }

                // FileNames and SafeFileNames are parallel arrays: index i gives the full path,
                // stored as Url, and the bare file name, shown as Name.
                for (int i = 0; i < dialog.FileNames.Length; i++)
                {
                    // Each file gets a fresh Guid as both key and FontInfo.Guid, so picking the
                    // same file twice yields two entries rather than a duplicate-key error.
                    var guid = Guid.NewGuid();

                    dictionary.Add(
                        guid,
                        new FontInfo
                        {
                            Guid = guid,
                            Name = dialog.SafeFileNames[i],
                            Status = InfoStatus.ToAdd,
                            Url = dialog.FileNames[i]
                        });
                }
            }

            page.UpdateFonts(dictionary);
        }

        private void DeleteSelected(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataContext is not FontConfigPage page)
                return;

            var dictionary = page.Fonts;

            // The header is sent only if at least one selected font has status NoDelete.
            var deletedItems = "The following fonts are in use and cannot be removed:\n";
            var shouldShowDeletedItems = false;

            foreach (var item in FontListBox.SelectedItems)
            {
                if (item is not ListBoxItem selectedItem)
                    continue;

                // Items from FontLibraryList carry the font Guid in Tag; a missing Tag becomes
                // Guid.Empty, which is not found and is only logged.
                var selectedItemGuid = selectedItem.Tag == null ? Guid.Empty : (Guid)selectedItem.Tag;

                if (!dictionary.TryGetValue(selectedItemGuid, out var selectedFontInfo))
                {
                    m_logger.TraceError($"Could not find FontInfo with guid: {selectedItemGuid}");
                    continue;
                }

                // New fonts were never saved and are simply dropped; saved fonts are only marked
                // ToDelete so Save can remove them; fonts in use are kept and listed for the user.
                switch (selectedFontInfo.Status)
                {
                    case InfoStatus.ToAdd:
                        dictionary.Remove(selectedItemGuid);
                        break;
                    case InfoStatus.Saved:
                        selectedFontInfo.Status = InfoStatus.ToDelete;
                        break;
                    case InfoStatus.NoDelete:
                        deletedItems += selectedFontInfo.Name + "\n";
                        shouldShowDeletedItems = true;
                        break;
                    // Any other status, including ToDelete, leaves the entry unchanged and is only
                    // logged.
                    default:
                        m_logger.TraceWarning($"{nameof(DeleteSelected)}: unmanaged {nameof(FontInfo.Status)} {selectedFontInfo.Status}");
                        break;
                }
            }

            if (shouldShowDeletedItems)
            {
                // One message lists every refused font; selecting NoDelete fonts A and B sends the
                // header followed by A and B on separate lines.
                WorkSpace.Sdk.ActionManager.SendMessage(WorkSpace.Sdk.LoggedUser.Guid, deletedItems);
            }

            // This is called even when nothing was removed, so any delete click marks the page
            // dirty.
            page.UpdateFonts(dictionary);
        }

        private void FontComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is not FontConfigPage page)
                return;

            // Events raised only by deselection carry no added items and leave the preview as it
            // is.
            if (e.AddedItems.Count <= 0)
                return;

            var comboBox = sender as ComboBox;
            if (comboBox == null)
            {
                return;
            }

            if (comboBox.SelectedItem is not ListBoxItem item)
            {
                return;
            }

            // FontLibraryList stores the font Guid in Tag; it is converted to its string form and
            // parsed back into a Guid.
            var tag = new Guid(item.Tag.ToString());
            PreviewFont(page, tag);
        }

        private void FontListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is not FontConfigPage page)
                return;

            if (e.AddedItems.Count <= 0)
                return;

            var comboBox = sender as ListBox;

            if (comboBox == null)
            {
                return;
            }

            if (comboBox.SelectedItem is not ListBoxItem item)
            {
                return;
            }

            var tag = new Guid(item.Tag.ToString());
            PreviewFont(page, tag);
        }

        /// <summary>
        /// Renders the sample text in the chosen font. The dictionary must contain the tag, and the
        /// font is fetched from the service by plugin Guid and font Guid. A null font leaves the
        /// current preview unchanged.
        /// </summary>
        private void PreviewFont(FontConfigPage page, Guid tag)
        {
            var fontInfo = page.Fonts[tag];

            var service = IoC.GetInstance<IDMSControlService>();

            var font = service.GetFont(page.PluginGuid, fontInfo.Guid);
            if (font == null)
                return;

            // Same format settings as the constructor, so previews from both paths look alike.
            var vFormat = new MultiParams
            {
                FGColor = (DMSColor)0xffff,
                InterCharSpacing = 1,
                InterLineSpacing = 1,
                Justification = MultiJustification.Right,
            };

            var p = new MultiParser();

            var imageListener = new ImageCreatingMultiParseListener(50, 100, font, vFormat);

            // Existing listeners are cleared so the image listener is the only one receiving parse
            // events.
            p.Listeners.Clear();
            p.Listeners.Add(imageListener);

            p.Parse(MultiUtils.ReplaceHiddenChars(ImageMulti));

            // Only the first page image is shown; an empty result leaves the preview unchanged.
            var pages = imageListener.GetGraphicMessage().CreatePageImages();
            if (pages.Count > 0)
            {
                PreviewPage(pages[0]);
            }
        }
    }
}
