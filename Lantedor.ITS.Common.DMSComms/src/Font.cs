using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace DMSComms
{
    /// <summary>
    /// A sign font: its table entry and its glyphs. Fonts are kept as XML, for example
    /// <code>
    /// &lt;Font&gt;
    ///   &lt;Info FontIndex="1" MultiNumber="1" FontName="Sample 5x7" FontHeight="7" FontCharSpacing="1" FontLineSpacing="2" /&gt;
    ///   &lt;Characters&gt;
    ///     &lt;FontChar Number="65" Width="5" Bitmap="74 63 F8 C6 20" /&gt;
    ///   &lt;/Characters&gt;
    /// &lt;/Font&gt;
    /// </code>
    /// </summary>
    public class Font
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Font));

        public FontEntry Info { get; set; } = new FontEntry();

        public FontChar[] Characters { get; set; } = new FontChar[0];

        /// <summary>
        /// The glyph whose number is the character code. A character the font lacks gives an empty
        /// glyph of width 0, which renders nothing.
        /// </summary>
        public FontChar GetChar(char ch)
        {
            return Characters?.FirstOrDefault(x => x != null && x.Number == ch) ?? new FontChar { Number = ch };
        }

        /// <summary>
        /// True when every glyph that has a width has the same width.
        /// </summary>
        public bool IsFixedWidth()
        {
            return (Characters ?? new FontChar[0]).Where(x => x != null && x.Width > 0).Select(x => x.Width).Distinct().Count() <= 1;
        }

        /// <summary>
        /// Reads a font from a file path or URL.
        /// </summary>
        public static Font ReadFromFile(string path)
        {
            using (var reader = XmlReader.Create(path))
            {
                return (Font)Serializer.Deserialize(reader);
            }
        }

        public static Font ReadFromString(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (Font)Serializer.Deserialize(reader);
            }
        }

        public string GetXmlString()
        {
            using (var writer = new StringWriter())
            {
                Serializer.Serialize(writer, this);
                return writer.ToString();
            }
        }
    }
}
