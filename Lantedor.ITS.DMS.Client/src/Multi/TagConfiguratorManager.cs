using System.Collections.Generic;
using System.Linq;
using Lantedor.ITS.DMS.Common.Multi;

namespace Lantedor.ITS.DMS.Client.Multi
{
    /// <summary>
    /// Holds one configurator for each custom tag the client knows that the factory can configure.
    /// </summary>
    public class TagConfiguratorManager : ITagConfiguratorManager
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TagConfiguratorManager"/> class.
        /// </summary>
        /// <param name="customTags">The custom tags registered in the client.</param>
        public TagConfiguratorManager(IEnumerable<CustomTag> customTags)
        {
            TagConfigurators = customTags.Select(customTag => TagConfiguratorFactory.GetConfigurator(customTag))
                .Where(configurator => configurator != null).ToList();
        }

        /// <inheritdoc />
        public List<ITagConfigurator> TagConfigurators { get; }

        /// <inheritdoc />
        public ITagConfigurator GetTagConfigurator<T>(T customTag) where T : CustomTag
        {
            return TagConfigurators.FirstOrDefault(configurator => configurator.CustomTagType == customTag.GetType());
        }
    }
}
