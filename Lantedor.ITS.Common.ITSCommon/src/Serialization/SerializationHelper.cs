using System;
using System.Net;
using Newtonsoft.Json;

namespace ITSCommon.Serialization
{
    /// <summary>
    /// Writes objects as JSON and reads them back, as static calls or as extension methods
    /// (value.Serialize(), text.Deserialize&lt;T&gt;()). Members marked [JsonProperty] are written
    /// and read even when private. An IPAddress is written as its text ("10.1.2.3").
    /// </summary>
    public static class SerializationHelper
    {
        private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings
        {
            Converters = { new IPAddressConverter() }
        };

        /// <summary>
        /// JSON is the only serializer there is.
        /// </summary>
        public static SerializerType SerializerType { get; set; } = SerializerType.JsonSerializer;

        public static string Serialize(this object value)
        {
            return JsonConvert.SerializeObject(value, _settings);
        }

        public static T Deserialize<T>(this string text)
        {
            return JsonConvert.DeserializeObject<T>(text, _settings);
        }

        /// <summary>
        /// IPAddress has neither a constructor nor properties that JSON could use (ScopeId throws
        /// for IPv4), so it goes as its text.
        /// </summary>
        private class IPAddressConverter : JsonConverter<IPAddress>
        {
            public override void WriteJson(JsonWriter writer, IPAddress value, JsonSerializer serializer)
            {
                writer.WriteValue(value.ToString());
            }

            public override IPAddress ReadJson(JsonReader reader, Type objectType, IPAddress existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                var text = (string)reader.Value;
                return text == null ? null : IPAddress.Parse(text);
            }
        }
    }
}
