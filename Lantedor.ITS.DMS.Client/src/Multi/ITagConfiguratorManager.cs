using System.Collections.Generic;
using Lantedor.ITS.DMS.Common.Multi;

namespace Lantedor.ITS.DMS.Client.Multi
{
    /// <summary>
    /// Interface to a tag configurator manager.
    /// </summary>
    public interface ITagConfiguratorManager
    {
        /// <summary>
        /// Returns available tag configurators.
        /// </summary>
        List<ITagConfigurator> TagConfigurators { get; }

        /// <summary>
        /// Returns a tag configurator associated with a specified custom tag.
        /// </summary>
        /// <typeparam name="T">Custom tag.</typeparam>
        /// <param name="customTag">Custom tag.</param>
        /// <returns>Tag configurator.</returns>
        ITagConfigurator GetTagConfigurator<T>(T customTag) where T : CustomTag;
    }
}
