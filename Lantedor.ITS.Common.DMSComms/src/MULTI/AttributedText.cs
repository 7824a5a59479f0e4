/*
 * Holds one run of text with the color and font index that were in effect when the listener
 * received it.
 */
namespace DMSComms.MULTI
{
    public class AttributedText
    {
        public int Color { get; }

        public int FontIndex { get; }= -1;

        public string Text { get; } = string.Empty;

        public AttributedText(string text, int color, int fontIndex)
        {
            Text = text;
            Color = color;
            FontIndex = fontIndex;
        }
    }
}
