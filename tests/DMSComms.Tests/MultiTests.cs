/*
 * These tests cover the MULTI layer. MultiParser sends each tag and run of text to its listeners
 * as callbacks. One listener is a recording listener that turns each call into a short string, so
 * a whole parse can be compared as one array. The other is ImageCreatingMultiParseListener, which
 * draws the message into page pixmaps using a 5x7 font loaded once. Further tests cover MultiUtils
 * statistics and text conversions, the font XML round trip, colour conversion and the message CRC.
 * Each test builds its own parser and listener, so only the font is shared between tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DMSComms;
using DMSComms.Contracts;
using DMSComms.Graphics;
using DMSComms.MULTI;
using Xunit;

namespace DMSComms.Tests
{
    public class MultiTests
    {
        /// <summary>
        /// The font is read during type initialisation from fonts/Sample5x7.xml beside the test
        /// assembly. If that read throws, every test in the class fails.
        /// </summary>
        private static readonly Font SampleFont = Font.ReadFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fonts", "Sample5x7.xml"));

        /// <summary>
        /// Writes each call down as one line, the way a listener sees the message.
        /// </summary>
        private class RecordingListener : MultiParseListener
        {
            /// <summary>
            /// Holds the calls in arrival order, so "start" comes first and "end" comes last in
            /// each expected array.
            /// </summary>
            public readonly List<string> Calls = new List<string>();
            public void ParseStarted(string multi) => Calls.Add("start");
            public void ParseCompleted() => Calls.Add("end");
            public void Text(string text) => Calls.Add("text " + text);
            public void HiddenChar(char ch) => Calls.Add("hidden " + ch);
            /// <summary>
            /// The raw tag text is not recorded, so the expected arrays hold only the parsed
            /// values.
            /// </summary>
            public void PageTimingTag(int PageOnTime, int PageOffTime, string tag) => Calls.Add($"pt {PageOnTime} {PageOffTime}");
            /// <summary>
            /// A bare [nl] reports a skip of -1, while [nl4] reports 4, as the two-page test shows.
            /// </summary>
            public void NewLine(int PixelSkip, string tag) => Calls.Add("nl " + PixelSkip);
            public void NewPage(string tag) => Calls.Add("np");
            public void LineJustification(MultiJustification Justify, string tag) => Calls.Add("jl " + Justify);
            public void PageJustification(MultiPageJustification Justify, string tag) => Calls.Add("jp " + Justify);
            public void ForegroundColor(DMSColor color, string tag) => Calls.Add("cf " + color);
            public void PageBackgroundColor(DMSColor color, string tag) => Calls.Add("pb " + color);
            /// <summary>
            /// Row and column are ignored, so only the graphic number is recorded.
            /// </summary>
            public void Graphic(int graphicNumber, string tag, int row = 1, int col = 1) => Calls.Add("g " + graphicNumber);
            public void Font(int index, string tag) => Calls.Add("fo " + index);
            /// <summary>
            /// The whole tag arrives here, brackets included, as in "unknown [xy1]".
            /// </summary>
            public void UnknownTag(string Tag) => Calls.Add("unknown " + Tag);
        }

        /// <summary>
        /// The listener must be added before Parse is called, because the parser reaches its output
        /// only through Listeners.
        /// </summary>
        private static List<string> Parse(string multi)
        {
            var listener = new RecordingListener();
            var parser = new MultiParser();
            parser.Listeners.Add(listener);
            parser.Parse(multi);
            return listener.Calls;
        }

        /// <summary>
        /// Takes the height before the width. The character spacing of 1 and the line spacing of 2
        /// set here feed the column and row numbers worked out in the rendering tests.
        /// </summary>
        private static ImageCreatingMultiParseListener Render(string multi, int height, int width)
        {
            var listener = new ImageCreatingMultiParseListener(height, width, SampleFont,
                new MultiParams { FGColor = DMSColor.Amber, BGColor = DMSColor.Black, InterCharSpacing = 1, InterLineSpacing = 2 }, false, false);
            var parser = new MultiParser();
            parser.Listeners.Add(listener);
            parser.Parse(multi);
            return listener;
        }

        [Fact]
        public void TwoPageMessageParsesIntoListenerCalls()
        {
            // The tags map as follows: [pt30o5] gives on 30 and off 5, [jl3] gives Center, a bare
            // [nl] gives -1, [cf3] gives Green and [nl4] gives 4. Text is split at every tag, so
            // "AB" and "C" arrive as separate Text calls.
            Assert.Equal(new[] { "start", "pt 30 5", "jl Center", "text AB", "nl -1", "text C", "np", "cf Green", "text D", "nl 4", "text E", "end" },
                Parse("[pt30o5][jl3]AB[nl]C[np][cf3]D[nl4]E"));
        }

        [Fact]
        public void PageBackgroundTagWithNoValueIsTheDefaultBlack()
        {
            // A [pb] tag with no number still produces a PageBackgroundColor call, carrying Black.
            Assert.Equal(new[] { "start", "pb Black", "text A", "end" }, Parse("[pb]A"));
        }

        [Fact]
        public void UnknownTagReachesUnknownTag()
        {
            Assert.Equal(new[] { "start", "unknown [xy1]", "text A", "end" }, Parse("[xy1]A"));
        }

        [Fact]
        public void PagesAreLitWhereFontAndJustificationPutTheText()
        {
            // The sign is 16 rows by 11 columns. Page 0 holds a centred 'A'. Page 1 holds a
            // right-justified 'B', then after [nl] a left-justified green 'C'.
            var pages = Render("[jl3]A[np][jl4]B[nl][jl2][cf3]C", 16, 11).GetGraphicMessage().Pages;

            // Centred 'A' (top row .###.) starts at column (11 - 5) / 2 = 3.
            Assert.Equal(new[] { 0, 0, 0, 0, 9, 9, 9, 0, 0, 0, 0 }, pages[0].Pixmap[0]);
            // Right-justified 'B' (top row ####.) ends at the last column; the left-justified green
            // 'C' (.###.) sits one font height plus the line spacing lower, at column 0.
            Assert.Equal(new[] { 0, 0, 0, 0, 0, 0, 9, 9, 9, 9, 0 }, pages[1].Pixmap[0]);
            // Row 9 is the font height 7 plus the line spacing 2.
            Assert.Equal(new[] { 0, 3, 3, 3, 0, 0, 0, 0, 0, 0, 0 }, pages[1].Pixmap[9]);
            // The pages collection can hold more entries than the message draws on; only two are
            // marked Used.
            Assert.Equal(2, pages.Count(x => x.Used));
        }

        [Fact]
        public void CentredTextAfterLeftTextOnTheSameLineIsCentredInTheSpaceLeft()
        {
            // The sign is a single 7-row line that is 21 columns wide.
            var listener = Render("[jl2]A[jl3]B", 7, 21);

            // 'A' (.###.) leaves X at 6; 'B' (####.) goes to 6 + (21 - 6 - 5) / 2 = 11.
            Assert.False(listener.Failed);
            Assert.Equal(new[] { 0, 9, 9, 9, 0, 0, 0, 0, 0, 0, 0, 9, 9, 9, 9, 0, 0, 0, 0, 0, 0 }, listener.GetGraphicMessage().Pages[0].Pixmap[0]);
        }

        [Fact]
        public void MessageTooWideForTheSignRaisesDMSCommsException()
        {
            // "ABC" needs 5 + 1 + 5 + 1 + 5 = 17 columns on a 12-column sign. Calling the listener
            // directly shows that the overflow is raised at ParseCompleted, not at Text.
            var listener = new ImageCreatingMultiParseListener(7, 12, SampleFont, new MultiParams(), false, false);
            listener.ParseStarted("ABC");
            listener.Text("ABC");
            Assert.Throws<DMSCommsException>(() => listener.ParseCompleted());

            // The parser swallows what listeners throw, so through it the failure shows as Failed.
            Assert.True(Render("ABC", 7, 12).Failed);
        }

        [Fact]
        public void StatsCountRowsColumnsAndPages()
        {
            // The trailing 1 appears as both the gap between rows (7 + 1 + 7) and the gap between
            // characters (5 + 1 + 5 + 1 + 5) in the expected figures below.
            var stats = MultiUtils.CalculateMultiStats("AB[nl]CDE[np]F", new DefaultFontProvider(SampleFont, new[] { SampleFont }), 1);

            Assert.Equal(2, stats.RowsRequired);
            Assert.Equal(3, stats.ColsRequired);
            Assert.Equal(2, stats.PagesRequired);
            Assert.Equal("CDE", stats.LongestLine);
            // Page 1 has the rows "AB" and "CDE", and page 2 has the single row "F".
            Assert.Equal(new[] { 2, 1 }, stats.RowsPerPage);
            Assert.Equal(new[] { 7 + 1 + 7, 7 }, stats.VerticalPixelsPerPage);
            Assert.Equal(new[] { 5 + 1 + 5 + 1 + 5, 5 }, stats.MaxHorizontalPixelsPerPage);
        }

        [Fact]
        public void PlainTextAndUnicodeRoundTrip()
        {
            // Tags are dropped. A run of [nl] or [np] becomes a single space, and a trailing [nl]
            // leaves no trailing space.
            Assert.Equal("HELLO WORLD GO", MultiUtils.MultiToPlainText("[jl3]HELLO[nl][nl]WORLD[np]GO[nl]"));

            var unicode = MultiUtils.MultiToUnicode("[jl3]AB[nl]C");
            // Each character outside a tag becomes four hex digits of its code, so 'A' (0x41)
            // becomes "0041". Tags pass through unchanged, and MultiFromUnicode reverses the
            // conversion.
            Assert.Equal("[jl3]00410042[nl]0043", unicode);
            Assert.Equal("[jl3]AB[nl]C", MultiUtils.MultiFromUnicode(unicode));
        }

        [Fact]
        public void UpperCaseHiddenCharTagIsReplacedWithoutItsBrackets()
        {
            // The tag [HC42] becomes the character with hex code 42, 'B'. The brackets go with it,
            // leaving "ABC".
            Assert.Equal("ABC", MultiUtils.ReplaceHiddenChars("A[HC42]C"));
        }

        [Fact]
        public void FontXmlRoundTrips()
        {
            // Serialising to XML and reading the result back must keep the name, the character
            // count and the glyph bytes.
            var copy = Font.ReadFromString(SampleFont.GetXmlString());

            Assert.Equal("Sample 5x7", copy.Info.FontName);
            Assert.Equal(SampleFont.Characters.Length, copy.Characters.Length);
            Assert.Equal(new byte[] { 0x74, 0x63, 0xF8, 0xC6, 0x20 }, copy.GetChar('A').GetBitmapBytes());
            // GetChar returns an entry for 'a' even though the font gives it no width.
            Assert.Equal(0, copy.GetChar('a').Width);
            // Widths differ ('A' is 5 wide, 'a' is 0), so the font is not fixed width.
            Assert.False(copy.IsFixedWidth());
        }

        [Fact]
        public void ColoursConvertBetweenClassicAnd24Bit()
        {
            // Yellow maps to classic colour 2. An RGB value with no classic match returns the
            // fallback passed as the second argument, 7.
            Assert.Equal(2, DMSColorUtils.ToSimpleColor(DMSColorUtils.FromRGBColor(255, 255, 0), 0));
            Assert.Equal(7, DMSColorUtils.ToSimpleColor(DMSColorUtils.FromRGBColor(1, 2, 3), 7));
            // The 24-bit int unpacks back into the same red, green and blue with full alpha.
            Assert.Equal(System.Drawing.Color.FromArgb(255, 1, 2, 3), DMSColorUtils.GetMediaColorFromDMSInt((int)DMSColorUtils.FromRGBColor(1, 2, 3)));
            // Pure green becomes [cf3], matching the cf3-to-Green mapping in the parse test.
            Assert.Equal("[cf3]", MultiUtils.CreateSimpleForegroundColorTag(DMSColorUtils.FromRGBColor(0, 255, 0)));
        }

        [Fact]
        public void MessageCrcIsTheIso3309Crc16()
        {
            // "123456789" is the customary CRC check input, and 0x906E is the expected result for
            // this CRC-16.
            Assert.Equal(0x906E, Crc16.ComputeChecksum(Encoding.ASCII.GetBytes("123456789")));
        }
    }
}
