/*
 * Measures a MULTI message as the parser reports it: the longest line in characters, the most
 * lines on a page, the page count, and for each page the pixel height of its lines and the pixel
 * width of its widest line. Text builds up the current line. Each line break closes that line, and
 * each page break closes the page through RowCalc, which records the page's figures and resets
 * them. ParseCompleted runs RowCalc once more for the last page and builds the MultiStats that
 * GetMultiStats returns; until then, GetMultiStats returns null. Pixel sizes use the font chosen
 * by the last font tag, looked up through the font provider when a line or page is closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DMSComms.Contracts;
using DMSComms.Graphics;
using DMSComms.Helpers;

namespace DMSComms.MULTI
{
    public class MultiStatsParseListener : MultiParseListener
    {

        /// <summary>
        /// A negative default skip means the font's own spacing is used whenever a font is found.
        /// These assignments override the field initialisers below.
        /// </summary>
        public MultiStatsParseListener(IFontProvider fontProvider, int defaultVerticalPixelSkip, int defaultHorizontalPixelSkip = 1)
        {
            m_defaultVerticalPixelSkip = defaultVerticalPixelSkip;
            m_defaultHorizontalPixelSkip = defaultHorizontalPixelSkip;
            m_useFontHorizontalPixelSkip = defaultHorizontalPixelSkip < 0;
            m_useFontVerticalPixelSkip = defaultVerticalPixelSkip < 0;
            this._fontProvider = fontProvider;
        }
        private MultiStats m_multiStats = null;

        /// <summary>
        /// Rows and pages start at 1: a page with no line break has one row, and a message with no
        /// new-page tag has one page.
        /// </summary>
        private int m_maxRows = 1;
        private int m_maxCols = 0;
        private int m_maxPages = 1;

        private int m_currentRows = 1;
        private int m_currentCols;
        private int m_maxHorizontalPixels;
        private int m_currentVerticalPixels;

        private string m_longestLine = "";
        private string m_currentLine = "";

        /// <summary>
        /// Holds the index from the last font tag, and is -1 before any font tag arrives.
        /// </summary>
        private int _currFontIndex = -1;

        private bool m_useFontHorizontalPixelSkip = true;
        private bool m_useFontVerticalPixelSkip = true;

        private IFontProvider _fontProvider;

        private int m_defaultVerticalPixelSkip = 1;
        private int m_defaultHorizontalPixelSkip = 1;

        /// <summary>
        /// Each list gets one entry per closed page, appended by RowCalc in page order.
        /// </summary>
        private List<int> m_rowsPerPage = new List<int>();
        private List<int> m_verticalPixelsPerPage = new List<int>();
        private List<int> m_maxHorizontalPixelsPerPage = new List<int>();

        public void ParseStarted(string multi)
        {
            this.m_maxRows = 1;
            this.m_maxCols = 0;
            this.m_maxPages = 1;
            this.m_currentRows = 1;
            this.m_currentCols = 0;
            this.m_longestLine = "";
            this.m_currentLine = "";
            this.m_maxHorizontalPixels = 0;
            this.m_currentVerticalPixels = 0;
        }

        public void ParseCompleted()
        {
            this.RowCalc();
            this.m_multiStats = new MultiStats()
            {
                ColsRequired = this.m_maxCols,
                RowsRequired = this.m_maxRows,
                PagesRequired = this.m_maxPages,
                LongestLine = this.m_longestLine,
                RowsPerPage = this.m_rowsPerPage.ToArray(),
                VerticalPixelsPerPage = this.m_verticalPixelsPerPage.ToArray(),
                MaxHorizontalPixelsPerPage = this.m_maxHorizontalPixelsPerPage.ToArray()

            };
        }

        public void HiddenChar(char ch)
        {
            this.Text($"{ch}");
        }
        /// <summary>
        /// Columns count characters, not pixels, and a hidden character counts as one.
        /// </summary>
        public void Text(string text)
        {
            this.m_currentCols += text.Length;
            this.m_currentLine += text;
        }
        public void PageTimingTag(int PageOnTime, int PageOffTime, String tag)
        {
            //DO NOTHING
        }

        public void NewLine(int PixelSkip, String tag)
        {
            // The row count rises before the line is measured. Width must be taken before
            // ColumnCalc clears the current line, and both sizes use the font in effect at the
            // moment the line ends.
            this.m_currentRows++;

            Font currentFont = FontHelper.GetFont(_fontProvider, _currFontIndex);


            this.VerticalPixelCalc(PixelSkip, currentFont);
            this.MaxPixelWidthCalc(currentFont);


            this.ColumnCalc();
        }

        /// <summary>
        /// A null font contributes no font height. Example:
        /// height 7, skip -1 and font spacing 2 adds 9 pixels.
        /// </summary>
        private void VerticalPixelCalc(int pixelSkip, Font font)
        {
            var currFontInfoFontHeight = font != null ? font.Info.FontHeight : 0;
            // -1 is the parser's value for a line tag without a number. An explicit skip replaces
            // the font or default spacing; for example, skip 3 with height 7 adds 10 pixels.
            if (pixelSkip == -1)
            {
                var fontVertSkip = (font != null && m_useFontVerticalPixelSkip) ? font.Info.FontLineSpacing : m_defaultVerticalPixelSkip;
                this.m_currentVerticalPixels += fontVertSkip + currFontInfoFontHeight;
            }
            else
            {
                this.m_currentVerticalPixels += pixelSkip + currFontInfoFontHeight;
            }
        }

        private void ColumnCalc()
        {
            // The comparison is strict, so when two lines tie for length the earlier one stays the
            // longest.
            if (this.m_currentCols > this.m_maxCols)
            {
                this.m_maxCols = this.m_currentCols;
                this.m_longestLine = this.m_currentLine;
            }
            this.m_currentCols = 0;
            this.m_currentLine = "";
        }

        private void MaxPixelWidthCalc(Font currentFont)
        {
            // Width is the sum of the glyph widths plus one gap between each pair of characters.
            // For example, three glyphs 5 pixels wide with spacing 1 give 15 + 2 = 17.
            int charPixelWidth = this.m_currentLine.ToCharArray().Sum(x => currentFont != null ? currentFont.GetChar(x).Width : 0);
            charPixelWidth += (this.m_currentLine.Length - 1) * (m_useFontHorizontalPixelSkip && currentFont != null ? currentFont.Info.FontCharSpacing : m_defaultHorizontalPixelSkip);
            if (charPixelWidth > this.m_maxHorizontalPixels)
            {
                this.m_maxHorizontalPixels = charPixelWidth;
            }
        }

        public void NewPage(String tag)
        {
            // The page count rises here, and RowCalc closes the page that just ended.
            this.m_maxPages++;
            this.RowCalc();
        }

        /// <summary>
        /// Closes a page. It is called on each new-page tag and once more from ParseCompleted for
        /// the last page.
        /// </summary>
        private void RowCalc()
        {
            if (this.m_currentRows > this.m_maxRows)
            {
                this.m_maxRows = this.m_currentRows;
            }

            m_rowsPerPage.Add(this.m_currentRows);
            this.m_currentRows = 1;


            Font currentFont = FontHelper.GetFont(_fontProvider, _currFontIndex);
            // The last line of a page adds its font height with zero skip, so no spacing follows
            // it. Example: two lines of height 7, using the font's line spacing of 2 and a line
            // tag without a number, give 9 + 7 = 16 pixels.
            this.VerticalPixelCalc(0, currentFont);
            m_verticalPixelsPerPage.Add(this.m_currentVerticalPixels);
            this.m_currentVerticalPixels = 0;

            this.MaxPixelWidthCalc(currentFont);
            m_maxHorizontalPixelsPerPage.Add(this.m_maxHorizontalPixels);
            this.m_maxHorizontalPixels = 0;

            this.ColumnCalc();
        }

        /// <summary>
        /// Pages are numbered from 0 in the order they were closed. An out-of-range page gives 1
        /// row here, and 0 from the two pixel getters below.
        /// </summary>
        public int GetRowsForPage(int pageNum)
        {
            int rowValue = 1;
            if (pageNum >= 0 && m_rowsPerPage.Count > pageNum)
            {
                rowValue = m_rowsPerPage[pageNum];
            }
            return rowValue;
        }

        public int GetVerticalPixelsForPage(int pageNum)
        {
            int vertPixelValue = 0;
            if (pageNum >= 0 && m_verticalPixelsPerPage.Count > pageNum)
            {
                vertPixelValue = m_verticalPixelsPerPage[pageNum];
            }
            return vertPixelValue;
        }

        public int GetMaxHorizontalPixelsForPage(int pageNum)
        {
            if (pageNum >= 0 && m_maxHorizontalPixelsPerPage.Count > pageNum)
            {
                return m_maxHorizontalPixelsPerPage[pageNum];
            }
            return 0;
        }

        public void LineJustification(MultiJustification Justify, string tag)
        {

        }

        public void UnknownTag(String Tag)
        {
        }

        public MultiStats GetMultiStats()
        {
            return m_multiStats;
        }

        public void PageJustification(MultiPageJustification Justify, string tag)
        {
        }

        public void ForegroundColor(DMSColor color, string tag) { }
        public void PageBackgroundColor(DMSColor color, string tag) { }
        public void Graphic(int graphicNumber, string tag, int row = 1, int col = 1) { }

        /// <summary>
        /// Only the index is stored, and the font is looked up when the next line or page closes. A
        /// font tag in the middle of a line therefore sets the font used to measure the whole line.
        /// </summary>
        public void Font(int index, string tag)
        {
            this._currFontIndex = index;
        }
    }
}
