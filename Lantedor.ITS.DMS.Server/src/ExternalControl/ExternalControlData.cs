/*
 * Shape of the exported external control file: a list serialized under a DMSList root, one DMS
 * entry per sign, holding its ids, name, text, broadcast times and language.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Lantedor.ITS.DMS.Server.ExternalControl
{
    [XmlRoot("DMSList")]
    public class ExternalControlData : List<DMS>
    {
    }

    public class DMS
    {
        public string ID { get; set; }
        public System.Guid Guid { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }
        public string BroadcastStartTime { get; set; }
        public string BroadcastEndTime { get; set; }
        public string Language { get; set; }
    }
}
