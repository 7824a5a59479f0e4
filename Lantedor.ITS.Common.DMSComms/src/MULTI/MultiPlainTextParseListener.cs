/*
 * Builds a plain-text version of a parsed MULTI message. It keeps text and hidden characters,
 * turns every line or page break into a single space, and ignores all other tags.
 */
using System;

namespace DMSComms.MULTI
{
    using Graphics;

    public class MultiPlainTextParseListener : MultiParseListener
    {
        private String m_text = "";

        public void ParseStarted(string multi)
        {
            this.m_text = "";
        }

        public void ParseCompleted()
        {

        }

        public void HiddenChar(Char ch)
        {
            this.Text($"{ch}");
        }

        public void Text(string text)
        {
            this.m_text += text;
        }

        public void PageTimingTag(int PageOnTime, int PageOffTime, String tag)
        {
        }

        public void NewLine(int PixelSkip, String tag)
        {
            this.AddSpace();
        }

        public void NewPage(String tag)
        {
            this.AddSpace();
        }

        public void LineJustification(MultiJustification Justify, String tag)
        {

        }

        public void UnknownTag(String Tag)
        {
        }

        /// <summary>
        /// No space is added at the start or after an existing space, so "A", a break, a break and
        /// "B" yield "A B".
        /// </summary>
        private void AddSpace()
        {
            if (this.m_text.Length == 0 || this.m_text.EndsWith(" "))
            {
                return;
            }

            this.m_text += " ";
        }

        /// <summary>
        /// Trim removes a space left by a trailing break, and also any spaces at either end that
        /// came from the text itself.
        /// </summary>
        public String PlainText => (this.m_text ?? "").Trim();

        public void PageJustification(MultiPageJustification Justify, string tag) { }
        public void ForegroundColor(DMSColor color, string tag) { }
        public void PageBackgroundColor(DMSColor color, string tag) { }
        public void Graphic(int graphicNumber, string tag, int row = 1, int col = 1) { }
        public void Font(int index, string tag) { }
    }
}
