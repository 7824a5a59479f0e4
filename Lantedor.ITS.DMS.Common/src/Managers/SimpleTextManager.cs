/*
 * Holds the current SimpleText placeholders keyed by guid. UpdateConfiguration aligns the set of
 * keys with the plugin configuration, UpdateSimpleTextDictionary writes payload content into
 * entries already present, and OnGetSimpleTextRequest returns the placeholders in a success
 * response. Content for guids not yet configured is dropped, so configuration must be applied
 * before payloads can take effect.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lantedor.ITS.DMS.Common.Communication;
using Lantedor.ITS.DMS.Common.Contracts;
using ITSCommon.Communication.Base;

namespace Lantedor.ITS.DMS.Common.Managers
{
    /// <inheritdoc />
    public class SimpleTextManager : ISimpleTextManager
    {
        private readonly ConcurrentDictionary<Guid, SimpleText> m_currentPlaceholderValues =
            new ConcurrentDictionary<Guid, SimpleText>();

        public IReadOnlyDictionary<Guid, SimpleText> CurrentSimpleTextValues
        {
            // Wraps the live dictionary rather than copying it, so the view reflects later changes
            // and hands out the same SimpleText objects.
            get => new ReadOnlyDictionary<Guid, SimpleText>(m_currentPlaceholderValues);
            set
            {
                // Replaces the whole contents: existing entries are cleared, then each pair is
                // copied in.
                if (value == null) throw new ArgumentNullException(nameof(value));

                // Clear existing
                m_currentPlaceholderValues.Clear();
                foreach (var valuePair in value)
                {
                    m_currentPlaceholderValues.TryAdd(valuePair.Key, valuePair.Value);
                }
            }
        }

        public GetSimpleTextPlaceholdersResponse OnGetSimpleTextRequest(GetSimpleTextPlaceholdersRequest request)
        {
            try
            {
                return ResponseBase<GetSimpleTextPlaceholdersResponseData,
                    GetSimpleTextPlaceholdersResponse>.CreateSuccess(new GetSimpleTextPlaceholdersResponseData
                {
                    SimpleTextPlaceholders = CurrentSimpleTextValues
                });
            }
            catch (Exception ex)
            {
                // Any exception becomes an error response carrying the exception message instead
                // of propagating to the caller.
                return ResponseBase<GetSimpleTextPlaceholdersResponse>.CreateError(
                    "The DMS Plugin is having difficulty processing the request at this current time: " + ex.Message);
            }
        }

        public void UpdateConfiguration(PluginConfiguration pluginConfiguration)
        {
            if (pluginConfiguration == null) throw new ArgumentNullException(nameof(pluginConfiguration));

            // Example: current keys {A, B} and configured keys {B, C} give B replaced by the
            // configured object, C added and A removed, leaving {B, C}.
            var newSimpleTextGuidList = pluginConfiguration.GetSimpleTextPlaceholders().Select(o => o.Guid).ToList();
            foreach (var guid in newSimpleTextGuidList)
            {
                if (m_currentPlaceholderValues.ContainsKey(guid))
                {
                    // Update current SimpleText values
                    m_currentPlaceholderValues[guid] = pluginConfiguration.GetSimpleTextPlaceholder(guid);
                }
                else
                {
                    var newSimpleText = pluginConfiguration.GetSimpleTextPlaceholder(guid);
                    // A new guid whose placeholder lookup returns null is not added.
                    if (newSimpleText != null) m_currentPlaceholderValues.TryAdd(guid, newSimpleText);
                }
            }

            // Remove SimpleTextPlaceholder items if they are no longer in the new configuration
            var oldSimpleTextGuidList = m_currentPlaceholderValues.Keys.ToList();
            foreach (var guid in oldSimpleTextGuidList)
            {
                // List.Contains is a linear search, so this pass grows with the product of old and
                // new placeholder counts.
                if (!newSimpleTextGuidList.Contains(guid))
                    m_currentPlaceholderValues.TryRemove(guid, out _);
            }
        }

        public void UpdateSimpleTextDictionary(SimpleText.DmsSimpleTextEventPayload payload)
        {
            if (payload == null) throw new ArgumentNullException(nameof(payload));

            // Payloads for unknown guids are ignored. A known entry is changed in place, so
            // readers of the view see the new content, stamped with local time.
            if (!m_currentPlaceholderValues.TryGetValue(payload.Guid, out var simpleText)) return;
            simpleText.CurrentContent = payload.SimpleTextValue;
            simpleText.LastUpdate = DateTime.Now;
        }
    }
}
