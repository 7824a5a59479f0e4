using System;
using System.Xml.Serialization;

namespace DMSComms
{
    /// <summary>
    /// One glyph. Bitmap holds the glyph's bytes as space-separated hex pairs ("74 63 F8 C6 20"),
    /// the way the sign reports them: the rows of Width bits run one after the other, most
    /// significant bit first, with no padding between rows.
    /// </summary>
    public class FontChar
    {
        [XmlAttribute]
        public int Number { get; set; }

        [XmlAttribute]
        public int Width { get; set; }

        [XmlAttribute]
        public string Bitmap { get; set; } = "";

        /// <summary>
        /// An empty or unreadable bitmap gives no bytes.
        /// </summary>
        public byte[] GetBitmapBytes()
        {
            try
            {
                var parts = (Bitmap ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                var bytes = new byte[parts.Length];
                for (var i = 0; i < parts.Length; i++)
                {
                    bytes[i] = Convert.ToByte(parts[i], 16);
                }

                return bytes;
            }
            catch (FormatException)
            {
                return new byte[0];
            }
        }
    }
}
