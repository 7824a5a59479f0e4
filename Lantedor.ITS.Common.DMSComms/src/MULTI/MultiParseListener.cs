using DMSComms.Graphics;

namespace DMSComms.MULTI
{
    /// <summary>
    /// Receives what MultiParser finds, in order, with the tag text as written; the parser
    /// ignores anything a listener throws.
    /// </summary>
    public interface MultiParseListener
    {
        void ParseStarted(string multi);
        void ParseCompleted();
        void Text(string text);
        void HiddenChar(char ch);
        void PageTimingTag(int PageOnTime, int PageOffTime, string tag);
        void NewLine(int PixelSkip, string tag);
        void NewPage(string tag);
        void LineJustification(MultiJustification Justify, string tag);
        void PageJustification(MultiPageJustification Justify, string tag);
        void ForegroundColor(DMSColor color, string tag);
        void PageBackgroundColor(DMSColor color, string tag);
        void Graphic(int graphicNumber, string tag, int row = 1, int col = 1);
        void Font(int index, string tag);
        void UnknownTag(string Tag);
    }
}
