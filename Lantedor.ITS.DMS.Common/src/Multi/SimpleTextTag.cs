/*
 * Resolves a tag of the form mpu:<GUID> into the text of a placeholder held in the simple text
 * manager's current values. After the GUID is found, the result is chosen in order: the default
 * content when revert is on and the blanking time has passed since the last update; the default
 * content when the current content is empty; an empty or truncated string when the content exceeds
 * its maximum length; otherwise the current content as it stands.
 */
using System;
using Common.Logging;
using Lantedor.ITS.DMS.Common.Contracts;

namespace Lantedor.ITS.DMS.Common.Multi
{
    public class SimpleTextTag : CustomTag
    {
        #region Fields

        private static readonly ILog Logger = LogManager.GetLogger(typeof(SimpleTextTag));
        private readonly ISimpleTextManager m_simpleTextManager;

        #endregion Fields

        #region Properties

        public override string TagName { get; } = "mpu";

        public DateTime LastUpdate { get; set; } = DateTime.Now;

        #endregion Properties

        #region Constructors

        public SimpleTextTag(ISimpleTextManager simpleTextManager)
        {
            m_simpleTextManager = simpleTextManager;
        }

        #endregion Constructors

        #region Public Methods

        public override bool Parse(string tag, out string result)
        {
            if (string.IsNullOrWhiteSpace(tag))
            {
                throw new InvalidOperationException("tag must not be null or empty");
            }

            result = string.Empty;

            var parts = tag.Split(':');

            if (parts.Length < 2)
            {
                Logger.Error($@"Unable to parse message placeholder ID from tag: {tag}");
                return false;
            }

            var simpleTextGuid = parts[1];

            if (simpleTextGuid == null)
            {
                Logger.Error($@"Unable to find a Message Placeholder object for tag: {tag}");
                return false;
            }

            SimpleText currentSimpleText;
            // The ID is trimmed and lowercased before parsing; a non-GUID ID is logged and
            // rejected.
            if (Guid.TryParse(simpleTextGuid.Trim().ToLowerInvariant(), out var stGuid))
            {  
                // An unknown GUID leaves currentSimpleText null, which the check below turns into
                // false without logging.
                m_simpleTextManager.CurrentSimpleTextValues.TryGetValue(stGuid, out currentSimpleText);
            }
            else
            {
                Logger.Error($@"Unable to parse guid out of the tag: {tag}");
                return false;
            }

            if (currentSimpleText == null)
            {
                return false;
            }
            // A default DateTime means the placeholder was never updated, so the revert check is
            // skipped; otherwise, content updated 10 minutes ago with a 5 minute blanking time
            // reverts to DefaultContent.
            if (currentSimpleText.LastUpdate != new DateTime() && currentSimpleText.RevertToDefault)
            {
                if (DateTime.Now - currentSimpleText.LastUpdate > currentSimpleText.BlankingTime)
                {
                    result = currentSimpleText.DefaultContent;
                    return true;
                }
            }

            // Only an exactly empty string falls back to the default; whitespace-only content is
            // shown as it stands.
            if (currentSimpleText.CurrentContent.Equals(string.Empty))
            {
                result = currentSimpleText.DefaultContent;
                return true;
            }
            // With MaxContentLength 10 and 14 characters of content, BlockLongerContent gives an
            // empty result, otherwise the first 10 characters; the parse succeeds either way.
            if (currentSimpleText.MaxContentLength < currentSimpleText.CurrentContent.Length)
            {
                result = currentSimpleText.BlockLongerContent ? string.Empty : currentSimpleText.CurrentContent.Substring(0, currentSimpleText.MaxContentLength);
                return true;
            }

            result = currentSimpleText.CurrentContent;
            return true;
        }

        #endregion Public Methods
    }
}
