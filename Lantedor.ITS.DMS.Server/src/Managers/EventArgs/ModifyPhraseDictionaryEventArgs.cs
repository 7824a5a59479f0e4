using System.Collections.Generic;
using Lantedor.ITS.DMS.Common.Communication;
using Lantedor.ITS.DMS.Common.Dms;

namespace Lantedor.ITS.DMS.Server.Managers.EventArgs
{
    /// <summary>
    /// One change to the phrase lists of a type: the phrases to save and those to delete (none
    /// when the request leaves a list out). The handler reports its progress in Status and sets
    /// ModifyComplete when it has run.
    /// </summary>
    public class ModifyPhraseDictionaryEventArgs : System.EventArgs
    {
        public ModifyPhraseDictionaryEventArgs(UpdateDmsPhrasesRequestData reqData)
        {
            Type = reqData.Type;
            Phrases = reqData.Phrases ?? new List<Phrase>();
            DeletePhrases = reqData.DeletePhrases ?? new List<Phrase>();
        }

        public ModifyAction ModifyAction { get; set; }

        public DmsPhraseType Type { get; }

        public IEnumerable<Phrase> Phrases { get; }

        public IEnumerable<Phrase> DeletePhrases { get; }

        public Status Status { get; set; } = Status.Started;

        public bool ModifyComplete { get; set; }
    }
}
