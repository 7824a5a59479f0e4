// Stand-in for the platform SDK (Lantedor.Sdk): reads the JSON text of event messages.
using Newtonsoft.Json;

namespace Lantedor.Sdk.Entities.Utilities
{
    public static class SerializationHelper
    {
        /// <summary>
        /// Null (the type's default) when the text is empty or not a T.
        /// </summary>
        public static T DeserializeFromString<T>(string text)
        {
            try
            {
                return string.IsNullOrEmpty(text) ? default(T) : JsonConvert.DeserializeObject<T>(text);
            }
            catch (JsonException)
            {
                return default(T);
            }
        }
    }
}
