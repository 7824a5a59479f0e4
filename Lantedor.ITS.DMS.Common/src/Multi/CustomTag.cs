#region Using directives

using System;

#endregion

namespace Lantedor.ITS.DMS.Common.Multi
{
    /// <summary>
    /// Base class for parsing known multi tags that will be pulled dynamically from the configuration of the DMS (such as Zones etc.)
    /// </summary>
    public abstract class CustomTag
    {
        /// <summary>
        /// The foreground color to use as set for the sign based on the DMS foreground color
        /// </summary>
        public const string ConfiguredForegroundColor = @"[ConfiguredForegroundColor]";
        
        #region TagName
        /// <summary>
        /// Name of the tag to expect in the multi.
        /// </summary>
        public abstract string TagName { get; }
        #endregion

        #region Seperator
        /// <summary>
        /// The custom tag separator.
        /// </summary>
        protected string Separator { get; set; } = ":";
        #endregion

        #region DefaultValue
        /// <summary>
        /// The default value when a value cannot be parsed.
        /// </summary>
        public virtual string DefaultValue { get; } = "{XXX}";
        #endregion

        #region Parse
        /// <summary>
        /// Parse a tag string.
        /// </summary>
        /// <param name="tag">The tag to parse.</param>
        /// <param name="result">value of the tag.</param>
        /// <returns>true if parsing was successful, false otherwise.</returns>
        public abstract bool Parse(string tag, out string result);
        #endregion

        /// <summary>
        /// Registration filter: only services registered as CustomTag itself are accepted; the
        /// implementing type is not checked.
        /// </summary>
        public static bool FilterCustomTags(Type serviceType, Type implementingType)
        {
            return serviceType == typeof(CustomTag);
        }

        #region IsHandlerFor
        /// <summary>
        /// Indicates whether a given tag is the counterpart of a given custom tag.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <returns>true if the tag is the counterpart of a given custom tag.</returns>
        /// <exception cref="InvalidOperationException">tag must not be null or empty</exception>
        public bool IsHandlerFor(string tag)
        {
            #region Argument validation
            if (string.IsNullOrWhiteSpace(tag))
                throw new InvalidOperationException("tag must not be null or empty");
            #endregion

            var result = false;

            // Extract only the portion of the tag that could match the tag name (for example: "facility:tunnel1" could mach my tag "facility")
            var tagParts = tag.Split(new[] { Separator }, StringSplitOptions.RemoveEmptyEntries);
            if (tagParts.Length > 0)
                result = string.Equals(TagName, tagParts[0], StringComparison.InvariantCultureIgnoreCase);
            return result;
        }
        #endregion
    }
}
