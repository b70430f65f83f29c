using Newtonsoft.Json;

namespace VZUtils
{
    /// <summary>
    /// JSON conversion through Newtonsoft.Json, as extension or static calls.
    /// </summary>
    public static class JsonExt
    {
        public static string ObjectToJson(this object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static T JsonToT<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
