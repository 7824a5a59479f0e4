using DMSComms;
using DMSComms.Graphics;
using DMSComms.MULTI;
using System.Collections.Generic;
using System.Linq;

namespace Lantedor.ITS.DMS.Common.Multi
{
    /// <summary>
    /// Class that accepts a multi string for a target domain, identifes those custom tags in target domain multi (such as Zones) and replaces them with the counterpart multi based on the business logic
    /// </summary>
    public class CustomTagsReplacementListener : MultiParseListener
    {
        #region Properties
        /// <summary>
        /// Multi that will be analyzed for custom tag that will need to be replaced with a functional multi
        /// </summary>
        protected string Multi { get; set; } = "";

        /// <summary>
        /// The list of known custom tags that will be handled for replacement
        /// </summary>
        protected List<CustomTag> CustomTags { get; } = new List<CustomTag>();
        #endregion

        #region Constructor
        /// <summary>
        /// Constrcutor establishes the list of known custom tags that will be replaced in the target domain
        /// </summary>
        /// <param name="customTags"></param>
        public CustomTagsReplacementListener(IEnumerable<CustomTag> customTags)
        {
            CustomTags.AddRange(customTags);
        }
        #endregion
        #region ErrorCount
        /// <summary>
        /// Count of the errors
        /// </summary>
        protected int ErrorCount { get; set; }
        #endregion
        #region TagsAttemptedCount
        /// <summary>
        /// Count of the tags attempted
        /// </summary>
        protected int TagsAttemptedCount { get; set; }
        #endregion
        #region ParseStarted

        /// <summary>
        /// Set up initial state for a new multi
        /// </summary>
        /// <param name="multi"></param>
        public void ParseStarted(string multi)
        {
            Multi = "";
            ErrorCount = 0;
            TagsAttemptedCount = 0;
        }
        #endregion

        #region ParseCompleted
        /// <summary>
        /// Process result on parse completed.
        /// </summary>
        public void ParseCompleted()
        {
            // This method is not implemented
        }
        #endregion

        #region Text
        /// <summary>
        /// Adding text to Multi
        /// </summary>
        /// <param name="text"></param>
        public void Text(string text)
        {
            Multi += text;
        }
        #endregion

        #region ReplaceCustomTags
        /// <summary>
        /// Processes a multi string by replacing custom tags with their counterpart multi string coding, as provided by the support object derived from the CustomTag abstract base class.
        /// </summary>
        /// <param name="multi">Multi to identify custom tags</param>
        /// <returns>Resulting multi with custom tags replaced with their counterpart, as provided by the support object derived from the CustomTag abstract base class.</returns>
        public string ReplaceCustomTags(string multi, DMSColor defaultForeground)
        {
            string result = "";

            // This listener collects the output, so ParseStarted resets its counters for each
            // call.
            var parser = new MultiParser
            {
                Listeners = { this }
            };
            parser.Parse(multi);

            // Removed the ErrorCount != TagsAttemptedCount this would be saying that we require all the tags be replaced successfully
            if (ErrorCount == 0)
            {
                // The placeholder is swapped for the sign's own foreground color. A null color tag
                // removes the placeholder.
                result = Multi.Replace(CustomTag.ConfiguredForegroundColor, MultiUtils.CreateSimpleForegroundColorTag(defaultForeground) ?? "");
            } 

            return result;
        }
        #endregion

        public void PageTimingTag(int pageOnTime, int pageOffTime, string tag)
        {
            Multi += tag;
        }

        public void NewLine(int pixelSkip, string tag)
        {
            Multi += tag;
        }

        public void NewPage(string tag)
        {
            Multi += tag;
        }

        public void LineJustification(MultiJustification justify, string tag)
        {
            Multi += tag;
        }

        #region UnknownTag
        /// <summary>
        /// Analyzes an unknown tag that may correspond to a custom tag (from a collection of custom tags) and replaces it with the custom tag implementation 
        /// </summary>
        /// <param name="tag"></param>
        public virtual void UnknownTag(string tag)
        {
            if (string.IsNullOrWhiteSpace(tag))
                throw new System.InvalidOperationException("tag must not be null or empty");

            var customTagAdded = false;

            // Remove [] from the tag, if present.
            tag = tag.Substring(1, tag.Length - 2);

            foreach (var customTag in CustomTags)
            {
                // Check to see if we've hit a known tag
                if (customTag.IsHandlerFor(tag) )
                {
                    TagsAttemptedCount++;

                    // Process the parsed tag.
                    if (!customTag.Parse(tag, out string parsedMulti))
                    {
                        // Parsing unsuccessful.
                        ErrorCount += 1;
                    }
                    else
                    {
                        // Parsing successful, append value.
                        Multi += parsedMulti;
                        customTagAdded = true;
                        break;
                    }
                }
            }

            // Add back in [] to tags that don't match a tag value
            if (!customTagAdded)
            {
                // Unmatched tags, and tags every handler failed on, go back in brackets unchanged.
                Multi += $"[{tag}]";
            }
        }
        #endregion

        public void PageJustification(MultiPageJustification justify, string tag)
        {
            Multi += tag;
        }

        #region HasCustomTags
        /// <summary>
        /// Indicate if there are any target domain tags in the multi
        /// </summary>
        /// <param name="targetMsg">Target domain multi for this threat domain implementation</param>
        /// <returns>True if there are any target domain tags, false otherwise.</returns>
        public bool HasCustomTags(DMSMessage targetMsg)
        {
            // This is a plain substring test on tag names, so "bwt" also matches "bwtfull" and
            // ordinary text; it can report true where no real tag exists.
            return CustomTags.Any(tag => targetMsg.Multi.Contains(tag.TagName));
        }
        #endregion

        public void HiddenChar(char ch)
        {
            int iHexOutput = System.Convert.ToInt32(ch);
            Multi += "[" + MultiConstants.TAG_HIDDEN_CHAR + string.Format("{0:X}", iHexOutput) + "]";
        }

        public void ForegroundColor(DMSColor color, string tag)
        {
            Multi += tag;
        }

        public void PageBackgroundColor(DMSColor color, string tag)
        {
            Multi += tag;
        }

        public void Graphic(int graphicNumber, string tag, int row = 1, int col = 1)
        {
            Multi += tag;
        }

        public void Font(int index, string tag)
        {
            Multi += tag;
        }
    }
}
