/*
 * Code-behind for a WPF sign-display settings page that draws a preview of the configured sign and
 * can suggest settings from the sign's reported display info. UpdatePreview reads the
 * DMSDisplayConfigPage from DataContext, fills the sign with 'A' characters as a MULTI string,
 * parses it through an image-creating listener and shows the first page image. Suggest_OnClick
 * asks the resolved IDMSControlService for the sign's display info, picks a font by sign type and
 * writes sizes and spacings into the named input controls. The radio-button handlers copy each
 * button's Tag into the DataContext, and errors in the two main methods are logged rather than
 * thrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lantedor.ITS.DMS.Client.Composition;
using Lantedor.ITS.DMS.Client.Contracts;
using Lantedor.ITS.DMS.Client.Converters;
using Lantedor.ITS.DMS.Common;
using Lantedor.Sdk.Diagnostics.Logging.Core;

namespace Lantedor.ITS.DMS.Client.ConfigPages
{
    /// <summary>
    /// Interaction logic for DMSDisplayConfigPageView.xaml
    /// </summary>
    public partial class DMSDisplayConfigPageView
    {
        /// <summary>
        /// Shared by the catch blocks of UpdatePreview and Suggest_OnClick.
        /// </summary>
        private readonly Logger m_logger = Logger.CreateClassLogger(typeof(DMSDisplayConfigPageView));

        /// <summary>
        /// Default constructor
        /// </summary>
        public DMSDisplayConfigPageView()
        {
            InitializeComponent();

            // If DataContext is not yet a DMSDisplayConfigPage, this call returns without drawing;
            // UpdatePreview is public so it can be called again once the page has data.
            UpdatePreview();
        }

        /// <summary>
        /// Creates a image of the page specified and displays it in the Preview window
        /// </summary>
        /// <param name="pageImage"> Image to show </param>
        private void PreviewPage(DMSComms.Graphics.PageImage pageImage)
        {
            // The converter turns the rendered page into an ImageSource for the preview Image
            // control.
            preview.Source = PageImageToImageSourceConverter.ToImageSource(pageImage);
        }

        /// <summary>
        /// Renders a test page that fills as many character cells as fit, so the preview shows the
        /// sign's full character grid under the current font, spacing, colours and pixel shape.
        /// </summary>
        public void UpdatePreview()
        {
            try
            {
                var displayConfigPage = DataContext as DMSDisplayConfigPage;
                if (displayConfigPage == null)
                {
                    return;
                }

                // The integer colour values on the page are cast directly to DMSColor.
                var multiOptions = new DMSComms.MULTI.MultiParams
                {
                    InterCharSpacing = displayConfigPage.InterCharSpacing,
                    InterLineSpacing = displayConfigPage.InterLineSpacing,
                    Justification = displayConfigPage.DefaultJustification,
                    FGColor = (DMSComms.Graphics.DMSColor)displayConfigPage.ForegroundColorInt,
                    BGColor = (DMSComms.Graphics.DMSColor)displayConfigPage.BackgroundColorInt
                };

                var controlServiceTask = IoC.GetInstance<IDMSControlService>();
                if (controlServiceTask == null)
                {
                    return;
                }

                // SelectedFont.Tag must hold a Guid string; a null font or unparseable Tag throws,
                // and the catch below logs it.
                var font = controlServiceTask.GetFontForDms(displayConfigPage.DMSEntityGuid, new Guid(displayConfigPage.SelectedFont.Tag.ToString()));

                // Each row takes font height plus line spacing, but the last row needs no spacing
                // after it, so a leftover at least one font height adds a row. Example: height 27,
                // font 7, spacing 3 gives 27 / 10 = 2 with remainder 7, so 3 rows.
                var rowCount = displayConfigPage.HeightPixels / (font.Info.FontHeight + displayConfigPage.InterLineSpacing);
                if (displayConfigPage.HeightPixels % (font.Info.FontHeight + displayConfigPage.InterLineSpacing) >= font.Info.FontHeight) rowCount++;

                // Column count is based on the width of 'A', the character used to fill the page.
                int characterWidth = font.GetChar('A').Width;
                var columnCount = displayConfigPage.WidthPixels / (characterWidth + displayConfigPage.InterCharSpacing);
                // Same idea for columns, counting a leftover larger than one character. Example:
                // width 48, char width 5, spacing 2 gives 48 / 7 = 6 remainder 6, so 7 columns.
                if (displayConfigPage.WidthPixels % (characterWidth + displayConfigPage.InterCharSpacing) > characterWidth) columnCount++;
                string message = "";
                // An alignment value of -1 adds no page-justification tag; otherwise the message
                // starts with [jpN] using the enum's integer value.
                if (((int)displayConfigPage.DefaultAlignment) != -1)
                {
                    message = $"[jp{(int)displayConfigPage.DefaultAlignment}]";
                }
                // Rows of 'A' are joined by [nl] with no trailing newline, so no empty extra line
                // is parsed.
                for (var i = 0; i < rowCount; ++i)
                {
                    for (var j = 0; j < columnCount; ++j)
                    {
                        message += "A";
                    }

                    if (i < rowCount - 1)
                    {
                        message += "[nl]";
                    }
                }

                var parser = new DMSComms.MULTI.MultiParser();
                var pageListener = new DMSComms.MULTI.ImageCreatingMultiParseListener(displayConfigPage.HeightPixels, displayConfigPage.WidthPixels, font, multiOptions, displayConfigPage.HasBeacons, false, displayConfigPage.AspectRatio, displayConfigPage.BeaconColor, displayConfigPage.FrameColor)
                {
                    GridSizePixels = displayConfigPage.GridWidthPixels,
                    PixelType = displayConfigPage.SelectedPixelShape
                };

                // Clearing first leaves the image-creating listener as the only one receiving
                // parse callbacks.
                parser.Listeners.Clear();
                parser.Listeners.Add(pageListener);
                parser.Parse(DMSComms.MULTI.MultiUtils.ReplaceHiddenChars(message));

                var msg = pageListener.GetGraphicMessage();
                var newPages = msg.CreatePageImages();

                // Only the first page is shown; with no pages the previous preview stays.
                if (newPages.Count > 0)
                    PreviewPage(newPages[0]);
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing font or bad Tag, is logged and the preview is
                // left unchanged.
                m_logger.TraceError(ex, "Exception occured while updating preview");
            }
        }

        /// <summary>
        /// Fills the size and spacing controls from the sign's reported display info; it does not
        /// call UpdatePreview itself.
        /// </summary>
        private void Suggest_OnClick(object sender, RoutedEventArgs e)
        {

            var displayConfigPage = DataContext as DMSDisplayConfigPage;
            if (displayConfigPage == null)
            {
                return;
            }


            var dmsEntityGuid = displayConfigPage.DMSEntityGuid;
            var controlServiceTask = IoC.GetInstance<IDMSControlService>();
            if (controlServiceTask == null)
            {
                return;
            }

            try
            {
                // A null result leaves every setting untouched.
                var displayInfo = controlServiceTask.GetSignDisplayInfo(dmsEntityGuid);

                if (displayInfo != null)
                {
                    displayConfigPage.ColorScheme = displayInfo.ColorScheme;
                    displayConfigPage.SignType = displayInfo.SignType;

                    // Full-matrix signs take the reported pixel size directly with spacing 1 in
                    // both directions.
                    if (displayInfo.SignType == DMSComms.SignType.FullMatrix)
                    {
                        SignHeightPixels.Value = displayInfo.SignHeightPixels;
                        SignWidthPixels.Value = displayInfo.SignWidthPixels;
                        SignInterCharSpacing.Value = 1;
                        SignInterLineSpacing.Value = 1;
                    }
                    else if (displayInfo.SignType == DMSComms.SignType.LineMatrix)
                    {
                        // Line-matrix font search: a font whose height equals the character height
                        // wins at once; otherwise the first font is the starting candidate and is
                        // replaced only by one shorter than the character height and taller than
                        // the current candidate. Example: heights 5, 6, 9 with character height 7
                        // pick 6, not exact.
                        var exactMatch = false;
                        DMSComms.Font fontToUse = null;

                        var fonts = controlServiceTask.GetKnownFonts(dmsEntityGuid, new UserInfo { Guid = Guid.Empty, Name = "" });
                        foreach (var fontInList in fonts)
                        {
                            if (fontInList.Info.FontHeight == displayInfo.CharHeightPixels)
                            {
                                fontToUse = fontInList;
                                exactMatch = true;
                                break;
                            }

                            if (fontToUse == null ||
                                (fontInList.Info.FontHeight < displayInfo.CharHeightPixels &&
                                 fontInList.Info.FontHeight > fontToUse.Info.FontHeight))
                            {
                                fontToUse = fontInList;
                                continue;
                            }
                        }

                        if (fontToUse != null)
                        {
                            // The chosen font is matched to a drop-down item by case-insensitive
                            // name; if no item matches, nothing is changed.
                            foreach (ComboBoxItem fontInComboBox in FontDdl.Items)
                            {
                                if (!fontInComboBox.Content.ToString().ToLowerInvariant().Equals(fontToUse.Info.FontName.ToLowerInvariant())) continue;

                                if (exactMatch)
                                {
                                    FontDdl.SelectedItem = fontInComboBox;

                                    // Whole text lines that fit the sign; a zero character height
                                    // throws here and is logged. Example: sign 27 high, characters
                                    // 7 high gives 3 lines, and height 3 * 7 + 2 * 3 = 27 with
                                    // spacing 3.
                                    var charsOnSign = displayInfo.SignHeightPixels / displayInfo.CharHeightPixels;

                                    SignHeightPixels.Value = (charsOnSign * displayInfo.CharHeightPixels) + ((charsOnSign - 1) * 3);
                                    SignWidthPixels.Value = displayInfo.SignWidthPixels;
                                    SignInterCharSpacing.Value = 1;
                                    SignInterLineSpacing.Value = 3;
                                }
                                else
                                {
                                    FontDdl.SelectedItem = fontInComboBox;
                                    var charsOnSignY = displayInfo.SignHeightPixels / displayInfo.CharHeightPixels;
                                    // A shorter font gets the height difference added to the base
                                    // spacing of 3. Example: character height 7, font 6 gives
                                    // spacing 4, and height 3 * 7 = 21 for 3 lines.
                                    var interLineSpacing = 3 + (displayInfo.CharHeightPixels - fontToUse.Info.FontHeight);

                                    SignHeightPixels.Value = charsOnSignY * displayInfo.CharHeightPixels;
                                    SignWidthPixels.Value = displayInfo.SignWidthPixels;
                                    SignInterCharSpacing.Value = 1;
                                    SignInterLineSpacing.Value = interLineSpacing;
                                }
                                break;
                            }
                        }
                    }
                    else if (displayInfo.SignType == DMSComms.SignType.CharMatrix)
                    {
                        // Character-matrix signs are divided into fixed cells; both divisions
                        // throw on a zero cell size, which the catch logs.
                        var charsOnSignY = displayInfo.SignHeightPixels / displayInfo.CharHeightPixels;
                        var charsOnSignX = displayInfo.SignWidthPixels / displayInfo.CharWidthPixels;

                        var exactMatch = false;
                        DMSComms.Font fontToUse = null;

                        var fonts = controlServiceTask.GetKnownFonts(dmsEntityGuid, new UserInfo { Guid = Guid.Empty, Name = "" });
                        foreach (var fontInList in fonts)
                        {
                            // Width of 'W' stands for the font's cell width, so only fixed-width
                            // fonts can match exactly.
                            bool isFixWidth = fontInList.IsFixedWidth();
                            int charWidth = fontInList.GetChar('W').Width;

                            // Exact match needs equal height, fixed width and a 'W' as wide as the
                            // cell.
                            if (fontInList.Info.FontHeight == displayInfo.CharHeightPixels && isFixWidth && charWidth == displayInfo.CharWidthPixels)
                            {
                                fontToUse = fontInList;
                                exactMatch = true;
                                break;
                            }

                            // we don't have fully close match, so we want to find a font that is smaller and fixed width
                            if (fontToUse == null ||
                                (fontInList.Info.FontHeight < displayInfo.CharHeightPixels && isFixWidth && charWidth <= displayInfo.CharWidthPixels
                                 && fontInList.Info.FontHeight > fontToUse.Info.FontHeight))
                            {
                                fontToUse = fontInList;
                                continue;
                            }
                        }

                        if (fontToUse != null)
                        {
                            foreach (ComboBoxItem fontInComboBox in FontDdl.Items)
                            {
                                if (fontInComboBox.Content.ToString().ToLowerInvariant().Equals(fontToUse.Info.FontName.ToLowerInvariant()))
                                {

                                    if (exactMatch)
                                    {
                                        FontDdl.SelectedItem = fontInComboBox;

                                        // Adds 3 pixels between rows and 2 between columns.
                                        // Example: 3 rows of 7 gives 27; 16 columns of 5 gives 16
                                        // * 5 + 15 * 2 = 110.
                                        SignHeightPixels.Value = charsOnSignY * displayInfo.CharHeightPixels + (charsOnSignY - 1) * 3;
                                        SignWidthPixels.Value = charsOnSignX * displayInfo.CharWidthPixels + (charsOnSignX - 1) * 2;
                                        SignInterCharSpacing.Value = 2;
                                        SignInterLineSpacing.Value = 3;

                                    }
                                    else
                                    {
                                        FontDdl.SelectedItem = fontInComboBox;
                                        // Spacing is the gap between the cell and the smaller
                                        // font. Example: cell 7 by 5 with a font 6 high and 'W' 4
                                        // wide gives line and character spacing of 1 each.
                                        var interLineSpacing = displayInfo.CharHeightPixels - fontToUse.Info.FontHeight;
                                        var interCharSpacing = displayInfo.CharWidthPixels - fontToUse.GetChar('W').Width;

                                        SignHeightPixels.Value = charsOnSignY * displayInfo.CharHeightPixels;
                                        SignWidthPixels.Value = charsOnSignX * displayInfo.CharWidthPixels;
                                        SignInterCharSpacing.Value = interCharSpacing;
                                        SignInterLineSpacing.Value = interLineSpacing;
                                    }
                                    break;
                                }
                                
                            }
                        }
                    }

                }
            }

            catch (Exception ex)
            {
                m_logger.TraceError(ex, "Exception occured while handling Suggest_Click event");
            }
        }

        /// <summary>
        /// These handlers need DataContext to be a DMSDisplayConfigPage and the button Tag to hold
        /// the matching enum value; otherwise the casts throw.
        /// </summary>
        private void Technology_OnChecked(object sender, RoutedEventArgs e)
        {
            ((DMSDisplayConfigPage)DataContext).SignType = (DMSComms.SignType)((RadioButton)sender).Tag;
        }

        private void DefaultJustification_OnChecked(object sender, RoutedEventArgs e)
        {
            ((DMSDisplayConfigPage)DataContext).DefaultJustification = (DMSComms.MULTI.MultiJustification)((RadioButton)sender).Tag;
        }

        private void DefaultAlignment_OnChecked(object sender, RoutedEventArgs e)
        {
            ((DMSDisplayConfigPage)DataContext).DefaultAlignment = (DMSComms.MULTI.MultiPageJustification)((RadioButton)sender).Tag;
        }

        /// <summary>
        /// Converts the string name of a Shape to a PixelShape
        /// </summary>
        /// <param name="shapeName">One of: "Rectangle", "Ellipse"</param>
        /// <returns>returns an instance of the initialized PixelShape enum</returns>
        /// <exception cref="ArgumentOutOfRangeException">Throws an exception if the passed parameter does not match one of the above strings</exception>
        private static DMSComms.Graphics.GraphicPage.PixelShape GetPixelShape(string shapeName)
        {
            // Matching is exact and case-sensitive; "Ellipse" maps to the circular shape.
            switch (shapeName)
            {
                case "Rectangle":
                    return DMSComms.Graphics.GraphicPage.PixelShape.rectangle;
                case "Ellipse":
                    return DMSComms.Graphics.GraphicPage.PixelShape.circular;
                default:
                    throw new ArgumentOutOfRangeException("shapeName");
            }
        }

        private void PixelShapeRadioButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The button Tag must be the string "Rectangle" or "Ellipse"; any other value makes
            // GetPixelShape throw.
            var shapeName = (string)((RadioButton)sender).Tag;
            ((DMSDisplayConfigPage)DataContext).SelectedPixelShape = GetPixelShape(shapeName);
        }
    }
}
