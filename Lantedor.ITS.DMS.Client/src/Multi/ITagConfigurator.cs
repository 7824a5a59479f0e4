using System;
using Lantedor.ITS.DMS.Client.Multi.Properties;
using Lantedor.ITS.DMS.Common.Multi;

namespace Lantedor.ITS.DMS.Client.Multi
{
    /// <summary>
    /// Interface to tag configurator.
    /// </summary>
    public interface ITagConfigurator
    {
        /// <summary>
        /// Tag of the tag configurator.
        /// </summary>
        string Tag { get; }

        /// <summary>
        /// Name of the tag configurator.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Guid of the entity being configured.
        /// </summary>
        Guid EntityGuid { get; set; }

        /// <summary>
        /// Returns a type of a custom tag associated with this instance.
        /// </summary>
        Type CustomTagType { get; }

        /// <summary>
        /// Returns configuration of a <see cref="CustomTag"/>. 
        /// </summary>
        /// <returns>New instance of tag configuration.</returns>
        TagConfiguration GetConfiguration();

        /// <summary>
        /// Generates a tag based on a specified <see cref="CustomTag"/>.
        /// </summary>
        /// <param name="tagConfiguration">Configuration of a <see cref="CustomTag"/>.</param>
        /// <returns>Generated tag.</returns>
        string GenerateTag(TagConfiguration tagConfiguration);
    }
}
