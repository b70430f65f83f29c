using Newtonsoft.Json;

namespace VZUtils
{
    /// <summary>
    /// JSON conversions over Newtonsoft.Json.
    /// </summary>
    public static class JsonExt
    {
        /// <summary>
        /// Reads the JSON text as a T (throws on malformed JSON).
        /// </summary>
        public static T JsonToT<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
