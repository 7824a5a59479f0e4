/*
 * Replaces custom tags in MULTI text with the value their handler parses, and falls back to the
 * handler's default value when parsing fails.
 */
using System;
using System.Collections.Generic;

using Lantedor.ITS.DMS.Common.Multi;



namespace Lantedor.ITS.DMS.Client.Multi
{
    public class DisplayCustomTagReplacementListener : CustomTagsReplacementListener
    {
        public DisplayCustomTagReplacementListener(IEnumerable<CustomTag> customTags)
            : base(customTags)
        {
        }

        public override void UnknownTag(string tag)
        {
            if (tag == null)
                throw new ArgumentNullException(nameof(tag));

            TagsAttemptedCount++;
            // Strips the first and last characters, such as the brackets of "[abc]", leaving
            // "abc". A tag shorter than two characters makes Substring throw.
            tag = tag.Substring(1, tag.Length - 2);
            // The first matching handler wins; a tag that no handler accepts adds nothing to
            // Multi.
            foreach (var customTag in CustomTags)
            {
                if (!customTag.IsHandlerFor(tag))
                    continue;

                if (!customTag.Parse(tag, out var parsedValue))
                    parsedValue = customTag.DefaultValue;
                Multi += parsedValue;
                return;
            }
        }
    }
}
