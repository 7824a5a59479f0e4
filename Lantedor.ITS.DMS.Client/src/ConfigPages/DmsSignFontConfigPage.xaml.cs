/*
 * Builds the font settings page for a sign, drawing preview images by rendering MULTI markup
 * through a parser listener with the chosen font. Fonts are fetched from the control service by
 * index and cached in the page context's LoadedFonts, so each index is requested at most once
 * while it stays cached. The constructor previews the first usable font. The selection handlers
 * rewrite the shared ImageMulti markup and then call PreviewFont, which sizes the image from the
 * font's metrics. IntToAsciiNameConverter turns a code number into a display name for binding.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using DMSComms;
using DMSComms.Graphics;
using DMSComms.MULTI;
using Lantedor.ITS.DMS.Client.Contracts;
using Lantedor.ITS.DMS.Client.Composition;
using Lantedor.ITS.DMS.Client.Converters;
using Lantedor.ITS.DMS.Client.Properties;
using Lantedor.Plugins.CommonEx.WPF;
using Lantedor.Sdk.Diagnostics.Logging.Core;
using DmsColor = DMSComms.Graphics.DMSColor;

namespace Lantedor.ITS.DMS.Client.ConfigPages;

/// <summary>
///     Interaction logic for DmsSignFontConfigPageView.xaml
/// </summary>
public partial class DmsSignFontConfigPageView
{
    private static readonly Logger m_logger = Logger.CreateClassLogger(typeof(DmsSignFontConfigPageView));

    /// <summary>
    /// Resolved once from the IoC container in the constructor and used for every font request made
    /// by this view.
    /// </summary>
    private readonly IDMSControlService m_service;

    /// <summary>
    /// Static, so a markup change made by one view's selection handlers is seen by every instance,
    /// including the constructor of a view created later.
    /// </summary>
    private static string ImageMulti = "[jp3]ABC[nl2]DEF[nl2]GHI";

    /// <summary>
    ///     Initializes a new instance of <see cref="DmsSignFontConfigPageView" /> class.
    /// </summary>
    public DmsSignFontConfigPageView()
    {
        InitializeComponent();
        // Resolved before the DataContext check, so the service is set even when the constructor
        // returns early.
        m_service = IoC.GetInstance<IDMSControlService>();
        var multiParams = new MultiParams { FGColor = DmsColor.Amber, InterCharSpacing = 1, InterLineSpacing = 1, Justification = MultiJustification.Center };
        var context = DataContext as DmsSignFontConfigPage;

        if (context == null)
        {
            return;
        }

        Font? font = null;

        // The loop stops after the first item whose lookup finishes without throwing, whether or
        // not a font came back. An item that throws is logged and the next one is tried. If
        // FontList is empty, font stays null.
        foreach (var fontItem in context.FontList)
        {
            try
            {
                var fontIndex = fontItem.FontIndex;

                // Uses the cached font when its index is present; otherwise asks the sign, with
                // the timeout converted from seconds to milliseconds.
                if (context.LoadedFonts.Count == 0 || !context.LoadedFonts.TryGetValue(fontIndex, out font))
                {
                    font = m_service.GetFontForSign(context.DmsEntityGuid, fontIndex, out var error, context.FontQueryTimeoutSeconds * 1000);

                    // A non-empty error string counts as failure even when a font object was
                    // returned. The font is then not cached, and the user sees a dialog that
                    // closes after 30 seconds.
                    if (error != string.Empty || font == null)
                    {
                        EmoMessageBox.Show(Properties.Resources.STE_TITLE_ERROR, Properties.Resources.STE_MESSAGE_OPERATION_FAILED + " " + error, Properties.Resources.STE_BUTTON_OK ?? string.Empty,
                            null, null, string.Empty, Lantedor.Plugins.CommonEx.WPF.Image.Error, Lantedor.Plugins.CommonEx.WPF.Input.Ok, TimeSpan.FromSeconds(30));

                        m_logger.TraceError(error);
                    }
                    else
                    {
                        // Reached only after TryGetValue missed, so Add never meets a duplicate
                        // key.
                        context.LoadedFonts.Add(fontIndex, font);
                    }
                }
                break;
            }
            catch (Exception e)
            {
                m_logger.TraceError(e, "Could not find a font to preview: " + e.Message);
            }
        }

        var parser = new MultiParser();
        // Uses a fixed size of 21 by 100, unlike PreviewFont, which derives the size from the
        // font.
        var listener = new ImageCreatingMultiParseListener(21, 100, font, multiParams);

        parser.Listeners.Clear();
        parser.Listeners.Add(listener);
        parser.Parse(MultiUtils.ReplaceHiddenChars(ImageMulti));
        var graphic = listener.GetGraphicMessage();

        var previewImages = graphic.CreatePageImages();

        if (previewImages.Count > 0)
        {
            PreviewPage(previewImages[0]);
        }
    }

    /// <summary>
    ///     Preview the font in the preview pane
    /// </summary>
    public void PreviewFont(DmsSignFontConfigPage page, Font? font)
    {
        // Returns without drawing when the font has no info or no characters, so the previous
        // preview stays on screen.
        if (font?.Info == null || font.Characters == null || font.Characters.Length == 0)
        {
            return;
        }

        // The sample character sets the image width. It is taken from index 88 when the font has
        // more than 88 characters, from index 33 when it has more than 33, and otherwise from
        // index 0.
        var character = font.Characters[0];

        if (font.Characters.Length > 88)
        {
            character = font.Characters[88];
        }
        else if (font.Characters.Length > 33)
        {
            character = font.Characters[33];
        }

        var multiParams = new MultiParams { FGColor = DmsColor.Amber, InterCharSpacing = 1, InterLineSpacing = 1, Justification = MultiJustification.Center };
        var parser = new MultiParser();
        // The image is sized for three lines plus four line gaps, eight sample characters wide.
        // For example, FontHeight 7, FontLineSpacing 2 and width 5 give a height of 7*3+2*4 = 29
        // and a width of 40.
        var listener = new ImageCreatingMultiParseListener((font.Info.FontHeight * 3) + (font.Info.FontLineSpacing * 4), character.Width * 8, font, multiParams);

        parser.Listeners.Clear();
        parser.Listeners.Add(listener);
        parser.Parse(MultiUtils.ReplaceHiddenChars(ImageMulti));
        var graphic = listener.GetGraphicMessage();

        var previewImages = graphic.CreatePageImages();

        if (previewImages.Count > 0)
        {
            PreviewPage(previewImages[0]);
        }
    }

    private void PreviewPage(PageImage pageImage)
    {
        // Only the first page image is shown; later pages of the markup are ignored.
        Preview.Source = PageImageToImageSourceConverter.ToImageSource(pageImage);
    }

    private void FontSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        try
        {
            var context = DataContext as DmsSignFontConfigPage;

            if (context == null)
            {
                return;
            }

            // The character list is cleared before the null check on the selected item, so
            // deselecting a font leaves the list empty.
            context.CharList?.Clear();
            Font? font = null;
            var selectedItem = context.SelectedFontItem;

            if (selectedItem == null)
            {
                return;
            }

            var fontIndex = selectedItem.FontIndex;

            // If the index is absent, font stays null and the service is asked for it.
            context.LoadedFonts.TryGetValue(fontIndex, out font);

            if (font == null)
            {
                font = m_service.GetFontForSign(context.DmsEntityGuid, fontIndex, out var error, context.FontQueryTimeoutSeconds * 1000);

                if (error != string.Empty || font == null)
                {
                    EmoMessageBox.Show(Properties.Resources.STE_TITLE_ERROR, Properties.Resources.STE_MESSAGE_OPERATION_FAILED + " " + error, Properties.Resources.STE_BUTTON_OK ?? string.Empty, null,
                        null, string.Empty, Lantedor.Plugins.CommonEx.WPF.Image.Error, Lantedor.Plugins.CommonEx.WPF.Input.Ok, TimeSpan.FromSeconds(30));

                    m_logger.TraceError(error);
                }
                else
                {
                    context.LoadedFonts.Add(fontIndex, font);
                }
            }

            if (font != null)
            {
                ImageMulti = $"[jp3]ABC[nl{font.Info.FontLineSpacing}]DEF[nl{font.Info.FontLineSpacing}]GHI";

                context.CharList?.Clear();
                context.CharListCollection?.Clear();
                // The lists are cleared again here because the cache path skips the service call
                // and could leave stale entries.
                context.UpdateCharListView(font);
                PreviewFont(context, font);
            }
        }
        catch (Exception ex)
        {
            m_logger.TraceError(ex, "Error during font selection change: " + ex.Message);
        }
    }

    private void CharacterFontSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        try
        {
            var context = DataContext as DmsSignFontConfigPage;

            if (context?.SelectedCharacterFont == null)
            {
                return;
            }

            // Only fonts already in LoadedFonts can be previewed. That normally holds because
            // FontSelectionChanged caches the font before its characters are listed.
            if (context.LoadedFonts.TryGetValue(context.SelectedFontItem.FontIndex, out var resources))
            {
                // Each character's Number is treated as a character code and cast directly to a
                // char.
                var fontChar = ((char)context.SelectedCharacterFont.Number).ToString();
                var lineSpace = $"[nl{resources.Info.FontLineSpacing}]";

                // Builds a three-by-three grid of the chosen character, separated by new-line tags
                // that use the font's line spacing.
                ImageMulti = $"[jp3]{fontChar}{fontChar}{fontChar}{lineSpace}{fontChar}{fontChar}{fontChar}{lineSpace}{fontChar}{fontChar}{fontChar}";
                PreviewFont(context, resources);
            }
        }
        catch (Exception ex)
        {
            m_logger.TraceError(ex, "Error during character selection change: " + ex.Message);
        }
    }
}

public class IntToAsciiNameConverter : System.Windows.Data.IValueConverter
{
    /// <summary>
    /// Codes 0 to 31 map to their ASCII control abbreviations, 32 maps to "Space", and 33 to 255
    /// return the character itself. Null or out-of-range values give an empty string.
    /// </summary>
    public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value == null)
        {
            return string.Empty;
        }

        int i = -1;

        // TryParse overwrites i with 0 when parsing fails, so non-numeric input such as "x" yields
        // "NUL" rather than an empty string.
        int.TryParse(value.ToString(), out i);

        if (i < 0 || i > 255)
        {
            return string.Empty;
        }

        string result = "";

        switch (i)
        {
            case 0:
                result = "NUL";
                break;
            case 1:
                result = "SOH";
                break;
            case 2:
                result = "STX";
                break;
            case 3:
                result = "ETX";
                break;
            case 4:
                result = "EOT";
                break;
            case 5:
                result = "ENQ";
                break;
            case 6:
                result = "ACK";
                break;
            case 7:
                result = "BEL";
                break;
            case 8:
                result = "BS";
                break;
            case 9:
                result = "TAB";
                break;
            case 10:
                result = "LF";
                break;
            case 11:
                result = "VT";
                break;
            case 12:
                result = "FF";
                break;
            case 13:
                result = "CR";
                break;
            case 14:
                result = "SO";
                break;
            case 15:
                result = "SI";
                break;
            case 16:
                result = "DLE";
                break;
            case 17:
                result = "DC1";
                break;
            case 18:
                result = "DC2";
                break;
            case 19:
                result = "DC3";
                break;
            case 20:
                result = "DC4";
                break;
            case 21:
                result = "NAK";
                break;
            case 22:
                result = "SYN";
                break;
            case 23:
                result = "ETB";
                break;
            case 24:
                result = "CAN";
                break;
            case 25:
                result = "EM";
                break;
            case 26:
                result = "SUB";
                break;
            case 27:
                result = "ESC";
                break;
            case 28:
                result = "FS";
                break;
            case 29:
                result = "GS";
                break;
            case 30:
                result = "RS";
                break;
            case 31:
                result = "US";
                break;
            case 32:
                result = "Space";
                break;
            default:
                // For example, 65 is cast to 'A' and returned as "A".
                result = $"{(char)i}";
                break;
        }
        return result;
    }

    /// <summary>
    /// Returns the value's string form rather than converting a name back to its number.
    /// </summary>
    public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value == null)
        {
            return null;
        }

        return value.ToString();
    }
}
