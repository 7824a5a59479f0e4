/*
 * Sends a first argument of "michat" or "ntcip" to that example and takes any other first argument
 * as a MULTI string. That string is parsed with a font and amber-on-black settings into page
 * images saved as PNG files. It is then measured with the same font and spacing to print row and
 * pixel counts per page, and printed as plain text. The exit code is 1 for usage, 2 when the
 * message does not fit and 0 on success.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using DMSComms;
using DMSComms.Graphics;
using DMSComms.MULTI;

namespace DmsCommsExample
{
    /// <summary>
    /// Renders a MULTI message with a sign font to one PNG per page, then prints the message's
    /// MULTI stats and its plain text.
    /// Arguments: MULTI [output folder] [sign width] [sign height] [font file]; or "ntcip" and a
    /// sign's address, port and a MULTI message to set on it (see NtcipExample).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // A MULTI message spelled exactly "michat" or "ntcip" is therefore never rendered.
            if (args.Length > 0 && args[0] == "michat")
            {
                return MichatExample.Run(args);
            }

            if (args.Length > 0 && args[0] == "ntcip")
            {
                return NtcipExample.Run(args);
            }

            // Reached with no arguments only, since any first argument is either a keyword or the
            // MULTI text.
            if (args.Length < 1)
            {
                Console.WriteLine("usage: DmsCommsExample MULTI [outDir] [widthPixels] [heightPixels] [fontFile]");
                Console.WriteLine("       DmsCommsExample ntcip ADDRESS PORT MULTI [community] [snmpVersion] [user authProtocol authPassword privProtocol privPassword]");
                Console.WriteLine("       DmsCommsExample michat ADDRESS PORT DROP_ADDRESS MULTI");
                return 1;
            }

            var multi = args[0];
            var outDir = args.Length > 1 ? args[1] : "pages";
            // Width and height default to 60x16 pixels, and int.Parse throws on text that is not a
            // number.
            var width = args.Length > 2 ? int.Parse(args[2]) : 60;
            var height = args.Length > 3 ? int.Parse(args[3]) : 16;
            // The default font is found relative to the executable's folder, not the working
            // directory.
            var fontFile = args.Length > 4 ? args[4] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fonts", "Sample5x7.xml");

            var font = Font.ReadFromFile(fontFile);
            var multiParams = new MultiParams { FGColor = DMSColor.Amber, BGColor = DMSColor.Black, InterCharSpacing = 1, InterLineSpacing = 2 };
            // The last argument is the aspect ratio: with the defaults it is 60/16 = 3.75, whereas
            // integer division would give 3.
            var listener = new ImageCreatingMultiParseListener(height, width, font, multiParams, false, false, (float)width / height);
            var parser = new MultiParser();
            parser.Listeners.Add(listener);
            // Only the rendering uses ReplaceHiddenChars, while the stats and the plain text below
            // work on the raw argument.
            parser.Parse(MultiUtils.ReplaceHiddenChars(multi));
            // This is checked before the output folder is created, so a message that does not fit
            // writes nothing.
            if (listener.Failed)
            {
                Console.WriteLine("The message does not fit a " + width + "x" + height + " sign.");
                return 2;
            }

            Directory.CreateDirectory(outDir);
            var pages = listener.GetGraphicMessage().CreatePageImages();
            for (var i = 0; i < pages.Count; i++)
            {
                // Files are numbered from one: page1.png, page2.png and so on.
                var file = Path.Combine(outDir, "page" + (i + 1) + ".png");
                pages[i].Image.Save(file, ImageFormat.Png);
                Console.WriteLine("Wrote " + file + " (on " + pages[i].PageOnTime + ", off " + pages[i].PageOffTime + " tenths)");
            }

            // The one font serves as both the default and the only available font, and the spacing
            // matches the rendering so the counts describe the same layout.
            var stats = MultiUtils.CalculateMultiStats(multi, new DMSComms.Contracts.DefaultFontProvider(font, new[] { font }), multiParams.InterLineSpacing, multiParams.InterCharSpacing);
            Console.WriteLine("Pages: " + stats.PagesRequired + ", rows: " + stats.RowsRequired + ", columns: " + stats.ColsRequired + ", longest line: '" + stats.LongestLine + "'");
            // The loop runs over RowsPerPage's length and reads the other two arrays at the same
            // index.
            for (var i = 0; i < stats.RowsPerPage.Length; i++)
            {
                Console.WriteLine("Page " + (i + 1) + ": " + stats.RowsPerPage[i] + " rows, " + stats.VerticalPixelsPerPage[i] + " pixels high, " + stats.MaxHorizontalPixelsPerPage[i] + " pixels wide");
            }

            Console.WriteLine("Plain text: " + MultiUtils.MultiToPlainText(multi));
            return 0;
        }
    }
}
