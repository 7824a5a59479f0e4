/*
 * Describes one named text placeholder: its current and default content, length limits with
 * truncate or block choices, and a blanking time. It also carries a small serializable payload
 * pairing a guid with a text value.
 */
using System;

namespace Lantedor.ITS.DMS.Common
{
    public class SimpleText
    {
        /// <summary>
        /// Each new instance gets a fresh guid, though the public setter can replace it.
        /// </summary>
        public SimpleText()
        {
            Guid = Guid.NewGuid();
        }

        public TimeSpan BlankingTime { get; set; } = TimeSpan.FromSeconds(60);

        public bool BlockLongerContent { get; set; }

        public string CurrentContent { get; set; } = string.Empty;

        public string DefaultContent { get; set; } = string.Empty;

        public Guid Guid { get; set; }

        public DateTime LastUpdate { get; set; }

        public int MaxContentLength { get; set; } = 10;

        public string Name { get; set; }

        public bool RevertToDefault { get; set; }

        public bool TruncateLongerContent { get; set; } = true;

        [Serializable]
        public class DmsSimpleTextEventPayload
        {
            public Guid Guid { get; set; }

            public string SimpleTextValue { get; set; }
        }
    }
}
