using System.Collections.Generic;
using Lantedor.ITS.DMS.Common.Dms;
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Updates the list of dms phrases saved on a specific area in Config Tool
    /// </summary>
    public class UpdateDmsPhrasesRequest : RequestBase<UpdateDmsPhrasesRequestData, UpdateDmsPhrasesRequest>
    {       
    }

    /// <summary>
    /// Data for one update carrying both additions and deletions of phrases of a single Type.
    /// Neither list is initialized, so either can be null when not set.
    /// </summary>
    public class UpdateDmsPhrasesRequestData : SerializableBase<UpdateDmsPhrasesRequestData>
    {
        /// <summary>
        /// The type of phrases (Graphical/Text)
        /// </summary>
        public DmsPhraseType Type { get; set; }

        /// <summary>
        /// List of phrases to save
        /// </summary>
        public List<Phrase> Phrases { get; set; }

        /// <summary>
        /// List of phrases to delete
        /// </summary>
        public List<Phrase> DeletePhrases { get; set; }
    }
}
