/*
 * Turns MULTI parse callbacks into a model for the editor. Text is gathered line by line into
 * pages of AttributedText, page timings and graphic positions are recorded, and the first line
 * justification becomes the message-wide setting. ParseStarted must come first to reset the line
 * and page state, and ParseCompleted must come last to flush the final line and page. For example,
 * the text "A", NewLine, "B", NewPage, "C" and then ParseCompleted yield the pages [A, B] and [C].
 * Tags that the listener does not model are either kept as raw text or dropped.
 */
using System.Collections.Generic;
using System.Linq;

using DMSComms.Graphics;
using DMSComms.MULTI;

using Lantedor.ITS.DMS.Client.Graphic;
using Lantedor.ITS.DMS.Common.Multi.Util;



namespace Lantedor.ITS.DMS.Client.Listener
{
    public class EditorFormattingParseListener : MultiParseListener
    {
        public int PageOnTime { get; private set; }
        public int PageOffTime { get; private set; }

        public IList<IList<AttributedText>> Pages { get; } = new List<IList<AttributedText>>();

        /// <summary>
        /// The font index is attached to a line only when the line is flushed, so a font change in
        /// mid-line applies to the whole line.
        /// </summary>
        private int m_currFontIndex;

        /// <summary>
        /// Zero-based page index stamped on each graphic; NewPage advances it.
        /// </summary>
        private int m_currPageNumber;

        /// <summary>
        /// Text of the line being built; NewLine, NewPage or ParseCompleted commits it.
        /// </summary>
        private string m_currLine = "";

        private readonly List<AttributedText> m_currPageLines = new List<AttributedText>();

        public List<PageGraphic> Graphics { get; } = new List<PageGraphic>();

        public MultiJustification Justification { get; private set; } = MultiJustification.Invalid;

        private readonly int m_defaultFontIndex;

        public EditorFormattingParseListener(int defaultFontIndex, int defaultPageOnTime, int defaultPageOffTime)
        {
            m_defaultFontIndex = defaultFontIndex;
            PageOnTime = defaultPageOnTime;
            PageOffTime = defaultPageOffTime;
        }

        public void ParseStarted(string multi)
        {
            Pages.Clear();
            m_currLine = string.Empty;
            m_currPageNumber = 0;
            m_currFontIndex = m_defaultFontIndex;
            m_currPageLines.Clear();
        }

        public void ParseCompleted()
        {
            // A trailing empty line is dropped here, unlike in NewLine and NewPage, but a page is
            // always added, even an empty one.
            if (m_currLine.Length > 0)
                m_currPageLines.Add(new AttributedText(m_currLine, 0, m_currFontIndex));
            // ToList copies the lines, so clearing the working list in the next ParseStarted does
            // not touch the stored page.
            Pages.Add(m_currPageLines.ToList());
        }

        public void HiddenChar(char ch) => Text(string.Format("{0}", ch));

        public void Text(string text) => m_currLine += text;

        public void PageTimingTag(int pageOnTime, int pageOffTime, string tag)
        {
            PageOnTime = pageOnTime;
            PageOffTime = pageOffTime;
        }

        public void NewLine(int PixelSkip, string tag)
        {
            m_currPageLines.Add(new AttributedText(m_currLine, 0, m_currFontIndex));
            m_currLine = string.Empty;
        }

        public void NewPage(string tag)
        {
            // An empty current line is still added, so a page break right after a line break gives
            // a page ending in an empty line.
            m_currPageLines.Add(new AttributedText(m_currLine, 0, m_currFontIndex));
            Pages.Add(m_currPageLines.ToList());
            m_currLine = string.Empty;
            m_currPageLines.Clear();
            m_currPageNumber++;
        }

        public void PageJustification(MultiPageJustification Justify, string tag)
        {
            //Ignore PageJustification
        }

        public void LineJustification(MultiJustification Justify, string tag)
        {
            // The first valid justification is taken as the default and emits no text.
            if (Justification == MultiJustification.Invalid && Justify != MultiJustification.Invalid)
            {
                Justification = Justify;
                return;
            }

            // A later justification that differs is kept inline as a [JL n] tag holding the enum's
            // numeric value, so it survives in the edited text.
            if (Justify != Justification)
                m_currLine += string.Format("[JL{0}]", (int)Justify);
        }

        public void UnknownTag(string Tag)
        {
            if (string.IsNullOrWhiteSpace(Tag))
                return;

            // Tags matching ScTagRegex are dropped; any other unknown tag is kept verbatim in the
            // line.
            if (!MultiTagConstants.ScTagRegex.IsMatch(Tag))
                m_currLine += Tag;
        }

        public void ForegroundColor(DMSColor color, string tag)
        {
            //Ignore ForegroundColor
        }

        public void PageBackgroundColor(DMSColor color, string tag)
        {
            //Ignore PageBackgroundColor
        }

        public void Graphic(int graphicNumber, string tag, int row = 1, int col = 1)
        {
            // Row and column default to 1 when not given; the column maps to X and the row to Y.
            Graphics.Add(new PageGraphic
            {
                GraphicNumber = graphicNumber,
                PageNumber = m_currPageNumber,
                XCoord = col,
                YCoord = row
            });
        }

        public void Font(int index, string tag) => m_currFontIndex = index;
    }
}
