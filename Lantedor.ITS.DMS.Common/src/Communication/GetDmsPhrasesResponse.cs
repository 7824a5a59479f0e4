using ITSCommon.Communication.Base;
using System.Collections.Generic;
using ITSCommon.Serialization;
using Lantedor.ITS.DMS.Common.Dms;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// A response with the information on the dictionary of phrases for an area.
    /// </summary>
    public class GetDmsPhrasesResponse : ResponseBase<GetDmsPhrasesResponseData, GetDmsPhrasesResponse>
    {
    }

    /// <summary>
    /// Data for a response to get DMS Phrases.
    /// </summary>
    public class GetDmsPhrasesResponseData : SerializableBase<GetDmsPhrasesResponseData>
    {
        /// <summary>
        /// The type of phrases (Graphical/Text)
        /// </summary>
        public DmsPhraseType Type { get; set; }

        /// <summary>
        /// The retrieved phrases.
        /// </summary>
        public IEnumerable<Phrase> Phrases { get; set; }
    }
}
