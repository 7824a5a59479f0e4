using System.Xml.Serialization;

namespace DMSComms
{
    /// <summary>
    /// A font table row: where the font sits, the number MULTI [fo] tags use, and its metrics.
    /// </summary>
    public class FontEntry
    {
        [XmlAttribute]
        public int FontIndex { get; set; }

        [XmlAttribute]
        public int MultiNumber { get; set; }

        [XmlAttribute]
        public string FontName { get; set; } = "";

        [XmlAttribute]
        public int FontHeight { get; set; }

        [XmlAttribute]
        public int FontCharSpacing { get; set; }

        [XmlAttribute]
        public int FontLineSpacing { get; set; }

        [XmlAttribute]
        public int FontVersionID { get; set; }

        [XmlAttribute]
        public FontStatus FontStatus { get; set; } = FontStatus.unmanaged;
    }
}
