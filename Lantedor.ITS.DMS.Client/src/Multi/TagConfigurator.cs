/*
 * Base for the editor configurators of one custom tag type. It keeps the tag instance to expose
 * its name and type, while subclasses supply the display name, the configuration, and the tag text
 * generated from a configuration.
 */
using System;

using Lantedor.ITS.DMS.Client.Multi.Properties;
using Lantedor.ITS.DMS.Common.Multi;

namespace Lantedor.ITS.DMS.Client.Multi
{
    public abstract class TagConfigurator<T> : ITagConfigurator where T : CustomTag
    {
        private readonly T m_customTag;

        public abstract string Name { get; }

        public string Tag => m_customTag.TagName;

        public Type CustomTagType => typeof(T);

        public abstract TagConfiguration GetConfiguration();

        public abstract string GenerateTag(TagConfiguration tagConfiguration);

        public Guid EntityGuid { get; set; } = Guid.Empty;

        protected TagConfigurator(T tag)
        {
            m_customTag = tag;
        }
    }
}
