using System.Collections.Generic;

namespace Lantedor.ITS.DMS.Client.Multi.Properties
{
    /// <summary>
    /// The properties a configurator asks for, by the key its GenerateTag reads them back with.
    /// </summary>
    public class TagConfiguration
    {
        public Dictionary<string, TagProperty> Properties { get; } = new Dictionary<string, TagProperty>();

        /// <summary>
        /// Gives the property under the key when it is of the type asked for; true when it also
        /// holds a value.
        /// </summary>
        public bool GetSelectedValueFromProperty<T>(string key, out T property) where T : TagProperty
        {
            TagProperty value;
            property = Properties.TryGetValue(key, out value) ? value as T : null;
            return property != null && property.HasValue;
        }
    }
}
