using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// A request to get the list of phrases in an area and all it's parent areas.
    /// </summary>
    public class GetDmsPhrasesRequest : RequestBase<GetDmsPhrasesRequestData, GetDmsPhrasesRequest>
    {
    }

    /// <summary>
    /// Http request object for a GetDMSPhrases Request
    /// </summary>
    public class GetDmsPhrasesRequestData : SerializableBase<GetDmsPhrasesRequestData>
    {
        /// <summary>
        /// The type of phrases (Graphical/Text)
        /// </summary>
        public DmsPhraseType Type { get; set; }
    }
}
