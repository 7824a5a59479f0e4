namespace Lantedor.ITS.DMS.Common.Contracts
{
    using System;
    using System.Collections.Generic;
    using Lantedor.ITS.DMS.Common.Communication;

    /// <summary>
    /// Holds the current simple-text values keyed by Guid. It accepts configuration and
    /// event-payload updates and answers placeholder requests. The dictionary is read-only but has
    /// a setter, so callers replace it whole rather than editing entries.
    /// </summary>
    public interface ISimpleTextManager
    {
        IReadOnlyDictionary<Guid, SimpleText> CurrentSimpleTextValues { get; set; }

        void UpdateConfiguration(PluginConfiguration pluginConfiguration);

        void UpdateSimpleTextDictionary(SimpleText.DmsSimpleTextEventPayload payload);

        GetSimpleTextPlaceholdersResponse OnGetSimpleTextRequest(GetSimpleTextPlaceholdersRequest request);
    }
}
