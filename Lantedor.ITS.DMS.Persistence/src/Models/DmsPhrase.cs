using System;

namespace Lantedor.ITS.DMS.Persistence.Models
{
    /// <summary>
    /// Allowed or banned phrase pattern; IsBlackList chooses which of the two lists it belongs to.
    /// </summary>
    public class DmsPhrase : DbModel
    {
        /// <summary>
        /// Gets or sets blacklist or whitelist property in the database.
        /// </summary>
        public bool IsBlackList { get; set; }

        /// <summary>
        /// Gets or sets the profanity pattern.
        /// </summary>
        public string PhraseRegex { get; set; }

        /// <summary>
        /// Gets or sets the guid of the phrase.
        /// </summary>
        public Guid PhraseGuid { get; set; }
    }
}
