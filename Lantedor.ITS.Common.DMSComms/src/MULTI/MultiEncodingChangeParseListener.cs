/*
 * Rebuilds a MULTI string, converting only the text runs between encodings and copying most tag
 * text through unchanged. Each callback appends to m_text, and ParseStarted empties it, so one
 * listener can serve several parses. Output returns the collected text with surrounding whitespace
 * trimmed.
 */
using System;
using System.Text;
using DMSComms.Graphics;

namespace DMSComms.MULTI
{
    public class MultiEncodingChangeParseListener : MultiParseListener
    {
        public void ParseStarted(string multi)
        {
            m_text = "";
        }

        public void ParseCompleted()
        {
        }

        /// <summary>
        /// Hidden characters are dropped from the output.
        /// </summary>
        public void HiddenChar(char ch)
        {
        }

        /// <summary>
        /// Encodings are compared by reference with Encoding.ASCII and Encoding.Unicode, and any
        /// other pair returns an empty string. An exception is swallowed and the output built so
        /// far is returned.
        /// </summary>
        public static string Convert(string input, Encoding sourceEncoding, Encoding outputEncoding)
        {
            byte[] sourceBytes = sourceEncoding.GetBytes(input);
            byte[] outputBytes = Encoding.Convert(sourceEncoding, outputEncoding, sourceBytes);
            string output = "";
            try
            {
                if (outputEncoding == Encoding.Unicode && sourceEncoding == Encoding.ASCII)
                {
                    for (int i = 0; i < outputBytes.Length - 1; i += 2)
                    {
                        // UTF-16 little-endian bytes are written as four hex digits, high byte
                        // first. So "A", which gives bytes 0x41 and 0x00, becomes "0041".
                        output += string.Format("{0:X2}{1:X2}", outputBytes[i + 1], outputBytes[i]);
                    }
                }
                else if (sourceEncoding == Encoding.Unicode && outputEncoding == Encoding.ASCII)
                {
                    // input will be unicode always...
                    var chars = input.ToCharArray();
                    string tempStr = "";

                    // Reads the input as groups of four hex digits, one character per group.
                    // "00410042" becomes "AB", and a final group shorter than four digits is
                    // dropped.
                    for (int i = 0; i < input.Length; i += 4)
                    {
                        // if we haven't exceeded the max
                        if (i <= (input.Length - 4))
                        {
                            char achar = (char)short.Parse(input.Substring(i, 4), System.Globalization.NumberStyles.HexNumber);
                            tempStr += achar.ToString();
                        }
                    }

                    output = tempStr;
                }
            }
            catch (Exception)
            {
            }
            return output;
        }

        public void Text(string text)
        {
            m_text += Convert(text, this.SourceEncoding, this.OutputEncoding);
        }

        public void PageTimingTag(int PageOnTime, int PageOffTime, string tag)
        {
            m_text += tag;
        }

        public void NewLine(int PixelSkip, string tag)
        {
            m_text += tag;
        }

        public void NewPage(string tag)
        {
            m_text += tag;
        }

        public void LineJustification(MultiJustification Justify, string tag)
        {
            m_text += tag;
        }

        public void UnknownTag(string Tag)
        {
            m_text += Tag;
        }

        public string Output
        {
            get
            {
                return m_text != null ? m_text.Trim() : "";
            }
        }

        public void PageJustification(MultiPageJustification Justify, string tag)
        {
            m_text += tag;
        }

        public void ForegroundColor(DMSColor color, string tag)
        {
            m_text += tag;
        }

        public void PageBackgroundColor(DMSColor color, string tag)
        {
            m_text += tag;
        }

        public void Graphic(int graphicNumber, string tag, int row = 1, int col = 1)
        {
            m_text += tag;
        }

        /// <summary>
        /// Font tags are not written to the output.
        /// </summary>
        public void Font(int index, string tag)
        {
        }

        private String m_text = "";
        public Encoding SourceEncoding { get; set; } = Encoding.ASCII;
        public Encoding OutputEncoding { get; set; } = Encoding.Unicode;
    }
}
